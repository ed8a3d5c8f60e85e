/*
 * Defines a device's connection settings as small structs per transport (USB, serial, Bluetooth,
 * internet, FTP, import) plus timeouts, each with a Reset that sets its defaults, all gathered in
 * CommDeviceParams. Because the members are structs, assigning one copies it, so CopyFrom gives
 * the target its own copies that later edits to the source do not touch. InfoTitle builds a
 * display name from these settings when no Title is set.
 */
using NORDELIX.Sys;
using System;

namespace NORDELIX.Com
{
    /// <summary>
    /// Values are in milliseconds, since CommDevice compares them with elapsed TotalMilliseconds. A
    /// default struct holds zeros until Reset runs.
    /// </summary>
    public struct CommDeviceTimeouts
    {
        public int Connect;
        public int Write;
        public int Read;
        public int DiscoverServices;
        public int DiscoverCharacteristics;

        public void Reset()
        {
            Connect = 5000;
            Read = 5000;
            Write = 5000;
            DiscoverServices = 10000;
            DiscoverCharacteristics = 5000;
        }
    }

    public struct UsbParameter
    {
        public bool FixedCable;
        public string FixedSerialNumber;
        public string ResultSerialNumber;
        public int ResultComNumber;

        public void Reset()
        {
            this.FixedCable = false;
            this.FixedSerialNumber = "";
            this.ResultSerialNumber = "";
            // ResultComNumber starts at -1, and all three strings start empty rather than null.
            this.ResultComNumber = -1;
        }
    }

    public struct SerialPortParameter
    {
        public int Port; //Port = -1 => automatically

        public void Reset()
        {
            // Reset picks port 1 rather than the automatic -1. InfoTitle shows a negative port as
            // the localized automatic text.
            Port = 1;
        }
    }

    public struct BluetoothParameter
    {
        public BluetoothType SearchType;
        public BluetoothType Type;
        public int MTU;
        public string FixedTarget;

        public void Reset()
        {
            this.SearchType = BluetoothType.LE;
            this.Type = BluetoothType.LE;
            // The default comes from ProteusConsts; CommDevice.ApplyMTU overwrites it.
            this.MTU = ProteusConsts._BLE_PROTEUS_MTU;
            this.FixedTarget = "";
        }
    }

    public struct InternetParameter
    {
        public string Host;
        public int Port;

        public void Reset()
        {
            Host = "";
            // InfoTitle shows this default as host:9300.
            Port = 9300;
        }
    }

    public struct FtpParameter
    {
        public int Mode;
        public int Encryption;
        public string Host;
        public string UserName;
        public string Password;
        public string Directory;

        public void Reset()
        {
            Mode = 0;
            Encryption = 1;
            Host = "";
            UserName = "";
            Password = "";
            Directory = "";
        }
    }

    public struct ImportParameter
    {
        public int Options;
        public string SourceDirectory;
        public string DestDirectory;
        public string FileMask;

        public void Reset()
        {
            this.Options = 0;
            this.SourceDirectory = "";
            this.DestDirectory = "";
            this.FileMask = "";
        }
    }

    public class CommDeviceParams
    {
        public int ID;
        public ConType ConType;
        public string Title;
        public string Target;
        public string TargetName;
        public bool RfcMode;
        public UsbParameter USB;
        public BluetoothParameter BT;
        public SerialPortParameter Serial;
        public InternetParameter INet;
        public FtpParameter FTP;
        public ImportParameter Import;
        public CommDeviceTimeouts Timeout;
        public int InitSearchBaud;
        public int ReadDataBaud;

        /// <summary>
        /// new CommDeviceParams() binds to this parameterless constructor. Passing null to the
        /// other one also resets, and any other source is copied.
        /// </summary>
        public CommDeviceParams()
        {
            Reset();
        }

        public CommDeviceParams(CommDeviceParams source = null)
        {
            if (source == null)
            {
                Reset();
            }
            else
            {
                CopyFrom(source);
            }
        }

        public void Reset()
        {
            this.ID = 0;
            ConType = ConType.Serial;
            this.Title = "";
            this.RfcMode = false;
            this.Target = "";
            this.TargetName = "";
            // InitSearchBaud -1 is also what CommDevice.InitSearchBaud reports whenever the
            // device's baud is not variable.
            this.ReadDataBaud = 19200;
            this.InitSearchBaud = -1;
            // The struct members are fields, not properties, so these calls reset the stored
            // values rather than copies.
            USB.Reset();
            BT.Reset();
            Serial.Reset();
            INet.Reset();
            FTP.Reset();
            Import.Reset();
            Timeout.Reset();
        }

        /// <summary>
        /// All settings, USB included, are copied. Struct members are
        /// copied by value.
        /// </summary>
        public void CopyFrom(CommDeviceParams source)
        {
            // A null source throws here. Strings are copied by reference, but they cannot change,
            // so later edits to the source never show through.
            ID = source.ID;
            ConType = source.ConType;
            Title = source.Title;
            RfcMode = source.RfcMode;
            Target = source.Target;
            TargetName = source.TargetName;
            ReadDataBaud = source.ReadDataBaud;
            InitSearchBaud = source.InitSearchBaud;
            USB = source.USB;
            BT = source.BT;
            Serial = source.Serial;
            INet = source.INet;
            FTP = source.FTP;
            Import = source.Import;
            Timeout = source.Timeout;
        }

        /// <summary>
        /// LE search gives the localized internal text. Otherwise RfcMode picks "BTA" and plain
        /// mode picks "CL".
        /// </summary>
        public string BluetoothModuleTypeText
        {
            get
            {
                if (BT.SearchType == BluetoothType.LE)
                {
                    return Localization.Text(IDS.Internal, true);
                }
                if (RfcMode)
                {
                    return "BTA";
                }
                return "CL";
            }
        }

        /// <summary>
        /// Title wins when set. Otherwise serial port 3 gives "COM3", a USB or Bluetooth device
        /// without a fixed value falls back to localized or module text, and any other ConType
        /// gives "".
        /// </summary>
        public string InfoTitle
        {
            get
            {
                if (!String.IsNullOrEmpty(Title))
                {
                    return Title;
                }
                string t = "";
                switch (ConType)
                {
                    case ConType.USB:
                        t = USB.FixedSerialNumber;
                        if (string.IsNullOrEmpty(t))
                        {
                            t = Localization.Text(IDS.USB, true);
                        }
                        break;
                    case ConType.Serial:
                        if (Serial.Port >= 0)
                        {
                            t = "COM" + Serial.Port.ToString();
                        }
                        else
                        {
                            t = Localization.Text(IDS.Automatisch, true);
                        }
                        break;
                    case ConType.BT:
                        t = BT.FixedTarget;
                        if (string.IsNullOrEmpty(t))
                        {
                            t = BluetoothModuleTypeText;
                        }
                        break;
                    case ConType.INet:
                        // Host "dev" with port 9300 gives "dev:9300". A negative port leaves the
                        // host alone.
                        t = INet.Host + (INet.Port >= 0 ? ":" + INet.Port.ToString() : "");
                        break;
                }
                return t;
            }
        }
    }
}

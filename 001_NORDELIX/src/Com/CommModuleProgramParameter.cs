/*
 * Defines the settings and runtime parts of a communication module. CommModuleParameter groups
 * three parts: the device connection settings, the logger selection and the program settings. It
 * copies them part by part, so source and destination do not share those part objects. CommModule
 * adds the live CommDevice and keeps it in step: copying new settings into a module also copies
 * them into its attached device. CommModuleCurrentInfo carries connection results such as a
 * resolved USB serial number or a Bluetooth target, which CommModule fills with GetCurrentInfo and
 * restores with ApplyCurrentInfo.
 */
using System;
using System.Linq;

using NORDELIX;
using NORDELIX.DL;

namespace NORDELIX.Com
{
    /// <summary>
    /// Holds the program-side settings: title, comment, key, favorite flag, origin and parent link.
    /// </summary>
    public class CommModuleProgramParameter
    {
        public string Title;
        public string Comment;
        public int Key;
        public bool Favorite;
        public CommModuleOrigin Origin;
        public int ParentID;

        /// <summary>
        /// Key and ParentID start at -1, and the origin is Standard. FindChildren matches ParentID
        /// against module IDs.
        /// </summary>
        public CommModuleProgramParameter()
        {
            Title = "";
            Key = -1;
            Favorite = false;
            Comment = "";
            Origin = CommModuleOrigin.Standard;

            ParentID = -1;
        }

        public void CopyFrom(CommModuleProgramParameter source)
        {
            Title = source.Title;
            Key = source.Key;
            Favorite = source.Favorite;
            Comment = source.Comment;
            Origin = source.Origin;
            ParentID = source.ParentID;
        }
    }

    /// <summary>
    /// Selects the logger and modem classes behind the connection, and their addresses.
    /// </summary>
    public class CommModuleLoggerParameter
    {
        public DeviceClass Datalogger; // OR MPK
        // DL only
        public int DlAddress; // -1 = single, or modbus address

        public DeviceClass iModem; // selection or 'unknown'
        public string SerialNumber;
        public int iSensAddress; // tree: address of iSens
        public bool Echo;

        /// <summary>
        /// DlAddress and iSensAddress start at -1, which InfoTextDevices treats as no address to
        /// show.
        /// </summary>
        public CommModuleLoggerParameter()
        {
            Datalogger = DeviceClass.DL;
            DlAddress = -1;

            iModem = DeviceClass.unknown;
            SerialNumber = "";

            iSensAddress = -1;
            Echo = false;
        }

        public void CopyFrom(CommModuleLoggerParameter source)
        {
            Datalogger = source.Datalogger;

            DlAddress = source.DlAddress;

            iModem = source.iModem;
            SerialNumber = source.SerialNumber;

            iSensAddress = source.iSensAddress;
            Echo = source.Echo;
        }
    }

    /// <summary>
    /// Holds the runtime connection result of one module, keyed by ID. The Reset values (-1 and
    /// empty strings) remain in any field that GetCurrentInfo does not set for a connection type.
    /// </summary>
    public class CommModuleCurrentInfo
    {
        public int ID;
        public string Target;
        public string Info;
        public int Port;

        public CommModuleCurrentInfo()
        {
            Reset();
        }

        public void Reset()
        {
            ID = -1;
            Target = "";
            Info = "";
            Port = -1;
        }

        public void CopyFrom(CommModuleCurrentInfo source)
        {
            // A null source resets the object to its defaults instead of throwing.
            if(source == null)
            {
                Reset();
                return;
            }

            ID = source.ID;
            Target = source.Target;
            Info = source.Info;
            Port = source.Port;
        }
    }

    /// <summary>
    /// Holds a module's settings without any live device; the save and load helpers in
    /// CommModuleManager serialize this type.
    /// </summary>
    public class CommModuleParameter
    {
        public CommDeviceParams Parameter;
        public CommModuleLoggerParameter Logger;
        public CommModuleProgramParameter Prog;

        public CommModuleParameter()
        {
            Parameter = new CommDeviceParams();

            Logger = new CommModuleLoggerParameter();

            Prog = new CommModuleProgramParameter();
        }

        /// <summary>
        /// Copies each part through its own CopyFrom, so this object keeps its own part instances.
        /// </summary>
        public virtual void CopyFrom(CommModuleParameter source)
        {
            Parameter.CopyFrom(source.Parameter);

            Logger.CopyFrom(source.Logger);

            Prog.CopyFrom(source.Prog);
        }

        /// <summary>
        /// Mirrors CopyFrom by writing this object's parts into the existing parts of dest.
        /// </summary>
        public virtual void CopyTo(CommModuleParameter dest)
        {
            dest.Parameter.CopyFrom(Parameter);

            dest.Logger.CopyFrom(Logger);

            dest.Prog.CopyFrom(Prog);
        }
    }

    /// <summary>
    /// Pairs a module with its live device. Device stays null until a manager creates one, and it
    /// is not part of CommModuleParameter, so it is never saved.
    /// </summary>
    public class CommModule: CommModuleParameter
    {
        public CommDevice Device;

        public CommModule()
        {
            Device = null;
        }

        /// <summary>
        /// CopyFrom runs while Device is still null, so only the settings are copied.
        /// </summary>
        public CommModule(CommModuleParameter source)
        {
            CopyFrom(source);
            Device = null;
        }

        /// <summary>
        /// After copying the settings, pushes the new Parameter into the Params of an attached
        /// device, so a running device sees changes made through ApplyModuleParameters.
        /// </summary>
        public override void CopyFrom(CommModuleParameter source)
        {
            base.CopyFrom(source);

            if(Device != null)
            {
                Device.Params.CopyFrom(source.Parameter);
            }
        }

        /// <summary>
        /// Routes CommModule arguments through the overriding CopyFrom, so the Device of source is
        /// never copied and this module keeps its own.
        /// </summary>
        public void CopyFrom(CommModule source)
        {
            CopyFrom((CommModuleParameter)source);
        }

        // shortcuts
        public int ID
        {
            get
            {
                // The ID lives in Parameter, so it is saved and copied along with the device
                // settings.
                return Parameter.ID;
            }
            set
            {
                Parameter.ID = value;
            }
        }

        public ConType ConType
        {
            get
            {
                // Stored in Parameter; this value selects the pool that CreateDevice uses.
                return Parameter.ConType;
            }
            set
            {
                Parameter.ConType = value;
            }
        }

        public string Title
        {
            get
            {
                // Returns the stored program title only; InfoTitle supplies fallback text when it
                // is empty.
                return Prog.Title;
            }
            set
            {
                Prog.Title = value;
            }
        }

        /// <summary>
        /// Gives short or long display names for device classes; classes not listed are named by
        /// DL.Core.DeviceClassName, with unknown passed through. Only DL, iModem and I3 differ
        /// between short and long forms. For example, I3 gives "iM≥3" short, and long gives the
        /// localized IDS.Version text followed by " ≥ 3".
        /// </summary>
        public static string DeviceSelectionName(DeviceClass devclass, bool longnames, string unknown = null)
        {
            switch(devclass)
            {
                default: return NORDELIX.DL.Core.DeviceClassName(devclass, unknown);

                case(DeviceClass.DL): return longnames ? Localization.Text(IDS.Datenlogger) : "DL";
                case(DeviceClass.N5): return "N5";
                case(DeviceClass.N6): return "N6";
                case(DeviceClass.N7): return "N7";
                case(DeviceClass.MPK): return "MPK";
                case(DeviceClass.iSens): return "iSens";
                case(DeviceClass.iModem): return longnames ? "iModem" : "iM";
                case(DeviceClass.I3): return longnames ? Localization.Text(IDS.Version) + " ≥ 3" : "iM≥3";
                case(DeviceClass.LoRa): return "LoRaWan";
            }
        }

        public string InfoTitle
        {
            get
            {
                // When the title is empty, a name is derived from the connection. Serial port 4
                // gives "COM4", and a negative port gives the localized IDS.Direktanschluss text.
                // An INet module with an empty host gives "TCP/IP". Connection types not listed
                // give an empty string.
                if(String.IsNullOrEmpty(Prog.Title))
                {
                    switch(ConType)
                    {
                        case(ConType.USB):
                            return Localization.Text(IDS.USB);
                        case(ConType.Serial):
                            if(Parameter.Serial.Port >= 0) return "COM" + Parameter.Serial.Port.ToString();
                            return Localization.Text(IDS.Direktanschluss);
                        case(ConType.BT):
                            return Parameter.BluetoothModuleTypeText;
                        case(ConType.INet):
                            if(!String.IsNullOrEmpty(Parameter.INet.Host))
                            {
                                return Parameter.INet.Host + (Parameter.INet.Port >= 0 ? ":" + Parameter.INet.Port.ToString() : "");
                            }
                            return "TCP/IP";
                    }

                    return "";
                }

                return Prog.Title;
            }
        }

        public string InfoTextDevices(bool longnames)
        {
            string[] labels = new string[3];
            labels[0] = Logger.SerialNumber;
            labels[1] = DeviceSelectionName(Logger.Datalogger, longnames, "");

            if(DL.Core.DevType(Logger.Datalogger) == DeviceType.Datalogger && Logger.DlAddress >= 0)
            {
                labels[1] += " @" + Logger.DlAddress.ToString();
            }

            if(DL.Core.DevType(Logger.Datalogger) == DeviceType.iSens && Logger.iSensAddress >= 0)
            {
                labels[1] += " @" + Logger.iSensAddress.ToString();
            }

            labels[2] = DL.Core.DevType(Logger.Datalogger) == DeviceType.iSens ? "" : DeviceSelectionName(Logger.iModem, longnames, "");

            return String.Join("; ", labels.Where(s => !String.IsNullOrEmpty(s)));
        }

        public bool RfcAble
        {
            get
            {
                // True for Bluetooth when the search type is Classic or Dual, and for every INet
                // module; false for all other connection types.
                switch(Parameter.ConType)
                {
                    case(ConType.BT):
                        return Parameter.BT.SearchType == BluetoothType.Classic || Parameter.BT.SearchType == BluetoothType.Dual; // bluetooth module selection
                    case(ConType.INet):
                        return true; //tcp network
                }

                return false;
            }
        }

        /// <summary>
        /// Decides whether an existing device can stay connected when the settings change to value.
        /// Within one type, Serial compares ports, and INet compares the host case-insensitively
        /// plus the port. USB matches when the targets are equal or either one is blank. Bluetooth
        /// needs a non-empty, equal target. Any other shared type counts as the same connection.
        /// </summary>
        public bool UsesSameConnection(CommDeviceParams value)
        {
            if(Parameter.ConType == value.ConType)
            {
                switch(Parameter.ConType)
                {
                    case(ConType.Serial):
                        return Parameter.Serial.Port == value.Serial.Port;
                    case(ConType.INet):
                        return String.Compare(Parameter.INet.Host, value.INet.Host, true) == 0 && Parameter.INet.Port == value.INet.Port;
                    case(ConType.USB):
                        return (String.Compare(Parameter.Target, value.Target, true) == 0)
                            || String.IsNullOrWhiteSpace(Parameter.Target) || String.IsNullOrWhiteSpace(value.Target); // no serial number configured

                    case(ConType.BT):
                        return !String.IsNullOrEmpty(Parameter.Target) && String.Compare(Parameter.Target, value.Target, true) == 0;
                }
                return true;

            }
            else if((Parameter.ConType == ConType.USB) && (value.ConType == ConType.Serial))
            {
                // A USB module matches a Serial setting when the USB device resolved to that COM
                // port. For example, ResultComNumber 5 and Serial.Port 5 match, while an
                // unresolved -1 never matches.
                return Parameter.USB.ResultComNumber >= 0 && (Parameter.USB.ResultComNumber == value.Serial.Port);
            }
            else if((Parameter.ConType == ConType.Serial) && (value.ConType == ConType.USB))
            {
                return value.USB.ResultComNumber >= 0 && (value.USB.ResultComNumber == Parameter.Serial.Port);
            }

            return false;
        }

        public bool Connect(bool newconnection, EventHandler<CommResultEventArgs> onfinished = null)
        {
            // Without a device, the callback still fires with a null result, and false is
            // returned. Otherwise, the device gets InfoTitle as its title and the call is
            // forwarded to Device.Connect.
            if(Device == null)
            {
                if(onfinished != null) onfinished.Invoke(this, new CommResultEventArgs(null));
                return false;
            }

            if(newconnection && ConType == ConType.USB)
            {
                // A new USB connection clears the previous results so that stale serial or COM
                // numbers are not reported or saved.
                Parameter.USB.ResultSerialNumber = "";
                Parameter.USB.ResultComNumber = -1;
            }

            Device.Params.Title = InfoTitle;
            return Device.Connect(newconnection, onfinished);
        }

        /// <summary>
        /// Copies the resolved serial number and COM number from a USB device into the parameters.
        /// A null Device, or one that is not a UsbDevice, throws inside the try block and leaves
        /// the parameters unchanged.
        /// </summary>
        public void UpdateResultParameter()
        {
            if(ConType == ConType.USB)
            {
                try
                {
                    UsbDevice dev = (UsbDevice)Device;

                    Parameter.USB.ResultSerialNumber = dev.SerialNumber;
                    Parameter.USB.ResultComNumber = dev.ComNumber;
                }
                catch {}
            }
        }

        /// <summary>
        /// Returns true when there is no device or the device throws; otherwise returns the
        /// device's own result. A call without arguments binds here, because C# prefers the
        /// overload that needs no omitted optional parameter.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                if(Device != null)
                {
                    return Device.Disconnect();
                }
            }
            catch {}

            return true;
        }

        /// <summary>
        /// Works like the parameterless Disconnect but passes onFinished to the device; without a
        /// device, the callback is not invoked.
        /// </summary>
        public bool Disconnect(EventHandler<CommResultEventArgs> onFinished = null)
        {
            try
            {
                if(Device != null)
                {
                    return Device.Disconnect(onFinished);
                }
            }
            catch {}

            return true;
        }

        /// <summary>
        /// Records the ID plus type-specific results. USB stores the resolved serial and COM
        /// number, Bluetooth the target and target name, and INet the host and port. Serial stores
        /// "COM" plus the port, so port 3 gives "COM3" and 3. Other types keep the defaults.
        /// </summary>
        public CommModuleCurrentInfo GetCurrentInfo()
        {
            CommModuleCurrentInfo current = new CommModuleCurrentInfo();
            current.ID = Parameter.ID;

            switch(ConType)
            {
                case(ConType.USB):
                    current.Target = Parameter.USB.ResultSerialNumber;
                    current.Port = Parameter.USB.ResultComNumber;
                    break;
                case(ConType.BT):
                    current.Target = Parameter.Target;
                    current.Info = Parameter.TargetName;
                    break;
                case(ConType.INet):
                    current.Target = Parameter.INet.Host;
                    current.Port = Parameter.INet.Port;
                    break;
                case(ConType.Serial):
                    current.Target = "COM" + Parameter.Serial.Port.ToString();
                    current.Port = Parameter.Serial.Port;
                    break;
            }

            return current;
        }

        /// <summary>
        /// Restores only USB and Bluetooth results; for other connection types, info is ignored.
        /// </summary>
        public void ApplyCurrentInfo(CommModuleCurrentInfo info)
        {
            switch(ConType)
            {
                case(ConType.USB):
                    Parameter.USB.ResultSerialNumber = info.Target;
                    Parameter.USB.ResultComNumber = info.Port;
                    break;
                case(ConType.BT):
                    Parameter.Target = info.Target;
                    Parameter.TargetName = info.Info;
                    break;
            }
        }
    }
}

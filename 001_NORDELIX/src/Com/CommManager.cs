/*
 * Builds and looks up communication devices for configured modules, and reads and writes
 * per-device custom lists for Bluetooth and USB. CommManager adds four transport pools to the
 * module list of CommModuleManager. CreateDevice picks a pool from the connection type. GetDevice
 * creates a module's device on the first request and refreshes that device's parameters on later
 * requests. The Bluetooth list is stored as XML or as a line-based text format, chosen by the file
 * extension, while the USB list is always XML. Each load and save method returns false on failure
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using NORDELIX;
using NORDELIX.Sys;

namespace NORDELIX.Com
{
    /// <summary>
    /// Adds the transport pools to the module manager. The pools are public fields that this class
    /// never assigns, so they must be set before CreateDevice, GetDevice or the Bluetooth lookup is
    /// used.
    /// </summary>
    public class CommManager: CommModuleManager
    {
        /// <summary>
        /// pool of available serial ports
        /// </summary>
        public SerialPortManager SerialPorts;
        /// <summary>
        /// pool of available USB devices
        /// </summary>
        public UsbManager USB;
        /// <summary>
        /// pool of available Bluetooth adapters
        /// </summary>
        public BluetoothManager Bluetooth;
        /// <summary>
        /// pool of available Internet connections
        /// </summary>
        public TcpManager INet;

        #region class handling

        /// <summary>
        /// Dispatches on parameter.ConType to the matching pool. Any other type, such as
        /// ConType.None, yields null rather than an exception.
        /// </summary>
        public CommDevice CreateDevice(CommDeviceParams parameter)
        {
            switch(parameter.ConType)
            {
                case(ConType.USB):
                    return USB.CreateDevice(parameter);
                case(ConType.Serial):
                    return SerialPorts.CreateDevice(parameter);
                case(ConType.BT):
                    return Bluetooth.CreateDevice(parameter);
                case(ConType.INet):
                    return INet.CreateDevice(parameter);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns null when no module has this ID or when CreateDevice gives null. The first call
        /// creates the device from module.Parameter and stores it on the module. Later calls reuse
        /// that device and copy module.Parameter into its Params, so an existing device runs with
        /// the current settings.
        /// </summary>
        public CommDevice GetDevice(int id)
        {
            CommModule module = GetModule(id);
            if(module == null) return null;

            if(module.Device == null)
            {
                module.Device = CreateDevice(module.Parameter);
            }
            else
            {
                module.Device.Params.CopyFrom(module.Parameter);
            }

            return module.Device;
        }

        #endregion class handling

        #region custom devices handling

        /// <summary>
        /// Lets the base class resolve Bluetooth targets for display text through the Bluetooth
        /// pool's custom list; the base version returns null.
        /// </summary>
        protected override BluetoothDeviceInfo FindBluetoothDeviceInfo(string target)
        {
            return Bluetooth.FindCustomInfo(target);
        }

        /// <summary>
        /// Chooses the format by a case-insensitive extension check: "cfg.XML" goes to the XML
        /// reader, and any other extension, including none, goes to the text reader. Both readers
        /// are called with reset set to true.
        /// </summary>
        public virtual bool LoadBluetoothCustomInfos(string path, ref List<BluetoothDeviceInfo> list, bool reset = true)
        {
            if(String.Compare(".xml", Path.GetExtension(path), true) == 0)
            {
                return LoadBluetoothCustomInfosXml(path, ref list, true);
            }

            return LoadBluetoothCustomInfosTxt(path, ref list, true);
        }

        /// <summary>
        /// The list is cleared first. On success, the caller's variable is replaced through the ref
        /// parameter by the deserialized list. Any failure while opening or deserializing returns
        /// false and leaves the cleared list in place.
        /// </summary>
        private static bool LoadBluetoothCustomInfosXml(string path, ref List<BluetoothDeviceInfo> list, bool reset = true)
        {
            if(reset) list.Clear();
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<BluetoothDeviceInfo>));
                FileStream stream = File.OpenRead(path);

                list = ((List<BluetoothDeviceInfo>)serializer.Deserialize(stream));
                stream.Close();

                return true;
            }
            catch {}

            return false;
        }

        /// <summary>
        /// Reads a sectioned text file. Each line starting with "[BtDev" opens a new entry, which
        /// is appended to the list at once, and the key=value lines that follow fill that entry.
        /// Lines before the first section header and unknown keys are ignored. A failure to read
        /// the file returns false.
        /// </summary>
        private static bool LoadBluetoothCustomInfosTxt(string path, ref List<BluetoothDeviceInfo> list, bool reset = true)
        {
            if(reset) list.Clear();

            try
            {
                string[] lines = File.ReadAllLines(path);
                string line;
                BluetoothDeviceInfo info = null;

                for(int i = 0 ; i < lines.Length ;  i++)
                {
                    line = lines[i];

                    // This is a prefix match only, so "[BtDev0]" and "[BtDev7]" both start a new
                    // entry; the number in the header is not used.
                    if(line.StartsWith("[BtDev", StringComparison.InvariantCulture))
                    {
                        info = new BluetoothDeviceInfo();
                        list.Add(info);
                    }
                    else if(info != null && line.StartsWith("Type=", StringComparison.InvariantCulture))
                    {
                        // The value is everything after the first '=', so "Name=a=b" stores "a=b".
                        line = line.Substring(line.IndexOf('=') + 1);
                        // Only "LE", in any letter case, gives BluetoothType.LE; "CL" or any other
                        // value gives Classic.
                        info.Type = (string.Compare(line, "LE", true) == 0 ? BluetoothType.LE : BluetoothType.Classic);
                    }
                    else if(info != null && line.StartsWith("Name=", StringComparison.InvariantCulture))
                    {
                        line = line.Substring(line.IndexOf('=') + 1);
                        info.Name = line;
                    }
                    else if(info != null && line.StartsWith("Identifier", StringComparison.InvariantCulture))
                    {
                        line = line.Substring(line.IndexOf('=') + 1);
                        info.Identifier = line;
                    }
                    else if(info != null && line.StartsWith("CustomName=", StringComparison.InvariantCulture))
                    {
                        line = line.Substring(line.IndexOf('=') + 1);
                        info.CustomName = line;
                    }
                    else if(info != null && line.StartsWith("ReadMode=", StringComparison.InvariantCulture))
                    {
                        line = line.Substring(line.IndexOf('=') + 1);
                        // Only "BTA", in any letter case, selects BluetoothReadMode.BTA; every
                        // other value selects Internal.
                        info.ReadMode = (string.Compare(line, "BTA", true) == 0 ? BluetoothReadMode.BTA : BluetoothReadMode.Internal);
                    }
                    else if(info != null && line.StartsWith("Speed=", StringComparison.InvariantCulture))
                    {
                        line = line.Substring(line.IndexOf('=') + 1);
                        try
                        {
                            info.ReadSpeed = Convert.ToInt32(line);
                        }
                        catch
                        {
                            // Non-numeric or out-of-range text, such as "fast", falls back to this
                            // speed.
                            info.ReadSpeed = 19200; // Default.
                        }
                    }
                    else if(info != null && line.StartsWith("Flags=", StringComparison.InvariantCulture))
                    {
                        line = line.Substring(line.IndexOf('=') + 1);
                        try
                        {
                            // Flags are stored as the integer value of the BluetoothDeviceFlag
                            // enum; text that cannot be parsed sets them to None.
                            info.Parameter.Flags = (BluetoothDeviceFlag)Convert.ToInt32(line);
                        }
                        catch
                        {
                            info.Parameter.Flags = BluetoothDeviceFlag.None; // Default.
                        }
                    }
                }

                return true;
            }
            catch {}

            return false;
        }

        /// <summary>
        /// Uses the same extension rule as LoadBluetoothCustomInfos, so a file saved under a given
        /// name is read back in the same format.
        /// </summary>
        public virtual bool SaveBluetoothCustomInfos(string path, List<BluetoothDeviceInfo> list)
        {
            if(String.Compare(".xml", Path.GetExtension(path), true) == 0)
            {
                return SaveBluetoothCustomInfosXml(path, list);
            }

            return SaveBluetoothCustomInfosTxt(path, list);
        }

        /// <summary>
        /// Prepares the target directory, then replaces any existing file through File.Create;
        /// returns false on any exception.
        /// </summary>
        private static bool SaveBluetoothCustomInfosXml(string path, List<BluetoothDeviceInfo> list)
        {
            try
            {
                NORDELIX.Sys.Core.PrepareDirectory(Path.GetDirectoryName(path));
                    
                XmlSerializer serializer = new XmlSerializer(typeof(List<BluetoothDeviceInfo>));
                FileStream stream = File.Create(path);

                serializer.Serialize(stream, list);
                stream.Close();

                return true;
            }
            catch {};

            return false;
        }

        /// <summary>
        /// Writes one block per device: a "[BtDev&lt;i&gt;]" header, seven key=value lines using
        /// the keys the reader accepts, and a blank separator line. Values come from each entry's
        /// Parameter. If building one device's lines throws, the exception is caught and the loop
        /// moves on to the next device.
        /// </summary>
        private static bool SaveBluetoothCustomInfosTxt(string path, List<BluetoothDeviceInfo> infos)
        {
            try
            {
                NORDELIX.Sys.Core.PrepareDirectory(Path.GetDirectoryName(path));
                    
                List<string> lines = new List<string>();

                for(int i = 0 ; i < infos.Count ; i++)
                {
                    try
                    {
                        BluetoothDeviceInfoParameter info = infos[i].Parameter;

                        lines.Add("[BtDev" + i.ToString() + "]");
                        // Non-LE types are written as "CL", which the reader maps back to Classic.
                        lines.Add("Type=" + (info.Type  == BluetoothType.LE ? "LE" : "CL") );
                        lines.Add("Name=" + info.Name);
                        lines.Add("Identifier=" + info.Identifier);
                        lines.Add("CustomName=" + info.CustomName);
                        lines.Add("ReadMode=" + (info.ReadMode  == BluetoothReadMode.BTA ? "BTA" : "Internal") );
                        lines.Add("Speed=" + info.ReadSpeed.ToString());
                        // Writes the integer value of the flags, so an enum value of 3 becomes
                        // "Flags=3", which Convert.ToInt32 reads back on load.
                        lines.Add("Flags=" + (((int)info.Flags).ToString()) );
                        lines.Add("");
                    }
                    catch {}
                }

                File.WriteAllLines(path, lines.ToArray());

                return true;
            }
            catch {}

            return false;
        }

        /// <summary>
        /// Always reads XML, whatever the extension. The list is cleared when reset is true. On
        /// success, the ref variable receives the newly deserialized list; on failure, the method
        /// returns false.
        /// </summary>
        public virtual bool LoadUsbCustomInfos(string path, ref List<UsbCustomInfo> list, bool reset = true)
        {
            if(reset) list.Clear();
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<UsbCustomInfo>));
                FileStream stream = File.OpenRead(path);

                list = ((List<UsbCustomInfo>)serializer.Deserialize(stream));
                stream.Close();

                return true;
            }
            catch {}

            return false;
        }

        /// <summary>
        /// Writes the list as XML, replacing any existing file; returns false on any exception.
        /// </summary>
        public virtual bool SaveUsbCustomInfos(string path, List<UsbCustomInfo> list)
        {
            try
            {
                NORDELIX.Sys.Core.PrepareDirectory(Path.GetDirectoryName(path));
                    
                XmlSerializer serializer = new XmlSerializer(typeof(List<UsbCustomInfo>));
                FileStream stream = File.Create(path);

                serializer.Serialize(stream, list);
                stream.Close();

                return true;
            }
            catch {};

            return false;
        }

        #endregion custom devices handling
    }
}

/*
 * Holds identity and status data about a logger. LoggerVariables keeps application-side version
 * and configuration file details. DeviceNamePlate collects device data: class, battery, memory,
 * intervals, texts and a property list. NamePlate adds addressing and command settings, and packs
 * most of its non-text state into a fixed 256-byte block through PackedOptions. Its copy
 * constructor goes through that block and then copies the strings the block leaves out.
 */
using System.Collections.Generic;
using NORDELIX.Sys;
using NORDELIX.DL;

namespace NORDELIX.DL
{
    /// <summary>
    /// Starts with the program's own version, file version 0.0, an empty path and a file date built
    /// from -1.
    /// </summary>
    public class LoggerVariables
    {
        public System.Version ProgVersion;             // version of application SW
        public string ProgSerialNumber;                // serial number of application SW 

        public System.Version FileVersion;             // version of logger kfg file
        public S104 FileDate;                          // date of logger kfg file
        public string FilePath;                        // path of logger kfg file

        public MeasDataInfo PrgMeasData;               // Measurement data

        public LoggerVariables()
        {
            ProgVersion = Settings.ProgVersion;
            ProgSerialNumber = "";

            FileVersion = new System.Version(0, 0);
            FileDate = new S104(-1);
            FilePath = "";

            PrgMeasData.Reset();
        }
    }

    public class DeviceNamePlate
    {
        public DeviceClass DevClass;           // dev_Class id (ltype)

        public BatteryInfo Battery;            // battery data
        public MeasDataInfo DevMeasData;       // Measurement data

        public List<Prop> Properties;          // Logger properties

        public string DevLabel = "";           // device label
        public string SerialNumber = "";       // device number
        public System.Version Version = new System.Version(0, 0, 0, 0);                 // SW version
        public System.Version Firmware = new System.Version(0, 0, 0, 0);                // FW version
        public System.DateTime ProdDate = new System.DateTime(0);                       // production date
        public ExtendedDeviceInfo ExtDevInfo = new ExtendedDeviceInfo();                // Extended device info

        /// <summary>
        /// MemoryToString renders these -1 values as "-".
        /// </summary>
        public long DevMemory = -1;       // device memory size; -1 if not valid
        public long UsedMemory = -1;      // used device memory; -1 if not valid
        public long FreeMemory = -1;      // free device memory; -1 if not valid

        public string LongText = "";           // long logger description
        public string ShortText = "";          // short logger description

        public string Password = "";           // Password
        public string Sensors = "";            // info about all sensors

        /// <summary>
        /// PackedOptions stores these intervals as their Ticks values at offsets 80, 88 and 96.
        /// </summary>
        public Interval Interval1 = new Interval(-1);      // measurement period
        public Interval Interval2 = new Interval(-1);      // alarm period
        public Interval Interval3 = new Interval(-1);      // eval period
    }

    public class NamePlate : DeviceNamePlate
    {
        public LoggerID ID;                    // logger ID, network address, ...
        public MeasDataInfo PrgMeasData;       // Measurement data or unavailable data

        public int CommandBaud;                // preferred command baudrate
        public DeviceCommandOption CommandOptions;   // logger command options
        public long MeasTimeOffset;            // interval between local measurement time and logger time
        public long DevTimeDifference;         // difference of logger time and base logger time

        private int ctrl;      // controller for debugging program

        /// <summary>
        /// Label and serial number joined by a space through Sys.Text.Join.
        /// </summary>
        public string DevName
        {
            get { return Sys.Text.Join(" ", DevLabel, SerialNumber, true); }
        }
        /// <summary>
        /// Decided by Core.PasswordNeeded from the stored password.
        /// </summary>
        public bool PasswordNeeded
        {
            get { return Core.PasswordNeeded(Password); }
        }

        public string DevIdentifier = "";      // unique device id

        public System.Version ProgVersion = new System.Version(0, 0);                              // version of logger SW used in logger
        public string ProgSerialNumber = "";   // serial number of logger SW 
        public System.Version FileVersion = new System.Version(0, 0, 0);   // version of logger kfg file
        public S104 FileDate = new S104(-1);         // date of logger kfg file
        public string FilePath = "";           // path of logger kfg file

        public NamePlate()
        {
            // Must exist before Reset runs, because Reset clears it.
            Properties = new List<Prop>();
            Reset();
        }
        public NamePlate(LoggerID id, DeviceClass devclass = DeviceClass.unknown)
        {
            Properties = new List<Prop>();
            Reset();

            ID = id;
            DevClass = devclass;
        }
        /// <summary>
        /// Clears the ID, class, battery, both measurement summaries and the property list.
        /// Strings, versions, memory sizes and intervals keep their values.
        /// </summary>
        public void Reset()
        {
            ID = LoggerID.EmptyID;
            DevClass = DeviceClass.unknown;

            Battery.Reset();

            PrgMeasData.Reset();
            DevMeasData.Reset();

            Properties.Clear();
        }

        /// <summary>
        /// Properties is created before PackedOptions is assigned because the setter clears and
        /// refills it. The packed block carries numbers, dates, flags and extended info but no
        /// strings, so the text fields are copied one by one afterwards.
        /// </summary>
        public NamePlate(NamePlate source)
        {
            Properties = new List<Prop>();

            PackedOptions = source.PackedOptions;

            DevLabel = source.DevLabel;
            SerialNumber = source.SerialNumber;
            LongText = source.LongText;
            ShortText = source.ShortText;
            Password = source.Password;
            Sensors = source.Sensors;
            DevIdentifier = source.DevIdentifier;
            ProgSerialNumber = source.ProgSerialNumber;
            FilePath = source.FilePath;
        }

        /// <summary>
        /// Converts bytes to kB with integer division and switches to MB with one decimal above
        /// 1024 kB. For example, 5,000,000 gives 4882 kB and so "4.8 MB", 1,048,576 gives exactly
        /// 1024 and stays "1024 kB", and 1023 gives "0 kB". Negative input gives "-".
        /// </summary>
        public static string MemoryToString(long memory)
        {
            if (memory < 0)
                return "-";

            long kM = memory / 1024;
            if (kM > 1024)
                return (kM / 1024.0).ToString("N1") + " MB";
            else
                return kM.ToString() + " kB";
        }

        /// <summary>
        /// Returns the flag of the first property with this ID, or false when the list has no such
        /// property.
        /// </summary>
        public bool Available(PropID propid)
        {
            for (int i = 0; i < Properties.Count; i++)
            {
                if (Properties[i].ID == propid)
                    return Properties[i].Available;
            }
            return false;
        }
        /// <summary>
        /// Same lookup as Available, but returns the enabled flag.
        /// </summary>
        public bool Enabled(PropID propid)
        {
            for (int i = 0; i < Properties.Count; i++)
            {
                if (Properties[i].ID == propid)
                    return Properties[i].Enabled;
            }
            return false;
        }

        // controller for debugging program
        public int Ctrl
        {
            get { return ctrl; }
            set { ctrl = value; }
        }

        /// <summary>
        /// Fixed 256-byte layout: ID and source at 0 and 4, class at 8, versions as numbers at 12
        /// and 20, production date at 44–47, memory at 48–64, battery at 72–79, intervals at 80–96,
        /// measurement summaries at 104–160, property masks at 168 and 176, program and file
        /// versions and file date at 184–200, command settings at 208–224, Ctrl at 232, extended
        /// info from 236.
        /// </summary>
        public DataStruct PackedOptions
        {
            get
            {
                DataStruct options = new DataStruct(256);

                options.SetInt32(0, ID.ID);
                options.SetInt32(4, (int)ID.Source);
                options.SetInt32(8, (int)DevClass);

                options.SetInt64(12, Sys.Core.VersionToNumber(Version));
                options.SetInt64(20, Sys.Core.VersionToNumber(Firmware));

                // Only year, month and day are stored, so any time of day in ProdDate is lost on
                // the round trip.
                options.SetUInt16(44, Sys.Core.RangeWord(ProdDate.Year));
                options.Data[46] = Sys.Core.RangeByte(ProdDate.Month);
                options.Data[47] = Sys.Core.RangeByte(ProdDate.Day);

                options.SetInt64(48, DevMemory);
                options.SetInt64(56, UsedMemory);
                options.SetInt64(64, FreeMemory);

                options.SetInt16(72, Sys.Core.RangeShort(Battery.State));
                // Bit 0 marks a rechargeable battery and bit 1 an empty one.
                ushort mode = 0;
                if (Battery.Mode == BatteryMode.Rechargeable) mode |= 1;
                if (Battery.Empty) mode |= 2;
                options.SetUInt16(74, mode);
                options.SetUInt16(76, Sys.Core.RangeWord(Battery.Date.Year));
                options.Data[78] = Sys.Core.RangeByte(Battery.Date.Month);
                options.Data[79] = Sys.Core.RangeByte(Battery.Date.Day);

                options.SetInt64(80, Interval1.Ticks);
                options.SetInt64(88, Interval2.Ticks);
                options.SetInt64(96, Interval3.Ticks);

                options.SetInt64(104, PrgMeasData.Start.Ticks);
                options.SetInt64(112, PrgMeasData.From.Ticks);
                options.SetInt64(120, PrgMeasData.Until.Ticks);
                options.SetInt64(128, PrgMeasData.Count);

                options.SetInt64(136, DevMeasData.Start.Ticks);
                options.SetInt64(144, DevMeasData.From.Ticks);
                options.SetInt64(152, DevMeasData.Until.Ticks);
                options.SetInt64(160, DevMeasData.Count);

                // Each PropID value is used directly as a bit mask, so two properties' flags stay
                // separate only if their IDs share no bits.
                ulong available = 0;
                ulong enabled = 0;
                foreach (var prop in Properties)
                {
                    if (prop.Available) available |= (ulong)prop.ID;
                    if (prop.Enabled) enabled |= (ulong)prop.ID;
                }
                options.SetUInt64(168, available);
                options.SetUInt64(176, enabled);

                options.SetInt64(184, Sys.Core.VersionToNumber(ProgVersion));
                options.SetInt64(192, Sys.Core.VersionToNumber(FileVersion));
                options.SetInt64(200, FileDate.Ticks);

                options.SetInt32(208, CommandBaud);
                options.SetUInt16(212, (ushort)CommandOptions);
                options.SetInt64(216, MeasTimeOffset);
                options.SetInt64(224, DevTimeDifference);
                options.SetInt32(232, Ctrl);

                options.CopyFrom(ExtDevInfo.Data, 0, 236, ExtDevInfo.Size);

                return options;
            }
            set
            {
                // Blocks shorter than 256 bytes are ignored and leave every field unchanged.
                if (value.Size >= 256)
                {
                    ID.ID = value.GetInt32(0);
                    ID.Source = (LoggerSource)value.GetInt32(4);
                    DevClass = (DeviceClass)value.GetInt32(8);

                    Version = Sys.Core.NumberToVersion(value.GetInt64(12));
                    Firmware = Sys.Core.NumberToVersion(value.GetInt64(20));

                    ProdDate = Sys.Core.EncodeDate(value.GetUInt16(44), value.Data[46], value.Data[47]);

                    DevMemory = value.GetInt64(48);
                    UsedMemory = value.GetInt64(56);
                    FreeMemory = value.GetInt64(64);

                    Battery.State = value.GetInt16(72);
                    var mode = value.GetUInt16(74);
                    Battery.Mode = ((mode & 1) > 0 ? BatteryMode.Rechargeable : BatteryMode.Standard);
                    Battery.Empty = (mode & 2) > 0;
                    Battery.Date = Sys.Core.EncodeDate(value.GetUInt16(76), value.Data[78], value.Data[79]);

                    Interval1.Ticks = value.GetInt64(80);
                    Interval2.Ticks = value.GetInt64(88);
                    Interval3.Ticks = value.GetInt64(96);

                    PrgMeasData.Start.Ticks = value.GetInt64(104);
                    PrgMeasData.From.Ticks = value.GetInt64(112);
                    PrgMeasData.Until.Ticks = value.GetInt64(120);
                    PrgMeasData.Count = value.GetInt64(128);

                    DevMeasData.Start.Ticks = value.GetInt64(136);
                    DevMeasData.From.Ticks = value.GetInt64(144);
                    DevMeasData.Until.Ticks = value.GetInt64(152);
                    DevMeasData.Count = value.GetInt64(160);

                    var available = value.GetUInt64(168);
                    var enabled = value.GetUInt64(176);
                    // The list is rebuilt with one entry for every PropID value, whatever it held
                    // before, and each entry's flags come from the two masks.
                    Properties.Clear();
                    foreach (PropID id in System.Enum.GetValues(typeof(PropID)))
                    {
                        Prop prop = new Prop() { ID = id };
                        prop.State.Available = (available & (ulong)prop.ID) != 0;
                        prop.State.Enabled = (enabled & (ulong)prop.ID) != 0;

                        Properties.Add(prop);
                    }

                    ProgVersion = Sys.Core.NumberToVersion(value.GetInt64(184));
                    FileVersion = Sys.Core.NumberToVersion(value.GetInt64(192));
                    FileDate.Ticks = value.GetInt64(200);

                    CommandBaud = value.GetInt32(208);
                    CommandOptions = (DeviceCommandOption)value.GetUInt16(212);
                    MeasTimeOffset = value.GetInt64(216);
                    DevTimeDifference = value.GetInt64(224);
                    Ctrl = value.GetInt32(232);

                    // Copies extended info back from offset 236, the same place the getter put it.
                    ExtDevInfo.CopyFrom(value.Data, 236, 0, ExtDevInfo.Size);
                }
            }
        }
    }
}

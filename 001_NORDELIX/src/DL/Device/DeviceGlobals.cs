namespace NORDELIX.DL.Device
{
    using NORDELIX.DL;
    using NORDELIX.DL.ELS;
    using NORDELIX.Sys;

    public class CommonVariables
    {
        //additionnal time offset before first measuring
        public long MeasTimeOffset;

        //the time value of the device when LogBook read
        public S104 VarsReadTime;

        //Difference between device time and PC-time during LogBook read
        public long DevTimeDifference;

        public NORDELIX.DL.IEC.ReportInfo IecReportInfo;

        public CommonVariables()
        {
            MeasTimeOffset = 0;
            VarsReadTime = new S104(0);
            DevTimeDifference = 0;
            IecReportInfo = new NORDELIX.DL.IEC.ReportInfo();
        }

        /// <summary>
        /// Copy stored variables from source structure
        /// </summary>
        /// <param name="source"> Structure from where value is copied</param>
        public void CopyFrom(CommonVariables source)
        {
            if (source != null)
            {
                MeasTimeOffset = source.MeasTimeOffset;
                // Only VarsReadTime is assigned directly, while IecReportInfo is copied into the
                // existing object, so the target keeps its own instance of it.
                VarsReadTime = source.VarsReadTime;
                DevTimeDifference = source.DevTimeDifference;
                IecReportInfo.CopyFrom(source.IecReportInfo);
            }
        }
    }

    /// <summary>
    /// Device data structure to save and load from files.
    /// </summary>
    public class DeviceDataTemplate : DataStruct
    {
        //Start indexes of the different parts of the structure
        public const int HeaderStartindex = 0;
        public const int ScrStartindex = 64;
        public const int VariablesStartindex = 128;
        public const int ConfigurationStartindex = 256;
        /// <summary>
        /// Each start index must be at or after the end of the block before it, and the reserve
        /// area runs on to the total size of 8192.
        /// </summary>
        public const int ExtensionStartindex = 4352;
        public const int LinearisationStartindex = 5888;
        public const int EventsStartindex = 6144;
        public const int HeadLinesStartindex = 6656;
        public const int SysCfgStartindex = 7680;
        public const int ReserveStartindex = 7744;

        //total size of the structure
        public DeviceDataTemplate() : base(8192)
        {
            Version = 1;
        }

        /// <summary>
        /// Template version
        /// </summary>
        public int Version
        {
            // Bytes 248 to 255 hold version, class and date, at the end of the variables slot
            // 128..255, which the device variables written from offset 128 do not reach.
            get { return Data[248]; }
            // Values are clamped to one byte before they are stored.
            set { Data[248] = (byte)Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Device class (PU, NQ, ELS, etc..) saved in the file 
        /// </summary>
        public DeviceClass DevClass
        {
            // Any byte value is cast without a check, so an unknown class code comes back as an
            // unnamed enum value.
            get { return (DeviceClass)Data[249]; }
            set { Data[249] = (byte)value; }
        }

        /// <summary>
        /// Save time of the template to file 
        /// </summary>
        public System.DateTime Date
        {
            get
            {
                // The year is stored as a 16-bit value at offsets 252 and 253, with month at 254
                // and day at 255; the time of day is not stored.
                return NORDELIX.Sys.Core.EncodeDate(GetUInt16(252), Data[254], Data[255]);
            }
            set
            {
                SetUInt16(252, Sys.Core.RangeWord((ushort)value.Year));
                Data[254] = Sys.Core.RangeByte((byte)value.Month);
                Data[255] = Sys.Core.RangeByte((byte)value.Day);
            }
        }
    }

    /// <summary>
    /// Base class for devices with external structure 
    /// Contain the ApplyTemplate , FillTemplate and ReadFromStream functions
    /// </summary>
    public class DeviceData
    {
        /// <summary>
        /// Apply the data from template
        /// </summary>
        /// <param name="data"> The template of the device data</param>
        public virtual void ApplyTemplate(DeviceDataTemplate data) { }

        /// <summary>
        /// Save the device structure in a template
        /// </summary>
        /// <param name="data">The template where the data is saved</param>
        public virtual DeviceDataTemplate FillTemplate(DeviceDataTemplate data)
        {
            // The base class copies nothing and only makes sure a template exists, creating one
            // when given null.
            return (data != null) ? data : new DeviceDataTemplate();
        }
    }
}

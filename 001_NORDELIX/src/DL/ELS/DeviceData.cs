/*
 * Holds the ELS device data as three byte buffers (a 35-byte header, 52-byte variables and
 * 512-byte configuration) and moves them to and from the 8192-byte file template at offsets 0, 128
 * and 256. Datalogger owns one DeviceData and exposes its three parts, reports the logbook as
 * usable, and builds a logbook assistant wired to a read-data assistant. KfgFileField turns down
 * both kinds of Kfg conversion.
 */
namespace NORDELIX.DL.ELS
{
    using NORDELIX.DL;
    using NORDELIX.DL.Device;
    using NORDELIX.Sys;

    /// <summary>
    /// ELS data header class
    /// </summary>
    public class DeviceHeader : DeviceStruct
    {
        /// <summary>
        /// 35 bytes fit in the 64-byte header slot, so the copy at offset 0 ends before
        /// ScrStartindex.
        /// </summary>
        public DeviceHeader() : base(35)
        {
        }
    }

    /// <summary>
    /// ELS data variables class
    /// </summary>
    public class DeviceVariables : DeviceStruct
    {
        /// <summary>
        /// 52 bytes written at offset 128 end at byte 180, below bytes 248 to 255 where the
        /// template keeps its version, class and date.
        /// </summary>
        public DeviceVariables() : base(52)
        {
        }
    }

    /// <summary>
    /// ELS data configuration class
    /// </summary>
    public class DeviceConfiguration : DeviceStruct
    {
        /// <summary>
        /// 512 bytes written at offset 256 end at byte 768, well inside the slot that runs up to
        /// ExtensionStartindex (4352).
        /// </summary>
        public DeviceConfiguration() : base(512)
        {
        }
    }

    /// <summary>
    /// ELS device data class
    /// </summary>
    public class DeviceData : NORDELIX.DL.Device.DeviceData
    {
        public DeviceHeader Header;
        public DeviceVariables Variables;
        public DeviceConfiguration Configuration;

        /// <summary>
        /// All three buffers are made here, so CopyFrom and ApplyTemplate always copy into existing
        /// arrays and never replace them.
        /// </summary>
        public DeviceData()
        {
            Header = new DeviceHeader();
            Variables = new DeviceVariables();
            Configuration = new DeviceConfiguration();
        }

        /// <summary>
        /// A null source leaves every part unchanged; otherwise each part copies its own bytes from
        /// the matching part of the source.
        /// </summary>
        public void CopyFrom(DeviceData source)
        {
            if (source != null)
            {
                Header.CopyFrom(source.Header);
                Variables.CopyFrom(source.Variables);
                Configuration.CopyFrom(source.Configuration);
            }
        }

        /// <summary>
        /// data must not be null, since its Data array is read directly; bytes outside the three
        /// copied ranges, including version and class, are ignored.
        /// </summary>
        public override void ApplyTemplate(DeviceDataTemplate data)
        {
            int index = 0;
            System.Array.Copy(data.Data, index, Header.Data, 0, Header.Size);
            index = 128;
            System.Array.Copy(data.Data, index, Variables.Data, 0, Variables.Size);
            index = 256;
            System.Array.Copy(data.Data, index, Configuration.Data, 0, Configuration.Size);
        }

        /// <summary>
        /// Returns the same template it was given, or a new one when none is passed.
        /// </summary>
        public override DeviceDataTemplate FillTemplate(DeviceDataTemplate data = null)
        {
            if (data == null)
                data = new DeviceDataTemplate();

            // The template is tagged with DeviceClass.ELS, so anything that sorts saved
            // templates by DevClass will read it as ELS.
            data.DevClass = DeviceClass.ELS;
            data.Version = 1;

            int index = 0;
            // Only these three ranges are written, so the other bytes of a passed-in template keep
            // whatever they held.
            System.Array.Copy(Header.Data, 0, data.Data, index, Header.Size);
            index = 128;
            System.Array.Copy(Variables.Data, 0, data.Data, index, Variables.Size);
            index = 256;
            System.Array.Copy(Configuration.Data, 0, data.Data, index, Configuration.Size);

            return data;
        }
    }

    /// <summary>
    /// ELS datalogger class
    /// </summary>
    public class Datalogger : NORDELIX.DL.Device.Datalogger
    {
        public DeviceData Module;

        public DeviceHeader Header
        {
            get { return Module.Header; }
        }

        public DeviceVariables Variables
        {
            get { return Module.Variables; }
        }

        public DeviceConfiguration Configuration
        {
            get { return Module.Configuration; }
        }

        /// <summary>
        /// The Header, Variables and Configuration properties read through Module, so assigning a
        /// new Module changes all three at once.
        /// </summary>
        public Datalogger(Control AControl) : base(AControl)
        {
            Module = new DeviceData();
        }

        public override System.Version Firmware
        {
            get { return new System.Version(0, 0, 0, 0); }
        }

        public override PropState GetPropState(PropID id)
        {
            // LogBook is reported as available and enabled; every other property id is answered by
            // the base class.
            if (id == PropID.LogBook)
            {
                return new PropState
                {
                    Available = true,
                    Enabled = true
                };
            }
            return base.GetPropState(id);
        }

        private NORDELIX.DL.ELS.ReadData.Assistant CreateReadDataAssistant()
        {
            return new NORDELIX.DL.ELS.ReadData.Assistant(Control)
            {
                Firmware = Firmware
            };
        }

        /// <summary>
        /// Each call builds a new logbook assistant with its own new reader; the class passed in is
        /// replaced by ELS in that assistant's constructor.
        /// </summary>
        public override NORDELIX.DL.Logbook.Assistant CreateLogBookAssistant(NORDELIX.DL.Storage.DataStorage storage)
        {
            return new NORDELIX.DL.ELS.Logbook.Assistant(DevClass, Control, storage)
            {
                Reader = CreateReadDataAssistant()
            };
        }
    }

    /// <summary>
    /// NORDELIX.Kfg file field class for ELS device
    /// </summary>
    public class KfgFileField : NORDELIX.DL.KfgFileField
    {
        public KfgFileField(DeviceClass devclass) : base(devclass)
        {
        }

        /// <summary>
        /// Both overloads return false and leave their arguments untouched.
        /// </summary>
        public override bool ConvertToDeviceData(KfgFileParams prm, NORDELIX.DL.Device.DeviceData devdata)
        {
            return false;
        }

        public override bool ConvertToDeviceData(KfgFileParams prm, NORDELIX.DL.Configurator configurator)
        {
            return false;
        }
    }
}

/*
 * Models an NQ data logger's memory as six fixed-size sections, bundled in DeviceData: header 26,
 * status 14, variables 25, configuration 512, module record 1024 and extension 256 bytes.
 * ApplyTemplate and FillTemplate map these sections to and from one flat DeviceDataTemplate buffer
 * at the same fixed offsets, so the two methods must change together. The Datalogger owns one
 * DeviceData and exposes its sections through forwarding properties. Its configurator is built
 * from a copy of that data.
 */
using NORDELIX.DL.Device;
using NORDELIX.Sys;
using System;

namespace NORDELIX.DL.NQ
{
    public class DeviceHeader : DeviceStruct
    {
        public DeviceHeader() : base(26) { }
    }

    public class DeviceStatus : DeviceStruct
    {
        public DeviceStatus() : base(14) { }
    }

    public class DeviceVariables : DeviceStruct
    {
        public DeviceVariables() : base(25) { }
    }

    public class DeviceConfiguration : DeviceStruct
    {
        public DeviceConfiguration() : base(512) { }
    }

    public class DeviceModuleRecord : DeviceStruct
    {
        public DeviceModuleRecord() : base(1024) { }
    }

    public class DeviceExtension : DeviceStruct
    {
        public DeviceExtension() : base(256) { }
    }

    public class DeviceData : DL.Device.DeviceData
    {
        public DeviceHeader Header;
        public DeviceStatus Status;
        public DeviceVariables Variables;
        public DeviceConfiguration Configuration;
        public DeviceModuleRecord ModuleRec;
        public DeviceExtension Extension;

        public DeviceData() : base()
        {
            Header = new DeviceHeader();
            Status = new DeviceStatus();
            Variables = new DeviceVariables();
            Configuration = new DeviceConfiguration();
            ModuleRec = new DeviceModuleRecord();
            Extension = new DeviceExtension();
        }

        public void CopyFrom(DeviceData source)
        {
            if(source != null)
            {
                Header.CopyFrom(source.Header);
                Status.CopyFrom(source.Status);
                Variables.CopyFrom(source.Variables);
                Configuration.CopyFrom(source.Configuration);
                ModuleRec.CopyFrom(source.ModuleRec);
                Extension.CopyFrom(source.Extension);
            }
        }

        /// <summary>
        /// Layout in the template buffer: header at 0, status at 26 right after the header,
        /// variables at 128, configuration at 256, module record at 768 and extension at 4352. The
        /// gaps between sections are not read. The buffer must hold at least 4352 + 256 = 4608
        /// bytes, or Array.Copy throws.
        /// </summary>
        public override void ApplyTemplate(DeviceDataTemplate data)
        {
            int offset = 0;
            Array.Copy(data.Data, offset, Header.Data, 0, Header.Size);

            offset += Header.Size;
            Array.Copy(data.Data, offset, Status.Data, 0, Status.Size);

            // The offset is set absolutely rather than accumulated; accumulating would give 26 +
            // 14 = 40.
            offset = 128;
            Array.Copy(data.Data, offset, Variables.Data, 0, Variables.Size);

            offset = 256;
            Array.Copy(data.Data, offset, Configuration.Data, 0, Configuration.Size);

            // The module record follows the configuration directly, at 256 + 512 = 768.
            offset += Configuration.Size;
            Array.Copy(data.Data, offset, ModuleRec.Data, 0, ModuleRec.Size);

            offset = 4352;
            Array.Copy(data.Data, offset, Extension.Data, 0, Extension.Size);
        }

        /// <summary>
        /// Writes the same layout as ApplyTemplate in the other direction. A null argument gets a
        /// new template. The NQ class and layout version 1 are stamped on it. Bytes in the gaps
        /// between sections keep whatever the passed template already held.
        /// </summary>
        public override DeviceDataTemplate FillTemplate(DeviceDataTemplate data = null)
        {
            if (data == null)
                data = new DeviceDataTemplate();

            data.DevClass = DeviceClass.NQ;
            data.Version = 1;

            int offset = 0;
            Array.Copy(Header.Data, 0, data.Data, offset, Header.Size);

            offset += Header.Size;
            Array.Copy(Status.Data, 0, data.Data, offset, Status.Size);

            offset = 128;
            Array.Copy(Variables.Data, 0, data.Data, offset, Variables.Size);

            offset = 256;
            Array.Copy(Configuration.Data, 0, data.Data, offset, Configuration.Size);

            offset += Configuration.Size;
            Array.Copy(ModuleRec.Data, 0, data.Data, offset, ModuleRec.Size);

            offset = 4352;
            Array.Copy(Extension.Data, 0, data.Data, offset, Extension.Size);

            return data;
        }
    }

    public class Datalogger : DL.Device.Datalogger
    {
        public DeviceData Module;

        public DeviceHeader Header { get { return Module.Header; } }
        public DeviceStatus Status { get { return Module.Status; } }
        public DeviceVariables Variables { get { return Module.Variables; } }
        public DeviceConfiguration Configuration { get { return Module.Configuration; } }
        public DeviceModuleRecord ModuleRec { get { return Module.ModuleRec; } }
        public DeviceExtension Extension { get { return Module.Extension; } }

        public Datalogger(DL.Control AControl) : base(AControl) 
        {
            Module = new DeviceData();
        }

        /// <summary>
        /// Reads a header from the device at addr into a scratch object. It succeeds only if the
        /// read reports success and the stored Header Equals the header just read.
        /// </summary>
        public override bool IdentityCheck(byte addr)
        {
            Control.ReportActivity(ActivityID.IdentityCheck);
            DeviceHeader module = new DeviceHeader();
            return (DoReadHeader(addr, true, false, module) && Header.Equals(module));
        }

        /// <summary>
        /// Resets each section object in place instead of replacing it, so references obtained
        /// through the forwarding properties keep pointing at the live sections.
        /// </summary>
        public override void ResetDeviceParameters()
        {
            Header.Reset();
            Status.Reset();
            Variables.Reset();
            Configuration.Reset();
            ModuleRec.Reset();
            Extension.Reset();
        }

        protected override DL.Configurator CreateConfigurator() { return new Configurator(this); }

        public bool DoReadHeader(byte AAddress, bool ASendCmd, bool AReadOnly, DeviceHeader AData)
        {
            return false;
        }
    }
}

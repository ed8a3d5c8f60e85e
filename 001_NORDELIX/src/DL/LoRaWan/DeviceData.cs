/*
 * Bundles one header, variables and configuration buffer and moves them as a group: CopyFrom
 * copies each part from another instance, and the template methods place them at byte offsets 0,
 * 128 and 256 of a DeviceDataTemplate, tagged with class LoRa and version 1.
 */
using System;
using NORDELIX.DL.Device;
using NORDELIX.Sys;

namespace NORDELIX.DL.LoRaWan
{
    public class DeviceData : DL.Device.DeviceData
    {
        public DeviceHeader Header;
        public DeviceVariables Variables;
        public DeviceConfiguration Configuration;

        public DeviceData()
        {
            this.Header = new DeviceHeader();
            this.Variables = new DeviceVariables();
            this.Configuration = new DeviceConfiguration();
        }

        /// <summary>
        /// A null source is ignored and this instance stays unchanged.
        /// </summary>
        public void CopyFrom(DeviceData source)
        {
            if (source != null)
            {
                this.Header.CopyFrom(source.Header, true);
                this.Variables.CopyFrom(source.Variables, true);
                this.Configuration.CopyFrom(source.Configuration, true);
            }
        }

        /// <summary>
        /// Offsets must match FillTemplate. Each part copies its own Size bytes, so the template
        /// array must reach 256 plus the configuration size, or Array.Copy throws.
        /// </summary>
        public override void ApplyTemplate(DL.Device.DeviceDataTemplate data)
        {
            int i = 0;
            Array.Copy(data.Data, i, this.Header.Data, 0, this.Header.Size);
            i = 128;
            Array.Copy(data.Data, i, this.Variables.Data, 0, this.Variables.Size);
            i = 256;
            Array.Copy(data.Data, i, this.Configuration.Data, 0, this.Configuration.Size);
        }

        public override DL.Device.DeviceDataTemplate FillTemplate(DL.Device.DeviceDataTemplate data = null)
        {
            // With no template given a new one is created; a template passed in is overwritten in
            // place and returned.
            if (data == null)
            {
                data = new DeviceDataTemplate();
            }

            data.DevClass = DeviceClass.LoRa;
            data.Version = 1;
            int i = 0;
            Array.Copy(this.Header.Data, 0, data.Data, i, this.Header.Size);
            i = 128;
            Array.Copy(this.Variables.Data, 0, data.Data, i, this.Variables.Size);
            i = 256;
            Array.Copy(this.Configuration.Data, 0, data.Data, i, this.Configuration.Size);

            return data;
        }
    }
}

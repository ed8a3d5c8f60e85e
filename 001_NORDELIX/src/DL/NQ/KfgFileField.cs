/*
 * Holds the NQ part of a configuration file record and converts between the file's data block and
 * this object. SetData reads either a device data template from NORDELIX3 files or the raw layout
 * of configuration, extension and date. GetData builds the outgoing block for a given file
 * version. Both ConvertToDeviceData overloads return false without touching their arguments.
 */
using NORDELIX.DL;
using NORDELIX.DL.Device;
using NORDELIX.Sys;
using System;

namespace NORDELIX.DL.NQ
{
    public class KfgFileField : DL.KfgFileField
    {
        public DeviceConfiguration Configuration = new DeviceConfiguration();
        public DeviceExtension Extension = new DeviceExtension();

        public KfgFileField(DeviceClass devclass) : base(devclass) { }

        public override void SetData(KfgFileParams prm, DataStruct block)
        {
            // NORDELIX3 files carry a device data template, and only the device class and date are
            // taken from it. Other versions hold raw configuration, extension and date.
            if (prm.Version == KfgFileVersion.NORDELIX3)
            {
                DeviceDataTemplate data = new DeviceDataTemplate();
                // Only the smaller of the two sizes is copied, so a short block fills just the
                // start of the template.
                data.CopyFrom(block.Data, 0, 0, Math.Min(block.Size, data.Size));

                DevClass = data.DevClass;
                Date = data.Date;
            }
            else
            {
                // Each section is copied only when the block is long enough to hold it whole.
                // Otherwise that section keeps its previous contents.
                if (block.Size >= Configuration.Size)
                    Array.Copy(block.Data, 0, Configuration.Data, 0, Configuration.Size);

                int offset = Configuration.Size;
                if (block.Size >= offset + Extension.Size)
                    Array.Copy(block.Data, offset, Extension.Data, 0, Extension.Size);

                offset += Extension.Size;
                // The date follows configuration and extension, at offset 512 + 256 = 768. A
                // 16-bit value at 768 and the bytes at 770 and 771 are passed to Core.EncodeDate
                // in that order. Blocks shorter than 1024 bytes get a DateTime of 0 ticks instead.
                if (block.Size >= 1024)
                    Date = Core.EncodeDate(block.GetUInt16(offset), block.Data[offset+2], block.Data[offset+3]);
                else
                    Date = new DateTime(0);
            }
        }

        public override DataStruct GetData(KfgFileVersion vers)
        {
            if(vers == KfgFileVersion.NORDELIX3)
                return new DeviceDataTemplate()
                {
                    DevClass = DeviceClass.NQ,
                    Version = 1,
                    Date = this.Date
                };
            // Non-NORDELIX3 output is an empty 1024-byte block. Nothing from this field is written
            // into it.
            return new DataStruct(1024);
        }

        public override bool ConvertToDeviceData(KfgFileParams prm, DL.Device.DeviceData devdata)
        {
            return false;
        }

        public override bool ConvertToDeviceData(KfgFileParams prm, DL.Configurator configurator)
        {
            return false;
        }
    }
}

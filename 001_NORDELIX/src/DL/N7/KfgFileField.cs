/*
 * Holds one N7 configuration record as a DeviceData module and moves it between file blocks and
 * device data. SetData unpacks a file block into Module, GetData packs Module back into a block
 * for a given file version, and ConvertToDeviceData copies Module into a DeviceData of the exact
 * N7 type. NORDELIX3 files go through a DeviceDataTemplate as a whole. Other versions use fixed
 * offsets: variables at 0, linearisation at 128, configuration at 1024 and, for N7X, events at
 * 5120.
 */
using System;
using System.Linq;
using NORDELIX.DL.Device;
using NORDELIX.Sys;

namespace NORDELIX.DL.N7
{
    public class KfgFileField : NORDELIX.DL.KfgFileField
    {
        public DeviceData Module;

        public KfgFileField(DeviceClass devclass) : base(devclass)
        {
            // A fresh module per field, so SetData fills only the parts the block is long enough
            // to hold and leaves the rest as constructed.
            Module = new DeviceData();
        }

        public override String ShortText
        {
            get { return Module.Configuration.ShortText; }
        }

        /// <summary>
        /// NORDELIX3 files carry a whole template; every other version is split by fixed offsets.
        /// Variables, linearisation and configuration are read only when the block is at least 5120
        /// bytes long, and events only when it is at least 5632.
        /// </summary>
        public override void SetData(KfgFileParams prm, DataStruct block)
        {
            if (prm.Version == KfgFileVersion.NORDELIX3)
            {
                DeviceDataTemplate template = new DeviceDataTemplate();
                // Copies at most template.Size bytes, so a longer block is cut off and a shorter
                // one leaves the rest of the template as constructed.
                template.CopyFrom(block.Data, 0, 0, Math.Min(block.Size, template.Size));
                Module.ApplyTemplate(template);
                DevClass = template.DevClass;
                Date = template.Date;
            }
            else
            {
                if (prm.WithHeader)
                    Array.Copy(prm.Data, 89, Module.SCR.Data, 0, Module.SCR.Size);
                if (block.Size >= 5120)
                {
                    Array.Copy(block.Data, 0, Module.Variables.Data, 0, 74);
                    Array.Copy(block.Data, 128, Module.Linearisation.Data, 0, 256);
                    Array.Copy(block.Data, 1024, Module.Configuration.Data, 0, 4096);
                    Date = Module.Configuration.ConfigDate;
                }
                else
                    Date = new DateTime(0);

                if (block.Size >= 5632)
                    Array.Copy(block.Data, 5120, Module.Events.Data, 0, 512);
            }
        }

        public override DataStruct GetData(KfgFileVersion vers)
        {
            // Date is refreshed from the configuration first, because the year, month and day
            // written at bytes 74 to 77 come from it.
            Date = Module.Configuration.ConfigDate;
            if (vers == KfgFileVersion.NORDELIX3)
            {
                return Module.FillTemplate(null);
            }
            else
            {
                // N7X blocks are 5632 bytes so the events fit after the configuration. Other
                // versions stop at 5120, which SetData accepts without reading events.
                DataStruct block = new DataStruct(vers == KfgFileVersion.N7X ? 5632 : 5120);

                Array.Copy(Module.Variables.Data, 0, block.Data, 0, 74);
                // Bytes 74 to 77 are written only here, and SetData never reads them back but
                // takes Date from the configuration.
                block.SetUInt16(74, Core.RangeWord(Date.Year));
                block.Data[76] = Core.RangeByte(Date.Month);
                block.Data[77] = Core.RangeByte(Date.Day);
                Array.Copy(Module.Linearisation.Data, 0, block.Data, 128, 256);
                // The first 512 configuration bytes are written twice: here at 512 and again
                // inside the full copy at 1024. SetData reads only the copy at 1024.
                Array.Copy(Module.Configuration.Data, 0, block.Data, 512, 512);
                Array.Copy(Module.Configuration.Data, 0, block.Data, 1024, 4096);
                if (vers == KfgFileVersion.N7X)
                    Array.Copy(Module.Events.Data, 0, block.Data, 5120, 512);
                return block;
            }
        }

        public override bool ConvertToDeviceData(KfgFileParams prm, NORDELIX.DL.Device.DeviceData devdata)
        {
            // This is an exact type check, so a subclass of DeviceData is refused and the method
            // returns false.
            if (devdata.GetType() == typeof(DeviceData))
            {
                DeviceData modDevData = (DeviceData)devdata;
                if (prm.Version == KfgFileVersion.NORDELIX3)
                {
                    modDevData.CopyFrom(Module);
                }
                else
                {
                    // As in SetData, the system control bytes are read from offset 89 only when
                    // WithHeader is set.
                    if (prm.WithHeader)
                        Array.Copy(prm.Data, 89, modDevData.SCR.Data, 0, modDevData.SCR.Size);
                    // The three text fields at bytes 24 to 61 of the system control record become
                    // the first 38 bytes of the header. Without WithHeader they come from whatever
                    // SCR the target already holds.
                    Array.Copy(modDevData.SCR.Data, 24, modDevData.Header.Data, 0, 38);
                    modDevData.Configuration.CopyFrom(Module.Configuration, true);
                    modDevData.Variables.CopyFrom(Module.Variables, true);
                    modDevData.Linearisation.CopyFrom(Module.Linearisation, true);
                    // Events are copied only for N7X, matching the larger block that GetData
                    // builds for that version.
                    if (prm.Version == KfgFileVersion.N7X)
                    {
                        modDevData.Events.CopyFrom(Module.Events, true);
                    }
                }
                return true;
            }
            else
                return false;
        }

        public override bool ConvertToDeviceData(KfgFileParams prm, NORDELIX.DL.Configurator configurator)
        {
            // Also requires the exact Configurator type. The && stops before the cast when the
            // type differs, and the result is then false.
            return (configurator.GetType() == typeof(Configurator)) && ConvertToDeviceData(prm, ((Configurator)configurator).Module);
        }
    }
}

/*
 * Configurator for NQ devices. It holds its own DeviceData, filled from the logger's Module at
 * construction. Its section properties forward to that separate object, not to the logger's
 * Module.
 */
using NORDELIX.DL.Device;

namespace NORDELIX.DL.NQ
{
    public class Configurator : DL.Configurator
    {
        public DeviceData Module;

        public DeviceHeader Header { get { return Module.Header; } }
        public DeviceStatus Status { get { return Module.Status; } }
        public DeviceVariables Variables { get { return Module.Variables; } }
        public DeviceConfiguration Configuration { get { return Module.Configuration; } }
        public DeviceModuleRecord ModuleRec { get { return Module.ModuleRec; } }
        public DeviceExtension Extension { get { return Module.Extension; } }

        public Configurator(Datalogger device) : base(device) 
        {
            DevClass = device.DevClass;
            Module = new DeviceData();
            // If the device's Module is null, the fresh sections stay as constructed, because
            // DeviceData.CopyFrom skips null sources.
            Module.CopyFrom(device.Module);
        }
    }
}

/*
 * Boot assistant for iSens devices. It fixes the device and boot class, switches to flash mode 2,
 * and picks the file pattern and filter from the mode: .txt for mode 0 and .bin otherwise.
 * SendUpdate only sends in mode 2, passing the image to the iSens datalogger's chunked update.
 * Every other path, including any exception, returns TransferError.
 */
using NORDELIX.DL.Boot;
using NORDELIX.DL.Device;
using NORDELIX.DL.Parameterisation;

namespace NORDELIX.DL.iSens.Boot
{
    public class Assistant : NORDELIX.DL.Boot.Assistant
    {
        public Assistant(Parameter parameter) : base(parameter)
        {
            DevClass = DeviceClass.iSens;
            BootFile = new BootFileInfo();
        }

        /// <summary>
        /// With no subversion the title is just the fixed name; otherwise the base formatting is
        /// used.
        /// </summary>
        public override string VersionTitle(DeviceBootClass bootclass, int subversion = -1)
        {
            if (subversion != -1)
                return base.VersionTitle(bootclass, subversion);
            return "iSens";
        }

        protected override void DetermineDeviceParameter(DL.Device.Datalogger device)
        {
            base.DetermineDeviceParameter(device);
            // These are set after the base call so they override whatever it determined. Mode 2
            // also makes CommModuleNeeded true and selects the .bin pattern.
            Parameter.BootClass = NORDELIX.DL.Boot.DeviceBootClass.iSens;
            Parameter.FlashMode = 2;
        }

        public override string DetermineFileName()
        {
            if (Parameter.FlashMode == 0) return "*.txt";
            else return "*.bin";
        }

        public override string FileFilter()
        {
            if (Parameter.FlashMode == 0) return Localization.Text(IDS.Textdateien) + "|*.txt";
            else return Localization.Text(IDS.Binaerdateien) + "|*.bin";
        }

        public override bool CommModuleNeeded { get { return Parameter.FlashMode == 2; } }

        public override ErrorCode SendUpdate(DL.Device.Datalogger device, byte addr, NORDELIX.DL.Boot.BootFileInfo file)
        {
            try
            {
                switch (Parameter.FlashMode)
                {
                    case 0:
                    case 1:
                        break;
                    case 2:
                        // The device must be the iSens Datalogger. Any other type throws in the
                        // cast, and the catch turns that into TransferError.
                        if (((Datalogger)device).DoSendUpdate(addr, file.Data, (int)file.Size))
                            return ErrorCode.OK;
                        break;
                }
            }
            catch { }
            return NORDELIX.DL.Boot.ErrorCode.TransferError;
        }
    }
}

/*
 * Boot support for N6 loggers: it reads the boot class, subversion, hardware version and flash
 * mode from the connected logger, builds the firmware file name from those values and sends the
 * update over XModem. DetermineFileName works from the FlashMode and SubVersion that
 * DetermineDeviceParameter stores in Parameter, so it only gives a device-specific name once those
 * are filled in.
 */
using NORDELIX.DL.Boot;
using System;

namespace NORDELIX.DL.N6.Boot
{
    public class Assistant : NX.Boot.Assistant
    {
        public Assistant(Parameter parameter) : base(parameter)
        {
            DevClass = DeviceClass.N6;
        }

        public override string VersionTitle(DeviceBootClass bootclass, int subversion = -1)
        {
            switch (subversion)
            {
                case 0: return "6.0 Standard";
                case 1: return "6.1 EX1";
                case 3: return "6.3 ZKA V1";
                case 4: return "6.4 ZKA mini";
                case 5: return "6.5 N6/60";
                case 6: return "6.6 N6/80";
                case 7: return "6.7 ZKA V2";
                case 8: return "6.8 N6/80-2";
                case 9: return "6.9 N6/60-2";
                // 0x63 is decimal 99, so this title stands for subversion 99.
                case 0x63: return "6.99 ExUhr";
                default:
                    // Other non-negative subversions get a plain number, e.g. 2 gives "6.2"; -1 or
                    // any other negative value gives the generic title.
                    if (subversion >= 0)
                    {
                        return "6." + subversion.ToString();
                    }

                    return "DL N6 V2";
            }
        }

        public override int SubVersionCount(DeviceBootClass bootclass)
        {
            // The count of 100 covers subversion numbers 0 to 99, so it reaches the highest titled
            // value, 0x63.
            return 100;
        }

        protected override void DetermineDeviceParameter(NORDELIX.DL.Device.Datalogger device)
        {
            var dev = (NORDELIX.DL.NX.Datalogger)device;

            Parameter.BootClass = DeviceBootClass.N6_V2;
            Parameter.SubVersion = dev.ExtVars.BootSub;
            Parameter.HardwareVersion = new Version(dev.SCR.HwVers, 0);
            // Hardware version 6 selects flash mode 1 and any other version gives 0;
            // DetermineFileName branches on this value.
            Parameter.FlashMode = (dev.SCR.HwVers == 6) ? 1 : 0;

            Parameter.XModem = true;

            base.DetermineDeviceParameter(device);
        }

        public override string DetermineFileName()
        {
            string result;
            // In flash mode 1 the name is built from the subversion, e.g. subversion 5 gives
            // "N6x_65.bin". Otherwise each subversion has a fixed name, and 0, 8, 9 and any other
            // value fall to "N6x_50.bin".
            if (Parameter.FlashMode == 1)
            {
                result = "N6x_6" + Parameter.SubVersion.ToString();
            }
            else
            {
                switch (Parameter.SubVersion)
                {
                    case 1: { result = "N6x_50_EX1"; } break;
                    case 2: { result = "N6x_50_MPK"; } break;
                    case 3: { result = "N6x_50_ZKA"; } break;
                    case 4: { result = "N6x_50_CAN"; } break;
                    case 5: { result = "N658_60"; } break;
                    case 6: { result = "N680_60"; } break;
                    case 7: { result = "N6_ZKA2"; } break;
                    default: { result = "N6x_50"; }  break;
                }
            }

            result += ".bin";
            return result;
        }

        public override ErrorCode SendUpdate(Device.Datalogger device, byte addr, BootFileInfo file)
        {
            // When the command line already runs at 115200 baud, -1 is passed instead of
            // Parameter.Speed.
            return SendUpdateXModem(device, addr, file.Data, (device.Control.CommandBaud == 115200) ? -1 : Parameter.Speed);
        }
    }
}

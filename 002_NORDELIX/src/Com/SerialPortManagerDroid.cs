/*
 * Creates Android serial port devices, copying the given parameters into each new device's Params
 * before returning it; the Android device class adds nothing to its base.
 */
using NORDELIX.Soft.App;
using NORDELIX.Com;

namespace NORDELIX.Com
{
    public class SerialPortManagerDroid : SerialPortManager
    {
        public override SerialPortDevice CreateDevice(CommDeviceParams AParams)
        {
            SerialPortDeviceDroid device = new SerialPortDeviceDroid();
            device.Params.CopyFrom(AParams);
            return device;
        }
    }
    public class SerialPortDeviceDroid : SerialPortDevice
    {
    }
}

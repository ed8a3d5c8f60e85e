/*
 * Holds the inputs for a device search; the constructor starts with an unknown class, DevAddress
 * and Baud at -1, Echo off and InfoText on.
 */
namespace NORDELIX.DL
{
    public class DeviceSearchParams
    {
        public DeviceClass DeviceClass;
        public int DevAddress;
        public int Baud;
        public bool Echo;
        public bool InfoText;

        public DeviceSearchParams()
        {
            DeviceClass = DeviceClass.unknown;
            DevAddress = -1;
            Baud = -1;
            Echo = false;
            InfoText = true;
        }

    }
}

/*
 * Carries what a device search reports: one baud rate, the device class, and the found addresses
 * as bytes, starting empty.
 */
using System.Collections.Generic;

namespace NORDELIX.DL
{
    public class DeviceSearchResult
    {
        public int Baud;
        public List<byte> Addresses;
        public DeviceClass DeviceClass;

        public DeviceSearchResult()
        {
            Baud = -1;
            Addresses = new List<byte>();
            DeviceClass = DeviceClass.unknown;
        }
    }
}

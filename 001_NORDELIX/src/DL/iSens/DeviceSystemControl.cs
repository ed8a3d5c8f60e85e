/*
 * Wraps a 5-byte block with the hardware main and sub numbers at bytes 0 and 1 and the firmware
 * main, sub and revision at bytes 2 to 4. Firmware combines those last three bytes into a
 * read-only Version.
 */
using NORDELIX.DL.Device;
using System;

namespace NORDELIX.DL.iSens
{
    public class DeviceSystemControl : DeviceStruct
    {
        public DeviceSystemControl() : base(5) { }

        public byte HwMain
        {
            get { return Data[0]; }
            set { Data[0] = value; }
        }

        public byte HwSub
        {
            get { return Data[1]; }
            set { Data[1] = value; }
        }

        public byte FwMain
        {
            get { return Data[2]; }
            set { Data[2] = value; }
        }

        public byte FwSub
        {
            get { return Data[3]; }
            set { Data[3] = value; }
        }

        public byte FwRev
        {
            get { return Data[4]; }
            set { Data[4] = value; }
        }

        public Version Firmware
        {
            get { return new Version(Data[2], Data[3], Data[4]); }
        }
    }
}

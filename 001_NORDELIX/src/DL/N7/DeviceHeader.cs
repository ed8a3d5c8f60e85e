/*
 * Maps named fields of a 64-byte device header onto fixed offsets in the DeviceStruct buffer. It
 * holds single bytes for the version and the firmware parts, 16-bit values at 41 and 43, and a
 * 32-bit flag set at 47. A new header starts at version 7.0, and the flag helpers read, modify and
 * write back the whole 32-bit Flags value.
 */
using System;
using NORDELIX.Sys;

namespace NORDELIX.DL.N7
{
    public class DeviceHeader : DeviceStruct
    {
        public DeviceHeader()
          : base(64)
        {
            Version = 7;
            Subversion = 0;
        }

        public byte Version
        {
            get { return Data[45]; }
            set { Data[45] = value; }
        }

        public byte Subversion
        {
            get { return Data[46]; }
            set { Data[46] = value; }
        }

        public byte FwMain
        {
            get { return Data[38]; }
            set { Data[38] = value; }
        }

        public byte FwSub
        {
            get { return Data[39]; }
            set { Data[39] = value; }
        }

        public byte FwRev
        {
            get { return Data[40]; }
            set { Data[40] = value; }
        }

        /// <summary>
        /// Built fresh from bytes 38, 39 and 40 on every read, so bytes 3, 1 and 12 give 3.1.12. It
        /// has no setter, so change the firmware through FwMain, FwSub and FwRev.
        /// </summary>
        public Version Firmware
        {
            get { return new Version(Data[38], Data[39], Data[40]); }
        }

        public ushort Polynomial
        {
            get { return GetUInt16(41); }
            set { SetUInt16(41, value); }
        }

        public ushort Preset
        {
            get { return GetUInt16(43); }
            set { SetUInt16(43, value); }
        }

        public HeaderFlag Flags
        {
            get { return (HeaderFlag)GetUInt32(47); }
            set { SetUInt32(47, (uint)value); }
        }

        /// <summary>
        /// With a combined mask this is true as soon as any one of its bits is set.
        /// </summary>
        public bool GetFlag(HeaderFlag flag)
        {
            return (Flags & flag) != 0;
        }

        public void SetFlag(HeaderFlag flag, Boolean value)
        {
            if (value)
                Flags |= flag;
            else
                Flags &= ~flag;
        }
    }
}

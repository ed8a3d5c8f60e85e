/*
 * Gives named access to a 35-byte device header held in DeviceStruct's Data buffer, each property
 * reading or writing a fixed offset. The layout is 16-bit values at 0, 2, 4 and 6, firmware bytes
 * at 8 to 10, a 9-character text at 11, and hardware bytes at 20 and 22. An 8-character serial
 * number sits at 27 to 34 and ends exactly at the buffer's end.
 */
using System;

namespace NORDELIX.DL.iModem
{
    public class DeviceHeader : DeviceStruct
    {
        public DeviceHeader()
            : base(35)
        {
        }
        
        public UInt16 CRC
        {
              get { return GetUInt16(0); }
              set { SetUInt16(0,value); }
        }
        
        public UInt16 Polynomial
        {
              get { return GetUInt16(2); }
              set { SetUInt16(2,value); }
        }
        
        public UInt16 Preset
        {
              get { return GetUInt16(4); }
              set { SetUInt16(4,value); }
        }
        
        public UInt16 ProdYear
        {
              get { return GetUInt16(6); }
              set { SetUInt16(6,value); }
        }
        
        public Byte FwMain
        {
            get { return Data[8]; }
            set { Data[8] = value; }
        }
        
        public Byte FwSub
        {
            get { return Data[9]; }
            set { Data[9] = value; }
        }
        
        public Byte FwRev
        {
            get { return Data[10]; }
            set { Data[10] = value; }
        }

        /// <summary>
        /// Read-only; it combines bytes 8, 9 and 10 as the three parts of a Version, so the bytes
        /// 2, 1, 5 give 2.1.5.
        /// </summary>
        public Version Firmware
        {
            get { return new Version(Data[8], Data[9], Data[10]); }
        }
        
        public String Info
        {
            get { return GetAnsiText(11, 9); }
            set { SetAnsiText(11, 9,value); }
        }

        public Byte HwMain
        {
            get { return Data[20]; }
            set { Data[20] = value; }
        }

        public Byte HwSub
        {
            get { return Data[22]; }
            set { Data[22] = value; }
        }

        public String SerialNumber
        {
            get { return GetAnsiText(27,8); }
            set { SetAnsiText(27,8,value); }
        }
    }
}

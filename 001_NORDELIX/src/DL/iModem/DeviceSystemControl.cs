/*
 * Maps a 64-byte system-control block in DeviceStruct's Data buffer onto properties at fixed
 * offsets. Four 16-bit words sit at 0 to 7, hardware bytes at 8 and 9, and an 8-character serial
 * number at 10 to 17. The CRC sits in the last two bytes, 62 and 63, rather than at the front as
 * in DeviceHeader.
 */
using NORDELIX.Sys;
using System;

namespace NORDELIX.DL.iModem
{
    public class DeviceSystemControl : DeviceStruct
    {
        public DeviceSystemControl()
            : base(64)
        {
        }
        
        public UInt16 Version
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
        
        public UInt16 ProdDays
        {
              get { return GetUInt16(6); }
              set { SetUInt16(6,value); }
        }

        /// <summary>
        /// Kept only as the day count in ProdDays, which S104 converts in both directions, so
        /// setting the date rewrites offset 6.
        /// </summary>
        public DateTime ProdDate
        {
            get { return S104.DaysToDate(ProdDays); }
            set { ProdDays = (UInt16) S104.DateToDays(value); }
        }

        public Byte HwMain
        {
            get { return Data[8]; }
            set { Data[8] = value; }
        }
        
        public Byte HwSub
        {
            get { return Data[9]; }
            set { Data[9] = value; }
        }

        public String SerialNumber
        {
            get { return GetAnsiText(10, 8); }
            set { SetAnsiText(10, 8, value); }
        }

        public UInt16 CRC
        {
            get { return GetUInt16(62); }
            set { SetUInt16(62,value); }
        }
    }
}

/*
 * Exposes a 32-byte block of device variables in DeviceStruct's Data buffer as properties tied to
 * fixed offsets that together cover every byte. The layout is a 32-bit value at 0, a word at 4, a
 * clock at 6 to 12, single bytes at 13 to 19 and 16-bit words from 20 to 31.
 */
using NORDELIX.Sys;
using System;

namespace NORDELIX.DL.iModem
{
    public class DeviceVariables : DeviceStruct
    {
        public DeviceVariables()
            : base(32)
        {
        }
        
        public UInt32 FDCO
        {
              get { return GetUInt32(0); }
              set { SetUInt32(0,value); }
        }
        
        public UInt16 FTAR
        {
            get { return GetUInt16(4); }
              set { SetUInt16(4,value); }
        }
        
        /// <summary>
        /// The clock is stored as seven bytes: century, two-digit year, month, day, hour, minute
        /// and second. So 2024-03-05 14:07:09 becomes 20, 24, 3, 5, 14, 7, 9, and the getter
        /// rebuilds the year as 20 * 100 + 24. Fractions of a second are dropped, and the getter
        /// throws ArgumentOutOfRangeException when the bytes do not form a valid date, for example
        /// month 0.
        /// </summary>
        public DateTime CurrentTime
        {
              get {
                Int32 year = Data[6] * 100 + Data[7];
                Int32 month = Data[8];
                Int32 day = Data[9];
                Int32 hour = Data[10];
                Int32 minute = Data[11];
                Int32 second = Data[12];
                return new DateTime(year, month, day, hour, minute, second);
              }
              set {
                Data[6] = Core.RangeByte(value.Year / 100);
                Data[7] = Core.RangeByte(value.Year % 100);
                Data[8] = Core.RangeByte(value.Month);
                Data[9] = Core.RangeByte(value.Day);
                Data[10] = Core.RangeByte(value.Hour);
                Data[11] = Core.RangeByte(value.Minute);
                Data[12] = Core.RangeByte(value.Second);
              }
        }

        /// <summary>
        /// Stored separately; setting CurrentTime does not update it.
        /// </summary>
        public Byte WeekDay
        {
            get { return Data[13]; }
            set { Data[13] = value; }
        }
        
        public Byte AlarmCtrl
        {
            get { return Data[14]; }
            set { Data[14] = value; }
        }
        
        public Byte AlarmStat
        {
            get { return Data[15]; }
            set { Data[15] = value; }
        }
        
        public Byte LEDtimer
        {
            get { return Data[16]; }
            set { Data[16] = value; }
        }
        
        public Byte LEDtimeOut
        {
            get { return Data[17]; }
            set { Data[17] = value; }
        }
        
        public Byte BCC
        {
            get { return Data[18]; }
            set { Data[18] = value; }
        }
        
        /// <summary>AktSMSmsk</summary>
        public Byte AktSMSmsk
        {
            get { return Data[19]; }
            set { Data[19] = value; }
        }
        
        /// <summary>
        /// Exposed as Int32 but stored as a 16-bit word; the setter passes the value through
        /// Core.RangeWord before storing it.
        /// </summary>
        public Int32 BatCharge
        {
            get { return GetUInt16(20); }
            set { SetUInt16(20, Core.RangeWord(value)); }
        }

        /// <summary>ProgCtrl</summary>
        public UInt16 PrgCtrl
        {
            get { return GetUInt16(22); }
            set { SetUInt16(22, value); }
        }
        
        /// <summary>ProgStat</summary>
        public UInt16 PrgStat
        {
            get { return GetUInt16(24); }
            set { SetUInt16(24, value); }
        }
        
        public UInt16 MTimeOut
        {
            get { return GetUInt16(26); }
            set { SetUInt16(26, value); }
        }

        public UInt16 Wintimer
        {
            get { return GetUInt16(28); }
            set { SetUInt16(28, value); }
        }

        public UInt16 RdTimer
        {
            get { return GetUInt16(30); }
            set { SetUInt16(30, value); }
        }
	}
}

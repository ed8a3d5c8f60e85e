/*
 * Gives typed access to a 64-byte iSens configuration block. Scalar settings live at fixed
 * offsets. A 16-bit control word at 0x06 packs the digit count, time base, digit rate and several
 * flags that other properties build on. Digits scales FlowLimit, MeasRange and DisplayRange, and
 * TimeBase scales ImpulseNumerator. The bytes from 0x08 to 0x13 are read under two views: as
 * impulse numbers and a flow limit, or as a measuring range and a display range in raw 16-bit
 * units. Writing through one view therefore changes the other.
 */
using NORDELIX.DL.Device;
using NORDELIX.Sys;
using System;

namespace NORDELIX.DL.iSens
{
    public class DeviceConfiguration : DeviceStruct
    {
        public DeviceConfiguration() : base(64) { }

        public byte Address
        {
            get { return Data[0x00]; }
            set { Data[0x00] = value; }
        }

        /// <summary>
        /// Stored divided by 100 in a 16-bit word at 0x04. Example: 19200 is stored as 192, while
        /// 9650 becomes 96 and reads back as 9600.
        /// </summary>
        public int Baud
        {
            get { return GetUInt16(0x04) * 100; }
            set { SetUInt16(0x04, Core.RangeWord(value / 100)); }
        }

        public int SensDelay
        {
            // Signed byte at 0x01. The setter passes the value through Core.RangeInt8 before
            // storing it.
            get { return GetInt8(0x01); }
            set { SetInt8(0x01, Core.RangeInt8(value)); }
        }

        public int SampleCount
        {
            get { return GetUInt16(0x02); }
            set { SetUInt16(0x02, Core.RangeWord(value)); }
        }

        public ConfigCtrlFlag Ctrl
        {
            get { return (ConfigCtrlFlag)GetUInt16(0x06); }
            set { SetUInt16(0x06, (ushort)value); }
        }

        public bool GetCtrlFlag(ConfigCtrlFlag flag)
        {
            // True if any bit of the flag is set, so a multi-bit mask counts as set even when only
            // part of it is.
            return ((ushort)Ctrl & (ushort)flag) > 0;
        }

        /// <summary>
        /// Reads and rewrites the whole control word through Ctrl, so all other bits are kept.
        /// </summary>
        public void SetCtrlFlag(ConfigCtrlFlag flag, bool value)
        {
            if (value)
                Ctrl |= flag;
            else
                Ctrl &= ~flag;
        }

        /// <summary>
        /// The lowest two bits hold a digit count from 0 to 3. The setter clears the Digits mask
        /// first, so any value outside 1 to 3 leaves 0 digits.
        /// </summary>
        public int Digits
        {
            get { return (ushort)Ctrl & 3; }
            set
            {
                Ctrl &= ~ConfigCtrlFlag.Digits;
                switch (value)
                {
                    case 1: Ctrl |= ConfigCtrlFlag.Digits1; break;
                    case 2: Ctrl |= ConfigCtrlFlag.Digits2; break;
                    case 3: Ctrl |= ConfigCtrlFlag.Digits; break;
                }
            }
        }

        public bool NonLinear
        {
            get { return GetCtrlFlag(ConfigCtrlFlag.Lin); }
            set { SetCtrlFlag(ConfigCtrlFlag.Lin, value); }
        }

        public bool Namur
        {
            get { return GetCtrlFlag(ConfigCtrlFlag.Namur); }
            set { SetCtrlFlag(ConfigCtrlFlag.Namur, value); }
        }

        public bool IsImpulse
        {
            get { return GetCtrlFlag(ConfigCtrlFlag.Impulse); }
            set { SetCtrlFlag(ConfigCtrlFlag.Impulse, value); }
        }

        public int TimeBase
        {
            // No time-base bits means 0 and the minute flag means 1; any other combination reads
            // as 2.
            get
            {
                switch (Ctrl & ConfigCtrlFlag.TimeBase)
                {
                    case ConfigCtrlFlag.None: return 0;
                    case ConfigCtrlFlag.TimeBase_min: return 1;
                    default: return 2;
                }
            }
            set
            {
                // Because the bits are cleared first, values other than 1 and 2 select time base
                // 0.
                Ctrl &= ~ConfigCtrlFlag.TimeBase;
                switch (value)
                {
                    case 1: Ctrl |= ConfigCtrlFlag.TimeBase_min; break;
                    case 2: Ctrl |= ConfigCtrlFlag.TimeBase_h; break;
                }
            }
        }

        public double ImpulseNumerator
        {
            get
            {
                // The stored count is divided by 60 or 3600 according to TimeBase, and the setter
                // multiplies by the same factor. Example: with TimeBase 1, a stored 600 reads as
                // 10, and writing 10 stores 600.
                uint raw = GetUInt32(0x08);
                switch (TimeBase)
                {
                    case 1: return raw / 60u;
                    case 2: return raw / 3600u;
                    default: return raw;
                }
            }
            set
            {
                uint raw = GetUInt32(0x08);
                // If the conversion throws, raw keeps the value read above, so the block is left
                // unchanged.
                try
                {
                    switch (TimeBase)
                    {
                        case 1: raw = Core.FloatToUInt32(value, 0) * 60u; break;
                        case 2: raw = Core.FloatToUInt32(value, 0) * 3600u; break;
                        default: raw = Core.FloatToUInt32(value, 0); break;
                    }
                }
                catch { }
                SetUInt32(0x08, raw);
            }
        }

        public double ImpulseDenominator
        {
            get { return GetUInt32(0x0C); }
            set { SetUInt32(0x0C, Core.FloatToUInt32(value, 0)); }
        }

        public double FlowLimit
        {
            // Stored as an integer scaled by 10 to the power of Digits. Example: Digits 2 and a
            // limit of 12.5 store 1250.
            get { return GetUInt32(0x10) / Math.Pow(10, Digits); }
            set { SetUInt32(0x10, Core.FloatToUInt32(value * Math.Pow(10, Digits), 0)); }
        }

        public int DigRate
        {
            get
            {
                switch (Ctrl & ConfigCtrlFlag.DigRate)
                {
                    case ConfigCtrlFlag.DigRate1: return 1;
                    case ConfigCtrlFlag.Lin: return 2;
                    case ConfigCtrlFlag.None: return 3;
                    default: return 0;
                }
            }
            set
            {
                // The digit-rate bits are cleared first. 0 sets the whole DigRate mask, 1 sets
                // DigRate1 and 2 sets the Lin flag. Other values leave the bits clear, which the
                // getter reads back as 3.
                Ctrl &= ~ConfigCtrlFlag.DigRate;
                switch (value)
                {
                    case 0: Ctrl |= ConfigCtrlFlag.DigRate; break;
                    case 1: Ctrl |= ConfigCtrlFlag.DigRate1; break;
                    case 2: Ctrl |= ConfigCtrlFlag.Lin; break;
                }
            }
        }

        /// <summary>
        /// Main hardware 3 gives flow when the impulse flag is set and status otherwise. 1 gives
        /// pressure, 4 gives temperature, and any other value gives analog.
        /// </summary>
        public SensorType SensorType(int hwmain)
        {
            switch (hwmain)
            {
                case 3: return IsImpulse ? DL.SensorType.Flow : DL.SensorType.Status;
                case 1: return DL.SensorType.Pressure;
                case 4: return DL.SensorType.Temperature;
                default: return DL.SensorType.Analog;
            }
        }

        public MeasRange MeasRange
        {
            get
            {
                MeasRange range = default(MeasRange);
                // The end is the start plus the width, both scaled by 10 to the power of Digits.
                // Example: a raw start of -500 and a width of 2000 with Digits 2 give -5.00 to
                // 15.00.
                uint width = BitConverter.ToUInt32(Data, 0x08);
                int start = BitConverter.ToInt32(Data, 0x0C);
                range.Start = start / Math.Pow(10, Digits);
                range.End = width / Math.Pow(10, Digits) + range.Start;
                range.Digits = Digits;
                return range;
            }
            set
            {
                // Digits is written first so that the control word matches the scale used for
                // width and start. Both are rounded to the nearest integer.
                Digits = value.Digits;
                Array.Copy(BitConverter.GetBytes((uint)Math.Round(value.Width * Math.Pow(10, value.Digits))), 0, Data, 0x08, 4);
                Array.Copy(BitConverter.GetBytes((int)Math.Round(value.Start * Math.Pow(10, value.Digits))), 0, Data, 0x0C, 4);
            }
        }

        private double AduToAnalogVal(ushort adu)
        {
            uint width = BitConverter.ToUInt32(Data, 0x08);
            int start = BitConverter.ToInt32(Data, 0x0C);
            try
            {
                // Maps 0 to 65535 onto start to start + width, rounding by doubling, dividing,
                // adding 1 and halving. Example: width 2000, start 0 and adu 32768 give (131072000
                // / 65535 + 1) >> 1 = 2001 >> 1 = 1000.
                long scaled = ((long)(((ulong)adu * width) << 1) / 65535 + 1) >> 1;
                return (scaled + start) / Math.Pow(10, Digits);
            }
            catch
            {
                // Any exception falls back to the range start.
                return start / Math.Pow(10, Digits);
            }
        }

        private ushort AnalogValToAdu(double val, ushort def)
        {
            try
            {
                uint width = BitConverter.ToUInt32(Data, 0x08);
                int start = BitConverter.ToInt32(Data, 0x0C);
                long raw = Core.IsValid(val) ? (long)Math.Round(val * Math.Pow(10, Digits)) : 0;
                // Inverse of AduToAnalogVal, with the same rounding. Invalid values are treated as
                // raw 0. Example: 10.00 with Digits 2, start 0 and width 2000 gives (131070000 /
                // 2000 + 1) >> 1 = 32768. A width of 0 throws and returns def.
                return (ushort)(((((raw - start) * 65535) << 1) / (long)width + 1) >> 1);
            }
            catch { }
            return def;
        }

        public MeasRange DisplayRange
        {
            get
            {
                ushort start = GetUInt16(0x10);
                ushort end = GetUInt16(0x12);
                return new MeasRange()
                {
                    Start = AduToAnalogVal(start),
                    End = AduToAnalogVal(end),
                    Digits = Digits
                };
            }
            set
            {
                // The limits are converted against the measuring range currently stored, so
                // MeasRange must be written first. A failed conversion stores 0 for the start and
                // 0xFFFF for the end.
                Digits = value.Digits;
                SetUInt16(0x10, AnalogValToAdu(value.Start, 0));
                SetUInt16(0x12, AnalogValToAdu(value.End, 0xFFFF));
            }
        }

        public string SerialNumber
        {
            get { return GetAnsiText(0x30, 16); }
        }

        public string SensorUnit
        {
            get { return GetAnsiText(0x30, 16, 1); }
        }
    }
}

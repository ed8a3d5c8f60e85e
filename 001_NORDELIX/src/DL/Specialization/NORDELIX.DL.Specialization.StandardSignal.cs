using System;
using NORDELIX.Sys;

namespace NORDELIX.DL.Specialization
{
    /// <summary>Definition of one special MP signal</summary>
    public class StandardSignal : DeviceStruct
    {

        //------------------------------------------------------------------------------
        #region CTors

        /// <summary>Initializes the instance of class StandardSignal</summary>
        /// <param name="source"></param>
        public StandardSignal(StandardSignal source = null)
            : base(12)
        {
            // Unit must not be null because TimeBase calls IndexOf on it.
            Unit = "";
            if (source != null) CopyFrom(source);
        }

        #endregion
        //------------------------------------------------------------------------------
        #region Properties

        /// <summary>Channel unit - derived from channel name unit</summary>
        public string Unit { get; set; }
        /// <summary>Begin of measured range (in MP signal independent from impulses)</summary>
        public double MeasRangeStart { get; set; }
        /// <summary>End of measured range (in MP signal independent from impulses)</summary>
        public double MeasRangeEnd { get; set; }
        /// <summary>Impulse value numerator</summary>
        public double ImpulseNumerator { get; set; }
        /// <summary>Impulse value denominator</summary>
        public double ImpulseDenominator { get; set; }

        /// <summary>Copy all content from other StandardSignal</summary>
        /// <param name="source"></param>
        public void CopyFrom(StandardSignal source)
        {
            if (source != null)
            {
                CopyFrom(source, true);
                Unit = source.Unit;
                MeasRangeStart = source.MeasRangeStart;
                MeasRangeEnd = source.MeasRangeEnd;
                ImpulseNumerator = source.ImpulseNumerator;
                ImpulseDenominator = source.ImpulseDenominator;
            }
        }

        /// <summary>Convert starndard signal data to displayable data</summary>
        public void Init()
        {
            // Bytes 2..5 and 6..9 have two meanings. For a range they hold a signed start and an
            // unsigned span, scaled by 10^Digits; for an impulse signal they hold the numerator
            // register and the denominator. Both readings are filled here, and Update writes back
            // only the one chosen by the Impulse flag.
            MeasRangeStart = GetInt32(2) / Math.Pow(10, Digits);
            // Example: with Digits = 2, start = -150 and span = 1000 give -1.50..8.50.
            MeasRangeEnd = MeasRangeStart + GetUInt32(6) / Math.Pow(10, Digits);
            ImpulseNumerator = GetUInt32(2);
            try
            {
                // The register is scaled to a rate per time base. For example, with TimeBase 1
                // (min) and Digits 0, a register of 61440 reads back as 1.
                ImpulseNumerator /= Math.Pow(10, Digits);
                switch (TimeBase)
                {
                    //        0     1     2            65536 pulses each n second
                    //        1.024 61.44 3686.4 1024 pulses each second
                    case 0: ImpulseNumerator /= 1024; break;   //pulses per second => 65536 pulses each n second
                    case 1: ImpulseNumerator /= 61440; break;  //pulses per minute => 65536 pulses each n second
                    case 2: ImpulseNumerator /= 3686400; break; //pulses per hour => 65536 pulses each n second
                }
            }
            catch { };
            // The denominator is taken as a raw integer, with no digit scaling.
            ImpulseDenominator = GetUInt32(6);
        }
        /// <summary>Convert displayable data to  starndard signal data</summary>
        public void Update()
        {
            if (Impulse)
            {
                long reg = 1;
                try
                {
                    if (Core.IsValid(ImpulseNumerator))
                    {
                        double d = ImpulseNumerator * Math.Pow(10, Digits);
                        //d: relation new speed: old speed
                        //d>1: too many pulses or too much digits after comma
                        //d<1: too less pulses; - new: 1 pulse in n periods
                        switch (TimeBase)
                        {
                            //        0     1     2            65536 pulses each n second
                            //        1.024 61.44 3686.4 1024 pulses each second
                            case 0: d *= 1024; break;   //pulses per second => 65536 pulses each n second
                            case 1: d *= 61440; break;  //pulses per minute => 65536 pulses each n second
                            case 2: d *= 3686400; break; //pulses per hour => 65536 pulses each n second
                        }
			            // This is the inverse of Init. Results below 1 are clamped to 1, so the
			            // register is never 0, and values are capped at UInt32.MaxValue. An
			            // unknown time base (-1) applies no rate factor.
			            reg = (d.CompareTo(1.0)<0) ? 1 : ((d.CompareTo(UInt32.MaxValue)>0) ? UInt32.MaxValue : (long)Math.Round(d));
                    }
                }
                catch { };
                SetUInt32(2, (UInt32)reg);
                long reg2 = 0;
                if (Core.IsValid(ImpulseDenominator))
                {
                    try
                    {
                        // Negative values become 0 and values are capped at UInt32.MaxValue before
                        // rounding.
                        reg2 = (ImpulseDenominator.CompareTo(0.0)<0) ? 0 : (ImpulseDenominator.CompareTo(UInt32.MaxValue)>0) ? UInt32.MaxValue : (long)Math.Round(ImpulseDenominator);
                    }
                    catch { };
                }
                SetUInt32(6, (UInt32)reg2);
            }
            else
            {
                //Check start and end of measurements
                int reg = 0;
                double mstart = 0;
                if (Core.IsValid(MeasRangeStart))
                {
                    mstart = MeasRangeStart;
                    try
                    {
                        reg = (int)Math.Round(MeasRangeStart * Math.Pow(10, Digits));
                    }
                    catch { };
                }
                SetInt32(2, reg);

                reg = 0;
                if (Core.IsValid(MeasRangeEnd))
                {
                    try
                    {
                        // The end is stored as a span from the start. An invalid start counts as
                        // 0, so the span is then the whole end value.
                        reg = (int)Math.Round((MeasRangeEnd - mstart) * Math.Pow(10, Digits));
                    }
                    catch { };
                }
                SetInt32(6, reg);
            }
        }

        #endregion
        //------------------------------------------------------------------------------
        #region Members

        //------------------------------------------------------------------------------
        #region Control byte

        /// <summary>Control byte</summary>
        public StandardSignalFlag Ctrl
        {
            get { return (StandardSignalFlag)Data[0]; }
            set { Data[0] = (byte)value; }
        }

        /// <summary>get flag</summary>
        /// <param name="flag"></param>
        /// <returns></returns>
        private bool GetFlag(StandardSignalFlag flag)
        {
            return (((byte)Ctrl) & ((byte)flag)) > 0;
        }
        /// <summary>Set flag</summary>
        /// <param name="flag"></param>
        /// <param name="value"></param>
        public void SetFlag(StandardSignalFlag flag, bool value)
        {
            if (value) Ctrl |= flag; else Ctrl = (StandardSignalFlag)(((byte)Ctrl) & (~(byte)flag));
        }
        /// <summary>If signal is used</summary>
        public bool Used
        {
            get { return GetFlag(StandardSignalFlag.Used); }
            set { SetFlag(StandardSignalFlag.Used, value); }
        }
        /// <summary>If signal is impulse weighting</summary>
        public bool Impulse
        {
            get { return GetFlag(StandardSignalFlag.Impulse); }
            set { SetFlag(StandardSignalFlag.Impulse, value); }
        }
        /// <summary>if signal is displayed</summary>
        public bool Visible
        {
            get { return GetFlag(StandardSignalFlag.Visible); }
            set { SetFlag(StandardSignalFlag.Visible, value); }
        }
        /// <summary>If signal is stored</summary>
        public bool Store
        {
            get { return GetFlag(StandardSignalFlag.Store); }
            set { SetFlag(StandardSignalFlag.Store, value); }
        }
        /// <summary>Number of digits after point</summary>
        public int Digits
        {
            // The low two bits of the control byte hold Digits (0..3), so the Digits flag must
            // cover exactly bits 0 and 1 for the clear in the setter to work.
            get { return Data[0] & 3; }
            set
            {
                SetFlag(StandardSignalFlag.Digits, false);
                // Values are clamped to 0..3 and ORed in only after the old bits have been
                // cleared.
                Data[0] |= (byte)((value < 0) ? 0 : ((value > 3) ? 3 : value));
            }
        }

        #endregion
        //------------------------------------------------------------------------------
        #region Binary info bytes

        /// <summary>Channel index</summary>
        public int Channel
        {
            // The low nibble is the channel (0..15) and the high nibble is the machine (0..15).
            // Values out of range are clamped.
            get { return Data[1] & 0x0f; }
            set
            {
                byte c = (byte)((value < 0) ? 0 : ((value > 15) ? 15 : value));
                Data[1] &= unchecked((byte)~0x0f);
                Data[1] |= c;
            }
        }
        /// <summary>Machine index</summary>
        public int Machine
        {
            get { return (Data[1] >> 4) & 0x0f; }
            set
            {
                byte c = (byte)((value < 0) ? 0 : ((value > 15) ? 15 : value));
                c <<= 4;
                Data[1] &= unchecked((byte)~0xf0);
                Data[1] |= c;
            }
        }



        #endregion
        //------------------------------------------------------------------------------

        /// <summary>Get time base from unit</summary>
        public int TimeBase
        {
            get
            {
                int pos = Unit.IndexOf('/');
                // Only the text after the first '/' counts and the comparison is case-sensitive,
                // so "m/s" gives 0 and "l/Min" gives -1.
                string tb = pos >= 0 ? Unit.Substring(Unit.IndexOf('/') + 1) : "";
                if (String.Compare(tb, "s", false) == 0) return 0;
                else if (String.Compare(tb, "min", false) == 0) return 1;
                else if (String.Compare(tb, "h", false) == 0) return 2;
                return -1;
            }
        }

        #endregion
        //------------------------------------------------------------------------------

    }
}

/*
 * Wraps one 24-byte channel record and turns its raw bits and ADU counts into typed channel
 * settings and scaled measurement values. The record holds a 16-bit flag word at offset 0 and
 * fixed binary fields behind it. The same bits and bytes mean different things depending on the
 * sensor type in the flag word: digital impulse, digital status, or one of the analog types.
 * FillTemplate reads the record into a ChannelParameterData. ApplyTemplate rebuilds the record
 * from one: it first copies the template's Original bytes, then calls the setters in an order that
 * later conversions depend on.
 */
using System;
using NORDELIX.DL.NORDELIX3;

namespace NORDELIX.DL.NX
{
    /// <summary>
    /// Byte map as the accessors below use it: 0-1 flag word; 2-5 analog range width or impulse
    /// numerator; 6-9 analog range start or impulse denominator; 10-11 and 12-13 analog lower and
    /// upper limit ADU, or 10-13 flow numerator; 14-15 hysteresis ADU, or 14-17 flow denominator;
    /// 16-17 and 18-19 display range ADU, with 18-19 also the flow limit; 20 calculation mode or
    /// external address; 21 calculation sources or external flags; 22-23 external register or
    /// option value.
    /// </summary>
    public class DeviceChannel : DeviceStruct
    {
        #region Konstanten

        /// <summary>
        /// Several masks below share a bit position, and which meaning applies depends on the
        /// Digital bit and, for digital channels, on 0x0800. For example, 0x0800 is the analog
        /// resolution bit but marks an impulse channel when Digital is set. Likewise 0x0400 is the
        /// impulse type, the status port or the analog extra-resolution bit.
        /// </summary>
        private const ushort chpUsed = 0x8000;
        private const ushort chpActive = 0x4000;

        private const ushort chpCalculated = 0x2000;

        private const ushort chpDigital = 0x1000;
        private const ushort chpImpulse = 0x0800;
        private const ushort chpHighRes = 0x0800;
        private const ushort chpImpulseType = 0x0400;
        private const ushort chpAnalogPort = 0x0400;
        private const ushort chpExternADC = 0x0400;

        private const ushort chpSource = 0x0300;
        /// <summary>
        /// Tested against the word at offset 22 (OptVal), not against the flag word.
        /// </summary>
        private readonly ushort chpHiSource = 0x8000;

        /// <summary>
        /// On status channels bits 0x0080 and 0x0040 are the alarm flags. On analog channels the
        /// same two bits are DigitsA, and on impulse channels 0x0040 is LowFrequency.
        /// </summary>
        private const ushort chpStateAlarm01 = 0x0080;

        private const ushort chpStateAlarm10 = 0x0040;
        private const ushort chpLowFrequency = 0x0040;
        private const ushort chpNonLinear = 0x0020;
        private const ushort chpImpFlow = 0x0020;
        private const ushort chpImpCounter = 0x0010;

        private const ushort chpDigitsQ = 0x000c;
        private const ushort chpDigitsQ1 = 0x0004;
        private const ushort chpDigitsQ2 = 0x0008;
        private const ushort chpDigitsQ3 = 0x000c;
        private const ushort chpDigitsV = 0x0003;
        private const ushort chpDigitsV1 = 0x0001;
        private const ushort chpDigitsV2 = 0x0002;
        private const ushort chpDigitsV3 = 0x0003;

        /// <summary>
        /// Bits 2-4 select the analog sensor type, in eight steps of 4 from 0x0000 to 0x001c. They
        /// are only read as a type when Digital is clear; digital channels use bits 2-3 for DigitsQ
        /// and bit 4 for the impulse counter flag.
        /// </summary>
        private const ushort chpaType = 0x001c;
        private const ushort chpPressure = 0x0000;
        private const ushort chpTemperatur = 0x0004;
        private const ushort chpHumidity = 0x0008;
        private const ushort chpAnalog = 0x000c;
        private const ushort chpKeller = 0x0010;
        private const ushort chpStandard = 0x0014;
        private const ushort chpFrequency = 0x0018;
        private const ushort chpForce = 0x001c;

        private const ushort chpDigitsA = 0x00c0;
        private const ushort chpDigitsA1 = 0x0040;
        private const ushort chpDigitsA2 = 0x0080;
        private const ushort chpDigitsA3 = 0x00c0;
        /// <summary>
        /// DigitsU uses the same bits 0-1 as DigitsV: analog channels read them as DigitsU, impulse
        /// channels as DigitsV.
        /// </summary>
        private const ushort chpDigitsU = 0x0003;
        private const ushort chpDigitsU1 = 0x0001;
        private const ushort chpDigitsU2 = 0x0002;
        private const ushort chpDigitsU3 = 0x0003;
        #endregion

        #region Konstruktor

        /// <summary>
        /// The base is given the record size 24; every offset used below lies inside it, the last
        /// field being the word at 22.
        /// </summary>
        public DeviceChannel()
            : base(24)
        {
        }

        #endregion

        #region Hilfsroutinen für Flags

        /// <summary>
        /// True when any bit of the mask is set, so a multi-bit mask such as chpSource tests for a
        /// nonzero field.
        /// </summary>
        private bool GetFlag(ushort flag)
        {
            return (GetUInt16(0) & flag) > 0;
        }

        /// <summary>
        /// Read-modify-write of the flag word; a multi-bit mask is set or cleared as a whole, which
        /// Source relies on to zero its two-bit field.
        /// </summary>
        private void SetFlag(ushort flag, bool val)
        {
            ushort tmp = GetUInt16(0);

            if (val)
                tmp |= flag;
            else
                tmp &= (ushort)~flag;

            SetUInt16(0, tmp);
        }
        #endregion

        #region gemeinsame Eigenschaften

        public bool Used
        {
            get
            {
                return GetFlag(chpUsed);
            }

            set
            {
                SetFlag(chpUsed, value);
            }
        }

        public bool Active
        {
            get
            {
                return GetFlag(chpActive);
            }

            set
            {
                SetFlag(chpActive, value);
            }
        }

        public bool Digital
        {
            get
            {
                return GetFlag(chpDigital);
            }

            set
            {
                SetFlag(chpDigital, value);
            }
        }

        public bool Calculated
        {
            get
            {
                return GetFlag(chpCalculated);
            }

            set
            {
                SetFlag(chpCalculated, value);
            }
        }

        /// <summary>
        /// Two-bit field in bits 8-9, range 0-3; HighSource in the word at 22 extends it, as
        /// FillTemplate adds 4 when that bit is set.
        /// </summary>
        public int Source
        {
            get
            {
                ushort sensor = (ushort)((GetUInt16(0) & chpSource) >> 8);
                return sensor;
            }
            set
            {
                // The field is cleared first, so any value outside 1-3 leaves it 0; value 2, for
                // example, ends with bits 8-9 holding 0x0200.
                SetFlag(chpSource, false);

                switch (value)
                {
                    case 1:
                        SetFlag(0x0100, true);
                        break;
                    case 2:
                        SetFlag(0x0200, true);
                        break;
                    case 3:
                        SetFlag(0x0300, true);
                        break;
                }
            }
        }

        public bool ImpulseCounter
        {
            get
            {
                return GetFlag(chpImpCounter);
            }

            set
            {
                SetFlag(chpImpCounter, value);
            }
        }

        public bool ImpulseFlow
        {
            get
            {
                return GetFlag(chpImpFlow);
            }

            set
            {
                SetFlag(chpImpFlow, value);
            }
        }

        public bool LowFrequency
        {
            get
            {
                return GetFlag(chpLowFrequency);
            }

            set
            {
                SetFlag(chpLowFrequency, value);
            }
        }

        public bool StateAlarm01
        {
            get
            {
                return GetFlag(chpStateAlarm01);
            }

            set
            {
                SetFlag(chpStateAlarm01, value);
            }
        }

        public bool StateAlarm10
        {
            get
            {
                return GetFlag(chpStateAlarm10);
            }

            set
            {
                SetFlag(chpStateAlarm10, value);
            }
        }

        /// <summary>
        /// Digital channels only distinguish impulse (bit 0x0800 set) from status; the analog type
        /// field is ignored for them.
        /// </summary>
        public SensorType SensorType
        {
            get
            {
                ushort tmp = GetUInt16(0);
                if ((tmp & chpDigital) > 0)
                {
                    if ((tmp & chpHighRes) > 0)
                        return SensorType.Impulse;

                    return SensorType.Status;
                }
                else
                {
                    // Masking with chpaType leaves one of exactly eight values, each mapped by a
                    // case below.
                    tmp &= chpaType;

                    switch (tmp)
                    {
                        case chpPressure:
                            return SensorType.Pressure;

                        case chpTemperatur:
                            return SensorType.Temperature;

                        case chpHumidity:
                            return SensorType.Humidity;

                        case chpAnalog:
                            return SensorType.Analog;

                        case chpKeller:
                            return SensorType.Transmitter;

                        case chpStandard:
                            return SensorType.Standard;

                        case chpFrequency:
                            return SensorType.Frequency;

                        case chpForce:
                            return SensorType.Force;

                        default:
                            return SensorType.unknown;
                    }
                }
            }

            set
            {
                // The Digital, 0x0800 and type bits are all cleared before the new type is set.
                // This also clears the analog resolution bit 0x0800 and, because the type field
                // overlaps them, DigitsQ and the impulse counter flag, so callers set those after
                // the type, as ApplyTemplate does. A value with no case here, such as Counter or
                // Flow, leaves all these bits 0, which reads back as Pressure.
                ushort tmp = GetUInt16(0);
                tmp &= unchecked((ushort)~chpDigital);
                tmp &= unchecked((ushort)~chpHighRes);
                tmp &= unchecked((ushort)~chpaType);

                switch (value)
                {
                    case SensorType.Impulse:
                        tmp |= chpDigital | chpHighRes;
                        break;
                    case SensorType.Status:
                        tmp |= chpDigital;
                        break;
                    case SensorType.Pressure:
                        tmp |= chpPressure;
                        break;
                    case SensorType.Temperature:
                        tmp |= chpTemperatur;
                        break;
                    case SensorType.Humidity:
                        tmp |= chpHumidity;
                        break;
                    case SensorType.Analog:
                        tmp |= chpAnalog;
                        break;
                    case SensorType.Transmitter:
                        tmp |= chpKeller;
                        break;
                    case SensorType.Standard:
                        tmp |= chpStandard;
                        break;
                    case SensorType.Frequency:
                        tmp |= chpFrequency;
                        break;
                    case SensorType.Force:
                        tmp |= chpForce;
                        break;
                }

                SetUInt16(0, tmp);
            }
        }

        /// <summary>
        /// Impulse channels add up their counter and flow fields: both give 48, counter alone 32,
        /// flow alone 16, and neither falls through to 8. Status channels are 8. Analog channels
        /// combine 0x0800 and 0x0400: both give 16, only 0x0400 gives 14, only 0x0800 gives 12, and
        /// neither gives 8.
        /// </summary>
        public int ResInBits
        {
            get
            {
                ushort tmp = GetUInt16(0);

                if ((tmp & chpDigital) > 0 && (tmp & chpHighRes) > 0)
                {
                    if ((tmp & chpImpCounter) > 0 && (tmp & chpImpFlow) > 0)
                        return 48;

                    if ((tmp & chpImpCounter) > 0)
                        return 32;

                    if ((tmp & chpImpFlow) > 0)
                        return 16;
                }
                else
                {
                    if ((tmp & chpDigital) > 0)
                        return 8;

                    if ((tmp & chpHighRes) > 0 && (tmp & chpImpulseType) > 0)
                        return 16;

                    if ((tmp & chpHighRes) == 0 && (tmp & chpImpulseType) > 0)
                        return 14;

                    if ((tmp & chpHighRes) > 0 && (tmp & chpImpulseType) == 0)
                        return 12;
                }
                return 8;
            }

            set
            {
                // Only analog channels are changed; writing to a digital channel does nothing. 12
                // sets 0x0800, 14 sets 0x0400, 16 sets both, and any other value clears both,
                // giving 8 bits.
                if (!Digital)
                {
                    SetFlag(0x0800, value == 12 || value == 16);
                    SetFlag(0x0400, value == 14 || value == 16);
                }
            }
        }

        /// <summary>
        /// Byte length of the channel's value. For impulse channels it is 4 for the counter plus 2
        /// for the flow, so 0 when neither flag is on. Status channels give 1, and analog channels
        /// give 2 when either resolution bit is set and 1 otherwise.
        /// </summary>
        public int ResInBytes
        {
            get
            {
                int result = 0;
                ushort tmp = GetUInt16(0);
                if ((tmp & (chpDigital|chpHighRes)) == (chpDigital|chpHighRes)) // Digital und High Res
                {
                    if ((tmp & (ushort)chpImpCounter) > 0)
                        result += 4;
                    if ((tmp & (ushort)chpImpFlow) > 0)
                        result += 2;
                }
                else
                {
                    if ((tmp & (ushort)chpDigital) > 0) // nur Digital
                        result += 1;
                    else
                    {
                        if ((tmp & (chpHighRes|chpExternADC)) > 0) // High Res, sonst Low Res
                            result += 2;
                        else
                            result += 1;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Full-scale ADU count used by every conversion: 1 for impulse, 255 for status and 8-bit
        /// analog, and 65535 for any analog resolution above 8 bits, so 12- and 14-bit values are
        /// also scaled against 65535.
        /// </summary>
        public uint ResInADU
        {
            get
            {
                ushort tmp = GetUInt16(0);
                if ((tmp & (ushort)chpDigital) > 0 && (tmp & (ushort)chpHighRes) > 0) // Digital und High Res
                    return 1;

                if ((tmp & (ushort)chpDigital) > 0)
                    return 255;

                if ((tmp & (chpHighRes|chpExternADC)) > 0) // High Res, sonst Low Res
                    return 65535;

                return 255;
            }
        }

        public bool NonLinear
        {
            get
            {
                return GetFlag(chpNonLinear);
            }

            set
            {
                SetFlag(chpNonLinear, value);
            }
        }

        /// <summary>
        /// Decimals of the analog range in bits 6-7; 0 when the field is clear, and the setter
        /// stores 0 for any value outside 1-3.
        /// </summary>
        public int DigitsA
        {
            get
            {
                ushort tmp = GetUInt16(0);
                tmp &= chpDigitsA;

                switch (tmp)
                {
                    case chpDigitsA1:
                        return 1;

                    case chpDigitsA2:
                        return 2;

                    case chpDigitsA3:
                        return 3;
                }

                return 0;
            }

            set
            {
                ushort tmp = GetUInt16(0);
                tmp &= unchecked((ushort)~chpDigitsA);
                switch (value)
                {
                    case 1:
                        tmp |= chpDigitsA1;
                        break;
                    case 2:
                        tmp |= chpDigitsA2;
                        break;
                    case 3:
                        tmp |= chpDigitsA3;
                        break;
                }
                SetUInt16(0, tmp);
            }
        }

        /// <summary>
        /// Decimals of the analog display range in bits 0-1; the setter stores 0 for any value
        /// outside 1-3.
        /// </summary>
        public int DigitsU
        {
            get
            {
                ushort tmp = GetUInt16(0);
                tmp &= chpDigitsU;

                switch (tmp)
                {
                    case chpDigitsU1:
                        return 1;

                    case chpDigitsU2:
                        return 2;

                    case chpDigitsU3:
                        return 3;
                }

                return 0;
            }

            set
            {
                ushort tmp = GetUInt16(0);
                tmp &= unchecked((ushort)~chpDigitsU);
                switch (value)
                {
                    case 1:
                        tmp |= chpDigitsU1;
                        break;
                    case 2:
                        tmp |= chpDigitsU2;
                        break;
                    case 3:
                        tmp |= chpDigitsU3;
                        break;
                }
                SetUInt16(0, tmp);
            }
        }

        /// <summary>
        /// For analog channels the signed start (bytes 6-9) and unsigned width (bytes 2-5) are
        /// integers scaled by 10^DigitsA, and End is start plus width. Example: DigitsA 1, start
        /// -200 and width 700 give Start -20.0 and End 50.0.
        /// </summary>
        public MeasRange MeasRange
        {
            get
            {
                MeasRange m = new MeasRange();
                switch (SensorType)
                {
                    case SensorType.Impulse:
                        m.Start=0.0;
                        // The impulse range is the fixed count constant divided by 10^DigitsV, the
                        // same as MeasRangeV.
                        m.End=0x3B9AC9FF/Math.Pow(10.0,DigitsV);
                        m.Digits=DigitsV;
                        break;
                    case SensorType.Status:
                        m.Start=0.0;
                        m.End=1.0;
                        m.Digits=0;
                        break;
                    default:
                        m.Start=(BitConverter.ToInt32(Data,6))/Math.Pow(10.0,DigitsA);
                        m.End=BitConverter.ToUInt32(Data,2)/Math.Pow(10.0,DigitsA)+m.Start;
                        m.Digits=DigitsA;
                        break;
                }
                return m;
            }
            // Impulse and status ranges are fixed, and the setter ignores them. For analog
            // channels DigitsA is written first, then width and start are rounded to integers at
            // 10^Digits; Start -20.0, Width 70.0 and Digits 1 store -200 and 700. This must run
            // before the limits, display range and hysteresis are set, since they convert through
            // these fields.
            set
            {
                switch (SensorType)
                {
                    case SensorType.Impulse:
                    case SensorType.Status:
                        break;
                    default:
                        DigitsA=value.Digits;
                        Array.Copy(BitConverter.GetBytes((uint)Math.Round(value.Width * Math.Pow(10.0, value.Digits))),0,Data,2,4);
                        Array.Copy(BitConverter.GetBytes((int)Math.Round(value.Start * Math.Pow(10.0, value.Digits))),0,Data,6,4);
                        break;
                }
            }
        }

        /// <summary>
        /// The count's share of ResInADU is multiplied by the stored width, the stored start is
        /// added, and the sum is divided by 10^DigitsA. With ResInADU 65535, width 700, start -200
        /// and DigitsA 1, ADU 0 gives -20.0 and ADU 65535 gives 50.0.
        /// </summary>
        public double AduToAnalogVal(ushort AAdu)
        {
            uint width = BitConverter.ToUInt32(Data, 2);
            int start = BitConverter.ToInt32(Data, 6);
            return ((AAdu / (double)ResInADU * width) + start) / Math.Pow(10.0, DigitsA);
        }

        /// <summary>
        /// Inverse of AduToAnalogVal: scales val by 10^DigitsA, subtracts start, divides by width,
        /// multiplies by ResInADU and rounds. With the numbers above, 50.0 gives (500 + 200) / 700
        /// * 65535 = 65535. Returns def when Sys.Core.IsValid rejects val or any exception is
        /// raised in the conversion.
        /// </summary>
        public ushort AnalogValToAdu(double val, ushort def)
        {
            try
            {
                if (Sys.Core.IsValid(val))
                {
                    double width = BitConverter.ToUInt32(Data, 2);
                    double start = BitConverter.ToInt32(Data, 6);
                    return (ushort)(Math.Round((val * Math.Pow(10.0, DigitsA) - start) / width * ResInADU));
                }
            }
            catch
            {
            }
            return def;
        }

        /// <summary>
        /// Impulse and status channels return MeasRange unchanged. Analog channels start from
        /// MeasRange and replace Start or End only when the count at byte 16 or 18 lies strictly
        /// between 0 and ResInADU, so 0 or full scale keeps the measuring-range edge. Digits come
        /// from DigitsU, not DigitsA.
        /// </summary>
        public MeasRange DisplayRange
        {
            get
            {
                switch (SensorType)
                {
                    case SensorType.Impulse:
                        return MeasRange;

                    case SensorType.Status:
                        return MeasRange;

                    default:
                        {
                            MeasRange erg = MeasRange;

                            ushort tmp = BitConverter.ToUInt16(Data, 16);
                            if (tmp > 0 && tmp < ResInADU)
                                erg.Start = AduToAnalogVal(tmp);

                            tmp = BitConverter.ToUInt16(Data, 18);
                            if (tmp > 0 && tmp < ResInADU)
                                erg.End = AduToAnalogVal(tmp);

                            erg.Digits = DigitsU;
                            return erg;
                        }
                }
            }
            // Start and end are stored as ADU counts with fallbacks 0 and 0xFFFF, so a rejected
            // value reads back as the measuring-range edge. The conversion uses the stored width,
            // start, DigitsA and ResInADU, so those must already hold their new values.
            set
            {
                switch (SensorType)
                {
                    case SensorType.Impulse:
                    case SensorType.Status:
                        break;
                    default:
                        Array.Copy(BitConverter.GetBytes(AnalogValToAdu(value.Start, 0)), 0, Data, 16, 2);
                        Array.Copy(BitConverter.GetBytes(AnalogValToAdu(value.End, ushort.MaxValue)), 0, Data, 18, 2);
                        DigitsU = value.Digits;
                        break;
                }
            }
        }

        /// <summary>
        /// Raw display start count capped at ResInADU; a stored 0xFFFF on an 8-bit channel reads as
        /// 255.
        /// </summary>
        public ushort DisplayRangeStartAdu
        {
            get
            {
                ushort tmp = BitConverter.ToUInt16(Data, 16);
                return (ushort)(tmp < ResInADU ? tmp : ResInADU);
            }
        }

        /// <summary>
        /// Same cap for the end count at byte 18.
        /// </summary>
        public ushort DisplayRangeEndAdu
        {
            get
            {
                ushort tmp = BitConverter.ToUInt16(Data, 18);
                return (ushort)(tmp < ResInADU ? tmp : ResInADU);
            }
        }

        /// <summary>
        /// Lower limit count at byte 10, active only when strictly between 0 and ResInADU; Val is
        /// converted even when the limit is inactive.
        /// </summary>
        public MeasLimit LowerLimit
        {
            get
            {
                ushort tmp = BitConverter.ToUInt16(Data, 10);
                return new MeasLimit
                {
                    Active = tmp > 0 && tmp < ResInADU,
                    Val = AduToAnalogVal(tmp)
                };
            }
            set
            {
                // An invalid value stores 0, which reads back as inactive.
                ushort tmp = Sys.Core.IsValid(value.Val) ? AnalogValToAdu(value.Val, 0) : (ushort)0;
                SetUInt16(10, tmp);
            }
        }

        /// <summary>
        /// Upper limit count at byte 12, with the same activity rule as the lower limit.
        /// </summary>
        public MeasLimit UpperLimit
        {
            get
            {
                ushort tmp = BitConverter.ToUInt16(Data, 12);
                return new MeasLimit
                {
                    Active = tmp > 0 && tmp < ResInADU,
                    Val = AduToAnalogVal(tmp)
                };
            }
            set
            {
                // An invalid value stores 0xFFFF, which is never below ResInADU and so reads back
                // as inactive. On an 8-bit channel any stored count of 255 or more is inactive
                // too.
                ushort tmp = Sys.Core.IsValid(value.Val) ? AnalogValToAdu(value.Val, 0xFFFF) : (ushort)0xFFFF;
                SetUInt16(12, tmp);
            }
        }

        /// <summary>
        /// Hysteresis is an ADU span at byte 14, converted without the start offset: count /
        /// ResInADU * width / 10^DigitsA.
        /// </summary>
        public double Hysteresis
        {
            get
            {
                return (double)GetUInt16(14) / ResInADU * GetUInt32(2) / Math.Pow(10.0, DigitsA);
            }

            set
            {
                ushort tmp = 0;

                uint width = GetUInt32(2);
                // A zero width or invalid value stores 0. Example: ResInADU 65535, width 700,
                // DigitsA 1 and value 1.0 give 10 / 700 * 65535 = 936.2, stored as 936.
                if (Sys.Core.IsValid(value) && width > 0)
                    tmp = (ushort)(Math.Round(Math.Pow(10.0, DigitsA) / width * (value * ResInADU)));

                SetUInt16(14, tmp);
            }
        }

        /// <summary>
        /// Decimals of the impulse counter in bits 0-1; the setter maps values outside 1-3 to 0,
        /// and FillTemplate also turns them into time-base flags.
        /// </summary>
        public int DigitsV
        {
            get
            {
                ushort tmp = GetUInt16(0);
                tmp &= chpDigitsV;

                switch (tmp)
                {
                    case chpDigitsV1:
                        return 1;

                    case chpDigitsV2:
                        return 2;

                    case chpDigitsV3:
                        return 3;
                }

                return 0;
            }

            set
            {
                ushort tmp = GetUInt16(0);
                tmp &= unchecked((ushort)~chpDigitsV);
                switch (value)
                {
                    case 1:
                        tmp |= chpDigitsV1;
                        break;
                    case 2:
                        tmp |= chpDigitsV2;
                        break;
                    case 3:
                        tmp |= chpDigitsV3;
                        break;
                }
                SetUInt16(0, tmp);
            }
        }

        /// <summary>
        /// The counter range is fixed from 0 to the count constant over 10^DigitsV. This setter and
        /// the V limit setters do nothing, and the V limits always read as inactive.
        /// </summary>
        public MeasRange MeasRangeV
        {
            get
            {
                MeasRange erg = new MeasRange();
                erg.Start = 0.0;
                erg.End = 0x3B9AC9FF / Math.Pow(10.0, DigitsV);
                erg.Digits = DigitsV;
                return erg;
            }

            set
            {
                // readonly
            }
        }

        public MeasLimit LowerLimitV
        {
            get
            {
                MeasLimit l = new MeasLimit();
                l.Active = false;
                l.Val = 0;
                return l;
            }

            set
            {
                // readonly
            }
        }

        public MeasLimit UpperLimitV
        {
            get
            {
                MeasLimit l = new MeasLimit();
                l.Active = false;
                l.Val = 0;
                return l;
            }

            set
            {
                // readonly
            }
        }

        /// <summary>
        /// The impulse ratio shares bytes 2-9 with the analog range width and start, so it only has
        /// meaning on impulse channels.
        /// </summary>
        public uint ImpulseNumerator
        {
            get
            {
                return GetUInt32(2);
            }

            set
            {
                SetUInt32(2, value);
            }
        }

        public uint ImpulseDenominator
        {
            get
            {
                return GetUInt32(6);
            }

            set
            {
                SetUInt32(6, value);
            }
        }

        /// <summary>
        /// Bit 0x0400 read as 0 or 1; the setter sets it only for value 1 and clears it for any
        /// other value.
        /// </summary>
        public int ImpulseType
        {
            get
            {
                return GetFlag(chpImpulseType) ? 1 : 0;
            }

            set
            {
                SetFlag(chpImpulseType, (value == 1));
            }
        }

        /// <summary>
        /// Flow decimals in bits 2-3. On analog channels these bits belong to the type field, so
        /// the SensorType setter clears them.
        /// </summary>
        public int DigitsQ
        {
            get
            {
                ushort tmp = GetUInt16(0);
                tmp &= chpDigitsQ;

                switch (tmp)
                {
                    case chpDigitsQ1:
                        return 1;

                    case chpDigitsQ2:
                        return 2;

                    case chpDigitsQ3:
                        return 3;
                }

                return 0;
            }

            set
            {
                ushort tmp = GetUInt16(0);
                tmp &= unchecked((ushort)~chpDigitsQ);
                switch (value)
                {
                    case 1:
                        tmp |= chpDigitsQ1;
                        break;
                    case 2:
                        tmp |= chpDigitsQ2;
                        break;
                    case 3:
                        tmp |= chpDigitsQ3;
                        break;
                }
                SetUInt16(0, tmp);
            }
        }

        /// <summary>
        /// The flow range is fixed at 0 to 16 in low-frequency mode and 0 to 32767000 otherwise;
        /// the setter ignores values.
        /// </summary>
        public MeasRange MeasRangeQ
        {
            get
            {
                MeasRange erg = new MeasRange();
                erg.Start = 0.0;
                erg.End = LowFrequency ? 16 : 32767000;
                erg.Digits = DigitsQ;
                return erg;
            }

            set
            {
                // readonly
            }
        }

        /// <summary>
        /// The flow numerator (bytes 10-13) and denominator (14-17) share space with the analog
        /// limits, hysteresis and display start.
        /// </summary>
        public uint FlowNumerator
        {
            get
            {
                return GetUInt32(10);
            }

            set
            {
                SetUInt32(10, value);
            }
        }

        public uint FlowDenominator
        {
            get
            {
                return GetUInt32(14);
            }

            set
            {
                SetUInt32(14, value);
            }
        }

        /// <summary>
        /// A zero denominator gives 1.0 instead of dividing.
        /// </summary>
        public double FlowFactor
        {
            get
            {
                uint den = FlowDenominator;
                if (den > 0)
                    return ((double)FlowNumerator / (double)den);
                return 1.0;
            }
        }

        public MeasLimit LowerLimitQ
        {
            get
            {
                MeasLimit l = new MeasLimit();
                l.Active = false;
                l.Val = 0;
                return l;
            }

            set
            {
                // readonly
            }
        }

        /// <summary>
        /// Reads the flow limit at byte 18, the same word as the analog display end. In
        /// low-frequency mode Val = 16 / res * FlowFactor / 10^DigitsQ, active when res is nonzero;
        /// res 4, factor 1 and DigitsQ 0 give 4.0. Otherwise Val = res / iv2 * 1000 * FlowFactor /
        /// 10^DigitsQ, active when res is below 0xFFFF; res 500, iv2 1000, factor 1 and DigitsQ 1
        /// give 50.0. iv2 0 leaves Val at 0.
        /// </summary>
        public MeasLimit GetFlowLimit(ushort iv2)
        {
            ushort res = BitConverter.ToUInt16(Data, 18);
            double y = 0;
            if (LowFrequency)
            {
                if (res > 0)
                {
                    y = 16.0 / res;
                    y *= FlowFactor / Math.Pow(10.0, DigitsQ);
                }

                return new MeasLimit { Active = (res > 0), Val = y };
            }
            else
            {
                if (iv2 > 0)
                {
                    y = res / (double)iv2;
                    y *= 1000;
                    y *= FlowFactor / Math.Pow(10.0, DigitsQ);
                }
                return new MeasLimit { Active = (res < 0xFFFF), Val = y };
            }
        }

        /// <summary>
        /// Inverse of GetFlowLimit. Low-frequency mode stores 16 * FlowFactor / (limit *
        /// 10^DigitsQ), or 0 (inactive) when Sys.Core.IsPositiveFloat rejects the limit. Otherwise
        /// it stores limit * 10^DigitsQ * denominator / numerator * iv2 / 1000, or 0xFFFF
        /// (inactive) for an invalid or zero limit. DigitsQ, the flow ratio and LowFrequency must
        /// be set before calling.
        /// </summary>
        public void SetFlowLimit(double limit, ushort iv2)
        {
            ushort limi;
            if (LowFrequency)
            {
                limi = 0;
                try
                {
                    if (Sys.Core.IsPositiveFloat(limit, false))
                    {
                        limit *= Math.Pow(10.0, DigitsQ);
                        limit = 16.0 / limit;
                        limit *= FlowFactor;
                        limi = (ushort)Math.Round(limit);
                    }
                }
                catch
                {

                }
            }
            else
            {
                limi = ushort.MaxValue;
                // Any exception in the conversion leaves limi at its default of 0xFFFF; the
                // low-frequency branch above does the same with 0.
                try
                {
                    if (Sys.Core.IsValid(limit) && limit.CompareTo(0d) != 0)
                    {
                        limit *= Math.Pow(10.0, DigitsQ);
                        // A zero numerator skips the ratio step instead of dividing by zero; 50.0
                        // with DigitsQ 1, ratio 1 and iv2 1000 stores 500.
                        if (FlowNumerator > 0)
                            limit *= FlowDenominator / (double)FlowNumerator;
                        limit *= iv2 / 1000.0;
                        limi = (ushort)Math.Round(limit);
                    }
                }
                catch
                {

                }
            }
            SetUInt16(18, limi);
        }

        /// <summary>
        /// The status range is fixed from 0 to 1 with no decimals; the setter ignores values.
        /// </summary>
        public MeasRange MeasRangeS
        {
            get
            {
                MeasRange erg = new MeasRange();
                erg.Start = 0.0;
                erg.End = 0x01;
                erg.Digits = 0;
                return erg;
            }

            set
            {
                // readonly
            }
        }

        /// <summary>
        /// The status lower limit maps to alarm bit 0x0040 with Val fixed at 0; the setter uses
        /// only Active.
        /// </summary>
        public MeasLimit LowerLimitS
        {
            get
            {
                MeasLimit l = new MeasLimit();
                l.Active = StateAlarm10;
                l.Val = 0;
                return l;
            }

            set
            {
                StateAlarm10 = value.Active;
            }
        }

        /// <summary>
        /// The status upper limit maps to alarm bit 0x0080 with Val fixed at 1; the setter uses
        /// only Active.
        /// </summary>
        public MeasLimit UpperLimitS
        {
            get
            {
                MeasLimit l = new MeasLimit();
                l.Active = StateAlarm01;
                l.Val = 1;
                return l;
            }

            set
            {
                StateAlarm01 = value.Active;
            }
        }

        /// <summary>
        /// Bit 0x0400 on status channels read as 0 or 1; only value 1 sets it.
        /// </summary>
        public int StatusPort
        {
            get
            {
                return GetFlag(chpAnalogPort) ? 1 : 0;
            }

            set
            {
                SetFlag(chpAnalogPort, (value == 1));
            }
        }

        /// <summary>
        /// Same byte 20 as ExtAddress. ApplyTemplate writes CalculationMode for calculated channels
        /// and ExtAddress for the rest.
        /// </summary>
        public int CalculationMode
        {
            get
            {
                return Data[20];
            }

            set
            {
                Data[20] = (byte)value;
            }
        }

        /// <summary>
        /// Byte 21 packs three source numbers: index 0 in bits 0-2 (0-7), index 1 in bits 3-5 (0-7)
        /// and index 2 in bits 6-7 (0-3). Any other index reads 0.
        /// </summary>
        public int GetCalculationSource(int index)
        {
            switch (index)
            {
                case 0:
                    return Data[21] & (0x07);

                case 1:
                    return ((Data[21] & (0x38)) >> 3);

                case 2:
                    return ((Data[21] & (0xc0)) >> 6);
            }
            return 0;
        }

        /// <summary>
        /// Each field is cleared before it is written, and values outside its range are stored as
        /// 0; any other index changes nothing. Sources 5, 2 and 1 give 5 | 16 | 64 = 0x55.
        /// </summary>
        public void SetCalculationSource(int index, int value)
        {
            byte v;
            switch (index)
            {
                case 0:
                    Data[21] &= unchecked((byte)(~(0x07)));
                    v = (byte)((value > 0 && value <= 7) ? value : 0);
                    Data[21] |= v;
                    break;
                case 1:
                    Data[21] &= unchecked((byte)(~(0x38)));
                    v = (byte)((value > 0 && value <= 7) ? value : 0);
                    v = (byte)(v << 3);
                    Data[21] |= v;
                    break;
                case 2:
                    Data[21] &= unchecked((byte)(~(0xc0)));
                    v = (byte)((value > 0 && value <= 3) ? value : 0);
                    v = (byte)(v << 6);
                    Data[21] |= v;
                    break;
            }
        }

        public byte ExtAddress
        {
            get
            {
                return Data[20];
            }
            set
            {
                Data[20] = value;
            }
        }

        /// <summary>
        /// Byte 21 is shared with the calculation sources: SetToZeroAllowed is bit 0x80 and ExtType
        /// is the low nibble.
        /// </summary>
        public byte ExtFlags
        {
            get
            {
                return Data[21];
            }
            set
            {
                Data[21] = value;
            }
        }

        public bool SetToZeroAllowed
        {
            get
            {
                return (Data[21] & 0x80) > 0;
            }
            set
            {
                if (value)
                    Data[21] |= 0x80;
                else
                    Data[21] &= unchecked((byte)~0x80);
            }
        }

        public int ExtType
        {
            get
            {
                return (Data[21] & 0x0f);
            }
            set
            {
                // Clamps to 0-15 and keeps the high nibble, so the set-to-zero bit survives; a
                // value of 20 is stored as 15.
                byte v = (byte)(value < 0 ? 0 : value > 15 ? 15 : value);
                byte vo = (byte)(Data[21] & 0xf0);
                Data[21] = (byte)(v | vo);
            }
        }

        public bool SniffMode
        {
            get
            {
                // True only for an analog, non-calculated channel with a nonzero external address
                // and external type 3. In this mode the word at 22 holds the ADU count exported as
                // Einschaltpegel instead of a register.
                return (!Digital && !Calculated && (ExtAddress > 0) && ExtType == 0x03);
            }
        }

        /// <summary>
        /// ExtReg and OptVal are the same word at offset 22; HighSource uses its top bit, so
        /// writing either property overwrites it.
        /// </summary>
        public ushort ExtReg
        {
            get
            {
                return GetUInt16(22);
            }
            set
            {
                SetUInt16(22, value);
            }
        }

        public ushort OptVal
        {
            get
            {
                return GetUInt16(22);
            }
            set
            {
                SetUInt16(22, value);
            }
        }

        /// <summary>
        /// Top bit 0x8000 of the word at 22; FillTemplate adds 4 to Source when it is set, giving
        /// source numbers 4-7.
        /// </summary>
        public bool HighSource
        {
            get
            {
                return (OptVal & chpHiSource) > 0;
            }
            set
            {
                ushort val = OptVal;
                if (value)
                    val |= chpHiSource;
                else
                    val &= unchecked((ushort)~chpHiSource);
                OptVal = val;
            }
        }

        /// <summary>
        /// Creates prm when null, fills it and returns it. sensortype chooses the view: Counter and
        /// Flow read the impulse fields, Status reads the alarm bits, and any other value reads the
        /// analog fields. offset goes into OffsetImGeraet only when the matching flag is on,
        /// otherwise -1.
        /// </summary>
        public ChannelParameterData FillTemplate(ChannelParameterData prm, string unit2, int offset, SensorType sensortype)
        {
            if (prm == null)
                prm = new ChannelParameterData();

            prm.Original = Data;
            prm.Belegt = Used;
            prm.Berechnet = Calculated;
            prm.Berechnungsart = CalculationMode;
            prm.Berechnungsquelle1 = GetCalculationSource(0);
            prm.Berechnungsquelle2 = GetCalculationSource(1);
            prm.Berechnungsquelle3 = GetCalculationSource(2);
            prm.Digital = (Digital);
            prm.Sensortyp2 = ExtAddress > 0 ? 1 : 0;
            // Adding 4 for HighSource makes Quellennummer cover 0-7.
            prm.Quellennummer = HighSource ? Source + 4 : Source;
            prm.ExterneAdresse = ExtAddress;
            prm.ExternerTyp = ExtType;
            prm.ExternesRegister = ExtReg;
            prm.Impulstyp = (ImpulseType);
            prm.Frequenz = LowFrequency ? 1 : 0;
            prm.Analogport = StatusPort==1;
            prm.NullsetzenErlaubt = SetToZeroAllowed;
            prm.Kennlinienart = NonLinear ? 1 : 0;

            // Only in sniff mode is the word at 22 converted to engineering units.
            if (SniffMode)
                prm.Einschaltpegel = AduToAnalogVal(OptVal);

            // Counter and Flow views both carry the impulse and flow ratios stored in bytes 2-17.
            if (sensortype == SensorType.Counter || sensortype == SensorType.Flow)
            {
                prm.Impulszaehler = ImpulseNumerator;
                prm.Impulsnenner = ImpulseDenominator;
                prm.Durchflusszaehler = FlowNumerator;
                prm.Durchflussnenner = FlowDenominator;
                
                // unit2 picks the base case-insensitively from l, m3, m³, any text starting with
                // Imp, U and m; other text gives Unbekannt. unit2 must not be null here, since a
                // null passes the Compare tests and reaches StartsWith.
                if (String.Compare(unit2, "l", true) == 0)
                    prm.Zeitbasis = (Int32)NORDELIX.DL.ZBasis.Liter;
                else 
                if (String.Compare(unit2, "m3", true) == 0)
                    prm.Zeitbasis = (Int32)NORDELIX.DL.ZBasis.Kubikmeter;
                else 
                if (String.Compare(unit2, "m³", true) == 0)
                    prm.Zeitbasis = (Int32)NORDELIX.DL.ZBasis.Kubikmeter;
                else 
                if (unit2.StartsWith("Imp", StringComparison.OrdinalIgnoreCase))
                    prm.Zeitbasis = (Int32)NORDELIX.DL.ZBasis.Impulse;
                else 
                if (String.Compare(unit2, "U", true) == 0)
                    prm.Zeitbasis = (Int32)NORDELIX.DL.ZBasis.Impulse;
                else 
                if (String.Compare(unit2, "m", true) == 0)
                    prm.Zeitbasis = (Int32)NORDELIX.DL.ZBasis.Millimeter;
                else
                    prm.Zeitbasis = (Int32)NORDELIX.DL.ZBasis.Unbekannt;

                // DigitsV is folded into the base as flags: 1 adds VInS, 2 adds VInMin, 3 adds
                // both and 0 adds none.
                switch(DigitsV)
                {
                    case 1:
                        prm.Zeitbasis |= (Int32)NORDELIX.DL.ZBasis.VInS;
                        break;
                    case 2:
                        prm.Zeitbasis |= (Int32)NORDELIX.DL.ZBasis.VInMin;
                        break;
                    case 3:
                        prm.Zeitbasis |= (Int32)(NORDELIX.DL.ZBasis.VInS | NORDELIX.DL.ZBasis.VInMin);
                        break;
                }
            }
            else
            {
                // Views other than Counter and Flow get base 255 and unit ratios.
                prm.Zeitbasis = 255;
                prm.Impulszaehler = 1;
                prm.Impulsnenner = 1;
                prm.Durchflusszaehler = 1;
                prm.Durchflussnenner = 1;
            }

            MeasRange mbis;
            MeasRange abis;
            MeasLimit lv;
            MeasLimit uv;
            switch (sensortype)
            {
                // Flow view: 2-byte value with fixed 32767 ADU and 16 bits; the upper limit comes
                // from the stored flow limit, with prm.Spezial1 passed as iv2.
                case SensorType.Flow:
                    prm.Typ = DeviceChannelType.Durchfluss;
                    prm.Laenge = 2;
                    prm.AduAufloesung = 32767;
                    prm.BitAufloesung = 16;
                    mbis = MeasRangeQ;
                    abis = MeasRangeQ;
                    lv = LowerLimitQ;
                    uv = GetFlowLimit(prm.Spezial1);
                    // The low-frequency factor is 16 times the flow ratio over 10^Digits. The
                    // other mode uses 1000 / Spezial1, an integer division, so a Spezial1 of 300
                    // contributes 3; a zero Spezial1 or denominator gives factor 0.
                    if (LowFrequency)
                    {
                        prm.Kompaktkehrwert = +1;
                        prm.Kompaktfaktor = ((16u * prm.Durchflusszaehler) / prm.Durchflussnenner);
                        prm.Kompaktfaktor /= Math.Pow(10.0, mbis.Digits);
                    }
                    else
                    {
                        prm.Kompaktkehrwert = 0;
                        if (prm.Spezial1 > 0 && prm.Durchflussnenner > 0)
                        {
                            prm.Kompaktfaktor = ((1000 / (long)prm.Spezial1) * prm.Durchflusszaehler) / prm.Durchflussnenner;
                            prm.Kompaktfaktor /= Math.Pow(10.0, mbis.Digits);
                        }
                        else
                        {
                            prm.Kompaktfaktor = 0;
                        }
                    }
                    // When the counter is on, the flow offset is moved 4 bytes past the given
                    // offset, the counter's share of ResInBytes; offset 10 with both flags on
                    // gives 14 for the flow.
                    if (ImpulseCounter)
                        offset += 4;
                    prm.OffsetImGeraet = ImpulseFlow ? offset : -1;
                    break;

                // Counter view: 4-byte value with scale factor 1 / 10^DigitsV.
                case SensorType.Counter:
                    prm.Typ = DeviceChannelType.Zaehler;
                    prm.Laenge = 4;
                    prm.AduAufloesung = 2147483647u;
                    prm.BitAufloesung = 32;
                    mbis = MeasRangeV;
                    abis = MeasRangeV;
                    lv = LowerLimitV;
                    uv = UpperLimitV;
                    prm.Kompaktkehrwert = 0;
                    prm.Kompaktfaktor = 1.0 / Math.Pow(10.0, mbis.Digits);
                    prm.OffsetImGeraet = ImpulseCounter ? offset : -1;
                    break;

                // Status view: 1-byte value whose factor equals the range end, 1.
                case SensorType.Status:
                    prm.Typ = DeviceChannelType.Status;
                    prm.Laenge = 1;
                    prm.AduAufloesung = 0xFF;
                    prm.BitAufloesung = 8;
                    mbis = MeasRangeS;
                    abis = MeasRangeS;
                    lv = LowerLimitS;
                    uv = UpperLimitS;
                    prm.Kompaktkehrwert = 0;
                    prm.Kompaktfaktor = mbis.End;
                    prm.OffsetImGeraet = Active ? offset : -1;
                    break;

                default:
                    // Analog view: the type comes from ResInBits (12, 14, 16, anything else 8),
                    // and the factor is the range width per ADU count; an exception sets it to 0.
                    switch (ResInBits)
                    {
                        case 12:
                            prm.Typ = DeviceChannelType.Bit12;
                            break;
                        case 14:
                            prm.Typ = DeviceChannelType.Bit14;
                            break;
                        case 16:
                            prm.Typ = DeviceChannelType.Bit16;
                            break;
                        default:
                            prm.Typ = DeviceChannelType.Bit8;
                            break;
                    }
                    prm.Laenge = ResInBytes;
                    prm.AduAufloesung = ResInADU;
                    prm.BitAufloesung = ResInBits;
                    mbis = MeasRange;
                    abis = MeasRange;
                    lv = LowerLimit;
                    uv = UpperLimit;
                    prm.Hysterese = Hysteresis;
                    prm.Kompaktkehrwert = 0;
                    try
                    {
                        prm.Kompaktfaktor = mbis.Width / prm.AduAufloesung;
                    }
                    catch
                    {
                        prm.Kompaktfaktor = 0;
                    }
                    prm.OffsetImGeraet = Active ? offset : -1;
                    break;
            }

            // In every view the measuring and display fields are filled from the same range.
            prm.MBA = mbis.Start;
            prm.MBE = mbis.End;
            prm.KommasMB = mbis.Digits;
            prm.ABA = abis.Start;
            prm.ABE = abis.End;
            prm.KommasAB = abis.Digits;

            // Type and Event come from MeasLimit objects built above, which set only Active and
            // Val.
            prm.Schwellwert1Aktiv = lv.Active;
            prm.Schwellwert1Typ = lv.Type;
            prm.Schwellwert1Ereignis = lv.Event;
            prm.Schwellwert1 = lv.Val;
            prm.Schwellwert2Aktiv = uv.Active;
            prm.Schwellwert2Typ = uv.Type;
            prm.Schwellwert2Ereignis = uv.Event;
            prm.Schwellwert2 = uv.Val;

            return prm;
        }

        /// <summary>
        /// Copies Size bytes from prm.Original first, so any field not written below keeps the
        /// template's bytes. The type and Active flag are set before the type-specific fields,
        /// because the SensorType setter clears bits those fields reuse.
        /// </summary>
        public void ApplyTemplate(SensorType sensortype,
                           bool active, ChannelParameterData prm)
        {
            Array.Copy(prm.Original, 0, Data, 0, Size);

            SensorType = sensortype;
            Active = active;

            MeasLimit lv = new MeasLimit
            {
                Active=prm.Schwellwert1Aktiv,
                Type = prm.Schwellwert1Typ,
                Event = prm.Schwellwert1Ereignis,
                Val = prm.Schwellwert1
            };
            MeasLimit uv = new MeasLimit
            {
                Active = prm.Schwellwert2Aktiv,
                Type = prm.Schwellwert2Typ,
                Event = prm.Schwellwert2Ereignis,
                Val = prm.Schwellwert2
            };

            // Switches on the stored type, so Counter or Flow passed as sensortype is stored as
            // Pressure and takes the analog branch.
            switch (SensorType)
            {
                case SensorType.Impulse:
                    // One active flag turns on both the counter and the flow value, and KommasMB
                    // supplies both DigitsV and DigitsQ.
                    ImpulseCounter = active;
                    ImpulseType = prm.Impulstyp;
                    DigitsV = prm.KommasMB;
                    ImpulseNumerator = prm.Impulszaehler;
                    ImpulseDenominator = prm.Impulsnenner;
                    // Anzeigebereich unveränderlich, da im Display fix integriert
                    ImpulseFlow = active;
                    DigitsQ = prm.KommasMB;
                    FlowNumerator = prm.Durchflusszaehler;
                    FlowDenominator = prm.Durchflussnenner;
                    LowFrequency = prm.Frequenz == 1;
                    // Meßbereich unveränderlich, da im Display fix integriert
                    LowerLimitQ = lv;
                    // Called last in this branch because it reads DigitsQ, the flow ratio and
                    // LowFrequency set just above.
                    SetFlowLimit(uv.Val, prm.Spezial1);
                    break;

                case SensorType.Status:
                    // Status channels keep only the port bit and the two alarm bits from the
                    // template's limits.
                    StatusPort = prm.Analogport?1:0;
                    LowerLimitS = lv;
                    UpperLimitS = uv;
                    break;

                default:
                    // ResInBits is set first so ResInADU is final. MeasRange must come before
                    // DisplayRange, the limits and the hysteresis, which convert through its
                    // width, start and DigitsA.
                    ResInBits = prm.BitAufloesung;
                    NonLinear = prm.Kennlinienart==1;
                    MeasRange = new MeasRange
                        {
                            Start = prm.MBA,
                            End = prm.MBE,
                            Digits = prm.KommasMB
                        };
                    DisplayRange = new MeasRange
                        {
                            Start = prm.ABA,
                            End = prm.ABE,
                            Digits = prm.KommasAB
                        };
                    LowerLimit = lv;
                    UpperLimit = uv;
                    Hysteresis = prm.Hysterese;
                    break;
            }

            // Byte 21 is cleared before the three sources are written, so no external flags
            // remain; the mode goes into byte 20.
            if (prm.Berechnet)
            {
                Calculated = true;
                Data[21] = 0;
                CalculationMode = prm.Berechnungsart;
                SetCalculationSource(0, prm.Berechnungsquelle1);
                SetCalculationSource(1, prm.Berechnungsquelle2);
                SetCalculationSource(2, prm.Berechnungsquelle3);
            }
            else
            {
                Calculated = false;
                // The set-to-zero bit is written first, then the external address is passed
                // through Sys.Core.RangeByte into byte 20.
                SetToZeroAllowed = prm.NullsetzenErlaubt;
                ExtAddress = NORDELIX.Sys.Core.RangeByte(prm.ExterneAdresse);
                if (ExtAddress > 0)
                {
                    ExtType = prm.ExternerTyp;
                    // SniffMode is read after ExtType is set. Byte 21 is then replaced with type
                    // 3, plus 0x80 when set-to-zero is allowed.
                    if (SniffMode)
                    {
                        Data[21] = (byte)(prm.NullsetzenErlaubt ? 0x83u : 0x03u);
                        // Einschaltpegel becomes an ADU count. If it is rejected, the display
                        // start ABA is converted instead, and if that is rejected too, 0 is
                        // stored.
                        OptVal = AnalogValToAdu(prm.Einschaltpegel, AnalogValToAdu(prm.ABA, 0));
                    }
                    else
                        ExtReg = NORDELIX.Sys.Core.RangeWord(prm.ExternesRegister);
                }
            }
        }
        #endregion
    }
}

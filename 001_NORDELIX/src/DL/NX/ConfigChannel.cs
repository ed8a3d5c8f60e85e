using System;
using System.Collections.Generic;

namespace NORDELIX.DL.NX
{
    /// <summary>
    /// Editable copy of one device channel. Init loads the fields below from Data, Update writes
    /// them back, and properties without a backing field read and write Data directly.
    /// </summary>
    public class ConfigChannel : NORDELIX.DL.Parameterisation.Channel
    {
        public DeviceChannel Data;


        public double OldValue;

        public double Value;

        public List<int> Resolutions;

        public MeasRange OriginalDisplayRange;

        private ushort DisplayRangeStartAdu;

        private ushort DisplayRangeEndAdu;

        public MeasLimit LowerLimit;

        public MeasLimit UpperLimit;

        public ConfigChannel(DeviceClass devclass, ConfigChannel source = null) : base(devclass)
        {
            Startindex = -1;
            Resolutions = new List<int>();

            // NaN marks "no value yet", as opposed to a real reading of zero.
            OldValue = double.NaN;
            Value = double.NaN;

            // Data has no initialiser, so this check always succeeds here. Each instance gets its
            // own DeviceChannel, which CopyFrom then fills.
            if (Data == null)
            {
                Data = new DeviceChannel();
            }

            CopyFrom(source);
        }

        /// <summary>
        /// Copies one datachannel into this one
        /// </summary>
        /// <param name="source">Source datachannel</param>
        public void CopyFrom(ConfigChannel source)
        {
            // A null source leaves the defaults set by the constructor.
            if (source != null)
            {
                base.CopyFrom(source);

                // Data is copied into this instance's own DeviceChannel rather than shared by
                // reference, so editing the copy leaves the source's raw data untouched.
                Data.CopyFrom(source.Data, true);

                Startindex = source.Startindex;

                this.MeasRange = source.MeasRange;

                DisplayRange = source.DisplayRange;

                OriginalDisplayRange = source.OriginalDisplayRange;

                DisplayRangeStartAdu = source.DisplayRangeStartAdu;

                DisplayRangeEndAdu = source.DisplayRangeEndAdu;

                LowerLimit = source.LowerLimit;

                UpperLimit = source.UpperLimit;

                Hysteresis = source.Hysteresis;

                Value = source.Value;

                OldValue = source.OldValue;

                FlowLimit = source.FlowLimit;

                ImpulseFactor = source.ImpulseFactor;

                CalculationMode = source.CalculationMode;

                CalculationSource1 = source.CalculationSource1;

                CalculationSource2 = source.CalculationSource2;

                CalculationSource3 = source.CalculationSource3;

                SetToZeroAllowed = source.SetToZeroAllowed;

                ExternalAddress = source.ExternalAddress;

                ExternalType = source.ExternalType;

                ExternalRegister = source.ExternalRegister;

                SniffAvailable = source.SniffAvailable;

                SniffLevel = source.SniffLevel;

                // Rebuilds Resolutions, because the copied sensor type and resolution may differ
                // from the ones the list was built for.
                UpdateParameters();
            }
        }

        /// <summary>
        /// Gets or sets the DeviceData.
        /// </summary>
        /// <value>The device data.</value>
		public override DeviceStruct DeviceData
        {
            // The getter returns a new DeviceStruct, so changes made to the returned object never
            // reach Data.
            get => new DeviceStruct((DeviceStruct)Data);

            set => Data.CopyFrom(value, false);
        }

        /// <summary>
        /// Initialisierung mit dē Dätē
        /// </summary>
        public override void Init()
        {
            this.MeasRange = Data.MeasRange;

            DisplayRange = Data.DisplayRange;

            OriginalDisplayRange = Data.DisplayRange;

            DisplayRangeStartAdu = Data.DisplayRangeStartAdu;

            DisplayRangeEndAdu = Data.DisplayRangeEndAdu;

            // Digital channels have no analog limits. Only hysteresis is cleared, and LowerLimit
            // and UpperLimit keep their previous values.
            if (Data.Digital)
            {
                Hysteresis = double.NaN;
            }
            else
            {
                LowerLimit = Data.LowerLimit;
                // An inactive limit is shown as NaN. Update sets Active again from whether Val is
                // valid, so the two stay consistent on a round trip.
                if (!LowerLimit.Active)
                {
                    LowerLimit.Val = double.NaN;
                }

                UpperLimit = Data.UpperLimit;
                if (!UpperLimit.Active)
                {
                    UpperLimit.Val = double.NaN;
                }

                Hysteresis = Data.Hysteresis;
            }

            // Stays 0 when the impulse type is not 0 or 1, or when the divisor would be zero.
            ImpulseFactor = 0;

            // digitsOffset is the number of decimal places the factor is rounded to, counted from
            // the size of the raw numerator or denominator.
            var digitsOffset = 0;
            switch (Data.ImpulseType)
            {
                // Type 0 stores the factor inverted: factor = denominator / numerator ×
                // 10^DigitsV. Example: denominator 5, numerator 100, DigitsV 1 gives 0.05 × 10 =
                // 0.5.
                case 0:
                    if (Data.ImpulseNumerator != 0)
                    {
                        ImpulseFactor = (decimal)Data.ImpulseDenominator / Data.ImpulseNumerator;
                        ImpulseFactor *= (decimal)Math.Pow(10, Data.DigitsV);
                        while ((Data.ImpulseNumerator / Math.Pow(10d, Data.DigitsV)) > Math.Pow(10d, digitsOffset))
                        {
                            ++digitsOffset;
                        }
                    }
                    break;
                // Type 1: factor = numerator / denominator / 10^DigitsV. Example: numerator 25,
                // denominator 10, DigitsV 1 gives 0.25. Denominator 10 gives digitsOffset 1, so
                // the factor is rounded to 1 place and becomes 0.2 (Math.Round on decimal rounds
                // halves to even).
                case 1:
                    if (Data.ImpulseDenominator != 0)
                    {
                        ImpulseFactor = (decimal)Data.ImpulseNumerator / Data.ImpulseDenominator;
                        ImpulseFactor /= (decimal)Math.Pow(10, Data.DigitsV);
                        while (Data.ImpulseDenominator > Math.Pow(10d, digitsOffset))
                        {
                            ++digitsOffset;
                        }
                    }
                    break;
                default:
                    break;
            }
            ImpulseFactor = Math.Round(ImpulseFactor, digitsOffset);

            // The flow limit is not loaded from the device and always starts out unset.
            FlowLimit = double.NaN;

            CalculationMode = Data.CalculationMode;

            CalculationSource1 = Data.GetCalculationSource(0);

            CalculationSource2 = Data.GetCalculationSource(1);

            CalculationSource3 = Data.GetCalculationSource(2);

            SetToZeroAllowed = Data.SetToZeroAllowed;

            ExternalAddress = Data.ExtAddress;

            ExternalType = Data.ExtType;

            ExternalRegister = Data.ExtReg;

            // OptVal holds the sniff level in ADU and is converted to an analog value here. Update
            // converts it back with AnalogValToAdu.
            SniffLevel = Data.AduToAnalogVal(Data.OptVal);

            // Resolutions must be rebuilt before the unit lists are refilled, because the
            // resolution list depends on the sensor type loaded above.
            UpdateParameters();

            FillCounterUnits();

            FillFlowUnits();
        }


        /// <summary>
        /// Updates the data.
        /// </summary>
        public override void Update()
        {
            // Any channel passed through Update is marked as used in the raw data.
            Data.Used = true;

            if (!Digital)
            {
                Data.MeasRange = this.MeasRange;

                Data.DisplayRange = DisplayRange;

                // Active follows whether Val is valid, so a NaN limit is written as inactive.
                LowerLimit.Active = NORDELIX.Sys.Core.IsValid(LowerLimit.Val);

                Data.LowerLimit = LowerLimit;

                UpperLimit.Active = NORDELIX.Sys.Core.IsValid(UpperLimit.Val);

                Data.UpperLimit = UpperLimit;

                Data.Hysteresis = Hysteresis;
            }

            if (IsImpulse)
            {
                var impulseNumerator = CalculateImpulseNumerator();
                var impulseDenominator = CalculateImpulseDenominator();
                // Factors whose numerator or denominator falls outside 0..0xFFFFFFFF (including
                // the -1 error value) are skipped, and the device keeps its previous values.
                if (CheckImpulseFactor(impulseNumerator, impulseDenominator))
                {
                    Data.ImpulseNumerator = (uint)impulseNumerator;
                    Data.ImpulseDenominator = (uint)impulseDenominator;
                }

                var flowNumerator = CalculateFlowNumerator();
                var flowDenominator = CalculateFlowDenominator();
                if (CheckFlowFactor(flowNumerator, flowDenominator))
                {
                    Data.FlowNumerator = (uint)flowNumerator;
                    Data.FlowDenominator = (uint)flowDenominator;
                }
            }

            if (Data.Calculated)
            {
                Data.CalculationMode = CalculationMode;

                Data.SetCalculationSource(0, CalculationSource1);

                Data.SetCalculationSource(1, CalculationSource2);

                Data.SetCalculationSource(2, CalculationSource3);
            }
            else
            {
                Data.SetToZeroAllowed = SetToZeroAllowed;

                Data.ExtAddress = (byte)ExternalAddress;

                // Ext flags are changed only when the channel is external. Otherwise only the
                // address byte (0) is written.
                if (ExternalAddress > 0)
                {
                    var flags = Data.ExtFlags;
                    // Keeps the upper 4 bits of the existing flags and puts the low 4 bits of the
                    // external type in the lower nibble.
                    flags &= 240;
                    flags |= (byte)(ExternalType & 0x0f);

                    if (SniffMode)
                    {
                        // In sniff mode the flags are replaced completely, not merged. Bit 0x80
                        // carries SetToZeroAllowed. ExtReg is not written in this mode, because
                        // OptVal carries the sniff level instead.
                        flags = (byte)(SetToZeroAllowed ? 0x83 : 0x03);
                        Data.OptVal = Data.AnalogValToAdu(SniffLevel, Data.GetUInt16(16));
                    }
                    else
                    {
                        Data.ExtReg = (ushort)ExternalRegister;

                    }
                    Data.ExtFlags = flags;
                }
            }
        }


        /// <summary>
        /// Updates the parameters
        /// </summary>
        public void UpdateParameters()
        {
            UpdateResolutions();
        }

        /// <summary>
        /// Gets or sets the type of the sensor.
        /// </summary>
        /// <value>The type of the sensor.</value>
        override public SensorType SensorType
        {
            get => Data.SensorType;

            set
            {
                // The follow-up changes below run only when the sensor type actually changes, so
                // setting the same type again keeps the source, resolution and calculated
                // settings.
                var updateResolutions = Data.SensorType != value;

                Data.SensorType = value;

                // Impulse, Flow and Status count as digital. Digital is derived from the type on
                // every set.
                Data.Digital = SensorType == SensorType.Impulse || SensorType == SensorType.Flow || SensorType == SensorType.Status;


                if (updateResolutions)
                {
                    if (Data.Digital)
                    {
                        // Digital channels always start from source 0 after a type change.
                        SourceNumber = 0;
                    }

                    if (Data.SensorType == SensorType.Frequency)
                    {
                        BitResolution = 16;
                    }

                    if (Data.SensorType == SensorType.Counter)
                    {
                        // Counter channels cannot be calculated.
                        Calculated = false;
                    }

                    if (IsCalculatedFlow)
                    {
                        ValidateCalculatedFlow();
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether this instance is impulse.
        /// </summary>
        /// <returns><c>true</c> if this instance is impulse; otherwise, <c>false</c>.</returns>
        public bool IsImpulse => SensorType == SensorType.Impulse;

        /// <summary>
        /// Determines whether this instance is state.
        /// </summary>
        /// <returns><c>true</c> if this instance is state; otherwise, <c>false</c>.</returns>
        public bool IsState => SensorType == SensorType.Status;

        /// <summary>
        /// Determines whether this instance is transmitter.
        /// </summary>
        /// <returns><c>true</c> if this instance is transmitter; otherwise, <c>false</c>.</returns>
        public bool IsTransmitter => SensorType == SensorType.Transmitter;

        /// <summary>
        /// Gets the sensorchar.
        /// </summary>
        /// <value>The sensorchar.</value>
        public override char Sensorchar => Core.Sensorchar(SensorType, Active);

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigChannel"/> is active.
        /// </summary>
        /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
        override public bool Active
        {
            get => Data.Active;

            set => Data.Active = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigChannel"/> is digital.
        /// </summary>
        /// <value><c>true</c> if digital; otherwise, <c>false</c>.</value>
        override public bool Digital => Data.Digital;

        /// <summary>
        /// Gets the visibight for user
        /// </summary>
        public override bool IsVisibleForUser => true;

        /// <summary>
        /// Gets the length in bytes
        /// </summary>
        public override int ByteLength
        {
            // Inactive channels take no bytes in the recorded data.
            get
            {
                if (!Data.Active)
                {
                    return 0;
                }

                return Data.ResInBytes;
            }
        }

        /// <summary>
        /// Placeholder lists. FillCounterUnits and FillFlowUnits replace them with localized text
        /// in Init. The index order must match the first two dimensions of ConversionFactors.
        /// </summary>
        public List<string> CounterUnits = new List<string>()
        {
            "l",
            "m3",
            "Imp",
            "U",
            "m",
        };

        public List<string> FlowUnits = new List<string>()
        {
            "l/min",
            "m3/h",
            "Imp/s",
            "U/min",
            "m/s",
            "km/h",
        };

        /// <summary>
        /// Updates the resolutions.
        /// </summary>
        public void UpdateResolutions()
        {
            // Status channels always use 8 bits. Other digital channels keep their current
            // resolution as the only choice. Analog channels can choose 8, 12, 14 or 16 bits.
            Resolutions.Clear();

            if (SensorType == SensorType.Status)
            {
                Resolutions.Add(8);
                return;
            }

            if (Digital)
            {
                Resolutions.Add(BitResolution);
                return;
            }

            Resolutions.Add(8);
            Resolutions.Add(12);
            Resolutions.Add(14);
            Resolutions.Add(16);
        }

        /// <summary>
        /// Resolution in Bit
        /// </summary>
        /// <value>The bit resolution.</value>
        override public int BitResolution
        {
            get => Data.ResInBits;

            set => Data.ResInBits = value;
        }

        /// <summary>
        /// Resolution in ADU
        /// </summary>
        /// <value>The ADU resolution.</value>
        override public uint AduResolution => Data.ResInADU;

        /// <summary>
        /// Nameandunit as the name of the channel
        /// </summary>
        override public string NameAndUnit()
        {
            switch (SensorType)
            {
                case SensorType.Impulse:
                    // The counter unit and the flow unit are shown in separate brackets.
                    return Text.Name + " [" + (Text.Unit1 == "-" ? "-" : Text.Unit1) + "] [" + (Text.Unit2 == "-" ? "-" : Text.Unit2) + "]";

                case SensorType.Status:
                    return Text.Name;

                default:
                    return base.NameAndUnit();
            }
        }

        /// <summary>
        /// Gets the unit.
        /// </summary>
        /// <returns>The unit.</returns>
        override public string Unit()
        {
            switch (SensorType)
            {
                case SensorType.Impulse:
                    return (Text.Unit1 == "-" ? "-" : Text.Unit1) + ", " + (Text.Unit2 == "-" ? "-" : Text.Unit2);

                case SensorType.Status:
                    return "";

                default:
                    return base.Unit();
            }
        }

        /// <summary>
        /// Determines whether this instance is relative display range.
        /// </summary>
        /// <returns><c>true</c> if this instance is relative display range; otherwise, <c>false</c>.</returns>
        public bool IsRelativeDisplayRange
        {
            get
            {
                switch (SensorType)
                {
                    case SensorType.Analog:
                        // The values are rounded, so an original display range that rounds to
                        // 0..100 counts as relative.
                        return Math.Round(OriginalDisplayRange.Start).CompareTo(0) == 0 && Math.Round(OriginalDisplayRange.End).CompareTo(100) == 0;

                    case SensorType.Standard:
                        return true;

                    default: break;
                }
                return false;
            }
        }


        /// <summary>
        /// Berechnung der Messbereichswerte auf der Basis von 
        /// </summary>
        public void CalculateMeasRange()
        {
            CalculateMeasRange(DisplayRange.Start, DisplayRange.End);
        }

        /// <summary>
        /// Berechnung der Messbereichswerte auf der Basis von 
        /// </summary>
        public void CalculateMeasRange(double displaystart, double displayend)
        {
            try
            {
                // Only relative ranges with two distinct ADU anchor points and a non-zero ADU
                // resolution can be converted. Otherwise nothing changes, which also prevents
                // division by zero.
                if (IsRelativeDisplayRange && DisplayRangeStartAdu != DisplayRangeEndAdu && Data.ResInADU > 0u)
                {

                    // An invalid display bound falls back to the current measuring range bound.
                    if (!NORDELIX.Sys.Core.IsValid(displaystart))
                    {
                        displaystart = this.MeasRange.Start;
                    }
                    if (!NORDELIX.Sys.Core.IsValid(displayend))
                    {
                        displayend = this.MeasRange.End;
                    }

                    // Berechnung des Steigungsfaktors
                    double f = (displayend - displaystart) / (DisplayRangeEndAdu - DisplayRangeStartAdu) * Data.ResInADU;
                    // Linear mapping through the two anchor points. f is the span of the full ADU
                    // range and s is the value at ADU 0. Example: display 0..100 at ADU 1000..3000
                    // with resolution 4000 gives f = 200, s = -50, so the measuring range is
                    // -50..150.
                    double s = displaystart - DisplayRangeStartAdu * f / Data.ResInADU;

                    this.MeasRange.Start = s;
                    this.MeasRange.End = s + f;

                    DisplayRange.Start = displaystart;
                    DisplayRange.End = displayend;
                }
            }
            catch
            {
                // Pech gehabt.
            }
        }

        /// <summary>
        /// Gets or sets the transmitter scale index
        /// </summary>
        public int TransmitterScaleIndex
        {
            // Each scale and unit choice is stored as a pair of SourceNumber and MeasRange.Digits.
            // Pairs not listed here return -1. The pairs must match SetTransmitterScale.
            get
            {
                if (SourceNumber == 2 && this.MeasRange.Digits == 1)
                {
                    return 0;
                }

                if (SourceNumber == 3 && this.MeasRange.Digits == 2)
                {
                    return 1;
                }

                if (SourceNumber == 1 && this.MeasRange.Digits == 3)
                {
                    return 2;
                }

                if (SourceNumber == 1 && this.MeasRange.Digits == 0)
                {
                    return 0;
                }

                if (SourceNumber == 0 && this.MeasRange.Digits == 1)
                {
                    return 1;
                }

                return -1;
            }

            // Keeps the unit index while the scale changes. The getter reads the current pair, so
            // it must be read before anything is changed.
            set => SetTransmitterScale(value, TransmitterScaleUnitIndex);
        }

        /// <summary>
        /// Gets or sets the index of the transmitter scale unit.
        /// </summary>
        public int TransmitterScaleUnitIndex
        {
            get
            {
                if (SourceNumber == 1 && this.MeasRange.Digits == 0)
                {
                    return 1;
                }

                if (SourceNumber == 0 && this.MeasRange.Digits == 1)
                {
                    return 1;
                }

                return 0;
            }

            set => SetTransmitterScale(TransmitterScaleIndex, value);
        }
        /// <summary>
        /// Unit 0 has scales 0 to 2 and unit 1 has scales 0 and 1. Any other combination leaves the
        /// channel unchanged.
        /// </summary>
        private void SetTransmitterScale(int scaleindex, int unitindex)
        {
            switch (unitindex)
            {
                case 0:
                    switch (scaleindex)
                    {
                        case 0:
                            SourceNumber = 2;
                            this.MeasRange.Digits = 1;
                            break;

                        case 1:
                            SourceNumber = 3;
                            this.MeasRange.Digits = 2;
                            break;

                        case 2:
                            SourceNumber = 1;
                            this.MeasRange.Digits = 3;
                            break;

                        default: break;
                    }
                    break;
                case 1:
                    switch (scaleindex)
                    {
                        case 0:
                            SourceNumber = 1;
                            this.MeasRange.Digits = 0;
                            break;

                        case 1:
                            SourceNumber = 0;
                            this.MeasRange.Digits = 1;
                            break;

                        default: break;
                    }
                    break;

                default: break;
            }
        }


        /// <summary>
        /// Gets the current lower limit to sync.
        /// </summary>
        /// <value>The current lower limit to sync.</value>
        public double CurrentLowerLimit
        {
            // When no lower limit is set, the display range start is used, so there is always a
            // number to sync.
            get
            {
                if (!NORDELIX.Sys.Core.IsValid(LowerLimit.Val))
                {
                    // der untere Grenzwert ist zur Zeit nicht eingestellt.
                    return DisplayRange.Start;
                }

                // Rückgabe des unteren Grenzwerts.
                return LowerLimit.Val;

            }
        }

        /// <summary>
        /// Gets the lower limit as text.
        /// </summary>
        /// <returns>The lower limit as text.</returns>
        /// <param name="withUnit">If set to <c>true</c> with unit.</param>
        public override string LowerLimitAsText(bool withUnit)
        {
            if (IsState)
            {
                // State channels show an alarm for the 1 to 0 transition as the lower limit.
                if (StateAlarm10)
                    return "2 → 1";
            }
            else if (!Digital)
            {
                if (NORDELIX.Sys.Core.IsValid(LowerLimit.Val))
                {
                    return ValueAsText(LowerLimit.Val, DisplayRange.Digits, withUnit ? Text.Unit1 : null);
                }
            }
            return "";
        }

        /// <summary>
        /// Gets the current upper limit to sync.
        /// </summary>
        /// <value>The current upper limit to sync.</value>
        public double CurrentUpperLimit
        {
            get
            {
                if (!NORDELIX.Sys.Core.IsValid(UpperLimit.Val))
                {
                    // der obere Grenzwert ist zur Zeit nicht eingestellt.
                    return DisplayRange.End;
                }

                // Rückgabe des oberen Grenzwerts.
                return UpperLimit.Val;

            }
        }

        /// <summary>
        /// Gets the upper limit as text.
        /// </summary>
        /// <returns>The upper limit as text.</returns>
        /// <param name="withUnit">If set to <c>true</c> with unit.</param>
        public override string UpperLimitAsText(bool withUnit)
        {
            if (IsState)
            {
                if (StateAlarm01)
                    return "1 → 2";
            }
            else
            {
                // For impulse channels that store flow, a positive flow limit is shown as the
                // upper limit, using the flow digits.
                if (IsImpulse && StoreFlow && NORDELIX.Sys.Core.IsPositiveFloat(FlowLimit, true))
                {
                    return ValueAsText(FlowLimit, FlowDigits, withUnit ? Text.Unit1 : null);
                }
                if (!Digital && NORDELIX.Sys.Core.IsValid(UpperLimit.Val))
                {
                    return ValueAsText(UpperLimit.Val, DisplayRange.Digits, withUnit ? Text.Unit1 : null);
                }
            }

            return "";
        }

        /// <summary>
        /// Determines whether this instance has limits
        /// </summary>
        /// <returns><c>true</c> if this instance has limits; otherwise, <c>false</c>.</returns>
        public bool LimitsEnabled
        {
            get
            {
                if (IsState)
                {
                    // State channels count as having limits when either transition alarm is set.
                    return Data.StateAlarm01 || Data.StateAlarm10;
                }

                if (IsImpulse)
                {
                    return StoreFlow && NORDELIX.Sys.Core.IsPositiveFloat(FlowLimit, true);
                }

                return !Digital && (NORDELIX.Sys.Core.IsValid(LowerLimit.Val) || NORDELIX.Sys.Core.IsValid(UpperLimit.Val));
            }
        }

        /// <summary>
        /// Gets or sets the hysteresis.
        /// </summary>
        /// <value>The hysteresis.</value>
        public double Hysteresis { get; set; }


        /// <summary>
        /// The order must stay l, m3, Imp, U, m, because CounterUnitIndex is the first index into
        /// ConversionFactors.
        /// </summary>
        private void FillCounterUnits()
        {
            CounterUnits.Clear();
            CounterUnits.Add("l");
            CounterUnits.Add("m3");
            CounterUnits.Add("Imp");
            CounterUnits.Add(Localization.Text(IDS.EinheitUmdrehungen, true, ""));
            CounterUnits.Add("m");
        }


        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigChannel"/> store the counter value.
        /// </summary>
        /// <value><c>true</c> if store counter; otherwise, <c>false</c>.</value>
        public bool StoreCounter
        {
            get => Data.ImpulseCounter;

            set => Data.ImpulseCounter = value;
        }

        /// <summary>
        /// Gets or sets the counter unit.
        /// </summary>
        /// <value>The counter unit.</value>
        public int CounterUnitIndex
        {
            get
            {
                // An exact match in the current, possibly localized, list comes first. After that,
                // spellings that differ in case, the superscript "m³" form, or "Imp…" prefixes are
                // also accepted. Returns -1 if nothing matches.
                int currentIndex = CounterUnits.IndexOf(Text.Unit1);
                if (currentIndex >= 0)
                {
                    return currentIndex;
                }

                if (string.Compare(Text.Unit1, "l", true) == 0)
                {
                    return 0;
                }

                if (string.Compare(Text.Unit1, "m3", true) == 0 || string.Compare(Text.Unit1, "m³", true) == 0)
                {
                    return 1;
                }

                if (Text.Unit1.StartsWith("Imp", StringComparison.CurrentCultureIgnoreCase))
                {
                    return 2;
                }

                if (string.Compare(Text.Unit1, "U", true) == 0)
                {
                    return 3;
                }

                if (string.Compare(Text.Unit1, "m", true) == 0)
                {
                    return 4;
                }

                return -1;
            }

            set
            {
                // Out-of-range indices, including -1, leave the unit unchanged.
                if (value >= 0 && value < CounterUnits.Count)
                {
                    Text.Unit1 = CounterUnits[value];
                }
            }
        }

        /// <summary>
        /// Gets or sets the counter digits.
        /// </summary>
        /// <value>The counter digits.</value>
        public int CounterDigits
        {
            get => Data.DigitsV;

            set => Data.DigitsV = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigChannel"/> store the flow.
        /// </summary>
        /// <value><c>true</c> if store flow; otherwise, <c>false</c>.</value>
        public bool StoreFlow
        {
            get => Data.ImpulseFlow;

            set => Data.ImpulseFlow = value;
        }



        /// <summary>
        /// The order must stay l/min, m3/h, Imp/s, U/min, m/s, km/h, because FlowUnitIndex is the
        /// second index into ConversionFactors.
        /// </summary>
        private void FillFlowUnits()
        {
            FlowUnits.Clear();
            FlowUnits.Add(Localization.Text(IDS.EinheitLiterProMinute, true, ""));
            FlowUnits.Add("m3/h");
            FlowUnits.Add("Imp/s");
            FlowUnits.Add(Localization.Text(IDS.EinheitUmdrehungenProMinute, true, ""));
            FlowUnits.Add("m/s");
            FlowUnits.Add(Localization.Text(IDS.EinheitKilometerProStunde, true, ""));
        }

        /// <summary>
        /// Gets or sets the flow unit.
        /// </summary>
        /// <value>The flow unit.</value>
        public int FlowUnitIndex
        {
            get
            {
                int currentIndex = FlowUnits.IndexOf(Text.Unit2);
                if (currentIndex >= 0)
                {
                    return currentIndex;
                }

                // The order of the checks matters. "/min" is tested before "/s", and "km/…" is
                // tested last, so "km/h" matches no earlier rule and "m/s" is caught by the "/s"
                // check.
                if (Text.Unit2.StartsWith("l/", StringComparison.CurrentCultureIgnoreCase))
                {
                    return 0;
                }


                if (Text.Unit2.StartsWith("m3/", StringComparison.CurrentCultureIgnoreCase) ||
                    Text.Unit2.StartsWith("m³/", StringComparison.CurrentCultureIgnoreCase) ||
                    (Text.Unit2.StartsWith("m", StringComparison.CurrentCultureIgnoreCase) && Text.Unit2.EndsWith("/h", StringComparison.CurrentCultureIgnoreCase)))
                {
                    return 1;
                }

                if (Text.Unit2.StartsWith("Imp", StringComparison.CurrentCultureIgnoreCase))
                {
                    return 2;
                }

                if (Text.Unit2.EndsWith("/min", StringComparison.CurrentCultureIgnoreCase))
                {
                    return 3;
                }

                if (Text.Unit2.EndsWith("/s", StringComparison.CurrentCultureIgnoreCase))
                {
                    return 4;
                }

                if (Text.Unit2.StartsWith("km/", StringComparison.CurrentCultureIgnoreCase))
                {
                    return 5;
                }

                return -1;
            }

            set
            {
                if (value >= 0 && value < FlowUnits.Count)
                {
                    Text.Unit2 = FlowUnits[value];
                }
            }
        }

        /// <summary>
        /// Gets or sets the flow digits.
        /// </summary>
        /// <value>The flow digits.</value>
        public int FlowDigits
        {
            get => Data.DigitsQ;

            set => Data.DigitsQ = value;
        }

        /// <summary>
        /// Gets or sets the flow limit.
        /// </summary>
        /// <value>The flow limit.</value>
        public double FlowLimit { get; set; }



        /// <summary>
        /// Gets or sets the impulse factor.
        /// </summary>
        /// <value>The impulse factor.</value>
        public decimal ImpulseFactor { get; set; }

        public int ImpulseType
        {
            get => Data.ImpulseType;

            set => Data.ImpulseType = value;
        }


        private long CalculateImpulseNumerator()
        {
            try
            {
                // f is the number of decimal digits in the factor, so factor × 10^f is a whole
                // number.
                var f = NORDELIX.Sys.Core.GetDigits(ImpulseFactor, true);
                decimal n = ImpulseFactor * (decimal)Math.Pow(10, f);
                switch (Data.ImpulseType)
                {
                    // Type 0: numerator = 10^(f + CounterDigits) and denominator = factor × 10^f,
                    // the inverse of type 1. Example: factor 0.5, f 1, CounterDigits 1 gives 100 /
                    // 5.
                    case 0:
                        return (long)Math.Round(Math.Pow(10, f) * Math.Pow(10, CounterDigits));

                    // Type 1: numerator = factor × 10^f × 10^CounterDigits and denominator = 10^f.
                    // Example: factor 2.5, f 1, CounterDigits 1 gives 250 / 10.
                    case 1:
                        return (long)Math.Round(n * (decimal)Math.Pow(10, CounterDigits));
                }
            }
            catch
            {
            }
            // -1 marks an unknown impulse type or a failed calculation. The range checks reject
            // it.
            return -1;
        }

        private long CalculateImpulseDenominator()
        {
            try
            {
                var f = NORDELIX.Sys.Core.GetDigits(ImpulseFactor, true);
                switch (Data.ImpulseType)
                {
                    case 0:
                        return (long)Math.Round(ImpulseFactor * (decimal)Math.Pow(10, f));

                    case 1:
                        return (long)Math.Round(Math.Pow(10, f));
                }
            }
            catch
            {
            }
            return -1;
        }


        public bool CheckImpulseFactor()
        {
            try
            {
                var numerator = CalculateImpulseNumerator();
                var denominator = CalculateImpulseDenominator();
                return CheckImpulseFactor(numerator, denominator);
            }
            catch
            {
            }
            return false;
        }

        private bool CheckImpulseFactor(long numerator, long denominator)
        {
            // Both values must fit the device's 32-bit unsigned fields.
            return numerator >=0 && numerator <= 0xFFFFFFFF &&
                denominator >=0 && denominator <= 0xFFFFFFFF;
        }


        /// <summary>
        /// Gibt das Konversionsfaktor aus, benutzt 
        /// </summary>
        /// <returns>The factor.</returns>
        /// <param name="idxcounter">Index auf die Zählereinheit</param>
        /// <param name="idxflow">Index auf die Flowmengeeinheit </param>
        /// <param name="idxmode">Der zurük zu fordernden Modus: 0 => Zähler in Dividend, 1 => Zähler in Divisor, 2 => Numerator gemultipliziert mit CounterDigit</param>
        private int ConversionFactor(int idxcounter, int idxflow, int idxmode)
        {
            // An out-of-range index, such as an unknown unit (-1), gives 0 for modes 0 and 1,
            // which makes the flow factor 0. For mode 2 it gives -1, meaning the flow does not
            // depend on the impulse.
            if (idxcounter < 0 || idxcounter > 4 || // l, m3, Imp, U, m
                idxflow < 0 || idxflow > 5 || // l/min, m3/h, Imp/s oder U/min, m/s, km/h
                idxmode < 0 || idxmode > 2)
            {
                if (idxmode == 2)
                {
                    return -1;
                }
                return 0;
            }

            return ConversionFactors[idxcounter, idxflow, idxmode];
        }

        public long CalculateFlowNumerator()
        {
            try
            {
                long flowNumerator;

                var idxCounter = CounterUnitIndex;
                var idxFlow = FlowUnitIndex;

                // Mode 2 above 0 means the flow is derived from the impulse factor. Otherwise, for
                // example Imp/s against a non-impulse unit, the flow uses only the unit
                // conversion.
                if (ConversionFactor(idxCounter, idxFlow, 2) > 0)
                {
                    long impulseNumerator = CalculateImpulseNumerator();
                    if (impulseNumerator < 0)
                    {
                        impulseNumerator = 0;
                    }
                    // Removes CounterDigits from the impulse numerator and rounds before
                    // FlowDigits is applied. A rounded result of 0 makes the flow numerator 0.
                    flowNumerator = (long)Math.Round((double)impulseNumerator / Math.Pow(10, CounterDigits));
                    flowNumerator = (long)Math.Round(flowNumerator * Math.Pow(10, FlowDigits));
                    flowNumerator *= ConversionFactor(idxCounter, idxFlow, 0);
                }
                else
                {
                    flowNumerator = (long)Math.Round(Math.Pow(10, FlowDigits));
                    flowNumerator *= ConversionFactor(idxCounter, idxFlow, 0);
                }

                return flowNumerator;
            }
            catch
            {
            }
            return -1;
        }

        public long CalculateFlowDenominator()
        {
            try
            {
                long flowDenominator;

                var idxCounter = CounterUnitIndex;
                var idxFlow = FlowUnitIndex;

                if (ConversionFactor(idxCounter, idxFlow, 2) > 0)
                {
                    var flowNumerator = CalculateImpulseDenominator();
                    flowDenominator = flowNumerator;
                    flowDenominator = flowDenominator < 0 ? 0 : flowDenominator;
                    flowDenominator *= ConversionFactor(idxCounter, idxFlow, 1);
                }
                else
                {
                    flowDenominator = ConversionFactor(idxCounter, idxFlow, 1);
                }

                // The denominator is kept at 1 or more, so an unknown unit never divides by zero.
                if (flowDenominator <= 0)
                {
                    flowDenominator = 1;
                }

                return flowDenominator;
            }
            catch
            {
            }
            return -1;
        }

        public bool CheckFlowFactor()
        {
            // This overload checks against the impulse denominator, not against
            // CalculateFlowDenominator as Update does, so the two checks can give different
            // results.
            return CheckFlowFactor(CalculateFlowNumerator(), CalculateImpulseDenominator());
        }

        private bool CheckFlowFactor(long numerator, long denominator)
        {
            bool isValid = numerator >= 0 && numerator <= 0xFFFFFFFF &&
                denominator >= 0 && denominator <= 0xFFFFFFFF;
            try
            {
                // Each value multiplied by 6000 must still fit in 32 bits unsigned. A negative
                // value always fails.
                var o = CalculateImpulseNumerator() * 6000;
                isValid &= o >= 0 && o <= 0xFFFFFFFF;
                o = numerator * 6000;
                isValid &= o >= 0 && o <= 0xFFFFFFFF;
                o = denominator * 6000;
                isValid &= o >= 0 && o <= 0xFFFFFFFF;
            }
            catch
            {
                isValid = false;
            }
            return isValid;
        }

        public bool FlowDependsOnImpulse
        {
            get
            {
                var idxCounter = CounterUnitIndex;
                var idxFlow = FlowUnitIndex;
                return (ConversionFactor(idxCounter, idxFlow, 2) > 0);
            }
        }


        /// <summary>
        /// Gets or sets inactive when low impulse.
        /// </summary>
        /// <value>inactive when low impulse</value>
        public int ImpulseFrequency
        {
            get => Data.LowFrequency ? 1 : 0;

            set => Data.LowFrequency = value == 1;
        }



        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigChannel"/> status 0 => 1.
        /// </summary>
        /// <value><c>true</c> if state alarm01; otherwise, <c>false</c>.</value>
        public bool StateAlarm01
        {
            get => Data.StateAlarm01;

            set => Data.StateAlarm01 = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigChannel"/> status 1 => 0.
        /// </summary>
        /// <value><c>true</c> if state alarm10; otherwise, <c>false</c>.</value>
        public bool StateAlarm10
        {
            get => Data.StateAlarm10;

            set => Data.StateAlarm10 = value;
        }

        public int StatusPort
        {
            get => Data.StatusPort;

            set => Data.StatusPort = value;
        }

        /// <summary>
        /// Gets or sets scale, 1 to 8.
        /// </summary>
        /// <value>The source number.</value>
        public int SourceNumber
        {
            get
            {
                // The source is stored as 2 bits plus a high flag. Example: SourceNumber 5 is
                // stored as Source 1 with HighSource set. Values above 7 lose the bits above 4
                // when set.
                if (Data.HighSource == false)
                {
                    return Data.Source;
                }
                return Data.Source + 4;
            }

            set
            {
                Data.Source = value % 4;
                Data.HighSource = value > 3;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigChannel"/> is non linear.
        /// </summary>
        /// <value><c>true</c> if non linear; otherwise, <c>false</c>.</value>
        public bool NonLinear
        {
            get => Data.NonLinear;

            set => Data.NonLinear = value;
        }

        /// <summary>
        /// Gets the index of the calibration.
        /// </summary>
        /// <value>The index of the calibration.</value>
        public override int CalibrationIndex
        {
            get
            {
                // Only channels 1 to 8 have a calibration slot, stored with indices 0 to 7.
                if (Number < 1 || Number > 8)
                {
                    return -1;
                }
                return Number - 1;
            }
        }

        /// <summary>
        // Setzt die Möglichkeit des set to zero.
        /// </summary>
        /// <value><c>true</c> if set zero allowed; otherwise, <c>false</c>.</value>
        override public bool SetToZeroAllowed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigChannel"/> is external.
        /// </summary>
        /// <value><c>true</c> if external; otherwise, <c>false</c>.</value>
        public bool IsExternal
        {
            get => ExternalAddress > 0;

            set
            {
                if (value)
                {
                    // Turning external on keeps an address that is already set. Otherwise the
                    // address defaults to SourceNumber + 1, so it is never 0.
                    if (ExternalAddress <= 0)
                    {
                        ExternalAddress = SourceNumber + 1;
                    }
                }
                else
                {
                    ExternalAddress = 0;
                }
            }
        }

        /// <summary>
        /// Gets or sets the external address.
        /// </summary>
        /// <value>The external address.</value>
        public int ExternalAddress { get; set; }


        /// <summary>
        /// Gets or sets the external type.
        /// </summary>
        /// <value>The external type.</value>
        public int ExternalType { get; set; }

        /// <summary>
        /// Gets or sets the external register.
        /// </summary>
        /// <value>The external register.</value>
        public int ExternalRegister { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigChannel"/> is calculated.
        /// </summary>
        /// <value><c>true</c> if calculated; otherwise, <c>false</c>.</value>
        public bool Calculated
        {
            get => Data.Calculated;

            set
            {
                Data.Calculated = value;
                // Every setter that can change IsCalculatedFlow (sensor type, Calculated,
                // CalculationMode) revalidates the ranges.
                if (IsCalculatedFlow)
                {
                    ValidateCalculatedFlow();
                }
            }
        }

        /// <summary>
        /// Gets or sets the calculation mode: 10 ==> flow calculations based on temperature difference and heat capacitive medium
        /// </summary>
        /// <value>The calculation mode.</value>
        private int calculationMode;
        public int CalculationMode
        {
            get => calculationMode;

            set
            {
                calculationMode = value;
                if (IsCalculatedFlow)
                {
                    ValidateCalculatedFlow();
                }
            }
        }

        /// <summary>
        /// Gets or sets the calculation source 1.
        /// </summary>
        /// <value>The calculation source1.</value>
        public int CalculationSource1 { get; set; }

        /// <summary>
        /// Gets or sets the calculation source 2.
        /// </summary>
        /// <value>The calculation source2.</value>
        public int CalculationSource2 { get; set; }

        /// <summary>
        /// Gets or sets the calculation source 3.
        /// </summary>
        /// <value>The calculation source3.</value>
        public int CalculationSource3 { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is calculated flow.
        /// </summary>
        /// <remarks>
        /// Currently, it is only called "Durchfluss" and it only fits to calculation with 1, 2 and 3 channels based on temperature difference and heat capacitive medium. In any other case a normal channel should be chosen to calculate a flow.
        /// </remarks>
        /// <value><c>true</c> if this instance is calculated flow; otherwise, <c>false</c>.</value>
        public bool IsCalculatedFlow
        {
            get => SensorType == SensorType.Standard && Calculated && CalculationMode == 10;
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        public void ValidateCalculatedFlow()
        {
            // Calculated flow ranges start at 0 and end at a value of 0 or more. The measuring
            // range follows the display range.
            DisplayRange.Start = 0;
            DisplayRange.End = Math.Max(0, DisplayRange.End);
            MeasRange.Start = 0;
            MeasRange.End = DisplayRange.End;
        }

        private bool sniffAvailable;
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigChannel"/> SniffMode available.
        /// </summary>
        /// <remarks>
        /// Sniff mode: Lese das letze externe Kanalwert und sende den gleichen Zahlenwert an den neuen Zusatzchannel
        /// </remarks>
        /// <value><c>true</c> if SniffMode available; otherwise, <c>false</c>.</value>
        public bool SniffAvailable
        {
            get => sniffAvailable;

            set
            {
                sniffAvailable = value;
                // Clears the level whenever sniff mode is not in effect.
                if (!SniffMode)
                {
                    SniffLevel = double.NaN;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigChannel"/> SniffMode.
        /// </summary>
        /// <remarks>
        /// Sniff mode: Lese das letze externe Kanalwert und sende den gleichen Zahlenwert an den neuen Zusatzchannel
        /// </remarks>
        /// <value><c>true</c> if load set to zero; otherwise, <c>false</c>.</value>
        public bool SniffMode
        {
            // External type 3 is the sniff type. External, analog and not calculated are all
            // required, so Update only writes the sniff level for such channels.
            get => SniffAvailable && !Digital && !Calculated && ExternalAddress > 0 && ExternalType == 3;

            set
            {
                // Has no effect unless sniff is available.
                if (SniffAvailable)
                {
                    if (value)
                    {
                        if (ExternalAddress == 0)
                        {
                            ExternalAddress = SourceNumber + 1;
                        }

                        ExternalType = 3;
                    }
                    else
                    {
                        if (ExternalAddress > 0)
                        {
                            // Switching sniff off maps the external address back to the source
                            // number, the reverse of address = source + 1.
                            SourceNumber = ExternalAddress - 1;
                        }

                        ExternalAddress = 0;
                        ExternalType = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the sniff level.
        /// </summary>
        /// <value>The sniff level.</value>
        public double SniffLevel { get; set; }

        /// <summary>
        /// Sensor types this channel class accepts.
        /// </summary>
        public static List<SensorType> SupportedSensorTypes = new List<SensorType>
        {
            SensorType.Standard,
            SensorType.Temperature,
            SensorType.Flow,
            SensorType.Impulse,
            SensorType.Counter,
            SensorType.Analog,
            SensorType.Transmitter,
            SensorType.DifferentialTemperature,
            SensorType.AnalogOutput,
            SensorType.Frequency,
            SensorType.Status,
        };

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigChannel"/> is adjustable.
        /// </summary>
        /// <value><c>true</c> if adjustable; otherwise, <c>false</c>.</value>
        public override bool Adjustable => !Digital;

        /// <summary>
        /// Gets a value indicating whether this <see cref="ConfigChannel"/> is calibration available.
        /// </summary>
        /// <value><c>true</c> if calibration available; otherwise, <c>false</c>.</value>
        public override bool CalibrationAvailable => !Digital && CalibrationIndex >= 0 && CalibrationIndex < 8;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigChannel"/> is calibration enabled.
        /// </summary>
        /// <value><c>true</c> if calibration enabled; otherwise, <c>false</c>.</value>
        public override bool CalibrationEnabled
        {
            get => CalibrationAvailable && NonLinear;

            set
            {
                if (CalibrationAvailable)
                {
                    NonLinear = value;
                }
            }
        }

        /// <summary>
        /// Conversion the channel factors
        /// </summary>
        /// <remarks>
        /// Kanalfelder:
        /// 0:count: l, m3, Imp, U, m
        /// 1:flow: l/min, m3/h, ImpU/min, m/s, km/h
        /// 2:result und Wert -1: unique:
        /// 1:flow = 2:-1 * 0:count
        /// 2:-1 <==> bei 0:count == Impulse
        /// </remarks>
        static private readonly int[,,] ConversionFactors = new int[,,]
        {
            // 0 l
            {
                { 60, 1, 1 }, // 1 l/min
                { 36, 10, 1 }, // 6 m3/h
                { 1, 1, -1 }, // 2 Imp/s
                { 60, 1, 1 }, // 3 U/min
                { 1, 1, 1 }, // 4 m/s
                { 3600, 1, 1 }, // 5 km/h
            },

            // 1 m3
            {
                { 60000, 1, 1 }, // 1 l/min
                { 3600, 1, 1 }, // 6 m3/h
                { 1, 1, -1 }, // 2 Imp/s
                { 60000, 1, 1 }, // 3 U/min
                { 60, 1, 1 }, // 4 m/s
                { 3600, 1, 1 }, // 5 km/h
            },

            // 0:count = 2 Impulse
            {
                { 1, 1, -1 }, // 1 l/min
                { 1, 1, -1 }, // 6 m3/h
                { 1, 1, 1 }, // 2 Imp/s
                { 1, 1, -1, }, // 3 U/min
                { 1, 1, -1, }, // 4 m/s
                { 1, 1, -1, }, // 5 km/h
            },

            // 0:count = 3 Umdrehungen
            {
                { 60, 1, 1 }, // 1 l/min
                { 36, 10, 1 },// 6 m3/h
                { 1, 1, -1 }, // 2 Imp/s
                { 60, 1, 1 }, // 3 U/min
                { 1, 1, 1 }, // 4 m/s
                { 3600, 1, 1 }, // 5 km/h
            },

            // 0:count = 4 Meter
            {
                { 60, 1, 1 }, // 1 l/min
                { 36, 10, 1 }, // 6 m3/h
                { 1, 1, -1 }, // 2 Imp/s
                { 60, 1, 1 }, // 3 U/min
                { 1, 1, 1 }, // 4 m/s
                { 36, 10, 1 }, // 5 km/h
            }
        };
    }
}

/*
 * Presents one channel record of an N7 device for editing. Simple flags and the sensor type are
 * read and written straight through to the DeviceChannel held in Data. Ranges, impulse numerator
 * and denominator, limits and hysteresis are kept as working copies instead: Init loads them from
 * Data, converting the stored impulse numerator into a user value, and Update writes them back,
 * clamped to the device's unsigned ranges. After each Init, copy or sensor type change,
 * UpdateResolutions rebuilds the list of bit resolutions offered for the current type. Assign
 * Data, call Init, edit, then call Update before the record goes back to the device.
 */
using NORDELIX.DL;
using NORDELIX.DL.Parameterisation;
using NORDELIX.DL.Specialization;
using NORDELIX.Sys;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORDELIX.DL.N7
{
    /// <summary>
    /// The class keeps two kinds of state. Properties such as Active, Visible, SensorType and
    /// BitResolution change Data at once. The public fields and the range, limit and hysteresis
    /// values only reach Data when Update runs, and Data changes only reach them when Init runs.
    /// </summary>
    public class ConfigChannel : Channel
    {
        //#################################################################################################################################

        /// <summary>
        /// the underlying data
        /// </summary>
        public DeviceChannel Data;

        /// <summary>
        /// old value (as temporary storage)
        /// </summary>
        public double OldValue;

        /// <summary>
        /// new value (as temporary storage)
        /// </summary>
        public double Value;

        /// <summary>
        /// a list of possible bit resolutions
        /// </summary>
        public List<int> Resolutions;

        /// <summary>
        /// ADU anchor points of the display range. Init and CopyFrom load them, and
        /// CalculateMeasRange uses them to derive the measuring range. Update never writes them
        /// back, so within this class they are read-only.
        /// </summary>
        private uint DisplayRangeStartAdu;
        private uint DisplayRangeEndAdu;

        /// <summary>
        /// numerator time constant to build the impulses (only possible for sensortypes counter and flow)
        /// </summary>
        public double ImpulseNumerator;

        /// <summary>
        /// denominator time constant to build the impulses (only possible for sensortypes counter and flow)
        /// </summary>
        public double ImpulseDenominator;

        /// <summary>
        /// Limits to control the bargraph colors
        /// </summary>
        public MeasLimit LowerLimit, UpperLimit;

        //#################################################################################################################################

        public ConfigChannel(ConfigChannel source = null) : base(DeviceClass.N7)
        {
            // Startindex -1 and NaN values mark a channel that holds no position or value yet.
            this.Startindex = -1;
            this.OldValue = Double.NaN;
            this.Value = Double.NaN;
            // The list must exist before CopyFrom, because CopyFrom ends in UpdateResolutions,
            // which clears and refills this list.
            this.Resolutions = new List<int>();

            // CopyFrom copies into this Data instance rather than replacing it, and SensorType
            // reads through Data, so it has to exist first.
            if (this.Data == null) this.Data = new DeviceChannel();
            // With a null source nothing more happens, and Resolutions stays empty until
            // SensorType is set or Init runs.
            CopyFrom(source);
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public void CopyFrom(ConfigChannel source)
        {
            // A null source leaves every field unchanged.
            if (source != null)
            {
                // The base state and the device record are copied first, then the working values,
                // so that the final UpdateParameters sees the copied sensor type and digital flag.
                base.CopyFrom(source);
                //
                Data.CopyFrom(source.Data, true);
                Startindex = source.Startindex;
                Value = source.Value;
                OldValue = source.OldValue;
                MeasRange = source.MeasRange;
                DisplayRange = source.DisplayRange;
                DisplayRangeStartAdu = source.DisplayRangeStartAdu;
                DisplayRangeEndAdu = source.DisplayRangeEndAdu;
                ImpulseNumerator = source.ImpulseNumerator;
                ImpulseDenominator = source.ImpulseDenominator;
                ImpulseFrequency = source.ImpulseFrequency;
                LowerLimit = source.LowerLimit;
                UpperLimit = source.UpperLimit;
                Hysteresis = source.Hysteresis;
                // Rebuilds Resolutions from the sensor type that was just copied into Data.
                UpdateParameters();
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public override DeviceStruct DeviceData
        {
            // Each read wraps the current Data in a new DeviceStruct. A write copies into the
            // existing Data, so its reference stays the same. The write does not call Init, so the
            // working ranges, limits and impulse values still hold their old contents until Init
            // is called.
            get { return new DeviceStruct(Data); }
            set { Data.CopyFrom(value, false); }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// initialization if Data is new assigned
        /// </summary>
        public override void Init()
        {
            // Init can run after Data has been replaced or cleared, so it recreates the record if
            // it is missing.
            if (this.Data == null) this.Data = new DeviceChannel();

            this.MeasRange = this.Data.MeasRange;
            this.DisplayRange = this.Data.DisplayRange;
            this.DisplayRangeStartAdu = this.Data.DisplayRangeStartAdu;
            this.DisplayRangeEndAdu = this.Data.DisplayRangeEndAdu;
            // The device stores the numerator as an integer scaled by 10^Digits. For example, a
            // raw 12500 with Digits 2 becomes 125.0.
            this.ImpulseNumerator = (double)this.Data.ImpulseNumerator / Math.Pow(10, this.Data.Digits);
            this.ImpulseDenominator = this.Data.ImpulseDenominator;
            this.LowerLimit = this.Data.LowerLimit;
            this.UpperLimit = this.Data.UpperLimit;
            this.Hysteresis = this.Data.Hysteresis;

            // A flow unit may still carry a time base suffix from an earlier Update, for example
            // "l/min". It is cut back to "l" so that Unit1 holds the bare unit while editing.
            // NameAndUnit and Unit append the suffix themselves.
            if (SensorType == SensorType.Flow)
            {
                int i = this.Text.Unit1.IndexOf('/');
                if (i >= 0) this.Text.Unit1 = this.Text.Unit1.Substring(0, i);

                // This undoes the time base factor that CalculateDeviceImpulseNumerator applies.
                // For example, a raw 12500000 with Digits 2 and UserDigits 1 gives 125000 / (1024
                // × 60) ≈ 2.0345. A UserDigits value outside 0 to 2 leaves the number unscaled.
                switch (this.Data.UserDigits)
                {
                    case 0: this.ImpulseNumerator /= (1024.0 * 1.0); break;
                    case 1: this.ImpulseNumerator /= (1024.0 * 60); break;
                    case 2: this.ImpulseNumerator /= (1024.0 * 3600); break;
                }
            }
            // Refreshes the resolutions for the sensor type of the newly loaded Data.
            UpdateParameters();
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public override void Update()
        {
            // Marks the record as used whenever the working values are written back.
            this.Data.Used = true;

            // Only counters and flow channels have impulse values. The numerator is converted back
            // to device format and clamped into the uint range: a negative value becomes 0, a
            // value above UInt32.MaxValue becomes the maximum, and anything else is rounded. For
            // example, 2.5 with Digits 2 and UserDigits 0 gives 2.5 × 100 × 1024 = 256000. If
            // Core.IsValid rejects the result, Data keeps its previous numerator.
            if (this.IsCounter || this.IsFlow)
            {
                // Any exception skips the remaining impulse conversions without being reported.
                try
                {
                    double i = CalculateDeviceImpulseNumerator();
                    if (NORDELIX.Sys.Core.IsValid(i))
                    {
                        if (i < 0)
                            this.Data.ImpulseNumerator = 0;
                        else if (i > UInt32.MaxValue)
                            this.Data.ImpulseNumerator = UInt32.MaxValue;
                        else
                            this.Data.ImpulseNumerator = (uint)Math.Round(i);
                    }

                    // The denominator gets no scaling. A value below 1 is raised to 1, so a valid
                    // working value never stores a zero denominator; for example, 0.4 becomes 1
                    // and 2.6 becomes 3. CompareTo ranks NaN below every number, but IsValid is
                    // checked first.
                    i = ImpulseDenominator;
                    if (NORDELIX.Sys.Core.IsValid(i))
                    {
                        if (i.CompareTo(1.0) < 0)
                            this.Data.ImpulseDenominator = 1;
                        else if (i > UInt32.MaxValue)
                            this.Data.ImpulseDenominator = UInt32.MaxValue;
                        else
                            this.Data.ImpulseDenominator = (uint)Math.Round(i);
                    }
                }
                catch
                {
                };
            }

            // Any old suffix is stripped first, so repeated Updates do not stack suffixes. Unit2
            // gets the bare unit, and Unit1 gets "/s", "/min" or "/h" for UserDigits 0, 1 or 2.
            // For example, "l" with UserDigits 2 becomes "l/h". Flow is digital, so the analog
            // block below leaves this Unit2 alone.
            if (this.SensorType == SensorType.Flow)
            {
                int i = this.Text.Unit1.IndexOf('/');
                if (i >= 0) this.Text.Unit1 = this.Text.Unit1.Substring(0, i);

                this.Text.Unit2 = this.Text.Unit1;
                switch (this.Data.UserDigits)
                {
                    case 0: this.Text.Unit1 += "/s"; break;
                    case 1: this.Text.Unit1 += "/min"; break;
                    case 2: this.Text.Unit1 += "/h"; break;
                }
            }

            // Only analog channels derive Unit2 from Unit1 and write their measuring and display
            // ranges back. Digital channels keep the ranges already stored in Data.
            if (this.Digital == false)
            {
                this.Text.Unit2 = Core.UnitIndexText(Text.Unit1);
                this.Data.MeasRange = this.MeasRange;
                this.Data.DisplayRange = this.DisplayRange;
            }
            // Limits and hysteresis are written back for every sensor type.
            this.Data.LowerLimit = this.LowerLimit;
            this.Data.UpperLimit = this.UpperLimit;
            this.Data.Hysteresis = this.Hysteresis;
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public static List<SensorType> SupportedSensorTypes = new List<SensorType> { SensorType.CalcGeneral, SensorType.CalcCopy, SensorType.CalcTemperature, SensorType.CalcPig, SensorType.Standard, SensorType.Status, SensorType.Counter, SensorType.Flow, SensorType.CalcDewpoint, SensorType.CalcOxygen, SensorType.CalcCellar };

        //-------------------------------------------------------------------------------------------------------------------------------

        private void UpdateParameters()
        {
            // The single hook that CopyFrom, Init and the SensorType setter call after the channel
            // type may have changed.
            UpdateResolutions();
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public void UpdateResolutions()
        {
            // The list is cleared first so that repeated calls never accumulate entries. Status
            // channels only offer 8 bits. Counter and flow channels offer 8, 16, 24 and 32 bits.
            // Analog channels offer 8, 12, 14 and 16 bits. Status is also digital, so it is tested
            // before the Digital flag in order to take precedence.
            Resolutions.Clear();
            if (SensorType == SensorType.Status)
            {
                Resolutions.Add(8);
            }
            else if (this.Digital)
            {
                Resolutions.Add(8);
                Resolutions.Add(16);
                Resolutions.Add(24);
                Resolutions.Add(32);
            }
            else
            {
                Resolutions.Add(8);
                Resolutions.Add(12);
                Resolutions.Add(14);
                Resolutions.Add(16);
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// type of the logger sensor 
        /// </summary>
        public override SensorType SensorType
        {
            // The type lives only in Data, so a Data replaced without Init already reports the new
            // type here.
            get { return Data.SensorType; }
            set
            {
                Data.SensorType = value;
                // Counter, flow and status are digital, and every other type is analog. Digital
                // must be set before UpdateParameters, because UpdateResolutions reads it. A flow
                // channel's UserDigits is its time base, so it is capped at 2; for example, 5
                // becomes 2, which means per hour. Counter and status channels take UserDigits
                // from Digits. Analog channels leave UserDigits unchanged.
                this.Data.Digital = this.SensorType == SensorType.Counter || this.SensorType == SensorType.Flow || this.SensorType == SensorType.Status;
                if (this.Data.Digital)
                {
                    if (this.SensorType == SensorType.Flow)
                    {
                        if (this.Data.UserDigits > 2) this.Data.UserDigits = 2;
                    }
                    else
                    {
                        this.Data.UserDigits = this.Data.Digits;
                    }
                }
                UpdateParameters();
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public override string NameAndUnit()
        {
            // A status channel shows its name without a unit. A flow channel appends the time base
            // to the bare Unit1; for example, name "Flow", unit "l" and UserDigits 1 give "Flow
            // [l/min]". A flow channel with UserDigits outside 0 to 2, and every other type, falls
            // through to the base format.
            if (this.IsState) return this.Text.Name;
            else if (this.IsFlow)
            {
                switch (this.Data.UserDigits)
                {
                    case 0: return this.Text.Name + " [" + this.Text.Unit1 + "/s]";
                    case 1: return this.Text.Name + " [" + this.Text.Unit1 + "/min]";
                    case 2: return this.Text.Name + " [" + this.Text.Unit1 + "/h]";
                }
            }
            return base.NameAndUnit();
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public override string Unit()
        {
            // Same selection as NameAndUnit, but returns only the unit: an empty string for
            // status, and for example "l/s" for a flow channel with UserDigits 0.
            if (this.IsState) return "";
            else if (this.IsFlow)
            {
                switch (this.Data.UserDigits)
                {
                    case 0: return this.Text.Unit1 + "/s";
                    case 1: return this.Text.Unit1 + "/min";
                    case 2: return this.Text.Unit1 + "/h";
                }
            }
            return base.Unit();
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// single char information about the sensor
        /// </summary>
        public override char Sensorchar
        {
            // The character depends on both the sensor type and the active flag stored in Data.
            get { return Core.Sensorchar(this.Data.SensorType, this.Data.Active); }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// state flag if the channel is active
        /// </summary>
        public override bool Active
        {
            // Active, Visible and Protected write straight into Data, so they need no Update to
            // take effect.
            get { return this.Data.Active; }
            set { this.Data.Active = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// state flag if the channel is visible
        /// </summary>
        public override bool Visible
        {
            get { return this.Data.Visible; }
            set { this.Data.Visible = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// state flag if the channel has a password protection
        /// </summary>
        public override bool Protected
        {
            get { return this.Data.Protected; }
            set { this.Data.Protected = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// returns true if the channel has digital sensor
        /// </summary>
        public override bool Digital
        {
            // Read-only here. Only the SensorType setter changes the stored digital flag.
            get { return this.Data.Digital; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// returns true if the channel has analog sensor
        /// </summary>
        public bool Analog
        {
            get { return this.Data.Digital == false; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// returns true if the channel is visible for customer in summery display
        /// </summary>
        public override bool IsVisibleForUser
        {
            // In boot mode every channel counts as visible, whatever the channel's own customer
            // flag says.
            get { return DL.Settings.Bootmode || this.Data.IsVisibleForCustomer; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// returns true if the channel is visible for customer in summery display
        /// </summary>
        public bool IsVisibleForCustomer
        {
            get { return this.Data.IsVisibleForCustomer; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public override int ByteLength
        {
            get
            {
                // An inactive channel contributes no bytes. Otherwise the size follows the
                // resolution stored in Data.
                if (Data.Active == false) return 0;

                return this.Data.ResInBytes;
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public override int BitResolution
        {
            // Choices for this value are listed in Resolutions. The ADU resolution below is
            // derived in Data and is read-only here.
            get { return this.Data.ResInBits; }
            set { this.Data.ResInBits = value; }
        }

        public override uint AduResolution
        {
            get { return this.Data.ResInADU; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public override bool SetToZeroAllowed
        {
            get { return this.Data.SetToZeroAllowed; }
            set { this.Data.SetToZeroAllowed = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public bool LiveZeroSignal
        {
            get { return this.Data.LiveZeroSignal; }
            set { this.Data.LiveZeroSignal = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public bool ExternalOutput
        {
            get { return this.Data.ExternalOutput; }
            set { this.Data.ExternalOutput = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// returns flag if the display limits depends of the measuring limits
        /// </summary>
        public bool IsRelativeDisplayRange
        {
            get
            {
                // Only Standard channels tie the display limits to the measuring range, so
                // CalculateMeasRange does nothing for any other type.
                return this.SensorType == SensorType.Standard;
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// calculate the measuring range using the current display limits
        /// </summary>
        public void CalculateMeasRange()
        {
            // Recomputes the measuring range so that it matches the display limits already set.
            CalculateMeasRange(DisplayRange.Start, DisplayRange.End);
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// calculate the measuring range using the given display limits
        /// </summary>
        public void CalculateMeasRange(double displaystart, double displayend)
        {
            try
            {
                // Equal ADU anchors would divide by zero, and a zero full scale would make the
                // result meaningless, so both cases, and non-Standard types, leave the ranges
                // untouched. Invalid display limits fall back to the current measuring limits.
                if (IsRelativeDisplayRange && (DisplayRangeStartAdu != DisplayRangeEndAdu) && (this.Data.ResInADU > 0))
                {
                    if (NORDELIX.Sys.Core.IsValid(displaystart) == false)
                        displaystart = MeasRange.Start;
                    if (NORDELIX.Sys.Core.IsValid(displayend) == false)
                        displayend = MeasRange.End;

                    // The display span per ADU, times the full-scale ADU count, gives the
                    // measuring span k. Then d is the measuring value at ADU 0. For example,
                    // display 0 to 100 with anchors 1000 and 3000 and ResInADU 4000 gives k = 100
                    // / 2000 × 4000 = 200 and d = 0 − 1000 × 200 / 4000 = −50, so the measuring
                    // range is −50 to 150. Check: ADU 1000 gives 0 and ADU 3000 gives 100.
                    double k = (double)(displayend - displaystart) / (double)(DisplayRangeEndAdu - DisplayRangeStartAdu) * (double)this.Data.ResInADU;
                    double d = displaystart - (double)DisplayRangeStartAdu * k / (double)this.Data.ResInADU;
                    this.MeasRange.Start = d;
                    this.MeasRange.End = d + k;
                    // The display range takes the limits that were actually used, including any
                    // fallback values.
                    this.DisplayRange.Start = displaystart;
                    this.DisplayRange.End = displayend;
                }
            }
            catch
            {
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// returns flag if the channel is a counter
        /// </summary>
        public bool IsCounter
        {
            get { return this.SensorType == SensorType.Counter; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// returns flag if the channel is a flow rate sensor sensor
        /// </summary>
        public bool IsFlow
        {
            get { return this.SensorType == SensorType.Flow; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// returns flag if the channel is a status sensor
        /// </summary>
        public bool IsState
        {
            get { return this.SensorType == SensorType.Status; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// number of decimal digits of the counter
        /// </summary>
        public int CounterDigits
        {
            // CounterDigits and FlowTimeBase share Data.UserDigits, and the sensor type decides
            // which meaning applies. FlowDigits uses Data.Digits, which also scales the impulse
            // numerator.
            get { return Data.UserDigits; }
            set { Data.UserDigits = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Flow timebase (value from 0 to 2; 0=per second, 1=per minute, 2=per hour)
        /// </summary>
        public int FlowTimeBase
        {
            get { return Data.UserDigits; }
            set { Data.UserDigits = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// number of decimal digits of the flow value
        /// </summary>
        public int FlowDigits
        {
            get { return Data.Digits; }
            set { Data.Digits = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// calculate the internal format of the pulse numerator value from the current impulse numerator
        /// </summary>
        /// <returns>calculated value or NaN if something is not valid</returns>
        private double CalculateDeviceImpulseNumerator()
        {
            // The inverse of the conversion in Init: the user value is multiplied by 10^Digits
            // and, for flow, by 1024 × 1, 1024 × 60 or 1024 × 3600 for UserDigits 0, 1 or 2. For
            // example, 2.5 with Digits 2 and UserDigits 1 gives 2.5 × 100 × 61440 = 15360000. NaN
            // stays the result if an exception occurs.
            double f = Double.NaN;
            try
            {
                f = ImpulseNumerator * Math.Pow(10, this.Data.Digits);
                if (this.IsFlow)
                {
                    switch (this.Data.UserDigits)
                    {
                        case 0: f *= (1024.0 * 1.0); break;
                        case 1: f *= (1024.0 * 60); break;
                        case 2: f *= (1024.0 * 3600); break;
                    }
                }
            }
            catch
            {
            }
            return f;
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// returns true if the impulse numerator is valid
        /// </summary>
        public bool CheckImpulseNumerator
        {
            get
            {
                // CompareTo ranks NaN below every number, so zero, negative and NaN numerators all
                // fail here. The scaled value must also fit in a uint. For example, a flow channel
                // with Digits 3 per hour multiplies by 3686400000, so any numerator above about
                // 1.165 is rejected.
                if (ImpulseNumerator.CompareTo(0.0) <= 0) return false;
                double d = CalculateDeviceImpulseNumerator();
                return NORDELIX.Sys.Core.IsValid(d) && d >= 0 && d <= UInt32.MaxValue;
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// returns true if the impulse denominator is valid
        /// </summary>
        public bool CheckImpulseDenominator
        {
            get
            {
                // No scaling applies. A value between 0 and 1 passes this check, although Update
                // stores it as 1.
                if (ImpulseDenominator.CompareTo(0.0) <= 0) return false;
                double d = ImpulseDenominator;
                return NORDELIX.Sys.Core.IsValid(d) && d >= 0 && d <= UInt32.MaxValue;
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// toggle frequency of the impulse output
        /// </summary>
        public int ImpulseFrequency { get; set; }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// debounce time of digital inputs in milliseconds
        /// </summary>
        public int DebounceTime
        {
            // DebounceTime and ExternalMultiplier both read and write Data.Multiplier, so which
            // meaning applies depends on whether the input is digital or external.
            get { return this.Data.Multiplier; }
            set { this.Data.Multiplier = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public double CurrentLowerLimit
        {
            get
            {
                // When the limit value is invalid, the lower display bound serves as the limit, so
                // a caller always gets a number.
                if (NORDELIX.Sys.Core.IsValid(LowerLimit.Val))
                    return LowerLimit.Val;
                else
                    return this.DisplayRange.Start;
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public override string LowerLimitAsText(bool withUnit)
        {
            // A status channel reports its lower limit as a state transition text whenever the
            // event is set. Other channels format an active limit value with the digits of their
            // type: CounterDigits for counters, FlowDigits for flow, and the display digits
            // otherwise. The unit is optional. An empty string means there is no limit to show.
            if (this.IsState)
            {
                if (this.LowerLimit.Event > 0)
                    return "2 → 1";
            }
            else
            {
                if (this.LowerLimit.Active)
                {
                    int d = this.IsCounter ? this.CounterDigits : this.IsFlow ? this.FlowDigits : this.DisplayRange.Digits;
                    return this.ValueAsText(this.LowerLimit.Val, d, withUnit ? this.Text.Unit1 : null);
                }
            }
            return "";
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public double CurrentUpperLimit
        {
            get
            {
                // When the limit value is invalid, the upper display bound serves as the limit.
                if (NORDELIX.Sys.Core.IsValid(this.UpperLimit.Val))
                    return this.UpperLimit.Val;
                else
                    return this.DisplayRange.End;
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public override string UpperLimitAsText(bool withUnit)
        {
            // Mirrors LowerLimitAsText, but uses the upper limit and the opposite transition text.
            if (this.IsState)
            {
                if (this.UpperLimit.Event > 0)
                    return "1 → 2";
            }
            else
            {
                if (this.UpperLimit.Active)
                {
                    int d = this.IsCounter ? this.CounterDigits : this.IsFlow ? this.FlowDigits : this.DisplayRange.Digits;
                    return this.ValueAsText(this.UpperLimit.Val, d, withUnit ? this.Text.Unit1 : null);
                }
            }
            return "";
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// flag for output necessary limits
        /// </summary>
        public bool LimitsEnabled
        {
            get
            {
                // Status limits count as enabled through their event numbers, while other limits
                // use their Active flag. This matches the two text methods above.
                if (this.IsState)
                {
                    return (this.LowerLimit.Event > 0) || (this.UpperLimit.Event > 0);
                }
                else
                {
                    return this.LowerLimit.Active || this.UpperLimit.Active;
                }
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// hysteresis for output limits in SI or US units
        /// </summary>
        public double Hysteresis { get; set; }

        //-------------------------------------------------------------------------------------------------------------------------------

        public bool HysteresisAvailable
        {
            // Counters and status channels get no hysteresis. Flow hysteresis uses the flow
            // digits, and analog hysteresis uses the display digits.
            get { return this.IsCounter == false && this.IsState == false; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public int HysteresisDigits
        {
            get
            {
                return this.IsFlow ? this.FlowDigits : this.DisplayRange.Digits;
            }
        }


        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// flag if the channel is calculated from other channels
        /// </summary>
        public bool Calculated
        {
            get { return Data.Calculated; }
            set { this.Data.Calculated = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// number to select the type of the calculation
        /// </summary>
        public int CalculationMode
        {
            get { return this.Data.CalculationMode; }
            set
            {
                this.Data.CalculationMode = value;
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// index of the first source channel 
        /// </summary>
        public int CalculationSource1
        {
            get { return this.Data.S1; }
            set { this.Data.S1 = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// index of the second source channel 
        /// </summary>
        public int CalculationSource2
        {
            get { return this.Data.S2; }
            set { this.Data.S2 = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// index of the third source channel 
        /// </summary>
        public int CalculationSource3
        {
            get { return this.Data.S3; }
            set { this.Data.S3 = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// special signal from machine to cooperate signals between device and machine
        /// </summary>
        public bool IsMachineChannel
        {
            // Calculation mode 12 is the mode that CalculationText labels as a machine parameter.
            get { return Calculated && (CalculationMode == 12); }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// apply the signal from the checked standard channel of the machine product
        /// </summary>
        public void SetMachineSignal(int signalindex, StandardSignal signal)
        {
            // The signal index goes into Data.S2. An impulse signal sets the digits and time base
            // in Data at once, but the numerator and denominator are working values that only
            // reach Data on Update. A non-impulse signal sets both the measuring and display range
            // to the signal's span, and changes the digits only when they differ.
            CalculationSource2 = signalindex;

            Active = signal.Store;
            Visible = signal.Visible;

            if (signal.Impulse)
            {
                FlowDigits = signal.Digits;
                FlowTimeBase = signal.TimeBase;
                ImpulseNumerator = signal.ImpulseNumerator;
                ImpulseDenominator = signal.ImpulseDenominator;
            }
            else
            {
                if (MeasRange.Digits != signal.Digits)
                {
                    MeasRange.Digits = signal.Digits;
                    DisplayRange.Digits = signal.Digits;
                }
                MeasRange.Start = signal.MeasRangeStart;
                MeasRange.End = signal.MeasRangeEnd;
                DisplayRange.Start = signal.MeasRangeStart;
                DisplayRange.End = signal.MeasRangeEnd;
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// returns a text that describes the kind of the given calculation text index
        /// </summary>
        /// <param name="textindex">index for the text</param>
        /// <returns>the needed text or null</returns>
        public string CalculationText(int textindex)
        {
            // Uses this channel's own calculation mode.
            return CalculationText(this.CalculationMode, textindex);
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// returns a text that describes the kind of the given calculation mode and text index
        /// </summary>
        /// <param name="calculationmode">index for the calculation mode</param>
        /// <param name="textindex">index for the text</param>
        /// <returns>the needed text or null</returns>
        public static string CalculationText(int calculationmode, int textindex)
        {
            // Text index 0 names the calculation, and higher indices label its source inputs. An
            // index a mode does not define returns null; for example, mode 8 with index 1 returns
            // null. An unknown mode falls back to generic labels, so mode 99 with index 2 returns
            // "Quellkanal 2".
            switch (calculationmode)
            {
                case 0: //copy
                    switch (textindex)
                    {
                        case 0: return "AD-Wert kopieren";
                        case 1: return "Quellkanal";
                    }
                    break;
                case 1: //°C-Offset
                    switch (textindex)
                    {
                        case 0: return "Temperaturverschiebung";
                        case 1: return "Quellkanal Temperatur";
                    }
                    break;
                case 2: //natwert
                    switch (textindex)
                    {
                        case 0: return "nat. Wert kopieren";
                        case 1: return "Quellkanal";
                    }
                    break;
                case 3: //pressure
                    switch (textindex)
                    {
                        case 0: return "temp.kompensierten Kanal";
                        case 1: return "Absoluter Druck";
                        case 2: return "Relativer Druck";
                        case 3: return "Temperatur";
                    }
                    break;
                case 4: //add
                    switch (textindex)
                    {
                        case 0: return "Kanäle addieren";
                        case 1: return "Quellkanal 1";
                        case 2: return "Quellkanal 2";
                    }
                    break;
                case 5: //presetpressure
                    switch (textindex)
                    {
                        case 0: return "temp.kompensierten Kanal (nullsetzbar)";
                        case 1: return "Absoluter Druck";
                        case 2: return "Temperatur";
                    }
                    break;
                case 6: // substraction
                    switch (textindex)
                    {
                        case 0: return "Kanäle subtrahieren";
                        case 1: return "Quellkanal 1";
                        case 2: return "Quellkanal 2";
                    }
                    break;
                case 7: // counter substraction
                    switch (textindex)
                    {
                        case 0: return "Zählerstandsdifferenz";
                        case 1: return "Quellkanal 1";
                        case 2: return "Quellkanal 2";
                    }
                    break;
                case 8: // dewpoint
                    switch (textindex)
                    {
                        case 0: return "Taupunkttemperatur";
                    }
                    break;
                case 9: // oxygen
                    switch (textindex)
                    {
                        case 0: return "Sauerstoffsensor";
                        case 1: return "Quellkanal";
                    }
                    break;
                case 10: // counter and
                    switch (textindex)
                    {
                        case 0: return "Zähleingänge verknüpfen";
                        case 1: return "Quellkanal 1";
                        case 2: return "Quellkanal 2";
                    }
                    break;
                case 11: // cellar temperature
                    switch (textindex)
                    {
                        case 0: return "Kellersensor";
                        case 1: return "Quellkanal";
                    }
                    break;
                case 12: // machine signal
                    switch (textindex)
                    {
                        case 0: return "Maschinenparameter";
                        case 1: return "Quellkanal";
                        case 2: return "Maschinenkanal";
                    }
                    break;
                case 13: // up/down counter
                    switch (textindex)
                    {
                        case 0: return "Vorwärts-/Rückwärts-Zähler";
                        case 1: return "Digitaleingang 1";
                        case 2: return "Digitaleingang 2";
                        case 3: return "Richtungserkennung";
                    }
                    break;
                case 14:
                    switch (textindex)
                    {
                        case 0: return "Maschinenparameter Zählerstand";
                        case 1: return "Durchflusskanal";
                    }
                    break;
                case 255: // system channel
                    switch (textindex)
                    {
                        case 0: return "Systemkanal";
                        case 1: return "Quellkanal 1";
                        case 2: return "Quellkanal 2";
                        case 3: return "Quellkanal 3";
                    }
                    break;
                default:
                    switch (textindex)
                    {
                        case 0: return "berechnet";
                        case 1: return "Quellkanal 1";
                        case 2: return "Quellkanal 2";
                        case 3: return "Quellkanal 3";
                    }
                    break;
            }
            return null;
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// numer of the used sensor kind
        /// </summary>
        public int SensorKind
        {
            get { return Data.SensorKind; }
            set { this.Data.SensorKind = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// flag if the sensor data is measured inside or outside of the device
        /// </summary>
        public bool IsInternal
        {
            // Calculated channels are neither internal nor external. A negative SensorKind also
            // makes a channel neither.
            get { return this.SensorKind == 0 && this.Calculated == false; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// number of internal measurement source channel
        /// </summary>
        public int SourceNumber
        {
            // SourceNumber, ExternalAddress and CalculationSource1 all share Data.S1. Its meaning
            // depends on whether the channel is internal, external or calculated.
            get { return Data.S1; }
            set { Data.S1 = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public override int CalibrationIndex
        {
            get
            {
                // Source numbers 0 to 7 map to themselves. Numbers 8 to 11 reuse the slots of 4 to
                // 7; for example, source 9 gives 5. Any other number gives −1, which means no
                // calibration slot.
                switch (this.SourceNumber)
                {
                    case 0: return 0; //outputs
                    case 1: return 1; //inputs
                    case 2: return 2; //channel 1
                    case 3: return 3; //channel 2
                    case 4: return 4; //channel 3
                    case 5: return 5; //channel 4
                    case 6: return 6; //channel 5
                    case 7: return 7; //channel 6
                    case 8: return 4; //channel 3
                    case 9: return 5; //channel 4
                    case 10: return 6; //channel 5
                    case 11: return 7; //channel 6
                    default: return -1;
                }
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// flag if calibration table valid
        /// </summary>
        public bool NonLinear
        {
            get { return this.Data.NonLinear; }
            set { this.Data.NonLinear = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// kind of the value channel returns or receives
        /// </summary>
        public int ValueType
        {
            // Only the value 1 sets the natural signal flag. Any other value, for example 2,
            // clears it and reads back as 0.
            get { return (this.Data.NaturalSignal ? 1 : 0); }
            set { this.Data.NaturalSignal = value == 1; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// kind of the value channel requests from device
        /// </summary>
        public int ValueRequestType
        {
            // The same one-bit mapping, applied to the integer mode flag: only 1 sets it.
            get { return (this.Data.IntegerMode ? 1 : 0); }
            set { this.Data.IntegerMode = value == 1; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// flag if the sensor data is measured inside or outside of the device
        /// </summary>
        public bool IsExternal
        {
            get { return this.SensorKind > 0 && this.Calculated == false; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public int ExternalAddress
        {
            get { return Data.S1; }
            set { Data.S1 = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public int ExternalRegister
        {
            // The register number has its own storage in Data.S23, separate from the address in
            // Data.S1.
            get { return Data.S23; }
            set { Data.S23 = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public int ExternalMultiplier
        {
            get { return Data.Multiplier; }
            set { Data.Multiplier = value; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public override bool Adjustable
        {
            // Only analog channels can be adjusted.
            get { return this.Analog; }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public override bool CalibrationAvailable
        {
            get
            {
                // CalibrationIndex is either −1 or 0 to 7, so the range test only rules out the
                // unmapped sources.
                return this.Analog && this.IsInternal && CalibrationIndex >= 0 && CalibrationIndex < 8;
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------------

        public override bool CalibrationEnabled
        {
            // When calibration is unavailable, the getter reports false whatever NonLinear holds,
            // and the setter does nothing.
            get { return CalibrationAvailable && NonLinear == true; }
            set { if (CalibrationAvailable) NonLinear = value; }
        }
    }
}

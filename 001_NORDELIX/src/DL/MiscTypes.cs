/*
 * Collects small data types used for device handling: a list of recording intervals with negative
 * sentinel values and localized labels, byte-buffer types for device data and calibration, battery
 * state rules, packed channel options, property values, event stamps, test phases and KFG block
 * sizes by version. Calibration data flows from a 256-byte DeviceCalibration or a 32-byte
 * DeviceChannelCalibration block into ChannelCalibration points, which CalibrationPoint converts
 * from ADU pairs to values and back; in both directions a pair of two zeros means an unused point.
 * Battery evaluation combines BatteryInfo from the device with BatteryWarningOptions, whose
 * Validate loads defaults on first use. Several structs have a Reset that sets empty values, such
 * as -1 or NaN, which differ from a default-constructed struct.
 */
using System;
using System.Collections.Generic;
using NORDELIX.Sys;

namespace NORDELIX.DL
{
    /*
     * Class Intervals. Recording and display intervals.
     */
    public class Intervals : List<Interval>
    {
        /// <summary>
        /// Negative values are sentinels rather than durations: -1 is labelled IDS.deaktiviert,
        /// -100, -101 and -102 one week, month and year, -1000 IDS.AnSeiteAnpassen, and 0
        /// IDS.Standard. Positive values are ticks, where AsString reads 10000 as one second and
        /// 600000 as one minute.
        /// </summary>
        public static readonly Interval Deactivated = new Interval(-1);
        public static readonly Interval All = new Interval(0);
        public static readonly Interval Millisecond = new Interval(10L);
        public static readonly Interval Second = new Interval(10000L);
        public static readonly Interval Minute = new Interval(600000L);
        /// <summary>
        /// AsString labels Quarter's 9000000 ticks as 15 minutes and Hour's 36000000 as 60 minutes
        /// rather than one hour.
        /// </summary>
        public static readonly Interval Quarter = new Interval(9000000L);
        public static readonly Interval Hour = new Interval(36000000L);
        public static readonly Interval Day = new Interval(864000000L);
        public static readonly Interval Week = new Interval(-100);
        public static readonly Interval Month = new Interval(-101);
        public static readonly Interval Year = new Interval(-102);
        public static readonly Interval Page = new Interval(-1000);

        public Interval TryGetItem(int Index)
        {
            // Out-of-range indexes yield the Deactivated sentinel instead of an exception.
            return TryGetItem(Index, Deactivated);
        }

        /// <summary>
        /// Any index outside 0..Count-1, including negative ones, returns Default, so an empty list
        /// always returns Default.
        /// </summary>
        public Interval TryGetItem(int Index, Interval Default)
        {
            if ((Index >= 0) && (Index < Count))
                return this[Index];
            else
                return Default;
        }

        /// <summary>
        /// Same bounds rule as TryGetItem but yields the raw tick count, with def for any index
        /// outside the list.
        /// </summary>
        public long GetTicks(int index, long def)
        {
            if ((index >= 0) && (index < Count))
                return this[index].Ticks;
            else
                return def;
        }

        /// <summary>
        /// The second parameter is the value returned when nothing matches, not a start index as in
        /// List&lt;Interval&gt;.IndexOf(item, index), and a two-argument call binds here. Matching
        /// uses CompareTo == 0 and returns the first hit.
        /// </summary>
        public int IndexOf(Interval AInterval, int ADefault = -1)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].CompareTo(AInterval) == 0) return i;
            return ADefault;
        }

        /// <summary>
        /// Compares raw Ticks, so sentinels such as -100 can be found as well; returns the first
        /// matching position or ADefault.
        /// </summary>
        public int IndexOf(long ticks, int ADefault = -1)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].Ticks == ticks) return i;
            return ADefault;
        }

        /// <summary>
        /// Uses each Interval's own AsString in list order, so positions in the result match
        /// positions in the list.
        /// </summary>
        public List<string> AsStringList()
        {
            List<string> result = new List<string>();
            for (int i = 0; i < Count; i++)
                result.Add(this[i].AsString());
            return result;
        }

        public static string AsString(Interval interval, bool longunit = false)
        {
            return AsString(interval.Ticks, longunit);
        }

        /// <summary>
        /// Only the listed tick values have labels, and any other value, for example 40000, yields
        /// "-". For example, 150000 gives 15 seconds and 3000000 gives 5 minutes. longunit is
        /// passed unchanged to Localization.TimeAsString.
        /// </summary>
        public static string AsString(long ticks, bool longunit = false)
        {
            switch (ticks)
            {
                case -1:
                    return Localization.Text(IDS.deaktiviert);
                case -100:
                    return Localization.TimeAsString(1, TimeUnit.Week, longunit);
                case -101:
                    return Localization.TimeAsString(1, TimeUnit.Month, longunit);
                case -102:
                    return Localization.TimeAsString(1, TimeUnit.Year, longunit);
                case -1000:
                    return Localization.Text(IDS.AnSeiteAnpassen);
                case 0:
                    return Localization.Text(IDS.Standard);
                case 1:
                    return Localization.TimeAsString(1, TimeUnit.Millisecond, longunit);
                case 2:
                    return Localization.TimeAsString(2, TimeUnit.Millisecond, longunit);
                case 5:
                    return Localization.TimeAsString(5, TimeUnit.Millisecond, longunit);
                case 10:
                    return Localization.TimeAsString(1, TimeUnit.Millisecond, longunit);
                case 20:
                    return Localization.TimeAsString(2, TimeUnit.Millisecond, longunit);
                case 50:
                    return Localization.TimeAsString(5, TimeUnit.Millisecond, longunit);
                case 100:
                    return Localization.TimeAsString(10, TimeUnit.Millisecond, longunit);
                case 200:
                    return Localization.TimeAsString(20, TimeUnit.Millisecond, longunit);
                case 500:
                    return Localization.TimeAsString(50, TimeUnit.Millisecond, longunit);
                case 1000:
                    return Localization.TimeAsString(100, TimeUnit.Millisecond, longunit);
                case 2000:
                    return Localization.TimeAsString(200, TimeUnit.Millisecond, longunit);
                case 5000:
                    return Localization.TimeAsString(500, TimeUnit.Millisecond, longunit);
                case 10000:
                    return Localization.TimeAsString(1, TimeUnit.Second, longunit);
                case 20000:
                    return Localization.TimeAsString(2, TimeUnit.Second, longunit);
                case 30000:
                    return Localization.TimeAsString(3, TimeUnit.Second, longunit);
                case 50000:
                    return Localization.TimeAsString(5, TimeUnit.Second, longunit);
                case 100000:
                    return Localization.TimeAsString(10, TimeUnit.Second, longunit);
                case 150000:
                    return Localization.TimeAsString(15, TimeUnit.Second, longunit);
                case 200000:
                    return Localization.TimeAsString(20, TimeUnit.Second, longunit);
                case 300000:
                    return Localization.TimeAsString(30, TimeUnit.Second, longunit);
                case 600000:
                    return Localization.TimeAsString(1, TimeUnit.Minute, longunit);
                case 1200000:
                    return Localization.TimeAsString(2, TimeUnit.Minute, longunit);
                case 1800000:
                    return Localization.TimeAsString(3, TimeUnit.Minute, longunit);
                case 3000000:
                    return Localization.TimeAsString(5, TimeUnit.Minute, longunit);
                case 6000000:
                    return Localization.TimeAsString(10, TimeUnit.Minute, longunit);
                case 9000000:
                    return Localization.TimeAsString(15, TimeUnit.Minute, longunit);
                case 12000000:
                    return Localization.TimeAsString(20, TimeUnit.Minute, longunit);
                case 18000000:
                    return Localization.TimeAsString(30, TimeUnit.Minute, longunit);
                case 36000000:
                    return Localization.TimeAsString(60, TimeUnit.Minute, longunit);
                case 864000000:
                    return Localization.TimeAsString(1, TimeUnit.Day, longunit);
            }
            return "-";
        }
    }

    /*
     * Class DeviceStruct. Byte array carrying different values for device communication or configuration.
     */
    public class DeviceStruct : DataStruct
    {
        public DeviceStruct(int datalen) : base(datalen)
        {
        }

        /// <summary>
        /// A null source gives an empty buffer of size 0 instead of an exception; otherwise the
        /// bytes go into a newly allocated array, so the two objects do not share storage.
        /// </summary>
        public DeviceStruct(DeviceStruct source) : base(-1)
        {
            if (source != null)
            {
                size = source.Size;
                Data = new byte[size];
                if (size > 0) Array.Copy(source.Data, Data, size);
            }
            else
            {
                size = 0;
                Data = new byte[size];
            }
        }

        /// <summary>
        /// With resize, Size is set from source before size bytes are copied. Without it, only the
        /// first Math.Min(Size, source.Size) bytes are copied, so extra source bytes are dropped
        /// and extra target bytes keep their old values. A null source leaves this object
        /// unchanged.
        /// </summary>
        public void CopyFrom(DeviceStruct source, bool resize = true)
        {
            if (source != null)
            {
                if (resize)
                {
                    Size = source.Size;
                    Array.Copy(source.Data, Data, size);
                }
                else Array.Copy(source.Data, Data, Math.Min(Size, source.Size));
            }
        }

        /// <summary>
        /// Mirrors CopyFrom in the other direction; a null dest is ignored.
        /// </summary>
        public void CopyTo(DeviceStruct dest, bool resize = true)
        {
            if (dest != null)
            {
                if (resize)
                {
                    dest.Size = Size;
                    Array.Copy(Data, dest.Data, size);
                }
                else Array.Copy(Data, dest.Data, Math.Min(Size, dest.Size));
            }
        }

        /// <summary>
        /// Equal only when sizes match and every byte matches; null gives false and two empty
        /// buffers compare equal.
        /// </summary>
        public bool Equals(DeviceStruct source)
        {
            if ((source != null) && (Size == source.Size))
            {
                for (int i = 0; i < Size; i++)
                    if (Data[i] != source.Data[i]) return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the six bytes starting at AStartIndex; Array.Copy throws if fewer than six remain.
        /// </summary>
        public byte[] GetNTime(int AStartIndex)
        {
            byte[] result = new byte[6];
            Array.Copy(Data, AStartIndex, result, 0, 6);
            return result;
        }

        /// <summary>
        /// AValue must hold at least six bytes and Data at least ADestIndex + 6; only the first six
        /// bytes of AValue are written.
        /// </summary>
        public void SetNTime(int ADestIndex, byte[] AValue)
        {
            Array.Copy(AValue, 0, Data, ADestIndex, 6);
        }
    }

    /*
     * Class ExtendedDeviceInfo. Extended device information.
     */
    public class ExtendedDeviceInfo : DeviceStruct
    {
        /// <summary>
        /// Fixed 16-byte buffer with no members of its own.
        /// </summary>
        public ExtendedDeviceInfo() : base(16)
        {
        }
    }

    /*
     * Struct BatteryWarningOptions. Options for battery warning within Software's Settings.
     */
    public struct BatteryWarningOptions
    {
        public BatteryStateMode Mode;
        /// <summary>
        /// A state at or below LevelRedPercent is red and at or below LevelYellowPercent yellow;
        /// red is tested first, so it wins when both apply.
        /// </summary>
        public int LevelYellowPercent;
        public int LevelRedPercent;
        /// <summary>
        /// Months added to the battery date before that date counts as yellow or red; 0 or less
        /// leaves the threshold at the date itself.
        /// </summary>
        public int LevelYellowMonths;
        public int LevelRedMonths;
        public bool WhenConnecting;
        /// <summary>
        /// Bit 0 marks that defaults were applied; a default struct has 0 here, so its first
        /// Validate loads the defaults.
        /// </summary>
        public int InitState;

        /// <summary>
        /// Defaults: percent thresholds 30 and 10, month thresholds 6 and 12, Auto mode. InitState
        /// returns to 0, so a later Validate runs Reset again before setting bit 0.
        /// </summary>
        public void Reset()
        {
            InitState = 0;
            Mode = BatteryStateMode.Auto;
            LevelYellowPercent = 30;
            LevelRedPercent = 10;
            LevelYellowMonths = 6;
            LevelRedMonths = 12;
            WhenConnecting = true;
        }

        /// <summary>
        /// Settings already marked with bit 0 are kept unchanged, and the other bits of InitState
        /// are preserved.
        /// </summary>
        public void Validate()
        {
            if ((InitState & 0x01) == 0)
                Reset();
            InitState |= 0x01;
        }
    }

    /*
     * Struct BatteryInfo. Battery related informations, delivered from device.
     */
    public struct BatteryInfo
    {
        public int State; // 0...100 or negative if N/A 
        public DateTime Date; // Expiry date or or S104.BaseDateTime
        public BatteryMode Mode;
        public bool Empty; // True for empty/zero battery indication

        public void Reset()
        {
            // State -1 means no percentage, so in percent mode StateLabel gives "" and
            // WarningLevel gives None until a real value arrives.
            State = -1;
            Date = Core.BaseTime;
            Mode = BatteryMode.Standard;
            Empty = false;
        }

        /// <summary>
        /// Rechargeable batteries always use percent, whatever the program mode. In Auto mode the
        /// date is used when the battery reports empty or has no percentage (State below 0),
        /// otherwise percent. Any prgmode other than Percent, Date or Auto gives Invalid.
        /// </summary>
        public readonly BatteryStateMode StateMode(BatteryStateMode prgmode)
        {
            if (Mode == BatteryMode.Rechargeable)
                return BatteryStateMode.Percent;
            switch (prgmode)
            {
                case BatteryStateMode.Percent:
                    return BatteryStateMode.Percent;
                case BatteryStateMode.Date:
                    return BatteryStateMode.Date;
                case BatteryStateMode.Auto:
                    if (Empty || (State < 0))
                        return BatteryStateMode.Date;
                    return BatteryStateMode.Percent;
            }
            return BatteryStateMode.Invalid;
        }

        /// <summary>
        /// With AValidateMode the requested mode goes through StateMode first, so Auto becomes
        /// Percent or Date; without it, Auto or Invalid give "". A missing value also gives "":
        /// State below 0, or Date before S104.BaseDateTime. Example: State 42 in Percent mode gives
        /// "42 %". Dates use the current culture's short format.
        /// </summary>
        public readonly string StateLabel(BatteryStateMode AMode, bool AValidateMode = false)
        {
            BatteryStateMode mode = AMode;
            if (AValidateMode)
                mode = StateMode(AMode);
            switch (mode)
            {
                case BatteryStateMode.Percent:
                    if (State >= 0)
                        return State.ToString() + " %";
                    break;
                case BatteryStateMode.Date:
                    if (Date.CompareTo(S104.BaseDateTime) >= 0)
                        return Date.ToShortDateString();
                    break;
            }
            return "";
        }

        /// <summary>
        /// The mode comes from StateMode(options.Mode). In Percent with defaults, State 25 is above
        /// 10 but at most 30, so Yellow, and State 10 is Red. In Date mode with thresholds 6 and
        /// 12, the level turns Yellow six months after Date and Red twelve months after, measured
        /// against the local clock. Missing data gives None.
        /// </summary>
        public readonly BatteryWarningLevel WarningLevel(BatteryWarningOptions options)
        {
            switch (StateMode(options.Mode))
            {
                case BatteryStateMode.Percent:
                    if (State >= 0)
                    {
                        if (State <= options.LevelRedPercent) return BatteryWarningLevel.Red;
                        if (State <= options.LevelYellowPercent) return BatteryWarningLevel.Yellow;
                        return BatteryWarningLevel.Green;
                    }

                    break;
                case BatteryStateMode.Date:
                    if (Date.CompareTo(S104.BaseDateTime) >= 0)
                    {
                        DateTime dateyellow = Date;
                        if (options.LevelYellowMonths > 0)
                            dateyellow = dateyellow.AddMonths(options.LevelYellowMonths);
                        DateTime datered = Date;
                        if (options.LevelRedMonths > 0)
                            datered = datered.AddMonths(options.LevelRedMonths);
                        // Red is tested first, so if LevelRedMonths is smaller than
                        // LevelYellowMonths the yellow stage never shows.
                        if (DateTime.Now.CompareTo(datered) >= 0) return BatteryWarningLevel.Red;
                        if (DateTime.Now.CompareTo(dateyellow) >= 0) return BatteryWarningLevel.Yellow;
                        return BatteryWarningLevel.Green;
                    }

                    break;
            }
            return BatteryWarningLevel.None;
        }
    }

    /*
     * Struct ChannelInfo. Channel markers, meta informations and options.
     */
    public struct ChannelInfo
    {
        /// <summary>
        /// Written into byte 0 of PackedOptions; the setter does not check it.
        /// </summary>
        public const int DataVersion = 1;

        public SensorType SensorType;
        public MeasValType MeasValType;
        public int Number;
        public int Index;
        /// <summary>
        /// Packed and unpacked with the options, but Reset leaves it unchanged.
        /// </summary>
        public int DevIndex;
        public ChannelText Text;
        private bool factive;
        private bool fsettozeroallowed;
        private bool fvisibleforcustomer;
        public MeasRange MeasRange;
        public MeasRange DisplayRange;

        /// <summary>
        /// Name, Unit1, Unit2 and SensorSerialNumber read and write the matching members of Text.
        /// </summary>
        public string Name
        {
            get => Text.Name;
            set => Text.Name = value;
        }

        public string Unit1
        {
            get => Text.Unit1;
            set => Text.Unit1 = value;
        }

        public string Unit2
        {
            get => Text.Unit2;
            set => Text.Unit2 = value;
        }

        public string SensorSerialNumber
        {
            get => Text.SerialNumber;
            set => Text.SerialNumber = value;
        }

        public bool Active
        {
            readonly get => factive;
            set => factive = value;
        }

        public bool SetToZeroAllowed
        {
            readonly get => fsettozeroallowed;
            set => fsettozeroallowed = value;
        }

        public bool IsVisibleForCustomer
        {
            readonly get => fvisibleforcustomer;
            set => fvisibleforcustomer = value;
        }

        /// <summary>
        /// True for every channel while Settings.Bootmode is set; otherwise only for channels
        /// marked visible for customers.
        /// </summary>
        public bool IsVisibleForUser => Settings.Bootmode || IsVisibleForCustomer;

        /// <summary>
        /// ChannelInfo is a struct, so Reset and the setters change only the copy they are called
        /// on; a channel taken from a list or property must be stored back afterwards. Both ranges
        /// become 0..0 with 0 digits.
        /// </summary>
        public void Reset()
        {
            SensorType = SensorType.unknown;
            MeasValType = MeasValType.Analog;
            Number = -1;
            Index = -1;
            Name = "";
            Unit1 = "";
            Unit2 = "";
            SensorSerialNumber = "";
            Active = false;
            IsVisibleForCustomer = true;
            SetToZeroAllowed = false;
            MeasRange = new MeasRange() { Start = 0, End = 0, Digits = 0 };
            DisplayRange = new MeasRange() { Start = 0, End = 0, Digits = 0 };
        }

        /// <summary>
        /// Status sensors show only the name. Others append the unit in brackets when Unit1 is not
        /// empty, so Name "Flow" with Unit1 "l/min" gives "Flow [l/min]".
        /// </summary>
        public string NameAndUnit
        {
            get
            {
                if (SensorType == SensorType.Status)
                    return Name;
                if (Unit1 != "")
                    return Name + " [" + Unit1 + "]";
                return Name;
            }
        }

        /// <summary>
        /// Packs the channel into 64 bytes: byte 0 DataVersion, 1 SensorType, 2 MeasValType, 3
        /// flags (bit 0 Active, bit 1 SetToZeroAllowed, bit 2 IsVisibleForCustomer); Int32 Number,
        /// Index and DevIndex at 4, 8 and 12; MeasRange start and end as doubles at 16 and 24 with
        /// Int32 digits at 32; DisplayRange likewise at 36, 44 and 52. Bytes 56 to 63 are not
        /// written, and getter and setter must keep identical offsets.
        /// </summary>
        public DataStruct PackedOptions
        {
            readonly get
            {
                DataStruct result = new DataStruct(64);
                // SensorType and MeasValType are cast to byte, so each takes exactly one byte.
                result.Data[0] = Core.RangeByte(DataVersion);
                result.Data[1] = (byte) SensorType;
                result.Data[2] = (byte) MeasValType;
                byte flags = 0;
                if (Active)
                    flags |= 0x01;
                if (SetToZeroAllowed)
                    flags |= 0x02;
                if (IsVisibleForCustomer)
                    flags |= 0x04;
                result.Data[3] = flags;
                result.SetInt32(4, Number);
                result.SetInt32(8, Index);
                result.SetInt32(12, DevIndex);
                result.SetDouble(16, MeasRange.Start);
                result.SetDouble(24, MeasRange.End);
                result.SetInt32(32, MeasRange.Digits);
                result.SetDouble(36, DisplayRange.Start);
                result.SetDouble(44, DisplayRange.End);
                result.SetInt32(52, DisplayRange.Digits);
                return result;
            }
            set
            {
                // Blocks shorter than 64 bytes are ignored and leave the channel unchanged. Name,
                // units and serial number are not in the block and keep their values.
                if (value.Size >= 64)
                {
                    SensorType = (SensorType) value.Data[1];
                    MeasValType = (MeasValType) value.Data[2];
                    Active = (value.Data[3] & 0x01) > 0;
                    SetToZeroAllowed = (value.Data[3] & 0x02) > 0;
                    IsVisibleForCustomer = (value.Data[3] & 0x04) > 0;
                    Number = value.GetInt32(4);
                    Index = value.GetInt32(8);
                    DevIndex = value.GetInt32(12);
                    MeasRange.Start = value.GetDouble(16);
                    MeasRange.End = value.GetDouble(24);
                    MeasRange.Digits = value.GetInt32(32);
                    DisplayRange.Start = value.GetDouble(36);
                    DisplayRange.End = value.GetDouble(44);
                    DisplayRange.Digits = value.GetInt32(52);
                }
            }
        }
    }

    /*
     * Class MeasDataInfo. Info summary for measurement data that is already imported into database/SDL implementation.
     */
    public struct MeasDataInfo // Summary for measuring data already stored in SDL; prepared for difference import logic
    {
        public S104 Start; // Measurement start (tick #0)
        public S104 From; // Start of difference time window
        public S104 Until; // End of difference time window
        public long Count; // Number of measuring values

        public void Reset()
        {
            Start = new S104(0);
            From = new S104(0);
            Until = new S104(0);
            Count = 0;
        }

        /// <summary>
        /// True only when at least one value is stored; Count 0, as after Reset, means no data
        /// whatever Start, From and Until hold.
        /// </summary>
        public bool Available => Count > 0;
    }

    /*
     * Struct PropVal. Device property value container.
     */
    public struct PropVal
    {
        private bool favailable;
        private bool fstate;
        /// <summary>
        /// One integer store backs UInt16, Int32, UInt32, Int64 and DateTime, so writing through
        /// one view changes all the others; Float has its own store.
        /// </summary>
        private long intval;
        private double floatval;
        private string ftext;

        /// <summary>
        /// A default PropVal has a null Text; Reset sets it to "", the integer store to -1 and
        /// Float to NaN.
        /// </summary>
        public void Reset()
        {
            Available = false;
            State = false;
            Text = "";
            intval = -1;
            floatval = Double.NaN;
        }

        public bool Available
        {
            readonly get => favailable;
            set => favailable = value;
        }

        /// <summary>
        /// Requires both Available and State.
        /// </summary>
        public bool Enabled => Available && State;

        public bool State
        {
            readonly get => fstate;
            set => fstate = value;
        }

        /// <summary>
        /// Clamps instead of wrapping: -1 reads as 0 and 70000 as 65535.
        /// </summary>
        public ushort UInt16
        {
            get
            {
                if (intval < 0) return 0;
                if (intval > 65535) return 65535;
                return (ushort) intval;
            }
            set { intval = value; }
        }

        /// <summary>
        /// Int32 and UInt32 cast without clamping, so a stored -1 reads as -1 and 4294967295
        /// respectively.
        /// </summary>
        public int Int32
        {
            get => (int) intval;
            set { intval = value; }
        }

        public uint UInt32
        {
            get => (uint) intval;
            set { intval = value; }
        }

        public long Int64
        {
            get => intval;
            set { intval = value; }
        }

        /// <summary>
        /// Writing stores the tick count. Reading builds a DateTime from the store, so it must hold
        /// a non-negative tick count that DateTime accepts.
        /// </summary>
        public DateTime DateTime
        {
            get => new DateTime(intval);
            set { intval = value.Ticks; }
        }

        public double Float
        {
            get => floatval;
            set { floatval = value; }
        }

        public string Text
        {
            readonly get => ftext;
            set => ftext = value;
        }
    }

    /*
     * Class Prop. A device property that can be provided by or passed to supporting device types.
     */
    public class Prop
    {
        public PropID ID;
        public PropState State; // Contains the values of this property

        /// <summary>
        /// Available and Enabled are read from State and not stored here.
        /// </summary>
        public bool Available => State.Available;

        public bool Enabled => State.Enabled;
    }

    /*
     * Class GlobalPosition. Device's time/position combination.
     */
    public class GlobalPosition
    {
        public S104 Time;
        public uint Latitude;
        public uint Longitude;
    }

    /*
     * Class Stamp. Device's event indication.
     */
    public class Stamp
    {
        public S104 Time; // Timestamp of this specific event
        public uint Data; // Event type in low-byte, 24 extra data bits in high bits 

        /// <summary>
        /// For example, Data 0x00ABCD07 gives Kind 7; the upper 24 bits are not used here.
        /// </summary>
        public byte Kind => (byte) (Data & 255);
    }

    /*
     * Class TestPhase. Device's test phase and time.
     */
    public class TestPhase
    {
        private int number;
        private TestPhaseKind kind;
        private S104 time;
        /// <summary>
        /// Cached sort key rebuilt by UpdateID whenever Kind, Time or Data changes; Number is not
        /// part of it.
        /// </summary>
        private long id;

        /// <summary>
        /// Its setter does not call UpdateID because Number is not in the key.
        /// </summary>
        public int Number
        {
            get => number;
            set => number = value;
        }

        public TestPhaseKind Kind
        {
            get => kind;
            set
            {
                kind = value;
                UpdateID();
            }
        }

        public S104 Time
        {
            get => time;
            set
            {
                time = value;
                UpdateID();
            }
        }

        public long ID => id;

        /// <summary>
        /// BitConverter.ToInt64 uses the machine's byte order, so which of the eight bytes become
        /// the most significant part of ID depends on the platform. time.NBytes must supply at
        /// least six bytes.
        /// </summary>
        private void UpdateID()
        {
            byte[] tb = time.NBytes;
            byte[] idb = new byte[8];
            /* Concatenate 0x00 + Kind[1] + TimeBytes[6] to 64 bit identifier value that will be used in ordered lists */
            idb[0] = 0;
            idb[1] = (byte) kind;
            Array.Copy(tb, 0, idb, 2, 6);
            id = BitConverter.ToInt64(idb, 0);
        }

        /// <summary>
        /// A null source gives a reset phase; otherwise all fields are copied through the setters,
        /// which rebuild ID.
        /// </summary>
        public TestPhase(TestPhase source = null)
        {
            if (source == null)
                Reset();
            else
                CopyFrom(source);
        }

        /// <summary>
        /// Starts with Number 0, Kind Off and an S104 built from -1. The Kind and Time setters
        /// already run UpdateID, so the final call repeats it.
        /// </summary>
        public void Reset()
        {
            Number = 0;
            Kind = TestPhaseKind.Off;
            Time = new S104(-1L);
            UpdateID();
        }

        public void CopyFrom(TestPhase source)
        {
            // A null source leaves this phase unchanged.
            if (source != null)
            {
                Number = source.Number;
                Kind = source.Kind;
                Time = source.Time;
                UpdateID();
            }
        }

        /// <summary>
        /// Orders by Time first and by Kind only when the times are equal; value must not be null.
        /// </summary>
        public int Compare(TestPhase value)
        {
            if (Time.Equals(value.Time))
                return Kind.CompareTo(value.Kind);
            else
                return Time.Compare(value.Time);
        }

        /// <summary>
        /// Eight bytes: byte 0 Number, byte 1 Kind, bytes 2 to 7 the six time bytes, the same
        /// layout as the ID bytes except that the ID has 0 in byte 0.
        /// </summary>
        public byte[] Data
        {
            get
            {
                var result = new byte[8];
                result[0] = Core.RangeByte(Number);
                result[1] = (byte) kind;
                Array.Copy(time.NBytes, 0, result, 2, 6);
                return result;
            }
            set
            {
                // The setter needs at least eight bytes and reads Number as an unsigned byte, so 0
                // to 255. It assigns the fields directly and then rebuilds ID once.
                number = value[0];
                kind = (TestPhaseKind) value[1];
                var tb = new byte[6];
                Array.Copy(value, 2, tb, 0, 6);
                time.NBytes = tb;
                UpdateID();
            }
        }
    }

    /*
     * Class DeviceChannelCalibration. Calibration data for one specific channel.
     */
    public class DeviceChannelCalibration : DeviceStruct
    {
        /// <summary>
        /// 32 bytes holding eight UInt16 pairs, actual at index*4 and target at index*4+2; for
        /// example index 3 uses offsets 12 and 14.
        /// </summary>
        public DeviceChannelCalibration() : base(32)
        {
        }

        /// <summary>
        /// Any exception from GetUInt16 is swallowed and 0 returned, which reads the same as an
        /// empty pair.
        /// </summary>
        public ushort GetActual(int index)
        {
            try
            {
                return GetUInt16(index * 4);
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Exceptions are swallowed, so a failed write goes unnoticed.
        /// </summary>
        public void SetActual(int index, ushort value)
        {
            try
            {
                SetUInt16(index * 4, value);
            }
            catch
            {
            }
        }

        public ushort GetTarget(int index)
        {
            try
            {
                return GetUInt16(index * 4 + 2);
            }
            catch
            {
            }

            return 0;
        }

        public void SetTarget(int index, ushort value)
        {
            try
            {
                SetUInt16(index * 4 + 2, value);
            }
            catch
            {
            }
        }

        /// <summary>
        /// A block with all sixteen values zero counts as uncalibrated and is left alone. Otherwise
        /// every pair with both values zero, pair 0 included, becomes (res, res). Example: pairs 0
        /// to 2 set, 3 to 7 zero, res 4096 gives pairs 3 to 7 of (4096, 4096), which AduToValue
        /// maps to Start + Width.
        /// </summary>
        public void Validate(ushort res)
        {
            bool isnull = true;
            for (int i = 0; i < 8; i++)
            {
                isnull &= GetActual(i) == 0;
                isnull &= GetTarget(i) == 0;
            }

            if (!isnull)
            {
                for (int i = 7; i >= 0; i--)
                {
                    ushort act = GetActual(i);
                    ushort atg = GetTarget(i);
                    if (act == 0 && atg == 0)
                    {
                        SetActual(i, res);
                        SetTarget(i, res);
                    }
                }
            }
        }
    }

    /*
     * Class DeviceCalibration. Calibration data of all supported channels.
     */
    public class DeviceCalibration : DeviceStruct
    {
        /// <summary>
        /// 256 bytes for eight sources of 32 bytes each, with sixteen UInt16 ADU values per source
        /// at source*32 + index*2.
        /// </summary>
        public DeviceCalibration() : base(256)
        {
        }

        /// <summary>
        /// Failed reads return 0 instead of throwing. The index is not range-checked, so source 1
        /// with index 16 reaches the same bytes as source 2 with index 0.
        /// </summary>
        public ushort GetAdu(int source, int index)
        {
            try
            {
                return GetUInt16(source * 32 + index * 2);
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Write failures are swallowed.
        /// </summary>
        public void SetAdu(int source, int index, ushort value)
        {
            try
            {
                SetUInt16(source * 32 + index * 2, value);
            }
            catch
            {
            }
        }

        public DeviceChannelCalibration GetChannelCalibration(int source)
        {
            var result = new DeviceChannelCalibration();
            // Each source has its own 32-byte block, so 8 sources fill the 256 bytes. Sources
            // outside 0..7 leave the result all zero.
            if ((source >= 0) && (source < 8))
                Array.Copy(Data, source * 32, result.Data, 0, 32);
            return result;
        }

        /// <summary>
        /// Sources outside 0..7 are ignored, and lin must hold at least 32 bytes.
        /// </summary>
        public void SetChannelCalibration(int source, DeviceChannelCalibration lin)
        {
            if ((source >= 0) && (source < 8))
                Array.Copy(lin.Data, 0, Data, source * 32, 32);
        }
    }

    /*
     * Class CalibrationPoint. Single calibration point, presented in adc- and measuring values.
     */
    public class CalibrationPoint
    {
        /// <summary>
        /// NaN in both values marks an unused point.
        /// </summary>
        public double Actual = Double.NaN; // Actual measured value
        public double Target = Double.NaN; // Target value

        public void Reset()
        {
            Actual = Double.NaN;
            Target = Double.NaN;
        }

        /// <summary>
        /// Linear map adu / res * Width + Start. Example: adu 2048, res 4096, Start 0, Width 100
        /// gives 50. With res 0 the double division yields infinity or NaN instead of throwing.
        /// </summary>
        public static double AduToValue(ushort adu, MeasRange measrange, uint res)
        {
            try
            {
                return (double) adu / (double) res * measrange.Width + measrange.Start;
            }
            catch
            {
            }

            return Double.NaN;
        }

        public void SetActual(ushort adu, MeasRange measrange, uint res)
        {
            Actual = AduToValue(adu, measrange, res);
        }

        public void SetTarget(ushort adu, MeasRange measrange, uint res)
        {
            Target = AduToValue(adu, measrange, res);
        }

        /// <summary>
        /// Two zeros are read as an unused point and leave both values NaN; any other pair is
        /// converted, even when one side is zero.
        /// </summary>
        public void Set(ushort aduActual, ushort aduTarget, MeasRange measrange, uint res)
        {
            if ((aduActual == 0) && (aduTarget == 0))
            {
                Actual = Double.NaN;
                Target = Double.NaN;
            }
            else
            {
                SetActual(aduActual, measrange, res);
                SetTarget(aduTarget, measrange, res);
            }
        }

        /// <summary>
        /// Inverse of AduToValue, rounded to the nearest ADU: value 50 with Start 0, Width 100, res
        /// 4096 gives 2048. Math.Round rounds halves to even, so 2.5 becomes 2. Values rejected by
        /// Core.IsValid give 0, which marks an unused point in device data. Nothing clamps to
        /// 0..65535 before the cast.
        /// </summary>
        public static ushort ValueAsAdu16(double value, MeasRange measrange, uint res)
        {
            if (Core.IsValid(value))
                try
                {
                    return (ushort) Math.Round((value - measrange.Start) / measrange.Width * res);
                }
                catch
                {
                }

            return 0;
        }

        public ushort ActualAsAdu16(MeasRange measrange, uint res)
        {
            return ValueAsAdu16(Actual, measrange, res);
        }

        public ushort TargetAsAdu16(MeasRange measrange, uint res)
        {
            return ValueAsAdu16(Target, measrange, res);
        }
    }

    /*
     * Class ChannelCalibration. Set of one up to eight measurement based calibration points.
     */
    public class ChannelCalibration
    {
        /// <summary>
        /// Points in the same order as the pairs in device data; only the first eight are
        /// transferred.
        /// </summary>
        public List<CalibrationPoint> Items;

        /// <summary>
        /// Starts with count empty points, eight by default; zero or a negative count gives an
        /// empty list.
        /// </summary>
        public ChannelCalibration(int count = 8)
        {
            Items = new List<CalibrationPoint>();
            for (int i = 0; i < count; i++)
                Items.Add(new CalibrationPoint());
        }

        /// <summary>
        /// Set turns a (0, 0) pair into an empty point, which would lose a real origin pair at
        /// index 0. So when point 1 holds data, point 0 is rebuilt from ADU 0, giving Start for
        /// both actual and target.
        /// </summary>
        private void Validate(MeasRange measrange, uint res)
        {
            if (Items.Count >= 2)
            {
                if ((!Core.IsValid(Items[0].Actual)) && (!Core.IsValid(Items[0].Target)))
                {
                    if (Core.IsValid(Items[1].Actual) || Core.IsValid(Items[1].Target))
                    {
                        Items[0].SetActual(0, measrange, res);
                        Items[0].SetTarget(0, measrange, res);
                    }
                }
            }
        }

        /// <summary>
        /// Loads points from one source of a full DeviceCalibration. All points are cleared first,
        /// so a negative sourceindex or any failure leaves them empty. Exceptions, such as from a
        /// null lin, are swallowed, and points after the eighth stay empty.
        /// </summary>
        public void SetLinearisation(int sourceindex, MeasRange measrange, uint res, DeviceCalibration lin)
        {
            for (int i = 0; i < Items.Count; i++)
                Items[i].Reset();
            try
            {
                if (sourceindex >= 0)
                {
                    for (int i = 0; i < Math.Min(8, Items.Count); i++)
                    {
                        // Point i of a source reads ADU indices 2i (actual) and 2i+1 (target), at
                        // byte offset source*32 + index*2. For example, source 2 with i = 3 reads
                        // offsets 76 and 78. That is the same pair that GetActual(3) and
                        // GetTarget(3) read from a 32-byte block copied from offset 64.
                        ushort aa = lin.GetAdu(sourceindex, 2 * i);
                        ushort at = lin.GetAdu(sourceindex, 2 * i + 1);
                        Items[i].Set(aa, at, measrange, res);
                    }

                    Validate(measrange, res);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes up to eight points into lin, with empty points becoming zero pairs. lin.Validate
        /// then turns those pairs into (res, res) unless every pair is zero. With fewer than eight
        /// items, the remaining pairs in lin keep their earlier contents.
        /// </summary>
        public void FillLinearisation(MeasRange measrange, uint res, DeviceChannelCalibration lin)
        {
            ushort v;
            for (int i = 0; i < Math.Min(8, Items.Count); i++)
            {
                CalibrationPoint citem = Items[i];
                v = citem.ActualAsAdu16(measrange, res);
                lin.SetActual(i, v);
                v = citem.TargetAsAdu16(measrange, res);
                lin.SetTarget(i, v);
            }

            lin.Validate((ushort) res);
        }

        /// <summary>
        /// Like the source-based overload but reads a single channel block. No exceptions are
        /// caught here, so a null lin throws.
        /// </summary>
        public void SetLinearisation(MeasRange measrange, uint res, DeviceChannelCalibration lin)
        {
            for (int i = 0; i < Items.Count; i++)
                Items[i].Reset();
            for (int i = 0; i < Math.Min(8, Items.Count); i++)
            {
                ushort aa = lin.GetActual(i);
                ushort at = lin.GetTarget(i);
                Items[i].Set(aa, at, measrange, res);
            }

            Validate(measrange, res);
        }

        public int Count
        {
            get => Items.Count;
            // A smaller value drops points from the end and a larger one appends empty points; a
            // negative value makes RemoveRange throw.
            set
            {
                if (value < Items.Count)
                    Items.RemoveRange(value, Items.Count - value);
                else if (value > Items.Count)
                {
                    while (Items.Count < value)
                        Items.Add(new CalibrationPoint());
                }
            }
        }
    }

    /*
     * KFG File sizes based on version or device types
     */

    public static class KfgFileBlockSize
    {
        /// <summary>
        /// Simple and NORDELIX2 share the value 1024.
        /// </summary>
        public const ushort Simple = 1024;
        public const ushort NORDELIX2 = 1024;
        public const ushort N6IM = 3584;
        public const ushort N7 = 5120;
        public const ushort N7X = 5632;
        public const ushort NORDELIX3 = 8192;

        /// <summary>
        /// Unknown versions fall back to the NORDELIX2 size. Simple is never returned here.
        /// </summary>
        public static ushort Size(KfgFileVersion version)
        {
            switch (version)
            {
                case KfgFileVersion.N6IM:
                    return N6IM;
                case KfgFileVersion.N7:
                    return N7;
                case KfgFileVersion.N7X:
                    return N7X;
                case KfgFileVersion.NORDELIX2:
                    return NORDELIX2;
                case KfgFileVersion.NORDELIX3:
                    return NORDELIX3;
                default:
                    return NORDELIX2;
            }
        }
    }
}

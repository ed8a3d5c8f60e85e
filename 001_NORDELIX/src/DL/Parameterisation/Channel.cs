/*
 * Parameter data holders for loggers. BatteryInfo and Info carry per-item flags: Reset and the
 * Info constructor put them back to their defaults, and Info.Name maps a block ID to localized
 * text. Channel is a base class whose virtual members give inert defaults (inactive, visible,
 * unknown sensor type, setters that store nothing) for device-specific subclasses to override,
 * plus range text formatting and an ADU-to-value scale. Channels wraps a list of them, and
 * ChannelCalibrationEditData gives index-checked access to calibration values.
 */
using System;

namespace NORDELIX.DL.Parameterisation
{
    public struct BatteryInfo
    {
        public bool Available;
        public bool Changeable;
        public bool Changed;

        public DateTime Date;
        public bool DateIsEditable;

        public int Capacity;
        public bool CapacityIsEditable;

        public int State;
        public bool StateIsEditable;

        public int Charge;
        public int Limit;

        /// <summary>
        /// Clears every flag and value, and sets the date to Sys.Core.NullTime rather than a
        /// default DateTime.
        /// </summary>
        public void Reset()
        {
            Available = false; Changeable = false; Changed = false;

            Date = Sys.Core.NullTime; DateIsEditable = false;
            Capacity = 0; CapacityIsEditable = false;
            State = 0; StateIsEditable = false;

            Charge = 0; Limit = 0;
        }
    }

    public struct Info
    {
        public ID ID;

        public bool Available;
        public bool Changed;

        public int Size;

        public bool Success;
        public bool ForceBootConfirmation;

        /// <summary>
        /// Only the ID comes from the argument; all flags start false and Size starts at 0.
        /// </summary>
        public Info(ID AID)
        {
            ID = AID;

            Available = false; Changed = false;
            Size = 0;

            Success = false; ForceBootConfirmation = false;
        }

        public readonly string Name
        {
            get
            {
                // Any ID without its own case gives the localized unknown text.
                switch (ID)
                {
                    case ID.Configuration: return Localization.Text(IDS.Konfiguration);
                    case ID.Extension: return Localization.Text(IDS.Erweiterung);
                    case ID.Linearisation: return Localization.Text(IDS.Linearisation);
                    case ID.Events: return Localization.Text(IDS.Ereignisse);
                    case ID.Header: return Localization.Text(IDS.Header);
                    case ID.SCR: return Localization.Text(IDS.SystemParameters);
                    case ID.Variables: return Localization.Text(IDS.Variables);
                    case ID.SysCfg: return Localization.Text(IDS.Systemkonfiguration);
                    case ID.HeadLines: return Localization.Text(IDS.Kopfdaten);
                    default: return Localization.Text(IDS.unbekannt);
                }
            }
        }
    }

    public class Channel
    {
        public int Index;
        public int Number;
        public DeviceClass DevClass;
        public ChannelText Text;
        public MeasRange MeasRange;
        public MeasRange DisplayRange;
        public int IOA;

        public Channel(DeviceClass devclass)
        {
            // Startindex is virtual, so if a subclass overrides it, the override runs here before
            // the subclass constructor body does.
            Number = 0; Index = -1; DevClass = devclass;
            Text.Name = ""; Text.Unit1 = ""; Text.Unit2 = "";
            Startindex = -1;
        }

        public void CopyFrom(Channel source)
        {
            // A null source is ignored. Only the class, index, number and texts are copied; the
            // ranges, IOA and virtual properties keep their values.
            if (source != null)
            {
                DevClass = source.DevClass;
                Index = source.Index;
                Number = source.Number;

                Text = source.Text;
            }
        }

        public virtual void Init()
        {
        }

        public virtual void Update()
        {
        }

        public virtual DeviceStruct DeviceData
        {
            // Each get returns a new 64-byte struct and set discards its value, so a base channel
            // holds no device data.
            get { return new DeviceStruct(64); }
            set { }
        }

        public virtual SensorType SensorType
        {
            get { return DL.SensorType.unknown; }
            set { }
        }

        public virtual char Sensorchar
        {
            // The char combines SensorType and Active, and its setter writes both. Those setters
            // store nothing in this base class, so setting the char only has an effect where a
            // subclass overrides them.
            get { return Core.Sensorchar(SensorType, Active); }
            set
            {
                SensorType = Core.SensorTypePerChar(value, DevClass);
                Active = Core.SensorIsActive(value);
            }
        }

        public virtual bool Active
        {
            get { return false; }
            set { }
        }

        public virtual bool Visible
        {
            get { return true; }
            set { }
        }

        public virtual bool Protected
        {
            get { return false; }
            set { }
        }

        public virtual bool Digital
        {
            get { return false; }
        }

        public virtual bool IsVisibleForUser
        {
            get { return true; }
        }

        public virtual string NameAndUnit()
        {
            // Example: name "Temp" with unit "mV" gives "Temp [mV]", while an empty or null unit
            // gives the name alone.
            return !string.IsNullOrEmpty(Text.Unit1) ? Text.Name + " [" + Text.Unit1 + "]" : Text.Name;
        }

        public virtual string Unit()
        {
            return Text.Unit1;
        }

        public virtual int Startindex { get; set; }
        public virtual int ByteLength
        {
            get { return 0; }
        }

        public virtual int BitResolution { get; set; }
        public virtual uint AduResolution { get; set; }

        public string ValueAsText(double val, int digits, string unit)
        {
            var t = Sys.Text.FloatToStr(val, digits);
            // The unit is added only to non-empty text, and only when unit is not null or blank,
            // so passing null leaves the number without a unit.
            if (!string.IsNullOrEmpty(t) && !string.IsNullOrWhiteSpace(unit)) t += " " + unit;
            return t;
        }

        public virtual string ValueRangeStartAsText(bool withUnit)
        {
            // Status channels show labels instead of numbers: Unit1 names the start (defaulting to
            // "0") and Unit2 names the end (defaulting to "1"). Other sensor types format
            // DisplayRange with its own digits and add Unit1 only when withUnit is true.
            if (SensorType == SensorType.Status)
            {
                return !string.IsNullOrWhiteSpace(Text.Unit1) ? Text.Unit1 : "0";
            }
            else
            {
                return ValueAsText(DisplayRange.Start, DisplayRange.Digits, withUnit ? Text.Unit1 : null);
            }
        }
        public virtual string ValueRangeEndAsText(bool withUnit)
        {
            if (SensorType == SensorType.Status)
            {
                return !string.IsNullOrWhiteSpace(Text.Unit2) ? Text.Unit2 : "1";
            }
            else
            {
                return ValueAsText(DisplayRange.End, DisplayRange.Digits, withUnit ? Text.Unit1 : null);
            }
        }

        public virtual string MeasRangeStartAsText(bool withUnit)
        {
            // Works the same way as the display range texts, but uses MeasRange.
            if (SensorType == SensorType.Status)
            {
                return !string.IsNullOrWhiteSpace(Text.Unit1) ? Text.Unit1 : "0";
            }
            else
            {
                return ValueAsText(MeasRange.Start, MeasRange.Digits, withUnit ? Text.Unit1 : null);
            }
        }

        public virtual string MeasRangeEndAsText(bool withUnit)
        {
            if (SensorType == SensorType.Status)
            {
                return !string.IsNullOrWhiteSpace(Text.Unit2) ? Text.Unit2 : "1";
            }
            else
            {
                return ValueAsText(MeasRange.End, MeasRange.Digits, withUnit ? Text.Unit1 : null);
            }
        }

        public virtual string LowerLimitAsText(bool withUnit)
        {
            return "";
        }

        public virtual string UpperLimitAsText(bool withUnit)
        {
            return "";
        }

        public double AduToValue(uint adu, uint res, double mba, double mbe, double def)
        {
            try
            {
                double divisor = (mbe - mba);
                // Scales linearly from 0..res onto mba..mbe: adu 512, res 1024, mba 0 and mbe 100
                // give 0.5 × 100 + 0 = 50.
                double result = (adu / (double)res) * divisor + mba;
                return result;
            }
            catch { }
            return def;
        }

        #region Kanalkalibrieren

        /// <summary>
        /// Calibration is off in the base class: nothing is adjustable, no calibration is
        /// available, and the index is -1.
        /// </summary>
        public virtual bool Adjustable { get => false; set { } }
        public virtual bool SetToZeroAllowed { get => false; set { } }
        public virtual bool CalibrationAvailable { get => false; }

        public virtual bool CalibrationEnabled { get => false; set { } }
        public virtual int CalibrationIndex { get => -1; }

        #endregion
    }

    public class Channels
    {
        public System.Collections.Generic.List<Channel> Items;

        public Channels()
        {
            Items = new System.Collections.Generic.List<Channel>();
        }
    }

    public class ChannelCalibrationEditData
    {
        public int Index;

        public string Name;
        public string Unit;
        public int Digits;

        public ChannelCalibration Values;

        public ChannelCalibrationEditData()
        {
            Index = -1; Name = ""; Unit = ""; Digits = -1; Values = new ChannelCalibration(8);
        }

        public int Count
        {
            get
            {
                if (Values != null)
                {
                    return Values.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// When Values is missing or the index is out of range, the getters return NaN and the
        /// setters do nothing.
        /// </summary>
        private bool IsValidIndex(int index)
        {
            return Values != null && index >= 0 && index < Values.Count;
        }

        public double GetActual(int index)
        {
            if (IsValidIndex(index)) { return Values.Items[index].Actual; } else return double.NaN;
        }

        public void SetActual(int index, double value)
        {
            if (IsValidIndex(index)) { (Values.Items[index]).Actual = value; }
        }

        public double GetTarget(int index)
        {
            if (IsValidIndex(index)) { return Values.Items[index].Target; } else return double.NaN;
        }

        public void SetTarget(int index, double value)
        {
            if (IsValidIndex(index)) { Values.Items[index].Target = value; }
        }
    }
}

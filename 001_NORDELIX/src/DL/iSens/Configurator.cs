/*
 * Editable copy of an iSens configuration. The constructor clones the device's DeviceData into
 * Module, and the properties read and write the Configuration and SCR blocks of that copy;
 * Datalogger.ApplyParameterisation copies those blocks back to the device. Prepare unpacks the
 * serial number and unit from configuration bytes 48 to 63 into strings and snapshots the range
 * and impulse values. Update writes these back, so callers edit between Prepare and Update.
 * SCR.HwMain selects the sensor kind, with the value 3 marking digital Status or Flow inputs.
 */
using System.Collections.Generic;
using NORDELIX.DL.Device;
using NORDELIX.DL.Parameterisation;
using NORDELIX.Sys;

namespace NORDELIX.DL.iSens
{
    public class Configurator : DL.Configurator
    {
        /// <summary>
        /// HwMain value for digital inputs; Digital and Analog are decided only by comparing
        /// against it.
        /// </summary>
        private const byte DIGITALUNITS = 3;

        public DeviceData Module;
        public DeviceSystemControl SCR { get { return Module.SCR; } }
        public DeviceConfiguration Configuration { get { return Module.Configuration; } }

        public string SerialNumber;
        public string Unit;
        public MeasRange MeasRange;
        public MeasRange DisplayRange;
        public double ImpulseNumerator;
        public double ImpulseDenominator;
        public double FlowLimit;

        public Configurator(Datalogger device) : base(device)
        {
            DevClass = device.DevClass;
            Module = new DeviceData();
            // Works on a copy, so edits reach the device only when the blocks are copied back.
            Module.CopyFrom(device.Module);
        }

        /// <summary>
        /// Only Main and SCR are compared here, against the device's own blocks; other IDs go to
        /// the base.
        /// </summary>
        public override Info Compare(Parameterisation.ID id, DL.Device.Datalogger device)
        {
            var d = (Datalogger)device;
            switch (id)
            {
                case ID.Main: return Compare(id, Configuration, d.Configuration);
                case ID.SCR: return Compare(id, SCR, d.SCR);
            }
            return base.Compare(id, device);
        }

        public override void Prepare()
        {
            var word = 0;
            SerialNumber = "";
            Unit = "";

            // Bytes 48 to 63 hold two zero-separated strings, the serial number first and then the
            // unit. Byte 0xCB in the unit becomes '°', and text after a second zero is ignored.
            // Example: 'A','1',0,'b','a','r',0 gives SerialNumber "A1" and Unit "bar".
            for (int i = 48; i < 64; i++)
            {
                if (Configuration.Data[i] == 0) word++;  //switch auf neues string
                else switch(word)
                {
                    case 0:
                        SerialNumber += ((char)Configuration.Data[i]).ToString();
                        break;
                    case 1:
                        if (Configuration.Data[i] == 0xcb)
                            Unit += "°";
                        else
                            Unit += ((char)Configuration.Data[i]).ToString();
                        break;
                }                
            }
            MeasRange = Configuration.MeasRange;
            DisplayRange = Configuration.DisplayRange;
            ImpulseNumerator = Configuration.ImpulseNumerator;
            ImpulseDenominator = Configuration.ImpulseDenominator;
            FlowLimit = Configuration.FlowLimit;
        }

        public override bool Update()
        {
            // Writes the serial number, a zero, the unit and a zero from byte 48 on, mapping '°'
            // back to 0xCB and keeping only the low byte of other characters. Characters past byte
            // 63 are dropped. Bytes after the last terminator keep their old content.
            var ptr = 48;

            if (!string.IsNullOrEmpty(SerialNumber))
            {
                for (int i = 0; i < SerialNumber.Length; ++i)
                {
                    if (ptr < 64) Configuration.Data[ptr] = (byte)SerialNumber[i];
                    ++ptr;
                }
            }
            if (ptr < 64) Configuration.Data[ptr] = 0;
            ++ptr;
            if (!string.IsNullOrEmpty(Unit))
            {
                for (int i = 0; i < Unit.Length; ++i)
                {
                    if (ptr < 64) Configuration.Data[ptr] = (Unit[i] == '°') ? (byte)0xcb : (byte)Unit[i];
                    ++ptr;
                }
            }
            if (ptr < 64) Configuration.Data[ptr] = 0;

            // Digital sensors store only the impulse and flow values. Analog ones store both
            // ranges, after the current Digits has been applied to them.
            if (Digital)
            {
                Configuration.ImpulseNumerator = ImpulseNumerator;
                Configuration.ImpulseDenominator = ImpulseDenominator;
                Configuration.FlowLimit = FlowLimit;
            }
            else
            {
                MeasRange.Digits = Digits;
                Configuration.MeasRange = MeasRange;
                DisplayRange.Digits = Digits;
                Configuration.DisplayRange = DisplayRange;
            }
            return true;
        }

        public int DeviceAddress
        {
            get { return Configuration.Address; }
            set { Configuration.Address = Core.RangeByte(value); }
        }

        public int Baudrate
        {
            get { return Configuration.Baud; }
            set { Configuration.Baud = value; }
        }

        /// <summary>
        /// The getter derives the type from Configuration and HwMain. The setter maps Pressure to 1
        /// and Temperature to 4. Status and Flow both map to 3 and are told apart by IsImpulse.
        /// Anything else, RS485 included, maps to 2.
        /// </summary>
        public SensorType SensorType
        {
            get { return Configuration.SensorType(SCR.HwMain); }
            set
            {
                switch (value)
                {
                    case SensorType.Pressure:
                        SCR.HwMain = 1;
                        break;
                    case SensorType.Temperature:
                        SCR.HwMain = 4;
                        break;
                    case SensorType.Status:
                        SCR.HwMain = DIGITALUNITS;
                        Configuration.IsImpulse = false;
                        break;
                    case SensorType.Flow:
                        SCR.HwMain = DIGITALUNITS;
                        Configuration.IsImpulse = true;
                        break;
                    default:
                        SCR.HwMain = 2;
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the configuration and both local range copies, so they agree with what Update
        /// later stores.
        /// </summary>
        public int Digits
        {
            get { return Configuration.Digits; }
            set
            {
                Configuration.Digits = value;
                MeasRange.Digits = value;
                DisplayRange.Digits = value;
            }
        }

        public bool Analog
        {
            get { return SCR.HwMain!= DIGITALUNITS; }
        }

        public int SensDelay
        {
            get { return Configuration.SensDelay; }
            set { Configuration.SensDelay = value; }
        }

        public int Samples
        {
            get { return Configuration.SampleCount; }
            set { Configuration.SampleCount = value; }
        }

        public bool NonLinear
        {
            get { return Configuration.NonLinear; }
            set { Configuration.NonLinear = value; }
        }

        public bool Digital
        {
            get { return SCR.HwMain == DIGITALUNITS; }
        }

        public int TimeBase
        {
            get { return Configuration.TimeBase; }
            set { Configuration.TimeBase = value; }
        }

        /// <summary>
        /// InputSignal: 0 = Puls, 1 = Namur
        /// </summary>
        public int InputSignal
        {
            get { return Configuration.Namur ? 1 : 0; }
            set { Configuration.Namur = value == 1; }
        }

        public int IntervalIndex
        {
            get { return Configuration.DigRate; }
            set { Configuration.DigRate = value; }
        }

        /// <summary>
        /// Uses the same SensDelay storage as SensDelay, so the two properties always hold one
        /// value.
        /// </summary>
        public int DebounceTime
        {
            get { return Configuration.SensDelay; }
            set { Configuration.SensDelay = value; }
        }

        /// <summary>
        /// Reads seven actual/target pairs of 16-bit values: actual values at offsets 20, 24 up to
        /// 44 and target values at 22, 26 up to 46. Each pair is converted against MeasRange with a
        /// full scale of 0xFFFF. An exception stops reading and returns the items already filled.
        /// </summary>
        public ChannelCalibration GetCalibration()
        {
            var res = new ChannelCalibration(7);
            try
            {
                for (int i = 0; i < 7; ++i)
                {
                    ushort bval = Configuration.GetUInt16(20 + 4 * i);
                    ushort pval = Configuration.GetUInt16(22 + 4 * i);
                    res.Items[i].Set(bval, pval, MeasRange, 0x0000FFFF);
                }
            }
            catch
            {
            }

            return res;
        }

        /// <summary>
        /// Writes at most seven pairs to the same offsets; slots beyond lin.Count keep their stored
        /// values. clear stays true only if every written value is zero.
        /// </summary>
        public void SetCalibration(ChannelCalibration lin)
        {
            try
            {
                bool clear = true;
                for (int i = 0; i < System.Math.Min(7, lin.Count); ++i)
                {
                    var c = lin.Items[i];
                    ushort bval = c.ActualAsAdu16(MeasRange, 0xFFFF);
                    Configuration.SetUInt16(20 + 4 * i, bval);
                    clear &= bval == 0;
                    ushort pval = c.TargetAsAdu16(MeasRange, 0xFFFF);
                    Configuration.SetUInt16(22 + 4 * i, pval);
                    clear &= pval == 0;
                }
                // If any point is non-zero, the 0/0 slots after the last used pair are marked as
                // unused with 0xFFFF/0xFFFF. An all-zero table is left as zeros.
                if (!clear)
                {
                    for (int i = 6; i >= 0; --i)
                    {
                        ushort bval = Configuration.GetUInt16(20 + 4 * i);
                        ushort pval = Configuration.GetUInt16(22 + 4 * i);
                        if ((bval == 0) && (pval == 0))
                        {
                            Configuration.SetUInt16(20 + 4 * i, 0x0000FFFF);
                            Configuration.SetUInt16(22 + 4 * i, 0x0000FFFF);
                        }
                        else
                            break;
                    }
                }
            }
            catch
            {
            }
        }

        public static List<SensorType> SupportedSensorTypes = new List<SensorType> { SensorType.Pressure, SensorType.Temperature, SensorType.Status, SensorType.Flow, SensorType.RS485 };
        /// <summary>
        /// Baud rates offered, in bits per second.
        /// </summary>
        public static List<int> SupportedBauds = new List<int> { 9600, 19200, 38400, 57600, 115200, 230400, 460800, 921600 };
    }
}

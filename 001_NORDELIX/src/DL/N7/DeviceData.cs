/*
 * Collects the seven memory blocks of an N7 device and moves them between one flat template buffer
 * and the typed block objects. ApplyTemplate and FillTemplate use the same fixed offsets, so a
 * template written by one is read back unchanged by the other. BuildInfo converts a channel's raw
 * ADU values to measured values and back; Fill must run first, because type, resolution, range,
 * factors and limits all come from the DeviceChannel. ExtendedVariables keeps three flag bits in
 * its first byte.
 */
using System;

namespace NORDELIX.DL.N7
{
    /// <summary>
    /// Alle Daten des Gerätes N7
    /// </summary>
    public class DeviceData: NORDELIX.DL.Device.DeviceData
    {
        /// <summary>
        /// Device identification
        /// </summary>
        public DeviceHeader Header;

        /// <summary>
        /// Systemcontrol
        /// </summary>
        public DeviceSystemControl SCR;

        /// <summary>
        /// Variables
        /// </summary>
        public DeviceVariables Variables;

        /// <summary>
        /// Configuration
        /// </summary>
        public DeviceConfiguration Configuration;

        /// <summary>
        /// Extension
        /// </summary>
        public DeviceExtension Extension;

        /// <summary>
        /// Linearisation
        /// </summary>
        public DeviceCalibration Linearisation;

        /// <summary>
        /// Events
        /// </summary>
        public DeviceEvents Events;


        /// <summary>
        /// Konstruktor
        /// </summary>
        public DeviceData()
            : base()
        {
            // All seven blocks are created here, so CopyFrom, ApplyTemplate and FillTemplate can
            // use them without null checks.
            Header = new DeviceHeader();
            SCR = new DeviceSystemControl();
            Variables = new DeviceVariables();
            Configuration = new DeviceConfiguration();
            Extension = new DeviceExtension();
            Linearisation = new DeviceCalibration();
            Events = new DeviceEvents();
        }


        /// <summary>
        /// Kopieren
        /// </summary>
        /// <param name="source"></param>
        public void CopyFrom(DeviceData source)
        {
            // A null source leaves every block as it was. Otherwise each block copies from its
            // counterpart, with true passed to each CopyFrom.
            if (source != null)
            {
                Header.CopyFrom(source.Header, true);
                SCR.CopyFrom(source.SCR, true);
                Variables.CopyFrom(source.Variables, true);
                Configuration.CopyFrom(source.Configuration, true);
                Extension.CopyFrom(source.Extension, true);
                Linearisation.CopyFrom(source.Linearisation, true);
                Events.CopyFrom(source.Events, true);
            }
        }

        /// <summary>
        /// Aus Speichertemplate übernehmen
        /// </summary>
        /// <returns></returns>
        public override void ApplyTemplate(DL.Device.DeviceDataTemplate data)
        {
            // Template offsets are: header at 0, SCR at 64, variables at 128 and configuration at
            // 256. Any block longer than the gap to the next offset would overlap its neighbour.
            int pos = 0;
            // Header
            Array.Copy(data.Data, pos, Header.Data, 0, Header.Size);
            // SCR
            pos = 64;
            Array.Copy(data.Data, pos, SCR.Data, 0, SCR.Size);
            // Variablen
            pos = 128;
            Array.Copy(data.Data, pos, Variables.Data, 0, Variables.Size);
            // Konfiguration
            pos = 256;
            Array.Copy(data.Data, pos, Configuration.Data, 0, Configuration.Size);
            // Extension
            pos = 256 * 17;
            // The extension follows the 4096-byte configuration: 256 + 4096 = 4352 = 256 * 17.
            Array.Copy(data.Data, pos, Extension.Data, 0, Extension.Size);
            // Linearisation
            pos = 256 * 23;
            // The 1536 extension bytes end at 4352 + 1536 = 5888 = 256 * 23.
            Array.Copy(data.Data, pos, Linearisation.Data, 0, Linearisation.Size);
            // Events
            pos = 256 * 24;
            // Events start at 6144. With the 512-byte events block, the template must hold at
            // least 6656 bytes or Array.Copy throws.
            Array.Copy(data.Data, pos, Events.Data, 0, Events.Size);
        }


        /// <summary>
        /// Für Speichertemplate aufbereiten
        /// </summary>
        /// <returns></returns>
        public override DL.Device.DeviceDataTemplate FillTemplate(DL.Device.DeviceDataTemplate data)
        {
            // A null template is replaced by a new one. A template passed in is filled in place
            // and returned, and any bytes between the blocks keep their values.
            if (data == null) data = new DL.Device.DeviceDataTemplate();
            data.DevClass = DeviceClass.N7;
            data.Version = 1;
            int pos = 0;
            // Header
            Array.Copy(Header.Data, 0, data.Data, pos, Header.Size);
            // SCR
            pos = 64;
            Array.Copy(SCR.Data, 0, data.Data, pos, SCR.Size);
            // Variablen
            pos = 128;
            Array.Copy(Variables.Data, 0, data.Data, pos, Variables.Size);
            // Konfiguration
            pos = 256;
            Array.Copy(Configuration.Data, 0, data.Data, pos, Configuration.Size);
            // Extension
            pos = 256 * 17;
            Array.Copy(Extension.Data, 0, data.Data, pos, Extension.Size);
            // Linearisation
            pos = 256 * 23;
            Array.Copy(Linearisation.Data, 0, data.Data, pos, Linearisation.Size);
            // Events
            pos = 256 * 24;
            Array.Copy(Events.Data, 0, data.Data, pos, Events.Size);
            return data;
        }

    }




    /// <summary>
    /// Aufbauinformation zum Aufbau einer MeasData-Struktur
    /// </summary>
    class BuildInfo : NORDELIX.DL.MeasData.BuildInfo
    {
        /// <summary>
        /// Buildinfo aus Kanalkonfiguration füllen
        /// </summary>
        /// <param name="ch"></param>
        public void Fill(DeviceChannel ch)
        {
            // ByteLen is set only for active channels; for an inactive channel it keeps its
            // earlier value.
            if (ch.Active) this.ByteLen = ch.ResInBytes;
            // Flow, Status and Counter map to their own value types; every other sensor type is
            // converted as analog.
            switch (ch.SensorType)
            {
                case SensorType.Flow: this.Type = MeasValType.Flow; break;
                case SensorType.Status: this.Type = MeasValType.Status; break;
                case SensorType.Counter: this.Type = MeasValType.Counter; break;
                default: this.Type = MeasValType.Analog; break;
            }
            this.Resolution = ch.ResInADU;
            this.MeasRange = ch.MeasRange;
            // DigitPower is 10 raised to the number of decimal digits, so 2 digits give 100. Flow
            // and Counter values are scaled by it.
            this.DigitPower = Math.Pow(10.0, MeasRange.Digits);
            this.FlowFactor = ch.FlowFactor;
            this.LowerLimit = ch.LowerLimit;
            this.UpperLimit = ch.UpperLimit;
        }


        #region Methoden

        /// <summary>
        /// ADU-Messwert in Messwert umwandeln
        /// </summary>
        /// <param name="adu">ADU-Wert</param>
        /// <returns></returns>
        public override MeasVal AduToMeasVal(uint adu)
        {
            MeasVal result = new MeasVal();
            try
            {
                switch (Type)
                {
                    case MeasValType.Flow:
                        // Drops the lowest bit, which MeasValToAdu sets for every Flow and Counter
                        // value it produces.
                        adu >>= 1;
                        if (adu == 0) result.Val = 0.0;
                        else
                        {
                            // Flow is inversely proportional to the raw count. With FlowFactor
                            // 36000 and 2 digits, raw 401 gives 200, then 36000 / 200 = 180 and
                            // 180 / 100 = 1.8. A raw value of 0 or 1 reads as 0.
                            double val = FlowFactor / adu;
                            val = val / DigitPower;
                            result.Val = val;
                        }
                        break;
                    case MeasValType.Counter:
                        adu >>= 1;
                        // For example, raw 2501 gives 1250, which with 2 digits becomes 12.5.
                        result.Val = adu / DigitPower;
                        result.Val = Math.Round(result.Val, MeasRange.Digits);
                        break;
                    case MeasValType.Status:
                       // Only the exact patterns 0x0F and 0xF0 map to 0 and 1. Any other value is
                       // divided by 255, so 0x80 gives about 0.502.
                       if (adu == 0x0F)  result.Val = 0.0; // Bit 7..0: 00001111
                       else if (adu == 0xF0)  result.Val = 1.0; // Bit 7..0: 11110000
                       else result.Val = adu / 255.0;
                        break;
                    default:
                        // Scales linearly over the measuring range. With Resolution 4096, Width
                        // 100 and Start -20, raw 2048 gives 0.5 * 100 - 20 = 30.
                        double v = adu;
                        v /= Resolution;
                        v *= MeasRange.Width;
                        v += MeasRange.Start;
                        result.Val = v;
                        result.Val = Math.Round(result.Val, MeasRange.Digits);
                        break;
                }
                // The state comes from CheckLimits on the converted value. Any exception instead
                // yields Faulty with value 0.
                result.State = CheckLimits(result.Val);
            }
            catch
            {
                result.State = MeasValState.Faulty;
                result.Val = 0;
            }
            return result;
        }


        /// <summary>
        /// Messwert in ADU konvertieren
        /// </summary>
        /// <param name="measval"></param>
        /// <returns></returns>
        public override uint MeasValToAdu(MeasVal measval)
        {
            uint result;
            try
            {
                switch (Type)
                {
                    case MeasValType.Flow:
                        // Zero flow is stored as 1, only the low bit. AduToMeasVal shifts this to
                        // 0 and reads it back as 0.
                        if (measval.Val.Equals(0.0)) result = 1;
                        else
                        {
                            // Inverse of the Flow read: 1.8 with 2 digits and FlowFactor 36000
                            // gives 36000 / 180 = 200, stored as 401.
                            double val = measval.Val * DigitPower;
                            val = FlowFactor / val;
                            result = (uint)Math.Round(val);
                            result <<= 1;
                            result |= 1;
                        }
                        break;
                    case MeasValType.Counter:
                        // For example, 12.5 with 2 digits gives 1250, stored as 2501.
                        result = (uint)Math.Round(measval.Val * DigitPower);
                        result <<= 1;
                        result |= 1;
                        break;
                    case MeasValType.Status:
                        // Values of 0.5 and above store 0xF0 and smaller ones store 0x0F, so only
                        // the two exact patterns are written.
                        if (measval.Val.CompareTo(0.5) >= 0) result = 0xF0;
                        else result = 0x0F;
                        break;
                    default:
                        // Inverse of the analog read: 30 with Start -20, Width 100 and Resolution
                        // 4096 gives 50 / 100 * 4096 = 2048.
                        result = (uint)Math.Round((measval.Val - MeasRange.Start) / MeasRange.Width * Resolution);
                        break;
                }
            }
            catch
            {
                // A failing conversion yields raw value 0.
                result = 0x00;
            }
            return result;
        }
        #endregion

    }





    /// <summary>
    /// Liste der vorhandenen Blöcke
    /// </summary>
    public class ExtendedVariables : ExtendedDeviceInfo
    {
        /// <summary>
        /// Zeigt an, ob die Extension geladen ist
        /// </summary>
        public bool  ExtensionLoaded
        {
            // Bits 0, 1 and 2 of the first byte mark extension, linearisation and events as
            // loaded. Each setter changes only its own bit.
            get { return (Data[0] & 1) > 0; }
            set 
            {
                if (value)Data[0] |= 1;
                else Data[0] &= 254;
            }
        }

        /// <summary>
        /// Zeigt an, ob die Linearisation geladen ist
        /// </summary>
        public bool LinearisationLoaded
        {
            get { return (Data[0] & 2) > 0; }
            set
            {
                if (value) Data[0] |= 2;
                else Data[0] &= 253;
            }
        }

        /// <summary>
        /// Zeigt an, ob die Events geladen ist
        /// </summary>
        public bool EventsLoaded
        {
            get { return (Data[0] & 4) > 0; }
            set
            {
                if (value) Data[0] |= 4;
                else Data[0] &= 251;
            }
        }

    }

}

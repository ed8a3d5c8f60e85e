/*
 * Holds an editable working copy of one datalogger's records and turns them into list-based views
 * for editing and back again. The records are header, system control (SCR), system configuration,
 * variables, measurement configuration, extension and calibration. Prepare must run first: it
 * binds the text blocks and builds the interval, channel, system channel, battery, specialization,
 * language and memory lists from the records. Edits then go through the properties and channel
 * methods, and several of them write one setting into both the SCR and the Header. Update writes
 * the lists back into the records in a fixed order and builds the three CRCs last. Results branch
 * on DevClass and, for N6 devices, on SCR.HwVers and SCR.Version, which decide memory sizes, sniff
 * mode and system configuration.
 */
using NORDELIX.DL.Device;
using NORDELIX.DL.Parameterisation;
using NORDELIX.DL.NORDELIX3;
using NORDELIX.DL.Specialization;
using NORDELIX.Sys;
using System;
using System.Collections.Generic;

namespace NORDELIX.DL.NX
{
    /// <summary>
    /// Zentrale Konfigurationsklasse für NORDELIX-IV Datenlogger
    /// </summary>
    public class Configurator : NORDELIX.DL.Configurator
    {
        #region Declarations

        /// <summary>Module data</summary>
        public DeviceData Module;

        /// <summary>System control texts</summary>
        public DeviceSystemControlText ScrTexts;

        /// <summary>Extended variables</summary>
        public ExtendedVariables ExtVars;

        /// <summary>Sampling volume intervals</summary>
        public Intervals Intervals1;

        /// <summary>Unrestricted intervals</summary>
        public Intervals Intervals2;

        /// <summary>Online intervals</summary>
        public Intervals IntervalsOnline;

        /// <summary>Configuration for IEC60870 (NORDELIX-IV only)</summary>
        public Specialization.IEC IEC;

        /// <summary>Configuration for GW321 (NORDELIX-IV only)</summary>
        public GW321 GW321;

        /// <summary>Channel selection for GW321 configuration</summary>
        public List<string> GW321Channels;

        /// <summary>Configuration text data</summary>
        public DeviceConfigurationText Texts;

        /// <summary>Boot mode configuration most be confirmed</summary>
        public bool ForceBootConfirmation;

        /// <summary>Available source channels</summary>
        public List<Tuple<string, int>> SourceList;

        /// <summary>Available sniff source channels</summary>
        public SniffSourceInfos SniffSourceList;

        /// <summary>Available languages</summary>
        public List<string> Languages;

        /// <summary>Available memory sizes</summary>
        public List<Tuple<string, int>> MemorySizes;

        /// <summary>NORDELIX-IV system channel list</summary>
        public List<ConfigSystemChannel> SystemChannels;

        /// <summary>NORDELIX-IV system channel types</summary>
        public List<string> SystemChannelTypes;

        /// <summary>Maximum number of channels supported by the device</summary>
        public const int MaxChannelCount = 8;

        /// <summary>Indicates that the system configuration has been already loaded</summary>
        public bool SysCfgLoaded;

        /// <summary>Indicates that the corresponding device is online</summary>
        public bool SysCfgOnline;

        /// <summary>Indicates that the calibration configuration has been changed</summary>
        public bool CalibrationChanged;

        #endregion

        #region Device data

        /// <summary>Headerdaten</summary>
        public DeviceHeader Header
        {
            // Each of the seven record properties reads through Module on every access, so each
            // always returns the record of whatever DeviceData Module currently refers to; none of
            // them has a setter.
            get { return Module.Header; }
        }

        /// <summary>System control record</summary>
        public DeviceSystemControl SCR
        {
            get { return Module.SCR; }
        }

        /// <summary>System configuration record</summary>
        public DeviceSystemConfiguration SysCfg
        {
            get { return Module.SysCfg; }
        }

        /// <summary>Measurement variables</summary>
        public DeviceVariables Variables
        {
            get { return Module.Variables; }
        }

        /// <summary>Measurement configuration</summary>
        public DeviceConfiguration Configuration
        {
            get { return Module.Configuration; }
        }

        /// <summary>Measurement configuration extension</summary>
        public DeviceExtension Extension
        {
            get { return Module.Extension; }
        }

        /// <summary>Calibration data</summary>
        public DeviceCalibration Linearisation
        {
            get { return Module.Linearisation; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// SaveCalibration and RestoreCalibration share this single instance, so each save
        /// overwrites the last one and only the most recent snapshot can be restored; a restore
        /// before any save copies from this freshly constructed object.
        /// </summary>
        private readonly DeviceCalibration calibrationbackup = new DeviceCalibration();

        /// <summary>
        /// Public Configurator constructor for a new configurator
        /// </summary>
        /// <param name="device">Datalogger device data to be edited</param>
        public Configurator(Datalogger device) : base(device)
        {
            // Module and ExtVars are new instances filled through CopyFrom, so edits act on
            // objects owned by this configurator rather than on the references held by the passed
            // device. The list fields are only created here and stay empty until Prepare fills
            // them.
            DevClass = device.DevClass;
            Module = new DeviceData();
            Module.CopyFrom(device.Module);

            ExtVars = new ExtendedVariables();
            ExtVars.CopyFrom(device.ExtVars, true);

            ForceBootConfirmation = false;

            SourceList = new List<Tuple<string, int>>();
            SniffSourceList = new SniffSourceInfos();

            Languages = new List<string>();
            MemorySizes = new List<Tuple<string, int>>();
            SystemChannels = new List<ConfigSystemChannel>();
            SystemChannelTypes = new List<string>();

            GW321Channels = new List<string>();
        }

        #endregion

        #region Essential configuration functions

        /// <summary>
        /// Method to fill a template data structure for P3K file operations
        /// </summary>
        /// <param name="data">Data structure to be filled</param>
        /// <returns>Data structure filled</returns>
        public override DeviceDataTemplate FillTemplate(DeviceDataTemplate data)
        {
            // Delegates to Module's FillTemplate and returns what it produces.
            return Module.FillTemplate(data);
        }

        /// <summary>
        /// Compares device data to check if they are equal
        /// </summary>
        /// <param name="id">Configuration identifier</param>
        /// <param name="device">Reference datalogger device instance</param>
        /// <returns>Configuration details</returns>
        public override Info Compare(Parameterisation.ID id, Device.Datalogger device)
        {
            // The cast throws InvalidCastException when device is not of the Datalogger type
            // resolved here. Each known ID compares the reference device's record with the edited
            // record of the same kind; any other ID falls through to the base comparison.
            Datalogger Original = (Datalogger)device;
            switch (id)
            {
                case Parameterisation.ID.Header: return Compare(id, Original.Header, Header);
                case Parameterisation.ID.SCR: return Compare(id, Original.SCR, SCR);
                case Parameterisation.ID.SysCfg: return Compare(id, Original.SysCfg, SysCfg);
                case Parameterisation.ID.Variables: return Compare(id, Original.Variables, Variables);
                case Parameterisation.ID.Configuration: return Compare(id, Original.Configuration, Configuration);
                case Parameterisation.ID.Extension: return Compare(id, Original.Extension, Extension);
                case Parameterisation.ID.Linearisation: return Compare(id, Original.Linearisation, Linearisation);
            }
            return base.Compare(id, device);
        }

        /// <summary>
        /// Returns a list of changes for a given reference device
        /// </summary>
        /// <param name="device">Reference datalogger device</param>
        /// <returns>List of available and changed configuration items</returns>
        public override List<Info> GetChanges(DL.Device.Datalogger device)
        {
            // Compare(device) gives one Info per configuration item; only some of them are passed
            // on as changes.
            List<Info> Infos = Compare(device);
            List<Info> Changes = new List<Info>();
            foreach (Info info in Infos)
            {
                // For every device class only Undefined, Extension and Linearisation entries pass;
                // N6 devices also pass SCR and SysCfg. Changed Header, Variables or Configuration
                // entries are never returned here.
                bool Filter = info.ID == ID.Undefined || info.ID == ID.Extension || info.ID == ID.Linearisation;
                if (DevClass == DeviceClass.N6)
                {
                    Filter |= info.ID == ID.SCR;
                    Filter |= info.ID == ID.SysCfg;
                }
                // An entry is kept only when it is available, changed and passes the filter: a
                // changed Extension is kept on an N5, while a changed SCR on an N5 is dropped.
                if (info.Available && info.Changed && Filter)
                {
                    Changes.Add(info);
                }
            }
            return Changes;
        }

        /// <summary>N5 device class option</summary>
        public bool IsN5 { get { return DevClass == DeviceClass.N5; } }

        /// <summary>Returns that the loaded datalogger device is a NX device</summary>
        public bool IsN6 { get { return DevClass == DeviceClass.N6; } }

        /// <summary>Returns that the loaded datalogger device is a type 80</summary>
        public bool IsN6_80 { get { return DevClass == DeviceClass.N6 && this.SCR.HwVers == 6 && this.SCR.Version == 1; } }

        /// <summary>Returns that the loaded datalogger device is a "Zugkraftaufnehmer"</summary>
        public bool IsZugkraftaufnehmer { get { return DevClass == DeviceClass.N6 && ExtVars.BootSub == 7; } }

        /// <summary>
        /// Vorbereitung der Datenstrukturen und Variablen für die Konfiguration
        /// </summary>
        public override void Prepare()
        {
            // Texts and ScrTexts must be bound before PrepareChannels, which reads Texts.Channel
            // for each used slot; Update later assigns these same objects back to the records.
            Texts = Configuration.Text;
            ScrTexts = SCR.Text;

            // PrepareIntervals reads the millisecond flag and PrepareChannels reads
            // Configuration.Interval2 for flow limits, so both work from the record values present
            // at this call.
            PrepareIntervals();
            PrepareChannels();
            PrepareSystemChannels();
            PrepareBatInfo();
            PrepareSpecializations();

            // LanguageAsText indexes this list with SCR.Language, so both branches list the same
            // ten languages in the same order.
            Languages.Clear();
            // In boot mode each entry pairs a German label with the native name; otherwise only
            // the native name is listed.
            if (Settings.Bootmode)
            {
                Languages.Add("Deutsch (Deutsch)");
                Languages.Add("Englisch (English)");
                Languages.Add("Polnisch (Polski)");
                Languages.Add("Spanisch (Español)");
                Languages.Add("Ungarisch (Magyar)");
                Languages.Add("Lettisch (Latviešu)");
                Languages.Add("Italienisch (Italiano)");
                Languages.Add("Holländisch (Nederlands)");
                Languages.Add("Slowenisch (Slovenski)");
                Languages.Add("Portugisisch (Português)");
            }
            else
            {
                Languages.Add("Deutsch");
                Languages.Add("English");
                Languages.Add("Polski");
                Languages.Add("Español");
                Languages.Add("Magyar");
                Languages.Add("Latviešu");
                Languages.Add("Italiano");
                Languages.Add("Nederlands");
                Languages.Add("Slovenski");
                Languages.Add("Português");
            }

            // The memory size list depends on DevClass and SCR.HwVers, so it is rebuilt on every
            // Prepare.
            UpdateMemorySizes();
        }

        /// <summary>
        /// Updating data structures and variables for storing the configuration
        /// </summary>
        /// <returns>Returns true in case of success</returns>
        public override bool Update()
        {
            // The false argument skips assigning Configuration.Text inside UpdateChannels, because
            // that assignment follows right after; the channel pass must still run first, since it
            // writes each channel text into Texts.Channel.
            UpdateChannels(false);
            UpdateBatInfo();

            Configuration.Text = Texts;
            SCR.Text = ScrTexts;

            // Specializations write into Extension and system channels into SysCfg; both run
            // before the checksums are built.
            UpdateSpecializations();
            UpdateSystemChannels();

            // CRCs are built last so they cover every record change made above; any later change
            // to SCR, SysCfg or Configuration is not reflected in their stored CRC until Update
            // runs again.
            UpdateCRC();

            // Always returns true; the return values of UpdateChannels and UpdateBatInfo are not
            // checked.
            return true;
        }

        private void UpdateCRC()
        {
            // N6 devices take polynomial and preset from the SCR, all others from the Header; the
            // one table built from that polynomial serves all three records.
            ushort Polynomial = DevClass == DeviceClass.N6 ? SCR.Polynomial : Header.Polynomial;
            ushort Preset = DevClass == DeviceClass.N6 ? SCR.Preset : Header.Preset;

            CrcTable16 CrcTable = new CrcTable16(Polynomial);

            // Each CRC is built over Size - 2 bytes of the record's Data, leaving out its final
            // two bytes. Header, Variables, Extension and Linearisation get no CRC here.
            SCR.CRC = CrcTable.BuildCrc(SCR.Data, Preset, SCR.Size - 2);
            SysCfg.CRC = CrcTable.BuildCrc(SysCfg.Data, Preset, SysCfg.Size - 2);
            Configuration.CRC = CrcTable.BuildCrc(Configuration.Data, Preset, Configuration.Size - 2);
        }

        #endregion

        #region Configuration details

        /// <summary>Device omission comment</summary>
        public string ShortText
        {
            get { return Texts.ShortText; }
            set { Texts.ShortText = value; }
        }

        /// <summary>Device comment</summary>
        public string LongText
        {
            get { return Texts.LongText; }
            set { Texts.LongText = value; }
        }

        /// <summary>Returns the text based language</summary>
        /// <returns>Language as text</returns>
        public string LanguageAsText()
        {
            // A negative or too large index yields "-" instead of throwing: SCR.Language 12 with
            // ten languages listed returns "-".
            int index = this.SCR.Language;
            if (index < 0 || index >= this.Languages.Count) return "-";

            return this.Languages[index];
        }

        /// <summary>Indice for LCD module</summary>
        public int LcdDisplay
        {
            get
            {
                // N6 reads the SCR LCD flag and other classes the Header LCDtype flag. The setter
                // writes both flags, and only the value 1 sets them, so 2 or -1 clear them.
                return (IsN6 ? SCR.GetFlag(ScrFlag.LCD) : Header.GetFlag(HeaderFlag.LCDtype)) ? 1 : 0;
            }
            set
            {
                SCR.SetFlag(ScrFlag.LCD, value == 1);
                Header.SetFlag(HeaderFlag.LCDtype, value == 1);
            }
        }

        /// <summary>Updates the available memory sizes</summary>
        public void UpdateMemorySizes()
        {
            // Each entry pairs a label with the MemFlag value it stands for. On N6 the flag is not
            // the list position (256 KB sits at position 2 but carries flag 3), so a selection
            // must be mapped through Item2, not the index.
            MemorySizes.Clear();
            if (IsN6)
            {
                // These labels follow 64 KB × (flag + 1) up to flag 47: flag 31 gives 2048 KB (2
                // MB) and flag 47 gives 3 MB; the last entry, flag 63, is labelled 3,8 MB.
                if (this.SCR.HwVers == 6)    // Memory card
                {
                    MemorySizes.Add(new Tuple<string, int>("64 KB", 0));
                    MemorySizes.Add(new Tuple<string, int>("128 KB", 1));
                    MemorySizes.Add(new Tuple<string, int>("256 KB", 3));
                    MemorySizes.Add(new Tuple<string, int>("512 KB", 7));
                    MemorySizes.Add(new Tuple<string, int>("1 MB", 15));
                    MemorySizes.Add(new Tuple<string, int>("2 MB", 31));
                    MemorySizes.Add(new Tuple<string, int>("3 MB", 47));
                    MemorySizes.Add(new Tuple<string, int>("3,8 MB", 63));
                }
                else
                {
                    MemorySizes.Add(new Tuple<string, int>("64 KB", 0));
                    MemorySizes.Add(new Tuple<string, int>("128 KB", 1));
                    MemorySizes.Add(new Tuple<string, int>("256 KB", 3));
                    MemorySizes.Add(new Tuple<string, int>("496 KB", 7));
                }
            }
            else
            {
                // All eight flags 0–7 appear in order, so position and flag coincide here. The 496
                // KB for flag 7 equals the 507904 bytes (496 × 1024) used by CalculatedSavingTime.
                MemorySizes.Add(new Tuple<string, int>("64 KB", 0));
                MemorySizes.Add(new Tuple<string, int>("128 KB", 1));
                MemorySizes.Add(new Tuple<string, int>("192 KB", 2));
                MemorySizes.Add(new Tuple<string, int>("256 KB", 3));
                MemorySizes.Add(new Tuple<string, int>("320 KB", 4));
                MemorySizes.Add(new Tuple<string, int>("384 KB", 5));
                MemorySizes.Add(new Tuple<string, int>("448 KB", 6));
                MemorySizes.Add(new Tuple<string, int>("496 KB", 7));
            }
        }

        /// <summary>Indice for memory management mode</summary>
        public int DevMemFlag
        {
            get
            {
                // Only an N6 with HwVers 6 reads MemFlag from the SCR; every other device reads it
                // from the Header. The setter writes the value to both without a range check.
                return (IsN6 && this.SCR.HwVers == 6) ? this.SCR.MemFlag : this.Header.MemFlag;
            }
            set
            {
                this.SCR.MemFlag = value;
                this.Header.MemFlag = value;
            }
        }

        /// <summary>Indice for switch pin operation mode</summary>
        public int DevSwitchMode
        {
            get
            {
                // N6 reads the SCR Switch flag, other classes Header.Switch. The setter writes
                // both, and only 1 turns switch mode on; any other value turns it off.
                return (IsN6 ? SCR.GetFlag(ScrFlag.Switch) : Header.Switch) ? 1 : 0;
            }
            set
            {
                SCR.SetFlag(ScrFlag.Switch, value == 1);
                Header.Switch = value == 1;
            }
        }

        #endregion

        #region Sampling volume interval settings

        /// <summary>
        /// Supported intervals list for a given index number
        /// </summary>
        /// <param name="Index">Index selecting the intervals list. Value 1 will return the sampling volume intervals.
        /// Value 2 will return unrestricted intervals.</param>
        /// <returns></returns>
        public override Intervals SupportedIntervals(int Index)
        {
            // Index 1 yields 17 entries from 1 s to 1 h, and index 3 yields 20 entries from 100 ms
            // to 1 h. Any index other than 1, 2 or 3 returns an empty list.
            Intervals result = new Intervals();
            switch (Index)
            {
                case 1:
                    result.Add(new Interval(Intervals.Second.Ticks));
                    result.Add(new Interval(Intervals.Second.Ticks * 2));
                    result.Add(new Interval(Intervals.Second.Ticks * 3));
                    result.Add(new Interval(Intervals.Second.Ticks * 5));
                    result.Add(new Interval(Intervals.Second.Ticks * 10));
                    result.Add(new Interval(Intervals.Second.Ticks * 15));
                    result.Add(new Interval(Intervals.Second.Ticks * 20));
                    result.Add(new Interval(Intervals.Second.Ticks * 30));
                    result.Add(new Interval(Intervals.Minute.Ticks));
                    result.Add(new Interval(Intervals.Minute.Ticks * 2));
                    result.Add(new Interval(Intervals.Minute.Ticks * 3));
                    result.Add(new Interval(Intervals.Minute.Ticks * 5));
                    result.Add(new Interval(Intervals.Minute.Ticks * 10));
                    result.Add(new Interval(Intervals.Minute.Ticks * 15));
                    result.Add(new Interval(Intervals.Minute.Ticks * 20));
                    result.Add(new Interval(Intervals.Minute.Ticks * 30));
                    result.Add(new Interval(Intervals.Hour.Ticks));
                    break;
                case 2:
                    // The six sub-second entries (10 ms to 500 ms) are added first, and only when
                    // the millisecond flag is set; it is read from the SCR on N6 and from the
                    // Header otherwise. Without the flag, index 2 gives just 1 s, 5 s, 30 s and 1
                    // min.
                    bool Mseconds = DevClass == DeviceClass.N6 ? SCR.GetFlag(ScrFlag.MSecs) : Header.GetFlag(HeaderFlag.MSecs);
                    if (Mseconds)
                    {
                        result.Add(new Interval(Intervals.Millisecond.Ticks * 10));
                        result.Add(new Interval(Intervals.Millisecond.Ticks * 20));
                        result.Add(new Interval(Intervals.Millisecond.Ticks * 50));
                        result.Add(new Interval(Intervals.Millisecond.Ticks * 100));
                        result.Add(new Interval(Intervals.Millisecond.Ticks * 200));
                        result.Add(new Interval(Intervals.Millisecond.Ticks * 500));
                    }
                    result.Add(new Interval(Intervals.Second.Ticks));
                    result.Add(new Interval(Intervals.Second.Ticks * 5));
                    result.Add(new Interval(Intervals.Second.Ticks * 30));
                    result.Add(new Interval(Intervals.Minute.Ticks));
                    break;
                case 3:
                    result.Add(new Interval(Intervals.Millisecond.Ticks * 100));
                    result.Add(new Interval(Intervals.Millisecond.Ticks * 200));
                    result.Add(new Interval(Intervals.Millisecond.Ticks * 500));
                    result.Add(new Interval(Intervals.Second.Ticks));
                    result.Add(new Interval(Intervals.Second.Ticks * 2));
                    result.Add(new Interval(Intervals.Second.Ticks * 3));
                    result.Add(new Interval(Intervals.Second.Ticks * 5));
                    result.Add(new Interval(Intervals.Second.Ticks * 10));
                    result.Add(new Interval(Intervals.Second.Ticks * 15));
                    result.Add(new Interval(Intervals.Second.Ticks * 20));
                    result.Add(new Interval(Intervals.Second.Ticks * 30));
                    result.Add(new Interval(Intervals.Minute.Ticks));
                    result.Add(new Interval(Intervals.Minute.Ticks * 2));
                    result.Add(new Interval(Intervals.Minute.Ticks * 3));
                    result.Add(new Interval(Intervals.Minute.Ticks * 5));
                    result.Add(new Interval(Intervals.Minute.Ticks * 10));
                    result.Add(new Interval(Intervals.Minute.Ticks * 15));
                    result.Add(new Interval(Intervals.Minute.Ticks * 20));
                    result.Add(new Interval(Intervals.Minute.Ticks * 30));
                    result.Add(new Interval(Intervals.Hour.Ticks));
                    break;
            }

            return result;
        }

        /// <summary>
        /// Setzt die Liste der unterstützten Intervalle
        /// </summary>
        public void PrepareIntervals()
        {
            // The lists are built once per call. Intervals2 reflects MillisecondMode as it stood
            // then, so changing that mode later needs another PrepareIntervals call before
            // Intervals2 shows the change.
            Intervals1 = SupportedIntervals(1);
            Intervals2 = SupportedIntervals(2);
            IntervalsOnline = SupportedIntervals(3);
        }

        /// <summary>Datum des (vorgesehenen) Messbeginns</summary>
        public override DateTime MeasStart
        {
            get
            {
                // Both accessors convert through a temporary S104: the getter assigns the stored
                // bytes to NBytes and reads DateTime, and the setter assigns DateTime and stores
                // NBytes in Variables.StartTime.
                S104 Value = new S104(-1);
                Value.NBytes = Variables.StartTime;
                return Value.DateTime;
            }
            set
            {
                S104 Value = new S104(-1);
                Value.DateTime = value;
                Variables.StartTime = Value.NBytes;
            }
        }

        /// <summary>Indicator showing that logger is active (activated by soft command or switch)</summary>
        public override bool MeasActive
        {
            get
            {
                return Variables.MeasActive;
            }
            set
            {
                Variables.MeasActive = value;
            }
        }

        /// <summary>Indicator showing that the measurement start time can be modified</summary>
        public override bool MeasStateChangeable
        {
            get
            {
                // Constant true; the start time can always be changed for this configurator.
                return true;
            }
        }

        /// <summary>Anzuwendender Sammelvolumenintervall in ms</summary>
        public long Interval1
        {
            // The stored value is scaled by 10000 in both directions, and the setter clamps to at
            // least 1. Setting 20000 stores 2 and reads back 20000; setting 5000 stores 0, which
            // is clamped to 1 and reads back 10000. The ushort cast keeps only quotients up to
            // 65535 intact.
            get { return (long)Configuration.Interval1 * 10000; }
            set { Configuration.Interval1 = (ushort)Math.Max(1, value / 10000); }
        }

        /// <summary>Anzuwendender Intervall außerhalb der Einschränkungen in ms</summary>
        public long Interval2
        {
            // Same scheme with a factor of 10: setting 5000 stores 500 and reads back 5000, while
            // setting 7 stores 0, is clamped to 1 and reads back 10.
            get { return (long)Configuration.Interval2 * 10; }
            set { Configuration.Interval2 = (ushort)Math.Max(1, value / 10); }
        }

        /// <summary>Vorgabe des Umschalttyps für das Sammelvolumen außerhalb der Einschränkungen (true = dauerhaft)</summary>
        public bool Iv2Permanent
        {
            get { return Configuration.GetFlag(CfgFlag.SmpMode); }
            set { Configuration.SetFlag(CfgFlag.SmpMode, value); }
        }

        /// <summary>Datenreduzierung beim Speichern der Messdaten aktivieren (true = aktiv)</summary>
        public bool MemorySavingMode
        {
            get { return Configuration.GetFlag(CfgFlag.MemMode); }
            set { Configuration.SetFlag(CfgFlag.MemMode, value); }
        }

        /// <summary>Speicherbereichsyklus einschalten (true = Ringspeicher, false = Linearspeicher)</summary>
        public bool RingMemory
        {
            // The MemType flag is inverted: a set flag means linear memory, so RingMemory is true
            // when the flag is clear, and setting true clears it.
            get { return !Configuration.GetFlag(CfgFlag.MemType); }
            set { Configuration.SetFlag(CfgFlag.MemType, !value); }
        }

        /// <summary>Kurzpuls sichern einschalten (true = kürzester Puls wird berücksichtigt)</summary>
        public bool ShortAlertSaving
        {
            get { return Configuration.GetFlag(CfgFlag.ShortAlertSave); }
            set { Configuration.SetFlag(CfgFlag.ShortAlertSave, value); }
        }

        /// <summary>Millisekunden-Modus umschalten</summary>
        public bool MillisecondMode
        {
            get
            {
                // N6 reads the SCR MSecs flag, other classes the Header one; the setter writes
                // both, which also changes the list that SupportedIntervals(2) returns.
                return IsN6 ? SCR.GetFlag(ScrFlag.MSecs) : Header.GetFlag(HeaderFlag.MSecs);
            }
            set
            {
                SCR.SetFlag(ScrFlag.MSecs, value);
                Header.SetFlag(HeaderFlag.MSecs, value);
            }
        }

        /// <summary>
        /// Berechnung der Mindestsammelzeit für ein gegebenes Speicherintervall
        /// </summary>
        /// <param name="interval">Das in Ticks angegegebene Speicherintervall dfür das die Mindestsammelzeit bestimmt wird</param>
        /// <returns>Darstellung der Sammelzeit als Text</returns>
        public string CalculatedSavingTime(long interval)
        {
            long Memory;
            // An N6 with HwVers 6 takes the memory size directly from SCR.DevMemory; all others
            // derive it from the memory flag, which comes from the SCR on other N6 devices and
            // from the Header otherwise.
            if (DevClass == DeviceClass.N6 && this.SCR.HwVers == 6)
            {
                Memory = this.SCR.DevMemory;
            }
            else
            {
                int SCRMemFlag = DevClass == DeviceClass.N6 ? SCR.MemFlag : Header.MemFlag;
                // Flag 7 maps to the fixed value 507904. Flags 0 to 6 give 64 × 1024 × (flag + 1),
                // so flag 3 gives 262144.
                Memory = SCRMemFlag == 7 ? 507904 : 64 * 1024 * (SCRMemFlag + 1);
            }

            // ChannelBytes sums ByteLength over every entry in Channels, active or not.
            int ChannelBytes = 0;
            for (int i = 0; i < Channels.Count; i++) ChannelBytes += Channels[i].ByteLength;

            // Worked example with flag 3 (262144 bytes) and ChannelBytes 4: 262144 / (8 + 4096) is
            // 63, so MinValues is 64, and BytesPerRecord is (262144 − 512) / 4 = 65408.
            long MinValues = (Memory / (8 + 1024 * ChannelBytes)) + 1;
            // With no channel bytes the value is 0 instead of a division by zero, so the result is
            // the span of an S104 built from 0.
            long BytesPerRecord = ChannelBytes == 0 ? 0 : (Memory - 8 * MinValues) / ChannelBytes;
            // The product BytesPerRecord × interval goes into an S104, and its distance from
            // S104.BaseDateTime becomes the TimeSpan formatted by CalculatedSavingTimeAsText.
            S104 Min = new S104(BytesPerRecord * interval);
            TimeSpan HelpTime = Min.DateTime - S104.BaseDateTime;

            return CalculatedSavingTimeAsText(HelpTime);
        }
        #endregion

        #region Backup settings

        /// <summary>
        /// Returns and sets the backup configuration index
        /// </summary>
        /// <returns>An index represeting the backup configuration</returns>
        public int BackupIndex
        {
            get
            {
                // Daily alone gives 1, weekly alone 2, both 3 and neither 0.
                bool b1 = Configuration.GetFlag(CfgFlag.DailyBackUp);
                bool b2 = Configuration.GetFlag(CfgFlag.WeeklyBackUp);
                if ((b1 == true) && (b2 == true)) return 3;
                if (b2 == true) return 2;
                return b1 == true ? 1 : 0;
            }
            set
            {
                // Any value other than 1, 2 or 3 clears both flags: setting 4 reads back as 0.
                Configuration.SetFlag(CfgFlag.DailyBackUp, (value == 1) || (value == 3));
                Configuration.SetFlag(CfgFlag.WeeklyBackUp, (value == 2) || (value == 3));
            }
        }
        #endregion

        #region Channel handling

        /// <summary>
        /// Vorbereitung der Kanäle zum Editieren
        /// </summary>
        public override void PrepareChannels()
        {
            // Channels is rebuilt from the eight configuration slots, and only slots marked Used
            // become entries.
            Channels.Clear();
            DeviceChannel DeviceChannel;
            ConfigChannel CfgChannel;
            int aduOffset = 0;

            for (int i = 0; i < MaxChannelCount; i++)
            {
                DeviceChannel = Configuration.GetChannel(i);
                if (DeviceChannel.Used)
                {
                    CfgChannel = new ConfigChannel(DevClass);
                    // Index is the position in Channels, while Number is the slot plus one: with
                    // slots 0 and 2 used, the entries get Index 0 and 1 and Number 1 and 3.
                    CfgChannel.Index = Channels.Count;
                    CfgChannel.Number = i + 1;
                    CfgChannel.Data = DeviceChannel;
                    CfgChannel.Text = Texts.Channel[i];
                    CfgChannel.Init();

                    // Startindex is the running byte offset of active channels in the data record;
                    // inactive channels neither advance the offset nor get a Startindex here.
                    if (CfgChannel.Active)
                    {
                        CfgChannel.Startindex = aduOffset;

                        // Impulse channels count 4 bytes for a stored counter and 2 for a stored
                        // flow, not ResInBytes. An active 2-byte analog channel gets Startindex 0,
                        // and an impulse channel after it that stores both gets 2, leaving the
                        // next offset at 8.
                        if (CfgChannel.SensorType == SensorType.Impulse)
                        {
                            if (CfgChannel.StoreCounter) aduOffset += 4;
                            if (CfgChannel.StoreFlow) aduOffset += 2;
                        }
                        else
                        {
                            aduOffset += CfgChannel.Data.ResInBytes;
                        }
                    }

                    if (CfgChannel.IsImpulse)
                    {
                        // The flow limit is read with the current Configuration.Interval2; an
                        // inactive limit is shown as NaN.
                        MeasLimit FlowLimit = DeviceChannel.GetFlowLimit(Configuration.Interval2);
                        CfgChannel.FlowLimit = FlowLimit.Active ? FlowLimit.Val : double.NaN;
                    }

                    // Sniff support per channel needs the same condition as IsN6_80: N6, HwVers 6
                    // and Version 1.
                    CfgChannel.SniffAvailable = DevClass == DeviceClass.N6 && this.SCR.HwVers == 6 && this.SCR.Version == 1;

                    Channels.Add(CfgChannel);
                }
            }

            // These three derived lists read Channels, so they are refreshed only after the loop
            // has filled it.
            UpdateSourceList();
            this.SniffSourceList.Update(this.Channels);
            this.UpdateGW321Channels();
        }

        /// <summary>
        /// Retrieves a channel number that is not used by the datalogger
        /// </summary>
        /// <returns>Unused channel number</returns>
        private int GetFreeChannelNumber()
        {
            // Returns the smallest positive number no channel uses: Numbers 1, 2 and 4 give 3, and
            // an empty Channels gives 1.
            int Result = 0;
            bool Used;
            do
            {
                Result++;
                Used = false;
                for (int i = 0; i < Channels.Count; i++)
                {
                    Used |= Channels[i].Number == Result;
                }
            } while (Used);

            return Result;
        }

        /// <summary>
        /// Creates a new configuration channel data structure to be added at datalogger configuration channels
        /// </summary>
        /// <returns>Configuration channel data structure</returns>
        public ConfigChannel CreateChannel()
        {
            // The new channel is not added to Channels, and its Index is not set here;
            // UpdateChannels writes back only the first eight entries of Channels.
            ConfigChannel Result = new ConfigChannel(DevClass);
            Result.Number = GetFreeChannelNumber();
            Result.Data = new DeviceChannel();
            Result.Init();

            // Used and Active are assigned after Init, so the new channel ends up used and active
            // whatever Init set.
            Result.Data.Used = true;
            Result.Active = true;

            Result.SniffAvailable = DevClass == DeviceClass.N6 && this.SCR.HwVers == 6 && this.SCR.Version == 1;

            return Result;
        }

        /// <summary>
        /// Übernimmt die Kanaldaten aus der Vorbereitung in die Konfiguration
        /// </summary>
        /// <param name="updatetext">Wether to update text based channel information</param>
        public override bool UpdateChannels(bool updatetext = true)
        {
            DeviceChannel HelpChannel;
            ConfigChannel MyChannel;

            // Every slot is first marked unused and written back, so a slot with no matching list
            // entry stays unused after this method.
            for (int i = 0; i < MaxChannelCount; i++)
            {
                HelpChannel = Configuration.GetChannel(i);
                HelpChannel.Used = false;
                Configuration.SetChannel(i, HelpChannel);
            }

            // Entries go to consecutive slots 0, 1, 2 and so on, not to slot Number − 1: channels
            // numbered 1 and 3 land in slots 0 and 1. Entries past the eighth are ignored.
            for (int i = 0; i < Math.Min(MaxChannelCount, Channels.Count); i++)
            {
                MyChannel = (ConfigChannel)Channels[i];
                MyChannel.Update();
                HelpChannel = MyChannel.Data;
                HelpChannel.Used = true;
                // The flow limit is written back using the Configuration.Interval2 in effect at
                // this call.
                if (MyChannel.IsImpulse) HelpChannel.SetFlowLimit(MyChannel.FlowLimit, Configuration.Interval2);
                Configuration.SetChannel(i, HelpChannel);

                // Texts.Channel is kept parallel to the slots; text entries beyond the written
                // slots keep their previous content.
                Texts.Channel[i] = MyChannel.Text;
            }

            // Update passes false because it assigns Configuration.Text itself right after this
            // call.
            if (updatetext) Configuration.Text = Texts;
            return true;
        }

        /// <summary>
        /// Returns whether the text information is within the defined allowable limit
        /// </summary>
        /// <returns>True, if allowable size is not reached</returns>
        public override bool CheckTextLength()
        {
            // Example: ShortText of 10, LongText of 100 and Password of 4 characters count 11 +
            // 101 + 5 = 117, leaving 173 for channel texts.
            int Bytes = 0;                             // +1 = Nullbyte für Stringende
            Bytes += Texts.ShortText.Length + 1;       // 21 Bytes
            Bytes += Texts.LongText.Length + 1;        // 261 Bytes
            Bytes += Texts.Password.Length + 1;        // 9 Bytes

            for (int i = 0; i < Channels.Count; i++)   // 8 * 5 = 40 Bytes
            {
                Bytes += Channels[i].Text.Name.Length + 1;
                Bytes += Channels[i].Text.Unit1.Length + 1;
                // Unit2 counts only for digital channels; for other channels its length is
                // ignored.
                if (Channels[i].Digital) Bytes += Channels[i].Text.Unit2.Length + 1;
            }

            // Length counts .NET characters, so the total equals a byte count only where every
            // character takes one byte.
            return Bytes <= 290;
        }

        /// <summary>
        /// Deletes the channel at a given index
        /// </summary>
        /// <param name="index">Index of the channel to be deleted</param>
        public void DeleteChannel(int index)
        {
            // An index outside Channels returns without any change.
            if ((index < 0) || (index >= Channels.Count)) return;

            // After removal, numbering is rebuilt and the dependencies and derived lists are
            // refreshed from the shortened list.
            Channels.RemoveAt(index);
            UpdateChannelNumbers();
            UpdateChannelDependencies();
        }

        /// <summary>
        /// Fuehrt eine Neuzuordnung der Kanalindizies der Kanalkonfigurationen durch 
        /// </summary>
        public void UpdateChannelNumbers()
        {
            for (int i = 0; i < Channels.Count; i++)
            {
                // Index and Number both restart from the list position, so gaps left by unused
                // slots disappear: Numbers 1, 3 and 4 become 1, 2 and 3.
                Channels[i].Index = i;
                Channels[i].Number = i + 1;
            }
        }

        /// <summary>
        /// Initialisiert und fuellt die Liste der Kanäle, auf die in bestimmten Kanal-Konfigurationen verwiesen werden 
        /// kann
        /// </summary>
        public void UpdateSourceList()
        {
            // Each channel contributes its name and list index. The remaining positions up to
            // eight get their number as text and -1: three channels give three named entries, then
            // "4" to "8", eight in total. With more than eight channels no placeholders are added.
            SourceList.Clear();
            for (int i = 0; i < Channels.Count; i++)
            {
                SourceList.Add(new Tuple<string, int>(Channels[i].Text.Name, i));
            }

            for (int i = Channels.Count + 1; i <= MaxChannelCount; i++)
            {
                SourceList.Add(new Tuple<string, int>(i.ToString(), -1));
            }
        }

        /// <summary>
        /// Aktualisiert die Kanalabhängigkeiten
        /// </summary>
        public void UpdateChannelDependencies()
        {
            // UpdateDependencies runs once per channel before the source, GW321 and sniff lists
            // are rebuilt from the current Channels.
            for (int i = 0; i < Channels.Count; i++)
            {
                UpdateDependencies((ConfigChannel)Channels[i]);
            }
            UpdateSourceList();
            this.UpdateGW321Channels();
            this.SniffSourceList.Update(this.Channels);
        }

        /// <summary>
        /// Aktualisiert die Kanalabhängigkeiten für einen Impulskanal
        /// </summary>
        /// <param name="channel">Referenzkanal für Update</param>
        public void UpdateDependencies(ConfigChannel channel)
        {
            // Only impulse channels on N6 devices pass digits on. The target is every
            // calculated-flow channel with the same CalculationSource1, other than the channel
            // itself, which is told apart by Number.
            if (DevClass == DeviceClass.N6 && channel != null && channel.IsImpulse)
            {
                for (int i = 0; i < Channels.Count; i++)
                {
                    ConfigChannel config = (ConfigChannel)Channels[i];
                    if (config.IsCalculatedFlow)
                    {
                        if (config.Number != channel.Number && config.CalculationSource1 == channel.CalculationSource1)
                        {
                            config.MeasRange.Digits = channel.FlowDigits;
                            // Display digits are capped by the new measurement digits: FlowDigits
                            // 2 with display digits 3 gives display digits 2, while display digits
                            // 1 stay 1.
                            config.DisplayRange.Digits = Math.Min(config.MeasRange.Digits, config.DisplayRange.Digits);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method to fill a template data structure for P3K file operations for a given channel
        /// </summary>
        /// <param name="chindex">Channel index</param>
        /// <param name="data">Data structure to be filled</param>
        /// <returns>Data structure filled</returns>
        public ChannelParameterData FillTemplate(int chindex, ChannelParameterData data)
        {
            // A null data argument is replaced by a new instance; for an out-of-range chindex that
            // instance, or the passed one, is returned without further changes.
            if (data == null) data = new ChannelParameterData();

            if (chindex >= 0 && chindex < Channels.Count)
            {
                data.Position = chindex + 1;
                data.NummerImGeraet = Core.RangeShort(chindex + 1);

                int offset = 0;
                // The offset sums ResInBytes of all preceding channels, active or not, capped at
                // eight: preceding channels of 2 and 3 bytes give offset 5.
                for (int i = 0; i < Math.Min(MaxChannelCount, chindex); i++)
                {
                    ConfigChannel CfgChannel = (ConfigChannel)Channels[i];
                    offset += CfgChannel.Data.ResInBytes;
                }

                ConfigChannel MyChannel = (ConfigChannel)Channels[chindex];
                // Spezial1 receives the raw stored Interval2 value, without the factor 10 used by
                // the Interval2 property.
                data.Spezial1 = Module.Configuration.Interval2;
                data = MyChannel.Data.FillTemplate(data, MyChannel.Text.Unit2, offset, MyChannel.SensorType);

                // Kopplung is set only for Flow and Counter: at chindex 1, Flow gives 1 and
                // Counter gives 3; other types keep what FillTemplate left.
                switch (MyChannel.SensorType)
                {
                    case SensorType.Flow: data.Kopplung = chindex; break;
                    case SensorType.Counter: data.Kopplung = chindex + 2; break;
                }

                // Assigned after the FillTemplate call, so this offset replaces any value that
                // call may have written.
                data.OffsetImGeraet = offset;
            }

            return data;
        }

        /// <summary>
        /// Applies NORDELIX III channel data on selected channel
        /// </summary>
        /// <param name="chdata">Channel data</param>
        /// <param name="channel">Configuration channel</param>
        /// <returns>Result</returns>
        public override bool ApplyTemplate(NORDELIX3.Channel chdata, Parameterisation.Channel channel)
        {
            // Nothing happens here unless the base call succeeds; it then applies the template's
            // sensor type, active state and parameters, re-initialises the channel, and reloads
            // flow limit and sniff flag. A false return means this method changed nothing.
            if (base.ApplyTemplate(chdata, channel))
            {
                ConfigChannel MyChannel = (ConfigChannel)channel;
                MyChannel.Data.ApplyTemplate(chdata.Sensortyp, chdata.Aktiv, chdata.Parameter);
                MyChannel.Init();

                if (MyChannel.IsImpulse)
                {
                    MeasLimit FlowLimit = MyChannel.Data.GetFlowLimit(Configuration.Interval2);
                    MyChannel.FlowLimit = FlowLimit.Active ? FlowLimit.Val : double.NaN;
                }

                MyChannel.SniffAvailable = DevClass == DeviceClass.N6 && this.SCR.HwVers == 6 && this.SCR.Version == 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies device data loaded from a device file
        /// </summary>
        /// <param name="devdata">Device data</param>
        /// <param name="texts">Texts</param>
        /// <param name="channel">Target channel</param>
        /// <returns>Result of initialisation</returns>
        public override bool ApplyTemplate(DeviceStruct devdata, ChannelText texts, Parameterisation.Channel channel)
        {
            // As in the other overload, base must succeed first; here there is no Init call, only
            // flow limit and sniff flag are refreshed.
            if (base.ApplyTemplate(devdata, texts, channel))
            {
                ConfigChannel MyChannel = (ConfigChannel)channel;
                if (MyChannel.IsImpulse)
                {
                    MeasLimit FlowLimit = MyChannel.Data.GetFlowLimit(Configuration.Interval2);
                    MyChannel.FlowLimit = FlowLimit.Active ? FlowLimit.Val : double.NaN;
                }
                MyChannel.SniffAvailable = DevClass == DeviceClass.N6 && this.SCR.HwVers == 6 && this.SCR.Version == 1;
                return true;
            }
            return false;
        }

        /// <summary>Vurrent values shall be requested from device preventing the data record to be freezed</summary>
        public bool CurrentValuesNeeded
        {
            get
            {
                // True as soon as any impulse channel is visible to the user: one hidden impulse
                // channel plus a visible analog channel gives false.
                bool Result = false;
                for (int i = 0; i < Channels.Count; i++)
                {
                    ConfigChannel MyChannel = (ConfigChannel)Channels[i];
                    Result |= MyChannel.IsImpulse && MyChannel.IsVisibleForUser;
                }
                return Result;
            }
        }

        /// <summary>
        /// Sets current values for channels
        /// </summary>
        /// <param name="datarec">Channel data</param>
        public void SetCurrentValues(DataRecord datarec)
        {
            // A null record is ignored. Each channel's ADU is read at its Startindex with
            // ResInBytes, so Startindex must match the record layout, as set by PrepareChannels or
            // GetChangedValues.
            if (datarec != null)
            {
                BuildInfo Values = new BuildInfo();
                for (int i = 0; i < Channels.Count; i++)
                {
                    ConfigChannel MyChannel = (ConfigChannel)Channels[i];
                    Values.Fill(MyChannel.Data, false, Configuration.Interval2);
                    uint adu = datarec.GetAdu(MyChannel.Startindex, MyChannel.Data.ResInBytes);
                    MyChannel.Value = Values.AduToMeasVal(adu).Val;
                    // OldValue equals Value afterwards, so GetChangedValues reports no change
                    // until a value is edited.
                    MyChannel.OldValue = MyChannel.Value;
                }
            }
        }

        /// <summary>
        /// Compile a data record containing values that differ from the values at loading time
        /// </summary>
        /// <returns>Datarecord containing only ADU values of channels that were changed</returns>
        public override DataRecord GetChangedValues()
        {
            bool HasImpulses = false;
            bool Result = false;
            DataRecord Data;

            // The first pass lays active channels out one after another by ResInBytes and
            // overwrites each one's Startindex with that offset.
            int DataLength = 0;
            for (int i = 0; i < Channels.Count; i++)
            {
                ConfigChannel MyChannel = (ConfigChannel)Channels[i];
                if (MyChannel.Active)
                {
                    HasImpulses |= MyChannel.IsImpulse && MyChannel.IsVisibleForUser;
                    MyChannel.Startindex = DataLength;
                    DataLength += MyChannel.Data.ResInBytes;
                }
            }
            // A record is built only when a visible impulse channel exists and the active channels
            // take at least one byte.
            HasImpulses &= DataLength > 0;

            if (HasImpulses)
            {
                Data = new DataRecord(DataLength);
                for (int i = 0; i < Channels.Count; i++)
                {
                    ConfigChannel MyChannel = (ConfigChannel)Channels[i];
                    // Every active channel's current value is encoded, not only the changed ones;
                    // inactive channels are skipped.
                    MeasVal SetValue = new MeasVal();
                    SetValue.State = MeasValState.Valid;
                    BuildInfo Building = new BuildInfo();
                    if (MyChannel.Active)
                    {
                        // Only impulse channels count as changed, so an edit to an analog value
                        // alone still leads to a null result.
                        Result |= MyChannel.IsImpulse && MyChannel.Value.CompareTo(MyChannel.OldValue) != 0;
                        SetValue.Val = MyChannel.Value;
                        Building.Fill(MyChannel.Data, false, Configuration.Interval2);
                        uint adu = Building.MeasValToAdu(SetValue);
                        Data.SetAdu(adu, MyChannel.Startindex, MyChannel.Data.ResInBytes);
                    }
                }
                if (Result)
                {
                    return Data;
                }
            }

            // Null when there is no visible impulse channel, no active data, or no impulse value
            // differs from its OldValue.
            return null;
        }

        #endregion

        #region Specializations support

        /// <summary>Specialization</summary>
        public override NORDELIX.DL.Specialization.Specialization Specialization
        {
            get
            {
                // Each get constructs a new Specialization from DevClass and Extension; the setter
                // copies value.DevData into Extension through CopyTo.
                return new NORDELIX.DL.Specialization.Specialization(DevClass, Extension);
            }
            set
            {
                value.DevData.CopyTo(Extension, true);
            }
        }

        /// <summary>
        /// Prepares specializations supported by the device class. Retrieved parameters shall be stored at configurator.
        /// </summary>
        public void PrepareSpecializations()
        {
            // Both specializations are built from Extension whichever variant Extension.Version
            // names, each tagged with its own Variante.
            IEC = new Specialization.IEC(DevClass, new DeviceStruct(Extension));
            IEC.Variante = Variation.IEC;

            GW321 = new GW321(DevClass, new DeviceStruct(Extension));
            GW321.Variante = Variation.GW321;
        }

        /// <summary>
        /// Updates the data carried by specializations.
        /// </summary>
        public void UpdateSpecializations()
        {
            // Only the specialization matching Extension.Version is written back; edits to the
            // other one, or any other version, leave Extension unchanged here.
            switch ((Variation)Extension.Version)
            {
                case Variation.IEC: IEC.CopyDataTo(Extension); break;
                case Variation.GW321: GW321.CopyDataTo(Extension); break;
            }
        }

        /// <summary>
        /// Updates the list of channels selectable for a GW321 specialization
        /// </summary>
        public void UpdateGW321Channels()
        {
            GW321Channels.Clear();
            // The "-" entry comes first, so list positions do not match channel indices: an
            // impulse channel that stores flow, followed by an analog channel, gives "-", the
            // impulse entry, its "Q" entry, then the analog entry.
            GW321Channels.Add("-");

            for (int i = 0; i < Channels.Count; i++)
            {
                ConfigChannel Channel = (ConfigChannel)Channels[i];
                if (Channel.IsImpulse)
                {
                    // The unit in brackets is appended only when it is non-empty.
                    GW321Channels.Add(Channel.Text.Name + (string.IsNullOrEmpty(Channel.Text.Unit1) ? "" : " [" + Channel.Text.Unit1 + "]"));
                    if (Channel.StoreFlow)
                    {
                        GW321Channels.Add("Q " + Channel.Text.Name + (string.IsNullOrEmpty(Channel.Text.Unit2) ? "" : " [" + Channel.Text.Unit2 + "]"));
                    }
                }
                else
                {
                    GW321Channels.Add(Channel.NameAndUnit());
                }
            }
        }
        #endregion

        #region Battery handling

        /// <summary>
        /// Prepares battery information
        /// </summary>
        protected override void PrepareBatInfo()
        {
            // Date and capacity come from Configuration and the battery state from Variables; all
            // three can be edited.
            BatInfo.Reset();
            BatInfo.Available = true;
            BatInfo.Changeable = true;
            BatInfo.Date = Configuration.BatDate;
            BatInfo.DateIsEditable = true;
            BatInfo.State = Variables.BatState;
            BatInfo.Capacity = Configuration.BatCapacity;
        }

        /// <summary>
        /// Updates battery information
        /// </summary>
        /// <returns></returns>
        protected override bool UpdateBatInfo()
        {
            // Only a changed BatInfo is written back, and only date and capacity; the state is
            // never written, and the capacity is cast to ushort.
            if (BatInfo.Changed)
            {
                Configuration.BatDate = BatInfo.Date;
                Configuration.BatCapacity = (ushort)BatInfo.Capacity;
            }
            return true;
        }
        #endregion

        #region Device extension support

        /// <summary>
        /// Indicates the presence of a channel special parameter extension
        /// </summary>
        public bool ExtensionAvailable
        {
            get
            {
                // N6 reads the SCR ExtCfg flag, other classes the Header XKonfig flag; the setter
                // writes both.
                return IsN6 ? SCR.GetFlag(ScrFlag.ExtCfg) : Header.GetFlag(HeaderFlag.XKonfig);
            }
            set
            {
                SCR.SetFlag(ScrFlag.ExtCfg, value);
                Header.SetFlag(HeaderFlag.XKonfig, value);
            }
        }
        #endregion

        #region System configuration support

        /// <summary>Indicates whether additional options of NX supports system configuration and sniff mode</summary>
        public bool SysCfgAvailable
        {
            get
            {
                // System configuration needs an N6 with HwVers 6 and Version 2; Version 1 instead
                // has per-channel sniffing.
                return DevClass == DeviceClass.N6 && this.SCR.HwVers == 6 && this.SCR.Version == 2;
            }
        }

        /// <summary>Indicates whether system control and system configuration are loaded</summary>
        public bool SysCfgSniffLoaded
        {
            // SniffMode is N6_SysCfg exactly when SysCfgAvailable holds, so this is true when
            // system configuration is supported and already loaded.
            get { return SysCfgLoaded && SniffMode == SniffModeType.N6_SysCfg; }
        }

        /// <summary>Prepares values belonging to system channels</summary>
        private void PrepareSystemChannels()
        {
            SystemChannels.Clear();
            // Always exactly four system channels, each filled from its SysCfg slot through
            // CopyFrom and then Init.
            for (int Index = 0; Index < 4; Index++)
            {
                ConfigSystemChannel syscfg = new ConfigSystemChannel();
                syscfg.CopyFrom(SysCfg.GetChannel(Index), true);
                syscfg.Init();
                SystemChannels.Add(syscfg);
            }

            SystemChannelTypes.Clear();
            // The 16 type labels are listed for types 0 to 15, so a list position equals the type
            // value; the unit is added in brackets when there is one.
            for (int Index = 0; Index <= 15; Index++)
            {
                string name = DeviceSystemChannel.TitleByType((SystemChannelType)Index);
                string unit = DeviceSystemChannel.UnitByType((SystemChannelType)Index);
                SystemChannelTypes.Add(string.IsNullOrEmpty(unit) ? name : name + " [" + unit + "]");
            }
        }

        /// <summary>Update system configuration values</summary>
        private void UpdateSystemChannels()
        {
            // Unless the device supports system configuration and it has been loaded, SysCfg is
            // left untouched.
            if (SysCfgAvailable && SysCfgLoaded)
            {
                for (int Index = 0; Index < 4; Index++)
                {
                    SystemChannels[Index].Update();
                    SysCfg.SetChannel(Index, SystemChannels[Index]);
                }
            }
        }

        #endregion

        #region Sniff mode support

        /// <summary>Indicates whether the sniff mode is available</summary>
        public bool SniffAvailable
        {
            get
            {
                // Sniffing needs an N6 with HwVers 6 and Version 1 or 2.
                return DevClass == DeviceClass.N6 && this.SCR.HwVers == 6 && (this.SCR.Version == 1 || this.SCR.Version == 2);
            }
        }

        /// <summary>Sniff mode</summary>
        public SniffModeType SniffMode
        {
            get
            {
                if (SniffAvailable)
                {
                    // Version 1 sniffs on a measurement channel, Version 2 through the system
                    // configuration.
                    switch (this.SCR.Version)
                    {
                        case 1: return SniffModeType.N6_Channel;
                        case 2: return SniffModeType.N6_SysCfg;
                    }
                }
                return SniffModeType.None;
            }
        }

        /// <summary>Sniff mode enabled</summary>
        public bool SniffEnabled
        {
            get
            {
                if (SniffAvailable)
                {
                    switch (this.SCR.Version)
                    {
                        // Version 1 counts as enabled when a sniff channel index is set
                        // (non-negative). Version 2 checks ExtVars.SysCfgLoaded, not this class's
                        // SysCfgLoaded field, together with SysCfg.SniffActive.
                        case 1: return this.Configuration.SniffChannelIndex >= 0;
                        case 2: return this.ExtVars.SysCfgLoaded && SysCfg.SniffActive;
                    }
                }
                return false;
            }
        }

        /// <summary>Sniff level</summary>
        public PropVal SniffLevel
        {
            get
            {
                // When sniffing is unavailable the freshly reset PropVal is returned.
                PropVal Result = new PropVal(); Result.Reset();
                if (SniffAvailable)
                {
                    Result.Available = true;
                    Result.State = SniffEnabled;

                    DeviceChannel Channel;
                    int ChannelIndex = -1;
                    switch (this.SCR.Version)
                    {
                        case 1:
                            // In Version 1 the level is the selected channel's OptVal converted to
                            // an analog value, and only when the index is within 0 to 7.
                            ChannelIndex = Configuration.SniffChannelIndex;
                            if (ChannelIndex >= 0 && ChannelIndex < MaxChannelCount)
                            {
                                Channel = Configuration.GetChannel(ChannelIndex);
                                Result.Float = Channel.AduToAnalogVal(Channel.OptVal);
                            }
                            break;
                        case 2:
                            Result.Float = SysCfg.SniffLevel;
                            // SniffSource is one-based, so 3 selects slot 2, and 0 gives -1, which
                            // skips the digits and unit below.
                            ChannelIndex = SysCfg.SniffSource - 1;
                            break;

                    }

                    // Digits come from DigitsU; the unit is taken only for non-digital channels.
                    if (ChannelIndex >= 0 && ChannelIndex < MaxChannelCount)
                    {
                        Channel = Configuration.GetChannel(ChannelIndex);
                        Result.Int32 = Channel.DigitsU;
                        if (!Channel.Digital) Result.Text = Configuration.GetChannelText(ChannelIndex).Unit1;
                    }
                }
                return Result;
            }
            set
            {
                if (SniffAvailable)
                {
                    switch (this.SCR.Version)
                    {
                        case 1:
                            // Only value.Float is used: the channel's conversion turns it into an
                            // ADU, the current OptVal is passed as the second argument, and the
                            // channel is written back. State, Int32 and Text of the value are
                            // ignored.
                            int ChannelIndex = Configuration.SniffChannelIndex;
                            DeviceChannel Channel = Configuration.GetChannel(ChannelIndex);
                            Channel.OptVal = Channel.AnalogValToAdu(value.Float, Channel.OptVal);
                            Configuration.SetChannel(ChannelIndex, Channel);
                            break;
                        case 2:
                            // Version 2 stores the float directly in SysCfg.
                            SysCfg.SniffLevel = value.Float;
                            break;
                    }
                }
            }
        }

        /// <summary>Source data for a sniff channel</summary>
        public class SniffSourceInfo
        {
            /// <summary>Channel number starting with 1, 0 means no source assigned</summary>
            public int Number;

            /// <summary>Detail information showing the number (if source assigned), the name and the unit</summary>
            public string Detail
            {
                get
                {
                    // Number 0 gives "-"; otherwise the result reads like "3 - Name [Unit]", with
                    // the brackets left out when Unit is empty.
                    return Number == 0 ? "-" : Number.ToString() + " - " + Name + (Unit == "" ? "" : " [" + Unit + "]");
                }
            }

            /// <summary>Name of source</summary>
            public string Name = "";

            /// <summary>Unit of source</summary>
            public string Unit = "";

            /// <summary>Digits of the source</summary>
            public int Digits = -1;
        }

        /// <summary>Source list for sniff channel selection</summary>
        public class SniffSourceInfos
        {
            /// <summary>Source items</summary>
            public List<SniffSourceInfo> Items;

            /// <summary>Item details</summary>
            public List<string> Details;

            /// <summary>Public constructor</summary>
            public SniffSourceInfos()
            {
                // Update keeps Details parallel to Items, one text per item at the same index.
                Items = new List<SniffSourceInfo>();
                Details = new List<string>();
            }

            /// <summary>Update the source list</summary>
            /// <param name="channels">Channel configuration source</param>
            public void Update(List<NORDELIX.DL.Parameterisation.Channel> channels)
            {
                // The first item stays empty (Number 0), so index 0 always means no source. Each
                // channel's Number is its list position plus one, not its configured Number.
                Items.Clear();
                Items.Add(new SniffSourceInfo());

                for (int Index = 0; Index < channels.Count; Index++)
                {
                    ConfigChannel Channel = (ConfigChannel)channels[Index];
                    SniffSourceInfo SourceInfo = new SniffSourceInfo();
                    SourceInfo.Number = Index + 1;
                    SourceInfo.Name = Channel.Text.Name;

                    switch (Channel.SensorType)
                    {
                        case SensorType.Impulse:
                            // Impulse channels use the flow unit and digits when ImpulseFlow is
                            // set, and the volume ones otherwise. Status channels show
                            // "Unit1/Unit2", with 0 and 1 for empty parts (empty Unit1 and "on"
                            // give "0/on"), and have no digits.
                            SourceInfo.Unit = Channel.Data.ImpulseFlow ? Channel.Text.Unit2 : Channel.Text.Unit1;
                            SourceInfo.Digits = Channel.Data.ImpulseFlow ? Channel.Data.DigitsQ : Channel.Data.DigitsV;
                            break;
                        case SensorType.Status:
                            SourceInfo.Unit = (Channel.Text.Unit1 == "" ? "0" : Channel.Text.Unit1) + "/" + (Channel.Text.Unit2 == "" ? "1" : Channel.Text.Unit2);
                            SourceInfo.Digits = 0;
                            break;
                        default:
                            SourceInfo.Unit = Channel.Text.Unit1;
                            SourceInfo.Digits = Channel.Data.DigitsU;
                            break;
                    }

                    Items.Add(SourceInfo);
                }

                Details.Clear();
                // Details is rebuilt after Items, so each detail text sits at the same index as
                // its item.
                for (int Index = 0; Index < Items.Count; Index++) Details.Add(Items[Index].Detail);
            }

            /// <summary>Gets the source number for channel configuration</summary>
            /// <param name="index">Index of source list</param>
            /// <returns>Source that corresponds to the given index</returns>
            public int GetSource(int index)
            {
                // An index outside Items gives 0, the same as the no-source entry.
                if (index < 0 || index >= Items.Count) return 0;
                return Items[index].Number;
            }

            /// <summary>Gets the source index for the given source</summary>
            /// <param name="source">Source number</param>
            /// <returns>Index of source number</returns>
            public int GetIndex(int source)
            {
                // Returns the first item with that number; an unknown source maps to 0, the "-"
                // entry.
                for (int Index = 0; Index < Items.Count; Index++)
                {
                    if (Items[Index].Number == source) return Index;
                }
                return 0;
            }

            /// <summary>Gets the source digits</summary>
            /// <param name="source">Source number</param>
            /// <returns>Source digits</returns>
            public int GetDigits(int source)
            {
                // An unknown source gives -1, and so does source 0, which matches the empty first
                // item.
                for (int Index = 0; Index < Items.Count; Index++)
                {
                    if (Items[Index].Number == source) return Items[Index].Digits;
                }
                return -1;
            }

            /// <summary>Gets the source unit</summary>
            /// <param name="source">Source number</param>
            /// <returns>Source unit</returns>
            public string GetUnit(int source)
            {
                // An unknown source gives an empty unit, as does source 0.
                for (int Index = 0; Index < Items.Count; Index++)
                {
                    if (Items[Index].Number == source) return Items[Index].Unit;
                }
                return "";
            }
        }
        #endregion

        #region Calibration overlay

        /// <summary>Linearisation access</summary>
        public override DeviceCalibration DeviceCalibration
        {
            get
            {
                // Returns the Linearisation record itself; the setter fills that existing object
                // through CopyFrom instead of replacing it.
                return Linearisation;
            }
            set
            {
                Linearisation.CopyFrom(value, true);
            }
        }

        /// <summary>
        /// Returns the channel calibration related to the calibration configuration
        /// </summary>
        /// <param name="channel">Current channel</param>
        /// <returns>Channel calibration</returns>
        public ChannelCalibration GetCalibration(ConfigChannel channel)
        {
            // The result is sized for MaxChannelCount points and filled from the channel's
            // CalibrationIndex, MeasRange and ResInADU.
            ChannelCalibration Result = new ChannelCalibration(MaxChannelCount);

            Result.SetLinearisation(channel.CalibrationIndex, channel.MeasRange, channel.Data.ResInADU, this.Linearisation);

            return Result;
        }

        /// <summary>
        /// Sets the channel calibration for a given channel
        /// </summary>
        /// <param name="channel">Current channel</param>
        /// <param name="lin">Channel calibration</param>
        public void SetCalibration(ConfigChannel channel, ChannelCalibration lin)
        {
            // Any exception inside is caught and discarded: Linearisation keeps whatever was
            // written up to that point, and the caller gets no indication.
            try
            {
                // A negative CalibrationIndex writes nothing.
                int cal_index = channel.CalibrationIndex;
                if (cal_index >= 0)
                {
                    bool Empty = true;
                    ushort ActualValue;
                    ushort TargetValue;
                    // At most eight points are written; point i goes to ADU positions 2i (actual)
                    // and 2i + 1 (target), so point 2 uses positions 4 and 5. Positions of points
                    // at or beyond lin.Count are not cleared by this loop.
                    for (int i = 0; i < Math.Min(MaxChannelCount, lin.Count); i++)
                    {
                        CalibrationPoint MyPoint = lin.Items[i];
                        ActualValue = MyPoint.ActualAsAdu16(channel.MeasRange, channel.Data.ResInADU);
                        this.Linearisation.SetAdu(cal_index, 2 * i, ActualValue);
                        // Empty stays true only if every written value is zero; an all-zero input
                        // leaves the table as written, without padding.
                        Empty &= ActualValue == 0;
                        TargetValue = MyPoint.TargetAsAdu16(channel.MeasRange, channel.Data.ResInADU);
                        this.Linearisation.SetAdu(cal_index, 2 * i + 1, TargetValue);
                        Empty &= TargetValue == 0;
                    }

                    // Not empty - pad unused points with the maximum ADU value
                    if (!Empty)
                    {
                        // Walks back from the last point and stops at the last used pair, so genuine
                        // zero points stay.
                        for (int i = MaxChannelCount - 1; i >= 0; i--)
                        {
                            // Example: three points are written and pairs 3 to 7 already hold
                            // zeros, so all five get padded with ResInADU. If pair 7 still holds a
                            // non-zero pair, the walk stops at once and nothing is padded.
                            ActualValue = this.Linearisation.GetAdu(cal_index, 2 * i);
                            TargetValue = this.Linearisation.GetAdu(cal_index, 2 * i + 1);
                            if (ActualValue == 0 && TargetValue == 0)
                            {
                                // ResInADU is cast to ushort for both the actual and target values
                                // of the padded pair.
                                this.Linearisation.SetAdu(cal_index, 2 * i, (ushort)channel.Data.ResInADU);
                                this.Linearisation.SetAdu(cal_index, 2 * i + 1, (ushort)channel.Data.ResInADU);
                            }
                            else
                                break;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>Saves the calibration configuration</summary>
        public void SaveCalibration()
        {
            // Overwrites any earlier snapshot; CalibrationChanged is not touched.
            calibrationbackup.CopyFrom(this.Linearisation, true);
        }

        /// <summary>Restores the calibration configuration</summary>
        public void RestoreCalibration()
        {
            // Copies the snapshot back into the existing Linearisation object; CalibrationChanged
            // is not touched here either.
            this.Linearisation.CopyFrom(calibrationbackup, true);
        }
        #endregion
    }
}

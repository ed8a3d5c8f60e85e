/*
 * Wraps one data logger: an identity, a shared Control, a device object chosen by device class,
 * the Storages it reads into and writes from, and general program and file details. Almost every
 * operation hands off to Device, passing Storages.Data or Storages.Evaluation, so Device must
 * match the device class before reading, loading or evaluating. File loading first fixes the
 * device class from the file version, then dispatches by extension through a StoreAssistant that
 * is created lazily and reused across a FirstFile…LastFile sequence. Evaluation builds an
 * Assistant from the device's channel list and the stored settings, and FinishEvalution writes it
 * back.
 */
using System;
using System.Collections.Generic;

using NORDELIX.DL.Device;
using NORDELIX.DL.Storage;
using NORDELIX.DL.IOUtils;
using NORDELIX.DL.Evaluation;
using NORDELIX.Sys;

namespace NORDELIX.DL
{
    public class Logger
    {
        /// <summary>
        /// Logical address of the logger, copied into every name plate and used as the source part
        /// of DevIdentifier.
        /// </summary>
        public LoggerID ID;
        /// <summary>
        /// A single Control instance is passed to every device object this class creates, so
        /// cancellation and command settings carry over when Device is replaced.
        /// </summary>
        public Control Control;
        /// <summary>
        /// Starts as the base Datalogger and is replaced by a class-specific subclass through the
        /// DevClass setter.
        /// </summary>
        public Datalogger Device;
        public Storages Storages;

        public LoggerVariables General;

        /// <summary>
        /// Created on the first LoadFromFile call and kept afterwards, because its state must span
        /// several files of one load sequence.
        /// </summary>
        StoreAssistant StoreAssistant;


        #region Constructing, Disposing

        public Logger()
        {
            ID.Reset();
            Initialize();
        }

        public Logger(LoggerID AID)
        {
            ID = AID;
            Initialize();
        }

        /// <summary>
        /// The order matters: Initialize must create Device first, and setting DevClass may then
        /// replace it, so both templates are applied only after that, to the device object that
        /// remains.
        /// </summary>
        public Logger(NamePlate nameplate, DeviceDataTemplate devicedata, Storages storages)
        {  
            Initialize(storages);
            ID = nameplate.ID;
            this.DevClass = nameplate.DevClass;
            if (devicedata != null) Device.ApplyTemplate(devicedata);
            // Applied after the optional devicedata template, to the same device object.
            Device.ApplyTemplate(nameplate.ExtDevInfo);
            General.ProgVersion = nameplate.Version;
            General.ProgSerialNumber = nameplate.ProgSerialNumber;
            General.FileVersion = nameplate.FileVersion;
            General.FileDate = nameplate.FileDate;
            General.FilePath = nameplate.FilePath;
            General.PrgMeasData = nameplate.PrgMeasData;
            Control.CommandBaud = nameplate.CommandBaud;
            Control.CommandOptions = nameplate.CommandOptions;
            Device.Common.MeasTimeOffset = nameplate.MeasTimeOffset;
            Device.Common.DevTimeDifference = nameplate.DevTimeDifference;
        }

        /// <summary>
        /// Device is built on the same Control; a null storages argument gives a new, empty
        /// Storages.
        /// </summary>
        void Initialize(Storages storages = null)
        {
            Control = new();
            Device = new(Control);
            Storages = storages ?? new();
            General = new();
        }
        #endregion

        /// <summary>
        /// Only raises the flag on the shared Control that long-running device operations see, and
        /// swallows any exception the setter throws.
        /// </summary>
        public void Cancel()
        {
            try
            {
                Control.IsCancelled = true;
            }
            catch { }
        }

        #region ClassProfiles

        public DeviceClass DevClass
        {
            get => Device.DevClass;
            // Setting the class already in use does nothing, so the existing device object and its
            // data are kept.
            set
            {
                if (Device.DevClass != value)
                {
                    // Going from N5 to N6 or back only relabels the existing NX object; every
                    // other change builds a new device object on the same Control and drops the
                    // old one. Example: with an I3 device, setting N6 creates a new NX Datalogger
                    // tagged N6; with an N5 device it keeps the object and changes its DevClass
                    // only.
                    switch (value)
                    {
                        case DeviceClass.N5:    // NORDELIX.DL.NX.Datalogger
                            if (Device.DevClass == DeviceClass.N6)
                                Device.DevClass = DeviceClass.N5;   // Umaden von N6 auf N5
                            else
                                Device = new NORDELIX.DL.NX.Datalogger(Control);
                            break;
                        case DeviceClass.N6:    // NORDELIX.DL.NX.Datalogger
                            if (Device.DevClass == DeviceClass.N5)
                                Device.DevClass = DeviceClass.N6;	// Umaden von N5 auf N6
                            else
                                Device = new NORDELIX.DL.NX.Datalogger(Control) { DevClass = DeviceClass.N6 };
                            break;
                        case DeviceClass.N7:    // NORDELIX.DL.N7.Datalogger
                        case DeviceClass.MPK:
                            // An N7 device already in place is kept, as it reports N7 for MPK too.
                            if (!(Device is NORDELIX.DL.N7.Datalogger))
                                Device = new NORDELIX.DL.N7.Datalogger(Control);
                            break;
                        case DeviceClass.I3:    // NORDELIX.DL.iModem.Datalogger
                            Device = new NORDELIX.DL.iModem.Datalogger(Control);
                            break;
                        case DeviceClass.LoRa:  // NORDELIX.DL.LoRaWan.Datalogger
                            Device = new NORDELIX.DL.LoRaWan.Datalogger(Control);
                            break;
                        case DeviceClass.iSens: // NORDELIX.DL.iSens.Datalogger
                            Device = new NORDELIX.DL.iSens.Datalogger(Control);
                            break;
                        // Any class not listed, unknown included, falls back to the base
                        // Datalogger.
                        default:
                            Device = new Datalogger(Control);    // basic class
                            break;
                    }
                }
            }
        }
        #endregion

        #region DeviceInfos

        public string DevName { get { return Device.DevName; } }

        public string DevLabel { get { return Device.DevLabel; } }

        public string SerialNumber { get { return Device.SerialNumber; } }

        /// <summary>
        /// The source and class identifiers are joined with no separator, then the serial number
        /// and the structure string follow, each after a space; for example "A" + "N7" + " 123 " +
        /// "S" gives "AN7 123 S".
        /// </summary>
        public string DevIdentifier
        {
            get
            {
                return
                Core.LoggerSourceIdentifier(ID.Source) + Core.DeviceClassIdentifier(Device.DevClass) +
                " " + Device.SerialNumber + " " + Device.StructureString;
            }
        }
        #endregion

        /// <summary>
        /// Erzeugt einen Schnapschuß (Kopie) des aktuellen Geräteprofils
        /// </summary>
        /// <param name="current">existierendes Exemplar, das wiederverwendet wird</param>
        /// <returns>Als Schnapschuß geQuelltes (=kopiertes) Namensschild, das in der aktuellen Struktur
        /// die logische Adresse ID, den aktuell verwendeten Verbindungstyp und alle übrigen, an der
        /// elektronischen Identifikation (EID) hängenden Geräteinformation widerspiegelt. Die Kopie ist
        /// dann von einer späteren Veränderung am Objekt im Speicher unabhängig.</returns>
        public NamePlate GetNamePlate(NamePlate current = null)
        {
            // The class passed here only seeds a new instance; ID and DevClass are set from this
            // logger right after.
            NamePlate nameplate = current ?? new(ID, DeviceClass.unknown);
            nameplate.ID = ID;
            nameplate.DevClass = DevClass;
            nameplate.DevLabel = Device.DevLabel;
            nameplate.SerialNumber = Device.SerialNumber;
            nameplate.Version = Device.Version;
            nameplate.Firmware = Device.Firmware;
            nameplate.ProdDate = Device.ProdDate;
            nameplate.DevMemory = Device.DevMemory;
            nameplate.UsedMemory = Device.UsedMemory;
            nameplate.FreeMemory = Device.FreeMemory;
            nameplate.Battery.State = Device.BatState;
            nameplate.Battery.Date = Device.BatDate;
            nameplate.Battery.Mode = Device.BatMode;
            nameplate.Battery.Empty = Device.BatEmpty;
            nameplate.LongText = Device.LongText;
            nameplate.ShortText = Device.ShortText;
            nameplate.Password = Device.Password;
            nameplate.Sensors = Device.Sensorlabel;
            nameplate.DevIdentifier = DevIdentifier;
            nameplate.Interval1 = Device.Interval1;
            nameplate.Interval2 = Device.Interval2;
            nameplate.Interval3 = Device.Interval3;
            nameplate.PrgMeasData = General.PrgMeasData;
            nameplate.DevMeasData = Device.MeasDataInfo;
            // Cleared first so that a reused name plate does not pile up entries; afterwards it
            // holds one Prop for each PropID value.
            nameplate.Properties.Clear();
            foreach (PropID prop in Enum.GetValues(typeof(PropID)))
            {
                Prop prop_ = new() { ID = prop, State = Device.GetPropState(prop) };
                nameplate.Properties.Add(prop_);
            }
            nameplate.ProgVersion = NORDELIX.Sys.Core.CreateVersion(General.ProgVersion);
            nameplate.ProgSerialNumber = General.ProgSerialNumber;
            nameplate.FileVersion = NORDELIX.Sys.Core.CreateVersion(General.FileVersion);
            nameplate.FileDate = General.FileDate;
            nameplate.FilePath = General.FilePath;
            nameplate.CommandBaud = Control.CommandBaud;
            nameplate.CommandOptions = Control.CommandOptions;
            nameplate.MeasTimeOffset = Device.Common.MeasTimeOffset;
            nameplate.DevTimeDifference = Device.Common.DevTimeDifference;
            // The current ExtDevInfo is handed to the device, and its return value is stored back
            // as the name plate's ExtDevInfo.
            nameplate.ExtDevInfo = Device.FillTemplate(nameplate.ExtDevInfo);
            return nameplate;
        }

        public bool Enabled(PropID id)
        {
            return Device.Enabled(id);
        }

        public Configurator PrepareParameterisation()
        {
            return Device.PrepareParameterisation();
        }

        public bool SendAndApplyParameterisation(ref List<Parameterisation.Info> parameter)
        {
            return Device.SendAndApplyParameterisation(ref parameter);
        }

        /// <summary>
        /// Without a ready communication link no read is tried and an Error result with no message
        /// comes back. After a read, PrgMeasData is refreshed from the data storage so that
        /// MeasDataAvailable reflects it.
        /// </summary>
        public ReadData.Result ReadDataFromDevice(ReadData.Options AOptions)
        {
            if (Control.CommReady)
            {
                // Must run before the device call so that Cancel can stop this read.
                Control.PrepareCancelableProcess();
                ReadData.Result result = Device.ReadData(AOptions, Storages.Data);
                General.PrgMeasData = Storages.Data.MeasData.PrgInfo;
                return result;
            }
            return new ReadData.Result { ErrorCode = ReadData.ErrorCode.Error };
        }

        public bool ReadTestPhasesFromDevice()
        {
            if (Control.CommReady)
            {
                Control.PrepareCancelableProcess();
                return Device.ReadTestPhases(Storages.Data);
            }
            return false;
        }

        #region ImportExport

        /// <summary>
        /// Depends on General.PrgMeasData, which is refreshed only after ReadDataFromDevice and
        /// LoadFromFile.
        /// </summary>
        public bool MeasDataAvailable => General.PrgMeasData.Available;

        public Result LoadFromFile(File file, LoadOptions options)
        {
            return LoadFromFile(file, options, Storages);
        }

        /// <summary>
        /// The first phase works out the file version and switches DevClass to match it, so the
        /// fitting device object handles the load; a failure there returns at once without touching
        /// StoreAssistant. The second phase always ends in FinishLoading, even after an exception,
        /// so the last file of a sequence still closes the inserts.
        /// </summary>
        public Result LoadFromFile(File file, LoadOptions options, Storages storages)
        {
            Result result;
            try
            {
                if (file.Version.IsUndetermined)
                    file.DetermineVersion(options.Select);
                // A file whose version yields device class 0 is not a logger file.
                if ((file.Version.DevClass == 0))
                    return new Result { ErrorCode = ErrorCode.WrongType };
                if (!Core.SupportedDeviceClass(file.Version.DevClass))
                    return new Result { ErrorCode = ErrorCode.WrongDevClass, ErrorMsg = Core.DeviceClassName(file.Version.DevClass, null)};
                DevClass = file.Version.DevClass;
            }
            catch (Exception e)
            {
                return new Result { ErrorCode = ErrorCode.Error, ErrorMsg = e.Message };
            }

            StoreAssistant ??= new StoreAssistant(this);
            StoreAssistant.PrepareLoading(options, storages);
            // Default result: an extension that matches no case below ends as WrongType.
            result = new Result { ErrorCode = ErrorCode.WrongType };

            try
            {
                // For the first file of a sequence, the program version and file date are marked
                // not applicable (0.0 and -1 ticks), and the file version and path describe this
                // file.
                if (options.FirstFile)
                {
                    General.ProgVersion = new(0, 0); // not applicable
                    General.FileVersion = Core.CreateVersion(file.Version.Main, file.Version.Sub, file.Version.Type);
                    General.FileDate.Ticks = -1;    // date/time not applicable
                    General.FilePath = file.FullName;
                }
                // Lower-cased, so ".KFG" is handled like ".kfg".
                switch (file.Extension.ToLower())
                {
                    case ".nordelix":
                        // A .nordelix file may hold MMC content, which only the device class can
                        // read.
                        if (!Device.IsMmcFile(file.Version))
                            result = LoadFromNordelixFile(file, options);
                        else
                            result = Device.LoadFromMmcFile(file, options, storages?.Data, ref StoreAssistant.MeasData);
                        break;
                    case ".pwj":
                        result = LoadFromNordelixFile(file, options);
                        break;
                    case ".kfg":
                        // StoreAssistant.MeasData is passed by ref so that the device can create
                        // or replace the build-and-store assistant that FinishLoading later
                        // finishes.
                        result = Device.LoadFromKfgFile(file, options, storages?.Data, ref StoreAssistant.MeasData);
                        break;
                    case ".cfg":
                        result = Device.LoadFromCfgFile(file, options, storages?.Data, ref StoreAssistant.MeasData);
                        break;
                }
            }
            catch (Exception e)
            {
                result.ErrorCode = ErrorCode.Error;
                result.ErrorMsg = e.Message;
            }

            StoreAssistant.FinishLoading(options);
            // Read from the logger's own Storages, not from the storages argument.
            General.PrgMeasData = Storages.Data.MeasData.PrgInfo;
            return result;
        }

        /// <summary>
        /// Only main versions 2 and 3 can be read; each call uses a fresh file assistant that
        /// writes through the shared StoreAssistant.
        /// </summary>
        Result LoadFromNordelixFile(File file, LoadOptions options)
        {
            switch (file.Version.Main)
            {
                case 2:
                    NORDELIX2.FileAssistant assistant2 = new();
                    return assistant2.Load(file, StoreAssistant);
                case 3:
                    NORDELIX3.FileAssistant assistant3 = new();
                    return assistant3.Load(file, StoreAssistant);
                default:
                    return new Result { ErrorCode = ErrorCode.WrongType };
            }
        }

        public Result SaveToFile(File file) => SaveToFile(file, new SaveOptions());

        public Result SaveToFile(File file, SaveOptions options)
        {
            return SaveToFile(file, options, Storages);
        }

        public Result SaveToFile(File file, SaveOptions options, Storages storages)
        {
            try
            {
                // Called before any branch, so Cancel can stop every kind of save.
                Control.PrepareCancelableProcess();
                // .cfg and .eep always go to the device; any other extension goes to the device
                // only when options.MMC is set, and otherwise falls through to the Nordelix
                // format.
                switch (file.Extension.ToLower())
                {
                    case ".cfg":
                        return Device.SaveAsCfgFile(file, options, storages.Data);
                    case ".eep":
                        return Device.SaveAsEepFile(file, options, storages.Data);
                    default:
                        if (options.MMC)
                            return Device.SaveAsMmcFile(file, options, storages.Data);
                        break;
                }
                return SaveAsNordelixFile(file, options, storages);
            }
            catch (System.Exception e)
            {
                return new Result { ErrorCode = ErrorCode.Error, ErrorMsg = e.Message };
            }
        }

        /// <summary>
        /// Only version 3 can be written, while loading also accepts version 2; any other
        /// NordelixVersion returns WrongType.
        /// </summary>
        Result SaveAsNordelixFile(File file, SaveOptions options, Storages storages)
        {
            if (options.NordelixVersion == 3)
            {
                NORDELIX3.FileAssistant assistant = new();
                return assistant.Save(this, file, options, storages);
            }
            return new Result { ErrorCode = ErrorCode.WrongType };
        }
        #endregion

        public Assistant PrepareOnlineMode()
        {
            return PrepareOnlineMode(Storages.Evaluation, false);
        }

        public Assistant PrepareOnlineMode(bool AMillisecondmode)
        {
            return PrepareOnlineMode(Storages.Evaluation, AMillisecondmode);
        }

        public Assistant PrepareOnlineMode(StorageBase AStorage)
        {
            return PrepareOnlineMode(AStorage, false);
        }

        /// <summary>
        /// The evaluation assistant is built before the device is switched to online mode; the
        /// shorter overloads use Storages.Evaluation and no millisecond mode.
        /// </summary>
        public Assistant PrepareOnlineMode(StorageBase AStorage, bool AMillisecondmode)
        {
            Assistant assistant = PrepareEvaluation(AStorage);
            Device.PrepareOnlineMode(AMillisecondmode);
            return assistant;
        }

        public Assistant PrepareEvaluation()
        {
            return PrepareEvaluation(Storages.Evaluation);
        }

        /// <summary>
        /// With a null storage, the assistant keeps only what the device and Storages.Data provide.
        /// Order matters: stored channel settings go on top of the device channels before the
        /// linked-channel info is updated, and parameters are loaded before they are validated.
        /// </summary>
        public Assistant PrepareEvaluation(StorageBase storage)
        {
            Assistant assistant = new(this);
            List<ChannelInfo> channelinfos = Device.CreateChannelInfos();
            assistant.InitChannels(channelinfos);
            storage?.LoadChannels(assistant.Channels, new LoadArgs());
            assistant.UpdateLinkedChannelsInfos();
            // Chapters always come from the logger's own measurement time ranges, whatever storage
            // is passed; with no Data the list is null.
            List<MeasData.TimeRange> timeRanges = Storages.Data?.MeasData.GetTimeRanges();
            assistant.InitChapters(timeRanges);
            storage?.LoadChapters(assistant.Chapters, new LoadArgs());
            storage?.LoadParameters(assistant);
            assistant.ValidateParameters();
            assistant.TimeWithMilliseconds = Enabled(PropID.TimeWithMSecs);
            storage?.LoadHeadLines(assistant.HeadLines);     // recreate and load from storage
            storage?.LoadAnnotations(assistant.Annotations);     // recreate and load from storage
            return assistant;
        }

        public void FinishEvalution(Assistant assistant)
        {
            FinishEvalution(assistant, Storages.Evaluation);
        }

        /// <summary>
        /// Writes back what PrepareEvaluation loaded from the same kind of storage; a null storage
        /// saves nothing.
        /// </summary>
        public void FinishEvalution(Assistant assistant, StorageBase storage)
        {
            storage?.SaveParameters(assistant);
            storage?.SaveChannels(assistant.Channels);
            storage?.SaveChapters(assistant.Chapters);
            storage?.SaveHeadLines(assistant.HeadLines);
            storage?.SaveAnnotations(assistant.Annotations);
        }

        /// <summary>
        /// Follows the selection sequence PrepareSelection, GetFirstSelected, GetNextSelected until
        /// null, then FinishSelection, and builds each list entry with the TestPhase constructor
        /// from the selected phase. An exception part way through skips FinishSelection.
        /// </summary>
        public List<TestPhase> GetTestPhases(TimeRange timerange)
        {
            List<TestPhase> list = [];
            Storages.Data.TestPhases.PrepareSelection(timerange);
            TestPhase testPhase = Storages.Data.TestPhases.GetFirstSelected();
            while (testPhase != null)
            {
                list.Add(new TestPhase(testPhase));
                testPhase = Storages.Data.TestPhases.GetNextSelected();
            }
            Storages.Data.TestPhases.FinishSelection();
            return list;
        }

        #region Extended Functionalities and Co.

        // Auswahl der für die auschließliche Verwendung mit Extensible Datalogger vorgesehenen Funktionsbereiche
        public bool ExtensionAvailable => Device.ExtensionAvailable;
        // Auswahl der Funktionsbereiche für die Zuordnung von individuellenen Meßwertkanalbezeichnungen
        public bool TestParameterAvailable => Device.TestParameterAvailable;

        /// <summary>
        /// Another name for TestParameterAvailable.
        /// </summary>
        public bool Iec => TestParameterAvailable;

        #endregion

        #region Logbook

        public Logbook.Assistant PrepareLogBookWork()
        {
            return Device.CreateLogBookAssistant(Storages.Data);
        }
        #endregion

        public void InitSimLogger()
        {
            Device.InitSimLogger(Storages.Data);
        }
    }
}

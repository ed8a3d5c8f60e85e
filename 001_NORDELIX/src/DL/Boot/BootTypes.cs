/*
 * Supports a device firmware update. Assistant holds a Parameter set and a BootFileInfo and walks
 * through the steps: PrepareWork resets the parameters, copies values from the device and
 * validates them against the remembered per-boot-class directories and speeds. GetFileInfo and
 * ReadFile then locate and load the file. IdentityCheck, ReadCurrentValues, SendUpdate,
 * SendCurrentValues and Restart talk to the Datalogger. Many Assistant members are virtual and
 * return neutral defaults in this base class, and the base SendUpdate overload reports an
 * unsupported device. Result turns an ErrorCode into localized text, and BootClassInfos lists boot
 * classes with their subversion titles.
 */
using System;
using System.Collections.Generic;
using System.IO;

using NORDELIX.Com;
using NORDELIX.DL.IOUtils;
using NORDELIX.DL.Device;
using NORDELIX.DL.Parameterisation;
using NORDELIX.Sys;

using File = NORDELIX.DL.IOUtils.File;

namespace NORDELIX.DL.Boot {
    /// <summary>
    /// Wraps one ErrorCode; Success is a view of whether that code is OK.
    /// </summary>
    public class Result {
        public ErrorCode ErrorCode;

        public Result(ErrorCode errorcode = ErrorCode.OK) {
            ErrorCode = errorcode;
        }

        public bool Success {
            get { return ErrorCode == ErrorCode.OK; }
            // Setting true forces OK; setting false only replaces OK with the generic Error, so a
            // specific code such as FileNotFound is kept.
            set { if (value) ErrorCode = ErrorCode.OK; else if (ErrorCode == ErrorCode.OK) ErrorCode = ErrorCode.Error; }
        }

        /// <summary>
        /// Failure texts get the numeric code appended, e.g. a code with value 7 yields the text
        /// plus " [E7]"; OK, Cancelled and Skipped carry no number, Skipped reuses the cancel text,
        /// and unlisted codes fall back to the generic error title.
        /// </summary>
        public static string ErrorMessage(ErrorCode error) {
            var ecode = " [E" + ((int)error).ToString() + "]";
            string ret;
            switch (error) {
                case ErrorCode.OK: ret = Localization.Text(IDS.Ok); break;
                case ErrorCode.Cancelled: ret = Localization.Text(IDS.Abbruch_durch_Benutzer); break;
                case ErrorCode.Skipped: ret = Localization.Text(IDS.Abbruch_durch_Benutzer); break;
                case ErrorCode.UnsupportedDevice: ret = Localization.Text(IDS.BootError_DeviceClass) + ecode; break;
                case ErrorCode.InvalidParameters: ret = Localization.Text(IDS.BootError_Parameters) + ecode; break;
                case ErrorCode.InvalidHardware: ret = Localization.Text(IDS.BootError_Hardware) + ecode; break;
                case ErrorCode.IdentityCheckFailed: ret = Localization.Text(IDS.BootError_IdentityCheck) + ecode; break;
                case ErrorCode.InvalidFileName: ret = Localization.Text(IDS.BootError_FileName) + ecode; break;
                case ErrorCode.FileNotFound: ret = Localization.Text(IDS.DateiNichtGefunden) + ecode; break;
                case ErrorCode.WrongFileSize: ret = Localization.Text(IDS.BootError_FileSize) + ecode; break;
                case ErrorCode.ReadFileError: ret = Localization.Text(IDS.Dateilesefehler) + ecode; break;
                case ErrorCode.NoAnswer: ret = Localization.Text(IDS.GeraetAntwortetNicht) + ecode; break;
                case ErrorCode.Rejected: ret = Localization.Text(IDS.BootError_Rejected) + ecode; break;
                case ErrorCode.SendError: ret = Localization.Text(IDS.FehlerBeimSendenVonDaten) + ecode; break;
                case ErrorCode.ReceiveError: ret = Localization.Text(IDS.FehlerBeimEmpfangVonDaten) + ecode; break;
                case ErrorCode.TransferError: ret = Localization.Text(IDS.FehlerBeimUebertragenDerDaten) + ecode; break;
                case ErrorCode.InvalidAddress: ret = Localization.Text(IDS.UngueltigeAdresse) + ecode; break;
                case ErrorCode.InvalidData: ret = Localization.Text(IDS.Datenfehler) + ecode; break;
                default: ret = Localization.Text(IDS.Fehlertitel) + ecode; break;
            }
            return ret;
        }

        public string AsString() {
            return ErrorMessage(ErrorCode);
        }
    }

    /// <summary>
    /// One remembered directory for a pair of boot class and subversion.
    /// </summary>
    public class BootDirectory {
        public DeviceBootClass BootClass = DeviceBootClass.unknown;
        public int SubVersion;
        public string Directory = "";

        public BootDirectory() {
        }

        public BootDirectory(BootDirectory source) {
            if (source != null) {
                BootClass = source.BootClass;
                SubVersion = source.SubVersion;
                Directory = source.Directory;
            }
        }
    }

    public class BootDirectories {
        public List<BootDirectory> Items;

        public BootDirectories() {
            Items = new List<BootDirectory>();
        }

        /// <summary>
        /// Linear search returning the first exact match of both keys, or null.
        /// </summary>
        public BootDirectory Find(DeviceBootClass bootclass, int subversion) {
            BootDirectory item;
            for (int i = 0; i < Items.Count; i++) {
                item = Items[i];
                if (item.BootClass == bootclass && item.SubVersion == subversion) return item;
            }
            return null;
        }

        /// <summary>
        /// Returns the match with the lowest SubVersion rather than the first in the list; the
        /// strict comparison keeps the earlier entry on ties.
        /// </summary>
        public BootDirectory FindFirst(DeviceBootClass bootclass) {
            BootDirectory item, first = null;
            for (int i = 0; i < Items.Count; i++) {
                item = Items[i];
                if (item.BootClass == bootclass) {
                    if (first == null || item.SubVersion < first.SubVersion) first = item;
                }
            }
            return first;
        }

        /// <summary>
        /// Returns an empty string when no entry matches.
        /// </summary>
        public string Directory(DeviceBootClass bootclass, int subversion, string def = "") {
            var item = Find(bootclass, subversion);
            if (item != null) return item.Directory;
            return "";
        }

        /// <summary>
        /// Inserts or updates, so each pair of boot class and subversion appears at most once when
        /// entries are only added here.
        /// </summary>
        public void Update(DeviceBootClass bootclass, int subversion, string directory) {
            var item = Find(bootclass, subversion);
            if (item == null) {
                item = new BootDirectory {
                    BootClass = bootclass,
                    SubVersion = subversion,
                    Directory = directory
                };
                Items.Add(item);
            }
            else
                item.Directory = directory;
        }
    }

    public class BootSpeed {
        public DeviceBootClass BootClass = DeviceBootClass.unknown;
        public int Speed;

        public BootSpeed() {
        }
    }

    /// <summary>
    /// Remembers one speed per boot class; lookups use the first matching entry.
    /// </summary>
    public class BootSpeeds : List<BootSpeed> {
        public int GetSpeed(DeviceBootClass bootclass, int def = 0) {
            for (int i = 0; i < Count; i++) {
                if (this[i].BootClass == bootclass)
                    return this[i].Speed;
            }
            return def;
        }

        /// <summary>
        /// Updates the first matching entry, otherwise appends a new one.
        /// </summary>
        public void SetSpeed(DeviceBootClass bootclass, int speed) {
            for (int i = 0; i < Count; i++) {
                if (this[i].BootClass == bootclass) {
                    this[i].Speed = speed;
                    return;
                }
            }
            Add(new BootSpeed {
                BootClass = bootclass, Speed = speed
            });
        }
    }

    /// <summary>
    /// Settings for one update run; Reset restores defaults but leaves Firmware as it was.
    /// </summary>
    public class Parameter {
        public bool Update;
        public string Directory;
        public string FileName;
        public int Speed;
        public bool XModem;
        
        public DeviceBootClass BootClass;
        public int SubVersion;
        public byte DevAddress;
        public string SerialNumber;
        public string CompanyID;
        public string Language;

        public int FlashMode;
        public int TargetMode;

        public Version Firmware;
        public Version HardwareVersion;

        public int StartAddress;

        public DateTime ProdDate;

        public void Reset() {
            BootClass = DeviceBootClass.unknown;
            SubVersion = 0;
            DevAddress = 0;
            SerialNumber = "";
            Update = true;
            Directory = "";
            FileName = "";
            // Default speed, later replaced by the device's command baud rate and then by any
            // remembered speed.
            Speed = 9600;
            XModem = true;
            Language = "DE";
            FlashMode = 0;
            TargetMode = 0;
            HardwareVersion = new Version(0, 0, 0, 0);
            StartAddress = -1;
            ProdDate = DateTime.Now;
            CompanyID = "NORDELIX";
        }
    }

    /// <summary>
    /// Drives one update run through the shared Parameter and BootFile; PrepareWork must run first
    /// so that Directories and Speeds are set before any validation.
    /// </summary>
    public class Assistant {
        public DeviceClass DevClass;
        public Parameter Parameter;
        public BootFileInfo BootFile;

        public DataRecord CurrentMeasValues;

        public BootDirectories Directories;
        public BootSpeeds Speeds;

        public string UpdateStateText = "";
        
        public Assistant(Parameter parameter) {
            DevClass = DeviceClass.unknown;
            this.Parameter = parameter;
            BootFile = new BootFileInfo();

            CurrentMeasValues = null;
        }

        /// <summary>
        /// Only subversion 0 is titled "Standard"; the default -1, used for the class title in
        /// BootClassInfo, gives "-".
        /// </summary>
        public virtual string VersionTitle(DeviceBootClass bootclass, int subversion = -1) {
            if (subversion != 0) return "-";
            return "Standard";
        }

        /// <summary>
        /// Zero subversions leaves BootClassInfo.SubVersions empty.
        /// </summary>
        public virtual int SubVersionCount(DeviceBootClass bootclass) {
            return 0;
        }

        /// <summary>
        /// Speed comes from the device's command baud rate, and XModem from whether the device
        /// offers the XModem update property.
        /// </summary>
        protected virtual void DetermineDeviceParameter(Datalogger device) {
            Parameter.DevAddress = device.DevAddress;
            Parameter.SerialNumber = device.SerialNumber;
            Parameter.Firmware = device.Firmware;
            Parameter.ProdDate = device.ProdDate;

            Parameter.Speed = device.Control.CommandBaud;
            Parameter.XModem = device.Available(PropID.XModemUpdate);
        }

        /// <summary>
        /// Directories and Speeds are stored first because ValidateParameter reads them. Reset runs
        /// before the device values so they overwrite the defaults. Update is set after Reset
        /// because Reset forces it to true, and validation comes last so a remembered speed
        /// overrides the device's baud rate.
        /// </summary>
        public void PrepareWork(Datalogger device, bool update, BootDirectories dirs, BootSpeeds speeds) {
            Directories = dirs;
            Speeds = speeds;
            Parameter.Reset();
            DetermineDeviceParameter(device);
            Parameter.Update = update;
            ValidateParameter();
        }

        /// <summary>
        /// Changing the class revalidates file name, directory and speed; before PrepareWork,
        /// Directories and Speeds are null and validation throws.
        /// </summary>
        public DeviceBootClass BootClass {
            get { return Parameter.BootClass; }
            set {
                Parameter.BootClass = value;
                ValidateParameter();
            }
        }

        /// <summary>
        /// Speed keeps its current value when no speed is remembered for the boot class; an empty
        /// language becomes "DE".
        /// </summary>
        public virtual void ValidateParameter() {
            Parameter.FileName = DetermineFileName();
            Parameter.Directory = DetermineDirectory(Directories);
            Parameter.Speed = Speeds.GetSpeed(Parameter.BootClass, Parameter.Speed);
            if (String.IsNullOrEmpty(Parameter.Language)) Parameter.Language = "DE";
        }

        public virtual bool CommModuleNeeded {
            get { return true; }
        }

        /// <summary>
        /// A name containing '*' is treated as a pattern, and FileNameCheck then accepts any file
        /// name.
        /// </summary>
        public virtual string DetermineFileName() {
            return "*bin";
        }

        public virtual string DetermineDirectory(BootDirectories dirs) {
            return dirs.Directory(Parameter.BootClass, Parameter.SubVersion);
        }

        public virtual string FileFilter() {
            return Localization.Text(IDS.Binaerdateien) + "|*.bin";
        }

        /// <summary>
        /// Replaces BootFile, dropping any loaded data. The result is InvalidFileName,
        /// FileNotFound, WrongFileSize or OK in that order of checks, and any exception becomes
        /// ReadFileError; checkfilename false skips the name check.
        /// </summary>
        public virtual ErrorCode GetFileInfo(bool checkfilename) {
            BootFile = new BootFileInfo();
            try {
                if (!checkfilename || FileNameCheck() == ErrorCode.OK) {
                    BootFile.Path = Path.Combine(Parameter.Directory, Parameter.FileName);
                    if (System.IO.File.Exists(BootFile.Path)) {
                        BootFile.Size = new FileInfo(BootFile.Path).Length;
                        BootFile.CheckResult = FileSizeCheck(BootFile.Size) ? ErrorCode.OK : ErrorCode.WrongFileSize;
                    }
                    else
                        BootFile.CheckResult = ErrorCode.FileNotFound;
                }
                else
                    BootFile.CheckResult = ErrorCode.InvalidFileName;
            }
            catch {
                BootFile.CheckResult = ErrorCode.ReadFileError;
            }
            return BootFile.CheckResult;
        }

        /// <summary>
        /// The base check accepts any non-empty file.
        /// </summary>
        public virtual bool FileSizeCheck(long size) {
            return size > 0;
        }

        /// <summary>
        /// Without a wildcard the chosen name must equal the expected one in a case-sensitive,
        /// culture-aware comparison.
        /// </summary>
        public virtual ErrorCode FileNameCheck() {
            var s = DetermineFileName();
            if (!(s.Contains("*")) && String.Compare(Parameter.FileName, s) != 0)
                return ErrorCode.InvalidFileName;
            return ErrorCode.OK;
        }

        /// <summary>
        /// BootFile is a public field, so it can be null only if someone assigns null to it.
        /// </summary>
        public ErrorCode ReadFile() {
            if (BootFile != null)
                return BootFile.ReadFile();
            return ErrorCode.ReadFileError;
        }

        public ErrorCode ReadFile(File file) {
            if (BootFile != null)
                return BootFile.ReadFile(file);
            return ErrorCode.ReadFileError;
        }

        public virtual ErrorCode ApplyChanges() {
            return ErrorCode.OK;
        }

        /// <summary>
        /// Only an update checks identity against the stored address; otherwise OK is returned
        /// without contacting the device.
        /// </summary>
        public ErrorCode IdentityCheck(Datalogger device) {
            if (Parameter.Update && !device.IdentityCheck(Parameter.DevAddress))
                return ErrorCode.IdentityCheckFailed;
            return ErrorCode.OK;
        }

        /// <summary>
        /// Captures the device's current values for SendCurrentValues. Nothing is read unless this
        /// is an update and the device offers Online, and a null read or any exception gives Error.
        /// </summary>
        public ErrorCode ReadCurrentValues(Datalogger device) {
            CurrentMeasValues = null;
            try {
                if (Parameter.Update && device.Available(PropID.Online)) {
                    CurrentMeasValues = device.ReadCurrentValues();
                    if (CurrentMeasValues == null) return ErrorCode.Error;
                }
                return ErrorCode.OK;
            }
            catch {
                return ErrorCode.Error;
            }
        }

        /// <summary>
        /// Sends nothing, and returns OK, when no values were captured; a refused send or an
        /// exception gives Error.
        /// </summary>
        public ErrorCode SendCurrentValues(Datalogger device) {
            try {
                if (Parameter.Update && device.Available(PropID.Online) && CurrentMeasValues != null) {
                    if (!device.SendCurrentValues(CurrentMeasValues))
                        return ErrorCode.Error;
                }
                return ErrorCode.OK;
            }
            catch {
                return ErrorCode.Error;
            }
        }

        public virtual bool WithBootLoader {
            get { return false; }
        }

        public virtual ErrorCode SendBootLoader(Datalogger device) {
            return ErrorCode.OK;
        }

        /// <summary>
        /// Uses the device's own address and the current BootFile; the base overload below reports
        /// UnsupportedDevice.
        /// </summary>
        public ErrorCode SendUpdate(Datalogger device) {
            return SendUpdate(device, device.DevAddress, BootFile);
        }

        public virtual ErrorCode SendUpdate(Datalogger device, byte addr, BootFileInfo file) {
            return ErrorCode.UnsupportedDevice;
        }

        public virtual bool CheckReadiness(Datalogger device) {
            return true;
        }

        /// <summary>
        /// Pings the device with 10000, then restarts it with the current time; any exception gives
        /// false.
        /// </summary>
        public static bool Restart(Datalogger device) {
            try {
                device.Ping(10000);
                return device.Restart(DateTime.Now, false);
            }
            catch {}
            return false;
        }
    }

    /// <summary>
    /// Title uses VersionTitle's default subversion; then one title is added per index below
    /// SubVersionCount, which is called on every loop pass.
    /// </summary>
    public class BootClassInfo {
        public DeviceBootClass BootClass;
        public string Title;
        public List<string> SubVersions;

        public BootClassInfo(DeviceBootClass bootclass, Assistant assistant) {
            BootClass = bootclass;
            Title = assistant.VersionTitle(bootclass);
            SubVersions = new List<string>();
            for (int i = 0; i < assistant.SubVersionCount(bootclass); i++) {
                SubVersions.Add(assistant.VersionTitle(bootclass, i));
            }
        }
    }

    /// <summary>
    /// Maps between list positions and boot classes: IndexOf gives -1 and GetBootClass gives def
    /// when nothing matches.
    /// </summary>
    public class BootClassInfos {
        public List<BootClassInfo> Items;
        
        public BootClassInfos() {
            Items = new List<BootClassInfo>();
        }
        
        public BootClassInfo Find(DeviceBootClass bootclass) {
            for (int i = 0; i < Items.Count; i++) {
                if (Items[i].BootClass == bootclass) return Items[i];
            }
            return null;
        
        }        
        public int IndexOf(DeviceBootClass bootclass) {
            for (int i = 0; i < Items.Count; i++) {
                if (Items[i].BootClass == bootclass) return i;
            }
            return -1;
        }

        public DeviceBootClass GetBootClass(int index, DeviceBootClass def = DeviceBootClass.unknown) {
            if (index < 0 || index >= Items.Count) return def;
            return Items[index].BootClass;
        }
    }

    /// <summary>
    /// Size stays -1 and both results stay ReadFileError until a read succeeds.
    /// </summary>
    public class BootFileInfo {
        public string Path = "";
        public long Size = -1;
        public ErrorCode CheckResult = ErrorCode.ReadFileError;
        public ErrorCode LoadResult  = ErrorCode.ReadFileError;
        public byte[] Data = null;
        public ushort XModemMode;


        /// <summary>
        /// Opens the file at Path. If opening fails, LoadResult stays ReadFileError, and exceptions
        /// are swallowed into the same result.
        /// </summary>
        public virtual ErrorCode ReadFile() {
            LoadResult = ErrorCode.ReadFileError;
            try {
                File file = new File();
                file.FullName = Path;
                if (file.OpenRead())
                    LoadResult = ReadFile(file);
                file.Close();
            }
            catch {}
            return LoadResult;
        }

        /// <summary>
        /// Data is replaced by a buffer sized to the whole file before reading, so a failed read
        /// leaves that new array rather than the old contents, and Size is set only on success.
        /// </summary>
        public virtual ErrorCode ReadFile(File file) {
            Size = -1;
            LoadResult = ErrorCode.ReadFileError;
            try {
                Data = new byte[file.Size];
                file.SeekStart();
                if (file.ReadBytes(ref Data)) {
                    Size = file.Size;
                    LoadResult = ErrorCode.OK;
                }
                else
                    LoadResult = ErrorCode.ReadFileError;
            }
            catch {}
            return LoadResult;
        }
    }
}

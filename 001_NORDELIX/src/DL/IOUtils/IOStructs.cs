/*
 * Plain carriers for file load and save results and settings. Result pairs an ErrorCode with an
 * optional message and turns it into localized text. FileVersion holds the main, sub and type
 * bytes, the device class and a selected index, and can be reset or copied. LoadOptions and
 * SaveOptions bundle the ranges, flags and selection callbacks that a load or save call reads,
 * with defaults set at construction.
 */
using NORDELIX.DL.Device;
using NORDELIX.Sys;
using System;

namespace NORDELIX.DL.IOUtils
{
    public struct Result
    {
        public ErrorCode ErrorCode;
        public string ErrorMsg;

        /// <summary>
        /// Each code maps to one localized title. Only Error and WrongType add ErrorMsg: Error puts
        /// it on a new line unless it is exactly empty, and WrongType adds it in parentheses only
        /// when it has non-whitespace text. Codes not listed fall back to the generic error title.
        /// </summary>
        public readonly string AsString()
        {
            switch (ErrorCode)
            {
                case ErrorCode.OK: return Localization.Text(IDS.Ok, true, "");
                case ErrorCode.Error:
                    var res = Localization.Text(IDS.Fehlertitel, true, "");
                    if (ErrorMsg != "")
                        res += Environment.NewLine + ErrorMsg;
                    return res;
                case ErrorCode.WrongType:
                    if (!string.IsNullOrWhiteSpace(ErrorMsg))
                        return Localization.Text(IDS.Version_wird_nicht_unterstützt, true, "") + " (" + ErrorMsg + ")";
                    return Localization.Text(IDS.Version_wird_nicht_unterstützt, true, "");
                case ErrorCode.WrongDevClass: return Localization.Text(IDS.FalscheGeraeteklasse, true, "");
                case ErrorCode.CrcError: return Localization.Text(IDS.Prüfsummenfehler, true, "");
                case ErrorCode.Cancelled: return Localization.Text(IDS.Abbruch_durch_Benutzer, true, "");
                case ErrorCode.ReadError: return Localization.Text(IDS.Dateilesefehler, true, "");
                default: return Localization.Text(IDS.Fehlertitel, true, "");
            }
        }

        public bool Success
        {
            readonly get { return ErrorCode == ErrorCode.OK; }
            // Setting true always forces OK. Setting false only turns OK into the generic Error
            // and leaves a specific failure such as CrcError as it was.
            set { if (value) ErrorCode = ErrorCode.OK; else if (ErrorCode == ErrorCode.OK) ErrorCode = ErrorCode.Error; }
        }

        /// <summary>
        /// Each read builds a fresh value with an empty message, so SuccessResult and ErrorResult
        /// never carry a message left over from earlier use.
        /// </summary>
        public static Result SuccessResult
        {
            get { return new Result { ErrorCode = ErrorCode.OK, ErrorMsg = "" }; }
        }

        public static Result ErrorResult
        {
            get { return new Result { ErrorCode = ErrorCode.Error, ErrorMsg = "" }; }
        }
    }

    public class FileVersion
    {
        public byte Main;
        public byte Sub;
        public byte Type;
        public DeviceClass DevClass;
        public int SelectedIndex;

        public FileVersion()
        {
            Reset();
        }

        /// <summary>
        /// this() runs Reset first, and CopyFrom also resets on null, so a null source yields an
        /// all-zero version with class unknown.
        /// </summary>
        public FileVersion(FileVersion source) : this()
        {
            CopyFrom(source);
        }

        public void Reset()
        {
            Main = 0;
            Sub = 0;
            Type = 0;
            DevClass = NORDELIX.DL.DeviceClass.unknown;
            SelectedIndex = 0;
        }

        public void CopyFrom(FileVersion source)
        {
            if (source == null) { Reset(); return; }
            Main = source.Main;
            Sub = source.Sub;
            Type = source.Type;
            DevClass = source.DevClass;
            SelectedIndex = source.SelectedIndex;
        }

        /// <summary>
        /// Undetermined when all three version bytes are zero or the class is unknown; for example,
        /// 2.1 with class unknown still counts as undetermined.
        /// </summary>
        public bool IsUndetermined { get { return (Main == 0 && Sub == 0 && Type == 0) || (DevClass == DeviceClass.unknown); } }

    }

    public class LoadSelectFuncs
    {
        /// <summary>
        /// Callbacks for choices made during loading: one returns a device class for a given
        /// string, the other a field index for a KfgFile.
        /// </summary>
        public Func<string, DeviceClass> SelectCfgDevClass;
        public Func<KfgFile, int> SelectKfgField;
    }

    public class LoadOptions
    {
        public LoadSelectFuncs Select;
        public OptionRange Parameters = OptionRange.All;
        public OptionRange MeasData = OptionRange.All;
        public bool ResetParams = true;
        public bool ResetData = true;
        public bool FirstFile = true;
        public bool LastFile = true;
    }

    public class SaveOptions
    {
        public int NordelixVersion;
        public OptionRange Parameters;
        public OptionRange MeasData;
        public TimeRange TimeRange;
        public bool MMC;
        public bool Terminal;
        public bool Adjustment;

        public SaveOptions()
        {
            // Defaults to version number 3, the full parameter and measurement ranges, and the
            // MMC, Terminal and Adjustment flags off.
            NordelixVersion = 3;
            Parameters = OptionRange.All;
            MeasData = OptionRange.All;
            MMC = false;
            Terminal = false;
            Adjustment = false;
            TimeRange.Reset();
        }
    }
}

using System;
using System.Collections.Generic;
using NORDELIX.Sys;
using NORDELIX.DL.Specialization;

namespace NORDELIX.DL.ReadData
{
    public struct Speed
    {
        public int Baud;

        /// <summary>
        /// Constructor
        /// </summary>
        public Speed(int baud)
        {
            Baud = baud;
        }

        /// <summary>
        /// Uses the same naming as the Speeds list, so -1 and 0 give the disabled and automatic
        /// texts.
        /// </summary>
        public string Description => Speeds.Description(Baud);

        public string AsString(bool description)
        {
            if (description)
                return Speeds.Description(Baud);
            else if (Baud > 0)
                return Baud.ToString() + " Bd";
            else
                return "-";
        }
    }

    /// <summary>
    /// Reading speeds collection
    /// </summary>
    public class Speeds : List<Speed>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="customermode">True to offer only the speeds up to 115200 Bd</param>
        public Speeds(bool customermode)
        {
            Add(new Speed(9600));
            Add(new Speed(19200));
            Add(new Speed(57600));
            Add(new Speed(115200));
            if (!customermode)
            {
                Add(new Speed(230400));
                Add(new Speed(460800));
                Add(new Speed(921600));
            }
        }

        /// <summary>
        /// Finds the index of the baud rate
        /// </summary>
        public int FindIndex(int baud)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Baud == baud)
                    return i;
            }
            // -1 means the rate is not in this list, for example 230400 in customer mode.
            return -1;
        }

        /// <summary>
        /// Returns the baud rate of an index
        /// </summary>
        /// <param name="def">Default value if no item with index in collection</param>
        public int GetBaud(int index, int def = -1)
        {
            if (index >= 0 && index < Count)
                return this[index].Baud;
            // Default is -1, which Description shows as disabled.
            return def;
        }

        /// <summary>
        /// Returns the description for a baud rate
        /// </summary>
        public static string Description(int baud)
        {
            switch (baud)
            {
                case -1:
                    return Localization.Text(IDS.deaktiviert);
                case 0:
                    return Localization.Text(IDS.Automatisch);
                case 9600:
                    return Localization.Text(IDS.langsam_f);
                case 19200:
                    return Localization.Text(IDS.normal_f);
                case 57600:
                    return Localization.Text(IDS.schnell_f);
                case 115200:
                    return Localization.Text(IDS.sehr_schnell_f);
                case 230400:
                    return "Ultraschnell";
                case 460800:
                    return "Hyperschnell";
                case 921600:
                    return "Wahnwitzig schnell";
                default:
                    // Any other negative or zero value below -1 gives "-".
                    if (baud <= 0)
                        return "-";
                    // Unlisted positive rates show as the number, for example 38400 gives "38400
                    // Bd".
                    return baud.ToString() + " Bd";
            }
        }
    }

    /// <summary>
    /// The read data parameters
    /// </summary>
    public class Parameter
    {
        public DeviceCommand Command;
        public TimeRange TimeRange;
        public long TimeOffset;
        public int Baud;
        public bool Position;
        public bool Compressed;
        public int RequestMode;
        public PreConfirmation PreConf;
        public int DataLength;
        public Interval Interval1;
        public Interval Interval2;
        public LogOptions ValueLog;
        public LogOptions BlockLog;

        public Parameter()
        {
            TimeOffset = 0;
            Baud = 0;
            Position = false;
            Compressed = false;
            RequestMode = 0;
            DataLength = 0;
            Interval1 = new Interval(0);
            Interval2 = new Interval(0);
            ValueLog = new LogOptions() { Active = false, File = null };
            BlockLog = new LogOptions() { Active = false, File = null };
        }
    }

    /// <summary>
    /// The read data result
    /// </summary>
    public struct Result
    {
        /// <summary>
        /// The error code
        /// </summary>
        public ErrorCode ErrorCode;

        /// <summary>
        /// Returns the result as text
        /// </summary>
        /// <returns></returns>
        public readonly string AsString()
        {
            switch (ErrorCode)
            {
                case ErrorCode.OK: return Localization.Text(IDS.Ok);
                case ErrorCode.Cancelled: return Localization.Text(IDS.Abbruch_durch_Benutzer);
                // A skipped read shows the same text as a user cancel.
                case ErrorCode.Skipped: return Localization.Text(IDS.Abbruch_durch_Benutzer);
                case ErrorCode.Error: return Localization.Text(IDS.Fehler_beim_Lesen_der_Messdaten);
                case ErrorCode.NotConnected: return Localization.Text(IDS.Verbindungsaufbaufehler);
                case ErrorCode.NotSupported: return Localization.Text(IDS.GeraetWirdNichtUnterstuetzt);
                case ErrorCode.NoAnswer: return Localization.Text(IDS.Fehler_beim_Anfordern_der_Daten);
                case ErrorCode.WrongCheckSum: return Localization.Text(IDS.Prüfsummenfehler);
                case ErrorCode.InvalidTime: return Localization.Text(IDS.Zeitbereich_ungültig);
                case ErrorCode.InvalidFrom: return Localization.Text(IDS.Anfangszeit_überschreitet_gültigen_Zeitbereich);
                case ErrorCode.InvalidTill: return Localization.Text(IDS.Endzeit_unterschreitet_gültigen_Zeitbereich);
                case ErrorCode.NoTimeAnswer: return Localization.Text(IDS.Zeitbereichsprüfung) + ": " + Localization.Text(IDS.Keine_Antwort);
                case ErrorCode.WrongTimeAnswer: return Localization.Text(IDS.Zeitbereichsprüfung) + ": " + Localization.Text(IDS.Falsche_Antwort);
                case ErrorCode.ReadError: return Localization.Text(IDS.Lesefehler);
                case ErrorCode.BlockError: return Localization.Text(IDS.Datenfehler);
                case ErrorCode.TimeError: return Localization.Text(IDS.Datenfehler) + " (" + Localization.Text(IDS.Zeit) + ")";
                // Unlisted codes get the general read error text.
                default: return Localization.Text(IDS.Fehler_beim_Lesen_der_Messdaten);
            }
        }

        public readonly bool IsValid
        {
            get
            {
                // Cancel and skip count as valid, so callers treat them as a normal end rather
                // than a failure.
                return ErrorCode == ErrorCode.OK ||
                    ErrorCode == ErrorCode.Cancelled ||
                    ErrorCode == ErrorCode.Skipped;
            }
        }
    }

    /// <summary>
    /// The online parameters
    /// </summary>
    public class OnlineParameters
    {
        /// <summary>
        /// Returns true if device in on
        /// </summary>
        public bool Active;

        /// <summary>
        /// The onlineblock data length
        /// </summary>
        public int DataLength;

        /// <summary>
        /// The device buildinfos
        /// </summary>
        public MeasData.BuildInfos BuildInfos;

        /// <summary>
        /// Returns true if onlinedata in millisecond mode
        /// </summary>
        public bool Millisecondmode;

        /// <summary>
        /// The current value record
        /// </summary>
        public MeasRecord CurrentRecord;

        /// <summary>
        /// The value record of the last online aktion
        /// </summary>
        public MeasRecord LastRecord;
    }

    /// <summary>
    /// ReadData specific log
    /// </summary>
    public class ReadDataLog : HexLog
    {
        /// <summary>
        /// Constructor for write hex files
        /// </summary>
        /// <param name="logfile">The log file or null if none</param>
        public ReadDataLog(LogFile logfile = null)
            : base(logfile)
        {
        }

        /// <summary>
        /// Writes data to log files
        /// </summary>
        /// <param name="ADataRec">The device data</param>
        /// <param name="AIndex">The index of the data</param>
        public void Write(int AIndex, DataRecord ADataRec, string prefix = "")
        {
            // Nothing is formatted when the log is inactive.
            if (Active)
            {
                string text = "";
                if (prefix != "") text = prefix + " ";
                // Format is "prefix Zeit=time; Index= n: bytes", with bytes as hex pairs separated
                // by dashes, for example "0A-FF".
                text += "Zeit=" + ADataRec.Time.DateTime.ToString();
                text += "; Index= " + AIndex.ToString() + ": ";
                text += BitConverter.ToString(ADataRec.Data);
                Write(text);
            }
        }
    }
}

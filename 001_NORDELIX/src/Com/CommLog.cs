/*
 * Records a device's traffic and status text in three hex logs: a combined one where « marks input
 * and » marks output, one for input only and one for output only. Prepare and Finish switch the
 * instance's Active flag, and UpdateState opens or shuts the files. Files open only when the
 * static Enabled switch is on and the folder Directory/Title can be prepared. Byte writes add to
 * the current data line, and _destindex remembers the last direction, so a change of direction
 * first ends the open lines.
 */
using NORDELIX.Sys;
using System;
using System.IO;

namespace NORDELIX.Com
{
    public class CommLog
    {
        public string Title = "";
        public bool Active;
        public HexLog InOutLog = new HexLog(null) { MillisecondeMode = true };
        public HexLog InputLog = new HexLog(null) { MillisecondeMode = true };
        public HexLog OutputLog = new HexLog(null) { MillisecondeMode = true };
        /// <summary>
        /// Holds 0 after plain text, 1 after input and 2 after output. It selects CurrentPrefix and
        /// tells ChangeDest which lines to end.
        /// </summary>
        private int _destindex;

        /// <summary>
        /// Static, so Enabled and Directory apply to every CommLog at once.
        /// </summary>
        private static bool enabled = false;
        public static bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        private static string directory = "";
        public static string Directory
        {
            get { return directory; }
            set { directory = value; }
        }

        private const string InPrefix = "«";
        private const string OutPrefix = "»";

        public void Prepare(string title)
        {
            this.Active = true;
            // A blank or null title falls back to "Current", which becomes the subfolder name.
            this.Title = string.IsNullOrWhiteSpace(title) ? "Current" : title;
            UpdateState();
        }

        public void Finish()
        {
            // "End" is written before Active is cleared, while the files are still open.
            Write("End");
            Active = false;
            UpdateState();
        }

        /// <summary>
        /// Reuses the log's existing LogFileStream and only points it at the new path. Any
        /// exception leaves that log inactive instead of propagating.
        /// </summary>
        private static void OpenLog(HexLog log, string path)
        {
            try
            {
                if (log.File == null)
                {
                    log.File = new LogFileStream() { FileName = path };
                }
                log.File.FileName = path;
                log.File.Opened = true;
                log.Active = true;
            }
            catch
            {
                log.Active = false;
            }
        }

        public void UpdateState()
        {
            var failed = true;
            // failed stays true unless both folders are prepared, and in that case all three logs
            // are switched off; this is how Finish closes logging.
            if (Active && CommLog.Enabled)
            {
                var ok = false;
                var dir = Core.ValidateDirectoryName(Directory);
                if (Core.PrepareDirectory(dir))
                {
                    var ti = Core.ValidateFolderName(Title);
                    dir = Path.Combine(dir, ti);
                    ok = Core.PrepareDirectory(dir);
                }
                if (ok)
                {
                    failed = false;
                    // File names start with the current date in yyyy-MM-dd form, followed by a
                    // space and InOut, Input or Output, so a connection opened on a later day
                    // writes to new files.
                    var date = System.DateTime.Now.ToString("yyyy-MM-dd");
                    OpenLog(InOutLog, Path.Combine(dir, date + " " + "InOut" + ".txt"));
                    OpenLog(InputLog, Path.Combine(dir, date + " " + "Input" + ".txt"));
                    OpenLog(OutputLog, Path.Combine(dir, date + " " + "Output" + ".txt"));
                }
            }
            if (failed)
            {
                this.InOutLog.Active = false;
                this.InputLog.Active = false;
                this.OutputLog.Active = false;
            }
        }

        private string CurrentPrefix
        {
            get
            {
                switch (_destindex)
                {
                    case 1:
                        return InPrefix;
                    case 2:
                        return OutPrefix;
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Sends the text to all three logs. The combined log's open line gets the prefix of the
        /// previous direction, and the direction then resets to 0.
        /// </summary>
        public void Write(string text)
        {
            InputLog.WriteDataLine("");
            InputLog.Write(text);
            OutputLog.WriteDataLine("");
            OutputLog.Write(text);
            InOutLog.WriteDataLine(CurrentPrefix);
            InOutLog.Write(text);
            _destindex = 0;
        }

        /// <summary>
        /// Ends the open data lines only when the direction changes: from 0 both the input and
        /// output lines, from 1 only the input line, from 2 only the output line. The combined line
        /// always ends with the prefix of the old direction.
        /// </summary>
        private void ChangeDest(int index)
        {
            if (_destindex != index)
            {
                switch (_destindex)
                {
                    case 0:
                        InputLog.WriteDataLine("");
                        OutputLog.WriteDataLine("");
                        break;
                    case 1:
                        InputLog.WriteDataLine("");
                        break;
                    case 2:
                        OutputLog.WriteDataLine("");
                        break;
                }
                InOutLog.WriteDataLine(CurrentPrefix);
            }
            _destindex = index;
        }

        public void WriteIn(string text)
        {
            const int index = 1;
            ChangeDest(index);
            InputLog.WriteDataLine("");
            InputLog.Write(text);
            {
                InOutLog.WriteDataLine(CurrentPrefix);
                InOutLog.Write(text);
            }
        }

        public void WriteIn(byte data)
        {
            const int index = 1;
            ChangeDest(index);
            InputLog.AddToDataLine(data, "");
            InOutLog.AddToDataLine(data, InPrefix);
        }

        /// <summary>
        /// A count of 0 or less returns before the direction changes. data must hold at least count
        /// bytes.
        /// </summary>
        public void WriteIn(byte[] data, int count)
        {
            if (count <= 0)
            {
                return;
            }
            const int index = 1;
            ChangeDest(index);
            for (var i = 0; i < count; i++)
            {
                InputLog.AddToDataLine(data[i], "");
                InOutLog.AddToDataLine(data[i], InPrefix);
            }
        }

        public void WriteOut(string text)
        {
            const int index = 2;
            ChangeDest(index);
            OutputLog.WriteDataLine("");
            OutputLog.Write(text);
            {
                InOutLog.WriteDataLine(CurrentPrefix);
                InOutLog.Write(text);
            }
        }

        public void WriteOut(byte data)
        {
            const int index = 2;
            ChangeDest(index);
            OutputLog.AddToDataLine(data, "");
            InOutLog.AddToDataLine(data, OutPrefix);
        }

        public void WriteOut(byte[] data, int count)
        {
            if (count <= 0)
            {
                return;
            }
            const int index = 2;
            ChangeDest(index);
            for (var i = 0; i < count; i++)
            {
                OutputLog.AddToDataLine(data[i], "");
                InOutLog.AddToDataLine(data[i], OutPrefix);
            }
        }
    }
}

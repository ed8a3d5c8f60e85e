using System;
using System.Text;

namespace NORDELIX.Sys
{
    /// <summary>
    /// Log of text lines and hex data lines, each with the time in front. Bytes are collected into
    /// a data line that is written when it is finished (WriteDataLine, InitDataLine or the next
    /// text line). Nothing is written while Active is false or there is no file.
    /// </summary>
    public class HexLog
    {
        public LogFile File { get; set; }
        public bool Active { get; set; }
        /// <summary>
        /// Times with milliseconds.
        /// </summary>
        public bool MillisecondeMode { get; set; }

        private readonly StringBuilder dataline = new StringBuilder();
        private string dataprefix = "";
        private readonly object sync = new object();

        public HexLog(LogFile file)
        {
            File = file;
        }

        private bool CanWrite => Active && (File != null);

        private void WriteLine(string text)
        {
            try
            {
                File.WriteLine(DateTime.Now.ToString(MillisecondeMode ? "HH:mm:ss.fff" : "HH:mm:ss") + " " + text);
            }
            catch (Exception)
            {
                // A log that cannot be written must not stop the communication.
            }
        }

        private void FlushDataLine(string prefix)
        {
            if (dataline.Length > 0)
            {
                if (string.IsNullOrEmpty(prefix)) prefix = dataprefix;
                string text = string.IsNullOrEmpty(prefix) ? dataline.ToString() : prefix + " " + dataline.ToString();
                dataline.Clear();
                if (CanWrite) WriteLine(text);
            }
            dataprefix = "";
        }

        public void Write(string text)
        {
            lock (sync)
            {
                FlushDataLine("");
                if (CanWrite) WriteLine(text);
            }
        }

        /// <summary>
        /// Writes a pending data line and starts an empty one.
        /// </summary>
        public void InitDataLine()
        {
            lock (sync)
            {
                FlushDataLine("");
            }
        }

        public void AddToDataLine(byte data, string prefix = "")
        {
            lock (sync)
            {
                if (!CanWrite) return;
                if (dataline.Length == 0) dataprefix = prefix;
                else dataline.Append(' ');
                dataline.Append(data.ToString("X2"));
            }
        }

        /// <summary>
        /// Writes the pending data line, if any, with prefix in front.
        /// </summary>
        public void WriteDataLine(string prefix)
        {
            lock (sync)
            {
                FlushDataLine(prefix);
            }
        }
    }
}

using System;
using System.IO;
using System.Text;

namespace NORDELIX.Sys
{
    /// <summary>
    /// A text log that lines are appended to.
    /// </summary>
    public abstract class LogFile
    {
        public string FileName { get; set; } = "";

        public abstract bool Opened { get; set; }

        public abstract void WriteLine(string text);
    }

    /// <summary>
    /// Log file on disk. Setting Opened opens it for appending or closes it; a line written while
    /// it is closed opens it, and a changed FileName is opened anew.
    /// </summary>
    public class LogFileStream : LogFile
    {
        private StreamWriter writer;
        private string openedName;
        private readonly object sync = new object();

        public LogFileStream()
        {
        }

        public override bool Opened
        {
            get { return writer != null; }
            set
            {
                lock (sync)
                {
                    if (writer != null && (!value || openedName != FileName))
                    {
                        writer.Dispose();
                        writer = null;
                    }
                    if (value && writer == null)
                    {
                        writer = new StreamWriter(new FileStream(FileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8);
                        openedName = FileName;
                    }
                }
            }
        }

        public override void WriteLine(string text)
        {
            lock (sync)
            {
                if (writer == null || openedName != FileName)
                    Opened = true;
                writer.WriteLine(text);
                writer.Flush();
            }
        }
    }
}

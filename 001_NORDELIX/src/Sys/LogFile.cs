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
    /// it is closed opens it.
    /// </summary>
    public class LogFileStream : LogFile
    {
        private StreamWriter writer;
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
                    if (value == (writer != null))
                        return;
                    if (value)
                        writer = new StreamWriter(new FileStream(FileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8);
                    else
                    {
                        writer.Dispose();
                        writer = null;
                    }
                }
            }
        }

        public override void WriteLine(string text)
        {
            lock (sync)
            {
                if (writer == null)
                    Opened = true;
                writer.WriteLine(text);
                writer.Flush();
            }
        }
    }
}

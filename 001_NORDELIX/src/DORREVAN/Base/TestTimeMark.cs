/*
 * Holds one time mark with its time, number and two flags, and converts it to and from the blob
 * that Data stores for each mark; Print requires both flags.
 */
using NORDELIX.DL;
using NORDELIX.Sys;
using System;
using System.IO;

namespace NORDELIX.DORREVAN.Base
{
    public class TestTimeMark
    {
        public S104      Time;
        /// <summary>
        /// Number and Index start at -1, and Reset does not change them.
        /// </summary>
        public int       Number = -1;
        public bool      Available;
        public bool      Enabled;
        public int       Index = -1;

        public bool Print => Available && Enabled;

        public DateTime DateTime
        {
            get => Time.DateTime;
            set => Time.DateTime = value;
        }

        public void Reset()
        {
            // Ticks of -1 stand for no time.
            Time.Ticks = -1;
            Available = false;
            Enabled = false;
        }

        public void CopyFrom(TestTimeMark source)
        {
            if (source == null) Reset(); else Blob = source.Blob;
        }

        /// <summary>
        /// Blob: version Int32, Int64 ticks, one byte per flag and Int32 Number; Index is not
        /// written, so CopyFrom and Data.Blob do not carry it.
        /// </summary>
        public DataStruct Blob
        {
            get
            {
                using (var ms = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(ms))
                    {
                        Int32 v = 1;
                        writer.Write(v);
                        writer.Write(Time.Ticks);
                        writer.Write((byte)(Available ? 1 : 0));
                        writer.Write((byte)(Enabled ? 1 : 0));
                        writer.Write(Number);
                    }
                    return new DataStruct(ms.ToArray(), false);
                }
            }
            set
            {
                Reset();
                if (value == null) return;

                var blob = new DataStructReader(value);
                // A negative version leaves the mark reset but Number and Index unchanged.
                if (blob.ReadInt32(-1) < 0) return;

                Time = new S104(blob.ReadInt64(0));
                Available = blob.ReadBool(false);
                Enabled = blob.ReadBool(false);
                Number = blob.ReadInt32(0);
            }
        }
    }
}

/*
 * Reads and writes primitive values one after another at a moving byte offset over a DataStruct
 * buffer. Before each read, the reader checks that the value fits. If it doesn't, the reader
 * returns the caller's default instead of throwing, but still advances Position by the value's
 * width. The writer does no bounds checks, so the buffer must be sized through the constructor or
 * Size before writing.
 */
using System;

namespace NORDELIX.Sys
{
    public class DataStructReader
    {
        public DataStruct Data;
        public int Position;

        public DataStructReader(DataStruct data)
        {
            Data = data;
        }

        public int Size
        {
            get
            {
                if (Data != null) return Data.Size;
                return 0;
            }
        }

        /// <summary>
        /// True only when vallen bytes fit between Position and the end of the buffer; a null Data
        /// always gives false, so every read then returns its default.
        /// </summary>
        public bool CheckSize(int vallen)
        {
            if (Data == null) return false;
            return (Position + vallen) <= Data.Size;
        }

        /// <summary>
        /// Negative lengths are clamped to zero; if the bytes don't all fit, a new DataStruct of
        /// the requested length is returned without copying, and Position still moves on.
        /// </summary>
        public DataStruct ReadData(int datalen)
        {
            datalen = Math.Max(0, datalen);
            DataStruct res = new DataStruct(datalen);
            if ((datalen > 0) && CheckSize(datalen))
                Array.Copy(Data.Data, Position, res.Data, 0, datalen);
            Position += datalen;
            return res;
        }

        /// <summary>
        /// Example: with Size 6 and Position 4, 4+4 exceeds 6, so def is returned and Position
        /// becomes 8, which makes every later read fail too.
        /// </summary>
        public int ReadInt32(int def = 0)
        {
            int res = CheckSize(4) ? Data.GetInt32(Position) : def;
            Position += 4;
            return res;
        }

        public uint ReadUInt32(uint def = 0)
        {
            uint res = CheckSize(4) ? Data.GetUInt32(Position) : def;
            Position += 4;
            return res;
        }

        public long ReadInt64(long def = 0)
        {
            long res = CheckSize(8) ? Data.GetInt64(Position) : def;
            Position += 8;
            return res;
        }

        public double ReadDouble(double def = double.NaN)
        {
            double res = CheckSize(8) ? Data.GetDouble(Position) : def;
            Position += 8;
            return res;
        }

        public bool ReadBool(bool def = false)
        {
            bool res = CheckSize(1) ? Data.GetBool(Position) : def;
            Position += 1;
            return res;
        }
    }

    public class DataStructWriter
    {
        public DataStruct Data;
        public int Position;

        public DataStructWriter(int datalen)
        {
            Data = new DataStruct(datalen);
            Position = 0;
        }

        public DataStructWriter(DataStruct data)
        {
            Data = data;
            Position = 0;
        }

        public int Size
        {
            get
            {
                if (Data != null) return Data.Size;
                return 0;
            }
            // Creates a buffer when none exists, otherwise resizes the existing one; Position is
            // left unchanged either way.
            set
            {
                if (Data == null) 
                    Data = new DataStruct(value);
                else
                    Data.Size = value;
            }
        }

        /// <summary>
        /// Each Write returns the position after the value, which is the number of bytes written
        /// when writing starts at 0 and Position is not moved.
        /// </summary>
        public int Write(int value)
        {
            Data.SetInt32(Position, value);
            Position += 4;
            return Position;
        }

        public int Write(uint value)
        {
            Data.SetUInt32(Position, value);
            Position += 4;
            return Position;
        }

        public int Write(ushort value)
        {
            Data.SetUInt16(Position, value);
            Position += 2;
            return Position;
        }

        public int Write(long value)
        {
            Data.SetInt64(Position, value);
            Position += 8;
            return Position;
        }

        public int Write(bool value)
        {
            Data.Data[Position] = (byte)(value ? 1 : 0);
            Position += 1;
            return Position;
        }

    }

}

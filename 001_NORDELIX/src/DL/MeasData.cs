/*
 * Holds raw measurement records and the iteration and comparison helpers for them. A DataRecord
 * pairs a timestamp and a record state with a byte buffer, from which 1- to 4-byte unsigned values
 * are read and written in BitConverter byte order. MeasRecordComparer sorts null records last, and
 * the two enumerators step through a MeasRecord array or a MeasRecords collection. MeasVal keeps a
 * measured value together with a flag state that its properties test bit by bit.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using NORDELIX.DL.Storage;
using NORDELIX.Sys;

namespace NORDELIX.DL
{
    public class DataRecord
    {
        public S104 Time;
        public MeasRecState RecState;
        public byte[] Data;

        /// <summary>
        /// A datalen of zero or less leaves Data null, and DataIsEmpty, GetAdu and SetAdu then fail
        /// or read zero.
        /// </summary>
        public DataRecord(int datalen)
        {
            Time.Ticks = 0;
            RecState = MeasRecState.Valid;
            if (datalen > 0)
                Data = new byte[datalen];
            else
                Data = null;
        }

        /// <summary>
        /// A null source gives an Empty record with no data; otherwise the bytes go into a new
        /// array of the same size, and an empty source array also becomes null.
        /// </summary>
        public DataRecord(DataRecord source)
        {
            if (source == null)
            {
                Time.Ticks = 0;
                RecState = MeasRecState.Empty;
                Data = null;
            }
            else
            {
                Time = source.Time;
                RecState = source.RecState;
                if (source.Data == null || source.Data.Length == 0)
                    Data = null;
                else
                {
                    Data = new byte[source.Data.Length];
                    source.Data.CopyTo(Data, 0);
                }
            }
        }

        /// <summary>
        /// The getter is true only when every byte is zero, so a zero-length array counts as empty.
        /// Setting true zeroes every byte. Setting false changes only byte 0 and only when it is 0,
        /// which is enough to make the getter false; for example {0,0,5} becomes {1,0,5}.
        /// </summary>
        public bool DataIsEmpty {
            get
            {
                bool result = true;
                for (int i = 0; i < Data.Length; i++)
                    result &= Data[i] == 0;
                return result;
            }
            set
            {
                if (value)
                    for (int i = 0; i < Data.Length; i++)
                        Data[i] = 0;
                else
                    if (Data[0] == 0) Data[0] = 1;
            }

        }
        /// <summary>
        /// The 3-byte case pads a zero fourth byte and reads 32 bits, so bytes 01 02 03 give
        /// 0x030201 on a little-endian machine. Lengths other than 1 to 4, and any exception from a
        /// null buffer or an index past the end, give 0.
        /// </summary>
        public uint GetAdu(int startindex, int bytelen)
        {
            uint result = 0;
            try
            {
                switch (bytelen)
                {
                    case 1:
                        result = (uint)Data[startindex];
                        break;
                    case 2:
                        result = BitConverter.ToUInt16(Data, startindex);
                        break;
                    case 3:
                        result = BitConverter.ToUInt32(
                                            new byte[] { Data[startindex], Data[startindex + 1], Data[startindex + 2], 0 },
                                            0);
                        break;
                    case 4:
                        result = BitConverter.ToUInt32(Data, startindex);
                        break;
                    default:
                        result = 0;
                        break;
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Writes only the low bytelen bytes of adu, so 0x12345 with bytelen 2 stores the bytes of
        /// 0x2345. Lengths other than 1 to 4 write nothing, and unlike GetAdu no exception is
        /// caught.
        /// </summary>
        public void SetAdu(uint adu, int startindex, int bytelen)
        {
            switch (bytelen)
            {
                case 1:
                    Data[startindex] = (byte)adu;
                    break;
                case 2:
                    Array.Copy(BitConverter.GetBytes(adu), 0, Data, startindex, 2);
                    break;
                case 3:
                    Data[startindex] = (byte)adu;
                    byte[] ArrayBitCon = BitConverter.GetBytes(adu);
                    Data[startindex] = ArrayBitCon[0];
                    Data[startindex + 1] = ArrayBitCon[1];
                    Data[startindex + 2] = ArrayBitCon[2];
                    break;
                case 4:
                    Array.Copy(BitConverter.GetBytes(adu), 0, Data, startindex, 4);
                    break;
            }
        }
    }

    /// <summary>
    /// Two nulls compare equal and a null sorts after any record; arguments that are not MeasRecord
    /// throw when cast.
    /// </summary>
    public class MeasRecordComparer : IComparer
    {
        int IComparer.Compare(object x, object y)
        {
            if ((x == null) && (y == null))
                return 0;
            if (x == null)
                return 1;
            if (y == null)
                return -1;
            return ((MeasRecord)x).CompareTo((MeasRecord)y);
        }
    }

    // Records - Enumerator
    public class MeasRecordEnumerator : IEnumerator
    {
        public MeasRecord[] _records;
        /// <summary>
        /// Starts before the first element, as IEnumerator requires.
        /// </summary>
        int position = -1;

        // Cons
        public MeasRecordEnumerator(MeasRecord[] list)
        {
            _records = list;
        }

        // Funktionen

        public bool MoveNext()
        {
            position++;
            return position < _records.Length;
        }

        public void Reset()
        {
            position = -1;
        }

        // Properties

        object IEnumerator.Current { get { return Current; } }

        /// <summary>
        /// Before the first MoveNext, or after the end, the failed index is caught and null is
        /// returned.
        /// </summary>
        public MeasRecord Current {
            get
            {
                try
                {
                    return _records[position];
                }
                catch
                {
                    return null;
                }
            }
        }
    }

    public class MeasRecordsEnumerator : IEnumerator<MeasRecord>
    {
        private readonly MeasRecords _records;
        private int curIndex;
        private MeasRecord curRecord;

        public MeasRecordsEnumerator(MeasRecords records)
        {
            _records = records;
            curIndex = -1;
            curRecord = null;
        }

        /// <summary>
        /// Once the end is reached, curRecord keeps the last record, and every further call still
        /// returns false.
        /// </summary>
        public bool MoveNext()
        {
            if (++curIndex >= _records.Count)
                return false;
            else
                curRecord = _records[curIndex];
            return true;
        }

        /// <summary>
        /// Does not clear curRecord, so Current returns the old record until the next MoveNext.
        /// </summary>
        public void Reset()
        {
            curIndex = -1;
        }

        void IDisposable.Dispose() { }

        public MeasRecord Current { get { return curRecord; } }

        object IEnumerator.Current { get { return Current; } }
    }

    public struct MeasVal
    {
        public MeasValState State;
        public double Val;

        /// <summary>
        /// Valid means the Invalid bit is clear, whatever other bits are set.
        /// </summary>
        public readonly bool IsValid => (State & MeasValState.Invalid) == 0;

        public static bool StateIsValid(MeasValState state) => (state & MeasValState.Invalid) == 0;

        public readonly bool IsEmpty => (State & MeasValState.Empty) != 0;

        /// <summary>
        /// HasFlag is true only when every bit of Alarm is set in State.
        /// </summary>
        public readonly bool IsAlarm => State.HasFlag(MeasValState.Alarm);

        public readonly bool IsUndefinded => (State & MeasValState.Undefined) != 0;

        /// <summary>
        /// NaN marks the missing value, so it cannot be mistaken for a measured 0.
        /// </summary>
        public void InitAsEmpty()
        {
            State = MeasValState.Empty;
            Val = double.NaN;
        }

        public void Init(MeasValState initvalstate, double initval)
        {
            State = initvalstate;
            Val = initval;
        }
    }
}

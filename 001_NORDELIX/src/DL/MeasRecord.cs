/*
 * Represents one time-stamped record: an S104 time, a list of per-channel MeasVal entries and a
 * RecState flag set. Each flag property sets or clears one MeasRecState bit with bitwise
 * operations and leaves the other bits alone. The per-channel accessors catch index or null errors
 * and return fallback values instead (NaN, Empty, false, or true for IsEmptyValue), so a bad
 * channel index never raises an exception to the caller. CompareTo orders records by time, with
 * empty records after non-empty ones at the same time, and MeasRecords sorts with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDELIX.Sys;

namespace NORDELIX.DL
{
    public class MeasRecord
    {
        protected S104 time;

        public S104 Time { 
            get { return time; }
            set { time = value; }
        }
        
        public List<MeasVal> Values;

        public MeasRecState RecState { get; set; }
        
        /// <summary>
        /// A new record is Valid at time 0 and holds chcnt default values.
        /// </summary>
        public MeasRecord(int chcnt)
        {
            RecState = MeasRecState.Valid;
            Time = new S104(0);
            Values = new List<MeasVal>();
            for (int a = 0; a < chcnt; a++)
            {
                Values.Add(new MeasVal());
            }
        }
        
        /// <summary>
        /// Each of the chcnt values gets the same initial state and value; MeasRecords passes
        /// Undefined and 0 for the records it inserts.
        /// </summary>
        public MeasRecord(int chcnt, S104 time, MeasRecState recstate, MeasValState initvalstate, double initval)
        {
            RecState = recstate;
            Time = time;
            Values = new List<MeasVal>();
            for (int a = 0; a < chcnt; a++)
            {
                Values.Add(new MeasVal() { State = initvalstate, Val = initval });
            }
        }
        
        /// <summary>
        /// Values is still null here, so CopyFrom builds a new list and the copy never shares the
        /// source's list.
        /// </summary>
        public MeasRecord(MeasRecord source)
        {
            CopyFrom(source);
        }
        
        /// <summary>
        /// A null source resets the record to Empty state, time 0 and no values. A source with a
        /// null list leaves an empty list; otherwise the entries are copied one by one into this
        /// record's own list.
        /// </summary>
        public void CopyFrom(MeasRecord source)
        {
            if (null == source)
            {
                RecState = MeasRecState.Empty;
                Time = new S104(0);
                Values = new List<MeasVal>();
                return;
            }
            RecState = source.RecState;
            Time = source.Time;
            if (null == source.Values)
            {
                Values = new List<MeasVal>();
                return;
            }
            if (null == Values)
            {
                Values = new List<MeasVal>();
            }
            Values.Clear();
            for (int a = 0; a < source.Values.Count; a++)
            {
                Values.Add(source.Values[a]);
            }
        }
        
        /// <summary>
        /// Works like CopyFrom, but a longer own list keeps its length. With 4 own values and 2
        /// source values, positions 0 and 1 take the source entries, and positions 2 and 3 get
        /// initvalstate and initval, which default to Empty and NaN. A shorter own list is replaced
        /// by the source's entries.
        /// </summary>
        public void InsertFrom(MeasRecord source, MeasValState initvalstate = MeasValState.Empty, double initval = Double.NaN)
        {
            if (null == source)
            {
                RecState = MeasRecState.Empty;
                Time = new S104(0);
                Values = new List<MeasVal>();
                return;
            }
            RecState = source.RecState;
            Time = source.Time;
            if (null == source.Values)
            {
                // A source without a list leaves this record with a null list, which ValCount
                // reports as 0.
                Values = null;
                return;
            }
            if (null == Values)
            {
                Values = new List<MeasVal>();
            }
            if (Values.Count < source.Values.Count)
            {
                Values.Clear();
                for (int a = 0; a < source.Values.Count; a++)
                {
                    Values.Add(source.Values[a]);
                }
            }
            else
            {
                for (int a = 0; a < source.Values.Count; a++)
                {
                    Values[a] = source.Values[a];
                }
                for (int a = source.Values.Count; a < Values.Count; a++)
                {
                    Values[a] = new MeasVal() { State = initvalstate, Val = initval };
                }
            }
        }

        public int ValCount 
        {
            get
            {
                if (null != Values)
                {
                    return Values.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Sums unsigned 32-bit words, wrapping unless the build enables overflow checking. The sum
        /// covers both halves of Time.Ticks, the numeric RecState, and for each value its state and
        /// both halves of its double. Because it is a plain sum, swapping the values of two
        /// channels gives the same result.
        /// </summary>
        public uint CalculateCRC()
        {
            uint tmpcrc = 0;
            // One 8-byte buffer is reused to split each 64-bit quantity into the two 32-bit words
            // at offsets 0 and 4.
            DataStruct tempB8 = new DataStruct(8);
            tempB8.SetInt64(0, Time.Ticks);
            tmpcrc += tempB8.GetUInt32(4);
            tmpcrc += tempB8.GetUInt32(0);
            tmpcrc += (uint)RecState;
            if (null == Values)
            {
                return tmpcrc;
            }
            for (int a = 0; a < Values.Count; a++)
            {
                tmpcrc += (uint)GetValState(a);
                tempB8.SetDouble(0, GetVal(a));
                tmpcrc += tempB8.GetUInt32(4);
                tmpcrc += tempB8.GetUInt32(0);
            }
            return tmpcrc;
        }

        public double GetVal(int chidx)
        {
            try
            {
                return Values[chidx].Val;
            }
            catch
            {
                return Double.NaN;
            }
        }
        
        /// <summary>
        /// The element is read, changed and written back into the list, so the change takes effect
        /// even if MeasVal is a value type. A bad index or a null list is silently ignored.
        /// </summary>
        public void SetVal(int chidx, double val)
        {
            try
            {
                MeasVal measval = Values[chidx];
                measval.Val = val;
                Values[chidx] = measval;
            }
            catch
            {
            }
        }
        
        public MeasValState GetValState(int chidx)
        {
            try
            {
                return Values[chidx].State;
            }
            catch
            {
                return MeasValState.Empty;
            }
        }
        
        public void SetValState(int chidx, MeasValState state)
        {
            try
            {
                MeasVal measval = Values[chidx];
                measval.State = state;
                Values[chidx] = measval;
            }
            catch
            {
            }
        }

        /// <summary>
        /// True only when none of the bits in MeasRecState.Invalid are set.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return (RecState & MeasRecState.Invalid) == 0;
            }
        }
        
        public bool IsValidValue(int chidx)
        {
            try
            {
                MeasVal measval = Values[chidx];
                return measval.IsValid;
            }
            catch
            {
                return false;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return (RecState & MeasRecState.Empty) != 0;
            }
            set
            {
                if (value)
                {
                    RecState |= MeasRecState.Empty;
                }
                else
                {
                    RecState &= ~MeasRecState.Empty;
                }
            }
        }
        
        public bool IsUndefined
        {
            get
            {
                return (RecState & MeasRecState.Undefined) != 0;
            }   
            set
            {
                if (value)
                {
                    RecState |= MeasRecState.Undefined;
                }
                else
                {
                    RecState &= ~MeasRecState.Undefined;
                }
            }
        }
        
        public bool IsFaulty
        {
            get
            {
                return (RecState & MeasRecState.Faulty) != 0;
            }
            set
            {
                if (value)
                {
                    RecState |= MeasRecState.Faulty;
                }
                else
                {
                    RecState &= ~MeasRecState.Faulty;
                }
            }
        }

        /// <summary>
        /// Unlike the other per-value checks, a bad index counts as empty and returns true.
        /// </summary>
        public bool IsEmptyValue(int chidx)
        {
            try
            {
                MeasVal measval = Values[chidx];
                return measval.IsEmpty;
            }
            catch
            {
                return true;
            }
        }

        public bool IsAlarmValue(int chidx)
        {
            try
            {
                MeasVal measval = Values[chidx];
                return measval.IsAlarm;
            }
            catch
            {
                return false;
            }
        }

        public bool IsStamp
        {
            get
            {
                return (RecState & MeasRecState.Stamp) != 0;
            }
            set
            {
                if (value)
                {
                    RecState |= MeasRecState.Stamp;
                }
                else
                {
                    RecState &= ~MeasRecState.Stamp;
                }
            }
        }
        
        public bool IsGps
        {
            get
            {
                return (RecState & MeasRecState.GPS) != 0;
            }
            set
            {
                if (value)
                {
                    RecState |= MeasRecState.GPS;
                }
                else
                {
                    RecState &= ~MeasRecState.GPS;
                }
            }
        }
        
        public bool IsTemporary
        {
            get
            {
                return (RecState & MeasRecState.Temporary) != 0;
            }
            set
            {
                if (value)
                {
                    RecState |= MeasRecState.Temporary;
                }
                else
                {
                    RecState &= ~MeasRecState.Temporary;
                }
            }
        }
        
        public bool InvalidCrc
        {
            get
            {
                return (RecState & MeasRecState.CrcError) != 0;
            }
            set
            {
                if (value)
                {
                    RecState |= MeasRecState.CrcError;
                }
                else
                {
                    RecState &= ~MeasRecState.CrcError;
                }
            }
        }

        public bool Alternated
        {
            get
            {
                return (RecState & MeasRecState.Alternated) != 0;
            }
            set
            {
                if (value)
                {
                    RecState |= MeasRecState.Alternated;
                }
                else
                {
                    RecState &= ~MeasRecState.Alternated;
                }
            }
        }

        /// <summary>
        /// A null argument sorts before this record. At equal times an empty record sorts after a
        /// non-empty one, so an empty record compared with a filled one returns +1, while two empty
        /// or two non-empty records compare equal.
        /// </summary>
        public int CompareTo(MeasRecord AItem)
        {
            if (null == AItem)
            {
                return 1;
            }
            if (Time.Compare(AItem.Time) == 0)
            {
                if (IsEmpty)
                {
                    if (!AItem.IsEmpty)
                    {
                        return +1;
                    }
                    return 0;
                }
                if (AItem.IsEmpty)
                {
                    return -1;
                }
                return 0;
            }
            return Time.Compare(AItem.Time);
        }
    }
}

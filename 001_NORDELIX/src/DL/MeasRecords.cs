/*
 * A list of MeasRecord kept in time order, with searches that rely on that order. SortRecords
 * establishes the order, and IndexOf, FirstIndexFrom, LastIndexUntil and FindNeighborIndices are
 * binary searches over Time that return -1 when no record qualifies. FindOrInsertNew uses
 * FindNeighborIndices to return the record at a given time, or to insert a new one with Undefined
 * values at the sorted position. InterpolateUndefinedData later fills such Undefined values
 * linearly from their defined neighbours, while Interpolate and CalculateMeanValues derive a
 * single record from two records or from all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDELIX.DL.NORDELIX3;
using NORDELIX.Sys;

namespace NORDELIX.DL
{
    public class MeasRecords : List<MeasRecord>
    {
        public MeasRecords(int capacitystep = 128)
        {
        }

        public void SetCapicity(int capicity)
        {
        }
        
        public void SortRecords()
        {
            // Null entries are dropped, so the index searches, which read the last entry as the
            // latest record, only meet real records.
            RemoveAll(item => item == null);
            // List.Sort is not stable, so records with equal time and the same emptiness may end
            // up in any order. Through MeasRecord.CompareTo, equal times place non-empty records
            // before empty ones.
            Sort((item1, item2) =>
            {
                if (item1 == null && item2 == null) 
                {
                    return 0;
                }
                else if (item1 == null) 
                {
                    return 1;
                }
                else if (item2 == null) 
                {
                    return -1;
                } 
                else 
                {
                    return item1.CompareTo(item2);
                } 
            });
        }
        
        /// <summary>
        /// Converts the time through an S104 whose DateTime is set to it.
        /// </summary>
        public int IndexOf(DateTime time, Boolean autorange = true)
        {
            return IndexOf(new S104() { DateTime = time }, autorange);
        }

        /// <summary>
        /// Returns the index of an exact time match, or of the nearer of the two neighbours when
        /// the time lies between records. A time before the first or after the last record maps to
        /// 0 or Count - 1 when autorange is set, and to -1 otherwise. An empty list gives -1.
        /// </summary>
        public int IndexOf(S104 time, Boolean autorange = true)
        {
            if (Count > 0)
            {
                S104 startTime = this[0].Time;
                S104 endTime = this[this.Count - 1].Time;

                if (time.Compare(startTime) < 0)
                {
                    if (autorange)
                    {
                        return 0;
                    }
                    return -1;
                }
                else if (time.Compare(startTime) == 0)
                {
                    return 0;
                }
                else if (time.Compare(endTime) == 0)
                {
                    return this.Count - 1;
                }
                else if (time.Compare(endTime) > 0)
                {
                    if (autorange)
                    {
                        return Count - 1;
                    }
                    return -1;
                }

                Int32 startindex = 0;
                Int32 endindex = Count - 1;
                
                if ((endindex > startindex) && (time.Compare(startTime) > 0) && (time.Compare(endTime) < 0))
                {
                    Int32 index;
                    // Narrows startindex and endindex around the time until they are adjacent or
                    // one of them hits it exactly. For times 0, 10, 20, 30 and a target of 17,
                    // index 1 (time 10) moves startindex to 1, index 2 (time 20) moves endindex to
                    // 2, and the loop ends with the pair 1 and 2.
                    do
                    {
                        index = startindex + (endindex - startindex) / 2;
                        startTime = this[index].Time;
                        if (time.Compare(startTime) <= 0)
                        {
                            endindex = index;
                        }
                        if (time.Compare(startTime) >= 0)
                        {
                            startindex = index;
                        }
                    } while ((time.Compare(startTime) != 0) && (endindex - startindex > 1));

                    startTime = this[startindex].Time;
                    if (time.Compare(startTime) == 0)
                    {
                        return startindex;
                    }
                    endTime = this[endindex].Time;
                    if (time.Compare(endTime) == 0)
                    {
                        return endindex;
                    }

                    // Picks the closer neighbour by tick distance, and a tie goes to the earlier
                    // record. For the target 17 the distances are 7 and 3, so index 2 is returned.
                    Int64 prediff = Math.Abs(time.Ticks - startTime.Ticks);
                    Int64 postdiff = Math.Abs(endTime.Ticks - time.Ticks);
                    if (postdiff < prediff)
                    {
                        return endindex;
                    }
                    return startindex;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Returns the first index whose time is at or after the given time, or -1 when the last
        /// record is earlier. For times 0, 10, 20, 30 and a target of 15, the search ends with
        /// indices 1 and 2, and since 10 is earlier than 15 the result is 2. A time at or before
        /// the first record gives 0.
        /// </summary>
        public int FirstIndexFrom(S104 time)
        {
            if (Count > 0)
            {
                int startindex;
                int middleindex = 0;
                int endindex = Count - 1;
                if (this[endindex].Time.Compare(time) >= 0)
                {
                    while ((endindex - middleindex) > 1)
                    {
                        startindex = middleindex + (endindex - middleindex) / 2;
                        if (this[startindex].Time.Compare(time) < 0)
                        {
                            middleindex = startindex;
                        }
                        if (this[startindex].Time.Compare(time) >= 0)
                        {
                            endindex = startindex;
                        }
                    }
                    if (this[middleindex].Time.Compare(time) < 0)
                    {
                        return endindex;
                    }
                    return middleindex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Mirrors FirstIndexFrom: returns the last index whose time is at or before the given
        /// time, or -1 when the first record is later. For times 0, 10, 20, 30 and a target of 15,
        /// the search ends with 1 and 2, and since 20 is later the result is 1.
        /// </summary>
        public int LastIndexUntil(S104 time)
        {
            if (Count > 0)
            {
                int startindex;
                int middleindex = 0;
                int endindex = Count - 1;
                
                if (this[middleindex].Time.Compare(time) <= 0)
                {
                    while ((endindex - middleindex) > 1)
                    {
                        startindex = middleindex + (endindex - middleindex) / 2;
                        if (this[startindex].Time.Compare(time) <= 0)
                        {
                            middleindex = startindex;
                        }
                        if (this[startindex].Time.Compare(time) > 0)
                        {
                            endindex = startindex;
                        }
                    }
                    if (this[endindex].Time.Compare(time) > 0)
                    {
                        return middleindex;
                    }
                    return endindex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Searches the window from startindex to endindex, swapping the bounds if given in reverse
        /// and clamping them to the list. It returns true with equal indices on an exact hit, or
        /// with the bracketing pair otherwise. It returns false with -1 and 0 when the list is
        /// empty or the time is before the window's first record, and with Count - 1 and Count when
        /// the time is after the window's last record.
        /// </summary>
        public Boolean FindNeighborIndices(S104 time, int startindex, int endindex, out int preindex, out int postindex)
        {
            preindex = -1;
            postindex = 0;
            if (Count == 0)
            {
                return false;
            }
            if (startindex > endindex)
            {
                int index = endindex;
                endindex = startindex;
                startindex = index;
            }
            startindex = Math.Max(startindex, 0);
            endindex = Math.Min(endindex, Count - 1);
            Int64 time64 = time.Ticks;
            Int64 start64 = this[startindex].Time.Ticks;
            if (time64 < start64)
            {
                return false;
            }
            Int64 end64 = this[endindex].Time.Ticks;
            if (time64 > end64)
            {
                preindex = Count - 1;
                postindex = Count;
                return false;
            }
            for (Boolean continuesearch = (time64 > start64) && (time64 < end64) && (endindex > startindex); continuesearch;)
            {
                int index = startindex + (endindex - startindex) / 2;
                start64 = this[index].Time.Ticks;
                if (time64 <= start64)
                {
                    endindex = index;
                }
                if (time64 >= start64)
                {
                    startindex = index;
                }
                continuesearch = (time64 != start64) && (endindex - startindex > 1);
            }
            start64 = this[startindex].Time.Ticks;
            end64 = this[endindex].Time.Ticks;
            if (time64 == start64)
            {
                preindex = startindex;
                postindex = startindex;
            }
            else if (time64 == end64)
            {
                preindex = endindex;
                postindex = endindex;
            }
            else
            {
                preindex = startindex;
                postindex = endindex;
            }
            return true;
        }
        
        /// <summary>
        /// Returns the record at the given time, creating one when none exists, and moves
        /// startindex to its position so that repeated calls with rising times search only from
        /// there on.
        /// </summary>
        public MeasRecord FindOrInsertNew(S104 time, ref int startindex, int chcnt, MeasRecState recstate)
        {
            MeasRecord record;
            int c1index;
            int c2index;

            if (FindNeighborIndices(time, startindex, Count - 1, out c1index, out c2index))
            {
                if (c1index == c2index)
                {
                    record = this[c1index];
                    startindex = c1index;
                }
                else
                {
                    // The new record is inserted before the upper neighbour, which keeps the list
                    // sorted. Its values are Undefined with 0, so InterpolateUndefinedData can
                    // fill them later.
                    record = new MeasRecord(chcnt, time, recstate, MeasValState.Undefined, 0);
                    Insert(c2index, record);
                    startindex = c2index;
                }
            }
            else if (c1index < 0)
            {
                // -1 only means the time is before the search window, which need not start at 0,
                // so the whole list is searched again before a record is inserted at the front.
                if (startindex > 0)
                {
                    startindex = 0;
                    return FindOrInsertNew(time, ref startindex, chcnt, recstate);
                }
                record = new MeasRecord(chcnt, time, recstate, MeasValState.Undefined, 0);
                Insert(0, record);
                startindex = 0;
            }
            else
            {
                // Reached when the time is after the last record, so appending keeps the order.
                record = new MeasRecord(chcnt, time, recstate, MeasValState.Undefined, 0);
                Add(record); 
                startindex = Count - 1;
            }
            return record;
        }
        
        /// <summary>
        /// Interpolates each channel linearly between the two records and marks every result Valid.
        /// For prerecord at tick 0 with value 2, postrecord at tick 20 with value 6 and time 5, the
        /// result is (6 - 2) / 20 * 5 + 2 = 3.
        /// </summary>
        public static MeasRecord Interpolate(S104 time, int chcnt, MeasRecord prerecord, MeasRecord postrecord)
        {
            MeasRecord record = new MeasRecord(chcnt) { Time = time };
            long spantime = postrecord.Time.Ticks - prerecord.Time.Ticks;
            double  span;
            double pospan;
            double left;
            for (int i = 0; i < chcnt; i++)
            {
                left = prerecord.GetVal(i);
                span = postrecord.GetVal(i);
                pospan = time.Ticks - prerecord.Time.Ticks;
                span = ((span - left) / spantime) * pospan;
                span = span + left;
                record.SetValState(i, MeasValState.Valid);
                record.SetVal(i, span);
            }
            return record;
        }

        /// <summary>
        /// Fills runs of Undefined values channel by channel: all channels when chindex is
        /// negative, only chindex otherwise, and none when chindex is at or above chcnt. Each
        /// record's Values is indexed directly, so every record needs an entry for each channel
        /// processed.
        /// </summary>
        public void InterpolateUndefinedData(int chcnt, int chindex = -1)
        {
            if (chindex >= chcnt)
            {
                return;
            }
            int startch = chindex < 0 ? 0 : chindex;
            int endch = chindex < 0 ? chcnt - 1 : chindex;
            MeasValState[] precalcstate = new MeasValState[chcnt];
            int[] preciscalced = new int[chcnt];
            int[] prework = new int[chcnt];
            for (int a = 0; a < chcnt; a++)
            {
                precalcstate[a] = MeasValState.Empty;
                preciscalced[a] = -1;
                prework[a] = 0;
            }
            MeasRecord meas;
            MeasVal val;
            double change;
            S104 IscalcTime = new S104(0);
            MeasValState IscalcState = MeasValState.Empty;
            double IscalcVal;
            double CurVal;
            for(int ch = startch; ch <= endch; ch++)
            {
                for (int i = 0; i < Count; i++)
                {
                    meas = this[i];
                    val = meas.Values[ch];
                    // Undefined values are only counted here. They are filled when the next
                    // defined value of the channel is reached, so a run at the end of the list
                    // stays Undefined.
                    if (val.IsUndefinded)
                    {
                        prework[ch]++;
                        continue;
                    }
                    if (prework[ch] > 0)
                    {
                        change = 0;
                        IscalcTime.Ticks = 0;
                        IscalcVal = 0;
                        IscalcState = MeasValState.Empty;
                        // Interpolation needs an earlier defined value, both ends valid and
                        // different times. Otherwise slope, base value and base time stay 0, and
                        // the run is filled with 0 and state Empty; this includes a run at the
                        // start of the list. For value 2 at tick 0, value 6 at tick 20 and one
                        // Undefined record at tick 10, the slope is 0.2 and the filled value is 4
                        // with state Valid.
                        if (preciscalced[ch] >= 0 && val.IsValid && MeasVal.StateIsValid(precalcstate[ch]))
                        {
                            IscalcTime.Ticks = this[preciscalced[ch]].Time.Ticks;
                            if (meas.Time.Compare(IscalcTime) != 0)
                            {
                                IscalcVal = this[preciscalced[ch]].GetVal(ch);
                                IscalcVal = Core.Validate(IscalcVal);
                                change = (val.Val - IscalcVal) / (meas.Time.Ticks - IscalcTime.Ticks);
                                IscalcState = MeasValState.Valid;
                            }
                        }
                        for (int j = preciscalced[ch]+1; j < i; j++)
                        {
                            CurVal = change * (this[j].Time.Ticks - IscalcTime.Ticks) + IscalcVal;
                            this[j].SetValState(ch, IscalcState);
                            this[j].SetVal(ch, CurVal);
                        }
                    }
                    // The current record becomes the start point for the next run in this channel.
                    precalcstate[ch] = meas.GetValState(ch);
                    preciscalced[ch] = i;
                    prework[ch] = 0;
                }
            }
        }
        
        /// <summary>
        /// Walks backwards so that RemoveAt does not shift records that have not been checked yet.
        /// </summary>
        public void DeleteTemporaryRecords()
        {
            for (int i = Count - 1; i >= 0; --i)
            {
                if (this[i].RecState.HasFlag(MeasRecState.Temporary))
                {
                    RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Averages each channel over all records, skipping values that Core.IsValid rejects, and
        /// stamps the result with the given time. Channels are counted from the first record's
        /// ValCount. For values 2, invalid and 4, the sum is 6 over 2 values, giving 3. A channel
        /// with one valid value keeps it, and a channel with none keeps the first record's value.
        /// An empty list gives default values, and a single record is copied.
        /// </summary>
        public MeasRecord CalculateMeanValues(S104 time, int chcnt)
        {
            if (Count == 0)
            {
                return new MeasRecord(chcnt) { Time = time };
            }
            if (Count == 1)
            {
                return new MeasRecord(this[0]) { Time = time };
            }

            MeasRecord sourcerecord = this[0];
            MeasRecord outputrecord = new MeasRecord(sourcerecord) { Time = time };
            double val;
            double sum;
            int cnt;
            for (int ch = 0; ch < sourcerecord.ValCount; ch++)
            {
                sourcerecord = this[0];
                sum = outputrecord.GetVal(ch);
                cnt = (Core.IsValid(sum)) ? 1 : 0;
                for (int i = 1; i < Count; i++)
                { 
                    sourcerecord = this[i];
                    val = sourcerecord.GetVal(ch);
                    if (Core.IsValid(val))
                    {
                        sum = outputrecord.GetVal(ch);
                        // The running sum is kept in outputrecord itself, and an invalid first
                        // value is replaced by the first valid one rather than added to.
                        sum = Core.IsValid(sum) ? sum + val : val;
                        outputrecord.SetVal(ch, sum);
                        cnt++;
                    }
                }
                if (cnt > 1)
                {
                    sum = outputrecord.GetVal(ch);
                    sum /= cnt;
                    outputrecord.SetVal(ch, sum);
                }
            }
            return outputrecord;    
        }
    }
}

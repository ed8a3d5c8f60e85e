/*
 * Provides in-memory storage for measurement records, GPS positions, stamps, logbook entries, test
 * phases and sensor adjustments, plus a DataStorage container that holds one storage of each kind.
 * The base classes share one protocol. Writing is PrepareInsert (optionally resetting), then
 * repeated Insert, then FinishInsert. Reading is PrepareSelection, then GetFirstSelected and
 * GetNextSelected until null, then FinishSelection. Each base CopyFrom drives that protocol from a
 * source storage to a target, so derived classes only supply the primitives. MeasDataStorage also
 * builds averaged series on top of its selection cursor by grouping records into time buckets and
 * interpolating across empty ones. The Simple* classes keep lists that are sorted at FinishInsert
 * and answer selections and time lookups from them.
 */
using NORDELIX.DL.MeasData;
using NORDELIX.DL.Logbook;
using NORDELIX.Sys;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORDELIX.DL.Storage
{
    #region MeasData storage
    /// <summary>
    /// measurement data storage interface with runtime storage
    /// </summary>
    public class MeasDataStorage
    {
        /// <summary>
        /// Set by PrepareProgress from the selection options and read by SetProgress: the display
        /// to notify, and the start and length in ticks of the selected time range.
        /// </summary>
        protected DisplayMessages SelectionDisplay;
        protected Int64 ProgressStart;
        protected Int64 ProgressDuration;

        /// <summary>
        /// 0 while a selection runs normally; AbortSelection sets -1, which ends the loops in
        /// GetMeasValues and GetMeanValues at their next step. PrepareSelection puts it back to 0,
        /// so an abort made before a new selection starts has no effect on it.
        /// </summary>
        protected int SelectionState = 0;

        #region Insert

        /// <summary>
        /// With reset set, existing content is cleared first through the overridable Reset;
        /// channelcount is unused here and is passed on for overrides.
        /// </summary>
        public virtual void PrepareInsert(bool reset, int channelcount)
        {
            if (reset) Reset();
        }

        /// <summary>
        /// The base implementations store nothing. Callers must call FinishInsert after the last
        /// Insert, because derived classes do work there; SimpleMeasDataStorage sorts and builds
        /// its time ranges in it.
        /// </summary>
        public virtual void Insert(MeasRecord item) {}
        public virtual void FinishInsert() {}

        #endregion

        #region Selection

        protected void PrepareProgress(MeasDataSelectionOptions options)
        {
            SelectionDisplay = options.Display;
            ProgressStart = options.TimeRange.From.Ticks;
            ProgressDuration = options.TimeRange.Duration.Ticks;
        }
        /// <summary>
        /// Reports the position of time within the selected range as a fraction. Example: From at
        /// 1000 ticks, duration 500, record time 1250 gives (1250 - 1000) / 500 = 0.5. Times
        /// outside the range give values below 0 or above 1; nothing clamps them.
        /// </summary>
        protected void SetProgress(S104 time)
        {
            // A zero-length range has no meaningful fraction, so no progress is reported for it.
            if (ProgressDuration == 0) return;
            // Exceptions from the display are swallowed, so progress reporting cannot end the
            // selection.
            try
            {
                double prg = (time.Ticks - ProgressStart) / (double)ProgressDuration;
                if (SelectionDisplay != null) SelectionDisplay.WriteProgress(prg, time.DateTime);
            }
            catch
            {
                // no notification!
            }
        }
        /// <summary>
        /// Overrides must call this base version so the abort flag is cleared and progress is set
        /// up before iteration starts.
        /// </summary>
        public virtual void PrepareSelection(MeasDataSelectionOptions options)
        {
            SelectionState = 0;
            PrepareProgress(options);
        }
        /// <summary>
        /// The default cursor members describe an empty selection: GetFirstSelected returns null,
        /// so loops over a base instance end at once.
        /// </summary>
        public virtual Int64 SelectionCount { get { return 0; } }
        public virtual MeasRecord GetFirstSelected() { return null; }
        public virtual MeasRecord GetNextSelected() { return null; }
        public virtual Double SelectionProgress { get { return 0D; } }
        public void AbortSelection()
        {
            SelectionState = -1;
        }
        public virtual void FinishSelection() { }

        /// <summary>
        /// Returns every selected record unchanged when Interval is 0. Any other interval is handed
        /// to GetMeanValues, which hands Interval 0 back here, so the two never recurse into each
        /// other.
        /// </summary>
        public MeasRecords GetMeasValues(MeasDataSelectionOptions options)
        {
            if (options.Interval != 0L) return GetMeanValues(options);

            MeasRecords result = new MeasRecords();
            PrepareSelection(options);
            // SelectionCount is 64-bit while the capacity is an int, so counts beyond
            // Int32.MaxValue are clamped.
            result.SetCapicity(SelectionCount > Int32.MaxValue ? Int32.MaxValue : (int)SelectionCount);
            // Iteration stops at the first null record or once AbortSelection has set the state to
            // -1; FinishSelection runs in both cases.
            for (MeasRecord mrec = GetFirstSelected(); mrec != null && SelectionState == 0; mrec = GetNextSelected())
            {
                SetProgress(mrec.Time);
                result.Add(mrec);
            }
            FinishSelection();
            return result;
        }
        /// <summary>
        /// The base default reports no data, with From and Until both at -1 ticks.
        /// </summary>
        public virtual MeasDataInfo PrgInfo
        {
            get
            {
                return new MeasDataInfo() { From = new S104(-1L), Until = new S104(-1L) };
            }
        }

        /// <summary>
        /// A null result means no time ranges are known.
        /// </summary>
        public virtual List<MeasData.TimeRange> GetTimeRanges() { return null; }

        #endregion

        #region Processing and analyzing

        /// <summary>
        /// Called by PrepareInsert when reset is set and by CopyFrom with a null source; the base
        /// version does nothing.
        /// </summary>
        public virtual void Reset() {}

        /// <summary>
        /// Returns the end of the interval bucket that contains time, and steps from one bucket end
        /// to the next when called with a previous result. For a positive interval the buckets are
        /// multiples of it: with interval 10, time 23 gives i = 2, resttime 20 and result 30. Time
        /// 30 gives 40, so a time exactly on a boundary moves to the following bucket. Non-positive
        /// intervals select calendar steps instead.
        /// </summary>
        private S104 CalculateIntervalTime(S104 time, Int64 interval, bool init = false)
        {
            S104 result = new S104(time.Ticks);
            S104 resttime = new S104(time.Ticks);

            if (interval > 0)
            {
                #region calculate smallest unit
                Int64 i = time.Ticks / interval;
                resttime.Ticks = i * interval;
                result.Ticks = (i + 1) * interval;
                #endregion
            }
            else
            {
                #region calculate at least a day
                // For the week, month and year interval values, the bucket runs from midnight of
                // the given day for seven days, one month or one year. Any other non-positive
                // value falls back to one-minute buckets.
                resttime.DateTime = time.DateTime.Date;
                if (interval == Intervals.Week.Ticks) result.DateTime = time.DateTime.Date.AddDays(7);
                else if (interval == Intervals.Month.Ticks) result.DateTime = time.DateTime.Date.AddMonths(1);
                else if (interval == Intervals.Year.Ticks) result.DateTime = time.DateTime.Date.AddYears(1);
                else
                {
                    Int64 i = time.Ticks / Intervals.Minute.Ticks;
                    resttime.Ticks = i * Intervals.Minute.Ticks;
                    result.Ticks = (i + 1) * Intervals.Minute.Ticks;
                }
                // With init set, a time equal to the computed end yields the start of its unit
                // instead of the end.
                if (init && time.DateTime.CompareTo(result.DateTime) == 0) return resttime;
                #endregion
            }
            return result;
        }
        /// <summary>
        /// Appends one record stamped with time that holds, per channel, the mean of the valid
        /// values in ivmeasrecs; an empty ivmeasrecs adds nothing. The first record is copied as
        /// the starting value, and later valid values are summed into it. Example for one channel
        /// with values 2, invalid, 4: start at 2 with count 1, skip the invalid value, then 4 gives
        /// sum 6 and count 2, so the result is 3.
        /// </summary>
        private void CalculateMeanValues(S104 time, MeasRecords ivmeasrecs, MeasRecords destmeasrecs)
        {
            if (ivmeasrecs.Count > 0)
            {
                MeasRecord firstmeasrec = ivmeasrecs[0];
                MeasRecord resultmeasrec = new MeasRecord(firstmeasrec) { Time = time };
                for (int i = 0; i < firstmeasrec.ValCount; i++)
                {
                    firstmeasrec = ivmeasrecs[0];
                    double val = resultmeasrec.GetVal(i);
                    // If the first record's value is invalid it counts 0, and the first valid
                    // later value replaces it rather than being added to it.
                    int count = Core.IsValid(val) ? 1 : 0;
                    for (int j = 1; j < ivmeasrecs.Count; j++)
                    {
                        firstmeasrec = ivmeasrecs[j];
                        double nextval = firstmeasrec.GetVal(i);
                        if (Core.IsValid(nextval))
                        {
                            val = resultmeasrec.GetVal(i);
                            val = Core.IsValid(val) ? val + nextval : nextval;
                            resultmeasrec.SetVal(i, val);
                            count++;
                        }
                    }
                    // With count 0 the copied invalid value stays; with count 1 the single valid
                    // value is already the mean.
                    if (count > 1)
                    {
                        val = resultmeasrec.GetVal(i);
                        val /= count;
                        resultmeasrec.SetVal(i, val);
                    }
                }
                destmeasrecs.Add(resultmeasrec);
            }
        }
        /// <summary>
        /// Builds a record at time by linear interpolation, per channel, between premeasrec and
        /// postmeasrec, copying the other content of premeasrec. Example: pre at 12 ticks with 1.0,
        /// post at 35 ticks with 3.3, time 30 gives (3.3 - 1.0) / 23 * 18 + 1.0 = 2.8.
        /// </summary>
        private MeasRecord Interpolate(S104 time, MeasRecord premeasrec, MeasRecord postmeasrec)
        {
            MeasRecord interpolated = new MeasRecord(premeasrec) { Time = time };
            double preval;
            double postval;
            double ipval;
            Int64 valtimediff = postmeasrec.Time.Ticks - premeasrec.Time.Ticks;
            for (int i = 0; i < interpolated.ValCount; i++)
            {
                preval = premeasrec.GetVal(i);
                postval = postmeasrec.GetVal(i);
                // When only one side is valid its value is used unchanged; when neither is, NaN
                // results and the state is marked Range.
                if (Core.IsValid(preval) && Core.IsValid(postval))
                {
                    try
                    {
                        // If both records share a time, valtimediff is 0 and the earlier value is
                        // taken instead of dividing by zero.
                        ipval = (valtimediff > 0L) ?
                                (postval - preval) / valtimediff * (time.Ticks - premeasrec.Time.Ticks) + preval :
                                preval;
                    }
                    catch
                    {
                        ipval = preval;
                    }
                }
                else if (Core.IsValid(preval)) ipval = preval;
                else if (Core.IsValid(postval)) ipval = postval;
                else ipval = Double.NaN;
                interpolated.SetVal(i, ipval);
                interpolated.SetValState(i, Core.IsValid(ipval) ? MeasValState.Valid : MeasValState.Range);
            }
            return interpolated;
        }
        /// <summary>
        /// Averages the selected records into buckets produced by CalculateIntervalTime, giving one
        /// result record per bucket stamped with the bucket end. Records up to and including the
        /// bucket end collect in ivmeasrecs, and the first record past it closes the bucket. Each
        /// bucket end still before that record gets an interpolated record when
        /// InterpolateMissingData is set. Example with interval 10 and records at 3, 7, 12 and 35:
        /// the mean of 3 and 7 at 10, the mean of 12 at 20, an interpolated record at 30, and 35
        /// opens the bucket ending at 40.
        /// </summary>
        public MeasRecords GetMeanValues(MeasDataSelectionOptions options)
        {
            if (options.Interval == 0L) return GetMeasValues(options);

            MeasRecords result = new MeasRecords();
            MeasRecords ivmeasrecs = new MeasRecords();
            // A negative bucket end marks that no valid record has been seen yet.
            S104 currentinterval = new S104(-1);
            PrepareSelection(options);
            for (MeasRecord mrec = GetFirstSelected(); mrec != null && SelectionState == 0; mrec = GetNextSelected())
            {
                SetProgress(mrec.Time);
                // An empty record closes the current bucket, stamped with its last record's time
                // rather than the bucket end, and restarts bucketing after the empty record.
                // Because ivmeasrecs is cleared, no interpolation happens across the gap that
                // follows.
                if (mrec.IsEmpty)
                {
                    if (ivmeasrecs.Count > 0) CalculateMeanValues(ivmeasrecs[ivmeasrecs.Count - 1].Time, ivmeasrecs, result);
                    currentinterval = CalculateIntervalTime(mrec.Time, options.Interval);
                    ivmeasrecs.Clear();
                }
                else if (mrec.IsValid)
                {
                    // Records that are neither empty nor valid are skipped entirely. The first
                    // valid record sets the bucket end with init set, so buckets align to the
                    // interval grid rather than to that record.
                    if (currentinterval.Ticks < 0L)
                    {
                        currentinterval = CalculateIntervalTime(mrec.Time, options.Interval, true);
                        ivmeasrecs.Clear();
                        ivmeasrecs.Add(mrec);
                    }
                    else if (mrec.Time > currentinterval)
                    {
                        // The closed bucket is stamped with its end, not with its records' times.
                        CalculateMeanValues(currentinterval, ivmeasrecs, result);
                        currentinterval = CalculateIntervalTime(currentinterval, options.Interval);
                        while (currentinterval < mrec.Time)
                        {
                            if (options.InterpolateMissingData && ivmeasrecs.Count > 0)
                            {
                                try
                                {
                                    // Interpolation runs between the last record of the closed
                                    // bucket and the record that opened the gap; any exception
                                    // leaves that bucket without a record.
                                    MeasRecord premeasrec = ivmeasrecs[ivmeasrecs.Count - 1];
                                    MeasRecord postmeasrec = mrec;
                                    MeasRecord interpolated = Interpolate(currentinterval, premeasrec, postmeasrec);
                                    if (interpolated != null) result.Add(interpolated);
                                }
                                catch
                                {
                                    // no interpolation if nothing to do ...
                                }
                            }
                            currentinterval = CalculateIntervalTime(currentinterval, options.Interval);
                        }
                        ivmeasrecs.Clear();
                        ivmeasrecs.Add(mrec);
                    }
                    else ivmeasrecs.Add(mrec);
                }
            }
            // The final bucket is only emitted when its last record lies at or past the current
            // bucket end. With records at 3, 7, 12 and 35 and interval 10, the record at 35
            // against end 40 produces no final record.
            if (ivmeasrecs.Count > 0 && ivmeasrecs[ivmeasrecs.Count - 1].Time >= currentinterval)
                CalculateMeanValues(currentinterval, ivmeasrecs, result);
            FinishSelection();
            return result;
        }

        /// <summary>
        /// With Interval 0 this returns every selected record in order, and the loop does not check
        /// SelectionState.
        /// </summary>
        public MeasRecords GetCyclicData(MeasDataSelectionOptions options)
        {
            MeasRecord mrec = null;
            MeasRecords records = new MeasRecords();

            PrepareSelection(options);

            if (options.Interval == 0L)
            {
                mrec = GetFirstSelected();
                while (mrec != null)
                {
                    records.Add(mrec);
                    mrec = GetNextSelected();
                }
            }
            else
            {
                S104 intervaltime = new S104(-1L);
                MeasRecords linerecords = new MeasRecords();
                mrec = GetFirstSelected();
                while (mrec != null)
                {
                    if (mrec.IsValid && intervaltime.Ticks < 0L)
                    {
                        intervaltime = CalculateIntervalTime(mrec.Time, options.Interval);
                        bool onlychanged = options.ChangedValsOnly;
                        linerecords.Clear();
                    }
                    mrec = GetNextSelected();
                }
            }
            FinishSelection();
            return records;
        }

        #endregion

        /// <summary>
        /// Copies every record of source into this storage through the insert protocol; a null
        /// source only triggers the optional reset. The source is read with default options for
        /// channelcount. FinishSelection on the source comes before FinishInsert here, so
        /// post-insert work such as sorting runs after all records are in.
        /// </summary>
        public void CopyFrom(MeasDataStorage source, int channelcount, bool reset)
        {
            if (source == null)
            {
                if (reset) Reset();
            }
            else
            {
                PrepareInsert(reset, channelcount);
                source.PrepareSelection(new MeasDataSelectionOptions(channelcount));
                for (MeasRecord item = source.GetFirstSelected(); item != null; item = source.GetNextSelected())
                    Insert(item);
                source.FinishSelection();
                FinishInsert();
            }
        }
    }
    #endregion

    #region GPS storage
    #region GPS storage interface
    /// <summary>
    /// global positioning data storage interface
    /// </summary>
    public class GpsDataStorage
    {
        /// <summary>
        /// Base storages hold nothing: Available and DataAvailable are false, and Find and the
        /// cursor return null.
        /// </summary>
        public virtual bool Available { get { return false; } }

        public virtual void Reset() { }

        #region Insert

        public virtual void PrepareInsert(bool reset)
        {
            if (reset) Reset();
        }

        public virtual void Insert(GlobalPosition item) {}
        public virtual void Insert(List<GlobalPosition> source) {}
        public virtual void FinishInsert() {}

        #endregion

        public virtual GlobalPosition Find(S104 time) { return null; }
        public virtual Boolean DataAvailable(TimeRange timerange) { return false; }

        // for selection
        public virtual void PrepareSelection() { }
        public virtual GlobalPosition GetFirstSelected() { return null; }
        public virtual GlobalPosition GetNextSelected() { return null; }
        public virtual void FinishSelection() { }

        /// <summary>
        /// Follows the same copy protocol as the measurement storage; a null source means only an
        /// optional reset of this storage.
        /// </summary>
        public void CopyFrom(GpsDataStorage source, bool reset)
        {
            if (source == null)
            {
                if (reset) Reset();
            }
            else
            {
                PrepareInsert(reset);
                source.PrepareSelection();
                for (GlobalPosition item = source.GetFirstSelected(); item != null; item = source.GetNextSelected())
                    Insert(item);
                source.FinishSelection();
                FinishInsert();
            }
        }
    }
    #endregion
    #endregion

    #region Stamp storage
    // Stamp storage interface
    public class StampStorage
    {
        public virtual void Reset() {}

        #region Insert
        public virtual void PrepareInsert(bool reset)
        {
            if (reset) Reset();
        }
        public virtual void Insert(Stamp item) {}
        public virtual void Insert(List<Stamp> source) {}
        public virtual void FinishInsert() {}
        #endregion

        /// <summary>
        /// Returns null in the base class; SimpleStampStorage looks the time up in its sorted list.
        /// </summary>
        public virtual Stamp Find(S104 time) { return null; }


        // for selection
        public virtual void PrepareSelection() { }
        public virtual Stamp GetFirstSelected() { return null; }
        public virtual Stamp GetNextSelected() { return null; }
        public virtual void FinishSelection() { }

        public void CopyFrom(StampStorage source, bool reset)
        {
            if (source == null)
            {
                if(reset) Reset();
            }
            else
            {
                PrepareInsert(reset);
                source.PrepareSelection();
                for (Stamp item = source.GetFirstSelected(); item != null; item = source.GetNextSelected())
                    Insert(item);
                source.FinishSelection();
                FinishInsert();
            }
        }
    }
    #endregion

    #region Test phase storage
    #region Testphase storage interface
    /// <summary>
    /// test phase data storage interface
    /// </summary>
    public class TestPhaseStorage
    {
        public virtual void Reset() {}

        #region Insert
        public virtual void PrepareInsert(bool reset)
        {
            if(reset) Reset();
        }
        public virtual void Insert(TestPhase item) {}
        public virtual void Insert(List<TestPhase> source) {}
        public virtual void FinishInsert() {}
        #endregion

        /// <summary>
        /// The base class reports no data and an empty selection. The overload of PrepareSelection
        /// taking a time range is there for overrides, while CopyFrom uses the parameterless form.
        /// </summary>
        public virtual Boolean DataAvailable(TimeRange timerange) { return false; }

        // for selection
        public virtual void PrepareSelection() { }
        public virtual void PrepareSelection(TimeRange timerange) { }
        public virtual TestPhase GetFirstSelected() { return null; }
        public virtual TestPhase GetNextSelected() { return null; }
        public virtual void FinishSelection() { }

        public void CopyFrom(TestPhaseStorage source, bool reset)
        {
            if (source == null)
            {
                if (reset) Reset();
            }
            else
            {
                PrepareInsert(reset);
                source.PrepareSelection();
                for (TestPhase item = source.GetFirstSelected(); item != null; item = source.GetNextSelected())
                    Insert(item);
                source.FinishSelection();
                FinishInsert();
            }
        }
    }
    #endregion
    #endregion

    #region Logbook storage
    #region Logbook storage interface
    /// <summary>
    /// logbook storage interface
    /// </summary>
    public class LogbookStorage
    {
        #region Insert
        /// <summary>
        /// Unlike the other storages, the base PrepareInsert does not call Reset, so handling the
        /// reset flag is left to overriding classes.
        /// </summary>
        public virtual void PrepareInsert(EntryMode mode, bool reset) {
            /* reset after PrepareInsert should be solved save with the implementation */
        }
        public virtual void Insert(Entry item) {}
        public virtual void FinishInsert() {}
        #endregion

        /// <summary>
        /// Reset is expressed as deleting entries of every mode, so an override of DeleteEntries
        /// also changes what Reset does.
        /// </summary>
        public virtual void Reset()
        {
            DeleteEntries(EntryMode.All);
        }

        public virtual void DeleteEntries(EntryMode mode) {}

        // for selection
        public virtual void PrepareSelection(EntryMode mode) { }
        public virtual Entry GetFirstSelected() { return null; }
        public virtual Entry GetNextSelected() { return null; }
        public virtual void FinishSelection() { }

        public void CopyFrom(LogbookStorage source, bool reset)
        {
            if (source == null)
            {
                if (reset) Reset();
            }
            else
            {
                // Entries are read from the source in mode All and inserted in mode Default.
                PrepareInsert(EntryMode.Default, reset);
                source.PrepareSelection(EntryMode.All);
                for (Entry item = source.GetFirstSelected(); item != null; item = source.GetNextSelected())
                    Insert(item);
                source.FinishSelection();
                FinishInsert();
            }
        }
    }
    #endregion
    #endregion

    #region Adjustment storage
    #region Adjustment storage interface
    /// <summary>
    /// sensor adjustment data storage interface
    /// </summary>
    public class AdjustmentStorage
    {
        #region Insert
        public virtual void PrepareInsert(bool reset)
        {
            if (reset) Reset();
        }
        public virtual void Insert(Adjustment.SensorData item) {}
        public virtual void FinishInsert() {}
        #endregion

        public virtual void Reset() {}

        // for selection
        public virtual void PrepareSelection() { }
        public virtual Adjustment.SensorData GetFirstSelected() { return null; }
        public virtual Adjustment.SensorData GetNextSelected() { return null; }
        public virtual void FinishSelection() { }

        public void CopyFrom(AdjustmentStorage source, bool reset)
        {
            if (source == null)
            {
                if (reset) Reset();
            }
            else
            {
                PrepareInsert(reset);
                source.PrepareSelection();
                for (Adjustment.SensorData item = source.GetFirstSelected(); item != null; item = source.GetNextSelected())
                    Insert(item);
                source.FinishSelection();
                FinishInsert();
            }
        }
    }
    #endregion
    #endregion

    #region DataStorage
    /// <summary>
    /// runtime selection options for measurement data
    /// </summary>
    public class MeasDataSelectionOptions
    {
        /// <summary>
        /// Its Kind chooses between all records, a From to Until range, or everything from From
        /// onward (kind New) in SimpleMeasDataStorage.
        /// </summary>
        public TimeRange TimeRange;
        /// <summary>
        /// 0 returns raw records; a positive value is a bucket length in ticks; other values pick
        /// calendar or minute buckets in CalculateIntervalTime.
        /// </summary>
        public Int64 Interval;
        public MeasData.Mode Mode;
        public Int32 ChannelCount;
        public Int32[] NeededChannels;
        public Boolean StrictRange;
        public Boolean InterpolateMissingData;
        public Boolean ChangedValsOnly;
        public DisplayMessages Display;

        /// <summary>
        /// Defaults: no needed-channel filter, standard mode, an Interval of Intervals.All, strict
        /// range, interpolation of missing data on, all values rather than changed values only, and
        /// no display.
        /// </summary>
        public MeasDataSelectionOptions(Int32 channelcount)
        {
            ChannelCount = channelcount;
            NeededChannels = null;
            TimeRange.Reset();
            Mode = MeasData.Mode.Standard;
            Interval = Intervals.All.Ticks;
            StrictRange = true;
            InterpolateMissingData = true;
            ChangedValsOnly = false;
            Display = null;
        }
    }
    #region DataStorage class
    /// <summary>
    /// runtime storage for parameter, measurement data, GPs data, stamps, logbook, test phases, and adjustment
    /// </summary>
    public class DataStorage
    {
        /// <summary>
        /// The measurement group (MeasData, GPS and Stamps) is handled together by the measurement
        /// methods below. The parameter group (Logbook, TestPhases and Adjustment) is handled by
        /// the parameter methods.
        /// </summary>
        public MeasDataStorage MeasData;
        public GpsDataStorage GPS;
        public StampStorage Stamps;
        public LogbookStorage Logbook;
        public TestPhaseStorage TestPhases;
        public AdjustmentStorage Adjustment;

        /// <summary>
        /// Starts with base storages that store nothing; callers assign derived storages such as
        /// SimpleMeasDataStorage to the public fields to keep data.
        /// </summary>
        public DataStorage()
        {
            MeasData = new MeasDataStorage();
            GPS = new GpsDataStorage();
            Stamps = new StampStorage();
            Logbook = new LogbookStorage();
            TestPhases = new TestPhaseStorage();
            Adjustment = new AdjustmentStorage();
        }

        #region Process parameters
        public void ResetParameters()
        {
            Logbook.Reset();
            TestPhases.Reset();
            Adjustment.Reset();
        }
        /// <summary>
        /// There is no matching finish call for the parameter group; FinishInsert below covers only
        /// the measurement storages.
        /// </summary>
        public void PrepareInsertParameters(bool reset)
        {
            Logbook.PrepareInsert(EntryMode.Default, reset);
            TestPhases.PrepareInsert(reset);
            Adjustment.PrepareInsert(reset);
        }
        /// <summary>
        /// Each parameter storage copies from its counterpart in source; a null source only resets
        /// the group when reset is set.
        /// </summary>
        public void CopyParameterFrom(DataStorage source, bool reset)
        {
            if (source == null)
            {
                if (reset) ResetParameters();
            }
            else
            {
                Logbook.CopyFrom(source.Logbook, reset);
                TestPhases.CopyFrom(source.TestPhases, reset);
                Adjustment.CopyFrom(source.Adjustment, reset);
            }
        }
        #endregion
        #region Process measurement data
        public void ResetMeasData()
        {
            MeasData.Reset();
            GPS.Reset();
            Stamps.Reset();
        }
        /// <summary>
        /// Prepares all three measurement storages together; FinishInsert must follow the inserts
        /// so each storage can sort or finalize its data.
        /// </summary>
        public virtual void PrepareInsertMeasData(Boolean reset, Int32 channelcount)
        {
            MeasData.PrepareInsert(reset, channelcount);
            GPS.PrepareInsert(reset);
            Stamps.PrepareInsert(reset);
        }
        public virtual void FinishInsert()
        {
            MeasData.FinishInsert();
            GPS.FinishInsert();
            Stamps.FinishInsert();
        }
        /// <summary>
        /// channelcount goes only to the measurement record copy; GPS and stamps are copied without
        /// it.
        /// </summary>
        public void CopyMeasDataFrom(DataStorage source, Int32 channelcount, bool reset)
        {
            if (source == null)
            {
                if (reset) ResetMeasData();
            }
            else
            {
                MeasData.CopyFrom(source.MeasData, channelcount, reset);
                GPS.CopyFrom(source.GPS, reset);
                Stamps.CopyFrom(source.Stamps, reset);
            }
        }
        #endregion
    }
    #endregion
    #endregion

    #region Indexer for selections
    /// <summary>
    /// Cursor over a range of list indices. Start puts Index on first and Next pre-increments, so
    /// after Start(0, n) the first Next returns 1. A default struct holds 0 in all fields, not -1,
    /// until Reset or Start is called.
    /// </summary>
    public struct SelectionIndex
    {
        public int Index;
        public int First;
        public int Last;

        public void Reset()
        {
            Index = -1;
            First = -1;
            Last = -1;
        }
        public void Start(int first, int last)
        {
            First = first;
            Last = last;
            Index = first;
        }
        public int Next()
        {
            Index++;
            return Index;
        }
    }
    #endregion

    #region Simple MeasData implementation in runtime
    /// <summary>
    /// Adds the list indices of a range's first and last record to the time range; -1 means unset.
    /// </summary>
    class SimpleMeasDataTimeRange : MeasData.TimeRange
    {
        public int FromIndex = -1;
        public int UntilIndex = -1;
    }

    /// <summary>
    /// Keeps all records in one list that is sorted at FinishInsert, together with the runs of
    /// non-empty records found there. The selection cursor is three indices into that list.
    /// </summary>
    public class SimpleMeasDataStorage : MeasDataStorage
    {
        readonly MeasRecords list;
        readonly List<SimpleMeasDataTimeRange> timeranges;
        readonly Object listlock = new Object();
        int selidx = -1; // current index
        int selidxFirst = -1; // first index in sequence
        int selidxLast = -1; // last index in sequence
        /// <summary>
        /// Kept at least 1 by PrepareSelection, so SelectionProgress never divides by zero.
        /// </summary>
        double sellen = 1.0; // count of records in sequence

        public SimpleMeasDataStorage() : base()
        {
            list = new MeasRecords();
            timeranges = new List<SimpleMeasDataTimeRange>();
        }

        #region Insert
        /// <summary>
        /// Records are only appended here; their order and the time ranges are brought up to date
        /// in FinishInsert.
        /// </summary>
        public override void Insert(MeasRecord item)
        {
            lock (listlock)
            {
                try { list.Add(item); } catch { }
            }
        }
        public override void FinishInsert()
        {
            lock (listlock)
            {
                // Sorting comes before DetermineTimeRanges because the runs are found by scanning
                // the list in order.
                try { list.SortRecords(); } catch { }
                try { DetermineTimeRanges(); } catch { }
            }
        }
        #endregion

        #region Selection
        /// <summary>
        /// Maps the requested time range to first and last list indices. With kind New the
        /// selection runs from From to the end of the list, and any other kind outside Range
        /// selects the whole list.
        /// </summary>
        public override void PrepareSelection(MeasDataSelectionOptions options)
        {
            base.PrepareSelection(options);
            switch (options.TimeRange.Kind)
            {
                case TimeRangeKind.Range:
                    selidxFirst = list.IndexOf(options.TimeRange.From, true);
                    selidxLast = list.IndexOf(options.TimeRange.Until, true);
                    break;
                case TimeRangeKind.New:
                    selidxFirst = list.IndexOf(options.TimeRange.From, true);
                    selidxLast = list.Count - 1;
                    break;
                default: // All
                    selidxFirst = 0;
                    selidxLast = list.Count - 1;
                    break;
            }
            selidx = selidxFirst;
            // For kind All, an empty list gives first 0 and last -1, which is 0 records. sellen is
            // raised to 1 for the progress division, while SelectionCount still reports 0.
            sellen = selidxLast - selidxFirst + 1;
            if (sellen < 1.0) sellen = 1.0;
        }
        public override Int64 SelectionCount
        {
            get { return selidxLast - selidxFirst + 1; }
        }
        /// <summary>
        /// Moves the cursor back to selidxFirst, so calling it again restarts the iteration.
        /// </summary>
        public override MeasRecord GetFirstSelected()
        {
            selidx = selidxFirst;
            return GetRecord(selidx);
        }
        public override MeasRecord GetNextSelected()
        {
            try
            {
                selidx++;
                // Indices past selidxLast end the iteration with null, and GetRecord also returns
                // null for indices outside the list.
                return (selidx >= selidxFirst && selidx <= selidxLast) ? GetRecord(selidx) : null;
            }
            catch { return null; }
        }
        MeasRecord GetRecord(int AIndex)
        {
            try
            {
                return (AIndex >= 0 && AIndex < list.Count) ? list[AIndex] : null;
            }
            catch { return null; }
        }
        /// <summary>
        /// Gives the fraction of the selection passed: with first 10, last 19 and the cursor at 15,
        /// this is (15 - 10) / 10 = 0.5.
        /// </summary>
        public override Double SelectionProgress
        {
            get { try { return (selidx - selidxFirst) / sellen; } catch { return 0.0; } }
        }
        public override void FinishSelection()
        {
            // do nothing
        }
        #endregion
        public override void Reset()
        {
            lock (listlock)
            {
                try { list.Clear(); } catch { }
                try { timeranges.Clear(); } catch { }
            }
        }
        /// <summary>
        /// Relies on the sorted order from FinishInsert, so From and Until are the first and last
        /// record times. An empty list reports -1 ticks and a count of 0.
        /// </summary>
        public override MeasDataInfo PrgInfo
        {
            get
            {
                MeasDataInfo result = new MeasDataInfo() { From = new S104(-1L), Until = new S104(-1L), Count = 0 };
                lock (listlock)
                {
                    try
                    {
                        if (list.Count > 0)
                        {
                            result.From = list[0].Time;
                            result.Until = list[list.Count - 1].Time;
                            result.Count = list.Count;
                        }
                    }
                    catch { }
                }
                return result;
            }
        }
        #region Time ranges

        /// <summary>
        /// Returns null, not an empty list, when no ranges were found.
        /// </summary>
        public override List<MeasData.TimeRange> GetTimeRanges()
        {
            List<MeasData.TimeRange> result = null;
            lock (listlock)
            {
                if (timeranges.Count > 0)
                {
                    result = new List<MeasData.TimeRange>();
                    for (int i = 0; i < timeranges.Count; i++)
                    {
                        SimpleMeasDataTimeRange timerange = timeranges[i];
                        MeasData.TimeRange addrange = new MeasData.TimeRange();
                        addrange.ID = timerange.ID;
                        addrange.From = timerange.From;
                        addrange.Until = timerange.Until;
                        result.Add((MeasData.TimeRange)timerange);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Splits the sorted list into runs of non-empty records separated by empty records,
        /// numbering them from 1. Example with records V V E V E E V V at indices 0 to 7: range 1
        /// covers 0..1, range 2 covers 3..3 and range 3 covers 6..7.
        /// </summary>
        private void DetermineTimeRanges()
        {
            timeranges.Clear();
            if (list.Count > 0)
            {
                int validstartidx = FindFirstValidIndex(0);
                int validendidx = (validstartidx >= 0) ? FindLastValidIndex(validstartidx) : -1;
                while (validstartidx >= 0 && validendidx >= 0 && validstartidx <= validendidx)
                {
                    SimpleMeasDataTimeRange timerange = new SimpleMeasDataTimeRange()
                    {
                        ID = timeranges.Count + 1,
                        FromIndex = validstartidx,
                        From = list[validstartidx].Time,
                        UntilIndex = validendidx,
                        Until = list[validendidx].Time
                    };
                    timeranges.Add(timerange);

                    // The next search starts just after the run's last record, which is either the
                    // list end or an empty record.
                    validstartidx = FindFirstValidIndex(validendidx + 1);
                    validendidx = (validstartidx >= 0) ? FindLastValidIndex(validstartidx) : -1;
                }
            }
        }
        /// <summary>
        /// Returns the first index at or after the start whose record is not empty, or -1 if there
        /// is none.
        /// </summary>
        private int FindFirstValidIndex(int AStartindex)
        {
            AStartindex = Math.Max(AStartindex, 0);
            for (int i = AStartindex; i < list.Count; i++) if (!list[i].IsEmpty) return i;
            return -1;
        }
        /// <summary>
        /// Returns the index before the first empty record at or after the start, or the last index
        /// when no empty record follows. The start must be a non-empty record for the run to
        /// contain anything.
        /// </summary>
        private int FindLastValidIndex(int AStartindex)
        {
            if (AStartindex >= list.Count) return -1;
            AStartindex = Math.Max(AStartindex, 0);
            for (int i = AStartindex; i < list.Count; i++) if (list[i].IsEmpty) return i - 1;
            return list.Count - 1;
        }
        #endregion
    }
    #endregion

    #region Simple GPS implementation in runtime
    /// <summary>
    /// runtime storage for GPS for future developments
    /// </summary>
    public class SimpleGpsDataStorage : GpsDataStorage
    {
        /// <summary>
        /// Positions are in time order once FinishInsert has sorted them; IndexOf, Find and
        /// DataAvailable depend on that order.
        /// </summary>
        List<GlobalPosition> list;
        SelectionIndex selidx;
        readonly Object listlock = new Object();

        public SimpleGpsDataStorage() : base()
        {
            list = new List<GlobalPosition>();
        }

        #region Insert
        /// <summary>
        /// The given object itself is stored, whereas the list overload below stores new objects
        /// holding only Time, Latitude and Longitude.
        /// </summary>
        public override void Insert(GlobalPosition item)
        {
            if (item != null)
            {
                lock (listlock)
                {
                    try { list.Add(item); } catch { }
                }
            }
        }
        public override void Insert(List<GlobalPosition> source)
        {
            if (source != null && source.Count > 0)
            {
                lock (listlock)
                {
                    try
                    {
                        for (int i = 0; i < source.Count; i++)
                        {
                            GlobalPosition item = new GlobalPosition()
                            {
                                Time = source[i].Time,
                                Latitude = source[i].Latitude,
                                Longitude = source[i].Longitude
                            };
                            list.Add(item);
                        }
                    }
                    catch { }
                }
            }
        }
        public override void FinishInsert()
        {
            lock (listlock)
            {
                // Uses the default ordering of GlobalPosition; an exception from sorting is
                // swallowed and can leave the list unsorted.
                try { list.Sort(); } catch { }
            }
        }
        #endregion
        /// <summary>
        /// Looks the time up in exact mode, so a time before the first position gives null, while a
        /// time at or after the last gives the last position.
        /// </summary>
        public override GlobalPosition Find(S104 time)
        {
            GlobalPosition result = null;
            lock (listlock)
            {
                try
                {
                    int i = IndexOf(time, true);
                    if (i >= 0 && i < list.Count) result = list[i];
                }
                catch { }
            }
            return result;
        }
        /// <summary>
        /// Binary search on the sorted list. A time before the first entry gives 0 in nearest mode
        /// and -1 in exact mode, and a time at or after the last entry gives the last index.
        /// Between them, low and high are narrowed until they are adjacent or the middle hits the
        /// time. Example with times 10, 20, 30, 40 and 26 in nearest mode: middle 20 moves low to
        /// 1, middle 30 moves high to 2, and 26 is 6 from 20 but 4 from 30, so the result is index
        /// 2.
        /// </summary>
        int IndexOf(S104 ATime, bool AExact = false)
        {
            if (list.Count > 0)
            {
                S104 firsttime = list[0].Time;
                S104 lasttime = list[list.Count - 1].Time;
                if (ATime.Compare(firsttime) < 0) { if (!AExact) return 0; else return -1; }
                else if (ATime.Compare(firsttime) == 0) return 0;
                else if (ATime.Compare(lasttime) >= 0) return list.Count - 1;
                else
                {
                    int low = 0;
                    int high = list.Count - 1;
                    if (high > low && ATime.Compare(firsttime) > 0 && ATime.Compare(lasttime) < 0)
                    {
                        do
                        {
                            int middle = low + (high - low) / 2;
                            firsttime = list[middle].Time;
                            if (ATime.Compare(firsttime) <= 0) high = middle;
                            if (ATime.Compare(firsttime) >= 0) low = middle;
                        }
                        while (ATime.Compare(firsttime) != 0 && (high - low) > 1);
                        firsttime = list[low].Time;
                        lasttime = list[high].Time;
                        if (AExact) // modifier could be "nearest" or "earliest"
                        {
                            if (ATime.Compare(lasttime) == 0) return low;
                            if (ATime.Compare(lasttime) == 0) return high;
                            return -1;
                        }
                        else // nearest
                        {
                            long lowdiff = Math.Abs(ATime.Ticks - firsttime.Ticks);
                            long highdiff = Math.Abs(lasttime.Ticks - ATime.Ticks);
                            // A tie between the two neighbours goes to the earlier index.
                            return (highdiff >= lowdiff) ? low : high;
                        }
                    }
                }
            }
            return -1;
        }
        #region Selection
        /// <summary>
        /// Selects the whole list; GetRecord turns indices outside the list into null, which ends
        /// iteration.
        /// </summary>
        public override void PrepareSelection()
        {
            selidx.Start(0, list.Count - 1);
        }
        /// <summary>
        /// Returns the first entry without moving Index. Since Start already put Index on First,
        /// the next GetNextSelected returns the second entry, and calling this again does not
        /// restart that sequence.
        /// </summary>
        public override GlobalPosition GetFirstSelected()
        {
            return GetRecord(selidx.First);
        }
        public override GlobalPosition GetNextSelected()
        {
            return GetRecord(selidx.Next());
        }
        public override void FinishSelection()
        {
        }
        GlobalPosition GetRecord(int index)
        {
            try { return (index >= 0 && index < list.Count) ? list[index] : null; } catch { return null; }
        }
        #endregion
        public override void Reset()
        {
            lock (listlock)
            {
                try { list.Clear(); } catch { }
            }
        }
        public override Boolean DataAvailable(TimeRange timerange)
        {
            // For kind All, only the presence of any position counts.
            if (timerange.Kind == TimeRangeKind.All)
            {
                lock (listlock)
                {
                    try { return (list.Count > 0); } catch { return false; }
                }
            }
            else
            {
                // With a bounded range, both ends are matched to their nearest stored position, so
                // a range that only overlaps the stored span also reports data; one that lies wholly
                // before or after it does not. An open end (negative ticks) reaches the last
                // position.
                int fromindex = IndexOf(timerange.From, false);
                int untilindex = (timerange.Until.Ticks < 0) ? list.Count - 1 : IndexOf(timerange.Until, false);
                // Example with stored times 10 to 40: a range 50..60 is rejected by the From
                // check, a range 0..5 by the Until check, and a range 30..60 reports data. The
                // list indexing here is only reached when fromindex is non-negative, which
                // requires a non-empty list.
                if (fromindex >= 0 && timerange.From.Compare(list[list.Count - 1].Time) > 0) return false;
                if (timerange.Kind == TimeRangeKind.Range && timerange.Until.Ticks >= 0 && untilindex >= 0 && timerange.Until.Compare(list[0].Time) < 0) return false;
                return (fromindex >= 0 && untilindex >= 0) ? (untilindex >= fromindex) : false;
            }
        }
    }
    #endregion

    #region Simple Stamp implementation in runtime
    /// <summary>
    /// runtime stamp storage
    /// </summary>
    public class SimpleStampStorage : StampStorage
    {
        /// <summary>
        /// Works like SimpleGpsDataStorage: sorted at FinishInsert, searched by the same IndexOf
        /// and read through a SelectionIndex cursor.
        /// </summary>
        readonly List<Stamp> list;
        SelectionIndex selidx;
        readonly Object listlock = new Object();

        public SimpleStampStorage() : base()
        {
            list = new List<Stamp>();
        }

        #region Insert
        public override void Insert(Stamp item)
        {
            if (item != null)
            {
                lock (listlock)
                {
                    try { list.Add(item); } catch { }
                }
            }
        }
        /// <summary>
        /// Stores new objects holding Time and Data, unlike the single-item Insert, which stores
        /// the object it is given.
        /// </summary>
        public override void Insert(List<Stamp> source)
        {
            if (source != null && source.Count > 0)
            {
                lock (listlock)
                {
                    try
                    {
                        for (int i = 0; i < source.Count; i++)
                            list.Add(new Stamp() { Time = source[i].Time, Data = source[i].Data });
                    }
                    catch { }
                }
            }
        }
        public override void FinishInsert()
        {
            lock (listlock)
            {
                try { list.Sort(); } catch { }
            }
        }
        #endregion
        /// <summary>
        /// Exact mode: a time before the first stamp yields null, and a time at or after the last
        /// stamp yields the last stamp.
        /// </summary>
        public override Stamp Find(S104 time)
        {
            int index = IndexOf(time, true);
            if(index >=0 && index < list.Count) return list[index];
            else return null;
        }
        int IndexOf(S104 ATime, bool AExact = false)
        {
            if (list.Count > 0)
            {
                S104 firsttime = list[0].Time;
                S104 lasttime = list[list.Count - 1].Time;
                if (ATime.Compare(firsttime) < 0) { if (!AExact) return 0; else return -1; }
                else if (ATime.Compare(firsttime) == 0) return 0;
                else if (ATime.Compare(lasttime) >= 0) return list.Count - 1;
                else
                {
                    int low = 0;
                    int high = list.Count - 1;
                    if (high > low && ATime.Compare(firsttime) > 0 && ATime.Compare(lasttime) < 0)
                    {
                        do
                        {
                            int middle = low + (high - low) / 2;
                            firsttime = list[middle].Time;
                            if (ATime.Compare(firsttime) <= 0) high = middle;
                            if (ATime.Compare(firsttime) >= 0) low = middle;
                        }
                        while (ATime.Compare(firsttime) != 0 && (high - low) > 1);
                        firsttime = list[low].Time;
                        lasttime = list[high].Time;
                        if (AExact) // modifier could be "nearest" or "earliest"
                        {
                            if (ATime.Compare(lasttime) == 0) return low;
                            if (ATime.Compare(lasttime) == 0) return high;
                            return -1;
                        }
                        else // nearest
                        {
                            long lowdiff = Math.Abs(ATime.Ticks - firsttime.Ticks);
                            long highdiff = Math.Abs(lasttime.Ticks - ATime.Ticks);
                            return (highdiff >= lowdiff) ? low : high;
                        }
                    }
                }
            }
            return -1;
        }
        #region Selection
        public override void PrepareSelection()
        {
            selidx.Start(0, list.Count - 1);
        }
        public override Stamp GetFirstSelected()
        {
            return GetRecord(selidx.First);
        }
        public override Stamp GetNextSelected()
        {
            return GetRecord(selidx.Next());
        }
        public override void FinishSelection()
        {
        }

        Stamp GetRecord(int index)
        {
            try { return (index >= 0 && index < list.Count) ? list[index] : null; } catch { return null; }
        }
        #endregion
        /// <summary>
        /// A PrepareInsert with reset set reaches this through the base class, as does CopyFrom
        /// with a null source.
        /// </summary>
        public override void Reset()
        {
            lock (listlock)
            {
                try { list.Clear(); } catch { }
            }
        }
    }
    #endregion
}

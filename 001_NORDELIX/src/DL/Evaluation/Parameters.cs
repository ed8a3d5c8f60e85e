/*
 * Holds evaluation display settings. DisplayRanges keeps a time span plus one DisplayValueRange
 * for every DisplayYAxis value, and a range that is NaN counts as empty. Parameters collects
 * table, chart and online settings, keeps three common switches as bits of a private flags field
 * and can copy itself. PackedOptions writes most of these settings into a 128-byte DataStruct at
 * fixed offsets and reads them back from the same offsets. The titles are not part of the packed
 * data. Any new field must be added to Reset, CopyFrom and both halves of PackedOptions.
 */
using System;
using System.Collections.Generic;
using NORDELIX.DL.Evaluation.Channels;
using NORDELIX.Sys;
using Xamarin.Forms;


namespace NORDELIX.DL.Evaluation
{
    public class TableColumnInfo
    {
        public string Description;
        /// <summary>
        /// ChIndex and Width start at -1, and Title starts empty rather than null.
        /// </summary>
        public int ChIndex = -1;
        public string Title = "";
        public float Width = -1;

        public TableColumnInfo()
        {
        }
    }

    public struct DisplayValueRange
    {
        public double Start;
        public double End;
        /// <summary>
        /// Example: Start 2 and End 5 give a width of 3. An empty range gives 0, and End below
        /// Start gives a negative width.
        /// </summary>
        public double Width { get { return IsEmpty ? 0 : End - Start; } }
        public bool IsEmpty
        {
            readonly get { return double.IsNaN(Start) || double.IsNaN(End); }
            // Only true has an effect, and it sets both bounds to NaN; assigning false leaves the
            // bounds unchanged.
            set
            {
                if (value)
                {
                    Start = double.NaN;
                    End = double.NaN;
                }
            }
        }
        
        public readonly bool IsEqual(DisplayValueRange item)
        {
            // double.CompareTo treats NaN as equal to NaN, so two empty ranges compare equal here,
            // where == would return false.
            return (Start.CompareTo(item.Start) == 0) && (End.CompareTo(item.End) == 0);
        }
    }

    public class DisplayRanges
    {
        public S104 From;
        public S104 Until;
        public Dictionary<DisplayYAxis, DisplayValueRange> ValueRanges;

        public DisplayRanges()
        {
            Reset();
        }

        public DisplayRanges(DisplayRanges source)
        {
            // Reset runs first so that ValueRanges exists before CopyFrom clears and refills it; a
            // null source leaves the default empty state.
            Reset();
            if (source != null) CopyFrom(source);
        }

        public void Reset()
        {
            From = new S104(-1);
            Until = new S104(-1);
            ValueRanges = new Dictionary<DisplayYAxis, DisplayValueRange>() ;
            // Adds an entry for every defined DisplayYAxis value, including None, so indexing by
            // any single defined value finds an entry.
            foreach (DisplayYAxis axis in Enum.GetValues(typeof(DisplayYAxis)))
            {
                var range = new DisplayValueRange { IsEmpty = true };
                ValueRanges.Add(axis, range);
            }
        }

        /// <summary>
        /// source must not be null; the copy constructor checks this before calling.
        /// </summary>
        public void CopyFrom(DisplayRanges source)
        {
            From = source.From;
            Until = source.Until;
            ValueRanges.Clear();
            // DisplayValueRange is a struct, so each copied entry is an independent value that
            // later updates to the source will not reach.
            foreach (var pair in source.ValueRanges)
            {
                DisplayYAxis key = pair.Key;
                DisplayValueRange value = pair.Value;
                ValueRanges.Add(key, value);
            }
        }

        public bool Compare(DisplayRanges source)
        {
            if (source == null) 
                return false;
            // Compares both time points and then every axis. Because GetValueRange returns an
            // empty range for a missing key, a missing axis counts as equal to an empty one, and
            // NaN bounds match NaN.
            bool result = (From.Compare(source.From) == 0) && (Until.Compare(source.Until) == 0);
            foreach (DisplayYAxis axis in Enum.GetValues(typeof(DisplayYAxis)))
            {
                DisplayValueRange myvalue = GetValueRange(axis);
                DisplayValueRange value = source.GetValueRange(axis);
                result = result && (myvalue.Start.CompareTo(value.Start) == 0 && myvalue.End.CompareTo(value.End) == 0);
            }
            return result;
        }

        public DisplayValueRange GetValueRange(DisplayYAxis axis)
        {
            // A missing key makes the indexer throw, and the catch turns that into an empty range
            // instead of an error.
            try 
            { 
                return ValueRanges[axis];
            }
            catch 
            {
                return new DisplayValueRange { IsEmpty = true };
            }
        }

        public void UpdateValueRange(DisplayYAxis axis, double start, double end)
        {
            try
            {
                // The indexer returns a copy of the struct, so the changed copy has to be written
                // back on the next lines. An axis with no entry throws here and is silently
                // skipped rather than added.
                DisplayValueRange range = ValueRanges[axis];
                range.Start = start;
                range.End = end;
                ValueRanges[axis] = range;
            }
            catch {};
        }
    }

    public class Parameters
    {
		/// <summary>
		/// Private and exposed only through the three Boolean properties below, which set or clear
		/// single bits through SetCommonFlag.
		/// </summary>
		CommonFlags CommonOptions;
		public TableFlags TableOptions;
		public GraphicFlags GraphicOptions;
		public DisplayYAxis YAxes;
		public ChartPosition ChartPosition;
		public int LegendWidth;

		public Interval OnlineInterval;
        public OnlineRangeMode OnlineRangeMode;
        public S104 OnlineTimeSpan;
        public int OnlineValueSpan;

        public ID SelectedChapter;
        public ID SelectedSingleOnlineChannel;
        public Page SelectedPage;

        public string TableTitle;
        public string ChartTitle;
        
        void SetCommonFlag(CommonFlags flag, Boolean value)
        {
            if (value) CommonOptions |= flag;
            else CommonOptions &= ~flag;
        }

        public Boolean TimeWithMilliseconds
        {
            get { return CommonOptions.HasFlag(CommonFlags.Milliseconds); }
            set { SetCommonFlag(CommonFlags.Milliseconds, value); }
        }

        public Boolean RelativeTime
        {
            get { return CommonOptions.HasFlag(CommonFlags.RelativeTime); }
            set { SetCommonFlag(CommonFlags.RelativeTime, value); }
        }

        public Boolean OnlineAscendingTime
        {
            get { return CommonOptions.HasFlag(CommonFlags.AscendingOnline); }
            set { SetCommonFlag(CommonFlags.AscendingOnline, value); }
        }

        /// <summary>
        /// Written into byte 0 of PackedOptions; the setter does not read it back.
        /// </summary>
        public readonly int DataVersion = 1;

        public Parameters()
        {
            Reset();
        }

        public void Reset()
        {
            CommonOptions = CommonFlags.None;
            TableTitle = "";
            // By default the table shows Min, Max, Med and Delta, the chart shows a legend, and
            // both Y axes are used.
            TableOptions = TableFlags.Min | TableFlags.Max | TableFlags.Med | TableFlags.Delta;
            ChartTitle = "";
            GraphicOptions = GraphicFlags.Legend;
            YAxes = DisplayYAxis.Left | DisplayYAxis.Right;
            ChartPosition = ChartPosition.Auto;
            LegendWidth = -1;
            OnlineInterval = Intervals.Minute;
            OnlineRangeMode = OnlineRangeMode.Timeline;
            // The default online time span is one hour of ticks.
            OnlineTimeSpan = new S104(Intervals.Hour.Ticks);
            OnlineValueSpan = 10;
            SelectedChapter = ID.EmptyID;
            SelectedSingleOnlineChannel = ID.EmptyID;
            SelectedPage = Page.Table;
          }

        /// <summary>
        /// A null source resets the object instead of failing; DataVersion is readonly and is not
        /// copied.
        /// </summary>
        public void CopyFrom(Parameters source)
        {
            if (source == null)
            {
                Reset();
                return;
            }
            CommonOptions = source.CommonOptions;
            TableTitle = source.TableTitle;
            TableOptions = source.TableOptions;
            ChartTitle = source.ChartTitle;
            GraphicOptions = source.GraphicOptions;
            YAxes = source.YAxes;
            ChartPosition = source.ChartPosition;
            LegendWidth = source.LegendWidth;
            OnlineInterval = source.OnlineInterval;
            OnlineRangeMode = source.OnlineRangeMode;
            OnlineTimeSpan = source.OnlineTimeSpan;
            OnlineValueSpan = source.OnlineValueSpan;
            SelectedChapter = source.SelectedChapter;
            SelectedSingleOnlineChannel = source.SelectedSingleOnlineChannel;
            SelectedPage = source.SelectedPage;            
        }

        public DataStruct PackedOptions
        {
            get
            {
                // Layout of the 128 bytes: byte 0 holds the version, offset 2 holds a 16-bit
                // value, and the Int32 fields are 4 bytes apart. The two Int64 values at 24 and 36
                // take 8 bytes each, so the next fields start at 32 and 44. The last field ends at
                // byte 68.
                DataStruct data = new(128);
                data.Data[0] = Core.RangeByte(DataVersion);
                data.SetUInt16(2, (UInt16)CommonOptions);
                data.SetInt32(4, (UInt16)TableOptions);
                data.SetInt32(8, (UInt16)GraphicOptions);
                data.SetInt32(12, (int)YAxes);
                data.SetInt32(16, (int)ChartPosition);
                data.SetInt32(20, LegendWidth);
                data.SetInt64(24, OnlineInterval.Ticks);
                data.SetInt32(32, (int)OnlineRangeMode);
                data.SetInt64(36, OnlineTimeSpan.Ticks);
                data.SetInt32(44, OnlineValueSpan);
                data.SetInt32(48, SelectedChapter.Number);
                data.SetInt32(52, (int)SelectedChapter.Origin);
                data.SetInt32(56, SelectedSingleOnlineChannel.Number);
                data.SetInt32(60, (int)SelectedSingleOnlineChannel.Origin);
                data.SetInt32(64, (int)SelectedPage);

                return data;
            }
            set
            {
                // A buffer shorter than 128 bytes is ignored entirely, and every current value is
                // kept.
                if (value.Size >= 128)
                {
					CommonOptions = (CommonFlags)value.GetUInt16(2);
					TableOptions = (TableFlags)value.GetInt32(4);
					GraphicOptions = (GraphicFlags)value.GetInt32(8);
					YAxes = (DisplayYAxis)value.GetInt32(12);
                    ChartPosition = (ChartPosition)value.GetInt32(16);
                    LegendWidth = value.GetInt32(20);
                    OnlineInterval = new Interval(value.GetInt64(24));
                    OnlineRangeMode = (OnlineRangeMode)value.GetInt32(32);
                    OnlineTimeSpan = new S104(value.GetInt64(36));
                    OnlineValueSpan = value.GetInt32(44);
                    SelectedChapter.Number = value.GetInt32(48);
                    SelectedChapter.Origin = (Origin)value.GetInt32(52);
                    SelectedSingleOnlineChannel.Number = value.GetInt32(56);
                    SelectedSingleOnlineChannel.Origin = (Origin)value.GetInt32(60);
                    SelectedPage = (Page)value.GetInt32(64);
                }
            }
        }
    }
}

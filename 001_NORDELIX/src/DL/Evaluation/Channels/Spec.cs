/*
 * Plain settings records for a channel (link, name and formula, value formatting, table, graph,
 * online, alert colour and statistics), each with a Reset that restores its defaults in place.
 * AuxiliaryValue keeps four on/off switches as bits of one Options field. LimitViolations groups
 * consecutive violation timestamps of one channel into runs. Prepare clears the list,
 * ViolationFound opens or extends the current run, and ViolationEnded stores a copy of that run
 * and closes it. A run that is still open stays out of the list until ViolationEnded is called.
 */
using System;
using System.Collections.Generic;
using NORDELIX.Sys;
using Xamarin.Forms;

namespace NORDELIX.DL.Evaluation.Channels
{
    public struct LinkData
    {
        public LoggerID LoggerID;
        public ID ChannelID;
        public String SerialNumber;

        /// <summary>
        /// These are structs, so Reset changes only the variable it is called on; calling it on a
        /// copy, such as a value returned by a property, leaves the stored value unchanged.
        /// </summary>
        public void Reset()
        {
            LoggerID.Reset();
            ChannelID = ID.EmptyID;
            SerialNumber = "";
        }
    }

    public struct GeneralData
    {
        public String Name;
        public String Formula;
        public LinkData Link;

        public void Reset()
        {
            Name = "";
            Formula = "";
            // Link is a field, so this call resets the embedded LinkData inside this struct rather
            // than a temporary copy.
            Link.Reset();
        }
    }

    public struct MeasValOptions
    {
        public String Unit;
        public String Format;
        public FormatMode FormatMode;
        public RangeMode RangeMode;
        public int Digits;

        public void Reset()
        {
            Unit = "";
            // Digits must be set before Format, because Format is derived from it on the next
            // line.
            Digits = -1;
            Format = NORDELIX.Sys.Text.FloatFormat(Digits);
            FormatMode = FormatMode.Bounded;
            RangeMode = RangeMode.Display;

        }
    }

    public struct TableOptions
    {
        public Boolean ShowState;
        public float ColWidth;

        public void Reset()
        {
            ShowState = false;
            // The reset width is -1, the same starting value TableColumnInfo.Width uses.
            ColWidth = -1; 
        }
    }

    public struct GraphOptions
    {
        public System.Drawing.Color Color;
        public DisplayYAxis ShowState;
        public DisplayYAxis DrawState;

        public void Reset()
        {
            ShowState = DisplayYAxis.None;
            DrawState = DisplayYAxis.None; 
            // Graph colour resets to Color.Empty, while the alert colour below resets to red.
            Color = System.Drawing.Color.Empty;
        }
    }

    public struct OnlineOptions
    {
        public Boolean Show;
        public DisplayYAxis ShowState;
        public DisplayYAxis DrawState;

        public void Reset()
        {
            Show = false;
            ShowState = DisplayYAxis.None;
            DrawState = DisplayYAxis.None;
        }
    }

    public struct AlertValueOptions
    {
        public Boolean HighlightInTable;
        public Boolean HighlightInChart;
        public System.Drawing.Color Color;
        
        public void Reset()
        {
            HighlightInTable = false;
            HighlightInChart = false;
            Color = System.Drawing.Color.Red;
        }
    }

    public struct InfoValues
    {
        public double Minimum;
        public double Maximum;
        public double Medium;
        public Int64 Count;
        public double ValueRangeStart;
        public double ValueRangeEnd;
        public void Reset()
        {
            // Statistics start as NaN rather than 0, so a real minimum or maximum of 0 can be told
            // apart from "not computed"; only Count starts at 0.
            Minimum = double.NaN;
            Maximum = double.NaN;
            Medium = double.NaN;
            Count = 0;
            ValueRangeStart = double.NaN;
            ValueRangeEnd = double.NaN;
        }
    }

    public class AuxiliaryValue
    {
        public AuxiliaryValueOptions Options;
        public double Value;

        /// <summary>
        /// Passing null, which is the default, goes through CopyFrom into Reset and gives Options
        /// None and Value NaN.
        /// </summary>
        public AuxiliaryValue(AuxiliaryValue source = null)
        {
            CopyFrom(source);
        }

        public void Reset()
        {
            Options = AuxiliaryValueOptions.None;
            Value = double.NaN;
        }

        public void CopyFrom(AuxiliaryValue source)
        {
            if (source == null)
            {
                Reset();
                return;
            }
            Options = source.Options;
            Value = source.Value;
        }

        public bool Enabled
        {
            // Tests only the Enabled bit; the other option bits do not affect the result.
            get { return (Options & AuxiliaryValueOptions.Enabled) > 0; }
            set
            {
                // Setting ORs the bit in and clearing ANDs with its complement, so the other
                // switches stored in Options keep their state.
                if (value) Options |= AuxiliaryValueOptions.Enabled;
                else Options &= ~AuxiliaryValueOptions.Enabled;
            }
        }


        public bool ShowValueInChart
        {
            get { return (Options & AuxiliaryValueOptions.ChartValue) > 0; }
            set
            {
                if (value) Options |= AuxiliaryValueOptions.ChartValue;
                else Options &= ~AuxiliaryValueOptions.ChartValue;
            }
        }

        public bool UseChartColor
        {
            get { return (Options & AuxiliaryValueOptions.ChartColor) > 0; }
            set
            {
                if (value) Options |= AuxiliaryValueOptions.ChartColor;
                else Options &= ~AuxiliaryValueOptions.ChartColor;
            }
        }

        public bool Bold
        {
            get { return (Options & AuxiliaryValueOptions.Bold) > 0; }
            set
            {
                if (value) Options |= AuxiliaryValueOptions.Bold;
                else Options &= ~AuxiliaryValueOptions.Bold;
            }
        }
    }

    public class LimitViolation
    {
        public int Index;   // Channelindex
        public S104 From;
        public S104 Until;
        public int Count;

        public LimitViolation()
        {
            Reset();
        }
        public LimitViolation(LimitViolation source)
        {
            CopyFrom(source);
        }

        public void Reset()
        {
            // -1 in Index and both times marks a violation that has not been filled in.
            Index = -1;
            From = new S104(-1);
            Until = new S104(-1);
            Count = 0;
        }

        public void CopyFrom(LimitViolation source)
        {
            if (source == null)
            {
                Reset();
                return;
            }
            Index = source.Index;
            From = source.From;
            Until = source.Until;
            Count = source.Count;
        }

        public TimeSpan Duration
        {
            // A run with a single sample has From equal to Until, so its Duration is zero even
            // though Count is 1.
            get { return Until.DateTime - From.DateTime; }
        }

    }

    public class LimitViolations : List<LimitViolation>
    {
        /// <summary>
        /// Current is the run being built; it stays out of the list until ViolationEnded copies it
        /// in.
        /// </summary>
        public LimitViolation Current;
        public int ChannelIndex;

        public void Prepare(int channelindex)
        {
            // Clearing Current together with the list discards any open run left over from an
            // earlier pass.
            Clear();
            Current = null;
            ChannelIndex = channelindex;
        }

        /// <summary>
        /// Example: samples at t1, t2 and t3, then ViolationEnded, give one entry with From t1,
        /// Until t3 and Count 3.
        /// </summary>
        public void ViolationFound(S104 time)
        {
            if (Current == null)
            {
                Current = new LimitViolation { Index = ChannelIndex, From = time, Until = time, Count = 1 };
            }
            else
            {
                Current.Until = time;
                Current.Count++;
            }
        }

        public void ViolationEnded()
        {
            if (Current == null) return;

            // A copy is stored, so later changes made through the Current object do not alter the
            // recorded entry; the next ViolationFound then starts a fresh run.
            Add(new LimitViolation(Current));
            Current = null;
        }
    }
}

/*
 * Holds an interval of doubles whose ends may each be open or closed, and tests values against it;
 * an infinite end leaves that side unbounded.
 */
using System;

namespace NORDELIX.Sys
{
    public struct DoubleRange
    {
        public double Start;
        public bool IncludeStart;
        public double End;
        public bool IncludeEnd;

        public void Reset()
        {
            Init(0, true, 0, true);
        }

        public void Init(double start, bool includestart, double end, bool includeend)
        {
            Start = start;
            IncludeStart = includestart;
            End = end;
            IncludeEnd = includeend;
        }

        public void Init(double val)
        {
            Init(val, true, val, true);
        }

        /// <summary>
        /// Example: for (1, 5], 1 fails the lower test and 5 passes both; CompareTo sorts NaN below
        /// every number, so NaN fails any finite lower bound.
        /// </summary>
        public bool IsInRange(double val)
        {
            bool a = Double.IsNegativeInfinity(Start) || (IncludeStart ? (val.CompareTo(Start) >= 0) : (val.CompareTo(Start) > 0));
            bool b = Double.IsPositiveInfinity(End) || (IncludeEnd ? (val.CompareTo(End) <= 0) : (val.CompareTo(End) < 0));
            return a && b;
        }

    }

}

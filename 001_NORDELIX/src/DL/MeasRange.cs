/*
 * Holds a numeric measuring range with start, end and display digit count, where NaN at either end
 * marks the range as unset. Create returns that unset state, Width yields 0 for it, and Equals
 * compares through Double.CompareTo, so two unset ranges with equal Digits match.
 */
using System;

namespace NORDELIX.DL
{
    public struct MeasRange
    {
        public Double Start;
        public Double End;
        public int Digits;

        public static MeasRange Create()
        {
            return new MeasRange
            {
                Start = Double.NaN,
                End = Double.NaN,
                Digits = 0
            };
        }

        public double Width
        {
            get
            {
                if (!Empty)
                {
                    return (End - Start);
                }
                return 0;
            }
        }

        public Boolean Empty 
        {
            get
            {
                return Double.IsNaN(Start) || Double.IsNaN(End);
            }
            // Any assignment, true or false, clears both ends to NaN.
            set
            {
                Start = Double.NaN;
                End = Double.NaN;
            }
        }

        public readonly Boolean Equals(MeasRange range)
        {
            if (Start.CompareTo(range.Start) == 0)
            {
                if (End.CompareTo(range.End) == 0)
                {
                    if (Digits == range.Digits)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}

/*
 * Time-range and interval value types built on S104's 100-microsecond tick unit.
 */
using System;

namespace NORDELIX.DL
{
  public struct TimeRange
  {
    public TimeRangeKind Kind;
    public S104 From;
    public S104 Until;

    /// <summary>
    /// Widens the range to span Core.MinTimeTicks to Core.MaxTimeTicks.
    /// </summary>
    public void Reset()
    {
      Kind = TimeRangeKind.All;
      From = new S104(Core.MinTimeTicks);
      Until = new S104(Core.MaxTimeTicks);
    }

    /// <summary>
    /// Negative if Until lies before From.
    /// </summary>
    public S104 Duration { get { return Until - From; } }

    public string AsString()
    {
      return From.ToString("G") + " - " + Until.ToString("G");
    }
  }

  public struct Interval
  {
    public long Ticks;

    public Interval(long ticks)
    {
      Ticks = ticks;
    }

    public int CompareTo(Interval interval)
    {
      return Ticks.CompareTo(interval.Ticks);
    }

    public override bool Equals(object obj)
    {
      if (obj is Interval interval) return Equals(interval);
      else return false;
    }

    public bool Equals(Interval p)
    {
      return Ticks == p.Ticks;
    }

    #region Overloaded operators
    public override int GetHashCode()
    {
      return Ticks.GetHashCode();
    }

    public static bool operator ==(Interval lhs, Interval rhs)
    {
      return lhs.Equals(rhs);
    }

    public static bool operator !=(Interval lhs, Interval rhs)
    {
      return !(lhs == rhs);
    }
    #endregion

    public string AsString(bool LongUnit = false)
    {
      return Intervals.AsString(this, LongUnit);
    }

    /// <summary>
    /// Ten ticks make a millisecond. S103 reads the same value rounded with Math.Round's default
    /// to-even rule, so 25 ticks gives 2.5 here and 2 for S103, while 35 ticks gives 4.
    /// </summary>
    public double Milliseconds
    {
      get { return Ticks / 10.0; }
      set { Ticks = (long)Math.Round(value * 10.0); }
    }

    public long S103
    {
      get { return (long)Math.Round((double)Ticks / 10.0); }
      set { Ticks = (long)Math.Round(value * 10.0); }
    }
  }
}

/*
 * A point in time stored as Ticks, counted in 100-microsecond units from basetime, which is
 * DateTime ticks divided by 1000. Conversions to DateTime, OLE dates and packed device byte
 * layouts all scale by this unit. One second is therefore 10,000 ticks, and
 * TimeSpan.TicksPerMillisecond serves as the per-second factor. Arithmetic, comparison, equality
 * and hashing use Ticks alone.
 */
using System;
using NORDELIX.Sys;

namespace NORDELIX.DL
{
  public struct S104 : IEquatable<S104>
  {
    private static readonly long basetime = 621355968000000000L + ((long)20 * 365 + 5 /* leap days */ ) * TimeSpan.TicksPerDay;
    public static readonly DateTime BaseDateTime = new DateTime(1990, 1, 1); // 01.01.1990 - 0:00:00 UT
    public static readonly S104 BaseTime = new S104(basetime);
    private const double _OABaseTime = 32874d;    //01.01.1990 - 0:00:00 UT
    private const double _MaxOADateValue = 2958465d;

    /// <summary>
    /// Adds whole days to BaseDateTime; DateToDays returns the same n for the result.
    /// </summary>
    public static DateTime DaysToDate(int days)
    {
      var result = BaseDateTime;
      result = result.AddDays(days);
      return result;
    }
       
    /// <summary>
    /// Floor makes times before BaseDateTime negative: half a day before gives -1, not 0.
    /// </summary>
    public static int DateToDays(DateTime date)
    {
      return (int)Math.Floor((date - BaseDateTime).TotalDays);
    }

    public long Ticks { get; set; }

    public S104(long ticks = 0)
    { Ticks = ticks; }

    public S104(DateTime time)
    { Ticks = DateTimeToTicks(time); }

    public void Reset()
    {
      Ticks = 0;
    }

    public static S104 operator +(S104 a, S104 b)
    {
      return new S104(a.Ticks + b.Ticks);
    }
    public static S104 operator -(S104 a, S104 b)
    {
      return new S104(a.Ticks - b.Ticks);
    }

    public static bool operator <(S104 a, S104 b)
    {
      return a.Ticks < b.Ticks;
    }

    public static bool operator >(S104 a, S104 b)
    {
      return a.Ticks > b.Ticks;
    }

    public static bool operator >=(S104 a, S104 b)
    {
      return a.Ticks >= b.Ticks;
    }

    public static bool operator <=(S104 a, S104 b)
    {
      return a.Ticks <= b.Ticks;
    }

    public override bool Equals(object obj)
    {
      if (obj is S104 time) return Equals(time);
      else return false;
    }

    public bool Equals(S104 p)
    {
      return Ticks == p.Ticks;
    }

    #region Overloaded operators
    
    public override int GetHashCode()
    {
      return Ticks.GetHashCode();
    }

    public static bool operator ==(S104 lhs, S104 rhs)
    {
      return lhs.Equals(rhs);
    }
    
    public static bool operator !=(S104 lhs, S104 rhs)
    {
      return !(lhs == rhs);
    }
    #endregion

    /// <summary>
    /// One second after basetime is 10,000,000 DateTime ticks, which gives 10,000. An exception
    /// gives 0.
    /// </summary>
    public static long DateTimeToTicks(DateTime value)
    {
      try { return (long)Math.Round((value.Ticks - basetime) / 1000d); }
      catch { return 0; }
    }

    /// <summary>
    /// Clamps to DateTime's range; an exception gives one second before BaseDateTime.
    /// </summary>
    public static DateTime TicksToDateTime(long ticks)
    {
      try
      {
        ticks = ticks * 1000 + basetime;
        if (ticks < DateTime.MinValue.Ticks) ticks = DateTime.MinValue.Ticks;
        if (ticks > DateTime.MaxValue.Ticks) ticks = DateTime.MaxValue.Ticks;
        return new DateTime(ticks);
      }
      catch { return BaseDateTime.AddSeconds(-1); }
    }

    public DateTime DateTime
    {
      get
      {
        var ticks = Ticks * 1000 + basetime;
        if (ticks < DateTime.MinValue.Ticks) ticks = DateTime.MinValue.Ticks;
        if (ticks > DateTime.MaxValue.Ticks) ticks = DateTime.MaxValue.Ticks;
        return new DateTime(ticks);
      }
      // Unlike DateTimeToTicks, an exception here leaves Ticks unchanged.
      set
      {
        try { Ticks = (long)Math.Round((value.Ticks - basetime) / 1000d); }
        catch { }
      }
    }

    public double OADate
    {
      get
      {
        try
        {
          // A day is 86400 × 10,000 = 864,000,000 ticks, so 432,000,000 ticks gives 32874.5. If
          // the whole-day part ends up negative it is removed, leaving only the fraction, so -2.25
          // becomes -0.25.
          var result = Ticks / (TimeSpan.TicksPerMillisecond * 86400d);
          result += _OABaseTime;
          result = Math.Min(result, _MaxOADateValue);

          // negative Mikrotakte?
          if (Math.Truncate(result) < 0) result -= Math.Truncate(result);

          return result;
        }
        catch { return 0.0; }
      }
      set
      {
        // Ticks is cleared first, so input that fails Sys.Core.IsValid, lies outside
        // ±_MaxOADateValue or throws leaves 0. An input of 32875.0 gives 864,000,000.
        Ticks = 0;
        try
        {   // Wert kann abhängig von der Plattformversion beim Überschreiten von MaxOADate OverflowExceptions auslösen können!
          if (NORDELIX.Sys.Core.IsValid(value) && value >= -_MaxOADateValue && value <= _MaxOADateValue)
            Ticks = (long)Math.Round((value - _OABaseTime) * (TimeSpan.TicksPerMillisecond * 86400d));
        }
        catch { }
      }
    }

    public string ToString(string format = "")
    {
      if (format == "") return DateTime.ToString();
      else return DateTime.ToString(format);
    }

    public byte[] NBytes
    {
      // Holds milliseconds (Ticks / 10) in the low six bytes of BitConverter's layout. The setter
      // pads two zero bytes and multiplies by 10, so sub-millisecond ticks are lost.
      get
      {
        var bytes = BitConverter.GetBytes(Ticks / 10);
        var result = new byte[6];
        Array.Copy(bytes, result, 6);
        return result;
      }
      set
      {
        var bytes = new byte[8];
        Array.Copy(value, bytes, 6);
        bytes[6] = 0;
        bytes[7] = 0;
        Ticks = BitConverter.ToInt64(bytes, 0) * 10;
      }
    }

    public byte[] QBytes
    {
      get
      {
        // Whole seconds as a four-byte uint; fractions are dropped.
        var result = BitConverter.GetBytes((uint)(Ticks / TimeSpan.TicksPerMillisecond));
        return result;
      }
      set
      {
        Ticks = BitConverter.ToUInt32(value, 0) * TimeSpan.TicksPerMillisecond;
      }
    }

    /// <summary>
    /// Whole seconds, truncated toward zero; the setter multiplies by 10,000.
    /// </summary>
    public long AsSeconds
    {
      set { Ticks = value * TimeSpan.TicksPerMillisecond; }
      get { return Ticks / TimeSpan.TicksPerMillisecond; }
    }

    public readonly int Compare(S104 time)
    {
      return (Ticks.CompareTo(time.Ticks));
    }

    public static string RelativeTimeAsString(long ticks, long resolution, bool withunit = true)
    {
      // The unit comes from resolution, not from ticks, and the value is printed without decimals.
      // When resolution is below Intervals.Millisecond, ticks / 10 is shown in ms with one
      // decimal, so 25 ticks gives 2.5 ms.
      if (resolution >= Intervals.Day.Ticks) return Text.FloatToStr(ticks / (double)Intervals.Day.Ticks, 0) + (withunit ? " d" : "");
      else if (resolution >= Intervals.Hour.Ticks) return Text.FloatToStr(ticks / (double)Intervals.Hour.Ticks, 0) + (withunit ? " h" : "");
      else if (resolution >= Intervals.Minute.Ticks) return Text.FloatToStr(ticks / (double)Intervals.Minute.Ticks, 0) + (withunit ? " min" : "");
      else if (resolution >= Intervals.Second.Ticks) return Text.FloatToStr(ticks / (double)Intervals.Second.Ticks, 0) + (withunit ? " s" : "");
      else if (resolution >= Intervals.Millisecond.Ticks) return Text.FloatToStr(ticks / (double)Intervals.Millisecond.Ticks, 0) + (withunit ? " ms" : "");
      else return Text.FloatToStr(ticks / 10.0, 1) + (withunit ? " ms" : "");
    }

    public static string RelativeTimeUnit(long ticks)
    {
      // Zero, negative and sub-second values all give ms.
      if (ticks >= Intervals.Day.Ticks) return "d";
      else if (ticks >= Intervals.Hour.Ticks) return "h";
      else if (ticks >= Intervals.Minute.Ticks) return "min";
      else if (ticks >= Intervals.Second.Ticks) return "s";
      return "ms";
    }
  }
}

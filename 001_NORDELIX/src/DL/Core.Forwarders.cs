using System;

namespace NORDELIX.DL
{
  /// <summary>
  /// Inside NORDELIX.DL a bare Core means this class, so the general helpers of NORDELIX.Sys.Core
  /// that the DL code calls as Core.X are passed on from here.
  /// </summary>
  static partial class Core
  {
    public static DateTime BaseTime => Sys.Core.BaseTime;

    public static byte RangeByte(int v) => Sys.Core.RangeByte(v);
    public static byte RangeByte(int v, int min, int max) => Sys.Core.RangeByte(v, min, max);
    public static sbyte RangeInt8(int v) => Sys.Core.RangeInt8(v);
    public static ushort RangeWord(int v) => Sys.Core.RangeWord(v);
    public static ushort RangeWord(int v, int min, int max) => Sys.Core.RangeWord(v, min, max);
    public static short RangeShort(int v) => Sys.Core.RangeShort(v);
    public static short RangeShort(int v, int min, int max) => Sys.Core.RangeShort(v, min, max);
    public static int RangeInt(int v, int min, int max) => Sys.Core.RangeInt(v, min, max);
    public static double RangeFloat(double v, double min, double max) => Sys.Core.RangeFloat(v, min, max);
    public static uint FloatToUInt32(double v, uint x) => Sys.Core.FloatToUInt32(v, x);
    public static ushort FloatToUInt16(double v, ushort x) => Sys.Core.FloatToUInt16(v, x);

    public static bool IsValid(double v) => Sys.Core.IsValid(v);
    public static bool IsPositiveFloat(double v, bool zeroAllowed = false) => Sys.Core.IsPositiveFloat(v, zeroAllowed);
    public static double Validate(double v, double def = 0) => Sys.Core.Validate(v, def);

    public static DateTime EncodeDate(int year, int month, int day) => Sys.Core.EncodeDate(year, month, day);
    public static DateTime OADateToDate(double d) => Sys.Core.OADateToDate(d);
    public static double DateToOADate(DateTime t) => Sys.Core.DateToOADate(t);

    public static Version CreateVersion(int main, int sub, int type) => Sys.Core.CreateVersion(main, sub, type);

    public static void Delay(int ms) => Sys.Core.Delay(ms);
  }
}

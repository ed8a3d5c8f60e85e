using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace NORDELIX.Sys
{
    /// <summary>
    /// Text helpers: numbers, durations and dates as text, Delphi format strings and the fixed
    /// text blocks of the devices.
    /// </summary>
    public static class Text
    {
        /// <summary>
        /// .NET number format with the given number of decimals; -1 gives the general format with
        /// 15 significant digits.
        /// </summary>
        public static string FloatFormat(int digits)
        {
            if (digits < 0) return "G15";
            if (digits == 0) return "0";
            return "0." + new string('0', digits);
        }

        /// <summary>
        /// v with the given number of decimals (-1 = as many as needed); invalidText for NaN
        /// or an infinite value.
        /// </summary>
        public static string FloatToStr(double v, int digits, string invalidText = "")
        {
            if (!Core.IsValid(v)) return invalidText;
            return v.ToString(FloatFormat(digits), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Like FloatToStr, but empty when v is not a positive value (0 counts when zeroAllowed).
        /// </summary>
        public static string PositiveFloatToStr(double v, int digits = -1, bool zeroAllowed = false)
        {
            return Core.IsPositiveFloat(v, zeroAllowed) ? FloatToStr(v, digits) : "";
        }

        /// <summary>
        /// A duration in seconds as text. hhmmss has two-digit hours, hhhmmss three, Default shows
        /// the days in front when there are any.
        /// </summary>
        public static string SecondsToStr(int seconds, TimeFormat fmt)
        {
            string sign = (seconds < 0) ? "-" : "";
            long s = Math.Abs((long)seconds);
            long h = s / 3600;
            long m = (s / 60) % 60;
            long sec = s % 60;
            switch (fmt)
            {
                case TimeFormat.hhmmss: return sign + h.ToString("00") + ":" + m.ToString("00") + ":" + sec.ToString("00");
                case TimeFormat.hhhmmss: return sign + h.ToString("000") + ":" + m.ToString("00") + ":" + sec.ToString("00");
                case TimeFormat.hhmm: return sign + h.ToString("00") + ":" + m.ToString("00");
                case TimeFormat.hhmmssfff: return sign + h.ToString("00") + ":" + m.ToString("00") + ":" + sec.ToString("00") + ".000";
                default: return sign + TimeSpan.FromSeconds(s).ToString();
            }
        }

        /// <summary>
        /// Joins a and b with sep; with skipEmpty sep is left out when one side is empty.
        /// </summary>
        public static string Join(string sep, string a, string b, bool skipEmpty)
        {
            if (skipEmpty)
            {
                if (string.IsNullOrEmpty(a)) return b ?? "";
                if (string.IsNullOrEmpty(b)) return a;
            }
            return a + sep + b;
        }

        /// <summary>
        /// Substitutes the Delphi Format placeholders (%s, %d, %f, ..., with optional index
        /// "%0:s", width and precision) with args in order; "%%" gives "%".
        /// </summary>
        public static string FormatDelphiString(string fmt, string[] args)
        {
            if (fmt == null) return "";
            var sb = new StringBuilder();
            int next = 0;
            int i = 0;
            while (i < fmt.Length)
            {
                char c = fmt[i];
                if (c != '%' || i + 1 >= fmt.Length)
                {
                    sb.Append(c);
                    i++;
                    continue;
                }
                if (fmt[i + 1] == '%')
                {
                    sb.Append('%');
                    i += 2;
                    continue;
                }
                int j = i + 1;
                int start = j;
                while (j < fmt.Length && char.IsDigit(fmt[j])) j++;
                int index = next;
                if (j < fmt.Length && fmt[j] == ':' && j > start)
                {
                    index = int.Parse(fmt.Substring(start, j - start), CultureInfo.InvariantCulture);
                    j++;
                }
                else
                    j = start;
                while (j < fmt.Length && (char.IsDigit(fmt[j]) || fmt[j] == '-' || fmt[j] == '.')) j++;
                if (j < fmt.Length && char.IsLetter(fmt[j]))
                {
                    if (args != null && index < args.Length) sb.Append(args[index]);
                    next = index + 1;
                    i = j + 1;
                }
                else
                {
                    sb.Append(c);
                    i++;
                }
            }
            return sb.ToString();
        }

        // The device text blocks hold Latin-1 (ANSI) characters.
        private static readonly Encoding blockEncoding = Encoding.Latin1;

        /// <summary>
        /// Splits a fixed-size text block with NUL-separated strings into count strings (missing
        /// ones are empty).
        /// </summary>
        public static List<string> ByteArrayToStrings(byte[] b, int count)
        {
            var result = new List<string>();
            if (b != null)
            {
                int start = 0;
                for (int i = 0; i < b.Length && result.Count < count; i++)
                {
                    if (b[i] == 0)
                    {
                        result.Add(blockEncoding.GetString(b, start, i - start));
                        start = i + 1;
                    }
                }
                if (result.Count < count && start < b.Length)
                    result.Add(blockEncoding.GetString(b, start, b.Length - start).TrimEnd('\0'));
            }
            while (result.Count < count)
                result.Add("");
            return result;
        }

        /// <summary>
        /// Writes the strings NUL-separated into dest (the rest stays 0); false when they do not
        /// fit, then dest holds what fits.
        /// </summary>
        public static bool StringsToByteArray(List<string> ss, byte[] dest)
        {
            Array.Clear(dest, 0, dest.Length);
            int pos = 0;
            foreach (var s in ss)
            {
                byte[] bytes = blockEncoding.GetBytes(s ?? "");
                if (pos + bytes.Length + 1 > dest.Length)
                {
                    Array.Copy(bytes, 0, dest, pos, Math.Max(0, Math.Min(bytes.Length, dest.Length - pos)));
                    return false;
                }
                Array.Copy(bytes, 0, dest, pos, bytes.Length);
                pos += bytes.Length + 1;
            }
            return true;
        }

        /// <summary>
        /// Integer in invariant form; def when it is none.
        /// </summary>
        public static int SysStrToInt(string s, int def)
        {
            return int.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : def;
        }

        public static string DateTimeToStr(DateTime t, bool withMilliseconds)
        {
            var f = CultureInfo.CurrentCulture.DateTimeFormat;
            return t.ToString(f.ShortDatePattern + " " + f.LongTimePattern + (withMilliseconds ? ".fff" : ""), CultureInfo.CurrentCulture);
        }
    }
}

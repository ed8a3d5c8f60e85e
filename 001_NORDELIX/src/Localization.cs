/*
 * Looks up app texts by IDS key in per-language dictionaries and formats numbers with time units
 * and time spans as readable text. The active language is held in lng and a fallback language in
 * deflng, and setting Language also resets the fallback. Text asks GetText for the active language
 * first, then the fallback, then returns a caller default. TimeAsString builds "value unit"
 * strings, and TimeSpanAsText joins several such parts. Set DefaultLanguage after Language,
 * because a later Language assignment overwrites it.
 */
namespace NORDELIX
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Statisches Plugin für komfortable Lokalisierung von App Texten in Deutsch, Englisch, Niederländisch und andere Sprachen
    /// </summary>
    public static partial class Localization
    {
        public static string ChangeButtonTextSymbol;
        /// <summary> Listen Text Einrückung </summary>
        public const char EnumerationChar = '•';
        /// <summary>
        /// The bullet with one space on each side, for indenting list entries in running text.
        /// </summary>
        public const string EnumerationPrefixText = " • ";
        /// <summary>″±″</summary>
        public const char PlusMinusChar = '±';
        /// <summary>'≤'</summary>
        public const char LessOrEqualChar = '≤';
        /// <summary>'≥'</summary>
        public const char GreaterOrEqualChar = '≥';
        /// <summary>'≠'</summary>
        public const char NotEqualChar = '≠';
        /// <summary>'Δ'</summary>
        public const char DeltaChar = 'Δ';
        /// <summary>'≈'</summary>
        public const char AlmostEqualChar = '≈';
        /// <summary> Bereichstrenner </summary>
        public const string RangeSeparator = "...";
        /// <summary>'→'</summary>
        public const char RightArrowChar = '→';

        /// <summary>
        /// Read directly by Text and TimeAsString, so a None value here is seen as None by them,
        /// not replaced by the default.
        /// </summary>
        private static Language lng; // Die eigentlich verwendete Sprache
        /// <summary>
        /// Set by the Language setter and overridable through DefaultLanguage.
        /// </summary>
        private static Language deflng; // Die Sprache, Abhängig von lng verwendet wird, wenn für eine Sprachmeldung kein Text gefunden werden kann

        /// <summary>
        /// Only the field reference is readonly, so entries can still be added. GetText reads only
        /// the German, English, Dutch and Polish dictionaries.
        /// </summary>
        private static readonly Dictionary<IDS, string> dictLANG_GERMAN = new Dictionary<IDS, string>();
        private static readonly Dictionary<IDS, string> dictLANG_ENGLISH = new Dictionary<IDS, string>();
        private static readonly Dictionary<IDS, string> dictLANG_DUTCH = new Dictionary<IDS, string>();
        private static readonly Dictionary<IDS, string> dictLANG_POLISH = new Dictionary<IDS, string>();

        private static readonly Dictionary<IDS, string> dictLANG_ITALIAN = new Dictionary<IDS, string>();
        private static readonly Dictionary<IDS, string> dictLANG_HUNGARIAN = new Dictionary<IDS, string>();
        private static readonly Dictionary<IDS, string> dictLANG_SLOVENIAN = new Dictionary<IDS, string>();
        private static readonly Dictionary<IDS, string> dictLANG_FRENCH = new Dictionary<IDS, string>();
        private static readonly Dictionary<IDS, string> dictLANG_SPANISH = new Dictionary<IDS, string>();
        private static readonly Dictionary<IDS, string> dictLANG_PORTUGUESE = new Dictionary<IDS, string>();

        /// <summary> Wechselt ganz oder teilweise die Sprache </summary>
        public static Language Language
        {
            // When no language is set (None), callers see the fallback language instead.
            get => lng != Language.None ? lng : DefaultLanguage;
            set
            {
                lng = value;
                // German and None fall back to English, and every other language falls back to
                // German. For example, Dutch gives German as the fallback.
                deflng = lng == Language.None || lng == Language.German ? Language.English : Language.German;
            }
        }

        /// <summary> Wechselt die Standard Sprache </summary>
        public static Language DefaultLanguage
        {
            get => deflng;
            set => deflng = value;
        }

        /// <summary>
        /// Uses the Language property, so when lng is None the name of the fallback language is
        /// returned.
        /// </summary>
        public static string LanguageName() { return LanguageName(Language); }
        public static string LanguageName(Language language)
        {
            // Only four languages have a name, and all others, including None, give "?".
            switch (language)
            {
                case Language.German: return "Deutsch";
                case Language.English: return "English";
                case Language.Dutch: return "Nederlands";
                case Language.Polish: return "Polski";
                default: return "?";
            }
        }
        /// <summary>
        /// These two-letter codes are what LanguagePerID matches against, so both switches must
        /// stay in step.
        /// </summary>
        public static string LanguageID(Language language)
        {
            switch (language)
            {
                case Language.German: return "DE";
                case Language.English: return "EN";
                case Language.Dutch: return "NL";
                case Language.Polish: return "PL";
                default: return "?";
            }
        }
        /// <summary>
        /// Falls back to the current DefaultLanguage when the code matches none of the four known
        /// codes.
        /// </summary>
        public static Language LanguagePerID(string id) { return LanguagePerID(id, DefaultLanguage); }
        public static Language LanguagePerID(string id, Language def)
        {
            // The comparison ignores case, so "de" and "De" both give German. A null id compares
            // unequal to every code, so the result is def.
            if (string.Compare(id, LanguageID(Language.German), true) == 0) return Language.German;
            if (string.Compare(id, LanguageID(Language.English), true) == 0) return Language.English;
            if (string.Compare(id, LanguageID(Language.Dutch), true) == 0) return Language.Dutch;
            if (string.Compare(id, LanguageID(Language.Polish), true) == 0) return Language.Polish;
            return def;
        }

        /// <summary>
        /// Tries lng, then deflng, then ADefault. Only dictionary hits go through PostEdit, so
        /// ADefault is returned without capitalization. A null ADefault becomes an empty string.
        /// </summary>
        public static string Text(IDS AIDS, bool ACapitalized = true, string ADefault = "")
        {
            if (GetText(AIDS, lng, out var result)) return PostEdit(result, ACapitalized);
            if (GetText(AIDS, deflng, out result)) return PostEdit(result, ACapitalized);
            result = ADefault ?? "";
            return result;
        }

        /// <summary>
        /// Returns false with an empty text for any language other than the four handled ones,
        /// including None. Text then moves on to its next step.
        /// </summary>
        static bool GetText(IDS AIDS, Language ALanguage, out string AText)
        {
            switch (ALanguage)
            {
                case Language.German: return dictLANG_GERMAN.TryGetValue(AIDS, out AText);
                case Language.English: return dictLANG_ENGLISH.TryGetValue(AIDS, out AText);
                case Language.Dutch: return dictLANG_DUTCH.TryGetValue(AIDS, out AText);
                case Language.Polish: return dictLANG_POLISH.TryGetValue(AIDS, out AText);
                default: AText = ""; return false;
            }
        }

        /// <summary>
        /// Schreibt den ersten Buchstaben groß
        /// </summary>
        /// <param name="text">Text</param>
        /// <returns></returns>
        public static string Capitalize(string text)
        {
            // char.ToUpper follows the current culture. An empty string skips both branches and
            // comes back unchanged.
            if (text.Length > 1)
                text = char.ToUpper(text[0]) + text.Substring(1);
            else if (text.Length == 1)
                text = char.ToUpper(text[0]) + "";
            return text;
        }

        static string PostEdit(string text, bool capitalize)
        {
            // A null dictionary entry turns into an empty string instead of being capitalized.
            return text != null ? capitalize ? Capitalize(text) : text : "";
        }

        /// <summary>
        /// Gibt eine Zeitanzeige als Text zurück.
        /// </summary>
        public static string TimeAsString(int Value, TimeUnit Unit, bool Long = true)
        {
            // Stays empty for a unit not listed in the switch, or when Text finds no entry for the
            // unit's ID. In that case the bare number is returned.
            var Ext = "";

            switch (Unit)
            {
                // Each unit works the same way. Long form in Polish uses fixed strings in three
                // grammatical forms, other languages use the singular or plural IDS text, and
                // short form uses a fixed symbol.
                case TimeUnit.Mikrosecond:
                    if (Long)
                    {
                        // Polish uses the singular for 1, a second form for 2 to 4 and a third for
                        // everything else. For example, 3 gives "3 mikrosekundy", and 0, 5 or 12
                        // give "mikrosekund".
                        if (lng == Language.Polish)
                        {
                            // Zero and negative values take the plural branch in every language.
                            if (Value == 1) Ext = "mikrosekunda";
                            else if (Value > 1 && Value < 5) Ext = "mikrosekundy";
                            else Ext = "mikrosekund";
                        }
                        else if (Value == 1) Ext = Text(IDS.Mikrosekunde);
                        else Ext = Text(IDS.Mikrosekunden);
                    }
                    else Ext = "µs";
                    break;

                case TimeUnit.Millisecond:
                    if (Long)
                    {
                        if (lng == Language.Polish)
                        {
                            if (Value == 1) Ext = "milisekunda";
                            else if (Value > 1 && Value < 5) Ext = "milisekundy";
                            else Ext = "milisekund";
                        }
                        else if (Value == 1) Ext = Text(IDS.Millisekunde);
                        else Ext = Text(IDS.Millisekunden);
                    }
                    else Ext = "ms";
                    break;

                case TimeUnit.Second:
                    if (Long)
                    {
                        if (lng == Language.Polish)
                        {
                            if (Value == 1) Ext = "sekunda";
                            else if (Value > 1 && Value < 5) Ext = "sekundy";
                            else Ext = "sekund";
                        }
                        else if (Value == 1) Ext = Text(IDS.Sekunde);
                        else Ext = Text(IDS.Sekunden);
                    }
                    else Ext = "s";
                    break;

                case TimeUnit.Minute:
                    if (Long)
                    {
                        if (lng == Language.Polish)
                        {
                            if (Value == 1) Ext = "minuta";
                            else if (Value > 1 && Value < 5) Ext = "minuty";
                            else Ext = "minut";
                        }
                        else if (Value == 1) Ext = Text(IDS.Minute);
                        else Ext = Text(IDS.Minuten);
                    }
                    else Ext = "min";
                    break;

                case TimeUnit.Hour:
                    if (Long)
                    {
                        if (lng == Language.Polish)
                        {
                            if (Value == 1) Ext = "godzina";
                            else if (Value > 1 && Value < 5) Ext = "godziny";
                            else Ext = "godzin";
                        }
                        else if (Value == 1) Ext = Text(IDS.Stunde);
                        else Ext = Text(IDS.Stunden);
                    }
                    else Ext = "h";
                    break;

                case TimeUnit.Day:
                    if (Long)
                    {
                        if (lng == Language.Polish)
                        {
                            // Days in Polish have only two forms, so 3 gives "3 dni", the same as
                            // 10.
                            if (Value == 1) Ext = "dzień";
                            else Ext = "dni";
                        }
                        else if (Value == 1) Ext = Text(IDS.Tag);
                        else Ext = Text(IDS.Tage);
                    }
                    else Ext = "d";
                    break;

                case TimeUnit.Week:
                    if (Long)
                    {
                        if (lng == Language.Polish)
                        {
                            if (Value == 1) Ext = "tydzień";
                            else if (Value > 1 && Value < 5) Ext = "tygodnie";
                            else Ext = "tygodni";
                        }
                        else if (Value == 1) Ext = Text(IDS.Woche);
                        else Ext = Text(IDS.Wochen);
                    }
                    else Ext = "w";
                    break;

                case TimeUnit.Month:
                    if (Long)
                    {
                        if (lng == Language.Polish)
                        {
                            if (Value == 1) Ext = "miesiąc";
                            else if (Value > 1 && Value < 5) Ext = "miesiące";
                            else Ext = "miesięcy";
                        }
                        else if (Value == 1) Ext = Text(IDS.Monat);
                        else Ext = Text(IDS.Monate);
                    }
                    else Ext = "m";
                    break;

                case TimeUnit.Year:
                    if (Long)
                    {
                        if (lng == Language.Polish)
                        {
                            if (Value == 1) Ext = "rok";
                            else if (Value > 1 && Value < 5) Ext = "lata";
                            else Ext = "lat";
                        }
                        else if (Value == 1) Ext = Text(IDS.Jahr);
                        else Ext = Text(IDS.Jahre);
                    }
                    else Ext = "a";
                    break;
            }

            // The number and unit are joined by a single space, for example 5 with Minute and
            // Long=false gives "5 min".
            return Ext == "" ? Value.ToString() : Value + " " + Ext;
        }

        public static string TimeSpanAsText(System.TimeSpan span, bool longtext = true)
        {
            var Res = "";

            // A year is counted as exactly 365 whole days, without leap days. For example, 400
            // days gives 1 year.
            var year = (int)Math.Truncate(span.TotalDays) / 365;
            if (year.CompareTo(0) > 0)
                Res = TimeAsString(year, TimeUnit.Year, longtext);

            // The days left after removing the years. 400 days gives 400 - 365 = 35, which
            // combined with 3 hours yields "1 year, 35 days, 3 hours" in the long English form,
            // given matching IDS texts.
            var day = (int)Math.Truncate(span.TotalDays) - (year * 365);
            if (day.CompareTo(0) > 0)
            {
                // A separator is added only once something has already been written, so the result
                // never starts with a comma.
                if (!string.IsNullOrEmpty(Res)) Res += ", ";
                Res += TimeAsString(day, TimeUnit.Day, longtext);
            }

            // Hours, minutes and seconds use the span's own components, and milliseconds are never
            // shown. A span under one second, or zero, gives an empty string.
            if (span.Hours > 0)
            {
                if (!string.IsNullOrEmpty(Res)) Res += ", ";
                Res += TimeAsString(span.Hours, TimeUnit.Hour, longtext);
            }
            if (span.Minutes > 0)
            {
                if (!string.IsNullOrEmpty(Res)) Res += ", ";
                Res += TimeAsString(span.Minutes, TimeUnit.Minute, longtext);
            }
            if (span.Seconds > 0)
            {
                if (!string.IsNullOrEmpty(Res)) Res += ", ";
                Res += TimeAsString(span.Seconds, TimeUnit.Second, longtext);
            }
            // For a negative span every part is zero or negative and is skipped. For example, -400
            // days gives year -1 and day -35, so the result is empty.
            return Res;
        }
    }
}

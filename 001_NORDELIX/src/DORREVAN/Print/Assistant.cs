/*
 * Formats protocol values as printable text and lays out a shared header block on a printer. When
 * the protocol is an evaluation (IstAuswertung), values come from the protocol; otherwise
 * placeholder strings print so the sheet can be filled in by hand. The line height helpers split a
 * height into equal lines but never below the text height. The header code first computes four
 * columns: left caption and value, right caption and value. It then prints the left and right
 * blocks from the same starting y position, and finally a wide row below whichever block ended
 * lower.
 */
using System;
using System.Collections.Generic;

using NORDELIX.Sys;
using NORDELIX.Sys.Printer;
using NORDELIX.DL;
using NORDELIX.DORREVAN.Base;

namespace NORDELIX.DORREVAN.Print
{
    using Protocol = NORDELIX.DORREVAN.Base.Protocol;

    /// <summary>
    /// Base for protocol printers; subclasses override PrintProtocol and use the shared formatting
    /// and header helpers below.
    /// </summary>
    public class Assistant
    {
        /// <summary>
        /// Fill-in markers printed when the protocol is not an evaluation or a value is empty.
        /// </summary>
        public const string PlaceholderDate = "_____._____";
        public const string PlaceholderTime = "_____:_____";
        public const string PlaceholderValue = "....................";

        /// <summary>
        /// Does nothing here, so a subclass that does not override it prints nothing.
        /// </summary>
        public virtual void PrintProtocol(NORDELIX.Sys.Printer.Printer printer, Options options, NORDELIX.DORREVAN.Base.Protocol protocol) { }

        /// <summary>
        /// Spreads the printer's remaining printable height over the requested number of lines.
        /// </summary>
        public float InitLineHeight(NORDELIX.Sys.Printer.Printer printer, int linecount)
        {
            PrintArea printarea = printer.RemainingArea;
            return InitLineHeight(printer, printarea.Height, linecount);
        }
        /// <summary>
        /// Example: height 200 and linecount 10 give 20, but if TextHeight is 24 the result is 24
        /// so text never overlaps. With linecount 0 or less the current LineHeight is left
        /// unchanged and returned.
        /// </summary>
        public float InitLineHeight(NORDELIX.Sys.Printer.Printer printer, float height, int linecount)
        {
            if (linecount > 0)
            {
                printer.LineHeight = height / linecount;
                printer.LineHeight = Math.Max(printer.LineHeight, printer.TextHeight);
            }
            return printer.LineHeight;
        }

        public string TimeToDetail(Protocol protocol, int id)
        {
            if (protocol.IstAuswertung)
            {
                DateTime dt = protocol.GetDateTimeVal(id);
                // Times earlier than S104.BaseDateTime print as an empty string instead of a
                // formatted time.
                if (dt.CompareTo(S104.BaseDateTime) < 0) return "";
                
                // "T" is the long time pattern of the current culture.
                return dt.ToString("T");
            }
            return PlaceholderTime;
        }
        public string DateTimeToDetail(Protocol protocol, int id)
        {
            if (protocol.IstAuswertung)
            {
                DateTime dt = protocol.GetDateTimeVal(id);
                if (dt.CompareTo(S104.BaseDateTime) < 0) return "";
                
                // "G" is the culture's general date with long time.
                return dt.ToString("G");
            }
            return PlaceholderTime;
        }

        /// <summary>
        /// Only a null or empty detail is replaced: it becomes the dotted placeholder plus the
        /// unit, for example the placeholder followed by " mm". Any non-empty detail is returned
        /// unchanged.
        /// </summary>
        string ValidateFloatDetail(Protocol protocol, int id, string detail)
        {
            if (string.IsNullOrEmpty(detail))
            {
                detail = PlaceholderValue;
                string unit = protocol.GetUnit(id);
                if (!string.IsNullOrEmpty(unit))
                {
                    detail += " " + unit;
                }
            }
            return detail;
        }

        public string FloatToDetail(Protocol protocol, int id)
        {
            // Outside an evaluation the detail is empty, so the placeholder with unit is printed.
            string detail = protocol.IstAuswertung ? protocol.GetDetail(id) : "";
            
            return ValidateFloatDetail(protocol, id, detail);
        }
        /// <summary>
        /// The value is printed with as many decimals as the protocol's digit setting for this id.
        /// With positiveonly, only values passing IsPositiveFloat(value, true) are shown, otherwise
        /// only values passing IsValid. A rejected value leaves the detail empty, which becomes the
        /// placeholder.
        /// </summary>
        public string RangeStartToDetail(Protocol protocol, int id, bool positiveonly = false)
        {
            string detail = "";
            if (protocol.IstAuswertung)
            {
                //Format für Digits
                string format = Text.FloatFormat(protocol.GetDigits(id));
                double dValue = protocol.GetRangeStart(id);
                detail = (positiveonly) ? (Sys.Core.IsPositiveFloat(dValue, true) ? dValue.ToString(format) : "") : ((Sys.Core.IsValid(dValue)) ? dValue.ToString(format) : "");
            }
            return ValidateFloatDetail(protocol, id, detail);
        }
        /// <summary>
        /// Same rules as RangeStartToDetail, applied to the range end.
        /// </summary>
        public string RangeEndToDetail(Protocol protocol, int id, bool positiveonly = false)
        {
            string detail = "";
            if (protocol.IstAuswertung)
            {
                //Format für Digits
                string format = Text.FloatFormat(protocol.GetDigits(id));
                double dValue = protocol.GetRangeEnd(id);
                detail = (positiveonly) ? (Sys.Core.IsPositiveFloat(dValue, true) ? dValue.ToString(format) : "") : ((Sys.Core.IsValid(dValue)) ? dValue.ToString(format) : "");
            }
            return ValidateFloatDetail(protocol, id, detail);
        }
        /// <summary>
        /// Builds "start..end unit" from one GetRange call; a rejected bound becomes empty, so
        /// start 1.5 with an invalid end and unit "mm" gives "1.5.. mm".
        /// </summary>
        public string RangeToDetail(Protocol protocol, int id, bool positiveonly = false)
        {
            string detail = "";
            if (protocol.IstAuswertung)
            {
                //Format für Digits
                string format = Text.FloatFormat(protocol.GetDigits(id));

                string sUnit = protocol.GetUnit(id);

                (double start, double end) = protocol.GetRange(id);

                detail = (positiveonly) ? (Sys.Core.IsPositiveFloat(start, true) ? start.ToString(format) : "") : ((Sys.Core.IsValid(start)) ? start.ToString(format) : "");
                // The separator is always appended, so in the evaluation branch detail is never
                // empty.
                detail += "..";
                detail += (positiveonly) ? (Sys.Core.IsPositiveFloat(end, true) ? end.ToString(format) : "") : ((Sys.Core.IsValid(end)) ? end.ToString(format) : "");
                if (!string.IsNullOrEmpty(sUnit))
                {
                    detail += " " + sUnit;
                }
            }
            // This branch is reached only for non-evaluations. Each side then becomes the
            // placeholder plus unit, joined by "..".
            if (string.IsNullOrEmpty(detail))
            {
                detail = RangeStartToDetail(protocol, id) + ".." + RangeEndToDetail(protocol, id);
            }

            return detail;
        }

        public void PrintCategory(NORDELIX.Sys.Printer.Printer printer, string title)
        {
            // Uses the current line height as the feed after the title.
            PrintCategory(printer, title, printer.LineHeight);
        }

        /// <summary>
        /// Prints the title in bold at the left edge of the remaining area and returns the printed
        /// height.
        /// </summary>
        public float PrintCategory(NORDELIX.Sys.Printer.Printer printer, string title, float linefeed)
        {
            PrintArea printArea = printer.RemainingArea;

            printer.Bold = true;
            float htPrinted = printer.PrintText(printArea.Left, title);
            // A linefeed of zero or less keeps the cursor on the title line.
            if (linefeed.CompareTo(0) > 0)
            {
                printer.LineFeed(linefeed);
            }
            // Bold is reset after the feed, so the following text is not bold.
            printer.Bold = false;

            return htPrinted;
        }

        /// <summary>
        /// A new list is built on each access, in the same order as the left block in
        /// PrintCommonTexts. Here it is only used to measure the caption column width.
        /// </summary>
        protected List<string> CommonTextLeftCaptions { get => new List<string>() {
            Localization.Text(IDS.Pruefobjekt, true, ""),
            Localization.Text(IDS.Auftraggeber, true, ""),
            Localization.Text(IDS.Auftragnehmer, true, ""),
            Localization.Text(IDS.Ort, true, ""),
            Localization.Text(IDS.Abschnitt, true, ""),
            Localization.Text(IDS.Geraet, true, ""),
            Localization.Text(IDS.Sonstiges, true, "") }; }
        /// <summary>
        /// Right block captions, in print order. Like the left list, they are used for measuring.
        /// </summary>
        protected List<string> CommonTextRightCaptions { get => new List<string>() {
            Localization.Text(IDS.Datum, true, ""),
            Localization.Text(IDS.Projektleitung, true, ""),
            Localization.Text(IDS.Geraetefuehrer, true, ""),
            Localization.Text(IDS.Adresse, true, ""),
            Localization.Text(IDS.Haltungsnummer, true, "") }; }

        protected List<PrintColumnInfo> GetCommonTextColumns(NORDELIX.Sys.Printer.Printer printer, PrintArea area)
        {
            List<string> leftCaptions = CommonTextLeftCaptions;
            List<string> rightCaptions = CommonTextRightCaptions;
            return GetCommonTextColumns(printer, area, leftCaptions, rightCaptions);
        }
        protected List<PrintColumnInfo> GetCommonTextColumns(NORDELIX.Sys.Printer.Printer printer, PrintArea area, List<string> leftcaptions, List<string> rightcaptions)
        {
            List<PrintColumnInfo> columns = new List<PrintColumnInfo>();

            // Text output is set before TextWidth is called, so the measurement uses this setting.
            printer.InitTextOutput(8, false);

            // A sixth of the area width is passed along with the captions when measuring each
            // caption column.
            float width = area.Width / 6;
            columns.Add(new PrintColumnInfo() { X = area.Left, Width = printer.TextWidth(leftcaptions, width) });
            // The value column starts 2 mm after the caption column and ends 2 mm before the
            // middle of the area. For example, with Width 500 and caption width 60 its width is
            // 250 - 60 minus 4 mm.
            columns.Add(new PrintColumnInfo() { X = columns[0].X + columns[0].Width + printer.MM2PT(2), Width = area.Width / 2 - printer.MM2PT(4) - columns[0].Width });
            // The right half starts 2 mm past the middle, leaving a 4 mm gap between halves. Its
            // value column ends at the right edge of the area.
            columns.Add(new PrintColumnInfo() { X = area.Left + (area.Width / 2) + printer.MM2PT(2), Width = printer.TextWidth(rightcaptions, width) });
            columns.Add(new PrintColumnInfo() { X = columns[2].X + columns[2].Width + printer.MM2PT(2), Width = area.Width / 2 - printer.MM2PT(4) - columns[2].Width });

            return columns;
        }
        
        protected void PrintCommonTexts(NORDELIX.Sys.Printer.Printer printer, Protocol protocol, PrintArea area)
        {
            PrintCommonTexts(printer, protocol, area, printer.LineHeight);
        }
        /// <summary>
        /// Columns are recomputed from the area on every call.
        /// </summary>
        protected void PrintCommonTexts(NORDELIX.Sys.Printer.Printer printer, Protocol protocol, PrintArea area, float linefeed)
        {
            List<PrintColumnInfo> columns = GetCommonTextColumns(printer, area);
            PrintCommonTexts(printer, protocol, columns, linefeed);
        }
        protected void PrintCommonTexts(NORDELIX.Sys.Printer.Printer printer, Protocol protocol, List<PrintColumnInfo> columns)
        {
            PrintCommonTexts(printer, protocol, columns, printer.LineHeight);
        }
        protected void PrintCommonTexts(NORDELIX.Sys.Printer.Printer printer, Protocol protocol, List<PrintColumnInfo> columns, float linefeed)
        {
            //linkes oberes Viertel
            float ypos = printer.YPos;
            //Pruefobjekt/Pruefstelle
            printer.PrintText(columns[0].X, Localization.Text(IDS.Pruefobjekt, true, ""));
            // Each detail id is printed beside the caption on its row; here 1005 goes with
            // Pruefobjekt.
            printer.PrintText(columns[1].X, columns[1].Width, protocol.GetDetail(1005), linefeed);
            printer.LineFeed(linefeed);
            //Auftraggeber
            printer.PrintText(columns[0].X, Localization.Text(IDS.Auftraggeber, true, ""));
            printer.PrintText(columns[1].X, columns[1].Width, protocol.GetDetail(1002), linefeed);
            printer.LineFeed(linefeed);
            //Auftragnehmer
            printer.PrintText(columns[0].X, Localization.Text(IDS.Auftragnehmer, true, ""));
            printer.PrintText(columns[1].X, columns[1].Width, protocol.GetDetail(1004), linefeed);
            printer.LineFeed(linefeed);
            //Ort
            printer.PrintText(columns[0].X, Localization.Text(IDS.Ort, true, ""));
            printer.PrintText(columns[1].X, columns[1].Width, protocol.GetDetail(1009), linefeed);
            printer.LineFeed(linefeed);
            //Abschnitt
            printer.PrintText(columns[0].X, Localization.Text(IDS.Abschnitt, true, ""));
            printer.PrintText(columns[1].X, columns[1].Width, protocol.GetDetail(1010), linefeed);
            printer.LineFeed(linefeed);
            //Geraete
            printer.PrintText(columns[0].X, Localization.Text(IDS.Geraet, true, ""));
            printer.PrintText(columns[1].X, columns[1].Width, protocol.GetDetail(1012), linefeed);
            printer.LineFeed(linefeed);

            //rechtes oberes Viertel
            float ypos2 = printer.YPos;
            //Datum
            printer.YPos = ypos;
            printer.PrintText(columns[2].X, Localization.Text(IDS.Datum, true, ""));
            // Only the date is replaced by a placeholder outside an evaluation. The other fields
            // print their detail either way.
            printer.PrintText(columns[3].X, columns[3].Width, (protocol.IstAuswertung) ? protocol.GetDetail(1001) : PlaceholderDate, linefeed);
            printer.LineFeed(linefeed);
            //Projektleitung
            printer.PrintText(columns[2].X, Localization.Text(IDS.Projektleitung, true, ""));
            printer.PrintText(columns[3].X, columns[3].Width, protocol.GetDetail(1003), linefeed);
            printer.LineFeed(linefeed);
            //Geraetefuehrer
            printer.PrintText(columns[2].X, Localization.Text(IDS.Geraetefuehrer, true, ""));
            printer.PrintText(columns[3].X, columns[3].Width, protocol.GetDetail(1006), linefeed);
            printer.LineFeed(linefeed);
            //Adresse
            printer.PrintText(columns[2].X, Localization.Text(IDS.Adresse, true, ""));
            printer.PrintText(columns[3].X, columns[3].Width, protocol.GetDetail(1007), linefeed);
            printer.LineFeed(linefeed);
            // The address takes two lines (1007 and 1008), with the caption only on the first.
            printer.PrintText(columns[3].X, columns[3].Width, protocol.GetDetail(1008), linefeed);
            printer.LineFeed(linefeed);
            //Haltungsnummer
            printer.PrintText(columns[2].X, Localization.Text(IDS.Haltungsnummer, true, ""));
            printer.PrintText(columns[3].X, columns[3].Width, protocol.GetDetail(1011), linefeed);
            printer.LineFeed(linefeed);

            //linkes unteres Viertel
            float ypos3 = printer.YPos;
            // Continues below whichever block is taller, so the last row overlaps neither.
            printer.YPos = Math.Max(ypos2, ypos3);
            //Sonstiges
            printer.PrintText(columns[0].X, Localization.Text(IDS.Sonstiges, true, ""));
            // The value spans the widths of the value and right-hand columns combined, so this row
            // runs across most of the page.
            printer.PrintText(columns[1].X, columns[1].Width + columns[2].Width + columns[3].Width, protocol.GetDetail(1013), linefeed);
            printer.LineFeed(linefeed);
        }
    }
}

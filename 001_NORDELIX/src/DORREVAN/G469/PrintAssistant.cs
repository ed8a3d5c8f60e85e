/*
 * Lays out and prints one test protocol as a page: a title with an optional subtitle, the shared
 * header texts, a table of the used pipe sections, an optional pre-test block, an optional
 * drain-test block, a main-test block, the result and signature lines. PrintProtocol runs first
 * and measures every caption the page can show, so the four shared columns stored in pagecolumns
 * fit the widest label. It then hands off to PrintG469, which calls the block printers in a fixed
 * order. Each block reads detail values from the protocol by numeric key and moves down the page
 * with line feeds. The blocks share pagecolumns and the printer's current vertical position and
 * text size.
 */
namespace NORDELIX.DORREVAN.G469
{
	using NORDELIX.DORREVAN.Base;
	using NORDELIX.DORREVAN.Print;
	using NORDELIX.Sys.Printer;
	using static NORDELIX.Sys.Text;

	using System;
	using System.Collections.Generic;


    /// <summary>
    /// Assistant for this protocol type; printing is its only job here, and the one piece of state
    /// it keeps between calls is the column layout computed at the start of a print run.
    /// </summary>
    public class PrintAssistant : Assistant
    {



        /// <summary>
        /// Four-column layout (label, value, label, value) with both X and Width set, computed by
        /// GetCommonTextColumns in PrintProtocol; every block that indexes columns[0] to columns[3]
        /// depends on it having been filled before PrintG469 runs.
        /// </summary>
        private List<PrintColumnInfo> pagecolumns;


        #region Druck

        /// <summary>
        /// Entry point for one print run. It gathers the left and right captions that can appear on
        /// the page, sizes pagecolumns from them, then prints. The incoming protocol is cast to
        /// this namespace's Protocol, so a protocol of another kind throws InvalidCastException
        /// before anything is printed.
        /// </summary>
        public override void PrintProtocol(Printer printer, Options options, NORDELIX.DORREVAN.Base.Protocol protocol)
        {
            // The typed copy is needed to read the mode flags that decide which optional captions
            // join the width measurement below.
            Protocol _protocol = (Protocol)protocol;

            // Begins from the captions common to all protocols and appends this page's own
            // left-column labels. The list is extended in place, so the column widths account for
            // both sets.
            List<string> leftcaptions = CommonTextLeftCaptions;
            leftcaptions.Add(Localization.Text(IDS.Beginn));
            leftcaptions.Add(Localization.Text(IDS.Pruefzeit));
            leftcaptions.Add(Localization.Text(IDS.Temperatur) + " (" + Localization.Text(IDS.Beginn) + ")");
            leftcaptions.Add(Localization.Text(IDS.Pruefdruck));
            leftcaptions.Add(Localization.Text(IDS.Druck) + " (" + Localization.Text(IDS.Minimalwert) + ")");
            leftcaptions.Add(Localization.Text(IDS.Gesamtlaenge));
            // Extra captions are measured only in the precision procedure, and in the same nesting
            // as PrintHauptpruefungC3 uses: air pressure and absolute pressure rows when the
            // pressure is not absolute, and pipe temperature rows when earth temperature is on.
            if (_protocol.IstPraezisionsverfahren)
			{
                leftcaptions.Add(Localization.Text(IDS.Aussentemperatur) + " (" + Localization.Text(IDS.Beginn) + ")");
                leftcaptions.Add(Localization.Text(IDS.Differenz));
                if (!_protocol.IstAbsolutdruck)
				{
                    leftcaptions.Add(Localization.Text(IDS.Luftdruck) + " (" + Localization.Text(IDS.Beginn) + ")");
                    leftcaptions.Add(Localization.Text(IDS.AbsoluterDruck) + " (" + Localization.Text(IDS.Beginn) + ")");
                }
                if (_protocol.MitErdtemperatur)
				{
                    // The trailing "tL1" and "TL1" mimic the caption followed by the subscript
                    // that PrintHauptpruefungC3 draws in a smaller font, so the measured width
                    // also covers the subscript.
                    leftcaptions.Add(Localization.Text(IDS.Leitungstemperatur) + " (" + Localization.Text(IDS.Beginn) + ") tL1");
                    leftcaptions.Add(Localization.Text(IDS.Leitungstemperatur) + " (" + Localization.Text(IDS.Absolut) + ") TL1");
                }
            }
            // The right-hand captions go through the same process to size the third column. Their
            // order and flags follow the left list, but the right side has no absolute pipe
            // temperature row.
            List<string> rightcaptions = CommonTextRightCaptions;
            rightcaptions.Add(Localization.Text(IDS.Ende));
            rightcaptions.Add(Localization.Text(IDS.Dauer));
            rightcaptions.Add(Localization.Text(IDS.Temperatur) + " (" + Localization.Text(IDS.Ende) + ")");
            rightcaptions.Add(Localization.Text(IDS.Druck) + " (" + Localization.Text(IDS.Maximalwert) + ")");
            rightcaptions.Add(Localization.Text(IDS.GeomVolumen));
            if (_protocol.IstPraezisionsverfahren)
			{
                rightcaptions.Add(Localization.Text(IDS.Aussentemperatur) + " (" + Localization.Text(IDS.Ende) + ")");
                rightcaptions.Add(Localization.Text(IDS.Ablassvolumen));
                if (!_protocol.IstAbsolutdruck)
				{
                    rightcaptions.Add(Localization.Text(IDS.Luftdruck) + " (" + Localization.Text(IDS.Ende) + ")");
                    rightcaptions.Add(Localization.Text(IDS.AbsoluterDruck) + " (" + Localization.Text(IDS.Ende) + ")");
                }
                if (_protocol.MitErdtemperatur)
				{
                    rightcaptions.Add(Localization.Text(IDS.Leitungstemperatur) + " (" + Localization.Text(IDS.Ende) + ") tL2");
                }
            }

            // The columns are sized against the area still free at this point, so output printed
            // earlier on the page shifts nothing horizontally, but a narrower remaining area gives
            // narrower columns.
            PrintArea remaining = printer.RemainingArea;
            // This must be set before PrintG469 runs, because every block below reads pagecolumns.
            pagecolumns = GetCommonTextColumns(printer, remaining, leftcaptions, rightcaptions);

            PrintG469(printer, options, (Protocol)protocol);
        }


        /// <summary>
        /// Prints the blocks top to bottom in a fixed order, with a line feed after each block so
        /// they are spaced apart. The pipe table is skipped when no section is in use. Pre-test and
        /// drain test appear only when their flags are set. The main test always prints, in the
        /// precision layout or the plain one.
        /// </summary>
        private void PrintG469(Printer printer, Options options, Protocol protocol)
        {
            string title = Localization.Text(IDS.Dichtheitspruefung);
            string testtype = null;
            // Maps the test rule number to a title suffix and, for three of the values, a
            // subtitle. For any value not listed, the title stays the bare base text and testtype
            // stays null, so PrintCommon prints no subtitle line. Example: 467 gives the suffix "
            // G 469 B3" and a subtitle made of the procedure name plus the localized "extended"
            // word in brackets.
            switch (protocol.Pruefvorschrift)
            {
                case 468:
                    title += " G 469 B3";
                    testtype = Localization.Text(IDS.Druckmessverfahren);
                    break;

                case 467:
                    title += " G 469 B3";
                    testtype = Localization.Text(IDS.Druckmessverfahren) + " (" + Localization.Text(IDS.Erweitert) + ")";
                    break;

                case 469:
                    title += " G 469 C3";
                    testtype = Localization.Text(IDS.Praezisionsdruckmessverfahren);
                    break;

                // The cases from 470 to 474 take their suffix from localized texts and set no
                // subtitle.
                case 470:
                    title += " " + Localization.Text(IDS.G469_ON_DVGW);
                    break;

                case 471:
                    title += " " + Localization.Text(IDS.G469_HA_DVGW);
                    break;

                case 472:
                    title += " " + Localization.Text(IDS.G469_ON_AVAC);
                    break;

                case 473:
                    title += " " + Localization.Text(IDS.G469_HA_AVAC);
                    break;

                case 474:
                    title += " " + Localization.Text(IDS.G469_HA_ON_PVC);
                    break;
            }
            
            PrintCommon(printer, protocol, title, testtype);
            printer.LineFeed();

            // The table is skipped when no section is used, along with the line feed that would
            // follow it.
            if (protocol.AnzahlBenutzterAbschnitte > 0)
            {
                // The transposed table with per-section volume share and earth temperatures is
                // used only when both precision mode and earth temperature are on. Otherwise the
                // plain row-per-section table is used, even in precision mode.
                if (protocol.IstPraezisionsverfahren && protocol.MitErdtemperatur)
                {
                    PrintEarthPipedata(printer, protocol);
                }
                else
                {
                    PrintPipedata(printer, protocol);
                }
                printer.LineFeed();
            }

            if (protocol.MitFestigkeitstest)
            {
                PrintFestigkeitstest(printer, protocol);
                printer.LineFeed();
            }

            if (protocol.MitAblasstest)
            {
                PrintAblasstest(printer, protocol);
                printer.LineFeed();
            }

            if (protocol.IstPraezisionsverfahren)
            {
                PrintHauptpruefungC3(printer, protocol);
            }
            else
            {
                PrintHauptpruefung(printer, protocol);
            }
            printer.LineFeed();

            PrintTestResult(printer, protocol, options);
            PrintConfirmation(printer, protocol);
        }


        /// <summary>
        /// Prints the title in 16-point text and the subtitle in 10-point text when there is one.
        /// It then sets 8-point text and prints one blank line before the shared header texts, so
        /// the header and every later block start at 8 points.
        /// </summary>
        private void PrintCommon(Printer printer, Protocol protocol, string title, string testtype = null)
        {
            PrintArea area = printer.RemainingArea;
            float left = area.Left;
            printer.InitTextOutput(16, false);
            printer.PrintText(left, title);
            printer.LineFeed();
            // A null or empty subtitle skips both the text and its line feed, so the page has no
            // gap where a subtitle would be.
            if (!string.IsNullOrEmpty(testtype))
            {
                printer.InitTextOutput(10, false);
                printer.PrintText(left, testtype);
                printer.LineFeed();
            }

            printer.InitTextOutput(8, false);
            printer.LineFeed();

            PrintCommonTexts(printer, protocol, pagecolumns);
        }


        /// <summary>
        /// The heading always prints, but the result text prints only when the options request it.
        /// In either case a trailing line feed leaves space before the signature block.
        /// </summary>
        private void PrintTestResult(Printer printer, Protocol protocol, Options options)
        {
            printer.InitTextOutput(8, false);
            PrintCategory(printer, Localization.Text(IDS.Ergebnis));
            PrintArea area = printer.RemainingArea;
            if (options.ShowResult)
            {
                // Formatted text wraps inside the full area width starting at the left edge. The
                // false argument is passed through to the protocol's result text unchanged.
                printer.PrintFormattedText(area.Left, area.Width, protocol.Ergebnistext(false), -1f);
                printer.LineFeed();
            }
            printer.LineFeed();
        }


        /// <summary>
        /// Plain pipe table. It has a number column, then four equal columns for length, outside
        /// diameter, wall thickness and nominal size, one row per used section. Total rows close
        /// the table and are aligned on the shared page columns.
        /// </summary>
        private void PrintPipedata(Printer printer, Protocol protocol)
        {
            PrintCategory(printer, Localization.Text(IDS.Leitungsdaten));

            PrintArea area = printer.RemainingArea;
            printer.InitTextOutput(8, false);
            float col_width0 = 0;
            // In precision mode the first column also shows the section's 0x0c1e detail, so its
            // width is first grown to the widest such text among the used sections.
            if (protocol.IstPraezisionsverfahren)
            {
                for (int i = 0; i < protocol.AnzahlMaximalerAbschnitte; i++)
                {
                    Section section = (Section)protocol.Abschnitte[i];
                    if (section.Benutzt)
                    {
                        string text = "- " + section.GetDetail(0x0c1e);
                        col_width0 = Math.Max(col_width0, printer.TextWidth(text));
                    }
                }
            }
            // Padding of one "W" width plus 5 mm goes after the widest first-column text. Outside
            // precision mode the loop is skipped, so the column is just this padding and holds
            // only the row number.
            col_width0 += printer.TextWidth("W") + printer.MM2PT(5);
            List<PrintColumnInfo> columns = new List<PrintColumnInfo>()
            {
                new PrintColumnInfo()
                {
                    Title = "", Width = col_width0
                }
            };
            // The rest of the width is split evenly into four. Example: with an area 500 pt wide
            // and col_width0 of 60 pt, each data column is (500 - 60) / 4 = 110 pt.
            float col_width = (area.Width - col_width0) / 4;
            columns.Add(new PrintColumnInfo()
            {
                Title = Localization.Text(IDS.Laenge) + " [m]", Width = col_width
            });
            columns.Add(new PrintColumnInfo()
            {
                Title = Localization.Text(IDS.Aussendurchmesser) + " [mm]", Width = col_width
            });
            columns.Add(new PrintColumnInfo()
            {
                Title = Localization.Text(IDS.Wanddicke) + " [mm]", Width = col_width
            });
            columns.Add(new PrintColumnInfo()
            {
                Title = Localization.Text(IDS.Nennweite), Width = col_width
            });


            // These local columns carry only widths, so X is built up by adding each width in
            // turn, starting from the left edge.
            float x = area.Left;
            for (int i = 0; i < columns.Count; i++)
            {
                printer.PrintText(x, columns[i].Title);
                x += columns[i].Width;
            }
            printer.LineFeed();
            // The rule sits 0.5 mm above the position after the line feed, so it underlines the
            // header instead of cutting through the first data row.
            printer.PrintLine(area.Left, printer.YPos - printer.MM2PT(0.5), area.Right, printer.YPos - printer.MM2PT(0.5));

            int sectioncounter = 0;
            // Only used sections are printed. They are numbered from 1 without gaps, so if
            // sections 0, 2 and 3 are used they appear as 1, 2 and 3.
            for (int i = 0; i < protocol.AnzahlMaximalerAbschnitte; i++)
            {
                Section section = (Section)protocol.Abschnitte[i];
                if (section.Benutzt)
                {
                    sectioncounter += 1;
                    string text = sectioncounter.ToString();
                    if (protocol.IstPraezisionsverfahren)
                    {
                        text += " - " + section.GetDetail(0x0c1e);
                    }

                    x = area.Left;
                    printer.PrintText(x, text);
                    x += columns[0].Width;
                    // Values are rounded to two decimals before formatting. Example: a length of
                    // 12.3456 prints as 12.35.
                    printer.PrintText(x, PositiveFloatToStr(Math.Round(section.Laenge, 2)));
                    x += columns[1].Width;
                    printer.PrintText(x, PositiveFloatToStr(Math.Round(section.Aussendurchmesser, 2)));
                    x += columns[2].Width;
                    printer.PrintText(x, PositiveFloatToStr(Math.Round(section.Wanddicke, 2)));
                    x += columns[3].Width;
                    printer.PrintText(x, PositiveFloatToStr(Math.Round(section.Nennweite, 2)));
                    printer.LineFeed();
                }
            }

            printer.PrintLine(area.Left, printer.YPos - printer.MM2PT(0.5), area.Right, printer.YPos - printer.MM2PT(0.5));
            // The total rows switch to the shared page columns, which carry X positions, so the
            // totals line up with the other blocks instead of with this table's columns.
            columns = pagecolumns;
            // The -1 passed as the last argument is used the same way for every caption and for
            // some values in this class.
            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Gesamtlaenge), -1);
            printer.PrintText(columns[1].X, columns[1].Width, FloatToDetail(protocol, 3011), -1);

            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.GeomVolumen), -1);
            printer.PrintText(columns[3].X, columns[3].Width, FloatToDetail(protocol, 3012), -1);
            printer.LineFeed();
        }


        /// <summary>
        /// Transposed pipe table. Captions run down the left side and each used section gets its
        /// own column to their right, with the section number printed on the heading line. Each
        /// column is as wide as its widest entry plus 2 mm.
        /// </summary>
        private void PrintEarthPipedata(Printer printer, Protocol protocol)
        {
            PrintArea area = printer.RemainingArea;
            printer.InitTextOutput(8, false);
            float left = area.Left;
            // The heading line's position is saved so the section numbers can later be printed on
            // the same line as the heading.
            float y_base = printer.YPos;
            printer.Bold = true;
            float title_width = printer.TextWidth(Localization.Text(IDS.Leitungsdaten));
            printer.PrintText(left, Localization.Text(IDS.Leitungsdaten));
            printer.LineFeed();
            printer.Bold = false;
            // The captions and each section's values start at this position, directly under the
            // upper rule. Because every column restarts here, its rows line up with the captions.
            float y = printer.YPos;
            printer.PrintLine(area.Left, y, area.Right, y);

            List<string> sectiontitles = new List<string>()
            {
                Localization.Text(IDS.Verlegeart),
                Localization.Text(IDS.Laenge) + " [m]",
                Localization.Text(IDS.Aussendurchmesser) + " [mm]",
                Localization.Text(IDS.Wanddicke) + " [mm]",
                Localization.Text(IDS.Nennweite),
                Localization.Text(IDS.Volumen) + " [m³]",
                Localization.Text(IDS.Volumenanteil) + " [%]",
                Localization.Text(IDS.AbkuerzungTemperatur) + ": " + Localization.Text(IDS.Beginn) + " [°C]",
                Localization.Text(IDS.AbkuerzungTemperatur) + ": " + Localization.Text(IDS.Ende) + " [°C]",
            };
            // The caption column takes the width of the widest caption, starting from the
            // heading's bold width. The nine captions here must match the nine values printed per
            // section below, or the rows stop lining up.
            for (int i = 0; i < sectiontitles.Count; i++)
            {
                title_width = Math.Max(title_width, printer.TextWidth(sectiontitles[i]));
                printer.PrintText(left, sectiontitles[i]);
                printer.LineFeed();
            }
            // The lower rule's position is kept. After all columns are drawn, the vertical
            // position is reset here so the total rows start below the table rather than below the
            // last column.
            float y_end = printer.YPos;
            printer.PrintLine(area.Left, y_end, area.Right, y_end);

            // The first section column starts 2 mm to the right of the widest caption.
            left += title_width + printer.MM2PT(2);
            int sectioncounter = 0;
            // The total volume is read once and passed to every section, so all volume shares are
            // relative to the same value.
            double totalvolume = protocol.Gesamtvolumen;
            for (int i = 0; i < protocol.AnzahlMaximalerAbschnitte; i++)
            {
                Section section = (Section)protocol.Abschnitte[i];
                if (section.Benutzt)
                {
                    sectioncounter += 1;
                    // title_width is reused here as the width of the current section's column. It
                    // starts at the width of the section number and grows with each value printed
                    // below.
                    title_width = printer.TextWidth(sectioncounter.ToString());
                    // The section number goes on the heading line. The vertical position then
                    // jumps back to the first data row, so every column begins in the same place.
                    printer.YPos = y_base;
                    printer.PrintText(left, sectioncounter.ToString());

                    printer.YPos = y;
                    string text = section.GetDetail(0x0c1e);
                    title_width = Math.Max(title_width, printer.TextWidth(text));
                    printer.PrintText(left, text);
                    printer.LineFeed();

                    text = section.GetDetail(0x0c1f);
                    title_width = Math.Max(title_width, printer.TextWidth(text));
                    printer.PrintText(left, text);
                    printer.LineFeed();

                    text = section.GetDetail(0x0c20);
                    title_width = Math.Max(title_width, printer.TextWidth(text));
                    printer.PrintText(left, text);
                    printer.LineFeed();

                    text = section.GetDetail(0x0c21);
                    title_width = Math.Max(title_width, printer.TextWidth(text));
                    printer.PrintText(left, text);
                    printer.LineFeed();

                    text = section.GetDetail(0x0c22);
                    title_width = Math.Max(title_width, printer.TextWidth(text));
                    printer.PrintText(left, text);
                    printer.LineFeed();

                    text = section.GetDetail(0x0c23);
                    title_width = Math.Max(title_width, printer.TextWidth(text));
                    printer.PrintText(left, text);
                    printer.LineFeed();

                    // The volume share and the two mean earth temperatures are computed here, not
                    // read as stored details. Each is formatted with two decimals.
                    text = FloatToStr(section.BerechneVolumenanteil(totalvolume), 2);
                    title_width = Math.Max(title_width, printer.TextWidth(text));
                    printer.PrintText(left, text);
                    printer.LineFeed();

                    // The same calculation runs once for the start time step and once for the end
                    // time step, with the same second argument both times.
                    text = FloatToStr(section.BerechneMittlereErdtemperatur(TestTimeStep.Start, 4), 2);
                    title_width = Math.Max(title_width, printer.TextWidth(text));
                    printer.PrintText(left, text);
                    printer.LineFeed();

                    text = FloatToStr(section.BerechneMittlereErdtemperatur(TestTimeStep.End, 4), 2);
                    title_width = Math.Max(title_width, printer.TextWidth(text));
                    printer.PrintText(left, text);
                    printer.LineFeed();

                    // The next section's column starts 2 mm past the widest entry of this one.
                    // Example: if the widest entry measures 40 pt, the next column starts 40 pt
                    // plus 2 mm further right.
                    left += title_width + printer.MM2PT(2);
                }
            }

            // Without this reset the totals would print below the last column's rows, not below
            // the lower rule.
            printer.YPos = y_end;
            List<PrintColumnInfo> columns = pagecolumns;
            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Gesamtlaenge), -1);
            printer.PrintText(columns[1].X, columns[1].Width, FloatToDetail(protocol, 3011), -1);

            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.GeomVolumen), -1);
            printer.PrintText(columns[3].X, columns[3].Width, FloatToDetail(protocol, 3012), -1);
            printer.LineFeed();
        }


        /// <summary>
        /// Pre-test block. It prints times, test time and duration, temperature, pressure and two
        /// change rows, then a rest-phase subsection. Every row is placed on the shared four
        /// columns.
        /// </summary>
        private void PrintFestigkeitstest(Printer printer, Protocol protocol)
        {
            printer.InitTextOutput(8, false);
            PrintCategory(printer, Localization.Text(IDS.Vorpruefung));
            List<PrintColumnInfo> columns = pagecolumns;
            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Beginn), -1);
            printer.PrintText(columns[1].X, columns[1].Width, DateTimeToDetail(protocol, 0x2713), -1);
            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.Ende), -1);
            printer.PrintText(columns[3].X, columns[3].Width, DateTimeToDetail(protocol, 0x2714), -1);
            printer.LineFeed();

            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Pruefzeit), -1);
            // The test time is read from one of two detail keys, depending on whether the protocol
            // is an evaluation. The same pattern selects the test pressure and the second change
            // value further down.
            printer.PrintText(columns[1].X, columns[1].Width, protocol.GetDetail(protocol.IstAuswertung ? 0x2716 : 0x07e0));
            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.Dauer), -1);
            // The duration is computed only for an evaluation whose start and end are both known.
            // The casts to DateTime run only after that check; in every other case the placeholder
            // is printed.
            if (protocol.IstAuswertung && protocol.PhaseIstBestimmt(protocol.Festigkeitstestbeginn, protocol.Festigkeitstestende))
            {
                TimeSpan delta = (DateTime)protocol.Festigkeitstestende - (DateTime)protocol.Festigkeitstestbeginn;
                // Example: a phase of 1 h 30 min 20.6 s gives 5420.6 seconds. This is rounded to
                // 5421 before formatting.
                printer.PrintText(columns[3].X, columns[3].Width, SecondsToStr((int)Math.Round(delta.TotalSeconds), NORDELIX.Sys.TimeFormat.Default));
            }
            else
            {
                printer.PrintText(columns[3].X, columns[3].Width, PlaceholderValue, -1);
            }

            printer.LineFeed();

            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Temperatur) + " (" + Localization.Text(IDS.Beginn) + ")", -1);
            // Both halves of the row read the same range detail key: the start half goes in column
            // 1 and the end half in column 3.
            printer.PrintText(columns[1].X, columns[1].Width, RangeStartToDetail(protocol, 0x271b, false), -1);
            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.Temperatur) + " (" + Localization.Text(IDS.Ende) + ")", -1);
            printer.PrintText(columns[3].X, columns[3].Width, RangeEndToDetail(protocol, 0x271b, false), -1);
            printer.LineFeed();

            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Pruefdruck), -1);
            printer.PrintText(columns[1].X, columns[1].Width, FloatToDetail(protocol, protocol.IstAuswertung ? 0x2715 : 0x07de));
            printer.LineFeed();

            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Druck) + " (" + Localization.Text(IDS.Minimalwert) + ")", -1);
            printer.PrintText(columns[1].X, columns[1].Width, FloatToDetail(protocol, 0x2717));
            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.Druck) + " (" + Localization.Text(IDS.Maximalwert) + ")", -1);
            printer.PrintText(columns[3].X, columns[3].Width, FloatToDetail(protocol, 0x2718));
            printer.LineFeed();

            // The change texts span columns 0 to 2, and their values go in column 3. Example:
            // columns at X = 40, 160, 280 with column 2 being 120 pt wide give a span of 280 + 120
            // - 40 = 360 pt.
            float width = columns[2].X + columns[2].Width - columns[0].X;
            printer.PrintText(columns[0].X, width, Localization.Text(IDS.G469_Aenderungstext1), -1);
            printer.PrintText(columns[3].X, columns[3].Width, FloatToDetail(protocol, 0x2719));
            printer.LineFeed();

            printer.PrintText(columns[0].X, width, Localization.Text(IDS.G469_Aenderungstext3), -1);
            printer.PrintText(columns[3].X, columns[3].Width, FloatToDetail(protocol, protocol.IstAuswertung ? 0x271a : 0x07e1));
            printer.LineFeed();
            // The second line feed leaves a blank line between the pre-test rows and the
            // rest-phase heading.
            printer.LineFeed();

            PrintCategory(printer, Localization.Text(IDS.Ruhephase));
            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Beginn), -1);
            printer.PrintText(columns[1].X, columns[1].Width, DateTimeToDetail(protocol, 0x271d));
            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.Druck), -1);
            printer.PrintText(columns[3].X, columns[3].Width, FloatToDetail(protocol, 0x271e));

            printer.LineFeed();
        }


        /// <summary>
        /// Drain-test block with four rows: start and end times, start and end pressure, pressure
        /// difference and drained volume.
        /// </summary>
        private void PrintAblasstest(Printer printer, Protocol protocol)
        {
            printer.InitTextOutput(8, false);
            PrintCategory(printer, Localization.Text(IDS.Ablasstest));
            List<PrintColumnInfo> columns = pagecolumns;
            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Beginn), -1);
            printer.PrintText(columns[1].X, columns[1].Width, DateTimeToDetail(protocol, 0x2736));
            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.Ende), -1);
            // The end time reads key 0x2721, the same key that PrintHauptpruefung and
            // PrintHauptpruefungC3 print as their start time.
            printer.PrintText(columns[3].X, columns[3].Width, DateTimeToDetail(protocol, 0x2721));
            printer.LineFeed();

            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Druck) + " (" + Localization.Text(IDS.Beginn) + ")", -1);
            printer.PrintText(columns[1].X, columns[1].Width, RangeStartToDetail(protocol, 0x2737, false), -1);
            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.Druck) + " (" + Localization.Text(IDS.Ende) + ")", -1);
            printer.PrintText(columns[3].X, columns[3].Width, RangeEndToDetail(protocol, 0x2737, false), -1);
            printer.LineFeed();

            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Differenz), -1);
            printer.PrintText(columns[1].X, columns[1].Width, FloatToDetail(protocol, 0x2738));
            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.Ablassvolumen), -1);
            printer.PrintText(columns[3].X, columns[3].Width, FloatToDetail(protocol, 0x2739));
            printer.LineFeed();
        }


        /// <summary>
        /// Main-test block for the non-precision procedures. It adds an optional extension start
        /// time and switches the pressure labels between min/max and start/end, depending on the
        /// protocol's mode.
        /// </summary>
        private void PrintHauptpruefung(Printer printer, Protocol protocol)
        {
            printer.InitTextOutput(8, false);
            PrintCategory(printer, Localization.Text(IDS.Hauptpruefung));
            List<PrintColumnInfo> columns = pagecolumns;
            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Beginn), -1);
            printer.PrintText(columns[1].X, columns[1].Width, DateTimeToDetail(protocol, 0x2721));
            // The extension row appears only when an extension is both possible and used. It goes
            // on its own line, and the end label and time that follow are printed on that same
            // line.
            if (protocol.VerlaengerungMoeglich && protocol.MitVerlaengerung)
            {
                printer.LineFeed();
                printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Verlaengerung), -1);
                printer.PrintText(columns[1].X, columns[1].Width, DateTimeToDetail(protocol, 0x2723));
            }
            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.Ende), -1);
            printer.PrintText(columns[3].X, columns[3].Width, DateTimeToDetail(protocol, 0x2724));
            printer.LineFeed();

            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Pruefzeit), -1);
            printer.PrintText(columns[1].X, columns[1].Width, protocol.GetDetail(protocol.IstAuswertung ? 0x2726 : 0x07e5));
            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.Dauer), -1);
            // The duration is measured from the extension start when the extension row is shown,
            // and from the test start otherwise. This way the printed duration matches the time
            // shown above it.
            DateTime vbeginn = protocol.VerlaengerungMoeglich && protocol.MitVerlaengerung ? protocol.Verlaengerung : protocol.Dichtheitstestbeginn;
            if (protocol.IstAuswertung && protocol.PhaseIstBestimmt(vbeginn, protocol.Dichtheitstestende))
            {
                TimeSpan delta = (DateTime)protocol.Dichtheitstestende - vbeginn;
                printer.PrintText(columns[3].X, columns[3].Width, SecondsToStr((int)Math.Round(delta.TotalSeconds), NORDELIX.Sys.TimeFormat.Default));
            }
            else
            {
                printer.PrintText(columns[3].X, columns[3].Width, PlaceholderValue, -1);
            }

            printer.LineFeed();

            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Temperatur) + " (" + Localization.Text(IDS.Beginn) + ")", -1);
            printer.PrintText(columns[1].X, columns[1].Width, RangeStartToDetail(protocol, 0x2728, false), -1);
            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.Temperatur) + " (" + Localization.Text(IDS.Ende) + ")", -1);
            printer.PrintText(columns[3].X, columns[3].Width, RangeEndToDetail(protocol, 0x2728, false), -1);
            printer.LineFeed();

            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Pruefdruck), -1);
            printer.PrintText(columns[1].X, columns[1].Width, FloatToDetail(protocol, protocol.IstAuswertung ? 0x2725 : 0x07e3));
            printer.LineFeed();

            // Only the labels depend on the min/max mode. Both modes read the same range detail
            // key, 0x272c, for their values.
            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Druck) + " (" + Localization.Text(protocol.ModusMinMaxDruck ? IDS.Minimalwert : IDS.Anfangswert) + ")", -1);
            printer.PrintText(columns[1].X, columns[1].Width, RangeStartToDetail(protocol, 0x272c, false), -1);
            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.Druck) + " (" + Localization.Text(protocol.ModusMinMaxDruck ? IDS.Maximalwert : IDS.Endwert) + ")", -1);
            printer.PrintText(columns[3].X, columns[3].Width, RangeEndToDetail(protocol, 0x272c, false), -1);
            printer.LineFeed();

            float width = columns[2].X + columns[2].Width - columns[0].X;
            printer.PrintText(columns[0].X, width, Localization.Text(IDS.G469_Aenderungstext1), -1);
            printer.PrintText(columns[3].X, columns[3].Width, FloatToDetail(protocol, 0x2730));
            printer.LineFeed();

            printer.PrintText(columns[0].X, width, Localization.Text(IDS.G469_Aenderungstext3), -1);
            printer.PrintText(columns[3].X, columns[3].Width, FloatToDetail(protocol, protocol.IstAuswertung ? 0x2731 : 0x07e7));

            printer.LineFeed();
        }


        /// <summary>
        /// Main-test block for the precision procedure. It adds air and absolute pressure rows when
        /// the pressure is not absolute, pipe temperature rows with a subscript when earth
        /// temperature is used, outside temperature, and extra change rows.
        /// </summary>
        private void PrintHauptpruefungC3(Printer printer, Protocol protocol)
        {
            printer.InitTextOutput(8, false);
            PrintCategory(printer, Localization.Text(IDS.Hauptpruefung));
            List<PrintColumnInfo> columns = pagecolumns;
            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Beginn), -1);
            printer.PrintText(columns[1].X, columns[1].Width, DateTimeToDetail(protocol, 0x2721));
            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.Ende), -1);
            printer.PrintText(columns[3].X, columns[3].Width, DateTimeToDetail(protocol, 0x2724));
            printer.LineFeed();

            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Pruefzeit), -1);
            printer.PrintText(columns[1].X, columns[1].Width, protocol.GetDetail(protocol.IstAuswertung ? 0x2726 : 0x07e5));
            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.Dauer), -1);
            if (protocol.IstAuswertung && protocol.PhaseIstBestimmt(protocol.Dichtheitstestbeginn, protocol.Dichtheitstestende))
            {
                TimeSpan delta = (DateTime)protocol.Dichtheitstestende - (DateTime)protocol.Dichtheitstestbeginn;
                printer.PrintText(columns[3].X, columns[3].Width, SecondsToStr((int)Math.Round(delta.TotalSeconds), NORDELIX.Sys.TimeFormat.Default));
            }
            else
            {
                printer.PrintText(columns[3].X, columns[3].Width, PlaceholderValue, -1);
            }
            printer.LineFeed();

            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Pruefdruck), -1);
            printer.PrintText(columns[1].X, columns[1].Width, FloatToDetail(protocol, protocol.IstAuswertung ? 0x2725 : 0x07e3));
            printer.LineFeed();

            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Druck) + " (" + Localization.Text(IDS.Beginn) + ")", -1);
            printer.PrintText(columns[1].X, columns[1].Width, RangeStartToDetail(protocol, 0x272c, false), -1);
            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.Druck) + " (" + Localization.Text(IDS.Ende) + ")", -1);
            printer.PrintText(columns[3].X, columns[3].Width, RangeEndToDetail(protocol, 0x272c, false), -1);
            printer.LineFeed();

            // These two rows go with the captions that PrintProtocol adds under the same
            // condition, so the columns were already sized for them.
            if (!protocol.IstAbsolutdruck)
            {
                printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Luftdruck) + " (" + Localization.Text(IDS.Beginn) + ")", -1);
                printer.PrintText(columns[1].X, columns[1].Width, RangeStartToDetail(protocol, 0x272d, false), -1);
                printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.Luftdruck) + " (" + Localization.Text(IDS.Ende) + ")", -1);
                printer.PrintText(columns[3].X, columns[3].Width, RangeEndToDetail(protocol, 0x272d, false), -1);
                printer.LineFeed();

                printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.AbsoluterDruck) + " (" + Localization.Text(IDS.Beginn) + ")", -1);
                printer.PrintText(columns[1].X, columns[1].Width, RangeStartToDetail(protocol, 0x272e, false), -1);
                printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.AbsoluterDruck) + " (" + Localization.Text(IDS.Ende) + ")", -1);
                printer.PrintText(columns[3].X, columns[3].Width, RangeEndToDetail(protocol, 0x272e, false), -1);
                printer.LineFeed();
            }

            float width = columns[2].X + columns[2].Width - columns[0].X;
            printer.PrintText(columns[0].X, width, Localization.Text(IDS.G469_Aenderungstext1), -1);
            printer.PrintText(columns[3].X, columns[3].Width, FloatToDetail(protocol, 0x2730));
            printer.LineFeed();

            if (protocol.MitErdtemperatur)
            {
                // Each pipe temperature caption ends with a letter followed by a subscript "L1".
                // The current vertical position is saved so that the caption, the subscript and
                // the value can all be printed relative to one line.
                float y_backup = printer.YPos;
                string ltext = Localization.Text(IDS.Leitungstemperatur) + " (" + Localization.Text(IDS.Beginn) + ") t";
                float textwidth = printer.TextWidth(ltext);
                printer.PrintText(columns[0].X, columns[0].Width, ltext, -1);
                // The subscript is drawn in 6-point text, placed right after the measured caption
                // and moved down by two tenths of the line height read after the size change. The
                // original size and position are then restored so the value prints on the
                // caption's baseline.
                printer.ChangeTextSize(6);
                printer.YPos = y_backup + 2 * (printer.LineHeight / 10);
                printer.PrintText(columns[0].X + textwidth, "L1");
                printer.ChangeTextSize(8);
                printer.YPos = y_backup;
                printer.PrintText(columns[1].X, columns[1].Width, RangeStartToDetail(protocol, 0x272a, false), -1);

                // The end caption gets the same subscript treatment in column 2, measured from its
                // own text width.
                ltext = Localization.Text(IDS.Leitungstemperatur) + " (" + Localization.Text(IDS.Ende) + ") t";
                textwidth = printer.TextWidth(ltext);
                printer.PrintText(columns[2].X, columns[2].Width, ltext, -1);
                printer.ChangeTextSize(6);
                printer.YPos = y_backup + 2 * (printer.LineHeight / 10);
                printer.PrintText(columns[2].X + textwidth, "L1");
                printer.ChangeTextSize(8);
                printer.YPos = y_backup;
                printer.PrintText(columns[3].X, columns[3].Width, RangeEndToDetail(protocol, 0x272a, false), -1);
                printer.LineFeed();

                y_backup = printer.YPos;
                // The absolute pipe temperature row has no right-hand pair. Only its value, in
                // column 1, follows the caption.
                ltext = Localization.Text(IDS.Leitungstemperatur) + " (" + Localization.Text(IDS.Absolut) + ") T";
                textwidth = printer.TextWidth(ltext);
                printer.PrintText(columns[0].X, columns[0].Width, ltext, -1);
                printer.ChangeTextSize(6);
                printer.YPos = y_backup + 2 * (printer.LineHeight / 10);
                printer.PrintText(columns[0].X + textwidth, "L1");
                printer.ChangeTextSize(8);
                printer.YPos = y_backup;
                printer.PrintText(columns[1].X, columns[1].Width, FloatToDetail(protocol, 0x272b));
                printer.LineFeed();
            }
            // The outside temperature reads range key 0x2728, which PrintHauptpruefung shows under
            // the plain temperature label.
            printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Aussentemperatur) + " (" + Localization.Text(IDS.Beginn) + ")", -1);
            printer.PrintText(columns[1].X, columns[1].Width, RangeStartToDetail(protocol, 0x2728, false), -1);
            printer.PrintText(columns[2].X, columns[2].Width, Localization.Text(IDS.Aussentemperatur) + " (" + Localization.Text(IDS.Ende) + ")", -1);
            printer.PrintText(columns[3].X, columns[3].Width, RangeEndToDetail(protocol, 0x2728, false), -1);
            printer.LineFeed();

            // The difference row prints only without earth temperature. Its value goes in column 3
            // and columns 1 and 2 stay empty.
            if (!protocol.MitErdtemperatur)
            {
                printer.PrintText(columns[0].X, columns[0].Width, Localization.Text(IDS.Differenz), -1);
                printer.PrintText(columns[3].X, columns[3].Width, FloatToDetail(protocol, 0x2729));
                printer.LineFeed();
            }

            // The last three change rows span columns 0 to 2 like the other change texts. The
            // final one selects between two detail keys, depending on whether the protocol is an
            // evaluation.
            printer.PrintText(columns[0].X, width, Localization.Text(IDS.G469_Aenderungstext2), -1);
            printer.PrintText(columns[3].X, columns[3].Width, FloatToDetail(protocol, 0x2732));
            printer.LineFeed();

            printer.PrintText(columns[0].X, width, Localization.Text(IDS.G469_Aenderungstext4), -1);
            printer.PrintText(columns[3].X, columns[3].Width, FloatToDetail(protocol, 0x2733));
            printer.LineFeed();

            printer.PrintText(columns[0].X, width, Localization.Text(IDS.G469_Aenderungstext3), -1);
            printer.PrintText(columns[3].X, columns[3].Width, FloatToDetail(protocol, protocol.IstAuswertung ? 0x2731 : 0x07e7));

            printer.LineFeed();
        }


        /// <summary>
        /// Signature block near the bottom of the area. Precision mode gets three centered
        /// signature lines with role labels; the other modes get a place-and-date line and a
        /// signature line.
        /// </summary>
        private void PrintConfirmation(Printer printer, Protocol protocol)
        {
            printer.InitTextOutput(8, false);
            PrintArea area = printer.RemainingArea;
            // The position is set to three line heights above the bottom, then two line feeds
            // follow, so the signature lines sit about one line height above the bottom edge no
            // matter where the blocks above ended.
            printer.YPos = area.Bottom - (3 * printer.LineHeight);
            printer.LineFeed();
            printer.LineFeed();

            float[] xpositions = new float[4];
            if (protocol.IstPraezisionsverfahren)
            {
                // The width is divided into three equal boxes. Each line covers the middle 80
                // percent of its box. Example: a 540 pt area gives 180 pt boxes, and the first
                // line runs from Left + 18 to Left + 162.
                float box_width = area.Width / 3;
                List<PrintColumnInfo> boxes = new List<PrintColumnInfo>()
                {
                    new PrintColumnInfo() { X = area.Left, Width = box_width },
                    new PrintColumnInfo() { X = area.Left + box_width, Width = box_width },
                    new PrintColumnInfo() { X = area.Left + 2 * box_width, Width = box_width }
                };
                for (int i = 0; i < 3; i++)
                {
                    float x = boxes[i].X + 0.1f * box_width;
                    printer.PrintLine(x, printer.YPos, x + 0.8f * box_width, printer.YPos);
                }
                string text = Localization.Text(IDS.Geraetefuehrer);
                // Each label is centered in its box by moving it right by half the unused width.
                // Example: a 60 pt label in a 180 pt box starts 60 pt after the box edge.
                float x_text = boxes[0].X + 0.5f * (box_width - printer.TextWidth(text));
                printer.PrintText(x_text, text);
                text = Localization.Text(IDS.Sachkundiger);
                x_text = boxes[1].X + 0.5f * (box_width - printer.TextWidth(text));
                printer.PrintText(x_text, text);
                text = Localization.Text(IDS.Auftraggeber);
                x_text = boxes[2].X + 0.5f * (box_width - printer.TextWidth(text));
                printer.PrintText(x_text, text);
            }
            else
            {
                // The index order of the array is not the order of the values: the place-and-date
                // line runs from the left edge to 5 mm short of one third of the width, and the
                // signature line runs from that third to the right edge.
                xpositions[0] = area.Left;
                xpositions[2] = area.Left + area.Width / 3;
                xpositions[1] = xpositions[2] - printer.MM2PT(5);
                xpositions[3] = area.Right;
                printer.PrintLine(xpositions[0], printer.YPos, xpositions[1], printer.YPos);
                printer.PrintLine(xpositions[2], printer.YPos, xpositions[3], printer.YPos);
                // Both labels start at the left end of their lines.
                printer.PrintText(xpositions[0], Localization.Text(IDS.Ort) + ", " + Localization.Text(IDS.Datum));
                printer.PrintText(xpositions[2], Localization.Text(IDS.Unterschrift));
            }
            printer.LineFeed();
        }

        #endregion
    }
}

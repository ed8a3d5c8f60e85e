/*
 * Prints the W400 leak-test protocol in one of three layouts picked from the protocol's Pruefart:
 * KV, BNV or NV. Each layout method first calls PrintCommon, which prints the title, a two-column
 * header of job data and an optional table of sections. PrintCommon also sets the shared linefeed
 * field that every later row uses. The layout methods then print phase rows with labels, check
 * boxes, times and values. Each ends with PrintTestResult and PrintConfirmation, which add the
 * result text and two signature lines.
 */
using System;
using NORDELIX.Sys.Printer;

namespace NORDELIX.DORREVAN.W400
{
	public class PrintAssistant : NORDELIX.DORREVAN.Print.Assistant
	{
		/// <summary>
		/// Line spacing for all rows after the header. PrintCommon sets it from LineHeight after
		/// switching to size 8, so any method that reads it before PrintCommon has run gets zero or
		/// a value left from the previous protocol.
		/// </summary>
		private float linefeed;

		// printing the given protocol
		public override void PrintProtocol(Sys.Printer.Printer printer, NORDELIX.DORREVAN.Print.Options options, NORDELIX.DORREVAN.Base.Protocol protocol)
		{
			// Protocols of any other test type are skipped without output; this guard is what
			// makes the cast below to the W400 Protocol type valid.
			if (protocol.Testtyp != TestType.W400)
				return;
			Protocol p = (Protocol) protocol;
			// A Pruefart other than KV, BNV or NV matches no case, and nothing is printed for it.
			switch (p.Pruefart)
			{
				case Pruefart.KV:
					PrintKV(printer, p, options);
					break;
				case Pruefart.BNV:
					PrintBNV(printer, p, options);
					break;
				case Pruefart.NV:
					PrintNV(printer, p, options);
					break;
			}
		}

		/// <summary>
		/// The title is printed at size 16, and the rest of the page is printed at size 8.
		/// </summary>
		void PrintCommon(Sys.Printer.Printer printer, Protocol protocol, string title)
		{
			PrintArea remainingarea = printer.RemainingArea;
			float left = remainingarea.Left;
			printer.InitTextOutput(16, false);
			printer.PrintText(left, title);
			printer.LineFeed();
			printer.InitTextOutput(8, false);
			// Taken after the size-8 switch, so linefeed matches the body text rather than the
			// title.
			linefeed = printer.LineHeight;
			// Both arrays are sized COLUMNAMTH + 2 = 5, but only indexes 0 to 3 are read: label
			// and value for the left column, then label and value for the right column.
			const int COLUMNAMTH = 3;
			float[] w = new float[COLUMNAMTH + 2];
			float[] pos = new float[COLUMNAMTH + 2];
			PrintCategory(printer, Localization.Text(IDS.Leitungsdaten), linefeed);
			// Each label column is at least a sixth of the usable width and grows to fit the
			// widest label, colon included. With Width 600 and no label wider than 100, w[0] =
			// 100.
			w[0] = remainingarea.Width / 6;
			w[0] = Math.Max(w[0], printer.TextWidth(Localization.Text(IDS.Datum) + ":"));
			w[0] = Math.Max(w[0], printer.TextWidth(Localization.Text(IDS.Pruefobjekt) + ":"));
			w[0] = Math.Max(w[0], printer.TextWidth(Localization.Text(IDS.Auftraggeber) + ":"));
			w[0] = Math.Max(w[0], printer.TextWidth(Localization.Text(IDS.Auftragnehmer) + ":"));
			w[0] = Math.Max(w[0], printer.TextWidth(Localization.Text(IDS.Ort) + ":"));
			w[0] = Math.Max(w[0], printer.TextWidth(Localization.Text(IDS.Abschnitt) + ":"));
			w[0] = Math.Max(w[0], printer.TextWidth(Localization.Text(IDS.Geraet) + ":"));
			w[0] = Math.Max(w[0], printer.TextWidth(Localization.Text(IDS.Sonstiges) + ":"));
			pos[0] = remainingarea.Left;
			// The value column fills the rest of its half, less 4 mm. The 2 mm gap before the
			// value (pos[1]) and the 2 mm offset of the right half (pos[2]) use up that 4 mm. With
			// the numbers above, w[1] = 300 − 4 mm − 100.
			w[1] = remainingarea.Width / 2 - printer.MM2PT(4) - w[0];
			pos[1] = pos[0] + w[0] + printer.MM2PT(2);
			w[2] = remainingarea.Width / 6;
			w[2] = Math.Max(w[2], printer.TextWidth(Localization.Text(IDS.MDP) + ":"));
			w[2] = Math.Max(w[2], printer.TextWidth(Localization.Text(IDS.Laenge) + " [m]:"));
			w[2] = Math.Max(w[2], printer.TextWidth(Localization.Text(IDS.Projektleitung) + ":"));
			w[2] = Math.Max(w[2], printer.TextWidth(Localization.Text(IDS.Geraetefuehrer) + ":"));
			w[2] = Math.Max(w[2], printer.TextWidth(Localization.Text(IDS.Adresse) + ":"));
			w[2] = Math.Max(w[2], printer.TextWidth(Localization.Text(IDS.Haltungsnummer) + ":"));
			// The right column starts 2 mm past the middle of the area, so its label sits clear of
			// the left column's values.
			pos[2] = remainingarea.Left + remainingarea.Width / 2 + printer.MM2PT(2);
			w[3] = remainingarea.Width / 2 - printer.MM2PT(4) - w[2];
			pos[3] = pos[2] + w[2] + printer.MM2PT(2);
			float ypos2;
			// The starting Y is saved so the right column can go back and print beside the left
			// one instead of below it.
			float ypos = printer.YPos;
			printer.PrintText(pos[0], Localization.Text(IDS.Datum) + ":");
			// A protocol that is not yet evaluated shows PlaceholderDate in place of the stored
			// detail, so a blank form can be printed before the test.
			printer.PrintText(pos[1], w[1], protocol.IstAuswertung ? protocol.GetDetail(1001) : PlaceholderDate, linefeed);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], Localization.Text(IDS.Pruefobjekt) + ":");
			printer.PrintText(pos[1], w[1], protocol.GetDetail(1005), linefeed);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], Localization.Text(IDS.Auftraggeber) + ":");
			printer.PrintText(pos[1], w[1], protocol.GetDetail(1002), linefeed);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], Localization.Text(IDS.Auftragnehmer) + ":");
			printer.PrintText(pos[1], w[1], protocol.GetDetail(1004), linefeed);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], Localization.Text(IDS.Ort) + ":");
			printer.PrintText(pos[1], w[1], protocol.GetDetail(1009), linefeed);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], Localization.Text(IDS.Abschnitt) + ":");
			printer.PrintText(pos[1], w[1], protocol.GetDetail(1010), linefeed);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], Localization.Text(IDS.Geraet) + ":");
			printer.PrintText(pos[1], w[1], protocol.GetDetail(1012), linefeed);
			printer.LineFeed(linefeed);
			// The left column's end position is kept so that the later Sonstiges row can be placed
			// below both columns.
			ypos2 = printer.YPos;
			// Rewinding to the saved start puts the right column's first row on the same line as
			// Datum.
			printer.YPos = ypos;
			printer.PrintText(pos[2], Localization.Text(IDS.MDP) + ":");
			printer.PrintText(pos[3], w[3], protocol.GetDetail(2005), linefeed);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[2], Localization.Text(IDS.Laenge) + " [m]:");
			printer.PrintText(pos[3], w[3], protocol.GetDetail(3011), linefeed);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[2], Localization.Text(IDS.Projektleitung) + ":");
			printer.PrintText(pos[3], w[3], protocol.GetDetail(1003), linefeed);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[2], Localization.Text(IDS.Geraetefuehrer) + ":");
			printer.PrintText(pos[3], w[3], protocol.GetDetail(1006), linefeed);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[2], Localization.Text(IDS.Adresse) + ":");
			printer.PrintText(pos[3], w[3], protocol.GetDetail(1007), linefeed);
			printer.LineFeed(linefeed);
			// This row has no label and prints a further detail directly below the Adresse value,
			// in the value column.
			printer.PrintText(pos[3], w[3], protocol.GetDetail(1008), linefeed);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[2], Localization.Text(IDS.Haltungsnummer) + ":");
			printer.PrintText(pos[3], w[3], protocol.GetDetail(1011), linefeed);
			printer.LineFeed(linefeed);
			ypos = printer.YPos;
			// The larger of the two end positions is used, so the next row starts after whichever
			// column ended further down.
			printer.YPos = Math.Max(ypos2, ypos);
			printer.PrintText(pos[0], Localization.Text(IDS.Sonstiges) + ":");
			// The Sonstiges value spans both halves, from pos[1] to the right edge, because its
			// width is the whole area minus the left label column.
			printer.PrintText(pos[1], remainingarea.Width - w[0], protocol.GetDetail(1013), linefeed);
			printer.LineFeed(linefeed);
			// section information
			if (protocol.AnzahlBenutzterAbschnitte > 0)
			{
				// The section table is printed only when at least one section is counted as used.
				// Otherwise only the closing linefeed follows.
				printer.LineFeed(linefeed);
				// The text mode is switched for the table and restored to the body setting once
				// the rows are done.
				printer.InitTextOutput(8, true);
				// All five table columns get the same width, a fifth of the area. The first column
				// has an empty title and holds the row names.
				w[0] = remainingarea.Width / 5;
				System.Collections.Generic.List<PrintColumnInfo> cellwidth = new System.Collections.Generic.List<PrintColumnInfo>
					{
						new PrintColumnInfo { Title = "", Width = w[0] },
						new PrintColumnInfo { Title = Localization.Text(IDS.Laenge) + " [m]", Width = w[0] },
						new PrintColumnInfo { Title = Localization.Text(IDS.Material), Width = w[0] },
						new PrintColumnInfo { Title = Localization.Text(IDS.Durchmesser) + " [mm]", Width = w[0] },
						new PrintColumnInfo { Title = Localization.Text(IDS.Wanddicke) + " [mm]", Width = w[0] }
					};
				// w[0] is reused here as a running x cursor. It starts at the left edge and moves
				// by each column's width to place every title.
				w[0] = remainingarea.Left;
				for (int i = 0; i < cellwidth.Count; i++)
				{
					printer.PrintText(w[0], cellwidth[i].Title);
					w[0] += cellwidth[i].Width;
				}
				printer.PrintGrid(remainingarea.Left, cellwidth);
				printer.LineFeed();
				// The loop walks every section slot up to AnzahlMaximalerAbschnitte, not just the
				// used count, and prints only those marked Beruecksichtigen. Row numbers come from
				// the slot index, so gaps can appear: if only slots 0 and 2 are marked, the rows
				// read Abschnitt 1 and Abschnitt 3.
				for (int i = 0; i < protocol.AnzahlMaximalerAbschnitte; i++)
				{
					Section section = (Section) protocol.Abschnitte[i];
					if (section.Beruecksichtigen)
					{
						w[0] = remainingarea.Left;
						printer.PrintText(w[0], Localization.Text(IDS.Abschnitt) + " " + (i + 1));
						w[0] += cellwidth[0].Width;
						// Length and wall thickness are rounded to two decimals before formatting.
						// The outer diameter is formatted with zero decimals.
						printer.PrintText(w[0], NORDELIX.Sys.Text.PositiveFloatToStr(Math.Round(section.Laenge, 2), -1, false));
						w[0] += cellwidth[1].Width;
						printer.PrintText(w[0], section.Materialname);
						w[0] += cellwidth[2].Width;
						printer.PrintText(w[0], NORDELIX.Sys.Text.PositiveFloatToStr(section.Aussendurchmesser, 0, false));
						w[0] += cellwidth[3].Width;
						printer.PrintText(w[0], NORDELIX.Sys.Text.PositiveFloatToStr(Math.Round(section.Wanddicke, 2), -1, false));
						// The grid is drawn at the current row before the line feed, so each
						// printed section gets its own ruled row under the header row.
						printer.PrintGrid(remainingarea.Left, cellwidth);
						printer.LineFeed();
					}
				}
				printer.InitTextOutput(8, false);
			}
			printer.LineFeed(linefeed);
		}
		/// <summary>
		/// x is the column where the result text starts. All three callers pass their pos[2], so
		/// the text lines up with the value column above.
		/// </summary>
		void PrintTestResult(Sys.Printer.Printer printer, NORDELIX.DORREVAN.Base.Protocol protocol, NORDELIX.DORREVAN.Print.Options options, float x)
		{
			printer.InitTextOutput(8, false);
			// With ShowResult set, the heading is followed by the result text, which runs from x
			// to the right edge. Without it only the heading is printed and the space stays empty.
			if (options.ShowResult)
			{
				PrintCategory(printer, Localization.Text(IDS.Ergebnis), -1);
				printer.PrintText(x, printer.RemainingArea.Right - x, protocol.Ergebnistext(false));
				printer.LineFeed();
			}
			else
			{
				PrintCategory(printer, Localization.Text(IDS.Ergebnis), linefeed);
			}
			printer.LineFeed();
		}
		/// <summary>
		/// Two signature rows follow, each with a line for place and date on the left and a line
		/// for a signer on the right. The protocol argument is not read.
		/// </summary>
		void PrintConfirmation(Sys.Printer.Printer printer, Protocol protocol)
		{
			PrintCategory(printer, Localization.Text(IDS.Bestaetigung), linefeed);
			PrintArea remainingarea = printer.RemainingArea;
			float[] pos = new float[4];
			pos[0] = remainingarea.Left;
			// The right line starts at a third of the width. The left line stops 5 mm before that,
			// which leaves a gap between the two lines.
			pos[2] = remainingarea.Left + remainingarea.Width / 3;
			pos[1] = pos[2] - printer.MM2PT(5);
			pos[3] = remainingarea.Right;

			// Two line feeds leave room to sign above the first pair of lines.
			printer.LineFeed(linefeed);
			printer.LineFeed(linefeed);
			// Both lines are drawn at the current Y, and the captions are printed at that same Y,
			// so each caption sits on its line.
			printer.PrintLine(pos[0], printer.YPos, pos[1], printer.YPos);
			printer.PrintLine(pos[2], printer.YPos, pos[3], printer.YPos);
			printer.PrintText(pos[0], Localization.Text(IDS.Ort) + ", " + Localization.Text(IDS.Datum));
			printer.PrintText(pos[2], Localization.Text(IDS.Durchfuehrender));
			printer.LineFeed(linefeed);
			printer.LineFeed(linefeed);
			// Three line feeds separate the second signature pair from the first.
			printer.LineFeed(linefeed);
			printer.PrintLine(pos[0], printer.YPos, pos[1], printer.YPos);
			printer.PrintLine(pos[2], printer.YPos, pos[3], printer.YPos);
			printer.PrintText(pos[0], Localization.Text(IDS.Ort) + ", " + Localization.Text(IDS.Datum));
			printer.PrintText(pos[2], Localization.Text(IDS.Sachkundiger));
		}
		/// <summary>
		/// Each phase row below takes its times from detail ids, and one phase's end id is the next
		/// phase's begin id (10011, 10019, 10022, 10033). Adjacent phases therefore always print
		/// the same boundary time.
		/// </summary>
		void PrintKV(Sys.Printer.Printer printer, Protocol protocol, NORDELIX.DORREVAN.Print.Options options)
		{
			string title = Localization.Text(IDS.Dichtheitspruefung) + " (" + Localization.Text(IDS.Kontraktionsverfahren) + ")";
			PrintCommon(printer, protocol, title);
			// The area is read again after PrintCommon, so the layout here uses whatever
			// RemainingArea reports after the header.
			PrintArea remainingarea = printer.RemainingArea;
			float[] pos = new float[4];
			string ss;
			float width;
			pos[0] = remainingarea.Left;
			// pos[1] is the middle, where the = signs and check boxes go. pos[2] starts one text
			// height plus 1 mm further on, past a check box. pos[3] splits the rest of the line so
			// Ende sits halfway between pos[2] and the right edge.
			pos[1] = remainingarea.Left + remainingarea.Width / 2;
			pos[2] = pos[1] + printer.TextHeight + printer.MM2PT(1);
			pos[3] = pos[2] + (remainingarea.Right - pos[2]) / 2;
			// Labels are limited to half the width minus 1 mm, so long texts stop before the check
			// box column.
			width = remainingarea.Width / 2 - printer.MM2PT(1);
			PrintCategory(printer, Localization.Text(IDS.EntspannungsUndDruckhaltephase), linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.LeitungGespuelt));
			// Each box is ticked only when the protocol is evaluated and the flag is set. An
			// unevaluated protocol prints every box empty, as a blank form.
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.LeitungGespuelt, false);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.LeitungGemolcht));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.LeitungGemolcht, false);
			printer.PrintText(pos[2], Localization.Text(IDS.NichtErforderlich));
			// This check box is placed after the NichtErforderlich text, 1 mm past its measured
			// width, not in the pos[1] column.
			printer.PrintCheckbox(pos[2] + printer.TextWidth(Localization.Text(IDS.NichtErforderlich)) + printer.MM2PT(1), protocol.IstAuswertung && protocol.MolchenNichtErforderlich, false);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.Sonnenmassnahme));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.MassnahmenGegenSonne, false);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.Entspannungsphase1h));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.EntspannungUeber1h, false);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.ZuegigesAufbringen));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.ZuegigerDruckaufbau, false);
			printer.PrintText(pos[2], Localization.Text(IDS.Beginn) + ": " + TimeToDetail(protocol, 10008));
			printer.PrintText(pos[3], Localization.Text(IDS.Ende) + ": " + TimeToDetail(protocol, 10011));
			printer.LineFeed(linefeed);
			var value = protocol.Haltedauer;
			// Haltedauer is divided by 60 and labelled in minutes, so it is handled as seconds.
			// For example, 1800 gives " (30 min)". Zero or a negative value leaves the label with
			// no suffix.
			ss = value > 0 ? " (" + NORDELIX.Sys.Text.FloatToStr(value / 60.0, 0, "") + " min)" : "";
			printer.PrintText(pos[0], width, Localization.Text(IDS.DruckGehalten) + ss);
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.HaltedauerEingehalten, false);
			printer.PrintText(pos[2], Localization.Text(IDS.Beginn) + ": " + TimeToDetail(protocol, 10011));
			printer.PrintText(pos[3], Localization.Text(IDS.Ende) + ": " + TimeToDetail(protocol, 10019));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.PumpenanschlussEntfernt));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.Pumpkriterium1, false);
			printer.LineFeed(linefeed);
			printer.LineFeed(linefeed);
			PrintCategory(printer, Localization.Text(IDS.Ruhephase) + "/" + Localization.Text(IDS.Druckabsenkung), linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.Ruhephase));
			printer.PrintText(pos[2], Localization.Text(IDS.Beginn) + ": " + TimeToDetail(protocol, 10019));
			printer.PrintText(pos[3], Localization.Text(IDS.Ende) + ": " + TimeToDetail(protocol, 10022));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.GemesseneDruckaenderung));
			printer.PrintText(pos[1], "=");
			printer.PrintText(pos[2], FloatToDetail(protocol, 10020));
			printer.LineFeed(linefeed);
			// The STP value is taken from a protocol detail and put inside the label text. The
			// permissible change itself comes from RangeToDetail.
			ss = Localization.Text(IDS.ZulaessigeDruckaenderung) + " (10..20% STP; STP = " + FloatToDetail(protocol, 2004) + ")";
			printer.PrintText(pos[0], width, ss);
			printer.PrintText(pos[1], "=");
			printer.PrintText(pos[2], RangeToDetail(protocol, 10021, false));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.Druckabsenkung));
			printer.PrintText(pos[2], Localization.Text(IDS.Beginn) + ": " + TimeToDetail(protocol, 10022));
			printer.PrintText(pos[3], Localization.Text(IDS.Ende) + ": " + TimeToDetail(protocol, 10033));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.GemessenerDruckabfall));
			printer.PrintText(pos[1], "=");
			printer.PrintText(pos[2], FloatToDetail(protocol, 10024));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.Druckabsenkung) + " (" + Localization.Text(IDS.lautTabelle, false, "") + ")");
			printer.PrintText(pos[1], "=");
			printer.PrintText(pos[2], FloatToDetail(protocol, 2006));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.GemesseneAblassmenge));
			printer.PrintText(pos[1], "=");
			printer.PrintText(pos[2], FloatToDetail(protocol, 10027));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.ZulaessigeAblassmenge) + " = Vk*l");
			printer.PrintText(pos[1], "=");
			printer.PrintText(pos[2], FloatToDetail(protocol, 10028));
			printer.LineFeed(linefeed);
			printer.LineFeed(linefeed);
			// This last block ends with a blank line, so the result heading printed next is
			// separated from the Hoechstpunkt row.
			PrintCategory(printer, Localization.Text(IDS.DichtheitspruefungNachKontraktion), linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.Dichtheitspruefung));
			printer.PrintText(pos[2], Localization.Text(IDS.Beginn) + ": " + TimeToDetail(protocol, 10033));
			printer.PrintText(pos[3], Localization.Text(IDS.Ende) + ": " + TimeToDetail(protocol, 10034));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.Druck));
			printer.PrintText(pos[2], Localization.Text(IDS.Beginn) + ": " + FloatToDetail(protocol, 10036));
			printer.PrintText(pos[3], Localization.Text(IDS.Ende) + ": " + FloatToDetail(protocol, 10037));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.W400_KV_Verlaufkriterium));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.KvVerlaufkriterium, false);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], Localization.Text(IDS.oder) + ": " + Localization.Text(IDS.W400_KV_Sinkkriterium1));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.W400_KV_Sinkkriterium2));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.KvSinkkriterium, false);
			printer.PrintText(pos[2], Localization.Text(IDS.Hoechstpunkt));
			printer.PrintText(pos[3], FloatToDetail(protocol, 10042));
			printer.LineFeed(linefeed);
			printer.LineFeed(linefeed);
			// Passing pos[2] aligns the result text with the value column of this layout.
			PrintTestResult(printer, protocol, options, pos[2]);
			PrintConfirmation(printer, protocol);
		}
		void PrintBNV(Sys.Printer.Printer printer, Protocol protocol, NORDELIX.DORREVAN.Print.Options options)
		{
			// Pruefvorschrift 404 selects the fixed "BNV BWB" title. Any other value uses the
			// localized BeschlNormalverfahren text.
			string title = (protocol.Pruefvorschrift == 404) ?
				Localization.Text(IDS.Dichtheitspruefung) + " (BNV BWB)" :
				Localization.Text(IDS.Dichtheitspruefung) + " (" + Localization.Text(IDS.BeschlNormalverfahren) + ")";
			PrintCommon(printer, protocol, title);
			PrintArea remainingarea = printer.RemainingArea;
			// Five slots are allocated, but only pos[0] to pos[3] are set. They follow the same
			// middle, check-box and half-split layout as PrintKV.
			float[] pos = new float[5];
			string ss;
			float width;
			width = remainingarea.Width / 2 - printer.MM2PT(1);
			pos[0] = remainingarea.Left;
			pos[1] = remainingarea.Left + remainingarea.Width / 2;
			pos[2] = pos[1] + printer.TextHeight + printer.MM2PT(1);
			pos[3] = pos[2] + (remainingarea.Right - pos[2]) / 2;
			PrintCategory(printer, Localization.Text(IDS.Saettigungsphase), linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.Druckaufbau));
			printer.PrintText(pos[2], Localization.Text(IDS.Beginn) + ": " + TimeToDetail(protocol, 10008));
			printer.PrintText(pos[3], Localization.Text(IDS.Ende) + ": " + TimeToDetail(protocol, 10011));
			printer.LineFeed(linefeed);
			// Only for Pruefvorschrift 404 are three more rows added under Druckaufbau: two water
			// quantities and the air fraction.
			if (protocol.Pruefvorschrift == 404)  // BNV BWB
			{
				printer.PrintText(pos[0], width, Localization.Text(IDS.Wassermenge) + " (1..2 bar)");
				printer.PrintText(pos[1], "=");
				printer.PrintText(pos[2], FloatToDetail(protocol, 10015));
				printer.LineFeed(linefeed);
				printer.PrintText(pos[0], width, Localization.Text(IDS.Wassermenge) + " (2..3 bar)");
				printer.PrintText(pos[1], "=");
				printer.PrintText(pos[2], FloatToDetail(protocol, 10016));
				printer.LineFeed(linefeed);
				printer.PrintText(pos[0], width, Localization.Text(IDS.Luftanteil));
				printer.PrintText(pos[1], "=");
				printer.PrintText(pos[2], FloatToDetail(protocol, 10017));
				printer.LineFeed(linefeed);
			}
			// Same seconds-to-minutes suffix as in PrintKV: 900 gives " (15 min)", and zero gives
			// no suffix.
			var value = protocol.Haltedauer;
			ss = (value > 0) ? " (" + NORDELIX.Sys.Text.FloatToStr(value / 60.0, 0, "") + " min)" : "";
			printer.PrintText(pos[0], width, Localization.Text(IDS.DruckGehalten) + ss);
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.HaltedauerEingehalten, false);
			printer.PrintText(pos[2], Localization.Text(IDS.Beginn) + ": " + TimeToDetail(protocol, 10011));
			// The hold row runs from time 10011 to 10022, and Druckabfallpruefung below begins at
			// 10022, so the two rows share that boundary.
			printer.PrintText(pos[3], Localization.Text(IDS.Ende) + ": " + TimeToDetail(protocol, 10022));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.Pumpkriterium1));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.Pumpkriterium1, false);
			printer.LineFeed(linefeed);
			printer.LineFeed(linefeed);
			PrintCategory(printer, Localization.Text(IDS.Druckabfallpruefung), linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.Beginn));
			printer.PrintText(pos[2], TimeToDetail(protocol, 10022));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.GemesseneAblassmenge));
			printer.PrintText(pos[1], "=");
			printer.PrintText(pos[2], FloatToDetail(protocol, 10027));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.ZulaessigeAblassmenge) + " (DN•L/100)");
			printer.PrintText(pos[1], "=");
			printer.PrintText(pos[2], FloatToDetail(protocol, 10028));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.GemessenerDruckabfall));
			printer.PrintText(pos[1], "=");
			printer.PrintText(pos[2], FloatToDetail(protocol, 10024));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.Mindestdruckabfall));
			printer.PrintText(pos[1], "=");
			printer.PrintText(pos[2], FloatToDetail(protocol, 10025));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, protocol.Druckabfallvergleichstext(true));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.Druckabfalltestergebnis, false);
			printer.LineFeed(linefeed);
			printer.LineFeed(linefeed);
			PrintCategory(printer, Localization.Text(IDS.Hauptpruefung), linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.W400_B_NV_Pumpkriterium));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.NvPumpkriterium, false);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.Dichtheitspruefung));
			printer.PrintText(pos[2], Localization.Text(IDS.Beginn) + ": " + TimeToDetail(protocol, 10033));
			printer.PrintText(pos[3], Localization.Text(IDS.Ende) + ": " + TimeToDetail(protocol, 10034));
			printer.LineFeed(linefeed);
			value = protocol.Hauptpruefungsdauervorgabe();
			Localization.TimeAsString(value, TimeUnit.Second, false);
			// Durations of an hour or more are shown in hours with one decimal, shorter positive
			// ones in whole minutes, and zero or less with no suffix. For example, 5400 gives 1.5
			// h, 1800 gives 30 min and 0 gives nothing. The same suffix is added to both the
			// measured and the permissible change rows.
			ss = (value >= 3600) ?
				" (" + NORDELIX.Sys.Text.FloatToStr(value / 3600.0, 1, "") + " h)" : (value > 0) ? " (" + NORDELIX.Sys.Text.FloatToStr(value / 60.0, 0, "") + " min)" : "";
			// These two rows have no width limit, unlike most rows, so the label plus its duration
			// suffix is not cut at the middle.
			printer.PrintText(pos[0], Localization.Text(IDS.GemesseneDruckaenderung) + ss);
			printer.PrintText(pos[1], "=");
			printer.PrintText(pos[2], FloatToDetail(protocol, 10038));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], Localization.Text(IDS.ZulaessigeDruckaenderung) + ss);
			printer.PrintText(pos[1], "=");
			printer.PrintText(pos[2], FloatToDetail(protocol, 10039));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, protocol.Hauptpruefungsvergleichstext(true));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.Hauptpruefungsergebnis, false);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.W400_B_NV_Sinkkriterium));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.NvSinkkriterium, false);
			printer.LineFeed(linefeed);
			printer.LineFeed(linefeed);
			PrintTestResult(printer, protocol, options, pos[2]);
			PrintConfirmation(printer, protocol);
		}
		void PrintNV(Sys.Printer.Printer printer, Protocol protocol, NORDELIX.DORREVAN.Print.Options options)
		{
			// The title is built in pieces, and Pruefvorschrift 406 adds einflussminimiert before
			// the closing bracket.
			string title = Localization.Text(IDS.Dichtheitspruefung) + " (" + Localization.Text(IDS.Normalverfahren);
			if (protocol.Pruefvorschrift == 406)
				title += ", " + Localization.Text(IDS.einflussminimiert);
			title += ")";
			PrintCommon(printer, protocol, title);

			PrintArea remainingarea = printer.RemainingArea;
			float[] pos = new float[5];
			float width, width2;
			string ss, ss2;

			width = remainingarea.Width / 2 - printer.MM2PT(1);
			pos[0] = remainingarea.Left;
			pos[1] = remainingarea.Left + remainingarea.Width / 2;
			pos[2] = pos[1] + printer.TextHeight + printer.MM2PT(1);
			pos[3] = pos[2] + (remainingarea.Right - pos[2]) / 2;
			// This separator goes between start and end in every date-time range below. NV shows
			// full date and time where KV and BNV show only times.
			ss2 = "  -  ";
			// The first rows are printed without a category heading, directly under the header
			// section.
			printer.PrintText(pos[0], width, Localization.Text(IDS.LeitungGespuelt));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.LeitungGespuelt, false);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.LeitungGemolcht));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.LeitungGemolcht, false);
			printer.PrintText(pos[2], Localization.Text(IDS.NichtErforderlich));
			// width2 holds an x position here, just past the NichtErforderlich text, for the check
			// box. It is reused for another x position below.
			width2 = pos[2] + printer.TextWidth(Localization.Text(IDS.NichtErforderlich)) + printer.MM2PT(1);
			printer.PrintCheckbox(width2, protocol.IstAuswertung && protocol.MolchenNichtErforderlich, false);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.Sonnenmassnahme));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.MassnahmenGegenSonne, false);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.Druckaufbau));
			printer.PrintText(pos[2], DateTimeToDetail(protocol, 10008) + ss2 + DateTimeToDetail(protocol, 10011));
			printer.LineFeed(linefeed);
			printer.LineFeed(linefeed);
			// Passing -1 here, where the other headings pass linefeed, is followed by printing the
			// duration note at the returned x, which places that note on the heading's line.
			width2 = PrintCategory(printer, Localization.Text(IDS.Vorpruefung) + "/" + Localization.Text(IDS.Druckhaltung), -1);
			int value = protocol.Vorpruefungsdauer;
			// The duration note and its check box appear only for a pre-test duration of an hour
			// or more. It is shown in whole hours, so 7200 gives "2 h" in the localized template.
			// A shorter duration leaves only the time range on this line.
			if (value >= 3600)
			{
				ss = "(" + NORDELIX.Sys.Text.FormatDelphiString(Localization.Text(IDS.zeitlich_ueber, false, ""), new string[] { NORDELIX.Sys.Text.FloatToStr(value / 3600.0, 0, "") + " h" }) + ")";
				printer.PrintText(width2, ss);
				printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.VorpruefungsdauerEingehalten, false);
			}
			// The end of this range, and of the second hold below, is detail 10031 when
			// ZeigeDruckabsenkung is set and 10033 otherwise.
			printer.PrintText(pos[2], DateTimeToDetail(protocol, 10011) + ss2 + DateTimeToDetail(protocol, protocol.ZeigeDruckabsenkung ? 10031 : 10033));
			printer.LineFeed(linefeed);
			value = protocol.Haltedauer;
			// Unlike KV and BNV, the hold suffix appears only from one hour up, in whole hours
			// with a ≥ sign. For example, 3600 gives " (≥1 h)", and shorter durations show no
			// suffix.
			if (value >= 3600) ss = " (≥" + NORDELIX.Sys.Text.FloatToStr(value / 3600.0, 0, "") + " h)"; else ss = "";
			printer.PrintText(pos[0], width, "1. " + Localization.Text(IDS.DruckHalten) + ss);
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.HaltedauerEingehalten, false);
			printer.PrintText(pos[2], DateTimeToDetail(protocol, 10011) + ss2 + DateTimeToDetail(protocol, 10022));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], Localization.Text(IDS.Druckabfallpruefung));
			printer.PrintText(pos[2], DateTimeToDetail(protocol, 10022) + ss2 + DateTimeToDetail(protocol, 10023));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.GemessenerDruckabfall) + " dp");
			printer.PrintText(pos[1], "=");
			printer.PrintText(pos[2], FloatToDetail(protocol, 10024));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.GemesseneAblassmenge));
			printer.PrintText(pos[1], "=");
			printer.PrintText(pos[2], FloatToDetail(protocol, 10027));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.ZulaessigeAblassmenge));
			printer.PrintText(pos[1], "=");
			printer.PrintText(pos[2], FloatToDetail(protocol, 10028));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, protocol.Druckabfallvergleichstext(true));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.Druckabfalltestergebnis, false);
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, "2. " + Localization.Text(IDS.DruckHalten));
			printer.PrintText(pos[2], DateTimeToDetail(protocol, 10030) + ss2 + DateTimeToDetail(protocol, protocol.ZeigeDruckabsenkung ? 10031 : 10033));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.Pumpkriterium1));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.Pumpkriterium1, false);
			printer.LineFeed(linefeed);
			printer.LineFeed(linefeed);
			PrintCategory(printer, Localization.Text(IDS.Dichtheitspruefung), linefeed);
			// The feed goes back up one line so that the time range printed next shares the line
			// of the Dichtheitspruefung heading.
			printer.LineFeed(-linefeed);
			printer.PrintText(pos[2], DateTimeToDetail(protocol, 10033) + ss2 + DateTimeToDetail(protocol, 10034));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, Localization.Text(IDS.W400_B_NV_Pumpkriterium));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.NvPumpkriterium, false);
			printer.LineFeed(linefeed);
			value = protocol.Hauptpruefungsdauervorgabe();
			Localization.TimeAsString(value, TimeUnit.Second, false);
			// Here the main-test duration is shown only when it is at least one hour, in whole
			// hours. Shorter durations get no suffix, where BNV would show minutes.
			ss = (value >= 3600) ? " (" + NORDELIX.Sys.Text.FloatToStr(value / 3600.0, 0, "") + " h)" : "";
			printer.PrintText(pos[0], Localization.Text(IDS.GemesseneDruckaenderung) + ss);
			printer.PrintText(pos[1], "=");
			printer.PrintText(pos[2], FloatToDetail(protocol, 10038));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], Localization.Text(IDS.ZulaessigeDruckaenderung) + ss);
			printer.PrintText(pos[1], "=");
			printer.PrintText(pos[2], FloatToDetail(protocol, 10039));
			printer.LineFeed(linefeed);
			printer.PrintText(pos[0], width, protocol.Hauptpruefungsvergleichstext(true));
			printer.PrintCheckbox(pos[1], protocol.IstAuswertung && protocol.Hauptpruefungsergebnis, false);
			printer.LineFeed(linefeed);
			printer.LineFeed(linefeed);
			// As in the other layouts, the result text is aligned to pos[2] and followed by the
			// signature block.
			PrintTestResult(printer, protocol, options, pos[2]);
			PrintConfirmation(printer, protocol);
		}
	}
}

/*
 * Holds the state of one evaluation of a logger's measured data and renders parts of it to a PDF
 * document. EvalSession ties a logger and its channel assistant to a chapter. BuildMeasVals copies
 * the records inside the chapter's time range into MeasRecords while feeding the channels' info
 * value calculation. PrepareTestProtocol then passes those records on when the session is marked
 * evaluable. PdfHeader carries the device name, texts and optional logo for the page head. PdfFile
 * writes pages through SkiaSharp: Prepare or Open creates the document, BeginPage supplies the
 * canvas and page areas, text and line calls draw at the shared ypos, and EndPage and Close finish
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

using NORDELIX.DL;
using NORDELIX.DL.Evaluation;
using NORDELIX.DL.Evaluation.Channels;
using NORDELIX.DL.Specialization;
using NORDELIX.DL.Storage;

using NORDELIX.Sys;
using NORDELIX.Sys.Printer;

namespace NORDELIX.Soft.App
{
    public class EvalSession
    {
        public DL.Logger Logger;
        public Assistant Assistant;

        public Chapter Chapter;
        public MeasRecords MeasRecords;

        public PdfHeader PdfHeader;
        public bool TestEvaluable;
        public Specialization Specialization;

        public int Orientation= -1;
        public double Width= -1;
        public double Height= -1;
        public DateTime ZoomEnded= DateTime.MinValue;

        public DORREVAN.Protocol Protocol;

        public EvalSession(DL.Logger logger,Assistant assistant)
        {
            Logger= logger;
            Assistant= assistant;
            // The header starts from the logger's device: its name and short text as given, and
            // its long text split by DL.Core.SplitLongText into the list that PaintHeader prints
            // one entry per line. Logo stays null, so no logo is drawn until one is set.
            PdfHeader = new PdfHeader { Name = Logger.Device.DevName, ShortText = Logger.Device.ShortText, LongText = DL.Core.SplitLongText(Logger.Device.LongText) };
            TestEvaluable = false;
            Specialization = null;
        }

        /// <summary>
        /// Returns the first channel drawn on the given axis in standard mode. If there is none,
        /// the first channel visible to the user is switched on and put on the left axis, whatever
        /// axis was asked for, and returned, so this call can change channel state. Returns null
        /// when no channel is visible.
        /// </summary>
        public DL.Evaluation.Channels.Channel SelectedChannel(DisplayYAxis axis)
        {
            for (int i = 0; i < Assistant.Channels.Count; i++)
            {
                if (Assistant.Channels[i].DrawAt(axis, Mode.Standard)) return Assistant.Channels[i];
            }
            for (int i = 0; i < Assistant.Channels.Count; i++)
            {
                if (Assistant.Channels[i].IsVisibleForUser(Mode.Standard))
                {
                    Assistant.Channels[i].SetShowAndDrawState(DisplayYAxis.Left,true,true);
                    return Assistant.Channels[i];
                }
            }
            return null;
        }

        /// <summary>
        /// MeasRecords is rebuilt on every call, so earlier records are dropped. Without a chapter
        /// or measured data it stays empty and the info value calculation is prepared for zero
        /// records.
        /// </summary>
        public void BuildMeasVals()
        {
            MeasRecords = new MeasRecords(128);
            Assistant.Channels.PrepareInfoValueCalculation(0);
            if (Chapter != null && Logger.Storages.Data!= null && Logger.Storages.Data.MeasData != null)
            {
                var measData = Logger.Storages.Data.MeasData;
                var selectionOptions = new MeasDataSelectionOptions(Assistant.Channels.Count);
                // Only records inside the chapter's time range are selected.
                selectionOptions.TimeRange = Chapter.TimeRange;

                bool alternated = false;
                // The selection must be prepared before its count is read and before
                // GetFirstSelected, and FinishSelection closes it after the last record.
                measData.PrepareSelection(selectionOptions);
                Assistant.Channels.PrepareInfoValueCalculation(measData.SelectionCount);
                MeasRecords.SetCapicity((int)measData.SelectionCount);
                var rec = measData.GetFirstSelected();
                while (rec != null)
                {
                    // Each record gets the flag and then the flag flips, so consecutive records
                    // alternate: the first three get false, true, false.
                    rec.Alternated = alternated;
                    alternated = !alternated;
                    MeasRecords.Add(rec);
                    // Each record is both stored and fed to the channels' info value calculation,
                    // which was sized above by the selection count.
                    Assistant.Channels.AddToInfoValueCalculation(rec);
                    rec = measData.GetNextSelected();
                }
                measData.FinishSelection();
            }
        }

        public void PrepareTestProtocol()
        {
            // Only an evaluable session gets a protocol, built from the current chapter and the
            // records that BuildMeasVals collected; otherwise Protocol is set to null.
            Protocol = TestEvaluable ? Assistant.PrepareTestProtocol(Logger, Chapter, MeasRecords) : null;
        }
    }

    public class PdfHeader
    {
        public string Name;
        public string ShortText;
        public List<string> LongText;
        public SKBitmap Logo;
        public double LogoWidth;  // in mm
        public double LogoHeight;  // in mm
        /// <summary>
        /// Zero makes PaintHeader keep the bitmap's aspect ratio within LogoWidth by LogoHeight;
        /// any other value stretches the logo to fill both.
        /// </summary>
        public int LogoRatio;
    }

    public class PdfFile : Printer
    {
        public string Path;
        public SKDocument PDF;

        /// <summary>
        /// Page sizes in points, one for each orientation; BeginPage copies the chosen one into
        /// dinA4.
        /// </summary>
        SKRect dinA4landscape;
        SKRect dinA4portrait;
        SKRect dinA4;

        SKCanvas canvas;
        /// <summary>
        /// Each margin rect uses Left, Top, Right and Bottom as the margin width on that side, not
        /// as coordinates; all are 10 mm.
        /// </summary>
        private SKRect pagemarginlandscape;
        private SKRect pagemarginportrait;
        private SKRect pagemargin;

        public SKPaint TextPen;
        public SKPaint GridPen;

        public PdfFile(string path)
        {
            Path = Sys.Core.ValidatePathName(path,".pdf");

            // A4 portrait is 210 by 297 mm, which MM2PT turns into about 595.28 by 841.89 points.
            dinA4portrait = new SKRect(0,0, MM2PT(210), MM2PT(297));
            pagemarginportrait = new SKRect(MM2PT(10), MM2PT(10), MM2PT(10), MM2PT(10));

            dinA4landscape = new SKRect(0, 0, MM2PT(297), MM2PT(210));
            pagemarginlandscape = new SKRect(MM2PT(10), MM2PT(10), MM2PT(10), MM2PT(10));

            // No canvas exists until BeginPage, so every drawing call needs a page begun first.
            canvas = null;
        }

        /// <summary>
        /// Creates the PDF at Path. Any exception is caught and reported as false, and PDF is not
        /// assigned.
        /// </summary>
        public virtual bool Open()
        {
            try
            {
                PDF = SKDocument.CreatePdf(Path);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Finishes and releases the document, so Open must have succeeded first.
        /// </summary>
        public virtual void Close()
        {
            PDF.Close();
            PDF.Dispose();
        }

        /// <summary>
        /// Runs the base preparation, then opens the document; the result is whether Open
        /// succeeded.
        /// </summary>
        public override bool Prepare(PrintSettings settings)
        {
            base.Prepare(settings);
            return Open();
        }

        /// <summary>
        /// Converts millimetres to PDF points at 72 points per inch: 360/127 equals 72/25.4, so 10
        /// mm gives about 28.35 points.
        /// </summary>
        public override float MM2PT(double mm)
        {
            return (float)((mm) * 360 / 127);
        }

        public SKCanvas Canvas => canvas;

        /// <summary>
        /// Chooses page size and margins by orientation, starts the page and takes its canvas.
        /// PrintableArea covers the whole sheet. PageArea is the sheet less the margins, e.g. 28.35
        /// to 566.93 points across in portrait. The text cursor ypos goes back to the top of
        /// PageArea.
        /// </summary>
        public override void BeginPage(Orientation orientation)
        {
            dinA4 = orientation == Orientation.Landscape ? dinA4landscape : dinA4portrait;
            pagemargin = orientation == Orientation.Landscape ? pagemarginlandscape : pagemarginportrait;

            canvas = PDF.BeginPage(dinA4.Width, dinA4.Height);
            PrintableArea = new PrintArea(0, 0, dinA4.Right, dinA4.Bottom);
            PageArea = new PrintArea(pagemargin.Left, pagemargin.Top, dinA4.Right - pagemargin.Right, dinA4.Bottom - pagemargin.Bottom);
            ypos = PageArea.Top;
        }

        public override void EndPage()
        {
            PDF.EndPage();
        }

        /// <summary>
        /// Creates the black fill paint on first use, so text calls work even before
        /// InitTextOutput.
        /// </summary>
        private void ValidateTextPen()
        {
            if (TextPen == null)
            {
                TextPen = new SKPaint { Style = SKPaintStyle.Fill, Color = Xamarin.Forms.Color.Black.ToSKColor(), StrokeWidth = 1 };
            }

        }

        private void ValidateGridPen()
        {
            if (GridPen == null)
            {
                GridPen = new SKPaint{ Style = SKPaintStyle.Fill, Color = Xamarin.Forms.Color.Black.ToSKColor(), StrokeWidth = 0.5f };
            }

        }

        bool TextWithGrid { get; set; }

        /// <summary>
        /// TextWithGrid is set first because ChangeTextSize reads it to add the grid padding.
        /// </summary>
        public override void InitTextOutput(float textsize, bool withgrid)
        {
            TextWithGrid = withgrid;

            ValidateTextPen();

            ChangeTextSize(textsize);

            LineHeight = Math.Max(TextPen.FontSpacing,TextHeight);

            if (withgrid)
            {
                // Grid rows get 2 mm more height, which leaves room for the 1 mm offsets of the
                // text within its cell.
                LineHeight += MM2PT(2);
            }

            TextOffsetX = withgrid ? MM2PT(1) : 0;

            ValidateGridPen();
            GridPen.TextSize = textsize;
        }

        public override void ChangeTextSize(float textsize)
        {
            ValidateTextPen();
            TextPen.TextSize = textsize;

            // The height of Öp spans an accent above and a descender below, so it serves as the
            // full text height.
            SKRect rcText = new SKRect();
            TextPen.MeasureText("Öp", ref rcText);
            TextHeight = rcText.Height;

            // The height of Ô is the distance from the line top to the baseline, because PrintText
            // adds TextOffsetY to ypos to get the y it draws at.
            TextPen.MeasureText("Ô", ref rcText);
            TextOffsetY = rcText.Height;

            if (TextWithGrid)
            {
                TextOffsetY += MM2PT(1);
            }

            // A line is as high as the font spacing or the measured text height, whichever is
            // larger.
            LineHeight = Math.Max(TextPen.FontSpacing, TextHeight);

            if (TextWithGrid)
            {
                LineHeight += MM2PT(2);
            }

            ValidateGridPen();
            GridPen.TextSize = textsize;
        }

        public override bool Bold
        {
            // The getter reads false without creating a pen; the setter creates one.
            get { return TextPen == null ? false : TextPen.FakeBoldText; }
            set 
            { 
                ValidateTextPen();    
                TextPen.FakeBoldText = value;
            }
        }

        protected override void SaveCanvas()
        {
            canvas.Save();
        }

        protected override void RestoreCanvas()
        {
            canvas.Restore();
        }

        /// <summary>
        /// The clip intersects with the current one, so clips only shrink until RestoreCanvas
        /// undoes them; the clip edge is not anti-aliased.
        /// </summary>
        protected override void ClipCanvas(PrintArea area)
        {
            SKRect rect = new SKRect(area.Left, area.Top, area.Right, area.Bottom);
            canvas.ClipRect(rect, SKClipOperation.Intersect, false);
        }

        /// <summary>
        /// Draws the logo at the top left of PageArea, then the name, the short text and each long
        /// text line beside it, all clipped to PageArea. It leaves ypos 1 mm below whichever of the
        /// text position and the logo bottom is lower.
        /// </summary>
        public void PaintHeader(PdfHeader header)
        {
            var area = PageArea;
            SaveCanvas();
            ClipCanvas(area);

            float offsetx = 0;

            // An empty rect at the top left, so without a logo its bottom is area.Top and the text
            // starts at the left edge.
            SKRect rcLogo = new SKRect(area.Left,area.Top,area.Left,area.Top);

            if (header.Logo != null && header.Logo.Width > 0 && header.Logo.Height > 0)
            {
                SKSize size = new SKSize(MM2PT(header.LogoWidth), MM2PT(header.LogoHeight));
                SKSize pos = new SKSize(size.Width, size.Height);

                // if ratio
                if (header.LogoRatio == 0)
                {
                    // Width follows from the height and the bitmap ratio; if that is too wide,
                    // width is capped and height follows. E.g. a 40 by 20 mm box (about 113.39 by
                    // 56.69 pt) with a 300 by 100 pixel bitmap gives width 170.08, which exceeds
                    // 113.39, so width becomes 113.39 and height 37.80.
                    pos.Width = (pos.Height * header.Logo.Width) / header.Logo.Height;
                    if (pos.Width > size.Width)
                    {
                        pos.Width = size.Width;
                        pos.Height = (pos.Width * header.Logo.Height) / header.Logo.Width;
                    }
                }

                rcLogo = new SKRect(area.Left, area.Top, area.Left+pos.Width, area.Top+pos.Height);
                canvas.DrawBitmap(header.Logo, rcLogo);

                // The text sits 5 mm to the right of the logo.
                offsetx = pos.Width + MM2PT(5);
            }

            // The text starts at the top of the area, wherever ypos stood before.
            ypos = area.Top;

            PrintText(area.Left + offsetx, header.Name);
            LineFeed();
            PrintText(area.Left + offsetx, header.ShortText);
            LineFeed();
            for (int i = 0; i < header.LongText.Count; i++)
            {
                PrintText(area.Left + offsetx, header.LongText[i]);
                LineFeed();
            }

            // Restoring the canvas removes the clip set above.
            RestoreCanvas();

            ypos = Math.Max(ypos, rcLogo.Bottom) + MM2PT(1);
        }

        /// <summary>
        /// Measures at the current text size, or at size 0 when no text pen exists yet.
        /// </summary>
        public override float TextWidth(string text)
        {
            return TextWidth(text, TextPen == null ? 0f : TextPen.TextSize);
        }

        public override float TextWidth(string text, float textsize)
        {
            SKPaint pen;
            // The text pen is reused only when its size matches exactly; otherwise a temporary
            // black paint at the requested size measures the text.
            if (TextPen != null && TextPen.TextSize.CompareTo(textsize) == 0)
            {
                pen = TextPen;
            }
            else
            {
                pen = new SKPaint();
                pen.Style = SKPaintStyle.Fill;
                pen.Color = Xamarin.Forms.Color.Black.ToSKColor();
                pen.TextSize = textsize;
                pen.StrokeWidth = 1;
            }

            SKRect rcText = new SKRect();
            pen.MeasureText(text, ref rcText);

            return rcText.Width;
        }

        /// <summary>
        /// Draws at the baseline derived from ypos and returns the x just past the text. E.g. x 100
        /// with a 2.83 point offset and 50 point wide text returns 152.83. The width is always
        /// measured with TextWidth at the text pen's size.
        /// </summary>
        float PrintText(float x, SKPaint pen, string text)
        {
            x += TextOffsetX;

            float y = ypos + TextOffsetY;

            canvas.DrawText(text, x, y, pen);

            return (x + TextWidth(text));
        }

        public override float PrintText(float x, string text)
        {
            return PrintText(x, TextPen, text);
        }

        /// <summary>
        /// Both bounds count as inside.
        /// </summary>
        public bool IsInAreaVertical(SKRect area)
        {
            return ypos >= area.Top && ypos <= area.Bottom;
        }

        public bool IsInAreaVertical(float y,SKRect area)
        {
            return y >= area.Top && y <= area.Bottom;
        }

        void PrintLine(float x0, float y0, float x1, float y1, SKPaint pen)
        {
            canvas.DrawLine(x0, y0, x1, y1, pen);
        }

        public override void PrintLine(float x0, float y0, float x1, float y1)
        {
            PrintLine(x0, y0, x1, y1,GridPen);
        }

        public override void PrintGridLine(float x0, float y0, float x1, float y1)
        {
            PrintLine(x0, y0, x1, y1, GridPen);
        }

        /// <summary>
        /// Draws a square as tall as the N glyph, with its bottom on the text baseline and its left
        /// at the text offset, and returns what the drawing overload returns.
        /// </summary>
        public override float PrintCheckbox(float x, bool selected = false, bool newline = false)
        {
            ValidateTextPen();

            SKRect rcMeasure = new SKRect();
            TextPen.MeasureText("N", ref rcMeasure);

            float left = x + TextOffsetX;
            float right = left + rcMeasure.Height;
            float bottom = ypos +TextOffsetY;
            float top = bottom - rcMeasure.Height;

            return PrintCheckbox(left, top, right, bottom, selected, newline);
        }
    }
}

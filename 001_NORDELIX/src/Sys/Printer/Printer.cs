using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using NORDELIX.Sys;

namespace NORDELIX.Sys.Printer
{
	/// <summary>
	/// Base print object for printers
	/// </summary>
	public class Printer
	{
		/// <summary>
		/// Line height in points
		/// </summary>
		public float LineHeight;
		/// <summary>
		/// Text height in points
		/// </summary>
		public float TextHeight;
		/// <summary>
		/// X page offset for printed text
		/// </summary>
		public float TextOffsetX;
		/// <summary>
		/// Y page offset for printed text
		/// </summary>
		public float TextOffsetY;
		/// <summary>
		/// Printer page area (portrait)
		/// </summary>
		public PrintArea PageArea; 
		/// <summary>
		/// Printer printable area (portrait)
		/// </summary>
		public PrintArea PrintableArea; 
		/// <summary>
		/// Print settings
		/// </summary>
		public PrintSettings Settings;
		/// <summary>
		/// Current y position
		/// </summary>
		protected float ypos;
		/// <summary>
		/// Current print orientaion
		/// </summary>
		protected Orientation currentOrientation;
		/// <summary>
		/// Cancellation flag
		/// </summary>
		protected bool cancelled;

		/// <summary>
		/// current orientation
		/// </summary>
		/// <value>The current orientation.</value>
		public virtual Orientation CurrentOrientation
        {
            get
            {
				// Automatic is never reported; callers see Portrait until a concrete orientation
				// is set.
				return currentOrientation == Orientation.Automatic ? Orientation.Portrait : currentOrientation;
            }
            set
            {
				// Automatic resolves through the getter, so it keeps the stored orientation, or
				// Portrait when none is set yet.
				if (value == Orientation.Automatic)
					value = CurrentOrientation; // resolve actual orientation
				currentOrientation = value;

			}
        }

		//-------------------------------------------------
		// document level
		//-------------------------------------------------

		/// <summary>
		/// prepare the printer before printing. Bluetooth printers connect here.
		/// </summary>
		/// <returns>true on success</returns>
		/// <param name="settings">print settings</param>
		public virtual bool Prepare(PrintSettings settings)
        { 
			// called before printing. Implmentations may connect to the printer here
            Settings = settings ?? new PrintSettings();
			// Goes through the virtual property so overrides see the reset of a previous
			// cancellation.
			Cancelled = false;
			// Starts each document unresolved, so the first page reads as Portrait unless it asks
			// otherwise.
			currentOrientation = Orientation.Automatic;
			return true;
		}

		//-------------------------------------------------
		// page level
		//-------------------------------------------------

		/// <summary>
		/// Begin page (includes EndPage for safety).
		/// </summary>
		public virtual void BeginPage()
        {
			// The base page start only sets the orientation; nothing here ends the current page.
			BeginPage(Orientation.Automatic);
		}

		/// <summary>
		/// Begin the page with the given orientation (may be Automatic).
		/// </summary>
		/// <param name=" orientation">Orientation for the page.</param>
		public virtual void BeginPage(Orientation orientation)
        {
			CurrentOrientation = orientation;
		}

		/// <summary>
		/// End the page.
		/// </summary>
		public virtual void EndPage()
        {
        }

		/// <summary>
		/// start a new page if remaining lines are not sufficient for printing
		/// </summary>
		/// <returns><c>true</c>, if there was a page change, <c>false</c> otherwise.</returns>
		/// <param name="linecount">The required line count.</param>
		/// <param name="orientation">Orientation.</param>
		public bool CheckPageChange(int linecount, Orientation orientation = Orientation.Automatic)
		{
			// Needs LineHeight above zero; at zero the division in RemainingLines yields infinity
			// or NaN and the cast result is unreliable.
			if (RemainingLines < linecount)
			{
				// The old page is ended before the new one begins, so overrides can flush it with
				// the previous orientation still set.
				EndPage();
				BeginPage(orientation);
				return true;
			}
			return false;
		}

		public virtual bool Cancelled
		{
			get { return cancelled; }
			set { cancelled = value; }
		}

		//-------------------------------------------------
		// page area
		//-------------------------------------------------

		/// <summary>
		/// Convert mm to pt
		/// </summary>
		/// <returns>The m2 pt.</returns>
		/// <param name="mm">M.</param>
		public virtual float MM2PT(double mm)
		{
			// 1 mm is 72/25.4 = 360/127 pt, so 25.4 mm gives 72 pt.
			return (float)(mm * 360 / 127);
		}

		public virtual int PT2Pixel(float pt)
        {
			// Rounds up so a fractional point still gets a whole pixel, e.g. 10.2 pt gives 11.
			return (int)Math.Ceiling(pt);
        }

		/// <summary>
		/// return the remaining print area of the current page
		/// </summary>
		/// <value>The remaining area.</value>
		public virtual PrintArea RemainingArea
		{
			get
			{
				// Runs from the current y to the page bottom across the full page width, not the
				// printable area.
				return new PrintArea(PageArea.Left, ypos, PageArea.Right, PageArea.Bottom);
			}
		}

		/// <summary>
		/// return the remaining lines that can be printed on the current page
		/// </summary>
		/// <value>The remaining lines.</value>
		public virtual int RemainingLines
		{
			get
			{
				// Only whole lines count, e.g. 100 pt left at 12 pt per line gives 8; past the
				// bottom it turns negative.
				return (int)Math.Floor((PageArea.Bottom - ypos) / LineHeight);
			}
		}

		//-------------------------------------------------
		// canvas
		//-------------------------------------------------
		/// <summary>
		/// save the current canvas
		/// </summary>
		protected virtual void SaveCanvas()
		{
		}
		/// <summary>
		/// restore a saved canvas
		/// </summary>
		protected virtual void RestoreCanvas()
		{
		}
		/// <summary>
		/// clip the current canvas to the given print area.
		/// </summary>
		/// <param name="area">new print area.</param>
		protected virtual void ClipCanvas(PrintArea area)
		{
		}

		//-------------------------------------------------
		// fonts
		//-------------------------------------------------

		/// <summary>
		/// Initialize text output to given size with or without table grid
		/// </summary>
		/// <param name="textsize">Textsize.</param>
		/// <param name="withgrid">If set to <c>true</c> withgrid.</param>
		public virtual void InitTextOutput(float textsize, bool withgrid)
		{
		}

		public void InitTextOutput(bool withgrid)
		{
			// Falls back to size 9 when Prepare has not yet supplied settings.
			InitTextOutput(Settings == null ? 9 : Settings.FontSize, withgrid);
		}

		public virtual void ChangeTextSize(float textsize)
        {
        }

		public virtual bool Bold
		{
			get;
			set;
		}


		//-------------------------------------------------
		// output text
		//-------------------------------------------------

		/// <summary>
		/// get/set the current Y position 
		/// </summary>
		/// <value>The Y position.</value>
		public float YPos
		{
			get { return ypos; }
			set { ypos = value; }
		}

		/// <summary>
		/// make a simple line feed to the next text print
		/// </summary>
		public virtual void LineFeed()
		{
			ypos += LineHeight;
		}

		/// <summary>
		/// make a line feed of the specified value
		/// </summary>
		/// <param name="feed">Feed in pt.</param>
		public virtual void LineFeed(float feed)
		{
			ypos += feed;
		}

		/// <summary>
		/// calculate the text width with the current text size
		/// </summary>
		/// <returns>The width.</returns>
		/// <param name="text">Text.</param>
		public virtual float TextWidth(string text)
		{
			// The base class measures nothing, so wrapping and right alignment need an override to
			// work.
			return 0;
		}

		/// <summary>
		/// calculate the text width with the specified text size
		/// </summary>
		/// <returns>The width.</returns>
		/// <param name="text">Text.</param>
		/// <param name="textsize">Textsize.</param>
		public virtual float TextWidth(string text, float textsize)
        {
			return 0;
        }

		/// <summary>
		/// calculates the max width of the item in the list
		/// </summary>
		/// <returns>max width of texts.</returns>
		/// <param name="texts">the list of texts.</param>
		public float TextWidth(List<string> texts, float min = 0)
		{
			// An empty list returns min unchanged.
			var w = min;
			foreach (var text in texts)
				w = Math.Max(w, TextWidth(text));
			return w;
		}

		/// <summary>
		/// Wraps a string to the width. splitting at space boundaries.
		/// </summary>
		/// <returns>The text.</returns>
		/// <param name="text">Text.</param>
		/// <param name="width">Width.</param>
		public List<string> SplitText(string text, float width)
        {
			var lines = new List<string>();
			var txt = text;
			// Text that fits is returned as one line; otherwise it is split at single spaces only.
			if (TextWidth(txt).CompareTo(width) > 0)
			{
				var t = txt.Split(' ');
				string w0 = "";
				string w1 = "";
				for (int i = 0; i < t.Length; i++)
				{
					if (!string.IsNullOrEmpty(w1)) w1 += " ";
					w1 += t[i];
					// The trial line overflowed, so the finished line is flushed and this word
					// starts the next one.
					if (TextWidth(w1).CompareTo(width) > 0)
					{
						if (!string.IsNullOrEmpty(w0)) lines.Add(w0);
						// A single word wider than the width still becomes its own line and is
						// never broken.
						w0 = t[i];
						w1 = t[i];
					}
					else
					{
						if (!string.IsNullOrEmpty(w0)) w0 += " ";
						w0 += t[i];
					}
					// The last word flushes whatever line is still open.
					if ((i == t.Length - 1) && !string.IsNullOrEmpty(w0)) lines.Add(w0);
				}
			}
			else
				lines.Add(txt);
			return lines;
		}

		/// <summary>
		/// print text at the given x position without moving y
		/// </summary>
		/// <returns>x position after output.</returns>
		/// <param name="x"> x position.</param>
		/// <param name="text">Text.</param>
		public virtual float PrintText(float x, string text)
		{
			return x;
		}

		/// <summary>
		/// print text at the left of the page without moving y
		/// </summary>
		/// <returns>x position after output.</returns>
		/// <param name="text">Text.</param>
		public float PrintText(string text)
        {
            return PrintText(PageArea.Left, text);
        }

		/// <summary>
		/// print text with a simple automatic word wrap
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="wrapwidth">The wrap width.</param>
		/// <param name="text">Text.</param>
		public void PrintText(float x, float wrapwidth, string text, float linefeed = -1)
        {
			// Any negative linefeed means the default line height.
			if (linefeed.CompareTo(0) < 0) linefeed = LineHeight;
			// A width of zero or less turns wrapping off and prints the text on one line.
			if (wrapwidth.CompareTo(0) > 0)
            {
				var lines = SplitText(text, wrapwidth);
				for (int i = 0; i < lines.Count; i++)
				{
					// The feed goes between lines only, so y is left on the last printed line.
					if (i > 0) LineFeed(linefeed);
					PrintText(x, lines[i]);
				}
			}
			else
				PrintText(x, text);
        }

		/// <summary>
		/// print text and end up right aligned at the given x position without moving y
		/// </summary>
		/// <returns>x position after output.</returns>
		/// <param name="x"> right aligned x position (page x).</param>
		/// <param name="text">Text.</param>
		public float PrintTextRightAligned(float x, string text)
		{
			// Returns the left edge of the printed text, not the right position passed in.
			x -= TextWidth(text);
			PrintText(x, text);
			return x;
		}

		/// <summary>
		/// Prints the text with automatic wrapping right aligned.
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="wrapwidth">The wrap width.</param>
		/// <param name="text">Text.</param>
		/// <param name="linefeed">Line height in pt. Set to -1 to use default line height.</param>
		public void PrintTextRightAligned(float x, float wrapwidth, string text, float linefeed = -1)
		{
			// Each wrapped line is right aligned on its own at x.
			if (linefeed.CompareTo(0) < 0) linefeed = LineHeight;
			if (wrapwidth.CompareTo(0) > 0)
			{
				var lines = SplitText(text, wrapwidth);
				for (int i = 0; i < lines.Count; i++)
				{
					if (i > 0) LineFeed(linefeed);
					PrintTextRightAligned(x, lines[i]);
				}
			}
			else
				PrintTextRightAligned(x, text);
		}

		/// <summary>
		/// print all lines separated by '\n' with line feed between
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="wrapwidth">The wrap width.</param>
		/// <param name="text">Text.</param>
		/// <param name="linefeed">Line height in pt. Set to -1 to use default line height.</param>
		public void PrintTextLines(float x, float wrapwidth, string text, float linefeed = -1)
		{
			if (linefeed.CompareTo(0) < 0) linefeed = LineHeight;
			// Splits on Environment.NewLine only, so a lone '\n' stays in the text on platforms
			// where the newline is "\r\n".
			var texts = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
			for (int i = 0; i < texts.Length; i++)
			{
				// Feeds between paragraphs; wrapped lines inside a paragraph add their own feeds.
				if (i > 0) LineFeed(linefeed);
				PrintText(x, wrapwidth, texts[i], linefeed );
			}
		}


		/// <summary>
		/// print all lines separated by '\n' with line feed between where the longest line is right aligned
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="wrapwidth">The wrap width.</param>
		/// <param name="text">Text.</param>
		/// <param name="linefeed">Line height in pt. Set to -1 to use default line height.</param>
		public void PrintTextLinesRightAligned(float x, float wrapwidth, string text, float linefeed = -1)
		{
			if (linefeed.CompareTo(0) < 0) linefeed = LineHeight;
			var texts = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
			for (int i = 0; i < texts.Length; i++)
			{
				if (i > 0) LineFeed(linefeed);
				PrintTextRightAligned(x, wrapwidth, texts[i], linefeed);
			}
		}


		/// <summary>
		/// print boldtext at the left of the page without moving y
		/// </summary>
		/// <returns>x position after output.</returns>
		/// <param name="text">Text.</param>
		public float PrintBoldText(string text)
        {
			return PrintBoldText(PageArea.Left, text);
        }

		/// <summary>
		/// print bold text at the given x position without moving y
		/// </summary>
		/// <returns>x position after output.</returns>
		/// <param name="x"> x position.</param>
		/// <param name="text">Text.</param>
		public float PrintBoldText(float x, string text){
			// Bold is always left off afterwards, even if it was on before.
			Bold = true;
			x = PrintText(x, text);
			Bold = false;
			return x;
		}

		/// <summary>
		/// print formatted text which may include <b>bold</b> text
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="wrapwidth">The wrap width.</param>
		/// <param name="text">possibly formatted text.</param>
		/// <param name="linefeed">Line height in pt. Set to -1 to use default line height.</param>
        public void PrintFormattedText(float x, float wrapwidth, string text, float linefeed = -1)
        {
			if (linefeed.CompareTo(0) < 0) linefeed = LineHeight;
			// Resets bold at start and end so a tag left open never leaks into later output.
			Bold = false;
			if (wrapwidth.CompareTo(0) > 0)
            {
				// Wrapping measures the tags as text, and bold state carries across wrapped lines.
				var lines = SplitText(text, wrapwidth);
				for (int i = 0; i < lines.Count; i++)
                {
					if (i > 0) LineFeed(linefeed);
					PrintFormattedLine(x, lines[i]);
				}
			}
            else
				PrintFormattedLine(x, text);
			Bold = false;
		}

		private void PrintFormattedLine(float x, string text)
        {
			// Plain text is collected until a tag so each run is printed at once in a single
			// style.
			var buffer = "";
			while (!string.IsNullOrEmpty(text))
            {
				if (text.StartsWith("<b>", StringComparison.OrdinalIgnoreCase))
                {
					if (!string.IsNullOrEmpty(buffer))
					{
						PrintText(x, buffer);
						// Advances by the measured width so the next run starts where this one
						// ends.
						x += TextWidth(buffer);
					}
					buffer = "";
					Bold = true;
					text = text.Substring(3);
				}
				else if (text.StartsWith("</b>", StringComparison.OrdinalIgnoreCase))
                {
					if (!string.IsNullOrEmpty(buffer))
					{
						PrintText(x, buffer);
						x += TextWidth(buffer);
					}
					buffer = "";
					Bold = false;
					text = text.Substring(4);
				}
				else
                {
					var i1 = text.IndexOf("<b>", StringComparison.OrdinalIgnoreCase);
					var i2 = text.IndexOf("</b>", StringComparison.OrdinalIgnoreCase);
					// Position of the nearest tag of either kind, or -1 when none is left.
					var i = i1 >= 0 && i2 >= 0 ? Math.Min(i1, i2) : i1 >= 0 ? i1 : i2 >= 0 ? i2 : -1;
                    // Zero cannot happen here, since a tag at the start is handled above.
                    if (i > 0)
                    {
						buffer += text.Substring(0, i);
						text = text.Substring(i);
					}
					else if (i < 0)
                    {
						buffer += text;
						text = "";
					}
				}
			}
			if (!string.IsNullOrEmpty(buffer))
            {
				PrintText(x, buffer);
			}
		}

		//-------------------------------------------------
		// output lines,rectangles,grids
		//-------------------------------------------------

		/// <summary>
		/// print a line from (x0,y0) to (x1,y1). All parameters are page coordinates.
		/// </summary>
		/// <param name="x0">x start</param>
		/// <param name="y0">y start</param>
		/// <param name="x1">x end</param>
		/// <param name="y1">y end</param>
		public virtual void PrintLine(float x0, float y0, float x1, float y1)
        {
        }

		/// <summary>
		/// print a grid line from (x0,y0) to (x1,y1). All parameters are page coordinates.
		/// </summary>
		/// <param name="x0">x start</param>
		/// <param name="y0">y start</param>
		/// <param name="x1">x end</param>
		/// <param name="y1">y end</param>
		public virtual void PrintGridLine(float x0, float y0, float x1, float y1)
		{
			// Overrides can style grid lines apart from other lines.
			PrintLine(x0, y0, x1, y1);
		}
		/// <summary>
		/// print a table grid with the given X coordinate and columns as [{Width}]
		/// </summary>
		/// <param name="x">X coordinate in page (ypos will be taken).</param>
		/// <param name="columns">List with column info.</param>
		public void PrintGrid(float x, List<PrintColumnInfo> columns)
		{
			PrintGrid(x, columns, LineHeight, true, true);
		}

		/// <summary>
		/// print a table grid with the given X coordinate and columns as [{Width}]
		/// </summary>
		/// <param name="x">X coordinate in page.</param>
		/// <param name="columns">List with column info.</param>
		/// <param name="lineheight">height of the grid line</param>
		/// <param name="topline">draw top line of current line</param>
		/// <param name="bottomline">draw bottom line of current line</param>
		public void PrintGrid(float x, List<PrintColumnInfo> columns, float lineheight, bool topline = true, bool bottomline = true)
		{
			var x0 = x;
			var x1 = x0;
			var y0 = YPos;
			// Draws one row from the current y without moving it; callers feed afterwards.
			var y1 = y0 + lineheight;
			PrintGridLine(x0, y0, x0, y1); // start of line
			for (int i = 0; i < columns.Count; i++)
			{
				// Column edges add up from x, e.g. x=10 with widths 30 and 40 gives lines at 10,
				// 40 and 80.
				x1 += columns[i].Width;
				PrintGridLine(x1, y0, x1, y1); // end of column
			}
			// Turning topline off lets stacked rows avoid drawing a shared border twice.
			if (topline)
				PrintGridLine(x0, y0, x1, y0); // top line
			if (bottomline)
				PrintGridLine(x0, y1, x1, y1); // bottom line
		}


        public void PrintRectangle(float x0, float y0, float x1, float y1)
        {
            // print rectangle for cell grid
            PrintLine(x0, y0, x1, y0); // top
            PrintLine(x0, y0, x0, y1); // left
            PrintLine(x0, y1, x1, y1); // bottom
            PrintLine(x1, y0, x1, y1); // right
        }

		/// <summary>
		/// print a chechbox rectangle at the current position and advance x. set newline to true to advance to the next line.
		/// </summary>
		/// <param name="x">current position</param>
		/// <param name="selected">selected state (shoes an X at the rectangle)</param>
		/// <param name="newline">start anew line if set to true else advance horizontally</param>
		/// <returns>the new x position to print the next element</returns>
		public virtual float PrintCheckbox(float x, bool selected = false, bool newline = false)
		{
			var x0 = x; 
			// The box side equals the text height, so it matches one line of text.
			var x1 = x0 + TextHeight; // square checkbox

			var y0 = YPos;
			var y1 = y0 + TextHeight;
			return PrintCheckbox(x0, y0, x1, y1, selected, newline);
		}

		/// <summary>
		/// print a checkbox at the given x,y position with the given dimensions
		/// </summary>
		/// <param name="x0">start x</param>
		/// <param name="y0">start y</param>
		/// <param name="x1">end x</param>
		/// <param name="y1">end y</param>
		/// <param name="selected">selected state</param>
		/// <param name="newline">newline or horizontal advance to x1</param>
		/// <returns>x position after drawing the checkbox</returns>
		public float PrintCheckbox(float x0, float y0, float x1, float y1, bool selected = false, bool newline = false)
		{
			PrintRectangle(x0, y0, x1, y1);
			if (selected)
			{
				// Both diagonals draw the X.
				PrintLine(x0, y0, x1, y1);
				PrintLine(x1, y0, x0, y1);
			}
			if (newline)
			{
				// The line feed moves y by the line height, not the box height.
				LineFeed();
				return x0;
			}
			return x1;
		}
		/// <summary>
		/// print an image with the given image object in the specified print area
		/// </summary>
		/// <param name="area">print area</param>
		/// <param name="image">the image object (implementation depdend)</param>
		public virtual void PrintImage(PrintArea area, object image)
        {
        }
	}
}

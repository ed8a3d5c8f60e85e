/*
 * Draws a chart of up to two measurement channels over time with SkiaSharp, on a screen canvas or
 * a print area, and turns touch pans and pinches into changes of the shown time and value ranges.
 * PaintGraphic is the main path: it measures text to size the margins, builds the Y ticks for each
 * channel and the X ticks for the time range, and stores ValueArea, GraphArea and the three step
 * lists in fields. It then paints the time line, the axes, the background, the grid, the time
 * marks and the curves, in that order. TimeAtX, ValueAtY, ApplyMove and ApplyZoom invert the pixel
 * mapping through ValueArea, so they only give useful results after a paint has set it.
 * DisplayRanges is the shared state: touch handling changes it and the next paint reads it.
 */
using NORDELIX.DL;
using NORDELIX.DL.Evaluation;
using NORDELIX.DL.Evaluation.Channels;
using NORDELIX.DORREVAN.Base;
using NORDELIX.Sys.Printer;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace NORDELIX.Soft.App.Evaluation
{
  internal class Graphic
  {
    /// <summary>
    /// Must be set before the pixel-to-value conversions run: TimeAtX and ValueAtY return a
    /// fallback while it is null, and PaintSurface reads its CanvasSize.
    /// </summary>
    public SKCanvasView Canvas;
    public double ZoomFactorX = 2;
    /// <summary>
    /// Multiplies the value change of each pinch edge in ApplyZoom, so with the default of 2 an
    /// axis end moves twice the value distance the finger moved.
    /// </summary>
    public double ZoomFactorY = 2;

    /// <summary>
    /// Pixel rectangle bounded by the rounded margins; the background, the grid and the curves are
    /// clipped to it.
    /// </summary>
    public SKRect GraphArea;
    /// <summary>
    /// Pixel rectangle that DisplayRanges maps onto, set by PaintGraphic. It is inset by half a
    /// text size at top and bottom so labels centred on the end ticks still fit.
    /// </summary>
    public SKRect ValueArea;
    public float TextSize = 16; // in pixel

    /// <summary>
    /// Recomputed on each paint from the widest sample date or time string plus 16 px. It is the
    /// minimum spacing between X ticks, and half of it is the minimum side margin.
    /// </summary>
    public float TimeTextWidth;

    public TouchInfo Touch;
    public DisplayRanges DisplayRanges;

    public Channel LeftChannel;
    public Channel RightChannel;
    public bool TimeWithMilliseconds;
    public bool ShowGrid;
    public bool ShowTimeMarks;

    public Color LeftColor;
    public Color RightColor;

    /// <summary>
    /// Tick lists from the last PaintGraphic call, read by the axis, grid and time line painters.
    /// </summary>
    private List<XAxisStep> TimeSteps;
    private List<YAxisStep> LeftSteps;
    private List<YAxisStep> RightSteps;

    /// <summary>
    /// Ascending candidate X tick spacings in S104 tick units; CalculateXAxisSteps takes the first
    /// one whose labels fit the width.
    /// </summary>
    private readonly long[] stepwidthtime = new long[] {
      1L, 2L, 5L,
      10L, 20L, 50L,
      100L, 200L, 500L,
      1000L, 2000L, 5000L,
      10000L, 20000L, 50000L,
      100000L, 200000L, 300000L,
      600000L, 1200000L, 3000000L,
      6000000L, 12000000L, 18000000L,
      36000000L, 72000000L, 180000000L,
      360000000L, 864000000L, 1728000000L,
      2592000000L, 6048000000L, 12096000000L};

    /// <summary>
    /// Mantissas for the Y tick spacing, which is one of these times a power of ten.
    /// </summary>
    private double[] stepwidthfactors = new double[] { 1, 2, 2.5, 5 };

    /// <summary>
    /// The zero-sized rectangles make TimeAtX and ValueAtY return the range start until the first
    /// paint sets ValueArea.
    /// </summary>
    public Graphic()
    {
      Touch = new TouchInfo();
      DisplayRanges = new DisplayRanges();
      ValueArea = new SKRect(0, 0, 0, 0);
      GraphArea = new SKRect(0, 0, 0, 0);
      LeftColor = DefaultColors.Channel(0);
      RightColor = DefaultColors.Channel(1);
    }

    public S104 TimeAtX(float x)
    {
      return TimeAtX(x, DisplayRanges.From, DisplayRanges.Until);
    }

    /// <summary>
    /// Maps a pixel x linearly onto t1..t2 across ValueArea. Example: Left 50, Width 400, t1 1000,
    /// t2 5000 ticks, x 150 gives 4000/400*100+1000 = 2000. An x outside the area extrapolates
    /// beyond the range.
    /// </summary>
    public S104 TimeAtX(float x, S104 t1, S104 t2)
    {
      if (Canvas != null)
      {
        double xwidth = ValueArea.Width;
        if (object.Equals(xwidth, 0.0))
        {
          return t1;
        }
        return new S104(((long)Math.Round((t2.Ticks - t1.Ticks) / xwidth * (x - ValueArea.Left))) + t1.Ticks);
      }
      return t1;
    }

    public double ValueAtY(float y, DisplayYAxis axis)
    {
      DisplayValueRange valrange = DisplayRanges.ValueRanges[axis];
      return ValueAtY(y, valrange);
    }

    /// <summary>
    /// Pixel y grows downward, so the distance is measured up from ValueArea.Bottom. Example:
    /// Bottom 300, Height 200, range 0..10, y 250 gives factor 0.05 and dy 50, so the result is
    /// 2.5. Returns NaN without a canvas, and the range start for a zero-height area.
    /// </summary>
    public double ValueAtY(float y, DisplayValueRange valrange)
    {
      if (Canvas != null)
      {
        double height = ValueArea.Height;
        if (object.Equals(height, 0.0))
        {
          return valrange.Start;
        }
        double y0 = ValueArea.Bottom;
        double factor = valrange.Width / height;
        double dy = y0 - y;
        double value = factor * dy;
        return value + valrange.Start;
      }
      return double.NaN;
    }

    /// <summary>
    /// Pans the view so the data under the finger follows it. Each axis converts the previous and
    /// the current touch position into its own units and shifts both range ends by the opposite
    /// difference, which keeps the range widths. Example: at 10 ticks per pixel a 40 px drag to the
    /// right gives dtime 400, and From and Until both drop by 400.
    /// </summary>
    public void ApplyMove()
    {
      // Zeit:
      TouchMoveInfo moveInfo = Touch.GetMoveInfo();

      // Both times are taken against the ranges before they change; From and Until are written
      // only after both conversions.
      S104 t1 = TimeAtX(moveInfo.Previous.X, DisplayRanges.From, DisplayRanges.Until);
      S104 t2 = TimeAtX(moveInfo.Current.X, DisplayRanges.From, DisplayRanges.Until);
      long dtime = t2.Ticks - t1.Ticks;

      S104 from = new S104(DisplayRanges.From.Ticks - dtime);
      S104 until = new S104(DisplayRanges.Until.Ticks - dtime);
      DisplayRanges.From = from;
      DisplayRanges.Until = until;

      // Value axis - left:
      DisplayValueRange valrange;
      double val0, val1;
      // DisplayValueRange is handled as a value: it is read into a local, and the shifted copy
      // must be stored back through the indexer to take effect.
      valrange = DisplayRanges.ValueRanges[DisplayYAxis.Left];

      val0 = ValueAtY(moveInfo.Previous.Y, valrange);
      val1 = ValueAtY(moveInfo.Current.Y, valrange);
      double dval = val1 - val0;

      // valrange2 is never constructed, so the language requires both Start and End to be assigned
      // before it can be stored.
      DisplayValueRange valrange2;
      valrange2.Start = valrange.Start - dval;
      valrange2.End = valrange.End - dval;
      DisplayRanges.ValueRanges[DisplayYAxis.Left] = valrange2;

      // Value axis - right:
      valrange = DisplayRanges.ValueRanges[DisplayYAxis.Right];

      val0 = ValueAtY(moveInfo.Previous.Y, valrange);
      val1 = ValueAtY(moveInfo.Current.Y, valrange);
      dval = val1 - val0;

      valrange2.Start = valrange.Start - dval;
      valrange2.End = valrange.End - dval;
      DisplayRanges.ValueRanges[DisplayYAxis.Right] = valrange2;
    }

    /// <summary>
    /// Zooms by moving each edge of the touch rectangle separately. Spreading the fingers moves the
    /// left edge to an earlier time and the right edge to a later one, which raises From and lowers
    /// Until, so the view narrows. The value ends move by ZoomFactorY times their finger deltas,
    /// while time is not scaled.
    /// </summary>
    public void ApplyZoom()
    {
      TouchZoomInfo zoomInfo = Touch.GetZoomInfos();

      // Zeit:
      S104 t1 = TimeAtX(zoomInfo.Previous.Left, DisplayRanges.From, DisplayRanges.Until);
      S104 t2 = TimeAtX(zoomInfo.Current.Left, DisplayRanges.From, DisplayRanges.Until);
      // Previous minus current: if the left edge moved left to an earlier time, dtime is positive
      // and From moves later.
      long dtime = t1.Ticks - t2.Ticks;

      S104 from = new S104(DisplayRanges.From.Ticks + dtime);

      t1 = TimeAtX(zoomInfo.Previous.Right, DisplayRanges.From, DisplayRanges.Until);
      t2 = TimeAtX(zoomInfo.Current.Right, DisplayRanges.From, DisplayRanges.Until);
      dtime = t2.Ticks - t1.Ticks;

      S104 until = new S104(DisplayRanges.Until.Ticks - dtime);

      DisplayRanges.From = from;
      DisplayRanges.Until = until;

      // Value axis - left:
      double val0, val1, deltaVal;
      DisplayValueRange valrange = DisplayRanges.ValueRanges[DisplayYAxis.Left];

      val0 = ValueAtY(zoomInfo.Previous.Top, valrange);
      val1 = ValueAtY(zoomInfo.Current.Top, valrange);
      deltaVal = val1 - val0;

      DisplayValueRange valrange2;
      // If the top edge moved up, val1 exceeds val0 and End drops. Example: with factor 2, a rise
      // of 0.5 value units lowers End by 1.
      valrange2.End = valrange.End - ZoomFactorY * deltaVal;

      val0 = ValueAtY(zoomInfo.Previous.Bottom, valrange);
      val1 = ValueAtY(zoomInfo.Current.Bottom, valrange);
      // The sign is reversed compared with the top edge, so a bottom edge moving down raises
      // Start, which mirrors the top edge.
      deltaVal = val0 - val1;

      valrange2.Start = valrange.Start + ZoomFactorY * deltaVal;

      DisplayRanges.ValueRanges[DisplayYAxis.Left] = valrange2;

      // Value axis - right:
      valrange = DisplayRanges.ValueRanges[DisplayYAxis.Right];

      val0 = ValueAtY(zoomInfo.Previous.Top, valrange);
      val1 = ValueAtY(zoomInfo.Current.Top, valrange);
      deltaVal = val1 - val0;

      valrange2.End = valrange.End - ZoomFactorY * deltaVal;

      val0 = ValueAtY(zoomInfo.Previous.Bottom, valrange);
      val1 = ValueAtY(zoomInfo.Current.Bottom, valrange);
      deltaVal = val0 - val1;

      valrange2.Start = valrange.Start + ZoomFactorY * deltaVal;

      DisplayRanges.ValueRanges[DisplayYAxis.Right] = valrange2;
    }

    /// <summary>
    /// Builds X ticks at whole multiples of a step width, counted from midnight of the start date,
    /// across left..right. The usable width is widened by half a label on each side and clamped to
    /// the area, because labels are centred on their ticks.
    /// </summary>
    public List<XAxisStep> CalculateXAxisSteps(bool milliseconds, SKRect area, float left, float right)
    {
      List<XAxisStep> list = new List<XAxisStep>();

      S104 time1 = DisplayRanges.From;
      S104 time2 = DisplayRanges.Until;
      long dtime = time2.Ticks - time1.Ticks;

      double xwidth = right - left;
      float stepwidth = TimeTextWidth;
      double width = Math.Min(area.Right, right + stepwidth / 2.0f) - Math.Max(area.Left, left - stepwidth / 2.0f);

      // For an empty or reversed time range, no measured label width, or no room, one tick is
      // placed at the midpoint time in the middle of left..right.
      if ((time1 >= time2) || (stepwidth.CompareTo(0) <= 0) || (width.CompareTo(0.0) <= 0))
      {
        XAxisStep tstep = new XAxisStep();
        tstep.Time = new S104(Math.Min(time1.Ticks, time2.Ticks) + (Math.Abs(dtime) / 2));
        tstep.X = (float)(xwidth / 2.0) + left;
        tstep.UpdateText(milliseconds);
        list.Add(tstep);
        return list;
      }

      // Get the number of time steps and the step width:
      long steps = 0;
      long stepwidthtime = 1;
      // Takes the first spacing whose label count times the label width is below the width.
      // Example: dtime 100000, width 600, label 120: 10000 gives 10 steps (1200), 20000 gives 5
      // (600, not below 600), and 50000 gives 2 (240), so 50000 is chosen.
      for (int i = 0; i < this.stepwidthtime.Length; i++)
      {
        stepwidthtime = this.stepwidthtime[i];
        steps = dtime / stepwidthtime;
        if ((steps * stepwidth) < width)
        {
          break;
        }
      }
      // When even the largest candidate is too dense, the label count that fits is used instead
      // and the spacing is truncated to whole multiples of seven days.
      if ((steps * stepwidth) >= width)
      {
        steps = (long)Math.Floor(width / stepwidth);
        stepwidthtime = (long)Math.Truncate(dtime / (double)steps / (7L * Intervals.Day.Ticks));
        stepwidthtime *= 7L * Intervals.Day.Ticks;
      }

      // Make the ticks, where to paint the lines and texts:
      S104 time0 = new S104(0);
      // Aligns the first tick: start at midnight, round the offset down to a step multiple, then
      // step forward past time1. Example: time1 = midnight+12345 with step 5000 gives
      // midnight+10000, which is too early, so the first tick is midnight+15000.
      time0.DateTime = time1.DateTime.Date;
      long dtime0 = time1.Ticks - time0.Ticks;
      dtime0 /= stepwidthtime;
      dtime0 *= stepwidthtime;
      time0.Ticks += dtime0;
      while (time0 < time1)
      {
        time0.Ticks += stepwidthtime;
      }

      S104 T1 = new S104(time2.Ticks);
      S104 T0 = new S104(time0.Ticks);
      // Ticks continue up to and including time2, and each X is interpolated linearly between left
      // and right.
      while (T0 <= T1)
      {
        XAxisStep tstep = new XAxisStep();
        tstep.Time = T0;
        tstep.X = (float)(xwidth / dtime * (T0.Ticks - time1.Ticks)) + left;
        tstep.UpdateText(milliseconds);
        list.Add(tstep);
        T0.Ticks += stepwidthtime;
      }

      return list;
    }

    /// <summary>
    /// Builds Y ticks for a channel's value range between the pixel rows top and bottom. It returns
    /// an empty list without a channel, and a single centred tick with 3 decimals for a zero or
    /// very narrow range.
    /// </summary>
    public List<YAxisStep> CalculateYAxisSteps(Channel channel, DisplayYAxis axis, SKPaint pen, float top, float bottom)
    {
      List<YAxisStep> list = new List<YAxisStep>();

      if (channel == null)
      {
        return list;
      }

      YAxisStep avalue;
      DisplayValueRange valuerange = DisplayRanges.ValueRanges[axis];
      if (object.Equals(valuerange.Width, 0.0))
      {
        avalue = new YAxisStep();
        avalue.Value = valuerange.Start;
        avalue.Y = ((bottom - top) / 2.0f) + top;
        avalue.Text = channel.ValToText(avalue.Value, 3);
        list.Add(avalue);
        return list;
      }
      if (valuerange.Width < 0.001)
      {
        avalue = new YAxisStep();
        avalue.Value = valuerange.Start + valuerange.Width / 2.0;
        avalue.Y = ((bottom - top) / 2.0f) + top;
        avalue.Text = channel.ValToText(avalue.Value, 3);
        list.Add(avalue);
        return list;
      }

      // ydelta is the value span of one label slot, with a slot 1.2 text sizes tall. Example: a
      // 300 px span with text size 16 gives 15.625 slots, so a range width of 100 gives ydelta
      // 6.4.
      double textheight = 1.2 * pen.TextSize;
      double ydelta = (bottom - top) / textheight;
      ydelta = valuerange.Width / ydelta;

      double stepwidth0 = 0.00001;
      double stepwidth = 0.0001;
      // Searches 1, 2, 2.5 and 5 times 10^n upward from 0.0001 for the smallest step at least
      // ydelta. In the example, 1, 2, 2.5 and 5 are too small and 10 is taken. Steps are never
      // finer than 0.001.
      do
      {
        stepwidth0 *= 10;
        for (int i = 0; i < 4; i++)
        {
          stepwidth = stepwidthfactors[i] * stepwidth0;
          if (ydelta <= stepwidth)
          {
            break;
          }
        }
      } while (ydelta > stepwidth);
      if (stepwidth < 0.001)
      {
        stepwidth = 0.001;
      }

      // Takes as decimals the fewest that show the step exactly, working in thousandths: 10 gives
      // 10000, so 0 decimals; 2.5 gives 2500, so 1; 0.25 gives 250, so 2.
      long stepvalue = (long)Math.Round(stepwidth * 1000);
      int decimals = 3;
      if ((stepvalue % 1000) == 0)
      {
        decimals = 0;
      }
      else if ((stepvalue % 100) == 0)
      {
        decimals = 1;
      }
      else if ((stepvalue % 10) == 0)
      {
        decimals = 2;
      }

      // Walks up from Start one unit in the last shown decimal at a time until the value is a step
      // multiple (fraction near 0 or 1) or reaches End. Example: Start 3.7 with step 10 and 0
      // decimals goes 5, 6, 7, 8, 9, 10.
      double value = valuerange.Start;
      double r = Math.Abs(value / stepwidth);
      r -= Math.Truncate(r);
      while ((r > 0.001) && (r < 0.99) && (value < valuerange.End))
      {
        value = Math.Round(value * Math.Pow(10, decimals) + 1) / Math.Pow(10, decimals);
        r = Math.Abs(value / stepwidth);
        r -= Math.Truncate(r);
      }
      // k is pixels per value unit. The do-while always emits at least one tick, then adds steps
      // while the value stays within End.
      double k = (bottom - top) / valuerange.Width;
      do
      {
        YAxisStep vvalue = new YAxisStep();
        vvalue.Value = value;
        vvalue.Y = (float)(bottom - (k * (value - valuerange.Start)));
        vvalue.Text = channel.ValToText(vvalue.Value, decimals);
        list.Add(vvalue);
        value += stepwidth;
      } while (value <= valuerange.End);

      return list;
    }

    public void PaintTitle(SKCanvas canvas, SKPaint pen, SKRect area, SKRect margin, int linecount)
    {
      canvas.Save();
      SKRect titlearea = new SKRect(
        area.Left + margin.Left, area.Top,
        area.Right - margin.Right, area.Top + margin.Top);
      canvas.ClipRect(titlearea);

      string titleline;
      switch (linecount)
      {
        case 1:
          titleline = "";
          if (LeftChannel != null)
          {
            titleline = LeftChannel.NameAndUnit("");
          }
          if (RightChannel != null)
          {
            titleline = RightChannel.NameAndUnit("");
          }
          DrawTitleLine(titleline, 0, 0, canvas, pen, titlearea);
          break;
        case 2:
          if (LeftChannel != null)
          {
            titleline = LeftChannel.NameAndUnit("");
            DrawTitleLine(titleline, 0, -1, canvas, pen, titlearea);
          }
          if (RightChannel != null)
          {
            titleline = RightChannel.NameAndUnit("");
            DrawTitleLine(titleline, 1, 1, canvas, pen, titlearea);
          }
          break;
      }

      canvas.Restore();
    }

    /// <summary>
    /// Shrinks the shared pen's text size so the line takes at most 90% of the area width, and
    /// restores it at the end so later drawing with the pen is unaffected. Example: 500 px text in
    /// a 400 px area at size 16 becomes 16*360/500 = 11.52.
    /// </summary>
    private void DrawTitleLine(string titleline, int lineindex, int side,
      SKCanvas canvas, SKPaint pen, SKRect area)
    {
      float textsizeold = pen.TextSize;
      float width = pen.MeasureText(titleline);
      if (width > 0.90f * area.Width)
      {
        pen.TextSize = 0.90f * area.Width * pen.TextSize / width;
      }
      SKRect textbounds = new SKRect();
      pen.MeasureText(titleline, ref textbounds);
      SKPoint p = new SKPoint();
      // Side 0 or any unknown value centres the text; -1 aligns it left with up to a 4 px inset; 1
      // aligns it right 4 px from the edge.
      switch (side)
      {
        default:
        case 0:
          p.X = area.Left + (area.Width - textbounds.Width) / 2.0f;
          break;
        case -1:
          p.X = area.Left + Math.Min(4, (area.Width - textbounds.Width) / 2.0f);
          break;
        case 1:
          p.X = area.Left + Math.Max(0, area.Width - textbounds.Width - 4);
          break;
      }
      // textbounds.Top lies above the baseline and is negative, so subtracting it puts the top of
      // the glyphs at the offset. The second line moves down by the unshrunk text size plus 8.
      if (lineindex == 1) p.Y = 8 + textsizeold - textbounds.Top;
      else p.Y = 4 - textbounds.Top;
      canvas.DrawText(titleline, p, pen);
      pen.TextSize = textsizeold;
    }

    /// <summary>
    /// Draws the time axis line along the top of the bottom margin, between the side margins. Each
    /// tick gets a 4 px mark, the date centred 8 px below and the time one text size further down.
    /// The clip spans the full width, so labels at the edges can reach into the side margins.
    /// </summary>
    public void PaintTimeLine(SKCanvas canvas, SKPaint pen, SKRect area, SKRect margin)
    {
      canvas.Save();
      SKRect timearea = new SKRect(area.Left, area.Bottom - margin.Bottom, area.Right, area.Bottom);
      canvas.ClipRect(timearea);
      SKPoint p0 = new SKPoint(area.Left + margin.Left, timearea.Top);
      SKPoint p1 = new SKPoint(area.Right - margin.Right, timearea.Top);
      canvas.DrawLine(p0, p1, pen);
      if (TimeSteps != null)
      {
        SKRect textbounds = new SKRect();
        foreach (XAxisStep step in TimeSteps)
        {
          p0.X = step.X;
          p0.Y = timearea.Top;
          p1.X = step.X;
          p1.Y = timearea.Top + 4;
          canvas.DrawLine(p0, p1, pen);
          pen.MeasureText(step.DateText, ref textbounds);
          p0.X = step.X - textbounds.MidX;
          p0.Y = timearea.Top + 8 - textbounds.Top;
          canvas.DrawText(step.DateText, p0, pen);
          pen.MeasureText(step.TimeText, ref textbounds);
          p0.X = step.X - textbounds.MidX;
          p0.Y = timearea.Top + 12 + pen.TextSize - textbounds.Top;
          canvas.DrawText(step.TimeText, p0, pen);
        }
      }
      canvas.Restore();
    }

    /// <summary>
    /// Draws the left value axis in the left margin strip above the bottom margin. Labels are
    /// right-aligned 8 px from the axis and centred on their tick through textbounds.MidY. They are
    /// drawn only when their vertical extent overlaps the strip.
    /// </summary>
    public void PaintLeftAxis(SKCanvas canvas, SKPaint pen, SKRect area, SKRect margin)
    {
      canvas.Save();
      SKRect valuearea = new SKRect(area.Left, area.Top, area.Left + margin.Left, area.Bottom - margin.Bottom);
      canvas.ClipRect(valuearea);
      SKPoint p0 = new SKPoint(valuearea.Right - 1, area.Top + margin.Top);
      SKPoint p1 = new SKPoint(valuearea.Right, valuearea.Bottom);
      canvas.DrawLine(p0, p1, pen);

      if (LeftSteps != null)
      {
        SKRect textbounds = new SKRect();
        foreach (YAxisStep step in LeftSteps)
        {
          p0.X = valuearea.Right - 4;
          p0.Y = step.Y;
          p1.X = valuearea.Right - 1;
          p1.Y = step.Y;
          canvas.DrawLine(p0, p1, pen);
          pen.MeasureText(step.Text, ref textbounds);
          p0.X = valuearea.Right - 8 - textbounds.Width;
          p0.Y = step.Y - textbounds.MidY;
          p1.Y = step.Y + textbounds.MidY;
          if ((p1.Y >= valuearea.Top) && (p0.Y <= valuearea.Bottom))
          {
            canvas.DrawText(step.Text, p0, pen);
          }
        }
      }

      canvas.Restore();
    }

    /// <summary>
    /// Mirror of PaintLeftAxis for the right margin strip, with labels left-aligned 8 px right of
    /// the axis.
    /// </summary>
    public void PaintRightAxis(SKCanvas canvas, SKPaint pen, SKRect area, SKRect margin)
    {
      SKRect valuearea = new SKRect(area.Right - margin.Right, area.Top, area.Right, area.Bottom - margin.Bottom);
      canvas.Save();
      canvas.ClipRect(valuearea);
      SKPoint p0 = new SKPoint(valuearea.Left, area.Top + margin.Top);
      SKPoint p1 = new SKPoint(valuearea.Left, valuearea.Bottom);
      canvas.DrawLine(p0, p1, pen);

      if (RightSteps != null)
      {
        SKRect textbounds = new SKRect();
        foreach (YAxisStep step in RightSteps)
        {
          p0.X = valuearea.Left;
          p0.Y = step.Y;
          p1.X = valuearea.Left + 4;
          p1.Y = step.Y;
          canvas.DrawLine(p0, p1, pen);
          pen.MeasureText(step.Text, ref textbounds);
          p0.X = valuearea.Left + 8;
          p0.Y = step.Y - textbounds.MidY;
          p1.Y = step.Y + textbounds.MidY;
          if ((p1.Y >= valuearea.Top) && (p0.Y <= valuearea.Bottom))
          {
            canvas.DrawText(step.Text, p0, pen);
          }
        }
      }

      canvas.Restore();
    }

    public void PaintGraphBackground(SKCanvas canvas, SKRect area)
    {
      canvas.Save();
      canvas.ClipRect(area);

      SKPaint pen = new SKPaint
      {
        Color = SKColors.White,
        Style = SKPaintStyle.Fill
      };
      canvas.DrawRect(area, pen);

      canvas.Restore();
    }

    /// <summary>
    /// Draws hairline grid lines (stroke width 0): vertical lines at the time ticks, and horizontal
    /// lines at the left axis ticks, or at the right axis ticks when the left list is empty.
    /// </summary>
    public void PaintGrid(SKCanvas canvas, SKRect area)
    {
      canvas.Save();
      canvas.ClipRect(area);

      SKPaint pen = new SKPaint
      {
        Style = SKPaintStyle.Stroke,
        Color = Color.LightGray.ToSKColor(),
        StrokeWidth = 0
      };

      if (TimeSteps != null)
      {
        foreach (XAxisStep step in TimeSteps)
        {
          canvas.DrawLine(step.X, area.Top, step.X, area.Bottom, pen);
        }
      }
      if ((LeftSteps != null) && (LeftSteps.Count > 0))
      {
        foreach (YAxisStep step in LeftSteps)
        {
          canvas.DrawLine(area.Left, step.Y, area.Right, step.Y, pen);
        }
      }
      else if ((RightSteps != null) && (RightSteps.Count > 0))
      {
        foreach (YAxisStep step in RightSteps)
        {
          canvas.DrawLine(area.Left, step.Y, area.Right, step.Y, pen);
        }
      }
      canvas.Restore();
    }

    /// <summary>
    /// Pixel x and label of one time mark that falls in the visible time range.
    /// </summary>
    private class PaintTimeMarkInfo
    {
      public string Text = "";
      public float X = -1;
    }

    /// <summary>
    /// Draws numbered time marks. Enabled and available marks are mapped into the area inside the
    /// margins, those outside it are dropped, and the rest are sorted by x. Labels go into the top
    /// margin strip with connector lines down to their x, and light vertical lines are then drawn
    /// through the graph area.
    /// </summary>
    public void PaintTimeMarks(SKCanvas canvas, SKRect area, SKRect margin, float textsize, List<TestTimeMark> timemarks)
    {
      if (timemarks == null)
      {
        return;
      }

      // area is the total area, that might used.
      // gotarea is the total area without the left margin.
      // textarea is the area of the time marks and the lines:
      SKRect textarea = new SKRect(
        area.Left, area.Top,
        area.Right, area.Top + margin.Top);
      SKRect gotarea = new SKRect(
        area.Left + margin.Left, area.Top + margin.Top,
        area.Right - margin.Right, area.Bottom - margin.Bottom);

      S104 t1 = DisplayRanges.From;
      S104 t2 = DisplayRanges.Until;
      long dtime = t2.Ticks - t1.Ticks;

      float xfactor = (dtime == 0) ? 0 : (gotarea.Width / dtime);
      SKPoint p0 = new SKPoint();
      SKPoint p1 = new SKPoint();
      SKPaint pen = new SKPaint
      {
        Style = SKPaintStyle.Fill,
        Color = Color.Black.ToSKColor(),
        TextSize = textsize,
        StrokeWidth = 1
      };
      SKPaint pengrid = new SKPaint
      {
        Style = SKPaintStyle.Stroke,
        Color = Color.LightGray.ToSKColor(),
        StrokeWidth = 0
      };

      float x;
      List<PaintTimeMarkInfo> list = new List<PaintTimeMarkInfo>();
      foreach (TestTimeMark mark in timemarks)
      {
        if (mark.Available && mark.Enabled)
        {
          long t = mark.Time.Ticks;
          // xfactor is 0 for an empty time range, which places every mark at the left edge.
          x = (float)Math.Round(xfactor * (t - t1.Ticks)) + gotarea.Left;
          if ((x.CompareTo(gotarea.Left) >= 0) && (x.CompareTo(gotarea.Right) <= 0))
          {
            list.Add(new PaintTimeMarkInfo { X = x, Text = mark.Number.ToString() });
          }
        }
      }
      list.Sort((PaintTimeMarkInfo item1, PaintTimeMarkInfo item2) => { return item1.X.CompareTo(item2.X); });

      canvas.Save();
      canvas.ClipRect(textarea);
      float left = area.Left;
      SKRect textbounds = new SKRect();
      for (int i = 0; i < list.Count; i++)
      {
        PaintTimeMarkInfo info = list[i];
        pen.MeasureText(info.Text, ref textbounds);
        p0.X = info.X - textbounds.MidX;
        // Keeps labels from overlapping by pushing each one right of the previous label's end plus
        // 4 px. Example: a label at 95 that is 10 wide sets left to 109, so a mark at 102 has its
        // label moved to 109. Its connector then slants from under the label to x 102.
        if (p0.X.CompareTo(left) < 0.0)
        {
          p0.X = left;
        }
        p0.Y = textarea.Top + 4 - textbounds.Top;
        canvas.DrawText(info.Text, p0, pen);
        left = p0.X + textbounds.Width + 4;
        p0.X += textbounds.MidX;
        p0.Y = textarea.Top + 4 + pen.TextSize;
        p1.X = info.X;
        p1.Y = textarea.Bottom;
        canvas.DrawLine(p0, p1, pen);
      }
      canvas.Restore();

      // paint grid lines:
      canvas.Save();
      canvas.ClipRect(gotarea);
      for (int i = 0; i < list.Count; i++)
      {
        PaintTimeMarkInfo info = list[i];
        p0 = new SKPoint(info.X, gotarea.Top);
        p1 = new SKPoint(info.X, gotarea.Bottom);
        canvas.DrawLine(p0, p1, pengrid);
      }
      canvas.Restore();
    }

    /// <summary>
    /// Draws one channel as a polyline over records i1..i2 using the precomputed mapping in info.
    /// An empty record, an empty value or a NaN ends the line, and the next valid point starts with
    /// a zero-length line, which acts as a dot.
    /// </summary>
    public void PaintGraph(SKCanvas canvas, SKPaint pen,
                                  SKRect area, PaintGraphInfo info, Channel channel, MeasRecords measrecords)
    {
      canvas.Save();
      canvas.ClipRect(area);

      bool paint = false;
      SKPoint p0 = new SKPoint(0, 0);
      SKPoint p1 = new SKPoint(0, 0);
      SKRect area0 = new SKRect(0, 0, 0, 0);

      for (int i = info.i1; i <= info.i2; i++)
      {
        MeasRecord rec = measrecords[i];
        double value = channel.AdjustValue(rec.GetVal(info.channelindex));
        if (rec.IsEmpty
           || rec.IsEmptyValue(info.channelindex)
           || double.IsNaN(value))
        {
          paint = false;
          continue;
        }
        long t = rec.Time.Ticks;
        // x is rounded to whole pixels so that samples landing in the same pixel column can be
        // detected exactly.
        p1.X = (float)Math.Round(info.xincrease * (t - info.tstart)) + info.xstart;
        p1.Y = info.ybottom - (float)(info.yfactor * (value - info.valrange.Start));
        if (paint)
        {
          // Within one pixel column a line is drawn only when the new point goes above or below
          // the extent already drawn there (area0), which skips segments that would be hidden
          // anyway.
          if (p0.X != p1.X)
          {
            canvas.DrawLine(p0, p1, pen);
            area0 = new SKRect(p1.X, p1.Y, p1.X, p1.Y);
          }
          else
          {
            if (p1.Y < area0.Top)
            {
              canvas.DrawLine(p0, p1, pen);
              area0.Top = p1.Y;
            }
            if (p1.Y > area0.Bottom)
            {
              canvas.DrawLine(p0, p1, pen);
              area0.Bottom = p1.Y;
            }
          }
        }
        else
        {
          canvas.DrawLine(p1, p1, pen);
          area0 = new SKRect(p1.X, p1.Y, p1.X, p1.Y);
        }

        paint = !rec.IsEmptyValue(info.channelindex);
        p0 = p1;
      }
      canvas.Restore();
    }

    /// <summary>
    /// Clears the screen canvas and paints over its full pixel size with TextSize; Canvas must be
    /// set.
    /// </summary>
    public void PaintSurface(SKCanvas canvas, MeasRecords measrecords, List<TestTimeMark> timemarks = null)
    {
      canvas.Clear();
      SKSize canvassize = Canvas.CanvasSize;
      SKRect area = new SKRect(0, 0, canvassize.Width, canvassize.Height);
      PaintGraphic(canvas, area, TextSize, measrecords, timemarks);
    }

    public void PaintGraphic(SKCanvas canvas, PrintArea printarea, float textsize, MeasRecords measrecords, List<TestTimeMark> timemarks = null)
    {
      SKRect area = new SKRect(printarea.Left, printarea.Top, printarea.Right, printarea.Bottom);
      PaintGraphic(canvas, area, textsize, measrecords, timemarks);
    }

    /// <summary>
    /// Does nothing if the area is 2 px or less in either direction, or if there are no records.
    /// The order of the steps matters: the vertical insets come before the Y ticks, the Y label
    /// widths decide the side margins, and the X ticks need ValueArea's left and right.
    /// </summary>
    public void PaintGraphic(SKCanvas canvas, SKRect area, float textsize, MeasRecords measrecords, List<TestTimeMark> timemarks = null)
    {
      if ((area.Width <= 2) || (area.Height <= 2))
      {
        return; // not enough space
      }

      if ((measrecords == null) || (measrecords.Count == 0))
      {
        return;
      }

      SKPaint pen = new SKPaint
      {
        Style = SKPaintStyle.Fill,
        Color = Color.Black.ToSKColor(),
        TextSize = textsize,
        StrokeWidth = 1
      };
      SKRect marginArea = new SKRect(0, 0, 0, 0);
      SKRect marginTotal = new SKRect(0, 0, 0, 0);

      bool showtimemarks = ShowTimeMarks && (timemarks != null) && (timemarks.Count > 0);

      // The top margin leaves room for the time mark labels when they are shown, and is 8 px
      // otherwise.
      marginTotal.Top = showtimemarks ? (pen.TextSize + 8) : 8;

      // Room for the date and time label lines under the axis, matching the 8 and 12 px offsets in
      // PaintTimeLine.
      marginTotal.Bottom = 2 * pen.TextSize + 12;
      if (TimeWithMilliseconds)
      {
        // The current time is only sample text for measuring the widest label in the current
        // culture's long time (plus milliseconds) and short date formats.
        TimeTextWidth = pen.MeasureText(DateTime.Now.ToString("T") + "." + DateTime.Now.ToString("fff"));
      }
      else
      {
        TimeTextWidth = pen.MeasureText(DateTime.Now.ToString("T"));
      }
      TimeTextWidth = Math.Max(TimeTextWidth, pen.MeasureText(DateTime.Now.ToString("d")));
      TimeTextWidth += 16;
      // Half a text size is inset at top and bottom so labels centred on the end ticks stay inside
      // the plot.
      marginArea.Top = area.Top + marginTotal.Top + pen.TextSize / 2;
      marginArea.Bottom = area.Bottom - marginTotal.Bottom - pen.TextSize / 2;
      marginTotal.Left = 0;
      LeftSteps = CalculateYAxisSteps(LeftChannel, DisplayYAxis.Left, pen, marginArea.Top, marginArea.Bottom);
      if (LeftChannel != null)
      {
        foreach (YAxisStep step in LeftSteps)
        {
          marginTotal.Left = Math.Max(marginTotal.Left, pen.MeasureText(step.Text));
        }
        marginTotal.Left += 12;
      }
      // At least half a time label wide, so a time label centred on the edge tick fits.
      marginTotal.Left = Math.Max(marginTotal.Left, TimeTextWidth / 2.0f);
      marginArea.Left = area.Left + marginTotal.Left;
      // ValueArea keeps the unrounded margin, while GraphArea uses the margin rounded up on the
      // left and down on the right.
      marginTotal.Left = (float)Math.Ceiling(marginTotal.Left);

      marginTotal.Right = 0;
      RightSteps = CalculateYAxisSteps(RightChannel, DisplayYAxis.Right, pen, marginArea.Top, marginArea.Bottom);
      if (RightChannel != null)
      {
        foreach (YAxisStep step in RightSteps)
        {
          marginTotal.Right = Math.Max(marginTotal.Right, pen.MeasureText(step.Text));
        }
        marginTotal.Right += 12;
      }
      marginTotal.Right = Math.Max(marginTotal.Right, TimeTextWidth / 2.0f);
      marginArea.Right = area.Right - marginTotal.Right;
      marginTotal.Right = (float)Math.Floor(marginTotal.Right);

      ValueArea = marginArea;
      GraphArea = new SKRect(area.Left + marginTotal.Left, area.Top + marginTotal.Top,
                              area.Right - marginTotal.Right, area.Bottom - marginTotal.Bottom);

      TimeSteps = CalculateXAxisSteps(TimeWithMilliseconds, area, ValueArea.Left, ValueArea.Right);

      PaintTimeLine(canvas, pen, area, marginTotal);
      if (LeftChannel != null)
      {
        PaintLeftAxis(canvas, pen, area, marginTotal);
      }
      if (RightChannel != null)
      {
        PaintRightAxis(canvas, pen, area, marginTotal);
      }

      PaintGraphBackground(canvas, GraphArea);

      if (ShowGrid)
      {
        PaintGrid(canvas, GraphArea);
      }

      if (showtimemarks)
      {
        PaintTimeMarks(canvas, area, marginTotal, textsize, timemarks);
      }

      // One info object serves both channels; only the channel index, value range and y factor
      // change between them.
      PaintGraphInfo info = new PaintGraphInfo { t1 = DisplayRanges.From, t2 = DisplayRanges.Until };
      info.dt = info.t2.Ticks - info.t1.Ticks;
      info.tstart = info.t1.Ticks;
      info.x1 = ValueArea.Left;
      info.x2 = ValueArea.Right;
      info.xincrease = (info.dt == 0) ? 0 : (info.x2 - info.x1) / info.dt;
      info.xstart = ValueArea.Left;
      // Widens the index range from IndexOf by one record on each side, clamped to valid indices,
      // so segments that cross the left or right edge are still drawn and then clipped.
      info.i1 = Math.Max(measrecords.IndexOf(info.t1, true) - 1, 0);
      info.i2 = Math.Min(measrecords.IndexOf(info.t2, true) + 1, measrecords.Count - 1);
      info.ybottom = ValueArea.Bottom;

      // Left graph:
      if (LeftChannel != null)
      {
        info.channelindex = LeftChannel.MeasRecIndex;
        info.valrange = DisplayRanges.ValueRanges[DisplayYAxis.Left];
        // A zero-width value range gives yfactor 0, which puts every point of that channel on the
        // bottom line.
        info.yfactor = object.Equals(info.valrange.Width, 0.0) ? 0 : ValueArea.Height / info.valrange.Width;
        pen.Color = LeftColor.ToSKColor();
        PaintGraph(canvas, pen, GraphArea, info, LeftChannel, measrecords);
      }

      // Right graph:
      if (RightChannel != null)
      {
        info.channelindex = RightChannel.MeasRecIndex;
        info.valrange = DisplayRanges.ValueRanges[DisplayYAxis.Right];
        info.yfactor = object.Equals(info.valrange.Width, 0.0) ? 0 : ValueArea.Height / info.valrange.Width;
        pen.Color = RightColor.ToSKColor();
        PaintGraph(canvas, pen, GraphArea, info, RightChannel, measrecords);
      }
    }

    /// <summary>
    /// Lays out legend entries left to right from the top of the print area. Each row begins by
    /// advancing top by the font spacing, so top is the baseline of the current row. An entry wraps
    /// to a new row when its title would pass the right edge. Returns the height used, plus one
    /// more line when spacingline is set.
    /// </summary>
    public float PaintLegend(SKCanvas canvas, List<LegendInfo> infos, PrintArea printarea, float textsize,
      bool spacingline = true)
    {
      SKRect area = new SKRect(printarea.Left, printarea.Top, printarea.Right, printarea.Bottom);
      canvas.Save();
      canvas.ClipRect(area);
      SKPaint pen = new SKPaint
      {
        Style = SKPaintStyle.Fill,
        Color = Color.Black.ToSKColor(),
        TextSize = textsize,
        StrokeWidth = 1
      };

      SKPaint brush = null;
      SKRect textbounds = new SKRect();
      // The dot radius is half the height of "o", so the dot matches lowercase letter height.
      pen.MeasureText("o", ref textbounds);
      SKPoint p;
      float radius = textbounds.Height / 2;
      float top = area.Top;
      float left = area.Left;
      for (int i = 0; i < infos.Count; i++)
      {
        LegendInfo info = infos[i];
        pen.MeasureText(info.Title, ref textbounds);
        if ((i == 0) || ((left + textbounds.Width) > area.Right))
        {
          top += pen.FontSpacing;
          left = area.Left;
        }
        // SKColor.Empty marks an entry with no dot; otherwise the dot is drawn resting on the
        // baseline, followed by a 4 px gap.
        if (!info.Color.Equals(SKColor.Empty))
        {
          brush = new SKPaint
          {
            Style = SKPaintStyle.Fill,
            Color = info.Color
          };
          canvas.DrawOval(left + radius, top - radius, radius, radius, brush);
          left += 2 * radius + 4;
        }
        p = new SKPoint(left, top);
        canvas.DrawText(info.Title, p, pen);
        left += textbounds.Width + 8;
      }

      if (spacingline)
      {
        top += pen.FontSpacing;
      }

      canvas.Restore();
      return top - area.Top;
    }
  }
}

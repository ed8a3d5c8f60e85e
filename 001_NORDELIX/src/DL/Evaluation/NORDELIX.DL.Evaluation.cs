using System;
using Xamarin.Forms;

namespace NORDELIX.DL.Evaluation
{
	/// <summary>
	/// Sets where the evaluation view is placed in the data.
	/// </summary>
	public enum Mode
	{
		Standard = 0,   // merged Measuring Parameters
		Online,         // at the position of the newest values
		Protocol,       // at the position of the instrument logbook
	}

	public enum Page
	{
		Table = 0,
		Graphic,
		TableAndGraphic,
		Protocol,
		LimitViolations,
	}

	public enum ChapterKind
	{
		None   = 0,    // none chapter
		Range  = 1,    // complete page with range bar
		Past   = 2,    // passed days / day without range bar
		Current= 3,    // just used with online data
	}

	public enum ChartPosition
	{
		Auto   = 0,
		Left   = 1,
		Right  = 2,
		Top    = 3,
		Bottom = 4,
	}

	public enum OnlineRangeMode
	{
		Timeline,
		ValueCount,
		Unlimited
	}

	/// <summary>
	/// All is 0x0007, all three origin bits together.
	/// </summary>
	[Flags]
	public enum Origin
	{
		None = 0,
		Device     = 0x0001,
		Calculated = 0x0002,
		Linked     = 0x0004,
		All        = Device + Calculated + Linked
	}

	[Flags]
	public enum GraphicFlags : ushort
	{
		None        = 0,
		Title       = 0x0001,
		HeadLines   = 0x0002,
		HorizGrid   = 0x0004,
		VertGrid    = 0x0008,
		/// <summary>
		/// Grid is 0x000C, HorizGrid and VertGrid together.
		/// </summary>
		Grid        = 0x000C,
		Legend      = 0x0010,
		LegendSide  = 0x0020,
		TimeMarks   = 0x0040,
		ValueBox    = 0x0100,
		TimeMarker  = 0x0200,
		Crosshair   = 0x0400,
		StatusBar   = 0x0800,
	}


	[Flags]
	public enum TableFlags : ushort
	{
		None       = 0,
		Title      = 0x0001,
		Info       = 0x0002,
		HeadLines  = 0x0004,
		Min        = 0x0010,
		Max        = 0x0020,
		Med        = 0x0040,
		Delta      = 0x0080,
	}

	[Flags]
	public enum CommonFlags : ushort
	{
		None        = 0,
		Milliseconds = 0x0001,
		RelativeTime = 0x0002,
		AscendingOnline = 0x0004,
	}

	[Flags]
	public enum DisplayYAxis : int
	{
		None = 0,
		Left = 1,
		Left2 = 2,
		Right = 16,
		Right2 = 32,
	}
}

/*
 * A chapter describes one evaluated time range: an ID, its kind, a name, From and Until
 * timestamps, an interval, the display window and attached protocol data. Chapters are built from
 * device time ranges, copied from another chapter, or restored from a fixed 128-byte block through
 * PackedOptions. ChapterList holds them, finds them by ID, merges updates according to origin
 * masks, hands out unused numbers and sorts the all-data chapter first.
 */
using System.Collections.Generic;

using NORDELIX.Sys;
using pwm = NORDELIX.DL.MeasData;
using RD = NORDELIX.DORREVAN.Base.Data;

namespace NORDELIX.DL.Evaluation
{
	/// <summary>
	/// Kapitel
	/// </summary>
	public class Chapter
	{
		public ID ID;
		public ChapterKind Kind;
		public string Name;
		public S104 From, Until;
		public Interval Interval;
		public DisplayRanges DisplayRanges;
		public DORREVAN.Base.Data ProtocolData;

		/// <summary>
		/// Written into byte 0 of PackedOptions; the setter does not read it back.
		/// </summary>
		public readonly int DataVersion = 1;
		
		#region {Constructors}
		/// <summary>
		/// ProtocolData must exist before Reset, because Reset calls its Reset.
		/// </summary>
		public Chapter()
		{
			DisplayRanges = new DisplayRanges();
			ProtocolData = new RD();
			Reset();
		}
		/// <summary>
		/// Device chapters show their whole range at first.
		/// </summary>
		public Chapter(pwm.TimeRange source)
		{
			DisplayRanges = new DisplayRanges();
			ProtocolData = new RD();
			Reset();
			ID.Number = source.ID;
			ID.Origin = Origin.Device;
			Kind = ChapterKind.Range;
			From = source.From;
			Until = source.Until;
			Interval = Intervals.All;
			DisplayRanges.From = source.From;
			DisplayRanges.Until = source.Until;
		}
		/// <summary>
		/// Copies values onto its own new DisplayRanges and ProtocolData instances instead of
		/// taking over the source's objects.
		/// </summary>
		public Chapter(Chapter source)
		{
			DisplayRanges = new DisplayRanges();
			ProtocolData = new RD();
			CopyFrom(source);
		}
		#endregion

		#region [Public Methods]
		/// <summary>
		/// Ticks of -1 mark From and Until as unknown, which GetRecordTitle shows as ?;
		/// DisplayRanges is not reset here.
		/// </summary>
		public void Reset()
		{
			ID.Number = -1;
			ID.Origin = Origin.Device;
			Kind = ChapterKind.None;
			Name = "";
			From = new S104(-1);
			Until = new S104(-1);
			Interval = Intervals.All;
			ProtocolData.Reset();
		}
		/// <summary>
		/// A null source resets the chapter, which leaves DisplayRanges as it is, just as Reset
		/// does.
		/// </summary>
		public void CopyFrom(Chapter source)
		{
			if (source == null)
			{
				Reset();
			}
			else
			{
				ID 			= source.ID;
				Kind		= source.Kind;
				Name 		= source.Name;
				From 		= source.From;
				Until 		= source.Until;
				Interval	= source.Interval;
				DisplayRanges.CopyFrom(source.DisplayRanges);
				ProtocolData.CopyFrom(source.ProtocolData);
			}
		}
		public bool IsAllData 
		{
			get {
				return ID.Equals(Evaluation.ID.AllDataID);
			}
		}
		
		/// <summary>
		/// Only calculated chapters may be removed.
		/// </summary>
		public bool Deletable
		{
			get {
				return ID.Origin == Origin.Calculated;
			}
		}
		/// <summary>
		/// Number 0 gives the all-data text for any origin. Otherwise a set name wins, then Messung
		/// n for device chapters and Zeitbereich n for all others.
		/// </summary>
		public string Title {
			get {
				if (ID.Number == 0)
				{
					return Localization.Text(IDS.AlleDaten, true, "");
				}
				if (Name != "")
				{
					return Name;
				}
				if (ID.Origin == Origin.Device)
				{
					return Localization.Text(IDS.Messung, true, "") + " " + ID.Number.ToString();
				}
				return Localization.Text(IDS.Zeitbereich, true, "") + " " + ID.Number.ToString();
			}
		}
		public string GetRecordTitle(bool msecs = false, bool dorrevan = false)
		{
			if (IsAllData)
			{
				return Localization.Text(IDS.AlleDaten, true, "");
			}
			//Baustelle		
			if (dorrevan)
			{
				// With dorrevan set, the time range is not part of the title.
				return ID.Number.ToString() + " Baustelle";
			}

			// Negative ticks print as ?, and msecs appends a dot and the fff part of the time to
			// each end.
			string vfr = "?";
			if (From.Ticks >= 0)
			{
				vfr = From.ToString("");
				if (msecs)
				{
					vfr = vfr + "." + From.ToString("fff");
				}
			}
			string bis = "?";
			if (Until.Ticks >= 0)
			{
				bis = Until.ToString("");
				if (msecs)
				{
					bis = bis + "." + Until.ToString("fff");
				}
			}
			return Text.Join(": ", Title, Text.Join(" - ", vfr, bis, true), true);
		}
		/// <summary>
		/// Builds a new value on every read; only the all-data ID yields Kind All.
		/// </summary>
		public DL.TimeRange TimeRange 
		{
			get {
				return new DL.TimeRange()
				{
					From = From,
					Until = Until,
					Kind = ID.Equals(Evaluation.ID.AllDataID) ? TimeRangeKind.All : TimeRangeKind.Range
				};
			}
		}
		/// <summary>
		/// Resets the display window to the full chapter range only when the window lies wholly
		/// outside it, either starting after its end or ending before its start. A partial overlap
		/// is kept.
		/// </summary>
		public void ValidateDisplayTimeRanges()
		{
			if ((DisplayRanges.From.Compare(TimeRange.Until) > 0) ||
			    (DisplayRanges.Until.Compare(TimeRange.From) < 0))
			{
				DisplayRanges.From = TimeRange.From;
				DisplayRanges.Until = TimeRange.Until;
			}
		}
		/// <summary>
		/// Fixed 128-byte layout: the version sits at byte 0, and ID number, origin and kind are
		/// Int32 values at 4, 8 and 12. Interval, From, Until and the display From/Until are Int64
		/// values from 16 to 48, followed by start and end doubles for Left, Left2, Right and
		/// Right2 from 56 to 112. Name and ProtocolData are not included.
		/// </summary>
		public DataStruct PackedOptions
		{
			get {
				var data = new DataStruct(128);
				data.Data[0] = Core.RangeByte(DataVersion);
				data.SetInt32(4, ID.Number);
				data.SetInt32(8, (int)ID.Origin);
				data.SetInt32(12, (int)Kind);
				data.SetInt64(16, Interval.Ticks);
				data.SetInt64(24, From.Ticks);
				data.SetInt64(32, Until.Ticks);
				data.SetInt64(40, DisplayRanges.From.Ticks);
				data.SetInt64(48, DisplayRanges.Until.Ticks);
				var dvr = DisplayRanges.GetValueRange(DisplayYAxis.Left);
				data.SetDouble(56, dvr.Start);
				data.SetDouble(64, dvr.End);
				dvr = DisplayRanges.GetValueRange(DisplayYAxis.Left2);
				data.SetDouble(72, dvr.Start);
				data.SetDouble(80, dvr.End);
				dvr = DisplayRanges.GetValueRange(DisplayYAxis.Right);
				data.SetDouble(88, dvr.Start);
				data.SetDouble(96, dvr.End);
				dvr = DisplayRanges.GetValueRange(DisplayYAxis.Right2);
				data.SetDouble(104, dvr.Start);
				data.SetDouble(112, dvr.End);
				return data;
			}
			set {
				// Blocks shorter than 128 bytes are ignored and leave the chapter unchanged.
				if (value.Size >= 128)
				{
					ID.Number = (int)value.GetInt32(4);
					ID.Origin = (Origin)value.GetInt32(8);
					Kind = (ChapterKind)value.GetInt32(12);
					Interval.Ticks = value.GetInt64(16);
					From = new S104(value.GetInt64(24));
					Until = new S104(value.GetInt64(32));
					DisplayRanges.From = new S104(value.GetInt64(40));
					DisplayRanges.Until = new S104(value.GetInt64(48));
					DisplayRanges.UpdateValueRange(DisplayYAxis.Left, value.GetDouble(56), value.GetDouble(64));
					DisplayRanges.UpdateValueRange(DisplayYAxis.Left2, value.GetDouble(72), value.GetDouble(80));
					DisplayRanges.UpdateValueRange(DisplayYAxis.Right, value.GetDouble(88), value.GetDouble(96));
					DisplayRanges.UpdateValueRange(DisplayYAxis.Right2, value.GetDouble(104), value.GetDouble(112));
				}
			}
		}
		#endregion
	}

	//==========================================================================================

	/// <summary>
	/// Liste der Kapitel
	/// </summary>
	public class ChapterList : List<Chapter>
	{
		/// <summary>
		/// Out-of-range indices return Default instead of throwing.
		/// </summary>
		public Chapter GetItem(int Index, Chapter Default = null)
		{
			if ((Index >= 0) && (Index < Count))
			{
				return this[Index];
			}
			return Default;
		}
		/// <summary>
		/// Linear search that returns the first chapter with an equal ID, or null.
		/// </summary>
		public Chapter FindChapter(ID id)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].ID.Equals(id))
				{
					return this[i];
				}
			}
			return null;
		}
		/// <summary>
		/// Hides List.IndexOf(Chapter) for ID lookups and returns -1 when no chapter matches.
		/// </summary>
		public int IndexOf(ID id)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].ID.Equals(id))
				{
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Insert and Update are origin bit masks. An unknown chapter is added as a copy only if
		/// its origin matches Insert, and a known one is overwritten in place only if it matches
		/// Update; e.g. Insert = Calculated drops a new Device chapter.
		/// </summary>
		public void Update(Chapter Source, Origin Insert, Origin Update)
		{
			Chapter ch = FindChapter(Source.ID);
			if (ch == null)
			{
				if ((Source.ID.Origin & Insert) > 0)
				{
					Add(new Chapter(Source));
				}
			}
			else
			{
				if ((Source.ID.Origin & Update) > 0)
				{
					ch.CopyFrom(Source);
				}
			}
		}
		/// <summary>
		/// Returns the lowest number from 1 upward that is not yet used with this origin; e.g. with
		/// 1 and 2 taken it gives 3.
		/// </summary>
		public ID FindFreeID(Origin origin)
		{
			var result = new ID(){Number = 1, Origin = origin};
			while (result.Number < int.MaxValue)
			{
				if (FindChapter(result) == null)
				{
					break;
				}
				++result.Number;
			}
			return result;
		}
		/// <summary>
		/// Puts the all-data chapter first and the rest by ascending From; List.Sort is unstable,
		/// so chapters with equal From values may swap.
		/// </summary>
		public void SortByTime() {
			Sort(
				(item1, item2) => {
					return item1.IsAllData ? (item2.IsAllData ? 0 : -1) : (item2.IsAllData ? 1 : item1.From.Compare(item2.From));
				}
			);
		}
		/// <summary>
		/// Stores the same data reference in every chapter with a matching ID.
		/// </summary>
		public void SetProtocolData(ID id, RD data)
		{
			for (int i = 0; i < Count; ++i)
			{
				if (this[i].ID.Equals(id))
				{
					this[i].ProtocolData = data;
				}
			}
		}
	}
}

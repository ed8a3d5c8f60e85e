/*
 * Holds the evaluation settings for one logger: the channel list, linked-channel groupings,
 * available chapters (time ranges), headlines, annotations and display flags. The constructor
 * builds empty lists, and device data can be loaded later through InitChannels and InitChapters.
 * UpdateLinkedChannelsInfos reads Channels, so it must follow InitChannels. ValidateParameters
 * expects both lists to be filled, because it snaps the stored selections onto existing entries.
 * The Show* properties are thin wrappers that set or clear single bits in TableOptions,
 * GraphicOptions or YAxes, and PrepareTestProtocol builds a protocol for a chapter and may switch
 * the channels' left-axis visibility.
 */
using System;
using System.Collections.Generic;

using NORDELIX.DORREVAN;
using NORDELIX.DORREVAN.Base;
using NORDELIX.Sys;

using NORDELIX.DL.Evaluation.Channels;
using NORDELIX.DL.Evaluation.Chart;


namespace NORDELIX.DL.Evaluation
{
	/// <summary>
	/// Helfer-Klasse zur Verwaltung aller für die Auswertung von Daten relevanten Einstellungen.
	/// <para></para>
	/// Dazu zählen insbesondere:<para></para>
	/// 1. die dem jeweiligen Loggertyp entsprechenden Kanalbeschreibungen, inkl. der Parameter für die grafische Darstellung in verschiedenen Anzeigemodi, sowie einer Übersicht der verschiedenen verbundenen Kanäle.<para></para>
	/// 2. alle für die Darstellung der Einstellungsdialoge relevanten verfügbaren und gültigen Optionen.<para></para>
	/// 3. die in den Einstellungsdialogen vorgenommenen Einstellungen, z.B. die grafischen Darstellungsoptionen.
	/// </summary>
	public class Assistant : Parameters
	{
		#region [Public Variables]
		public Logger Logger;

		public ChannelList Channels;							//Kanalliste mit Verweis auf GroupIndex (Start bei 1)
		/// <summary>
		/// Filled only by UpdateLinkedChannelsInfos, which replaces the whole list on every call.
		/// </summary>
		public List<LinkedChannelsInfo> LinkedChannelsInfos = new List<LinkedChannelsInfo>();
		public ChapterList Chapters;							//Liste der verfügbaren Zeitbereiche, falls im Logger abgelegt
		public MeanIntervals MeanIntervals;						//Zeitintervallauswahlliste für die Ziffern-Aufbereitung
		public OnlineIntervals OnlineIntervals;					//Zeitintervallauswahlliste für die Online-Diagramme
		public HeadLines HeadLines;								//Diagramm-Überschriften
		public Annotations Annotations;							//Grafische Anmerkungen im Diagramm
		#endregion

		#region {Constructor}
		/// <summary>
		/// Starts with no channels and only the all-data chapter; InitChannels and InitChapters can
		/// be called again with device data to fill the lists.
		/// </summary>
		public Assistant(Logger logger)
		{
			Logger = logger;
			MeanIntervals = new MeanIntervals();
			OnlineIntervals = new OnlineIntervals();
			HeadLines = new HeadLines();
			Annotations = new Annotations();
			InitChannels(null);
			InitChapters(null);
		}
		#endregion

		//==========================================================================================

		#region [Public Methods]
		/// <summary>
		/// Stellt sicher, daß die vom Logger-Modul verwendeten Parameter gültig sind.
		/// <para></para>
		/// Daher muß die Liste der Kanäle und deren Inhalt bereits vorinitialisiert sein.
		/// </summary>
		public void ValidateParameters()
		{
			// When the stored chapter is missing, the fallback is index 1, the first real time
			// range after the all-data entry that InitChapters puts at index 0, or index 0 if that
			// entry is alone; e.g. 3 chapters and an unknown selection give index 1.
			if (Chapters.Count > 0)
			{
				int i = Chapters.IndexOf(SelectedChapter);
				if (i < 0)
				{
					i = (Chapters.Count > 1) ? 1 : 0;
				}
				// Clamping keeps the index inside 0..Count-1 for the lookup below.
				i = Math.Max(i, 0);
				i = Math.Min(i, Chapters.Count - 1);
				SelectedChapter = Chapters[i].ID;
			}
			else
			{
				SelectedChapter = ID.EmptyID;
			}
			if (Channels.Count > 0)
			{
				// An unknown channel selection gives -1, which the clamp turns into 0, the first
				// channel.
				int i = Channels.IndexOf(SelectedSingleOnlineChannel);
				i = Math.Max(i, 0);
				i = Math.Min(i, Channels.Count - 1);
				SelectedSingleOnlineChannel = Channels[i].ID;
			}
			else
			{
				SelectedSingleOnlineChannel = ID.EmptyID;
			}
		}
		/// <summary>
		/// Reads true when either the table or the graphic headline flag is set; writing sets both
		/// to the same value.
		/// </summary>
		public bool ShowHeadLines
		{
			get {
				return ShowTableHeadLines || ShowGraphicHeadLines;
			}
			set {
				ShowTableHeadLines = value;
				ShowGraphicHeadLines = value;
			}
		}
		
		public bool HasLinkedChannels
		{
			get { return LinkedChannelsInfos.Count > 0; }
		}
		/// <summary>
		/// Rebuilds Channels from scratch; a null list leaves it empty.
		/// </summary>
		public void InitChannels(List<ChannelInfo> DevChInfos)
		{
			Channels = new ChannelList();
			if (DevChInfos != null)
			{
				// Group numbers start at 1 and advance only on active, user-visible channels, and
				// the other channels keep the current number. For example, active, inactive,
				// active yields groups 1, 1, 2, and a hidden first channel gets 0.
				int group = 0;
				for (int i = 0; i < DevChInfos.Count; i++)
				{
					var chinf = DevChInfos[i];
					if (chinf.Active && chinf.IsVisibleForUser)
					{
						++group;
					}
					var channel = new Channel(chinf, group);
					Channels.Add(channel);
				}
			}
		}
		/// <summary>
		/// Rebuilds LinkedChannelsInfos from the current Channels.
		/// </summary>
		public void UpdateLinkedChannelsInfos()
		{
			LinkedChannelsInfos = new List<LinkedChannelsInfo>();
			for (int i = 0; i < Channels.Count; i++)
			{
				Channel ch = Channels[i];
				// Linked channels are collected per source logger ID, keeping their position i in
				// Channels as the destination index that LinkedChannelsInfo.InsertTo writes to.
				if (ch.ID.Origin == Origin.Linked)
				{
					ch.MeasRecIndex = i;
					LinkedChannelsInfo lcis = null;
					for (int j = 0; j < LinkedChannelsInfos.Count; j++)
					{
						if (LinkedChannelsInfos[j].ID.Equals(ch.General.Link.LoggerID))
						{
							lcis = LinkedChannelsInfos[j];
							break;
						}
					}
					if (lcis == null)
					{
						lcis = new LinkedChannelsInfo(){ID = ch.General.Link.LoggerID};
						LinkedChannelsInfos.Add(lcis);
					}
					lcis.AddChannel(ch.General.Link.ChannelID, ch.ID, i);
				}
				else
				{
					// Own channels get a link that points at themselves on this logger.
					ch.General.Link.LoggerID = Logger.ID;
					ch.General.Link.ChannelID = ch.ID;
					ch.General.Link.SerialNumber = Logger.SerialNumber;
				}
			}
		}
		/// <summary>
		/// The all-data chapter always comes first, and every time range with an ID above 0 is
		/// added after it, widening the all-data range to span them.
		/// </summary>
		public void InitChapters(List<NORDELIX.DL.MeasData.TimeRange> DevTimeRanges)
		{
			Chapters = new ChapterList();
			var cpta = new Chapter(){ID = ID.AllDataID, Kind = ChapterKind.None};
			Chapters.Add(cpta);
			if (DevTimeRanges != null)
			{
				foreach (var dtr in DevTimeRanges)
				{
					if (dtr.ID > 0)
					{
						var cpt = new Chapter(dtr);
						Chapters.Add(cpt);
						// The first accepted range sets the envelope and later ones only widen it;
						// e.g. ranges 10..20 and 5..15 give all data 5..20. With no accepted
						// range, the all-data chapter keeps Kind None and its reset From and
						// Until.
						if (cpta.Kind == ChapterKind.None)
						{
							cpta.Kind = ChapterKind.Range;
							cpta.From = dtr.From;
							cpta.Until = dtr.Until;
						}
						else
						{
							if (dtr.From < cpta.From)
							{
								cpta.From = dtr.From;
							}
							if (dtr.Until > cpta.Until)
							{
								cpta.Until = dtr.Until;
							}
						}
					}
				}
			}
			// The all-data display window starts as its whole span.
			cpta.DisplayRanges.From = cpta.From;
			cpta.DisplayRanges.Until = cpta.Until;
		}
		/// <summary>
		/// True if any bit of flag is set in TableOptions.
		/// </summary>
		public bool GetTableOption(TableFlags flag)
		{
			return (TableOptions & flag) > 0;
		}
		/// <summary>
		/// Sets or clears only the bits of flag and leaves the other options untouched.
		/// </summary>
		public void SetTableOption(TableFlags flag, bool value)
		{
			if (value)
			{
				TableOptions |= flag;
			}
			else
			{
				TableOptions = (TableFlags)((TableOptions & ~flag));
			}
		}
		public bool ShowInfoValues
		{
			get {
				return GetTableOption(TableFlags.Info);
			}
			set {
				SetTableOption(TableFlags.Info, value);
			}
		}
		public bool ShowTableHeadLines
		{
			get {
				return GetTableOption(TableFlags.HeadLines);
			}
			set {
				SetTableOption(TableFlags.HeadLines, value);
			}
		}
		/// <summary>
		/// Same bit test as GetTableOption, applied to GraphicOptions.
		/// </summary>
		public bool GetGraphicOption(GraphicFlags flag)
		{
			return (GraphicOptions & flag) > 0;
		}
		public void SetGraphicOption(GraphicFlags flag, bool value)
		{
			if (value)
			{
				GraphicOptions |= flag;
			}
			else
			{
				GraphicOptions = (GraphicFlags)((GraphicOptions & ~flag));
			}
		}
		public bool ShowLegend
		{
			get {
				return GetGraphicOption(GraphicFlags.Legend);
			}
			set {
				SetGraphicOption(GraphicFlags.Legend, value);
			}
		}
		public bool ShowGrid
		{
			get {
				return GetGraphicOption(GraphicFlags.Grid);
			}
			set {
				SetGraphicOption(GraphicFlags.Grid, value);
			}
		}
		public bool ShowHorizontalGrid
		{
			get {
				return GetGraphicOption(GraphicFlags.HorizGrid);
			}
			set {
				SetGraphicOption(GraphicFlags.HorizGrid, value);
			}
		}
		public bool ShowVerticalGrid
		{
			get {
				return GetGraphicOption(GraphicFlags.VertGrid);
			}
			set {
				SetGraphicOption(GraphicFlags.VertGrid, value);
			}
		}
		public bool ShowValueBox
		{
			get {
				return GetGraphicOption(GraphicFlags.ValueBox);
			}
			set {
				SetGraphicOption(GraphicFlags.ValueBox, value);
			}
		}
		public bool ShowTimeMarks
		{
			get {
				return GetGraphicOption(GraphicFlags.TimeMarks);
			}
			set {
				SetGraphicOption(GraphicFlags.TimeMarks, value);
			}
		}
		/// <summary>
		/// Each of the four axis properties toggles one DisplayYAxis bit in YAxes.
		/// </summary>
		public bool ShowLeftAxis
		{
			get {
				return (YAxes & DisplayYAxis.Left) > 0;
			}
			set {
				if (value)
				{
					YAxes |= DisplayYAxis.Left;
				}
				else
				{
					YAxes &= ~DisplayYAxis.Left;
				}
			}
		}
		public bool ShowLeftAxis2
		{
			get {
				return (YAxes & DisplayYAxis.Left2) > 0;
			}
			set {
				if (value)
				{
					YAxes |= DisplayYAxis.Left2;
				}
				else
				{
					YAxes &= ~DisplayYAxis.Left2;
				}
			}
		}
		public bool ShowRightAxis
		{
			get {
				return (YAxes & DisplayYAxis.Right) > 0;
			}
			set {
				if (value)
				{
					YAxes |= DisplayYAxis.Right;
				}
				else
				{
					YAxes &= ~DisplayYAxis.Right;
				}
			}
		}
		public bool ShowRightAxis2
		{
			get {
				return (YAxes & DisplayYAxis.Right2) > 0;
			}
			set {
				if (value)
				{
					YAxes |= DisplayYAxis.Right2;
				}
				else
				{
					YAxes &= ~DisplayYAxis.Right2;
				}
			}
		}
		/// <summary>
		/// True if any bit in axis is set, so a combined mask asks whether at least one of those
		/// axes is shown.
		/// </summary>
		public bool ShowAxis(DisplayYAxis axis)
		{
			return (YAxes & axis) > 0;
		}
		public bool ShowGraphicHeadLines
		{
			get {
				return GetGraphicOption(GraphicFlags.HeadLines);
			}
			set {
				SetGraphicOption(GraphicFlags.HeadLines, value);
			}
		}
		/// <summary>
		/// Uses the logger argument for the device and the test phases, not the Logger field.
		/// </summary>
		public DORREVAN.Protocol PrepareTestProtocol(Logger logger, Chapter chapter, MeasRecords measrecords)
		{
			// Overlay mode applies only when the chapter carries protocol data whose variant is
			// something other than Auswertung.
			var overlayon = (chapter.ProtocolData != null) && 
						   (chapter.ProtocolData.Variante != Variation.Auswertung);
			var result = new DORREVAN.Protocol(logger.Device, chapter.ProtocolData);
			result.PrepareEvaluation(Channels, chapter.TimeRange, measrecords, 
			                         logger.GetTestPhases(chapter.TimeRange), logger.Device.Specialization);
			var ti = result == null ? 0 : result.TestSensor;
			// In overlay mode with a test sensor number above 0, a channel is shown and drawn on
			// the left axis only if its number equals that sensor, and all others are hidden. This
			// changes the shared Channels state.
			if (overlayon && ti > 0)
			{
				for (int i = 0; i < Channels.Count; i++)
				{
					var on = Channels[i].ID.Number == ti;
					Channels[i].SetShowAndDrawState(
						DisplayYAxis.Left, on, on
					);
				}
			}
			return result;
		}
		#endregion
	}
}

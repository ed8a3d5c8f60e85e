/*
 * Builds a LoggerData record from a Logger. After the evaluation source is prepared and the device
 * fills its template, each section (software, variables, channels, evaluation, extension) is read
 * out, set from the logger's general, control, device and evaluation data, and written back.
 * InitLoggerData only supplies an empty LoggerData when none is passed.
 */
using NORDELIX.DL.Evaluation;
using NORDELIX.Sys;
using System;

namespace NORDELIX.DL.NORDELIX3
{

public class Assistant
{

	/**
	 * @brief Erzeugt eine neue LoggerData-Struktur.
	 * @param loggerData LoggerData-Struktur (kann fehlen)
	 */
	public LoggerData InitLoggerData(LoggerData loggerdata = null)
	{
		if (loggerdata == null) loggerdata = new LoggerData();
		return loggerdata;
	}

	/// <summary>
	/// Passing an existing LoggerData reuses it, and null starts from a new one. The result is the
	/// object returned by FillTemplate, which need not be the one passed in.
	/// </summary>
	public LoggerData FillLoggerData(Logger logger, LoggerData loggerdata = null)
	{
		if (loggerdata == null) loggerdata = new LoggerData();
		// The prepared evaluation source feeds the channel counts and the whole evaluation
		// section, so it is obtained before any section is filled.
		var evalsrc = logger.PrepareEvaluation();
		// Daten aus dem Logger selbst
		loggerdata = logger.Device.FillTemplate(loggerdata);
		// Software and file info
		var word7 = loggerdata.Software;
		word7.FileMainVersion = Sys.Core.RangeByte(logger.General.FileVersion.Major);
		word7.FileSubVersion = Sys.Core.RangeByte(logger.General.FileVersion.Minor);
		word7.FileType = Sys.Core.RangeByte(logger.General.FileVersion.Build);
		word7.ProgVersion = Sys.Core.CreateVersion(logger.General.ProgVersion);
		word7.ProgSerialNumber = logger.General.ProgSerialNumber;
		word7.SaveDate = logger.General.FileDate.DateTime;
		word7.CommandBaud = logger.Control.CommandBaud;
		word7.CommModuleID = logger.Control.CommDevice != null ? logger.Control.CommDevice.ID : -1; // -1 = somehow else, not per modem/module
		word7.CommandOptions = logger.Control.CommandOptions;
		word7.DataVersion = 4;
		word7.DataFlags = LoggerDataFlag.Marks;
		// Each section is read, edited and assigned back, so the edits reach loggerdata whether
		// the property hands out a copy or a shared instance.
		loggerdata.Software = word7;
		var word4 = loggerdata.Variables;
		var medat = logger.General.PrgMeasData;
		word4.DataFrom = medat.From;
		word4.DataUntil = medat.Until;
		word4.SoftwareRecordCount = medat.Count;
		word4.MeasTimeOffset = logger.Device.Common.MeasTimeOffset;
		word4.DeviceTimeDifference = logger.Device.Common.DevTimeDifference;
		loggerdata.Variables = word4;
		var fri2 = loggerdata.Channels;
		fri2.ChannelCount = (ushort)evalsrc.Channels.Count;
		fri2.RecordLength = (ushort)logger.Device.RecordLength;
		fri2.DeviceChannelCount = (ushort)evalsrc.Channels.ChannelCount(Evaluation.Origin.Device);
		fri2.SoftwareChannelCount = (ushort)evalsrc.Channels.ChannelCount(Evaluation.Origin.Calculated);
		fri2.RecordDataLength = (ushort)logger.Device.RecordDataLength;
		// A zero record length gives 0 instead of dividing by zero. Otherwise this is integer
		// division: a RecordLength of 100 gives 32764 / 100 = 327 records per block.
		fri2.RecordsPerBlock = (ushort)((fri2.RecordLength > 0) ? (32764 / fri2.RecordLength) : 0);
		loggerdata.Channels = fri2;
		// evaluation info
		Evaluation.Chapter evalChapter = evalsrc.Chapters.FindChapter(evalsrc.SelectedChapter) ?? evalsrc.Chapters.FindChapter(ID.AllDataID);
		var word9 = loggerdata.Evaluation;
		word9.SelectedChapter = evalsrc.SelectedChapter;
		word9.SelectedPage = evalsrc.SelectedPage;
		word9.TableTitle = evalsrc.TableTitle;
		word9.SetShowFlag(EvaluationShowFlag.TableTitle, evalsrc.GetTableOption(TableFlags.Title));
		word9.SetShowFlag(EvaluationShowFlag.MinMax, evalsrc.GetTableOption(TableFlags.Info));
		word9.SetShowFlag(EvaluationShowFlag.EvalHeadT, evalsrc.GetTableOption(TableFlags.HeadLines));
		// The four Info*Off flags are inverted: each is set when the matching table option is off.
		word9.SetShowFlag(EvaluationShowFlag.InfoMinOff, !evalsrc.GetTableOption(TableFlags.Min));
		word9.SetShowFlag(EvaluationShowFlag.InfoMaxOff, !evalsrc.GetTableOption(TableFlags.Max));
		word9.SetShowFlag(EvaluationShowFlag.InfoMedOff, !evalsrc.GetTableOption(TableFlags.Med));
		word9.SetShowFlag(EvaluationShowFlag.InfoDelOff, !evalsrc.GetTableOption(TableFlags.Delta));
		word9.RelativeTime = evalsrc.RelativeTime;
		word9.OnlineAscendingTime = evalsrc.OnlineAscendingTime;
		word9.ChartTitle = evalsrc.ChartTitle;
		if (evalChapter != null) 
		{
			word9.DisplayRanges = evalChapter.DisplayRanges;
			word9.Interval = evalChapter.Interval;
		} 
		else 
		{
			// DisplayRanges keeps whatever the template left in it.
			word9.Interval = Intervals.All;
		}
		word9.YAxes = evalsrc.YAxes;
		word9.ChartPosition = evalsrc.ChartPosition;
		// ChartSize and the four axis widths below are set to -1 rather than taken from the
		// evaluation source.
		word9.ChartSize = -1;
		word9.LegendWidth = evalsrc.LegendWidth;
		word9.SetShowFlag(EvaluationShowFlag.Legend, evalsrc.GetGraphicOption(GraphicFlags.Legend));
		word9.SetShowFlag(EvaluationShowFlag.LegendLeft, evalsrc.GetGraphicOption(GraphicFlags.LegendSide));
		word9.SetShowFlag(EvaluationShowFlag.HorizGrid, evalsrc.GetGraphicOption(GraphicFlags.HorizGrid));
		word9.SetShowFlag(EvaluationShowFlag.VertGrid, evalsrc.GetGraphicOption(GraphicFlags.VertGrid));
		word9.SetShowFlag(EvaluationShowFlag.ValueBox, evalsrc.GetGraphicOption(GraphicFlags.ValueBox));
		word9.SetShowFlag(EvaluationShowFlag.TimeMarker, evalsrc.GetGraphicOption(GraphicFlags.TimeMarker));
		word9.SetShowFlag(EvaluationShowFlag.Crosshairs, evalsrc.GetGraphicOption(GraphicFlags.Crosshair));
		word9.SetShowFlag(EvaluationShowFlag.EvalHeadC, evalsrc.GetGraphicOption(GraphicFlags.HeadLines));
		word9.SetShowFlag(EvaluationShowFlag.GWVTimeline, false);
		word9.OnlineRangeMode = evalsrc.OnlineRangeMode;
		word9.OnlineValueSpan = evalsrc.OnlineValueSpan;
		word9.OnlineInterval = evalsrc.OnlineInterval;
		word9.OnlineTimeSpan = evalsrc.OnlineTimeSpan;
		word9.SetAxisWidth(DisplayYAxis.Left, -1);
		word9.SetAxisWidth(DisplayYAxis.Left2, -1);
		word9.SetAxisWidth(DisplayYAxis.Right, -1);
		word9.SetAxisWidth(DisplayYAxis.Right2, -1);

		loggerdata.Evaluation = word9;
		// extension 1
		var word12 = loggerdata.Extension;
		word12.Version = 0;
		word12.IecLoggerID = logger.Device.Common.IecReportInfo.LoggerID;
		word12.IecFlags = 0;
		// Bit 0 marks that the data is saved in the data library and bit 1 marks online values
		// only, so both set gives IecFlags 3.
		if (logger.Device.Common.IecReportInfo.SavedInDataLib) word12.IecFlags |= 1;
		if (logger.Device.Common.IecReportInfo.OnlineValuesOnly) word12.IecFlags |= 2;
		word12.IeciModemBatteryState = logger.Device.Common.IecReportInfo.iModemBatteryState;
		word12.IeciModemBatteryDate = logger.Device.Common.IecReportInfo.iModemBatteryDate;
		loggerdata.Extension = word12;
		// done
		return loggerdata;
	}

}

}

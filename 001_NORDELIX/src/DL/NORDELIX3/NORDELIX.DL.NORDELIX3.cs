namespace NORDELIX.DL.NORDELIX3
{
	/// <summary>
	/// The numeric values are stored in files. Value 3 is unused and -1 means unknown.
	/// </summary>
	public enum Origin
	{
		unkown      = -1,	// unknown
		Device      = 0,	// Komprimiert (Enum eines Bytes) For backward compatibility
		Software    = 1,	// Komprimiert (Enum eines Bytes) For backward compatibility
		MeasValue	= 2,	// lesbar
		Temporary   = 4,	// Komprimiert (Enum eines Bytes) For backward compatibility
		Module		= 5,	// lesbar (Plugin)
	}

	/// <summary>
	/// IDs start at 3000001 so they never clash with the NORDELIX2 entry IDs, which stay below 300.
	/// </summary>
	public enum FileEntryID
	{
		EvaluationHeader          = 3000001,
		Chapter                   = 3000002,
		LogbookEntry              = 3000004,
		GPS                       = 3000007,
		Channel                   = 3000008,
		Annotation                = 3000009,
		TestProtocolPart1         = 3000010,
		TestProtocolPart2         = 3000011,
		Adjustment				  = 3000012,
		EarthTemperature		  = 3000013,
		Phase					  = 3000014,
		MeasValues                = 3000100, // Meas + Time
		MeasValueType_Interval    = 3000101, // Meas + IntervalTime
		MeasValueType_Day         = 3000102, // Meas + DayTime
		MeasValueType_Month       = 3000103, // Meas + MonthTime
		MeasValueType_Second      = 3000104, // Milliseconds + Time

		// Names used by FileAssistant for the two protocol parts and the data-block variant.
		ProtocolData              = TestProtocolPart1,
		ProtocolData2             = TestProtocolPart2,
		MeasData                  = MeasValues,
	}


	/// <summary>
	/// Software file type (LoggerDataSoftware.FileType): a file for the terminal display or a
	/// telegram file. The values are chosen: nothing in the code shows them.
	/// </summary>
	public enum FileType : byte
	{
		Telegram    = 0,
		Display     = 1,
	}

	// available from Device v2.x
	public enum DeviceChannelType : byte
	{
		/// <summary>
		/// Value 5 is unused, so QBerechnet is 6.
		/// </summary>
		Bit8        = 1,	// 8 bits -  127 .. +127

		Bit12       = 2,	// 12 bits -2048 .. +2047
		Bit14       = 3,	// Not supported
		Bit16       = 4,	// max 16 bits -32768 .. 32767
		QBerechnet  = 6,
		Status      = 7,
		Zaehler     = 8,
		Durchfluss  = 9,
		QDigital    = 10,
		QImpuls     = 11,
		Ganzzahl    = 12,
	}

	// available from Device v3.x
	[System.Flags]
	public enum PropertyFlag : byte
	{
		None				= 0x00,

		Iv2Permanent		= 0x01,
		ShortAlertSaving	= 0x02,
		MemorySavingMode	= 0x04,
		RingMemory			= 0x08,
		DayChange			= 0x10,
		BatVolt				= 0x20,
		RemainSwitchedOn	= 0x40,
		Infrared			= 0x80,

		Password			= 0x01,
		BatCapacity			= 0x02,
		ImpulseWidth		= 0x04
	}

	// available from Device v3.x
	[System.Flags]
	public enum LoggerDataHeaderFlag : byte
	{
		None            = 0x00,
		Extension       = 0x01, // for new SCR types
		ValidExtension  = 0x02, // for new SCR types
		Milliseconds    = 0x04,
		Events          = 0x08,
		SCR             = 0x10,
		XModem          = 0x20,
		iParams         = 0x40,
		SysCfgLoaded    = 0x80,
	}

	// available from Device v3.x
	[System.Flags]
	public enum LoggerDataFlag : byte
	{
		None        = 0x00,
		Marks       = 0x01, // Ergebnismarken bei jeder Integrationszeit (Time + Wert)
		MeanValues  = 0x02, // zumindest Integrationszeit in Ergebnisspeicher gespeichert
	}

	// available from Device v3.x
	[System.Flags]
	public enum LcdFlag : byte
	{
		None                = 0x00,
		WithOnTime          = 0x01,
		WithContrast        = 0x02,
		WithInfo            = 0x04,
		WithPermanent       = 0x08,

		OnTimeIndex         = 0x10,
		Permanent           = 0x20,
		DisplayType         = 0x40,
		Used                = 0x80,
	}

	// available from Device v3.x
	public enum ChartAxis
	{
		Time    = 0,
		Left1   = 1,
		Right1  = 2,
		Left2   = 3,
		Right2  = 4,
		Left3   = 5,
		Right3  = 6,
		Left4   = 7,
		Right4  = 8,
	};

	[System.Flags]
	public enum EvaluationShowFlag : ushort
	{
		None            = 0x0000,

		Legend          = 0x0001,
		MinMax          = 0x0002,
		HorizGrid       = 0x0004,
		VertGrid        = 0x0008,

		EvalHeadC       = 0x0010,
		EvalHeadT       = 0x0020,
		TableTitle      = 0x0040,
		LegendLeft      = 0x0080,

		ValueBox        = 0x0100,
		GWVTimeline     = 0x0200,
		TimeMarker      = 0x0400,
		Crosshairs      = 0x0800,

		/// <summary>
		/// The Info...Off bits turn a column off when set, so a cleared bit shows the column.
		/// </summary>
		InfoMinOff      = 0x1000,
		InfoMaxOff      = 0x2000,
		InfoMedOff      = 0x4000,
		InfoDelOff      = 0x8000,
	}
}

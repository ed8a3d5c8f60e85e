/*
 * Shared data definitions used across the device families: activity IDs, device classes and types,
 * measured-value and record state flags, limits and pre-confirmation settings. Several enums are
 * [Flags], and their composite members, such as Invalid, are ORs of single bits. The structs are
 * plain value types whose default leaves every bool false, every number zero and every string
 * null.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace NORDELIX.DL
{
	#region enums and flags

	/// <summary>
	/// unknown is 0, so an unset ActivityID reads as unknown; the other members count up from 1 in
	/// declaration order.
	/// </summary>
	public enum ActivityID
	{
		unknown = 0,
		IdentifyDevice,
		IdentityCheck,
		ConnectWithDevice,
		ReadHeader,
		ReadSCR,
		SendSCR,
		ReadSysCfg,
		SendSysCfg,
		ReadVariables,
		SendVariables,
		ReadConfiguration,
		SendConfiguration,
		ReadExtension,
		SendExtension,
		ReadLinearisation,
		SendLinearisation,
		ReadEvents,
		SendEvents,
		ReadLogbook,
		DeleteLogbook,
		ReadLanguage,
		SendValues,
		ReadTestPhases,
		Ping,
		TimeSync,
		RequestData,
		ReadData,
	}

	/// <summary>
	/// Each property is one bit of a ulong, so a device's properties combine with | and are tested
	/// with &amp;; empty is 0.
	/// </summary>
	[Flags]
	public enum PropID : ulong
	{
		empty       = 0,
		GPS         = 0x0000001,
		Ping        = 0x0000002,
		TimeWithMSecs = 0x0000004,
		Online      = 0x0000008,
		Restart     = 0x0000010,
		SetToZero   = 0x0000020,
		LogBook     = 0x0000040,
		SniffSysCfg = 0x0000080,
		Memory      = 0x0000100,
		XMemory     = 0x0000200,
		CanReadDataViaXModem = 0x0000400,
		TestPhases  = 0x0000800,
		StartStop   = 0x0001000,
		MeasSynchron = 0x0002000,
		MeasAsynchron = 0x0004000,
		DORREVAN         = 0x0010000,
		IEC         = 0x0020000,
		Battery     = 0x1000000,
		Adjustment  = 0x2000000,
		XModemUpdate = 0x4000000,
	}

	public enum PropFunc
	{
		Available = 0,
		Get,
		Set,
	}

	/// <summary>
	/// A default PropState has Available and Enabled both false.
	/// </summary>
	public struct PropState
	{
		public bool Available;
		public bool Enabled;
	}

	/// <summary>
	/// unknown is 0, the value an uninitialised DeviceClass takes.
	/// </summary>
	public enum DeviceClass
	{
		unknown     = 0,
		NQ,
		N5,
		ELS,
		N7,
		VDL2,
		VDL3,
		I1,
		I3,
		DCU,
		DL,
		N1,
		iModem,
		N6,
		Group,
        iSens,
        LoRa,
        VDL4,
        MPK,
        N2,
    }

	public enum DeviceType
	{
		unknown = 0,
		Datalogger,
		iModem,
		iSens,
		Virtual
	}

    /// <summary>
    /// The enum is not marked [Flags], but the members from Device on are single bits; All is -1,
    /// every bit set, so All &amp; x is nonzero for any source other than unknown.
    /// </summary>
    public enum LoggerSource
	{
		All = -1,
		unknown = 0,
		Device = 0x0001,
		File = 0x0002,
		DataCenter = 0x0004,
		Virtual = 0x0008,
		Internal = 0x0010,
		Group = 0x0020
	}

	[Flags]
	public enum LoadFileState
	{
		None = 0,
		Parameters = 0x0001,
		MeasData = 0x0002,
	}

	/// <summary>
	/// All = Device + Calc equals 3, the same as Device | Calc because the two bits do not overlap.
	/// </summary>
	[Flags]
	public enum MeasValSource
	{
		None = 0,
		Device = 0x0001,
		Calc = 0x0002,
		All = Device + Calc,
	}
	
	public enum KfgFileVersion : ushort
	{
		Simple = 0,
		NORDELIX2 = 1,
		N6IM = 2,
		N7 = 3,
		N7X = 4,
		NORDELIX3 = 5,
	}

	/// <summary>
	/// The unit is stored as a byte; none is 0 and the units count up from 1.
	/// </summary>
	public enum UnitIndex : byte
	{
		none = 0,
		mbar,
		bar,
		Pa,
		KPa,
		MPa,
		C,
		K,
		Percent,
	}

	public enum MeasValType
	{
		Analog = 0,
		Flow,
		Counter,
		Status,
		/// <summary>
		/// The value is already physical and needs no conversion.
		/// </summary>
		Physical
	}

	/// <summary>
	/// Valid is 0, so HasFlag(MeasValState.Valid) is true for every value; validity is tested with
	/// (state &amp; Invalid) == 0.
	/// </summary>
	[Flags]
	public enum MeasValState : uint
	{
		Valid      = 0,
		Empty      = 0x2000,
		Undefined = 0x0004,
		Faulty     = 0x4000,
		/// <summary>
		/// 0xE004 is Empty 0x2000 | Faulty 0x4000 | Range 0x8000 | Undefined 0x0004, so &amp;
		/// Invalid catches a state with any of these bits, while Alarm and Limit stay outside it.
		/// </summary>
		Invalid    = 0xE004,
		Alarm      = 0x0010,
		Limit      = 0x0020,
		/// <summary>
		/// Bit 0x8000 of Invalid: no value could be formed for this point.
		/// </summary>
		Range      = 0x8000,
	}

	/// <summary>
	/// A default MeasLimit is inactive, with Val, Type and Event all 0.
	/// </summary>
	public struct MeasLimit
	{
		public bool Active;
		public double Val;
		public int Type;
		public int Event;
	}

	public enum XModemMode
	{
		Auto = 0,
		Force,
		Ignore
	}

	/// <summary>
	/// The sensor type is stored as a byte; codes 10, 12-15, 18, 21, 23 and 25 have no name, so a
	/// cast from such a byte gives a value for which Enum.IsDefined is false.
	/// </summary>
	public enum SensorType : byte
	{
		unknown               = 0,
		Analog                = 1,
		Calculated            = 2,
		Frequency             = 3,
		OverPressure          = 4,
		Standard              = 5,
		Humidity              = 6,
		Force                 = 7,
		Level                 = 8,
		Impulse               = 9,
		Contact               = 11,
		Pressure              = 16,
		Flow                  = 17,
		Status                = 19,
		Temperature           = 20,
		UnderPressure         = 22,
		Transmitter           = 24,
		Counter               = 26,
		AbsolutePressure      = 27,
		RelativePressure      = 28,
		// The following values are chosen; the family drivers map them in code.
		DifferentialTemperature = 29,
		AnalogOutput          = 30,
		RS485                 = 31,
		CalcGeneral           = 32,
		CalcCopy              = 33,
		CalcTemperature       = 34,
		CalcPig               = 35,
		CalcDewpoint          = 36,
		CalcOxygen            = 37,
		CalcCellar            = 38,
	}

    /// <summary>
    /// Default and None are both 0, so after assignment code cannot tell which name was used, and
    /// ToString may return either.
    /// </summary>
    public enum PreConfirmationType
    {
		None = 0,
		Start,
		Cyclic,
		/// <summary>
		/// The unset setting (0): the connection chooses its own pre-confirmation.
		/// </summary>
		Default = None
	}

	/// <summary>
	/// A default PreConfirmation has Type None (also Default), Count 0 and From 0.
	/// </summary>
	public struct PreConfirmation
    {
		public PreConfirmationType Type;
		public int Count;
		public int From;
    }

	public enum SniffModeType : int
	{
		None = 0,
		N6_Channel = 1,
		N6_SysCfg = 2,
	}

	[Flags]
	public enum MeasRecState : uint
	{
		Valid       = 0x00000000,
		Empty       = 0x00002000,
		Faulty      = 0x00004000,
		Undefined   = 0x00000004,
		/// <summary>
		/// 0xF004 is Empty 0x2000 | Faulty 0x4000 | CrcError 0x1000 | Undefined 0x0004 | 0x8000, so
		/// unlike MeasValState.Invalid it also catches a CRC error.
		/// </summary>
		Invalid     = 0x0000F004,

		Stamp       = 0x00000001,                   /* Bits defining state    */
		MSecs       = 0x00000100,
		GPS         = 0x00000200,
		CrcError    = 0x00001000,
		Temporary   = 0x00000008,
		Cyclic      = 0x00000800,
		Alternated  = 0x00010000,
	}

	[Flags]
	public enum MeasRecFlag : uint
	{
		Valid               = 0x00000000,
		Stamp               = 0x00000001,
		Before_Break        = 0x00000002,         // Messungsabbruch
		Undefined           = 0x00000004,
		Temporary           = 0x00000008,         // Temporary data no record
		Alert               = 0x00000010,         // Alert data from USB
		Disturbed           = 0x00000020,         // Störung als Zustand : Repeat Measurement

		// Internal use only (+0x00..0x80)
		Limit1Violation     = 0x00000040, // Limit Violation
		Limit2Violation     = 0x00000080,
		/// <summary>
		/// 0xC0 is Limit1Violation 0x40 | Limit2Violation 0x80, so &amp; LimitViolation detects a
		/// violation of either limit.
		/// </summary>
		LimitViolation      = 0x000000C0,

		Millisecs           = 0x00000100,
		GPS                 = 0x00000200,           //Next RecordTime was an GPS Stamp 

		Compact             = 0x00000400,           //Block contain compact Records, no first set. defered value as word
		Cyclic              = 0x00000800,           // Not used from NORDELIX3 on, now we use MSecs + GPS

		CRC_Error           = 0x00001000,           // CRC Error Found
		Empty               = 0x00002000,           // No Data available to Record
		Faulty              = 0x00004000,           // Faulty Data at this position
		Deactivated         = 0x00008000,           // Sensor deactivated

		Alternated          = 0x00010000,           // Virtual Values

	}

	public enum BatteryMode
	{
		Standard = 0,
		Rechargeable = 1,
	}

	/// <summary>
	/// None is 0 and the colours follow as 1 to 3, so comparing values orders the levels Green &lt;
	/// Yellow &lt; Red.
	/// </summary>
	public enum BatteryWarningLevel
	{
		None = 0,
		Green,
		Yellow,
		Red
	}

	/// <summary>
	/// Invalid is 0, so an unset mode reads as Invalid.
	/// </summary>
	public enum BatteryStateMode
	{
		Invalid = 0,
		Auto,
		Percent,
		Date
	}

	/// <summary>
	/// No range is set for Progressstart or Progresswidth here; a default struct is inactive with
	/// both 0.
	/// </summary>
	public struct XModemReadParams
	{
		public bool Active;
		public double Progressstart;
		public double Progresswidth;
	}

	[Flags]
	public enum DeviceCommandOption : ushort
	{
		None = 0,
		Echo = 1,
	}

	/// <summary>
	/// The phases count up from Off = 0 to Molchen = 13, then jump to 20, 21, 98 and 99; the values
	/// 14-19 and 22-97 have no name.
	/// </summary>
	public enum TestPhaseKind
	{
		Off = 0,
		Ruhe,
		set_zero,
		atm_press_test,
		Ablasstest,
		Entspannung,
		Aufpumpen,
		Saettigung,
		Saettigung2,
		DruckabfPruef,
		Druckabsenkung,
		Festigkeitspruef,
		Befuellen,
		Molchen,
		Hauptpruefung = 20,
		Verlaengerung,
		Druckablass = 98,
		Ende = 99,
	}

	public enum TimeRangeKind
	{
		Range,
		All,
		New
	}

	#endregion enums and flags

	/// <summary>
	/// All four strings are null in a default ChannelText.
	/// </summary>
	public struct ChannelText
    {
		public string Name;
		public string Unit1;
		public string Unit2;
		public string SerialNumber;
    }
}

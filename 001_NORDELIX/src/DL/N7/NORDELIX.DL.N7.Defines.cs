using System;

namespace NORDELIX.DL.N7
{
	/// <summary>
	/// Several groups of bits share one word. The same values have different meanings by context,
	/// for example Calculated and osw are both 0x0800. Mask with the group value (Resolution,
	/// Senstype, barfactor, UserDigits, Digits) before comparing.
	/// </summary>
	[Flags]
	public enum ChCtrl : ushort       // Create via Header.ChCtrlFlags with reading Channel Control values
	{
		None		= 0x0000,
		Used		= 0x8000,
		Protected	= 0x4000,
		Visible 	= 0x2000,
		Store		= 0x1000,
		Calculated	= 0x0800,
		Pes1        = 0x0400,   // Pes1 Interpolation
		/// <summary>
		/// Resolution 0x0300 selects two bits. The Resa values are analog widths and the Resd
		/// values digital widths, with the same codes.
		/// </summary>
		Resolution	= 0x0300,
		Resa16		= 0x0300,
		Resa14		= 0x0200,
		Resa12		= 0x0100,
		Resa8		= 0x0000,
		Resd32		= 0x0300,
		Resd24		= 0x0200,
		Resd16		= 0x0100,
		Resd8		= 0x0000,
		ExtOutput	= 0x0080,
		Digital		= 0x0040,
		/// <summary>
		/// Senstype 0x003F masks the sensor type, a number, not a set of flags. For example,
		/// Absdruck is 10.
		/// </summary>
		Senstype	= 0x003F,
		Absdruck	= 0x000A,				// 10
		Reldruck	= 0x0009,
		Pegel       = 0x0008,
		Einheit     = 0x0007,		/* Force new */
		Volumen     = 0x0006,
		Flow		= 0x0005,
		Status      = 0x0004,
		Feucht      = 0x0003,
		Druck		= 0x0002,
		Temp		= 0x0001,
		Analog		= 0x0000,
		/// <summary>
		/// The barfactor bits 0x3000 overlap Store and Protected, so they only apply in a separate
		/// context.
		/// </summary>
		barfactor	= 0x3000,
		barfactor0	= 0x0000,
		barfactor1	= 0x1000,
		barfactor2	= 0x2000,
		barfactor3	= 0x3000,
		osw			= 0x0800,             /* Overshoot */
		oramp		= 0x0400,
		usw			= 0x0200,             /* Undershoot */
		uramp		= 0x0100,
		natsignal	= 0x0080,             /* Native signal */
		setzero		= 0x0040,             /* Zero point setting */
		lifezero	= 0x0020,
		smint		= 0x0010,              /* Integer format of measured value */
		nlinear		= 0x0010,              /* Nonlinear measurement */
		UserDigits	= 0x000C,          /* total 8 bit */
		UserDigits0	= 0x0000,
		UserDigits1	= 0x0004,
		UserDigits2	= 0x0008,
		UserDigits3	= 0x000C,
		/// <summary>
		/// Digits in bits 0 and 1, UserDigits in bits 2 and 3.
		/// </summary>
		Digits		= 0x0003,          /* total 8 bit */
		Digits1		= 0x0001,
		Digits2		= 0x0002,
		Digits3		= 0x0003,
	}

	[Flags]
	public enum CfgFlag : ushort  // Config.Flags
	{
		None				= 0x0000,
		MemType				= 0x8000, // 0=RingSp, 1=Always
		MemMode				= 0x4000, // 0=Cyclic, 1=Stop at full mem
		SmpMode				= 0x2000, // 0=Simult, 1=Sequent
		AlSvMode			= 0x1000,
		DontSwitchOff		= 0x0800,
	}

	[Flags]
	public enum BatFlag : ushort
	{
		None		= 0x0000,
		/// <summary>
		/// Comments describe inverted bit meanings; Event 0x003F is a multi-bit field, not one
		/// flag.
		/// </summary>
		Type		= 0x8000, // <empty> or USB otherwise Buildin Battery or External DC 
		ExtIC		= 0x4000, // for bits invers: 0=OK, 1=ExtPower, 0=Alarm,     1=Event
		Alarm		= 0x2000, // 0=OK, 1=ExtPower, 0=Alarm,     1=Event
		iModem      = 0x1000,
		Event		= 0x003F, // Modem ext. Pwr
	}

	/// <summary>
	/// Same bits reused: Bd115k and Modem are both 0x40, SMSlave and BaudHi are 0x20, BaudLo and
	/// Funk are 0x10.
	/// </summary>
	[Flags]
	public enum UartFlag : byte
	{
		None		= 0x00,
		Enabled		= 0x80,
		Bd115k		= 0x40,
		SMSlave		= 0x20,
		Modem		= 0x40,
		BaudHi		= 0x20,
		BaudLo		= 0x10,
		Funk		= 0x10,
		_8E1		= 0x02,
		_4_20_mA	= 0x01,
	}

	[Flags]
	public enum LcdFlag : ushort
	{
		None		= 0x00,
		Active		= 0x8000,	// [Low Nibble], Bit7=0:LCD on Measring stop
		Permanent	= 0x4000,	// LCD permanent on
		Light		= 0x2000,	// LCD Light on/off
		/// <summary>
		/// Duration is a 5-bit field in bits 8 to 12, and Contrast fills the low byte (0 to 255).
		/// </summary>
		Duration	= 0x1f00,
		Contrast	= 0x00FF	// LCD Contrast
	}

	[Flags]
	public enum PrgCtrl : ushort
	{
		None			= 0x0000,
		MeasActive	    = 0x8000,
	}

	[Flags]
	public enum HeaderFlag : uint
	{
		None        = 0x0000,
		Events		= 0x0001,	// Data contains Events
	}

	[Flags]
	public enum ScrFlag : ushort
	{
		None			= 0x0000,
		YearLogger		= 0x8000, // JahresLogger
		DailyBackUp		= 0x4000, // Backup per Day / per Week
		WeeklyBackUp	= 0x2000, // Backup per Day / per Week
		BackUpMemReset	= 0x1000, // Backup and Mem_Reset at End-of-Backup
		MSecs			= 0x0800, // TimeStamp with MSecs
		OnOff			= 0x0400, // LCD ab Messbeginn einschalten, during Measure is on
		/// <summary>
		/// Example: 0 means a 15 min interval and 1 means 1 min.
		/// </summary>
		OneMinuteMin	= 0x0200, // SZ+WZ: 0=15min, 1=1min, Min Quarter1min, Minute intw min
		SzWz			= 0x0100, // SZ+WZ: Summenzähler ab Start-Messwert-Intervall
		/// <summary>
		/// Memory is a 6-bit number taken with &amp; 0x003F.
		/// </summary>
		Memory			= 0x003f  // 6 Bit Memory device (see SCR.MemoryType)
	}

	public enum ExtensionVersion : byte
	{
		None		= 0,/* No extension sensors at this logger */
		W400V1      = 1,	// 6 sensors for water analysis - should not be used in NORDELIX (incorrect config at number 4)
		RLBK2		= 2,
		IEC			= 3,/* max 12 channels IEC 60870 from version 1.0.0 */
		RLBK4		= 4,
		GW321		= 5,
		MP			= 6, /*non-standard channels for DORREVAN K5 8 channel at version 1.0.15 */
	}
}

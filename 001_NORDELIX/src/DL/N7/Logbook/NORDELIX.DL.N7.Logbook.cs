using System;

namespace NORDELIX.DL.N7.Logbook
{
	/// <summary>
	/// The status bits sit in the top byte and the event bits in the low bits. Split a value by
	/// these masks.
	/// </summary>
	[Flags]
	public enum LogbookFlag : uint
	{
		Measering   = 0x80000000,   // Mess_Status (LCD, Run)

		Battery     = 0x40000000,   // Batterie Status
		Modem       = 0x20000000,
		ExtPower    = 0x10000000,   // External Power connected
		Alarm       = 0x08000000,   // Alarm Mem/Value Limit/IEC 

		MMC         = 0x04000000,   // Mem Card present
		MMCinit     = 0x02000000,   // Mem Card initialized

		MeasEvent   = 0x0100,       // Messereignis
		UpperLimit  = 0x0080,       // Obergrenze
		LowerLimit  = 0x0040,       // Untergrenze

		MMCevent    = 0x0020,       // SD/MMC read/write

		SMSsend     = 0x0010,       // Versenden von SMS
		SMSrecv     = 0x0008,       // Empfang von SMS

		Params      = 0x0004,       // userParams were active/changed
		Restart     = 0x0002,       // Reset or Power-off with MMC
		Reset       = 0x0001,       // WatchDog was Resetted
	}

	internal enum StatusFlags : uint
	{
		Measering   = 0x80000000,   // Mess_Status (LCD, Run)
		Battery     = 0x40000000,   // Batterie Status
		Modem       = 0x20000000,
		ExtPower    = 0x10000000,   // External Power connected
		Alarm       = 0x08000000,   // Alarm Mem/Value Limit/IEC 
		MMC         = 0x04000000,   // Mem Card present
		MMCinit     = 0x02000000,   // Mem Card initialized
	}

	[Flags]
	public enum EventFlags : uint
	{
		MeasEvent   = 0x0100,		// Messereignis
		UpperLimit  = 0x0080,		// Obergrenze
		LowerLimit  = 0x0040,		// Untergrenze

		MMCevent    = 0x0020,		// SD/MMC read/write

		SMSsend     = 0x0010,		// Versenden von SMS
		SMSrecv     = 0x0008,		// Empfang von SMS

		Params      = 0x0004,		// userParams were active/changed
		Restart     = 0x0002,		// Reset or Power-off with MMC
		Reset       = 0x0001,		// WatchDog was Resetted

		/// <summary>
		/// Number 0x000F masks the low event bits as one number, so it overlaps Reset, Restart,
		/// Params and SMSrecv.
		/// </summary>
		Number      = 0x000f,       // Event Mask
	}
}

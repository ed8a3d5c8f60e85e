using System;

namespace NORDELIX.DL.NX.Logbook
{
	/// <summary>
	/// No Flags attribute, but the values are single bits and can still be tested with masks.
	/// </summary>
	internal enum EventFlags : uint
	{
		Reset       = 0x00000001,
		WriteError  = 0x00000002,
		ReadError   = 0x00000004,

		MeasStart   = 0x00000008, // NORDELIX SCR Event 0 (WATCHDOG)
		Params      = 0x00000010,	// userParams were active/changed
		Backup      = 0x00000020
	}

	/// <summary>
	/// Status bits are 0x0800 to 0x8000 here, unlike N7 where they sit in the top byte.
	/// </summary>
	[Flags]
	internal enum StatusFlags : uint // before 0x80000000 was eBand (N5 internal SPP Band)
	{
		Measering   = 0x00008000,   // Mess_Status (LCD, Run)
		Battery     = 0x00004000,   // Batterie Status
		MMC         = 0x00002000,   // Mem Card present
		PC          = 0x00001000,   // PC mode
		ExtPower    = 0x00000800,   // External Power connected (external supply input)
	}
}

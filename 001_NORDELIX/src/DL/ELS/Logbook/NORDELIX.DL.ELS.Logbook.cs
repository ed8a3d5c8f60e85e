using System;

namespace NORDELIX.DL.ELS.Logbook
{
	/// <summary>
	/// The low values form a numbered list, not single bits. OpenMode is 3, which equals SaveMode |
	/// MeasStart, so compare them with == and never use HasFlag.
	/// </summary>
	[Flags]
	internal enum EventFlags : uint
	{
		MeasRec      = 0x00000000,
		MeasStart    = 0x00000001,
		SaveMode     = 0x00000002,
		OpenMode     = 0x00000003,
		Batfail      = 0x00000004,
		SoftError    = 0x00000005,
		TimeAdjust   = 0x00000006,
		Impulse      = 0x00000007,	// impulse Meas
		Params       = 0x00000008,	// + archiv3.i0p change
		Power        = 0x00000009,	// + power up restart
		Disturbed    = 0x0000000A,	// + Measure Restart during last disturbed measuring
		ParamError   = 0x0000000B,	// + Parameter Inkonsistenz
	}
}

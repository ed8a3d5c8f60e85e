using System;

namespace NORDELIX.DL
{
	/// <summary>
	/// Unit base of a counter or flow channel, stored in the Zeitbasis byte of the channel
	/// parameters; VInS and VInMin are OR-ed in as speed flags, 255 means no base. The values are
	/// chosen: nothing in the code shows them.
	/// </summary>
	[Flags]
	public enum ZBasis
	{
		Unbekannt   = 0x00,
		Liter       = 0x01,
		Kubikmeter  = 0x02,
		Impulse     = 0x03,
		Millimeter  = 0x04,

		VInS        = 0x40,	// speed per second
		VInMin      = 0x80,	// speed per minute
	}
}

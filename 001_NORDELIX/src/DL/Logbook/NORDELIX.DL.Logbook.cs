using System;

namespace NORDELIX.DL.Logbook
{
	public enum EntryMode
	{
		None = 0,
		Default,	// without UTF Headers
		All,		// with UTF Headers
		Text,		// without UTF Headers
		Status		// without UTF Headers
	};

	/// <summary>
	/// The upper nibble encodes the entry kind. Mode = 0xF0 masks it out; TextMode = 0xC0 is
	/// Defined|Text and StatusMode = 0xA0 is Defined|Status.
	/// </summary>
	[Flags]
	public enum EntryFlags : byte
	{
		undefined = 0x00,
		Defined = 0x80,
		Text    = 0x40,
		Status  = 0x20,
		Mode    = 0xf0,
		TextMode= 0xC0,
		StatusMode= 0xA0,
	}
}

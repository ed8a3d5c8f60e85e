/*
 * Command bytes for NX devices; many values match those of N7, but some differ, for example
 * Linearisation is 16 here and SCR is 20.
 */
namespace NORDELIX.DL.NX
{
	public static class Commands
	{
		public const byte Header      = 0;
		public const byte Vars        = 2;
		public const byte Config      = 4;
		public const byte Extension   = 6;
		public const byte CurVals     = 8;
		public const byte SendTmData  = 10;
		public const byte Log         = 14;
		public const byte Linearisation=16;
		public const byte SCR         = 20;
		public const byte Redirect    = 26;
		public const byte TimeSync    = 28;
		public const byte Update      = 30;
		public const byte Textblock   = 32;
		public const byte Cancel      = 126;
	}
}

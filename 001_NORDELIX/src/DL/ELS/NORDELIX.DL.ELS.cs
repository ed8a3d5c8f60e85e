/*
 * Command bytes for ELS devices, each an even number two apart, from Header = 0 up to Cancel = 32.
 */
namespace NORDELIX.DL.ELS
{
	public static class Commands
	{
		public const byte Header      = 0;
		public const byte SendVars    = 2;
		public const byte SendParams  = 4;
		public const byte SendCounter = 6;
		public const byte SendLogbuch = 8;
		public const byte SendTagesw  = 10;
		public const byte SendMonatsw = 12;
		public const byte SendIntw    = 14;
		public const byte SendIntwFst = 16;
		public const byte SendIntwMed = 18;
		public const byte SendData    = 20;
		public const byte TimeAdjust  = 22;
		public const byte TimeSync    = 24;
		public const byte GetVars     = 26;
		public const byte GetParams   = 28;
		public const byte GetUpdate   = 30;
		public const byte Cancel      = 32;
	}
}

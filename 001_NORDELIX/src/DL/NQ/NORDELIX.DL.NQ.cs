/*
 * Command bytes for NQ devices, even numbers two apart from Header = 0 to EndCmd = 32; Dummy1 and
 * Dummy2 take their own slots.
 */
namespace NORDELIX.DL.NQ
{
	public static class Commands
	{
		public const byte Header      = 0;
		public const byte TestModul   = 2;
		public const byte GetParams   = 4;
		public const byte GetAktWerte = 6;
		public const byte GetData     = 8;
		public const byte GetDataFast = 10;
		public const byte SetTimes    = 12;
		public const byte SetParams   = 14;
		public const byte GetDataXFast= 16;
		public const byte Dummy1      = 18;
		public const byte Dummy2      = 20;
		public const byte GetXParams  = 22;
		public const byte SetXParams  = 24;
		public const byte GetDataBlock= 26;
		public const byte Status      = 28;
		public const byte Update      = 30;
		public const byte EndCmd      = 32;
	}
}

/*
 * Command bytes for N7 devices: even values from 0 with gaps, plus Cancel at 126.
 */
namespace NORDELIX.DL.N7
{
	public static class Commands
	{
		public const byte Header      = 0;
		public const byte Vars        = 2;
		public const byte Config      = 4;
		public const byte Extension   = 6;
		public const byte CurVals     = 8;
		public const byte SendTmData  = 10;
		public const byte SendOzData  = 12;
		public const byte Log         = 14;
		public const byte SCR         = 16;
		public const byte Linearisation=18;
		public const byte Events      = 22;
		public const byte DlData      = 24;
		public const byte Redirect    = 26;
		public const byte Update      = 30;
		/// <summary>
		/// TimeSync is 28, below Update, so the order of these lines is not the order of the
		/// values.
		/// </summary>
		public const byte TimeSync    = 28;
		public const byte Cancel      = 126;
	}
}

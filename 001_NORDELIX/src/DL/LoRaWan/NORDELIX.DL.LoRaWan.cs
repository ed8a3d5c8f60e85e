/*
 * Command bytes for the LoRaWAN device: even numbers from 0 up to 18, plus 30 for Update.
 */
namespace NORDELIX.DL.LoRaWan
{
	public static class Commands
	{
		/// <summary>
		/// The char 'À' is U+00C0, which fits in a byte, so the cast keeps its code unchanged.
		/// </summary>
		public const byte DefaultAddr = (byte)'À';
		public const byte Header      = 0;
		public const byte GetParams   = 2;
		public const byte SetParams   = 4;
		public const byte Firmware    = 6;
		public const byte Log         = 8;
		public const byte DeleteLog   = 10;
		public const byte BatState    = 12;
		public const byte BatReset    = 14;
		public const byte BatGetmAh   = 16;
		public const byte BatSetmAh   = 18;
		public const byte Update      = 30;
	}
}

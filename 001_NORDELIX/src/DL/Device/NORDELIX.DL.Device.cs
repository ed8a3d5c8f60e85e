/*
 * Confirmation byte values. Each letter or digit constant is the ASCII code of its character, so A
 * is 0x41 and b is 0x62, and upper and lower case are distinct bytes.
 */
namespace NORDELIX.DL.Device
{
	public static class Confirmations
	{
		public const byte None      = 0;
		/// <summary>
		/// 0x80 is the top bit of the byte, above every ASCII character named here.
		/// </summary>
		public const byte NoEcho    = 0x80;
		public const byte A         = (byte)'A';
		public const byte B         = (byte)'B';
		public const byte D         = (byte)'D';
		public const byte E         = (byte)'E';
		public const byte I         = (byte)'I';
		public const byte L         = (byte)'L';
		public const byte P         = (byte)'P';
		public const byte R         = (byte)'R';
		public const byte S         = (byte)'S';
		public const byte T         = (byte)'T';
		public const byte W         = (byte)'W';
		public const byte X         = (byte)'X';
		public const byte b         = (byte)'b';
		public const byte d         = (byte)'d';
		public const byte r         = (byte)'r';
		public const byte s         = (byte)'s';
		public const byte w         = (byte)'w';
		public const byte Zero      = (byte)'0';
		public const byte One       = (byte)'1';
		public const byte Question  = (byte)'?';

		/// <summary>
		/// Read and Write hold the same bytes as R and W, so a switch over these constants can use
		/// only one of each pair as a case label.
		/// </summary>
		public const byte Read      = (byte)'R';
		public const byte Write     = (byte)'W';

	}
}

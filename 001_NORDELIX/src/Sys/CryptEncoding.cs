namespace NORDELIX.Sys
{
    /// <summary>
    /// Hex digits of the firmware files (TI-TXT lines).
    /// </summary>
    public static class CryptEncoding
    {
        /// <summary>
        /// Value 0..15 of a hex digit (either case); 0xFF for any other character.
        /// </summary>
        public static byte HexCharToByte(char c)
        {
            if (c >= '0' && c <= '9') return (byte)(c - '0');
            if (c >= 'A' && c <= 'F') return (byte)(c - 'A' + 10);
            if (c >= 'a' && c <= 'f') return (byte)(c - 'a' + 10);
            return 0xFF;
        }
    }
}

namespace NORDELIX.Sys
{
    /// <summary>
    /// Character set of the device LCD (HD44780 ROM A00): ASCII below 0x80, the German letters
    /// and the unit signs at their LCD codes.
    /// </summary>
    public static class LcdEncoding
    {
        private static readonly byte[] lcdBytes = { 0xDF, 0xE1, 0xEF, 0xF5, 0xE2, 0xE4, 0xF4 };
        private static readonly char[] lcdChars = { '°', 'ä', 'ö', 'ü', 'ß', 'µ', 'Ω' };

        /// <summary>
        /// The character of an LCD byte; with lcdchars the LCD special codes are translated,
        /// otherwise the byte is taken as Latin-1.
        /// </summary>
        public static char ByteToChar(byte b, bool lcdchars)
        {
            if (lcdchars)
            {
                int i = System.Array.IndexOf(lcdBytes, b);
                if (i >= 0) return lcdChars[i];
            }
            return (char)b;
        }

        /// <summary>
        /// The LCD bytes of a text; characters the LCD does not have become '?'.
        /// </summary>
        public static byte[] StringToBytes(string s)
        {
            s = s ?? "";
            var result = new byte[s.Length];
            for (int k = 0; k < s.Length; k++)
            {
                char c = s[k];
                int i = System.Array.IndexOf(lcdChars, c);
                if (i >= 0) result[k] = lcdBytes[i];
                else if (c < 0x80) result[k] = (byte)c;
                else result[k] = (byte)'?';
            }
            return result;
        }
    }
}

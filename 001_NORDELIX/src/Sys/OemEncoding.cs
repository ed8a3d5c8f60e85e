/*
 * Exposes DOS code page 850 as an Encoding: each count and conversion override forwards to the
 * provider's encoding, so inherited members such as GetString decode through it too. GetStringExt
 * reads a NUL-ended field from a byte buffer.
 */
using System;
using System.Text;

namespace NORDELIX.Sys
{
    /// <summary>
    /// DOS code page 850 of the device text fields.
    /// </summary>
    public class OemEncoding : Encoding
    {
        private static readonly Encoding oem = CodePagesEncodingProvider.Instance.GetEncoding(850);

        public override int GetByteCount(char[] chars, int index, int count) => oem.GetByteCount(chars, index, count);
        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex) => oem.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
        public override int GetCharCount(byte[] bytes, int index, int count) => oem.GetCharCount(bytes, index, count);
        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex) => oem.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
        public override int GetMaxByteCount(int charCount) => oem.GetMaxByteCount(charCount);
        public override int GetMaxCharCount(int byteCount) => oem.GetMaxCharCount(byteCount);

        /// <summary>
        /// The text of len bytes from start, ending at the first 0 byte.
        /// </summary>
        public string GetStringExt(byte[] data, int start, int len)
        {
            // Keeps the range inside data: with 10 bytes, start 6 and len 8, len becomes 4; a
            // negative result becomes 0.
            len = Math.Max(0, Math.Min(len, data.Length - start));
            int end = Array.IndexOf(data, (byte)0, start, len);
            // A 0 byte at index 8 with start 6 gives len 2, leaving the 0 byte out.
            if (end >= 0) len = end - start;
            return GetString(data, start, len);
        }

        public char GetChar(byte b)
        {
            // Code page 850 is single-byte, so one byte always yields exactly one character.
            return GetChars(new byte[] { b })[0];
        }
    }
}

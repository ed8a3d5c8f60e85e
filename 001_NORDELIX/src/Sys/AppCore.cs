/*
 * Provides shared helpers: static app flags and Xamarin.Forms platform checks, IntVal, which views
 * one long as clamped or cast integer types, ticks or bit flags, simple value holders, and
 * DataStruct, a byte buffer with typed field access, additive checksums and text encoders.
 * DataStruct multi-byte values go through BitConverter, so byte order follows the running machine.
 * The text helpers check bounds against Size and clip to it. The typed getters and setters rely on
 * the array's own bounds checks and throw past the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Xamarin.Forms;


namespace NORDELIX.Sys
{
  public static class AppCore
  {
    public static int PageTopPadding = 0;
    public static bool IsRunning;

    public static double DefaultFontSize { get { return Device.GetNamedSize( NamedSize.Medium, typeof( Label )) ; } }
    /// <summary>
    /// The platform is identified by comparing Device.RuntimePlatform with its string names.
    /// </summary>
    public static bool IsWindowsDevice { get { return Device.RuntimePlatform == "UWP"; } }
    public static bool IsAndroidDevice { get { return Device.RuntimePlatform == "Android"; } }
    public static bool IsiOSDevice { get { return Device.RuntimePlatform == "iOS"; } }
  }
}


namespace NORDELIX.Sys
{
  public struct IntVal
  {
    private long i;

    public IntVal( long I )
    {
      i = I;
    }

    /// <summary>
    /// Reading clamps into range, e.g. -5 gives 0 and 70000 gives 65535. The Int32 and UInt32 views
    /// below cast instead of clamping.
    /// </summary>
    public UInt16 UInt16
    {
      get
      {
        if (i < 0)
          return 0;
        else if (i > UInt16.MaxValue)
          return UInt16.MaxValue;
        return (UInt16)i;
      }
      set { i = value; }
    }

    public int Int32
    { 
      get { return (int)i; }
      set { i = value; }
    }

    public UInt32 UInt32
    {
      get { return (UInt32)i; }
      set { i = value; }
    }

    public Int64 Int64
    {
      get { return i; }
      set { i = value; }
    }

    public DateTime DateTime
    {
      // The long is read as DateTime ticks. A value outside the DateTime tick range makes the
      // constructor throw.
      get { return new System.DateTime(i); }
      set { i = value.Ticks;  }
    }
    
    /// <summary>
    /// The value counts as set when the masked result is positive, e.g. value 6 with flag 2 gives
    /// 2, so true.
    /// </summary>
    public bool GetFlag( long flag )
    { return (i & flag) > 0; }

    public void SetFlag( long flag, bool value )
    {
      if (value)
        i |= flag;
      else
        i &= ~flag;
    }
  }

  public class StringIntObj
  {
    public int Val;
    public string Text;

    /// <summary>
    /// Val is -1 whenever no number is passed in.
    /// </summary>
    public StringIntObj()
    {
      Val = -1;
      Text = "";
    }

    public StringIntObj( int AVal )
    {
      Val = AVal;
      Text = "";
    }

    public StringIntObj( string text )
    {
      Val = -1;
      Text = text;
    }

    public StringIntObj( string text, int AVal )
    {
      Val = AVal;
      Text = text;
    }
  }

  // *******************************************************
  // DATENTYPEN UND KLASSEN
  // *******************************************************
  public class TwoByteNumber
  {
    /// <summary>
    /// N, Z and C all read and write the same two bytes. Lo is Data[0] and Hi is Data[1], so on a
    /// little-endian machine Lo 0x34 and Hi 0x12 give N = 0x1234.
    /// </summary>
    public byte[] Data = new byte[2];

    public UInt16 N
    {
      get { return BitConverter.ToUInt16( Data, 0 ); }
      set { Array.Copy( BitConverter.GetBytes( value ), 0, Data, 0, 2 ); }
    }

    public Int16 Z
    {
      get { return BitConverter.ToInt16( Data, 0 ); }
      set { Array.Copy( BitConverter.GetBytes( value ), 0, Data, 0, 2 ); }
    }

    public Char C
    {
      get { return BitConverter.ToChar( Data, 0 ); }
      set { Array.Copy( BitConverter.GetBytes( value ), 0, Data, 0, 2 ); }
    }

    public byte Lo
    {
      get { return Data[0]; }
      set { Data[0] = value; }
    }

    public byte Hi
    {
      get { return Data[1]; }
      set { Data[1] = value; }
    }
  }

  // ------------------------------------------------------
  // FORTSCHRITTSANZEIGEN
  // ------------------------------------------------------
  public class ProgressRange
  {
    public double Start;
    public double Width;

    /// <summary>
    /// The defaults describe a range starting at 0 with width 1.
    /// </summary>
    public ProgressRange(double start = 0, double width = 1)
    {
      Start = start;
      Width = width;
    }
  }

  // BYTE-DATENBLÖCKE
  // ########################################################################
  public class DataStruct
  {
    public byte[] Data;
    protected int size;

    public DataStruct( int datalen )
    {
      // A negative length becomes an empty buffer.
      size = datalen > 0 ? datalen : 0;
      Data = new byte[ size ];
    }

    /// <summary>
    /// With copy false the buffer is the caller's array itself, so writes through either side show
    /// in both.
    /// </summary>
    public DataStruct( byte[] source, bool copy )
    {
      if (source == null || source.Length == 0)
      {
        size = 0;
        Data = new byte[size];
      }
      else
      {
        size = source.Length;
        if (copy)
        {
          Data = new byte[size];
          Array.Copy(source, 0, Data, 0, size);
        }
        else
          Data = source;
      }
    }

    /// <summary>
    /// This only allocates room for SetUnicodeTextList; the texts are not written.
    /// </summary>
    public DataStruct( List<string> texts, bool nullterminated )
    {
      size = NeededDataSize( texts, nullterminated );
      Data = new byte[size];
    }

    public int Size
    {
      get { return size; }
      set
      {
        // A different length replaces Data with a new zeroed array and drops the old contents. The
        // same length keeps the data.
        size = value;
        if (Data.Length != size)
          Reset();
      }
    }

    public virtual void Reset()
    {
      Data = new byte[size];
    }

    // CHECKSUMMEN
    // --------------------------------------------
    public byte ByteCRC()
    {
      // The byte sum wraps modulo 256, e.g. bytes 200 and 100 give 44.
      byte crc = 0;
      for (int i = 0; i < Data.Length; i++)
        crc += Data[i];
      return crc;
    }

    public UInt16 WordCRC()
    {
      UInt16 crc = 0;
      for (int i = 0; i < Data.Length; i++)
        crc += Data[i];
      return crc;
    }

    /// <summary>
    /// Sums the first len bytes modulo 65536. A len larger than Data.Length throws.
    /// </summary>
    public UInt16 WordCRC( int len )
    {
      UInt16 crc = 0;
      for (int i = 0; i < len; i++)
        crc += Data[i];
      return crc;
    }

    // LOW-LEVEL-FUNKTIONEN
    // --------------------------------------------

    public void CopyFrom(byte[] source, int sourceIndex, int destIndex, int len)
    {
      Array.Copy(source, sourceIndex, Data, destIndex, len);
    }

    public void CopyTo(int sourceIndex, byte[] ADest, int destIndex, int len)
    {
      Array.Copy(Data, sourceIndex, ADest, destIndex, len);
    }

    public bool GetBool(int startIndex)
    { return Data[startIndex] > 0; }

    public void SetBool(int destIndex, bool value)
    {
      Data[destIndex] = (byte)(value ? 1 : 0 );  }

    public sbyte GetInt8(int startIndex)
    { return (sbyte)Data[startIndex]; }

    public void SetInt8(int destIndex, sbyte value)
    {
      Data[ destIndex ] = (byte)value;
    }


    public UInt16 GetUInt16(int startIndex)
    {
      return BitConverter.ToUInt16(Data, startIndex);
    }

    public void SetUInt16(int destIndex, UInt16 value)
    {
      Array.Copy(BitConverter.GetBytes(value), 0, Data, destIndex, 2);
    }

    public Int16 GetInt16(int startIndex)
    {
      return BitConverter.ToInt16(Data, startIndex);
    }

    public void SetInt16(int destIndex, Int16 value)
    {
      Array.Copy(BitConverter.GetBytes(value), 0, Data, destIndex, 2);
    }

    public Char GetChar(int startIndex)
    {
      return BitConverter.ToChar(Data, startIndex);
    }

    public void SetChar(int destIndex, Char value)
    {
      Array.Copy(BitConverter.GetBytes(value), 0, Data, destIndex, 2);
    }

    public UInt32 GetUInt32(int startIndex)
    {
      return BitConverter.ToUInt32(Data, startIndex);
    }

    public void SetUInt32(int destIndex, UInt32 value)
    {
      Array.Copy(BitConverter.GetBytes(value), 0, Data, destIndex, 4);
    }

    public Int32 GetInt32(int startIndex)
    {
      return BitConverter.ToInt32(Data, startIndex);
    }

    public void SetInt32(int destIndex, Int32 value)
    {
      Array.Copy(BitConverter.GetBytes(value), 0, Data, destIndex, 4);
    }

    public Int64 GetInt64(int startIndex)
    {
      return BitConverter.ToInt64(Data, startIndex);
    }

    public void SetInt64(int destIndex, Int64 value)
    {
      Array.Copy(BitConverter.GetBytes(value), 0, Data, destIndex, 8);
    }

    public UInt64 GetUInt64(int startIndex)
    {
      return BitConverter.ToUInt64(Data, startIndex);
    }

    public void SetUInt64(int destIndex, UInt64 value)
    {
      Array.Copy(BitConverter.GetBytes(value), 0, Data, destIndex, 8);
    }

    public Single GetSingle(int startIndex)
    {
      return BitConverter.ToSingle(Data, startIndex);
    }

    public void SetSingle(int destIndex, Single value)
    {
      Array.Copy(BitConverter.GetBytes(value), 0, Data, destIndex, 4);
    }

    public Double GetDouble(int startIndex)
    {
      return BitConverter.ToDouble(Data, startIndex);
    }

    public void SetDouble(int destIndex, Double value)
    {
      Array.Copy(BitConverter.GetBytes(value), 0, Data, destIndex, 8);
    }

    // ANSI-Text lesen
    // --------------------------------------------
    public string GetAnsiText(int startIndex, int maxTextLength)
    {
      string result = "";
      if (startIndex >= 0 && startIndex < Size)
      {
        // Clips to the bytes left in the buffer, e.g. Size 10, start 8, max 5 reads at most 2.
        // Each byte becomes the char with the same code.
        maxTextLength = Math.Min(maxTextLength, Size - startIndex);
        for (int i = 0; i < maxTextLength; i++)
        {
          byte ch = Data[startIndex + i];
          if (ch == 0)
            break;
          result += ((char)ch).ToString();
        }
      }
      return result;
    }

    /// <summary>
    /// Reads the zero-separated word at zero-based wordIndex. For "AB\0CD\0" with wordIndex 1, A
    /// and B are skipped, the first zero raises curIndex to 1, C and D are collected and the second
    /// zero ends the loop, giving "CD". Adjacent zeros count as empty words.
    /// </summary>
    public string GetAnsiText(int startIndex, int maxTextLength, int wordIndex)
    {
      string result = "";
      int curIndex = 0;
      if (startIndex >= 0 && startIndex < Size)
      {
        maxTextLength = Math.Min(maxTextLength, Size - startIndex);
        for (int i = 0; i < maxTextLength; i++)
        {
          byte ch = Data[startIndex + i];
          if (ch == 0)
          {
            curIndex++;
            if (curIndex <= wordIndex)
              continue;
            break;
          }
          else if (curIndex == wordIndex)
          {
            result += ((char)ch).ToString();
          }
        }
      }
      return result;
    }

    public void SetAnsiText(int startIndex, int maxTextLength, string text)
    {
      if (startIndex >= 0 && startIndex < Size)
      {
        maxTextLength = Math.Min(maxTextLength, Size - startIndex);
        int idx = 0;
        if (!string.IsNullOrEmpty(text))
        {
          // Only the low byte of each char is stored. Text longer than the field is cut, and then
          // idx exceeds the limit, so no padding follows.
          for (int i = idx; i < Math.Min(text.Length, maxTextLength); i++)
            Data[startIndex + i] = (byte)text[i];
          idx += text.Length;
        }
        // The rest of the field is zeroed, e.g. "ABC" in a 5-byte field gives A, B, C, 0, 0. A
        // text that fills the field gets no terminator.
        for (int i = idx; i < maxTextLength; i++)
        {
          Data[startIndex + i] = 0;
        }
      }
    }

    // Unicode-Text lesen
    // --------------------------------------------
    public string GetUnicodeText(int startIndex, int maxTextLength)
    {
      string result = "";
      if (startIndex >= 0 && startIndex < Size)
      {
        // A negative length means everything up to the end of the buffer. Lengths count 2-byte
        // characters.
        if (maxTextLength < 0) maxTextLength = (Size - startIndex) / 2;
        maxTextLength = Math.Min(maxTextLength, (Size - startIndex) / 2);
        for (int i = 0; i < maxTextLength; i++)
        {
          UInt16 ch = GetUInt16(startIndex + 2 * i);
          if (ch == 0)
            break;
          result += ((char)ch).ToString();
        }
      }
      return result;
    }

    public string GetUnicodeText(int startIndex, int maxTextLength, ref int newDataPos)
    {
      string result = GetUnicodeText(startIndex, maxTextLength);
      // With a negative length the position moves past the text and its terminator, e.g. "AB" at
      // 10 gives 16. With a fixed length it moves over the whole field, whatever the text length.
      if (maxTextLength < 0)
        maxTextLength = string.IsNullOrEmpty(result) ? 1 : result.Length + 1;
      newDataPos = startIndex + 2 * maxTextLength;
      return result;
    }

    public int SetUnicodeText(int startIndex, int maxTextLength, string text, bool nullterminated = false)
    {
      if (startIndex >= 0 && startIndex < Size)
      {
        // A negative length sizes the field to the text, or to 0 for an empty or null text.
        if (maxTextLength < 0)
          maxTextLength = string.IsNullOrEmpty(text) ? 0 : text.Length;
        maxTextLength = Math.Min(maxTextLength, (Size - startIndex) / 2);
        int idx = 0;
        if (!string.IsNullOrEmpty(text))
        {
          for (int i = idx; i < Math.Min(text.Length, maxTextLength); i++)
            SetUInt16(startIndex + 2 * i, text[i]);
          idx += text.Length;
        }
        for (int i = idx; i < maxTextLength; i++)
        {
          SetUInt16(startIndex + 2 * i, 0); 
        }
        // The return value is the position after the field. A 2-byte zero terminator is added only
        // when at least two bytes remain, e.g. Size 20, start 4, "ABC", -1, nullterminated writes
        // bytes 4 to 9, the terminator at 10, and returns 12.
        idx = startIndex + 2 * maxTextLength;
        if (nullterminated && (idx < Size - 1))
        {
          SetUInt16(idx, 0);
          idx += 2;
        }
        return idx;
      }
      else
        return startIndex;
    }


    // RAW-Text
    // ----------------------------------------
    public string GetHexText(int startIndex, int length)
    {
      string result = "";
      if (startIndex >= 0 && startIndex < Size)
      {
        length = Math.Min(length, Size - startIndex);
        // Each byte gives two uppercase hex digits, e.g. 0x0A, 0xFF gives "0AFF".
        for (int i = 0; i < length; i++)
          result += Data[startIndex + i].ToString("X2");
      }
      return result;
    }

    public void SetHexText(int startIndex, int length, string text, bool padright = false)
    {
      if (startIndex >= 0 && startIndex < Size)
      {
        length = Math.Min(length, Size - startIndex);
        int textlen = length << 1;
        // A "0x" or "$" prefix is removed. The rightmost 2*length digits are kept and zero-padded,
        // e.g. length 2 with "0xABC" becomes "0ABC", so 0x0A, 0xBC. With padright it becomes
        // "ABC0", so 0xAB, 0xC0.
        if (text.StartsWith("0x"))
          text = text.Substring(2);
        if (text.StartsWith("$"))
          text = text.Substring(1);
        if (text.Length > textlen)
          text = text.Substring(text.Length - textlen, textlen);
        if (text.Length < textlen)
          text = padright? text.PadRight(textlen, '0'): text.PadLeft(textlen, '0');
        if (!string.IsNullOrEmpty(text))
        {
          int idx = startIndex;
          int ts = 0;
          while (idx < startIndex + length)
          {
            try
            {
              Data[idx] = Convert.ToByte(text.Substring(ts, 2), 16);
            }
            catch
            {
              // A pair that is not valid hex stores 0 instead of stopping.
              Data[idx] = 0;
            }
            idx++;
            ts += 2;
          }
        }
      }
    }

    // CHARLIST
    // ********************************************
    public static int NeededDataSize( List<string> texts, bool nullterminated )
    {
      // Counts 2 bytes per character plus 2 per entry when terminated, so the result matches what
      // SetUnicodeTextList writes. Example: "AB", "" and null, terminated, gives 4 + 2 + 2 + 2 =
      // 10.
      if (texts == null)
        return 0;
      var result = 0;
      string x;
      for (int i = 0; i < texts.Count; i++)
      {
        x = texts[i];
        if (!string.IsNullOrEmpty(x))
          result += 2 * x.Length;
        if (nullterminated)
          result += 2;
      }
      return result;
    }

    /// <summary>
    /// Texts are written back to back, each at the offset returned by the previous one, and the end
    /// offset is returned. Once the offset reaches Size, SetUnicodeText returns it unchanged, so
    /// the remaining texts are dropped.
    /// </summary>
    public int SetUnicodeTextList( int startIndex, List<string> texts, bool nullterminated )
    {
      int ofs = startIndex;
      if (texts != null)
      {
        for (int i = 0; i < texts.Count; i++)
          ofs = SetUnicodeText(ofs, -1, texts[i], nullterminated );
      }
      return ofs;
    }
  }  
}

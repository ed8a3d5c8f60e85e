/*
 * Table-driven 16- and 32-bit CRC calculators, each built from a polynomial passed to the
 * constructor. CrcTable16 works low bit first: it shifts right and indexes the table by the low
 * CRC byte XOR the input. CrcTable32 works high bit first: it shifts left and indexes by the top
 * byte. The running value lives in CRC, which BuildCrc resets to the preset before feeding bytes
 * through AddToCrc, so one instance cannot serve two computations at once. No final XOR is
 * applied.
 */
namespace NORDELIX.DL
{
  public class CrcTable16
  {
    public ushort[] Data;
    public ushort CRC;

    public CrcTable16(ushort APolynomial)
    {
      CRC = 0;
      Data = new ushort[256];
      BuildTable(APolynomial);
    }

    public void BuildTable(ushort APolynomial)
    {
      ushort value;
      byte i;
      for (ushort first = 0; first < 256; ++first)
      {
        value = first;
        for (i = 0; i < 8; i++)
        {
          if ((value & 0x0001) == 1)
          {
            value >>= 1;
            value ^= APolynomial;
          }
          else
          {
            value >>= 1;
          }
        }
        Data[first] = value;
      }
    }

    public ushort BuildCrc(byte[] buffer, ushort preset, int len)
    {
      CRC = preset;
      for (int i = 0; i < len; i++) AddToCrc(buffer[i]);
      return CRC;
    }

    /// <summary>
    /// Bytes run from start up to len exclusive, so start 2 and len 5 cover bytes 2 to 4.
    /// </summary>
    public ushort BuildCrc(byte[] buffer, ushort preset, int start, int len)
    {
      CRC = preset;
      for (int i = start; i < len; i++) AddToCrc(buffer[i]);
      return CRC;
    }

    public ushort AddToCrc(byte AValue)
    {
      int I = ((byte)CRC ^ AValue) & 0xff;
      CRC = (ushort)((CRC >> 8) ^ Data[I]);
      return CRC;
    }
  }

  public class CrcTable32
  {
    public uint[] Data;
    public uint CRC;

    public CrcTable32(uint APolynomial)
    {
      CRC = 0;
      Data = new uint[256];
      BuildTable(APolynomial);
    }

    public void BuildTable(uint APolynomial)
    {
      byte mask, hByte;
      uint Crc;
      uint Poly, b31;
      for (int I = 0; I < 256; I++)
      {
        Crc = 0;
        hByte = (byte)I;
        mask = 0x80;
        Poly = (APolynomial << 8) >> 1;
        b31 = (byte)(APolynomial >> 24);
        b31 >>= 1;
        b31 |= 0x80;
        // Each set bit of hByte at mask is cleared by XOR with b31 while Poly is XORed into Crc.
        // Then all three shift right, with b31's low bit entering Poly's top bit. Index 0 gives 0.
        while (hByte > 0)
        {
          if (hByte >= mask)
          {
            hByte ^= (byte)b31;
            Crc ^= Poly;
          }
          mask >>= 1;
          Poly >>= 1;
          if (((byte)b31 & 1) == 1) Poly |= 0x80000000;
          b31 >>= 1;
        }
        Data[I] = Crc;
      }
    }

    public uint BuildCrc(byte[] ABuf, uint APreset, int ALength)
    {
      CRC = APreset;
      for (int i = 0; i < ALength; i++) AddToCrc(ABuf[i]);
      return CRC;
    }

    public uint AddToCrc(byte AValue)
    {
      byte part = (byte)(CRC >> 24);
      part = (byte)(AValue ^ part);
      CRC = (CRC << 8) ^ Data[part];
      return CRC;
    }
  }
}

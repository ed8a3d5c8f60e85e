/*
 * Defines the XModem control bytes and an 8-byte parameter record whose properties read and write
 * it in place through BitConverter, so the byte order is the machine's.
 */
using System;
using System.Text;

namespace NORDELIX.DL
{
    public class XModemCommand
    {
        public const byte SOH = 0x01;
        public const byte EOT = 0x04;
        public const byte ACK = 0x06;
        public const byte NAK = 0x15;
        public const byte CAN = 0x18;

        public byte[] Data;

        public XModemCommand()
        {
            Data = new byte[8];
        }

        /// <summary>
        /// Stored in hundreds in bytes 0-1: 9600 writes 96 and reads back as 9600, remainders under
        /// 100 are lost, and zero or negative values write 0.
        /// </summary>
        public int Baud
        {
            get
            {
                return BitConverter.ToUInt16(Data, 0) * 100;
            }
            set
            {
                ushort freq = 0;
                if (value > 0)
                {
                    freq = (ushort)(value / 100);
                }
                Array.Copy(BitConverter.GetBytes(freq), 0, Data, 0, 2);
            }
        }
        /// <summary>
        /// Mode uses bytes 2-3 and Size bytes 4-7.
        /// </summary>
        public UInt16 Mode
        {
            get
            {
                return BitConverter.ToUInt16(Data, 2);
            }
            set
            {
                Array.Copy(BitConverter.GetBytes(value), 0, Data, 2, 2);
            }
        }
        public UInt32 Size
        {
            get
            {
                return BitConverter.ToUInt32(Data, 4);
            }
            set
            {
                Array.Copy(BitConverter.GetBytes(value), 0, Data, 4, 4);
            }
        }
    }
}

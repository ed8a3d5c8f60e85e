/*
 * Holds a 24-bit address in the first three bytes of a 4-byte DataStruct, with a separate Source
 * byte in the fourth, and formats the address as dashed decimal bytes, a plain integer or
 * hexadecimal. The byte properties and Address read the same Data array, so changing one changes
 * the others.
 */
namespace NORDELIX.DL.Specialization
{
    using System;
    using NORDELIX.Sys;

    public class ObjectAddress : DataStruct
    {
        public string Title;

        public ObjectAddress()
            : base(4)
        {
            return;
        }

        public int LowByte
        {
            get { return Data[0]; }
            set { Data[0] = Core.RangeByte(value); }
        }

        public int MidByte
        {
            get { return Data[1]; }
            set { Data[1] = Core.RangeByte(value); }
        }

        public int HighByte
        {
            get { return Data[2]; }
            set { Data[2] = Core.RangeByte(value); }
        }

        public int Address
        {
            // The mask drops the fourth byte, which belongs to Source, leaving bits 0-23.
            get { return GetInt32(0) & 0xFFFFFF; }
            set
            {
                // The 32-bit write at offset 0 also covers Data[3], so the Source byte is saved
                // here and put back afterwards; without this, setting Address would overwrite
                // Source.
                byte fill   = Data[3];
                SetInt32(0, Core.RangeInt(value, 0, 0xFFFFFF));
                Data[3] = fill;
            }
        }

        public int Source
        {
            get { return Data[3]; }
            set { Data[3] = Core.RangeByte(value); }
        }

        public string AsString(string format = "O", int len = 3)
        {
            if (len <= 0)
            {
                return "";
            }

            string s;

            if (String.Compare(format, "X", true) == 0)
            {
                switch (len)
                {
                    case 1:
                        s = "0x" + Address.ToString("X2");
                        break;
                    case 2:
                        s = "0x" + Address.ToString("X4");
                        break;
                    default:
                        s = "0x" + Address.ToString("X6");
                        break;
                }

                return s;
            }

            if (String.Compare(format, "I", true) == 0)
            {
                switch (len)
                {
                    case 1:
                        s = (Address & 0xFF).ToString();
                        break;
                    case 2:
                        s = (Address & 0xFFFF).ToString();
                        break;
                    default:
                        s = Address.ToString();
                        break;
                }

                return s;
            }

            switch (len)
            {
                case 1:
                    s = LowByte.ToString();
                    break;
                case 2:
                    s = MidByte.ToString() + "-" + LowByte.ToString();
                    break;
                default:
                    s = HighByte.ToString() + "-" + MidByte.ToString() + "-" + LowByte.ToString();
                    break;
            }

            return s;
        }

        /// <summary>
        /// Combines all three forms at the same length, e.g. "1-2-3 (66051; 0x010203)" for high,
        /// mid and low bytes 1, 2, 3 when Address reads 0x010203.
        /// </summary>
        public string AsDetail(int len = 3)
        {
            return AsString("O", len) + " (" + AsString("I", len) + "; " + AsString("X", len) + ")";
        }
    }
}

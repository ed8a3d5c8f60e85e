/*
 * Cuts a byte buffer into 128-byte XModem blocks and keeps a small window of them. Fill reads
 * onward from DataPos while DataRemaining counts down, first dropping blocks marked Sent, then
 * topping the list up with newly numbered blocks.
 */
using System;
using System.Collections.Generic;

namespace NORDELIX.DL
{
    public class XModemBlock
    {
        public byte Type;
        public byte Number;
        public byte XOR;
        public byte CRC;
        public byte[] Data;
        public bool Sent;

        /// <summary>
        /// Number is kept to one byte and XOR holds its complement, so 3 gives 0xFC.
        /// </summary>
        public XModemBlock(uint ANumber = 0)
        {
            Type = 0x01;
            Number = (byte)ANumber;
            XOR = (byte)(ANumber ^ 0xFF);
            Data = new byte[128];
        }
    }

    public class XModemBlocks : List<XModemBlock>
    {
        public byte[] Data;
        public uint DataRemaining;
        public int DataPos;

        public uint Number;

        public uint Total;
        public uint Sent;

        public XModemBlocks(byte[] AData, int ADataSize)
        {
            Data = AData;
            DataPos = 0;
            // A negative size or one larger than the array falls back to the whole array.
            if ((ADataSize < 0) || (ADataSize > AData.Length))
            {
                DataRemaining = (uint)AData.Length;
            }
            else
            {
                DataRemaining = (uint)ADataSize;
            }
            // Rounds up: 300 bytes are 2 full blocks plus 1 partial, so Total is 3.
            Total = DataRemaining / 128;
            if ((DataRemaining % 128) != 0)
            {
                Total++;
            }
            Number = 1;
            Sent = 0;
        }

        // Without a count one block is in flight at a time, as plain XModem.
        public void Fill(int AMaxCount = 1)
        {
            // Removing from the end keeps the remaining indices valid.
            for (int i = Count - 1; i >= 0; i--)
            {
                if (this[i].Sent)
                {
                    RemoveAt(i);
                }
            }

            // Adds only enough blocks to reach AMaxCount: with 1 queued and a maximum of 4, three
            // are built.
            for (int i = Count + 1; i <= AMaxCount; i++)
            {
                if (DataRemaining > 0)
                {
                    XModemBlock b = new XModemBlock(Number);
                    for (int j = 0; j < 128; j++)
                    {
                        if (DataRemaining > 0)
                        {
                            b.Data[j] = Data[DataPos];
                            DataRemaining--;
                            DataPos++;
                        }
                        else
                        {
                            // A short last block is padded with byte 26.
                            b.Data[j] = 26;
                        }
                        // CRC is the 8-bit sum of all 128 bytes, padding included.
                        b.CRC = (byte)(b.CRC + b.Data[j]);
                    }
                    Add(b);
                    // Numbers wrap from 255 back to 0.
                    Number = (Number + 1) % 256;
                }
            }
        }
    }
}

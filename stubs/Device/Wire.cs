// Stands in for the data logger's firmware: the framing every logger family shares (echoes,
// block checksums, hi/lo nibble writes, XModem, the 256-byte data blocks, the device clock).
using System;
using System.Collections.Generic;
using System.Text;

namespace NORDELIX.Device
{
    /// <summary>
    /// Base of the logger stand-ins: one instance holds the logger's memory (its blocks and
    /// measurement) for the whole life of the server; Serve answers one connection.
    /// </summary>
    public abstract class WireLogger
    {
        protected const int ByteTimeout = 3000;

        /// <summary>Log sink (console in the program, null in tests).</summary>
        public Action<string> Log;

        /// <summary>Device clock: the local wall clock plus this offset (set by the app's time writes).</summary>
        protected long ClockOffsetMs;

        protected readonly object Sync = new object();

        public abstract void Serve(Link link, Func<bool> stopping);

        protected void Trace(string text)
        {
            Log?.Invoke(GetType().Name.Replace("Logger", "") + ": " + text);
        }

        // ---------------------------------------------------------------- time

        public static readonly DateTime Base1990 = new DateTime(1990, 1, 1);

        /// <summary>Milliseconds since 1990-01-01 (the logger's 6-byte time).</summary>
        public static long ToMs(DateTime t) => (t.Ticks - Base1990.Ticks) / TimeSpan.TicksPerMillisecond;

        public static DateTime FromMs(long ms) => new DateTime(Base1990.Ticks + ms * TimeSpan.TicksPerMillisecond);

        protected long NowMs => ToMs(DateTime.Now) + ClockOffsetMs;

        public static byte[] Time6(long ms)
        {
            byte[] b = BitConverter.GetBytes(ms);
            byte[] r = new byte[6];
            Array.Copy(b, r, 6);
            return r;
        }

        public static long Time6(byte[] data, int offset)
        {
            long v = 0;
            for (int i = 5; i >= 0; i--) v = (v << 8) | data[offset + i];
            return v;
        }

        protected static void PutTime6(byte[] data, int offset, long ms) => Array.Copy(Time6(ms), 0, data, offset, 6);

        // ---------------------------------------------------------------- little-endian fields

        protected static void PutU16(byte[] d, int o, int v) { d[o] = (byte)v; d[o + 1] = (byte)(v >> 8); }
        protected static void PutU32(byte[] d, int o, long v) { for (int i = 0; i < 4; i++) d[o + i] = (byte)(v >> (8 * i)); }
        protected static int U16(byte[] d, int o) => d[o] | (d[o + 1] << 8);
        protected static uint U32(byte[] d, int o) => BitConverter.ToUInt32(d, o);

        protected static void PutText(byte[] d, int o, string s, int max)
        {
            for (int i = 0; i < s.Length && i < max; i++) d[o + i] = (byte)s[i];
        }

        // ---------------------------------------------------------------- checksums

        protected static byte Sum8(byte[] data, int offset = 0, int count = -1)
        {
            if (count < 0) count = data.Length - offset;
            byte s = 0;
            for (int i = 0; i < count; i++) s += data[offset + i];
            return s;
        }

        protected static ushort Sum16(byte[] data)
        {
            ushort s = 0;
            foreach (byte b in data) s += b;
            return s;
        }

        /// <summary>Reflected 16-bit CRC as the loggers keep it at the end of their blocks.</summary>
        protected static ushort Crc16(byte[] data, int count, ushort polynomial, ushort preset)
        {
            ushort crc = preset;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int k = 0; k < 8; k++)
                    crc = (ushort)(((crc & 1) != 0) ? ((crc >> 1) ^ polynomial) : (crc >> 1));
            }
            return crc;
        }

        // ---------------------------------------------------------------- block transfer

        /// <summary>Block read reply: the block, then its 8-bit sum.</summary>
        protected static void SendBlock(Link link, byte[] data)
        {
            byte[] buf = new byte[data.Length + 1];
            Array.Copy(data, buf, data.Length);
            buf[data.Length] = Sum8(data);
            link.Write(buf);
        }

        /// <summary>
        /// Block write: the app sends the block from its last byte to its first, each byte as high
        /// and low nibble. The logger answers the 16-bit sum; the app answers 1 (accepted) or
        /// another value; on 1 the logger confirms with 1 when finalReply is set.
        /// Returns the block, or null when it was not accepted.
        /// </summary>
        protected byte[] ReceiveHiLo(Link link, int length, bool finalReply = true)
        {
            byte[] data = new byte[length];
            for (int k = 0; k < length; k++)
            {
                int hi = link.Read(ByteTimeout);
                int lo = hi < 0 ? -1 : link.Read(ByteTimeout);
                if (hi < 0 || lo < 0 || hi > 15 || lo > 15)
                {
                    Trace("hi/lo write broken off after " + k + " of " + length + " bytes");
                    return null;
                }
                data[length - 1 - k] = (byte)((hi << 4) | lo);
            }
            ushort sum = Sum16(data);
            link.Write((byte)sum, (byte)(sum >> 8));
            int conf = link.Read(5000);
            if (conf != 1)
            {
                Trace("hi/lo write not confirmed (" + conf + ")");
                return null;
            }
            if (finalReply) link.Write(1);
            return data;
        }

        /// <summary>
        /// XModem receive (8-bit sum): invites with NAK, acknowledges each 132-byte block, ends
        /// at EOT. Returns the data (a multiple of 128 bytes), or null when it was broken off.
        /// </summary>
        protected byte[] XModemReceive(Link link)
        {
            List<byte> data = new List<byte>();
            link.Write(0x15);
            int last = -1;
            int naks = 0;
            while (true)
            {
                int b = link.Read(10000);
                if (b < 0) { Trace("XModem receive: timeout"); return null; }
                if (b == 0x04) { link.Write(0x06); return data.ToArray(); }
                if (b == 0x18) { Trace("XModem receive: cancelled"); return null; }
                if (b != 0x01 && b != 0x02) continue;
                byte[] rest = link.Read(131, ByteTimeout);
                if (rest == null) { Trace("XModem receive: short block"); return null; }
                bool ok = (rest[0] ^ rest[1]) == 0xFF && Sum8(rest, 2, 128) == rest[130];
                if (ok)
                {
                    if (rest[0] != last)
                    {
                        for (int i = 0; i < 128; i++) data.Add(rest[2 + i]);
                        last = rest[0];
                    }
                    link.Write(0x06);
                }
                else
                {
                    if (++naks > 20) { link.Write(0x18); return null; }
                    link.Write(0x15);
                }
            }
        }

        /// <summary>
        /// XModem send (8-bit sum): waits for the app's NAK, sends the data in 128-byte blocks
        /// numbered from 1 (the last one filled up with pad), each acknowledged, and ends with EOT.
        /// The app's EOT or CAN instead of an acknowledge breaks the transfer off.
        /// </summary>
        protected bool XModemSend(Link link, byte[] data, byte pad = 0x1A, int ackTimeoutMs = 5000)
        {
            int b;
            do { b = link.Read(5000); } while (b >= 0 && b != 0x15);
            if (b < 0) return false;
            int blocks = (data.Length + 127) / 128;
            byte number = 1;
            for (int i = 0; i < blocks; i++)
            {
                byte[] frame = new byte[132];
                frame[0] = 0x01;
                frame[1] = number;
                frame[2] = (byte)(number ^ 0xFF);
                for (int j = 0; j < 128; j++)
                {
                    int p = i * 128 + j;
                    frame[3 + j] = p < data.Length ? data[p] : pad;
                }
                frame[131] = Sum8(frame, 3, 128);
                int tries = 0;
                do
                {
                    link.Write(frame);
                    b = link.Read(ackTimeoutMs);
                } while (b != 0x06 && b >= 0 && b != 0x04 && b != 0x18 && ++tries < 5);
                if (b != 0x06) return false;
                number++;
            }
            link.Write(0x04);
            b = link.Read(3000);
            return true;
        }

        /// <summary>Reads hi/lo nibble pairs into bytes.</summary>
        protected static byte[] FromNibbles(byte[] nib, int offset, int count)
        {
            byte[] r = new byte[count];
            for (int i = 0; i < count; i++) r[i] = (byte)(((nib[offset + 2 * i] & 0x0F) << 4) | (nib[offset + 2 * i + 1] & 0x0F));
            return r;
        }

        protected static string Hex(byte[] d, int count = 16)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < d.Length && i < count; i++) sb.Append(d[i].ToString("X2")).Append(' ');
            return sb.ToString().TrimEnd();
        }
    }

    /// <summary>
    /// The measured-data stream: 256 payload bytes per block, each block followed by its 16-bit
    /// sum (little-endian) and a closing byte; the app acknowledges every full block with 1 and
    /// ends the transfer with 0.
    /// </summary>
    internal sealed class BlockStream
    {
        private readonly Link link;
        private readonly byte[] block = new byte[256];
        private int count;
        private ushort sum;
        public bool Stopped { get; private set; }
        public int Blocks { get; private set; }

        public BlockStream(Link link) { this.link = link; }

        public void Put(byte b)
        {
            if (Stopped) return;
            block[count++] = b;
            sum += b;
            if (count == 256)
            {
                Flush();
                // The app acknowledges each block (pre-confirmations may already be waiting);
                // 0 or silence means it has finished.
                int ack = link.Read(10000);
                if (ack != 1) Stopped = true;
            }
        }

        public void Put(byte[] data)
        {
            foreach (byte b in data) Put(b);
        }

        private void Flush()
        {
            byte[] buf = new byte[259];
            Array.Copy(block, buf, 256);
            buf[256] = (byte)sum;
            buf[257] = (byte)(sum >> 8);
            buf[258] = 0;
            link.Write(buf);
            Blocks++;
            count = 0;
            sum = 0;
        }

        /// <summary>Pads the last block with zeros and sends it.</summary>
        public void Finish()
        {
            if (Stopped || count == 0) return;
            while (count < 256) block[count++] = 0;
            Flush();
        }
    }
}

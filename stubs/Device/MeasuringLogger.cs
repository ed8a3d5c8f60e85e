// Stands in for the measuring part of a data logger's firmware (NX and N7 families): the command
// loop with its echoes, a measurement recorded on the logger's own clock (values computed from
// the time), the variables block, the time-range data stream, current values, set to zero and
// the logbooks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORDELIX.Device
{
    public abstract class MeasuringLogger : WireLogger
    {
        /// <summary>Offsets of the variables block (they differ between the families).</summary>
        protected struct VarsLayout
        {
            public int Size, Ctrl, Bat, Hours, Used, Start, Current, StartIv, From, MemFrom, CurIv, Until, MemUntil, Count, ByteLen;
        }

        protected enum Kind { Analog, Temperature, Humidity, Status, NxImpulse, Counter, Flow, TestPressure }

        /// <summary>A stored channel, in record order.</summary>
        protected struct Channel
        {
            public int Slot, Bytes, Digits, Start, CounterBytes, FlowBytes;
            public uint Width;
            public Kind Kind;
            public double Res => Bytes == 1 ? 255 : Bytes == 2 ? 65535 : Bytes == 3 ? 16777215 : 4294967295;
        }

        public readonly byte[] Vars;
        protected readonly VarsLayout VL;

        protected long measStartMs;
        protected long dataFromMs;
        protected long stoppedAtMs = -1;
        protected readonly double[] zero = new double[64];
        protected readonly int[] offsets = new int[64];
        protected bool zeroing = true;

        protected readonly List<(long Ms, uint Status)> statusLog = new List<(long, uint)>();
        protected readonly List<string> textLog = new List<string>();

        public long FirmwareBytesReceived { get; protected set; }
        public int FirmwareUpdates { get; protected set; }

        protected MeasuringLogger(VarsLayout layout)
        {
            VL = layout;
            Vars = new byte[layout.Size];
        }

        public abstract byte Address { get; }
        protected abstract long IntervalMs { get; }
        protected abstract long MemoryBytes { get; }
        protected abstract List<Channel> RecordChannels();
        protected abstract void SendHeader(Link link);
        protected abstract void Command(Link link, int cmd, int conf);

        /// <summary>Starts the measurement two days back, aligned to the interval.</summary>
        protected void StartMeasurement()
        {
            long iv = IntervalMs;
            measStartMs = (NowMs - 2L * 24 * 3600 * 1000) / iv * iv;
            dataFromMs = measStartMs;
            PutU16(Vars, VL.Ctrl, 0x8000);
            PutU16(Vars, VL.Bat, 85);
            PutU32(Vars, VL.Hours, 1234);
            AddLog(measStartMs - 60000, 0x0001, "Reset");
            AddLog(measStartMs, 0x8008, "Measurement started");
            UpdateVars();
        }

        // ---------------------------------------------------------------- protocol loop

        public override void Serve(Link link, Func<bool> stopping)
        {
            while (!stopping() && !link.Closed)
            {
                int b = link.Read(200);
                if (b < 0x80) continue;                // idle: acknowledgements, another logger's bytes
                if ((b & 0x7F) != Address) continue;   // another logger's address
                link.Write(Address);
                int cmd = link.Read(2000);
                if (cmd < 0) continue;
                if (cmd >= 0x80) { link.PushBack((byte)cmd); continue; }
                if (cmd == 0x7E) { Trace("ping"); continue; }   // search and ping: the address was the answer
                link.Write((byte)cmd);
                lock (Sync)
                {
                    try
                    {
                        if (cmd == 0x00) { Trace("read header"); SendHeader(link); continue; }
                        int conf = link.Read(cmd == 0x0E ? 300 : 2000);
                        if (conf >= 0x80) { link.PushBack((byte)conf); conf = -1; }
                        if (conf < 0) { Command(link, cmd, 0); continue; }   // a command without confirmation
                        link.Write((byte)conf);
                        Command(link, cmd, conf);
                    }
                    catch (Exception e)
                    {
                        Trace("error: " + e.Message);
                    }
                }
            }
        }

        // ---------------------------------------------------------------- measurement

        protected int RecordLength
        {
            get
            {
                int n = 0;
                foreach (Channel c in RecordChannels()) n += c.Bytes;
                return n;
            }
        }

        /// <summary>Index range of the stored records (last &lt; first when there are none).</summary>
        protected void RecordRange(out long first, out long last)
        {
            long iv = IntervalMs;
            long end = stoppedAtMs >= 0 ? stoppedAtMs : NowMs;
            first = dataFromMs <= measStartMs ? 0 : (dataFromMs - measStartMs + iv - 1) / iv;
            last = end < measStartMs ? -1 : (end - measStartMs) / iv;
            long capacity = MemoryBytes / Math.Max(1, RecordLength);
            if (last - first + 1 > capacity) first = last - capacity + 1;
        }

        protected long RecordTime(long k) => measStartMs + k * IntervalMs;

        /// <summary>A channel's measured value at a time (computed, so every read agrees).</summary>
        protected double Value(Channel c, long ms)
        {
            double hours = ms / 3600000.0;
            double day = Math.Sin(2 * Math.PI * (hours - 9) / 24);
            double tide = Math.Sin(2 * Math.PI * hours / 12.42 + c.Slot);
            double scale = Math.Pow(10, c.Digits);
            double start = c.Start / scale, width = c.Width / scale;
            switch (c.Kind)
            {
                case Kind.Temperature: return 12 + 8 * day + 0.5 * tide;
                case Kind.Humidity: return 60 - 20 * day;
                case Kind.TestPressure: return TestPressure(ms);
                default: return start + width * (0.5 + 0.15 * tide + 0.02 * day);
            }
        }

        /// <summary>Length of one pressure test cycle (the pressure channel of a test logger repeats it).</summary>
        protected const long TestCycleMs = 3 * 3600 * 1000L;

        /// <summary>
        /// Phases of the pressure test cycle: start minute, phase kind (as the logger's test phase
        /// numbers them) and the pressure in bar at the start of the phase.
        /// </summary>
        protected static readonly (int Minute, byte Kind, double Bar)[] TestCycle =
        {
            (0, 1, 0.2),      // rest
            (10, 6, 0.2),     // pressurise
            (30, 7, 15.0),    // saturation
            (90, 9, 14.7),    // pressure drop test
            (100, 10, 8.0),   // pressure lowering
            (160, 5, 7.9),    // release
        };

        /// <summary>Pressure in bar at a time: the test cycle, linear between its phases.</summary>
        protected static double TestPressure(long ms)
        {
            double min = (((ms % TestCycleMs) + TestCycleMs) % TestCycleMs) / 60000.0;
            for (int i = 0; i < TestCycle.Length; i++)
            {
                double m0 = TestCycle[i].Minute;
                double m1 = i + 1 < TestCycle.Length ? TestCycle[i + 1].Minute : TestCycleMs / 60000.0;
                double b1 = i + 1 < TestCycle.Length ? TestCycle[i + 1].Bar : TestCycle[0].Bar;
                if (min >= m0 && min < m1) return TestCycle[i].Bar + (b1 - TestCycle[i].Bar) * (min - m0) / (m1 - m0);
            }
            return TestCycle[0].Bar;
        }

        protected byte[] BuildRecord(long ms)
        {
            List<Channel> chs = RecordChannels();
            byte[] rec = new byte[RecordLength];
            int p = 0;
            long k = Math.Max(0, (ms - measStartMs) / IntervalMs);
            foreach (Channel c in chs)
            {
                switch (c.Kind)
                {
                    case Kind.NxImpulse:
                        if (c.CounterBytes > 0) { PutU32(rec, p, ((uint)(k * 3) << 1) | 1); p += 4; }
                        if (c.FlowBytes > 0) { PutU16(rec, p, (3 << 1) | 1); p += 2; }
                        break;
                    case Kind.Counter:
                        PutUInt(rec, p, c.Bytes, ((ulong)(k * 3) << 1) | 1);
                        p += c.Bytes;
                        break;
                    case Kind.Flow:
                        PutUInt(rec, p, c.Bytes, (200UL << 1) | 1);
                        p += c.Bytes;
                        break;
                    case Kind.Status:
                        PutUInt(rec, p, c.Bytes, ((ms / 3600000) % 2 == 0) ? 0x0FUL : 0xF0UL);
                        p += c.Bytes;
                        break;
                    default:
                        {
                            double v = Value(c, ms) - (zeroing ? zero[c.Slot] : 0);
                            double scale = Math.Pow(10, c.Digits);
                            double adu = c.Width == 0 ? 0 : Math.Round((v * scale - c.Start) / c.Width * c.Res);
                            adu = Math.Max(0, Math.Min(c.Res, adu + offsets[c.Slot]));
                            PutUInt(rec, p, c.Bytes, (ulong)adu);
                            p += c.Bytes;
                            break;
                        }
                }
            }
            // A record must not start with 0: in the data stream that byte introduces a time mark.
            if (rec.Length > 0 && rec[0] == 0) rec[0] = 1;
            return rec;
        }

        private static void PutUInt(byte[] d, int o, int bytes, ulong v)
        {
            for (int i = 0; i < bytes; i++) d[o + i] = (byte)(v >> (8 * i));
        }

        /// <summary>Brings the variables block up to the logger's clock and memory.</summary>
        protected void UpdateVars()
        {
            RecordRange(out long first, out long last);
            long count = Math.Max(0, last - first + 1);
            long from = count > 0 ? RecordTime(first) : dataFromMs;
            long until = count > 0 ? RecordTime(last) : from;
            PutTime6(Vars, VL.Start, measStartMs);
            PutTime6(Vars, VL.Current, NowMs);
            PutU32(Vars, VL.StartIv, IntervalMs);
            PutTime6(Vars, VL.From, from);
            PutU32(Vars, VL.CurIv, IntervalMs);
            PutTime6(Vars, VL.Until, until);
            long used = count * RecordLength;
            PutU32(Vars, VL.Used, used);
            PutU32(Vars, VL.MemUntil, (U32(Vars, VL.MemFrom) + used) % Math.Max(1, MemoryBytes));
            PutU32(Vars, VL.Count, count);
            if (VL.ByteLen > 0) PutU16(Vars, VL.ByteLen, RecordLength);
            int ctrl = U16(Vars, VL.Ctrl);
            PutU16(Vars, VL.Ctrl, stoppedAtMs >= 0 ? (ctrl & 0x7FFF) : (ctrl | 0x8000));
        }

        /// <summary>Variables written by the app: its restart (new clock, start, data range) or a stop.</summary>
        protected void ApplyVars(byte[] v)
        {
            ClockOffsetMs = Time6(v, VL.Current) - ToMs(DateTime.Now);
            Array.Copy(v, Vars, Vars.Length);
            measStartMs = Time6(v, VL.Start);
            dataFromMs = Math.Max(Time6(v, VL.From), measStartMs);
            bool active = (U16(v, VL.Ctrl) & 0x8000) != 0;
            stoppedAtMs = active ? -1 : NowMs;
            AddLog(NowMs, active ? 0x8008u : 0x0008u, active ? "Measurement restarted" : "Measurement stopped");
            UpdateVars();
            Trace("restart: clock " + FromMs(NowMs).ToString("yyyy-MM-dd HH:mm:ss") + ", start " + FromMs(measStartMs).ToString("yyyy-MM-dd HH:mm:ss") + (active ? "" : ", stopped"));
        }

        protected void AddLog(long ms, uint status, string text)
        {
            statusLog.Add((ms, status));
            textLog.Add(FromMs(ms).ToString("dd.MM.yyyy HH:mm:ss") + " " + text);
        }

        protected void ResetZero()
        {
            for (int i = 0; i < zero.Length; i++) { zero[i] = 0; offsets[i] = 0; }
        }

        // ---------------------------------------------------------------- common commands

        /// <summary>Time synchronisation: sub-code 0x21, the seconds the logger is ahead (signed), 0.</summary>
        protected void TimeSync(Link link)
        {
            byte[] p = link.Read(3, ByteTimeout);
            if (p != null && p[0] == 0x21)
            {
                ClockOffsetMs -= (sbyte)p[1] * 1000L;
                Trace("time synchronised by " + (-(sbyte)p[1]) + " s");
                AddLog(NowMs, 0, "Time synchronised");
            }
        }

        /// <summary>Command 8: current values, single ADUs, set to zero, offsets.</summary>
        protected void CurrentValues(Link link, char c)
        {
            switch (c)
            {
                case 'R':
                    Trace("read current values");
                    SendBlock(link, BuildRecord(NowMs));
                    break;
                case 'W':
                    {
                        // A record sent back (after an update); the logger answers the sum, the
                        // app accepts with 1 (or rejects with 0xFF) and nothing follows.
                        byte[] d = ReceiveHiLo(link, RecordLength, false);
                        Trace("current values written" + (d == null ? " (rejected)" : ""));
                        break;
                    }
                case 'E': // one channel's ADU: u32 + sum
                    {
                        int idx = link.Read(ByteTimeout);
                        byte[] rec = BuildRecord(NowMs);
                        ulong adu = 0;
                        int p = 0;
                        foreach (Channel ch in RecordChannels())
                        {
                            if (ch.Slot == idx)
                            {
                                for (int i = 0; i < Math.Min(4, ch.Bytes); i++) adu |= (ulong)rec[p + i] << (8 * i);
                                break;
                            }
                            p += ch.Bytes;
                        }
                        byte[] r = BitConverter.GetBytes((uint)adu);
                        link.Write(r[0], r[1], r[2], r[3], Sum8(r));
                        Trace("read ADU of channel " + idx);
                        break;
                    }
                case 'S': // system ADU: u16 + sum
                    {
                        int idx = link.Read(ByteTimeout);
                        int v = idx == 0 ? 3580 : idx == 1 ? 2150 : 1000 + idx;
                        byte lo = (byte)v, hi = (byte)(v >> 8);
                        link.Write(lo, hi, (byte)(lo + hi));
                        Trace("read system ADU " + idx);
                        break;
                    }
                case 'Z': // set a channel to zero (number of the channel in the logger, from 1)
                    {
                        int no = link.Read(ByteTimeout);
                        int slot = no > 0 ? no - 1 : 0;
                        foreach (Channel ch in RecordChannels())
                        {
                            if (ch.Slot == slot && (ch.Kind == Kind.Analog || ch.Kind == Kind.Temperature || ch.Kind == Kind.Humidity))
                            {
                                zero[slot] = Value(ch, NowMs);
                                Trace("channel " + no + " set to zero (offset " + zero[slot].ToString("0.###") + ")");
                            }
                        }
                        link.Write(1);
                        break;
                    }
                case 'O': // offset of a channel in ADU
                    {
                        byte[] p = link.Read(5, ByteTimeout);
                        if (p != null)
                        {
                            int slot = p[0] > 0 ? p[0] - 1 : 0;
                            if (slot < offsets.Length) offsets[slot] = BitConverter.ToInt32(p, 1);
                            Trace("channel " + p[0] + " offset " + BitConverter.ToInt32(p, 1));
                        }
                        link.Write(1);
                        break;
                    }
                case '0': zeroing = true; Trace("set to zero on"); break;
                case '1': zeroing = false; Trace("set to zero off"); break;
                default: Trace("unknown current-values request '" + c + "'"); break;
            }
        }

        /// <summary>
        /// Measured data by time range: 28 nibbles (start and end in ms, FF.. = open end, baud),
        /// the 16-bit sum of their bytes, the app's 1, then the time-range answer and the stream.
        /// </summary>
        protected void ReadData(Link link, bool positions = false)
        {
            byte[] nib = link.Read(28, ByteTimeout);
            if (nib == null) return;
            byte[] raw = FromNibbles(nib, 0, 14);
            ushort sum = Sum16(raw);
            link.Write((byte)sum, (byte)(sum >> 8));
            if (link.Read(5000) < 0) return;

            long from = Time6(raw, 0);
            bool open = true;
            for (int i = 6; i < 12; i++) open &= raw[i] == 0xFF;
            long until = open ? long.MaxValue : Time6(raw, 6);

            UpdateVars();
            RecordRange(out long first, out long last);
            long count = Math.Max(0, last - first + 1);
            long dataFrom = count > 0 ? RecordTime(first) : dataFromMs;
            long dataUntil = count > 0 ? RecordTime(last) : dataFrom;

            byte status = 0;
            if (until < from) status = 1;
            else if (until < dataFrom) status = 2;
            else if (from > dataUntil) status = 3;
            if (status != 0)
            {
                Trace("read data: time range refused (" + status + ")");
                link.Write(status);
                return;
            }

            long iv = IntervalMs;
            long k0 = first, k1 = last;
            if (count > 0)
            {
                if (from > RecordTime(k0)) k0 = (from - measStartMs + iv - 1) / iv;
                if (until < RecordTime(k1)) k1 = (until - measStartMs) / iv;
            }
            long n = count > 0 ? Math.Max(0, k1 - k0 + 1) : 0;
            long startMs = n > 0 ? RecordTime(k0) : Math.Max(from, dataFrom);

            BlockStream s = new BlockStream(link);
            s.Put(status);
            s.Put(BitConverter.GetBytes((uint)n));
            s.Put(BitConverter.GetBytes((uint)iv));
            s.Put(Time6(startMs));
            // Time mark: interval 1 from the first record on.
            s.Put(0x00); s.Put(0x80); s.Put(Time6(startMs)); s.Put(0); s.Put(0);
            if (positions) for (int i = 0; i < 8; i++) s.Put(0xFF);   // neither position nor stamp
            for (long k = k0; k < k0 + n && !s.Stopped; k++) s.Put(BuildRecord(RecordTime(k)));
            s.Put(0x00); s.Put(0xFF);
            s.Finish();
            Trace("read data: " + n + " records from " + FromMs(startMs).ToString("yyyy-MM-dd HH:mm:ss") + (s.Stopped ? " (ended by the app)" : "") + ", " + s.Blocks + " blocks");
        }

        /// <summary>
        /// Measured data by XModem (compressed memory): the start time as 6 raw bytes after the
        /// echoed command; after the app's NAK the stream goes in 128-byte XModem blocks: time marks
        /// without count, records, "0, n" to repeat the last record n times, "0, 0xFF" to end. The
        /// app acknowledges each block, and answers EOT once it has the end.
        /// </summary>
        protected void ReadDataXModem(Link link)
        {
            byte[] t = link.Read(6, ByteTimeout);
            if (t == null) return;
            long from = Time6(t, 0);
            UpdateVars();
            RecordRange(out long first, out long last);
            long iv = IntervalMs;
            long k0 = Math.Max(first, from <= measStartMs ? 0 : (from - measStartMs + iv - 1) / iv);
            List<byte> data = new List<byte>();
            long n = Math.Max(0, last - k0 + 1);
            if (n > 0)
            {
                data.Add(0x00); data.Add(0x80); data.AddRange(Time6(RecordTime(k0)));
                byte[] prev = null;
                int repeat = 0;
                for (long k = k0; k <= last; k++)
                {
                    byte[] rec = BuildRecord(RecordTime(k));
                    if (prev != null && repeat < 0x7F && rec.AsSpan().SequenceEqual(prev)) { repeat++; continue; }
                    if (repeat > 0) { data.Add(0x00); data.Add((byte)repeat); repeat = 0; }
                    data.AddRange(rec);
                    prev = rec;
                }
                if (repeat > 0) { data.Add(0x00); data.Add((byte)repeat); }
            }
            data.Add(0x00); data.Add(0xFF);

            int b;
            do { b = link.Read(5000); } while (b >= 0 && b != 0x15);
            if (b < 0) return;
            int blocks = (data.Count + 127) / 128;
            byte number = 1;
            bool ended = false;
            for (int i = 0; i < blocks && !ended; i++)
            {
                byte[] frame = new byte[132];
                frame[0] = 0x01;
                frame[1] = number;
                frame[2] = (byte)(number ^ 0xFF);
                for (int j = 0; j < 128; j++)
                {
                    int p = i * 128 + j;
                    frame[3 + j] = p < data.Count ? data[p] : (byte)0x00;
                }
                frame[131] = Sum8(frame, 3, 128);
                link.Write(frame);
                b = link.Read(10000);
                if (b == 0x04 || b == 0x18 || b < 0) ended = true;
                number++;
            }
            if (!ended)
            {
                link.Write(0x04);
                link.Read(3000);
            }
            Trace("read data by XModem: " + n + " records, " + blocks + " blocks");
        }

        /// <summary>Command 14: status log ('R'), text log ('A'), delete text ('D' or no confirmation), delete status ('W'/'B' + the app's 1).</summary>
        protected void Logbook(Link link, char c, bool statusWithChecksum)
        {
            switch (c)
            {
                case 'R':
                    {
                        List<byte> d = new List<byte> { (byte)statusLog.Count, (byte)(statusLog.Count >> 8) };
                        foreach ((long ms, uint st) in statusLog)
                        {
                            byte[] e = new byte[statusWithChecksum ? 11 : 8];
                            PutTime6(e, 0, ms);
                            if (statusWithChecksum) { PutU32(e, 6, st); e[10] = Sum8(e, 0, 10); }
                            else PutU16(e, 6, (int)st);
                            d.AddRange(e);
                        }
                        link.Write(d.ToArray());
                        Trace("read status log: " + statusLog.Count + " entries");
                        break;
                    }
                case 'A':
                    foreach (string line in textLog)
                    {
                        byte[] t = new byte[line.Length + 2];
                        PutText(t, 0, line, line.Length);
                        t[line.Length] = 0x0D;
                        t[line.Length + 1] = 0x0A;
                        link.Write(t);
                    }
                    Trace("read text log: " + textLog.Count + " lines");
                    break;
                case 'D':
                case '\0':
                    textLog.Clear();
                    Trace("text log deleted");
                    break;
                case 'W':
                case 'B':
                    link.Read(1000); // the app's 1
                    statusLog.Clear();
                    Trace("status log deleted");
                    break;
                default: Trace("unknown logbook request '" + c + "'"); break;
            }
        }

        /// <summary>XModem transfer into the logger: 8 bytes (baud/100, mode, size), then the blocks.</summary>
        protected byte[] XModemParameters(Link link, out int mode, out long size)
        {
            mode = -1;
            size = 0;
            byte[] p = link.Read(8, ByteTimeout);
            if (p == null) return null;
            mode = U16(p, 2);
            size = U32(p, 4);
            Trace("XModem receive, mode " + mode + ", " + size + " bytes");
            return XModemReceive(link);
        }

        protected void FirmwareReceived(byte[] d, long size)
        {
            FirmwareBytesReceived = Math.Min(size > 0 ? size : d.Length, d.Length);
            FirmwareUpdates++;
            AddLog(NowMs, 0x0001, "Firmware updated (" + FirmwareBytesReceived + " bytes)");
            Trace("firmware received: " + FirmwareBytesReceived + " bytes; restarted");
        }
    }
}

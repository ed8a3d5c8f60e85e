// Stands in for an N7 data logger (MPK type, serial number starting with 'P'): header reply
// with firmware and version, system control (SCR), variables, 4096-byte configuration with 64
// channel slots, RLBK4 extension (pressure test parameters), linearisation, events, sensor
// serial numbers, test phases, measurement, logbooks and XModem transfers, with the command and
// confirmation values of the app's N7 code.
using System;
using System.Collections.Generic;

namespace NORDELIX.Device
{
    public class N7Logger : MeasuringLogger
    {
        // Commands and confirmations (the values of the app's N7 protocol).
        private const int CmdHeader = 0, CmdVars = 2, CmdConfig = 4, CmdExtension = 6, CmdCurrent = 8,
            CmdData = 10, CmdLog = 14, CmdScr = 16, CmdLinearisation = 18, CmdIdentification = 20,
            CmdEvents = 22, CmdTimeSync = 28, CmdUpdate = 30;
        private const char ConfRead = 'R', ConfSend = 'W', ConfBoot = 'B', ConfBootParameters = '?',
            ConfXModem = 'X', ConfPosition = 'P', ConfMinute = 'M', ConfCompressed = 'S', ConfTestPhase = 'T';

        public readonly byte[] Scr = new byte[64];
        public readonly byte[] Config = new byte[4096];
        public readonly byte[] Extension = new byte[1536];
        public readonly byte[] Linearisation = new byte[256];
        public readonly byte[] Events = new byte[512];
        public byte FwMain = 3, FwSub = 2, FwRev = 80, Version = 7, Subversion = 1;

        private const ushort CrcPolynomial = 0x4711;
        private const ushort CrcPreset = 1;

        private static readonly VarsLayout Layout = new VarsLayout
        {
            Size = 74, Ctrl = 2, Bat = 14, Hours = 16, Used = 20, Start = 24, Current = 30, StartIv = 36,
            From = 40, MemFrom = 46, CurIv = 54, Until = 58, MemUntil = 64, Count = 68, ByteLen = 72
        };

        public N7Logger(byte address) : base(Layout)
        {
            DateTime prod = new DateTime(2022, 9, 6);

            // SCR (64): address, version, flags (memory 16 x 64 KiB), LCD, battery, production,
            // extension RLBK4, company, serial number and controller texts, CRC.
            Scr[0] = address;
            Scr[1] = 2;
            PutU16(Scr, 2, 15);
            PutU16(Scr, 4, 0x8000 | 0x20);
            PutU16(Scr, 6, 30);
            PutU16(Scr, 10, 2600);
            PutU16(Scr, 12, (int)(new DateTime(2025, 3, 1) - Base1990).TotalDays);
            PutU16(Scr, 14, (int)(prod - Base1990).TotalDays);
            Scr[18] = 4;                                        // extension: RLBK4
            PutZeroTerminated(Scr, 24, 62, "NX", "P7004711", "C7");
            SetCrc(Scr);

            // Configuration (4096).
            PutU16(Config, 6, 60);                              // interval 1: 60 s
            PutU16(Config, 8, 1000);                            // interval 2: 1000 ms
            PutU16(Config, 18, 2025); Config[20] = 11; Config[21] = 20;   // configured 2025-11-20
            // Channel 1: pressure, 16 bit, 0 .. 25.000 bar (3 digits, shown with 2), may be set to zero.
            SetChannel(0, 0x8000 | 0x2000 | 0x1000 | 0x0300 | 0x0002, 0x0003 | 0x0008 | 0x0040, 25000, 0);
            // Channel 2: temperature, 16 bit, -20.0 .. 80.0 (1 digit).
            SetChannel(1, 0x8000 | 0x2000 | 0x1000 | 0x0300 | 0x0001, 0x0001 | 0x0004, 1000, -200);
            List<string> texts = new List<string> { "Pipe test", "Stand-in N7 logger", "" };
            texts.AddRange(new[] { "Pressure", "bar", "", "Temperature", "\u00F8C", "" });
            PutZeroTerminated(Config, 2326, 4094, texts.ToArray());
            SetCrc(Config);

            // Extension (1536): RLBK4 with a W400 pressure test.
            Extension[0] = 4;
            Extension[1] = 1;                                   // test type W400
            Extension[7] = 1;                                   // one section
            PutU16(Extension, 8, 128);                          // section 1 used
            PutU16(Extension, 10, 105);
            PutU32(Extension, 12, 120);                         // length 120 m
            PutU32(Extension, 16, 200);                         // inner diameter 200 mm
            PutU32(Extension, 20, 1);                           // material 1
            PutU32(Extension, 24, 0x40000000 | 119);            // wall thickness 11.9 mm
            Extension[200] = 1;                                 // pressure sensor: channel 1
            PutU32(Extension, 204, 600);                        // settling time 600 s
            PutU32(Extension, 208, 3600);                       // test time 3600 s
            PutU32(Extension, 212, 15);                         // test pressure 15 bar
            PutU32(Extension, 216, 0x40000000 | 3);             // permitted change 0.3 bar
            PutU32(Extension, 220, 10);                         // operating pressure 10 bar
            PutU32(Extension, 224, 600);                        // phase times (s)
            PutU32(Extension, 228, 1200);
            PutU32(Extension, 232, 3600);
            PutU32(Extension, 236, 600);
            PutU32(Extension, 240, 1200);
            PutU32(Extension, 244, 0xFFFFFFFF);
            PutZeroTerminated(Extension, 256, 1536,
                "City Water Works", "J. Smith", "Pipe Test Ltd", "Main line DN200", "A. Operator",
                "Harbour Road 1", "", "Springfield", "A1", "H-17", "N7 P7004711", "", "S1", "S2",
                "Water", "PE", "S1 > S2", "circular", "W400");

            // Events (512): none configured.
            SetCrc(Events);

            StartMeasurement();
        }

        public override byte Address => Scr[0];

        /// <summary>Another unit: the serial number in the SCR texts ('P' first makes it an MPK, anything else a plain N7).</summary>
        public void SetSerialNumber(string serial)
        {
            lock (Sync)
            {
                string[] texts = ScrTexts();
                Array.Clear(Scr, 24, 62 - 24);
                PutZeroTerminated(Scr, 24, 62, texts[0], serial, texts[2]);
                SetCrc(Scr);
            }
        }

        private static void PutZeroTerminated(byte[] d, int start, int end, params string[] texts)
        {
            int p = start;
            foreach (string t in texts)
            {
                foreach (char c in t) if (p < end) d[p++] = (byte)c;
                if (p < end) d[p++] = 0;
            }
        }

        private void SetChannel(int slot, int ctrl1, int ctrl2, uint width, int start)
        {
            int o = 22 + slot * 36;
            PutU16(Config, o, ctrl1);
            PutU16(Config, o + 2, ctrl2);
            PutU32(Config, o + 8, width);
            PutU32(Config, o + 12, start);
            PutU32(Config, o + 16, 0);
            PutU32(Config, o + 20, 65535);
        }

        private static void SetCrc(byte[] block)
        {
            PutU16(block, block.Length - 2, Crc16(block, block.Length - 2, CrcPolynomial, CrcPreset));
        }

        private bool V71 => Version > 7 || (Version == 7 && Subversion >= 1);

        protected override long IntervalMs
        {
            get
            {
                long iv = U16(Config, 6) * 1000L;
                if (iv <= 0) iv = U16(Config, 8);
                return iv > 0 ? iv : 60000;
            }
        }

        protected override long MemoryBytes
        {
            get
            {
                int f = U16(Scr, 2) & 0x3F;
                return f == 0x3F ? 3984589 : (f + 1) * 65536L;
            }
        }

        protected override List<Channel> RecordChannels()
        {
            List<Channel> list = new List<Channel>();
            for (int i = 0; i < 64; i++)
            {
                int o = 22 + i * 36;
                int c1 = U16(Config, o), c2 = U16(Config, o + 2);
                if ((c1 & 0x8000) == 0 || (c1 & 0x1000) == 0) continue;
                bool digital = (c1 & 0x0040) != 0;
                int res = c1 & 0x0300;
                Channel c = new Channel
                {
                    Slot = i,
                    Width = U32(Config, o + 8),
                    Start = BitConverter.ToInt32(Config, o + 12),
                    Digits = c2 & 3,
                    Bytes = digital ? (res == 0x0100 ? 2 : res == 0x0200 ? 3 : res == 0x0300 ? 4 : 1) : (res == 0 ? 1 : 2)
                };
                switch (c1 & 0x003F)
                {
                    case 1: c.Kind = Kind.Temperature; break;
                    case 2: c.Kind = (Extension[0] == 4 && Extension[200] == i + 1) ? Kind.TestPressure : Kind.Analog; break;
                    case 3: c.Kind = Kind.Humidity; break;
                    case 4: c.Kind = Kind.Status; break;
                    case 5: c.Kind = Kind.Flow; break;
                    case 6: c.Kind = Kind.Counter; break;
                    default: c.Kind = Kind.Analog; break;
                }
                list.Add(c);
            }
            return list;
        }

        /// <summary>Header reply: status 0, length, firmware, version, company and serial number texts, sum (without the status).</summary>
        protected override void SendHeader(Link link)
        {
            List<byte> d = new List<byte> { 1, FwMain, FwSub, FwRev, Version, Subversion };
            string[] texts = ScrTexts();
            foreach (string t in new[] { texts[0], texts[1] })
            {
                foreach (char ch in t) d.Add((byte)ch);
                d.Add(0);
            }
            byte[] body = d.ToArray();
            byte[] reply = new byte[body.Length + 2];
            Array.Copy(body, 0, reply, 1, body.Length);
            reply[reply.Length - 1] = Sum8(body);
            link.Write(reply);
        }

        /// <summary>Company, serial number and controller texts of the SCR (bytes 24..61).</summary>
        private string[] ScrTexts()
        {
            string[] r = { "", "", "" };
            int f = 0;
            for (int i = 24; i < 62 && f < 3; i++)
            {
                if (Scr[i] == 0) f++;
                else r[f] += (char)Scr[i];
            }
            return r;
        }

        protected override void Command(Link link, int cmd, int conf)
        {
            char c = (char)conf;
            switch (cmd)
            {
                case CmdVars:
                    if (c == ConfRead) { UpdateVars(); Trace("read variables"); SendBlock(link, Vars); }
                    else if (c == ConfSend || c == ConfBoot) { byte[] v = ReceiveHiLo(link, Vars.Length); if (v != null) ApplyVars(v); }
                    else if (c == ConfBootParameters) { Trace("boot confirmation: not offered"); link.Write(0); }
                    else if (c == ConfTestPhase) SendTestPhases(link);
                    break;
                case CmdConfig:
                    if (c == ConfRead) { Trace("read configuration"); SendBlock(link, Config); }
                    else if (c == ConfXModem) { Trace("read configuration by XModem"); XModemSend(link, Config); }
                    else if (c == ConfSend || c == ConfBoot) ReceiveConfiguration(link);
                    break;
                case CmdExtension:
                    if (c == ConfRead) { Trace("read extension"); SendBlock(link, Extension); }
                    else if (c == ConfXModem) { Trace("read extension by XModem"); XModemSend(link, Extension); }
                    else if (c == ConfSend || c == ConfBoot) ReceiveExtension(link);
                    break;
                case CmdLinearisation:
                    if (c == ConfRead)
                    {
                        Trace("read linearisation");
                        byte[] lin = new byte[V71 ? 256 : 128];
                        Array.Copy(Linearisation, lin, lin.Length);
                        SendBlock(link, lin);
                    }
                    else if (c == ConfSend || c == ConfBoot)
                    {
                        byte[] d = ReceiveHiLo(link, V71 ? 256 : 128);
                        if (d != null) { Array.Copy(d, Linearisation, d.Length); Trace("wrote linearisation"); }
                    }
                    break;
                case CmdEvents:
                    if (c == ConfRead) { Trace("read events"); SendBlock(link, Events); }
                    else if (c == ConfSend || c == ConfBoot) { byte[] d = ReceiveHiLo(link, Events.Length); if (d != null) { Array.Copy(d, Events, d.Length); Trace("wrote events"); } }
                    break;
                case CmdScr:
                    if (c == ConfRead) { Trace("read SCR"); SendBlock(link, Scr); }
                    else if (c == ConfSend || c == ConfBoot) { byte[] d = ReceiveHiLo(link, Scr.Length); if (d != null) { Array.Copy(d, Scr, d.Length); Trace("wrote SCR"); } }
                    break;
                case CmdIdentification:
                    {
                        // One zero-terminated sensor serial number per used channel.
                        List<byte> d = new List<byte>();
                        int n = 0;
                        for (int i = 0; i < 64; i++)
                        {
                            if ((U16(Config, 22 + i * 36) & 0x8000) == 0) continue;
                            foreach (char ch in "S" + (71000 + i)) d.Add((byte)ch);
                            d.Add(0);
                            n++;
                        }
                        link.Write(d.ToArray());
                        Trace("read sensor serial numbers (" + n + ")");
                        break;
                    }
                case CmdCurrent: CurrentValues(link, c); break;
                case CmdData:
                    if (c == ConfCompressed) ReadDataXModem(link);
                    else ReadData(link, c == ConfPosition);   // the minute memory is served like the standard one
                    break;
                case CmdLog: Logbook(link, c, true); break;
                case CmdTimeSync: TimeSync(link); break;
                case CmdUpdate: Update(link, c); break;
                default: Trace("unknown command " + cmd + " '" + c + "'"); break;
            }
        }

        /// <summary>
        /// Configuration write: hi/lo bytes from the last to the first, the logger acknowledges every
        /// 256 bytes with 1, then the 16-bit sum, the app's 1 and the logger's final 1.
        /// </summary>
        private void ReceiveConfiguration(Link link)
        {
            byte[] data = new byte[Config.Length];
            for (int n = 1; n <= data.Length; n++)
            {
                int hi = link.Read(ByteTimeout), lo = hi < 0 ? -1 : link.Read(ByteTimeout);
                if (hi < 0 || lo < 0 || hi > 15 || lo > 15) { Trace("configuration write broken off"); return; }
                data[data.Length - n] = (byte)((hi << 4) | lo);
                if (n % 256 == 0) link.Write(1);
            }
            ushort sum = Sum16(data);
            link.Write((byte)sum, (byte)(sum >> 8));
            if (link.Read(5000) != 1) { Trace("configuration write not confirmed"); return; }
            link.Write(1);
            Array.Copy(data, Config, data.Length);
            ConfigChanged();
            Trace("wrote configuration");
        }

        /// <summary>Extension write: hi/lo bytes, the logger's 1, then the sum handshake.</summary>
        private void ReceiveExtension(Link link)
        {
            byte[] data = new byte[Extension.Length];
            for (int k = 0; k < data.Length; k++)
            {
                int hi = link.Read(ByteTimeout), lo = hi < 0 ? -1 : link.Read(ByteTimeout);
                if (hi < 0 || lo < 0 || hi > 15 || lo > 15) { Trace("extension write broken off"); return; }
                data[data.Length - 1 - k] = (byte)((hi << 4) | lo);
            }
            link.Write(1);
            ushort sum = Sum16(data);
            link.Write((byte)sum, (byte)(sum >> 8));
            if (link.Read(5000) != 1) return;
            link.Write(1);
            Array.Copy(data, Extension, data.Length);
            Trace("wrote extension");
        }

        private void ConfigChanged()
        {
            ResetZero();
            AddLog(NowMs, 0x8010, "Parameters changed");
        }

        /// <summary>
        /// Test phases: 8 bytes each (number, kind, time), the phases of the pressure test cycles
        /// in memory, ended by a 0 and the 8-bit sum of everything sent.
        /// </summary>
        private void SendTestPhases(Link link)
        {
            UpdateVars();
            RecordRange(out long first, out long last);
            List<byte> d = new List<byte>();
            int number = 0;
            if (last >= first)
            {
                long from = RecordTime(first), until = RecordTime(last);
                long cycle = from / TestCycleMs * TestCycleMs;
                for (; cycle <= until; cycle += TestCycleMs)
                {
                    foreach ((int minute, byte kind, double _) in TestCycle)
                    {
                        long t = cycle + minute * 60000L;
                        if (t < from || t > until || number >= 250) continue;
                        d.Add((byte)++number);
                        d.Add(kind);
                        d.AddRange(Time6(t));
                    }
                }
            }
            d.Add(0);
            byte[] reply = new byte[d.Count + 1];
            d.CopyTo(reply);
            reply[reply.Length - 1] = Sum8(reply, 0, d.Count);
            link.Write(reply);
            Trace("read test phases (" + number + ")");
        }

        private void Update(Link link, char c)
        {
            if (c != ConfXModem)
            {
                Trace("update request '" + c + "': only the XModem update is offered");
                return;
            }
            // XModem: configuration (mode 0/5), extension (1), linearisation (2), firmware (3), events (4).
            byte[] d = XModemParameters(link, out int mode, out long size);
            if (d == null) return;
            switch (mode)
            {
                case 0: case 5: Array.Copy(d, Config, Math.Min(d.Length, Config.Length)); ConfigChanged(); Trace("configuration received by XModem"); break;
                case 1: Array.Copy(d, Extension, Math.Min(d.Length, Extension.Length)); Trace("extension received by XModem"); break;
                case 2: Array.Copy(d, Linearisation, Math.Min(d.Length, Linearisation.Length)); Trace("linearisation received by XModem"); break;
                case 4: Array.Copy(d, Events, Math.Min(d.Length, Events.Length)); Trace("events received by XModem"); break;
                default: FirmwareReceived(d, size); break;
            }
        }
    }
}

// Stands in for an NX-family data logger (N6): header, system control (SCR), system
// configuration, variables, configuration, extension and linearisation blocks, a measurement on
// its own clock, online values, set to zero, logbooks and firmware update by XModem.
using System;
using System.Collections.Generic;

namespace NORDELIX.Device
{
    public class NxLogger : MeasuringLogger
    {
        public readonly byte[] Header = new byte[38];
        public readonly byte[] Scr = new byte[64];
        public readonly byte[] SysCfg = new byte[64];
        public readonly byte[] Config = new byte[512];
        public readonly byte[] Extension = new byte[256];
        public readonly byte[] Linearisation = new byte[256];

        private const ushort Polynomial = 0xA001;
        private const ushort Preset = 0xFFFF;

        private static readonly VarsLayout Layout = new VarsLayout
        {
            Size = 66, Ctrl = 2, Bat = 8, Hours = 10, Used = 14, Start = 18, Current = 24, StartIv = 30,
            From = 34, MemFrom = 40, CurIv = 48, Until = 52, MemUntil = 58, Count = 62, ByteLen = -1
        };

        public NxLogger(byte address) : base(Layout)
        {
            DateTime prod = new DateTime(2023, 5, 17);
            string serial = "X6012345";

            // Header (38): label, version digit '.' subversion digit, serial, production date,
            // CRC parameters, firmware main/sub/revision, flags (memory, extension).
            for (int i = 0; i < 16; i++) Header[i] = (byte)' ';
            PutText(Header, 0, "DL N6", 9);
            Header[9] = (byte)'6';
            Header[10] = (byte)'.';
            Header[11] = (byte)'0';
            PutText(Header, 13, "Nr.", 3);
            PutText(Header, 16, serial, 8);
            PutU16(Header, 24, prod.Year);
            Header[26] = (byte)prod.Month;
            Header[27] = (byte)prod.Day;
            PutU16(Header, 30, Polynomial);
            PutU16(Header, 32, Preset);
            Header[34] = 3; Header[35] = 2; Header[36] = 12;   // firmware 3.2.12
            Header[37] = 0x40 | 4;                              // extension, memory flag 4

            // SCR (64): version 2 on hardware 6 (so there is a system configuration), flags with
            // extension, Bluetooth and 1 MiB memory, production day, CRC parameters, power, name
            // and serial number.
            Scr[0] = 2;
            Scr[2] = 6;
            PutU16(Scr, 6, 0x0040 | 0x0010 | 4);
            PutU16(Scr, 8, (int)(prod - Base1990).TotalDays);
            PutU16(Scr, 10, Polynomial);
            PutU16(Scr, 12, Preset);
            PutU16(Scr, 14, 36);
            PutText(Scr, 16, "DL N6", 20);
            PutText(Scr, 22, serial, 20);
            SetCrc(Scr);

            // System configuration (64): system channels battery voltage and temperature, no sniff.
            PutU16(SysCfg, 0, 2);
            PutU16(SysCfg, 10, 4);
            SetCrc(SysCfg);

            // Configuration (512).
            Config[0] = address;
            PutU16(Config, 2, 32);                                      // LCD contrast
            PutU16(Config, 4, 60);                                      // interval 1: 60 s
            PutU16(Config, 6, 1000);                                    // interval 2: 1000 ms
            PutU16(Config, 10, 2025); Config[12] = 3; Config[13] = 1;   // battery changed 2025-03-01
            PutU16(Config, 14, 1); PutU16(Config, 16, 10); PutU16(Config, 18, 5);
            PutU16(Config, 20, 20); PutU16(Config, 22, 10); PutU16(Config, 24, 2600);
            // Channel 1: temperature, 16 bit, -40.0 .. 60.0 (one digit).
            SetChannel(0, 0x8000 | 0x4000 | 0x0800 | 0x0400 | 0x0004 | 0x0040 | 0x0001, 1000, -400, false);
            // Channel 2: level (pressure sensor), 16 bit, -2.00 .. 8.00 (two digits), may be set to zero.
            SetChannel(1, 0x8000 | 0x4000 | 0x0800 | 0x0400 | 0x0000 | 0x0080 | 0x0002, 1000, -200, true);
            SetTexts("Well 1", "Stand-in data logger", "", new[] { "Temperature\t\u00F8C\t", "Level\tm\t" });
            SetCrc(Config);

            // Extension (256): version 2 (RLBK2, a logger with test parameters), W400 pressure
            // test: operating pressure 10 bar, test pressure 15 bar, permitted drop 0.3 bar.
            Extension[0] = 2;
            PutU32(Extension, 66, 10);
            PutU32(Extension, 70, 15);
            PutU32(Extension, 74, 0x40000000 | 3);
            Extension[254] = 1;

            StartMeasurement();
        }

        public override byte Address => Config[0];

        private void SetChannel(int index, int flags, uint width, int start, bool setToZero)
        {
            int o = 26 + index * 24;
            PutU16(Config, o, flags);
            PutU32(Config, o + 2, width);
            PutU32(Config, o + 6, start);
            PutU16(Config, o + 12, 0xFFFF);   // no upper limit
            PutU16(Config, o + 18, 0xFFFF);   // display range = measuring range
            Config[o + 21] = (byte)(setToZero ? 0x80 : 0);
        }

        /// <summary>
        /// The device password (empty = none), kept in the text area the way the logger stores it:
        /// each character c as (c xor 70) + 128.
        /// </summary>
        public void SetPassword(string password)
        {
            List<string> texts = new List<string>();
            for (int i = 218, p = 218; i < 508; i++)
                if (Config[i] == 0) { texts.Add(System.Text.Encoding.Latin1.GetString(Config, p, i - p)); p = i + 1; }
            char[] stored = password.ToCharArray();
            for (int i = 0; i < stored.Length; i++) stored[i] = (char)((stored[i] ^ 70) + 128);
            Array.Clear(Config, 218, 290);
            SetTexts(texts[0], texts[1], new string(stored), texts.GetRange(3, texts.Count - 3).ToArray());
            SetCrc(Config);
        }

        /// <summary>Text area 218..507: short text, long text, password, channel texts, zero-terminated.</summary>
        private void SetTexts(string shortText, string longText, string password, string[] channels)
        {
            int p = 218;
            void Put(string s)
            {
                foreach (char c in s) if (p < 507) Config[p++] = (byte)c;
                if (p < 508) Config[p++] = 0;
            }
            Put(shortText);
            Put(longText);
            Put(password);
            foreach (string s in channels) Put(s);
        }

        private static void SetCrc(byte[] block)
        {
            PutU16(block, block.Length - 2, Crc16(block, block.Length - 2, Polynomial, Preset));
        }

        protected override long IntervalMs
        {
            get
            {
                long iv = U16(Config, 4) * 1000L;
                if (iv <= 0) iv = U16(Config, 6);
                return iv > 0 ? iv : 60000;
            }
        }

        protected override long MemoryBytes
        {
            get
            {
                int m = U16(Scr, 6) & 7;
                return m == 7 ? 3984589 : m == 6 ? 3072L * 1024 : (64L * 1024) << m;
            }
        }

        protected override List<Channel> RecordChannels()
        {
            List<Channel> list = new List<Channel>();
            for (int i = 0; i < 8; i++)
            {
                int o = 26 + i * 24;
                int f = U16(Config, o);
                if ((f & 0x8000) == 0) continue;
                Channel c = new Channel { Slot = i, Width = U32(Config, o + 2), Start = BitConverter.ToInt32(Config, o + 6), Digits = (f >> 6) & 3 };
                bool digital = (f & 0x1000) != 0;
                if (digital && (f & 0x0800) != 0)
                {
                    c.Kind = Kind.NxImpulse;
                    c.CounterBytes = (f & 0x0010) != 0 ? 4 : 0;
                    c.FlowBytes = (f & 0x0020) != 0 ? 2 : 0;
                    c.Bytes = c.CounterBytes + c.FlowBytes;
                }
                else if ((f & 0x4000) == 0) continue;
                else if (digital) { c.Kind = Kind.Status; c.Bytes = 1; }
                else
                {
                    c.Bytes = (f & 0x0C00) != 0 ? 2 : 1;
                    int type = f & 0x001C;
                    c.Kind = type == 0x0004 ? Kind.Temperature : type == 0x0008 ? Kind.Humidity : Kind.Analog;
                }
                if (c.Bytes > 0) list.Add(c);
            }
            return list;
        }

        protected override void SendHeader(Link link) => SendBlock(link, Header);

        protected override void Command(Link link, int cmd, int conf)
        {
            char c = (char)conf;
            switch (cmd)
            {
                case 0x02: // variables
                    if (c == 'R') { UpdateVars(); Trace("read variables"); SendBlock(link, Vars); }
                    else if (c == 'W' || c == 'B') { byte[] v = ReceiveHiLo(link, Vars.Length); if (v != null) ApplyVars(v); }
                    else if (c == '?') { Trace("boot confirmation: not offered"); link.Write(0); }
                    break;
                case 0x04: // configuration
                    if (c == 'R') { Trace("read configuration"); SendBlock(link, Config); }
                    else if (c == 'W' || c == 'B') WriteBlock(link, Config, "configuration");
                    break;
                case 0x06: // extension
                    if (c == 'R') { Trace("read extension"); SendBlock(link, Extension); }
                    else if (c == 'W' || c == 'B') WriteBlock(link, Extension, "extension");
                    break;
                case 0x10: // linearisation
                    if (c == 'R') { Trace("read linearisation"); SendBlock(link, Linearisation); }
                    else if (c == 'W' || c == 'B') WriteBlock(link, Linearisation, "linearisation");
                    break;
                case 0x14: // system control and system configuration
                    if (c == 'R') { Trace("read SCR"); SendBlock(link, Scr); }
                    else if (c == 'I') { Trace("read system configuration"); SendBlock(link, SysCfg); }
                    else if (c == 'W' || c == 'B') WriteBlock(link, Scr, "SCR");
                    else if (c == 'S') WriteBlock(link, SysCfg, "system configuration");
                    break;
                case 0x08: CurrentValues(link, c); break;
                case 0x0A: if (c == 'S') ReadDataXModem(link); else ReadData(link); break;
                case 0x0E: Logbook(link, c, false); break;
                case 0x1C: TimeSync(link); break;
                case 0x1E: Boot(link, c); break;
                default: Trace("unknown command 0x" + cmd.ToString("X2") + " '" + c + "'"); break;
            }
        }

        private void WriteBlock(Link link, byte[] block, string name)
        {
            byte[] d = ReceiveHiLo(link, block.Length);
            if (d == null) return;
            Array.Copy(d, block, block.Length);
            Trace("wrote " + name);
            if (block == Config) ConfigChanged();
        }

        private void ConfigChanged()
        {
            ResetZero();
            AddLog(NowMs, 0x8010, "Parameters changed");
        }

        private void Boot(Link link, char c)
        {
            switch (c)
            {
                case 'T': // boot sub-version
                    Trace("read boot sub-version");
                    link.Write(Header[11] >= '0' && Header[11] <= '9' ? (byte)(Header[11] - '0') : (byte)0);
                    break;
                case 'X': // XModem: configuration (mode 0/5), extension (1), linearisation (2), firmware (3)
                    {
                        byte[] d = XModemParameters(link, out int mode, out long size);
                        if (d == null) return;
                        switch (mode)
                        {
                            case 0: case 5: Array.Copy(d, Config, Math.Min(d.Length, Config.Length)); ConfigChanged(); Trace("configuration received by XModem"); break;
                            case 1: Array.Copy(d, Extension, Math.Min(d.Length, Extension.Length)); Trace("extension received by XModem"); break;
                            case 2: Array.Copy(d, Linearisation, Math.Min(d.Length, Linearisation.Length)); Trace("linearisation received by XModem"); break;
                            default: FirmwareReceived(d, size); break;
                        }
                        break;
                    }
                case 'W':
                case 'B':
                    // Hello of the byte-wise update of older NX loggers: ready with 0.
                    link.Write(0);
                    Trace("update hello");
                    break;
                default: Trace("unknown boot request '" + c + "'"); break;
            }
        }
    }
}

// Stands in for an iModem (I3, address 192): answers the modem search, holds its header,
// system control, variables and 1024-byte configuration (modem settings, receivers, events,
// time frames, texts), takes configuration and firmware by XModem, SCR writes, battery state and
// has a text logbook.
using System;
using System.Collections.Generic;

namespace NORDELIX.Device
{
    public class IModemLogger : WireLogger
    {
        private const byte ModemAddress = 192;

        public readonly byte[] Header = new byte[35];
        public readonly byte[] Scr = new byte[64];
        public readonly byte[] Vars = new byte[32];
        public readonly byte[] Config = new byte[1024];
        private readonly List<string> textLog = new List<string>();

        public long FirmwareBytesReceived { get; private set; }
        public int FirmwareUpdates { get; private set; }

        public IModemLogger()
        {
            const string serial = "M3008150";
            DateTime prod = new DateTime(2024, 2, 12);

            // Header (35): CRC parameters, production year, firmware, info text, hardware, serial.
            PutU16(Header, 2, 0xA001);
            PutU16(Header, 4, 0xFFFF);
            PutU16(Header, 6, prod.Year);
            Header[8] = 2; Header[9] = 3; Header[10] = 52;      // firmware 2.3.52
            PutText(Header, 11, "iModem V", 9);
            Header[20] = 4; Header[22] = 2;
            PutText(Header, 27, serial, 8);

            // SCR (64): version, CRC parameters, production day, hardware 4.2, serial number.
            PutU16(Scr, 0, 1);
            PutU16(Scr, 2, 0xA001);
            PutU16(Scr, 4, 0xFFFF);
            PutU16(Scr, 6, (int)(prod - Base1990).TotalDays);
            Scr[8] = 4; Scr[9] = 2;
            PutText(Scr, 10, serial, 8);

            // Variables (32): clock (filled on every read), battery charge.
            PutU16(Vars, 20, 750);

            // Configuration (1024).
            Config[0] = 1;                                  // version
            Config[1] = 0x01 | 0x04;                        // Telekom type, fixed address
            Config[2] = 1;                                  // module number
            Config[3] = 1;                                  // modem type
            Config[4] = 0x01 | 0x04 | 0x10;                 // mobile data, FTP interval 1, FTP file 1
            Config[5] = 60;                                 // timeout
            Config[6] = 0x01 | 0x02 | 0x04;                 // events: time frame, battery, mains
            Config[7] = 0x01; Config[8] = 0x03; Config[9] = 0x03;   // their receivers
            // Time frames (start hour and minute, duration hours and minutes): weekdays 08:00-08:15 and 16:00-16:15.
            for (int day = 2; day <= 6; day++)
            {
                int o = 16 + day * 8;
                Config[o] = 8; Config[o + 1] = 0; Config[o + 2] = 0; Config[o + 3] = 15;
                Config[o + 4] = 16; Config[o + 5] = 0; Config[o + 6] = 0; Config[o + 7] = 15;
            }
            // Receivers: centre, SMS, e-mail.
            Config[80] = (byte)'Z'; Config[81] = 3;
            Config[82] = (byte)'S'; Config[83] = 2;
            Config[84] = (byte)'E'; Config[85] = 1;
            PutU16(Config, 96, 1);                          // pulse valence
            PutU16(Config, 100, 1000);                      // battery capacity
            PutU16(Config, 102, 200);                       // battery limit
            PutU16(Config, 104, 0x0100);                    // transfer system GPRS
            Config[106] = 1;                                // UTC offset
            string[] texts = new string[52];
            for (int i = 0; i < texts.Length; i++) texts[i] = "";
            texts[0] = "Control room"; texts[1] = "+49301234567";
            texts[2] = "Service"; texts[3] = "+491701234567";
            texts[4] = "Office"; texts[5] = "office@example.org";
            texts[16] = "Data transfer"; texts[17] = "Mains failure"; texts[18] = "Battery low";
            texts[19] = "Device alarm"; texts[20] = "Input 1"; texts[21] = "Input 2";
            texts[22] = "Input 3"; texts[23] = "Input 4";
            texts[24] = "Alarm"; texts[25] = "Pump station 3"; texts[26] = "AT&F";
            texts[28] = "1234"; texts[29] = "+491770610000"; texts[31] = "internet.example";
            texts[34] = "dns.example.org"; texts[36] = "5000"; texts[37] = "6000";
            texts[38] = "smtp.example.org"; texts[42] = "alarm@example.org";
            texts[45] = "ftp.example.org"; texts[46] = "station3"; texts[48] = "21"; texts[49] = "/upload";
            texts[50] = "ntp.example.org";
            int p = 128;
            foreach (string t in texts)
            {
                foreach (char ch in t) if (p < 1024) Config[p++] = (byte)ch;
                if (p < 1024) Config[p++] = 0;
            }

            textLog.Add(DateTime.Now.AddDays(-3).ToString("dd.MM.yyyy HH:mm:ss") + " Power on");
            textLog.Add(DateTime.Now.AddDays(-3).AddMinutes(1).ToString("dd.MM.yyyy HH:mm:ss") + " GPRS connected");
            textLog.Add(DateTime.Now.AddDays(-1).ToString("dd.MM.yyyy HH:mm:ss") + " FTP upload done");
        }

        private void UpdateVars()
        {
            DateTime t = DateTime.Now.AddMilliseconds(ClockOffsetMs);
            Vars[6] = (byte)(t.Year / 100); Vars[7] = (byte)(t.Year % 100);
            Vars[8] = (byte)t.Month; Vars[9] = (byte)t.Day;
            Vars[10] = (byte)t.Hour; Vars[11] = (byte)t.Minute; Vars[12] = (byte)t.Second;
            Vars[13] = (byte)t.DayOfWeek;
        }

        public override void Serve(Link link, Func<bool> stopping)
        {
            while (!stopping() && !link.Closed)
            {
                int b = link.Read(200);
                if (b != ModemAddress) continue;
                link.Write(ModemAddress);
                int cmd = link.Read(2000);
                if (cmd < 0) continue;
                if (cmd >= 0x80) { link.PushBack((byte)cmd); continue; }
                link.Write((byte)cmd);
                lock (Sync)
                {
                    try
                    {
                        if (cmd == 0x00) { Trace("search / read header"); link.Write(Header); continue; }
                        // The confirmation (bit 7 set in the app) is not echoed.
                        int conf = link.Read(2000);
                        if (conf >= 0x80) { link.PushBack((byte)conf); continue; }
                        if (conf < 0) continue;
                        Command(link, cmd, conf | 0x80);
                    }
                    catch (Exception e)
                    {
                        Trace("error: " + e.Message);
                    }
                }
            }
        }

        private void Command(Link link, int cmd, int conf)
        {
            switch (cmd)
            {
                case 0x01: // variables
                    if (conf == 0xF2) { UpdateVars(); Trace("read variables"); link.Write(Vars); }
                    else if (conf == 0xE2) { PutU16(Vars, 20, U16(Config, 100)); Trace("battery set to full"); }
                    else if (conf == 0xF3)
                    {
                        byte[] p = link.Read(2, ByteTimeout);
                        if (p != null) { PutU16(Vars, 20, U16(p, 0)); Trace("battery charge set to " + U16(p, 0)); link.Write(0); }
                    }
                    else Trace("unknown variables request 0x" + conf.ToString("X2"));
                    break;
                case 0x02: // configuration
                    if (conf == 0xF2) { Trace("read configuration"); link.Write(Config); }
                    else Trace("unknown configuration request 0x" + conf.ToString("X2"));
                    break;
                case 0x03: // logbook
                    if (conf == 0xF2)
                    {
                        foreach (string line in textLog)
                        {
                            byte[] t = new byte[line.Length + 2];
                            PutText(t, 0, line, line.Length);
                            t[line.Length] = 0x0D; t[line.Length + 1] = 0x0A;
                            link.Write(t);
                        }
                        Trace("read logbook: " + textLog.Count + " lines");
                    }
                    else if (conf == 0xE4) { textLog.Clear(); Trace("logbook deleted"); }
                    break;
                case 0x04: // XModem: configuration (mode 0, 4 = boot), update files (1), firmware (2, 3)
                    if (conf == 0xF7)
                    {
                        byte[] p = link.Read(8, ByteTimeout);
                        if (p == null) return;
                        int mode = U16(p, 2);
                        long size = U32(p, 4);
                        Trace("XModem receive, mode " + mode + ", " + size + " bytes");
                        byte[] d = XModemReceive(link);
                        if (d == null) return;
                        if (mode == 0 || mode == 4)
                        {
                            Array.Copy(d, Config, Math.Min(d.Length, Config.Length));
                            textLog.Add(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " Configuration changed");
                            Trace("configuration received by XModem");
                        }
                        else
                        {
                            FirmwareBytesReceived = Math.Min(size > 0 ? size : d.Length, d.Length);
                            FirmwareUpdates++;
                            textLog.Add(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " Update received (" + FirmwareBytesReceived + " bytes)");
                            Trace("update received: " + FirmwareBytesReceived + " bytes");
                        }
                    }
                    break;
                case 0x05: // system control
                    if (conf == 0xF2) { Trace("read SCR"); link.Write(Scr); }
                    else if (conf == 0xF7)
                    {
                        byte[] d = link.Read(Scr.Length, ByteTimeout);
                        if (d != null) { Array.Copy(d, Scr, Scr.Length); Trace("wrote SCR"); }
                    }
                    break;
                default:
                    Trace("unknown command " + cmd + " 0x" + conf.ToString("X2"));
                    break;
            }
        }
    }
}

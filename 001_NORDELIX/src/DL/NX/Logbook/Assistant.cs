/*
 * Logbook assistant for NX devices that supports text and status logs, with status as the default.
 * ReadStatusLog requests the status log, reads a 16-bit entry count, and then reads fixed 8-byte
 * records made of a 6-byte time and a 16-bit status word. Each record becomes an Entry with a
 * running ID. The remaining methods decode a status word: five state flags in the upper bits,
 * named through StatusFlag and StatusName, and six event bits in the low bits, counted by
 * EventCount and listed by EventsAsText in the same order.
 */
using NORDELIX.DL.NX;
using NORDELIX.Sys;
using System;
using System.Collections.Generic;

namespace NORDELIX.DL.NX.Logbook
{
    class Assistant : DL.Logbook.Assistant
    {
        public bool BootConfAvailable = false;

        public Assistant(DeviceClass devclass, DL.Control control, DL.Storage.DataStorage storage) : base(devclass, control, storage)
        {
            TextIdOffset = 0x10001;
            BootConfAvailable = false;
        }

        public override DL.Logbook.EntryMode DefaultMode => DL.Logbook.EntryMode.Status;

        public override bool ModeIsSupported(DL.Logbook.EntryMode mode)
        {
            return mode == DL.Logbook.EntryMode.Text || mode == DL.Logbook.EntryMode.Status;
        }

        protected override DeviceCommand RequestTextLogCommand(byte address) { return new DeviceCommand(address, 0x0E, 0x41); }
        protected override DeviceCommand RequestStatusLogCommand(byte address) { return new DeviceCommand(address, 0x0E, 0x52); }

        protected override bool ReadStatusLog(byte address)
        {
            // Expected -1 marks the count as not yet read. Received and Error are reset so that
            // results from a previous run do not carry over.
            Expected = -1;
            Received = 0;
            Error = "";
            Control.SetProgress(0);

            bool res = false;
            byte b = 0;
            try
            {
                res = SendCommand(RequestStatusLogCommand(address));

                // The count arrives low byte first. Example: bytes 0x10 and 0x02 give 16 + 2 * 256
                // = 528 entries.
                res = res && Control.ReadByte(ref b, 0);
                Expected = b;
                res = res && Control.ReadByte(ref b, 0);
                Expected += (256 * b);

                bool readblock = res;

                byte[] nbytes = new byte[6];
                S104 nanotime = new S104(-1);
                byte[] logword = new byte[2];
                
                while (readblock && Received < Expected)
                {
                    for (int i = 0; i < 6; i++)
                        readblock = readblock && Control.ReadByte(ref nbytes[i], 0);
                    nanotime.NBytes = nbytes;

                    for (int i = 0; i < 2; i++)
                        readblock = readblock && Control.ReadByte(ref logword[i], 0);

                    if (readblock)
                    {
                        // Received is incremented before the entry is built, so IDs run from
                        // StatusIdOffset + 1 upward.
                        Received++;

                        // The status word is decoded with BitConverter, so it follows the host's
                        // byte order, which is low byte first on little-endian machines.
                        DL.Logbook.Entry entry = new DL.Logbook.Entry()
                        {
                            ID = StatusIdOffset + Received,
                            DevClass = DevClass,
                            Mode = DL.Logbook.EntryMode.Status,
                            Time = nanotime,
                            Status = BitConverter.ToUInt16(logword, 0)
                        };

                        InsertEntry(entry);
                        Control.SetProgress((double)Received / Expected, entry.Time);
                    }
                }

                // Success requires every announced entry. A partial read keeps the entries already
                // inserted but returns false. A count of 0 returns true with no entries.
                res = Received == Expected;
            }
            catch(Exception e)
            {
                res = false;
                Error = e.Message;
            }

            return res;
        }

        protected override DeviceCommand DeleteTextLogCommand(byte address) { return new DeviceCommand(address, 0x0E, 0x44); }
        protected override bool DeleteStatusLog(byte address)
        {
            try
            {
                // Command byte 0x42 is chosen only when boot mode, the NX boot-config setting and
                // BootConfAvailable are all true; otherwise the command byte is 0x57.
                byte cmd = Settings.Bootmode && Settings.NX_BootConfAllowed && BootConfAvailable ? (byte)0x42 : (byte)0x57;
                DeviceCommand command = new DeviceCommand(address, 0x0E, cmd);
                if (SendCommand(command))
                {
                    // After the command is accepted, a single byte 1 follows. The result depends
                    // only on SendCommand, not on this send.
                    Control.SendByte(1);
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// A null entry gives an empty string. Otherwise the status is shown as four upper-case hex
        /// digits, for example 0x8001.
        /// </summary>
        public override string StatusAsText(DL.Logbook.Entry entry) { return entry != null ? "0x" + entry.Status.ToString("X4") : ""; }
        /// <summary>
        /// The count is fixed at five and the entry is ignored, matching indices 0 to 4 in
        /// StatusFlag.
        /// </summary>
        public override int StatusCount(DL.Logbook.Entry entry = null) { return 5; }
        /// <summary>
        /// Indices map to bits in display order rather than bit order: 0x8000, 0x2000, 0x1000,
        /// 0x4000 and 0x0800. Any other index gives 0.
        /// </summary>
        public override uint StatusFlag(int index)
        {
            switch(index)
            {
                case 0: return 0x8000;
                case 1: return 0x2000;
                case 2: return 0x1000;
                case 3: return 0x4000;
                case 4: return 0x0800;
                default: break;
            }
            return 0;
        }
        public override string StatusName(int index)
        {
            // The name is chosen by flag value through StatusFlag, so an unknown index gives flag
            // 0 and an empty name.
            switch(StatusFlag(index))
            {
                case 0x8000: return Localization.Text(IDS.Abk_Messung);
                case 0x2000: return "MMC";
                case 0x1000: return "PC";
                case 0x4000: return "BAT";
                case 0x0800: return Localization.Text(IDS.Abk_externeSpannung);
                default: break;
            }
            return "";
        }

        /// <summary>
        /// Counts the set bits among 0x01 to 0x20 and ignores the higher state flags. Example:
        /// status 0x8009 gives 2, from bits 0x01 and 0x08.
        /// </summary>
        public override int EventCount(DL.Logbook.Entry entry)
        {
            int count = 0;
            if(entry != null)
            {
                if ((entry.Status & 0x01) > 0) count++;
                if ((entry.Status & 0x02) > 0) count++;
                if ((entry.Status & 0x04) > 0) count++;
                if ((entry.Status & 0x08) > 0) count++;
                if ((entry.Status & 0x10) > 0) count++;
                if ((entry.Status & 0x20) > 0) count++;
            }
            return count;
        }

        /// <summary>
        /// Tests the same bits in the same order as EventCount, so the list length always equals
        /// that count.
        /// </summary>
        public override List<string> EventsAsText(DL.Logbook.Entry entry)
        {
            List<string> events = new List<string>();
            if (entry != null)
            {
                if ((entry.Status & 0x01) > 0) events.Add(Localization.Text(IDS.ResetAusgeloest));
                if ((entry.Status & 0x02) > 0) events.Add(Localization.Text(IDS.Fehler_beim_Schreiben_auf_MMC));
                if ((entry.Status & 0x04) > 0) events.Add(Localization.Text(IDS.Fehler_beim_Lesen_von_MMC));
                if ((entry.Status & 0x08) > 0) events.Add(Localization.Text(IDS.Messung_neu_gestartet));
                if ((entry.Status & 0x10) > 0) events.Add(Localization.Text(IDS.Parameteraenderung));
                if ((entry.Status & 0x20) > 0) events.Add(Localization.Text(IDS.MMC_Backup));
            }
            return events;
        }
    }
}

/*
 * Reads and shows the ELS status log. ReadStatusLog sends a request, switches the line to 9600
 * baud, reads a two-byte record count into Expected and then hands over to the ELS read-data
 * reader, whose IsValid becomes the outcome. Each entry is shown as one event whose status code
 * picks a localized message, plus up to two counter values whose presence and decimal places come
 * from bit fields in ExtOpts and Flags. Reader must be set before a read, as
 * CreateLogBookAssistant does.
 */
namespace NORDELIX.DL.ELS.Logbook
{
    using NORDELIX.DL;
    using NORDELIX.DL.Device;
    using NORDELIX.DL.Logbook;
    using NORDELIX.DL.Storage;
    using NORDELIX.Sys;
    using System.Collections.Generic;

    internal class Assistant : NORDELIX.DL.Logbook.Assistant
    {
        public NORDELIX.DL.ELS.ReadData.Assistant Reader;

        public Assistant(DeviceClass devclass, Control control, NORDELIX.DL.Storage.DataStorage storage) : base(devclass, control, storage)
        {
            // The class passed to the base constructor is overwritten, so this assistant reports
            // ELS whatever the caller passed.
            DevClass = DeviceClass.ELS;
        }

        public override EntryMode DefaultMode
        {
            get { return EntryMode.Status; }
        }

        /// <summary>
        /// Status is the only mode accepted, matching DefaultMode.
        /// </summary>
        public override bool ModeIsSupported(EntryMode mode)
        {
            return mode == EntryMode.Status;
        }

        protected override DeviceCommand RequestStatusLogCommand(byte address)
        {
            return new DeviceCommand(address, 8);
        }

        /// <summary>
        /// Expected, Received and Error are reset and progress set to zero before each read, so
        /// nothing left over from an earlier read shows.
        /// </summary>
        protected override bool ReadStatusLog(byte address)
        {
            Expected = -1;
            Received = 0;
            Error = "";
            Control.SetProgress(0);
            bool result;
            byte d = 0;
            try
            {
                // If the request cannot be sent, the method returns false before the baud rate is
                // touched.
                result = SendCommand(RequestStatusLogCommand(address));
                if (!result)
                {
                    return false;
                }

                // The reply is read at 9600 baud, so the rate is changed before the first byte is
                // read.
                Control.ChangeBaud(9600);
                // The count arrives low byte first: bytes 0x2C then 0x01 give 44 + 256 * 1 = 300.
                // If the first read fails, the second is skipped through the short-circuit &&.
                result = result && Control.ReadByte(ref d);
                Expected = d;
                result = result && Control.ReadByte(ref d);
                Expected += 256 * d;

                if (result)
                {
                    NORDELIX.DL.ELS.ReadData.Parameter param = new NORDELIX.DL.ELS.ReadData.Parameter();
                    // Received is not changed here.
                    result = Reader.ReadData(param).IsValid;
                }

            }
            catch (System.Exception e)
            {
                // Any exception turns into a false result, with its message kept in Error for the
                // caller.
                result = false;
                Error = e.Message;
            }
            return result;
        }

        public override int EventCount(Entry entry)
        {
            // Each non-null entry counts as exactly one event, and a null entry as none.
            return entry != null ? 1 : 0;
        }

        public override List<string> EventsAsText(Entry entry)
        {
            List<string> result = new List<string>();
            if (entry != null)
            {
                // Status codes 0 to 11 each map to one message; codes 5, 9, 10 and 11 add the
                // recording-stopped text, and codes 2 and 3 end with "!".
                switch (entry.Status)
                {
                    case 0:
                        result.Add(Localization.Text(IDS.Messwerte));
                        break;
                    case 1:
                        result.Add(Localization.Text(IDS.Aufzeichnung_gestartet));
                        break;
                    case 2:
                        result.Add(Localization.Text(IDS.Eichschloss_geschlossen) + "!");
                        break;
                    case 3:
                        result.Add(Localization.Text(IDS.Eichschloss_geoeffnet) + "!");
                        break;
                    case 4:
                        result.Add(Localization.Text(IDS.BatRestkapaz_kleiner_als_10));
                        break;
                    case 5:
                        result.Add(Localization.Text(IDS.Softwarefehler) + " " + Localization.Text(IDS.Aufzeichnung_gestoppt));
                        break;
                    case 6:
                        result.Add(Localization.Text(IDS.Geraetezeit_gestellt));
                        break;
                    case 7:
                        result.Add(Localization.Text(IDS.Impulsanzahl_100_Impulse_pro_s));
                        break;
                    case 8:
                        result.Add(Localization.Text(IDS.Parametersatz_geaendert));
                        break;
                    case 9:
                        result.Add(Localization.Text(IDS.Spannungsausfall) + " " + Localization.Text(IDS.Aufzeichnung_gestoppt));
                        break;
                    case 10:
                        result.Add(Localization.Text(IDS.Stoerimpulsanzahl_2_auf_2000) + " " + Localization.Text(IDS.Aufzeichnung_gestoppt));
                        break;
                    case 11:
                        result.Add(Localization.Text(IDS.Parameterfehler) + " " + Localization.Text(IDS.Aufzeichnung_gestoppt));
                        break;
                    default:
                        // An unmapped status, for example 26, gives the unknown text followed by
                        // "(0x1A)".
                        result.Add(Localization.Text(IDS.unbekannt) + "(0x" + entry.Status.ToString("X2") + ")");
                        break;
                }
            }
            return result;
        }

        public override int ValueCount(Entry entry = null)
        {
            // Always two counter columns, whatever the entry.
            return 2;
        }

        public override string ValueName(int index)
        {
            switch (index)
            {
                case 0:
                    return Localization.Text(IDS.Zaehlerstand) + " 1";
                case 1:
                    return Localization.Text(IDS.Zaehlerstand) + " 2";
                default:
                    return "";
            }
        }

        public override string ValueAsText(int index, Entry entry)
        {
            if (entry == null)
                return "";

            // The low four bits of ExtOpts give how many counters the entry holds: counter 1 needs
            // at least 1 and counter 2 at least 2, otherwise the text is empty.
            int p = entry.ExtOpts & 15;

            if ((index == 0 && p >= 1) || (index == 1 && p >= 2))
            {
                int k = 0;
                double v = 0;

                switch (index)
                {
                    case 0:
                        v = Sys.Core.Positify(entry.ExtVal1);
                        // Decimal places come from the low four bits of Flags for counter 1 and
                        // from bits 8 to 11 of ExtOpts (mask 3840) for counter 2, so ExtOpts
                        // 0x0202 gives two counters and two decimals for the second.
                        k = ((int)entry.Flags) & 15;
                        break;
                    case 1:
                        v = Sys.Core.Positify(entry.ExtVal2);
                        k = (entry.ExtOpts & 3840) >> 8;
                        break;
                }

                // With k = 2 the pattern is "000000000.00", so 1234.5 becomes "000001234.50". A k
                // of 0 or above 3 gives eleven integer digits and no decimal point.
                string f = "00000000";
                switch (k)
                {
                    case 1:
                        f += "00.0";
                        break;
                    case 2:
                        f += "0.00";
                        break;
                    case 3:
                        f += ".000";
                        break;
                    default:
                        f += "000";
                        break;
                }
                // The number is right-aligned in an 18-character field.
                return string.Format("{0,18:" + f + "}", v);
            }
            return "";
        }
    }
}

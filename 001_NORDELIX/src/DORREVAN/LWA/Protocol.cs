/*
 * Maps one test record of the air, water and separator family between the shared data object and
 * three device record formats (RLBK2 with its DORREVAN and Schacht subtypes, RLBK4 and NORDELIX3),
 * and exposes its fields as numbered parameter cells. The private properties are views onto fixed
 * slots of that data object, so every reader, writer, page builder and callback works on the same
 * state. The subtype readers set Vorschrift and Typ before they touch section data, because
 * Abschnittmodus depends on them, and the public readers end with FillPages so the page layout
 * matches the loaded record. AktualisierePruefungsvorgaben derives times, test pressure and
 * permitted losses from the standard number and the section geometry, and hands separator tests to
 * AktualisiereAbscheidervorgaben. ParamFunc answers each cell's type, title, visibility,
 * editability and value, and its Consequence branches rerun the derivation or refresh dependent
 * cells.
 */
using System;
using System.Collections.Generic;
using NORDELIX.Params;

namespace NORDELIX.DORREVAN.LWA
{
    /// <summary>
    /// Protocol for the LWA test family (air, water and separator tests). It maps one data record
    /// to the RLBK2, RLBK4 and NORDELIX3 device formats, builds the parameter pages and derives
    /// test pressure, durations and permitted losses from the selected standard (data.Vorschrift).
    /// </summary>
    public class Protocol : DORREVAN.Base.Protocol
    {
        public Protocol(Base.Data data, Base.Device device) : base(data, device) { }

        #region === DORREVAN-U-LW - Parameter ===

        /// <summary>
        /// Unit of the test sensor that the Set branch of cell 2011 remembers before the sensor
        /// changes; the Consequence branch uses it as the source unit of the pressure conversion
        /// and then moves it to the new unit. Its start value mbar matches the fallback unit passed
        /// to every sensor unit lookup in this class.
        /// </summary>
        private string Einheitenmerker = "mbar";

        /// <summary>
        /// The properties from here to the region end keep no state of their own. Pruefungen[0]
        /// carries the rest phase and Pruefungen[1] the main test, whose Wert[0], Wert[1] and
        /// Wert[2] hold the pressure, water-addition and height pairs of measured change and
        /// permitted limit. Changing a slot index here changes what every converter reads and
        /// writes.
        /// </summary>
        private int Pruefart { get { return data.Pruefart; } set { data.Pruefart = value; } }

        private int Pruefsensor { get { return data.Sensor[0]; } set { data.Sensor[0] = value; } }

        /// <summary>
        /// Zeitmarken slots 0, 1 and 2 are rest start, main-test start and main-test end;
        /// SuchePhasen, AktualisiereZeitmarkenverfuegbarkeit, Zeitmarkentitel and the Phasenindex
        /// constants all use these same three indices.
        /// </summary>
        private DateTime Ruhephase { get { return data.Zeitmarken[0].DateTime; } set { data.Zeitmarken[0].DateTime = value; } }

        public DateTime Testbeginn { get { return data.Zeitmarken[1].DateTime; } set { data.Zeitmarken[1].DateTime = value; } }

        public DateTime Testende { get { return data.Zeitmarken[2].DateTime; } set { data.Zeitmarken[2].DateTime = value; } }

        private int Ruhezeit { get { return data.Pruefungen[0].Vorgabe.Dauer; } set { data.Pruefungen[0].Vorgabe.Dauer = value; } }

        private int Pruefzeit { get { return data.Pruefungen[1].Vorgabe.Dauer; } set { data.Pruefungen[1].Vorgabe.Dauer = value; } }

        private double Pruefdruck { get { return data.Pruefungen[1].Vorgabe.Druck; } set { data.Pruefungen[1].Vorgabe.Druck = value; } }

        // *******************************************************

        private double GemDruckdifferenz { get { return data.Pruefungen[1].Wert[0].Aenderung; } set { data.Pruefungen[1].Wert[0].Aenderung = value; } }

        private double ZulDruckdifferenz { get { return data.Pruefungen[1].Wert[0].Zulaessig; } set { data.Pruefungen[1].Wert[0].Zulaessig = value; } }

        private double GemWasserzugabe { get { return data.Pruefungen[1].Wert[1].Aenderung; } set { data.Pruefungen[1].Wert[1].Aenderung = value; } }

        private double ZulWasserzugabe { get { return data.Pruefungen[1].Wert[1].Zulaessig; } set { data.Pruefungen[1].Wert[1].Zulaessig = value; } }

        private double GemHoehendifferenz { get { return data.Pruefungen[1].Wert[2].Aenderung; } set { data.Pruefungen[1].Wert[2].Aenderung = value; } }

        private double ZulHoehendifferenz { get { return data.Pruefungen[1].Wert[2].Zulaessig; } set { data.Pruefungen[1].Wert[2].Zulaessig = value; } }

        public int Bewertung { get { return data.Pruefungen[1].Bewertung; } set { data.Pruefungen[1].Bewertung = value; } }

        /// <summary>
        /// Zusatzwert slots 0 to 6 hold groundwater level, height above zero, water surface, wetted
        /// surface, maximum deviation and the two permitted additions. NORDELIX3 writes slots 0 to
        /// 3 as extra values and carries the last three in its Special block instead.
        /// </summary>
        private double Wasserstand { get { return data.Zusatzwert[0]; } set { data.Zusatzwert[0] = value; } }

        private double HoeheUeberNull { get { return data.Zusatzwert[1]; } set { data.Zusatzwert[1] = value; } }

        /// <summary>
        /// Reads go through Sys.Core.Positify with fallback 0 while the setter stores the value
        /// unchanged, so a read can differ from what was written; the same holds for
        /// BenetzteOberflaeche below.
        /// </summary>
        private double Wasseroberflaeche { get { return Sys.Core.Positify(data.Zusatzwert[2], 0); } set { data.Zusatzwert[2] = value; } }

        private double BenetzteOberflaeche { get { return Sys.Core.Positify(data.Zusatzwert[3], 0); } set { data.Zusatzwert[3] = value; } }

        /// <summary>
        /// Zulässige max. Abweichung bei der Prüfdruck-Korrektur gemessen in Prozent.
        /// </summary>
        private double MaxAbweichung { get { return data.Zusatzwert[4]; } set { data.Zusatzwert[4] = value; } }                     // Zusatzwert[4] = Max. Abweichung in %

        /// <summary>
        /// Part of the separator limit that comes from the test time alone;
        /// AktualisiereAbscheidervorgaben sets it to 0.5 per hour of test time. Only the NORDELIX3
        /// converters carry it, at byte offset 0 of the Special block.
        /// </summary>
        private double ZulZugabeRegelfall { get { return data.Zusatzwert[5]; } set { data.Zusatzwert[5] = value; } }

        /// <summary>
        /// Extra share of the separator limit taken from the wetted band above the height over
        /// zero; a recalculation sets it to 0 outside the special case. NORDELIX3 carries it at
        /// byte offset 8 of the Special block.
        /// </summary>
        private double ZulZugabeSonderfall { get { return data.Zusatzwert[6]; } set { data.Zusatzwert[6] = value; } }
        
        /// <summary>
        /// The RLBK2 Schacht record keeps this flag in bit 0 of SP_Optionen, RLBK4 in option 1 and
        /// NORDELIX3 in option bit 8. ResetOptionen clears it before the Schacht, RLBK4 and
        /// NORDELIX3 reads.
        /// </summary>
        private bool HoheMessgenauigkeit { get { return data.Flags[3]; }              set { data.Flags[3] = value; } }                  // Messgenauigkeit - EN1610: true = 0,1 mm | false = 1,0 mm

        /// <summary>
        /// Only NORDELIX3 carries this flag, as option bit 0x800; the Schacht and RLBK4 readers
        /// clear it through ResetOptionen and never set it.
        /// </summary>
        private bool ManuelleAuswertung { get { return data.Flags[4]; } set { data.Flags[4] = value; } }

        #endregion

        #region === Daten ===

        /// <summary>
        /// Length of the single section in slot 0, used in single-section mode through cell 2009. A
        /// negative stored length reads as NaN, so callers get either a length of zero or more or
        /// NaN; double.CompareTo also orders NaN below zero, so a stored NaN takes the same branch.
        /// </summary>
        private double Einzellaenge
        {
            get
            {
                if (data.Abschnittdaten[0].Abmessung[0].CompareTo(0.0) < 0) return double.NaN;
                return data.Abschnittdaten[0].Abmessung[0];
            }
            set { data.Abschnittdaten[0].Abmessung[0] = value; }
        }

        /// <summary>
        /// Diameter of the single section with the same NaN rule. AktualisierePruefungsvorgaben
        /// passes it through Sys.Core.Positify with fallback 0 as spd before the per-standard
        /// tables use it.
        /// </summary>
        private double Einzeldurchmesser
        {
            get
            {
                if (data.Abschnittdaten[0].Abmessung[1].CompareTo(0.0) < 0) return double.NaN;
                return data.Abschnittdaten[0].Abmessung[1];
            }
            set { data.Abschnittdaten[0].Abmessung[1] = value; }
        }

        #endregion

        #region === DORREVAN-U-LW - Methoden ===

        /// <summary>
        /// Classifies a standard number by the Typ that Core.Norminfo reports. Any type other than
        /// air, water or separator becomes None, which both RLBK writers store as a None type and
        /// which the page builders treat as neither air nor separator.
        /// </summary>
        public static TestType DetermineTestType(int normid)
        {
            var info = Core.Norminfo(normid);
            if (info.Typ == TestType.Luft) return TestType.Luft;
            if (info.Typ == TestType.Wasser) return TestType.Wasser;
            if (info.Typ == TestType.Abscheider) return TestType.Abscheider;
            return TestType.None;
        }

        /// <summary>
        /// Picks the standard field that matches the RLBK2 subtype. 255 in DORREVAN_Vorschrift and
        /// negative values in SP_Vorschrift mean "no standard", and both pass -1 on.
        /// </summary>
        public static TestType DetermineTestType(DL.Specialization.RLBK2 spec)
        {
            int vs = -1;
            switch (spec.SubTyp)
            {
                case DL.Specialization.TestTypeRLBK2.DORREVAN: if (spec.DORREVAN_Vorschrift != 255) vs = spec.DORREVAN_Vorschrift; break;
                case DL.Specialization.TestTypeRLBK2.Schacht: if (spec.SP_Vorschrift >= 0) vs = spec.SP_Vorschrift; break;
            }
            return DetermineTestType(vs);
        }

        /// <summary>
        /// Clears only flags 3 and 4; other entries of data.Flags are left as they are.
        /// </summary>
        private void ResetOptionen()                                                // Optionen / Flags Felder löschen
        {
            HoheMessgenauigkeit = false;
            ManuelleAuswertung = false;
        }

        public override void ConvertFrom_RLBK2(DL.Specialization.RLBK2 spec)
        {
            // Records of device class N7 use the RLBK2a variation, every other class RLBK2b.
            // Init(variation) runs before the subtype reader, and FillPages runs last so
            // AddPagesRLBK2 sees both the variation and the Typ the reader has just set.
            var variation = spec.DevClass == DL.DeviceClass.N7 ? Base.Variation.RLBK2a : Base.Variation.RLBK2b;
            Init(variation);
            switch (spec.SubTyp)
            {
                case NORDELIX.DL.Specialization.TestTypeRLBK2.DORREVAN: ConvertFrom_RLBK2_DORREVAN(spec); break;
                case NORDELIX.DL.Specialization.TestTypeRLBK2.Schacht: ConvertFrom_RLBK2_SP(spec); break;
                default: base.ConvertFrom_RLBK2(spec); break;
            }
            FillPages();
        }

        public override bool ConvertTo_RLBK2(DL.Specialization.RLBK2 spec)
        {
            // Water and separator tests share the Schacht layout. A record of unknown type is
            // written with subtype None and still counts as success.
            switch (data.Typ)
            {
                case TestType.Luft: return ConvertTo_RLBK2_DORREVAN(spec);
                case TestType.Wasser: return ConvertTo_RLBK2_SP(spec);
                case TestType.Abscheider: return ConvertTo_RLBK2_SP(spec);
                default:
                    spec.SubTyp = DL.Specialization.TestTypeRLBK2.None;
                    return true;
            }
        }

        /// <summary>
        /// Reads an DORREVAN (air) record. Only one section is stored in this layout, so length and
        /// diameter go into section 0.
        /// </summary>
        protected virtual void ConvertFrom_RLBK2_DORREVAN(DL.Specialization.RLBK2 spec)
        {
            // 255 in the device field maps to -1, the in-memory value for no standard; the writer
            // maps -1 back to 255.
            data.Vorschrift = spec.DORREVAN_Vorschrift == 255 ? -1 : spec.DORREVAN_Vorschrift;
            data.Typ = DetermineTestType(data.Vorschrift);
            // The test kind passes through Standardpruefarten.Validate here and again in the
            // writer, so both directions use the same check.
            Pruefart = Standardpruefarten.Validate(spec.DORREVAN_Pruefart);               // Standardprüfarten
            Ruhezeit = Core.LongwordToSeconds(spec.DORREVAN_Beruhigung);                  // Ruhezeit (EN)
            Pruefzeit = Core.LongwordToSeconds(spec.DORREVAN_PruefZeit);                 // Prüfzeit (EN)
            Wasserstand = Core.LongwordToDouble(spec.DORREVAN_Grundwasser);              // Grundwasser
            // A new Section over fresh pipe data with only Benutzt, Laenge and Durchmesser set is
            // copied into slot 0 through CopyFrom. LongwordToDouble gets 0 as its extra argument
            // for length and diameter, while the writer passes 2 and 1 to DoubleToLongword for
            // them.
            var sec = new Section(new Pipe.Data()) { Benutzt = true, Laenge = Core.LongwordToDouble(spec.DORREVAN_Laenge, 0), Durchmesser = Core.LongwordToDouble(spec.DORREVAN_Durchmesser, 0) };
            data.Abschnittdaten[0].CopyFrom(sec.Data);

            // DORREVAN_Text holds up to 10 texts separated by zero bytes, one byte per character. Text
            // 0 is skipped on read because the writer fills it with the current date. Example: the
            // bytes 'A',0,'B' give texts[0]="A" and texts[1]="B". Slots that get no bytes stay
            // null.
            var bytes = spec.DORREVAN_Text;                                              // Texte
            int textindex = 0;
            var texts = new string[10];
            for (int txi = 0; txi < bytes.Length; txi++)
            {
                // A zero byte closes the current text even when it is empty, so two zeros in a row
                // leave a null slot between them. Bytes after the tenth zero are dropped by the
                // index check.
                if (bytes[txi] == 0) { textindex++; continue; }
                if (textindex < 10) texts[textindex] += ((char)bytes[txi]).ToString();
            }
            // texts[0] is ignored; slots 1 to 9 go to the nine text fields in the same order the
            // writer fills them.
            data.Texte.Auftraggeber = texts[1];
            data.Texte.Projektleitung = texts[2];
            data.Texte.Auftragnehmer = texts[3];
            data.Texte.Geraetefuehrer = texts[4];
            data.Texte.Ort = texts[5];
            data.Texte.Abschnitt = texts[6];
            data.Texte.Haltungsnummer = texts[7];
            data.Texte.Schacht1 = texts[8];
            data.Texte.Schacht2 = texts[9];
        }

        /// <summary>
        /// Writes an DORREVAN record. It returns false when the texts overflow the 228-byte buffer or
        /// when any conversion throws.
        /// </summary>
        protected virtual bool ConvertTo_RLBK2_DORREVAN(DL.Specialization.RLBK2 spec)
        {
            try
            {
                spec.Variante = DL.Specialization.Variation.RLBK2;
                spec.SubTyp = DL.Specialization.TestTypeRLBK2.DORREVAN;
                // -1 goes out as 255; every other standard number is narrowed to short.
                spec.DORREVAN_Vorschrift = (short)(data.Vorschrift == -1 ? 255 : data.Vorschrift);
                spec.DORREVAN_Pruefart = (short)Standardpruefarten.Validate(Pruefart);
                spec.DORREVAN_Beruhigung = Core.SecondsToLongword(Ruhezeit);
                spec.DORREVAN_PruefZeit = Core.SecondsToLongword(Pruefzeit);
                spec.DORREVAN_Grundwasser = Core.DoubleToLongword(Wasserstand);

                // Section wraps slot 0 to expose its length and diameter, which are written with 2
                // and 1 as the extra DoubleToLongword argument, matching the reader's field pair.
                var sec = new Section(data.Abschnittdaten[0]);
                spec.DORREVAN_Laenge = Core.DoubleToLongword(sec.Laenge, 2);
                spec.DORREVAN_Durchmesser = Core.DoubleToLongword(sec.Durchmesser, 1);
                
                // Fixed 228-byte text field. Each of the ten texts is written followed by one zero
                // byte, and text 0 is the current date in the short date pattern of the current
                // culture ("d" format).
                var bytes = new byte[228];                                          // Texte
                var texts = new string[10];
                texts[0] = DateTime.Now.ToString("d");
                texts[1] = data.Texte.Auftraggeber;
                texts[2] = data.Texte.Projektleitung;
                texts[3] = data.Texte.Auftragnehmer;
                texts[4] = data.Texte.Geraetefuehrer;
                texts[5] = data.Texte.Ort;
                texts[6] = data.Texte.Abschnitt;
                texts[7] = data.Texte.Haltungsnummer;
                texts[8] = data.Texte.Schacht1;
                texts[9] = data.Texte.Schacht2;
                // bi counts every byte the texts need, including those that no longer fit, so the
                // return value reports overflow while the buffer still holds the bytes that fit.
                // Example: ten texts of 21 characters need 10 × 22 = 220 bytes and succeed; nine
                // more characters make 229 and the method returns false.
                int bi = 0;
                for (int ti = 0; ti < texts.Length; ti++)
                {
                    for (int chi = 0; chi < texts[ti].Length; chi++)
                    {
                        // Convert.ToByte throws OverflowException for a character above 255, and
                        // the catch turns that into false; lower characters are stored as one byte
                        // each.
                        if (bi < bytes.Length) bytes[bi] = Convert.ToByte(texts[ti][chi]);
                        bi += 1;
                    }
                    if (bi < bytes.Length) bytes[bi] = 0;
                    bi += 1;
                }
                spec.DORREVAN_Text = bytes;
                return bi <= bytes.Length;
            }
            catch { return false; }
        }

        protected virtual void ConvertFrom_RLBK2_SP(DL.Specialization.RLBK2 spec)
        {
            // Negative values in SP_Vorschrift mean no standard and become -1.
            data.Vorschrift = spec.SP_Vorschrift >= 0 ? spec.SP_Vorschrift : -1;
            data.Typ = DetermineTestType(data.Vorschrift);

            Ruhezeit = Core.LongwordToSeconds(spec.SP_Beruhigzeit);                  // Ruhezeit (EN)
            Pruefzeit = Core.LongwordToSeconds(spec.SP_Pruefzeit);                 // Prüfzeit (EN)

            ResetOptionen();                                                        // Optionen / Flags Felder löschen
            // Only bit 0 of SP_Optionen is read; the remaining bits are not mapped to flags.
            HoheMessgenauigkeit = (spec.SP_Optionen & 0x0001) > 0;                  // Optionen 

            // Only separator tests keep the device test kind; every other type is fixed to kind 2,
            // as the writer also does.
            Pruefart = data.Typ == TestType.Abscheider ? spec.SP_Pruefart : 2;       // Pruefart    // DORREVAN2 Prüfart

            Wasserstand = Core.LongwordToDouble(spec.SP_Freispiegelstand);          // Grundwasser
            HoeheUeberNull = Core.LongwordToDouble(spec.SP_HoeheUeberNull, 0);     // Höhe über Null
            ZulWasserzugabe = Core.LongwordToDouble(spec.SP_ZulVerlust);            // Zus.1 = Max. zul. Verlust
            ZulHoehendifferenz = Core.LongwordToDouble(spec.SP_MaxDiffHoehe);       // Zul. Höhendifferenz

            // Daten uebernehmen
            int n = 0;
            // Used device sections are packed into consecutive data slots, so device slots 0 and 3
            // in use become data slots 0 and 1. Data slots from n on are not written here.
            for (int i = 0; i < 8; i++)
            {
                var ss = spec.GetSP_Abschnitte(i);
                if (ss.Benutzt == false) continue;
                var sec = new Section(data.Abschnittdaten[n]);
                sec.ConvertFrom(ss);
                n += 1;
            }
        }

        protected virtual bool ConvertTo_RLBK2_SP(DL.Specialization.RLBK2 spec)
        {
            try
            {
                spec.Variante = DL.Specialization.Variation.RLBK2;
                spec.SubTyp = DL.Specialization.TestTypeRLBK2.Schacht;
                // -1 stays -1 and every other standard number is narrowed to sbyte.
                spec.SP_Vorschrift = (sbyte)(data.Vorschrift == -1 ? -1 : data.Vorschrift);
                // Kind 2 is written for every non-separator type, mirroring the reader.
                spec.SP_Pruefart = (short)(data.Typ == TestType.Abscheider ? Pruefart : 2);
                spec.SP_Beruhigzeit = Core.SecondsToLongword(Ruhezeit);
                spec.SP_Pruefzeit = Core.SecondsToLongword(Pruefzeit);
                spec.SP_ZulVerlust = Core.DoubleToLongword(ZulWasserzugabe);            // Zus.1 = Max. zul. Verlust
                spec.SP_MaxDiffHoehe = Core.DoubleToLongword(ZulHoehendifferenz);       // Zul. Höhendifferenz
                spec.SP_HoeheUeberNull = Core.DoubleToLongword(HoeheUeberNull);         // Höhe über Null
                spec.SP_Freispiegelstand = Core.DoubleToLongword(Wasserstand);          // Grundwasser
                // Only bit 0 changes; the other bits already in SP_Optionen are kept as they were.
                spec.SP_Optionen = (ushort)(HoheMessgenauigkeit ? (ushort)(spec.SP_Optionen | 0x0001) : (ushort)(spec.SP_Optionen & ~0x0001));       // Optionen

                // Werte
                double haltungslaenge = -1;
                int asc_index = 0;
                var faktoren = new double[3];
                for (int n = 0; n < Math.Min(8, data.Abschnittdaten.Count); n++)
                {
                    var ss = spec.GetSP_Abschnitte(n);
                    var sec = new Section(data.Abschnittdaten[n]);
                    // The total length starts at -1, so a record with no used section of positive
                    // length reports -1; the first such section lifts it to 0 before adding.
                    // Example: used sections of 12.5 and 7.5 give 20.
                    if (sec.Benutzt && Sys.Core.IsPositiveFloat(sec.Laenge, true)) haltungslaenge = Math.Max(haltungslaenge, 0) + sec.Laenge;
                    // asc_index latches after the first used section, so only that section
                    // supplies the three factors; when no section is used they stay 0.
                    if (sec.Benutzt && asc_index == 0)           // Faktoren
                    {
                        faktoren[0] = sec.BerechneFaktor(0);
                        faktoren[1] = sec.BerechneFaktor(1);
                        faktoren[2] = sec.BerechneFaktor(2);
                        asc_index += 1;
                    }
                    // Every slot up to the smaller of 8 and the section count is passed through
                    // ConvertTo and stored back, used or not.
                    sec.ConvertTo(ss); 
                    spec.SetSP_Abschnitte(n, ss);
                }
                spec.SP_Haltungslaenge = Core.DoubleToLongword(haltungslaenge);
                spec.SP_Faktor1 = Core.DoubleToLongword(faktoren[0]);
                spec.SP_Faktor2 = Core.DoubleToLongword(faktoren[1]);
                spec.SP_Faktor3 = Core.DoubleToLongword(faktoren[2]);
                return true;
            }
            catch { return false; }
        }

        protected override void AddPagesRLBK2()
        {
            // RLBK2b has its own layout; every other variation goes to AddPagesRLBK2a.
            if (data.Variante == Base.Variation.RLBK2b) { AddPagesRLBK2b(); return; }
            AddPagesRLBK2a();
        }

        private void AddPagesRLBK2a()
        {
            ParamPage pg;

            // In the RLBK2a layout only air tests get the general text page; water and separator
            // tests start with the test parameters page.
            if (data.Typ == TestType.Luft)
            {
                pg = Pages.CreatePage(1000, Localization.Text(IDS.Allgemein));
                AddToPage(pg, 1001);
                AddToPage(pg, 1002);
                AddToPage(pg, 1004);
                AddToPage(pg, 1003);
                AddToPage(pg, 1006);
                AddToPage(pg, 1009);
                AddToPage(pg, 1010);
                AddToPage(pg, 1011);
                AddToPage(pg, 1014);
                AddToPage(pg, 1015);
            }

            pg = Pages.CreatePage(2000, Localization.Text(IDS.Pruefparameter));

            // The standard test kind list, cell 2001, is left out for separators.
            if (data.Typ != TestType.Abscheider) AddToPage(pg, 2001);

            // Under RLBK2a Abschnittmodus is Single only for air, because air needs the Auswertung
            // or RLBK4 variation for Multi and every other type is always Multi. So length,
            // diameter and the single-section cells appear for air, and the sections page for
            // water and separator.
            switch (Abschnittmodus)
            {
                case Pipe.Mode.Single:                             // einen Abschnitt setzen
                    AddToPage(pg, 2004);
                    AddToPage(pg, 2009);
                    AddToPage(pg, 2010);
                    AddToPage(pg, 2016);
                    AddToPage(pg, 2017);
                    break;
                default: break;
            }
            if (data.Typ != TestType.Luft)
            {
                AddToPage(pg, 2024);
                AddToPage(pg, 2026);
            }

            switch (Abschnittmodus)
            {
                case Pipe.Mode.Multi:
                    var sx = AddSectionsPage();
                    if (data.Typ != TestType.Luft) AddToPage(sx, 3010);
                    if (VorschriftMitPruefvolumen) AddToPage(sx, 3012);
                    break;
                default: break;
            }
        }

        private void AddPagesRLBK2b()
        {
            ParamPage pg;

            // Unlike RLBK2a, the RLBK2b layout shows the general text page for every type.
            pg = Pages.CreatePage(1000, Localization.Text(IDS.Allgemein));
            AddToPage(pg, 1001);
            AddToPage(pg, 1002);
            AddToPage(pg, 1004);
            AddToPage(pg, 1003);
            AddToPage(pg, 1006);
            AddToPage(pg, 1009);
            AddToPage(pg, 1010);
            AddToPage(pg, 1011);
            AddToPage(pg, 1014);
            AddToPage(pg, 1015);

            int page;

            page = 2000;
            Pages.CreatePage(page, Localization.Text(IDS.Pruefparameter));
            // Separators get their own test kind list only for standards 33 and 34; every other
            // type gets the standard list.
            if (data.Typ == TestType.Abscheider)
            {
                if (data.Vorschrift == 33 || data.Vorschrift == 34) AddToPage(page, 2002);
            }
            else AddToPage(page, 2001);
            // Separators show groundwater in mm (2005), height above zero (2006) and measuring
            // precision (2012), plus the maximum deviation cell for standard 40 only. Air tests
            // show groundwater in m (2004) with length and diameter, and water tests get neither
            // block.
            if (data.Typ == TestType.Abscheider)
            {
                AddToPage(page, 2005);
                AddToPage(page, 2006);
                AddToPage(page, 2012);
                if (data.Vorschrift == 40) AddToPage(page, 2013);
            }
            else if (data.Typ == TestType.Luft)
            {
                AddToPage(page, 2004);
                AddToPage(page, 2009);
                AddToPage(page, 2010);
            }

            AddToPage(page, 2016);
            AddToPage(page, 2017);

            // Permitted water addition and height difference appear for every type except air.
            // Under RLBK2b air always runs in single-section mode, so the sections page is built
            // only for the other types.
            if (data.Typ != TestType.Luft)
            {
                AddToPage(page, 2024);
                AddToPage(page, 2026);
            }

            if (Abschnittmodus == Pipe.Mode.Multi)
            {
                var sectionpage = AddSectionsPage();
                if (data.Typ != TestType.Luft) AddToPage(sectionpage, 3010);
                if (VorschriftMitPruefvolumen) AddToPage(sectionpage, 3012);
            }            
        }

        /// <summary>
        /// Texts handed to the RLBK4 writer. Separators carry the test kind text, every other type
        /// the channel kind, pipe shape and direction texts, matching which of cells 1016, 1018 and
        /// 1019 the RLBK4 and evaluation pages show.
        /// </summary>
        protected override DORREVAN.Base.Texts TexteFuerRLBK4 
        {
            get 
            { 
                var txts
                = new DORREVAN.Base.Texts
                {
                    Auftraggeber = data.Texte.Auftraggeber,
                    Projektleitung = data.Texte.Projektleitung,
                    Auftragnehmer = data.Texte.Auftragnehmer,
                    Pruefobjekt = data.Texte.Pruefobjekt,
                    Geraetefuehrer = data.Texte.Geraetefuehrer,
                    Adresse1 = data.Texte.Adresse1,
                    Adresse2 = data.Texte.Adresse2,
                    Ort = data.Texte.Ort,
                    Abschnitt = data.Texte.Abschnitt,
                    Haltungsnummer = data.Texte.Haltungsnummer,
                    Geraet = data.Texte.Geraet,
                    Bemerkungen = data.Texte.Bemerkungen,
                    Schacht1 = data.Texte.Schacht1,
                    Schacht2 = data.Texte.Schacht2,
                    Werkstoff = data.Texte.Werkstoff,
                };
                if (data.Typ != TestType.Abscheider)
                {
                    txts.Kanalart = data.Texte.Kanalart;
                    txts.Rohrform = data.Texte.Rohrform;
                    txts.Richtung = data.Texte.Richtung;
                }
                else
                {
                    txts.Pruefart = data.Texte.Pruefart;
                }
                return txts;
            }
        }

        public override void ConvertFrom_RLBK4(DL.Specialization.RLBK4 spec)
        {
            // Variante, Typ and Vorschrift are all set before the section loop, because
            // Abschnittmodus reads them to decide whether sections are read in multi-section form.
            data.Variante = Base.Variation.RLBK4;

            // Verfahren is used as the standard number as it stands; unlike the RLBK2 readers
            // there is no empty-marker mapping to -1.
            data.Typ = DetermineTestType(spec.Verfahren);                           // Typ
            data.Vorschrift = spec.Verfahren;                                       // Prüfvorschrift
            Pruefart = spec.Pruefart;                                               // Prüfart
            Pruefsensor = spec.Sensor1;                                             // Sensor

            ResetOptionen();                                                        // Optionen / Flags Felder löschen
            HoheMessgenauigkeit = spec.GetOption(1);                                // Messgenauigkeit - EN1610: true = 0,1 mm | false = 1,0 mm

            Ruhezeit = Core.LongwordToSeconds(spec.Beruhigungszeit);                // Ruhezeit
            Pruefzeit = Core.LongwordToSeconds(spec.Pruefzeit);                     // Prüfzeit

            Pruefdruck = Core.LongwordToDouble(spec.Pruefdruck);                    // Prüfdruck
            // The record stores the pressure as a magnitude and option 4 as its sign. Example: a
            // stored 200 with option 4 set reads as -200; a value that is already negative is left
            // unchanged.
            if (spec.GetOption(4)) { if (Pruefdruck.CompareTo(0.0) >= 0) Pruefdruck = -1 * Pruefdruck; }         // Druck negativ (bei Luftprgf.)?

            // The record has one permitted-change field, so it fills both the pressure-difference
            // and the water-addition limit; the writer picks which of the two to store by type.
            ZulDruckdifferenz = Core.LongwordToDouble(spec.ZulAenderung);           // Zul. Druckdifferenz
            ZulWasserzugabe = Core.LongwordToDouble(spec.ZulAenderung);             // Zul. Wasserzugabe
            ZulHoehendifferenz = Core.LongwordToDouble(spec.Zusatzwert);            // Zus. 2 = Zul. Höhendifferenz

            Wasserstand = Core.LongwordToDouble(spec.Spezifisch1);                  // Zus.1 = Grundwasserstand

            HoeheUeberNull = Core.LongwordToDouble(spec.Spezifisch2, 0);            // Höhe über Null

            // All eight device sections are read whatever the record's count field holds; the
            // second argument passes whether Abschnittmodus is Multi.
            for (var i = 0; i < 8; i++)
            {
                var sec = new Section(data.Abschnittdaten[i]);
                sec.ConvertFrom(spec.GetAbschnitt(i), Abschnittmodus == Pipe.Mode.Multi);
                data.Abschnittdaten[i].CopyFrom(sec.Data);
            }

            // Spezial of section 0 holds the deviation in tenths of a percent. Example: 125 reads
            // as 12.5 %, and the writer turns 12.5 back into 125.
            MaxAbweichung = spec.GetAbschnitt(0).Spezial / 10.0;
            
            ConvertFrom_RLBK4_Texts(spec);

            FillPages();
        }

        public override bool ConvertTo_RLBK4(DL.Specialization.RLBK4 spec)
        {
            try
            {
                // spec.Reset runs first, and only the fields assigned below are filled from this
                // record.
                spec.Reset();
                spec.Variante = DL.Specialization.Variation.RLBK4;
                switch (data.Typ)
                {
                    case TestType.Luft: spec.Typ = DL.Specialization.TestTypeRLBK4.DORREVAN1; break;
                    case TestType.Wasser: spec.Typ = DL.Specialization.TestTypeRLBK4.Schacht; break;
                    case TestType.Abscheider: spec.Typ = DL.Specialization.TestTypeRLBK4.Schacht; break;
                    default: spec.Typ = DL.Specialization.TestTypeRLBK4.None; break;
                }
                // The byte casts run in the default unchecked context, so a Vorschrift of -1 is
                // stored as 255.
                spec.Verfahren = (byte)data.Vorschrift;
                spec.Pruefart = (byte)Pruefart;
                spec.Sensor1 = (byte)Pruefsensor;
                spec.Beruhigungszeit = Core.SecondsToLongword(Ruhezeit);
                spec.Pruefzeit = Core.SecondsToLongword(Pruefzeit);
                // The magnitude goes into Pruefdruck and the sign into option 4; the IsValid check
                // keeps an invalid pressure from setting the negative flag.
                spec.Pruefdruck = Core.DoubleToLongword(Math.Abs(Pruefdruck));
                spec.SetOption(4, Sys.Core.IsValid(Pruefdruck) && Pruefdruck.CompareTo(0.0) < 0);      // Optionen

                double mabweichung;
                // Water and separator records set option 2 and carry the precision flag, the
                // water-addition limit and the height limit. Every other type clears options 1 and
                // 2 and stores the pressure-difference limit instead.
                switch (data.Typ)
                {
                    case TestType.Wasser:
                    case TestType.Abscheider:
                        spec.SetOption(1, HoheMessgenauigkeit);
                        spec.SetOption(2, true);
                        spec.ZulAenderung = Core.DoubleToLongword(ZulWasserzugabe);         // Zul. Wasserzugabe
                        spec.Zusatzwert = Core.DoubleToLongword(ZulHoehendifferenz);        // Zus. 2 = Zul. Höhendifferenz
                        break;
                    default:
                        spec.SetOption(1, false);
                        spec.SetOption(2, false);
                        spec.ZulAenderung = Core.DoubleToLongword(ZulDruckdifferenz);       // Zul. Druckdifferenz
                        break;
                }
                spec.Spezifisch1 = Core.DoubleToLongword(Wasserstand);                      // Grundwasser
                spec.Spezifisch2 = Core.DoubleToLongword(HoeheUeberNull);                   // Zus.3 = Höhe über Null
                // The deviation is clamped to 0..100 % before it is stored in tenths. Example: 150
                // becomes 100 and is written as 1000, and -3 becomes 0; NaN also becomes 0 because
                // CompareTo orders it below zero.
                mabweichung = MaxAbweichung.CompareTo(0.0) < 0 ? 0 : MaxAbweichung.CompareTo(100.0) > 0 ? 100 : MaxAbweichung;

                // In multi-section mode all eight slots keep their positions instead of being
                // packed. Anzahl counts the used ones, their volumes are summed through Positify
                // with fallback 0, and the first used section supplies the factors in Spezifisch3
                // to Spezifisch5.
                if (Abschnittmodus == Pipe.Mode.Multi)
                {
                    spec.Anzahl = 0;
                    double gvolumen = 0;
                    for (var n = 0; n < 8; n++)
                    {
                        var ss = spec.GetAbschnitt(n);
                        var sec = new Section(data.Abschnittdaten[n]);
                        if (sec.Benutzt)
                        {
                            spec.Anzahl += 1;
                            gvolumen += Sys.Core.Positify(sec.Volumen, 0);
                            sec.ConvertTo(ss);
                            if (spec.Anzahl == 1)                                          // Faktoren
                            {
                                spec.Spezifisch3 = Core.DoubleToLongword(sec.BerechneFaktor(0));
                                spec.Spezifisch4 = Core.DoubleToLongword(sec.BerechneFaktor(1));
                                spec.Spezifisch5 = Core.DoubleToLongword(sec.BerechneFaktor(2));
                            }
                        }
                        // Slot 0 carries the deviation even when that section is unused.
                        if (n == 0) ss.Spezial = (ushort)Math.Round(mabweichung * 10);
                        spec.SetAbschnitt(n, ss);
                    }
                    spec.Gesamtvolumen = Core.DoubleToLongword(gvolumen);
                }
                else
                {
                    // Single-section mode always reports one section and writes only slot 0; the
                    // total volume is that section's volume.
                    spec.Anzahl = 1;
                    var ss = spec.GetAbschnitt(0);
                    var sec = new Section(data.Abschnittdaten[0]);
                    sec.ConvertTo(ss);

                    ss.Spezial = (ushort)(Math.Round(mabweichung * 10));
                    
                    spec.SetAbschnitt(0, ss);
                    spec.Gesamtvolumen = Core.DoubleToLongword(Sys.Core.Positify(sec.Volumen, 0));
                }

                // The overall result is whatever ConvertTo_RLBK4_Texts returns, after every other
                // field has already been written.
                return ConvertTo_RLBK4_Texts(TexteFuerRLBK4, spec);
            }
            catch { return false; }
        }

        protected override void AddPagesRLBK4()
        {
            ParamPage pg = Pages.CreatePage(1000, Localization.Text(IDS.Allgemein));

            AddToPage(pg, 1005);
            AddToPage(pg, 1002);
            AddToPage(pg, 1004);
            AddToPage(pg, 1003);
            AddToPage(pg, 1006);
            AddToPage(pg, 1007);
            AddToPage(pg, 1008);
            AddToPage(pg, 1009);
            AddToPage(pg, 1010);
            AddToPage(pg, 1011);
            AddToPage(pg, 1012);
            AddToPage(pg, 1013);
            AddToPage(pg, 1014);
            AddToPage(pg, 1015);
            AddToPage(pg, 1017);

            // Channel kind, pipe shape and direction (1016, 1019, 1018) are left out for
            // separators, in line with TexteFuerRLBK4.
            switch (data.Typ)
            {
                case TestType.Abscheider: break;
                default:
                    AddToPage(pg, 1016);
                    AddToPage(pg, 1019);
                    AddToPage(pg, 1018);
                    break;
            }
            

            pg = Pages.CreatePage(2000, Localization.Text(IDS.Pruefparameter));

            // Same test kind rule as in RLBK2b: the separator list only for standards 33 and 34,
            // otherwise the standard list.
            if (data.Typ == TestType.Abscheider)
            {
                if (data.Vorschrift == 33 || data.Vorschrift == 34) AddToPage(pg, 2002);
            }
            else AddToPage(pg, 2001);

            if (data.Typ == TestType.Abscheider)
            {
                AddToPage(pg, 2005);
                AddToPage(pg, 2006);
            }
            else AddToPage(pg, 2004);

            // Length and diameter appear only in single-section mode; the test sensor cell 2011
            // follows for every type.
            switch (Abschnittmodus)
            {
                case Pipe.Mode.Single:
                    AddToPage(pg, 2009);
                    AddToPage(pg, 2010);
                    break;
            }
            AddToPage(pg, 2011);
            if (data.Typ == TestType.Abscheider) AddToPage(pg, 2012);
            if (data.Vorschrift == 40) AddToPage(pg, 2013);

            AddToPage(pg, 2016);
            AddToPage(pg, 2017);

            // Air tests always list test pressure and permitted pressure difference. The other
            // types list test pressure only for standards 45 to 48, and the Visible branch of cell
            // 2018 can still hide it for a level sensor.
            switch (data.Typ)
            {
                case TestType.Luft:
                    AddToPage(pg, 2018);
                    AddToPage(pg, 2022);
                    break;
                default:
                    if (PrüfdruckImmerAnzeigen) AddToPage(pg, 2018);
                    AddToPage(pg, 2024);
                    AddToPage(pg, 2026);
                    break;
            }

            switch (Abschnittmodus)
            {
                case Pipe.Mode.Multi:
                    var sx = AddSectionsPage();
                    AddToPage(sx, 3010);
                    if (VorschriftMitPruefvolumen) AddToPage(sx, 3012);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Reads a NORDELIX record. Version 2 and higher is labelled NORDELIX3, older versions
        /// NORDELIX2.
        /// </summary>
        public override void ConvertFrom_NORDELIX3(DL.NORDELIX3.ProtocolData spec)
        {
            data.Variante = spec.Version >= 2 ? DORREVAN.Base.Variation.NORDELIX3 : DORREVAN.Base.Variation.NORDELIX2;

            // Typ and Vorschrift are set before the section loop so that Abschnittmodus and the
            // pages follow the loaded standard.
            data.Typ = DetermineTestType(spec.Verfahren);                           // Typ
            data.Vorschrift = spec.Verfahren;                                       // Prüfvorschrift
            Pruefart = spec.Pruefart;                                               // Prüfart

            // --- allgemeine Daten ---
            
            ConvertFrom_NORDELIX3_Common(spec);                                              // Allgemeine Texte
            
            // --- Detail-Daten ---
            ResetOptionen();                                                        // Optionen / Flags Felder löschen
            // Option 8 is high precision and 2048 is manual evaluation. ConvertTo_NORDELIX3 writes
            // the same bits.
            HoheMessgenauigkeit = spec.GetOption(8);                                // Messgenauigkeit
			ManuelleAuswertung = spec.GetOption(2048);

            Pruefsensor = spec.Sensor1;                                             // Sensor
            // Times are assigned directly here, without the Longword conversion the RLBK readers
            // use.
            Ruhezeit = spec.Hauptruhezeit;                                          // Ruhezeit
            Pruefzeit = spec.Hauptpruefzeit;                                        // Prüfzeit
            Bewertung = spec.Hauptbewertung;

            // Vorgaben
            Pruefdruck = spec.GetPruefdruck(0);                                     // Prüfdruck
            ZulDruckdifferenz = spec.GetZulaessigeAenderung(0);                     // Zul. Druckdifferenz
            ZulWasserzugabe = spec.GetZulaessigeAenderung(1);                       // Zul. Wasserzugabe
            ZulHoehendifferenz = spec.GetZulaessigeAenderung(2);                    // Zul. Höhendifferenz
            Wasserstand = spec.GetZusatzwert(0);                                    // Zus.1 = Grundwasserstand
            HoeheUeberNull = spec.GetZusatzwert(1);                                 // Zus.2 = Höhe über Null

            Wasseroberflaeche = spec.GetZusatzwert(2);                              // Zus.3 = Wasseroberlfläche
            BenetzteOberflaeche = spec.GetZusatzwert(3);                            // Zus.4 = Benetzte Innenfläche
            

            // Measured values and time marks are read only when IstAuswertung holds. Difference
            // slot 4 goes to the pressure change for air and to the water change for every other
            // type, and slot 5 to the height change.
            if (IstAuswertung)
            {
                // Messwerte
                if (data.Typ == TestType.Luft) GemDruckdifferenz = spec.GetDifferenzwert(4);   // gemessene Druckdifferenz
                else GemWasserzugabe = spec.GetDifferenzwert(4);                              // gemessene Wasserspiegelabsenkung
                GemHoehendifferenz = spec.GetDifferenzwert(5);                     // gemessene Hoehendifferenz

                // Zeitmarken
                Ruhephase = spec.GetPhasenbeginn(4);
                // Phase 4 start is the rest start, and phase 6 start and end bound the main test;
                // the writer fills the same phases and also ends phase 4 at Testbeginn.
                Testbeginn = spec.GetPhasenbeginn(6);
                Testende = spec.GetPhasenende(6);

                ConvertFrom_NORDELIX3_PhaseLines(spec);
            }

            // DORREVAN-U-LW Struct
            var rs = spec.Special;
            ZulZugabeRegelfall = rs.GetDouble(0);
            ZulZugabeSonderfall = rs.GetDouble(8);
            // The Special block holds three doubles at byte offsets 0, 8 and 16, in the same
            // layout the writer uses.
            MaxAbweichung = rs.GetDouble(2 * 8);
            spec.Special = rs;

            // Daten uebernehmen
            for (var n = 0; n < 8; n++)
            {
                // All eight section slots are read in place, without packing.
                var sec = new Section(data.Abschnittdaten[n]);
                sec.ConvertFrom(spec.GetAbschnitt(n));

                data.Abschnittdaten[n].CopyFrom(sec.Data);
            }

            FillPages();

        }

        /// <summary>
        /// Writes a NORDELIX record. The common part must succeed first. Otherwise, or on an
        /// exception, the result is false.
        /// </summary>
        public override bool ConvertTo_NORDELIX3(DL.NORDELIX3.ProtocolData spec)
        {
            try
            {
                // Reset runs before the common part, so when ConvertTo_NORDELIX3_Common fails
                // nothing below is written and the method returns false.
                spec.Reset();

                if (ConvertTo_NORDELIX3_Common(spec))
                {
                    spec.Verfahren = (byte)data.Vorschrift;
                    spec.Pruefart = (byte)Pruefart;

                    // Option bits written below: 0x4 negative test pressure, 0x2 water or
                    // separator, 0x8 high precision (only together with 0x2), 0x10 level sensor,
                    // 0x800 manual evaluation, 0x80 GPS usable. Example: a separator test at -50
                    // with a level sensor gets 0x4 | 0x2 | 0x10 = 0x16.
                    if (Sys.Core.IsValid(Pruefdruck)) { if (Pruefdruck.CompareTo(0.0) < 0) spec.Optionen |= 0x00000004; }

                    switch (data.Typ)
                    {
                        case TestType.Wasser:
                        case TestType.Abscheider:
                            spec.Optionen |= 0x00000002;
                            if (HoheMessgenauigkeit) spec.Optionen |= 0x00000008;
                            break;
                    }
                    if (IstPegelsonde) spec.Optionen |= 0x00000010;

                    if (ManuelleAuswertung) spec.Optionen |= 0x00000800;

                    if (data.GPS.Tauglich) spec.Optionen |= 0x00000080;

                    spec.Sensor1 = Pruefsensor;                                // Sensor
                    spec.Abschnittanzahl = AnzahlBenutzterAbschnitte;       // Anzahl

                    // Vorgaben-Daten
                    spec.Hauptruhezeit = Ruhezeit;                          // Ruhezeit
                    spec.Hauptpruefzeit = Pruefzeit;                        // Prüfzeit
                    spec.Hauptbewertung = (byte)Bewertung;

                    spec.SetPruefdruck(0, Pruefdruck);                      // Prüfdruck
                    spec.SetZulaessigeAenderung(0, ZulDruckdifferenz);              // Zul. Druckdifferenz (Luftverfahren)
                    spec.SetZulaessigeAenderung(1, ZulWasserzugabe);                // Zul. Wasserzugabe (Wasserverfahren)
                    spec.SetZulaessigeAenderung(2, ZulHoehendifferenz);             // Zul. Höhendifferenz
                    spec.SetZusatzwert(0, Wasserstand);                             // Zus.1 = Grundwasserstand
                    spec.SetZusatzwert(1, HoeheUeberNull);                          // Zus.2 = Höhe über Null
                    spec.SetZusatzwert(2, Wasseroberflaeche);                       // Zus.3 = Wasseroberlfläche
                    spec.SetZusatzwert(3, BenetzteOberflaeche);                     // Zus.4 = Benetzte Innenfläche

                    if (IstAuswertung)
                    {
                        // Auswertungs-Daten
                        spec.SetDifferenzwert(4, data.Typ == TestType.Luft ? GemDruckdifferenz : GemWasserzugabe);    // gemessene Druckdifferenz (Luftverfahren) | gemessene Wasserspiegelabsenkung (Wasserverfahren)
                        spec.SetDifferenzwert(5, GemHoehendifferenz);           // gemessene Hoehendifferenz

                        // Messwerte-Zeitmarken  
                        spec.SetPhasenbeginn(0, device.Messwertanfang);
                        spec.SetPhasenende(0, device.Messwertende);
                        // Zeitmarken   
                        spec.SetPhasenbeginn(4, Ruhephase);
                        // Phase 0 spans the measured data range the device reports, phase 4 runs
                        // from rest start to Testbeginn, and phase 6 from Testbeginn to Testende.
                        spec.SetPhasenende(4, Testbeginn);
                        spec.SetPhasenbeginn(6, Testbeginn);
                        spec.SetPhasenende(6, Testende);
                    }

                    // DORREVAN-U-LW Struct
                    var rs = spec.Special;
                    // Reading Special into rs, changing it and assigning it back stores the three
                    // doubles at offsets 0, 8 and 16, whatever kind of type Special returns.
                    rs.SetDouble(0, ZulZugabeRegelfall);
                    rs.SetDouble(8, ZulZugabeSonderfall);
                    rs.SetDouble(2 * 8, MaxAbweichung);
                    spec.Special = rs;


                    // Daten kopieren
                    if (Abschnittmodus == Pipe.Mode.Multi)
                    {
                        // Multi mode keeps all eight slots in place and recounts Abschnittanzahl
                        // from the used ones, with the first used section giving the three
                        // factors. Single mode writes only slot 0 and reports one section.
                        spec.Abschnittanzahl = 0;
                        for (int n = 0; n < 8; n++)
                        {
                            DL.NORDELIX3.ProtocolSectionData sp = spec.GetAbschnitt(n);
                            Section sa = new Section(data.Abschnittdaten[n]);
                            if (sa.Benutzt)
                            {
                                spec.Abschnittanzahl += 1;
                                sa.ConvertTo(sp);
                                if (spec.Abschnittanzahl == 1)                         // Faktoren 
                                {
                                    spec.Faktor1 = Core.DoubleToLongword(sa.BerechneFaktor(0));
                                    spec.Faktor2 = Core.DoubleToLongword(sa.BerechneFaktor(1));
                                    spec.Faktor3 = Core.DoubleToLongword(sa.BerechneFaktor(2));
                                }
                            }
                            spec.SetAbschnitt(n, sp);
                        }
                    }    
                    else
                    {
                        spec.Abschnittanzahl = 1;
                        DL.NORDELIX3.ProtocolSectionData ssec = spec.GetAbschnitt(0);
                        Section ssrc = new Section(data.Abschnittdaten[0]);
                        ssrc.ConvertTo(ssec);
                        spec.SetAbschnitt(0, ssec);
                    }
                    return true;
                }
            }
            catch { }
            // Both an exception and a failed common part end here with false.
            return false;
        }

        protected override void AddPagesAuswertung()
        {
            // The evaluation layout shows both ID cells 1001 and 1005, adds cell 2003, and lists
            // cells 2019 to 2021 together with 2023 for air or 2025 and 2027 for the other types;
            // the base answers those cells.
            var pg = Pages.CreatePage(1000, Localization.Text(IDS.Allgemein));

            AddToPage(pg, 1001);
            AddToPage(pg, 1005);

            AddToPage(pg, 1002);
            AddToPage(pg, 1004);
            AddToPage(pg, 1003);
            AddToPage(pg, 1006);
            AddToPage(pg, 1007);
            AddToPage(pg, 1008);
            AddToPage(pg, 1009);
            AddToPage(pg, 1010);
            AddToPage(pg, 1011);
            AddToPage(pg, 1012);
            AddToPage(pg, 1013);
            AddToPage(pg, 1014);
            AddToPage(pg, 1015);
            AddToPage(pg, 1017);

            switch (data.Typ)
            {
                case TestType.Abscheider: break;
                default:
                    AddToPage(pg, 1016);
                    AddToPage(pg, 1019);
                    AddToPage(pg, 1018);
                    break;
            }

            pg = Pages.CreatePage(2000, Localization.Text(IDS.Pruefparameter));
            if (data.Typ == TestType.Abscheider)
            {
                if (data.Vorschrift == 33 || data.Vorschrift == 34) AddToPage(pg, 2002);
            }
            else AddToPage(pg, 2001);

            AddToPage(pg, 2003);
            AddToPage(pg, 2016);
            AddToPage(pg, 2017);

            if (data.Typ == TestType.Abscheider)
            {
                AddToPage(pg, 2005);
                AddToPage(pg, 2006);
            }
            else AddToPage(pg, 2004);

            switch (Abschnittmodus)
            {
                case Pipe.Mode.Single:
                    AddToPage(pg, 2009);
                    AddToPage(pg, 2010);
                    break;
            }
            AddToPage(pg, 2011);
            if (data.Typ == TestType.Abscheider) AddToPage(pg, 2012);
            if (data.Vorschrift == 40) AddToPage(pg, 2013);

            AddToPage(pg, 2016);
            AddToPage(pg, 2017);
            AddToPage(pg, 2018);
            AddToPage(pg, 2019);
            AddToPage(pg, 2020);
            AddToPage(pg, 2021);

            switch (data.Typ)
            {
                case TestType.Luft:
                    AddToPage(pg, 2022);
                    AddToPage(pg, 2023);
                    break;
                default:
                    AddToPage(pg, 2024);
                    AddToPage(pg, 2025);
                    AddToPage(pg, 2026);
                    AddToPage(pg, 2027);
                    break;
            }

            switch (Abschnittmodus)
            {
                // In multi-section mode only the sections page is added, without the total-surface
                // and test-volume cells that the planning layouts place on it.
                case Pipe.Mode.Multi:
                    AddSectionsPage();
                    break;
                default: break;
            }

        }

        #endregion

        #region === Abschnitte / Zeitmarken ===

        public override Pipe.Mode Abschnittmodus
        {
            get
            {
                // Air tests use several sections only for standards 26 to 29, and only in the
                // Auswertung and RLBK4 variations; every other air case is single-section, and
                // water, separator and None types are always multi-section. The value is
                // recomputed on every call, so changing the standard, type or variation can switch
                // the mode of a record that is already loaded.
                switch (data.Typ)
                {
                    case TestType.Luft:
                        var v = data.Variante;
                        if (v == Base.Variation.Auswertung || v == Base.Variation.RLBK4)
                        {
                            var vs = data.Vorschrift;
                            if (vs == 26 || vs == 27 || vs == 28 || vs == 29) return Pipe.Mode.Multi;
                            return Pipe.Mode.Single;
                        }
                        return Pipe.Mode.Single;
                    default:
                        return Pipe.Mode.Multi;
                }
            }
        }

        protected override Pipe.Section ErstelleAbschnitt(Pipe.Data data)
        {
            // Erweitert follows the current mode, and the section cells are added in display
            // order, with 3111 before 3110.
            var a = new Section(data) { Protokoll = this, Erweitert = Abschnittmodus == Pipe.Mode.Multi };
            a.AddToPage(3103);
            a.AddToPage(3104);
            a.AddToPage(3105);
            a.AddToPage(3106);
            a.AddToPage(3107);
            a.AddToPage(3108);
            a.AddToPage(3109);
            a.AddToPage(3111);
            a.AddToPage(3110);
            a.AddToPage(3112);
            return a;
        }

        public override double Gesamtlaenge
        {
            get
            {
                // In multi-section mode only used horizontal sections count. Negative and NaN
                // lengths are skipped, and the sum stays NaN when nothing counts. Example:
                // horizontal sections of 10 and 5 plus a vertical one of 3 give 15.
                if (Abschnittmodus == Pipe.Mode.Multi)
                {
                    double sum = double.NaN;
                    for (int n = 0; n < Abschnitte.Count; n++)
                    {
                        var sec = (Section)Abschnitte[n];
                        if (sec.Benutzt && sec.Waagerecht)
                        {
                            if (Abschnitte[n].Laenge.CompareTo(0.0) >= 0)
                            {
                                if (double.IsNaN(sum)) sum = 0;
                                sum = sum + Abschnitte[n].Laenge;
                            }
                        }
                    }
                    return sum;
                }
                else return base.Gesamtlaenge;
            }
        }

        public override int AnzahlBenutzterAbschnitte
        {
            get
            {
                // Outside multi-section mode the count is fixed at 1, regardless of Benutzt.
                if (Abschnittmodus != Pipe.Mode.Multi) return 1;
                return base.AnzahlBenutzterAbschnitte;
            }
        }

        public override int AnzahlMaximalerAbschnitte
        {
            get
            {
                // Multi-section mode allows the eight slots that every converter loops over.
                if (Abschnittmodus != Pipe.Mode.Multi) return 1;
                return 8;
            }
        }

        public override string Zeitmarkentitel(int index)
        {
            string txt;
            // Index 2 combines the test time title with the end title; any other index outside 0
            // to 2 gets an empty title.
            switch (index)
            {
                case 0: txt = Localization.Text(IDS.Beruhigungszeit); break;
                case 1: txt = Localization.Text(IDS.Pruefzeit); break;
                case 2: 
                    txt 
                    = Localization.Text(IDS.Pruefzeit) + " (" + Localization.Text(IDS.Ende) + ")"; 
                    break;
                default: txt = ""; break;
            }
            return txt;
        }

        protected override void AktualisiereZeitmarkenverfuegbarkeit()
        {
            // Only the three marks this protocol fills are made available before
            // ValidiereZeitmarkennummern runs.
            ResetZeitmarkenverfuegbarkeit();
            data.Zeitmarken[0].Available = true;               //Ruhephase
            data.Zeitmarken[1].Available = true;               //Testbeginn
            data.Zeitmarken[2].Available = true;               //Testende
            ValidiereZeitmarkennummern();
        }

        protected override void SuchePhasen()
        {
            List<DL.TestPhase> list = null;
            // Device phases take priority over measurement markers; with neither, every mark stays
            // disabled.
            if (device.PhasenVorhanden) list = device.Phasen;
            else if (device.MesswerteVorhanden) list = ErstellePhasenlisteAusMessdatenmarken();               // Messdatenmarken -> Phasenliste
            // All marks are disabled first, so a mark is enabled only when a phase of its kind is
            // actually found.
            for (int n = 0; n < data.Zeitmarken.Count; n++) data.Zeitmarken[n].Enabled = false;
            if (list != null)
            {
                // Negative rest or test times count as zero when marks are estimated.
                var wrt = new DL.S104 { AsSeconds = Math.Max(0, Ruhezeit) };
                var hpt = new DL.S104 { AsSeconds = Math.Max(0, Pruefzeit) };
                for (int i = 0; i < list.Count; i++)
                {
                    var phase = list[i];
                    // Phases are applied in list order, and later ones overwrite earlier
                    // estimates. Example: a rest phase at time t with Ruhezeit 300 s and Pruefzeit
                    // 600 s sets t, t+300 s and t+900 s; a later main-test phase at t+320 s moves
                    // marks 1 and 2 to t+320 s and t+920 s, and a pressure-release phase then sets
                    // mark 2 to its own time.
                    switch (phase.Kind)
                    {
                        case DL.TestPhaseKind.Ruhe:
                            data.Zeitmarken[0].Enabled = true;
                            data.Zeitmarken[0].Time = phase.Time;
                            // Marks 1 and 2 get estimated times here but stay disabled until
                            // phases of their own kind appear.
                            data.Zeitmarken[1].Time = phase.Time + wrt;
                            data.Zeitmarken[2].Time = phase.Time + wrt + hpt;
                            break;
                        case DL.TestPhaseKind.Hauptpruefung:
                            data.Zeitmarken[1].Enabled = true;
                            data.Zeitmarken[1].Time = phase.Time;
                            // The end is estimated from the main-test start plus Pruefzeit.
                            data.Zeitmarken[2].Time = phase.Time + hpt;
                            break;
                        case DL.TestPhaseKind.Druckablass:
                            data.Zeitmarken[2].Enabled = true;
                            data.Zeitmarken[2].Time = phase.Time;
                            break;
                    }
                }
            }
        }

        private List<DL.TestPhase> ErstellePhasenlisteAusMessdatenmarken()
        {
            // The first three markers become rest, main test and pressure release in that order,
            // numbered from 1; any further markers are ignored.
            var list = device.HoleMessdatenmarken();
            var phasen = new List<DL.TestPhase>();
            for (int i = 0; i < list.Count; i++)
            {
                switch (i)
                {
                    case 0: phasen.Add(new DL.TestPhase(null) { Number = i + 1, Kind = DL.TestPhaseKind.Ruhe, Time = list[i] }); break;
                    case 1: phasen.Add(new DL.TestPhase(null) { Number = i + 1, Kind = DL.TestPhaseKind.Hauptpruefung, Time = list[i] }); break;
                    case 2: phasen.Add(new DL.TestPhase(null) { Number = i + 1, Kind = DL.TestPhaseKind.Druckablass, Time = list[i] }); break;
                }
            }
            return phasen;
        }


        #endregion

        #region === Pruefungsvorgaben ===

        /// <summary>
        /// Names for the three time-mark slots that SuchePhasen and the Zeitmarken properties use.
        /// </summary>
        public static class Phasenindex
        {
            public const int Beruhigung = 0;
            public const int Hauptpruefung = 1;
            public const int Druckablass = 2;
        }

        /// <summary>
        /// Water and separator tests count as shaft tests; the Consequence branch of cell 2017
        /// checks it.
        /// </summary>
        private bool IstSchachtpruefung { get { return data.Typ == TestType.Wasser || data.Typ == TestType.Abscheider; } }

        /// <summary>
        /// Standards 45 to 48 show the test pressure even when the type would hide it, and force
        /// mbar as its unit when a level sensor is used.
        /// </summary>
        private bool PrüfdruckImmerAnzeigen
        {
            get
            {
                var v = data.Vorschrift;
                return v == 45 || v == 46 || v == 47 || v == 48;
            }
        }

        /// <summary>
        /// Standards 26 to 29 get the test-volume cell 3012; Abschnittmodus uses the same range to
        /// allow several air sections.
        /// </summary>
        private bool VorschriftMitPruefvolumen
        {
            get
            {
                var v = data.Vorschrift;
                return v == 26 || v == 27 || v == 28 || v == 29;
            }
        }

        private double Pruefwerttoleranz
        {
            get
            {
                // The range 35 to 39 is checked first and always gives 15 %. The B_2503_Behaelter
                // check that follows reads the stored deviation through Sys.Core.RangeFloat with
                // bounds 1 and 10, and every other standard gives 10 %. The setter stores into
                // MaxAbweichung without these rules, so a read can differ from the value just set.
                TestnormID vs = (TestnormID)data.Vorschrift;                                    // Max. Abweichung
                if (data.Vorschrift >= 35 && data.Vorschrift <= 39) return 15.0;
                if (vs == TestnormID.B_2503_Behaelter) return Sys.Core.RangeFloat(MaxAbweichung, 1, 10);          // anpassbar
                return 10.0;
            }
            set { MaxAbweichung = value; }
        }
        
        /// <summary>
        /// A sensor number the device does not know maps to unknown and therefore does not count as
        /// a level sensor.
        /// </summary>
        private bool IstPegelsonde { get { return device.Sensoren.SensorTypeOfNumber(Pruefsensor, DL.SensorType.unknown) == DL.SensorType.Level; } }
        
        /// <summary>
        /// Same rule as the unit of cell 2018; AktualisierePruefungsvorgaben converts the pressures
        /// it derives in mbar into this unit.
        /// </summary>
        private string Pruefdruckanzeigeeinheit
        {
            get
            {
                if (PrüfdruckImmerAnzeigen && IstPegelsonde) return "mbar";
                return device.Sensoren.UnitOfNumber(Pruefsensor, "mbar");
            }
        }

        public double BerechneGesamtinnenflaeche()
        {
            // Refreshes the surface of each used section with BerechneOberflaeche, skipping
            // sections flagged OhneOberflaeche, and sums those that pass the positive check. The
            // result stays NaN when no section qualifies, and AktualisierePruefungsvorgaben passes
            // it through Positify before use.
            double sum = double.NaN;
            for (var n = 0; n < Abschnitte.Count; n++)
            {
                var sec = (Section)Abschnitte[n];
                if (sec.Benutzt && !sec.OhneOberflaeche)
                {
                    sec.BerechneOberflaeche();
                    if (Sys.Core.IsPositiveFloat(sec.Oberflaeche, true))
                    {
                        if (!Sys.Core.IsPositiveFloat(sum, true)) sum = 0;
                        sum = sum + sec.Oberflaeche;
                    }
                }
            }
            return sum;
        }

        /// <summary>
        /// Returns the test time in seconds from t = ln(p0 / (p0 - dp)) / (kpf / d) in minutes.
        /// Example: kpf 16, p0 100, dp 15 and d 300 give 16/300 = 0.0533 and ln(100/85) = 0.1625,
        /// so t = 3.05 and the result is 3 min = 180 s; kpf 12, p0 200, dp 15 and d 1000 give t =
        /// 6.50, rounded to 6 min = 360 s.
        /// </summary>
        private int EN1610Pruefzeit(double kpf, double p0, double dp, double d)                 // en1610 pruefzeit
        {
            // Invalid pressures become 0. A diameter that fails the positive check leaves hm at 0,
            // and a zero hm or p0 equal to dp gives 0 s.
            p0 = Sys.Core.Validate(p0, 0);
            dp = Sys.Core.Validate(dp, 0);

            double hm = 0;
            if (Sys.Core.IsPositiveFloat(d, false))
            {
                try { hm = kpf / d; }
                catch { hm = 0; }
            }
            // Caps kpf / d at 0.058, so small diameters share one time; with kpf 16 every d up to
            // about 276 gives the same result.
            hm = Math.Min(hm, 0.058);

            double t = 0;
            if (p0 != dp && hm != 0)
            {
                try { t = Math.Log(p0 / (p0 - dp)) / hm; }
                catch { t = 0; }
            }

            // Up to 5 minutes the time is rounded to half minutes, longer times to whole minutes.
            // Math.Round rounds halves to even by default, so t = 1.25 (2t = 2.5) gives 1 minute,
            // not 1.5.
            if (t <= 5) return (int)Math.Round(Math.Round(t * 2) / 2 * 60);
            return (int)Math.Round(t) * 60;
        }

        /// <summary>
        /// Nominal width brackets as lower and upper bound, ascending, with neighbouring pairs
        /// sharing a bound. The 26 distinct bounds match the rows of the two B2503 time tables in
        /// AktualisierePruefungsvorgaben.
        /// </summary>
        static readonly Tuple<int, int>[] B2503_Nennweiten =
        {
            new Tuple<int,int>(100,150),new Tuple<int,int>(150,200),new Tuple<int,int>(200,250),
            new Tuple<int,int>(250, 300),new Tuple<int,int>(300,350),
            new Tuple<int,int>(350,400), new Tuple<int,int>(400,450), new Tuple<int,int>(450,500),new Tuple<int,int>(500,600), new Tuple<int,int>(600,700), new Tuple<int,int>(700,800),
            new Tuple<int,int>(800,900), new Tuple<int,int>(900,1000), new Tuple<int,int>(1000,1100), new Tuple<int,int>(1100,1200), new Tuple<int,int>(1200,1300),
            new Tuple<int,int>(1300,1400), new Tuple<int,int>(1400,1500), new Tuple<int,int>(1500,1600), new Tuple<int,int>(1600,1700), new Tuple<int,int>(1700,1800),
            new Tuple<int,int>(1800,1900), new Tuple<int,int>(1900,2000),
            new Tuple<int,int>(2000,2200), new Tuple<int,int>(2200,2500)
        };

        private int B2503Nennweite(double durchmesser)
        {
            // Rounds to whole mm, clamps to 100..2500, then picks the nearer bound of the bracket
            // that contains the value, with ties going to the upper bound. Example: 430 lies in
            // 400..450 and 450 - 430 = 20 ≤ 30, so it becomes 450; 120 gives 100 and 125 gives
            // 150.
            var d = (int)Math.Round(durchmesser);
            if (d <= 100) d = 100;
            else if (d >= 2500) d = 2500;
            else
            {
                for (int i = 0; i < B2503_Nennweiten.Length; i++)
                {
                    if (d < B2503_Nennweiten[i].Item1) continue;
                    if (d > B2503_Nennweiten[i].Item2) continue;
                    if (d <= B2503_Nennweiten[i].Item1) { d = B2503_Nennweiten[i].Item1; break; }
                    if (d >= B2503_Nennweiten[i].Item2) { d = B2503_Nennweiten[i].Item2; break; }
                    if (B2503_Nennweiten[i].Item2 - d <= d - B2503_Nennweiten[i].Item1) d = B2503_Nennweiten[i].Item2;
                    else d = B2503_Nennweiten[i].Item1;
                }
            }
            return d;
        }

        public override void AktualisierePruefungsvorgaben(bool VorschriftGewechselt = true)    // Pruefungsvorgaben nach Pruefvorschrift
        {
            // Section volumes are recomputed first, and separator tests are handed to their own
            // routine. Every other type derives rest time ruh and test time pr in seconds, test
            // pressure pdr and permitted pressure difference drd in mbar, and permitted water
            // addition wzz, from the standard number and the geometry.
            BerechneAbschnittvolumen();                                                         // erster Schritt 

            if (data.Typ == TestType.Abscheider)
            {
                AktualisiereAbscheidervorgaben(VorschriftGewechselt);
                return;
            }

            int vs = Pruefvorschrift;
            int pa = Pruefart;
            // The unit that the derived pressure and limit are converted into after the switch.
            string einheit = Pruefdruckanzeigeeinheit;
            
            // Table inputs: single diameter spd, total length sol, total inner surface soi and
            // groundwater level wsd, each passed through Positify with fallback 0.
            double spd = Sys.Core.Positify(Einzeldurchmesser, 0);
            double sol = Sys.Core.Positify(Gesamtlaenge, 0);
            double soi = Sys.Core.Positify(BerechneGesamtinnenflaeche(), 0);
            double wsd = Sys.Core.Positify(Wasserstand, 0);

            // Ruhezeit
            int ruh = 0;
            // Pruefzeit
            int pr = 0;
            // Pruefdruck
            double pdr = Sys.Core.Validate(Pruefdruck, 0);
            // Zulässige Druckdifferenz
            double drd = ZulDruckdifferenz;
            // Zulässige Wasserzugabe
            double wzz = 0;

            // pdr and drd start from the current values, so a standard that no case lists keeps
            // them, while pr, ruh and wzz stay 0.
            try
            {
                switch (vs)
                {
                    // EN1610
                    case 0: pdr = 10; drd = 2.5; pr = EN1610Pruefzeit(16, pdr, drd, spd); ruh = 300; break;              // m592 = (EN)Luft DN100
                    // Cases 0 to 7 fix pressure and limit per class and take the time from
                    // EN1610Pruefzeit, with kpf 16 for cases 0 to 3 and 12 for cases 4 to 7,
                    // always after 300 s of rest. Example: case 2 with a 300 mm diameter gives 180
                    // s.
                    case 1: pdr = 50; drd = 10.0; pr = EN1610Pruefzeit(16, pdr, drd, spd); ruh = 300; break;            // m590 = (EN)Luft DN 150
                    case 2: pdr = 100; drd = 15.0; pr = EN1610Pruefzeit(16, pdr, drd, spd); ruh = 300; break;            // m591 = (EN)Luft DN 225
                    case 3: pdr = 200; drd = 15.0; pr = EN1610Pruefzeit(16, pdr, drd, spd); ruh = 300; break;            // m593 = (EN)Luft DN1100
                    case 4: pdr = 10; drd = 2.5; pr = EN1610Pruefzeit(12, pdr, drd, spd); ruh = 300; break;              // m592 = (EN)Luft DN100
                    case 5: pdr = 50; drd = 10.0; pr = EN1610Pruefzeit(12, pdr, drd, spd); ruh = 300; break;            // m590 = (EN)Luft DN 150
                    case 6: pdr = 100; drd = 15.0; pr = EN1610Pruefzeit(12, pdr, drd, spd); ruh = 300; break;            // m591 = (EN)Luft DN 225
                    case 7: pdr = 200; drd = 15.0; pr = EN1610Pruefzeit(12, pdr, drd, spd); ruh = 300; break;            // m593 = (EN)Luft DN1100
                    // Water cases scale the permitted addition with the inner surface, rounded to
                    // two decimals, and use the same number as the pressure-difference limit.
                    // Example: case 8 with 12.345 m² gives 0.15 × 12.345 = 1.85175, rounded to
                    // 1.85.
                    case 8: pr = 1800; ruh = 3600; pdr = 500; drd = Math.Round(0.15 * soi * 100) / 100; wzz = Math.Round(0.15 * soi * 100) / 100; break;          // m631 = (EN)WasserDN100 - DN300
                    case 9: pr = 1800; ruh = 3600; pdr = 500; drd = Math.Round(0.2 * soi * 100) / 100; wzz = Math.Round(0.2 * soi * 100) / 100; break;             // m632 = (EN)WasserDN700 - DN900
                    case 10: pr = 1800; ruh = 3600; pdr = 500; drd = Math.Round(0.4 * soi * 100) / 100; wzz = Math.Round(0.4 * soi * 100) / 100; break;            // m633 = (EN)WasserDN1000 - DN3000
                    case 15: pr = 1800; ruh = 3600; pdr = 500; drd = Math.Round(0.1 * soi * 100) / 100; wzz = Math.Round(0.1 * soi * 100) / 100; break;            // m641 = (EN)Sonderverfahren - DN100 - DN800
                    case 16: pr = 1800; ruh = 3600; pdr = 500; drd = Math.Round(0.2 * soi * 100) / 100; wzz = Math.Round(0.2 * soi * 100) / 100; break;            // m642 = (EN)Sonderverfahren - DN 800 - DN 1500
                    case 17: pr = 3600; ruh = 3600; pdr = 500; drd = Math.Round(0.05 * soi * 100) / 100; wzz = Math.Round(0.05 * soi * 100) / 100; break;            // m643 = (EN)Sonderverfahren - DN 1500 - DN 3000
                    case 18:                                                                            // Hinterfüllung
                        // Test minutes come from diameter bands up to 910 and 17.5 minutes above;
                        // rest is one minute per 100 of diameter. Example: spd 300 falls in the
                        // band up to 310, giving 5.5 min = 330 s of test and round(300 / 100 × 60)
                        // = 180 s of rest.
                        double d; if (spd <= 260) d = 5; else if (spd <= 310) d = 5.5; else if (spd <= 410) d = 7; else if (spd <= 510) d = 9; else if (spd <= 610) d = 10;
                        else if (spd <= 710) d = 11; else if (spd <= 810) d = 12.5; else if (spd <= 910) d = 15; else d = 17.5;
                        pr = (int)(Math.Round(d * 60)); ruh = (int)(Math.Round(spd / 100 * 60));
                        pdr = 200; drd = 15;
                        break;
                    // Cases 19 to 21 use 45 minutes, scaled with the total length once it exceeds
                    // 100, and 1800 s of rest. Example: sol 150 gives 45 × 1.5 = 67.5 min = 4050
                    // s.
                    case 19: d = sol > 100 ? 45 * (sol / 100) : 45; pr = (int)Math.Round(d * 60); ruh = 1800;                          // Lichtinnenfläche
                        pdr = 500; drd = Math.Round(0.15 * soi * 100) / 100; wzz = Math.Round(0.15 * soi * 100) / 100; break;           // DN 800
                    case 20: d = sol > 100 ? 45 * (sol / 100) : 45; pr = (int)Math.Round(d * 60); ruh = 1800;                          // Lichtinnenfläche
                        pdr = 500; drd = Math.Round(0.2 * soi * 100) / 100; wzz = Math.Round(0.2 * soi * 100) / 100; break;             // DN 1000 - DN 1500
                    case 21: d = sol > 100 ? 45 * (sol / 100) : 45; pr = (int)Math.Round(d * 60); ruh = 1800;                          // Lichtinnenfläche
                        pdr = 500; drd = Math.Round(0.4 * soi * 100) / 100; wzz = Math.Round(0.4 * soi * 100) / 100; break;              // DN 1600 - DN 3000
                    case 22:
                        // Listed diameters take fixed minutes; others use 34.5 minutes per 1000,
                        // rounded to half minutes up to 5 and to whole minutes above, and a total
                        // length over 100 scales the time linearly. Example: spd 120 gives 4.14,
                        // rounded to 4 min = 240 s, and with sol 200 that doubles to 480 s; spd
                        // 150 gives 5.175, rounded to 5 min.
                        switch ((int)Math.Round(spd))
                        {
                            case 100: d = 3.5; break;
                            case 200: d = 7; break;
                            case 300: d = 10; break;
                            case 400: d = 14; break;
                            case 600: d = 21; break;
                            case 800: d = 28; break;
                            case 1000: d = 35; break;
                            default:
                                d = 34.50 * spd / 1000; if (d <= 5.0) d = Math.Round(2 * d) / 2; else d = Math.Round(d);
                                break;
                        }
                        if (sol > 100) d = d * (sol / 100);
                        pr = (int)Math.Round(d * 60);
                        ruh = 300;
                        pdr = 100; drd = 15; break;
                    case 23:
                        // Same scheme as case 22 with 24 minutes per 1000 of diameter, its own
                        // table and a pressure of 200.
                        switch ((int)Math.Round(spd))
                        {
                            case 100: d = 2.5; break;
                            case 200: d = 5; break;
                            case 300: d = 7; break;
                            case 400: d = 10; break;
                            case 600: d = 14; break;
                            case 800: d = 19; break;
                            case 1000: d = 24; break;
                            default:
                                d = 24 * spd / 1000;
                                if (d <= 5) d = Math.Round(2 * d) / 2; else d = Math.Round(d);
                                break;
                        }
                        if (sol > 100) d = d * (sol / 100);
                        pr = (int)Math.Round(d * 60);
                        ruh = 300;
                        pdr = 200; drd = 15; break;
                    case 24:
                        // Case 24 repeats the time table of case 22 with a negative pressure of
                        // -100 and a limit of 11; case 25 repeats case 23 with -200.
                        switch ((int)Math.Round(spd))
                        {
                            case 100: d = 3.5; break;
                            case 200: d = 7; break;
                            case 300: d = 10; break;
                            case 400: d = 14; break;
                            case 600: d = 21; break;
                            case 800: d = 28; break;
                            case 1000: d = 35; break;
                            default:
                                d = 34.50 * spd / 1000; if (d <= 5.0) d = Math.Round(2 * d) / 2; else d = Math.Round(d);
                                break;
                        }
                        if (sol > 100) d = d * (sol / 100);
                        pr = (int)Math.Round(d * 60);
                        ruh = 300;
                        pdr = -100; drd = 11; break;
                    case 25:
                        switch ((int)Math.Round(spd))
                        {
                            case 100: d = 2.5; break;
                            case 200: d = 5; break;
                            case 300: d = 7; break;
                            case 400: d = 10; break;
                            case 600: d = 14; break;
                            case 800: d = 19; break;
                            case 1000: d = 24; break;
                            default:
                                d = 24 * spd / 1000;
                                if (d <= 5) d = Math.Round(2 * d) / 2; else d = Math.Round(d);
                                break;
                        }
                        if (sol > 100) d = d * (sol / 100);
                        pr = (int)Math.Round(d * 60);
                        ruh = 300;
                        pdr = -200; drd = 11; break;
                    case 26:
                        pdr = 100; drd = 15; ruh = 300;
                        // Above a diameter of 1000 the time is 0.01354 × spd × 1440 minutes,
                        // otherwise EN1610Pruefzeit with kpf 12. Example: spd 1200 gives 16.248 ×
                        // 1440 = 23397.12 min, stored as 1403827 s; case 27 uses 0.0065 instead.
                        if (spd > 1000)
                        {
                            d = (0.01354 * spd) * 1440; pr = (int)Math.Round(d * 60);
                        }
                        else pr = EN1610Pruefzeit(12, pdr, drd, spd);
                        break;
                    case 27:
                        pdr = 200; drd = 15; ruh = 300;
                        if (spd > 1000)
                        {
                            d = (0.0065 * spd) * 1440; pr = (int)Math.Round(d * 60);
                        }
                        else pr = EN1610Pruefzeit(12, pdr, drd, spd);
                        break;
                    case 28:
                        // Unlisted diameters use 0.015 minutes per mm rounded to half minutes,
                        // with no length scaling, and a non-negative current rest time is kept.
                        // Example: spd 120 gives 1.8, rounded to 2 min = 120 s; spd 350 gives
                        // 5.25, and 2 × 5.25 = 10.5 rounds to even 10, so 5 min.
                        switch ((int)Math.Round(spd))
                        {
                            case 100: d = 1.5; break;
                            case 150: d = 2.5; break;
                            case 200: d = 3; break;
                            case 250: d = 4; break;
                            case 300: d = 4.5; break;
                            case 400: d = 6; break;
                            case 500: d = 7.5; break;
                            case 600: d = 9; break;
                            case 700: d = 10.5; break;
                            case 800: d = 12; break;
                            case 900: d = 13.5; break;
                            case 1000: d = 15; break;
                            default: d = 0.015 * spd; d = Math.Round(2 * d) / 2; break;
                        }
                        pr = (int)Math.Round(d * 60);
                        ruh = Ruhezeit >= 0 ? Ruhezeit : 300;
                        pdr = -100; drd = 11; break;
                    case 29:
                        // Same as case 28 with 0.01 minutes per mm, its own table and a pressure
                        // of -200.
                        switch ((int)Math.Round(spd))
                        {
                            case 100: d = 1; break;
                            case 150: d = 1.5; break;
                            case 200: d = 2; break;
                            case 250: d = 2.5; break;
                            case 300: d = 3; break;
                            case 400: d = 4; break;
                            case 500: d = 5; break;
                            case 600: d = 6; break;
                            case 700: d = 7; break;
                            case 800: d = 8; break;
                            case 900: d = 9; break;
                            case 1000: d = 10; break;
                            default: d = 0.01 * spd; d = Math.Round(2 * d) / 2; break;
                        }
                        pr = (int)Math.Round(d * 60);
                        ruh = Ruhezeit >= 0 ? Ruhezeit : 300;
                        pdr = -200; drd = 11; break;
                    // Cases 30 to 32 keep a non-negative current rest time and otherwise use 300
                    // s.
                    case 30: pr = 1800; ruh = Ruhezeit >= 0 ? Ruhezeit : 300;
                        pdr = 500; drd = Math.Round(0.1 * soi * 100) / 100; wzz = Math.Round(0.1 * soi * 100) / 100; break;           // DN 1000
                    case 31: pr = 1800; ruh = Ruhezeit >= 0 ? Ruhezeit : 300;
                        pdr = 500; drd = Math.Round(0.2 * soi * 100) / 100; wzz = Math.Round(0.2 * soi * 100) / 100; break;            // DN 1500
                    case 32: pr = 1800; ruh = Ruhezeit >= 0 ? Ruhezeit : 300;
                        pdr = 500; drd = Math.Round(0.3 * soi * 100) / 100; wzz = Math.Round(0.3 * soi * 100) / 100; break;            // DN 2000 aufwärts
                    // Cases 49 to 51 repeat the surface factors 0.15, 0.2 and 0.4 and the times of
                    // cases 8 to 10.
                    case 49: pr = 1800; ruh = 3600;
                        pdr = 500; drd = Math.Round(0.15 * soi * 100) / 100; wzz = Math.Round(0.15 * soi * 100) / 100; break;           // Wasserhaltungsbehälter DN100 - DN300
                    case 50: pr = 1800; ruh = 3600;
                        pdr = 500; drd = Math.Round(0.2 * soi * 100) / 100; wzz = Math.Round(0.2 * soi * 100) / 100; break;            // Wasserhaltungsbehälter DN700 - DN900
                    case 51: pr = 1800; ruh = 3600;
                        pdr = 500; drd = Math.Round(0.4 * soi * 100) / 100; wzz = Math.Round(0.4 * soi * 100) / 100; break;            // Wasserhaltungsbehälter DN1000 - DN3000
                    case 52:
                        // Cases 52 and 53 repeat cases 26 and 27, and cases 54 and 55 repeat cases
                        // 24 and 25.
                        pdr = 100; drd = 15; ruh = 300;
                        if (spd > 1000)
                        {
                            d = (0.01354 * spd) * 1440; pr = (int)Math.Round(d * 60);
                        }
                        else pr = EN1610Pruefzeit(12, pdr, drd, spd);
                        break;
                    case 53:
                        pdr = 200; drd = 15; ruh = 300;
                        if (spd > 1000)
                        {
                            d = (0.0065 * spd) * 1440; pr = (int)Math.Round(d * 60);
                        }
                        else pr = EN1610Pruefzeit(12, pdr, drd, spd);
                        break;
                    case 54:
                        switch ((int)Math.Round(spd))
                        {
                            case 100: d = 3.5; break;
                            case 200: d = 7; break;
                            case 300: d = 10; break;
                            case 400: d = 14; break;
                            case 600: d = 21; break;
                            case 800: d = 28; break;
                            case 1000: d = 35; break;
                            default:
                                d = 34.50 * spd / 1000; if (d <= 5.0) d = Math.Round(2 * d) / 2; else d = Math.Round(d);
                                break;
                        }
                        if (sol > 100) d = d * (sol / 100);
                        pr = (int)Math.Round(d * 60);
                        ruh = 300;
                        pdr = -100; drd = 11; break;
                    case 55:
                        switch ((int)Math.Round(spd))
                        {
                            case 100: d = 2.5; break;
                            case 200: d = 5; break;
                            case 300: d = 7; break;
                            case 400: d = 10; break;
                            case 600: d = 14; break;
                            case 800: d = 19; break;
                            case 1000: d = 24; break;
                            default:
                                d = 24 * spd / 1000;
                                if (d <= 5) d = Math.Round(2 * d) / 2; else d = Math.Round(d);
                                break;
                        }
                        if (sol > 100) d = d * (sol / 100);
                        pr = (int)Math.Round(d * 60);
                        ruh = 300;
                        pdr = -200; drd = 11; break;
                    // DWA / B. ATV
                    // DWA-A 157

                    case 11: pr = (int)Math.Round(spd / 100 * 60); ruh = (int)Math.Round(spd / 100 * 60);
                        // The pressure rises by 100 per unit of groundwater level and is capped at
                        // ±200 with its sign kept; test and rest time are both one minute per 100
                        // of diameter. Example: wsd 0.5 gives 150 and wsd 1.5 gives 250, capped to
                        // 200; spd 300 gives 180 s for each time.
                        pdr = 100 + 100 * wsd;                                                            // Wasserstand bei der Vorprüfung maximal bis DN-Scheitel, anschließend mit 100 mbar absenken. 
                        if (Math.Abs(pdr) > 200) pdr = Math.Round(pdr / Math.Abs(pdr)) * 200;
                        drd = 15; break;                                                            // DWA-A 157 / B. ATV Kanalnetz außerhalb von Bebauung
                    case 12: pr = (int)Math.Round(spd / 100 * 60); ruh = (int)Math.Round(spd / 100 * 60);
                        // Negative mirror of case 11: wsd 1.5 gives -250, which the cap turns into
                        // -200.
                        pdr = -100 - 100 * wsd;                                                           // Wasserstand bei der Vorprüfung maximal bis DN-Scheitel, anschließend mit 100 mbar absenken. 
                        if (Math.Abs(pdr) > 200) pdr = Math.Round(pdr / Math.Abs(pdr)) * 200;
                        drd = 12; break;                                                            // DWA-A 157 / B. ATV

                    // DWA-A 139
                    case 13: pr = 900; ruh = 1800;
                        // Starts at 50 plus 100 per unit of groundwater level with the same ±200
                        // cap, so wsd 2 gives 250, capped to 200.
                        pdr = 50 + 100 * wsd;                                                             // Wasserstand bei der Vorprüfung maximal bis DN-Scheitel, anschließend mit 100 mbar absenken (DWA-A139)
                        if (Math.Abs(pdr) > 200) pdr = Math.Round(pdr / Math.Abs(pdr)) * 200;
                        drd = Math.Round(0.2 * soi * 100) / 100; wzz = Math.Round(0.2 * soi * 100) / 100; break;

                    // Cases 41 to 44 also set test kind 0, which is applied when the standard
                    // changes. Rest is one minute per 1000 of diameter, so spd 400 gives 24 s of
                    // rest and 240 s of test here.
                    case 41: pr = (int)Math.Round(spd / 100 * 60); ruh = (int)Math.Round(spd / 1000 * 60);              // DORREVAN-Past
                        pdr = 100; drd = 15; pa = 0; break;

                    // From a diameter of 250 the test time is spd / 50, so 400 gives 8; below 250
                    // it is 5.
                    case 42: if (spd < 250) pr = 5; else pr = (int)Math.Round(spd / 50); ruh = (int)Math.Round(spd / 1000 * 60);     // DORREVAN-Past
                        pdr = 100; drd = 15; pa = 0; break;

                    case 43: pr = (int)Math.Round(spd / 100 * 60); ruh = (int)Math.Round(spd / 1000 * 60);              // DORREVAN-Past
                        pdr = -100; drd = 12; pa = 0; break;

                    case 44: if (spd < 250) pr = 5; else pr = (int)Math.Round(spd / 50); ruh = (int)Math.Round(spd / 1000 * 60);     // DORREVAN-Past
                        pdr = -100; drd = 12; pa = 0; break;

                    case 45: pr = 900; ruh = 1800;
                        // Cases 45 to 48 round the water addition to three decimals and use it as
                        // the pressure-difference limit too; cases 45 and 46 set test kind 0,
                        // cases 47 and 48 kind 2.
                        pdr = 50; wzz = Math.Round(0.2 * soi, 3); drd = wzz; pa = 0; break;

                    case 46: pr = 150; ruh = 1800;
                        pdr = 50; wzz = Math.Round(1.0 * soi, 3); drd = wzz; pa = 0; break;

                    case 47: pr = 900; ruh = 1800;
                        pdr = 50; wzz = Math.Round(0.4 * soi, 3); drd = wzz; pa = 2; break;

                    case 48: pr = 900; ruh = 1800;
                        pdr = 50; wzz = Math.Round(12.0 * soi, 3); drd = wzz; pa = 2; break;

                    // DIN 4060:2016
                    case 35:                                                                            // B2503 Behälter
                        // The diameter is snapped with B2503Nennweite before the lookup, so every
                        // table row can be hit. Rest is one minute per 100 of diameter rounded up
                        // to half minutes, or 60 s without a diameter. Example: spd 430 snaps to
                        // 450, giving 15 min = 900 s of test, and 4.3 rounds up to 4.5 min = 270 s
                        // of rest; diameters above 1000 switch to 100 and 10 instead of 200 and
                        // 15.
                        switch (B2503Nennweite(spd))
                        {
                            case 100: d = 5; break;
                            case 150: d = 7.5; break;
                            case 200: d = 9; break;
                            case 250: d = 10; ; break;
                            case 300: d = 11; ; break;
                            case 350: d = 12.5; ; break;
                            case 400: d = 14; ; break;
                            case 450: d = 15; ; break;
                            case 500: d = 17.5; ; break;
                            case 600: d = 20; ; break;
                            case 700: d = 22; ; break;
                            case 800: d = 25; ; break;
                            case 900: d = 30; ; break;
                            case 1000: d = 35; ; break;
                            case 1100: d = 52; ; break;
                            case 1200: d = 57; ; break;
                            case 1300: d = 65; ; break;
                            case 1400: d = 68; ; break;
                            case 1500: d = 70; ; break;
                            case 1600: d = 75; ; break;
                            case 1700: d = 77; ; break;
                            case 1800: d = 82; ; break;
                            case 1900: d = 87; ; break;
                            case 2000: d = 95; ; break;
                            case 2200: d = 105; ; break;
                            case 2500: d = 120; ; break;
                            default: d = 5; break;
                        }
                        pr = (int)Math.Round(d * 60);
                        if (spd > 0)
                        {
                            d = 0.01 * spd;
                            d = Math.Ceiling(2 * d) / 2;
                            ruh = (int)Math.Round(d * 60);

                        }
                        else ruh = 60;
                        if (spd > 1000)
                        {
                            pdr = 100; drd = 10;
                        }
                        else
                        {
                            pdr = 200; drd = 15;
                        }
                        break;
                    case 36:                                                                            // B2503 Schacht
                        // Same scheme as case 35 with the shaft table; spd 430 snaps to 450 and
                        // gives 7.5 min = 450 s.
                        switch (B2503Nennweite(spd))
                        {
                            case 100: d = 2.5; break;
                            case 150: d = 4; break;
                            case 200: d = 4.5; break;
                            case 250: d = 5; break;
                            case 300: d = 5.5; break;
                            case 350: d = 6; break;
                            case 400: d = 7; break;
                            case 450: d = 7.5; break;
                            case 500: d = 9; break;
                            case 600: d = 10; break;
                            case 700: d = 11; break;
                            case 800: d = 12.5; break;
                            case 900: d = 15; break;
                            case 1000: d = 17.5; break;
                            case 1100: d = 26; break;
                            case 1200: d = 28; break;
                            case 1300: d = 32; break;
                            case 1400: d = 34; break;
                            case 1500: d = 35; break;
                            case 1600: d = 37; break;
                            case 1700: d = 38; break;
                            case 1800: d = 41; break;
                            case 1900: d = 43; break;
                            case 2000: d = 47; break;
                            case 2200: d = 52; break;
                            case 2500: d = 60; break;
                            default: d = 2.5; break;
                        }
                        pr = (int)Math.Round(d * 60);
                        if (spd > 0)
                        {
                            d = 0.01 * spd;
                            d = Math.Ceiling(2 * d) / 2;
                            ruh = (int)Math.Round(d * 60);

                        }
                        else ruh = 60;
                        if (spd > 1000)
                        {
                            pdr = 100; drd = 10;
                        }
                        else
                        {
                            pdr = 200; drd = 15;
                        }
                        break;
                    // Cases 37 and 38 scale the base pressure of 50 by Core.UmrechnungsfaktorInKPa
                    // for the display unit before the common conversion below; rest is 600 s.
                    case 37: pr = 1800; ruh = 600; var f = Core.UmrechnungsfaktorInKPa(einheit);        // 2 Liter/m²
                        pdr = 50 * f; drd = Math.Round(0.06 * soi * 100) / 100; wzz = Math.Round(0.06 * soi * 100) / 100; break;
                    case 38: pr = 1800; ruh = 600; var f2 = Core.UmrechnungsfaktorInKPa(einheit);       // 2 Liter/m²
                        pdr = 50 * f2; drd = Math.Round(0.1 * soi * 100) / 100; wzz = Math.Round(0.1 * soi * 100) / 100; break;
                    // Case 39 sets only test time, pressure and limit, so rest time stays 0.
                    case 39: pr = 1800;                                                                 // 2 Liter/m²
                        pdr = 500; drd = 5; break;
                }
                // Pressure and limit were set in mbar and are converted here into the sensor
                // display unit. An exception anywhere in the switch skips this conversion and
                // keeps the values reached so far.
                pdr = Core.Druckumrechnung(pdr, "mbar", einheit);
                drd = Core.Druckumrechnung(drd, "mbar", einheit);
            }
            catch { }
            // VorschriftGewechselt true overwrites test kind, times and pressure. False only fills
            // times below zero and a pressure that fails the positive check, which a negative
            // pressure also fails.
            if (VorschriftGewechselt) Pruefart = pa;
            // Prüfzeit
            if (VorschriftGewechselt || Pruefzeit < 0) Pruefzeit = pr;
            // Ruhezeit
            if (VorschriftGewechselt || Ruhezeit < 0) Ruhezeit = ruh;
            // Prüfdruck
            if (VorschriftGewechselt || !Sys.Core.IsPositiveFloat(Pruefdruck, true)) Pruefdruck = pdr;
            // Zulässige Druckdifferenz
            switch (data.Typ)
            {
                // The limits are replaced regardless of VorschriftGewechselt: air stores the
                // pressure difference, water the water addition and the height that it fills.
                case TestType.Luft: ZulDruckdifferenz = drd; break;
                case TestType.Wasser:
                    // ZulWasserzugabe must be stored before the height is derived, because
                    // BerechneMaximalZulaessigeHoehendifferenz reads it.
                    ZulWasserzugabe = wzz;
                    ZulHoehendifferenz = BerechneMaximalZulaessigeHoehendifferenz();
                    break;
                case TestType.Abscheider:
                    ZulDruckdifferenz = drd;
                    ZulHoehendifferenz = BerechneMaximalZulaessigeHoehendifferenz();
                    break;
            }

            AktualisiereGemesseneWerte();
        }

        private double BerechneBenetzteOberflaeche(double hoeheuebernull, double wasserstand)
        {
            // Sums the wetted wall surface of the band between the water level and that level
            // minus the height above zero, walking used sections from the first with heights in
            // mm. Nothing is wetted when the height above zero is 0 or less, and a water level
            // below it is raised to it. Example: height above zero 200 and level 500 give the band
            // 300 to 500; with section heights 400 and 600 the first section adds 300 to 400 and
            // the second 0 to 100.
            double sum = 0;
            double ru = Sys.Core.Validate(hoeheuebernull, 0);
            double rw = Sys.Core.Validate(wasserstand, 0);
            if (ru > 0)
            {
                if (rw < ru) rw = ru;
                ru = rw - ru;
                for (var n = 0; n < Abschnitte.Count; n++)
                {
                    var sec = (Section)Abschnitte[n];
                    if (sec.Benutzt)
                    {
                        var ra = sec.RealeHoeheInMM();
                        if (ra >= ru)
                        {
                            double uw = ru;
                            double ow = rw <= ra ? rw : ra;
                            var f = sec.BenetzteOberflaecheinM2(uw, ow);
                            if (f >= 0) sum += f;
                            // Stops once the top of the band lies within this section; otherwise
                            // the next section starts at its own bottom with the band top shifted
                            // down by this section's height.
                            if (!(rw > ra)) break;
                            ru = 0;
                            rw -= ra;
                        }
                        else
                        {
                            // A section that lies wholly below the band only shifts both bounds
                            // down by its height.
                            ru -= ra;
                            rw -= ra;
                        }
                    }
                }
            }
            return sum;
        }

        private double BerechneMaximalZulaessigeHoehendifferenz()
        {
            return BerechneMaximalZulaessigeHoehendifferenz(ZulWasserzugabe);
        }

        private double BerechneMaximalZulaessigeHoehendifferenz(double zulwasserzugabe)
        {
            // Fills the used sections from the first with the given litres, taking 1000 litres per
            // cubic metre of volume. A section that fits whole adds its full height, and the first
            // one that does not adds the height BerechneHoehendifferenz gives for the rest.
            // Example: 300 l with a first section of 0.2 m³ and height 400 adds 400 and leaves 100
            // l for the next section. The sum is returned as a magnitude, or NaN on an exception.
            zulwasserzugabe = Sys.Core.Positify(zulwasserzugabe, 0);
            try
            {
                double sum = 0, rx = 0;
                double rzwz = zulwasserzugabe;
                for (int n = 0; n < Abschnitte.Count; n++)
                {
                    var sec = (Section)Abschnitte[n];
                    if (sec.Benutzt && rx.CompareTo(zulwasserzugabe) < 0)
                    {
                        sec.BerechneVolumen();
                        double rv = sec.Volumen * 1000;
                        if (rv.CompareTo(rzwz) <= 0)
                        {
                            sum += sec.Hoehe;
                            rzwz -= rv;
                            rx += rv;
                        }
                        else
                        {
                            sum += sec.BerechneHoehendifferenz(rzwz, true);
                            rzwz -= rzwz;
                            rx += rzwz;
                        }
                    }
                }
                return Math.Abs(sum);
            }
            catch { }
            return double.NaN;
        }

        protected void AktualisiereAbscheidervorgaben(bool VorschriftGewechselt = true)
        {
            // Separator variant of the derivation: it finds the section holding the groundwater
            // level, takes its water surface, derives the test time from it and the precision, and
            // from that time the permitted water addition and height difference. Results are
            // stored only when no exception occurred, and the limits only when a section reached
            // the water level.
            int vs = Pruefvorschrift;
            bool sfl = Abscheiderpruefarten.IstSonderfall(vs, Pruefart);
            // Outside the special case the height above zero is forced to 0, which also makes the
            // wetted surface ws 0.
            if (!sfl) HoeheUeberNull = 0;

            // Precision in mm: 0.1 with high precision, otherwise 1.
            double scale = HoheMessgenauigkeit ? 0.1 : 1.0;
            double hu = HoeheUeberNull;
            double wd = Sys.Core.Positify(Wasserstand, 0);
            double ws = Sys.Core.Positify(BerechneBenetzteOberflaeche(hu, wd), 0);
            double wso = 0;
            double ptol = Pruefwerttoleranz;

            double wzz = ZulWasserzugabe;
            double hdd = ZulHoehendifferenz;
            double zzr = ZulZugabeRegelfall;
            double zzs = ZulZugabeSonderfall;

            int pzeit = -1;
            bool bb = false;
            try
            {
                double messgenauigkeit = scale;
                double gws = wd;
                if (gws >= 0)
                {
                    double hx;                                                              // Aktuelle Höhe im Schacht
                    double kpcf = 1;                                                        // Korrekturfaktor

                    double kws = wso;
                    // Walks used sections from the bottom, lowering gws by each section that lies
                    // wholly below it, until a section is at least as tall as the remaining level;
                    // only that section sets kws, the test time and wso.
                    for (var i = 0; i < Abschnitte.Count; i++)
                    {
                        var sec = (Section)Abschnitte[i];
                        if (sec.Benutzt)
                        {
                            hx = sec.RealeHoeheInMM();
                            if (hx >= gws)
                            {
                                kws = sec.WasseroberflaecheInM2(gws);
                                double pbf;
                                if (vs == 40)
                                {
                                    // Standard 40 derives the time from the water surface kws, the
                                    // precision in metres kfw, pbf = 100 / tolerance and the loss
                                    // rate kpcf = (0.2 - 0.000375 × ws, or 0.05 from 400 m² on) /
                                    // 1000 × ws. Example: ws 100, tolerance 10, kws 1.0 and 1 mm
                                    // give kpcf 0.01625 and 0.001 × 10 / 0.01625 = 0.615, rounded
                                    // to 0.62 h = 2232 s.
                                    double kfw = messgenauigkeit / 1000;
                                    pbf = Sys.Core.IsPositiveFloat(ptol, false) ? 100 / ptol : 10;
                                    kpcf = ws < 400 ? 0.200 - 0.000375 * ws : 0.05;        // Frostschutz in der Schachtwand
                                    kpcf = kpcf / 1000;
                                    kpcf = kpcf * ws;
                                    if (kpcf.CompareTo(0) != 0)
                                    {
                                        pzeit = (int)Math.Round((Math.Round(kws * kfw * pbf / kpcf * 100) / 100) * 60 * 60);
                                    }
                                }
                                else
                                {
                                    double kfs = 2;
                                    // Other standards take twice the water surface times the
                                    // precision as hours, with at least 1800 s. Example: 1.2 m² at
                                    // 1 mm gives 2.4 h = 8640 s; at 0.1 mm the 864 s are raised to
                                    // 1800.
                                    pzeit = (int)Math.Round(kfs * kws * messgenauigkeit * 60 * 60);             // pzeit in Sekunden
                                    if (pzeit < 1800) pzeit = 1800;
                                }
                                // wso keeps the water surface rounded to three decimals for the
                                // Wasseroberflaeche field.
                                wso = System.Math.Round(kws * 1000) / 1000;
                                break;
                            }
                            else
                            {
                                gws -= hx;
                            }
                        }
                    }

                    if (pzeit >= 0)
                    {
                        if (vs == 40)             // (40) AbsFrost
                        {
                            // For standard 40 both limits follow from the loss rate over the test
                            // time: with the numbers above, 0.01625 × 0.62 × 1000 = 10.075 for the
                            // addition, and the same divided by kws 1.0 for the height.
                            wzz = kpcf * (pzeit / 3600.0) * 1000;                               // Wasserzugabe
                            hdd = (Sys.Core.IsPositiveFloat(kws, false) ? kpcf / kws : 0) * (pzeit / 3600.0) * 1000;              // diff. Höhendifferenz
                        }
                        else
                        {
                            wzz = 0;
                            double gwsa = -1;
                            if (pzeit >= 0)
                            {
                                double pz = pzeit / 3600.0;             // pzzeit in Stunden
                                // The regular share is 0.5 l per hour of test time; in the special
                                // case 0.4 l per hour is added for each m² of the wetted band,
                                // found by the same walk as BerechneBenetzteOberflaeche. Example:
                                // 8640 s give pz 2.4 and zzr 1.2, a band of 3 m² adds 2.88, so wzz
                                // = 4.08.
                                zzr = 0.50 * pz;
                                zzs = 0;

                                hu = Sys.Core.Validate(hu, 0);
                                wd = Sys.Core.Validate(wd, 0);
                                if (sfl && hu > 0)
                                {
                                    double ru = hu;
                                    gws = wd;
                                    if (gws < ru) gws = ru;
                                    ru = gws - ru;
                                    for (var i = 0; i < Abschnitte.Count; i++)
                                    {
                                        var sec = (Section)Abschnitte[i];
                                        if (sec.Benutzt)
                                        {
                                            hx = sec.RealeHoeheInMM();
                                            if (hx >= ru)
                                            {
                                                double uw = ru;
                                                double ow = gws <= hx ? gws : hx;
                                                kws = sec.BenetzteOberflaecheinM2(uw, ow);
                                                if (kws >= 0) gwsa = Sys.Core.Positify(gwsa, 0) + kws;
                                                if (!(gws > hx)) break;
                                                ru = 0;
                                                gws -= hx;
                                            }
                                            else
                                            {
                                                ru -= hx;
                                                gws -= hx;
                                            }
                                        }
                                    }
                                    if (gwsa >= 0) zzs = 0.40 * pz * gwsa;               // DWA-M 143-7 mal 1,2
                                }
                                wzz = zzr + zzs;
                                wzz = Math.Round(wzz, 2);
                            }
                            // The height limit is derived from the new addition wzz, not from the
                            // stored ZulWasserzugabe.
                            hdd = BerechneMaximalZulaessigeHoehendifferenz(wzz);
                        }
                    }
                    bb = true;
                }
            }
            catch { bb = false; }
            // Surfaces are stored whenever the walk finished; time and limits only when a section
            // reached the water level, so a water level above all sections leaves the previous
            // limits in place.
            if (bb)
            {
                Wasseroberflaeche = wso;
                BenetzteOberflaeche = ws;
                if (pzeit >= 0)
                {
                    Pruefzeit = pzeit;
                    ZulWasserzugabe = wzz;
                    ZulHoehendifferenz = hdd;
                    ZulZugabeRegelfall = zzr;
                    ZulZugabeSonderfall = zzs;
                }
            }
            AktualisiereGemesseneWerte();
        }

        private bool AktualisiereGemesseneWerte()
        {
            return false;
        }
        #endregion

        #region === Pruefungsparameter ===

        protected override void AktualisierePruefungsparameter()
        {
            // The recalculation always runs as if the standard had changed, so every derived value
            // is overwritten, for non-separators including the test kind. Afterwards the cells
            // that can change are refreshed per type, and types other than air, water or separator
            // refresh nothing.
            AktualisierePruefungsvorgaben(true);

            switch (data.Typ)
            {
                default: return;
                case TestType.Luft:
                    UpdateEntry(2016);
                    UpdateEntry(2017);
                    UpdateEntry(2020);
                    UpdateEntry(2018);
                    UpdateEntry(2022);
                    UpdateEntry(2009);
                    UpdateEntry(3010);
                    if (VorschriftMitPruefvolumen) UpdateEntry(3012);
                    break;
                case TestType.Wasser:
                    UpdateEntry(2016);
                    UpdateEntry(2017);
                    UpdateEntry(2020);
                    UpdateEntry(2018);
                    UpdateEntry(2024);
                    UpdateEntry(2026);
                    UpdateEntry(3010);
                    break;
                case TestType.Abscheider:
                    UpdateEntry(2017);
                    UpdateEntry(2020);
                    UpdateEntry(2024);
                    UpdateEntry(2026);
                    UpdateEntry(2025);
                    UpdateEntry(3014);
                    UpdateEntry(3013);
                    UpdateEntry(2006);
                    UpdateEntry(3010);
                    break;
            }
        }

        #endregion

        #region === Hinweise ===

        protected override void ErmittleHinweise(List<DORREVAN.Base.TestHint> hints)
        {
            base.ErmittleHinweise(hints);

            // The unit hint applies only when the pages contain cell 2011 and the standard is 35,
            // 36 or 39; it flags a sensor whose unit differs from mbar, compared without regard to
            // case.
            if (Pages.Contains(2011)) 
            {
                if (Pruefvorschrift == 35 || Pruefvorschrift == 36 || Pruefvorschrift == 39)
                {
                    var pa = device.Sensoren.UnitOfNumber(Pruefsensor, "mbar");
                    string ci = "mbar";
                    if (String.Compare(pa, ci, true) != 0)
                    {
                        var nh = new DORREVAN.Base.TestHint();
                        nh.CellId = 2011;
                        nh.Title = Localization.Text(IDS.Pruefsensor);
                        nh.Detail = Localization.Text(IDS.Einheit) + " ≠ mbar";
                        hints.Add(nh);
                    }
                }
            }

        }

        /// <summary>
        /// Every record of this family counts as assessable.
        /// </summary>
        public override bool IstBewertbar { get => true; }

        public override int TestSensor { get => Pruefsensor; }
        
        #endregion

        #region === Callbacks ===

        public override void ParamFunc(ParamArgs args)
        {
            // Each cell ID answers the functions it knows and passes most others to the base;
            // cells 1014, 1015, 1018 and 1019 have no default branch, so functions not listed
            // there get no answer from this class or the base.
            int eid = args.ID;
            switch (eid)
            {
                case 101:                                                       // Prüfvorschrift direkt
                    switch (args.Func)
                    {
                        case PFCT.Get: args.IntVal = data.Vorschrift; break;
                        case PFCT.Set: 
                            // Setting the standard directly also reclassifies the type, which
                            // changes Abschnittmodus and the page layouts built afterwards.
                            data.Vorschrift = args.IntVal; 
                            data.Typ = DetermineTestType(data.Vorschrift);
                            break;
                        default: base.ParamFunc(args); break;
                    }
                    break;

                case 1001:                                                      // Kennung
                    switch (args.Func)
                    {
                        case PFCT.Editable:
                            switch (data.Variante)
                            {
                                // The ID cell is read-only in the evaluation variation and
                                // editable in every other one.
                                case Base.Variation.Auswertung: args.StateVal = false; break;
                                default: args.StateVal = true; break;
                            }
                            break;
                        default: base.ParamFunc(args); break;
                    }
                    break;

                case 1014:                                                      // Schacht 1
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Text; break;
                        // Visibility answers from Pages.Contains, so a cell shows only when the
                        // current page builder has added it; the other cells below follow the same
                        // rule.
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Schacht) + " 1"; break;
                        case PFCT.Detail: args.TextVal = data.Texte.Schacht1; break;
                        case PFCT.Get: args.TextVal = data.Texte.Schacht1; break;
                        case PFCT.Set: data.Texte.Schacht1 = args.TextVal; break;
                    }
                    break;

                case 1015:                                                      // Schacht 2
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Text; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Schacht) + " 2"; break;
                        case PFCT.Detail: args.TextVal = data.Texte.Schacht2; break;
                        case PFCT.Get: args.TextVal = data.Texte.Schacht2; break;
                        case PFCT.Set: data.Texte.Schacht2 = args.TextVal; break;
                    }
                    break;

                case 1017:                                                      // Werkstoff
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.EditableList; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Werkstoff); break;
                        case PFCT.Detail: args.TextVal = data.Texte.Werkstoff; break;
                        case PFCT.Options:
                            // Options list fixed counts from the list helpers: five materials
                            // here, four channel kinds, three pipe shapes and two directions
                            // below.
                            for (int n = 0; n <= 4; n++) args.Options.Add(Werkstoffe.Text(n));
                            break;
                        case PFCT.Get: args.TextVal = data.Texte.Werkstoff; break;
                        case PFCT.Set: data.Texte.Werkstoff = args.TextVal; break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 1016:                                                      // Kanalart
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.EditableList; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Kanalart); break;
                        case PFCT.Detail: args.TextVal = data.Texte.Kanalart; break;
                        case PFCT.Options:
                            for (int n = 0; n <= 3; n++) args.Options.Add(Kanalarten.Text(n));
                            break;
                        case PFCT.Get: args.TextVal = data.Texte.Kanalart; break;
                        case PFCT.Set: data.Texte.Kanalart = args.TextVal; break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 1019:                                                      // Rohrform
                    switch (args.Func)
                    {
                        case PFCT.Digits:
                        case PFCT.Unit: break;
                        case PFCT.Type: args.Type = ParamType.EditableList; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Rohrform); break;
                        case PFCT.Detail: args.TextVal = data.Texte.Rohrform; break;
                        case PFCT.Options:
                            for (int n = 0; n <= 2; n++) args.Options.Add(Rohrformen.Text(n));
                            break;
                        case PFCT.Get: args.TextVal = data.Texte.Rohrform; break;
                        case PFCT.Set: data.Texte.Rohrform = args.TextVal; break;
                    }
                    break;
                case 1018:                                                      // Richtung
                    switch (args.Func)
                    {
                        case PFCT.Digits:
                        case PFCT.Unit: break;
                        case PFCT.Type: args.Type = ParamType.EditableList; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Richtung); break;
                        case PFCT.Detail: args.TextVal = data.Texte.Richtung; break;
                        case PFCT.Options:
                            for (int n = 0; n <= 1; n++) args.Options.Add(Richtungen.Text(n));
                            break;
                        case PFCT.Get: args.TextVal = data.Texte.Richtung; break;
                        case PFCT.Set: data.Texte.Richtung = args.TextVal; break;
                    }
                    break;

                // --- Standardprüfart ---
                case 2001:
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.FixedList; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Pruefart); break;
                        case PFCT.Detail: args.TextVal = Standardpruefarten.Text(data.Pruefart, data.Texte.Pruefart); break;
                        case PFCT.Options:
                            for (int n = 0; n <= 3; n++) args.Options.Add(Standardpruefarten.Text(n));
                            break;
                        case PFCT.Get: args.IntVal = Pruefart; break;
                        case PFCT.Set: Pruefart = args.IntVal; break;
                        default: base.ParamFunc(args); break;
                    }
                    break;

                // --- Abscheiderprüfart ---
                case 2002:
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.FixedList; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Pruefart); break;
                        case PFCT.Detail: args.TextVal = Abscheiderpruefarten.Text(data.Pruefart, data.Texte.Pruefart); break;
                        case PFCT.Options:
                            for (int n = 0; n <= 3; n++) args.Options.Add(Abscheiderpruefarten.Text(n));
                            break;
                        case PFCT.Get: args.IntVal = Pruefart; break;
                        case PFCT.Set: Pruefart = args.IntVal; break;
                        // A new separator test kind can switch the special case on or off, so the
                        // derivation reruns and cell 2006, whose editability depends on the
                        // special case, is refreshed.
                        case PFCT.Consequence: AktualisierePruefungsparameter(); UpdateEntry(2006); break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 2011:                                                      // Prüfsensor
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.FixedList; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Absolutdruck); break;
                        case PFCT.Detail: args.TextVal = device.Sensoren.TitleOfNumber(Pruefsensor); break;
                        case PFCT.Options: args.Options = device.Sensoren.Titles; break;
                        // Get answers the list index of the current sensor, and Set maps the
                        // chosen index back to a sensor number.
                        case PFCT.Get: args.IntVal = device.Sensoren.IndexOfNumber(Pruefsensor); break;
                        case PFCT.Set:
                            // The unit before the change is remembered on Set. When the new unit
                            // differs from it, Consequence converts pressure and limit.
                            Einheitenmerker = device.Sensoren.UnitOfNumber(Pruefsensor, "mbar");
                            Pruefsensor = device.Sensoren.NumberOfIndex(args.IntVal);
                            break;
                        case PFCT.Consequence:
                            // quelle holds the unit before the change. If both units are equal, no
                            // conversion is done.
                            var quelle = Einheitenmerker; var ziel = device.Sensoren.UnitOfNumber(Pruefsensor, "mbar");
                            if (String.Compare(quelle, ziel, true) != 0)
                            {
                                Einheitenmerker = ziel;
                                // Only the test pressure and the pressure-difference limit are
                                // converted; the water and height limits keep their units.
                                Pruefdruck = Core.Druckumrechnung(Pruefdruck, quelle, ziel); UpdateEntry(2018);
                                ZulDruckdifferenz = Core.Druckumrechnung(ZulDruckdifferenz, quelle, ziel); UpdateEntry(2022);
                            }
                            if (data.Variante == Base.Variation.Auswertung && AktualisiereGemesseneWerte())
                            {
                                UpdateEntry(2020);
                                UpdateEntry(2023);
                                UpdateEntry(2027);
                                UpdateEntry(2025);
                            }
                            // Precision editability and pressure visibility depend on whether the
                            // new sensor is a level sensor, so cell 2012 and the whole parameter
                            // page are refreshed.
                            UpdateEntry(2012);
                            UpdatePage(2000);
                            break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 2016:                                                      // Beruhigungszeit
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Duration; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Beruhigungszeit); break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Detail: args.TextVal = Sys.Text.SecondsToStr(Ruhezeit, Sys.TimeFormat.hhhmmss); break;
                        case PFCT.Digits: args.IntVal = 3; break;
                        case PFCT.Get: args.IntVal = Ruhezeit; break;
                        case PFCT.Set: Ruhezeit = args.IntVal; break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 2017:                                                      // Prüfzeit
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Duration; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Pruefzeit); break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Detail: args.TextVal = Sys.Text.SecondsToStr(Pruefzeit, Sys.TimeFormat.hhhmmss); break;
                        case PFCT.Digits: args.IntVal = 3; break;
                        case PFCT.Get: args.IntVal = Pruefzeit; break;
                        case PFCT.Set: Pruefzeit = args.IntVal; break;
                        case PFCT.Consequence:
                            if (data.Variante == Base.Variation.Auswertung)
                            {
                                if (!IstSchachtpruefung || !IstPegelsonde)
                                {
                                    if (AktualisiereGemesseneWerte())
                                    {
                                        UpdateEntry(2020);
                                        UpdateEntry(2023);
                                        UpdateEntry(2027);
                                        UpdateEntry(2025);
                                    }
                                }
                            }
                            break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 2018:                                                      // Prüfdruck
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Pruefdruck); break;
                        case PFCT.Detail: args.TextVal = FloatAsText(args.ID); break;
                        case PFCT.Digits: args.IntVal = -1; break;
                        // Same unit rule as Pruefdruckanzeigeeinheit.
                        case PFCT.Unit: args.TextVal = PrüfdruckImmerAnzeigen && IstPegelsonde ? "mbar" : device.Sensoren.UnitOfNumber(Pruefsensor, "mbar"); break;
                        case PFCT.Visible:
                            args.StateVal = Pages.Contains(args.ID);
                            if (args.StateVal)
                            {
                                switch (data.Typ)
                                {
                                    case TestType.Luft: args.StateVal = true; break;
                                    // Water and separator tests hide the pressure for a level
                                    // sensor unless the standard forces it. Air shows it whenever
                                    // it is on a page, and other types only for standards 45 to
                                    // 48.
                                    case TestType.Wasser: args.StateVal = !IstPegelsonde || PrüfdruckImmerAnzeigen; break;
                                    case TestType.Abscheider: args.StateVal = !IstPegelsonde || PrüfdruckImmerAnzeigen; break;
                                    default: args.StateVal = PrüfdruckImmerAnzeigen; break;
                                }
                            }
                            break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Get: args.FloatVal = Pruefdruck; break;
                        case PFCT.Set: Pruefdruck = args.FloatVal; break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 2022:                                                      // Zulässige Druckdifferenz
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Zulässige_Druckdifferenz); break;
                        case PFCT.Detail: args.TextVal = FloatAsDetail(args.ID, false); break;
                        case PFCT.Digits: args.IntVal = -1; break;
                        case PFCT.Unit: args.TextVal = device.Sensoren.UnitOfNumber(Pruefsensor, "mbar"); break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Get: args.FloatVal = ZulDruckdifferenz; break;
                        case PFCT.Set: ZulDruckdifferenz = args.FloatVal; break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 2024:                                                      // Zulässige Wasserzugabe
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Zulässige_Wasserzugabe); break;
                        case PFCT.Detail: args.TextVal = FloatAsDetail(args.ID, false); break;
                        case PFCT.Digits: args.IntVal = 3; break;
                        case PFCT.Unit: args.TextVal = "l"; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable:
                            switch (data.Variante)
                            {
                                // Editable only for water tests in the evaluation variation,
                                // always in RLBK4, and in no other variation.
                                case Base.Variation.Auswertung: args.StateVal = data.Typ == TestType.Wasser; break;
                                case Base.Variation.RLBK4: args.StateVal = true; break;
                                default: args.StateVal = false; break;
                            }
                            break;
                        case PFCT.Get: args.FloatVal = ZulWasserzugabe; break;
                        case PFCT.Set: ZulWasserzugabe = args.FloatVal; break;
                        case PFCT.Consequence:
                            // In evaluation a new value for a separator reruns the separator
                            // derivation, which writes ZulWasserzugabe again whenever a section
                            // reaches the water level.
                            if (data.Variante == Base.Variation.Auswertung && data.Typ == TestType.Abscheider)
                            {
                                AktualisierePruefungsparameter();
                            }
                            break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 2026:                                                      // Zulässige Höhendifferenz
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Zulässige_Höhendifferenz); break;
                        case PFCT.Detail: args.TextVal = FloatAsDetail(args.ID, false); break;
                        case PFCT.Digits: args.IntVal = 2; break;
                        case PFCT.Unit: args.TextVal = "mm"; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        // Never editable here, since the derivations compute it from the permitted
                        // water addition.
                        case PFCT.Editable: args.StateVal = false; break;
                        case PFCT.Get: args.FloatVal = ZulHoehendifferenz; break;
                        case PFCT.Set: ZulHoehendifferenz = args.FloatVal; break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 2012:                                                      // Messgenauigkeit
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.FixedList; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Messgenauigkeit); break;
                        case PFCT.Detail: args.TextVal = (HoheMessgenauigkeit ? string.Format("{0:F1} mm", 0.1) : "1 mm"); break;
                        // Editable only for standard 40 or with a level sensor.
                        case PFCT.Editable: args.StateVal = Pruefvorschrift == 40 || IstPegelsonde; break;
                        case PFCT.Options:
                            args.Options.Add("1 mm");
                            args.Options.Add(string.Format("{0:F1} mm", 0.1));
                            break;
                        // Option 0 is 1 mm and option 1 is 0.1 mm; any positive index sets high
                        // precision.
                        case PFCT.Get: args.IntVal = (HoheMessgenauigkeit ? 1 : 0); break;
                        case PFCT.Set: HoheMessgenauigkeit = args.IntVal > 0; break;
                        case PFCT.Consequence: AktualisierePruefungsparameter(); break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 2004:                                                      // Grundwasserstand (m)
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Grundwasserstand); break;
                        case PFCT.Detail: args.TextVal = FloatAsDetail(args.ID, false); break;
                        case PFCT.Digits: args.IntVal = -1; break;
                        case PFCT.Unit: args.TextVal = "m"; break;
                        // Cells 2004 and 2005 both edit Wasserstand, shown in m and in mm; Get
                        // returns it through PositiveFloat.
                        case PFCT.Get: args.FloatVal = PositiveFloat(Wasserstand); break;
                        case PFCT.Set: Wasserstand = args.FloatVal; break;
                        case PFCT.Consequence: AktualisierePruefungsparameter(); break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 2005:                                                      // Grundwasserstand (mm)
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Grundwasserstand); break;
                        case PFCT.Detail: args.TextVal = FloatAsDetail(args.ID, false); break;
                        case PFCT.Digits: args.IntVal = 2; break;
                        case PFCT.Unit: args.TextVal = "mm"; break;
                        case PFCT.Get: args.FloatVal = PositiveFloat(Wasserstand); break;
                        case PFCT.Set: Wasserstand = args.FloatVal; break;
                        case PFCT.Consequence: AktualisierePruefungsparameter(); break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 2006:                                                      // Höhe über Null
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Höhe_über_Null); break;
                        case PFCT.Detail: args.TextVal = FloatAsDetail(args.ID, false); break;
                        case PFCT.Digits: args.IntVal = 2; break;
                        case PFCT.Unit: args.TextVal = "mm"; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        // Editable only in the separator special case; outside it the derivation
                        // forces the value to 0.
                        case PFCT.Editable: args.StateVal = Abscheiderpruefarten.IstSonderfall(data.Vorschrift, data.Pruefart); break;
                        case PFCT.Get: args.FloatVal = HoeheUeberNull; break;
                        case PFCT.Set: HoeheUeberNull = args.FloatVal; break;
                        case PFCT.Consequence: AktualisierePruefungsparameter(); break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 2007:                                                      // Wasseroberfläche
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Wasseroberfläche); break;
                        case PFCT.Detail: args.TextVal = FloatAsDetail(args.ID, false); break;
                        case PFCT.Digits: args.IntVal = 3; break;
                        case PFCT.Unit: args.TextVal = "m²"; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = false; break;
                        case PFCT.Get: args.FloatVal = Wasseroberflaeche; break;
                        case PFCT.Set: Wasseroberflaeche = args.FloatVal; break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 2008:                                                      // Benetzte Innenfläche
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Benetzte_Innenfläche); break;
                        case PFCT.Detail: args.TextVal = FloatAsText(args.ID); break;
                        case PFCT.Digits: args.IntVal = 3; break;
                        case PFCT.Unit: args.TextVal = "m²"; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = false; break;
                        case PFCT.Get: args.FloatVal = BenetzteOberflaeche; break;
                        case PFCT.Set: BenetzteOberflaeche = args.FloatVal; break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 2013:                                                      // Maximale Abweichung
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_MaximaleAbweichung); break;
                        case PFCT.Detail: args.TextVal = FloatAsDetail(args.ID, false); break;
                        case PFCT.Digits: args.IntVal = 1; break;
                        case PFCT.Unit: args.TextVal = "%"; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        // Get shows the effective tolerance from Pruefwerttoleranz, which the
                        // standard may fix, while Set stores the raw deviation; the rerun then
                        // uses the effective value.
                        case PFCT.Get: args.FloatVal = Pruefwerttoleranz; break;
                        case PFCT.Set: Pruefwerttoleranz = args.FloatVal; break;
                        case PFCT.Consequence: AktualisierePruefungsparameter(); break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                // Cells 2014 and 2015 set no title or editability here, so those functions come
                // from the base.
                case 2014:                                                      // Zulässige Zugabe im Regelfall
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Detail: args.TextVal = FloatAsDetail(args.ID, false); break;
                        case PFCT.Digits: args.IntVal = -1; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Get: args.FloatVal = ZulZugabeRegelfall; break;
                        case PFCT.Set: ZulZugabeRegelfall = args.FloatVal; break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 2015:                                                      // Zulässige Zugabe im Sonderfall
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Detail: args.TextVal = FloatAsDetail(args.ID, false); break;
                        case PFCT.Digits: args.IntVal = -1; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Get: args.FloatVal = ZulZugabeSonderfall; break;
                        case PFCT.Set: ZulZugabeSonderfall = args.FloatVal; break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 2009:                                                      // Länge
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Laenge); break;
                        case PFCT.Detail: args.TextVal = FloatAsDetail(args.ID, true); break;
                        case PFCT.Digits: args.IntVal = -1; break;
                        case PFCT.Unit: args.TextVal = "m"; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        // Get returns NaN for a negative stored length, as described at
                        // Einzellaenge.
                        case PFCT.Get: args.FloatVal = Einzellaenge; break;
                        case PFCT.Set: Einzellaenge = args.FloatVal; break;
                        case PFCT.Consequence: AktualisierePruefungsparameter(); break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 2010:                                                      // Durchmesser
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Durchmesser); break;
                        case PFCT.Detail: args.TextVal = FloatAsDetail(args.ID, true); break;
                        case PFCT.Digits: args.IntVal = -1; break;
                        case PFCT.Unit: args.TextVal = "mm"; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = true; break;
                        case PFCT.Get: args.FloatVal = Einzeldurchmesser; break;
                        case PFCT.Set: Einzeldurchmesser = args.FloatVal; break;
                        case PFCT.Consequence: AktualisierePruefungsparameter(); break;
                        default: base.ParamFunc(args); break;
                    }
                    break;

                // --- Haltung / Section ---
                case 3010:                                                      // Gesamte Innenfläche
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; break;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Gesamte_Innenfläche); break;
                        case PFCT.Detail: args.TextVal = FloatAsDetail(args.ID, true); break;
                        case PFCT.Digits: args.IntVal = 2; break;
                        case PFCT.Unit: args.TextVal = "m²"; break;
                        case PFCT.Visible: args.StateVal = Pages.Contains(args.ID); break;
                        case PFCT.Editable: args.StateVal = false; break;
                        // The total surface is recomputed on every read, which also refreshes the
                        // surface of each used section.
                        case PFCT.Get: args.FloatVal = BerechneGesamtinnenflaeche(); break;
                        default: base.ParamFunc(args); break;
                    }
                    break;
                case 3012:                                                      // Prüfraumvolumen
                    switch (args.Func)
                    {
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.DORREVAN_Prüfraumvolumen); break;
                        // Only the title is set here; every other function of the test-volume cell
                        // comes from the base.
                        default: base.ParamFunc(args); break;
                    }
                    break;

                // These cells, and any ID not listed, are handled entirely by the base.
                case 2003:
                case 2019:
                case 2020:
                case 2021:
                case 2023:
                case 2025:
                case 2027:
                default: base.ParamFunc(args); break;
            }
        }

        #endregion
    }
}

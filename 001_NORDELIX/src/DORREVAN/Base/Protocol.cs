/*
 * Holds one test protocol record and exposes it to an editor as numbered parameters. ParamFunc
 * answers each request for a parameter ID and function (type, title, get, set and so on) from the
 * shared data object, and the page list decides which IDs are visible. Each ConvertFrom_* method
 * starts with Init, which resets the data and fixes the variant, and ends with FillPages; the
 * NORDELIX3 one also copies date, sensors, texts, phase lines and sections in between. The
 * ConvertTo_* methods for RLBK2, RLBK4 and NORDELIX3 reset the target record and write into it,
 * while the W400V1 one returns false. Changing the prescription (parameter 101) runs a fixed chain
 * that re-sorts sections, recomputes time marks, refreshes test defaults, rebuilds pages and
 * recomputes hints. Variant-specific pages, hints, phase search and test defaults come from
 * virtual hooks that are empty here.
 */
namespace NORDELIX.DORREVAN.Base
{
    using System;
    using System.Collections.Generic;
    using DL;
    using DL.Specialization;
    using NORDELIX.DL.NORDELIX3;
    using Params;
    using Pages;
    using Pipe;
    using Sys;

    /// <summary>
    /// Parameter IDs handled here fall into groups: 101 is the test prescription, 1001 to 1021 are
    /// header fields (date, texts, GPS), 3001 to 3008 are the section entries and 3011/3012 the
    /// computed totals. Page IDs 100, 1000, 3000 and 10000 are the pages these appear on, and entry
    /// 1022 is refreshed after hints change.
    /// </summary>
    public class Protocol : ParamFuncBase
    {
        /// <summary>
        /// The record every parameter reads and writes; Init never replaces it but empties it
        /// through Reset.
        /// </summary>
        protected Data data;
        /// <summary>
        /// Source of the measurement range: ValidiereDatum takes its start as a fallback date, and
        /// ConvertTo_NORDELIX3_Common writes start and end as the first phase of an evaluation.
        /// </summary>
        protected Device device;
        public DORREVAN.Pages.Pages Pages;

        /// <summary>
        /// One Section wrapper per entry of data.Abschnittdaten, in the same order; ParamFunc maps
        /// IDs 3001 to 3008 to positions 0 to 7 here, and ValidiereLeitungsdaten rebuilds the whole
        /// list after re-sorting the underlying data.
        /// </summary>
        public List<Section> Abschnitte;
        /// <summary>
        /// Test hints; AktualisiereHinweise clears and refills this list as a whole, so each
        /// refresh starts from an empty list.
        /// </summary>
        public List<TestHint> Hinweise;

        public Device Device { get { return device; } set { device = value; } }

        //---------------------

        public enum RLBK4_Textindex
        {
            /// <summary>
            /// Member order is the position of each text in RLBK4 and NORDELIX3 text lists:
            /// ApplyRLBK4_Texts reads by these values and GetRLBK4_Textlist writes in this order.
            /// Pruefart must stay last because Pruefart + 1 (19) is used as the list length.
            /// </summary>
            Auftraggeber,
            Projektleitung,
            Auftragnehmer,
            Pruefobjekt,
            Geraetefuehrer,
            Adresse1,
            Adresse2,
            Ort,
            Abschnitt,
            Haltungsnummer,
            Geraet,
            Bemerkungen,
            Schacht1,
            Schacht2,
            Kanalart,
            Werkstoff,
            Richtung,
            Rohrform,
            Pruefart
        }

        /// <summary>
        /// Page and hint lists start empty; pages stay empty until FillPages runs, which the
        /// ConvertFrom_* methods and a prescription change do.
        /// </summary>
        public Protocol(Data data, Device device)
        {
            this.data = data;
            this.device = device;
            this.Pages = new DORREVAN.Pages.Pages();
            Abschnitte = new List<Section>();
            // Wraps each section data entry as it stands now; positions match data.Abschnittdaten
            // until ValidiereLeitungsdaten re-sorts and rebuilds.
            for (int a = 0; a < data.Abschnittdaten.Count; a++) Abschnitte.Add(new Section(data.Abschnittdaten[a]));
            Hinweise = new List<TestHint>();
        }

        /// <summary>
        /// Read and written through the generic accessors for parameter 101 instead of touching
        /// data.Vorschrift directly; ParamFunc's Set branch for 101 stores both the resolved
        /// prescription ID and its test type.
        /// </summary>
        public int Pruefvorschrift { get { return GetIntVal(101); } set { SetIntVal(101, value); } }
        /// <summary>
        /// True only for the evaluation variant; it selects the version number written to NORDELIX3
        /// records, whether phases are written, and whether ErmittleZeitmarken searches phases.
        /// </summary>
        public bool IstAuswertung { get { return data.Variante == Variation.Auswertung; } }
        public virtual bool IstBewertbar => false;

        public TestType Testtyp { get { return data.Typ; } }
        /// <summary>
        /// The first of the four sensor slots; data.Sensor needs at least one entry here, and the
        /// NORDELIX3 conversions use four.
        /// </summary>
        public virtual int TestSensor { get { return data.Sensor[0]; } }

        //---------------------

        public virtual void Auswertungskorrekturen() { ValidiereDatum(!GetEditable(1001)); }

        //---------------------

        public void ValidiereDatum(bool force = false)
        {
            // Fills in the protocol date from the device when it is unset (earlier than
            // S104.BaseDateTime) or when force is set, but only if the device holds measurements;
            // otherwise the stored date stays as it is. The new date is the measurement start,
            // raised to data.Messung.From when the start lies before it. Auswertungskorrekturen
            // forces this when GetEditable(1001) reports false.
            var date = GetDateTimeVal(1001);
            // Both conditions must hold: with no measurements the date is left alone even when
            // forced.
            if (force || date.CompareTo(S104.BaseDateTime) < 0) if (this.Device.MesswerteVorhanden)
                    {
                        date = this.Device.Messwertanfang;
                        // Clamps from below: with Messwertanfang at 08:00 and Messung.From at
                        // 09:30 on the same day, 09:30 is written; a later Messwertanfang is kept.
                        if (date.CompareTo(data.Messung.From.DateTime) < 0) date = data.Messung.From.DateTime;
                        SetDateTimeVal(1001, date);
                    }
        }

        /// <summary>
        /// Dates before S104.BaseDateTime count as unset and show as an empty string; others use
        /// the current culture's short date pattern ("d"). Any formatting exception also yields an
        /// empty string.
        /// </summary>
        public string DatumZuText(DateTime date) { try { return date.CompareTo(S104.BaseDateTime) < 0 ? "" : date.ToString("d"); } catch { return ""; } }

        /// <summary>
        /// Same rule as DatumZuText, using the current culture's long time pattern ("T").
        /// </summary>
        public string ZeitZuText(DateTime time) { try { return time.CompareTo(S104.BaseDateTime) < 0 ? "" : time.ToString("T"); } catch { return ""; } }

        /// <summary>
        /// Parses with the current culture's rules; text that fails to parse yields the fixed date
        /// 30 January 1899 instead of an exception.
        /// </summary>
        public DateTime TextZuDatum(string text) { return !DateTime.TryParse(text, out var date) ? new DateTime(1899, 1, 30) : date; }

        /// <summary>
        /// Returns 0 for values Sys.Core.IsValid rejects and clamps negatives to 0, so -2.5 gives 0
        /// and 3.1 stays 3.1.
        /// </summary>
        public double PositiveFloat(double val) { return Sys.Core.IsValid(val) ? Math.Max(val, 0) : 0; }

        public double BildeDifferenz(double minuend, double subtrahend, double def, out bool changed)
        {
            var a = Sys.Core.Subtract(minuend, subtrahend, def);
            // changed is false when the result equals def. CompareTo treats two NaN values as
            // equal, so a NaN result with a NaN default counts as unchanged, where a plain !=
            // comparison would report a change.
            changed = def.CompareTo(a) != 0;
            return a;
        }

        public bool PhaseIstBestimmt(DateTime from, DateTime until)
        {
            // A phase counts as determined only when both ends are on or after S104.BaseDateTime
            // and the end is not before the start; a zero-length phase (from == until) qualifies.
            return from.CompareTo(S104.BaseDateTime) >= 0 && until.CompareTo(S104.BaseDateTime) >= 0 && until.CompareTo(from) >= 0;
        }

        //---------------------

        protected virtual void Init(Variation variante)
        {
            // The record is reset before the variant is assigned, so the variant passed in is the
            // value left afterwards. Pages and hints are cleared and stay empty until FillPages
            // and AktualisiereHinweise rebuild them.
            data.Reset();
            data.Variante = variante;
            this.Pages.Clear();
            Hinweise.Clear();
        }

        /// <summary>
        /// Rebuilds the page list from empty for the current test type and variant; the
        /// variant-specific hooks add their pages after page 100.
        /// </summary>
        public virtual void FillPages()
        {
            this.Pages.Clear();

            // The prescription page (100) with its selection list (101) is created before the type
            // check, so it exists even for a record with no test type.
            int a = 100;
            this.Pages.CreatePage(a, Localization.Text(IDS.Pruefvorschrift, true, ""));
            this.Pages.AddFixedList(a, 101);

            // With TestType.None no further pages are added. Every ConvertFrom_* here sets this
            // type before calling FillPages, so after a conversion only page 100 exists until a
            // prescription is set through parameter 101.
            if (data.Typ == TestType.None) return;
            // Both RLBK2 sub-variants share one page layout; variants not listed get no pages
            // beyond 100.
            switch (data.Variante)
            {
                case Variation.W400V1: AddPagesW400V1(); break;

                case Variation.RLBK2a:
                case Variation.RLBK2b: AddPagesRLBK2(); break;

                case Variation.RLBK4: AddPagesRLBK4(); break;

                case Variation.Auswertung: AddPagesAuswertung(); break;
            }
        }

        protected virtual void AddPagesW400V1() { }

        protected virtual void AddPagesRLBK2() { }

        protected virtual void AddPagesRLBK4() { }

        protected virtual void AddPagesAuswertung() { }

        protected void AddToPage(int pageid, int paramid)
        {
            // Stores the entry together with the type GetType reports for that ID.
            this.Pages.Add(pageid, paramid, GetType(paramid));
        }

        protected void AddToPage(ParamPage page, int paramid) { page.Add(paramid, GetType(paramid)); }

        public virtual string PageTitle(int pageid)
        {
            return this.Pages.PageTitle(pageid);
        }

        /// <summary>
        /// Gives the summary line for a page. Page 1000 joins the detail texts of 1009 and 1010,
        /// and page 3000 those of 3011 and 3012, with each empty part shown as "-" (an empty 1009
        /// and a 1010 of "A3" give "- / A3"). Page 10000 uses the short result text, which is null
        /// in this class, and any other page gives an empty string.
        /// </summary>
        public virtual string PageDetail(int pageid)
        {
            string s1, s2;

            switch (pageid)
            {
                case 1000:
                {
                    s1 = GetDetail(1009);
                    if (s1 == "") s1 = "-";
                    s2 = GetDetail(1010);
                    if (s2 == "") s2 = "-";
                    return s1 + " / " + s2;
                }

                case 3000:
                {
                    s1 = GetDetail(3011);
                    if (s1 == "") s1 = "-";
                    s2 = GetDetail(3012);
                    if (s2 == "") s2 = "-";
                    return s1 + " / " + s2;
                }

                case 10000: return Ergebnistext(true);

                default: return "";
            }
        }

        //---------------------

        public virtual void ConvertFrom_W400V1(W400V1 spec)
        {
            // Nothing is taken from the W400V1 record: the variant is set, the test type is
            // cleared and the prescription set to -1, so FillPages then builds only page 100.
            Init(Variation.W400V1);
            data.Typ = TestType.None;
            data.Vorschrift = -1;

            FillPages();
        }

        /// <summary>
        /// Always reports failure here and leaves the record untouched.
        /// </summary>
        public virtual bool ConvertTo_W400V1(W400V1 spec) { return false; }

        public virtual void ConvertFrom_RLBK2(RLBK2 spec)
        {
            // Device class N7 selects sub-variant RLBK2b and any other class RLBK2a; as with
            // W400V1, no record content is read.
            Init(spec.DevClass == DeviceClass.N7 ? Variation.RLBK2b : Variation.RLBK2a);
            data.Typ = TestType.None;
            data.Vorschrift = -1;

            FillPages();
        }

        public virtual bool ConvertTo_RLBK2(RLBK2 spec)
        {
            // Clears the target and marks it as a plain RLBK2 record with no test sub-type; this
            // always succeeds here, and no protocol data is copied.
            spec.Reset();
            spec.Variante = DL.Specialization.Variation.RLBK2;
            spec.SubTyp = TestTypeRLBK2.None;

            return true;
        }

        public virtual void ConvertFrom_RLBK4(RLBK4 spec)
        {
            // Same reset-only conversion; texts are read separately through
            // ConvertFrom_RLBK4_Texts.
            Init(Variation.RLBK4);
            data.Typ = TestType.None;
            data.Vorschrift = -1;

            FillPages();
        }

        protected virtual void ConvertFrom_RLBK4_Texts(RLBK4 spec)
        {
            // Asks for Pruefart + 1 = 19 texts, one per RLBK4_Textindex member. ApplyRLBK4_Texts
            // indexes all 19 positions, so a list with fewer entries makes the indexing throw an
            // ArgumentOutOfRangeException.
            var textlist = spec.HoleTextliste((int)RLBK4_Textindex.Pruefart + 1);
            ApplyRLBK4_Texts(textlist);
        }

        /// <summary>
        /// Copies list positions into data.Texte one to one by enum value. If the indexing throws
        /// part way, the fields before the failing position have already been written.
        /// </summary>
        private void ApplyRLBK4_Texts(List<string> textlist)
        {
            data.Texte.Auftraggeber = textlist[(int)RLBK4_Textindex.Auftraggeber];
            data.Texte.Projektleitung = textlist[(int)RLBK4_Textindex.Projektleitung];
            data.Texte.Auftragnehmer = textlist[(int)RLBK4_Textindex.Auftragnehmer];
            data.Texte.Pruefobjekt = textlist[(int)RLBK4_Textindex.Pruefobjekt];
            data.Texte.Geraetefuehrer = textlist[(int)RLBK4_Textindex.Geraetefuehrer];

            data.Texte.Adresse1 = textlist[(int)RLBK4_Textindex.Adresse1];
            data.Texte.Adresse2 = textlist[(int)RLBK4_Textindex.Adresse2];
            data.Texte.Ort = textlist[(int)RLBK4_Textindex.Ort];
            data.Texte.Abschnitt = textlist[(int)RLBK4_Textindex.Abschnitt];
            data.Texte.Haltungsnummer = textlist[(int)RLBK4_Textindex.Haltungsnummer];
            data.Texte.Geraet = textlist[(int)RLBK4_Textindex.Geraet];
            data.Texte.Bemerkungen = textlist[(int)RLBK4_Textindex.Bemerkungen];

            data.Texte.Schacht1 = textlist[(int)RLBK4_Textindex.Schacht1];
            data.Texte.Schacht2 = textlist[(int)RLBK4_Textindex.Schacht2];
            data.Texte.Kanalart = textlist[(int)RLBK4_Textindex.Kanalart];
            data.Texte.Werkstoff = textlist[(int)RLBK4_Textindex.Werkstoff];
            data.Texte.Richtung = textlist[(int)RLBK4_Textindex.Richtung];
            data.Texte.Rohrform = textlist[(int)RLBK4_Textindex.Rohrform];
            data.Texte.Pruefart = textlist[(int)RLBK4_Textindex.Pruefart];
        }

        protected virtual Texts TexteFuerRLBK4
        {
            get
            {
                // Only the twelve fields from Auftraggeber to Bemerkungen are copied. Schacht1
                // through Pruefart keep the values a new Texts object starts with, and those
                // values are what NORDELIX3 output carries at the last seven positions.
                return new Texts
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
                    Bemerkungen = data.Texte.Bemerkungen
                };
            }
        }

        protected bool ConvertTo_RLBK4_Texts(Texts texts, RLBK4 spec)
        {
            // Any exception while building or storing the list yields false; otherwise the result
            // is whatever SetzeTextliste reports.
            try
            {
                var textlist = GetRLBK4_Textlist(texts);
                return spec.SetzeTextliste(textlist);
            }
            catch { }
            return false;
        }

        private List<string> GetRLBK4_Textlist(Texts texts)
        {
            // Builds the list in enum order, so position i holds the text for RLBK4_Textindex
            // value i, matching ApplyRLBK4_Texts. Trailing entries equal to "" are then dropped:
            // if only the first five texts are filled and the rest are "", five entries remain. A
            // null entry is not equal to "" and stops the trimming there. On an exception the list
            // built so far is returned.
            var list = new List<string>();
            try
            {
                // Enum.GetValues returns members sorted by value, which for these implicitly
                // numbered members is declaration order.
                foreach (RLBK4_Textindex index in Enum.GetValues(typeof(RLBK4_Textindex)))
                {
                    switch (index)
                    {
                        case RLBK4_Textindex.Auftraggeber: list.Add(texts.Auftraggeber); break;
                        case RLBK4_Textindex.Projektleitung: list.Add(texts.Projektleitung); break;
                        case RLBK4_Textindex.Auftragnehmer: list.Add(texts.Auftragnehmer); break;
                        case RLBK4_Textindex.Pruefobjekt: list.Add(texts.Pruefobjekt); break;
                        case RLBK4_Textindex.Geraetefuehrer: list.Add(texts.Geraetefuehrer); break;

                        case RLBK4_Textindex.Adresse1: list.Add(texts.Adresse1); break;
                        case RLBK4_Textindex.Adresse2: list.Add(texts.Adresse2); break;
                        case RLBK4_Textindex.Ort: list.Add(texts.Ort); break;
                        case RLBK4_Textindex.Abschnitt: list.Add(texts.Abschnitt); break;
                        case RLBK4_Textindex.Haltungsnummer: list.Add(texts.Haltungsnummer); break;
                        case RLBK4_Textindex.Geraet: list.Add(texts.Geraet); break;
                        case RLBK4_Textindex.Bemerkungen: list.Add(texts.Bemerkungen); break;

                        case RLBK4_Textindex.Schacht1: list.Add(texts.Schacht1); break;
                        case RLBK4_Textindex.Schacht2: list.Add(texts.Schacht2); break;
                        case RLBK4_Textindex.Kanalart: list.Add(texts.Kanalart); break;
                        case RLBK4_Textindex.Werkstoff: list.Add(texts.Werkstoff); break;
                        case RLBK4_Textindex.Richtung: list.Add(texts.Richtung); break;
                        case RLBK4_Textindex.Rohrform: list.Add(texts.Rohrform); break;
                        case RLBK4_Textindex.Pruefart: list.Add(texts.Pruefart); break;

                        // Reached only for values outside the declared members, and Enum.GetValues
                        // yields none, so before trimming the list length equals the member count.
                        default: list.Add(""); break;
                    }
                }
                while (list.Count > 0 && list[list.Count - 1] == "") list.RemoveAt(list.Count - 1);
            }
            catch { }
            return list;
        }

        public virtual bool ConvertTo_RLBK4(RLBK4 spec)
        {
            try
            {
                // Like ConvertTo_RLBK2, this only resets the target and sets the variant and an
                // empty test type; texts go separately through ConvertTo_RLBK4_Texts. An exception
                // during the reset returns false.
                spec.Reset();
                spec.Variante = DL.Specialization.Variation.RLBK4;
                spec.Typ = TestTypeRLBK4.None;

                return true;
            }
            catch { return false; }
        }

        //---------------------

        public virtual void ConvertFrom_NORDELIX3(ProtocolData spec)
        {
            // Version 2 and above is read as an evaluation record. ConvertTo_NORDELIX3_Common
            // writes 4 for an evaluation and 1 otherwise.
            Init(spec.Version >= 2 ? Variation.Auswertung : Variation.RLBK4);
            // Test type and prescription start cleared, so the FillPages call at the end builds
            // only page 100.
            data.Typ = TestType.None;
            data.Vorschrift = -1;

            // Common fields are read first and phase lines second; the phase line step recomputes
            // time mark availability itself before reading.
            ConvertFrom_NORDELIX3_Common(spec);
            ConvertFrom_NORDELIX3_PhaseLines(spec);

            // Exactly eight sections are read, so data.Abschnittdaten must hold at least eight
            // entries. Each entry is wrapped in a temporary Section that decodes the record's
            // section, and the decoded data is copied back into that same entry.
            for (int a = 0; a < 8; a++)
            {
                var section = new Pipe.Section(data.Abschnittdaten[a]);
                section.ConvertFrom(spec.GetAbschnitt(a));
                data.Abschnittdaten[a].CopyFrom(section.Data);
            }

            FillPages();
        }

        protected void ConvertFrom_NORDELIX3_Common(ProtocolData spec)
        {
            // Reading covers the date, the four sensor slots and the 19 texts.
            data.Datum = spec.Datum;
            data.Sensor[0] = spec.Sensor1;
            data.Sensor[1] = spec.Sensor2;
            data.Sensor[2] = spec.Sensor3;
            data.Sensor[3] = spec.Sensor4;
            
            var textlist = spec.HoleTextliste((int)RLBK4_Textindex.Pruefart + 1);
            ApplyRLBK4_Texts(textlist);
        }

        protected void ConvertFrom_NORDELIX3_PhaseLines(ProtocolData spec)
        {
            // Availability must be set before reading, because the phase line index in the record
            // counts only available marks. Writing in ConvertTo_NORDELIX3_Common uses the same
            // counting, so the two stay aligned.
            AktualisiereZeitmarkenverfuegbarkeit();
            try
            {
                int index = 0;
                for (int a = 0; a < data.Zeitmarken.Count; a++)
                {
                    var item = data.Zeitmarken[a];
                    if (item.Available)
                    {
                        item.Enabled = spec.GetPhasenstrich(index);
                        index++;
                    }
                }
            }
            catch { }
        }

        public virtual bool ConvertTo_NORDELIX3(ProtocolData spec)
        {
            // Sections are written only when the common part succeeded; a failure there returns
            // false without this method touching the section slots.
            if (ConvertTo_NORDELIX3_Common(spec))
                try
                {
                    // The common part already stored AnzahlBenutzterAbschnitte, counted from
                    // Abschnitte. This recount over the eight data entries as they are written is
                    // the value left in the record.
                    spec.Abschnittanzahl = 0;
                    for (int a = 0; a < 8; a++)
                    {
                        var item = spec.GetAbschnitt(a);
                        var section = new Pipe.Section(data.Abschnittdaten[a]);
                        section.ConvertTo(item);
                        spec.SetAbschnitt(a, item);
                        if (section.Benutzt) spec.Abschnittanzahl++;
                    }

                    return true;
                }
                catch { }
            return false;
        }

        protected bool ConvertTo_NORDELIX3_Common(ProtocolData spec)
        {
            try
            {
                // The target is cleared first, so fields not assigned below, including every
                // Optionen bit other than 0x80, keep the values Reset gives them.
                spec.Reset();

                // 4 marks an evaluation and 1 any other variant; ConvertFrom_NORDELIX3 reads any
                // version of 2 or more back as an evaluation.
                spec.Version = IstAuswertung ? 4 : 1;
                spec.Typ = Testtyp;
                spec.Datum = data.Datum;
                spec.Sensor1 = data.Sensor[0];
                spec.Sensor2 = data.Sensor[1];
                spec.Sensor3 = data.Sensor[2];
                spec.Sensor4 = data.Sensor[3];
                spec.Abschnittanzahl = AnzahlBenutzterAbschnitte;
                // The grades of the first two tests are narrowed to a byte, so data.Pruefungen
                // needs at least two entries.
                spec.Vorbewertung = (byte)data.Pruefungen[0].Bewertung;
                spec.Hauptbewertung = (byte)data.Pruefungen[1].Bewertung;

                // Only the 0x80 bit records GPS usability; latitude and longitude are written
                // whether or not the position is usable.
                if (data.GPS.Tauglich) spec.Optionen |= 0x80;
                spec.Latitude = data.GPS.Latitude;
                spec.Longitude = data.GPS.Longitude;

                var textlist = GetRLBK4_Textlist(TexteFuerRLBK4);
                // The success value of SetzeTextliste is not checked here, so a text list the
                // record refuses does not fail the conversion.
                spec.SetzeTextliste(textlist);

                if (IstAuswertung)
                {
                    // Phase 0 spans the device's measurement range. The loop below writes one
                    // phase line flag per available mark, counted the same way
                    // ConvertFrom_NORDELIX3_PhaseLines reads them.
                    spec.SetPhasenbeginn(0, device.Messwertanfang);
                    spec.SetPhasenende(0, device.Messwertende);

                    int index = 0;
                    for (int a = 0; a < data.Zeitmarken.Count; a++)
                    {
                        var item = data.Zeitmarken[a];
                        if (item.Available)
                        {
                            // The Print flag is stored, while reading back sets Enabled. With
                            // availability false, true, true, marks 1 and 2 land at line positions
                            // 0 and 1.
                            spec.SetPhasenstrich(index, item.Print);
                            index++;
                        }
                    }
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Rebuilds the hint list from scratch through the ErmittleHinweise hook, then refreshes
        /// entry 1022 so its display follows the new list. It runs last in the prescription-change
        /// chain, after test defaults are updated.
        /// </summary>
        public void AktualisiereHinweise()
        {
            Hinweise.Clear();
            ErmittleHinweise(Hinweise);
            UpdateEntry(1022);
        }

        /// <summary>
        /// Hook for appending hints to the list it receives; empty here, so the base protocol
        /// produces none.
        /// </summary>
        protected virtual void ErmittleHinweise(List<TestHint> hints)
        {
        }

        /// <summary>
        /// Answers one request: args.ID selects the parameter, args.Func the question, and each
        /// answered branch fills one field of args and returns. A function not listed under an ID
        /// falls out through break with args unchanged, except for 3011 and 3012, which pass it to
        /// the base class. Visibility is mostly membership in the current page list, so FillPages
        /// decides what the editor shows.
        /// </summary>
        public override void ParamFunc(ParamArgs args)
        {
            Norminfo norm;
            int index;
            Pipe.Section abschnitt;
            switch (args.ID)
            {
                case 101: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.FixedList; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Editable: args.StateVal = true; return;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Pruefvorschrift, true, ""); return;
                        case PFCT.Detail: norm = DORREVAN.Core.Norminfo(data.Vorschrift); args.TextVal = norm.Titel; return;
                        case PFCT.Get: args.IntVal = data.Vorschrift; return;
                        // The number is resolved through Norminfo, and both the resolved ID and
                        // its test type are stored, so the stored prescription is the ID Norminfo
                        // returns rather than args.IntVal itself.
                        case PFCT.Set: norm = DORREVAN.Core.Norminfo(args.IntVal); data.Vorschrift = norm.ID; data.Typ = norm.Typ; return;
                        // Runs after a prescription change, in this order: sections re-sorted and
                        // rebuilt, time marks recomputed, test defaults refreshed, pages rebuilt
                        // for the new test type (FillPages adds variant pages only when the type
                        // is not None), and hints recomputed last from the updated state.
                        case PFCT.Consequence: ValidiereLeitungsdaten(); ErmittleZeitmarken(); AktualisierePruefungsvorgaben(); FillPages(); AktualisiereHinweise(); return;
                    } break;

                case 1001: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Date; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Editable: args.StateVal = true; return;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Datum, true, ""); return;
                        case PFCT.Detail: args.TextVal = DatumZuText(data.Datum); return;
                        case PFCT.Get: args.DateTimeVal = data.Datum; return;
                        case PFCT.Set: data.Datum = args.DateTimeVal; return;
                    } break;

                case 1021: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Text; return;
                        // Shown only when the entry is on a page and the stored GPS data is
                        // usable; it is read-only and Set is ignored.
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID) && data.GPS.Tauglich; return;
                        case PFCT.Editable: args.StateVal = false; return;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.GPS_Position, true, ""); return;
                        case PFCT.Detail: args.TextVal = data.GPS.AsString(); return;
                        case PFCT.Get: args.TextVal = data.GPS.AsString(); return;
                        case PFCT.Set: return;
                    } break;

                case 1002: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Text; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Editable: args.StateVal = true; return;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Auftraggeber, true, ""); return;
                        case PFCT.Detail: args.TextVal = data.Texte.Auftraggeber; return;
                        case PFCT.Get: args.TextVal = data.Texte.Auftraggeber; return;
                        case PFCT.Set: data.Texte.Auftraggeber = args.TextVal; return;
                    } break;
                case 1003: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Text; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Projektleitung, true, ""); return;
                        case PFCT.Detail: args.TextVal = data.Texte.Projektleitung; return;
                        case PFCT.Editable: args.StateVal = true; return;
                        case PFCT.Get: args.TextVal = data.Texte.Projektleitung; return;
                        case PFCT.Set: data.Texte.Projektleitung = args.TextVal; return;
                    } break;
                case 1004: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Text; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Editable: args.StateVal = true; return;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Auftragnehmer, true, ""); return;
                        case PFCT.Detail: args.TextVal = data.Texte.Auftragnehmer; return;
                        case PFCT.Get: args.TextVal = data.Texte.Auftragnehmer; return;
                        case PFCT.Set: data.Texte.Auftragnehmer = args.TextVal; return;
                    } break;
                case 1005: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Text; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Editable: args.StateVal = true; return;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Pruefobjekt, true, ""); return;
                        case PFCT.Detail: args.TextVal = data.Texte.Pruefobjekt; return;
                        case PFCT.Get: args.TextVal = data.Texte.Pruefobjekt; return;
                        case PFCT.Set: data.Texte.Pruefobjekt = args.TextVal; return;
                    } break;
                case 1006: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Text; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Editable: args.StateVal = true; return;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Geraetefuehrer, true, ""); return;
                        case PFCT.Detail: args.TextVal = data.Texte.Geraetefuehrer; return;
                        case PFCT.Get: args.TextVal = data.Texte.Geraetefuehrer; return;
                        case PFCT.Set: data.Texte.Geraetefuehrer = args.TextVal; return;
                    } break;
                case 1007: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Text; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Editable: args.StateVal = true; return;
                        // In the evaluation variant the first address is titled without a number
                        // and the second (1008) gets an empty title; other variants append " 1"
                        // and " 2".
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Adresse, true, ""); if (data.Variante != Variation.Auswertung) args.TextVal += " 1"; return;
                        case PFCT.Detail: args.TextVal = data.Texte.Adresse1; return;
                        case PFCT.Get: args.TextVal = data.Texte.Adresse1; return;
                        case PFCT.Set: data.Texte.Adresse1 = args.TextVal; return;
                    } break;
                case 1008: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Text; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Editable: args.StateVal = true; return;
                        case PFCT.Title: args.TextVal = data.Variante == Variation.Auswertung ? "" : (Localization.Text(IDS.Adresse, true, "") + " 2"); return;
                        case PFCT.Detail: args.TextVal = data.Texte.Adresse2; return;
                        case PFCT.Get: args.TextVal = data.Texte.Adresse2; return;
                        case PFCT.Set: data.Texte.Adresse2 = args.TextVal; return;
                    } break;
                case 1009: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Text; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Editable: args.StateVal = true; return;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Ort, true, ""); return;
                        case PFCT.Detail: args.TextVal = data.Texte.Ort; return;
                        case PFCT.Get: args.TextVal = data.Texte.Ort; return;
                        case PFCT.Set: data.Texte.Ort = args.TextVal; return;
                    } break;
                case 1010: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Text; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Editable: args.StateVal = true; return;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Abschnitt, true, ""); return;
                        case PFCT.Detail: args.TextVal = data.Texte.Abschnitt; return;
                        case PFCT.Get: args.TextVal = data.Texte.Abschnitt; return;
                        case PFCT.Set: data.Texte.Abschnitt = args.TextVal; return;
                    } break;
                case 1011: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Text; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Editable: args.StateVal = true; return;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Haltungsnummer, true, ""); return;
                        case PFCT.Detail: args.TextVal = data.Texte.Haltungsnummer; return;
                        case PFCT.Get: args.TextVal = data.Texte.Haltungsnummer; return;
                        case PFCT.Set: data.Texte.Haltungsnummer = args.TextVal; return;
                    } break;
                case 1012: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Text; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Editable: args.StateVal = true; return;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Geraet, true, ""); return;
                        case PFCT.Detail: args.TextVal = data.Texte.Geraet; return;
                        case PFCT.Get: args.TextVal = data.Texte.Geraet; return;
                        case PFCT.Set: data.Texte.Geraet = args.TextVal; return;
                    } break;
                case 1013: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Text; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Editable: args.StateVal = true; return;
                        // Titled with the IDS.Sonstiges text while reading and writing
                        // data.Texte.Bemerkungen.
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Sonstiges, true, ""); return;
                        case PFCT.Detail: args.TextVal = data.Texte.Bemerkungen; return;
                        case PFCT.Get: args.TextVal = data.Texte.Bemerkungen; return;
                        case PFCT.Set: data.Texte.Bemerkungen = args.TextVal; return;
                    } break;

                case 1020: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Text; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Editable: args.StateVal = true; return;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Pruefart, true, ""); return;
                        case PFCT.Detail: args.TextVal = data.Texte.Pruefart; return;
                        case PFCT.Get: args.TextVal = data.Texte.Pruefart; return;
                        case PFCT.Set: data.Texte.Pruefart = args.TextVal; return;
                    } break;

                case 3001:
                case 3002:
                case 3003:
                case 3004:
                case 3005:
                case 3006:
                case 3007:
                case 3008:
                    // IDs 3001 to 3008 map to section positions 0 to 7, so Abschnitte must hold at
                    // least index + 1 entries for any request on that ID. For example, 3003 is
                    // position 2 and is titled with the Abschnitt text plus " 3".
                    index = args.ID - 3001; abschnitt = Abschnitte[index];
                    switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Page; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Editable: args.StateVal = true; return;
                        // The entry's on/off state is the section's used flag; the Consequence
                        // branch then re-sorts sections so used ones come first.
                        case PFCT.Get: args.StateVal = abschnitt.Benutzt; return;
                        case PFCT.Set: abschnitt.Benutzt = args.StateVal; return;

                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Abschnitt, true, "") + " " + (index + 1).ToString(); return;
                        case PFCT.Detail: args.TextVal = abschnitt.Detailtext; return;

                        // Hands out the section at that position, matching the Page type reported
                        // for these IDs.
                        case PFCT.Item: args.Item = abschnitt; return;
                        case PFCT.Consequence: FuehreAktualisierungenNachAbschnittaenderungDurch(); return;
                    } break;

                case 3011: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; return;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.Gesamtlaenge, true, ""); return;
                        case PFCT.Detail: args.TextVal = FloatAsDetail(args.ID, true); return;
                        case PFCT.Digits: args.IntVal = 2; return;
                        case PFCT.Unit: args.TextVal = "m"; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Editable: args.StateVal = false; return;
                        case PFCT.Get: args.FloatVal = Gesamtlaenge; return;
                        // Functions not listed, Set among them, go to the base class. Editable is
                        // false, and Get always returns the total computed from the sections.
                        default: base.ParamFunc(args); return;
                    }

                case 3012: switch (args.Func)
                    {
                        case PFCT.Type: args.Type = ParamType.Float; return;
                        case PFCT.Title: args.TextVal = Localization.Text(IDS.GeomVolumen, true, ""); return;
                        case PFCT.Detail: args.TextVal = FloatAsDetail(args.ID, true); return;
                        case PFCT.Digits: args.IntVal = 3; return;
                        case PFCT.Unit: args.TextVal = "m³"; return;
                        case PFCT.Visible: args.StateVal = this.Pages.Contains(args.ID); return;
                        case PFCT.Editable: args.StateVal = false; return;
                        case PFCT.Get: args.FloatVal = Gesamtvolumen; return;
                        default: base.ParamFunc(args); return;
                    }

                // Any other ID answers only Visible, from the page list; every other function
                // leaves args as it was.
                default: if (args.Func == PFCT.Visible) { args.StateVal = this.Pages.Contains(args.ID); } break;
            }
        }

        /// <summary>
        /// Hook run after a prescription change to set test defaults; empty here. The flag defaults
        /// to true.
        /// </summary>
        public virtual void AktualisierePruefungsvorgaben(bool VorschriftGewechselt = true)
        {
        }

        protected virtual void AktualisierePruefungsparameter()
        {
        }

        public virtual void AktualisiereBewertung()
        {
        }

        /// <summary>
        /// Null in this class, so page 10000's detail is null unless this is overridden.
        /// </summary>
        public virtual string Ergebnistext(bool inshort = false) { return null; }

        //---------------------

        public virtual Mode Abschnittmodus { get { return Mode.None; } }

        public virtual void ValidiereLeitungsdaten()
        {
            bool konsistent;
            // Moves used sections ahead of unused ones by swapping neighbours until a full pass
            // makes no swap, and used sections keep their order relative to each other. For
            // example, used, unused, used, unused becomes used, used, unused, unused after one
            // swap at position 2, and a second pass confirms it. Abschnitte is then rebuilt so its
            // wrappers match the new order.
            do
            {
                konsistent = true;
                for (int a = 1; a < data.Abschnittdaten.Count; a++)
                {
                    var item = data.Abschnittdaten[a];
                    var previous = data.Abschnittdaten[a - 1];
                    if (item.Benutzt && !previous.Benutzt)
                    {
                        konsistent = false;
                        // Swaps list entries, so the data objects themselves change position.
                        // Every swap moves a used entry left, which bounds the number of passes.
                        data.Abschnittdaten[a - 1] = item;
                        data.Abschnittdaten[a] = previous;
                    }
                }
            } while (!konsistent);

            Abschnitte.Clear();
            for (int a = 0; a < data.Abschnittdaten.Count; a++)
            {
                // Wrappers come from the ErstelleAbschnitt factory, so an override can supply its
                // own section type. Index is the position after sorting, and only used sections
                // validate their data.
                var item = ErstelleAbschnitt(data.Abschnittdaten[a]);
                item.Index = a;
                if (item.Benutzt) item.ValidiereDaten();
                Abschnitte.Add(item);
            }
        }

        protected virtual Pipe.Section ErstelleAbschnitt(Pipe.Data data) { return new Pipe.Section(data); }

        protected ParamPage AddSectionsPage()
        {
            var page = this.Pages.CreatePage(3000, Localization.Text(IDS.Leitungsdaten, true, ""));
            // Adds one entry per allowed section, from ID 3001 upwards. With the base maximum of 1
            // only 3001 is added, and ParamFunc handles no section ID beyond 3008.
            for (int a = 0; a < AnzahlMaximalerAbschnitte; a++) AddToPage(page, 3001 + a);
            return page;
        }

        public virtual int AnzahlBenutzterAbschnitte
        {
            get
            {
                int n = 0;
                // Counts over the wrappers in Abschnitte, not data.Abschnittdaten, so it reflects
                // the state after the last rebuild.
                for (int a = 0; a < Abschnitte.Count; a++) if (Abschnitte[a].Benutzt) n++;
                return n;
            }
        }

        public virtual int AnzahlMaximalerAbschnitte { get { return 1; } }
        /// <summary>
        /// Goes negative when more sections are marked used than the maximum allows; for example, 3
        /// used with a maximum of 1 gives -2.
        /// </summary>
        public int AnzahlFreieAbschnitte { get { return AnzahlMaximalerAbschnitte - AnzahlBenutzterAbschnitte; } }

        public void AktualisiereNachLeitungsdatenaenderung(bool updatevalues = true)
        {
            // With updatevalues false the call does nothing. Otherwise test parameters are
            // recomputed before entries 3011 and 3012 are refreshed.
            if (updatevalues)
            {
                AktualisierePruefungsparameter();
                UpdateEntry(3011);
                UpdateEntry(3012);
            }
        }

        public virtual double Gesamtlaenge
        {
            get
            {
                double res = double.NaN;
                // In single mode only the first section counts, whether or not it is marked used,
                // and a negative length leaves NaN. Otherwise used sections with a length of 0 or
                // more are summed, and NaN means none qualified: lengths 12.5, -1 and 7.5 on three
                // used sections give 20.0.
                if (Abschnittmodus == Mode.Single)
                {
                    if (Abschnitte.Count > 0) { if (Abschnitte[0].Laenge.CompareTo(0) >= 0) res = Abschnitte[0].Laenge; }
                }
                else
                {
                    for (int a = 0; a < Abschnitte.Count; a++)
                    {
                        Pipe.Section abschnitt = Abschnitte[a];
                        if (abschnitt.Benutzt) { if (abschnitt.Laenge.CompareTo(0) >= 0) { if (double.IsNaN(res)) res = 0; res += abschnitt.Laenge; } }
                    }
                }
                return res;
            }

            // A total length is accepted only in single mode, where it becomes the first section's
            // length; in any other mode the assignment is ignored.
            set { if (Abschnittmodus == Mode.Single && Abschnitte.Count > 0) { Abschnitte[0].Laenge = value; } }
        }

        public virtual double Gesamtvolumen
        {
            get
            {
                // Stays NaN until the first used section with a volume of 0 or more.
                // Double.CompareTo orders NaN below every number, so that first volume replaces
                // NaN and later ones are added: volumes 0.5 and 1.2 give NaN, then 0.5, then 1.7.
                // A NaN volume fails the test against 0 and is skipped.
                double res = double.NaN;
                for (int a = 0; a < Abschnitte.Count; a++)
                {
                    Pipe.Section abschnitt = Abschnitte[a];
                    if (abschnitt.Benutzt) { if (abschnitt.Volumen.CompareTo(0) >= 0) res = res.CompareTo(0) < 0 ? abschnitt.Volumen : res + abschnitt.Volumen; }
                }
                return res;
            }
        }

        /// <summary>
        /// Asks every wrapper, used or not, to recompute its volume.
        /// </summary>
        public virtual void BerechneAbschnittvolumen() { foreach (var section in Abschnitte) section.BerechneVolumen(); }

        public void FuehreAktualisierungenNachAbschnittaenderungDurch()
        {
            // Sections are re-sorted and rebuilt before the totals are recalculated, and page 3000
            // is refreshed last so its entries show the new order and values.
            ValidiereLeitungsdaten();
            AktualisiereNachLeitungsdatenaenderung();
            UpdatePage(3000);
        }

        //------------------------------//

        public void ErmittleZeitmarken()
        {
            // All marks are disabled first, phases are searched only for evaluations, and
            // availability is recomputed last so numbering reflects the final state.
            for (int index = 0; index < data.Zeitmarken.Count; index++) data.Zeitmarken[index].Enabled = false;
            if (IstAuswertung) SuchePhasen();
            AktualisiereZeitmarkenverfuegbarkeit();
        }

        protected virtual void AktualisiereZeitmarkenverfuegbarkeit()
        {
            // Reset, then renumber. As written here, the reset leaves every mark unavailable, so
            // numbering finds none; marks become available only where an override sets Available
            // between the two steps.
            ResetZeitmarkenverfuegbarkeit();
            ValidiereZeitmarkennummern();
        }

        protected virtual void SuchePhasen()
        {
        }

        protected void ResetZeitmarkenverfuegbarkeit()
        {
            for (int index = 0; index < data.Zeitmarken.Count; index++)
            {
                data.Zeitmarken[index].Available = false;
                data.Zeitmarken[index].Number = -1;
            }
        }

        protected virtual void ValidiereZeitmarkennummern()
        {
            // Numbers available marks from 1 in list order, while unavailable ones keep their
            // Number, which the reset sets to -1: availability false, true, false, true gives -1,
            // 1, -1, 2.
            int number = 0;
            for (int index = 0; index < data.Zeitmarken.Count; index++)
            {
                if (data.Zeitmarken[index].Available)
                {
                    number++;
                    data.Zeitmarken[index].Number = number;
                }
            }
        }

        /// <summary>
        /// Empty title here; ZeitmarkenParamID below likewise returns -1 for every index.
        /// </summary>
        public virtual string Zeitmarkentitel(int index) { return ""; }

        public virtual int ZeitmarkenParamID(int index) { return -1; }

        public virtual List<TestTimeMark> VerfuegbareZeitmarken()
        {
            // Returns the available marks in list order and writes each one's list position into
            // its Index on the way, so callers can map back to data.Zeitmarken.
            var list = new List<TestTimeMark>();
            for (int index = 0; index < data.Zeitmarken.Count; index++)
                if (data.Zeitmarken[index].Available)
                {
                    data.Zeitmarken[index].Index = index;
                    list.Add(data.Zeitmarken[index]);
                }
            return list;
        }
    }
}

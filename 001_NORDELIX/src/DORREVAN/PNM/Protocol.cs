/*
 * Maps a pipeline pressure leak test protocol between the shared data object and two external
 * formats: the RLBK4 device record and NORDELIX3 protocol data. Private properties give names to
 * fixed slots of data, so import, export, the parameter pages and the recalculations all read and
 * write the same values. Each import calls Init, copies fields through those properties, and ends
 * with FillPages. ParamFunc then answers the parameter UI per entry ID. Its Set case stores an
 * input, and its Consequence case recomputes the values that depend on it (rest time, factor w2,
 * allowed drop) and refreshes the affected entries. SuchePhasen fills the three time marks (rest
 * start, test start, test end) from the device's phases or from its measurement marks.
 */
using System;
using NORDELIX.DORREVAN.Base;
using NORDELIX.Params;
using NORDELIX.Sys;
using NORDELIX.DL;
using NORDELIX.DL.NORDELIX3;
using NORDELIX.DL.Specialization;

namespace NORDELIX.DORREVAN.PNM
{
    /// <summary>
    /// Holds no protocol values of its own beyond TabelleW2 and Einheitenmerker. Everything else is
    /// read and written through the inherited data object, and sensor, phase and measurement
    /// queries go to the inherited device.
    /// </summary>
    public class Protocol : NORDELIX.DORREVAN.Base.Protocol
    {
        /// <summary>
        /// Both arguments go straight to the base class; the properties below reach them through
        /// its data and device members.
        /// </summary>
        public Protocol(NORDELIX.DORREVAN.Base.Data data, NORDELIX.DORREVAN.Base.Device device)
            : base(data, device) {}

        #region 'VARIATIONS-OFFSETS'

        #region 'GERÄTEDATENVERLUST BEI ARCHIVIERUNG'

        /// <summary>
        /// Slot 0 of data.Sensor holds a sensor number, not a list position; ParamFunc converts
        /// with IndexOfNumber and NumberOfIndex. This sensor's unit is also the unit of Pruefdruck
        /// and MOP.
        /// </summary>
        private int Drucksensor 
        { 
            get { return data.Sensor[0]; }
            set { data.Sensor[0] = value; }
        }

        /// <summary>
        /// Slot 1 of data.Sensor; changing it in the evaluation variant refreshes the averaged
        /// temperature and relative pressure change entries.
        /// </summary>
        private int Erdtemperatursensor
        {
            get { return data.Sensor[1]; }
            set { data.Sensor[1] = value; }
        }

        /// <summary>
        /// Slot 2 of data.Sensor; it takes part in import, export and selection, but no
        /// recalculation depends on it.
        /// </summary>
        private int Temperatursensor2
        {
            get { return data.Sensor[2]; }
            set { data.Sensor[2] = value; }
        }

        /// <summary>
        /// Flag 0 decides whether w2 is looked up in TabelleW2 or fixed at 1.0, whether
        /// Buchsenabstand is shown, and whether w2 may be edited. It travels as bit 0 of the
        /// section options.
        /// </summary>
        private bool MitKompensatoren
        {
            get { return data.Flags[0]; }
            set { data.Flags[0] = value; }
        }

        /// <summary>
        /// Flag 1 selects the rest time factor in AktualisiereBeruhigungszeit (10 with compressor,
        /// 5 without) and travels as Pruefart 1 in RLBK4.
        /// </summary>
        private bool MitKompressor
        {
            get { return data.Flags[1]; }
            set { data.Flags[1] = value; }
        }

        /// <summary>
        /// Time mark 0 is the start of the rest phase. Marks 0, 1 and 2 are titled by
        /// Zeitmarkentitel and filled by SuchePhasen in that order.
        /// </summary>
        private DateTime Ruhephase
        {
            get { return data.Zeitmarken[0].DateTime; }
            set { data.Zeitmarken[0].DateTime = value; }
        }

        /// <summary>
        /// Time mark 1: end of the rest phase and start of the main test; ConvertTo_NORDELIX3
        /// writes it as the end of phase 4 and the start of phase 6.
        /// </summary>
        public DateTime Testbeginn
        {
            get { return data.Zeitmarken[1].DateTime; }
            set { data.Zeitmarken[1].DateTime = value; }
        }

        /// <summary>
        /// Time mark 2: end of the main test, written as the end of phase 6.
        /// </summary>
        public DateTime Testende
        {
            get { return data.Zeitmarken[2].DateTime; }
            set { data.Zeitmarken[2].DateTime = value; }
        }

        /// <summary>
        /// Rest time in seconds, kept in test 0's target duration; SuchePhasen uses it to predict
        /// the test start from the rest start.
        /// </summary>
        private int Ruhezeit
        {
            get { return data.Pruefungen[0].Vorgabe.Dauer; }
            set { data.Pruefungen[0].Vorgabe.Dauer = value; }
        }

        /// <summary>
        /// Main test duration in seconds, kept in test 1. It enters the allowed drop as hours
        /// (seconds / 3600) and predicts the test end in SuchePhasen.
        /// </summary>
        private int Pruefzeit
        {
            get { return data.Pruefungen[1].Vorgabe.Dauer; }
            set { data.Pruefungen[1].Vorgabe.Dauer = value; }
        }

        /// <summary>
        /// Test pressure in the unit of the pressure sensor, with mbar as the fallback.
        /// AktualisiereBeruhigungszeit converts it to MPa, and a sensor change converts it to the
        /// new sensor's unit.
        /// </summary>
        private double Pruefdruck
        {
            get { return data.Pruefungen[1].Vorgabe.Druck; }
            set { data.Pruefungen[1].Vorgabe.Druck = value; }
        }

        /// <summary>
        /// Value row 0 of the main test carries the pressure readings: start, end, change and the
        /// allowed drop.
        /// </summary>
        private double Druckstartwert
        {
            get { return data.Pruefungen[1].Wert[0].Beginn; }
            set { data.Pruefungen[1].Wert[0].Beginn = value; }
        }

        private double Druckendwert
        {
            get { return data.Pruefungen[1].Wert[0].Ende; }
            set { data.Pruefungen[1].Wert[0].Ende = value; }
        }

        private double AbsoluteDruckaenderung
        {
            get { return data.Pruefungen[1].Wert[0].Aenderung; }
            set { data.Pruefungen[1].Wert[0].Aenderung = value; }
        }

        /// <summary>
        /// Allowed drop, shown with unit "%". AktualisiereMaxZulAbfall derives it from diameter, w2
        /// and test time, and it may also be entered by hand.
        /// </summary>
        private double MaxZulAbfall
        {
            get { return data.Pruefungen[1].Wert[0].Zulaessig; }
            set { data.Pruefungen[1].Wert[0].Zulaessig = value; }
        }

        /// <summary>
        /// Value row 1 of the main test carries the ground temperature start and end readings.
        /// </summary>
        private double Erdtemperaturstartwert
        {
            get { return data.Pruefungen[1].Wert[1].Beginn; }
            set { data.Pruefungen[1].Wert[1].Beginn = value; }
        }

        private double Erdtemperaturendwert
        {
            get { return data.Pruefungen[1].Wert[1].Ende; }
            set { data.Pruefungen[1].Wert[1].Ende = value; }
        }

        /// <summary>
        /// Stored in the change slot of the temperature row (value row 1). NORDELIX3 carries it as
        /// the start value of channel 0.
        /// </summary>
        private double RelativeDruckaenderung
        {
            get { return data.Pruefungen[1].Wert[1].Aenderung; }
            set { data.Pruefungen[1].Wert[1].Aenderung = value; }
        }

        /// <summary>
        /// Public result of the main test; NORDELIX3 stores it as a single byte (Hauptbewertung).
        /// </summary>
        public int Bewertung
        {
            get { return data.Pruefungen[1].Bewertung; }
            set { data.Pruefungen[1].Bewertung = value; }
        }

        /// <summary>
        /// Maximum operating pressure in the pressure sensor's unit. It is converted together with
        /// Pruefdruck when that sensor's unit changes, and NORDELIX3 carries it as test pressure
        /// index 2.
        /// </summary>
        private double MOP
        {
            get { return data.Zusatzwert[0]; }
            set { data.Zusatzwert[0] = value; }
        }

        /// <summary>
        /// Air pressure in mbar, the fixed unit of entry 2012. AktualisierePruefungsvorgaben
        /// replaces zero, negative or NaN values with 1013.25.
        /// </summary>
        private double AtmosphaerischerDruck
        {
            get { return data.Zusatzwert[1]; }
            set { data.Zusatzwert[1] = value; }
        }

        /// <summary>
        /// A negative stored distance reads back as NaN. Because Double.CompareTo ranks NaN below
        /// every number, a single "&gt;= 0" test elsewhere rejects negative, NaN and unset values
        /// alike. For example, a stored -1 reads as NaN.
        /// </summary>
        private double Buchsenabstand
        {
            get { return data.Abschnittdaten[0].Abmessung[0].CompareTo(0.0) >= 0 ? data.Abschnittdaten[0].Abmessung[0] : Double.NaN; }
            set { data.Abschnittdaten[0].Abmessung[0] = value; }
        }

        /// <summary>
        /// Same negative-to-NaN rule as Buchsenabstand; the diameter is in mm, as entry 2007 shows.
        /// </summary>
        private double Durchmesser
        {
            get { return data.Abschnittdaten[0].Abmessung[1].CompareTo(0.0) >= 0 ? data.Abschnittdaten[0].Abmessung[1] : Double.NaN; }
            set { data.Abschnittdaten[0].Abmessung[1] = value; }
        }

        /// <summary>
        /// NaN here means no factor. Both export paths encode that as 0xFFFF, and both import paths
        /// turn 0xFFFF back into NaN.
        /// </summary>
        private double FaktorW2
        {
            get { return data.Abschnittdaten[0].Abmessung[2].CompareTo(0.0) >= 0 ? data.Abschnittdaten[0].Abmessung[2] : Double.NaN; }
            set { data.Abschnittdaten[0].Abmessung[2] = value; }
        }

        #endregion

        #endregion

        #region 'VARIATIONSBESONDERHEITEN'

        /// <summary>
        /// The row is chosen by socket distance: row 0 for 87.5 and above, down to row 4 below 35.
        /// The column is chosen by diameter: column 0 below 225, up to column 5 at 650 and above.
        /// AktualisiereFaktorW2 reads it only when compensators are present.
        /// </summary>
        private readonly double[][] TabelleW2 = new double[][]{
                                                new double[]{  1.25, 1.30, 1.35, 1.40, 1.45, 1.55 },
                                                new double[]{  1.30, 1.35, 1.40, 1.45, 1.50, 1.65 },
                                                new double[]{  1.35, 1.40, 1.45, 1.50, 1.55, 1.70 },
                                                new double[]{  1.35, 1.45, 1.50, 1.55, 1.60, 1.75 },
                                                new double[]{  1.40, 1.50, 1.55, 1.60, 1.65, 1.80 },
                                            };

        /// <summary>
        /// Holds the pressure unit that was in force before the last sensor selection. It starts as
        /// "mbar", matching the fallback unit that UnitOfNumber is given throughout.
        /// </summary>
        private string Einheitenmerker = "mbar";

        #endregion

        #region 'KONVERTIERUNGSFUNKTIONEN'

        /// <summary>
        /// Phase positions in the same order as time marks 0 to 2 and as the phases built by
        /// ErstellePhasenlisteAusMessdatenmarken.
        /// </summary>
        public static class Phasenindex
        {
            public const int Beruhigung = 0;
            public const int Hauptpruefung = 1;
            public const int Druckablass = 2;
        }

        /// <summary>
        /// Init runs before any property is written. Every value is then copied through the named
        /// properties, and FillPages runs last so the pages are built from the finished data.
        /// Sections beyond section 0 are not read.
        /// </summary>
        public override void ConvertFrom_RLBK4(RLBK4 spec)
        {
            #region 'SPEZIFISCHE DATEN DES PROTOKOLLS'

            Init(NORDELIX.DORREVAN.Base.Variation.RLBK4);
            data.Typ = TestType.PNM;
            data.Vorschrift = 340;

            // Only Pruefart 1 means compressor; every other value gives false.
            MitKompressor = (spec.Pruefart == 1);

            Drucksensor = spec.Sensor1;
            Erdtemperatursensor = spec.Sensor2;
            Temperatursensor2 = spec.Sensor3;

            // RLBK4 stores durations and values as longwords; Core converts them to seconds and
            // doubles.
            Ruhezeit = Core.LongwordToSeconds(spec.Beruhigungszeit);
            Pruefzeit = Core.LongwordToSeconds(spec.Pruefzeit);

            Pruefdruck = Core.LongwordToDouble(spec.Pruefdruck);
            MaxZulAbfall = Core.LongwordToDouble(spec.ZulAenderung);
            MOP = Core.LongwordToDouble(spec.Zusatzwert);
            AtmosphaerischerDruck = Core.LongwordToDouble(spec.Spezifisch1);

            // RLBK4 keeps the diameter in Wert2 and the socket distance in Wert3; export writes
            // them back to the same fields.
            SectionRLBK4 section = spec.GetAbschnitt(0);
            Durchmesser = Core.LongwordToDouble(section.Wert2);
            Buchsenabstand = Core.LongwordToDouble(section.Wert3);
            // The factor is stored in hundredths: 135 becomes 1.35, and 0xFFFF becomes NaN (no
            // factor).
            FaktorW2 = section.Spezial != 0xFFFF ? section.Spezial / 100.0 : Double.NaN;
            // Only bit 0 of the section options is read as the compensator flag.
            MitKompensatoren = ((section.Optionen & 1) > 0);

            ConvertFrom_RLBK4_Texts(spec);

            #endregion

            FillPages();
        }

        /// <summary>
        /// Resets spec and writes the RLBK4 header, then the mirror image of ConvertFrom_RLBK4. The
        /// result comes from the text conversion. Any exception is swallowed and gives false.
        /// </summary>
        public override bool ConvertTo_RLBK4(RLBK4 spec)
        {
            try
            {
                spec.Reset();

                spec.Variante = NORDELIX.DL.Specialization.Variation.RLBK4;
                spec.Typ = TestTypeRLBK4.PNM;
                spec.Verfahren = 0;

                #region 'SPEZIFISCHE DATEN DES PROTOKOLLS'

                // Written as 1 or 0, matching the import rule that only 1 means compressor.
                spec.Pruefart = (Byte)(MitKompressor ? 1 : 0);

                // RLBK4 holds sensor numbers as single bytes.
                spec.Sensor1 = (Byte)Drucksensor;
                spec.Sensor2 = (Byte)Erdtemperatursensor;
                spec.Sensor3 = (Byte)Temperatursensor2;

                // Seconds go back to longwords with the inverse of the Core calls used on import.
                spec.Beruhigungszeit = Core.SecondsToLongword(Ruhezeit);
                spec.Pruefzeit = Core.SecondsToLongword(Pruefzeit);

                spec.Pruefdruck = Core.DoubleToLongword(Pruefdruck);
                spec.ZulAenderung = Core.DoubleToLongword(MaxZulAbfall);
                spec.Zusatzwert = Core.DoubleToLongword(MOP);
                spec.Spezifisch1 = Core.DoubleToLongword(AtmosphaerischerDruck);

                // The same section 0 that import reads; it is modified and then handed back
                // through SetAbschnitt.
                SectionRLBK4 section = spec.GetAbschnitt(0);
                section.Wert2 = Core.DoubleToLongword(Durchmesser);
                section.Wert3 = Core.DoubleToLongword(Buchsenabstand);
                // A product such as 1.35 * 100.0 can land just off 135 in binary floating point;
                // rounding rather than truncating keeps it at 135. NaN or negative factors become
                // 0xFFFF, because their CompareTo(0.0) is negative.
                section.Spezial = (FaktorW2.CompareTo(0.0) >= 0) ? (UInt16)(Math.Round(FaktorW2 * 100.0)) : (UInt16)0xFFFF;
                // Writes the whole options word, so only bit 0 is ever set here.
                section.Optionen = (UInt16)(MitKompensatoren ? 1 : 0);

                // Writes the edited section back at index 0, the index it was read from.
                spec.SetAbschnitt(0, section);

                #endregion

                // Only the text conversion decides success once the numeric fields are written.
                return ConvertTo_RLBK4_Texts(TexteFuerRLBK4, spec);
            }
            catch {}

            // Reached only when an exception was caught above.
            return false;
        }

        /// <summary>
        /// Builds the general page (1000) and the leak test page (2000) for the RLBK4 variation.
        /// Unlike AddPagesAuswertung, it omits the protocol number 1001 and the result entries 2017
        /// to 2021, so their Visible query in ParamFunc reports false.
        /// </summary>
        protected override void AddPagesRLBK4()
        {
            ParamPage page;

            #region 'ALLGEMEINE SEITE'

            page = Pages.CreatePage(1000, Localization.Text(IDS.Allgemein));
            AddToPage(page, 1005);                                  //SENSORKANAL ABSOLUTDRUCK
            AddToPage(page, 1002);                                  //SENSORKANAL ERDTEMPERATUR
            AddToPage(page, 1004);                                  //SENSORKANAL ZU.TEMPERATUR
            AddToPage(page, 1003);                                  //ABSCHNITT
            AddToPage(page, 1006);                                  //WIRKSAM
            AddToPage(page, 1009);                                  //BUCHSENABSTAND
            AddToPage(page, 1007);                                  //DURCHMESSER
            AddToPage(page, 1008);                                  //FAKTOR w2
            AddToPage(page, 1010);                                  //MIT.KOMPENSATOREN
            AddToPage(page, 1011);                                  //PRÜFMEDIEN
            AddToPage(page, 1012);                                  //MESSWERTSPEICHERUNG
            AddToPage(page, 1017);                                  //METHODE
            AddToPage(page, 1013);                                  //BEWERTUNG
            #endregion

            #region 'DICHTHEITSPRÜFUNGSSEITE'

            // The leak test page groups sensors, pipe data and target parameters, each headed by a
            // category entry (2001, 2005, 2010).
            page = Pages.CreatePage(2000, Localization.Text(IDS.Dichtheitspruefung));
            AddToPage(page, 2001);                                  //SENSOREN
            AddToPage(page, 2002);                                  //ABSOLUTDRUCK
            AddToPage(page, 2003);                                  //ERDTEMPERATUR
            AddToPage(page, 2004);                                  //SENSORKANAL ZUSÄTIZLICHE TEMP.
            AddToPage(page, 2005);                                  //LEITUNGSDATEN
            AddToPage(page, 2006);                                  //M.KOMPENSATOREN
            AddToPage(page, 2007);                                  //DURCHMESSER
            AddToPage(page, 2008);                                  //BUCHSENABSTAND
            AddToPage(page, 2009);                                  //FAKTOR w2
            AddToPage(page, 2010);                                  //PARAMETERVORGABEN
            AddToPage(page, 2011);                                  //MIT KOMPRESSOR
            AddToPage(page, 2012);                                  //LUFTDRUCK
            AddToPage(page, 2013);                                  //MOP
            AddToPage(page, 2014);                                  //PRÜFDRUCK
            AddToPage(page, 2015);                                  //BERUHIGUNGSZEIT
            AddToPage(page, 2016);                                  //PRÜFZEIT
            AddToPage(page, 2022);                                  //ZUL.ABFALL

            #endregion
        }

        /// <summary>
        /// Init with the evaluation variation, then the common fields, then the protocol-specific
        /// fields. Measured values and phase times are read only when IstAuswertung holds.
        /// FillPages runs last.
        /// </summary>
        public override void ConvertFrom_NORDELIX3(ProtocolData spec)
        {
            Init(NORDELIX.DORREVAN.Base.Variation.Auswertung);

            data.Typ = TestType.PNM;
            data.Vorschrift = 340;

            ConvertFrom_NORDELIX3_Common(spec);

            Drucksensor = spec.Sensor1;
            Erdtemperatursensor = spec.Sensor2;
            Temperatursensor2 = spec.Sensor3;

            // NORDELIX3 durations are cast straight to int seconds.
            Ruhezeit = (int) spec.Hauptruhezeit;
            Pruefzeit = (int) spec.Hauptpruefzeit;
            Bewertung = spec.Hauptbewertung;

            // Test pressure index 0 holds the test pressure and index 2 holds MOP; zusatzwert 1
            // holds the air pressure.
            Pruefdruck = spec.GetPruefdruck(0);
            MaxZulAbfall = spec.GetZulaessigeAenderung(0);
            MOP = spec.GetPruefdruck(2);
            AtmosphaerischerDruck = spec.GetZusatzwert(1);

            ProtocolSectionData section = spec.GetAbschnitt(0);
            Durchmesser = section.Durchmesser1;
            // The socket distance travels in the Nennweite field, and export writes it back there.
            Buchsenabstand = section.Nennweite;
            // Values below 65535 are hundredths, so 145 becomes 1.45; 65535 means no factor and
            // becomes NaN.
            FaktorW2 = section.Spezialwert < 65535 ? (section.Spezialwert / 100.0) : Double.NaN;
            MitKompensatoren = ((section.Optionen & 1) > 0);

            if(IstAuswertung)
            {
                // Channel 4 carries the pressure readings: start value, end value and difference.
                Druckstartwert = spec.GetStartwert(4);
                Druckendwert = spec.GetEndwert(4);
                AbsoluteDruckaenderung = spec.GetDifferenzwert(4);

                // Channel 2 carries the ground temperature start and end values.
                Erdtemperaturstartwert = spec.GetStartwert(2);
                Erdtemperaturendwert = spec.GetEndwert(2);
                // The relative pressure change arrives as the start value of channel 0, the same
                // slot export writes it to.
                RelativeDruckaenderung = spec.GetStartwert(0);

                // The rest start comes from the start of phase 4; the main test start and end come
                // from phase 6.
                Ruhephase = spec.GetPhasenbeginn(4);
                Testbeginn = spec.GetPhasenbeginn(6);
                Testende = spec.GetPhasenende(6);

                ConvertFrom_NORDELIX3_PhaseLines(spec);
            }

            FillPages();
        }

        /// <summary>
        /// Resets spec and writes the common fields first; if that step reports false, nothing else
        /// is written and false is returned. An exception also gives false.
        /// </summary>
        public override bool ConvertTo_NORDELIX3(ProtocolData spec)
        {
            try
            {
                spec.Reset();

                if(ConvertTo_NORDELIX3_Common(spec))
                {
                    // OR keeps whatever option bits the common conversion already set and adds bit
                    // 0.
                    spec.Optionen |= 0x0001;

                    spec.Sensor1 = Drucksensor;
                    spec.Sensor2 = Erdtemperatursensor;
                    spec.Sensor3 = Temperatursensor2;

                    // Exactly one section, matching Abschnittmodus Single.
                    spec.Abschnittanzahl = 1;

                    ProtocolSectionData section = spec.GetAbschnitt(0);
                    section.Durchmesser1 = Durchmesser;
                    section.Nennweite = Buchsenabstand;
                    // Same hundredths encoding as the RLBK4 export: 1.45 becomes 145, and NaN or
                    // negative becomes 0xffff.
                    section.Spezialwert = (FaktorW2.CompareTo(0.0) >= 0) ? (ushort)Math.Round(FaktorW2 * 100.0) : 0xffff;
                    section.Optionen = MitKompensatoren ? (ushort)1 : (ushort)0;
                    spec.SetAbschnitt(0, section);

                    spec.Hauptruhezeit = Ruhezeit;
                    spec.Hauptpruefzeit = Pruefzeit;
                    // Bewertung is narrowed to the byte field it came from on import.
                    spec.Hauptbewertung = (byte)Bewertung;

                    spec.SetPruefdruck(0, Pruefdruck);
                    spec.SetZulaessigeAenderung(0, MaxZulAbfall);
                    spec.SetPruefdruck(2, MOP);
                    spec.SetZusatzwert(1, AtmosphaerischerDruck);

                    if(IstAuswertung)
                    {
                        spec.SetStartwert(4, Druckstartwert);
                        spec.SetEndwert(4, Druckendwert);
                        spec.SetDifferenzwert(4, AbsoluteDruckaenderung);

                        spec.SetStartwert(2, Erdtemperaturstartwert);
                        spec.SetEndwert(2, Erdtemperaturendwert);
                        spec.SetStartwert(0, RelativeDruckaenderung);

                        // Phase 0 spans the device's whole measurement range.
                        spec.SetPhasenbeginn(0, device.Messwertanfang);
                        spec.SetPhasenende(0, device.Messwertende);

                        // The rest phase runs from its own start to the test start, so phase 4
                        // ends exactly where phase 6 begins.
                        spec.SetPhasenbeginn(4, Ruhephase);
                        spec.SetPhasenende(4, Testbeginn);

                        spec.SetPhasenbeginn(6, Testbeginn);
                        spec.SetPhasenende(6, Testende);
                    }

                    // Success is reported without checking the section or phase writes
                    // individually.
                    return true;
                }
            }
            catch {}
            // Reached when the common conversion returned false or an exception was caught.
            return false;
        }

        /// <summary>
        /// Same two pages as AddPagesRLBK4, plus the protocol number 1001 and the result entries
        /// 2017 to 2021 that exist only in the evaluation variation.
        /// </summary>
        protected override void AddPagesAuswertung()
        {
            ParamPage page;

            #region 'ALLGEMEINE SEITE'

            page = Pages.CreatePage(1000, Localization.Text(IDS.Allgemein));
            AddToPage(page, 1001);                                  //PROTOKOLLNUMMER
            AddToPage(page, 1005);                                  //SENSORKANAL ABSOLUTDRUCK
            AddToPage(page, 1002);                                  //SENSORKANAL ERDTEMPERATUR
            AddToPage(page, 1004);                                  //SENSORKANAL ZU.TEMPERATUR
            AddToPage(page, 1003);                                  //ABSCHNITT
            AddToPage(page, 1006);                                  //WIRKSAM
            AddToPage(page, 1009);                                  //BUCHSENABSTAND
            AddToPage(page, 1007);                                  //DURCHMESSER
            AddToPage(page, 1008);                                  //FAKTOR w2
            AddToPage(page, 1010);                                  //MIT.KOMPENSATOREN
            AddToPage(page, 1011);                                  //PRÜFMEDIEN
            AddToPage(page, 1012);                                  //MESSWERTSPEICHERUNG
            AddToPage(page, 1017);                                  //METHODE
            AddToPage(page, 1013);                                  //BEWERTUNG

            #endregion

            #region 'DICHTHEITSPRÜFUNGSSEITE'

            page = Pages.CreatePage(2000, Localization.Text(IDS.Dichtheitspruefung));
            AddToPage(page, 2001);                                  //SENSOREN
            AddToPage(page, 2002);                                  //ABSOLUTDRUCK
            AddToPage(page, 2003);                                  //ERDTEMPERATUR
            AddToPage(page, 2004);                                  //SENSORKANAL ZUSÄTIZLICHE TEMP.
            AddToPage(page, 2005);                                  //LEITUNGSDATEN
            AddToPage(page, 2006);                                  //M.KOMPENSATOREN
            AddToPage(page, 2007);                                  //DURCHMESSER
            AddToPage(page, 2008);                                  //BUCHSENABSTAND
            AddToPage(page, 2009);                                  //FAKTOR w2
            AddToPage(page, 2010);                                  //PARAMETERVORGABEN
            AddToPage(page, 2011);                                  //MIT KOMPRESSOR
            AddToPage(page, 2012);                                  //LUFTDRUCK
            AddToPage(page, 2013);                                  //MOP
            AddToPage(page, 2014);                                  //PRÜFDRUCK
            AddToPage(page, 2015);                                  //BERUHIGUNGSZEIT
            AddToPage(page, 2016);                                  //PRÜFZEIT
            // Result entries 2017 to 2021 are handled entirely by base.ParamFunc.
            AddToPage(page, 2017);                                  //PRÜFWERTE
            AddToPage(page, 2018);                                  //GEM.DRUCKWERT
            AddToPage(page, 2019);                                  //GEM.TEMPERATURWERT
            AddToPage(page, 2020);                                  //ABS.DRUCKÄNDERUNG
            AddToPage(page, 2021);                                  //REL.DRUCKÄNDERUNG
            AddToPage(page, 2022);                                  //ZUL.ABFALL

            #endregion
        }

        #endregion

        #region 'BETRIEBSWERTE'

        /// <summary>
        /// Only a single pipe section is supported, which matches the section count of 1 written in
        /// ConvertTo_NORDELIX3.
        /// </summary>
        public override Pipe.Mode Abschnittmodus
        {
            get { return Pipe.Mode.Single; }
        }

        /// <summary>
        /// Index 0 is the rest time, index 1 the test time, and index 2 the test time with an end
        /// suffix. Any other index gives an empty string.
        /// </summary>
        public override string Zeitmarkentitel(int index)
        {
            switch (index)
            {
                case 0: return Localization.Text(IDS.Beruhigungszeit);
                case 1: return Localization.Text(IDS.Pruefzeit);
                case 2: return Localization.Text(IDS.Pruefzeit) + " (" + Localization.Text(IDS.Ende) + ")";
            }
            return "";
        }

        protected override void AktualisiereZeitmarkenverfuegbarkeit()
        {
             // The reset comes first so that only the three marks set below are available, and
             // ValidiereZeitmarkennummern then runs on the final state.
             ResetZeitmarkenverfuegbarkeit();
    
             data.Zeitmarken[0].Available = true;
             data.Zeitmarken[1].Available = true;
             data.Zeitmarken[2].Available = true;
     
             ValidiereZeitmarkennummern();
        }

        /// <summary>
        /// Takes the device's phase list if there is one, otherwise builds one from the measurement
        /// marks, otherwise has none. Every time mark is disabled first, so a mark stays disabled
        /// unless a matching phase is found. Each phase enables its own mark and only predicts the
        /// times of the later marks without enabling them.
        /// </summary>
        protected override void SuchePhasen()
        {
            #region 'HERSTELLEN VON PHASENLISTE'

            System.Collections.Generic.List<TestPhase> phasen = null;
    
            // Device phases take priority over measurement marks; with neither, phasen stays null.
            if(device.PhasenVorhanden)
                phasen = device.Phasen;
           else
           {
               if(device.MesswerteVorhanden)
                   phasen = ErstellePhasenlisteAusMessdatenmarken();
           }

            #endregion

            #region 'DEAKTIVIEREN VON ZEITMARKEN'

            // Runs even when no phases were found, so stale enabled marks never survive a search.
            for(int i=0; i<data.Zeitmarken.Count; i++)
                data.Zeitmarken[i].Enabled = false;

            #endregion

            #region 'DETERMINIEREN VON PHASENZEITEN'

            if(phasen != null)
            {
                // Negative durations are clamped to zero before being added to phase times.
                S104 dauerBeruhigung = new S104 { AsSeconds = Math.Max(0, Ruhezeit) };
                S104 dauerTest = new S104 { AsSeconds = Math.Max(0, Pruefzeit) };

                // Phases are applied in list order, so a later phase overwrites the times an
                // earlier one predicted. Example: Ruhe at t with Ruhezeit 3600 and Pruefzeit 7200
                // sets marks t, t+1h and t+3h. A following Hauptpruefung at t+65min moves marks 1
                // and 2 to t+65min and t+3h05min.
                for(int i=0; i<phasen.Count; i++)
                {
                    TestPhase phase = phasen[i];

                    switch(phase.Kind)
                    {
                        // Only mark 0 is enabled here; marks 1 and 2 get predicted times that stay
                        // disabled until their own phases appear.
                        case TestPhaseKind.Ruhe:
                                data.Zeitmarken[0].Enabled = true;
                                data.Zeitmarken[0].Time = phase.Time;

                                data.Zeitmarken[1].Time = phase.Time + dauerBeruhigung;
                                data.Zeitmarken[2].Time = phase.Time + dauerBeruhigung + dauerTest;

                                break;

                        case TestPhaseKind.Hauptpruefung:
                                data.Zeitmarken[1].Enabled = true;
                                data.Zeitmarken[1].Time = phase.Time;

                                // The predicted end is the test start plus the test time.
                                data.Zeitmarken[2].Time = phase.Time + dauerTest;

                                break;

                        // The pressure release time overrides any predicted test end and enables
                        // mark 2. Phase kinds other than these three are ignored.
                        case TestPhaseKind.Druckablass:
                                data.Zeitmarken[2].Enabled = true;
                                data.Zeitmarken[2].Time = phase.Time;

                                break;
                    }
                }

            #endregion

            }
        }

        /// <summary>
        /// Assigns phases by position: the first mark is Ruhe, the second Hauptpruefung, the third
        /// Druckablass, with Number counting from 1. A fourth or later mark is ignored. No marks
        /// give an empty list, which leaves every time mark disabled.
        /// </summary>
        private System.Collections.Generic.List<TestPhase> ErstellePhasenlisteAusMessdatenmarken()
        {
            System.Collections.Generic.List<S104> times = device.HoleMessdatenmarken();
            System.Collections.Generic.List<TestPhase> phasen = new System.Collections.Generic.List<TestPhase>();

            for(int index = 0; index < times.Count; index++)
            {
                switch (index)
                {
                    case 0: phasen.Add(new TestPhase(null) { Number = index + 1, Kind = TestPhaseKind.Ruhe, Time = times[index] }); 
                            break;
                    
                    case 1: phasen.Add(new TestPhase(null) { Number = index + 1, Kind = TestPhaseKind.Hauptpruefung, Time = times[index] }); 
                            break;
                    
                    case 2: phasen.Add(new TestPhase(null) { Number = index + 1, Kind = TestPhaseKind.Druckablass, Time = times[index] }); 
                            break;
                }
            }

            return phasen;
        }

        /// <summary>
        /// Defaults the air pressure, recomputes the rest time and w2 only when the regulation
        /// changed, then runs the result updates. The allowed drop comes last because it reads
        /// FaktorW2 and Pruefzeit.
        /// </summary>
        public override void AktualisierePruefungsvorgaben(bool VorschriftGewechselt = true)
        {
            // CompareTo ranks NaN below zero, so NaN is replaced as well as zero and negative
            // values.
            if(AtmosphaerischerDruck.CompareTo(0.0) <= 0)
                AtmosphaerischerDruck = 1013.25; //DIE 1013,25 mbar WERDEN IN DER VORSCHRIFT VORGEGEBEN.

            if(VorschriftGewechselt)
            {
                AktualisiereBeruhigungszeit();
                // w2 must be current before AktualisiereMaxZulAbfall below reads it.
                AktualisiereFaktorW2();
            }

            // These four result updates return false and change no value.
            AktualisiereGemDruckwerte();
            AktualisiereGemTemperaturwerte();

            AktualisiereAbsoluteDruckaenderung();
            AktualisiereRelativeDruckaenderung();
            AktualisiereMaxZulAbfall();
        }

        //überflüssig da keine Parameter
        protected override void AktualisierePruefungsparameter() 
        {
        }

        /// <summary>
        /// Without compensators w2 is 1.0. With them it comes from TabelleW2, or is NaN when the
        /// distance or diameter is NaN or negative, and then FaktorW2 keeps its old value. Returns
        /// true only when the stored factor changed. Example: distance 60 and diameter 400 give row
        /// 2, column 2, so w2 is 1.45.
        /// </summary>
        private bool AktualisiereFaktorW2()
        {
            double w2 = 1.0;

            if (MitKompensatoren)
            {
                try
                {
                    double abstand = Buchsenabstand;
                    double durchmesser = Durchmesser;
                    // Starting from NaN means missing dimensions, or a failure in the lookup,
                    // yield no factor instead of 1.0.
                    w2 = Double.NaN;

                    if (abstand.CompareTo(0.0) >= 0 && durchmesser.CompareTo(0.0) >= 0)
                    {
                        // Row index falls as distance grows: 60 fails the tests for 35 and 50 and
                        // passes the test for 67.5, so the row is 2. A distance of 87.5 or more
                        // gives row 0.
                        int zeile = abstand.CompareTo(35.0) < 0 ? 4 : (abstand.CompareTo(50.0) < 0 ? 3 : (abstand.CompareTo(67.5) < 0 ? 2 : (abstand.CompareTo(87.5) < 0 ? 1 : 0)));
                        // Column index grows with diameter: 400 passes only from the 450 test on,
                        // giving column 2. A diameter of 650 or more gives column 5.
                        int spalte = durchmesser.CompareTo(225.0) < 0 ? 0 : (durchmesser.CompareTo(325.0) < 0 ? 1 : (durchmesser.CompareTo(450.0) < 0 ? 2 : (durchmesser.CompareTo(550.0) < 0 ? 3 : (durchmesser.CompareTo(650.0) < 0 ? 4 : 5))));
                        w2 = TabelleW2[zeile][spalte];
                    }
                }
                catch { w2 = Double.NaN; }
            }
            bool aktualisiert = false;

            // A NaN w2 fails this test, so FaktorW2 keeps its old value and false is returned.
            if (w2.CompareTo(0.0) >= 0)
            {
                // Double.CompareTo treats two NaNs as equal, so a change from NaN to 1.45 counts
                // as an update, while NaN to NaN cannot arise here.
                aktualisiert = (w2.CompareTo(FaktorW2) != 0);
                FaktorW2 = w2;
            }
            return aktualisiert;
        }

        /// <summary>
        /// Computes the allowed drop as 0.1 * hours * fd * w2, where fd is 250 / d for diameters
        /// above 250 and 1 otherwise. A NaN or non-positive diameter or w2, or a negative test
        /// time, leaves MaxZulAbfall unchanged and returns false. Example: d 500, w2 1.45 and 86400
        /// s give 0.1 * 24 * 0.5 * 1.45 = 1.74.
        /// </summary>
        private bool AktualisiereMaxZulAbfall()
        {
            bool aktualisiert = false;

            try
            {
                double d = Durchmesser;
                double w2 = FaktorW2;
                int pha = Pruefzeit;

                if (d.CompareTo(0.0) > 0 && w2.CompareTo(0.0) > 0 && pha >= 0)
                {
                    // Seconds to hours: 86400 s become 24.0.
                    double t = (double)pha / 3600.0;
                    // Diameters above 250 scale the drop down: d 500 gives fd 0.5, while d 200
                    // gives 1.0.
                    double fd = (d.CompareTo(250.0) > 0) ? (250.0 / d) : 1.0;
                    double maz = 0.1 * t * fd * w2;
                    // The return value tells callers whether the stored value changed; the UI
                    // callers refresh entry 2022 regardless.
                    aktualisiert = (maz.CompareTo(MaxZulAbfall) != 0);
                    MaxZulAbfall = maz;
                }
            }
            catch { ;}

            return aktualisiert;
        }

        /// <summary>
        /// Rest time in seconds = (10 with compressor, else 5) * test pressure in MPa * 3600, which
        /// is 10 or 5 hours per MPa. Runs only for a positive test pressure; an exception leaves
        /// Ruhezeit unchanged and returns false. Example: 1500 mbar is 0.15 MPa, giving 5400 s with
        /// a compressor or 2700 s without.
        /// </summary>
        private bool AktualisiereBeruhigungszeit()
        {
            bool aktualisiert = false;

            try
            {
                double ___pruefdruck = Pruefdruck;

                if(___pruefdruck.CompareTo(0.0) > 0)
                {
                    // The pressure is converted from the pressure sensor's unit, falling back to
                    // mbar when the sensor names none.
                    string einheitUrsprung = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");

                    ___pruefdruck = Core.Druckumrechnung(___pruefdruck, einheitUrsprung, "MPa");

                    // Rounded to whole seconds; any hand-entered Ruhezeit is overwritten whenever
                    // this branch runs.
                    int ruhezeit = (int)Math.Round((MitKompressor ? 10.0 : 5.0) * ___pruefdruck * 3600.0);
                    aktualisiert = (ruhezeit != Ruhezeit);
                    Ruhezeit = ruhezeit;
                }
            }
            catch { ;}

            return aktualisiert;
        }

        /// <summary>
        /// Returns false without changing any value.
        /// </summary>
        private bool AktualisiereGemDruckwerte()
        {
            return(false);
        }

        /// <summary>
        /// Returns false without changing any value.
        /// </summary>
        private bool AktualisiereAbsoluteDruckaenderung()
        {
            return(false);
        }

        /// <summary>
        /// Returns false without changing any value.
        /// </summary>
        private bool AktualisiereRelativeDruckaenderung()
        {
            return(false);
        }

        /// <summary>
        /// Returns false without changing any value.
        /// </summary>
        private bool AktualisiereGemTemperaturwerte()
        {
            return(false);
        }
        #endregion

        #region 'PARAMETER-FUNKTION'

        /// <summary>
        /// Dispatches on the entry ID, then on the requested function, and forwards any ID or
        /// function not handled here to base.ParamFunc. Set stores the input. Consequence
        /// recomputes dependent values and refreshes their entries with UpdateEntry. Since nothing
        /// follows the outer switch, the return and break endings have the same effect.
        /// </summary>
        public override void ParamFunc(ParamArgs args)
        {
            int id = args.ID;

            switch (id)
            {
                #region 'VERFAHREN'

                // Only the title of entry 1017 differs here; everything else about it comes from
                // the base class.
                case 1017:
                    {
                        switch (args.Func)
                        {
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.Pruefmedium); return; }
                            default: { base.ParamFunc(args); return; }
                        }
                    }

                #endregion

                #region 'DICHTHEITSPRÜFUNG'

                // Category headers are never editable and are visible only when the current page
                // set contains their ID.
                case 2001: //ÜBERSCHRIFT SENSOREN
                    {
                        switch (args.Func)
                        {
                            case PFCT.Type: { args.Type = ParamType.Category; return; }
                            // Pages.Contains is the visibility rule for most entries, so entries
                            // left off the RLBK4 pages stay hidden there.
                            case PFCT.Visible: { args.StateVal = Pages.Contains(args.ID); return; }
                            case PFCT.Editable: { args.StateVal = false; return; }
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.Sensoren); return; }
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                // The UI works with positions in device.Sensoren.Titles, while Drucksensor stores
                // a sensor number; Get and Set translate between the two.
                case 2002: //EINGABE SENSORKANAL ABSOLUTDRUCK
                    {
                        switch (args.Func)
                        {
                            case PFCT.Type: { args.Type = ParamType.FixedList; break; }
                            case PFCT.Visible: { args.StateVal = Pages.Contains(args.ID); break; }
                            case PFCT.Editable: { args.StateVal = true; break; }
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.Absolutdruck); break; }
                            case PFCT.Detail: { args.TextVal = device.Sensoren.TitleOfNumber(Drucksensor); break; }
                            case PFCT.Options: { args.Options = device.Sensoren.Titles; break; }
                            case PFCT.Get: { args.IntVal = device.Sensoren.IndexOfNumber(Drucksensor); break; }
                            // The unit of the current sensor is noted here before the new sensor
                            // is taken over. Consequence only
                            // converts pressures when it differs from Einheitenmerker, which is
                            // why this assignment matters for the conversion.
                            case PFCT.Set: { Einheitenmerker = device.Sensoren.UnitOfNumber(Drucksensor, "mbar"); Drucksensor = device.Sensoren.NumberOfIndex(args.IntVal); break; }
                            // Compares the unit remembered at Set with the new sensor's unit,
                            // ignoring case. Only when they differ are Pruefdruck and MOP
                            // converted from the old unit to the new one and entries 2014 and 2013
                            // refreshed.
                            case PFCT.Consequence: 
                                {
                                    string quelle = Einheitenmerker;
                                    string ziel = device.Sensoren.UnitOfNumber(Drucksensor, "mbar");

                                    if(String.Compare(quelle, ziel, true) != 0)
                                    {
                                        // Updating the remembered unit before converting means a
                                        // second Consequence without a new Set finds equal units
                                        // and does not convert again.
                                        Einheitenmerker = ziel;

                                        Pruefdruck = Core.Druckumrechnung(Pruefdruck, quelle, ziel); //PRÜFDRUCK
                                        UpdateEntry(2014);

                                        MOP = Core.Druckumrechnung(MOP, quelle, ziel); //MOP
                                        UpdateEntry(2013);
                                    }

                                    #region 'DIE AUSWERTUNGEN AKTUALISIEREN, WEIL SIE VOM DRUCK ABHÄNGIG SIND'

                                    // Result entries exist only in the evaluation variation, so
                                    // they are recomputed and refreshed only there.
                                    if (data.Variante == NORDELIX.DORREVAN.Base.Variation.Auswertung)
                                    {
                                        AktualisiereGemDruckwerte();
                                        UpdateEntry(2018); //GEMITTELTE DRUCKWERTE

                                        AktualisiereAbsoluteDruckaenderung();
                                        UpdateEntry(2020); //ABSOLUTE DRUCKÄNDERUNG

                                        AktualisiereRelativeDruckaenderung();
                                        UpdateEntry(2021); //RELATIVE DRUCKÄNDERUNG
                                    }

                                    #endregion

                                    break; 
                                }
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                // Same index and number translation as the pressure sensor, but a change does not
                // convert any stored values.
                case 2003: //EINGABE SENSORKANAL ERDTEMPERATUR
                    {
                        switch (args.Func)
                        {
                            case PFCT.Type: { args.Type = ParamType.FixedList; break; }
                            case PFCT.Visible: { args.StateVal = Pages.Contains(args.ID); break; }
                            case PFCT.Editable: { args.StateVal = true; break; }
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.Erdtemperatur); break; }
                            case PFCT.Detail: { args.TextVal = device.Sensoren.TitleOfNumber(Erdtemperatursensor); break; }
                            case PFCT.Options: { args.Options = device.Sensoren.Titles; break; }
                            case PFCT.Get: { args.IntVal = device.Sensoren.IndexOfNumber(Erdtemperatursensor); break; }
                            case PFCT.Set: { Erdtemperatursensor = device.Sensoren.NumberOfIndex(args.IntVal); break; }
                            case PFCT.Consequence:
                                {
                                    #region 'DIE AUSWERTUNGEN AKTUALISIEREN, WEIL SIE VOM TEMPERATUR ABHÄNGIG SIND'
                                    
                                    // The temperature feeds the averaged temperatures and the
                                    // relative pressure change, so both are refreshed in the
                                    // evaluation variation.
                                    if(data.Variante == NORDELIX.DORREVAN.Base.Variation.Auswertung)
                                    {
                                        AktualisiereGemTemperaturwerte();
                                        UpdateEntry(2019); //GEMITTELTE TEMPERATURWERTE

                                        AktualisiereRelativeDruckaenderung();
                                        UpdateEntry(2021); //RELATIVE DRUCKÄNDERUNG
                                    }

                                    #endregion
                                    break;
                                }
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                // No Consequence case: choosing the additional temperature sensor triggers no
                // recalculation here.
                case 2004: //EINGABE SENSORKANAL ZUSÄTZLICHE TEMPERATUR
                    {
                        switch (args.Func)
                        {
                            case PFCT.Type: { args.Type = ParamType.FixedList; break; }
                            case PFCT.Visible: { args.StateVal = Pages.Contains(args.ID); break; }
                            case PFCT.Editable: { args.StateVal = true; break; }
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.ZusaetzlicheTemperatur); break; }
                            case PFCT.Detail: { args.TextVal = device.Sensoren.TitleOfNumber(Temperatursensor2); break; }
                            case PFCT.Options: { args.Options = device.Sensoren.Titles; break; }
                            case PFCT.Get: { args.IntVal = device.Sensoren.IndexOfNumber(Temperatursensor2); break; }
                            case PFCT.Set: { Temperatursensor2 = device.Sensoren.NumberOfIndex(args.IntVal); break; }
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                case 2005: //ÜBERSCHRIFT LEITUNGSDATEN
                    {
                        switch (args.Func)
                        {
                            case PFCT.Type: { args.Type = ParamType.Category; return; }
                            case PFCT.Visible: { args.StateVal = Pages.Contains(args.ID); return; }
                            case PFCT.Editable: { args.StateVal = false; return; }
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.Leitungsdaten); return; }
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                // Toggling compensators switches w2 between the table value and 1.0, which changes
                // the allowed drop. The whole page 2000 is refreshed because the visibility of
                // 2008 and the editability of 2009 depend on this flag.
                case 2006: //M.KOMPENSATOREN
                    {
                        switch (args.Func)
                        {
                            case PFCT.Type: { args.Type = ParamType.State; break; }
                            case PFCT.Visible: { args.StateVal = Pages.Contains(args.ID); break; }
                            case PFCT.Editable: { args.StateVal = true; break; }
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.MitKompensatoren); break; }
                            case PFCT.Get: { args.StateVal = MitKompensatoren; break; }
                            case PFCT.Set: { MitKompensatoren = args.StateVal; break; }
                            case PFCT.Consequence: 
                                {
                                    // Entry 2009 is refreshed only when w2 actually changed, while
                                    // entry 2022 is refreshed in every case.
                                    if(AktualisiereFaktorW2()) //ERGEBNIS-KONSEQUENZ DURCH FAKTOR w2.
                                        UpdateEntry(2009);

                                    AktualisiereMaxZulAbfall(); //ERGEBNIS-KONSEQUENZ DURCH ZUL.ABFALL
                                    UpdateEntry(2022);

                                    UpdatePage(2000);
                                    break; 
                                }
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                // The diameter is entered in whole millimetres (0 digits) and selects the
                // TabelleW2 column and the fd term of the allowed drop.
                case 2007: //EINGABE DURCHMESSER
                    {
                        switch (args.Func)
                        {
                            case PFCT.Type: { args.Type = ParamType.Float; break; }
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.Durchmesser) + " (DN)"; break; }
                            case PFCT.Detail: { args.TextVal = FloatAsDetail(args.ID); break; }
                            case PFCT.Digits: { args.IntVal = 0; break; }
                            case PFCT.Unit: { args.TextVal = "mm"; break; }
                            case PFCT.Visible: { args.StateVal = Pages.Contains(args.ID); break; }
                            case PFCT.Editable: { args.StateVal = true; break; }
                            case PFCT.Get: { args.FloatVal = Durchmesser; break; }
                            case PFCT.Set: { Durchmesser = args.FloatVal; break; }
                            case PFCT.Consequence:
                                {
                                    // A new diameter can move w2 to another column and always
                                    // enters the allowed drop, so both are recomputed in that
                                    // order.
                                    if(AktualisiereFaktorW2()) //ERGEBNIS-KONSEQUENZ DURCH FAKTOR w2.
                                        UpdateEntry(2009);
                         
                                    AktualisiereMaxZulAbfall(); //ERGEBNIS-KONSEQUENZ DURCH ZUL.ABFALL
                                    UpdateEntry(2022);

                                    break;
                                }
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                // The socket distance is shown only with compensators, because only then does it
                // select a TabelleW2 row.
                case 2008: //EINGABE BUCHSENABSTAND
                    {
                        switch (args.Func)
                        {
                            case PFCT.Type: { args.Type = ParamType.Float; break; }
                            case PFCT.Visible: { args.StateVal = Pages.Contains(args.ID) && MitKompensatoren; break; }
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.Buchsenabstand) + " (DN)"; break; }
                            case PFCT.Detail: { args.TextVal = FloatAsDetail(args.ID); break; }
                            case PFCT.Digits: { args.IntVal = 0; break; }
                            case PFCT.Unit: { args.TextVal = "m"; break; }
                            case PFCT.Editable: { args.StateVal = true; break; }
                            case PFCT.Get: { args.FloatVal = Buchsenabstand; break; }
                            case PFCT.Set: { Buchsenabstand = args.FloatVal; break; }
                            case PFCT.Consequence:
                            {
                                // The distance changes the allowed drop only through w2, but the
                                // drop is recomputed even when w2 stayed the same.
                                if (AktualisiereFaktorW2()) //ERGEBNIS-KONSEQUENZ DURCH FAKTOR w2.
                                    UpdateEntry(2009);

                                AktualisiereMaxZulAbfall(); //ERGEBNIS-KONSEQUENZ DURCH ZUL. ABFALL
                                UpdateEntry(2022);

                                break;
                            }
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                // w2 can be entered by hand only with compensators. A hand-entered value is
                // replaced on the next change of diameter, distance or compensator flag, whenever
                // the lookup yields a valid factor.
                case 2009: //EINGABE FAKTOR w2
                    {
                        switch (args.Func)
                        {
                            case PFCT.Type: { args.Type = ParamType.Float; break; }
                            case PFCT.Visible: { args.StateVal = Pages.Contains(args.ID); break; }
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.Faktor) + " (w2)"; break; }
                            case PFCT.Detail: { args.TextVal = FloatAsDetail(args.ID); break; }
                            case PFCT.Digits: { args.IntVal = 2; break; }
                            case PFCT.Unit: { args.TextVal = ""; break; }
                            case PFCT.Editable: { args.StateVal = MitKompensatoren; break; }
                            case PFCT.Get: { args.FloatVal = FaktorW2; break; }
                            case PFCT.Set: { FaktorW2 = args.FloatVal; break; }
                            case PFCT.Consequence:
                                {
                                    // The allowed drop is proportional to w2, so it is recomputed
                                    // right after each edit.
                                    AktualisiereMaxZulAbfall(); //EINLÄSSE IN DIE ZULÄSSIGE ABFALLERGÄNZUNG, WEIL ER PROP. Zu w2 IST.
                                    UpdateEntry(2022);
                                    break; 
                                }
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                case 2010: //ÜBERSCHRIFT PARAMETERVORGABE
                    {
                        switch (args.Func)
                        {
                            case PFCT.Type: { args.Type = ParamType.Category; return; }
                            case PFCT.Visible: { args.StateVal = Pages.Contains(args.ID); return; }
                            case PFCT.Editable: { args.StateVal = false; return; }
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.Parameter); return; }
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                // The compressor flag switches the rest time factor between 10 and 5 hours per
                // MPa.
                case 2011: //EINGABE PRÜFMEDIUM MIT KOMPRESSOR
                    {
                        switch (args.Func)
                        {
                            case PFCT.Type: { args.Type = ParamType.State; break; }
                            case PFCT.Visible: { args.StateVal = Pages.Contains(args.ID); break; }
                            case PFCT.Editable: { args.StateVal = true; break; }
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.MitKompressor); break; }
                            case PFCT.Get: { args.StateVal = MitKompressor; break; }
                            case PFCT.Set: { MitKompressor = args.StateVal; break; }
                            case PFCT.Consequence:
                                {
                                    // Entry 2015 is refreshed only when the recomputed rest time
                                    // differs from the stored one.
                                    if (AktualisiereBeruhigungszeit()) //KONSEQUENZ DURCH BERUHIGUNGSZEIT.
                                        UpdateEntry(2015);

                                    break;
                                }
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                // The air pressure has a fixed mbar unit and no Consequence case, so editing it
                // triggers no recalculation here.
                case 2012: //EINGABE LUFTDRUCK
                    {
                        switch (args.Func)
                        {
                            case PFCT.Type: { args.Type = ParamType.Float; break; }
                            case PFCT.Visible: { args.StateVal = Pages.Contains(args.ID); break; }
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.Luftdruck); break; }
                            case PFCT.Detail: { args.TextVal = FloatAsDetail(args.ID); break; }
                            case PFCT.Digits: { args.IntVal = -1; break; }
                            case PFCT.Unit: { args.TextVal = "mbar"; break; }
                            case PFCT.Editable: { args.StateVal = true; break; }
                            case PFCT.Get: { args.FloatVal = AtmosphaerischerDruck; break; }
                            case PFCT.Set: { AtmosphaerischerDruck = args.FloatVal; break; }
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                // Unlike air pressure, MOP takes its digits and unit from the pressure sensor,
                // with -1 and mbar as the fallbacks.
                case 2013: //EINGABE MOP
                    {
                        switch (args.Func)
                        {
                            case PFCT.Type: { args.Type = ParamType.Float; break; }
                            case PFCT.Visible: { args.StateVal = Pages.Contains(args.ID); break; }
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.MaximalerBetriebsdruck); break; }
                            case PFCT.Detail: { args.TextVal = FloatAsDetail(args.ID); break; }
                            case PFCT.Digits: { args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1); break; }
                            // MOP and test pressure are shown in the pressure sensor's unit, with
                            // mbar as the fallback.
                            case PFCT.Unit: { args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "mbar"); break; }
                            case PFCT.Editable: { args.StateVal = true; break; }
                            case PFCT.Get: { args.FloatVal = MOP; break; }
                            case PFCT.Set: { MOP = args.FloatVal; break; }
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                // Same unit and digit rules as MOP. Its Consequence recomputes the rest time,
                // which depends on the test pressure.
                case 2014: //EINGABE PRÜFDRUCK
                    {
                        switch (args.Func)
                        {
                            case PFCT.Type: { args.Type = ParamType.Float; break; }
                            case PFCT.Visible: { args.StateVal = Pages.Contains(args.ID); break; }
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.Pruefdruck); break; }
                            case PFCT.Detail: { args.TextVal = FloatAsDetail(args.ID); break; }
                            case PFCT.Digits: { args.IntVal = device.Sensoren.DigitsOfNumber(Drucksensor, -1); break; }
                            case PFCT.Unit: { args.TextVal = device.Sensoren.UnitOfNumber(Drucksensor, "mbar"); break; }
                            case PFCT.Editable: { args.StateVal = true; break; }
                            case PFCT.Get: { args.FloatVal = Pruefdruck; break; }
                            case PFCT.Set: { Pruefdruck = args.FloatVal; break; }
                            case PFCT.Consequence:
                                {
                                    if (AktualisiereBeruhigungszeit())  //KONSEQUENZ DURCH BERUHIGUNGSZEIT.
                                        UpdateEntry(2015);

                                    break;
                                }
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                // Entered as a duration in seconds and shown as hhh:mm:ss. A hand-entered value is
                // overwritten when the test pressure or the compressor flag changes while the test
                // pressure is positive.
                case 2015: //EINGABE BERUHIGUNGSZEIT
                    {
                        switch (args.Func)
                        {
                            case PFCT.Type: { args.Type = ParamType.Duration; break; }
                            case PFCT.Visible: { args.StateVal = Pages.Contains(args.ID); break; }
                            case PFCT.Editable: { args.StateVal = true; break; }
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.Beruhigungszeit); break; }
                            case PFCT.Unit: { args.TextVal = "hhh:mm:ss"; break; }
                            case PFCT.Digits: { args.IntVal = 3; break; }
                            case PFCT.Detail: { args.TextVal = Text.SecondsToStr(Ruhezeit, TimeFormat.hhhmmss); break; }
                            case PFCT.Get: { args.IntVal = Ruhezeit; break; }
                            case PFCT.Set: { Ruhezeit = args.IntVal; break; }
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                // A change of test time recomputes the allowed drop, which is proportional to the
                // test time in hours.
                case 2016: //EINGABE PRUEFZEIT
                    {
                        switch (args.Func)
                        {
                            case PFCT.Type: { args.Type = ParamType.Duration; break; }
                            case PFCT.Visible: { args.StateVal = Pages.Contains(args.ID); break; }
                            case PFCT.Editable: { args.StateVal = true; break; }
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.Pruefzeit); break; }
                            case PFCT.Unit: { args.TextVal = "hhh:mm:ss"; break; }
                            case PFCT.Digits: { args.IntVal = 3; break; }
                            case PFCT.Detail: { args.TextVal = Text.SecondsToStr(Pruefzeit, TimeFormat.hhhmmss); break; }
                            case PFCT.Get: { args.IntVal = Pruefzeit; break; }
                            case PFCT.Set: { Pruefzeit = args.IntVal; break; }
                            case PFCT.Consequence:
                                {
                                    AktualisiereMaxZulAbfall(); //EINLÄSSE IN DIE ZULÄSSIGE ABFALLERGÄNZUNG, WEIL ER PROP. Zu Prüfzeit IST.
                                    UpdateEntry(2022);
                                    break; 
                                }
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                // Entries 2017 to 2021 are fully handled by base.ParamFunc.
                case 2017: //ÜBERSCHRIFT PRUEFWERTE
                    {
                        switch (args.Func)
                        {
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                case 2018: //EINGABE GEM.DRUCKWERT
                    {
                        switch (args.Func)
                        {
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                case 2019: //EINGABE GEM.TEMPERATURWERTE
                    {
                        switch (args.Func)
                        {
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                case 2020: //EINGABE ABS.DRUCKÄNDERUNG
                    {
                        switch (args.Func)
                        {
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                case 2021: //AUSGABE REL.DRUCKÄNDERUNG
                    {
                        switch (args.Func)
                        {
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }
                // The allowed drop can be edited, but the next change of diameter, distance,
                // compensator flag, w2 or test time recomputes it whenever its inputs are valid.
                case 2022: //EINGABE ZUL.ABFALL
                    {
                        switch (args.Func)
                        {
                            case PFCT.Type: { args.Type = ParamType.Float; break; }
                            case PFCT.Visible: { args.StateVal = Pages.Contains(args.ID); break; }
                            case PFCT.Title: { args.TextVal = Localization.Text(IDS.ZulaessigeDruckaenderung); break; }
                            case PFCT.Detail: { args.TextVal = FloatAsDetail(args.ID); break; }
                            case PFCT.Digits: { args.IntVal = 3; break; }
                            case PFCT.Unit: { args.TextVal = "%"; break; }
                            case PFCT.Editable: { args.StateVal = true; break; }
                            case PFCT.Get: { args.FloatVal = MaxZulAbfall; break; }
                            case PFCT.Set: { MaxZulAbfall = args.FloatVal; break; }
                            default: { base.ParamFunc(args); break; }
                        }
                        break;
                    }

                #endregion


                // IDs not listed here, including the general page entries other than 1017, are
                // answered entirely by the base class.
                default: { base.ParamFunc(args); break; }
            }
        }
        #endregion
    }
}

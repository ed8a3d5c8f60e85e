/*
 * Models one pipe section for a W400 test. Length, outer diameter and wall thickness live in
 * `Data.Abmessung[0..2]` and the material index in `Data.Werte[0].Index`. The inner diameter is
 * never stored: it is derived from the outer diameter minus twice the wall thickness, or from the
 * material's SDR when no wall thickness is set. That derived value drives the volume and the
 * lookups into the test-default tables. Three record formats are read and written, and each
 * carries the inner diameter, so every loader sets wall thickness and material first and then
 * rebuilds the outer diameter from it. `ParamFunc` exposes parameters 3101 to 3106 to the
 * parameter UI and tells the protocol after each edit.
 */
namespace NORDELIX.DORREVAN.W400
{
    using NORDELIX.Params;
    using NORDELIX.DORREVAN.Pipe;
    using NORDELIX.Sys;
    using System;

    public class Section : Pipe.Section
    {
        /// <summary>
        /// Every Consequence handler uses the null-conditional call, so while this is unset, edits
        /// change the section without notifying any protocol.
        /// </summary>
        public Protocol Protokoll;
        private readonly TabelleMindestdruckabfall tabelleMindestdruckabfall;
        private readonly TabelleMaterialien tabelleMaterialien;
        private readonly TabelleKennwerte tabelleKennwerte;
        private readonly TabelleWasservolumen tabelleWasservolumen;
        /// <summary>
        /// Kept in step with the material through the materials table and written to the RLBK
        /// formats clamped to at least 105; `ProtocolSectionData` receives it unclamped.
        /// </summary>
        private ushort faktor;

        public Section(Pipe.Data data)
          : base(data)
        {
            this.tabelleMindestdruckabfall = new TabelleMindestdruckabfall();
            this.tabelleMaterialien = new TabelleMaterialien();
            this.tabelleKennwerte = new TabelleKennwerte();
            this.tabelleWasservolumen = new TabelleWasservolumen();
        }

        /// <summary>
        /// The section counts only when it is marked used and its length is above zero; a NaN
        /// length also fails, because `double.CompareTo` orders NaN below every number.
        /// </summary>
        public bool Beruecksichtigen => this.Data.Benutzt && this.Laenge.CompareTo(0.0) > 0;

        /// <summary>
        /// Rounded to whole metres on both get and set, so 12.6 is stored as 13.
        /// </summary>
        public override double Laenge
        {
            get => (double)Math.Round(this.Data.Abmessung[0]);
            set => this.Data.Abmessung[0] = Math.Round(value);
        }

        /// <summary>
        /// Held in whole millimetres, which also bounds how precisely the inner diameter can be set
        /// through its setter.
        /// </summary>
        public double Aussendurchmesser
        {
            get => (double)Math.Round(this.Data.Abmessung[1]);
            set => this.Data.Abmessung[1] = Math.Round(value);
        }

        /// <summary>
        /// Held to two decimals, for example 3.456 becomes 3.46.
        /// </summary>
        public double Wanddicke
        {
            get => (double)Math.Round(this.Data.Abmessung[2], 2);
            set => this.Data.Abmessung[2] = Math.Round(value, 2);
        }

        /// <summary>
        /// Setting the index also recomputes `faktor` from the materials table, which receives the
        /// new index and the current factor.
        /// </summary>
        public int Materialindex
        {
            get => this.Data.Werte[0].Index;
            set
            {
                this.Data.Werte[0].Index = value;
                this.faktor = this.tabelleMaterialien.Faktor(value, this.faktor);
            }
        }

        /// <summary>
        /// Returns null for any index outside the table, negative ones included.
        /// </summary>
        public Material Material => this.Materialindex >= 0 && this.Materialindex < this.tabelleMaterialien.Eintraege.Count ? this.tabelleMaterialien.Eintraege[this.Materialindex] : (Material)null;

        /// <summary>
        /// Without a table entry, a positive index is shown as its digits, for example 7 becomes
        /// "7" when the table has five entries; zero or negative gives an empty string.
        /// </summary>
        public string Materialname
        {
            get
            {
                Material material = this.Material;
                return material != null ? material.Name : (this.Materialindex > 0 ? this.Materialindex.ToString() : "");
            }
        }

        /// <summary>
        /// Recomputed on every read. The setter goes through the outer-diameter setter, which
        /// rounds to whole millimetres: with a wall of 2.5, setting 100.3 gives an outer diameter
        /// of 105.3, stored as 105, so the read-back is 100.0.
        /// </summary>
        public double Innendurchmesser
        {
            get => this.BerechneIDausOD(this.Aussendurchmesser, this.Wanddicke, this.tabelleMaterialien.SDR(this.Materialindex, double.NaN));
            set => this.Aussendurchmesser = this.BerechneODausID(value, this.Wanddicke, this.tabelleMaterialien.SDR(this.Materialindex, double.NaN));
        }

        /// <summary>
        /// Produces text such as "12 m / Ø 110 mm", with "-" in place of any part that is not
        /// positive.
        /// </summary>
        public override string Abmessungstext => (Core.IsPositiveFloat(this.Laenge, false) ? this.Laenge.ToString("F0") + " m" : "-") + " / " + (Core.IsPositiveFloat(this.Aussendurchmesser, false) ? "Ø " + this.Aussendurchmesser.ToString("F0") + " mm" : "-");

        /// <summary>
        /// Wall thickness takes precedence over SDR, and SDR is used only when it is at least 2.
        /// For example, an outer diameter of 110 with no wall thickness and SDR 11 gives 110 × (1 −
        /// 2/11) = 90. A non-positive outer diameter is passed through unchanged apart from
        /// rounding to two decimals.
        /// </summary>
        private double BerechneIDausOD(double od, double wanddicke, double sdr)
        {
            double num = od;
            if (Core.IsPositiveFloat(num, true))
            {
                if (Core.IsPositiveFloat(wanddicke, true))
                    num -= 2.0 * wanddicke;
                else if (Core.IsPositiveFloat(sdr, true) && sdr.CompareTo(2.0) >= 0)
                    num *= 1.0 - 2.0 / sdr;
            }
            return Math.Round(num, 2);
        }

        /// <summary>
        /// Inverse of `BerechneIDausOD`, for example an inner diameter of 90 with SDR 11 gives 90 /
        /// (9/11) = 110. The result is left unrounded here; the `Aussendurchmesser` setter rounds
        /// it when it is stored.
        /// </summary>
        private double BerechneODausID(double id, double wanddicke, double sdr)
        {
            double num = id;
            if (Core.IsPositiveFloat(num, true))
            {
                if (Core.IsPositiveFloat(wanddicke, true))
                    num += 2.0 * wanddicke;
                else if (Core.IsPositiveFloat(sdr, true) && sdr.CompareTo(2.0) >= 0)
                    num /= 1.0 - 2.0 / sdr;
            }
            return num;
        }

        /// <summary>
        /// Computes volume in cubic metres as π/4 × (inner diameter in m)² × length in m. For
        /// example, 100 mm over 50 m gives 0.7854 × 0.01 × 50 ≈ 0.393. A non-positive length or
        /// diameter counts as 0.
        /// </summary>
        public override double BerechneVolumen()
        {
            // Reset first so that an exception caught below leaves NaN rather than a stale value.
            this.Volumen = double.NaN;
            try
            {
                double num1 = Core.IsPositiveFloat(this.Laenge, true) ? this.Laenge : 0.0;
                double num2 = Core.IsPositiveFloat(this.Innendurchmesser, true) ? this.Innendurchmesser / 1000.0 : 0.0;
                this.Volumen = 0.78539816339744828 * num2 * num2 * num1;
            }
            catch
            {
            }
            return this.Volumen;
        }

        /// <summary>
        /// The minimum pressure drop is looked up by inner diameter only.
        /// </summary>
        public double Mindestdruckabfall() => this.tabelleMindestdruckabfall.Vorgabe(this.Innendurchmesser);

        public double Druckabsenkung() => this.tabelleMaterialien.Druckabsenkung(this.Materialindex, double.NaN);

        /// <summary>
        /// The test-duration defaults are keyed by both material and inner diameter, so they change
        /// when either the wall thickness or the SDR changes.
        /// </summary>
        public int Vorpruefungsdauervorgabe() => this.tabelleKennwerte.Vorpruefungsdauervorgabe(this.Materialindex, this.Innendurchmesser);

        public int Hauptpruefungsdauervorgabe() => this.tabelleKennwerte.Hauptpruefungsdauervorgabe(this.Materialindex, this.Innendurchmesser);

        /// <summary>
        /// Unlike the other lookups, the water volume table is keyed by the outer diameter.
        /// </summary>
        public double GerechnetesWasservolumen() => this.tabelleWasservolumen.Wasservolumen(this.Materialindex, this.Aussendurchmesser);

        public double Hauptpruefungsdruckverlustkennwert(double pruefdruck) => this.tabelleKennwerte.Hauptpruefungsdruckverlust(this.Materialindex, pruefdruck);

        /// <summary>
        /// Order matters: wall thickness and material must be set before the outer diameter is
        /// rebuilt, because `BerechneODausID` reads both. `faktor` is recomputed a second time here
        /// with 105 as the table's second argument, replacing the value the `Materialindex` setter
        /// produced. The section is marked used when the length is positive.
        /// </summary>
        public void ConvertFrom(double laenge, double id, double dicke, double emodul)
        {
            this.Benutzt = laenge.CompareTo(0.0) > 0;
            this.Laenge = laenge;
            this.Wanddicke = dicke;
            this.Materialindex = (int)Math.Round(emodul);
            this.faktor = this.tabelleMaterialien.Faktor(this.Materialindex, (ushort)105);
            this.Aussendurchmesser = this.BerechneODausID(id, this.Wanddicke, this.tabelleMaterialien.SDR(this.Materialindex, double.NaN));
            this.BerechneVolumen();
        }

        /// <summary>
        /// This record stores tenths. A `Laenge` of 126 becomes 12.6 and is stored as 13 m.
        /// `Benutzt` is taken from the rounded length, so a `Laenge` of 4 becomes 0.4, rounds to 0,
        /// and leaves the section unused.
        /// </summary>
        public void ConvertFrom(DL.Specialization.SectionRLBK2_W400 pipe)
        {
            this.Laenge = (double)pipe.Laenge / 10.0;
            this.Benutzt = this.Laenge.CompareTo(0.0) > 0;
            this.Wanddicke = (double)pipe.Dicke / 10.0;
            this.Materialindex = (int)pipe.E_Modul;
            this.faktor = this.tabelleMaterialien.Faktor(this.Materialindex, pipe.Faktor);
            this.Aussendurchmesser = this.BerechneODausID((double)pipe.ID_DN / 10.0, this.Wanddicke, this.tabelleMaterialien.SDR(this.Materialindex, double.NaN));
            this.BerechneVolumen();
        }

        /// <summary>
        /// Writes tenths again, so an inner diameter of 90.0 becomes 900. An unused section writes
        /// length 0, a negative material index writes 0, and the factor is raised to at least 105.
        /// </summary>
        public void ConvertTo(DL.Specialization.SectionRLBK2_W400 pipe)
        {
            pipe.Laenge = (uint)(int)(this.Benutzt && this.Laenge.CompareTo(0.0) > 0 ? (uint)Math.Round(this.Laenge * 10.0) : 0U);
            pipe.ID_DN = (ushort)(this.Innendurchmesser.CompareTo(0.0) > 0 ? Math.Round(this.Innendurchmesser * 10.0) : 0.0);
            pipe.Dicke = (ushort)(this.Wanddicke.CompareTo(0.0) > 0 ? Math.Round(this.Wanddicke * 10.0) : 0.0);
            pipe.E_Modul = (uint)(this.Materialindex >= 0 ? this.Materialindex : 0);
            pipe.Faktor = (byte)(this.faktor >= (ushort)105 ? (uint)this.faktor : 105U);
        }

        /// <summary>
        /// Bit 128 of `Optionen` is the used flag, and values arrive as longwords: `Wert1` is
        /// length, `Wert2` inner diameter, `Wert3` material and `Wert4` wall thickness. `faktor` is
        /// taken from `Spezial` before the material is set, so the table recomputes it with that
        /// stored value as its second argument.
        /// </summary>
        public override void ConvertFrom(DL.Specialization.SectionRLBK4 pipe)
        {
            this.Benutzt = ((int)pipe.Optionen & 128) > 0;
            this.Laenge = DORREVAN.Core.LongwordToDouble(pipe.Wert1);
            this.Wanddicke = DORREVAN.Core.LongwordToDouble(pipe.Wert4);
            this.faktor = pipe.Spezial;
            this.Materialindex = (int)Math.Round(DORREVAN.Core.LongwordToDouble(pipe.Wert3));
            this.Aussendurchmesser = this.BerechneODausID(DORREVAN.Core.LongwordToDouble(pipe.Wert2), this.Wanddicke, this.tabelleMaterialien.SDR(this.Materialindex, double.NaN));
            this.BerechneVolumen();
        }

        /// <summary>
        /// `Optionen` is rebuilt from the used flag alone, so any other bits the record held are
        /// cleared.
        /// </summary>
        public override void ConvertTo(DL.Specialization.SectionRLBK4 pipe)
        {
            pipe.Optionen = (ushort)(this.Benutzt ? 128 : 0);
            pipe.Spezial = this.faktor >= (ushort)105 ? this.faktor : (ushort)105;
            pipe.Wert1 = DORREVAN.Core.DoubleToLongword(this.Laenge);
            pipe.Wert2 = DORREVAN.Core.DoubleToLongword(this.Innendurchmesser);
            pipe.Wert4 = DORREVAN.Core.DoubleToLongword(this.Wanddicke);
            pipe.Wert3 = DORREVAN.Core.DoubleToLongword((double)this.Materialindex);
        }

        /// <summary>
        /// The factor is restored before the material so the `Materialindex` setter passes the
        /// stored value to the table; the outer diameter is then rebuilt from the stored inner
        /// diameter.
        /// </summary>
        public override void ConvertFrom(DL.NORDELIX3.ProtocolSectionData pipe)
        {
            this.Benutzt = ((int)pipe.Optionen & 128) > 0;
            this.faktor = (ushort)Math.Round(pipe.Spezialwert);
            this.Materialindex = pipe.Material;
            this.Laenge = pipe.Laenge;
            this.Wanddicke = pipe.Wanddicke;
            this.Aussendurchmesser = this.BerechneODausID(pipe.Innendurchmesser, this.Wanddicke, this.tabelleMaterialien.SDR(this.Materialindex, double.NaN));
            this.BerechneVolumen();
        }

        /// <summary>
        /// `Art` and `Schachttyp` are always 1, and the nominal width is filled with the inner
        /// diameter. `Volumen` is the last computed value and is not recalculated here.
        /// </summary>
        public override void ConvertTo(DL.NORDELIX3.ProtocolSectionData pipe)
        {
            pipe.Art = (byte)1;
            pipe.Schachttyp = (byte)1;
            pipe.Optionen = (ushort)(this.Benutzt ? 128 : 0);
            pipe.Spezialwert = (double)this.faktor;
            pipe.Material = this.Materialindex;
            pipe.SDR = this.tabelleMaterialien.SDR(this.Materialindex, double.NaN);
            pipe.Laenge = this.Laenge;
            pipe.Aussendurchmesser = this.Aussendurchmesser;
            pipe.Innendurchmesser = this.Innendurchmesser;
            pipe.Nennweite = this.Innendurchmesser;
            pipe.Wanddicke = this.Wanddicke;
            pipe.Oberflaeche = this.Oberflaeche;
            pipe.Volumen = this.Volumen;
        }

        /// <summary>
        /// Dispatches first on the parameter ID and then on the requested function. Any pair not
        /// handled here falls through to the base class, and visibility everywhere depends on the
        /// page listing the ID.
        /// </summary>
        public override void ParamFunc(ParamArgs args)
        {
            switch (args.ID)
            {
                // Parameter 3101 is the used switch, exposed as an on/off state.
                case 3101:
                    switch (args.Func)
                    {
                        case PFCT.Type:
                            args.Type = ParamType.State;
                            break;
                        case PFCT.Visible:
                            args.StateVal = this.Page.Contains(args.ID);
                            break;
                        case PFCT.Get:
                            args.StateVal = this.Benutzt;
                            break;
                        case PFCT.Set:
                            this.Benutzt = args.StateVal;
                            break;
                        case PFCT.Consequence:
                            this.Protokoll?.AktualisiereNachLeitungsdatenaenderung(true);
                            break;
                        default:
                            base.ParamFunc(args);
                            break;
                    }
                    break;
                // Length is shown with zero digits, matching the whole-metre rounding of `Laenge`.
                case 3102:
                    switch (args.Func)
                    {
                        case PFCT.Type:
                            args.Type = ParamType.Float;
                            break;
                        case PFCT.Visible:
                            args.StateVal = this.Page.Contains(args.ID);
                            break;
                        case PFCT.Editable:
                            args.StateVal = true;
                            break;
                        case PFCT.Title:
                            args.TextVal = Localization.Text(IDS.Laenge, true, "");
                            break;
                        case PFCT.Detail:
                            args.TextVal = this.FloatAsDetail(args.ID, false);
                            break;
                        case PFCT.Digits:
                            args.IntVal = 0;
                            break;
                        case PFCT.Unit:
                            args.TextVal = "m";
                            break;
                        case PFCT.Get:
                            args.FloatVal = this.Laenge;
                            break;
                        case PFCT.Set:
                            this.Laenge = args.FloatVal;
                            break;
                        case PFCT.Consequence:
                            this.Protokoll?.AktualisiereNachLeitungsdatenaenderung(true);
                            break;
                        default:
                            base.ParamFunc(args);
                            break;
                    }
                    break;
                // Parameter 3103 is the outer diameter; after an edit, entry 3104 is refreshed
                // because the inner diameter derives from it.
                case 3103:
                    switch (args.Func)
                    {
                        case PFCT.Type:
                            args.Type = ParamType.Float;
                            break;
                        case PFCT.Visible:
                            args.StateVal = this.Page.Contains(args.ID);
                            break;
                        case PFCT.Editable:
                            args.StateVal = true;
                            break;
                        case PFCT.Title:
                            args.TextVal = "OD";
                            break;
                        case PFCT.Detail:
                            args.TextVal = this.FloatAsDetail(args.ID, false);
                            break;
                        case PFCT.Digits:
                            args.IntVal = 0;
                            break;
                        case PFCT.Unit:
                            args.TextVal = "mm";
                            break;
                        case PFCT.Get:
                            args.FloatVal = this.Aussendurchmesser;
                            break;
                        case PFCT.Set:
                            this.Aussendurchmesser = args.FloatVal;
                            break;
                        case PFCT.Consequence:
                            this.UpdateEntry(3104);
                            this.Protokoll?.AktualisiereNachLeitungsdatenaenderung(true);
                            break;
                        default:
                            base.ParamFunc(args);
                            break;
                    }
                    break;
                // Parameter 3104 is the inner diameter, which is read-only and has no Set case, so
                // a Set request reaches the base class.
                case 3104:
                    switch (args.Func)
                    {
                        case PFCT.Type:
                            args.Type = ParamType.Float;
                            break;
                        case PFCT.Visible:
                            args.StateVal = this.Page.Contains(args.ID);
                            break;
                        case PFCT.Editable:
                            args.StateVal = false;
                            break;
                        case PFCT.Title:
                            args.TextVal = "ID";
                            break;
                        case PFCT.Detail:
                            args.TextVal = this.FloatAsDetail(args.ID, false);
                            break;
                        case PFCT.Digits:
                            args.IntVal = 2;
                            break;
                        case PFCT.Unit:
                            args.TextVal = "mm";
                            break;
                        case PFCT.Get:
                            args.FloatVal = this.Innendurchmesser;
                            break;
                        case PFCT.Consequence:
                            this.Protokoll?.AktualisiereNachLeitungsdatenaenderung(true);
                            break;
                        default:
                            base.ParamFunc(args);
                            break;
                    }
                    break;
                // Wall thickness is shown with two digits, matching its rounding, and an edit
                // refreshes 3104 because a positive wall thickness decides the inner diameter.
                case 3105:
                    switch (args.Func)
                    {
                        case PFCT.Type:
                            args.Type = ParamType.Float;
                            break;
                        case PFCT.Visible:
                            args.StateVal = this.Page.Contains(args.ID);
                            break;
                        case PFCT.Editable:
                            args.StateVal = true;
                            break;
                        case PFCT.Title:
                            args.TextVal = Localization.Text(IDS.Wanddicke, true, "");
                            break;
                        case PFCT.Detail:
                            args.TextVal = this.FloatAsDetail(args.ID, false);
                            break;
                        case PFCT.Digits:
                            args.IntVal = 2;
                            break;
                        case PFCT.Unit:
                            args.TextVal = "mm";
                            break;
                        case PFCT.Get:
                            args.FloatVal = this.Wanddicke;
                            break;
                        case PFCT.Set:
                            this.Wanddicke = args.FloatVal;
                            break;
                        case PFCT.Consequence:
                            this.UpdateEntry(3104);
                            this.Protokoll?.AktualisiereNachLeitungsdatenaenderung(true);
                            break;
                        default:
                            base.ParamFunc(args);
                            break;
                    }
                    break;
                // Material is a fixed list whose option positions are passed directly as the
                // material index by Get and Set.
                case 3106:
                    switch (args.Func)
                    {
                        case PFCT.Type:
                            args.Type = ParamType.FixedList;
                            break;
                        case PFCT.Visible:
                            args.StateVal = this.Page.Contains(args.ID);
                            break;
                        case PFCT.Editable:
                            args.StateVal = true;
                            break;
                        case PFCT.Title:
                            args.TextVal = Localization.Text(IDS.Material, true, "");
                            break;
                        case PFCT.Detail:
                            args.TextVal = this.tabelleMaterialien.Name(this.Materialindex, "");
                            break;
                        case PFCT.Options:
                            for (int index = 0; index <= this.tabelleMaterialien.Count; ++index)
                                args.Options.Add(this.tabelleMaterialien.Name(index, ""));
                            break;
                        case PFCT.Get:
                            args.IntVal = this.Materialindex;
                            break;
                        case PFCT.Set:
                            this.Materialindex = args.IntVal;
                            break;
                        case PFCT.Consequence:
                            this.Protokoll?.AktualisiereNachLeitungsdatenaenderung(true);
                            break;
                        default:
                            base.ParamFunc(args);
                            break;
                    }
                    break;
                default:
                    base.ParamFunc(args);
                    break;
            }
        }
    }
}

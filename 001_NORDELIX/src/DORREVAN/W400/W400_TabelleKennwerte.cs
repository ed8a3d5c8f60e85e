/*
 * Builds, per pipe material, a table of rows pairing a pressure band and a DN band with pre-test
 * and main-test durations, test-pressure bands and a pressure drop, then answers lookups against
 * it. The TabelleKennwerte constructor walks every Werkstoff value and adds a fixed set of
 * Kennwerte rows per material group; values the switch does not name get no rows. The duration
 * lookups take a material as int plus a DN, scan rows in insertion order and return the first
 * positive time in seconds, or -1. The pressure-drop lookup matches by material and main-test
 * pressure band only, and returns NaN when nothing fits.
 */
using System;
using System.Collections.Generic;

using NORDELIX.Sys;

namespace NORDELIX.DORREVAN.W400
{
    /// <summary>
    /// One table row; the times are held in hours and the duration methods turn them into seconds.
    /// </summary>
    public class Kennwerte
    {
        public Werkstoff Material;
        public DoubleRange MDP;             // [bar]
        public DoubleRange DN;              // [mm]
        public DoubleRange VP_STP;          // [bar]
        public int VP_Zeit;                 // [h]
        public DoubleRange HP_STP;          // [bar]
        public int HP_Zeit;                 // [h]
        public Double Druckabfall;          // [bar]

        /// <summary>
        /// Empty row: material leer, every range put through Reset, times and drop zero.
        /// </summary>
        public Kennwerte()
        {
            Material = Werkstoff.leer;
            MDP.Reset();
            DN.Reset();
            VP_STP.Reset();
            VP_Zeit = 0;
            HP_STP.Reset();
            HP_Zeit = 0;
            Druckabfall = 0.0;
        }

        /// <summary>
        /// The parameter order differs from the field order: abfall comes before hpzeit, so the
        /// table rows read (material, MDP, DN, VP_STP, VP_Zeit, HP_STP, Druckabfall, HP_Zeit).
        /// </summary>
        public Kennwerte(Werkstoff material, DoubleRange mdp, DoubleRange dn, DoubleRange vpstp, int vpzeit, DoubleRange hpstp, double abfall, int hpzeit)
        {
            Material = material;
            MDP = mdp;
            DN = dn;
            VP_STP = vpstp;
            VP_Zeit = vpzeit;
            HP_STP = hpstp;
            HP_Zeit = hpzeit;
            Druckabfall = abfall;
        }

        /// <summary>
        /// Returns the pre-test time in seconds (hours times 3600) when dn lies in this row's DN
        /// band, otherwise -1; e.g. VP_Zeit 12 gives 43200. Material and pressure band are not
        /// checked here.
        /// </summary>
        public int Vorpruefungsdauervorgabe(double dn)
        {
            if (!DN.IsInRange(dn))
            {
                return -1;
            }
            return VP_Zeit * 3600;
        }

        /// <summary>
        /// Same as the pre-test variant but for HP_Zeit; a row with HP_Zeit 6 yields 21600 seconds
        /// for a DN inside its band.
        /// </summary>
        public int Hauptpruefungsdauervorgabe(double dn)
        {
            if (!DN.IsInRange(dn))
            {
                return -1;
            }
            return HP_Zeit * 3600;
        }
    }

    /// <summary>
    /// Lookup table filled once in the constructor; Eintraege is private and the shown code adds
    /// rows only there.
    /// </summary>
    public class TabelleKennwerte
    {
        private readonly List<Kennwerte> Eintraege;

        public TabelleKennwerte()
        {
            Eintraege = new List<Kennwerte>();

            // Pressure bands each built with Init from the single number passed, used as MDP
            // bands; drabpe16 covers everything above 16, excluding 16 itself.
            DoubleRange dr10pe = default(DoubleRange);  dr10pe.Init(10);
            DoubleRange dr16pe = default(DoubleRange);  dr16pe.Init(16);
            DoubleRange dr20pe = default(DoubleRange);  dr20pe.Init(20);
            DoubleRange dr25pe = default(DoubleRange);  dr25pe.Init(25);
            DoubleRange drabpe16 = new DoubleRange { Start = 16, IncludeStart = false, End = double.PositiveInfinity, IncludeEnd = true };

            // DN bands; within each set (0-150, 150-400, above 400) and (0-400, 400-700, above
            // 700) a shared boundary belongs to the lower band, so DN 150 falls in dn0bis150 and
            // DN 400 in dn150bis400 or dn0bis400. dn0bisebis covers every DN from 0.
            DoubleRange dn0bis150 = new DoubleRange { Start = 0, IncludeStart = true, End = 150, IncludeEnd = true };
            DoubleRange dn150bis400 = new DoubleRange { Start = 150, IncludeStart = false, End = 400, IncludeEnd = true };
            DoubleRange dn400bis = new DoubleRange { Start = 400, IncludeStart = false, End = double.PositiveInfinity, IncludeEnd = true };
            DoubleRange dn0bis400 = new DoubleRange { Start = 0, IncludeStart = true, End = 400, IncludeEnd = true };
            DoubleRange dn400bis700 = new DoubleRange { Start = 400, IncludeStart = false, End = 700, IncludeEnd = true };
            DoubleRange dn700bis = new DoubleRange { Start = 700, IncludeStart = false, End = double.PositiveInfinity, IncludeEnd = true };
            DoubleRange dn0bisebis = new DoubleRange { Start = 0, IncludeStart = true, End = double.PositiveInfinity, IncludeEnd = true };

            // Test-pressure bands, each built with Init from the number passed; drabpe21 covers
            // everything above 21, excluding 21.
            DoubleRange dr10pe13 = default(DoubleRange);  dr10pe13.Init(13);
            DoubleRange dr16pe15 = default(DoubleRange);  dr16pe15.Init(15);
            DoubleRange dr20pe19 = default(DoubleRange);  dr20pe19.Init(19);
            DoubleRange dr25pe21 = default(DoubleRange);  dr25pe21.Init(21);
            DoubleRange dr25pe23 = default(DoubleRange);  dr25pe23.Init(23);
            DoubleRange dr10pe25 = default(DoubleRange);  dr10pe25.Init(25);
            DoubleRange dr16pe28 = default(DoubleRange);  dr16pe28.Init(28);
            DoubleRange dr20pe30 = default(DoubleRange);  dr20pe30.Init(30);
            DoubleRange drabpe21 = new DoubleRange { Start = 21, IncludeStart = false, End = double.PositiveInfinity, IncludeEnd = true };

            // Rows are added per enum value in the order Enum.GetValues returns, so each
            // material's rows stay together in the order written below; the lookups depend on that
            // order because they return the first match.
            Werkstoff[] enumarr = (Werkstoff[])Enum.GetValues(typeof(Werkstoff));
            for (var Index = 0; Index < enumarr.Length; ++Index)
            {
                var PipeMaterial = enumarr[Index];
                switch (PipeMaterial)
                {
                    case Werkstoff.PE80_SDR11:
                    case Werkstoff.PE80_SDR74:
                    case Werkstoff.PE100_SDR17:
                    case Werkstoff.PE100_SDR11:
                    case Werkstoff.PEXa_SDR11:
                    case Werkstoff.PEXa_SDR73:
                    case Werkstoff.PE100_SDR74:
                        // Plastic pipes: twelve rows, four MDP bands for each of three DN bands;
                        // VP_Zeit is 12 h throughout, while HP_Zeit and drop grow with DN (3
                        // h/0.3, 6 h/0.6, 12 h/1.2).
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr10pe, dn0bis150, dr16pe15, 12, dr10pe13, 0.3, 3));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr16pe, dn0bis150, dr25pe21, 12, dr20pe19, 0.3, 3));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr20pe, dn0bis150, dr10pe25, 12, dr25pe23, 0.3, 3));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr25pe, dn0bis150, dr20pe30, 12, dr16pe28, 0.3, 3));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr10pe, dn150bis400, dr16pe15, 12, dr10pe13, 0.6, 6));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr16pe, dn150bis400, dr25pe21, 12, dr20pe19, 0.6, 6));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr20pe, dn150bis400, dr10pe25, 12, dr25pe23, 0.6, 6));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr25pe, dn150bis400, dr20pe30, 12, dr16pe28, 0.6, 6));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr10pe, dn400bis, dr16pe15, 12, dr10pe13, 1.2, 12));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr16pe, dn400bis, dr25pe21, 12, dr20pe19, 1.2, 12));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr20pe, dn400bis, dr10pe25, 12, dr25pe23, 1.2, 12));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr25pe, dn400bis, dr20pe30, 12, dr16pe28, 1.2, 12));
                        break;
                    case Werkstoff.PVCU_SDR21:
                    case Werkstoff.PVCU_SDR136:
                        // PVC-U has only the 10 and 16 MDP bands, its main-test pressure band
                        // equals its pre-test band, and the drop stays 0.2 while HP_Zeit goes 3 h
                        // then 6 h; DN above 400 matches no row, so both duration lookups return
                        // -1 for it.
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr10pe, dn0bis150, dr16pe15, 12, dr16pe15, 0.2, 3));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr16pe, dn0bis150, dr25pe21, 12, dr25pe21, 0.2, 3));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr10pe, dn150bis400, dr16pe15, 12, dr16pe15, 0.2, 6));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr16pe, dn150bis400, dr25pe21, 12, dr25pe21, 0.2, 6));
                        break;
                    case Werkstoff.ST_ohne_ZM:
                        // Steel without ZM: VP_Zeit 1 h, drop 0.1; HP_Zeit is 3, 12 or 24 h for DN
                        // up to 400, up to 700 and above 700.
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr10pe, dn0bis400, dr16pe15, 1, dr16pe15, 0.1, 3));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr16pe, dn0bis400, dr25pe21, 1, dr25pe21, 0.1, 3));
                        Eintraege.Add(new Kennwerte(PipeMaterial, drabpe16, dn0bis400, drabpe21, 1, drabpe21, 0.1, 3));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr10pe, dn400bis700, dr16pe15, 1, dr16pe15, 0.1, 12));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr16pe, dn400bis700, dr25pe21, 1, dr25pe21, 0.1, 12));
                        Eintraege.Add(new Kennwerte(PipeMaterial, drabpe16, dn400bis700, drabpe21, 1, drabpe21, 0.1, 12));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr10pe, dn700bis, dr16pe15, 1, dr16pe15, 0.1, 24));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr16pe, dn700bis, dr25pe21, 1, dr25pe21, 0.1, 24));
                        Eintraege.Add(new Kennwerte(PipeMaterial, drabpe16, dn700bis, drabpe21, 1, drabpe21, 0.1, 24));
                        break;
                    case Werkstoff.GGG:
                    case Werkstoff.ST_mit_ZM:
                        // GGG and steel with ZM use the same DN bands as steel without ZM but a 24
                        // h pre-test, and the drop rises with the pressure band: 0.1, 0.15, 0.2.
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr10pe, dn0bis400, dr16pe15, 24, dr16pe15, 0.1, 3));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr16pe, dn0bis400, dr25pe21, 24, dr25pe21, 0.15, 3));
                        Eintraege.Add(new Kennwerte(PipeMaterial, drabpe16, dn0bis400, drabpe21, 24, drabpe21, 0.2, 3));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr10pe, dn400bis700, dr16pe15, 24, dr16pe15, 0.1, 12));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr16pe, dn400bis700, dr25pe21, 24, dr25pe21, 0.15, 12));
                        Eintraege.Add(new Kennwerte(PipeMaterial, drabpe16, dn400bis700, drabpe21, 24, drabpe21, 0.2, 12));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr10pe, dn700bis, dr16pe15, 24, dr16pe15, 0.1, 24));
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr16pe, dn700bis, dr25pe21, 24, dr25pe21, 0.15, 24));
                        Eintraege.Add(new Kennwerte(PipeMaterial, drabpe16, dn700bis, drabpe21, 24, drabpe21, 0.2, 24));
                        break;
                    case Werkstoff.GFK:
                        // GFK has a single row valid for every DN from 0: 6 h pre-test, 1 h main
                        // test, 0.2 drop.
                        Eintraege.Add(new Kennwerte(PipeMaterial, dr10pe, dn0bisebis, dr16pe15, 6, dr16pe15, 0.2, 1));
                        break;
                }
            }
        }

        /// <summary>
        /// Scans rows in order and returns the first positive seconds value from a row of this
        /// material whose DN band holds dn; MDP is not checked, so any row in the right DN band
        /// answers. Example: PE80_SDR11 with dn 200 skips the four DN 0-150 rows (each -1) and
        /// returns 12*3600 = 43200 from the first 150-400 row. An unknown material number or an
        /// uncovered DN gives -1.
        /// </summary>
        public int Vorpruefungsdauervorgabe(int material, double dn)
        {
            for (int i = 0; i < Eintraege.Count; i++)
            {
                if ((int)Eintraege[i].Material == material)
                {
                    int v = Eintraege[i].Vorpruefungsdauervorgabe(dn);
                    if (v > 0)
                    {
                        return v;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Same scan for the main test; PE80_SDR11 with dn 200 yields 6*3600 = 21600, and with dn
        /// 500 it yields 12*3600 = 43200.
        /// </summary>
        public int Hauptpruefungsdauervorgabe(int material, double dn)
        {
            for (int i = 0; i < Eintraege.Count; i++)
            {
                if ((int)Eintraege[i].Material == material)
                {
                    int v = Eintraege[i].Hauptpruefungsdauervorgabe(dn);
                    if (v > 0)
                    {
                        return v;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the drop of the first row of this material whose HP_STP band holds stp; DN is
        /// ignored, so among rows with equal pressure bands the one added first (smallest DN band)
        /// wins. Any material number of 100 or more is looked up as material 3. Example: for GGG an
        /// stp inside drabpe21 (above 21) returns 0.2; no match returns NaN.
        /// </summary>
        public double Hauptpruefungsdruckverlust(int material, double stp)
        {
            if (material >= 100)
            {
                material = 3;
            }
            for (int i = 0; i < Eintraege.Count; i++)
            {
                Kennwerte eintrag = Eintraege[i];
                if (((int)eintrag.Material == material) && (eintrag.HP_STP.IsInRange(stp)))
                {
                    return eintrag.Druckabfall;
                }
            }
            return double.NaN;
        }
    }
}

/*
 * Holds per-material lists of diameter-to-water-volume points and returns the volume for a given
 * od. TabelleWasservolumen builds nine lists in its constructor, one per plastic material;
 * Wasservolumen(material, od) finds the list whose Material equals the int and delegates to
 * ListeWasservolumen.Wasservolumen, which picks the nearest listed diameter instead of
 * interpolating and clamps outside the list. EnthaeltOD reports whether od lies inside a
 * material's listed range, so callers can tell a clamped answer from one within the table.
 * Materials without a list, such as steel, GGG or GFK, give NaN and false.
 */
using System;
using System.Collections.Generic;

using NORDELIX.Sys;

namespace NORDELIX.DORREVAN.W400
{
    /// <summary>
    /// Diameter/volume points for one material; Item1 is the diameter, Item2 the volume.
    /// </summary>
    public class ListeWasservolumen
    {
        public Werkstoff Material;

        /// <summary>
        /// Must be kept in ascending Item1 order: the lookup treats the first and last items as the
        /// bounds and scans neighbouring pairs.
        /// </summary>
        public List<Tuple<double, double>> Eintraege;

        public ListeWasservolumen(Werkstoff material)
        {
            Material = material;
            Eintraege = new List<Tuple<double, double>>();
        }

        /// <summary>
        /// Appends without sorting or a duplicate check, so call order sets the list order.
        /// </summary>
        public void Hinzufuegen(double dn, double volumen)
        {
            Tuple<double, double> eintrag = new Tuple<double, double>(dn, volumen);
            Eintraege.Add(eintrag);
        }

        /// <summary>
        /// Returns the volume of the listed diameter closest to od. An od rejected by
        /// IsPositiveFloat or an empty list gives NaN, a single entry is returned for any accepted
        /// od, and od outside the list clamps to the first or last volume.
        /// </summary>
        public double Wasservolumen(double od)
        {
            if (Sys.Core.IsPositiveFloat(od, true))
            {
                if (Eintraege.Count == 1)
                {
                    return Eintraege[0].Item2;
                }
                else if (Eintraege.Count > 1)
                {
                    if (od.CompareTo(Eintraege[0].Item1) <= 0)
                    {
                        return Eintraege[0].Item2;
                    }
                    else if (od.CompareTo(Eintraege[Eintraege.Count - 1].Item1) >= 0)
                    {
                        return Eintraege[Eintraege.Count - 1].Item2;
                    }
                    else
                    {
                        // Looks for the adjacent pair bracketing od; with an ascending list and od
                        // strictly between the ends, some pair matches.
                        for (int i = 1; i < Eintraege.Count; i++)
                        {
                            if ((od.CompareTo(Eintraege[i - 1].Item1) >= 0) && (od.CompareTo(Eintraege[i].Item1) <= 0))
                            {
                                // v is the distance to the lower point, and the lower point wins
                                // ties. Example for PE80_SDR11: od 100 is 10 from both 90 and 110
                                // and returns 10.45; od 105 is 5 from 110 and returns 15.69.
                                double v = Math.Abs(od - Eintraege[i - 1].Item1);
                                if (Math.Abs(Eintraege[i].Item1 - od).CompareTo(v) >= 0)
                                {
                                    return Eintraege[i - 1].Item2;
                                }
                                else
                                {
                                    return Eintraege[i].Item2;
                                }
                            }
                        }
                    }
                }
            }
            // Reached for a rejected od, an empty list, or when no pair brackets od.
            return double.NaN;
        }
    }

    public class TabelleWasservolumen
    {
        /// <summary>
        /// One list per material; ListePerMaterial uses the first list with a matching Material.
        /// </summary>
        public List<ListeWasservolumen> Eintraege;

        public TabelleWasservolumen()
        {
            Eintraege = new List<ListeWasservolumen>();
            // The PE lists run from 32 to 630; each block fills one list and adds it before the
            // variable is pointed at a new one.
            ListeWasservolumen liste = new ListeWasservolumen(Werkstoff.PE80_SDR11);
            liste.Hinzufuegen(32, 1.25);
            liste.Hinzufuegen(40, 1.95);
            liste.Hinzufuegen(50, 3.15);
            liste.Hinzufuegen(63, 4.97);
            liste.Hinzufuegen(75, 7.34);
            liste.Hinzufuegen(90, 10.45);
            liste.Hinzufuegen(110, 15.69);
            liste.Hinzufuegen(125, 20.11);
            liste.Hinzufuegen(140, 25.7);
            liste.Hinzufuegen(160, 33.25);
            liste.Hinzufuegen(180, 42.19);
            liste.Hinzufuegen(200, 52.18);
            liste.Hinzufuegen(225, 66.05);
            liste.Hinzufuegen(250, 82.1);
            liste.Hinzufuegen(280, 102.79);
            liste.Hinzufuegen(315, 130.45);
            liste.Hinzufuegen(355, 165.86);
            liste.Hinzufuegen(400, 210.55);
            liste.Hinzufuegen(450, 266.22);
            liste.Hinzufuegen(500, 328.41);
            liste.Hinzufuegen(560, 413.7);
            liste.Hinzufuegen(630, 521.79);
            Eintraege.Add(liste);

            // liste is reassigned to a fresh object, so the list already added above is left
            // unchanged.
            liste = new ListeWasservolumen(Werkstoff.PE80_SDR74);
            liste.Hinzufuegen(32, 0.99);
            liste.Hinzufuegen(40, 1.53);
            liste.Hinzufuegen(50, 2.44);
            liste.Hinzufuegen(63, 3.96);
            liste.Hinzufuegen(75, 5.54);
            liste.Hinzufuegen(90, 8.08);
            liste.Hinzufuegen(110, 11.9);
            liste.Hinzufuegen(125, 15.51);
            liste.Hinzufuegen(140, 19.4);
            liste.Hinzufuegen(160, 25.57);
            liste.Hinzufuegen(180, 32.6);
            liste.Hinzufuegen(200, 39.88);
            liste.Hinzufuegen(225, 50.85);
            liste.Hinzufuegen(250, 62.78);
            liste.Hinzufuegen(280, 78.83);
            liste.Hinzufuegen(315, 99.48);
            liste.Hinzufuegen(355, 127.21);
            liste.Hinzufuegen(400, 161.3);
            liste.Hinzufuegen(450, 204.06);
            liste.Hinzufuegen(500, 252.58);
            liste.Hinzufuegen(560, 323.69);
            liste.Hinzufuegen(630, 409.2);
            Eintraege.Add(liste);

            liste = new ListeWasservolumen(Werkstoff.PE100_SDR17);
            liste.Hinzufuegen(32, 1.38);
            liste.Hinzufuegen(40, 2.33);
            liste.Hinzufuegen(50, 3.71);
            liste.Hinzufuegen(63, 5.76);
            liste.Hinzufuegen(75, 8.36);
            liste.Hinzufuegen(90, 11.92);
            liste.Hinzufuegen(110, 18.12);
            liste.Hinzufuegen(125, 23.63);
            liste.Hinzufuegen(140, 29.86);
            liste.Hinzufuegen(160, 38.77);
            liste.Hinzufuegen(180, 49.45);
            liste.Hinzufuegen(200, 60.75);
            liste.Hinzufuegen(225, 76.7);
            liste.Hinzufuegen(250, 96.18);
            liste.Hinzufuegen(280, 120.39);
            liste.Hinzufuegen(315, 152.23);
            liste.Hinzufuegen(355, 192.17);
            liste.Hinzufuegen(400, 245.69);
            liste.Hinzufuegen(450, 311.33);
            liste.Hinzufuegen(500, 383.04);
            liste.Hinzufuegen(560, 481.54);
            liste.Hinzufuegen(630, 608.92);
            Eintraege.Add(liste);

            liste = new ListeWasservolumen(Werkstoff.PE100_SDR11);
            liste.Hinzufuegen(32, 1.24);
            liste.Hinzufuegen(40, 1.93);
            liste.Hinzufuegen(50, 3.13);
            liste.Hinzufuegen(63, 4.93);
            liste.Hinzufuegen(75, 7.28);
            liste.Hinzufuegen(90, 10.36);
            liste.Hinzufuegen(110, 15.55);
            liste.Hinzufuegen(125, 19.94);
            liste.Hinzufuegen(140, 25.47);
            liste.Hinzufuegen(160, 32.97);
            liste.Hinzufuegen(180, 41.83);
            liste.Hinzufuegen(200, 51.74);
            liste.Hinzufuegen(225, 65.48);
            liste.Hinzufuegen(250, 81.39);
            liste.Hinzufuegen(280, 101.9);
            liste.Hinzufuegen(315, 129.31);
            liste.Hinzufuegen(355, 164.41);
            liste.Hinzufuegen(400, 208.71);
            liste.Hinzufuegen(450, 263.9);
            liste.Hinzufuegen(500, 325.56);
            liste.Hinzufuegen(560, 410.07);
            liste.Hinzufuegen(630, 517.25);
            Eintraege.Add(liste);

            liste = new ListeWasservolumen(Werkstoff.PE100_SDR74);
            liste.Hinzufuegen(32, 0.99);
            liste.Hinzufuegen(40, 1.53);
            liste.Hinzufuegen(50, 2.44);
            liste.Hinzufuegen(63, 3.96);
            liste.Hinzufuegen(75, 5.54);
            liste.Hinzufuegen(90, 8.07);
            liste.Hinzufuegen(110, 11.89);
            liste.Hinzufuegen(125, 15.49);
            liste.Hinzufuegen(140, 19.38);
            liste.Hinzufuegen(160, 25.54);
            liste.Hinzufuegen(180, 32.55);
            liste.Hinzufuegen(200, 39.83);
            liste.Hinzufuegen(225, 50.78);
            liste.Hinzufuegen(250, 62.69);
            liste.Hinzufuegen(280, 78.71);
            liste.Hinzufuegen(315, 99.34);
            liste.Hinzufuegen(355, 127.01);
            liste.Hinzufuegen(400, 161.05);
            liste.Hinzufuegen(450, 203.75);
            liste.Hinzufuegen(500, 252.19);
            liste.Hinzufuegen(560, 323.03);
            liste.Hinzufuegen(630, 408.37);
            Eintraege.Add(liste);

            // The PE-Xa lists stop at 250, so for these materials an od above 250 clamps to the
            // 250 volume while EnthaeltOD returns false.
            liste = new ListeWasservolumen(Werkstoff.PEXa_SDR11);
            liste.Hinzufuegen(32, 1.28);
            liste.Hinzufuegen(40, 1.95);
            liste.Hinzufuegen(50, 3.1);
            liste.Hinzufuegen(63, 4.97);
            liste.Hinzufuegen(75, 7.25);
            liste.Hinzufuegen(90, 10.35);
            liste.Hinzufuegen(110, 15.69);
            liste.Hinzufuegen(125, 20.11);
            liste.Hinzufuegen(140, 25.54);
            liste.Hinzufuegen(160, 33.08);
            liste.Hinzufuegen(180, 42.39);
            liste.Hinzufuegen(200, 52.41);
            liste.Hinzufuegen(225, 66.3);
            liste.Hinzufuegen(250, 81.82);
            Eintraege.Add(liste);

            liste = new ListeWasservolumen(Werkstoff.PEXa_SDR73);
            liste.Hinzufuegen(32, 0.96);
            liste.Hinzufuegen(40, 1.53);
            liste.Hinzufuegen(50, 2.4);
            liste.Hinzufuegen(63, 3.96);
            liste.Hinzufuegen(75, 5.49);
            liste.Hinzufuegen(90, 8.02);
            liste.Hinzufuegen(110, 11.98);
            liste.Hinzufuegen(125, 15.6);
            liste.Hinzufuegen(140, 19.4);
            liste.Hinzufuegen(160, 25.57);
            liste.Hinzufuegen(180, 32.46);
            liste.Hinzufuegen(200, 39.88);
            liste.Hinzufuegen(225, 50.68);
            liste.Hinzufuegen(250, 62.59);
            Eintraege.Add(liste);

            // The PVC-U lists stop at 400, with the same clamping above that.
            liste = new ListeWasservolumen(Werkstoff.PVCU_SDR21);
            liste.Hinzufuegen(32, 1.28);
            liste.Hinzufuegen(40, 2.49);
            liste.Hinzufuegen(50, 3.89);
            liste.Hinzufuegen(63, 6.3);
            liste.Hinzufuegen(75, 8.89);
            liste.Hinzufuegen(90, 12.95);
            liste.Hinzufuegen(110, 19.24);
            liste.Hinzufuegen(125, 25.03);
            liste.Hinzufuegen(140, 31.57);
            liste.Hinzufuegen(160, 41.05);
            liste.Hinzufuegen(180, 52.51);
            liste.Hinzufuegen(200, 64.54);
            liste.Hinzufuegen(225, 81.8);
            liste.Hinzufuegen(250, 102.15);
            liste.Hinzufuegen(280, 127.42);
            liste.Hinzufuegen(315, 162.42);
            liste.Hinzufuegen(355, 206.55);
            liste.Hinzufuegen(400, 261.45);
            Eintraege.Add(liste);

            liste = new ListeWasservolumen(Werkstoff.PVCU_SDR136);
            liste.Hinzufuegen(32, 1.36);
            liste.Hinzufuegen(40, 2.15);
            liste.Hinzufuegen(50, 3.45);
            liste.Hinzufuegen(63, 5.46);
            liste.Hinzufuegen(75, 7.76);
            liste.Hinzufuegen(90, 11.27);
            liste.Hinzufuegen(110, 16.86);
            liste.Hinzufuegen(125, 21.87);
            liste.Hinzufuegen(140, 27.54);
            liste.Hinzufuegen(160, 35.97);
            liste.Hinzufuegen(180, 45.52);
            liste.Hinzufuegen(200, 56.2);
            liste.Hinzufuegen(225, 71.57);
            liste.Hinzufuegen(250, 88.13);
            liste.Hinzufuegen(280, 110.88);
            liste.Hinzufuegen(315, 140.43);
            liste.Hinzufuegen(355, 179.15);
            liste.Hinzufuegen(400, 226.87);
            Eintraege.Add(liste);
        }

        /// <summary>
        /// Linear search comparing each Material, cast to int, with the caller's number; returns
        /// null when no list carries that material.
        /// </summary>
        private ListeWasservolumen ListePerMaterial(int material)
        {
            for (int i = 0; i < Eintraege.Count; i++)
            {
                if ((int)Eintraege[i].Material == material)
                {
                    return Eintraege[i];
                }
            }
            return null;
        }

        /// <summary>
        /// True when IsPositiveFloat accepts od, the material has a list, and od lies within the
        /// first and last listed diameters inclusive; a one-entry list needs an exact match. Values
        /// between points count, e.g. od 100 for PE80_SDR11 is true though only 90 and 110 are
        /// listed.
        /// </summary>
        public bool EnthaeltOD(int material, double od)
        {
            if (Sys.Core.IsPositiveFloat(od, true))
            {
                ListeWasservolumen liste = ListePerMaterial(material);
                if (liste != null)
                {
                    if (liste.Eintraege.Count == 1)
                    {
                        if (od.CompareTo(liste.Eintraege[0].Item1) == 0)
                        {
                            return true;
                        }
                    }
                    else if (liste.Eintraege.Count > 1)
                    {
                        if ((od.CompareTo(liste.Eintraege[0].Item1) >= 0) && (od.CompareTo(liste.Eintraege[liste.Eintraege.Count - 1].Item1) <= 0))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks od, finds the material's list and delegates to it; an unknown material returns
        /// NaN, as does an od rejected by IsPositiveFloat.
        /// </summary>
        public double Wasservolumen(int material, double od)
        {
            if (Sys.Core.IsPositiveFloat(od, true))
            {
                ListeWasservolumen liste = ListePerMaterial(material);
                if (liste != null)
                {
                    return liste.Wasservolumen(od);
                }
                return double.NaN;
            }
            return double.NaN;
        }
    }
}

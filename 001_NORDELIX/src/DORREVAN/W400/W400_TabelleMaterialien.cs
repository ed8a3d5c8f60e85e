/*
 * Keeps a fixed list of pipe materials with display name, SDR, modulus value, pressure-lowering
 * value and a factor, and maps materials to groups. TabelleMaterialien answers lookups by list
 * position, falling back to a caller-given default when the index is out of range.
 */
using System;
using System.Collections.Generic;

namespace NORDELIX.DORREVAN.W400
{
    public class Material
    {
        public Werkstoff Werkstoff;
        public string Name;
        public double E_Modul;
        public double SDR;
        public double Druckabsenkung;
        public UInt16 Faktor;

        /// <summary>
        /// The parameter order puts sdr before emodul, the reverse of the field order.
        /// </summary>
        public Material(W400.Werkstoff werkstoff, string name, double sdr, double emodul, double absenkung, UInt16 faktor)
        {
            Werkstoff = werkstoff;
            Name = name;
            SDR = sdr;
            E_Modul = emodul;
            Druckabsenkung = absenkung;
            Faktor = faktor;
        }

        /// <summary>
        /// Groups the plastic materials into PE80_100, PEXa and PVCU; steel, GGG, GFK, leer and any
        /// other value give unbekannt.
        /// </summary>
        public static Werkstoffgruppe Gruppe(Werkstoff werkstoff)
        {
            switch (werkstoff)
            {
                case Werkstoff.PE80_SDR11:
                case Werkstoff.PE80_SDR74:
                case Werkstoff.PE100_SDR17:
                case Werkstoff.PE100_SDR11:
                case Werkstoff.PE100_SDR74:
                    return Werkstoffgruppe.PE80_100;
                case Werkstoff.PEXa_SDR11:
                case Werkstoff.PEXa_SDR73:
                    return Werkstoffgruppe.PEXa;
                case Werkstoff.PVCU_SDR21:
                case Werkstoff.PVCU_SDR136:
                    return Werkstoffgruppe.PVCU;
            }
            return Werkstoffgruppe.unbekannt;
        }
    }

    public class TabelleMaterialien
    {
        public List<Material> Eintraege;

        public TabelleMaterialien()
        {
            // The accessors index this list by position, so row order matters: position 0 is leer
            // and PE100_SDR74 sits last at 13. Steel, GGG and GFK carry -1 for SDR and
            // Druckabsenkung; the plastics share Faktor 105 while steel and GGG use 150.
            Eintraege = new List<Material>()
            {
                new Material(Werkstoff.leer,        "-",            0.0,     0.0,     0.0, 0),
                new Material(Werkstoff.PE80_SDR11,  "PE 80 SDR 11", 11.0,    800.0,   2.2, 105),
                new Material(Werkstoff.PE80_SDR74,  "PE 80 SDR 7,4", 7.4,    800.0,   3.6, 105),
                new Material(Werkstoff.PE100_SDR17, "PE 100 SDR 17",17.0,   1200.0,   2.0, 105),
                new Material(Werkstoff.PE100_SDR11, "PE 100 SDR 11",11.0,   1200.0,   3.2, 105),
                new Material(Werkstoff.PEXa_SDR11,  "PE-Xa SDR 11", 11.0,    800.0,   2.2, 105),
                new Material(Werkstoff.PEXa_SDR73,  "PE-Xa SDR 7,3", 7.3,    800.0,   3.6, 105),
                new Material(Werkstoff.PVCU_SDR21,  "PVC-U SDR 21", 21.0,   3000.0,   3.8, 105),
                new Material(Werkstoff.PVCU_SDR136, "PVC-U SDR 13,6",13.6,  3000.0,   5.9, 105),
                new Material(Werkstoff.ST_ohne_ZM,  "ST ohne ZM",   -1.0, 210000.0,  -1.0, 150),
                new Material(Werkstoff.GGG,         "GGG",          -1.0, 170000.0,  -1.0, 150),
                new Material(Werkstoff.ST_mit_ZM,   "ST mit ZM",    -1.0, 170000.0,  -1.0, 150),
                new Material(Werkstoff.GFK,         "GFK",          -1.0,      0.0,  -1.0,   0),
                new Material(Werkstoff.PE100_SDR74, "PE 100 SDR 7,4",7.4,   1200.0,   5.2, 105)
            };
        }

        public int Count => Eintraege.Count;

        /// <summary>
        /// Each accessor returns the field at that list position, or def when index is negative or
        /// past the end; e.g. Name(13) gives "PE 100 SDR 7,4" and Name(14) gives def.
        /// </summary>
        public string Name(int index, string def = "") { if ((index >= 0) && (index < Eintraege.Count)) { return Eintraege[index].Name; } return def; }

        public double SDR(int index, double def = double.NaN) { if ((index >= 0) && (index < Eintraege.Count)) { return Eintraege[index].SDR; } return def; }

        public UInt16 Faktor(int index, UInt16 def = 105) { if ((index >= 0) && (index < Eintraege.Count)) { return Eintraege[index].Faktor; } return def; }

        public double Druckabsenkung(int index, double def = double.NaN) { if ((index >= 0) && (index < Eintraege.Count)) { return Eintraege[index].Druckabsenkung; } return def; }
    }
}

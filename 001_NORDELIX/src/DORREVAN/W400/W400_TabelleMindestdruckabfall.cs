/*
 * Holds a minimum pressure drop for nine nominal widths from 80 to 600 and derives a value for any
 * DN by linear interpolation between neighbouring table points.
 */
using System;
using System.Collections.Generic;

namespace NORDELIX.DORREVAN.W400
{
    public class EintragMindestdruckabfall
    {
        public double Nennweite;
        public double Mindestdruckabfall;
    }

    public class TabelleMindestdruckabfall
    {
        public List<EintragMindestdruckabfall> Eintraege;

        public TabelleMindestdruckabfall()
        {
            Eintraege = new List<EintragMindestdruckabfall>()
            {
                new EintragMindestdruckabfall() { Nennweite =  80.0, Mindestdruckabfall = 1.4 },
                new EintragMindestdruckabfall() { Nennweite = 100.0, Mindestdruckabfall = 1.2 },
                new EintragMindestdruckabfall() { Nennweite = 125.0, Mindestdruckabfall = 0.9 },
                new EintragMindestdruckabfall() { Nennweite = 150.0, Mindestdruckabfall = 0.8 },
                new EintragMindestdruckabfall() { Nennweite = 200.0, Mindestdruckabfall = 0.6 },
                new EintragMindestdruckabfall() { Nennweite = 300.0, Mindestdruckabfall = 0.4 },
                new EintragMindestdruckabfall() { Nennweite = 400.0, Mindestdruckabfall = 0.3 },
                new EintragMindestdruckabfall() { Nennweite = 500.0, Mindestdruckabfall = 0.2 },
                new EintragMindestdruckabfall() { Nennweite = 600.0, Mindestdruckabfall = 0.1 }
            };
        }

        /// <summary>
        /// The first loop finds the largest Nennweite not above dn (the list is ascending), leaving
        /// 0 and 0.0 when dn is below 80; the second picks the first Nennweite above dn if one
        /// exists. Example: dn 250 lies between 200 (0.6) and 300 (0.4), giving 0.6 + (-0.2/100)*50
        /// = 0.5. dn 40 interpolates from (0, 0.0) to (80, 1.4), giving 0.7. A dn of 600 or more
        /// makes both bounds 600 and returns 0.1.
        /// </summary>
        public double Vorgabe(double dn)
        {
            try
            {
                double unterNennweite = 0d;
                double obereNennweite = 0d;
                double druckabfallUnter = 0d;
                double druckabfallOber = 0d;
                for (int i = 0; i < Eintraege.Count; i++)
                {
                    EintragMindestdruckabfall eintrag = Eintraege[i];
                    // obereNennweite ends this loop at the last entry, 600, and keeps that value
                    // only when dn is at or above it.
                    obereNennweite = eintrag.Nennweite;
                    druckabfallOber = eintrag.Mindestdruckabfall;
                    if ((eintrag.Nennweite.CompareTo(dn) <= 0) && (eintrag.Nennweite.CompareTo(unterNennweite) >= 0))
                    {
                        unterNennweite = eintrag.Nennweite;
                        druckabfallUnter = eintrag.Mindestdruckabfall;
                    }
                }
                if (obereNennweite.CompareTo(dn) > 0)
                {
                    for (int i = 0; i < Eintraege.Count; i++)
                    {
                        EintragMindestdruckabfall eintrag = Eintraege[i];
                        if (eintrag.Nennweite.CompareTo(dn) > 0)
                        {
                            obereNennweite = eintrag.Nennweite;
                            druckabfallOber = eintrag.Mindestdruckabfall;
                            break;
                        }
                    }
                }
                return (obereNennweite.CompareTo(unterNennweite) == 0) ? druckabfallUnter : ((((druckabfallOber - druckabfallUnter) / (obereNennweite - unterNennweite)) * (dn - unterNennweite)) + druckabfallUnter);
            }
            catch
            {
            }
            // Reached only when an exception is thrown inside the try; the result is then 0.0.
            return 0.0d;
        }
    }
}

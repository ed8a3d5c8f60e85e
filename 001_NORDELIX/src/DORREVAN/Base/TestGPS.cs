/*
 * Holds a position packed into two UInt32 values with a validity flag, and formats it as
 * hemisphere, whole degrees and minutes, and seconds with three decimals.
 */
using System;
using NORDELIX.Sys;

namespace NORDELIX.DORREVAN.Base
{
    public struct TestGPS
    {
        public bool Tauglich;
        public UInt32 Latitude;
        public UInt32 Longitude;

        /// <summary>
        /// Both coordinates at MaxValue mean no position; GoogleMapString then returns "-".
        /// </summary>
        public void Reset()
        {
            Tauglich = false;
            Latitude = UInt32.MaxValue;
            Longitude = UInt32.MaxValue;
        }

        /// <summary>
        /// Returns "" whenever Tauglich is false, even if coordinates are set.
        /// </summary>
        public string AsString()
        {
            return Tauglich ? GoogleMapString(Latitude, Longitude) : "";
        }

        public static string GoogleMapString(UInt32 latitude, UInt32 longitude)
        {
            // Formats unless both are MaxValue, so one valid coordinate is enough.
            if ((latitude != UInt32.MaxValue) || (longitude != UInt32.MaxValue))
            {
                UInt16 h;

                // High word: bit 15 set means S, and the lower 15 bits hold degrees × 100 +
                // minutes; for example 0x8000 + 4812 gives "S 48 12".
                h = (UInt16)(latitude >> 16);
                String z1 = (h & 0x8000) > 0 ? "S" : "N";
                h = (UInt16)(h & 0x7FFF);
                z1 += " " + (h / 100).ToString();
                z1 += " " + (h % 100).ToString();
                h = (UInt16)(latitude & 0xFFFF);
                // The low 16 bits are a fraction of a minute in units of 1/10000, scaled by 60;
                // for example 5000 gives 30.0, printed as "30.000".
                double h2 = h * 60.0 / 10000.0;
                // Rounds to thousandths and prints them with three digits; for example 12.3456
                // becomes 12346, printed as "12.346".
                UInt32 s1 = (UInt32)Math.Round(h2 * 1000);
                z1 += " " + (s1 / 1000).ToString();
                z1 += "." + (s1 % 1000).ToString("D3");

                // Same layout for longitude, with W when bit 15 is set and E otherwise.
                h = (UInt16)(longitude >> 16);
                z1 += (h & 0x8000) > 0 ? " W" : " E";
                h = (UInt16)(h & 0x7FFF);
                z1 += " " + (h / 100).ToString();
                z1 += " " + (h % 100).ToString();
                h = (UInt16)(longitude & 0xFFFF);
                double h3 = h * 60.0 / 10000.0;
                UInt32 s2 = (UInt32)Math.Round(h3 * 1000);
                z1 += " " + (s2 / 1000).ToString();
                z1 += "." + (s2 % 1000).ToString("D3");

                return z1;
            }

            return "-";
        }
    }
}

/*
 * Defines the four laying type values 0 to 3 kept in the low option bits of a pipe section and
 * turns each into localized display text.
 */
using NORDELIX.Params;
using NORDELIX.Sys;

namespace NORDELIX.DORREVAN.G469
{
    public static class Verlegearten
    {
        public const int MinIndex = 0;
        public const int Verfuellt = 0;
        public const int Eingesandet = 1;
        public const int Freiliegend = 2;
        public const int Sonstiges = 3;
        public const int MaxIndex = 3;
        //
        public static string Text(int index, string def = "")
        {
            switch (index)
            {
                case Verfuellt: return Localization.Text(IDS.verfuellt, false);
                case Eingesandet: return Localization.Text(IDS.eingesandet, false);
                case Freiliegend: return Localization.Text(IDS.freiliegend, false);
                case Sonstiges: return Localization.Text(IDS.sonstige, false);
                default: return def;
            }
        }
    }

} // namespace

/*
 * Defines integer code sets as static classes of consecutive constants starting at 0, bounded by
 * MinIndex and MaxIndex: Standardpruefarten, Abscheiderpruefarten, Werkstoffe, Kanalarten,
 * Rohrformen and Richtungen. Each class's Text maps a code to a label through Localization.Text
 * and returns the caller's fallback for an unknown code. The two test-type classes also offer
 * Validate, which clamps a code into range. Abscheiderpruefarten also decides, per procedure
 * number, whether a code counts as a special case.
 */
using NORDELIX.Sys;
using NORDELIX.DL;
using NORDELIX.Params;

namespace NORDELIX.DORREVAN.LWA
{
    /// <summary>
    /// Codes run from 0 to 3 without gaps, so MinIndex and MaxIndex bound every valid value and
    /// Validate can clamp rather than reject.
    /// </summary>
    public static class Standardpruefarten
    {
        public const int MinIndex = (int)Haltungsweise_Dichtheitspruefung;
        public const int Haltungsweise_Dichtheitspruefung = 0;
        public const int Muffenpruefung = 1;
        public const int Schachtpruefung = 2;
        public const int Dichtheitspruefung = 3;
        public const int MaxIndex = (int)Dichtheitspruefung;

        /// <summary>
        /// Out-of-range codes are pulled to the nearest bound: -1 becomes 0 (MinIndex) and 7
        /// becomes 3 (MaxIndex), while 0 to 3 pass unchanged.
        /// </summary>
        public static int Validate(int pruefart)
        {
            if (pruefart < MinIndex) { return MinIndex; }
            if (pruefart > MaxIndex) { return MaxIndex; }
            return pruefart;
        }

        /// <summary>
        /// Unknown codes, including out-of-range ones not first passed through Validate, return
        /// def, which is an empty string unless the caller supplies one.
        /// </summary>
        public static string Text(int pruefart, string def = "")
        {
            switch (pruefart)
            {
                case Haltungsweise_Dichtheitspruefung: return Localization.Text(IDS.DORREVAN_Haltungsweise_Dichtheitsprüfung, true, "");
                case Muffenpruefung: return Localization.Text(IDS.DORREVAN_Muffenprüfung, true, "");
                case Schachtpruefung: return Localization.Text(IDS.DORREVAN_Schachtprüfung, true, "");
                case Dichtheitspruefung: return Localization.Text(IDS.Dichtheitspruefung, true, "");
                default: return def;
            }
        }
    }

    public static class Abscheiderpruefarten
    {
        public const int MinIndex = Komplett_Regelfall;
        public const int Komplett_Regelfall = 0;
        public const int Komplett_Sonderfall = 1;
        public const int Einzeln_Regelfall = 2;
        public const int Einzeln_Sonderfall = 3;
        public const int MaxIndex = Einzeln_Sonderfall;

        public static int Validate(int pruefart)
        {
            if (pruefart < MinIndex) { return MinIndex; }
            if (pruefart > MaxIndex) { return MaxIndex; }
            return pruefart;
        }

        /// <summary>
        /// Each label joins two localized parts, the scope text and the case text in parentheses.
        /// For example, Einzeln_Sonderfall gives the single-components text followed by the
        /// special-case text in brackets.
        /// </summary>
        public static string Text(int pruefart, string def = "")
        {
            switch (pruefart)
            {
                case Komplett_Regelfall: return Localization.Text(IDS.DORREVAN_Komplettprüfung, true, "") + " (" + Localization.Text(IDS.DORREVAN_Regelfall, true, "") + ")";
                case Komplett_Sonderfall: return Localization.Text(IDS.DORREVAN_Komplettprüfung, true, "") + " (" + Localization.Text(IDS.DORREVAN_Sonderfall, true, "") + ")";
                case Einzeln_Regelfall: return Localization.Text(IDS.DORREVAN_einzelne_Komponenten, true, "") + " (" + Localization.Text(IDS.DORREVAN_Regelfall, true, "") + ")";
                case Einzeln_Sonderfall: return Localization.Text(IDS.DORREVAN_einzelne_Komponenten, true, "") + " (" + Localization.Text(IDS.DORREVAN_Sonderfall, true, "") + ")";
                default: return def;
            }
        }

        /// <summary>
        /// Only verfahren 33 and 34 look at pruefart, and there either Sonderfall code returns
        /// true. Verfahren 40 is true for any pruefart, and every other verfahren is false. For
        /// example, verfahren 33 with pruefart 2 gives false, and verfahren 40 with pruefart 0
        /// gives true.
        /// </summary>
        public static bool IstSonderfall(int verfahren, int pruefart)
        {
            switch (verfahren)
            {
                case 33:
                case 34:
                    {
                        if (pruefart == Abscheiderpruefarten.Komplett_Sonderfall) { return true; }
                        if (pruefart == Abscheiderpruefarten.Einzeln_Sonderfall) { return true; }
                        return false;
                    }
                case 40: return true;
                default: return false;
            }
        }
    }

    /// <summary>
    /// Unlike the test-type classes, Werkstoffe, Kanalarten, Rohrformen and Richtungen have no
    /// Validate. Callers must check against MinIndex and MaxIndex themselves or rely on Text
    /// falling back to def.
    /// </summary>
    public static class Werkstoffe
    {
        public const int MinIndex = (int)Beton;
        public const int Beton = 0;
        public const int PVC = 1;
        public const int Gusseisen = 2;
        public const int Steinzeug = 3;
        public const int KG = 4;
        public const int MaxIndex = (int)KG;

        public static string Text(int index, string def = "")
        {
            switch (index)
            {
                case Beton: return Localization.Text(IDS.Beton, true, "");
                case PVC: return Localization.Text(IDS.PVC, true, "");
                case Gusseisen: return Localization.Text(IDS.Gusseisen, true, "");
                case Steinzeug: return Localization.Text(IDS.Steinzeug, true, "");
                case KG: return Localization.Text(IDS.KG, true, "");
                default: return def;
            }
        }
    }

    public static class Kanalarten
    {
        public const int MinIndex = (int)Regenwasser;
        public const int Regenwasser = 0;
        public const int Trinkwasser = 1;
        public const int Abwasser = 2;
        public const int Kabelkanal = 3;
        public const int MaxIndex = (int)Kabelkanal;

        public static string Text(int index, string def = "")
        {
            switch (index)
            {
                case Regenwasser: return Localization.Text(IDS.Regenwasser, true, "");
                case Trinkwasser: return Localization.Text(IDS.Trinkwasser, true, "");
                case Abwasser: return Localization.Text(IDS.Abwasser, true, "");
                case Kabelkanal: return Localization.Text(IDS.Kabelkanal, true, "");
                default: return def;
            }
        }
    }

    public static class Rohrformen
    {
        public const int MinIndex = (int)Kreis;
        public const int Kreis = 0;
        public const int Eiprofil = 1;
        public const int Maulprofil = 2;
        public const int MaxIndex = (int)Maulprofil;

        public static string Text(int index, string def = "")
        {
            switch (index)
            {
                case Kreis: return Localization.Text(IDS.Kreis, true, "");
                case Eiprofil: return Localization.Text(IDS.Eiprofil, true, "");
                case Maulprofil: return Localization.Text(IDS.Maulprofil, true, "");
                default: return def;
            }
        }
    }

    /// <summary>
    /// There are only two codes, so any other index, such as 2, yields def from Text.
    /// </summary>
    public static class Richtungen
    {
        public const int MinIndex = (int)InFliessrichtung;
        public const int InFliessrichtung = 0;
        public const int GegenFliessrichtung = 1;
        public const int MaxIndex = (int)GegenFliessrichtung;

        public static string Text(int index, string def = "")
        {
            switch (index)
            {
                case InFliessrichtung: return Localization.Text(IDS.InFliessrichtung, true, "");
                case GegenFliessrichtung: return Localization.Text(IDS.GegenFliessrichtung, true, "");
                default: return def;
            }
        }
    }
}

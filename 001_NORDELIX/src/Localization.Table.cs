namespace NORDELIX
{
    using System;

    public static partial class Localization
    {
        /// <summary>
        /// The one filled table: the German text of each id is its member name with the
        /// underscores shown as spaces (DefaultEmptyString is the empty text). The other languages
        /// have no table of their own and fall back to German.
        /// </summary>
        static Localization()
        {
            foreach (IDS id in Enum.GetValues(typeof(IDS)))
                dictLANG_GERMAN[id] = (id == IDS.DefaultEmptyString) ? "" : Enum.GetName(typeof(IDS), id).Replace('_', ' ').Trim();
        }
    }
}

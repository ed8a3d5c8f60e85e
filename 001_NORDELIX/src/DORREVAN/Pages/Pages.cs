using System;
using NORDELIX.Sys;
using NORDELIX.Params;

namespace NORDELIX.DORREVAN.Pages
{

    /// <summary>
    /// Checks which ids belong to pages and which to pipe sections.
    /// </summary>
    public class Pages : NORDELIX.Params.Pages
    {
        #region Seiten-/ Parid-Beziehungen

        /// <summary>
        /// Überprüft, ob eine Id eine Seiten-Id ist.
        /// </summary>
        public static bool IsPageID(int id)
        {
            foreach (PageIDs pageId in Enum.GetValues(typeof(PageIDs)))
            {
                if ((int)pageId == id) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Überprüft, ob eine Id eine Abschnitt-Id ist.
        /// </summary>
        public static bool IsSectionID(int id)
        {
            // Ids 3001 to 3008 are the eight section parameters.
            for (int paramid = 3001; paramid <= 3008; paramid++)
            {
                if (id == paramid) { return true; }
            }
            return false;
        }

        #endregion

    }
}

using NORDELIX.Params;

namespace NORDELIX.Soft.App.Pages
{
    /// <summary>
    /// Sammlung der aktuellen (letzten) ProgrammpageID, Plan und Parameter.
    /// </summary>
    internal struct Current
    {
        /// <summary>
        /// This struct is a value type, so a copy does not track later changes to the stored page
        /// or parameter.
        /// </summary>
        public int PageID;
        public ParamPage Page;
        public ParamFuncBase Parameter;
    }
}

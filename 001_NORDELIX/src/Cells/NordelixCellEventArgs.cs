/*
 * Event data for cell events: an ID (default -1), an EFCT event code, a result flag and whether
 * the source is a group.
 */
using System;
using NORDELIX.Params;

namespace NORDELIX.Cells
{
    public class NordelixCellEventArgs : EventArgs
    {
        public int ID;
        public EFCT EventID;
        public Boolean Result;
        public Boolean IsGroup;

        public NordelixCellEventArgs(EFCT AEventID = EFCT.None)
        {
            ID = -1;
            EventID = AEventID;
            Result = false;
            IsGroup = false;
        }
    }
}

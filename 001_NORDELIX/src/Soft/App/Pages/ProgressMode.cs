using System;
using System.Collections.Generic;

namespace NORDELIX.Soft.App.Pages
{
    /// <summary>
    /// Art der Anzeige im Fortschrittsdialog
    /// </summary>
    [Flags]
    public enum ProgressMode { None = 0, State = 1, Time = 2, List = 4, Long = 8 }
}

using System;

namespace NORDELIX.Soft.App.Pages
{
    /// <summary>
    /// Mode für die SelectionPage
    /// </summary>
    [Flags]
    public enum SelectionPageMode { Default = 0, SimpleList = 1, ContinueOnTap = 2 };
}

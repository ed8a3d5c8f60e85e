using System;

using NORDELIX.DL;

namespace NORDELIX.Soft.App.Pages
{

/// <summary>
/// Event payload carrying the options screen's result and chosen read settings.
/// </summary>
public class ReadDataOptionsEventArgs : EventArgs
{
    public ProgPageResult Result;
    public DL.ReadData.Options Options;
}
}

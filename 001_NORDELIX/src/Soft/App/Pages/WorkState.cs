namespace NORDELIX.Soft.App.Pages
{
    /// <summary>
    /// Lokaler Art des AppWorkstates
    /// </summary>
    enum WorkState { Idle, Reading, Loading, Deleting, SaveToFile }
}

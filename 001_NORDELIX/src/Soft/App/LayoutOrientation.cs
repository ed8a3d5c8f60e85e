namespace NORDELIX.Soft.App
{
    /// <summary>
    /// Page layout by its side ratio: wider than high is Landscape.
    /// </summary>
    public enum LayoutOrientation
    {
        Portrait, Landscape
    }
}

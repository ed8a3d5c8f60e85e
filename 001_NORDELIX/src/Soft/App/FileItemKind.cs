namespace NORDELIX.Soft.App
{
    /// <summary>
    /// Art des Eintrages in einer FileList: Drive, Directory, File
    /// </summary>
    public enum FileItemKind { Drive, Directory, File, Empty }
}

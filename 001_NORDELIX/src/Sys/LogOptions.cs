namespace NORDELIX.Sys
{
  /// <summary>
  /// Optionen für die Message-Log-File
  /// </summary>
  public struct LogOptions
  {
    /// <summary>
    /// File is only meaningful when Active is true; as a struct, a default instance has Active
    /// false and File null.
    /// </summary>
    public bool Active;
    public LogFile File;
  }
}

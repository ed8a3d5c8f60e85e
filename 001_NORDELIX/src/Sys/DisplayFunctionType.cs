namespace NORDELIX.Sys
{
  /// <summary>
  /// Optionen für Zeitanzeige
  /// </summary>
  public enum DisplayFunctionType
  {
    /// <summary>
    /// Standard-Zeitanezige
    /// </summary>
    ShowMilliseconds,
    /// <summary>
    /// Members have implicit numbers starting at zero; reordering changes any stored or compared
    /// numeric value.
    /// </summary>
    ShowProgressBar,
    ShowProgressValue,
    ShowProgressTime,
    ShowRemaintimer
  }
}

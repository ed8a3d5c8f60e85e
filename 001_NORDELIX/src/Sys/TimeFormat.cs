namespace NORDELIX.Sys
{
  /// <summary>
  /// Darstellung der Zeit
  /// </summary>
  public enum TimeFormat
  {
    /// <summary>
    /// Default is zero, so an unset format uses the standard time display.
    /// </summary>
    Default,
    hhmmss,
    hhhmmss,
    hhmm,
    hhmmssfff
  }
}

namespace NORDELIX.Sys
{
  /// <summary>
  /// Art der Mitelung im AppStatus
  /// </summary>
  public enum DisplayMessageType
  {
    /// <summary>
    /// Member order defines the numeric values, so append new kinds at the end.
    /// </summary>
    State,
    Error,
    Success,
    Title,
    Progress,
    Control
  }
}

namespace NORDELIX.Soft.App
{
  /// <summary>
  /// Ergebnisse vom Close einer SubPage (AdtProgPage)
  /// </summary>
  public enum ProgPageResult
  {
    /// <summary>
    /// None sits in the middle, so it is not the default value; a default ProgPageResult is OK.
    /// </summary>
    OK, Cancel, Abort, Ignore, None, Retry, Yes, No, Error, NoConnection
  }
}

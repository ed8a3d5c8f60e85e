namespace NORDELIX.Soft.App.Pages
{
  /// <summary>
  /// Members carry no explicit values, so inserting one in the middle shifts the numbers of all
  /// following members.
  /// </summary>
  public enum ConnectingMode
  {
    /// <summary>
    /// Suche nach Geräten
    /// </summary>
    Search,
    /// <summary>
    /// Aufbau einer Verbindung zum Datalogger
    /// </summary>
    Connect,
    /// <summary>
    /// Trennung der Verbindung zum Datalogger
    /// </summary>
    Disconnect,
    /// <summary>
    /// Erneute Verbindung zum Datalogger
    /// </summary>
    Reconnect
  }
}

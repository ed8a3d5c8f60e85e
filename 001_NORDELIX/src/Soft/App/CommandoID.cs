namespace NORDELIX.Soft.App
{
  /// <summary>
  /// Nummer innerhalb einer Actionlist des ProgIcons
  /// </summary>
  public enum CommandoID
  {
    /// <summary>
    /// Each value is the position in an action list, so the order here must match the order of that
    /// list.
    /// </summary>
    SearchAndConnect,
    OpenFile,
    ReadData,
    Parameterisation,
    Evaluation,
    Online,
    TestParameter,
    SaveToFile,
    EMail,
    SendToDevice,
    Logbook,
    Modem
  }
}

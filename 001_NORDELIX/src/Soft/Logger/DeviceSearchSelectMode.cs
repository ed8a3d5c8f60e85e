namespace NORDELIX.Soft.Logger
{
  /// <summary>
  /// Welche Geräte sucht man im Kaskade?
  /// </summary>
  public enum DeviceSearchSelectMode
  {
    /// <summary>
    /// Nur Datalogger
    /// </summary>
    Datalogger = 0,
    /// <summary>
    /// Nur Modems (z.B. für die Eingabe der Adresse)
    /// </summary>
    iModem = 1,
    /// <summary>
    /// Alle Geräte
    /// </summary>
    AllDevices = 2,
    /// <summary>
    /// Standard: Geräteliste mit möglicherweise mehreren Geräten ist vorhanden. Man muss eine Auswahl treffen
    /// </summary>
    SelectBeforeConnecting = 3,
    /// <summary>
    /// Es wird ein Gerät gewählt, das beim letzten Mal verbunden war.
    /// Ist dies nicht verfügbar, dann wird wie mit SelectBeforeConnecting verfahren.
    /// Man sucht dann nach einem VerbindungsSchlüssel mit der höchsten ConnectionTime
    /// </summary>
    RememberPerConnection = 4,
    /// <summary>
    /// Die Geräte werden ignoriert (z.B. zum Testen)
    /// </summary>
    Ignore = 5

  }
}

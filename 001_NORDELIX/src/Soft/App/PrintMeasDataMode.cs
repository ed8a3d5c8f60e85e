namespace NORDELIX.Soft.App
{
  /// <summary>
  /// Auswahl der gedruckten Messdaten
  /// </summary>
  public enum PrintMeasDataMode
  {
    /// <summary>
    /// None is the default value, so an unset mode prints no measurement data.
    /// </summary>
    None,
    Table,
    Graphic,
    /// <summary>
    /// Kurven aller Kanäle, die nicht gefiltert sind im Ergebnis.
    /// Die Reihenfolge der Kanäle bleibt erhalten.
    /// </summary>
    Graphics,
    /// <summary>
    /// Placed last, so it has the highest value; add new modes after it to keep existing values.
    /// </summary>
    GraphicsAndTable
  }
}

namespace NORDELIX.Sys.Printer
{
  /// <summary>
  /// Orientierung bei Benutzung von ebensolchem Drucker
  /// </summary>
  public enum Orientation
  {
    /// <summary>
    /// Hochformat, z.B. A4 oder Letter Papier oder Label-Printer
    /// </summary>
    Portrait,
    /// <summary>
    /// Querformat, z.B. A4 oder Letter Papier oder Label-Printer
    /// </summary>
    Landscape,
    /// <summary>
    /// Ergibt sich durch Inhalte, wenn die Größen nicht berücksichtigt werden können
    /// </summary>
    Automatic
  }
}

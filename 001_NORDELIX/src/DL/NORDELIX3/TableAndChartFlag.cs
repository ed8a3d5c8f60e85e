namespace NORDELIX.DL.NORDELIX3
{
[System.Flags]
public enum TableAndChartFlag : byte
{
	None = 0x00,
	ShowTable = 0x01,              // Tabelle anzeigen
	ShowGraphic = 0x02,            // Diagramm anzeigen
	ShowTableAndGraphic = 0x03,    // Tabelle und Diagramm anzeigen

	/// <summary>
	/// Mask with ChartPosition before comparing. ChartTop is 0, so HasFlag(ChartTop) is always
	/// true.
	/// </summary>
	ChartPosition = 0x0C,          // Position des Diagramms

	ChartTop = 0x00,               // Diagramm über der Tabelle
	ChartBottom = 0x04,            // Diagramm unter der Tabelle
	ChartLeft = 0x08,              // Diagramm links von der Tabelle
	ChartRight = 0x0C              // Diagramm rechts von der Tabelle
}
}

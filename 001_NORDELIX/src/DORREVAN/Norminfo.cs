namespace NORDELIX.DORREVAN
{
public struct Norminfo
{
#region public data fields

	/// <summary>
	/// Must be unique across all entries.
	/// </summary>
	public int ID;					// eindeutiger Schlüsselwert
	public TestType Typ;			// Prüfungstyp
	public string Titel;			// voller Titel für Auswahlbildschirm
	public string Kurztitel;		// kurzer Titel für Kopfzeile
	public Category Kategorie;		// Kategorie
	public string Kategorietitel;	// Untertitel der Kategorie
	public bool Sichtbar;			// im Auswahlbildschirm auswählbar

#endregion
}
}

namespace NORDELIX.DORREVAN.G469
{
[System.Flags]
public enum Bewertung
{
	leer = 0,
	kleiner = 1,
	groesser = 2,
	/// <summary>
	/// gleich and Vergleich share value 3, so the two names cannot be told apart at runtime.
	/// </summary>
	gleich = 3,				// kleiner | groesser
	Vergleich = 3,			// kleiner | groesser
	Temperatur = 0x80,		// Temperatur oder Luftdruck nicht plausibel
	zuKurz = 0x40,			// Prüfzeit zu kurz
	ausserhalb = 0x20,		// gemessener Wert liegt außerhalb des Zulässigen
	Druckanstieg = 0x10		// zulässiger Druckanstieg wird nicht eingehalten
};
}

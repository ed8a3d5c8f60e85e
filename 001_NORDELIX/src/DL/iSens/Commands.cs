namespace NORDELIX.DL.iSens
{
public static class Commands
{
	/// <summary>
	/// Automatic addressing value, distinct from the iModem DefaultAddr 0xC0.
	/// </summary>
	public const byte AutoAddr = 0xFA;

	// iSens-Kommandos
	public const byte SCR = 1;			// SCR lesen und Protokolle löschen

	public const byte TestVal = 30;     // Testdaten schreiben

	public const byte WriteParams = 40;	// Std.-Parameter schreiben
	public const byte ReadParams = 41;  // Std.-Parameter lesen
	public const byte Updatedata = 42;	// Update-Daten schreiben
	public const byte RunUpdate = 43;	// Update-Software starten

	public const byte On = 48;			// Einschalten ohne Sensor zu erkennen.
	public const byte Off = 49;			// Ausschalten
	public const byte GetFlow = 73;		// Ermittle Durchfluss
	public const byte GetVal = 74;		// Aktuelle Messwerte abfragen
}
}

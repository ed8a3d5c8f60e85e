namespace NORDELIX.DL.ReadData
{
public enum ErrorCode
{
	// Erfolg
	OK = 0,         // erfolgreiches Einlesen der Daten
	Cancelled = 1,  // Vorgang vom Benutzer abgebrochen
	/// <summary>
	/// Still counts as success: a skipped block is not an error.
	/// </summary>
	Skipped = 2,    // Block übersprungen

	// Fehler
	Error = -1,             // allgemeiner Fehler
	NotConnected = -2,      // Schnittstelle nicht verbunden
	NotSupported = -3,      // angeschlossenes Gerät nicht erkannt
	NoAnswer = -4,          // kein Kanaldatenblock erhalten
	WrongCheckSum = -5,     // falsche Prüfsumme in den Kanaldaten
	InvalidTime = -6,       // ungültige Zeitangabe
	InvalidFrom = -7,       // ungültiger Beginn des Einlesezeitraums
	InvalidTill = -8,	    // ungültiges Ende des Einlesezeitraums
	NoTimeAnswer = -9,      // Zeit konnte nicht nachgesetzt werden
	WrongTimeAnswer = -10,  // falsche Antwort beim Zurücksetzen der Zeit
	ReadError = -11,        // Lesefehler

	/// <summary>
	/// Values -12 and -13 summarise several block or time failures.
	/// </summary>
	BlockError = -12,       // Fehler in einem oder mehreren Blöcken
	TimeError = -13         // Fehler beim Nachsetzen der Zeit
}
}

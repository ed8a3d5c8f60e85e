namespace NORDELIX.DORREVAN
{
public enum PageIDs
{
	Auswahl = 100,			// Auswahlbildschirm
	Allgemein = 1000,		// Allgemeine Parameter
	Parameter = 2000,		// Prüfverfahrenspezifische Parameter
	Abschnitte = 3000,		// Kanalabschnitte
	Abschnitt = 3100,       // einzelner Kanalabschnitt
	Zeiten = 4000,			// Testzeiten
	Temperaturen = 5000,	// Temperaturen
	Auswertung = 10000		// Auswertung
}
}

namespace NORDELIX.DORREVAN
{
public enum TestType
{
	unknown = -1,	// noch nicht auf korrektem Wert eingestellt
	None = 0,		// Prüfung deaktiviert
	W400 = 1,		// W400 
	Luft = 2,		// Luftdruckverfahren
	G469 = 3,		// Brauchwasserverfahren
	Wasser = 4,		// Wasserdruckverfahren
	Abscheider = 5,	// Heizölabscheider
	STIGG = 6,		// STIGG-Prüfung Bremen
	GW321 = 7,		// ATV-Schutzzonentest Grundwasser
	GE101 = 8,		// Gasleitung GE101
	ZOI = 9,		// Ausbreitungsversuch
	PNM = 10		// PNM-Prüfung
}
}

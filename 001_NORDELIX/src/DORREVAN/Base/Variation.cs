namespace NORDELIX.DORREVAN.Base
{
public enum Variation
{
	None = 0,		// Defaultzustand, entspricht DISTA-ML-Darstellung
	Auswertung = 1,	// Auswertung anzeigen
	W400V1 = 2,		// DISTA-ML-Darstellung, W400-Auwertung nach Verfahren 2004
	RLBK2a = 3,     // Parameter und Auwertung in Abschnitten, RLBK2- Auwertung
	RLBK2b = 4,     // Parameter in einer Bildschirmseite und RLBK2- Auwertung in Abschnitten
	RLBK4 = 5		// DORREVAN, G469, W400 KV/BNV/NV bzw. GE101, Schacht in einer Bildschirmseite für die ganze Haltung
}
}

namespace NORDELIX.DORREVAN.Base
{
public enum Variation
{
	None = 0,		// Defaultzustand, entspricht DISTA-ML-Darstellung
	Auswertung = 1,	// Auswertung anzeigen
	W400V1 = 2,		// DISTA-ML-Darstellung, W400-Auwertung nach Verfahren 2004
	RLBK2a = 3,     // Parameter und Auwertung in Abschnitten, RLBK2- Auwertung
	RLBK2b = 4,     // Parameter in einer Bildschirmseite und RLBK2- Auwertung in Abschnitten
	RLBK4 = 5,		// DORREVAN, G469, W400 KV/BNV/NV bzw. GE101, Schacht in einer Bildschirmseite für die ganze Haltung
	// Names used by the conversions; each stands for one of the values above, so the stored Int32 stays the same
	RLBK2 = RLBK2a,       // RLBK2-Datensatz, andere Geräte als N7 (wie ConvertFrom_RLBK2 der Basis)
	RLBK3 = RLBK2b,       // RLBK2-Datensatz von N7-Geräten
	RLBK2V3 = RLBK2b,     // RLBK2-Datensatz von N7-Geräten, gleicher Aufbau
	NORDELIX2 = RLBK4,    // NORDELIX-Datensatz Version < 2: Parameter (wie ConvertFrom_NORDELIX3 der Basis)
	NORDELIX3 = Auswertung, // NORDELIX-Datensatz Version >= 2: Auswertung
	NORDELIX20 = NORDELIX2,
	NORDELIX30 = NORDELIX3
}
}

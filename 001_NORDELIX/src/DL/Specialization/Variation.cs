namespace NORDELIX.DL.Specialization
{
public enum Variation
{
	unknown = -1,	// nicht initialisiert
	None = 0,		// Standard-Version (leer)
	W400V1,			// W400 Version 1
	RLBK2,			// RLBK2 (Rheinland-Pfalz) mit allen DORREVAN1, DORREVAN2 und G469 in der Datei
	IEC,			// IEC 
	RLBK4,			// RLBK4 (gemeinsame Richtlinie im Rheinland) mit allen DORREVAN1, DORREVAN2 und G469 in der Datei
	GW321,			// Grundwasser-Schutzzonenuntersuchung nach ATV-DVWK-Rl. A 142
	MP,				// MeasureProtocol (Universalsystem für A42/A46 etc.)	
	WLAN,			// Schleusentorkontrolle
}
}

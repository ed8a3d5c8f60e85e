namespace NORDELIX.DL.Specialization
{
[System.FlagsAttribute()]
public enum GW321Schema : uint
{
	leer = 0u,

	/// <summary>
	/// Low 16 bits hold the channel number (0 to 65535). Bits 16 to 28 are unused here.
	/// </summary>
	Kanal = 0x0000FFFF,			// Kanalnummer
	Zweitwert = 0x20000000,		// ist Haltung für zweite Auswertung
	Zugeordnet = 0x40000000,	// für W400 protokolliert
	Anzeigen = 0x80000000       // anzeigen
}
}

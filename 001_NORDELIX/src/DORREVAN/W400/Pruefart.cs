namespace NORDELIX.DORREVAN.W400
{
public enum Pruefart
{
	KV,		// Kanalverantwortlichkeit
	BNV,	// erweiterte Dichtheit
	NV		// Dichtheit
}
}

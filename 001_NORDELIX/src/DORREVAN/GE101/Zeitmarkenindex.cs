namespace NORDELIX.DORREVAN.GE101
{
public static class Zeitmarkenindex
{
	// diese Zeitmarkenindizes sind bereits im Programmcode identifiziert 
	// und können bei Modifikationen nicht verändert werden
	public const int FP_Start = 0;		// Start Atmungsphase
	public const int FP_Ende = 1;		// Ende Atmungsphase
	public const int DP_Start = 2;		// Start Prüfphase
	public const int DP_Ende = 3;		// Ende Prüfphase
}
}

/*
 * Material groups: -1 for unknown, then PE80_100, PEXa and PVCU as 0, 1 and 2.
 */
namespace NORDELIX.DORREVAN.W400
{
public enum Werkstoffgruppe
{
	unbekannt = -1,

	PE80_100 = 0,
	PEXa,
	PVCU
}
}

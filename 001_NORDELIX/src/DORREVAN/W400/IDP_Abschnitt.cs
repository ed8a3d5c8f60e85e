/*
 * Parameter IDs for one W400 section, block 3100, numbered 3101 to 3106.
 */
namespace NORDELIX.DORREVAN.W400
{
public enum IDP_Abschnitt // 3100
{
	PageID = 3100,
	Benutzt = 3101,		// 3101	
	Laenge = 3102,			// 3102
	Aussendurchmesser = 3103,	// 3103
	Innendurchmesser = 3104,	// 3104
	Wanddicke = 3105,			// 3105
	Material = 3106				// 3106
}
}

/*
 * Parameter IDs for one G469 pipe section, numbered upward from page ID 3100, the same value as
 * PageIDs.Abschnitt.
 */
namespace NORDELIX.DORREVAN.G469
{
public enum IDP_Abschnitt // 3100
{
	PageID = 3100,
	Benutzt = 3101,		// 3101
	Verlegeart = 3102,	// 3102
	Laenge = 3103,		// 3103
	Aussendurchmesser = 3104,	// 3104
	Wanddicke = 3105,			// 3105
	Nennweite = 3106,			// 3106
	Volumen = 3107,				// 3107
	VolumenBerechnet = 3108,	// 3108
	Temperatur = 3109	        // 3109
}
}

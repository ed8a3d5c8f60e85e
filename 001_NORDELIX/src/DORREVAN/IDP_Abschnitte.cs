/*
 * Parameter IDs of the section list page, block 3000. There are eight section slots, with section
 * n at 3000+n. These are followed by the title and the totals for area, length, volume, wetted
 * area and water surface.
 */
namespace NORDELIX.DORREVAN
{
public enum IDP_Abschnitte	// 3000
{
	PageID = 3000,
	Abschnitt1 = 3001,		// 3001
    Abschnitt2 = 3002,		// 3002
	Abschnitt3 = 3003,		// 3003
	Abschnitt4 = 3004,		// 3004
	Abschnitt5 = 3005,		// 3005
	Abschnitt6 = 3006,		// 3006
	Abschnitt7 = 3007,		// 3007
	Abschnitt8 = 3008,		// 3008
	Abschnitttitel = 3009,			// 3009
	Gesamtinnenflaeche = 3010,		// 3010
	Gesamtlaenge = 3011,			// 3011
	Gesamtvolumen = 3012,			// 3012
	BenetzteFlaeche = 3013,			// 3013
	Wasseroberflaeche = 3014        // 3014
}
}

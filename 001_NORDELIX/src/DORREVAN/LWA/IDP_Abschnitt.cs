/*
 * Parameter IDs for one LWA section in block 3100. Entries 3107 to 3112 carry the same names as
 * the shape bits of PipeOption in this namespace.
 */
namespace NORDELIX.DORREVAN.LWA
{
public enum IDP_Abschnitt
{
	PageID = 3100,
	Benutzt = 3101,		// 3101	
	Erweitert = 3102,	// 3102
	Abmessung1 = 3103,	// 3103
	Abmessung2 = 3104,	// 3104
	Abmessung3 = 3105,	// 3105
	Abmessung4 = 3106,	// 3106
	Rechteckig = 3107,	// 3107
	MitOben = 3108,			// 3108
	MitUnten = 3109,		// 3109
	GeradeSeite = 3110,		// 3110
	Waagerecht = 3111,		// 3111
    OhneOberflaeche = 3112 // 3112
}
}

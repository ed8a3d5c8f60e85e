/*
 * W400 time page IDs, block 4000: a manual entry and a skip entry, followed by six phase entries.
 */
namespace NORDELIX.DORREVAN.W400
{
public enum IDP_Zeiten // 4000
{
	PageID = 4000,
	Manuell = 4001,			// 4001
	Ueberspringen = 4002,	// 4002
	Entspannung = 4003,		// 4003
	Aufbringen = 4004,		// 4004
	Halten = 4005,			// 4005
	Ruhe = 4006,			// 4006
	Absenkung = 4007,		// 4007
	Hauptpruefung = 4008	// 4008
}
}

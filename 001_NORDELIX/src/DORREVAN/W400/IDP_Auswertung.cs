/*
 * Parameter IDs of the W400 evaluation page, block 10000, without gaps from 10001 to 10046. They
 * follow the test sequence: preparation, pressure build-up, a pre-test with saturation and
 * holding, the pressure drop test, a second holding phase, pressure lowering, the main test, and
 * the final result at 10046.
 */
namespace NORDELIX.DORREVAN.W400
{
public enum IDP_Auswertung // 10000
{
	PageID = 10000,
	Vorbereitung = 10001,				// 10001
	LeitungGespuelt = 10002,			// 10002
	LeitungGemolcht = 10003,			// 10003
	MolchenNichtErforderlich = 10004,	// 10004
	MassnahmenGegenSonne = 10005,		// 10005
	AngepasstesVerfahren = 10006,		// 10006
	EntspannungUeber1h = 10007,			// 10007
	Druckaufbau = 10008,				// 10008
	ZuegigerDruckaufbau = 10009,		// 10009
	Vorpruefung = 10010,				// 10010
	Saettigungsphase = 10011,			// 10011
	Haltedauer = 10012,					// 10012
	Haltenergebnis = 10013,				// 10013
	Pumpkriterium = 10014,				// 10014
	Wassermenge1 = 10015,				// 10015
	Wassermenge2 = 10016,				// 10016
	Luftanteil = 10017,					// 10017
	Druckabfallpruefung = 10018,		// 10018
	Ruhephase = 10019,					// 10019
	GemRuhedruckaenderung = 10020,		// 10020
	ZulRuhedruckaenderung = 10021,		// 10021
	Druckabfallstart = 10022,			// 10022
	Druckabfallende = 10023,			// 10023
	GemDruckabfall = 10024,				// 10024
	Mindestdruckabfall = 10025,			// 10025
	Druckabfallvergleich = 10026,		// 10026
	GemesseneAblassmenge = 10027,		// 10027
	ZulaessigeAblassmenge = 10028,		// 10028
	Ablassdruck = 10029,				// 10029
	ZweiteHaltephase = 10030,			// 10030
	Druckabsenkung = 10031,				// 10031
	/// <summary>
	/// Main test entries 10032 to 10044 include the KV and NV criteria. NvSinkkriterium, at 10045,
	/// comes after the main test result.
	/// </summary>
	Hauptpruefung = 10032,				// 10032
	Hauptpruefungsstart = 10033,		// 10033
	Hauptpruefungsende = 10034,			// 10034
	MitVerlaengerung = 10035,           // 10035
	GemessenerHauptstartdruck = 10036,	// 10036
	GemessenerHauptenddruck = 10037,	// 10037
	GemesseneHauptdruckaenderung = 10038,	// 10038
	ZulaessigeHauptdruckaenderung = 10039,	// 10039
	KvVerlaufkriterium = 10040,				// 10040
	KvSinkkriterium = 10041,				// 10041
	Hauptdruckmaximum = 10042,				// 10042
	NvPumpkriterium = 10043,				// 10043
	Hauptpruefungsergebnis = 10044,			// 10044
	NvSinkkriterium = 10045,				// 10045
	Ergebnis = 10046						// 10046
}
}

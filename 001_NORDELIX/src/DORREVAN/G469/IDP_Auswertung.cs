/*
 * Parameter IDs of the G469 evaluation page, all in the 10000 block that PageIDs.Auswertung names.
 * The IDs run without gaps from 10001 to 10041. They fall into groups: the strength test, its rest
 * phase, the tightness test with an optional extension, and the drain test. Each member's trailing
 * comment repeats its number.
 */
namespace NORDELIX.DORREVAN.G469
{
public enum IDP_Auswertung // 10000
{
	PageID = 10000,
	Festigkeitstest = 10001,            // 10001
	Festigkeitsruhezeit = 10002,        // 10002
	Festigkeitstestbeginn = 10003,      // 10003
	Festigkeitstestende = 10004,        // 10004
	Festigkeitspruefdruck = 10005,      // 10005
	Festigkeitspruefzeit = 10006,       // 10006
	GemessenesFestigkeitsdruckminimum = 10007,      // 10007
	GemessenesFestigkeitsdruckmaximum = 10008,      // 10008
	GemesseneFestigkeitsdruckaenderung = 10009,     // 10009
	ZulaessigeFestigkeitsdruckaenderung = 10010,    // 10010
	GemesseneFestigkeitstemperatur = 10011,         // 10011
	/// <summary>
	/// Rest phase entries 10012 to 10014 follow the strength test group.
	/// </summary>
	Ruhephase = 10012,                              // 10012
	Ruhephasebeginn = 10013,                        // 10013
	Ruhephasedruck = 10014,                         // 10014
	
	/// <summary>
	/// Tightness entries begin at 10015. Here the rest time comes before the test flag, while in
	/// the strength group the flag comes first at 10001.
	/// </summary>
	Dichtheitsruhezeit = 10015,       // 10015
	Dichtheitstest = 10016,           // 10016
	Dichtheitstestbeginn = 10017,     // 10017
	MitVerlaengerung = 10018,	      // 10018
	Dichtheitstestverlaengerung = 10019,        // 10019
	Dichtheitstestende = 10020,                 // 10020
	Dichtheitspruefdruck = 10021,               // 10021
	Dichtheitspruefzeit = 10022,                // 10022
	Temperatureinfluss = 10023,                 // 10023
	GemesseneDichtheitstemperatur = 10024,      // 10024
	GemesseneDichtheitstemperaturaenderung = 10025,     // 10025
	GemesseneLeitungstemperatur = 10026,       // 10026
	AbsoluteLeitungstemperatur = 10027,        // 10027
	GemessenerDichtheitsdruck = 10028,         // 10028
	GemessenerDichtheitsluftdruck = 10029,     // 10029
	GemessenerDichtheitsabsolutdruck = 10030,  // 10030
	Dichtheitsdruckaenderungen = 10031,        // 10031
	GemesseneDichtheitsdruckaenderung = 10032, // 10032
	ZulaessigeDichtheitsdruckaenderung = 10033,	// 10033
	UmweltbedingteDruckaenderung = 10034,       // 10034
	TatsaechlicheDruckaenderung = 10035,        // 10035
	MaximalZulaessigerAbfall = 10036,        // 10036

	/// <summary>
	/// Drain test entries close the block, ending at 10041.
	/// </summary>
	Ablasstest = 10037,			// 10037
	Ablassteststart = 10038,    // 10038
	GemessenerAblassdruck = 10039,      // 10039
	Ablassdruckaenderung = 10040,       // 10040
	Ablassvolumenaenderung = 10041      // 10041
}
}

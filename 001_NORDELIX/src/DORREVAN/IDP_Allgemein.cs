/*
 * Parameter IDs of the general data page, block 1000, running without gaps from 1001 to 1022. They
 * cover client, contractor, location, manholes, material, pipe shape, test type, GPS and notes.
 */
namespace NORDELIX.DORREVAN
{
public enum IDP_Allgemein // 1000
{
	PageID = 1000,
	Datum = 1001,			// 1001
    Auftraggeber = 1002,	// 1002
	Projektleitung = 1003,	// 1003
	Auftragnehmer = 1004,	// 1004
	Pruefobjekt = 1005,		// 1005
	Geraetefuehrer = 1006,	// 1006
	Adresse1 = 1007,        // 1007
	Adresse2 = 1008,        // 1008
	Ort = 1009,             // 1009
	Abschnitt = 1010,       // 1010
	Haltungsnummer = 1011,	// 1011
	Geraet = 1012,			// 1012
	Bemerkungen = 1013,		// 1013
	Schacht1 = 1014,		// 1014
	Schacht2 = 1015,		// 1015
	Kanalart = 1016,		// 1016
	Werkstoff = 1017,		// 1017
	Richtung = 1018,		// 1018
	Rohrform = 1019,		// 1019
	Pruefart = 1020,		// 1020
	GPS = 1021,				// 1021
	Hinweise = 1022			// 1022
}
}

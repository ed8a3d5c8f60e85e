/*
 * Parameter IDs of the PNM parameter page, block 2000, without gaps from 2001 to 2022. They fall
 * into four groups: sensors, line, test parameters and measured results. Each of the first three
 * groups opens with an entry named for the group (Sensoren, Leitung, Pruefparameter). The results
 * group instead starts at Zeitraum, 2017.
 */
namespace NORDELIX.DORREVAN.PNM
{
public enum IDP_Parameter // 2000
{
	PageID = 2000,
	Sensoren = 2001,                    // 2001
	Drucksensor = 2002,                 // 2002
	Erdtemperatursensor = 2003,         // 2003
	Zusatztemperatursensor = 2004,      // 2004

	Leitung = 2005,                     // 2005
	Kompensatoren = 2006,               // 2006
	Durchmesser = 2007,                 // 2007
	Buchsenabstand = 2008,              // 2008
	FaktorW2 = 2009,                    // 2009

	Pruefparameter = 2010,              // 2010
	Kompressor = 2011,                  // 2011
	Luftdruck = 2012,                   // 2012
	MOP = 2013,                         // 2013
	Pruefdruck = 2014,                  // 2014
	Beruhigungszeit = 2015,             // 2015
	Pruefzeit = 2016,                   // 2016

	Zeitraum = 2017,                    // 2017
	GemDruck = 2018,                    // 2018
	GemTemperatur = 2019,               // 2019
	GemAbfall = 2020,                   // 2020
	GemAbfallRel = 2021,                // 2021
	MaxZulAbfall = 2022,                // 2022
}
}

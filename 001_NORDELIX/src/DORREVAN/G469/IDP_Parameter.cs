/*
 * Parameter IDs of the G469 parameter page in the 2000 block, without gaps from 2001 to 2025. They
 * group the sensor choices, the pipe's dimensions, the strength test settings and the tightness
 * test settings.
 */
namespace NORDELIX.DORREVAN.G469
{
public enum IDP_Parameter // 2000
{
	PageID = 2000,
	Zeitraum = 2001,                // 2001
	Drucksensor = 2002,             // 2002
	Absolutdruck = 2003,            // 2003
	Luftdrucksensor = 2004,         // 2004
	Luftdruck = 2005,               // 2005
	Temperatursensor = 2006,        // 2006
	Volumensensor = 2007,           // 2007

	/// <summary>
	/// Pipe geometry entries run from 2008 to 2012.
	/// </summary>
	Laenge = 2008,                  // 2008
	Durchmesser = 2009,             // 2009
	Nennweite = 2010,               // 2010
	Wanddicke = 2011,               // 2011
	Freiliegend = 2012,             // 2012
		
	/// <summary>
	/// Strength test settings; here the test pressure comes before the rest time.
	/// </summary>
	Festigkeitstest = 2013,             // 2013
	Festigkeitspruefdruck = 2014,       // 2014
	Festigkeitsruhezeit = 2015,         // 2015
	Festigkeitspruefzeit = 2016,        // 2016
	ZulaessigeFestigkeitsdruckaenderung = 2017,     // 2017

	/// <summary>
	/// Tightness test settings run up to 2025, the last ID on this page.
	/// </summary>
	Dichtheitstest = 2018,          // 2018
	Dichtheitspruefdruck = 2019,    // 2019
	Dichtheitsruhezeit = 2020,      // 2020
	Dichtheitspruefzeit = 2021,     // 2021
	Dichtheitsmindestpruefzeit = 2022,      // 2022
	ZulaessigeDichtheitsdruckaenderung = 2023,      // 2023
	MaximalZulaessigerAbfall = 2024,        // 2024
	Dichtheitstestergebnis = 2025           // 2025
}
}

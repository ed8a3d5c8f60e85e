/*
 * Parameter IDs of the LWA parameter page, block 2000, without gaps from 2001 to 2027.
 */
namespace NORDELIX.DORREVAN.LWA
{
public enum IDP_Parameter
{
	PageID = 2000,
	Pruefart = 2001,			// 2001
	Abscheiderpruefart = 2002,	// 2002
	Zeitraum = 2003,			// 2003
	Grundwasserstand = 2004,    // 2004
	Nullwasserstand = 2005,		// 2005
	HoeheUeberNull = 2006,		// 2006
	
	/// <summary>
	/// Geometry, sensor and tolerance entries run from 2007 to 2015.
	/// </summary>
	Wasseroberflaeche = 2007,		// 2007
	BenetzteOberflaeche = 2008,		// 2008
	Laenge = 2009,					// 2009
	Durchmesser = 2010,				// 2010
	Pruefsensor = 2011,             // 2011
	Messgenauigkeit = 2012,			// 2012
	Pruefwerttoleranz = 2013,		// 2013
	ZulZugabeRegelfall = 2014,		// 2014
	ZulZugabeSonderfall = 2015,		// 2015

	/// <summary>
	/// Timing and test pressure come first, then the HP group from 2019 to 2021. After that come
	/// permitted and measured pairs for pressure difference, water addition and height difference,
	/// up to 2027.
	/// </summary>
	Ruhezeit = 2016,				// 2016
	Pruefzeit = 2017,				// 2017
	Pruefdruck = 2018,				// 2018
	HP = 2019,						// 2019
	HP_Zeitraum = 2020,				// 2020
	HP_Manuell = 2021,				// 2021
	ZulDruckdifferenz = 2022,		// 2022
	GemDruckdifferenz = 2023,		// 2023
	ZulWasserzugabe = 2024,			// 2024
	GemWasserzugabe = 2025,			// 2025
	ZulHoehendifferenz = 2026,      // 2026
	GemHoehendifferenz = 2027		// 2027
}
}

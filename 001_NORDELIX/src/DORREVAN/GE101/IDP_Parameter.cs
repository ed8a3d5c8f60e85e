/*
 * Parameter IDs of the GE101 parameter page, 2001 to 2022 without gaps. After the general entries,
 * the FP group covers 2007 to 2013. The DP flag follows at 2014, and its values run from 2015 to
 * 2022.
 */
namespace NORDELIX.DORREVAN.GE101
{
public enum IDP_Parameter // 2000
{
	PageID = 2000,
	Pruefart = 2001,			// 2001
	Medium = 2002,				// 2002
	Messverfahren = 2003,		// 2003
	Drucksensor = 2004,			// 2004
	Temperatursensor = 2005,	// 2005

	MOP = 2006,				// 2006
	FP = 2007,				// 2007
	FP_Pruefdruck = 2008,	// 2008
	FP_Pruefdauer = 2009,	// 2009
	FP_ZulDruckaenderung = 2010,	// 2010
	FP_Zeitraum = 2011,         // 2011
	FP_GemDruck = 2012,         // 2012
	FP_GemDruckaenderung = 2013,	// 2013
	DP = 2014,					// 2014

	DP_Pruefdruck = 2015,		// 2015
	DP_Beruhigungszeit = 2016,	// 2016
	DP_Pruefdauer = 2017,		// 2017
	DP_ZulDruckaenderung = 2018,	// 2018
	DP_Zeitraum = 2019,             // 2019
	DP_GemTemperatur = 2020,        // 2020
	DP_GemDruck = 2021,             // 2021
	DP_GemDruckaenderung = 2022     // 2022
}
}

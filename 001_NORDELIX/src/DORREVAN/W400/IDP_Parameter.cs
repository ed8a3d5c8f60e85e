/*
 * W400 parameter page IDs, block 2000: three sensors, STP, MDP and pressure lowering.
 */
namespace NORDELIX.DORREVAN.W400
{
public enum IDP_Parameter // 2000
{
	PageID = 2000,
	Drucksensor = 2001,				// 2001
	Wassersensor = 2002,			// 2002
	Mengensensor = 2003,			// 2003
	STP = 2004,						// 2004
	MDP = 2005,						// 2005
	Druckabsenkung = 2006			// 2006
}
}

/*
 * Parameter IDs for one GE101 pipe section, block 3100, numbered 3101 to 3106.
 */
namespace NORDELIX.DORREVAN.GE101
{
public enum IDP_Abschnitt // 3100
{
	PageID = 3100,
	Benutzt = 3101,			// 3101			
	Laenge = 3102,			// 3102
	Aussendurchmesser = 3103,	// 3103
	SDR = 3104,				// 3104
	Volumen = 3105,			// 3105
	VolumenBerechnet = 3106	// 3106
}
}

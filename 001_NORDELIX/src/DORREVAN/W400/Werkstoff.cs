/*
 * Pipe materials 0 to 13. PE100_SDR74 is set to 13, so the values after it restart at 5.
 */
namespace NORDELIX.DORREVAN.W400
{
public enum Werkstoff
{
	leer,		// leer

	PE80_SDR11,
	PE80_SDR74,
	
	PE100_SDR17,
	PE100_SDR11,
	PE100_SDR74 = 13,
	
	PEXa_SDR11 = 5,
	PEXa_SDR73,

	PVCU_SDR21,
	PVCU_SDR136,
	
	ST_ohne_ZM,
	GGG,
	ST_mit_ZM,
	GFK
}
}

/*
 * Numbers the test rule categories; -1 marks a disabled category and 0 the other ones.
 */
namespace NORDELIX.DORREVAN
{
public enum Category
{
	Deaktiviert = -1,
	Sonstige = 0,
	EN_1610 = 1,
	DWA_A_142 = 2,
	ATV_M_143 = 3,
	SIA190 = 4,
	DWA_A_139 = 5,
	B_2503 = 6,
	Abscheider = 7,
	W_400_2 = 8,
	G469 = 9,
	GW_321 = 10,
	STIGG = 11,
	G_E101 = 12,
	MPK = 13,
	PN = 14,
    DWA_M_149_6 = 15
}
}

/*
 * Identifies each selectable test rule. Values 0 to 56 run without gaps, grouped by rule family.
 * Later families have their own ranges: 321 and 322, 330 to 332, 340, 400 to 406, 467 to 474, and
 * 500 to 503. -1 turns testing off.
 */
namespace NORDELIX.DORREVAN
{
public enum TestnormID
{
	Deaktiviert = -1,

	EN_1610_LA_Trockene_Betonrohre = 0,
	EN_1610_LB_Trockene_Betonrohre = 1,
	EN_1610_LC_Trockene_Betonrohre = 2,
	EN_1610_LD_Trockene_Betonrohre = 3,
	EN_1610_LA_Feuchte_Betonrohre = 4,
	EN_1610_LB_Feuchte_Betonrohre = 5,
	EN_1610_LC_Feuchte_Betonrohre = 6,
	EN_1610_LD_Feuchte_Betonrohre = 7,

	EN_1610_Wasser_015_l_m2 = 8,
	EN_1610_Wasser_020_l_m2 = 9,
	EN_1610_Wasser_040_l_m2 = 10,

	ATV_M_143_6_ueber = 11,
	ATV_M_143_6_unter = 12,
	ATV_M_143_6_wasser = 13,

	Unterdruckpruefung = 14,

	SIA190_Wasser_010_l_m2_Rohrleitungen = 15,
	SIA190_Wasser_020_l_m2_Schachtpruefungen = 16,
	SIA190_Wasser_005_l_m2_GW_Schutzzone = 17,
	SIA190_Luft = 18,

	ATV_A_142_W15 = 19,
	ATV_A_142_W20 = 20,
	ATV_A_142_W40 = 21,
	ATV_A_142_LCueber = 22,
	ATV_A_142_LDueber = 23,
	ATV_A_142_LCunter = 24,
	ATV_A_142_LDunter = 25,

	DWA_A_139_Luft_LC = 26,
	DWA_A_139_Luft_LD = 27,
	DWA_A_139_LE_unter = 28,
	DWA_A_139_LF_unter = 29,
	DWA_A_139_Wasser_01 = 30,
	DWA_A_139_Wasser_02 = 31,
	DWA_A_139_Wasser_03 = 32,

	DIN_1999_100 = 33,
	DIN_4040_100 = 34,

	B_2503_Rohrpruefung_LE = 35,
	B_2503_Rohrpruefung_LF = 36,
	B_2503_Rohrpruefung_WE = 37,
	B_2503_Rohrpruefung_WF = 38,
	B_2503_Ueberwachung = 39,
	B_2503_Behaelter = 40,

	DWA_M_149_6_ueber1 = 41,
	DWA_M_149_6_ueber2 = 42,
	DWA_M_149_6_unter1 = 43,
	DWA_M_149_6_unter2 = 44,
	DWA_M_149_6_wasser1 = 45,
	DWA_M_149_6_wasser2 = 46,
	DWA_M_149_6_schacht1 = 47,
    DWA_M_149_6_schacht2 = 48,

    /// <summary>
    /// Entries 49 to 55 follow the same W15/W20/W40/LC/LD layout as entries 19 to 25, but under
    /// separate IDs.
    /// </summary>
    DWA_A_142_W15 = 49,
    DWA_A_142_W20 = 50,
    DWA_A_142_W40 = 51,
    DWA_A_142_LC_ueber = 52,
    DWA_A_142_LD_ueber = 53,
    DWA_A_142_LC_unter = 54,
    DWA_A_142_LD_unter = 55,
    Druckpruefung = 56,

	/// <summary>
	/// From here on, the IDs leave the gapless 0 to 56 run.
	/// </summary>
	GW_321 = 321,
	ZOI = 322,

	G_E101_Niedrigdruck = 330,
	G_E101_Mitteldruck = 331,
	G_E101_Hochdruck = 332,

	PN_M = 340,

	/// <summary>
	/// 400 leaves the W400 procedure open, while 401 to 406 each name one procedure.
	/// </summary>
	W400_unbestimmt = 400,
	W400_KV = 401,
	W400_BNV = 402,
	W400_NV_2004 = 403,
	W400_BNV_BWB = 404,
	W400_NV_2020 = 405,
	W400_NV_EM = 406,

	/// <summary>
	/// The undetermined G469 entry is -469, the negative of G469_C3, which keeps it clear of the
	/// 467 to 474 range.
	/// </summary>
	G469_unbestimmt = -469,
	G469_B3E = 467,
	G469_B3 = 468,
	G469_C3 = 469,
	G469_ON_DVGW = 470,
	G469_HA_DVGW = 471,
	G469_ON_AVAC = 472,
	G469_HA_AVAC = 473,
	G469_HA_ON_PVC = 474,
	
	/// <summary>
	/// STIGG entries take 500 to 503.
	/// </summary>
	STIGG_2012 = 500,
	STIGG_2012_Standard = 501,
	STIGG_2012_Präzise = 502,
	STIGG_2013 = 503
}
}

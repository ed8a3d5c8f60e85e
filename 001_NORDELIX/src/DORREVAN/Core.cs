/*
 * Provides the shared lookups and conversions for leak-test standards. It turns a numeric
 * test-standard ID into a Norminfo record with test type, category, localized title, category
 * title, short title and a visibility flag, and Kategorietitel maps each category to the prefix
 * used to shorten those titles. A second group packs non-negative decimals into 32-bit words: the
 * top two bits hold the number of decimals and the low 30 bits hold the scaled integer, with
 * UInt32.MaxValue meaning no value, and seconds use the same sentinel. The pressure helpers give
 * kPa factors and convert among mbar, bar, kPa and MPa, and Normen lists the IDs in a fixed order.
 */
using NORDELIX.Sys;
using System;
using System.Collections.Generic;

namespace NORDELIX.DORREVAN
{ 
	/// <summary>
	/// Holds no instance state. The only shared data are the pressure constant and the Normen list,
	/// and no method here reads either of them, so each result depends on the arguments and on the
	/// texts Localization.Text returns.
	/// </summary>
	public static class Core
	{
        /// <summary>
        /// Standard mean sea-level pressure. Druckumrechnung with the mbar-to-kPa factor 0.1 turns
        /// it into 101.325 kPa.
        /// </summary>
        public const Double MittlereAtmosphaerischerDruck = 1013.25; //mbar

		#region Norminfo()

		/// <summary>
		/// Builds a new Norminfo from a raw integer ID, so stored values can be passed without
		/// casting. The switch sets Typ, Kategorie, Titel and sometimes Sichtbar, and the tail then
		/// derives Kategorietitel and Kurztitel from those fields. Titles are fetched through
		/// Localization.Text on every call rather than being stored in this class.
		/// </summary>
		public static Norminfo Norminfo(Int32 id)
		{
            Norminfo result = new Norminfo();
            // The raw id is stored as given, even when it names no TestnormID member, so a record
            // built from the defaults still shows which value produced it.
            result.ID = id;

            // These defaults are what an ID outside TestnormID ends with: type None, an empty
            // title, category Sonstige and visible. The tail then gives it the localized Sonstiges
            // text as its category title.
            result.Typ = TestType.None;
            result.Titel = "";
            result.Kategorie = Category.Sonstige;
            result.Kategorietitel = "";
            // Visibility starts as true. Only cases that set Sichtbar = false are hidden, so a new
            // case is visible unless it says otherwise.
            result.Sichtbar = true;

            // Enum.IsDefined makes any int that names no TestnormID member skip the switch
            // entirely and keep the defaults above.
            if (Enum.IsDefined(typeof(TestnormID), id))
            {
                // The cast follows the IsDefined check, so normID is always a named member here.
                TestnormID normID = (TestnormID)id;
                // Each case sets the same three fields, type, category and title, and a few also
                // hide the entry. A defined member with no case here keeps the defaults, just like
                // an undefined ID.
                switch ( normID )
				{
                    // Deaktiviert is the only case with category Deaktiviert. The tail handles
                    // that category apart: it sets the short title to "-" instead of cutting a
                    // prefix.
                    case TestnormID.Deaktiviert:
                        {
                            result.Titel = Localization.Text(IDS.deaktiviert);
                            result.Typ = TestType.None;
                            result.Kategorie = Category.Deaktiviert;
                            break;
                        };

                    // The eight EN 1610 air cases differ only in method letter and pipe condition.
                    // All are air tests in category EN_1610, and the prefix "EN 1610" is cut from
                    // the localized title only when that text begins with it.
                    case TestnormID.EN_1610_LA_Trockene_Betonrohre:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.EN_1610;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_LA_Trockene_Betonrohre);
                            break;
                        };

                    case TestnormID.EN_1610_LB_Trockene_Betonrohre:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.EN_1610;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_LB_Trockene_Betonrohre);
                            break;
                        };

                    case TestnormID.EN_1610_LC_Trockene_Betonrohre:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.EN_1610;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_LC_Trockene_Betonrohre);
                            break;
                        };

                    case TestnormID.EN_1610_LD_Trockene_Betonrohre:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.EN_1610;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_LD_Trockene_Betonrohre);
                            break;
                        };

                    case TestnormID.EN_1610_LA_Feuchte_Betonrohre:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.EN_1610;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_LA_Feuchte_Betonrohre_u_andere_Mat);
                            break;
                        };

                    case TestnormID.EN_1610_LB_Feuchte_Betonrohre:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.EN_1610;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_LB_Feuchte_Betonrohre_u_andere_Mat);
                            break;
                        };

                    case TestnormID.EN_1610_LC_Feuchte_Betonrohre:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.EN_1610;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_LC_Feuchte_Betonrohre_u_andere_Mat);
                            break;
                        };

                    case TestnormID.EN_1610_LD_Feuchte_Betonrohre:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.EN_1610;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_LD_Feuchte_Betonrohre_u_andere_Mat);
                            break;
                        };

                    // The limit named in each EN 1610 water ID only selects the matching text
                    // resource; no number is computed from it here.
                    case TestnormID.EN_1610_Wasser_015_l_m2:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.EN_1610;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_Wasser_015_l_m2);
                            break;
                        };

                    case TestnormID.EN_1610_Wasser_020_l_m2:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.EN_1610;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_Wasser_020_l_m2);
                            break;
                        };

                    case TestnormID.EN_1610_Wasser_040_l_m2:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.EN_1610;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_Wasser_040_l_m2);
                            break;
                        };

                    // The ATV M 143-6 titles start with the literal "ATV M 143-6 ", which equals
                    // their category title. The tail therefore always cuts the prefix, and
                    // Kurztitel is just the localized test name. All three entries are hidden.
                    case TestnormID.ATV_M_143_6_ueber:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.ATV_M_143;
                            result.Titel = "ATV M 143-6 " + Localization.Text(IDS.DORREVAN_Luftüberdruckprüfung);
                            result.Sichtbar = false;
                            break;
                        };

                    case TestnormID.ATV_M_143_6_unter:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.ATV_M_143;
                            result.Titel = "ATV M 143-6 " + Localization.Text(IDS.DORREVAN_Luftunterdruckprüfung);
                            result.Sichtbar = false;
                            break;
                        };

                    case TestnormID.ATV_M_143_6_wasser:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.ATV_M_143;
                            result.Titel = "ATV M 143-6 " + Localization.Text(IDS.DORREVAN_Wasserdruckprüfung);
                            result.Sichtbar = false;
                            break;
                        };

                    // The generic pressure tests are filed under Sonstige, whose category title is
                    // localized text. Their Kurztitel is shortened only if the title happens to
                    // begin with that text.
                    case TestnormID.Druckpruefung:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.Sonstige;
                            result.Titel = Localization.Text(IDS.Druckpruefung);
                            break;
                        };

                    case TestnormID.Unterdruckpruefung:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.Sonstige;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_Unterdruckpruefung);
                            break;
                        };

                    // The SIA 190 water entries follow the same pattern as the EN 1610 ones: the
                    // limit in the ID picks only the text resource.
                    case TestnormID.SIA190_Wasser_010_l_m2_Rohrleitungen:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.SIA190;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_SIA190_Wasser_010_l_m2_Rohrleitungen);
                            break;
                        };

                    case TestnormID.SIA190_Wasser_020_l_m2_Schachtpruefungen:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.SIA190;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_SIA190_Wasser_020_l_m2_Schachtpruefungen);
                            break;
                        };

                    case TestnormID.SIA190_Wasser_005_l_m2_GW_Schutzzone:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.SIA190;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_SIA190_Wasser_005_l_m2_GW_Schutzzone);
                            break;
                        };

                    // SIA190_Luft is the only air test in category SIA190; the other three SIA 190
                    // entries are water tests.
                    case TestnormID.SIA190_Luft:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.SIA190;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_SIA190_Luft);
                            break;
                        };

                    // The ATV_A_142 IDs reuse EN_1610_WSZ text resources, are filed under Sonstige
                    // rather than DWA_A_142, and are hidden. An ID of this kind still gets a type
                    // and title, but Sichtbar is false.
                    case TestnormID.ATV_A_142_W15:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.Sonstige;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_WSZ_W015);
                            result.Sichtbar = false;
                            break;
                        };

                    case TestnormID.ATV_A_142_W20:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.Sonstige;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_WSZ_W020);
                            result.Sichtbar = false;
                            break;
                        };

                    case TestnormID.ATV_A_142_W40:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.Sonstige;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_WSZ_W040);
                            result.Sichtbar = false;
                            break;
                        };

                    // The four hidden ATV_A_142 air cases match the pattern of the visible
                    // DWA_A_142 air IDs further down, LC or LD with over- or underpressure.
                    case TestnormID.ATV_A_142_LCueber:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.Sonstige;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_WSZ_LCueber);
                            result.Sichtbar = false;
                            break;
                        };

                    case TestnormID.ATV_A_142_LDueber:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.Sonstige;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_WSZ_LDueber);
                            result.Sichtbar = false;
                            break;
                        };

                    case TestnormID.ATV_A_142_LCunter:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.Sonstige;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_WSZ_LCunter);
                            result.Sichtbar = false;
                            break;
                        };

                    case TestnormID.ATV_A_142_LDunter:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.Sonstige;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_EN_1610_WSZ_LDunter);
                            result.Sichtbar = false;
                            break;
                        };

                    // DWA-A 139
                    case TestnormID.DWA_A_139_Luft_LC:
                        {
                            // These titles are a literal prefix plus localized text. With the
                            // category prefix "DWA-A 139", the tail cuts the title down to "LC "
                            // followed by that text, so a text of "Luft" gives Kurztitel "LC
                            // Luft".
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.DWA_A_139;
                            result.Titel = "DWA-A 139 LC " + Localization.Text(IDS.Luft);
                            break;
                        };

                    case TestnormID.DWA_A_139_Luft_LD:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.DWA_A_139;
                            result.Titel = "DWA-A 139 LD " + Localization.Text(IDS.Luft);
                            break;
                        };

                    // The LE and LF underpressure variants are hidden here, although both are
                    // still listed in Normen.
                    case TestnormID.DWA_A_139_LE_unter:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.DWA_A_139;
                            result.Titel = "DWA-A 139 LE " + Localization.Text(IDS.Luftunterdruck);
                            result.Sichtbar = false;
                            break;
                        };

                    case TestnormID.DWA_A_139_LF_unter:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.DWA_A_139;
                            result.Titel = "DWA-A 139 LF " + Localization.Text(IDS.Luftunterdruck);
                            result.Sichtbar = false;
                            break;
                        };

                    // The DWA-A 139 water limits are fixed in the literal suffix, written with a
                    // decimal comma, and are not taken from localization.
                    case TestnormID.DWA_A_139_Wasser_01:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.DWA_A_139;
                            result.Titel = "DWA-A 139 " + Localization.Text(IDS.Wasser) + " 0,10 l/m²";
                            break;
                        };

                    case TestnormID.DWA_A_139_Wasser_02:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.DWA_A_139;
                            result.Titel = "DWA-A 139 " + Localization.Text(IDS.Wasser) + " 0,20 l/m²";
                            break;
                        };

                    case TestnormID.DWA_A_139_Wasser_03:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.DWA_A_139;
                            result.Titel = "DWA-A 139 " + Localization.Text(IDS.Wasser) + " 0,30 l/m²";
                            break;
                        };

                    // DIN 1999-100 and DIN 4040-100 share type and category Abscheider. That
                    // category's title is localized, so shortening depends on the translated text.
                    case TestnormID.DIN_1999_100:
                        {
                            result.Typ = TestType.Abscheider;
                            result.Kategorie = Category.Abscheider;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_DIN_1999_100);
                            break;
                        };

                    case TestnormID.DIN_4040_100:
                        {
                            result.Typ = TestType.Abscheider;
                            result.Kategorie = Category.Abscheider;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_DIN_4040_100);
                            break;
                        };

                    // B 2503 puts several test types under one category: LE, LF and the monitoring
                    // test are air, WE and WF are water, and the container test is typed
                    // Abscheider.
                    case TestnormID.B_2503_Rohrpruefung_LE:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.B_2503;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_B_2503_Rohrpruefung_LE);
                            break;
                        };

                    case TestnormID.B_2503_Rohrpruefung_LF:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.B_2503;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_B_2503_Rohrpruefung_LF);
                            break;
                        };

                    case TestnormID.B_2503_Rohrpruefung_WE:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.B_2503;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_B_2503_Rohrpruefung_WE);
                            break;
                        };

                    case TestnormID.B_2503_Rohrpruefung_WF:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.B_2503;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_B_2503_Rohrpruefung_WF);
                            break;
                        };

                    case TestnormID.B_2503_Ueberwachung:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.B_2503;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_B_2503_Ueberwachungspruefung);
                            break;
                        };

                    case TestnormID.B_2503_Behaelter:
                        {
                            result.Typ = TestType.Abscheider;
                            result.Kategorie = Category.B_2503;
                            result.Titel = Localization.Text(IDS.DORREVAN_Vorschrift_B_2503_Behaelterpruefung);
                            break;
                        };

                    // DWA-M 149-6 titles join the literal prefix, a localized test name and a
                    // localized limit label with "1" or "2". The tail cuts "DWA-M 149-6", so a
                    // title of prefix + X + " (" + Y + " 1)" gives Kurztitel "X (Y 1)".
                    case TestnormID.DWA_M_149_6_ueber1:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.DWA_M_149_6;
                            result.Titel = "DWA-M 149-6 " + Localization.Text(IDS.DORREVAN_Luftüberdruckprüfung) + " (" + Localization.Text(IDS.Grenzwert) + " 1)";
                            break;
                        };

                    case TestnormID.DWA_M_149_6_ueber2:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.DWA_M_149_6;
                            result.Titel = "DWA-M 149-6 " + Localization.Text(IDS.DORREVAN_Luftüberdruckprüfung) + " (" + Localization.Text(IDS.Grenzwert) + " 2)";
                            break;
                        };

                    case TestnormID.DWA_M_149_6_unter1:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.DWA_M_149_6;
                            result.Titel = "DWA-M 149-6 " + Localization.Text(IDS.DORREVAN_Luftunterdruckprüfung) + " (" + Localization.Text(IDS.Grenzwert) + " 1)";
                            break;
                        };

                    case TestnormID.DWA_M_149_6_unter2:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.DWA_M_149_6;
                            result.Titel = "DWA-M 149-6 " + Localization.Text(IDS.DORREVAN_Luftunterdruckprüfung) + " (" + Localization.Text(IDS.Grenzwert) + " 2)";
                            break;
                        };

                    case TestnormID.DWA_M_149_6_wasser1:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.DWA_M_149_6;
                            result.Titel = "DWA-M 149-6 " + Localization.Text(IDS.DORREVAN_Wasserdruckprüfung) + " (" + Localization.Text(IDS.Grenzwert) + " 1)";
                            break;
                        };

                    case TestnormID.DWA_M_149_6_wasser2:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.DWA_M_149_6;
                            result.Titel = "DWA-M 149-6 " + Localization.Text(IDS.DORREVAN_Wasserdruckprüfung) + " (" + Localization.Text(IDS.Grenzwert) + " 2)";
                            break;
                        };

                    // The shaft tests are typed Wasser, the same as the DWA-M 149-6 water pressure
                    // cases above them.
                    case TestnormID.DWA_M_149_6_schacht1:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.DWA_M_149_6;
                            result.Titel = "DWA-M 149-6 " + Localization.Text(IDS.DORREVAN_Schachtprüfung) + " (" + Localization.Text(IDS.Grenzwert) + " 1)";
                            break;
                        };

                    case TestnormID.DWA_M_149_6_schacht2:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.DWA_M_149_6;
                            result.Titel = "DWA-M 149-6 " + Localization.Text(IDS.DORREVAN_Schachtprüfung) + " (" + Localization.Text(IDS.Grenzwert) + " 2)";
                            break;
                        };

                    // These DWA-A 142 IDs are visible and filed in category DWA_A_142, unlike the
                    // hidden ATV_A_142 ones. Their titles start with "DWA-A 142 ", so Kurztitel
                    // drops that prefix. Trim then removes only the spaces at the ends, not those
                    // inside the text.
                    case TestnormID.DWA_A_142_W15:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.DWA_A_142;
                            result.Titel = "DWA-A 142 " + Localization.Text(IDS.Wasser) + "  0,15 l/m²";
                            break;
                        };

                    case TestnormID.DWA_A_142_W20:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.DWA_A_142;
                            result.Titel = "DWA-A 142 " + Localization.Text(IDS.Wasser) + "  0,20 l/m²";
                            break;
                        };

                    case TestnormID.DWA_A_142_W40:
                        {
                            result.Typ = TestType.Wasser;
                            result.Kategorie = Category.DWA_A_142;
                            result.Titel = "DWA-A 142 " + Localization.Text(IDS.Wasser) + "  0,40 l/m²";
                            break;
                        };

                    // The DWA-A 142 air entries use the literal "DWA-A 142 LC " or "DWA-A 142 LD "
                    // prefix, so their Kurztitel starts with the method letters.
                    case TestnormID.DWA_A_142_LC_ueber:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.DWA_A_142;
                            result.Titel = "DWA-A 142 LC " + Localization.Text(IDS.DORREVAN_Luftüberdruck);
                            break;
                        };

                    case TestnormID.DWA_A_142_LD_ueber:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.DWA_A_142;
                            result.Titel = "DWA-A 142 LD " + Localization.Text(IDS.DORREVAN_Luftüberdruck);
                            break;
                        };

                    case TestnormID.DWA_A_142_LC_unter:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.DWA_A_142;
                            result.Titel = "DWA-A 142 LC " + Localization.Text(IDS.Luftunterdruck);
                            break;
                        };

                    case TestnormID.DWA_A_142_LD_unter:
                        {
                            result.Typ = TestType.Luft;
                            result.Kategorie = Category.DWA_A_142;
                            result.Titel = "DWA-A 142 LD " + Localization.Text(IDS.Luftunterdruck);
                            break;
                        };

                    // GW 321, ZOI, G E101 and PN-M each have their own TestType. ZOI is filed
                    // under category MPK, whose category title is the literal "MPK".
                    case TestnormID.GW_321:
                        {
                            result.Typ = TestType.GW321;
                            result.Kategorie = Category.GW_321;
                            result.Titel = Localization.Text(IDS.DORREVAN_GW321_Titel);
                            break;
                        };

                    case TestnormID.ZOI:
                        {
                            result.Typ = TestType.ZOI;
                            result.Kategorie = Category.MPK;
                            result.Titel = Localization.Text(IDS.DORREVAN_ZOI_Titel);
                            break;
                        };

                    // The three G E101 pressure levels share type GE101 and differ only in the
                    // localized level name that follows the literal prefix.
                    case TestnormID.G_E101_Niedrigdruck:
                        {
                            result.Typ = TestType.GE101;
                            result.Kategorie = Category.G_E101;
                            result.Titel = "G E101 " + Localization.Text(IDS.DORREVAN_G_E101_Niedrigdruck);
                            break;
                        };

                    case TestnormID.G_E101_Mitteldruck:
                        {
                            result.Typ = TestType.GE101;
                            result.Kategorie = Category.G_E101;
                            result.Titel = "G E101 " + Localization.Text(IDS.DORREVAN_G_E101_Mitteldruck);
                            break;
                        };

                    case TestnormID.G_E101_Hochdruck:
                        {
                            result.Typ = TestType.GE101;
                            result.Kategorie = Category.G_E101;
                            result.Titel = "G E101 " + Localization.Text(IDS.DORREVAN_G_E101_Hochdruck);
                            break;
                        };

                    // The standard number is appended at the end in brackets, so the title starts
                    // with localized text and not with "PN-M". Kurztitel is shortened only if that
                    // text itself begins with "PN-M".
                    case TestnormID.PN_M:
                        {
                            result.Typ = TestType.PNM;
                            result.Kategorie = Category.PN;
                            result.Titel = Localization.Text(IDS.Dichtheitspruefung) + " [PN-M 34503]";
                            break;
                        };

                    // The undetermined W 400-2 entry is hidden, puts the standard in brackets at
                    // the end of its title and, unlike its siblings, does not appear in Normen.
                    case TestnormID.W400_unbestimmt:
                        {
                            result.Typ = TestType.W400;
                            result.Kategorie = Category.W_400_2;
                            result.Titel = Localization.Text(IDS.Dichtheitspruefung) + " [W 400-2]";
                            result.Sichtbar = false;
                            break;
                        };

                    // The visible W 400-2 methods start with the literal "W 400-2 ", which equals
                    // the category title. Their Kurztitel is therefore the method text plus any
                    // suffix, for example the Normalverfahren text followed by " (2004)".
                    case TestnormID.W400_KV:
                        {
                            result.Typ = TestType.W400;
                            result.Kategorie = Category.W_400_2;
                            result.Titel = "W 400-2 " + Localization.Text(IDS.Kontraktionsverfahren);
                            break;
                        };

                    case TestnormID.W400_BNV:
                        {
                            result.Typ = TestType.W400;
                            result.Kategorie = Category.W_400_2;
                            result.Titel = "W 400-2 " + Localization.Text(IDS.DORREVAN_W400_2_BNV);
                            break;
                        };

                    // BNV_BWB differs from BNV only by the literal " (BWB)" suffix.
                    case TestnormID.W400_BNV_BWB:
                        {
                            result.Typ = TestType.W400;
                            result.Kategorie = Category.W_400_2;
                            result.Titel = "W 400-2 " + Localization.Text(IDS.DORREVAN_W400_2_BNV) + " (BWB)";
                            break;
                        };

                    // The two plain Normalverfahren entries are told apart only by the "(2004)"
                    // suffix; W400_NV_2020 has no suffix.
                    case TestnormID.W400_NV_2004:
                        {
                            result.Typ = TestType.W400;
                            result.Kategorie = Category.W_400_2;
                            result.Titel = "W 400-2 " + Localization.Text(IDS.Normalverfahren) + " (2004)";
                            break;
                        };

                    case TestnormID.W400_NV_2020:
                        {
                            result.Typ = TestType.W400;
                            result.Kategorie = Category.W_400_2;
                            result.Titel = "W 400-2 " + Localization.Text(IDS.Normalverfahren);
                            break;
                        };

                    case TestnormID.W400_NV_EM:
                        {
                            result.Typ = TestType.W400;
                            result.Kategorie = Category.W_400_2;
                            result.Titel = "W 400-2 " + Localization.Text(IDS.Normalverfahren) + " (" + Localization.Text(IDS.einflussminimiert, false) + ")";
                            break;
                        };

                    // G469_unbestimmt follows the same pattern as W400_unbestimmt: it is hidden,
                    // has a bracketed title and is not listed in Normen.
                    case TestnormID.G469_unbestimmt:
                        {
                            result.Typ = TestType.G469;
                            result.Kategorie = Category.G469;
                            result.Titel = Localization.Text(IDS.Dichtheitspruefung) + " [G 469]";
                            result.Sichtbar = false;
                            break;
                        };

                    // The G 469 method titles append the method code in brackets, and B3E adds a
                    // second localized word inside those brackets.
                    case TestnormID.G469_B3:
                        {
                            result.Typ = TestType.G469;
                            result.Kategorie = Category.G469;
                            result.Titel = "G 469 " + Localization.Text(IDS.Druckmessverfahren) + " (B 3)";
                            break;
                        };

                    case TestnormID.G469_B3E:
                        {
                            result.Typ = TestType.G469;
                            result.Kategorie = Category.G469;
                            result.Titel = "G 469 " + Localization.Text(IDS.Druckmessverfahren) + " (B 3 " + Localization.Text(IDS.Erweitert, false) + ")";
                            break;
                        };

                    case TestnormID.G469_C3:
                        {
                            result.Typ = TestType.G469;
                            result.Kategorie = Category.G469;
                            result.Titel = "G 469 " + Localization.Text(IDS.Praezisionsdruckmessverfahren) + " (C 3)";
                            break;
                        };

                    // The DVGW, AVAC and PVC variants take their whole title from one text
                    // resource. Their Kurztitel depends on whether that text begins with "G 469".
                    case TestnormID.G469_ON_DVGW:
                        {
                            result.Typ = TestType.G469;
                            result.Kategorie = Category.G469;
                            result.Titel = Localization.Text(IDS.G469_ON_DVGW);
                            break;
                        };

                    case TestnormID.G469_HA_DVGW:
                        {
                            result.Typ = TestType.G469;
                            result.Kategorie = Category.G469;
                            result.Titel = Localization.Text(IDS.G469_HA_DVGW);
                            break;
                        };

                    case TestnormID.G469_ON_AVAC:
                        {
                            result.Typ = TestType.G469;
                            result.Kategorie = Category.G469;
                            result.Titel = Localization.Text(IDS.G469_ON_AVAC);
                            break;
                        };

                    case TestnormID.G469_HA_AVAC:
                        {
                            result.Typ = TestType.G469;
                            result.Kategorie = Category.G469;
                            result.Titel = Localization.Text(IDS.G469_HA_AVAC);
                            break;
                        };

                    case TestnormID.G469_HA_ON_PVC:
                        {
                            result.Typ = TestType.G469;
                            result.Kategorie = Category.G469;
                            result.Titel = Localization.Text(IDS.G469_HA_ON_PVC);
                            break;
                        };

                    // STIGG_2012 has a fixed, non-localized title and is hidden. The title starts
                    // with the category prefix "ST-IGG", so Substring(6) and Trim give Kurztitel
                    // "-0301:2012".
                    case TestnormID.STIGG_2012:
                        {
                            result.Typ = TestType.STIGG;
                            result.Kategorie = Category.STIGG;
                            result.Titel = "ST-IGG-0301:2012";
                            result.Sichtbar = false;
                            break;
                        };

                    // The visible ST-IGG entries take their whole titles from text resources, so
                    // their Kurztitel depends on whether that text begins with "ST-IGG".
                    case TestnormID.STIGG_2012_Standard:
                        {
                            result.Typ = TestType.STIGG;
                            result.Kategorie = Category.STIGG;
                            result.Titel = Localization.Text(IDS.DORREVAN_STIGG_0301_2012_Standardverfahren);
                            break;
                        };

                    case TestnormID.STIGG_2012_Präzise:
                        {
                            result.Typ = TestType.STIGG;
                            result.Kategorie = Category.STIGG;
                            result.Titel = Localization.Text(IDS.DORREVAN_STIGG_0301_2012_Präzisionsverfahren);
                            break;
                        };

                    case TestnormID.STIGG_2013:
                        {
                            result.Typ = TestType.STIGG;
                            result.Kategorie = Category.STIGG;
                            result.Titel = Localization.Text(IDS.DORREVAN_STIGG_0302_2013);
                            break;
                        };
                }
            }

            // Deaktiviert gets its localized label as category title and "-" as short title,
            // skipping the prefix cut. Kurztitel is not among the defaults, so both branches here
            // assign it on every path.
            if (result.Kategorie == Category.Deaktiviert)
            {
                result.Kategorietitel = Localization.Text(IDS.deaktiviert); 
                result.Kurztitel = "-";
            }
            else
            {
                // Kategorietitel is derived from the category rather than set in each case.
                // Changing a prefix in Kategorietitel therefore changes both this field and how
                // titles are shortened.
                result.Kategorietitel = Kategorietitel(result.Kategorie);
                result.Kurztitel = result.Titel;

                // The cut happens only when the full title begins with the category title. For a
                // title "G 469 " + X + " (B 3)", Substring(5) leaves " X (B 3)", and Trim turns it
                // into "X (B 3)". Titles that do not start with the prefix keep their full text as
                // Kurztitel.
                if (result.Titel.StartsWith(result.Kategorietitel))
                {
                    result.Kurztitel = result.Kurztitel.Substring(result.Kategorietitel.Length);
                    result.Kurztitel = result.Kurztitel.Trim();
                }
            }

            return result;
		}

		#endregion Norminfo()

        #region Kategorietitel

        /// <summary>
        /// Maps a category to the text that is both its displayed category title and the prefix
        /// Norminfo cuts from titles. Most categories return literal standard names, while
        /// Deaktiviert, Abscheider and every unlisted category use localized text. Each literal
        /// must match the literal title prefixes in Norminfo character for character, otherwise
        /// Kurztitel keeps the full title.
        /// </summary>
        public static String Kategorietitel(Category kategorie)
        {
            switch (kategorie)
            {
                // This returns the same localized label that Norminfo assigns directly for
                // Deaktiviert, so both paths agree.
                case Category.Deaktiviert: return Localization.Text(IDS.deaktiviert);
                case Category.EN_1610: return "EN 1610";
                case Category.DWA_A_142: return "DWA-A 142";
                case Category.ATV_M_143: return "ATV M 143-6";
                case Category.SIA190: return "SIA 190";
                case Category.DWA_A_139: return "DWA-A 139";
                case Category.B_2503: return "B 2503";
                case Category.Abscheider: return Localization.Text(IDS.Abscheider);
                case Category.W_400_2: return "W 400-2";
                case Category.G469: return "G 469";
                case Category.GW_321: return "GW 321";
                case Category.STIGG: return "ST-IGG";
                case Category.G_E101: return "G E101";
                case Category.MPK: return "MPK";
                case Category.PN: return "PN-M";
                case Category.DWA_M_149_6: return "DWA-M 149-6";
                // The default covers Sonstige and any other category without a case here.
                default: return Localization.Text(IDS.Sonstiges);
            }
        }

        #endregion Kategorietitel

        #region LongwordToDouble()

        /// <summary>
        /// Decodes a packed value and discards the digit count; the UInt32.MaxValue sentinel gives
        /// -1.0.
        /// </summary>
        public static double LongwordToDouble(UInt32 val)
		{
			Int32 digits = 0;
			return LongwordToDouble(val, ref digits, -1.0);
		}

		/// <summary>
		/// Same decode, but the caller chooses the value returned for the sentinel.
		/// </summary>
		public static double LongwordToDouble(UInt32 val, double def)
		{
            int digits = 0;
			return LongwordToDouble(val, ref digits, def);
        }

        /// <summary>
        /// Decode that reports the number of decimals through digits and returns -1.0 for the
        /// sentinel.
        /// </summary>
        public static double LongwordToDouble(UInt32 val, ref Int32 digits)
		{
			return LongwordToDouble(val, ref digits, -1.0);
		}

        /// <summary>
        /// The top two bits give the number of decimals (00 is 0, 01 is 1, 10 is 2, 11 is 3) and
        /// the low 30 bits give the scaled integer. Example: in 0x800004D2 the top bits are 10, so
        /// digits = 2, and 0x4D2 = 1234 gives 12.34.
        /// </summary>
        public static double LongwordToDouble(UInt32 val, ref Int32 digits, double def)
		{
			double result = def;

			// digits is reset first, so a sentinel input reports 0 decimals together with def.
			digits = 0;
			// The sentinel must be tested before the bit split. Its top bits are 11 and its low 30
			// bits are all set, so it would otherwise decode to 1073741823 / 1000 = 1073741.823.
			if (val != UInt32.MaxValue)
			{
				// A top-bit pattern of 00 matches no case and leaves digits at 0.
				switch (val & 0xC0000000)
				{
					case 0x40000000:
						{
							digits = 1;
							break;
						}
					case 0x80000000:
						{
							digits = 2;
							break;
						}
					case 0xC0000000:
						{
							digits = 3;
							break;
						}
				}

				// The masked field is at most 1073741823; it becomes a double before being divided
				// by 10 to the power of digits.
				result = val & 0x3FFFFFFF;
				result /= Math.Pow(10.0, (double)digits);
			}
			return result;
		}

		/// <summary>
		/// Picks the fewest decimals, from 0 to 3, that represent val once it is rounded to
		/// thousandths, then packs it with the two-argument overload. Example: 12.5 gives norm
		/// 12500; 12500 % 1000 = 500 but 12500 % 100 = 0, so digits = 1 and the word is 125 |
		/// 0x40000000. 3.0 gives digits 0, and 0.125 gives digits 3.
		/// </summary>
		public static uint DoubleToLongword(double val)
		{
			try
			{
				// Values that fail NORDELIX.Sys.Core.IsValid, and negative values, fall through to
				// the sentinel, because the 30-bit field has no sign.
				if (NORDELIX.Sys.Core.IsValid(val) && val.CompareTo(0.0) >= 0)
				{
					// Rounding to thousandths first means any part finer than 0.001 is lost before
					// the decimal count is chosen. The Int64 is wider than the 30-bit field being
					// targeted.
					Int64 norm = (Int64)Math.Round(val * 1000.0);
					Int32 digits = 3;
					if ((norm % 1000) == 0)
						digits = 0;
					else if ((norm % 100) == 0)
						digits = 1;
					else if ((norm % 10) == 0)
						digits = 2;

					// The count chosen above only sets the precision; the packing, clamping and
					// masking happen in the overload.
					return DoubleToLongword(val, digits);
				}
			}
			catch { }

			// This return is reached for invalid or negative input and after a swallowed
			// exception. LongwordToDouble turns this sentinel back into the caller's default.
			return UInt32.MaxValue;
		}

        /// <summary>
        /// Packs val with an explicit number of decimals, clamped to 0..3 because only two bits
        /// hold it. Example: val 12.34 with digits 2 gives Round(1234.0) = 1234, then OR 0x80000000
        /// gives 0x800004D2, which LongwordToDouble turns back into 12.34.
        /// </summary>
        public static uint DoubleToLongword(double val, int digits)
		{
			// The sentinel is set in advance, so invalid, negative or failing input returns it
			// unchanged.
			uint result = UInt32.MaxValue;
			try
			{
				if (NORDELIX.Sys.Core.IsValid(val) && val.CompareTo(0.0) >= 0)
				{
					// Out-of-range counts are clamped rather than rejected: 5 becomes 3 and -1
					// becomes 0.
					digits = Math.Max(digits, 0);
					digits = Math.Min(digits, 3);

					result = (uint)Math.Round(val * Math.Pow(10.0, (double)digits));
					// Clearing the top two bits makes room for the digit code. Any bits of the
					// scaled value above the low 30 are dropped here, so the usable range is up to
					// 1073741823 units of 10 to the power of minus digits.
					result &= 0x3FFFFFFF;

					// A count of 0 sets no flag bits, which matches the path in LongwordToDouble
					// where no case applies and digits stays 0.
					switch (digits)
					{
						case 1: { result |= 0x40000000; break; };
						case 2: { result |= 0x80000000; break; };
						case 3: { result |= 0xC0000000; break; };
						default: { break; };
					}
				}
			}
			catch { }

			return result;
		}

		/// <summary>
		/// Seconds use the same sentinel as packed values: UInt32.MaxValue means no value and
		/// returns -1. Other values are cast directly, with no digit bits.
		/// </summary>
		public static Int32 LongwordToSeconds(UInt32 val)
		{
			if (val != UInt32.MaxValue)
				return (Int32)val;

			return -1;
		}

		/// <summary>
		/// Inverse of LongwordToSeconds: any negative count, including the -1 that
		/// LongwordToSeconds returns for no value, becomes the UInt32.MaxValue sentinel, so -1
		/// converts back and forth unchanged.
		/// </summary>
		public static uint SecondsToLongword(Int32 seconds)
		{
			if (seconds >= 0)
				return (UInt32)seconds;

			return UInt32.MaxValue;
		}

		#endregion LongwordToDouble()

		#region UmrechnungsfaktorInKPa()

		/// <summary>
		/// Returns the factor that multiplies a value in the given unit to give kPa, matching unit
		/// names without regard to case. Example: 2.5 bar × 100.0 = 250 kPa. Any other string,
		/// including null or an unknown unit, falls through to the mbar factor 0.1 rather than
		/// raising an error.
		/// </summary>
		public static double UmrechnungsfaktorInKPa(String einheit)
        {
            if (String.Compare(einheit, "MPA", true) == 0)
                return 1000.0;

            if (String.Compare(einheit, "KPA", true) == 0)
                return 1.0;

            if (String.Compare(einheit, "bar", true) == 0)
                return 100.0;

            // mbar
            return 0.1;
        }

        #endregion UmrechnungsfaktorInKPa()

        #region Druckumrechnung

        /// <summary>
        /// Converts between mbar, bar, kPa and MPa, matching unit names without regard to case.
        /// Example: 250 mbar to kPa gives 250 × 0.1 = 25. If either unit is not one of these four,
        /// or AWert fails IsValid, the input is returned unchanged, so an unknown unit acts as if
        /// no conversion were needed.
        /// </summary>
        public static double Druckumrechnung(double AWert, String AVonEinheit, String ANachEinheit)
        {
            if (NORDELIX.Sys.Core.IsValid(AWert))
            {
                try
                {
                    // Each source block returns as soon as the target unit matches. A known source
                    // with an unknown target falls through the later blocks, which cannot match,
                    // to the final return.
                    if (String.Compare(AVonEinheit, "mbar", true) == 0)
                    {
                        if (String.Compare(ANachEinheit, "mbar", true) == 0)
                            return AWert * 1.0;

                        if (String.Compare(ANachEinheit, "bar", true) == 0)
                            return AWert * 0.001;

                        if (String.Compare(ANachEinheit, "kPa", true) == 0)
                            return AWert * 0.1;

                        if (String.Compare(ANachEinheit, "MPa", true) == 0)
                            return AWert * 0.0001;
                    }

                    // From bar the factors are powers of ten: 1 bar is 1000 mbar, 100 kPa or 0.1
                    // MPa.
                    if (String.Compare(AVonEinheit, "bar", true) == 0)
                    {
                        if (String.Compare(ANachEinheit, "mbar", true) == 0)
                            return AWert * 1000.0;

                        if (String.Compare(ANachEinheit, "bar", true) == 0)
                            return AWert * 1.0;

                        if (String.Compare(ANachEinheit, "kPa", true) == 0)
                            return AWert * 100.0;

                        if (String.Compare(ANachEinheit, "MPa", true) == 0)
                            return AWert * 0.1;
                    }

                    if (String.Compare(AVonEinheit, "kPa", true) == 0)
                    {
                        if (String.Compare(ANachEinheit, "mbar", true) == 0)
                            return AWert * 10.0;

                        if (String.Compare(ANachEinheit, "bar", true) == 0)
                            return AWert * 0.01;

                        if (String.Compare(ANachEinheit, "kPa", true) == 0)
                            return AWert * 1.0;

                        if (String.Compare(ANachEinheit, "MPa", true) == 0)
                            return AWert * 0.001;
                    }

                    // From MPa: 1 MPa is 10000 mbar, 10 bar or 1000 kPa, the inverses of the mbar,
                    // bar and kPa factors above.
                    if (String.Compare(AVonEinheit, "MPa", true) == 0)
                    {
                        if (String.Compare(ANachEinheit, "mbar", true) == 0)
                            return AWert * 10000.0;

                        if (String.Compare(ANachEinheit, "bar", true) == 0)
                            return AWert * 10.0;

                        if (String.Compare(ANachEinheit, "kPa", true) == 0)
                            return AWert * 1000.0;

                        if (String.Compare(ANachEinheit, "MPa", true) == 0)
                            return AWert * 1.0;
                    }
                }
                catch { }
            }

            // One return serves invalid values, unknown unit pairs and any exception caught above.
            return AWert;
        }

        #endregion Druckumrechnung

        #region Normen

        /// <summary>
        /// Lists TestnormID members in a fixed order, grouped by standard family with Deaktiviert
        /// first rather than sorted by enum value. It includes IDs that Norminfo marks hidden (the
        /// ATV entries, DWA-A 139 LE and LF, and STIGG_2012), so a consumer must check Sichtbar
        /// itself. W400_unbestimmt and G469_unbestimmt, which Norminfo does handle, are not listed.
        /// </summary>
        public static List<TestnormID> Normen = new List<TestnormID>() 
		{ 
			TestnormID.Deaktiviert,
			TestnormID.ATV_A_142_LCueber,
			TestnormID.ATV_A_142_LDueber,
			TestnormID.ATV_A_142_LCunter,
			TestnormID.ATV_A_142_LDunter,
			TestnormID.ATV_A_142_W15,
			TestnormID.ATV_A_142_W20,
			TestnormID.ATV_A_142_W40,
			TestnormID.ATV_M_143_6_ueber,
			TestnormID.ATV_M_143_6_unter,
			TestnormID.ATV_M_143_6_wasser,
			TestnormID.B_2503_Rohrpruefung_LE,
			TestnormID.B_2503_Rohrpruefung_LF,
			TestnormID.B_2503_Rohrpruefung_WE,
			TestnormID.B_2503_Rohrpruefung_WF,
			TestnormID.B_2503_Ueberwachung,
			TestnormID.B_2503_Behaelter,
			TestnormID.DWA_A_139_Luft_LC,
			TestnormID.DWA_A_139_Luft_LD,
			TestnormID.DWA_A_139_LE_unter,
			TestnormID.DWA_A_139_LF_unter,
			TestnormID.DWA_A_139_Wasser_01,
			TestnormID.DWA_A_139_Wasser_02,
			TestnormID.DWA_A_139_Wasser_03,
			TestnormID.DWA_A_142_LC_ueber,
			TestnormID.DWA_A_142_LD_ueber,
			TestnormID.DWA_A_142_LC_unter,
			TestnormID.DWA_A_142_LD_unter,
			TestnormID.DWA_A_142_W15,
			TestnormID.DWA_A_142_W20,
			TestnormID.DWA_A_142_W40,
			TestnormID.DWA_M_149_6_ueber1,
			TestnormID.DWA_M_149_6_ueber2,
			TestnormID.DWA_M_149_6_unter1,
			TestnormID.DWA_M_149_6_unter2,
			TestnormID.DWA_M_149_6_wasser1,
			TestnormID.DWA_M_149_6_wasser2,
			TestnormID.DWA_M_149_6_schacht1,
			TestnormID.DWA_M_149_6_schacht2,
			TestnormID.EN_1610_LA_Trockene_Betonrohre,
			TestnormID.EN_1610_LB_Trockene_Betonrohre,
			TestnormID.EN_1610_LC_Trockene_Betonrohre,
			TestnormID.EN_1610_LD_Trockene_Betonrohre,
			TestnormID.EN_1610_LA_Feuchte_Betonrohre,
			TestnormID.EN_1610_LB_Feuchte_Betonrohre,
			TestnormID.EN_1610_LC_Feuchte_Betonrohre,
			TestnormID.EN_1610_LD_Feuchte_Betonrohre,
			TestnormID.EN_1610_Wasser_015_l_m2,
			TestnormID.EN_1610_Wasser_020_l_m2,
			TestnormID.EN_1610_Wasser_040_l_m2,
			TestnormID.G_E101_Niedrigdruck,
			TestnormID.G_E101_Mitteldruck,
			TestnormID.G_E101_Hochdruck,
			TestnormID.GW_321,
			TestnormID.SIA190_Luft,
			TestnormID.SIA190_Wasser_010_l_m2_Rohrleitungen,
			TestnormID.SIA190_Wasser_020_l_m2_Schachtpruefungen,
			TestnormID.SIA190_Wasser_005_l_m2_GW_Schutzzone,
			TestnormID.DIN_1999_100,
			TestnormID.DIN_4040_100,
			TestnormID.Druckpruefung,
			TestnormID.Unterdruckpruefung,
			TestnormID.ZOI,
			TestnormID.PN_M,
			TestnormID.W400_KV,
			TestnormID.W400_BNV,
			TestnormID.W400_BNV_BWB,
			TestnormID.W400_NV_2020,
			TestnormID.W400_NV_EM,
			TestnormID.W400_NV_2004,
			TestnormID.G469_B3,
			TestnormID.G469_B3E,
			TestnormID.G469_C3,
			TestnormID.G469_ON_DVGW,
			TestnormID.G469_HA_DVGW,
			TestnormID.G469_ON_AVAC,
			TestnormID.G469_HA_AVAC,
			TestnormID.G469_HA_ON_PVC,
			TestnormID.STIGG_2012,
			TestnormID.STIGG_2012_Standard,
			TestnormID.STIGG_2012_Präzise,
			TestnormID.STIGG_2013
		};

		#endregion Normen
	}
}

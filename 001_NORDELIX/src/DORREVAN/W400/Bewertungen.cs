namespace NORDELIX.DORREVAN.W400
{
[System.FlagsAttribute()]
internal enum Bewertungen
{
	leer = 0x0000,					// Keine Bewertung vorhanden
	ZeitEingehalten = 0x0001,		// Der Prüfvorgang ist ligt in den zulässigen Zeiten

	//KV, BNV, NV
	NV_Bewertet = 0x0004,			// NV, BNV: Prüfvorgang wurde überhaupt bewertet
	NV_Ok = 0x0008,					// NV, BNV: Verant

	BNV_Bewertet = 0x0010,			//      BNV: Prüfvorgang auf erweiterte Dichtheit bewertet
	BNV_Ok = 0x0020,				//      BNV: erweiterte Dichtheit hat bestanden

	KV_Bewertet = 0x0040,				//KV:       Verantwortlichkeitsprüfung bewertet
	KV_Ok = 0x0080,						//KV:       Verantwortlichkeitsprüfung positiv
	/// <summary>
	/// 0x54 is NV_Bewertet, BNV_Bewertet and KV_Bewertet combined (0x04 | 0x10 | 0x40).
	/// </summary>
	Bewertet = 0x0054,                  //KV, BNV, NV:  allgemeine Bewertung vorhanden
	/// <summary>
	/// 0xA8 is NV_Ok, BNV_Ok and KV_Ok combined (0x08 | 0x20 | 0x80).
	/// </summary>
	TestOk = 0x00A8,					//KV, BNV, NV:  allgemein ok

	Detailbewertung = 0x100,		// Liste der Detailinformationen vorhanden

	//KV Detailinformationen
	Detail1 = 0x0200,			//KV:   Der gemessene Luftdruck am Testende ist min. 50 mbar größer als die vorgeschriebene Entspannungszeit
	Detail2 = 0x0400,			//KV:   Der gemessene Luftdruck am Testende ist min. 10 mbar kleiner als die vorgeschriebene Druckaufbauzeit
	Detail3 = 0x0800,			//KV:   Die gemessene Messzeit ist min. 2 min länger als die vorgeschriebene Ruhezeit
	Detail4 = 0x1000,			//KV:   Der gemessene Luftdruck fiel am Testende min. 1,0 mbar tiefer als die vorgeschriebene Testdauer
	Detail5 = 0x2000,			//KV:   Der gemessene Luftdruck am Testende fiel um mehr als 25 mbar
	Detail6 = 0x4000,			//KV:   Die gemessene Druckabfallzeit von 2,5 mbar in Sekunden überschreitet die vorgeschriebene Mindestdruckabfallzeit von 5s

	/// <summary>
	/// Same bits as Detailbewertung and Detail1 to Detail6, named for KV.
	/// </summary>
	KV_Detailbewertung = 0x100,			// KV: Liste der Detailinformationen vorhanden
	KV_EntspannungszeitOk = 0x200,      // KV: Entspannungszeit ist in Ordnung (Detail 1)
	KV_DruckaufbauzeitOk = 0x400,       // KV: Druckaufbau geht zu langsam (Detail 2)
	KV_RuhezeitOk = 0x800,              // KV: Prüfzeit ist zu kurz (Detail 3)
	KV_MinDruckverlustOk = 0x1000,      // KV: Der Druckverlust ist zu gering (Detail 4)
	KV_MaxDruckverlustOk = 0x2000,      // KV: Der Druckverlust ist zu hoch (Detail 5)
	KV_DruckbfallzeitOk = 0x4000,       // KV: Mindestdruckabfallzeit wird unterschitten (Detail 6)

	//NV  Detailinformationen
	NV_Detailbewertung = 0x0100,	// NV:   Liste der Detailinformationen vorhanden
	NV_ErsteHaltezeitOk = 0x0200,	// NV:   Die erste vorschriftsgemäße Haltezeit wurde eingehalten
	NV_GesamthaltezeitOk = 0x0400	// NV:   Die vorschriftsgemäße Gesamthaltezeit wurde eingehalten
}
}

namespace NORDELIX.DORREVAN.LWA
{
[System.FlagsAttribute()]
internal enum PipeOption : ushort
{
	None = 0x0000,				// zu der Haltung sind keine Angaben abgelegt
	Rechteckig = 0x0001,		// Rechteckiger Querschnitt
	LaengeInM = 0x0002,         // Längen in m (statt cm)
	MitOben = 0x0004,			// Wasserstände bis Oberkante
	MitUnten = 0x0008,			// Wasserstände bis Unterkante
	GeradeSeite = 0x0010,		// gerade Seite
	Waagerecht = 0x0020,		// Wasserstand in Höhe der Rohrachse
    OhneOberflaeche = 0x0040,  // Wasserstand ohne Rohrachse für Benetzungsverlust
    Benutzt = 0x0080,			// Leitung ist benutzt
	/// <summary>
	/// Bit 8 does not fit into the byte-sized SectionRLBK2Option.
	/// </summary>
	Erweitert = 0x0100			// es existieren Erweiterungsparameter
}
}

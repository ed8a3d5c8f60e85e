namespace NORDELIX.DL.Specialization
{
[System.Flags]
public enum SectionRLBK2Option : byte
{
	None = 0x00,
	Rechteckig = 0x01,            // Rechteckiger Querschnitt
	LaengeInM = 0x02,             // Längen in m (statt cm)
	MitOben = 0x04,               // Wasserstände bis Oberkante
	MitUnten = 0x08,              // Wasserstände bis Unterkante
	GeradeSeite = 0x10,           // gerade Seite
	Waagerecht = 0x20,            // Wasserstand in Höhe der Rohrachse
	OhneOberflaeche = 0x40,       // Wasserstand ohne Rohrachse für Benetzungsverlust
	Benutzt = 0x80                // verwendet
}
}

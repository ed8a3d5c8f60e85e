namespace NORDELIX.DL.Specialization
{
public enum TestTypeRLBK2 : byte
{
	None = 0x00,        // keine RLBK2-Prüfung, Kenner nur aus Vollständigkeit
	Schacht = 4,		// KontrollverAlternative Schacht
	W400 = 1,			// Kenner für W400r
	DORREVAN = 2,			// Kenner für DORREVAN1/2
	G469 = 3			// Kenner für G469
}
}

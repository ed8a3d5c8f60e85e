namespace NORDELIX.DL.Specialization
{
public enum TestTypeRLBK4 : byte
{
	None = 0x00,        // kein RLBK4-Test, Kenner nur aus Vollständigkeit
	Schacht = 4,		// KontrollverAlternative Schacht
	W400 = 1,			// Kenner "RL"
	DORREVAN1 = 2,			// Kenner "L1" - bedingt verwendet
	G469 = 3,			// Kenner "GD"
	STIGG = 5,			// Kenner "SC"
	GE101 = 6,			// Kenner "GE"
	ZOI = 7,			// Kenner "ZO"
	PNM = 8				// Kenner "PN"
}
}

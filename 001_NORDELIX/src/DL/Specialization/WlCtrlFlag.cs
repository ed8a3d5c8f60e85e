namespace NORDELIX.DL.Specialization
{
[System.Flags]
public enum WlCtrlFlag : byte
{
	Active = 0x80,        // Schleuse aktiviert
	UseIP1 = 0x01,		  // IP-Adresse 1 verwenden
	UseIP2 = 0x02,		  // IP-Adresse 2 verwenden
	UseIP3 = 0x04,		  // IP-Adresse 3 verwenden
	UseIP4 = 0x08		  // IP-Adresse 4 verwenden
}
}

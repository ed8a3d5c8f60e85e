namespace NORDELIX.DORREVAN.GE101
{
[System.FlagsAttribute()]
internal enum PipeOption : ushort
{
	None = 0x0000,				// zu der Haltung sind keine Angaben abgelegt
	ManuellesVolumen = 0x100	// Volumen wird eingegeben und nicht berechnet
}
}

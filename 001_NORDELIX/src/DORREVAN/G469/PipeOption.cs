namespace NORDELIX.DORREVAN.G469
{
[System.FlagsAttribute()]
internal enum PipeOption : ushort
{
	None = 0x0000,				// zu der Haltung sind keine Angaben abgelegt
	ManuellesVolumen = 0x100,	// Volumen wird eingegeben und nicht berechnet

	/// <summary>
	/// Two-bit field. Read it with value &amp; Verlegeart. verfuellt is 0, so HasFlag cannot detect
	/// it.
	/// </summary>
	Verlegeart = 0x3,			// Verlegeart der Leitung
    verfuellt = 0,				// verfüllt
    eingesandet = 1,			// eingesandet
    freiliegend = 2,			// freiliegend
    sonstiges = 3				// sonstiges
}
}

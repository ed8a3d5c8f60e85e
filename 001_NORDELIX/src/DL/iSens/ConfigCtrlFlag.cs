namespace NORDELIX.DL.iSens
{
[System.Flags]
public enum ConfigCtrlFlag : ushort
{
	None = 0x0000,

	/// <summary>
	/// Two-bit field. Example: a value of 0x0002 means two decimal places.
	/// </summary>
	Digits = 0x0003,			// Bitmaske für Nachkommastellen
	Digits0 = 0x0000,			// keine Nachkommastelle
	Digits1 = 0x0001,			// eine Nachkommastelle
	Digits2 = 0x0002,			// zwei Nachkommastellen
	Digits3 = 0x0003,			// drei Nachkommastellen

	Lin = 0x0004,				// Linearisierung verwenden

	Namur = 0x0010,				// Alarmmodus aktiv
	Impulse = 0x0020,			// Impulsmodus aktiv

	/// <summary>
	/// Two-bit field at bits 6-7. The value 0x00C0 has no named meaning.
	/// </summary>
	TimeBase = 0x00C0,			// Bitmaske Zeitbasis
	TimeBase_s = 0x0000,		// Pulswertdimension ist l/s
	TimeBase_min = 0x0040,		// Pulswertdimension ist l/min
	TimeBase_h = 0x0080,		// Pulswertdimension ist l/h

	/// <summary>
	/// Encoding runs in reverse: the largest value (0x000C) is LoLo and 0 is Hi.
	/// </summary>
	DigRate = 0x000C,			// Bitmaske Schaltverzögerung
	DigRate0 = 0x000C,			// Schaltverzögerung LoLo
	DigRate1 = 0x0008,			// Schaltverzögerung Lo
	DigRate2 = 0x0004,			// Schaltverzögerung hi
	DigRate3 = 0x0000			// Schaltverzögerung Hi
}
}

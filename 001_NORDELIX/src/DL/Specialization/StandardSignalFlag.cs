namespace NORDELIX.DL.Specialization
{
[System.Flags]
public enum StandardSignalFlag : byte
{
	Used = 0x80,          // Signal verwendet
	Impulse = 0x40,       // Signal ist impulsweise anzusteuern
	Visible = 0x20,       // Signal wird angezeigt
	Store = 0x10,         // Signal wird protokolliert

	/// <summary>
	/// Two-bit field giving 0 to 3 decimal places. Example: value 0x92 gives 2 digits, Used and
	/// Store.
	/// </summary>
	Digits = 0x03         // Nachkommastellen     
}
}

namespace NORDELIX.DL.iModem
{
public static class Commands
{
	/// <summary>
	/// Default device address used when none is configured.
	/// </summary>
	public const byte DefaultAddr = 0xC0;   // Adresse des iModem

	public const byte Header = 0x00;		// Kanalkopfdaten lesen und setzen
	public const byte Variablen = 0x01;		// Aktuelle Variablenwerte lesen und setzen
	public const byte Parameter = 0x02;		// Geräteparameter lesen und setzen
	public const byte Logbuch = 0x03;		// Logbuchdaten einlesen und löschen
	public const byte Update = 0x04;		// FTP-Update Kommando senden
	/// <summary>
	/// Only the lower 7 bits carry the command address.
	/// </summary>
	public const byte SysCtrl = 0x05;       // Systemkontrollkommando (untere Adr 7-Bit)
}
}

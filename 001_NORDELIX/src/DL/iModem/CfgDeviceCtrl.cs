namespace NORDELIX.DL.iModem
{
[System.Flags]
public enum CfgDeviceCtrl : ushort
{
	None = 0x0000,

	Rechargeable = 0x8000,			// Akku ist aufladbar
	FTP_Update = 0x4000,			// FTP-Update beim Einschalten
	HTTP_Server = 0x2000,			// HTTP-Server aktiviert
	VPN = 0x1000,   				// VPN ist aktiviert
	IPsec = 0x800,  				// IPsec ist aktiviert
	FTP_Mode = 0x400,               // FTP-Modus (1 = Aktiv, 0 = Passiv)
	/// <summary>
	/// Mask with TS and compare the result. TS_Auto is 0, and TS_LTE equals the mask itself, so
	/// HasFlag cannot tell the states apart.
	/// </summary>
	TS = 0x300,                     // 2-Bit: TechnologyState
	TS_Auto = 0x000,				// - Automatic
	TS_GPRS = 0x100,
	TS_UMTS = 0x200,				// - 3. Generation
	TS_LTE = 0x300,					// - 4. Generation
	FTPS_off = 0x080,				// Unterdrückt FTPS 
	ExtPower = 0x40					// Mit Netzteil 7,5V Direkt aus Netzteil versorgen
};
}

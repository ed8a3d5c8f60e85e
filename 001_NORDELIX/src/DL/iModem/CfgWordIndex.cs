namespace NORDELIX.DL.iModem
{
public enum CfgWordIndex
{
	/// <summary>
	/// Phone book entry n uses index 2(n-1) for its name and 2(n-1)+1 for its number. Example:
	/// entry 3 is at 4 and 5.
	/// </summary>
	PhoneBookName1 = 0,      	// Nummer 1: Name
	PhoneBookNumber1 = 1,		// Nummer 1: Telefonnummer
	PhoneBookName2 = 2,			// Nummer 2: Name
	PhoneBookNumber2 = 3,		// Nummer 2: Telefonnummer
	PhoneBookName3 = 4,			// Nummer 3: Name
	PhoneBookNumber3 = 5,		// Nummer 3: Telefonnummer
	PhoneBookName4 = 6,			// Nummer 4: Name
	PhoneBookNumber4 = 7,		// Nummer 4: Telefonnummer
	PhoneBookName5 = 8,			// Nummer 5: Name
	PhoneBookNumber5 = 9,		// Nummer 5: Telefonnummer
	PhoneBookName6 = 10,		// Nummer 6: Name
	PhoneBookNumber6 = 11,		// Nummer 6: Telefonnummer
	PhoneBookName7 = 12,		// Nummer 7: Name
	PhoneBookNumber7 = 13,		// Nummer 7: Telefonnummer
	PhoneBookName8 = 14,		// Nummer 8: Name
	PhoneBookNumber8 = 15,		// Nummer 8: Telefonnummer
	/// <summary>
	/// Event slots 16 to 23. Event_Dig0 to Event_Dig3 (20 to 23) belong to the CfgEventFlag bits
	/// Dig0 to Dig3.
	/// </summary>
	Event_TimeFrame = 16,		// Ereignis: Zeitfenster
	Event_PowerFailure = 17,	// Ereignis: Netzspannungsausfall
	Event_Battery = 18,			// Ereignis: Batterie
	Event_DeviceFailure = 19,	// Ereignis: Gerätestörung
	Event_Dig0 = 20,			// Ereignis: Dig0
	Event_Dig1 = 21,			// Ereignis: Dig1
	Event_Dig2 = 22,			// Ereignis: Dig2
	Event_Dig3 = 23,			// Ereignis: Dig3
	AlertMessage = 24,			// Alarmtext
	ShortText = 25,				// Short-Text
	Modeminit = 26,				// Modeminit
	DialCommando = 27,			// Anwahlnummer
	PIN = 28,					// PIN
	Servicecenter = 29,			// Servicecenter
	SMS_Number_Mail = 30,       // Absendernummer (E-Mail)
	GPRS_APN_Server = 31,		// APN Server
	GPRS_Username = 32,			// GPRS Username
	GPRS_Password = 33,			// GPRS Password
	GPRS_DNS_Server1 = 34,		// GPRS DNS Server 1
	GPRS_DNS_Server2 = 35,		// GPRS DNS Server 2
	UDP_Port = 36,				// UDP Port für SMS
	TCP_Port = 37,				// TCP Port
	SMTP_Server = 38,			// SMTP Server
	SMTP_User = 39,				// SMTP User
	SMTP_Password = 40,			// SMTP Password
	SMTP_Domain = 41,			// SMTP Domain
	MailAddress = 42,			// Empfängeradresse (E-Mail-Adresse)
	DSfG_Password = 43,			// DSfG Password
	DSfG_Station = 44,			// DSfG Stationsort
	FTP_Server = 45,			// FTP Server
	FTP_User = 46,				// FTP User
	FTP_Password = 47,			// FTP Password
	FTP_Port = 48,				// FTP Port
	FTP_Upload = 49,			// FTP Upload
	NTP_Server = 50,			// NTP-Server für Zeitsynchronisation
	Password = 51				// Passwort
}
}

namespace NORDELIX.DL.iModem
{
public enum ReceiverType
{
	None = 0x00,		// no receiver
	SMS = 0x01,			// SMS-Receiver
	eMail = 0x02,		// E-Mail-Receiver
	Centre = 0x03		// Centre-Receiver
}
}

namespace NORDELIX.DL.iModem
{
[System.Flags]
public enum CfgDeviceFlag : byte
{
	None = 0x00,		
	DeviceType = 0x01,   		// 0: Repeater 1: Telekom
	/// <summary>
	/// Inverted meaning: a set bit means 57600, not 115200.
	/// </summary>
	Baud = 0x02,     			// 0: 57600 1: 115200 Baud, invertiert!
	Fix = 0x04,      			// 0: Temp 1: Fix
	Infrared = 0x08, 			// 0: Infrarot aus 1: Infrarot aktiv
	/// <summary>
	/// DSfG and IEC1107 share the infrared hardware with Infrared.
	/// </summary>
	DSfG = 0x10,    			// 0: DSfG off 1: DSfG on wird hardwaremässig von Infrarot geteilt
	IEC1107 = 0x20,			    // 0: IEC1107 off 1: IEC1107 on wird hardwaremässig von Infrarot geteilt
	Bat36V = 0x40,               // 0: Akku 24 V 1: Akku 36 V
	Roaming = 0x80				// 0: kein Roaming 1: Roaming
};
}

namespace NORDELIX.DL.iModem
{
[System.Flags]
public enum CfgEventFlag : byte
{
	None = 0x00,
	WinCtrl = 0x01,    			// In das Zeitfenster wechseln
	BatCtrl = 0x02,		        // bei Störung der Batterie 
	ExtCtrl = 0x04,	        	// bei Störung der Externen Spannung
	DevAlarm = 0x08,	        // bei Störung des Moduls (CPU)
	Dig0 = 0x10,		        // senden der SMS aktiv, wenn Pin 4 Hi
	Dig1 = 0x20,		        // senden der SMS aktiv, wenn Pin 2 Hi
	Dig2 = 0x40,		        // senden der SMS aktiv, wenn Pin 6 Hi
	Dig3 = 0x80		            // senden der SMS aktiv, wenn Pin 3 Hi
};
}

namespace NORDELIX.DORREVAN.G469
{
public enum RLBK4_Kennung : byte
{
	B3 = 35,			// DORREVAN1
	B3E = 36,			// DORREVAN1E
	ON_DVGW = 37,		// G469
	HA_DVGW = 38,		// G469
	ON_AVAC = 39,		// G469
	HA_AVAC = 40,		// G469
	HA_ON_PVC = 41,		// G469
	C3 = 51				// DORREVAN2
}
}

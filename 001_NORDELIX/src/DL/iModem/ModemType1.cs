namespace NORDELIX.DL.iModem
{
	/// <summary>
	/// Transfer system of the modem, as the TS bits of CfgDeviceCtrl give it.
	/// </summary>
	public enum ModemType1
	{
		None    = 0,
		GPRS    = 1,
		UMTS    = 2,
		Auto    = 3,
	}
}

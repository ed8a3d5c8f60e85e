namespace NORDELIX.DL.N7.Boot
{
	public enum DeviceTargetModule
	{
		ZD = 0,   // DataLogger, Iv3
		ZM,       // MiniLog
		DM,       // MiniSens, DCU
	};
}

namespace NORDELIX.DL
{
	/// <summary>
	/// XModem transfer mode (XModemSendParams.Mode) of a modem update; 2 is the firmware mode of
	/// the iModem update.
	/// </summary>
	public enum UpdateMode
	{
		Modem = 2,
	}

	/// <summary>
	/// XModemSendParams.Startmode: TRB sends the 11-byte baud/mode/size block ahead of the
	/// command (start mode 1).
	/// </summary>
	public enum UpdateStartMode
	{
		TRB = 1,
	}
}

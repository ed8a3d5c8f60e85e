namespace NORDELIX.DL
{
	/// <summary>
	/// Command bytes of the logbook and update requests. Log, LGDL (delete log) and Update are
	/// those of LoRaWan.Commands; DscInput, the default of the generic logbook, is the log
	/// command of NX and N7 (0x0E).
	/// </summary>
	public enum DeviceCommandID : byte
	{
		Log         = LoRaWan.Commands.Log,
		LGDL        = LoRaWan.Commands.DeleteLog,
		DscInput    = 14,
		Update      = LoRaWan.Commands.Update,
	}
}

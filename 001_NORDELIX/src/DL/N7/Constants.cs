namespace NORDELIX.DL.N7
{
	/// <summary>
	/// Command and confirmation bytes of the N7 protocol. The command codes are those of
	/// Commands; the confirmations follow the NX protocol, which uses the same framing
	/// ('R' reads, 'W' writes, 'B' boot writes, 'X' XModem).
	/// </summary>
	public static class Constants
	{
		// Commands
		public const byte CMD_Read_Header            = Commands.Header;
		public const byte CMD_Read_Variables         = Commands.Vars;
		public const byte CMD_Read_Configuration     = Commands.Config;
		public const byte CMD_Read_Extension         = Commands.Extension;
		public const byte CMD_Send_Extension         = Commands.Extension;
		public const byte CMD_Measurement            = Commands.CurVals;
		public const byte CMD_Read_Measurement_Data  = Commands.SendTmData;
		public const byte CMD_Read_System            = Commands.SCR;
		public const byte CMD_Read_Linearization     = Commands.Linearisation;
		public const byte CMD_Send_Linearization     = Commands.Linearisation;
		public const byte CMD_Send_Linearisation     = Commands.Linearisation;
		public const byte CMD_Read_Precondition      = Commands.Events;
		public const byte CMD_Send_Precondition      = Commands.Events;
		public const byte CMD_Update                 = Commands.Update;
		// The time synchronisation frame is the one NX sends with 0x1C.
		public const byte CMD_Programming_Mode       = Commands.TimeSync;
		// NX asks for boot confirmation with the variables command and '?'.
		public const byte CMD_Send_Configuration_Boot = Commands.Vars;
		// Chosen: neither N7 nor NX shows a code for the sensor identification; 20 is the even
		// code Commands leaves free.
		public const byte CMD_Read_Identification    = 20;

		// Confirmations
		public const byte CONF_Read                  = 0x52; // 'R'
		public const byte CONF_Send                  = 0x57; // 'W'
		public const byte CONF_Send_Configuration    = 0x58; // 'X', XModem transfer (NX: 0x1E, 0x58)
		public const byte CONF_Send_Configuration_Boot = 0x42; // 'B'
		public const byte CONF_Boot_Parameters       = 0x3F; // '?'
		public const byte CONF_Boot_OK               = 1;
		public const byte CONF_Time_Synchronisation  = 0x57; // 'W', as NX
		public const byte CONF_Read_Minute_Compressed = 0x53; // 'S', as NX compressed memory
		// Chosen: no value shows in N7 or NX for the following confirmations.
		public const byte CONF_Read_XModem           = 0x58; // 'X'
		public const byte CONF_Read_Position         = 0x50; // 'P'
		public const byte CONF_Read_Minute           = 0x4D; // 'M'
		public const byte CONF_Read_TestPhase        = 0x54; // 'T'
		public const byte CONF_Send_OK               = 1;    // the device's block acknowledge, like its final 1

		// Status
		public const byte STS_SyncSOH                = 0x21; // sub-code of the NX time synchronisation frame
	}
}

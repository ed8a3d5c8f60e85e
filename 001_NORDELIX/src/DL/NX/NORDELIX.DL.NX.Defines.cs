using System;

namespace NORDELIX.DL.NX
{
	/// <summary>
	/// Uart2_115200Bd and IMODEM share bit 0x8000, so which one applies depends on the device.
	/// </summary>
	[Flags]
	public enum ScrCtrl : ushort
	{
		None				= 0x0000,
		Uart2_115200Bd		= 0x8000, // Uart2: 0=9600, 1=115200 Bd//  Bit15 of scr_Ctrl set: Baudrate Change after Restart, not restored from EEPROM
		IMODEM              = 0x8000, // 3200i Flag
		Uart2_RS485_Master	= 0x4000, // Uart2: 0=?, 1=RS485 Master // Servorine
		Uart1_115200Bd		= 0x0080, // Uart1: 0=9600, 1=115200 Bd
		Auto_SZ_WZ			= 0x0001, // Time Mode normal / Auto SZ_WZ
		CSV_Backup			= 0x0002, // Identifies that the CSV file of a previous C# application is present
		iBat                = 0x0004  // Battery Mode DCU
	}

	[Flags]
	public enum ScrFlag : ushort
	{
		None			= 0x0000,
		Print			= 0x8000, // PrinterType
		YearLogger		= 0x4000, // JahresLogger
		G469			= 0x2000, // German Parameter
		W400			= 0x1000, // Spezial Parameter
		Rechargeable	= 0x0800, // Internal Rechargeable / External Battery Mode
		N6_5plus		= 0x0400, // DORREVAN K5 Version 
		IEC60870		= 0x0200, // IEC60870 Modem added
		Gazmodem		= 0x0100, // Gazmodem added
		LCD				= 0x0080, // Mini LogX with LCD
		ExtCfg			= 0x0040, // has XModem Memory
		Switch			= 0x0020, // Taster vorhanden (i3/4)
		Bluetooth		= 0x0010, // Bluetooth
		MSecs			= 0x0008, // ms time
		/// <summary>
		/// Memory is a 3-bit number taken with &amp; 0x0007.
		/// </summary>
		Memory			= 0x0007, // Mode of Memory device (see SCR.MemoryType)
	}

    [Flags]
    public enum PrgCtrl : ushort
    {
        None            = 0x0000,
        MeasActive      = 0x8000,
    }

    [Flags]
	public enum CfgFlag : ushort
	{
		None			= 0x0000,
		/// <summary>
		/// Contrast is a 6-bit value (0 to 63) in the low bits. The bits above it are separate
		/// flags.
		/// </summary>
		Contrast		= 0x003F,
		SmpMode			= 0x0040, // Sensor-Anregungsmodus: 0=Gleichzeitig, 1=Nacheinander
		MemMode			= 0x0080, // außerhalb Win32-Api: 1=Mess_Stop bei MeaMem_Full, 0=MeaMem_Ring
		MemType			= 0x0100, // 0=RingSp, 1=Memory-Card | MemMode_Ring / MemMode_Stop
		LCDOnTime		= 0x0200, // Light On Time 0=permanent, 1 = 5sec
		DailyBackUp		= 0x0400, // BackUp Enabled
		BackUpMemReset	= 0x0800, // BackUp and MeasMemoryReset at End-of-BackUp
		ShortAlertSave	= 0x1000, // Alarm Bereich MMC/SD Card Handling
		PrinterType		= 0x2000,
		WeeklyBackUp	= 0x4000,
		PrinterType2	= 0x8000,
	}

	public enum SystemChannelType : ushort
	{
		off					= 0,
		PowerConsumption	= 1,
		BatteryVoltage		= 2,
		ChargingCurrent		= 3,
		Temperature			= 4,
		ForcePressure		= 5,
		Reserve6			= 6,
		Reserve7			= 7,
		Reserve8			= 8,
		Reserve9			= 9,
		Reserve10			= 10,
		Reserve11			= 11,
		Reserve12			= 12,
		Reserve13			= 13,
		Reserve14			= 14,
		Reserve15			= 15
	};

	[Flags]
	public enum HeaderFlag : byte
	{
		None            = 0x00,
		/// <summary>
		/// The low three bits are the memory type, a number, and the bits above them are flags.
		/// </summary>
		Memory			= 0x07,
		MSecs			= 0x08,
		IRmode			= 0x10,
		Switch			= 0x20,
		XKonfig			= 0x40,	/* XModem Memory Card is there */
		LCDtype			= 0x80	/* Contrast Switch 0=NORMAL/POS , 1=NEGATIV */
	}

	public enum ExtensionVersion : byte
	{
		None = 0,   /* No extension sensors at this logger */
		W400V1 = 1, // 6 sensors for water analysis - should not be used in NORDELIX (incorrect config at number 4)
		RLBK2 = 2,
		IEC = 3,    /* max 12 channels IEC 60870 from version 1.0.0 */
		RLBK4 = 4,
		GW321 = 5,
		MP = 6,     /*non-standard channels for DORREVAN K5 8 channel at version 1.0.15 */
	}

	public struct DeviceSniffParameter
	{
		public bool Active;
		public int Source;
		public double Level;
		public double Hysteresis;
		public int Interval;
		public int Delay;
	}
}

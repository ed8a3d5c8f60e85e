using System;

namespace NORDELIX.DL.LoRaWan
{
	public enum CfgWordIndex
	{
		Datalogger      = 0,
		SerialNumber    = 1,
		Password        = 2,
		ShortText       = 3
	}

	/// <summary>
	/// Bit flags of the LoRa configuration control word. The top bits hold the mode flags and bit 0
	/// is the battery type.
	/// </summary>
	[Flags]
	public enum ConfigCtrlFlag : ushort
	{
		none            = 0,
		band            = 0b1000_0000_0000_0000,
		lora_mode       = 0b0100_0000_0000_0000,
		recv_mode       = 0b0010_0000_0000_0000,
		lora_abp        = 0b0001_0000_0000_0000,
		cf_dl_ble       = 0b0000_1000_0000_0000,
		cf_mac_tx_cnf   = 0b0000_0100_0000_0000,
		cf_dl_ascii     = 0b0000_0010_0000_0000,
		cf_dl_sndstat   = 0b0000_0001_0000_0000,
        cf_battype      = 0b0000_0000_0000_0001,
    }

	/// <summary>
	/// Value of DeviceConfiguration.FrequencyBand (the band flag); 1 is the other band.
	/// </summary>
	public enum Frequencyband
	{
		EU868       = 0,
	}

	/// <summary>
	/// Value of DeviceConfiguration.Authorization (the lora_abp flag).
	/// </summary>
	public enum Authorization
	{
		OTAA        = 0,
		ABP         = 1,
	}

	/// <summary>
	/// Value of DeviceConfiguration.Radio_mmod. The values are chosen: nothing in the code shows
	/// them.
	/// </summary>
	public enum Modulation
	{
		LoRa        = 0,
		FSK         = 1,
	}

	[Flags]
	public enum VariablesCtrlFlag : ushort
	{
		None        = 0,
		BatState    = 0x0001,
		Firmware    = 0x0002
	}
}

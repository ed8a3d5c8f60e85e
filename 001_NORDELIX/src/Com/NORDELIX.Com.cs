using NORDELIX.DL;
using System;

namespace NORDELIX.Com
{
	/// <summary>
	/// Kind of link to a logger; None is the default value when no link type is set.
	/// </summary>
	public enum ConType
	{
		None,
		USB,
		BT,
		INet,
		Serial
	}

	public enum CommModuleOrigin
	{
		Standard,
		Automatic
	}

	/// <summary>
	/// unknown is zero and so is the value before any state has been reported.
	/// </summary>
	public enum CommConnectionState
	{
		unknown,
		Connected,
		Disconnected,
		Paused
	}

	public enum ServiceDiscoveringState
	{
		On,
		Off,
		Success,
		Failed
	}
}

namespace NORDELIX.Com
{
	/// <summary>
	/// Flag set, so combine values with bitwise OR and test them with HasFlag.
	/// </summary>
	[Flags]
	public enum BluetoothDeviceFlag
	{
		None = 0,
		ShowAlways = 1
	}

	/// <summary>
	/// Errors are negative and OK is zero, but Unreachable is +8 and NotAvailable in the serial
	/// codes is +5, so test for errors with != OK, not &lt; 0.
	/// </summary>
	public enum BluetoothErrorCode
	{
		OK = 0,
		Error = -1,
		Cancelled = -2,
		NotSupported = -3,
		NotActive = -4,
		LocationDenied = -5, // localization denied
		NotAvailable = -6,
		InvalidMacAddress = -7,
		Unreachable = 8,
		FailedToConnect = -9,
		ServiceNotFound = -10,
		AccessNotGranted = -11,
		CantReadCharacteristics = -12,
		NoWriteCharacteristic = -13,
		NoReadCharacteristic = -14,
		RegisteringError = -15,
		UnauthorizedAccess = -16,
		MtuRequestFailed = -17,
		DeniedByUser = -18,
		AddressInUse = -19,
		PairingFailed = -20,
		ScanDenied = -21,
		// Names used by the Android Bluetooth classes; where one has the meaning of a code above it
		// is that code, so ErrorText gives its text.
		Success = OK,
		ConnectFailed = FailedToConnect,
		MTU = MtuRequestFailed,
		InvalidLocation = LocationDenied,
		InvalidPermission = AccessNotGranted,
		Services = ServiceNotFound,
		CharTX = NoWriteCharacteristic,
		CharRX = NoReadCharacteristic,
		RX_Notify = RegisteringError,
		Init = -22,
		Unknown = -23,
		NoDevice = -24,
	}

	public enum BluetoothReadMode
	{
		Internal,
		BTA,
		// Devices listed by the Android scan: read as Internal.
		Whole = Internal
	}

	public enum BluetoothState
	{
		SearchStarted,
		SearchStopped,
		SearchCompleted,
		SearchAborted,
		DeviceFound,
		PairingStarted,
		PairingFinished,
		// Sent by the Android scan when it starts and when a scan step ends.
		Start,
		Step
	}

	public enum BluetoothType
	{
		/// <summary>
		/// None is -1 so that Classic can keep the value 0.
		/// </summary>
		None = -1,
		Classic = 0,
		LE,
		Dual
	}
}

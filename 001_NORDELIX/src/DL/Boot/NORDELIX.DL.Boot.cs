/*
 * Device boot classes and result codes for the boot process.
 */
using NORDELIX.DL.IOUtils;
using NORDELIX.DL.N5;
using NORDELIX.DL.N7;
using Xamarin.Essentials;

namespace NORDELIX.DL.Boot
{
	/// <summary>
	/// unknown is -1 and N1 is 0, so an uninitialised DeviceBootClass reads as N1, not unknown.
	/// </summary>
	public enum DeviceBootClass
	{
		unknown = -1,
		N1 = 0,
		N3,
		N4,
		N5,
		N5_4_1,
		N5_4_2,
		N6,
		N6_F2418,
		N6_V2,
		DCU,
		N7,
		iM_G1,
		iM_G2,
		iSens,
		LoRa,
		MSP,
		N7_MPK,
	}

	/// <summary>
	/// Cancelled and Skipped sit above zero next to OK, apart from the negative failure codes that
	/// start at Error = -1.
	/// </summary>
	public enum ErrorCode
	{
		OK = 0,
		Cancelled = 1,
		Skipped = 2,

		Error = -1,
		UnsupportedDevice = -2,
		InvalidParameters = -3,
		InvalidHardware = -4,
		IdentityCheckFailed = -5,
		InvalidFileName = 6,
		FileNotFound = -7,
		WrongFileSize = -8,
		ReadFileError = -9,
		NoAnswer = -10,
		Rejected = -11,
		SendError = -12,
		ReceiveError = -13,
		TransferError = -14,
		InvalidAddress = -15,
		InvalidData = -16,
		WrongVersion = -17
	}
}

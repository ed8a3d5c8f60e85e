namespace NORDELIX.DL.MSP.Boot
{
	/// <summary>
	/// Values of Boot.Parameter.FlashMode (an int); None means the image is a text file.
	/// </summary>
	public static class FlashMode
	{
		public const int None = 0;
	}
}

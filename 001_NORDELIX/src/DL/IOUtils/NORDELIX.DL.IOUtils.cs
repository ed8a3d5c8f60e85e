/*
 * Result codes for file input and output, and a choice of which options apply.
 */
namespace NORDELIX.DL.IOUtils
{
	public enum ErrorCode
	{
		OK = 0, 
		Error = 1,
		WrongType = 2,
		WrongDevClass = 3,
		CrcError = 4,
		Cancelled = 5,
		ReadError = 6,
	}

	public enum OptionRange
	{
		None = 0,
		Required,
		All,
		Info,
	}
}

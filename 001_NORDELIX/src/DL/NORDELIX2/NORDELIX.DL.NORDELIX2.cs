/*
 * File entry IDs for the NORDELIX2 format; MeasDataRecord is 256, one beyond the byte range that
 * MeasDataBlock = 255 ends.
 */
namespace NORDELIX.DL.NORDELIX2
{
	public enum FileEntryID
	{
		Parameter               = 1,
		TestProtocol            = 2,
		ProgramParameter        = 3,
		Channel                 = 4,
		UserTimeRanges          = 5,
		ConfigurationN7         = 7,
		Adjustment				= 8,
		GPS						= 12,
		EarthTemperature		= 13,
		TestProtocolTextsAnsi   = 14,
		TestProtocolTextsUnicode= 15,
		MeasDataBlock           = 255,
		MeasDataRecord          = 256,
	}
}

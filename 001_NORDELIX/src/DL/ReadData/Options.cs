using NORDELIX.Sys;

namespace NORDELIX.DL.ReadData
{
public struct Options
{
	public TimeRange TimeRange;				// Option type: TimeRange
	public bool ResetData;					// Option type: Bool
	public int Baud;						// Option type: Int
	public MemorySource Memory;             // Option type: MemorySource
	/// <summary>
	/// The three fields from here down hold run state, not user options.
	/// </summary>
	public bool ReadDataLog;				// state: data captured
	public LogFile ValueLogFile;			// state: data logging file
	public LogFile BlockLogFile;			// state: data logging file
}
}

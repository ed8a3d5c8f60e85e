namespace NORDELIX.DL.ReadData
{
public enum MemorySource
{
	None,		// no explicit memory source
	Standard,	// standard memory
	Position,	// relative position memory
	Minute,		// time based memory
	Compressed	// compressed memory	
}
}

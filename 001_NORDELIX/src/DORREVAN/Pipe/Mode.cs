namespace NORDELIX.DORREVAN.Pipe
{
public enum Mode
{
	None,		// no Open PipeOperation
	Single,		// only one PipeOpertion
	Multi		// Multiple PipeOpertation
}
}

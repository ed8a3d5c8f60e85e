namespace NORDELIX.DORREVAN.Base
{
public enum TestTimeStep
{
	Start,	// Prüfbeginn
	End		// Prüfende
}
}

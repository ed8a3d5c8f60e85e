namespace NORDELIX.DL.Parameterisation
{
public enum ID
{
	Configuration = 0,		// Allgemeine Kanaleinstellungen
	Extension = 1,			// Erweiterungsparameter
	Linearisation = 2,		// Linearisierungsparameter
	Events = 3,				// Ereignisdatenkanal					
	Header = 4,				// Parameter für Kopfdatenbildschirm
	SCR = 5,				// Schaltrechte
	SysCfg = 6,				// SetValues
	Variables = 7,			// Variablenbildschirm
	HeadLines = 8,			// spezielle Messkopfzeilen
	Main = 9,				// the one parameter block of a small device (iSens)
	Undefined = -1			// no block assigned
}
}

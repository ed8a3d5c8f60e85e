/*
 * Bit flags for the iSens variable control word; only bit 0 is defined.
 */
namespace NORDELIX.DL.iSens
{
[System.Flags]
public enum VariablesCtrlFlag : ushort
{
	None = 0x0000,

	Echo = 0x0001,				// Echotest aktiv
}
}

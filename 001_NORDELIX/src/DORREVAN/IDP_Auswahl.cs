/*
 * Selection page ID 100 with its one entry, the chosen rule.
 */
namespace NORDELIX.DORREVAN
{
public enum IDP_Auswahl	// 100
{
	PageID = 100,
	Vorschrift = 101		// 101
}
}

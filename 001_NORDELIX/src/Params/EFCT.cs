/*
 * Function codes for EntryNotificationDelegate's func; REPAINT aliases Edited (10) and NONE
 * aliases None.
 */
namespace NORDELIX.Params
{
public enum EFCT
{
	None = 0,
	Create = 1,
	SetCaptions = 2,
	SetDesign = 3,
	SetValue = 4,
	GetValue = 5,
	Visible = 6,
	Editable = 7,
	Compare = 8,
	Consequence = 9,
	Edited = 10,
	Update = 11,
	UpdateComplete = 12,
	REPAINT = Edited,
	NONE = None
}
}

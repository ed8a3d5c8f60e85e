/*
 * Parameter function codes 0 to 13, running from Get and Set to Layout.
 */
namespace NORDELIX.Params
{
public enum PFCT
{
	None = 0,
	Get = 1,
	Set = 2,
	Visible = 3,
	Editable = 4,
	Type = 5,
	Title = 6,
	Detail = 7,
	Digits = 8,
	Unit = 9,
	Options = 10,
	Consequence = 11,
	Item = 12,
	Layout = 13
}
}

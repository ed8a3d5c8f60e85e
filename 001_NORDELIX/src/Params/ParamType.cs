/*
 * Kinds of parameter entry, 0 to 15, covering pages, categories, text, numbers, lists, dates and
 * ranges.
 */
namespace NORDELIX.Params
{
public enum ParamType
{
	Page = 0,
	Category = 1,
	State = 2,
	Text = 3,
	Float = 4,
	Integer = 5,
	FixedList = 6,
	EditableList = 7,
	Date = 8,
	DateTime = 9,
	Duration = 10,
	Toggle = 11,
	Label = 12,
	Password = 13,
	TimeMark = 14,
	Range = 15
}
}

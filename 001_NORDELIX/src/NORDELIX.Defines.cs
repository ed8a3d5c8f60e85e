/*
 * Language choices, time units, and the cell and entry kinds used by setting lists; each enum
 * starts at a zero member (None, Mikrosecond, Empty, Invalid) that an unset value takes.
 */
using Xamarin.Forms;

namespace NORDELIX
{
	#region enums

	public enum Language
	{
		None = 0,
		German = 1,
		English = 2,
		Dutch = 3,
		Polish = 4
	}

	/// <summary>
	/// The units are declared from shortest to longest, so &lt; and &gt; on the values compare
	/// durations.
	/// </summary>
	public enum TimeUnit
	{
		Mikrosecond = 0,
		Millisecond,
		Second,
		Minute,
		Hour,
		Day,
		Week,
		Month,
		Year
	}

	#endregion enums
}

namespace NORDELIX.Cells
{
	#region enums

	public enum CellType
	{
		Empty = 0,
		Title,
		Text,
		Switch,
		SwitchAndText,
		Image,
		RightButton,
	}

	public enum EntryType
	{
		Invalid = 0,
		Category,
		Text,
		Picker,
		TextAndPicker,
		IntEdit,
		FloatEdit,
		Switch,
		Date,
		TimeSpan,
		DateAndTime,
		Image,
		Range,
		TimeFrame,
		Password,
		Button
	}

	public enum NordelixCellBluetoothInfoButtonMode
	{
		None = 0,
		Settings,
		Delete
	}

	#endregion enums
}

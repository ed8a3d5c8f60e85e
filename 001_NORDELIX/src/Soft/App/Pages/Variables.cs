/*
 * Static settings shared by the measurement table: channel and time column formats, the assistant,
 * and table font and alignment.
 */
using NORDELIX.DL;
using NORDELIX.DL.Evaluation;
using Xamarin.Forms;


namespace NORDELIX.Soft.App.Pages
{
	class Variables
	{
		public static Assistant Assistant;
		/// <summary>
		/// Indexed by channel position, so it needs an entry for every channel in
		/// Assistant.Channels.
		/// </summary>
		public static string[] ChColFormat;
		public static string TimeColFormat = "{0:20}";
		
		public static double TableFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

		public static bool CenterTableData = false;
		public static string TableFontFamily;

	}
}

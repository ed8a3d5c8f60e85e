namespace NORDELIX.Sys.Printer
{
	/// <summary>
	/// Settings handed to Printer.Prepare
	/// </summary>
	public class PrintSettings
	{
		/// <summary>
		/// Default text size in points
		/// </summary>
		public float FontSize = 9;
	}
}

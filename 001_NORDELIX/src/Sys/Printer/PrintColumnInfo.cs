namespace NORDELIX.Sys.Printer
{
	/// <summary>
	/// Column of a printed table (see Printer.PrintGrid)
	/// </summary>
	public class PrintColumnInfo
	{
		/// <summary>
		/// Column title
		/// </summary>
		public string Title;
		/// <summary>
		/// Absolute x position on the page in points
		/// </summary>
		public float X;
		/// <summary>
		/// Column width in points
		/// </summary>
		public float Width;
		/// <summary>
		/// Index of the data shown in the column (-1 = time column)
		/// </summary>
		public int Dataindex;
	}
}

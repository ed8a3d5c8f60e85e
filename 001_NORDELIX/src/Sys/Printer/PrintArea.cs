namespace NORDELIX.Sys.Printer
{
	/// <summary>
	/// Rectangular area on a page in points (left, top, right, bottom)
	/// </summary>
	public struct PrintArea
	{
		/// <summary>
		/// Left edge in points
		/// </summary>
		public float Left;
		/// <summary>
		/// Top edge in points
		/// </summary>
		public float Top;
		/// <summary>
		/// Right edge in points
		/// </summary>
		public float Right;
		/// <summary>
		/// Bottom edge in points
		/// </summary>
		public float Bottom;

		public PrintArea(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		/// <summary>
		/// Width in points
		/// </summary>
		public float Width
		{
			get { return Right - Left; }
		}

		/// <summary>
		/// Height in points
		/// </summary>
		public float Height
		{
			get { return Bottom - Top; }
		}
	}
}

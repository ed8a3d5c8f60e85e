namespace NORDELIX.DL.NORDELIX3
{
	/// <summary>
	/// Maps the Origin values of both formats onto each other.
	/// </summary>
	public static class Core
	{
		/// <summary>
		/// convert origin from DL to NORDELIX3 format.
		/// </summary>
		/// <param name="origin">origin in DL format</param>
		/// <returns>origin in NORDELIX3 format</returns>
		public static Origin Convert(Evaluation.Origin origin)
		{
			switch (origin)
			{
				case Evaluation.Origin.None:
					return Origin.unkown;
				case Evaluation.Origin.Calculated:
					return Origin.Software;
				case Evaluation.Origin.Device:
					return Origin.Device;
			}
			// Values that are not listed map to unknown.
			return Origin.unkown;
		}

		/// <summary>
		/// convert origin from NORDELIX3 to DL format.
		/// </summary>
		/// <param name="origin">origin in NORDELIX3 format</param>
		/// <returns>origin in DL format</returns>
		public static Evaluation.Origin Convert(Origin origin)
		{
			switch (origin)
			{
				case NORDELIX3.Origin.unkown:
					return Evaluation.Origin.None;
				case NORDELIX3.Origin.Device:
					return Evaluation.Origin.Device;
				case NORDELIX3.Origin.Software:
					return Evaluation.Origin.Calculated;
			}
			// Values that are not listed map to None.
			return Evaluation.Origin.None;
		}
	}
}

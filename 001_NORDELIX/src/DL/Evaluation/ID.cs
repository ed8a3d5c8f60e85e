/*
 * Identifies a chapter by number and origin. Two IDs are equal only when both fields match, so the
 * reset ID of a Chapter (-1, Device) does not equal EmptyID (-1, None).
 */
namespace NORDELIX.DL.Evaluation
{
	/// <summary>
	/// Idenifizierung von Kapiteln
	/// </summary>
	public struct ID
	{
		public int Number;
		public Origin Origin;
		
		public static ID AllDataID {
			get {
				return new ID(){Number = 0, Origin = Origin.Device};
			}
		}
		public static ID EmptyID {
			get {
				return new ID(){Number = -1, Origin = Origin.None};
			}
		}

		#region [Public Methods]
		public bool Equals(ID p)
		{
			return (Number == p.Number) && (Origin == p.Origin);
		}
		#endregion
	}
}

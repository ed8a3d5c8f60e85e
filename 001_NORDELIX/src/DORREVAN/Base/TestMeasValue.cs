/*
 * Holds one measured quantity's start, end, change and permitted value.
 */
namespace NORDELIX.DORREVAN.Base
{
public struct TestMeasValue
{
#region public data fields

	public double Beginn;
	public double Ende;
	public double Aenderung;
	public double Zulaessig;

#endregion
}
}

/*
 * Selects which measured or mean values are read; the All modes start at 200.
 */
namespace NORDELIX.DL.MeasData
{
	public enum Mode
	{
		Standard = 0,
		Online,
		Minute,
		Quarter,
		Hour,
		Day,
		Month,
		AllMeasValues = 200,
		AllMeanValues,
		AllOnlineValues
	}
}

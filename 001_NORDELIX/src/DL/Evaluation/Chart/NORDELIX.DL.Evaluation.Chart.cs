/*
 * Chooses which value an annotation shows and over which time range.
 */
namespace NORDELIX.DL.Evaluation.Chart
{
	public enum AnnotationValueMode
	{
		None,
		Value,
		Minimum,
		Maximum
	}

	public enum AnnotationTimeRangeMode
	{
		Current,
		Complete
	}
}

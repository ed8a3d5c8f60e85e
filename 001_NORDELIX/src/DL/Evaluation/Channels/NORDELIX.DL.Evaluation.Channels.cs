/*
 * Auxiliary-value options packed in one byte, where Compare = 7 is Equal | Greater | Less, plus
 * range and format modes.
 */
using System;

namespace NORDELIX.DL.Evaluation.Channels
{
	[Flags]
	public enum AuxiliaryValueOptions : byte
	{
		None = 0,
		Equal = 1,
		Greater = 2,
		Less = 4,
		Compare = 7,
		Enabled = 128,
		ChartValue = 64,
		ChartColor = 32,
		Bold = 16,
	}

	public enum RangeMode
	{
		Display,
		Measuring
	}

	public enum FormatMode
	{
		Bounded,
		Unbounded,
		Status
	}
}

/*
 * Maps a chart annotation to and from a fixed 1408-byte buffer. ConvertFrom fills the header
 * fields, the two text lines and the per-axis text box slots from an Annotation, and ConvertTo
 * reads them into a given or new Annotation. Header fields sit in the first 31 bytes, text box
 * times at 128 and 192, text box values at 256 and 320, and the two text lines as 256 UTF-16 units
 * each at 384 and 896.
 */
using NORDELIX.DL.Evaluation;
using NORDELIX.DL.Evaluation.Chart;
using System;

namespace NORDELIX.DL.NORDELIX3
{

public class ChartAnnotation : DeviceStruct
{

	public ChartAnnotation() : base(1408)
	{
	}

	public int Index { get => GetInt32(0); set => SetInt32(0, value); }

	public int Kanalnummer { get => GetInt32(4); set => SetInt32(4, value); }

	public byte Status { get => Data[8]; set => Data[8] = value; }

	public byte Geaendert { get => Data[9]; set => Data[9] = value; }

	public bool AutoText1 { get => Data[10] > 0; set => Data[10] = value ? (byte)1 : (byte)0; }

	public bool AutoText2 { get => Data[11] > 0; set => Data[11] = value ? (byte)1 : (byte)0; }

	public S104 Zeit { get => new S104(GetInt64(12)); set => SetInt64(12, value.Ticks); }
	
	public double Wert { get => GetDouble(20); set => SetDouble(20, value); }

	public byte Ausgeblendet { get => Data[28]; set => Data[28] = value; }

	public byte Stempeltyp { get => Data[29]; set => Data[29] = value; }

	public byte Extremwertbereich { get => Data[30]; set => Data[30] = value; }

	/// <summary>
	/// Side 1 or 2 picks one of two blocks of eight 8-byte tick slots; for example, side 2, index 3
	/// reads offset 192 + 24 = 216. Any other side, or an index outside 0..7, yields S104(-1).
	/// </summary>
	public S104 GetTextzeit(int side, int index)
	{
		if (index >= 0 && index < 8)
		{
			switch (side)
			{
				case 1: return new S104(GetInt64(128 + index * 8));
				case 2: return new S104(GetInt64(192 + index * 8));
			}
		}
		return new S104(-1L);
	}

	/// <summary>
	/// An invalid side or index is ignored without error.
	/// </summary>
	public void SetTextzeit(int side, int index, S104 time)
	{
		if (index >= 0 && index < 8)
		{
			switch (side)
			{
				case 1: SetInt64(128 + index * 8, time.Ticks); break;
				case 2: SetInt64(192 + index * 8, time.Ticks); break;
			}
		}
	}

	/// <summary>
	/// Uses the same slot scheme as the times, at offsets 256 and 320; an invalid side or index
	/// returns NaN.
	/// </summary>
	public double GetTextwert(int side, int index)
	{
		if (index >= 0 && index < 8)
		{
			switch (side)
			{
				case 1: return GetDouble(256 + index * 8);
				case 2: return GetDouble(320 + index * 8);
			}
		}
		return double.NaN;
	}

	public void SetTextwert(int side, int index, double value)
	{
		if (index >= 0 && index < 8)
		{
			switch (side)
			{
				case 1: SetDouble(256 + index * 8, value); break;
				case 2: SetDouble(320 + index * 8, value); break;
			}
		}
	}

	/// <summary>
	/// Reads UTF-16 units until a zero or the 256-unit limit. An index other than 1 or 2 gives an
	/// empty string.
	/// </summary>
	private string GetTextzeile(int index)
	{
		int offs = -1;
		switch (index)
		{
			case 1: offs = 384; break;
			case 2: offs = 896; break;
		}
		string result = "";
		if (offs > 0)
		{
			for (int i = 0; i < 256; i++)
			{
				ushort ch = GetUInt16(offs + 2 * i);
				if (ch == 0) break;
				result += ((char)ch).ToString();
			}
		}
		return result;
	}

	private void SetTextzeile(int index, string text)
	{
		int offs = -1;
		switch (index)
		{
			case 1: offs = 384; break;
			case 2: offs = 896; break;
		}
		if (offs > 0)
		{
			// The whole 512-byte field is zeroed first so a shorter new text leaves no tail of the
			// old one. Text beyond 256 characters is dropped, and a full 256-character text has no
			// terminator, which the getter's limit covers.
			for (int i = offs; i < offs + 512; i++) Data[i] = 0;
			if (!string.IsNullOrEmpty(text))
			{
				for (int i = 0; i < Math.Min(text.Length, 256); i++)
				{
					SetUInt16(offs + 2 * i, text[i]);
				}
			}
		}
	}

	public string Textzeile1 { get => GetTextzeile(1); set => SetTextzeile(1, value); }

	public string Textzeile2 { get => GetTextzeile(2); set => SetTextzeile(2, value); }

	public void ConvertFrom(NORDELIX.DL.Evaluation.Chart.Annotation source)
	{
		switch (source.ValueMode)
		{
			case AnnotationValueMode.Value: Status = 1; break;
			case AnnotationValueMode.Minimum: Status = 2; break;
			case AnnotationValueMode.Maximum: Status = 3; break;
			default: Status = 0; break;
		}
		// Each AutoText flag is set exactly when the matching text is null or empty.
		AutoText1 = string.IsNullOrEmpty(source.Text[0]);
		AutoText2 = string.IsNullOrEmpty(source.Text[1]);
		Zeit = source.Time;
		Wert = source.Value;
		// Starts from 195 and sets one bit for each axis where the annotation is hidden: 0x10
		// Left, 0x20 Left2, 0x08 Right, 0x04 Right2. For example, hidden at Left and Right gives
		// 195 | 0x10 | 0x08 = 219.
		Ausgeblendet = (byte)195;
		if (!source.GetShowAt(DisplayYAxis.Left)) Ausgeblendet |= 0x10;
		if (!source.GetShowAt(DisplayYAxis.Left2)) Ausgeblendet |= 0x20;
		if (!source.GetShowAt(DisplayYAxis.Right)) Ausgeblendet |= 0x08;
		if (!source.GetShowAt(DisplayYAxis.Right2)) Ausgeblendet |= 0x04;
		Stempeltyp = 0;
		Extremwertbereich = (byte)((source.TimeRangeMode == AnnotationTimeRangeMode.Complete) ? 1 : 0);
		Textzeile1 = source.Text[0];
		Textzeile2 = source.Text[1];
		// Only slots 0 and 1 of each side are used. A later text box on the same axis overwrites
		// an earlier one, and boxes on other axes are skipped.
		foreach (var tbp in source.TextBoxes)
		{
			switch (tbp.YAxis)
			{
				case DisplayYAxis.Left:
					SetTextzeit(1, 0, tbp.Time);
					SetTextwert(1, 0, tbp.Value);
					break;
				case DisplayYAxis.Left2:
					SetTextzeit(1, 1, tbp.Time);
					SetTextwert(1, 1, tbp.Value);
					break;
				case DisplayYAxis.Right:
					SetTextzeit(2, 0, tbp.Time);
					SetTextwert(2, 0, tbp.Value);
					break;
				case DisplayYAxis.Right2:
					SetTextzeit(2, 1, tbp.Time);
					SetTextwert(2, 1, tbp.Value);
					break;
			}
		}
	}

	/// <summary>
	/// Stempeltyp and the AutoText flags are not read back.
	/// </summary>
	public Annotation ConvertTo(Annotation dest = null)
	{
		if (dest == null) dest = new Annotation(null);
		switch (Status)
		{
			case 1: dest.ValueMode = AnnotationValueMode.Value; break;
			case 2: dest.ValueMode = AnnotationValueMode.Minimum; break;
			case 3: dest.ValueMode = AnnotationValueMode.Maximum; break;
			default: dest.ValueMode = AnnotationValueMode.None; break;
		}
		dest.Time = Zeit;
		dest.Value = Wert;
		dest.SetShowAt(DisplayYAxis.Left, (Ausgeblendet & 0x10) == 0);
		dest.SetShowAt(DisplayYAxis.Left2, (Ausgeblendet & 0x20) == 0);
		dest.SetShowAt(DisplayYAxis.Right, (Ausgeblendet & 0x08) == 0);
		dest.SetShowAt(DisplayYAxis.Right2, (Ausgeblendet & 0x04) == 0);
		// Any stored value other than 1 maps back to Current.
		dest.TimeRangeMode = (Extremwertbereich == 1) ? AnnotationTimeRangeMode.Complete : AnnotationTimeRangeMode.Current;
		dest.Text[0] = Textzeile1;
		dest.Text[1] = Textzeile2;
		// Only text boxes already in dest are updated; none are added for stored slots.
		for (int i = 0; i < dest.TextBoxes.Count; i++)
		{
			var tbp = dest.TextBoxes[i];
			switch (tbp.YAxis)
			{
				case DisplayYAxis.Left:
					tbp.Time = GetTextzeit(1, 0);
					tbp.Value = GetTextwert(1, 0);
					break;
				case DisplayYAxis.Left2:
					tbp.Time = GetTextzeit(1, 1);
					tbp.Value = GetTextwert(1, 1);
					break;
				case DisplayYAxis.Right:
					tbp.Time = GetTextzeit(2, 0);
					tbp.Value = GetTextwert(2, 0);
					break;
				case DisplayYAxis.Right2:
					tbp.Time = GetTextzeit(2, 1);
					tbp.Value = GetTextwert(2, 1);
					break;
			}
		}
		return dest;
	}
}

}

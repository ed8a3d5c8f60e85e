/*
 * Packs a measurement record into 12 bytes, either as time ticks plus record state (ApplyTime) or
 * as value state plus value (ApplyValue); both layouts share the same bytes.
 */
namespace NORDELIX.DL.NORDELIX3
{
public class MeasRecValue : NORDELIX.Sys.DataStruct
{

	public MeasRecValue() : base(12)
	{
	}

	public void ApplyTime(MeasRecord measrec)
	{
		SetInt64(0, measrec.Time.Ticks);
		SetInt32(8, (int)measrec.RecState);
	}

	public long Time { get => GetInt64(0); }

	public int RecState { get => GetInt32(8); }

	public void ApplyValue(MeasRecord measrec, int index)
	{
		SetInt32(0, (int)measrec.GetValState(index));
		SetDouble(4, measrec.GetVal(index));
	}

	public int ValState { get => GetInt32(0); }

	public double Value { get => GetDouble(4); }

}

}

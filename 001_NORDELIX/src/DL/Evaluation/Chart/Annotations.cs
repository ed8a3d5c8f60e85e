/*
 * Stores annotations pinned to a channel at a time and value, with one text box position for each
 * of the four y axes and an axis mask that chooses where the annotation shows. A fixed 128-byte
 * block stores everything except the texts and Index. The Annotations list copies its entries
 * deeply and keeps each Index equal to the list position.
 */
using System.Collections.Generic;
using NORDELIX.DL.Evaluation.Channels;
using NORDELIX.Sys;

namespace NORDELIX.DL.Evaluation.Chart;

/// <summary>
/// Position of an annotation's text box on one y axis; the axis is fixed at construction.
/// </summary>
public class AnnotationTextBoxPosition
{
  public readonly DisplayYAxis YAxis;
  public S104 Time;
  public double Value;

  public AnnotationTextBoxPosition(DisplayYAxis yaxis)
  {
    YAxis = yaxis;
    Reset();
  }

  public void Reset()
  {
    // A time of -1 ticks and a NaN value mark an unplaced box.
    Time = new S104(-1L);
    Value = double.NaN;
  }

  /// <summary>
  /// Copies the position only; this box keeps its own axis.
  /// </summary>
  public void CopyFrom(AnnotationTextBoxPosition source)
  {
    Time = source.Time;
    Value = source.Value;
  }
}

public class Annotation
{
  public readonly int DataVersion = 1;
  public int Index;
  public ID ChannelID;
  public S104 Time;
  public double Value;
  public AnnotationValueMode ValueMode;
  public AnnotationTimeRangeMode TimeRangeMode;
  public DisplayYAxis YAxes;
  public List<AnnotationTextBoxPosition> TextBoxes;
  public string[] Text;

  public Annotation(Annotation source = null)
  {
    Index = -1;
    Text = new string[2];
    // The slot order Left, Left2, Right, Right2 is also the order of the text box slots in
    // PackedOptions. The list must exist before CopyFrom, which resets or fills it.
    TextBoxes = new List<AnnotationTextBoxPosition>()
    {
      new AnnotationTextBoxPosition(DisplayYAxis.Left),
      new AnnotationTextBoxPosition(DisplayYAxis.Left2),
      new AnnotationTextBoxPosition(DisplayYAxis.Right),
      new AnnotationTextBoxPosition(DisplayYAxis.Right2)
    };
    CopyFrom(source);
  }

  public void Reset()
  {
    ChannelID = ID.EmptyID;
    Time = new S104(-1L);
    Value = double.NaN;
    ValueMode = AnnotationValueMode.None;
    TimeRangeMode = AnnotationTimeRangeMode.Current;
    YAxes = DisplayYAxis.Left | DisplayYAxis.Left2 | DisplayYAxis.Right | DisplayYAxis.Right2;
    Text[0] = "";
    Text[1] = "";
    for (int pos = 0; pos < TextBoxes.Count; pos++)
      TextBoxes[pos].Reset();
  }

  public void CopyFrom(Annotation source)
  {
    if (source == null)
    {
      Reset();
      return;
    }
    ChannelID = source.ChannelID;
    ValueMode = source.ValueMode;
    TimeRangeMode = source.TimeRangeMode;
    Time = source.Time;
    Value = source.Value;
    Text[0] = source.Text[0];
    Text[1] = source.Text[1];
    YAxes = source.YAxes;
    // Index is not copied; the collection assigns Index itself.
    for (int pos = 0; pos < source.TextBoxes.Count; pos++)
      TextBoxes[pos].CopyFrom(source.TextBoxes[pos]);
  }

  public bool ShowAt(DisplayYAxis axis)
  {
    return GetShowAt(axis);
  }

  public bool GetShowAt(DisplayYAxis axis)
  {
    return (YAxes & axis) > 0;
  }

  public void SetShowAt(DisplayYAxis axis, bool value)
  {
    if (value)
      YAxes |= axis;
    else
      YAxes &= ~axis;
  }

  /// <summary>
  /// Layout: version byte at 0, channel number and origin at 4 and 8, time ticks at 12, value at
  /// 20, value mode at 28, time range mode at 32 and axis mask at 36. The time and value pairs of
  /// the four text boxes follow at 64, 80, 96 and 112. Texts and Index are not included.
  /// </summary>
  public DataStruct PackedOptions
  {
    get
    {
      var result = new DataStruct(128);
      result.Data[0] = Core.RangeByte(DataVersion);
      result.SetInt32(4, ChannelID.Number);
      result.SetInt32(8, (int)ChannelID.Origin);
      result.SetInt64(12, Time.Ticks);
      result.SetDouble(20, Value);
      result.SetInt32(28, (int)ValueMode);
      result.SetInt32(32, (int)TimeRangeMode);
      result.SetInt32(36, (int)YAxes);
      result.SetInt64(64, TextBoxes[0].Time.Ticks);
      result.SetDouble(72, TextBoxes[0].Value);
      result.SetInt64(80, TextBoxes[1].Time.Ticks);
      result.SetDouble(88, TextBoxes[1].Value);
      result.SetInt64(96, TextBoxes[2].Time.Ticks);
      result.SetDouble(104, TextBoxes[2].Value);
      result.SetInt64(112, TextBoxes[3].Time.Ticks);
      result.SetDouble(120, TextBoxes[3].Value);
      return result;
    }
    set
    {
      // Shorter input is ignored and leaves every field unchanged; the version byte is not read.
      if (value.Size >= 128)
      {
        ChannelID.Number = value.GetInt32(4);
        ChannelID.Origin = (Origin)value.GetInt32(8);
        Time = new S104(value.GetInt64(12));
        Value = value.GetDouble(20);
        ValueMode = (AnnotationValueMode)value.GetInt32(28);
        TimeRangeMode = (AnnotationTimeRangeMode)value.GetInt32(32);
        YAxes = (DisplayYAxis)value.GetInt32(36);
        TextBoxes[0].Time = new S104(value.GetInt64(64));
        TextBoxes[0].Value = value.GetDouble(72);
        TextBoxes[1].Time = new S104(value.GetInt64(80));
        TextBoxes[1].Value = value.GetDouble(88);
        TextBoxes[2].Time = new S104(value.GetInt64(96));
        TextBoxes[2].Value = value.GetDouble(104);
        TextBoxes[3].Time = new S104(value.GetInt64(112));
        TextBoxes[3].Value = value.GetDouble(120);
      }
    }
  }
}

public class Annotations : List<Annotation>
{
  public void CopyFrom(Annotations source)
  {
    Clear();
    if (source != null)
    {
      // Each entry becomes a new Annotation copy numbered by its position.
      for (int pos = 0; pos < source.Count; pos++)
        Add(new Annotation(source[pos]) { Index = pos });
    }
  }

  /// <summary>
  /// Renumbers the entries after any insertion, removal or reordering.
  /// </summary>
  public void ValidateIndexes()
  {
    for (int pos = 0; pos < Count; pos++)
      this[pos].Index = pos;
  }
}

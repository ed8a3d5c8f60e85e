/*
 * Holds a measurement channel's formatting and display settings, either for a device channel or
 * for a calculated or linked one, and converts them to and from a versioned binary blob. Setters
 * that change the device, type, unit, states or digits call ValidateFormat, which recomputes the
 * digits, format string, format mode and, for device channels, the unit. For that reason the ID
 * origin must be set before the device is assigned. ValToText and AdjustValue then use these
 * settings to clamp, round and format readings. ChannelList finds and merges channels by ID and,
 * in a Prepare, Add, Finish sequence, accumulates minimum, maximum and mean per channel before
 * fitting each chart value range.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using NORDELIX.Sys;

namespace NORDELIX.DL.Evaluation.Channels;

public class Channel
{
  #region General

  /// <summary>
  /// Version byte written at offset 0 of both the outer blob and the 64-byte options block; the
  /// Blob setter reads the texts only when this byte is at least 2.
  /// </summary>
  public readonly int DataVersion = 2;
  public ID ID;
  /// <summary>
  /// Backing field for Device. Assigning through the property revalidates the format; CopyFrom
  /// assigns the field directly and validates afterwards.
  /// </summary>
  ChannelInfo device;

  public GeneralData General;
  public MeasValOptions MeasVal;
  public TableOptions Table;
  public GraphOptions Graphic;
  public OnlineOptions Online;
  public AlertValueOptions AlertValues;
  public LimitViolations LimitViolations =
    new LimitViolations();
  public InfoValues InfoValues;
  public List<AuxiliaryValue> AuxiliaryValues;

  public Channel()
  {
    // A parameterless channel starts as a calculated channel with number -1 and a validated
    // format.
    Reset(true);
  }

  public Channel(ChannelInfo source, int activecount = 0)
  {
    // Validation is deferred here, because the Device assignment below runs ValidateFormat once
    // the origin is Device and the real device info is present.
    Reset(false);
    ID.Origin = Origin.Device;
    ID.Number = source.Number;
    Device = source;
    Table.ShowState = source.Active && source.IsVisibleForUser;
    if (source.Active && source.IsVisibleForUser)
    {
      // A visible channel may be shown on all four y axes. activecount picks the single axis it is
      // drawn on: 1 Left, 2 Right, 3 Left2, 4 Right2. Any other count leaves the draw state from
      // Reset.
      Graphic.ShowState = DisplayYAxis.Left | DisplayYAxis.Left2 | DisplayYAxis.Right | DisplayYAxis.Right2;

      if (activecount == 1)
      Graphic.DrawState = DisplayYAxis.Left;

      if (activecount == 2)
      Graphic.DrawState = DisplayYAxis.Right;

      if (activecount == 3)
      Graphic.DrawState = DisplayYAxis.Left2;

      if (activecount == 4)
      Graphic.DrawState = DisplayYAxis.Right2;
    }
    // Color cycles with the channel number, e.g. channel 17 maps to index 1, green.
    Graphic.Color = DefaultColor(ID.Number);
    Online.Show = source.Active && source.IsVisibleForUser;
    // The online view copies the graphic axis states, so these lines must follow the assignments
    // above.
    Online.ShowState = Graphic.ShowState;
    Online.DrawState = Graphic.DrawState;
  }

  public Channel(Channel source)
  {
    // Full copy, including the ID and the device.
    CopyFrom(source, true);
  }

  /// <summary>
  /// Returns every option group to its defaults and leaves the channel calculated with number -1.
  /// validate false skips ValidateFormat.
  /// </summary>
  public void Reset(bool validate = true)
  {
    ID.Number = -1;
    ID.Origin = Origin.Calculated;
    device.Reset();
    General.Reset();
    MeasVal.Reset();
    Table.Reset();
    Graphic.Reset();
    Online.Reset();
    AlertValues.Reset();
    if (validate)
      ValidateFormat();
    InfoValues.Reset();
    // Always exactly two placeholder auxiliary values; CopyFrom pads to the same minimum.
    AuxiliaryValues = new List<AuxiliaryValue>() { new AuxiliaryValue(null), new AuxiliaryValue(null) };
    LimitViolations.Clear();
  }

  /// <summary>
  /// A null source resets the channel. Auxiliary values and limit violations are rebuilt element by
  /// element with their copy constructors, so the source lists are not shared. With complete false
  /// the channel keeps its own ID and device, and the final ValidateFormat re-clamps the copied
  /// digits against its own ranges.
  /// </summary>
  public void CopyFrom(Channel source, bool complete)
  {
    if (source == null)
    {
      Reset(true);
      return;
    }
    General = source.General;
    MeasVal = source.MeasVal;
    Table = source.Table;
    Graphic = source.Graphic;
    Online = source.Online;
    AlertValues = source.AlertValues;
    InfoValues = source.InfoValues;
    AuxiliaryValues = new List<AuxiliaryValue>();
    for (int i = 0; i < source.AuxiliaryValues.Count; i++)
      AuxiliaryValues.Add(new AuxiliaryValue(source.AuxiliaryValues[i]));
    while (AuxiliaryValues.Count < 2)
      AuxiliaryValues.Add(new AuxiliaryValue(null));
    LimitViolations.Clear();
    for (int i = 0; i < source.LimitViolations.Count; i++)
      LimitViolations.Add(new LimitViolation(source.LimitViolations[i]));
    if (complete)
    {
      ID = source.ID;
      device = source.device;
    }
    ValidateFormat();
  }

  /// <summary>
  /// Layout: a 4-byte header (version byte at 0, device block length as UInt16 at 2), then the
  /// device block, then a 64-byte channel block. The channel block holds digits at 4, range mode at
  /// 8, format mode at 12, table flag at 16, graphic show and draw axes at 17 and 18, column width
  /// at 20, line color at 24, online flag and axes at 32 to 34, alert highlight bits at 35, alert
  /// color at 36 and the link IDs at 40 to 52.
  /// </summary>
  public DataStruct PackedOptions
  {
    get
    {
      var device = this.device.PackedOptions;
      var result = new DataStruct(64);

      result.Data[0] = Core.RangeByte(DataVersion);
      result.SetInt32(4, MeasVal.Digits);
      result.SetInt32(8, (int)MeasVal.RangeMode);
      result.SetInt32(12, (int)MeasVal.FormatMode);
      Byte b = 0;
      if (Table.ShowState)
      b |= 0x01;
      result.Data[16] = b;
      result.Data[17] = (byte)Graphic.ShowState;
      result.Data[18] = (byte)Graphic.DrawState;
      // ShowLegend ist mittlerweile veraltet.
      result.SetSingle(20, Table.ColWidth);
      // Linienstiel entfällt.
      result.SetInt32(24, Graphic.Color.ToArgb());
      // Markierung wird nicht mehr gespeichert.
      b = 0;
      if (Online.Show)
      b |= 0x01;
      result.Data[32] = b;
      result.Data[33] = (byte)Online.ShowState;
      result.Data[34] = (byte)Online.DrawState;
      b = 0;
      if (AlertValues.HighlightInTable)
      b |= 0x01;
      if (AlertValues.HighlightInChart)
      b |= 0x02;
      result.Data[35] = b;
      result.SetInt32(36, AlertValues.Color.ToArgb());
      result.SetInt32(40, General.Link.LoggerID.ID);
      result.SetInt32(44, (int)General.Link.LoggerID.Source);
      result.SetInt32(48, (int)General.Link.ChannelID.Origin);
      result.SetInt32(52, General.Link.ChannelID.Number);

      UInt16 size1 = Core.RangeWord(device.Size);
      DataStruct blob = new DataStruct(4 + (int)device.Size + (int)result.Size);
      blob.Data[0] = Core.RangeByte(DataVersion);
      blob.SetUInt16(2, size1);
      Array.Copy(device.Data, 0, blob.Data, 4, size1);
      Array.Copy(result.Data, 0, blob.Data, 4 + size1, result.Size);

      return blob;
    }
    set
    {
      // Each part is applied only if the input holds it completely; otherwise its fields keep
      // their values. Example: with a 20-byte device block the channel block spans bytes 24 to 87,
      // so at least 88 bytes are needed.
      if (value.Size >= 4)
      {
        UInt16 size1 = value.GetUInt16(2);
        if (value.Size >= 4 + size1)
        {
          DataStruct ds = new DataStruct(size1);
          Array.Copy(value.Data, 4, ds.Data, 0, size1);
          device.PackedOptions = ds;
        }
        if (value.Size >= 4 + size1 + 64)
        {
          DataStruct ds = new DataStruct(64);
          Array.Copy(value.Data, (int)(4 + size1), ds.Data, 0, (int)ds.Size);

          MeasVal.Digits = ds.GetInt32(4);
          MeasVal.RangeMode = (RangeMode)ds.GetInt32(8);
          MeasVal.FormatMode = (FormatMode)ds.GetInt32(12);
          Table.ShowState = (ds.Data[16] & 0x1) > 0;
          Graphic.ShowState = (DisplayYAxis)ds.Data[17];
          Graphic.DrawState = (DisplayYAxis)ds.Data[18];
          // Legende wird nicht mehr gespeichert.
          Table.ColWidth = ds.GetSingle(20);
          // Linienstiel wird nicht mehr gespeichert
          Graphic.Color = Color.FromArgb(ds.GetInt32(24));
          // Markierung wird nicht mehr gespeichert
          Online.Show = (ds.Data[32] & 0x1) > 0;
          Online.ShowState = (DisplayYAxis)ds.Data[33];
          Online.DrawState = (DisplayYAxis)ds.Data[34];
          AlertValues.HighlightInTable = (ds.Data[35] & 0x1) > 0;
          AlertValues.HighlightInChart = (ds.Data[35] & 0x2) > 0;
          AlertValues.Color = Color.FromArgb(ds.GetInt32(36));
          General.Link.LoggerID.ID = ds.GetInt32(40);
          General.Link.LoggerID.Source = (LoggerSource)ds.GetInt32(44);
          General.Link.ChannelID.Origin = (Origin)ds.GetInt32(48);
          General.Link.ChannelID.Number = ds.GetInt32(52);
        }
      }
    }
  }

  /// <summary>
  /// The packed options followed by a Unicode list of seven strings. The setter reads them back in
  /// the same order, so the list and the read sequence must change together.
  /// </summary>
  public DataStruct Blob
  {
    get
    {
      var ds = PackedOptions;
      var texts = new List<string>()
      {
        device.Text.Name,
        device.Text.Unit1,
        device.Text.Unit2,
        device.Text.SerialNumber,
        General.Name,
        General.Formula,
        General.Link.SerialNumber
      };
      var size = (int)DataStruct.NeededDataSize(texts, true);
      var result = new DataStruct(ds.Size + size);
      Array.Copy(ds.Data, 0, result.Data, 0, (int)ds.Size);
      result.SetUnicodeTextList(ds.Size, texts, true);
      return result;
    }
    set
    {
      if (value.Size >= 4)
      {
        UInt16 size1 = value.GetUInt16(2);
        // End of the fixed part, where the text list begins.
        int size = 4 + size1 + 64;

        DataStruct ds = new DataStruct(size);
        Array.Copy(value.Data, 0, ds.Data, 0, (int)ds.Size);
        PackedOptions = ds;

        // Texts are read only for version 2 or later; an older blob carries options only.
        if (value.Data[0] >= 2)
        {
          // Each GetUnicodeText call advances pos past the string it has read.
          int pos = size;
          device.Text.Name = value.GetUnicodeText(pos, -1, ref pos);
          device.Text.Unit1 = value.GetUnicodeText(pos, -1, ref pos);
          device.Text.Unit2 = value.GetUnicodeText(pos, -1, ref pos);
          device.Text.SerialNumber = value.GetUnicodeText(pos, -1, ref pos);
          General.Name = value.GetUnicodeText(pos, -1, ref pos);
          General.Formula = value.GetUnicodeText(pos, -1, ref pos);
          General.Link.SerialNumber = value.GetUnicodeText(pos, -1, ref pos);
        }
      }
    }
  }

  /// <summary>
  /// A user-set name wins; an empty one falls back to the device name.
  /// </summary>
  public string Name
  {
    get
    {
      if (!string.IsNullOrEmpty(General.Name))
        return General.Name;

      return device.Name;
    }
    set => General.Name = value;
  }

  public string Unit
  {
    get => MeasVal.Unit;
    // A unit set here may be replaced. For device status channels ValidateFormat rebuilds it from
    // the two state texts, and for other device channels an empty unit is refilled from the
    // device.
    set
    {
      MeasVal.Unit = value;
      ValidateFormat();
    }
  }

  /// <summary>
  /// Text for status value 0, stored as the device's first unit. Outside Status format mode the
  /// getter returns an empty string and the setter does nothing.
  /// </summary>
  public string State0
  {
    get
    {
      if (MeasVal.FormatMode != FormatMode.Status)
        return "";

      return device.Unit1;
    }
    set
    {
      if (MeasVal.FormatMode == FormatMode.Status)
      {
        device.Unit1 = value;
        ValidateFormat();
      }
    }
  }

  /// <summary>
  /// Text for status value 1, stored as the device's second unit, with the same Status-mode rule as
  /// State0.
  /// </summary>
  public string State1
  {
    get
    {
      if (MeasVal.FormatMode != FormatMode.Status)
        return "";

      return device.Unit2;
    }
    set
    {
      if (MeasVal.FormatMode == FormatMode.Status)
      {
        device.Unit2 = value;
        ValidateFormat();
      }
    }
  }

  /// <summary>
  /// Example: name "Temp", no addition and unit "°C" give "Temp [°C]"; a blank unit adds nothing.
  /// </summary>
  public string NameAndUnit(string Addition = "")
  {
    string result = Name + Addition;
    if (!string.IsNullOrWhiteSpace(Unit))
      result += " [" + Unit + "]";
    return result;
  }

  public bool IsVisibleForUser(Mode evalmode)
  {
    // Linked channels are hidden in online mode even when the device marks them visible.
    return device.IsVisibleForUser && !(evalmode == Mode.Online && IsLinked);
  }

  /// <summary>
  /// Units of the temperature and pressure sensor types are fixed; every other sensor type may be
  /// edited.
  /// </summary>
  public bool UnitIsEditableForUser
  {
    get
    {
      return device.SensorType switch
      {
        SensorType.Temperature => false,
        SensorType.Pressure => false,
        SensorType.AbsolutePressure => false,
        SensorType.RelativePressure => false,
        _ => true
      };
    }
  }

  public bool IsOriginal => ID.Origin == Origin.Device;

  public bool IsLinked => ID.Origin == Origin.Linked;

  public bool IsCalculated => ID.Origin == Origin.Calculated;

  public ChannelInfo Device
  {
    get => device;
    set
    {
      device = value;
      ValidateFormat();
    }
  }

  public MeasValType Type
  {
    get => device.MeasValType;
    set
    {
      device.MeasValType = value;
      ValidateFormat();
    }
  }

  public int MaxDigits
  {
    get
    {
      // The digits come from the range that RangeMode selects; a negative value is raised to 0.
      int result = MeasVal.RangeMode == RangeMode.Display ?
        device.DisplayRange.Digits : device.MeasRange.Digits;
      if (result < 0)
        result = 0;
      return result;
    }
  }

  public int Digits
  {
    get
    {
      // A negative stored value falls back to the range digits.
      if (MeasVal.Digits >= 0)
        return MeasVal.Digits;
      else
        return MaxDigits;
    }
    set
    {
      MeasVal.Digits = value;
      ValidateFormat();
    }
  }

  /// <summary>
  /// Brings the value settings in line with the device and the channel origin.
  /// </summary>
  public void ValidateFormat()
  {
    if (ID.Origin == Origin.Device)
    {
      // For device channels, an unset (negative) digit count takes the range's digits and a set
      // one is capped by them. Example: 5 requested with 2 measuring-range digits becomes 2.
      if (MeasVal.Digits < 0)
        MeasVal.Digits = (MeasVal.RangeMode == RangeMode.Display) ? device.DisplayRange.Digits : device.MeasRange.Digits;
      else if (MeasVal.RangeMode == RangeMode.Display)
        MeasVal.Digits = Math.Min(MeasVal.Digits, device.DisplayRange.Digits);
      else
        MeasVal.Digits = Math.Min(MeasVal.Digits, device.MeasRange.Digits);
    }

    // Channels of every origin end with at least zero digits.
    MeasVal.Digits = Math.Max(0, MeasVal.Digits);

    MeasVal.Format = DetermineValFormat(MeasVal.Digits);

    // Device channels get their format mode from the value type; calculated and linked channels
    // are always unbounded.
    if (ID.Origin == Origin.Device)
    {
      switch (device.MeasValType)
      {
        case MeasValType.Counter:
          MeasVal.FormatMode = FormatMode.Unbounded;
          break;
        case MeasValType.Flow:
          MeasVal.FormatMode = FormatMode.Unbounded;
          break;
        case MeasValType.Status:
          MeasVal.FormatMode = FormatMode.Status;
          break;
        default:
          MeasVal.FormatMode = FormatMode.Bounded;
          break;
      }
    }
    else
    {
      MeasVal.FormatMode = FormatMode.Unbounded;
    }

    if (ID.Origin == Origin.Device)
    {
      // A status unit is always rebuilt as "first/second" from the state texts. Other types only
      // fill an empty unit, so a unit set by the user survives.
      if (device.MeasValType == MeasValType.Status)
      {
        MeasVal.Unit = device.Unit1 + "/" + device.Unit2;
      }
      else if (string.IsNullOrEmpty(MeasVal.Unit))
      {
        MeasVal.Unit = device.MeasValType switch
        {
          MeasValType.Status => device.Unit1 + "/" + device.Unit2,
          MeasValType.Counter => device.Unit1,
          MeasValType.Flow => device.Unit1 + "/" + device.Unit2,
          _ => device.Unit1
        };
      }
    }
  }

  /// <summary>
  /// Device counter channels get a fixed-width pattern. Digits 3 give "000000.000", six zeros
  /// before the point and three after. Digits of 0 or less give nine zeros with no point. Other
  /// channels use Text.FloatFormat.
  /// </summary>
  public string DetermineValFormat(int digits)
  {
    if (ID.Origin == Origin.Device && device.MeasValType == MeasValType.Counter)
    {
      if (digits <= 0)
        return "000000000";
      else
      {
        string result = "";
        for (int pos = 0; pos < 9 - digits; pos++)
          result += "0";
        result += ".";
        for (int pos = 0; pos < digits; pos++)
          result += "0";
        return result;
      }
    }
    else
    {
      return Text.FloatFormat(digits);
    }
  }

  /// <summary>
  /// Values rejected by Core.IsValid, and any exception during formatting, yield an empty string.
  /// </summary>
  string ValToText(double val, bool withunit, string format, FormatMode formatMode, RangeMode rangeMode)
  {
    if (Core.IsValid(val))
    {
      try
      {
        string result = "";
        if (formatMode == FormatMode.Bounded)
        {
          // Bounded mode clamps the value into the selected range before formatting, e.g. 105 with
          // a 0 to 100 range shows as 100.
          if (rangeMode == RangeMode.Display)
          {
            val = Math.Max(val, device.DisplayRange.Start);
            val = Math.Min(val, device.DisplayRange.End);
          }
          else
          {
            val = Math.Max(val, device.MeasRange.Start);
            val = Math.Min(val, device.MeasRange.End);
          }
          result = val.ToString(format);
        }
        else if (formatMode == FormatMode.Status)
        {
          // Exactly 0 or 1 show their state text when it is set. Any other value shows as hex of
          // val times 255, rounded, e.g. 0.5 gives 127.5, rounded to even 128, "0x80". No unit is
          // appended in this mode.
          if (val.Equals(0d) && device.Unit1 != "")
            result = device.Unit1;
          else if (val.Equals(1d) && device.Unit2 != "")
            result = device.Unit2;
          else
          {
            int i = (int)Math.Round(val * 255);
            result = "0x" + i.ToString("X2");
          }
          withunit = false;
        }
        else
          result = val.ToString(format);

        if (withunit && Unit != "")
          result += " " + Unit;

        return result;
      }
      catch
      { }
    }
    return "";
  }

  public string ValToText(double Val)
  {
    return ValToText(Val, false, MeasVal.Format, MeasVal.FormatMode, MeasVal.RangeMode);
  }

  public string ValToText(double Val, bool WithUnit)
  {
    return ValToText(Val, WithUnit, MeasVal.Format, MeasVal.FormatMode, MeasVal.RangeMode);
  }

  public string ValToText(double Val, string Format)
  {
    // Overloads with an explicit format or digit count force Unbounded, so there is no clamping
    // and no state text.
    return ValToText(Val, false, Format, FormatMode.Unbounded, MeasVal.RangeMode);
  }

  public string ValToText(double Val, int Digits)
  {
    return ValToText(Val, false, DetermineValFormat(Digits), FormatMode.Unbounded, MeasVal.RangeMode);
  }

  int measRecIndex = -1;

  /// <summary>
  /// Device channels always report the device's index. The stored value is used only for calculated
  /// and linked channels.
  /// </summary>
  public int MeasRecIndex
  {
    get
    {
      if (!IsOriginal)
        return measRecIndex;

      return device.Index;
    }
    set
    {
      measRecIndex = value;
    }
  }

  /// <summary>
  /// Only bounded mode changes the value: it is rounded to the stored digits and then clamped to
  /// the range. If Math.Round rejects the digit count, the exception is swallowed and the value is
  /// returned unchanged.
  /// </summary>
  double AdjustValue(double val, FormatMode formatMode, RangeMode rangeMode)
  {
    if (Core.IsValid(val))
    {
      if (formatMode == FormatMode.Bounded)
      {
        try
        {
          val = Math.Round(val, MeasVal.Digits);
          if (rangeMode == RangeMode.Display)
          {
            val = Math.Max(val, device.DisplayRange.Start);
            val = Math.Min(val, device.DisplayRange.End);
          }
          else
          {
            val = Math.Max(val, device.MeasRange.Start);
            val = Math.Min(val, device.MeasRange.End);
          }
        }
        catch
        {
        }
      }
    }
    return val;
  }

  public double AdjustValue(double val)
  {
    return AdjustValue(val, MeasVal.FormatMode, MeasVal.RangeMode);
  }

  public bool ShowInTable(Mode evalmode)
  {
    return IsVisibleForUser(evalmode) && Table.ShowState;
  }

  public bool ShowAt(DisplayYAxis axis, Mode evalmode)
  {
    return IsVisibleForUser(evalmode) && GetShowState(axis);
  }

  public bool GetShowState(DisplayYAxis axis)
  {
    // Any overlap between the mask and the show flags counts, so a combined mask means any of its
    // axes.
    return (Graphic.ShowState & axis) > 0;
  }

  public void SetShowState(DisplayYAxis axis, bool value)
  {
    if (value)
      Graphic.ShowState |= axis;
    else
      Graphic.ShowState &= ~axis;
  }

  public bool DrawAt(DisplayYAxis axis, Mode evalmode)
  {
    // A channel is drawn on an axis only if it is visible, shown there and marked to draw there.
    return IsVisibleForUser(evalmode) && GetShowState(axis) && GetDrawState(axis);
  }

  public bool GetDrawState(DisplayYAxis axis)
  {
    return (Graphic.DrawState & axis) > 0;
  }

  public void SetDrawState(DisplayYAxis axis, bool value)
  {
    if (value)
      Graphic.DrawState |= axis;
    else
      Graphic.DrawState &= ~axis;
  }

  public void SetShowAndDrawState(DisplayYAxis axis, bool show, bool draw)
  {
    SetShowState(axis, show);
    SetDrawState(axis, draw);
  }

  public static Color DefaultColor(int index)
  {
    // The index wraps every 16 channels. A negative index, such as -1 from a reset channel, keeps
    // a negative remainder and falls through to red.
    index %= 16;
    return index switch
    {
      0 => Color.Red,
      1 => Color.Green,
      2 => Color.Blue,
      3 => Color.Purple,
      4 => Color.Lime,
      5 => Color.Fuchsia,
      6 => Color.Yellow,
      7 => Color.Teal,
      8 => Color.Aqua,
      9 => Color.Navy,
      10 => Color.LightGray,
      11 => Color.Olive,
      12 => Color.Maroon,
      13 => Color.Gray,
      14 => Color.Silver,
      15 => Color.DarkGray,
      _ => Color.Red,
    };
  }

  public Color LineColor
  {
    get
    {
      // An empty color means none is set and falls back to the number-based default.
      if (!Graphic.Color.IsEmpty)
        return Graphic.Color;

      return DefaultColor(ID.Number);
    }
    set => Graphic.Color = value;
  }

  /// <summary>
  /// Starts from the device display range and adapts it to the Minimum and Maximum gathered by
  /// ChannelList. Only a positive spread changes the range.
  /// </summary>
  public void AdjustChartValueRange()
  {
    InfoValues.ValueRangeStart = Device.DisplayRange.Start;
    InfoValues.ValueRangeEnd = Device.DisplayRange.End;
    switch (Type)
    {
      case MeasValType.Counter:
      case MeasValType.Flow:
        if (Core.IsValid(InfoValues.Minimum) && Core.IsValid(InfoValues.Maximum))
        {
          double delta = InfoValues.Maximum - InfoValues.Minimum;
          if (delta.CompareTo(0d) > 0)
          {
            // Counter and flow ranges widen by half the spread on each side, with the start never
            // below 0. Example: 10 to 20 gives 5 to 25.
            InfoValues.ValueRangeStart = InfoValues.Minimum - (delta / 2);
            InfoValues.ValueRangeStart = Math.Max(InfoValues.ValueRangeStart, 0);
            InfoValues.ValueRangeEnd = InfoValues.Maximum + (delta / 2);
          }
        }
        break;

      case MeasValType.Status:
        // Status values get a fixed range of -1 to 4.
        InfoValues.ValueRangeStart = -1;
        InfoValues.ValueRangeEnd = 4;
        break;

      default:
        if (Core.IsValid(InfoValues.Minimum) && Core.IsValid(InfoValues.Maximum))
        {
          double delta = InfoValues.Maximum - InfoValues.Minimum;
          if (delta.CompareTo(0d) > 0)
          {
            // Zooms in only if ten times the spread still fits within the display range width.
            // Example: display 0 to 100, minimum 20, maximum 25 give a span of 50, a start of 20 -
            // 50/4.5 ≈ 8.89 and an end of 58.89. Both stay inside 0 to 100, and the end is at
            // least 25.
            delta *= 10;
            if (delta.CompareTo(Device.DisplayRange.Width) < 0)
            {
              InfoValues.ValueRangeStart = InfoValues.Minimum - (delta / 4.5);
              InfoValues.ValueRangeStart = Math.Max(InfoValues.ValueRangeStart, Device.DisplayRange.Start);
              InfoValues.ValueRangeEnd = InfoValues.ValueRangeStart + delta;
              InfoValues.ValueRangeEnd = Math.Max(InfoValues.ValueRangeEnd, InfoValues.Maximum);
              InfoValues.ValueRangeEnd = Math.Min(InfoValues.ValueRangeEnd, Device.DisplayRange.End);
            }
          }
        }
        break;
    }
  }

  public bool SetToZeroAllowed => device.SetToZeroAllowed;

  /// <summary>
  /// One-based position derived from the device's zero-based DevIndex.
  /// </summary>
  public int NumberInDevice => device.DevIndex + 1;

  #endregion
}

/// <summary>
/// Channels are searched linearly, and each lookup returns the first match.
/// </summary>
public class ChannelList : List<Channel>
{
  public Channel FindChannel(ID id)
  {
    for (int ci = 0; ci < Count; ci++)
    {
      if (this[ci].ID.Equals(id))
        return this[ci];
    }
    return null;
  }

  /// <summary>
  /// Compares against the link target stored in each channel's options, not against the channel's
  /// own ID.
  /// </summary>
  public Channel FindChannel(LoggerID loggerid, ID channelid)
  {
    for (int ci = 0; ci < Count; ci++)
    {
      Channel channel = this[ci];
      if (channel.General.Link.LoggerID.Equals(loggerid) &&
        (channel.General.Link.ChannelID.Origin == channelid.Origin) &&
        (channel.General.Link.ChannelID.Number == channelid.Number))
        return this[ci];
    }
    return null;
  }

  public int IndexOf(ID id)
  {
    for (int ci = 0; ci < Count; ci++)
    {
      if (this[ci].ID.Equals(id))
        return ci;
    }
    return -1;
  }

  /// <summary>
  /// Insert and Update are origin bit masks. A missing channel is added as a full copy only if its
  /// origin is in Insert. An existing one is overwritten only if its origin is in Update, and
  /// Replace also takes over its ID and device.
  /// </summary>
  public void Update(Channel Source, Origin Insert, Origin Update, bool Replace = false)
  {
    Channel Target = FindChannel(Source.ID);
    if (Target == null)
    {
      if ((Source.ID.Origin & Insert) > 0)
        Add(new Channel(Source));
    }
    else
    {
      if ((Source.ID.Origin & Update) > 0)
        Target.CopyFrom(Source, Replace);
    }
  }

  public string NameAndUnit(ID id)
  {
    Channel Chn = FindChannel(id);
    if (Chn != null)
      return Chn.NameAndUnit();
    return "";
  }

  public string NameByIndex(int index)
  {
    Channel Chn = index < 0 || index >= Count ? null : this[index];
    if (Chn != null)
      return Chn.Name;
    return "";
  }

  public int ChannelCount(Origin origin)
  {
    int result = 0;
    for (int pos = 0; pos < Count; pos++)
    {
      // Origin.All counts every channel.
      if ((origin == Origin.All) || (this[pos].ID.Origin == origin))
        result++;
    }
    return result;
  }

  /// <summary>
  /// Number of records expected in the current pass, at least 1; Medium sums each value divided by
  /// it.
  /// </summary>
  long infovalcount;

  /// <summary>
  /// Starts a pass: call this first, then AddToInfoValueCalculation for each record, then
  /// FinishInfoValueCalculation. count is the expected record count.
  /// </summary>
  public void PrepareInfoValueCalculation(long count)
  {
    infovalcount = Math.Max(1, count);
    for (int i = 0; i < Count; i++)
    {
      this[i].InfoValues.Reset();
      this[i].LimitViolations.Prepare(i);
    }
  }

  public void AddToInfoValueCalculation(MeasRecord measrec)
  {
    if (measrec == null)
      return;

    // An empty record adds no values but ends any running limit violation on every channel.
    if (measrec.IsEmpty)
    {
      for (int i = 0; i < Count; i++)
        this[i].LimitViolations.ViolationEnded();
      return;
    }

    for (int i = 0; i < Count; i++)
    {
      var ch = this[i];
      // Values are read by list position, so the channel order must match the record's value
      // order.
      double val = measrec.GetVal(i);
      if (Core.IsValid(val))
      {
        // NaN marks a minimum or maximum that has not been seen yet.
        ch.InfoValues.Minimum = double.IsNaN(ch.InfoValues.Minimum) ? val : Math.Min(val, ch.InfoValues.Minimum);
        ch.InfoValues.Maximum = double.IsNaN(ch.InfoValues.Maximum) ? val : Math.Max(val, ch.InfoValues.Maximum);
        val /= infovalcount;
        if (double.IsNaN(ch.InfoValues.Medium))
          ch.InfoValues.Medium = val;
        else
          ch.InfoValues.Medium += val;
        ch.InfoValues.Count++;
      }

      // An alarm flag starts or continues a violation at the record time; a record without alarm
      // ends it.
      if (measrec.IsAlarmValue(i))
      {
        ch.LimitViolations.ViolationFound(measrec.Time);
      }
      else
        ch.LimitViolations.ViolationEnded();
    }
  }

  /// <summary>
  /// Status channels get no mean. Otherwise Medium is scaled up when fewer values were valid than
  /// expected. Example: infovalcount 4 and valid values 2, 4 and 6 give Medium 3 and count 3; the
  /// factor 4/3 yields 4, the mean of the valid values.
  /// </summary>
  public void FinishInfoValueCalculation()
  {
    for (int i = 0; i < Count; i++)
    {
      var ch = this[i];
      if (ch.Type == MeasValType.Status)
        ch.InfoValues.Medium = double.NaN;
      else if ((!double.IsNaN(ch.InfoValues.Medium)) && (ch.InfoValues.Count > 0) && (ch.InfoValues.Count < infovalcount))
      {
        double factor = (double)infovalcount / ch.InfoValues.Count;
        ch.InfoValues.Medium *= factor;
      }

      // Ends violations still open at the end of the data, then fits the chart range to the
      // collected minimum and maximum.
      ch.LimitViolations.ViolationEnded();
      ch.AdjustChartValueRange();
    }
  }
}

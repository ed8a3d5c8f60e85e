/*
 * Holds an editable working copy of an N7 datalogger's data blocks and turns it into list-based
 * view models, then writes edits back into the blocks. The constructor fills Module and the
 * extended variables from the device. Prepare splits the raw blocks into channels, events, battery
 * info, language names and specialization objects, in an order where later steps read what earlier
 * ones built. After editing, Update writes those objects back in reverse and finishes by
 * recomputing the block CRCs. Many helpers keep derived state in step with the channel list:
 * control bits, source lists, impulse frequencies and calibration flags.
 */
using NORDELIX;
using NORDELIX.DL.Parameterisation;
using NORDELIX.DL.NORDELIX3;
using NORDELIX.DL.Specialization;
using NORDELIX.Sys;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORDELIX.DL.N7
{
  public class Configurator : DL.Configurator
  {
    /// <summary>
    /// Separate DeviceData filled from the device's module by CopyFrom; every block accessor
    /// property below reads from it, so all edits land here.
    /// </summary>
    public DeviceData Module;
    public NORDELIX.DL.Specialization.IEC IEC;
    public NORDELIX.DL.Specialization.GW321 GW321;
    public NORDELIX.DL.Specialization.MP MP;
    public NORDELIX.DL.Specialization.WLAN WLAN;
    /// <summary>
    /// Built by PrepareEvents with 16 entries when events are loaded, and left empty otherwise.
    /// </summary>
    public List<ConfigEvent> EventList;
    /// <summary>
    /// Matched to channels by 1-based slot number in PrepareChannels, not by list position.
    /// </summary>
    public List<string> SensorSerialNumbers;

    public DeviceConfigurationText Texts;
    public DeviceSystemControlText ScrTexts;

    /// <summary>
    /// Always 64 entries after UpdateBatteryEvents: real event titles first, then numbered
    /// placeholders.
    /// </summary>
    public List<String> BatteryEvents;

    public ExtendedVariables ExtVars;
    public Intervals Intervals1, Intervals2, Intervals3;

    public List<string> Languages;
    public List<string> SourceList;
    public List<string> GW321Channels;
    /// <summary>
    /// Eight entries "0" to "7", one per internal source number.
    /// </summary>
    public List<string> InternalSourceList;
    /// <summary>
    /// Twelve entries: digital 0 to 7, then analog 0 to 3. UpdateControlBits maps state source
    /// numbers 8 to 11 onto analog inputs 0 to 3 in the same order.
    /// </summary>
    public List<string> StateSourceList;
    public List<string> SignalSourceList;

    /// <summary>
    /// The number paired with each label is a MemFlag value. CalculatedSavingTime turns it into (n
    /// + 1) * 65536 bytes, so 7 gives 524288 bytes for "512 KB" and 47 gives 48 * 65536 for "3 MB".
    /// Only 63 is special-cased there.
    /// </summary>
    public List<Tuple<string, int>> MemorySizes;

    public DeviceHeader Header { get { return Module.Header; } }
    public DeviceSystemControl SCR { get { return Module.SCR; } }
    public DeviceVariables Variables { get { return Module.Variables; } }
    public DeviceConfiguration Configuration { get { return Module.Configuration; } }
    public DeviceExtension Extension { get { return Module.Extension; } }
    public DeviceCalibration Linearisation { get { return Module.Linearisation; } }
    public DeviceEvents Events { get { return Module.Events; } }

    public const int MaxChannelCount = 64;

    /// <summary>
    /// Snapshot of the four control bytes, in the order analog low, analog high, digital low,
    /// digital high; written by SaveControlBits and read back by RestoreControlBits.
    /// </summary>
    private byte[] controlbits = new byte[4];
    /// <summary>
    /// Second calibration block kept only as the target of SaveCalibration and the source of
    /// RestoreCalibration.
    /// </summary>
    private DeviceCalibration calibrationbackup = new DeviceCalibration();

    public bool ControlBitsChanged;
    public bool CalibrationChanged;

    public Configurator(Datalogger device) : base(device)
    {
      Module = new DeviceData();
      Module.CopyFrom(device.Module);

      SensorSerialNumbers = new List<string>();
      SensorSerialNumbers.Clear();
      SensorSerialNumbers.AddRange(device.SensorSerialNumbers);

      EventList = new List<ConfigEvent>();
      BatteryEvents = new List<string>();

      SourceList = new List<string>();
      SignalSourceList = new List<string>();
      GW321Channels = new List<string>();

      InternalSourceList = new List<string>();
      for (int i = 0; i < 8; i++)
        InternalSourceList.Add(i.ToString());

      StateSourceList = new List<string>();
      for (int i = 0; i < 8; i++)
        StateSourceList.Add(i.ToString() + " digital");
      for (int i = 0; i < 4; i++)
        StateSourceList.Add(i.ToString() + " analog");

      ExtVars = new ExtendedVariables();
      ExtVars.CopyFrom(device.ExtVars, true);

      Languages = new List<string>();
      MemorySizes = new List<Tuple<string, int>>()
      {
        new Tuple<string, int>("64 KB", 0),
        new Tuple<string, int>("128 KB", 1),
        new Tuple<string, int>("256 KB", 3),
        new Tuple<string, int>("512 KB", 7),
        new Tuple<string, int>("1 MB", 15),
        new Tuple<string, int>("2 MB", 31),
        new Tuple<string, int>("3 MB", 47),
        new Tuple<string, int>("3,8 MB", 63)
      };
    }

    public override NORDELIX.DL.Device.DeviceDataTemplate FillTemplate(Device.DeviceDataTemplate data)
    {
      return Module.FillTemplate(data);
    }

    /// <summary>
    /// The source is cast to the N7 Datalogger, so the cast throws if a different device type is
    /// passed. IDs outside the seven listed blocks go to the base implementation.
    /// </summary>
    public override Info Compare(ID id, Device.Datalogger device)
    {
      Datalogger source = (Datalogger)device;

      switch (id)
      {
        case ID.Header: return Compare(id, Header, source.Header);
        case ID.SCR: return Compare(id, SCR, source.SCR);
        case ID.Variables: return Compare(id, Variables, source.Variables);
        case ID.Configuration: return Compare(id, Configuration, source.Configuration);
        case ID.Extension: return Compare(id, Extension, source.Extension);
        case ID.Linearisation: return Compare(id, Linearisation, source.Linearisation);
        case ID.Events: return Compare(id, Events, source.Events);
        default: return base.Compare(id, device);
      }
    }

    /// <summary>
    /// Returns only the blocks that are available and changed. The Variables block is always left
    /// out, even when it differs.
    /// </summary>
    public override List<Info> GetChanges(Device.Datalogger device)
    {
      List<Info> infos = Compare(device);
      List<Info> changes = new List<Info>();

      foreach (var info in infos)
      {
        if (info.Available && info.Changed && info.ID != ID.Variables)
          changes.Add(info);
      }


      return changes;
    }

    /// <summary>
    /// Order matters here. Texts must be taken before PrepareChannels, because each channel is
    /// bound to Texts.Channel. PrepareEvents must run before PrepareBatInfo, whose
    /// UpdateBatteryEvents reads the event titles. PrepareSpecializations creates MP, which
    /// PrepareMachines then uses.
    /// </summary>
    public override void Prepare()
    {
      Texts = Configuration.Text;
      ScrTexts = SCR.Text;

      PrepareIntervals();
      PrepareChannels();
      PrepareEvents();
      PrepareBatInfo();

      Languages.Clear();
      if (Settings.Bootmode)
      {
        Languages.Add("Deutsch (Deutsch)");
        Languages.Add("Englisch (English)");
        Languages.Add("Polnisch (Polski)");
        Languages.Add("Italienisch (Italiano)");
      }
      else
      {
        Languages.Add("Deutsch");
        Languages.Add("English");
        Languages.Add("Polski");
        Languages.Add("Italiano");
      }

      // Pads the list to 16 entries so that any language index up to 15 stored in SCR shows "-"
      // rather than falling outside the list.
      for (int i = 4; i < 16; i++)
      {
        Languages.Add("-");
      }

      PrepareSpecializations();
      PrepareMachines();
    }

    /// <summary>
    /// Channels are written with updatetext false because the texts are assigned once below, after
    /// every other writer has run. The CRCs come last so they cover the final contents of the SCR,
    /// Configuration and Events blocks; any write after UpdateCRC would leave them out of date.
    /// </summary>
    public override bool Update()
    {
      UpdateChannels(false);
      UpdateBatInfo();
      UpdateEvents();
      UpdateSpecializations();

      Configuration.Text = Texts;
      SCR.Text = ScrTexts;

      UpdateCRC();
      return true;
    }

    private void UpdateCRC()
    {
      CrcTable16 crcTable = new CrcTable16(0x4711);
      SCR.CRC = (ushort)crcTable.BuildCrc(SCR.Data, 1, SCR.Size - 2);
      Configuration.CRC = (ushort)crcTable.BuildCrc(Configuration.Data, 1, Configuration.Size - 2);
      Events.CRC = (ushort)crcTable.BuildCrc(Events.Data, 1, Events.Size - 2);
    }


    public string ShortText { get { return Texts.ShortText; } set { Texts.ShortText = value; } }
    public string LongText { get { return Texts.LongText; } set { Texts.LongText = value; } }

    /// <summary>
    /// Every string is counted with one extra byte for its terminator. A short text "AB" therefore
    /// costs 3 bytes. The sum over the three configuration texts and the name and two units of each
    /// channel must stay within 1768 bytes.
    /// </summary>
    public override bool CheckTextLength()
    {
      int tsize = 0;
      tsize += Texts.ShortText.Length + 1;
      tsize += Texts.LongText.Length + 1;
      tsize += Texts.Password.Length + 1;
      for (int i = 0; i < Channels.Count; i++)
      {
        tsize += Channels[i].Text.Name.Length + 1;
        tsize += Channels[i].Text.Unit1.Length + 1;
        tsize += Channels[i].Text.Unit2.Length + 1;
      }

      return tsize <= 1768;
    }

    public string LanguageAsText()
    {
      // Both a negative index and an index of 16 or more give "-"; a valid index returns the list
      // entry, which may itself be a "-" padding entry.
      int index = SCR.Language;
      if (index < 0 || index >= Languages.Count)
        return "-";

      return Languages[index];
    }

    /// <summary>
    /// Compares the edited state with a source module. The chained || short-circuits, so once any
    /// difference is found the remaining comparisons are skipped. The compacted channel list is
    /// compared position by position against the source's slots. A used slot in the source beyond
    /// the channel count also counts as a change.
    /// </summary>
    public bool ConfigDateRelevantChanges(DeviceData source)
    {
      bool changed = false;

      changed = changed || (source.SCR.BatCapacity != this.Module.SCR.BatCapacity);
      changed = changed || (source.Configuration.SensDelayInternal != this.Module.Configuration.SensDelayInternal);
      changed = changed || (source.Configuration.SensDelayExternal != this.Module.Configuration.SensDelayExternal);
      changed = changed || (source.Configuration.MeasDuration != this.Module.Configuration.MeasDuration);

      changed = changed || (source.Configuration.CtrlAnalogL != this.Module.Configuration.CtrlAnalogL);
      changed = changed || (source.Configuration.CtrlAnalogH != this.Module.Configuration.CtrlAnalogH);
      changed = changed || (source.Configuration.CtrlDigitalL != this.Module.Configuration.CtrlDigitalL);
      changed = changed || (source.Configuration.CtrlDigitalH != this.Module.Configuration.CtrlDigitalH);

      for (int i = 0; i < Math.Min(MaxChannelCount, Channels.Count); i++)
      {
        var sdchannel = source.Configuration.GetChannel(i);
        var channel = (ConfigChannel)Channels[i];

        // A source slot at a position that now holds a channel but was unused in the source counts
        // as a change on its own.
        changed = changed || (!sdchannel.Used);
        changed = changed || (sdchannel.SensorType != channel.SensorType);
        changed = changed || (sdchannel.Visible != channel.Visible);
        changed = changed || (sdchannel.Protected != channel.Protected);
        changed = changed || (sdchannel.Calculated != channel.Calculated);
        changed = changed || (sdchannel.Digital != channel.Digital);

        changed = changed || (sdchannel.ExternalOutput != channel.ExternalOutput);
        changed = changed || (sdchannel.Multiplier != channel.ExternalMultiplier);
        changed = changed || (sdchannel.Multiplier != channel.DebounceTime);
        changed = changed || (sdchannel.SetToZeroAllowed != channel.SetToZeroAllowed);

        changed = changed || (sdchannel.LiveZeroSignal != channel.LiveZeroSignal);
        changed = changed || (sdchannel.NaturalSignal != (channel.ValueType == 1));

        if (channel.IsInternal)
          changed = changed || (sdchannel.NonLinear != channel.ExternalOutput);
        else
          changed = changed || (sdchannel.IntegerMode != channel.ExternalOutput);

        // Calculated channels compare their calculation mode, and the others compare their sensor
        // kind, never both.
        if (channel.Calculated)
          changed = changed || (sdchannel.CalculationMode != channel.CalculationMode);
        else
          changed = changed || (sdchannel.SensorKind != channel.SensorKind);

        changed = changed || (sdchannel.S1 != channel.Data.S1);
        changed = changed || (sdchannel.S2 != channel.Data.S2);
        changed = changed || (sdchannel.S3 != channel.Data.S3);

        // The measurement range only takes part in the comparison for analog channels.
        if (channel.Analog)
        {
          var range = sdchannel.MeasRange;
          changed = changed || (range.Start != channel.MeasRange.Start);
          changed = changed || (range.End != channel.MeasRange.End);
          changed = changed || (range.Digits != channel.MeasRange.Digits);
        }
      }

      for (int i = Channels.Count; i < MaxChannelCount; i++)
      {
        var sdchannel = source.Configuration.GetChannel(i);
        changed = changed || (sdchannel.Used);
      }

      return changed;
    }

    public void PrepareIntervals()
    {
      Intervals1 = SupportedIntervals(1);
      Intervals2 = SupportedIntervals(2);
      Intervals3 = SupportedIntervals(3);
    }

    /// <summary>
    /// Index 1 is the first measurement interval, 2 the second and 3 the third. Any other index
    /// returns an empty list.
    /// </summary>
    public override Intervals SupportedIntervals(int Index)
    {
      Intervals intervals = new Intervals();

      switch (Index)
      {
        case 1:
          intervals.Add(new Interval(Intervals.Second.Ticks));
          intervals.Add(new Interval(Intervals.Second.Ticks * 2));
          intervals.Add(new Interval(Intervals.Second.Ticks * 3));
          intervals.Add(new Interval(Intervals.Second.Ticks * 5));
          intervals.Add(new Interval(Intervals.Second.Ticks * 10));
          intervals.Add(new Interval(Intervals.Second.Ticks * 15));
          intervals.Add(new Interval(Intervals.Second.Ticks * 20));
          intervals.Add(new Interval(Intervals.Second.Ticks * 30));
          intervals.Add(new Interval(Intervals.Minute.Ticks));
          intervals.Add(new Interval(Intervals.Minute.Ticks * 2));
          intervals.Add(new Interval(Intervals.Minute.Ticks * 3));
          intervals.Add(new Interval(Intervals.Minute.Ticks * 5));
          intervals.Add(new Interval(Intervals.Minute.Ticks * 10));
          intervals.Add(new Interval(Intervals.Minute.Ticks * 15));
          intervals.Add(new Interval(Intervals.Minute.Ticks * 20));
          intervals.Add(new Interval(Intervals.Minute.Ticks * 30));
          intervals.Add(new Interval(Intervals.Hour.Ticks));
          break;
        case 2:
          // Millisecond steps from 10 to 500 are offered only when the SCR MSecs flag is set, and
          // they come before the one-second entry.
          if (SCR.GetFlag(ScrFlag.MSecs))
          {
            intervals.Add(new Interval(Intervals.Millisecond.Ticks * 10));
            intervals.Add(new Interval(Intervals.Millisecond.Ticks * 20));
            intervals.Add(new Interval(Intervals.Millisecond.Ticks * 50));
            intervals.Add(new Interval(Intervals.Millisecond.Ticks * 100));
            intervals.Add(new Interval(Intervals.Millisecond.Ticks * 200));
            intervals.Add(new Interval(Intervals.Millisecond.Ticks * 500));
          }

          intervals.Add(new Interval(Intervals.Second.Ticks));
          intervals.Add(new Interval(Intervals.Second.Ticks * 5));
          intervals.Add(new Interval(Intervals.Second.Ticks * 30));
          intervals.Add(new Interval(Intervals.Minute.Ticks));
          break;
        case 3:
          // The third interval starts with a Deactivated entry, matching Interval3, which reports
          // -1 when disabled.
          intervals.Add(new Interval(Intervals.Deactivated.Ticks));
          intervals.Add(new Interval(Intervals.Minute.Ticks));
          intervals.Add(new Interval(Intervals.Minute.Ticks * 2));
          intervals.Add(new Interval(Intervals.Minute.Ticks * 3));
          intervals.Add(new Interval(Intervals.Minute.Ticks * 5));
          intervals.Add(new Interval(Intervals.Minute.Ticks * 10));
          intervals.Add(new Interval(Intervals.Minute.Ticks * 15));
          intervals.Add(new Interval(Intervals.Minute.Ticks * 20));
          intervals.Add(new Interval(Intervals.Minute.Ticks * 30));
          intervals.Add(new Interval(Intervals.Hour.Ticks));
          break;
      }

      return intervals;
    }

    /// <summary>
    /// Converts between the DateTime and the byte form stored in Variables.StartTime through an
    /// S104 value, in both directions.
    /// </summary>
    public override DateTime MeasStart
    {
      get
      {
        S104 time = new S104(-1);
        time.NBytes = Variables.StartTime;
        return time.DateTime;
      }

      set
      {
        S104 time = new S104(-1);
        time.DateTime = value;
        Variables.StartTime = time.NBytes;
      }
    }

    public override bool MeasActive
    {
      get
      {
        return Variables.MeasActive;
      }
      set
      {
        Variables.MeasActive = value;
      }
    }

    public override bool MeasStateChangeable
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// The configuration stores value / 10000. For example, 50000 is stored as 5 and read back as
    /// 50000. Any input below 10000 is stored as 1, because Math.Max keeps the stored value at
    /// least 1. The field is a ushort, so only quotients up to 65535 round-trip.
    /// </summary>
    public long Interval1
    {
      get
      {
        return Configuration.Interval1 * 10000;
      }
      set
      {
        Configuration.Interval1 = (ushort)Math.Max(1L, value / 10000L);
      }
    }

    /// <summary>
    /// Same scheme as Interval1 with a divisor of 10: 2000 is stored as 200, and inputs below 10
    /// are kept at 1.
    /// </summary>
    public long Interval2
    {
      get
      {
        return Configuration.Interval2 * 10;
      }
      set
      {
        Configuration.Interval2 = (ushort)Math.Max(1L, value / 10L);
      }
    }

    /// <summary>
    /// Disabled is expressed as -1 and tied to the SCR OneMinuteMin flag. Setting 1200000 sets the
    /// flag and stores 2. Setting 0 or -1 clears the flag and stores 0.
    /// </summary>
    public long Interval3
    {
      get
      {
        return SCR.OneMinuteMin ? Configuration.Interval3 * 600000 : -1;
      }
      set
      {
        SCR.OneMinuteMin = value > 0;
        Configuration.Interval3 = (ushort)Math.Max(0L, value / 600000L);
      }
    }

    /// <summary>
    /// Estimates how long the memory lasts for the given interval. MemFlag 63 uses a fixed byte
    /// count; any other value n gives (n + 1) * 65536 bytes. For example, MemFlag 0 and 4 record
    /// bytes give 65536 / (8 + 4096) + 1 = 16 blocks, then (65536 - 8 * 16) / 4 = 16352 records.
    /// That record count times the interval is turned into a span from S104.BaseDateTime. With no
    /// channel bytes the record count is forced to 0 instead of dividing by zero.
    /// </summary>
    public string CalculatedSavingTime(long interval)
    {
      int fsize = SCR.MemFlag;
      long fsizebytes = fsize == 63 ? 3984589 : (fsize + 1) * 0x10000;
      int chrec = 0;

      for (int i = 0; i < Channels.Count; i++)
      {
        chrec += Channels[i].ByteLength;
      }

      long recnum = fsizebytes / (8 + 1024 * chrec) + 1;
      long recpart = chrec == 0 ? 0 : (fsizebytes - 8 * recnum) / chrec;

      S104 time = new S104(recpart * interval);
      var span = time.DateTime - S104.BaseDateTime;
      return CalculatedSavingTimeAsText(span);
    }

    /// <summary>
    /// The memory type flag is inverted, so a cleared MemType flag means ring memory.
    /// </summary>
    public bool RingMemory
    {
      get
      {
        return !Configuration.GetFlag(CfgFlag.MemType);
      }
      set
      {
        Configuration.SetFlag(CfgFlag.MemType, !value);
      }
    }

    public bool Iv2Permanent
    {
      get
      {
        return Configuration.GetFlag(CfgFlag.SmpMode);
      }
      set
      {
        Configuration.SetFlag(CfgFlag.SmpMode, value);
      }
    }

    public bool MemorySavingMode
    {
      get
      {
        return Configuration.GetFlag(CfgFlag.MemMode);
      }
      set
      {
        Configuration.SetFlag(CfgFlag.MemMode, value);
      }
    }

    public bool ShortAlertSaving
    {
      get
      {
        return Configuration.GetFlag(CfgFlag.AlSvMode);
      }
      set
      {
        Configuration.SetFlag(CfgFlag.AlSvMode, value);
      }
    }

    /// <summary>
    /// Encodes two SCR flags as one index: 0 for none, 1 for daily, 2 for weekly and 3 for both.
    /// Setting any other value, such as 4, clears both flags.
    /// </summary>
    public int BackupIndex
    {
      get
      {
        bool daily = SCR.GetFlag(ScrFlag.DailyBackUp);
        bool weekly = SCR.GetFlag(ScrFlag.WeeklyBackUp);
        if (daily && weekly) return 3;
        if (weekly) return 2;
        if (daily) return 1;
        return 0;
      }
      set
      {
        SCR.SetFlag(ScrFlag.DailyBackUp, value == 1 || value == 3);
        SCR.SetFlag(ScrFlag.WeeklyBackUp, value == 2 || value == 3);
      }
    }

    /// <summary>
    /// Builds the channel list from the 64 configuration slots, taking only used ones, so gaps are
    /// closed up. Index is the position in the list, while Number keeps the 1-based slot.
    /// Startindex is the running byte offset of the channel's value inside a data record, and it
    /// advances only for active channels; SetCurrentValues reads values at that offset.
    /// UpdateChannelDependencies runs at the end to rebuild the control bits and selection lists
    /// from the new list.
    /// </summary>
    public override void PrepareChannels()
    {
      Channels.Clear();
      DeviceChannel device;
      ConfigChannel channel;
      int startindex = 0;

      for (int i = 0; i < MaxChannelCount; i++)
      {
        device = Configuration.GetChannel(i);

        if (device.Used)
        {
          channel = new ConfigChannel(null);
          channel.Index = Channels.Count;
          channel.Number = i + 1;
          channel.Data = device;
          channel.Text = Texts.Channel[i];
          channel.Init();

          if (channel.Active)
          {
            channel.Startindex = startindex;
            startindex += channel.Data.ResInBytes;
          }

          if (channel.Number > 0 && channel.Number <= SensorSerialNumbers.Count)
            channel.Text.SerialNumber = SensorSerialNumbers[channel.Number - 1];

          // Only flow and counter channels take the frequency of their source; every other type
          // uses 1.
          channel.ImpulseFrequency = (channel.SensorType == SensorType.Flow || channel.SensorType == SensorType.Counter)
            ? Configuration.GetChannelFrequency(channel.SourceNumber) : 1;

          Channels.Add(channel);
        }
      }

      UpdateChannelDependencies();
    }

    /// <summary>
    /// Out-of-range indices are ignored. After a removal, the numbering and all derived control
    /// bits and lists are rebuilt so they match the shortened list.
    /// </summary>
    public void DeleteChannel(int index)
    {
      if (index >= 0 && index < Channels.Count)
      {
        Channels.RemoveAt(index);
        UpdateChannelNumbers();
        UpdateChannelDependencies();
      }
    }

    public void UpdateChannelDependencies()
    {
      UpdateControlBits();
      UpdateSourceList();
      UpdateGW321Channels();
    }

    /// <summary>
    /// Renumbers the list densely. After this, Number always equals Index + 1, even where
    /// PrepareChannels had kept slot numbers with gaps.
    /// </summary>
    public void UpdateChannelNumbers()
    {
      for (int i = 0; i < Channels.Count; i++)
      {
        Channels[i].Index = i;
        Channels[i].Number = i + 1;
      }
    }

    /// <summary>
    /// Clears all four control bytes, then sets them again from the internal channels alone, so a
    /// channel that was removed or moved no longer leaves its bit set.
    /// </summary>
    private void UpdateControlBits()
    {
      Configuration.CtrlAnalogL = 0;
      Configuration.CtrlAnalogH = 0;
      Configuration.CtrlDigitalL = 0;
      Configuration.CtrlDigitalH = 0;

      for (int i = 0; i < Channels.Count; i++)
      {
        var channel = (ConfigChannel)Channels[i];

        if (channel.IsInternal)
        {
          int snr = channel.SourceNumber;

          // State channels map source numbers 0 to 7 to digital inputs and 8 to 11 to analog
          // inputs 0 to 3. For example, source 9 sets analog bit 1. Other source numbers set
          // nothing.
          if (channel.IsState)
          {
            if (snr >= 0 && snr < 8)
            {
              Configuration.SetCtrlDigitalOn(snr, true);
            }
            else if (snr >= 8 && snr < 8 + 4)
            {
              Configuration.SetCtrlAnalogOn(snr - 8, true);
            }
          }
          else        
            if (snr >= 0 && snr < 8)
          {
            // For non-state channels only sources 0 to 7 count. The digital or analog bit is
            // chosen by the channel's Digital flag.
            if (channel.Digital)
            {
              Configuration.SetCtrlDigitalOn(snr, true);
              if (channel.IsCounter || channel.IsFlow)
                Configuration.SetCtrlDigitalType(snr, channel.ImpulseFrequency == 0 ? true : Configuration.GetCtrlDigitalType(snr));
            }
            else
            {
              Configuration.SetCtrlAnalogOn(snr, true);
              Configuration.SetCtrlAnalogType(snr, channel.NonLinear ? true : Configuration.GetCtrlAnalogType(snr));
            }
          }
        }
      }
    }

    /// <summary>
    /// First marks every slot unused, then writes the channels packed into slots 0 to Count - 1.
    /// After a deletion, later channels therefore move down one slot, and slots after the list end
    /// up unused. Texts are stored by list position to match.
    /// </summary>
    public override bool UpdateChannels(bool updatetext = true)
    {
      DeviceChannel device;
      ConfigChannel channel;

      for (int i = 0; i < MaxChannelCount; i++)
      {
        device = Configuration.GetChannel(i);
        device.Used = false;
        Configuration.SetChannel(i, device);
      }

      for (int i = 0; i < Math.Min(MaxChannelCount, Channels.Count); i++)
      {
        channel = (ConfigChannel)Channels[i];
        channel.Update();
        Configuration.SetChannel(i, channel.Data);

        Texts.Channel[i] = channel.Text;
      }

      if (updatetext)
        Configuration.Text = Texts;

      return true;
    }

    /// <summary>
    /// Returns the list positions of other internal channels, told apart by Number, that use the
    /// same source number. Calibration mode counts only non-digital channels, Frequency mode only
    /// counters and flows, and Standard counts every match. An empty list means the source is free.
    /// </summary>
    public List<int> SourceNumberIsAlreadyInUse(ConfigChannel channel, SourceMode mode)
    {
      List<int> numbers = new List<int>();

      for (int i = 0; i < Channels.Count; i++)
      {
        var check = (ConfigChannel)Channels[i];
        if (check.IsInternal && check.Number != channel.Number)
        {
          bool usednumber = check.SourceNumber == channel.SourceNumber;
          switch (mode)
          {
            case SourceMode.Calibration:
              usednumber = usednumber && !check.Digital;
              break;
            case SourceMode.Frequency:
              usednumber = usednumber && (check.IsCounter || check.IsFlow);
              break;
          }
          
          if (usednumber)
            numbers.Add(i);
        }
      }

      return numbers;
    }

    public void SaveControlBits()
    {
      controlbits[0] = Configuration.CtrlAnalogL;
      controlbits[1] = Configuration.CtrlAnalogH;
      controlbits[2] = Configuration.CtrlDigitalL;
      controlbits[3] = Configuration.CtrlDigitalH;
    }

    /// <summary>
    /// Besides putting the four bytes back, this re-reads the impulse frequency and the nonlinear
    /// flag into every internal channel, because channels keep their own copies of these per-source
    /// settings.
    /// </summary>
    public void RestoreControlBits()
    {
      Configuration.CtrlAnalogL = controlbits[0];
      Configuration.CtrlAnalogH = controlbits[1];
      Configuration.CtrlDigitalL = controlbits[2];
      Configuration.CtrlDigitalH = controlbits[3];

      for (int i = 0; i < Channels.Count; i++)
      {
        var channel = (ConfigChannel)Channels[i];
        if (channel.IsInternal)
        {
          if (channel.IsCounter || channel.IsFlow)
            channel.ImpulseFrequency = Configuration.GetChannelFrequency(channel.SourceNumber);
        }             

        if (channel.IsInternal && !channel.Digital)
          channel.NonLinear = Configuration.GetCtrlAnalogType(channel.SourceNumber);
      }
    }

    public int GetChannelFrequency(int sourcenumber)
    {
      return Configuration.GetChannelFrequency(sourcenumber);
    }

    /// <summary>
    /// The frequency belongs to the source, not to a channel. Every internal counter or flow
    /// channel on the same source is therefore updated to the new value.
    /// </summary>
    public void SetChannelFrequency(int sourcenumber, int value)
    {
      Configuration.SetChannelFrequency(sourcenumber, value);

      for (int i = 0; i < Channels.Count; i++)
      {
        var channel = (ConfigChannel)Channels[i];
        if (channel.IsInternal)
        {        
          if (channel.IsCounter || channel.IsFlow)
          {
            if (channel.SourceNumber == sourcenumber)
              channel.ImpulseFrequency = value;
          }            
        }
      }
    }

    public bool GetChannelCalibrationMode(int sourcenumber)
    {
      return Configuration.GetCtrlAnalogType(sourcenumber);
    }

    /// <summary>
    /// Like SetChannelFrequency, this sets the per-source analog type and copies it into every
    /// internal analog channel on that source.
    /// </summary>
    public void SetChannelCalibrationMode(int sourcenumber, bool nonlinear)
    {
      Configuration.SetCtrlAnalogType(sourcenumber, nonlinear);

      for (int i = 0; i < Channels.Count; i++)
      {
        var channel = (ConfigChannel)Channels[i];
        if (channel.IsInternal && !channel.Digital)
        {
          if (channel.SourceNumber == sourcenumber)
            channel.NonLinear = nonlinear;
        }
      }
    }

    /// <summary>
    /// Gives "index - name and unit" for existing channels and a bare index for the rest, so with
    /// at most 64 channels the list always holds 64 entries.
    /// </summary>
    public void UpdateSourceList()
    {
      SourceList.Clear();
      for (int i = 0; i < Channels.Count; i++)
      {
        SourceList.Add(i.ToString() + " - " + Channels[i].NameAndUnit());
      }

      for (int i = Channels.Count; i < MaxChannelCount; i++)
      {
        SourceList.Add(i.ToString());
      }
    }

    /// <summary>
    /// Starts a new ChannelParameterData when data is null. An out-of-range index returns the data
    /// untouched. The byte offset is summed over all earlier channels, at most 63 of them, whether
    /// active or not. The frequency is looked up with the channel's S1 value as the source number.
    /// </summary>
    public ChannelParameterData FillTemplate(int chindex, ChannelParameterData data)
    {
      if (data == null)
        data = new ChannelParameterData();

      if (chindex >= 0 && chindex < Channels.Count)
      {
        data.Position = chindex + 1;
        data.NummerImGeraet = Core.RangeShort(chindex + 1);

        int startindex = 0;
        for (int i = 0; i < Math.Min(63, chindex); i++)
        {
          var ch = (ConfigChannel)Channels[i];
          startindex += ch.Data.ResInBytes;
        }

        var channel = (ConfigChannel)Channels[chindex];
        int frequency = Module.Configuration.GetChannelFrequency(channel.Data.S1);
        data = channel.Data.FillTemplate(data, startindex, frequency);
      }

      return data;
    }

    /// <summary>
    /// Runs only when the base template is applied successfully. It then re-initialises the channel
    /// from its new data and refreshes the impulse frequency, because the sensor type may have
    /// changed.
    /// </summary>
    public override bool ApplyTemplate(NORDELIX.DL.NORDELIX3.Channel chdata, NORDELIX.DL.Parameterisation.Channel channel)
    {
      if (base.ApplyTemplate(chdata, channel))
      {       
        var ch = (ConfigChannel)channel;
        ch.Data.ApplyTemplate(chdata.Sensortyp, chdata.Aktiv, chdata.Sichtbar, chdata.Parameter);
        ch.Init();

        ch.ImpulseFrequency = (ch.SensorType == SensorType.Flow || ch.SensorType == SensorType.Counter) 
          ? Configuration.GetChannelFrequency(ch.SourceNumber) : 1;

        return true;
      }
      return false;
    }

    public override bool ApplyTemplate(DeviceStruct devdata, ChannelText texts, NORDELIX.DL.Parameterisation.Channel channel)
    {
      if (base.ApplyTemplate(devdata, texts, channel))
      {
        var ch = (ConfigChannel)channel;       

        ch.ImpulseFrequency = (ch.SensorType == SensorType.Flow || ch.SensorType == SensorType.Counter)
          ? Configuration.GetChannelFrequency(ch.SourceNumber) : 1;

        return true;
      }

      return false;
    }

    //---- Battery

    protected override void PrepareBatInfo()
    {
      // The date and capacity come from SCR, and the state from Variables. UpdateBatteryEvents
      // needs EventList, which Prepare fills before calling this method.
      BatInfo.Reset();
      BatInfo.Available = true;
      BatInfo.Changeable = true;
      BatInfo.Date = SCR.BatDate;
      BatInfo.DateIsEditable = true;
      BatInfo.State = Variables.BatState;
      BatInfo.Capacity = SCR.BatCapacity;
      UpdateBatteryEvents();
    }

    protected override bool UpdateBatInfo()
    {
      // The date is written back only when BatInfo reports a change; the capacity is always
      // written, cast to ushort.
      if (BatInfo.Changed)
        SCR.BatDate = BatInfo.Date;

      SCR.BatCapacity = (ushort)BatInfo.Capacity;
      return true;
    }

    /// <summary>
    /// Uses the titles of the first 64 events, then fills up to 64 entries with the localized event
    /// word and a 1-based number. With 16 events, the 17th entry ends in " 17".
    /// </summary>
    public void UpdateBatteryEvents()
    {
      BatteryEvents.Clear();
      for (int i = 0; i < EventList.Count; i++)
      {
        if (i <= 63)
          BatteryEvents.Add(EventList[i].Title);
      }

      for (int i = BatteryEvents.Count; i <= 63; i++)
      {
        BatteryEvents.Add(Localization.Text(IDS.Ereignis, true, "") + " " + (i + 1).ToString());
      }
    }

    //---- Datalogger specification 

    public override NORDELIX.DL.Specialization.Specialization Specialization
    {
      // Each read builds a new Specialization from the Extension block. Setting copies the given
      // data into Extension rather than keeping the object.
      get
      {
        return new NORDELIX.DL.Specialization.Specialization(DevClass, Extension);
      }
      set
      {
        value.DevData.CopyTo(Extension, true);
      }
    }

    /// <summary>
    /// Each variant wraps its own DeviceStruct built from Extension. IEC tables are offered only
    /// when the header firmware is at least 2.3.74. WLAN and MP are prepared further by their own
    /// Prepare calls.
    /// </summary>
    public void PrepareSpecializations()
    {
      IEC = new NORDELIX.DL.Specialization.IEC(DL.DeviceClass.N7, new DeviceStruct(Extension));
      IEC.Variante = NORDELIX.DL.Specialization.Variation.IEC;
      IEC.TableAvailable = Header.Firmware.CompareTo(new Version(2, 3, 74)) >= 0;

      GW321 = new NORDELIX.DL.Specialization.GW321(DL.DeviceClass.N7, new DeviceStruct(Extension));
      GW321.Variante = NORDELIX.DL.Specialization.Variation.GW321;

      MP = new NORDELIX.DL.Specialization.MP(DL.DeviceClass.N7, new DeviceStruct(Extension));
      MP.Variante = NORDELIX.DL.Specialization.Variation.MP;

      WLAN = new NORDELIX.DL.Specialization.WLAN(DevClass, new DeviceStruct(Extension));
      WLAN.Variante = NORDELIX.DL.Specialization.Variation.WLAN;
      WLAN.Prepare();
    }

    public void UpdateSpecializations()
    {
      // Only the variant selected by SCR.XConfig writes into Extension, so edits made to the other
      // variant objects are not stored. Extension.Version is set to XConfig in every case,
      // including values that match no listed variant.
      switch ((Variation)SCR.XConfig)
      {
        case NORDELIX.DL.Specialization.Variation.IEC:
          IEC.CopyDataTo(Extension);
          break;
        case NORDELIX.DL.Specialization.Variation.GW321:
          GW321.CopyDataTo(Extension);
          break;
        case NORDELIX.DL.Specialization.Variation.MP:
          MP.CopyDataTo(Extension);
          break;
        case NORDELIX.DL.Specialization.Variation.WLAN:
          WLAN.Update();
          WLAN.CopyDataTo(Extension);
          break;
      }

      Extension.Version = (byte)SCR.XConfig;
    }

    //---- Machines

    public enum SourceMode
    {
      Standard,
      Calibration,
      Frequency
    }

    public bool HasMachineParameter { get { return Extension.Version == 6; } }

    /// <summary>
    /// Index 0 is "-", so the channel at list position i appears at index i + 1.
    /// </summary>
    public void UpdateGW321Channels()
    {
      GW321Channels.Clear();
      GW321Channels.Add("-");
      for (int i = 0; i < Channels.Count; i++)
      {
        GW321Channels.Add(Channels[i].NameAndUnit());
      }
    }

    //---- Events ----

    public bool EventsAvailable { get { return ExtVars.EventsLoaded; } }

    /// <summary>
    /// Loads the 16 events' options, addresses and pins. Their texts are then read from bytes 64 to
    /// 509 of the Events block, where zero-terminated strings follow one another in event order.
    /// Each terminator moves on to the next event, so an empty string leaves that event's text
    /// unchanged but still uses up its turn. For example, "AB",0,0,"C",0 gives event 0 "AB" and
    /// event 2 "C". The k == 509 check stores a final string that has no terminator. Init runs
    /// last, after all texts are set.
    /// </summary>
    private void PrepareEvents()
    {
      EventList.Clear();
      if (EventsAvailable)
      {
        int i;
        for (i = 0; i < 16; i++)
        {
          var evt = new ConfigEvent(i);
          evt.Options = Events.GetOptions(i);
          evt.Address = Events.GetAddress(i);
          evt.Pins = Events.GetPins(i);
          EventList.Add(evt);
        }

        i = 0;
        var text = "";
        for (int k = MaxChannelCount; k < 510; k++)
        {
          var b = Events.Data[k];
          if (b != 0)
            text += ((char)b).ToString();
          if (b == 0 || k == 509)
          {
            if (!string.IsNullOrEmpty(text) && i < EventList.Count)
              EventList[i].Text = text;
            i++;
            text = "";
          }
        }

        i = 0;
        for (; i < EventList.Count; i++)
        {
          EventList[i].Init();
        }
      }
    }

    /// <summary>
    /// Writes at most 16 events, each validated first. Texts are packed from byte 64 as Text.Length
    /// + 1 bytes, with a zero terminator. "AB" then "C" fill bytes 64 to 68. k keeps counting past
    /// 509 without writing, so text that does not fit is dropped. Bytes after the last terminator
    /// are left as they were.
    /// </summary>
    private void UpdateEvents()
    {
      if (EventsAvailable)
      {
        int k = MaxChannelCount;
        for (int i = 0; i < EventList.Count; i++)
        {
          if (i >= 16)
            break;

          var evt = EventList[i];
          evt.Validate();
          Events.SetOptions(i, evt.Options);
          Events.SetAddress(i, evt.Address);
          Events.SetPins(i, evt.Pins);

          for (int j = 0; j < evt.Text.Length; j++)
          {
            if (k < 510)
              Events.Data[k] = (byte)evt.Text[j];
            k++;
          }

          if (k < 510)
            Events.Data[k] = 0;
          k++;
        }
      }
    }

    public ConfigEvent GetEvent(int index)
    {
      if (index < 0 || index >= EventList.Count)
        return null;
      return EventList[index];
    }

    /// <summary>
    /// Entry 0 is always the localized "deactivated" choice. After it come the active events with
    /// 1-based numbers. The currently selected event is also included even when inactive, marked
    /// Valid false, so the current selection can still be shown.
    /// </summary>
    public List<ConfigEventInfo> LimitEvents(int currentevent)
    {
      var limited = new List<ConfigEventInfo>()
      { 
        new ConfigEventInfo() { Number = 0, Valid = true, Title = Localization.Text(IDS.deaktiviert, true, "") }
      };

      for (int i = 0; i < EventList.Count; i++)
      {
        var evt = EventList[i];

        if (evt.IsActive || (i + 1) == currentevent)
          limited.Add(new ConfigEventInfo { Number = i + 1, Valid = evt.IsActive, Title = (i + 1).ToString() + " " + evt.Title });
      }

      return limited;
    }

    //---- Record

    public bool CurrentValuesNeeded
    {
      get
      {
        bool needed = false;

        for (int i = 0; i < Channels.Count; i++)
        {
          var channel = (ConfigChannel)Channels[i];
          needed |= channel.IsCounter && channel.IsVisibleForUser;
        }

        return needed;
      }
    }

    /// <summary>
    /// Decodes each channel's value from the record at its Startindex and byte width. OldValue is
    /// also set so that GetChangedValues can later detect edits. A null record changes nothing.
    /// </summary>
    public void SetCurrentValues(DataRecord datarec)
    {
      if (datarec != null)
      {
        var info = new BuildInfo();

        for (int i = 0; i < Channels.Count; i++)
        {
          var channel = (ConfigChannel)Channels[i];

          info.Fill(channel.Data);
          var adu = (uint)datarec.GetAdu(channel.Startindex, channel.Data.ResInBytes);
          channel.Value = info.AduToMeasVal(adu).Val;
          channel.OldValue = channel.Value;
        }
      }
    }

    /// <summary>
    /// Recomputes Startindex over the active channels. A record is returned only if a user-visible
    /// counter exists, the record length is above 0, and some active counter's Value differs from
    /// its OldValue. The record then holds the values of all active channels, not only the
    /// counters. Otherwise the result is null.
    /// </summary>
    public override DataRecord GetChangedValues()
    {
      bool counterexists = false;
      bool changesexist = false;

      int startindex = 0;
      for (int i = 0; i < Channels.Count; i++)
      {
        var channel = (ConfigChannel)Channels[i];

        if (channel.Active)
        {
          counterexists |= (channel.IsCounter && channel.IsVisibleForUser);

          channel.Startindex = startindex;
          startindex += channel.Data.ResInBytes;
        }
      }

      counterexists = counterexists && startindex > 0;

      if (counterexists)
      {
        var rec = new DataRecord(startindex);

        for (int i = 0; i < Channels.Count; i++)
        {
          var channel = (ConfigChannel)Channels[i];

          var measval = new MeasVal { State = MeasValState.Valid };
          var info = new BuildInfo();

          if (channel.Active)
          {
            changesexist |= (channel.IsCounter && channel.Value.CompareTo(channel.OldValue) != 0);

            measval.Val = channel.Value;
            info.Fill(channel.Data);

            var adu = info.MeasValToAdu(measval);

            rec.SetAdu(adu, channel.Startindex, channel.Data.ResInBytes);
          }
        }

        if (changesexist)
          return rec;
      }

      return null;
    }

    public override DeviceCalibration DeviceCalibration
    {
      get
      {
        return Linearisation;
      }
      set
      {
        Linearisation.CopyFrom(value, true);
      }
    }

    //---- Calibration

    public ChannelCalibration GetCalibration(ConfigChannel channel)
    {
      // Reads the channel's row, chosen by CalibrationIndex, from Linearisation into an
      // eight-point calibration scaled to its measurement range and ADU resolution.
      var lin = new ChannelCalibration(8);
      lin.SetLinearisation(channel.CalibrationIndex, channel.MeasRange, channel.Data.ResInADU, Linearisation);
      return lin;
    }

    /// <summary>
    /// A negative CalibrationIndex writes nothing. Up to eight points are stored as actual and
    /// target ADU pairs at even and odd positions. If any value is non-zero, all-zero pairs at the
    /// end of the row are set to ResInADU, working back until the first filled pair. For example,
    /// with three points, pairs 3 to 7 become ResInADU. Any exception ends the method silently,
    /// possibly after part of the row has been written.
    /// </summary>
    public void SetCalibration(ConfigChannel channel, ChannelCalibration lin)
    {
      try
      {
        int index = channel.CalibrationIndex;

        if (index >= 0)
        {
          bool fieldEmpty = true;
          ushort act, tar;

          for (int i = 0; i < Math.Min(8, lin.Count); i++)
          {
            var item = lin.Items[i];

            act = item.ActualAsAdu16(channel.MeasRange, channel.Data.ResInADU);
            Linearisation.SetAdu(index, 0 + i * 2, act);
            fieldEmpty &= act == 0;

            tar = item.TargetAsAdu16(channel.MeasRange, channel.Data.ResInADU);
            Linearisation.SetAdu(index, 1 + i * 2, tar);
            fieldEmpty &= tar == 0;
          }

          if (!fieldEmpty)
          {
            for (int i = 7; i >= 0; i--)
            {
              act = Linearisation.GetAdu(index, 0 + i * 2);
              tar = Linearisation.GetAdu(index, 1 + i * 2);

              if (act == 0 && tar == 0)
              {
                Linearisation.SetAdu(index, 0 + i * 2, (ushort)channel.Data.ResInADU);
                Linearisation.SetAdu(index, 1 + i * 2, (ushort)channel.Data.ResInADU);
              }
              else
                break;
            }
          }
        }
      }
      catch
      {
      }
    }

    //---- Backup

    public void SaveCalibration()
    {
      calibrationbackup.CopyFrom(Linearisation, true);
    }

    public void RestoreCalibration()
    {
      Linearisation.CopyFrom(calibrationbackup, true);
    }

    private void PrepareMachines()
    {
      MP.Prepare();
      UpdateSignalSourceList();
    }

    /// <summary>
    /// Always 64 entries: 32 signal descriptions from MP, then bare indices 32 to 63.
    /// </summary>
    public void UpdateSignalSourceList()
    {
      SignalSourceList.Clear();
      for (int i = 0; i < 32; i++)
      {
        SignalSourceList.Add(MP.SignalInfotext(i, true));
      }
      for (int i = 32; i < MaxChannelCount; i++)
      {
        SignalSourceList.Add(i.ToString());
      }
    }

    /// <summary>
    /// The signal number is clamped to 0 to 31 before lookup. Only channels whose signal is used
    /// and listed in changedSignals get that signal applied again.
    /// </summary>
    public void UpdateMachineChannels(List<int> changedSignals)
    {
      UpdateSignalSourceList();

      for (int i = 0; i < Channels.Count; i++)
      {
        var channel = (ConfigChannel)Channels[i];

        if (channel.IsMachineChannel)
        {
          int snr = Core.RangeInt(channel.CalculationSource2, 0, 31);
          var signal = MP.Signals[snr];

          if (signal.Used)
          {
            for (int j = 0; j < changedSignals.Count; j++)
            {
              if (snr == changedSignals[j])
              {
                channel.SetMachineSignal(snr, signal);
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Lists each machine once, in the order first reached through the machine channels. Channels
    /// whose signal number is outside 0 to 31, or whose signal is unused, are skipped.
    /// </summary>
    public List<Tuple<string, int>> GetUsedMachines()
    {
      var Machines = new List<Tuple<string, int>>();

      for (int i = 0; i < Channels.Count; i++)
      {
        var channel = (ConfigChannel)Channels[i];

        if (channel.IsMachineChannel)
        {
          var snr = channel.CalculationSource2;
          if (snr >= 0 && snr < 32)
          {
            var signal = MP.Signals[snr];
            if (signal.Used)
            {
              bool isdifferent = true;
              for (int j = 0; j < Machines.Count; j++)
              {
                isdifferent = isdifferent && (Machines[j].Item2 != signal.Machine);
              }
              if (isdifferent)
              {
                Machines.Add(new Tuple<string, int>(MP.GetMachineName(signal.Machine), signal.Machine));
              }
            }
          }
        }
      }

      return Machines;
    }

    /// <summary>
    /// Lists each machine once that owns at least one used signal, in signal order, whether or not
    /// any channel refers to it.
    /// </summary>
    public List<Tuple<string, int>> GetAvailableMachines()
    {
      var Machines = new List<Tuple<string, int>>();

      for (int i = 0; i < MP.Signals.Count; i++)
      {
        var signal = MP.Signals[i];
        if (signal.Used)
        {
          bool isdifferent = true;
          foreach (var m in Machines)
          {
            isdifferent = isdifferent && (m.Item2 != signal.Machine);
          }
          if (isdifferent)
          {
            Machines.Add(new Tuple<string, int>(MP.GetMachineName(signal.Machine), signal.Machine));
          }
        }
      }

      return Machines;
    }

    /// <summary>
    /// Moves every machine channel on a used signal of oldMachine to the first used signal of
    /// newMachine that has the same Channel. A channel with no such match stays unchanged.
    /// </summary>
    public void ChangeMachine(int oldMachine, int newMachine)
    {
      for (int i = 0; i < Channels.Count; i++)
      {
        var channel = (ConfigChannel)Channels[i];

        if (channel.IsMachineChannel)
        {
          int snr = Core.RangeInt(channel.CalculationSource2, 0, 31);
          var signal = MP.Signals[snr];

          if (signal.Used && signal.Machine == oldMachine)
          {
            for (int j = 0; j < MP.Signals.Count; j++)
            {
              var other = MP.Signals[j];
              if (other.Used && other.Machine == newMachine && other.Channel == signal.Channel)
              {
                channel.SetMachineSignal(j, other);
                break;
              }
            }
          }
        }
      }
    }
  }
}

/*
 * Edits LoRa data logger settings on a private copy of the device's module data (header,
 * variables, configuration) for a settings UI. Prepare must run first: it takes the
 * configuration's text array and fills the lookup tables and the battery info. The text properties
 * and index properties depend on that. Each table pairs a display title with the raw value stored
 * in the configuration, and the index properties map between list position and that value. Update
 * writes battery info and texts back into the copy. Compare checks each section of the copy
 * against a device's current data.
 */
using System;
using System.Collections.Generic;

using NORDELIX.Sys;
using DL=NORDELIX.DL;
using PDI=NORDELIX.DL.Parameterisation;
using PLW=NORDELIX.DL.LoRaWan;

namespace NORDELIX.DL.LoRaWan
{

public class Configurator : NORDELIX.DL.Configurator
{
  /// <summary>
  /// Filled from the device's module in the constructor; all edits go to this copy.
  /// </summary>
  public DeviceData Module;
  /// <summary>
  /// Null until Prepare runs, so the text properties fail before that; Update assigns the array
  /// back to the configuration.
  /// </summary>
  public string[] Texts;
  /// <summary>
  /// Title and raw-value pairs, created empty and filled by Prepare; list position is the UI index.
  /// </summary>
  public List<Tuple<string,ushort>> Intervals;
  public List<Tuple<string,ushort>> DataRates;
  public List<Tuple<string,int>> RadioPowers;
  public List<Tuple<string,int>> SpreadingFactors;
  /// <summary>
  /// Header, Variables and Configuration read through to Module, so they always show the copy, not
  /// the device.
  /// </summary>
  public DeviceHeader Header
  {
    get { return Module.Header;}
  }
  public DeviceVariables Variables
  {
    get { return Module.Variables;}
  }
  public DeviceConfiguration Configuration
  {
    get { return Module.Configuration;}
  }
  public Configurator(Datalogger device) : base(device)
  {
    DevClass = device.DevClass;
    Module = new DeviceData();
    Module.CopyFrom(device.Module);
    Intervals = new List<Tuple<string,ushort>>();
    DataRates = new List<Tuple<string,ushort>>();
    RadioPowers = new List<Tuple<string,int>>();
    SpreadingFactors = new List<Tuple<string,int>>();
  }
  public override PDI.Info Compare(PDI.ID id, DL.Device.Datalogger device)
   {
    // The cast runs before the switch, so a device of another type throws even for ids the base
    // would handle.
    Datalogger dev = (Datalogger)device;
    switch (id)
    {
    case PDI.ID.Header        : return Compare(id, Header,dev.Header);
    case PDI.ID.Variables     : return Compare(id, Variables,dev.Variables); 
    case PDI.ID.Configuration : return Compare(id, Configuration,dev.Configuration);
    // Other ids are compared by the base with the original device argument.
    default : return base.Compare(id, device);
    }
  }
  public override void Prepare()
  { Texts = Configuration.Texts;
    PrepareIntervals();
    PrepareDataRates();
    PrepareRadioPowers();
    PrepareSpreadingFactors();
    PrepareBatInfo();
  }
  public override bool Update()
  { UpdateBatInfo(); 
    Configuration.Texts = Texts;
    return true;
  }
  public int Betriebsmodus
  {
    // Booleans are shown as 0/1 selection indexes; on set any positive value means true, zero or
    // negative means false.
    get { return Configuration.RecvMode? 1:0;}
    set { Configuration.RecvMode = value > 0;}
  }
  public int Uebertragungsmodus
  {
    get { return Configuration.LoRaMode? 1:0;}
    set { Configuration.LoRaMode = value > 0;}
  }
  public string Seriennummer
  {
    // Texts slots used here: 0 data logger name, 1 serial number, 3 short text.
    get { return Texts[1];}
    set { Texts[1]=value;}
  }
  public string Kurztext
  {
    get { return Texts[3];}
    set { Texts[3]=value;}
  }
  public string Datenlogger
  {
    get { return Texts[0];}
    set { Texts[0]=value;}
  }
  public int Portmodus
  {
    get { return Configuration.BluetoothMode? 1:0;}
    set { Configuration.BluetoothMode = value > 0;}
  }
  public int Baudmodus
  {
    // Only exactly 115200 reads as 1; any other stored baud, e.g. 19200, reads as 0 and becomes
    // 9600 if written back.
    get { return Configuration.Baud == 115200? 1:0;}
    set { Configuration.Baud = value > 0? 115200:9600;}
  }
// Sendeintervall
  private void PrepareIntervals()
  { Intervals.Clear();
    // Values are seconds, in ascending order so a higher index means a longer interval.
    Intervals.Add(new Tuple<string,ushort>("1 s",      1));
    Intervals.Add(new Tuple<string,ushort>("2 s",      2));
    Intervals.Add(new Tuple<string,ushort>("5 s",      5));
    Intervals.Add(new Tuple<string,ushort>("10 s",   10));
    Intervals.Add(new Tuple<string,ushort>("15 s",   15));
    Intervals.Add(new Tuple<string,ushort>("20 s",   20));
    Intervals.Add(new Tuple<string,ushort>("30 s",   30));
    Intervals.Add(new Tuple<string,ushort>("1 min",  60));
    Intervals.Add(new Tuple<string,ushort>("2 min", 120));
    Intervals.Add(new Tuple<string,ushort>("3 min", 180));
    Intervals.Add(new Tuple<string,ushort>("5 min", 300));
    Intervals.Add(new Tuple<string,ushort>("10 min",600));
    Intervals.Add(new Tuple<string,ushort>("15 min",900));
    Intervals.Add(new Tuple<string,ushort>("20 min",1200));
    Intervals.Add(new Tuple<string,ushort>("30 min",1800));
    Intervals.Add(new Tuple<string,ushort>("1 h",  3600));
    Intervals.Add(new Tuple<string,ushort>("2 h",  7200));
    Intervals.Add(new Tuple<string,ushort>("3 h", 10800));
    Intervals.Add(new Tuple<string,ushort>("4 h", 14400));
    Intervals.Add(new Tuple<string,ushort>("8 h", 28800));
    Intervals.Add(new Tuple<string,ushort>("12 h",43200));
    // This entry stores 65535, the largest ushort, which is also the setter's fallback value.
    Intervals.Add(new Tuple<string,ushort>("24 h",65535));
  }
  public List<string> IntervalTitles()
  { List<string> ret = new List<string>();
    for (int i=0; i < Intervals.Count; i++)
    { ret.Add(Intervals[i].Item1);
    }
    return ret;
  }
  public int Sendeintervallindex
  { get
    { for (int i=0; i < Intervals.Count; i++)
      { if (Intervals[i].Item2 == Configuration.Rate) return i;
      }
      return Intervals.Count-1;
    }
    set
    { if ((value >= 0) && (value < Intervals.Count))
        Configuration.Rate = Intervals[value].Item2;
      else
        Configuration.Rate = 65535;
    }
   
  }
  public bool SendeStatus
  {
    get { return Configuration.SendState;}
    set { Configuration.SendState = value;}
  }
  public bool SendeSofort
  {
    // Inverse view of the same SendState flag, so setting one property changes the other.
    get { return !Configuration.SendState;}
    set { Configuration.SendState = !value;}
  }

  protected override void PrepareBatInfo()
  { BatInfo.Available   = true;
    BatInfo.Capacity    = Configuration.BatCapacity;
    BatInfo.State       = Variables.BatState;
    // A charge held in the variables is used when WithBattery is set; otherwise it is derived from
    // state and capacity.
    BatInfo.Charge      = Variables.WithBattery? Variables.BatCharge: Variables.BatChargeViaState(BatInfo.State,BatInfo.Capacity);
    // Cleared so only edits made after Prepare mark the info as changed.
    BatInfo.Changed     = false;
  }
  protected override bool UpdateBatInfo()
  { Variables.WithBattery = true;
    Variables.BatState  = BatInfo.State;
    Variables.BatCharge = BatInfo.Charge;
    Configuration.BatCapacity = BatInfo.Capacity;
    return true;
  }
  public void UpdateBatteryState()
  { BatInfo.State = Variables.BatStateViaCharge(BatInfo.Charge,BatInfo.Capacity);
  }
  public string Firmwareinfo
  { get 
    { if (!Variables.WithFirmware) return Header.Firmware.ToString();
      return Variables.Firmware.ToString();
    }
  }
  public string Hardwareinfo { get { return Header.Hardwareinfo;}}
  public void ValidiereLeistungsindex()
  {
    // Core.RangeInt gets the current index with a lower bound of 1 for EU868, 0 for other bands,
    // and an upper bound of 5.
    Configuration.Mac_pwridx = Core.RangeInt(Configuration.Mac_pwridx,Configuration.FrequencyBand == (int)Frequencyband.EU868? 1:0, 5);
  }
  public bool OTAA
  { get
    { return Configuration.Authorization == (int)Authorization.OTAA;
    }
  }
  public bool ABP
  { get
    { return Configuration.Authorization == (int)Authorization.ABP;
    }
  }
// Datenrate LoRaWan
  public void PrepareDataRates()
  { DataRates.Clear();
    // Rates in bit/s in ascending order; DataRateTitles lists the titles in the same order.
    DataRates.Add(new Tuple<string,ushort>("250 bit/s",250));
    DataRates.Add(new Tuple<string,ushort>("440 bit/s",440));
    DataRates.Add(new Tuple<string,ushort>("980 bit/s",980));
    DataRates.Add(new Tuple<string,ushort>("1760 bit/s",1760));
    DataRates.Add(new Tuple<string,ushort>("3125 bit/s",3125));
    DataRates.Add(new Tuple<string,ushort>("5470 bit/s",5470));
    DataRates.Add(new Tuple<string,ushort>("11000 bit/s",11000));
    DataRates.Add(new Tuple<string,ushort>("50000 bit/s",50000)); // FSK
  }
  public List<string> DataRateTitles
  { get 
    { List<string> ret = new List<string>();
      for (int i=0; i < DataRates.Count; i++)
      { ret.Add(DataRates[i].Item1);
      }
      return ret;
    }
  }
// Sendeleistung LoRaWan
  public double MaxEIRP
  { get
    { if (Configuration.FrequencyBand != (int)Frequencyband.EU868) return 12.15;
      return 16;
    }
  }
  private void PrepareRadioPowers()
  { RadioPowers.Clear();
    // Values -3 to 15 inclusive, 19 entries, each value equal to its dB title.
    for (int i=-3; i <= 15; i++)
    { RadioPowers.Add(new Tuple<string,int>(i.ToString() + " dB",i));
    }
  }
  public List<string> RadioPowerTitles
  { get 
    { List<string> ret = new List<string>();
      for (int i=0; i < RadioPowers.Count; i++)
      { ret.Add(RadioPowers[i].Item1);
      }
      return ret;
    }
  }
  public int RadioPowerIndex 
  { get  
    { for (int i=0; i < RadioPowers.Count; i++)
      { if (RadioPowers[i].Item2 == Configuration.Radio_pwr) return i;
      }
      return -1;
    }
    set
    { if ((value >= 0) && (value < RadioPowers.Count))
        Configuration.Radio_pwr = RadioPowers[value].Item2;
    }
  }
// FSK Sendeparameter
  public bool FSK
  { get
    { return Configuration.Radio_mmod == (int)Modulation.FSK; }
  }
// Sendeparameter Radio
  public List<string> RadioFilterTitles
  { get
    { return new List<string>{Localization.Text(IDS.deaktiviert),
                              Text.FloatToStr(1.0, 1),
                              Text.FloatToStr(0.5, 1),
                              Text.FloatToStr(0.3, 1)};
    }
  }
  public List<string> BandwidthTitles
  { get 
    { return new List<string>{"250 kHz'",
                              "125 kHz",
                              "62.5 kHz",
                              "31.3 kHz",
                              "15.6 kHz",
                              "7.8 kHz",
                              "3.9 kHz",
                              "200 kHz",
                              "100 kHz",
                              "50 kHz",
                              "25 kHz",
                              "12.5 kHz",
                              "6.3 kHz",
                              "3.1 kHz",
                              "166.7 kHz",
                              "83.3 kHz",
                              "41.7 kHz",
                              "20.8 kHz",
                              "10.4 kHz",
                              "5.2 kHz",
                              "2.6 kHz"};
    }
  }
  private void PrepareSpreadingFactors()
  { SpreadingFactors.Clear();
    // Six entries, sf7 to sf12, each value equal to its number.
    SpreadingFactors.Add(new Tuple<string,int>("sf7",7));
    SpreadingFactors.Add(new Tuple<string,int>("sf8",8));
    SpreadingFactors.Add(new Tuple<string,int>("sf9",9));
    SpreadingFactors.Add(new Tuple<string,int>("sf10",10));
    SpreadingFactors.Add(new Tuple<string,int>("sf11",11));
    SpreadingFactors.Add(new Tuple<string,int>("sf12",12));
  }
  public List<string> SpreadingFactorTitles
  { get 
    { List<string> ret = new List<string>();
      for (int i=0; i < SpreadingFactors.Count; i++)
      { ret.Add(SpreadingFactors[i].Item1);
      }
      return ret;
    }
  }
  public int SpreadingFactorIndex 
  { get  
    { for (int i=0; i < SpreadingFactors.Count; i++)
      { if (SpreadingFactors[i].Item2 == Configuration.Radio_sf) return i;
      }
      return -1;
    }
    set
    { if ((value >= 0) && (value < SpreadingFactors.Count))
        Configuration.Radio_sf = SpreadingFactors[value].Item2;
    }
  }
  public List<string> CodingRateTitles
  { get
    { return new List<string>{"4/5","4/6","4/7","4/8"};
    }
  }
  public List<string> RadioBandWidthTitles
  { get
    { return new List<string>{"125 kHz","250 kHz","500 kHz"};
    }
  }
  public List<string> ChannelRangeTitles
  { get 
    { return new List<string>{"0 - SF12",
                              "1 - SF11",
                              "2 - SF10",
                              "3 - SF9",
                              "4 - SF8",
                              "5 - SF7",
                              "6 - SF6",
                              "7 - SF5"};
    }
  }
}

}

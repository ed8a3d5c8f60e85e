/*
 * Defines one logbook record and the base assistant that reads, deletes, stores and formats
 * records. Entry packs its fields into a 32-byte block whose extension bytes also hold two
 * doubles. Read and Delete resolve Default to DefaultMode and run each supported mode for All.
 * Read wraps the work in Storage.Logbook.PrepareInsert and FinishInsert. Text logs are read byte
 * by byte and split at CR LF into entries inserted into Storage. Subclasses override
 * ModeIsSupported, the command factories and the status and value hooks used by the text
 * formatting methods. With no Storage, the storage calls do nothing and the selection methods
 * return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NORDELIX.Sys;

namespace NORDELIX.DL.Logbook
{

public class Entry
{ public int            ID;
  public DeviceClass   DevClass;
  public S104          Time;   
  public UInt32        Status;
  public String        Text;
  public EntryFlags    Flags;
  public UInt16        ExtOpts;    // Zusätzliche Info (MC mit Sensor: MC-ID, ADL mit Verification: Bits für erfolgte Verification Start/Ende True/False)
  /// <summary>
  /// 16 bytes: ExtVal1 is the double at offset 0 and ExtVal2 the double at offset 8.
  /// </summary>
  public DeviceStruct  ExtData;
  
  public Entry()
  { ID       = 0;
    DevClass = DeviceClass.unknown;
    Flags    = EntryFlags.undefined;
    Time     = new S104(-1);
    Status   = 0;
    Text     = "";
    ExtOpts  = 0;
    // Must exist before ExtVal1 and ExtVal2 are assigned, because those setters write into it.
    ExtData  = new DeviceStruct(16);
    ExtVal1  = 0;
    ExtVal2  = 0;
  }
  public EntryMode Mode
  { get
    { if ((Flags & EntryFlags.Defined) > 0)
      { switch (Flags & EntryFlags.Mode)
        { case EntryFlags.StatusMode : return EntryMode.Status;
          case EntryFlags.TextMode   : return EntryMode.Text;
        }
      }
      return Text == ""? EntryMode.Status : EntryMode.Text;
    }
    set
    { Flags &= (EntryFlags)0x0F;
      switch (value)
      { case EntryMode.Text:    Flags |= EntryFlags.TextMode; break;
        case EntryMode.Status:  Flags |= EntryFlags.StatusMode; break; 
        case EntryMode.All:     Flags |= EntryFlags.Mode; break; 
      }
    }
  }
  public double ExtVal1
  { get { return ExtData.GetDouble(0);}
    set { ExtData.SetDouble(0,value);}
  }
  public double ExtVal2
  { get { return ExtData.GetDouble(8);}
    set { ExtData.SetDouble(8,value);}
  }
  public DeviceStruct Data
  { get
    { DeviceStruct ret = new DeviceStruct(32);
      ret.SetInt64(0,Time.Ticks);
      ret.SetUInt32(8,Status);
      ret.Data[12] = (byte)DevClass;
      ret.Data[13] = (byte)Flags;
      ret.SetUInt16(14,ExtOpts);
      Array.Copy(ExtData.Data,0,ret.Data,16,16);
      return ret;
    }
    set
    { Time.Ticks = value.GetInt64(0);
      Status           = value.GetUInt32(8);
      DevClass = (DeviceClass)value.Data[12];
      Flags            = (EntryFlags)value.Data[13];
      ExtOpts = value.GetUInt16(14);
      Array.Copy(value.Data,16,ExtData.Data,0,16);
    }
  }
}

public class ReadOptions
{ public bool       Reset   = true;
  public EntryMode  Mode    = EntryMode.Default;
}

public class Assistant
{ public DeviceClass          DevClass;
  public DL.Control           Control;
  public DL.Storage.DataStorage Storage;
  public int                  Expected;    // Zu erwartende Datensätze
  /// <summary>
  /// Also reused as the running count in GetEntries, and added to TextIdOffset to number text
  /// entries.
  /// </summary>
  public int                  Received;    // Anzahl empfangener Befehle (korrekt und falsch)
  /// <summary>
  /// Holds the exception message from the last failed text read.
  /// </summary>
  public String               Error;      
  public int                  StatusIdOffset;
  /// <summary>
  /// With TextIdOffset 100, text entries get IDs 101, 102 and so on.
  /// </summary>
  public int                  TextIdOffset;
  
  public Assistant(DeviceClass devclass, DL.Control control, DL.Storage.DataStorage storage)
  { DevClass        = devclass;
    Control         = control;
    Storage         = storage;
    Expected        = -1;
    Received        = 0;
    Error           = "";
    TimeWithMilliseconds = false;
  }
  // Zugriff auf das Datenlogger
  public virtual EntryMode DefaultMode
  { get { return EntryMode.Text;}
  }
  /// <summary>
  /// The base supports no mode, so All does nothing and returns true; explicit Text or Default
  /// still reach the text log, because only All checks this.
  /// </summary>
  public virtual bool ModeIsSupported(EntryMode mode)
  { return false;
  }
  protected virtual bool SendCommand(DeviceCommand command)
  {
    bool ret = false;
    try
    { if (Control.CommReady)
      { Control.ChangeBaud(Control.CommandBaud);
        ret = Control.SendCommand(command);
      }
    }
    catch
    { ret = false;
    }
    return ret;
  }
  protected virtual DeviceCommand RequestTextLogCommand(byte address)
  { return new DeviceCommand(address,(byte)DeviceCommandID.DscInput,0);
  }
  protected virtual DeviceCommand RequestStatusLogCommand(byte address)
  { return new DeviceCommand(address,(byte)DeviceCommandID.DscInput,0);
  }
  public bool Read(byte address)
  { return Read(address, new ReadOptions{Reset=true,Mode=EntryMode.Default});
  }
  public bool Read(byte address, ReadOptions options)
  { Control.PrepareCancelableProcess();
    if (Storage != null) Storage.Logbook.PrepareInsert(options.Mode,options.Reset);
    bool ret = Read(address,options.Mode);
    if (Storage != null) Storage.Logbook.FinishInsert();
    return ret;
  }
  bool Read(byte address, EntryMode mode)
  { bool ret = false;
    try
    { switch (mode)
      { case EntryMode.Default : ret = Read(address,DefaultMode);
              break;
        // ret starts true, and && skips the text read when the status read already failed; an
        // unknown mode leaves false.
        case EntryMode.All  : ret = true;
              if (ModeIsSupported(EntryMode.Status)) ret = ret && ReadStatusLog(address);
              if (ModeIsSupported(EntryMode.Text)) ret = ret && ReadTextLog(address);
              break;
        case EntryMode.Status : ret = ReadStatusLog(address);
              break;
        case EntryMode.Text : ret = ReadTextLog(address);
              break;
      }
    }
    catch
    { ret = false;
    }
    return ret;
  }
  protected virtual bool RequestTextLog(byte address)
  { return SendCommand(RequestTextLogCommand(address));
  }
  protected virtual bool ReadTextLog(byte address)
  { bool ret = false;
    Expected = -1;
    Received = 0;   // Bei direktem Abbruch muss alles zurück gesetzt werden
    Error    = "";
    // Progress is set to 0 here and always to 1 at the end, whatever the result.
    Control.SetProgress(0);
    try
    { ret = RequestTextLog(address);
      if (ret)
      { bool more = true;
        byte b = 0;
        byte prev;
        string current = "";
        while (more)
        { prev = b;
          // The loop runs until ReadByte returns false.
          more = Control.ReadByte(ref b,0,2000);
          if (more)
          { if ((b == 0x0A) && (prev == 0x0D) && (current != ""))
            { EntryReceived(current.Trim());
              current = "";
            }
            else if ((b != 0x0A) && (prev != 0x0D))
            { current = current + (char)b;
            }
          }
          else if (current != "") EntryReceived(current.Trim());
        }
      }
    }
    catch (Exception ex)
    { ret = false;
      Error = ex.Message;
    }
    Control.SetProgress(1);
    return ret;
  }
  void EntryReceived(string text)
  { Received++;
    Entry entry = new Entry{DevClass = DevClass, ID = TextIdOffset+Received, Text = text};
    InsertEntry(entry);
  }
  
  protected virtual bool ReadStatusLog(byte address)
  { return false;
  }
  public bool Delete(byte address, EntryMode mode)
  { bool ret = false;
    try
    { switch (mode)
      { case EntryMode.Default : ret = Delete(address,DefaultMode);
              break;
        case EntryMode.All  : Control.ReportActivity(ActivityID.DeleteLogbook);
              ret = true; 
              if (ModeIsSupported(EntryMode.Status)) ret = ret && DeleteStatusLog(address);
              if (ModeIsSupported(EntryMode.Text)) ret = ret && DeleteTextLog(address);
              break;
        case EntryMode.Status : Control.ReportActivity(ActivityID.DeleteLogbook);
              ret = DeleteStatusLog(address);
              break;
        case EntryMode.Text : Control.ReportActivity(ActivityID.DeleteLogbook);
              ret = DeleteTextLog(address);
              break;
      }
    }
    catch
    { ret = false;
    }
    return ret;
  }
  protected virtual DeviceCommand DeleteTextLogCommand(byte address)
  { return new DeviceCommand(address,(byte)DeviceCommandID.DscInput,0);
  }
  protected virtual bool DeleteTextLog(byte address)
  {
    // Any exception from building or sending the command gives false.
    try
    { DeviceCommand dscinput = DeleteTextLogCommand(address);
      return SendCommand(dscinput);
    }
    catch
    {}
    return false;
  }
  protected virtual bool DeleteStatusLog(byte address)
  { return false;
  }
  
  // Speicheroperationen
  public void PrepareInsert(EntryMode mode, bool reset)
  {
    if (Storage != null) Storage.Logbook.PrepareInsert(mode,reset);
  }
  public void InsertEntry(Entry entry)
  {
    if (Storage != null) Storage.Logbook.Insert(entry);
  }
  public void FinishInsert()
  {
    if (Storage != null) Storage.Logbook.FinishInsert();
  }
  public void PrepareSelection(EntryMode mode)
  {
    if (Storage != null) Storage.Logbook.PrepareSelection(mode);
  }
  public Entry GetFirstSelected()
  { if (Storage != null) return Storage.Logbook.GetFirstSelected();
    return null;
  }
  public Entry GetNextSelected()
  { if (Storage != null) return Storage.Logbook.GetNextSelected();
    return null;
  }
  public void FinishSelection()
  { if (Storage != null) Storage.Logbook.FinishSelection();
  }
  public void GetEntries(EntryMode mode, System.Collections.Generic.List<Entry> entries)
  { PrepareSelection(mode);
    Received = 0;
    for (Entry entry = GetFirstSelected(); entry != null; entry = GetNextSelected())
    { entries.Add(entry);
      Received++;
    }
    FinishSelection();
  }
  public String TitleLineAsText()
  { string ret = Localization.Text(IDS.Datum_Zeit)+"\t"+Localization.Text(IDS.Wert)+"\t";
    int col = 2;
    for (int i=0; i < StatusCount(); i++)
    { ret = ret + StatusName(i) +"\t";
      col++;
    }
    ret += Localization.Text(IDS.Ereignis);
    for (int i=0; i < ValueCount(); i++)
    { col++;
      ret = ret + "\t" + ValueName(i);
    }
    return ret;
  }
  public string EntryAsText(Entry entry)
  { if (entry == null) return "";
    // A status entry prints time, status number, True/False per status flag, its events joined by
    // "; ", then the value columns; any other entry is just its text.
    if (entry.Mode == EntryMode.Status)
    { String ret = TimeAsText(entry)+ "\t";
      ret = ret + StatusAsText(entry) + "\t";
      int col = 2;
      for (int i=0; i < StatusCount(); i++)
      { ret = ret + Status(i,entry).ToString() + "\t";
        col++;
      }
      var evts = EventsAsText(entry);
      for (int i=0; i < evts.Count; i++)
      { if (i > 0)
          ret += "; ";
        ret += evts[i];
      }
      for (int i=0; i < ValueCount(); i++)
      { col++;
        ret = ret + "\t" + ValueAsText(i,entry);
      }
      return ret;
    }
    return entry.Text;
  }
  public bool TimeWithMilliseconds { get; set;}
  public virtual string TimeAsText(Entry entry)
   { if (entry != null) return Text.DateTimeToStr(entry.Time.DateTime,TimeWithMilliseconds);
    return "";
  }
  public virtual string StatusAsText(Entry entry)
  { if (entry != null) return entry.Status.ToString();
    return "";
  }
  public string StatusAsLine(Entry entry)
  { if (StatusCount(entry) > 0)
    { string[] status = new string[StatusCount(entry)];
      uint flag;
      for (int i=0; i < StatusCount(entry); i++)
      { flag = StatusFlag(i);
        status[i] = (flag != 0 && (entry.Status & flag) > 0)? StatusName(i) : "";
      }
      return String.Join("; ",status.Where(s => !string.IsNullOrEmpty(s)));
    }
    return "";
  }
  public virtual int StatusCount(Entry entry = null)
  { return 0;
  }
  public int EnabledStatusCount(Entry entry)
  { int cnt = 0;
    for (int i=0; i < StatusCount(entry); i++)
    { if (Status(i,entry)) cnt++;
    }
    return cnt;
  }
  public virtual uint StatusFlag(int index)
  { return 0;
  }
  public virtual string StatusName(int index)
  { return "";
  }
  public virtual bool Status(int index, Entry entry)
  { if (entry == null) return false;
    uint flag = StatusFlag(index);
    return (flag != 0 && (entry.Status & flag) > 0);
  }
  public virtual int EventCount(Entry entry)
  { if (entry != null) return (!String.IsNullOrEmpty(entry.Text)? 1 : 0);
    return 0;
  }
  public virtual List<string> EventsAsText(Entry entry)
  { List<string> ret = new List<string>();
    if (entry != null && !String.IsNullOrEmpty(entry.Text))
      ret.Add(entry.Text);
    return ret;
  }
  public virtual int ValueCount(Entry entry = null)
  { return 0;
  }
  public virtual string ValueName(int index) // liefert Spaltentitel
  { return "";
  }
  public virtual string ValueAsText(int  index /* spaltenindex */, Entry entry) // text value for line entry and column index
   { return "";
  }
}
}

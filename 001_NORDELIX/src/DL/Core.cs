/*
 * Static lookup helpers that map device classes, sensor types, logger sources and unit texts to
 * display names, short codes and families. LoggerID packs a logger number and its source into one
 * 64-bit key. Sensor types travel as one letter whose case carries the active flag: Sensorchar
 * writes it, and SensorTypePerChar and SensorIsActive read it back. The family checks disagree for
 * LoRa, Group, MPK and DL, so callers must pick the check that fits their purpose. None of the
 * methods keep state.
 */
using System.Collections.Generic;
using NORDELIX.Sys;

namespace NORDELIX.DL
{
  static partial class Core
  {
    public const int MaxAddress = 32;
    /// <summary>
    /// Bounds that TimeRange.Reset uses for an unrestricted range, in S104 ticks.
    /// </summary>
    public const long MinTimeTicks = 0;
    public const long MaxTimeTicks = 2527710624000000L;

    /// <summary>
    /// True only for N5, N6, N7, I3, LoRa and iSens.
    /// </summary>
    public static bool SupportedDeviceClass(DeviceClass devclass)
    {
      switch (devclass)
      {
        case DeviceClass.N5:
        case DeviceClass.N6:
        case DeviceClass.N7:
        case DeviceClass.I3:
        case DeviceClass.LoRa:
        case DeviceClass.iSens: return true;
        default: return false;
      }
    }

    /// <summary>
    /// Group gives an empty string. Any unlisted class gives unknown when it is supplied, otherwise
    /// the localized IDS.unbekannt text.
    /// </summary>
    public static string DeviceClassName(DeviceClass devclass, string unknown = null)
    {
      switch (devclass)
      {
        case DeviceClass.N1: return "N1 (Q)";
        case DeviceClass.NQ: return $"{"N1 - N4"} (Q)";
        case DeviceClass.N5: return "N5 (X)";
        case DeviceClass.N6: return "N6 (X)";
        case DeviceClass.N7: return "N7";
        case DeviceClass.ELS: return "ELS";
        case DeviceClass.DL: return Localization.Text(IDS.Automatisch_f);
        case DeviceClass.VDL2: return "V2";
        case DeviceClass.VDL3: return "V3";
        case DeviceClass.iModem: return "iModem";
        case DeviceClass.I1: return "iModem V1/V2";
        case DeviceClass.I3: return "iModem ≥ 3";
        case DeviceClass.iSens: return "iSens";
        case DeviceClass.LoRa: return "iModem LoRaWan";
        case DeviceClass.DCU: return "DCU";
        case DeviceClass.Group: return "";
        default: return unknown != null ? unknown : Localization.Text(IDS.unbekannt);
      }
    }

    /// <summary>
    /// Upper case marks an active sensor, lower case an inactive one. Several types share a letter:
    /// Contact and Force give K, and all three pressure types give P, so SensorTypePerChar cannot
    /// restore them exactly. Unlisted types give '?'.
    /// </summary>
    public static char Sensorchar(SensorType senstype, bool active)
    {
      switch (senstype)
      {
        case SensorType.Analog: return active ? 'A' : 'a';
        case SensorType.Calculated: return active ? 'B' : 'b';
        case SensorType.Frequency: return active ? 'C' : 'c';
        case SensorType.OverPressure: return active ? 'D' : 'd';
        case SensorType.Standard: return active ? 'E' : 'e';
        case SensorType.Humidity: return active ? 'F' : 'f';
        case SensorType.Level: return active ? 'H' : 'h';
        case SensorType.Impulse: return active ? 'I' : 'i';
        case SensorType.Contact:
        case SensorType.Force: return active ? 'K' : 'k';
        case SensorType.Pressure:
        case SensorType.AbsolutePressure:
        case SensorType.RelativePressure: return active ? 'P' : 'p';
        case SensorType.Flow: return active ? 'Q' : 'q';
        case SensorType.Status: return active ? 'S' : 's';
        case SensorType.Temperature: return active ? 'T' : 't';
        case SensorType.UnderPressure: return active ? 'V' : 'v';
        case SensorType.Transmitter: return active ? 'X' : 'x';
        case SensorType.Counter: return active ? 'Z' : 'z';
        default: return '?';
      }
    }

    /// <summary>
    /// Case-insensitive inverse of Sensorchar. K depends on the class: NQ gives Contact and any
    /// other class gives Force, while P always gives Pressure. Characters such as 'G' or '?' give
    /// SensorType.unknown.
    /// </summary>
    public static SensorType SensorTypePerChar(char sensorchar, DeviceClass devclass)
    {
      switch (sensorchar)
      {
        case 'A':
        case 'a': return SensorType.Analog;
        case 'B':
        case 'b': return SensorType.Calculated;
        case 'C':
        case 'c': return SensorType.Frequency;
        case 'D':
        case 'd': return SensorType.OverPressure;
        case 'E':
        case 'e': return SensorType.Standard;
        case 'F':
        case 'f': return SensorType.Humidity;
        case 'H':
        case 'h': return SensorType.Level;
        case 'I':
        case 'i': return SensorType.Impulse;
        case 'K':
        case 'k': return devclass == DeviceClass.NQ ? SensorType.Contact : SensorType.Force;
        case 'P':
        case 'p': return SensorType.Pressure;
        case 'Q':
        case 'q': return SensorType.Flow;
        case 'S':
        case 's': return SensorType.Status;
        case 'T':
        case 't': return SensorType.Temperature;
        case 'V':
        case 'v': return SensorType.UnderPressure;
        case 'X':
        case 'x': return SensorType.Transmitter;
        case 'Z':
        case 'z': return SensorType.Counter;
        default: return SensorType.unknown;
      };
    }

    /// <summary>
    /// Only the case is checked, so 'G' counts as active although it maps to no sensor type, and
    /// '?' is inactive.
    /// </summary>
    public static bool SensorIsActive(char sensorchar)
    {
      return sensorchar >= 'A' && sensorchar <= 'Z';
    }

    /// <summary>
    /// Unlisted values give the localized IDS.Sensor text followed by the numeric value, so a value
    /// of 40 gives that text plus 40.
    /// </summary>
    public static string Sensorname(SensorType senstype)
    {
      switch (senstype)
      {
        case SensorType.unknown: return Localization.Text(IDS.unbekannt);
        case SensorType.Analog: return Localization.Text(IDS.Analog);
        case SensorType.Calculated: return Localization.Text(IDS.Berechnet);
        case SensorType.Frequency: return Localization.Text(IDS.Frequenzeingang);
        case SensorType.OverPressure: return Localization.Text(IDS.Ueberdruck);
        case SensorType.Standard: return Localization.Text(IDS.Einheitssignal);
        case SensorType.Humidity: return Localization.Text(IDS.Feuchte);
        case SensorType.Force: return Localization.Text(IDS.Kraft);
        case SensorType.Level: return Localization.Text(IDS.Pegelsonde);
        case SensorType.Impulse: return Localization.Text(IDS.Impuls);
        case SensorType.Contact: return Localization.Text(IDS.Digitalkontakt);
        case SensorType.Pressure: return Localization.Text(IDS.Druck);
        case SensorType.Flow: return Localization.Text(IDS.Durchfluss);
        case SensorType.Status: return Localization.Text(IDS.Status);
        case SensorType.Temperature: return Localization.Text(IDS.Temperatur);
        case SensorType.UnderPressure: return Localization.Text(IDS.Unterdruck);
        case SensorType.Transmitter: return Localization.Text(IDS.Transmitter);
        case SensorType.Counter: return Localization.Text(IDS.Zaehlerstand);
        case SensorType.AbsolutePressure: return Localization.Text(IDS.AbsoluterDruck);
        case SensorType.RelativePressure: return Localization.Text(IDS.RelativerDruck);
        default: return $"{Localization.Text(IDS.Sensor)}{(byte)senstype}";
      };
    }

    /// <summary>
    /// The comparison ignores case, so "kpa" matches KPa. "C" and "°C" both give C, and null or any
    /// other text gives none.
    /// </summary>
    public static UnitIndex UnitIndex(string Unit)
    {
      if (string.Compare(Unit, "mbar", true) == 0) return DL.UnitIndex.mbar;
      if (string.Compare(Unit, "bar", true) == 0) return DL.UnitIndex.bar;
      if (string.Compare(Unit, "Pa", true) == 0) return DL.UnitIndex.Pa;
      if (string.Compare(Unit, "KPa", true) == 0) return DL.UnitIndex.KPa;
      if (string.Compare(Unit, "MPa", true) == 0) return DL.UnitIndex.MPa;
      if (string.Compare(Unit, "C", true) == 0) return DL.UnitIndex.C;
      if (string.Compare(Unit, "°C", true) == 0) return DL.UnitIndex.C;
      if (string.Compare(Unit, "K", true) == 0) return DL.UnitIndex.K;
      if (string.Compare(Unit, "%", true) == 0) return DL.UnitIndex.Percent;
      return DL.UnitIndex.none;
    }

    public static string UnitIndexText(string Unit)
    {
      var unitindex = UnitIndex(Unit);
      var result = "";
      // The enum's numeric value becomes a single character, so the result is a one-character
      // code, or empty for none.
      if (unitindex != DL.UnitIndex.none) result += ((char)unitindex).ToString();
      return result;
    }

    /// <summary>
    /// Splits at each carriage return and drops every line feed: "a\r\n\r\nb" gives "a", "", "b",
    /// while "a\nb" gives the single line "ab". A trailing "\r" adds no empty last entry, since the
    /// last piece is kept only if non-empty. Null input throws when Length is read.
    /// </summary>
    public static List<string> SplitLongText(string longtext)
    {
      var lst = new List<string>(); var s = "";
      for (int i = 0; i < longtext.Length; i++)
      {
        if (longtext[i] == '\r')
        {
          lst.Add(s); s = "";
        }
        else
          if (longtext[i] != '\n') s += longtext[i].ToString();
      }
      if (!string.IsNullOrEmpty(s)) lst.Add(s);
      return lst;
    }

    /// <summary>
    /// LoRa counts as iModem here though IsIModem excludes it, and Group counts as Virtual though
    /// IsVirtual excludes it. MPK and DL count as Datalogger though IsMeasDevice excludes them, and
    /// unlisted classes give unknown.
    /// </summary>
    public static DeviceType DevType(DeviceClass devclass)
    {
      switch (devclass)
      {
        case DeviceClass.N1:
        case DeviceClass.NQ:
        case DeviceClass.N5:
        case DeviceClass.N6:
        case DeviceClass.N7:
        case DeviceClass.MPK:
        case DeviceClass.ELS:
        case DeviceClass.DL:
        case DeviceClass.DCU: return DeviceType.Datalogger;
        case DeviceClass.iModem:
        case DeviceClass.I1:
        case DeviceClass.I3:
        case DeviceClass.LoRa: return DeviceType.iModem;
        case DeviceClass.iSens: return DeviceType.iSens;
        case DeviceClass.VDL2:
        case DeviceClass.VDL3:
        case DeviceClass.Group: return DeviceType.Virtual;
        default: return DeviceType.unknown;
      };
    }

    /// <summary>
    /// Any source not listed, including unknown, gives 'N'.
    /// </summary>
    public static char LoggerSourceIdentifier(LoggerSource source)
    {
      switch (source)
      {
        case LoggerSource.Device: return 'G';
        case LoggerSource.File: return 'D';
        case LoggerSource.DataCenter: return 'L';
        case LoggerSource.Virtual: return 'P';
        case LoggerSource.Internal: return 'S';
        case LoggerSource.Group: return 'O';
        default: return 'N';
      };
    }

    /// <summary>
    /// N1 and NQ share "NQ", so the code cannot tell them apart, and unlisted classes give "N0".
    /// </summary>
    public static string DeviceClassIdentifier(DeviceClass devclass)
    {
      switch (devclass)
      {
        case DeviceClass.N1: return "NQ";
        case DeviceClass.NQ: return "NQ";
        case DeviceClass.N5: return "N5";
        case DeviceClass.N6: return "N6";
        case DeviceClass.N7: return "N7";
        case DeviceClass.ELS: return "NE";
        case DeviceClass.DL: return "PA";
        case DeviceClass.VDL2: return "P2";
        case DeviceClass.VDL3: return "P3";
        case DeviceClass.iModem: return "IA";
        case DeviceClass.I1: return "I1";
        case DeviceClass.I3: return "I3";
        case DeviceClass.iSens: return "IS";
        case DeviceClass.LoRa: return "LR";
        case DeviceClass.DCU: return "ND";
        case DeviceClass.Group: return "G3";
        default: return "N0";
      };
    }

    public static bool IsIModem(DeviceClass devclass)
    {
      return devclass == DeviceClass.iModem || devclass == DeviceClass.I1 || devclass == DeviceClass.I3;
    }

    public static bool IsVirtual(DeviceClass devclass)
    {
      return devclass == DeviceClass.VDL2 || devclass == DeviceClass.VDL3;
    }

    public static bool IsMeasDevice(DeviceClass devclass)
    {
      switch (devclass)
      {
        case DeviceClass.N1:
        case DeviceClass.NQ:
        case DeviceClass.N5:
        case DeviceClass.N6:
        case DeviceClass.N7:
        case DeviceClass.ELS:
        case DeviceClass.DCU: return true;
        default: return false;
      };
    }

    /// <summary>
    /// Null fails and an empty string passes, because the loop never runs. Each character must lie
    /// between space and '~' (0x20 to 0x7E), so a tab, a newline or 'ä' makes the password invalid.
    /// After a failure the loop goes on, but result stays false.
    /// </summary>
    public static bool PasswordIsValid(string pw)
    {
      var result = pw != null;
      if (result) for (int i = 0; i < pw.Length; i++)
          result = result && pw[i] >= ' ' && pw[i] <= '~';
      return result;
    }

    /// <summary>
    /// Empty and null both give false, as does any invalid password.
    /// </summary>
    public static bool PasswordNeeded(string pw)
    {
      return !string.IsNullOrEmpty(pw) && PasswordIsValid(pw);
    }
  }

  /// <summary>
  /// The empty marker is ID -1 with Source unknown. A default LoggerID has ID 0, so it is not
  /// IsEmpty until Reset runs or EmptyID is assigned.
  /// </summary>
  public struct LoggerID
  {
    public int ID;
    public LoggerSource Source;

    public void Reset()
    {
      ID = -1;
      Source = LoggerSource.unknown;
    }

    public static LoggerID EmptyID
    {
      get { return new LoggerID { Source = LoggerSource.unknown, ID = -1 }; }
    }

    public readonly bool Equals(LoggerID item)
    {
      return (Source == item.Source && ID == item.ID);
    }

    public bool IsEmpty
    {
      get { return this.Equals(EmptyID); }
    }

    /// <summary>
    /// Source fills the upper 32 bits and the bit pattern of ID fills the lower 32. A Source valued
    /// 2 with ID 5 gives 0x0000000200000005, and ID -1 gives 0xFFFFFFFF in the low half, which the
    /// setter turns back into -1.
    /// </summary>
    public long LID
    {
      get { return ((long)Source << 32) | ((uint)ID & 0xFFFFFFFF); }
      set { ID = (int)(value & 0xFFFFFFFF); Source = (LoggerSource)((value >> 32) & 0xFFFFFFFF); }
    }
  }

}

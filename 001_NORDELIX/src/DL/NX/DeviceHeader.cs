/*
 * Gives field access to a 38-byte device header block at fixed offsets. Bytes 0 to 8 hold label
 * text, 9 and 11 the version and subversion digits with byte 10 between them, and 16 to 23 the
 * serial number. Bytes 24 to 27 hold the production date, 30 to 33 two calibration words, 34 to 36
 * the firmware version and 37 the flag byte. Every property reads or writes Data directly, and
 * GetFlag and SetFlag share the flag byte. The SCR setter rebuilds the header from a
 * system-control record, including the word at byte 28.
 */
namespace NORDELIX.DL.NX;

using NORDELIX.DL.Device;
using System;

// Datenblock-Definition in Geräte-Dateien
public class DeviceHeader : DeviceStruct
{
    public DeviceHeader() : base(38) {}

    //----------------------------------------------------------------------------
    //  Header-Datenstruktur für Multiloggerprogramme
    //----------------------------------------------------------------------------

    //Custom-Werte besonders extrahiert
    public string DevName => DevLabel + " " + SerialNumber;


    /// <summary>
    /// Bytes 0 to 8 as characters, then the numeric Version, byte 10 as a character, then the
    /// numeric SubVersion. For example, '7', '.' and '3' in bytes 9 to 11 make the label end in
    /// "7.3".
    /// </summary>
    public string DevLabel // Идентификатор - InstrumentLabel
    {
        get
        {
            string result = "";
            for (int i = 0; i < 9; i++)
                result += ((char)Data[i]).ToString();
            result += Version.ToString();
            result += ((char)Data[10]).ToString();
            result += SubVersion.ToString();
            return result;
        }
    }
    /// <summary>
    /// Stored as a character digit: 7 is written as '7'. Values above 9 go beyond '9' but still
    /// read back as the same number.
    /// </summary>
    public int Version { get => Data[9] - '0'; set => Data[9] = (byte)(value + '0'); }         // Hauptversion - InstrumentMain
    public int SubVersion { get => Data[11] - '0'; set => Data[11] = (byte)(value + '0'); }    // Subversion - Datalogger-Program

    public string SerialNumber // Seriennummer
    {
        get
        {
            string result = "";
            // Reads all eight characters of bytes 16 to 23, including any trailing spaces.
            for (int i = 16; i < 24; i++)
                result += ((char)Data[i]).ToString();
            return result;
        }
        set
        {
            // Null becomes empty, and the value is cut or padded with spaces to 8 characters, so
            // "1234" is stored as "1234    ". Each character is cast to a byte, so characters
            // above 255 keep only their low 8 bits.
            if (value == null) value = "";
            const int maxlen = 8;
            if (value.Length > maxlen) value = value.Substring(0, maxlen);
            while (value.Length < maxlen) value += " ";
            for (int i = 16; i < 24; i++)
                Data[i] = (byte)value[i - 16];
        }
    }

    public ushort ProdYear { get => GetUInt16(24); set => SetUInt16(24, value); }       // Jahr der Produktion - ProductionYear
    public byte ProdMonth { get => Data[26]; set => Data[26] = value; }      // Monat (Zahl) - ProductionMonth
    public byte ProdDay { get => Data[27]; set => Data[27] = value; }       // Tag (Zahl) - ProductionDay

    public DateTime ProdDate // Produktionsdatum
    {
        // Throws ArgumentOutOfRangeException when the stored bytes are not a valid date, for
        // example month or day 0.
        get => new(ProdYear, ProdMonth, ProdDay);
        set
        {
            ProdYear = (ushort)value.Year;
            ProdMonth = (byte)value.Month;
            ProdDay = (byte)value.Day;
        }
    }

    public ushort Polynomial { get => GetUInt16(30); set => SetUInt16(30, value); }     // Polynom zur Kalibrierung
    public ushort Preset { get => GetUInt16(32); set => SetUInt16(32, value); }     // Startwert zur Kalibrierung - start Value

    public int FwMain => Data[34];  // Firmware-Hauptversion
    public int FwSub => Data[35];  // Firmware-Unterversion
    public int FwRev => Data[36];  // Firmware-Revision
    public Version Firmware => new(FwMain, FwSub, FwRev, 0);

    /// <summary>
    /// True for firmware 3.2.7 or later.
    /// </summary>
    public bool CanReadDataViaXModem => Firmware.CompareTo(new Version(3, 2, 7, 0)) >= 0;

    public HeaderFlag Flags { get => (HeaderFlag)Data[37]; set => Data[37] = (byte)value; }    // AusbMode - AusbMode

    /// <summary>
    /// True if any bit of the mask is set in byte 37.
    /// </summary>
    public bool GetFlag(HeaderFlag flag) => ((byte)Flags & (byte)flag) > 0;
    public void SetFlag(HeaderFlag flag, bool value) { if (value) Flags |= flag; else Flags = (HeaderFlag)((byte)Flags & ~(byte)flag); }

    /// <summary>
    /// Uses the low three bits of byte 37. The setter clears them and then writes value &amp; 7; 5
    /// stores binary 101, and a negative value only clears the bits.
    /// </summary>
    public int MemFlag { get => Data[37] & 0b0111; set { Data[37] &= 0b11111000; if (value >= 0) Data[37] |= (byte)(value & 0b0111); } }

    public bool Milliseconds { get => GetFlag(HeaderFlag.MSecs); set => SetFlag(HeaderFlag.MSecs, value); }

    public bool Infrared { get => GetFlag(HeaderFlag.IRmode); set => SetFlag(HeaderFlag.IRmode, value); }

    public bool Switch { get => GetFlag(HeaderFlag.Switch); set => SetFlag(HeaderFlag.Switch, value); }

    // Eingebaute Kfg  - Built-in Kfg
    public bool XConfig { get => GetFlag(HeaderFlag.XKonfig); set => SetFlag(HeaderFlag.XKonfig, value); }

    // Grafikdisplay
    public bool GraphicDisplay { get => GetFlag(HeaderFlag.LCDtype); set => SetFlag(HeaderFlag.LCDtype, value); }

    //Nur N6
    public bool IsN6()
    {
        // Version 6, or version 5 with firmware main version 3 or higher, counts as N6.
        if (Version == 6) return true;
        if (Version == 5 && FwMain >= 3) return true;
        return false;
    }

    /// <summary>
    /// Reads and writes the same XKonfig bit as XConfig.
    /// </summary>
    public bool ExtensionAvailable { get=> GetFlag(HeaderFlag.XKonfig); set=> SetFlag(HeaderFlag.XKonfig, value); }       // Syscontrol enthält Erweiterungseintrag

    public DeviceSystemControl SCR // Kopie für SysControl - Copy for SysControl
    {
        set
        {
            //set DevID, DevName, DevLabel and Quellinformation
            for (int i = 0; i < 24; i++) Data[i] = (byte)(' ');
            string s = value.Name;
            for (int i = 0; i < Math.Min(9, s.Length); i++)
                Data[i] = (byte)(s[i]);
            Data[9] = (byte)(value.HwVers + '0');
            Data[10] = (byte)('.');
            Data[11] = (byte)(value.Version + '0');
            Data[13] = (byte)('N');
            Data[14] = (byte)('r');
            Data[15] = (byte)('.');
            s = value.SerialNumber;
            for (int i = 0; i < Math.Min(8, s.Length); i++)
                Data[16 + i] = (byte)(s[i]);
            DateTime d = value.ProdDate;
            SetUInt16(24, (ushort)d.Year);
            Data[26] = (byte)d.Month;
            Data[27] = (byte)d.Day;
            SetUInt16(28, value.CRC);
            SetUInt16(30, value.Polynomial);
            SetUInt16(32, value.Preset);
            Data[34] = 0; Data[35] = 0; Data[36] = 0;
            Data[37] = (byte)(ushort)value.Flags;
        }
    }

} //DeviceHeader

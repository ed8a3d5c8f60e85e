/*
 * Named fields laid over the fixed-size byte buffers that DeviceStruct holds: a 64-byte system
 * control block, a 10-byte channel record, a 64-byte system configuration and a 66-byte variables
 * block. Every property reads or writes the Data array at a fixed offset, either directly or
 * through the base class's GetUInt16, GetUInt32, GetSingle and GetNTime helpers. Flag words are
 * changed by read-modify-write, so bits the caller does not name keep their values. The device
 * name and serial number share bytes 16 to 61, and each setter rewrites both strings together.
 */
using System;
using NORDELIX.Sys;

namespace NORDELIX.DL.NX;


/// <summary>
/// The 64-byte control block: single-byte header fields at 0 to 3, flag words at 4 and 6,
/// production days, two words at 10 and 12, power, the name and serial area at 16 to 61, and CRC at
/// 62.
/// </summary>
public class DeviceSystemControl : DeviceStruct
{
    public DeviceSystemControl() : base(64) { }

    public int Version
    {
        get => Data[0];
        // Only the low byte of the value is stored, so in the default unchecked context 300 reads
        // back as 44; Language, HwVers and Menu behave the same way.
        set => Data[0] = (byte)value;
    }

    public int Language
    {
        get => Data[1];
        set => Data[1] = (byte)value;
    }

    public int HwVers
    {
        get => Data[2];
        set => Data[2] = (byte)value;
    }

    public int Menu
    {
        get => Data[3];
        set => Data[3] = (byte)value;
    }

    public ScrCtrl Ctrl
    {
        get => (ScrCtrl)GetUInt16(4);
        set => SetUInt16(4, (ushort)value);
    }

    public bool GetCtrlFlag(ScrCtrl flag)
    {
        // Returns true if any bit of the given flag is set, so a value that combines several bits
        // counts as set when just one of them is.
        return ((ushort)Ctrl & (ushort)flag) > 0;
    }

    public void SetCtrlFlag(ScrCtrl flag, bool value)
    {
        // Clearing uses AND with the complement, which leaves every other bit in the word
        // unchanged.
        if (value)
            Ctrl |= flag;
        else
            Ctrl = (ScrCtrl)((ushort)Ctrl & ~(ushort)flag);
    }

    // virtual
    public bool SysCfgAvailable => (HwVers == 6) && (Version == 2);

    public ScrFlag Flags
    {
        get => (ScrFlag)GetUInt16(6);
        set => SetUInt16(6, (ushort)value);
    }

    public bool GetFlag(ScrFlag AFlag)
    {
        // As with GetCtrlFlag, one matching bit is enough to return true.
        return ((ushort)Flags & (ushort)AFlag) > 0;
    }

    public void SetFlag(ScrFlag flag, bool value)
    {
        if (value)
            Flags |= flag;
        else
            Flags = (ScrFlag)((ushort)Flags & ~(ushort)flag);
    }

    public bool ExtensionAvailable
    {
        get => GetFlag(ScrFlag.ExtCfg);
        set => SetFlag(ScrFlag.ExtCfg, value);
    }

    public bool Rechargeable
    {
        get => GetFlag(ScrFlag.Rechargeable);
        set => SetFlag(ScrFlag.Rechargeable, value);
    }

    public int MemFlag
    {
        // The memory code is the low three bits of the Flags word, so it always lies between 0 and
        // 7.
        get => (ushort)Flags & 0x07;
        set
        {
            // The mask 0xfff8 clears only the three code bits, so the ExtCfg and Rechargeable bits
            // survive. A negative value leaves the code at 0, and 9 is stored as 1.
            ushort mem = (ushort)((ushort)Flags & 0xfff8);
            if (value >= 0)
                mem |= (ushort)(value & 0x07);
            Flags = (ScrFlag)mem;
        }
    }
    // virtual

    public long DevMemory
    {
        get
        {
            int val = MemFlag;
            // Maps the 3-bit code to a size in bytes, for example code 3 gives 512 * 1024 =
            // 524288. Because MemFlag is never outside 0 to 7, the default branch is not reached.
            switch (val)
            {
                case 0: return 64L * 1024;
                case 1: return 128L * 1024;
                case 2: return 256L * 1024;
                case 3: return 512L * 1024;
                case 4: return 1024L * 1024;
                case 5: return 2048L * 1024;
                case 6: return 3 * 1024L * 1024;
                case 7: return 3984589L;
                default: return 0;
            }
        }
    }

    public ushort ProdDays
    {
        get => GetUInt16(8);
        set => SetUInt16(8, value);
    }

    // virtual
    public DateTime ProdDate
    {
        // The raw day count at offset 8 is converted by S104 in both directions, so only dates
        // that it maps into a ushort can round-trip.
        get => S104.DaysToDate(ProdDays);
        set => ProdDays = (ushort)S104.DateToDays(value);
    }

    public ushort Polynomial
    {
        get => GetUInt16(10);
        set => SetUInt16(10, value);
    }

    public ushort Preset
    {
        get => GetUInt16(12);
        set => SetUInt16(12, value);
    }

    // virtual
    public double Power
    {
        // Stored in tenths, so a stored 123 reads back as 12.3.
        get => GetUInt16(14) / 10.0;
        set
        {
            // Writes 0 when Core.IsPositiveFloat rejects the value or when the conversion throws.
            // Otherwise 12.34 becomes Math.Round(123.4) = 123.
            ushort pwr = 0;
            if (Core.IsPositiveFloat(value, true))
                try
                {
                    pwr = (ushort)Math.Round(value * 10.0);
                }
                catch { }
            SetUInt16(14, pwr);
        }
    }

    public string Name
    {
        get
        {
            string s = "";
            // Reads from byte 16 up to the first zero byte or up to byte 61. Each byte becomes one
            // char directly, with no encoding applied.
            for (int i = 16; i < 62; i++)
            {
                if (Data[i] == 0) break;
                s += ((char)Data[i]).ToString();
            }
            return s;
        }
        set
        {
            // The serial number is read before any byte is written, because a new name length
            // moves where the serial starts. Example: name "AB" and serial "X1" give
            // 'A','B',0,'X','1' at bytes 16 to 20, then zeros through 61.
            string dsn = SerialNumber;
            int i, p = 16;
            for (i = 0; i < value.Length; i++)
            {
                // Text past byte 61 is dropped, but p keeps counting, so any later writes are
                // skipped as well.
                if (p < 62)
                    Data[p] = (byte)value[i];
                p++;
            }
            if (p < 62)
                Data[p] = 0;
            p++;
            for (i = 0; i < dsn.Length; i++)
            {
                if (p < 62)
                    Data[p] = (byte)dsn[i];
                p++;
            }
            while (p < 62)
                Data[p++] = 0;
        }
    }

    public string SerialNumber
    {
        get
        {
            string s = "";
            int i = 1;
            // Collects the text between the first and the second zero byte. If the name fills the
            // area with no zero, the result is empty.
            for (int p = 16; p < 62; p++)
            {
                if (Data[p] == 0)
                {
                    if (i == 2) break;
                    i++;
                }
                else if (i == 2)
                    s += ((char)Data[p]).ToString();
            }
            return s;
        }
        set
        {
            // This mirrors the Name setter: the current name is kept, the new serial is written
            // after its terminator, and the rest is padded with zeros.
            string n = Name;
            int i, p = 16;
            for (i = 0; i < n.Length; i++)
            {
                if (p < 62)
                    Data[p] = (byte)n[i];
                p++;
            }
            if (p < 62)
                Data[p] = 0;
            p++;
            for (i = 0; i < value.Length; i++)
            {
                if (p < 62)
                    Data[p] = (byte)value[i];
                p++;
            }
            while (p < 62)
                Data[p++] = 0;
        }
    }

    public DeviceSystemControlText Text
    {
        get
        {
            DeviceSystemControlText dst = new DeviceSystemControlText();
            int i = 0;
            // Every zero byte moves on to the next part, so text after the second zero is ignored.
            // Unlike SerialNumber, scanning continues to byte 61.
            for (int p = 16; p < 62; p++)
            {
                if (Data[p] == 0)
                    i++;
                else switch (i)
                    {
                        case 0: dst.DevName += ((char)Data[p]).ToString(); break;
                        case 1: dst.SerialNumber += ((char)Data[p]).ToString(); break;
                    }
            }
            return dst;
        }
        set
        {
            // Works on a copy of bytes 16 to 61. If anything throws, for example a null DevName,
            // Data is left untouched. Bytes after the serial's terminator keep their old content
            // instead of being zero-padded.
            try
            {
                // dsn mit den Nullbytes dazwischen
                byte[] dsn = new byte[62 - 16];
                Array.Copy(Data, 16, dsn, 0, 62 - 16);

                // Geraetename kopieren
                int p = 0;
                for (int i = 0; i < value.DevName.Length; i++)
                {
                    if (p < dsn.Length)
                        dsn[p] = (byte)value.DevName[i];
                    p++;
                }
                if (p < dsn.Length)
                    dsn[p] = 0;
                p++;
                // Seriennummer kopieren
                for (int i = 0; i < value.SerialNumber.Length; i++)
                {
                    if (p < dsn.Length)
                        dsn[p] = (byte)value.SerialNumber[i];
                    p++;
                }
                if (p < dsn.Length)
                    dsn[p] = 0;

                Array.Copy(dsn, 0, Data, 16, 62 - 16);
            }
            catch { }
        }
    }

    public ushort CRC
    {
        get => GetUInt16(62);
        set => SetUInt16(62, value);
    }
}




/// <summary>
/// A 10-byte channel record. Only the channel type in word 0 is decoded here.
/// </summary>
public class DeviceSystemChannel : DeviceStruct
{
    public DeviceSystemChannel() : base(10) { }

    public SystemChannelType Type
    {
        get => (SystemChannelType)(GetUInt16(0) & 15U);
        set
        {
            ushort w = GetUInt16(0);
            // Keeps the upper 12 bits of word 0 and replaces only the 4-bit type, so values above
            // 15 wrap, for example 17 is stored as 1.
            w &= 65520; // ~15
            w |= (ushort)((ushort)value & 15U);
            SetUInt16(0, w);
        }
    }

    static public string TitleByType(SystemChannelType chtype)
    {
        switch (chtype)
        {
            case SystemChannelType.off: return "deaktiviert";
            case SystemChannelType.PowerConsumption: return "Stromverbrauch";
            case SystemChannelType.BatteryVoltage: return "Batteriespannung";
            case SystemChannelType.ChargingCurrent: return "Ladestrom";
            case SystemChannelType.Temperature: return "Temperatur";
            case SystemChannelType.ForcePressure: return "Kraft-Druck-Koeffizient";
            // Type codes not listed here get a reserve label that shows their numeric value.
            default: return "Reserve (" + ((ushort)chtype).ToString() + ")";
        }
    }

    public string Title => TitleByType(Type);
    
    static public string UnitByType(SystemChannelType chtype)
    {
        switch (chtype)
        {
            case SystemChannelType.off: return "";
            case SystemChannelType.PowerConsumption: return "mA";
            case SystemChannelType.BatteryVoltage: return "mV";
            case SystemChannelType.ChargingCurrent: return "mA";
            case SystemChannelType.Temperature: return "°C";
            case SystemChannelType.ForcePressure: return "";
            default: return "";
        }
    }

    public string Unit => UnitByType(Type);

    public int Digits
    {
        get
        {
            // PowerConsumption gives 3, Temperature gives 1, and every other type gives 0.
            switch (Type)
            {
                case SystemChannelType.PowerConsumption: return 3;
                case SystemChannelType.Temperature: return 1;
                default: return 0;
            }
        }
    }

    /// <summary>
    /// For ForcePressure the two values are labelled as numerator and denominator. Every other type
    /// uses MBA and MBE.
    /// </summary>
    public string Val1Title => ((Type == SystemChannelType.ForcePressure) ? "Zähler" : "MBA");
    public string Val2Title => ((Type == SystemChannelType.ForcePressure) ? "Nenner" : "MBE");
}

/// <summary>
/// A 64-byte configuration block: channel records packed every 10 bytes, sniff settings from byte
/// 40, and CRC at 62. No property here maps bytes 54 to 61.
/// </summary>
public class DeviceSystemConfiguration : DeviceStruct
{
    public DeviceSystemConfiguration() : base(64) { }

    public DeviceSystemChannel GetChannel(int index)
    {
        // Returns a copy. Changes to it reach this block only through SetChannel. Index 0 covers
        // bytes 0 to 9 and index 3 covers bytes 30 to 39, and the sniff fields start at byte 40.
        DeviceSystemChannel channel = new DeviceSystemChannel();
        Array.Copy(Data, index * 10, channel.Data, 0, 10);
        return channel;
    }

    public void SetChannel(int index, DeviceSystemChannel channel)
    {
        Array.Copy(channel.Data, 0, Data, index * 10, 10);
    }

    public bool SniffActive
    {
        get => (Data[40] > 0);
        set => Data[40] = (byte)(value ? 1 : 0);
    }

    public int SniffSource
    {
        get => Data[41];
        // Out-of-range values are clamped rather than truncated, so 300 is stored as 255 and -5 as
        // 0.
        set => Data[41] = (byte)((value < 0) ? 0 : ((value > 255) ? 255 : value));
    }

    public double SniffLevel
    {
        get => GetSingle(42);
        // Stored as a 4-byte single at offset 42, so a double loses precision on the round-trip.
        // SniffHysteresis at 46 is stored the same way.
        set => SetSingle(42, (float)value);
    }

    public double SniffHysteresis
    {
        get => GetSingle(46);
        set => SetSingle(46, (float)value);
    }

    public int SniffInterval
    {
        get => GetUInt16(50);
        // Clamped to 0 to 65535 before it is stored as a word. SniffDelay at 52 is handled the
        // same way.
        set => SetUInt16(50, (ushort)((value < 0) ? 0 : ((value > 65535) ? 65535 : value)));
    }

    public int SniffDelay
    {
        get => GetUInt16(52);
        set => SetUInt16(52, (ushort)((value < 0) ? 0 : ((value > 65535) ? 65535 : value)));
    }

    public ushort CRC
    {
        get => GetUInt16(62);
        set => SetUInt16(62, value);
    }
}

/// <summary>
/// The 66-byte variables block. Each time field spans six bytes, because the next field starts six
/// bytes later (18, 24, 34, 52), and word and dword fields sit between them.
/// </summary>
public class DeviceVariables : DeviceStruct
{
    public DeviceVariables() : base(66) { }

    public ushort PrgStat
    {
        get => GetUInt16(0);
        set => SetUInt16(0, value);
    }

    public PrgCtrl PrgCtrl
    {
        get => (PrgCtrl)GetUInt16(2);
        set => SetUInt16(2, (ushort)value);
    }

    public bool GetPrgFlag(PrgCtrl AFlag)
    {
        // As with the other flag words, any matching bit makes this return true.
        return (((ushort)PrgCtrl & (ushort)AFlag) > 0);
    }

    public void SetPrgFlag(PrgCtrl Flag, bool value)
    {
        if (value)
            PrgCtrl |= Flag;
        else
            PrgCtrl = (PrgCtrl)((ushort)PrgCtrl & ~(ushort)Flag);
    }

    public bool MeasActive
    {
        // MeasActive is one bit of PrgCtrl, so setting it leaves the other program-control bits
        // unchanged.
        get => GetPrgFlag(PrgCtrl.MeasActive);
        set => SetPrgFlag(PrgCtrl.MeasActive, value); 
    }

    public ushort TskCtrl
    {
        get => GetUInt16(4);
        set => SetUInt16(4, value);
    }

    public ushort AlarmCtrl
    {
        get => GetUInt16(6);
        set => SetUInt16(6, value);
    }

    public ushort BatState
    {
        get => GetUInt16(8);
        set => SetUInt16(8, value);
    }

    public uint HourCount
    {
        get => GetUInt32(10);
        set => SetUInt32(10, value);
    }

    public uint UsedMem
    {
        get => GetUInt32(14);
        set => SetUInt32(14, value);
    }

    public byte[] StartTime
    {
        get => GetNTime(18);
        set => SetNTime(18, value);
    }

    public byte[] CurrentTime
    {
        get => GetNTime(24);
        set => SetNTime(24, value);
    }

    public uint StartInterval
    {
        get => GetUInt32(30);
        set => SetUInt32(30, value);
    }

    public byte[] DataFrom
    {
        get => GetNTime(34);
        set => SetNTime(34, value);
    }

    public uint MemAdrFrom
    {
        get => GetUInt32(40);
        set => SetUInt32(40, value);
    }

    public uint OzFrom
    {
        get => GetUInt32(44);
        set => SetUInt32(44, value);
    }

    public uint CurrentInterval
    {
        get => GetUInt32(48);
        set => SetUInt32(48, value);
    }

    public byte[] DataUntil
    {
        get => GetNTime(52);
        set => SetNTime(52, value);
    }

    public uint MemAdrUntil
    {
        get => GetUInt32(58);
        set => SetUInt32(58, value);
    }

    public uint MeasCount
    {
        // Starts at 62 and occupies the last four bytes of the 66-byte buffer.
        get => GetUInt32(62);
        set => SetUInt32(62, value);
    }
}

/*
 * Gives typed, read-only views over fixed-size byte records (mostly DeviceStruct subclasses), each
 * reading values at fixed byte offsets: integers, doubles, floats, ANSI text, and OLE dates
 * converted through Core.OADateToDate. Composite records such as Channel, GeneralFileParams and
 * GeneralProgParams hand out sub-records by copying a byte range into a new DeviceStruct. Changing
 * a returned sub-record therefore leaves the parent unchanged, unless it is written back through
 * one of Channel's setters. EvaluationParams is the exception: it reads a variable-length stream
 * field by field. RLBK4UnicodeTexts splits zero-terminated UTF-16 text, and Adjustment64Data
 * widens a 32-bit adjustment record to the 64-bit layout.
 */
using System;
using System.Collections.Generic;
using NORDELIX.DL.Evaluation;
using NORDELIX.DL.Evaluation.Channels;
using NORDELIX.DL.IOUtils;
using NORDELIX.Sys;

namespace NORDELIX.DL.NORDELIX2
{
    // Die Datenbereiche sind ausschließlich als byte-Array ohne Offset und mit fester Länge festgelegt.

    public class MeasDataBlock : DeviceStruct
    {
        /// <summary>
        /// The block is 32768 bytes, so the 4-byte CRC read at 32763 ends at index 32766, one byte
        /// before the block's last index, 32767.
        /// </summary>
        public MeasDataBlock() : base(32768) { }

        public uint CRC
        {
            get { return GetUInt32(32763); } // Byte 32763-32766
        }
    }

    /// <summary>
    /// Per-channel flags that EvaluationParams.ReadFromFile creates and fills, one instance per
    /// channel count read from the file.
    /// </summary>
    public class EvaluationChannelParams
    {
        public bool Active;
        public bool ShowLeft, ShowRight;
        public EvaluationChannelParams()
        {
        }
    }

    /// <summary>
    /// Main, Sub, Type and DevClass come from FileVersion; ReadFromFile sets them together with the
    /// channel list, the raw buffer and the title.
    /// </summary>
    public class EvaluationParams : FileVersion
    {
        public byte Ctrl;
        public List<EvaluationChannelParams> Channels;
        public byte[] Buffer;

        public string GraphTitle;
        
        public EvaluationParams() : base()
        {
            Channels = new List<EvaluationChannelParams>();

            Buffer = new byte[0];
            GraphTitle = "";
        }

        /// <summary>
        /// Reads the record in stream order: Main, Sub, Type, Ctrl, a channel count byte, then one
        /// Active byte per channel. If Type &gt; 0, a block of ShowLeft bytes and then a block of
        /// ShowRight bytes follow. Next come a 16-bit length with that many buffer bytes, and if
        /// Type &gt; 2 a length-prefixed title. Each read's result is ANDed into r, so one failed
        /// read makes the method return false while reading continues; an exception also yields
        /// false.
        /// </summary>
        public bool ReadFromFile(NORDELIX.DL.IOUtils.File file)
        {
            try
            {
                bool r = true;
                byte b = 0;
                // The device class is taken from the file's version object, not from the stream,
                // so it is not among the bytes read below.
                DevClass = file.Version.DevClass;
                r &= file.ReadByte(ref Main, 5000);
                r &= file.ReadByte(ref Sub, 5000);
                r &= file.ReadByte(ref Type, 5000);

                r &= file.ReadByte(ref Ctrl, 5000);

                // Clearing first means calling ReadFromFile again on the same object replaces the
                // channel list instead of appending to it.
                Channels.Clear();
                // b is reused: here it holds the channel count (0 to 255), and in the loops below
                // it holds each flag byte.
                r &= file.ReadByte(ref b, 5000);
                for (int i = 0; i < b; i++)
                {
                    Channels.Add(new EvaluationChannelParams());
                }
                for (int i = 0; i < Channels.Count; i++)
                {
                    r &= file.ReadByte(ref b, 5000);
                    Channels[i].Active = (b > 0);
                    // These defaults apply when Type is 0. With 3 channels, channel 0 is shown
                    // left, channel 1 right, and channel 2 on neither side.
                    Channels[i].ShowLeft = (i == 0);
                    Channels[i].ShowRight = (i == 1);
                }
                // For Type > 0 the defaults are overwritten: all ShowLeft bytes come first, one
                // per channel, then all ShowRight bytes. With 2 channels that is four bytes, in
                // the order L0, L1, R0, R1.
                if (Type > 0)
                {
                    for (int i = 0; i < Channels.Count; i++)
                    {
                        r &= file.ReadByte(ref b, 5000);
                       
                        Channels[i].ShowLeft = (b > 0);
                    }
                    for (int i = 0; i < Channels.Count; i++)
                    {
                        r &= file.ReadByte(ref b, 5000);
                        
                        Channels[i].ShowRight = (b > 0);
                    }
                }
                // A length of 0 leaves Buffer as an empty array, never null, so callers can read
                // Buffer.Length without a null check.
                ushort len = 0;
                r &= file.ReadWord(ref len);
                if (len > 0)
                {
                    Buffer = new byte[len];
                    r &= file.ReadBytes(ref Buffer);
                }
                else
                {
                    Buffer = new byte[0];
                }
                // Reset before the version check, so a record with Type 0 to 2 ends with an empty
                // title even when this object held one before.
                GraphTitle = "";
                if (Type > 2)
                {
                    // The title length is a single byte, so a title has at most 255 characters.
                    byte i = 0;
                    r &= file.ReadByte(ref i, 5000);
                    for (int j = 0; j < i; j++)
                    {
                        r &= file.ReadByte(ref b, 5000);
                        // Each byte becomes the char with the same code, so 0x41 gives 'A' and
                        // bytes above 0x7F map to U+0080 to U+00FF. No code page is applied.
                        GraphTitle += ((char)b).ToString();
                    }
                }

                return r;
            }
            catch
            {
                // On an exception the fields read so far keep their new values, so the object may
                // be only partly filled.
                return false;
            }
        }
    }

    /// <summary>
    /// A 1024-byte header. The scalar fields are packed without padding from byte 0 to byte 124;
    /// the 64-byte header sits at 256 and is followed by the short and long texts up to byte 639.
    /// </summary>
    public class GeneralFileParams : DeviceStruct // Detailinformationen zur Datei.
    {
        public GeneralFileParams() : base(1024) { }

        public FileVersion FileVersion
        {
            get
            {
                // Builds a new FileVersion on each access from bytes 0 to 2, plus the class
                // decoded from byte 3.
                return new FileVersion
                {
                    Main = this.Data[0],
                    Sub = this.Data[1],
                    Type = this.Data[2],
                    DevClass = DevClass
                };
            }
        }

        public DeviceClass DevClass
        {
            get
            {
                // Byte 3 is a numeric class code from 1 to 7; 0 and any value above 7 give
                // DeviceClass.unknown.
                switch (Data[3])
                {
                    case 1: return DeviceClass.NQ;
                    case 2: return DeviceClass.N5;
                    case 3: return DeviceClass.ELS;
                    case 4: return DeviceClass.N7;
                    case 5: return DeviceClass.VDL2;
                    case 6: return DeviceClass.I3;
                    case 7: return DeviceClass.DCU;
                    default: return DeviceClass.unknown;
                }
            }
        }

        public char DevClassChar
        {
            // Byte 4 is returned as a char, with no check against the numeric code in byte 3.
            get { return (char)Data[4]; }
        }

        public Version ProgVersion
        {
            // Bytes 5, 6 and 7 become major, minor and build, so the bytes 2, 1, 0 give version
            // 2.1.0.
            get { return new Version((int)Data[5], (int)Data[6], (int)Data[7]); }
        }

        public string ProgSerialNumber
        {
            // 40 characters from byte 8 end at byte 47, so the date that follows starts at 48.
            get { return GetAnsiText(8, 40); }
        }

        public DateTime SaveDate
        {
            // The value is stored as an 8-byte OLE automation date.
            get { return Core.OADateToDate(GetDouble(48)); }
        }

        public long MeasRecCount
        {
            // Bytes 56 to 63; the two range dates follow at 64 and 72.
            get { return GetInt64(56); }
        }

        public DateTime MeasDataFrom
        {
            get { return Core.OADateToDate(GetDouble(64)); }
        }

        public DateTime MeasDataUntil
        {
            get { return Core.OADateToDate(GetDouble(72)); }
        }

        public int ChannelCount
        {
            get { return GetInt32(80); }
        }

        public bool DORREVAN
        {
            get { return (Data[84] != 0); }
        }

        public long TimeDifference
        {
            // The 64-bit value sits at the unaligned offset 85, directly after the 1-byte flag at
            // 84, and ends at 92.
            get { return GetInt64(85); }
        }

        public byte DataRecMode
        {
            get { return Data[93]; }
        }

        public string HeaderText
        {
            // 24 characters from byte 94 end at 117; the flag at 118, the 16-bit value at 119 and
            // the 32-bit value at 121 close the packed fields at byte 124.
            get { return GetAnsiText(94, 24); }
        }

        public bool Adjustment
        {
            get { return (Data[118] != 0); }
        }

        public ushort ResAD
        {
            get { return GetUInt16(119); }
        }

        public int CollectionInterval
        {
            get { return GetInt32(121); }
        }

        public DeviceStruct Header // 64 Bytes
        {
            get
            {
                DeviceStruct r = new DeviceStruct(64);
                // The 64-byte header sits at 0x100 (256), right after the fields that end at byte
                // 124.
                Array.Copy(Data, 0x100, r.Data, 0, 64);
                // The returned header is a copy, so changes to it do not reach this record.
                return r;
            }
        }

        public string ShortText // 64 Zeichen
        {
            // 320 = 0x100 + 64, so the short text starts right after the header. The long text at
            // 384 = 320 + 64 runs for 256 bytes up to byte 639.
            get { return GetAnsiText(320, 64); }
        }

        public string LongText // 256 Zeichen
        {
            get { return GetAnsiText(384, 256); }
        }
    }

    public class GeneralLoggerConfig : DeviceStruct
    {
        /// <summary>
        /// A raw 4096-byte block with no typed accessors here.
        /// </summary>
        public GeneralLoggerConfig() : base(4096) { }
    }

    public class GeneralDisplayRangesData : DeviceStruct
    {
        /// <summary>
        /// Six 8-byte doubles fill the 48 bytes: two X dates, then the left Y pair and the right Y
        /// pair.
        /// </summary>
        public GeneralDisplayRangesData() : base(48) { }

        public S104 X1
        {
            // Each access builds a new S104 from the OLE date at offset 0.
            get { return new S104 { DateTime = Core.OADateToDate(GetDouble(0)) }; }
        }

        public S104 X2
        {
            get { return new S104 { DateTime = Core.OADateToDate(GetDouble(8)) }; }
        }

        public double Y1L
        {
            get { return GetDouble(16); }
        }

        public double Y2L
        {
            get { return GetDouble(24); }
        }

        public double Y1R
        {
            get { return GetDouble(32); }
        }

        public double Y2R
        {
            get { return GetDouble(40); }
        }
    }

    /// <summary>
    /// A 2048-byte record: 20 headline slots of 51 bytes from 0 to 1019, the diagram title at
    /// 0x400, the table title at 0x500, and display settings from 0x600 to 0x651.
    /// </summary>
    public class GeneralProgParams : DeviceStruct
    {
        /// <summary>
        /// 0x32 is 50 characters; each slot adds a length byte in front, which gives the 51-byte
        /// stride used in GetHeadLine.
        /// </summary>
        private const byte _MaxHeadLineLength = 0x32;

        public GeneralProgParams() : base(2048) { }

        /// <summary>
        /// Returns the given object, or a new Parameters when prm is null; no bytes of Data are
        /// written into it.
        /// </summary>
        public Parameters ConvertTo(Parameters prm)
        {
            if (prm == null) prm = new Parameters();

            return prm;
        }

        /// <summary>
        /// An index outside 0 to 9 returns a HeadLine with only ID set, leaving its Caption and
        /// Text untouched.
        /// </summary>
        public HeadLine GetHeadLine(int index)
        {
            HeadLine hl = new HeadLine
            {
                ID = index
            };

            if ((index >= 0) && (index < 10))
            {
                // For index 3, Pos = 3 * 102 = 306: the length byte is at 306 and the caption text
                // starts at 307.
                int Pos = index * 2 * 51; // 51 = _MaxHeadLineLength+1
                // Clamping the length byte to 50 keeps a larger stored length from reading into
                // the next slot.
                byte Count = Math.Min(Data[Pos], _MaxHeadLineLength);
                hl.Caption = this.GetAnsiText(Pos + 1, Count);
                // Caption and text are adjacent slots: index 0 reads slots 0 and 1, and index 9
                // reads slots 18 and 19, so the 20 slots end at 1020, before the titles at 0x400.
                Pos = index * 2 * 51 + 51; // 51 = _MaxHeadLineLength+1
                Count = Math.Min(Data[Pos], _MaxHeadLineLength);
                hl.Text = this.GetAnsiText(Pos + 1, Count);
            }

            return hl;
        }

        /// <summary>
        /// Both titles are 256-byte ANSI fields: 0x400 to 0x4FF and 0x500 to 0x5FF.
        /// </summary>
        public string Diagrammtitel => GetAnsiText(0x400, 0x100);
        public string Tabellentitel => GetAnsiText(0x500, 0x100);
        public bool Vorhanden => Data[0x600] > 0;
        public byte Datenversion => Data[0x601];
        /// <summary>
        /// Two 32-bit values: 0x602 to 0x605 and 0x606 to 0x609. The four 1-byte display flags
        /// follow at 0x60A to 0x60D.
        /// </summary>
        public int MW_Index => GetInt32(0x602);
        public int Zeitbereichindex => GetInt32(0x606);
        public bool ZeigeLegende => Data[0x60a] > 0;
        public bool ZeigeMinMax => Data[0x60b] > 0;
        public bool ZeigeHorizRaster => Data[0x60c] > 0;
        public bool ZeigeVertRaster => Data[0x60d] > 0;
        public GeneralDisplayRangesData Auswertebereich
        {
            get
            {
                GeneralDisplayRangesData r = new GeneralDisplayRangesData();
                uint pos = 0x60e;
                // 0x30 bytes from 0x60E end at 0x63D, so the guide-line flag that follows starts
                // at 0x63E. The returned ranges are a copy.
                System.Array.Copy(Data, (int)pos, r.Data, 0, 0x30);
                return r;
            }
        }
        public bool ZeigeHilfslinie1 => Data[0x63e] > 0;
        /// <summary>
        /// Packed without padding: flag 0x63E, double 0x63F to 0x646, flag 0x647, double 0x648 to
        /// 0x64F, then the two flags at 0x650 and 0x651.
        /// </summary>
        public double Hilfslinie1Wert => GetDouble(0x63f);
        public bool ZeigeHilfslinie2 => Data[0x647] > 0;
        public double Hilfslinie2Wert => GetDouble(0x648);
        public bool ShowEvalHeadC => Data[0x650] > 0;
        public bool ShowEvalHeadT => Data[0x651] > 0;
    }

    public class ChannelSettingsData : DeviceStruct
    {
        /// <summary>
        /// Raw 1024-byte block; it is the first 1024 bytes of a Channel record.
        /// </summary>
        public ChannelSettingsData() : base(1024) { } // 1024
    }

    public class ChannelConfigData : DeviceStruct
    {
        /// <summary>
        /// Byte 0 is a device letter, byte 2 a sensor character, and bytes 0x7C to 0x7F hold four
        /// single-byte values.
        /// </summary>
        public ChannelConfigData() : base(0x80) { } // 128

        public DeviceClass DevClass
        {
            get
            {
                // The letter codes here differ from the numeric codes in
                // GeneralFileParams.DevClass. No letter maps to I3 or DCU, so those classes and
                // any other letter come back as unknown.
                switch (Data[0])
                {
                    case (byte)'Q': return DeviceClass.NQ;
                    case (byte)'X': return DeviceClass.N5;
                    case (byte)'E': return DeviceClass.ELS;
                    case (byte)'M': return DeviceClass.N7;
                    case (byte)'P': return DeviceClass.VDL2;
                    default: return DeviceClass.unknown;
                }
            }
        }

        public SensorType SensorType
        {
            // The sensor character is decoded together with the device class, so the same byte can
            // give different sensor types for different classes.
            get { return Core.SensorTypePerChar((char)Data[0x2], DevClass); }
        }
            
        public MeasValType MeasValType
        {
            get
            {
                // Only Flow, Status and Counter have their own value type; every other sensor
                // type, including an unrecognised one, is treated as Analog.
                switch ( SensorType )
                {
                    case SensorType.Flow: return MeasValType.Flow;
                    case SensorType.Status: return MeasValType.Status;
                    case SensorType.Counter: return MeasValType.Counter;
                }
                
                return MeasValType.Analog;
            }
        }

        public int Digits
        {
            get { return Data[0x7c]; }
        }

        public int OrigChType
        {
            get { return Data[0x7d]; }
        }

        public int OrigChNr
        {
            get { return Data[0x7e]; }
        }

        public int OrigChOpts
        {
            get { return Data[0x7f]; }
        }
    }

    public class ChannelProjectInfoData : DeviceStruct
    {
        /// <summary>
        /// Raw 576-byte block, stored in Channel from byte 1152 to 1727.
        /// </summary>
        public ChannelProjectInfoData() : base(576) { } // 576
    }

    public class ChannelAnnotationData : DeviceStruct
    {
        /// <summary>
        /// Four 8-byte doubles: the mark's time and value, then the text's time and value.
        /// ChannelEvaluationData.Markenposition supplies these records.
        /// </summary>
        public ChannelAnnotationData() : base(32) { } // 32 Bytes

        public DateTime Time {
            get { return Core.OADateToDate(GetDouble(0)); }
        }

        public double Value {
            get { return (GetDouble(8)); }
        }

        public DateTime TexTime {
            get { return Core.OADateToDate(GetDouble(16)); }
        }

        public double TextValue {
            get { return (GetDouble(24)); }
        }
    }

    public class ChannelEvaluationData : DeviceStruct
    {
        /// <summary>
        /// 1792 bytes: two 11-character units, flags and numbers from 22 to 0x3E, four 32-byte
        /// annotation records from 0x80, name at 0x100, formula at 0x200, and four 256-byte mark
        /// texts from 0x300 to 0x6FF.
        /// </summary>
        public ChannelEvaluationData() : base(1792) { } // 1792 Bytes

        public string Einheit1_AW
        {
            get { return GetAnsiText(0, 11); }
        }

        public string Einheit2_AW
        {
            get { return GetAnsiText(11, 11); }
        }

        public bool Belegt
        {
            get { return Data[22] > 0; }
        }

        public bool Auswertbar
        {
            get { return Data[23] > 0; }
        }

        public bool Versteckt
        {
            get { return Data[24] > 0; }
        }

        public bool Zusaetzlich
        {
            get { return Data[25] > 0; }
        }

        public bool GezeichnetL
        {
            get { return Data[26] > 0; }
        }

        public bool GezeichnetR
        {
            get { return Data[27] > 0; }
        }

        public byte Markenstatus0
        {
            get { return Data[28]; }
        }

        public byte Markenstatus1
        {
            get { return Data[29]; }
        }

        /// <summary>
        /// The four flags lie in the order index*2+line at bytes 30 to 33 (0x1E to 0x21). Any index
        /// or line other than 0 or 1 returns false.
        /// </summary>
        public bool ZeigeMarkentext(int index, int line)
        {
            if (((index == 0) && (line == 0)))
            {
                return Data[30] > 0;
            }
            if ((index == 0) && (line == 1))
            {
                return Data[0x1f] > 0;
            }
            if ((index == 1) && (line == 0))
            {
                return Data[0x20] > 0;
            }
            if ((index == 1) && (line == 1))
            {
                return Data[0x21] > 0;
            }
            return false;
        }

        public bool GruppeAnzeigen
        {
            get { return Data[0x22] > 0; }
        }

        public byte Kanaltyp
        {
            get { return Data[0x23]; }
        }

        public bool BreiterWert
        {
            get { return Data[0x24] > 0; }
        }

        public double Minimum
        {
            // Minimum and Maximum are unaligned doubles at 0x25 and 0x2D, directly after the
            // 1-byte flag at 0x24.
            get { return GetDouble(0x25); }
        }

        public double Maximum
        {
            get { return GetDouble(0x2d); }
        }

        public byte Kommas
        {
            get { return Data[0x35]; }
        }

        public bool UnbekanntesMax
        {
            get { return Data[0x36] > 0; }
        }

        public bool UnbekanntesMin
        {
            get { return Data[0x37] > 0; }
        }

        public bool IstDifferenz
        {
            get { return Data[0x38] > 0; }
        }

        public bool IstDummy
        {
            get { return Data[0x39] > 0; }
        }

        public char SensorNORDELIXChar
        {
            get { return (char)Data[0x3a]; }
        }

        public int Spaltenbreite
        {
            // The 32-bit column width at 0x3B ends at 0x3E. Nothing in this class reads the bytes
            // from 0x3F to 0x7F.
            get { return GetInt32(0x3b); }
        }

        /// <summary>
        /// The source offset is 0x80 + (index*2 + axis) * 0x20, so index 1 with axis 0 copies from
        /// 0xC0. Other arguments return a record left at its freshly constructed contents.
        /// </summary>
        public ChannelAnnotationData Markenposition(int index, int axis)
        {
            ChannelAnnotationData retVal = new ChannelAnnotationData();

            if ((index == 0) && (axis == 0))
            {
                System.Array.Copy(Data, 0x80, retVal.Data, 0, 0x20);
            }

            if ((index == 0) && (axis == 1))
            {
                System.Array.Copy(Data, 0xa0, retVal.Data, 0, 0x20);
            }

            if ((index == 1) && (axis == 0))
            {
                System.Array.Copy(Data, 0xc0, retVal.Data, 0, 0x20);
            }

            if ((index == 1) && (axis == 1))
            {
                System.Array.Copy(Data, 0xe0, retVal.Data, 0, 0x20);
            }

            return retVal;
        }

        public string Name_AW
        {
            get { return GetAnsiText(0x100, 0x100); }
        }

        public string Formel
        {
            get { return GetAnsiText(0x200, 0x100); }
        }

        /// <summary>
        /// The text offset is 0x300 + (index*2 + axis) * 0x100, so index 0 with axis 1 reads from
        /// 0x400. Any other pair returns an empty string.
        /// </summary>
        public string Markentext(int index, int axis)
        {
            if ((index == 0) && (axis == 0))
            {
                return GetAnsiText(0x300, 0x100);
            }
            if ((index == 0) && (axis == 1))
            {
                return GetAnsiText(0x400, 0x100);
            }
            if ((index == 1) && (axis == 0))
            {
                return GetAnsiText(0x500, 0x100);
            }
            if ((index == 1) && (axis == 1))
            {
                return GetAnsiText(0x600, 0x100);
            }
            return "";
        }
    }

    public class ChapterDisplayRangesData : DeviceStruct
    {
        /// <summary>
        /// 57 bytes: a flag, two 32-bit indices (1 to 8), four OLE-date doubles (9 to 40) and four
        /// 4-byte floats (41 to 56).
        /// </summary>
        public ChapterDisplayRangesData() : base(57) { }

        public bool User
        {
            get { return Data[0] > 0; }
        }

        public int IAnf
        {
            get { return GetInt32(1); }
        }

        public int IEnde
        {
            get { return GetInt32(5); }
        }

        public S104 TAnf
        {
            get { return new S104 { DateTime = Core.OADateToDate(GetDouble(9)) }; }
        }

        public S104 TEnde
        {
            get { return new S104 { DateTime = Core.OADateToDate(GetDouble(17)) }; }
        }

        public S104 Xmin
        {
            get { return new S104 { DateTime = Core.OADateToDate(GetDouble(25)) }; }
        }

        public S104 Xmax
        {
            get { return new S104 { DateTime = Core.OADateToDate(GetDouble(33)) }; }
        }

        public double LYmin
        {
            // The four Y limits are stored as 4-byte singles and widened to double on return.
            get { return GetSingle(41); }
        }

        public double LYmax
        {
            get { return GetSingle(45); }
        }

        public double RYmin
        {
            get { return GetSingle(49); }
        }

        public double RYmax
        {
            get { return GetSingle(53); }
        }
    }

    public class Channel: DeviceStruct
    {
        /// <summary>
        /// 3840 bytes: settings 0 to 1023, configuration 1024 to 1151, project info 1152 to 1727,
        /// evaluation parameters 1728 to 3519, then the CSV flag at 3520.
        /// </summary>
        public Channel() : base(3840) { }

        /// <summary>
        /// Each getter returns a copy. To change a part, modify the copy and assign it back through
        /// the setter; editing the returned object alone changes nothing in this record.
        /// </summary>
        public ChannelSettingsData Settings
        {
            get
            {
                ChannelSettingsData r = new ChannelSettingsData();
                Array.Copy(Data, 0, r.Data, 0, 1024);
                return r;
            }

            set
            {
                Array.Copy(value.Data, 0, Data, 0, 1024);
            }
        }

        public int ChannelNumber
        {
            // Offset 512 lies inside the settings range, so this reads the same bytes that
            // Settings copies out.
            get { return GetInt32(512); }
        }

        public ChannelConfigData Config
        {
            get
            {
                ChannelConfigData r = new ChannelConfigData();
                Array.Copy(Data, 1024, r.Data, 0, 128);
                return r;
            }

            set
            {
                Array.Copy(value.Data, 0, this.Data, 1024, 128);
            }
        }

        public ChannelProjectInfoData PRJInfo
        {
            get
            {
                ChannelProjectInfoData r = new ChannelProjectInfoData();
                Array.Copy(Data, 1152, r.Data, 0, 576);
                return r;
            }
            set
            {
                Array.Copy(value.Data, 0, Data, 1152, 576);
            }
        }

        public ChannelEvaluationData Params
        {
            get
            {
                ChannelEvaluationData r = new ChannelEvaluationData();
                Array.Copy(Data, 1728, r.Data, 0, 1792);
                return r;
            }
            set
            {
                Array.Copy(value.Data, 0, Data, 1728, 1792);
            }
        }

        public Origin Origin
        {
            get
            {
                // 1753 = 1728 + 25, the Zusaetzlich byte of the evaluation block. A nonzero value
                // marks the channel as calculated.
                return (Data[1753] > 0 ? Origin.Calculated : Origin.Device);
            }
        }

        public bool CSV // Dieser Kanal kommt aus einer Auswertedatei (*.csv)
        {
            get { return (Data[3520] != 0); }
        }

        /// <summary>
        /// Copies the stored evaluation settings into an evaluation channel, creating one when none
        /// is given, and returns it.
        /// </summary>
        public NORDELIX.DL.Evaluation.Channels.Channel Convert(int channelnumber, NORDELIX.DL.Evaluation.Channels.Channel channel)
        {
            if (channel == null) channel = new NORDELIX.DL.Evaluation.Channels.Channel();

            // Params copies 1792 bytes on each access, so it is read once into a local.
            ChannelEvaluationData ceval = Params;

            ChannelInfo chInfo = channel.Device;

            // The stored name is kept only when it differs from the device name; a
            // case-insensitive match, such as device "Temp1" and stored "TEMP1", leaves the name
            // empty.
            channel.General.Name = (String.Compare(chInfo.Name, ceval.Name_AW, StringComparison.OrdinalIgnoreCase)==0 ? "" : ceval.Name_AW);
            // The choice uses the target channel's ID origin, not this record's Origin property.
            // Device channels always get an empty formula.
            channel.General.Formula = (channel.ID.Origin == Origin.Device ? "" : ceval.Formel);

            channel.MeasVal.Unit = ceval.Einheit1_AW;
            channel.MeasVal.Digits = ceval.Kommas;
            channel.MeasVal.RangeMode = RangeMode.Display;

            // Runs after the unit and digit count are set, so it sees the values taken from the
            // record.
            channel.ValidateFormat();

            channel.Table.ShowState = ceval.Auswertbar;
            channel.Table.ColWidth = ceval.Spaltenbreite;

            // All four axes are shown according to Auswertbar, but only Left and Right take the
            // stored draw flags; Left2 and Right2 are always set not to draw.
            channel.SetShowState(DisplayYAxis.Left, ceval.Auswertbar);
            channel.SetDrawState(DisplayYAxis.Left, ceval.GezeichnetL);
            channel.SetShowState(DisplayYAxis.Left2, ceval.Auswertbar);
            channel.SetDrawState(DisplayYAxis.Left2, false);
            channel.SetShowState(DisplayYAxis.Right, ceval.Auswertbar);
            channel.SetDrawState(DisplayYAxis.Right, ceval.GezeichnetR);
            channel.SetShowState(DisplayYAxis.Right2, ceval.Auswertbar);
            channel.SetDrawState(DisplayYAxis.Right2, false);

            // The online states are copied from the graphic states after the axis calls above, so
            // they take whatever those calls left in Graphic.
            channel.Online.ShowState = channel.Graphic.ShowState;
            channel.Online.DrawState = channel.Graphic.DrawState;

            channel.InfoValues.Minimum = ceval.Minimum;
            channel.InfoValues.Maximum = ceval.Maximum;

            return channel;
        }
    }

   public class RLBK2Data : DeviceStruct // Buffer für Protokolle
    {
        /// <summary>
        /// Init runs both at construction and after every Reset, so both paths end in the same
        /// state.
        /// </summary>
        public RLBK2Data() : base(1276) { Init(); }

        public override void Reset()
        {
           base.Reset();
           Init();
        }

        private void Init()
        {
        }
    }

    // DORREVAN-Texte
    public class RLBK4AnsiTexts : DeviceStruct
    {
        /// <summary>
        /// A 4-byte ID followed by 21 text slots of 51 bytes; the slots occupy bytes 4 to 1074.
        /// </summary>
        public RLBK4AnsiTexts() : base(1125) { }

        // Protokoll-ID.
        public int ProtocolIndex
        {
            get { return GetInt32(0); }
        }

        // Hilfsroutine, damit Ansi-Texte vom Gerät direkt nach String im PC codiert werden.
        string GetLcdShortString2SoftString(int index)
        {
            string st = "";
            int pos = 4 + index * 51;
            // The length is clamped to 50, so a larger length byte cannot read into the next slot.
            byte count = Math.Min(Data[pos], (byte)50);

            for (int i = 1; i <= count; i++)
                st += LcdEncoding.ByteToChar(Data[pos + i], true);

            return st;
       }

        public string Vorschrift
        {
            get { return GetLcdShortString2SoftString(0); }
        }

        public string Pruefart
        {
            get { return GetLcdShortString2SoftString(1); }
        }

        public string Auftraggeber
        {
            get { return GetLcdShortString2SoftString(2); }
        }

        public string Projektleitung
        {
            get { return GetLcdShortString2SoftString(3); }
        }

        public string Auftragnehmer
        {
            get { return GetLcdShortString2SoftString(4); }
        }

        public string Pruefobjekt
        {
            get { return GetLcdShortString2SoftString(5); }
        }

        public string Geraetefuehrer
        {
            get { return GetLcdShortString2SoftString(6); }
        }

        public string Adresse1
        {
            get { return GetLcdShortString2SoftString(7); }
        }

        public string Adresse2
        {
            get { return GetLcdShortString2SoftString(8); }
        }

        public string Ort
        {
            get { return GetLcdShortString2SoftString(9); }
        }

        public string Abschnitt
        {
            get { return GetLcdShortString2SoftString(10); }
        }

        public string Haltungsnummer
        {
            get { return GetLcdShortString2SoftString(11); }
        }

        public string Geraet
        {
            get { return GetLcdShortString2SoftString(12); }
        }

        public string Sonstiges
        {
            get { return GetLcdShortString2SoftString(13); }
        }

        public string Schacht1
        {
            get { return GetLcdShortString2SoftString(14); }
        }

        public string Schacht2
        {
            get { return GetLcdShortString2SoftString(15); }
        }

        public string Richtung
        {
            get { return GetLcdShortString2SoftString(16); }
        }

        public string KanalArt
        {
            get { return GetLcdShortString2SoftString(17); }
        }

        public string Werkstoff
        {
            get { return GetLcdShortString2SoftString(18); }
        }

        public string Rohrform
        {
            get { return GetLcdShortString2SoftString(19); }
        }

        public string Datum
        {
            get { return GetLcdShortString2SoftString(20); }
        }
    }

    public class RLBK4UnicodeTexts
    {
        public string[] Texts;

        public RLBK4UnicodeTexts()
        {
            // All 21 entries stay null until Apply runs, so the getters return null before then.
            Texts = new string[21];
        }

        /// <summary>
        /// Clears all 21 strings, then reads 16-bit units. Each zero unit closes the current string
        /// and stores it in the next slot, so consecutive zeros give empty strings: "AB\0\0C\0"
        /// yields "AB", "", "C", and the rest stay empty. Text without a closing zero is dropped,
        /// and anything after the 21st string is ignored.
        /// </summary>
        public void Apply(DataStruct data) // Unicode, Stringende immer 16 Bit 0000
        {
            for (int i = 0; i < 21; i++)
            {
                Texts[i] = "";
            }

            int idx = 0;
            var txt = "";
            // Size / 2 rounds down, so an odd last byte is not read.
            for (var i = 0; i < (data.Size / 2); i++)
            {
                var ch = data.GetUInt16(2 * i);
                if (ch == 0)
                {
                    if (idx < 21)
                    {
                        Texts[idx] = txt;
                        idx++;
                        txt = "";
                    }
                }
                else
                {
                    txt += (char)ch;
                }
            }
        }

        public string Vorschrift
        {
            get { return Texts[0]; }
        }

        public string Pruefart
        {
            get { return Texts[1]; }
        }

        public string Auftraggeber
        {
            get { return Texts[2]; }
        }

        public string Projektleitung
        {
            get { return Texts[3]; }
        }

        public string Auftragnehmer
        {
            get { return Texts[4]; }
        }

        public string Pruefobjekt
        {
            get { return Texts[5]; }
        }

        public string Geraetefuehrer
        {
            get { return Texts[6]; }
        }

        public string Adresse1
        {
            get { return Texts[7]; }
        }

        public string Adresse2
        {
            get { return Texts[8]; }
        }

        public string Ort
        {
            get { return Texts[9]; }
        }

        public string Abschnitt
        {
            get { return Texts[10]; }
        }

        public string Haltungsnummer
        {
            get { return Texts[11]; }
        }

        public string Geraet
        {
            get { return Texts[12]; }
        }

        public string Sonstiges
        {
            get { return Texts[13]; }
        }

        public string Schacht1
        {
            get { return Texts[14]; }
        }

        public string Schacht2
        {
            get { return Texts[15]; }
        }

        public string Richtung
        {
            get { return Texts[16]; }
        }

        public string KanalArt
        {
            get { return Texts[17]; }
        }

        public string Werkstoff
        {
            get { return Texts[18]; }
        }

        public string Rohrform
        {
            get { return Texts[19]; }
        }

        public string Datum
        {
            get { return Texts[20]; }
        }
    }

    /// <summary>
    /// The offsets in the comments follow from the field sizes: 0x08 + 1276 = 1284 = 0x504, where
    /// the ANSI texts begin.
    /// </summary>
    public class ProtocolData
    {
        public int ID;                 // 0x00
        public ushort Optionen;        // 0x04
        public RLBK2Data RLBK2;        // 0x08
        public RLBK4AnsiTexts AnsiTexts;        // 0x504;
        public RLBK4UnicodeTexts UnicodeTexts;          // Der nächste Teil ist dynamisch
     
        public ProtocolData()
        {
            // An ID of -1 marks a protocol that has not been filled yet; the sub-records start at
            // their constructed contents.
            ID = -1;
            Optionen = 0;
            RLBK2 = new RLBK2Data();
            AnsiTexts = new RLBK4AnsiTexts();
            UnicodeTexts = new RLBK4UnicodeTexts();
        }
    }

    public class Adjustment32Data : DeviceStruct
    {
        /// <summary>
        /// 1536 bytes; the widening constructor of Adjustment64Data reads bytes 0 to 1492 of it.
        /// </summary>
        public Adjustment32Data() : base(1536) { }
    }

    public class Adjustment64Data : DeviceStruct
    {
        public Adjustment64Data() : base(2773) { }

        /// <summary>
        /// Widens a 32-bit adjustment record to the 64-bit layout. The first 31 bytes are copied as
        /// is, then 10 channel blocks of 142 source bytes (4 + 136 + 1 + 1) become 270 destination
        /// bytes (4 + 264 + 1 + 1). The extra 128 bytes after each 136-byte block stay zero.
        /// </summary>
        public Adjustment64Data(Adjustment32Data source)
            : base(2773)
        {
            Array.Copy(source.Data, 0x00, Data, 0, 31);
            // The channel blocks start at byte 31 of both records, right after the header copy
            // above, which covers bytes 0 to 30.
            int src_pos = 31;
            int dest_pos = 31;
            for (int chPLM = 0; chPLM < 10; chPLM++)
            {
                SetInt32(dest_pos, source.GetInt32(src_pos));
                src_pos += 4; 
                dest_pos += 4;

                Array.Copy(source.Data, src_pos, Data, dest_pos, 136);
                src_pos += 136; 
                // The destination moves on by 264, not 136, so the 128 bytes after the copied 136
                // of each 64-bit channel block keep the zeros from the constructor.
                dest_pos += 264;
                
                Data[dest_pos] = source.Data[src_pos];
                src_pos++;
                dest_pos++;

                Data[dest_pos] = source.Data[src_pos];
                src_pos++;
                dest_pos++;
            }
            // After 10 blocks the source position is 31 + 10*142 = 1451 and the destination
            // position is 31 + 10*270 = 2731. The tail is copied from the fixed offsets 1451 and
            // 2731, and 2731 + 42 = 2773 fills the record exactly.
            Array.Copy(source.Data, 1451, Data, 2731, 42);
        }

        /// <summary>
        /// Returns the given object, or a new SensorData when it is null; no bytes of Data are
        /// written into it.
        /// </summary>
        public NORDELIX.DL.Adjustment.SensorData ConvertTo(NORDELIX.DL.Adjustment.SensorData adjustment)
        {
            if (adjustment == null) adjustment = new NORDELIX.DL.Adjustment.SensorData();

            return adjustment;
        }
    }

    /// <summary>
    /// Has no fields or methods beyond an empty constructor.
    /// </summary>
    public class Assistant
    {
        public Assistant()
        {
        }
    }
}

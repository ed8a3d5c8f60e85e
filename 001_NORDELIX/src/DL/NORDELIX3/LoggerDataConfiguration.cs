/*
 * Maps a 1024-byte device block onto typed properties for a logger's configuration: texts, LCD
 * settings, measurement types and intervals, battery data, a password, a main-device ID and
 * current limits. Every property reads and writes fixed byte offsets of the shared Data buffer,
 * either directly or through DeviceStruct's typed accessors. Properties are independent only
 * because their byte ranges do not overlap, so each offset must match the device layout exactly.
 * The password is split over two ranges with other fields between them.
 */
using System;
using NORDELIX.Sys;

namespace NORDELIX.DL.NORDELIX3
{
    /// <summary>
    /// Konfiguration Datenstruktur
    /// </summary>
    public class LoggerDataConfiguration : DeviceStruct
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public LoggerDataConfiguration() : base(1024) { }

        /// <summary>
        /// Langtext
        /// </summary>
        public string LongText
        {
            // Reads up to 256 two-byte characters at offsets 0, 2, …, 510 and stops at the first
            // zero character; a text that fills all 256 slots has no terminator and is returned
            // whole.
            get
            {
                string RetVal = "";
                for (int i = 0; i < 256; i++)
                {
                    char Chr = GetChar(2 * i);
                    if (Chr == 0) break;
                    RetVal += Chr.ToString();
                }
                return RetVal;
            }
            set
            {
                // Null and empty both give n = 0, so the whole field is zero-filled; longer texts
                // are cut to 256 characters.
                int n = string.IsNullOrEmpty(value) ? 0 : Math.Min(256, value.Length);
                for (int i = 0; i < n; i++) SetChar(2 * i, value[i]);
                // Zero-filling the remaining slots keeps a shorter new text from leaving a tail of
                // the old one; for example, "AB" written over "ABCD" leaves A, B and then zeros.
                for (int i = n; i < 256; i++) SetChar(2 * i, (char)0);
            }
        }

        /// <summary>
        /// Kurztext
        /// </summary>
        public string ShortText
        {
            // Uses the same scheme as LongText, but for 64 characters starting at byte 512, so the
            // text fills bytes 512 to 639 and ends just before DevAddress at 640.
            get
            {
                string RetVal = "";
                for (int i = 0; i < 64; i++)
                {
                    char Chr = GetChar(2 * i + 512);
                    if (Chr == 0) break;
                    RetVal += Chr.ToString();
                }
                return RetVal;
            }
            set
            {
                int n = string.IsNullOrEmpty(value) ? 0 : Math.Min(64, value.Length);
                for (int i = 0; i < n; i++) SetChar(2 * i + 512, value[i]);
                for (int i = n; i < 64; i++) SetChar(2 * i + 512, (char)0);
            }
        }

        /// <summary>
        /// Gerätenummer (ab 1.66)
        /// </summary>
        public byte DevAddress
        {
            get { return Data[640]; }
            set { Data[640] = value; }
        }

        /// <summary>
        /// Messwert-Typ 1
        /// </summary>
        public byte Iv1Type
        {
            get { return Data[641]; }
            set { Data[641] = value; }
        }

        /// <summary>
        /// Messwert-Typ 2
        /// </summary>
        public byte Iv2Type
        {
            get { return Data[642]; }
            set { Data[642] = value; }
        }

        /// <summary>
        /// Messwert-Typ 3
        /// </summary>
        public byte Iv3Type
        {
            get { return Data[643]; }
            set { Data[643] = value; }
        }

        /// <summary>
        /// Interval K1
        /// </summary>
        public Int64 Interval1
        {
            // Interval1, Interval2 and Interval3 take consecutive eight-byte slots at 644, 652 and
            // 660, directly followed by BatteryDate at 668.
            get { return GetInt64(644); }
            set { SetInt64(644, value); }
        }

        /// <summary>
        /// Interval K2
        /// </summary>
        public Int64 Interval2
        {
            get { return GetInt64(652); }
            set { SetInt64(652, value); }
        }

        /// <summary>
        /// Interval K3
        /// </summary>
        public Int64 Interval3
        {
            get { return GetInt64(660); }
            set { SetInt64(660, value); }
        }

        /// <summary>
        /// Batteriewechseldatum
        /// </summary>
        public DateTime BatteryDate
        {
            // The date is kept as an eight-byte double at 668 to 675, and both directions go
            // through the Sys.Core conversion helpers.
            get { return Sys.Core.OADateToDate(GetDouble(668)); }
            set { SetDouble(668, Sys.Core.DateToOADate(value)); }
        }

        /// <summary>
        /// LCD Steuerung
        /// </summary>
        public LcdFlag LcdFlags
        {
            // The LCD fields share bytes 676 to 680: flags, contrast and info line are single
            // bytes and the on-time is a two-byte value, and the int setters pass through the
            // Sys.Core range helpers before storing.
            get { return (LcdFlag)Data[676]; }
            set { Data[676] = (byte)value; }
        }

        /// <summary>
        /// LCD Kontrast
        /// </summary>
        public int LcdContrast
        {
            get { return (int)Data[677]; }
            set { Data[677] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// LCD Beleuchtung
        /// </summary>
        public int LcdOnTime
        {
            get { return (int)GetUInt16(678); }
            set { SetUInt16(678, Sys.Core.RangeWord(value)); }
        }

        /// <summary>
        /// LCD Infozeile
        /// </summary>
        public int LcdInfoLine
        {
            get { return (int)Data[680]; }
            set { Data[680] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Messwertverlauf geben
        /// </summary>
        public PropertyFlag Available
        {
            // Available, Enabled and Available2 are one byte each at 681, 682 and 683, cast
            // directly to and from PropertyFlag.
            get { return (PropertyFlag)Data[681]; }
            set { Data[681] = (byte)value; }
        }

        /// <summary>
        /// Messwertverlauf an
        /// </summary>
        public PropertyFlag Enabled
        {
            get { return (PropertyFlag)Data[682]; }
            set { Data[682] = (byte)value; }
        }

        /// <summary>
        /// Messwertverlauf löschen geben
        /// </summary>
        public PropertyFlag Available2
        {
            get { return (PropertyFlag)Data[683]; }
            set { Data[683] = (byte)value; }
        }

        /// <summary>
        /// Passwort
        /// </summary>
        public string Passwort
        {
            // Reads single-byte characters first from 684 to 691 and then continues at 726 to 781,
            // stopping at the first zero byte, so the two ranges form one text of at most 64
            // characters; the bytes between them hold other fields such as BatteryCapacity at 694.
            get
            {
                string Text = "";
                int i;
                for (i = 684; i < 692; i++)
                {
                    if (Data[i] == 0) return Text;
                    Text += ((char)Data[i]).ToString();
                }
                for (i = 726; i < 782; i++)
                {
                    if (Data[i] == 0) return Text;
                    Text += ((char)Data[i]).ToString();
                }
                return Text;
            }
            set
            {
                // Both ranges are cleared first, so a shorter or null password leaves nothing of
                // the previous one.
                for (int i = 684; i < 692; i++) Data[i] = 0;
                for (int i = 726; i < 782; i++) Data[i] = 0;
                if (!string.IsNullOrEmpty(value))
                {
                    // Characters 0 to 7 go to 684 to 691 and characters 8 to 63 go to 726 to 781;
                    // anything past 64 is dropped. Each char is cast to a byte, keeping only its
                    // low eight bits. For example, "abcdefghij" stores "abcdefgh" at 684 and "ij"
                    // at 726 and 727.
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (i < 8) Data[684 + i] = (byte)value[i];
                        else if (i < 64) Data[726 + i - 8] = (byte)value[i];
                    }
                }
            }
        }

        /// <summary>
        /// Batteriekapazität
        /// </summary>
        public int BatteryCapacity
        {
            get { return (int)GetUInt16(694); }
            set { SetUInt16(694, Sys.Core.RangeWord(value)); }
        }

        /// <summary>
        /// Impulsdauer
        /// </summary>
        public double ImpulseWidth
        {
            get { return GetDouble(696); }
            set { SetDouble(696, value); }
        }

        /// <summary>
        /// Master-ID
        /// </summary>
        public LoggerID MainDevice
        {
            // The ID is assembled from two four-byte integers, the source at 704 and the number at
            // 708. Each read builds a new LoggerID, so changing the returned object writes nothing
            // back.
            get { return new LoggerID() { Source = (LoggerSource)GetInt32(704), ID = GetInt32(708) }; }
            set { SetInt32(704, (int)value.Source); SetInt32(708, value.ID); }
        }

        /// <summary>
        /// Integer
        /// </summary>
        public ushort ImaxStandby
        {
            // The six current limits, ImaxStandby to ImaxImpulse, are consecutive two-byte values
            // from 712 to 723, followed by BatteryLimit at 724.
            get { return GetUInt16(712); }
            set { SetUInt16(712, value); }
        }

        /// <summary>
        /// Integer
        /// </summary>
        public ushort ImaxRS232
        {
            get { return GetUInt16(714); }
            set { SetUInt16(714, value); }
        }

        /// <summary>
        /// Integer
        /// </summary>
        public ushort ImaxLCD
        {
            get { return GetUInt16(716); }
            set { SetUInt16(716, value); }
        }

        /// <summary>
        /// Integer
        /// </summary>
        public ushort ImaxAnalog
        {
            get { return GetUInt16(718); }
            set { SetUInt16(718, value); }
        }

        /// <summary>
        /// Integer
        /// </summary>
        public ushort ImaxDigital
        {
            get { return GetUInt16(720); }
            set { SetUInt16(720, value); }
        }

        /// <summary>
        /// Integer
        /// </summary>
        public ushort ImaxImpulse
        {
            get { return GetUInt16(722); }
            set { SetUInt16(722, value); }
        }

        /// <summary>
        /// Batterieschwelle
        /// </summary>
        public int BatteryLimit
        {
            get { return (int)GetUInt16(724); }
            set { SetUInt16(724, Sys.Core.RangeWord(value)); }
        }

    }
}

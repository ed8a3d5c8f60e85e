namespace NORDELIX.DL.NORDELIX3
{
    /// <summary>
    /// Gerätekanalparameter
    /// </summary>
    public class ChannelParameterData : DeviceStruct
    {
        /// <summary>
        /// Neues Gerätekanalobjekt anlegen
        /// </summary>
        public ChannelParameterData() : base(0x100)
        {
            // A fresh parameter block is marked with offset -1, stored as a 16-bit value at 0xB2.
            // An all-zero buffer would otherwise read as offset 0.
            OffsetImGeraet = -1;
        }

        /// <summary>
        /// Original Gerätedaten
        /// </summary>
        public byte[] Original
        {
            // Bytes 4 to 0x43 hold a copy of the raw device data. The first 4 bytes of the block
            // are outside this range.
            get { var r = new byte[64]; System.Array.Copy(Data, 4, r, 0, 64); return r; }
            // Input longer than 64 bytes is truncated. Shorter input overwrites only its own
            // length and leaves the remaining bytes unchanged.
            set { System.Array.Copy(value, 0, Data, 4, System.Math.Min(value.Length, 64)); }
        }

        /// <summary>
        /// Kompaktfaktor zum Berechnen des Wobbeindex in kJ/m³
        /// </summary>
        /// <remarks>
        /// Der eingetragene Wert muss durch das Kompaktkehrwert geteilt werden, wenn der Kompaktfaktor aus dem Gerät ausgelesen wird.
        /// </remarks>
        public double Kompaktfaktor
        {
            // This is an 8-byte double at 0x44, directly after the 64-byte original data area that
            // ends at 0x43.
            get { return GetDouble(0x44); }
            set { SetDouble(0x44, value); }
        }

        /// <summary>
        /// Kehrwert des Kompaktfaktors
        /// </summary>
        public int Kompaktkehrwert
        {
            // This is a single byte, so values are stored clamped by RangeByte and read back as 0
            // to 255.
            get { return Data[0x4C]; }
            set { Data[0x4C] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// EInschaltpegel für Kompaktgerät
        /// </summary>
        public double Einschaltpegel
        {
            get { return GetDouble(0x78); }
            set { SetDouble(0x78, value); }
        }

        /// <summary>
        /// Kanal ist in Verwendung
        /// </summary>
        public bool Belegt
        {
            // Any non-zero byte reads as true, while the setter only ever writes 0 or 1.
            get { return Data[0x80] > 0; }
            set { Data[0x80] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Kanal ist geschützt (Default-Belegung oder berechnet oder Spezialkanal)
        /// </summary>
        public bool Geschuetzt
        {
            get { return Data[0x81] > 0; }
            set { Data[0x81] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Kanaltyp (NORDELIX oder PWD) (TDeviceChannelType)
        /// </summary>
        public DeviceChannelType Typ
        {
            get { return (DeviceChannelType)Data[0x82]; }
            set { Data[0x82] = (byte)value; }
        }

        /// <summary>
        /// Kabelleitungslänge (m)
        /// </summary>
        public int Laenge
        {
            get { return Data[0x83]; }
            set { Data[0x83] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Anströmungsbedingung (TalqCommandFlowConditionNumber)
        /// </summary>
        public int Kopplung
        {
            get { return Data[0x84]; }
            set { Data[0x84] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Kommastellen der Messwerte.
        /// </summary>
        public int KommasMB
        {
            get { return Data[0x85]; }
            set { Data[0x85] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Kommastellen der Anzeigewerte.
        /// </summary>
        public int KommasAB
        {
            get { return Data[0x86]; }
            set { Data[0x86] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Auflösung des ADU in Bit.
        /// </summary>
        public int BitAufloesung
        {
            get { return Data[0x87]; }
            set { Data[0x87] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Auflösung des ADU 24-Bit-Wert.
        /// </summary>
        public uint AduAufloesung
        {
            // This is a 32-bit value at 0x88 to 0x8B, directly followed by Position at 0x8C.
            get { return GetUInt32(0x88); }
            set { SetUInt32(0x88, value); }
        }

        /// <summary>
        /// Position des Sensors/der Quelle im Geräte-Gehäuse (in der Reihenfolge der Benutzung).
        /// </summary>
        public int Position
        {
            get { return GetInt32(0x8C); }
            set { SetInt32(0x8C, value); }
        }

        /// <summary>
        /// Messbereichanfang.
        /// </summary>
        public double MBA
        {
            // The four range limits are consecutive 8-byte doubles at 0x90, 0x98, 0xA0 and 0xA8,
            // ending at 0xAF.
            get { return GetDouble(0x90); }
            set { SetDouble(0x90, value); }
        }

        /// <summary>
        /// Messbereichende.
        /// </summary>
        public double MBE
        {
            get { return GetDouble(0x98); }
            set { SetDouble(0x98, value); }
        }

        /// <summary>
        /// Anzeigebereichanfang.
        /// </summary>
        public double ABA
        {
            get { return GetDouble(0xa0); }
            set { SetDouble(0xA0, value); }
        }

        /// <summary>
        /// Anzeigebereichende.
        /// </summary>
        public double ABE
        {
            get { return GetDouble(0xa8); }
            set { SetDouble(0xA8, value); }
        }

        /// <summary>
        /// Kanalnummer im Gerät  (zweifach verkettete Liste).
        /// </summary>
        public int NummerImGeraet
        {
            get { return GetInt16(0xb0); }
            // The value is clamped to the 16-bit signed range before it is written. Reading it
            // back may therefore differ from what was assigned.
            set { SetInt16(0xB0, Sys.Core.RangeShort(value)); }
        }

        /// <summary>
        /// Offset des Kanals im Geräte-Block im Gerät
        /// </summary>
        public int OffsetImGeraet
        {
            get { return GetInt16(0xb2); }
            // This is the same signed 16-bit slot that the constructor sets to -1 as its initial
            // value.
            set { SetInt16(0xB2, Sys.Core.RangeShort(value)); }
        }

        /// <summary>
        /// Zweiter Typ für Kompaktgeräte und Sensorkanäle mit mehreren physikalischen Messgrößen.
        /// </summary>
        public int Sensortyp2
        {
            get { return Data[0xb4]; }
            set { Data[0xB4] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Quellennummer (fortlaufend von 1 bis n). Bei den virtuellen Geräten aufsteigend ist der Wert 0 gültig. Ab 100 sind die virtuellen Geräte auf dem Gerätecontroller.
        /// </summary>
        public int Quellennummer
        {
            get { return Data[0xb5]; }
            set { Data[0xB5] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Art der Berechnung im Gerät (fortlaufend von 1 bis n(1, 2, 3, 4 für e1-e4)
        /// </summary>
        public int Berechnungsart
        {
            get { return Data[0xb6]; }
            set { Data[0xB6] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Berechnungsquelle 1 (1 bis n) Kanal des Gerätes im Gerätecontroller.
        /// </summary>
        public int Berechnungsquelle1
        {
            get { return Data[0xb7]; }
            set { Data[0xB7] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Berechnungsquelle 2 (1 bis n) Kanal des Gerätes im Gerätecontroller.
        /// </summary>
        public int Berechnungsquelle2
        {
            get { return Data[0xb8]; }
            set { Data[0xB8] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Berechnungsquelle 3 (1 bis n) Kanal des Gerätes im Gerätecontroller.
        /// </summary>
        public int Berechnungsquelle3
        {
            get { return Data[0xb9]; }
            set { Data[0xB9] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Adresse des externen Gerätes im NORDELIX.
        /// </summary>
        public int ExterneAdresse
        {
            get { return Data[0xba]; }
            set { Data[0xBA] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Typ des externen Anzeigegerätes AG (Theenhaus = 1, CBM3010 = 10, TC-1 = 12).
        /// </summary>
        public int ExternerTyp
        {
            get { return Data[0xbb]; }
            set { Data[0xBB] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Kanalnummer des externen Anzeigegerätes AG (benutzt bei Theenhaus = Register).
        /// </summary>
        public int ExternesRegister
        {
            get { return GetUInt16(0xbc); }
            // This is an unsigned 16-bit field, so values are clamped by RangeWord instead of
            // RangeShort.
            set { SetUInt16(0xBC, Sys.Core.RangeWord(value)); }
        }

        /// <summary>
        /// Kennlinienart (sichtbare Eigenschaft).
        /// </summary>
        public int Kennlinienart
        {
            get { return Data[0xbe]; }
            set { Data[0xBE] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Abfrageart (sichtbare Eigenschaft).
        /// </summary>
        public int Abfrageart
        {
            get { return Data[0xbf]; }
            set { Data[0xBF] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Multiplikator (sichtbare Eigenschaft).
        /// </summary>
        public int Multiplikator
        {
            get { return Data[0xc0]; }
            set { Data[0xC0] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Zeitbasis (sichtbare Eigenschaft).
        /// </summary>
        public int Zeitbasis
        {
            get { return Data[0xc1]; }
            set { Data[0xC1] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Spezialschalter für Feinluft-Infrarot-Detektoren, Fehlerfrequenz bei Switch-Elementen und Tastaturspeicherort bei ESC-Elementen.
        /// </summary>
        public ushort Spezial1
        {
            // The raw 16-bit value is written without clamping, because the property type already
            // matches the field width.
            get { return GetUInt16(0xc2); }
            set { SetUInt16(0xC2, value); }
        }

        /// <summary>
        /// Kalibrieroffset bei Spurenmessgeräten
        /// </summary>
        public int Kalibrieroffset
        {
            get { return GetInt16(0xc4); }
            // This is a signed 16-bit value at 0xC4 to 0xC5, clamped on write.
            set { SetInt16(0xC4, Sys.Core.RangeShort(value)); }
        }

        /// <summary>
        /// Impulstyp (Eigenschaft für Zählkanal).
        /// </summary>
        public int Impulstyp
        {
            get { return Data[0xc6]; }
            set { Data[0xC6] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Frequenz (Eigenschaft für Zählkanal).
        /// </summary>
        public int Frequenz
        {
            get { return Data[0xc7]; }
            set { Data[0xC7] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Port ist Analogport (analoge Spannung wird gemessen)
        /// </summary>
        public bool Analogport
        {
            get { return Data[0xc8] > 0; }
            set { Data[0xC8] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Port ist mathematische Verknüfung
        /// </summary>
        public bool Berechnet
        {
            get { return Data[0xc9] > 0; }
            set { Data[0xC9] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Der Wert auf diesem Kanal darf auf Null gesetzt werden
        /// </summary>
        public bool NullsetzenErlaubt
        {
            get { return Data[0xca] > 0; }
            set { Data[0xCA] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Der Messbereich startet bei Null
        /// </summary>
        public bool LiveZeroSignal
        {
            get { return Data[0xcb] > 0; }
            set { Data[0xCB] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Grundeinheit für die Messgröße
        /// </summary>
        public int Werteart
        {
            get { return Data[0xcc]; }
            set { Data[0xCC] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Die Pulse, welche der Zähler aus der Messfrequenz  gewinnt
        /// </summary>
        public uint Impulszaehler
        {
            // From 0xCD onwards the fields follow each other without padding. The four counters
            // sit at 0xCD, 0xD1, 0xD5 and 0xD9, each 4 bytes wide.
            get { return GetUInt32(0xcd); }
            set { SetUInt32(0xCD, value); }
        }

        /// <summary>
        /// Die Messung, welche diese Pulse ergeben haben
        /// </summary>
        public uint Impulsnenner
        {
            get { return GetUInt32(0xd1); }
            set { SetUInt32(0xD1, value); }
        }

        /// <summary>
        /// Die Pulse, welche die Menge des gezählten Volumenstroms(Eigenschaft für Zählkanal) beschreiben
        /// </summary>
        public uint Durchflusszaehler
        {
            get { return GetUInt32(0xd5); }
            set { SetUInt32(0xD5, value); }
        }

        /// <summary>
        /// Die Messung, die diese Pulse ergeben hat
        /// </summary>
        public uint Durchflussnenner
        {
            get { return GetUInt32(0xd9); }
            set { SetUInt32(0xD9, value); }
        }

        /// <summary>
        /// Schwellwert 1
        /// </summary>
        public double Schwellwert1
        {
            // This is an unaligned double at 0xDD to 0xE4, followed by its active, type and event
            // bytes at 0xE5 to 0xE7.
            get { return GetDouble(0xdd); }
            set { SetDouble(0xDD, value); }
        }

        /// <summary>
        /// Schwellwert ist aktiv
        /// </summary>
        public bool Schwellwert1Aktiv
        {
            get { return Data[0xe5] > 0; }
            set { Data[0xE5] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Typ des Schwellwertes
        /// </summary>
        public int Schwellwert1Typ
        {
            get { return Data[0xe6]; }
            set { Data[0xE6] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Ereignis bei Unter- oder Überschreitung
        /// </summary>
        public int Schwellwert1Ereignis
        {
            get { return Data[0xe7]; }
            set { Data[0xE7] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Schwellwert 2
        /// </summary>
        public double Schwellwert2
        {
            // The second threshold repeats the same 8+1+1+1 byte pattern at 0xE8 to 0xF2.
            get { return GetDouble(0xe8); }
            set { SetDouble(0xE8, value); }
        }

        /// <summary>
        /// Schwellwert ist aktiv
        /// </summary>
        public bool Schwellwert2Aktiv
        {
            get { return Data[0xf0] > 0; }
            set { Data[0xF0] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Typ des Schwellwertes
        /// </summary>
        public int Schwellwert2Typ
        {
            get { return Data[0xf1]; }
            set { Data[0xF1] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Ereignis bei Unter- oder Überschreitung
        /// </summary>
        public int Schwellwert2Ereignis
        {
            get { return Data[0xf2]; }
            set { Data[0xF2] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Hysterese
        /// </summary>
        public double Hysterese
        {
            // This 8-byte double occupies 0xF3 to 0xFA. Digital at 0xFB is the last field used
            // within the 0x100-byte block.
            get { return GetDouble(0xf3); }
            set { SetDouble(0xF3, value); }
        }

        /// <summary>
        /// Port ist digital (für Statussignal)
        /// </summary>
        public bool Digital
        {
            get { return Data[0xfb] > 0; }
            set { Data[0xFB] = (byte)(value ? 0x01 : 0x00); }
        }
    }
}

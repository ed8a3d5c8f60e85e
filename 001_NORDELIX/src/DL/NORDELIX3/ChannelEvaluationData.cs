namespace NORDELIX.DL.NORDELIX3
{
    /// <summary>
    /// Auswertungsparameter eines Kanals
    /// </summary>
    public class ChannelEvaluationData : DeviceStruct
    {
        /// <summary>
        /// Neues Kanalauswertungsobjekt anlegen
        /// </summary>
        public ChannelEvaluationData() : base(0x100)
        {
        }

        /// <summary>
        /// Kanalname.
        /// </summary>
        public string Name
        {
            // The name takes up 0x40 bytes as Unicode text at offset 0. The boolean flags start at
            // 0x80.
            get { return GetUnicodeText(0, 0x40); }
            set { SetUnicodeText(0, 0x40, value, false); }
        }

        /// <summary>
        /// Max-Wert ist unbekannt
        /// </summary>
        public bool UnbekanntesMax
        {
            get { return Data[0x80] > 0; }
            set { Data[0x80] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Min-Wert ist unbekannt
        /// </summary>
        public bool UnbekanntesMin
        {
            get { return Data[0x81] > 0; }
            set { Data[0x81] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Gezeichnet auf linker Achse 1
        /// </summary>
        public bool GezeichnetL1
        {
            get { return Data[0x82] > 0; }
            set { Data[0x82] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Gezeichnet auf linker Achse 2
        /// </summary>
        public bool GezeichnetL2
        {
            get { return Data[0x83] > 0; }
            set { Data[0x83] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Gezeichnet auf rechter Achse 1
        /// </summary>
        public bool GezeichnetR1
        {
            get { return Data[0x84] > 0; }
            set { Data[0x84] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Gezeichnet auf rechter Achse 2
        /// </summary>
        public bool GezeichnetR2
        {
            get { return Data[0x85] > 0; }
            set { Data[0x85] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Ist Differenz in grafischer Anzeige
        /// </summary>
        public bool IstDifferenz
        {
            get { return Data[0x86] > 0; }
            set { Data[0x86] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Ist Dummy-Channel
        /// </summary>
        public bool IstDummy
        {
            get { return Data[0x87] > 0; }
            set { Data[0x87] = (byte)(value ? 0x01 : 0x00); }
        }

        /// <summary>
        /// Wertformatstring für Zahl mit 7-Bit-Ansi-Zeichen codiert.
        /// </summary>
        public string Wertformatstring
        {
            // This is a 14-byte ANSI field at 0x88 to 0x95. Longer format strings must fit within
            // these 14 bytes.
            get { return GetAnsiText(0x88, 14); }
            set { SetAnsiText(0x88, 14, value); }
        }

        /// <summary>
        /// Infomodus (TInfoMode)
        /// </summary>
        public byte Infomodus
        {
            get { return Data[0x96]; }
            set { Data[0x96] = value; }
        }

        /// <summary>
        /// Wertebereichanfang.
        /// </summary>
        public double WBA
        {
            // From 0x97 onwards the doubles are packed unaligned: range start, range end, minimum,
            // maximum, medial value and delta occupy 0x97 to 0xC6.
            get { return GetDouble(0x97); }
            set { SetDouble(0x97, value); }
        }

        /// <summary>
        /// Wertebereichende.
        /// </summary>
        public double WBE
        {
            get { return GetDouble(0x9F); }
            set { SetDouble(0x9F, value); }
        }

        /// <summary>
        /// Minimalwert.
        /// </summary>
        public double Minimalwert
        {
            get { return GetDouble(0xA7); }
            set { SetDouble(0xA7, value); }
        }

        /// <summary>
        /// Maximalwert.
        /// </summary>
        public double Maximalwert
        {
            get { return GetDouble(0xAF); }
            set { SetDouble(0xAF, value); }
        }

        /// <summary>
        /// Medialwert.
        /// </summary>
        public double Medialwert
        {
            get { return GetDouble(0xB7); }
            set { SetDouble(0xB7, value); }
        }

        /// <summary>
        /// Deltawert.
        /// </summary>
        public double Deltawert
        {
            get { return GetDouble(0xBF); }
            set { SetDouble(0xBF, value); }
        }

        /// <summary>
        /// Spaltenbreite
        /// </summary>
        public int Spaltenbreite
        {
            // This is a 32-bit value at 0xC7. Together with Farbe at 0xCB it ends before the
            // single display-mode byte at 0xCF.
            get { return GetInt32(0xC7); }
            set { SetInt32(0xC7, value); }
        }

        /// <summary>
        /// Farbe
        /// </summary>
        public int Farbe
        {
            get { return GetInt32(0xCB); }
            set { SetInt32(0xCB, value); }
        }

        /// <summary>
        /// Wertedarstellung: (0 = als gebrochene Zahl, 1 = als hexdezimale Zahl, 2 = als Statusdarstellung)
        /// </summary>
        public int Wertdarstellung
        {
            // Only the codes 0, 1 and 2 are meaning-bearing, as the summary lists. The byte itself
            // accepts any clamped value from 0 to 255.
            get { return Data[0xCF]; }
            set { Data[0xCF] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Kommastellen der Messwerte.
        /// </summary>
        public int Kommas
        {
            get { return Data[0xD0]; }
            set { Data[0xD0] = Sys.Core.RangeByte(value); }
        }

        /// <summary>
        /// Hilfswert 1
        /// </summary>
        public double Hilfswert1
        {
            // The two auxiliary doubles at 0xD1 and 0xD9 are each followed by an option byte, at
            // 0xE1 and 0xE2.
            get { return GetDouble(0xD1); }
            set { SetDouble(0xD1, value); }
        }

        /// <summary>
        /// Hilfswert 2
        /// </summary>
        public double Hilfswert2
        {
            get { return GetDouble(0xD9); }
            set { SetDouble(0xD9, value); }
        }

        /// <summary>
        /// Hilfswertoption 1
        /// </summary>
        public byte Hilfswertoptionen1
        {
            get { return Data[0xE1]; }
            set { Data[0xE1] = value; }
        }

        /// <summary>
        /// Hilfswertoption 2
        /// </summary>
        public byte Hilfswertoptionen2
        {
            get { return Data[0xE2]; }
            set { Data[0xE2] = value; }
        }

        /// <summary>
        /// Momentanknopf am Kanal
        /// </summary>
        public int Momentanknopf
        {
            // This is a signed single byte, so -1, the value ConvertFrom writes, is stored as it
            // is and not clamped to 0.
            get { return GetInt8(0xE3); }
            set { SetInt8(0xE3, Sys.Core.RangeInt8(value)); }
        }

        /// <summary>
        /// Knopf für Alarmdarstellung am Kanal
        /// </summary>
        public uint Alarmoptionen
        {
            get { return GetUInt32(0xE4); }
            set { SetUInt32(0xE4, value); }
        }

        /// <summary>
        /// Restzeit des Alarms
        /// </summary>
        public long Alarmzeit
        {
            // This is a 64-bit value at 0xE8 to 0xEF.
            get { return GetInt64(0xE8); }
            set { SetInt64(0xE8, value); }
        }

        /// <summary>
        /// Glättung (Anzahl der Messungen) in diesem Kanal
        /// </summary>
        public uint Glaettung
        {
            get { return GetUInt32(0xF0); }
            set { SetUInt32(0xF0, value); }
        }

        /// <summary>
        /// Farbe des Alarms
        /// </summary>
        public int Alarmfarbe
        {
            // This is the last field of the block and occupies 0xF4 to 0xF7.
            get { return GetInt32(0xF4); }
            set { SetInt32(0xF4, value); }
        }
    }
}

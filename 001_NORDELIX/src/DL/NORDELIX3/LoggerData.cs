namespace NORDELIX.DL.NORDELIX3
{
    /// <summary>
    /// Allgemeine Datenstruktur mit eigenen Buffer
    /// </summary>
    public class LoggerData : DeviceStruct
    {
        /// <summary>
        /// Aktuelle Version des NORDELIX Datenformates
        /// </summary>
        public const int CurrentDataVersion = 4;

        /// <summary>
        /// Anfang Logger Software Block
        /// </summary>
        public const int SoftwareStartindex = 0x0;

        /// <summary>
        /// Anfang Logger Header Block.
        /// </summary>
        public const int HeaderStartindex = 0x80;

        /// <summary>
        /// Anfang Logger Variables Block.
        /// </summary>
        public const int VariablesStartindex = 0x100;

        /// <summary>
        /// Anfang Logger Channels Block.
        /// </summary>
        public const int ChannelsStartindex = 0x180;

        /// <summary>
        /// Anfang Logger Configuration Block.
        /// </summary>
        public const int ConfigurationStartindex = 0x200;

        /// <summary>
        /// Anfang Logger Evaluation Block.
        /// </summary>
        public const int EvaluationStartindex = 0x600;

        /// <summary>
        /// Anfang Logger Extension Block.
        /// </summary>
        public const int ExtensionStartindex = 0xA00;

        /// <summary>
        /// Neues Gerätedatenobjekt anlegen
        /// </summary>
        public LoggerData() : base(0xC00)
        {
        }

        /// <summary>
        /// Daten der Software im Datenblock
        /// </summary>
        public LoggerDataSoftware Software
        {
            // The getter returns a copy, so changes to the returned object reach this buffer only
            // when it is assigned back through the setter.
            get { var r = new LoggerDataSoftware(); System.Array.Copy(Data, 0, r.Data, 0, r.Size); return r; }
            // The setter copies value.Size bytes starting at index 0. The software block therefore
            // ends where the header block begins only while that size stays within 0x80.
            set { System.Array.Copy(value.Data, 0, Data, 0, value.Size); }
        }

        /// <summary>
        /// Daten des Headers im Datenblock
        /// </summary>
        public LoggerDataHeader Header
        {
            // The header is read as a copy from offset 0x80, so editing the returned object leaves
            // this buffer unchanged until it is assigned back.
            get { var r = new LoggerDataHeader(); System.Array.Copy(Data, HeaderStartindex, r.Data, 0, r.Size); return r; }
            // The copy length comes from the assigned object's Size, not from the gap to the next
            // start index. A larger block would overwrite the variables block at 0x100.
            set { System.Array.Copy(value.Data, 0, Data, HeaderStartindex, value.Size); }
        }

        /// <summary>
        /// Daten der Variablen im Datenblock
        /// </summary>
        public LoggerDataVariables Variables
        {
            // The variables block is copied out from offset 0x100, with room for 0x80 bytes before
            // the channels block.
            get { var r = new LoggerDataVariables(); System.Array.Copy(Data, VariablesStartindex, r.Data, 0, r.Size); return r; }
            set { System.Array.Copy(value.Data, 0, Data, VariablesStartindex, value.Size); }
        }

        /// <summary>
        /// Daten der Kanaldesignationen im Datenblock
        /// </summary>
        public LoggerDataChannels Channels
        {
            // The channels block is copied out from offset 0x180, with room for 0x80 bytes before
            // the configuration block at 0x200.
            get { var r = new LoggerDataChannels(); System.Array.Copy(Data, ChannelsStartindex, r.Data, 0, r.Size); return r; }
            set { System.Array.Copy(value.Data, 0, Data, ChannelsStartindex, value.Size); }
        }

        /// <summary>
        /// Daten der Konfiguration im Datenblock
        /// </summary>
        public LoggerDataConfiguration Configuration
        {
            // The configuration block runs from offset 0x200 and has room for 0x400 bytes before
            // the evaluation block at 0x600.
            get { var r = new LoggerDataConfiguration(); System.Array.Copy(Data, ConfigurationStartindex, r.Data, 0, r.Size); return r; }
            set { System.Array.Copy(value.Data, 0, Data, ConfigurationStartindex, value.Size); }
        }

        /// <summary>
        /// Daten des Auswertung im Datenblock
        /// </summary>
        public LoggerDataEvaluation Evaluation
        {
            // The evaluation block runs from offset 0x600 and has room for 0x400 bytes before the
            // extension block at 0xA00.
            get { var r = new LoggerDataEvaluation(); System.Array.Copy(Data, EvaluationStartindex, r.Data, 0, r.Size); return r; }
            set { System.Array.Copy(value.Data, 0, Data, EvaluationStartindex, value.Size); }
        }

        /// <summary>
        /// Daten der Erweiterung im Datenblock
        /// </summary>
        public LoggerDataExtension Extension
        {
            // The extension block starts at 0xA00 and is the last block. The buffer is 0xC00
            // bytes, which leaves 0x200 bytes for it.
            get { var r = new LoggerDataExtension(); System.Array.Copy(Data, ExtensionStartindex, r.Data, 0, r.Size); return r; }
            set { System.Array.Copy(value.Data, 0, Data, ExtensionStartindex, value.Size); }
        }

        /// <summary>
        /// Gerätetyp
        /// </summary>
        public DeviceClass DevClass
        {
            // This is the first byte of the header block, so it is the same byte that Header
            // exposes at index 0. Writing either one changes the other.
            get { return (DeviceClass)Data[HeaderStartindex]; }
            set { Data[HeaderStartindex] = (byte)value; }
        }
    }
}

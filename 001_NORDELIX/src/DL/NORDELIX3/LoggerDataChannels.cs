using NORDELIX.Sys;

namespace NORDELIX.DL.NORDELIX3
{
    /// <summary>
    /// Kanal Datenstruktur
    /// </summary>
    public class LoggerDataChannels : DeviceStruct
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public LoggerDataChannels() : base(128) { }

        /// <summary>
        /// Anzahl der Kanäle
        /// </summary>
        public ushort ChannelCount
        {
            // All six counts are 16-bit values packed in bytes 0..11; values above 65535 cannot be
            // stored.
            get { return GetUInt16(0); }
            set { SetUInt16(0, value); }
        }

        /// <summary>
        /// Länge Messdatensatz
        /// </summary>
        public ushort RecordLength
        {
            get { return GetUInt16(2); }
            set { SetUInt16(2, value); }
        }

        /// <summary>
        /// Records je Datenblock
        /// </summary>
        public ushort RecordsPerBlock
        {
            get { return GetUInt16(4); }
            set { SetUInt16(4, value); }
        }

        /// <summary>
        /// Kanalanzahl Hardware
        /// </summary>
        public ushort DeviceChannelCount
        {
            get { return GetUInt16(6); }
            set { SetUInt16(6, value); }
        }

        /// <summary>
        /// Kanalanzahl Software
        /// </summary>
        public ushort SoftwareChannelCount
        {
            get { return GetUInt16(8); }
            set { SetUInt16(8, value); }
        }

        /// <summary>
        /// Datenlänge Messdatensatz
        /// </summary>
        public ushort RecordDataLength
        {
            get { return GetUInt16(10); }
            set { SetUInt16(10, value); }
        }

    }
}

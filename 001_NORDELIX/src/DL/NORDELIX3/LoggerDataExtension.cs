/*
 * Maps a 256-byte extension block: a version byte at 0, a logger ID built from two four-byte
 * integers at 4 and 8, a two-byte flag value at 12, a signed two-byte battery state at 14 and a
 * battery date stored as a double at 16.
 */
using System;
using NORDELIX.Sys;

namespace NORDELIX.DL.NORDELIX3
{
    /// <summary>
    /// Erweiterung Datenstruktur
    /// </summary>
    public class LoggerDataExtension : DeviceStruct
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public LoggerDataExtension() : base(256) { }

        public byte Version { get { return Data[0]; } set { Data[0] = value; } }

        public LoggerID IecLoggerID { get { return new LoggerID() { Source = (LoggerSource)GetInt32(4), ID = GetInt32(8) }; } set { SetInt32(4, (int)value.Source); SetInt32(8, value.ID); } }
        public ushort IecFlags { get { return GetUInt16(12); } set { SetUInt16(12, value); } }
        public short IeciModemBatteryState { get { return GetInt16(14); } set { SetInt16(14, value); } }
        public DateTime IeciModemBatteryDate { get { return Sys.Core.OADateToDate(GetDouble(16)); } set { SetDouble(16, Sys.Core.DateToOADate(value)); } }
    }
}

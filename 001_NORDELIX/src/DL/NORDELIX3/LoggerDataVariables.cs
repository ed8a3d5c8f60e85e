/*
 * Maps a 128-byte block of a logger's run-time values: measurement start, data and device time
 * ranges, intervals, record and measurement counters, battery state, used memory and time offsets.
 * Each property reads or writes a fixed offset of the shared Data buffer. The time-stamp
 * properties store only the Ticks of an S104 value in eight bytes and wrap them in a new S104 on
 * each read, so changing a returned value does not alter the buffer.
 */
using System;
using NORDELIX.Sys;

namespace NORDELIX.DL.NORDELIX3
{
    /// <summary>
    /// Variable Datenstruktur
    /// </summary>
    public class LoggerDataVariables : DeviceStruct
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public LoggerDataVariables() : base(128) { }

        /// <summary>
        /// Messstart
        /// </summary>
        public S104 MeasStart
        {
            // MeasStart, DataFrom, DataUntil and DeviceTime fill the first four eight-byte slots,
            // bytes 0 to 31.
            get { return new S104(GetInt64(0)); }
            set { SetInt64(0, value.Ticks); }
        }

        /// <summary>
        /// Daten ab
        /// </summary>
        public S104 DataFrom
        {
            get { return new S104(GetInt64(8)); }
            set { SetInt64(8, value.Ticks); }
        }

        /// <summary>
        /// Daten bis
        /// </summary>
        public S104 DataUntil
        {
            get { return new S104(GetInt64(16)); }
            set { SetInt64(16, value.Ticks); }
        }

        /// <summary>
        /// Geräte-Datum
        /// </summary>
        public S104 DeviceTime
        {
            get { return new S104(GetInt64(24)); }
            set { SetInt64(24, value.Ticks); }
        }

        /// <summary>
        /// Startmessintervall
        /// </summary>
        public Int64 StartInterval
        {
            // StartInterval and CurrentInterval are plain eight-byte integers at 32 and 40, not
            // wrapped in another type.
            get { return GetInt64(32); }
            set { SetInt64(32, value); }
        }

        /// <summary>
        /// Aktuelles Messintervall
        /// </summary>
        public Int64 CurrentInterval
        {
            get { return GetInt64(40); }
            set { SetInt64(40, value); }
        }

        /// <summary>
        /// Hardwareaufzeichnungszähler
        /// </summary>
        public Int64 DeviceRecordCount
        {
            get { return GetInt64(48); }
            set { SetInt64(48, value); }
        }

        /// <summary>
        /// Batteriespannung ausreichend
        /// </summary>
        public int BatteryState
        {
            // BatteryState and UsedMem are the only four-byte fields, at 56 and 60; every other
            // value here uses eight bytes.
            get { return GetInt32(56); }
            set { SetInt32(56, value); }
        }

        /// <summary>
        /// Benutzter Speicher
        /// </summary>
        public int UsedMem
        {
            get { return GetInt32(60); }
            set { SetInt32(60, value); }
        }

        /// <summary>
        /// Softwareaufzeichnungszähler
        /// </summary>
        public Int64 SoftwareRecordCount
        {
            get { return GetInt64(64); }
            set { SetInt64(64, value); }
        }

        /// <summary>
        /// Messzeit-Versatz
        /// </summary>
        public Int64 MeasTimeOffset
        {
            get { return GetInt64(72); }
            set { SetInt64(72, value); }
        }

        /// <summary>
        /// Zeitdifferenz des Geräts
        /// </summary>
        public Int64 DeviceTimeDifference
        {
            get { return GetInt64(80); }
            set { SetInt64(80, value); }
        }

        /// <summary>
        /// Gerätedaten ab
        /// </summary>
        public S104 DeviceDataFrom
        {
            // DeviceDataFrom and DeviceDataUntil follow the offset fields at 88 and 96, and
            // DeviceMeasCount at 104 ends the used range at byte 111.
            get { return new S104(GetInt64(88)); }
            set { SetInt64(88, value.Ticks); }
        }

        /// <summary>
        /// Gerätedaten bis
        /// </summary>
        public S104 DeviceDataUntil
        {
            get { return new S104(GetInt64(96)); }
            set { SetInt64(96, value.Ticks); }
        }

        /// <summary>
        /// Messwertzähler des Geräts
        /// </summary>
        public Int64 DeviceMeasCount
        {
            get { return GetInt64(104); }
            set { SetInt64(104, value); }
        }

    }
}

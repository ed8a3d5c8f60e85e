/*
 * Maps a 128-byte software block onto file version and type bytes, a program version, an ANSI
 * serial number, a date and several communication and data-state values. Each value sits at a
 * fixed offset of the shared Data buffer and is read or written through DeviceStruct's accessors.
 */
using System;
using NORDELIX.Sys;

namespace NORDELIX.DL.NORDELIX3
{
    /// <summary>
    /// Software Datenstruktur
    /// </summary>
    public class LoggerDataSoftware : DeviceStruct
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public LoggerDataSoftware() : base(128) { }

        /// <summary>
        /// Software Datei – Hauptversion
        /// </summary>
        public byte FileMainVersion
        {
            get { return Data[0]; }
            set { Data[0] = value; }
        }

        /// <summary>
        /// Software Datei – Unterversion
        /// </summary>
        public byte FileSubVersion
        {
            get { return Data[1]; }
            set { Data[1] = value; }
        }

        /// <summary>
        /// Software Dateityp
        /// </summary>
        public byte FileType
        {
            get { return Data[2]; }
            set { Data[2] = value; }
        }

        /// <summary>
        /// Programmversion
        /// </summary>
        public Version ProgVersion
        {
            // The four components are two-byte values at 4, 6, 8 and 10 and are rebuilt with
            // Sys.Core.CreateVersion. On write each one is cast to ushort, so an undefined Build
            // or Revision, which System.Version reports as -1, is stored as 65535.
            get { return Sys.Core.CreateVersion((int)GetUInt16(4), (int)GetUInt16(6), (int)GetUInt16(8), (int)GetUInt16(10)); }
            set { SetUInt16(4, (ushort)value.Major); SetUInt16(6, (ushort)value.Minor); SetUInt16(8, (ushort)value.Build); SetUInt16(10, (ushort)value.Revision); }
        }

        /// <summary>
        /// Programm-Seriennummer
        /// </summary>
        public string ProgSerialNumber
        {
            // The text is read and written with offset 16 and length 40; SaveDate follows at 56.
            get { return GetAnsiText(16, 40); } set { SetAnsiText(16, 40, value); }
        }

        /// <summary>
        /// Firmware-Zieldatum
        /// </summary>
        public DateTime SaveDate
        {
            get { return Sys.Core.OADateToDate(GetDouble(56)); }
            set { SetDouble(56, Sys.Core.DateToOADate(value)); }
        }

        /// <summary>
        /// Default-Baudrate RS232
        /// </summary>
        public int CommandBaud
        {
            // CommandBaud and CommModuleID are four-byte integers at 68 and 72. DataVersion sits
            // at the unaligned offset 77, followed by the single-byte DataFlags at 81 and
            // CommandOptions at 82.
            get { return GetInt32(68); }
            set { SetInt32(68, value); }
        }

        /// <summary>
        /// Modul mit aktueller Kommandolib
        /// </summary>
        public int CommModuleID
        {
            get { return GetInt32(72); }
            set { SetInt32(72, value); }
        }

        /// <summary>
        /// Datenstand
        /// </summary>
        public int DataVersion
        {
            get { return GetInt32(77); }
            set { SetInt32(77, value); }
        }

        /// <summary>
        /// Datenstand Flags
        /// </summary>
        public LoggerDataFlag DataFlags
        {
            get { return (LoggerDataFlag)Data[81]; }
            set { Data[81] = (byte)value; }
        }

        /// <summary>
        /// Bootloader-Erkennung
        /// </summary>
        public DeviceCommandOption CommandOptions
        {
            get { return (DeviceCommandOption)Data[82]; }
            set { Data[82] = (byte)value; }
        }

    }
}

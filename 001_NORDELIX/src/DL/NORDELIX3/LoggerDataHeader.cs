/*
 * Holds a 128-byte device header and the five device texts packed into its upper half.
 * LoggerDataHeader reads and writes fixed offsets of the shared Data buffer for the class,
 * versions, production date, checksum parameters, memory size and option flags. Its Text property
 * unpacks bytes 64 to 127 into a LoggerHeaderText and packs one back into them. Firmware combines
 * bytes 5, 6, 7 and 33, so its parts are not contiguous.
 */
using System;
using NORDELIX.Sys;

namespace NORDELIX.DL.NORDELIX3
{
    /// <summary>
    /// Gerätetexte
    /// </summary>
    public class LoggerHeaderText
    {
        /// <summary>
        /// Herstellercode-Text
        /// </summary>
        public string CompanyID;

        /// <summary>
        /// Gerätetyp-Text
        /// </summary>
        public string DeviceType;

        /// <summary>
        /// Seriennummer-Text
        /// </summary>
        public string SerialNumber;

        /// <summary>
        /// Steuerung-Text
        /// </summary>
        public string Controller;

        /// <summary>
        /// Gerätenummer-Text
        /// </summary>
        public string DeviceNumber;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public LoggerHeaderText()
        {
            // Reset runs from the constructor so that every text field starts as an empty string
            // rather than null; the Text setter reads each field's Length.
            Reset();
        }

        /// <summary>
        /// Variablen initialisieren
        /// </summary>
        public void Reset()
        {
            CompanyID = "";
            SerialNumber = "";
            Controller = "";
            DeviceType = "";
            DeviceNumber = "";
        }
    }

    /// <summary>
    /// Kopfdaten der NORDELIX-Geräte
    /// </summary>
    public class LoggerDataHeader : DeviceStruct
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public LoggerDataHeader() : base(128) { }

        /// <summary>
        /// Geräteklasse
        /// </summary>
        public DeviceClass DevClass
        {
            get { return (DeviceClass)Data[0]; }
            set { Data[0] = (byte)value; }
        }

        /// <summary>
        /// Bootloader Klasse
        /// </summary>
        public Boot.DeviceBootClass BootClass
        {
            get { return (Boot.DeviceBootClass)Data[1]; }
            set { Data[1] = (byte)value; }
        }

        /// <summary>
        /// Geräteversion
        /// </summary>
        public int Version
        {
            get { return (int)Data[2]; }
            set { Data[2] = (byte)value; }
        }

        /// <summary>
        /// Geräte-Unterversion
        /// </summary>
        public int SubVersion
        {
            get { return (int)Data[3]; }
            set { Data[3] = (byte)value; }
        }

        /// <summary>
        /// Gerätevariante
        /// </summary>
        public int Variant
        {
            get { return (int)Data[4]; }
            set { Data[4] = (byte)value; }
        }

        /// <summary>
        /// Firmware-Version
        /// </summary>
        public Version Firmware
        {
            // Major, Minor and Build come from bytes 5 to 7 and Revision from byte 33, next to
            // BootSubVersion at 32. Each part is stored in one byte, keeping its low eight bits,
            // so an undefined Build or Revision, which System.Version reports as -1, is written as
            // 255.
            get { return new Version((int)Data[5], (int)Data[6], (int)Data[7], (int)Data[33]); }
            set { Data[5] = (byte)value.Major; Data[6] = (byte)value.Minor; Data[7] = (byte)value.Build; Data[33] = (byte)value.Revision; }
        }

        /// <summary>
        /// Fertigungsdatum
        /// </summary>
        public DateTime ProdDate
        {
            get { return Sys.Core.OADateToDate(GetDouble(8)); }
            set { SetDouble(8, Sys.Core.DateToOADate(value)); }
        }

        /// <summary>
        /// Prüfsummen-Polynom
        /// </summary>
        public uint Polynomial
        {
            // Polynomial takes bytes 16 to 19, Preset 20 and 21, and Memory 22 to 25.
            get { return GetUInt32(16); }
            set { SetUInt32(16, value); }
        }

        /// <summary>
        /// Prüfsummen-Preset
        /// </summary>
        public ushort Preset
        {
            get { return GetUInt16(20); }
            set { SetUInt16(20, value); }
        }

        /// <summary>
        /// Speichergröße
        /// </summary>
        public int Memory
        {
            get { return GetInt32(22); }
            set { SetInt32(22, value); }
        }

        /// <summary>
        /// Optionen
        /// </summary>
        public LoggerDataHeaderFlag Options
        {
            get { return (LoggerDataHeaderFlag)Data[30]; }
            set { Data[30] = (byte)value; }
        }

        /// <summary>
        /// Info-Flag lesen
        /// </summary>
        /// <param name="flag">Flag</param>
        /// <returns>true = gesetzt</returns>
        public bool GetOption(LoggerDataHeaderFlag flag)
        {
            // Returns true when any bit of flag is set in byte 30; SetOption ORs bits in or ANDs
            // them out with the byte complement, leaving the rest unchanged.
            return ((byte)Options & (byte)flag) > 0;
        }

        /// <summary>
        /// Info-Flag setzen
        /// </summary>
        /// <param name="flag">Flag</param>
        /// <param name="value">true = setzen</param>
        public void SetOption(LoggerDataHeaderFlag flag, bool value)
        {
            if (value) Options |= flag;
            else Options = (LoggerDataHeaderFlag)((byte)Options & ~(byte)flag);
        }

        /// <summary>
        /// Bootloader-Version
        /// </summary>
        public int BootSubVersion
        {
            get { return (int)Data[32]; }
            set { Data[32] = (byte)value; }
        }

        /// <summary>
        /// Gerätetexte
        /// </summary>
        public LoggerHeaderText Text
        {
            get
            {
                // Bytes 64 to 127 hold zero-terminated texts in the order CompanyID, DeviceType,
                // SerialNumber, Controller, DeviceNumber.
                LoggerHeaderText Text = new LoggerHeaderText();
                int Index = 0;
                for (int i = 64; i < 128; i++)
                {
                    // Each zero byte moves to the next field, so two zeros in a row give an empty
                    // field, and the padding zeros after the fifth text push Index past 4, where
                    // bytes are ignored. For example, A, B, 0, X, 0, 0 yields CompanyID "AB" and
                    // DeviceType "X", with the other three fields empty.
                    if (Data[i] == 0) Index++;
                    else
                    {
                        switch (Index)
                        {
                            // Each byte is taken as a character code from 0 to 255, the inverse of
                            // the setter's byte cast.
                            case 0: Text.CompanyID += ((char)Data[i]).ToString(); break;
                            case 1: Text.DeviceType += ((char)Data[i]).ToString(); break;
                            case 2: Text.SerialNumber += ((char)Data[i]).ToString(); break;
                            case 3: Text.Controller += ((char)Data[i]).ToString(); break;
                            case 4: Text.DeviceNumber += ((char)Data[i]).ToString(); break;
                        }
                    }
                }
                return Text;
            }
            set
            {
                try
                {
                    // The old 64 bytes are copied first, so bytes after the last terminator keep
                    // their former contents; the getter ignores them because Index is already past
                    // 4 there.
                    byte[] NewData = new byte[64];
                    Array.Copy(Data, 64, NewData, 0, 64);
                    int Index = 0;
                    // Index counts every character even beyond the 64-byte buffer, so writing
                    // stops at the end while counting continues; overflowing text is cut off, and
                    // later fields and terminators are dropped. Each char is cast to a byte,
                    // keeping its low eight bits.
                    for (int i = 0; i < value.CompanyID.Length; i++)
                    {
                        if (Index < NewData.Length) NewData[Index] = (byte)value.CompanyID[i];
                        Index++;
                    }
                    // A zero after each field separates it from the next, matching the getter's
                    // Index step.
                    if (Index < NewData.Length) NewData[Index] = 0;
                    Index++;
                    for (int i = 0; i < value.DeviceType.Length; i++)
                    {
                        if (Index < NewData.Length) NewData[Index] = (byte)value.DeviceType[i];
                        Index++;
                    }
                    if (Index < NewData.Length) NewData[Index] = 0;
                    Index++;
                    for (int i = 0; i < value.SerialNumber.Length; i++)
                    {
                        if (Index < NewData.Length) NewData[Index] = (byte)value.SerialNumber[i];
                        Index++;
                    }
                    if (Index < NewData.Length) NewData[Index] = 0;
                    Index++;
                    for (int i = 0; i < value.Controller.Length; i++)
                    {
                        if (Index < NewData.Length) NewData[Index] = (byte)value.Controller[i];
                        Index++;
                    }
                    if (Index < NewData.Length) NewData[Index] = 0;
                    Index++;
                    for (int i = 0; i < value.DeviceNumber.Length; i++)
                    {
                        if (Index < NewData.Length) NewData[Index] = (byte)value.DeviceNumber[i];
                        Index++;
                    }
                    if (Index < NewData.Length) NewData[Index] = 0;
                    // The new block is copied back only at the end, so an exception anywhere
                    // above, such as one from a null text field, is caught and leaves Data
                    // unchanged.
                    Array.Copy(NewData, 0, Data, 64, 64);
                }
                catch { }
            }
        }


    }
}

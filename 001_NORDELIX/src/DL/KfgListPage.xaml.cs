/*
 * Describes the 512-byte configuration file header as named properties over fixed byte offsets,
 * and defines the base class for the per-device data blocks that follow it. Each property reads or
 * writes its bytes directly in the shared buffer, so the file reader can load the raw header once
 * and then query the version, device class and block size. The field base class handles only the
 * class and date carried at the start of a NORDELIX3 block. Device-specific subclasses override
 * serialization and conversion to device data.
 */
using System;
using System.Linq;

using Xamarin.Forms;

using NORDELIX.Sys;
using NORDELIX.DL;
using NORDELIX.DL.IOUtils;

namespace NORDELIX.DL
{
    public class KfgFileParams : DeviceStruct
    {
        public const int HeaderStartindex = 14;
        public const int ScrStartindex = 89;

        /// <summary>
        /// Allocates the 512-byte buffer that ReadFile fills and SaveFile writes out unchanged.
        /// </summary>
        public KfgFileParams() : base(512)
        {
        }

        // Device Class
        public DeviceClass DevClass
        {
            // Reads the 16-bit code at offset 0; any code above 6 yields unknown.
            get
            {                
                switch (GetUInt16(0))
                {
                    case 0: return DeviceClass.N5;
                    case 1: return DeviceClass.NQ; 
                    case 2: return DeviceClass.ELS; 
                    case 3: return DeviceClass.N7; 
                    case 4: return DeviceClass.VDL2;
                    case 5: return DeviceClass.iModem; 
                    case 6: return DeviceClass.iSens; 

                    default: return DeviceClass.unknown; 
                }
            }
            // Several classes share a code, so the round trip loses detail: N6 reads back as N5,
            // N1 as NQ, VDL3 as VDL2, and I1, I3 and LoRa as iModem. Classes not listed are stored
            // as their numeric enum value.
            set
            {
                ushort x;
                switch (value)
                {
                    case DeviceClass.N5: x = 0; break;
                    case DeviceClass.N6: x = 0; break;
                    case DeviceClass.NQ: x = 1; break;
                    case DeviceClass.N1: x = 1; break; // obsolete code for NQ
                    case DeviceClass.ELS: x = 2; break;
                    case DeviceClass.N7: x = 3; break;
                    case DeviceClass.VDL2: x = 4; break;
                    case DeviceClass.VDL3: x = 4; break;
                    case DeviceClass.iModem: x = 5; break;
                    case DeviceClass.I1: x = 5; break; // obsolete code of iModem group 1
                    case DeviceClass.I3: x = 5; break; // obsolete code of iModem group 3
                    case DeviceClass.LoRa: x = 5; break; // to provide same field in KFG file
                    case DeviceClass.iSens: x = 6; break;
                    default: x = (ushort)value; break;
                }

                SetUInt16(0, x);
            }
        }

        // file version
        public KfgFileVersion Version
        {
            // Stored in bytes 10 and 11; ReadFile picks the block size and field type from this
            // value.
            get { return (KfgFileVersion)GetUInt16(10); }
            set { SetUInt16(10, (ushort)value); }
        }

        // serial number of logger (8 byte long, xor-ed with 0x50)
        public string SerialNumber
        {
            // Decodes bytes 2 to 9 and stops at the first byte equal to 0x50, which is an encoded
            // zero used as padding.
            get
            {
                string s = "";
                int i = 2;
                while ((i < 10) && (Data[i] != 0x50))
                    s += (char)(Data[i++] ^ 0x50);
                return s;
            }
            // Each character is XORed with 0x50, and the rest of the eight bytes are filled with
            // 0x50. For example, "AB" becomes 0x11, 0x12 followed by six 0x50 bytes. Characters
            // beyond the eighth are dropped.
            set
            {
                byte b;
                for (int i = 0; i < Math.Min(8, value.Length); i++)
                {
                    b = (byte)(value[i] ^ 0x50);
                    Data[2 + i] = b;
                }
                for (int i = value.Length; i < 8; i++)
                {
                    b = 0x50;
                    Data[2 + i] = b;
                }
            }
        }

        // logger letter
        public char LoggerLetter
        {
            get { return (char)Data[12]; }
            set { Data[12] = (byte)value; }
        }

        // flag true, if fields are saved with header
        public bool WithHeader
        {
            get { return Data[13] != 0; }
            set { Data[13] = (byte)(value ? 1 : 0); }
        }

        // count of stored fields
        public int Count
        {
            // A 16-bit count in bytes 78 and 79; the setter passes the value through
            // Sys.Core.RangeWord before storing it in that word.
            get { return GetUInt16(78); }
            set { SetUInt16(78, Sys.Core.RangeWord(value)); }
        }

        // flag true, if file is valid
        public bool Valid
        {
            get { return Data[80] != 0; }
            set { Data[80] = (byte)(value ? 1 : 0); }
        }

        // serial number of logger (8 byte long, unencrypted)
        public string SerialNumberUncrypted
        {
            // Reads bytes 81 to 88 as plain characters up to the first zero byte.
            get
            {
                string s = "";
                for (int i = 0; i < 8; i++)
                {
                    if (Data[81 + i] == 0) break;
                    s += (char)Data[81 + i];
                }
                return s;
            }
            // Writes up to eight characters, one byte each, and zero-fills the remaining bytes.
            set
            {
                for (int i = 0; i < Math.Min(8, value.Length); i++)
                    Data[81 + i] = (byte)value[i];
                for (int i = value.Length; i < 8; i++)
                    Data[81 + i] = 0;
            }
        }

        // date and time of stored file
        public DateTime Date
        {
            // Stored as an OLE Automation date double in the eight bytes starting at offset 153.
            get { return Sys.Core.OADateToDate(GetDouble(153)); }
            set { SetDouble(153, Sys.Core.DateToOADate(value)); }
        }

        // size of block (logger data for V3 format)
        public uint BlockSize
        {
            // Read as the byte length of each data block after the header when the file version is
            // NORDELIX3.
            get { return GetUInt32(161); }
            set { SetUInt32(161, value); }
        }

        // minor or major version of logger SW
        public int ProgMajor
        {
            // One byte each at offsets 165 and 166; values pass through Sys.Core.RangeByte before
            // being stored.
            get { return Data[165]; }
            set { Data[165] = Sys.Core.RangeByte(value); }
        }
        public int ProgMinor
        {
            get { return Data[166]; }
            set { Data[166] = Sys.Core.RangeByte(value); }
        }
    }

    /// <summary>
    /// Base type for one data block; the device-family subclasses override SetData, GetData,
    /// ShortText and the conversions.
    /// </summary>
    public class KfgFileField
    {
        public DeviceClass DevClass;
        public DateTime Date;

        public KfgFileField(DeviceClass devclass)
        {
            DevClass = devclass;
            Date = new DateTime(0);
        }
        /// <summary>
        /// Returns the short date only when Date is at or after Sys.Core.BaseTime; otherwise
        /// returns def.
        /// </summary>
        public string DateAsString(string def = "?")
        {
            if (Date >= Sys.Core.BaseTime)
                return Date.ToShortDateString();
            else
                return def;
        }
        /// <summary>
        /// For NORDELIX3 blocks, takes the device class and date from the block's leading template
        /// bytes, copying no more than the template holds. For other versions the date is reset to
        /// zero ticks and the class stays as constructed.
        /// </summary>
        public virtual void SetData(KfgFileParams prm, DataStruct block)
        {
            if (prm.Version == KfgFileVersion.NORDELIX3)              // Firmware V3
            {
                var devdata = new Device.DeviceDataTemplate();        // place device data in a standard form
                devdata.CopyFrom(block.Data, 0, 0, Math.Min(block.Size, devdata.Size));
                DevClass = devdata.DevClass;
                Date = devdata.Date;
            }
            else
                Date = new DateTime(0);
        }
        /// <summary>
        /// NORDELIX3 yields a template block with class unknown, version 1 and this field's date;
        /// any other version yields an empty block, so SaveFile writes nothing for a base field.
        /// </summary>
        public virtual DataStruct GetData(KfgFileVersion vers)
        {
            if (vers == KfgFileVersion.NORDELIX3)              // Firmware V3
            {
                return new Device.DeviceDataTemplate()
                {
                    DevClass = DeviceClass.unknown,
                    Version = 1,
                    Date = Date
                };
            }
            else
                return new DataStruct(0);

        }
        public virtual string ShortText { get { return ""; } }

        /// <summary>
        /// Both base conversions report failure; only subclasses perform a real conversion.
        /// </summary>
        public virtual bool ConvertToDeviceData(KfgFileParams prm, Device.DeviceData devdata) { return false; }
        public virtual bool ConvertToDeviceData(KfgFileParams prm, Configurator configurator) { return false; }
    }
}

/*
 * Maps a WLAN device's configuration record in DevData.Data onto typed properties. Bytes 1–15 hold
 * flags and small settings, bytes 64–1533 hold up to 14 zero-terminated strings, and bytes
 * 1534–1535 hold a 16-bit CRC. Numeric and flag properties read and write DevData directly, while
 * the string properties only touch the Texts list. Prepare fills that list from the bytes, and
 * Update packs it back and recomputes the CRC, so string edits reach DevData only after Update,
 * and calling Prepare first discards them.
 */
using System.Collections.Generic;
using NORDELIX.Sys;

namespace NORDELIX.DL.Specialization
{
    /// <summary>
    /// Specialization for WLAN devices
    /// </summary>
    public class WLAN : SpecializationBase
    {
        /// <summary>
        /// Number of strings in the text area; StationSSID through AP_IP_DNS use indexes 0 to 13.
        /// </summary>
        private const int MaxTextCount = 14;
        /// <summary>
        /// Size of the text area: 1534 - 64 = 1470 bytes, ending right where the CRC starts.
        /// </summary>
        private const int MaxTextLength = 1470;

        public readonly List<string> StationSecurities = new List<string> { "open", "WEP", "WEP_SHARED", "WPA_WPA2", "WPA_ENT", "WPA_PBC", "WPS_PIN", "WPA2_PLUS", "WPA3" };

        public readonly List<string> StationExtEapMethods = new List<string> { "TLS", "TTLS_TLS", "TTLS_MSCHAPv2", "TTLS_PSK", "PEAP0_TLS", "PEAP0_MSCHAPv2", "PEAP0_PSK", "PEAP1_TLS", "PEAP1_PSK" };

        public readonly List<string> CountryCodes = new List<string> { "EU", "US", "JP" };
        public readonly List<string> ApSecurities = new List<string> { "open", "WEP", "WPA_WPA2" };

        /// <summary>
        /// CRC table used by Update.
        /// </summary>
        private readonly CrcTable16 crcTable = new CrcTable16(18193);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="devclass">The device class</param>
        /// <param name="data">The device data structure or null if none</param>
        public WLAN(DeviceClass devclass, DeviceStruct data)
            : base(devclass, data, Variation.WLAN)
        {
        }

        /// <summary>
        /// Returns the local texts as list
        /// </summary>
        private List<string> Texts = new List<string>();

        /// <summary>
        /// Initializes struct
        /// </summary>
        public void Reset()
        {
            DevData.Reset();
            DevData.Data[0] = 7;
            Variante = Variation.WLAN;
            CountryCode = "EU";
            TcpPort = 9300;
            ApChannel = 1;
            ApMaxStations = 1;
            // The 14 empty strings exist only in the list; the text bytes in DevData are not
            // rewritten until Update runs.
            Texts = new List<string>();
            while (Texts.Count < MaxTextCount)
                Texts.Add("");
        }

        /// <summary>
        /// Prepares the local texts as list
        /// </summary>
        public override void Prepare()
        {
            Texts = new List<string>();
            string text = "";
            // Each zero byte closes one string, so consecutive zeros yield empty strings; for
            // example 'A','B',0,0 gives "AB" and "".
            for (int i = 64; i < 1534; i++)
            {
                if (DevData.Data[i] == 0)
                {
                    Texts.Add(text);
                    text = "";

                }
                else
                {
                    // Each byte becomes the char with the same code (0–255); a string still open
                    // at byte 1533 is added without a terminator.
                    text += ((char)DevData.Data[i]).ToString();
                    if (i == 1533)
                        Texts.Add(text);
                }
                // Stops after 14 strings, so bytes after the 14th terminator are ignored.
                if (Texts.Count >= MaxTextCount)
                    break;
            }
            // Pads the list to 14 entries if the area held fewer terminators.
            while (Texts.Count < MaxTextCount)
                Texts.Add("");
        }

        /// <summary>
        /// Stores the local texts as list
        /// </summary>
        public override void Update()
        {
            // The new array starts zeroed, so bytes after the last terminator are written as
            // zeros.
            byte[] data = new byte[MaxTextLength];
            int j = 0;
            // j counts bytes as if unlimited; each string needs its length plus one terminator, so
            // 14 strings of 104 chars fill exactly 1470 bytes, and anything beyond is silently
            // dropped, possibly leaving the last string unterminated.
            for (int i = 0; i < Texts.Count; i++)
            {
                string text = Texts[i];
                for (int k = 0; k < text.Length; k++)
                {
                    if (j < MaxTextLength)
                        data[j] = (byte)text[k];
                    j++;
                }
                if (j < MaxTextLength)
                    data[j] = 0;
                j++;
            }
            System.Array.Copy(data, 0, DevData.Data, 64, MaxTextLength);
            // Must follow the copy so the CRC covers the new text bytes; numeric setters do not
            // refresh the CRC, so Update is also needed after them.
            CRC = crcTable.BuildCrc(DevData.Data, 1, DevData.Size - 2);
        }

        public bool PowerSave
        {
            get { return DevData.Data[1] > 0; }
            set { DevData.Data[1] = (byte)(value ? 1 : 0); }
        }

        public string CountryCode
        {
            get { return DevData.GetAnsiText(2, 2); }
            set { DevData.SetAnsiText(2, 2, value); }
        }

        /// <summary>
        /// Returns -1 when the stored code is not one of CountryCodes.
        /// </summary>
        public int CountryCodeIndex
        {
            get { return CountryCodes.IndexOf(CountryCode); }
            // An out-of-range index stores "US", not the "EU" that Reset writes.
            set { CountryCode = value >= 0 && value < CountryCodes.Count ? CountryCodes[value] : "US"; }
        }

        public int TcpPort
        {
            get { return DevData.GetUInt16(4); }
            // The value is passed through Core.RangeWord with bounds 1 and 65535 and stored as 16
            // bits at offset 4.
            set { DevData.SetUInt16(4, Core.RangeWord(value, 1, 65535)); }
        }

        public int WorkMode
        {
            get { return DevData.Data[6]; }
            set { DevData.Data[6] = Core.RangeByte(value); }
        }

        public int StationTransmitPower
        {
            get { return DevData.Data[7]; }
            // The value is passed through Core.RangeByte with bounds 0 and 15; ApTransmitPower
            // uses the same bounds.
            set { DevData.Data[7] = Core.RangeByte(value, 0, 15); }
        }

        public int StationSecurity
        {
            get { return DevData.Data[8]; }
            set { DevData.Data[8] = Core.RangeByte(value); }
        }

        public int StationExtEAPMethod
        {
            get { return DevData.Data[9]; }
            set { DevData.Data[9] = Core.RangeByte(value); }
        }

        public bool StationDHCP
        {
            get { return DevData.Data[10] > 0; }
            set { DevData.Data[10] = (byte)(value ? 1 : 0); }
        }

        public int ApTransmitPower
        {
            get { return DevData.Data[11]; }
            set { DevData.Data[11] = Core.RangeByte(value, 0, 15); }
        }

        public int ApChannel
        {
            get { return DevData.Data[12]; }
            set { DevData.Data[12] = Core.RangeByte(value); }
        }

        public bool ApHiddenSSID
        {
            get { return DevData.Data[13] > 0; }
            set { DevData.Data[13] = (byte)(value ? 1 : 0); }
        }

        public int ApSecurity
        {
            get { return DevData.Data[14]; }
            set { DevData.Data[14] = Core.RangeByte(value); }
        }

        public int ApMaxStations
        {
            get { return DevData.Data[15]; }
            set { DevData.Data[15] = Core.RangeByte(value); }
        }

        /// <summary>
        /// Stored in the last two bytes of the record, at offsets 1534 and 1535.
        /// </summary>
        public ushort CRC
        {
            get { return DevData.GetUInt16(1534); }
            set { DevData.SetUInt16(1534, value); }
        }

        /// <summary>
        /// Out-of-range indexes read as an empty string, not as an error.
        /// </summary>
        private string GetText(int index)
        {
            if (index < 0 || index >= Texts.Count)
                return "";
            else
                return Texts[index];
        }

        private void SetText(int index, string value)
        {
            // Pads the list first, so setters work even before Prepare or Reset; an index outside
            // 0–13 is ignored.
            while (Texts.Count < MaxTextCount)
                Texts.Add("");
            if (index >= 0 && index < Texts.Count)
                Texts[index] = value;
        }

        public string StationSSID
        {
            get { return GetText(0); }
            set { SetText(0, value); }
        }

        public string StationSecurityKey
        {
            get { return GetText(1); }
            set { SetText(1, value); }
        }

        public string StationSecurityExtUser
        {
            get { return GetText(2); }
            set { SetText(2, value); }
        }

        public string StationSecurityExtAnonUser
        {
            get { return GetText(3); }
            set { SetText(3, value); }
        }

        public string AP_SSID
        {
            get { return GetText(4); }
            set { SetText(4, value); }
        }

        public string AP_Password
        {
            get { return GetText(5); }
            set { SetText(5, value); }
        }

        public string StationIP_Address
        {
            get { return GetText(6); }
            set { SetText(6, value); }
        }

        public string StationIP_Mask
        {
            get { return GetText(7); }
            set { SetText(7, value); }
        }

        public string StationIP_Gateway
        {
            get { return GetText(8); }
            set { SetText(8, value); }
        }

        public string StationIP_DNS
        {
            get { return GetText(9); }
            set { SetText(9, value); }
        }

        public string AP_IP_Adresse
        {
            get { return GetText(10); }
            set { SetText(10, value); }
        }

        public string AP_IP_Mask
        {
            get { return GetText(11); }
            set { SetText(11, value); }
        }

        public string AP_IP_Gateway
        {
            get { return GetText(12); }
            set { SetText(12, value); }
        }

        public string AP_IP_DNS
        {
            get { return GetText(13); }
            set { SetText(13, value); }
        }
    }
}

/*
 * Maps named settings onto the 512-byte buffer exchanged with the device, reading and writing it
 * in place. A 16-bit control word at offset 0 holds on/off flags. Fixed offsets hold baud, rate,
 * send channel, hex-text identifiers and keys, MAC parameters and radio settings. A table of 16
 * eight-byte channel records starts at 96. Four NUL-separated texts fill 258 to 509, the third
 * stored transformed. Setters clamp numbers through the Core.Range helpers, and the buffer itself
 * is the only state.
 */
using NORDELIX.Sys;
using System;

namespace NORDELIX.DL.LoRaWan
{
    public class DeviceConfiguration : DeviceStruct
    {
        public const int CfgWordCount = 4;

        public DeviceConfiguration()
          : base(512)
        {
        }

        /// <summary>
        /// All flag properties go through this word, so every flag setter rewrites the whole 16-bit
        /// value at offset 0.
        /// </summary>
        public ConfigCtrlFlag Ctrl
        {
            get => (ConfigCtrlFlag)GetUInt16(0);
            set => SetUInt16(0, (ushort)value);
        }

        /// <summary>
        /// True if any bit of flag is set, so a combined flag tests true when just one of its bits
        /// is on.
        /// </summary>
        public bool GetCtrlFlag(ConfigCtrlFlag flag) => ((ushort)Ctrl & (ushort)flag) > 0;

        /// <summary>
        /// Sets or clears only the bits of flag; all other control bits keep their values.
        /// </summary>
        public void SetCtrlFlag(ConfigCtrlFlag flag, bool value)
        {
            if (value)
            {
                Ctrl |= flag;
            }
            else
            {
                Ctrl = (ConfigCtrlFlag)((ushort)Ctrl & ~(ushort)flag);
            }
        }

        public bool RecvMode
        {
            get => GetCtrlFlag(ConfigCtrlFlag.recv_mode);
            set => SetCtrlFlag(ConfigCtrlFlag.recv_mode, value);
        }

        public bool LoRaMode
        {
            get => GetCtrlFlag(ConfigCtrlFlag.lora_mode);
            set => SetCtrlFlag(ConfigCtrlFlag.lora_mode, value);
        }

        public bool BluetoothMode
        {
            get => GetCtrlFlag(ConfigCtrlFlag.cf_dl_ble);
            set => SetCtrlFlag(ConfigCtrlFlag.cf_dl_ble, value);
        }

        public bool AsciiMode
        {
            get => GetCtrlFlag(ConfigCtrlFlag.cf_dl_ascii);
            set => SetCtrlFlag(ConfigCtrlFlag.cf_dl_ascii, value);
        }

        public bool SendState
        {
            get => GetCtrlFlag(ConfigCtrlFlag.cf_dl_sndstat);
            set => SetCtrlFlag(ConfigCtrlFlag.cf_dl_sndstat, value);
        }

        /// <summary>
        /// One flag chooses between two capacities: set means 3400, clear means 16500. Writing any
        /// value other than 3400 clears the flag, so it reads back as 16500.
        /// </summary>
        public int BatCapacity
        {
            get => GetCtrlFlag(ConfigCtrlFlag.cf_battype) ? 3400 : 16500;
            set => SetCtrlFlag(ConfigCtrlFlag.cf_battype, value == 3400);
        }

        /// <summary>
        /// Only 1 sets the flag; any other written value reads back as 0.
        /// </summary>
        public int FrequencyBand
        {
            get => GetCtrlFlag(ConfigCtrlFlag.band) ? 1 : 0;
            set => SetCtrlFlag(ConfigCtrlFlag.band, value == 1);
        }

        /// <summary>
        /// Only 1 sets the flag; any other written value reads back as 0.
        /// </summary>
        public int Authorization
        {
            get => GetCtrlFlag(ConfigCtrlFlag.lora_abp) ? 1 : 0;
            set => SetCtrlFlag(ConfigCtrlFlag.lora_abp, value == 1);
        }

        public bool TxConfirmation
        {
            get => GetCtrlFlag(ConfigCtrlFlag.cf_mac_tx_cnf);
            set => SetCtrlFlag(ConfigCtrlFlag.cf_mac_tx_cnf, value);
        }

        /// <summary>
        /// Stored as a code at offset 2: a stored 96 reads as 9600, and any other stored value
        /// reads as 115200. Writing 115200 stores 1152; every other value, 9600 included, stores
        /// 96.
        /// </summary>
        public int Baud
        {
            get => GetUInt16(2) == 96 ? 9600 : 115200;
            set => SetUInt16(2, NORDELIX.Sys.Core.RangeWord(value == 115200 ? 1152 : 96));
        }

        public int Rate
        {
            get => GetUInt16(4);
            set => SetUInt16(4, NORDELIX.Sys.Core.RangeWord(value));
        }

        /// <summary>
        /// Values outside 0..64 are stored as 0.
        /// </summary>
        public int SendChannel
        {
            get => Data[6];
            set => Data[6] = NORDELIX.Sys.Core.RangeByte(value >= 0 && value <= 64 ? value : 0);
        }

        /// <summary>
        /// The hex-text fields sit back to back: 4 bytes at 16, 8 at 20, 8 at 28, then 16-byte
        /// fields at 36, 52 and 68, ending at 84 where the MAC bytes start.
        /// </summary>
        public string Mac_devaddr
        {
            get => GetHexText(16,4);
            set => SetHexText(16,4,value, true);
        }

        public string Mac_deveui
        {
            get => GetHexText(20, 8);
            set => SetHexText(20, 8, value, true);
        }

        public string Mac_appeui
        {
            get => GetHexText(28, 8);
            set => SetHexText(28, 8, value, true);
        }

        public string Mac_nwkskey
        {
            get => GetHexText(36, 16);
            set => SetHexText(36, 16, value, true);
        }

        public string Mac_appskey
        {
            get => GetHexText(52, 16);
            set => SetHexText(52, 16, value, true);
        }

        public string Mac_appkey
        {
            get => GetHexText(68, 16);
            set => SetHexText(68, 16, value, true);
        }

        public int Mac_pwridx
        {
            get => Data[84];
            set => Data[84] = NORDELIX.Sys.Core.RangeByte(value);
        }

        /// <summary>
        /// Clamped to 0..7 before storing; Mac_rx2dr follows the same rule.
        /// </summary>
        public int Mac_dr
        {
            get => Data[85];
            set => Data[85] = NORDELIX.Sys.Core.RangeByte(value, 0, 7);
        }

        /// <summary>
        /// Reads true only for a stored 1; any other nonzero byte reads false. Mac_ar, Radio_crc
        /// and Radio_iqi work the same way.
        /// </summary>
        public bool Mac_adr
        {
            get => Data[86] == 1;
            set => Data[86] = NORDELIX.Sys.Core.RangeByte(value ? 1 : 0);
        }

        public int Mac_retx
        {
            get => Data[87];
            set => Data[87] = NORDELIX.Sys.Core.RangeByte(value);
        }

        public int Mac_rxdelay1
        {
            get => GetUInt16(88);
            set => SetUInt16(88, NORDELIX.Sys.Core.RangeWord(value));
        }

        public bool Mac_ar
        {
            get => Data[90] == 1;
            set => Data[90] = NORDELIX.Sys.Core.RangeByte(value ? 1 : 0);
        }

        public int Mac_rx2dr
        {
            get => Data[91];
            set => Data[91] = NORDELIX.Sys.Core.RangeByte(value, 0, 7);
        }

        public uint Mac_rx2freq
        {
            get => GetUInt32(92);
            set => SetUInt32(92, value);
        }

        /// <summary>
        /// Each record is 8 bytes from offset 96: frequency as 32 bits at +0, duty-cycle word at
        /// +4, range nibbles at +6, on/off byte at +7. Channel 3 starts at 96 + 24 = 120, and the
        /// table ends at 224 where Radio_freq starts. An index outside 0..15 reads 0.
        /// </summary>
        public uint GetChannelFrequency(int channelindex)
        {
            if (channelindex >= 0 && channelindex < 16)
            {
                return GetUInt32(96 + channelindex * 8);
            }

            return 0;
        }

        public void SetChannelFrequency(int channelindex, uint value)
        {
            if (channelindex >= 0 && channelindex < 16)
            {
                SetUInt32(96 + channelindex * 8, value);
            }
        }

        /// <summary>
        /// A stored word w means 100/(w+1) percent: 0 reads 100, 9 reads 10, 99 reads 1. 0xFFFF,
        /// and an invalid index, read as 0.
        /// </summary>
        public double GetChannelDutyCycle(int channelindex)
        {
            if (channelindex >= 0 && channelindex < 16)
            {
                try
                {
                    ushort w = GetUInt16(100 + channelindex * 8);
                    if (w < 0xFFFF)
                    {
                        return 100.0 / (w + 1);
                    }
                }
                catch { }
            }

            return 0;
        }

        /// <summary>
        /// Inverse of GetChannelDutyCycle: the stored word is round(100/value) - 1. Above 100
        /// stores 0, and 0, negative values or NaN store 0xFFFF. Example: 2.5 gives 40, stored as
        /// 39, read back as 2.5.
        /// </summary>
        public void SetChannelDutyCycle(int channelindex, double value)
        {
            if (channelindex >= 0 && channelindex < 16)
            {
                try
                {
                    ushort w = 0xFFFF;
                    if (value.CompareTo(100) > 0)
                    {
                        w = 0;
                    }
                    else if (value.CompareTo(0) > 0)
                    {
                        w = Core.FloatToUInt16(Math.Round(100.0 / value), 0);
                        if (w > 0)
                        {
                            w -= 1;
                        }
                    }

                    SetUInt16(100 + channelindex * 8, w);
                }
                catch { }
            }
        }

        /// <summary>
        /// The minimum sits in the low nibble of the byte at +6 and the maximum in the high nibble.
        /// </summary>
        public int GetChannelMinRangeIndex(int channelindex)
        {
            if (channelindex >= 0 && channelindex < 16)
            {
                try
                {
                    return Data[102 + channelindex * 8] & 0xF;
                }
                catch { }
            }

            return 0;
        }

        /// <summary>
        /// Clamped to 0..7; only the low nibble is replaced, and the maximum in the high nibble is
        /// kept.
        /// </summary>
        public void SetChannelMinRangeIndex(int channelindex, int value)
        {
            if (channelindex >= 0 && channelindex < 16)
            {
                try
                {
                    byte b = NORDELIX.Sys.Core.RangeByte(value, 0, 7);
                    b &= 0xF;
                    this.Data[102 + channelindex * 8] &= 0xF0;
                    this.Data[102 + channelindex * 8] |= b;
                }
                catch { }
            }
        }

        public int GetChannelMaxRangeIndex(int channelindex)
        {
            if (channelindex >= 0 && channelindex < 16)
            {
                try
                {
                    return (byte)(((byte)(Data[102 + channelindex * 8] & 0xF0)) >> 4);
                }
                catch { }
            }

            return 0;
        }

        /// <summary>
        /// Clamped to 0..7 and shifted up 4 bits; only the high nibble is replaced, and the minimum
        /// is kept.
        /// </summary>
        public void SetChannelMaxRangeIndex(int channelindex, int value)
        {
            if (channelindex >= 0 && channelindex < 16)
            {
                try
                {
                    byte b = NORDELIX.Sys.Core.RangeByte(value, 0, 7);
                    b <<= 4;
                    b &= 0xF0;
                    this.Data[102 + channelindex * 8] &= 0xF;
                    this.Data[102 + channelindex * 8] |= b;
                }
                catch { }
            }
        }

        /// <summary>
        /// The channel counts as on only when its byte is exactly 1.
        /// </summary>
        public bool GetChannelState(int channelindex)
        {
            if (channelindex >= 0 && channelindex < 16)
            {
                return Data[103 + channelindex * 8] == 1;
            }

            return false;
        }

        public void SetChannelState(int channelindex, bool value)
        {
            if (channelindex >= 0 && channelindex < 16)
            {
                Data[103 + channelindex * 8] = (byte)(value ? 1 : 0);
            }
        }

        public uint Radio_freq
        {
            get => GetUInt32(224);
            set => SetUInt32(224, value);
        }

        public uint Radio_wdt
        {
            get => GetUInt32(228);
            set => SetUInt32(228, value);
        }

        public int Radio_bitrate
        {
            get => GetUInt16(232);
            set => SetUInt16(232, NORDELIX.Sys.Core.RangeWord(value));
        }

        public int Radio_fdev
        {
            get => GetUInt16(234);
            set => SetUInt16(234, NORDELIX.Sys.Core.RangeWord(value));
        }

        public int Radio_prlen
        {
            get => GetUInt16(236);
            set => SetUInt16(236, NORDELIX.Sys.Core.RangeWord(value));
        }

        public int Radio_mmod
        {
            get => Data[238];
            set => Data[238] = NORDELIX.Sys.Core.RangeByte(value);
        }

        public bool Radio_crc
        {
            get => Data[239] == 1;
            set => Data[239] = NORDELIX.Sys.Core.RangeByte(value ? 1 : 0);
        }

        public int Radio_pwr
        {
            get => (sbyte)Data[240];
            // Clamped to -3..15 and stored as signed. The getter reads the byte back as signed, so
            // negative values read back as -3..-1.
            set => SetInt8(240, NORDELIX.Sys.Core.RangeInt8(NORDELIX.Sys.Core.RangeInt(value, -3, 15)));
        }

        public int Radio_bt
        {
            get => Data[241];
            set => Data[241] = NORDELIX.Sys.Core.RangeByte(value, 0, 3);
        }

        public int Radio_sf
        {
            get => Data[242];
            set => Data[242] = NORDELIX.Sys.Core.RangeByte(value);
        }

        public int Radio_afcbw
        {
            get => Data[243];
            set => Data[243] = NORDELIX.Sys.Core.RangeByte(value);
        }

        public int Radio_rxbw
        {
            get => Data[244];
            set => Data[244] = NORDELIX.Sys.Core.RangeByte(value);
        }

        public bool Radio_iqi
        {
            get => Data[245] == 1;
            set => Data[245] = NORDELIX.Sys.Core.RangeByte(value ? 1 : 0);
        }

        public int Radio_cr
        {
            get => Data[246];
            set => Data[246] = NORDELIX.Sys.Core.RangeByte(value);
        }

        public int Radio_bw
        {
            get => Data[247];
            set => Data[247] = NORDELIX.Sys.Core.RangeByte(value);
        }

        public string Radio_sync
        {
            // ANSI text of 10 bytes at offset 248, after the radio fields and before the text
            // area that starts at 258.
            get => GetAnsiText(248, 10);
            set => SetAnsiText(248, 10, value);
        }

        /// <summary>
        /// Walks 258..509, counting NUL bytes to locate entry index, and appends that entry's bytes
        /// one char each. With decrypt each byte is reversed by subtracting 128, then XOR with
        /// 0x46. For bytes 'A','B',0,'C',0 index 0 gives "AB", index 1 "C"; a missing index gives
        /// "".
        /// </summary>
        string GetText(int index, bool decrypt = false)
        {
            string result = "";
            int i = 0;
            for (int j = 258; j < 510; j++)
            {
                if (Data[j] == 0)
                {
                    i++;
                    if (i > index)
                    {
                        break;
                    }

                    continue;
                }

                if (i == index)
                {
                    if (decrypt)
                    {
                        result += ((char)(Data[j] - 128 ^ 0x46)).ToString();
                    }
                    else
                    {
                        result += ((char)Data[j]).ToString();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Always returns four entries, empty when absent. Only entry 2 is transformed back,
        /// matching Password. Reading stops at the fourth NUL.
        /// </summary>
        public string[] Texts
        {
            get
            {
                string[] result = new string[4];

                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = "";
                }

                int k = 0;
                for (int j = 258; j < 510; j++)
                {
                    if (Data[j] == 0)
                    {
                        k++;
                        if (k >= 4)
                        {
                            break;
                        }

                        continue;
                    }

                    if (k == 2)
                    {
                        result[k] += ((char)(Data[j] - 128 ^ 0x46)).ToString();
                    }
                    else
                    {
                        result[k] += ((char)Data[j]).ToString();
                    }
                }

                return result;
            }
            // Writes each string back to back from 258, each followed by a NUL, with entry 2 XORed
            // with 0x46 and then raised by 128. Each char keeps only its low 8 bits. From offset
            // 510 on, nothing is written but di still advances, so overlong text is cut off. Bytes
            // after the last written NUL are left unchanged.
            set
            {
                int di = 258;

                for (int i = 0; i < value.Length; i++)
                {
                    string s = value[i];

                    for (int j = 0; j < s.Length; j++)
                    {
                        if (di < 510)
                        {
                            Data[di] = (byte)s[j];
                            if (i == 2)
                            {
                                Data[di] ^= 0x46;
                                Data[di] += 128;
                            }
                        }

                        di += 1;
                    }

                    if (di < 510)
                    {
                        Data[di] = 0x00;
                    }

                    di += 1;
                }
            }
        }

        /// <summary>
        /// Entry 1 of the text area; no property here reads entry 0.
        /// </summary>
        public string SerialNumber => GetText(1);

        public string Password => GetText(2, true);

        public string ShortText => GetText(3);
    }
}

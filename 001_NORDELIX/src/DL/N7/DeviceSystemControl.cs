/*
 * Decodes the 64-byte system control record. Bytes 0 to 23 hold packed settings, bytes 24 to 61
 * hold three zero-separated text fields, and bytes 62 to 63 hold a 16-bit value named CRC. Most
 * properties read or write a bit group inside a word or byte through a mask, clamping or masking
 * the incoming value and keeping the neighbouring bits. The UART properties translate small mode
 * numbers into UartFlag combinations in bytes 20 to 23. DeviceSystemControlText carries the three
 * text fields so they can be read or written in one pass.
 */
using System;
using NORDELIX.Sys;

namespace NORDELIX.DL.N7
{
    public class DeviceSystemControlText
    {
        public string CompanyID;
        public string SerialNumber;
        public string Controller;

        public DeviceSystemControlText()
        {
            Reset();
        }

        /// <summary>
        /// Sets all three strings to empty rather than null, which the Text setter needs because it
        /// reads their Length.
        /// </summary>
        public void Reset()
        {
            CompanyID = "";
            SerialNumber = "";
            Controller = "";
        }
    }

    public class DeviceSystemControl : DeviceStruct
    {
        public DeviceSystemControl()
          : base(64)
        {
        }

        public byte Address
        {
            get { return Data[0]; }
            set { Data[0] = value; }
        }

        public byte Version
        {
            get { return Data[1]; }
            set { Data[1] = value; }
        }

        /// <summary>
        /// The low six bits of this word are read as a number through MemFlag, and the named
        /// ScrFlag properties below toggle their own bits in the same word.
        /// </summary>
        public ScrFlag Flags
        {
            get { return (ScrFlag)GetUInt16(2); }
            set { SetUInt16(2, (ushort)value); }
        }

        /// <summary>
        /// True when any bit of AFlag is set, so a combined mask does not require all of its bits.
        /// </summary>
        public Boolean GetFlag(ScrFlag AFlag)
        {
            return (this.Flags & AFlag) > 0;
        }

        public void SetFlag(ScrFlag Flag, Boolean value)
        {
            if (value)
                this.Flags |= Flag;
            else
                this.Flags = (ScrFlag)((ushort)this.Flags & (ushort)(~Flag));
        }

        public Boolean YearLogger
        {
            get { return GetFlag(ScrFlag.YearLogger); }
            set { SetFlag(ScrFlag.YearLogger, value); }
        }

        public Boolean DailyBackUp
        {
            get { return GetFlag(ScrFlag.DailyBackUp); }
            set { SetFlag(ScrFlag.DailyBackUp, value); }
        }

        public Boolean WeeklyBackUp
        {
            get { return GetFlag(ScrFlag.WeeklyBackUp); }
            set { SetFlag(ScrFlag.WeeklyBackUp, value); }
        }

        public Boolean BackUpMemReset
        {
            get { return GetFlag(ScrFlag.BackUpMemReset); }
            set { SetFlag(ScrFlag.BackUpMemReset, value); }
        }

        public Boolean MSecs
        {
            get { return GetFlag(ScrFlag.MSecs); }
            set { SetFlag(ScrFlag.MSecs, value); }
        }

        public Boolean OneMinuteMin
        {
            get { return GetFlag(ScrFlag.OneMinuteMin); }
            set { SetFlag(ScrFlag.OneMinuteMin, value); }
        }

        /// <summary>
        /// Exposed as 0 or 1. Writing sets the OnOff bit only for exactly 1, so 2 or -1 clear it.
        /// </summary>
        public int SwitchMode
        {
            get { return GetFlag(ScrFlag.OnOff) == true ? 1 : 0; }
            set { SetFlag(ScrFlag.OnOff, value == 1); }
        }

        /// <summary>
        /// The low six bits of Flags, read as a number from 0 to 63. The setter keeps the upper ten
        /// bits (mask 0xFFC0) and stores value &amp; 0x3F, so 70 becomes 6, while a negative value
        /// only clears the six bits.
        /// </summary>
        public int MemFlag
        {
            get { return (ushort)Flags & 0x3F; }
            set
            {
                ushort flags = (ushort)((ushort)Flags & 0xFFC0);
                if (value >= 0)
                    flags |= (ushort)(value & 0x3F);
                Flags = (ScrFlag)flags;
            }
        }

        public LcdFlag LcdCtrl
        {
            get { return (LcdFlag)GetUInt16(4); }
            set { SetUInt16(4, (ushort)value); }
        }

        public bool GetLcdFlag(LcdFlag flag)
        {
            return (LcdCtrl & flag) > 0;
        }

        public void SetLcdFlag(LcdFlag flag, bool value)
        {
            if (value)
                LcdCtrl |= flag;
            else
                LcdCtrl = (LcdFlag)((ushort)LcdCtrl & (ushort)(~flag));
        }

        public Boolean LcdActive
        {
            get { return GetLcdFlag(LcdFlag.Active); }
            set { SetLcdFlag(LcdFlag.Active, value); }
        }

        public Boolean LcdPermanent
        {
            get { return GetLcdFlag(LcdFlag.Permanent); }
            set { SetLcdFlag(LcdFlag.Permanent, value); }
        }

        public Boolean LcdLight
        {
            get { return GetLcdFlag(LcdFlag.Light); }
            set { SetLcdFlag(LcdFlag.Light, value); }
        }

        /// <summary>
        /// Bits 8 to 12 of LcdCtrl. For example, LcdCtrl 0x0A80 reads as 0x0A00 &gt;&gt; 8 = 10.
        /// </summary>
        public int LcdDuration
        {
            get { return (int)((ushort)LcdCtrl & 0x1F00) >> 8; }
            set
            {
                // The Duration bits are cleared first, so the OR below does not merge the new
                // value with the old one.
                SetLcdFlag(LcdFlag.Duration, false);
                // Clamped to the range 1 to 31, so 0 is stored as 1 and 40 as 31.
                ushort AVal = (ushort)(value < 1 ? 1 : value > 0x1F ? 0x1F : value);
                AVal <<= 8;
                AVal |= this.GetUInt16(4);
                this.SetUInt16(4, AVal);
            }
        }

        public int LcdContrast
        {
            get { return GetUInt16(4) & 0xFF; }
            set
            {
                // Uses the same clear-then-OR order as LcdDuration, on the low byte of LcdCtrl,
                // with values clamped to 0 to 255.
                SetLcdFlag(LcdFlag.Contrast, false);
                ushort AVal = (ushort)(value < 0 ? 0 : value > 255 ? 255 : value);
                AVal |= this.GetUInt16(4);
                this.SetUInt16(4, AVal);
            }
        }

        public int LcdTime
        {
            get { return GetUInt16(6); }
            // Clamps to 0 to 65535 instead of letting the cast wrap.
            set { SetUInt16(6, (ushort)(value < 0 ? 0 : value > 0xFFFF ? 0xFFFF : value)); }
        }

        public BatFlag BatCtrl
        {
            get { return (BatFlag)GetUInt16(8); }
            set { SetUInt16(8, (ushort)value); }
        }

        public bool GetBatFlag(BatFlag flag)
        {
            return (BatCtrl & flag) > 0;
        }

        public void SetBatFlag(BatFlag flag, bool value)
        {
            if (value)
                BatCtrl |= flag;
            else
                BatCtrl = (BatFlag)((ushort)BatCtrl & (ushort)(~flag));
        }

        public Boolean Rechargeable
        {
            get { return GetBatFlag(BatFlag.Type); }
            set { SetBatFlag(BatFlag.Type, value); }
        }

        /// <summary>
        /// The low six bits of BatCtrl. The setter keeps the other ten bits and stores value &amp;
        /// 0x3F without clamping, so 65 becomes 1.
        /// </summary>
        public int BatEvent
        {
            get { return (ushort)BatCtrl & 0x3F; }
            set
            {
                BatCtrl &= (BatFlag)0xFFC0;
                BatCtrl |= (BatFlag)(value & 0x3F);
            }
        }

        public ushort BatCapacity
        {
            get { return GetUInt16(10); }
            set { SetUInt16(10, value); }
        }

        public ushort BatDays
        {
            get { return GetUInt16(12); }
            set { SetUInt16(12, value); }
        }

        /// <summary>
        /// Converted through S104 between a date and the 16-bit day count at bytes 12 to 13.
        /// ProdDate does the same for bytes 14 to 15.
        /// </summary>
        public DateTime BatDate
        {
            get { return S104.DaysToDate(BatDays); }
            set { BatDays = (ushort)S104.DateToDays(value); }
        }

        public ushort ProdDays
        {
            get { return GetUInt16(14); }
            set { SetUInt16(14, value); }
        }

        public DateTime ProdDate
        {
            get { return S104.DaysToDate(ProdDays); }
            set { ProdDays = (ushort)S104.DateToDays(value); }
        }

        /// <summary>
        /// The low nibble of byte 16, shared with MenuType in the high nibble. A byte of 0x32 reads
        /// as Language 2 and MenuType 3, and each setter clamps to 0 to 15 and keeps the other
        /// nibble.
        /// </summary>
        public int Language
        {
            get { return Data[16] & 0x0F; }
            set
            {
                byte AVal = (byte)(value < 0 ? 0 : value > 0x0F ? 0x0F : value);
                Data[16] &= 0xF0;
                Data[16] |= (byte)(AVal);
            }
        }

        public int MenuType
        {
            get { return (int)(Data[16] >> 4); }
            set
            {
                byte AVal = (byte)(value < 0 ? 0 : value > 0x0F ? 0x0F : value);
                AVal <<= 4;
                Data[16] &= 0x0F;
                Data[16] |= AVal;
            }
        }

        public int Config
        {
            get { return Data[17]; }
            // Clamped to one byte instead of wrapping, so 300 is stored as 255; XConfig does the
            // same for byte 18.
            set { Data[17] = (byte)(value < 0 ? 0 : value > 0xFF ? 0xFF : value); }
        }

        public int XConfig
        {
            get { return Data[18]; }
            set { Data[18] = (byte)(value < 0 ? 0 : value > 0xFF ? 0xFF : value); }
        }
        /// <summary>
        /// The low seven bits of byte 19, clamped to 0 to 127. Bit 7 belongs to OnlinePrinter and
        /// survives a write here.
        /// </summary>
        public int Printer
        {
            get { return Data[19] & 0x7F; }
            set
            {
                byte AVal = (byte)(value < 0 ? 0 : value > 0x7F ? 0x7F : value);
                Data[19] &= 0x80;
                Data[19] |= AVal;
            }
        }

        public Boolean OnlinePrinter
        {
            get { return (Data[19] & 0x80) > 0; }
            set
            {
                if (value)
                    Data[19] |= 0x80;
                else
                    Data[19] &= 0x7F;
            }
        }


        /// <summary>
        /// These helpers work on a copy of a UART byte and return the changed byte, so callers must
        /// assign the result back to Uart1 to Uart4.
        /// </summary>
        private Boolean GetUartFlag(byte uart, UartFlag flag)
        {
            return (uart & (byte)flag) > 0;
        }

        private byte SetUartFlag(byte uart, UartFlag flag, Boolean value)
        {
            if (value)
                return (byte)(uart | (byte)flag);
            else
                return (byte)(uart & (byte)(~flag));
        }

        public byte Uart1
        {
            get { return Data[20]; }
            set { Data[20] = value; }
        }
        /// <summary>
        /// Only the exact bytes 0x00, 0x80 and 0xC0 map to modes 0, 1 and 2, and any other Uart1
        /// content reads as -1. A write replaces the whole byte, and a value outside 0 to 2 leaves
        /// Uart1 unchanged.
        /// </summary>
        public int OnlineMode
        {
            get
            {
                int AMode;
                switch (this.Uart1)
                {
                    case 0x00: AMode = 0; break;
                    case 0x80: AMode = 1; break;
                    case 0xC0: AMode = 2; break;
                    default: AMode = -1; break;
                };
                return AMode;
            }
            set
            {
                switch (value)
                {
                    case 0: this.Uart1 = 0x00; break;
                    case 1: this.Uart1 = 0x80; break;
                    case 2: this.Uart1 = 0xC0; break;
                    default: return;
                };
            }
        }

        public byte Uart2
        {
            get { return Data[21]; }
            set { Data[21] = value; }
        }

        /// <summary>
        /// Mode 0 means Enabled is clear. Otherwise 1 is plain, 2 adds SMSlave, 3 adds Bd115k and 4
        /// has both. The setter touches only these three flags.
        /// </summary>
        public int RS485
        {
            get
            {
                if (GetUartFlag(Uart2, UartFlag.Enabled))
                    if (GetUartFlag(Uart2, UartFlag.Bd115k))
                        return GetUartFlag(Uart2, UartFlag.SMSlave) ? 4 : 3;
                    else
                        return GetUartFlag(Uart2, UartFlag.SMSlave) ? 2 : 1;
                else
                    return 0;
            }
            set
            {
                // Any value above 0 enables the port. Values above 4 set neither SMSlave nor
                // Bd115k and so read back as 1, and negative values read back as 0.
                Uart2 = SetUartFlag(Uart2, UartFlag.Enabled, (value > 0));
                Uart2 = SetUartFlag(Uart2, UartFlag.SMSlave, value == 2 || value == 4);
                Uart2 = SetUartFlag(Uart2, UartFlag.Bd115k, value == 3 || value == 4);
            }
        }

        /// <summary>
        /// Stored in the BaudLo bit of Uart2. RsPort4 uses the same bit on Uart4 for its own modes.
        /// </summary>
        public Boolean RS485_extWD
        {
            get { return GetUartFlag(Uart2, UartFlag.BaudLo); }
            set { Uart2 = SetUartFlag(Uart2, UartFlag.BaudLo, value); }
        }
        public Boolean RS485_4_20ma
        {
            get { return GetUartFlag(Uart2, UartFlag._4_20_mA); }
            set { Uart2 = SetUartFlag(Uart2, UartFlag._4_20_mA, value); }
        }

        public Boolean RS485_8E1
        {
            get { return GetUartFlag(Uart2, UartFlag._8E1); }
            set { Uart2 = SetUartFlag(Uart2, UartFlag._8E1, value); }
        }

        public byte Uart3
        {
            get { return Data[22]; }
            set { Data[22] = value; }
        }

        public byte Uart4
        {
            get { return Data[23]; }
            set { Data[23] = value; }
        }

        /// <summary>
        /// Bd115k takes precedence and gives 1. Without it, 2 is plain, 3 has BaudLo, 4 has SMSlave
        /// and 5 has both, while 0 means Enabled is clear.
        /// </summary>
        public int RsPort4
        {
            get
            {
                if (GetUartFlag(Uart4, UartFlag.Enabled))
                    if (GetUartFlag(Uart4, UartFlag.Bd115k))
                        return 1;
                    else
                        if (GetUartFlag(Uart4, UartFlag.SMSlave) && GetUartFlag(Uart4, UartFlag.BaudLo))
                        return 5;
                    else
                        if (GetUartFlag(Uart4, UartFlag.SMSlave))
                        return 4;
                    else
                        if (GetUartFlag(Uart4, UartFlag.BaudLo))
                        return 3;
                    else
                        return 2;
                else
                    return 0;
            }
            set
            {
                // Writing 1 clears BaudLo and SMSlave. Any value above 5 enables the port with no
                // other flag and reads back as 2.
                Uart4 = SetUartFlag(Uart4, UartFlag.Enabled, (value > 0));
                Uart4 = SetUartFlag(Uart4, UartFlag.Bd115k, value == 1);
                Uart4 = SetUartFlag(Uart4, UartFlag.BaudLo, value == 3 || value == 5);
                Uart4 = SetUartFlag(Uart4, UartFlag.SMSlave, value == 4 || value == 5);
            }
        }

        /// <summary>
        /// Scans bytes 24 to 61 and keeps the characters before the first zero byte. Each zero
        /// advances the field counter, so two zeros in a row skip a field.
        /// </summary>
        public string CompanyID
        {
            get
            {
                string AIDs = "";
                int from = 1;
                for (int i = 24; i < 62; i++)
                    if (Data[i] == 0)
                        from++;
                    else
                        if (from == 1)
                            AIDs += ((Char)Data[i]).ToString();
                return AIDs;
            }
        }

        /// <summary>
        /// Same scan as CompanyID, but it keeps the characters between the first and second zero.
        /// For example, 'A','B',0,'P','1',0 gives "P1".
        /// </summary>
        public string SerialNumber
        {
            get
            {
                string ANo = "";
                int from = 1;
                for (int i = 24; i < 62; i++)
                    if (Data[i] == 0)
                        from++;
                    else
                        if (from == 2)
                            ANo += ((Char)Data[i]).ToString();
                return ANo;
            }
        }

        /// <summary>
        /// True only when the serial number is non-empty and starts with an uppercase P.
        /// </summary>
        public Boolean IsMPK
        {
            get
            {
                String ANo = SerialNumber;
                return ((ANo.Length > 0) && (ANo[0] == 'P'));
            }
        }

        /// <summary>
        /// One pass splits the 38 text bytes at zero bytes into CompanyID, SerialNumber and
        /// Controller. Text after a third zero is ignored, and each byte becomes the char with the
        /// same code.
        /// </summary>
        public DeviceSystemControlText Text
        {
            get
            {
                DeviceSystemControlText AText = new DeviceSystemControlText();
                int from = 0;
                for (int i = 24; i < 62; i++)
                    if (Data[i] == 0)
                        from++;
                    else
                        switch (from)
                        {
                            case 0: AText.CompanyID += ((Char)Data[i]).ToString(); break;
                            case 1: AText.SerialNumber += ((Char)Data[i]).ToString(); break;
                            case 2: AText.Controller += ((Char)Data[i]).ToString(); break;
                            default: break;
                        };
                return AText;
            }
            set
            {
                try
                {
                    // Starts from the current 38 bytes, so bytes after the last written terminator
                    // keep their old values. The getter ignores them because they follow the third
                    // zero.
                    byte[] AData = new byte[38];
                    Array.Copy(Data, 24, AData, 0, 38);
                    int pos = 0;
                    // pos keeps counting past the 38-byte buffer, so overflowing text is dropped
                    // rather than written. Each char is cast to a byte, keeping only its low eight
                    // bits. For example, "AB", "P12" and an empty Controller give A B 0 P 1 2 0 0
                    // at bytes 24 to 31.
                    for (int i = 0; i < value.CompanyID.Length; i++)
                    {
                        if (pos < AData.Length)
                            AData[pos] = (byte)value.CompanyID[i];
                        pos++;
                    }
                    if (pos < AData.Length)
                        AData[pos] = 0x00;
                    pos++;
                    for (int i = 0; i < value.SerialNumber.Length; i++)
                    {
                        if (pos < AData.Length)
                            AData[pos] = (byte)value.SerialNumber[i];
                        pos++;
                    }
                    if (pos < AData.Length)
                        AData[pos] = 0x00;
                    pos++;
                    for (int i = 0; i < value.Controller.Length; i++)
                    {
                        if (pos < AData.Length)
                            AData[pos] = (byte)value.Controller[i];
                        pos++;
                    }
                    if (pos < AData.Length)
                        AData[pos] = 0x00;
                    pos++;
                    // Written back only after all three fields are done. An exception, such as one
                    // from a null string, is swallowed by the catch and leaves Data unchanged.
                    Array.Copy(AData, 0, Data, 24, 38);
                }
                catch { }
            }
        }

        /// <summary>
        /// Bytes 62 and 63. No property in this class recalculates it when the other bytes change.
        /// </summary>
        public ushort CRC
        {
            get { return GetUInt16(62); }
            set { SetUInt16(62, value); }
        }

    }
}

/*
 * Maps the 4096-byte N7 configuration block onto typed members: flags, timing values, four control
 * bytes and the configuration date sit in the first 22 bytes, 64 channel records of 36 bytes
 * follow from offset 22, a packed text area runs from 2326 to 4093, and a checksum takes the last
 * two bytes. The text area is a run of zero-terminated strings in a fixed order: short text, long
 * text, encoded password, then name, first unit and second unit for each channel. ShortText and
 * LongText rewrite one string in place and shift the strings after it. The Text property reads or
 * rebuilds the whole area at once through DeviceConfigurationText. No property keeps its own copy
 * of a value; each one reads and writes the inherited buffer, either directly or through
 * GetUInt16/SetUInt16.
 */
using System;

namespace NORDELIX.DL.N7
{
    /// <summary>
    /// Konfigurationstexte für Gerät N7
    /// </summary>
    public class DeviceConfigurationText
    {
        /// <summary>
        /// Kurzer Gerätetext (32 Zeichen)
        /// </summary>
        public string ShortText;

        /// <summary>
        /// Langer Gerätetext (64 Zeichen)
        /// </summary>
        public string LongText;

        /// <summary>
        /// Passwort ( 5 Zeichen)
        /// </summary>
        public string Password;

        /// <summary>
        /// Kanaltexte
        /// </summary>
        public ChannelText[] Channel;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public DeviceConfigurationText()
        {
            // Allocates the 64 channel slots that Reset then fills. The count matches the 64
            // channel records of DeviceConfiguration and the 64 text triplets its Text property
            // reads and writes.
            Channel = new ChannelText[64];
            // Runs Reset so a new object exposes empty strings rather than null. The Text setter
            // reads .Length on each of these strings.
            Reset();
        }


        /// <summary>
        /// Setzt Texte auf String.Empty
        /// </summary>
        public void Reset()
        {
            ShortText = "";
            LongText = "";
            Password = "";
            // Clears all 64 channel entries. Channel must already be allocated, which the
            // constructor does before it calls Reset.
            for (int i = 0; i < 64; i++)
            {
                Channel[i].Name = "";
                Channel[i].Unit1 = "";
                Channel[i].Unit2 = "";
            }
        }

    }


    /// <summary>
    /// Datenstruktur Stationskonfiguration
    /// </summary>
    public class DeviceConfiguration : DeviceStruct   
    {
        /// <summary>
        /// OEM code-page converter, used only to convert the password between characters and stored
        /// bytes in the Password getter and the Text property.
        /// </summary>
        private readonly NORDELIX.Sys.OemEncoding oem;


        /// <summary>
        /// Konstruktor
        /// </summary>
        public DeviceConfiguration()
            : base(4096)
        {
            oem = new NORDELIX.Sys.OemEncoding();
        }


        /// <summary>
        /// Konfigurations-Flags
        /// </summary>
        public CfgFlag Flags
        {
            // The flags occupy the first two bytes of the block.
            get { return (CfgFlag)GetUInt16(0); }
            set { SetUInt16(0, (ushort)value); }
        }


        /// <summary>
        /// Zustand des angegebenen Flags abfragen
        /// </summary>
        /// <param name="Flag">Flag</param>
        /// <returns>Zustand</returns>
        public bool GetFlag(CfgFlag Flag)
        {
            // Returns true when any bit of Flag is set. For a mask that combines several flags,
            // one set bit is enough.
            return ((ushort)Flags & (ushort)Flag) > 0;
        }


        /// <summary>
        /// Zustand des angegebenen Flags setzen
        /// </summary>
        /// <param name="Flag">Flag</param>
        /// <param name="value">Zustand</param>
        public void SetFlag(CfgFlag Flag, bool value)
        {
            // Setting ORs the bits in; clearing ANDs with the complement. For example, Flags
            // 0x0005 and Flag 0x0004 give 0x0001. The ushort casts trim the int that ~ produces
            // back to 16 bits.
            if (value) Flags |= Flag;
            else Flags = (CfgFlag)((ushort)Flags & (ushort)(~ (ushort)Flag));
        }


        /// <summary>
        /// Zeit zwischen jeder Sensortestaktivierung wenn Spannungsversorgung intern (Sekunden)
        /// </summary>
        public ushort SensDelayInternal
        {
            // Offsets 2, 4, 6, 8, 10 and 12 hold six consecutive 16-bit values. These go through
            // BitConverter, which uses the machine's byte order, while Flags, ConfigDate and CRC
            // go through GetUInt16/SetUInt16.
            get { return BitConverter.ToUInt16(Data, 2); }
            set { Array.Copy(BitConverter.GetBytes(value), 0, Data, 2, 2); }
        }

        
        /// <summary>
        /// Zeit zwischen jeder Sensortestaktivierung wenn Spannungsversorgung extern (Sekunden)
        /// </summary>
        public ushort SensDelayExternal
        {
            get { return BitConverter.ToUInt16(Data, 4); }
            set { Array.Copy(BitConverter.GetBytes(value), 0, Data, 4, 2); }
        }


        /// <summary>
        /// Messvorgang 1: Messintervall (Sekunden)
        /// </summary>
        public ushort Interval1
        {
            get { return BitConverter.ToUInt16(Data, 6); }
            set { Array.Copy(BitConverter.GetBytes(value), 0, Data, 6, 2); }
        }


        /// <summary>
        /// Messvorgang 2: Messintervall (Sekunden)
        /// </summary>
        public ushort Interval2
        {
            get { return BitConverter.ToUInt16(Data, 8); }
            set { Array.Copy(BitConverter.GetBytes(value), 0, Data, 8, 2); }
        }


        /// <summary>
        /// Messvorgang 3: Messintervall (Sekunden)
        /// </summary>
        public ushort Interval3
        {
            get { return BitConverter.ToUInt16(Data, 10); }
            set { Array.Copy(BitConverter.GetBytes(value), 0, Data, 10, 2); }
        }


        /// <summary>
        /// Dauer des Messvorgangs (Sekunden)
        /// </summary>
        public ushort MeasDuration
        {
            get { return BitConverter.ToUInt16(Data, 12); }
            set { Array.Copy(BitConverter.GetBytes(value), 0, Data, 12, 2); }
        }


        /// <summary>
        /// Datum der letzten Konfiguration
        /// </summary>
        public DateTime ConfigDate
        {
            get
            {
                // The year takes two bytes at offset 18; month and day take one byte each at 20
                // and 21. The time of day is not stored.
                ushort year = GetUInt16(18);
                int month = Data[20];
                int day = Data[21];
                // The DateTime constructor throws ArgumentOutOfRangeException when the stored
                // bytes form no valid date, for example month 0 in a zeroed block.
                DateTime result = new DateTime(year, month, day);
                return result;
            }
            set
            {
                // Years before 1990 are replaced by S104.BaseDateTime before anything is stored,
                // so this setter never writes an earlier year.
                if (value.Year < 1990) value = S104.BaseDateTime;
                SetUInt16(18, (ushort)value.Year);
                Data[20] = (byte)value.Month;
                Data[21] = (byte)value.Day;
            }
        }


        /// <summary>
        /// Prüfsumme
        /// </summary>
        public ushort CRC
        {
            // The checksum sits in the last two bytes of the 4096-byte block, directly after the
            // text area; nothing here computes it.
            get { return GetUInt16(4094); }
            set { SetUInt16(4094, value); }
        }


        /// <summary>
        /// Kanalkonfiguration lesen
        /// </summary>
        /// <param name="index">Kanalindex (0..63)</param>
        /// <returns>Kanalkonfiguration</returns>
        public DeviceChannel GetChannel(int index)
        {
            DeviceChannel result = new DeviceChannel();
            // Each record is 36 bytes long and starts at 22 + index * 36. Index 2 starts at 94,
            // and index 63 ends at 2325, just before the text area. Unlike SetChannel, this method
            // has no range check, so callers must keep index within 0..63. The result is a copy,
            // so changes to it take effect only after SetChannel writes it back.
            Array.Copy(Data, 22 + index * 36, result.Data, 0, 36);
            return result;
        }


        /// <summary>
        /// Kanalkonfiguration schreiben
        /// </summary>
        /// <param name="index">Kanalindex (0..63)</param>
        /// <param name="channel">Kanalkonfiguration</param>
        public void SetChannel(int index, DeviceChannel channel)
        {
            // Indexes outside 0..63 are ignored without any error.
            if (index >= 0 && index < 64)
               Array.Copy(channel.Data, 0, Data, 22 + index * 36, 36);
        }


        /// <summary>
        /// Bestückungscode
        /// </summary>
        public string Sensorlabel
        {
            get 
            {
                // Adds one character per used channel, in channel order. Channels hidden from the
                // customer are included only in boot mode. If no channel is used, the result is an
                // empty string.
                string result = "";
                for (int i = 0; i < 64; i++)
                {
                    DeviceChannel channel = GetChannel(i);
                    if (channel.Used)
                       if (Settings.Bootmode || channel.IsVisibleForCustomer)
                           result += Core.Sensorchar(channel.SensorType, channel.Active);
                }
                return result;
            }
        }


        /// <summary>
        /// Strukturstring
        /// </summary>
        public string StructureString
        {
            get
            {
                // After the prefix "KFG", each used channel adds its 1-based number and its sensor
                // character. For example, channels at index 0 and 2 give "KFG1", a character, "3",
                // another character. Unlike Sensorlabel, visibility is not checked here.
                string result = "KFG";
                for (int i = 0; i < 64; i++)
                {
                    DeviceChannel channel = GetChannel(i);
                    if (channel.Used)
                    {
                        result += (i + 1).ToString();
                        result += Core.Sensorchar(channel.SensorType, channel.Active);
                    }
                }
                return result;
            }
        }


        /// <summary>
        /// Kurzer Gerätetext (32 Zeichen)
        /// </summary>
        public string ShortText
        {
            get 
            {
                string result = "";
                // Reads the first string of the text area up to its terminator. If no terminator
                // appears before 4094, the whole area is read.
                for (int i = 2326; i < 4094; i++)
                {
                    if (Data[i] == 0) break;
                    result += Sys.LcdEncoding.ByteToChar(Data[i],true);
                }

                return result;
            }
            set 
            { 
                // The complete new area is built in a 1768-byte scratch buffer and copied into
                // Data only in the last step. An exception swallowed by the catch, for instance
                // from a null value, therefore leaves Data unchanged.
                try
                {
                    // Neuer Text
                    byte[] bytes = new byte[1768];
                    int newptr = 0;
                    if (value.Length > 0)
                    {
                        byte[] textbytes = Sys.LcdEncoding.StringToBytes(value);
                        Array.Copy(textbytes, 0, bytes, 0, Math.Min(textbytes.Length, 1768));
                        // newptr becomes the index of the new terminator. A text of 1768 or more
                        // bytes leaves no room for it, so the later Array.Copy gets a negative
                        // length and throws; the catch then keeps the old area.
                        newptr = textbytes.Length;
                        if (newptr < 1768) bytes[newptr] = 0;
                        newptr++;
                    }
                    else
                    {
                        bytes[newptr] = 0;
                        newptr++;
                    }
                    // Alten Text 1 übergehen
                    int  oldptr = 2326;
                    // Skips the old short text. oldptr is incremented before the zero check, so it
                    // ends one past the terminator. For example, "AB" at 2326..2327 with its zero
                    // at 2328 leaves oldptr at 2329.
                    for (int i = 2326; i < 4094; i++)
                    {
                        oldptr++;
                        if (Data[i] == 0) break;
                    }
                    // Lange Textteile hinzufügen
                    Array.Copy(Data, oldptr, bytes, newptr, Math.Min(4094 - oldptr, 1768 - newptr));
                    Array.Copy(bytes, 0, Data, 2326, 1768);
                }
                catch { }
            }
        }

        /// <summary>
        /// Langer Gerätetext (64 Zeichen)
        /// </summary>
        public string LongText
        {
            get
            {
                string result = "";
                // txtcount starts at 1, so the first terminator raises it to 2 and the characters
                // of the second string are collected. The next terminator ends the loop.
                int txtcount = 1;
                for (int i = 2326; i < 4094; i++)
                {
                    if (Data[i] == 0)
                    {
                        txtcount++;
                        if (txtcount > 2) break;
                    }
                    else if (txtcount == 2)
                    {
                        // zweiter Text
                        result += Sys.LcdEncoding.ByteToChar(Data[i],true).ToString();
                    }
                }

                return result;
            }
            set
            {
                try
                {
                    // Neuer Text
                    byte[] bytes = new byte[1768];
                    int newptr = 0;
                    // Alten Text 1 übergehen
                    for (int i = 2326; i < 4094; i++)
                    {
                        // Counts the bytes of the short text. These are copied unchanged to the
                        // start of the scratch buffer, followed by a fresh terminator.
                        if (Data[i] == 0) break;
                        newptr++;
                    }
                    Array.Copy(Data, 2326, bytes, 0, newptr);
                    bytes[newptr] = 0;
                    newptr++;

                    // oldptr ends just past the old second terminator, so the copied tail starts
                    // with the password and the new text gets its own terminator below.
                    int oldptr = 2326 + newptr;
                    for (int i = 2326 + newptr; i < 4094; i++)
                    {
                        oldptr++;
                        if (Data[i] == 0) break;
                    }
                    if (value.Length > 0)
                    {
                        byte[] textbytes = Sys.LcdEncoding.StringToBytes(value);
                        Array.Copy(textbytes, 0, bytes, newptr, Math.Min(textbytes.Length, 1768 - newptr));
                        // As in ShortText, a text too long for the remaining room makes the final
                        // copy throw, and the area stays as it was.
                        newptr += textbytes.Length;
                        if (newptr < 1768) bytes[newptr] = 0;
                        newptr++;
                    }
                    else
                    {
                        bytes[newptr] = 0;
                        newptr++;
                    }
                    // Lange Textteile hinzufügen
                    Array.Copy(Data, oldptr, bytes, newptr, Math.Min(4094 - oldptr, 1768 - newptr));
                    Array.Copy(bytes, 0, Data, 2326, 1768);
                }
                catch { }
            }
        }

        /// <summary>
        /// Passwort (5 Zeichen)
        /// </summary>
        public string Password
        {
            get
            {
                // Password has no setter; the stored password is written only through the Text
                // property.
                string result = "";
                // The password is the third string (index 2, after two terminators). The loop
                // stops at the third terminator.
                int txtcount = 0;
                for (int i = 2326; i < 4094; i++)
                {
                    if (Data[i] == 0)
                       txtcount++;
                    else if (txtcount == 2)
                    {
                        // dritter Text
                        int b = Data[i] - 128;
                        // Reverses the Text setter's encoding: subtract 128, XOR with 70, then
                        // look the byte up in the OEM code page. For example, a stored 199 gives
                        // 71, and 71 XOR 70 gives 1, which is passed to oem.GetChar.
                        b = (byte)(b ^ 70);
                        char ch = oem.GetChar((byte)b);
                        // When GetChar returns 0, the decoded byte itself is used as the
                        // character.
                        result += (char)(ch > 0 ? ch : b);
                    }
                    if (txtcount > 2) break;
                }
                return result;

            }
        }


        /// <summary>
        /// Kanaltexte abfragen
        /// </summary>
        /// <param name="ANumber">Kanalnummer (1..64)</param>
        /// <returns>Kanaltexte</returns>
        public ChannelText GetChannelText(int ANumber)
        {
            ChannelText result = new ChannelText();
            result.Name = "";
            result.Unit1 = "";
            result.Unit2 = "";
            int txtcount = 0;
            // ANumber is 1-based. Strings 0 to 2 are short text, long text and password, so string
            // 3 * ANumber is the channel's name and the next two are its units. For example,
            // ANumber 2 reads strings 6, 7 and 8 and stops at the ninth terminator.
            int txtstart = (ANumber) * 3;
            int txtend = txtstart + 2;
            int txttype = -1;
            for (int i = 2326; i < 4094; i++)
            {
                if (Data[i] == 0)
                {
                    // txtcount equals the index of the string that starts after this terminator.
                    // txttype moves from 0 (name) to 1 and 2 (units) as the wanted strings are
                    // entered.
                    txtcount++;
                    if (txtcount > txtend) break;
                    if (txtcount == txtstart) txttype = 0;
                    else if (txtcount > txtstart) txttype++;
                }
                else if (txttype >= 0)
                {
                    switch (txttype)
                    {
                        case 0: result.Name += Sys.LcdEncoding.ByteToChar(Data[i],true).ToString(); break;
                        case 1: result.Unit1 += Sys.LcdEncoding.ByteToChar(Data[i],true).ToString(); break;
                        case 2: result.Unit2 += Sys.LcdEncoding.ByteToChar(Data[i],true).ToString(); break;
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Text in Block einfügen
        /// </summary>
        /// <param name="textpos"></param>
        /// <param name="text"></param>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private int InsertLcdText(int textpos, string text, ref byte[] bytes)
        {
            // Writes the LCD-encoded text at textpos, cut to the room left in bytes. Then it adds
            // a zero terminator if the position is still inside the 1768-byte area and returns the
            // position after it. An empty text writes only the terminator, so textpos 10 with ""
            // returns 11. A textpos at or past the end writes nothing and is returned unchanged.
            int maxlen = bytes.Length;
            if (textpos < maxlen && text.Length > 0)
            {
                byte[] textbytes = Sys.LcdEncoding.StringToBytes(text);
                int len = Math.Min(textbytes.Length, maxlen - textpos);
                Array.Copy(textbytes, 0, bytes, textpos, len);
                textpos += len;
            }
            if (textpos < 1768)
            {
                bytes[textpos] = 0;
                textpos++;
            }
            return textpos;
        }


        /// <summary>
        /// Alle Texte
        /// </summary>
        public DeviceConfigurationText Text
        {
            get
            {
                DeviceConfigurationText result = new DeviceConfigurationText();
                // Makes one pass over the area. txtcount is the index of the current string, so 0,
                // 1 and 2 fill short text, long text and password, and later strings fill the
                // channel triplets.
                int txtcount = 0;
                for (int i = 2326; i < 4094; i++)
                {
                    if (Data[i] == 0)
                        txtcount++;
                    else
                    { 
                        switch (txtcount)
                        {
                            case 0:
                                result.ShortText += Sys.LcdEncoding.ByteToChar(Data[i], true).ToString();
                                break;
                            case 1:
                                result.LongText += Sys.LcdEncoding.ByteToChar(Data[i], true).ToString();
                                break;
                            case 2:
                                {
                                    // Uses the same password decoding as the Password getter.
                                    int b = Data[i] - 128;
                                    b = (byte)(b ^ 70);
                                    char ch = oem.GetChar((byte)b);
                                    result.Password += (char)(ch > 0 ? ch : b);
                                }
                                break;
                            default:
                                // Strings from index 3 onward map to channel (txtcount - 3) / 3
                                // and field (txtcount - 3) % 3. For example, string 10 is channel
                                // 2's Unit1. Strings past the 64th triplet are ignored.
                                int ix = (txtcount - 3) / 3;
                                int it = (txtcount - 3) % 3;
                                if (ix >= 0 && ix < 64)
                                {
                                    switch (it)
                                    {
                                        case 0: result.Channel[ix].Name += Sys.LcdEncoding.ByteToChar(Data[i], true).ToString(); break;
                                        case 1: result.Channel[ix].Unit1 += Sys.LcdEncoding.ByteToChar(Data[i], true).ToString(); break;
                                        case 2: result.Channel[ix].Unit2 += Sys.LcdEncoding.ByteToChar(Data[i], true).ToString(); break;
                                    }
                                }
                                break;
                        }
                    }
                }

                return result;
            }
            set
            {
                // Exceptions are swallowed, for example from a null string inside value. Data is
                // written only in the last step, so in that case it stays unchanged.
                try
                {
                    // LCD-Text-Block holen
                    byte[] block = new byte[1768];
                    // Starts from the current area, so bytes beyond the last string written below
                    // keep their old values.
                    Array.Copy(Data, 2326, block, 0, 1768);
                    int pos = 0;
                    // Texte einfügen
                    pos = InsertLcdText(pos, value.ShortText, ref block);
                    pos = InsertLcdText(pos, value.LongText, ref block);
                    // Passwort
                    if (pos < 1768 && value.Password.Length > 0)
                    {
                        char[] chars = value.Password.ToCharArray();
                        byte[] pbytes = new byte[chars.Length];
                        // Each OEM byte of the password is XORed with 70 and raised by 128, the
                        // inverse of the Password getter. An empty password writes only its
                        // terminator.
                        int len = oem.GetBytes(chars, 0, chars.Length, pbytes, 0);
                        for (int i = 0; i < len; i++)
                        {
                            if (i < 1768) block[pos] = (byte)((pbytes[i] ^ 70) + 128);
                            pos++;
                        }
                    }
                    if (pos < 1768)
                    {
                        block[pos] = 0;
                        pos++;
                    }
                    // Kanaltexte
                    for (int i = 0; i < 64; i++)
                    {
                        // Each channel always contributes three strings. An empty name or unit
                        // still leaves a terminator, which keeps later channels at their string
                        // positions.
                        pos = InsertLcdText(pos, value.Channel[i].Name, ref block);
                        pos = InsertLcdText(pos, value.Channel[i].Unit1, ref block);
                        pos = InsertLcdText(pos, value.Channel[i].Unit2, ref block);
                    }
                    // LCD-Text-Block 
                    Array.Copy(block, 0, Data, 2326, 1768);
                }
                catch { }
            }
        }

        /// <summary>
        /// The four control bytes at 14..17 each hold two nibbles. Bits 0-3 are the on bits and
        /// bits 4-7 the type bits of four sources; sources 0-3 live in the L byte and sources 4-7
        /// in the H byte.
        /// </summary>
        public byte CtrlAnalogH
        {
            get { return Data[14]; }
            set { Data[14] = value; }
        }

        public byte CtrlDigitalH
        {
            get { return Data[15]; }
            set { Data[15] = value; }
        }

        public byte CtrlAnalogL
        {
            get { return Data[16]; }
            set { Data[16] = value; }
        }

        public byte CtrlDigitalL
        {
            get { return Data[17]; }
            set { Data[17] = value; }
        }

        /// <summary>
        /// Source n uses bit n % 4 of CtrlAnalogL for n &lt; 4 and of CtrlAnalogH otherwise. For
        /// example, source 5 tests bit value 2 of CtrlAnalogH. Numbers outside 0..7 return false.
        /// </summary>
        public bool GetCtrlAnalogOn(int sourcenumber)
        {
            switch (sourcenumber)
            {
                case 0: return (CtrlAnalogL & 1) > 0;
                case 1: return (CtrlAnalogL & 2) > 0;
                case 2: return (CtrlAnalogL & 4) > 0;
                case 3: return (CtrlAnalogL & 8) > 0;
                case 4: return (CtrlAnalogH & 1) > 0;
                case 5: return (CtrlAnalogH & 2) > 0;
                case 6: return (CtrlAnalogH & 4) > 0;
                case 7: return (CtrlAnalogH & 8) > 0;
                default: return false;
            }
        }

        /// <summary>
        /// Clearing ANDs with the inverted bit, for example 253 for bit value 2. Numbers outside
        /// 0..7 change nothing.
        /// </summary>
        public void SetCtrlAnalogOn(int sourcenumber, bool value)
        {
            switch (sourcenumber)
            {
                case 0: CtrlAnalogL = (byte)(value ? CtrlAnalogL | 1 : CtrlAnalogL & 254); break;
                case 1: CtrlAnalogL = (byte)(value ? CtrlAnalogL | 2 : CtrlAnalogL & 253); break;
                case 2: CtrlAnalogL = (byte)(value ? CtrlAnalogL | 4 : CtrlAnalogL & 251); break;
                case 3: CtrlAnalogL = (byte)(value ? CtrlAnalogL | 8 : CtrlAnalogL & 247); break;
                case 4: CtrlAnalogH = (byte)(value ? CtrlAnalogH | 1 : CtrlAnalogH & 254); break;
                case 5: CtrlAnalogH = (byte)(value ? CtrlAnalogH | 2 : CtrlAnalogH & 253); break;
                case 6: CtrlAnalogH = (byte)(value ? CtrlAnalogH | 4 : CtrlAnalogH & 251); break;
                case 7: CtrlAnalogH = (byte)(value ? CtrlAnalogH | 8 : CtrlAnalogH & 247); break;
            }
        }


        /// <summary>
        /// The type bits are the upper nibble: source n uses bit value 16 &lt;&lt; (n % 4). For
        /// example, source 3 tests 128 of CtrlAnalogL.
        /// </summary>
        public bool GetCtrlAnalogType(int sourcenumber)
        {
            switch (sourcenumber)
            {
                case 0: return (CtrlAnalogL & 16) > 0;
                case 1: return (CtrlAnalogL & 32) > 0;
                case 2: return (CtrlAnalogL & 64) > 0;
                case 3: return (CtrlAnalogL & 128) > 0;
                case 4: return (CtrlAnalogH & 16) > 0;
                case 5: return (CtrlAnalogH & 32) > 0;
                case 6: return (CtrlAnalogH & 64) > 0;
                case 7: return (CtrlAnalogH & 128) > 0;
                default: return false;
            }
        }

        public void SetCtrlAnalogType(int sourcenumber, bool value)
        {
            switch (sourcenumber)
            {
                case 0: CtrlAnalogL = (byte)(value ? CtrlAnalogL | 16 : CtrlAnalogL & 239); break;
                case 1: CtrlAnalogL = (byte)(value ? CtrlAnalogL | 32 : CtrlAnalogL & 223); break;
                case 2: CtrlAnalogL = (byte)(value ? CtrlAnalogL | 64 : CtrlAnalogL & 191); break;
                case 3: CtrlAnalogL = (byte)(value ? CtrlAnalogL | 128 : CtrlAnalogL & 127); break;
                case 4: CtrlAnalogH = (byte)(value ? CtrlAnalogH | 16 : CtrlAnalogH & 239); break;
                case 5: CtrlAnalogH = (byte)(value ? CtrlAnalogH | 32 : CtrlAnalogH & 223); break;
                case 6: CtrlAnalogH = (byte)(value ? CtrlAnalogH | 64 : CtrlAnalogH & 191); break;
                case 7: CtrlAnalogH = (byte)(value ? CtrlAnalogH | 128 : CtrlAnalogH & 127); break;
            }
        }

        /// <summary>
        /// Digital sources use the same bit layout as the analog ones, in CtrlDigitalL and
        /// CtrlDigitalH.
        /// </summary>
        public bool GetCtrlDigitalOn(int sourcenumber)
        {
            switch (sourcenumber)
            {
                case 0: return (CtrlDigitalL & 1) > 0;
                case 1: return (CtrlDigitalL & 2) > 0;
                case 2: return (CtrlDigitalL & 4) > 0;
                case 3: return (CtrlDigitalL & 8) > 0;
                case 4: return (CtrlDigitalH & 1) > 0;
                case 5: return (CtrlDigitalH & 2) > 0;
                case 6: return (CtrlDigitalH & 4) > 0;
                case 7: return (CtrlDigitalH & 8) > 0;
                default: return false;
            }
        }

        public void SetCtrlDigitalOn(int sourcenumber, bool value)
        {
            switch (sourcenumber)
            {
                case 0: CtrlDigitalL = (byte)(value ? CtrlDigitalL | 1 : CtrlDigitalL & 254); break;
                case 1: CtrlDigitalL = (byte)(value ? CtrlDigitalL | 2 : CtrlDigitalL & 253); break;
                case 2: CtrlDigitalL = (byte)(value ? CtrlDigitalL | 4 : CtrlDigitalL & 251); break;
                case 3: CtrlDigitalL = (byte)(value ? CtrlDigitalL | 8 : CtrlDigitalL & 247); break;
                case 4: CtrlDigitalH = (byte)(value ? CtrlDigitalH | 1 : CtrlDigitalH & 254); break;
                case 5: CtrlDigitalH = (byte)(value ? CtrlDigitalH | 2 : CtrlDigitalH & 253); break;
                case 6: CtrlDigitalH = (byte)(value ? CtrlDigitalH | 4 : CtrlDigitalH & 251); break;
                case 7: CtrlDigitalH = (byte)(value ? CtrlDigitalH | 8 : CtrlDigitalH & 247); break;
            }
        }

        /// <summary>
        /// GetChannelFrequency and SetChannelFrequency use these same bits, so changing the digital
        /// type also changes the reported frequency.
        /// </summary>
        public bool GetCtrlDigitalType(int sourcenumber)
        {
            switch (sourcenumber)
            {
                case 0: return (CtrlDigitalL & 16) > 0;
                case 1: return (CtrlDigitalL & 32) > 0;
                case 2: return (CtrlDigitalL & 64) > 0;
                case 3: return (CtrlDigitalL & 128) > 0;
                case 4: return (CtrlDigitalH & 16) > 0;
                case 5: return (CtrlDigitalH & 32) > 0;
                case 6: return (CtrlDigitalH & 64) > 0;
                case 7: return (CtrlDigitalH & 128) > 0;
                default: return false;
            }
        }

        public void SetCtrlDigitalType(int sourcenumber, bool value)
        {
            switch (sourcenumber)
            {
                case 0: CtrlDigitalL = (byte)(value ? CtrlDigitalL | 16 : CtrlDigitalL & 239); break;
                case 1: CtrlDigitalL = (byte)(value ? CtrlDigitalL | 32 : CtrlDigitalL & 223); break;
                case 2: CtrlDigitalL = (byte)(value ? CtrlDigitalL | 64 : CtrlDigitalL & 191); break;
                case 3: CtrlDigitalL = (byte)(value ? CtrlDigitalL | 128 : CtrlDigitalL & 127); break;
                case 4: CtrlDigitalH = (byte)(value ? CtrlDigitalH | 16 : CtrlDigitalH & 239); break;
                case 5: CtrlDigitalH = (byte)(value ? CtrlDigitalH | 32 : CtrlDigitalH & 223); break;
                case 6: CtrlDigitalH = (byte)(value ? CtrlDigitalH | 64 : CtrlDigitalH & 191); break;
                case 7: CtrlDigitalH = (byte)(value ? CtrlDigitalH | 128 : CtrlDigitalH & 127); break;
            }
        }

        /// <summary>
        /// Kanalfrequenz: 0 = Hi
        /// </summary>
        /// <param name="sourcenumber"></param>
        /// <returns></returns>
        public int GetChannelFrequency(int sourcenumber)
        {
            // Reads the source's digital type bit and inverts it: a set bit gives 0 and a clear
            // bit gives 1. Numbers outside 0..7 leave result false and so return 1.
            bool result = false;
            switch (sourcenumber)
            {
                case 0: result = (CtrlDigitalL & 16) > 0; break;
                case 1: result = (CtrlDigitalL & 32) > 0; break;
                case 2: result = (CtrlDigitalL & 64) > 0; break;
                case 3: result = (CtrlDigitalL & 128) > 0; break;
                case 4: result = (CtrlDigitalH & 16) > 0; break;
                case 5: result = (CtrlDigitalH & 32) > 0; break;
                case 6: result = (CtrlDigitalH & 64) > 0; break;
                case 7: result = (CtrlDigitalH & 128) > 0; break;
            }
            return result ? 0 : 1;
        }

        /// <summary>
        /// Kanalfrequenz: 0 = Hi
        /// </summary>
        /// <param name="sourcenumber"></param>
        /// <param name="value"></param>
        public void SetChannelFrequency(int sourcenumber, int value)
        {
            // Only 0 sets the bit; any other value clears it, so 1 and 2 store the same state.
            bool bit = value == 0;
            switch (sourcenumber)
            {
                case 0: CtrlDigitalL = (byte)(bit ? CtrlDigitalL | 16 : CtrlDigitalL & 239); break;
                case 1: CtrlDigitalL = (byte)(bit ? CtrlDigitalL | 32 : CtrlDigitalL & 223); break;
                case 2: CtrlDigitalL = (byte)(bit ? CtrlDigitalL | 64 : CtrlDigitalL & 191); break;
                case 3: CtrlDigitalL = (byte)(bit ? CtrlDigitalL | 128 : CtrlDigitalL & 127); break;
                case 4: CtrlDigitalH = (byte)(bit ? CtrlDigitalH | 16 : CtrlDigitalH & 239); break;
                case 5: CtrlDigitalH = (byte)(bit ? CtrlDigitalH | 32 : CtrlDigitalH & 223); break;
                case 6: CtrlDigitalH = (byte)(bit ? CtrlDigitalH | 64 : CtrlDigitalH & 191); break;
                case 7: CtrlDigitalH = (byte)(bit ? CtrlDigitalH | 128 : CtrlDigitalH & 127); break;
            }
        }
    }
}

/*
 * Reads and writes the test parameters of an RLBK2 record directly in the DevData byte array held
 * by SpecializationBase, using a fixed offset for each property. Byte 0 holds the format marker
 * that Reset writes, and the bytes after it carry each layout's numbers, fixed-size sub-blocks and
 * a zero-padded text block. Array-valued getters return copies, so edits must be written back
 * through the matching setter or Set method.
 */
namespace NORDELIX.DL.Specialization
{
    using System;
    using NORDELIX.Sys;

    /// <summary>
    /// One RLBK2 record holds several alternative layouts (DORREVAN, SP, G469, W400) over the same
    /// bytes. DORREVAN_Vorschrift, SP_ZulVerlust, G469_Nennweite and the first W400 section all start at
    /// offset 2, so writing a field of one layout overwrites fields of the others. Only the layout
    /// matching the current test type is meaningful.
    /// </summary>
    public class RLBK2 : SpecializationBase
    {
        public RLBK2(DeviceClass devclass, DeviceStruct data)
            : base(devclass, data, Variation.RLBK2)
        {
            return;
        }

        /// <summary>
        /// Offset 254 lies past every text block (DORREVAN text ends at 233, G469 at 250, W400 at 253),
        /// so the subtype survives writes to any layout's fields.
        /// </summary>
        public TestTypeRLBK2 SubTyp
        {
            get { return (TestTypeRLBK2)DevData.Data[254]; }
            set { DevData.Data[254] = (byte)value; }
        }

        /// <summary>
        /// The marker, variant and subtype are written after DevData.Reset so that whatever that
        /// call writes doesn't replace them; SubTyp None leaves no layout selected.
        /// </summary>
        public void Reset()
        {
            DevData.Reset();
            // Das Datenformat ändert sich.
            DevData.Data[0] = 0x02;
            Variante = Variation.RLBK2;
            SubTyp = TestTypeRLBK2.None;
        }

        // D7-VD4-DORREVAN-Vorschrift.
        public short DORREVAN_Vorschrift
        {
            get { return (short)DevData.GetInt16(2); }
            set { DevData.SetInt16(2, (short)value); }
        }

        // D8-VD1-DORREVAN-Pruefart.
        public short DORREVAN_Pruefart
        {
            get { return (short)DevData.GetInt16(4); }
            set { DevData.SetInt16(4, (short)value); }
        }

        // D8-VD2-DORREVAN-Durchmesser.
        public uint DORREVAN_Durchmesser
        {
            // DORREVAN's remaining numbers come after its text block (6..233), as 4-byte values
            // starting at 234.
            get { return DevData.GetUInt32(234); }
            set { DevData.SetUInt32(234, (uint)value); }
        }

        // D8-VD3-DORREVAN-Grundwasser.
        public uint DORREVAN_Grundwasser
        {
            get { return DevData.GetUInt32(238); }
            set { DevData.SetUInt32(238, (uint)value); }
        }

        // D8-VD4-DORREVAN-Laenge.
        public uint DORREVAN_Laenge
        {
            get { return DevData.GetUInt32(242); }
            set { DevData.SetUInt32(242, (uint)value); }
        }

        // D9-VD3-DORREVAN-Beruhigung.
        public uint DORREVAN_Beruhigung
        {
            get { return DevData.GetUInt32(246); }
            set { DevData.SetUInt32(246, (uint)value); }
        }

        // D9-VD4-DORREVAN-PruefZeit.
        public uint DORREVAN_PruefZeit
        {
            get { return DevData.GetUInt32(250); }
            set { DevData.SetUInt32(250, (uint)value); }
        }

        // DB-VD1..D7-DORREVAN-Text (228 Bytes).
        public byte[] DORREVAN_Text
        {
            // Returns a 228-byte copy of offsets 6..233; changing the returned array does not
            // change the record.
            get
            {
                byte[] data = new byte[228];
                Array.Copy(DevData.Data, 6, data, 0, 228);
                return data;
            }

            set
            {
                // Shorter input is zero-padded and longer input cut to 228 bytes, so the whole
                // block is always rewritten; e.g. a 10-byte value fills 6..15 and zeroes 16..233.
                // A null value throws at value.Length.
                byte[] data = new byte[228];
                int len = Math.Min(228, value.Length);
                Array.Copy(value, 0, data, 0, len);
                Array.Copy(data, 0, DevData.Data, 6, 228);
            }
        }

        // D7-VD3-SP-Vorschrift.
        public SByte SP_Vorschrift
        {
            // Byte 1 is read as signed, so a stored 0xFF comes back as -1; W400_Verfahren reads
            // the same byte.
            get { return (SByte)DevData.Data[1]; }
            set { DevData.Data[1] = (byte)value; }
        }

        // D7-VD5-SP-ZulVerlust.
        public uint SP_ZulVerlust
        {
            get { return DevData.GetUInt32(2); }
            set { DevData.SetUInt32(2, value); }
        }

        // D8-VD5-SP-MaxDiffHoehe.
        public uint SP_MaxDiffHoehe
        {
            // SP_MaxDiffHoehe at 6..9 sits just before the two 17-byte SP sections, which start at
            // 10.
            get { return DevData.GetUInt32(6); }
            set { DevData.SetUInt32(6, value); }
        }

        // D12-VD3-SP-Faktor1.
        public uint SP_Faktor1
        {
            // SP's remaining settings follow from 146 on: 4-byte values up to 177, then Pruefart
            // and Optionen as 16-bit values at 178 and 180.
            get { return DevData.GetUInt32(146); }
            set { DevData.SetUInt32(146, value); }
        }

        // D12-VD4-SP-Faktor2.
        public uint SP_Faktor2
        {
            get { return DevData.GetUInt32(150); }
            set { DevData.SetUInt32(150, value); }
        }

        // D12-VD5-SP-Faktor3.
        public uint SP_Faktor3
        {
            get { return DevData.GetUInt32(154); }
            set { DevData.SetUInt32(154, value); }
        }

        // D13-VD1-SP-Freispiegelstand.
        public uint SP_Freispiegelstand
        {
            get { return DevData.GetUInt32(158); }
            set { DevData.SetUInt32(158, value); }
        }

        // D13-VD2-SP-HoeheUeberNull.
        public uint SP_HoeheUeberNull
        {
            get { return DevData.GetUInt32(162); }
            set { DevData.SetUInt32(162, value); }
        }

        // D13-VD3-SP-Haltungslaenge.
        public uint SP_Haltungslaenge
        {
            get { return DevData.GetUInt32(166); }
            set { DevData.SetUInt32(166, value); }
        }

        // D13-VD4-SP-Beruhigzeit.
        public uint SP_Beruhigzeit
        {
            get { return DevData.GetUInt32(170); }
            set { DevData.SetUInt32(170, value); }
        }

        // D13-VD5-SP-Pruefzeit.
        public uint SP_Pruefzeit
        {
            get { return DevData.GetUInt32(174); }
            set { DevData.SetUInt32(174, value); }
        }

        // D14-VD1-SP-Pruefart.
        public short SP_Pruefart
        {
            get { return (short)DevData.GetInt16(178); }
            set { DevData.SetInt16(178, (short)value); }
        }

        // D14-VD2-SP-Optionen.
        public ushort SP_Optionen
        {
            get { return DevData.GetUInt16(180); }
            set { DevData.SetUInt16(180, (ushort)value); }
        }

        // SP_Abschnitte[2].
        public SectionRLBK2 GetSP_Abschnitte(int index)
        {
            // Section i occupies 17 bytes from 10 + i*17, so index 0 is 10..26 and index 1 is
            // 27..43. The index is not range-checked here; a range past the end of the record
            // makes Array.Copy throw.
            SectionRLBK2 data = new SectionRLBK2();
            Array.Copy(DevData.Data, 10 + index * 17, data.Data, 0, 17);
            return data;
        }

        public void SetSP_Abschnitte(int index, SectionRLBK2 section)
        {
            // Copies the first 17 bytes of section.Data, which must hold at least that many.
            Array.Copy(section.Data, 0, DevData.Data, 10 + index * 17, 17);
            return;
        }

        // D7-VD5-G469-Nennweite.
        public ushort G469_Nennweite
        {
            get { return DevData.GetUInt16(2); }
            set { DevData.SetUInt16(2, value); }
        }

        // D7-VD6-G469-Durchmesser.
        public ushort G469_Durchmesser
        {
            get { return DevData.GetUInt16(4); }
            set { DevData.SetUInt16(4, value); }
        }

        // D7-VD7-G469-Wanddicke.
        public ushort G469_Wanddicke
        {
            get { return DevData.GetUInt16(6); }
            set { DevData.SetUInt16(6, value); }
        }

        // D8-VD1-G469-Laenge.
        public uint G469_Laenge
        {
            // G469 packs its values back to back: three 16-bit sizes at 2..7, three 32-bit values
            // at 8..19, then RohrFrei as a 16-bit value at 20.
            get { return DevData.GetUInt32(8); }
            set { DevData.SetUInt32(8, value); }
        }

        // D8-VD2-G469-Pruefdruck.
        public uint G469_Pruefdruck
        {
            get { return DevData.GetUInt32(12); }
            set { DevData.SetUInt32(12, value); }
        }

        // D8-VD3-G469-ZulDeltaP.
        public uint G469_ZulDeltaP
        {
            get { return DevData.GetUInt32(16); }
            set { DevData.SetUInt32(16, value); }
        }

        // D8-VD4-G469-RohrFrei.
        public ushort G469_RohrFrei
        {
            get { return DevData.GetUInt16(20); }
            set { DevData.SetUInt16(20, value); }
        }

        // D8-VD5-G469-SensorP.
        public int G469_SensorP
        {
            get { return DevData.Data[22]; }
            // The value is clamped to 0..255 before the cast, so -5 stores 0 and 300 stores 255.
            set { DevData.Data[22] = (byte)(value < 0 ? 0 : (value > 255 ? 255 : value)); }
        }

        // D8-VD5-G469-SensorT.
        public int G469_SensorT
        {
            get { return DevData.Data[23]; }
            set { DevData.Data[23] = (byte)(value < 0 ? 0 : (value > 255 ? 255 : value)); }
        }

        // D9-VD1-G469-Datum.
        public DateTime G469_Datum
        {
            get
            {
                // The year is a 16-bit value at 24, and month and day are single bytes at 26 and
                // 27. Bytes that don't form a valid date, such as a zero month or day, make the
                // DateTime constructor throw ArgumentOutOfRangeException.
                ushort year = DevData.GetUInt16(24);
                int month = DevData.Data[26];
                int day = DevData.Data[27];
                return new DateTime(year, month, day);
            }

            set
            {
                // Only the date is stored; the time of day is dropped, so reading the property
                // back gives midnight.
                DevData.SetUInt16(24, (ushort)value.Year);
                DevData.Data[26] = (byte)value.Month;
                DevData.Data[27] = (byte)value.Day;
                return;
            }
        }

        // D9-VD2-G469-ValidFlag.
        public byte G469_ValidFlag
        {
            get { return DevData.Data[28]; }
            set { DevData.Data[28] = value; }
        }

        // DB-VD1..D7-G469-Text (222 Bytes).
        public byte[] G469_Text
        {
            get
            {
                byte[] data = new byte[222];
                // The text block spans 29..250, right after the valid flag at 28.
                Array.Copy(DevData.Data, 29, data, 0, 222);
                return data;
            }

            // Zero-pads or truncates to 222 bytes, like the DORREVAN text setter.
            set
            {
                byte[] data = new byte[222];
                int len = Math.Min(222, value.Length);
                Array.Copy(value, 0, data, 0, len);
                Array.Copy(data, 0, DevData.Data, 29, 222);
            }
        }

        // D8-VD1-W400-Optionen.
		public byte G469_Options
		{
			// A single byte at 251, just after the G469 text block.
			get { return DevData.Data[251]; }
			set { DevData.Data[251] = (byte)value; }
		}

        // D7-VD3-W400-Verfahren.
        public SByte W400_Verfahren
        {
            get { return (SByte)DevData.Data[1]; }
            set { DevData.Data[1] = (byte)value; }
        }

        // W400_Abschnitte[5].
        public SectionRLBK2_W400 GetW400_Abschnitt(int index)
        {
            // Section i is 16 bytes starting at 2 + i*16, so index 0 covers 2..17 and index 4
            // covers 66..81. A copy is returned; change it and pass it to SetW400_Abschnitt to
            // store it.
            SectionRLBK2_W400 data = new SectionRLBK2_W400();
            Array.Copy(DevData.Data, 2 + index * 16, data.Data, 0, 16);
            return data;
        }

        public void SetW400_Abschnitt(int index, SectionRLBK2_W400 section)
        {
            Array.Copy(section.Data, 0, DevData.Data, 2 + index * 16, 16);
            return;
        }

        // D12-VD2-W400-MDP.
        public uint W400_MDP
        {
            get { return DevData.GetUInt32(66); }
            set { DevData.SetUInt32(66, value); }
        }

        // D12-VD3-W400-STP.
        public uint W400_STP
        {
            get { return DevData.GetUInt32(70); }
            set { DevData.SetUInt32(70, value); }
        }

        // D12-VD4-W400-P-ab.
        public uint W400_P_ab
        {
            get { return DevData.GetUInt32(74); }
            set { DevData.SetUInt32(74, value); }
        }

        // DB-VD1..D7-W400-Text (176 Bytes).
        public byte[] W400_Text
        {
            get
            {
                // A copy of offsets 78..253; the setter pads or truncates to 176 bytes, like the
                // other text setters.
                byte[] data = new byte[176];
                Array.Copy(DevData.Data, 78, data, 0, 176);
                return data;
            }

            set
            {
                byte[] data = new byte[176];
                int len = Math.Min(176, value.Length);
                Array.Copy(value, 0, data, 0, len);
                Array.Copy(data, 0, DevData.Data, 78, 176);
            }
        }
    }
}

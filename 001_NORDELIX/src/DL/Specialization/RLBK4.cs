/*
 * Maps an RLBK4 record onto DevData: format marker and header bytes 1..7, 24-byte sections from
 * offset 8, sensor bytes at 200..202, 32-bit test values at 204..247, and a 1280-byte text area
 * from 256 holding zero-terminated strings. SectionRLBK4 is the 24-byte unit that GetAbschnitt and
 * SetAbschnitt copy in and out. The test-specific properties at the end are aliases over the five
 * Spezifisch slots. HoleTextliste and SetzeTextliste convert the text area to and from a list of
 * strings.
 */
namespace NORDELIX.DL.Specialization
{
    using System;
    using System.Collections.Generic;
    using NORDELIX.Sys;

    /// <summary>
    /// Two 16-bit words at 0 and 2 followed by five 32-bit values at 4..23; Data is filled by
    /// RLBK4.GetAbschnitt and stored back with SetAbschnitt.
    /// </summary>
    public class SectionRLBK4 : DeviceStruct
    {
        public SectionRLBK4()
            : base(24)
        {
            return;
        }

        public UInt16 Optionen
        {
            get { return GetUInt16(0); }
            set { SetUInt16(0, value); }
        }

        public UInt16 Spezial
        {
            get { return GetUInt16(2); }
            set { SetUInt16(2, value); }
        }

        public UInt32 Wert1
        {
            get { return GetUInt32(4); }
            set { SetUInt32(4, value); }
        }

        public UInt32 Wert2
        {
            get { return GetUInt32(8); }
            set { SetUInt32(8, value); }
        }

        public UInt32 Wert3
        {
            get { return GetUInt32(12); }
            set { SetUInt32(12, value); }
        }

        public UInt32 Wert4
        {
            get { return GetUInt32(16); }
            set { SetUInt32(16, value); }
        }

        public UInt32 Wert5
        {
            get { return GetUInt32(20); }
            set { SetUInt32(20, value); }
        }
    }

    public class RLBK4 : SpecializationBase
    {
        public RLBK4(DeviceClass devclass, DeviceStruct data)
            : base(devclass, data, Variation.RLBK4)
        {
            return;
        }

        /// <summary>
        /// Byte fields go back to 0 and the 32-bit test values to 0xFFFFFFFF; everything here is
        /// written after DevData.Reset, so these values are what remains.
        /// </summary>
        public void Reset()
        {
            DevData.Reset();
            // Das Datenformat ändert sich.
            DevData.Data[0] = 0x04;
            Variante = Variation.RLBK4;
            Typ = TestTypeRLBK4.None;
            Verfahren = 0;
            Pruefart = 0;
            Optionen = 0;
            Sensor1 = 0;
            Sensor2 = 0;
            Sensor3 = 0;
            Beruhigungszeit = 0xFFFFFFFF;
            Pruefzeit = 0xFFFFFFFF;
            Pruefdruck = 0xFFFFFFFF;
            ZulAenderung = 0xFFFFFFFF;
            Zusatzwert = 0xFFFFFFFF;
            // Wasserstand through Faktor3 are aliases of Spezifisch1..5, so these writes hit the
            // same bytes as the Spezifisch lines below.
            Wasserstand = 0xFFFFFFFF;
            Strecke = 0xFFFFFFFF;
            Faktor1 = 0xFFFFFFFF;
            Faktor2 = 0xFFFFFFFF;
            Faktor3 = 0xFFFFFFFF;
            Gesamtvolumen = 0xFFFFFFFF;
            Spezifisch1 = 0xFFFFFFFF;
            Spezifisch2 = 0xFFFFFFFF;
            Spezifisch3 = 0xFFFFFFFF;
            Spezifisch4 = 0xFFFFFFFF;
            Spezifisch5 = 0xFFFFFFFF;
            Anzahl = 0;
        }

        // VD[1-VD7]-Typ D7.
        public TestTypeRLBK4 Typ
        {
            get { return (TestTypeRLBK4)DevData.Data[1]; }
            set { DevData.Data[1] = (byte)value; }
        }

        // VD[1-VD7]-Verfahren D8.
        public byte Verfahren
        {
            get { return DevData.Data[2]; }
            set { DevData.Data[2] = (byte)value; }
        }

        // VD[1-VD7]-Pruefart D9.
        public byte Pruefart
        {
            get { return DevData.Data[3]; }
            set { DevData.Data[3] = (byte)value; }
        }

        // VD[1-VD7]-Optionen D13.
        public byte Optionen
        {
            get { return DevData.Data[6]; }
            set { DevData.Data[6] = (byte)value; }
        }

        /// <summary>
        /// True when any bit of flag is set in Optionen, so a multi-bit flag needs only one of its
        /// bits; flag 0 always gives false.
        /// </summary>
        public bool GetOption(byte flag)
        {
            return (Optionen & flag) > 0;
        }

        /// <summary>
        /// Reads Optionen, sets or clears the flag's bits and writes the byte back, leaving the
        /// other bits unchanged; e.g. 0x05 with SetOption(0x04, false) becomes 0x01.
        /// </summary>
        public void SetOption(byte flag, bool value)
        {
            byte options = Optionen;

            if (value)
            {
                options |= flag;
            }
            else
            {
                options &= (byte)~flag;
            }

            Optionen = options;
            return;
        }

        // VD[1-VD7]-Anzahl D14.
        public byte Anzahl
        {
            get { return DevData.Data[7]; }
            set { DevData.Data[7] = (byte)value; }
        }

        // VD[1-VD7]-Abschnitt[12].
        public SectionRLBK4 GetAbschnitt(int index)
        {
            // Section i starts at 8 + i*24, so index 0 is 8..31 and index 1 is 32..55. The index
            // is not checked, and a copy is returned, so changes must be stored with SetAbschnitt.
            SectionRLBK4 data = new SectionRLBK4();
            Array.Copy(DevData.Data, 8 + index * 24, data.Data, 0, 24);
            return data;
        }

        public void SetAbschnitt(int index, SectionRLBK4 section)
        {
            // Copies the first 24 bytes of section.Data into the record at 8 + index*24.
            Array.Copy(section.Data, 0, DevData.Data, 8 + index * 24, 24);
            return;
        }

        // VD[1-VD7]-Sensor1 D41.
        public int Sensor1
        {
            get { return (int)DevData.Data[200]; }
            // Negative values store 0. Values above 255 are not clamped, and the byte cast keeps
            // only the low 8 bits, so 300 stores 44 in an unchecked context.
            set { DevData.Data[200] = (byte)(value < 0 ? 0 : value); }
        }

        // VD[1-VD7]-Sensor2 D41.
        public int Sensor2
        {
            get { return (int)DevData.Data[201]; }
            set { DevData.Data[201] = (byte)(value < 0 ? 0 : value); }
        }

        // VD[1-VD7]-Sensor3 D41.
        public int Sensor3
        {
            get { return (int)DevData.Data[202]; }
            set { DevData.Data[202] = (byte)(value < 0 ? 0 : value); }
        }

        // VD[1-VD7]-Beruhigungszeit.
        public UInt32 Beruhigungszeit
        {
            // Beruhigungszeit through Gesamtvolumen are consecutive 32-bit values from 204 to 247,
            // one every 4 bytes.
            get { return DevData.GetUInt32(204); }
            set { DevData.SetUInt32(204, value); }
        }

        // VD[1-VD7]-Pruefzeit.
        public UInt32 Pruefzeit
        {
            get { return DevData.GetUInt32(208); }
            set { DevData.SetUInt32(208, value); }
        }

        // VD[1-VD7]-Pruefdruck.
        public UInt32 Pruefdruck
        {
            get { return DevData.GetUInt32(212); }
            set { DevData.SetUInt32(212, value); }
        }

        // VD[1-VD7]-ZulAenderung.
        public UInt32 ZulAenderung
        {
            get { return DevData.GetUInt32(216); }
            set { DevData.SetUInt32(216, value); }
        }

        // VD[1-VD7]-Zusatzwert.
        public UInt32 Zusatzwert
        {
            get { return DevData.GetUInt32(220); }
            set { DevData.SetUInt32(220, value); }
        }

        // VD[1-VD7]-Spezifisch1.
        public UInt32 Spezifisch1
        {
            get { return DevData.GetUInt32(224); }
            set { DevData.SetUInt32(224, value); }
        }

        // VD[1-VD7]-Spezifisch2.
        public UInt32 Spezifisch2
        {
            get { return DevData.GetUInt32(228); }
            set { DevData.SetUInt32(228, value); }
        }

        // VD[1-VD7]-Spezifisch3.
        public UInt32 Spezifisch3
        {
            get { return DevData.GetUInt32(232); }
            set { DevData.SetUInt32(232, value); }
        }

        // VD[1-VD7]-Spezifisch4.
        public UInt32 Spezifisch4
        {
            get { return DevData.GetUInt32(236); }
            set { DevData.SetUInt32(236, value); }
        }

        // VD[1-VD7]-Spezifisch5.
        public UInt32 Spezifisch5
        {
            get { return DevData.GetUInt32(240); }
            set { DevData.SetUInt32(240, value); }
        }

        // VD[1-VD7]-Gesamtvolumen.
        public UInt32 Gesamtvolumen
        {
            get { return DevData.GetUInt32(244); }
            set { DevData.SetUInt32(244, value); }
        }

        // TEXT[0-VD7].
        public byte[] Text
        {
            get
            {
                // A copy of the full 1280-byte text area, offsets 256..1535.
                byte[] data = new byte[1280];
                Array.Copy(DevData.Data, 256, data, 0, 1280);
                return data;
            }

            set
            {
                // Pads with zeros or cuts to 1280 bytes; the padding zeros read back as empty
                // strings in HoleTextliste.
                byte[] data = new byte[1280];
                int len = Math.Min(1280, value.Length);
                Array.Copy(value, 0, data, 0, len);
                Array.Copy(data, 0, DevData.Data, 256, 1280);
            }
        }

        /// <summary>
        /// Splits the text area at each zero byte and maps every other byte straight to the char
        /// with the same code, so each zero byte ends one string, and adjacent zeros give empty
        /// strings. Example: A B 0 0 C 0 followed by zeros gives AB, empty, C, and then one empty
        /// entry for each further zero. A non-negative anzahl pads with empty strings or drops
        /// entries from the end to give exactly that count, so anzahl 3 gives AB, empty, C.
        /// </summary>
        public List<string> HoleTextliste(int anzahl = -1)
        {
            List<string> list = new List<string>();
            string str = "";

            for (int i = 256; i < 256 + 5 * 256; i += 1)
            {
                if (DevData.Data[i] == 0)
                {
                    list.Add(str);
                    str = "";
                }
                else
                {
                    str += ((char)DevData.Data[i]).ToString();
                    // A string that runs up to the last byte has no terminator, so it is added
                    // here; otherwise it would be lost.
                    if (i == 255 + 5 * 256)
                    {
                        list.Add(str);
                    }
                }
            }

            // With the default of -1, the raw list, with one entry per zero byte, is returned
            // unchanged.
            if (anzahl >= 0)
            {
                while (list.Count < anzahl)
                {
                    list.Add("");
                }

                while (list.Count > anzahl)
                {
                    list.RemoveAt(list.Count - 1);
                }
            }

            return list;
        }

        /// <summary>
        /// Writes each text followed by a 0 terminator into a zeroed 1280-byte buffer, storing each
        /// char as its low byte, and always copies the whole buffer over the text area. Bytes past
        /// 1280 are dropped but pos keeps counting, so the result is false when the texts need more
        /// room. Each text needs its length plus one, so AB and C need 5 bytes and return true. An
        /// empty list clears the area, and a null entry throws.
        /// </summary>
        public bool SetzeTextliste(List<string> texts)
        {
            byte[] bfr = new byte[256 * 5];
            int  pos = 0;

            for (int i = 0; i < texts.Count; i++)
            {
                string text = texts[i];

                for (int j = 0; j < text.Length; j += 1)
                {
                    if (pos < 256 * 5)
                    {
                        bfr[pos] = (byte)text[j];
                    }

                    pos += 1;
                }

                if (pos < 256 * 5)
                {
                    bfr[pos] = 0;
                }

                // The terminator is counted even when it no longer fits, so a text whose last char
                // lands on byte 1280 makes the result false.
                pos += 1;
            }

            Array.Copy(bfr, 0, DevData.Data, 256, 256 * 5);

            return pos <= 256 * 5;
        }

        // VD[1-VD7]-Wasserstand entspricht spezifisch1 (VD1).
        public UInt32 Wasserstand
        {
            // Wasserstand through Faktor3 and the W400, STIGG, G469 and GE101 names below all
            // alias Spezifisch1..5 at 224..243. Writing W400_Zeit1, for example, also changes
            // Wasserstand and GE101_PruefzeitFP.
            get { return Spezifisch1; }
            set { Spezifisch1 = value; }
        }

        // VD[1-VD7]-Strecke entspricht spezifisch2 (VD2).
        public UInt32 Strecke
        {
            get { return Spezifisch2; }
            set { Spezifisch2 = value; }
        }

        // VD[1-VD7]-Faktor1 entspricht spezifisch3 (VD3).
        public UInt32 Faktor1
        {
            get { return Spezifisch3; }
            set { Spezifisch3 = value; }
        }

        // VD[1-VD7]-Faktor2 entspricht spezifisch4 (VD4).
        public UInt32 Faktor2
        {
            get { return Spezifisch4; }
            set { Spezifisch4 = value; }
        }

        // VD[1-VD7]-Faktor3 entspricht spezifisch5 (VD5).
        public UInt32 Faktor3
        {
            get { return Spezifisch5; }
            set { Spezifisch5 = value; }
        }

        // VD[1-VD7]-Zeit1 entspricht spezifisch1 (VD1).
        public UInt32 W400_Zeit1
        {
            get { return Spezifisch1; }
            set { Spezifisch1 = value; }
        }

        // VD[1-VD7]-Zeit2 entspricht spezifisch2 (VD2).
        public UInt32 W400_Zeit2
        {
            get { return Spezifisch2; }
            set { Spezifisch2 = value; }
        }

        // VD[1-VD7]-Zeit3 entspricht spezifisch3 (VD3).
        public UInt32 W400_Zeit3
        {
            get { return Spezifisch3; }
            set { Spezifisch3 = value; }
        }

        // VD[1-VD7]-Zeit4 entspricht spezifisch4 (VD4).
        public UInt32 W400_Zeit4
        {
            get { return Spezifisch4; }
            set { Spezifisch4 = value; }
        }

        // VD[1-VD7]-Zeit5 entspricht spezifisch5 (VD5).
        public UInt32 W400_Zeit5
        {
            get { return Spezifisch5; }
            set { Spezifisch5 = value; }
        }

        // VD[1-VD7]-Zeit1 entspricht spezifisch1 (VD1).
        public UInt32 STIGG_Zeit1
        {
            get { return Spezifisch1; }
            set { Spezifisch1 = value; }
        }

        // VD[1-VD7]-Zeit2 entspricht spezifisch2 (VD2).
        public UInt32 STIGG_Zeit2
        {
            get { return Spezifisch2; }
            set { Spezifisch2 = value; }
        }

        // VD[1-VD7]-Zeit3 entspricht spezifisch3 (VD3).
        public UInt32 STIGG_Zeit3
        {
            get { return Spezifisch3; }
            set { Spezifisch3 = value; }
        }

        // VD[1-VD7]-Zeit4 entspricht spezifisch4 (VD4).
        public UInt32 STIGG_Zeit4
        {
            get { return Spezifisch4; }
            set { Spezifisch4 = value; }
        }

        // VD[1-VD7]-Pruefzeit2 entspricht spezifisch1 (VD1).
        public UInt32 G469_Pruefzeit2
        {
            // The G469 names reuse only the first three slots; Spezifisch4 and Spezifisch5 have no
            // G469 name.
            get { return Spezifisch1; }
            set { Spezifisch1 = value; }
        }

        // VD[1-VD7]-ZulAenderung2 entspricht spezifisch2 (VD2).
        public UInt32 G469_ZulAenderung2
        {
            get { return Spezifisch2; }
            set { Spezifisch2 = value; }
        }

        // VD[1-VD7]-Ruhezeit2 entspricht spezifisch3 (VD3).
        public UInt32 G469_Ruhezeit2
        {
            get { return Spezifisch3; }
            set { Spezifisch3 = value; }
        }

        // VD[1-VD7]-PruefzeitFP entspricht spezifisch1 (VD1).
        public UInt32 GE101_PruefzeitFP
        {
            // The GE101 names likewise map onto Spezifisch1..3.
            get { return Spezifisch1; }
            set { Spezifisch1 = value; }
        }

        // VD[1-VD7]-PruefdruckFP entspricht spezifisch2 (VD2).
        public UInt32 GE101_PruefdruckFP
        {
            get { return Spezifisch2; }
            set { Spezifisch2 = value; }
        }

        // VD[1-VD7]-ZulAenderungFP entspricht spezifisch3 (VD3).
        public UInt32 GE101_ZulAenderungFP
        {
            get { return Spezifisch3; }
            set { Spezifisch3 = value; }
        }
    }
}

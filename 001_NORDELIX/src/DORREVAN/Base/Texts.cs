/*
 * Holds nineteen text fields in a fixed array. Fields are reached by index through GetText and
 * SetText, or through named properties that are each bound to one slot. Data stores the texts by
 * index, so the slot of each property must stay fixed for stored blobs to read back into the same
 * fields. Slots start as "" after Reset.
 */
using NORDELIX.Sys;
using System;


namespace NORDELIX.DORREVAN.Base
{
    public class Texts
    {
        private readonly string[]  texts;

        public Texts()
        {
            // 19 matches the named properties for slots 0 to 18 and is reported as Count.
            texts = new string[19];
            Reset();
        }

        public void Reset()
        {
            for (int i=0; i<texts.Length; i++) texts[i] = "";
        }

        /// <summary>
        /// Copies every slot's string from source; a null source clears all slots to "".
        /// </summary>
        public void CopyFrom(Texts source)
        {
            if (source == null) Reset(); else source.texts.CopyTo(texts, 0);
        }

        public int Count => texts.Length;

        /// <summary>
        /// An out-of-range index returns "" instead of throwing.
        /// </summary>
        public string GetText(int index)
        {
            return (index >= 0) && (index < texts.Length) ? texts[index] : "";
        }

        /// <summary>
        /// An out-of-range index is ignored.
        /// </summary>
        public void SetText(int index, string value)
        {
            if ((index >= 0) && (index < texts.Length)) texts[index] = value;
        }

        /// <summary>
        /// The named properties index the array directly, without the range check of GetText and
        /// SetText.
        /// </summary>
        public string Auftraggeber { get => texts[0]; set => texts[0] = value; }
        public string Projektleitung { get => texts[1]; set => texts[1] = value; }
        public string Auftragnehmer { get => texts[2]; set => texts[2] = value; }
        public string Pruefobjekt { get => texts[3]; set => texts[3] = value; }
        public string Geraetefuehrer { get => texts[4]; set => texts[4] = value; }
        public string Adresse1 { get => texts[5]; set => texts[5] = value; }
        public string Adresse2 { get => texts[6]; set => texts[6] = value; }
        public string Ort { get => texts[7]; set => texts[7] = value; }
        public string Abschnitt { get => texts[8]; set => texts[8] = value; }
        public string Haltungsnummer { get => texts[9]; set => texts[9] = value; }
        public string Geraet { get => texts[10]; set => texts[10] = value; }
        public string Bemerkungen { get => texts[11]; set => texts[11] = value; }
        public string Schacht1 { get => texts[12]; set => texts[12] = value; }
        public string Schacht2 { get => texts[13]; set => texts[13] = value; }
        public string Kanalart { get => texts[14]; set => texts[14] = value; }
        public string Werkstoff { get => texts[15]; set => texts[15] = value; }
        public string Richtung { get => texts[16]; set => texts[16] = value; }
        public string Rohrform { get => texts[17]; set => texts[17] = value; }
        public string Pruefart { get => texts[18]; set => texts[18] = value; }
    }
}

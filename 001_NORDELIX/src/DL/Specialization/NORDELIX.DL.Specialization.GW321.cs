/*
 * Exposes a fixed-layout device buffer as typed settings. Reset puts 5 in byte 0. Bytes 1 to 48
 * hold twelve 32-bit schema words, and byte 49 holds one on/off flag. Each schema word packs flag
 * bits with a 16-bit channel number in its low half. GetSchema and SetSchema are the only read and
 * write path for these words. Every accessor reads a word, changes only its own bits and writes
 * the whole word back, so a slot's flags and channel survive each other's changes.
 */
using System;

namespace NORDELIX.DL.Specialization
{
    /// <summary>Specialization for GW321</summary>
    public class GW321 : SpecializationBase
    {
        //------------------------------------------------------------------------------
        #region Construction

        /// <summary>Initializes the instance of class GW321</summary>
        /// <param name="devclass"></param>
        /// <param name="data"></param>
        public GW321(DeviceClass devclass, DeviceStruct data)
            : base(devclass, data, Variation.GW321)
        {
        }

        #endregion
        //------------------------------------------------------------------------------
        #region Methods

        /// <summary>Prepare specialized buffer with basic content</summary>
        public void Reset()
        {
            // DevData.Reset runs first so that the writes that follow are not undone by it.
            DevData.Reset();
            DevData.Data[0] = 5;
            Variante = Variation.GW321;
        }

        //-- Schemas ---------------------------------------------------------
        #region Schema editor 

        /// <summary>Get schema for specified index</summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private GW321Schema GetSchema(int index)
        {
            // Valid slots are 0 to 11, and slot n starts at byte 1 + 4n, so slot 11 covers bytes
            // 45 to 48 and ends just before the byte used by SchubUndZug.
            if ((index >= 0) && (index < 12))
            {
                return (GW321Schema)DevData.GetUInt32(1 + 4 * index);
            }
            // Any index outside 0 to 11 reads as leer, so the Get accessors report false or
            // channel 0 for it.
            return GW321Schema.leer;
        }

        /// <summary>Store schema at specified index</summary>
        /// <param name="index"></param>
        /// <param name="schema"></param>
        private void SetSchema(int index, GW321Schema schema)
        {
            // Out-of-range indices are ignored, so the Set accessors change nothing for them.
            if ((index >= 0) && (index < 12))
            {
                DevData.SetUInt32(1 + 4 * index, (UInt32)schema);
            }
        }

        /// <summary>Get flag if schema at index is active</summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool GetAnzeigen(int index)
        {
            return (GetSchema(index) & GW321Schema.Anzeigen) != 0;
        }
        /// <summary>Set flag if schema at index is active</summary>
        /// <param name="index"></param>
        /// <param name="show"></param>
        public void SetAnzeigen(int index, bool show)
        {
            // Read-modify-write: the channel number and the other flags are written back exactly
            // as read.
            GW321Schema s = GetSchema(index);
            // Clearing uses the mask 0x7FFFFFFF, which drops bit 31 and keeps every other bit.
            if (show) s |= GW321Schema.Anzeigen;
            else s &= (GW321Schema)0x7FFFFFFF;
            SetSchema(index, s);
        }

        /// <summary>Get flag if schema at index is active</summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool GetZweitwert(int index)
        {
            return (GetSchema(index) & GW321Schema.Zweitwert) != 0;
        }
        /// <summary>Set flag if schema at index is active</summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetZweitwert(int index, bool value)
        {
            GW321Schema s = GetSchema(index);
            // Clearing uses the mask 0xDFFFFFFF, which drops bit 29 only.
            if (value) s |= GW321Schema.Zweitwert;
            else s &= (GW321Schema)0xDFFFFFFF;
            SetSchema(index, s);
        }

        /// <summary>Get number of assigned channel for schema at index</summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int GetKanal(int index)
        {
            GW321Schema s = GetSchema(index);
            // The low 16 bits count only while the Zugeordnet flag is set. A word with Zugeordnet
            // and a low half of 7 gives 7; without the flag it gives 0 whatever the low half
            // holds.
            return ((s & GW321Schema.Zugeordnet) > 0) ? (int)s & 0xffff : 0;
        }
        /// <summary>Number of assigned channel for schema at index</summary>
        /// <param name="index"></param>
        /// <param name="channelindex"></param>
        public void SetKanal(int index, int channelindex)
        {
            GW321Schema s = GetSchema(index);
            // The old channel number is cleared first so the new one is not ORed onto stale bits;
            // the upper 16 flag bits stay.
            s &= (GW321Schema)0xFFFF0000;
            // A channel of 0, or any negative value, means unassigned.
            if (channelindex > 0)
            {
                s |= GW321Schema.Zugeordnet;
                // Only the low 16 bits are kept, so 0x12345 is stored as 0x2345.
                s |= (GW321Schema)(channelindex & 0xffff);
            }
            else
            {
                // Unassigning clears bit 30 with the mask 0xBFFFFFFF; the low half is already zero
                // from the earlier mask.
                s &= (GW321Schema)0xBFFFFFFF;
            }
            SetSchema(index, s);
        }

        /// <summary>flag if schift and draw should be displayed together</summary>
        public bool SchubUndZug
        {
            // Byte 49 follows the twelve schema words. Any nonzero value reads as true, and
            // writing stores exactly 1 or 0.
            get { return DevData.Data[49] > 0; }
            set { DevData.Data[49] = (byte)(value != false ? 1 : 0); }
        }

        //------------------------------------------

        public int Gesamtdurchfluss
        {
            // Slots 2 to 9 each back a pair of properties: an int for the channel via GetKanal and
            // SetKanal, and a bool ...Anzeigen for the display bit of the same slot.
            get { return GetKanal(2); }
            set { SetKanal(2, value); }
        }
        public bool GesamtdurchflussAnzeigen
        {
            get { return GetAnzeigen(2); }
            set { SetAnzeigen(2, value); }
        }
        public int Stangenanzahl
        {
            get { return GetKanal(3); }
            set { SetKanal(3, value); }
        }
        public bool StangenanzahlAnzeigen
        {
            get { return GetAnzeigen(3); }
            set { SetAnzeigen(3, value); }
        }
        public int Schubkraft
        {
            get { return GetKanal(4); }
            set { SetKanal(4, value); }
        }
        public bool SchubkraftAnzeigen
        {
            get { return GetAnzeigen(4); }
            set { SetAnzeigen(4, value); }
        }
        public int Zugkraft
        {
            get { return GetKanal(5); }
            set { SetKanal(5, value); }
        }
        public bool ZugkraftAnzeigen
        {
            get { return GetAnzeigen(5); }
            set { SetAnzeigen(5, value); }
        }
        public int Drehmoment
        {
            get { return GetKanal(6); }
            set { SetKanal(6, value); }
        }
        public bool DrehmomentAnzeigen
        {
            get { return GetAnzeigen(6); }
            set { SetAnzeigen(6, value); }
        }
        public int Drehzahl
        {
            get { return GetKanal(7); }
            set { SetKanal(7, value); }
        }
        public bool DrehzahlAnzeigen
        {
            get { return GetAnzeigen(7); }
            set { SetAnzeigen(7, value); }
        }
        public int Foerdermenge
        {
            get { return GetKanal(8); }
            set { SetKanal(8, value); }
        }
        public bool FoerdermengeAnzeigen
        {
            get { return GetAnzeigen(8); }
            set { SetAnzeigen(8, value); }
        }
        public int Pumpendruck
        {
            get { return GetKanal(9); }
            set { SetKanal(9, value); }
        }
        /// <summary>
        /// Slot 9 is the last slot bound to properties. Slots 0, 1, 10 and 11, and every Zweitwert
        /// bit, are reached only through the index methods.
        /// </summary>
        public bool PumpendruckAnzeigen
        {
            get { return GetAnzeigen(9); }
            set { SetAnzeigen(9, value); }
        }

        #endregion

        #endregion
        //------------------------------------------------------------------------------
    }
}

/*
 * Maps a 32-byte device variables block onto typed properties. Offset 0 is a 16-bit control word
 * whose flags (BatState, Firmware) say which later groups are present. Offsets 2 and 4 hold
 * battery state and charge, offsets 6–9 hold the four firmware version bytes, and offsets 10 and
 * 11 hold DevChar and DevCtrl. The helpers convert between a charge value and a percentage for a
 * given capacity.
 */
using System;

using NORDELIX.Sys;

namespace NORDELIX.DL.LoRaWan
{
    public class DeviceVariables : DeviceStruct
    {
        public DeviceVariables() : base(32)
        {
        }

        public VariablesCtrlFlag Ctrl
        {
            get { return (VariablesCtrlFlag)this.GetUInt16(0); }
            set { this.SetUInt16(0, (UInt16)value); }
        }

        /// <summary>
        /// A flag counts as set when any of its bits is present in the control word, so a combined
        /// mask tests true if even one of its bits is set.
        /// </summary>
        public Boolean GetCtrlFlag(VariablesCtrlFlag flag)
        {
            return (((UInt16)this.Ctrl & (UInt16)flag) > 0);
        }

        public void SetCtrlFlag(VariablesCtrlFlag flag, Boolean value)
        {
            // Setting ORs the flag in. Clearing ANDs with the complement, which is cast back to
            // UInt16 because ~ on a UInt16 yields an int.
            if (value)
                this.Ctrl |= flag;
            else
                this.Ctrl = (VariablesCtrlFlag)(UInt16)((UInt16)this.Ctrl & ~(UInt16)flag);
        }

        #region Battery

        public Boolean WithBattery
        {
            get { return this.GetCtrlFlag(VariablesCtrlFlag.BatState); }
            set { this.SetCtrlFlag(VariablesCtrlFlag.BatState, value); }
        }

        /// <summary>
        /// -1: N/A
        /// </summary>
        public int BatState
        {
            get { return this.GetInt16(2); }
            // The value goes to Core.RangeShort with bounds -1 and 32767. -1 is kept as the marker
            // for "not available".
            set { this.SetInt16(2, Core.RangeShort(value, -1, 32767)); }
        }

        /// <summary>
        /// 0 to 65535
        /// </summary>
        public int BatCharge
        {
            get { return this.GetUInt16(4); }
            // The value goes to Core.RangeWord before it is stored as an unsigned 16-bit word.
            set { this.SetUInt16(4, Core.RangeWord(value)); }
        }

        /// <summary>
        /// Gives the charge as a rounded percentage of capacity, for example charge 500 and
        /// capacity 2000 give 25. The charge is first passed to Core.RangeFloat with bounds 0 and
        /// capacity. A negative charge or a capacity of 0 or less gives -1.
        /// </summary>
        public int BatStateViaCharge(int charge, int capacity)
        {
            try
            {
                if (charge >= 0 && capacity > 0)
                    return (int)Math.Round(Core.RangeFloat(charge, 0, capacity) / capacity * 100);
            }
            catch { }
            return -1; // not AVAILABLE
        }

        /// <summary>
        /// The reverse of BatStateViaCharge, for example state 50 and capacity 2000 give 1000. A
        /// negative state means the state is unknown and gives the full capacity. A negative
        /// capacity gives 0.
        /// </summary>
        public int BatChargeViaState(int state, int capacity)
        {
            try
            {
                if (capacity >= 0)
                {
                    if (state >= 0)
                        return (int)Math.Round(Core.RangeFloat(state, 0, 100) / 100 * capacity);
                    return capacity;
                }
            }
            catch { }
            return Math.Max(0, capacity);
        }

        #endregion Battery

        #region Firmware Information

        public Boolean WithFirmware
        {
            get { return this.GetCtrlFlag(VariablesCtrlFlag.Firmware); }
            set { this.SetCtrlFlag(VariablesCtrlFlag.Firmware, value); }
        }

        public byte FwMain
        {
            get { return this.Data[6]; }
            set { this.Data[6] = value; }
        }

        public byte FwSub
        {
            get { return this.Data[7]; }
            set { this.Data[7] = value; }
        }

        public byte FwRev
        {
            get { return this.Data[8]; }
            set { this.Data[8] = value; }
        }

        public byte FwBuild
        {
            get { return this.Data[9]; }
            set { this.Data[9] = value; }
        }

        /// <summary>
        /// Builds the version directly from the four raw bytes, so a block holding 3, 1, 0, 12
        /// gives 3.1.0.12.
        /// </summary>
        public Version Firmware
        {
            get
            {
                return new Version(this.Data[6], this.Data[7], this.Data[8], this.Data[9]);
            }
        }

        public byte DevChar
        {
            get { return this.Data[10]; }
            set { this.Data[10] = value; }
        }

        public byte DevCtrl
        {
            get { return this.Data[11]; }
            set { this.Data[11] = value; }
        }

        #endregion Firmware Information
    }
}

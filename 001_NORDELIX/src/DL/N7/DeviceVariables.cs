/*
 * Maps a 74-byte block of device runtime variables onto fixed offsets: status and control words,
 * alarm masks, counters, memory addresses and three time stamps. Each field is accessed through
 * the DeviceStruct integer and NTime helpers. The PrgCtrl flag helpers read, modify and write back
 * the word at offset 2, and MeasActive is one flag exposed through them.
 */
using System;
using NORDELIX.Sys;

namespace NORDELIX.DL.N7
{
    public class DeviceVariables : DeviceStruct
    {
        public DeviceVariables()
          : base(74)
        {
        }

        public ushort PrgStat
        {
            get { return GetUInt16(0); }
            set { SetUInt16(0, value); }
        }

        public PrgCtrl PrgCtrl
        {
            get { return (PrgCtrl)GetUInt16(2); }
            set { SetUInt16(2, (ushort)value); }
        }

        /// <summary>
        /// True when any bit of AFlag is set, so a combined mask does not need all of its bits.
        /// </summary>
        public Boolean GetPrgFlag(PrgCtrl AFlag)
        {
            return (this.PrgCtrl & AFlag) > 0;
        }

        public void SetPrgFlag(PrgCtrl Flag, Boolean value)
        {
            // Clearing goes through ushort, so the complemented mask is applied to the 16-bit
            // value before it is stored back at offset 2.
            if (value)
                this.PrgCtrl |= Flag;
            else
                this.PrgCtrl = (PrgCtrl)((ushort)this.PrgCtrl & (ushort)(~Flag));
        }

        public Boolean MeasActive
        {
            get { return GetPrgFlag(PrgCtrl.MeasActive); }
            set { SetPrgFlag(PrgCtrl.MeasActive, value); }
        }

        public ushort TskCtrl
        {
            get { return GetUInt16(4); }
            set { SetUInt16(4, value); }
        }

        public uint AlarmCtrl1
        {
            get { return GetUInt32(6); }
            set { SetUInt32(6, value); }
        }

        public uint AlarmCtrl2
        {
            get { return GetUInt32(10); }
            set { SetUInt32(10, value); }
        }

        public ushort BatState
        {
            get { return GetUInt16(14); }
            set { SetUInt16(14, value); }
        }

        public uint OperatingHours
        {
            get { return GetUInt32(16); }
            set { SetUInt32(16, value); }
        }

        public uint UsedMem
        {
            get { return GetUInt32(20); }
            set { SetUInt32(20, value); }
        }

        /// <summary>
        /// The time fields at 24, 30, 40 and 58 each get the six bytes up to the next field.
        /// </summary>
        public byte[] StartTime
        {
            get { return GetNTime(24); }
            set { SetNTime(24, value); }
        }

        public byte[] CurrentTime
        {
            get { return GetNTime(30); }
            set { SetNTime(30, value); }
        }

        public uint StartInterval
        {
            get { return GetUInt32(36); }
            set { SetUInt32(36, value); }
        }

        public byte[] DataFrom
        {
            get { return GetNTime(40); }
            set { SetNTime(40, value); }
        }

        public uint MemAdrFrom
        {
            get { return GetUInt32(46); }
            set { SetUInt32(46, value); }
        }

        public uint OzFrom
        {
            get { return GetUInt32(50); }
            set { SetUInt32(50, value); }
        }

        public uint CurrentInterval
        {
            get { return GetUInt32(54); }
            set { SetUInt32(54, value); }
        }

        public byte[] DataUntil
        {
            get { return GetNTime(58); }
            set { SetNTime(58, value); }
        }

        public uint MemAdrUntil
        {
            get { return GetUInt32(64); }
            set { SetUInt32(64, value); }
        }

        public uint MeasCount
        {
            get { return GetUInt32(68); }
            set { SetUInt32(68, value); }
        }

        /// <summary>
        /// Declared as uint but stored in the last two bytes of the block, 72 to 73. The setter
        /// keeps only the low 16 bits, so 70000 is stored as 4464 and reads back as 4464.
        /// </summary>
        public uint ByteLen
        {
            get { return GetUInt16(72); }
            set { SetUInt16(72, (ushort)value); }
        }

    }
}

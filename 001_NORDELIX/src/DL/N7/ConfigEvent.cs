/*
 * Holds the settings of one output event. A 16-bit option word uses its top four bits as flags,
 * and any one of them set makes the event active. The design address is clamped to 0 to 127, a
 * byte holds pin flags, and there is an optional text. Used and OutputMode are editing helpers:
 * Init derives them from the stored fields, and Validate applies them back before the values are
 * kept. ConfigEventInfo only carries a number, a validity flag and a title.
 */
using NORDELIX.DL;
using NORDELIX.DL.Specialization;
using System;

namespace NORDELIX.DL.N7
{
    public class ConfigEvent
    {
        /// <summary>
        /// index of the output channel
        /// </summary>
        public readonly int Index;

        /// <summary>
        /// option flags
        /// </summary>
        public ushort Options;

        /// <summary>
        /// design address 
        /// </summary>
        public int Address;

        /// <summary>
        /// output control flags
        /// </summary>
        public byte Pins;
        
        /// <summary>
        /// event annotation
        /// </summary>
        public string Text;

        //-----------------------------------------------------------

        /// <summary>
        /// temporary help flag if event used
        /// </summary>
        public bool Used;

        /// <summary>
        /// temporary help value 0 = nothing, 1 = design address, 2 = port address
        /// </summary>
        public int OutputMode;

        //-----------------------------------------------------------

        public ConfigEvent(int index)
        {
            Index = index;
            // Index is fixed at construction, and everything else starts cleared.
            Reset();
        }

        //-------------------------------------------------------------

        public void Reset()
        {
            this.Options = 0;
            this.Address = 0;
            this.Pins = 0;
            this.Text = "";

            this.Used = false;
            this.OutputMode = 0;
        }

        //-------------------------------------------------------------

        internal void Init()
        {
            // Init sets OutputMode to 1 when the address is above 0 and to 0 otherwise, so it
            // never yields 2. An inactive event loses its text.
            this.Used = IsActive;
            if (this.Used == false) this.Text = "";
            this.Address = NORDELIX.Sys.Core.RangeInt(this.Address, 0, 127);
            this.OutputMode = this.Address > 0 ? 1 : 0;
        }

        //-------------------------------------------------------------

        internal void Validate()
        {
            // An OutputMode of 0 forces the address to 0; for example, address 50 becomes 0. Other
            // modes keep the address within 0 to 127.
            if (this.IsActive == false) this.Text = "";
            if (this.OutputMode == 0) this.Address = 0;
            this.Address = NORDELIX.Sys.Core.RangeInt(this.Address, 0, 127);
        }

        //-------------------------------------------------------------

        /// <summary>
        /// zugehöriger Anzeigetext
        /// </summary>
        public string Title
        {
            get
            {
                // Without text, the title is the localized event word plus the 1-based number, so
                // Index 0 shows as number 1.
                if (string.IsNullOrEmpty(this.Text) == false) return this.Text;
                return Localization.Text(IDS.Ereignis, true, "") + " " + (this.Index + 1);
            }
        }

        //-------------------------------------------------------------

        public bool IsActive
        {
            // Any of bits 12 to 15 makes the event active.
            get { return (Options & 0xF000) > 0; }
        }

        //-------------------------------------------------------------

        public bool GetOption(int index)
        {
            switch (index)
            {
                // Option 0 is bit 15, down to option 3 at bit 12. Any other index reads as false.
                case 0: return ((Options & 0x8000) > 0);
                case 1: return ((Options & 0x4000) > 0);
                case 2: return ((Options & 0x2000) > 0);
                case 3: return ((Options & 0x1000) > 0);
            }
            return false;
        }

        //-------------------------------------------------------------

        public void SetOption(int index, bool value)
        {
            switch (index)
            {
                case 0:
                    // Each mask clears exactly one bit and keeps the other 15. Indices outside 0
                    // to 3 change nothing.
                    if (value) Options |= 0x8000; else Options &= 0x7FFF;
                    break;
                case 1:
                    if (value) Options |= 0x4000; else Options &= 0xBFFF;
                    break;
                case 2:
                    if (value) Options |= 0x2000; else Options &= 0xDFFF;
                    break;
                case 3:
                    if (value) Options |= 0x1000; else Options &= 0xEFFF;
                    break;
            }
        }

        //-------------------------------------------------------------

        public bool GetPin(int index)
        {
            // Pins holds eight bits, addressed by indices 0 to 7.
            return ((Pins & (1 << index)) > 0);
        }

        //-------------------------------------------------------------

        public void SetPin(int index, bool value)
        {
            // The inverted mask clears only the selected bit and keeps the others.
            byte mask = (byte)(1 << index);
            if (value)
                Pins |= (mask);
            else
                Pins &= (byte)(~mask);
        }

        //-------------------------------------------------------------

        public bool PortMode
        {
            // Port mode is option 1, which is bit 14 of Options.
            get { return GetOption(1); }
        }

        //-------------------------------------------------------------
    }

    public class ConfigEventInfo
    {
        public int Number;
        public bool Valid;
        public string Title;
    }
}

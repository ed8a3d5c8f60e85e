/*
 * Wraps a 32-byte iSens variables block. Only its first 16-bit word is modelled, as a control word
 * whose Echo flag is read and set through mask helpers.
 */
using NORDELIX.DL.Device;

namespace NORDELIX.DL.iSens
{
    public class DeviceVariables : DeviceStruct
    {
        public DeviceVariables() : base(32) { }

        public VariablesCtrlFlag Ctrl
        {
            get { return (VariablesCtrlFlag)GetUInt16(0x00); }
            set { SetUInt16(0x00, (ushort)value); }
        }

        public bool GetCtrlFlag(VariablesCtrlFlag flag)
        {
            // True if any bit of the mask is on. SetCtrlFlag rewrites the whole word and leaves
            // the other flags intact.
            return ((ushort)Ctrl & (ushort)flag) > 0;
        }

        public void SetCtrlFlag(VariablesCtrlFlag flag, bool value)
        {
            if (value)
                Ctrl |= flag;
            else
                Ctrl &= ~flag;
        }

        public bool Echo
        {
            get { return GetCtrlFlag(VariablesCtrlFlag.Echo); }
            set { SetCtrlFlag(VariablesCtrlFlag.Echo, value); }
        }
    }
}

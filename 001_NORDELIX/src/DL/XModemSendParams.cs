/*
 * Gathers the settings for one XModem send, with defaults set by the constructor.
 */
using NORDELIX.Sys;
using System;
using System.Threading;

namespace NORDELIX.DL
{
    public class XModemSendParams
    {
        public DeviceClass DevClass;
        public DeviceCommand Command;
        public UInt16 Mode;
        public int Speed;
        public int Startmode;
        public ProgressRange ProgressRange;
        public CancellationToken Token;

        public XModemSendParams()
        {
            DevClass = DeviceClass.unknown;
            Command.Address = 0;
            // The default command is address 0, code 30 (the FileAccess value) and confirmation
            // 'X'.
            Command.Command = 30;
            Command.Confirmation = (byte)'X';
            Mode = 0;
            Speed = -1;
            // Copied from Settings when the object is built, so later changes to the setting do
            // not reach it.
            Startmode = Settings.XModemStartMode;
            // Progress covers the full range 0.0 to 1.0 unless narrowed.
            ProgressRange = new ProgressRange(0.0, 1.0);
            Token = CancellationToken.None;
        }
    }
}

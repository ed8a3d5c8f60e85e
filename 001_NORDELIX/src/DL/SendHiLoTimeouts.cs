/*
 * Two small value types: DeviceCommand packs an address, a command code and a confirmation byte,
 * and SendHiLoTimeouts groups four timeout values with a preset.
 */
namespace NORDELIX.DL
{
    public struct DeviceCommand
    {
        public byte Address;
        public byte Command;
        public byte Confirmation;

        /// <summary>
        /// Command codes named by their function (N7 numbering: Log 14, Update 30).
        /// </summary>
        public enum Code : byte
        {
            TextLog = 14,
            FileAccess = 30
        }

        /// <summary>
        /// Confirmation is 0 when the caller leaves it out.
        /// </summary>
        public DeviceCommand(byte AAddress, byte ACommand, byte AConfirmation = 0)
        {
            Address = AAddress;
            Command = ACommand;
            Confirmation = AConfirmation;
        }
    }

    public struct SendHiLoTimeouts
    {
        public int ReadCRC;
        public int WaitConf;
        public int ReadConf;
        public int End;

        /// <summary>
        /// Each call returns a fresh struct, so a caller can change fields of its copy without
        /// affecting the preset.
        /// </summary>
        public static SendHiLoTimeouts Default()
        {
            return new SendHiLoTimeouts() { ReadCRC = -1, WaitConf = 6, ReadConf = -1, End = 0};
        }
    }
}

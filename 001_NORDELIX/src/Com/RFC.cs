/*
 * Holds Telnet command byte values (IAC, SB, SE, WILL, WONT, DO, DONT) and the option codes that
 * CommDevice uses to frame data in RFC mode, plus the command sequence that RfcInit sends.
 */
namespace NORDELIX.Com
{
    public static class RFC
    {
        public const byte SB = 250;
        public const byte SE = 240;
        /// <summary>
        /// IAC opens every command. A data byte equal to IAC is sent as IAC IAC and read back as a
        /// single byte.
        /// </summary>
        public const byte IAC = 255;
        public const byte WILL = 251;
        public const byte WONT = 252;
        public const byte DO = 253;
        public const byte DONT = 254;
        public const byte TransmitBinary = 0;
        public const byte Echo = 1;
        public const byte SuppressGoAhead = 3;
        public const byte TerminalType = 24;
        public const byte TerminalSpeed = 32;
        public const byte NewEnvironment = 39;

        /// <summary>
        /// RfcInit sends this sequence unescaped through the plain path and checks only that its
        /// full length went out.
        /// </summary>
        public static readonly byte[] InitCommando =
        {
            255, 254, RFC.NewEnvironment, 255, 252, RFC.NewEnvironment,
            255, 254, RFC.TerminalType, 255, 252, RFC.TerminalType,
            255, 254, RFC.TerminalSpeed, 255, 252, RFC.TerminalSpeed,
            255, 253, RFC.SuppressGoAhead, 255, 251, RFC.SuppressGoAhead,
            255, 254, RFC.Echo, 255, 252, RFC.Echo,
            255, 253, RFC.TransmitBinary, 255, 251, RFC.TransmitBinary
        };
    }
}

/*
 * Constant icon image file names for folders, files, settings, delete and star, plus for each
 * connection kind (network, serial port, USB, wireless) a base, connected and disconnected
 * variant.
 */
using System.IO;

namespace NORDELIX.Soft.App
{
    /// <summary>
    /// IconBezeichner
    /// </summary>
    public static class IDI
    {
        /// <summary>
        /// Being const, these strings are compiled into callers, so renaming an image means
        /// rebuilding them.
        /// </summary>
        public const string Directory = "Folder32.png";
        public const string File = "File32.png";
        public const string Settings = "Settings32.png";
        public const string Delete = "Delete32.png";
        public const string Star = "Star32.png";
        public const string INet = "INet32.png";
        /// <summary>
        /// Connected and disconnected variants append c or d to the base name, e.g. INet32.png
        /// gives INet32c.png and INet32d.png.
        /// </summary>
        public const string INetConnected = "INet32c.png";
        public const string INetDisconnected = "INet32d.png";
        public const string SerialPort = "Comport32.png";
        public const string SerialPortConnected = "Comport32c.png";
        public const string SerialPortDisconnected = "Comport32d.png";
        public const string USB = "Usb32.png";
        public const string USBConnected = "Usb32c.png";
        public const string USBDisconnected = "Usb32d.png";
        public const string Wireless = "Wireless32.png";
        public const string WirelessConnected = "Wireless32c.png";
        public const string WirelessDisconnected = "Wireless32d.png";
    }
}

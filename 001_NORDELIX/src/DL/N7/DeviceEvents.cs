using System;

namespace NORDELIX.DL.N7
{
    /// <summary>
    /// Events
    /// </summary>
    public class DeviceEvents : DeviceStruct
    {

        /// <summary>
        /// Konstruktor
        /// </summary>
        public DeviceEvents()
            : base(512)
        {
        }



        /// <summary>
        /// Prüfsumme
        /// </summary>
        public UInt16 CRC
        {
            // Checksum takes the last two bytes of the 512-byte block.
            get { return GetUInt16(510); }
            set { SetUInt16(510, value); }
        }


        /// <summary>
        /// Lese Event-Control (index = 0..15)
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public UInt32 GetCtrl(int index)
        {
            // There are 16 records of 4 bytes. Control reads all four bytes as one value. Options
            // are the low two bytes, address is byte 2 and pins are byte 3, so these fields
            // overlap the control value.
            if (index >= 0 && index < 16) return GetUInt32(index * 4);
            else return 0;
        }


        /// <summary>
        /// Schreibe Event-Control (index = 0..15)
        /// </summary>
        /// <param name="index"></param>
        /// <param name="ctrl"></param>
        public void SetCtrl(int index, UInt32 ctrl)
        {
            if (index >= 0 && index < 16) SetUInt32(index * 4, ctrl);
        }


        /// <summary>
        /// Lese Event-Options (index = 0..15)
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public UInt16 GetOptions(int index)
        {
            if (index >= 0 && index < 16) return GetUInt16(index * 4);
            else return 0;
        }



        /// <summary>
        /// Schreibe Event-Optionen (index = 0..15)
        /// </summary>
        /// <param name="index"></param>
        /// <param name="options"></param>
        public void SetOptions(int index, UInt16 options)
        {
            if (index >= 0 && index < 16) SetUInt16(index * 4, options);
        }


        /// <summary>
        /// Lese Event-Adresse 0...255 (index = 0..15)
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int GetAddress(int index)
        {
            if (index >= 0 && index < 16) return Data[index * 4 + 2];
            else return 0;
        }


        /// <summary>
        /// Schreibe Event-Adresse (index = 0..15)
        /// </summary>
        /// <param name="index"></param>
        /// <param name="address"></param>
        public void SetAddress(int index, int address)
        {
            // The address is clamped to 0..255 to fit its single byte, for example 300 is stored
            // as 255.
            if (index >= 0 && index < 16) Data[index * 4 + 2] = (byte)((address < 0) ? 0 : ((address > 255) ? 255 : address));
        }


        /// <summary>
        /// Lese Event-Pins (index = 0..15)
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public byte GetPins(int index)
        {
            if (index >= 0 && index < 16) return Data[index * 4 + 3];
            else return 0;
        }


        /// <summary>
        /// Schreibe Event-Pins (index = 0..15)
        /// </summary>
        /// <param name="index"></param>
        /// <param name="pins"></param>
        public void SetPins(int index, byte pins)
        {
            if (index >= 0 && index < 16) Data[index * 4 + 3] = pins;
        }


    }
}

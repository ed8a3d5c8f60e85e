using System;

namespace NORDELIX.DL.iSens
{
    /// <summary>
    /// Frame layout is [address][command][payload...][CRC high][CRC low], so a frame is always at
    /// least 4 bytes.
    /// </summary>
    public class CommandoFrame
    {
        /// <summary>
        /// contains the Commando frame with header (addr and command) and CRC
        /// </summary>
        public byte[] Data = null;

        /// <summary>
        /// Initializes the commando-datastructure
        /// </summary>
        public CommandoFrame(int msglen = 0)
        {
            // A negative length is treated as 0, which still leaves room for the header and the
            // CRC.
            Data = new byte[4 + Math.Max(0, msglen)];
        }

        /// <summary>
        /// Initialisiert eine Commando-Datenstruktur mit Adresse, Kommando und optionalem Datenbereich
        /// nach dem Aufruf kann komplette Datenstruktur mit Data[] ausgelesen werden
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="cmd"></param>
        /// <param name="msg"></param>
        public CommandoFrame(byte addr, byte cmd, byte[] msg = null)
        {
            if ((msg == null) || (msg.Length == 0))
                Data = new byte[4];
            else
            {
                Data = new byte[4 + msg.Length];
                // The payload goes after the two header bytes. The last two bytes are left for the
                // CRC.
                Array.Copy((Array)msg, 0, (Array)Data, 2, msg.Length);
            }
            Address = addr;
            Commando = cmd;
            // The CRC covers the address and the command, so both must be set before it is
            // calculated.
            CRC = CalculateCRC();
        }

        /// <summary>
        /// liefert den Wert für Adress-Array in allen Strukturen
        /// </summary>
        public byte Address
        {
            get
            {
                return Data[0];
            }
            set
            {
                Data[0] = value;
            }
        }

        /// <summary>
        /// liefert den Wert für KommandoArray in allen Strukturen
        /// </summary>
        public byte Commando
        {
            get
            {
                return Data[1];
            }
            set
            {
                Data[1] = value;
            }
        }

        /// <summary>
        /// liefert den Wert für den CRC Wert in allen Strukturen
        /// </summary>
        public ushort CRC
        {
            get
            {
                // The CRC is stored high byte first in the last two bytes.
                return (ushort)(Data[Data.Length - 2] << 8 | Data[Data.Length - 1]);
            }
            set
            {
                Data[Data.Length - 2] = (byte)(value >> 8);
                Data[Data.Length - 1] = (byte)((int)value & 0xFF);
            }
        }

        /// <summary>
        /// Berechnet den Kommando_CRC Wert
        /// </summary>
        /// <returns></returns>
        public ushort CalculateCRC()
        {
            byte val2;
            ushort result = 0xFFFF;
            // This covers every byte except the two CRC bytes, using reflected polynomial 0xA001
            // with start value 0xFFFF, as in CRC-16/MODBUS.
            for (int i = 0; i < Data.Length - 2; i++)
            {
                val2 = Data[i];
                result ^= val2;
                for (int j = 8; j > 0; j--)
                {
                    if ((result & 1) != 0)
                    {
                        result >>= 1;
                        result = (ushort)(result ^ 0xA001);
                    }
                    else
                        result >>= 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Liefert ob der CRC Wert in der KommandoStruktur gültig ist
        /// </summary>
        public bool IsValidCRC
        {
            get
            {
                // This recomputes over the current bytes. Changing any header or payload byte
                // makes the frame invalid until CRC is set again.
                return CRC == CalculateCRC();
            }
        }
    }
}

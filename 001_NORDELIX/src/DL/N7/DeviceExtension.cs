using System;

namespace NORDELIX.DL.N7
{
    /// <summary>
    /// Erweiterung
    /// </summary>
    public class DeviceExtension : DeviceStruct
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public DeviceExtension()
            : base(1536)
        {
        }


        /// <summary>
        /// Version der Struktur
        /// </summary>
        public byte Version { get { return Data[0]; }  set { Data[0] = value; } }


        /// <summary>
        /// Parameter zum Messkreistest übertragen
        /// </summary>
        public bool TestParameter
        {
            get 
            {
                // Only structure versions 1, 2 and 4 carry the circuit-test parameters.
                switch (Version)
                {
                    case 1:
                    case 2:
                    case 4: return true;
                    default: return false;
                }
            }
        } 

    }
}

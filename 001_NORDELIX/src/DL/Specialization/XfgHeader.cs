#region Using directives
using System;
#endregion

namespace NORDELIX.DL.Specialization {
	///<summary>Header der XFG-Datei, der Basis-Daten Struktur für die Geräteparametrierung</summary>
	public class XfgHeader : DeviceStruct {

		///<summary>Constructor</summary>
		public XfgHeader():base(512) { }

		///<summary>Versionsnummer der Datenablage</summary>
		public UInt16 Version {
			get { return GetUInt16(0); }
			set { SetUInt16(0, value); }
		}

		///<summary>Gerätetyp</summary>
		public DeviceClass DevClass {
			// The device class is the single byte at offset 2, directly after the 16-bit version.
			get { return (DeviceClass)Data[2]; }
			set { Data[2] = (byte)value; }
		}
	}
}

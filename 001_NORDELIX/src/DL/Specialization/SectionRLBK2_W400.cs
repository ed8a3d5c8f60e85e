#region Using directives
using System;
#endregion

namespace NORDELIX.DL.Specialization {
	/// <summary>Eine einzelne Gerätestation (Sektion) aus einem Eingabesatz für RL/BK2-Geometrie</summary>
	public class SectionRLBK2_W400 :DeviceStruct {
		///<summary>Constructor</summary>
		public SectionRLBK2_W400():base(16) { }

		///<summary>Siehe unsigned char Länge[8], aber der Einfachheit halber (Übergabe in FCT.ENG) hier einfach eine 32-Bit-Zahl</summary>
		public UInt32 Laenge {
			get { return GetUInt32(0); }
			set { SetUInt32(0, value); }
		}
		///<summary>Siehe unsigned char Schallgeschwindigkeit[8]</summary>
		public UInt32 E_Modul {
			get { return GetUInt32(4); }
			set { SetUInt32(4, value); }
		}
		///<summary>z.B. 12 für 1 1/2" DN40 7,25mm ACS TypW (ID=D40,33, DN=40,3)</summary>
		public UInt16 ID_DN {
			// 16-bit fields at offsets 8 and 10 follow the two 32-bit fields.
			get { return GetUInt16(8); }
			set { SetUInt16(8, value); }
		}
		///<summary>1us = 1 mm Dickeneinheit, z.B. 7,25mm 4018 hex (radix=1000.0)</summary>
		public UInt16 Dicke {
			get { return GetUInt16(10); }
			set { SetUInt16(10, value); }
		}
		///<summary>1 us = 0,1 mm shift (restwanddicke) z.B. 205 t1(mm) 32,2 t1min 181 mm restwand 2050 t1min hex (faktor=31, radix=100.0)</summary>
		public byte Faktor {
			get { return Data[12]; }
			set { Data[12] = value; }
		}
	}
}

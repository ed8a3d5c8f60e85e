#region Using directives
#endregion

namespace NORDELIX.DL.Specialization {
	/// <summary>Eine einzelne Gerätestation (Sektion) aus einem Eingabesatz für RL/BK2-Geometrie</summary>
	public class SectionRLBK2 :DeviceStruct {
		///<summary>Constructor</summary>
		public SectionRLBK2():base(17) { }

		///<summary>Optionen und binärcodierte Bits</summary>
		public SectionRLBK2Option Optionen {
			get { return (SectionRLBK2Option)Data[0]; }
			set { Data[0] = (byte)value; }
		}
		///<summary>Eine Option per Maskenbit abrufen</summary>
		private bool GetOption(SectionRLBK2Option flag) {
			// Any set bit of the mask counts as true, so a mask with several bits tests whether
			// any of them is set.
			return (((byte)Optionen & (byte)flag) > 0);
		}
		///<summary>Eine Option per Maskenbit setzen</summary>
		private void SetOption(SectionRLBK2Option flag, bool value) {
			if(value) {
				Optionen = (Optionen | flag);
			}
			else {
				// The mask is inverted on the byte so that only this bit is cleared and the other
				// options stay as they are.
				Optionen = (SectionRLBK2Option)((byte)Optionen & (byte)~flag);
			}
		}
		///<summary>Diese Station wird verwendet</summary>
		public bool Benutzt {
			get {
				return GetOption(SectionRLBK2Option.Benutzt);
			}
			set {
				SetOption(SectionRLBK2Option.Benutzt, value);
			}
		}
		///<summary>Es handelt sich um eine rechteckige oder quadratische Wand, ansonsten um einen Stutzen.</summary>
		public bool Rechteckig {
			get {
				return GetOption(SectionRLBK2Option.Rechteckig);
			}
			set {
				SetOption(SectionRLBK2Option.Rechteckig, value);
			}
		}
		///<summary>Längen werden in Meter, andernfalls in Millimeter angegeben.</summary>
		public bool LaengeInM {
			get {
				return GetOption(SectionRLBK2Option.LaengeInM);
			}
			set {
				SetOption(SectionRLBK2Option.LaengeInM, value);
			}
		}
		///<summary>Verwendung Station mit folgendem Element "Oben" (siehe vorherige Angaben)</summary>
		public bool MitOben {
			get {
				return GetOption(SectionRLBK2Option.MitOben);
			}
			set {
				SetOption(SectionRLBK2Option.MitOben, value);
			}
		}
		///<summary>Verwendung Station mit folgendem Element "Unten" (siehe vorherige Angaben)</summary>
		public bool MitUnten {
			get {
				return GetOption(SectionRLBK2Option.MitUnten);
			}
			set {
				SetOption(SectionRLBK2Option.MitUnten, value);
			}
		}
		///<summary>Die jeweils gegenüberliegenden Werte müssen gleich sein, sonst werden sie auf den größeren vorgegeben Wert erhöht.</summary>
		public bool GeradeSeite {
			get {
				return GetOption(SectionRLBK2Option.GeradeSeite);
			}
			set {
				SetOption(SectionRLBK2Option.GeradeSeite, value);
			}
		}
		///<summary>Die Länge wird horizontal (sonst vertikal) gemessen.</summary>
		public bool Waagerecht {
			get {
				return GetOption(SectionRLBK2Option.Waagerecht);
			}
			set {
				SetOption(SectionRLBK2Option.Waagerecht, value);
			}
		}
		///<summary>Vom Inhalt der Station wird keine Hintergrundmessung (Oberflächenkorrektur) durchgeführt. Ist die einzige Quelle für Restwanddicken in einem Sektor, muss benutzt = ohneOberflaeche sein, derwert muss restwanddicke angeben. OhneOberflaeche kann verwendet werden, wenn die tatsächliche Wanddicke über 200mm ist.</summary>
		public bool OhneOberflaeche {
			get {
				return GetOption(SectionRLBK2Option.OhneOberflaeche);
			}
			set {
				SetOption(SectionRLBK2Option.OhneOberflaeche, value);
			}
		}
		///<summary>Enthält die Längenangabe (je nach a-Bitfeld in m oder mm), sonst den Durchmesser (gleiche Einheit beachten).</summary>
		public uint Wert1 {
			get {
				return GetUInt32(1);
			}
			set {
				SetUInt32(1, value);
			}
		}
		///<summary>Restwanddicke im mm (es können bis zu 1500 mm eingegeben werden, bei mehr als 200 mm Wanddicke muss jedoch die Option "ohneOberflaeche" gesetzt sein.</summary>
		public uint Wert2 {
			get {
				return GetUInt32(5);
			}
			set {
				SetUInt32(5, value);
			}
		}
		///<summary>Schalldämpfung im mm/MHz.</summary>
		public uint Wert3 {
			get {
				return GetUInt32(9);
			}
			set {
				SetUInt32(9, value);
			}
		}
		///<summary>Schallgeschwindigkeit im m/s.</summary>
		public uint Wert4 {
			get {
				return GetUInt32(13);
			}
			set {
				SetUInt32(13, value);
			}
		}
	}
}

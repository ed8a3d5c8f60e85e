#region Using directives
using System;
#endregion

namespace NORDELIX.DL.Specialization {
	///<summary>Spezialisierung für ein einzelnes Gerät erzeugen und Daten übernehmen</summary>
	public class SpecializationBase
	{
		protected Variation variation;

		public DeviceClass DevClass;
		public DeviceStruct DevData;

		///<summary>Konstruktor</summary>
		public SpecializationBase(DeviceClass devclass, DeviceStruct data, Variation variation)
		{
			//Die lokale Kopie der Daten ist der Ort für die Datenübernahme aus der Bedienoberfläche, an dieser Stelle ist die Rechnung Byte- oder Bitbasiert möglich
			this.variation = variation;
			DevClass = devclass;
			// Not copied: the view writes straight into the shared buffer it is given.
			DevData = data;
		}

		///<summary>Art der Sonderausstattung</summary>
		public Variation Variante {
			get { return variation; }
			set { variation = value; }
		}

		///<summary>Gibt true zurück, wenn die Baureihe prinzipiell Sondersoftware unterstützt</summary>
		public bool Supported {
			get {
				switch(DevClass) {
					case DeviceClass.N5:
					case DeviceClass.N6:
					// Relies on the numeric order of Variation: every value up to IEC is accepted,
					// plus GW321.
					if(
						variation <= Variation.IEC ||
						variation == Variation.GW321
						) { return true; }
					return false;
					case DeviceClass.N7:
					if(
						variation <= Variation.WLAN
						) { return true; }
					return false;
					default:
					return false;
				}
			}
		} //Supported

		///<summary>Gibt true zurück, wenn die Baureihe die Sonderausstattung enthält</summary>
		public bool Enabled {
			get {
				// Supported alone is not enough; byte 0 of the data must also name this variant.
				return Supported && DevData.Data[0] == (byte)variation;
			}
		}

		///<summary>Spezialisierung aus Geräterohdaten holen</summary>
		public virtual void Prepare() {
		}

		///<summary>Spezialisierung in Geräterohdaten integrieren</summary>
		public virtual void Update() {
		}

		///<summary>Alle Daten in die globale Kopie kopieren, die übertragen werden müssen</summary>
		public void CopyDataTo(DeviceStruct dest) {
			if(dest == null) { return; }
			// Byte 0 is stamped with this variant before copying, so the destination is marked as
			// belonging to it.
			DevData.Data[0] = (byte)Variante;
			DevData.CopyTo(dest, true);
		}
	}
}

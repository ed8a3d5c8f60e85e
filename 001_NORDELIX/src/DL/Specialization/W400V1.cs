/*
 * Gives the W400V1 special-software settings typed access to fixed byte offsets in the
 * DeviceStruct buffer handed to the base class. Specialization passes that same buffer to each of
 * its specializations. Byte 0 is reserved for the variation code that Enabled checks and
 * CopyDataTo writes, so every field here starts at byte 1 or later. Setters write straight into
 * that buffer.
 */
#region Using directives
using System;
#endregion

namespace NORDELIX.DL.Specialization {
	///<summary>Spezialisierung für ein einzelnes Gerät für neue W400-Prüfkopfanordnung</summary>
	public class W400V1 :SpecializationBase {

		///<summary>Konstruktor</summary>
		public W400V1(DeviceClass devclass, DeviceStruct data): base(devclass, data, Variation.W400V1) { }


		/// <summary>
		/// Byte 1 is read as a signed value, so stored bytes 128 to 255 come back as -128 to -1.
		/// </summary>
		public sbyte Verfahren {
			get { return (sbyte)DevData.Data[1]; }
			set { DevData.Data[1] = (byte)value; }
		}
		/// <summary>
		/// The eight lengths fill consecutive 4-byte slots from byte 2 to byte 33. Laenge1 to
		/// Laenge8 are the same slots that GetLaenge and SetLaenge reach by index.
		/// </summary>
		public uint Laenge1 {
			get { return DevData.GetUInt32(2); }
			set { DevData.SetUInt32(2, value); }
		}
		public uint Laenge2 {
			get { return DevData.GetUInt32(6); }
			set { DevData.SetUInt32(6, value); }
		}
		public uint Laenge3 {
			get { return DevData.GetUInt32(10); }
			set { DevData.SetUInt32(10, value); }
		}
		public uint Laenge4 {
			get { return DevData.GetUInt32(14); }
			set { DevData.SetUInt32(14, value); }
		}
		public uint Laenge5 {
			get { return DevData.GetUInt32(18); }
			set { DevData.SetUInt32(18, value); }
		}
		public uint Laenge6 {
			get { return DevData.GetUInt32(22); }
			set { DevData.SetUInt32(22, value); }
		}
		public uint Laenge7 {
			get { return DevData.GetUInt32(26); }
			set { DevData.SetUInt32(26, value); }
		}
		public uint Laenge8 {
			get { return DevData.GetUInt32(30); }
			set { DevData.SetUInt32(30, value); }
		}
		/// <summary>
		/// A zero-based index maps to offset 2 + index*4, so index 3 gives byte 14, the same slot
		/// as Laenge4. An index outside 0 to 7 returns uint.MaxValue instead of reading a
		/// neighbouring field.
		/// </summary>
		public uint GetLaenge(int index) {
			if(index<0 || index>=8) { return uint.MaxValue; }
			return DevData.GetUInt32(2+index*4);
		}
		/// <summary>
		/// An out-of-range index is ignored, so nothing outside bytes 2 to 33 is written.
		/// </summary>
		public void SetLaenge(int index, uint value) {
			if(index >= 0 && index < 8) {
				DevData.SetUInt32(2 + index * 4, value);
			}
		}
		/// <summary>
		/// DN through P_ab follow directly after the lengths as 4-byte values at bytes 34 to 61.
		/// </summary>
		public uint DN {
			get { return DevData.GetUInt32(34); }
			set { DevData.SetUInt32(34, value); }
		}
		public uint OD_ID {
			get { return DevData.GetUInt32(38); }
			set { DevData.SetUInt32(38, value); }
		}
		public uint MDP {
			get { return DevData.GetUInt32(42); }
			set { DevData.SetUInt32(42, value); }
		}
		public uint STP {
			get { return DevData.GetUInt32(46); }
			set { DevData.SetUInt32(46, value); }
		}
		public uint E_Modul {
			get { return DevData.GetUInt32(50); }
			set { DevData.SetUInt32(50, value); }
		}
		public uint S {
			get { return DevData.GetUInt32(54); }
			set { DevData.SetUInt32(54, value); }
		}
		public uint P_ab {
			get { return DevData.GetUInt32(58); }
			set { DevData.SetUInt32(58, value); }
		}
		/// <summary>
		/// The text occupies bytes 62 to 253. The getter returns a copy, so changing the returned
		/// array does not touch the device data.
		/// </summary>
		public byte[] Text {
			get {
				byte[] ret = new byte[192];
				Array.Copy(this.DevData.Data, 62, ret, 0, 192);
				return ret;
			}
			// Input longer than 192 bytes is cut off, and shorter input is padded with zeros, so
			// the whole field is overwritten and no old text remains.
			set {
				byte[] tmp = new byte[192];//Sollwert 192 Zeichen
				int len = Math.Min(192, value.Length);
				Array.Copy(value, 0, tmp, 0, len);
				Array.Copy(tmp, 0, this.DevData.Data, 62, 192);
			}
		}
		/// <summary>
		/// Single byte directly after the text block.
		/// </summary>
		public byte SubTyp {
			get { return DevData.Data[254]; }
			set { DevData.Data[254] = value; }
		}
	}
}

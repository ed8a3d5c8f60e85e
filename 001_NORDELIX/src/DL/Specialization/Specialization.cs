#region Using directives
using System;
using NORDELIX.DL.IOUtils;
#endregion

namespace NORDELIX.DL.Specialization {
	///<summary>Alle Spezialisierungen für alle Geräte in einer Klasse</summary>
	public class Specialization {

		public DeviceClass DevClass;
		public DeviceStruct DevData;
		public W400V1 W400V1;
		public RLBK2 RLBK2;
		public IEC IEC;
		public RLBK4 RLBK4;
		public GW321 GW321;
		public MP MP;
		public WLAN WLAN;

		///<summary>Constructor</summary>
		public Specialization(DeviceClass devclass, DeviceStruct data) {
			DevClass = devclass;
			//Die lokale Kopie der Daten ist der Ort für die Datenübernahme aus der Bedienoberfläche, an dieser Stelle ist die Rechnung Byte- oder Bitbasiert möglich
			DevData = new DeviceStruct(data);
			// All variant views share this one DevData buffer and overlay the same bytes; a write
			// through one changes what the others read.
			W400V1 = new W400V1(devclass, DevData);
			RLBK2 = new RLBK2(devclass, DevData);
			IEC = new IEC(devclass, DevData);
			RLBK4 = new RLBK4(devclass, DevData);
			GW321 = new GW321(devclass, DevData);
			MP = new MP(devclass, DevData);
			WLAN = new WLAN(devclass, DevData);
		}

		///<summary>Geräteoption im Gesamtsystem</summary>
		public Variation Variation {
			// Byte 0 selects which variant owns the rest of the buffer.
			get { return (Variation)DevData.Data[0]; }
			set { DevData.Data[0] = (byte)value; }
		}

		///<summary>Dateninhalt der Datei abrufen</summary>
		public Result LoadXfg(string path) {
			Result ret = Result.ErrorResult;
			File file = new File(path);
			if(file.OpenRead()) {
				ret = LoadXfg(file);
				file.Close();
			}
			return ret;
		}

		///<summary>Dateninhalt der Datei abrufen</summary>
		public Result LoadXfg(File file) {
			return LoadXfg(file, DevClass);
		}

		///<summary>Konfiguration der gegaben Gerätebaureihe aus XFG-Datei laden</summary>
		public Result LoadXfg(File file, DeviceClass devclass) {
			try {
				file.SeekStart();
				// CRC-Variable und CRC-Tabelle initialisieren
				UInt16 crc = 0;
				// Load and save must use the same table seed and the same start offset of 1, or
				// every file fails its CRC check.
				CrcTable16 table = new CrcTable16(0x4711);
				XfgHeader header = new XfgHeader();
				file.ReadBytes(ref header.Data);
				file.ReadWord(ref crc);
				// The header is checked before the device class, so a damaged file reports
				// CrcError rather than WrongDevClass.
				if(crc != table.BuildCrc(header.Data, 1, header.Size)) {
					return new Result() {ErrorCode = ErrorCode.CrcError};
				}
				if(header.DevClass != devclass) {
					return new Result() {ErrorCode = ErrorCode.WrongDevClass};
				}
				// The data block is read into a scratch buffer sized like DevData, so DevData
				// stays unchanged when the CRC fails.
				DeviceStruct newdata = new DeviceStruct(DevData.Size);
				file.ReadBytes(ref newdata.Data);
				file.ReadWord(ref crc);
				if(crc == table.BuildCrc(newdata.Data, 1, newdata.Size)) {
					DevData.CopyFrom(newdata, true);
					return new Result() {ErrorCode = ErrorCode.OK};
				} //if crc ok
				return new Result() {ErrorCode = ErrorCode.CrcError};
			}
			catch(Exception ex) {
				return new Result() {ErrorCode = ErrorCode.Error, ErrorMsg = ex.Message};
			}
		}

		///<summary>Dateninhalt in Datei abspeichern</summary>
		public Result SaveXfg(string path) {
			Result ret = Result.ErrorResult;
			File file = new File(path);
			if(file.OpenWrite()) {
				ret = SaveXfg(file);
				file.Close();
			}
			return ret;
		}

		///<summary>Dateninhalt in Datei abspeichern</summary>
		public Result SaveXfg(File file) {
			return SaveXfg(file, DevClass);
		}

		///<summary>Konfiguration der gegaben Gerätebaureihe in XFG-Datei speichern</summary>
		public Result SaveXfg(File file, DeviceClass devclass) {
			try {
				//CRC-Variable und CRC-Tabelle initialisieren
				UInt16 crc = 0;
				CrcTable16 table = new CrcTable16(0x4711);
				// Header 
				XfgHeader header = new XfgHeader();
				// Layout written: 512-byte header, header CRC word, data block, data CRC word;
				// LoadXfg reads in the same order.
				header.Version = 1;
				header.DevClass = devclass;
				file.WriteBytes(header.Data);
				crc = table.BuildCrc(header.Data, 1, header.Size);
				file.WriteWord(crc);
				// Daten
				file.WriteBytes(DevData.Data);
				crc = table.BuildCrc(DevData.Data, 1, DevData.Size);
				file.WriteWord(crc);
			}
			catch(Exception ex) {
				return new Result() {ErrorCode = ErrorCode.Error, ErrorMsg = ex.Message};
			}
			return new Result() {ErrorCode = ErrorCode.OK};
		}
	}
}

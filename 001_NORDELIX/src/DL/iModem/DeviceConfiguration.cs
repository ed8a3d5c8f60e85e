/*
 * Reads and writes a modem configuration kept as a single byte buffer (Data), mapping each setting
 * to a fixed offset. Bytes 0..15 hold scalar values and bit-packed flags, and bytes 16..79 hold
 * eight day slots of two 4-byte time frames each. Bytes 80..95 are a table of eight receivers
 * stored as type/redial byte pairs, and bytes 96..106 hold 16-bit words and a UTC offset. From
 * byte 128 up to 1023 comes a run of zero-terminated strings. Flag properties read the containing
 * byte, change only their bits and write the byte back, so neighbouring bits are kept.
 */
using System;
using System.Collections.Generic;

using NORDELIX.Sys;

namespace NORDELIX.DL.iModem
{
	public class DeviceConfiguration : DeviceStruct
	{
		/// <summary>
		/// Number of zero-terminated strings ModemTexts reads from the text area; index 25 is read
		/// as ShortText and index 51 as Password.
		/// </summary>
		public const int CfgWordCount = 52;

		/// <summary>
		/// Only byte 0 is written here; every other setting keeps the buffer's initial content.
		/// </summary>
		public DeviceConfiguration()
			: base(0x400)
		{
			Version = 2;
		}

		// Grundkonfiguration
		public int Version
		{
			get { return Data[0]; }
			// The value passes through RangeByte before the byte cast; the same pattern is used
			// for every int-backed byte property.
			set { Data[0] = (byte)(value).RangeByte(); }
		}

		public CfgDeviceFlag DeviceFlags
		{
			get { return (CfgDeviceFlag)Data[1]; }
			set { Data[1] = (byte)value; }
		}

		public bool GetDeviceFlag(CfgDeviceFlag flag)
		{
			// True if any bit of flag is set in byte 1, so a multi-bit flag counts as set when
			// only part of it is present.
			return ((byte)DeviceFlags & (byte)flag) > 0;
		}

		public void SetDeviceFlag(CfgDeviceFlag flag, bool value)
		{
			if (value)
				DeviceFlags |= flag;
			else
				DeviceFlags = (CfgDeviceFlag)((byte)DeviceFlags & ~(byte)flag);
		}

		public int DeviceType
		{
			// Exposes the single DeviceType bit as 0 or 1; the setter treats any positive value as
			// 1 and zero or negative as 0. UART works the same way on the Infrared bit.
			get { return GetDeviceFlag(CfgDeviceFlag.DeviceType) ? 1 : 0; }
			set { SetDeviceFlag(CfgDeviceFlag.DeviceType, value > 0); }
		}

		public bool FixedAddress
		{
			get { return GetDeviceFlag(CfgDeviceFlag.Fix); }
			set { SetDeviceFlag(CfgDeviceFlag.Fix, value); }
		}

		public int UART
		{
			get { return GetDeviceFlag(CfgDeviceFlag.Infrared) ? 1 : 0; }
			set { SetDeviceFlag(CfgDeviceFlag.Infrared, value > 0); }
		}

		public bool HighSpeed
		{
			get { return GetDeviceFlag(CfgDeviceFlag.Baud); }
			set { SetDeviceFlag(CfgDeviceFlag.Baud, value); }
		}

		public int Baud
		{
			// Derived only from the Baud bit: set gives 115200, clear gives 9600.
			get { return HighSpeed ? 115200 : 9600; }
		}

		public bool Roaming
		{
			// Inverted storage: a set Roaming bit means roaming is off, so a zeroed byte 1 reads
			// as Roaming true.
			get { return !GetDeviceFlag(CfgDeviceFlag.Roaming); }
			set { SetDeviceFlag(CfgDeviceFlag.Roaming, !value); }
		}

		public bool DSfG
		{
			get { return GetDeviceFlag(CfgDeviceFlag.DSfG); }
			set { SetDeviceFlag(CfgDeviceFlag.DSfG, value); }
		}

		public bool IEC1107
		{
			get { return GetDeviceFlag(CfgDeviceFlag.IEC1107); }
			set { SetDeviceFlag(CfgDeviceFlag.IEC1107, value); }
		}

		public bool Bat36V
		{
			get { return GetDeviceFlag(CfgDeviceFlag.Bat36V); }
			set { SetDeviceFlag(CfgDeviceFlag.Bat36V, value); }
		}


		public int ModuleNumber
		{
			get { return Data[2]; }
			set { Data[2] = (byte)(value).RangeByte(); }
		}

		public int ModemType
		{
			get { return Data[3]; }
			set { Data[3] = (byte)(value).RangeByte(); }
		}

		public byte ModemCtrl
		{
			get { return Data[4]; }
			set { Data[4] = value; }
		}

		/// <summary>
		/// ModemCtrl (byte 4) is packed as bit 0 MobileData, bit 1 SMTP, bits 2-3 FtpIntervalIndex,
		/// bits 4-5 FtpFileIndex and bits 6-7 WinCtrlTimeIndex.
		/// </summary>
		public bool MobileData
		{
			get { return (ModemCtrl & 0x01) > 0; }
			set 
			{
				if (value)
					ModemCtrl |= 0x01;
				else
					ModemCtrl &= 0xFE;
			}
		}

		public bool SMTP
		{
			get { return (ModemCtrl & 0x02) > 0; }
			set 
			{
				if (value)
					ModemCtrl |= 0x02;
				else
					ModemCtrl &= 0xFD;
			}
		}

		/// <summary>
		/// Two-bit index in bits 2-3; for ModemCtrl 0x2D, 0x2D &amp; 0x0C = 0x0C gives 3, while
		/// FtpFileIndex reads 0x2D &amp; 0x30 = 0x20 as 2.
		/// </summary>
		public int FtpIntervalIndex
		{
			get
			{
				byte ctrl = ModemCtrl;
				switch (ctrl & 0x0C)
				{
					case 0x04: return 1;
					case 0x08: return 2;
					case 0x0C: return 3;
					default: return 0;
				}
			}
			set
			{
				byte ctrl = ModemCtrl;
				// The field is cleared before the new bits are ORed in, so a value outside 1..3
				// leaves it at 0 instead of keeping the old setting.
				ctrl &= 0xF3;
				switch (value)
				{
					case 1: ctrl |= 0x04; break;
					case 2: ctrl |= 0x08; break;
					case 3: ctrl |= 0x0C; break;
				}
				ModemCtrl = ctrl;
			}
		}

		public int FtpFileIndex
		{
			get
			{
				byte ctrl = ModemCtrl;
				switch (ctrl & 0x30)
				{
					case 0x10: return 1;
					case 0x20: return 2;
					case 0x30: return 3;
					default: return 0;
				}
			}
			set
			{
				byte ctrl = ModemCtrl;
				ctrl &= 0xCF;
				switch (value)
				{
					case 1: ctrl |= 0x10; break;
					case 2: ctrl |= 0x20; break;
					case 3: ctrl |= 0x30; break;
				}
				ModemCtrl = ctrl;
			}
		}

		public int WinCtrlTimeIndex
		{
			get
			{
				byte ctrl = ModemCtrl;
					switch (ctrl & 0xC0)
					{
						case 0x40: return 1;
						case 0x80: return 2;
						case 0xC0: return 3;
						default: return 0;
					}
			}
			set
			{
				byte ctrl = ModemCtrl;
				ctrl &= 0x3F;
					switch (value)
					{
						case 1: ctrl |= 0x40; break;
						case 2: ctrl |= 0x80; break;
						case 3: ctrl |= 0xC0; break;
					}
				ModemCtrl = ctrl;
			}

		}

		public int Timeout
		{
			get { return Data[5]; }
			set { Data[5] = (byte)(value).RangeByte(); }
		}


		public CfgEventFlag EventCtrl
		{
			get { return (CfgEventFlag)Data[6]; }
			set { Data[6] = (byte)value; }
		}

		public byte WinCtrl
		{
			get { return Data[7]; }
			set { Data[7] = value; }
		}

		public byte BatCtrl
		{
			get { return Data[8]; }
			set { Data[8] = value; }
		}

		public byte ExtCtrl
		{
			get { return Data[9]; }
			set { Data[9] = value; }
		}

		public byte DevAlarm
		{
			get { return Data[10]; }
			set { Data[10] = value; }
		}

		public byte Dig0
		{
			get { return Data[11]; }
			set { Data[11] = value; }
		}

		public byte Dig1
		{
			get { return Data[12]; }
			set { Data[12] = value; }
		}

		public byte Dig2
		{
			get { return Data[13]; }
			set { Data[13] = value; }
		}

		public byte Dig3
		{
			get { return Data[14]; }
			set { Data[14] = value; }
		}

		/// <summary>
		/// Only single flag values map to a byte (7..14); combined or unknown flags read as 0 here
		/// and are ignored by SetEventReceiver.
		/// </summary>
		public byte GetEventReceiver(CfgEventFlag id)
		{
			switch (id)
			{
				case CfgEventFlag.WinCtrl: return WinCtrl;
				case CfgEventFlag.BatCtrl: return BatCtrl;
				case CfgEventFlag.ExtCtrl: return ExtCtrl;
				case CfgEventFlag.DevAlarm: return DevAlarm;
				case CfgEventFlag.Dig0: return Dig0;
				case CfgEventFlag.Dig1: return Dig1;
				case CfgEventFlag.Dig2: return Dig2;
				case CfgEventFlag.Dig3: return Dig3;
				default: return 0;
			}
		}

		public void SetEventReceiver(CfgEventFlag id, byte value)
		{
			switch (id)
			{
				case CfgEventFlag.WinCtrl: WinCtrl = value; break;
				case CfgEventFlag.BatCtrl: BatCtrl = value; break;
				case CfgEventFlag.ExtCtrl: ExtCtrl = value; break;
				case CfgEventFlag.DevAlarm: DevAlarm = value; break;
				case CfgEventFlag.Dig0: Dig0 = value; break;
				case CfgEventFlag.Dig1: Dig1 = value; break;
				case CfgEventFlag.Dig2: Dig2 = value; break;
				case CfgEventFlag.Dig3: Dig3 = value; break;
			}
		}


		public byte DigWin
		{
			get { return Data[15]; }
			set { Data[15] = value; }
		}

		/// <summary>
		/// Slot order in the buffer is 0 for any non-weekday value, 1 for Sunday, then 2..7 for
		/// Monday..Saturday.
		/// </summary>
		public TimeFrame GetTimeFrame(DayOfWeek day, int number)
		{
			switch (day)
			{
				case DayOfWeek.Monday: return GetTimeFrame(2, number);
				case DayOfWeek.Tuesday: return GetTimeFrame(3, number);
				case DayOfWeek.Wednesday: return GetTimeFrame(4, number);
				case DayOfWeek.Thursday: return GetTimeFrame(5, number);
				case DayOfWeek.Friday: return GetTimeFrame(6, number);
				case DayOfWeek.Saturday: return GetTimeFrame(7, number);
				case DayOfWeek.Sunday: return GetTimeFrame(1, number);
				default: return GetTimeFrame(0, number);
			}
		}

		private TimeFrame GetTimeFrame(int index, int number)
		{
			TimeFrame tf = new TimeFrame();
			// Each slot is 8 bytes starting at 16; number 2 selects the second 4-byte half and any
			// other number the first. Wednesday frame 2 gives 16 + 4 * 8 + 4 = 52.
			int pos = 16 + index * 8;
			if (number == 2)
				pos += 4;
			Array.Copy(Data, pos, tf.Data, 0, 4);
			return tf;
		}

		public void SetTimeFrame(DayOfWeek day, int number, TimeFrame timeframe)
		{
			switch (day)
			{
				case DayOfWeek.Monday: SetTimeFrame(2, number, timeframe); break;
				case DayOfWeek.Tuesday: SetTimeFrame(3, number, timeframe); break;
				case DayOfWeek.Wednesday: SetTimeFrame(4, number, timeframe); break;
				case DayOfWeek.Thursday: SetTimeFrame(5, number, timeframe); break;
				case DayOfWeek.Friday: SetTimeFrame(6, number, timeframe); break;
				case DayOfWeek.Saturday: SetTimeFrame(7, number, timeframe); break;
				case DayOfWeek.Sunday: SetTimeFrame(1, number, timeframe); break;
				default: SetTimeFrame(0, number, timeframe); break;
			}
		}

		private void SetTimeFrame(int index, int number, TimeFrame timeframe)
		{
			// Out-of-range slots are ignored; the public overload only ever passes 0..7.
			if (index >= 0 && index < 8)
			{
				int pos = 16 + index * 8;
				if (number == 2)
					pos += 4;
				Array.Copy(timeframe.Data, 0, Data, pos, 4);
			}
		}

		/// <summary>
		/// Zeros all eight slots, bytes 16 through 79.
		/// </summary>
		public void ResetTimeFrames()
		{
			for (int i = 16; i < 16 + 64; i++)
				Data[i] = 0;
		}

		/// <summary>
		/// Returns eight entries: Monday through Sunday, then (DayOfWeek)(-1), which maps to slot
		/// 0.
		/// </summary>
		public List<TimeFrameInfo> GetTimeFrameInfos()
		{
			return new List<TimeFrameInfo>
			{
				new TimeFrameInfo(DayOfWeek.Monday, GetTimeFrame(DayOfWeek.Monday, 1), GetTimeFrame(DayOfWeek.Monday, 2)),
				new TimeFrameInfo(DayOfWeek.Tuesday, GetTimeFrame(DayOfWeek.Tuesday, 1), GetTimeFrame(DayOfWeek.Tuesday, 2)),
				new TimeFrameInfo(DayOfWeek.Wednesday, GetTimeFrame(DayOfWeek.Wednesday, 1), GetTimeFrame(DayOfWeek.Wednesday, 2)),
				new TimeFrameInfo(DayOfWeek.Thursday, GetTimeFrame(DayOfWeek.Thursday, 1), GetTimeFrame(DayOfWeek.Thursday, 2)),
				new TimeFrameInfo(DayOfWeek.Friday, GetTimeFrame(DayOfWeek.Friday, 1), GetTimeFrame(DayOfWeek.Friday, 2)),
				new TimeFrameInfo(DayOfWeek.Saturday, GetTimeFrame(DayOfWeek.Saturday, 1), GetTimeFrame(DayOfWeek.Saturday, 2)),
				new TimeFrameInfo(DayOfWeek.Sunday, GetTimeFrame(DayOfWeek.Sunday, 1), GetTimeFrame(DayOfWeek.Sunday, 2)),
				new TimeFrameInfo((DayOfWeek)(-1), GetTimeFrame((DayOfWeek)(-1), 1), GetTimeFrame((DayOfWeek)(-1), 2))
			};
		}

		/// <summary>
		/// Receiver i uses byte 80 + 2i for its type letter and 81 + 2i for its redial count;
		/// receiver 3 uses bytes 86 and 87. Letters are read case-insensitively, and anything else
		/// or an index outside 0..7 yields None.
		/// </summary>
		public ReceiverType GetReceiverType(int index)
		{
			if (index >= 0 && index < 8)
			{
				switch ((char)Data[80 + index * 2])
				{
					case 'S':
					case 's': return ReceiverType.SMS;
					case 'E':
					case 'e': return ReceiverType.eMail;
					case 'Z':
					case 'z': return ReceiverType.Centre;
				}
			}
			return ReceiverType.None;
		}

		public void SetReceiverType(int index, ReceiverType value)
		{
			if (index >= 0 && index < 8)
			{
				switch (value)
				{
					// Writes only uppercase letters; None or any other value writes 0.
					case ReceiverType.SMS: Data[80 + index * 2] = (int)'S'; break;
					case ReceiverType.eMail: Data[80 + index * 2] = (int)'E'; break;
					case ReceiverType.Centre: Data[80 + index * 2] = (int)'Z'; break;
					default: Data[80 + index * 2] = 0; break;
				}
			}
		}

		public int GetRedials(int index)
		{
			if (index >= 0 && index < 8)
				return Data[81 + index * 2];
			else
				return 0;
		}

		public void SetRedials(int index, int value)
		{
			if (index >= 0 && index < 8)
				Data[81 + index * 2] = (byte)value.RangeByte();
		}

	
		/// <summary>
		/// Bytes 96..105 are 16-bit words read and written through GetUInt16 and SetUInt16 of the
		/// base.
		/// </summary>
		public ushort PulseValence
		{
			get { return GetUInt16(96); }
			set { SetUInt16(96, value); }
		}

		public ushort PulseOffset
		{
			get { return GetUInt16(98); }
			set { SetUInt16(98, value); }
		}

		public int BatCapacity
		{
			get { return GetUInt16(100);}
			set { SetUInt16(100, value.RangeWord()); }
		}

		public int BatLimit
		{
			get { return GetUInt16(102); }
			set { SetUInt16(102, value.RangeWord()); }
		}

		public CfgDeviceCtrl DevCtrl
		{
			get { return (CfgDeviceCtrl)GetUInt16(104); }
			set { SetUInt16(104, (UInt16)value); }
		}

		public bool GetDevCtrlFlag(CfgDeviceCtrl flag)
		{
			// True if any bit of flag is set in the word at 104.
			return (DevCtrl & flag) > 0;
		}

		public void SetDevCtrlFlag(CfgDeviceCtrl flag, bool value)
		{
			if (value)
				DevCtrl |= flag;
			else
				DevCtrl = (CfgDeviceCtrl)((UInt16)DevCtrl & ~(UInt16)flag);
		}

		public int FtpMode
		{
			get { return GetDevCtrlFlag(CfgDeviceCtrl.FTP_Mode) ? 1 : 0; }
			set { SetDevCtrlFlag(CfgDeviceCtrl.FTP_Mode, value == 1); }
		}

		public bool Rechargeable
		{
			get { return GetDevCtrlFlag(CfgDeviceCtrl.Rechargeable); }
			set { SetDevCtrlFlag(CfgDeviceCtrl.Rechargeable, value); }
		}

		public bool FtpUpdateAllowed
		{
			get { return GetDevCtrlFlag(CfgDeviceCtrl.FTP_Update); }
			set { SetDevCtrlFlag(CfgDeviceCtrl.FTP_Update, value); }
		}

		public bool HttpServerActive
		{
			get { return GetDevCtrlFlag(CfgDeviceCtrl.HTTP_Server); }
			set { SetDevCtrlFlag(CfgDeviceCtrl.HTTP_Server, value); }
		}

		public bool VpnActive
		{
			get { return GetDevCtrlFlag(CfgDeviceCtrl.VPN); }
			set { SetDevCtrlFlag(CfgDeviceCtrl.VPN, value); }
		}

		public bool ExtPowerMode
		{
			get { return GetDevCtrlFlag(CfgDeviceCtrl.ExtPower); }
			set { SetDevCtrlFlag(CfgDeviceCtrl.ExtPower, value); }
		}

		/// <summary>
		/// Compares the masked TS bits: the full TS mask maps to Auto, the GPRS and UMTS patterns
		/// to their types, and anything else to None.
		/// </summary>
		public int TransferSystem
		{
			get
			{
				switch (DevCtrl & CfgDeviceCtrl.TS)
				{
					case CfgDeviceCtrl.TS_GPRS: return (int)ModemType1.GPRS;
					case CfgDeviceCtrl.TS_UMTS: return (int)ModemType1.UMTS;
					case CfgDeviceCtrl.TS: return (int)ModemType1.Auto;
				}
				return (int)ModemType1.None;
			}
			set
			{
				// The TS bits are cleared first, so a value other than GPRS, UMTS or Auto leaves
				// them zero.
				DevCtrl &= (CfgDeviceCtrl)~CfgDeviceCtrl.TS;
				switch (value)
				{
					case (int)ModemType1.GPRS: DevCtrl |= CfgDeviceCtrl.TS_GPRS; break;
					case (int)ModemType1.UMTS: DevCtrl |= CfgDeviceCtrl.TS_UMTS; break;
					case (int)ModemType1.Auto: DevCtrl |= CfgDeviceCtrl.TS; break;
				}
			}
		}

		public int UtcOffset
		{
			get { return Data[106]; }
			set { Data[106] = (byte)(value).RangeByte(); }
		}


		/// <summary>
		/// Walks the text area counting zero bytes; characters are collected while the count equals
		/// index, and the loop stops at that string's terminator. Consecutive zeros make empty
		/// strings, and an index past the last string returns "".
		/// </summary>
		private string GetModemText(int index)
		{
			string result = "";
			int ix = 0;
			for (int i = 128; i < 1024; i++)
			{
				if (Data[i] == 0x00)
				{
					ix++;
					if (ix > index)
						break;
				}
				else if (ix == index)
					result += ((char)Data[i]).ToString();
			}
			return result;
		}

		public string ShortText
		{
			get { return GetModemText(25); }
		}

		public string Password
		{
			get { return GetModemText(51); }
		}


		public string[] ModemTexts
		{
			get
			{
				// Every entry starts as "", so strings missing from the buffer come back empty,
				// not null.
				string[] result = new string[CfgWordCount];
				for (int i = 0; i < result.Length; i++)
					result[i] = "";
				int ix = 0;
				// Stops after the 52nd terminator. Only string 51 is transformed: each stored byte
				// has 0x80 subtracted and is then XORed with 0x46, reversing the setter.
				for (int i = 128; i < 1024; i++)
				{
					if (Data[i] == 0x00)
					{
						ix++;
						if (ix >= CfgWordCount)
							break;
					}
					else if (ix == 51)
						result[ix] += ((char)((Data[i] - 0x80) ^ 0x46)).ToString();
					else
						result[ix] += ((char)Data[i]).ToString();
                }
				return result;
			}
			set
			{
				// The whole text area is cleared before writing, so strings from an earlier,
				// longer set do not remain.
				for (int i = 128; i < 1024; i++)
					Data[i] = 0x00;
				int pos = 128;
				for (int i = 0; i < value.Length; i++)
				{
					string s = value[i];
					for (int n = 0; n < s.Length; n++)
					{
						// pos keeps advancing past 1023, so text that does not fit is silently
						// dropped; each char is cast to a byte, keeping only its low 8 bits.
						if (pos < 1024)
						{
							Data[pos] = (byte)s[n];
							// String 51 is stored XORed with 0x46 and then offset by 0x80: 'A'
							// (0x41) becomes 0x07, then 0x87.
							if (i == 51)
							{
								Data[pos] ^= 0x46;
								Data[pos] += 0x80;
							}
						}
						pos++;
					}
					if (pos < 1024)
						Data[pos] = 0x00;
					pos++;
				}
			}
		}
	}
}

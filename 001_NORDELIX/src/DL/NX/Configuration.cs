/*
 * Maps a 512-byte device configuration image onto typed properties: header values at offsets 0 to
 * 25, eight 24-byte channel records from offset 26, a 290-byte text block at offsets 218 to 507
 * and a 16-bit value at 510. The text block holds NUL-separated segments in a fixed order: short
 * text, long text, password, then one tab-separated name and unit string per channel.
 * DeviceConfigurationText carries those segments as strings. The Text property parses or rebuilds
 * the whole block at once, while ShortText, LongText, Password and GetChannelText read or replace
 * single segments by counting NUL separators. Multi-byte numbers go through the base class's
 * GetUInt16 and SetUInt16, and all text goes through one OemEncoding instance.
 */
using System;
using NORDELIX.Sys;

namespace NORDELIX.DL.NX
{
	/// <summary>
	/// Device configuration as string values
	/// </summary>
	public class DeviceConfigurationText
	{
		#region Fields
		public string           ShortText;   // max. 100 chars
		public string           LongText;    // max. 146 chars
		public string           Password;    // 8 chars
		/// <summary>
		/// One entry per channel index 0..7, matching the eight text segments that follow the
		/// password; the constructor allocates all eight before Reset writes into them.
		/// </summary>
		public ChannelText[]    Channel;
		#endregion
		#region Methods
		/// <summary>
		/// Constructor
		/// </summary>
		public DeviceConfigurationText()
			: base()
		{ Channel = new ChannelText[8]; Reset(); }
		
		/// <summary>
		/// Reset
		/// </summary>
		public void Reset()
		{
			// Empty strings rather than null, because the Text setter reads Length on every string
			// and a null would throw there.
			ShortText = "";
			LongText = "";
			Password = "";
			for (int i = 0; i < 8; i++)
			{
				Channel[i].Name = "";
				Channel[i].Unit1 = "";
				Channel[i].Unit2 = "";
			}
		}
		#endregion
	}

	/// <summary>
	/// Device configuration
	/// </summary>
	public class DeviceConfiguration : DeviceStruct
	{
		#region Fields
		private readonly OemEncoding oem;
		#endregion
		#region Methods
		/// <summary>
		/// Constructor
		/// </summary>
		public DeviceConfiguration() 
			: base(512)
		{ 
			oem = new OemEncoding(); 
		}

		/// <summary>
		/// Address
		/// </summary>
		public byte Address { get { return Data[ 0]; } set { Data[ 0] = value; } }
		
		/// <summary>
		/// Start delay of sensor power supply in AD units (0..255)
		/// </summary>
		public byte SensDelay { get { return Data[ 1]; } set { Data[ 1] = value; } }

		/// <summary>
		/// Flags
		/// </summary>
		public CfgFlag Flags
		{
			// The low six bits of this word also hold the LCD contrast, so writing Flags as a
			// whole also overwrites the contrast.
			get { return (CfgFlag)GetUInt16(2); }
			set { SetUInt16(2, (ushort)value); }
		}

		/// <summary>
		/// Get flag
		/// </summary>
		public bool GetFlag(CfgFlag Flag) { return ((ushort)Flags & (ushort)Flag) > 0; }

		/// <summary>
		/// Set flag
		/// </summary>
		public void SetFlag(CfgFlag Flag, bool value)
		{
			// Setting ORs the bit in and clearing ANDs with the inverted mask, each as a
			// read-modify-write of the word at offset 2.
			if (value) Flags |= Flag; else Flags = (CfgFlag)((ushort)Flags & ~(ushort)Flag);
		}

		/// <summary>
		/// Display always on
		/// </summary>
		public bool LcdPermanent 
		{ 
			get { return GetFlag(CfgFlag.LCDOnTime); } 
			set { SetFlag(CfgFlag.LCDOnTime, value); }
		}
		
		/// <summary>
		/// LCD contrast (0..100%)
		/// </summary>
		public int LcdContrast
		{
			// Scales the six-bit field 0..63 to percent: a stored 32 reads as round(32 * 100 / 63)
			// = 51.
			get { return (int)Math.Round((((ushort)Flags) & 63) * 100.0/63.0); }
			set 
			{
				try
				{
					// Only the low six bits are replaced; 65472 masks them out and keeps the flag
					// bits above. Example: 50% becomes round(31.5) = 32 under Math.Round's
					// round-to-even default, which reads back as 51%, so values need not
					// round-trip exactly. Inputs above 100 are not clamped, only masked to six
					// bits.
					ushort flags = GetUInt16(2);
					flags &= 65472;
					ushort contrast = (ushort)Math.Round(value * 63.0 / 100.0);
					contrast &= 63;
					flags |= contrast;
					SetUInt16(2, flags);
				}
				catch {}
			}
		}
      
		/// <summary>
		/// Printer connected (0..3)
		/// </summary>
		public int Printer 
		{
			// Return 0=none, 1=WTP, 2=Printer, 3=Printer/WTP
			get 
			{ 
				// Two flag bits encode the value: PrinterType2 alone gives 2, both give 3,
				// PrinterType alone gives 1, and neither gives 0.
				if (GetFlag(CfgFlag.PrinterType2))
				{
					if (!GetFlag(CfgFlag.PrinterType))
						return 2; // Printer
					
					return 3; // Printer/WTP
				}
				
				return GetFlag(CfgFlag.PrinterType) ? 1 : 0; // 0=none, 1=WTP
			}
			set 
			{
				// Values outside 0..3 clear both bits and so read back as 0.
				SetFlag(CfgFlag.PrinterType, value == 1 || value == 3);
				SetFlag(CfgFlag.PrinterType2, value == 2 || value == 3);
			}
		}
		
		/// <summary>
		/// Measuring interval in seconds (standard mode)
		/// </summary>
		public ushort Interval1
		{
			get { return GetUInt16(4); }
			set { SetUInt16(4, value); }
		}

		/// <summary>
		/// Measuring interval in seconds (FlashPulsar mode)
		/// </summary>
		public ushort Interval2
		{ 
			get { return GetUInt16(6); }
			set { SetUInt16(6, value); }
		}
		
		/// <summary>
		/// Measuring duration in milliseconds (0=default)
		/// </summary>
		public ushort MeasDuration
		{
			get { return GetUInt16(8); }
			set { SetUInt16(8, value); }
		}
		
		/// <summary>
		/// Replace date (Year: 0=unknown)
		/// </summary>
		public ushort BatYear
		{
			get { return GetUInt16(10); }
			set { SetUInt16(10, value); }
		}

		/// <summary>
		/// Replace date (Month 1...12)
		/// </summary>
		public byte BatMonth
		{
			get { return Data[12]; }
			set { Data[12] = value; }
		}

		/// <summary>
		/// Replace date (Day 1...31)
		/// </summary>
		public byte BatDay
		{
			get { return Data[13]; }
			set { Data[13] = value; }
		}

		/// <summary>
		/// Replace date as DateTime
		/// </summary>
		public DateTime BatDate
		{
			// DateTime throws if the stored fields do not form a valid date, for example when the
			// year, month or day is 0.
			get { return new DateTime(BatYear, BatMonth, BatDay); }
			set { BatYear = (ushort)value.Year; BatMonth = (byte)value.Month; BatDay = (byte)value.Day; }
		}

		/// <summary>
		/// Battery capacity in mAh (0=default)
		/// </summary>
		public ushort BatCapacity 
		{ 
			get { return GetUInt16(24); } 
			set { SetUInt16(24, value); } 
		}
		
		/// <summary>
		/// Max. standby current in mA (0=default)
		/// </summary>
		public ushort ImaxStandby
		{
			get { return GetUInt16(14); }
			set { SetUInt16(14, value); }
		}
		
		/// <summary>
		/// Max. RS232 current in mA (0=default)
		/// </summary>
		public ushort ImaxRS232
		{
			get { return GetUInt16(16); }
			set { SetUInt16(16, value); }
		}
		
		/// <summary>
		/// Max. Display current in mA (0=default)
		/// </summary>
		public ushort ImaxLCD
		{
			get { return GetUInt16(18); }
			set { SetUInt16(18, value); }
		}
		
		/// <summary>
		/// Max. analog current in mA (0=default)
		/// </summary>
		public ushort ImaxAnalog
		{
			get { return GetUInt16(20); }
			set { SetUInt16(20, value); }
		}
		
		/// <summary>
		/// Max. digital current in mA (0=default)
		/// </summary>
		public ushort ImaxDigital
		{
			get { return GetUInt16(22); }
			set { SetUInt16(22, value); }
		}
		
		/// <summary>
		/// CRC16 over data serie of address 512 to 1020
		/// </summary>
		public ushort CRC 
		{ 
			get { return GetUInt16(510); } 
			set { SetUInt16(510, value); }
		}

		/// <summary>
		/// Get channel with given index (0..7)
		/// </summary>
		public DeviceChannel GetChannel(int index)
		{
			DeviceChannel C = new DeviceChannel();
			// An index outside 0..7 returns a fresh DeviceChannel with no copied bytes instead of
			// throwing. Channel n starts at 26 + n * 24, so channel 7 ends at byte 217, just
			// before the text block.
			if (index >= 0 && index < 8)
				Array.Copy(Data, 26 + index * 24, C.Data, 0, 24);
			
			return C;
		}

		/// <summary>
		/// Set channel with given index (0..7)
		/// </summary>
		public void SetChannel(int index, DeviceChannel channel)
		{
			// Indexes outside 0..7 are ignored without any error.
			if (index >= 0 && index < 8)
				Array.Copy(channel.Data, 0, Data, 26 + index * 24, 24);
		}

		/// <summary>
		/// Sensor label
		/// </summary>
		public string Sensorlabel 
		{ 
			get 
			{ 
				string Res = "";
				for (int i = 0; i < 8; i++)
				{
					DeviceChannel C = GetChannel(i);
					if (C.Used)
					{
						// An impulse channel adds two characters, one for its counter and one for
						// its flow value, each keyed on its own enable flag; other channels add
						// one character keyed on Active, and unused channels add nothing.
						if (C.SensorType == SensorType.Impulse)
						{
							Res += Core.Sensorchar(SensorType.Counter, C.ImpulseCounter).ToString();
							Res += Core.Sensorchar(SensorType.Flow, C.ImpulseFlow).ToString();
						}
						else
							Res += Core.Sensorchar(C.SensorType, C.Active).ToString();
					}
				}
				return Res; 
			} 
		}

		/// <summary>
		/// Structure string
		/// </summary>
		public string StructureString
		{
			get
			{
				int cc = 0;
				string Res = "KFG";
				// Numbers each measured value consecutively after the KFG prefix, and an impulse
				// channel takes two numbers. Example: an analog channel 0 and an impulse channel 1
				// give KFG, then 1 plus the analog character, 2 plus the counter character and 3
				// plus the flow character. Unlike Sensorlabel, every character is requested as
				// active.
				for (int i = 0; i < 8; i++)
				{
					DeviceChannel C = GetChannel(i);
					if (C.Used)
					{
						if (C.SensorType == SensorType.Impulse)
						{
							cc++;
							Res += cc.ToString();
							Res += Core.Sensorchar(SensorType.Counter, true).ToString();
							cc++;
							Res += cc.ToString();
							Res += Core.Sensorchar(SensorType.Flow, true).ToString();
						}
						else
						{
							cc++;
							Res += cc.ToString();
							Res += Core.Sensorchar(C.SensorType, true).ToString();
						}
					}
				}
				
				return Res;
			}
		}

		/// <summary>
		/// Convert ANSI text strings to OEM (no conversion required)
		/// </summary>
		public void CorrectOEM() { return; }

		/// <summary>
		/// Configuration strings
		/// </summary>
		public DeviceConfigurationText Text
		{
			get
			{
				DeviceConfigurationText Res = new DeviceConfigurationText();
				
				// Each NUL, or the final byte 507, closes the current segment and moves ssnr on.
				// Empty segments are skipped but still advance ssnr, so an empty long text does
				// not shift the password into its place. Segment numbers above 10 match no case
				// and are dropped.
				int bpos = 218;
				int blen = 0;
				int ssnr = 0; // 0 = short text, 1 = long text, 2 = password, 3..10 = channel text
				for (int i = 218; i < 508; i++)
				{
					if ((Data[i] == 0) || (i == 507))
					{
						// At byte 507 a non-NUL byte belongs to the segment, so it is counted
						// before copying.
						if (Data[i] != 0) blen++;
						
						if (blen > 0)
						{
							byte[] buf = new byte[blen];
							Array.Copy(Data, bpos, buf, 0, blen);
							
							if (ssnr == 2)
							{
								// Password bytes are stored transformed: subtracting 128 and then
								// XORing with 70 reverses the setter's XOR with 70 followed by
								// adding 128.
								for (int j = 0; j < blen; j++) 
									buf[j] = (byte)((buf[j] - 128) ^ 70);
							}
							
							switch (ssnr)
							{
								case 0: Res.ShortText = oem.GetString(buf); break;
								case 1: Res.LongText = oem.GetString(buf); break;
								case 2: Res.Password = oem.GetString(buf); break;
								case 3:
								case 4:
								case 5:
								case 6:
								case 7:
								case 8:
								case 9:
								case 10:
									{
										int ch = ssnr - 3;
										// Missing tab parts become empty strings, so a segment
										// without tabs fills only Name.
										string[] names = oem.GetString(buf).Split('\t');
										Res.Channel[ch].Name = (names.Length > 0) ? names[0] : "";
										Res.Channel[ch].Unit1 = (names.Length > 1) ? names[1] : "";
										Res.Channel[ch].Unit2 = (names.Length > 2) ? names[2] : "";
										break;
									}
							}
						}
						
						ssnr++;
						bpos = i + 1;
						blen = 0;
					}
					else blen++;
				}
			
				return Res;
			}
			set
			{
				try
				{
					// The new 290-byte image is built in a local buffer and copied into Data only
					// at the end, so an exception caught below leaves the stored block unchanged.
					// Each string is cut to the space left, a NUL separator is written only while
					// space remains, and unused trailing bytes stay zero.
					byte[] buf = new byte[290];
					
					int dpos = 0;
					int c;
					
					// Shorttext
					if (value.ShortText.Length > 0)
					{
						c = oem.GetBytes(value.ShortText, 0, Math.Min(290 - dpos, value.ShortText.Length), buf, dpos);
						dpos += c;
					}
					if (dpos < 290) 
					{
						buf[dpos] = 0;
						dpos++;
					}
					
					// Longtext
					if ((dpos < 290) && (value.LongText.Length > 0))
					{
						c = oem.GetBytes(value.LongText, 0, Math.Min(290 - dpos, value.LongText.Length), buf, dpos);
						dpos += c;
					}
					if (dpos < 290) 
					{
						buf[dpos] = 0;
						dpos++;
					}
					
					string s;
					                   
					// Password
					if ((dpos < 290) && (value.Password.Length > 0))
					{
						c = oem.GetBytes(value.Password, 0, Math.Min(290 - dpos, value.Password.Length), buf, dpos);
						for (int i = 0; i < c; i++)
						{
							// Transforms each encoded password byte in place; the getters apply
							// the inverse.
							buf[dpos] = (byte)((buf[dpos] ^ 70) + 128);
							dpos++;
						}
					}
					if (dpos < 290) buf[dpos] = 0;
					dpos++;
					
					// Channels
					for (int i = 0; i < 8; i++)
					{
						// Channel strings are joined with tabs, so even an empty name and empty
						// units give a two-character segment.
						s = value.Channel[i].Name + "\t" + value.Channel[i].Unit1 + "\t" + value.Channel[i].Unit2;
						if ((dpos < 290) && (s.Length > 0))
						{
							c = oem.GetBytes(s, 0, Math.Min(290 - dpos, s.Length), buf, dpos);
							dpos += c;
						}
						
						if (dpos < 290)
						{
							buf[dpos] = 0;
							dpos++;
						}
					}
					
					Array.Copy(buf, 0, Data, 218, 290);
				}
				catch {}
			}
		}

		/// <summary>
		/// Text 1
		/// </summary>
		public string ShortText
		{
			get
			{
				// Counts bytes from 218 up to the first NUL; if there is none, the whole 290-byte
				// block is read as the short text.
				int ai = 0;
				int ls = 0;
				
				for (int i = 218; i < 508; i++)
				{
					if (Data[i] == 0) break;
					if (ls == 0) ai++;
				}
				
				return (ai > 0) ? oem.GetStringExt(Data, 218, ai) : "";
			}
			set
			{
				try
				{
					byte[] buf = new byte[290];
					int blen;
					// The new short text and its NUL go to the front of the buffer. Everything
					// that followed the old short text is then appended, so the other segments
					// keep their content and shift to the new position.
					if (value.Length > 0)
					{
						blen = Math.Min(290, value.Length);
						oem.GetBytes(value, 0, blen, buf, 0);
						buf[blen] = 0;
						blen++;
					}
					else
					{
						buf[0] = 0;
						blen = 1;
					}
					
					// i1 ends one past the old terminating NUL: with old text AB at 218 and 219
					// and a NUL at 220, the loop stops with i1 = 221. Without a NUL, i1 ends at
					// 508 and nothing is appended.
					int i1 = 218;
					for (int i = 218; i < 508; i++)
					{
						i1++;
						if (Data[i] == 0) break;
					}
					
					// The copy length is bounded by the bytes left in the block and by the room
					// left in the buffer, so a longer new text cuts off the tail of the later
					// segments.
					Array.Copy(Data, i1, buf, blen, Math.Min(508 - i1, 290 - blen));
					
					Array.Copy(buf, 0, Data, 218, 290);
				}
				catch { }
			}
		}

		/// <summary>
		/// Text 2
		/// </summary>
		public string LongText
		{
			get
			{
				int ai = 0;
				int aj = 0;
				int ls = 0;
				
				// The first NUL sets ai to the start of the second segment, and bytes are counted
				// until the second NUL. Example: short text AB with a NUL at 220 and long text XYZ
				// gives ai = 221 and aj = 3.
				for (int i = 218; i < 508; i++)
				{
					if (Data[i] == 0)
					{
						ls++;
						if (ls == 1) ai = i + 1;
						if (ls > 1) break;
					}
					else if (ls == 1) aj++;
				}
				
				return (aj > 0) ? oem.GetStringExt(Data, ai, aj) : "";
			}
			set
			{
				try
				{
					byte[] buf = new byte[290];
					int blen = 0;
					// The existing short text and its NUL are kept unchanged at the front of the
					// buffer.
					for (int i = 218; i < 508; i++)
					{
						if (Data[i] == 0) break;
						blen++;
					}
					
					Array.Copy(Data, 218, buf, 0, blen);
					
					buf[blen] = 0;
					blen++;
					
					// Finds the position one past the NUL that ends the old long text, where the
					// password segment begins; that tail is appended after the new long text.
					int i1 = 218 + blen;
					for (int i = 218 + blen; i < 508; i++)
					{
						i1++;
						if (Data[i] == 0) break;
					}
					
					if (value.Length > 0)
					{
						oem.GetBytes(value, 0, Math.Min(290 - blen, value.Length), buf, blen);
						blen += value.Length;
						if (blen < 290) buf[blen] = 0;
						blen++;
					}
					else
					{
						buf[blen] = 0;
						blen++;
					}
					
					Array.Copy(Data, i1, buf, blen, Math.Min(508 - i1, 290 - blen));
					
					Array.Copy(buf, 0, Data, 218, 290);
				}
				catch {}
			}
		}

		/// <summary>
		/// Password
		/// </summary>
		public string Password
		{
			get
			{
				string Res = "";
				
				// Uses the same segment walk as Text but stops after the third segment; an empty
				// password segment leaves the result empty.
				int bpos = 218;
				int blen = 0;
				int ssnr = 0; // 0 = short text, 1 = long text, 2 = password, 3..10 = channel text
				for (int i = 218; i < 508; i++)
				{
					if ((Data[i] == 0) || (i == 507))
					{
						if (Data[i] != 0) blen++;
						if (blen > 0)
						{
							byte[] buf = new byte[blen];
							Array.Copy(Data, bpos, buf, 0, blen);
							if (ssnr == 2)
							{
								for (int j = 0; j < blen; j++) 
									buf[j] = (byte)((buf[j] - 128) ^ 70);

								Res = oem.GetString(buf);
							}
						}
						
						ssnr++;
						if (ssnr > 2) break;
						bpos = i + 1;
						blen = 0;
					}
					else blen++;
				}
			
				return Res;
			}
		}

		/// <summary>
		/// Get channel text with given index (0..7)
		/// </summary>
		public ChannelText GetChannelText(int AIndex)
		{
			int ai = 0;
			// Channel n's text is the segment after NUL number 3 + n. ai marks its start, and aj
			// counts bytes while cr equals that number. Example: index 0 reads the segment after
			// the third NUL, the one following the password.
			int ls = 3 + AIndex;
			int aj = 0;
			int cr = 0;
			for (int i = 218; i < 508; i++)
			{
				if (Data[i] == 0)
				{
					cr++;
					if (cr == ls) ai = i + 1;
					if (cr > ls) break;
				}
				else if (cr == ls) aj++;
			}
			string s = (aj > 0) ? oem.GetStringExt(Data, ai, aj) : "";
			string[] names = s.Split('\t');
			return new ChannelText
			{
				Name = (names.Length > 0) ? names[0] : "",
				Unit1 = (names.Length > 1) ? names[1] : "",
				Unit2 = (names.Length > 2) ? names[2] : ""
			};
		}

		/// <summary>
		/// Get index of sniff channel (0..7 or -1 = not defined)
		/// </summary>
		public int SniffChannelIndex
		{
			get
			{
				// Returns the first used channel with SniffMode set, so when several qualify only
				// the lowest index is reported.
				for (int i = 0; i < 8; i++)
				{
					DeviceChannel C = GetChannel(i);
					if (C.Used && C.SniffMode) return i;
				}

				return -1;
			}
		}
		#endregion
	}
}

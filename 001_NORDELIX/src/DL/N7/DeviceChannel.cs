/*
 * Wraps a channel parameter record of bytes 0 to 35 and exposes its packed fields as typed
 * properties: two 16-bit control words at offsets 0 and 2, source bytes at 4 to 7, range or
 * impulse values at 8 and 12, display bounds in ADU counts at 16 and 20, raw limits at 24 and 28,
 * hysteresis at 32 and limit event bytes at 34 and 35. Most scaled properties branch on
 * SensorType, the resolution bits and Digits to convert between raw device units and engineering
 * values. FillTemplate copies the decoded record into a ChannelParameterData and ApplyTemplate
 * writes one back. ApplyTemplate must set type and resolution before ranges, and ranges before
 * limits and hysteresis, because each later conversion reads bytes written earlier.
 */
using System;
using NORDELIX.Sys;
using NORDELIX.DL.NORDELIX3;

namespace NORDELIX.DL.N7
{
	public class DeviceChannel : DeviceStruct
    {
		/// <summary>
		/// Passes 36 to the base; every offset this class reads or writes lies between 0 and 35.
		/// </summary>
		public DeviceChannel() : base(36) { }

		/// <summary>
		/// First control word at offset 0. The flag properties below read, modify and write it
		/// back, so each setter changes only its own bits.
		/// </summary>
		public ChCtrl ChCtrl1
		{
			get { return (ChCtrl)(GetUInt16(0)); }
			set { SetUInt16(0, (ushort)value); }
		}
		/// <summary>
		/// Returns true when any bit of AFlag is set, so a multi-bit mask counts as set if just one
		/// of its bits matches.
		/// </summary>
		private bool GetChCtrl1Flag(ChCtrl AFlag) { return (((ushort)ChCtrl1 & (ushort)AFlag) > 0); }
		/// <summary>
		/// Setting ORs the flag in; clearing ANDs with its complement, leaving all other bits as
		/// they were.
		/// </summary>
		private void SetChCtrl1Flag(ChCtrl Flag, bool value) { if (value) ChCtrl1 |= Flag; else ChCtrl1 = (ChCtrl)((ushort)ChCtrl1 & ~((ushort)Flag)); }

		public bool Used
		{
			get { return GetChCtrl1Flag(ChCtrl.Used); }
			set { SetChCtrl1Flag(ChCtrl.Used, value); }
		}

		public bool Active
		{
			get { return GetChCtrl1Flag(ChCtrl.Store); }
			set { SetChCtrl1Flag(ChCtrl.Store, value); }
		}

		public bool Visible
		{
			get { return GetChCtrl1Flag(ChCtrl.Visible); }
			set { SetChCtrl1Flag(ChCtrl.Visible, value); }
		}

		public bool Protected
		{
			get { return GetChCtrl1Flag(ChCtrl.Protected); }
			set { SetChCtrl1Flag(ChCtrl.Protected, value); }
		}

		public bool Calculated
		{
			get { return GetChCtrl1Flag(ChCtrl.Calculated); }
			set { SetChCtrl1Flag(ChCtrl.Calculated, value); }
		}

		public bool ExternalOutput
		{
			get { return GetChCtrl1Flag(ChCtrl.ExtOutput); }
			set { SetChCtrl1Flag(ChCtrl.ExtOutput, value); }
		}

		public bool IsVisibleForCustomer
		{
			// Unprotected channels always count as visible; a protected channel counts only when
			// Active or Visible is set.
			get { return ((!Protected) || Active || Visible); }
		}

		public bool Digital
		{
			get { return GetChCtrl1Flag(ChCtrl.Digital); }
			set { SetChCtrl1Flag(ChCtrl.Digital, value); }
		}

		public SensorType SensorType
		{
			// The type is a bit pattern inside the Senstype mask; any pattern not listed here
			// reads as unknown.
			get { switch (ChCtrl1 & ChCtrl.Senstype)
				{
					case ChCtrl.None:return SensorType.Analog;
					case ChCtrl.Temp: return SensorType.Temperature;
					case ChCtrl.Druck: return SensorType.Pressure;
					case ChCtrl.Feucht: return SensorType.Humidity;
					case ChCtrl.Status: return SensorType.Status;
					case ChCtrl.Flow: return SensorType.Flow;
					case ChCtrl.Volumen: return SensorType.Counter;
					case ChCtrl.Einheit: return SensorType.Standard;
					case ChCtrl.Pegel: return SensorType.Level;
					case ChCtrl.Reldruck: return SensorType.RelativePressure;
					case ChCtrl.Absdruck: return SensorType.AbsolutePressure;
					default:return SensorType.unknown;
				}
			}
			set
			{
				// Only bits named in both keep-masks survive, which clears the old type pattern
				// and also clears Digital; the switch then ORs in the new pattern.
				ChCtrl flags = ChCtrl1;
				//Folgende Kontrollbits nicht manipulieren
				flags &= ChCtrl.Used | ChCtrl.Protected | ChCtrl.Visible | ChCtrl.Store | ChCtrl.Calculated | ChCtrl.Pes1 | ChCtrl.Resa14 | ChCtrl.Resa12 | ChCtrl.ExtOutput | ChCtrl.Digital;
				flags &= ChCtrl.Used | ChCtrl.Protected | ChCtrl.Visible | ChCtrl.Store | ChCtrl.Calculated | ChCtrl.Pes1 | ChCtrl.Resa14 | ChCtrl.Resa12 | ChCtrl.ExtOutput | ChCtrl.Pegel | ChCtrl.Status | ChCtrl.Druck | ChCtrl.Temp | ChCtrl.lifezero | ChCtrl.smint;

				switch (value)
				{
					// Analog adds no bits and leaves the type field cleared.
					case SensorType.Analog: flags |= ChCtrl.None; break;
					case SensorType.Temperature: flags |= ChCtrl.Temp; break;
					case SensorType.Pressure: flags |= ChCtrl.Druck; break;
					case SensorType.Humidity: flags |= ChCtrl.Feucht; break;
					// Status, Flow and Counter also set Digital, so the resolution properties
					// treat these channels as digital.
					case SensorType.Status: flags |= (ChCtrl.Digital | ChCtrl.Status); break;
					case SensorType.Flow: flags |= (ChCtrl.Digital | ChCtrl.Status | ChCtrl.Temp); break;
					case SensorType.Counter: flags |= (ChCtrl.Digital | ChCtrl.Status | ChCtrl.Druck); break;
					case SensorType.Standard: flags |= (ChCtrl.Einheit); break;
					case SensorType.Level: flags |= ( ChCtrl.Pegel); break;
					case SensorType.RelativePressure: flags |= ( ChCtrl.Reldruck); break;
					case SensorType.AbsolutePressure: flags |= (ChCtrl.Absdruck); break;
				}

				ChCtrl1 = flags;
			}
		}

		public int ResInBits
		{
			get {
				ChCtrl aufl = ChCtrl1 & ChCtrl.Resolution;

				// Status is checked before Digital, so a Status channel reports 8 bits whatever
				// its resolution bits hold.
				if (SensorType == SensorType.Status) return 8;
				if (GetChCtrl1Flag(ChCtrl.Digital))
				{
					// For digital channels, Resa12 gives 16 bits, Resa14 gives 24 and the full
					// Resolution mask gives 32.
					switch (aufl)
					{
						case ChCtrl.Resa12:return 16;
						case ChCtrl.Resa14:return 24;
						case ChCtrl.Resolution:return 32;
						default: return 8; 
					}
				}
				switch (aufl)
				{
					case ChCtrl.Resa12: return 12;
					case ChCtrl.Resa14: return 14;
					case ChCtrl.Resolution: return 16;
					default: return 8;
				}
			}
			set
			{
				// Reads Digital and SensorType from the current word, so SensorType must be set
				// first. The keep-mask drops the resolution bits, so a value with no case here,
				// such as 8 or 20, leaves none set and reads back as 8.
				ChCtrl flags = ChCtrl1;
				//Folgende Kontrollbits nicht manipulieren
				flags &= ChCtrl.Used | ChCtrl.Protected | ChCtrl.Visible | ChCtrl.Store | ChCtrl.Calculated | ChCtrl.Pes1 | ChCtrl.ExtOutput | ChCtrl.Digital | ChCtrl.Pegel | ChCtrl.Status | ChCtrl.Druck | ChCtrl.Temp | ChCtrl.lifezero | ChCtrl.smint;

				if (GetChCtrl1Flag(ChCtrl.Digital))
				{
					// Status channels get no resolution bits written.
					if (SensorType != SensorType.Status)
					{
						switch (value)
						{
							case 16: flags |= ChCtrl.Resa12;break;
							case 24: flags |= ChCtrl.Resa14; break;
							case 32: flags |= ChCtrl.Resolution; break;
						}
					}
				}
				else
				{
					switch (value)
					{
						case 12: flags |= ChCtrl.Resa12; break;
						case 14: flags |= ChCtrl.Resa14; break;
						case 16: flags |= ChCtrl.Resolution; break;
					}
				}

				ChCtrl1 = flags;

			}
		}

		public int ResInBytes
		{
			get {
				// Digital channels take 1 to 4 bytes. Analog channels with any resolution bit set
				// take 2 bytes, so 12, 14 and 16 bits all use 2.
				ChCtrl aufl = ChCtrl1 & ChCtrl.Resolution;

				if (GetChCtrl1Flag(ChCtrl.Digital))
				{
					switch (aufl)
					{
						case ChCtrl.Resa12: return 2;
						case ChCtrl.Resa14: return 3;
						case ChCtrl.Resolution: return 4;
						default: return 1;
					}
				}
				else
				{
					if (aufl == 0) return 1;
					return 2;
				}
			}
		}

		public uint ResInADU
		{
			get
			{
				// The full-scale count matches ResInBytes: 2^(8×bytes)−1. For example, 3 bytes
				// give 16777215. An analog 12-bit channel still scales to 65535.
				ChCtrl aufl = ChCtrl1 & ChCtrl.Resolution;

				if (GetChCtrl1Flag(ChCtrl.Digital))
				{
					switch (aufl)
					{
						case ChCtrl.Resa12: return 65535;
						case ChCtrl.Resa14: return 16777215;
						case ChCtrl.Resolution: return 4294967295;
						default: return 255;
					}
				}
				else
				{
					if (aufl == 0) return 255;
					return 65535;
				}
			}
		}

		/// <summary>
		/// Second control word at offset 2. Its bits are addressed by ChCtrl member names but hold
		/// other fields: decimal digits, user digits, multiplier and limit flags.
		/// </summary>
		public ChCtrl ChCtrl2
		{
			get { return (ChCtrl)(GetUInt16(2)); }
			set { SetUInt16(2, (ushort)value); }
		}
		private bool GetChCtrl2Flag(ChCtrl AFlag) { return (((ushort)ChCtrl2 & (ushort)AFlag) > 0); }
		private void SetChCtrl2Flag(ChCtrl Flag, bool value) { if (value) ChCtrl2 |= Flag; else ChCtrl2 = (ChCtrl)((ushort)ChCtrl2 & ~(ushort)Flag); }

		public int Digits
		{
			get
			{
				// A two-bit field decoded as 0 to 3 decimal places; a pattern not listed reads as
				// 0.
				switch (ChCtrl2 & ChCtrl.Feucht)
				{
					case ChCtrl.Temp: return 1;
					case ChCtrl.Druck: return 2;
					case ChCtrl.Feucht: return 3;
					default: return 0;
				}
			}
			set
			{
				// The keep-mask drops the digit bits, so any value outside 1 to 3 stores 0.
				ChCtrl flags = ChCtrl2;
				//Folgende Kontrollbits nicht manipulieren
				flags &= ChCtrl.Used | ChCtrl.Protected | ChCtrl.Visible | ChCtrl.Store | ChCtrl.Calculated | ChCtrl.Pes1 | ChCtrl.Resa14 | ChCtrl.Resa12 | ChCtrl.ExtOutput | ChCtrl.Digital | ChCtrl.Pegel | ChCtrl.Status | ChCtrl.lifezero | ChCtrl.smint;

				switch (value)
				{
					case 1: flags |= ChCtrl.Temp; break;
					case 2: flags |= ChCtrl.Druck; break;
					case 3: flags |= ChCtrl.Feucht; break;
				}

				ChCtrl2 = flags;
			}

		}

		public int UserDigits
		{
			get
			{
				// A second two-bit field, used as display digits and, for flow channels, as the
				// time base in FillTemplate.
				switch (ChCtrl2 & ChCtrl.UserDigits)
				{
					case ChCtrl.Status: return 1;
					case ChCtrl.Pegel: return 2;
					case ChCtrl.UserDigits: return 3;
					default: return 0;
				}
			}
			set
			{
				// Values outside 1 to 3 leave the field cleared, which reads back as 0.
				ChCtrl flags = ChCtrl2;
				//Folgende Kontrollbits nicht manipulieren
				flags &= ChCtrl.Used | ChCtrl.Protected | ChCtrl.Visible | ChCtrl.Store | ChCtrl.Calculated | ChCtrl.Pes1 | ChCtrl.Resa14 | ChCtrl.Resa12 | ChCtrl.ExtOutput | ChCtrl.Digital | ChCtrl.Druck | ChCtrl.Temp | ChCtrl.lifezero | ChCtrl.smint;

				switch (value)
				{
					case 1: flags |= ChCtrl.Status; break;
					case 2: flags |= ChCtrl.Pegel; break;
					case 3: flags |= ChCtrl.UserDigits; break;
				}

				ChCtrl2 = flags;
			}

		}

		public bool SetToZeroAllowed
		{
			get { return GetChCtrl2Flag(ChCtrl.Digital); }
			set { SetChCtrl2Flag(ChCtrl.Digital, value); }
		}

		public bool LiveZeroSignal
		{
			get { return GetChCtrl2Flag(ChCtrl.lifezero); }
			set { SetChCtrl2Flag(ChCtrl.lifezero, value); }
		}

		public bool IntegerMode
		{
			get { return GetChCtrl2Flag(ChCtrl.smint); }
			set { SetChCtrl2Flag(ChCtrl.smint, value); }
		}

		/// <summary>
		/// Shares the smint bit with IntegerMode. ApplyTemplate writes that bit through NonLinear
		/// when SensorKind is 0 and through IntegerMode otherwise.
		/// </summary>
		public bool NonLinear
		{
			get { return GetChCtrl2Flag(ChCtrl.smint); }
			set { SetChCtrl2Flag(ChCtrl.smint, value); }
		}
		
		public bool NaturalSignal
		{
			get { return GetChCtrl2Flag(ChCtrl.ExtOutput); }
			set { SetChCtrl2Flag(ChCtrl.ExtOutput, value); }
		}
		public int Multiplier
		{
			get {
				// Decodes a two-bit field to 0 to 3. The setter's keep-mask leaves out Store and
				// Visible, the bits it writes for 1 and 2.
				switch (ChCtrl2 & ChCtrl.barfactor)
				{
					case ChCtrl.Store: return 1;
					case ChCtrl.Visible: return 2;
					case ChCtrl.barfactor: return 3;
					default: return 0;
				}
			}
			set
			{
				ChCtrl flags = ChCtrl2;
				//Folgende Kontrollbits nicht manipulieren
				flags &= ChCtrl.Used | ChCtrl.Protected | ChCtrl.Calculated | ChCtrl.Pes1 | ChCtrl.Resa14 | ChCtrl.Resa12 | ChCtrl.ExtOutput | ChCtrl.Digital | ChCtrl.Pegel | ChCtrl.Status | ChCtrl.Druck | ChCtrl.Temp | ChCtrl.lifezero | ChCtrl.smint;

				switch (value)
				{
					case 1: flags |= ChCtrl.Store; break;
					case 2: flags |= ChCtrl.Visible; break;
					case 3: flags |= ChCtrl.barfactor; break;
				}

				ChCtrl2 = flags;
			}

		}


		public MeasRange MeasRange
		{
			get
			{
				// Builds the range from bytes 8 and 12 scaled by Digits. Status is fixed at 0 to
				// 1, and Counter takes a fixed maximum chosen by the resolution bits.
				MeasRange range = new MeasRange();
				uint widthwert;
				uint zehner;

				switch (SensorType)
				{
					case SensorType.Flow:
						range.Start = 0;
						widthwert = BitConverter.ToUInt32(Data, 8);
						zehner = BitConverter.ToUInt32(Data, 12);
						// Flow example: width 1000, divisor 10, Digits 2 gives End = 1000 / 10 /
						// 100 = 1. A divisor of 0 gives End 0 instead of dividing.
						if (zehner > 0) range.End = widthwert / (double)zehner / Math.Pow(10, (double)Digits);
						else range.End = 0;
						range.Digits = Digits;
						break;
					case SensorType.Status:
						range.Start = 0;
						range.End = 1;
						range.Digits = 0;
						break;
					case SensorType.Counter:
						range.Start = 0;
						switch (ChCtrl1 & ChCtrl.Resolution)
						{
							case ChCtrl.Resa12: range.End = 9999;break;
							case ChCtrl.Resa14: range.End = 9999999;break;
							case ChCtrl.Resolution: range.End = 999999999;break;
							default: range.End = 99;break;
						}
						range.Digits = Digits;
						break;
					default:
						// Width is unsigned and start is signed. For example, width 1000, start
						// −200 and Digits 1 give Start −20.0 and End 100.0 − 20.0 = 80.0.
						uint width = BitConverter.ToUInt32(Data, 8);
						int start = BitConverter.ToInt32(Data, 12);
						range.Start = start / Math.Pow(10, (double)Digits);
						range.End = width / Math.Pow(10, (double)Digits) + range.Start;
						range.Digits = Digits;
						break;
				}



				return range;
			}
			set
			{
				// Digits is written first for every type. Flow, Status and Counter leave bytes 8
				// and 12 alone, so a flow channel's impulse values survive.
				Digits = value.Digits;
				switch (SensorType)
				{
					case SensorType.Flow:
						//Keine Einstellung möglich
						break;
					case SensorType.Status:
						//Keine Einstellung möglich
						break;
					case SensorType.Counter:
						//Keine Einstellung möglich
						break;
					default:
						// Inverse of the getter: Start −20.0, Width 100.0 and Digits 1 store 1000
						// at offset 8 and −200 at offset 12.
						Array.Copy(BitConverter.GetBytes((uint)Math.Round(value.Width * Math.Pow(10, value.Digits))), 0, Data, 8, 4);
						Array.Copy(BitConverter.GetBytes((int)Math.Round(value.Start * Math.Pow(10, value.Digits))), 0, Data, 12, 4);
						break;
				}
			}
		}

		public double AduToAnalogVal(uint AAdu)
		{
			// Maps an ADU count linearly onto start..start+width in scaled units, then divides by
			// 10^Digits. For example, with 65535 full scale, width 1000, start −200, Digits 1 and
			// count 32768, it gives (500.0076 − 200) / 10 ≈ 30.0008.
			uint breite = BitConverter.ToUInt32(Data, 8);
			int anfang = BitConverter.ToInt32(Data, 12);
			return (((double)AAdu / ResInADU * (double)breite) + anfang) / Math.Pow(10, Digits);
		}

		/// <summary>
		/// Returns ADefault when the value fails IsValid, when the stored width is 0, or when
		/// anything throws.
		/// </summary>
		public uint AnalogValToAdu(double AVal, uint ADefault)
		{
			try
			{
				if(AVal.IsValid())
				{
					long breite = BitConverter.ToUInt32(Data, 8);
					if (breite > 0)
					{
						long anfang = BitConverter.ToInt32(Data, 12);
						long ende = anfang + breite;
						// Scales the value into the same units as bytes 8 and 12. For example,
						// 30.0 with Digits 1 gives 300, which sits 500 into a range of −200..800,
						// and 0.5 × 65535 rounds to 32768.
						long daten = (long)Math.Round(AVal * Math.Pow(10, Digits));
						// Values at or below the start clamp to 0; values at or above the end
						// clamp to full scale.
						if (daten <= anfang) return 0;
						if (daten >= ende) return ResInADU;
						return (uint)Math.Round(((double)(daten - anfang) / breite) * ResInADU);
					}
				}
			}
			catch
			{}
			return ADefault;
		}

		public MeasRange DisplayRange
		{
			get
			{
				MeasRange range;
				uint anfang;
				uint ende;

				// Flow, Status and Counter have no separate display bounds and reuse MeasRange.
				switch (SensorType)
				{
					case SensorType.Flow:
						return MeasRange;
					case SensorType.Status:
						return MeasRange;
					case SensorType.Counter:
						return MeasRange;
				}

				range = new MeasRange();

				// Bounds are stored as ADU counts at 16 and 20 and are converted through the
				// measuring range. The measuring range must therefore be current before this is
				// read or written.
				anfang = BitConverter.ToUInt32(Data, 16);
				range.Start = AduToAnalogVal(anfang);
				ende = BitConverter.ToUInt32(Data, 20);
				range.End = AduToAnalogVal(ende);
				range.Digits = UserDigits;

				return range;
			}
			set
			{
				switch (SensorType)
				{
					case SensorType.Flow:
						//Keine Einstellung möglich
						break;
					case SensorType.Status:
						//Keine Einstellung möglich
						break;
					case SensorType.Counter:
						//Keine Einstellung möglich
						break;
					default:
						UserDigits = value.Digits;
						// An unusable start falls back to 0 and an unusable end falls back to full
						// scale, so the bounds default to the whole measuring range.
						Array.Copy(BitConverter.GetBytes(AnalogValToAdu(value.Start, 0)), 0, Data, 16, 4);
						Array.Copy(BitConverter.GetBytes(AnalogValToAdu(value.End, ResInADU)), 0, Data, 20, 4);
						break;
				}
			}
		}

		public uint DisplayRangeStartAdu { get { return BitConverter.ToUInt32(Data, 16); } }
		public uint DisplayRangeEndAdu { get { return BitConverter.ToUInt32(Data, 20); } }

		public double FlowFactor
		{
			get
			{
				// For flow channels, the ratio of the impulse values at 8 and 12. Other types, or
				// a zero divisor, give 1.
				switch (SensorType)
				{
					case SensorType.Flow:
						uint num;
						uint den;
						num = BitConverter.ToUInt32(Data, 8);
						den = BitConverter.ToUInt32(Data, 12);
						if (den <= 0) return 1;
						return (double)num / (double)den;
					default:
						return 1;
				}
			}
		}

		public uint ImpulseNumerator
		{
			get { return GetUInt32(8); }
			set { SetUInt32(8, value); }
		}
		
		public uint ImpulseDenominator
		{
			get { return GetUInt32(12); }
			set { SetUInt32(12, value); }
		}

		/// <summary>
		/// Turns a raw stored limit into an engineering value according to SensorType. Status
		/// always reads 0 here.
		/// </summary>
		private double CalcLimit(uint ASW)
		{
			switch (SensorType)
			{
				case SensorType.Status: return 0;
				case SensorType.Flow:
					uint den;
					den = BitConverter.ToUInt32(Data, 12);
					// The flow limit is inversely proportional to the raw value. For example, with
					// 1000/10 impulses, raw 4 and Digits 1, it gives 100 / 4 / 10 = 2.5. A raw
					// value of 0 or a zero divisor gives 0.
					if ((ASW > 0) && (den > 0)) return ((double)BitConverter.ToUInt32(Data, 8) / (double)den) / ASW / Math.Pow(10, Digits);
					return 0;
				case SensorType.Counter:return ASW / Math.Pow(10, Digits);
				default:
					return AduToAnalogVal(ASW);
			}
		}

		/// <summary>
		/// Inverse of CalcLimit. An invalid value stores 0.
		/// </summary>
		private uint DecalcLimit(double ALimit)
		{
			long a;
			if (!ALimit.IsValid()) return 0;
			switch (SensorType)
			{
				case SensorType.Status:return (uint)Math.Round(ALimit);
				case SensorType.Flow:
					a = (long)Math.Round(ALimit * Math.Pow(10, Digits));
					// Continuing the flow example: 2.5 × 10 = 25, and 1/25 × FlowFactor 100 gives
					// 4. A value that rounds to 0 stores 0.
					if (a != 0) return (uint)Math.Round((1.0 / a) * FlowFactor);
					return 0;
				case SensorType.Counter:
					// Counter limits are stored as absolute values, so a negative limit reads back
					// positive.
					return (uint)Math.Round(Math.Abs((ALimit * Math.Pow(10, Digits))));

				default:
					return AnalogValToAdu(ALimit, 0);
			}
		}

		public MeasLimit UpperLimit
		{
			get
			{
				// Active and Type come from the Calculated and Pes1 bits of ChCtrl2. The event
				// lives in byte 34: bit 7 marks it present and the low nibble holds event−1. The
				// raw value sits at 24, and Status reads a fixed 1.
				return new MeasLimit
				{
					Active = GetChCtrl2Flag(ChCtrl.Calculated),
					Type = GetChCtrl2Flag(ChCtrl.Pes1) ? 1 : 0,
					Event = ((Data[34] & 128) > 0) ? ((Data[34] & 15) + 1) : 0,
					Val = (SensorType == SensorType.Status) ? 1 : CalcLimit(BitConverter.ToUInt32(Data, 24))
				};
			}
			set
			{
				SetChCtrl2Flag(ChCtrl.Calculated, value.Active);
				SetChCtrl2Flag(ChCtrl.Pes1, value.Type == 1);
				// Bits 0x70 of the event byte are kept. Event 3 writes 0x80 | 2, and Event 0
				// clears the present bit. Values above 16 wrap, so Event 17 reads back as 1.
				Byte hilf = (Byte)(Data[34] & 0x70);
				if (value.Event > 0) 
				{
					hilf |= 128;
					hilf |= (Byte)((value.Event - 1) & 15);
				}
				Data[34] = hilf;
				// DecalcLimit depends on the range, digits and impulse values, so those must be
				// written before the limit.
				Array.Copy(BitConverter.GetBytes(DecalcLimit(value.Val)), 0, Data, 24, 4);
			}
		}
		public MeasLimit LowerLimit
		{
			get
			{
				// Mirrors UpperLimit, using the Resa14 and Resa12 bits of ChCtrl2, event byte 35
				// and raw value 28. Status reads a fixed 0.
				return new MeasLimit
				{
					Active = GetChCtrl2Flag(ChCtrl.Resa14),
					Type = GetChCtrl2Flag(ChCtrl.Resa12) ? 1 : 0,
					Event = ((Data[35] & 128) > 0) ? ((Data[35] & 15) + 1) : 0,
					Val = (SensorType == SensorType.Status) ? 0 : CalcLimit(BitConverter.ToUInt32(Data, 28))
				};
			}
			set
			{
				SetChCtrl2Flag(ChCtrl.Resa14, value.Active);
				SetChCtrl2Flag(ChCtrl.Resa12, value.Type == 1);
				Byte hilf = (Byte)(Data[35] & 0x70);
				if (value.Event > 0) 
				{
					hilf |= 128;
					hilf |= (Byte)((value.Event - 1) & 15);
				}
				Data[35] = hilf;
				Array.Copy(BitConverter.GetBytes(DecalcLimit(value.Val)), 0, Data, 28, 4);
			}
		}

		public double Hysteresis
		{
			get
			{
				// The raw hysteresis is a 16-bit value at 32. Status, Counter, a raw value of 0
				// and any exception all return NaN.
				ushort raw = GetUInt16(32);
				double res = Double.NaN;
				try
				{
					switch (SensorType)
					{
						case SensorType.Flow:
							uint numFlow = ImpulseNumerator;
							uint denFlow = ImpulseDenominator;
							if ((raw > 0) && (denFlow > 0))
							{
								// Flow example: 1000/10 impulses, raw 4 and Digits 1 give 100 / 4
								// / 10 = 2.5.
								res = numFlow / (double)denFlow;
								res /= raw;
								res /= Math.Pow(10, Digits);
							}
							break;
						case SensorType.Status:
							//Status hat keine Hysterese
							break;
						case SensorType.Counter:
							break;
						default:
							uint num = GetUInt32(8);
							if (raw > 0)
							{
								// Treats raw as a fraction of full scale times the stored width.
								// For example, raw 100, full scale 65535, width 1000 and Digits 1
								// give ≈0.1526.
								res = raw / (double)ResInADU;
								res *= num;
								res /= Math.Pow(10, Digits);
							}
							break;
					}
				}
				catch
				{
					res = Double.NaN;
				}
				return res;
			}
			set
			{
				// An invalid value, zero, a zero divisor or an exception stores 0. Status and
				// Counter leave offset 32 untouched.
				ushort val = 0;
				switch (SensorType)
				{
					case SensorType.Flow:
						uint num;
						uint den;
						try
						{
							num = ImpulseNumerator;
							den = ImpulseDenominator;
							if (value.IsValid() && (value.CompareTo(0) != 0) && den > 0)
							{
								// Inverse of the flow getter: 2.5 with 1000/10 and Digits 1 gives
								// 100 / 25 = 4.
								val = (ushort)Math.Round(num / (double)den / (value * Math.Pow(10, Digits)));
							}
						}
						catch
						{
							val = 0;
						}
						SetUInt16(32, val);
						break;
					case SensorType.Status:
						//Status hat keine Hysterese
						break;
					case SensorType.Counter:
						break;
					default:
						try
						{
							uint iValue = GetUInt32(8);
							if (value.IsValid() && (value.CompareTo(0) != 0) && iValue > 0)
							{
								// Inverse of the default getter: 0.1526 × 10 / 1000 × 65535 rounds
								// to 100.
								val = (ushort)Math.Round(value * Math.Pow(10, Digits) / (double)iValue * ResInADU);
							}
						}
						catch
						{
							val = 0;
						}
						SetUInt16(32, val);
						break;
				}
			}
		}

		/// <summary>
		/// Byte 4, clamped to 0..255 on write, so 300 stores 255 and −5 stores 0. CalculationMode
		/// uses the same byte.
		/// </summary>
		public int SensorKind
		{
			get { return Data[4]; }
			set { Data[4] = (Byte)(value < 0 ? 0 : value > 0xff ? 0xff : value); }
		}
		
		public int CalculationMode
		{
			get { return Data[4]; }
			set { Data[4] = (Byte)(value < 0 ? 0 : value > 0xff ? 0xff : value); }
		}

		public int S1
		{
			get { return Data[5]; }
			set { Data[5] = (Byte)(value < 0 ? 0 : value > 0xff ? 0xff : value); }
		}

		public int S2
		{
			get { return Data[6]; }
			set { Data[6] = (Byte)(value < 0 ? 0 : value > 0xff ? 0xff : value); }
		}

		public int S3
		{
			get { return Data[7]; }
			set { Data[7] = (Byte)(value < 0 ? 0 : value > 0xff ? 0xff : value); }
		}

		public int S23
		{
			// Occupies bytes 6 and 7, the same bytes as S2 and S3, so writing it overwrites both.
			// Writes are clamped to 0..65535.
			get { return GetUInt16(6); }
			set { SetUInt16(6, (UInt16)(value < 0 ? 0 : value > 0xffff ? 0xffff : value)); }
		}

		/// <summary>
		/// Fills and returns the given prm. Several of its fields are read from one shared byte;
		/// for example, S1 feeds the source number, the first calculation source and the external
		/// address.
		/// </summary>
		public ChannelParameterData FillTemplate(ChannelParameterData prm, int offset, int frequency)
		{

			prm.Original = Data;
			prm.Belegt = true;
			prm.Digital = Digital;
			prm.AduAufloesung = ResInADU;
			prm.BitAufloesung = ResInBits;
			prm.Laenge = ResInBytes;
			prm.OffsetImGeraet = offset;
			//Nullpunkt und Skalierung im Gerät
			MeasRange MeasBasis = MeasRange;
			prm.MBA = MeasBasis.Start;
			prm.MBE = MeasBasis.End;
			prm.KommasMB = MeasBasis.Digits;
			//Nullpunkt und Skalierung in der Anzeige
			MeasRange DisplayBasis = DisplayRange;
			prm.ABA = DisplayBasis.Start;
			prm.ABE = DisplayBasis.End;
			prm.KommasAB = DisplayBasis.Digits;
			//Sensortyp im Gerät
			prm.Sensortyp2 = SensorKind;
			//Sensorart
			prm.Quellennummer = S1;
			prm.Berechnungsart = CalculationMode;
			//Berechnungsparameter
			prm.Berechnungsquelle1 = S1;
			prm.Berechnungsquelle2 = S2;
			prm.Berechnungsquelle3 = S3;
			//Externe Adresse
			prm.ExterneAdresse = S1;
			//Externer Sensortyp
			prm.ExternerTyp = ExternalOutput ? 1 : 0;
			//Externes Register
			prm.ExternesRegister = S23;
			//Kennlinienart
			prm.Kennlinienart = NonLinear ? 1 : 0;
			//Abfrageart
			prm.Abfrageart = IntegerMode ? 1 : 0;
			//Multiplikator
			prm.Multiplikator = Multiplier;
			//externer Sensortyp
			prm.Analogport = S1 > 7;
			//Kanal ist berechnet
			prm.Berechnet = Calculated;
			//Kanal ist geschützt
			prm.Geschuetzt = Protected;
			//Nullsetzen erlaubt
			prm.NullsetzenErlaubt = SetToZeroAllowed;
			//Schwellwert1
			MeasLimit lowerLimit = LowerLimit;
			prm.Schwellwert1Aktiv = lowerLimit.Active;
			prm.Schwellwert1Typ = lowerLimit.Type;
			prm.Schwellwert1Ereignis = lowerLimit.Event;
			prm.Schwellwert1 = lowerLimit.Val;
			//Schwellwert2
			MeasLimit upperLimit = UpperLimit;
			prm.Schwellwert2Aktiv = upperLimit.Active;
			prm.Schwellwert2Typ = upperLimit.Type;
			prm.Schwellwert2Ereignis = upperLimit.Event;
			prm.Schwellwert2 = upperLimit.Val;

			//Grundsätzliche Flags
			prm.LiveZeroSignal = LiveZeroSignal;
			prm.Werteart = NaturalSignal ? 1 : 0;
			prm.Impulszaehler = ImpulseNumerator;
			prm.Impulsnenner = ImpulseDenominator;
			// Flow counters are fixed at 1 here; the impulse ratio reaches prm through
			// Impulszaehler and Impulsnenner.
			prm.Durchflusszaehler = 1;
			prm.Durchflussnenner = 1;
			prm.Hysterese = Hysteresis;
			//Analogeingänge
			switch (SensorType)
			{
				case SensorType.Status:
					prm.Typ = DeviceChannelType.Status;
					prm.Frequenz = 1;
					prm.Kompaktkehrwert = 0;
					prm.Kompaktfaktor = 1;
					break;
				case SensorType.Flow:
					prm.Typ = DeviceChannelType.Durchfluss;
					prm.Zeitbasis = UserDigits;
					prm.Frequenz = frequency;
					prm.Kompaktkehrwert = 1;
					if (prm.Impulsnenner > 0)
					{
                        // For example, 1000/10 impulses and KommasMB 2 give 100 / 100 = 1. A zero
                        // divisor gives 0.
                        prm.Kompaktfaktor = (double)prm.Impulszaehler / (double)prm.Impulsnenner;
						prm.Kompaktfaktor /= Math.Pow(10, prm.KommasMB);
					}
					else prm.Kompaktfaktor = 0;
					break;
				case SensorType.Counter:
					prm.Typ = DeviceChannelType.Zaehler;
					prm.Frequenz = frequency;
					prm.Kompaktkehrwert = 0;
					prm.Kompaktfaktor = (1.0 / Math.Pow(10, prm.KommasMB));
					break;
				default:
					// Any ResInBits value other than 12, 14 or 16 maps to Bit8.
					switch (ResInBits)
					{
						case 12:
							prm.Typ = DeviceChannelType.Bit12;
							break;
						case 14:
							prm.Typ = DeviceChannelType.Bit14;
							break;
						case 16:
							prm.Typ = DeviceChannelType.Bit16;
							break;
						default:
							prm.Typ = DeviceChannelType.Bit8;
							break;
					}
					prm.Frequenz = 1;
					prm.Kompaktkehrwert = 0;
					try
					{
						prm.Kompaktfaktor = MeasBasis.Width / prm.AduAufloesung;
					}
					catch
					{
						prm.Kompaktfaktor = 0;
					}
					break;
			}

			return prm;
		}

		/// <summary>
		/// Copies Size bytes of prm.Original first, so every byte not overwritten below keeps the
		/// template's value. The order of the assignments that follow matters.
		/// </summary>
		public void ApplyTemplate(SensorType sensortype, bool active, bool visible, ChannelParameterData prm)
		{
			Array.Copy(prm.Original, 0, Data, 0, Size);
			Used = prm.Belegt;
			// SensorType must precede ResInBits and the Digital check, because both read the type
			// bits it writes.
			SensorType =sensortype;
			Active = active;
			Protected = prm.Geschuetzt;
			Visible = visible;
			Calculated = prm.Berechnet;

			ResInBits = prm.BitAufloesung;

			if (Digital)
			{
				// The impulse values share offsets 8 and 12 with the range. For Flow, Status and
				// Counter the MeasRange setter below leaves them alone.
				ImpulseNumerator = prm.Impulszaehler;
				ImpulseDenominator = prm.Impulsnenner;
			}

			// Written before DisplayRange, the limits and Hysteresis, since all of those convert
			// through bytes 8 and 12 and Digits.
			MeasRange = new MeasRange
			{
				Start = prm.MBA,
				End = prm.MBE,
				Digits = prm.KommasMB
			};

			DisplayRange = new MeasRange
			{ 
				Start = prm.ABA,
				End = prm.ABE,
				Digits = (SensorType == SensorType.Flow) ? prm.Zeitbasis : prm.KommasAB
			};

			LowerLimit = new MeasLimit
			{
				Active = prm.Schwellwert1Aktiv,
				Type = prm.Schwellwert1Typ,
				Event = prm.Schwellwert1Ereignis,
				Val = prm.Schwellwert1
			};

			UpperLimit = new MeasLimit
			{
				Active = prm.Schwellwert2Aktiv,
				Type = prm.Schwellwert2Typ,
				Event = prm.Schwellwert2Ereignis,
				Val = prm.Schwellwert2
			};

			Hysteresis = prm.Hysterese;

			ExternalOutput = prm.ExternerTyp == 1;
			Multiplier = prm.Multiplikator;
			NaturalSignal = (prm.Werteart == 1);
			SetToZeroAllowed = prm.NullsetzenErlaubt;
			LiveZeroSignal = prm.LiveZeroSignal;


			// A calculated channel stores its mode and three sources in bytes 4 to 7. Any other
			// channel stores its sensor kind, and byte 5 and the smint bit are filled according to
			// whether that kind is 0.
			if (Calculated)
			{
				CalculationMode = prm.Berechnungsart;
				S1 = prm.Berechnungsquelle1;
				S2 = prm.Berechnungsquelle2;
				S3 = prm.Berechnungsquelle3;
			}
			else
			{
				SensorKind = prm.Sensortyp2;
				if (SensorKind == 0)
				{
					S1 = prm.Quellennummer;
					NonLinear = (prm.Kennlinienart == 1);
				}
				else
				{
					S1 = prm.ExterneAdresse;
					IntegerMode = (prm.Abfrageart == 1);
				}
				// Written last in this branch; it fills bytes 6 and 7.
				S23 = prm.ExternesRegister;
			}

		}


	}
}

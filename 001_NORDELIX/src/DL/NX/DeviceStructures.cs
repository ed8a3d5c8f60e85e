/*
 * Holds the component byte structures of one device and converts channel raw values to and from
 * measured values. DeviceData owns eight parts and moves their bytes to and from one template
 * image at fixed offsets: header at 0, system control at 64, variables at 128 with the extended
 * variables right behind, configuration at 256, extension at 4352, calibration at 5888 and system
 * configuration at 7680. ApplyTemplate and FillTemplate use the same offsets and must stay in
 * step. BuildInfo is filled from one DeviceChannel and then decodes or encodes that channel's raw
 * values according to its sensor type.
 */
using System;
using NORDELIX.Sys;
using NORDELIX.DL.Device;
using NORDELIX.DL.MeasData;

namespace NORDELIX.DL.NX
{
	/// <summary>
	/// Device extension structure
	/// </summary>
	public class DeviceExtension : DeviceStruct
	{
		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		public DeviceExtension() : base(256) { }
		#endregion

		#region Properties
		/// <summary>
		/// Version (0=default, >0=List of ExtensionVersion)
		/// </summary>
		public int Version
		{
			get { return Data[0]; }
			// Values pass through Core.RangeInt with bounds 0 and 255 before the byte cast.
			set { Data[0] = (byte)Core.RangeInt(value, 0, 255); }
		}
	
		/// <summary>
		/// Test parameter support ?
		/// </summary>
		public bool TestParameter
		{
			get 
			{ 
				// Only three extension versions report support; version 0 and every other value
				// return false.
				switch ((ExtensionVersion)Version)
				{
					case ExtensionVersion.W400V1: 
				    case ExtensionVersion.RLBK2:
				    case ExtensionVersion.RLBK4: return true;
				    default:                     return false;
				}
			}
		}
		#endregion
	}


	/// <summary>
	/// complete data of device, describing device status and measurements
	/// </summary>
	public class DeviceData : NORDELIX.DL.Device.DeviceData
    {
		#region Fields
		public DeviceClass         DevClass;
		public DeviceHeader        Header;
		public DeviceSystemControl SCR;
		public DeviceSystemConfiguration SysCfg;
		public DeviceVariables     Variables;
		public DeviceConfiguration Configuration;
		public DeviceExtension     Extension;
		public DeviceCalibration   Linearisation;
		public ExtendedVariables   ExtVars;
		#endregion
		
		#region Constructor
		/// <summary>
		/// constructor - all member set to their default value
		/// </summary>
		public DeviceData()
		{ 
			// Every part starts as a new default structure, so no part field is null after
			// construction.
			DevClass = DeviceClass.N5; 
			Header = new DeviceHeader();
			SCR = new DeviceSystemControl();
			SysCfg = new DeviceSystemConfiguration();
			Variables = new DeviceVariables();
			Configuration = new DeviceConfiguration();
			Extension = new DeviceExtension();
			Linearisation = new DeviceCalibration();
			ExtVars = new ExtendedVariables();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Copy values from source
		/// </summary>
		public void CopyFrom(DeviceData source)
		{
			if (source != null)
			{
				// A null source leaves this object unchanged; otherwise each part copies from its
				// counterpart, and this object keeps its own part instances.
				DevClass = source.DevClass;
				Header.CopyFrom(source.Header, true);
				SCR.CopyFrom(source.SCR, true);
				SysCfg.CopyFrom(source.SysCfg, true);
				Variables.CopyFrom(source.Variables, true);
				Configuration.CopyFrom(source.Configuration, true);
				Extension.CopyFrom(source.Extension, true);
				Linearisation.CopyFrom(source.Linearisation, true);
				ExtVars.CopyFrom(source.ExtVars, true);
			}
		}

		/// <summary>
		/// Apply device data from template
		/// </summary>
		public override void ApplyTemplate(DeviceDataTemplate data)
		{
			// Array.Copy throws if the template buffer ends before an offset plus a part's size,
			// and parts copied before that point stay updated.
			int Pos = 0;
			Array.Copy(data.Data, Pos, Header.Data, 0, Header.Size);

			Pos = 64;
			Array.Copy(data.Data, Pos, SCR.Data, 0, SCR.Size);
                
			Pos = 128;
			Array.Copy(data.Data, Pos, Variables.Data, 0, Variables.Size);
			// The extended variables start right after the variables, so their offset depends on
			// Variables.Size, and both must end before offset 256.
			Pos += Variables.Size;
			Array.Copy(data.Data, Pos, ExtVars.Data, 0, ExtVars.Size);
			
			Pos = 256;
			Array.Copy(data.Data, Pos, Configuration.Data, 0, Configuration.Size);
			
			Pos = 4352;
			Array.Copy(data.Data, Pos, Extension.Data, 0, Extension.Size);

			Pos = 5888;
			Array.Copy(data.Data, Pos, Linearisation.Data, 0, Linearisation.Size);
			
			Pos = 7680;
			Array.Copy(data.Data, Pos, SysCfg.Data, 0, SysCfg.Size);
		}
		
		/// <summary>
		/// Fill device data to template
		/// </summary>
		public override DeviceDataTemplate FillTemplate(DeviceDataTemplate data)
		{
			// A null argument creates a new template, and the filled template is returned either
			// way.
			if (data == null) data = new DeviceDataTemplate();
			
			data.DevClass = this.DevClass;
			data.Version = 0x0001;
			
			int Pos = 0;
			Array.Copy(Header.Data, 0, data.Data, Pos, Header.Size);

			Pos = 64;
			Array.Copy(SCR.Data, 0, data.Data, Pos, SCR.Size);
			
			Pos = 128;
			Array.Copy(Variables.Data, 0, data.Data, Pos, Variables.Size);
			Pos += Variables.Size;
			Array.Copy(ExtVars.Data, 0, data.Data, Pos, ExtVars.Size);
			
			Pos = 256;
			Array.Copy(Configuration.Data, 0, data.Data, Pos, Configuration.Size);
			
			Pos = 4352;
			Array.Copy(Extension.Data, 0, data.Data, Pos, Extension.Size);

			Pos = 5888;
			Array.Copy(Linearisation.Data, 0, data.Data, Pos, Linearisation.Size);
			
			Pos = 7680;
			Array.Copy(SysCfg.Data, 0, data.Data, Pos, SysCfg.Size);

			return data; 
		}
		#endregion
	}

	/// <summary>
	/// MeasData builder
	/// </summary>
	class BuildInfo : NORDELIX.DL.MeasData.BuildInfo
	{
		/// <summary>
		/// Fill from channel
		/// </summary>
		public void Fill(DeviceChannel channel, bool second, ushort interval2)
		{
			Source = MeasValSource.Device;
			// An impulse channel yields two values: second selects the flow value, otherwise the
			// counter. ByteLen 0 marks a value switched off on the channel; 4 bytes are used for
			// the counter and 2 for the flow.
			if (channel.SensorType == SensorType.Impulse)
			{
				if (second)
				{
					Type = MeasValType.Flow;
					ByteLen = (channel.ImpulseFlow) ? 2 : 0;
					// DigitPower is 10 to the channel's digit count and divides the raw value when
					// decoding; 2 digits give 100.
					DigitPower = Math.Pow(10, channel.DigitsQ);
					Resolution = 32767;
					
					MeasRange = channel.MeasRangeQ;
					FlowFactor = channel.FlowFactor;
					LowerLimit = channel.LowerLimitQ;
					UpperLimit = channel.GetFlowLimit(interval2);
					LowFrequency = channel.LowFrequency;
					// An interval2 of 500 gives 1000 / 500 = 2.0, and 0 gives 0 rather than a
					// division by zero.
					ImpsPerSecond = (interval2 > 0) ? 1000.0 / interval2 : 0;
				}
				else
				{
					Type = MeasValType.Counter;
					ByteLen = (channel.ImpulseCounter) ? 4 : 0;
					DigitPower = Math.Pow(10, channel.DigitsV);
					Resolution = (double)int.MaxValue;
					
					MeasRange = channel.MeasRangeV;
					LowerLimit = channel.LowerLimitV;
					UpperLimit = channel.UpperLimitV;
				}
			}
			else if (channel.SensorType == SensorType.Status)
			{
				Type = MeasValType.Status;
				ByteLen = (channel.Active) ? channel.ResInBytes : 0;
				DigitPower = 1;
				Resolution = channel.ResInADU;
				
				MeasRange = channel.MeasRangeS;
				LowerLimit = channel.LowerLimitS;
				UpperLimit = channel.UpperLimitS;
			}
			else
			{
				Type = MeasValType.Analog;
				ByteLen = (channel.Active) ? channel.ResInBytes : 0;
				DigitPower = Math.Pow(10, channel.DigitsA);
				Resolution = channel.ResInADU;
				
				MeasRange = channel.MeasRange;
				LowerLimit = channel.LowerLimit;
				UpperLimit = channel.UpperLimit;
			}
		}
		
		/// <summary>
		/// Calculate MeasVal from ADU
		/// </summary>
		public override MeasVal AduToMeasVal(uint adu)
		{
			MeasVal mv = new MeasVal();
			try
			{
				// Any exception sets the value to 0 and the state to Faulty; otherwise CheckLimits
				// sets the state.
				switch (Type)
				{
					case MeasValType.Flow:
						// Remove leading bit
						adu >>= 1;
						// Bit 0 is the marker that MeasValToAdu sets. A low-frequency reading
						// becomes 16 / adu, with 0 and values at or above 0x7FFF giving 0; other
						// readings multiply by ImpsPerSecond. Example: raw 201 shifts to 100,
						// times 2.0 is 200, and with FlowFactor 1 and DigitPower 10 the value is
						// 20.
						double v;
						if (LowFrequency)
						{
							if ((adu == 0) || (adu >= 0x7FFF)) v = 0;
							else v = 16.0 / adu;
						}
						else v = adu * ImpsPerSecond;
						v *= FlowFactor;
						v /= DigitPower;
						mv.Val = v;
						break;
					
					case MeasValType.Counter:
						// Remove leading bit
						adu >>= 1;
						// Example: raw 2469 shifts to 1234, which reads as 12.34 with DigitPower
						// 100.
						mv.Val = adu / DigitPower;
						mv.Val = Math.Round(mv.Val, MeasRange.Digits);
						break;
					
					case MeasValType.Status:
						// Raw 15 and 0xF0 are the two codes the encoder writes for 0 and 1; other
						// raw values become a fraction of 255.
						if (adu == 15) mv.Val = 0;
						else if (adu == 0xF0) mv.Val = 1;
						else mv.Val = adu / 255.0;
						break;

					default:
						// Example: raw 2048 with Resolution 4096, range start 0 and width 100
						// gives 50, which is then rounded to the range's digits.
						double d = adu / Resolution;
						d *= MeasRange.Width;
						d += MeasRange.Start;
						mv.Val = d;
						mv.Val = Math.Round(mv.Val, MeasRange.Digits);
						break;
				}

				mv.State = CheckLimits(mv.Val);
			}
			catch
			{
				mv.State = MeasValState.Faulty;
				mv.Val = 0;
			}
			return mv;
		}

		/// <summary>
		/// Calculate ADU from MeasVal
		/// </summary>
		public override uint MeasValToAdu(MeasVal measval)
		{
			uint adu = 0;
			// Invalid values and conversion failures both encode as 0.
			if (measval.IsValid)
			{
				try
				{
					switch (Type)
					{
						case MeasValType.Flow:
							double i = measval.Val * DigitPower;
							i /= FlowFactor;
							// Reverses the decoder step by step; a zero flow skips the division
							// and encodes as raw 1, only the marker bit. Example: 20 with
							// DigitPower 10, FlowFactor 1 and ImpsPerSecond 2.0 gives 100, which
							// shifts to 200 and is marked as 201.
							if (!i.Equals(0.0))i = (LowFrequency) ? 16.0 / i : i / ImpsPerSecond;
							adu = (uint)Math.Round(i);
							adu <<= 1; // Byte 0 bit 0 set for ImpulseFlow
							adu |= 0x0001;
							break;
						
						case MeasValType.Counter:
							// Example: 12.34 with DigitPower 100 gives 1234, which shifts and is
							// marked as 2469.
							adu = (uint)Math.Round(measval.Val * DigitPower);
							adu <<= 1; // Byte 0 bit 0 set for ImpulseCounter
							adu |= 0x0001;
							break;
						
						case MeasValType.Status:
							// The 0.5 threshold yields only the two codes the decoder maps to 0
							// and 1.
							if (measval.Val.CompareTo(0.5) >= 0) adu = 0xF0;
							else adu = 0x0F;
							break;
	
						default:
							// Example: 50 in a range starting at 0 with width 100 and Resolution
							// 4096 gives 2048.
							adu = (uint)Math.Round((measval.Val - MeasRange.Start) / MeasRange.Width * Resolution);
							break;
					} 
				}
				catch { adu = 0; }
			}
			return adu;
		}
    }


	/// <summary>
	/// Extended device system variables
	/// </summary>
    public class ExtendedVariables : ExtendedDeviceInfo
    {
		#region Properties
		/// <summary>
		/// Device state
		/// 0x0F : Up to date, no fault
		/// 0x00 : Measuring cycle isn't finished yet
		/// </summary>
		public ushort State
		{
			// Uses offsets 0 to 11 of the base buffer: two 16-bit words, six time bytes, one boot
			// byte and one byte of load flags.
			get { return GetUInt16(0); }
			set { SetUInt16(0, value); }
		}

		/// <summary>
		/// Unit Field Strength  % 
		/// </summary>
		public ushort FieldStrength
		{
			get { return GetUInt16(2); }
			set { SetUInt16(2, value);}
		}

		/// <summary>
		/// First recorded time in 2/4 Channel mode
		/// </summary>
		public byte[] FirstRecTime
		{
			get
			{
				// Returns a copy, so changing the returned array does not change Data; only
				// assigning the property writes.
				byte[] buf = new byte[6];
				Array.Copy(Data, 4, buf, 0, 6);
				return buf;
			}
			// Copies exactly six bytes and throws if value is shorter.
			set { Array.Copy(value, 0, Data, 4, 6); }
		}

		/// <summary>
		/// Boot sub version: 0=digital, 1=analog
		/// </summary>
		public int BootSub
		{
			get { return Data[10]; }
			set { Data[10] = (byte)value; }
		}
		
		/// <summary>
		/// Extension loaded
		/// </summary>
		public bool ExtensionLoaded
		{
			get { return ((Data[11] & 0x01) > 0); }
			// Setting ORs in bit 0 and clearing ANDs with 0xFE, so the other bits of byte 11 are
			// kept.
			set { if (value) Data[11] |= 0x01; else Data[11] &= 0xFE; }
		}

		/// <summary>
		/// Linearisation loaded
		/// </summary>
		public bool LinearisationLoaded
		{
			// This flag bit and the one below share byte 11 with ExtensionLoaded.
			get { return ((Data[11] & 0x02) > 0); }
			set { if (value) Data[11] |= 0x02; else Data[11] &= 0xFD; }
		}

		/// <summary>
		/// SystemConfiguration loaded
		/// </summary>
		public bool SysCfgLoaded
		{
			get { return ((Data[11] & 0x04) > 0); }
			set { if (value) Data[11] |= 0x04; else Data[11] &= 0xFB; }
		}
		#endregion
	}
}

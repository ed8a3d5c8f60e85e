/*
 * Drives an iModem logger over the serial link held by Control. It reads and writes four raw byte
 * sections: header, SCR, variables and configuration. Each read sends a DeviceCommand, possibly
 * with retries, and then pulls exactly the section's Size bytes into its Data buffer. DoConnect
 * reads all four sections in order and checks for cancellation between them. Edited values come
 * from a separate Configurator: ApplyParameterisation copies a section into Module, and
 * SendParameterisation transmits it, with the configuration going out over XModem. Template and
 * configuration-file routines convert Module to and from other formats.
 */
using NORDELIX.DL.Device;
using NORDELIX.DL.IOUtils;
using NORDELIX.DL.Parameterisation;
using NORDELIX.DL.NORDELIX3;
using NORDELIX.Sys;
using System;
using System.Text;

namespace NORDELIX.DL.iModem
	{
	public class Datalogger : Device.Datalogger
		{
		/// <summary>
		/// The sections as last read from or applied to the device; the Configurator edits its own
		/// copy of them.
		/// </summary>
		public DeviceData Module;

		public DeviceHeader Header { get { return Module.Header; } }
		public DeviceSystemControl SCR { get { return Module.SCR; } }
		public DeviceVariables Variables { get { return Module.Variables; } }
		public DeviceConfiguration Configuration { get { return Module.Configuration; } }

		public Datalogger(Control AControl) : base(AControl)
			{
			Module = new DeviceData();
			}

		public override void ResetDeviceParameters()
			{
			Header.Reset();
			SCR.Reset();
			Variables.Reset();
			Configuration.Reset();
			}

		protected override DL.Configurator CreateConfigurator() { return new Configurator(this); }

		public override void ApplyParameterisation(Info parameter)
			{
			// The cast throws if Configurator was not created by CreateConfigurator as an iModem
			// Configurator.
			ApplyParameterisation(parameter, (Configurator)Configurator);
			}

		public void ApplyParameterisation(Info parameter, Configurator cfg)
			{
			// Only the section named by parameter.ID is copied; any other ID leaves Module
			// unchanged.
			switch (parameter.ID)
				{
				case ID.Header:
					Header.CopyFrom(cfg.Header, true);
					break;
				case ID.SCR:
					SCR.CopyFrom(cfg.SCR, true);
					break;
				case ID.Variables:
					Variables.CopyFrom(cfg.Variables, true);
					break;
				case ID.Configuration:
					Configuration.CopyFrom(cfg.Configuration, true);
					break;
				}
			}

		public override bool SendParameterisation(ref Info parameter, ProgressRange progressrange)
			{
			return SendParameterisation(ref parameter, progressrange, (Configurator)Configurator);
			}

		public bool SendParameterisation(ref Info parameter, ProgressRange progressrange, Configurator cfg)
			{
			// Header has no case here and is handed to the base implementation. Variables reports
			// success without sending anything.
			switch (parameter.ID)
				{
				case ID.SCR:
					parameter.Success = DoSendSCR(DevAddress, cfg.SCR);
					break;
				case ID.Variables:
					parameter.Success = true;
					break;
				case ID.Configuration:
					parameter.Success = DoSendConfiguration(DevAddress, cfg.Configuration, progressrange, parameter.ForceBootConfirmation);
					break;
				default:
					return base.SendParameterisation(ref parameter, progressrange);
				}
			return parameter.Success;
			}

		public override DeviceClass DevClass { get { return DeviceClass.I3; } }
		public override byte DevAddress { get { return 192; } }
		/// <summary>
		/// For example, Header.Info "X" with HwMain 4 and HwSub 2 gives "X4.2".
		/// </summary>
		public override string DevLabel { get { return Header.Info + SCR.HwMain + "." + SCR.HwSub; } }
		public override string DevName { get { return DevLabel + " " + SCR.SerialNumber; } }
		public override S104 DevTime { get { return new S104(-1) { DateTime = Variables.CurrentTime }; } set { Variables.CurrentTime = value.DateTime; } }
		public override string SerialNumber { get { return SCR.SerialNumber; } }
		public override Version Version { get { return new Version(SCR.HwMain, SCR.HwSub, 0, 0); } }
		public override Version Firmware { get { return new Version(Header.FwMain, Header.FwSub, Header.FwRev, 0); } }
		public override DateTime ProdDate { get { return SCR.ProdDate; } }

		public override string ShortText { get { return Configuration.ShortText; } }
		public override string Password { get { return Configuration.Password; } }

		/// <summary>
		/// Returns -1 when no battery is available, 0 when the capacity is 0 or the calculation
		/// throws, and otherwise the charge as a rounded percentage, for example 300 of 1200 giving
		/// 25.
		/// </summary>
		public override int BatState
			{
			get
				{
				if (Available(PropID.Battery))
					{
					if (Configuration.BatCapacity > 0)
						{
						try { return (int)Math.Round(100.0 * Variables.BatCharge / Configuration.BatCapacity); }
						catch { }
						}
					return 0;
					}
				else return -1;
				}
			}

		public override BatteryMode BatMode
			{
			get
				{
				// Reports Standard whenever the battery is unavailable, whatever
				// Configuration.Rechargeable says.
				if (!Available(PropID.Battery) || !Configuration.Rechargeable) return BatteryMode.Standard;
				else return BatteryMode.Rechargeable;
				}
			}

		public override PropState GetPropState(PropID id)
			{
			switch (id)
				{
				case PropID.LogBook: return new PropState() { Available = true, Enabled = true };
				// A battery exists from hardware main version 4 upward, and it is enabled only
				// when a capacity is also configured.
				case PropID.Battery: return new PropState() { Available = (SCR.HwMain >= 4), Enabled = (SCR.HwMain >= 4) && (Configuration.BatCapacity > 0) };
				}
			return base.GetPropState(id);
			}

		protected override bool DoPing(int timeout)
			{
			if (Control.CommConnected)
				{
				// Sends the same command as the header read and drains a header-sized reply into a
				// discarded buffer. The result reflects only whether the command was sent, not the
				// read.
				var cmd = new DeviceCommand(DevAddress, 0, 0);
				var success = SendModemCommand(cmd, false);
				var buf = new DeviceHeader();
				Control.ReadData(ref buf.Data, buf.Size, timeout);
				return success;
				}
			return false;
			}

		protected override bool DoConnect(byte address)
			{
			DevClass = DeviceClass.I3;
			Control.ReportActivity(ActivityID.ConnectWithDevice);

			var success = true;
			SetProgress(0);
			// Each step runs only while all earlier ones succeeded, thanks to the short-circuit
			// &&, and each one gets three attempts for its command. Progress moves in steps of 0.2
			// up to 1.
			success = success && DoReadHeader(address, true, false, Header, 3);
			// A cancel returns false at once, even when every read so far has succeeded.
			if (Control.IsCancelled) return false;
			SetProgress(0.2);
			success = success && DoReadSCR(address, true, false, SCR, 3);
			if (Control.IsCancelled) return false;
			SetProgress(0.4);
			success = success && DoReadVariables(address, true, false, Variables, 3);
			SetProgress(0.6);
			if (Control.IsCancelled) return false;
			success = success && DoReadConfig(address, true, false, Configuration, 3);
			SetProgress(1);
			if (Control.IsCancelled) return false;
			return success;
			}

		private bool SendModemCommand(DeviceCommand cmd, bool onlyread, int trials = 1)
			{
			try
				{
				var done = true;
				var trial = 0;
				// This do-while loop always makes at least one attempt, even when trials is 0 or
				// negative. An exception from SendCommand ends the retries and yields false.
				do
					{
					trial++;
					done = SendCommand(cmd, onlyread);
					}
				while (!done && trial < trials);
				return done;
				}
			catch { return false; }
			}

		protected override DeviceCommand UpdateCommand { get { return new DeviceCommand(DevAddress, 4, 0xf7); } }

		public bool DoReadHeader(byte addr, bool sendcmd, bool onlyread, DeviceHeader data, int trials = 1)
			{
			Control.ReportActivity(ActivityID.ReadHeader);
			try
				{
				var cmd = new DeviceCommand(addr, 0, 0);
				// When sendcmd is false no command goes out and the method only reads.
				var done = !sendcmd || SendModemCommand(cmd, onlyread, trials);
				var i = 0;
				var b = (byte)0;
				// Reads exactly data.Size bytes one at a time, stopping at the first failed read
				// and then returning false.
				while (done && i < data.Size)
					{
					done = done && Control.ReadByte(ref b);
					data.Data[i] = b;
					i++;
					}
				return done;
				}
			catch { return false; }
			}

		public bool DoReadSCR(byte addr, bool sendcmd, bool onlyread, DeviceSystemControl data, int trials = 1)
			{
			Control.ReportActivity(ActivityID.ReadSCR);
			try
				{
				var cmd = new DeviceCommand(addr, 5, 0xf2);
				var done = !sendcmd || SendModemCommand(cmd, onlyread, trials);
				var i = 0;
				var b = (byte)0;
				while (done && i < data.Size)
					{
					done = done && Control.ReadByte(ref b);
					data.Data[i] = b;
					i++;
					}
				return done;
				}
			catch { return false; }
			}

		public bool DoSendSCR(byte addr, DeviceSystemControl data)
			{
			try
				{
				Control.ReportActivity(ActivityID.SendSCR);
				var cmd = new DeviceCommand(addr, 5, 0xf7);
				// Success needs both the command to be sent and SendDataEx to report all data.Size
				// bytes sent.
				return SendModemCommand(cmd, onlyread: false, trials: 1) && Control.SendDataEx(data.Data, data.Size, 3000) == data.Size;
				}
			catch { return false; }
			}

		public bool DoReadVariables(byte addr, bool sendcmd, bool onlyread, DeviceVariables data, int trials = 1)
			{
			Control.ReportActivity(ActivityID.ReadVariables);
			try
				{
				var cmd = new DeviceCommand(addr, 1, 0xf2);
				var done = !sendcmd || SendModemCommand(cmd, onlyread, trials);
				var i = 0;
				var b = (byte)0;
				while (done && i < data.Size)
					{
					done = done && Control.ReadByte(ref b);
					data.Data[i] = b;
					i++;
					}
				return done;
				}
			catch { return false; }
			}

		public bool SetBatteryState(byte addr, int charge, int capacity)
			{
			try
				{
				var cmd = new DeviceCommand(addr, 1, 0x80);
				bool success;
				// When charge reaches capacity, only the command is sent. Otherwise the charge
				// value follows as two bytes, and the device has to answer with the byte 0x00.
				if (charge >= capacity)
					{
					cmd.Confirmation |= 0x62;
					success = SendModemCommand(cmd, onlyread: false, trials: 1);
					}
				else
					{
					cmd.Confirmation |= 0x73;
					// Only the first two bytes of BitConverter's encoding of the Core.RangeWord
					// result are sent.
					var buf = BitConverter.GetBytes(Core.RangeWord(charge));
					var b = (byte)0xff;
					success = SendModemCommand(cmd, onlyread: false, trials: 1);
					success = success && Control.SendDataEx(buf, 2, 5000) == 2;
					success = success && Control.ReadByte(ref b);
					success = success && b == 0x00;
					}
				return success;
				}
			catch { return false; }
			}

		public bool DoReadConfig(byte addr, bool sendcmd, bool onlyread, DeviceConfiguration data, int trials = 1)
			{
			Control.ReportActivity(ActivityID.ReadConfiguration);
			try
				{
				var cmd = new DeviceCommand(addr, 2, 0xf2);
				var done = !sendcmd || SendModemCommand(cmd, onlyread, trials);
				var i = 0;
				var b = (byte)0;
				while (done && i < data.Size)
					{
					done = done && Control.ReadByte(ref b);
					data.Data[i] = b;
					i++;
					}
				return done;
				}
			catch { return false; }
			}

		public bool DoSendConfiguration(byte addr, DeviceConfiguration data, ProgressRange progressrange, bool forcebootconf)
			{
			Control.ReportActivity(ActivityID.SendConfiguration);
			var mode = (ushort)0;
			// Mode 4 is picked only when boot mode is set or forced and the header firmware is at
			// least 2.3.48; in every other case mode stays 0.
			if (Settings.Bootmode || forcebootconf)
				{
				if (Header.Firmware.CompareTo(new Version(2, 3, 48, 0)) >= 0)
					{
					mode = 4;
					}
				}
			var p = new XModemSendParams()
				{
				DevClass = DevClass,
				Command = new DeviceCommand(addr, 4, 0xf7),
				Mode = mode,
				Speed = Control.CommandBaud,
				ProgressRange = progressrange,
				Token = Control.CreateCancelToken()
				};
			// The whole configuration block goes out over XModem, using a freshly created cancel
			// token.
			return DoSendViaXModem(p, data.Data, data.Size);
			}

		public override NORDELIX.DL.Logbook.Assistant CreateLogBookAssistant(Storage.DataStorage storage) 
			{
			return new Logbook.Assistant(DevClass, Control, storage);
			}

		public override NORDELIX.DL.NORDELIX3.LoggerData FillTemplate(LoggerData data)
			{
			// Starts from the base template and overlays the iModem boot class, checksum
			// parameters, time, battery values and fixed display and input settings.
			data = base.FillTemplate(data);
			var head = data.Header;
			head.BootClass = DL.Boot.DeviceBootClass.iM_G2;
			head.Polynomial = SCR.Polynomial;
			head.Preset = SCR.Preset;
			head.Variant = 1;
			var vars = data.Variables;
			vars.DeviceTime = new S104 { DateTime = Variables.CurrentTime };
			// Uses the same percentage as BatState, but gives 0 instead of -1 when there is no
			// battery.
			vars.BatteryState = (SCR.HwMain < 4) || (Configuration.BatCapacity == 0) ? 0 : (int)Math.Round(100.0 * Variables.BatCharge / Configuration.BatCapacity);
			// vars and cfg are assigned back to data after editing, which matters if they are
			// value types.
			data.Variables = vars;
			var cfg = data.Configuration;
			cfg.Iv1Type = 0;
			cfg.Iv2Type = 0;
			cfg.Iv3Type = 0;
			cfg.LcdContrast = 15;
			// Battery capacity and limit are carried over only for hardware main version 4 and up.
			if (SCR.HwMain >= 4)
				{
				cfg.BatteryCapacity = Configuration.BatCapacity;
				cfg.BatteryLimit = Configuration.BatLimit;
				}
			data.Configuration = cfg;
			return data;
			}

		public override void ApplyTemplate(DeviceDataTemplate data)
			{
			Module.ApplyTemplate(data);
			}

		public override DeviceDataTemplate FillTemplate(DeviceDataTemplate data = null)
			{
			return Module.FillTemplate(data);
			}

		protected override Result DoLoadFromCfgFile(File file)
			{
			var result = new Result() { ErrorCode = ErrorCode.Error };
			try
				{
				// A file whose size differs from the configuration block is rejected as WrongType
				// without being read. A failed read keeps the preset Error.
				if (file.Size == Configuration.Size)
					{
					if (file.ReadBytes(ref Configuration.Data))
						{
						result.ErrorCode = ErrorCode.OK;
						}
					}
				else result.ErrorCode = ErrorCode.WrongType;
				}
			catch (Exception ex)
				{
				result.ErrorCode = ErrorCode.Error;
				result.ErrorMsg = ex.Message;
				}
			return result;
			}

		protected override Result DoSaveAsCfgFile(File file)
			{
			try
				{
				// Writes the raw configuration block as it is; exceptions are turned into an Error
				// result carrying their message.
				if (file.WriteBytes(Configuration.Data)) return new Result() { ErrorCode = ErrorCode.OK };
				else return new Result() { ErrorCode = ErrorCode.Error };
				}
			catch (Exception ex)
				{
				return new Result() { ErrorCode = ErrorCode.Error, ErrorMsg = ex.Message };
				}
			}

		}
	}

/*
 * Adapts the generic bootloader assistant to iModem devices of class I3. Boot parameters come from
 * the device's hardware main and sub version. TargetMode chooses between a firmware image named
 * after that version (0) and a .dwl or .update package (1), which drives the expected file name,
 * file filter, directory key and name check. Sending goes over XModem with command 4/247: the
 * bootloader image in mode 3, then the update in mode 1 or 2.
 */
using System;
using System.IO;

using NORDELIX.Sys;
using NORDELIX.DL.Boot;
using NORDELIX.DL.Device;

namespace NORDELIX.DL.iModem.Boot
{
	/// <summary>
	/// iModem Bootloader
	/// </summary>
	public class Assistant : NORDELIX.DL.Boot.Assistant
	{
		#region [Public] {Constructor}

		public Assistant(Parameter parameter)
			: base(parameter)
		{
			DevClass = DeviceClass.I3;
		}

		#endregion

		//==========================================================================================

		#region [Public Methods]

		/// <summary>
		/// Bestimmt einen passenden Hardware-Name zu der gewünschten Firmware-Version, Bootloader-Version oder zur Variante.
		/// </summary>
		public override string VersionTitle(DeviceBootClass bootclass, int subversion = -1)
		{
			if (subversion != -1)
			{
				return base.VersionTitle(bootclass, subversion);
			}
			// Without a subversion a fixed title is returned.
			return "iModem Vers. ≥ 3";
		}
		/// <summary>
		/// Expects an iModem Datalogger; TargetMode starts at 0, firmware mode.
		/// </summary>
		protected override void DetermineDeviceParameter(DL.Device.Datalogger device)
		{
			base.DetermineDeviceParameter(device);
			var dev = (Datalogger)device;
			Parameter.BootClass = DeviceBootClass.iM_G2;
			Parameter.SubVersion = dev.SCR.HwSub;
			Parameter.HardwareVersion = new Version((int)(dev.SCR.HwMain), (int)(dev.SCR.HwSub));
			Parameter.TargetMode = 0;
		}
		/// <summary>
		/// In firmware mode, hardware 3.2 gives iM32_fw.bin; package mode returns a wildcard
		/// pattern.
		/// </summary>
		public override string DetermineFileName()
		{
			string result;
			if (Parameter.TargetMode == 1)
			{
				result = "*.dwl;*.update";
			}
			else
			{
				result = "iM";
				result += Parameter.HardwareVersion.Major.ToString();
				result += Parameter.HardwareVersion.Minor.ToString();
				result += "_fw.bin";
			}
			return result;
		}
		public override string DetermineDirectory(BootDirectories dirs)
		{
			// The key packs TargetMode into the high byte and SubVersion below it; e.g. mode 1
			// with sub 2 gives 258.
			return dirs.Directory(Parameter.BootClass, (Parameter.TargetMode<<8)+Parameter.SubVersion, "");
		}
		public override string FileFilter()
		{
			return Localization.Text(IDS.Binaerdateien, true, "") + (Parameter.TargetMode == 0 ? "|*.bin" : "|*.dwl;*.update");
		}
		/// <summary>
		/// In firmware mode, a file whose name differs from the expected one still passes with
		/// result 0 if it starts with iM followed by major, minor and _V, e.g. iM32_V; otherwise
		/// the result is WrongVersion. An equal name keeps the base result.
		/// </summary>
		public override ErrorCode FileNameCheck()
		{
			ErrorCode result = base.FileNameCheck();
			if (Parameter.TargetMode == 0)
			{
				string fname = DetermineFileName();
				if (fname.Contains("*"))
				{
					return ErrorCode.InvalidFileName;
				}
				if (String.Compare(Parameter.FileName, fname) != 0)
				{
					string softstr = "iM" + Parameter.HardwareVersion.Major.ToString()
					                                 + Parameter.HardwareVersion.Minor.ToString() + "_V";
					result = Parameter.FileName.StartsWith(softstr) ? 0 : ErrorCode.WrongVersion;
				}
			}
			return result;
		}

		public override bool WithBootLoader {
			get { return Parameter.TargetMode == 0; }
		}
		/// <summary>
		/// Case-insensitive test for the _fw.bin suffix.
		/// </summary>
		public static bool ContainsBootLoader(string filename)
		{
			return filename.EndsWith("_fw.bin", StringComparison.CurrentCultureIgnoreCase);
		}
		/// <summary>
		/// Takes the bootloader from the last 512 bytes of a _fw.bin file larger than 512 bytes, or
		/// else from iM&lt;major&gt;&lt;minor&gt;_BOOT.bin in the same folder; e.g. a 40960-byte
		/// file yields bytes 40448 to 40959. A read exception gives ReadFileError, a failed send
		/// SendError and a send exception TransferError.
		/// </summary>
		public override ErrorCode SendBootLoader(DL.Device.Datalogger device)
		{
			var file = new BootFileInfo() { XModemMode = 3 };
			ErrorCode res = ErrorCode.OK;
			bool ok = false;
			try
			{
				if (ContainsBootLoader(BootFile.Path))
				{
					if ((BootFile.Size > 512) && (BootFile.Data != null))
					{
						file.Size = 512;
						file.Data = new byte[512];
						Array.Copy(BootFile.Data, BootFile.Size - 512, file.Data, 0, 512);
						ok = true;
					}
				}
				else
				{
					var fname = "iM";
					fname += Parameter.HardwareVersion.Major.ToString();
					fname += Parameter.HardwareVersion.Minor.ToString();
					fname += "_BOOT.bin";
					file.Path = Path.Combine(Path.GetDirectoryName(BootFile.Path), fname);
					if (File.Exists(file.Path))
					{
						res = file.ReadFile();
						ok = (res == ErrorCode.OK);
					}
				}
			}
			catch
			{
				res = ErrorCode.ReadFileError;
			}
			if (ok)
			{
				try
				{
					var send_params = new XModemSendParams()
					{
						DevClass = DevClass,
						Command = new DeviceCommand(device.DevAddress, 4, 247),
						Mode = 3,
						Speed = Parameter.Speed,
						Token = device.Control.CreateCancelToken()
					};
					ok = device.DoSendViaXModem(send_params, file.Data, -1);
					if (!ok)
					{
						res = ErrorCode.SendError;
					}
				}
				catch
				{
					res = ErrorCode.TransferError;
				}
			}
			return res;
		}
		
		/// <summary>
		/// Uses mode 1 for packages and 2 for firmware; any failure or exception returns
		/// TransferError.
		/// </summary>
		public override ErrorCode SendUpdate(DL.Device.Datalogger device, byte addr, BootFileInfo file)
		{
			bool ok;
			//Update
			try
			{
				var send_params = new XModemSendParams()
				{
					DevClass = DevClass,
					Command = new DeviceCommand(device.DevAddress, 4, 247),
					Mode = (ushort)((Parameter.TargetMode == 1) ? 1 : 2),
					Speed = Parameter.Speed,
					Token = device.Control.CreateCancelToken()
				};
				// For a _fw.bin firmware file over 512 bytes, passes the size minus 512, the
				// offset where the bootloader part used by SendBootLoader begins; otherwise passes
				// -1.
				var skip_bytes = (send_params.Mode == 2) && 
				                 ContainsBootLoader(file.Path) &&
				                 (file.Size > 512) ? ((int)file.Size) - 512 : -1;
				ok = device.DoSendViaXModem(send_params, file.Data, skip_bytes);
				if (ok)
				{
					return ErrorCode.OK;
				}
			}
			catch
			{}
			return ErrorCode.TransferError;
		}

		#endregion
	}
}

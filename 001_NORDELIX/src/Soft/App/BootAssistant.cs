/*
 * Drives a firmware boot update for the logger's device by handing the work to the N6 or N7 boot
 * assistant. Prepare must run first: it picks the assistant from the device class, and the later
 * members call through it. LoadFile then sets the file name and folder, runs the name check, reads
 * the file and checks its size. After that the caller can read current values, send the update,
 * poll CheckReadiness and restart. Errors from preparation, the file checks and the update
 * transfer are stored in Result, whose Success backs Proceed.
 */
using System;
using NORDELIX.DL;
using NORDELIX.DL.Device;
using NORDELIX.DL.Boot;
using NORDELIX.DL.IOUtils;

namespace NORDELIX.Soft.App
{
	internal class BootAssistant
	{
		public NORDELIX.DL.Logger Logger;
		public Datalogger Device;

		public DL.Boot.Parameter Parameter;
		public DL.N6.Boot.Assistant N6;
		public DL.N7.Boot.Assistant N7;
		DL.Boot.Assistant assistant;
		public DL.Boot.Result Result;
		public int CurStep;
		public DeviceClass DevClass;
		public DL.IOUtils.File File;
		public bool DeviceReady = false;
		public DateTime WaitStart;
		public bool WaitingCancelled = false;
		public bool DeviceRestarted;
		public bool RestartCancelled = false;

		public BootAssistant(DL.Logger logger)
		{
			Logger = logger;
			Device = logger.Device;
			DevClass = logger.DevClass;
			Parameter = new DL.Boot.Parameter();
			// Both assistants get the same Parameter, so the file name and folder that LoadFile
			// sets reach whichever one Prepare picks.
			N6 = new DL.N6.Boot.Assistant(Parameter);
			N7 = new DL.N7.Boot.Assistant(Parameter);
			// Starts as OK, so Proceed stays true until a step records an error.
			Result = new DL.Boot.Result(DL.Boot.ErrorCode.OK);
			CurStep = 0;
		}

		public bool Proceed { get { return Result.Success;}}

		public void Prepare()
		{
			try
			{
				switch (DevClass)
				{
					case DeviceClass.N7:
						assistant = N7;
						assistant.PrepareWork(Device, true, new BootDirectories(), new BootSpeeds());
						break;
					case DeviceClass.N6:
						assistant = N6;
						assistant.PrepareWork(Device, true, new BootDirectories(), new BootSpeeds());
						break;
					// Device classes other than N7 and N6 are rejected with UnsupportedDevice.
					default:
						Result.ErrorCode = DL.Boot.ErrorCode.UnsupportedDevice;
						break;
				}
			}
			catch
			{
				Result.ErrorCode = DL.Boot.ErrorCode.Error;
			}
		}

		public string ExpectedFileName { get { return assistant.DetermineFileName();}}

		public bool IsExpectedFileName(string path)
		{
			string name = System.IO.Path.GetFileName(path);
			// Compares only the bare file name and ignores case, so a path ending in BOOT.BIN
			// matches an expected boot.bin.
			return String.Compare(name, ExpectedFileName, true) == 0;
		}

		/// <summary>
		/// The file name check runs first; the file is read only if that check succeeds, and its
		/// size then goes through the assistant's size check.
		/// </summary>
		public void LoadFile(DL.IOUtils.File file)
		{
			Parameter.FileName = file.FileName;
			Parameter.Directory = file.DirectoryName;
			Result.ErrorCode = GetFileInfo();
			if (Result.Success)
			{
				Result.ErrorCode = assistant.ReadFile(file);
			}
			if (Result.Success && !assistant.FileSizeCheck(assistant.BootFile.Size))
			{
				Result.ErrorCode = DL.Boot.ErrorCode.WrongFileSize;
			}
		}

		/// <summary>
		/// Builds the BootFileInfo from the combined folder and name plus the assistant's file name
		/// check, and returns that check's code for LoadFile to store.
		/// </summary>
		private DL.Boot.ErrorCode GetFileInfo()
		{
			assistant.BootFile = new BootFileInfo()
			{
				Path = System.IO.Path.Combine(Parameter.Directory, Parameter.FileName),
				CheckResult = assistant.FileNameCheck()
			};
			return assistant.BootFile.CheckResult;
		}

		/// <summary>
		/// Exceptions here and in the send steps are swallowed; only the update transfer's own
		/// result goes into Result.
		/// </summary>
		public void ReadCurrentValues()
		{
			try
			{
				assistant.ReadCurrentValues(Device);
			}
			catch {}
		}

		public void SendCurrentValues()
		{
			try
			{
				assistant.SendCurrentValues(Device);
			}
			catch {}
		}

		public void SendUpdate()
		{
			try
			{
				Result.ErrorCode = assistant.SendUpdate(Device);
			}
			catch {}
		}

		public bool CheckReadiness()
		{
			try
			{
				// Once waiting is cancelled, the device is no longer asked and the last known
				// readiness is returned.
				if (!WaitingCancelled)
				{
					DeviceReady = assistant.CheckReadiness(Device);
				}
			}
			catch {}
			return DeviceReady;
		}

		public void Restart()
		{
			try
			{
				// Pings with 10000 before asking for a restart stamped with the current time.
				// DeviceRestarted holds the restart's answer and stays unchanged if either call
				// throws.
				Device.Ping(10000);
				DeviceRestarted = Device.Restart(DateTime.Now, false);
			}
			catch {}
		}
	}
}

using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using NORDELIX.Com;
using NORDELIX.Sys;
using NORDELIX.DL;
using NORDELIX.DORREVAN;

namespace NORDELIX.Soft.App
{
    /// <summary>
    /// The app's controller: one instance for the whole app, holding the settings, the page state,
    /// the logger manager, the platform's SubControl and the current e-mail. The platform's start
    /// hands in the SubControl before the App is created; the pages forward their work through it.
    /// </summary>
    public class MainControl
    {
        private static MainControl instance;

        private ISubControl subControl;

        public ProgSettings Settings;
        public ProgPages Pages;
        public NORDELIX.Soft.Logger.Manager LoggerManager;
        public NORDELIX.Soft.App.EMail.EMail EMail;

        public static MainControl GetInstance()
        {
            if (instance == null)
            {
                instance = new MainControl();
            }
            return instance;
        }

        private MainControl()
        {
            Settings = new ProgSettings();
            Pages = new ProgPages();
            LoggerManager = new NORDELIX.Soft.Logger.Manager();
            EMail = new NORDELIX.Soft.App.EMail.EMail();
            Localization.Language = Settings.Language;
        }

        /// <summary>
        /// Set by the platform's start. Setting it fills the transport pools of CPM.Comm (Bluetooth
        /// and serial ports from the SubControl, TCP and USB here) and starts the communication
        /// manager, which loads the stored modules and Bluetooth infos.
        /// </summary>
        public ISubControl SubControl
        {
            get { return subControl; }
            set
            {
                subControl = value;
                CPM.Comm.Bluetooth = subControl?.BluetoothManager;
                CPM.Comm.SerialPorts = subControl?.SerialPortManager;
                CPM.Comm.INet = new TcpManager();
                CPM.Comm.USB = new UsbManager();
                CPM.Comm.Start();
            }
        }

        #region Permissions

        /// <summary>
        /// Asks the platform for write access and passes the outcome in e.AccessGranted to the
        /// callback, on the main thread.
        /// </summary>
        public void CheckAndRequestStorageWritePermission(LoadFileEventArgs e, EventHandler<LoadFileEventArgs> callback)
        {
            CheckAndRequestPermission(() => SubControl.CheckAndRequestStorageWritePermission(), e, callback);
        }

        /// <summary>
        /// Asks the platform for read access and passes the outcome in e.AccessGranted to the
        /// callback, on the main thread.
        /// </summary>
        public void CheckAndRequestStorageReadPermission(LoadFileEventArgs e, EventHandler<LoadFileEventArgs> callback)
        {
            CheckAndRequestPermission(() => SubControl.CheckAndRequestStorageReadPermission(), e, callback);
        }

        private async void CheckAndRequestPermission(Func<Task<PermissionStatus>> request, LoadFileEventArgs e, EventHandler<LoadFileEventArgs> callback)
        {
            try
            {
                PermissionStatus status = await request();
                e.AccessGranted = status == PermissionStatus.Granted;
            }
            catch
            {
                e.AccessGranted = false;
            }
            InvokeOnMainThread(callback, e);
        }

        private void InvokeOnMainThread(EventHandler<LoadFileEventArgs> callback, LoadFileEventArgs e)
        {
            if (callback == null) return;
            if (MainThread.IsMainThread)
            {
                callback(this, e);
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() => callback(this, e));
            }
        }

        #endregion

        #region Files

        public DL.IOUtils.File FileOpenRead(string path)
        {
            return SubControl.FileOpenRead(path);
        }

        public DL.IOUtils.File FileOpenWrite(string path)
        {
            return SubControl.FileOpenWrite(path);
        }

        public DL.IOUtils.Result LoadFromFile(DL.IOUtils.File file)
        {
            return LoggerManager.LoadFromFile(file);
        }

        /// <summary>
        /// A temporary save (an e-mail attachment) is remembered as TempMeasDataFile, any other as
        /// SavedMeasDataFile.
        /// </summary>
        public DL.IOUtils.Result SaveToFile(DL.IOUtils.File file, bool temp)
        {
            DL.IOUtils.Result result = LoggerManager.SaveToFile(file, new DL.IOUtils.SaveOptions());
            if (result.Success)
            {
                if (temp)
                {
                    LoggerManager.TempMeasDataFile = file.FullName;
                }
                else
                {
                    LoggerManager.SavedMeasDataFile = file.FullName;
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the temporary measurement file, if one was written.
        /// </summary>
        public void ClearTemp()
        {
            if (LoggerManager.TempMeasDataFile != "")
            {
                SubControl.DeleteFile(LoggerManager.TempMeasDataFile);
                LoggerManager.TempMeasDataFile = "";
            }
        }

        /// <summary>
        /// The print logo path from the settings, or "" when that file does not exist.
        /// </summary>
        public string ValidateLogoPath()
        {
            string path = Settings.PrintLogoPath;
            return (!string.IsNullOrWhiteSpace(path) && System.IO.File.Exists(path)) ? path : "";
        }

        #endregion

        #region Devices

        /// <summary>
        /// Disconnects and drops the logger and the iModem.
        /// </summary>
        public void EjectDevice()
        {
            LoggerManager.Disconnect();
        }

        /// <summary>
        /// Newly read data is not yet saved, so SavedMeasDataFile is cleared and saving is offered
        /// again.
        /// </summary>
        public DL.ReadData.Result ReadDataFromDevice(DL.ReadData.Options options)
        {
            DL.Logger logger = LoggerManager.GetLogger();
            DL.ReadData.Result result = logger.ReadDataFromDevice(options);
            // A logger that keeps test phases gives them with its data; the evaluation's time marks come from them.
            if (result.IsValid && logger.Device.GetPropState(PropID.TestPhases).Enabled)
                logger.ReadTestPhasesFromDevice();
            LoggerManager.SavedMeasDataFile = "";
            return result;
        }

        public bool SearchDatalogger(DL.Logger logger, DeviceSearchParams prm)
        {
            return LoggerManager.SearchDatalogger(logger, prm);
        }

        public bool SearchiModem(DL.Logger imodem, DeviceSearchParams prm)
        {
            return LoggerManager.SearchiModem(imodem, prm);
        }

        public LogFile CreateValueLogFile()
        {
            return SubControl.CreateReadDataLogFile("ReadDataValues.log");
        }

        public LogFile CreateBlockLogFile()
        {
            return SubControl.CreateReadDataLogFile("ReadDataBlocks.log");
        }

        /// <summary>
        /// A test type is available when the DORREVAN protocol facade has a protocol for it; None
        /// and unknown are not.
        /// </summary>
        public bool TestTypeIsAvailableInEvaluation(TestType type)
        {
            switch (type)
            {
                case TestType.Luft:
                case TestType.Wasser:
                case TestType.Abscheider:
                case TestType.W400:
                case TestType.G469:
                case TestType.STIGG:
                case TestType.GW321:
                case TestType.GE101:
                case TestType.ZOI:
                case TestType.PNM:
                    return true;
                default:
                    return false;
            }
        }

        #endregion

        #region User

        /// <summary>
        /// The password rule for the extended permissions is not part of this code, so no password
        /// is produced.
        /// </summary>
        public string CreateUserPasswort(string user)
        {
            return "";
        }

        /// <summary>
        /// The password rule for the extended permissions is not part of this code, so every login
        /// is refused and the extended permissions stay locked.
        /// </summary>
        public bool CheckUserLogin(string user, string password)
        {
            return false;
        }

        #endregion
    }
}

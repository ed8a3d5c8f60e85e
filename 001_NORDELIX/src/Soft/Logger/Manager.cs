/*
 * Tracks one data logger and one modem, both as DL.Logger objects, plus the shared communication
 * device, and works out from their state which app actions are allowed. A logger becomes usable
 * either by a device search or by loading a file, and its ID.Source records which. Most capability
 * properties test that field, which searches reset to unknown before trying. The CommDevice setter
 * passes the device to both objects, and Disconnect detaches and drops them. Settings supplies the
 * waits and the number of identification attempts used by the searches.
 */
using System;
using System.IO;

using Xamarin.Forms;

using NORDELIX.Com;
using NORDELIX.Sys;
using NORDELIX.DL;
using NORDELIX.DL.IOUtils;

namespace NORDELIX.Soft.Logger
{
    /// <summary>
    /// The two waits are passed to Sys.Core.Delay, and a value of zero or less skips the wait
    /// before searching. DetermineTrials is the maximum number of class identification attempts.
    /// </summary>
    public static class Settings
    {
        public static int WaitBeforeSearching = 500;
        public static int WaitBeforeNextTrial = 2000;
        public static int DetermineTrials = 2;
    }

    public class Manager
    {
        private DL.Logger Logger;
        private DL.Logger Modem;
        private CommDevice commDevice;

        /// <summary>
        /// CurrentMeasDataFile prefers SavedMeasDataFile over TempMeasDataFile, and an empty string
        /// means no file.
        /// </summary>
        public string SavedMeasDataFile = "";
        public string TempMeasDataFile = "";

        public Manager()
        {
            Logger = null;
            ForceSaveable = false;
        }

        /// <summary>
        /// The object is created lazily. The file names are cleared only when a new logger is
        /// created, so an existing logger keeps its file names.
        /// </summary>
        public DL.Logger GetLogger()
        {
            if (Logger == null)
            {
                Logger = new DL.Logger();
                SavedMeasDataFile = "";
                TempMeasDataFile = "";
            }

            return Logger;
        }

        public DL.Logger GetModem()
        {
            return Modem;
        }

        /// <summary>
        /// An object that exists but whose Source is unknown, for example after a failed search or
        /// load, does not count as available.
        /// </summary>
        public bool LoggerAvailable { get { return (Logger != null && Logger.ID.Source != LoggerSource.unknown); } }
        public bool ModemAvailable { get { return (Modem != null && Modem.ID.Source != LoggerSource.unknown); } }

        public bool DevicesAvailable
        {
            get { return (LoggerAvailable || ModemAvailable); }
        }

        /// <summary>
        /// Connecting and loading are offered only when neither the logger nor the modem is
        /// available, so a new connection or load first needs Disconnect.
        /// </summary>
        public bool Connectable
        {
            get { return (!DevicesAvailable); }
        }

        public bool Loadable
        {
            get { return (!DevicesAvailable); }
        }

        public bool LoggerSourceIsDevice { get { return (Logger != null && Logger.ID.Source == LoggerSource.Device); } }

        public bool LoggerSourceIsFile { get { return (Logger != null && Logger.ID.Source == LoggerSource.File); } }

        bool MeasDataAvailable { get { return (Logger != null && Logger.MeasDataAvailable); } }

        public bool Saveable
        {
            // With ForceSaveable, any available logger can be saved, including one loaded from a
            // file. Otherwise only a device logger that holds measurement data can be saved.
            get { return ForceSaveable ? LoggerAvailable : LoggerSourceIsDevice && MeasDataAvailable; }
        }

        public bool ForceSaveable { get; set; }

        public bool Readable
        {
            get { return (LoggerSourceIsDevice); }
        }
        public bool Configurable
        {
            get { return (LoggerSourceIsDevice); }
        }

        public bool PasswordNeeded
        {
            // Short-circuiting keeps Logger.Device from being read when no device logger exists.
            get { return (LoggerSourceIsDevice && Logger.Device.PasswordNeeded); }
        }

        public string Password
        {
            get { return (LoggerSourceIsDevice ? Logger.Device.Password : ""); }
        }

        public bool Extendable
        {
            get { return (LoggerSourceIsDevice && Logger.ExtensionAvailable); }
        }

        public bool Evaluable
        {
            get { return (LoggerAvailable && MeasDataAvailable); }
        }

        bool TestParameterAvailable { get { return (Logger != null && Logger.TestParameterAvailable); } }

        public bool Testable
        {
            get { return (LoggerAvailable && TestParameterAvailable); }
        }

        public bool Monitorable
        {
            get { return (LoggerSourceIsDevice); }
        }

        public bool Mailable
        {
            get { return (LoggerAvailable && MeasDataAvailable); }
        }

        public bool Logable
        {
            get { return (LoggerSourceIsDevice && Logger.Device.Enabled(PropID.LogBook)); }
        }
        public bool Bootable
        {
            // Only device loggers of class N6 or N7 qualify.
            get { return (LoggerSourceIsDevice && (Logger.DevClass == DeviceClass.N6 || Logger.DevClass == DeviceClass.N7)); }
        }

        public NamePlate NamePlate
        {
            get { return (Logger?.GetNamePlate()); }
        }

        public string LoggerName
        {
            get { return Logger == null ? "" : Logger.DevName; }
        }

        public string LoggerSerNo
        {
            get { return Logger == null ? "" : Logger.SerialNumber; }
        }

        public bool ModemSourceIsDevice { get { return (Modem != null && Modem.ID.Source == LoggerSource.Device); } }

        public bool ModemPasswordNeeded
        {
            get { return (ModemSourceIsDevice && Modem.Device.PasswordNeeded); }
        }

        public string ModemPassword
        {
            get { return (ModemSourceIsDevice ? Modem.Device.Password : ""); }
        }

        public bool CommConnected
        {
            get { return (commDevice != null && commDevice.Connected); }
        }

        public bool ConnectedWithDevices
        {
            get { return (LoggerSourceIsDevice || ModemSourceIsDevice) && CommConnected; }
        }

        public bool Reconnectable
        {
            get { return (LoggerSourceIsDevice || ModemSourceIsDevice); }
        }

        public CommDevice CommDevice
        {
            get { return commDevice; }
            // Only objects that exist at this moment receive the device. A logger created later by
            // GetLogger or a search does not get it through this setter.
            set
            {
                commDevice = value;
                if (Logger != null)
                {
                    Logger.Control.CommDevice = commDevice;
                }
                if (Modem != null)
                {
                    Modem.Control.CommDevice = commDevice;
                }
            }
        }
        public void PrepareCommunication()
        {
            commDevice?.Prepare();
            Logger?.Control.PrepareCancelableProcess();
            Modem?.Control.PrepareCancelableProcess();
        }

        public void Cancel()
        {
            Logger?.Cancel();
            Modem?.Cancel();
        }

        public void CancelEvent(object sender, System.EventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Logger is replaced before the search, with the given object or a new one. On failure it
        /// stays set with Source unknown, so LoggerAvailable is false. Any exception is swallowed
        /// and gives false. Only the first address found is used.
        /// </summary>
        public bool SearchDatalogger(DL.Logger logger, DeviceSearchParams prm)
        {
            if (Settings.WaitBeforeSearching > 0)
            {
                Sys.Core.Delay(Settings.WaitBeforeSearching);
            }

            try
            {
                Logger = logger;

                if (Logger == null)
                {
                    Logger = new DL.Logger();
                }

                Logger.Control.CommDevice?.Prepare();

                Logger.Control.PrepareCancelableProcess();

                DeviceSearchResult result = Logger.Control.SearchDataloggers(prm);

                if (Logger != null)
                {
                    Logger.ID.Source = LoggerSource.unknown;
                    if (result.Addresses.Count > 0)
                    {
                        Logger.Control.CommandBaud = result.Baud;
                        byte addr = result.Addresses[0];

                        // Identify Logger class
                        if (prm.DeviceClass == DeviceClass.DL)
                        {
                            // generic allocation needs identification
                            int trialcount = 1;
                            // With DetermineTrials = 2, the first attempt runs at once. If it
                            // yields unknown, the code waits WaitBeforeNextTrial and tries once
                            // more. The class is stored and Connect is tried even if it is still
                            // unknown.
                            DeviceClass devclass = DeviceClass.unknown;
                            do
                            {
                                if (trialcount > 1)
                                {
                                    Sys.Core.Delay(Settings.WaitBeforeNextTrial);
                                }
                                devclass = Logger.Device.IdentifyDeviceClass(addr);
                                trialcount++;
                            } while (devclass == DeviceClass.unknown && trialcount <= Settings.DetermineTrials);
                            Logger.DevClass = devclass;
                        }
                        else
                        {
                            // A specific class in the search parameters is taken as given, without
                            // identification.
                            Logger.DevClass = prm.DeviceClass;
                        }

                        // Source becomes Device only when Connect succeeds on the chosen address.
                        if (Logger.Device.Connect(addr))
                        {
                            Logger.ID.Source = LoggerSource.Device;
                        }
                    }
                    return Logger.ID.Source == LoggerSource.Device;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Mirrors SearchDatalogger for the modem, but the class comes straight from the search
        /// result and there is no identification retry.
        /// </summary>
        public bool SearchiModem(DL.Logger imodem, DeviceSearchParams prm)
        {
            if (Settings.WaitBeforeSearching > 0)
            {
                Sys.Core.Delay(Settings.WaitBeforeSearching);
            }

            try
            {
                Modem = imodem;

                if (Modem == null)
                {
                    Modem = new DL.Logger();
                }

                Modem.Control.CommDevice?.Prepare();

                Modem.Control.PrepareCancelableProcess();

                DeviceSearchResult result = Modem.Control.SearchiModems(prm);

                if (Modem != null)
                {
                    Modem.ID.Source = LoggerSource.unknown;
                    if (result.Addresses.Count > 0)
                    {
                        Modem.Control.CommandBaud = result.Baud;
                        byte addr = result.Addresses[0];
                        Modem.DevClass = result.DeviceClass;

                        if (Modem.Device.Connect(addr))
                        {
                            Modem.ID.Source = LoggerSource.Device;
                        }
                    }
                    return Modem.ID.Source == LoggerSource.Device;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Leaves the Logger and Modem fields unchanged. It searches again at the logger's stored
        /// class, baud rate and address, then requires a reply to Ping(2000). Unlike the searches,
        /// this method does not catch exceptions.
        /// </summary>
        public bool Reconnect(DL.Logger logger)
        {
            commDevice?.Prepare();

            if (logger == null)
            {
                return false;
            }

            if (Settings.WaitBeforeSearching > 0)
            {
                Sys.Core.Delay(Settings.WaitBeforeSearching);
            }

            logger.Control.CommDevice?.Prepare();

            logger.Control.PrepareCancelableProcess();

            DeviceSearchParams prm = new DeviceSearchParams
            {
                DeviceClass = logger.DevClass,
                Baud = logger.Control.CommandBaud,
                DevAddress = logger.Device.DevAddress
            };

            DeviceSearchResult result = logger.Control.Search(prm);

            return (result.Addresses.Count > 0 && logger.Device.Ping(2000));
        }

        public bool Disconnect(EventHandler<CommResultEventArgs> AOnFinished = null)
        {
            // Running processes are cancelled before the device is disconnected and the objects
            // are dropped.
            Cancel();

            commDevice?.Disconnect();

            if (Logger != null)
            {
                Logger.Control.CommDevice = null;
            }
            // TempMeasDataFile is not cleared here, but CurrentMeasDataFile returns "" once Logger
            // is null, and GetLogger clears it when it creates the next logger.
            Logger = null;
            SavedMeasDataFile = "";

            if (Modem != null)
            {
                Modem.Control.CommDevice = null;
            }

            Modem = null;

            return true;
        }

        /// <summary>
        /// Returns false when there is no logger, no communication device, or an exception while
        /// reading the flag.
        /// </summary>
        public bool LowEnergyMode()
        {
            try
            {
                if (Logger == null)
                {
                    return false;
                }

                return (Logger.Control.CommDevice == null) ? false : Logger.Control.CommDevice.LowEnergyMode;

            }
            catch
            {
                return false;
            }
        }

        public string CurrentMeasDataFile
        {
            get
            {
                // If both names are set, the saved file wins. A temporary name is used only until
                // a save records a saved name.
                if ((Logger != null) && SavedMeasDataFile != "")
                {
                    return SavedMeasDataFile;
                }
                if ((Logger != null) && (TempMeasDataFile != ""))
                {
                    return TempMeasDataFile;
                }
                return "";
            }
        }

        public DL.IOUtils.Result LoadFromFile(DL.IOUtils.File AFile)
        {
            DL.IOUtils.LoadOptions options = new DL.IOUtils.LoadOptions();

            // GetLogger reuses an existing logger object. The outcome only switches its Source to
            // File on success, or to unknown otherwise.
            DL.IOUtils.Result result = GetLogger().LoadFromFile(AFile, options);

            if (result.ErrorCode == ErrorCode.OK)
            {
                Logger.ID.Source = LoggerSource.File;
            }
            else
            {
                Logger.ID.Source = LoggerSource.unknown;
            }

            return result;
        }

        public DL.IOUtils.Result SaveToFile(DL.IOUtils.File AFile, DL.IOUtils.SaveOptions AOptions)
        {
            return GetLogger().SaveToFile(AFile, AOptions);
        }

        /// <summary>
        /// Keeps the name of the current file; otherwise builds "serial shorttext yyyy-MM-dd" with
        /// .X00 for NQ and .nordelix for other classes, then cleans the name and adds dir.
        /// </summary>
        public string FileNameSuggestion(string dir)
        {
            // When the name comes from the current file, the extension passed to ValidateFileName
            // stays ".nordelix" whatever that file's own extension is.
            string fn = "";
            string pwxextension = ".nordelix";
            if (CurrentMeasDataFile != "")
            {
                fn = System.IO.Path.GetFileName(CurrentMeasDataFile);
            }

            if (fn == "" && Logger != null)
            {
                NamePlate np = Logger.GetNamePlate();
                // For example, serial 12345 with short text ABC gives "12345 ABC ", then the
                // current date in yyyy-MM-dd form, then the extension. With no logger and no
                // current file, an empty name goes to ValidateFileName.
                fn = np.SerialNumber + " " + np.ShortText + " " + DateTime.Now.ToString("yyyy-MM-dd");
                if (Logger.DevClass == DeviceClass.NQ)
                {
                    pwxextension = ".X00";
                }
                fn += pwxextension;
            }
            fn = Sys.Core.ValidateFileName(fn, pwxextension);
            // An empty dir returns the bare file name. Otherwise the cleaned directory is joined
            // in front of it.
            if (dir != "")
            {
                dir = Sys.Core.ValidateDirectoryName(dir);
                fn = Path.Combine(dir, fn);
            }
            return fn;
        }
    }
}

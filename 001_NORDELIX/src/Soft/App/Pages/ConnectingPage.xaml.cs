/*
 * Opens, closes or reopens a communication link and, in search mode, probes over it for a data
 * logger and a modem while listing status messages. The constructor stores the mode, the Bluetooth
 * device info and the close handler. OnAppearing then picks the path: Connect, Disconnect and
 * Reconnect reuse the link held by the logger manager through SetCommState, and any other mode
 * builds parameters and a new link in StartSearchAndConnect. Link callbacks land in
 * ConnectionEstablished or DisconnectionFinished, which close the page, start the device search or
 * reconnect the known devices. Probes run in worker tasks chained through ContinueDeviceSearch,
 * with list and progress updates marshalled to the main thread, and ClosePage is the one route
 * that ends the page.
 */
using NORDELIX.Sys;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace NORDELIX.Soft.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ConnectingPage : ContentPage

    {

        /// <summary>
        /// Shared controller taken in the constructor; it supplies settings, page tracking, the
        /// logger manager and EjectDevice.
        /// </summary>
        private MainControl mctrl;

        /// <summary>
        /// Fixed to Connecting; it is written to Pages.Current on appearing and returned in the
        /// close event args.
        /// </summary>
        private ProgPageID pageid;

        /// <summary>
        /// Optional close handler; when it is null, DoClosePage pops the modal page itself instead
        /// of raising it.
        /// </summary>
        private EventHandler<PageClosedEventArgs> onClosed;

        /// <summary>
        /// Message model bound to listviewMessages in the constructor; every state, error and
        /// activity line is added here.
        /// </summary>
        private NORDELIX.Cells.NordelixCellStateList listMessages;

        /// <summary>
        /// May be null; it is read only in StartSearchAndConnect, to fill Bluetooth target, read
        /// mode, speed and type.
        /// </summary>
        private NORDELIX.Com.BluetoothDeviceInfo deviceinfo;

        /// <summary>
        /// Chooses the path in OnAppearing, ConnectionEstablished and DisconnectionFinished, and
        /// decides eject and title in DoClosePage.
        /// </summary>
        private ConnectingMode mode;

        /// <summary>
        /// Link in use, either created in StartConnecting or taken from the logger manager in
        /// SetCommState; it is handed to the logger manager and to every probing logger.
        /// </summary>
        private NORDELIX.Com.CommDevice commdevice;

        /// <summary>
        /// Set by Stop and cleared in StartSearchAndConnect; search steps and the final close check
        /// it so an aborted page is not closed again.
        /// </summary>
        private bool searchStopped;

        /// <summary>
        /// Device classes to probe, taken from the selected module when the connection type is None
        /// and from settings otherwise.
        /// </summary>
        private Logger.DeviceSearchSelectMode searchMode;

        /// <summary>
        /// Current search step; StartDeviceSearch sets Init and ContinueDeviceSearch advances it.
        /// </summary>
        private SearchStep searchStep;

        /// <summary>
        /// Number of successful probes; zero at the end gives NoConnection, and a failed modem
        /// probe ejects only while it is zero.
        /// </summary>
        private int searchDevicesConnected;

        /// <summary>
        /// Baud for the next probe; it starts at the link's InitSearchBaud and is replaced by the
        /// data logger's CommandBaud after a successful logger probe, so the modem probe uses that
        /// speed.
        /// </summary>
        private int searchBaud;



        /// <summary>
        /// Only prepares the view and stores the arguments; no link work starts until OnAppearing.
        /// </summary>
        public ConnectingPage(NORDELIX.Com.BluetoothDeviceInfo ADeviceInfo, ConnectingMode AMode, EventHandler<PageClosedEventArgs> AOnClosed)

        {

            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            // Keeps the XAML padding and adds the app-wide top offset to it.
            Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);

            mctrl = MainControl.GetInstance();

            BackgroundColor = AppColor.Background;

            listviewMessages.BackgroundColor = AppColor.Background;

            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;

            lHeader.TextColor = AppColor.PageToolbarText;

            pageid = ProgPageID.Connecting;

            onClosed = AOnClosed;

            mode = AMode;

            deviceinfo = ADeviceInfo;

            listMessages = new NORDELIX.Cells.NordelixCellStateList();

            listMessages.InitListView(listviewMessages, true);

        }



        /// <summary>
        /// Registers this page as current and starts the work that matches the mode each time the
        /// page appears.
        /// </summary>
        protected override void OnAppearing()

        {

            base.OnAppearing();

            mctrl.Pages.Current = pageid;



            switch (mode)

            {

                case ConnectingMode.Connect:

                    SetCommState(true);

                    break;

                case ConnectingMode.Disconnect:

                    SetCommState(false);

                    break;

                // Reconnect first closes the link; DisconnectionFinished sees Reconnect and opens
                // it again, which leads to ReconnectWithDevices.
                case ConnectingMode.Reconnect:

                    SetCommState(false);

                    break;

                // Any other mode is the search mode, which creates a new link rather than reusing
                // the manager's one.
                default:

                    StartSearchAndConnect();

                    break;

            }



        }



        /// <summary>
        /// Returning true stops the platform's own back navigation; the page closes through
        /// ClosePage so the handler still gets Cancel.
        /// </summary>
        protected override bool OnBackButtonPressed()

        {

            ClosePage(ProgPageResult.Cancel);

            return true;

        }



        private void evBackButtonPressed(object sender, EventArgs e)

        {

            ClosePage(ProgPageResult.Cancel);

        }



        /// <summary>
        /// Any result other than OK gets the localized connection-error heading, with a given text
        /// appended on a new line. For example, Abort with "Timeout" gives the heading, a newline
        /// and "Timeout", while Cancel with no text gives the heading alone. The close itself then
        /// runs on the main thread, directly or posted.
        /// </summary>
        private void ClosePage(ProgPageResult result, string text = "")

        {

            if (result != ProgPageResult.OK)

            {

                if (text == "")

                {

                    text = Localization.Text(IDS.Verbindenfehler) ;

                }

                else

                {

                    text = Localization.Text(IDS.Verbindenfehler) + Environment.NewLine + text  ;

                }

            }



            if (MainThread.IsMainThread)

            {

                DoClosePage(result, text);

            }

            else

            {

                MainThread.BeginInvokeOnMainThread(() => { DoClosePage(result, text); });

            }

        }



        /// <summary>
        /// In Connect mode, Abort and Error eject the device while Cancel does not. The title reads
        /// Disconnect only in Disconnect mode and Connect in every other mode.
        /// </summary>
        private void DoClosePage(ProgPageResult result, string text = "")

        {

            if (mode == ConnectingMode.Connect && (result == ProgPageResult.Abort || result == ProgPageResult.Error))

            {

                mctrl.EjectDevice();

            }

            var ce = new PageClosedEventArgs();

            ce.PageID = pageid;

            ce.Result = result;

            ce.Text = text;

            ce.Title = (mode == ConnectingMode.Disconnect ? Localization.Text(IDS.Trennen) : Localization.Text(IDS.Verbinden) );

            if (onClosed != null)

            {

                onClosed(this, ce);

            }

            else 

            {

               // Without a close handler the page removes itself from the modal stack.
               Navigation.PopModalAsync();

            }



        }



        /// <summary>
        /// Cancels the logger manager's work and the link, then closes with Abort; any exception is
        /// swallowed so pressing Stop cannot throw out of the handler.
        /// </summary>
        private void BtnStopClicked(object sender, EventArgs e)

        {

            try

            {

                // The flag is set first so that any search step still waiting to run skips its
                // device and the search ends without closing the page a second time.
                searchStopped = true;

                mctrl.LoggerManager.Cancel();

                // The link may still be null if Stop is pressed before one was created.
                commdevice?.Cancel();

                ClosePage(ProgPageResult.Abort);

            }

            catch

            {

                // No ReportErrors

            }

        }



        /// <summary>
        /// Turns an activity id into its description and lists it; an empty description adds
        /// nothing, and failures are swallowed because this runs inside logger callbacks.
        /// </summary>
        private void ActivityReported(int id)

        {

            try

            {

                string s = NORDELIX.DL.Activity.Description((NORDELIX.DL.ActivityID)id, false);

                if (s != "")

                {

                    evWriteStateMsg(s);

                }

            }

            catch

            {

                // No ReportErrors

            }

        }



        /// <summary>
        /// Called by the link, the loggers and worker tasks; the message is added directly on the
        /// main thread and posted there otherwise.
        /// </summary>
        private void evWriteStateMsg(string AMsg)

        {

            if (MainThread.IsMainThread)

            {

                listMessages.AddStateMessage(AMsg);

            }

            else

            {

                MainThread.BeginInvokeOnMainThread(() => { listMessages.AddStateMessage(AMsg); });

            }

        }



        /// <summary>
        /// Same main-thread rule as evWriteStateMsg, but adds the line as an error entry.
        /// </summary>
        private void evWriteErrorMsg(string AMsg)

        {

            if (MainThread.IsMainThread)

            {

                listMessages.AddErrorMessage(AMsg);

            }

            else

            {

                MainThread.BeginInvokeOnMainThread(() => { listMessages.AddErrorMessage(AMsg); });

            }

        }



        /// <summary>
        /// Debug messages appear only when Debugmode is on; the rest go to the error or state list
        /// according to IsErrorMsg.
        /// </summary>
        private void evWriteExtMsg(ExtendedDisplayMessage AMsg)

        {

            if (!AMsg.IsDebugMsg || mctrl.Settings.Debugmode)

            {

                if (AMsg.IsErrorMsg)

                {

                    evWriteErrorMsg(AMsg.Text);

                }

                else

                {

                    evWriteStateMsg(AMsg.Text);

                }

            }

        }



        /// <summary>
        /// Only the fraction is applied to the progress bar; ATime is accepted to fit the
        /// OnProgress callback but not used.
        /// </summary>
        private void SetProgress(double AProgress, DateTime ATime)

        {

            if (MainThread.IsMainThread)

            {

                pbProgress.Progress = AProgress;

            }

            else

            {

                MainThread.BeginInvokeOnMainThread(() => { pbProgress.Progress = AProgress; });

            }

        }



        private void SetProgressBarIsVisible(bool AIsVisible)

        {

            if (MainThread.IsMainThread)

            {

                pbProgress.IsVisible = AIsVisible;

            }

            else

            {

                MainThread.BeginInvokeOnMainThread(() => { pbProgress.IsVisible = AIsVisible; });

            }

        }



        /// <summary>
        /// Builds link parameters from ProgSettings.ConType and starts the connection; the old
        /// message list is cleared first so each run starts fresh.
        /// </summary>
        public void StartSearchAndConnect()

        {

            searchStopped = false;

            listMessages.Reset();

            listMessages.AddStateMessage(Localization.Text(IDS.Initialisierung));

            NORDELIX.Com.CommDeviceParams parameter = null;

            switch (ProgSettings.ConType)

            {

                // With type None the parameters come from the selected module and are null when no
                // module is selected.
                case NORDELIX.Com.ConType.None:

                    parameter = CPM.Comm.SelectedModule?.Parameter;

                    break;

                // Serial uses no RFC mode and takes baud and port from settings.
                case NORDELIX.Com.ConType.Serial:

                    parameter = new NORDELIX.Com.CommDeviceParams();

                    parameter.ConType = ProgSettings.ConType;

                    parameter.RfcMode = false;

                    parameter.ReadDataBaud = mctrl.Settings.DlBaud;

                    parameter.Serial.Port = mctrl.Settings.Comport;

                    break;

                // INet takes RFC mode, host and port from settings.
                case NORDELIX.Com.ConType.INet:

                    parameter = new NORDELIX.Com.CommDeviceParams();

                    parameter.ConType = NORDELIX.Com.ConType.INet;

                    parameter.RfcMode = mctrl.Settings.TcpRfcMode;

                    parameter.INet.Host = mctrl.Settings.TcpHost;

                    parameter.INet.Port = mctrl.Settings.TcpPort;

                    break;

                // Any other type is treated as Bluetooth with default parameters, completed from
                // deviceinfo below.
                default:

                    parameter = new NORDELIX.Com.CommDeviceParams();

                    parameter.ConType = NORDELIX.Com.ConType.BT;

                    break;

            }



            // Bluetooth parameters from a selected module are also overridden here when deviceinfo
            // is set.
            if (parameter !=null && parameter.ConType == NORDELIX.Com.ConType.BT && deviceinfo != null)

            {

                // RFC mode is on just when the device's read mode is BTA.
                parameter.RfcMode = deviceinfo.ReadMode == NORDELIX.Com.BluetoothReadMode.BTA ? true : false;

                parameter.ReadDataBaud = deviceinfo.ReadSpeed;

                parameter.Target = deviceinfo.Identifier;

                parameter.TargetName = deviceinfo.Title;

                parameter.BT.Type = deviceinfo.Type;

                parameter.BT.MTU = mctrl.Settings.BtMTU;

            }

            StartConnecting(parameter);

        }



        /// <summary>
        /// Creates the link through the factory that matches the connection type and closes with
        /// Abort when no link results.
        /// </summary>
        private void StartConnecting(NORDELIX.Com.CommDeviceParams parameter)

        {

            // The None branch in StartSearchAndConnect can pass null here when no module is
            // selected. That case falls to default.
            switch (parameter?.ConType)

            {

                case NORDELIX.Com.ConType.BT:

                    commdevice = CPM.Comm.Bluetooth.CreateDevice(parameter);

                    break;

                case NORDELIX.Com.ConType.Serial:

                    commdevice = CPM.Comm.SerialPorts.CreateDevice(parameter);

                    break;

                case NORDELIX.Com.ConType.INet:

                    commdevice = CPM.Comm.INet.CreateDevice(parameter);

                    break;

                default:

                    commdevice = null;

                    break;

            }

            if (commdevice == null)

            {

                ClosePage(ProgPageResult.Abort);

            }

            else

            {

                // The link's display callbacks point at this page before Connect so messages from
                // the connect attempt are listed.
                commdevice.Display.OnStateMsg = evWriteStateMsg;

                commdevice.Display.OnErrorMsg = evWriteErrorMsg;

                commdevice.Display.OnExtMsg = evWriteExtMsg;

                // The outcome is reported to ConnectionEstablished.
                commdevice.Connect(true, ConnectionEstablished);

            }

        }



        /// <summary>
        /// The link is handed to the logger manager even when the connect failed, before acting on
        /// the mode.
        /// </summary>
        private void ConnectionEstablished(object sender, NORDELIX.Com.CommResultEventArgs e)

        {

            mctrl.LoggerManager.CommDevice = commdevice;

            switch (mode)

            {

                // A failed Connect closes with Abort and the error text, and DoClosePage then
                // ejects because the mode is Connect.
                case ConnectingMode.Connect:

                    if (e.Success)

                    {

                        ClosePage(ProgPageResult.OK);

                    }

                    else

                    {

                        evWriteErrorMsg(e.Text);

                        ClosePage(ProgPageResult.Abort, e.Text);

                    }

                    break;

                case ConnectingMode.Reconnect:

                    if (e.Success)

                    {

                        ReconnectWithDevices();

                    }

                    else

                    {

                        evWriteErrorMsg(e.Text);

                        ClosePage(ProgPageResult.Abort, e.Text);

                    }

                    break;

                // In search mode the eject is done here, since DoClosePage ejects only in Connect
                // mode.
                default:

                    if (e.Success)

                    {

                        StartDeviceSearch();

                    }

                    else

                    {

                        evWriteErrorMsg(e.Text);

                        mctrl.EjectDevice();

                        ClosePage(ProgPageResult.Abort, e.Text);

                    }

                    break;

            }

        }



        /// <summary>
        /// Resets step, progress, baud and counter, works out which device classes to probe, then
        /// runs the first step.
        /// </summary>
        private void StartDeviceSearch()

        {

            searchStep = SearchStep.Init;

            evWriteStateMsg(Localization.Text(IDS.Ok));

            SetProgress(0, Core.NullTime);

            SetProgressBarIsVisible(true);

            searchBaud = commdevice.InitSearchBaud;

            searchDevicesConnected = 0;

            if (ProgSettings.ConType == NORDELIX.Com.ConType.None)

            {

                // Each flag is true when the module's configured class maps to that device type.
                // For example, with neither flag set, searchMode is Ignore, both steps are skipped
                // and the page closes with NoConnection because the counter stays 0.
                bool searchdatalogger = NORDELIX.DL.Core.DevType(CPM.Comm.SelectedModule.Logger.Datalogger) ==  NORDELIX.DL.DeviceType.Datalogger;

                bool searchmodem = NORDELIX.DL.Core.DevType(CPM.Comm.SelectedModule.Logger.iModem) == NORDELIX.DL.DeviceType.iModem;

                if (searchdatalogger & searchmodem)

                {

                    searchMode = Logger.DeviceSearchSelectMode.AllDevices;

                }

                else if (searchdatalogger)

                {

                    searchMode = Logger.DeviceSearchSelectMode.Datalogger;

                }

                else if (searchmodem)

                {

                    searchMode = Logger.DeviceSearchSelectMode.iModem;

                }

                else

                {

                    searchMode = Logger.DeviceSearchSelectMode.Ignore;

                }

            }

            else

            {

                searchMode = mctrl.Settings.DlSearchDevClass;

            }

            ContinueDeviceSearch();

        }



        private void ContinueDeviceSearch()

        {

            // SearchStep values are walked in declaration order, so each call moves one step past
            // the one just handled. Init leads to Datalogger, then iModem, and any later value
            // ends the search and, unless it was stopped, closes the page.
            searchStep = searchStep + 1;

            switch (searchStep)

            {

                case SearchStep.Datalogger:

                    SearchDatalogger();

                    break;

                case SearchStep.iModem:

                    SearchiModem();

                    break;

                default:

                    SetProgressBarIsVisible(false);

                    // After Stop the page was already closed with Abort.
                    if (searchStopped)

                    {

                        break;

                    }

                    if (MainThread.IsMainThread)

                    {

                        ClosePage(searchDevicesConnected>0? ProgPageResult.OK : ProgPageResult.NoConnection);

                    }

                    else

                    {

                        MainThread.BeginInvokeOnMainThread(() => { ClosePage(searchDevicesConnected > 0 ? ProgPageResult.OK : ProgPageResult.NoConnection); });

                    }

                    break;

            }

        }



        /// <summary>
        /// Probes for a data logger when the mode includes data loggers and Stop was not pressed;
        /// otherwise it moves straight to the next step.
        /// </summary>
        private void SearchDatalogger()

        {

            if ((searchMode == Logger.DeviceSearchSelectMode.Datalogger | searchMode == Logger.DeviceSearchSelectMode.AllDevices) & !searchStopped)

            {

                SetProgress(0, Core.NullTime);

                // A new logger is wired to this page's callbacks and shares the open link.
                NORDELIX.DL.Logger logger = new NORDELIX.DL.Logger();

                logger.Control.Display.OnStateMsg = evWriteStateMsg;

                logger.Control.Display.OnErrorMsg = evWriteErrorMsg;

                logger.Control.Display.OnExtMsg = evWriteExtMsg;

                logger.Control.Display.OnProgress = SetProgress;

                logger.Control.Display.OnActivity = ActivityReported;



                logger.Control.CommDevice = commdevice;

                NORDELIX.DL.DeviceSearchParams searchParams = null;

                // With a fixed connection type it probes class DL at address 0, and with type None
                // it uses the module's class and address; both use searchBaud.
                if (ProgSettings.ConType != NORDELIX.Com.ConType.None)

                {

                    searchParams = new NORDELIX.DL.DeviceSearchParams();

                    searchParams.DeviceClass = NORDELIX.DL.DeviceClass.DL;

                    searchParams.DevAddress = 0;

                    searchParams.Baud = searchBaud;

                }

                else

                {

                    searchParams = new NORDELIX.DL.DeviceSearchParams();

                    searchParams.DeviceClass = CPM.Comm.SelectedModule.Logger.Datalogger;

                    searchParams.DevAddress = CPM.Comm.SelectedModule.Logger.DlAddress;

                    searchParams.Baud = searchBaud;

                }



                // The probe blocks, so it runs on a worker task, and the next step is started from
                // that task once the probe ends.
                System.Threading.Tasks.Task.Factory.StartNew(() =>

                {

                    bool sresult = mctrl.SearchDatalogger(logger, searchParams);

                    if (sresult)

                    {

                        searchDevicesConnected++;

                        searchBaud = logger.Control.CommandBaud;

                        evWriteStateMsg(Localization.Text(IDS.Ok));

                        evWriteStateMsg(logger.DevName);

                    }

                    else

                    {

                        evWriteErrorMsg("Error!");

                        // A failed data logger probe ejects the device before the modem step runs.
                        mctrl.EjectDevice();

                    }

                    ContinueDeviceSearch();

                });



            }

            else

            {

                ContinueDeviceSearch();

            }

        }



        /// <summary>
        /// Probes for a modem when the mode includes modems and Stop was not pressed, otherwise it
        /// ends the search through ContinueDeviceSearch.
        /// </summary>
        private void SearchiModem()

        {

            if ((searchMode == Logger.DeviceSearchSelectMode.iModem || searchMode == Logger.DeviceSearchSelectMode.AllDevices) & !searchStopped)

            {

                // In AllDevices mode a waiting message is listed and Core.Delay(5000) pauses
                // before the modem probe.
                if (searchMode == Logger.DeviceSearchSelectMode.AllDevices)

                {

                    evWriteStateMsg(Localization.Text(IDS.WarteAufGeraet));

                    NORDELIX.Sys.Core.Delay(5000);

                }

                SetProgress(0, Core.NullTime);

                NORDELIX.DL.Logger imodem = new NORDELIX.DL.Logger();

                imodem.Control.Display.OnStateMsg = evWriteStateMsg;

                imodem.Control.Display.OnErrorMsg = evWriteErrorMsg;

                imodem.Control.Display.OnExtMsg = evWriteExtMsg;

                imodem.Control.Display.OnProgress = SetProgress;

                imodem.Control.Display.OnActivity = ActivityReported;



                imodem.Control.CommDevice = commdevice;

                var searchParams = new NORDELIX.DL.DeviceSearchParams();

                // The modem probe uses class I3 at address 192 and the current searchBaud, which a
                // successful data logger probe may have changed.
                searchParams.DeviceClass = NORDELIX.DL.DeviceClass.I3;

                searchParams.DevAddress = 192;

                searchParams.Baud = searchBaud;

                System.Threading.Tasks.Task.Factory.StartNew(() =>

                {

                    bool sresult = mctrl.SearchiModem(imodem, searchParams);

                    if (sresult)

                    {

                        searchDevicesConnected++;

                        evWriteStateMsg(Localization.Text(IDS.Ok) );

                        evWriteStateMsg(imodem.DevName);

                    }

                    else

                    {

                        evWriteErrorMsg("Error!");

                        // A failed modem probe ejects only when nothing was found earlier, so a
                        // data logger already found stays connected.
                        if (searchDevicesConnected==0)

                        {

                            mctrl.EjectDevice();

                        }

                    }

                    ContinueDeviceSearch();

                });



            }

            else

            {

                ContinueDeviceSearch();

            }

        }



        /// <summary>
        /// Uses the link held by the logger manager and closes with Abort when there is none.
        /// Opening reports to ConnectionEstablished and closing reports to DisconnectionFinished.
        /// </summary>
        public void SetCommState(bool open)

        {

            commdevice = mctrl.LoggerManager.CommDevice;

            if (commdevice == null)

            {

                ClosePage(ProgPageResult.Abort);

            }

            else

            {

                commdevice.Display.OnStateMsg = evWriteStateMsg;

                commdevice.Display.OnErrorMsg = evWriteErrorMsg;

                commdevice.Display.OnExtMsg = evWriteExtMsg;

                if (open)

                {

                    evWriteStateMsg(Localization.Text(IDS.OeffneSchnittstelle));

                    commdevice.Connect(true, ConnectionEstablished);

                }

                else

                {

                    evWriteStateMsg(Localization.Text(IDS.SchliesseSchnittstelle));

                    commdevice.Disconnect(DisconnectionFinished);

                }

            }

        }



        /// <summary>
        /// In Reconnect mode the link is opened again and ConnectionEstablished carries on, and any
        /// other mode closes with OK.
        /// </summary>
        private void DisconnectionFinished(object sender, NORDELIX.Com.CommResultEventArgs e)

        {

            if (commdevice == null)

            {

                ClosePage(ProgPageResult.Abort);

            }

            else

            {

                if (mode == ConnectingMode.Reconnect)

                {

                    evWriteStateMsg(Localization.Text(IDS.OeffneSchnittstelle));

                    commdevice.Connect(true, ConnectionEstablished);

                }

                else

                {

                    ClosePage(ProgPageResult.OK);

                }

            }

        }





        /// <summary>
        /// Reconnects the logger and the modem that the logger manager holds as devices, rewiring
        /// their display callbacks to this page, then runs both on a worker task: logger first,
        /// then the modem after Core.Delay(1000) when both exist. If neither source is a device,
        /// the task closes at once with OK and an empty text.
        /// </summary>
        private void ReconnectWithDevices()

        {

            evWriteStateMsg(Localization.Text(IDS.Ok));

            SetProgress(0, Core.NullTime);

            SetProgressBarIsVisible(true);

            // Starts as OK and becomes Error on any failed reconnect, and errormsg gathers
            // localized names joined by "/" for the close text.
            ProgPageResult result = ProgPageResult.OK;

            string errormsg = "";

            NORDELIX.DL.Logger logger = null;

            if (mctrl.LoggerManager.LoggerSourceIsDevice)

            {

                logger = mctrl.LoggerManager.GetLogger();

                logger.Control.Display.OnStateMsg = evWriteStateMsg;

                logger.Control.Display.OnErrorMsg = evWriteErrorMsg;

                logger.Control.Display.OnExtMsg = evWriteExtMsg;

                logger.Control.Display.OnProgress = SetProgress;

                logger.Control.Display.OnActivity = ActivityReported;

            }



            NORDELIX.DL.Logger imodem = null;

            if (mctrl.LoggerManager.ModemSourceIsDevice)

            {

                imodem = mctrl.LoggerManager.GetModem();

                imodem.Control.Display.OnStateMsg = evWriteStateMsg;

                imodem.Control.Display.OnErrorMsg = evWriteErrorMsg;

                imodem.Control.Display.OnExtMsg = evWriteExtMsg;

                imodem.Control.Display.OnProgress = SetProgress;

                imodem.Control.Display.OnActivity = ActivityReported;

            }



            System.Threading.Tasks.Task.Factory.StartNew(() =>

            {

                if (logger != null)

                {

                    if (mctrl.LoggerManager.Reconnect(logger))

                    {

                        evWriteStateMsg(Localization.Text(IDS.Ok));

                        evWriteStateMsg(logger.DevName);

                    }

                    else

                    {

                        evWriteErrorMsg(Localization.Text(IDS.Fehlertitel));

                        result = ProgPageResult.Error;

                        if (imodem != null)

                        {

                            errormsg += Localization.Text(IDS.Datenlogger);

                        }

                    }

                }

                if (imodem != null)

                {

                    if (logger != null)

                    {

                        NORDELIX.Sys.Core.Delay(1000);

                    }

                    if (mctrl.LoggerManager.Reconnect(imodem))

                    {

                        evWriteStateMsg(Localization.Text(IDS.Ok));

                        evWriteStateMsg(imodem.DevName);

                    }

                    else

                    {

                        evWriteErrorMsg(Localization.Text(IDS.Fehlertitel) );

                        result = ProgPageResult.Error;

                        if (logger != null)

                        {

                            if (!string.IsNullOrEmpty(errormsg)) { errormsg += "/"; }

                            errormsg += Localization.Text(IDS.Datenlogger) ;

                        }

                    }

                }

                // The task's lambda captures result and errormsg and changes them, so they hold
                // the final outcome here. ClosePage marshals the close to the main thread. After
                // Stop the page was already closed with Abort.
                if (!searchStopped)
                    ClosePage(result,errormsg);

            });

        }



    }



}

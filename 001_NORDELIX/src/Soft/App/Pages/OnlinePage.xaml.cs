/*
 * Shows live measurement values from a logger device as a grid of tiles ("plates"), either for one
 * chosen channel or for every channel flagged to show, with an optional clock tile. The
 * constructor fills the refresh-interval picker and the plate list. OnAppearing hooks the logger's
 * display messages, pings the device, does a first read and starts the timer, whose ticks call
 * ReadOnlineValues; that reads on a background task and hands the record to ShowOnlineValues on
 * the main thread. Every settings change (mode, clock tile, column count, channel choice) runs
 * BuildPlates, then UpdatePlateSize, then ReadOnlineValues, because the layout is built from
 * whatever is in plates at that moment. The readingTask and setzeroTask fields are shared between
 * these paths so that reads never overlap each other or a zeroing run.
 */
using NORDELIX.DL;
using NORDELIX.DL.Evaluation;
using NORDELIX.DL.Evaluation.Channels;
using NORDELIX.Sys;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORDELIX.Soft.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnlinePage : ContentPage
    {
        /// <summary>
        /// Shared MainControl instance that supplies the settings, the logger manager and the
        /// current-page tracking used throughout the page.
        /// </summary>
        readonly MainControl mctrl;
        readonly ProgPageID pageid;
        readonly EventHandler<PageClosedEventArgs> onClosed;
        /// <summary>
        /// One entry per tile: Number 0 is the clock tile, a positive Number is a channel number;
        /// list order is the order in which tiles fill the grid row by row.
        /// </summary>
        readonly System.Collections.ObjectModel.ObservableCollection<OnlineEvalData> plates;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so its handler only starts
        /// a read and never touches controls directly.
        /// </summary>
        readonly System.Timers.Timer onlineTimer;
        readonly Intervals intervals;
        readonly DL.Logger logger;
        readonly Assistant assistant;
        /// <summary>
        /// Last background read; a new read starts only once this one has completed, so ticks that
        /// arrive during a slow read are dropped, not queued.
        /// </summary>
        Task readingTask;
        /// <summary>
        /// Last size handled by OnSizeAllocated; starting at -1 makes the first real size always
        /// trigger a layout.
        /// </summary>
        double curwidth, curheight;
        /// <summary>
        /// Upper bound on plate columns; the add-column button is hidden once the stored count
        /// reaches it.
        /// </summary>
        const int maxcols = 6;
        /// <summary>
        /// Kept after the selection page opens so SelectPageClosed can read the Selected flags the
        /// user edited.
        /// </summary>
        SelectChannelArgs selected;
        /// <summary>
        /// While a zeroing run is in progress, ordinary reads are skipped unless forced.
        /// </summary>
        Task setzeroTask;

        public OnlinePage(
            EventHandler<PageClosedEventArgs> AOnClosed
        )
        {
            curwidth = -1;
            curheight = -1;
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Adds AppCore.PageTopPadding to the XAML top padding and keeps the other three sides
            // as they are.
            Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);
            mctrl = MainControl.GetInstance();
            BackgroundColor = AppColor.Background;
            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            gridPlates.BackgroundColor = BackgroundColor;
            pickerInterval.BackgroundColor = AppColor.PagePicker;
            pickerInterval.TextColor = AppColor.PagePickerText;
            labelStart.TextColor = AppColor.EditText;

            pageid = ProgPageID.Online;
            onClosed = AOnClosed;

            // Six refresh choices of 1, 2, 3, 5, 10 and 15 seconds; their order is the picker's
            // index order, which PickerInterval_SelectedIndexChanged relies on.
            Intervals intervals = new Intervals();
            intervals.Add(new Interval() { Ticks = Intervals.Second.Ticks });
            intervals.Add(new Interval() { Ticks = 2 * Intervals.Second.Ticks });
            intervals.Add(new Interval() { Ticks = 3 * Intervals.Second.Ticks });
            intervals.Add(new Interval() { Ticks = 5 * Intervals.Second.Ticks });
            intervals.Add(new Interval() { Ticks = 10 * Intervals.Second.Ticks });
            intervals.Add(new Interval() { Ticks = 15 * Intervals.Second.Ticks });
            this.intervals = intervals;

            pickerInterval.Items.Clear();
            for (int i = 0; i < this.intervals.Count; i++)
            {
                pickerInterval.Items.Add(intervals[i].AsString(true));
            }
            // Preselects the stored interval by searching the list from index 0.
            pickerInterval.SelectedIndex = intervals.IndexOf(mctrl.Settings.OnlineInterval, 0);
            // The handler is attached only after the initial SelectedIndex is set, so that
            // assignment does not write the setting back or touch onlineTimer, which is created
            // further down.
            pickerInterval.SelectedIndexChanged += PickerInterval_SelectedIndexChanged;
            // Only the button for switching to the other mode is visible.
            BtnSingleMode.IsVisible = !mctrl.Settings.OnlineSingleMode;
            BtnMultiMode.IsVisible = mctrl.Settings.OnlineSingleMode;

            logger = mctrl.LoggerManager.GetLogger();
            // The assistant holds the channel list and the chosen single channel that every plate,
            // picker and selection step reads.
            assistant = logger.PrepareOnlineMode();

            plates = new System.Collections.ObjectModel.ObservableCollection<OnlineEvalData>();
            // Only fills the list; the grid is laid out later, when OnSizeAllocated reports a
            // size.
            BuildPlates();

            // Created stopped with a placeholder period; OnAppearing sets the real interval from
            // the settings and enables it.
            onlineTimer = new System.Timers.Timer(1000);
            onlineTimer.Elapsed += OnlineTimer_Elapsed;
        }

        protected override void OnAppearing()
        {
            // Runs off the main thread and waits 200 ms before hooking the logger and pinging the
            // device; the control changes and the first read are then posted to the main thread.
            _ = Task.Factory.StartNew(async () =>
            {
                await Task.Delay(200);
                if (logger != null)
                {
                    // Routes the logger's state and error messages to labelStart; extended
                    // messages go through a debug filter first.
                    logger.Control.Display.OnStateMsg = WriteStateMessage;
                    logger.Control.Display.OnErrorMsg = WriteStateMessage;
                    logger.Control.Display.OnExtMsg = WriteExtendendMessage;
                    logger.Device.Ping(true, 2000);
                }
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Replaces the start message with the interval picker once the device has been
                    // pinged.
                    labelStart.IsVisible = false;
                    pickerInterval.IsVisible = true;
                    // One immediate read, so values appear without waiting for the first tick.
                    ReadOnlineValues();
                    Interval interval = mctrl.Settings.OnlineInterval;
                    onlineTimer.Interval = interval.Milliseconds;
                    // The timer runs only when the stored interval is not Intervals.Deactivated.
                    onlineTimer.Enabled = (interval != Intervals.Deactivated);
                });
            });
        }

        /// <summary>
        /// Display callbacks can arrive on any thread, and the label may only be changed on the
        /// main thread, so off-thread calls are posted there.
        /// </summary>
        void WriteStateMessage(string AMsg)
        {
            if (MainThread.IsMainThread)
            {
                labelStart.Text = AMsg;
            }
            else MainThread.BeginInvokeOnMainThread(() =>
            {
                labelStart.Text = AMsg;
            });
        }

        void WriteExtendendMessage(ExtendedDisplayMessage AMsg)
        {
            // Debug messages reach the label only when the Debugmode setting is on; all others
            // always do.
            if (!AMsg.IsDebugMsg || mctrl.Settings.Debugmode) WriteStateMessage(AMsg.Text);
        }

        /// <summary>
        /// Saves the assistant's parameters, ignoring any failure so the page still closes, then
        /// stops the timer, cancels the logger manager and reports OK to the owner.
        /// </summary>
        void BtnBackPressed(object sender, EventArgs e)
        {
            try
            {
                logger.Storages.Evaluation.SaveParameters(assistant);
            }
            catch { }
            onlineTimer.Enabled = false;
            mctrl.LoggerManager.Cancel();
            if (onClosed != null) onClosed(this, new PageClosedEventArgs() { PageID = pageid, Result = ProgPageResult.OK });
        }

        void PickerInterval_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The picker index maps straight into intervals because the items were added in that
            // order; the choice is stored in the settings at once.
            Interval interval = intervals.TryGetItem(pickerInterval.SelectedIndex);
            mctrl.Settings.OnlineInterval = interval;
            onlineTimer.Enabled = (interval != Intervals.Deactivated);
            onlineTimer.Interval = interval.Milliseconds;
        }

        void OnlineTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ReadOnlineValues();
        }

        /// <summary>
        /// A read is skipped while zeroing runs unless force is set, and always skipped while an
        /// earlier read is still running. The device read happens on the thread pool; a null record
        /// leaves the tiles unchanged, and a valid one is shown on the main thread. force exists
        /// for BtnSetZeroPressed, which asks for a read from inside setzeroTask, before that task
        /// has completed.
        /// </summary>
        void ReadOnlineValues(bool force = false)
        {
            if (force || setzeroTask == null || setzeroTask.IsCompleted)
            {
                if (readingTask == null || readingTask.IsCompleted)
                {
                    readingTask = Task.Factory.StartNew(() =>
                    {
                        MeasRecord measrec = logger.Device.ReadOnlineValues();
                        if (measrec != null)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                ShowOnlineValues(measrec);
                            });
                        }
                    });
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Layout is rebuilt only when the size actually changes, because OnSizeAllocated can
            // repeat with the same values.
            if (width != curwidth || height != curheight)
            {
                curwidth = width;
                curheight = height;
                UpdatePlateSize();
            }
        }

        /// <summary>
        /// True only when the logger supports PropID.SetToZero and the chosen single channel exists
        /// and allows zeroing.
        /// </summary>
        bool SetToZeroAllowed
        {
            get
            {
                if (logger != null && logger.Enabled(PropID.SetToZero))
                {
                    Channel channel = assistant.Channels.FindChannel(assistant.SelectedSingleOnlineChannel);
                    return(channel != null && channel.SetToZeroAllowed);
                }
                return(false);
            }
        }

        /// <summary>
        /// Rebuilds the tile list from the settings, starting with a clock tile when that mode
        /// shows time. Single mode adds only the channel whose ID equals
        /// SelectedSingleOnlineChannel, so no channel tile appears if none matches; multi mode adds
        /// every channel with Online.Show, in channel-list order.
        /// </summary>
        void BuildPlates()
        {
            plates.Clear();
            if (mctrl.Settings.OnlineSingleMode)
            {
                if (mctrl.Settings.OnlineSingleShowTime)
                {
                    plates.Add(new OnlineEvalData()
                    {
                        Number = 0,
                        Title = Localization.Text(IDS.Zeit, true),
                        Detail = DateTime.Now.ToString("T")
                    });
                }
                for (int i = 0; i < assistant.Channels.Count; i++)
                {
                    if (assistant.Channels[i].ID.Equals(assistant.SelectedSingleOnlineChannel))
                    {
                        plates.Add(new OnlineEvalData()
                        {
                            Number = assistant.Channels[i].ID.Number,
                            Title = assistant.Channels[i].NameAndUnit("")
                        });
                    }
                }
            }
            else
            {
                if (mctrl.Settings.OnlineMultiShowTime)
                {
                    plates.Add(new OnlineEvalData()
                    {
                        Number = 0,
                        Title = Localization.Text(IDS.Zeit, true),
                        Detail = DateTime.Now.ToString("T")
                    });
                }
                for (int i = 0; i < assistant.Channels.Count; i++)
                {
                    if (assistant.Channels[i].Online.Show)
                    {
                        plates.Add(new OnlineEvalData()
                        {
                            Number = assistant.Channels[i].ID.Number,
                            Title = assistant.Channels[i].NameAndUnit("")
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole layout on each call: clears the outer grid, creates fresh buttons and
        /// handlers, places the button bar for the current case, then builds a new inner grid sized
        /// for plates and places it in the remaining cell.
        /// </summary>
        void UpdatePlateSize()
        {
            gridPlates.Children.Clear();
            gridPlates.ColumnDefinitions.Clear();
            gridPlates.RowDefinitions.Clear();

            bool singlemode = mctrl.Settings.OnlineSingleMode;
            double width = this.Width;
            double height = this.Height - pageHeaderToolbar.Height;
            // Landscape is only considered in multi mode; single mode always uses the top-row
            // layout.
            bool landscape = !singlemode && (width > height);
            bool showdate = true;
            bool showsetzero = singlemode && SetToZeroAllowed;
            // The column buttons are shown only in multi mode, from the current orientation's
            // stored count: with 6 columns the add button is hidden, with 1 the remove button is
            // hidden.
            bool showinc = !singlemode && (landscape ? mctrl.Settings.OnlineColsLandscape < maxcols : mctrl.Settings.OnlineColsPortrait < maxcols);
            bool showdec = !singlemode && (landscape ? mctrl.Settings.OnlineColsLandscape > 1 : mctrl.Settings.OnlineColsPortrait > 1);

            Button btnSetZero = new Button()
            {
                ImageSource = "SetZero32.png",
                BackgroundColor = Color.Transparent
            }; btnSetZero.Clicked += BtnSetZeroPressed;
            Button btnShowDate = new Button()
            {
                ImageSource = "Clock32.png",
                BackgroundColor = Color.Transparent
            }; btnShowDate.Clicked += BtnShowTimePressed;
            Button btnSelect = new Button()
            {
                ImageSource = "Channels32.png",
                BackgroundColor = Color.Transparent
            }; btnSelect.Clicked += BtnSelectPressed;
            Button btnColsInc = new Button()
            {
                ImageSource = "ColsInc32.png",
                BackgroundColor = Color.Transparent
            }; btnColsInc.Clicked += BtnColsIncPressed;
            Button btnColsDec = new Button()
            {
                ImageSource = "ColsDec32.png",
                BackgroundColor = Color.Transparent
            }; btnColsDec.Clicked += BtnColsDecPressed;

            // Single mode: columns of 52, star, 52 and 52 over rows of 52 and star; the channel
            // picker goes in column 1, the clock in column 2 and set-to-zero in column 3 when
            // allowed, leaving column 0 empty.
            if (singlemode)
            {
                gridPlates.ColumnDefinitions.Add(new ColumnDefinition() { Width = 52 });
                gridPlates.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                gridPlates.ColumnDefinitions.Add(new ColumnDefinition() { Width = 52 });
                gridPlates.ColumnDefinitions.Add(new ColumnDefinition() { Width = 52 });
                gridPlates.RowDefinitions.Add(new RowDefinition() { Height = 52 });
                gridPlates.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
                Picker cb = new Picker()
                {
                    Margin = new Thickness(10, 5)
                };
                for (int i = 0; i < assistant.Channels.Count; i++)
                {
                    // Items follow assistant.Channels order, so a picker index is also a channel
                    // index, which PickerChannel_SelectedIndexChanged relies on; SelectedIndex is
                    // set before the handler is attached, so no change event fires here.
                    cb.Items.Add((assistant.Channels[i].ID.Number).ToString() + ": " + assistant.Channels[i].NameAndUnit(""));
                    if (assistant.Channels[i].ID.Number == assistant.SelectedSingleOnlineChannel.Number)
                        cb.SelectedIndex = i;
                }
                cb.SelectedIndexChanged += PickerChannel_SelectedIndexChanged;
                gridPlates.Children.Add(cb, 1, 0);
                gridPlates.Children.Add(btnShowDate, 2, 0);
                if (showsetzero)
                    gridPlates.Children.Add(btnSetZero, 3, 0);
            }
            else if (landscape)
            {
                // Landscape multi mode: a star column for the plates and a 52-wide column holding
                // a vertical button stack, with one 52-high row per button and a final star row.
                // With both column buttons shown, the rows are select, clock, add, remove and
                // star, five in all.
                gridPlates.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                gridPlates.ColumnDefinitions.Add(new ColumnDefinition() { Width = 52 });
                int btnrowindex = 0;
                gridPlates.RowDefinitions.Add(new RowDefinition() { Height = 52 });
                gridPlates.Children.Add(btnSelect, 1, btnrowindex++);
                if (showdate)
                {
                    gridPlates.RowDefinitions.Add(new RowDefinition() { Height = 52 });
                    gridPlates.Children.Add(btnShowDate, 1, btnrowindex++);
                }
                if (showinc)
                {
                    gridPlates.RowDefinitions.Add(new RowDefinition() { Height = 52 });
                    gridPlates.Children.Add(btnColsInc, 1, btnrowindex++);
                }
                if (showdec)
                {
                    gridPlates.RowDefinitions.Add(new RowDefinition() { Height = 52 });
                    gridPlates.Children.Add(btnColsDec, 1, btnrowindex++);
                }
                if (showsetzero)
                {
                    gridPlates.RowDefinitions.Add(new RowDefinition() { Height = 52 });
                    gridPlates.Children.Add(btnSetZero, 1, btnrowindex);
                }
                gridPlates.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            }
            else
            {
                // Portrait multi mode: a 52-high button row above a star row; column 0 is a star
                // spacer, buttons fill columns from 1 rightwards, and select always comes last.
                gridPlates.RowDefinitions.Add(new RowDefinition() { Height = 52 });
                gridPlates.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
                int colindex = 1;
                gridPlates.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                if (showdate)
                {
                    gridPlates.ColumnDefinitions.Add(new ColumnDefinition() { Width = 52 });
                    gridPlates.Children.Add(btnShowDate, colindex++, 0);
                }
                if (showinc)
                {
                    gridPlates.ColumnDefinitions.Add(new ColumnDefinition() { Width = 52 });
                    gridPlates.Children.Add(btnColsInc, colindex++, 0);
                }
                if (showdec)
                {
                    gridPlates.ColumnDefinitions.Add(new ColumnDefinition() { Width = 52 });
                    gridPlates.Children.Add(btnColsDec, colindex++, 0);
                }
                if (showsetzero)
                {
                    gridPlates.ColumnDefinitions.Add(new ColumnDefinition() { Width = 52 });
                    gridPlates.Children.Add(btnSetZero, colindex++, 0);
                }
                gridPlates.ColumnDefinitions.Add(new ColumnDefinition() { Width = 52 });
                gridPlates.Children.Add(btnSelect, colindex, 0);
            }

            // Single mode always uses one column; multi mode uses the stored count for the current
            // orientation, capped at maxcols.
            int plateColumns = 1;
            if (!singlemode)
            {
                plateColumns = landscape ? mctrl.Settings.OnlineColsLandscape : mctrl.Settings.OnlineColsPortrait;
                if (plateColumns < 0) plateColumns = 1;
                if (plateColumns > maxcols) plateColumns = maxcols;
            }

            // Rows are rounded up: 7 plates in 3 columns give 2 full rows plus 1 more, so 3 rows.
            int plateRows = plates.Count / plateColumns;
            if ((plates.Count % plateColumns) != 0) plateRows++;

            // Removes the 52 px taken by the button column in landscape or by the button row
            // otherwise. Portrait example: a 400 x 700 page with a 60 px toolbar leaves 640, minus
            // 52 is 588; with 2 columns and 3 rows a plate is 200 wide and 588 / 3 - 20 = 176
            // high.
            if (landscape) width = width - 52;
            else height = height - 52;

            double plateWidth = width / plateColumns;
            double plateHeight = (height / plateRows) - 20;

            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            for (int i = 0; i < plateColumns; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = plateWidth });
            }
            for (int i = 0; i < plateRows; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition() { Height = plateHeight });
            }
            int rowindex = 0;
            int columnindex = 0;
            // Tiles fill left to right, wrapping to the next row after plateColumns tiles.
            foreach (OnlineEvalData plate in plates)
            {
                grid.Children.Add(plate.GetLayout(plateWidth, plateHeight, singlemode), columnindex, rowindex);
                columnindex++;
                if (columnindex >= plateColumns)
                {
                    rowindex++;
                    columnindex = 0;
                }
            }

            // In landscape the plate grid sits in column 0 across all button rows; otherwise,
            // single mode included, it sits in row 1 across all columns.
            if (landscape)
            {
                gridPlates.Children.Add(grid, 0, 1, 0, gridPlates.RowDefinitions.Count);
            }
            else
            {
                gridPlates.Children.Add(grid, 0, gridPlates.ColumnDefinitions.Count, 1, 2);
            }

            grid.WidthRequest = width;
            grid.HeightRequest = height;
        }

        /// <summary>
        /// The clock tile gets the current time; a channel tile looks up the channel with the same
        /// number and formats the record value at that channel's index, so record values are taken
        /// by position in assistant.Channels. A channel tile shows "-" when no channel matches or
        /// the text is empty; tiles with a negative Number get an empty detail.
        /// </summary>
        void ShowOnlineValues(MeasRecord AMeasRecord)
        {
            foreach (OnlineEvalData plate in plates)
            {
                string title = plate.Title;
                plate.Title = title;
                string detail = "";
                if (plate.Number == 0)
                {
                    detail = DateTime.Now.ToString("T");
                }
                else if (plate.Number > 0)
                {
                    detail = "-";
                    for (int i = 0; i < assistant.Channels.Count; i++)
                    {
                        if (assistant.Channels[i].ID.Number == plate.Number)
                        {
                            double val = AMeasRecord.GetVal(i);
                            detail = assistant.Channels[i].ValToText(val);
                        }
                    }
                    if (detail == "") detail = "-";
                }
                plate.Detail = detail;
            }
        }

        /// <summary>
        /// Builds the selection list from channels visible in Mode.Online: single-select with the
        /// current channel marked in single mode, multi-select marked by Online.Show otherwise. The
        /// page is opened only while this page is the current one, which keeps repeated presses
        /// from stacking pages, and the timer is stopped meanwhile; UpdatePlates turns it back on.
        /// </summary>
        void BtnSelectPressed(object sender, EventArgs e)
        {
            if (mctrl.Settings.OnlineSingleMode)
            {
                selected = new SelectChannelArgs()
                {
                    Title = Localization.Text(IDS.Kanal, true),
                    OnClosed = SelectPageClosed,
                    MultiSelect = false
                };
            }
            else
            {
                selected = new SelectChannelArgs()
                {
                    Title = Localization.Text(IDS.Kanaele, true),
                    OnClosed = SelectPageClosed,
                    MultiSelect = true
                };
            }
            for (int i = 0; i < assistant.Channels.Count; i++)
            {
                Channel channel = assistant.Channels[i];
                if (channel.IsVisibleForUser(Mode.Online))
                {
                    SelectChannelData channeldata = new SelectChannelData()
                    {
                        Number = channel.ID.Number,
                        Title = channel.ID.Number.ToString() + ": " + channel.NameAndUnit(""),
                        Selected = selected.MultiSelect ? channel.Online.Show : channel.ID.Equals(assistant.SelectedSingleOnlineChannel)
                    };
                    selected.Channels.Add(channeldata);
                }
            }
            if (mctrl.Pages.Current == pageid)
            {
                onlineTimer.Enabled = false;
                mctrl.Pages.Current = ProgPageID.SelectChannels;
                SelectChannelPage page = new SelectChannelPage(selected);
                Navigation.PushModalAsync(page, true);
            }
        }

        /// <summary>
        /// Restores this page as current whatever the result; the edited selection is applied only
        /// on OK, on the main thread.
        /// </summary>
        void SelectPageClosed(object sender, PageClosedEventArgs e)
        {
            mctrl.Pages.Current = pageid;
            if (e.Result == ProgPageResult.OK && selected != null)
            {
                if (MainThread.IsMainThread)
                {
                    UpdatePlates(selected.Channels);
                }
                else MainThread.BeginInvokeOnMainThread(() =>
                {
                    UpdatePlates(selected.Channels);
                });
            }
        }

        /// <summary>
        /// In single mode each selected entry sets the chosen channel, so if several are flagged
        /// the last match wins. In multi mode each listed entry copies its flag to Online.Show, and
        /// unlisted channels keep theirs. Then the channels are saved, the layout is rebuilt,
        /// values are read and the timer is restarted from the stored interval.
        /// </summary>
        void UpdatePlates(System.Collections.ObjectModel.ObservableCollection<SelectChannelData> Selected)
        {
            if (mctrl.Settings.OnlineSingleMode)
            {
                foreach (SelectChannelData channeldata in Selected)
                {
                    if (channeldata.Selected)
                    {
                        for (int i = 0; i < assistant.Channels.Count; i++)
                        {
                            if (assistant.Channels[i].ID.Number == channeldata.Number)
                                assistant.SelectedSingleOnlineChannel = assistant.Channels[i].ID;
                        }
                    }
                }
            }
            else
            {
                foreach (SelectChannelData channeldata in Selected)
                {
                    for (int i = 0; i < assistant.Channels.Count; i++)
                    {
                        if (assistant.Channels[i].ID.Number == channeldata.Number)
                            assistant.Channels[i].Online.Show = channeldata.Selected;
                    }
                }
            }
            logger.Storages.Evaluation.SaveChannels(assistant.Channels);
            BuildPlates();
            UpdatePlateSize();
            ReadOnlineValues();
            Interval interval = mctrl.Settings.OnlineInterval;
            onlineTimer.Interval = interval.Milliseconds;
            onlineTimer.Enabled = (interval != Intervals.Deactivated);
        }

        void PickerChannel_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = ((Picker)sender).SelectedIndex;
            // The picker was built in channel-list order, so the index selects the channel
            // directly; an index out of range clears the choice to ID.EmptyID and counts as a
            // change.
            Channel channel = index >= 0 && index < assistant.Channels.Count
                ? assistant.Channels[index]
                : null;
            bool changed;
            if (channel == null)
            {
                changed = true;
                assistant.SelectedSingleOnlineChannel = ID.EmptyID;
            }
            else
            {
                changed = !assistant.SelectedSingleOnlineChannel.Equals(channel.ID);
                assistant.SelectedSingleOnlineChannel = channel.ID;
            }
            // Rebuilding also recreates this picker, so it is done only on a real change.
            if (changed)
            {
                BuildPlates();
                UpdatePlateSize();
                ReadOnlineValues();
            }
        }

        /// <summary>
        /// Flips between single and multi mode, swaps the visible mode button and rebuilds for the
        /// new mode.
        /// </summary>
        void BtnModePressed(object sender, EventArgs e)
        {
            mctrl.Settings.OnlineSingleMode = !mctrl.Settings.OnlineSingleMode;
            BtnSingleMode.IsVisible = !mctrl.Settings.OnlineSingleMode;
            BtnMultiMode.IsVisible = mctrl.Settings.OnlineSingleMode;
            BuildPlates();
            UpdatePlateSize();
            ReadOnlineValues();
        }

        /// <summary>
        /// Toggles the clock tile only for the mode now showing; each mode keeps its own setting.
        /// </summary>
        void BtnShowTimePressed(object sender, EventArgs e)
        {
            if (mctrl.Settings.OnlineSingleMode)
            {
                mctrl.Settings.OnlineSingleShowTime = !mctrl.Settings.OnlineSingleShowTime;
            }
            else
            {
                mctrl.Settings.OnlineMultiShowTime = !mctrl.Settings.OnlineMultiShowTime;
            }
            BuildPlates();
            UpdatePlateSize();
            ReadOnlineValues();
        }

        void BtnColsIncPressed(object sender, EventArgs e)
        {
            UpdateColumns(1);
        }

        void BtnColsDecPressed(object sender, EventArgs e)
        {
            UpdateColumns(-1);
        }

        /// <summary>
        /// direction is +1 or -1 and applies to the orientation the page is in now, capped at
        /// maxcols. The setting is written and the layout rebuilt only when the value changes: in
        /// landscape at 6 columns, +1 gives 7, which caps back to 6, so nothing happens.
        /// </summary>
        void UpdateColumns(int direction)
        {
            double width = this.Width;
            double height = this.Height - pageHeaderToolbar.Height;
            bool landscape = width > height;
            int cols;
            bool changed = false;
            if (landscape)
            {
                cols = mctrl.Settings.OnlineColsLandscape + direction;
                if (cols < 0) cols = 1;
                if (cols > maxcols) cols = maxcols;
                if (cols != mctrl.Settings.OnlineColsLandscape)
                {
                    mctrl.Settings.OnlineColsLandscape = cols;
                    changed = true;
                }
            }
            else
            {
                cols = mctrl.Settings.OnlineColsPortrait + direction;
                if (cols < 0) cols = 1;
                if (cols > maxcols) cols = maxcols;
                if (cols != mctrl.Settings.OnlineColsPortrait)
                {
                    mctrl.Settings.OnlineColsPortrait = cols;
                    changed = true;
                }
            }
            if (changed)
            {
                BuildPlates();
                UpdatePlateSize();
                ReadOnlineValues();
            }
        }

        /// <summary>
        /// Zeroes the chosen single channel on the device, which is addressed by NumberInDevice
        /// rather than ID.Number. Only one run at a time is started, so presses during a run are
        /// ignored. When SetChannelToZero returns, a forced read is posted so the new values show
        /// even though setzeroTask has not yet completed.
        /// </summary>
        void BtnSetZeroPressed(object sender, EventArgs e)
        {
            if (logger != null)
            {
                Channel channel = assistant.Channels.FindChannel(assistant.SelectedSingleOnlineChannel);
                if (channel != null)
                {
                    int chno = channel.NumberInDevice;
                    if (setzeroTask == null || setzeroTask.IsCompleted)
                    {
                        setzeroTask = Task.Factory.StartNew(() =>
                        {
                            logger.Device.SetChannelToZero(chno);
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                ReadOnlineValues(true);
                            });
                        });
                    }
                }
            }
        }
    }
}

/*
 * Lets the user choose the time range, transfer speed and memory source for reading stored data
 * from the current logger, then hands the choice back. The constructor fills the controls from the
 * logger's recorded data start, its stored read baud and the saved memory-source setting. It shows
 * the memory choice as nothing, a single toggle or a picker, depending on how many sources the
 * logger supports. Each button ends in Close, which builds the result, writes the chosen baud and
 * memory source back to the logger control and settings, and then calls the closing handler or
 * pops the modal page. Close depends on the memtypes list built in the constructor, whose order
 * matches the memory picker's items.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NORDELIX.DL;
using NORDELIX.Sys;

#pragma warning disable CA1416

namespace NORDELIX.Soft.App.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadDataPage : ContentPage {
        #region Private Fields
        /// <summary>
        /// Shared instance fetched in the constructor; Close uses it to store the memory setting
        /// and to create the log files.
        /// </summary>
        private MainControl mctrl;
        /// <summary>
        /// Called by Close with the result; when it is null, the page pops itself from the modal
        /// stack instead.
        /// </summary>
        private EventHandler<ReadDataOptionsEventArgs> onClosed;
        private DL.Logger logger;
        /// <summary>
        /// Picker item i is built from entry i here, so a picker index maps straight back to a
        /// speed through GetBaud.
        /// </summary>
        private DL.ReadData.Speeds speeds;
        /// <summary>
        /// Memory sources offered, with Standard always first; its Count picks the layout in the
        /// constructor and the mapping in Close.
        /// </summary>
        private List<DL.ReadData.MemorySource> memtypes;
        #endregion

        #region Public Constructor
        /// <summary>
        /// AOnClosed may be null, in which case Close navigates back itself.
        /// </summary>
        public ReadDataPage(EventHandler<ReadDataOptionsEventArgs> AOnClosed) : base() {
            // Disable native navigation bar
            NavigationPage.SetHasNavigationBar(this, false);

            // Initialize design
            InitializeComponent();

            // Adjust top inset
            Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);

            // Data
            mctrl = MainControl.GetInstance();
            // This logger supplies the device's data start, the baud settings and the feature
            // checks used below and in Close.
            logger = mctrl.LoggerManager.GetLogger();

            // Page colors
            BackgroundColor = AppColor.Background;
            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;

            // Read event handler
            onClosed = AOnClosed;

            // Baud speeds
            speeds = new DL.ReadData.Speeds(true);

            // Initialize page header
            lHeader.TextColor = AppColor.PageToolbarText;
            lHeader.Text = Localization.Text(IDS.Auslesen);

            // Initialize From
            labelFrom.TextColor = AppColor.StaticText;
            labelFrom.FontSize = AppCore.DefaultFontSize;
            labelFrom.Text = Localization.Text(IDS.Von);
            // Split into date and time of day for the two pickers: a value at 14:30 gives the day
            // at midnight and a TimeSpan of 14:30, and Close adds them back together.
            DateTime dt = logger.Device.MeasDataFrom.DateTime;
            dateFrom.Date = dt.Date;
            dateFrom.BackgroundColor = AppColor.EditBackground;
            dateFrom.TextColor = AppColor.EditText;
            timeFrom.Time = dt - dt.Date;
            timeFrom.BackgroundColor = AppColor.EditBackground;
            timeFrom.TextColor = AppColor.EditText;

            // Initialize Until
            labelUntil.TextColor = AppColor.StaticText;
            labelUntil.FontSize = AppCore.DefaultFontSize;
            labelUntil.Text = Localization.Text(IDS.Bis);
            dt = DateTime.Now; // By definition, all data must be read in!
            dateUntil.Date = dt.Date;
            dateUntil.BackgroundColor = AppColor.EditBackground;
            dateUntil.TextColor = AppColor.EditText;
            timeUntil.Time = dt - dt.Date;
            timeUntil.BackgroundColor = AppColor.EditBackground;
            timeUntil.TextColor = AppColor.EditText;

            // Initialize Baud
            labelBaud.TextColor = AppColor.StaticText;
            labelBaud.FontSize = AppCore.DefaultFontSize;
            labelBaud.Text = Localization.Text(IDS.Geschwindigkeit);
            // The baud label and picker are shown only when the speed can be changed; otherwise
            // Close sends 0.
            labelBaud.IsVisible = logger.Control.BaudIsVariable;
            pickerBaud.BackgroundColor = AppColor.EditBackground;
            pickerBaud.TextColor = AppColor.EditText;
            for (int i = 0; i < speeds.Count; i++) pickerBaud.Items.Add(speeds[i].Description);
            // Cleared first so a hidden picker keeps no selection; a visible one then preselects
            // the stored read baud.
            pickerBaud.SelectedIndex = -1;
            pickerBaud.IsVisible = logger.Control.BaudIsVariable;
            if (pickerBaud.IsVisible) pickerBaud.SelectedIndex = speeds.FindIndex(logger.Control.ReadDataBaud);

            // Initialize Memory
            labelMemory.TextColor = AppColor.StaticText;
            labelMemory.FontSize = AppCore.DefaultFontSize;
            pickerMemory.BackgroundColor = AppColor.EditBackground;
            pickerMemory.TextColor = AppColor.EditText;
            // Memory source definitions
            memtypes = new List<DL.ReadData.MemorySource>();
            // Main memory
            memtypes.Add(DL.ReadData.MemorySource.Standard);
            // GPS Position memory
            if (logger.Enabled(PropID.GPS)) memtypes.Add(DL.ReadData.MemorySource.Position);
            // Minute memory
            if (logger.Enabled(PropID.XMemory)) memtypes.Add(DL.ReadData.MemorySource.Minute);
            // Compressed memory
            if (logger.Enabled(PropID.CanReadDataViaXModem)) memtypes.Add(DL.ReadData.MemorySource.Compressed);
            // With only Standard available, every memory control is hidden and Close reports
            // Standard without touching the setting.
            if (memtypes.Count <= 1) {
                // No additional memory types available
                labelMemory.IsVisible = false;
                pickerMemory.IsVisible = false;
                switchMemory.IsVisible = false;
            } else {
                if (memtypes.Count == 2) {
                    // Only 2 memory types: use toggle instead of picker
                    switch (memtypes[1]) {
                        // The label names the one extra source, so the toggle being on means that
                        // source and off means Standard.
                        case DL.ReadData.MemorySource.Position: labelMemory.Text = Localization.Text(IDS.GPS_Position); break;
                        case DL.ReadData.MemorySource.Minute: labelMemory.Text = Localization.Text(IDS.Minutenspeicher); break;
                        case DL.ReadData.MemorySource.Compressed: labelMemory.Text = Localization.Text(IDS.komprimiert); break;
                    }
                    // The toggle starts on only when the saved setting already equals the extra
                    // source.
                    switchMemory.IsToggled = mctrl.Settings.DlReadMemory == memtypes[1];
                    labelMemory.IsVisible = true;
                    pickerMemory.IsVisible = false;
                    switchMemory.IsVisible = true;
                } else {
                    // More than 2 memory types: use picker
                    labelMemory.Text = Localization.Text(IDS.Speicher);
                    // Items are added in memtypes order so that picker index i stands for
                    // memtypes[i].
                    pickerMemory.Items.Clear();
                    for (int i = 0; i < memtypes.Count; i++) {
                        switch (memtypes[i]) {
                            case DL.ReadData.MemorySource.Standard: pickerMemory.Items.Add(Localization.Text(IDS.Hauptspeicher)); break;
                            // Position is offered as main memory together with GPS positions, not
                            // as a separate memory.
                            case DL.ReadData.MemorySource.Position: pickerMemory.Items.Add($"{Localization.Text(IDS.Hauptspeicher)} + {Localization.Text(IDS.GPS_Position)}"); break;
                            case DL.ReadData.MemorySource.Minute: pickerMemory.Items.Add(Localization.Text(IDS.Minutenspeicher)); break;
                            case DL.ReadData.MemorySource.Compressed: pickerMemory.Items.Add(Localization.Text(IDS.komprimiert)); break;
                            default: pickerMemory.Items.Add(Localization.Text(IDS.Speicher) + " - " + memtypes[i].ToString()); break;
                        }
                        // If the saved setting matches no entry, nothing is selected and Close
                        // falls back to Standard.
                        if (memtypes[i] == mctrl.Settings.DlReadMemory) pickerMemory.SelectedIndex = i;
                    }
                    labelMemory.IsVisible = true;
                    pickerMemory.IsVisible = true;
                    switchMemory.IsVisible = false;
                }
            }

            // Initialize Continue button
            btnContinue.TextColor = AppColor.ButtonText;
            btnContinue.BackgroundColor = AppColor.ButtonBackground;
            btnContinue.Text = Localization.Text(IDS.Ok);
            btnContinue.Clicked += BtnContinuePressed;

            // Initialize All Data Button
            btnAllData.TextColor = AppColor.ButtonText;
            btnAllData.BackgroundColor = AppColor.ButtonBackground;
            btnAllData.Text = Localization.Text(IDS.AlleDaten);
            btnAllData.Clicked += BtnAllDataPressed;

            // Initialize New Data Only Button
            btnNewData.TextColor = AppColor.ButtonText;
            btnNewData.BackgroundColor = AppColor.ButtonBackground;
            btnNewData.Text = Localization.Text(IDS.Nur_neue_Daten);
            btnNewData.Clicked += BtnNewDataPressed;

            // Initialize Cancel button
            btnCancel.TextColor = AppColor.ButtonText;
            btnCancel.BackgroundColor = AppColor.ButtonBackground;
            btnCancel.Text = Localization.Text(IDS.Abbrechen);
            btnCancel.Clicked += BtnBackPressed;
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Keeps the first grid row tall enough for the taller of the From and Until stacks. For
        /// example, a label of 20 plus 40 against 20 plus 80 gives a row height of 100.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);

            // Adjust height of first row of settings grid
            if (labelFrom.Height.CompareTo(0) >= 0 && flexFrom.Height.CompareTo(0) >= 0 &&
                labelUntil.Height.CompareTo(0) >= 0 && flexUntil.Height.CompareTo(0) >= 0) {
                double h1 = labelFrom.Height + flexFrom.Height;
                double h2 = labelUntil.Height + flexUntil.Height;
                gridSettings.RowDefinitions[0].Height = Math.Max(h1, h2);
                // Re-lays out the grid so that the new row height takes effect at once.
                gridSettings.ForceLayout();
            }
        }
        #endregion

        #region Event Handlers
        private void BtnBackPressed(object sender, EventArgs e) {
            // Cancel carries no options; the time-range default of Close is not used on this path.
            Close(ProgPageResult.Cancel);
        }

        private void BtnContinuePressed(object sender, EventArgs e) {
            // Range is the only kind that relies on the From and Until values the user entered.
            Close(ProgPageResult.OK, TimeRangeKind.Range);
        }

        private void BtnAllDataPressed(object sender, EventArgs e) {
            Close(ProgPageResult.OK, TimeRangeKind.All);
        }

        private void BtnNewDataPressed(object sender, EventArgs e) {
            Close(ProgPageResult.OK, TimeRangeKind.New);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Builds the event arguments. Options are filled in only for OK, and a cancelled result
        /// reaches the handler with nothing else set.
        /// </summary>
        private void Close(ProgPageResult AResult, TimeRangeKind ATimeRangeKind = TimeRangeKind.All) {
            var args = new ReadDataOptionsEventArgs { Result = AResult };
            if (AResult == ProgPageResult.OK) {
                args.Options.TimeRange.Kind = ATimeRangeKind;
                // The date and time pickers are joined back into one DateTime, the reverse of the
                // split in the constructor.
                args.Options.TimeRange.From.DateTime = dateFrom.Date + timeFrom.Time;
                args.Options.TimeRange.Until.DateTime = dateUntil.Date + timeUntil.Time;
                // Existing data is reset for All and Range and kept only when reading new data.
                args.Options.ResetData = ATimeRangeKind != TimeRangeKind.New;
                if (logger.Control.BaudIsVariable) {
                    // Uses the picker index directly, which works because the picker items follow
                    // the order of speeds.
                    args.Options.Baud = speeds.GetBaud(pickerBaud.SelectedIndex);
                    // Stored so that the next opening of this page preselects the same speed.
                    logger.Control.ReadDataBaud = args.Options.Baud; // Remember last dl speed
                } else {
                    args.Options.Baud = 0; // use current speed
                }
                if (memtypes.Count > 2) {
                    // A missing selection, where SelectedIndex is -1, or any out-of-range index
                    // falls back to Standard.
                    mctrl.Settings.DlReadMemory = (pickerMemory.SelectedIndex >= 0 && pickerMemory.SelectedIndex < memtypes.Count) ? memtypes[pickerMemory.SelectedIndex] : DL.ReadData.MemorySource.Standard;
                } else if (memtypes.Count == 2) {
                    // With exactly two sources, the toggle chooses between the extra source and
                    // Standard.
                    switch (memtypes[1]) {
                        case DL.ReadData.MemorySource.Position: mctrl.Settings.DlReadMemory = switchMemory.IsToggled ? DL.ReadData.MemorySource.Position : DL.ReadData.MemorySource.Standard; break;
                        case DL.ReadData.MemorySource.Minute: mctrl.Settings.DlReadMemory = switchMemory.IsToggled ? DL.ReadData.MemorySource.Minute : DL.ReadData.MemorySource.Standard; break;
                        case DL.ReadData.MemorySource.Compressed: mctrl.Settings.DlReadMemory = switchMemory.IsToggled ? DL.ReadData.MemorySource.Compressed : DL.ReadData.MemorySource.Standard; break;
                        default: mctrl.Settings.DlReadMemory = DL.ReadData.MemorySource.Standard; break;
                    }
                }
                // With a single source, the saved setting is left as it was and Standard is always
                // requested.
                args.Options.Memory = (memtypes.Count > 1) ? mctrl.Settings.DlReadMemory : DL.ReadData.MemorySource.Standard;
                args.Options.ReadDataLog = DL.Settings.ReadDataLog;
                // Log files are created only when read-data logging is on; otherwise both file
                // options stay null.
                args.Options.ValueLogFile = (DL.Settings.ReadDataLog) ? mctrl.CreateValueLogFile() : null;
                args.Options.BlockLogFile = (DL.Settings.ReadDataLog) ? mctrl.CreateBlockLogFile() : null;
            }
            // When a handler is set, the page does not pop itself, and navigation is left to the
            // handler.
            if (onClosed != null) {
                onClosed(this, args);
            } else {
                // The pop is started without being awaited, so Close returns before the page has
                // gone.
                Navigation.PopModalAsync();
            }
        }
        #endregion
    }
}

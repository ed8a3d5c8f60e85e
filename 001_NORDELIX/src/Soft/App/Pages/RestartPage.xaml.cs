/*
 * Shows one logger's current configuration as an editable settings list, walks the user through up
 * to three confirmation dialogs, and on final confirmation reports the changed configuration
 * blocks to the caller. The constructor gets a Configurator from the logger's device, copies its
 * common fields into the private Parameter struct, and builds the list through an EntryAssistant.
 * Every list row is driven by EntryFunction, which creates the cell, sets its caption, decides
 * whether it is visible, and moves values between the cell and either Parameter or the
 * Configurator itself. Pressing continue runs CheckMeasActive, then CheckMeasStart, then
 * CheckRestart. On Ja, ClosePage copies Parameter back into the Configurator, calls Update, and
 * passes the Configuration and SysCfg blocks that differ from the device to the onClosed handler.
 * Channel and sniff rows open child pages that edit the same Configurator, and mctrl.Pages.Current
 * records which of these pages is active.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using NORDELIX.Sys;
using NORDELIX.DL;
using NORDELIX.Cells;
using NORDELIX.Params;


namespace NORDELIX.Soft.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RestartPage : ContentPage
    {
        /// <summary>
        /// Row IDs: each value is cast to int for BuildEntry and cast back in EntryFunction's
        /// switch. BuildEntries adds the rows in declaration order. SniffSettings and SniffLevel
        /// are added only for DeviceClass.N6.
        /// </summary>
        private enum IDXP : int
        {
            ShortText,
            Channels,
            MeasActive,
            StartTime,
            Interval1,
            Interval2,
            Iv2Permanent,
            MemorySavingMode,
            RingMemory,
            ShortAlertSaving,
            BatChange,
            BatDate,
            BatState,
            SniffSettings,
            SniffLevel,
        }
        /// <summary>
        /// Working copy of the fields that both configurator types share. It is a struct held in a
        /// field, so assignments such as parameter.MeasActive = true change the page's copy in
        /// place. The page's own copy only reaches the Configurator through GetParameter.
        /// </summary>
        private struct Parameter
        {
            public string ShortText;
            public string LongText;
            public bool MeasActive;
            public DateTime MeasStart;
            public long Interval1;
            public long Interval2;
            public bool Iv2Permanent;
            public bool MemorySavingMode;
            public bool RingMemory;
            public bool ShortAlertSaving;
        }

        /// <summary>
        /// Shared application controller, used here for the logger manager and for tracking the
        /// current page ID.
        /// </summary>
        private readonly MainControl mctrl;
        /// <summary>
        /// Optional close callback. When it is null, ClosePage pops this modal page itself.
        /// </summary>
        private readonly EventHandler<ParameterisationEventArgs> onClosed;
        private EntryAssistant entries;
        private DL.Logger logger;
        /// <summary>
        /// Configurator returned by PrepareParameterisation. The SetNx/SetN7 and GetNx/GetN7
        /// methods and the sniff rows cast it to the concrete type for the device class, and the
        /// child pages receive this same object.
        /// </summary>
        private Configurator config;
        private readonly ProgPageID pageid;
        /// <summary>
        /// Interval lists offered for intervals 1 and 2. A list's order fixes the picker's row
        /// order, so a selected index maps back to a tick value only through this same list.
        /// </summary>
        private Intervals intervals1;
        private Intervals intervals2;
        private Parameter parameter;

      #region Construction
        /// <summary>
        /// Setup order matters. config must exist before the SetNx/SetN7 copy, and the copy must
        /// finish before SetParams, which pushes values into the cells. entries must be assigned
        /// before BuildEntries, because the Create branches in EntryFunction call methods on
        /// entries.
        /// </summary>
        public RestartPage(EventHandler<ParameterisationEventArgs> AOnClosed)
        {
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Keeps the XAML padding and adds AppCore.PageTopPadding to the top.
            Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);
            mctrl = MainControl.GetInstance();
          // Set app colours
            BackgroundColor = AppColor.Background;
            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            labelHeader.TextColor = AppColor.PageToolbarText;
            listviewSettings.BackgroundColor = AppColor.Background;
            labelDevName.TextColor = AppColor.StaticText;
            datePicker.BackgroundColor = AppColor.EditBackground;
            datePicker.TextColor = AppColor.EditText;
            labelHints.BackgroundColor = AppColor.WarningBackground;
            labelHints.TextColor = AppColor.WarningText;
          // Write members
            onClosed = AOnClosed;
            pageid = ProgPageID.Restart;
            logger = mctrl.LoggerManager.GetLogger();
            // Every later read and write goes through this Configurator. The device is only
            // compared against it in ClosePage.
            config = logger.Device.PrepareParameterisation();
            intervals1 = config.SupportedIntervals(1);
            intervals2 = config.SupportedIntervals(2);
          // Get device configuration -> parameter
            switch ( logger.DevClass )
            {
                case DeviceClass.N5:    SetNxParameter();
                                        break;
                case DeviceClass.N6:    SetNxParameter();
                                        break;
                case DeviceClass.N7:    SetN7Parameter();
                                        break;
            }
          // Set headline
            labelHeader.Text = Localization.Text(IDS.Neustart,true);
            labelDevName.Text = logger.DevName;
          // Setupt config dialog
            entries = new EntryAssistant(pageid)
            {
                CellList = new NordelixCellList(),
                OnEntryFunction = EntryFunction
            };
            // Creates the rows. The list view, navigation and date picker are attached to the
            // assistant afterwards, and then captions and values are filled in.
            BuildEntries();
            entries.ListView = listviewSettings;
            entries.Navigation = Navigation;
            entries.DatePicker = datePicker;
            entries.SetCaptions();
            entries.SetParams();
            // Opens the list ready for editing straight away.
            entries.EditMode = true;
            // Shows the text-length hint at once if the loaded configuration already fails
            // CheckTextLength.
            UpdateInputHints();
        }
      #endregion Construction
//         Methods
      #region Data access
        private  void  SetNxParameter()
        // Values -> parameter
        {
            // The explicit cast throws InvalidCastException if config is not the NX type, so this
            // must only run for N5 and N6.
            DL.NX.Configurator Configurator = (DL.NX.Configurator)config;
            parameter.ShortText        =  Configurator.ShortText;
            parameter.LongText         =  Configurator.LongText;
            parameter.MeasActive       =  Configurator.MeasActive;
            parameter.MeasStart        =  Configurator.MeasStart;
            parameter.Interval1        =  Configurator.Interval1;
            parameter.Interval2        =  Configurator.Interval2;
            parameter.Iv2Permanent     =  Configurator.Iv2Permanent;
            parameter.MemorySavingMode =  Configurator.MemorySavingMode;
            parameter.RingMemory       =  Configurator.RingMemory;
            parameter.ShortAlertSaving =  Configurator.ShortAlertSaving;
        }

        /// <summary>
        /// Reverse of SetNxParameter: writes every Parameter field back into the NX configurator,
        /// overwriting its values.
        /// </summary>
        private  void  GetNxParameter()
        // Parameter -> values
        {
            DL.NX.Configurator Configurator = (DL.NX.Configurator)config;
            Configurator.ShortText         =  parameter.ShortText;
            Configurator.LongText          =  parameter.LongText;
            Configurator.MeasActive        =  parameter.MeasActive;
            Configurator.MeasStart         =  parameter.MeasStart;
            Configurator.Interval1         =  parameter.Interval1;
            Configurator.Interval2         =  parameter.Interval2;
            Configurator.Iv2Permanent      =  parameter.Iv2Permanent;
            Configurator.MemorySavingMode  =  parameter.MemorySavingMode;
            Configurator.RingMemory        =  parameter.RingMemory;
            Configurator.ShortAlertSaving  =  parameter.ShortAlertSaving;
        }

        /// <summary>
        /// Same field copy as SetNxParameter, but for the N7 configurator type.
        /// </summary>
        private  void  SetN7Parameter()
        // Values -> parameter
        {
            DL.N7.Configurator Configurator = (DL.N7.Configurator)config;
            parameter.ShortText        =  Configurator.ShortText;
            parameter.LongText         =  Configurator.LongText;
            parameter.MeasActive       =  Configurator.MeasActive;
            parameter.MeasStart        =  Configurator.MeasStart;
            parameter.Interval1        =  Configurator.Interval1;
            parameter.Interval2        =  Configurator.Interval2;
            parameter.Iv2Permanent     =  Configurator.Iv2Permanent;
            parameter.MemorySavingMode =  Configurator.MemorySavingMode;
            parameter.RingMemory       =  Configurator.RingMemory;
            parameter.ShortAlertSaving =  Configurator.ShortAlertSaving;
        }

        /// <summary>
        /// Reverse of SetN7Parameter for the N7 configurator type.
        /// </summary>
        private  void  GetN7Parameter()
        // Parameter -> values
        {
            DL.N7.Configurator Configurator = (DL.N7.Configurator)config;
            Configurator.ShortText         =  parameter.ShortText;
            Configurator.LongText          =  parameter.LongText;
            Configurator.MeasActive        =  parameter.MeasActive;
            Configurator.MeasStart         =  parameter.MeasStart;
            Configurator.Interval1         =  parameter.Interval1;
            Configurator.Interval2         =  parameter.Interval2;
            Configurator.Iv2Permanent      =  parameter.Iv2Permanent;
            Configurator.MemorySavingMode  =  parameter.MemorySavingMode;
            Configurator.RingMemory        =  parameter.RingMemory;
            Configurator.ShortAlertSaving  =  parameter.ShortAlertSaving;
        }

        /// <summary>
        /// Called from the ShortText Consequence branch and from ClosePage on OK. In both cases the
        /// Configurator must hold the edited values before it is checked or updated. For other
        /// device classes it does nothing.
        /// </summary>
        private  void  GetParameter()
        // Parameter -> values
        {
            switch (logger.DevClass)
            {
                case DeviceClass.N5:    GetNxParameter();
                                        break;
                case DeviceClass.N6:    GetNxParameter();
                                        break;
                case DeviceClass.N7:    GetN7Parameter();
                                        break;
            }
        }
      #endregion Data access

      #region Build config dialog
        /// <summary>
        /// Also called from the BatChange Consequence branch after entries.ResetGroup(), which
        /// rebuilds the whole list so rows whose visibility depends on the battery flag appear or
        /// disappear.
        /// </summary>
        private  void  BuildEntries()
        {
            entries.BuildEntry((int)IDXP.ShortText);
            entries.BuildEntry((int)IDXP.Channels);
            entries.BuildEntry((int)IDXP.MeasActive);
            entries.BuildEntry((int)IDXP.StartTime);
            entries.BuildEntry((int)IDXP.Interval1);
            entries.BuildEntry((int)IDXP.Interval2);
            entries.BuildEntry((int)IDXP.Iv2Permanent);
            entries.BuildEntry((int)IDXP.MemorySavingMode);
            entries.BuildEntry((int)IDXP.RingMemory);
            entries.BuildEntry((int)IDXP.ShortAlertSaving);
            entries.BuildEntry((int)IDXP.BatChange);
            entries.BuildEntry((int)IDXP.BatDate);
            entries.BuildEntry((int)IDXP.BatState);
            // The sniff rows exist only for N6. Their EntryFunction branches cast config to the NX
            // type, so they must not be built for N7.
            if (logger.DevClass == DeviceClass.N6)
            {
                entries.BuildEntry((int)IDXP.SniffSettings);
                entries.BuildEntry((int)IDXP.SniffLevel);
            }
        }
      #endregion Build config dialog

      #region Event handler

#pragma warning disable IDE1006 // Naming Styles
        private void BtnContinuePressed(object sender, EventArgs e)
        {
            // The discard starts the dialog chain without waiting for it, so the button handler
            // returns immediately.
            _ = CheckMeasActive();
        }
#pragma warning restore IDE1006 // Naming Styles

        /// <summary>
        /// Asks only when the measurement state may be changed and is currently off. A dismissed
        /// sheet or Abbrechen stops the chain. Ja switches the measurement on in parameter. Nein
        /// continues with the measurement left off.
        /// </summary>
        private async Task CheckMeasActive()
        {
            bool proceed = true;
            if (config.MeasStateChangeable && !parameter.MeasActive)
            {
                // The argument after the cancel text is null, so the sheet has no destructive
                // button and offers only Ja and Nein besides cancel.
                string action = await DisplayActionSheet(Localization.Text(IDS.FrageMessungStarten,true),Localization.Text(IDS.Abbrechen,true),null,Localization.Text(IDS.Ja,true),Localization.Text(IDS.Nein,true));
                if ( (action == null) || (action == Localization.Text(IDS.Abbrechen,true)) )
                {   proceed = false;
                }
                else if ( action == Localization.Text(IDS.Ja,true) )
                {   parameter.MeasActive = true;
                }
            }
            // CheckMeasStart is started without await, so this task completes without waiting for
            // the later dialogs.
            if (proceed)
            {   CheckMeasStart();
            }
        }

        /// <summary>
        /// Asks only when the start time lies in the future. For example, with a start one hour
        /// ahead, Ja keeps that start, Jetzt replaces it with DateTime.Now, and a dismissed sheet
        /// or Abbrechen stops the chain. A start time now or in the past skips the sheet.
        /// </summary>
        private async Task CheckMeasStart()
        {
            bool proceed = true;
            if (DateTime.Compare(parameter.MeasStart, DateTime.Now) > 0)
            {
                // "G" prints the date and the long time in the current culture's format.
                string action = await DisplayActionSheet(Localization.Text(IDS.Messstart,true) + ": " + parameter.MeasStart.ToString("G"), Localization.Text(IDS.Abbrechen,true), null, Localization.Text(IDS.Ja,true), Localization.Text(IDS.Jetzt,true));
                if ( (action == null) || (action == Localization.Text(IDS.Abbrechen,true)) )
                {   proceed = false;
                }
                else if ( action == Localization.Text(IDS.Jetzt,true) )
                {   parameter.MeasStart = DateTime.Now;
                }
            }
            // As in CheckMeasActive, the next step is started without await.
            if (proceed)
            {   CheckRestart();
            }
        }

        /// <summary>
        /// Final confirmation. DisplayAlert returns true for the accept button (Ja). Nein leaves
        /// the page open with nothing written. Any exception from the dialog or the close is caught
        /// and ignored.
        /// </summary>
        private async Task CheckRestart()
        {
          // Wait for warning
            try
            {
                if (await DisplayAlert(Localization.Text(IDS.Neustart,true), Localization.Text(IDS.Neustartwarnung,true),Localization.Text(IDS.Ja,true),Localization.Text(IDS.Nein,true)))
                {
                    // ClosePage touches UI and navigation, so it is marshalled to the main thread
                    // when the await resumed elsewhere.
                    if (MainThread.IsMainThread == true)
                    { ClosePage(ProgPageResult.OK); }
                    else
                    { MainThread.BeginInvokeOnMainThread(() => ClosePage(ProgPageResult.OK)); }
                }
            }
            catch
            {
            }
        }

#pragma warning disable IDE1006 // Naming Styles
        /// <summary>
        /// Back closes with Cancel. Nothing is copied into the Configurator and no changes are
        /// collected.
        /// </summary>
        private void BtnBackPressed(object sender, EventArgs e)
        {
            ClosePage(ProgPageResult.Cancel);
        }
#pragma warning restore IDE1006 // Naming Styles

        /// <summary>
        /// On OK, the Parameter values are copied into the Configurator, Update is called, and the
        /// Configurator is compared against the device. On Cancel, args carries only the result.
        /// </summary>
        private void  ClosePage(ProgPageResult result)
        {
            var args = new ParameterisationEventArgs { Result = result };
            if (result == ProgPageResult.OK)
            {
                // Must run before Update and Compare, otherwise edits held only in parameter would
                // be missing from the comparison.
                GetParameter();
                config.Update();
              // Get changes
                foreach (var changed in config.Compare(logger.Device))
                {
                    // Entries with any other block ID are dropped here, even when they report a
                    // change.
                    switch (changed.ID)
                    {
                        // The blocks this page edits: the configuration (short text, intervals,
                        // memory modes, channels) and, on N6, the system configuration (sniff).
                        // The variables (measurement state and start) go out with the restart.
                        case DL.Parameterisation.ID.Configuration:
                        case DL.Parameterisation.ID.SysCfg:
                            // A block is passed on only if the device supports it and its contents
                            // differ.
                            if ( changed.Available && changed.Changed )
                            {   args.Changes.Add(changed);
                            }
                            break;
                    }
                }
            }
            // With a callback, the callback decides what happens next, including closing the page.
            // Without one, the page removes itself from the modal stack.
            if (onClosed != null)
            { onClosed.Invoke(this, args);
            }
            else
            {
                Navigation.PopModalAsync(true);
            }
        }

        /// <summary>
        /// Opens the channel editor only while this page is recorded as current. A second tap after
        /// Current has switched to ConfigChannels is ignored, so the editor is not pushed twice.
        /// </summary>
        private void EditChannelConfiguration(NordelixCellData cell)
        {
            if (mctrl.Pages.Current == pageid)
            {
                mctrl.Pages.Current = ProgPageID.ConfigChannels;
                // The child page edits the shared config object directly.
                // ChannelConfigurationEdited runs when it finishes.
                var page = new ChannelsConfigPage(config, ChannelConfigurationEdited);
                Navigation.PushModalAsync(page, true);
            }
        }

        /// <summary>
        /// Restores this page as current and refreshes the Channels row from config.Sensorlabel.
        /// The text-length hint is checked again because CheckTextLength works on the config that
        /// the channel page may have changed.
        /// </summary>
        private void ChannelConfigurationEdited(object sender, EventArgs e)
        {
            mctrl.Pages.Current = pageid;
            entries.SetParam((int)IDXP.Channels);
            UpdateInputHints();
        }

        /// <summary>
        /// Opens the sniff editor on the same config object. SniffConfigurationEdited runs when it
        /// returns.
        /// </summary>
        private void EditSniffConfiguration(NordelixCellData cell)
        {
            var page = new SniffPage(config, SniffConfigurationEdited);

            mctrl.Pages.Current = ProgPageID.Sniff;
            Navigation.PushModalAsync(page, true);
        }

        /// <summary>
        /// Marks this page current again and redraws the SniffSettings summary from the updated
        /// config.
        /// </summary>
        private void SniffConfigurationEdited(object sender, EventArgs e)
        {
            mctrl.Pages.Current = pageid;
            entries.SetParam((int)IDXP.SniffSettings);
        }

        /// <summary>
        /// Shows the IDS.Textlaengenhinweis warning when config.CheckTextLength() returns false.
        /// Clearing the text when valid keeps a stale warning from showing later.
        /// </summary>
        private void  UpdateInputHints()
        {
            if (config.CheckTextLength())
            {   labelHints.IsVisible = false;
                labelHints.Text = "";
            }
            else
            {   labelHints.Text = Localization.Text(IDS.Textlaengenhinweis,true);
                labelHints.IsVisible = true;
            }
        }
      #endregion Event hndler

      #region Access value controls
        /// <summary>
        /// Callback for every row and action. It returns the visibility for EFCT.Visible and
        /// equality for EFCT.Compare; for other actions it returns true once it has run.
        /// </summary>
        private bool  EntryFunction(int ID, EFCT FuncId, NordelixCellData cell)
        {
            // Only Create and Visible may be called without a cell. Any other action with a null
            // cell returns false and does nothing, so the cell is never dereferenced while null.
            bool result = ( (FuncId == EFCT.Create) || (FuncId == EFCT.Visible) || (cell != null) );
            if (result)
            {
                DL.NX.Configurator Configurator;
                PropVal value;
                // An action a row does not handle leaves result true. For example, a Visible
                // request for ShortText returns true, so that row is always shown.
                switch ( (IDXP)ID )
                {
                    case IDXP.ShortText:
                        switch (FuncId)
                        {
                            case EFCT.Create:           entries.AddText(ID);
                                                        break;
                            case EFCT.SetCaptions:      cell.Title = Localization.Text(IDS.Kurztext,true);
                                                        break;
                            case EFCT.SetValue:         cell.TextVal = parameter.ShortText;
                                                        break;
                            case EFCT.GetValue:         parameter.ShortText = cell.TextVal;
                                                        break;
                            // Compare returns true when the cell still matches the stored value,
                            // that is, nothing was edited.
                            case EFCT.Compare:          result = ( parameter.ShortText == cell.TextVal );
                                                        break;
                            // Copies every Parameter field into the Configurator right away, so
                            // UpdateInputHints checks the new short text rather than the old one.
                            case EFCT.Consequence:      GetParameter();
                                                        UpdateInputHints();
                                                        break;
                        }
                        break;

                    case IDXP.Channels:
                        switch (FuncId)
                        {
                            // Keeps the created cell so its tap handler can be attached. Selecting
                            // the row opens the channel editor.
                            case EFCT.Create:           cell = entries.AddText(ID);
                                                        cell.OnSelected = EditChannelConfiguration;
                                                        break;
                            case EFCT.SetCaptions:      cell.Title = Localization.Text(IDS.Kanaele,true);
                                                        break;
                            // No GetValue or Compare here. The channel summary is read-only in
                            // this list and changes only through ChannelsConfigPage.
                            case EFCT.SetValue:         cell.TextVal = config.Sensorlabel;
                                                        break;
                        }
                        break;

                    case IDXP.StartTime:
                        switch (FuncId)
                        {
                            case EFCT.Create:           entries.AddDateAndTime(ID);
                                                        break;
                            case EFCT.SetCaptions:      cell.Title = Localization.Text(IDS.Messstart,true);
                                                        break;
                            case EFCT.SetValue:         cell.DateTime = parameter.MeasStart;
                                                        break;
                            case EFCT.GetValue:         parameter.MeasStart = cell.DateTime;
                                                        break;
                            case EFCT.Compare:          result = ( cell.DateTime.CompareTo(parameter.MeasStart) == 0 );
                                                        break;
                        }
                        break;

                    case IDXP.MeasActive:
                        switch (FuncId)
                        {
                            case EFCT.Create:           entries.AddSwitch(ID);
                                                        break;
                            case EFCT.SetCaptions:      cell.Title = Localization.Text(IDS.Messung_ein_aus,true);
                                                        break;
                            case EFCT.SetValue:         cell.IsToogled = parameter.MeasActive;
                                                        break;
                            case EFCT.GetValue:         parameter.MeasActive = cell.IsToogled;
                                                        break;
                            case EFCT.Compare:          result = ( cell.IsToogled == parameter.MeasActive );
                                                        break;
                        }
                        break;

                    case IDXP.Interval1:
                        switch (FuncId)
                        {
                            case EFCT.Create:           entries.AddPicker(ID);
                                                        break;
                            // The picker items are built in the order of intervals1, so a picker
                            // index and the position returned by IndexOf refer to the same
                            // interval.
                            case EFCT.SetCaptions:      cell.Title = Localization.Text(IDS.Interval,true) + " 1";
                                                        cell.TextList.Clear();
                                                        foreach(Interval iterval in intervals1)
                                                        { cell.TextList.Add(iterval.AsString(false)); }
                                                        break;
                            // Selects the row whose position in intervals1 matches the stored tick
                            // value.
                            case EFCT.SetValue:         cell.SelectedIndex = intervals1.IndexOf(parameter.Interval1);
                                                        break;
                            // Maps the chosen index back to ticks through intervals1. The current
                            // Interval1 is passed as the second argument.
                            case EFCT.GetValue:         parameter.Interval1 = intervals1.GetTicks(cell.SelectedIndex, parameter.Interval1);
                                                        break;
                            case EFCT.Compare:          result = ( cell.SelectedIndex == intervals1.IndexOf(parameter.Interval1) );
                                                        break;
                        }
                        break;

                    case IDXP.Interval2:
                        switch (FuncId)
                        {
                            case EFCT.Create:           entries.AddPicker(ID);
                                                        break;
                            // Same handling as Interval1, but driven by intervals2 and
                            // parameter.Interval2.
                            case EFCT.SetCaptions:      cell.Title = Localization.Text(IDS.Interval,true) + " 2";
                                                        cell.TextList.Clear();
                                                        foreach(Interval iterval in intervals2)
                                                        { cell.TextList.Add(iterval.AsString(false)); }
                                                        break;
                            case EFCT.SetValue:         cell.SelectedIndex = intervals2.IndexOf(parameter.Interval2);
                                                        break;
                            case EFCT.GetValue:         parameter.Interval2 = intervals2.GetTicks(cell.SelectedIndex, parameter.Interval2);
                                                        break;
                            case EFCT.Compare:          result = ( cell.SelectedIndex == intervals2.IndexOf(parameter.Interval2) );
                                                        break;
                        }
                        break;

                    // The remaining switches (Iv2Permanent through ShortAlertSaving) map one
                    // switch cell to one bool in parameter, in the same way as MeasActive.
                    case IDXP.Iv2Permanent:
                        switch (FuncId)
                        {
                            case EFCT.Create:           entries.AddSwitch(ID);
                                                        break;
                            case EFCT.SetCaptions:      cell.Title = Localization.Text(IDS.Intervall_2_permanent,true);
                                                        break;
                            case EFCT.SetValue:         cell.IsToogled = parameter.Iv2Permanent;
                                                        break;
                            case EFCT.GetValue:         parameter.Iv2Permanent = cell.IsToogled;
                                                        break;
                            case EFCT.Compare:          result = ( cell.IsToogled == parameter.Iv2Permanent );
                                                        break;
                        }
                        break;

                    case IDXP.MemorySavingMode:
                        switch (FuncId)
                        {
                            case EFCT.Create:           entries.AddSwitch(ID);
                                                        break;
                            case EFCT.SetCaptions:      cell.Title = Localization.Text(IDS.Nur_bei_Alarm_speichern,true);
                                                        break;
                            case EFCT.SetValue:         cell.IsToogled = parameter.MemorySavingMode;
                                                        break;
                            case EFCT.GetValue:         parameter.MemorySavingMode = cell.IsToogled;
                                                        break;
                            case EFCT.Compare:          result = ( cell.IsToogled == parameter.MemorySavingMode );
                                                        break;
                        }
                        break;

                    case IDXP.RingMemory:
                        switch (FuncId)
                        {
                            case EFCT.Create:           entries.AddSwitch(ID);
                                                        break;
                            case EFCT.SetCaptions:      cell.Title = Localization.Text(IDS.Ringspeicher,true);
                                                        break;
                            case EFCT.SetValue:         cell.IsToogled = parameter.RingMemory;
                                                        break;
                            case EFCT.GetValue:         parameter.RingMemory = cell.IsToogled;
                                                        break;
                            case EFCT.Compare:          result = ( cell.IsToogled == parameter.RingMemory );
                                                        break;
                        }
                        break;

                    case IDXP.ShortAlertSaving:
                        switch (FuncId)
                        {
                            case EFCT.Create:           entries.AddSwitch(ID);
                                                        break;
                            case EFCT.SetCaptions:      cell.Title = Localization.Text(IDS.Verkürzte_Alarmspeicherung,true);
                                                        break;
                            case EFCT.SetValue:         cell.IsToogled = parameter.ShortAlertSaving;
                                                        break;
                            case EFCT.GetValue:         parameter.ShortAlertSaving = cell.IsToogled;
                                                        break;
                            case EFCT.Compare:          result = ( cell.IsToogled == parameter.ShortAlertSaving );
                                                        break;
                        }
                        break;

                    // Unlike the rows above, the battery rows read and write config.BatInfo
                    // directly rather than the Parameter copy.
                    case IDXP.BatChange:
                        switch (FuncId)
                        {
                            case EFCT.Create:           entries.AddSwitch(ID);
                                                        break;
                            case EFCT.SetCaptions:      cell.Title = Localization.Text(IDS.BatterieGewechselt,true);
                                                        break;
                            // The switch is offered only when the device reports battery
                            // information and allows it to be changed.
                            case EFCT.Visible:          result = ( config.BatInfo.Available && config.BatInfo.Changeable );
                                                        break;
                            case EFCT.SetValue:         cell.IsToogled = config.BatInfo.Changed;
                                                        break;
                            case EFCT.GetValue:         config.BatInfo.Changed = cell.IsToogled;
                                                        break;
                            case EFCT.Compare:          result = ( config.BatInfo.Changed == cell.IsToogled );
                                                        break;
                            // Rebuilds every row, because BatDate and BatState are visible only
                            // while BatInfo.Changed is set. For example, turning the switch on
                            // makes both rows appear.
                            case EFCT.Consequence:      entries.ResetGroup();
                                                        BuildEntries();
                                                        entries.SetParams(true);
                                                        break;
                        }
                        break;

                    case IDXP.BatDate:
                        switch (FuncId)
                        {
                            case EFCT.Create:           entries.AddDate(ID);
                                                        break;
                            case EFCT.SetCaptions:      cell.Title = Localization.Text(IDS.Datum,true);
                                                        break;
                            // Visible only while the battery-changed switch is on.
                            case EFCT.Visible:          result = ( config.BatInfo.Available && config.BatInfo.Changed );
                                                        break;
                            case EFCT.SetValue:         cell.DateTime = config.BatInfo.Date;
                                                        break;
                            case EFCT.GetValue:         config.BatInfo.Date = cell.DateTime;
                                                        break;
                            case EFCT.Compare:          result = ( config.BatInfo.Date == cell.DateTime );
                                                        break;
                        }
                        break;

                    case IDXP.BatState:
                        switch (FuncId)
                        {
                            case EFCT.Create:           entries.AddIntEdit(ID);
                                                        break;
                            case EFCT.SetCaptions:      cell.Title = Localization.Text(IDS.Status,true);
                                                        // The value is shown with a "%" unit.
                                                        cell.Unit = "%";
                                                        break;
                            case EFCT.Visible:          result = ( config.BatInfo.Available && config.BatInfo.Changed );
                                                        break;
                            case EFCT.SetValue:         cell.IntVal = config.BatInfo.State;
                                                        break;
                            case EFCT.GetValue:         config.BatInfo.State = cell.IntVal;
                                                        break;
                            case EFCT.Compare:          result = ( config.BatInfo.State == cell.IntVal );
                                                        break;
                        }
                        break;

                    // Tapping this row opens the sniff editor. Its text is a summary and has no
                    // GetValue branch.
                    case IDXP.SniffSettings:
                        switch (FuncId)
                        {
                            case EFCT.Create:           cell = entries.AddText(ID);
                                                        cell.OnSelected = EditSniffConfiguration;
                                                        break;
                            case EFCT.SetCaptions:      cell.Title = Localization.Text(IDS.Einschaltpegel, true);
                                                        break;
                            // SniffSettings is shown for the N6_SysCfg sniff mode, and SniffLevel
                            // for N6_Channel with the level enabled. The two rows are never both
                            // visible at once.
                            case EFCT.Visible:          Configurator = (DL.NX.Configurator)config;
                                                        result = Configurator.SniffMode == SniffModeType.N6_SysCfg;
                                                        break;
                            case EFCT.SetValue:         Configurator = (DL.NX.Configurator)config;
                                                        value = Configurator.SniffLevel;
                                                        // For example, if FloatToStr yields "1.5" and
                                                        // value.Text is "V", the cell shows the
                                                        // IDS.aktiviert text followed by ": 1.5 V". If
                                                        // FloatToStr yields an empty string, the cell shows
                                                        // only the IDS.aktiviert text, with no colon. A
                                                        // disabled level shows IDS.deaktiviert.
                                                        if ( value.State )
                                                        {
                                                            string text = Text.FloatToStr(value.Float, value.Int32);
                                                            text += (text!="" && value.Text!="") ? " "+value.Text : "";
                                                            cell.TextVal = Localization.Text(IDS.aktiviert, true) + ((text!="") ? ": "+text : "");
                                                        }
                                                        else
                                                        {   cell.TextVal = Localization.Text(IDS.deaktiviert,true);
                                                        }
                                                        break;
                        }
                        break;

                    case IDXP.SniffLevel:
                        switch (FuncId)
                        {
                            case EFCT.Create:           entries.AddFloatEdit(ID);
                                                        break;
                            case EFCT.SetCaptions:      cell.Title = Localization.Text(IDS.Einschaltpegel, true);
                                                        break;
                            case EFCT.Visible:          Configurator = (DL.NX.Configurator)config;
                                                        value = Configurator.SniffLevel;
                                                        result = ( Configurator.SniffMode == SniffModeType.N6_Channel) && value.State;
                                                        break;
                            case EFCT.SetValue:         Configurator = (DL.NX.Configurator)config;
                                                        value = Configurator.SniffLevel;
                                                            // Copies the level, its Int32 part and its unit text
                                                            // into the editor cell.
                                                            cell.FloatVal = value.Float; cell.IntVal = value.Int32; cell.Unit = value.Text;
                                                        break;
                            // Reads the current level, replaces only Float and writes it back.
                            // State, Int32 and Text stay as they were.
                            case EFCT.GetValue:         Configurator = (DL.NX.Configurator)config;
                                                        value = Configurator.SniffLevel;
                                                        value.Float = cell.FloatVal;
                                                        Configurator.SniffLevel = value;
                                                        break;
                            case EFCT.Compare:          Configurator = (DL.NX.Configurator)config;
                                                        // Exact float comparison: any difference in the
                                                        // edited level counts as a change.
                                                        result = ( (cell.FloatVal).CompareTo(Configurator.SniffLevel.Float) == 0 );
                                                        break;
                        }
                        break;
                }
            }
            // true for actions that ran, or the Visible/Compare answer; false when a cell was
            // required but was null.
            return result;
        }
      #endregion Access value controls
    }
}

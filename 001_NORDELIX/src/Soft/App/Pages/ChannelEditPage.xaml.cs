/*
 * Shows an edit list for one channel's settings and lets the user change its limits. N7 devices
 * get one set of rows, N5 and N6 devices another, and any other device class gets only the name.
 * The constructor builds the rows through an EntryAssistant and hands it EntryFunction as the
 * callback. EntryFunction picks a handler by Configurator.DevClass, and each handler answers one
 * function code (create, caption, visibility, editability, load, write back, compare or
 * consequence) for one row id. The N7 limit switches call RebuildEntries so that rows whose
 * visibility depends on them are shown or hidden, and pressing back reports OK to OnClosed before
 * popping the modal page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NORDELIX.Cells;
using NORDELIX.Params;
using NORDELIX.DL;
using NORDELIX.DL.Parameterisation;
using NORDELIX.Sys;

namespace NORDELIX.Soft.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChannelEditPage : ContentPage
    {
        /// <summary>
        /// The channel being edited. The handlers cast it to the N7 or NX ConfigChannel type that
        /// matches the device class, and GetValue writes edited values straight into it.
        /// </summary>
        readonly Channel Channel;
        /// <summary>
        /// Its DevClass decides which row set BuildEntries creates and which handler EntryFunction
        /// uses. For N7 it is also cast to the N7 Configurator so the event list can be read.
        /// </summary>
        readonly Configurator Configurator;
        readonly ProgPageID pageid;
        /// <summary>
        /// Public field, set from the constructor argument and invoked from BtnBackPressed; the
        /// ?.Invoke there tolerates a null handler.
        /// </summary>
        public EventHandler<PageClosedEventArgs> OnClosed;
        /// <summary>
        /// Holds the cell list and the list view binding; every row it builds calls back into
        /// EntryFunction with its row id.
        /// </summary>
        readonly EntryAssistant entries;

        /// <summary>
        /// Row ids for device classes other than N5, N6 and N7, which have only the name row.
        /// </summary>
        enum IDXP
        {
            Name = 0
        }

        /// <summary>
        /// Row ids for N7 devices, numbered 0 to 10 in declaration order. Each limit has a category
        /// header followed by its switch, value, mode and event rows.
        /// </summary>
        enum IDXPN7
        {
            Name = 0,
            LowerLimit,
            LowerLimitActive,
            LowerLimitValue,
            LowerLimitMode,
            LowerLimitEvent,
            UpperLimit,
            UpperLimitActive, 
            UpperLimitValue,
            UpperLimitMode,
            UpperLimitEvent,
        }

        /// <summary>
        /// Row ids for N5 and N6 devices. All three enums start Name at 0, so an int id has meaning
        /// only together with the device class that chose the enum.
        /// </summary>
        enum IDXPNX
        {
            Name = 0,
            LowerLimit,
            UpperLimit,
            FlowLimit,
        }

        /// <summary>
        /// The steps run in a fixed order. The callback is set before BuildEntries so that building
        /// rows can reach EntryFunction, and the list view and navigation are attached once the
        /// rows exist. Captions and values are filled next, and editing is enabled last.
        /// </summary>
        public ChannelEditPage(Configurator config, Channel channel, EventHandler<PageClosedEventArgs> onclosed)
        {
            // Hides the navigation bar; the page shows its own header toolbar instead.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            #region Page Layout
            // Adds the app-wide top padding to the top padding set in XAML and keeps the other
            // three sides as they are.
            Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);
            BackgroundColor = AppColor.Background;
            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            labelHeader.TextColor = AppColor.PageToolbarText;
            // The header is the localized channel word, a space and the channel number; for
            // channel 3 it ends in " 3".
            labelHeader.Text = Localization.Text(IDS.Kanal) + " " + channel.Number.ToString();
            listviewSettings.BackgroundColor = AppColor.Background;
            #endregion

            pageid = ProgPageID.EditChannel;
            OnClosed = onclosed;
            Configurator = config;
            Channel = channel;

            entries = new EntryAssistant(pageid);
            // Fresh cell list created with a null argument; BuildEntries fills it.
            entries.CellList = new NordelixCellList(null);
            entries.OnEntryFunction = EntryFunction;
            BuildEntries();
            entries.ListView = listviewSettings;
            entries.Navigation = this.Navigation;
            // Captions are set before values, and RebuildEntries repeats this same sequence.
            entries.SetCaptions();
            entries.SetParams(false);
            entries.EditMode = true;
        }

        /// <summary>
        /// The result is always OK, whatever was changed. OnClosed runs before the page is popped,
        /// and PopModalAsync is not awaited, so this handler returns before the pop completes.
        /// </summary>
        void BtnBackPressed(object sender, EventArgs e)
        {
            OnClosed?.Invoke(this, new PageClosedEventArgs() { PageID = pageid, Result = ProgPageResult.OK});
            Navigation.PopModalAsync();
        }

        /// <summary>
        /// Calls ResetGroup, then builds one entry per row id in display order for the device
        /// class. The N7 case and the N5/N6 test here must match the dispatch in EntryFunction,
        /// because both choose the id enum by DevClass.
        /// </summary>
        private void BuildEntries()
        {
            entries.ResetGroup();
            switch (Configurator.DevClass)
            {
                case DeviceClass.N7:
                    entries.BuildEntry((int)IDXPN7.Name);
                    entries.BuildEntry((int)IDXPN7.LowerLimit);
                    entries.BuildEntry((int)IDXPN7.LowerLimitActive);
                    entries.BuildEntry((int)IDXPN7.LowerLimitValue);
                    entries.BuildEntry((int)IDXPN7.LowerLimitMode);
                    entries.BuildEntry((int)IDXPN7.LowerLimitEvent);
                    entries.BuildEntry((int)IDXPN7.UpperLimit);
                    entries.BuildEntry((int)IDXPN7.UpperLimitActive);
                    entries.BuildEntry((int)IDXPN7.UpperLimitValue);
                    entries.BuildEntry((int)IDXPN7.UpperLimitMode);
                    entries.BuildEntry((int)IDXPN7.UpperLimitEvent);
                    break;
                default:
                    // For N5 and N6 the upper limit is built before the lower one, so the ids go
                    // 0, 2, 1, 3 and upper is listed above lower despite the enum order.
                    if ((Configurator.DevClass == DeviceClass.N5) || (Configurator.DevClass == DeviceClass.N6))
                    {
                        entries.BuildEntry((int)IDXPNX.Name);
                        entries.BuildEntry((int)IDXPNX.UpperLimit);
                        entries.BuildEntry((int)IDXPNX.LowerLimit);
                        entries.BuildEntry((int)IDXPNX.FlowLimit);
                    } else entries.BuildEntry((int)IDXP.Name);
                    break;
            }
        }

        /// <summary>
        /// Called from the Consequence step of the N7 limit switches. The list view is detached and
        /// editing is switched off while rows are rebuilt, captioned and loaded. The view is then
        /// bound to the new items, so every Visible test runs again against the channel's current
        /// values.
        /// </summary>
        private void RebuildEntries()
        {
            entries.ListView.ItemsSource = null;
            // Editing is turned off during the rebuild and set back to true at the end, matching
            // the constructor's final state.
            entries.EditMode = false;
            BuildEntries();
            entries.SetCaptions();
            entries.SetParams(false);
            entries.EditMode = true;
            // Binds to the Items of the NordelixCellList set in the constructor. The as cast
            // yields null for any other CellList type, and reading Items would then throw.
            entries.ListView.ItemsSource = (entries.CellList as NordelixCellList).Items;
        }

        /// <summary>
        /// Single callback for all rows. The id is read against the same enum that BuildEntries
        /// used for this device class.
        /// </summary>
        private bool EntryFunction(int id, EFCT fct, NordelixCellData cell)
        {
            switch (Configurator.DevClass)
            {
                case DeviceClass.N7:
                    return EntryFunctionN7(id, fct, cell);
                default:
                    if ((Configurator.DevClass == DeviceClass.N5) || (Configurator.DevClass == DeviceClass.N6))
                        return EntryFunctionNX(id, fct, cell);
                    else return EntryFunctionP(id, fct, cell);
            }
        }

        /// <summary>
        /// Handler for device classes that only show the channel name.
        /// </summary>
        private bool EntryFunctionP(int id, EFCT fct, NordelixCellData cell)
        {
            bool result = false;

            // Create and Visible are handled even when cell is null. Any other function code with
            // a null cell skips the switch and returns false.
            if ((fct == EFCT.Create) || (fct == EFCT.Visible) || (cell != null))
            {
                switch ((IDXP)id)
                {
                    #region Name
                    case IDXP.Name:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddText((int)IDXP.Name);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Name);
                                break;
                            case EFCT.Visible:
                                result = true;
                                break;
                            // The name is shown read-only here, as in the N5/N6 and N7 paths.
                            case EFCT.Editable:
                                result = false;
                                break;
                            case EFCT.SetValue:
                                // SetValue fills the text. There is no GetValue case, so the name
                                // is never written back to the channel.
                                cell.TextVal = Channel.Text.Name;
                                break;
                            case EFCT.Compare:
                                // string.CompareTo compares by the current culture, and the result
                                // is true when the channel name and the cell text are equal under
                                // that comparison.
                                result = Channel.Text.Name.CompareTo(cell.TextVal) == 0;
                                break;
                        }
                        break;
                        #endregion
                }
            }
            return result;
        }

        /// <summary>
        /// Handler for N5 and N6 devices: the name plus upper, lower and flow limit rows.
        /// </summary>
        private bool EntryFunctionNX(int id, EFCT fct, NordelixCellData cell)
        {
            bool result = false;

            if ((fct == EFCT.Create) || (fct == EFCT.Visible) || (cell != null))
            {
                // The cast runs on every call that passes the guard, so Channel must be the NX
                // ConfigChannel type or an InvalidCastException is thrown.
                NORDELIX.DL.NX.ConfigChannel channel = (NORDELIX.DL.NX.ConfigChannel)Channel;
                // Only the name is read-only; the limits are edited here.
                if (fct == EFCT.Editable) return id != (int)IDXPNX.Name;
                switch ((IDXPNX)id)
                {
                    #region Name
                    case IDXPNX.Name:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddText((int)IDXPNX.Name);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Name);
                                break;
                            case EFCT.Visible:
                                result = true;
                                break;
                            case EFCT.SetValue:
                                cell.TextVal = channel.Text.Name;
                                break;
                            case EFCT.Compare:
                                result = channel.Text.Name.CompareTo(cell.TextVal) == 0;
                                break;
                        }
                        break;
                    #endregion
                    #region Obergrenze
                    case IDXPNX.UpperLimit:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddFloatEdit((int)IDXPNX.UpperLimit);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.ObererGrenzwert);
                                break;
                            case EFCT.Visible:
                                // The upper and lower limit rows are hidden on digital channels.
                                result = !channel.Digital;
                                break;
                            case EFCT.SetValue:
                                // SetValue also passes the display range digit count and the
                                // primary unit along with the value, for the float editor.
                                cell.FloatVal = channel.UpperLimit.Val;
                                cell.IntVal = channel.DisplayRange.Digits;
                                cell.Unit = channel.Text.Unit1;
                                break;
                            case EFCT.GetValue:
                                // The edited float is stored directly in the channel's limit.
                                channel.UpperLimit.Val = cell.FloatVal;
                                break;
                            case EFCT.Compare:
                                // Uses exact float equality through CompareTo, so any difference,
                                // even in the last bit, counts as changed.
                                result = channel.UpperLimit.Val.CompareTo(cell.FloatVal) == 0;
                                break;
                        }
                        break;
                    #endregion
                    #region Untergrenze
                    case IDXPNX.LowerLimit:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddFloatEdit((int)IDXPNX.LowerLimit);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.UntererGrenzwert);
                                break;
                            case EFCT.Visible:
                                result = !channel.Digital;
                                break;
                            case EFCT.SetValue:
                                cell.FloatVal = channel.LowerLimit.Val;
                                cell.IntVal = channel.DisplayRange.Digits;
                                cell.Unit = channel.Text.Unit1;
                                break;
                            case EFCT.GetValue:
                                channel.LowerLimit.Val = cell.FloatVal;
                                break;
                            case EFCT.Compare:
                                result = channel.LowerLimit.Val.CompareTo(cell.FloatVal) == 0;
                                break;
                        }
                        break;
                    #endregion
                    #region Impulsgrenze
                    case IDXPNX.FlowLimit:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddFloatEdit((int)IDXPNX.FlowLimit);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Grenzwert);
                                break;
                            case EFCT.Visible:
                                // The flow limit row appears only for impulse channels that store
                                // flow. Unlike the other limits, it uses FlowDigits and the
                                // secondary unit.
                                result = channel.IsImpulse && channel.StoreFlow;
                                break;
                            case EFCT.SetValue:
                                cell.FloatVal = channel.FlowLimit;
                                cell.IntVal = channel.FlowDigits;
                                cell.Unit = channel.Text.Unit2;
                                break;
                            case EFCT.GetValue:
                                channel.FlowLimit = cell.FloatVal;
                                break;
                            case EFCT.Compare:
                                result = channel.FlowLimit.CompareTo(cell.FloatVal) == 0;
                                break;
                        }
                        break;
                        #endregion
                }
            }
            return result;
        }




        /// <summary>
        /// Handler for N7 devices. Each limit has a category header, an activation switch, and
        /// value, mode and event rows that are shown only while that limit is active; state
        /// channels hide all limit rows.
        /// </summary>
        private bool EntryFunctionN7(int id, EFCT fct, NordelixCellData cell)
        {
            bool result = false;

            // As in the other handlers, only Create and Visible get through with a null cell.
            if((fct == EFCT.Create)||(fct == EFCT.Visible)||(cell != null))
            {
                // Channel must be the N7 ConfigChannel type, since the cast runs on every call
                // past the guard.
                NORDELIX.DL.N7.ConfigChannel channel = (NORDELIX.DL.N7.ConfigChannel)Channel;
                // Every row except the name reports itself editable, the category headers
                // included.
                if (fct == EFCT.Editable) return id != (int)IDXPN7.Name;
                // Configurator must be the N7 type for the same reason; only the event pickers use
                // it.
                NORDELIX.DL.N7.Configurator n7config = (NORDELIX.DL.N7.Configurator)Configurator;
                switch ((IDXPN7)id)
                {
                    #region Name
                    case IDXPN7.Name:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddText((int)IDXPN7.Name);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Name);
                                break;
                            case EFCT.Visible:
                                result = true;
                                break;
                            case EFCT.SetValue:
                                cell.TextVal = channel.Text.Name;
                                break;
                            case EFCT.Compare:
                                result = channel.Text.Name.CompareTo(cell.TextVal) == 0;
                                break;
                        }
                        break;
                        #endregion
                    #region Untergrenze
                    case IDXPN7.LowerLimit:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddCategory((int)IDXPN7.LowerLimit);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.UntererGrenzwert);
                                break;
                            case EFCT.Visible:
                                // The category header holds no value; it has only a caption and a
                                // visibility rule.
                                result = !channel.IsState;
                                break;
                        }
                        break;
                    case IDXPN7.LowerLimitActive:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddSwitch((int)IDXPN7.LowerLimitActive);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.aktiviert);
                                break;
                            case EFCT.Visible:
                                result = !channel.IsState;
                                break;
                            case EFCT.SetValue:
                                cell.IsToogled = channel.LowerLimit.Active;
                                break;
                            case EFCT.GetValue:
                                channel.LowerLimit.Active = cell.IsToogled;
                                break;
                            case EFCT.Compare:
                                result = channel.LowerLimit.Active == cell.IsToogled;
                                break;
                            // Consequence rebuilds the list so the value, mode and event rows
                            // appear or vanish. Their Visible tests read
                            // channel.LowerLimit.Active, not the switch cell, so the rebuilt list
                            // reflects the toggle only once GetValue has copied the switch into
                            // the channel.
                            case EFCT.Consequence:
                                RebuildEntries();
                                break;
                        }
                        break;
                    case IDXPN7.LowerLimitValue:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddFloatEdit((int)IDXPN7.LowerLimitValue);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Grenzwert);
                                break;
                            case EFCT.Visible:
                                result = !channel.IsState && channel.LowerLimit.Active;
                                break;
                            case EFCT.SetValue:
                                cell.FloatVal = channel.LowerLimit.Val;
                                // Digit count rule: counter channels use CounterDigits, other flow
                                // channels use FlowDigits, and all others use the display range
                                // digits. A channel that is both counter and flow gets
                                // CounterDigits.
                                cell.IntVal = channel.IsCounter ? channel.CounterDigits :
                                    channel.IsFlow ? channel.FlowDigits :
                                    channel.DisplayRange.Digits;
                                // The unit comes from channel.Unit() rather than a fixed text unit
                                // as in the N5/N6 handler.
                                cell.Unit = channel.Unit();
                                break;
                            case EFCT.GetValue:
                                channel.LowerLimit.Val = cell.FloatVal;
                                break;
                            case EFCT.Compare:
                                result = channel.LowerLimit.Val.CompareTo(cell.FloatVal) == 0;
                                break;
                        }
                        break;
                    case IDXPN7.LowerLimitMode:
                        switch(fct)
                        {
                            case EFCT.Create:
                                entries.AddPicker((int)IDXPN7.LowerLimitMode);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Modus);
                                // The list is cleared first so repeated caption passes do not
                                // duplicate options. Index 0 is absolute and index 1 is rise, and
                                // the limit's Type stores the picker index directly.
                                cell.TextList.Clear();
                                cell.TextList.Add(Localization.Text(IDS.Absolut));
                                cell.TextList.Add(Localization.Text(IDS.Anstieg));
                                break;
                            case EFCT.Visible:
                                result = !channel.IsState && channel.LowerLimit.Active;
                                break;
                            case EFCT.SetValue:
                                cell.SelectedIndex = channel.LowerLimit.Type;
                                break;
                            case EFCT.GetValue:
                                channel.LowerLimit.Type = cell.SelectedIndex;
                                break;
                            case EFCT.Compare:
                                result = channel.LowerLimit.Type.CompareTo(cell.SelectedIndex) == 0;
                                break;
                        }
                        break;
                    case IDXPN7.LowerLimitEvent:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddPicker((int)IDXPN7.LowerLimitEvent);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Ereignis);
                                cell.TextList.Clear();
                                // Index 0 is the disabled option and the EventList titles follow,
                                // so picker index k (k of 1 or more) names EventList[k - 1]. With
                                // three events the picker has four options, and an Event of 2
                                // selects EventList[1].
                                cell.TextList.Add(Localization.Text(IDS.deaktiviert));
                                for (int i = 0; i < n7config.EventList.Count; i++)
                                {
                                    cell.TextList.Add(n7config.EventList[i].Title);
                                }                                
                                break;
                            case EFCT.Visible:
                                result = !channel.IsState && channel.LowerLimit.Active;
                                break;
                            case EFCT.SetValue:
                                // The stored Event value is the picker index itself, with 0
                                // meaning disabled.
                                cell.SelectedIndex = channel.LowerLimit.Event;
                                break;
                            case EFCT.GetValue:
                                channel.LowerLimit.Event = cell.SelectedIndex;
                                break;
                            case EFCT.Compare:
                                result = channel.LowerLimit.Event.CompareTo(cell.SelectedIndex) == 0;
                                break;
                        }
                        break;
                    #endregion
                    #region Obergrenze
                    case IDXPN7.UpperLimit:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddCategory((int)IDXPN7.UpperLimit);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.ObererGrenzwert);
                                break;
                            case EFCT.Visible:
                                // The upper limit group mirrors the lower one row for row, reading
                                // and writing channel.UpperLimit instead.
                                result = !channel.IsState;
                                break;
                        }
                        break;
                    case IDXPN7.UpperLimitActive:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddSwitch((int)IDXPN7.UpperLimitActive);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.aktiviert);
                                break;
                            case EFCT.Visible:
                                result = !channel.IsState;
                                break;
                            case EFCT.SetValue:
                                cell.IsToogled = channel.UpperLimit.Active;
                                break;
                            case EFCT.GetValue:
                                channel.UpperLimit.Active = cell.IsToogled;
                                break;
                            case EFCT.Compare:
                                result = channel.UpperLimit.Active == cell.IsToogled;
                                break;
                            case EFCT.Consequence:
                                // Rebuilds for the same reason as the lower switch: the upper
                                // value, mode and event rows depend on channel.UpperLimit.Active.
                                RebuildEntries();
                                break;
                        }
                        break;
                    case IDXPN7.UpperLimitValue:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddFloatEdit((int)IDXPN7.UpperLimitValue);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Grenzwert);
                                break;
                            case EFCT.Visible:
                                result = !channel.IsState && channel.UpperLimit.Active;
                                break;
                            case EFCT.SetValue:
                                cell.FloatVal = channel.UpperLimit.Val;
                                // Same digit count rule as the lower limit value: counter first,
                                // then flow, then the display range.
                                cell.IntVal = channel.IsCounter ? channel.CounterDigits :
                                    channel.IsFlow ? channel.FlowDigits :
                                    channel.DisplayRange.Digits;
                                cell.Unit = channel.Unit();
                                break;
                            case EFCT.GetValue:
                                channel.UpperLimit.Val = cell.FloatVal;
                                break;
                            case EFCT.Compare:
                                result = channel.UpperLimit.Val.CompareTo(cell.FloatVal) == 0;
                                break;
                        }
                        break;
                    case IDXPN7.UpperLimitMode:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddPicker((int)IDXPN7.UpperLimitMode);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Modus);
                                cell.TextList.Clear();
                                cell.TextList.Add(Localization.Text(IDS.Absolut));
                                cell.TextList.Add(Localization.Text(IDS.Anstieg));
                                break;
                            case EFCT.Visible:
                                result = !channel.IsState && channel.UpperLimit.Active;
                                break;
                            case EFCT.SetValue:
                                cell.SelectedIndex = channel.UpperLimit.Type;
                                break;
                            case EFCT.GetValue:
                                channel.UpperLimit.Type = cell.SelectedIndex;
                                break;
                            case EFCT.Compare:
                                result = channel.UpperLimit.Type.CompareTo(cell.SelectedIndex) == 0;
                                break;
                        }
                        break;
                    case IDXPN7.UpperLimitEvent:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddPicker((int)IDXPN7.UpperLimitEvent);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Ereignis);
                                cell.TextList.Clear();
                                cell.TextList.Add(Localization.Text(IDS.deaktiviert));
                                // The upper event picker uses the same layout, so an index k of 1
                                // or more again names EventList[k - 1].
                                for (int i = 0; i < n7config.EventList.Count; i++)
                                {
                                    cell.TextList.Add(n7config.EventList[i].Title);
                                }
                                break;
                            case EFCT.Visible:
                                result = !channel.IsState && channel.UpperLimit.Active;
                                break;
                            case EFCT.SetValue:
                                // Like the lower event, the stored value is the picker index, with
                                // 0 meaning disabled.
                                cell.SelectedIndex = channel.UpperLimit.Event;
                                break;
                            case EFCT.GetValue:
                                channel.UpperLimit.Event = cell.SelectedIndex;
                                break;
                            case EFCT.Compare:
                                result = channel.UpperLimit.Event.CompareTo(cell.SelectedIndex) == 0;
                                break;
                        }
                        break;
                        #endregion
                }
            }
            return result;
        }
    }
}

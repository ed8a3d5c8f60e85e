/*
 * Builds a page that edits Bluetooth options held in mctrl.Settings, laid out as a grouped list by
 * an EntryAssistant. The constructor registers GroupFunction and EntryFunction as callbacks and
 * then asks the assistant to build three groups. A group's Create branch adds the group and builds
 * its entries. The assistant calls the same callbacks with other EFCT phases to set captions,
 * decide visibility, copy values between cells and settings, or compare them. GetValue writes
 * straight into the shared settings object, and BtnBackPressed raises the caller's close handler
 * with an OK result before popping the modal page.
 */
using NORDELIX.Com;
using NORDELIX.Params;
using NORDELIX.Sys;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORDELIX.Soft.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BluetoothExtendedSettingsPage : ContentPage
    {
        /// <summary>
        /// Holds the Settings object that every entry in EntryFunction reads and writes; it is
        /// obtained once in the constructor.
        /// </summary>
        MainControl mctrl;
        /// <summary>
        /// Identifies this page to the EntryAssistant created in the constructor.
        /// </summary>
        ProgPageID pageid;
        /// <summary>
        /// Caller's callback, raised from BtnBackPressed; it may be null, hence the
        /// null-conditional invoke.
        /// </summary>
        EventHandler<PageClosedEventArgs> onClosed;
        /// <summary>
        /// Builds the list and calls back into GroupFunction and EntryFunction.
        /// </summary>
        EntryAssistant entries;

        /// <summary>
        /// Groups and entries share one numbering: Transfer, Search and SearchLE are group ids, and
        /// the rest are entry ids. An entry's Create passes its parent group's value, for example
        /// SearchAggressive passes 2, the Search group. Values must stay unique across both kinds
        /// because the same int arrives in both callbacks.
        /// </summary>
        enum IDXP
        {
            Transfer = 0,
            
            MTU = 1,

            Search = 2,
            SearchAggressive = 3,
            SearchAutoScan = 4,

            SearchLE = 5,
            SearchBonded = 6,
            SearchConnected = 7,
            SearchCheckService = 8,

        }

        /// <summary>
        /// The whole list is built during construction, so it is ready before the page is shown.
        /// </summary>
        public BluetoothExtendedSettingsPage(EventHandler<PageClosedEventArgs> onclosed)
		{
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            // Keeps the XAML padding and only adds the app-wide top offset; a top padding of 0
            // plus a PageTopPadding of 20 gives 20.
            Padding = new Thickness(this.Padding.Left, this.Padding.Top + AppCore.PageTopPadding, this.Padding.Right, this.Padding.Bottom);

            BackgroundColor = AppColor.Background;
            listviewSettings.BackgroundColor = AppColor.Background;

            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            labelHeader.TextColor = AppColor.PageToolbarText;

            mctrl = MainControl.GetInstance();
            pageid = ProgPageID.BtExtSettings;
            onClosed = onclosed;

            labelHeader.Text = Localization.Text(IDS.ErweiterteEinstellungen);

            //     Einstellungen

            entries = new EntryAssistant(pageid);
			// The callbacks are assigned before the BuildGroup calls below, because building a
			// group runs GroupFunction with EFCT.Create.
			entries.CellList = new Cells.NordelixCellGroupedList();
            entries.OnGroupFunction = GroupFunction;
            entries.OnEntryFunction = EntryFunction;
            // Only the group ids 0, 2 and 5 (Transfer, Search, SearchLE) are built here; entries
            // are built from inside each group's Create branch.
            entries.BuildGroup(0);
            entries.BuildGroup(2);
            entries.BuildGroup(5);

            // The list view and navigation are attached only after all groups and entries exist.
            entries.ListView = listviewSettings;
            entries.Navigation = Navigation;

            entries.SetCaptions();
            entries.SetParams(false);
            entries.EditMode = true;
        }


        /// <summary>
        /// Always reports ProgPageResult.OK; this page has no path that reports another result.
        /// </summary>
        private void BtnBackPressed(object sender, EventArgs e)
        {
            var res = new PageClosedEventArgs { Result = ProgPageResult.OK };
            onClosed?.Invoke(this, res);

            // Runs after the handler, so the caller is notified while this page is still on the
            // modal stack; the returned task is not awaited.
            Navigation.PopModalAsync();
        }


        /// <summary>
        /// Handles one group per call: id picks the group and fct picks the phase. Create returns
        /// true even without a group object, and any other phase returns true only when group is
        /// non-null. The switch never changes that value, so unknown ids and unhandled phases
        /// return it unchanged.
        /// </summary>
        bool GroupFunction(int id, EFCT fct, Cells.NordelixCellDataGroup group)
        {
            bool result = (fct == EFCT.Create || group != null);

            if (result)
            {
                switch ((IDXP)id)
                {
                    case IDXP.Transfer:
                        switch (fct)
                        {
                            case EFCT.Create:
                                // The Transfer group exists only on Android; on other platforms
                                // nothing is added and MTU is never built.
                                if (AppCore.IsAndroidDevice)
                                {
                                    entries.AddGroup(id);
                                    entries.ResetGroup(id);
                                    // MTU is the only entry of this group; BuildEntry runs
                                    // EntryFunction with Create for it.
                                    entries.BuildEntry((int)IDXP.MTU);
                                    
                                }
                                break;
                            case EFCT.SetCaptions:
                                group.LongName = Localization.Text(IDS.Datenuebertragung);
                                // The short name is the first character of the localized title;
                                // Substring(0, 1) throws if that text is empty, and the same holds
                                // for the other two groups.
                                group.ShortName = group.LongName.Substring(0, 1);
                                break;
                        }
                        break;
                    case IDXP.Search:
                        switch (fct)
                        {
                            case EFCT.Create:
                                // Like Transfer, the Search group and both of its switches are
                                // created only on Android.
                                if (AppCore.IsAndroidDevice)
                                {
                                    entries.AddGroup(id);
                                    entries.ResetGroup(id);
                                                                        
                                    entries.BuildEntry((int)IDXP.SearchAggressive);
                                    entries.BuildEntry((int)IDXP.SearchAutoScan);
                                }
                                break;
                            case EFCT.SetCaptions:
                                group.LongName = Localization.Text(IDS.Suche);
                                group.ShortName = group.LongName.Substring(0, 1);
                                break;
                        }
                        break;
                    case IDXP.SearchLE:
                        switch (fct)
                        {
                            case EFCT.Create:
                                // Unlike the other two groups, this one is added on every
                                // platform. It only receives entries on Android, so elsewhere it
                                // stays empty.
                                entries.AddGroup(id);
                                entries.ResetGroup(id);

                                if (AppCore.IsAndroidDevice)
                                {

                                    entries.BuildEntry((int)IDXP.SearchBonded);
                                    entries.BuildEntry((int)IDXP.SearchConnected);
                                    entries.BuildEntry((int)IDXP.SearchCheckService);
                                }
                                break;
                            case EFCT.SetCaptions:
                                group.LongName = Localization.Text(IDS.BT_LowEnergy);
                                group.ShortName = group.LongName.Substring(0, 1);
                                break;
                        }
                        break;
                }
            }

            return result;
        }


        /// <summary>
        /// Handles one entry per call by id and phase. Create adds the cell under its parent group,
        /// SetCaptions fills texts, SetValue copies settings into the cell, GetValue copies the
        /// cell back into mctrl.Settings, and Compare returns true when cell and setting agree.
        /// Create and Visible work with a null cell; any other phase needs a cell, and without one
        /// it returns false and touches nothing.
        /// </summary>
        bool EntryFunction(int id, EFCT fct, Cells.NordelixCellData cell)
        {
            // Visible starts as true, so every entry except MTU counts as visible; only MTU
            // overrides it below.
            bool result = (fct == EFCT.Create || fct == EFCT.Visible || cell != null);

            if (result)
            {
                IDXP idxp = (IDXP)id;

                switch (idxp)
                {
                    case IDXP.MTU:
                        switch (fct)
                        {
                            case EFCT.Create:
                                // The second argument is the parent group id, 0 being
                                // IDXP.Transfer.
                                entries.AddIntEdit(id, 0);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = "MTU";
                                break;
                            case EFCT.Visible:
                                // Hidden on other platforms, matching the Transfer group, which is
                                // only created on Android.
                                result = AppCore.IsAndroidDevice;
                                break;
                            case EFCT.SetValue:
                                cell.IntVal = mctrl.Settings.BtMTU;
                                break;
                            case EFCT.GetValue:
                                mctrl.Settings.BtMTU = cell.IntVal;
                                break;
                            case EFCT.Compare:
                                result = (mctrl.Settings.BtMTU == cell.IntVal);
                                break;
                        }
                        break;
                    case IDXP.SearchAggressive:
                        switch (fct)
                        {
                            case EFCT.Create:
                                // The parent is the Search group; SearchAutoScan below uses the
                                // same parent.
                                entries.AddSwitch(id, (int)IDXP.Search);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.SchwacheSignalstaerkeZulassen);
                                break;
                            case EFCT.SetValue:
                                cell.IsToogled = mctrl.Settings.BtSearchAggressive;
                                break;
                            case EFCT.GetValue:
                                mctrl.Settings.BtSearchAggressive = cell.IsToogled;
                                break;
                            case EFCT.Compare:
                                result = (cell.IsToogled == mctrl.Settings.BtSearchAggressive);
                                break;
                        }
                        break;
                    case IDXP.SearchAutoScan:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddSwitch(id, (int)IDXP.Search);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.BtHintAutoScan);
                                break;
                            case EFCT.SetValue:
                                cell.IsToogled = mctrl.Settings.BtAutoScan;
                                break;
                            case EFCT.GetValue:
                                mctrl.Settings.BtAutoScan = cell.IsToogled;
                                break;
                            case EFCT.Compare:
                                result = (mctrl.Settings.BtAutoScan == cell.IsToogled);
                                break;
                        }
                        break;
                    case IDXP.SearchBonded:
                        switch (fct)
                        {
                            case EFCT.Create:
                                // Adds a picker in the SearchLE group; its options are added in
                                // SetCaptions below.
                                entries.AddPicker(id, (int)IDXP.SearchLE);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(NORDELIX.IDS.GekoppelteGeraeteAuflisten);
                                // The options are added in this order so list positions match the
                                // indices used in SetValue, GetValue and Compare: 0 disabled, 1
                                // LE, 2 Dual.
                                cell.TextList.Add(Localization.Text(NORDELIX.IDS.deaktiviert));
                                cell.TextList.Add(Localization.Text(IDS.BT_LowEnergy));
                                cell.TextList.Add(Localization.Text(IDS.BT_Dual));
                                break;
                            case EFCT.SetValue:
                                // Any stored value other than LE or Dual shows as index 0, the
                                // disabled option.
                                switch (mctrl.Settings.BtSearchBonded)
                                {
                                    case BluetoothType.LE:
                                        cell.SelectedIndex = 1; break;
                                    case BluetoothType.Dual:
                                        cell.SelectedIndex = 2; break;

                                    default:
                                        cell.SelectedIndex = 0; break;
                                }
                                break;
                            case EFCT.GetValue:
                                // Index 1 stores LE and index 2 stores Dual; index 0 or any other
                                // index stores BluetoothType.None.
                                switch (cell.SelectedIndex)
                                {
                                    case 1: mctrl.Settings.BtSearchBonded = BluetoothType.LE; break;
                                    case 2: mctrl.Settings.BtSearchBonded = BluetoothType.Dual; break;

                                    default: mctrl.Settings.BtSearchBonded = BluetoothType.None; break;
                                }
                                break;
                            case EFCT.Compare:
                                // Mirrors GetValue: true only when the stored value equals what
                                // the selected index would write. Index 1 with a stored LE gives
                                // true, and index 0 with a stored LE gives false.
                                switch (cell.SelectedIndex)
                                {
                                    case 1: result = (mctrl.Settings.BtSearchBonded == BluetoothType.LE);  break;
                                    case 2: result = (mctrl.Settings.BtSearchBonded == BluetoothType.Dual); break;

                                    default: result = (mctrl.Settings.BtSearchBonded == BluetoothType.None); break;
                                }
                                break;
                        }
                        break;
                    case IDXP.SearchConnected:
                        switch (fct)
                        {
                            case EFCT.Create:
                                // Uses the same layout and index mapping as SearchBonded, applied
                                // to BtSearchConnected.
                                entries.AddPicker(id, (int)IDXP.SearchLE);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(NORDELIX.IDS.VerbundeneGeraeteAuflisten);
                                cell.TextList.Add(Localization.Text(NORDELIX.IDS.deaktiviert));
                                cell.TextList.Add(Localization.Text(IDS.BT_LowEnergy));
                                cell.TextList.Add(Localization.Text(IDS.BT_Dual));
                                break;
                            case EFCT.SetValue:
                                switch (mctrl.Settings.BtSearchConnected)
                                {
                                    case BluetoothType.LE:
                                        cell.SelectedIndex = 1; break;
                                    case BluetoothType.Dual:
                                        cell.SelectedIndex = 2; break;

                                    default:
                                        cell.SelectedIndex = 0; break;
                                }
                                break;
                            case EFCT.GetValue:
                                switch (cell.SelectedIndex)
                                {
                                    case 1: mctrl.Settings.BtSearchConnected = BluetoothType.LE; break;
                                    case 2: mctrl.Settings.BtSearchConnected = BluetoothType.Dual; break;

                                    default: mctrl.Settings.BtSearchConnected = BluetoothType.None; break;
                                }
                                break;
                            case EFCT.Compare:
                                switch (cell.SelectedIndex)
                                {
                                    case 1: result = (mctrl.Settings.BtSearchConnected == BluetoothType.LE); break;
                                    case 2: result = (mctrl.Settings.BtSearchConnected == BluetoothType.Dual); break;

                                    default: result = (mctrl.Settings.BtSearchConnected == BluetoothType.None); break;
                                }
                                break;
                        }
                        break;
                    case IDXP.SearchCheckService:
                        switch (fct)
                        {
                            case EFCT.Create:
                                // Adds a switch under the SearchLE group.
                                entries.AddSwitch(id, (int)IDXP.SearchLE);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.BtHint_ServiceSearchFilter);
                                break;
                            case EFCT.SetValue:
                                cell.IsToogled = mctrl.Settings.BtSearchCheckService;
                                break;
                            case EFCT.GetValue:
                                mctrl.Settings.BtSearchCheckService = cell.IsToogled;
                                break;
                            case EFCT.Compare:
                                result = (cell.IsToogled == mctrl.Settings.BtSearchCheckService);
                                break;
                        }
                        break;
                }
            }

            // For Compare this is the match result, and for Visible it is the platform check or
            // true. For every other phase it is the null check made at the start.
            return result;
        }



    }
}

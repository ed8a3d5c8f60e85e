/*
 * Builds a settings screen whose rows sit in connection, device and program groups, each row tied
 * to a value in mctrl.Settings or ProgSettings. The constructor gives an EntryAssistant two
 * callbacks, GroupFunction and EntryFunction. Each gets an IDXP number and an EFCT code and
 * carries out that function for the group or row: create, caption, visibility, editability, load a
 * value into the cell, store it back, compare, or react to a change. Rows that open sub-pages push
 * a modal page, and the page's closed handler refreshes the affected rows through SetParam. A
 * change of connection type, test mode, Bluetooth type or language causes a wider rebuild or
 * recaption, because the visibility, captions and lists of many rows are computed from those
 * values.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NORDELIX.Params;
using static NORDELIX.Soft.App.CPM;
using NORDELIX.Cells;
using NORDELIX.Com;
using NORDELIX.Soft.Logger;
using NORDELIX.DL;

namespace NORDELIX.Soft.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : ContentPage
	{
        /// <summary>
        /// Group IDs are 1000, 2000 and 3000, and row IDs are numbered just above their group. The
        /// group a row joins is not taken from its number: each Create case in EntryFunction passes
        /// the group ID explicitly. Ext_ rows are numbered among the regular rows of their section.
        /// </summary>
        enum IDXP                              // Parameter-Index-Zuordnung
        {
            /// <summary>
            /// Zero names no group or row. No case in GroupFunction or EntryFunction handles it, so
            /// a call with this ID only returns the initial null-check result.
            /// </summary>
            None  = 0,

            Com                 = 1000,
              Com_Type          = 1001,
              Com_CommModules   = 1002,
              Com_BT_Category   = 1003,
              Com_BT_Type       = 1004,
              Com_BT_SearchTime = 1005,
              Com_BT_SearchReset= 1006,
              Ext_BT_ShowAll    = 1007,
              Com_BT_Devices    = 1008,
              Com_BT_Extended   = 1009,
              Com_SerialPort    = 1010,
              Com_TcpHost       = 1011,
              Com_TcpPort       = 1012,
              Com_TcpRfcMode    = 1013,
              Com_Speed         = 1014,
              Com_Remember      = 1015,

            Dev                 = 2000,
              Ext_XModem        = 2001,
              Dev_Search        = 2002,
              Dev_Address       = 2003,
              Dev_TimeSync      = 2004,
              Ext_ReadDataLog   = 2005,
              Ext_ReadMode      = 2006,
              Dev_PreConf       = 2007,
              Ext_PreConfType   = 2008,
              Ext_PreConfCount  = 2009,
              Ext_PreConfFrom   = 2010,
              Ext_BootWait      = 2011,
              Ext_BootRestart   = 2012,

            Prg                 = 3000,
              Prg_Version               = 3001,
              Prg_Language              = 3002,
              Prg_DefaultDataFolder     = 3003,
              Ext_DebugMessages         = 3004
        }

        /// <summary>
        /// Shared controller from MainControl.GetInstance(). Its Settings object holds most values
        /// the rows read and write, and its Pages.Current is set each time this page appears.
        /// </summary>
        readonly MainControl             mctrl;
        /// <summary>
        /// Fixed to ProgPageID.Settings. It is given to the EntryAssistant, written to
        /// Pages.Current in OnAppearing and sent back in the PageClosedEventArgs from ClosePage.
        /// </summary>
        readonly ProgPageID              pageid;
        /// <summary>
        /// Close callback from the creator, and it may be null. ClosePage checks it to choose
        /// between handing the close to the creator and popping the modal page itself.
        /// </summary>
        readonly EventHandler<PageClosedEventArgs> onClosed;
        /// <summary>
        /// Holds the grouped cells and calls back into GroupFunction and EntryFunction for each
        /// group and row action this page needs.
        /// </summary>
        readonly EntryAssistant          entries;

        /// <summary>
        /// Copy of UserAppTestMode, taken just before the extended permissions page opens. On close
        /// it is compared with the current value to choose between a full rebuild and a refresh of
        /// the version row only.
        /// </summary>
        bool                             testmode;

		/// <summary>
		/// The setup order matters. Styling comes first, then the cell list and both callbacks,
		/// then the three groups, then the list view and navigation, then captions, then values,
		/// and edit mode is switched on last.
		/// </summary>
		public SettingsPage (EventHandler<PageClosedEventArgs> AOnClosed)
		{
			// Hides the platform navigation bar because the page has its own header toolbar, whose
			// back button goes to BtnBackClicked.
			NavigationPage.SetHasNavigationBar (this, false);
            InitializeComponent();
            // Runs after InitializeComponent so the top padding from XAML is kept and only
            // extended. Example: a XAML top of 10 and a PageTopPadding of 20 give a top of 30, and
            // left, right and bottom stay unchanged.
            Padding = new Thickness(Padding.Left, Padding.Top + NORDELIX.Sys.AppCore.PageTopPadding, Padding.Right, Padding.Bottom);

            onClosed = AOnClosed;
            mctrl = MainControl.GetInstance();
            pageid = ProgPageID.Settings;
            BackgroundColor = AppColor.Background;
            listviewSettings.BackgroundColor = AppColor.Background;
            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            lHeader.TextColor = AppColor.PageToolbarText;

            // CellList starts as a new NordelixCellGroupedList. RebuildPages later casts it back
            // to this type to reach its Groups for the list view.
            entries = new EntryAssistant(pageid);
            entries.CellList = new NordelixCellGroupedList(null);
            // Both callbacks are set before any BuildGroup call, so every callback the assistant
            // makes while building reaches GroupFunction and EntryFunction. The GroupFunction
            // Create case for each ID adds the group and then calls the matching Build method for
            // its rows.
            entries.OnGroupFunction = new GroupFuncDelegate(GroupFunction);
            entries.OnEntryFunction = new EntryFuncDelegate(EntryFunction);
            // The groups are built in the order connection, device, program, one BuildGroup call
            // per group ID from IDXP.
            entries.BuildGroup((int)IDXP.Com);
            entries.BuildGroup((int)IDXP.Dev);
            entries.BuildGroup((int)IDXP.Prg);
            entries.ListView = listviewSettings;
            entries.Navigation = Navigation;

            // Captions run before values. SetCaptions fills each picker's TextList, so the
            // SelectedIndex written by the SetValue cases during SetParams points into a list that
            // already holds its items.
            SetCaptions();
            // The first argument here is false, while RebuildPages and the Consequence cases pass
            // true. The second argument, -1, is not one of the group IDs that the Consequence
            // cases pass in that place.
            entries.SetParams(false, -1);

            // Edit mode is turned on only after every cell holds its stored value and caption.
            entries.EditMode = true;
        }

        // Seitenereignisse -----------------------------------------------
        protected override void OnAppearing()
        {
            // Records this page as the current page in the shared controller every time it
            // appears.
            base.OnAppearing();
            mctrl.Pages.Current = pageid;
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms that the back press is handled. The default
        /// navigation does not run, and the hardware back button goes through ClosePage the same
        /// way as the toolbar button.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ClosePage();
            return true;
        }

        private void BtnBackClicked(object sender, EventArgs e)
        {
            ClosePage();
        }

        /// <summary>
        /// With a callback, closing is left to the creator, and the page ID travels in the event
        /// args. Without one, the page pops itself off the modal stack. PopModalAsync is started
        /// but not awaited.
        /// </summary>
        void ClosePage()
        {
            if (onClosed != null)
                onClosed(this, new PageClosedEventArgs { PageID = pageid });
            else
                Navigation.PopModalAsync();
        }

        // Operationen -------------------------------------------------------
        void EditCommModules(NordelixCellData cell)
        {
            // Opens the communication module page in its Settings mode as a modal page.
            // CommModulesPageClosed handles its return.
            CommModulesPage page = new CommModulesPage(CommModulePageMode.Settings, CommModulesPageClosed);
            Navigation.PushModalAsync(page);
        }

        /// <summary>
        /// Pops the module page, then refreshes two display rows: the module count and the
        /// Bluetooth device count. After that the module list is saved through Comm.
        /// </summary>
        void CommModulesPageClosed(object sender, CommModulePageEventArgs e)
        {
            Navigation.PopModalAsync();
            entries.SetParam((int)IDXP.Com_CommModules, false, -1);
            entries.SetParam((int)IDXP.Com_BT_Devices, false, -1);
            Comm.SaveCommModules();
        }

        void EditBluetoothDevices(NordelixCellData cell)
        {
            // Opens the Bluetooth device list with the Settings destination.
            // EditBluetoothPageClosed pops it and reloads only the Com_BT_Devices count.
            BluetoothDevicesPage page = new BluetoothDevicesPage(BluetoothDestType.Settings, EditBluetoothPageClosed);
            Navigation.PushModalAsync(page);
        }

        void EditBluetoothPageClosed(object sender, BluetoothDeviceSelectedEventArgs e)
        {
            Navigation.PopModalAsync();
            entries.SetParam((int)IDXP.Com_BT_Devices, false, -1);
        }

        void ManageExtendedPermissions(NordelixCellData cell)
        {
            // The snapshot must be taken before the page opens. ExtendedPermissionsPageClosed
            // compares against it after the permissions page has had a chance to change
            // UserAppTestMode.
            testmode = mctrl.Settings.UserAppTestMode;

            ExtendedPermissionsPage page = new ExtendedPermissionsPage(ExtendedPermissionsPageClosed);
            Navigation.PushModalAsync(page);
        }

        void ExtendedPermissionsPageClosed(object sender, PageClosedEventArgs e)
        {
            // Many rows, such as XModem, debug messages and the boot options, report Visible only
            // in test mode. A change therefore rebuilds all groups, and an unchanged mode only
            // reloads the version row.
            if (testmode != mctrl.Settings.UserAppTestMode)
                RebuildPages();
            else
                entries.SetParam((int)IDXP.Prg_Version, false, -1);
        }

        void OpenDefaultDataFolder(NordelixCellData cell)
        {
            // Delegates to the controller's SubControl. The row that calls this,
            // Prg_DefaultDataFolder, reports Visible only on iOS.
            mctrl.SubControl.OpenDefaultDataFolder();
        }

        void RebuildPages()
        {
            // The list view loses its source while the three groups are reset and refilled, and
            // gets the groups back only after all values are reloaded. Used after a
            // connection-type change and after a test-mode change.
            listviewSettings.ItemsSource = null;
            BuildComGroup();
            BuildDeviceGroup();
            BuildProgGroup();
            // Runs after all three groups are rebuilt, with true and -1 as in the constructor's
            // second call, except that the first argument is true here.
            entries.SetParams(true, -1);
            // The cast assumes CellList is the NordelixCellGroupedList set in the constructor.
            listviewSettings.ItemsSource = (entries.CellList as NordelixCellGroupedList).Groups;
        }

        void ManageExtendedBluetoothSettings(NordelixCellData cell)
        {
            // Opens the extended wireless settings page. The row that calls this reports Visible
            // only on Android devices.
            Navigation.PushModalAsync(new BluetoothExtendedSettingsPage(ExtendedBluetoothSettingsPageClosed));
        }

        void ExtendedBluetoothSettingsPageClosed(object sender, PageClosedEventArgs e)
        {
            // Reloads only the Com_BT_Extended row, whose text depends on the connection type.
            entries.SetParam((int)IDXP.Com_BT_Extended, false, -1);
        }

        // Zellen bauen --------------------------------------------------
        void BuildComGroup()
        {
            // The Build methods are called more than once: from the group Create cases, from
            // RebuildPages and, for this group, after a Bluetooth type change. ResetGroup runs
            // each time before the rows are added again.
            entries.ResetGroup((int)IDXP.Com);
            // Every connection row is built whatever the connection type. Each row's Visible case
            // in EntryFunction reports whether it applies to the current type.
            entries.BuildEntry((int)IDXP.Com_Type);
              entries.BuildEntry((int)IDXP.Com_CommModules);
              entries.BuildEntry((int)IDXP.Com_BT_Category);
              entries.BuildEntry((int)IDXP.Com_BT_Type);
              entries.BuildEntry((int)IDXP.Com_BT_SearchTime);
              entries.BuildEntry((int)IDXP.Com_BT_SearchReset);
              entries.BuildEntry((int)IDXP.Ext_BT_ShowAll);
              entries.BuildEntry((int)IDXP.Com_BT_Devices);
              entries.BuildEntry((int)IDXP.Com_BT_Extended);
              entries.BuildEntry((int)IDXP.Com_SerialPort);
              entries.BuildEntry((int)IDXP.Com_TcpHost);
              entries.BuildEntry((int)IDXP.Com_TcpPort);
              entries.BuildEntry((int)IDXP.Com_TcpRfcMode);
              entries.BuildEntry((int)IDXP.Com_Speed);
              entries.BuildEntry((int)IDXP.Com_Remember);
        }
         
        void BuildDeviceGroup()
        {
            // Device rows are built in this order, not in enum order. For example Ext_XModem,
            // numbered first in the 2000 range, is built after Dev_TimeSync. Ext_PreConfType,
            // Ext_PreConfCount and Ext_PreConfFrom are not built here.
            entries.ResetGroup((int)IDXP.Dev);
            entries.BuildEntry((int)IDXP.Dev_Search);
            entries.BuildEntry((int)IDXP.Dev_Address);
            entries.BuildEntry((int)IDXP.Dev_TimeSync);
            entries.BuildEntry((int)IDXP.Ext_XModem);
            entries.BuildEntry((int)IDXP.Dev_PreConf);
            entries.BuildEntry((int)IDXP.Ext_ReadDataLog);
            entries.BuildEntry((int)IDXP.Ext_ReadMode);
            entries.BuildEntry((int)IDXP.Ext_BootWait);
            entries.BuildEntry((int)IDXP.Ext_BootRestart);
        }

        void BuildProgGroup()
        {
            // Program rows. The version row comes first, and selecting it also opens the extended
            // permissions page.
            entries.ResetGroup((int)IDXP.Prg);
            entries.BuildEntry((int)IDXP.Prg_Version);
            entries.BuildEntry((int)IDXP.Prg_Language);
            entries.BuildEntry((int)IDXP.Prg_DefaultDataFolder);
            entries.BuildEntry((int)IDXP.Ext_DebugMessages);
        }

        // Captions-Anpassung ------------------------------------------
        void SetCaptions()
        {
            // Sets the header and then has the assistant recaption the groups and rows. This runs
            // from the constructor and again after a language change.
            lHeader.Text = Localization.Text(IDS.Einstellungen);
            entries.SetCaptions();
        }

        // EntryAssistant ----------------------------------------------
        bool GroupFunction(int AID, EFCT AFuncId, NordelixCellDataGroup AGroup)             
        {
            // Create needs no group object because it is the call that adds the group. Every other
            // function returns false and does nothing when AGroup is null. Example: Create with
            // null gives true, and SetCaptions with null gives false. A non-null group with an ID
            // outside the three cases also returns true.
            bool success = (AFuncId == EFCT.Create) || (AGroup != null);

            if (success)
                switch ((IDXP)AID)
                {
                     // COM -------------------------------------------------
                    case IDXP.Com:
                        // Create adds the group before BuildComGroup resets and fills it with
                        // rows. SetCaptions sets the names, and other function codes fall through
                        // and leave success true.
                        switch (AFuncId)
                        {
                            case EFCT.Create:
                                entries.AddGroup((int)IDXP.Com);
                                BuildComGroup();
                                break;

                            case EFCT.SetCaptions:
                                AGroup.LongName = Localization.Text(IDS.Verbindung);
                                // The short name is the first character of the localized long
                                // name; for example, a caption "Connection" gives "C".
                                // Substring(0, 1) throws ArgumentOutOfRangeException if the
                                // localized text is empty.
                                AGroup.ShortName = AGroup.LongName.Substring(0, 1);
                                break;
                        }
                        break;

                    // DEV ---------------------------------------------------
                    case IDXP.Dev:
                        // Same pattern as the connection group, with the device caption and
                        // BuildDeviceGroup.
                        switch (AFuncId)
                        {
                            case EFCT.Create:
                                entries.AddGroup((int)IDXP.Dev);
                                BuildDeviceGroup();
                                break;

                            case EFCT.SetCaptions:
                                AGroup.LongName = Localization.Text(IDS.Geraet);
                                AGroup.ShortName = AGroup.LongName.Substring(0, 1);
                                break;
                        }
                        break;

                    // PRG ---------------------------------------------------
                    case IDXP.Prg:
                        // Same pattern again for the program group, with BuildProgGroup.
                        switch (AFuncId)
                        {
                            case EFCT.Create:
                                entries.AddGroup((int)IDXP.Prg);
                                BuildProgGroup();
                                break;

                            case EFCT.SetCaptions:
                                AGroup.LongName = Localization.Text(IDS.Programm);
                                AGroup.ShortName = AGroup.LongName.Substring(0, 1);
                                break;
                        }
                        break;
                }

            return success;
        }

        bool EntryFunction(int id, EFCT fct, NordelixCellData cell)                        
        {
            // Create and Visible may run without a cell, and every other function needs one,
            // returning false for a null cell. Only the Visible, Editable and Compare cases
            // overwrite success. So a row with no Visible case counts as visible, a row with no
            // Compare counts as unchanged, and Editable stays true except for the wireless
            // category header. Create cases that assign cell do so only to set OnSelected or
            // TitleColor on the new cell. Assigning the parameter does not reach the caller.
            bool success = (fct == EFCT.Create) || (fct == EFCT.Visible) || (cell != null);

            if (success)
                switch ((IDXP)id)
                {
                     // COM -------------------------------------------------
                    case IDXP.Com_Type:
                        // Connection type picker. With no Visible case it is always visible.
                        // TextList is set to Comm.SettingConTypesTitles. SetValue finds the stored
                        // type's position with IndexOf, and GetValue and Compare read the type at
                        // the selected position with ValueAt, so titles and types are matched by
                        // position.
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddPicker(id, (int)IDXP.Com, true);
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Typ);
                                cell.TextList = Comm.SettingConTypesTitles;
                                break;

                            case EFCT.SetValue:
                                cell.SelectedIndex = Comm.SettingConTypes.IndexOf(ProgSettings.ConType);
                                break;

                            case EFCT.GetValue:
                                ProgSettings.ConType = Comm.SettingConTypes.ValueAt(cell.SelectedIndex);
                                break;

                            case EFCT.Compare:
                                success = ProgSettings.ConType == Comm.SettingConTypes.ValueAt(cell.SelectedIndex);
                                break;

                            case EFCT.Consequence:
                                // Most Com and Dev rows compute Visible from the connection type,
                                // so every group is rebuilt and all values are reloaded.
                                RebuildPages();
                                break;
                        }
                        break;

                    case IDXP.Com_CommModules:
                        // Shows how many communication modules exist and opens CommModulesPage
                        // when selected. It reports Visible only for connection type None. There
                        // is no GetValue, and Compare stays true, so the count is never written
                        // back.
                        switch (fct)
                        {
                            case EFCT.Create:
                                cell = entries.AddText(id, (int)IDXP.Com, true);
                                cell.OnSelected = EditCommModules;
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Verbindungen);
                                break;

                            case EFCT.Visible:
                                success = ProgSettings.ConType == ConType.None;
                                break;

                            case EFCT.SetValue:
                                cell.TextVal = Comm.Modules.Count.ToString();
                                break;
                        }
                        break;

                    case IDXP.Com_BT_Category:
                        // Wireless category header. It is created with false where the other rows
                        // pass true, and Editable reports false. It reports Visible only for
                        // connection type None.
                        switch (fct)
                        {
                            case EFCT.Create:
                                cell = entries.AddCategory(id, (int)IDXP.Com, false);
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.DrahtloseVerbindung);
                                break;

                            case EFCT.Visible:
                                success = ProgSettings.ConType == ConType.None;
                                break;

                            case EFCT.Editable:
                                success = false;
                                break;
                        }
                        break;

                    case IDXP.Com_BT_Type:
                        // Picker for Classic, Low Energy and Classic + LE. The selected index is
                        // cast directly to and from BluetoothType, so list positions 0, 1 and 2
                        // must match that enum's values. It reports Visible only for a Bluetooth
                        // connection when not running on iOS.
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddPicker(id, (int)IDXP.Com, true);
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Uebertragungssystem);
                                // Cleared before refilling because captions can be set more than
                                // once, in the constructor and after a language change. Without
                                // the Clear the three items would be appended again.
                                cell.TextList.Clear();
                                cell.TextList.Add(Localization.Text(IDS.BT_Classic));
                                cell.TextList.Add(Localization.Text(IDS.BT_LowEnergy));
                                cell.TextList.Add(Localization.Text(IDS.BT_Classic) + " + LE");
                                break;

                            case EFCT.Visible:
                                success = (ProgSettings.ConType == ConType.BT) && (Device.RuntimePlatform != "iOS");
                                break;

                            case EFCT.SetValue:
                                cell.SelectedIndex = (int)mctrl.Settings.BtType;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.BtType = (BluetoothType)cell.SelectedIndex;
                                break;

                            case EFCT.Compare:
                                success = (int)mctrl.Settings.BtType == cell.SelectedIndex;
                                break;

                            case EFCT.Consequence:
                                // The search reset row's visibility depends on the Bluetooth type,
                                // so the connection rows are rebuilt and only the connection
                                // group's values are reloaded. The device and program groups are
                                // left as they are.
                                BuildComGroup();
                                entries.SetParams(true, (int)IDXP.Com);
                                break;
                        }
                        break;

                    case IDXP.Com_BT_SearchTime:
                        // Search time in milliseconds, stored as entered with no range check here.
                        // It reports Visible for a Bluetooth connection and for connection type
                        // None.
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddIntEdit(id, (int)IDXP.Com, true);
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.GeraeteSuchen);
                                cell.Unit = "ms";
                                break;

                            case EFCT.Visible:
                                success = (ProgSettings.ConType == ConType.BT) || (ProgSettings.ConType == ConType.None);
                                break;

                            case EFCT.SetValue:
                                cell.IntVal = mctrl.Settings.BtSearchTime;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.BtSearchTime = cell.IntVal;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.BtSearchTime == cell.IntVal;
                                break;
                        }
                        break;

                    case IDXP.Com_BT_SearchReset:
                        // The switch is the inverse of BtQuicksearch, so on means quick search is
                        // off. Example: BtQuicksearch true shows the switch off, and switching it
                        // on stores false. Compare applies the same inversion.
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddSwitch(id, (int)IDXP.Com, true);
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.SuchergebnisseZuruecksetzen);
                                break;

                            case EFCT.Visible:
                                // On Bluetooth, reset is offered only for types above
                                // Classic, that is LE or Classic + LE.
                                success = (ProgSettings.ConType == ConType.None) || ((ProgSettings.ConType == ConType.BT) && (mctrl.Settings.BtType > BluetoothType.Classic));
                                break;

                            case EFCT.SetValue:
                                cell.IsToogled = !mctrl.Settings.BtQuicksearch;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.BtQuicksearch = !cell.IsToogled;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.BtQuicksearch == !cell.IsToogled;
                                break;
                        }
                        break;

                    case IDXP.Ext_BT_ShowAll:
                        // Drawn with the ListItemTitleFuE title color. It reports Visible only in
                        // test mode, and then only for a Bluetooth or None connection.
                        switch (fct)
                        {
                            case EFCT.Create:
                                cell = entries.AddSwitch(id, (int)IDXP.Com, true);
                                cell.TitleColor = AppColor.ListItemTitleFuE;
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.alle_anzeigen);
                                break;

                            case EFCT.Visible:
                                success = mctrl.Settings.UserAppTestMode && ((ProgSettings.ConType == ConType.BT) || (ProgSettings.ConType == ConType.None));
                                break;

                            case EFCT.SetValue:
                                cell.IsToogled = mctrl.Settings.BtShowAll;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.BtShowAll = cell.IsToogled;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.BtShowAll == cell.IsToogled;
                                break;
                        }
                        break;

                    case IDXP.Com_SerialPort:
                        // Picker listing COM1 to COM50; the stored port number is the index plus
                        // one. Example: Comport 3 selects index 2, shown as COM3, and picking
                        // index 4 (COM5) stores 5. A stored Comport of 0 would give index -1. It
                        // reports Visible only for a serial connection.
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddPicker(id, (int)IDXP.Com, true);
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Port);
                                cell.TextList.Clear();
                                for (int i = 1; i <= 50; i++)
                                    cell.TextList.Add("COM" + i);
                                break;

                            case EFCT.Visible:
                                success = ProgSettings.ConType == ConType.Serial;
                                break;

                            case EFCT.SetValue:
                                cell.SelectedIndex = mctrl.Settings.Comport - 1;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.Comport = cell.SelectedIndex + 1;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.Comport == cell.SelectedIndex + 1;
                                break;
                        }
                        break;

                    case IDXP.Com_BT_Extended:
                        // Opens the extended wireless settings when selected and reports Visible
                        // only on Android devices. SetCaptions and SetValue both set the text, and
                        // SetValue leaves it empty for connection type None. With no GetValue,
                        // Compare always reports equal.
                        switch (fct)
                        {
                            case EFCT.Create:
                                cell = entries.AddText(id, (int)IDXP.Com, true);
                                cell.OnSelected = ManageExtendedBluetoothSettings;
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.ErweiterteEinstellungen);
                                cell.TextVal = Localization.Text(IDS.DrahtloseVerbindung);
                                break;

                            case EFCT.Visible:
                                success = NORDELIX.Sys.AppCore.IsAndroidDevice;
                                break;

                            case EFCT.SetValue:
                                cell.TextVal = ProgSettings.ConType == ConType.None? "": Localization.Text(IDS.DrahtloseVerbindung);
                                break;

                            case EFCT.Compare:
                                success = true;
                                break;
                        }
                        break;

                    case IDXP.Com_BT_Devices:
                        // Shows the count of Comm.Bluetooth.CustomInfos and opens
                        // BluetoothDevicesPage when selected. It is reloaded after both the module
                        // page and the device page close. It reports Visible for Bluetooth and
                        // None connections.
                        switch (fct)
                        {
                            case EFCT.Create:
                                cell = entries.AddText(id, (int)IDXP.Com, true);
                                cell.OnSelected = EditBluetoothDevices;
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Geraete);
                                break;

                            case EFCT.Visible:
                                success = (ProgSettings.ConType == ConType.BT) || (ProgSettings.ConType == ConType.None);
                                break;

                            case EFCT.SetValue:
                                cell.TextVal = Comm.Bluetooth.CustomInfos.Count.ToString();
                                break;
                        }
                        break;

                    case IDXP.Com_Remember:
                        // Visible returns false in every state, while SetValue, GetValue and
                        // Compare still read and write BtRemember.
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddSwitch(id, (int)IDXP.Com, true);
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.GeraetMerken);
                                break;

                            case EFCT.Visible:
                                success = false;
                                break;

                            case EFCT.SetValue:
                                cell.IsToogled = mctrl.Settings.BtRemember;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.BtRemember = cell.IsToogled;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.BtRemember == cell.IsToogled;
                                break;
                        }
                        break;

                    case IDXP.Com_Speed:
                        // Four speeds mapped to baud rates: index 0 is 9600, 1 is 19200, 2 is
                        // 57600 and 3 is 115200. The caption gets an RFC- prefix for an INet
                        // connection. It reports Visible only where Comm.BaudIsVariable returns
                        // true for the connection type.
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddPicker(id, (int)IDXP.Com, true);
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = ((ProgSettings.ConType == ConType.INet)? "RFC-": "") + Localization.Text(IDS.Geschwindigkeit);
                                cell.TextList.Clear();
                                cell.TextList.Add(Localization.Text(IDS.langsam_f));
                                cell.TextList.Add(Localization.Text(IDS.normal_f));
                                cell.TextList.Add(Localization.Text(IDS.schnell_f));
                                cell.TextList.Add(Localization.Text(IDS.sehr_schnell_f));
                                break;

                            case EFCT.Visible:
                                success = Comm.BaudIsVariable(ProgSettings.ConType);
                                break;

                            case EFCT.SetValue:
                                // A stored rate outside the four, for example 38400, selects index
                                // 0. GetValue would then store 9600, and Compare at index 0 tests
                                // for 9600, so for 38400 it reports a difference.
                                cell.SelectedIndex = mctrl.Settings.DlBaud switch
                                {
                                    19200 => 1,
                                    57600 => 2,
                                    115200 => 3,
                                    _ => 0,
                                };
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.DlBaud = cell.SelectedIndex switch
                                {
                                    1 => 19200,
                                    2 => 57600,
                                    3 => 115200,
                                    _ => 9600,
                                };
                                break;

                            case EFCT.Compare:
                                success = cell.SelectedIndex switch
                                {
                                    1 => mctrl.Settings.DlBaud == 19200,
                                    2 => mctrl.Settings.DlBaud == 57600,
                                    3 => mctrl.Settings.DlBaud == 115200,
                                    _ => mctrl.Settings.DlBaud == 9600,
                                };
                                break;
                        }
                        break;

                    case IDXP.Com_TcpHost:
                        // Host text for INet connections, stored and compared as the raw string
                        // with no trimming or checks here.
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddText(id, (int)IDXP.Com, true);
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Host);
                                break;

                            case EFCT.Visible:
                                success = ProgSettings.ConType == ConType.INet;
                                break;

                            case EFCT.SetValue:
                                cell.TextVal = mctrl.Settings.TcpHost;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.TcpHost = cell.TextVal;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.TcpHost == cell.TextVal;
                                break;
                        }
                        break;

                    case IDXP.Com_TcpPort:
                        // TCP port for INet connections, stored as the entered integer with no
                        // range check here.
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddIntEdit(id, (int)IDXP.Com, true);
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Port);
                                break;

                            case EFCT.Visible:
                                success = ProgSettings.ConType == ConType.INet;
                                break;

                            case EFCT.SetValue:
                                cell.IntVal = mctrl.Settings.TcpPort;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.TcpPort = cell.IntVal;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.TcpPort == cell.IntVal;
                                break;
                        }
                        break;

                    case IDXP.Com_TcpRfcMode:
                        // RFC mode switch, shown only for INet connections, read and written one
                        // to one from TcpRfcMode.
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddSwitch(id, (int)IDXP.Com, true);
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.RfcModus);
                                break;

                            case EFCT.Visible:
                                success = ProgSettings.ConType == ConType.INet;
                                break;

                            case EFCT.SetValue:
                                cell.IsToogled = mctrl.Settings.TcpRfcMode;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.TcpRfcMode = cell.IsToogled;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.TcpRfcMode == cell.IsToogled;
                                break;
                        }
                        break;

                    // DEV ---------------------------------------------------
                    case IDXP.Ext_XModem:
                        // Test-mode picker for Automatic, Force and Ignore. SetValue and Compare
                        // use XModemModeIndex directly as the picker position.
                        switch (fct)
                        {
                            case EFCT.Create:
                                cell = entries.AddPicker(id, (int)IDXP.Dev, true);
                                cell.TitleColor = AppColor.ListItemTitleFuE;
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = "XModem";
                                cell.TextList.Clear();
                                cell.TextList.Add("Automatisch");
                                cell.TextList.Add("Erzwingen");
                                cell.TextList.Add("Ignorieren");
                                break;

                            case EFCT.Visible:
                                success = mctrl.Settings.UserAppTestMode;
                                break;

                            case EFCT.SetValue:
                                cell.SelectedIndex = mctrl.Settings.XModemModeIndex;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.XModemModeIndex = cell.SelectedIndex;
                                // Also copies XModemMode into DL.Settings. The value is read only
                                // after the new index has been stored.
                                DL.Settings.XModemMode = mctrl.Settings.XModemMode;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.XModemModeIndex == cell.SelectedIndex;
                                break;
                        }
                        break;

                    case IDXP.Dev_Search:
                        // Device class picker with four items. The index is cast to and from
                        // DeviceSearchSelectMode, so list positions follow that enum's values. It
                        // reports Visible whenever the connection type is not None.
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddPicker(id, (int)IDXP.Dev, true);
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Geraeteklasse);
                                cell.TextList.Clear();
                                cell.TextList.Add(Localization.Text(IDS.Datenlogger));
                                cell.TextList.Add(Localization.Text(IDS.iModem, false));
                                cell.TextList.Add(Localization.Text(IDS.Datenlogger) + " + " + Localization.Text(IDS.iModem, false));
                                cell.TextList.Add(Localization.Text(IDS.VormVerbindenAuswaehlen));
                                break;

                            case EFCT.Visible:
                                success = ProgSettings.ConType != ConType.None;
                                break;

                            case EFCT.SetValue:
                                cell.SelectedIndex = (int)mctrl.Settings.DlSearchSelectMode;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.DlSearchSelectMode = (DeviceSearchSelectMode)cell.SelectedIndex;
                                break;

                            case EFCT.Compare:
                                success = (int)mctrl.Settings.DlSearchSelectMode == cell.SelectedIndex;
                                break;
                        }
                        break;

                    case IDXP.Dev_Address:
                        // 34 items: Automatic at index 0, then the addresses 0 to 32 at indices 1
                        // to 33. The stored address is the index minus one, so -1 means automatic.
                        // Example: DlAddress 5 selects index 6, shown as 5, and picking index 0
                        // stores -1.
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddPicker(id, (int)IDXP.Dev, true);
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Geraeteadresse);
                                cell.TextList.Clear();
                                cell.TextList.Add(Localization.Text(IDS.Automatisch));
                                for (int i = 0; i <= 32; i++)
                                    cell.TextList.Add(i.ToString());
                                break;

                            case EFCT.Visible:
                                success = ProgSettings.ConType != ConType.None;
                                break;

                            case EFCT.SetValue:
                                cell.SelectedIndex = mctrl.Settings.DlAddress + 1;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.DlAddress = cell.SelectedIndex - 1;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.DlAddress == cell.SelectedIndex - 1;
                                break;
                        }
                        break;

                    case IDXP.Ext_ReadDataLog:
                        // Test-mode switch for DlReadDataLog, shown with the ListItemTitleFuE
                        // title color.
                        switch (fct)
                        {
                            case EFCT.Create:
                                cell = entries.AddSwitch(id, (int)IDXP.Dev, true);
                                cell.TitleColor = AppColor.ListItemTitleFuE;
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = "Werteprotokoll";
                                break;

                            case EFCT.Visible:
                                success = mctrl.Settings.UserAppTestMode;
                                break;

                            case EFCT.SetValue:
                                cell.IsToogled = mctrl.Settings.DlReadDataLog;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.DlReadDataLog = cell.IsToogled;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.DlReadDataLog == cell.IsToogled;
                                break;
                        }
                        break;

                    case IDXP.Ext_ReadMode:
                        // Visible returns false in every state, while the value functions still
                        // map DlReadDataRequestWithRxReady to the switch.
                        switch (fct)
                        {
                            case EFCT.Create:
                                cell = entries.AddSwitch(id, (int)IDXP.Dev, true);
                                cell.TitleColor = AppColor.ListItemTitleFuE;
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = "Ausleseanfrage mit Empfangsbereitschaft";
                                break;

                            case EFCT.Visible:
                                success = false;
                                break;

                            case EFCT.SetValue:
                                cell.IsToogled = mctrl.Settings.DlReadDataRequestWithRxReady;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.DlReadDataRequestWithRxReady = cell.IsToogled;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.DlReadDataRequestWithRxReady == cell.IsToogled;
                                break;
                        }
                        break;

                    case IDXP.Dev_PreConf:
                        // Reports Visible in every state. It edits the pre-confirmation count, and
                        // GetValue also derives the confirmation type from that count.
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddIntEdit(id, (int)IDXP.Dev, true);
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Auslesebeschleunigung);
                                break;

                            case EFCT.Visible:
                                success = true;
                                break;

                            case EFCT.SetValue:
                                cell.IntVal = mctrl.Settings.DlReadDataPreConfCount;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.DlReadDataPreConfCount = cell.IntVal;
                                // A count above zero sets the type to Start, and zero or below
                                // sets None. Example: 3 gives Start and 0 gives None. A Cyclic
                                // type chosen through Ext_PreConfType is replaced by one of these
                                // two each time this row's value is stored.
                                mctrl.Settings.DlReadDataPreConfType = mctrl.Settings.DlReadDataPreConfCount > 0 ? PreConfirmationType.Start : PreConfirmationType.None;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.DlReadDataPreConfCount == cell.IntVal;
                                break;
                        }
                        break;

                    case IDXP.Ext_PreConfType:
                        // Test-mode picker with the mapping 0 None, 1 Start and 2 Cyclic. Any
                        // other stored type shows as index 0, and any other index stores None.
                        switch (fct)
                        {
                            case EFCT.Create:
                                cell = entries.AddPicker(id, (int)IDXP.Dev, true);
                                cell.TitleColor = AppColor.ListItemTitleFuE;
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = "Vorbestätigung BLE";
                                cell.TextList.Clear();
                                cell.TextList.Add("deaktiviert");
                                cell.TextList.Add("nur zum Start");
                                cell.TextList.Add("fortlaufend");
                                break;

                            case EFCT.Visible:
                                success = mctrl.Settings.UserAppTestMode;
                                break;

                            case EFCT.SetValue:
                                cell.SelectedIndex = mctrl.Settings.DlReadDataPreConfType switch
                                {
                                    PreConfirmationType.Start => 1,
                                    PreConfirmationType.Cyclic => 2,
                                    _ => 0,
                                };
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.DlReadDataPreConfType = cell.SelectedIndex switch
                                {
                                    1 => PreConfirmationType.Start,
                                    2 => PreConfirmationType.Cyclic,
                                    _ => PreConfirmationType.None,
                                };
                                break;

                            case EFCT.Compare:
                                success = cell.SelectedIndex switch
                                {
                                    1 => mctrl.Settings.DlReadDataPreConfType == PreConfirmationType.Start,
                                    2 => mctrl.Settings.DlReadDataPreConfType == PreConfirmationType.Cyclic,
                                    _ => mctrl.Settings.DlReadDataPreConfType == PreConfirmationType.None,
                                };
                                break;

                            case EFCT.Consequence:
                                // The count and from-block rows set their title colors from this
                                // type in SetValue, so the device group's values are reloaded to
                                // apply the new colors.
                                entries.SetParams(true, (int)IDXP.Dev);
                                break;
                        }
                        break;

                    case IDXP.Ext_PreConfCount:
                        // Shares DlReadDataPreConfCount with Dev_PreConf, but GetValue here writes
                        // only the count and leaves the confirmation type as it is.
                        switch (fct)
                        {
                            case EFCT.Create:
                                cell = entries.AddIntEdit(id, (int)IDXP.Dev, true);
                                cell.TitleColor = AppColor.ListItemTitleFuE;
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = "Anzahl der Bestätigungen";
                                break;

                            case EFCT.Visible:
                                success = mctrl.Settings.UserAppTestMode;
                                break;

                            case EFCT.SetValue:
                                cell.IntVal = mctrl.Settings.DlReadDataPreConfCount;
                                // The title uses the disabled color when the type is None, and the
                                // ListItemTitleFuE color for Start or Cyclic.
                                cell.TitleColor = mctrl.Settings.DlReadDataPreConfType == PreConfirmationType.None? AppColor.ListItemDisabledText: AppColor.ListItemTitleFuE;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.DlReadDataPreConfCount = cell.IntVal;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.DlReadDataPreConfCount == cell.IntVal;
                                break;
                        }
                        break;

                    case IDXP.Ext_PreConfFrom:
                        switch (fct)
                        {
                            case EFCT.Create:
                                cell = entries.AddIntEdit(id, (int)IDXP.Dev, true);
                                cell.TitleColor = AppColor.ListItemTitleFuE;
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = "Nächste Bestätigung ab Block";
                                break;

                            case EFCT.Visible:
                                success = mctrl.Settings.UserAppTestMode;
                                break;

                            case EFCT.SetValue:
                                cell.IntVal = mctrl.Settings.DlReadDataPreConfFrom;
                                // The title uses the ListItemTitleFuE color only for Cyclic, and
                                // the disabled color for None and Start.
                                cell.TitleColor = mctrl.Settings.DlReadDataPreConfType == PreConfirmationType.Cyclic? AppColor.ListItemTitleFuE: AppColor.ListItemDisabledText;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.DlReadDataPreConfFrom = cell.IntVal;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.DlReadDataPreConfFrom == cell.IntVal;
                                break;
                        }
                        break;

                    case IDXP.Dev_TimeSync:
                        // Time synchronization switch with no visibility condition. The caption
                        // adds the fixed text " (+/- 120 s)" to the localized explanation.
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddSwitch(id, (int)IDXP.Dev, true);
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.ErklaerungGeraetezeitSynchronisieren) + " (+/- 120 s)";
                                break;

                            case EFCT.Visible:
                                success = true;
                                break;

                            case EFCT.SetValue:
                                cell.IsToogled = mctrl.Settings.DlTimeSynchronization;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.DlTimeSynchronization = cell.IsToogled;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.DlTimeSynchronization == cell.IsToogled;
                                break;
                        }
                        break;

                    case IDXP.Ext_BootWait:
                        // Test-mode switch for WaitAfterBoot.
                        switch (fct)
                        {
                            case EFCT.Create:
                                cell = entries.AddSwitch(id, (int)IDXP.Dev, true);
                                cell.TitleColor = AppColor.ListItemTitleFuE;
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = "Nach Update auf Bereitschaft des Geräts warten";
                                break;

                            case EFCT.Visible:
                                success = mctrl.Settings.UserAppTestMode;
                                break;

                            case EFCT.SetValue:
                                cell.IsToogled = mctrl.Settings.WaitAfterBoot;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.WaitAfterBoot = cell.IsToogled;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.WaitAfterBoot == cell.IsToogled;
                                break;
                        }
                        break;

                    case IDXP.Ext_BootRestart:
                        // Test-mode switch for RestartAfterBoot, handled the same way as the wait
                        // switch above.
                        switch (fct)
                        {
                            case EFCT.Create:
                                cell = entries.AddSwitch(id, (int)IDXP.Dev, true);
                                cell.TitleColor = AppColor.ListItemTitleFuE;
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = "Nach Update Gerät neu starten";
                                break;

                            case EFCT.Visible:
                                success = mctrl.Settings.UserAppTestMode;
                                break;

                            case EFCT.SetValue:
                                cell.IsToogled = mctrl.Settings.RestartAfterBoot;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.RestartAfterBoot = cell.IsToogled;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.RestartAfterBoot == cell.IsToogled;
                                break;
                        }
                        break;

                    // PRG ---------------------------------------------------
                    case IDXP.Prg_Version:
                        // Shows the build string from AppVersionInfo. Selecting it opens the
                        // extended permissions page through ManageExtendedPermissions. With no
                        // GetValue, Compare always reports equal.
                        switch (fct)
                        {
                            case EFCT.Create:
                                cell = entries.AddText(id, (int)IDXP.Prg, true);
                                cell.OnSelected = ManageExtendedPermissions;
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Version);
                                break;

                            case EFCT.Visible:
                                success = true;
                                break;

                            case EFCT.SetValue:
                                cell.TextVal = AppVersionInfo.AppBuild();
                                break;

                            case EFCT.Compare:
                                success = true;
                                break;
                        }
                        break;

                    case IDXP.Prg_Language:
                        // Languages in the fixed order German, English, Dutch and Polish, matched
                        // position by position in the switch expressions below. A stored language
                        // outside these shows as German at index 0, and an unknown index stores
                        // German.
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddPicker(id, (int)IDXP.Prg, true);
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Sprache);
                                cell.TextList.Clear();
                                cell.TextList.Add(Localization.LanguageName(Language.German));
                                cell.TextList.Add(Localization.LanguageName(Language.English));
                                cell.TextList.Add(Localization.LanguageName(Language.Dutch));
                                cell.TextList.Add(Localization.LanguageName(Language.Polish));
                                break;

                            case EFCT.Visible:
                                success = true;
                                break;

                            case EFCT.SetValue:
                                cell.SelectedIndex = mctrl.Settings.Language switch
                                {
                                    Language.English => 1,
                                    Language.Dutch => 2,
                                    Language.Polish => 3,
                                    _ => 0
                                };
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.Language = cell.SelectedIndex switch
                                {
                                    1 => Language.English,
                                    2 => Language.Dutch,
                                    3 => Language.Polish,
                                    _ => Language.German
                                };
                                break;

                            case EFCT.Compare:
                                success = cell.SelectedIndex switch
                                {
                                    1 => mctrl.Settings.Language == Language.English,
                                    2 => mctrl.Settings.Language == Language.Dutch,
                                    3 => mctrl.Settings.Language == Language.Polish,
                                    _ => mctrl.Settings.Language == Language.German
                                };
                                break;

                            case EFCT.Consequence:
                                // The new language is applied to Localization before SetCaptions
                                // runs, so the header and captions are read in that language.
                                Localization.Language = mctrl.Settings.Language;
                                SetCaptions();
                                break;
                        }
                        break;

                    case IDXP.Ext_DebugMessages:
                        // Test-mode switch for Debugmode, read and written one to one.
                        switch (fct)
                        {
                            case EFCT.Create:
                                cell = entries.AddSwitch(id, (int)IDXP.Prg, true);
                                cell.TitleColor = AppColor.ListItemTitleFuE;
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = "Debugmeldungen";
                                break;

                            case EFCT.Visible:
                                success = mctrl.Settings.UserAppTestMode;
                                break;

                            case EFCT.SetValue:
                                cell.IsToogled = mctrl.Settings.Debugmode;
                                break;

                            case EFCT.GetValue:
                                mctrl.Settings.Debugmode = cell.IsToogled;
                                break;

                            case EFCT.Compare:
                                success = mctrl.Settings.Debugmode == cell.IsToogled;
                                break;
                        }
                        break;

                    case IDXP.Prg_DefaultDataFolder:
                        // Reports Visible only on iOS. Its text is the localized word for open,
                        // selecting it calls OpenDefaultDataFolder, and Compare always reports
                        // equal.
                        switch (fct)
                        {
                            case EFCT.Create:
                                cell = entries.AddText(id, (int)IDXP.Prg, true);
                                cell.OnSelected = OpenDefaultDataFolder;
                                break;

                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Standardpfad);
                                break;

                            case EFCT.Visible:
                                success = Device.RuntimePlatform == "iOS";
                                break;

                            case EFCT.SetValue:
                                cell.TextVal = Localization.Text(IDS.Oeffnen);
                                break;

                            case EFCT.Compare:
                                success = true;
                                break;
                        }
                        break;
                }

            // For Visible this is the visibility, and for Compare it is whether the stored value
            // and the cell agree. Otherwise it is the null check from the start, or false from the
            // category's Editable case.
            return success;
        }
    }
}

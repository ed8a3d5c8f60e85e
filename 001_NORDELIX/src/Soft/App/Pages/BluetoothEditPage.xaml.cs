/*
 * Shows a Bluetooth device's settings as a list of cells and lets the user edit some of them. An
 * EntryAssistant builds and fills the cells, and for every entry and action it calls back into
 * EntryFunction with an IDXP value and an EFCT code. Cells read their values from the page's own
 * BluetoothDeviceInfo and write edits back into it. Which entries are visible depends on the
 * device type and read mode. Closing the page only raises the onClosed callback with the result
 * and that device; the receiver decides what happens next.
 */
using System;
using NORDELIX.Cells;
using NORDELIX.Com;
using NORDELIX.Sys;
using NORDELIX.Params;
using NORDELIX.DL;
using NORDELIX.DL.ReadData;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace NORDELIX.Soft.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BluetoothEditPage : ContentPage
    {
        /// <summary>
        /// Each value, cast to int, is the entry ID that EntryAssistant receives and hands back to
        /// EntryFunction, where it is cast to IDXP again.
        /// </summary>
        enum IDXP
        {
            Name,
            Address,
            Description,
            RFC,
            Speed,
            ShowAlways
        }
        ProgPageID pageid;
        
        /// <summary>
        /// Cells read from this object on SetValue and write into it on GetValue, and Close passes
        /// it to the receiver.
        /// </summary>
        BluetoothDeviceInfo device;
        EntryAssistant entries;
        Speeds speeds;
        /// <summary>
        /// May be null, which is why Close invokes it with the null-conditional operator.
        /// </summary>
        EventHandler<BluetoothEditedEventArgs> onClosed;

        /// <summary>
        /// Decides which action button is shown and whether the receiver is told to close the page
        /// after the edit.
        /// </summary>
        private BluetoothEditPageMode _pagemode;

        public BluetoothEditPage(BluetoothDeviceInfo deviceinfo, EventHandler<BluetoothEditedEventArgs> onclosed, BluetoothEditPageMode pagemode)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Adds the app-wide top offset to the padding set in XAML and keeps the other three
            // sides unchanged.
            Padding= new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);

            BackgroundColor = AppColor.Background;
            listviewSettings.BackgroundColor = AppColor.Background;
            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            labelHeader.TextColor = AppColor.PageToolbarText;

            pageid = ProgPageID.BtEdit;
            onClosed = onclosed;
            _pagemode = pagemode;

            // Connect mode shows only Continue and Apply mode shows only Apply, so each mode has a
            // single confirm button.
            btnContinue.IsVisible = _pagemode == BluetoothEditPageMode.Connect;
            BtnApply.IsVisible = _pagemode == BluetoothEditPageMode.Apply;

            // Edits made through GetValue go into this new object, not into deviceinfo. Whatever
            // it shares with the caller's object comes only through Parameter.
            device = new BluetoothDeviceInfo {Parameter = deviceinfo.Parameter};


            speeds = new Speeds(true);

            // Routing OnEntryFunction to EntryFunction sends every create, caption, visibility,
            // value and compare request for these cells through that one method.
            entries = new EntryAssistant(pageid)
            {
                CellList = new NordelixCellList(null), OnEntryFunction = EntryFunction
            };

            // The entries are built before the list view is attached, so the SetCaptions and
            // SetParams calls that follow have cells to fill.
            BuildEntries();

            entries.ListView = listviewSettings;
            entries.Navigation = Navigation;
            entries.SetCaptions();
            entries.SetParams(false);
            entries.EditMode = true;
        }

        private void BtnContinuePressed(object sender, EventArgs e)
        {
            Close(ProgPageResult.OK);
        }

        /// <summary>
        /// Back still passes the edited device, so the receiver must check Result before using it.
        /// </summary>
        private void BtnBackPressed(object sender, EventArgs e)
        {
            Close(ProgPageResult.Cancel);
        }

        /// <summary>
        /// Both OK and Cancel produce the same arguments apart from Result. CloseAfterEdit is false
        /// only in Apply mode, where the receiver is expected to keep the page open.
        /// </summary>
        private void Close(ProgPageResult result)
        {
            var args = new BluetoothEditedEventArgs()
            {
                Result = result,
                Device = device,
                Parameter = device.Parameter,
                CloseAfterEdit = _pagemode != BluetoothEditPageMode.Apply
            };

            onClosed?.Invoke(this, args);
        }
        /// <summary>
        /// Builds the entries in enum order. The RFC Consequence branch calls this again after
        /// resetting the group.
        /// </summary>
        private void BuildEntries()
        {
            entries.BuildEntry((int)IDXP.Name); // name
            entries.BuildEntry((int)IDXP.Address); // mac
            entries.BuildEntry((int)IDXP.Description); // description
            entries.BuildEntry((int)IDXP.RFC); // connectionmode
            entries.BuildEntry((int)IDXP.Speed); // speed
            entries.BuildEntry((int)IDXP.ShowAlways); // show always
        }

        /// <summary>
        /// First sets result to true when the action is Create or Visible, or when a cell is
        /// present. Otherwise result is false and nothing runs, so a null cell with any other
        /// action returns false. Visible and Editable replace it with the answer to "shown?" and
        /// "editable?". Compare replaces it with "cell still matches the device". All other actions
        /// leave it true. For example, Name with Editable returns false, so that cell is read-only.
        /// An ID outside the enum returns the initial value unchanged.
        /// </summary>
        private bool EntryFunction(int ID, EFCT FuncId, NordelixCellData Cell)
        {
            var result = (FuncId == EFCT.Create || FuncId == EFCT.Visible || Cell != null);
            if (result)
                switch ((IDXP)ID)
                {
                    case IDXP.Name:
                        switch (FuncId)
                        {
                            case EFCT.Create:
                                entries.AddText(ID);
                                break;
                            case EFCT.SetCaptions:
                                Cell.Title = Localization.Text(IDS.Geraet);
                                break;
                            case EFCT.Visible:
                                result = true;
                                break;
                            case EFCT.Editable:
                                result = false;
                                break;
                            case EFCT.SetValue:
                                Cell.TextVal = device.Name;
                                break;
                            // Name and Address have no GetValue and always compare equal, so they
                            // are display-only and never count as changed.
                            case EFCT.Compare:
                                result = true;
                                break;
                        }
                        break;
                    case IDXP.Address:
                        switch (FuncId)
                        {
                            case EFCT.Create:
                                entries.AddText(ID);
                                break;
                            case EFCT.SetCaptions:
                                Cell.Title = Localization.Text(IDS.Adresse);
                                break;
                            case EFCT.Visible:
                                result = true;
                                break;
                            case EFCT.Editable:
                                result = false;
                                break;
                            case EFCT.SetValue:
                                Cell.TextVal = device.MacAddress;
                                break;
                            case EFCT.Compare:
                                result = true;
                                break;
                        }
                        break;
                    case IDXP.Description:
                        switch (FuncId)
                        {
                            case EFCT.Create:
                                entries.AddText(ID);
                                break;
                            case EFCT.SetCaptions:
                                Cell.Title = Localization.Text(IDS.Bezeichnung);
                                break;
                            case EFCT.Visible:
                                result = true;
                                break;
                            case EFCT.SetValue:
                                Cell.TextVal = device.CustomName;
                                break;
                            case EFCT.GetValue:
                                device.CustomName = Cell.TextVal;
                                break;
                            case EFCT.Compare:
                                // Uses the culture-sensitive string.Compare, under which two null
                                // strings are equal, so an unset name and an untouched empty cell
                                // do not count as a change.
                                result = string.Compare(Cell.TextVal, device.CustomName) == 0;
                                break;
                        }
                        break;
                    case IDXP.RFC:
                        switch (FuncId)
                        {
                            case EFCT.Create:
                                entries.AddSwitch(ID);
                                break;
                            case EFCT.SetCaptions:
                                // This caption is a fixed literal and is not passed through
                                // Localization.
                                Cell.Title = "BTA";
                                break;
                            case EFCT.Visible:
                                // The read-mode switch only applies to Classic devices. LE devices
                                // get the ShowAlways switch instead.
                                result = device.Type == BluetoothType.Classic;
                                break;
                            case EFCT.SetValue:
                                Cell.IsToogled = device.ReadMode == BluetoothReadMode.BTA;
                                break;
                            case EFCT.GetValue:
                                // The switch maps on to BTA and off to Internal, so there is no third
                                // read mode.
                                device.ReadMode = Cell.IsToogled ? BluetoothReadMode.BTA : BluetoothReadMode.Internal;
                                break;
                            case EFCT.Compare:
                                result = Cell.IsToogled == (device.ReadMode == BluetoothReadMode.BTA);
                                break;
                            // The Speed entry's visibility depends on device.ReadMode. So after
                            // this switch changes, the group is cleared, rebuilt and refilled. For
                            // example, turning BTA on for a Classic device makes the Speed picker
                            // appear.
                            case EFCT.Consequence:
                                entries.ResetGroup();
                                this.BuildEntries();
                                entries.SetParams(true);
                                break;
                        }
                        break;
                    case IDXP.Speed:
                        switch (FuncId)
                        {
                            case EFCT.Create:
                                entries.AddPicker(ID);
                                break;
                            case EFCT.SetCaptions:
                                Cell.Title = Localization.Text(IDS.Geschwindigkeit);
                                // Clearing first keeps a repeated SetCaptions from adding
                                // duplicate entries. The list follows the same index order as
                                // speeds, so a picker index maps straight to a speeds entry.
                                Cell.TextList.Clear();
                                for (int i = 0; i < speeds.Count; i++)
                                {
                                    Cell.TextList.Add(speeds[i].Description);
                                }
                                break;
                            case EFCT.Visible:
                                // Speed is only shown when both conditions hold: a Classic device
                                // that reads in BTA mode.
                                result = device.Type == BluetoothType.Classic && device.ReadMode == BluetoothReadMode.BTA;
                                break;
                            case EFCT.SetValue:
                                Cell.SelectedIndex = speeds.FindIndex(device.ReadSpeed);
                                break;
                            case EFCT.GetValue:
                                // Turns the picker index back into a baud value through speeds,
                                // passing the current ReadSpeed along with the index.
                                device.ReadSpeed = speeds.GetBaud(Cell.SelectedIndex, device.ReadSpeed);

                                break;
                            case EFCT.Compare:
                                // Compares indexes rather than baud values, because the picker
                                // holds only an index.
                                result = Cell.SelectedIndex == speeds.FindIndex(device.ReadSpeed);
                                break;
                        }
                        break;
                    case IDXP.ShowAlways:
                        switch (FuncId)
                        {
                            case EFCT.Create:
                                entries.AddSwitch(ID);
                                break;
                            case EFCT.SetCaptions:
                                Cell.Title = Localization.Text(IDS.ImmerAlsSuchergebnisAnzeigen);
                                break;
                            case EFCT.Visible:
                                // ShowAlways only applies to LE devices, which is the opposite of
                                // the RFC switch's condition.
                                result = device.Type == BluetoothType.LE;
                                break;
                            case EFCT.SetValue:
                                Cell.IsToogled = device.ShowAlways;
                                break;
                            case EFCT.GetValue:
                                device.ShowAlways = Cell.IsToogled;
                                break;
                            case EFCT.Compare:
                                result = Cell.IsToogled == device.ShowAlways;
                                break;
                        }
                        break;
                }
            return result;
        }


    }
}

namespace NORDELIX.Soft.App.Pages
{
    using NORDELIX.Sys;
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;
    /// <summary>
    /// Page to select the wireless device
    /// </summary>
    public partial class BluetoothPairedPage : ContentPage
    {
        /// <summary>
        /// Starting ? Wait while other events are processed
        /// </summary>
        private readonly bool _init;
        /// <summary>
        /// The scan process is active
        /// </summary>
        private bool _searching;
        /// <summary>
        /// The selected selected row
        /// </summary>
        private int _selectedIndex;
        /// <summary>
        /// Provides the data for the list view
        /// </summary>
        private readonly List<EntryPage.EntryPageListData> _listdata;
        /// <summary>
        /// Event handler
        /// </summary>
        private readonly EventHandler<BluetoothFixedTargetEventArgs> _onFinished;
        private readonly BluetoothFixedTargetList FixedTargetList;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="identifier">Target device address</param>
        /// <param name="onFinished">Event when the processis finished</param>
        public BluetoothPairedPage(string identifier, EventHandler<BluetoothFixedTargetEventArgs> onFinished)
        {
            // Set before InitializeComponent and the list wiring, so selecting the stored row
            // below does not reach OnSelectListItem and change _selectedIndex while the page is
            // being built.
            _init = true;
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            this.InitializeComponent();
            //the title bar
            this.Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);
            this.BackgroundColor = AppColor.Background;
            this.pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            this.lHeader.TextColor = AppColor.PageToolbarText;
            this.lHeader.Text = Localization.Text(IDS.Geraet);
            //the list view
            this.listView.BackgroundColor = AppColor.Background;
            // The list and its selected index come from the given identifier. The rows below are
            // numbered by position, so a row index and a FixedTargetList index refer to the same
            // device.
            FixedTargetList = new BluetoothFixedTargetList();
            FixedTargetList.Build(identifier);
            _selectedIndex = FixedTargetList.SelectedIndex;
            _onFinished = onFinished;
            _searching = false;
            _listdata = new List<EntryPage.EntryPageListData>();
            for (var index = 0; index < FixedTargetList.Titles.Count; index++)
            {
                _listdata.Add(new EntryPage.EntryPageListData
                {
                    Index = index,
                    Title = FixedTargetList.Titles[index],
                    Selected = (index == _selectedIndex)
                });
            }
            this.listView.ItemsSource = _listdata;
            this.listView.HasUnevenRows = true;
            // A row height of -1, together with HasUnevenRows, lets every row take its height from
            // its own label.
            this.listView.RowHeight = -1;
            this.listView.IsVisible = true;
            this.listView.ItemSelected += this.OnSelectListItem;
            // A selected index outside the list, for example -1 when the identifier is not stored,
            // leaves nothing selected.
            if ((_selectedIndex >= 0) && (_selectedIndex < _listdata.Count))
            {
                this.listView.SelectedItem = _listdata[_selectedIndex];
            }
            // When nothing is selected, SelectedItem is null and the scroll target is null.
            this.listView.ScrollTo(this.listView.SelectedItem, ScrollToPosition.Center, false);
            // Cleared last. After this, user selections update _selectedIndex and the row
            // highlights.
            _init = false;
        }
        /// <summary>
        /// The user has selected a list item 
        /// </summary>
        /// <param name="sender">Calling object</param>
        /// <param name="e">Value</param>
        private void OnSelectListItem(object sender, SelectedItemChangedEventArgs e)
        {
            if (_init)
            {
                return;
            }
            // The row position doubles as the index into FixedTargetList, because each row was
            // added at its own index.
            _selectedIndex = e.SelectedItemIndex;
            for (var index = 0; index < _listdata.Count; index++)
            {
                _listdata[index].Selected = (index == _selectedIndex);
            }
        }

        /// <summary>
        /// The device back button has been pressed
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ClosePage(FixedTargetList.Identifier(_selectedIndex));
            // Returning true marks the back press as handled, so the platform does not pop the
            // page itself; ClosePage does that.
            return true;
        }
        /// <summary>
        /// The back button has been pressed
        /// </summary>
        /// <param name="sender">Calling object</param>
        /// <param name="e">Event data</param>
        private void BtnBackPressed(object sender, EventArgs e)
        {
            ClosePage(FixedTargetList.Identifier(_selectedIndex));
        }
        /// <summary>
        /// Closes the page and ends the flow
        /// </summary>
        /// <param name="identifier">The selected addess</param>
        private void ClosePage(string identifier)
        {
            // The caller is told about the address before the page is popped.
            _onFinished?.Invoke(this, new BluetoothFixedTargetEventArgs(identifier));
            Navigation.PopModalAsync(true);
        }
        /// <summary>
        /// The search button has been pressed
        /// </summary>
        /// <param name="sender">Calling object</param>
        /// <param name="e">Event data</param>
        private void BtnSearchPressed(object sender, EventArgs e)
        {
            if (_searching)
            {
                return;
            }
            // The search page reports through BluetoothSelected. The _searching flag is never set
            // to true in the code shown, so this guard does not block a second push.
            var page = new BluetoothDevicesPage(BluetoothDestType.CommModule, this.BluetoothSelected);
            Navigation.PushModalAsync(page, true);
        }
        /// <summary>
        /// Targetdevice has been selectedf
        /// </summary>
        /// <param name="sender">Calling object</param>
        /// <param name="e">The selected device</param>
        private void BluetoothSelected(object sender, BluetoothDeviceSelectedEventArgs e)
        {
            _searching = false;
            // Closes the search page first. ClosePage then pops this page, so a chosen device
            // closes both modal pages.
            Navigation.PopModalAsync(true);

            CPM.Comm.Bluetooth.StopScan();
            // A null DeviceInfo, meaning the search ended without a device, leaves this page open
            // with its current selection.
            if (e.DeviceInfo != null)
            {
                ClosePage(e.DeviceInfo.Identifier);
            }
        }
    }
}

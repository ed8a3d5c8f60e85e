/*
 * Shows a list of Bluetooth devices in one of two ways. In Settings mode it lists the saved
 * entries, which can be edited, deleted, backed up and restored. In the other modes it scans for
 * devices so one can be picked and handed back through the onClosed callback. The constructor puts
 * this page's handlers into the shared CPM.Comm.Bluetooth.Events slots. Found devices and state
 * changes then arrive through EventDeviceFound and EventNotifyState, which move the work onto the
 * main thread before it touches the list. Every list access branches on searchtype between a flat
 * list and a grouped list, so InitList has to run again whenever searchtype changes. Edits made on
 * BluetoothEditPage are written into CPM.Comm.Bluetooth.CustomInfos. Settings mode persists them
 * when the page closes, and the other modes persist them right after each edit.
 */
using NORDELIX.Cells;
using NORDELIX.Com;
using NORDELIX.Sys;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORDELIX.Soft.App.Pages
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BluetoothDevicesPage : ContentPage
	{
		#region Private members
		/// <summary>
		/// Shared controller. Pages.Current records which page is in front; this page sets it back
		/// to pageid after each child page closes, and some guards below compare against it.
		/// </summary>
		private MainControl mctrl;
		private ProgPageID pageid;
		/// <summary>
		/// Picks the behaviour. Settings shows saved devices with delete buttons. Printer accepts
		/// only Classic devices and may close by itself on FixedTarget. Any other mode scans and
		/// lets the user pick.
		/// </summary>
		private BluetoothDestType _pagemode;
		/// <summary>
		/// When null, ClosePage pops this page itself; otherwise the callback gets the result and
		/// the page does not pop.
		/// </summary>
		private EventHandler<BluetoothDeviceSelectedEventArgs> onClosed;
		/// <summary>
		/// Taken from BtShowAll. In modes other than Printer and Settings it lets unnamed devices
		/// and non-matching Classic devices through AddDevice.
		/// </summary>
		private bool showall;
		/// <summary>
		/// Makes OnAppearing load or scan only on the first appearance, so coming back from a child
		/// page keeps the current list.
		/// </summary>
		private bool firststart;
		private bool deletemode;
		/// <summary>
		/// True while the constructor runs, so PickerBtType_SelectedIndexChanged does not rebuild
		/// the list during setup.
		/// </summary>
		private bool initialising;
		/// <summary>
		/// Latch set once CheckAutoContinue has closed the page for FixedTarget; later device or
		/// state events then return at once.
		/// </summary>
		private bool _autocontinue;
		#endregion

		#region Variables
		public BluetoothDeviceInfo SelectedDevice;
		private NordelixCellDataBluetoothInfo selectedEdit;
		/// <summary>
		/// Identifier that Printer mode is restricted to, compared case-insensitively. An empty or
		/// blank value means no restriction.
		/// </summary>
		private string FixedTarget = "";

		/// <summary>
		/// Decides the list shape. Dual builds the grouped list with two groups (indexes 0 and 1);
		/// any other value builds the flat list. Settings mode takes it from BtSettingsType, the
		/// other modes from BtType.
		/// </summary>
		private BluetoothType searchtype;
		/// <summary>
		/// Exactly one of these two lists is non-null after InitList; the other is set to null.
		/// </summary>
		private NordelixCellBluetoothInfoList simpledevicelist;
		private NordelixCellBluetoothInfoGroupedList groupeddevicelist;
		#endregion

		#region ctor, Events ....
		public BluetoothDevicesPage(BluetoothDestType APageMode, EventHandler<BluetoothDeviceSelectedEventArgs> AOnClosed)
		{
			NavigationPage.SetHasNavigationBar(this, false);
			
			firststart = true;
			InitializeComponent();
			initialising = true;
				
			Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);
			onClosed = AOnClosed;
			mctrl = MainControl.GetInstance();		
			pageid = ProgPageID.BtDevices;
			_pagemode = APageMode;
			BackgroundColor = AppColor.Background;
			listviewDevices.BackgroundColor = AppColor.Background;
			pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
			// Settings and CommModule show the devices title and the other modes show the connect
			// title; the line further down may replace it for a fixed target.
			lHeader.Text = (_pagemode == BluetoothDestType.Settings || _pagemode == BluetoothDestType.CommModule) ? Localization.Text(IDS.Geraete) : Localization.Text(IDS.Verbinden);
			lHeader.TextColor = AppColor.PageToolbarText;
			gridMenu.BackgroundColor = AppColor.Background;
			gridMenu.IsVisible = (_pagemode == BluetoothDestType.Settings);
			searchtype = (_pagemode == BluetoothDestType.Settings) ? mctrl.Settings.BtSettingsType : mctrl.Settings.BtType;
			InitList();
			
			// The handler casts SelectedIndex straight back to BluetoothType, so the order of
			// these three items has to follow the enum's numeric values.
			PickerBtType.Items.Add(Localization.Text(IDS.BT_Classic));
			PickerBtType.Items.Add(Localization.Text(IDS.BT_LowEnergy));
			PickerBtType.Items.Add(Localization.Text(IDS.BT_Classic) + " + LE");
			PickerBtType.SelectedIndex = (int)mctrl.Settings.BtSettingsType;
			PickerBtType.IsVisible = (Device.RuntimePlatform != Device.iOS);
			PickerBtType.SelectedIndexChanged += PickerBtType_SelectedIndexChanged;
			
			listviewDevices.ItemTapped += ListItemTapped;
			// These are plain assignments, so this page replaces whatever handlers were in the
			// shared slots before.
			CPM.Comm.Bluetooth.Events.OnNotifyState = EventNotifyState;
			CPM.Comm.Bluetooth.Events.OnDeviceFound = EventDeviceFound;
			showall = mctrl.Settings.BtShowAll;
			_autocontinue = false;
			FixedTarget = "";

			if (_pagemode == BluetoothDestType.Printer)
			{				
				// FixedTarget is read only when the global connection type is BT and the selected
				// module also connects over BT; otherwise it stays empty.
				if ((ProgSettings.ConType == NORDELIX.Com.ConType.BT) && CPM.Comm.SelectedModule != null)
				{
					if (CPM.Comm.SelectedModule.ConType == NORDELIX.Com.ConType.BT)
					{
						FixedTarget = CPM.Comm.SelectedModule.Parameter.BT.FixedTarget;
					}
				}
			}

			if (_pagemode == BluetoothDestType.Printer)
			{
				if (!String.IsNullOrWhiteSpace(FixedTarget))
				{
					// Uses the title stored for the fixed target, passing the connect text as the
					// second argument.
					lHeader.Text = CPM.Comm.Bluetooth.FindCustomInfoTitle(FixedTarget, Localization.Text(IDS.Verbinden));
				}
			}
			initialising = false;
		}

		/// <summary>
		/// Builds the list that matches searchtype and binds it to listviewDevices. In Settings
		/// mode the row button deletes the entry through OnDeleteDevice. In the other modes it
		/// opens the edit page through OnEditDevice. Whether the buttons are visible is controlled
		/// later by DeleteMode.
		/// </summary>
		private void InitList()
		{
			NordelixCellBluetoothInfoButtonMode buttonmode;
			Action<NordelixCellDataBluetoothInfo> buttonevent;
			if (_pagemode == BluetoothDestType.Settings)
			{
				buttonmode = NordelixCellBluetoothInfoButtonMode.Delete;
				buttonevent = OnDeleteDevice;
			}
			else
			{
				buttonmode = NordelixCellBluetoothInfoButtonMode.Settings;
				buttonevent = OnEditDevice;
			}

			if (searchtype == BluetoothType.Dual)
			{
				simpledevicelist = null;

				groupeddevicelist = new NordelixCellBluetoothInfoGroupedList()
				{
					GroupFontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)) * 2,
					ItemFontSize = AppCore.DefaultFontSize
				};
				groupeddevicelist.InitListView(listviewDevices, buttonmode, buttonevent);
				groupeddevicelist.Editmode = true;
			}
			else
			{
				simpledevicelist = new NordelixCellBluetoothInfoList()
				{
					ItemFontSize = AppCore.DefaultFontSize
				};
				simpledevicelist.InitListView(listviewDevices, buttonmode, buttonevent);
				simpledevicelist.Editmode = true;

				groupeddevicelist = null;
			}
		}

		/// <summary>
		/// On the first appearance, Settings mode fills the list from saved entries. The other
		/// modes either start a scan, if BtAutoScan is set, or stop any running scan, refresh the
		/// buttons and check for an auto-close.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			mctrl.Pages.Current = pageid;

			if (firststart)
			{
                if (_pagemode == BluetoothDestType.Settings)
                {
                    ShowSavedDevices();
                }
                else
                {
                    if (mctrl.Settings.BtAutoScan)
                    {
						StartScan();
					}
					else
					{
						CPM.Comm.Bluetooth.StopScan();
						UpdateStateDisplay();
						CheckAutoContinue();
					}
                }
			}
			firststart = false;
		}

		/// <summary>
		/// Returning true consumes the hardware back press; ClosePage does the navigation,
		/// reporting no device.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			ClosePage (null);
			return true;
		}

		private void evBackButtonPressed(object sender, EventArgs e)
		{
			ClosePage (null);
		}

		/// <summary>
		/// Settings mode saves the Bluetooth infos here, which also persists deletes and restores
		/// made on the page. The other modes stop the scan instead. After that, either the callback
		/// receives the device (null on back) or the page pops itself.
		/// </summary>
		private void ClosePage (BluetoothDeviceInfo ADeviceInfo)
		{
			if (_pagemode == BluetoothDestType.Settings)
			{
				CPM.Comm.SaveBluetoothinfos();
			}
			else
			{
				CPM.Comm.Bluetooth.StopScan();
			}

			if (onClosed != null)
			{
				onClosed(this, new BluetoothDeviceSelectedEventArgs(ADeviceInfo));
			}
			else
			{
				Navigation.PopModalAsync(true);
			}
		}

		private void BtnStartClicked(object sender, EventArgs e)
		{
			StartScan();
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Clears the previous selection. The scan itself starts only after the permission check in
		/// CheckScanPrerequisites succeeds.
		/// </summary>
		public void StartScan()
		{
			mctrl.Pages.Current = pageid;
			SelectedDevice = null;

			CheckScanPrerequisites();
		}

		/// <summary>
		/// The scan type is captured on the calling thread, and the permission check runs on a pool
		/// task. The result is sent back to the main thread because ScanPrerequisitesChecked
		/// changes controls.
		/// </summary>
		private void CheckScanPrerequisites()
		{
			BluetoothType scantype = mctrl.Settings.BtType;
			
			Task.Factory.StartNew(async () =>
			{
				BluetoothResult result = new BluetoothResult() { Code = (BluetoothErrorCode)await CPM.Comm.Bluetooth.CheckBluetoothPermissions(false, scantype) };

				if (MainThread.IsMainThread)
				{
					ScanPrerequisitesChecked(result);
				}
				else
				{
					MainThread.BeginInvokeOnMainThread(() =>
					{
						ScanPrerequisitesChecked(result);
					});
				}
			});
		}

		/// <summary>
		/// On OK it empties the list, re-adds saved entries marked ShowAlways that fit BtType, and
		/// then starts the search. On any other code it hides the list, shows the result text and
		/// refreshes the buttons.
		/// </summary>
		private void ScanPrerequisitesChecked(BluetoothResult result)
		{
			if (result.Code == BluetoothErrorCode.OK)
			{
				panelError.IsVisible = false;
				listviewDevices.IsVisible = true;

				if (searchtype == BluetoothType.Dual)
				{
					groupeddevicelist.Groups[0].Clear();
					groupeddevicelist.Groups[1].Clear();
				}
				else
				{
					simpledevicelist.Items.Clear();
				}

				foreach (BluetoothDeviceInfo info in CPM.Comm.Bluetooth.CustomInfos)
				{
					if (info.ShowAlways)
					{
						if (mctrl.Settings.BtType == BluetoothType.Dual || mctrl.Settings.BtType == info.Type)
						{
							// The copy holds only the Parameter, so the list row is a separate
							// object from the stored entry. Passing it through EventDeviceFound
							// applies the same filter and duplicate check as scanned devices.
							BluetoothDeviceInfo doubleinfo = new BluetoothDeviceInfo() { Parameter = info.Parameter };
							EventDeviceFound(doubleinfo);
						}
					}
				}

				StartSearch();
			}
			else
			{
				listviewDevices.IsVisible = false;
				labelError.Text = result.ToString();
				panelError.IsVisible = true;
				UpdateStateDisplay();
			}
		}

		private void StartSearch()
		{
			BluetoothScanParams scaninfo = new BluetoothScanParams()
			{
				Type = mctrl.Settings.BtType,
				Reset = !mctrl.Settings.BtQuicksearch,
				Period = mctrl.Settings.BtSearchTime,
				Agressive = mctrl.Settings.BtSearchAggressive,
				Bonded = mctrl.Settings.BtSearchBonded,
				Connected = mctrl.Settings.BtSearchConnected,
				CheckService = mctrl.Settings.BtSearchCheckService
			};
			CPM.Comm.Bluetooth.StartScan(scaninfo);
		}


		/// <summary>
		/// Handler for the stop button. A device matching FixedTarget may already be in the list,
		/// so the auto-close check runs again.
		/// </summary>
		private void EventStopScan(object sender, EventArgs e)
		{
			CPM.Comm.Bluetooth.StopScan();
			CheckAutoContinue();
		}

		public void EventNotifyState(BluetoothState AState)
		{
			if (MainThread.IsMainThread)
			{
				NotifyState(AState);
			}
			else
			{
				MainThread.BeginInvokeOnMainThread(() => { NotifyState(AState); });
			}
		}

		/// <summary>
		/// The display reads CPM.Comm.Bluetooth.IsScanning rather than the passed state.
		/// </summary>
		private void NotifyState(BluetoothState AState)
		{
			UpdateStateDisplay();
			CheckAutoContinue();
		}

		private void UpdateStateDisplay()
		{
            // Settings mode never scans, so it hides the activity indicator and both scan buttons.
            if (_pagemode == BluetoothDestType.Settings)
            {
				defaultActivityIndicator.IsVisible = false;
				btnStart.IsVisible = false;
				btnStop.IsVisible = false;
			}
            else
            {
				bool isscanning = CPM.Comm.Bluetooth.IsScanning;

				defaultActivityIndicator.IsVisible = isscanning;
				defaultActivityIndicator.IsRunning = isscanning;
				btnStart.IsVisible = !isscanning;
				btnStop.IsVisible = isscanning;
			}
		}

		private void EventDeviceFound(BluetoothDeviceInfo ADeviceInfo)
		{
			if (MainThread.IsMainThread)
			{
				AddDevice(ADeviceInfo);
			}
			else
			{
				MainThread.BeginInvokeOnMainThread(() => { AddDevice(ADeviceInfo); });
			}
		}

		/// <summary>
		/// Decides whether a device gets a row. Printer accepts only Classic devices whose name
		/// does not start with NORDELIX_BT; a null name counts as empty and passes. Settings
		/// accepts all. Other modes accept all when showall is set, and otherwise reject unnamed
		/// devices and accept Classic devices only with the NORDELIX_BT prefix. For example, a
		/// Classic device named NORDELIX_BT_7 is rejected in Printer mode but accepted in the other
		/// scan modes. Accepted devices then get their stored settings merged in, are added to the
		/// list and are checked for an auto-close.
		/// </summary>
		private void AddDevice(BluetoothDeviceInfo deviceinfo)
		{
			if (deviceinfo == null)
			{
				return;
			}

			bool add;
			if (_pagemode == BluetoothDestType.Printer)
			{
				add = (deviceinfo.Type == BluetoothType.Classic && !(deviceinfo.Name ?? "").StartsWith("NORDELIX_BT"));
			}
			else if (_pagemode == BluetoothDestType.Settings)
			{
				add = true;
			}
			else if (showall)
			{
				add = true;
			}
			else if (String.IsNullOrEmpty(deviceinfo.Name))
			{
				add = false;
			}
			else if (deviceinfo.Type == BluetoothType.Classic)
			{
				add = deviceinfo.Name.StartsWith("NORDELIX_BT");
			}
			else
			{
				add = true;
			}
			// ShowAlways overrides the filter above, but a FixedTarget in Printer mode then
			// replaces the whole result with an identifier match.
			add |= deviceinfo.ShowAlways;

			if (_pagemode == BluetoothDestType.Printer)
			{
				if (!String.IsNullOrWhiteSpace(FixedTarget))
				{
					add = (String.Compare(deviceinfo.Identifier, FixedTarget, ignoreCase: true) == 0);
				}
			}

			if (add)
			{
				// DeviceInfo schon vorhanden? 
				add = !((searchtype == BluetoothType.Dual) ? groupeddevicelist.Contains(deviceinfo) : simpledevicelist.Contains(deviceinfo));
			}

			if (add)
			{
				//	-->	gespeicherte Verbindungsinformationen übernehmen
				CPM.Comm.Bluetooth.GetCustomerSettings(deviceinfo);

				if (searchtype == BluetoothType.Dual)
				{
					groupeddevicelist.Add(deviceinfo);
				}
				else
				{
					simpledevicelist.Add(deviceinfo);
				}
				CheckAutoContinue();
			}
		}

		/// <summary>
		/// Keeps SelectedDevice in step with the list selection and sets it to null when the
		/// selection is cleared.
		/// </summary>
		private void ListItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			NordelixCellDataBluetoothInfo data = (NordelixCellDataBluetoothInfo)e.SelectedItem;
			SelectedDevice = (data != null) ? data.DeviceInfo : null;
		}

		/// <summary>
		/// Taps are ignored in delete mode, so only the row delete buttons act. In Settings mode
		/// only saved devices open the editor. In the other modes a saved device closes the page
		/// with that device, and an unknown one opens the edit page, in Device mode for Printer or
		/// Scale mode otherwise.
		/// </summary>
		private void ListItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (DeleteMode)
			{
				return;
			}

			NordelixCellDataBluetoothInfo data = (NordelixCellDataBluetoothInfo)e.Item;
			if (data != null)
			{
				SelectedDevice = data.DeviceInfo;
				if (SelectedDevice != null)
				{
					int index = CPM.Comm.Bluetooth.FindCustomInfoIndex(SelectedDevice);
					if (_pagemode == BluetoothDestType.Settings)
					{
						if (index >= 0)
						{
							// Edit existing BT-Device
							ShowEditPage(BluetoothEditPageMode.Default);
						}
					}
					else
					{
						if (index >= 0)
						{
							ClosePage(SelectedDevice);
						}
						else
						{
							// new Device
							ShowEditPage((_pagemode == BluetoothDestType.Printer) ? BluetoothEditPageMode.Device : BluetoothEditPageMode.Scale);
						}
					}
				}
			}
		}

		/// <summary>
		/// Called by a row's settings button. The row is remembered so DeviceEdited can refresh it
		/// afterwards.
		/// </summary>
		private void OnEditDevice(NordelixCellDataBluetoothInfo data)
		{
			selectedEdit = data;
			SelectedDevice = data.DeviceInfo;

			ShowEditPage();
		}

		private void ShowEditPage(BluetoothEditPageMode mode = BluetoothEditPageMode.Default)
		{
			// Checking Pages.Current stops a second edit page being pushed while one is already
			// open, for example after a double tap.
			if (SelectedDevice != null && mctrl.Pages.Current != ProgPageID.BtEdit)                
			{
				mctrl.Pages.Current = ProgPageID.BtEdit;

                BluetoothEditPage page = new BluetoothEditPage(SelectedDevice, DeviceEdited, mode);
                Navigation.PushModalAsync(page, true);
			}
		}

		/// <summary>
		/// Pops the edit page and then copies the edited parameters into the matching CustomInfos
		/// entry, or appends a new entry that holds only those parameters. Both lists are updated
		/// with the null-conditional operator because only one of them exists. Nothing more happens
		/// when the edit returns no device.
		/// </summary>
		private async void DeviceEdited(object sender, BluetoothEditedEventArgs e)
		{
			await Navigation.PopModalAsync(true);
			mctrl.Pages.Current = pageid;

			SelectedDevice = e.Device;
			if (SelectedDevice != null)
			{
				SelectedDevice.Parameter = e.Parameter;

				// selected DeviceInfo existing in Settings-List?
				BluetoothDeviceInfo selected;
				int selindex = CPM.Comm.Bluetooth.FindCustomInfoIndex(SelectedDevice);
				if (selindex >= 0)
				{
					selected = CPM.Comm.Bluetooth.CustomInfos[selindex];
					selected.Parameter = SelectedDevice.Parameter;
				}
				else
				{
					selected = new BluetoothDeviceInfo() { Parameter = SelectedDevice.Parameter };
					CPM.Comm.Bluetooth.CustomInfos.Add(selected);
				}

				// Settings mode saves in ClosePage instead.
				if (_pagemode != BluetoothDestType.Settings)
				{
					CPM.Comm.SaveBluetoothinfos();
				}
				simpledevicelist?.Update(selected);
				groupeddevicelist?.Update(selected);

				// The page closes only when the editor asked for it and reported OK; otherwise the
				// row that was last opened through its settings button is refreshed.
				if (e.CloseAfterEdit && e.Result == ProgPageResult.OK)
				{
					ClosePage(SelectedDevice);
				}
				else
				{
					selectedEdit?.Update();
				}
			}
		}

		/// <summary>
		/// Acts only in Printer mode with a FixedTarget. It walks every row (both groups when
		/// searchtype is Dual) and closes on the first row whose identifier matches. It runs after
		/// each added device, each state change, a stop, and the first appearance without autoscan.
		/// </summary>
		private void CheckAutoContinue()
		{
			if (_autocontinue)
			{
				return;
			}

			if (_pagemode == BluetoothDestType.Printer)
			{
				if (!String.IsNullOrWhiteSpace(FixedTarget))
				{
					if (searchtype == BluetoothType.Dual)
					{
						for (int i = 0; i < groupeddevicelist.Groups[0].Count; i++)
						{
							NordelixCellDataBluetoothInfo item = groupeddevicelist.Groups[0][i];
							if (CheckAutoContinue(item)) return;
						}

						for (int i = 0; i < groupeddevicelist.Groups[1].Count; i++)
						{
							NordelixCellDataBluetoothInfo item = groupeddevicelist.Groups[1][i];
							if (CheckAutoContinue(item)) return;
						}
					}
					else
					{
						for (int i = 0; i < simpledevicelist.Items.Count; i++)
						{
							NordelixCellDataBluetoothInfo item = simpledevicelist.Items[i];
							if (CheckAutoContinue(item)) return;
						}
					}
				}
			}
		}

		private bool CheckAutoContinue(NordelixCellDataBluetoothInfo item)
		{
			if (item.DeviceInfo != null && String.Compare(item.DeviceInfo.Identifier, FixedTarget, ignoreCase: true) == 0)
			{
				// The latch is set before ClosePage, so any CheckAutoContinue call that follows
				// returns at once.
				_autocontinue = true;
				SelectedDevice = item.DeviceInfo;
				ClosePage(SelectedDevice);
				return true;
			}
			return false;
		}

        /// <summary>
        /// Rebuilds the rows from CustomInfos, keeping entries whose type matches searchtype, or
        /// all entries for Dual. Delete mode is reset first, so the freshly built list starts with
        /// its buttons hidden. Copies go through EventDeviceFound, so duplicates are dropped.
        /// </summary>
        private void ShowSavedDevices()
        {
            mctrl.Pages.Current = pageid;

            if (searchtype == BluetoothType.Dual)
            {
                groupeddevicelist.Groups[0].Clear();
                groupeddevicelist.Groups[1].Clear();
            }
            else
            {
                simpledevicelist.Items.Clear();
            }

            DeleteMode = false;
            foreach (BluetoothDeviceInfo info in CPM.Comm.Bluetooth.CustomInfos)
            {
                if (searchtype == BluetoothType.Dual || searchtype == info.Type)
                {
                    BluetoothDeviceInfo doubleinfo = new BluetoothDeviceInfo { Parameter = info.Parameter };
                    EventDeviceFound(doubleinfo);
                }
            }
			UpdateStateDisplay();
		}

		#region Settings
		/// <summary>
		/// Saves the choice as BtSettingsType, rebuilds the list for the new shape and then fills
		/// it. The order matters because ShowSavedDevices indexes whichever list InitList created.
		/// </summary>
		private void PickerBtType_SelectedIndexChanged(object sender, EventArgs e)
		{
            if (!initialising)
            {
				int index = PickerBtType.SelectedIndex;
                searchtype = (BluetoothType)index;
                mctrl.Settings.BtSettingsType = searchtype;

                InitList();
				ShowSavedDevices();
            }
        }

        private void EventDeleteMode(object sender, EventArgs e)
		{
			DeleteMode = !DeleteMode;
		}

		/// <summary>
		/// Shows or hides the row buttons on whichever list exists and highlights btnDelete while
		/// it is on. It has to be set again after InitList so the new list gets the right state.
		/// </summary>
		private bool DeleteMode
		{
			get { return this.deletemode; }
			set
			{
				this.deletemode = value;
				if (simpledevicelist != null)
				{
					simpledevicelist.ButtonVisible = DeleteMode;
				}
				if (groupeddevicelist != null)
				{
					groupeddevicelist.ButtonVisible = DeleteMode;
				}
				btnDelete.Background = value ? AppColor.SelectedButton : Color.Transparent;
			}
		}

		/// <summary>
		/// Removes the entry from CustomInfos when it is found there, and removes the row in either
		/// case. The change is written to storage only by the save in ClosePage.
		/// </summary>
		private void OnDeleteDevice(NordelixCellDataBluetoothInfo data)
		{
			if (data != null)
			{
				BluetoothDeviceInfo info = data.DeviceInfo;
				if (info != null)
				{
					int selindex = CPM.Comm.Bluetooth.FindCustomInfoIndex(info);
					if (selindex >=0)
					{
						CPM.Comm.Bluetooth.CustomInfos.RemoveAt(selindex);

					}
					if (searchtype == BluetoothType.Dual)
					{
						groupeddevicelist.Delete(info);
					}
					else
					{
						simpledevicelist.Delete(info);
					}
				}
			}
			SelectedDevice = null;
		}

		private void Commando_SaveBackup(object sender, EventArgs e)
		{
			try
			{
				LoadFileEventArgs args = new LoadFileEventArgs(LoadFileMode.Text);
				args.AllowedTypes.Add(".txt");
				mctrl.CheckAndRequestStorageWritePermission(args, ShowSaveBtDevicesPage);
			}
			catch
			{
			}
		}

		/// <summary>
		/// The file picker opens only while this page is in front. The suggested name joins the
		/// localized backup and devices texts and is passed through ValidateFileName.
		/// </summary>
		private void ShowSaveBtDevicesPage(object sender, LoadFileEventArgs e)
		{
			if (e.AccessGranted)
			{
				if (mctrl.Pages.Current == pageid)
				{
					mctrl.Pages.Current = ProgPageID.SaveFile;

					FilePickerPage page = new FilePickerPage(ProgPageID.SaveText, SaveBtDevicesPageClosed);
					string filename = Localization.Text(IDS.Sicherung) + " - " + Localization.Text(IDS.Geraete) + ".txt";

					filename = Core.ValidateFileName(filename, "txt");
					page.FileName = filename;

					Navigation.PushModalAsync(page, true);
				}
			}
			else
			{
				DisplayAlert(
					Localization.Text(IDS.Speichern),
					Localization.Text(IDS.SpeicherzugriffVerweigert),
					Localization.Text(IDS.Ok));
			}
		}

		/// <summary>
		/// Writes the whole CustomInfos list to the chosen path, which is passed through
		/// ValidatePathName with the .txt extension.
		/// </summary>
		private void SaveBtDevicesPageClosed(object sender, PageClosedEventArgs e)
		{
			Navigation.PopModalAsync(true);
			mctrl.Pages.Current = pageid;

			if (e.Result == ProgPageResult.OK)
			{
				CPM.Comm.SaveBluetoothCustomInfos(Core.ValidatePathName(e.Text, ".txt"), CPM.Comm.Bluetooth.CustomInfos);
			}
		}

		private void Commando_RestoreBackup(object sender, EventArgs e)
		{
			try
			{
				LoadFileEventArgs args = new LoadFileEventArgs(LoadFileMode.Text);
				mctrl.CheckAndRequestStorageReadPermission(args, ShowSelectBackupFilePickerStep1);
			}
			catch
			{
			}
		}
			
		/// <summary>
		/// The second step shows UI, so it runs on the main thread; when access is denied, an alert
		/// is shown instead.
		/// </summary>
		private void ShowSelectBackupFilePickerStep1(object sender, LoadFileEventArgs e)
		{
			mctrl.Pages.Current = pageid;

			if (e.AccessGranted)
			{
				if (MainThread.IsMainThread)
				{
					ShowSelectBackupFilePickerStep2(e);
				}
				else
				{
					MainThread.BeginInvokeOnMainThread(() =>
					{
						ShowSelectBackupFilePickerStep2(e);
					});
				}
			}
			else
			{
				DisplayAlert(
					Localization.Text(IDS.Oeffnen),
					Localization.Text(IDS.SpeicherzugriffVerweigert),
					Localization.Text(IDS.Ok));
			}
		}

		/// <summary>
		/// Lets the user pick a text file and loads device entries from it. On iOS the options are
		/// replaced by null, so that picker shows no title or type filter. The file is first copied
		/// into LocalApplicationData under the same name. If CopyFile returns false, the original
		/// path is read instead. Any exception is shown as an error alert with its message.
		/// </summary>
		private async Task ShowSelectBackupFilePickerStep2(LoadFileEventArgs e)
		{
			mctrl.Pages.Current = pageid;

			try
			{
				var customFileType = new FilePickerFileType( new Dictionary<DevicePlatform, IEnumerable<string>>
					{
						{ DevicePlatform.iOS, new[] 
							{ 
								"UTType.Text", 
								"UTType.PlainText", 
								"UTType.UTF8PlainText", 
								"UTType.UTF16PlainText" 
							} },
						{ DevicePlatform.Android, new[] { "text/plain" } },
						{ DevicePlatform.UWP, new[] { ".txt" } },
					} );

				PickOptions options = new PickOptions()
				{
					PickerTitle = Localization.Text(IDS.Sicherung),
					FileTypes = customFileType
				};

				if (Device.RuntimePlatform == Device.iOS)
				{
					options = null;
				}

				FileResult result = await FilePicker.PickAsync(options);
				if (result != null)
				{
					string srcname = result.FullPath;
					string filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.GetFileName(srcname));
					string sourcepath = mctrl.SubControl.CopyFile(srcname, filename) ? filename : srcname;

					List<BluetoothDeviceInfo> infos = new List<BluetoothDeviceInfo>();
					CPM.Comm.LoadBluetoothCustomInfos(sourcepath, ref infos, true);

					if (MainThread.IsMainThread)
					{
						RestoreBackup(infos);
					}
					else
					{
						MainThread.BeginInvokeOnMainThread(() =>
						{
							RestoreBackup(infos);
						});
					}
				}
			}
			catch (Exception ex)
			{
				await DisplayAlert(Localization.Text(IDS.Fehlertitel), ex.Message, Localization.Text(IDS.Ok));
			}
		}

		/// <summary>
		/// Merges backup entries into CustomInfos. An entry that FindCustomInfoIndex finds gets its
		/// settings copied over; any other entry is appended. For example, a backup of three
		/// entries with one match updates one entry and adds two. Nothing is saved until ClosePage.
		/// </summary>
		private void RestoreBackup(List<BluetoothDeviceInfo> infos)
		{
			if (infos == null || infos.Count == 0)
			{
				return;
			}

			for (int i = 0; i < infos.Count; i++)
			{
				BluetoothDeviceInfo info = infos[i];
				int idx = CPM.Comm.Bluetooth.FindCustomInfoIndex(infos[i]);
				if (idx >= 0)
				{
					CPM.Comm.Bluetooth.CustomInfos[idx].CopyCustomerSettings(info);
				}
				else
				{
					CPM.Comm.Bluetooth.CustomInfos.Add(info);
				}
			}

			ShowSavedDevices();
		}
		#endregion
		#endregion
	}
}

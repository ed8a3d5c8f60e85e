/*
 * Edits the connection settings of a CommModule as a list of cells on a Xamarin.Forms page. An
 * EntryAssistant creates one cell per IDXP value and calls back into EntryFunction with an EFCT
 * action to create, caption, load, store, compare, show or react to each cell. Stored values go
 * straight into the module passed in and its Parameter, Logger and Prog objects. Changing the
 * connection type or datalogger rebuilds the rows so that only the ones for the new choice show.
 * Closing hands the module, and its ID or -1, to the onClosed handler.
 */
using NORDELIX.Cells;
using NORDELIX.Com;
using NORDELIX.DL;
using NORDELIX.Params;
using NORDELIX.Sys;
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORDELIX.Soft.App.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CommModuleEditPage : ContentPage
	{
		/// <summary>
		/// Row identifiers passed as ints to the entry assistant and cast back in EntryFunction.
		/// BuildEntries creates rows in the order of these values, and FixedTargetSelected
		/// refreshes BtFixedTarget by its value 4, so reordering members changes both.
		/// </summary>
		private enum IDXP
		{
			ConType,
			Name,
			ComPort,
			BtType,
			BtFixedTarget,
			INetHost,
			INetPort,
			RfcMode,
			Timeout_Connect,
			Datalogger,
			DlAddress,
			iSensAddress,
			WithEcho,
			iModem,
			Favorite
		}

		private readonly ProgPageID pageid;

		/// <summary>
		/// Owns the cell list and drives every EntryFunction callback. It is set up in the
		/// constructor before any rows exist.
		/// </summary>
		private readonly EntryAssistant entries;

		/// <summary>
		/// Invoked by ClosePage. The page never pops itself, so the handler must do any navigation.
		/// </summary>
		private readonly EventHandler<CommModulePageEventArgs> OnClosed;

        /// <summary>
        /// Edited in place: GetValue writes user input into this object and the same reference is
        /// returned on close.
        /// </summary>
        public CommModule CommModule;

        /// <summary>
        /// Only read by the Favorite row, which shows only in Settings mode.
        /// </summary>
        public CommModulePageMode PageMode;

		/// <summary>
		/// Shared between the BtFixedTarget SetValue and GetValue/Compare steps. The index read
		/// back is only meaningful against the list built by the last SetValue.
		/// </summary>
		private readonly BluetoothFixedTargetList FixedTargetList;

		public CommModuleEditPage(CommModulePageMode pagemode, CommModule module, EventHandler<CommModulePageEventArgs> onClosed)
		{
			NavigationPage.SetHasNavigationBar(this, false);
			InitializeComponent();
			// Adds AppCore.PageTopPadding to the existing top padding, because the navigation bar
			// is hidden above.
			Padding = new Thickness(base.Padding.Left, base.Padding.Top + AppCore.PageTopPadding, base.Padding.Right, base.Padding.Bottom);
			base.BackgroundColor = AppColor.Background;
			ListViewSettings.BackgroundColor = AppColor.Background;
			HeaderBar.BackgroundColor = AppColor.PageToolbar;
			LabelTitle.TextColor = AppColor.PageToolbarText;
			LabelTitle.Text = Localization.Text(IDS.Verbindung);
			pageid = ProgPageID.CommModuleEdit;
			OnClosed = onClosed;
			FixedTargetList = new BluetoothFixedTargetList();
			PageMode = pagemode;
			CommModule = module;
			entries = new EntryAssistant(pageid);
			entries.CellList = new NordelixCellList();
			entries.OnEntryFunction = EntryFunction;
			// Rows are built before ListView and Navigation are assigned; rebuild: false skips
			// touching ItemsSource and SetParams, which the next lines handle.
			BuildEntries(rebuild: false);
			entries.ListView = ListViewSettings;
			entries.Navigation = base.Navigation;
			entries.SetCaptions();
			entries.SetParams();
			// Left true so that later user edits run through EntryFunction in edit mode.
			entries.EditMode = true;
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true tells Xamarin.Forms the back press is handled, so the default
			// navigation does not run and closing is left to OnClosed.
			ClosePage();
			return true;
		}

		private void BtnBackPressed(object sender, EventArgs e)
		{
			ClosePage();
		}

		private void ClosePage()
		{
			CommModulePageEventArgs commModulePageEventArgs = new CommModulePageEventArgs();
			// -1 signals that no module was attached. Otherwise the module's ID is returned, for
			// example 7 for a module with ID 7.
			commModulePageEventArgs.Result = ((CommModule == null) ? (-1) : CommModule.ID);
			commModulePageEventArgs.Module = CommModule;
            OnClosed?.Invoke(this, commModulePageEventArgs);
		}

		private void SelectFixedTarget(NordelixCellData cell)
		{
			// Without a module there is no current target to preselect, so the picker page is not
			// opened.
			if (CommModule != null)
			{
				// The modal page gets the current FixedTarget for preselection and reports the
				// user's choice through FixedTargetSelected.
				base.Navigation.PushModalAsync(new BluetoothPairedPage(CommModule.Parameter.BT.FixedTarget, FixedTargetSelected));
			}
		}

		private void FixedTargetSelected(object sender, BluetoothFixedTargetEventArgs e)
		{
			// Writes the identifier straight into the parameters, then SetParam(4) reloads only
			// the BtFixedTarget row. Its SetValue rebuilds FixedTargetList so the new target
			// appears as selected.
			CommModule.Parameter.BT.FixedTarget = e.Identifier;
			entries.SetParam(4);
		}

		/// <summary>
		/// Recreates every row through EntryFunction's Create step. With rebuild true, the list
		/// view is detached first and reattached after values are loaded, so it never shows a
		/// half-built list.
		/// </summary>
		private void BuildEntries(bool rebuild)
		{
			if (rebuild)
			{
				ListViewSettings.ItemsSource = null;
			}
			// Edit mode is off while rows are created and restored afterwards.
			entries.EditMode = false;
			entries.ResetGroup();
			foreach (IDXP value in Enum.GetValues(typeof(IDXP)))
			{
				entries.BuildEntry((int)value);
			}
			entries.EditMode = true;
			if (rebuild)
			{
				// Reloads all values into the new cells before they become visible again.
				entries.SetParams(true);
				ListViewSettings.ItemsSource = (IEnumerable)((NordelixCellList)entries.CellList).Items;
			}
		}

		private void UpdateListView()
		{
			// Clearing ItemsSource before reassigning the same Items collection forces the
			// ListView to take up added or hidden rows.
			ListViewSettings.ItemsSource = null;
			ListViewSettings.ItemsSource = (IEnumerable)((NordelixCellList)entries.CellList).Items;
		}

		/// <summary>
		/// Callback for every row action. The return value is the result for Visible and Compare;
		/// for other actions it is true when a cell was passed. Example: Compare on INetPort with
		/// cell value 8080 and stored port 8080 returns true.
		/// </summary>
		private bool EntryFunction(int id, EFCT efct, NordelixCellData cell = null)
		{
			// Create and Visible need no cell; every other action does nothing and returns false
			// when the cell is null.
			bool flag = efct == EFCT.Create || efct == EFCT.Visible || cell != null;
			CommDeviceParams commDeviceParams = CommModule?.Parameter;
			// Only Create and SetCaptions work without a module, since they never read module
			// data. Every other action returns false when the module or its Parameter is missing.
			if (efct != EFCT.Create && efct != EFCT.SetCaptions)
			{
				if (CommModule == null)
				{
					return false;
				}
				if (commDeviceParams == null)
				{
					return false;
				}
			}
			if (flag)
			{
				switch ((IDXP)id)
				{
				case IDXP.ConType:
					switch (efct)
					{
					case EFCT.Create:
						entries.AddPicker(id);
						break;
					case EFCT.SetCaptions:
						cell.Title = Localization.Text(IDS.Typ);
						cell.TextList = CPM.Comm.SupportedTypesTitles;
						break;
					case EFCT.SetValue:
						// The picker index is the position of the stored ConType in
						// SupportedTypes.
						cell.SelectedIndex = CPM.Comm.SupportedTypes.IndexOf(commDeviceParams.ConType);
						break;
					case EFCT.GetValue:
						// ValueAt falls back to ConType.None for an index it cannot map, as does
						// Compare below.
						commDeviceParams.ConType = CPM.Comm.SupportedTypes.ValueAt(cell.SelectedIndex, ConType.None);
						break;
					case EFCT.Visible:
						flag = true;
						break;
					case EFCT.Compare:
						flag = commDeviceParams.ConType == CPM.Comm.SupportedTypes.ValueAt(cell.SelectedIndex, ConType.None);
						break;
					case EFCT.Consequence:
						// A new connection type changes which rows are visible, so the whole list
						// is rebuilt.
						BuildEntries(rebuild: true);
						break;
					}
					break;
				case IDXP.Name:
					switch (efct)
					{
					case EFCT.Create:
						entries.AddText(id);
						break;
					case EFCT.SetCaptions:
						cell.Title = Localization.Text(IDS.Bezeichnung);
						break;
					case EFCT.SetValue:
						cell.TextVal = CommModule.Title;
						break;
					case EFCT.GetValue:
						CommModule.Title = cell.TextVal;
						break;
					case EFCT.Visible:
						flag = true;
						break;
					case EFCT.Compare:
						flag = string.Compare(cell.TextVal, CommModule.Title) == 0;
						break;
					}
					break;
				case IDXP.ComPort:
					switch (efct)
					{
					case EFCT.Create:
						entries.AddPicker(id);
						break;
					case EFCT.SetCaptions:
					{
						cell.Title = Localization.Text(IDS.Schnittstelle);
						cell.TextList = new List<string>();
						// Index 0 is COM1, so index i stands for port i + 1. For example, port 3
						// is shown at index 2 and stored back as 3.
						for (int num = 1; num <= 128; num++)
						{
							cell.TextList.Add("COM" + num);
						}
						break;
					}
					case EFCT.SetValue:
						cell.SelectedIndex = commDeviceParams.Serial.Port - 1;
						break;
					case EFCT.GetValue:
						commDeviceParams.Serial.Port = cell.SelectedIndex + 1;
						break;
					case EFCT.Visible:
						flag = commDeviceParams.ConType == ConType.Serial;
						break;
					case EFCT.Compare:
						flag = commDeviceParams.Serial.Port == cell.SelectedIndex + 1;
						break;
					}
					break;
				case IDXP.BtType:
					switch (efct)
					{
					case EFCT.Create:
						entries.AddPicker(id);
						break;
					case EFCT.SetCaptions:
						cell.Title = Localization.Text(IDS.Uebertragungssystem);
						cell.TextList = new List<string>();
						cell.TextList.Add(Localization.Text(IDS.BT_Classic));
						cell.TextList.Add(Localization.Text(IDS.BT_LowEnergy));
						cell.TextList.Add(Localization.Text(IDS.BT_Classic));
						break;
					case EFCT.Visible:
						// Shown only for Bluetooth and never on iOS; the picker index maps
						// directly onto the BluetoothType value.
						flag = (commDeviceParams.ConType == ConType.BT && Device.RuntimePlatform != "iOS");
						break;
					case EFCT.SetValue:
						cell.SelectedIndex = (int)commDeviceParams.BT.SearchType;
						break;
					case EFCT.GetValue:
						commDeviceParams.BT.SearchType = (BluetoothType)cell.SelectedIndex;
						break;
					case EFCT.Compare:
						flag = (int)commDeviceParams.BT.SearchType == cell.SelectedIndex;
						break;
					case EFCT.Consequence:
						// Reloads all values without rebuilding rows, since the search type does
						// not change which rows show.
						entries.SetParams();
						break;
					}
					break;
				case IDXP.BtFixedTarget:
					switch (efct)
					{
					case EFCT.Create:
						// Selecting this picker opens the paired-device page through
						// SelectFixedTarget.
						entries.AddPicker(id).OnSelected = SelectFixedTarget;
						break;
					case EFCT.SetCaptions:
						cell.Title = Localization.Text(IDS.GekoppeltesGeraet);
						break;
					case EFCT.SetValue:
						FixedTargetList.Build(commDeviceParams.BT.FixedTarget);
						cell.TextList = FixedTargetList.Titles;
						cell.SelectedIndex = FixedTargetList.SelectedIndex;
						break;
					case EFCT.GetValue:
						commDeviceParams.BT.FixedTarget = FixedTargetList.Identifier(cell.SelectedIndex);
						break;
					case EFCT.Visible:
						flag = commDeviceParams.ConType == ConType.BT;
						break;
					case EFCT.Compare:
						// The identifiers are compared ignoring case.
						flag = (string.Compare(commDeviceParams.BT.FixedTarget, FixedTargetList.Identifier(cell.SelectedIndex), true) == 0);
						break;
					}
					break;
				case IDXP.INetHost:
					switch (efct)
					{
					case EFCT.Create:
						entries.AddText(id);
						break;
					case EFCT.SetCaptions:
						cell.Title = Localization.Text(IDS.IP_Adresse) + "/" + Localization.Text(IDS.Host);
						break;
					case EFCT.Visible:
						flag = (commDeviceParams.ConType == ConType.INet);
						break;
					case EFCT.SetValue:
						cell.TextVal = commDeviceParams.INet.Host;
						break;
					case EFCT.GetValue:
						commDeviceParams.INet.Host = cell.TextVal;
						break;
					case EFCT.Compare:
						flag = (string.Compare(cell.TextVal, commDeviceParams.INet.Host) == 0);
						break;
					}
					break;
				case IDXP.INetPort:
					switch (efct)
					{
					case EFCT.Create:
						entries.AddIntEdit(id);
						break;
					case EFCT.SetCaptions:
						cell.Title = Localization.Text(IDS.Port);
						break;
					case EFCT.Visible:
						flag = (commDeviceParams.ConType == ConType.INet);
						break;
					case EFCT.SetValue:
						cell.IntVal = commDeviceParams.INet.Port;
						break;
					case EFCT.GetValue:
						commDeviceParams.INet.Port = cell.IntVal;
						break;
					case EFCT.Compare:
						flag = (cell.IntVal == commDeviceParams.INet.Port);
						break;
					}
					break;
				case IDXP.RfcMode:
					switch (efct)
					{
					case EFCT.Create:
						entries.AddSwitch(id);
						break;
					case EFCT.SetValue:
						// The title is set here rather than in SetCaptions because it depends on
						// the connection type: "BTA" for Bluetooth, otherwise the localized RFC
						// mode text.
						cell.Title = ((commDeviceParams.ConType != ConType.BT) ? Localization.Text(IDS.RfcModus) : "BTA");
						cell.IsToogled = commDeviceParams.RfcMode;
						break;
					case EFCT.GetValue:
						commDeviceParams.RfcMode = cell.IsToogled;
						break;
					case EFCT.Visible:
						// Visibility comes from the module's RfcAble flag, not from the connection
						// type.
						flag = CommModule.RfcAble;
						break;
					case EFCT.Compare:
						flag = commDeviceParams.RfcMode == cell.IsToogled;
						break;
					}
					break;
				case IDXP.Timeout_Connect:
					switch (efct)
					{
					case EFCT.Create:
						entries.AddIntEdit(id);
						break;
					case EFCT.SetCaptions:
						cell.Title = Localization.Text(IDS.Timeout);
						break;
					case EFCT.Visible:
						flag = (commDeviceParams.ConType == ConType.INet);
						break;
					case EFCT.SetValue:
						cell.IntVal = commDeviceParams.Timeout.Connect;
						break;
					case EFCT.GetValue:
						// The entered timeout is passed through Sys.Core.RangeInt with bounds 1
						// and 65535 before it is stored.
						commDeviceParams.Timeout.Connect = Sys.Core.RangeInt(cell.IntVal, 1, 65535);
						break;
					case EFCT.Compare:
						flag = (cell.IntVal == commDeviceParams.Timeout.Connect);
						break;
					}
					break;
				case IDXP.Datalogger:
					switch (efct)
					{
					case EFCT.Create:
						entries.AddPicker(id);
						break;
					case EFCT.SetCaptions:
					{
						cell.Title = Localization.Text(IDS.Datenlogger);
						cell.TextList = new List<string>();
						for (int j = 0; j < CPM.Comm.SupportedDataloggers.Count; j++)
						{
							cell.TextList.Add(CPM.Comm.SupportedDataloggers[j].Title);
						}
						break;
					}
					case EFCT.SetValue:
					{
						// Defaults to index 0 when no supported datalogger matches; with several
						// matches the last one wins.
						cell.SelectedIndex = 0;
						for (int i = 0; i < CPM.Comm.SupportedDataloggers.Count; i++)
						{
							if (CommModule.Logger.Datalogger == CPM.Comm.SupportedDataloggers[i].DevClass)
							{
								cell.SelectedIndex = i;
							}
						}
						break;
					}
					case EFCT.GetValue:
						// An index outside SupportedDataloggers, such as -1 with nothing selected,
						// stores DeviceClass.DL; Compare uses the same fallback.
						if (cell.SelectedIndex >= 0 && cell.SelectedIndex < CPM.Comm.SupportedDataloggers.Count)
						{
							CommModule.Logger.Datalogger = CPM.Comm.SupportedDataloggers[cell.SelectedIndex].DevClass;
						}
						else
						{
							CommModule.Logger.Datalogger = DeviceClass.DL;
						}
						break;
					case EFCT.Compare:
						if (cell.SelectedIndex >= 0 && cell.SelectedIndex < CPM.Comm.SupportedDataloggers.Count)
						{
							flag = (CommModule.Logger.Datalogger == CPM.Comm.SupportedDataloggers[cell.SelectedIndex].DevClass);
						}
						else
						{
							flag = (CommModule.Logger.Datalogger == DeviceClass.DL);
						}
						break;
					case EFCT.Consequence:
						// The datalogger class decides which address, echo and iModem rows show,
						// so the list is rebuilt.
						BuildEntries(rebuild: true);
						break;
					}
					break;
				case IDXP.DlAddress:
					switch (efct)
					{
					case EFCT.Create:
						entries.AddPicker(id);
						break;
					case EFCT.SetCaptions:
						cell.Title = Localization.Text(IDS.Geraeteadresse);
						cell.TextList = CPM.Comm.DeviceAddresses;
						break;
					case EFCT.Visible:
						// Shown only when the selected datalogger class is of type Datalogger, so
						// this row and iSensAddress never show together.
						flag = (DL.Core.DevType(CommModule.Logger.Datalogger) == DeviceType.Datalogger);
						break;
					case EFCT.SetValue:
						// The picker is offset by one: index 0 stands for address -1. For example,
						// address 5 is shown at index 6 and stored back as 6 - 1 = 5.
						cell.SelectedIndex = CommModule.Logger.DlAddress + 1;
						break;
					case EFCT.GetValue:
						CommModule.Logger.DlAddress = cell.SelectedIndex - 1;
						break;
					case EFCT.Compare:
						flag = (cell.SelectedIndex == CommModule.Logger.DlAddress + 1);
						break;
					}
					break;
				case IDXP.iSensAddress:
					switch (efct)
					{
					case EFCT.Create:
						entries.AddPicker(id);
						break;
					case EFCT.SetCaptions:
						cell.Title = Localization.Text(IDS.Geraeteadresse);
						cell.TextList = CPM.Comm.DeviceAddresses;
						break;
					case EFCT.Visible:
						// Same offset as DlAddress, but shown only for iSens devices.
						flag = (DL.Core.DevType(CommModule.Logger.Datalogger) == DeviceType.iSens);
						break;
					case EFCT.SetValue:
						cell.SelectedIndex = CommModule.Logger.iSensAddress + 1;
						break;
					case EFCT.GetValue:
						CommModule.Logger.iSensAddress = cell.SelectedIndex - 1;
						break;
					case EFCT.Compare:
						flag = (cell.SelectedIndex == CommModule.Logger.iSensAddress + 1);
						break;
					}
					break;
				case IDXP.WithEcho:
					switch (efct)
					{
					case EFCT.Create:
						entries.AddSwitch(id);
						break;
					case EFCT.SetCaptions:
						cell.Title = Localization.Text(IDS.Echo);
						break;
					case EFCT.Visible:
						// The echo switch is shown only for iSens devices.
						flag = (DL.Core.DevType(CommModule.Logger.Datalogger) == DeviceType.iSens);
						break;
					case EFCT.SetValue:
						cell.IsToogled = CommModule.Logger.Echo;
						break;
					case EFCT.GetValue:
						CommModule.Logger.Echo = cell.IsToogled;
						break;
					case EFCT.Compare:
						flag = (CommModule.Logger.Echo == cell.IsToogled);
						break;
					}
					break;
				case IDXP.iModem:
					switch (efct)
					{
					case EFCT.Create:
						entries.AddPicker(id);
						break;
					case EFCT.SetCaptions:
					{
						cell.Title = Localization.Text(IDS.iModem, false);
						cell.TextList = new List<string>();
						for (int m = 0; m < CPM.Comm.SupportediModems.Count; m++)
						{
							cell.TextList.Add(CPM.Comm.SupportediModems[m].Title);
						}
						break;
					}
					case EFCT.Visible:
						// Shown for every datalogger type except iSens.
						flag = (DL.Core.DevType(CommModule.Logger.Datalogger) != DeviceType.iSens);
						break;
						case EFCT.SetValue:
						{
							// As with Datalogger: index 0 unless a supported iModem's DevClass
							// matches, and the last match wins.
							cell.SelectedIndex = 0;
							for (int l = 0; l < CPM.Comm.SupportediModems.Count; l++)
							{
								if (CommModule.Logger.iModem == CPM.Comm.SupportediModems[l].DevClass)
								{
									cell.SelectedIndex = l;
								}
							}
							break;
						}
						case EFCT.GetValue:
							// An index outside SupportediModems stores DeviceClass.DL; Compare
							// below uses the same fallback.
							if (cell.SelectedIndex >= 0 && cell.SelectedIndex < CPM.Comm.SupportediModems.Count)
							{
								CommModule.Logger.iModem = CPM.Comm.SupportediModems[cell.SelectedIndex].DevClass;
							}
							else
							{
								CommModule.Logger.iModem = DeviceClass.DL;
							}
							break;
						case EFCT.Compare:
							if (cell.SelectedIndex >= 0 && cell.SelectedIndex < CPM.Comm.SupportediModems.Count)
							{
								flag = (CommModule.Logger.iModem == CPM.Comm.SupportediModems[cell.SelectedIndex].DevClass);
							}
							else
							{
								flag = (CommModule.Logger.iModem == DeviceClass.DL);
							}
							break;
						case EFCT.Consequence:
							entries.SetParams();
							break;
					}
					break;
				case IDXP.Favorite:
					switch (efct)
					{
					case EFCT.Create:
						entries.AddSwitch(id);
						break;
					case EFCT.SetCaptions:
						cell.Title = Localization.Text(IDS.ImmerDieseVerbindungVerwenden);
						break;
					case EFCT.SetValue:
						cell.IsToogled = CommModule.Prog.Favorite;
						break;
					case EFCT.GetValue:
						CommModule.Prog.Favorite = cell.IsToogled;
						break;
					case EFCT.Visible:
						// Offered only when the page is opened in Settings mode.
						flag = (PageMode == CommModulePageMode.Settings);
						break;
					case EFCT.Compare:
						flag = (CommModule.Prog.Favorite == cell.IsToogled);
						break;
					}
					break;
				}
			}
			// Runs for every Consequence call that passed the module checks, after any rebuild or
			// SetParams above, so the ListView shows the current rows.
			if (efct == EFCT.Consequence)
			{
				UpdateListView();
			}
			return flag;
		}
	}
}

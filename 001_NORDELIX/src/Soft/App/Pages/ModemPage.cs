/*
 * Lets the user edit an iModem logger's configuration through a nested menu shown in one list
 * view, and hands back the changed items when the page closes. The constructor gets a working
 * configurator from the logger's device. BuildEntries then fills the list for the current
 * category. EntryAssistant calls back into EntryFunction for each row ID with a function code,
 * which reads or writes the matching configurator value. The Edit* handlers push the current
 * category onto a history stack and rebuild the list, and Back pops it. The selected day, receiver
 * or event is kept in fields that EntryFunction reads while the detail rows are built.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NORDELIX.Params;
using NORDELIX.Cells;
using NORDELIX.DL;
using NORDELIX.Sys;
using NORDELIX.DL.iModem;

namespace NORDELIX.Soft.App.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ModemPage : ContentPage
	{
		/// <summary>
		/// Row IDs passed to BuildEntry and cast back in EntryFunction. Member order is
		/// load-bearing in three places. Receiver1..Receiver8 give an index by subtracting
		/// Receiver1. The eight contiguous members EventTimeFrame..EventDigital3 give a bit by
		/// shifting 1 by their offset. EventSendTo0..EventSendTo7 give an index by subtracting
		/// EventSendTo0. Inserting or reordering members inside these runs changes those computed
		/// values.
		/// </summary>
		enum IDXP
		{
			ModemPin,

			Battery,
			BatteryCharge,
			BatterySetCharge,
			BatteryReset,

			TimeFrames,
			TimeFrameMonday,
			TimeFrameTuesday,
			TimeFrameWednesday,
			TimeFrameThursday,
			TimeFrameFriday,
			TimeFrameSaturday,
			TimeFrameSunday,
			TimeFrameDaily,
			TimeFrameAlarm,
			TimeFrameExtPower,
			TimeFrameStart1,
			TimeFrameDuration1,
			TimeFrameStart2,
			TimeFrameDuration2,

			Receivers,
			Receiver1,
			Receiver2,
			Receiver3,
			Receiver4,
			Receiver5,
			Receiver6,
			Receiver7,
			Receiver8,
			ReceiverType,
			ReceiverRedials,
			ReceiverDescription,
			ReceiverPhoneNumber,

			Events,
			EventTimeFrame,
			EventBatFailure,
			EventPowerFailure,
			EventDeviceFailure,
			EventDigital0,
			EventDigital1,
			EventDigital2,
			EventDigital3,
			EventTime,
			EventAlertMessage,
			EventText,
			EventSendTo0,
			EventSendTo1,
			EventSendTo2,
			EventSendTo3,
			EventSendTo4,
			EventSendTo5,
			EventSendTo6,
			EventSendTo7
		};

		/// <summary>
		/// Each value selects one set of rows in BuildEntries. Main is handled by the default
		/// branch there.
		/// </summary>
		enum CategoryID
		{
			Main,
			Battery,
			TimeFrames,
			TimeFrame,
			Receivers,
			Receiver,
			Events,
			Event
		}

		/// <summary>
		/// Shared controller instance; the constructor uses it to reach the logger manager.
		/// </summary>
		private readonly MainControl mctrl;
		/// <summary>
		/// Callback that receives the close result. When null, ClosePage pops the modal page itself
		/// instead.
		/// </summary>
		private readonly EventHandler<ParameterisationEventArgs> onClosed;
		/// <summary>
		/// Builds the list cells and drives EntryFunction for every row ID.
		/// </summary>
		private readonly EntryAssistant entries;
		/// <summary>
		/// The modem logger whose device supplies both the editable configuration and the
		/// comparison baseline in ClosePage.
		/// </summary>
		private readonly DL.Logger logger;
		/// <summary>
		/// Working copy being edited. Every EntryFunction read and write goes here, not to the
		/// device directly.
		/// </summary>
		private DL.iModem.Configurator config;
		private readonly ProgPageID pageid;
		/// <summary>
		/// Categories to return to on Back; each Edit* handler pushes the category it leaves.
		/// </summary>
		private readonly Stack<CategoryID> history;
		private CategoryID currentCategory;
		/// <summary>
		/// Day whose time frames the TimeFrame category edits. It holds -1 cast to DayOfWeek when
		/// the daily row was chosen.
		/// </summary>
		private DayOfWeek currentTimeFrame;
		/// <summary>
		/// Zero-based index into config.Receiver for the Receiver category and its rows.
		/// </summary>
		private int currentReceiver;
		/// <summary>
		/// Event flag whose text and send-to switches the Event category edits. It is also used for
		/// that category's header.
		/// </summary>
		private DL.iModem.CfgEventFlag currentEvent;

		/// <summary>
		/// Named controls are only usable after InitializeComponent, so all styling follows it. The
		/// top padding is increased by AppCore.PageTopPadding.
		/// </summary>
		public ModemPage(EventHandler<ParameterisationEventArgs> AOnClosed)
		{
			NavigationPage.SetHasNavigationBar( this, false );
			InitializeComponent();
			Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);
			mctrl = MainControl.GetInstance();
			BackgroundColor = AppColor.Background;
			pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
			labelHeader.TextColor = AppColor.PageToolbarText;
			listviewSettings.BackgroundColor = AppColor.Background;
			labelDevName.TextColor = AppColor.StaticText;
			labelHints.BackgroundColor = AppColor.WarningBackground;
			labelHints.TextColor = AppColor.WarningText;
			onClosed = AOnClosed;
			pageid = ProgPageID.Modem;
			logger = mctrl.LoggerManager.GetModem();
			// The cast expects the device's parameterisation object to be the iModem configurator;
			// any other type throws here.
			config = (DL.iModem.Configurator)logger.Device.PrepareParameterisation();
			labelHeader.Text = "iModem";
			labelDevName.Text = logger.DevName;
			currentCategory = CategoryID.Main;
			history = new Stack<CategoryID>();

			entries = new EntryAssistant(pageid);
			entries.CellList = new NordelixCellList(null);
			// The callback is assigned before the first BuildEntries, so the rows built there can
			// already be resolved through EntryFunction.
			entries.OnEntryFunction = new EntryFuncDelegate(EntryFunction);
			// The first build runs before ListView and Navigation are set on the assistant.
			// Captions and parameters are applied again once both are assigned. Edit mode is
			// switched on only after that, and later rebuilds preserve it.
			BuildEntries(currentCategory);
			entries.ListView = listviewSettings;
			entries.Navigation = Navigation;
			entries.SetCaptions();
			entries.SetParams(false, -1);
			entries.EditMode = true;
			UpdateInputHints();
		}

		/// <summary>
		/// Rebuilds the list for a category. The list view is unbound and edit mode is switched off
		/// while the assistant's group is reset and refilled. Then captions, values and hints are
		/// applied, the new items are bound, and the previous edit mode is restored.
		/// </summary>
		private void BuildEntries(CategoryID category)
		{
			listviewSettings.ItemsSource = null;
			bool inEditMode = entries.EditMode;
			entries.EditMode = false;
			entries.ResetGroup();
			// All three buttons are hidden first. Each sub-category then shows only Back, and only
			// Main shows Continue and Cancel.
			BtnContinue.IsVisible = false;
			BtnCancel.IsVisible = false;
			BtnBack.IsVisible = false;
			switch (category)
			{
				case CategoryID.Battery:
					labelHeader.Text = Localization.Text(IDS.Batterie);
					entries.BuildEntry((int)IDXP.BatteryCharge);
					entries.BuildEntry((int)IDXP.BatterySetCharge);
					entries.BuildEntry((int)IDXP.BatteryReset);
					BtnBack.IsVisible = true;
					break;
				case CategoryID.TimeFrames:
					labelHeader.Text = Localization.Text(IDS.Zeitfenster);
					entries.BuildEntry((int)IDXP.TimeFrameMonday);
					entries.BuildEntry((int)IDXP.TimeFrameTuesday);
					entries.BuildEntry((int)IDXP.TimeFrameWednesday);
					entries.BuildEntry((int)IDXP.TimeFrameThursday);
					entries.BuildEntry((int)IDXP.TimeFrameFriday);
					entries.BuildEntry((int)IDXP.TimeFrameSaturday);
					entries.BuildEntry((int)IDXP.TimeFrameSunday);
					entries.BuildEntry((int)IDXP.TimeFrameDaily);
					entries.BuildEntry((int)IDXP.TimeFrameAlarm);
					entries.BuildEntry((int)IDXP.TimeFrameExtPower);
					BtnBack.IsVisible = true;
					break;
				// No header is set here; EditTimeFrame writes the tapped day's title into
				// labelHeader before calling BuildEntries.
				case CategoryID.TimeFrame:
					entries.BuildEntry((int)IDXP.TimeFrameStart1);
					entries.BuildEntry((int)IDXP.TimeFrameDuration1);
					entries.BuildEntry((int)IDXP.TimeFrameStart2);
					entries.BuildEntry((int)IDXP.TimeFrameDuration2);
					BtnBack.IsVisible = true;
					break;
				case CategoryID.Receivers:
					labelHeader.Text = Localization.Text(IDS.Empfaenger);
					entries.BuildEntry((int)IDXP.Receiver1);
					entries.BuildEntry((int)IDXP.Receiver2);
					entries.BuildEntry((int)IDXP.Receiver3);
					entries.BuildEntry((int)IDXP.Receiver4);
					entries.BuildEntry((int)IDXP.Receiver5);
					entries.BuildEntry((int)IDXP.Receiver6);
					entries.BuildEntry((int)IDXP.Receiver7);
					entries.BuildEntry((int)IDXP.Receiver8);
					BtnBack.IsVisible = true;
					break;
				case CategoryID.Receiver:
					// currentReceiver is zero-based, so index 2 shows as receiver 3 in the header.
					labelHeader.Text = Localization.Text(IDS.Empfaenger) + " " + (currentReceiver + 1).ToString();
					entries.BuildEntry((int)IDXP.ReceiverType);
					entries.BuildEntry((int)IDXP.ReceiverRedials);
					entries.BuildEntry((int)IDXP.ReceiverDescription);
					entries.BuildEntry((int)IDXP.ReceiverPhoneNumber);
					BtnBack.IsVisible = true;
					break;
				case CategoryID.Events:
					labelHeader.Text = Localization.Text(IDS.Ereignisse);
					entries.BuildEntry((int)IDXP.EventTimeFrame);
					entries.BuildEntry((int)IDXP.EventTime);
					entries.BuildEntry((int)IDXP.EventBatFailure);
					entries.BuildEntry((int)IDXP.EventPowerFailure);
					entries.BuildEntry((int)IDXP.EventDeviceFailure);
					entries.BuildEntry((int)IDXP.EventAlertMessage);
					entries.BuildEntry((int)IDXP.EventDigital0);
					entries.BuildEntry((int)IDXP.EventDigital1);
					entries.BuildEntry((int)IDXP.EventDigital2);
					entries.BuildEntry((int)IDXP.EventDigital3);
					BtnBack.IsVisible = true;
					break;
				case CategoryID.Event:
					// The header comes from the configurator's title for currentEvent, so
					// EditEvent must set currentEvent before this build.
					labelHeader.Text = config.GetEvent(currentEvent).Title;
					entries.BuildEntry((int)IDXP.EventText);
					entries.BuildEntry((int)IDXP.EventSendTo0);
					entries.BuildEntry((int)IDXP.EventSendTo1);
					entries.BuildEntry((int)IDXP.EventSendTo2);
					entries.BuildEntry((int)IDXP.EventSendTo3);
					entries.BuildEntry((int)IDXP.EventSendTo4);
					entries.BuildEntry((int)IDXP.EventSendTo5);
					entries.BuildEntry((int)IDXP.EventSendTo6);
					entries.BuildEntry((int)IDXP.EventSendTo7);
					BtnBack.IsVisible = true;
					break;
				default:
					labelHeader.Text = "iModem";
					entries.BuildEntry((int)IDXP.ModemPin);
					entries.BuildEntry((int)IDXP.Battery);
					entries.BuildEntry((int)IDXP.TimeFrames);
					entries.BuildEntry((int)IDXP.Receivers);
					entries.BuildEntry((int)IDXP.Events);
					BtnContinue.IsVisible = true;
					BtnCancel.IsVisible = true;
					break;
			}
			entries.SetCaptions();
			entries.SetParams(false, -1);
			UpdateInputHints();
			// Binding happens only after all rows are built and filled.
			listviewSettings.ItemsSource = (entries.CellList as NordelixCellList).Items;
			entries.EditMode = inEditMode;
		}

		private void BtnContinuePressed(object sender, EventArgs e)
		{
			ClosePage(ProgPageResult.OK);
		}

		private void BtnCancelPressed(object sender, EventArgs e)
		{
			ClosePage(ProgPageResult.Cancel);
		}

		/// <summary>
		/// Back is shown only on sub-categories, which are always entered through a push. The
		/// fallback to Main covers an empty stack.
		/// </summary>
		private void BtnBackPressed(object sender, EventArgs e)
		{
			if (history.Count > 0)
				currentCategory = history.Pop();
			else
				currentCategory = CategoryID.Main;
			BuildEntries(currentCategory);
		}

		/// <summary>
		/// On OK, pending values are written into config, then only changed and available Configuration or
		/// SCR items are passed back. With no handler, the modal page pops itself.
		/// </summary>
		private void ClosePage(ProgPageResult result)
		{
			ParameterisationEventArgs args = new ParameterisationEventArgs();
			args.Result = result;
			if (result == ProgPageResult.OK)
			{
				// Pending cell values are committed into config before comparing. Without this,
				// edits not yet written back would not appear as changes.
				config.Update();
				// Compare returns one info item per parameter block measured against the device.
				// The switch below ignores every ID except Configuration and SCR.
				List<DL.Parameterisation.Info> changeList = config.Compare(logger.Device);
				foreach (DL.Parameterisation.Info info in changeList)
				{
					switch (info.ID)
					{
						case DL.Parameterisation.ID.Configuration:
						case DL.Parameterisation.ID.SCR:
							if (info.Available)
							{
								if (info.Changed)
									args.Changes.Add(info);
							}
							break;
					}
				}
			}
			// On Cancel no items are added, so the receiver gets only the result code.
			if (onClosed != null)
				onClosed(this, args);
			else Navigation.PopModalAsync(true);
		}

		/// <summary>
		/// The warning label is visible exactly when config.CheckTextLength returns false. It runs
		/// after every rebuild, so it reflects the latest text values.
		/// </summary>
		private void UpdateInputHints()
		{
			if (config.CheckTextLength())
			{
				labelHints.IsVisible = false;
				labelHints.Text = "";
			}
			else
			{
				labelHints.Text = Localization.Text(IDS.Textlaengenhinweis);
				labelHints.IsVisible = true;
			}
		}

		private void EditBattery(NordelixCellData cell)
		{
			// Pushing before switching lets Back return to the menu that opened the battery rows.
			history.Push(currentCategory);
			currentCategory = CategoryID.Battery;
			BuildEntries(currentCategory);
		}

		private void Commando_SetBatteryState(NordelixCellData cell)
		{
			SetBatteryState(false);
		}

		private void Commando_ResetBatteryState(NordelixCellData cell)
		{
			SetBatteryState(true);
		}

		/// <summary>
		/// Sends a charge value and the capacity to the device at its address. A reset sends the
		/// capacity as the charge; otherwise the charge currently in config is sent. Example:
		/// capacity 2000 with reset sends 2000/2000, and on success the local charge becomes 2000.
		/// On success the configurator's state is recomputed, the device's BatCharge variable is
		/// mirrored and captions are refreshed. A failed transfer only shows an error alert and
		/// leaves config unchanged.
		/// </summary>
		private void SetBatteryState(bool reset)
		{
			Datalogger device = (Datalogger)logger.Device;
			if (device.SetBatteryState(logger.Device.DevAddress, reset ? config.BatInfo.Capacity : config.BatInfo.Charge, config.BatInfo.Capacity))
			{
				if (reset)
					config.BatInfo.Charge = config.BatInfo.Capacity;
				config.UpdateBatteryState();
				device.Variables.BatCharge = config.BatInfo.Charge;
				entries.SetCaptions();
				this.DisplayAlert(Localization.Text(IDS.Batterie), reset ? Localization.Text(IDS.BatteriestatusAuf100Gesetzt) :
					Localization.Text(IDS.BatteriestatusAufXmAhGesetzt).Replace("%d", Sys.Core.RangeWord(config.BatInfo.Charge).ToString()), Localization.Text(IDS.Ok));
			}
			else this.DisplayAlert(Localization.Text(IDS.Batterie), Localization.Text(IDS.FehlerBeimUebertragenDerDaten), Localization.Text(IDS.Ok));
		}

		private void EditTimeFrames(NordelixCellData cell)
		{
			history.Push(currentCategory);
			currentCategory = CategoryID.TimeFrames;
			BuildEntries(currentCategory);
		}

		private void EditTimeFrame(NordelixCellData cell)
		{
			history.Push(currentCategory);
			currentCategory = CategoryID.TimeFrame;
			// The cell's IntVal holds the DayOfWeek number, or -1 for the daily row, which is cast
			// as it is.
			currentTimeFrame = (DayOfWeek)cell.IntVal;
			labelHeader.Text = cell.Title;
			BuildEntries(currentCategory);
		}

		/// <summary>
		/// Summarises both frames of a day as "start|duration" pairs, each followed by three
		/// spaces. Frame 1 comes first, then frame 2.
		/// </summary>
		private string TimeFrameInfoText(DayOfWeek day)
		{
			TimeFrame timeFrame = config.Configuration.GetTimeFrame(day, 1);
			String s = timeFrame.StartAsText + "|" + timeFrame.DurationAsText + "   ";
			timeFrame = config.Configuration.GetTimeFrame(day, 2);
			s += timeFrame.StartAsText + "|" + timeFrame.DurationAsText + "   ";
			return s;
		}

		private void EditReceivers(NordelixCellData cell)
		{
			history.Push(currentCategory);
			currentCategory = CategoryID.Receivers;
			BuildEntries(currentCategory);
		}

		private void EditReceiver(NordelixCellData cell)
		{
			history.Push(currentCategory);
			currentCategory = CategoryID.Receiver;
			// IntVal was set to the zero-based receiver index when the row was created.
			currentReceiver = cell.IntVal;
			labelHeader.Text = cell.Title;
			BuildEntries(currentCategory);
		}

		/// <summary>
		/// Builds a one-line receiver summary. The type becomes a letter: S for SMS, E for e-mail,
		/// Z for centre, and "-" otherwise. Only active types get redials, description and number
		/// appended. Example: an SMS receiver with 3 redials becomes "S; 3; " plus its description
		/// and phone number, separated by "; ".
		/// </summary>
		private string ReceiverInfoText(int index)
		{
			Receiver receiver = config.Receiver[index];
			String s;
			switch (receiver.Type)
			{
				case ReceiverType.SMS:
					s = "S";
					break;
				case ReceiverType.eMail:
					s = "E";
					break;
				case ReceiverType.Centre:
					s = "Z";
					break;
				default:
					s = "-";
					break;
			}
			if (s != "-")
			{
				s += "; " + receiver.Redials.ToString();
				s += "; " + receiver.Description;
				s += "; " + receiver.PhoneNumber;
			}
			return s;
		}

		private void EditEvents(NordelixCellData cell)
		{
			history.Push(currentCategory);
			currentCategory = CategoryID.Events;
			BuildEntries(currentCategory);
		}

		private void EditEvent(NordelixCellData cell)
		{
			history.Push(currentCategory);
			currentCategory = CategoryID.Event;
			// IntVal holds the single event bit assigned when the row was created.
			currentEvent = (DL.iModem.CfgEventFlag)cell.IntVal;
			labelHeader.Text = cell.Title;
			BuildEntries(currentCategory);
		}

		/// <summary>
		/// Lists the one-based numbers of the receivers the event is sent to, joined with "/" and
		/// prefixed with "-&gt; ". Example: receivers at indexes 0 and 2 give "-&gt; 1/3".
		/// Non-blank event text is put first, with a line break before the list. A null event, or
		/// one with no text and no receivers, gives an empty string.
		/// </summary>
		private String EventInfoText(DL.iModem.CfgEventFlag eventid)
		{
			String s = "";
			Event evnt = config.GetEvent(eventid);
			if (evnt != null)
			{
				for (int i = 0; i < 8; i++)
				{
					if (evnt.GetSendTo(i))
					{
						if (!String.IsNullOrEmpty(s))
							s += "/";
						s += (i + 1).ToString();
					}
				}
				if (!String.IsNullOrEmpty(s))
					s = "-> " + s;
				if (!String.IsNullOrWhiteSpace(evnt.Text))
				{
					if (String.IsNullOrEmpty(s))
						s = evnt.Text;
					else s = evnt.Text + Environment.NewLine + s;
				}
			}
			return s;
		}

		/// <summary>
		/// Callback for every row and function code. Create and Visible run without a cell; all
		/// other codes need a non-null cell, or the method returns false at once. Compare replaces
		/// the result with whether the cell still equals the stored value. Every other handled code
		/// returns true. No case handles Visible, so every row reports true for it. IDs and codes
		/// without a case do nothing.
		/// </summary>
		private bool EntryFunction(int ID, EFCT FuncId, NordelixCellData cell)
		{
			bool result = FuncId == EFCT.Create || FuncId == EFCT.Visible || (cell != null);
			if (result)
			{
				switch ((IDXP)ID)
				{
					case IDXP.ModemPin:
						switch (FuncId)
						{
							case EFCT.Create:
								// The PIN is edited in a password cell and stored as text in
								// config.PIN.
								entries.AddPassword(ID, -1, true);
								break;

							case EFCT.SetCaptions:
								cell.Title = "PIN";
								break;

							case EFCT.SetValue:
								cell.TextVal = config.PIN;
								break;

							case EFCT.GetValue:
								config.PIN = cell.TextVal;
								break;

							case EFCT.Compare:
								result = config.PIN.CompareTo(cell.TextVal) == 0;
								break;
						}
						break;

					case IDXP.Battery:
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddText(ID, -1, true).OnSelected = new Action<NordelixCellData>(EditBattery);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Batterie);
								break;

							case EFCT.SetValue:
								// A negative State is treated as unknown and shown as "?";
								// otherwise it is shown as a percentage.
								cell.TextVal = config.BatInfo.State >= 0 ? config.BatInfo.State.ToString() + "%" : "?";
								break;
						}
						break;

					case IDXP.BatteryCharge:
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddIntEdit(ID, -1);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Status);
								cell.TextVal = config.BatInfo.State >= 0 ? "(" + config.BatInfo.State.ToString() + "%)" : "";
								cell.Unit = "mAh";
								break;

							case EFCT.SetValue:
								cell.TextVal = config.BatInfo.State >= 0 ? "(" + config.BatInfo.State.ToString() + "%)" : "";
								cell.IntVal = config.BatInfo.Charge;
								break;

							case EFCT.GetValue:
								config.BatInfo.Charge = cell.IntVal;
								break;

							case EFCT.Compare:
								result = config.BatInfo.Charge == cell.IntVal;
								break;

							// After the charge changes, the state is recomputed from it and all
							// captions are refreshed. This updates the percentage here and the
							// charge shown in the set-charge button title.
							case EFCT.Consequence:
								config.UpdateBatteryState();
								entries.SetCaptions();
								break;
						}
						break;

					case IDXP.BatterySetCharge:
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddRightButton(ID, -1).OnSelected = new Action<NordelixCellData>(Commando_SetBatteryState);
								break;

							case EFCT.SetCaptions:
								// The title's "%d" shows the current charge, or "X" while the
								// state is unknown (negative).
								cell.Title = Localization.Text(IDS.aufXmAhSetzen).Replace("%d", (config.BatInfo.State >= 0) ? config.BatInfo.Charge.ToString() : "X");
								break;

							case EFCT.SetValue:
								cell.Detail = "Forward32.png";
								break;
						}
						break;

					case IDXP.BatteryReset:
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddRightButton(ID, -1).OnSelected = new Action<NordelixCellData>(Commando_ResetBatteryState);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.auf100setzen);
								break;

							case EFCT.SetValue:
								cell.Detail = "Forward32.png";
								break;
						}
						break;

					case IDXP.TimeFrames:
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddText(ID, -1).OnSelected = new Action<NordelixCellData>(EditTimeFrames);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Zeitfenster);
								break;

							case EFCT.SetValue:
								cell.TextVal = "";
								break;
						}
						break;

					case IDXP.TimeFrameMonday:
						switch (FuncId)
						{
							case EFCT.Create:
								// On Create the incoming cell may be null, so the parameter is
								// replaced by the newly added cell before its day and tap handler
								// are set. The other day rows follow the same pattern.
								cell = entries.AddText(ID, -1);
								cell.IntVal = (int)DayOfWeek.Monday;
								cell.OnSelected = new Action<NordelixCellData>(EditTimeFrame);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Montag);
								break;

							case EFCT.SetValue:
								cell.TextVal = TimeFrameInfoText((DayOfWeek)cell.IntVal);
								break;
						}
						break;

					case IDXP.TimeFrameTuesday:
						switch (FuncId)
						{
							case EFCT.Create:
								cell = entries.AddText(ID, -1);
								cell.IntVal = (int)DayOfWeek.Tuesday;
								cell.OnSelected = new Action<NordelixCellData>(EditTimeFrame);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Dienstag);
								break;

							case EFCT.SetValue:
								cell.TextVal = TimeFrameInfoText((DayOfWeek)cell.IntVal);
								break;
						}
						break;

					case IDXP.TimeFrameWednesday:
						switch (FuncId)
						{
							case EFCT.Create:
								cell = entries.AddText(ID, -1);
								cell.IntVal = (int)DayOfWeek.Wednesday;
								cell.OnSelected = new Action<NordelixCellData>(EditTimeFrame);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Mittwoch);
								break;

							case EFCT.SetValue:
								cell.TextVal = TimeFrameInfoText((DayOfWeek)cell.IntVal);
								break;
						}
						break;

					case IDXP.TimeFrameThursday:
						switch (FuncId)
						{
							case EFCT.Create:
								cell = entries.AddText(ID, -1);
								cell.IntVal = (int)DayOfWeek.Thursday;
								cell.OnSelected = new Action<NordelixCellData>(EditTimeFrame);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Donnerstag);
								break;

							case EFCT.SetValue:
								cell.TextVal = TimeFrameInfoText((DayOfWeek)cell.IntVal);
								break;
						}
						break;

					case IDXP.TimeFrameFriday:
						switch (FuncId)
						{
							case EFCT.Create:
								cell = entries.AddText(ID, -1);
								cell.IntVal = (int)DayOfWeek.Friday;
								cell.OnSelected = new Action<NordelixCellData>(EditTimeFrame);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Freitag);
								break;

							case EFCT.SetValue:
								cell.TextVal = TimeFrameInfoText((DayOfWeek)cell.IntVal);
								break;
						}
						break;

					case IDXP.TimeFrameSaturday:
						switch (FuncId)
						{
							case EFCT.Create:
								cell = entries.AddText(ID, -1);
								cell.IntVal = (int)DayOfWeek.Saturday;
								cell.OnSelected = new Action<NordelixCellData>(EditTimeFrame);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Samstag);
								break;

							case EFCT.SetValue:
								cell.TextVal = TimeFrameInfoText((DayOfWeek)cell.IntVal);
								break;
						}
						break;

					case IDXP.TimeFrameSunday:
						switch (FuncId)
						{
							case EFCT.Create:
								cell = entries.AddText(ID, -1);
								cell.IntVal = (int)DayOfWeek.Sunday;
								cell.OnSelected = new Action<NordelixCellData>(EditTimeFrame);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Sonntag);
								break;

							case EFCT.SetValue:
								cell.TextVal = TimeFrameInfoText((DayOfWeek)cell.IntVal);
								break;
						}
						break;

					case IDXP.TimeFrameDaily:
						// -1 marks the daily frame. It is stored in IntVal and later cast to
						// DayOfWeek for GetTimeFrame and SetTimeFrame.
						const int dayofweek_week = -1;
						switch (FuncId)
						{
							case EFCT.Create:
								cell = entries.AddText(ID, -1);
								cell.IntVal = dayofweek_week;
								cell.OnSelected = new Action<NordelixCellData>(EditTimeFrame);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.taeglich);
								break;

							case EFCT.SetValue:
								cell.TextVal = TimeFrameInfoText((DayOfWeek)cell.IntVal);
								break;
						}
						break;

					case IDXP.TimeFrameAlarm:
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddIntEdit(ID, -1);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Alarmzeitfenster);
								cell.Unit = "min";
								break;

							case EFCT.SetValue:
								cell.IntVal = config.Configuration.DigWin;
								break;

							case EFCT.GetValue:
								// The entered value passes through Sys.Core.RangeByte before being
								// stored in the byte-sized DigWin field.
								config.Configuration.DigWin = Sys.Core.RangeByte(cell.IntVal);
								break;

							case EFCT.Compare:
								result = config.Configuration.DigWin == cell.IntVal;
								break;
						}
						break;

					case IDXP.TimeFrameExtPower:
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddSwitch(ID);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.iModemPermanentEinschalten);
								break;

							case EFCT.SetValue:
								cell.IsToogled = config.Configuration.ExtPowerMode;
								break;

							case EFCT.GetValue:
								config.Configuration.ExtPowerMode = cell.IsToogled;
								break;

							case EFCT.Compare:
								result = config.Configuration.ExtPowerMode == cell.IsToogled;
								break;
						}
						break;

					case IDXP.TimeFrameStart1:
						// The frame is fetched anew for currentTimeFrame on every call. GetValue
						// stores the edited frame back with SetTimeFrame for the same day and
						// slot. The three rows below repeat this for frame 1's duration and frame
						// 2.
						TimeFrame timeFrame1 = config.Configuration.GetTimeFrame(currentTimeFrame, 1);
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddTimeFrame(ID).RangeEnd = 23;
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Beginn);
								break;

							case EFCT.SetValue:
								cell.IntVal = timeFrame1.StartAsSeconds;
								break;

							case EFCT.GetValue:
								timeFrame1.StartAsSeconds = cell.IntVal;
								config.Configuration.SetTimeFrame((DayOfWeek)currentTimeFrame, 1, timeFrame1);
								break;

							case EFCT.Compare:
								result = cell.IntVal == timeFrame1.StartAsSeconds;
								break;
						}
						break;

					case IDXP.TimeFrameDuration1:
						TimeFrame timeFrame2 = config.Configuration.GetTimeFrame(currentTimeFrame, 1);
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddTimeFrame(ID).RangeEnd = 99;
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Dauer);
								break;

							case EFCT.SetValue:
								cell.IntVal = timeFrame2.DurationAsSeconds;
								break;

							case EFCT.GetValue:
								timeFrame2.DurationAsSeconds = cell.IntVal;
								config.Configuration.SetTimeFrame((DayOfWeek)currentTimeFrame, 1, timeFrame2);
								break;

							case EFCT.Compare:
								result = cell.IntVal == timeFrame2.DurationAsSeconds;
								break;
						}
						break;

					case IDXP.TimeFrameStart2:
						TimeFrame timeFrame3 = config.Configuration.GetTimeFrame(currentTimeFrame, 2);
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddTimeFrame(ID).RangeEnd = 23;
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Beginn);
								break;

							case EFCT.SetValue:
								cell.IntVal = timeFrame3.StartAsSeconds;
								break;

							case EFCT.GetValue:
								timeFrame3.StartAsSeconds = cell.IntVal;
								config.Configuration.SetTimeFrame((DayOfWeek)currentTimeFrame, 2, timeFrame3);
								break;

							case EFCT.Compare:
								result = cell.IntVal == timeFrame3.StartAsSeconds;
								break;
						}
						break;

					case IDXP.TimeFrameDuration2:
						TimeFrame timeFrame4 = config.Configuration.GetTimeFrame(currentTimeFrame, 2);
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddTimeFrame(ID).RangeEnd = 99;
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Dauer);
								break;

							case EFCT.SetValue:
								cell.IntVal = timeFrame4.DurationAsSeconds;
								break;

							case EFCT.GetValue:
								timeFrame4.DurationAsSeconds = cell.IntVal;
								config.Configuration.SetTimeFrame((DayOfWeek)currentTimeFrame, 2, timeFrame4);
								break;

							case EFCT.Compare:
								result = cell.IntVal == timeFrame4.DurationAsSeconds;
								break;
						}
						break;

					case IDXP.Receivers:
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddText(ID, -1).OnSelected = new Action<NordelixCellData>(EditReceivers);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Empfaenger);
								break;

							case EFCT.SetValue:
								// Counts the receivers whose type is not None; zero shows as an
								// empty value instead of "0".
								int count = 0;
								for (int i = 0; i < config.Receiver.Count; i++)
								{
									if (config.Receiver[i].Type != ReceiverType.None)
										count++;
								}
								cell.TextVal = count > 0 ? count.ToString() : "";
								break;
						}
						break;

					case IDXP.Receiver1:
					case IDXP.Receiver2:
					case IDXP.Receiver3:
					case IDXP.Receiver4:
					case IDXP.Receiver5:
					case IDXP.Receiver6:
					case IDXP.Receiver7:
					case IDXP.Receiver8:
						switch (FuncId)
						{
							case EFCT.Create:
								cell = entries.AddText(ID, -1);
								// Receiver3, for example, gets index 2, which its caption shows as
								// number 3.
								cell.IntVal = (int)ID - (int)IDXP.Receiver1;
								cell.OnSelected = new Action<NordelixCellData>(EditReceiver);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Empfaenger) + " " + (cell.IntVal + 1).ToString();
								break;

							case EFCT.SetValue:
								cell.TextVal = ReceiverInfoText(cell.IntVal);
								break;
						}
						break;

					case IDXP.ReceiverType:
						// A local declared in a switch section is scoped to the whole switch
						// block. The receiver cases below reuse this declaration, so removing or
						// moving this case breaks them.
						Receiver receiver;
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddPicker(ID, -1);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Typ);
								// Picker order defines the index mapping used in SetValue,
								// GetValue and Compare: 0 disabled, 1 SMS, 2 e-mail, 3 centre. Any
								// unmapped index is treated as None.
								cell.TextList.Add(Localization.Text(IDS.deaktiviert));
								cell.TextList.Add("SMS");
								cell.TextList.Add("E-Mail");
								cell.TextList.Add(Localization.Text(IDS.Zentrale));
								break;

							case EFCT.SetValue:
								receiver = config.Receiver[currentReceiver];
								cell.SelectedIndex = receiver.Type == ReceiverType.SMS ? 1 :
									 receiver.Type == ReceiverType.eMail ? 2 :
									 receiver.Type == ReceiverType.Centre ? 3 : 0;
								break;

							case EFCT.GetValue:
								receiver = config.Receiver[currentReceiver];
								switch (cell.SelectedIndex)
								{
									case 1: receiver.Type = ReceiverType.SMS; break;
									case 2: receiver.Type = ReceiverType.eMail; break;
									case 3: receiver.Type = ReceiverType.Centre; break;
									default: receiver.Type = ReceiverType.None; break;
								}
								break;

							case EFCT.Compare:
								receiver = config.Receiver[currentReceiver];
								switch (cell.SelectedIndex)
								{
									case 1: result = receiver.Type == ReceiverType.SMS; break;
									case 2: result = receiver.Type == ReceiverType.eMail; break;
									case 3: result = receiver.Type == ReceiverType.Centre; break;
									default: result = receiver.Type == ReceiverType.None; break;
								}
								break;
						}
						break;

					case IDXP.ReceiverRedials:
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddIntEdit(ID, -1);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Versuche);
								break;

							case EFCT.SetValue:
								receiver = config.Receiver[currentReceiver];
								cell.IntVal = receiver.Redials;
								break;

							case EFCT.GetValue:
								receiver = config.Receiver[currentReceiver];
								// Redials are clamped through Sys.Core.RangeByte before storing,
								// while Compare checks the raw cell value.
								receiver.Redials = Sys.Core.RangeByte(cell.IntVal);
								break;

							case EFCT.Compare:
								receiver = config.Receiver[currentReceiver];
								result = receiver.Redials == cell.IntVal;
								break;
						}
						break;

					case IDXP.ReceiverDescription:
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddText(ID, -1);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Bezeichnung);
								break;

							case EFCT.SetValue:
								receiver = config.Receiver[currentReceiver];
								cell.TextVal = receiver.Description;
								break;

							case EFCT.GetValue:
								receiver = config.Receiver[currentReceiver];
								receiver.Description = cell.TextVal;
								break;

							case EFCT.Compare:
								receiver = config.Receiver[currentReceiver];
								// CompareTo on the stored text means a null Description here would
								// throw.
								result = receiver.Description.CompareTo(cell.TextVal) == 0;
								break;
						}
						break;

					case IDXP.ReceiverPhoneNumber:
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddText(ID, -1);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Rufnummer);
								break;

							case EFCT.SetValue:
								receiver = config.Receiver[currentReceiver];
								cell.TextVal = receiver.PhoneNumber;
								break;

							case EFCT.GetValue:
								receiver = config.Receiver[currentReceiver];
								receiver.PhoneNumber = cell.TextVal;
								break;

							case EFCT.Compare:
								receiver = config.Receiver[currentReceiver];
								result = receiver.PhoneNumber.CompareTo(cell.TextVal) == 0;
								break;
						}
						break;

					case IDXP.Events:
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddText(ID, -1).OnSelected = new Action<NordelixCellData>(EditEvents);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Ereignisse);
								break;

							case EFCT.SetValue:
								cell.TextVal = "";
								break;
						}
						break;

					case IDXP.EventTimeFrame:
					case IDXP.EventBatFailure:
					case IDXP.EventPowerFailure:
					case IDXP.EventDeviceFailure:
					case IDXP.EventDigital0:
					case IDXP.EventDigital1:
					case IDXP.EventDigital2:
					case IDXP.EventDigital3:
						switch (FuncId)
						{
							// Both codes deliberately do nothing; the title comes from the
							// configurator's event in SetValue instead.
							case EFCT.SetCaptions:
							case EFCT.SetDesign:
								break;

							case EFCT.Create:
								cell = entries.AddSwitchAndText(ID, -1);
								// Each of the eight rows gets one bit by its offset from
								// EventTimeFrame: EventTimeFrame gives 1, EventBatFailure 2, and
								// EventDigital3 1<<7 = 128. The bit is later read back as a
								// CfgEventFlag.
								cell.IntVal = (byte)(1 << ((int)ID - (int)IDXP.EventTimeFrame));
								// Tapping the text opens the event's detail rows; the switch
								// itself edits only the Active flag.
								cell.OnSelected = new Action<NordelixCellData>(EditEvent);
								break;

							case EFCT.SetValue:
								// eventid and evnt are declared here and reused by the later
								// sections of this inner switch, which share its scope.
								DL.iModem.CfgEventFlag eventid = (DL.iModem.CfgEventFlag)cell.IntVal;
								Event evnt = config.GetEvent(eventid);
								cell.Title = evnt.Title;
								cell.IsToogled = evnt.Active;
								cell.Detail = EventInfoText(eventid);
								break;

							case EFCT.GetValue:
								eventid = (DL.iModem.CfgEventFlag)cell.IntVal;
								evnt = config.GetEvent(eventid);
								evnt.Active = cell.IsToogled;
								break;

							case EFCT.Compare:
								eventid = (DL.iModem.CfgEventFlag)cell.IntVal;
								result = config.GetEvent(eventid).Active == cell.IsToogled;
								break;

							// After the toggle changes, the detail line with text and receivers is
							// rebuilt.
							case EFCT.Consequence:
								eventid = (DL.iModem.CfgEventFlag)cell.IntVal;
								cell.Detail = EventInfoText(eventid);
								break;
						}
						break;

					case IDXP.EventText:
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddText(ID, -1);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Meldung);
								break;

							case EFCT.SetValue:
								// Uses currentEvent, which EditEvent set before this category was
								// built.
								Event evnt = config.GetEvent(currentEvent);
								cell.TextVal = evnt.Text;
								break;

							case EFCT.GetValue:
								evnt = config.GetEvent(currentEvent);
								evnt.Text = cell.TextVal;
								break;

							case EFCT.Compare:
								evnt = config.GetEvent(currentEvent);
								result = evnt.Text.CompareTo(cell.TextVal) == 0;
								break;
						}
						break;

					case IDXP.EventSendTo0:
					case IDXP.EventSendTo1:
					case IDXP.EventSendTo2:
					case IDXP.EventSendTo3:
					case IDXP.EventSendTo4:
					case IDXP.EventSendTo5:
					case IDXP.EventSendTo6:
					case IDXP.EventSendTo7:
						// Zero-based receiver slot, e.g. EventSendTo3 gives 3, captioned as 4.
						// SetValue reads config.Receiver at this index, so the list must hold at
						// least eight receivers.
						int index = ID - (int)IDXP.EventSendTo0;
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddSwitchAndText(ID, -1);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.SendenAn) + " " + (index + 1).ToString();
								break;

							case EFCT.SetValue:
								Event evnt = config.GetEvent(currentEvent);
								cell.IsToogled = evnt.GetSendTo(index);
								cell.Detail = ReceiverInfoText(index);
								break;

							case EFCT.GetValue:
								evnt = config.GetEvent(currentEvent);
								evnt.SetSendTo(index, cell.IsToogled);
								break;

							case EFCT.Compare:
								evnt = config.GetEvent(currentEvent);
								result = evnt.GetSendTo(index) == cell.IsToogled;
								break;
						}
						break;

					case IDXP.EventTime:
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddPicker(ID, -1);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Zeitpunkt);
								// The picker's positions are stored directly as WinCtrlTimeIndex:
								// 0 time frame, then every 15, 30 and 60 minutes. The list order
								// must match the configuration's index meaning.
								cell.TextList.Add(Localization.Text(IDS.Zeitfenster));
								cell.TextList.Add(Localization.Text(IDS.Alle_d_Minuten).Replace("%d", "15"));
								cell.TextList.Add(Localization.Text(IDS.Alle_d_Minuten).Replace("%d", "30"));
								cell.TextList.Add(Localization.Text(IDS.Alle_d_Minuten).Replace("%d", "60"));
								break;

							case EFCT.SetValue:
								cell.SelectedIndex = config.Configuration.WinCtrlTimeIndex;
								break;

							case EFCT.GetValue:
								config.Configuration.WinCtrlTimeIndex = cell.SelectedIndex;
								break;

							case EFCT.Compare:
								result = config.Configuration.WinCtrlTimeIndex == cell.SelectedIndex;
								break;
						}
						break;

					case IDXP.EventAlertMessage:
						switch (FuncId)
						{
							case EFCT.Create:
								entries.AddText(ID, -1);
								break;

							case EFCT.SetCaptions:
								cell.Title = Localization.Text(IDS.Alarmmeldung);
								break;

							case EFCT.SetValue:
								cell.TextVal = config.AlertMessage;
								// The detail repeats the message on a first line and adds a "-> "
								// reference line. Consequence rebuilds it after the message is
								// edited.
								cell.Detail = config.AlertMessage + Environment.NewLine + "-> " + Localization.Text(IDS.sieheGeraetealarm, false, "");
								break;

							case EFCT.GetValue:
								config.AlertMessage = cell.TextVal;
								break;

							case EFCT.Compare:
								result = config.AlertMessage.CompareTo(cell.TextVal) == 0;
								break;

							case EFCT.Consequence:
								cell.Detail = config.AlertMessage + Environment.NewLine + "-> " + Localization.Text(IDS.sieheGeraetealarm, false, "");
								break;
						}
						break;
				}
			}
			// True unless the cell was missing for a cell-bound code, or a Compare found a
			// difference.
			return result;
		}
	}
}

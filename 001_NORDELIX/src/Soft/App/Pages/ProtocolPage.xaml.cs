/*
 * Shows a Protocol as a list of editable cells and lets the user drill from a root list into
 * pages, sections and a temperature page, then close with a result. The constructor either
 * prepares a new parameterisation from the logger's device or takes a protocol passed in, then
 * wires an EntryAssistant to the list view with EntryFunction as its per-cell callback.
 * BuildEntries rebuilds the whole cell list for one page id. EntryFunction creates each cell and
 * copies values between cells and the current parameter object for the requested EFCT operation.
 * EntryNotification is installed on the parameter objects so that model changes update cells, the
 * hint label or the shown page.
 */
using NORDELIX.Cells;
using NORDELIX.DL;
using NORDELIX.DL.Specialization;
using NORDELIX.DORREVAN;
using NORDELIX.DORREVAN.Pages;
using NORDELIX.DORREVAN.Pipe;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using NORDELIX.Sys;

namespace NORDELIX.Soft.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProtocolPage : ContentPage
    {
        /// <summary>
        /// Shared MainControl. Its Pages.Current is checked before a modal child page is pushed,
        /// and set back to pageid when that page reports, so a second tap does not open the same
        /// picker twice.
        /// </summary>
        MainControl mctrl;
        /// <summary>
        /// Fixed to ProgPageID.DORREVAN in the constructor. It is handed to the EntryAssistant and
        /// written back into mctrl.Pages.Current when a child page returns.
        /// </summary>
        ProgPageID pageid;

        /// <summary>
        /// Receives the close result. When it is null, every close path pops this modal page
        /// instead.
        /// </summary>
        EventHandler<ParameterisationEventArgs> onClosed;

        /// <summary>
        /// Gives the device whose parameterisation is prepared in the constructor and compared
        /// against in DoContinue.
        /// </summary>
        DL.Logger logger;
        /// <summary>
        /// Null when an existing protocol was passed in. DoContinue and BtnContinuePressed test
        /// this null to choose between a plain Cancel close and confirming and returning the filled
        /// parameterisation with OK.
        /// </summary>
        Configurator config;
        /// <summary>
        /// The protocol being shown. Its Current object is the parameter source for the root list
        /// and for every non-section page.
        /// </summary>
        Protocol protocol;
        /// <summary>
        /// Page ids pushed on each drill-down and popped by Back. An empty stack sends Back to the
        /// root id 100.
        /// </summary>
        Stack<int> history;
        /// <summary>
        /// PageID, Page and Parameter of what is currently shown. Parameter is also what
        /// EntryFunction reads and writes for ordinary parameter cells.
        /// </summary>
        Current current;
        /// <summary>
        /// Builds and holds the cell list. For each cell operation it calls back into
        /// EntryFunction.
        /// </summary>
        EntryAssistant entries;
        /// <summary>
        /// Optional PDF handler. The PDF button is shown only in evaluation mode and only when this
        /// is set.
        /// </summary>
        readonly EventHandler onSaveAsPdf;

        /// <summary>
        /// With no protocol given, a new Protocol is built from the device's prepared configuration
        /// and its Specialization. Otherwise the given protocol is shown and config stays null.
        /// CellList and OnEntryFunction must be set before BuildEntries(100), because building asks
        /// the assistant to create cells through that callback.
        /// </summary>
        public ProtocolPage(EventHandler<ParameterisationEventArgs> AOnClosed, Protocol AProtocol = null, EventHandler onsaveaspdf = null)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            // Keeps the XAML padding and only adds AppCore.PageTopPadding to the top.
            Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);

            mctrl = MainControl.GetInstance();

            BackgroundColor = AppColor.Background;
            viewSettings.BackgroundColor = AppColor.Background;
            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            datePicker.BackgroundColor = AppColor.EditBackground;
            datePicker.TextColor = AppColor.EditText;
            labelHeader.TextColor = AppColor.PageToolbarText;

            pageid = ProgPageID.DORREVAN;

            onClosed = AOnClosed;
            onSaveAsPdf = onsaveaspdf;

            logger = mctrl.LoggerManager.GetLogger();

            // This choice decides the page's mode for its whole lifetime, because config is never
            // reassigned later.
            if (AProtocol == null)
            {
                // The configuration's Specialization seeds the new protocol. DoContinue later
                // fills it back from the protocol.
                config = logger.Device.PrepareParameterisation();
                protocol = new Protocol(logger.Device, config.Specialization);
            }
            else
            {
                config = null;
                protocol = AProtocol;
            }

            // The page starts on the root id 100 with no page or parameter object.
            // BuildEntries(100) sets the parameter object.
            history = new Stack<int>();
            current.PageID = 100;
            current.Page = null;
            current.Parameter = null;

            entries = new EntryAssistant(pageid);
            entries.CellList = new NordelixCellList();
            // The assistant invokes this for each cell it builds or refreshes, passing an id and
            // an EFCT operation.
            entries.OnEntryFunction = new EntryFuncDelegate(EntryFunction);

            // BuildEntries restores whatever EditMode it finds, so edit mode is only switched on
            // after this first build.
            BuildEntries(100);

            // The view, navigation and date picker are handed over after the first build. Captions
            // and parameters are then applied again with the view attached.
            entries.ListView = viewSettings;
            entries.Navigation = Navigation;
            entries.DatePicker = datePicker;
            entries.SetCaptions();
            entries.SetParams(false);
            entries.EditMode = true;

            labelHints.BackgroundColor = AppColor.WarningBackground;
            labelHints.TextColor = AppColor.WarningText;
            // By now BuildEntries(100) has installed EntryNotification on protocol.Current and the
            // hint label is styled, so a notification raised by this refresh can reach
            // UpdateInputHints.
            protocol.Current.AktualisiereHinweise();
        }

        //
        //  Eventhandling
        //

        async void BtnContinuePressed(object sender, EventArgs e)
        {
            // An existing protocol (config null) is closed at once with a Cancel result. A fresh
            // parameterisation is closed only after the user confirms in a dialog.
            if (config == null)
            {
                // DoContinue touches the UI and navigation, so it is run on the main thread,
                // either directly or by posting it.
                if (MainThread.IsMainThread)
                {
                    DoContinue(false);
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        DoContinue(false);
                    });
                }
            }
            else
            {
                // An exception from the dialog or from a direct DoContinue call is caught and
                // ignored, so the page just stays open.
                try
                {
                    bool proceed = await DisplayAlert(Localization.Text(IDS.Pruefparameter, true), Localization.Text(IDS.FrageParameterAnsGeraetSenden, true), Localization.Text(IDS.Ja, true), Localization.Text(IDS.Nein, true));
                    // Answering "No" leaves the page and the protocol unchanged.
                    if (proceed)
                    {
                        // After the awaited dialog, execution may continue on another thread, so
                        // the main-thread check is repeated here.
                        if (MainThread.IsMainThread)
                        {
                            DoContinue(true);
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                DoContinue(true);
                            });
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Builds the close result from config alone. Without config the result is Cancel. With
        /// config the result is OK, the protocol is written into the specialization, and
        /// differences from the device are collected.
        /// </summary>
        void DoContinue(bool proceed)
        {
            ParameterisationEventArgs args;

            if (config == null)
            {
                args = new ParameterisationEventArgs
                {
                    Result = ProgPageResult.Cancel
                };
            }
            else
            {
                args = new ParameterisationEventArgs
                {
                    Result = ProgPageResult.OK
                };
                // The specialization is read, filled by the protocol and assigned back. The
                // write-back matters if Specialization is a value type, because s would then be a
                // copy.
                Specialization s = config.Specialization;
                protocol.Fill(s);
                config.Specialization = s;
                // Compares the updated configuration with the device. Only entries whose ID is
                // Extension are passed on in args.Changes, and all other differences are dropped.
                foreach (DL.Parameterisation.Info i in config.Compare( logger.Device ))
                {
                    if (i.ID == DL.Parameterisation.ID.Extension)
                    {
                       args.Changes.Add( i );
                    }
                }
            }

            // Every close path follows this pattern: the callback decides what happens next, and
            // without one the page removes itself.
            if (onClosed != null)
            {
                onClosed.Invoke(this, args);
            }
            else
            {
                Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// Closes with Cancel in both modes, without touching config or the protocol.
        /// </summary>
        void BtnCancelPressed(object sender, EventArgs e)
        {
            ParameterisationEventArgs args = new ParameterisationEventArgs
            {
                Result = ProgPageResult.Cancel
            };

            if (onClosed != null)
            {
                onClosed.Invoke(this, args);
            }
            else
            {
                Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// Returns to the page id saved by the last drill-down, or to the root when the history is
        /// empty.
        /// </summary>
        void BtnBackPressed(object sender, EventArgs e)
        {
            current.PageID = history.Count > 0 ? history.Pop() : 100;
            // When the root is reached in evaluation mode, the evaluation is refreshed first, so
            // the rebuilt root list shows the current rating.
            if (current.PageID == 100)
            {
                if (protocol.IstAuswertung)
                {
                    protocol.Current.AktualisiereBewertung();
                }
            }
            BuildEntries(current.PageID);
        }

        /// <summary>
        /// Shown only in evaluation mode. It closes with OK but leaves args.Changes empty and does
        /// not fill a specialization.
        /// </summary>
        void BtnBackToEvaluationPressed(object sender, EventArgs e)
        {
            ParameterisationEventArgs args = new ParameterisationEventArgs
            {
                Result = ProgPageResult.OK
            };

            if (onClosed != null)
            {
                onClosed.Invoke(this, args);
            }
            else
            {
                Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// The handler is called with null event args. The null-conditional guards the case where
        /// no handler was given, although the button is then hidden.
        /// </summary>
        void BtnSaveAsPdfPressed(object sender, EventArgs e)
        {
            onSaveAsPdf?.Invoke(this, null);
        }

        /// <summary>
        /// Opens the norm picker unless it is already marked as the current page. In evaluation
        /// mode the list is every TestnormID whose Norminfo is Sichtbar and whose Typ is available
        /// in evaluation. For example, a visible norm of an unavailable type is left out. Otherwise
        /// the list is the protocol's SupportedNorms.
        /// </summary>
        void SelectNorm(NordelixCellData cell)
        {
            if (mctrl.Pages.Current != ProgPageID.SelectTest)
            {
                mctrl.Pages.Current = ProgPageID.SelectTest;

                List<Norminfo> nl;
                if (protocol.IstAuswertung)
                {
                    nl = new List<Norminfo>();
                    foreach (TestnormID i in Enum.GetValues(typeof(TestnormID)))
                    {
                        Norminfo n = DORREVAN.Core.Norminfo((int)i);
                        if (mctrl.TestTypeIsAvailableInEvaluation( n.Typ ) && n.Sichtbar)
                        {
                            nl.Add(n);
                        }
                    }
                }
                else
                {
                    nl = protocol.SupportedNorms;
                }
                
                // The current norm is passed in, and NormSelected receives the choice.
                SelectTestPage page = new SelectTestPage(nl, protocol.Testnorm, new EventHandler<TestSelectedEventArgs>(NormSelected));
                Navigation.PushModalAsync(page);
            }
        }

        /// <summary>
        /// Resets Pages.Current so the picker can be opened again. The root list is rebuilt only
        /// when a different norm was chosen, so picking the same norm changes nothing.
        /// </summary>
        void NormSelected(object sender, TestSelectedEventArgs e)
        {
            mctrl.Pages.Current = pageid;
            if (e.ID != protocol.Testnorm)
            {
                protocol.Testnorm = e.ID;
                // The rebuild goes to the root id and leaves current.PageID and the history as
                // they are.
                BuildEntries(100);
            }
        }

        /// <summary>
        /// Drills into a page: the current id goes onto the history and the cell's ID becomes the
        /// new page id. Page cells and their pages therefore share ids.
        /// </summary>
        void SelectPage(NordelixCellData cell)
        {
            history.Push(current.PageID);
            current.PageID = (int)cell.ID;
            BuildEntries(current.PageID);
        }

        /// <summary>
        /// Same navigation as SelectPage, used for section cells. BuildEntries then takes the
        /// section branch for the id.
        /// </summary>
        void EditSection(NordelixCellData cell)
        {
            history.Push(current.PageID);
            current.PageID = (int)cell.ID;
            BuildEntries(current.PageID);
        }

        /// <summary>
        /// Opens the time-mark editor for the cell, guarded by Pages.Current like the other
        /// pickers. The editor reports back through TimeMarkSelected.
        /// </summary>
        void EditTimeMark(NordelixCellData cell)
        {
            if (mctrl.Pages.Current != ProgPageID.SelectTimeMark)
            {
                mctrl.Pages.Current = ProgPageID.SelectTimeMark;

                SelectTimeMarkPage page = new SelectTimeMarkPage(cell, protocol, new EventHandler<NordelixCellEventArgs>(TimeMarkSelected));
                Navigation.PushModalAsync(page);
            }
        }

        /// <summary>
        /// Acts only on an Edited event, where sender is the edited cell. The order matters:
        /// GetValue first writes the cell's new value into the parameter object, then Update
        /// refreshes the cell from it, and Consequence updates dependencies and reloads the list.
        /// </summary>
        void TimeMarkSelected(object sender, NordelixCellEventArgs e)
        {
            mctrl.Pages.Current = pageid;
            if (e.EventID == Params.EFCT.Edited)
            {
                NordelixCellData cell = (NordelixCellData)sender;
                if (cell == null)
                    return;
                EntryNotification(cell.ID, Params.EFCT.GetValue);
                EntryNotification(cell.ID, Params.EFCT.Update);
                EntryNotification(cell.ID, Params.EFCT.Consequence);
            }
        }

        /// <summary>
        /// Opens the comments editor on the protocol for this cell, guarded by Pages.Current.
        /// </summary>
        void EditComments(NordelixCellData cell)
        {
            if (mctrl.Pages.Current != ProgPageID.EditComments)
            {
                mctrl.Pages.Current = ProgPageID.EditComments;

                EditProtocolCommentsPage page = new EditProtocolCommentsPage(cell, protocol, new EventHandler<NordelixCellEventArgs>(CommentsChanged));
                Navigation.PushModalAsync(page);
            }
        }

        /// <summary>
        /// Leaves the edit handling to the cell list by reporting the sender cell as edited, after
        /// restoring Pages.Current.
        /// </summary>
        void CommentsChanged(object sender, NordelixCellEventArgs e)
        {
            mctrl.Pages.Current = pageid;
            entries.CellList.CellEdited((NordelixCellData)sender);
        }

        /// <summary>
        /// Goes to the fixed temperature page id 5000. current.Parameter is left unchanged, so
        /// BuildEntries reads the temperature page from the section that is shown now.
        /// </summary>
        void EditTemperatures(NordelixCellData cell)
        {
            history.Push(current.PageID);
            current.PageID = 5000;
            BuildEntries(current.PageID);
        }

        //
        //  Aufbau der Seite
        //
        void BuildEntries(int pageid)
        {
            // The list view is detached while cells are rebuilt and reattached at the end. The
            // parameter pageid hides the field of the same name, so here it is the page to build.
            viewSettings.ItemsSource = null;

            // Edit mode is turned off during the rebuild and restored at the end, so filling cells
            // is not handled as user edits.
            bool editmode = entries.EditMode;
            entries.EditMode = false;
            entries.ResetGroup();
            // Every button is hidden first, and each branch below shows only the buttons its mode
            // needs.
            BtnContinue.IsVisible = false;
            BtnCancel.IsVisible = false;
            BtnBack.IsVisible = false;
            BtnBackToEvaluation.IsVisible = false;
            BtnSaveAsPdf.IsVisible = false;

            // The root list gets one entry per page of protocol.Current. The root parameter gets
            // the notification hook, and there is no current page.
            if (pageid == 100)
            {
                labelHeader.Text = Localization.Text(protocol.IstAuswertung ? IDS.SValEvalHeader : IDS.NV370MessungDaten, true);
                foreach (Params.ParamPage p in protocol.Current.Pages.Items)
                {
                    entries.BuildEntry(p.ID);
                }

                current.Parameter = protocol.Current;
                current.Parameter.EntryNotification = new Params.EntryNotificationDelegate(EntryNotification);
                current.Page = null;
                // Continue needs a device as logger source and a non-evaluation protocol. Cancel
                // is the non-evaluation counterpart of BackToEvaluation, and the PDF button also
                // needs a handler.
                BtnContinue.IsVisible = mctrl.LoggerManager.LoggerSourceIsDevice && !protocol.IstAuswertung;
                BtnCancel.IsVisible = !protocol.IstAuswertung;
                BtnBackToEvaluation.IsVisible = protocol.IstAuswertung;
                BtnSaveAsPdf.IsVisible = protocol.IstAuswertung && (onSaveAsPdf != null);
            }
            else
            {
                // Section ids take the section from the root parameter and use it as the parameter
                // object. The title number counts from 3001, so id 3001 shows "1" and 3004 shows
                // "4".
                if (DORREVAN.Pages.Pages.IsSectionID(pageid))
                {
                    Section section = (Section)protocol.Current.GetItem(pageid);

                    current.Parameter = section;
                    current.Parameter.EntryNotification = new Params.EntryNotificationDelegate(EntryNotification);
                    current.Page = section.Page;
                    int s = pageid - 3001 + 1;
                    current.Page.Title = Localization.Text(IDS.Abschnitt, true) + " " + s.ToString();
                }
                else if (pageid == 5000)
                {
                    // The temperature page comes from the section still held in current.Parameter.
                    // If that is not a G469 section, the exception is caught and current.Page
                    // keeps its previous value.
                    try
                    {
                        current.Page = ((DORREVAN.G469.Section)current.Parameter).Erdtemperaturseite;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // Any other id is looked up as a page of the root parameter. A null result
                    // gives an empty header and no entries.
                    current.Parameter = protocol.Current;
                    current.Parameter.EntryNotification = new Params.EntryNotificationDelegate(EntryNotification);
                    current.Page = protocol.Current.Pages.FindPage(pageid);
                }

                if (current.Page == null)
                {
                    labelHeader.Text = "";
                }
                else
                {
                    labelHeader.Text = current.Page.Title;

                    // Only items that the current parameter object reports as visible get a cell.
                    for (int i = 0; i < current.Page.Items.Count; i++)
                    {
                        if (current.Parameter.GetVisible(current.Page.Items[i].ID))
                        {
                            entries.BuildEntry(current.Page.Items[i].ID);
                        }
                    }
                }
                // Back is shown on every page except the root.
                BtnBack.IsVisible = true;
            }

            // Captions and values are applied after all cells exist. Then the hints are refreshed,
            // the list is reattached and edit mode is restored.
            entries.SetCaptions();
            entries.SetParams();
            UpdateInputHints();
            viewSettings.ItemsSource = ((NordelixCellList)entries.CellList).Items;
            entries.EditMode = editmode;
        }

        /// <summary>
        /// Setting ItemsSource to null and back makes the list view read the cell list again after
        /// dependency updates.
        /// </summary>
        void UpdateListView()
        {
            viewSettings.ItemsSource = null;
            viewSettings.ItemsSource = ((NordelixCellList)entries.CellList).Items;
        }

        /// <summary>
        /// Hints are shown only on the root page. Each hint starts on a new line with a leading
        /// space, and ": " is added only when the title is not empty. For example, ("A","x") and
        /// ("","y") become " A: x" and " y" on two lines.
        /// </summary>
        void UpdateInputHints()
        {
            if ((current.PageID == 100) && (protocol.Current.Hinweise.Count > 0))
            {
                string text = "";
                foreach (DORREVAN.Base.TestHint th in protocol.Current.Hinweise)
                {
                    if (text != "")
                        text += Environment.NewLine;
                    text += " " + th.Title + (th.Title != "" ? ": " : "") + th.Detail;
                }
                labelHints.Text = text;
                labelHints.IsVisible = true;
            }
            else
            {
                labelHints.IsVisible = false;
                labelHints.Text = "";
            }
        }

        /// <summary>
        /// Handles notifications from the parameter objects in three ways: page ids can rebuild the
        /// shown page, id 1022 refreshes the hints, and any other id is forwarded to its cell.
        /// </summary>
        void EntryNotification(int id, Params.EFCT func)
        {
            if (DORREVAN.Pages.Pages.IsPageID(id))
            {
                Params.ParamPage page = protocol.Current.Pages.FindPage(id);
                if (page == null) 
                    return;
                // Only an Update for the page being shown rebuilds it. Other pages are rebuilt
                // anyway when they are opened.
                if ((func == Params.EFCT.Update) && (current.PageID == page.ID))
                {
                    BuildEntries(page.ID);
                }
            }
            else if (id == 1022)
            {
                if (func == Params.EFCT.Update)
                    UpdateInputHints();
            }
            else
            {
                // Ids with no cell in the current list, for example items on another page or
                // hidden ones, are ignored.
                NordelixCellData cell = entries.FindCell(id);
                if (cell == null)
                {
                    return;
                }

                // Update is expanded into a caption, value and editable refresh. The Editable
                // answer sets the cell's Editable flag.
                if (func == Params.EFCT.Update)
                {
                    EntryFunction(id, Params.EFCT.SetCaptions, cell);
                    EntryFunction(id, Params.EFCT.SetValue, cell);
                    cell.Editable = EntryFunction(id, Params.EFCT.Editable, cell);
                }
                else
                {
                    EntryFunction(id, func, cell);
                }
            }
        }

        /// <summary>
        /// Answers one EFCT operation for one id and returns its result. Create and Visible may
        /// come with a null cell, and every other operation without a cell returns false.
        /// Operations that do not set result return true. The branches are tried in order: root
        /// norm cell, page links, sections, then parameters of the current page.
        /// </summary>
        bool EntryFunction(int id, Params.EFCT func, NordelixCellData cell)
        {
            bool result = ((func == Params.EFCT.Create) || (func == Params.EFCT.Visible)) || (cell != null);
            if (!result)
                return false;

            // The root norm cell is a picker that opens SelectNorm. Its value shows the chosen
            // norm's category title and short title. Other operations keep the initial result.
            if (id == 100)
            {
                switch (func)
                {
                    case Params.EFCT.Create:
                        cell = entries.AddPicker(id, -1);
                        cell.OnSelected = new Action<NordelixCellData>(SelectNorm);
                        break;

                    case Params.EFCT.SetValue:
                        Norminfo ninfo = DORREVAN.Core.Norminfo((int)protocol.Testnorm);
                        cell.Title = ninfo.Kategorietitel;
                        cell.Detail = ninfo.Kurztitel;
                        break;
                }
            }
            else if (DORREVAN.Pages.Pages.IsPageID(id))
            {
                switch (func)
                {
                    case Params.EFCT.Create:
                        cell = entries.AddText(id, -1);
                        cell.OnSelected = new Action<NordelixCellData>(SelectPage);
                        break;

                    case Params.EFCT.SetCaptions:
                        cell.Title = protocol.Current.PageTitle(id);
                        break;

                    case Params.EFCT.SetValue:
                        cell.Detail = protocol.Current.PageDetail(id);
                        break;
                }
            }
            else if (DORREVAN.Pages.Pages.IsSectionID(id))
            {
                switch (func)
                {
                    case Params.EFCT.Create:
                        cell = entries.AddSwitchAndText(id, -1);
                        cell.OnSelected = new Action<NordelixCellData>(EditSection);
                        break;

                    case Params.EFCT.SetCaptions:
                        cell.Title = protocol.Current.GetTitle(id);
                        break;
                        
                    case Params.EFCT.Visible:
                        result = true; //  Test/Section-Anzeige ist immer sichtbar
                        break;
                        
                    case Params.EFCT.SetValue:
                        cell.IsToogled = protocol.Current.GetBoolVal(id);
                        cell.Detail = protocol.Current.GetDetail(id);
                        break;
                        
                    case Params.EFCT.GetValue:
                        protocol.Current.SetBoolVal(id, cell.IsToogled);
                        break;
                        
                    case Params.EFCT.Compare:
                        result = cell.IsToogled == protocol.Current.GetBoolVal(id);
                        break;

                    case Params.EFCT.Consequence:
                        current.Parameter.UpdateDependecies(id);
                        break;
                }
            }
            else if (current.Page != null && current.Parameter != null)
            {
                Params.Param param = current.Page.GetParam(id);
                if (param == null)
                {
                    result = false;
                }
                else
                {
                    // Each parameter type chooses an editor cell and the matching getter and
                    // setter pair. Visible, Editable and Consequence are handled the same way for
                    // every type.
                    switch (param.Type)
                    {
                        // A fixed list stores the picker's selected index as an int value.
                        case Params.ParamType.FixedList:
                            switch (func)
                            {
                                case Params.EFCT.Create:
                                    cell = entries.AddPicker(param.ID, -1);
                                    break;

                                case Params.EFCT.SetCaptions:
                                    cell.Title = current.Parameter.GetTitle(param.ID);
                                    cell.TextList = current.Parameter.GetOptions(param.ID);
                                    break;

                                case Params.EFCT.Visible:
                                    result = current.Parameter.GetVisible(param.ID);
                                    break;

                                case Params.EFCT.Editable:
                                    result = current.Parameter.GetEditable(param.ID);
                                    break;

                                case Params.EFCT.SetValue:
                                    cell.SelectedIndex = current.Parameter.GetIntVal(param.ID);
                                    break;

                                case Params.EFCT.GetValue:
                                    current.Parameter.SetIntVal(param.ID, cell.SelectedIndex);
                                    break;

                                case Params.EFCT.Compare:
                                    result = cell.SelectedIndex == current.Parameter.GetIntVal(param.ID);
                                    break;

                                case Params.EFCT.Consequence:
                                    current.Parameter.UpdateDependecies(param.ID);
                                    break;
                            }
                            break;

                        // An editable list combines text with a picker of options. Its value is
                        // the text, not an index.
                        case Params.ParamType.EditableList:
                            switch (func)
                            {
                                case Params.EFCT.Create:
                                    cell = entries.AddTextAndPicker(param.ID, -1);
                                    break;

                                case Params.EFCT.SetCaptions:
                                    cell.Title = current.Parameter.GetTitle(param.ID);
                                    cell.TextList = current.Parameter.GetOptions(param.ID);
                                    break;

                                case Params.EFCT.Visible:
                                    result = current.Parameter.GetVisible(param.ID);
                                    break;

                                case Params.EFCT.Editable:
                                    result = current.Parameter.GetEditable(param.ID);
                                    break;

                                case Params.EFCT.SetValue:
                                    cell.TextVal = current.Parameter.GetTextVal(param.ID);
                                    break;

                                case Params.EFCT.GetValue:
                                    current.Parameter.SetTextVal(param.ID, cell.TextVal);
                                    break;

                                case Params.EFCT.Compare:
                                    result = cell.TextVal == current.Parameter.GetTextVal(param.ID);
                                    break;

                                case Params.EFCT.Consequence:
                                    current.Parameter.UpdateDependecies(param.ID);
                                    break;
                            }
                            break;

                        // A state is a switch whose position is the parameter's boolean value.
                        case Params.ParamType.State:
                            switch (func)
                            {
                                case Params.EFCT.Create:
                                    cell = entries.AddSwitch(id, -1);
                                    break;

                                case Params.EFCT.SetCaptions:
                                    cell.Title = current.Parameter.GetTitle(param.ID);
                                    break;

                                case Params.EFCT.Visible:
                                    result = current.Parameter.GetVisible(param.ID);
                                    break;

                                case Params.EFCT.Editable:
                                    result = current.Parameter.GetEditable(param.ID);
                                    break;

                                case Params.EFCT.SetValue:
                                    cell.IsToogled = current.Parameter.GetBoolVal(param.ID);
                                    break;

                                case Params.EFCT.GetValue:
                                    current.Parameter.SetBoolVal(param.ID, cell.IsToogled);
                                    break;

                                case Params.EFCT.Compare:
                                    result = cell.IsToogled == current.Parameter.GetBoolVal(param.ID);
                                    break;

                                case Params.EFCT.Consequence:
                                    current.Parameter.UpdateDependecies(param.ID);
                                    break;
                            }
                            break;

                        // For floats, IntVal carries the digit count from GetDigits. It is set on
                        // Create and refreshed on every SetValue before the value itself.
                        case Params.ParamType.Float:
                            switch (func)
                            {
                                case Params.EFCT.Create:
                                    cell = entries.AddFloatEdit(param.ID, -1);
                                    cell.IntVal = current.Parameter.GetDigits(param.ID);
                                    cell.Unit = current.Parameter.GetUnit(param.ID);
                                    break;

                                case Params.EFCT.SetCaptions:
                                    cell.Title = current.Parameter.GetTitle(param.ID);
                                    cell.Unit = current.Parameter.GetUnit(param.ID);
                                    break;

                                case Params.EFCT.Visible:
                                    result = current.Parameter.GetVisible(param.ID);
                                    break;

                                case Params.EFCT.Editable:
                                    result = current.Parameter.GetEditable(param.ID);
                                    break;

                                case Params.EFCT.SetValue:
                                    cell.IntVal = current.Parameter.GetDigits(param.ID);
                                    cell.FloatVal = current.Parameter.GetFloatVal(param.ID);
                                    break;

                                case Params.EFCT.GetValue:
                                    current.Parameter.SetFloatVal(param.ID, cell.FloatVal);
                                    break;

                                case Params.EFCT.Compare:
                                    // Compare uses CompareTo on the floats, so only an exactly
                                    // equal value counts as unchanged.
                                    result = cell.FloatVal.CompareTo(current.Parameter.GetFloatVal(param.ID)) == 0;
                                    break;

                                case Params.EFCT.Consequence:
                                    current.Parameter.UpdateDependecies(param.ID);
                                    break;
                            }
                            break;

                        // A range is edited as a pair. Compare checks Item1 against GetRangeStart
                        // and Item2 against GetRangeEnd, and both must match.
                        case Params.ParamType.Range:
                            switch (func)
                            {
                                case Params.EFCT.Create:
                                    cell = entries.AddRangeEdit(param.ID, -1);
                                    cell.IntVal = current.Parameter.GetDigits(param.ID);
                                    cell.Unit = current.Parameter.GetUnit(param.ID);
                                    break;

                                case Params.EFCT.SetCaptions:
                                    cell.Title = current.Parameter.GetTitle(param.ID);
                                    cell.Unit = current.Parameter.GetUnit(param.ID);
                                    break;

                                case Params.EFCT.Visible:
                                    result = current.Parameter.GetVisible(param.ID);
                                    break;

                                case Params.EFCT.Editable:
                                    result = current.Parameter.GetEditable(param.ID);
                                    break;

                                case Params.EFCT.SetValue:
                                    cell.IntVal = current.Parameter.GetDigits(param.ID);
                                    cell.Range = current.Parameter.GetRange(param.ID);
                                    break;

                                case Params.EFCT.GetValue:
                                    current.Parameter.SetRange(param.ID, cell.Range);
                                    break;

                                case Params.EFCT.Compare:
                                    result = (cell.Range.Item1.CompareTo(current.Parameter.GetRangeStart(param.ID)) == 0) && (cell.Range.Item2.CompareTo(current.Parameter.GetRangeEnd(param.ID)) == 0);
                                    break;

                                case Params.EFCT.Consequence:
                                    current.Parameter.UpdateDependecies(param.ID);
                                    break;
                            }
                            break;

                        // Date and DateTime store the same date-time value and differ only in the
                        // editor cell used.
                        case Params.ParamType.Date:
                            switch (func)
                            {
                                case Params.EFCT.Create:
                                    cell = entries.AddDate(param.ID, -1);
                                    break;

                                case Params.EFCT.SetCaptions:
                                    cell.Title = current.Parameter.GetTitle(param.ID);
                                    break;

                                case Params.EFCT.Visible:
                                    result = current.Parameter.GetVisible(param.ID);
                                    break;

                                case Params.EFCT.Editable:
                                    result = current.Parameter.GetEditable(param.ID);
                                    break;

                                case Params.EFCT.SetValue:
                                    cell.DateTime = current.Parameter.GetDateTimeVal(param.ID);
                                    break;

                                case Params.EFCT.GetValue:
                                    current.Parameter.SetDateTimeVal(param.ID, cell.DateTime);
                                    break;

                                case Params.EFCT.Compare:
                                    result = cell.DateTime.CompareTo(current.Parameter.GetDateTimeVal(param.ID)) == 0;
                                    break;

                                case Params.EFCT.Consequence:
                                    current.Parameter.UpdateDependecies(param.ID);
                                    break;
                            }
                            break;

                        case Params.ParamType.DateTime:
                            switch (func)
                            {
                                case Params.EFCT.Create:
                                    cell = entries.AddDateAndTime(param.ID, -1);
                                    break;

                                case Params.EFCT.SetCaptions:
                                    cell.Title = current.Parameter.GetTitle(param.ID);
                                    break;

                                case Params.EFCT.Visible:
                                    result = current.Parameter.GetVisible(param.ID);
                                    break;

                                case Params.EFCT.Editable:
                                    result = current.Parameter.GetEditable(param.ID);
                                    break;

                                case Params.EFCT.SetValue:
                                    cell.DateTime = current.Parameter.GetDateTimeVal(param.ID);
                                    break;

                                case Params.EFCT.GetValue:
                                    current.Parameter.SetDateTimeVal(param.ID, cell.DateTime);
                                    break;

                                case Params.EFCT.Compare:
                                    result = cell.DateTime.CompareTo(current.Parameter.GetDateTimeVal(param.ID)) == 0;
                                    break;

                                case Params.EFCT.Consequence:
                                    current.Parameter.UpdateDependecies(param.ID);
                                    break;
                            }
                            break;

                        // A time mark uses the date-and-time cell, but selecting it opens
                        // SelectTimeMarkPage. Its changes come back through TimeMarkSelected.
                        case Params.ParamType.TimeMark:
                            switch (func)
                            {
                                case Params.EFCT.Create:
                                    cell = entries.AddDateAndTime(param.ID, -1);
                                    cell.OnSelected = new Action<NordelixCellData>(EditTimeMark);
                                    break;

                                case Params.EFCT.SetCaptions:
                                    cell.Title = current.Parameter.GetTitle(param.ID);
                                    break;

                                case Params.EFCT.Visible:
                                    result = current.Parameter.GetVisible(param.ID);
                                    break;

                                case Params.EFCT.Editable:
                                    result = current.Parameter.GetEditable(param.ID);
                                    break;

                                case Params.EFCT.SetValue:
                                    cell.DateTime = current.Parameter.GetDateTimeVal(param.ID);
                                    break;

                                case Params.EFCT.GetValue:
                                    current.Parameter.SetDateTimeVal(param.ID, cell.DateTime);
                                    break;

                                case Params.EFCT.Compare:
                                    result = cell.DateTime.CompareTo(current.Parameter.GetDateTimeVal(param.ID)) == 0;
                                    break;

                                case Params.EFCT.Consequence:
                                    current.Parameter.UpdateDependecies(param.ID);
                                    break;
                            }
                            break;

                        // A duration is stored as an int in the cell's IntVal, with its unit shown
                        // next to it.
                        case Params.ParamType.Duration:
                            switch (func)
                            {
                                case Params.EFCT.Create:
                                    cell = entries.AddTimeSpan(param.ID, -1);
                                    break;

                                case Params.EFCT.SetCaptions:
                                    cell.Title = current.Parameter.GetTitle(param.ID);
                                    cell.Unit = current.Parameter.GetUnit(param.ID);
                                    break;

                                case Params.EFCT.Visible:
                                    result = current.Parameter.GetVisible(param.ID);
                                    break;

                                case Params.EFCT.Editable:
                                    result = current.Parameter.GetEditable(param.ID);
                                    break;

                                case Params.EFCT.SetValue:
                                    cell.IntVal = current.Parameter.GetIntVal(param.ID);
                                    break;

                                case Params.EFCT.GetValue:
                                    current.Parameter.SetIntVal(param.ID, cell.IntVal);
                                    break;

                                case Params.EFCT.Compare:
                                    result = cell.IntVal.CompareTo(current.Parameter.GetIntVal(param.ID)) == 0;
                                    break;

                                case Params.EFCT.Consequence:
                                    current.Parameter.UpdateDependecies(param.ID);
                                    break;
                            }
                            break;

                        // A category is a header cell without a value. SetValue, GetValue and
                        // Compare fall through and leave result true.
                        case Params.ParamType.Category:
                            switch (func)
                            {
                                case Params.EFCT.Create:
                                    cell = entries.AddCategory(param.ID, -1, false);
                                    break;

                                case Params.EFCT.SetCaptions:
                                    cell.Title = current.Parameter.GetTitle(param.ID);
                                    break;

                                case Params.EFCT.Visible:
                                    result = current.Parameter.GetVisible(param.ID);
                                    break;

                                case Params.EFCT.Editable:
                                    result = current.Parameter.GetEditable(param.ID);
                                    break;

                                case Params.EFCT.Consequence:
                                    current.Parameter.UpdateDependecies(param.ID);
                                    break;
                            }
                            break;

                        // Any other type is shown as a plain text cell holding the parameter's
                        // text value.
                        default:
                            switch (func)
                            {
                                case Params.EFCT.Create:
                                    cell = entries.AddText(param.ID, -1);
                                    break;

                                case Params.EFCT.SetCaptions:
                                    cell.Title = current.Parameter.GetTitle(param.ID);
                                    break;

                                case Params.EFCT.Visible:
                                    result = current.Parameter.GetVisible(param.ID);
                                    break;

                                case Params.EFCT.Editable:
                                    result = current.Parameter.GetEditable(param.ID);
                                    break;

                                case Params.EFCT.SetValue:
                                    cell.TextVal = current.Parameter.GetTextVal(param.ID);
                                    break;

                                case Params.EFCT.GetValue:
                                    current.Parameter.SetTextVal(param.ID, cell.TextVal);
                                    break;

                                case Params.EFCT.Compare:
                                    result = cell.TextVal == current.Parameter.GetTextVal(param.ID);
                                    break;

                                case Params.EFCT.Consequence:
                                    current.Parameter.UpdateDependecies(param.ID);
                                    break;
                            }
                            break;
                    }

                    // These handlers are assigned after the type switch, so they replace any
                    // handler a case set. Id 1013 opens the comments editor, and id 3109 opens the
                    // temperature page only for a G469 protocol.
                    if ((func == Params.EFCT.Create) && (cell != null))
                    {
                        if (param.ID == 1013)
                        {
                            cell.OnSelected = new Action<NordelixCellData>(EditComments);
                        }
                        if ((protocol.Testtyp == TestType.G469) && (param.ID == 3109))
                        {
                            cell.OnSelected = new Action<NordelixCellData>(EditTemperatures);
                        }

                    }

                    // After a Consequence has updated dependent parameters, the list view is made
                    // to read its items again.
                    if (func == Params.EFCT.Consequence)
                    {
                        UpdateListView();
                    }
                }
            }
            // For Create this is always true. For Visible, Editable and Compare it is the answer
            // from the parameter object.
            return result;
        }
    }
}

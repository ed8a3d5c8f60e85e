/*
 * Shows the export settings as a list of cells whose captions, values and visibility all come from
 * one callback, EntryFunction, which reads and writes fields of mctrl.Settings. The constructor
 * creates an EntryAssistant over the enum ids, registers EntryFunction, builds the entries once
 * and then attaches the list view. Later, changing the output mode, the protocol measurement data
 * mode, the logo switch or the extended-settings switch rebuilds the whole list so the visibility
 * rules run again. Visibility depends on whether a protocol was passed in, the chosen measurement
 * data mode and the extended flag. Choosing a logo goes through a storage permission request, the
 * photo picker and a copy into app-local storage, and then only the logo path cell is refreshed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NORDELIX.DL;
using NORDELIX.Sys;
using NORDELIX.Params;
using NORDELIX.DORREVAN;
using NORDELIX.Cells;


namespace NORDELIX.Soft.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrintOptionsPage : ContentPage
    {
        /// <summary>
        /// Shared controller from MainControl.GetInstance(). Every setting this page shows is read
        /// from mctrl.Settings, and every GetValue branch writes straight back into it. No separate
        /// copy is kept on the page, so nothing is rolled back when the page is cancelled.
        /// </summary>
        readonly MainControl mctrl;
        /// <summary>
        /// Always ProgPageID.PrintOptions. It is written to mctrl.Pages.Current when the page
        /// appears and in both logo-picker steps, and it is sent back as PageID when the page
        /// closes.
        /// </summary>
        readonly ProgPageID pageid;
        /// <summary>
        /// Optional close callback. When it is null, ClosePage closes the page itself by popping
        /// the modal stack.
        /// </summary>
        EventHandler<PageClosedEventArgs> onClosed;
        /// <summary>
        /// Holds the cell list and calls EntryFunction for each entry. It is null until the
        /// constructor assigns it, which is why SwitchExtended_Toggled checks it before rebuilding.
        /// </summary>
        EntryAssistant entries;

        /// <summary>
        /// Entry ids. The int value of each member is passed to BuildEntry, SetParam and the Add
        /// methods, and it comes back as the id argument of EntryFunction, which casts it back to
        /// this enum. Renaming or reordering members therefore changes both sides together.
        /// TableFont has an id, but its Create branch adds no cell and its Visible branch returns
        /// false.
        /// </summary>
        enum IDXP
        {
            Output, Protocol, ProtocolOutput, ProtocolMeasData, ProtocolResult, Table, TableValues,
            TableOrientation, TableGrid, TableFont, Graphic, GraphicsPerPage, GraphicOrientation,
            GraphicGrid, GraphicZoom, Logo, LogoMode, LogoPath, LogoWidth, LogoHeight, LogoRatio,
            Extended, OpenFileAfterSaving
        } 
        /// <summary>
        /// True when a protocol was passed in. It chooses between the four protocol entries and the
        /// single Output picker in BuildEntries, and it decides which measurement mode setting
        /// MeasDataMode reads.
        /// </summary>
        readonly bool protocolmode;
        /// <summary>
        /// The protocol passed in. It is only consulted for IstAuswertung, which decides whether
        /// the result switch is shown.
        /// </summary>
        Protocol protocol;

        /// <summary>
        /// A null protocol selects the plain export layout. A null onclosed makes the page pop
        /// itself when it closes.
        /// </summary>
        public PrintOptionsPage(Protocol protocol, EventHandler<PageClosedEventArgs> onclosed)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Keeps the padding set in XAML and adds the app-wide top offset. For example, a top
            // of 10 with PageTopPadding 20 becomes 30, while left, right and bottom stay
            // unchanged.
            Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);
            mctrl = MainControl.GetInstance();
            pageid = ProgPageID.PrintOptions;
            onClosed = onclosed;

            this.BackgroundColor = AppColor.Background;
            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            labelHeader.TextColor = AppColor.PageToolbarText;
            labelHeader.Text = Localization.Text(IDS.Exportieren);

            listviewSettings.BackgroundColor = AppColor.Background;
            labelExtended.TextColor = AppColor.PageToolbarText;
            labelExtended.Text = Localization.Text(IDS.Erweitert);
            // The switch is set from the stored flag before the Toggled handler is attached, so
            // this first assignment does not start a rebuild.
            switchExtended.IsToggled = mctrl.Settings.PrintExtendedSettings;
            switchExtended.Toggled += SwitchExtended_Toggled;

            // protocolmode is fixed here for the life of the page. Both WithProtocol and
            // MeasDataMode derive from it.
            protocolmode = (protocol != null);
            this.protocol = protocol;
            // Order of setup: the cell list and the callback exist before the first BuildEntries
            // call, and the list view and navigation are attached only after the entries are
            // built. Captions and values are then loaded, and EditMode is switched on last.
            entries = new EntryAssistant(pageid);
            entries.CellList = new NordelixCellList();
            entries.OnEntryFunction = new EntryFuncDelegate(EntryFunction);
            BuildEntries();
            entries.ListView = listviewSettings;
            entries.Navigation = this.Navigation;
            entries.SetCaptions();
            entries.SetParams(false);
            entries.EditMode = true;
        }

        private void BtnContinuePressed(object sender, EventArgs e)
        {
            // Continue and Back differ only in the result passed on: OK or Cancel.
            ClosePage(ProgPageResult.OK);
        }

        private void BtnBackPressed(object sender, EventArgs e)
        {
            ClosePage(ProgPageResult.Cancel);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Marks this page as the active one in the shared page tracker each time it appears.
            mctrl.Pages.Current = pageid;
        }


        /// <summary>
        /// Raises onClosed with this page's id and the result when a handler was given, and leaves
        /// closing the page to that handler. Otherwise it starts PopModalAsync without awaiting it,
        /// so this method returns before the pop completes.
        /// </summary>
        private void ClosePage(ProgPageResult result)
        {
            if (onClosed != null)
                onClosed(this, new PageClosedEventArgs() { PageID = this.pageid, Result = result });
            else
                Navigation.PopModalAsync();
        }

        /// <summary>
        /// Registers the entry ids with the assistant in this call order, after ResetGroup(-1). In
        /// protocol mode, the Protocol category, protocol switch, measurement data picker and
        /// result switch take the place of the single Output picker. All other ids are registered
        /// in both modes, so whether they appear is left to the Visible branch of EntryFunction.
        /// </summary>
        private void BuildEntries()
        {
            entries.ResetGroup(-1);
            if (protocolmode)
            {
                entries.BuildEntry((int)IDXP.Protocol);
                entries.BuildEntry((int)IDXP.ProtocolOutput);
                entries.BuildEntry((int)IDXP.ProtocolMeasData);
                entries.BuildEntry((int)IDXP.ProtocolResult);
            }
            else
                entries.BuildEntry((int)IDXP.Output);

            entries.BuildEntry((int)IDXP.Table);
            entries.BuildEntry((int)IDXP.TableValues);
            entries.BuildEntry((int)IDXP.TableOrientation);
            entries.BuildEntry((int)IDXP.TableGrid);
            entries.BuildEntry((int)IDXP.TableFont);

            entries.BuildEntry((int)IDXP.Graphic);
            entries.BuildEntry((int)IDXP.GraphicsPerPage);
            entries.BuildEntry((int)IDXP.GraphicOrientation);
            entries.BuildEntry((int)IDXP.GraphicGrid);
            entries.BuildEntry((int)IDXP.GraphicZoom);

            entries.BuildEntry((int)IDXP.Logo);
            entries.BuildEntry((int)IDXP.LogoMode);
            entries.BuildEntry((int)IDXP.LogoPath);
            entries.BuildEntry((int)IDXP.LogoWidth);
            entries.BuildEntry((int)IDXP.LogoHeight);
            entries.BuildEntry((int)IDXP.LogoRatio);

            entries.BuildEntry((int)IDXP.Extended);
            entries.BuildEntry((int)IDXP.OpenFileAfterSaving);
        }

        /// <summary>
        /// Rebuilds the list after a choice that changes which entries should appear. The list view
        /// is detached first and given the new Items only after captions and values are loaded.
        /// EditMode is off during the rebuild and switched on again afterwards, the same order the
        /// constructor uses.
        /// </summary>
        private void RebuildEntries()
        {
            listviewSettings.ItemsSource = null;
            entries.EditMode = false;
            BuildEntries();
            entries.SetCaptions();
            entries.SetParams();
            entries.EditMode = true;
            listviewSettings.ItemsSource = ((NordelixCellList)entries.CellList).Items;
        }

        /// <summary>
        /// Selects the measurement data mode that governs the table and graphic entries. A protocol
        /// export uses PrintProtocolMeasDataMode and a plain export uses PrintMeasDataMode, so the
        /// two modes are stored independently.
        /// </summary>
        private PrintMeasDataMode MeasDataMode
        {
            get { return protocolmode ? mctrl.Settings.PrintProtocolMeasDataMode : mctrl.Settings.PrintMeasDataMode; }
        }

        /// <summary>
        /// Because protocolmode is set from protocol != null and protocol is only assigned in the
        /// constructor, this matches protocolmode. The extra null check also makes
        /// protocol.IstAuswertung safe to read after it through short-circuit evaluation.
        /// </summary>
        private bool WithProtocol
        {
            get { return protocolmode && (protocol != null); }
        }

        private bool WithTable
        {
            // True for Table and for GraphicsAndTable. For example, Graphics alone gives false,
            // and so does None, which only the protocol picker can store.
            get { return (MeasDataMode == PrintMeasDataMode.Table) || (MeasDataMode == PrintMeasDataMode.GraphicsAndTable); }
        }

        private bool WithGraphic
        {
            // True only for the single-graphic mode. GraphicsAndTable counts for WithGraphics, not
            // here.
            get { return MeasDataMode == PrintMeasDataMode.Graphic; }
        }

        private bool WithGraphics
        {
            // True for Graphics and for GraphicsAndTable. The single Graphic mode is excluded, so
            // the Graphic category, graphics-per-page, grid and zoom entries stay hidden for it.
            get { return (MeasDataMode == PrintMeasDataMode.Graphics) || (MeasDataMode == PrintMeasDataMode.GraphicsAndTable); }
        }

        private bool WithExtended
        {
            // Read live from the settings on every call, so a toggle takes effect as soon as
            // RebuildEntries evaluates visibility again.
            get { return mctrl.Settings.PrintExtendedSettings; }
        }

        /// <summary>
        /// Stores the new state first, so the visibility checks in the rebuild see it. The null
        /// check skips the rebuild if the event fires before the constructor has created entries.
        /// </summary>
        private void SwitchExtended_Toggled(object sender, ToggledEventArgs e)
        {
            mctrl.Settings.PrintExtendedSettings = e.Value;
            if (entries != null)
                RebuildEntries();
        }

        /// <summary>
        /// Tap handler that the LogoPath cell receives in its Create branch. It asks for storage
        /// read permission in Picture mode and continues in ShowSelectLogoFilePickerStep1 through a
        /// callback. Any exception thrown while starting the request is caught here and ignored,
        /// and then nothing further happens.
        /// </summary>
        private void SelectLogoFile(NordelixCellData cell)
        {
            try
            {
                LoadFileEventArgs e = new LoadFileEventArgs(LoadFileMode.Picture);
                mctrl.CheckAndRequestStorageReadPermission(e, ShowSelectLogoFilePickerStep1);
            }
            catch { }
        }

        /// <summary>
        /// Permission callback. It marks this page as current again, then either continues to the
        /// picker or shows a storage-access-denied alert. The picker step is run on the main
        /// thread: directly if the callback is already there, otherwise queued with
        /// BeginInvokeOnMainThread.
        /// </summary>
        private void ShowSelectLogoFilePickerStep1(object sender, LoadFileEventArgs e)
        {
            mctrl.Pages.Current = pageid;
            if (e.AccessGranted)
            {
                // The Task returned by the picker step is not awaited, so this callback returns
                // while picking is still in progress. Errors inside that step are handled by its
                // own try/catch.
                if (MainThread.IsMainThread)
                    ShowExtendedOpenFilePickerStep2(e);
                else
                    MainThread.BeginInvokeOnMainThread(() => ShowExtendedOpenFilePickerStep2(e));
            }
            else
                DisplayAlert(Localization.Text(IDS.Oeffnen), Localization.Text(IDS.SpeicherzugriffVerweigert), Localization.Text(IDS.Ok));
        }

        /// <summary>
        /// Lets the user pick a photo and copies it into the LocalApplicationData folder under the
        /// same file name, so the stored path points to an app-owned copy. Any exception from
        /// picking or copying is shown as an alert with its message, and the settings are then left
        /// unchanged.
        /// </summary>
        private async Task ShowExtendedOpenFilePickerStep2(LoadFileEventArgs e)
        {
            mctrl.Pages.Current = pageid;
            try
            {
                // MediaPicker returns null when the user cancels. In that case nothing is copied
                // and the setting keeps its old path.
                FileResult fn = await MediaPicker.PickPhotoAsync();
                if (fn != null)
                {
                    string fp1 = fn.FullPath;
                    // Only the file name is kept from the source path. For example, a picked
                    // …/DCIM/a.jpg becomes <LocalApplicationData>/a.jpg, so picking another file
                    // with the same name replaces the target path.
                    string fp2 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.GetFileName(fp1));
                    mctrl.SubControl.CopyFile(fp1, fp2);
                    // The path is saved only after CopyFile returns. If the copy throws, the catch
                    // runs and PrintLogoPath keeps its previous value.
                    mctrl.Settings.PrintLogoPath = fp2;
                    // Refreshes only the LogoPath cell instead of rebuilding the list. The call is
                    // marshalled to the main thread when the code after the await is running on
                    // another thread.
                    if (MainThread.IsMainThread)
                        entries.SetParam((int)IDXP.LogoPath);
                    else
                        MainThread.BeginInvokeOnMainThread(() => entries.SetParam((int)IDXP.LogoPath));
                }
            }
            catch (Exception ec)
            {
                await DisplayAlert(Localization.Text(IDS.Fehlertitel), ec.Message, Localization.Text(IDS.Ok));
            }
        }

        /// <summary>
        /// The single callback behind every cell, dispatched on the entry id and the requested
        /// function. Create adds the cell through an entries.Add method. SetCaptions sets the title
        /// and picker texts, SetValue copies a setting into the cell, and GetValue writes the cell
        /// back into the setting. Compare returns whether the cell equals the stored setting,
        /// Visible returns whether the entry is shown, and Consequence rebuilds the list. A
        /// function an entry does not handle returns the initial result unchanged.
        /// </summary>
        private bool EntryFunction(int id, EFCT fct, NordelixCellData cell)
        {
            // Create and Visible may be called without a cell. Every other function needs one, so
            // a null cell returns false without touching anything. Otherwise result starts as
            // true, which is what unhandled Compare or Visible cases return; for example, LogoPath
            // has no Compare branch and so always reports a match.
            bool result = (fct == EFCT.Create) || (fct == EFCT.Visible) || (cell != null);
            if (result)
            {
                var x = (IDXP)id;
                switch (x)
                {
                    // Output picker for the plain export. It shows four modes, and its list index
                    // maps one-to-one onto the PrintMeasDataMode values in the order Table,
                    // Graphic, Graphics, GraphicsAndTable.
                    case IDXP.Output:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddPicker(id, -1, true);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Ausgabe);
                                // The order of these four texts must match the index mappings in
                                // SetValue, GetValue and Compare below.
                                cell.TextList.Clear();
                                cell.TextList.Add(Localization.Text(IDS.Tabelle));
                                cell.TextList.Add(Localization.Text(IDS.Grafik));
                                cell.TextList.Add(Localization.Text(IDS.Grafiken));
                                cell.TextList.Add(Localization.Text(IDS.Grafiken) + " + " + Localization.Text(IDS.Tabelle));
                                break;
                            case EFCT.Visible:
                                // Shown only when no protocol was passed in. In protocol mode the
                                // picker is not even built, so this check is a second guard.
                                result = !WithProtocol;
                                break;
                            case EFCT.SetValue:
                                switch (mctrl.Settings.PrintMeasDataMode)
                                {
                                    case PrintMeasDataMode.Table:
                                        cell.SelectedIndex = 0;
                                        break;
                                    case PrintMeasDataMode.Graphic:
                                        cell.SelectedIndex = 1;
                                        break;
                                    case PrintMeasDataMode.Graphics:
                                        cell.SelectedIndex = 2;
                                        break;
                                    case PrintMeasDataMode.GraphicsAndTable:
                                        cell.SelectedIndex = 3;
                                        break;
                                    // Any other stored mode, such as None written by the protocol
                                    // picker, is shown as index 3, GraphicsAndTable.
                                    default:
                                        cell.SelectedIndex = 3;
                                        break;
                                }
                                break;
                            case EFCT.GetValue:
                                switch (cell.SelectedIndex)
                                {
                                    case 0:
                                        mctrl.Settings.PrintMeasDataMode = PrintMeasDataMode.Table;
                                        break;
                                    case 1:
                                        mctrl.Settings.PrintMeasDataMode = PrintMeasDataMode.Graphic;
                                        break;
                                    case 2:
                                        mctrl.Settings.PrintMeasDataMode = PrintMeasDataMode.Graphics;
                                        break;
                                    case 3:
                                        mctrl.Settings.PrintMeasDataMode = PrintMeasDataMode.GraphicsAndTable;
                                        break;
                                    // An index outside 0 to 3 is saved as GraphicsAndTable,
                                    // matching the fallback used when displaying.
                                    default:
                                        mctrl.Settings.PrintMeasDataMode = PrintMeasDataMode.GraphicsAndTable;
                                        break;
                                }
                                break;
                            // Index 2 matches only a stored Graphics, index 3 only
                            // GraphicsAndTable. The fallback arm also compares against
                            // GraphicsAndTable, so an out-of-range index and index 3 behave the
                            // same.
                            case EFCT.Compare:
                                switch (cell.SelectedIndex)
                                {
                                    case 0:
                                        result = (mctrl.Settings.PrintMeasDataMode == PrintMeasDataMode.Table);
                                        break;
                                    case 1:
                                        result = (mctrl.Settings.PrintMeasDataMode == PrintMeasDataMode.Graphic);
                                        break;
                                    case 2:
                                        result = (mctrl.Settings.PrintMeasDataMode == PrintMeasDataMode.Graphics);
                                        break;
                                    case 3:
                                        result = (mctrl.Settings.PrintMeasDataMode == PrintMeasDataMode.GraphicsAndTable);
                                        break;
                                    default:
                                        result = (mctrl.Settings.PrintMeasDataMode == PrintMeasDataMode.GraphicsAndTable);
                                        break;
                                }
                                break;
                            case EFCT.Consequence:
                                // The mode decides which table and graphic entries are visible, so
                                // the whole list is rebuilt.
                                RebuildEntries();
                                break;
                        }
                        break;
                    // Heading for the protocol block. It is shown only in protocol mode and titled
                    // with the same text as the Output picker.
                    case IDXP.Protocol:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddCategory(id, -1, false);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Ausgabe);
                                break;
                            case EFCT.Visible:
                                result = WithProtocol;
                                break;
                        }
                        break;
                    case IDXP.ProtocolOutput:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddSwitch(id, -1, true);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Protokoll);
                                break;
                            case EFCT.SetValue:
                                // IsToogled is the cell's boolean property and is used under that
                                // name everywhere in this method.
                                cell.IsToogled = mctrl.Settings.PrintProtocol;
                                break;
                            case EFCT.GetValue:
                                mctrl.Settings.PrintProtocol = cell.IsToogled;
                                break;
                            case EFCT.Visible:
                                result = WithProtocol;
                                break;
                            case EFCT.Compare:
                                result = (cell.IsToogled == mctrl.Settings.PrintProtocol);
                                break;
                        }
                        break;
                    // Switch for printing the test result, stored in PrintTestResult.
                    case IDXP.ProtocolResult:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddSwitch(id, -1, true);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Ergebnis);
                                break;
                            case EFCT.SetValue:
                                cell.IsToogled = mctrl.Settings.PrintTestResult;
                                break;
                            case EFCT.GetValue:
                                mctrl.Settings.PrintTestResult = cell.IsToogled;
                                break;
                            case EFCT.Visible:
                                // Also requires the protocol's IstAuswertung flag. WithProtocol is
                                // evaluated first, so protocol is not dereferenced when it is
                                // null.
                                result = WithProtocol && protocol.IstAuswertung;
                                break;
                            case EFCT.Compare:
                                result = (cell.IsToogled == mctrl.Settings.PrintTestResult);
                                break;
                        }
                        break;
                    // Measurement data picker for protocol exports. It has an extra first item "-"
                    // for None, so every index is one higher than in the Output picker. For
                    // example, Table is index 1 here and index 0 there.
                    case IDXP.ProtocolMeasData:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddPicker(id, -1, true);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Messdaten);
                                cell.TextList.Clear();
                                // Index 0, meaning no measurement data. Every unknown value maps
                                // to it in both directions.
                                cell.TextList.Add("-");
                                cell.TextList.Add(Localization.Text(IDS.Tabelle));
                                cell.TextList.Add(Localization.Text(IDS.Grafik));
                                cell.TextList.Add(Localization.Text(IDS.Grafiken));
                                cell.TextList.Add(Localization.Text(IDS.Grafiken) + " + " + Localization.Text(IDS.Tabelle));
                                break;
                            case EFCT.Visible:
                                result = WithProtocol;
                                break;
                            case EFCT.SetValue:
                                switch (mctrl.Settings.PrintProtocolMeasDataMode)
                                {
                                    case PrintMeasDataMode.Table:
                                        cell.SelectedIndex = 1;
                                        break;
                                    case PrintMeasDataMode.Graphic:
                                        cell.SelectedIndex = 2;
                                        break;
                                    case PrintMeasDataMode.Graphics:
                                        cell.SelectedIndex = 3;
                                        break;
                                    case PrintMeasDataMode.GraphicsAndTable:
                                        cell.SelectedIndex = 4;
                                        break;
                                    // None, and any mode not listed above, is shown as "-". This
                                    // differs from the Output picker, which falls back to
                                    // GraphicsAndTable.
                                    default:
                                        cell.SelectedIndex = 0;
                                        break;
                                }
                                break;
                            case EFCT.GetValue:
                                switch (cell.SelectedIndex)
                                {
                                    case 1:
                                        mctrl.Settings.PrintProtocolMeasDataMode = PrintMeasDataMode.Table;
                                        break;
                                    case 2:
                                        mctrl.Settings.PrintProtocolMeasDataMode = PrintMeasDataMode.Graphic;
                                        break;
                                    case 3:
                                        mctrl.Settings.PrintProtocolMeasDataMode = PrintMeasDataMode.Graphics;
                                        break;
                                    case 4:
                                        mctrl.Settings.PrintProtocolMeasDataMode = PrintMeasDataMode.GraphicsAndTable;
                                        break;
                                    // Index 0, or any index outside 1 to 4, stores None. With
                                    // None, WithTable, WithGraphic and WithGraphics are all false,
                                    // so every table and graphic entry is hidden after the
                                    // rebuild.
                                    default:
                                        mctrl.Settings.PrintProtocolMeasDataMode = PrintMeasDataMode.None;
                                        break;
                                }
                                break;
                            case EFCT.Compare:
                                switch (cell.SelectedIndex)
                                {
                                    case 1:
                                        result = (mctrl.Settings.PrintProtocolMeasDataMode == PrintMeasDataMode.Table);
                                        break;
                                    case 2:
                                        result = (mctrl.Settings.PrintProtocolMeasDataMode == PrintMeasDataMode.Graphic);
                                        break;
                                    case 3:
                                        result = (mctrl.Settings.PrintProtocolMeasDataMode == PrintMeasDataMode.Graphics);
                                        break;
                                    case 4:
                                        result = (mctrl.Settings.PrintProtocolMeasDataMode == PrintMeasDataMode.GraphicsAndTable);
                                        break;
                                    default:
                                        // Index 0 matches only a stored None.
                                        result = (mctrl.Settings.PrintProtocolMeasDataMode == PrintMeasDataMode.None);
                                        break;
                                }
                                break;
                            case EFCT.Consequence:
                                // A changed mode can show or hide the table and graphic entries,
                                // so the list is rebuilt.
                                RebuildEntries();
                                break;
                        }
                        break;

                    // Table heading. It needs the extended flag, while TableValues below needs
                    // only WithTable, so the minute-values switch can appear without its heading.
                    case IDXP.Table:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddCategory(id, -1, false);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Tabelle);
                                break;
                            case EFCT.Visible:
                                result = WithTable && WithExtended ;
                                break;
                        }
                        break;
                    case IDXP.TableValues:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddSwitch(id, -1, true);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Minutenwerte);
                                break;
                            case EFCT.SetValue:
                                // The switch is on only when the stored interval equals the tick
                                // count of Intervals.Minute. Any other stored value shows as off.
                                cell.IsToogled = mctrl.Settings.PrintMeanInterval == Intervals.Minute.Ticks;
                                break;
                            case EFCT.GetValue:
                                // On stores the tick count of Intervals.Minute and off stores that
                                // of Intervals.All, each narrowed to int. Switching off and on
                                // again therefore always leaves one of these two values.
                                mctrl.Settings.PrintMeanInterval = (int)((cell.IsToogled ? Intervals.Minute : Intervals.All).Ticks);
                                break;
                            case EFCT.Visible:
                                result = WithTable;
                                break;
                            case EFCT.Compare:
                                result = (cell.IsToogled == (mctrl.Settings.PrintMeanInterval == Intervals.Minute.Ticks));
                                break;
                        }
                        break;
                    case IDXP.TableOrientation:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddPicker(id, -1, true);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Ausrichtung);
                                cell.TextList.Clear();
                                cell.TextList.Add(Localization.Text(IDS.Hochformat));
                                cell.TextList.Add(Localization.Text(IDS.Querformat));
                                break;
                            case EFCT.SetValue:
                                // Only Landscape shows as index 1. Every other stored orientation,
                                // Automatic included, shows as Portrait at index 0.
                                cell.SelectedIndex = mctrl.Settings.PrintTableOrientation == Sys.Printer.Orientation.Landscape ? 1 : 0;
                                break;
                            case EFCT.GetValue:
                                // Index 1 stores Landscape. Any other index stores Portrait, so
                                // the table orientation is never saved as Automatic.
                                mctrl.Settings.PrintTableOrientation = (Sys.Printer.Orientation)(cell.SelectedIndex == 1 ? (int)Sys.Printer.Orientation.Landscape : (int)Sys.Printer.Orientation.Portrait);
                                break;
                            case EFCT.Visible:
                                result = WithTable && WithExtended;
                                break;
                            case EFCT.Compare:
                                // Compares as ints using the same index-to-orientation rule as
                                // GetValue.
                                result = ((int)mctrl.Settings.PrintTableOrientation == (cell.SelectedIndex == 1 ? (int)Sys.Printer.Orientation.Landscape : (int)Sys.Printer.Orientation.Portrait));
                                break;
                        }
                        break;
                    case IDXP.TableGrid:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddSwitch(id, -1, true);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Raster);
                                break;
                            case EFCT.SetValue:
                                cell.IsToogled = mctrl.Settings.PrintTableGrid;
                                break;
                            case EFCT.GetValue:
                                mctrl.Settings.PrintTableGrid = cell.IsToogled;
                                break;
                            case EFCT.Visible:
                                result = WithTable && WithExtended;
                                break;
                            case EFCT.Compare:
                                result = (mctrl.Settings.PrintTableGrid == cell.IsToogled);
                                break;
                        }
                        break;
                    // Placeholder entry. Create adds no cell and every other function does nothing
                    // except Visible, which reports false.
                    case IDXP.TableFont:
                        switch (fct)
                        {
                            case EFCT.Create:
                                break;
                            case EFCT.SetCaptions:
                                break;
                            case EFCT.SetDesign:
                                break;
                            case EFCT.SetValue:
                                break;
                            case EFCT.GetValue:
                                break;
                            case EFCT.Editable:
                                break;
                            case EFCT.Compare:
                                break;
                            case EFCT.Consequence:
                                break;
                            case EFCT.Visible:
                                result = false;
                                break;
                        }
                        break;
                    // Graphic heading. It depends on WithGraphics, so it stays hidden for the
                    // single Graphic mode even when the orientation picker below is shown.
                    case IDXP.Graphic:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddCategory(id, -1, false);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Grafik);
                                break;
                            case EFCT.Visible:
                                result = WithGraphics && WithExtended;
                                break;
                        }
                        break;
                    // Graphics-per-page picker, shown whenever WithGraphics holds, whether or not
                    // the extended flag is set.
                    case IDXP.GraphicsPerPage:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddPicker(id, -1, true);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.GrafikenProSeite);
                                cell.TextList.Clear();
                                cell.TextList.Add("1");
                                cell.TextList.Add("2");
                                cell.TextList.Add("3");
                                cell.TextList.Add("4");
                                break;
                            case EFCT.SetValue:
                                // Stored count minus one gives the index. For example, 3 graphics
                                // per page selects index 2, the item "3". A stored value outside 1
                                // to 4 gives an index outside the list.
                                cell.SelectedIndex = mctrl.Settings.PrintGraphicPerPage - 1;
                                break;
                            case EFCT.GetValue:
                                // Index plus one gives the count. For example, index 0 stores 1.
                                mctrl.Settings.PrintGraphicPerPage = cell.SelectedIndex + 1;
                                break;
                            case EFCT.Visible:
                                result = WithGraphics;
                                break;
                            case EFCT.Compare:
                                result = (mctrl.Settings.PrintGraphicPerPage == (cell.SelectedIndex + 1));
                                break;
                        }
                        break;
                    // Graphic orientation picker. Unlike the table picker it has a third item,
                    // Automatic.
                    case IDXP.GraphicOrientation:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddPicker(id, -1, true);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Ausrichtung);
                                cell.TextList.Clear();
                                cell.TextList.Add(Localization.Text(IDS.Hochformat));
                                cell.TextList.Add(Localization.Text(IDS.Querformat));
                                cell.TextList.Add(Localization.Text(IDS.Automatisch));
                                break;
                            case EFCT.SetValue:
                                switch (mctrl.Settings.PrintGraphicOrientation)
                                {
                                    case Sys.Printer.Orientation.Portrait:
                                        cell.SelectedIndex = 0;
                                        break;
                                    case Sys.Printer.Orientation.Landscape:
                                        cell.SelectedIndex = 1;
                                        break;
                                    // Every value other than Portrait and Landscape is shown as
                                    // Automatic at index 2.
                                    default:
                                        cell.SelectedIndex = 2;
                                        break;
                                }
                                break;
                            case EFCT.GetValue:
                                switch (cell.SelectedIndex)
                                {
                                    case 0:
                                        mctrl.Settings.PrintGraphicOrientation = Sys.Printer.Orientation.Portrait;
                                        break;
                                    case 1:
                                        mctrl.Settings.PrintGraphicOrientation = Sys.Printer.Orientation.Landscape;
                                        break;
                                    // Index 2, or any unexpected index, stores Automatic.
                                    default:
                                        mctrl.Settings.PrintGraphicOrientation = Sys.Printer.Orientation.Automatic;
                                        break;
                                }
                                break;
                            case EFCT.Visible:
                                // Shown for the single Graphic mode as well as for the
                                // multi-graphics modes, but only with the extended flag on.
                                result = (WithGraphic || WithGraphics) && WithExtended;
                                break;
                            case EFCT.Compare:
                                switch (cell.SelectedIndex)
                                {
                                    case 0:
                                        result = (mctrl.Settings.PrintGraphicOrientation == Sys.Printer.Orientation.Portrait);
                                        break;
                                    case 1:
                                        result = (mctrl.Settings.PrintGraphicOrientation == Sys.Printer.Orientation.Landscape);
                                        break;
                                    default:
                                        result = (mctrl.Settings.PrintGraphicOrientation == Sys.Printer.Orientation.Automatic);
                                        break;
                                }
                                break;
                        }
                        break;
                    case IDXP.GraphicGrid:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddSwitch(id, -1, true);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Raster);
                                break;
                            case EFCT.SetValue:
                                cell.IsToogled = mctrl.Settings.PrintGraphicGrid;
                                break;
                            case EFCT.GetValue:
                                mctrl.Settings.PrintGraphicGrid = cell.IsToogled;
                                break;
                            case EFCT.Visible:
                                // Grid switch for graphics. Like the zoom switch below, it is
                                // hidden for the single Graphic mode.
                                result = WithGraphics && WithExtended;
                                break;
                            case EFCT.Compare:
                                result = (mctrl.Settings.PrintGraphicGrid == cell.IsToogled);
                                break;
                        }
                        break;
                    case IDXP.GraphicZoom:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddSwitch(id, -1, true);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.MinMaxZoom);
                                break;
                            case EFCT.SetValue:
                                cell.IsToogled = mctrl.Settings.PrintGraphicMinMaxZoom;
                                break;
                            case EFCT.GetValue:
                                mctrl.Settings.PrintGraphicMinMaxZoom = cell.IsToogled;
                                break;
                            case EFCT.Visible:
                                result = WithGraphics && WithExtended;
                                break;
                            case EFCT.Compare:
                                result = (mctrl.Settings.PrintGraphicMinMaxZoom == cell.IsToogled);
                                break;
                        }
                        break;
                    // Logo heading, shown only with the extended flag on. LogoMode and LogoPath
                    // below can still appear without it.
                    case IDXP.Logo:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddCategory(id, -1, false);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Logo);
                                break;
                            case EFCT.Visible:
                                result = WithExtended;
                                break;
                        }
                        break;
                    case IDXP.LogoMode:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddSwitch(id, -1, true);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.mitLogo);
                                break;
                            case EFCT.SetValue:
                                // Any positive mode shows as on. Saving writes back only 1 or 0,
                                // so a larger stored value becomes 1 once GetValue runs.
                                cell.IsToogled = mctrl.Settings.PrintLogoMode > 0;
                                break;
                            case EFCT.GetValue:
                                mctrl.Settings.PrintLogoMode = cell.IsToogled ? 1 : 0;
                                break;
                            case EFCT.Visible:
                                // The logo on/off switch is always shown, regardless of mode or
                                // the extended flag.
                                result = true;
                                break;
                            case EFCT.Compare:
                                result = ((mctrl.Settings.PrintLogoMode > 0) == cell.IsToogled);
                                break;
                            case EFCT.Consequence:
                                // The path, size and scaling entries depend on the logo mode, so
                                // the list is rebuilt.
                                RebuildEntries();
                                break;

                        }
                        break;
                    case IDXP.LogoPath:
                        switch (fct)
                        {
                            case EFCT.Create:
                                // The created cell is kept so that its tap handler can be set.
                                // SelectLogoFile then starts the permission-then-picker chain.
                                cell = entries.AddImage(id, -1, true);
                                cell.OnSelected = SelectLogoFile;
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Logo);
                                break;
                            case EFCT.SetValue:
                                // The detail text comes from mctrl.ValidateLogoPath() rather than
                                // straight from PrintLogoPath. The picker step refreshes this cell
                                // after storing a new path.
                                cell.Detail = mctrl.ValidateLogoPath();
                                break;
                            case EFCT.Visible:
                                // Shown whenever the logo is switched on, even with the extended
                                // flag off.
                                result = mctrl.Settings.PrintLogoMode > 0;
                                break;
                        }
                        break;
                    // Logo width in millimetres. It is stored as an int in tenths of a millimetre
                    // and edited as a float.
                    case IDXP.LogoWidth:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddFloatEdit(id, -1, true);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Breite);
                                break;
                            case EFCT.SetValue:
                                // Tenths are shown as millimetres. For example, a stored 255
                                // appears as 25.5 with the unit mm.
                                cell.FloatVal = mctrl.Settings.PrintLogoWidth / 10d;
                                cell.IntVal = 1;
                                cell.Unit = "mm";
                                break;
                            case EFCT.GetValue:
                                // Millimetres are stored as rounded tenths. For example, 25.54
                                // becomes Math.Round(255.4) = 255. A value for which IsValid() is
                                // false stores 0.
                                mctrl.Settings.PrintLogoWidth = (int)(cell.FloatVal.IsValid() ? Math.Round(cell.FloatVal * 10d) : 0d);
                                break;
                            case EFCT.Compare:
                                // Matches only when the stored tenths divided by 10 equal the cell
                                // value exactly. For example, 255 matches 25.5 but not 25.54.
                                result = ((mctrl.Settings.PrintLogoWidth / 10d).CompareTo(cell.FloatVal) == 0d);
                                break;
                            case EFCT.Visible:
                                // Width, height and scaling need both the logo switch and the
                                // extended flag.
                                result = (mctrl.Settings.PrintLogoMode > 0) && WithExtended;
                                break;
                        }
                        break;
                    // Logo height, handled like the width: stored as an int in tenths of a
                    // millimetre and edited as a float in millimetres.
                    case IDXP.LogoHeight:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddFloatEdit(id, -1, true);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Hoehe);
                                break;
                            case EFCT.SetValue:
                                cell.FloatVal = mctrl.Settings.PrintLogoHeight / 10d;
                                cell.IntVal = 1;
                                cell.Unit = "mm";
                                break;
                            case EFCT.GetValue:
                                // For example, 12.06 becomes Math.Round(120.6) = 121 tenths. An
                                // invalid value stores 0.
                                mctrl.Settings.PrintLogoHeight = (int)(cell.FloatVal.IsValid() ? Math.Round(cell.FloatVal * 10d) : 0d);
                                break;
                            case EFCT.Compare:
                                result = ((mctrl.Settings.PrintLogoHeight / 10d).CompareTo(cell.FloatVal) == 0d);
                                break;
                            case EFCT.Visible:
                                result = (mctrl.Settings.PrintLogoMode > 0) && WithExtended;
                                break;
                        }
                        break;
                    // Scaling picker. Index 0 keeps the aspect ratio and index 1 fills the area.
                    case IDXP.LogoRatio:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddPicker(id, -1, true);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.Skalierung);
                                cell.TextList.Clear();
                                cell.TextList.Add(Localization.Text(IDS.SeitenverhaeltnisBeibehalten));
                                cell.TextList.Add(Localization.Text(IDS.ausfuellen));
                                break;
                            case EFCT.SetValue:
                                // The stored mode is used directly as the list index, so only 0
                                // and 1 have an item to show.
                                cell.SelectedIndex = mctrl.Settings.PrintLogoRatioMode;
                                break;
                            case EFCT.GetValue:
                                mctrl.Settings.PrintLogoRatioMode = cell.SelectedIndex;
                                break;
                            case EFCT.Compare:
                                result = (mctrl.Settings.PrintLogoRatioMode == cell.SelectedIndex);
                                break;
                            case EFCT.Visible:
                                result = (mctrl.Settings.PrintLogoMode > 0) && WithExtended;
                                break;

                        }
                        break;
                    // Heading for the extended options at the end of the list.
                    case IDXP.Extended:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddCategory(id, -1, false);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.ErweiterteEinstellungen);
                                break;
                            case EFCT.Visible:
                                result = WithExtended;
                                break;
                        }
                        break;
                    case IDXP.OpenFileAfterSaving:
                        switch (fct)
                        {
                            case EFCT.Create:
                                entries.AddSwitch(id, -1, true);
                                break;
                            case EFCT.SetCaptions:
                                cell.Title = Localization.Text(IDS.DateiNachDemSpeichernOeffnen);
                                break;
                            case EFCT.SetValue:
                                cell.IsToogled = mctrl.Settings.PrintOpenFileAfterSaving;
                                break;
                            case EFCT.GetValue:
                                mctrl.Settings.PrintOpenFileAfterSaving = cell.IsToogled;
                                break;
                            case EFCT.Visible:
                                // The open-after-saving switch is shown only with the extended
                                // flag on. Its stored value is kept while it is hidden.
                                result = WithExtended;
                                break;
                            case EFCT.Compare:
                                result = (mctrl.Settings.PrintOpenFileAfterSaving == cell.IsToogled);
                                break;

                        }
                        break;
                }
            }
            // For Visible this says whether the entry is shown, and for Compare whether the cell
            // matches the setting. For the other functions it is true once the guard above has
            // passed, or false when a required cell was null.
            return result;
        }

    }
}

/*
 * User interface for logbook entries.
 * Provides buttons for
 *  - reading logbook from device,
 *  - deleting logbook in device,
 *  - save logbook entries to selected file.
 * Manages user interface elements.
 * Calls 
 *  - logger methods to manage logbook operations in device.
 */

using NORDELIX.DL.Logbook;
using NORDELIX.Sys;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORDELIX.Soft.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogbookPage : ContentPage
    {
        //Private Fields

        private readonly MainControl mctrl;
        private readonly ProgPageID pageid;
        private readonly EventHandler<PageClosedEventArgs> onClosed;
        private Size CurrentSize;
        private NORDELIX.DL.Logger logger;
        private NORDELIX.DL.Logbook.Assistant assistant;
        private System.Collections.ObjectModel.ObservableCollection<LogbookData> textlog;
        private System.Collections.ObjectModel.ObservableCollection<LogbookData> statuslog;
        private System.Timers.Timer alarm;
        private WorkState workstate;
        private readonly bool DualMode;
        private NORDELIX.DL.Logbook.EntryMode logmode = NORDELIX.DL.Logbook.EntryMode.Default;
        private Button BtnRead;
        private Button BtnDelete;
        private Button BtnSave;
        private Button BtnReset;
        /// <summary>
        /// Kept static so the chosen view survives closing and reopening the page; it is only
        /// written while both entry kinds are supported.
        /// </summary>
        private static EntryMode LastMode = NORDELIX.DL.Logbook.EntryMode.Default;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="AOnClosed"></param>
        public LogbookPage(EventHandler<PageClosedEventArgs> AOnClosed)
        {
            //Don't show default navigationbar (works with Tabbedpage for Android).
            NavigationPage.SetHasNavigationBar(this, false);

            //First line of code. InitializeComponent() is required here in constructor to show form.
            InitializeComponent();
            //Device Title Page Fix for Android
            this.Padding = new Thickness(this.Padding.Left, this.Padding.Top + AppCore.PageTopPadding, this.Padding.Right, this.Padding.Bottom);

            //Dim variables and set default values
            mctrl = MainControl.GetInstance();
            this.BackgroundColor = AppColor.Background;
            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            labelHeader.TextColor = AppColor.PageToolbarText;
            labelHeader.Text = Localization.Text(IDS.Logbuch);
            labelState.TextColor = AppColor.StaticText;
            BtnLogMode.TextColor = AppColor.TableHeaderText;

            onClosed = AOnClosed;
            pageid = ProgPageID.Logbook;
            CurrentSize = new Size(-1, -1);

            logger = mctrl.LoggerManager.GetLogger();
            assistant = logger.PrepareLogBookWork();
            // Static, so every LogbookData shares the assistant of the page created most recently.
            LogbookData.Assistant = this.assistant;
            
            textlog = new System.Collections.ObjectModel.ObservableCollection<LogbookData>();
            statuslog = new System.Collections.ObjectModel.ObservableCollection<LogbookData>();

            // The mode switch is offered only when the device supports both text and status
            // entries; otherwise the page stays in the assistant's default mode.
            DualMode = assistant.ModeIsSupported(EntryMode.Text) && assistant.ModeIsSupported(EntryMode.Status);
            LogMode = DualMode ? LastMode : assistant.DefaultMode;

                        
            // One-second tick for the progress text. The WorkState setter enables it only while
            // the page is not idle.
            alarm = new System.Timers.Timer(1000);
            alarm.Elapsed += Alarm_Elapsed;
            // Goes through the property so the timer, status label and button bar start out in the
            // idle layout.
            WorkState = WorkState.Idle;
        }//LogbookPage

        /// <summary>
        /// Leaving the page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnBackPressed(object sender, EventArgs e)
        {
            if (onClosed != null)
            {
                onClosed(this, new PageClosedEventArgs() { PageID = pageid, Result = ProgPageResult.OK });                
            }//if
        }//BackPressed

        /// <summary>
        /// Appear event when wakeup paqge
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            mctrl.Pages.Current = pageid;
            // Detaching the list first means the reloads below don't update the bound list entry
            // by entry; setting LogMode rebinds it afterwards.
            listboxLog.ItemsSource = null;

            // An expected count of -1 loads every stored entry, because only 0 skips loading.
            LoadTextEntries(true, -1);
            LoadStatusEntries(true, -1);
            // Reapplies the current mode to attach the matching template and collection to the
            // list again.
            LogMode = logmode;
        }//OnAppearing

        /// <summary>
        /// Inherited size allocation event handler. 
        /// Rebuilds page if width or height has changed since last call of this method.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        protected override void OnSizeAllocated(double width, double height)
        {
            //Do default Xamarin.Forms work
            base.OnSizeAllocated(width, height);

            //Check if the dimensions have actually changed.  And if not, then bail.
            if ((object.Equals(CurrentSize.Width, width) == false) || (object.Equals(CurrentSize.Height, height) == false))
            {                
                //If the dimensions HAVE changed, then remember the new dimensions.
                CurrentSize.Width = width;
                CurrentSize.Height = this.Height;                
                // The button bar depends on width and height, so it is rebuilt for every new size.
                BuildMenu();
                
                // Assigning the same value runs the setter again, so visibility and the timer
                // match the current state after the rebuild.
                WorkState = WorkState; //Refresh behaviour
            }//if
        }//OnSizeAllocated


        /// <summary>
        /// Set program state, enable timer only when required.
        /// </summary>
        WorkState WorkState
        {
            get { return workstate; }
            set
            {
                workstate = value;
                // The timer runs only during reading, loading, deleting or saving, so no progress
                // text is written while idle.
                alarm.Enabled = workstate != WorkState.Idle;
                labelState.IsVisible = workstate != WorkState.Idle;
                // The button bar and the mode button are hidden while work is running, so no
                // second operation can be started from them.
                gridLog.IsVisible = (workstate == WorkState.Idle);
                BtnLogMode.IsVisible = (workstate == WorkState.Idle);
                if (workstate == WorkState.Idle)
                {
                    // Clears any leftover progress text when work ends.
                    WriteStateMsg("");
                }//if
            }//set
        }//WorkState


        /// <summary>
        /// Set log mode, display text log mode and switch log mode on button press.
        /// </summary>
        EntryMode LogMode
        {
            get { return logmode; }
            set
            {
                switch (value)
                {
                    case EntryMode.Text:
                    case EntryMode.Status:
                        logmode = value;
                        break;
                    // Any value other than Text or Status falls back to the assistant's default
                    // mode.
                    default:
                        logmode = assistant.DefaultMode;
                        break;
                }//switch
                if (DualMode)
                {
                    // The remembered mode is only updated when switching is possible, so a
                    // single-mode device never overwrites the choice made on a dual-mode one.
                    LastMode = logmode;
                }//if
                BtnLogMode.IsVisible = DualMode;
                if (logmode == EntryMode.Text)
                {
                    BtnLogMode.BorderWidth = 2;
                    BtnLogMode.BorderColor = Color.Blue;
                    BtnLogMode.BackgroundColor = Color.LightBlue;
                    // A new template is created on every mode change, because text and status
                    // entries bind different properties.
                    listboxLog.ItemTemplate = TextLogEntryDataTemplate();
                    listboxLog.ItemsSource = textlog;

                }
                else
                {
                    BtnLogMode.BorderWidth = 0;
                    BtnLogMode.BackgroundColor = Color.Transparent;
                    listboxLog.ItemTemplate = StatusLogEntryDataTemplate();
                    listboxLog.ItemsSource = statuslog;
                }//if
            }//set
        }//LogMode


        private void BtnLogModePressed(object sender, EventArgs e)
        {
            if (logmode == EntryMode.Text)
            {
                LogMode = EntryMode.Status;
            }
            else
            {
                LogMode = EntryMode.Text;
            }//if
            if (DualMode)
            {
                LastMode = logmode;
            }//if
            // The button bar must be rebuilt because the reset button is only offered in text
            // mode.
            BuildMenu();
        }//BtnLogModePressed


        /// <summary>
        /// Button style menu bar, located on header bar or beside a list.
        /// </summary>
        private void BuildMenu()
        {
            // count first holds the number of visible buttons and is later reused as the total
            // number of buttons, 4.
            int count,
                colcount,
                rowcount,
                colindex,
                ideallinecount;
            bool horiz;
            double h = 0;

            #region ClearingGrid
            gridLog.Children.Clear();
            gridLog.RowDefinitions.Clear();
            gridLog.ColumnDefinitions.Clear();
            gridLog.RowSpacing = 0;
            gridLog.ColumnSpacing = 0;
            #endregion

            #region MenuEntriesAvailable
            // Index order: 0 read, 1 delete, 2 save, 3 reset. The same order is used when placing
            // the buttons below.
            bool[] ok = new bool[4]; 
            if (BtnRead != null)
            {
                // The buttons are created again on every rebuild. The old instance is hidden
                // before it is replaced.
                BtnRead.IsVisible = false;
            }//if
            BtnRead = new Button()
            {
                BackgroundColor = Color.Transparent,
                ImageSource = ImageSource.FromFile("ReadData32.png")
            };
            BtnRead.Clicked += BtnReadPressed;
            ok[0] = true;

            if (BtnDelete != null)
            {
                BtnDelete.IsVisible = false;
            }//if
            BtnDelete = new Button()
            {
                BackgroundColor = Color.Transparent,
                ImageSource = ImageSource.FromFile("Disconnect32.png"),
            };
            BtnDelete.Clicked += BtnDeletePressed;
            // Deleting is offered only to users with UserBootRights.
            ok[1] = mctrl.Settings.UserBootRights;

            if (BtnSave != null)
            {
                BtnSave.IsVisible = false;
            }//if
            BtnSave = new Button()
            {
                BackgroundColor = Color.Transparent,
                ImageSource = ImageSource.FromFile("SaveFile32.png")
            };
            BtnSave.Clicked += BtnSavePressed;
            ok[2] = true;

            if (BtnReset != null)
            {
                BtnReset.IsVisible = false;
            }//if
            BtnReset = new Button()
            {
                BackgroundColor = Color.Transparent,
                ImageSource = ImageSource.FromFile("ClearLog32.png"),
            };
            BtnReset.Clicked += BtnResetPressed;
            // Reset needs the same rights and is offered only in text mode.
            ok[3] = mctrl.Settings.UserBootRights && (logmode == EntryMode.Text);
            #endregion

            #region ComputingColumnAndLineDimensions
            count = 0;
            for (int b = 0; b < 4; b++)
            {
                if (ok[b]) count++;
            }//for b

            // In landscape the buttons form a column block to the right of the list. In portrait
            // they form a row block above it.
            horiz = this.Width > this.Height;
            if (horiz)
            {
                //horizontal bar flat on top
                h = this.Height - pageHeaderToolbar.Height; //Height of list
                // If the height is not known yet, this fallback fits all buttons in one column.
                // With 4 buttons, h = 209, and floor(209 / 52) gives 4 rows.
                if (h <= 0) h = 52 * count + 1;
                colcount = 1;
                // Each button cell is 52 units. For example, h = 130 gives 2 rows, so 4 buttons
                // need 2 columns.
                ideallinecount = (int)Math.Floor(h / 52);
                while ((ideallinecount * colcount) < count)
                {
                    colcount++;
                }
                // The row count is clamped between 1 and the number of buttons, so no empty rows
                // are created when there is a lot of height.
                ideallinecount = Math.Min(ideallinecount, count);
                ideallinecount = Math.Max(ideallinecount, 1);
            }
            else
            {
                //vertical bar beside list
                colcount = (int)Math.Floor((this.Width <= 0 ? 52 * count + 1 : this.Width) / 52);
                ideallinecount = 1;
                while ((ideallinecount * colcount) < count)
                {
                    ideallinecount++;
                }
                // The column count is clamped to between 1 and the number of buttons.
                colcount = Math.Min(colcount, count);
                colcount = Math.Max(colcount, 1);
            }//if
            #endregion

            #region CreatingColumnAndLineDimensions
            if (horiz)
            {
                //fixed width columns
                for (int c = 0; c < colcount; c++)
                {
                    gridLog.ColumnDefinitions.Add(new ColumnDefinition() { Width = 52 });
                }//for i
                //fixed height buttons
                for (int r = 0; r < ideallinecount; r++)
                {
                    gridLog.RowDefinitions.Add(new RowDefinition() { Height = 52 });
                }//for l
                //stretch content to fill rest of list
                gridLog.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
                //size and postition for bar and list
                 //bar fixed on upper right
                AbsoluteLayout.SetLayoutBounds(gridLog, new Rectangle(this.Width - (52 * colcount), 0, 52 * colcount, h));
                AbsoluteLayout.SetLayoutFlags(gridLog, AbsoluteLayoutFlags.None);  // Constraints ADDED
                //list to left stretch
                AbsoluteLayout.SetLayoutBounds(listboxLog, new Rectangle(0,0, this.Width - (52 * colcount), h));
                AbsoluteLayout.SetLayoutFlags(listboxLog, AbsoluteLayoutFlags.None);  // Constraints ADDED
            }
            else
            {
                //fixed width columns
                gridLog.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                for (int c = 0; c < colcount; c++)
                {
                    gridLog.ColumnDefinitions.Add(new ColumnDefinition() { Width = 52 });
                }//for i
                //fixed height buttons
                for (int r = 0; r < ideallinecount; r++)
                {
                    gridLog.RowDefinitions.Add(new RowDefinition() { Height = 52 });
                }//for l
                //size and postition for bar and list
                //list stretch to right and below
                 AbsoluteLayout.SetLayoutBounds(gridLog, new Rectangle(0, 0, this.Width, 52 * ideallinecount));
                AbsoluteLayout.SetLayoutFlags(gridLog, AbsoluteLayoutFlags.None);  // Constraints ADDED
                // The list starts below the button rows and uses the page height left after the
                // header and the bar.
                AbsoluteLayout.SetLayoutBounds(listboxLog, new Rectangle(0, 52 * ideallinecount, this.Width, this.Height - pageHeaderToolbar.Height - (52 * ideallinecount)));
                AbsoluteLayout.SetLayoutFlags(listboxLog, AbsoluteLayoutFlags.None);  // Constraints ADDED
            }//if
            #endregion

            #region AddChildsToDisplayGrid
            rowcount = 0;
            // In portrait, column 0 is the spacer column, so placement starts at column 1.
            colindex = horiz ? 0 : 1;
            // The loop visits all four buttons so the hidden ones also get IsVisible set.
            count = 4; //Number of buttons available            
            for (int i = 0; i < count; i++)
            {
                if (horiz)
                {
                    //fill up columns from left
                    switch (i)
                    {
                        case 0:
                            BtnRead.IsVisible = ok[i];
                            if (ok[i])
                            {
                                gridLog.Children.Add(BtnRead, colindex, rowcount);
                                rowcount++;
                            }//if
                            break;
                        case 1:
                            BtnDelete.IsVisible = ok[i];
                            if (ok[i])
                            {
                                gridLog.Children.Add(BtnDelete, colindex, rowcount);
                                rowcount++;
                            }//if
                            break;
                        case 2:
                            BtnSave.IsVisible = ok[i];
                            if (ok[i])
                            {
                                gridLog.Children.Add(BtnSave, colindex, rowcount);
                                rowcount++;
                            }//if
                            break;
                        case 3:
                            BtnReset.IsVisible = ok[i];
                            if (ok[i])
                            {
                                gridLog.Children.Add(BtnReset, colindex, rowcount);
                                rowcount++;
                            }//if
                            break;
                    }//switch
                    //check if linecount is reached, move position to next column in case
                    if (rowcount >= ideallinecount)
                    {
                        colindex++;
                        rowcount = 0;
                    }
                }
                else
                {
                    //fill up rows from top
                    switch (i)
                    {
                        case 0:
                            BtnRead.IsVisible = ok[i];
                            if (ok[i])
                            {
                                gridLog.Children.Add(BtnRead, colindex, rowcount);
                                colindex++;
                            }
                            break;
                        case 1:
                            BtnDelete.IsVisible = ok[i];
                            if (ok[i])
                            {
                                gridLog.Children.Add(BtnDelete, colindex, rowcount);
                                colindex++;
                            }//if
                            break;
                        case 2:
                            BtnSave.IsVisible = ok[i];
                            if (ok[i])
                            {
                                gridLog.Children.Add(BtnSave, colindex, rowcount);
                                colindex++;
                            }//if
                            break;
                        case 3:
                            BtnReset.IsVisible = ok[i];
                            if (ok[i])
                            {
                                gridLog.Children.Add(BtnReset, colindex, rowcount);
                                colindex++;
                            }
                            break;
                    }//switch
                    //check if column count is exceeded, move position to next row in case
                    if (colindex > colcount)
                    {
                        rowcount++;
                        colindex = 1;
                    }//if
                }//if
            }//for l
            #endregion
        }//BuildMenu


        /// <summary>
        /// Supply compiled datatemplate for status view.
        /// </summary>
        /// <returns></returns>
        public DataTemplate StatusLogEntryDataTemplate()
        {
            return new DataTemplate(() =>
            {
                Label Ltime = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = AppCore.DefaultFontSize,
                    TextColor = AppColor.StaticText
                };
                Ltime.SetBinding(Label.TextProperty, "Time");
                Label Lstatus = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = AppCore.DefaultFontSize,
                    TextColor = AppColor.StaticText
                };
                Lstatus.SetBinding(Label.TextProperty, "Status");
                Label Levents = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = AppCore.DefaultFontSize,
                    FontAttributes = FontAttributes.Italic,
                    TextColor = AppColor.StaticText
                };
                Levents.SetBinding(Label.TextProperty, "Events");
                // Build the View tree                    
                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Margin = 5,
                        Children = {
                        Ltime,
                        Lstatus,
                        Levents
                    }
                    }
                };
            });
        }//StatusLogEntryDataTemplate


        /// <summary>
        /// Supply compiled datatemplate for style view.
        /// </summary>
        /// <returns></returns>
        public DataTemplate TextLogEntryDataTemplate()
        {
            return new DataTemplate(() =>
            {
                Label Ltext = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = AppCore.DefaultFontSize,
                    TextColor = AppColor.StaticText
                };
                Ltext.SetBinding(Label.TextProperty, "Text");
                // Build the View tree
                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Margin = 5,
                        Children = {
                        Ltext
                    }
                    }
                };
            });
        }//TextLogEntryDataTemplate


        /// <summary>
        /// Timer controlled update of state
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Alarm_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // This runs on a timer thread. WriteStateMsg moves the label update to the main
            // thread, and any exception is swallowed so the timer keeps running.
            try
            {
                int expected = assistant.Expected;
                int received = assistant.Received;
                string stext;
                // A negative Expected or Received means the count is not known. Only known parts
                // are shown, for example "5/20", "?/20" or "5".
                if ((expected >= 0) && (received >= 0))
                {
                    stext =  Localization.Text(IDS.Eintrag) + " " + received.ToString() + "/" + expected.ToString();
                }
                else if (expected >= 0)
                {
                    stext = Localization.Text(IDS.Eintrag) + " ?/" + expected.ToString();
                }
                else if (received >= 0)
                {
                    stext = Localization.Text(IDS.Eintrag) + " " + received.ToString();
                }
                else
                {
                    stext = "";
                }//if

                // Only the reading and loading states show progress. Deleting and saving keep the
                // message set when they started.
                switch (WorkState)
                {
                    case WorkState.Reading:
                        stext = Localization.Text(IDS.Lese_Logbuch) + Environment.NewLine + stext;
                        WriteStateMsg(stext);
                        break;
                    case WorkState.Loading:
                        stext = Localization.Text(IDS.Lade_Eintraege) + Environment.NewLine + stext;
                        WriteStateMsg(stext);
                        break;
                    default:
                        break;
                }//switch
            }
            catch { }
        }//Alarm_Elapsed


        /// <summary>
        /// Display text at status line thread save
        /// </summary>
        /// <param name="text"></param>
        private void WriteStateMsg(string text)
        {
            // The label may only be changed on the main thread. Calls from other threads are
            // posted there and applied later.
            if (Xamarin.Essentials.MainThread.IsMainThread)
            {
                labelState.Text = text;
            }
            else
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(new Action(() =>
                    {
                        labelState.Text = text;
                    }
                ));
            }//if
        }//WriteStateMsg


        /// <summary>
        /// Request logbook entries from device and add to log.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnReadPressed(object sender, EventArgs e)
        {
            ReadLogbookFromDevice();
        }//BtnReadPressed


        /// <summary>
        /// Call logger and success methods
        /// </summary>
        private void ReadLogbookFromDevice()        
        {
            bool success;
            ReadOptions ropts;

            // Both counters are reset to unknown so the progress text doesn't show stale numbers
            // before the device reports any.
            assistant.Expected = -1;
            assistant.Received = -1;
            WriteStateMsg(Localization.Text(IDS.Lese_Logbuch));
            WorkState = WorkState.Reading;

            // The device exchange runs off the main thread so the page stays responsive. The
            // result is handed back to the main thread for the UI update.
            Task.Factory.StartNew(()=>
            {                
                mctrl.LoggerManager.PrepareCommunication();
                // Pings the device with a 2000 timeout before reading. Its result does not stop
                // the read.
                logger.Device.Ping(true, 2000);
                ropts = new ReadOptions()
                {
                    Mode = logmode,
                    Reset = true
                };
                // The read uses the mode that is current when the task runs, with Reset set in the
                // read options.
                success = assistant.Read(logger.Device.DevAddress, ropts);
                if (Xamarin.Essentials.MainThread.IsMainThread)
                {
                    ReadCompletedMethod(success);
                }
                else
                {
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(new Action(() =>
                    {
                        ReadCompletedMethod(success);
                    }
                    ));
                }
            });
        }//ReadLogbookFromDevice


        /// <summary>
        /// Fill log with logbook entriesw from device. Manage log if headers for header and error messages if a problem appeared.
        /// </summary>
        /// <param name="success"></param>
        private void ReadCompletedMethod(bool success)
        {
            string ltext;

            if (success == false)
            {
                DisplayAlert(Localization.Text(IDS.Logbuch), Localization.Text(IDS.Fehler_beim_Lesen_des_Logbuchs),Localization.Text(IDS.Ok));
                // After a failed read, Received is set to 0, so the load below is passed 0 and
                // skips fetching entries.
                assistant.Received = 0;
            }//if
            // The list is detached while the collection is rebuilt, and the LogMode assignment
            // below binds it again.
            listboxLog.ItemsSource = null;
            if (logmode == EntryMode.Text)
            {
                // Users without UserBootRights get a cleared view. Users with rights keep the
                // earlier lines and get the new entries added above them.
                LoadTextEntries(!mctrl.Settings.UserBootRights, assistant.Received);
                if (success)
                {
                    // A successful read with nothing to show gets a single "no data" line, so the
                    // list is never blank.
                    if (textlog.Count == 0)
                    {
                        ltext = Localization.Text(IDS.KeineDaten);
                        AddTextLogEntry(ltext);
                    }//if
                }
                else
                {
                    ltext = Localization.Text(IDS.Fehler_beim_Lesen_des_Logbuchs);
                    AddTextLogEntry(ltext);
                }//if
            }
            else
            {
                // The status view is always cleared before loading.
                LoadStatusEntries(true, assistant.Received);
            }//if
            LogMode = logmode;
            WorkState = WorkState.Idle;
        }//ReadCompletedMethod


        /// <summary>
        /// Adds a row with text to the log
        /// </summary>
        /// <param name="text"></param>
        private void AddTextLogEntry(string text)
        {
            // New lines go to the top, so the most recent text appears first.
            textlog.Insert(0, new LogbookData(new NORDELIX.DL.Logbook.Entry() { Text = text }));
        }//AddTextLogEntry

        
        /// <summary>
        /// Convert text or status entries into visible log items. Confirmation quitting is working.
        /// </summary>
        /// <param name="reset"></param>
        /// <param name="expected"></param>
        private void LoadTextEntries(bool reset, int expected)
        {
            NORDELIX.DL.Logbook.Entry entry;

            // Expected limits nothing here. A value of 0 only clears the view, and any other value
            // loads all selected entries while Received counts them.
            assistant.Expected = expected;
            assistant.Received = 0;
            WorkState = WorkState.Loading;
            if (reset)
            {
                textlog.Clear();
            }//if            
            // An expected count of 0 means "clear only", which ResetOutput and a failed read rely
            // on.
            if (expected != 0)
            {
                assistant.PrepareSelection(EntryMode.Text);
                entry = assistant.GetFirstSelected();
                while (entry != null)
                {
                    // Text entries are inserted at the top, so they appear in reverse of the
                    // assistant's selection order.
                    textlog.Insert(0, new LogbookData(entry));
                    assistant.Received++;
                    entry = assistant.GetNextSelected();
                }//while
                // Each PrepareSelection is closed with FinishSelection once the selection has been
                // walked.
                assistant.FinishSelection();
            }//if
            WorkState = WorkState.Idle;
        }//LoadTextEntries


        private void LoadStatusEntries(bool reset, int expected)
        {
            NORDELIX.DL.Logbook.Entry entry;

            assistant.Expected = expected;
            assistant.Received = 0;
            WorkState = WorkState.Loading;
            if (reset)
            {
                statuslog.Clear();
            }//if
            if (expected != 0)
            {
                assistant.PrepareSelection(EntryMode.Status);
                entry = assistant.GetFirstSelected();
                while (entry != null)
                {
                    // Status entries are appended, so they keep the assistant's selection order,
                    // unlike text entries.
                    statuslog.Add(new LogbookData(entry));
                    assistant.Received++;
                    entry = assistant.GetNextSelected();
                }//while
                assistant.FinishSelection();
            }//if
            WorkState = WorkState.Idle;
        }//LoadStatusEntries

        /// <summary>
        /// Button to request to delete entries from device and log. Prepare, question and success method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnDeletePressed(object sender, EventArgs e)
        {
            string action;

            // The choice is compared with the localized button text, so both must come from the
            // same Localization entry.
            action = await DisplayActionSheet(Localization.Text(IDS.Logbuch_loeschen_Frage), null, null, Localization.Text(IDS.Weiter), Localization.Text(IDS.Abbrechen));

            if ((action != null) && (action == Localization.Text(IDS.Weiter)))
            {
                if (Xamarin.Essentials.MainThread.IsMainThread)
                {
                    DeleteLogbookFromDevice();
                }
                else
                {
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(new Action(() =>
                    {
                        DeleteLogbookFromDevice();
                    }
                    ));
                }//if
            }//if
        }//BtnDeletePressed


        /// <summary>
        /// Delete logbook entries in device and logbook view.
        /// </summary>
        private void DeleteLogbookFromDevice()
        {
            bool success;

            WriteStateMsg(Localization.Text(IDS.Loesche_Logbuch)+"...");            
            WorkState = WorkState.Deleting;
            if (logmode == EntryMode.Text)
            {
                // A blank line separates the delete messages from earlier output, but only when
                // there is earlier output.
                if (textlog.Count>0) AddTextLogEntry("");
                AddTextLogEntry(Localization.Text(IDS.Loesche_Logbuch));                
                // The delete call runs on the main thread and waits for the device before the
                // result line is added.
                success = assistant.Delete(logger.Device.DevAddress, EntryMode.Text);
                AddTextLogEntry(success ? Localization.Text(IDS.Logbuch_geloescht) : Localization.Text(IDS.Fehler_beim_Loeschen_des_Logbuchs));
                WorkState = WorkState.Idle;
            }
            else
            {
                // In status mode the result is not shown. The logbook is read again so the view
                // shows what remains on the device.
                assistant.Delete(logger.Device.DevAddress, EntryMode.Status);
                ReadLogbookFromDevice();
            }//if
        }//DeleteLogbookFromDevice


        /// <summary>
        /// Request page to save logbook to file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSavePressed(object sender, EventArgs e)
        {
            try
            {
                LoadFileEventArgs lfea = new LoadFileEventArgs(LoadFileMode.Text);
                lfea.AllowedTypes.Add(".txt");
                // Storage permission is checked first. The picker is shown from the callback,
                // which receives the outcome.
                mctrl.CheckAndRequestStorageWritePermission(lfea, ShowSaveLogPickerPage);
            }
            catch { }
        }//BtnSavePressed


        /// <summary>
        /// Call file laoder page with path of call, suggested file name and go back for closed method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowSaveLogPickerPage(object sender, LoadFileEventArgs e)
        {
            string sname;
            if (e.AccessGranted)
            {
                // The picker is only opened while this page is current, so a repeated callback
                // can't push a second picker.
                if (mctrl.Pages.Current == pageid)
                {
                    mctrl.Pages.Current = ProgPageID.SaveFile;
                    FilePickerPage fpp = new FilePickerPage(ProgPageID.SaveText, this.SaveLogPageClosed );
                    // The suggested name is the device name plus the date as yyyy_MM_dd with a
                    // .txt extension, then adjusted to a valid file name.
                    sname = logger.DevName + " " + DateTime.Now.ToString("yyyy_MM_dd") + ".txt";
                    sname = NORDELIX.Sys.Core.ValidateFileName(sname, "txt");
                    fpp.FileName = sname;
                    this.Navigation.PushModalAsync(fpp, true);
                }//if
            }
            else
            {
                DisplayAlert(Localization.Text(IDS.Speichern), Localization.Text(IDS.SpeicherzugriffVerweigert), Localization.Text(IDS.Ok));
            }//if
        }//ShowSaveLogPickerPage


        /// <summary>
        /// Save logbook in text file when filepicker result is OK.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveLogPageClosed(object sender, PageClosedEventArgs e)
        {
            this.Navigation.PopModalAsync(true);
            // Marks this page as current again, which allows the next save request.
            mctrl.Pages.Current = pageid;
            if (e.Result == ProgPageResult.OK)
            {
                SaveAsText(e.Text);
            }//if
        }//SaveLogPageClosed


        /// <summary>
        /// Select output log mode and write its entries to a text file
        /// </summary>
        /// <param name="path"></param>
        private void SaveAsText(string path)
        {
            List<string> lines;

            // The chosen path is normalised to end in .txt before writing.
            path = NORDELIX.Sys.Core.ValidatePathName(path,".txt");
                        
            WorkState = WorkState.SaveToFile;
            try
            {
                lines = new List<string>();
                if (logmode == EntryMode.Text)
                {
                    // Text lines are written in display order, newest first.
                    int count = textlog.Count;
                    for (int i=0;i<count;i++)
                    {
                        lines.Add(textlog[i].Text);
                    }//for i
                }
                else
                {
                    // A status file starts with the device name and a title line, followed by one
                    // formatted line per entry in list order.
                    lines.Add(logger.DevName);
                    lines.Add(assistant.TitleLineAsText());
                    for (int i = 0;i<statuslog.Count;i++)
                    {
                        lines.Add(assistant.EntryAsText(statuslog[i].Entry));
                    }//for
                }//if
                // Any existing file at the path is overwritten. Failures are shown in an alert, and
                // the state returns to idle either way.
                System.IO.File.WriteAllLines(path, lines.ToArray());
            }
            catch (Exception ex)
            {
                DisplayAlert(Localization.Text(IDS.Speichern), ex.Message, Localization.Text(IDS.Ok));
            }
            WorkState = WorkState.Idle;
        }//SaveAsText





        /// <summary>
        /// Request from button to reset log output
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnResetPressed(object sender, EventArgs e)
        {
            ResetOutput();
        }//BtnResetPressed


        private void ResetOutput()
        {
            if (logmode == EntryMode.Text)
            {
                // Passing 0 clears the current view without reading entries again. The device
                // logbook is not touched.
                LoadTextEntries(true, 0);
            }
            else
            {
                LoadStatusEntries(true, 0);
            }//if
        }//ResetOutput

    }//class
}//namespace

/*
 * Shows the progress of a long-running task on a full-screen page with a title, a state label, a
 * time label, a progress bar and a message list. The ProgressMode flags passed to the constructor
 * decide which of these controls are visible. SetEvents routes a Logger's display callbacks into
 * the page's write and progress methods. SetProgress only stores the progress value and time; a
 * 250 ms timer and each message write push them to the controls. Public writers run on the main
 * thread directly or are queued there, and the TaskStart handler is raised once, on first
 * appearance.
 */
using NORDELIX.DL;
using NORDELIX.Sys;
using NORDELIX.Cells;
using System;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Essentials;

namespace NORDELIX.Soft.App.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProgressPage : ContentPage
	{
		/// <summary>
		/// Used here only to read the debug-mode setting when filtering extended messages.
		/// </summary>
		MainControl mctrl;

        /// <summary>
        /// Raised by the stop button; when null, pressing stop does nothing.
        /// </summary>
        public EventHandler OnCancel;

        NordelixCellStateList listMessages;
        bool longDescription;

        /// <summary>
        /// Within this class Mode is only assigned; control visibility is fixed once in the
        /// constructor from AMode.
        /// </summary>
        public ProgressMode Mode;
        /// <summary>
        /// Written by SetProgress and WriteActivityMessage from whatever thread calls them, and
        /// read on the main thread by DoSetProgress.
        /// </summary>
        double progressVal;
        DateTime progressTime;
        System.Timers.Timer progressTimer;

        public bool Appeared;

        /// <summary>
        /// Counts TaskStart raises so the handler runs only on the first OnAppearing; TaskStart and
        /// TaskArgs must be set before the page appears.
        /// </summary>
        private int _taskStarted;
        public EventHandler TaskStart;
        public EventArgs TaskArgs;

        public ProgressPage (string ATitle, ProgressMode AMode, EventHandler cancel = null)
		{
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent ();

            // Adds the app-wide top inset to the padding the XAML already set.
            this.Padding = new Thickness(this.Padding.Left, this.Padding.Top + Sys.AppCore.PageTopPadding, this.Padding.Right, this.Padding.Bottom);

            mctrl = MainControl.GetInstance();

            // Set app style
            this.BackgroundColor = AppColor.Background;
            this.listviewMessages.BackgroundColor = AppColor.Background;
            this.pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;

            this.OnCancel = cancel;
            this.Mode = AMode;
            this.Appeared = false;
            _taskStarted = 0;

            // Reset Control
            this.labelHeader.Text = ATitle;
            this.labelHeader.TextColor = AppColor.PageToolbarText;

            this.labelState.FontSize = Sys.AppCore.DefaultFontSize;
            // Each control is shown when its flag is set; for example, State | List shows the
            // label and the list but hides the time label.
            this.labelState.IsVisible = ((AMode & ProgressMode.State) > 0);
            this.labelState.Text = "";
            this.labelState.TextColor = AppColor.StaticText;

            this.labelTime.FontSize = Sys.AppCore.DefaultFontSize;
            this.labelTime.IsVisible = ((AMode & ProgressMode.Time) > 0);
            this.labelTime.Text = "";
            this.labelTime.TextColor = AppColor.StaticText;

            this.listviewMessages.IsVisible = ((AMode & ProgressMode.List) > 0);

            this.longDescription = ((AMode & ProgressMode.Long) > 0);

            listMessages = new NordelixCellStateList();
            listMessages.Reversed = true;
            listMessages.InitListView(this.listviewMessages, true);

            this.progressBar.Progress = 0.0;
            progressVal = 0.0;
            progressTime = System.DateTime.Now;
            // The timer starts at construction, before the page appears, and ticks every 250 ms.
            progressTimer = new System.Timers.Timer(250);
            progressTimer.Elapsed += Progresstimer_Elapsed;
            progressTimer.AutoReset = true;
            progressTimer.Enabled = true;
        }

        void BtnStopPressed(object sender, EventArgs e)
        {
            if (OnCancel != null)
            {
                OnCancel(sender, e);
            }
        }
        
        protected override void OnAppearing()
        {
            this.Appeared = true;
            // Re-enables the timer that OnDisappearing stopped, so updates resume when the user
            // returns to the page.
            this.progressTimer.Enabled = true;

            // Returning to the page later does not start the task again.
            if (_taskStarted == 0)
            {
                _taskStarted++;
                if (TaskStart != null)
                {
                    TaskStart.Invoke(this, TaskArgs);
                }
            }
        }

        protected override void OnDisappearing()
        {
            this.progressTimer.Enabled = false;
        }

        /// <summary>
        /// Overwrites any earlier display callbacks on the logger; a null logger leaves the page
        /// unconnected.
        /// </summary>
        public void SetEvents(DL.Logger ALogger)
        {
            if (ALogger != null)
            {
                ALogger.Control.Display.OnStateMsg = WriteStateMessage;
                ALogger.Control.Display.OnErrorMsg = WriteErrorMessage;
                ALogger.Control.Display.OnExtMsg = WriteExtendendMessage;
                ALogger.Control.Display.OnProgress= SetProgress;
                ALogger.Control.Display.OnActivity = WriteActivityMessage;
            }
        }

        public void ChangeTitle(string ATitle)
        {
            if (MainThread.IsMainThread == true)
            {
                this.labelHeader.Text = ATitle;
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    this.labelHeader.Text = ATitle;
                });
            }
        }

        public void WriteStateMessage(string text)
        {
            // By default the text goes to both the state label and the list.
            this.WriteStateMessage(text, ProgressMode.State | ProgressMode.List);
        }
        public void WriteStateMessage(string text, ProgressMode mode)
        {
            if (MainThread.IsMainThread == true)
            {
                DoWriteStateMessage(text, mode);
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    DoWriteStateMessage(text, mode);
                });
            }
        }

        private void DoWriteStateMessage(string text, ProgressMode mode)
        {
            // Text lands only in a control that the mode requests and that the constructor made
            // visible; mode State on a page built with List alone writes nothing.
            if (((mode & ProgressMode.State) > 0) && this.labelState.IsVisible)
            {
                this.labelState.Text = text;
            }
            if (((mode & ProgressMode.List) > 0) && this.listviewMessages.IsVisible)
            {
                this.listMessages.AddStateMessage(text);
            }

            // Refreshes the time and progress now instead of waiting for the next timer tick.
            DoSetProgress(progressVal, progressTime);
        }

        public void ChangeStateMessage(string text)
        {
            ChangeStateMessage(text, ProgressMode.State | ProgressMode.List);
        }
        public void ChangeStateMessage(string text, ProgressMode mode)
        {
            if (MainThread.IsMainThread == true)
            {
                DoChangeStateMessage(text, mode);
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    DoChangeStateMessage(text, mode);
                });
            }
        }

        /// <summary>
        /// Replaces the text of the newest list cell instead of adding one; with an empty list only
        /// the label changes. Unlike a write, it does not refresh progress.
        /// </summary>
        private void DoChangeStateMessage(string text, ProgressMode mode)
        {
            if (((mode & ProgressMode.State) > 0) && this.labelState.IsVisible)
            {
                this.labelState.Text = text;
            }
            if (((mode & ProgressMode.List) > 0) && this.listviewMessages.IsVisible)
            {
                NordelixCellDataState cell = this.listMessages.GetNewestCell();
                if (cell != null)
                {
                    cell.Text = text;
                }
            }
        }

        public void WriteErrorMessage(string AMsg)
        {
            if (MainThread.IsMainThread == true)
            {
                DoWriteErrorMessage(AMsg);
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    DoWriteErrorMessage(AMsg);
                });
            }
        }

        private void DoWriteErrorMessage(string AMsg)
        {
            // Errors ignore the mode and go to every visible message control.
            if (this.labelState.IsVisible)
            {
                this.labelState.Text = AMsg;
            }
            if (this.listviewMessages.IsVisible)
            {
                this.listMessages.AddErrorMessage(AMsg);
            }

            DoSetProgress(progressVal, progressTime);
        }

        void WriteExtendendMessage(Sys.ExtendedDisplayMessage AMsg)
        {
            // Debug messages appear only when debug mode is on; other messages always pass
            // through.
            if ((AMsg.IsDebugMsg == false) || (mctrl.Settings.Debugmode == true))
            {
                if (AMsg.IsErrorMsg == false)
                {
                    WriteStateMessage(AMsg.Text);
                }
                else
                {
                    WriteErrorMessage(AMsg.Text);
                }
            }
        }

        public void WriteActivityMessage(int id)
        {
            // A new activity resets the shown progress to zero and the time to now.
            progressVal = 0.0;
            progressTime = System.DateTime.Now;

            // Any exception from the description lookup is swallowed, and an empty description
            // adds no message.
            try
            {
                string act = Activity.Description((ActivityID)id, this.longDescription);
                if (act != "")
                {
                    this.WriteStateMessage(act);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Only stores the values; they reach the screen on the next tick or the next message
        /// write.
        /// </summary>
        public void SetProgress(double AProgress, System.DateTime ATime)
        {
            progressVal = AProgress;
            progressTime = ATime;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread when no synchronizing object is set,
        /// so the update is queued to the main thread.
        /// </summary>
        private void Progresstimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (MainThread.IsMainThread == true)
            {
                DoSetProgress(progressVal, progressTime);
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    DoSetProgress(progressVal, progressTime);
                });
            }
        }

        private void DoSetProgress(double AProgress, System.DateTime ATime)
        {
            if (this.labelTime.IsVisible)
            {
                // A time equal to Core.NullTime clears the label instead of showing a timestamp.
                this.labelTime.Text = ATime.Equals(Sys.Core.NullTime) ? "" : ATime.ToString();
            }
            // The progress bar's visibility is not set from the mode in this class.
            if (this.progressBar.IsVisible)
            {
                 this.progressBar.Progress = AProgress;
            }
        }

    }
}

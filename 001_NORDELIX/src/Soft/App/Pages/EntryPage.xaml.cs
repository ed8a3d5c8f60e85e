/*
 * Shows a full-screen modal editor for one value of a NordelixCellData and writes the edited value
 * back into that same object. The constructor reads data.EntryType, reveals only the matching
 * group of controls and fills them from the data fields. Row selection and text-change handlers
 * track the user's input while the page is open. ClosePage copies the control values back into
 * data, raises the finished callback with EFCT.Edited and pops the modal page. Each exit handler
 * shown (hardware back, toolbar back, continue, and picking a date) goes through ClosePage, so
 * leaving the page always commits the current input.
 */
using NORDELIX.Cells;
using NORDELIX.Params;
using NORDELIX.Sys;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORDELIX.Soft.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntryPage : ContentPage
    {
        /// <summary>
        /// Shared controller obtained from MainControl.GetInstance; used only to record that this
        /// page is the current one.
        /// </summary>
        private readonly MainControl mctrl;
        /// <summary>
        /// Edited in place by ClosePage and then passed as the sender of onFinished, so the caller
        /// receives the same object it supplied.
        /// </summary>
        private NordelixCellData data;
        /// <summary>
        /// Row index chosen in Picker mode; ClosePage copies it into data.SelectedIndex.
        /// </summary>
        private int selectedindex;
        /// <summary>
        /// Row models for the list, built only in Picker and TextAndPicker mode; each Index equals
        /// the row's position in data.TextList.
        /// </summary>
        private readonly List<EntryPageListData> listdata;
        private readonly EventHandler<NordelixCellEventArgs> onFinished;
        /// <summary>
        /// True only while the constructor runs, so handlers can ignore events raised by filling
        /// the controls.
        /// </summary>
        private readonly bool init;
        /// <summary>
        /// Background of numberEdit captured in FloatEdit mode; FloatEditChanged restores it when
        /// the text is empty or parses.
        /// </summary>
        private readonly Color editBackColor;

        /// <summary>
        /// AOnFinished may be null, because ClosePage invokes it with ?. .
        /// </summary>
        public EntryPage(NordelixCellData AData, EventHandler<NordelixCellEventArgs> AOnFinished)
        {
            init = true;
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Keeps the XAML padding and adds the app-wide top offset, e.g. a top of 0 with
            // PageTopPadding 20 gives 20.
            Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);
            mctrl = MainControl.GetInstance();
            BackgroundColor = AppColor.Background;
            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            lHeader.TextColor = AppColor.PageToolbarText;
            listView.BackgroundColor = AppColor.Background;
            numberEdit.BackgroundColor = AppColor.EditBackground;
            numberEdit.TextColor = AppColor.EditText;
            labelUnit.TextColor = AppColor.EditText;
            textEdit.BackgroundColor = AppColor.EditBackground;
            textEdit.TextColor = AppColor.EditText;
            datePicker.BackgroundColor = AppColor.EditBackground;
            datePicker.TextColor = AppColor.EditText;
            PasswordEdit.BackgroundColor = AppColor.EditBackground;
            PasswordEdit.TextColor = AppColor.EditText;
            PasswordEdit.Placeholder = Localization.Text(IDS.Passwort);
            LabelShowPassWord.TextColor = AppColor.StaticText;
            LabelShowPassWord.Text = Localization.Text(IDS.Anzeigen, false);
            pickerHours.BackgroundColor = AppColor.EditBackground;
            pickerHours.TextColor = AppColor.EditText;
            pickerMinutes.BackgroundColor = AppColor.EditBackground;
            pickerMinutes.TextColor = AppColor.EditText;
            pickerSeconds.BackgroundColor = AppColor.EditBackground;
            pickerSeconds.TextColor = AppColor.EditText;
            labelTimeUnit.TextColor = AppColor.EditText;
            labelTimeUnit.Text = "hhh:mm:ss";
            labelCombinedDate.TextColor = AppColor.StaticText;
            labelCombinedDate.FontSize = AppCore.DefaultFontSize;
            labelCombinedDate.Text = Localization.Text(IDS.Datum);
            combinedDate.BackgroundColor = AppColor.EditBackground;
            combinedDate.TextColor = AppColor.EditText;
            labelCombinedTime.TextColor = AppColor.StaticText;
            labelCombinedTime.FontSize = AppCore.DefaultFontSize;
            labelCombinedTime.Text = Localization.Text(IDS.Zeit);
            combinedHours.BackgroundColor = AppColor.EditBackground;
            combinedHours.TextColor = AppColor.EditText;
            combinedMinutes.BackgroundColor = AppColor.EditBackground;
            combinedMinutes.TextColor = AppColor.EditText;
            combinedSeconds.BackgroundColor = AppColor.EditBackground;
            combinedSeconds.TextColor = AppColor.EditText;
            data = AData;
            onFinished = AOnFinished;
            lHeader.Text = data.Title;

            // Each case makes one control group visible; groups for other entry types stay as the
            // XAML declares them.
            switch (data.EntryType)
            {
                case EntryType.Picker:
                    listdata = new List<EntryPageListData>();
                    for (int i = 0; i < data.TextList.Count; i++)
                    {
                        listdata.Add(new EntryPageListData() { Index = i, Title = data.TextList[i] });
                    }
                    listView.ItemsSource = listdata;
                    listView.HasUnevenRows = true;
                    listView.RowHeight = -1;
                    listView.IsVisible = true;
                    // The handler is attached before SelectedItem is set below, so the initial
                    // selection also goes through OnSelectListItem and highlights that row.
                    listView.ItemSelected += OnSelectListItem;
                    // An out-of-range or negative SelectedIndex leaves no row selected.
                    if ((data.SelectedIndex >= 0) && (data.SelectedIndex < listdata.Count))
                    {
                        listView.SelectedItem = listdata[data.SelectedIndex];
                    }
                    listView.ScrollTo(listView.SelectedItem, ScrollToPosition.Center, false);
                    // Set after the selection so selectedindex matches data.SelectedIndex even
                    // when no row was selected and the handler never ran.
                    selectedindex = data.SelectedIndex;
                    break;
                case EntryType.Text:
                    textEdit.Text = data.TextVal;
                    viewTextEdit.IsVisible = true;
                    break;
                case EntryType.Password:
                    PasswordEdit.IsPassword = true;
                    PasswordEdit.Text = data.TextVal;
                    viewPasswordEdit.IsVisible = true;
                    break;
                // Rows here are suggestions: picking one copies its title into the text editor,
                // and no index is stored.
                case EntryType.TextAndPicker:
                    textEdit.Text = data.TextVal;
                    viewTextEdit.IsVisible = true;
                    listdata = new List<EntryPageListData>();
                    for (int i = 0; i < data.TextList.Count; i++)
                    {
                        listdata.Add(new EntryPageListData() { Index = i, Title = data.TextList[i] });
                    }
                    listView.ItemsSource = listdata;
                    listView.IsVisible = true;
                    listView.ItemSelected += OnSelectListItem;
                    break;
                case EntryType.IntEdit:
                    // IntVal is shown with int's ToString and read back with int.TryParse in
                    // ClosePage.
                    numberEdit.Text = data.IntVal.ToString();
                    labelUnit.Text = data.Unit;
                    gridEditor.IsVisible = true;
                    break;
                case EntryType.FloatEdit:
                    editBackColor = numberEdit.BackgroundColor;
                    // NaN stands for "no value" and is shown as an empty editor; ClosePage maps an
                    // empty editor back to NaN.
                    numberEdit.Text = double.IsNaN(data.FloatVal) ? "" : Text.FloatToStr(data.FloatVal, data.IntVal);
                    labelUnit.Text = data.Unit;
                    gridEditor.IsVisible = true;
                    numberEdit.TextChanged += FloatEditChanged;
                    break;
                case EntryType.Range:
                    // Captions come from the first two TextList entries when present, otherwise
                    // from localized defaults.
                    labelRangeStart.Text = data.TextList.Count > 0 ? data.TextList[0] : Localization.Text(IDS.Beginn);
                    editRangeStart.Text = double.IsNaN(data.RangeStart) ? "" : Text.FloatToStr(data.RangeStart, data.IntVal);
                    unitRangeStart.Text = data.Unit;
                    labelRangeEnd.Text = data.TextList.Count > 1 ? data.TextList[1] : Localization.Text(IDS.Ende);
                    editRangeEnd.Text = double.IsNaN(data.RangeEnd) ? "" : Text.FloatToStr(data.RangeEnd, data.IntVal);
                    unitRangeEnd.Text = data.Unit;
                    gridRange.IsVisible = true;
                    editRangeStart.TextChanged += FloatEditChanged;
                    editRangeEnd.TextChanged += FloatEditChanged;
                    break;
                case EntryType.Date:
                    datePicker.Date = data.DateTime;
                    viewDatePicker.IsVisible = true;
                    break;
                case EntryType.DateAndTime:
                    combinedDate.Date = data.DateTime.Date;
                    // The hour list holds 0 to 23 and the minute and second lists 0 to 59, so each
                    // SelectedIndex equals the time component itself.
                    combinedHours.Items.Clear();
                    for (int i = 0; i < 24; i++)
                    {
                        combinedHours.Items.Add(i.ToString());
                    }
                    combinedHours.SelectedIndex = data.DateTime.Hour;
                    combinedMinutes.Items.Clear();
                    for (int i = 0; i < 60; i++)
                    {
                        combinedMinutes.Items.Add(i.ToString());
                    }
                    combinedMinutes.SelectedIndex = data.DateTime.Minute;
                    combinedSeconds.Items.Clear();
                    for (int i = 0; i < 60; i++)
                    {
                        combinedSeconds.Items.Add(i.ToString());
                    }
                    combinedSeconds.SelectedIndex = data.DateTime.Second;
                    gridDateAndTime.IsVisible = true;
                    break;
                case EntryType.TimeSpan:
                    labelTimeUnit.Text = "hhh:mm:ss";
                    // IntVal holds a duration in seconds; negative values are clamped to 0.
                    TimeSpan tim = new TimeSpan(0, 0, Math.Max(0, data.IntVal));
                    pickerHours.Items.Clear();
                    // Hours go from 0 to 999 so durations beyond one day stay in a single hour
                    // field.
                    for (int i = 0; i < 1000; i++)
                    {
                        pickerHours.Items.Add(i.ToString());
                    }
                    // Days are folded into hours, e.g. IntVal 90061 gives 1 day 1 h 1 min 1 s, so
                    // hours 25, minutes 1, seconds 1.
                    pickerHours.SelectedIndex = (tim.Days * 24) + tim.Hours;
                    pickerMinutes.Items.Clear();
                    for (int i = 0; i < 60; i++)
                    {
                        pickerMinutes.Items.Add(i.ToString());
                    }
                    pickerMinutes.SelectedIndex = tim.Minutes;
                    pickerSeconds.Items.Clear();
                    for (int i = 0; i < 60; i++)
                    {
                        pickerSeconds.Items.Add(i.ToString());
                    }
                    pickerSeconds.SelectedIndex = tim.Seconds;
                    pickerSeconds.IsVisible = true;
                    viewTimePicker.IsVisible = true;
                    break;
                case EntryType.TimeFrame:
                    labelTimeUnit.Text = "hh:mm";
                    // IntVal again holds seconds; only hours and minutes are shown and the seconds
                    // field is hidden.
                    TimeSpan tim1 = new TimeSpan(0, 0, Math.Max(0, data.IntVal));
                    pickerHours.Items.Clear();
                    // The hour list runs from 0 up to and including the integer part of RangeEnd,
                    // so RangeEnd 12 gives 13 entries.
                    for (int i = 0; i <= (int)data.RangeEnd; i++)
                    {
                        pickerHours.Items.Add(i.ToString());
                    }
                    // Only the Hours component is used, e.g. IntVal 5400 gives 1 h 30 min.
                    pickerHours.SelectedIndex = tim1.Hours;
                    pickerMinutes.Items.Clear();
                    for (int i = 0; i < 60; i++)
                    {
                        pickerMinutes.Items.Add(i.ToString());
                    }
                    pickerMinutes.SelectedIndex = tim1.Minutes;
                    pickerSeconds.IsVisible = false;
                    viewTimePicker.IsVisible = true;
                    break;
            }
            init = false;
        }

        /// <summary>
        /// Registers this page as current and puts keyboard focus on the main input for text,
        /// number, range and date entry; other entry types get no initial focus.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            mctrl.Pages.Current = ProgPageID.Entry;
            switch (data.EntryType)
            {
                case EntryType.Text:
                    textEdit.Focus();
                    break;
                case EntryType.TextAndPicker:
                    textEdit.Focus();
                    break;
                case EntryType.IntEdit:
                    numberEdit.Focus();
                    break;
                case EntryType.FloatEdit:
                    numberEdit.Focus();
                    break;
                case EntryType.Range:
                    editRangeStart.Focus();
                    break;
                case EntryType.Date:
                    datePicker.Focus();
                    break;
            }
        }

        /// <summary>
        /// Parses and stores the current input according to EntryType, notifies the caller, then
        /// closes the modal page without awaiting the animation.
        /// </summary>
        private void ClosePage()
        {
            switch (data.EntryType)
            {
                case EntryType.Text:
                    data.TextVal = textEdit.Text;
                    break;
                case EntryType.Picker:
                    data.SelectedIndex = selectedindex;
                    break;
                case EntryType.TextAndPicker:
                    data.TextVal = textEdit.Text;
                    break;
                case EntryType.IntEdit:
                    // Unparsable text leaves IntVal at its previous value instead of failing.
                    if (int.TryParse(numberEdit.Text, out int irslt)) data.IntVal = irslt;
                    break;
                case EntryType.FloatEdit:
                    // An empty editor clears the value to NaN; non-empty text that does not parse
                    // keeps the old FloatVal.
                    if (numberEdit.Text == "")
                    {
                        data.FloatVal = double.NaN;
                    }
                    else
                    {
                        if (double.TryParse(numberEdit.Text, out double frslt)) data.FloatVal = frslt;
                    }
                    break;
                // Start and end are handled independently with the same empty-means-NaN rule.
                case EntryType.Range:
                    if (editRangeStart.Text == "")
                    {
                        data.RangeStart = double.NaN;
                    }
                    else
                    {
                        if (double.TryParse(editRangeStart.Text, out double frslt)) data.RangeStart = frslt;
                    }
                    if (editRangeEnd.Text == "")
                    {
                        data.RangeEnd = double.NaN;
                    }
                    else
                    {
                        if (double.TryParse(editRangeEnd.Text, out double frslt)) data.RangeEnd = frslt;
                    }
                    break;
                case EntryType.Date:
                    data.DateTime = datePicker.Date;
                    break;
                case EntryType.DateAndTime:
                    // Rebuilds the value from the midnight date plus the picker indices, e.g.
                    // indices 14, 5, 30 give that date at 14:05:30.
                    data.DateTime = combinedDate.Date;
                    data.DateTime = data.DateTime.AddHours(combinedHours.SelectedIndex);
                    data.DateTime = data.DateTime.AddMinutes(combinedMinutes.SelectedIndex);
                    data.DateTime = data.DateTime.AddSeconds(combinedSeconds.SelectedIndex);
                    break;
                case EntryType.TimeSpan:
                    // Hour indices above 23 carry into days, so 25 h 1 min 1 s gives TotalSeconds
                    // 90061, matching the constructor's split.
                    TimeSpan tim = new TimeSpan(pickerHours.SelectedIndex, pickerMinutes.SelectedIndex, pickerSeconds.SelectedIndex);
                    data.IntVal = (int)Math.Round(tim.TotalSeconds);
                    break;
                case EntryType.TimeFrame:
                    // Seconds are fixed at 0, so an opening value of 5430 seconds is stored back
                    // as 5400.
                    TimeSpan tim1 = new TimeSpan(pickerHours.SelectedIndex, pickerMinutes.SelectedIndex, 0);
                    data.IntVal = (int)Math.Round(tim1.TotalSeconds);
                    break;
                case EntryType.Password:
                    data.TextVal = PasswordEdit.Text;
                    break;
            }
            // Data is passed as sender, so a handler can read the updated fields from it.
            onFinished?.Invoke(data, new NordelixCellEventArgs(EFCT.Edited));
            Navigation.PopModalAsync(true);
        }

        /// <summary>
        /// In TextAndPicker mode the chosen title replaces the editor text; otherwise the index is
        /// stored and exactly that row is flagged Selected, which restyles it through
        /// EntryPageListData.
        /// </summary>
        private void OnSelectListItem(object sender, SelectedItemChangedEventArgs e)
        {
            if (data.EntryType == EntryType.TextAndPicker)
            {
                textEdit.Text = ((EntryPageListData)e.SelectedItem).Title;
            }
            else
            {
                selectedindex = e.SelectedItemIndex;
                for (int i = 0; i < listdata.Count; i++)
                {
                    listdata[i].Selected = i == selectedindex;
                }
            }
        }

        /// <summary>
        /// The init guard keeps a date change made while the constructor fills the picker from
        /// closing the page; afterwards choosing a date commits and closes immediately.
        /// </summary>
        private void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (!init) ClosePage();
        }

        /// <summary>
        /// Returning true stops the default back navigation, because ClosePage already pops the
        /// page after saving.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ClosePage();
            return true;
        }

        private void evBackButtonPressed(object sender, EventArgs e)
        {
            ClosePage();
        }

        private void BtnContinuePressed(object sender, EventArgs e)
        {
            ClosePage();
        }

        /// <summary>
        /// Marks the sending editor yellow while its non-empty text does not parse as a double; the
        /// handler assumes the sender is an Editor. Parsing uses the same double.TryParse call as
        /// ClosePage, so a yellow field is one whose value will not be stored.
        /// </summary>
        private void FloatEditChanged(object sender, TextChangedEventArgs e)
        {
            Editor edit = (Editor)sender;
            Color frb;
            if (edit.Text == "")
            {
                frb = editBackColor;
            }
            else
            {
                if (double.TryParse(edit.Text, out double frslt))
                {
                    frb = editBackColor;
                }
                else
                {
                    frb = Color.Yellow;
                }
            }
            // Assigns only on change to avoid redundant property updates on every keystroke.
            if (frb != edit.BackgroundColor) edit.BackgroundColor = frb;
        }

        private void ShowPassword_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The switch shows plain text when checked and masks it when unchecked.
            PasswordEdit.IsPassword = !SwitchShowPassword.IsChecked;
        }

        /// <summary>
        /// Bindable row model for the list; changing Selected restyles the row through
        /// PropertyChanged notifications.
        /// </summary>
        public class EntryPageListData : INotifyPropertyChanged
        {
            private bool selected;
            private FontAttributes itemTextStyle;
            private Color itemTextColor = AppColor.ListItemText;
            private Color itemBackColor = Color.Transparent;

            /// <summary>
            /// Starts with an empty delegate so the setters can raise the event without a null
            /// check.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged = delegate { };

            public string Title { get; set; }
            public string Text { get; set; }
            public int Index { get; set; }
            public int Tag { get; set; }

            public EntryPageListData()
            {
                Title = "";
                Text = "";
                // Index and Tag default to -1 until the page assigns them.
                Index = -1;
                Tag = -1;
            }

            public bool Selected
            {
                get { return selected; }
                // All three appearance properties follow Selected together; each raises
                // PropertyChanged only if its own value actually changes.
                set
                {
                    if (selected != value)
                    {
                        selected = value;
                        ItemTextStyle = selected ? AppDesign.ListSelectedItemTextStyle : FontAttributes.None;
                        ItemTextColor = selected ? AppColor.ListSelectedItemText : AppColor.ListItemText;
                        ItemBackColor = selected ? AppColor.ListSelectedItemBack : Color.Transparent;
                    }
                }
            }

            public Color ItemTextColor
            {
                get { return itemTextColor; }
                set
                {
                    if (itemTextColor != value)
                    {
                        itemTextColor = value;
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(ItemTextColor)));
                    }
                }
            }

            public Color ItemBackColor
            {
                get { return itemBackColor; }
                set
                {
                    if (itemBackColor != value)
                    {
                        itemBackColor = value;
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(ItemBackColor)));
                    }
                }
            }

            public FontAttributes ItemTextStyle
            {
                get { return itemTextStyle; }
                set
                {
                    if (itemTextStyle != value)
                    {
                        itemTextStyle = value;
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(ItemTextStyle)));
                    }
                }
            }
        }
    }
}

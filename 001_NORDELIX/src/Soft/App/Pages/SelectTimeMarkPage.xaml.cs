/*
 * Shows the device's measurement records as a list of time plus reference-channel value and lets
 * the user choose one, whose timestamp becomes the cell's date and time. The constructor wraps
 * each record in a link object, finds the record whose time equals the cell's current value as the
 * initial selection, and hooks list selection. OnSelectListItem tracks the chosen index and a
 * changed flag measured against that initial index, updating item styling and the reset button.
 * BtnResetPressed restores the initial item, and BtnBackPressed writes the time back only when
 * changed, reports to onFinished and closes the modal page.
 */
using NORDELIX.Cells;
using NORDELIX.DL;
using NORDELIX.DL.Evaluation.Channels;
using NORDELIX.DORREVAN;
using NORDELIX.Sys;

using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORDELIX.Soft.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectTimeMarkPage : ContentPage
    {
        /// <summary>
        /// List row for one measurement record; raises PropertyChanged for its styling properties
        /// so the bound cell restyles when Selected flips.
        /// </summary>
        private class TimeMarkMeasRecLink : System.ComponentModel.INotifyPropertyChanged
        {
            private bool selected;
            private Color itemTextColor = AppColor.ListItemText;
            private Color itemBackColor = Color.Transparent;
            private FontAttributes itemTextStyle;

            public MeasRecord MeasRec { get; set; }

            public Channel Channel { get; set; }

            public int Channelindex { get; set; }

            public bool TimeWithMilliseconds { get; set; } = false;

            public static string TimeColFormat = "{0:20}";

            public string Text
            {
                get
                {
                    string s = "";
                    // An empty record renders as just the two padding spaces added below.
                    if (!MeasRec.IsEmpty)
                    {
                        s = string.Format(TimeColFormat, MeasRec.Time.ToString(""));
                        // Milliseconds go after the base time text, e.g. ".045" for 45 ms.
                        if (TimeWithMilliseconds) s += "." + MeasRec.Time.ToString("fff");
                        if (Channel != null)
                        {
                            // Only when a reference channel was resolved: the raw value at that
                            // channel index is adjusted, converted to text and padded with that
                            // channel's column format.
                            double val = Channel.AdjustValue(MeasRec.GetVal(Channelindex));
                            s += string.Format(Variables.ChColFormat[Channelindex], Channel.ValToText(val, true));
                        }
                    }
                    s = " " + s + " ";
                    return s;
                }
                set
                {
                }
            }

            public bool Selected
            {
                get { return selected; }
                set
                {
                    // Notifications fire only on a real change, so reassigning the same value
                    // raises no events.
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
                        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ItemTextColor)));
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
                        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ItemBackColor)));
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
                        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ItemTextStyle)));
                    }
                }
            }

            /// <summary>
            /// Starting with an empty handler keeps the direct PropertyChanged(...) calls from
            /// failing when nothing is subscribed.
            /// </summary>
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = new System.ComponentModel.PropertyChangedEventHandler((a, b) => { });
        }

        private readonly Collection<TimeMarkMeasRecLink> measreclinks;
        private readonly EventHandler<NordelixCellEventArgs> onFinished;
        private readonly NordelixCellData data;
        /// <summary>
        /// Index of the currently chosen record, -1 when nothing is chosen.
        /// </summary>
        private int selectedindex;
        /// <summary>
        /// Index of the record matching the cell's initial date and time, or -1 if none matched;
        /// fixed once the constructor finishes.
        /// </summary>
        private readonly int previndex;
        private bool changed;

        public SelectTimeMarkPage(NordelixCellData data, Protocol protocol, EventHandler<NordelixCellEventArgs> onFinished)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);
            BackgroundColor = AppColor.Background;
            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            lHeader.TextColor = AppColor.PageToolbarText;
            lHeader.Text = data.Title;
            listView.BackgroundColor = AppColor.Background;
            this.data = data;
            this.onFinished = onFinished;
            changed = false;
            previndex = -1;

            // Without measurement values the list is never filled and no selection handler is
            // attached.
            if (protocol.Device.MesswerteVorhanden)
            {
                // Referenzkanalindex bestimmen
                int refch = protocol.Device.ChannelindexOfNumber(protocol.Data.Sensor[0]);
                // A negative index means the sensor number did not resolve, so rows show only the
                // time.
                Channel refchanl = (refch >= 0) ? protocol.Device.Channels[refch] : null;
                measreclinks = new Collection<TimeMarkMeasRecLink>();
                for (int measreci = 0; measreci < protocol.Device.Messdaten.Count; measreci++)
                {
                    MeasRecord measrec = protocol.Device.Messdaten[measreci];
                    measreclinks.Add(new TimeMarkMeasRecLink() { MeasRec = measrec, Channel = refchanl, Channelindex = refch, TimeWithMilliseconds = false});
                    // Exact comparison; if several records share the time, the last one becomes
                    // the initial selection.
                    if (data.DateTime.CompareTo(measrec.Time.DateTime) == 0) previndex = measreci;
                }
                selectedindex = previndex;
                listView.ItemsSource = measreclinks;
                listView.ItemSelected += OnSelectListItem;
                // The handler is attached first, so this assignment runs OnSelectListItem, which
                // styles the item and leaves changed false because the index equals previndex.
                if (selectedindex >= 0) listView.SelectedItem = measreclinks[selectedindex];
                listView.ScrollTo(listView.SelectedItem, ScrollToPosition.Center, false);
            }

        }

        private void BtnBackPressed(object sender, EventArgs e)
        {
            if (changed)
            {
                // With no selection the cell falls back to S104.BaseDateTime.
                data.DateTime = (selectedindex >= 0) ? measreclinks[selectedindex].MeasRec.Time.DateTime : S104.BaseDateTime;
            }
            // A selection that differs from the initial one is reported as an edit (REPAINT is Edited), so the caller applies it.
            onFinished?.Invoke(data, new NordelixCellEventArgs(changed ? NORDELIX.Params.EFCT.REPAINT : NORDELIX.Params.EFCT.NONE));
            Navigation.PopModalAsync(true);
        }

        private void OnSelectListItem(object sender, SelectedItemChangedEventArgs e)
        {
            selectedindex = e.SelectedItemIndex;
            // Every row is updated so that at most the chosen one keeps the selected styling.
            for (int i = 0; i < measreclinks.Count; i++) measreclinks[i].Selected = i == selectedindex;
            // Choosing the initial record again clears changed, which hides reset and makes back
            // report no edit.
            changed = !(selectedindex == previndex);
            BtnReset.IsVisible = changed;
        }

        private void BtnResetPressed(object sender, EventArgs e)
        {
            // Assigning SelectedItem raises ItemSelected, so OnSelectListItem recomputes changed
            // and hides the reset button; with no initial match the selection is cleared.
            listView.SelectedItem = (previndex >= 0) ? measreclinks[previndex] : null;
            listView.ScrollTo(listView.SelectedItem, ScrollToPosition.Center, true);
        }
    }
}

/*
 * Shows a modal page that lists channels for single or multiple selection and reports back through
 * a callback when it closes. SelectChannelArgs carries the title, the shared channel collection,
 * the callback and the mode. The constructor pushes the mode into each item and, in single mode,
 * highlights the first selected item in the list. In single mode, a tap marks only the tapped item
 * as Selected. Items raise change notifications so the list rows update their text color as
 * Selected or MultiSelect change.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NORDELIX.Sys;

namespace NORDELIX.Soft.App.Pages
{
    public class SelectChannelData : INotifyPropertyChanged
    {
        /// <summary>
        /// The empty delegate lets the setters raise PropertyChanged without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        private string title;
        /// <summary>
        /// New items start as selected until a caller sets otherwise.
        /// </summary>
        private bool selected = true;
        private bool multiselect;
        private Color textcolor = AppColor.ListItemText;

        public SelectChannelData()
        {
            TextColor = AppColor.ListItemText;
        }

        public int Number { get; set; }
        public string Title
        {
            get => title;
            set
            {
                title = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(Title)));
            }
        }
        public bool Selected
        {
            get => selected;
            set
            {
                selected = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(Selected)));
                ValidateTextColor();
            }
        }
        public bool MultiSelect
        {
            get => multiselect;
            set
            {
                multiselect = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(MultiSelect)));
                ValidateTextColor();
            }
        }

        private void ValidateTextColor()
        {
            // The highlight color is used only in single mode: Selected=true with
            // MultiSelect=false gives ListSelectedItemText, while MultiSelect=true gives
            // ListItemText whatever Selected is.
            TextColor = selected && !multiselect ? AppColor.ListSelectedItemText : AppColor.ListItemText;
        }

        public Color TextColor
        {
            get { return textcolor; }
            set
            {
                textcolor = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(TextColor)));
            }
        }
    }

    public class SelectChannelArgs
    {
        public string Title;
        public ObservableCollection<SelectChannelData> Channels;
        /// <summary>
        /// Called from the back button with an OK result; it may be left null.
        /// </summary>
        public EventHandler<PageClosedEventArgs> OnClosed;
        public bool MultiSelect;

        public SelectChannelArgs()
        {
            Title = Localization.Text(IDS.Kanaele, true, "");
            Channels = new ObservableCollection<SelectChannelData>();
        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectChannelPage : ContentPage
    {
        private ProgPageID pageid;
        private SelectChannelArgs data;

        public SelectChannelPage(SelectChannelArgs args)
        {
            this.SetValue(NavigationPage.HasNavigationBarProperty, false);
            InitializeComponent();

            Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);
            BackgroundColor = AppColor.Background;
            listChannels.BackgroundColor = AppColor.Background;

            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            labelHeader.TextColor = AppColor.PageToolbarText;

            pageid = ProgPageID.SelectChannels;
            data = args;
            labelHeader.Text = data.Title;

            // Stays -1 when no item is selected; only the first selected index is kept.
            int selectedindex = -1;
            for (int i=0; i<data.Channels.Count; i++)
            {
                data.Channels[i].MultiSelect = data.MultiSelect;
                if (data.Channels[i].Selected && selectedindex < 0)
                    selectedindex = i;
            }
            listChannels.ItemsSource = data.Channels;
            // The handler is attached only after this assignment, so this initial selection does
            // not run ListChannels_ItemSelected.
            if (!data.MultiSelect && selectedindex >= 0)
                listChannels.SelectedItem = data.Channels[selectedindex];
            listChannels.ItemSelected += ListChannels_ItemSelected;
        }

        private void ListChannels_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!data.MultiSelect)
            {
                for (int i = 0; i < data.Channels.Count; i++)
                {
                    // For tapped index 1 of three items, the flags become false, true, false; in
                    // multi-select mode no flags change here.
                    data.Channels[i].Selected = (i == e.SelectedItemIndex);
                }
            }
        }

        private void BtnBackPressed(object sender, EventArgs e)
        {
            data.OnClosed?.Invoke(this, new PageClosedEventArgs { PageID = pageid, Result = ProgPageResult.OK });
            Navigation.PopModalAsync();
        }
    }
}

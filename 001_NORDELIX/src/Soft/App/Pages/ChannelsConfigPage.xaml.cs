/*
 * Lists the channels of a configurator that are visible to the user and opens an edit page for the
 * tapped channel. EditConfigChannelData wraps each Channel and computes the Title and Detail
 * strings that the list shows, raising PropertyChanged so rows refresh after Update.
 * ChannelsConfigPage builds the collection once in its constructor and acts on taps only while the
 * shared page tracker marks it current. It sets the tracker to the edit page before pushing that
 * page. ChannelEdited restores the tracker and refreshes the tapped row, and the back button
 * reports OK through OnClosed before popping the modal.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using NORDELIX.Cells;
using NORDELIX.DL;
using NORDELIX.DL.Parameterisation;
using NORDELIX.Sys;

namespace NORDELIX.Soft.App.Pages
{
    public class EditConfigChannelData : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with an empty handler so the property setters can raise the event without a null
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };
        public Channel DevChannel;
        private string title;
        private string detail;
        public EditConfigChannelData(Channel devchannel)
        {
            DevChannel = devchannel;
            Update();
        }
        /// <summary>
        /// Recomputes both strings from DevChannel, so call it after the channel is changed for the
        /// bound row to update.
        /// </summary>
        public void Update()
        {
			if (DevChannel == null)
			{
				Title = "?";
				Detail = "-";
				return;
			}

            Title = DevChannel.Number.ToString() + ": " + DevChannel.Text.Name;
            var detail = DevChannel.NameAndUnit();

            // For example, if NameAndUnit returned "Temp [C]" and the name is "Temp", the
            // remainder trims to "[C]" and is then prefixed with the sensor character and a space.
            if (detail.StartsWith(DevChannel.Text.Name))
            {
                detail = detail.Substring(DevChannel.Text.Name.Length);
                detail = detail.Trim();
            }

            detail = DevChannel.Sensorchar.ToString() + " " + detail;
            Detail = detail;
        }
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(Title)));
            }
        }
        public string Detail
        {
            get { return detail; }
            set
            {
                detail = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(Detail)));
            }
        }
    }


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChannelsConfigPage : ContentPage
    {
        private readonly MainControl mctrl;
        private readonly ProgPageID pageid;
        public EventHandler<PageClosedEventArgs> OnClosed;

        public ObservableCollection<EditConfigChannelData> channels;
        private readonly Configurator configurator;
        private EditConfigChannelData selected;

        public ChannelsConfigPage(Configurator config, EventHandler<PageClosedEventArgs> onclosed)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            
            // Adds the app-wide top padding to whatever padding InitializeComponent applied from
            // XAML, so it must run after that call.
            Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);
			BackgroundColor = AppColor.Background;
			mctrl = MainControl.GetInstance();


			listChannels.BackgroundColor = AppColor.Background;
			pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
			labelHeader.TextColor = AppColor.PageToolbarText;
			
			pageid = ProgPageID.ConfigChannels;
            OnClosed = onclosed;


            configurator = config;

            channels = new ObservableCollection<EditConfigChannelData>();

            // Hidden channels are skipped, so list positions need not match configurator indexes.
            for (int i = 0; i < configurator.Channels.Count; i++)
            {
                if(configurator.Channels[i].IsVisibleForUser)
                    channels.Add(new EditConfigChannelData(configurator.Channels[i]));
            }
            listChannels.ItemsSource = channels;
            listChannels.ItemTapped += ListChannels_ItemTapped;
        }

		void BtnBackPressed(object sender, System.EventArgs e)
		{
            OnClosed?.Invoke(this, new PageClosedEventArgs { PageID = pageid, Result = ProgPageResult.OK });
			Navigation.PopModalAsync(true);
		}

		private void ListChannels_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// Taps that arrive while the tracker marks another page current are ignored, such as a
			// second tap before the edit page has opened.
			if (mctrl.Pages.Current == pageid)
			{
                selected = (EditConfigChannelData)e.Item;
				if (selected != null)
				{
					mctrl.Pages.Current = ProgPageID.EditChannel;
					ChannelEditPage nextpage = new ChannelEditPage(configurator, selected.DevChannel, this.ChannelEdited);
					Navigation.PushModalAsync(nextpage, true);
				}
			}
		}
		private void ChannelEdited(object sender, PageClosedEventArgs e)
		{
            mctrl.Pages.Current = pageid;
            // selected still holds the tapped row, so that row is the one refreshed after the
            // edit.
            selected?.Update();
		}
		/// <summary>
		/// Writes the cell's text into the selected channel's name and refreshes the row so the
		/// list shows the new title.
		/// </summary>
		private void ChannelNameChanged(object sender, NordelixCellEventArgs e)
		{
			mctrl.Pages.Current = pageid;
			if (selected != null)
			{
				NordelixCellData s = (NordelixCellData)sender;
				if (s != null)
				{	
					selected.DevChannel.Text.Name = s.TextVal;
                    selected.Update();
				}
				}
			}
		}
}

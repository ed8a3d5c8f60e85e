/*
 * Shows a logger's nameplate as a list of captioned rows on a page, and defines a resizable
 * title/detail tile. The page takes its data from the shared MainControl instance's
 * LoggerManager.NamePlate and fills the list once, from the constructor. Each row is added through
 * a CellNamePlateList wrapper around the XAML list view, with localized captions. Pressing back
 * reports this page's id with an OK result through the callback given to the constructor.
 * OnlineEvalData builds its Grid on first use and sizes its fonts from the requested width and
 * height.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NORDELIX.Cells;
using NORDELIX.Sys;
using NORDELIX.DL;



namespace NORDELIX.Soft.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NamePlatePage : ContentPage
    {
        private MainControl mctrl;
        private ProgPageID pageid;
        private EventHandler<PageClosedEventArgs> onClosed;
        private CellNamePlateList listNamePlate;
        

        public NamePlatePage(EventHandler<PageClosedEventArgs> AOnClosed)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            // Runs after InitializeComponent so padding set in XAML is kept and only the top grows
            // by AppCore.PageTopPadding.
            Padding = new Thickness(Padding.Left, 
                Padding.Top + AppCore.PageTopPadding, 
                Padding.Right, Padding.Bottom);

            mctrl = MainControl.GetInstance();
            BackgroundColor = AppColor.Background;
            listviewNamePlate.BackgroundColor = AppColor.Background;
            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            labelHeader.TextColor = AppColor.PageToolbarText;

            pageid = ProgPageID.NamePlate;
            onClosed = AOnClosed;

            labelHeader.Text = Localization.Text(IDS.Typenschild, true);
            
            // The wrapper must be attached to the list view before ShowNamePlate adds rows, or the
            // rows have nowhere to appear.
            listNamePlate = new CellNamePlateList();
            listNamePlate.InitListView(listviewNamePlate);
            ShowNamePlate();
            }


        // events

        private void BtnBackPressed(object sender, EventArgs e)
        {
            // The page does not navigate away itself; it hands the page id and an OK result to the
            // callback. Nothing happens if the callback is null.
            onClosed?.Invoke(this, new PageClosedEventArgs { PageID = pageid, Result = ProgPageResult.OK});
            }


        // show namplate

        private void ShowNamePlate()
        {
            NamePlate n = mctrl.LoggerManager.NamePlate;
            // Clears earlier rows so that filling the list again does not duplicate entries.
            listNamePlate.Reset();
            listNamePlate.Add(Localization.Text(IDS.Version, true), n.DevLabel);
            listNamePlate.Add(Localization.Text(IDS.Geraetenummer, true), n.SerialNumber);
            
            string s1;
            // The memory row holds two lines, total internal memory and free memory, each behind
            // its localized label.
            string s2 = Localization.Text(IDS.Internal, true) + ": ";
            s2 += NamePlate.MemoryToString(n.DevMemory) + Environment.NewLine;
            s2 += Localization.Text(IDS.Frei, true) + ": ";
            s2 += NamePlate.MemoryToString(n.FreeMemory);
            listNamePlate.Add(Localization.Text(IDS.Speicher, true), s2);

            s2 = n.Battery.StateLabel(BatteryStateMode.Auto, true);
            // The battery, long text and short text rows are skipped only when their value is
            // exactly the empty string.
            if (s2 != "") listNamePlate.Add(Localization.Text(IDS.Batterie, true), s2);
            s2 = n.LongText;
            if (s2 != "") listNamePlate.Add(Localization.Text(IDS.Langtext, true), s2);
            s2 = n.ShortText;
            if (s2 != "") listNamePlate.Add(Localization.Text(IDS.Kurztext, true), s2);
            listNamePlate.Add(Localization.Text(IDS.Sensoren, true), n.Sensors);
            // Both intervals share one row, one per line.
            s2 = n.Interval1.AsString(false);
            s2 += Environment.NewLine;
            s2 += n.Interval2.AsString(false);
            listNamePlate.Add(Localization.Text(IDS.Interval, true), s2);

            // Only loggers whose data comes from the device get a measurement start row and a row
            // for the data still held on the device.
            if(n.ID.Source == LoggerSource.Device)
                {
                s2 = n.DevMeasData.Start.ToString("");
                listNamePlate.Add(Localization.Text(IDS.Messstart, true), s2);
                s1 = Localization.Text(IDS.Messdaten, true) + " (" + Localization.Text(IDS.Geraet, true) + ")";
                // When data is available the value has three lines: first time, last time and
                // record count. Otherwise the row shows "-".
                if (n.DevMeasData.Available)
                    {
                    s2 = n.DevMeasData.From.ToString("");
                    s2 += Environment.NewLine;
                    s2 += n.DevMeasData.Until.ToString("");
                    s2 += Environment.NewLine;
                    s2 += n.DevMeasData.Count.ToString();
                    listNamePlate.Add(s1, s2);
                    }
                else listNamePlate.Add(s1, "-");
                }

            s1 = Localization.Text(IDS.Messdaten, true); 
            // The suffix separates this row from the device-held row above, so it is added only
            // for device loggers.
            if (n.ID.Source == LoggerSource.Device) s1 += " (" + Localization.Text(IDS.ausgelesen, false) + ")";
            if (n.PrgMeasData.Available)
                {
                s2 = n.PrgMeasData.From.ToString("");
                s2 += Environment.NewLine;
                s2 += n.PrgMeasData.Until.ToString("");
                s2 += Environment.NewLine;
                s2 += n.PrgMeasData.Count.ToString();
                }
            else s2 = "-";
            // This row is added for every source, showing "-" when no data is available.
            listNamePlate.Add(s1, s2);
            }
        }



    // online evaluation data

    public class OnlineEvalData : INotifyPropertyChanged
        {
        public int Number { get; set; }
        /// <summary>
        /// Starting from an empty delegate lets the setters call Invoke without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Stay null until the first GetLayout call creates them.
        /// </summary>
        public Grid PlateLayout;
        public Label TitleLabel;
        public Label DetailLabel;
        private string title;
        private string detail;
        private double width;
        private double height;
        private double valheight;
        private bool isVisible = true;

        /// <summary>
        /// The first call builds a two-row grid: the title sits at the bottom of row 0 and the
        /// detail at the top of row 1, so they meet in the middle. Later calls reuse that grid and
        /// only resize it, so center only has an effect on the first call.
        /// </summary>
        public Grid GetLayout(double width, double height, bool center)
            {
            if (PlateLayout == null)
                {
                PlateLayout = new Grid();
                PlateLayout.Padding = new Thickness(2.5, 0);
                PlateLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                PlateLayout.RowDefinitions.Add(new RowDefinition());
                PlateLayout.RowDefinitions.Add(new RowDefinition());

                TitleLabel = new Label { LineHeight = 1};
                TitleLabel.Margin = new Thickness(0, 2.5, 0, 0);
                TitleLabel.VerticalOptions = LayoutOptions.End;
                TitleLabel.TextColor = AppColor.StaticText;
                if (center) TitleLabel.HorizontalOptions = LayoutOptions.Center;
                // These bindings resolve only if the tile's BindingContext is this object; the
                // Title and Detail setters also write the label text directly.
                TitleLabel.SetBinding(Label.TextProperty, "Title");
                PlateLayout.Children.Add(TitleLabel, 0, 0);

                DetailLabel = new Label { LineHeight = 1 };
                DetailLabel.Margin = new Thickness(0, 0, 0, 2.5);
                DetailLabel.VerticalOptions = LayoutOptions.Start;
                DetailLabel.TextColor = AppColor.StaticText;
                if (center) DetailLabel.HorizontalOptions = LayoutOptions.Center;
                DetailLabel.SetBinding(Label.TextProperty, "Detail");
                PlateLayout.Children.Add(DetailLabel, 0, 1);
                }

            PlateLayout.WidthRequest = width;
            PlateLayout.HeightRequest = height;

            // Einheit

            double s = height * 0.4;
            PlateLayout.RowDefinitions[0].Height = s;
            s *= 0.7;
            s = Math.Min(s, (width - 5) / 10);
            TitleLabel.FontSize = s;

            // Wert

            double h = height * 0.6;
            PlateLayout.RowDefinitions[1].Height = h;
            h *= 0.7;
            h = Math.Min(h, (width - 5) / (double)6.5);
            DetailLabel.FontSize = h;

            return PlateLayout;
            }

        public string Title
            {
            get => title;
            set
                {
                title = value;
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Title"));
                // Writes straight to the label once it exists, so the text shows even without a
                // binding context. Any exception from the assignment is swallowed.
                if (TitleLabel != null) { try { TitleLabel.Text = value; } catch { } }
                }
            }

        public string Detail
            {
            get => detail;
            set
                {
                detail = value;
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Detail"));
                if (DetailLabel != null) { try {DetailLabel.Text = value; } catch { } }
                }
            }

        /// <summary>
        /// Width, Height, ValHeight and IsVisible only store their value and raise PropertyChanged;
        /// GetLayout uses its own parameters instead of these.
        /// </summary>
        public double Width
            {
            get => width;
            set
                {
                width = value;
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Width"));
                }
            }

        public double Height
            {
            get => height;
            set
                {
                height = value;
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Height"));
                }
            }

        public double ValHeight
            {
            get => valheight;
            set
                {
                valheight = value;
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs("ValHeight"));
                }
            }

        public bool IsVisible
            {
            get => isVisible;
            set
                {
                isVisible = value;
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs("IsVisible"));
                }
            }
        }


    }

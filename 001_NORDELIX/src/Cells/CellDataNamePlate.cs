/*
 * Keeps a list of title and detail text pairs and shows them in a Xamarin.Forms ListView, one row
 * per pair with a bold title above a plain detail line. CellNamePlateList owns the observable
 * collection. InitListView binds the collection and the row template to a list view. After that,
 * Add and Reset change the visible rows through collection notifications, and the setters on each
 * item update its labels in place.
 */
using System.ComponentModel;

using Xamarin.Forms;

using NORDELIX.Sys;

namespace NORDELIX.Cells
{
    public class CellDataNamePlate : INotifyPropertyChanged
    {
        /// <summary>
        /// Starting with an empty delegate lets the setters raise the event without a null check
        /// while nothing is subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private string title;
        private string detail;

        public CellDataNamePlate(string ATitle, string ADetail)
        {
            Title = ATitle;
            Detail = ADetail;
        }

        public string Title
        {
            get { return (title); }
            // The event is raised on every set, even when the value is unchanged. The name passed
            // here must match the binding path "Title" used in the row template.
            set { title = value; PropertyChanged(this, new PropertyChangedEventArgs("Title")); }
        }
        public string Detail
        {
            get { return (detail); }
            set { detail = value; PropertyChanged(this, new PropertyChangedEventArgs("Detail")); }
        }
    }

    public class CellNamePlateList
    {
        public System.Collections.ObjectModel.ObservableCollection<CellDataNamePlate> Items;

        public CellNamePlateList()
        {
            Items = new System.Collections.ObjectModel.ObservableCollection<CellDataNamePlate>();
        }

        /// <summary>
        /// The factory runs once per row the list view creates, so every row gets its own pair of
        /// labels, bound by property name to that row's item.
        /// </summary>
        public DataTemplate NamePlateDataTemplate()
        {
            return new DataTemplate(() =>
            {
                Label title = new Label() { HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Bold, FontSize = AppCore.DefaultFontSize, TextColor = Soft.App.AppColor.StaticText };
                title.SetBinding(Label.TextProperty, "Title");
                Label detail = new Label() { HorizontalOptions = LayoutOptions.Start, FontSize = AppCore.DefaultFontSize, TextColor = Soft.App.AppColor.StaticText };
                detail.SetBinding(Label.TextProperty, "Detail");
                StackLayout line = new StackLayout { Margin = 5.0 };
                line.Children.Add(title);
                line.Children.Add(detail);

                return new ViewCell { View = line };
            });
        }

        public void InitListView(ListView AListview)
        {
            AListview.IsGroupingEnabled = false;

            AListview.ItemsSource = Items;
            AListview.ItemTemplate = NamePlateDataTemplate();
            // Uneven rows let each row take the height of its content, for example when a long
            // detail wraps onto several lines.
            AListview.HasUnevenRows = true;
        }

        public void Reset()
        {
            Items.Clear();
        }

        /// <summary>
        /// The new item is returned so the caller can change Title or Detail later and have the row
        /// update without rebuilding the list.
        /// </summary>
        public CellDataNamePlate Add(string ATitle, string ADetail)
        {
            CellDataNamePlate dp = new CellDataNamePlate(ATitle, ADetail);

            Items.Add(dp);

            return dp;
        }
    }
}

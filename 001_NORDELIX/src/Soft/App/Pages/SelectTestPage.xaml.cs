/*
 * Shows a modal list of supported tests grouped under category headers, lets the user highlight
 * one, and reports the chosen test ID through a callback. The constructor groups the incoming
 * norms into categories and flattens them into testlist, with one header row per category and one
 * row per test. A template selector draws each row, and its forward button sends the row's ID back
 * to the page. Tapping a row updates the page's selected ID and the highlight flags. The forward
 * button or the back handler then invokes onFinished and pops the modal page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace NORDELIX.Soft.App.Pages
{
    /// <summary>
    /// View model for one list row, either a category header or a test. Changing Selected restyles
    /// the row through three notifying properties.
    /// </summary>
    public class SelectNormData : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with an empty handler, so the event is never null even with no subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private string title;
        private double fontsize;
        private bool selected;
        private FontAttributes itemTextStyle;
        private Color itemTextColor = AppColor.ListItemText;
        private Color itemBackColor = Color.Transparent;
        public SelectNormData()
        { }
        public bool IsCategory { get; set; }
        public int ID { get; set; }
        public string Title
        {
            get => title;
            set
            {
                title = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title)));
            }
        }
        public double FontSize
        {
            get => fontsize;
            set
            {
                fontsize = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FontSize)));
            }
        }
        /// <summary>
        /// Raises no change notification for itself. It only pushes new values into the style, text
        /// colour and background properties, and those notify only when their value actually
        /// differs.
        /// </summary>
        public bool Selected
        {
            get => selected;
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
            get => itemTextColor;
            set
            {
                if (itemTextColor != value)
                {
                    itemTextColor = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ItemTextColor)));
                }
            }
        }
        public Color ItemBackColor
        {
            get => itemBackColor;
            set
            {
                if (itemBackColor != value)
                {
                    itemBackColor = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ItemBackColor)));
                }
            }
        }
        public FontAttributes ItemTextStyle
        {
            get => itemTextStyle;
            set
            {
                if (itemTextStyle != value)
                {
                    itemTextStyle = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ItemTextStyle)));
                }
            }
        }
    }
    /// <summary>
    /// Picks a header or a test row layout per item and forwards clicks on a test row's forward
    /// button as TestSelected events.
    /// </summary>
    class SelectNormTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CategoryTemplate { get; set; }
        public DataTemplate TestTemplate { get; set; }
        /// <summary>
        /// Public delegate field that the page assigns when it creates the selector; clicks are
        /// dropped while it is null.
        /// </summary>
        public EventHandler<TestSelectedEventArgs> TestSelected;
        public SelectNormTemplateSelector()
        {
            CategoryTemplate = new DataTemplate(() =>
            {
                Label label = new Label { TextColor = Color.DarkBlue, HorizontalOptions = LayoutOptions.Center };
                label.SetBinding(Label.TextProperty, "Title");
                label.SetBinding(Label.FontSizeProperty, "FontSize");
                StackLayout stack = new StackLayout();
                stack.Children.Add(label);
                stack.BackgroundColor = Color.Beige;
                return new ViewCell { View = stack };
            });
            TestTemplate = new DataTemplate(() =>
            {
                Grid grid = new Grid();
                // Row height grows with the default font size. For example, a font size of 14
                // gives 2 × 14 + 20 = 48.
                double h = 2.0 * NORDELIX.Sys.AppCore.DefaultFontSize + 20;
                RowDefinition rd1 = new RowDefinition { Height = new GridLength(h) };
                grid.RowDefinitions.Add(rd1);
                ColumnDefinition cd1 = new ColumnDefinition { Width = GridLength.Star };
                // The second column has a fixed width of 52 and holds the forward button. The star
                // column gives the label the rest of the width.
                ColumnDefinition cd2 = new ColumnDefinition { Width = new GridLength(52) };
                grid.ColumnDefinitions.Add(cd1);
                grid.ColumnDefinitions.Add(cd2);

                grid.SetBinding(Grid.BackgroundColorProperty, "ItemBackColor");

                Label label = new Label { TextColor = Color.Black, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(5) };
                label.SetBinding(Label.TextProperty, "Title");
                label.SetBinding(Label.TextColorProperty, "ItemTextColor");
                label.SetBinding(Label.FontSizeProperty, "FontSize");
                label.SetBinding(Label.FontAttributesProperty, "ItemTextStyle");
                grid.Children.Add(label, 0, 0);

                Button btn = new Button { ImageSource = ImageSource.FromFile("Forward32.png"), BackgroundColor = Color.Transparent };
                btn.Clicked += Btn_Clicked;
                // Carries the row's test ID on the button, so the shared click handler can tell
                // which row was pressed.
                btn.SetBinding(Button.CommandParameterProperty, "ID");
                grid.Children.Add(btn, 1, 0);
                return new ViewCell { View = grid };
            });
        }
        /// <summary>
        /// Reads the ID from the button's CommandParameter. If the cast throws, the empty catch
        /// swallows it and no event is raised.
        /// </summary>
        private void Btn_Clicked(object sender, EventArgs e)
        {
            try
            {
                int ip = (int)((Button)sender).CommandParameter;
                TestSelected?.Invoke(this, new TestSelectedEventArgs { ID = ip });
            }
            catch
            { }
        }
        /// <summary>
        /// Expects every item to be a SelectNormData, because the cast throws on anything else.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var sel = (SelectNormData)item;
            if (sel.IsCategory) return CategoryTemplate;
            else
                return TestTemplate;
        }
    }
    public class TestSelectedEventArgs: EventArgs
    {
        public int ID;
    }
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectTestPage : ContentPage
    {
        /// <summary>
        /// Flat list bound to the ListView: header rows and test rows in display order.
        /// </summary>
        ObservableCollection<SelectNormData> testlist;
        /// <summary>
        /// ID of the currently chosen test. It starts as the caller's current value and is what the
        /// back handler reports.
        /// </summary>
        int selected;
        EventHandler<TestSelectedEventArgs> onFinished = null;

        /// <summary>
        /// supported gives the tests to offer, current is the test ID to preselect, and onclose
        /// receives the final choice.
        /// </summary>
        public SelectTestPage(List<DORREVAN.Norminfo> supported, int current, EventHandler<TestSelectedEventArgs> onclose)
        {
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Keeps the XAML padding and adds the app-wide top offset only to the top edge.
            Padding = new Thickness(Padding.Left,
                                    Padding.Top + Sys.AppCore.PageTopPadding,
                                    Padding.Right,
                                    Padding.Bottom);
            BackgroundColor = AppColor.Background;
            viewSelection.BackgroundColor= AppColor.Background;
            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            labelHeader.TextColor = AppColor.PageToolbarText;
            onFinished = onclose;
            labelHeader.Text = Localization.Text(IDS.Pruefvorschrift);

            // Seeded collections fix the order of the known categories: Deaktiviert first, then
            // G469, then W_400_2. Categories found later are added after these.
            List<DORREVAN.NormCollection> cats = new List<DORREVAN.NormCollection>
            {
                new DORREVAN.NormCollection(DORREVAN.Category.Deaktiviert) { Titel = "" },
                new DORREVAN.NormCollection(DORREVAN.Category.G469) { Titel = DORREVAN.Core.Kategorietitel(DORREVAN.Category.G469) },
                new DORREVAN.NormCollection(DORREVAN.Category.W_400_2) { Titel = DORREVAN.Core.Kategorietitel(DORREVAN.Category.W_400_2) },
            };
            foreach (var ni in supported)
            {
                DORREVAN.NormCollection cat = null;
                // Linear search for the collection whose category matches this norm.
                for (int i = 0; i < cats.Count; ++i)
                {
                    if (cats[i].Kategorie == ni.Kategorie)
                    {
                        cat = cats[i];
                        break;
                    }
                }
                if (cat == null)
                {
                    cat = new DORREVAN.NormCollection(ni.Kategorie) { Titel = ni.Kategorietitel };
                    // A new category other than Deaktiviert goes in front of a Deaktiviert
                    // collection when that is last; otherwise it is appended.
                    if (ni.Kategorie != DORREVAN.Category.Deaktiviert && cats[cats.Count - 1].Kategorie == DORREVAN.Category.Deaktiviert)
                        cats.Insert(cats.Count - 1, cat);
                    else
                        cats.Add(cat);
                }
                // Norms keep the order in which they appear in supported.
                cat.Normen.Add(ni);
            }
            testlist = new ObservableCollection<SelectNormData>();
            foreach (var ca in cats)
            {
                // Empty categories produce no rows at all. Because of this, every header row is
                // directly followed by at least one test row, which TestSelected relies on.
                if (ca.Normen.Count > 0)
                {
                    SelectNormData snd;
                    // Deaktiviert tests get no header, so they appear at the top of the list
                    // without a title row.
                    if (ca.Kategorie != DORREVAN.Category.Deaktiviert)
                    {
                        // A header's ID is the numeric category value and may equal some test ID.
                        // This is why every ID comparison below also checks IsCategory.
                        snd = new SelectNormData { ID = (int)ca.Kategorie, IsCategory = true, Title = ca.Titel, FontSize = Sys.AppCore.DefaultFontSize };
                        testlist.Add(snd);
                    }
                    foreach (var ni in ca.Normen)
                    {
                        snd = new SelectNormData { ID = ni.ID, IsCategory = false, Title = ni.Kurztitel, FontSize = Sys.AppCore.DefaultFontSize };
                        testlist.Add(snd);
                    }
                }
            }
            viewSelection.HasUnevenRows = true;
            viewSelection.ItemTemplate = new SelectNormTemplateSelector { TestSelected = BtnTestSelected };
            viewSelection.ItemsSource = testlist;
            // The handler is attached before SelectedItem is set below. Setting the initial
            // selection therefore runs TestSelected and applies the highlight straight away.
            viewSelection.ItemSelected += TestSelected;
            // Set even if current matches no row, so backing out returns the caller's value
            // unchanged.
            this.selected = current;
            // Only test rows are matched, so a header that shares the numeric ID is never
            // preselected.
            for (int i = 0; i < testlist.Count; ++i)
            {
                if (!testlist[i].IsCategory)
                {
                    if (testlist[i].ID == current)
                    {
                        viewSelection.SelectedItem = testlist[i];
                        break;
                    }
                }
            }
        }
        protected override void OnAppearing()
        {
            // Waits 500 ms on a pool thread, then centres the selected row. The scroll runs on the
            // main thread because it touches the ListView.
            Task.Run(() =>
            {
                Task.Delay(500).Wait();
                if (MainThread.IsMainThread)
                    viewSelection.ScrollTo(viewSelection.SelectedItem, ScrollToPosition.Center, false);
                else MainThread.BeginInvokeOnMainThread(() => { viewSelection.ScrollTo(viewSelection.SelectedItem, ScrollToPosition.Center, false); });
            });
        }
        private void TestSelected(object sender, SelectedItemChangedEventArgs e)
        {
            viewSelection.ScrollTo(viewSelection.SelectedItem, ScrollToPosition.Center, false);
            var item = (SelectNormData)e.SelectedItem;
            // A tapped header passes the selection to the row after it. For example, a header at
            // index 3 selects index 4, which raises ItemSelected again for that test row.
            if (item.IsCategory)
            {
                viewSelection.SelectedItem = testlist[e.SelectedItemIndex + 1];
                return;
            }
            // Records the choice without closing the page. Only the forward button or back handler
            // reports it.
            selected = item.ID;
            for (int i = 0; i < testlist.Count; ++i)
                testlist[i].Selected = (!testlist[i].IsCategory && testlist[i].ID == item.ID);
        }
        /// <summary>
        /// The forward button commits the clicked row's ID even if it differs from the highlighted
        /// row. It runs the callback before closing the modal page.
        /// </summary>
        private void BtnTestSelected(object sender, TestSelectedEventArgs e)
        {
            selected = e.ID;
            onFinished?.Invoke(this, e);
            Navigation.PopModalAsync(true);
        }
        private void BtnBackPressed(object sender, EventArgs e)
        {
            // Reports the last highlighted test, or the initial current value if nothing was
            // tapped.
            onFinished?.Invoke(this, new TestSelectedEventArgs { ID = selected });
            Navigation.PopModalAsync(true);
        }
    }
}

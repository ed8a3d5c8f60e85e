/*
 * Keeps a log of text messages, each typed as title, state or error, and shows them in a ListView.
 * Setting an item's type derives its look: errors turn red, other types black, and titles bold.
 * The row template binds text, colour and font style by property name. By default each new message
 * is inserted at the top, so the newest is shown first, and GetNewestCell reads from whichever end
 * the current Reversed flag points to.
 */
using System.ComponentModel;

using Xamarin.Forms;

using NORDELIX.Sys;
using System;
using System.Collections.ObjectModel;

namespace NORDELIX.Cells
{
    public class NordelixCellDataState : INotifyPropertyChanged
    {
        /// <summary>
        /// The empty delegate lets the setters raise the event while nothing is subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private DisplayMessageType type;
        private string text;
        private Color color;
        private FontAttributes style;

        public NordelixCellDataState(string AText, DisplayMessageType AType)
        {
            Type = AType;
            Text = AText;
        }

        /// <summary>
        /// The setter raises no "Type" change of its own. It reaches the view only through Color
        /// and Style. Style is only ever set to Bold here, so other types keep the style the item
        /// already has, which for a new item is the default FontAttributes.None.
        /// </summary>
        public DisplayMessageType Type
        {
            get { return type; }
            set
            {
                type = value;
                if (type == DisplayMessageType.Error)
                {
                    Color = Color.Red;
                }
                else
                {
                    Color = Color.Black;
                }
                if (type == DisplayMessageType.Title)
                {
                    Style = FontAttributes.Bold;
                }
            }
        }

        public string Text
        {
            get { return text; }
            set { text = value; PropertyChanged(this, new PropertyChangedEventArgs("Text")); }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; PropertyChanged(this, new PropertyChangedEventArgs("Color")); }
        }

        public FontAttributes Style
        {
            get { return style; }
            set { style = value; PropertyChanged(this, new PropertyChangedEventArgs("Style")); }
        }
    }

    public class NordelixCellStateList
    {
        public ObservableCollection<NordelixCellDataState> Items;

        /// <summary>
        /// By default messages are centred and added newest-first.
        /// </summary>
        public NordelixCellStateList()
        {
            Items = new ObservableCollection<NordelixCellDataState>();
            TextAlign = LayoutOptions.Center;
            Reversed = true;
        }

        public LayoutOptions TextAlign { get; set; }

        public bool Reversed { get; set; }
        /// <summary>
        /// TextAlign is read each time the factory builds a row, so a change to it affects only
        /// rows created afterwards.
        /// </summary>
        public DataTemplate StateDataTemplate()
        {
            return new DataTemplate(() =>
            {
                Label message = new Label()
                {
                    FontSize = Sys.AppCore.DefaultFontSize,
                    HorizontalOptions = TextAlign
                };
                message.SetBinding(Label.TextProperty, "Text");
                message.SetBinding(Label.TextColorProperty, "Color");
                message.SetBinding(Label.FontAttributesProperty, "Style");

                StackLayout line = new StackLayout { Padding = 5.0 };
                line.Children.Add(message);

                return new ViewCell { View = line };
            });
        }

        /// <summary>
        /// With the default false, rows have a fixed height even when a message would need more
        /// than one line.
        /// </summary>
        public void InitListView(ListView AListview, bool AHasUnevenRows = false)
        {
            AListview.IsGroupingEnabled = false;

            AListview.ItemsSource = Items;
            AListview.ItemTemplate = StateDataTemplate();
            AListview.HasUnevenRows = AHasUnevenRows;
        }

        public void Reset()
        {
            Items.Clear();
        }

        /// <summary>
        /// With Reversed set, adding A and then B gives the order [B, A], so the latest message
        /// sits at index 0. Otherwise the order is [A, B].
        /// </summary>
        public NordelixCellDataState AddMessage(string AText, DisplayMessageType AType)
        {
            NordelixCellDataState state = new NordelixCellDataState(AText, AType);
            if (Reversed)
            {
                Items.Insert(0, state);
            }
            else
            {
                Items.Add(state);
            }
            return state;
        }

        public NordelixCellDataState AddTitleMessage(string AText)
        {
            return AddMessage(AText, DisplayMessageType.Title);
        }

        public NordelixCellDataState AddStateMessage(string AText)
        {
            return AddMessage(AText, DisplayMessageType.State);
        }

        public NordelixCellDataState AddErrorMessage(string AText)
        {
            return AddMessage(AText, DisplayMessageType.Error);
        }

        /// <summary>
        /// Returns null on an empty list. The index is chosen from the current Reversed value, so
        /// items added under a different setting are not tracked separately.
        /// </summary>
        public NordelixCellDataState GetNewestCell()
        {
            if (Items.Count > 0)
            {
                if (!Reversed)
                {
                    return Items[Items.Count - 1];
                }
                return Items[0];
            }
            return null;
        }
    }
}

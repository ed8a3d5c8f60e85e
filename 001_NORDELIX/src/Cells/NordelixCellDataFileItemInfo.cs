/*
 * Wraps file-system entries (FileItemInfo) as bindable rows and feeds them to a Xamarin.Forms
 * ListView, either flat or split into a directory group and a file group.
 * NordelixCellFileItemInfoGroupedList builds both groups in its constructor and holds both the
 * group collection and the flat collection. InitListView picks one of them as ItemsSource
 * according to the Grouped flag fixed at construction. Add routes each new entry into the matching
 * group, or into the flat list with directories kept ahead of files, and Clear empties both. Rows
 * and group headers are built in code by two DataTemplate factories that bind to Symbol, Title and
 * LongName by property name.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using System.ComponentModel;
using System.Collections.ObjectModel;
using NORDELIX.Soft.App;
using NORDELIX.Params;
using NORDELIX.Sys;
using SkiaSharp;

namespace NORDELIX.Cells
{
    //data
    public class NordelixCellDataFileItemInfo : INotifyPropertyChanged
    {
        //Events
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        //File Infos
        public FileItemInfo Info;

        //Properties an Title
        private String title;
        /// <summary>
        /// Title and Symbol are copied from the item once, here; nothing in this class refreshes
        /// them if the FileItemInfo changes later.
        /// </summary>
        public NordelixCellDataFileItemInfo(FileItemInfo AItem)
        {
            Info = AItem;
            Title = AItem.DisplayName;
            Symbol = AItem.Symbol;
        }

        //Properties

        public String Title
        {
            get { return title; }
            set
            {
                title = value;
                // PropertyChanged starts with an empty delegate, so it can be invoked without a
                // null check.
                PropertyChanged(this, new PropertyChangedEventArgs("Title"));
            }
        }
        private String symbol;
        public String Symbol
        {
            get { return symbol; }
            set
            {
                symbol = value;
                // The event name must match the "Symbol" binding path used for the image in
                // ItemDataTemplate, or the row image will not update.
                PropertyChanged(this, new PropertyChangedEventArgs("Symbol"));
            }
        }
    }

    /// <summary>
    /// Add routes an entry to the group whose Kind equals the entry's kind. The names raise through
    /// ObservableCollection's protected OnPropertyChanged so that ListView header bindings follow
    /// changes.
    /// </summary>
    public class NordelixCellDataFileItemInfoGroup : ObservableCollection<NordelixCellDataFileItemInfo>
    {
        public FileItemKind Kind { get; set; }

        private String longname;
        public String LongName
        {
            get { return longname; }
            set
            {
                longname = value;
                OnPropertyChanged(new PropertyChangedEventArgs("LongName"));
            }
        }

        private String shortname;
        public String ShortName
        {
            get { return shortname; }
            set
            {
                shortname = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ShortName"));
            }
        }
    }

    public class NordelixCellFileItemInfoGroupedList
    {
        public ObservableCollection<NordelixCellDataFileItemInfoGroup> Groups;
        public ObservableCollection<NordelixCellDataFileItemInfo> Items;
        public Boolean Grouped;

        /// <summary>
        /// Both groups are created even when Grouped is false, in the order Directory then File,
        /// which is also the order their headers appear.
        /// </summary>
        public NordelixCellFileItemInfoGroupedList(bool grouped = false)
        {
            Grouped = grouped;
            Groups = new ObservableCollection<NordelixCellDataFileItemInfoGroup>();
            Items = new ObservableCollection<NordelixCellDataFileItemInfo>();

            NordelixCellDataFileItemInfoGroup g1 = new NordelixCellDataFileItemInfoGroup();
            g1.Kind = FileItemKind.Directory;
            g1.LongName = Localization.Text(IDS.Ordner, true, "");
            // The short name is the first three characters of the localized text, used for the
            // ListView jump index. For example, a seven-character name yields its first three
            // characters, while a two-character name is used whole.
            g1.ShortName = (g1.LongName.Length >= 3) ? g1.LongName.Substring(0, 3) : g1.LongName;
            Groups.Add(g1);

            NordelixCellDataFileItemInfoGroup g2 = new NordelixCellDataFileItemInfoGroup();
            g2.Kind = FileItemKind.File;
            g2.LongName = Localization.Text(IDS.Dateien, true, "");
            g2.ShortName = (g2.LongName.Length >= 3) ? g2.LongName.Substring(0, 3) : g2.LongName;
            Groups.Add(g2);
        }

        /// <summary>
        /// Only the contents of each group are removed; the two groups themselves stay, so a later
        /// Add still finds its target group.
        /// </summary>
        public void Clear()
        {
            foreach (NordelixCellDataFileItemInfoGroup g in Groups)
            {
                g.Clear();
            }
            Items.Clear();
        }

        /// <summary>
        /// Each cell gets a fresh Grid with an auto-width column for the symbol and a star column
        /// so the title takes the remaining width.
        /// </summary>
        public DataTemplate ItemDataTemplate()
        {
            return new DataTemplate(() =>
            {
                Grid fview = new Grid();
                fview.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                fview.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                fview.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });

                Image ImgFileItemSymbol = new Image();
                ImgFileItemSymbol.SetBinding(Image.SourceProperty, "Symbol");
                fview.Children.Add(ImgFileItemSymbol, 0, 0);

                Label LblFileItemTitle = new Label()
                {
                    FontSize = AppCore.DefaultFontSize, FontAttributes = FontAttributes.None, TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                LblFileItemTitle.SetBinding(Label.TextProperty, "Title");
                fview.Children.Add(LblFileItemTitle, 1, 0);

                return new ViewCell { View = fview };
            });
        }

        /// <summary>
        /// The 1-unit-high rectangle with a black background under the label serves as the
        /// separator under each group header.
        /// </summary>
        public DataTemplate GroupDataTemplate()
        {
            return new DataTemplate(() =>
            {
                StackLayout panel = new StackLayout();
                panel.Padding = 0;

                // Cambiar color de fondo
                panel.BackgroundColor = AppColor.PageToolbar;

                // Etiqueta para el LongName (texto en azul)
                Label l = new Label()
                {
                    FontSize = AppCore.DefaultFontSize, FontAttributes = FontAttributes.None, TextColor = Color.Blue,
                    VerticalOptions = LayoutOptions.Center
                };
                l.SetBinding(Label.TextProperty, "LongName");
                panel.Children.Add(l);

                // Línea horizontal negra (línea delgada)
                Xamarin.Forms.Shapes.Rectangle line = new Xamarin.Forms.Shapes.Rectangle();
                line.HeightRequest = 1;
                line.BackgroundColor = Color.Black;  // Línea negra
                panel.Children.Add(line);

                return new ViewCell { View = panel };
            });
        }

        /// <summary>
        /// Each call subscribes AOnTapped to ItemTapped again, so calling this twice on one
        /// ListView fires the handler twice per tap. Changing Grouped afterwards does not rebind
        /// the source.
        /// </summary>
        public void InitListView(ListView AListview, EventHandler<ItemTappedEventArgs> AOnTapped)
        {
            if(Grouped)
            {
                AListview.IsGroupingEnabled = true;
                AListview.GroupDisplayBinding = new Binding("LongName");
                AListview.GroupShortNameBinding = new Binding("ShortName");
                AListview.GroupHeaderTemplate = GroupDataTemplate();
                AListview.ItemsSource = Groups;
            }
            else
            {
                AListview.IsGroupingEnabled = false;
                AListview.ItemsSource = Items;
            }
            AListview.ItemTemplate = ItemDataTemplate();
            AListview.ItemTapped += AOnTapped;
            AListview.HasUnevenRows = true;
        }

        /// <summary>
        /// In grouped mode the entry goes into the first group with a matching Kind. In flat mode
        /// directories are inserted before the first non-directory entry, and everything else is
        /// appended.
        /// </summary>
        public NordelixCellDataFileItemInfo Add(FileItemInfo item)
        {
            if (Grouped)
            {
                foreach (NordelixCellDataFileItemInfoGroup g in Groups)
                {
                    if (g.Kind == item.Kind)
                    {
                        NordelixCellDataFileItemInfo newItem = new NordelixCellDataFileItemInfo(item);
                        g.Add(newItem);
                        return newItem;
                    }
                }
            }
            else
            {
                NordelixCellDataFileItemInfo newItem = new NordelixCellDataFileItemInfo(item);

                // Example: with Items = [DirA, File1, File2], adding DirB inserts it at index 1,
                // giving [DirA, DirB, File1, File2]. Directories keep insertion order; nothing
                // sorts them.
                if (item.Kind == FileItemKind.Directory)
                {
                    // Insert before first file
                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (Items[i].Info.Kind != item.Kind)
                        {
                            Items.Insert(i, newItem);
                            return newItem;
                        }
                    }

                    // No file found, append
                    Items.Add(newItem);
                    return newItem;
                }
                else
                {
                    // Files always appended
                    Items.Add(newItem);
                    return newItem;
                }
            }
            // Reached only in grouped mode when no group's Kind matches the item, in which case
            // nothing is added.
            return null;
        }
    }

}

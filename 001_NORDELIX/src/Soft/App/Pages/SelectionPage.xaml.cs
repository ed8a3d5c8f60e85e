/*
 * Provides a full-screen list picker: the caller passes a list of SelectionItemData, an initial
 * index and a callback, and the page shows that same list with one of two cell layouts chosen by
 * the mode flags. Selecting or tapping a row goes through ChangeSelectedIndex, which sets each
 * item's Selected flag. Those flags update bound colors through PropertyChanged and decide whether
 * the continue button is shown. Continue and cancel either close the modal page, when no callback
 * was given, or report the chosen item and index to the callback, which then decides what happens
 * to the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORDELIX.Soft.App.Pages
{

  /// <summary>
  /// Row model whose color and font properties raise PropertyChanged so the cell bindings restyle a
  /// row when its selection changes; Title and Detail do not notify, so they are meant to be set
  /// before display.
  /// </summary>
  public class SelectionItemData : INotifyPropertyChanged
  {
    public string Title { get; set; }
    public string Detail { get; set; }
    /// <summary>
    /// Caller payload carried with the row; the page only passes it along inside the item returned
    /// to the callback.
    /// </summary>
    public Object Data;
    /// <summary>
    /// Starts with an empty delegate, so the setters can raise the event without checking for null.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = delegate { };

    private bool selected;
    private Color itemTextColor = AppColor.ListItemText;
    private Color itemBackColor = AppColor.Background;
    private FontAttributes titleTextStyle = FontAttributes.Bold;
    private FontAttributes detailTextStyle = FontAttributes.None;

    public SelectionItemData()
    {
      Title = "";
      Detail = "";
      Data = null;
    }

    /// <summary>
    /// Raises no event of its own; the change reaches the UI through the two color setters it
    /// calls.
    /// </summary>
    public bool Selected
    {
      get
      {
        return selected;
      }
      set
      {
        if (selected != value)
        {
          selected = value;
          ItemTextColor = selected ? AppColor.ListSelectedItemText : AppColor.ListItemText;
          ItemBackColor = selected ? AppColor.ListSelectedItemBack : AppColor.Background;
        }
      }
    }

    public Color ItemTextColor
    {
      get
      {
        return itemTextColor;
      }
      set
      {
        if (itemTextColor != value)
        {
          itemTextColor = value;
          PropertyChanged(this, new PropertyChangedEventArgs("ItemTextColor"));
        }
      }
    }

    public Color ItemBackColor
    {
      get
      {
        return itemBackColor;
      }
      set
      {
        if (itemBackColor != value)
        {
          itemBackColor = value;
          PropertyChanged(this, new PropertyChangedEventArgs("ItemBackColor"));
        }
      }
    }

    public FontAttributes TitleTextStyle
    {
      get
      {
        return titleTextStyle;
      }
      set
      {
        if (titleTextStyle != value)
        {
          titleTextStyle = value;
          PropertyChanged(this, new PropertyChangedEventArgs("TitleTextStyle"));
        }
      }
    }

    public FontAttributes DetailTextStyle
    {
      get
      {
        return detailTextStyle;
      }
      set
      {
        if (detailTextStyle != value)
        {
          detailTextStyle = value;
          PropertyChanged(this, new PropertyChangedEventArgs("DetailTextStyle"));
        }
      }
    }
  }

  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SelectionPage : ContentPage
  {
    private readonly List<SelectionItemData> listdata;
    private int selectedindex;

    private readonly EventHandler<SelectedItemChangedEventArgs> onfinished;

    SelectionPageMode _mode;

    /// <summary>
    /// The list is shown by reference, so the Selected flags set here are visible on the caller's
    /// items afterwards.
    /// </summary>
    public SelectionPage(String title, SelectionPageMode mode, List<SelectionItemData> selection, int selected, EventHandler<SelectedItemChangedEventArgs> onFinished)
    {
      NavigationPage.SetHasNavigationBar(this, false);
      InitializeComponent();
      // Adds the app-wide top padding to whatever padding the XAML set.
      Padding = new Thickness(Padding.Left, Padding.Top + NORDELIX.Sys.AppCore.PageTopPadding, Padding.Right, Padding.Bottom);
      BackgroundColor = AppColor.Background;

      PageHeader.BackgroundColor = AppColor.PageToolbar;
      HeaderLabel.TextColor = AppColor.PageToolbarText;
      HeaderLabel.Text = title;

      ListViewSelection.BackgroundColor = AppColor.Background;
        
      _mode = mode;

      listdata = selection;
      ListViewSelection.ItemsSource = listdata;
      ListViewSelection.ItemTemplate = _mode.HasFlag(SelectionPageMode.SimpleList) ? SimpleListItemTemplate() : SelectionItemTemplate();
      ListViewSelection.HasUnevenRows = true;

      // Handlers are attached before the initial item is assigned below.
      ListViewSelection.ItemSelected += OnSelectListItem;
      ListViewSelection.ItemTapped += OnSelectListItemTapped;

      // An out-of-range index, for example 5 in a list of 3, leaves no item selected.
      if (selected >= 0 && selected < listdata.Count)
      {
        ListViewSelection.SelectedItem = listdata[selected];
      }
      ListViewSelection.ScrollTo(ListViewSelection.SelectedItem, ScrollToPosition.Center, false);
      selectedindex = selected;

      // Called before the callback is stored; it only toggles the button.
      CheckContinue();

      onfinished = onFinished;
    }

    /// <summary>
    /// Two-line cell: the title and detail labels and their container all bind to the row's style
    /// properties, so a change of Selected restyles the whole cell.
    /// </summary>
    private DataTemplate SelectionItemTemplate() => new DataTemplate(() =>
    {
      Label titlelabel = new Label
      {
        FontAttributes = FontAttributes.Bold,
        TextColor = AppColor.ListItemTitle,
        FontSize = NORDELIX.Sys.AppCore.DefaultFontSize
      };
      titlelabel.MinimumHeightRequest = NORDELIX.Sys.AppCore.DefaultFontSize;
      titlelabel.SetBinding(Label.TextProperty, "Title");
      titlelabel.SetBinding(Label.TextColorProperty, "ItemTextColor");
      titlelabel.SetBinding(Label.FontAttributesProperty, "TitleTextStyle");
      titlelabel.SetBinding(Label.BackgroundProperty, "ItemBackColor");

      Label detaillabel = new Label
      {
        TextColor = AppColor.ListItemText,
        FontSize = NORDELIX.Sys.AppCore.DefaultFontSize
      };
      detaillabel.MinimumHeightRequest = NORDELIX.Sys.AppCore.DefaultFontSize;
      detaillabel.SetBinding(Label.TextProperty, "Detail");
      detaillabel.SetBinding(Label.TextColorProperty, "ItemTextColor");
      detaillabel.SetBinding(Label.FontAttributesProperty, "DetailTextStyle");
      detaillabel.SetBinding(Label.BackgroundProperty, "ItemBackColor");

      StackLayout stack = new StackLayout
      {
        Padding = new Thickness(5, 5, 5, 10),
        BackgroundColor = AppColor.Background
      };
      stack.SetBinding(StackLayout.BackgroundProperty, "ItemBackColor");
      stack.Children.Add(titlelabel);
      stack.Children.Add(detaillabel);

      return new ViewCell
      {
        View = stack
      };
    });

    /// <summary>
    /// Single-line cell that shows only the title, used when the SimpleList flag is set.
    /// </summary>
    private DataTemplate SimpleListItemTemplate() => new DataTemplate(() =>
    {
      Label titlelabel = new Label
      {
        FontAttributes = FontAttributes.Bold,
        TextColor = AppColor.ListItemTitle,
        FontSize = NORDELIX.Sys.AppCore.DefaultFontSize
      };
      titlelabel.MinimumHeightRequest = NORDELIX.Sys.AppCore.DefaultFontSize;
      titlelabel.SetBinding(Label.TextProperty, "Title");
      titlelabel.SetBinding(Label.TextColorProperty, "ItemTextColor");
      titlelabel.SetBinding(Label.FontAttributesProperty, "DetailTextStyle");
      titlelabel.SetBinding(Label.BackgroundProperty, "ItemBackColor");

      StackLayout stack = new StackLayout
      {
        Padding = 5,
        BackgroundColor = AppColor.Background
      };
      stack.SetBinding(StackLayout.BackgroundProperty, "ItemBackColor");
      stack.Children.Add(titlelabel);

      return new ViewCell
      {
        View = stack
      };
    });


    /// <summary>
    /// Marks exactly the item at index as selected and clears every other item; with index 2 in a
    /// list of four, items 0, 1 and 3 become false. An index of -1 clears all items and hides the
    /// continue button.
    /// </summary>
    private void ChangeSelectedIndex(int index)
    {
      selectedindex = index;
      for (int i = 0; i < listdata.Count; i++)
      {
        listdata[i].Selected = i == selectedindex;
      }
      CheckContinue();
    }

    private void OnSelectListItem(object sender, SelectedItemChangedEventArgs e)
    {
      ChangeSelectedIndex(e.SelectedItemIndex);
    }

    /// <summary>
    /// Tapping also runs the selection update, so a second tap on an already selected row still
    /// reaches the continue logic.
    /// </summary>
    private void OnSelectListItemTapped(object sender, ItemTappedEventArgs e)
    {
      ChangeSelectedIndex(e.ItemIndex);

      // With ContinueOnTap, a tap that leaves a valid index finishes at once, as if continue had
      // been pressed.
      if (_mode.HasFlag(SelectionPageMode.ContinueOnTap))
      {
        if (selectedindex >= 0)
        {
          this.BtnContinuePressed(null, null);
        }
      }
    }

    private void CheckContinue()
    {
      BtnContinue.IsVisible = selectedindex >= 0;
    }

    /// <summary>
    /// The sender and event arguments are never read, which is why the tap handler can pass nulls.
    /// </summary>
    private void BtnContinuePressed(object sender, EventArgs e)
    {

      if (onfinished == null)
      {
        // Without a callback the page closes itself; with one, the page stays open and closing it
        // is left to the callback.
        Navigation.PopModalAsync(true);
      }
      else
      {
        if (ListViewSelection.SelectedItem == null)
        {
          // Reports the same null item and index -1 that cancel sends.
          onfinished.Invoke(null, new SelectedItemChangedEventArgs(null, -1));
        }
        else
        {
          onfinished.Invoke(null, new SelectedItemChangedEventArgs(ListViewSelection.SelectedItem, selectedindex));
        }
      }
    }

    void BtnCancelPressed(object sender, EventArgs e)
    {
      if (onfinished == null)
      {
        Navigation.PopModalAsync(true);
      }
      else
      {
        // The callback receives the same null item and index -1 as an empty continue, so these
        // arguments alone do not tell cancel apart from continuing with nothing selected.
        onfinished.Invoke(null, new SelectedItemChangedEventArgs(null, -1));
      }
    }
  }
}

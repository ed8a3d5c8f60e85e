using System.Collections;
using Xamarin.Forms;

namespace NORDELIX.Cells
{
    /// <summary>
    /// FlexLayout that builds one child per item of ItemsSource from ItemTemplate; each child gets
    /// its item as BindingContext.
    /// </summary>
    public class ExtendedFlexLayout : FlexLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableLayout.ItemsSourceProperty;
        public static readonly BindableProperty ItemTemplateProperty = BindableLayout.ItemTemplateProperty;

        public IEnumerable ItemsSource
        {
            get { return BindableLayout.GetItemsSource(this); }
            set { BindableLayout.SetItemsSource(this, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return BindableLayout.GetItemTemplate(this); }
            set { BindableLayout.SetItemTemplate(this, value); }
        }
    }
}

/*
 * Supplies the same cell template for every row, whatever the item. The cell is a one-row grid: a
 * transparent image button in a fixed 52-unit first column, bound to the row's Symbol and
 * ButtonCommand, and a star column holding the bold Title and Detail labels. Bindings use property
 * names, so the bound items need Symbol, ButtonCommand, Title and Detail properties.
 */
using Xamarin.Forms;
using NORDELIX.Sys;

namespace NORDELIX.Cells
{
	/// <summary>
	/// Nordelix cell data bluetooth info template selector.
	/// </summary>
    public class NordelixCellDataBluetoothInfoTemplateSelector : DataTemplateSelector
    {
		public DataTemplate BluetoothInfoTemplate;

		public NordelixCellDataBluetoothInfoTemplateSelector()
            : base()
        {
            // The template is built once in the constructor and reused for every item.
            BluetoothInfoTemplate = new DataTemplate(() =>
            {
                //Creating the label
                var image = new Button()
                {
                    BackgroundColor = Color.Transparent,
                };
                image.SetBinding(Button.ImageSourceProperty, "Symbol");
                image.SetBinding(Button.CommandProperty, "ButtonCommand");
                var labelTitle = new Label()
                {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black,
                    FontSize = AppCore.DefaultFontSize,
                };
                labelTitle.SetBinding(Label.TextProperty, "Title");
                var labelDetail = new Label()
                {
                    TextColor = Color.Black,
                    FontSize = AppCore.DefaultFontSize
                };
                labelDetail.SetBinding(Label.TextProperty, "Detail");


                //design the view with a stack layout
                var vsl = new StackLayout() { };
                vsl.Padding = 5;
                vsl.Children.Add(labelTitle);
                vsl.Children.Add(labelDetail);

                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The fixed 52-unit column holds the button image, and the star column takes all
                // remaining width for the text.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 52 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.Children.Add(image, 0, 0);
                grid.Children.Add(vsl, 1, 0);

                // The grid with the button and the text stack becomes the cell view.
                return new ViewCell
                {
                    View = grid
                };
            });
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // No choice is made from the item or container; every item gets the same template.
            return BluetoothInfoTemplate;
        }



    }

}

/*
 * Takes a snapshot of the main display's metrics when an instance is constructed, and holds static
 * category-shape flags and a list-selection text style.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NORDELIX.Soft.App;

public class AppDesign
{
    public DisplayInfo Display;
    public static bool CategoryTopShape = false;
    public static bool CategoryBottomShape = false;
    public static FontAttributes ListSelectedItemTextStyle;

    public AppDesign()
    {
        this.Display = DeviceDisplay.MainDisplayInfo;
    }
}

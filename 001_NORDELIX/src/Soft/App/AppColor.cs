/*
 * Keeps the app's colour scheme in public static mutable Color fields that other code reads
 * directly. The field initializers give the starting scheme, and each of the three preset methods
 * overwrites most fields in place with another scheme. Nothing here raises a change notification,
 * so only code that reads a field after a preset call sees the new colour. Any value copied
 * earlier keeps the old colour. Presets can be called in any order and repeatedly, since each one
 * only assigns.
 */
using Xamarin.Forms;

namespace NORDELIX.Soft.App;

public static class AppColor
{
    /// <summary>
    /// FromHex with a six-digit string gives an opaque RGB colour. Named values such as LightGray
    /// come from the Color struct's static members.
    /// </summary>
    public static Color Background = Color.FromHex("F3F3F3");
    public static Color PageToolbar = Color.LightGray;
    public static Color PageToolbarText = Color.FromHex("4D4D4D");
    public static Color PagePicker = Color.LightGray;
    public static Color PagePickerText = Color.Black;
    public static Color MainMenuBtn = Color.LightGray;
    public static Color MainMenuBtnTitle = Color.Black;
    public static Color MainMenuBtnText = Color.Black;
    /// <summary>
    /// Starts as Color.Blue, but every preset sets it to RGB 218, 232, 244, so after any preset
    /// call it no longer matches its initial value.
    /// </summary>
    public static Color PressedButton = Color.Blue;
    /// <summary>
    /// No preset assigns SelectedButton, so it keeps whatever it last held whichever preset is
    /// active.
    /// </summary>
    public static Color SelectedButton = Color.FromRgb(218, 232, 244);
    public static Color TableHeader = Color.DarkGray;
    public static Color TableHeaderText = Color.White;
    public static Color StaticText = Color.FromHex("4D4D4D");
    public static Color EditText = Color.Black;
    public static Color EditBackground = Color.White;
    public static Color ButtonText = Color.Black;
    public static Color ButtonBackground = Color.LightGray;
    public static Color ListItemTitle = Color.Black;
    public static Color ListItemText = Color.Black;
    public static Color ListSelectedItemText = Color.Blue;
    public static Color ListItemTitleFuE = Color.Red;
    public static Color ListItemDisabledText = Color.Gray;
    /// <summary>
    /// Like SelectedButton, no preset assigns this field.
    /// </summary>
    public static Color ListSelectedItemBack = Color.Orange;
    public static Color CategoryBackground = Color.Beige;
    public static Color CategoryText = Color.DarkBlue;
    public static Color WarningBackground = Color.Yellow;
    public static Color WarningText = Color.Black;

    /// <summary>
    /// Restores the initializer value of every field it assigns except PressedButton. It leaves
    /// SelectedButton and ListSelectedItemBack untouched.
    /// </summary>
    public static void SetPresetDefault()
    {
        Background = Color.FromHex("F3F3F3");
        PageToolbar = Color.LightGray;
        PageToolbarText = Color.FromHex("4D4D4D");
        PagePicker = Color.LightGray;
        PagePickerText = Color.Black;
        MainMenuBtn = Color.LightGray;
        MainMenuBtnTitle = Color.Black;
        MainMenuBtnText = Color.Black;
        PressedButton = Color.FromRgb(218, 232, 244);
        TableHeader = Color.DarkGray;
        TableHeaderText = Color.White;
        StaticText = Color.FromHex("4D4D4D");
        EditText = Color.Black;
        EditBackground = Color.White;
        ButtonText = Color.Black;
        ButtonBackground = Color.LightGray;
        ListItemTitle = Color.Black;
        ListItemText = Color.Black;
        ListSelectedItemText = Color.Blue;
        ListItemTitleFuE = Color.Red;
        ListItemDisabledText = Color.Gray;
        CategoryBackground = Color.Beige;
        CategoryText = Color.DarkBlue;
        WarningBackground = Color.Yellow;
        WarningText = Color.Black;
    }

    /// <summary>
    /// Assigns the same fields as the default preset, with white page, toolbar and picker
    /// backgrounds, black toolbar text and WhiteSmoke buttons. List, category and warning colours
    /// stay as in the default.
    /// </summary>
    public static void SetPresetLight()
    {
        Background = Color.White;
        PageToolbar = Color.White;
        PageToolbarText = Color.Black;
        PagePicker = Color.White;
        PagePickerText = Color.Black;
        MainMenuBtn = Color.LightGray;
        MainMenuBtnTitle = Color.Black;
        MainMenuBtnText = Color.Black;
        PressedButton = Color.FromRgb(218, 232, 244);
        TableHeader = Color.DarkGray;
        TableHeaderText = Color.White;
        StaticText = Color.FromHex("4D4D4D");
        EditText = Color.Black;
        EditBackground = Color.White;
        ButtonText = Color.Black;
        ButtonBackground = Color.WhiteSmoke;
        ListItemTitle = Color.Black;
        ListItemText = Color.Black;
        ListSelectedItemText = Color.Blue;
        ListItemTitleFuE = Color.Red;
        ListItemDisabledText = Color.Gray;
        CategoryBackground = Color.Beige;
        CategoryText = Color.DarkBlue;
        WarningBackground = Color.Yellow;
        WarningText = Color.Black;
    }

    /// <summary>
    /// Turns the main surfaces black, with white text for toolbar, picker, menu buttons, edit
    /// fields, buttons and list items. StaticText becomes WhiteSmoke, while menu button fill, table
    /// header, category and warning colours keep their default values.
    /// </summary>
    public static void SetPresetDark()
    {
        Background = Color.Black;
        PageToolbar = Color.Black;
        PageToolbarText = Color.White;
        PagePicker = Color.Black;
        PagePickerText = Color.White;
        MainMenuBtn = Color.LightGray;
        MainMenuBtnTitle = Color.White;
        MainMenuBtnText = Color.White;
        PressedButton = Color.FromRgb(218, 232, 244);
        TableHeader = Color.DarkGray;
        TableHeaderText = Color.White;
        StaticText = Color.WhiteSmoke;
        EditText = Color.White;
        EditBackground = Color.Black;
        ButtonText = Color.White;
        ButtonBackground = Color.Black;
        ListItemTitle = Color.White;
        ListItemText = Color.White;
        ListSelectedItemText = Color.Blue;
        ListItemTitleFuE = Color.Red;
        ListItemDisabledText = Color.Gray;
        CategoryBackground = Color.Beige;
        CategoryText = Color.DarkBlue;
        WarningBackground = Color.Yellow;
        WarningText = Color.Black;
    }
}

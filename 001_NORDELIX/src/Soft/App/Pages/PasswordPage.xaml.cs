/*
 * Shows a password prompt and reports whether the user entered the expected password or cancelled.
 * The constructor stores the expected password and an optional close callback, then applies
 * colours and localized texts. Continue compares the entered text with the stored password and
 * Cancel reports a cancel result. Either result goes to the callback if one was given; otherwise
 * the page pops itself from the modal stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NORDELIX.Sys;

namespace NORDELIX.Soft.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordPage : ContentPage
    {
        readonly string Password;
        readonly EventHandler<PageClosedEventArgs> evClose;
        //-------------------------------------------------------------------------------------------
        public PasswordPage(string password, EventHandler<PageClosedEventArgs> onclosed)
        {
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Adds the app's top inset to whatever padding the XAML set, so it has to run after
            // InitializeComponent.
            Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);

            BackgroundColor = AppColor.Background;
            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            labelHeader.TextColor = AppColor.PageToolbarText;

            Password = password;
            evClose = onclosed;

            labelHeader.Text = NORDELIX.Localization.Text(NORDELIX.IDS.Passwort);

            PasswordEdit.BackgroundColor = AppColor.EditBackground;
            PasswordEdit.TextColor = AppColor.EditText;
            PasswordEdit.Placeholder = NORDELIX.Localization.Text(NORDELIX.IDS.Passwort);
            LabelShow.TextColor = AppColor.StaticText;
            LabelShow.Text = NORDELIX.Localization.Text(NORDELIX.IDS.Anzeigen,false);
        }
        //-------------------------------------------------------------------------------------------
         // Page appearing
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focusing the entry when the page appears lets the user type without tapping it
            // first.
            PasswordEdit.Focus();
        }
        //-------------------------------------------------------------------------------------------
        void BtnContinuePressed(object sender, EventArgs e)
        {
            // Empty input counts as an empty string, so it cannot match a non-empty password. The
            // comparison is culture-sensitive, not ordinal. A null stored password never matches,
            // because any string compares greater than null.
            if ((PasswordEdit.Text ?? "").CompareTo(Password) == 0)
            {
                var args = new PageClosedEventArgs()
                {
                    Result = ProgPageResult.OK
                };
                // If a callback is given, the page does not close itself, so the callback has to
                // remove it.
                if (evClose != null) evClose(this, args);
                else Navigation.PopModalAsync(true);
            }
            else
            {
                // On a mismatch the page stays open for another try. The alert is not awaited.
                DisplayAlert(NORDELIX.Localization.Text(NORDELIX.IDS.Fehlertitel), NORDELIX.Localization.Text(NORDELIX.IDS.FalschesPasswort), NORDELIX.Localization.Text(NORDELIX.IDS.Ok));
            }
        }
        //-------------------------------------------------------------------------------------------
        void BtnCancelPressed(object sender, EventArgs e)
        {
            var args = new PageClosedEventArgs()
            {
                Result = ProgPageResult.Cancel
            };
            if (evClose != null) evClose(this, args);
            else Navigation.PopModalAsync(true);
        }
        //-------------------------------------------------------------------------------------------
        private void ShowPassword_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // A checked box turns masking off. For example, checked sets IsPassword to false and
            // the text becomes visible.
            PasswordEdit.IsPassword = !ShowPassword.IsChecked;
        }
    }
}

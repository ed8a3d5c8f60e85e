/*
 * Shows a modal page where a user ID and password unlock extended settings, then edits those
 * settings. The constructor copies the stored credentials and flags into the controls. The
 * activate and revoke handlers change the activation flag and then call UpdateVisibility, which
 * switches between the login panel and the settings panel. Values are written back to the shared
 * settings only when the back button closes the page.
 */
using System;
using NORDELIX.DL;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORDELIX.Soft.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExtendedPermissionsPage : ContentPage
    {
        /// <summary>
        /// Shared controller from MainControl.GetInstance(); every handler reads and writes its
        /// Settings object.
        /// </summary>
        private readonly MainControl mctrl = null;
        /// <summary>
        /// Callback given by the caller; it is raised with an OK result just before the page pops
        /// itself.
        /// </summary>
        private readonly EventHandler<PageClosedEventArgs> onClose = null;
        public ExtendedPermissionsPage(EventHandler<PageClosedEventArgs> onclosed)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            Padding = new Thickness(Padding.Left, Padding.Top + Sys.AppCore.PageTopPadding, Padding.Right, Padding.Bottom);
            mctrl = MainControl.GetInstance();
            onClose = onclosed;
            Padding = new Thickness(Padding.Left, Padding.Top + Sys.AppCore.PageTopPadding, Padding.Right, Padding.Bottom);
            BackgroundColor = AppColor.Background;
            pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
            labelHeader.TextColor = AppColor.PageToolbarText;
            labelHeader.Text = Localization.Text(IDS.ErweiterteBerechtigungen);
            labelUser.FontSize = Sys.AppCore.DefaultFontSize;
            labelUser.TextColor = AppColor.ListItemText;
            labelUser.Text = Localization.Text(IDS.Kennung);
            editUser.BackgroundColor = AppColor.EditBackground;
            editUser.TextColor = AppColor.EditText;
            buttonCreatePassword.Text = "Erstelle Passwort";
            labelPassword.FontSize = Sys.AppCore.DefaultFontSize;
            labelPassword.TextColor = AppColor.ListItemText;
            labelPassword.Text = Localization.Text(IDS.Passwort);
            editPassword.BackgroundColor = AppColor.EditBackground;
            editPassword.TextColor = AppColor.EditText;
            labelShowPassword.FontSize = Sys.AppCore.DefaultFontSize;
            labelShowPassword.TextColor = AppColor.ListItemText;
            labelShowPassword.Text = Localization.Text(IDS.Anzeigen);
            buttonActivate.Text = Localization.Text(IDS.Aktivieren);
            labelDebugging.FontSize = Sys.AppCore.DefaultFontSize;
            labelDebugging.TextColor = AppColor.ListItemText;
            labelDebugging.Text = "Testeinstellungen";
            labelBootRights.FontSize = Sys.AppCore.DefaultFontSize;
            labelBootRights.TextColor = AppColor.ListItemText;
            labelBootRights.Text = "Boot-Rechte";
            BtnRevokePermissions.Text = "Berechtigungen widerrufen";
            editUser.Text = mctrl.Settings.UserID;
            editPassword.Text = mctrl.Settings.UserPW;
            editPassword.IsPassword = true;
            switchShowPassword.IsChecked = false;
            // A switch starts on only if its stored flag is true and the user is activated, so
            // leftover flags from a revoked session show as off.
            switchDebugging.IsToggled = (mctrl.Settings.UserAppTestMode && mctrl.Settings.UserActivated);
            switchBootRights.IsToggled = (mctrl.Settings.UserBootRights && mctrl.Settings.UserActivated);
            UpdateVisibility();
        }
        /// <summary>
        /// Called after every change to UserActivated. It also hides the create-password button
        /// each time it runs.
        /// </summary>
        private void UpdateVisibility()
        {
            buttonCreatePassword.IsVisible = false;
            stackLogin.IsVisible = !mctrl.Settings.UserActivated;
            stackSettings.IsVisible = mctrl.Settings.UserActivated;
        }
        private void BtnBackPressed(object sender, EventArgs e)
        {
            mctrl.Settings.UserID = editUser.Text;
            mctrl.Settings.UserPW = editPassword.Text;
            // Both flags are saved as false while the user is not activated, whatever the switches
            // show. After a revoke, going back therefore clears test mode and boot rights.
            mctrl.Settings.UserAppTestMode = (switchDebugging.IsToggled && mctrl.Settings.UserActivated);
            mctrl.Settings.UserBootRights = (switchBootRights.IsToggled && mctrl.Settings.UserActivated);
            // Copies the boot-rights result into the static Settings.Bootmode so it matches the
            // per-user flag.
            NORDELIX.DL.Settings.Bootmode = mctrl.Settings.UserBootRights;
            PageClosedEventArgs ev = new PageClosedEventArgs() { Result = ProgPageResult.OK };
            // The callback runs before PopModalAsync starts, and the pop is not awaited.
            onClose?.Invoke(this, ev);
            this.Navigation.PopModalAsync(true);
        }
        private void ShowPassword_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            editPassword.IsPassword = !switchShowPassword.IsChecked;
        }
        private void ButtonCreatePassword_Pressed(object sender, EventArgs e)
        {
            // Only a user ID of exactly six characters is passed to CreateUserPasswort; any other
            // length shows an error and leaves the password field unchanged.
            if (editUser.Text.Length == 6)
            {
                string pw = mctrl.CreateUserPasswort(editUser.Text);
                editPassword.Text = pw;
                // Checks the show switch and turns off masking, so the generated password is
                // visible.
                switchShowPassword.IsChecked = true;
                editPassword.IsPassword = false;
            }
            else
            {
                DisplayAlert("Fehler", "Kennung muss 6 Zeichen lang sein.", "OK");
            }
        }
        private void ButtonActivate_Pressed(object sender, EventArgs e)
        {
            // Activation depends only on the result of CheckUserLogin. On failure, UserActivated
            // keeps its current value and an error alert is shown.
            if (mctrl.CheckUserLogin(editUser.Text, editPassword.Text))
            {
                mctrl.Settings.UserActivated = true;
            }
            else
            {
                DisplayAlert(Localization.Text(IDS.Fehlertitel), Localization.Text(IDS.FalschesPasswort), Localization.Text(IDS.Ok));
            }
            // Runs on both outcomes. After a successful login it hides the login panel and shows
            // the settings panel.
            UpdateVisibility();
        }
        private void BtnRevokePermissionsPressed(object sender, EventArgs e)
        {
            // Clears the activation and the stored credentials. Test mode and boot rights are left
            // for BtnBackPressed to reset.
            mctrl.Settings.UserActivated = false;
            mctrl.Settings.UserID = "";
            mctrl.Settings.UserPW = "";
            editUser.Text = mctrl.Settings.UserID;
            editPassword.Text = mctrl.Settings.UserPW;
            // Puts the empty fields back into masked mode, as the constructor does.
            editPassword.IsPassword = true;
            switchShowPassword.IsChecked = false;
            UpdateVisibility();
        }
    }
}

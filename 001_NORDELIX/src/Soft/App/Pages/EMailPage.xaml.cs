/*
 * Lets the user confirm an e-mail's recipient and subject, prefilled from the shared MainControl
 * e-mail settings, and reports the outcome through the callback passed to the constructor.
 */
using System;
using System.Text.RegularExpressions;
using NORDELIX.Sys;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORDELIX.Soft.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EMailPage : ContentPage
	{
		MainControl mctrl;
		EventHandler<EMailPageClosedEventArgs> onClosed = null;

		public EMailPage (EventHandler<EMailPageClosedEventArgs> AOnClosed)
		{
			NavigationPage.SetHasNavigationBar(this, false);
			InitializeComponent();
			this.Padding = new Thickness(this.Padding.Left, this.Padding.Top + AppCore.PageTopPadding, this.Padding.Right, this.Padding.Bottom);
			mctrl = MainControl.GetInstance();
			this.BackgroundColor = AppColor.Background;
			pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
			labelHeader.TextColor = AppColor.PageToolbarText;
			onClosed = AOnClosed;
			labelHeader.Text = Localization.Text(IDS.Versenden, true);
			labelRecipient.Text = Localization.Text(IDS.eMail_Empfaenger, true);
			editRecipient.Placeholder = Localization.Text(IDS.eMail_Adresse, true);
			// The handler is subscribed before the stored recipient is assigned, so that
			// assignment already runs the check and sets the continue button's visibility.
			editRecipient.TextChanged += RecipientChanged;
			editRecipient.Text = mctrl.EMail.Recipient;
			labelSubject.Text = Localization.Text(IDS.Subject, true);
			editSubject.Text = mctrl.EMail.Subject;
		}

		void RecipientChanged(object sender, TextChangedEventArgs e)
		{
			string addr = editRecipient.Text;
			string pattern = @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$";
			BtnContinue.IsVisible = Regex.Match(addr, pattern).Success;
		}

		void BtnContinuePressed(object sender, EventArgs e)
		{
			// Continue hands back the edited subject and recipient with Result true.
			if (onClosed != null)
				onClosed(this, new EMailPageClosedEventArgs() { Result = true, Subject = editSubject.Text, Recipient = editRecipient.Text });
		}

		void BtnBackPressed(object sender, EventArgs e)
        {
			// Back reports Result false with no values, then closes the modal page.
			if (onClosed!= null)
				onClosed(this, new EMailPageClosedEventArgs() { Result = false });
			Navigation.PopModalAsync();
		}
	}
}

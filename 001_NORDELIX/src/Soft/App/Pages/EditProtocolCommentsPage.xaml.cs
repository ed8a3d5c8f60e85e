/*
 * Edits the free comment text of a protocol cell in a modal page. The text is loaded from the cell
 * data; on back it is written back, and the callback receives the cell data with an Edited effect
 * before the page closes. For W400 protocols that are not evaluations, a button replaces the text
 * with test specification values chosen by the test kind.
 */
using NORDELIX.Cells;
using NORDELIX.DORREVAN;
using NORDELIX.DORREVAN.W400;
using NORDELIX.Sys;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace NORDELIX.Soft.App.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EditProtocolCommentsPage : ContentPage
{
	private readonly EventHandler<NordelixCellEventArgs> onFinished;
    private readonly NordelixCellData data;
    private readonly DORREVAN.Protocol protocol;
	public EditProtocolCommentsPage(NordelixCellData data, DORREVAN.Protocol protocol, EventHandler<NordelixCellEventArgs> onFinished)
	{
        Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        InitializeComponent();
        Padding = new Thickness(Padding.Left, Padding.Top + AppCore.PageTopPadding, Padding.Right, Padding.Bottom);

        BackgroundColor = AppColor.Background;
        pageHeaderToolbar.BackgroundColor = AppColor.PageToolbar;
        lHeader.TextColor = AppColor.PageToolbarText;
        lHeader.Text = Localization.Text(IDS.Sonstiges, true, "");
        textEdit.BackgroundColor = AppColor.EditBackground;
        textEdit.TextColor = AppColor.EditText;
        BtnTestSpecifications.Text = Localization.Text(IDS.Pruefvorgaben, true, "");
        BtnTestSpecifications.TextColor = AppColor.ButtonText;
        BtnTestSpecifications.BackgroundColor = AppColor.ButtonBackground;

        this.data = data;
        this.onFinished = onFinished;
        this.protocol = protocol;
		textEdit.Text = data.TextVal;
		BtnTestSpecifications.IsVisible = !protocol.IstAuswertung && (protocol.Testtyp == TestType.W400);
	}

	void BtnBackPressed(object sender, EventArgs e)
	{
        // Wert aus Edit in den Cell-Datensatz übertragen
		data.TextVal = textEdit.Text;
        // The cell data itself is passed as sender, so the handler can read the new TextVal.
        onFinished?.Invoke(data, new NordelixCellEventArgs(Params.EFCT.Edited));
		Navigation.PopModalAsync(true);
    }

	/// <summary>
	/// The button overwrites the text rather than appending to it; for test kinds other than KV,
	/// BNV and NV, txt keeps the current text, so nothing changes.
	/// </summary>
	void BtnTestSpecificationsPressed(object sender, EventArgs e)
    {
		string txt = textEdit.Text;
		// Refreshes the W400 specifications before the details below are read.
		protocol.W400.AktualisierePruefungsvorgaben(false);
		if (protocol.Testtyp == TestType.W400)
        {
			switch (protocol.W400.Pruefart)
			{
				case Pruefart.KV:
					txt = "dp = " + protocol.W400.GetDetail(2006);
					txt += "; dVzul = " + protocol.W400.GetDetail(10028);
					break;
				case Pruefart.BNV:
					txt = "dVerf = " + protocol.W400.GetDetail(10028);
					txt += "; dpmin = " + protocol.W400.GetDetail(10025);
					break;
				case Pruefart.NV:
					txt = "dVzul = " + protocol.W400.GetDetail(10028);
					int p_max = protocol.W400.Hauptpruefungsdauervorgabe();
					string s = Localization.TimeAsString(p_max, TimeUnit.Second, false);
					// Durations of an hour or more put the hour count in the label: 7200 s gives
					// p_max / 3600.0 = 2.0 in parentheses, while 1800 s gives the plain "; dpzul =
					// ".
					txt += p_max < 3600 ? "; dpzul = " : "; dpzul (" + Text.FloatToStr(p_max / 3600.0, 0, "") + " h)= ";
					txt += protocol.W400.GetDetail(10039);
					break;
			}
		}
        textEdit.Text = txt;
    }
}

using NORDELIX;
using NORDELIX.DORREVAN;
using NORDELIX.DORREVAN.W400;
using NORDELIX.Soft;
using NORDELIX.Soft.App;
using NORDELIX.Sys;
using System;
using System.Net.Security;
using Xamarin.Forms;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.CompilerServices;

namespace NORDELIX.Soft.App.Pages;

/// <summary>
/// Carries the outcome of the mail page to its caller.
/// </summary>
public class EMailPageClosedEventArgs : EventArgs
{
	/// <summary>
	/// Defaults to false, so a close without sending reports failure.
	/// </summary>
	public bool Result = false;
	public string Subject = "";
	public string Recipient = "";
	public EMailPageClosedEventArgs() : base() {}
}

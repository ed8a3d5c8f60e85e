/*
 * Builds a plain-text email for a single recipient, with at most one file attachment, and opens it
 * in the platform mail composer through Xamarin.Essentials. Failures are reported through OnSent
 * with Success set to false: an unsupported mail feature gets a localized message, and any other
 * exception passes on its own message. OnSent is raised only from the catch blocks, so a compose
 * that succeeds raises no event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NORDELIX.Soft.App.EMail
{
  public class SentEventArgs : EventArgs
  {
    /// <summary>
    /// true, wenn der Versand stattfinden konnte (nicht ob die Mail erfolgreich zugestellt wurde)
    /// </summary>
    public bool Success = true;

    /// <summary>
    /// Fehlermeldungstext
    /// </summary>
    public string ErrorMsg = "";
  }

  public class EMail
  {
    public string Subject = "";
    public string Body = "";
    public string Recipient = "";
    public string Attachment = "";

    public EventHandler<SentEventArgs> OnSent;

    public virtual async Task Send()
    {

      try
      {
        var message = new EmailMessage
        {
          Subject = Subject,
          Body = Body,
          BodyFormat = EmailBodyFormat.PlainText,
          To = new List<string>(new string[] { Recipient })
        };


        // An empty Attachment means no attachment. Any other value is passed to EmailAttachment as
        // a file path.
        if (Attachment != "")
          message.Attachments = new List<EmailAttachment>(new EmailAttachment[] { new EmailAttachment(Attachment) });


        // Because of ConfigureAwait(false), the catch blocks and therefore the OnSent handlers may
        // run off the UI thread.
        await Xamarin.Essentials.Email.ComposeAsync(message).ConfigureAwait(false);
      }
      catch (FeatureNotSupportedException)
      {
        // Both failure branches pass null as the sender, so handlers cannot use it to identify the
        // EMail instance.
        OnSent?.Invoke(null, new SentEventArgs() { Success = false, ErrorMsg = Localization.Text(IDS.eMail_NichtUnterstuetzt) });
      }
      catch (Exception e)
      {
        OnSent?.Invoke(null, new SentEventArgs() { Success = false, ErrorMsg = e.Message });

      }

    }

  }


}

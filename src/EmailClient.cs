/*
 * Sends one email through the SMTP server described in Settings, with an optional single
 * attachment. Settings and arguments are checked first. Every failure, including these checks,
 * ends in one catch that shows the error. The method returns false on failure and true only after
 * SmtpClient.Send finishes without throwing.
 */
using System.Net;
using System.Net.Mail;

namespace Dorleno
{
    public static class EmailClient
    {

        #region Send Email

        public static bool SendEmail(string ToAddress, string ToName, string Subject, string Body, Attachment Attachment = null, bool IsBodyHtml = false)
        {

            bool SendingSuccess = false;
            try
            {

                // All four settings are required, and a port of 0 counts as unset; the exception
                // goes to the catch below, so the user sees the message and the method returns
                // false.
                if (string.IsNullOrEmpty(Settings.SMTPHost) || (Settings.SMTPPort == 0) || string.IsNullOrEmpty(Settings.FromAddress) || string.IsNullOrEmpty(Settings.FromPassword))
                {
                    throw new DorlenoException(@"Invalid email Settings !");
                }

                if (string.IsNullOrEmpty(ToAddress))
                {
                    throw new DorlenoException(@"No valid email address !");
                }

                // An empty body is accepted when an attachment is supplied; only both missing is
                // rejected.
                if (string.IsNullOrEmpty(Body) && Attachment == null)
                {
                    throw new DorlenoException(@"No content to send !");
                }

                var fromAddress = new MailAddress(Settings.FromAddress, Settings.DisplayName);
                var toAddress = new MailAddress(ToAddress, ToName);
                // SSL is always on and default credentials are off, so the login is the from
                // address plus the stored password after Utility.Base64StringToString decodes it.
                using (var smtpClient = new SmtpClient
                {
                    Host = Settings.SMTPHost,
                    Port = Settings.SMTPPort,
                    EnableSsl = true,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    UseDefaultCredentials = false,
                    Credentials = new NetworkCredential(fromAddress.Address, Utility.Base64StringToString(Settings.FromPassword))
                })

                using (var mailMessage = new MailMessage(fromAddress, toAddress)
                {

                    Subject = Subject,
                    Body = Body,
                    IsBodyHtml = IsBodyHtml

                })
                {
                    // The attachment joins the message, and disposing mailMessage at the end of
                    // this using block also disposes the caller's attachment.
                    if (Attachment != null)
                        mailMessage.Attachments.Add(Attachment);
                    smtpClient.Send(mailMessage);
                }

                SendingSuccess = true;
            }
            catch (Exception Ex)
            {
                // The error is shown here, not rethrown, so the caller only ever sees false.
                SendingSuccess = false;
                ExceptionMessage.ShowError(Ex, @"Send Email");
            }
            return SendingSuccess;

        }
        #endregion
    }
}

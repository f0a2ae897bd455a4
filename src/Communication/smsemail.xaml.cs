/*
 * Lets the user send one contact either an email, optionally with a chosen PDF attached, or an
 * SMS. The caller fills Params before showing the window, and Window_Loaded copies its mobile
 * number, address and subject into the text boxes and starts the message with a greeting to the
 * contact. Email is sent directly from its click handler, while SMS runs through SendSMSAsync,
 * which locks the bottom panel and shows progress in Status until the send ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net.Mail;
using System.Threading.Tasks;


namespace Dorleno.Communication
{
    public partial class SMSeMail : Window
    {
        /// <summary>
        /// Must be assigned before the window loads, because Window_Loaded reads it with no null
        /// check.
        /// </summary>
        public IOParams Params;


        public SMSeMail()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Mobile.Text = Params.Mobile;
            eMail.Text = Params.eMail;
            Subject.Text = Params.Subject;
            Message.Text = "Hello " + Params.Name + ",";
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        // eMail and SMS.....

        private void Email_Click(object sender, RoutedEventArgs e)
        {
            string email = eMail.Text.Trim();
            string subject = Subject.Text.Trim();
            string msg = Message.Text.Trim();

            try
            {
                // Subject may be empty; only a blank address or message stops the send, and the
                // throw is caught below so it shows as an ordinary error dialog.
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(msg)) throw new DorlenoException("No Valid eMail Address or Message !");

                Attachment attach = null;

                if (!string.IsNullOrEmpty(Attachment.Text))
                {
                    // The path is used as entered and tagged as PDF whatever its extension; with
                    // no path, attach stays null and the mail goes out without an attachment.
                    attach = new Attachment(Attachment.Text, "application/pdf");
                }

                bool result = EmailClient.SendEmail(email, "", subject, msg, attach, false);

                // Confirmation appears only when SendEmail returns true; a false result shows
                // nothing.
                if (result) MessageBox.Show("Sent eMail to\n" + email, "eMail", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }


        private void Get_File(object sender, RoutedEventArgs e)
        {
            try
            {
                string filename = Utility.FileExplorer(this, true, "PDF");

                // An empty result leaves the previous attachment path in place.
                if (!string.IsNullOrEmpty(filename))
                {
                    Attachment.Text = filename;
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }


        private void SMS_Click(object sender, RoutedEventArgs e)
        {
            string number = Mobile.Text.Trim();
            string msg = Message.Text.Trim();

            try
            {
                // Settings are checked first, so a missing SMS URL is reported even when the
                // fields are blank.
                if (string.IsNullOrEmpty(Settings.SMSUrl)) throw new DorlenoException("Invalid SMS Settings !");

                if (string.IsNullOrEmpty(number) || string.IsNullOrEmpty(msg)) throw new DorlenoException("No Valid Mobile Number or Message !");

                // The task is discarded, so this handler returns at once; SendSMSAsync catches its
                // own errors and updates the window itself.
                _ = SendSMSAsync(number, msg);
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }


        public async Task<bool> SendSMSAsync(string mobile, string msg)
        {
            try
            {
                // Disabled before the await and re-enabled in finally, so its controls stay
                // inactive for exactly as long as the send is pending.
                BottomPanel.IsEnabled = false;

                Wait.StartWait();

                Status.Text = "Sending SMS to " + mobile + ". . .";
                // The progress text is replaced by whatever text SendMessageAsync returns.
                Status.Text = await SMSClass.SendMessageAsync(mobile, msg);
            }
            catch (Exception ex)
            {
                Status.Text = "Failed to Send SMS to " + mobile + " !";

                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                Wait.StopWait();

                BottomPanel.IsEnabled = true;
            }

            return true;
        }
    }
}

/*
 * Shows the outgoing e-mail and SMS account values held in Settings and saves the edited values in
 * one call to the ONEX.EMAILSETTINGS procedure. The window only reads from Settings, and saving
 * writes only to the database. From here the user can also open the EmailBody and MFormats windows
 * as modal children, each owned by this window so it is centred over it and blocks input here
 * until it closes.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;

namespace Dorleno.Communication
{
    /// <summary>
    /// Form entry for enail settings.
    /// </summary>
    public partial class EmailSettings : Window
    {
        public EmailSettings()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #region ---------------------------------------------------------------- Control events -------------------------------------------------------------

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Email.Text = Settings.FromAddress;
                Password.Text = Settings.FromPassword;
                Display.Text = Settings.DisplayName;
                SMTP.Text = Settings.SMTPHost;
                // The port is loaded into OriginalAmount, but SaveSettings reads it back from
                // Amount.
                Port.OriginalAmount = Settings.SMTPPort;
                SMS.Text = Settings.SMSUrl;
                AccounId.Text = Settings.AccountId;
                AuthToken.Text = Settings.AuthToken;
                CountryCode.Text = Settings.CountryCode;
                SenderMobile.Text = Settings.SenderMobile;

                Help.ToolTip = "Examples:\nGmail : smtp.gmail.com\nOutlook : smtp.live.com";

                Email.Focus();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion ------------------------------------------------------------- Control events -------------------------------------------------------------

        #region ---------------------------------------------------------------- Function events ------------------------------------------------------------

        /// <summary>
        /// Every text value is trimmed before it is stored, so leading or trailing spaces are never
        /// saved, not even in the password. Returns true only when the procedure call completed.
        /// Any failure is shown to the user and yields false, which keeps the window open in
        /// Save_Click.
        /// </summary>
        public bool SaveSettings()
        {
            bool save = false;
            SqlConnection conn = null;

            try
            {
                string pass = Password.Text.Trim();

                conn = ConnectionString.GetConnection();

                // The parameters are passed by position, so their order must match the procedure's
                // parameter list. @SMS comes last, even though its field sits above the SMS
                // account fields in the form.
                SqlCommand cmd = new SqlCommand("EXEC ONEX.EMAILSETTINGS @OPERATOR, @SESSION, @HOST, @PORT, @EMAIL, @PASSWORD, @DISPLAY, " +
                    "@ACCOUNTID, @AUTHTOKEN, @COUNTRYCODE, @SENDERMOBILE, @SMS; ", conn);
                cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                cmd.Parameters.AddWithValue("@HOST", SMTP.Text.Trim());
                cmd.Parameters.AddWithValue("@PORT", (int)Port.Amount);
                cmd.Parameters.AddWithValue("@EMAIL", Email.Text.Trim());
                cmd.Parameters.AddWithValue("@PASSWORD", pass);
                cmd.Parameters.AddWithValue("@DISPLAY", Display.Text.Trim());
                cmd.Parameters.AddWithValue("@ACCOUNTID", AccounId.Text.Trim());
                cmd.Parameters.AddWithValue("@AUTHTOKEN", AuthToken.Text.Trim());
                cmd.Parameters.AddWithValue("@COUNTRYCODE", CountryCode.Text.Trim());
                cmd.Parameters.AddWithValue("@SENDERMOBILE", SenderMobile.Text.Trim());
                cmd.Parameters.AddWithValue("@SMS", SMS.Text.Trim());
                cmd.ExecuteNonQuery();

                save = true;
            }
            catch (Exception ex)
            {
                save = false;
                ExceptionMessage.ShowError(ex, "");
            }
            finally
            {
                // Closes the connection on every path, including after a failed open.
                ConnectionString.CloseConnection(conn);
            }

            return save;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (SaveSettings())
            {
                this.Close();
            }
        }

        /// <summary>
        /// Display the maintenance form for the email body.
        /// </summary>
        private void Body_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EmailBody window = new EmailBody() { Owner = this };
                window.ShowDialog();

                // Runs after the body window closes, whether or not the user saved anything there.
                new WaitReadSettings() { Owner = this }.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "");
            }
        }

        private void WClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // This window's fields are not reloaded after the formats window closes.
                MFormats window = new MFormats() { Owner = this };
                window.ShowDialog();
            }
            catch(Exception ex) 
            { 
                ExceptionMessage.ShowError(ex, "");
            }
        }

        #endregion ------------------------------------------------------------ Function events ------------------------------------------------------------
    }
}

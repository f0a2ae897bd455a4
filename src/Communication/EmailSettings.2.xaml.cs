/*
 * Shows and saves the outgoing email and SMS settings. The fields are filled from the values held
 * in Settings when the window loads. Save sends every field, trimmed, to the ONEX.EMAILSETTINGS
 * procedure together with the current operator and session, and closes the window only when that
 * call succeeds. Two buttons open further modal dialogs: one opens the email body editor followed
 * by WaitReadSettings, and the other opens the message format list.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Communication
{
    public partial class EmailSettings : Window
    {
        public EmailSettings()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Email.Text = Settings.FromAddress;
                Password.Text = Settings.FromPassword;
                Display.Text = Settings.DisplayName;

                SMTP.Text = Settings.SMTPHost;
                // The port box is a numeric control; it is seeded through OriginalAmount and read
                // back from Amount on save.
                Port.OriginalAmount = Settings.SMTPPort;

                SMS.Text = Settings.SMSUrl;

                AccounId.Text = Settings.AccountId;
                AuthToken.Text = Settings.AuthToken;
                CountryCode.Text = Settings.CountryCode;
                SenderMobile.Text = Settings.SenderMobile;

                // The tool tip lists sample SMTP host names for common mail services.
                Help.ToolTip = "Examples:" + "\n" + "Gmail : smtp.gmail.com" + "\n" + "Outlook : smtp.live.com";

                Email.Focus();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public bool SaveSettings()
        {
            bool Done = false;
            SqlConnection SqlConn = null;

            try
            {
                // The password is trimmed like the other fields, so leading or trailing spaces are
                // not stored.
                string Pass = Password.Text.Trim();

                SqlConn = ConnectionString.GetConnection();

                SqlCommand SqlComm = new SqlCommand("EXEC ONEX.EMAILSETTINGS @OPERATOR, @SESSION, @HOST, @PORT, @EMAIL, @PASSWORD, @DISPLAY, @ACCOUNTID, @AUTHTOKEN, @COUNTRYCODE, @SENDERMOBILE, @SMS; ", SqlConn);

                SqlComm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                SqlComm.Parameters.AddWithValue("@SESSION", Settings.Session);
                SqlComm.Parameters.AddWithValue("@HOST", SMTP.Text.Trim());
                // The numeric value is cast to int for the procedure's port parameter.
                SqlComm.Parameters.AddWithValue("@PORT", (int)Port.Amount);
                SqlComm.Parameters.AddWithValue("@EMAIL", Email.Text.Trim());
                SqlComm.Parameters.AddWithValue("@PASSWORD", Pass);
                SqlComm.Parameters.AddWithValue("@DISPLAY", Display.Text.Trim());
                SqlComm.Parameters.AddWithValue("@ACCOUNTID", AccounId.Text.Trim());
                SqlComm.Parameters.AddWithValue("@AUTHTOKEN", AuthToken.Text.Trim());
                SqlComm.Parameters.AddWithValue("@COUNTRYCODE", CountryCode.Text.Trim());
                SqlComm.Parameters.AddWithValue("@SENDERMOBILE", SenderMobile.Text.Trim());
                SqlComm.Parameters.AddWithValue("@SMS", SMS.Text.Trim());

                // Any failure here, including one from opening the connection, is shown and leaves
                // Done false, so the window stays open.
                SqlComm.ExecuteNonQuery();

                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex);
            }
            finally
            {
                ConnectionString.CloseConnection(SqlConn);
            }

            // True only when the procedure ran without an exception.
            return Done;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (SaveSettings())
            {
                Close();
            }
        }

        private void Body_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ShowDialog blocks until the body editor closes, whether it saved or was
                // cancelled.
                EmailBody eb = new EmailBody();
                eb.Owner = this;
                eb.ShowDialog();

                // WaitReadSettings is shown after the body editor in every case, including a
                // cancel.
                WaitReadSettings wsr = new WaitReadSettings();
                wsr.Owner = this;
                wsr.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex);
            }
        }

        private void WClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the message format list modally; nothing on this window is changed
                // afterwards.
                MFormats mf = new MFormats();
                mf.Owner = this;
                mf.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex);
            }
        }
    }
}

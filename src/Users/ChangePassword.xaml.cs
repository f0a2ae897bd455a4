/*
 * Lets the current user set a new password and stores its hash through ONEX.CHANGEPASSWORD with
 * the operator and session. Validation failures are thrown as DorlenoException inside Save's try
 * block, so they reach ExceptionMessage.ShowError by the same path as database errors. The
 * strength rules apply only when Settings.IsSubscription is set. Enter moves focus from the
 * password box to the confirm box, then to the Cancel button.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Users
{
    public partial class ChangePassword
    {
        public ChangePassword()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                UserName.Text = "Current User : " + Settings.UserName;
                Info.Text = "Please save your password at a safe and" + "\n" + "secure place. Passwords are NOT recoverable !";
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            Password.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The checks run in this order: at least 8 characters, no space anywhere, and at least one
        /// of ! @ # $. For example, "abcdefgh" passes the length check but fails the
        /// special-character rule. "abc def!" fails on the space, even though it contains "!",
        /// because the space is found during the scan.
        /// </summary>
        private void CheckPasswordStrength(string pwd)
        {
            var specialChars = new[] { '!', '@', '#', '$' };
            if (pwd.Length < 8)
            {
                throw new DorlenoException("Password must be" + "\n" + "at least 8 characters wide !");
            }

            var isSpecial = false;
            foreach (char c in pwd)
            {
                if (c == ' ')
                {
                    throw new DorlenoException("Password can not" + "\n" + "contain space character !");
                }

                // The flag is set, but the scan continues over the whole string, so a space after
                // the special character still throws.
                foreach (char s in specialChars)
                {
                    if (c == s)
                    {
                        isSpecial = true;
                    }
                }
            }

            if (!isSpecial)
            {
                throw new DorlenoException("Password must contain" + "\n" + "one or more special characters like !@#$.");
            }
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Enter)
            {
                // Marking the key handled stops Enter from being processed further by the password
                // box.
                e.Handled = true;
                ConfirmPassword.Focus();
            }
        }

        private void ConfirmPasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Enter)
            {
                e.Handled = true;
                // Focus goes to Cancel rather than Save, so saving needs an explicit click.
                CancelButton.Focus();
            }
        }

        /// <summary>
        /// Each check throws DorlenoException, so the first failing rule is the only message
        /// shown, and the connection is opened only after every check has passed.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                var isOk = false;
                SqlConnection con = null;

                try
                {
                    // Both entries are trimmed before any check, so only inner spaces can trigger
                    // the space rule. For example, " abcdefg!" becomes "abcdefg!", which is 8
                    // characters and passes.
                    var pwd = Password.Password.Trim();
                    if (string.IsNullOrEmpty(pwd))
                    {
                        throw new DorlenoException("Password is empty !");
                    }

                    // Because the strength check comes before the match check, a weak password
                    // that also differs from the confirmation reports the strength error.
                    if (Settings.IsSubscription)
                    {
                        CheckPasswordStrength(pwd);
                    }

                    if (pwd != ConfirmPassword.Password.Trim())
                    {
                        throw new DorlenoException("Passwords do not match !");
                    }

                    con = ConnectionString.GetConnection();

                    var comm = new SqlCommand("EXEC ONEX.CHANGEPASSWORD @OPERATOR, @SESSION, @PASSWORD; ", con);
                    comm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    comm.Parameters.AddWithValue("@SESSION", Settings.Session);
                    // Only the value from Utility.GetPasswordHash is sent; the typed text is not
                    // passed to the procedure.
                    comm.Parameters.AddWithValue("@PASSWORD", Utility.GetPasswordHash(pwd));
                    comm.ExecuteNonQuery();

                    isOk = true;
                }
                catch (Exception ex)
                {
                    isOk = false;
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(con);
                }

                if (isOk)
                {
                    Close();
                }
                else
                {
                    // On failure the window stays open with focus back on the first box, so the
                    // user can correct the entry.
                    Password.Focus();
                }
            }
        }
    }
}

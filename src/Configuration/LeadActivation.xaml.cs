/*
 * Activates or deactivates the company through a remote service that emails a one-time code.
 * Window_Loaded enables either the activate or the deactivate button from RegUser.IsValid.
 * Act_Click checks the email, asks once for confirmation when none is stored, and starts
 * ActivateAsync. When there is no ComId yet, ActivateAsync first makes a new GUID and writes it
 * through Deactivate, then posts name, email and comid as JSON and keeps the request and reply.
 * Save_Click then compares the typed code with the reply, checks the mode and writes the
 * activation through ONEX.LEADACTIVATION. Reset_Click writes blanked activation values for the
 * stored email and ComId.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;

namespace Dorleno.Configuration
{
    /// <summary>
    /// Interaction logic for LeadActivation.xaml
    /// </summary>
    public partial class LeadActivation : Window
    {
        /// <summary>
        /// Endpoint that ActivateAsync posts the activation request to.
        /// </summary>
        string url = "https://portal.example/activate";

        /// <summary>
        /// The request and reply of the last ActivateAsync call are kept here because Save_Click
        /// reads them after the user types the code.
        /// </summary>
        ActRequest ActRequest;
        ActResponse ActResponse;

        public LeadActivation()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(Settings.UserEmail))
            {
                Email.Text = Settings.UserEmail;
            }
            // Only one of the two buttons is enabled, depending on the current activation state.
            ActButton.IsEnabled = !RegUser.IsValid;
            DeActButton.IsEnabled = RegUser.IsValid;
            Message.Text = "This company is " + ((RegUser.IsValid) ? "" : "not ") + "activated";
        }

        /// <summary>
        /// Disables the whole window while a request runs, so no second click can start another
        /// one.
        /// </summary>
        private void StartWait()
        {
            this.IsEnabled = false;
            Wait.StartWait();
        }

        private void StopWait()
        {
            this.IsEnabled = true;
            Wait.StopWait();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Act_Click(object sender, RoutedEventArgs e)
        {
            // The email is trimmed, lowercased and passed through Utility.CleanSQLText before the
            // empty check, so input that is only whitespace counts as empty.
            string _email = Utility.CleanSQLText(Email.Text.Trim().ToLower());
            if (!string.IsNullOrEmpty(_email))
            {
                bool Proceed = true;
                // The confirmation is shown only while no email is stored; once Settings.UserEmail
                // is set, later activations skip it.
                if (string.IsNullOrEmpty(Settings.UserEmail))
                {
                    if (AlertBox.MessageBoxEx("Email : " + _email + "\n" + "Email id once saved can not be changed later !" + "\n\n" + "Are you sure you want to\nactivate this company with the above email id ?", "Activation", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        Proceed = false;
                    }
                }
                if (Proceed)
                {
                    ActButton.IsEnabled = false;
                    // The call is not awaited; StartWait runs before its first await and keeps the
                    // window disabled until the request finishes.
                    ActivateAsync(_email);
                }
            }
            else
            {
                AlertBox.MessageBoxEx("Email id is empty !", "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        public async Task<bool> ActivateAsync(string email)
        {
            bool Done = false;
            try
            {
                StartWait();
                // Double quotes, backslashes and slashes in the company name become spaces before
                // it is sent as the name.
                string InstName = Utility.CleanSQLText(Settings.Global.CompanyName).Replace('\"', ' ').Replace("\\", " ").Replace("/", " ");
                string comid = Settings.ComId;
                // On first activation a new GUID is written to the database with blank activation
                // fields, and no request is sent if that write fails. Settings.ComId itself is set
                // only later, in Save_Click.
                if (string.IsNullOrEmpty(comid))
                {
                    comid = Guid.NewGuid().ToString();
                    Done = Deactivate(email, comid);
                }
                else
                {
                    Done = true;
                }
                if (Done)
                {
                    // Reset so that only a reply without an error counts as success.
                    Done = false;
                    ActRequest = new()
                    {
                        name = InstName,
                        email = email,
                        comid = comid,
                    };
                    StringContent _content = new(JsonConvert.SerializeObject(ActRequest, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");
                    HttpClient client = new();
                    HttpResponseMessage response = await client.PostAsync(url, _content);
                    string result = await response.Content.ReadAsStringAsync();
                    ActResponse = JsonConvert.DeserializeObject<ActResponse>(result);
                    // An empty error means the service accepted the request; the reply's otp,
                    // mode, actid, expiry and iso are used later by Save_Click.
                    if (string.IsNullOrEmpty(ActResponse.error))
                    {
                        OTPPanel.IsEnabled = true;
                        Email.IsReadOnly = true;
                        Message.Text = "Please enter 6 digit code sent to your email and click on Verify Code";
                        OTP.Focus();
                        Done = true;
                    }
                    else
                    {
                        // The service's error text is shown and the code panel stays disabled.
                        Message.Text = ActResponse.error;
                    }
                }
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, "Activation");
            }
            finally
            {
                StopWait();
            }
            return Done;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Works only after a successful ActivateAsync, which is the only place the code panel
            // is enabled; the code is compared as an exact string after trimming.
            if (ActResponse.otp == OTP.Text.Trim())
            {
                Message.Text = "";
                // The panel is disabled before the save, so a code cannot be resubmitted even if
                // the save fails.
                OTPPanel.IsEnabled = false;
                SqlConnection SQLConnection = null;
                try
                {
                    int UserMode = -1;
                    // The mode must parse as an integer from 0 to 5; for example "3" passes, while
                    // "7" or "x" throws and is shown by the catch below.
                    if (!int.TryParse(ActResponse.mode, out UserMode))
                    {
                        throw new DorlenoException("Activation error !");
                    }
                    if (UserMode < 0 || UserMode > 5)
                    {
                        throw new DorlenoException("Activation error !");
                    }
                    // Settings take the new values before the database call, so they keep them
                    // even if that call fails.
                    Settings.UserEmail = ActRequest.email;
                    Settings.ComId = ActRequest.comid;

                    Settings.UserNo = ActResponse.actid;
                    Settings.UserMode = UserMode;
                    Settings.Expiry = ActResponse.expiry;
                    Settings.ISO = ActResponse.iso;
                    // The hash is computed from the request object that was sent.
                    Settings.ModeHash = ActRequest.GetHash();

                    SQLConnection = ConnectionString.GetConnection();
                    SqlCommand cmd = new("EXEC ONEX.LEADACTIVATION @OPERATOR, @SESSION, @USEREMAIL, @COMID, @USERNO, @USERMODE, @EXPIRY, @ISO, @MODEHASH; ", SQLConnection);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@USEREMAIL", Settings.UserEmail);
                    cmd.Parameters.AddWithValue("@COMID", Settings.ComId);
                    cmd.Parameters.AddWithValue("@USERNO", Settings.UserNo);
                    cmd.Parameters.AddWithValue("@USERMODE", Settings.UserMode);
                    cmd.Parameters.AddWithValue("@EXPIRY", Settings.Expiry);
                    cmd.Parameters.AddWithValue("@ISO", Settings.ISO);
                    cmd.Parameters.AddWithValue("@MODEHASH", Settings.ModeHash);
                    cmd.ExecuteNonQuery();

                    Message.Text = "Company is activated !";
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(SQLConnection);
                }
            }
            else
            {
                Message.Text = "Invalid email verification code.";
            }
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Deactivate company !" + "\n\n" + "Are you sure that you want to\ndeactivate this company ?", "Deactivate", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                DeActButton.IsEnabled = false;
                // Clears the activation for the email and ComId currently stored in Settings.
                Deactivate(Settings.UserEmail, Settings.ComId);
            }
        }

        /// <summary>
        /// Calls the same procedure as activation, but with an empty UserNo, Expiry and ModeHash,
        /// UserMode -1 and ISO "IN"; returns true only when the call completes.
        /// </summary>
        private bool Deactivate(string email, string ComId)
        {
            bool Done = false;
            // Cleared first so the message shows only this call's outcome.
            Message.Text = "";
            SqlConnection SQLConnection = null;
            try
            {
                SQLConnection = ConnectionString.GetConnection();
                SqlCommand cmd = new("EXEC ONEX.LEADACTIVATION @OPERATOR, @SESSION, @USEREMAIL, @COMID, @USERNO, @USERMODE, @EXPIRY, @ISO, @MODEHASH; ", SQLConnection);
                cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                cmd.Parameters.AddWithValue("@USEREMAIL", email);
                cmd.Parameters.AddWithValue("@COMID", ComId);
                cmd.Parameters.AddWithValue("@USERNO", "");
                cmd.Parameters.AddWithValue("@USERMODE", -1);
                cmd.Parameters.AddWithValue("@EXPIRY", "");
                cmd.Parameters.AddWithValue("@ISO", "IN");
                cmd.Parameters.AddWithValue("@MODEHASH", "");
                cmd.ExecuteNonQuery();

                Message.Text = "Company is deactivated !";
                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(SQLConnection);
            }
            return Done;
        }


    }
}

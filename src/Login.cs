/*
 * Login window that checks a user ID and password through the ONEX.LOGIN procedure and loads the
 * returned operator, session and permission values into the static Settings and AccessControl.
 * TryLogin drives LogIn, retrying once with Forced set to "Y" when the first attempt yields
 * ErrorReturnResult.Force, and on success checks whether an update is needed before closing. LogIn
 * reuses one SqlCommand and connection for the login call, a settings reset and an operator
 * lookup, then runs the trial or licence check. Failures are turned into ErrorResult, which stays
 * readable after the window closes.
 */
using System;
using System.Windows;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno {
    public partial class Login : Window {
        /// <summary>
        /// Used only for the tooltip; when empty, the tooltip shows just the database line.
        /// </summary>
        public string CompanyName = "";
        public string Forced = "N";
        /// <summary>
        /// When true, LogIn runs MinimumSQL on the same command before the login call.
        /// </summary>
        public bool IsDirect;
        /// <summary>
        /// Outcome of the last LogIn or cancel; NoError means the user is logged in.
        /// </summary>
        public ErrorReturnResult ErrorResult = ErrorReturnResult.NoError;
        
        public Login() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {

            Company.ToolTip = (!string.IsNullOrEmpty(CompanyName) ? "Company : " + CompanyName + "\n" : "") + "Database : " + ConnectionString.Database;
            Password.KeyDown += PasswordBox_KeyDown;
            if (Settings.Mode == LeadMode.Lite) {
                ModeBox.Text = "L  i  t  e";
                ModeBox.FontWeight = FontWeights.ExtraLight;
            }

            Info.Text = "To change your password go to menu\nMaintenance > Change Your Password\nafter a successful login.";
            UserID.Focus();
        }

        private void PasswordBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // Enter only moves focus to LoginButton; it does not start the login.
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return){
                LoginButton.Focus();
            }
        }

        public void LogIn() {
            // Reset on each attempt so the retry in TryLogin starts from NoError.
            ErrorResult = ErrorReturnResult.NoError;
            SqlConnection Connection = null;

            try {
                // An empty user ID or password throws here, and the catch below reports it through
                // ShowError.
                string UserIdText = Utility.GetValidatedSQLText(UserID.Text);
                string PasswordText = Password.Password.Trim();
                if (UserIdText.Length == 0 || PasswordText.Length == 0) {
                    throw new DorlenoException("User ID or Password is empty !");
                }

                // Only this integer hash is sent as @PASSWORD and later stored in
                // Settings.Password.
                int Hash = Utility.GetPasswordHash(PasswordText);
                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("", Connection);
                if (IsDirect) {
                    // MinimumSQL leaves its last statement in CommandText, which the login text
                    // then replaces.
                    MinimumSQL(Command);
                }
                string LoginSQL = "EXEC ONEX.LOGIN @USERID, @PASSWORD, @MACHINE, @TILL, @FORCED, @OPERATOR OUTPUT, @NAME OUTPUT, @SESSION OUTPUT, @LOCATION OUTPUT, @FINYEAR OUTPUT, @ADMIN OUTPUT, @ACCOUNT OUTPUT, @GOODS OUTPUT, @GROUPS OUTPUT, @DOCUMENT OUTPUT, @DOCUMENTCRUD OUTPUT, @GENERAL OUTPUT; ";
                Command.CommandText = LoginSQL;
                Command.Parameters.AddWithValue("@USERID", UserIdText);
                Command.Parameters.AddWithValue("@PASSWORD", Hash);
                Command.Parameters.AddWithValue("@MACHINE", Utility.CleanSQLText(Environment.MachineName));
                Command.Parameters.AddWithValue("@TILL", Settings.Till);
                Command.Parameters.AddWithValue("@FORCED", Forced);
                // The output values are read back after ExecuteNonQuery with direct casts, so a
                // NULL output makes a cast throw and the attempt ends in the catch.
                Command.Parameters.Add("@OPERATOR", SqlDbType.Int);
                Command.Parameters["@OPERATOR"].Direction = ParameterDirection.Output;
                Command.Parameters.Add("@NAME", SqlDbType.VarChar, 30);
                Command.Parameters["@NAME"].Direction = ParameterDirection.Output;
                Command.Parameters.Add("@SESSION", SqlDbType.Int);
                Command.Parameters["@SESSION"].Direction = ParameterDirection.Output;
                Command.Parameters.Add("@LOCATION", SqlDbType.Int);
                Command.Parameters["@LOCATION"].Direction = ParameterDirection.Output;
                Command.Parameters.Add("@FINYEAR", SqlDbType.Int);
                Command.Parameters["@FINYEAR"].Direction = ParameterDirection.Output;
                Command.Parameters.Add("@ADMIN", SqlDbType.Char, 1);
                Command.Parameters["@ADMIN"].Direction = ParameterDirection.Output;
                Command.Parameters.Add("@ACCOUNT", SqlDbType.Int);
                Command.Parameters["@ACCOUNT"].Direction = ParameterDirection.Output;
                Command.Parameters.Add("@GOODS", SqlDbType.Int);
                Command.Parameters["@GOODS"].Direction = ParameterDirection.Output;
                Command.Parameters.Add("@GROUPS", SqlDbType.Int);
                Command.Parameters["@GROUPS"].Direction = ParameterDirection.Output;
                Command.Parameters.Add("@DOCUMENT", SqlDbType.Int);
                Command.Parameters["@DOCUMENT"].Direction = ParameterDirection.Output;
                Command.Parameters.Add("@DOCUMENTCRUD", SqlDbType.Int);
                Command.Parameters["@DOCUMENTCRUD"].Direction = ParameterDirection.Output;
                Command.Parameters.Add("@GENERAL", SqlDbType.Int);
                Command.Parameters["@GENERAL"].Direction = ParameterDirection.Output;
                Command.ExecuteNonQuery();

                Settings.UserId = UserIdText;
                Settings.Password = Hash;
                Settings.Operator = (int)Command.Parameters["@OPERATOR"].Value;
                Settings.UserName = (string)Command.Parameters["@NAME"].Value;
                Settings.Session = (int)Command.Parameters["@SESSION"].Value;
                Settings.Location = (int)Command.Parameters["@LOCATION"].Value;
                Settings.FinYear = (int)Command.Parameters["@FINYEAR"].Value;

                // Reset runs before the new values are written, so the grants come only from this
                // login.
                AccessControl.Reset();
                // Administrator is true only for an exact "Y".
                AccessControl.Administrator = (string)Command.Parameters["@ADMIN"].Value == "Y" ? true : false;
                AccessControl.Permissions[(int)AccessEntity.Account] = (int)Command.Parameters["@ACCOUNT"].Value;
                AccessControl.Permissions[(int)AccessEntity.Goods] = (int)Command.Parameters["@GOODS"].Value;
                AccessControl.Permissions[(int)AccessEntity.Groups] = (int)Command.Parameters["@GROUPS"].Value;
                AccessControl.Permissions[(int)AccessEntity.Document] = (int)Command.Parameters["@DOCUMENT"].Value;
                AccessControl.Permissions[(int)AccessEntity.DocumentCRUD] = (int)Command.Parameters["@DOCUMENTCRUD"].Value;
                AccessControl.Permissions[(int)AccessEntity.General] = (int)Command.Parameters["@GENERAL"].Value;
                // Holders of the Administrator token under General get slot 6 of Permissions
                // overwritten with a fixed value.
                if (AccessControl.HasPermission(AccessEntity.General, AccessToken.Administrator)) {
                    AccessControl.Permissions[6] = 268435455;
                }

                // Need to reset here to access operator's add, edit, delete permission to entities.
                Settings.ResetAll(Connection, true);
                // Drops the login parameters so the reused command sends only @ID.
                Command.Parameters.Clear();

                Command.CommandText = "SELECT * FROM ONEX.OPERATOR WHERE ID = @ID";
                Command.Parameters.AddWithValue("@ID", Settings.Operator);
                DataSet DS = new DataSet();
                SqlDataAdapter DA = new SqlDataAdapter(Command);
                DA.Fill(DS, "T");
                DataTable DT = DS.Tables["T"];
                // Exactly one operator row is required; none or several stop the login with an
                // error.
                if (DT.Rows.Count == 1) {
                    Settings.Role = (int)DT.Rows[0]["ROLE"];

                    // Settings.ExternalAccount version 5.19 and more than can have no value here. 
                    // Row can be no longer available if database backup from old version has restored.
                    // To check column avaibility here ensures access to Login menu item for administrator.

                    if (DT.Columns["ACCOUNT"] != null) {
                        Settings.ExternalAccount = (int)DT.Rows[0]["ACCOUNT"];
                    }
                }
                else {
                    throw new DorlenoException("Could not read User Information !");
                }

                // Closed before the trial or licence check, which may open a dialog; the finally
                // block also closes it when an exception skips this line.
                ConnectionString.CloseConnection(Connection);

                // Check License for full users after settings up current operator's informations.

                if (RegUser.IsTrialMode) {
                    // In trial mode the trial dialog appears only while Settings.TrialPeriod is
                    // false; otherwise RegUser.CheckMode runs with this window.
                    if (!Settings.TrialPeriod) GetTrialPeriod();
                }
                else {
                    RegUser.CheckMode(this);
                }
            }
            catch (Exception ex) {
                // ShowError's return value becomes ErrorResult; TryLogin retries only when it is
                // Force.
                ErrorResult = ExceptionMessage.ShowError(ex, "Log in");
            }
            finally {
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void TryLogin(object sender, RoutedEventArgs e) {
            // A second attempt runs only for Force, and there is no third. On NoError,
            // UpdateDatabase runs before Close; on any other result, focus returns to UserID.
            Forced = "N";
            LogIn();
            if (ErrorResult == ErrorReturnResult.Force) {
                Forced = "Y";
                LogIn();
            }
            if (ErrorResult == ErrorReturnResult.NoError) {
                UpdateDatabase();
                Close();
            }
            else {
                UserID.Focus();
            }
        }

        private void ExitLogin(object sender, RoutedEventArgs e) {
            // Cancel tells whoever reads ErrorResult that no login took place.
            ErrorResult = ErrorReturnResult.Cancel;
            Close();
        }

        private void UpdateDatabase() {
            // Sets UpdateRequired when ProductMajor.ProductMinor is newer than Major.Minor, e.g.
            // 5.20 against 5.19 (same major, higher minor) or 6.0 against 5.30; it never clears
            // the flag, and UpdateNotice runs either way.
            if (Settings.ProductMajor > Settings.Major) {
                Settings.UpdateRequired = true;
            }
            if ((Settings.ProductMajor == Settings.Major) && Settings.ProductMinor > Settings.Minor) {
                Settings.UpdateRequired = true;
            }
            Utility.UpdateNotice();
        }

        /// <summary>
        /// Runs twelve statements from CommonSQL in pairs, each Remove call followed by the
        /// matching builder, on the caller's command and open connection; LogIn calls it before
        /// executing ONEX.LOGIN.
        /// </summary>
        public void MinimumSQL(SqlCommand Command) {
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETDATESORT");
            Command.ExecuteNonQuery();
            Command.CommandText = CommonSQL.GetDateSort();
            Command.ExecuteNonQuery();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.LOGIN");
            Command.ExecuteNonQuery();
            Command.CommandText = CommonSQL.Login();
            Command.ExecuteNonQuery();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.EXCLUSIVEMODE");
            Command.ExecuteNonQuery();
            Command.CommandText = CommonSQL.ExclusiveMode();
            Command.ExecuteNonQuery();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VALIDATESESSION");
            Command.ExecuteNonQuery();
            Command.CommandText = CommonSQL.ValidateSession();
            Command.ExecuteNonQuery();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.LOGMESSAGE");
            Command.ExecuteNonQuery();
            Command.CommandText = CommonSQL.LogMessage();
            Command.ExecuteNonQuery();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ALPHANUMBER");
            Command.ExecuteNonQuery();
            Command.CommandText = CommonSQL.AlphaNumber();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Cancelling the trial dialog sets ErrorResult to Cancel and closes the window; an
        /// exception is shown under the window's Title and leaves ErrorResult unchanged.
        /// </summary>
        public void GetTrialPeriod() {
            try {
                TrialPeriod DialogBox = new TrialPeriod(){ Owner = this };
                DialogBox.ShowDialog();
                if (DialogBox.IsCancelled) {
                    ErrorResult = ErrorReturnResult.Cancel;
                    Close();
                }
            }
            catch (Exception ex) {
                ExceptionMessage.ShowError(ex, Title);
            }
        }
    }
}

/*
 * A modal dialog that creates a new person row or edits an existing one, keyed by Params.ID, where
 * 0 means new. On load, an existing row is read by GetData and its country is locked; a new row
 * instead takes its account from the caller and a default country from Settings. EnableControls
 * runs after load and again on each account change (gated by Started): it turns the
 * opening-balance controls on or off and, for new rows only, takes the country from the chosen
 * account through GetCountry. Save_Click checks the name and country, calls ONEX.NEWEDITPEOPLE,
 * then writes the new ID and Done back into the shared Params for the caller to read after
 * ShowDialog returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Data.SqlClient;

namespace Dorleno.People
{
    public partial class NewEditPeople : Window
    {
        /// <summary>
        /// Stays false until Window_Loaded ends, so Account_Changed events raised while the form is
        /// being filled do not rerun EnableControls, which can query the database.
        /// </summary>
        bool Started;
        /// <summary>
        /// Shared with the opener, which sets ID (0 for new) and Account before showing the dialog
        /// and reads ID and Done afterwards. If it is null, Window_Loaded fails into its catch
        /// block.
        /// </summary>
        public IOParams Params;

        public NewEditPeople()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Order matters here. GetData fills Account.ID and Country.ID before Account.ReadData uses
        /// them, and EnableControls must run after the account is known.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetHelp();

            try
            {
                if (this.Params.ID > 0)
                {
                    this.Title = "Edit " + this.Title;
                    GetData();
                    // A saved row's country can't change, as the help tooltip states, so the
                    // picker is disabled in edit mode.
                    this.Country.IsEnabled = false;
                }
                else
                {
                    this.Title = "New " + this.Title;
                    this.Account.ID = this.Params.Account;
                    // This is only a default. EnableControls calls GetCountry for new rows, which
                    // replaces it with the chosen account's country.
                    this.Country.ID = Settings.CountryId;
                }

                // A false result from ReadData flags the window through Invalidate and leaves the
                // dialog open.
                if (!this.Account.ReadData())
                    this.Invalidate();

                EnableControls();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // This is set outside the try, so account changes are handled even when loading
            // failed.
            this.Started = true;
            this.People.Focus();
        }

        void SetHelp()
        {
            // Builds the tooltip by chaining AddText and AddLineBreak calls on a new TextBlock.
            // Each AddText call carries its own style, colour, size and font.
            this.HelpBox.ToolTip = new TextBlock().AddLineBreak()
                .AddText("Please Note", FontStyles.Normal, FontWeights.ExtraLight, Brushes.Black, 14d, "Arial", null).AddLineBreak()
                .AddLineBreak().AddText("Subaccount of", FontStyles.Normal, FontWeights.Normal, Brushes.Blue, 11d, "Arial", null).AddLineBreak()
                .AddText("is an optional property and can be used to group", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11d, "Arial", null).AddLineBreak()
                .AddText(GlobalStrings.People + ".", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11d, "Arial", null).AddLineBreak()
                .AddLineBreak().AddText("Country", FontStyles.Normal, FontWeights.Normal, Brushes.Blue, 11d, "Arial", null).AddLineBreak()
                .AddText("Once saved can not be changed later.", FontStyles.Normal, FontWeights.Normal, Brushes.Black, 11d, "Arial", null).AddLineBreak();
        }

        /// <summary>
        /// Reads the single ONEX.PEOPLE row for Params.ID into the controls. Zero rows or several
        /// rows raise a DorlenoException. That error, like any cast or SQL failure, is caught here,
        /// shown, and the window invalidated, so the exception never reaches Window_Loaded.
        /// </summary>
        public void GetData()
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.PEOPLE WHERE ID = @ID;", Connection);
                Command.Parameters.AddWithValue("@ID", this.Params.ID);

                System.Data.DataSet dt = new System.Data.DataSet();
                SqlDataAdapter da = new SqlDataAdapter(Command);
                da.Fill(dt, "T");
                System.Data.DataTable td = dt.Tables["T"];
                if (td.Rows.Count == 1)
                {
                    this.People.Text = (string)td.Rows[0]["NAME"];
                    // ACTIVE is stored as "Y" or "N". Any value other than "Y" leaves the box
                    // unchecked.
                    this.Active.IsChecked = ((string)td.Rows[0]["ACTIVE"] == "Y" ? true : false);
                    this.Balance.OriginalAmount = (decimal)td.Rows[0]["AMOUNT"];
                    // Only "C" is acted on here. Save_Click writes "D" when Debit is checked and
                    // "C" otherwise.
                    if ((string)td.Rows[0]["SIDE"] == "C")
                        this.Credit.IsChecked = true;
                    this.Account.ID = (int)td.Rows[0]["ACCOUNT"];
                    this.Country.ID = (int)td.Rows[0]["COUNTRY"];
                }
                else
                    throw new DorlenoException("Selected\n" + GlobalStrings.Person + "\nis not available now !");
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // This runs whether the read succeeded or failed, including when GetConnection
                // threw and Connection is still null.
                ConnectionString.CloseConnection(Connection);
            }
        }

        void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        void Account_Changed(object sender, RoutedEventArgs e)
        {
            if (this.Started)
                EnableControls();
        }

        /// <summary>
        /// With an account chosen, the opening-balance panel is enabled and, for new rows only, the
        /// country is taken from that account. With no account (ID 0 or below), the stored opening
        /// amount is cleared and the panel disabled. The country picker then rereads its data in
        /// either case.
        /// </summary>
        void EnableControls()
        {
            if (this.Account.ID > 0)
            {
                this.OBal.IsEnabled = true;
                if (this.Params.ID == 0)
                    GetCountry();
            }
            else
            {
                this.Balance.OriginalAmount = 0;
                this.OBal.IsEnabled = false;
            }
            if (!this.Country.ReadData())
                this.Invalidate();
        }

        /// <summary>
        /// Looks up the chosen account's COUNTRY in ONEX.ACCOUNTINFO. A stored 0 falls back to
        /// Settings.CountryId. A missing or duplicated row is reported and the window invalidated.
        /// </summary>
        public void GetCountry()
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("SELECT COUNTRY FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = @ACCOUNT;", Connection);
                Command.Parameters.AddWithValue("@ACCOUNT", this.Account.ID);

                System.Data.DataSet dt = new System.Data.DataSet();
                SqlDataAdapter da = new SqlDataAdapter(Command);
                da.Fill(dt, "T");
                System.Data.DataTable td = dt.Tables["T"];
                if (td.Rows.Count == 1)
                {
                    this.Country.ID = (int)td.Rows[0]["COUNTRY"];
                    if (this.Country.ID == 0)
                        this.Country.ID = Settings.CountryId;
                }
                else
                    throw new DorlenoException("Could not read data !");
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Connection = null;
                try
                {
                    // The name goes through GetValidatedSQLText before trimming. An all-blank name
                    // therefore ends up empty and is rejected.
                    string _name = Utility.GetValidatedSQLText(this.People.Text).Trim();
                    if (_name.Length == 0)
                        throw new DorlenoException("Name is empty !");

                    if (this.Country.ID > 0)
                    {
                        // Only a new row whose country differs from the default asks for
                        // confirmation. Answering No throws ReEnterString, which the catch shows;
                        // Done stays false, so the dialog stays open with focus on the name.
                        if (this.Params.ID == 0 && this.Country.ID != Settings.CountryId && MessageBox.Show("Selected country is\n" + this.Country.EntityName + "\nThis can not be changed later.\n\nContinue saving ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            throw new DorlenoException(ExceptionMessage.ReEnterString);
                    }
                    else throw new DorlenoException("Country must be selected !");

                    Connection = ConnectionString.GetConnection();
                    // Positional call: the order of the parameter names here must match the
                    // procedure's parameter list.
                    SqlCommand Command = new SqlCommand("EXEC ONEX.NEWEDITPEOPLE @OPERATOR, @SESSION, @ID, @NAME, @ACTIVE, @BALANCE, @SIDE, @ACCOUNT, @COUNTRY, @DUP, @NID OUTPUT; ", Connection);

                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", this.Params.ID);
                    Command.Parameters.AddWithValue("@NAME", _name);
                    Command.Parameters.AddWithValue("@ACTIVE", this.Active.IsChecked.GetValueOrDefault() ? "Y" : "N");
                    Command.Parameters.AddWithValue("@BALANCE", this.Balance.Amount);
                    // Side is "D" only when Debit is checked. An unchecked or indeterminate Debit
                    // saves "C".
                    Command.Parameters.AddWithValue("@SIDE", this.Debit.IsChecked.GetValueOrDefault() ? "D" : "C");
                    Command.Parameters.AddWithValue("@ACCOUNT", this.Account.ID);
                    Command.Parameters.AddWithValue("@COUNTRY", this.Country.ID);
                    Command.Parameters.AddWithValue("@DUP", Settings.Customer ? "Y" : "N");
                    Command.Parameters.Add("@NID", System.Data.SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = System.Data.ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    // The @NID output is read only for new rows. When editing, Params.ID already
                    // holds the row's ID.
                    if (this.Params.ID == 0)
                        this.Params.ID = (int)Command.Parameters["@NID"].Value;

                    // Done is set only after ExecuteNonQuery returns; any exception above skips
                    // it.
                    this.Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                // On success the dialog closes. On any failure it stays open for correction.
                if (this.Params.Done)
                    this.Close();
                else
                    this.People.Focus();
            }
        }
    }
}

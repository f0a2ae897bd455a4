/*
 * Creates a ledger account under a parent group and a country, with the parent defaulting to
 * Params.ParentID and the country to Settings.CountryId. Save checks the name, parent and country,
 * and asks for confirmation when a non-default country was picked. It then calls ONEX.NEWACCOUNT
 * and writes the new ID back into Params. Params.Done tells this window whether to close and tells
 * the caller whether an account was created.
 */
using System;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Accounts
{
    public partial class NewAccount : Window
    {
        public IOParams Params;
        public DataTable T, C;

        public NewAccount()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Groups.ID = Params.ParentID;
                if (!Groups.ReadData())
                {
                    this.Invalidate();
                }

                // The country defaults to the configured one; Save compares against the same
                // setting to decide whether to ask for confirmation.
                Country.ID = Settings.CountryId;
                if (!Country.ReadData())
                {
                    this.Invalidate();
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Focus goes to the account name even when loading failed.
            Account.Focus();
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e) => this.Close();

        private void Cancel_Click(object sender, RoutedEventArgs e) => this.Close();

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Connection = null;
                try
                {
                    string Name = Utility.GetValidatedSQLText(Account.Text).Trim();
                    if (string.IsNullOrEmpty(Name))
                    {
                        throw new DorlenoException("Account name is empty !");
                    }

                    // The code may be empty; only the name is required.
                    string Code = Utility.GetValidatedSQLText(this.Code.Text).Trim();

                    if (Groups.ID == 0)
                    {
                        throw new DorlenoException("A parent group must be selected !");
                    }

                    // A country ID of 0 or less is rejected. For example, with a default of 5 and
                    // a chosen country of 7 the user is asked to confirm. Answering No throws the
                    // ReEnterString exception, which the catch shows while the window stays open
                    // for editing.
                    if (Country.ID > 0)
                    {
                        if (Country.ID != Settings.CountryId)
                        {
                            if (AlertBox.MessageBoxEx("Selected country is\n" + Country.EntityName + "\nThis can not be changed later.\n\nContinue saving ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                throw new DorlenoException(ExceptionMessage.ReEnterString);
                            }
                        }
                    }
                    else
                    {
                        throw new DorlenoException("Country must be selected !");
                    }

                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new(
                        "EXEC ONEX.NEWACCOUNT @OPERATOR, @SESSION, @ACCOUNTNAME, @CODE, @GROUP, @PARENT, @COUNTRY, @ID OUTPUT; ", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ACCOUNTNAME", Name);
                    Command.Parameters.AddWithValue("@CODE", Code);
                    // Unlike the group dialogs, a single procedure is used here and the grouping
                    // setting is passed to it as an argument.
                    Command.Parameters.AddWithValue("@GROUP", Settings.AccountGrouping);
                    Command.Parameters.AddWithValue("@PARENT", Groups.ID);
                    Command.Parameters.AddWithValue("@COUNTRY", Country.ID);
                    // @ID is an output parameter filled by the procedure; if it comes back as
                    // DBNull, the int cast throws, the catch shows the error and Done stays false.
                    Command.Parameters.Add("@ID", SqlDbType.Int);
                    Command.Parameters["@ID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    Params.ID = (int)Command.Parameters["@ID"].Value;
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    // Runs on every path, including validation failures and a declined country
                    // confirmation where Connection is still null.
                    ConnectionString.CloseConnection(Connection);
                }

                if (Params.Done)
                {
                    this.Close();
                }
                else
                {
                    Account.Focus();
                }
            }
        }
    }
}

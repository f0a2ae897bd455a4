/*
 * Creates a new account under a chosen parent group and country, and returns the new account's ID
 * in Params. Loading presets the parent from Params.ParentID and the country from
 * Settings.CountryId. Save checks the name, parent and country, and asks for confirmation when the
 * country differs from the default. It then calls ONEX.NEWACCOUNT and reads the ID from its output
 * parameter. Params.Done, set only on success, decides whether the window closes.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Windows.Input;

namespace Dorleno.Accounts
{
    public partial class NewAccount : Window
    {
        /// <summary>
        /// Supplied by the caller before loading. ParentID is read from it, and ID and Done are
        /// written to it on a successful save.
        /// </summary>
        public IOParams Params;

        public DataTable T;
        public DataTable C;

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

                if (Groups.ReadData() == false)
                    this.Invalidate();

                Country.ID = Settings.CountryId;
                if (Country.ReadData() == false)
                    this.Invalidate();
            }

            catch (Exception ex) { this.Invalidate(); ExceptionMessage.ShowError(ex, this.Title); }

            Account.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() == false)
                return;

            SqlConnection Connection = null;

            try
            {
                String Account = Utility.GetValidatedSQLText(this.Account.Text).Trim();
                // The code is not required and is sent even when empty.
                String Code = Utility.GetValidatedSQLText(this.Code.Text).Trim();

                if (String.IsNullOrEmpty(Account) == true)
                    throw new DorlenoException("Account name is empty !");

                if (Groups.ID == 0)
                    throw new DorlenoException("A parent group must be selected !");

                // An ID of 0 or less is rejected. A positive ID that differs from
                // Settings.CountryId, such as 7 when the default is 5, needs a Yes at the prompt.
                // The default country passes without asking.
                if (Country.ID > 0)
                {
                    if (Country.ID != Settings.CountryId)
                    {
                        if (AlertBox.MessageBoxEx("Selected country is\n" + Country.EntityName + "\nThis can not be changed later.\n\nContinue saving ?",
                           this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            throw new DorlenoException(ExceptionMessage.ReEnterString);
                    }
                }
                else
                    throw new DorlenoException("Country must be selected !");

                Connection = ConnectionString.GetConnection();
                SqlCommand Cmd = new SqlCommand("EXEC ONEX.NEWACCOUNT @OPERATOR, @SESSION, " +
                            "@ACCOUNTNAME, @CODE, @GROUP, @PARENT, @COUNTRY, " +
                            "@ID OUTPUT; ", Connection);

                Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);

                Cmd.Parameters.AddWithValue("@ACCOUNTNAME", Account);
                Cmd.Parameters.AddWithValue("@CODE", Code);

                Cmd.Parameters.AddWithValue("@GROUP", Settings.AccountGrouping);
                Cmd.Parameters.AddWithValue("@PARENT", Groups.ID);
                Cmd.Parameters.AddWithValue("@COUNTRY", Country.ID);

                // The procedure fills @ID with the new account's key. The cast below throws if it
                // comes back as DBNull, and the catch then reports the failure.
                Cmd.Parameters.Add("@ID", SqlDbType.Int);
                Cmd.Parameters["@ID"].Direction = ParameterDirection.Output;
                Cmd.ExecuteNonQuery();

                Params.ID = (Int32)Cmd.Parameters["@ID"].Value;

                Params.Done = true;
            }
            catch (Exception ex) { ExceptionMessage.ShowError(ex, this.Title); }
            finally { ConnectionString.CloseConnection(Connection); }

            if (Params.Done == true)
                Close();
            else
                Account.Focus();
        }
    }
}

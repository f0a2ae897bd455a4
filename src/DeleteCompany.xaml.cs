/*
 * Confirms a company deletion with a password check and then drops that company's SQL Server
 * database. Window_Loaded expects CompanyData to have been set before the window is shown.
 * Delete_Click checks the password and asks for confirmation before starting DeleteCompanyAsync.
 * That method reports progress in the window and clears IsCancelled only when the drop succeeds.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public partial class DeleteCompany
    {
        public CompanyData CompanyData;
        /// <summary>
        /// Stays true unless the database drop succeeds, so the caller can tell whether anything
        /// was deleted.
        /// </summary>
        public bool IsCancelled = true;

        public DeleteCompany()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Company.Text = CompanyData.CompanyName;
            Database.Text = CompanyData.Database;
            PasswordBox.Focus();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            string pass = PasswordBox.Password.Trim();
            int passNo = CompanyData.GetPassword(pass);
            // An empty password is refused even if its converted value would match the stored one.
            if (pass.Length > 0 && passNo == CompanyData.Password)
            {
                var result = AlertBox.MessageBoxEx("You are about to delete the selected company !\nAre you sure you want delete it ?", "Delete Company", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                    DeleteCompanyAsync();
            }
            else
                AlertBox.MessageBoxEx("Invalid Password !", "Delete Company", MessageBoxButton.OK, MessageBoxImage.Information);


        }

        public async Task<bool> DeleteCompanyAsync()
        {
            bool Done = false;
            // The button is not re-enabled afterwards, so the deletion can be attempted only once
            // per window.
            DeleteButton.IsEnabled = false;
            Message.Text = "Deleting Company. Please wait . . .";
            Wait.IconType = IconType.Wait;
            Wait.StartWait();
            //  Delete Database
            ConnectionString.Database = "";
            SqlConnection Connection = null;
            try
            {
                // The name is bracket-quoted with any ']' doubled, so A]B becomes [A]]B].
                var Sql = @"DROP DATABASE [" + (CompanyData.Database ?? "").Replace("]", "]]") + "];";
                Connection = await ConnectionString.GetConnectionAsync();
                var dbCommand = new SqlCommand(Sql, Connection);
                // A timeout of 0 lets the drop run without a time limit.
                dbCommand.CommandTimeout = 0;
                await dbCommand.ExecuteNonQueryAsync();
                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs whether the drop succeeded or threw, so the connection is closed and the
                // status icon and message always end the wait.
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                if (Done)
                {
                    Message.Text = "Delete Company succeeded.";
                    Wait.IconType = IconType.Pass;
                    IsCancelled = false;
                }
                else
                {
                    Message.Text = "Delete Company failed !";
                    Wait.IconType = IconType.Fail;
                }
            }
            return Done;
        }
    }
}

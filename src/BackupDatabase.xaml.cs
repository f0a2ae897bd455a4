/*
 * Backs up a company's SQL Server database to a .BAK file in the data folder once the user
 * re-enters the company password. Backup_Click checks the password through CompanyData.GetPassword
 * and starts BackupCompanyAsync without awaiting it. That method runs BACKUP DATABASE, stamps the
 * BackUp setting row in the same database and shows the outcome in the window. Server progress
 * arrives as info messages, which are passed to the UI thread. CompanyData must be assigned before
 * the window loads.
 */
using System;
using System.IO;
using System.Windows;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    /// <summary>
    /// Interaction logic for BackupDatabase.xaml
    /// </summary>
    public partial class BackupDatabase : Window
    {
        public CompanyData CompanyData;

        public string FileName = "";

        public BackupDatabase()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With a DataPath of D:\Data and a database named ACME, this gives D:\Data\ACME.BAK.
            // The path is fixed here and reused by the backup.
            FileName = Settings.Global.DataPath + @"\" + CompanyData.Database + ".BAK";
            Company.Text = CompanyData.CompanyName;
            Database.Text = CompanyData.Database;
            Backup.Text = FileName;
            PasswordBox.Focus();
        }

        private void Backup_Click(object sender, RoutedEventArgs e)
        {
            string Password = PasswordBox.Password.Trim();
            string Error = "";
            bool Passed = true;
            if (Password.Length == 0)
            {
                Error = "Password is empty !";
                Passed = false;
            }
            else if (CompanyData.GetPassword(Password) != CompanyData.Password)
            {
                Error = "Invalid Password !";
                Passed = false;
            }
            // The task is discarded, but BackupCompanyAsync catches and shows its own exceptions,
            // so failures still reach the user.
            if (Passed)
                _ = BackupCompanyAsync();
            else
                MessageBox.Show(Error, "Backup Company", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public async Task<bool> BackupCompanyAsync()
        {
            bool Done = false;

            BackupButton.IsEnabled = false;
            Message.Text = "Backing up Company. Please wait . . .";
            Wait.IconType = IconType.Wait;
            Wait.StartWait();

            ConnectionString.Database = "";
            SqlConnection Connection = null;
            try
            {
                Printer.CheckDataPath();
                // Deleting the old file first keeps the backup from being appended to an earlier
                // backup set in the same file.
                if (File.Exists(FileName)) File.Delete(FileName);
                string Sql = "BACKUP DATABASE @Database TO DISK = @FileName WITH NAME = N'COREBA', STATS=1, CHECKSUM;";
                Connection = await ConnectionString.GetConnectionAsync();
                // STATS=1 reports each percent done as an info message.
                Connection.InfoMessage += Connection_InfoMessage;
                SqlCommand Command = new SqlCommand(Sql, Connection);
                Command.Parameters.AddWithValue("@Database", CompanyData.Database);
                Command.Parameters.AddWithValue("@FileName", FileName);
                // Zero removes the command timeout, since a large backup can run far past the
                // default.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();
                // Doubles any closing bracket, so a]b becomes [a]]b]. The name is spliced into the
                // three-part names of the UPDATE below instead of being passed as a parameter.
                string QuotedDatabase = "[" + CompanyData.Database.Replace("]", "]]") + "]";
                Command.Parameters.Clear();
                Command.CommandText = "UPDATE " + QuotedDatabase + ".ONEX.SETTING SET DATETIMEVALUE = " + QuotedDatabase +
                    ".ONEX.TOLOCALDATETIME(GETDATE()) WHERE PROPERTY = 'BackUp';";
                await Command.ExecuteNonQueryAsync();
                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // Runs on every path, so the connection is closed and the button re-enabled even
                // after an error.
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                if (Done)
                {
                    Message.Text = "Backup Company succeeded.";
                    Wait.IconType = IconType.Pass;
                }
                else
                {
                    Message.Text = "Backup Company failed !";
                    Wait.IconType = IconType.Fail;
                }
                BackupButton.IsEnabled = true;
            }
            return Done;
        }

        private void Connection_InfoMessage(object sender, SqlInfoMessageEventArgs e)
        {
            // Info messages can be raised off the UI thread, so the text is marshalled through the
            // Dispatcher instead of being set directly.
            InvokeWrite(e.Message);
        }

        public void WriteMessage(string Msg)
        {
            Message.Text = Msg;
        }

        public void InvokeWrite(string Msg)
        {
            this.Dispatcher.Invoke(new Action<string>(WriteMessage), Msg);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

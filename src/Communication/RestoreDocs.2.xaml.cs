/*
 * Restores a chosen backup file over the document database. Search_Click picks a BAK file, fills
 * in the backup path and the database name from ConnectionString, and only then enables Restore.
 * Restore_Click asks for confirmation, naming the data folder, and then RestoreDocsAsync runs the
 * RESTORE with a wait indicator and shows a pass or fail status.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Dorleno.Communication
{
    public partial class RestoreDocs : Window
    {
        public string FileName = "";

        public RestoreDocs()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            // Disabled first, so a cancelled pick or an error leaves Restore unavailable.
            RestoreButton.IsEnabled = false;

            try
            {
                FileName = Utility.FileExplorer(this, true, "BAK");

                if (!string.IsNullOrEmpty(FileName))
                {
                    BackupFile.Text = FileName;
                    Database.Text =  ConnectionString.GetDocDatabase();
                    RestoreButton.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Database files will be saved in the folder\n" +
                                      Settings.Global.DataPath +
                                      "\n\nProceed to restore Database ? ", "Database Location",
                                      MessageBoxButton.YesNo, MessageBoxImage.Question)
                                      == MessageBoxResult.Yes)
            {
                // Not awaited; progress and the result appear in Message and the Wait icon.
                RestoreDocsAsync();
            }
        }

        public async Task<bool> RestoreDocsAsync()
        {
            bool Done = false;

            RestoreButton.IsEnabled = false;
            Message.Text = "Restoring Database. Please wait . . .";
            Wait.IconType = IconType.Wait;
            Wait.StartWait();

            SqlConnection Connection = null;
            try
            {
                // REPLACE overwrites the existing database, STATS=1 reports progress in 1% steps,
                // and CHECKSUM verifies the backup's checksums while restoring.
                string Sql = "RESTORE DATABASE @DATABASE FROM DISK = @DISK WITH REPLACE, STATS=1, CHECKSUM;";

                Connection = await ConnectionString.GetDocConnectionAsync(false);
                SqlCommand Restore = new SqlCommand(Sql, Connection);
                Restore.Parameters.AddWithValue("@DATABASE", Database.Text);
                Restore.Parameters.AddWithValue("@DISK", BackupFile.Text);
                // Zero removes the timeout, since a large restore can run far past the default.
                Restore.CommandTimeout = 0;
                await Restore.ExecuteNonQueryAsync();

                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // RestoreButton stays disabled after either outcome, so another restore needs a
                // new Search.
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();

                if (Done)
                {
                    Message.Text = "Restore Database succeeded.";
                    Wait.IconType = IconType.Pass;
                }
                else
                {
                    Message.Text = "Restore Database failed !";
                    Wait.IconType = IconType.Fail;
                }
            }

            return Done;
        }
    }
}

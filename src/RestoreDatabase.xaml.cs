/*
 * Lets the user pick a .BAK backup file, derives a database name from its file name and matches it
 * against the supplied company list. It then restores the backup on the SQL Server as a new
 * database whose files go in the configured data folder. CompanyList must be assigned before
 * Search is used. Search disables the Restore button and enables it again only when the chosen
 * file name passes the marker check. RestoreCompanyNewAsync drives the wait indicator and status
 * message around the restore and returns whether the restore command completed.
 * RestoreCompanyAsync instead restores over the database with the derived name, using REPLACE.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno
{
    /// <summary>
    /// Interaction logic for RestoreDatabase.xaml
    /// </summary>
    public partial class RestoreDatabase : Window
    {
        /// <summary>
        /// Set to the company whose database name matches the chosen file, or left null when none
        /// matches; Restore is enabled either way.
        /// </summary>
        public CompanyData CompanyData;
        public ObservableCollection<CompanyData> CompanyList;

        public string FileName = "";
        public RestoreDatabase()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CompanyData = null;
                RestoreButton.IsEnabled = false;
                string FullName = Utility.FileExplorer(this, true, "BAK");
                if (!string.IsNullOrEmpty(FullName))
                {
                    FileName = "";
                    string FName = FullName;
                    // The marker must appear in the file name part of the path, and the match is
                    // case-sensitive. For example, C:\Backup\COREBA01.BAK gives FileName
                    // COREBA01.BAK and database COREBA01.
                    string BakName = Path.GetFileName(FName);
                    int BakPos = BakName.IndexOf("COREBA");
                    if (BakPos >= 0)
                    {
                        FileName = BakName.Substring(BakPos);
                    }
                    else
                    {
                        throw new DorlenoException("File name is invalid !");
                    }
                    BackupFile.Text = FName;
                    // Takes everything before the first dot and uppercases it, so COREBA01.bak
                    // gives COREBA01. A name with no dot makes Substring throw, and the catch
                    // shows that as an error.
                    Database.Text = FileName.Substring(0, FileName.IndexOf(".")).ToUpper();
                    // The comparison is exact and case-sensitive, and the first match wins.
                    foreach (CompanyData CData in CompanyList)
                    {
                        if (CData.Database == Database.Text)
                        {
                            CompanyData = CData;
                            break;
                        }
                    }
                    RestoreButton.IsEnabled = true;
                }
            }
            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, "Error");
            }
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Database files will be saved in the folder\n" + Settings.Global.DataPath + "\n\nProceed to restore Company ? ", "Database Location", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                RestoreCompanyNewAsync();
            }
        }

        public async Task<bool> RestoreCompanyNewAsync()
        {
            bool Done = false;
            // The button is disabled first so a second restore cannot be started while this one
            // runs; it stays disabled until another search.
            RestoreButton.IsEnabled = false;
            Message.Text = "Restoring Company. Please wait . . .";
            Wait.IconType = IconType.Wait;
            Wait.StartWait();
            ConnectionString.Database = "";
            SqlConnection Connection = null;
            try
            {
                Printer.CheckDataPath();
                // Takes the next free database name from the company list, so the restore creates
                // a new database instead of overwriting the one the backup came from. The data and
                // log files are named after that name, with .mdf and _log.ldf, inside DataPath.
                string DBBase = Dorleno.CompanyData.GetNextDatabase(CompanyList);
                string DbData = Settings.Global.DataPath + "\\" + DBBase + ".mdf";
                string DbLog = Settings.Global.DataPath + "\\" + DBBase + "_log.ldf";
                // MOVE places the backup's data and log files at the new paths. STATS=1 reports
                // progress every percent, and CHECKSUM makes the server verify the backup
                // checksums and fail the restore on a mismatch.
                string Sql = "RESTORE DATABASE @Database FROM DISK = @BackupFile WITH MOVE @DataName TO @DataFile, MOVE @LogName TO @LogFile, STATS=1, CHECKSUM;";

                Connection = await ConnectionString.GetConnectionAsync();
                DbCommand Command = new SqlCommand(Sql, Connection);
                Command.Parameters.Add(new SqlParameter("@Database", DBBase));
                Command.Parameters.Add(new SqlParameter("@BackupFile", BackupFile.Text));
                // The logical file names given to MOVE are the derived database name and that name
                // plus "_log". A backup whose logical files are named otherwise makes the server
                // reject the command.
                Command.Parameters.Add(new SqlParameter("@DataName", Database.Text));
                Command.Parameters.Add(new SqlParameter("@DataFile", DbData));
                Command.Parameters.Add(new SqlParameter("@LogName", Database.Text + "_log"));
                Command.Parameters.Add(new SqlParameter("@LogFile", DbLog));
                // Zero removes the command timeout, so the client does not cut off a long restore.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                Done = true;
            }
            catch (Exception Error)
            {
                Done = false;
                ExceptionMessage.ShowError(Error, Title);
            }
            finally
            {
                // Runs on success and failure alike: it closes the connection, stops the wait
                // indicator and leaves a pass or fail icon and message.
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                if (Done)
                {
                    Message.Text = "Restore Company succeeded.";
                    Wait.IconType = IconType.Pass;
                }
                else
                {
                    Message.Text = "Restore Company failed !";
                    Wait.IconType = IconType.Fail;
                }
            }
            return Done;
        }

        public async Task<bool> RestoreCompanyAsync()
        {
            bool Done = false;
            RestoreButton.IsEnabled = false;
            Message.Text = "Restoring Company. Please wait . . .";
            Wait.IconType = IconType.Wait;
            Wait.StartWait();
            ConnectionString.Database = "";
            SqlConnection Connection = null;
            try
            {
                // REPLACE lets the restore overwrite an existing database named after the backup
                // file. No MOVE clause is given, so the files go to the paths recorded in the
                // backup.
                string Sql = "RESTORE DATABASE @Database FROM DISK = @BackupFile WITH REPLACE, STATS=1, CHECKSUM;";

                Connection = await ConnectionString.GetConnectionAsync();
                DbCommand Command = new SqlCommand(Sql, Connection);
                Command.Parameters.Add(new SqlParameter("@Database", Database.Text));
                Command.Parameters.Add(new SqlParameter("@BackupFile", BackupFile.Text));
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                Done = true;
            }
            catch (Exception Error)
            {
                Done = false;
                ExceptionMessage.ShowError(Error, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                if (Done)
                {
                    Message.Text = "Restore Company succeeded.";
                    Wait.IconType = IconType.Pass;
                }
                else
                {
                    Message.Text = "Restore Company failed !";
                    Wait.IconType = IconType.Fail;
                }
            }
            return Done;
        }
    }
}

/*
 * Restores the documents database from a chosen .BAK file. Search_Click picks the file, fills the
 * target name from ConnectionString.GetDocDatabase and enables Restore. Restore_Click asks for
 * confirmation, showing Settings.Global.DataPath, then starts RestoreDocsAsync. That method reads
 * the database and file names from the text boxes at restore time, so edits made after searching
 * are the ones used.
 */
namespace Dorleno.Communication;

using Microsoft.Data.SqlClient;

using System;
using System.Threading.Tasks;
using System.Windows;

/// <summary>
/// Interaction logic for RestoreDocs.xaml
/// </summary>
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
        // Disabled at the start of every search and enabled only when a file was picked, so
        // cancelling leaves Restore off.
        RestoreButton.IsEnabled = false;
        try
        {
            FileName = Utility.FileExplorer(this, true, "BAK");
            if (!string.IsNullOrEmpty(FileName))
            {
                BackupFile.Text = FileName;
                Database.Text = ConnectionString.GetDocDatabase();
                RestoreButton.IsEnabled = true;
            }
        }
        catch (Exception error)
        {
            ExceptionMessage.ShowError(error, "Error");
        }
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Restore_Click(object sender, RoutedEventArgs e)
    {
        if (AlertBox.MessageBoxEx("Database files will be saved in the folder\n" + Settings.Global.DataPath + "\n\nProceed to restore Database ? ",
                "Database Location", MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
        {
            // The task is not awaited; RestoreDocsAsync reports its own errors and status.
            _ = RestoreDocsAsync();
        }
    }

    public async Task<bool> RestoreDocsAsync()
    {
        bool Done = false;
        // The button stays off after the run, whatever the outcome; another Search is needed to
        // enable it again.
        RestoreButton.IsEnabled = false;
        Message.Text = "Restoring Database. Please wait . . .";
        Wait.IconType = IconType.Wait;
        Wait.StartWait();
        SqlConnection Connection = null;
        try
        {
            // Database and file are passed as parameters. REPLACE overwrites an existing database
            // of that name, CHECKSUM verifies the backup's checksums, and STATS=1 reports progress
            // at each percent.
            string Sql = "RESTORE DATABASE @DATABASE FROM DISK = @FILE WITH REPLACE, STATS=1, CHECKSUM;";
            Connection = await ConnectionString.GetDocConnectionAsync(false);
            SqlCommand Command = new(Sql, Connection)
            {
                CommandTimeout = 0
            };
            _ = Command.Parameters.AddWithValue("@DATABASE", Database.Text);
            _ = Command.Parameters.AddWithValue("@FILE", BackupFile.Text);
            _ = await Command.ExecuteNonQueryAsync();
            Done = true;
        }
        catch (Exception Error)
        {
            Done = false;
            ExceptionMessage.ShowError(Error, Title);
        }
        finally
        {
            // The connection is closed and the wait icon stopped on every path; the icon then
            // switches to pass or fail.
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

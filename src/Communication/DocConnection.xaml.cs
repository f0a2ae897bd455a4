/*
 * Lets the user choose where attached documents are stored, test that connection, save it, and
 * back up or restore the documents database. Ticking Cloud unlocks a typed connection string;
 * unticking it clears and locks the field and enables Backup and Restore. SaveConnection stores
 * the string base64-encoded in Settings.DOCCon and creates the target database and the DOCS schema
 * tables if they are missing. It then records the string on the main database through
 * SaveConnectionAsync, and puts the old setting back if any step fails. Each long operation
 * disables the window and uses the Wait icon and Message text to show progress, then pass or fail.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
namespace Dorleno.Communication
{
    public partial class DocConnection : Window
    {
        public DocConnection()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);

        }
        /// <summary>
        /// Cloud_Checked ignores events until Window_Loaded has finished setting up the controls,
        /// including its own programmatic tick of Cloud.
        /// </summary>
        private bool Started = false;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(Settings.DOCCon))
            {
                // DOCCon is stored base64-encoded, so it is decoded for display.
                ConString.Text = Utility.Base64StringToString(Settings.DOCCon);
                ConString.IsReadOnly = false;
                CheckButton.IsEnabled = true;
                Cloud.IsChecked = true;
                // When a saved string exists, Backup and Restore start disabled; Cloud_Checked
                // enables them only while Cloud is unticked.
                Backup.IsEnabled = false;
                Restore.IsEnabled = false;
            }
            else
            {
                ConString.IsReadOnly = true;
                CheckButton.IsEnabled = false;
                Backup.IsEnabled = false;
                Restore.IsEnabled = false;
            }
            Started = true;
        }
        private void Cloud_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                // The handler reads Cloud.IsChecked instead of assuming a tick, so one body covers
                // both states. Ticked keeps the text editable and enables Check. Unticked clears
                // the text, locks the field and enables Backup and Restore.
                ConString.Text = (bool)Cloud.IsChecked ? ConString.Text : "";
                ConString.IsReadOnly = !(bool)Cloud.IsChecked;
                CheckButton.IsEnabled = (bool)Cloud.IsChecked;
                Backup.IsEnabled = !(bool)Cloud.IsChecked;
                Restore.IsEnabled = !(bool)Cloud.IsChecked;
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Check_Click(object sender, RoutedEventArgs e)
        {
            CheckConnection();
        }
        /// <summary>
        /// Opens a temporary connection straight from the typed text without touching Settings, and
        /// closes it in finally. Returns true only if OpenAsync succeeded; empty text raises an
        /// exception that the catch below shows.
        /// </summary>
        public async Task<bool> CheckConnection()
        {
            bool Done = false;
            IsEnabled = false;
            Message.Text = "Checking connectivity. Please wait . . .";
            Wait.IconType = IconType.Wait;
            Wait.StartWait();
            Microsoft.Data.SqlClient.SqlConnection Connection = null;
            try
            {
                string ConnectString = ConString.Text.Trim();
                if (!string.IsNullOrEmpty(ConnectString))
                {
                    Connection = new Microsoft.Data.SqlClient.SqlConnection(ConnectString);
                    await Connection.OpenAsync();
                    Done = true;
                }
                else
                {
                    throw new DorlenoException("Connection String is empty !");
                }
            }
            catch (Exception exc)
            {
                Done = false;
                ExceptionMessage.ShowError(exc, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                if (Done)
                {
                    Message.Text = "Connection succeeded.";
                    Wait.IconType = IconType.Pass;
                }
                else
                {
                    Message.Text = "Connection failed !";
                    Wait.IconType = IconType.Fail;
                }
                IsEnabled = true;
            }
            return Done;
        }
        /// <summary>
        /// DDL for DOCS.DOCUMENTS: each row holds a file's bytes in BINARYDATA, along with its
        /// name, extension, date, description, TYPE and EID, all with defaults.
        /// </summary>
        private string Documents()
        {
            return "CREATE TABLE DOCS.DOCUMENTS (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "TYPE CHAR(1) DEFAULT 'D', EID INT DEFAULT 0, NAME VARCHAR(50) DEFAULT '', EXTENSION VARCHAR(10) DEFAULT '', " +
                   "DATE DATETIME DEFAULT GETDATE(), DESCRIPTION VARCHAR(100) DEFAULT '', BINARYDATA VARBINARY(MAX))";
        }
        /// <summary>
        /// DDL for DOCS.APPLICATIONS, which maps a file extension to an application name.
        /// </summary>
        private string Applications()
        {
            return "CREATE TABLE DOCS.APPLICATIONS (ID INT IDENTITY PRIMARY KEY CLUSTERED, EXTENSION VARCHAR(10) DEFAULT '', APP VARCHAR(50) DEFAULT '')";
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("P L E A S E    N O T E\n\n" +
                                      "Make sure that the database selected is\n" +
                                      "used exclusively for storing Attached Documents.\n\n" +
                                      "The required tables that are not present in the database\n" +
                                      "will be created after a successful connection.\n\n" +
                                      "Are you sure you want to proceed ?", "Documents Database", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Not awaited; SaveConnection reports its own outcome in the Message text and the
                // Wait icon.
                SaveConnection();
            }
        }
        public async Task<bool> SaveConnection()
        {
            bool Done = false;
            IsEnabled = false;
            Message.Text = "Saving data. Please wait . . .";
            Wait.IconType = IconType.Wait;
            Wait.StartWait();
            // Kept so the finally block can restore the setting if any later step fails.
            string PreviousDOCCon = Settings.DOCCon;
            Microsoft.Data.SqlClient.SqlConnection Connection = null;
            try
            {
                string ConnectString = ConString.Text.Trim();
                // DOCCon is set before the connection is opened, so GetDocConnectionAsync uses the
                // new value. If a later step fails, the previous value is put back.
                Settings.DOCCon = string.IsNullOrEmpty(ConnectString) ? "" : Utility.StringToBase64String(ConnectString);
                Connection = await ConnectionString.GetDocConnectionAsync(false);
                Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand("SELECT NAME FROM SYS.DATABASES;", Connection);
                Command.CommandTimeout = 0;
                Microsoft.Data.SqlClient.SqlDataAdapter Adapter = new Microsoft.Data.SqlClient.SqlDataAdapter(Command);
                bool IsPresent = false;
                // Only when no string was entered, so DOCCon is "", does the code look up the
                // database named by GetDocDatabase, create it if absent, and switch to it with
                // USE. The comparison uses the upper-cased name from SYS.DATABASES.
                if (string.IsNullOrEmpty(Settings.DOCCon))
                {
                    foreach (System.Data.DataRow Row in (await AsyncSQL.GetTable(Adapter)).Rows)
                    {
                        if (((string)Row["NAME"]).ToUpper() == ConnectionString.GetDocDatabase())
                        {
                            IsPresent = true;
                            break;
                        }
                    }
                    if (!IsPresent)
                    {
                        // Each ']' is doubled so the name stays valid inside a bracketed
                        // identifier: a name A]B becomes [A]]B].
                        Command.CommandText = "CREATE DATABASE [" + ConnectionString.GetDocDatabase().Replace("]", "]]") + "];";
                        await Command.ExecuteNonQueryAsync();
                    }
                    Command.CommandText = "USE [" + ConnectionString.GetDocDatabase().Replace("]", "]]") + "];";
                    await Command.ExecuteNonQueryAsync();
                }
                // Reset before reusing the flag for the table search.
                IsPresent = false;
                // SYS.TABLES lists the tables of the connection's current database, which is the
                // documents database after the USE above.
                Command = new Microsoft.Data.SqlClient.SqlCommand("SELECT NAME FROM SYS.TABLES;", Connection);
                Command.CommandTimeout = 0;
                Adapter = new Microsoft.Data.SqlClient.SqlDataAdapter(Command);
                foreach (System.Data.DataRow Row in (await AsyncSQL.GetTable(Adapter)).Rows)
                {
                    // Only the presence of DOCUMENTS decides the next step. If it exists, no
                    // schema, APPLICATIONS table or default rows are created.
                    if (((string)Row["NAME"]).ToUpper() == "DOCUMENTS")
                    {
                        IsPresent = true;
                        break;
                    }
                }
                // The order matters: the schema must exist before the tables inside it, and
                // APPLICATIONS before the rows inserted into it.
                if (!IsPresent)
                {
                    // In SQL Server, IDENTITY_CACHE = OFF stops identity values from jumping after
                    // a restart, so document IDs stay consecutive.
                    Command.CommandText = "ALTER DATABASE SCOPED CONFIGURATION SET IDENTITY_CACHE = OFF;";
                    await Command.ExecuteNonQueryAsync();

                    Command.CommandText = "CREATE SCHEMA DOCS;";
                    await Command.ExecuteNonQueryAsync();

                    Command.CommandText = Documents();
                    await Command.ExecuteNonQueryAsync();

                    Command.CommandText = Applications();
                    await Command.ExecuteNonQueryAsync();

                    // Default mappings use upper-case extensions without the dot, for example
                    // 'PDF' maps to chrome.exe.
                    Command.CommandText = "INSERT INTO DOCS.APPLICATIONS (EXTENSION, APP) VALUES ('TXT','notepad.exe')";
                    await Command.ExecuteNonQueryAsync();

                    Command.CommandText = "INSERT INTO DOCS.APPLICATIONS (EXTENSION, APP) VALUES ('CSV','notepad.exe')";
                    await Command.ExecuteNonQueryAsync();

                    Command.CommandText = "INSERT INTO DOCS.APPLICATIONS (EXTENSION, APP) VALUES ('PDF','chrome.exe')";
                    await Command.ExecuteNonQueryAsync();

                    Command.CommandText = "INSERT INTO DOCS.APPLICATIONS (EXTENSION, APP) VALUES ('PNG','chrome.exe')";
                    await Command.ExecuteNonQueryAsync();

                    Command.CommandText = "INSERT INTO DOCS.APPLICATIONS (EXTENSION, APP) VALUES ('JPG','chrome.exe')";
                    await Command.ExecuteNonQueryAsync();

                    Command.CommandText = "INSERT INTO DOCS.APPLICATIONS (EXTENSION, APP) VALUES ('BMP','chrome.exe')";
                    await Command.ExecuteNonQueryAsync();

                    Command.CommandText = "INSERT INTO DOCS.APPLICATIONS (EXTENSION, APP) VALUES ('GIF','chrome.exe')";
                    await Command.ExecuteNonQueryAsync();

                    Command.CommandText = "INSERT INTO DOCS.APPLICATIONS (EXTENSION, APP) VALUES ('RTF','wordpad.exe')";
                    await Command.ExecuteNonQueryAsync();

                    Command.CommandText = "INSERT INTO DOCS.APPLICATIONS (EXTENSION, APP) VALUES ('XLSX','excel.exe')";
                    await Command.ExecuteNonQueryAsync();

                    Command.CommandText = "INSERT INTO DOCS.APPLICATIONS (EXTENSION, APP) VALUES ('DOCX','winword.exe')";
                    await Command.ExecuteNonQueryAsync();

                    Command.CommandText = "INSERT INTO DOCS.APPLICATIONS (EXTENSION, APP) VALUES ('PPTX','powerpnt.exe')";
                    await Command.ExecuteNonQueryAsync();

                    Command.CommandText = "INSERT INTO DOCS.APPLICATIONS (EXTENSION, APP) VALUES ('JSON','notepad.exe')";
                    await Command.ExecuteNonQueryAsync();
                }
                // The result of recording the string on the main database decides Done, so a
                // failure here also rolls back DOCCon.
                Done = await SaveConnectionAsync(Settings.DOCCon);
            }
            catch (Exception exc)
            {
                Done = false;
                ExceptionMessage.ShowError(exc, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                if (Done)
                {
                    Message.Text = "Saved. Please click on Exit.";
                    Wait.IconType = IconType.Pass;
                }
                else
                {
                    // Rolls back to the value held before this attempt, so a failed save leaves
                    // the earlier connection in use.
                    Settings.DOCCon = PreviousDOCCon;
                    Message.Text = "Could not save !";
                    Wait.IconType = IconType.Fail;
                }
                IsEnabled = true;
            }
            return Done;
        }
        /// <summary>
        /// Runs ONEX.SAVEDOCCONSTRING with the current operator, the session and the given string
        /// over the main connection. Errors are shown here and returned as false instead of being
        /// thrown.
        /// </summary>
        public async Task<bool> SaveConnectionAsync(string ConnectString)
        {
            bool Done = false;
            Microsoft.Data.SqlClient.SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand("EXEC ONEX.SAVEDOCCONSTRING @OPERATOR, @SESSION, @CONSTRING; ", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@CONSTRING", ConnectString);
                await Command.ExecuteNonQueryAsync();
                Done = true;
            }
            catch (Exception exc)
            {
                Done = false;
                ExceptionMessage.ShowError(exc, "");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            return Done;
        }
        /// <summary>
        /// Backs up the documents database to a .BAK file named after the database in
        /// Settings.Global.DataPath, then shows pass or fail.
        /// </summary>
        public async Task<bool> BackupDocumentsAsync()
        {
            bool Done = false;
            // For example, a database name X gives <DataPath>\X.BAK.
            string DataPath = Settings.Global.DataPath + "\\" + ConnectionString.GetDocDatabase() + ".BAK";
            IsEnabled = false;
            Wait.IconType = IconType.Wait;
            Wait.StartWait();
            Microsoft.Data.SqlClient.SqlConnection Connection = null;
            try
            {
                Printer.CheckDataPath();
                if (System.IO.File.Exists(DataPath))
                {
                    // SQL Server appends backup sets to an existing file by default, so removing
                    // the old file first leaves only this backup in it.
                    System.IO.File.Delete(DataPath);
                }
                // The path is passed as the @PATH parameter and the database name is
                // bracket-escaped. STATS=1 reports progress at every percent, and CHECKSUM
                // verifies page checksums while writing.
                string Sql = "BACKUP DATABASE [" + ConnectionString.GetDocDatabase().Replace("]", "]]") + "] TO DISK = @PATH WITH NAME = N'" + "DOCS" + "', STATS=1, CHECKSUM;";
                Connection = await ConnectionString.GetDocConnectionAsync(false);
                Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand(Sql, Connection);
                Command.Parameters.AddWithValue("@PATH", DataPath);
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();
                Done = true;
            }
            catch (Exception exc)
            {
                Done = false;
                ExceptionMessage.ShowError(exc, "Backup");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                IsEnabled = true;
                if (Done)
                {
                    Message.Text = "Backup Database succeeded.";
                    Wait.IconType = IconType.Pass;
                }
                else
                {
                    Message.Text = "Backup Database failed !";
                    Wait.IconType = IconType.Fail;
                }
            }
            return Done;
        }
        private void Backup_Click(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Backup\nDocuments Database ?", "Backup", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Not awaited; BackupDocumentsAsync shows its own errors and result.
                BackupDocumentsAsync();
            }
        }
        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the restore dialog modally, owned by this window.
                RestoreDocs RD = new RestoreDocs();
                RD.Owner = this;
                RD.ShowDialog();
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "Restore");
            }
        }
    }
}

/*
 * Lists, adds, deletes, copies, opens and describes documents stored as binary rows in the
 * documents database, for the entity in EId and the category in Type, which the caller sets before
 * the window loads. On load, CheckInitialisedAsync confirms the documents database is reachable
 * and then calls GetDocsAsync. GetDocsAsync refills Docs, which is bound to DocList, and Apps,
 * which maps extensions to applications. Each insert, delete or description update runs in its own
 * serializable transaction and then reloads through GetDocsAsync, which reselects a row from
 * LastIndex. StartWait and StopWait bracket database work by disabling the whole window.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;

using Microsoft.Data.SqlClient;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using System.Threading.Tasks;


namespace Dorleno.Communication
{
    // <summary>
    // Interaction logic for Attachments
    // </summary>
    public partial class Attachments : Window
    {
        /// <summary>
        /// Id of the entity whose documents are listed; GetDocsAsync filters on it and Save_File
        /// stores it with each new row.
        /// </summary>
        public int EId = 0;
        /// <summary>
        /// Bound to DocList in Window_Loaded, so a DocList.SelectedIndex is used directly as an
        /// index into Docs throughout the window.
        /// </summary>
        private ObservableCollection<GeneralClass> Docs;
        /// <summary>
        /// Extension and application pairs parsed from the APPLICATIONS bulk data row; View_Click
        /// searches it to choose the program that opens a document.
        /// </summary>
        private ObservableCollection<GeneralClass> Apps;
        /// <summary>
        /// Row position to reselect after a reload; Save_File and Delete_File move it before
        /// reloading, and SetIndex clamps it into range.
        /// </summary>
        private int LastIndex = 0;
        /// <summary>
        /// False while GetDocsAsync clears and refills Docs, so Selection_Changed ignores the
        /// selection changes caused by rebuilding the list.
        /// </summary>
        private bool Started = false;
        public string EntityName = "";
        /// <summary>
        /// Category stored with each document and used to filter the list; "U" also changes the
        /// caption to User Documents.
        /// </summary>
        public string Type = "D";

        public Attachments()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// EId, EntityName and Type are read here, so callers must set them before the window is
        /// shown. The collections are created before binding, and CheckInitialisedAsync is started
        /// without being awaited.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Type == "U")
            {
                Caption.Text = "User Documents";
            }
            EName.Text = EntityName;
            Docs = [];
            Apps = [];
            DocList.ItemsSource = Docs;
            _ = CheckInitialisedAsync();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Disabling the window keeps the user from starting a second database operation while one
        /// is still awaiting.
        /// </summary>
        private void StartWait()
        {
            Wait.IconType = IconType.Wait;
            Wait.StartWait();
            IsEnabled = false;
        }

        private void StopWait()
        {
            Wait.StopWait();
            IsEnabled = true;
        }

        /// <summary>
        /// When Settings.DOCCon is empty, it connects with GetDocConnectionAsync(false) and
        /// searches sys.databases for the documents database. A non-empty DOCCon counts as present
        /// without a query. Any failure counts as absent. When absent, it tells the user how to
        /// initialise the database and disables ControlPanel. Otherwise it loads the documents.
        /// </summary>
        private async Task<bool> CheckInitialisedAsync()
        {
            bool IsPresent = false;
            StartWait();
            SqlConnection Connection = null;
            try
            {
                if(string.IsNullOrEmpty(Settings.DOCCon))
                {
                    Connection = await ConnectionString.GetDocConnectionAsync(false);
                    DataTable Results;

                    SqlCommand Load = new("SELECT NAME FROM SYS.DATABASES;", Connection)
                    {
                        CommandTimeout = 0
                    };

                    SqlDataAdapter Adapter = new(Load);
                    Results = await Adapter.GetTable();
                    foreach (DataRow Row in Results.Rows)
                    {
                        // Only the server's name is upper-cased, so a match requires
                        // GetDocDatabase to return its name in upper case.
                        if (((string)Row["NAME"]).ToUpper() == ConnectionString.GetDocDatabase())
                        {
                            IsPresent = true;
                            break;
                        }
                    }
                }
                else
                {
                    IsPresent = true;
                }
            }
            catch (Exception ex)
            {
                IsPresent = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Connection is still null when DOCCon was set or when connecting failed, and
                // CloseConnection is called anyway.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            if (!IsPresent)
            {
                _ = AlertBox.MessageBoxEx("Select\nSettings > Attachments\nto initialise Attached Documents Database !", "Attachments", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // The load runs after StopWait, so its own StartWait and StopWait pair starts from
                // an enabled window.
                _ = await GetDocsAsync();
            }
            ControlPanel.IsEnabled = IsPresent;
            return IsPresent;
        }

        /// <summary>
        /// Divides by 1024 at most twice, because each test is a strict greater-than. For example,
        /// 500 gives "500 bytes", 1024 stays "1024 bytes", 2048 gives "2.00 kb", and 3145728
        /// becomes 3072 and then "3.00 mb". The number format follows the current culture.
        /// </summary>
        private string GetSize(long Bytes)
        {
            decimal Sz = Bytes;
            string Units = "";

            if (Sz > 1024)
            {
                Sz /= 1024;
                Units = "kb";
            }

            if (Sz > 1024)
            {
                Sz /= 1024;
                Units = "mb";
            }

            return string.IsNullOrEmpty(Units) ? Sz.ToString("F0") + " bytes" : Sz.ToString("F2") + " " + Units;
        }

        /// <summary>
        /// Clears both collections, then reads the rows for EId and Type from the documents
        /// database. It then reads the APPLICATIONS text from the main connection's bulk data and
        /// parses it with GeneralClass.GetApplist. The finally block always restores the selection
        /// and sets Started, even after a failure, so the list stays usable with whatever rows were
        /// loaded.
        /// </summary>
        public async Task<bool> GetDocsAsync()
        {
            bool Result = false;
            // Selection events fired by Clear and Add are ignored until the finally block sets
            // this back to true.
            Started = false;
            SqlConnection DocConnection = null;
            SqlConnection LedConnection = null;
            DataTable Results;

            StartWait();

            try
            {
                Docs.Clear();
                Apps.Clear();

                DocConnection = await ConnectionString.GetDocConnectionAsync(true);
                // Ordering by ID keeps the list order the same between reloads, which LastIndex
                // depends on to reselect the same position. SIZE is the stored byte count,
                // formatted by GetSize.
                SqlCommand Load = new("SELECT ID, NAME, EXTENSION, DATE, DESCRIPTION, LEN(BINARYDATA) AS SIZE FROM DOCS.DOCUMENTS WHERE EID = "
                    + EId.ToString() + " AND TYPE = @TYPE ORDER BY ID;", DocConnection)
                {
                    CommandTimeout = 0
                };
                Load.Parameters.AddWithValue("@TYPE", Type ?? "");
                SqlDataAdapter Adapter = new(Load);
                Results = await Adapter.GetTable();
                foreach (DataRow Row in Results.Rows)
                {
                    // Each cast needs a non-null column value. A DBNull throws here, the catch
                    // below reports it, and Docs keeps only the rows added before it.
                    Docs.Add(new GeneralClass
                        {
                            ID = (int)Row["ID"],
                            Name = (string)Row["NAME"],
                            Extension = (string)Row["EXTENSION"],
                            Date = ((DateTime)Row["DATE"]).ToString(Settings.Global.DateTimeFormatString),
                            Size = GetSize((long)Row["SIZE"]),
                            Description = (string)Row["DESCRIPTION"]
                        }
                    );
                }
                LedConnection = await ConnectionString.GetConnectionAsync();
                SqlCommand SCApps = new("SELECT TEXTDATA FROM ONEX.BULKDATA WHERE NAME = 'APPLICATIONS'", LedConnection);
                object Data = await SCApps.ExecuteScalarAsync();
                // With no APPLICATIONS row, the scalar is null and Apps stays empty, so View_Click
                // reports that no application is selected.
                if (Data != null && Data != DBNull.Value)
                {
                    foreach (GeneralClass Data2 in GeneralClass.GetApplist((string)Data))
                    {
                        Apps.Add(Data2);
                    }
                }
                Result = true;
            }
            catch (Exception Ex)
            {
                Result = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(DocConnection);
                ConnectionString.CloseConnection(LedConnection);
                StopWait();
                // Runs after both success and failure, so LastIndex is clamped against whatever
                // Docs now holds.
                SetDescription(true);
                // Set after SetDescription, so the selection change raised by SetIndex is ignored
                // and does not run SetDescription a second time.
                Started = true;
            }
            return Result;
        }

        /// <summary>
        /// When IsRefresh is true, the saved position is restored first. LastIndex then records the
        /// current selection, which is -1 if rows exist but none is selected, or 0 when the list is
        /// empty.
        /// </summary>
        private void SetDescription(bool IsRefresh = false)
        {
            if (IsRefresh)
            {
                SetIndex();
            }
            LastIndex = Docs.Count > 0 ? DocList.SelectedIndex : 0;
            Description.Text = "";
            if (Docs.Count > 0 && DocList.SelectedIndex >= 0)
            {
                Description.Text = Docs[DocList.SelectedIndex].Description;
            }
            // Returning to read-only drops any unsaved edit whenever the selection changes or the
            // list reloads.
            Description.IsReadOnly = true;
        }

        /// <summary>
        /// Clamps LastIndex into the range 0 to Count-1 before selecting that row. For example,
        /// deleting row 0 makes Delete_File set LastIndex to -1, and it is raised to 0 here. With
        /// an empty list, the selection is left alone.
        /// </summary>
        private void SetIndex()
        {
            if (Docs.Count > 0)
            {
                if (LastIndex >= Docs.Count)
                {
                    LastIndex = Docs.Count - 1;
                }
                if (LastIndex < 0)
                {
                    LastIndex = 0;
                }

                DocList.SelectedIndex = LastIndex;
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _ = GetDocsAsync();
        }

        /// <summary>
        /// Shows a confirmation with the full path and then starts Save_File without awaiting it. A
        /// DorlenoException for a missing extension goes to the same error box.
        /// </summary>
        private void Add_Doc(object sender, RoutedEventArgs e)
        {
            try
            {
                // FileExplorer with true is used as the open-file picker here; the call with false
                // in Copy_File is used to choose a folder.
                string FileName = Utility.FileExplorer(this, true, "*.*");

                if (!string.IsNullOrEmpty(FileName))
                {
                    FileInfo FI = new(FileName);
                    // Requires at least one character after the dot, because Save_File strips the
                    // dot with Extension[1..] and stores the remaining characters as the type.
                    if (FI.Extension.Length <= 1)
                    {
                        throw new DorlenoException("File has no extension !");
                    }

                    if (AlertBox.MessageBoxEx("Add document\n" + FileName + " ?", "Add Document", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        _ = Save_File(FileName);
                    }
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
        }

        /// <summary>
        /// Reads the whole file into memory and closes it before opening the connection. It inserts
        /// the file's name without its extension, the upper-cased extension without its dot, Type
        /// and EId in a serializable transaction. It then reloads with LastIndex pointing one past
        /// the previous last row.
        /// </summary>
        public async Task<bool> Save_File(string FileName)
        {
            bool Result = false;
            SqlConnection Connection = null;
            SqlTransaction SaveTransaction = null;
            FileStream F = null;
            BinaryReader B = null;

            StartWait();
            try
            {
                FileInfo FI = new(FileName);
                string Extension = FI.Extension;

                // FileShare.ReadWrite allows reading a file that another program still has open
                // for writing.
                F = File.Open(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // The byte count is truncated to int; it sets both the read length and the
                // VarBinary parameter size.
                int FileSize = (int)F.Length;
                B = new BinaryReader(F);
                byte[] Contents = B.ReadBytes(FileSize);
                B.Close();
                B = null;
                F.Close();
                F = null;

                Connection = await ConnectionString.GetDocConnectionAsync(true);
                SaveTransaction = Connection.BeginTransaction(IsolationLevel.Serializable);
                SqlCommand SCSave = new("INSERT INTO DOCS.DOCUMENTS (TYPE, EID, NAME, EXTENSION, BINARYDATA) VALUES (@TYPE, @EID, @NAME, @EXTENSION, @BINARYDATA);", Connection)
                {
                    CommandTimeout = 0,
                    Transaction = SaveTransaction
                };
                SCSave.Parameters.AddWithValue("@TYPE", Type);
                SCSave.Parameters.AddWithValue("@EID", EId);
                // For example, "Report.final.pdf" has Extension ".pdf", so NAME is "Report.final"
                // and EXTENSION is "PDF".
                SCSave.Parameters.AddWithValue("@NAME", FI.Name[..(FI.Name.Length - Extension.Length)]);
                SCSave.Parameters.AddWithValue("@EXTENSION", Extension[1..].ToUpper());
                _ = SCSave.Parameters.Add("@BINARYDATA", SqlDbType.VarBinary, FileSize);
                SCSave.Parameters["@BINARYDATA"].Value = Contents;

                _ = await SCSave.ExecuteNonQueryAsync();
                SaveTransaction.Commit();
                // Clearing the transaction after Commit lets the catch block roll back only work
                // that has not been committed.
                SaveTransaction = null;

                // The old count is the index the new row takes if it sorts last by ID; SetIndex
                // clamps it otherwise.
                LastIndex = Docs.Count;
                // The nested GetDocsAsync calls StopWait in its own finally, which re-enables the
                // window before this method's finally runs.
                Result = await GetDocsAsync();
            }
            catch (Exception Ex)
            {
                Result = false;
                if (SaveTransaction != null)
                {
                    try
                    {
                        SaveTransaction.Rollback();
                        SaveTransaction = null;
                    }
                    catch (Exception Ex2)
                    {
                        ExceptionMessage.ShowError(Ex2, "Error : Rollback");
                    }
                }
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                B?.Close();
                F?.Close();
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            return Result;
        }

        private void Delete_Doc(object sender, RoutedEventArgs e)
        {
            // The short-circuit checks that the selected index is valid before the prompt reads
            // the document's name from Docs.
            if (Docs.Count > 0 && DocList.SelectedIndex >= 0 && AlertBox.MessageBoxEx("Delete\n" + Docs[DocList.SelectedIndex].Name + " ?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                _ = Delete_File();
            }
        }

        /// <summary>
        /// Deletes the selected row by ID in a serializable transaction. It then decrements
        /// LastIndex, so the reload selects the row before the deleted one, or row 0 after SetIndex
        /// clamps -1. The ID is read after StartWait has disabled the window.
        /// </summary>
        public async Task<bool> Delete_File()
        {
            bool Result = false;
            SqlConnection Connection = null;
            SqlTransaction SaveTransaction = null;

            StartWait();
            try
            {
                int Id = Docs[DocList.SelectedIndex].ID;
                Connection = await ConnectionString.GetDocConnectionAsync(true);
                SaveTransaction = Connection.BeginTransaction(IsolationLevel.Serializable);
                SqlCommand SCSave = new("DELETE FROM DOCS.DOCUMENTS WHERE ID = "
                    + Id.ToString() + ";", Connection)
                {
                    CommandTimeout = 0,
                    Transaction = SaveTransaction
                };

                _ = await SCSave.ExecuteNonQueryAsync();
                SaveTransaction.Commit();
                SaveTransaction = null;

                LastIndex--;
                Result = await GetDocsAsync();
            }
            catch (Exception Ex)
            {
                Result = false;
                if (SaveTransaction != null)
                {
                    try
                    {
                        SaveTransaction.Rollback();
                        SaveTransaction = null;
                    }
                    catch (Exception Ex2)
                    {
                        ExceptionMessage.ShowError(Ex2, "Error : Rollback");
                    }
                }
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            return Result;
        }

        /// <summary>
        /// Runs synchronously: it fetches the selected document's bytes and writes them to
        /// FileName. The &amp;&amp; short-circuit calls SaveFile only when the fetch succeeded; a
        /// failed fetch has already been reported here.
        /// </summary>
        private bool CopyFile(string FileName)
        {
            byte[] File = null;
            bool Result = false;
            SqlConnection Connection = null;

            try
            {
                int Id = Docs[DocList.SelectedIndex].ID;
                Connection = ConnectionString.GetDocConnection(true);
                SqlCommand Load = new("SELECT BINARYDATA FROM DOCS.DOCUMENTS WHERE ID = "
                    + Id.ToString(), Connection);

                // If no row has this ID, the scalar is null and File stays null. SaveFile's Write
                // then throws, and SaveFile reports the error.
                File = (byte[])Load.ExecuteScalar();
                Result = true;
            }
            catch (Exception Ex)
            {
                Result = false;
                ExceptionMessage.ShowError(Ex, "Download File");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            return Result && SaveFile(FileName, File);
        }

        /// <summary>
        /// File.OpenWrite does not truncate an existing file. Both callers make sure the target is
        /// absent first: Copy_File refuses existing files, and View_Click deletes the old temp
        /// copy. Errors are reported and return false.
        /// </summary>
        private bool SaveFile(string FileName, byte[] Data)
        {
            bool Result = false;
            FileStream Fs = null;
            BinaryWriter Br = null;

            try
            {
                Fs = File.OpenWrite(FileName);
                Br = new BinaryWriter(Fs);
                Br.Write(Data);
                Br.Flush();
                Br.Close();
                Br = null;
                Fs.Close();
                Fs = null;
                Result = true;
            }
            catch (Exception Ex)
            {
                Result = false;
                ExceptionMessage.ShowError(Ex, "Download File");
            }
            finally
            {
                Br?.Close();
                Fs?.Close();
            }
            return Result;
        }

        /// <summary>
        /// Asks for confirmation and then a folder. It refuses to overwrite a file of the same name
        /// and copies only when the target is absent. The success message appears only when
        /// CopyFile returns true, because failures are already reported inside.
        /// </summary>
        private void Copy_File(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Docs.Count > 0 && DocList.SelectedIndex >= 0)
                {
                    string DocName = Docs[DocList.SelectedIndex].Name + "." + Docs[DocList.SelectedIndex].Extension;
                    if (AlertBox.MessageBoxEx("Copy\n" + DocName + " ?", "Copy", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        string Path = Utility.FileExplorer(this, false, "");
                        if (!string.IsNullOrEmpty(Path))
                        {
                            // The local variable Path hides System.IO.Path, so the static Combine
                            // needs its full name here.
                            DocName = System.IO.Path.Combine(Path, DocName);
                            if (!File.Exists(DocName))
                            {
                                if (CopyFile(DocName))
                                {
                                    _ = AlertBox.MessageBoxEx("Copied the selected file to\n" + DocName, "Copy", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                            }
                            else
                            {
                                _ = AlertBox.MessageBoxEx("Can not copy.\n" + DocName + "\nalready exists !", "Copy", MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
        }

        /// <summary>
        /// Takes the first Apps entry whose extension matches, ignoring case. It copies the
        /// document to a temp file named TEMP, then the operator, then the extension, in the data
        /// path. The application is launched after the try block, and only when the copy succeeded.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            bool IsCopied = false;
            string App = "";
            string FileName;
            string RequestedName = "";
            string TempName = "";

            try
            {
                if (Docs.Count > 0 && DocList.SelectedIndex >= 0)
                {
                    RequestedName = Docs[DocList.SelectedIndex].Name + "." + Docs[DocList.SelectedIndex].Extension;
                    if (AlertBox.MessageBoxEx("Open\n" + RequestedName + " ?", "Open", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        foreach (GeneralClass Data in Apps)
                        {
                            if (Data.Extension.ToUpper() == Docs[DocList.SelectedIndex].Extension.ToUpper())
                            {
                                App = Data.Application;
                                break;
                            }
                        }
                        if (string.IsNullOrEmpty(App))
                        {
                            _ = AlertBox.MessageBoxEx("No Application is\nselected for " + Docs[DocList.SelectedIndex].Extension.ToUpper() + " files !\n\nPlease click on Applications to add one.", "Open", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else
                        {
                            Printer.CheckDataPath();
                            // One temp name per operator and extension means opening another
                            // document of the same type replaces the earlier copy. If that copy is
                            // still held open, File.Delete throws and the error is shown instead.
                            TempName = "TEMP" + Settings.Operator.ToString() + "." + Docs[DocList.SelectedIndex].Extension;
                            FileName = Settings.Global.DataPath + "\\" + TempName;
                            if (File.Exists(FileName))
                            {
                                File.Delete(FileName);
                            }
                            IsCopied = CopyFile(FileName);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }

            if (IsCopied)
            {
                OpenFile(TempName, App);
            }
        }

        /// <summary>
        /// Receives only the temp file name and joins it to DataPath again. The quotes keep a path
        /// containing spaces together as one argument to the application.
        /// </summary>
        private void OpenFile(string FileName, string Application)
        {
            try
            {
                ProcessStartInfo PS = new()
                {
                    FileName = Application,
                    WindowStyle = ProcessWindowStyle.Normal,
                    Arguments = "\"" + Settings.Global.DataPath + "\\" + FileName + "\""
                };

                Process.Start(PS);
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Open File");
            }
        }

        /// <summary>
        /// Only administrators may open NewApp. A full reload follows, so Apps reflects any
        /// applications added in the dialog, and Docs is refreshed too.
        /// </summary>
        private void App_Click(object sender, RoutedEventArgs e)
        {
            if (AccessControl.Administrator)
            {
                try
                {
                    NewApp Win = new()
                    {
                        Owner = this,
                    };

                    _ = Win.ShowDialog();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, "Error");
                }
                _ = GetDocsAsync();
            }
            else
            {
                _ = AlertBox.MessageBoxEx("Access denied !", "Applications", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                SetDescription();
            }
        }

        /// <summary>
        /// Unlocks the description box; Save_Desc writes to the database only while it is unlocked.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            Description.IsReadOnly = false;
        }

        private void Save_Desc(object sender, RoutedEventArgs e)
        {
            // Locking again before the save starts means a second click does not queue another
            // update.
            if (!Description.IsReadOnly)
            {
                Description.IsReadOnly = true;
                if (Docs.Count > 0 && DocList.SelectedIndex >= 0)
                {
                    _ = SaveDescAsync();
                }
            }
        }

        /// <summary>
        /// Trims the text and updates the selected row's description in a serializable transaction,
        /// then reloads. The reload reselects the same row, because SetDescription last recorded it
        /// in LastIndex.
        /// </summary>
        public async Task<bool> SaveDescAsync()
        {
            bool Result = false;
            SqlConnection Connection = null;
            SqlTransaction SaveTransaction = null;

            StartWait();
            try
            {
                int Id = Docs[DocList.SelectedIndex].ID;
                string Desc = Description.Text.Trim();
                Connection = await ConnectionString.GetDocConnectionAsync(true);
                SaveTransaction = Connection.BeginTransaction(IsolationLevel.Serializable);
                SqlCommand SCSave = new("UPDATE DOCS.DOCUMENTS SET DESCRIPTION = @DESCRIPTION WHERE ID = "
                    + Id.ToString() + ";", Connection)
                {
                    CommandTimeout = 0,
                    Transaction = SaveTransaction
                };
                SCSave.Parameters.AddWithValue("@DESCRIPTION", Desc);

                _ = await SCSave.ExecuteNonQueryAsync();
                SaveTransaction.Commit();
                SaveTransaction = null;

                Result = await GetDocsAsync();
            }
            catch (Exception Ex)
            {
                Result = false;
                if (SaveTransaction != null)
                {
                    try
                    {
                        SaveTransaction.Rollback();
                        SaveTransaction = null;
                    }
                    catch (Exception Ex2)
                    {
                        ExceptionMessage.ShowError(Ex2, "Error : Rollback");
                    }
                }
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            return Result;
        }
    }
}

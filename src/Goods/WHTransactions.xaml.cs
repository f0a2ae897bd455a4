/*
 * Lists stock movement documents for the chosen warehouse, document type and date range, and runs
 * the actions on the selected row. Loading fills the warehouse list, turns the two pickers into a
 * date-sort range through a database function, and hands the built filter to the main grid's SQL
 * browse; every change of option goes through the same SetFilterAsync path. Two overlays sit on
 * top of the main panel and share ReturnToMain to close. The print overlay works on an in-memory
 * table of linked documents. The progress overlay fills a shared line list and a bin total table,
 * keyed by the docid and seqno fields that Progress_Click sets before loading.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class WHTransactions : Window
    {
        /// <summary>
        /// Source of WCombo, so an index in WCombo.SelectedIndex is also an index into this
        /// collection; it is cleared and refilled in place, never replaced, to keep that binding.
        /// </summary>
        private ObservableCollection<GeneralClass> Warehouses;
        /// <summary>
        /// Bounds returned by ONEX.GETDATESORT for the From and To pickers; GetFilterAsync compares
        /// DATESORT against them as inclusive text bounds.
        /// </summary>
        private string FromDate = "";
        private string ToDate = "";
        /// <summary>
        /// Form ID to preselect in the Forms box; it stays 0 unless Settings.PrintForm is positive
        /// when AddForms runs.
        /// </summary>
        public int PrintForm;
        public List<PrintForm> PrintForms;

        /// <summary>
        /// Rows of the print overlay; BuildTable creates it once and the print grid's BrowseTable
        /// keeps using the same instance, so it is only cleared and refilled.
        /// </summary>
        private DataTable T;

        /// <summary>
        /// Document ID and sequence number taken from the main grid by Progress_Click and reused by
        /// GetRowsAsync on every Progress refresh.
        /// </summary>
        private int docid;
        private int seqno;

        /// <summary>
        /// Holds the option and date handlers back while GetWarehousesAsync is filling the combos,
        /// so that setting WCombo.SelectedIndex does not start a second filter load.
        /// </summary>
        private bool Started;

        /// <summary>
        /// Backing lists of the progress and bin grids, bound once through BrowseList, so they are
        /// cleared and refilled rather than replaced; binrows holds the per-bin totals that
        /// BIN_Click filters.
        /// </summary>
        private List<Object> Lines = new List<Object>();
        private List<Object> BINLines = new List<Object>();
        private DataTable binrows = new DataTable();

        public WHTransactions()
        {
            // Window settings are applied after InitializeComponent so the named XAML elements
            // already exist.
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #region Common Entries
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Setup order matters: the combos need their sources, and every grid needs its columns
            // and Start call before the async warehouse load runs a filter and a Reset against
            // them.
            try
            {
                Warehouses = new ObservableCollection<GeneralClass>();
                WCombo.ItemsSource = Warehouses;
                // The document type list is the combo's source, so GetWTDocument can read the ID
                // at the same index.
                WHTCombo.ItemsSource = Settings.WTransactions;
                WHTCombo.SelectedIndex = 0;
                PrintForms = new List<PrintForm>();
                AddForms();


                // The print table must exist before StartPrintGrid binds it to the print grid.
                BuildTable();
                StartPrintGrid();
                PrintBorder.Visibility = Visibility.Hidden;

                // The progress grid header for the Delivered column reads GetWTDocument here, so
                // WHTCombo has to be at index 0 before this call.
                StartPGrid();
                StartBGrid();
                ProgressBorder.Visibility = Visibility.Hidden;

                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            // Runs after the try block so warehouses still load if grid setup threw; its returned
            // task is not awaited and it shows its own errors.
            GetWarehousesAsync();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void PushFocus()
        {
            WHTransGrid.Focus();
        }
        #endregion

        #region Common Entries

        /// <summary>
        /// Resets the status text to its processing message, shows it, and disables the whole
        /// window with a wait cursor until StopWait.
        /// </summary>
        public void StartWait()
        {
            ReSetMessage();
            Message.Visibility = Visibility.Visible;

            Wait.StartWait();
            Cursor = Cursors.Wait;
            IsEnabled = false;
        }

        /// <summary>
        /// Undoes StartWait; the status line is hidden again, so any text written to Message
        /// afterwards stays hidden until the next StartWait.
        /// </summary>
        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Loads the in-use warehouses of type W for the current location into WCombo, selects the
        /// first one and applies the filter. Started is false for the whole load so the
        /// SelectionChanged raised here does nothing, and it becomes true in finally even when the
        /// load fails.
        /// </summary>
        public async Task<bool> GetWarehousesAsync()
        {
            bool Done = false;
            Started = false;

            SqlConnection Connection = null;

            StartWait();

            try
            {
                Warehouses.Clear();

                // The command is created with empty text and gets its SQL below; CommandTimeout 0
                // lets the query run without a time limit.
                Connection = await ConnectionString.GetConnectionAsync();
                string Sql = "";
                SqlCommand Command = new SqlCommand(Sql, Connection);
                Command.CommandTimeout = 0;
                Sql = "SELECT * FROM ONEX.WAREHOUSE WHERE TYPE = 'W' AND INUSE = 'Y' AND LOCATION = " + Settings.Location.ToString();
                Command.CommandText = Sql;

                DataTable Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                // An empty result raises an error instead of leaving WCombo with no selection,
                // because GetFilterAsync and the buttons index Warehouses by WCombo.SelectedIndex.
                if (Table.Rows.Count > 0)
                {
                    foreach (DataRow Row in Table.Rows)
                    {
                        GeneralClass W = new GeneralClass();
                        W.ID = (int)Row["ID"];
                        W.Name = (string)Row["NAME"];
                        Warehouses.Add(W);
                    }
                    WCombo.SelectedIndex = 0;
                }
                else
                {
                    throw new DorlenoException("No warehouse\nin the selected location !");
                }
                // Only reached with at least one warehouse selected; the filter uses the first
                // warehouse and the current document type.
                Done = await SetFilterAsync();
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // The connection is closed and the window re-enabled whether or not the load
                // succeeded.
                ConnectionString.CloseConnection(Connection);
                StopWait();
                Started = true;
            }

            PushFocus();
            return Done;
        }

        /// <summary>
        /// Defines the main grid columns over ONEX.WHTRANS. The hidden ID is the primary key that
        /// RepositionNew and GetCurrentFieldValue("ID") rely on, and the hidden TRANSORT column
        /// sets the row order.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, WHTransGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "S.No";
            Col.ToolTip = "Document Sequence Number";
            Col.Footer = "";
            Col.FieldName = "SEQNO";
            WHTransGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, WHTransGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Date";
            Col.Footer = "";
            Col.FieldName = "DATE";
            Col.FormatString = Settings.Global.DateFormatString;
            WHTransGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, WHTransGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Number";
            Col.Footer = "";
            Col.FieldName = "NUMBER";
            WHTransGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.CheckBox, WHTransGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "A";
            Col.Footer = "";
            Col.ToolTip = "Approved";
            Col.FieldName = "APPROVED";
            // APPROVED is stored as text; only "Y" shows as checked, any other value as unchecked.
            Col.GetBool = delegate (string b)
            {
                return b == "Y" ? true : false;
            };
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            WHTransGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.CheckBox, WHTransGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "C";
            Col.Footer = "";
            Col.ToolTip = "Closed";
            Col.FieldName = "CLOSED";
            Col.GetBool = delegate (string b)
            {
                return b == "Y" ? true : false;
            };
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            WHTransGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, WHTransGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Description";
            Col.Footer = "";
            Col.FieldName = "DESCRIPTION";
            Col.FillGrid = true;
            WHTransGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, WHTransGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "SORT";
            Col.Footer = "";
            Col.FieldName = "TRANSORT";
            Col.IsSortColumn = true;
            Col.Hidden = true;
            WHTransGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, WHTransGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            WHTransGrid.Columns.Add(Col);

            // No where clause is given here; SetFilterAsync adds it later under the key FILTER and
            // resets the grid.
            WHTransGrid.BrowseData = new SQLBrowse(WHTransGrid, ConnectionString.Database, "ONEX.WHTRANS", null, null);
            WHTransGrid.Start();
        }

        /// <summary>
        /// Builds the filter, gives it to the main grid under the FILTER key and resets the grid so
        /// it reloads. Print is enabled only for document 103 and Progress for 102 or 103, so the
        /// two buttons follow the type in WHTCombo.
        /// </summary>
        public async Task<bool> SetFilterAsync()
        {
            if (WCombo.SelectedIndex < 0)
            {
                return false;
            }

            string Filter = await GetFilterAsync();

            WHTransGrid.AddWhere("FILTER", Filter);
            WHTransGrid.Reset();

            PrintButton.IsEnabled = GetWTDocument() == 103;
            ProgressButton.IsEnabled = (GetWTDocument() == 102) || (GetWTDocument() == 103);

            return true;
        }

        /// <summary>
        /// Reads the document ID at the same index as WHTCombo, which works because
        /// Settings.WTransactions is the combo's ItemsSource.
        /// </summary>
        private int GetWTDocument()
        {
            return Settings.WTransactions[WHTCombo.SelectedIndex].ID;
        }

        /// <summary>
        /// Returns the where clause for the main grid: DATESORT between the two bounds, inclusive,
        /// plus the document, warehouse and location. If the date lookup fails, an empty string
        /// comes back and is still passed on by SetFilterAsync.
        /// </summary>
        public async Task<string> GetFilterAsync()
        {
            string Filter = "";
            if (await GetDateSortAsync())
            {
                Filter = "DATESORT >= '" + FromDate + "' AND DATESORT <= '" + ToDate + "' AND DOCUMENT = " + GetWTDocument().ToString() +
                    " AND WAREHOUSE = " + Warehouses[WCombo.SelectedIndex].ID.ToString()
                    + " AND LOCATION = " + Settings.Location.ToString();
            }
            return Filter;
        }

        /// <summary>
        /// Turns From.Date and To.Date into date-sort text with the database function
        /// ONEX.GETDATESORT. One command is run twice, with only the parameter value changed, so
        /// FromDate and ToDate come from the same conversion.
        /// </summary>
        public async Task<bool> GetDateSortAsync()
        {
            bool Done = false;
            SqlConnection Connection = null;
            try
            {
                StartWait();

                Connection = ConnectionString.GetConnection();
                string Sql = "SELECT ONEX.GETDATESORT(@DATE);";
                SqlCommand Command = new SqlCommand(Sql, Connection);
                Command.Parameters.AddWithValue("@DATE", From.Date);
                object Result = await Command.ExecuteScalarAsync();
                FromDate = (string)Result;

                // Parameters[0] is the @DATE parameter added above; only its value changes for the
                // second call.
                Command.Parameters[0].Value = To.Date;
                Result = await Command.ExecuteScalarAsync();
                ToDate = (string)Result;
                Done = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Transaction");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            return Done;
        }

        /// <summary>
        /// Both combos share this handler; before loading has finished it does nothing, and
        /// afterwards any change reloads the grid.
        /// </summary>
        private void Options_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                SetFilterAsync();
            }
        }

        /// <summary>
        /// Keeps the range non-empty by moving To up to From. For example, setting From to the 10th
        /// while To is the 5th sets To to the 10th before the filter runs.
        /// </summary>
        private void From_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                if (To.Date.Value < From.Date.Value)
                {
                    To.Date = From.Date;
                }

                SetFilterAsync();
            }
        }

        /// <summary>
        /// Mirror of From_Changed: a To date earlier than From pulls From back to it, so the range
        /// is never reversed.
        /// </summary>
        private void To_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                if (To.Date.Value < From.Date.Value)
                {
                    From.Date = To.Date;
                }

                SetFilterAsync();
            }
        }

        private void Refresh_click(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetFilterAsync();
            }
        }
        #endregion
        #region New Warehouse Transaction
        /// <summary>
        /// Opens the edit dialog for a new document of the selected type in the selected warehouse.
        /// Types at combo index 3 or above need a second warehouse: the button does nothing with
        /// only one, and the dialog gets every other warehouse in GeneralClasses.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && Warehouses.Count > 0)
            {
                // Index below 3 passes right away; index 3 or above passes only when more than one
                // warehouse is listed.
                if ((WHTCombo.SelectedIndex < 3) || (Warehouses.Count > 1))
                {
                    try
                    {
                        IOParams Params = new IOParams();
                        Params.Document = GetWTDocument();
                        // The same document ID fills both Document and WHTType, because WHTType is
                        // a cast of that ID.
                        Params.WHTType = (WHTTypes)GetWTDocument();
                        Params.Warehouse = Warehouses[WCombo.SelectedIndex].ID;
                        Params.WarehouseName = Warehouses[WCombo.SelectedIndex].Name;
                        Params.GeneralClasses = new List<GeneralClass>();

                        if (WHTCombo.SelectedIndex >= 3)
                        {
                            // Copies each warehouse except the selected one, so the list never
                            // holds the source warehouse.
                            foreach (GeneralClass G in Warehouses)
                            {
                                if (G.ID != Params.Warehouse)
                                {
                                    Params.GeneralClasses.Add(new GeneralClass() { ID = G.ID, Name = G.Name });
                                }
                            }

                        }

                        NewEditWHTransaction NEIO = new NewEditWHTransaction();
                        NEIO.Params = Params;
                        NEIO.Owner = this;
                        NEIO.ShowDialog();
                        // The dialog reports success through the Params it was given; RetID is the
                        // saved row's ID, which the grid moves to. OldID was never set here, so it
                        // stays 0 and the message says New.
                        if (NEIO.Params.Done)
                        {
                            WHTransGrid.RepositionNew(Params.RetID.ToString());
                            WHTransGrid.WriteMessageOne("Saved " + (Params.OldID == 0 ? "New" : "Edited") + " Transaction : " + Params.Number);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
            PushFocus();
        }
        #endregion
        /// <summary>
        /// Returns the ID of the current main grid row, or 0 when the grid is empty or the field
        /// can't be read; read errors are shown here, so callers only need to check for 0.
        /// </summary>
        public int GetId()
        {
            int Id = 0;
            if (WHTransGrid.HasRows())
            {
                try
                {
                    FieldValue Field = WHTransGrid.GetCurrentFieldValue("ID");
                    if (Field.Present)
                    {
                        Id = (int)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception ex)
                {
                    Id = 0;
                    ExceptionMessage.ShowError(ex, "Transaction");
                }
            }
            return Id;
        }
        #region Edit Button and View Button
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            EditView();
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            EditView(true);
        }

        /// <summary>
        /// Shared by Edit and View: it fills the same parameters as New_Click plus OldID, and only
        /// sets the dialog's view mode flag when viewing. The same rule about index 3 and a second
        /// warehouse applies.
        /// </summary>
        private void EditView(bool IsView = false)
        {
            if (this.IsValid() && Warehouses.Count > 0)
            {
                if ((WHTCombo.SelectedIndex < 3) || (Warehouses.Count > 1))
                {
                    try
                    {
                        IOParams Params = new IOParams();
                        Params.OldID = GetId();
                        // OldID 0 means no row or a failed read, so no dialog opens.
                        if (Params.OldID > 0)
                        {
                            Params.Document = GetWTDocument();
                            Params.WHTType = (WHTTypes)GetWTDocument();
                            Params.Warehouse = Warehouses[WCombo.SelectedIndex].ID;
                            Params.WarehouseName = Warehouses[WCombo.SelectedIndex].Name;
                            Params.GeneralClasses = new List<GeneralClass>();
                            if (WHTCombo.SelectedIndex >= 3)
                            {
                                foreach (GeneralClass G in Warehouses)
                                {
                                    if (G.ID != Params.Warehouse)
                                    {
                                        Params.GeneralClasses.Add(new GeneralClass() { ID = G.ID, Name = G.Name });
                                    }
                                }

                            }

                            NewEditWHTransaction NEIO = new NewEditWHTransaction();
                            NEIO.Params = Params;
                            NEIO.Owner = this;
                            NEIO.IsViewMode = IsView;
                            NEIO.ShowDialog();
                            // In view mode the dialog result is ignored and the grid is not moved;
                            // after an edit the grid moves to the saved ID and the message says
                            // Edited, because OldID is above 0.
                            if (!IsView)
                            {
                                if (NEIO.Params.Done)
                                {
                                    WHTransGrid.RepositionNew(Params.RetID.ToString());
                                    WHTransGrid.WriteMessageOne("Saved " + (Params.OldID == 0 ? "New" : "Edited") + " Transaction : "
                                        + Params.Number);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
            PushFocus();
        }
        #endregion
        /// <summary>
        /// Deletes the current document after a confirmation that shows its type, date, number and
        /// warehouse. Each of the five fields must be present or a read error is raised. Approved
        /// or closed documents are refused before the prompt.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            int id = 0;
            DateTime date = DateTime.Now;
            string number = "";
            bool approved = false;
            bool closed = false;
            bool done = false;

            if (this.IsValid())
            {
                if (WHTransGrid.HasRows())
                {
                    SqlConnection Connection = null;
                    ErrorReturnResult Error = ErrorReturnResult.NoError;
                    try
                    {
                        FieldValue Field = WHTransGrid.GetCurrentFieldValue("ID");
                        if (Field.Present)
                        {
                            id = (int)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = WHTransGrid.GetCurrentFieldValue("DATE");
                        if (Field.Present)
                        {
                            date = (DateTime)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = WHTransGrid.GetCurrentFieldValue("NUMBER");
                        if (Field.Present)
                        {
                            number = (string)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = WHTransGrid.GetCurrentFieldValue("APPROVED");
                        if (Field.Present)
                        {
                            // Only "Y" counts as set; any other value leaves the flag false.
                            approved = ((string)Field.Value == "Y") ? true : false;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = WHTransGrid.GetCurrentFieldValue("CLOSED");
                        if (Field.Present)
                        {
                            closed = ((string)Field.Value == "Y") ? true : false;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }


                        if (approved || closed)
                        {
                            throw new DorlenoException("Selected document\nis approved or closed !\nCan not detete it now.");
                        }

                        string caption = "Document : " + Settings.WTransactions[WHTCombo.SelectedIndex].Name;
                        caption = caption + "\nDate : " + date.ToString(Settings.Global.DateFormatString);
                        caption = caption + "\nNumber : " + number;
                        caption = caption + "\nWarehouse : " + Warehouses[WCombo.SelectedIndex].Name;

                        MessageBoxResult Reply = AlertBox.MessageBoxEx(caption + "\n\nAre you sure you want to delete this document ?",
                            "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, false);
                        if (Reply == MessageBoxResult.Yes)
                        {
                            Connection = ConnectionString.GetConnection();
                            // The stored procedure gets the operator and session along with the
                            // ID; CommandTimeout 0 removes the time limit.
                            string Sql = "EXEC ONEX.DELETEWHTRANS @OPERATOR, @SESSION, @ID; ";

                            SqlCommand Command = new SqlCommand(Sql, Connection);
                            Command.CommandTimeout = 0;
                            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                            Command.Parameters.AddWithValue("@ID", id);

                            Command.ExecuteNonQuery();
                            done = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Error = ExceptionMessage.ShowError(ex, "Delete Document");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }
                    // The grid moves past the deleted row only if the user said Yes, the call ran,
                    // and the error handler did not report an error.
                    if (done && (Error == ErrorReturnResult.NoError))
                    {
                        WHTransGrid.RepositionDelete();
                    }
                }
            }
            PushFocus();
        }

        private void Approve_Click(object sender, RoutedEventArgs e)
        {
            ApproveClose("A");
        }

        private void CloseDoc_Click(object sender, RoutedEventArgs e)
        {
            ApproveClose("C");
        }

        /// <summary>
        /// Flips the approved flag (type "A") or the closed flag (type "C") of the current document
        /// after asking the user. The new value is the opposite of the current one, so the same
        /// button both sets and clears the flag.
        /// </summary>
        public void ApproveClose(string type)
        {
            int id = 0;
            string current = "";
            bool done = false;
            if (this.IsValid())
            {
                if (WHTransGrid.HasRows())
                {
                    SqlConnection Connection = null;
                    try
                    {
                        FieldValue Field = WHTransGrid.GetCurrentFieldValue("ID");
                        if (Field.Present)
                        {
                            id = (int)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        if (type == "A")
                        {
                            Field = WHTransGrid.GetCurrentFieldValue("APPROVED");
                        }
                        else
                        {
                            Field = WHTransGrid.GetCurrentFieldValue("CLOSED");
                        }
                        // If the flag field can't be read, current stays empty and is treated as
                        // not set.
                        if (Field.Present)
                        {
                            current = (string)Field.Value;
                        }

                        // The prompt states the present state. For a closed document on Close it
                        // reads "currently Closed", and on Yes the procedure gets @RESULT "N".
                        MessageBoxResult Reply = AlertBox.MessageBoxEx("Selected document is currently\n"
                            + ((type == "A") ? (current == "Y" ? "" : "Not ") + "Approved." :
                            (current == "Y" ? "" : " Not ") + "Closed.") + "\n\nAre you sure you want to revert it ?",
                            type == "A" ? "Approve" : "Close", MessageBoxButton.YesNo, MessageBoxImage.Question, false);
                        if (Reply == MessageBoxResult.Yes)
                        {
                            Connection = ConnectionString.GetConnection();
                            string Sql = "EXEC ONEX.APPROVECLOSE @OPERATOR, @SESSION, @ID, @TYPE, @RESULT; ";

                            SqlCommand Command = new SqlCommand(Sql, Connection);
                            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                            Command.Parameters.AddWithValue("@ID", id);
                            Command.Parameters.AddWithValue("@TYPE", type);
                            // The sent value is always the opposite of the shown one: "Y" becomes
                            // "N", and any other value, an empty one included, becomes "Y".
                            Command.Parameters.AddWithValue("@RESULT", current == "Y" ? "N" : "Y");

                            Command.ExecuteNonQuery();
                            done = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, "Approve or Close Document");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }
                    if (done)
                    {
                        // The grid is refreshed in place so the A or C check box shows the new
                        // state.
                        WHTransGrid.RepositionRefresh();
                    }
                }
            }
            PushFocus();
        }

        #region Print Entries 

        /// <summary>
        /// Starts the async load of the print overlay; the task is not awaited, and GetDocsAsync
        /// handles its own errors and focus.
        /// </summary>
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            GetDocsAsync();
        }

        /// <summary>
        /// Fills the Forms box with the print forms whose Report is "D" and preselects the one
        /// whose ID equals PrintForm. i counts forms kept so far, so index is a position in the
        /// filtered list: with kept IDs 5, 8 and 12 and PrintForm 8, index becomes 1. With no
        /// match, the first form is selected.
        /// </summary>
        public void AddForms()
        {
            int index = 0;
            int i = -1;

            if (Settings.PrintForm > 0)
            {
                PrintForm = Settings.PrintForm;
            }

            foreach (PrintForm P in GeneralLists.PrintForms)
            {
                if (P.Report == "D")
                {
                    PrintForms.Add(P);
                    i++;
                    if (P.ID == PrintForm)
                    {
                        index = i;
                    }
                }
            }
            Forms.ItemsSource = PrintForms;
            if (PrintForms.Count > 0)
            {
                Forms.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Builds the print table once. Its column names match the aliases of the GetDocsAsync
        /// query, and SELECTED and PRINTED hold the "Y" or "N" text that the check box columns
        /// read.
        /// </summary>
        private void BuildTable()
        {
            T = new DataTable();

            DataColumn C;

            C = new DataColumn("SNO", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("ID", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("DOCUMENT", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("DATE", typeof(System.DateTime));
            T.Columns.Add(C);
            C = new DataColumn("NUMBER", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("NAME", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("AMOUNT", typeof(decimal));
            T.Columns.Add(C);
            C = new DataColumn("SELECTED", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("PRINTED", typeof(string));
            T.Columns.Add(C);
        }

        /// <summary>
        /// Defines the print grid over the table T. SELECTED and PRINTED ignore mouse clicks, so a
        /// row's selection changes only through GridProcessKey or the All and None buttons, and
        /// PRINTED only after a print.
        /// </summary>
        public void StartPrintGrid()
        {
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, PrintGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "No.";
            Col.ToolTip = "Serial Number";
            Col.FieldName = "SNO";
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            PrintGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, PrintGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Date";
            Col.Footer = "";
            Col.FieldName = "DATE";
            Col.FormatString = Settings.Global.DateFormatString;
            PrintGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, PrintGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Number";
            Col.Footer = "";
            Col.FieldName = "NUMBER";
            PrintGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, PrintGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Particulars";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.FillGrid = true;
            PrintGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, PrintGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Amount";
            Col.Footer = "";
            Col.FieldName = "AMOUNT";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            PrintGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.CheckBox, PrintGrid);
            Col.Header = "S";
            Col.Footer = "";
            Col.ToolTip = "Selected";
            Col.FieldName = "SELECTED";
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            Col.GetBool = delegate (string s)
            {
                return s == "Y" ? true : false;
            };
            Col.AllowMouseClick = false;
            PrintGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.CheckBox, PrintGrid);
            Col.Header = "P";
            Col.Footer = "";
            Col.ToolTip = "Printed";
            Col.FieldName = "PRINTED";
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            Col.GetBool = delegate (string s)
            {
                return s == "Y" ? true : false;
            };
            Col.AllowMouseClick = false;
            PrintGrid.Columns.Add(Col);

            PrintGrid.BrowseData = new BrowseTable(PrintGrid, T);
            // Keys in the print grid are sent to GridProcessKey first so that Space and Enter can
            // toggle the selection.
            PrintGrid.ProcessKey = new DGridProcessKey(GridProcessKey);
            PrintGrid.Start();
        }

        /// <summary>
        /// Toggles SELECTED between "Y" and "N" on the current row when Space, or Enter taken as an
        /// edit key, is pressed in the SELECTED column. If F9 or F10 is held, the key is not
        /// treated as an edit. Done is true when a toggle happened or the key was Space, so Space
        /// in any column is reported as handled.
        /// </summary>
        public bool GridProcessKey(DGrid grid, Key key)
        {
            bool Done = false;
            // The column and row are read before the null check; with no current row nothing is
            // changed and false is returned.
            DGridColumn C = grid.ActiveColumns[grid.CurrentColumn];
            DataRow Row = grid.GetCurrentDataRow();

            if (Row != null)
            {
                try
                {
                    bool IsEdit = DGrid.IsEditKey(key);
                    if (Keyboard.IsKeyDown(Key.F9) || Keyboard.IsKeyDown(Key.F10))
                    {//print and print name form-to prevent editing on these keys
                        IsEdit = false;
                    }
                    if (IsEdit || key == Key.Space)
                    {
                        if (C.FieldName == "SELECTED")
                        {
                            if ((key == Key.Space) || (key == Key.Enter))
                            {
                                // A value other than "Y" counts as unselected, so the first toggle
                                // turns it into "Y".
                                Row["SELECTED"] = (string)Row["SELECTED"] == "Y" ? "N" : "Y";
                                Done = true;
                            }
                        }
                    }
                    if (key == Key.Space)
                    {
                        Done = true;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Error");
                }
                // Redraws after any key on a row, even one that changed nothing, so the check box
                // always shows the row's value.
                grid.RefreshGrid();
            }

            return Done;
        }

        private void PushPrintFocus()
        {
            PrintGrid.Focus();
        }

        /// <summary>
        /// Loads the documents linked to the current main row into the print table and opens the
        /// print overlay. The link is the row's SEQNO, matched against TRANS rows of type R in
        /// TRANSORT order. Every row starts unselected, while PRINTED comes from the database. With
        /// an empty main grid nothing loads and focus goes back to the main grid.
        /// </summary>
        public async Task<bool> GetDocsAsync()
        {
            bool Done = false;

            if (WHTransGrid.HasRows())
            {
                // The table is emptied before the query, so a failed load leaves an empty print
                // grid and not the rows of the previous document.
                T.Rows.Clear();
                SqlConnection Connection = null;

                try
                {
                    int Id = 0;

                    StartWait();

                    FieldValue Field = WHTransGrid.GetCurrentFieldValue("SEQNO");
                    if (Field.Present)
                    {
                        Id = (int)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Connection = await ConnectionString.GetConnectionAsync();
                    SqlCommand Command = new SqlCommand("", Connection);
                    Command.CommandTimeout = 0;
                    // The query first puts the ID into SNO; the loop below replaces it with a
                    // running number.
                    string Sql = "SELECT ID AS SNO, ID, DOCUMENT, DATE, NUMBER, ONEX.GETACCOUNT(ACCOUNT) AS NAME, ONEX.GETDOCAMOUNT(ID) AS AMOUNT, 'N' AS SELECTED, PRINTED FROM ONEX.TRANS WHERE TYPE = 'R' AND SEQNO = " +
                    Id.ToString() + " ORDER BY TRANSORT;";

                    Command.CommandText = Sql;
                    Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(Command)), T);
                    // Serial numbers follow the TRANSORT order: the first row gets 1, the second
                    // 2, and so on.
                    for (int i = 0; i < T.Rows.Count; i++)
                    {
                        T.Rows[i]["SNO"] = i + 1;
                    }
                    Done = true;
                }
                catch (Exception ex)
                {
                    Done = false;
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                    StopWait();
                    // The print grid is reset in finally so it always shows the table's present
                    // state, even after a failure.
                    PrintGrid.Reset();
                }
            }

            if (Done)
            {
                // The main panel is disabled while the overlay is open; ReturnToMain enables it
                // again.
                GridPanel.IsEnabled = false;
                PrintMessage.Text = "";
                PrintBorder.Visibility = Visibility.Visible;
                PushPrintFocus();
            }
            else
            {
                PushFocus();
            }

            return Done;
        }

        /// <summary>
        /// Sets SELECTED on every print row to the given "Y" or "N", then redraws and puts focus
        /// back on the print grid.
        /// </summary>
        private void Select(string Choice)
        {
            for (int i = 0; i < T.Rows.Count; i++)
            {
                T.Rows[i]["SELECTED"] = Choice;
            }
            PrintGrid.RefreshGrid();
            PushPrintFocus();
        }

        private void Sel_Click(object sender, RoutedEventArgs e)
        {
            Select("Y");
        }

        private void Unsel_Click(object sender, RoutedEventArgs e)
        {
            Select("N");
        }


        /// <summary>
        /// Prints each selected row with the chosen form and counts the successful prints. A row is
        /// marked printed only after both the print and the database update succeed. An exception
        /// stops the loop, and the count then covers only the documents printed before it.
        /// </summary>
        private void DoPrint_Click(object sender, RoutedEventArgs e)
        {
            int count = 0;

            if (PrintForms.Count > 0)
            {
                try
                {
                    StartWait();

                    // The form is read once, so all documents in one run use the same form.
                    int printForm = ((PrintForm)Forms.SelectedItem).ID;

                    foreach (DataRow R in T.Rows)
                    {
                        if ((string)R["SELECTED"] == "Y")
                        {
                            int Id = (int)R["ID"];

                            if (DocumentUtility.DirectPrint(Id, this, printForm))
                            {
                                count++;
                                // The overlay's own message is updated after each print, so
                                // progress shows while the loop runs.
                                PrintMessage.Text = "Printed : " + count.ToString() + " document(s)";
                                if (SetPrinted(Id))
                                {
                                    R["PRINTED"] = "Y";
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    StopWait();
                    // The final count is also written to the main status line, which StopWait has
                    // just hidden.
                    Message.Text = "Printed : " + count.ToString() + " document(s)";
                }
            }
            PrintGrid.RefreshGrid();
            PushPrintFocus();
        }


        /// <summary>
        /// Records a document as printed through ONEX.SETPRINTED with the operator and session. Any
        /// error is swallowed and gives false, so a failed update only leaves the row's PRINTED
        /// flag unchanged.
        /// </summary>
        private bool SetPrinted(int Id)
        {
            bool Done = false;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();

                string Sql = "EXEC ONEX.SETPRINTED @OPERATOR, @SESSION, @ID; ";

                SqlCommand Command = new SqlCommand(Sql, Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@ID", Id);

                Command.ExecuteNonQuery();
                Done = true;
            }
            catch (Exception)
            {
                Done = false;
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            return Done;
        }

        /// <summary>
        /// Opens the current print row in the document viewer. The row's DOCUMENT value selects the
        /// document type, and rows with an ID of 0 or less are skipped.
        /// </summary>
        private void PrintView_Click(object sender, RoutedEventArgs e)
        {

            if (PrintGrid.HasRows())
            {
                try
                {
                    int Id = 0;
                    DataRow Row = PrintGrid.GetCurrentDataRow();
                    if (Row != null)
                    {
                        Id = (int)Row["ID"];
                        if (Id > 0)
                        {
                            DocumentView.ViewDocument(Document.GetDocument((int)Row["DOCUMENT"]), DocumentClass.Regular, Id, this, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushPrintFocus();
        }

        /// <summary>
        /// Exit button of both overlays; the same handler closes either one.
        /// </summary>
        private void CommonExit_Click(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        /// <summary>
        /// Hides both overlays, enables the main panel again and resets the status text, so it
        /// works whichever overlay was open.
        /// </summary>
        private void ReturnToMain()
        {
            PrintBorder.Visibility = Visibility.Hidden;
            ProgressBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            ReSetMessage();
            PushFocus();
        }

        /// <summary>
        /// Default status text, shown while StartWait has the window disabled.
        /// </summary>
        private void ReSetMessage()
        {
            Message.Text = "Processing. Please wait . . .";
        }

        #endregion
        #region Progress Entries 
        /// <summary>
        /// Reads the ID, SEQNO, date and number of the current main row, writes the progress
        /// caption and starts loading the lines. The ID and SEQNO go into docid and seqno, so the
        /// overlay's Refresh button can reload the same document later. Any field that can't be
        /// read stops this before the overlay opens.
        /// </summary>
        private void Progress_Click(object sender, RoutedEventArgs e)
        {
            DateTime date = DateTime.Now;
            string number = "";
            if (this.IsValid())
            {
                if (WHTransGrid.HasRows())
                {
                    try
                    {
                        FieldValue Field = WHTransGrid.GetCurrentFieldValue("ID");
                        if (Field.Present)
                        {
                            docid = (int)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        Field = WHTransGrid.GetCurrentFieldValue("SEQNO");
                        if (Field.Present)
                        {
                            seqno = (int)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = WHTransGrid.GetCurrentFieldValue("DATE");
                        if (Field.Present)
                        {
                            date = (DateTime)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = WHTransGrid.GetCurrentFieldValue("NUMBER");
                        if (Field.Present)
                        {
                            number = (string)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        PTitle.Text = "Progress";
                        PCaption.Text = "Warehouse : " + Warehouses[WCombo.SelectedIndex].Name
                            + "\nDocument : " + Settings.WTransactions[WHTCombo.SelectedIndex].Name
                            + "\nDate : " + date.ToString(Settings.Global.DateFormatString)
                            + "\nNumber : " + number;

                        // Not awaited: GetRowsAsync opens the overlay itself on success, or
                        // returns to the main panel on failure.
                        GetRowsAsync();

                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Loads the lines of document docid into Lines, keeping only goods whose type is G, and
        /// loads per-bin totals for seqno into binrows. On success it opens or refreshes the
        /// progress overlay with the bin panel hidden. On failure it closes the overlays through
        /// ReturnToMain.
        /// </summary>
        private async Task<bool> GetRowsAsync()
        {
            bool done = false;
            DataTable Table = new DataTable();
            SqlConnection Connection = null;

            StartWait();
            try
            {
                // Lines is the list the progress grid was bound to in StartPGrid, so it is
                // refilled in place and ProgressGrid.Reset shows the new contents.
                Lines.Clear();
                string Sql = "";
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(Sql, Connection);
                Command.CommandTimeout = 0;

                Sql = @"
                        SELECT W.GOODS, W.BATCH, W.EXPIRY, W.MRP, W.QUANTITY, W.BOXES, W.BQUANTITY, W.QUANTITY, W.DELIVERED, W.DESCRIPTION, 
                                G.NAME AS GNAME, G.BATCH AS GBATCH, G.TYPE AS GTYPE, G.UNIT AS GUNIT, G.PRICETABLE PCT, G.MAINTAX AS GMAINTAX, G.BATCHMETHOD AS GM, B.NAME AS BNAME, B.EXPDATE, B.MRP AS BMRP, B.CONVERSION, U.UNIT AS UNAME 
                        FROM ONEX.WHINVTRANS AS W 
                        INNER JOIN ONEX.GOODS AS G ON W.GOODS = G.ID 
                        INNER JOIN ONEX.BATCH AS B ON W.BATCH = B.ID 
                        INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID  
                        INNER JOIN ONEX.WHTRANS AS T ON W.WHTRANS = T.ID 
                        WHERE W.WHTRANS = @ID AND T.LOCATION = @LOCATION";

                // Parameters are cleared before each query because the same command object is used
                // for both.
                Command.Parameters.Clear();
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@ID", docid);
                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    DataRow Row = Table.Rows[i];
                    if (((string)Row["GTYPE"] == "G"))
                    {
                        WarehouseObject W = new WarehouseObject();
                        // SNO is set from the row position, so numbers are skipped where non-G
                        // rows were left out; the finished list is then passed to
                        // WarehouseObject.ReNumber.
                        W.SNO = i + 1;
                        W.GoodsId = (int)Row["GOODS"];
                        W.HasBatch = (string)Row["GBATCH"];
                        W.GoodsName = (string)Row["GNAME"];
                        W.Unit = (string)Row["UNAME"];
                        W.Type = (string)Row["GTYPE"];
                        W.UnitId = (int)Row["GUNIT"];
                        W.PCT = (int)Row["PCT"];
                        W.MainTax = (int)Row["GMAINTAX"];
                        W.BatchMethod = (string)Row["GM"];
                        W.BatchNumber = (string)Row["BNAME"];
                        W.BatchId = (int)Row["BATCH"];
                        // A batch with no expiry date gives a null Expiry and no exception.
                        W.Expiry = (Row["EXPDATE"] == DBNull.Value) ? null : (DateTime)Row["EXPDATE"]; 
                        if (W.HasBatch == "Y")
                        {
                            // NewBatchNumber is set only for goods with HasBatch "Y"; for the rest
                            // it keeps the object's default.
                            W.NewBatchNumber = W.BatchNumber;
                        }
                        // The line's own EXPIRY takes precedence; without one the batch expiry is
                        // copied, which may itself be null.
                        W.NewExpiry = (Row["EXPIRY"] == DBNull.Value) ? W.Expiry : (DateTime)Row["EXPIRY"];
                        W.MRP = (decimal)Row["BMRP"];
                        // A line MRP above zero wins; otherwise the batch MRP is used. For
                        // example, a line MRP of 0 with a batch MRP of 45.00 gives a NewMRP of
                        // 45.00.
                        W.NewMRP = ((decimal)Row["MRP"] > 0) ? (decimal)Row["MRP"] : W.MRP;
                        W.Conversion = (decimal)Row["CONVERSION"];
                        W.Decimals = Utility.GetDecimalsInConversion(W.Conversion);
                        // BOXES is read as an int and then widened to decimal.
                        W.Boxes = (decimal)(int)Row["BOXES"];
                        W.bquantity = (decimal)Row["BQUANTITY"];
                        W.quantity = (decimal)Row["QUANTITY"];
                        W.delivered = (decimal)Row["DELIVERED"];
                        W.Description = (string)Row["DESCRIPTION"];

                        Lines.Add(W);
                    }
                }
                WarehouseObject.ReNumber(Lines);

                Command.Parameters.Clear();
                // Sums bin movements for the document's SEQNO per warehouse, goods and batch,
                // dividing each quantity by the batch conversion. A conversion of 0 or less counts
                // as 1: 24 with conversion 12 gives 2, and 24 with conversion 0 stays 24. NAME is
                // the bin name from ONEX.WAREHOUSENAME.
                Sql = "SELECT ONEX.WAREHOUSENAME(T.WAREHOUSE) AS NAME, T.GOODS, T.BATCH, SUM(T.QUANTITY / IIF(B.CONVERSION > 0, B.CONVERSION, 1)) AS QUANTITY " +
                    "FROM ONEX.BINTRANS AS T INNER JOIN ONEX.BATCH AS B ON T.BATCH = B.ID " +
                          "WHERE T.SEQNO = @SEQNO " +
                          "GROUP BY T.WAREHOUSE, T.GOODS, T.BATCH;";
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@SEQNO", seqno);
                DataTable binTable = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                // binrows is replaced and not refilled, because only BIN_Click reads it and no
                // grid is bound to it.
                binrows = binTable;

                done = true;
            }
            catch (Exception ex)
            {
                done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
                if (done)
                {
                    // On success the main panel stays disabled under the overlay, and the bin
                    // panel is hidden so a refresh always starts at the item list.
                    GridPanel.IsEnabled = false;
                    ProgressBorder.Visibility = Visibility.Visible;
                    ProgressGrid.Reset();
                    ProgressGrid.Focus();
                    Update.Text = Utility.GetUpdatedTime();
                    BINPanel.Visibility = Visibility.Hidden;
                }
                else
                {
                    ReturnToMain();
                }
            }
            return done;
        }

        /// <summary>
        /// Defines the progress grid over the shared Lines list. The Delivered column header is
        /// chosen only once, here at load: "Put" when the document ID is 102, otherwise "Picked".
        /// </summary>
        public void StartPGrid()
        {
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, ProgressGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "No.";
            Col.ToolTip = "Serial Number";
            Col.FieldName = "SNO";
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProgressGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, ProgressGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Items";
            Col.FieldName = "GoodsName";
            Col.FillGrid = true;
            ProgressGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, ProgressGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Unit";
            Col.FieldName = "Unit";
            ProgressGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.CheckBox, ProgressGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "B";
            Col.ToolTip = Settings.BatchCaption + " Maintained";
            Col.FieldName = "HasBatch";
            Col.GetBool = delegate (string b)
            {
                return b == "Y" ? true : false;
            };
            Col.AllowMouseClick = false;
            Col.VerticalContentAlignment = VerticalAlignment.Center;
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            ProgressGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, ProgressGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = Settings.BatchCaption;
            Col.FieldName = "BatchNumber";
            ProgressGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, ProgressGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Expiry";
            Col.ToolTip = "Date of Expiry";
            Col.FieldName = "Expiry";
            // Expiry uses month-year or year-month when the global date format is one of those;
            // any other setting falls back to the country's date format.
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    Col.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    Col.FormatString = "yyyy-MM";
                    break;
                default:
                    Col.FormatString = Settings.Country.DateFormat;
                    break;
            }
            ProgressGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, ProgressGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "M.R.P.";
            Col.ToolTip = "Maximum Retail Price";
            Col.FieldName = "MRP";
            Col.Decimals = Settings.Global.Decimals;
            Col.FormatString = Settings.Global.NumberFormat;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProgressGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, ProgressGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Quantity";
            Col.FieldName = "Quantity";
            Col.Decimals = Settings.Global.QuantityDecimals;
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProgressGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, ProgressGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = GetWTDocument() == 102 ? "Put" : "Picked";
            Col.FieldName = "Delivered";
            Col.Decimals = Settings.Global.QuantityDecimals;
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProgressGrid.Columns.Add(Col);

            ProgressGrid.BrowseData = new BrowseList(ProgressGrid, Lines);
            ProgressGrid.Start();

            // The cursor starts on the column named by WarehouseObject.StartColumn.
            ProgressGrid.SetToColumnName(WarehouseObject.StartColumn);
            ProgressGrid.RefreshGrid();
        }

        /// <summary>
        /// Reloads lines and bin totals for the same docid and seqno, which also refreshes the
        /// update time.
        /// </summary>
        private void BINRefresh_Click(object sender, RoutedEventArgs e)
        {
            GetRowsAsync();
        }
        /// <summary>
        /// Defines the bin grid over BINLines, showing each bin's name and its converted quantity.
        /// </summary>
        public void StartBGrid()
        {
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, BINGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "BIN";
            Col.FieldName = "Name";
            Col.FillGrid = true;
            BINGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, BINGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Quantity";
            Col.FieldName = "Quantity";
            Col.Decimals = Settings.Global.QuantityDecimals;
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            BINGrid.Columns.Add(Col);

            BINGrid.BrowseData = new BrowseList(BINGrid, BINLines);
            BINGrid.Start();
        }

        /// <summary>
        /// Lists, for the current progress line, the bins whose rows in binrows have the same goods
        /// and batch, and opens the bin panel over the progress grid. With an empty progress grid
        /// only the focus changes. The caption uses the same 102 rule as the Delivered header.
        /// </summary>
        private void BIN_Click(object sender, RoutedEventArgs e)
        {
            if (ProgressGrid.HasRows())
            {
                BINLines.Clear();
                WarehouseObject W = (WarehouseObject)ProgressGrid.GetCurrentDataObject();

                foreach (DataRow Row in binrows.Rows)
                {
                    // Both goods and batch must match, so each batch of an item gets its own bin
                    // list.
                    if (((int)Row["GOODS"] == W.GoodsId) && ((int)Row["BATCH"] == W.BatchId))
                    {
                        BINLines.Add(new GeneralClass { Name = (string)Row["NAME"], Quantity = (decimal)Row["QUANTITY"] });
                    }
                }
                PickPut.Text = GetWTDocument() == 102 ? "Put" : "Picked";
                Item.Text = W.GoodsName;

                BINPanel.Visibility = Visibility.Visible;
                BINGrid.Reset();
                BINGrid.Focus();
            }
            else
            {
                ProgressGrid.Focus();
            }
        }

        /// <summary>
        /// Hides the bin panel and gives focus back to the progress grid under it.
        /// </summary>
        private void BIN_Close(object sender, MouseButtonEventArgs e)
        {
            BINPanel.Visibility = Visibility.Hidden;
            ProgressGrid.Focus();
        }
        #endregion
    }
}

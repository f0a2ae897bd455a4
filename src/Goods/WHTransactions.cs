/*
 * Lists the warehouse transactions of the current location, filtered by warehouse, transaction
 * type and a date range, and lets the user create, edit, view, delete, approve or close them.
 * Window_Loaded builds three grids and the print table, then starts GetWarehousesAsync, which
 * fills the warehouse combo and calls SetFilterAsync. SetFilterAsync asks the database to turn the
 * two date pickers into sort keys and resets the main grid with a WHERE filter. The Started flag
 * stops selection and date events from refreshing the filter until that first load has finished.
 * Two overlay panels share the window: a print panel fed by GetDocsAsync into table T, and a
 * progress panel fed by GetRowsAsync into Lines and binrows, with a BIN sub-panel drawn from
 * binrows; ReturnToMain hides both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class WHTransactions : Window
    {
        /// <summary>
        /// FromDate and ToDate hold the strings that ONEX.GETDATESORT returns for the From and To
        /// pickers. GetDateSortAsync refreshes them on every SetFilterAsync call, and
        /// GetFilterAsync quotes them into the filter.
        /// </summary>
        private string FromDate = "";
        private string ToDate = "";
        /// <summary>
        /// Backs WCombo, so WCombo.SelectedIndex indexes this list directly in the filter, new,
        /// edit, delete and progress code.
        /// </summary>
        private ObservableCollection<GeneralClass> Warehouses;

        /// <summary>
        /// The form ID to preselect in the Forms combo. AddForms replaces it with
        /// Settings.PrintForm when that setting is positive.
        /// </summary>
        public int PrintForm = 0;

        /// <summary>
        /// Only forms whose Report is "D", bound to the Forms combo. DoPrint_Click prints nothing
        /// when this list is empty.
        /// </summary>
        public List<PrintForm> PrintForms;

        /// <summary>
        /// The print panel table created by BuildTable and filled by GetDocsAsync. Select and
        /// GridProcessKey change its SELECTED column, and DoPrint_Click reads SELECTED and writes
        /// PRINTED.
        /// </summary>
        private DataTable T;
        /// <summary>
        /// Lines holds the WarehouseObject rows shown in ProgressGrid, and BINLines holds the
        /// GeneralClass rows shown in BINGrid. Each list is bound once in StartPGrid or StartBGrid,
        /// so later loads clear and refill these same instances instead of replacing them.
        /// </summary>
        List<object> Lines = new List<object>();
        List<object> BINLines = new List<object>();
        /// <summary>
        /// Grouped BIN quantities from the last GetRowsAsync run. BIN_Click filters them by the
        /// goods and batch of the current progress line.
        /// </summary>
        DataTable binrows = new DataTable();
        /// <summary>
        /// Progress_Click copies the current transaction's ID and SEQNO into these fields, and
        /// GetRowsAsync reads them. This lets BINRefresh_Click reload the same document without
        /// going back to the main grid.
        /// </summary>
        private int docid = 0;
        private int seqno = 0;

        /// <summary>
        /// False while GetWarehousesAsync runs. The combo and date handlers check it, so the setup
        /// in Window_Loaded and the load itself do not start extra filter refreshes.
        /// </summary>
        private bool Started = false;

        public WHTransactions()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the named controls already exist when the shared
            // window settings are applied.
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// The order of the setup matters. Warehouses must exist before WCombo binds to it and
        /// before GetWarehousesAsync clears it. BuildTable must run before StartPrintGrid, whose
        /// BrowseTable wraps T. WHTCombo must have an index before StartPGrid, which calls
        /// GetWTDocument for a column header.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Warehouses = new ObservableCollection<GeneralClass>();
                WCombo.ItemsSource = Warehouses;
                WHTCombo.ItemsSource = Settings.WTransactions;
                // Started is still false here, so any Options_Changed raised by this selection
                // does not refresh the filter.
                WHTCombo.SelectedIndex = 0;
                PrintForms = new List<PrintForm>();
                AddForms();
                BuildTable();
                StartPrintGrid();
                // The print and progress overlays start hidden and are shown only by GetDocsAsync
                // and GetRowsAsync.
                PrintBorder.Visibility = Visibility.Hidden;
                StartPGrid();
                StartBGrid();
                ProgressBorder.Visibility = Visibility.Hidden;
                StartGrid();
            }
            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, Title);
            }
            // Started outside the try, so the warehouse load still runs when grid setup has
            // thrown. It is not awaited, and GetWarehousesAsync reports its own errors.
            _ = GetWarehousesAsync();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Called at the end of most handlers to give keyboard focus back to the main transaction
        /// grid.
        /// </summary>
        private void PushFocus()
        {
            WHTransGrid.Focus();
        }
        /// <summary>
        /// Disables the whole window and shows the wait message. The callers pair it with StopWait
        /// in finally blocks. There is no nesting count, so the first StopWait re-enables the
        /// window. GetDateSortAsync, for example, runs its own pair inside GetWarehousesAsync's.
        /// </summary>
        public void StartWait()
        {
            ReSetMessage();
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            Cursor = Cursors.Wait;
            IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Keeps Started false for the whole load, refills Warehouses with in-use warehouses of
        /// type 'W' at Settings.Location, selects the first one and applies the filter once. An
        /// empty result throws, so the filter is skipped and false is returned. Started is set true
        /// in finally even after a failure, so later combo and date changes can still refresh.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GetWarehousesAsync()
        {
            bool Done = false;
            SqlConnection Connection = null;
            Started = false;
            StartWait();
            try
            {
                Warehouses.Clear();
                Connection = await ConnectionString.GetConnectionAsync();
                string SQL = "";
                // The command is created with empty text and given its SQL afterwards. A
                // CommandTimeout of 0 lets the query run without a time limit.
                SqlCommand Command = new SqlCommand(SQL, Connection)
                {
                    CommandTimeout = 0
                };
                // Settings.Location is concatenated as a bare value with no quotes around it.
                SQL = "SELECT * FROM ONEX.WAREHOUSE WHERE TYPE = 'W' AND INUSE = 'Y' AND LOCATION = " + Settings.Location;
                Command.CommandText = SQL;
                DataTable Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                if (Table.Rows.Count > 0)
                {
                    foreach (DataRow Row in Table.Rows)
                    {
                        // The casts expect ID to be int and NAME to be a non-null string. A NULL
                        // NAME makes the cast throw, and the catch below reports it.
                        GeneralClass Warehouse = new GeneralClass()
                        {
                            ID = (int)Row["ID"],
                            Name = (string)Row["NAME"]
                        };
                        Warehouses.Add(Warehouse);
                    }

                    // Selects the first warehouse so that SetFilterAsync, which returns false for
                    // a negative index, has a warehouse to filter by.
                    WCombo.SelectedIndex = 0;
                }
                else
                {
                    throw new DorlenoException("No warehouse\nin the selected location !");
                }
                // Done reflects the result of the filter step, not just the warehouse load.
                Done = await SetFilterAsync();
            }
            catch (Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
                Started = true;
            }
            // Runs after the finally block has re-enabled the window with StopWait, so focus can
            // land on the grid.
            PushFocus();
            return Done;
        }

        /// <summary>
        /// Defines the main grid over ONEX.WHTRANS. The hidden ID column is the primary key that
        /// GetId, Delete_Click, ApproveClose, Progress_Click and RepositionNew rely on. SEQNO is
        /// read by GetDocsAsync and Progress_Click. The hidden TRANSORT column is the sort column.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new(DGridColumnType.TextBox, WHTransGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "S.No",
                ToolTip = "Document Sequence Number",
                Footer = "",
                FieldName = "SEQNO",
            };
            WHTransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, WHTransGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString
            };
            WHTransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, WHTransGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER"
            };
            WHTransGrid.Columns.Add(Column);
            // APPROVED and CLOSED are stored as 'Y'/'N' strings. GetBool shows 'Y' as checked and
            // any other value as unchecked.
            Column = new DGridColumn(DGridColumnType.CheckBox, WHTransGrid)
            {
                DataType = DGridDataType.String,
                Header = "A",
                Footer = "",
                ToolTip = "Approved",
                FieldName = "APPROVED",
                GetBool = (string b) => { return b == "Y" ? true : false; },
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            WHTransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.CheckBox, WHTransGrid)
            {
                DataType = DGridDataType.String,
                Header = "C",
                Footer = "",
                ToolTip = "Closed",
                FieldName = "CLOSED",
                GetBool = (string b) => { return b == "Y" ? true : false; },
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            WHTransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, WHTransGrid)
            {
                DataType = DGridDataType.String,
                Header = "Description",
                Footer = "",
                FieldName = "DESCRIPTION",
                FillGrid = true
            };
            WHTransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, WHTransGrid)
            {
                DataType = DGridDataType.String,
                Header = "SORT",
                Footer = "",
                FieldName = "TRANSORT",
                IsSortColumn = true,
                Hidden = true,
            };
            WHTransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, WHTransGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            WHTransGrid.Columns.Add(Column);

            // The browse covers the whole table. Rows are narrowed later by the FILTER where
            // clause that SetFilterAsync adds.
            WHTransGrid.BrowseData = new SQLBrowse(WHTransGrid, ConnectionString.Database,
            "ONEX.WHTRANS", null, null);
            WHTransGrid.Start();
        }

        /// <summary>
        /// Returns false without touching the grid when no warehouse is selected. Otherwise it
        /// builds the filter, stores it under the key FILTER and resets the grid. It then enables
        /// Print only for document ID 103, and Progress for ID 102 or 103.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SetFilterAsync()
        {
            if (WCombo.SelectedIndex < 0)
            {
                return false;
            }
            string Filter = await GetFilterAsync();
            // The filter string is built by GetFilterAsync even if GetDateSortAsync failed, and it
            // is applied here in either case.
            WHTransGrid.AddWhere("FILTER", Filter);
            WHTransGrid.Reset();
            PrintButton.IsEnabled = GetWTDocument() == 103;
            ProgressButton.IsEnabled = GetWTDocument() == 102 || GetWTDocument() == 103;
            return true;
        }

        /// <summary>
        /// WHTCombo's ItemsSource is Settings.WTransactions, so the combo index picks the same
        /// entry in that list. Its ID is used as both the DOCUMENT filter value and the WHTTypes
        /// value.
        /// </summary>
        private int GetWTDocument()
        {
            return Settings.WTransactions[WHTCombo.SelectedIndex].ID;

        }

        /// <summary>
        /// Both date bounds are inclusive. As a trace, document 103, warehouse ID 5 and location 2
        /// end the filter with "DOCUMENT = 103 AND WAREHOUSE = 5 AND LOCATION = 2". When
        /// GetDateSortAsync fails, the filter is returned empty.
        /// </summary>
        public async System.Threading.Tasks.Task<string> GetFilterAsync()
        {
            string Filter = "";
            if (await GetDateSortAsync())
            {
                Filter = "DATESORT >= '" + FromDate + "' AND DATESORT <= '" + ToDate
                    + "' AND DOCUMENT = " + GetWTDocument() + " AND WAREHOUSE = " + Warehouses[WCombo.SelectedIndex].ID + " AND LOCATION = " + Settings.Location;
            }
            return Filter;
        }

        /// <summary>
        /// Converts both picker dates with the database function ONEX.GETDATESORT. A single command
        /// is run twice, and only its parameter value changes between the runs. A failure is shown
        /// under the title "Transaction" and leaves FromDate and ToDate as they were.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GetDateSortAsync()
        {
            bool Done = false;
            SqlConnection Connection = null;
            try
            {
                StartWait();
                // Opens the connection synchronously, although the queries are then executed
                // asynchronously.
                Connection = ConnectionString.GetConnection();
                string SQL = "SELECT ONEX.GETDATESORT(@DATE);";
                SqlCommand Command = new SqlCommand(SQL, Connection);
                Command.Parameters.AddWithValue("@DATE", From.Date);
                object Result = await Command.ExecuteScalarAsync();
                // A NULL result from the function arrives as DBNull, which fails this cast and
                // goes to the catch with Done still false.
                FromDate = (string)Result;
                // @DATE is the only parameter, so index 0 is it. Changing its value reuses the
                // prepared command for the To date.
                Command.Parameters[0].Value = To.Date;
                Result = await Command.ExecuteScalarAsync();
                ToDate = (string)Result;
                Done = true;
            }
            catch (Exception e)
            {
                ExceptionMessage.ShowError(e, "Transaction");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            return Done;
        }

        /// <summary>
        /// Handles selection changes of the transaction-type and warehouse combos and refreshes
        /// only after the first load has finished.
        /// </summary>
        private void Options_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                _ = SetFilterAsync();
            }
        }

        /// <summary>
        /// Keeps From no later than To by moving To up. For example, moving From to the 10th while
        /// To is the 5th sets To to the 10th. Both dates are read through .Value, so neither may be
        /// empty when this runs.
        /// </summary>
        private void From_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                if (To.Date.Value < From.Date.Value)
                {
                    To.Date = From.Date;
                }
                _ = SetFilterAsync();
            }
        }

        /// <summary>
        /// Mirrors From_Changed. Moving To before From pulls From back to the same date.
        /// </summary>
        private void To_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                if (To.Date.Value < From.Date.Value)
                {
                    From.Date = To.Date;
                }
                _ = SetFilterAsync();
            }
        }

        /// <summary>
        /// Re-runs the filter on demand, for example to pick up rows saved by other users.
        /// </summary>
        private void Refresh_click(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                _ = SetFilterAsync();
            }
        }

        /// <summary>
        /// Opens the transaction dialog for a new document. It needs at least one warehouse, and
        /// for combo index 3 and above a second one too. For those types the dialog gets
        /// GeneralClasses listing every other warehouse. For example, with warehouses 1, 2 and 3
        /// and 2 selected, the list holds 1 and 3. If a guard fails, only focus is restored.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && Warehouses.Count > 0)
            {
                if (WHTCombo.SelectedIndex < 3 || (Warehouses.Count > 1))
                {
                    try
                    {
                        IOParams Params = new()
                        {
                            Document = GetWTDocument(),
                            WHTType = (WHTTypes)GetWTDocument(),
                            Warehouse = Warehouses[WCombo.SelectedIndex].ID,
                            WarehouseName = Warehouses[WCombo.SelectedIndex].Name,
                            GeneralClasses = []
                        };
                        // For combo index 0–2 GeneralClasses stays an empty list.
                        if (WHTCombo.SelectedIndex >= 3)
                        {
                            foreach (GeneralClass W in Warehouses)
                            {
                                if (W.ID != Params.Warehouse)
                                {
                                    Params.GeneralClasses.Add(new GeneralClass() { ID = W.ID, Name = W.Name });
                                }
                            }
                        }

                        // Owner ties the dialog to this window. ShowDialog blocks until it closes.
                        NewEditWHTransaction N = new() { Params = Params, Owner = this };
                        N.ShowDialog();
                        // After a save, RetID moves the grid to the saved row and the status line
                        // reports its number.
                        if (N.Params.Done)
                        {
                            WHTransGrid.RepositionNew(Params.RetID.ToString());
                            WHTransGrid.WriteMessageOne("Saved " + (Params.OldID == 0 ? "New" : "Edited") + " Transaction : " + Params.Number);
                        }
                    }
                    catch (Exception Error)
                    {
                        ExceptionMessage.ShowError(Error, Title);
                    }
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Returns 0 when the grid is empty or when the ID field cannot be read. In the second case
        /// the error is shown first. EditView treats 0 as "nothing to open".
        /// </summary>
        public int GetId()
        {
            int id = 0;
            if (WHTransGrid.HasRows())
            {
                try
                {
                    FieldValue Value = WHTransGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        id = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Error)
                {
                    id = 0;
                    ExceptionMessage.ShowError(Error, "Transaction");
                }
            }
            return id;
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            EditView(false);
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            EditView(true);
        }

        /// <summary>
        /// Shared by Edit and View. It uses the same warehouse guards as New_Click and opens the
        /// dialog only when the current row has a positive ID. In view mode the dialog's result is
        /// ignored. When editing, OldID is positive, so the status message says "Edited".
        /// </summary>
        private void EditView(bool IsView = false)
        {
            if (this.IsValid() && Warehouses.Count > 0)
            {
                if (WHTCombo.SelectedIndex < 3 || (Warehouses.Count > 1))
                {
                    try
                    {
                        IOParams Params = new()
                        {
                            OldID = GetId()
                        };
                        if (Params.OldID > 0)
                        {
                            Params.Document = GetWTDocument();
                            Params.WHTType = (WHTTypes)GetWTDocument();
                            Params.Warehouse = Warehouses[WCombo.SelectedIndex].ID;
                            Params.WarehouseName = Warehouses[WCombo.SelectedIndex].Name;
                            Params.GeneralClasses = [];
                            if (WHTCombo.SelectedIndex >= 3)
                            {
                                foreach (GeneralClass W in Warehouses)
                                {
                                    if (W.ID != Params.Warehouse)
                                    {
                                        Params.GeneralClasses.Add(new GeneralClass() { ID = W.ID, Name = W.Name });
                                    }
                                }
                            }

                            // IsViewMode is passed through unchanged; Edit_Click sends false and
                            // View_Click sends true.
                            NewEditWHTransaction N = new()
                            {
                                Params = Params,
                                Owner = this,
                                IsViewMode = IsView
                            };
                            N.ShowDialog();
                            if (!IsView && N.Params.Done)
                            {
                                WHTransGrid.RepositionNew(Params.RetID.ToString());
                                WHTransGrid.WriteMessageOne("Saved " + (Params.OldID == 0 ? "New" : "Edited") + " Transaction : " + Params.Number);
                            }
                        }
                    }
                    catch (Exception Error)
                    {
                        ExceptionMessage.ShowError(Error, Title);
                    }
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Deletes the current transaction after reading ID, DATE, NUMBER, APPROVED and CLOSED from
        /// the grid; any missing field aborts with DataReadError. Approved or closed documents are
        /// refused before the confirmation box is shown. The grid is repositioned only when the
        /// procedure ran and no error was recorded.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            int id = 0;
            DateTime Date = DateTime.Now;
            string Number = "";
            bool Approved = false;
            bool Closed = false;
            bool Deleted = false;
            if (this.IsValid() && WHTransGrid.HasRows())
            {
                SqlConnection Connection = null;
                // Stays NoError unless the catch stores the value that ShowError returns.
                ErrorReturnResult Result = ErrorReturnResult.NoError;
                try
                {
                    FieldValue Value = WHTransGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        id = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Value = WHTransGrid.GetCurrentFieldValue("DATE");
                    if (Value.Present)
                    {
                        Date = (DateTime)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Value = WHTransGrid.GetCurrentFieldValue("NUMBER");
                    if (Value.Present)
                    {
                        Number = (string)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Value = WHTransGrid.GetCurrentFieldValue("APPROVED");
                    if (Value.Present)
                    {
                        Approved = (string)Value.Value == "Y" ? true : false;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Value = WHTransGrid.GetCurrentFieldValue("CLOSED");
                    if (Value.Present)
                    {
                        Closed = (string)Value.Value == "Y" ? true : false;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // This check comes before the confirmation, so the user is never asked about a
                    // document that cannot be deleted.
                    if (Approved || Closed)
                    {
                        throw new DorlenoException("Selected document\nis approved or closed !\nCan not detete it now.");
                    }
                    if (AlertBox.MessageBoxEx("Document : " + Settings.WTransactions[WHTCombo.SelectedIndex].Name
                        + "\nDate : " + Date.ToString(Settings.Global.DateFormatString) + "\nNumber : " + Number
                        + "\nWarehouse : " + Warehouses[WCombo.SelectedIndex].Name
                        + "\n\nAre you sure you want to delete this document ?",
                        "Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        Connection = ConnectionString.GetConnection();
                        // Runs ONEX.DELETEWHTRANS synchronously on the UI thread with operator and
                        // session, without a time limit.
                        SqlCommand Command = new("EXEC ONEX.DELETEWHTRANS @OPERATOR, @SESSION, @ID; ", Connection)
                        {
                            CommandTimeout = 0
                        };
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ID", id);
                        _ = Command.ExecuteNonQuery();
                        // Set only after ExecuteNonQuery returns, so a failed delete leaves the
                        // grid position unchanged.
                        Deleted = true;
                    }
                }
                catch (Exception Error)
                {
                    Result = ExceptionMessage.ShowError(Error, "Delete Document");
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                if (Deleted && Result == ErrorReturnResult.NoError)
                {
                    WHTransGrid.RepositionDelete();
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

        public void ApproveClose(string type)
        {
            int id = 0;
            string result = "";
            bool Done = false;
            if (this.IsValid() && WHTransGrid.HasRows())
            {
                SqlConnection Connection = null;
                try
                {
                    FieldValue Value = WHTransGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        id = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    if (type == "A")
                    {
                        Value = WHTransGrid.GetCurrentFieldValue("APPROVED");
                    }
                    else
                    {
                        Value = WHTransGrid.GetCurrentFieldValue("CLOSED");
                    }
                    if (Value.Present)
                    {
                        result = (string)Value.Value;
                    }
                    if (AlertBox.MessageBoxEx("Selected document is currently\n" +
                        (type == "A" ? ((result == "Y") ? "" : "Not ") + "Approved." :
                        ((result == "Y") ? "" : " Not ") + "Closed.") +
                        "\n\nAre you sure you want to revert it ?",
                        type == "A" ? "Approve" : "Close", MessageBoxButton.YesNo,
                        MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        // The connection is opened only after the user has confirmed.
                        Connection = ConnectionString.GetConnection();
                        SqlCommand Command = new("EXEC ONEX.APPROVECLOSE @OPERATOR, @SESSION, @ID, @TYPE, @RESULT; ", Connection);
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ID", id);
                        Command.Parameters.AddWithValue("@TYPE", type);
                        Command.Parameters.AddWithValue("@RESULT", (result == "Y") ? "N" : "Y");
                        _ = Command.ExecuteNonQuery();
                        Done = true;
                    }
                }
                catch (Exception Error)
                {
                    ExceptionMessage.ShowError(Error, "Approve or Close Document");
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                // The refresh shows the toggled flag in the grid.
                if (Done)
                {
                    WHTransGrid.RepositionRefresh();
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Not awaited. GetDocsAsync opens the print panel itself when loading succeeds.
        /// </summary>
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            _ = GetDocsAsync();
        }

        /// <summary>
        /// Keeps forms with Report "D". c counts the forms kept so far, and i records the position
        /// of the one whose ID equals PrintForm. For example, kept IDs 4, 7 and 9 with PrintForm 7
        /// give i = 1. With no match, i stays 0 and the first form is selected. Nothing is selected
        /// when no form qualifies.
        /// </summary>
        public void AddForms()
        {
            int i = 0;
            int c = -1;
            if (Settings.PrintForm > 0)
            {
                PrintForm = Settings.PrintForm;
            }
            foreach (PrintForm PForm in GeneralLists.PrintForms)
            {
                if (PForm.Report == "D")
                {
                    PrintForms.Add(PForm);
                    c++;
                    if (PForm.ID == PrintForm)
                    {
                        i = c;
                    }
                }
            }
            Forms.ItemsSource = PrintForms;
            if (PrintForms.Count > 0)
            {
                Forms.SelectedIndex = i;
            }
        }

        /// <summary>
        /// The column names match the aliases in GetDocsAsync's SELECT, so the result can be copied
        /// into T by name. SELECTED and PRINTED hold 'Y'/'N' strings.
        /// </summary>
        private void BuildTable()
        {
            T = new();
            DataColumn Column = new("SNO", typeof(int));
            T.Columns.Add(Column);
            Column = new("ID", typeof(int));
            T.Columns.Add(Column);
            Column = new("DOCUMENT", typeof(int));
            T.Columns.Add(Column);
            Column = new("DATE", typeof(DateTime));
            T.Columns.Add(Column);
            Column = new("NUMBER", typeof(string));
            T.Columns.Add(Column);
            Column = new("NAME", typeof(string));
            T.Columns.Add(Column);
            Column = new("AMOUNT", typeof(decimal));
            T.Columns.Add(Column);
            Column = new("SELECTED", typeof(string));
            T.Columns.Add(Column);
            Column = new("PRINTED", typeof(string));
            T.Columns.Add(Column);
        }

        /// <summary>
        /// Binds PrintGrid to T through BrowseTable and installs GridProcessKey. Mouse clicks are
        /// turned off on both checkbox columns, so SELECTED is changed by GridProcessKey and the
        /// Select buttons. PRINTED is changed by DoPrint_Click.
        /// </summary>
        public void StartPrintGrid()
        {
            DGridColumn Column = new(DGridColumnType.TextBox, PrintGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "No.",
                ToolTip = "Serial Number",
                FieldName = "SNO",
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            PrintGrid.Columns.Add(Column);
            Column = new(DGridColumnType.TextBox, PrintGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString
            };
            PrintGrid.Columns.Add(Column);
            Column = new(DGridColumnType.TextBox, PrintGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER"
            };
            PrintGrid.Columns.Add(Column);
            Column = new(DGridColumnType.TextBox, PrintGrid)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "",
                FieldName = "NAME",
                FillGrid = true
            };
            PrintGrid.Columns.Add(Column);
            Column = new(DGridColumnType.TextBox, PrintGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            PrintGrid.Columns.Add(Column);
            Column = new(DGridColumnType.CheckBox, PrintGrid)
            {
                Header = "S",
                Footer = "",
                ToolTip = "Selected",
                FieldName = "SELECTED",
                HorizontalContentAlignment = HorizontalAlignment.Center,
                GetBool = (string t) => { return t == "Y" ? true : false; },
                AllowMouseClick = false
            };
            PrintGrid.Columns.Add(Column);
            Column = new(DGridColumnType.CheckBox, PrintGrid)
            {
                Header = "P",
                Footer = "",
                ToolTip = "Printed",
                FieldName = "PRINTED",
                HorizontalContentAlignment = HorizontalAlignment.Center,
                GetBool = (string t) => { return t == "Y" ? true : false; },
                AllowMouseClick = false
            };
            PrintGrid.Columns.Add(Column);

            PrintGrid.BrowseData = new BrowseTable(PrintGrid, T);
            PrintGrid.ProcessKey = GridProcessKey;
            PrintGrid.Start();
        }

        /// <summary>
        /// Returns true when the key was handled. On the SELECTED column, Enter or Space toggles
        /// the row between 'Y' and 'N'. Enter is reported as handled in every column. Edit keys are
        /// ignored while F9 or F10 is held down. When there is no current row, nothing runs and
        /// false is returned.
        /// </summary>
        public bool GridProcessKey(DGrid grid, Key key)
        {
            bool Processed = false;
            DGridColumn CurrentColumn = grid.ActiveColumns[grid.CurrentColumn];
            DataRow Row = grid.GetCurrentDataRow();
            if (Row != null)
            {
                try
                {
                    bool EditKey = DGrid.IsEditKey(key);
                    // While F9 or F10 is down the key is no longer treated as an edit key, so
                    // Space will not toggle. Enter is still checked separately.
                    if (Keyboard.IsKeyDown(Key.F9) || Keyboard.IsKeyDown(Key.F10))
                    {
                        EditKey = false;
                    }
                    if (EditKey || key == Key.Enter)
                    {
                        if (CurrentColumn.FieldName == "SELECTED")
                        {
                            if (key == Key.Enter || key == Key.Space)
                            {
                                Row["SELECTED"] = (string)Row["SELECTED"] == "Y" ? "N" : "Y";
                                Processed = true;
                            }
                        }
                    }
                    if (key == Key.Enter)
                    {
                        Processed = true;
                    }
                }
                catch (Exception Error)
                {
                    ExceptionMessage.ShowError(Error, "Error");
                }
                // Runs for any key that reached a row, so a toggled flag shows at once.
                grid.RefreshGrid();
            }
            return Processed;
        }

        private void PushPrintFocus()
        {
            PrintGrid.Focus();
        }

        /// <summary>
        /// Loads the print panel for the current transaction. It reads SEQNO and selects the TRANS
        /// rows of type 'R' with that SEQNO, ordered by TRANSORT. SNO starts as a copy of ID and is
        /// then renumbered from 1. For example, IDs 50, 51 and 57 get SNO 1, 2 and 3. Every row
        /// starts unselected. T is cleared first, so a failed load leaves the panel empty, and the
        /// main grid keeps focus.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GetDocsAsync()
        {
            bool Done = false;
            if (WHTransGrid.HasRows())
            {
                T.Rows.Clear();
                SqlConnection Connection = null;
                try
                {
                    int ID = 0;
                    StartWait();
                    FieldValue Value = WHTransGrid.GetCurrentFieldValue("SEQNO");
                    if (Value.Present)
                    {
                        ID = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Connection = await ConnectionString.GetConnectionAsync();
                    SqlCommand Command = new("", Connection)
                    {
                        CommandTimeout = 0
                    };
                    string SQL = "SELECT ID AS SNO, ID, DOCUMENT, DATE, NUMBER, ONEX.GETACCOUNT(ACCOUNT) AS NAME, "
                    + "ONEX.GETDOCAMOUNT(ID) AS AMOUNT, 'N' AS SELECTED, PRINTED "
                    + "FROM ONEX.TRANS WHERE TYPE = 'R' AND SEQNO = " + ID.ToString() + " ORDER BY TRANSORT;";
                    Command.CommandText = SQL;
                    // Copies the query result into the existing T, so the BrowseTable bound in
                    // StartPrintGrid keeps pointing at the same table.
                    Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(Command)), T);
                    for (int i = 0; i < T.Rows.Count; i++)
                    {
                        T.Rows[i]["SNO"] = i + 1;
                    }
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
                    StopWait();
                    // The reset runs in finally, so the grid also shows an empty T after a
                    // failure.
                    PrintGrid.Reset();
                }
            }
            if (Done)
            {
                // Disabling GridPanel stops use of the main grid while the print overlay is open.
                // ReturnToMain enables it again.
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
        /// Sets SELECTED on every row of T to Choice ("Y" or "N"), then repaints the grid.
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
        /// Prints each row marked 'Y' with the form chosen in Forms and counts the documents
        /// DirectPrint reports as printed. PRINTED becomes 'Y' only when SetPrinted also succeeds.
        /// An exception stops the loop, and documents already printed keep their count and flags.
        /// </summary>
        private void DoPrint_Click(object sender, RoutedEventArgs e)
        {
            int Printed = 0;
            if (PrintForms.Count > 0)
            {
                try
                {
                    StartWait();
                    // Forms.SelectedItem is non-null whenever PrintForms has entries, because
                    // AddForms selects an index in that case.
                    int Form = ((PrintForm)Forms.SelectedItem).ID;
                    foreach (DataRow Row in T.Rows)
                    {
                        if ((string)Row["SELECTED"] == "Y")
                        {
                            int Id = (int)Row["ID"];
                            if (DocumentUtility.DirectPrint(Id, this, Form))
                            {
                                ++Printed;
                                // Updated after each document, so the panel shows progress during
                                // a long run.
                                PrintMessage.Text = "Printed : " + Printed.ToString() + " document(s)";
                                if (SetPrinted(Id))
                                {
                                    Row["PRINTED"] = "Y";
                                }
                            }
                        }
                    }
                }
                catch (Exception Error)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Error, Title);
                }
                finally
                {
                    StopWait();
                    Message.Text = "Printed : " + Printed.ToString() + " document(s)";
                }
            }
            PrintGrid.RefreshGrid();
            PushPrintFocus();
        }

        /// <summary>
        /// Runs ONEX.SETPRINTED for one document and returns whether it completed. Errors are
        /// swallowed and return false, so a failed flag update does not stop the print loop. It
        /// only leaves that row's PRINTED unchanged.
        /// </summary>
        private bool SetPrinted(int Id)
        {
            bool Done = false;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new("EXEC ONEX.SETPRINTED @OPERATOR, @SESSION, @ID; ", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@ID", Id);
                _ = Command.ExecuteNonQuery();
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
        /// Opens the current print row in DocumentView. The row's DOCUMENT column is mapped through
        /// Document.GetDocument. Rows with an ID of 0 or less are skipped.
        /// </summary>
        private void PrintView_Click(object sender, RoutedEventArgs e)
        {
            if (PrintGrid.HasRows())
            {
                try
                {
                    int id = 0;
                    DataRow row = PrintGrid.GetCurrentDataRow();
                    if (row != null)
                    {
                        id = (int)row["ID"];
                        if (id > 0)
                        {
                            DocumentView.ViewDocument(Document.GetDocument((int)row["DOCUMENT"]),
                            DocumentClass.Regular, id, this, true);
                        }
                    }
                }
                catch (Exception Error)
                {
                    ExceptionMessage.ShowError(Error, Title);
                }
            }
            PushPrintFocus();
        }

        private void CommonExit_Click(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        /// <summary>
        /// Undoes GetDocsAsync and GetRowsAsync: it hides both overlays, re-enables the main grid
        /// and restores the default wait text.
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
        /// StartWait calls this each time, so text set after a print run is replaced when the next
        /// wait begins.
        /// </summary>
        private void ReSetMessage()
        {
            Message.Text = "Processing. Please wait . . .";
        }

        /// <summary>
        /// Reads ID, SEQNO, DATE and NUMBER of the current transaction. ID and SEQNO are stored in
        /// docid and seqno so that BINRefresh_Click can reload later. The method fills the caption
        /// and starts GetRowsAsync without awaiting it. The PushFocus below therefore runs before
        /// loading ends, and GetRowsAsync sets its own focus when it succeeds.
        /// </summary>
        private void Progress_Click(object sender, RoutedEventArgs e)
        {
            DateTime Date = DateTime.Now;
            string Number = "";
            if (this.IsValid() && WHTransGrid.HasRows())
            {
                try
                {
                    FieldValue Value = WHTransGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        docid = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Value = WHTransGrid.GetCurrentFieldValue("SEQNO");
                    if (Value.Present)
                    {
                        seqno = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Value = WHTransGrid.GetCurrentFieldValue("DATE");
                    if (Value.Present)
                    {
                        Date = (DateTime)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Value = WHTransGrid.GetCurrentFieldValue("NUMBER");
                    if (Value.Present)
                    {
                        Number = (string)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    PTitle.Text = "Progress";
                    PCaption.Text = "Warehouse : " + Warehouses[WCombo.SelectedIndex].Name
                    + "\nDocument : " + Settings.WTransactions[WHTCombo.SelectedIndex].Name
                    + "\nDate : " + Date.ToString(Settings.Global.DateFormatString)
                    + "\nNumber : " + Number;
                    _ = GetRowsAsync();
                }
                catch (Exception Error)
                {
                    ExceptionMessage.ShowError(Error, Title);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Runs two queries on one command. The first loads the lines of transaction docid, joined
        /// to goods, batch and unit and limited to the current location; only goods of type 'G'
        /// become WarehouseObject lines. The second sums BIN quantities per warehouse, goods and
        /// batch for seqno. The progress panel opens on success, and a failure returns to the main
        /// view.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> GetRowsAsync()
        {
            bool done = false;
            DataTable table = new();
            SqlConnection connection = null;
            StartWait();
            try
            {
                // Cleared in place because ProgressGrid's BrowseList holds this list instance.
                Lines.Clear();
                string sql = "";
                connection = await ConnectionString.GetConnectionAsync();
                SqlCommand command = new(sql, connection)
                {
                    CommandTimeout = 0
                };

                sql = "SELECT W.GOODS, W.BATCH, W.EXPIRY, W.MRP, W.QUANTITY, W.BOXES, W.BQUANTITY, W.QUANTITY, W.DELIVERED, W.DESCRIPTION, G.NAME AS GNAME, G.BATCH AS GBATCH, G.TYPE AS GTYPE, G.UNIT AS GUNIT, "
                + "G.PRICETABLE PCT, G.MAINTAX AS GMAINTAX, G.BATCHMETHOD AS GM, B.NAME AS BNAME, B.EXPDATE, B.MRP AS BMRP, B.CONVERSION, U.UNIT AS UNAME "
                + "FROM ONEX.WHINVTRANS AS W INNER JOIN ONEX.GOODS AS G ON W.GOODS = G.ID INNER JOIN ONEX.BATCH AS B ON W.BATCH = B.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID " +
                " INNER JOIN ONEX.WHTRANS AS T ON W.WHTRANS = T.ID " +
                "WHERE W.WHTRANS = @ID AND T.LOCATION = " + Settings.Location;
                // The command is reused for both queries, so its parameters are cleared before
                // each one. The second query needs @SEQNO instead of @ID.
                command.Parameters.Clear();
                command.CommandText = sql;
                command.Parameters.AddWithValue("@ID", docid);
                table = await AsyncSQL.GetTable(new SqlDataAdapter(command));
                int i;
                for (i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];
                    // Rows of other types are skipped. SNO comes from the table position, so
                    // skipped rows leave gaps in it at this stage.
                    if ((string)row["GTYPE"] == "G")
                    {
                        WarehouseObject line = new()
                        {
                            SNO = i + 1,
                            GoodsId = (int)row["GOODS"],
                            HasBatch = (string)row["GBATCH"],
                            GoodsName = (string)row["GNAME"],
                            Unit = (string)row["UNAME"],
                            Type = (string)row["GTYPE"],
                            UnitId = (int)row["GUNIT"],
                            PCT = (int)row["PCT"],
                            MainTax = (int)row["GMAINTAX"],
                            BatchMethod = (string)row["GM"],
                            BatchNumber = (string)row["BNAME"],
                            BatchId = (int)row["BATCH"]
                        };
                        // Only batch-maintained goods start with NewBatchNumber preset to the
                        // current batch number.
                        if (line.HasBatch == "Y")
                        {
                            line.NewBatchNumber = line.BatchNumber;
                        }
                        // Expiry is null when the batch has no date. NewExpiry uses the line's own
                        // EXPIRY when present and falls back to the batch expiry otherwise.
                        line.Expiry = (row["EXPDATE"] == DBNull.Value ? null : (DateTime)row["EXPDATE"]);
                        line.NewExpiry = row["EXPIRY"] == DBNull.Value ? line.Expiry : (DateTime)row["EXPIRY"];
                        line.MRP = (decimal)row["BMRP"];
                        // The line's MRP is used only when it is positive. For example, a line MRP
                        // of 0 with a batch MRP of 45.00 gives NewMRP 45.00.
                        line.NewMRP = (decimal)row["MRP"] > 0 ? (decimal)row["MRP"] : line.MRP;
                        line.Conversion = (decimal)row["CONVERSION"];
                        line.Decimals = Utility.GetDecimalsInConversion(line.Conversion);
                        // BOXES is unboxed as int first and then widened to decimal, because a
                        // direct decimal cast of a boxed int would throw.
                        line.Boxes = (decimal)(int)row["BOXES"];
                        line.bquantity = (decimal)row["BQUANTITY"];
                        line.quantity = (decimal)row["QUANTITY"];
                        line.delivered = (decimal)row["DELIVERED"];
                        line.Description = (string)row["DESCRIPTION"];
                        Lines.Add(line);
                    }
                }
                WarehouseObject.ReNumber(Lines);
                command.Parameters.Clear();
                // Divides each quantity by the batch conversion when that is positive and by 1
                // otherwise. For example, 24 with a CONVERSION of 12 counts as 2, and 24 with a
                // CONVERSION of 0 stays 24. The results are summed per group.
                sql = "SELECT ONEX.WAREHOUSENAME(T.WAREHOUSE) AS NAME, T.GOODS, T.BATCH, "
                    + "SUM(T.QUANTITY / IIF(B.CONVERSION > 0, B.CONVERSION, 1)) AS QUANTITY "
                    + "FROM ONEX.BINTRANS AS T INNER JOIN ONEX.BATCH AS B ON T.BATCH = B.ID "
                    + "WHERE T.SEQNO = @SEQNO GROUP BY T.WAREHOUSE, T.GOODS, T.BATCH;";
                command.CommandText = sql;
                command.Parameters.AddWithValue("@SEQNO", seqno);
                DataTable btrans = await AsyncSQL.GetTable(new SqlDataAdapter(command));
                // Replaced as a whole, so BIN_Click always filters the result of the latest load.
                binrows = btrans;
                done = true;
            }
            catch (Exception e)
            {
                done = false;
                ExceptionMessage.ShowError(e, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
                StopWait();
                // The panel is switched inside finally, after StopWait has re-enabled the window,
                // so focus can move to ProgressGrid.
                if (done)
                {
                    GridPanel.IsEnabled = false;
                    ProgressBorder.Visibility = Visibility.Visible;
                    ProgressGrid.Reset();
                    ProgressGrid.Focus();
                    Update.Text = Utility.GetUpdatedTime();
                    // Any open BIN sub-panel is hidden, because its rows came from the previous
                    // load.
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
        /// Binds ProgressGrid to Lines by WarehouseObject property names. The header of the
        /// Delivered column is chosen here, once, from the type selected during Window_Loaded:
        /// "Put" for ID 102 and "Picked" otherwise. Changing the type later does not relabel the
        /// column. BIN_Click sets its own label each time.
        /// </summary>
        public void StartPGrid()
        {
            DGridColumn Column = new(DGridColumnType.TextBox, ProgressGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "No.",
                ToolTip = "Serial Number",
                FieldName = "SNO",
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProgressGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProgressGrid)
            {
                DataType = DGridDataType.String,
                Header = "Items",
                FieldName = "GoodsName",
                FillGrid = true
            };
            ProgressGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProgressGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                FieldName = "Unit"
            };
            ProgressGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.CheckBox, ProgressGrid)
            {
                DataType = DGridDataType.String,
                Header = "B",
                ToolTip = Settings.BatchCaption + " Maintained",
                FieldName = "HasBatch",
                GetBool = (string g) => { return g == "Y" ? true : false; },
                AllowMouseClick = false,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            ProgressGrid.Columns.Add(Column);
            Column = new(DGridColumnType.TextBox, ProgressGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.BatchCaption,
                FieldName = "BatchNumber",
            };
            ProgressGrid.Columns.Add(Column);
            Column = new(DGridColumnType.TextBox, ProgressGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Expiry",
                ToolTip = "Date of Expiry",
                FieldName = "Expiry"
            };
            // Month-year and year-month settings show only month and year. Any other setting uses
            // the country's full date format.
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    Column.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    Column.FormatString = "yyyy-MM";
                    break;
                default:
                    Column.FormatString = Settings.Country.DateFormat;
                    break;
            }
            ProgressGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, ProgressGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "M.R.P.",
                ToolTip = "Maximum Retail Price",
                FieldName = "MRP",
                Decimals = Settings.Global.Decimals,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProgressGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, ProgressGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Quantity",
                FieldName = "Quantity",
                Decimals = Settings.Global.QuantityDecimals,
                FormatString = Settings.Global.QuantityFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProgressGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, ProgressGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = GetWTDocument() == 102 ? "Put" : "Picked",
                FieldName = "Delivered",
                Decimals = Settings.Global.QuantityDecimals,
                FormatString = Settings.Global.QuantityFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ProgressGrid.Columns.Add(Column);

            ProgressGrid.BrowseData = new BrowseList(ProgressGrid, Lines);
            ProgressGrid.Start();
            // Places the cursor on the column named by WarehouseObject.StartColumn.
            ProgressGrid.SetToColumnName(WarehouseObject.StartColumn);
            ProgressGrid.RefreshGrid();
        }

        /// <summary>
        /// Reloads with the stored docid and seqno, so the current progress document is refreshed,
        /// not the main grid row.
        /// </summary>
        private void BINRefresh_Click(object sender, RoutedEventArgs e)
        {
            _ = GetRowsAsync();
        }

        /// <summary>
        /// A two-column grid, BIN name and quantity, bound to BINLines.
        /// </summary>
        public void StartBGrid()
        {
            DGridColumn Column = new(DGridColumnType.TextBox, BINGrid)
            {
                DataType = DGridDataType.String,
                Header = "BIN",
                FieldName = "Name",
                FillGrid = true
            };
            BINGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, BINGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Quantity",
                FieldName = "Quantity",
                Decimals = Settings.Global.QuantityDecimals,
                FormatString = Settings.Global.QuantityFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BINGrid.Columns.Add(Column);

            BINGrid.BrowseData = new BrowseList(BINGrid, BINLines);
            BINGrid.Start();
        }

        /// <summary>
        /// Fills BINLines with the rows of binrows whose GOODS and BATCH match the current progress
        /// line. Because binrows is grouped by warehouse, one line can match several BIN rows. The
        /// label reads "Put" for document ID 102 and "Picked" otherwise. With no progress rows,
        /// focus simply returns to ProgressGrid.
        /// </summary>
        private void BIN_Click(object sender, RoutedEventArgs e)
        {
            if (ProgressGrid.HasRows())
            {
                BINLines.Clear();
                WarehouseObject wo = (WarehouseObject)ProgressGrid.GetCurrentDataObject();
                foreach (DataRow row in binrows.Rows)
                {
                    if ((int)row["GOODS"] == wo.GoodsId && (int)row["BATCH"] == wo.BatchId)
                    {
                        BINLines.Add(new GeneralClass()
                        {
                            Name = (string)row["NAME"],
                            Quantity = (decimal)row["QUANTITY"]
                        });
                    }
                }
                PickPut.Text = GetWTDocument() == 102 ? "Put" : "Picked";
                Item.Text = wo.GoodsName;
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
        /// Hides only the BIN sub-panel. The progress overlay stays open.
        /// </summary>
        private void BIN_Close(object sender, MouseButtonEventArgs e)
        {
            BINPanel.Visibility = Visibility.Hidden;
            ProgressGrid.Focus();
        }
    }
}

/*
 * Shows a filterable list of transactions from ONEX.TRANS and, for a chosen row, a per-item status
 * breakdown of the related document group. On load, the window recreates a scratch SQL table named
 * by OSTable and builds the in-memory table T, then sets up two grids: OSGrid browses ONEX.TRANS
 * through a WHERE clause rebuilt by GetFilter, and OSDGrid browses T. Status_Click passes the
 * current row's DOCUMENT and HID to GetOrderStatusAsync, which refills the scratch table, reads it
 * into OS, and sums OS rows into T, one column per document type. GridAfterPaint then lists, from
 * OS, the transactions behind the focused OSDGrid cell. The Started flag keeps filter-change
 * events from querying before Window_Loaded has finished.
 */
using Dorleno.Documents;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.QuickReports
{
    /// <summary>
    /// Interaction logic for OrderStatus.xaml
    /// </summary>
    public partial class OrderStatus : Window
    {
        /// <summary>
        /// Aggregated status rows, one per goods, or one per goods and batch when Batches is
        /// checked, with one decimal column per document type code; cleared and refilled by each
        /// GetOrderStatusAsync call and shown by OSDGrid.
        /// </summary>
        DataTable T;
        /// <summary>
        /// Raw rows read back from the scratch table by the last GetOrderStatusAsync call;
        /// GridAfterPaint scans it to list the transactions behind a cell.
        /// </summary>
        DataTable OS;

        /// <summary>
        /// Document types offered in DocTypes; GetFilter and Status_Click read the selected entry.
        /// </summary>
        ObservableCollection<Document> DocList = null;
        /// <summary>
        /// Bound to Transactions; GridAfterPaint rebuilds it and Doc_View reads the selected entry.
        /// </summary>
        ObservableCollection<GeneralClass> TransList = null;

        string FromString = "";
        string ToString = "";

        /// <summary>
        /// Name of the per-report scratch table in the ONEX schema; set in Window_Loaded and used
        /// in every SQL statement that touches that table.
        /// </summary>
        string OSTable = "";

        /// <summary>
        /// Location filter; 0 means all locations, because GetFilter adds a LOCATION clause only
        /// when this is above 0.
        /// </summary>
        public int Location = Settings.Location;

        /// <summary>
        /// Set at the end of Window_Loaded, even if loading failed; until then the change handlers
        /// and ApplyLocation skip Setfilter, and GridAfterPaint skips its work.
        /// </summary>
        bool Started = false;

        public OrderStatus()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Builds the menu and lists, recreates the scratch table, builds T, and starts both grids,
        /// in that order. StartOSGrid binds T, so BuildTable must run first. Any failure is shown
        /// to the user and the rest of the loading is skipped.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Microsoft.Data.SqlClient.SqlConnection Connection = null;

            try
            {
                AddContextMenu();

                DocList = new ObservableCollection<Document>();
                // Keeps only documents with IDs from 4 to 16, leaving out 12; for example, IDs 3,
                // 12 and 17 are excluded.
                foreach (var D in Settings.Documents)
                {
                    if (D.ID > 3 && D.ID < 17 && D.ID != 12)
                        { DocList.Add(D); }
                }
                DocTypes.ItemsSource = DocList;
                // Preselects the last listed document; with an empty list this sets -1, and
                // GetFilter would then fail when it casts SelectedValue.
                DocTypes.SelectedIndex = DocList.Count - 1;

                TransList = new ObservableCollection<GeneralClass>();
                Transactions.ItemsSource = TransList;

                Batches.Content = "Show " + Settings.BatchesCaption;

                // Scratch table name for this report; it is dropped if present and then created,
                // so each opening starts with an empty table of the current shape.
                OSTable = Utility.GetReportTableName("A");
                Connection = ConnectionString.GetConnection();

                DbCommand Command = new Microsoft.Data.SqlClient.SqlCommand("IF OBJECT_ID('ONEX." + OSTable + "','U') IS NOT NULL DROP TABLE ONEX." + OSTable + "; ", Connection);
                // A timeout of 0 lets the drop and create wait without limit.
                Command.CommandTimeout = 0;
                Command.ExecuteNonQuery();

                Command.CommandText = BuildOSTable();
                Command.ExecuteNonQuery();

                // Must run before StartOSGrid, which wraps T in a BrowseTable.
                BuildTable();

                // StartGrid calls Setfilter itself, because the Started guard in the change
                // handlers is still false at this point.
                StartGrid();
                StartOSGrid();
            }
            catch (Exception EX)
            {
                ExceptionMessage.ShowError(EX, this.Title);
            }
            finally
            {
                // Closes the connection whether or not the drop and create succeeded; the grids
                // open their own connections later.
                ConnectionString.CloseConnection(Connection);
            }

            Started = true;

            // The focus goes to the transaction list first.
            PushFocus();
        }

        /// <summary>
        /// Returns the CREATE TABLE text for the scratch table. Its columns match the INSERT in
        /// GetOrderStatusAsync. DTYPE holds a document type code, which is later used as a column
        /// name in T.
        /// </summary>
        public string BuildOSTable()
        {
            string SQL = "" +

                "CREATE TABLE ONEX." + OSTable + " (" +
                "ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "TRANS INT DEFAULT 0, " +
                "DOCUMENT INT DEFAULT 0, " +
                "DTYPE VARCHAR(10) DEFAULT ''," +
                " DATE DATETIME, " +
                "NUMBER VARCHAR(20) DEFAULT '', " +
                "GOODS INT DEFAULT 0, " +
                "GNAME VARCHAR(50) DEFAULT '', " +
                "CODE VARCHAR(50) DEFAULT '', " +
                "BATCH INT DEFAULT 0, " +
                "BNAME VARCHAR(50) DEFAULT '', " +
                "UNIT VARCHAR(30) DEFAULT '', " +
                "QUANTITY DECIMAL(18,4) DEFAULT 0, " +
                "AMOUNT DECIMAL(18,4) DEFAULT 0, " +
                "DISCOUNT DECIMAL(18,4) DEFAULT 0)";

            return SQL;
        }

        /// <summary>
        /// Creates T with key and descriptive columns, one decimal column per document type code,
        /// BALANCE, and a BLANK filler. The decimal column names must equal the DTYPE values stored
        /// in the scratch table, because GetOrderStatusAsync indexes rows by those values.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();

            DataColumn C = new DataColumn("GOODS", typeof(Int32));
            T.Columns.Add(C);

            C = new DataColumn("BATCH", typeof(Int32));
            T.Columns.Add(C);

            C = new DataColumn("DOCUMENT", typeof(Int32));
            T.Columns.Add(C);

            C = new DataColumn("GNAME", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("CODE", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("BNAME", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("UNIT", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("SAO", typeof(Decimal));
            T.Columns.Add(C);

            C = new DataColumn("PUO", typeof(Decimal));
            T.Columns.Add(C);

            C = new DataColumn("DLN", typeof(Decimal));
            T.Columns.Add(C);

            C = new DataColumn("GRN", typeof(Decimal));
            T.Columns.Add(C);

            C = new DataColumn("CNO", typeof(Decimal));
            T.Columns.Add(C);

            C = new DataColumn("DNO", typeof(Decimal));
            T.Columns.Add(C);

            C = new DataColumn("SUO", typeof(Decimal));
            T.Columns.Add(C);

            C = new DataColumn("CNI", typeof(Decimal));
            T.Columns.Add(C);

            C = new DataColumn("DNI", typeof(Decimal));
            T.Columns.Add(C);

            C = new DataColumn("SUI", typeof(Decimal));
            T.Columns.Add(C);

            // Filled only when the status is loaded for document 15 or 16, and left at 0 for any
            // other document.
            C = new DataColumn("BALANCE", typeof(Decimal));
            T.Columns.Add(C);

            // Empty text column that StartOSGrid marks FillGrid, so it takes up the leftover
            // width.
            C = new DataColumn("BLANK", typeof(string));
            T.Columns.Add(C);

            return;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void PushFocus()
        {
            OSGrid.Focus();
        }

        private void PushOSFocus()
        {
            OSDGrid.Focus();
        }

        /// <summary>
        /// Shows the wait message and disables the whole window while GetOrderStatusAsync runs;
        /// StopWait undoes this and is called from that method's finally block.
        /// </summary>
        public void StartWait()
        {
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Collapsed;
            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Attaches a right-click menu to ChangeLocation with two entries told apart by their Tag,
        /// "Select" and "All", which Menu_Click checks.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter ffc = new FontFamilyConverter();

            ContextMenu Menu = new ContextMenu();

            MenuItem MI = new MenuItem();
            MI.Header = "Select a Location";
            MI.FontFamily = (FontFamily)(ffc.ConvertFromString(CommonProperties.FontFamily));
            MI.Tag = "Select";
            MI.Click += new RoutedEventHandler(Menu_Click);
            Menu.Items.Add(MI);

            MI = new MenuItem();
            MI.Header = "Select All Locations";
            MI.FontFamily = (FontFamily)(ffc.ConvertFromString(CommonProperties.FontFamily));
            MI.Tag = "All";
            MI.Click += new RoutedEventHandler(Menu_Click);
            Menu.Items.Add(MI);

            ChangeLocation.ContextMenu = Menu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        /// <summary>
        /// A Tag of "Select" opens the location dialog; any other Tag, that is "All", applies
        /// location 0 directly.
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                // An ID of 0 makes GetFilter omit the LOCATION condition, so every location is
                // shown.
                ReturnValue R = new ReturnValue();
                R.ID = 0;
                R.Name = "All";
                ApplyLocation(R);
                PushFocus();
            }
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// Opens the location dialog modally; the dialog writes its result into R through
        /// RetParams.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue R = new ReturnValue();

            Locations.LocationSelection Selection = new Locations.LocationSelection();
            // Preloads the current location so the dialog receives it in R.
            R.ID = this.Location;
            Selection.RetParams = R;
            Selection.Owner = this;
            Selection.ShowDialog();

            // Leaves the location unchanged when the dialog reports that it was cancelled.
            if (!R.Cancelled)
                { ApplyLocation(R); }

            PushFocus();
        }

        /// <summary>
        /// Stores the chosen ID and name, then refreshes the list only after loading is complete.
        /// </summary>
        private void ApplyLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
            if (Started)
                { Setfilter(); }
        }

        /// <summary>
        /// Sets up OSGrid over ONEX.TRANS. A column with a Function gets its value from that SQL
        /// expression, aliased to its FieldName, rather than from a stored field. The hidden ID,
        /// DOCUMENT and HID columns are read by View_Click, Tree_Click and Status_Click.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, OSGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "Date";
            C.Footer = "";
            C.FieldName = "DATE";
            C.FormatString = Settings.Global.DateFormatString;
            OSGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Number";
            C.Footer = "";
            C.FieldName = "NUMBER";
            OSGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.IconBox, OSGrid);
            C.Header = "P";
            C.Footer = "";
            C.ToolTip = "Processed\nCan not Edit / Delete / Derive";
            C.FieldName = "PICON";
            // Server-side expression: 'Processed' when PROCESSED is 'Y', otherwise 'None'; the
            // IconBox column shows the result.
            C.Function = "IIF(PROCESSED = 'Y', 'Processed', 'None') PICON";
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            OSGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Particulars";
            C.Footer = "";
            C.FieldName = "PART";
            C.Function = "ONEX.GETACCOUNT(ACCOUNT) AS PART";
            C.FillGrid = true;
            OSGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, OSGrid);
            C.DataType = DGridDataType.String;
            C.Header = "L";
            C.Footer = "";
            C.ToolTip = "Locked";
            C.FieldName = "LOCKED";
            // Only the exact string "Y" gives a ticked box; "N", an empty string or any other
            // value gives an unticked box. The same mapping is repeated for the other check
            // columns below.
            C.GetBool = delegate (string Status)
            {
                if (Status == "Y")
                { return true; }
                else
                { return false; }
            };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            OSGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, OSGrid);
            C.DataType = DGridDataType.String;
            C.Header = "C";
            C.Footer = "";
            C.ToolTip = "Commit as Completed";
            C.FieldName = "COMPLETED";
            C.GetBool = delegate (string Status)
            {
                if (Status == "Y")
                { return true; }
                else
                { return false; }
            };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            OSGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, OSGrid);
            C.DataType = DGridDataType.String;
            C.Header = "A";
            C.Footer = "";
            C.ToolTip = "Approved";
            C.FieldName = "APPROVED";
            C.GetBool = delegate (string Status)
            {
                if (Status == "Y")
                { return true; }
                else
                { return false; }
            };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            OSGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, OSGrid);
            C.DataType = DGridDataType.String;
            C.Header = "I";
            C.Footer = "";
            C.ToolTip = "Invoiced or Delivered";
            C.FieldName = "INVOICED";
            C.GetBool = delegate (string Status)
            {
                if (Status == "Y")
                { return true; }
                else
                { return false; }
            };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            OSGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, OSGrid);
            C.DataType = DGridDataType.String;
            C.Header = "O";
            C.Footer = "";
            C.ToolTip = "Source : POS/API";
            C.FieldName = "STILL";
            // Ticked when TILL equals 9999.
            C.Function = "IIF(TILL = 9999, 'Y', 'N') AS STILL";
            C.GetBool = delegate (string Status)
            {
                if (Status == "Y")
                { return true; }
                else
                { return false; }
            };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            OSGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, OSGrid);
            C.DataType = DGridDataType.String;
            C.Header = "E";
            C.Footer = "";
            C.ToolTip = "Edited";
            C.FieldName = "EDITED";
            // Ticked when PREVTRANS is greater than 0.
            C.Function = "IIF(PREVTRANS > 0, 'Y', 'N') AS EDITED";
            C.GetBool = delegate (string Status)
            {
                if (Status == "Y")
                { return true; }
                else
                { return false; }
            };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            OSGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.ToolTip = "Document Amount";
            C.Footer = "";
            C.FieldName = "DOCA";
            // Computed per row by the ONEX.GETDOCAMOUNT database function from the transaction ID.
            C.Function = "ONEX.GETDOCAMOUNT(ID) AS DOCA";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            OSGrid.Columns.Add(C);            

            C = new DGridColumn(DGridColumnType.TextBox, OSGrid);
            C.DataType = DGridDataType.String;
            C.Header = "O. Number";
            C.ToolTip = "Order Number";
            C.Footer = "";
            C.FieldName = "ORDNUM";
            // The 'O' and 'R' arguments to RONUMBER and RODATE select the order or the reference
            // value, as the headers show.
            C.Function = "ONEX.RONUMBER(ID, 'O') AS ORDNUM";
            OSGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "O. Date";
            C.ToolTip = "Order Date";
            C.Footer = "";
            C.FieldName = "ORDDATE";
            C.Function = "ONEX.RODATE(ID, 'O') AS ORDDATE";
            C.FormatString = Settings.Global.DateFormatString;
            OSGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSGrid);
            C.DataType = DGridDataType.String;
            C.Header = "R. Number";
            C.ToolTip = "Reference Number";
            C.Footer = "";
            C.FieldName = "REFNUM";
            C.Function = "ONEX.RONUMBER(ID, 'R') AS REFNUM";
            OSGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "R. Date";
            C.ToolTip = "Reference Date";
            C.Footer = "";
            C.FieldName = "REFDATE";
            C.Function = "ONEX.RODATE(ID, 'R') AS REFDATE";
            C.FormatString = Settings.Global.DateFormatString;
            OSGrid.Columns.Add(C);

            // Hidden column that sets the grid's sort order.
            C = new DGridColumn(DGridColumnType.TextBox, OSGrid);
            C.DataType = DGridDataType.String;
            C.Header = "SORT";
            C.Footer = "";
            C.FieldName = "TRANSORT";
            C.IsSortColumn = true;
            C.Hidden = true;
            OSGrid.Columns.Add(C);

            // Hidden but required: View_Click and Status_Click read it to get the document type of
            // the current row.
            C = new DGridColumn(DGridColumnType.TextBox, OSGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "D";
            C.Footer = "";
            C.FieldName = "DOCUMENT";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            OSGrid.Columns.Add(C);

            // Hidden; Status_Click passes this value to GetOrderStatusAsync as the group key
            // (@HID).
            C = new DGridColumn(DGridColumnType.TextBox, OSGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "HID";
            C.Footer = "";
            C.FieldName = "HID";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            OSGrid.Columns.Add(C);

            // Primary key of the browse, read by View_Click and Tree_Click.
            C = new DGridColumn(DGridColumnType.TextBox, OSGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            OSGrid.Columns.Add(C);

            OSGrid.BrowseData = new SQLBrowse(OSGrid, ConnectionString.Database, "ONEX.TRANS", null, null);
            OSGrid.Start();

            // Applies the initial filter; later calls come from the change handlers once Started
            // is true.
            Setfilter();
        }

        /// <summary>
        /// Recomputes the WHERE condition under the key "FIL" and reloads the grid. An empty
        /// condition, which GetFilter also returns after a database error, removes that key instead
        /// of adding an empty clause.
        /// </summary>
        private void Setfilter()
        {
            string F = GetFilter();

            if (!string.IsNullOrEmpty(F))
            { OSGrid.AddWhere("FIL", F); }
            else
            { OSGrid.RemoveWhere("FIL", true); }

            // Reset reloads the rows under the current WHERE conditions.
            OSGrid.Reset();
            PushFocus();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            Setfilter();
        }

        /// <summary>
        /// Builds a SQL condition for OSGrid from the date range, selected document, location,
        /// account and processed state. It returns "" when the date sort keys cannot be read.
        /// </summary>
        public string GetFilter()
        {
            string R = "";
            string FromDate = "";
            string ToDate = "";
            bool Proceed = false;

            Microsoft.Data.SqlClient.SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                // ONEX.GETDATESORT turns a date into the same string sort key that is stored in
                // DATESORT, so the range can be compared as strings.
                string SQL = "SELECT ONEX.GETDATESORT(@DATE);";
                Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand(SQL, Connection);

                Command.Parameters.AddWithValue("@DATE", From.Date.Value);
                FromDate = (string)Command.ExecuteScalar();

                // Uses the day after To, so the range is half-open: a To date of day N gives the
                // key for day N+1, and `<` keeps all of day N.
                Command.Parameters[0].Value = To.Date.Value.Date.AddDays(1);
                ToDate = (string)Command.ExecuteScalar();

                Proceed = true;
            }
            catch (Exception EX)
            {
                Proceed = false;
                ExceptionMessage.ShowError(EX, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            // The conditions are built only when both keys were read; otherwise the empty string
            // is returned.
            if (Proceed)
            {
                StringBuilder S = new StringBuilder("DATESORT >= '" + FromDate + "' AND DATESORT < '" + ToDate + "'");

                // Throws if DocTypes has no selection; the caller's error handling reports it.
                S.Append(" AND DOCUMENT = " + ((Document)DocTypes.SelectedValue).ID.ToString());

                if (Location > 0)
                {
                    S.Append(" AND LOCATION = " + Location.ToString());
                }

                // Account.ID of 0 or less means no account filter.
                if (Account.ID > 0)
                {
                    S.Append(" AND ACCOUNT = " + Account.ID.ToString());
                }

                // Processed is a three-state checkbox. Ticked filters on 'Y', unticked on 'N', and
                // the indeterminate state adds no clause.
                if (Processed.IsChecked.HasValue)
                {
                    S.Append(" AND PROCESSED = '" + ((Processed.IsChecked.Value) ? "Y" : "N") + "'");
                }

                R = S.ToString();
            }

            return R;
        }

        /// <summary>
        /// Opens the current OSGrid row in the document viewer. A missing ID or DOCUMENT field
        /// raises DataReadError, which is then shown as an error.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (OSGrid.HasRows())
            {
                try
                {
                    int TransID = 0; int DocumentID = 0;

                    FieldValue V = OSGrid.GetCurrentFieldValue("ID");
                    if (V.Present)
                    {
                        TransID = (int)V.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    V = OSGrid.GetCurrentFieldValue("DOCUMENT");
                    if (V.Present)
                    {
                        DocumentID = (int)V.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // The viewer opens only when both IDs are positive.
                    if (TransID > 0 && DocumentID > 0)
                        { DocumentView.ViewDocument(Document.GetDocument(DocumentID), DocumentClass.Regular, TransID, this, true); }
                }
                catch (Exception EX)
                {
                    ExceptionMessage.ShowError(EX, this.Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Shows the document tree dialog for the current row's transaction ID.
        /// </summary>
        private void Tree_Click(object sender, RoutedEventArgs e)
        {
            if (OSGrid.HasRows())
            {
                try
                {
                    int TransID = 0;

                    FieldValue V = OSGrid.GetCurrentFieldValue("ID");
                    if (V.Present)
                    {
                        TransID = (int)V.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    if (TransID > 0)
                    {
                        Documents.DocumentTree Tree = new Documents.DocumentTree();
                        Tree.ID = TransID;
                        Tree.Owner = this;
                        Tree.ShowDialog();
                    }
                }
                catch (Exception EX)
                {
                    ExceptionMessage.ShowError(EX, "Document Tree");
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Refills the scratch table with the inventory lines of all TYPE 'R' transactions sharing
        /// HID, restricted to documents below 17. It reads them into OS, then folds them into T by
        /// goods, or by goods and batch. For DocId 15 or 16 it also computes BALANCE. It returns
        /// true on success and then shows the status panel.
        /// </summary>
        public async Task<bool> GetOrderStatusAsync(int DocId, int HID)
        {
            bool R = false;

            Microsoft.Data.SqlClient.SqlConnection Connection = null;
            
            try
            {
                // Disables the window before the first await, so no other click can start work
                // while this one runs.
                StartWait();

                Connection = await ConnectionString.GetConnectionAsync();

                // Empties the scratch table so that only this group's lines remain.
                string SQL = "DELETE FROM ONEX." + OSTable + ";";
                Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand(SQL, Connection);

                Command.CommandTimeout = 0;

                await Command.ExecuteNonQueryAsync();

                // Quantity is divided by the batch's CONVERSION when that is positive, e.g. 24
                // with a conversion of 12 gives 2, and with 0 stays 24. AMOUNT and DISCOUNT become
                // 0 unless AMDPOSTED is 'Y'. The ORDER BY sets the order in which the new ID
                // identity values are assigned.
                SQL = "INSERT INTO ONEX." + OSTable + " " +
                    "(TRANS, DOCUMENT, DTYPE, DATE, NUMBER, GOODS, GNAME, CODE, BATCH, BNAME, UNIT, QUANTITY, AMOUNT, DISCOUNT) " +
                    "SELECT T.ID AS TRANS, T.DOCUMENT, D.DTYPE, T.DATE, T.NUMBER, I.GOODS, G.NAME, G.CODE, I.BATCH, B.NAME, U.UNIT, IIF(B.CONVERSION > 0, I.QUANTITY / B.CONVERSION, I.QUANTITY) AS QUANTITY, IIF(I.AMDPOSTED = 'Y', I.AMOUNT, 0) AS AMOUNT, IIF(I.AMDPOSTED = 'Y', I.DPOSTED, 0) AS DISCOUNT " +
                    "FROM ONEX.TRANS AS T INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID INNER JOIN ONEX.INVTRANS AS I ON I.TRANS = T.ID " +
                    "INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID " +
                    "WHERE T.TYPE = 'R' AND T.HID = @HID AND T.DOCUMENT < 17 ORDER BY T.TRANSORT;";

                Command.CommandText = SQL;
                Command.Parameters.AddWithValue("@HID", HID);

                await Command.ExecuteNonQueryAsync();

                SQL = "SELECT * FROM ONEX." + OSTable + ";";
                Command.CommandText = SQL;
                // The SELECT has no parameters, so @HID is cleared before the command is reused.
                Command.Parameters.Clear();

                OS = await AsyncSQL.GetTable(new Microsoft.Data.SqlClient.SqlDataAdapter(Command));

                ConnectionString.CloseConnection(Connection);

                // Clears the previous status before aggregating the new lines.
                T.Rows.Clear();

                // Looks for an existing T row for this line by a linear scan, matching GOODS and,
                // when Batches is checked, also BATCH. Otherwise all batches of one goods share a
                // single row.
                foreach (DataRow ROS in OS.Rows)
                {
                    DataRow Row = null;
                    if (T.Rows.Count > 0)
                    {
                        foreach (DataRow Row1 in T.Rows)
                        {
                            if ((int)ROS["GOODS"] == (int)Row1["GOODS"])
                            {
                                if (Batches.IsChecked.Value)
                                {
                                    if ((int)ROS["BATCH"] != (int)Row1["BATCH"])
                                    { continue; }
                                    else
                                    { Row = Row1; break; }
                                }
                                else
                                {
                                    Row = Row1; break;
                                }
                            }
                        }
                    }

                    // First line for this key: adds a row with every document column at 0, so the
                    // addition below always starts from a number.
                    if (Row == null)
                    {
                        Row = T.NewRow();
                        T.Rows.Add(Row);
                        Row["GOODS"] = ROS["GOODS"];

                        // With Batches unchecked the row carries BATCH 0, and GridAfterPaint then
                        // ignores batches as well.
                        if (Batches.IsChecked.Value)
                        {
                            Row["BATCH"] = ROS["BATCH"];
                            Row["BNAME"] = ROS["BNAME"];
                        }
                        else
                        {
                            Row["BATCH"] = 0;
                            Row["BNAME"] = "";
                        }

                        // DOCUMENT, names, code and unit are copied from the first line that
                        // created the row.
                        Row["DOCUMENT"] = ROS["DOCUMENT"];
                        Row["GNAME"] = ROS["GNAME"];
                        Row["CODE"] = ROS["CODE"];
                        Row["UNIT"] = ROS["UNIT"];
                        Row["SAO"] = 0;
                        Row["PUO"] = 0;
                        Row["DLN"] = 0;
                        Row["GRN"] = 0;
                        Row["CNO"] = 0;
                        Row["DNO"] = 0;
                        Row["SUO"] = 0;
                        Row["CNI"] = 0;
                        Row["DNI"] = 0;
                        Row["SUI"] = 0;
                        Row["BALANCE"] = 0;
                        Row["BLANK"] = "";
                    }

                    // Uses the converted quantity by default. With Amounts checked it uses amount
                    // minus discount instead, e.g. 500 - 50 = 450.
                    decimal Qty = (decimal)ROS["QUANTITY"];

                    if (Amounts.IsChecked.Value)
                    { Qty = (decimal)ROS["AMOUNT"] - (decimal)ROS["DISCOUNT"]; }

                    // Adds the value into the column named by DTYPE. Example: for the same goods,
                    // lines (SAO 10) and (DLN 4) give one row with SAO 10 and DLN 4. A DTYPE with
                    // no matching column throws, and the error is shown.
                    Qty = Qty + (decimal)Row[(string)ROS["DTYPE"]];
                    Row[(string)ROS["DTYPE"]] = Qty;
                }

                // BALANCE is computed only when the status was opened from document 15 or 16.
                if (DocId == 15 || DocId == 16)
                {
                    foreach (DataRow Row in T.Rows)
                    {
                        decimal Balance = 0;

                        // Every T column whose name resolves to a Document takes part; key, text
                        // and BALANCE columns are skipped when GetDocument returns null for them.
                        foreach (DataColumn DC in T.Columns)
                        {
                            Document D = Document.GetDocument(DC.ColumnName);
                            if (D != null)
                            {
                                // The document's own column always adds. Another column counts
                                // only when its document has Balance 'Y'. For 15, Movement 'O'
                                // adds and any other movement subtracts; for 16, 'I' adds. Example
                                // for 15: own column 100, an 'O' column 20 and an 'I' column 30
                                // give 90.
                                if (D.ID == DocId)
                                {
                                    Balance = Balance + (decimal)Row[D.DType];
                                }
                                else if (D.Balance == "Y")
                                {
                                    if (DocId == 15)
                                    {
                                        if (D.Movement == "O")
                                        {
                                            Balance = Balance + (decimal)Row[D.DType];
                                        }
                                        else
                                        {
                                            Balance = Balance + (Decimal.MinusOne * (decimal)Row[D.DType]);
                                        }
                                    }
                                    else
                                    {
                                        if (D.Movement == "I")
                                        {
                                            Balance = Balance + (decimal)Row[D.DType];
                                        }
                                        else
                                        {
                                            Balance = Balance + (Decimal.MinusOne * (decimal)Row[D.DType]);
                                        }
                                    }
                                }
                            }
                        }

                        Row["BALANCE"] = Balance;
                    }
                }

                R = true;
            }
            catch (Exception EX)
            {
                R = false;
                ExceptionMessage.ShowError(EX, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // Only on success: locks the main grid panel, shows the status overlay and repaints
            // OSDGrid from the new T.
            if (R)
            {
                GridPanel.IsEnabled = false;
                OSBorder.Visibility = Visibility.Visible;
                OSDGrid.Reset();
                PushOSFocus();
            }

            return R;
        }

        /// <summary>
        /// Reads HID, DOCUMENT, DATE and NUMBER from the current OSGrid row, builds the overlay
        /// caption, and loads the status. A missing field raises DataReadError before any query
        /// runs.
        /// </summary>
        private async void Status_Click(object sender, RoutedEventArgs e)
        {
            if (OSGrid.HasRows())
            {
                try
                {
                    int TransID = 0; int DocumentID = 0;
                    // The caption starts with the name of the document selected in DocTypes, not
                    // the document of the row.
                    string Caption = DocList[DocTypes.SelectedIndex].Name;

                    // TransID here holds the group key HID, which is passed as the second argument
                    // to GetOrderStatusAsync.
                    FieldValue V = OSGrid.GetCurrentFieldValue("HID");
                    if (V.Present)
                    {
                        TransID = (int)V.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    V = OSGrid.GetCurrentFieldValue("DOCUMENT");
                    if (V.Present)
                    {

                        DocumentID = (int)V.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    V = OSGrid.GetCurrentFieldValue("DATE");
                    if (V.Present)
                    {
                        Caption = Caption + "\nDate : " + ((DateTime)V.Value).ToString(Settings.Global.DateFormatString);
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    V = OSGrid.GetCurrentFieldValue("NUMBER");
                    if (V.Present)
                    {
                        Caption = Caption + "\nNumber : " + (string)V.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    OCaption.Text = Caption;

                    await GetOrderStatusAsync(DocumentID, TransID);
                }
                catch (Exception EX)
                {
                    ExceptionMessage.ShowError(EX, this.Title);
                }
            }
            else
            {
                PushFocus();
            }
        }

        /// <summary>
        /// Hides the status overlay and gives control back to the transaction list;
        /// GetOrderStatusAsync disabled that list when it showed the overlay.
        /// </summary>
        private void ReturnToMain()
        {
            OSBorder.Visibility = Visibility.Collapsed;
            GridPanel.IsEnabled = true;
            PushFocus();
        }

        /// <summary>
        /// Sets up OSDGrid over T. Each document column's tooltip comes from Document.GetDocument
        /// for its code, so each of these codes must resolve to a Document. The column order here
        /// differs from the column order in T.
        /// </summary>
        private void StartOSGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, OSDGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Item";
            C.Footer = "";
            C.FieldName = "GNAME";
            OSDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSDGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Code";
            C.Footer = "";
            C.FieldName = "CODE";
            OSDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSDGrid);
            C.DataType = DGridDataType.String;
            // The batch column header follows the configured batch caption.
            C.Header = Settings.BatchCaption;
            C.Footer = "";
            C.FieldName = "BNAME";
            OSDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSDGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Unit";
            C.Footer = "";
            C.FieldName = "UNIT";
            OSDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "SAO";
            C.ToolTip = Document.GetDocument("SAO").Name;
            C.Footer = "";
            C.FieldName = "SAO";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            OSDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "SUO";
            C.ToolTip = Document.GetDocument("SUO").Name;
            C.Footer = "";
            C.FieldName = "SUO";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            OSDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "DLN";
            C.ToolTip = Document.GetDocument("DLN").Name;
            C.Footer = "";
            C.FieldName = "DLN";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            OSDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "CNO";
            C.ToolTip = Document.GetDocument("CNO").Name;
            C.Footer = "";
            C.FieldName = "CNO";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            OSDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "DNO";
            C.ToolTip = Document.GetDocument("DNO").Name;
            C.Footer = "";
            C.FieldName = "DNO";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            OSDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "PUO";
            C.ToolTip = Document.GetDocument("PUO").Name;
            C.Footer = "";
            C.FieldName = "PUO";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            OSDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "GRN";
            C.ToolTip = Document.GetDocument("GRN").Name;
            C.Footer = "";
            C.FieldName = "GRN";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            OSDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "SUI";
            C.ToolTip = Document.GetDocument("SUI").Name;
            C.Footer = "";
            C.FieldName = "SUI";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            OSDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "DNI";
            C.ToolTip = Document.GetDocument("DNI").Name;
            C.Footer = "";
            C.FieldName = "DNI";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            OSDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "CNI";
            C.ToolTip = Document.GetDocument("CNI").Name;
            C.Footer = "";
            C.FieldName = "CNI";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            OSDGrid.Columns.Add(C);

            // BALANCE stays 0 unless the status was loaded for document 15 or 16.
            C = new DGridColumn(DGridColumnType.TextBox, OSDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Balance";
            C.ToolTip = "";
            C.Footer = "";
            C.FieldName = "BALANCE";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            OSDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, OSDGrid);
            C.DataType = DGridDataType.String;
            C.Header = ".";
            C.Footer = "";
            C.FieldName = "BLANK";
            C.FillGrid = true;
            OSDGrid.Columns.Add(C);

            // Wraps the same T instance that GetOrderStatusAsync refills, so OSDGrid.Reset shows
            // the new rows.
            OSDGrid.BrowseData = new BrowseTable(OSDGrid, T);
            // After every repaint the transaction list is rebuilt for the current cell.
            OSDGrid.AfterPaintAction = GridAfterPaint;
            OSDGrid.Start();

            // The overlay stays hidden until a status has been loaded.
            OSBorder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Lists the distinct transactions in OS that make up the current OSDGrid cell: same
        /// document type as the focused column, same goods, and same batch when Batches is checked.
        /// Columns that are not document columns leave the list empty.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            // Always cleared first, so a non-document column or an empty grid leaves no stale
            // entries.
            TransList.Clear();

            if (Started && OSDGrid.HasRows())
            {
                DataRow Row = OSDGrid.GetCurrentDataRow();
                if (Row != null)
                {
                    // The current column's FieldName is a document code only for the document
                    // columns, e.g. "DLN", but not for "GNAME".
                    DGridColumn C = Grid.ActiveColumns[Grid.CurrentColumn];

                    if (Document.GetDocument(C.FieldName) != null)
                    {
                        int DocTypeId = Document.GetDocument(C.FieldName).ID;
                        int GoodsId = (int)Row["GOODS"];
                        int BatchId = (int)Row["BATCH"];

                        foreach (DataRow R in OS.Rows)
                        {
                            if ((int)R["DOCUMENT"] == DocTypeId && (int)R["GOODS"] == GoodsId)
                            {
                                bool Proceed = true;

                                // Reads Batches at paint time. If it was toggled after loading,
                                // rows built without batches have BATCH 0 and no OS line matches.
                                if (Batches.IsChecked.Value && (int)R["BATCH"] != BatchId)
                                    { Proceed = false; }

                                if (Proceed)
                                {
                                    bool Add = true;

                                    // A transaction with several lines for the same goods is
                                    // listed once; duplicates are found by a linear scan of
                                    // TransList.
                                    foreach (GeneralClass G in TransList)
                                    {
                                        if (G.ID == (int)R["TRANS"])
                                        { Add = false; break; }
                                    }

                                    if (Add)
                                    {
                                        // The entry shows date and number and keeps TRANS and
                                        // DOCUMENT for Doc_View.
                                        TransList.Add(new GeneralClass { ID = (int)R["TRANS"], Name = ((DateTime)R["DATE"]).ToString(Settings.Global.DateFormatString) + " : " + (string)R["NUMBER"], Document = (int)R["DOCUMENT"] });
                                    }
                                }
                            }
                        }

                        // Preselects the first entry so Doc_View can open it at once.
                        Transactions.SelectedIndex = 0;
                    }
                }
            }
        }

        private void Return_Main(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        /// <summary>
        /// Opens the transaction selected in Transactions, using the TRANS and DOCUMENT values
        /// saved by GridAfterPaint; with no selection nothing opens, and focus returns to OSDGrid.
        /// </summary>
        private void Doc_View(object sender, RoutedEventArgs e)
        {
            if (TransList.Count > 0 && Transactions.SelectedIndex >= 0)
            {
                int TransID = TransList[Transactions.SelectedIndex].ID;
                int DocumentID = TransList[Transactions.SelectedIndex].Document;

                if (TransID > 0 && DocumentID > 0)
                { DocumentView.ViewDocument(Document.GetDocument(DocumentID), DocumentClass.Regular, TransID, this, true); }
            }

            PushOSFocus();
        }

        /// <summary>
        /// Like the date, selection and account handlers below, this refreshes the list only once
        /// Window_Loaded has finished, so changes made while controls are being set up do not query
        /// the database.
        /// </summary>
        private void Process_Click(object sender, RoutedEventArgs e)
        {
            if (Started)
                { Setfilter(); }
        }

        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
                { Setfilter(); }
        }

        private void T_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
                { Setfilter(); }
        }

        private void Account_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
                { Setfilter(); }
        }
    }
}

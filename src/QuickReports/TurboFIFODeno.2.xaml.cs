/*
 * Builds a FIFO stock valuation report for a chosen date and lets the user drill into batches,
 * negative stock and a stores ledger for the selected item. Window_Loaded drops and recreates four
 * server-side work tables, whose names come from Utility.GetReportTableName, and then binds grids
 * to them. DrawReportAsync must run before any drill-down, because those read what it left in the
 * base and negative tables. DrawReportAsync fills the base table from TURBOFIFODENO, sums it per
 * item into the report table behind TurboFIFOGrid, and fills the negative table from
 * NEGATIVESTOCKDENO. Each drill-down reads the current TurboFIFOGrid row, shows an overlay border
 * and disables GridPanel until its exit handler reverses that.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Locations;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.QuickReports
{
    public partial class TurboFIFODeno : Window
    {
        /// <summary>
        /// Selected location ID, starting from Settings.Location. A value of 0 means all locations,
        /// which Menu_Click sets. Any positive value adds LOCATION to the SQL grouping and a
        /// location filter to every report query.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Names of the work tables in the ONEX schema. They stay empty until Window_Loaded sets
        /// them, and every later SQL statement is built by joining these names into its text.
        /// </summary>
        private string BaseTable = "";
        private string ReportTable = "";
        private string NegativeTable = "";
        private string SLTable = "";

        /// <summary>
        /// In-memory tables behind BATGrid and NGrid through BrowseTable. Each is built once at
        /// load and refilled through Utility.CopyTable on every drill-down, so the grids keep the
        /// same DataTable instance.
        /// </summary>
        private DataTable Batches;
        private DataTable Negatives;
        /// <summary>
        /// Batch choices for the stores ledger, bound to BatchList. GetStoresLedgerAsync indexes
        /// this collection with BatchList.SelectedIndex, so the list order and the collection order
        /// must match.
        /// </summary>
        private ObservableCollection<BatchItem> BatchCollection;

        public TurboFIFODeno()
        {
            // Loads the XAML controls before any settings are applied to the window.
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Each letter gives a distinct table name. The names are kept in fields so that every
            // later query points at the same four tables.
            BaseTable = Utility.GetReportTableName("A");
            ReportTable = Utility.GetReportTableName("B");
            NegativeTable = Utility.GetReportTableName("C");
            SLTable = Utility.GetReportTableName("D");
            // Sets the date control's start one day earlier than Settings.StartAllDate and its end
            // to Settings.EndAllDate, then its current value from Utility.GetReportDate.
            Date.StartDate = Settings.StartAllDate.Value.AddDays(-1);
            Date.EndDate = Settings.EndAllDate.Value;
            Date.OriginalDate = Utility.GetReportDate();
            // Created before the grids start because BatchList is bound to it further down.
            BatchCollection = new ObservableCollection<BatchItem>();

            SqlConnection Connection = null;
            try
            {
                // Attaches the location context menu. It sits inside the try, so a failure here is
                // reported like any SQL failure.
                AddContextMenu();

                Connection = ConnectionString.GetConnection();
                // Each table is dropped if it exists and then created again. This gives a fresh
                // schema every time the window opens, whatever an earlier run left behind.
                // OBJECT_ID with 'U' matches only user tables.
                string Sql = "IF OBJECT_ID('ONEX." + BaseTable + "','U') IS NOT NULL DROP TABLE ONEX." + BaseTable + "; ";
                SqlCommand Command = new SqlCommand(Sql, Connection);
                Command.ExecuteNonQuery();

                // The column set matches what DrawReportAsync selects from TURBOFIFODENO. QUANTITY
                // and AMOUNT default to 0.
                Sql = "CREATE TABLE ONEX." + BaseTable + " (LOCATION INT, ITEM INT, BATCH INT, QUANTITY DECIMAL(22,4) DEFAULT 0, AMOUNT DECIMAL(22,4) DEFAULT 0); ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();

                Sql = "IF OBJECT_ID('ONEX." + ReportTable + "','U') IS NOT NULL DROP TABLE ONEX." + ReportTable + "; ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                // The IDENTITY ID column is the hidden primary key column in StartGrid. BATCH is a
                // one-character flag that GetBatchesAsync and GetStoresLedgerAsync compare with
                // "Y".
                Sql = "CREATE TABLE ONEX." + ReportTable + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, GOODS INT, NAME VARCHAR(50), CODE VARCHAR(50), BATCH CHAR(1), UNIT VARCHAR(20), CATEGORY VARCHAR(100), COMPANY VARCHAR(100), QUANTITY DECIMAL(22,4) DEFAULT 0, AMOUNT DECIMAL(22,4) DEFAULT 0);";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();

                Sql = "IF OBJECT_ID('ONEX." + NegativeTable + "','U') IS NOT NULL DROP TABLE ONEX." + NegativeTable + "; ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();

                // This table receives the NEGATIVE column of NEGATIVESTOCKDENO as QUANTITY. It has
                // no defaults because every column is supplied by the insert.
                Sql = "CREATE TABLE ONEX." + NegativeTable + " (LOCATION INT, ITEM INT, BATCH INT, QUANTITY DECIMAL(22,4));";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();

                Sql = "IF OBJECT_ID('ONEX." + SLTable + "','U') IS NOT NULL DROP TABLE ONEX." + SLTable + "; ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();

                // GetStoresLedgerAsync fills this table with INSERT ... SELECT * and no column
                // list. The count and order of these columns must therefore match what
                // STORESLEDGERDENO returns.
                Sql = "CREATE TABLE ONEX." + SLTable + " (ID INT, NAME VARCHAR(30), TRANS INT, DOCUMENT INT, DATE DATETIME, TYPE VARCHAR(3), NUMBER VARCHAR(20), PARTICULARS VARCHAR(50), QUANTITY DECIMAL(22,4) DEFAULT 0, RATE DECIMAL(22,4) DEFAULT 0, AMOUNT DECIMAL(22,4) DEFAULT 0, ISSUE DECIMAL(22,4) DEFAULT 0, VALUE DECIMAL(22,4) DEFAULT 0, RUNBALANCE DECIMAL(22,4) DEFAULT 0, RUNVALUE DECIMAL(22,4) DEFAULT 0);";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();

                // BatchList is bound before any ledger query so that GetBatches only needs to
                // refill the collection.
                BatchList.ItemsSource = BatchCollection;
                // The grids start only after the tables exist, because the SQLBrowse grids point
                // at these tables by name.
                StartGrid();

                // The in-memory table is built before its grid starts, because BrowseTable is
                // given the Batches instance.
                BuildBatchTable();
                StartBatchGrid();

                BuildNegativeTable();
                StartNegativeGrid();

                StartSLGrid();

            }
            catch (Exception es)
            {
                // If any setup step fails, Refresh is disabled so that the report cannot run
                // against tables that may not exist.
                Refresh.IsEnabled = false;
                ExceptionMessage.ShowError(es, Title);
            }
            finally
            {
                // The connection is closed in finally whether setup succeeded or threw.
                ConnectionString.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Columns match the SELECT in GetBatchesAsync and the FieldNames in StartBatchGrid. A name
        /// change in one place must be made in all three.
        /// </summary>
        private void BuildBatchTable()
        {
            Batches = new DataTable();

            DataColumn Column = new DataColumn("NAME", Type.GetType("System.String"));
            Batches.Columns.Add(Column);

            Column = new DataColumn("MANDATE", Type.GetType("System.DateTime"));
            Batches.Columns.Add(Column);

            Column = new DataColumn("EXPDATE", Type.GetType("System.DateTime"));
            Batches.Columns.Add(Column);

            Column = new DataColumn("QUANTITY", Type.GetType("System.Decimal"));
            Batches.Columns.Add(Column);

            Column = new DataColumn("AMOUNT", Type.GetType("System.Decimal"));
            Batches.Columns.Add(Column);
        }

        /// <summary>
        /// Columns match the aliases selected in GetNegativeAsync. LOCATION is a string here
        /// because the query returns the location name, not its ID.
        /// </summary>
        private void BuildNegativeTable()
        {
            Negatives = new DataTable();

            DataColumn Column = new DataColumn("LOCATION", Type.GetType("System.String"));
            Negatives.Columns.Add(Column);

            Column = new DataColumn("NAME", Type.GetType("System.String"));
            Negatives.Columns.Add(Column);

            Column = new DataColumn("CODE", Type.GetType("System.String"));
            Negatives.Columns.Add(Column);

            Column = new DataColumn("BATCH", Type.GetType("System.String"));
            Negatives.Columns.Add(Column);

            Column = new DataColumn("UNIT", Type.GetType("System.String"));
            Negatives.Columns.Add(Column);

            Column = new DataColumn("QUANTITY", Type.GetType("System.Decimal"));
            Negatives.Columns.Add(Column);
        }

        /// <summary>
        /// Both the close button and the Exit button go through the same confirmation.
        /// </summary>
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        /// <summary>
        /// Asks for confirmation. Yes closes the window; any other answer leaves it open and
        /// returns focus to the main grid.
        /// </summary>
        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Close();
            }
            else
            {
                PushFocus();
            }
        }

        public void PushFocus()
        {
            // The main report grid is the default focus target after dialogs and overlays close.
            TurboFIFOGrid.Focus();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// Passes the current location ID to the selection dialog through a shared ReturnValue that
        /// the dialog fills in. The local variable shadows the field, which is why the field is
        /// written as this.Location. The choice is applied only when Cancelled is false.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue RetParams = new ReturnValue();
            LocationSelection Location = new LocationSelection();
            RetParams.ID = this.Location;
            Location.RetParams = RetParams;
            Location.Owner = this;
            Location.ShowDialog();
            if (!RetParams.Cancelled)
            {
                SetLocation(RetParams);
            }
        }

        /// <summary>
        /// Only the field and its label change. The report keeps its old data until DrawReportAsync
        /// runs again.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Both menu items share Menu_Click and are told apart by their Tag strings, "Select" and
        /// "All". Their font is converted from the CommonProperties font name.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter FF = new FontFamilyConverter();

            ContextMenu ControlMenu = new ContextMenu();
            MenuItem Item = new MenuItem();
            Item.Header = "Select a Location";
            Item.FontFamily = (FontFamily)FF.ConvertFromString(CommonProperties.FontFamily);
            Item.Tag = "Select";
            Item.Click += new RoutedEventHandler(Menu_Click);
            ControlMenu.Items.Add(Item);

            Item = new MenuItem();
            Item.Header = "Select All Locations";
            Item.FontFamily = (FontFamily)FF.ConvertFromString(CommonProperties.FontFamily);
            Item.Tag = "All";
            Item.Click += new RoutedEventHandler(Menu_Click);
            ControlMenu.Items.Add(Item);

            ChangeLocation.ContextMenu = ControlMenu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any Tag other than "Select" is treated as All. ID 0 then removes every location
            // filter and location grouping from the queries.
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue RetParams = new ReturnValue();
                RetParams.ID = 0;
                RetParams.Name = "All";
                SetLocation(RetParams);
            }
        }

        /// <summary>
        /// Disables the whole window while a query runs. Every async method pairs this with
        /// StopWait in its finally block, so an error cannot leave the window disabled.
        /// </summary>
        private void StartWait()
        {
            Message.Text = "Processing. Please wait . . .";
            Wait.StartWait();
            IsEnabled = false;
        }

        private void StopWait()
        {
            Message.Text = "";
            Wait.StopWait();
            IsEnabled = true;
        }

        /// <summary>
        /// Defines the main grid columns. Each FieldName must match a column of the report table
        /// that SQLBrowse reads.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Item";
            Column.Footer = "T O T A L";
            Column.FieldName = "NAME";
            // Settings.GoodsSort selects the sort column: "N" sorts by name and "C" by code. Any
            // other value marks neither column.
            if (Settings.GoodsSort == "N")
            {
                Column.IsSortColumn = true;
            }

            Column.FillGrid = true;
            TurboFIFOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.Footer = "";
            Column.FieldName = "CODE";
            if (Settings.GoodsSort == "C")
            {
                Column.IsSortColumn = true;
            }

            TurboFIFOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, TurboFIFOGrid);
            Column.Header = "B";
            Column.ToolTip = "Maintain " + Settings.BatchesCaption;
            Column.Footer = "";
            Column.FieldName = "BATCH";
            // Converts the CHAR(1) flag: "Y" shows as checked and any other value, including
            // blank, as unchecked.
            Column.GetBool = delegate (string o)
            {
                return o == "Y" ? true : false;
            };

            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            TurboFIFOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.Footer = "";
            Column.FieldName = "UNIT";
            TurboFIFOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Category";
            Column.Footer = "";
            Column.FieldName = "CATEGORY";
            TurboFIFOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);
            Column.DataType = DGridDataType.String;
            // The header text for the company column comes from settings, not from a fixed string.
            Column.Header = Settings.Global.Manufacturer;
            Column.Footer = "";
            Column.FieldName = "COMPANY";
            TurboFIFOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Stock";
            Column.Footer = "";
            Column.FieldName = "QUANTITY";
            // Quantities and amounts take different format strings from settings. Both use
            // Utility.CoerceDecimal to coerce their values.
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TurboFIFOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Value";
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TurboFIFOGrid.Columns.Add(Column);

            // Hidden, but GetBatchesAsync and GetStoresLedgerAsync read it through
            // GetCurrentFieldValue to find the item ID of the current row.
            Column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "GID";
            Column.Footer = "";
            Column.FieldName = "GOODS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TurboFIFOGrid.Columns.Add(Column);

            // Hidden key column backed by the IDENTITY column of the report table.
            Column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TurboFIFOGrid.Columns.Add(Column);

            // The grid reads straight from the report table, so it shows whatever the last
            // DrawReportAsync left there.
            TurboFIFOGrid.BrowseData = new SQLBrowse(TurboFIFOGrid, ConnectionString.Database, "ONEX." + ReportTable);
            TurboFIFOGrid.Start();
        }

        /// <summary>
        /// Fills the base table, the report table and the negative table in that order, all on one
        /// reused command. It returns true only when every step succeeded, and the grid is
        /// refreshed in either case.
        /// </summary>
        public async Task<bool> DrawReportAsync()
        {
            bool Result = false;
            DateTime BTime = DateTime.Now;
            // This local shadows the Date control, so the control is reached as this.Date. The
            // picked value is reduced to a date before it is sent as @DATE.
            DateTime Date = this.Date.Date.Value.Date.GetJustDate();
            decimal Total = 0;
            StartWait();

            SqlConnection Connection = null;
            try
            {
                string Sql = "DELETE FROM ONEX." + BaseTable;
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(Sql, Connection);
                // A CommandTimeout of 0 lets the statements run with no time limit.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                // Copies the per-location, per-item, per-batch FIFO rows that TURBOFIFODENO
                // returns for @DATE into the base table.
                Sql = "INSERT INTO ONEX." + BaseTable + " (LOCATION, ITEM, BATCH, QUANTITY, AMOUNT) SELECT LOCATION, ITEM, BATCH, QUANTITY, AMOUNT FROM TURBOFIFODENO(@DATE)";
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@DATE", Date);
                await Command.ExecuteNonQueryAsync();

                Sql = "DELETE FROM ONEX." + ReportTable;
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();

                // Matches the selected group or any group returned by GOODSGROUPCHILDREN. For
                // Groups.ID 5 this becomes "(G.GOODSGROUP = 5 OR G.GOODSGROUP IN (SELECT ID FROM
                // ONEX.GOODSGROUPCHILDREN(5)))".
                string GroupCommand = "(G.GOODSGROUP = " + Groups.ID.ToString() + " OR G.GOODSGROUP IN " + "(SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                // Records whether " WHERE " has been written yet, so that each later filter knows
                // to add " AND " instead.
                bool Closed = false;

                // The inner query sums quantity and amount per item. When a location is chosen it
                // groups by location as well, so that I.LOCATION exists for the filter added
                // below. With all locations, each item becomes one row summed across locations.
                // The unit shows DIVISION when it is non-empty and UNIT otherwise, and a missing
                // category or company becomes ''. The inner joins drop items that have no GOODS or
                // UNIT match.
                Sql = "INSERT INTO ONEX." + ReportTable + " (GOODS, NAME, CODE, BATCH, UNIT, CATEGORY, COMPANY, QUANTITY, AMOUNT) SELECT G.ID, G.NAME, G.CODE, G.BATCH, IIF(LEN(U.DIVISION) > 0, U.DIVISION, U.UNIT), IIF(C.NAME IS NOT NULL, C.NAME, ''), IIF(M.NAME IS NOT NULL, M.NAME, ''), I.QUANTITY, I.AMOUNT FROM (SELECT " + (Location > 0 ? "LOCATION, " : "") + "ITEM, SUM(QUANTITY) AS QUANTITY, SUM(AMOUNT) AS AMOUNT FROM ONEX." + BaseTable + " GROUP BY " + (Location > 0 ? "LOCATION, " : "") + "ITEM) AS I INNER JOIN ONEX.GOODS AS G ON I.ITEM = G.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID LEFT OUTER JOIN ONEX.GOODSGROUP AS C ON G.GOODSGROUP = C.ID LEFT OUTER JOIN ONEX.GOODSCOMPANY AS M ON G.GOODSCOMPANY = M.ID";

                if (Groups.ID > 0)
                {
                    Sql = Sql + " WHERE ";
                    Closed = true;
                    Sql = Sql + GroupCommand;
                }

                // For Groups.ID 0, Company.ID 3 and Location 2, the filters add " WHERE
                // G.GOODSCOMPANY = 3 AND I.LOCATION = 2". A value of 0 for any of these IDs skips
                // its filter.
                if (Company.ID > 0)
                {
                    if (!Closed)
                    {
                        Sql = Sql + " WHERE ";
                        Closed = true;
                    }
                    else
                    {
                        Sql = Sql + " AND ";
                    }
                    Sql = Sql + "G.GOODSCOMPANY = " + Company.ID.ToString();
                }

                if (Location > 0)
                {
                    if (!Closed)
                    {
                        Sql = Sql + " WHERE ";
                        Closed = true;
                    }
                    else
                    {
                        Sql = Sql + " AND ";
                    }
                    Sql = Sql + "I.LOCATION = " + Location.ToString();
                }

                Sql = Sql + ";";

                // The command is reused, so the @DATE parameter from the insert is cleared before
                // this statement, which has no parameters.
                Command.Parameters.Clear();
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();

                // On an empty report table SUM returns NULL, which arrives as DBNull. Total then
                // stays 0 and the footer shows zero.
                Sql = "SELECT SUM(AMOUNT) FROM ONEX." + ReportTable;
                Command.Parameters.Clear();
                Command.CommandText = Sql;
                object Obj = await Command.ExecuteScalarAsync();
                if (Obj != DBNull.Value)
                {
                    Total = (decimal)Obj;
                }

                Sql = "DELETE FROM ONEX." + NegativeTable;
                Command.Parameters.Clear();
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();

                // @DATE is added again after the earlier Clear because NEGATIVESTOCKDENO needs it.
                // Its NEGATIVE column is stored as QUANTITY.
                Sql = "INSERT INTO ONEX." + NegativeTable + " (LOCATION, ITEM, BATCH, QUANTITY) SELECT LOCATION, ITEM, BATCH, NEGATIVE FROM NEGATIVESTOCKDENO(@DATE);";
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@DATE", Date);
                await Command.ExecuteNonQueryAsync();

                // Reached only after every statement above has run without throwing.
                Result = true;
            }
            catch (Exception es)
            {
                Result = false;
                ExceptionMessage.ShowError(es, Title);
            }
            finally
            {
                // Runs on success and on failure, so the connection is closed and the window is
                // enabled again.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // The elapsed-time message is shown only on success. It is written after StopWait,
            // which clears Message.
            if (Result)
            {
                Updated.Text = Utility.GetUpdatedTime();
                TimeSpan ElaspedTime = DateTime.Now - BTime;
                // Each part is padded to two digits, so 1 hour, 5 minutes and 42 seconds shows as
                // "01:05:42".
                Message.Text = "Elasped Time : " + PadZero(ElaspedTime.Hours.ToString()) + ":" + PadZero(ElaspedTime.Minutes.ToString()) + ":" + PadZero(ElaspedTime.Seconds.ToString());
            }

            // The grid is reloaded even after a failure, so it reflects the current state of the
            // report table. The footer is set between two refreshes, and after a failure it shows
            // 0.
            TurboFIFOGrid.Reset();
            TurboFIFOGrid.RefreshGrid();
            TurboFIFOGrid.GetColumn("AMOUNT").Footer = Total.ToString(Settings.Global.NumberFormat);
            TurboFIFOGrid.RefreshGrid();
            PushFocus();
            return Result;
        }

        /// <summary>
        /// Only a one-character string gets a leading "0": "7" becomes "07" and "12" is returned
        /// unchanged.
        /// </summary>
        private string PadZero(string token)
        {
            if (token.Length == 1)
            {
                return "0" + token;
            }

            return token;
        }

        private void Redresh_Click(object sender, RoutedEventArgs e)
        {
            // The returned task is not awaited. The handler returns at once while StartWait keeps
            // the window disabled until the work ends.
            DrawReportAsync();
        }

        private void BAT_Click(object sender, RoutedEventArgs e)
        {
            // Closes the batch overlay and re-enables the main panel that GetBatchesAsync
            // disabled.
            BATBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            PushFocus();
        }

        /// <summary>
        /// Defines the batch grid over the in-memory Batches table. Its FieldNames must match the
        /// columns made in BuildBatchTable.
        /// </summary>
        public void StartBatchGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, BATGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            BATGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BATGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "M. Date";
            Column.ToolTip = "Date of Manufacture";
            Column.Footer = "";
            Column.FieldName = "MANDATE";
            // MonthYear and YearMonth use fixed patterns. Every other setting falls back to the
            // country date format.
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

            BATGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BATGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Expiry";
            Column.ToolTip = "Date of Expiry";
            Column.Footer = "";
            Column.FieldName = "EXPDATE";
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

            BATGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BATGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Stock";
            Column.Footer = "";
            Column.FieldName = "QUANTITY";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BATGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BATGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Value";
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BATGrid.Columns.Add(Column);

            BATGrid.BrowseData = new BrowseTable(BATGrid, Batches);
            BATGrid.Start();

            // The overlay starts hidden. GetBatchesAsync makes it visible when it succeeds.
            BATBorder.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Loads per-batch stock for the current main-grid row into Batches and shows the batch
        /// overlay. It throws DataReadError if GOODS, NAME or BATCH is missing from the row; the
        /// catch block reports the error.
        /// </summary>
        public async Task<bool> GetBatchesAsync()
        {
            bool Result = false;
            int GId = 0;
            string Name = "";
            string Batch = "";

            StartWait();

            SqlConnection Connection = null;
            try
            {
                FieldValue Value = TurboFIFOGrid.GetCurrentFieldValue("GOODS");
                if (Value.Present)
                {
                    GId = (int)Value.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                Value = TurboFIFOGrid.GetCurrentFieldValue("NAME");
                if (Value.Present)
                {
                    Name = (string)Value.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                Value = TurboFIFOGrid.GetCurrentFieldValue("BATCH");
                if (Value.Present)
                {
                    Batch = (string)Value.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                // Only items whose flag is "Y" have batch rows. Any other item raises a message
                // naming the item.
                if (Batch == "Y")
                {
                    // Sums the base table per batch for this item, with the same location rule as
                    // the main report. Its numbers therefore come from the last DrawReportAsync
                    // run. The inner join drops batch IDs that have no row in ONEX.BATCH.
                    string Sql = "SELECT B.NAME, B.MANDATE, B.EXPDATE, I.QUANTITY, I.AMOUNT FROM (SELECT " + (Location > 0 ? "LOCATION, " : "") + "BATCH, SUM(QUANTITY) AS QUANTITY, SUM(AMOUNT) AS AMOUNT FROM ONEX." + BaseTable + " WHERE ITEM = " + GId.ToString() + (Location > 0 ? " AND LOCATION = " + Location.ToString() : "") + " GROUP BY " + (Location > 0 ? "LOCATION, " : "") + "BATCH) AS I INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID;";

                    Connection = await ConnectionString.GetConnectionAsync();
                    // The fetched rows are copied into the existing Batches instance, which
                    // BATGrid already browses.
                    Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(new SqlCommand(Sql, Connection) { CommandTimeout = 0})), Batches);
                    Result = true;
                }
                else
                {
                    throw new DorlenoException("Item\n" + Name + "\nis not maintained batch-wise !");
                }
            }
            catch (Exception es)
            {
                Result = false;
                ExceptionMessage.ShowError(es, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // Shows the overlay with its caption and disables GridPanel until BAT_Click restores
            // it.
            if (Result)
            {
                // The caption uses the date control's current value and the location label.
                MatCaption.Text = "Item : " + Name + "\n" +
                    "Location : " + LocationName.Text + "\n" +
                    "FIFO Inventory Valuation Date : " + Date.Date.Value.ToString(Settings.Global.DateFormatString);
                BATGrid.Reset();
                BATGrid.Focus();
                BATBorder.Visibility = Visibility.Visible;
                GridPanel.IsEnabled = false;
            }

            return Result;
        }

        private void Batch_Click(object sender, RoutedEventArgs e)
        {
            // The task is started without being awaited, in the same way as the other drill-down
            // handlers.
            GetBatchesAsync();
        }

        /// <summary>
        /// Reads the negative table filled by DrawReportAsync and applies the same group, company
        /// and location filters. It orders the rows by item name and shows them in the
        /// negative-stock overlay.
        /// </summary>
        public async Task<bool> GetNegativeAsync()
        {
            bool Result = false;
            StartWait();

            SqlConnection Connection = null;
            try
            {
                bool Closed = false;
                string GroupCommand = "(G.GOODSGROUP = " + Groups.ID.ToString() + " OR G.GOODSGROUP IN " + "(SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";

                // Joins location, goods, batch and unit by ID. A negative row whose ID has no
                // match in any of these tables is left out.
                string Sql = "SELECT L.NAME AS LOCATION, G.NAME, G.CODE, B.NAME AS BATCH, IIF(LEN(U.DIVISION) > 0, U.DIVISION, U.UNIT) AS UNIT, N.QUANTITY FROM ONEX." + NegativeTable + " AS N INNER JOIN ONEX.LOCATION AS L ON N.LOCATION = L.ID INNER JOIN ONEX.GOODS AS G ON N.ITEM = G.ID INNER JOIN ONEX.BATCH AS B ON N.BATCH = B.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID";
                if (Groups.ID > 0)
                {
                    Sql = Sql + " WHERE ";
                    Closed = true;
                    Sql = Sql + GroupCommand;
                }

                if (Company.ID > 0)
                {
                    if (!Closed)
                    {
                        Sql = Sql + " WHERE ";
                        Closed = true;
                    }
                    else
                    {
                        Sql = Sql + " AND ";
                    }
                    Sql = Sql + "G.GOODSCOMPANY = " + Company.ID.ToString();
                }

                // Filters on N.LOCATION, the stored location ID, while the LOCATION column it
                // returns holds the location name.
                if (Location > 0)
                {
                    if (!Closed)
                    {
                        Sql = Sql + " WHERE ";
                        Closed = true;
                    }
                    else
                    {
                        Sql = Sql + " AND ";
                    }
                    Sql = Sql + "N.LOCATION = " + Location.ToString();
                }

                Sql = Sql + " ORDER BY G.NAME;";

                Connection = await ConnectionString.GetConnectionAsync();
                Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(new SqlCommand(Sql, Connection) { CommandTimeout = 0})), Negatives);
                Result = true;
            }
            catch (Exception es)
            {
                Result = false;
                ExceptionMessage.ShowError(es, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // Shows the caption and overlay and disables GridPanel until NegativeExit_Click
            // restores it.
            if (Result)
            {
                NegativeCaption.Text = "Location : " + LocationName.Text + "\n" +
                    "FIFO Inventory Valuation Date : " + Date.Date.Value.ToString(Settings.Global.DateFormatString);
                NGrid.Reset();
                NGrid.Focus();
                NegativeBorder.Visibility = Visibility.Visible;
                GridPanel.IsEnabled = false;
            }

            return Result;
        }

        /// <summary>
        /// Defines the negative-stock grid over the in-memory Negatives table. Its FieldNames match
        /// the aliases in GetNegativeAsync.
        /// </summary>
        public void StartNegativeGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, NGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Location";
            Column.FieldName = "LOCATION";
            NGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, NGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Item";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            NGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, NGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.FieldName = "CODE";
            NGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, NGrid);
            Column.DataType = DGridDataType.String;
            // The batch column header comes from Settings.BatchCaption.
            Column.Header = Settings.BatchCaption;
            Column.FieldName = "BATCH";
            NGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, NGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.FieldName = "UNIT";
            NGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, NGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Stock";
            Column.Footer = "";
            Column.FieldName = "QUANTITY";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            NGrid.Columns.Add(Column);

            NGrid.BrowseData = new BrowseTable(NGrid, Negatives);
            NGrid.Start();

            // The overlay starts hidden. GetNegativeAsync shows it when it succeeds.
            NegativeBorder.Visibility = Visibility.Hidden;
        }

        private void Negative_Click(object sender, RoutedEventArgs e)
        {
            GetNegativeAsync();
        }

        private void NegativeExit_Click(object sender, RoutedEventArgs e)
        {
            // Closes the negative-stock overlay and returns control to the main grid.
            NegativeBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            PushFocus();
        }

        /// <summary>
        /// Refills the batch list for an item and selects its first entry. For an item without
        /// batches, the list and the refresh button are disabled.
        /// </summary>
        private void GetBatches(int GId, bool IsBatch)
        {
            BatchCollection.Clear();
            BatchItem.GetBatches(GId, BatchCollection, true);
            BatchList.SelectedIndex = 0;
            BatchList.IsEnabled = IsBatch;
            BatchRefresh.IsEnabled = IsBatch;
        }

        /// <summary>
        /// Fills the ledger table for the current item and shows it with closing stock and value.
        /// If IsFirst is true, called from the main grid, the batch list is reloaded for the item.
        /// If false, called from BSL_Click, the batch the user chose is kept.
        /// </summary>
        public async Task<bool> GetStoresLedgerAsync(bool IsFirst = true)
        {
            bool Result = false;
            int GId = 0;
            string Name = "";
            string Batch = "";
            string Unit = "";
            StartWait();

            SqlConnection Connection = null;
            try
            {
                FieldValue Field = TurboFIFOGrid.GetCurrentFieldValue("GOODS");
                if (Field.Present)
                {
                    GId = (int)Field.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                Field = TurboFIFOGrid.GetCurrentFieldValue("NAME");
                if (Field.Present)
                {
                    Name = (string)Field.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                Field = TurboFIFOGrid.GetCurrentFieldValue("BATCH");
                if (Field.Present)
                {
                    Batch = (string)Field.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                // UNIT is read and must be present, or DataReadError is raised like the other
                // fields.
                Field = TurboFIFOGrid.GetCurrentFieldValue("UNIT");
                if (Field.Present)
                {
                    Unit = (string)Field.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                if (IsFirst)
                {
                    // The batch list is rebuilt only on the first open. Re-running for another
                    // batch would otherwise reset the selection back to index 0.
                    GetBatches(GId, Batch == "Y" ? true : false);
                }

                // The ledger table is emptied before each fill, so only the current item and batch
                // are shown.
                string Sql = "DELETE FROM ONEX." + SLTable;
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(Sql, Connection);
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                int BatchId = 0;
                // Sends 0 when the item has no batches or when the first list entry is selected.
                // Otherwise it sends the ID of the selected BatchItem.
                if (Batch == "Y" && BatchList.SelectedIndex > 0)
                {
                    BatchId = BatchCollection[BatchList.SelectedIndex].ID;
                }

                // Relies on the column order of SLTable, because SELECT * is inserted with no
                // column list.
                Sql = "INSERT INTO ONEX." + SLTable + " SELECT * FROM STORESLEDGERDENO(@DATE, @LOCATION, @ITEM, @BATCH);";
                Command.CommandText = Sql;
                // Uses the same valuation date as the report, the current Location (0 for all
                // locations), the item ID and the batch ID.
                Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@LOCATION", Location);
                Command.Parameters.AddWithValue("@ITEM", GId);
                Command.Parameters.AddWithValue("@BATCH", BatchId);
                await Command.ExecuteNonQueryAsync();

                Command.Parameters.Clear();
                // Closing stock is inwards minus outwards: inwards of 100 and outwards of 30 give
                // 70.
                Sql = "SELECT SUM(QUANTITY) - SUM(ISSUE) FROM ONEX." + SLTable;
                Command.CommandText = Sql;
                object Obj = await Command.ExecuteScalarAsync();
                // When the ledger is empty the boxes show zero.
                if (Obj != null && Obj != DBNull.Value)
                {
                    Stock.OriginalAmount = (decimal)Obj;
                }
                else
                {
                    Stock.OriginalAmount = 0m;
                }

                // Closing value is the same calculation on AMOUNT and VALUE: 5000 in and 1500 out
                // gives 3500. A NULL result sets it to 0.
                Sql = "SELECT SUM(AMOUNT) - SUM(VALUE) FROM ONEX." + SLTable;
                Command.CommandText = Sql;
                Obj = await Command.ExecuteScalarAsync();
                if (Obj != null && Obj != DBNull.Value)
                {
                    Value.OriginalAmount = (decimal)Obj;
                }
                else
                {
                    Value.OriginalAmount = 0m;
                }

                Result = true;
            }
            catch (Exception es)
            {
                Result = false;
                ExceptionMessage.ShowError(es, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            if (Result)
            {
                // The batch line appears only for batch items, using the name of the selected list
                // entry.
                LedgerCaption.Text = "Item : " + Name + (Batch == "Y" ? "\n" + Settings.BatchCaption + " : " + BatchCollection[BatchList.SelectedIndex].Name : "") + "\n" +
                    "Location : " + LocationName.Text + "\n" +
                    "FIFO Inventory Valuation Date : " + Date.Date.Value.ToString(Settings.Global.DateFormatString);
                // Shows the ledger overlay and disables GridPanel until SLExit_Click restores it.
                LedgerBorder.Visibility = Visibility.Visible;
                GridPanel.IsEnabled = false;
                SLGrid.Reset();
                SLGrid.Focus();
            }

            return Result;
        }

        private void StoresLedger_Click(object sender, RoutedEventArgs e)
        {
            GetStoresLedgerAsync(true);
        }

        /// <summary>
        /// Defines the ledger grid over SLTable. The hidden TRANS and DOCUMENT columns feed
        /// View_Click. The hidden NAME column is the sort column, and ID is the hidden primary key.
        /// </summary>
        public void StartSLGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date";
            Column.Footer = "";
            Column.FieldName = "DATE";
            Column.FormatString = Settings.Global.DateFormatString;
            SLGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.Footer = "";
            Column.FieldName = "NUMBER";
            SLGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars";
            Column.Footer = "";
            Column.FieldName = "PARTICULARS";
            Column.FillGrid = true;
            SLGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Inwards";
            Column.ToolTip = "Quantity - Inwards";
            Column.Footer = "";
            Column.FieldName = "QUANTITY";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SLGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Rate";
            Column.Footer = "";
            Column.FieldName = "RATE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SLGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SLGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Outwards";
            Column.ToolTip = "Quantity - Outwards";
            Column.Footer = "";
            Column.FieldName = "ISSUE";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SLGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.ToolTip = "Value of Issued Quantity";
            Column.Footer = "";
            Column.FieldName = "VALUE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SLGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Balance";
            Column.ToolTip = "Quantity - Running Balance";
            Column.Footer = "";
            Column.FieldName = "RUNBALANCE";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SLGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Value";
            Column.ToolTip = "Value - Running Balance";
            Column.Footer = "";
            Column.FieldName = "RUNVALUE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SLGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "TID";
            Column.Footer = "";
            Column.FieldName = "TRANS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SLGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "DOC";
            Column.Footer = "";
            Column.FieldName = "DOCUMENT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SLGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SLGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Hidden = true;
            SLGrid.Columns.Add(Column);

            // The grid reads SLTable directly, so SLGrid.Reset in GetStoresLedgerAsync picks up
            // each new fill.
            SLGrid.BrowseData = new SQLBrowse(SLGrid, ConnectionString.Database, "ONEX." + SLTable);
            SLGrid.Start();

            // The overlay starts hidden. GetStoresLedgerAsync shows it when it succeeds.
            LedgerBorder.Visibility = Visibility.Hidden;
        }

        private void SLExit_Click(object sender, RoutedEventArgs e)
        {
            // Closes the ledger overlay and returns control to the main grid.
            LedgerBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            PushFocus();
        }

        private void BSL_Click(object sender, RoutedEventArgs e)
        {
            // Re-runs the ledger for the batch now chosen in BatchList without rebuilding the
            // list.
            GetStoresLedgerAsync(false);
        }

        /// <summary>
        /// Opens the source document of the current ledger row. It does nothing on an empty grid
        /// and returns focus to the ledger grid in every case.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (SLGrid.HasRows())
            {
                try
                {
                    int TId = 0;
                    int DId = 0;
                    FieldValue Value = SLGrid.GetCurrentFieldValue("TRANS");
                    if (Value.Present)
                    {
                        TId = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Value = SLGrid.GetCurrentFieldValue("DOCUMENT");
                    if (Value.Present)
                    {
                        DId = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Rows where either ID is 0 open nothing, because both IDs must be positive
                    // before a document is fetched.
                    if (TId > 0 && DId > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(DId), DocumentClass.Regular, TId, this, true);
                    }
                }
                catch (Exception es)
                {
                    ExceptionMessage.ShowError(es, Title);
                }
            }

            SLGrid.Focus();
        }
    }
}

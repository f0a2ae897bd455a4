/*
 * Values stock first-in-first-out as of the picked date and shows it in a browse grid, with
 * overlay panels for batch stock, negative stock and a stores ledger. On load the window drops and
 * recreates four work tables in the ONEX schema. DrawReportAsync fills the base table from
 * TURBOFIFO and the negative table from NEGATIVESTOCK, then groups the base rows per item into the
 * report table that the main grid browses. The batch and negative overlays read those work tables
 * as the last refresh left them, while the stores ledger fills its own table from STORESLEDGER on
 * every call. A location of 0 means all locations, and every query applies the same group, company
 * and location filters.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using Dorleno.Locations;

namespace Dorleno.QuickReports
{
    /// <summary>
    /// Interaction logic for TurboFIFO.xaml
    /// </summary>

    public partial class TurboFIFO : Window
    {
        /// <summary>
        /// Location chosen for the report. A value of 0 stands for all locations: Menu_Click sets
        /// it that way, and every query adds a location filter only when the value is above 0.
        /// Changing it does not redraw anything; the next Refresh or overlay query uses it.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Names of the four work tables, fetched in Window_Loaded with keys A to D. BaseTable
        /// holds quantity and amount per location, item and batch from TURBOFIFO. ReportTable holds
        /// one grouped row per item for the main grid. NegativeTable holds the NEGATIVESTOCK rows,
        /// and SLTable holds the stores ledger of one item. All SQL prefixes these names with the
        /// ONEX schema.
        /// </summary>
        string BaseTable = "";
        string ReportTable = "";
        string NegativeTable = "";
        string SLTable = "";
        /// <summary>
        /// In-memory tables behind the batch and negative overlay grids. They must be built before
        /// StartBatchGrid and StartNegativeGrid, which wrap them in a BrowseTable, and the query
        /// results are copied into them.
        /// </summary>
        private DataTable Batches;
        private DataTable Negatives;
        /// <summary>
        /// Entries of the ledger's batch combo box. GetStoresLedgerAsync reads the ID and Name of
        /// the selected entry by its index.
        /// </summary>
        private ObservableCollection<BatchItem> BatchCollection;

        public TurboFIFO()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BaseTable = Utility.GetReportTableName("A");
            ReportTable = Utility.GetReportTableName("B");
            NegativeTable = Utility.GetReportTableName("C");
            SLTable = Utility.GetReportTableName("D");
            // The picker's range starts one day before Settings.StartAllDate and ends at
            // Settings.EndAllDate. Its initial value comes from Utility.GetReportDate.
            Date.StartDate = Settings.StartAllDate.Value.AddDays(-1);
            Date.EndDate = Settings.EndAllDate.Value;
            Date.OriginalDate = Utility.GetReportDate();
            BatchCollection = new ObservableCollection<BatchItem>();
            SqlConnection Connection = null;
            try
            {
                AddContextMenu();
                Connection = ConnectionString.GetConnection();
                // Each work table is dropped if it exists and then recreated empty, so a new
                // window starts with no leftover rows and with the column layout the later queries
                // expect. One command object is reused by swapping its CommandText.
                string Sql = "IF OBJECT_ID('ONEX." + BaseTable + "','U') IS NOT NULL DROP TABLE ONEX." + BaseTable + "; ";
                SqlCommand Command = new SqlCommand(Sql, Connection);
                Command.ExecuteNonQuery();
                Sql = "CREATE TABLE ONEX." + BaseTable + " (LOCATION INT, ITEM INT, BATCH INT, QUANTITY DECIMAL(22,4) DEFAULT 0, AMOUNT DECIMAL(22,4) DEFAULT 0); ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                Sql = "IF OBJECT_ID('ONEX." + ReportTable + "','U') IS NOT NULL DROP TABLE ONEX." + ReportTable + "; ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                // ID is an identity key that StartGrid marks as the grid's primary key. BATCH is
                // the one-character flag that the B column shows as a checkbox.
                Sql = "CREATE TABLE ONEX." + ReportTable + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, GOODS INT, NAME VARCHAR(50), CODE VARCHAR(50), BATCH CHAR(1), UNIT VARCHAR(20), CATEGORY VARCHAR(100), COMPANY VARCHAR(100), QUANTITY DECIMAL(22,4) DEFAULT 0, AMOUNT DECIMAL(22,4) DEFAULT 0);";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                Sql = "IF OBJECT_ID('ONEX." + NegativeTable + "','U') IS NOT NULL DROP TABLE ONEX." + NegativeTable + "; ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                Sql = "CREATE TABLE ONEX." + NegativeTable + " (LOCATION INT, ITEM INT, BATCH INT, QUANTITY DECIMAL(22,4));";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                Sql = "IF OBJECT_ID('ONEX." + SLTable + "','U') IS NOT NULL DROP TABLE ONEX." + SLTable + "; ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                // Column order matters here. GetStoresLedgerAsync inserts SELECT * from
                // STORESLEDGER with no column list, so the function's result columns map onto
                // these columns by position.
                Sql = "CREATE TABLE ONEX." + SLTable + " (ID INT, NAME VARCHAR(30), TRANS INT, DOCUMENT INT, DATE DATETIME, TYPE VARCHAR(3), NUMBER VARCHAR(20), PARTICULARS VARCHAR(50), QUANTITY DECIMAL(22,4) DEFAULT 0, RATE DECIMAL(22,4) DEFAULT 0, AMOUNT DECIMAL(22,4) DEFAULT 0, ISSUE DECIMAL(22,4) DEFAULT 0, VALUE DECIMAL(22,4) DEFAULT 0, RUNBALANCE DECIMAL(22,4) DEFAULT 0, RUNVALUE DECIMAL(22,4) DEFAULT 0);";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                // The grids start only after the tables exist, because StartGrid and StartSLGrid
                // bind SQLBrowse to ONEX.ReportTable and ONEX.SLTable. Each in-memory table is
                // built just before the grid that wraps it.
                BatchList.ItemsSource = BatchCollection;
                StartGrid();
                BuildBatchTable();
                StartBatchGrid();
                BuildNegativeTable();
                StartNegativeGrid();
                StartSLGrid();
            }
            catch (Exception Ex)
            {
                // If any setup step fails, Refresh is disabled so the report cannot be drawn
                // against missing work tables. The error is shown under the window title.
                Refresh.IsEnabled = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }
        
        /// <summary>
        /// The column names match the aliases selected in GetBatchesAsync: batch name, manufacture
        /// and expiry dates, quantity and amount.
        /// </summary>
        private void BuildBatchTable()
        {
            Batches = new DataTable();
            DataColumn Column = new DataColumn("NAME", typeof(string));
            Batches.Columns.Add(Column);
            Column = new DataColumn("MANDATE", typeof(DateTime));
            Batches.Columns.Add(Column);
            Column = new DataColumn("EXPDATE", typeof(DateTime));
            Batches.Columns.Add(Column);
            Column = new DataColumn("QUANTITY", typeof(decimal));
            Batches.Columns.Add(Column);
            Column = new DataColumn("AMOUNT", typeof(decimal));
            Batches.Columns.Add(Column);
        }
        /// <summary>
        /// LOCATION is a string here because GetNegativeAsync selects the location's name, not its
        /// ID.
        /// </summary>
        private void BuildNegativeTable()
        {
            Negatives = new DataTable();
            DataColumn Column = new DataColumn("LOCATION", typeof(string));
            Negatives.Columns.Add(Column);
            Column = new DataColumn("NAME", typeof(string));
            Negatives.Columns.Add(Column);
            Column = new DataColumn("CODE", typeof(string));
            Negatives.Columns.Add(Column);
            Column = new DataColumn("BATCH", typeof(string));
            Negatives.Columns.Add(Column);
            Column = new DataColumn("UNIT", typeof(string));
            Negatives.Columns.Add(Column);
            Column = new DataColumn("QUANTITY", typeof(decimal));
            Negatives.Columns.Add(Column);
        }
        /// <summary>
        /// Both the close handler and the Exit button route here. Answering Yes closes the window;
        /// any other answer leaves it open and returns focus to the main grid.
        /// </summary>
        public void ConfirmClosing()
        {
            MessageBoxResult Result = AlertBox.MessageBoxEx("Exit\n" + this.Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question, false);
            if (Result == MessageBoxResult.Yes)
            {
                this.Close();
            }
            else
            {
                PushFocus();
            }
        }
        public void PushFocus()
        {
            TurboFIFOGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// Opens the location picker as a modal child and preselects the current Location through
        /// RetValue.ID. The picker writes its choice back into the same ReturnValue object. When
        /// Cancelled is set, the current location is kept.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue RetValue = new ReturnValue();
            LocationSelection form = new LocationSelection();
            RetValue.ID = Location;
            form.RetParams = RetValue;
            form.Owner = this;
            form.ShowDialog();
            if (!RetValue.Cancelled)
            {
                SetLocation(RetValue);
            }
        }
        /// <summary>
        /// Updates only the field and its label. The grid keeps the data of the last refresh until
        /// the report is drawn again.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }
      
        /// <summary>
        /// Builds the right-click menu on the location icon. Menu_Click tests the Tag strings:
        /// "Select" opens the picker and "All" sets location 0 with the name "All". The font name
        /// from CommonProperties is converted to a FontFamily for each menu item.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter Converter = new FontFamilyConverter();
            ContextMenu EntityContext = new ContextMenu();
            MenuItem EntitySelect = new MenuItem();
            EntitySelect.Header = "Select a Location";
            EntitySelect.FontFamily = (FontFamily)Converter.ConvertFromString(CommonProperties.FontFamily);
            EntitySelect.Tag = "Select";
            EntitySelect.Click += Menu_Click;
            EntityContext.Items.Add(EntitySelect);
            EntitySelect = new MenuItem();
            EntitySelect.Header = "Select All Locations";
            EntitySelect.FontFamily = (FontFamily)Converter.ConvertFromString(CommonProperties.FontFamily);
            EntitySelect.Tag = "All";
            EntitySelect.Click += Menu_Click;
            EntityContext.Items.Add(EntitySelect);
            ChangeLocation.ContextMenu = EntityContext;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any tag other than "Select" is treated as the all-locations choice.
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue RetValue = new ReturnValue();
                RetValue.ID = 0;
                RetValue.Name = "All";
                SetLocation(RetValue);
            }
        }
        /// <summary>
        /// Disabling the whole window blocks every button while a query runs, so a second click
        /// cannot start another query before the first one finishes. Each async method calls
        /// StopWait in its finally block, which enables the window again after both success and
        /// failure.
        /// </summary>
        private void StartWait()
        {
            Message.Text = "Processing. Please wait . . .";
            Wait.StartWait();
            this.IsEnabled = false;
        }
        private void StopWait()
        {
            Message.Text = "";
            Wait.StopWait();
            this.IsEnabled = true;
        }

        /// <summary>
        /// Defines the main grid's columns over ReportTable. Settings.GoodsSort picks the sort
        /// column: "N" sorts by name, "C" by code, and any other value marks neither column. The
        /// hidden GOODS column carries the item ID that the batch and ledger overlays read from the
        /// current row. The hidden ID column is the grid's primary key.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Item";
            Column.Footer = "T O T A L";
            Column.FieldName = "NAME";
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
            // Maps the stored flag to the checkbox: "Y" shows as checked and any other value as
            // unchecked.
            Column.GetBool = b => (b == "Y" ? true : false);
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
            Column.Header = Settings.Global.Manufacturer;
            Column.Footer = "";
            Column.FieldName = "COMPANY";
            TurboFIFOGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Stock";
            Column.Footer = "";
            Column.FieldName = "QUANTITY";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TurboFIFOGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Value";
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TurboFIFOGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "GID";
            Column.Footer = "";
            Column.FieldName = "GOODS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TurboFIFOGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TurboFIFOGrid.Columns.Add(Column);
            // The grid browses the SQL table directly, so it shows whatever DrawReportAsync last
            // wrote into ReportTable.
            TurboFIFOGrid.BrowseData = new SQLBrowse(TurboFIFOGrid, ConnectionString.Database, "ONEX." + ReportTable);
            TurboFIFOGrid.Start();
        }
        /// <summary>
        /// Rebuilds all report data for the picked date in three stages on one connection. First it
        /// fills BaseTable from TURBOFIFO, then it groups BaseTable per item into ReportTable with
        /// the filters applied, and last it fills NegativeTable from NEGATIVESTOCK. It returns true
        /// only when every stage ran; an error is shown and gives false.
        /// </summary>
        public async Task<bool> DrawReportAsync()
        {
            bool Success = false;
            DateTime Stime = DateTime.Now;
            // Only the date part is kept; it is the @DATE value for both TURBOFIFO and
            // NEGATIVESTOCK.
            DateTime RDate = DateExtension.GetJustDate(Date.Date.Value.Date);
            decimal Total = 0;
            StartWait();
            SqlConnection Connection = null;
            try
            {
                // Each work table is emptied before it is refilled, so rows from an earlier date
                // or filter never mix with the new ones.
                string Sql = "DELETE FROM ONEX." + BaseTable;
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(Sql, Connection);
                Command.CommandTimeout = 0; // No Timeout
                await Command.ExecuteNonQueryAsync();

                Sql = "INSERT INTO ONEX." + BaseTable + " (LOCATION, ITEM, BATCH, QUANTITY, AMOUNT) SELECT LOCATION, ITEM, BATCH, QUANTITY, AMOUNT FROM TURBOFIFO(@DATE)";
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@DATE", RDate);
                await Command.ExecuteNonQueryAsync();

                Sql = "DELETE FROM ONEX." + ReportTable;
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();

                // The group filter covers the chosen group and every group that GOODSGROUPCHILDREN
                // returns for it. For group 5 it reads "(G.GOODSGROUP = 5 OR G.GOODSGROUP IN
                // (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(5)))". It is appended only when
                // Groups.ID is above 0.
                string GroupSql = Groups.ID == 0 ? "" : "(G.GOODSGROUP = " + Groups.ID.ToString() + " OR G.GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                // Start records whether WHERE has been written. The first filter opens the clause
                // and each later filter joins with AND. With no group, company 3 and location 2,
                // the tail is " WHERE G.GOODSCOMPANY = 3 AND I.LOCATION = 2". With no filters
                // there is no WHERE at all.
                bool Start = false;

                Sql = "INSERT INTO ONEX." + ReportTable + " (GOODS, NAME, CODE, BATCH, UNIT, CATEGORY, COMPANY, QUANTITY, AMOUNT) ";
                Sql = Sql + "SELECT G.ID, G.NAME, G.CODE, G.BATCH, U.UNIT, IIF(C.NAME IS NOT NULL, C.NAME, ''), IIF(M.NAME IS NOT NULL, M.NAME, ''), I.QUANTITY, I.AMOUNT FROM";
                // For a single location, the inner query groups by location and item so that
                // I.LOCATION exists for the location filter below. For location 0 it groups by
                // item only, so all batches and locations of an item sum to one row. Item 9 with 4
                // units at one location and 6 at another gives a single row of 10.
                Sql = Sql + " (SELECT " + (Location > 0 ? "LOCATION, " : "") + "ITEM, SUM(QUANTITY) AS QUANTITY, SUM(AMOUNT) AS AMOUNT FROM ONEX." + BaseTable + " GROUP BY " + (Location > 0 ? "LOCATION, " : "") + "ITEM) AS I";
                // The inner joins keep only items that have a goods row and a unit row. Category
                // and manufacturer are outer-joined, and IIF turns a missing name into an empty
                // string.
                Sql = Sql + " INNER JOIN ONEX.GOODS AS G ON I.ITEM = G.ID";
                Sql = Sql + " INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID";
                Sql = Sql + " LEFT OUTER JOIN ONEX.GOODSGROUP AS C ON G.GOODSGROUP = C.ID";
                Sql = Sql + " LEFT OUTER JOIN ONEX.GOODSCOMPANY AS M ON G.GOODSCOMPANY = M.ID";
                if (Groups.ID > 0)
                {
                    Sql = Sql + " WHERE ";
                    Start = true;
                    Sql = Sql + GroupSql;
                }
                if (Company.ID > 0)
                {
                    if (!Start)
                    {
                        Sql = Sql + " WHERE ";
                        Start = true;
                    }
                    else
                    {
                        Sql = Sql + " AND ";
                    }
                    Sql = Sql + "G.GOODSCOMPANY = " + Company.ID.ToString();
                }
                if (Location > 0)
                {
                    if (!Start)
                    {
                        Sql = Sql + " WHERE ";
                        Start = true;
                    }
                    else
                    {
                        Sql = Sql + " AND ";
                    }
                    Sql = Sql + "I.LOCATION = " + Location.ToString();
                }
                Sql = Sql + ";";

                // This removes the @DATE parameter added for the TURBOFIFO insert; the grouping
                // statement takes no parameters.
                Command.Parameters.Clear();
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();
                
                // Total becomes the footer of the Value column. On an empty report SUM returns
                // NULL, which arrives as DBNull, so Total stays 0.
                Sql = "SELECT SUM(AMOUNT) FROM ONEX." + ReportTable;
                Command.Parameters.Clear();
                Command.CommandText = Sql;
                object OValue = await Command.ExecuteScalarAsync();
                if (OValue != DBNull.Value)
                {
                    Total = (decimal)OValue;
                }

                // The parameters are cleared here so that the @DATE added below is the command's
                // only parameter.
                Sql = "DELETE FROM ONEX." + NegativeTable;
                Command.Parameters.Clear();
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();

                Sql = "INSERT INTO ONEX." + NegativeTable + " (LOCATION, ITEM, BATCH, QUANTITY) SELECT LOCATION, ITEM, BATCH, NEGATIVE FROM NEGATIVESTOCK(@DATE);";
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@DATE", RDate);
                await Command.ExecuteNonQueryAsync();

                // Success is set only after the last statement has run, so a failure at any stage
                // reports false.
                Success = true;
            }
            catch (Exception Ex)
            {
                Success = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // On success the window shows the updated time and the elapsed run time. Hours,
            // minutes and seconds are each padded to two digits, so 0 h 3 min 7 s shows as
            // 00:03:07.
            if (Success)
            {
                Updated.Text = Utility.GetUpdatedTime();
                TimeSpan Ts = DateTime.Now - Stime;
                Message.Text = "Elasped Time : " + PadZero(Ts.Hours.ToString()) + ":" + PadZero(Ts.Minutes.ToString()) + ":" + PadZero(Ts.Seconds.ToString());
            }
            // The grid is reset and refreshed even after a failure, so it always reflects what
            // ReportTable holds. The footer then shows Total, which stays 0 unless the sum was
            // read.
            TurboFIFOGrid.Reset();
            TurboFIFOGrid.RefreshGrid();
            TurboFIFOGrid.GetColumn("AMOUNT").Footer = Total.ToString(Settings.Global.NumberFormat);
            TurboFIFOGrid.RefreshGrid();
            PushFocus();
            return Success;
        }
        /// <summary>
        /// Prefixes a single-character number with "0": "7" becomes "07", and "12" is returned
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

        /// <summary>
        /// The returned task is not awaited. DrawReportAsync shows its own errors and restores the
        /// window state itself.
        /// </summary>
        private void Redresh_Click(object sender, RoutedEventArgs e)
        {
            DrawReportAsync();
        }
        /// <summary>
        /// Closes the batch overlay and enables the main panel again, which GetBatchesAsync had
        /// disabled.
        /// </summary>
        private void BAT_Click(object sender, RoutedEventArgs e)
        {
            BATBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            PushFocus();
        }

        /// <summary>
        /// Defines the batch overlay's columns over the in-memory Batches table. The overlay stays
        /// hidden until GetBatchesAsync has rows to show.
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
            // The date layout follows the global setting. MonthYear shows the month then the
            // four-digit year, YearMonth reverses that order, and any other setting uses the
            // country's date format. The expiry column below uses the same choice.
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
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BATGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, BATGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Value";
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BATGrid.Columns.Add(Column);
            BATGrid.BrowseData = new BrowseTable(BATGrid, Batches);
            BATGrid.Start();
            BATBorder.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Shows the per-batch stock of the current main-grid item, read from BaseTable, so the
        /// figures belong to the date of the last refresh. It reads GOODS, NAME and BATCH from the
        /// current row and throws if any of them is absent. It refuses items whose BATCH flag is
        /// not "Y". On success the rows replace the content of Batches, the overlay opens, and the
        /// main panel stays disabled until BAT_Click.
        /// </summary>
        public async Task<bool> GetBatchesAsync()
        {
            bool OK = false;
            int GId = 0;
            string Name = "";
            string Batch;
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
                if (Batch != "Y")
                {
                    throw new DorlenoException("Item\n" + Name + "\nis not maintained batch-wise !");
                }
                // Sums BaseTable per batch for this item and joins ONEX.BATCH for the name and
                // dates. With a location set, the query also groups by location and filters to it.
                // With location 0, a batch held at several locations sums to one row: 3 units at
                // one location and 2 at another show as 5.
                string Sql = "SELECT B.NAME, B.MANDATE, B.EXPDATE, I.QUANTITY, I.AMOUNT FROM (SELECT " + (Location > 0 ? "LOCATION, " : "") + "BATCH, SUM(QUANTITY) AS QUANTITY, SUM(AMOUNT) AS AMOUNT FROM ONEX." + BaseTable + " WHERE ITEM = " + GId.ToString() + (Location > 0 ? " AND LOCATION = " + Location.ToString() : "") + " GROUP BY " + (Location > 0 ? "LOCATION, " : "") + "BATCH) AS I INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID;";
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(Sql, Connection);
                Command.CommandTimeout = 0; // No Timeout
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                DataTable Table = await AsyncSQL.GetTable(Adapter);
                // The result goes into Batches, the table that BATGrid's BrowseTable wraps, so the
                // grid shows the new rows after its Reset below.
                Utility.CopyTable(Table, Batches);
                OK = true;
            }
            catch (Exception Ex)
            {
                OK = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            if (OK)
            {
                MatCaption.Text = "Item : " + Name + "\nLocation : " + LocationName.Text + "\nFIFO Inventory Valuation Date : " + Date.Date.Value.ToString(Settings.Global.DateFormatString);
                BATGrid.Reset();
                BATGrid.Focus();
                BATBorder.Visibility = Visibility.Visible;
                // The main panel is disabled so the underlying grid cannot change its current row
                // while the overlay is open.
                GridPanel.IsEnabled = false;
            }
            return OK;
        }

        private void Batch_Click(object sender, RoutedEventArgs e)
        {
            GetBatchesAsync();
        }
      
        /// <summary>
        /// Lists the negative stock rows in NegativeTable, as the last refresh left it, with
        /// location, item, batch and unit names. It uses the same group, company and location
        /// filters and the same WHERE/AND building as DrawReportAsync, tests N.LOCATION, and sorts
        /// by item name.
        /// </summary>
        public async Task<bool> GetNegativeAsync()
        {
            bool OK = false;
            StartWait();
            SqlConnection Connection = null;
            try
            {
                bool Start = false;
                string GroupSql = Groups.ID == 0 ? "" : "(G.GOODSGROUP = " + Groups.ID.ToString() + " OR G.GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";

                // The inner joins keep only rows whose location, item, batch and unit IDs each
                // match a row in those tables.
                string Sql = "SELECT L.NAME AS LOCATION, G.NAME, G.CODE, B.NAME AS BATCH, U.UNIT, N.QUANTITY FROM ONEX." + NegativeTable + " AS N";
                Sql = Sql + " INNER JOIN ONEX.LOCATION AS L ON N.LOCATION = L.ID";
                Sql = Sql + " INNER JOIN ONEX.GOODS AS G ON N.ITEM = G.ID";
                Sql = Sql + " INNER JOIN ONEX.BATCH AS B ON N.BATCH = B.ID";
                Sql = Sql + " INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID";
                if (Groups.ID > 0)
                {
                    Sql = Sql + " WHERE ";
                    Start = true;
                    Sql = Sql + GroupSql;
                }
                if (Company.ID > 0)
                {
                    if (!Start)
                    {
                        Sql = Sql + " WHERE ";
                        Start = true;
                    }
                    else
                    {
                        Sql = Sql + " AND ";
                    }
                    Sql = Sql + "G.GOODSCOMPANY = " + Company.ID.ToString();
                }
                if (Location > 0)
                {
                    if (!Start)
                    {
                        Sql = Sql + " WHERE ";
                        Start = true;
                    }
                    else
                    {
                        Sql = Sql + " AND ";
                    }
                    Sql = Sql + "N.LOCATION = " + Location.ToString();
                }
                Sql = Sql + " ORDER BY G.NAME;";

                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(Sql, Connection);
                Command.CommandTimeout = 0; // No Timeout
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                DataTable Table = await AsyncSQL.GetTable(Adapter);
                // The rows are copied into Negatives, which NGrid's BrowseTable wraps, so
                // NGrid.Reset below shows them.
                Utility.CopyTable(Table, Negatives);
                OK = true;
            }
            catch (Exception Ex)
            {
                OK = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            if (OK)
            {
                NegativeCaption.Text = "Location : " + LocationName.Text + "\nFIFO Inventory Valuation Date : " + Date.Date.Value.ToString(Settings.Global.DateFormatString);
                NGrid.Reset();
                NGrid.Focus();
                NegativeBorder.Visibility = Visibility.Visible;
                GridPanel.IsEnabled = false;
            }
            return OK;
        }
        /// <summary>
        /// Defines the negative overlay's columns over the in-memory Negatives table. The batch
        /// column takes its header from Settings.BatchCaption. The overlay stays hidden until
        /// GetNegativeAsync succeeds.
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
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            NGrid.Columns.Add(Column);
            NGrid.BrowseData = new BrowseTable(NGrid, Negatives);
            NGrid.Start();
            NegativeBorder.Visibility = Visibility.Hidden;
        }
        
        private void Negative_Click(object sender, RoutedEventArgs e)
        {
            GetNegativeAsync();
        }

        /// <summary>
        /// Hides the negative overlay and enables the main panel again.
        /// </summary>
        private void NegativeExit_Click(object sender, RoutedEventArgs e)
        {
            NegativeBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            PushFocus();
        }

        /// <summary>
        /// Refills the ledger's batch list for item GId through BatchItem.GetBatches and selects
        /// the first entry. The list and its Refresh button are enabled only for batch-wise items,
        /// so for other items the selection stays at index 0.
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
        /// Builds the stores ledger of the current item for the picker's current date and location,
        /// then opens the ledger overlay with the closing stock and value. IsFirst is true when the
        /// ledger is opened from the main window, which reloads the batch list and resets it to the
        /// first entry. BSL_Click passes false so the batch the user picked is kept. GOODS, NAME,
        /// BATCH and UNIT are read from the current row, and any missing field throws.
        /// </summary>
        public async Task<bool> GetStoresLedgerAsync(bool IsFirst = true)
        {
            bool OK = false;
            int GId = 0;
            string Name = "";
            string Batch = "";
            string Unit;
            StartWait();
            SqlConnection Connection = null;
            try
            {
                FieldValue FValue = TurboFIFOGrid.GetCurrentFieldValue("GOODS");
                if (FValue.Present)
                {
                    GId = (int)FValue.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                FValue = TurboFIFOGrid.GetCurrentFieldValue("NAME");
                if (FValue.Present)
                {
                    Name = (string)FValue.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                FValue = TurboFIFOGrid.GetCurrentFieldValue("BATCH");
                if (FValue.Present)
                {
                    Batch = (string)FValue.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                FValue = TurboFIFOGrid.GetCurrentFieldValue("UNIT");
                if (FValue.Present)
                {
                    Unit = (string)FValue.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                if (IsFirst)
                {
                    GetBatches(GId, (Batch == "Y" ? true : false));
                }
                // The ledger table is emptied before each fill, so the grid shows only the item
                // and batch just requested.
                string Sql = "DELETE FROM ONEX." + SLTable;
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(Sql, Connection);
                Command.CommandTimeout = 0; // No Timeout
                await Command.ExecuteNonQueryAsync();

                // BatchId stays 0 for items that are not batch-wise and for index 0, the entry
                // selected when the list is filled. Any later entry passes its own ID: with index
                // 2 selected, BatchCollection[2].ID goes to STORESLEDGER.
                int BatchId = 0;
                if ((Batch == "Y") && (BatchList.SelectedIndex > 0))
                {
                    BatchId = BatchCollection[BatchList.SelectedIndex].ID;
                }

                // Location 0 is passed unchanged for all locations. The date here is the picker's
                // current date, not the date of the last refresh.
                Sql = "INSERT INTO ONEX." + SLTable + " SELECT * FROM STORESLEDGER(@DATE, @LOCATION, @ITEM, @BATCH);";
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@DATE", DateExtension.GetJustDate(Date.Date.Value.Date));
                Command.Parameters.AddWithValue("@LOCATION", Location);
                Command.Parameters.AddWithValue("@ITEM", GId);
                Command.Parameters.AddWithValue("@BATCH", BatchId);
                await Command.ExecuteNonQueryAsync();

                // The parameters are cleared because the two sum queries below take none.
                Command.Parameters.Clear();
                // Closing stock is total inwards minus total outwards over the ledger rows:
                // inwards summing to 10 and outwards to 4 give 6. When the ledger has no rows both
                // SUMs return NULL, which arrives as DBNull, and the box shows zero.
                Sql = "SELECT SUM(QUANTITY) - SUM(ISSUE) FROM ONEX." + SLTable;
                Command.CommandText = Sql;
                object OValue = await Command.ExecuteScalarAsync();
                if (OValue != null && OValue != DBNull.Value)
                {
                    Stock.OriginalAmount = (decimal)OValue;
                }
                else
                {
                    Stock.OriginalAmount = 0m;
                }
                // Closing value is the sum of receipt amounts minus the sum of issue values, and
                // empty results are handled the same way.
                Sql = "SELECT SUM(AMOUNT) - SUM(VALUE) FROM ONEX." + SLTable;
                Command.CommandText = Sql;
                OValue = await Command.ExecuteScalarAsync();
                if (OValue != null && OValue != DBNull.Value)
                {
                    Value.OriginalAmount = (decimal)OValue;
                }
                else
                {
                    Value.OriginalAmount = 0m;
                }
                OK = true;
            }
            catch (Exception Ex)
            {
                OK = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            if (OK)
            {
                // For batch-wise items the caption adds a line naming the selected batch entry.
                LedgerCaption.Text = "Item : " + Name + (Batch == "Y" ? "\n" + Settings.BatchCaption + " : " + BatchCollection[BatchList.SelectedIndex].Name : "") + "\nLocation : " + LocationName.Text + "\nFIFO Inventory Valuation Date : " + Date.Date.Value.ToString(Settings.Global.DateFormatString);
                LedgerBorder.Visibility = Visibility.Visible;
                GridPanel.IsEnabled = false;
                SLGrid.Reset();
                SLGrid.Focus();
            }
            return OK;
        }
        private void StoresLedger_Click(object sender, RoutedEventArgs e)
        {
            GetStoresLedgerAsync();
        }
        /// <summary>
        /// Defines the ledger grid's columns over SLTable. The hidden TRANS and DOCUMENT columns
        /// hold the IDs that View_Click opens. The hidden ID column is the primary key, and the
        /// hidden NAME column is the sort column.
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
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Rate";
            Column.Footer = "";
            Column.FieldName = "RATE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Outwards";
            Column.ToolTip = "Quantity - Outwards";
            Column.Footer = "";
            Column.FieldName = "ISSUE";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.ToolTip = "Value of Issued Quantity";
            Column.Footer = "";
            Column.FieldName = "VALUE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Balance";
            Column.ToolTip = "Quantity - Running Balance";
            Column.Footer = "";
            Column.FieldName = "RUNBALANCE";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, SLGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Value";
            Column.ToolTip = "Value - Running Balance";
            Column.Footer = "";
            Column.FieldName = "RUNVALUE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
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
            // The grid browses the SQL table, so each Reset after GetStoresLedgerAsync shows the
            // rows just inserted.
            SLGrid.BrowseData = new SQLBrowse(SLGrid, ConnectionString.Database, "ONEX." + SLTable);
            SLGrid.Start();
            LedgerBorder.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Hides the ledger overlay and enables the main panel again.
        /// </summary>
        private void SLExit_Click(object sender, RoutedEventArgs e)
        {
            LedgerBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            PushFocus();
        }

        /// <summary>
        /// Reruns the ledger for the batch now selected in the list and keeps the list as it is.
        /// </summary>
        private void BSL_Click(object sender, RoutedEventArgs e)
        {
            GetStoresLedgerAsync(false);
        }
        /// <summary>
        /// Opens the source document of the current ledger row. Nothing happens on an empty grid,
        /// and rows whose TRANS or DOCUMENT is 0 open nothing. A missing field throws and is shown
        /// as an error. Focus returns to the ledger grid in every case.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (SLGrid.HasRows())
            {
                try
                {
                    int TId = 0;
                    int DId = 0;
                    FieldValue FValue = SLGrid.GetCurrentFieldValue("TRANS");
                    if (FValue.Present)
                    {
                        TId = (int)FValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    FValue = SLGrid.GetCurrentFieldValue("DOCUMENT");
                    if (FValue.Present)
                    {
                        DId = (int)FValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    if ((TId > 0) && (DId > 0))
                    {
                        DocumentView.ViewDocument(Document.GetDocument(DId), DocumentClass.Regular, TId, this, true);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            SLGrid.Focus();
        }
    }
}

/*
 * Builds the FIFO valuation window and stages its data in four scratch SQL tables in schema ONEX,
 * which are dropped and recreated every time the window loads. DrawReportAsync fills the base
 * table from TURBOFIFODENO, aggregates it into the report table shown by the main grid, and
 * refills the negative-stock table from NEGATIVESTOCKDENO. The batch and negative drill-downs only
 * read what the last draw left in those tables, so a Refresh must come first for them to show
 * current data. The stores ledger is rebuilt for the main grid's current item on each request.
 * Location, Groups and Company are shared filters across all queries, and Location 0 means all
 * locations.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Dorleno.Locations;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

#endregion

namespace Dorleno.QuickReports
{
    /// <summary>
    /// Interaction logic for TurboFIFODeno.xaml
    /// </summary>

    public partial class TurboFIFODeno : Window
    {
        /// <summary>
        /// Starts from Settings.Location and is replaced through SetLocation. The value 0 is the
        /// "all locations" choice made by Menu_Click, and every query adds a LOCATION grouping or
        /// filter only when this is greater than zero.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Built once by BuildBatchTable and BuildNegativeTable and handed to the BrowseTable of
        /// BATGrid and NGrid. Later loads pass these same instances to Utility.CopyTable as the
        /// target and never reassign the fields, so the grids stay bound to the objects they
        /// started with.
        /// </summary>
        DataTable Batches, Negatives;
        /// <summary>
        /// Item source of BatchList in the ledger overlay. It is created and bound in Window_Loaded
        /// and refilled by GetBatches; its index 0 entry is read as "no specific batch" by
        /// GetStoresLedgerAsync.
        /// </summary>
        ObservableCollection<BatchItem> BatchCollection;
        /// <summary>
        /// Empty until Window_Loaded assigns them, so every method that builds "ONEX." + name,
        /// including the SQLBrowse setups in StartGrid and StartSLGrid, must run after that
        /// assignment.
        /// </summary>
        string BaseTable = "", ReportTable = "", NegativeTable = "", SLTable = "";

        public TurboFIFODeno()
        {
            InitializeComponent();

            // Applies the shared window properties once the XAML components exist.
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Creates the scratch tables and prepares all four grids in a single pass on one
        /// connection. If any step throws, Refresh is disabled so no draw can run against tables
        /// that may not exist, and the error is shown with the window title.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // The same helper is called with four different letters to get four separate table
            // names. Each name is later used as a table in schema ONEX.
            BaseTable = Utility.GetReportTableName("A");
            ReportTable = Utility.GetReportTableName("B");
            NegativeTable = Utility.GetReportTableName("C");
            SLTable = Utility.GetReportTableName("D");

            // The picker's lower bound is one day before Settings.StartAllDate and its upper bound
            // is Settings.EndAllDate. The initial value comes from Utility.GetReportDate.
            Date.StartDate = Settings.StartAllDate.Value.AddDays(-1);
            Date.EndDate = Settings.EndAllDate.Value;
            Date.OriginalDate = Utility.GetReportDate();

            BatchCollection = new ObservableCollection<BatchItem>();

            // Kept outside the try block and set to null so the finally block can pass it to
            // CloseConnection even when GetConnection itself throws.
            SqlConnection Connection = null;

            try
            {
                // Runs before any database work, so the location menu exists even if table
                // creation fails.
                AddContextMenu();

                Connection = ConnectionString.GetConnection();

                // Each of the four tables is dropped if it exists and then recreated, so every
                // window opens on empty tables with the current column layout. One SqlCommand is
                // reused throughout by changing only its CommandText.
                string Sql = @"IF OBJECT_ID('ONEX." + BaseTable + @"','U') IS NOT NULL DROP TABLE ONEX." + BaseTable + @"; ";

                SqlCommand Command = new SqlCommand(Sql, Connection);

                Command.ExecuteNonQuery();

                // Holds one row per location, item and batch with quantity and amount.
                // DrawReportAsync fills it and aggregates it, and GetBatchesAsync reads it again
                // per batch.
                Sql = @"CREATE TABLE ONEX." + BaseTable + @" (LOCATION INT, ITEM INT, BATCH INT, QUANTITY DECIMAL(22,4) DEFAULT 0, AMOUNT DECIMAL(22,4) DEFAULT 0); ";

                Command.CommandText = Sql;

                Command.ExecuteNonQuery();

                Sql = "IF OBJECT_ID('ONEX." + ReportTable + "','U') IS NOT NULL DROP TABLE ONEX." + ReportTable + "; ";

                Command.CommandText = Sql;

                Command.ExecuteNonQuery();

                // Holds one row per item, or per item and location, with its display fields. ID is
                // the identity key that the main grid marks as IsPrimaryKey. BATCH is one
                // character holding the item's batch flag, where "Y" means batch-wise.
                Sql = "CREATE TABLE ONEX." + ReportTable + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, GOODS INT, NAME VARCHAR(50), CODE VARCHAR(50), BATCH CHAR(1), UNIT VARCHAR(20), CATEGORY VARCHAR(100), COMPANY VARCHAR(100), QUANTITY DECIMAL(22,4) DEFAULT 0, AMOUNT DECIMAL(22,4) DEFAULT 0);";

                Command.CommandText = Sql;

                Command.ExecuteNonQuery();

                Sql = "IF OBJECT_ID('ONEX." + NegativeTable + "','U') IS NOT NULL DROP TABLE ONEX." + NegativeTable + "; ";

                Command.CommandText = Sql;

                Command.ExecuteNonQuery();

                // Has no amount column; it holds only the NEGATIVE quantity returned by
                // NEGATIVESTOCKDENO, kept per location, item and batch.
                Sql = @"CREATE TABLE ONEX." + NegativeTable + @" (LOCATION INT, ITEM INT, BATCH INT, QUANTITY DECIMAL(22,4));";

                Command.CommandText = Sql;

                Command.ExecuteNonQuery();

                Sql = "IF OBJECT_ID('ONEX." + SLTable + "','U') IS NOT NULL DROP TABLE ONEX." + SLTable + "; ";

                Command.CommandText = Sql;

                Command.ExecuteNonQuery();

                // The insert in GetStoresLedgerAsync uses SELECT * without a column list, and SQL
                // maps such an insert by position. These columns must therefore match
                // STORESLEDGERDENO's output in number and order.
                Sql = "CREATE TABLE ONEX." + SLTable +
                    " (ID INT, NAME VARCHAR(30), TRANS INT, DOCUMENT INT, DATE DATETIME, TYPE VARCHAR(3), NUMBER VARCHAR(20), PARTICULARS VARCHAR(50), QUANTITY DECIMAL(22,4) DEFAULT 0, RATE DECIMAL(22,4) DEFAULT 0, AMOUNT DECIMAL(22,4) DEFAULT 0, ISSUE DECIMAL(22,4) DEFAULT 0, VALUE DECIMAL(22,4) DEFAULT 0, RUNBALANCE DECIMAL(22,4) DEFAULT 0, RUNVALUE DECIMAL(22,4) DEFAULT 0);";

                Command.CommandText = Sql;

                Command.ExecuteNonQuery();

                // The list must be bound before GetBatches first fills the collection from the
                // ledger view.
                BatchList.ItemsSource = BatchCollection;

                // Order matters here. StartGrid and StartSLGrid need the table names assigned
                // above. BuildBatchTable and BuildNegativeTable must run before their grid setups,
                // because those hand the DataTable instances to BrowseTable.
                StartGrid();

                BuildBatchTable();

                StartBatchGrid();

                BuildNegativeTable();

                StartNegativeGrid();

                StartSLGrid();
            }
            catch (Exception ex)
            {
                // Disabling Refresh keeps DrawReportAsync from running after a failed setup.
                Refresh.IsEnabled = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally 
            {
                // Runs on success and failure alike, so the connection opened for table setup is
                // never left open.
                ConnectionString.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Column names match the aliases selected in GetBatchesAsync (NAME, MANDATE, EXPDATE,
        /// QUANTITY, AMOUNT) and the FieldName values of BATGrid, so copied rows line up with the
        /// grid columns.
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
        /// LOCATION and BATCH are strings because GetNegativeAsync selects the location and batch
        /// names (L.NAME, B.NAME), not their ids.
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

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }


        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }


        /// <summary>
        /// Both the title-bar close and the Exit button come here. Answering No keeps the window
        /// open and returns focus to the main grid.
        /// </summary>
        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit\n" + this.Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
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
            TurboFIFOGrid.Focus();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// Seeds the selection dialog with the current Location through R.ID. The dialog writes its
        /// choice back into the same ReturnValue object, and the result is applied only when
        /// Cancelled is false.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue R = new ReturnValue();

            LocationSelection LS = new LocationSelection();

            R.ID = Location;

            LS.RetParams = R;

            LS.Owner = this;

            LS.ShowDialog();

            if (R.Cancelled == false)
            {
                SetLocation(R);
            }
        }


        /// <summary>
        /// Changes only the filter value and the label. The report tables are not rebuilt until the
        /// next Refresh, but the drill-downs apply the new Location as soon as they run.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;

            LocationName.Text = R.Name;
        }


        /// <summary>
        /// Builds a right-click menu on ChangeLocation with two entries told apart by their Tag
        /// strings. Menu_Click compares those same strings, so a Tag renamed here must also be
        /// renamed there. Both entries take their font from CommonProperties.FontFamily through
        /// FontFamilyConverter.
        /// </summary>
        void AddContextMenu()
        {
            FontFamilyConverter FC = new FontFamilyConverter();

            ContextMenu CM = new ContextMenu();

            // Normal Locations

            MenuItem MI = new MenuItem();

            MI.Header = "Select a Location";

            MI.FontFamily = ((FontFamily)FC.ConvertFromString(CommonProperties.FontFamily));

            MI.Tag = "Select";

            MI.Click += Menu_Click;

            CM.Items.Add(MI);

            // All Locations

            MI = new MenuItem();

            MI.Header = "Select All Locations";

            MI.FontFamily = ((FontFamily)FC.ConvertFromString(CommonProperties.FontFamily));

            MI.Tag = "All";

            MI.Click += Menu_Click;

            CM.Items.Add(MI);

            ChangeLocation.ContextMenu = CM;

            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        /// <summary>
        /// Any Tag other than "Select" is treated as the all-locations entry. It sets ID 0 with the
        /// name "All", which makes Location 0 and removes every location filter from later queries.
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else // All Locations
            {
                ReturnValue R = new ReturnValue();

                R.ID = 0;
                
                R.Name = "All";

                SetLocation(R);
            }
        }

        /// <summary>
        /// Disables the whole window while async database work runs, so no second click can start
        /// overlapping work. Every async method pairs this with StopWait in its finally block, so
        /// the window is re-enabled after failures too.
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
        /// Each FieldName must match a ReportTable column. The hidden GOODS column carries the item
        /// id that GetBatchesAsync and GetStoresLedgerAsync read from the current row, and the
        /// hidden ID column is the grid's primary key.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);

            column.DataType = DGridDataType.String;

            column.Header = "Item";

            // This footer labels the total row; the AMOUNT column's footer is filled with the sum
            // after every draw.
            column.Footer = "T O T A L";

            column.FieldName = "NAME";

            // Settings.GoodsSort chooses the sort column: "N" sorts by name, "C" by code, and any
            // other value marks neither column.
            if (Settings.GoodsSort == "N") { column.IsSortColumn = true; }

            column.FillGrid = true;

            TurboFIFOGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);

            column.DataType = DGridDataType.String;

            column.Header = "Code";

            column.Footer = "";

            column.FieldName = "CODE";

            if (Settings.GoodsSort == "C") { column.IsSortColumn = true; }

            TurboFIFOGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.CheckBox, TurboFIFOGrid);

            column.Header = "B";
            column.ToolTip = "Maintain " + Settings.BatchesCaption;

            column.Footer = "";

            column.FieldName = "BATCH";

            // Only "Y" shows as checked. "N", an empty string or any other text shows unchecked.
            column.GetBool = (string value) =>
            {
                return (value == "Y") ? true : false;
            };

            column.HorizontalContentAlignment = HorizontalAlignment.Center;

            TurboFIFOGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);

            column.DataType = DGridDataType.String;

            column.Header = "Unit";

            column.Footer = "";

            column.FieldName = "UNIT";

            TurboFIFOGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);

            column.DataType = DGridDataType.String;

            column.Header = "Category";

            column.Footer = "";

            column.FieldName = "CATEGORY";

            TurboFIFOGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);

            column.DataType = DGridDataType.String;

            column.Header = Settings.Global.Manufacturer;

            column.Footer = "";

            column.FieldName = "COMPANY";

            TurboFIFOGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);

            column.DataType = DGridDataType.Decimal;

            column.Header = "Stock";

            column.Footer = "";

            column.FieldName = "QUANTITY";

            column.FormatString = Settings.Global.QuantityFormat;

            column.CoerceDecimal = Utility.CoerceDecimal;

            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            TurboFIFOGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);

            column.DataType = DGridDataType.Decimal;

            column.Header = "Value";

            column.Footer = "";

            column.FieldName = "AMOUNT";

            column.FormatString = Settings.Global.NumberFormat;

            column.CoerceDecimal = Utility.CoerceDecimal;

            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            TurboFIFOGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);

            column.DataType = DGridDataType.Integer;

            column.Header = "GID";

            column.Footer = "";

            column.FieldName = "GOODS";

            column.Hidden = true;

            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            TurboFIFOGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid);

            column.DataType = DGridDataType.Integer;

            column.Header = "ID";

            column.Footer = "";

            column.FieldName = "ID";

            column.IsPrimaryKey = true;

            column.Hidden = true;

            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            TurboFIFOGrid.Columns.Add(column);

            // The grid pages through ONEX.ReportTable directly, so it shows whatever the last draw
            // left there, and nothing before the first Refresh.
            TurboFIFOGrid.BrowseData = new SQLBrowse(TurboFIFOGrid, ConnectionString.Database, "ONEX." + ReportTable, null, null);

            TurboFIFOGrid.Start();
        }

        /// <summary>
        /// Runs four stages on one connection: it reloads BaseTable from TURBOFIFODENO for the
        /// chosen date, rebuilds ReportTable by aggregating BaseTable with item details under the
        /// active filters, sums AMOUNT for the footer, and reloads NegativeTable. It returns true
        /// only when every stage succeeds. The grid reset and the footer update run either way.
        /// </summary>
        public async Task<bool> DrawReportAsync()
        {
            bool Result = false;

            DateTime RepDate, BTime = DateTime.Now;

            SqlConnection Connection = null;

            // Only the calendar date of the picker value is sent as @DATE.
            RepDate = Date.Date.Value.Date.GetJustDate();

            // Stays 0 when a stage fails before the sum or when the sum is NULL, so the footer
            // then shows zero.
            decimal Total = 0;
            
            // Called before the try block so that the StopWait in finally always has a matching
            // start.
            StartWait();

            try
            {
                string Sql = @"DELETE FROM ONEX." + BaseTable;

                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand(Sql, Connection);

                // A CommandTimeout of 0 makes SqlCommand wait without limit. This setting is kept
                // for every statement below because the same command is reused.
                Command.CommandTimeout = 0;

                await Command.ExecuteNonQueryAsync();

                Sql = "INSERT INTO ONEX." + BaseTable + " (LOCATION, ITEM, BATCH, QUANTITY, AMOUNT) SELECT LOCATION, ITEM, BATCH, QUANTITY, AMOUNT FROM TURBOFIFODENO(@DATE)";

                Command.CommandText = Sql;

                // The parameter stays attached to the command through the following DELETE and is
                // removed by Parameters.Clear before the report insert.
                Command.Parameters.AddWithValue("@DATE", RepDate);

                await Command.ExecuteNonQueryAsync();

                Sql = "DELETE FROM ONEX." + ReportTable;

                Command.CommandText = Sql;

                await Command.ExecuteNonQueryAsync();


                // Matches the selected group itself and every id returned by GOODSGROUPCHILDREN
                // for it. For example, Groups.ID 5 gives "(G.GOODSGROUP = 5 OR G.GOODSGROUP IN
                // (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(5)))". It is appended only when
                // Groups.ID > 0.
                string GClause = "(G.GOODSGROUP = " + Groups.ID.ToString() + " OR G.GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";

                // Records whether WHERE has been written yet, so the first active filter opens the
                // clause and each later one joins with AND.
                bool NeedAnd = false;

                // With Location 0 the subquery groups by ITEM only and merges all locations. For
                // an item with rows (location 1, 10, 100) and (location 2, 5, 60) this gives one
                // row of 15 and 160. With Location 2 it groups by LOCATION and ITEM, so I.LOCATION
                // exists for the filter below, and the result is 5 and 60. The unit shown is
                // DIVISION when its length is above 0; a NULL length fails the test and falls back
                // to UNIT. Missing category or manufacturer becomes an empty string, while items
                // lacking a GOODS or UNIT row are dropped by the inner joins.
                Sql = "INSERT INTO ONEX." + ReportTable +
                    " (GOODS, NAME, CODE, BATCH, UNIT, CATEGORY, COMPANY, QUANTITY, AMOUNT) SELECT G.ID, G.NAME, G.CODE, G.BATCH, IIF(LEN(U.DIVISION) > 0, U.DIVISION, U.UNIT)," +
                    " IIF(C.NAME IS NOT NULL, C.NAME, '')," +
                    " IIF(M.NAME IS NOT NULL, M.NAME, '')," +
                    " I.QUANTITY, I.AMOUNT FROM (SELECT " + ((Location > 0) ? "LOCATION, " : "") +
                    "ITEM, SUM(QUANTITY) AS QUANTITY, SUM(AMOUNT) AS AMOUNT FROM ONEX." + BaseTable + " GROUP BY "  + ((Location > 0) ? "LOCATION, " : "") + "ITEM) AS I INNER JOIN ONEX.GOODS AS G ON I.ITEM = G.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID LEFT OUTER JOIN ONEX.GOODSGROUP AS C ON G.GOODSGROUP = C.ID LEFT OUTER JOIN ONEX.GOODSCOMPANY AS M ON G.GOODSCOMPANY = M.ID";

                if (Groups.ID > 0)
                {
                    Sql += " WHERE ";

                    NeedAnd = true;

                    Sql += GClause;
                }

                if (Company.ID > 0)
                {
                    if (NeedAnd == false)
                    {
                        Sql += " WHERE ";

                        NeedAnd = true;
                    }
                    else
                    {
                        Sql += " AND ";
                    }

                    Sql += "G.GOODSCOMPANY = " + Company.ID.ToString();
                }

                if (Location > 0)
                {
                    if (NeedAnd == false)
                    {
                        Sql += " WHERE ";

                        NeedAnd = true;
                    }
                    else
                    {
                        Sql += " AND ";
                    }

                    // With Groups 0, Company 3 and Location 2, the clause becomes " WHERE
                    // G.GOODSCOMPANY = 3 AND I.LOCATION = 2".
                    Sql += "I.LOCATION = " + Location.ToString();
                }

                Sql += ";";

                // The report insert takes no parameters, so the @DATE parameter added earlier is
                // removed here.
                Command.Parameters.Clear();

                Command.CommandText = Sql;

                await Command.ExecuteNonQueryAsync();


                // Calculate Total  

                Sql = "SELECT SUM(AMOUNT) FROM ONEX." + ReportTable;

                Command.Parameters.Clear();

                Command.CommandText = Sql;

                // SUM over an empty ReportTable yields NULL, which ExecuteScalarAsync returns as
                // DBNull, so Total keeps 0. Otherwise the value is a decimal because AMOUNT is
                // DECIMAL(22,4).
                object V = await Command.ExecuteScalarAsync();

                if (V != DBNull.Value)
                {
                    Total = (decimal)V;
                }


                Sql = "DELETE FROM ONEX." + NegativeTable;

                Command.Parameters.Clear();

                Command.CommandText = Sql;

                await Command.ExecuteNonQueryAsync();


                // NegativeTable is filled for every location, group and manufacturer. The filters
                // are applied only later, when GetNegativeAsync reads the table. @DATE is added
                // again because the command's parameters were cleared above.
                Sql = "INSERT INTO ONEX." + NegativeTable + @" (LOCATION, ITEM, BATCH, QUANTITY) SELECT LOCATION, ITEM, BATCH, NEGATIVE FROM NEGATIVESTOCKDENO(@DATE);";

                Command.CommandText = Sql;

                Command.Parameters.AddWithValue("@DATE", RepDate);

                await Command.ExecuteNonQueryAsync();


                // Reached only when every statement above completed.
                Result = true;
            }
            catch (Exception Ex)
            {
                Result = false;

                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);

                StopWait();
            }
            
            // The elapsed time shows only after a successful run. Hours, minutes and seconds are
            // each padded by PadZero, so 1 minute and 5 seconds reads "00:01:05".
            if (Result == true)
            {
                Updated.Text = Utility.GetUpdatedTime();

                TimeSpan ET = DateTime.Now - BTime;
                    
                Message.Text = "Elasped Time : " + PadZero(ET.Hours.ToString()) + ":" + PadZero(ET.Minutes.ToString()) + ":" + PadZero(ET.Seconds.ToString());
            }

            // Runs even after a failure, so the grid reloads whatever ReportTable holds at that
            // point.
            TurboFIFOGrid.Reset();

            TurboFIFOGrid.RefreshGrid();

            // Uses the same NumberFormat as the AMOUNT cells, and shows zero when the total was
            // never read.
            TurboFIFOGrid.GetColumn("AMOUNT").Footer = Total.ToString(Settings.Global.NumberFormat);

            TurboFIFOGrid.RefreshGrid();

            PushFocus();

            return Result;
        }

        /// <summary>
        /// Prefixes only one-character tokens: "5" becomes "05", while "12" and an empty string are
        /// returned unchanged.
        /// </summary>
        private string PadZero(string token)
        {
            if (token.Length != 1)
            {
                return token;
            }

            return "0" + token;
        }

        private void Redresh_Click(object sender, RoutedEventArgs e)
        {
            // DrawReportAsync catches and shows its own errors and manages the wait state, so this
            // handler only starts it.
            DrawReportAsync();
        }

        private void BAT_Click(object sender, RoutedEventArgs e)
        {
            // Hides the batch overlay and re-enables GridPanel, reversing what a successful
            // GetBatchesAsync set up.
            BATBorder.Visibility = Visibility.Hidden;

            GridPanel.IsEnabled = true;

            PushFocus();
        }

        /// <summary>
        /// BATGrid is bound to the Batches DataTable, not to SQL, and its overlay starts hidden
        /// until GetBatchesAsync shows it.
        /// </summary>
        public void StartBatchGrid()
        {
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, BATGrid);

            column.DataType = DGridDataType.String;

            column.Header = "Name";

            column.FieldName = "NAME";

            column.FillGrid = true;

            BATGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, BATGrid);

            column.DataType = DGridDataType.DateTime;

            column.Header = "M. Date";
            column.ToolTip = "Date of Manufacture";

            column.Footer = "";

            column.FieldName = "MANDATE";

            // Dates show as "MM-yyyy" for MonthYear and "yyyy-MM" for YearMonth. Any other setting
            // uses the full format from Settings.Country.DateFormat. The expiry column below
            // repeats the same choice.
            if (Settings.Global.DateFormat == DateFormat.MonthYear)
            {
                column.FormatString = "MM-yyyy";
            }
            else if (Settings.Global.DateFormat == DateFormat.YearMonth)
            {
                column.FormatString = "yyyy-MM";
            }
            else
            {
                column.FormatString = Settings.Country.DateFormat;
            }

            BATGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, BATGrid);

            column.DataType = DGridDataType.DateTime;

            column.Header = "Expiry";
            column.ToolTip = "Date of Expiry";

            column.Footer = "";

            column.FieldName = "EXPDATE";

            if (Settings.Global.DateFormat == DateFormat.MonthYear)
            {
                column.FormatString = "MM-yyyy";
            }
            else if (Settings.Global.DateFormat == DateFormat.YearMonth)
            {
                column.FormatString = "yyyy-MM";
            }
            else
            {
                column.FormatString = Settings.Country.DateFormat;
            }

            BATGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, BATGrid);

            column.DataType = DGridDataType.Decimal;

            column.Header = "Stock";

            column.Footer = "";

            column.FieldName = "QUANTITY";

            column.FormatString = Settings.Global.QuantityFormat;

            column.CoerceDecimal = Utility.CoerceDecimal;

            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            BATGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, BATGrid);

            column.DataType = DGridDataType.Decimal;

            column.Header = "Value";

            column.Footer = "";

            column.FieldName = "AMOUNT";

            column.FormatString = Settings.Global.NumberFormat;

            column.CoerceDecimal = Utility.CoerceDecimal;

            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            BATGrid.Columns.Add(column);

            BATGrid.BrowseData = new BrowseTable(BATGrid, Batches);

            BATGrid.Start();

            BATBorder.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Reads GOODS, NAME and BATCH from the main grid's current row, and throws DataReadError
        /// if any of them is absent, for example when the grid has no rows. It then aggregates
        /// BaseTable per batch for that item, so it reflects the most recent DrawReportAsync rather
        /// than querying the valuation function again.
        /// </summary>
        public async Task<bool> GetBatchesAsync()
        {
            bool Result = false;

            int Id = 0;

            string Name = "", Batch = "";
            
            StartWait();

            SqlConnection Connection = null;

            try
            {
                FieldValue FV = TurboFIFOGrid.GetCurrentFieldValue("GOODS");

                if (FV.Present == true)
                {
                    // The main grid's GOODS column is declared as Integer, so an int is expected
                    // here.
                    Id = (int)FV.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                FV = TurboFIFOGrid.GetCurrentFieldValue("NAME");

                if (FV.Present == true)
                {
                    Name = (string)FV.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                FV = TurboFIFOGrid.GetCurrentFieldValue("BATCH");

                if (FV.Present == true)
                {
                    Batch = (string)FV.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                // Only batch-wise items are queried. Any other item raises a message through the
                // same catch block, so it shows like an error and the overlay stays closed.
                if (Batch == "Y")
                {
                    // For item 7 with Location 0, this groups "WHERE ITEM = 7" rows by BATCH, so
                    // the same batch held in several locations shows as one combined row. With a
                    // location, that location is both filtered and grouped. Batches with no
                    // matching ONEX.BATCH row are left out by the inner join.
                    string Sql = "SELECT B.NAME, B.MANDATE, B.EXPDATE, I.QUANTITY, I.AMOUNT FROM (SELECT " + ((Location > 0) ? "LOCATION, " : "") + "BATCH, SUM(QUANTITY) AS QUANTITY, SUM(AMOUNT) AS AMOUNT FROM ONEX." + BaseTable + " WHERE ITEM = " + Id.ToString() + ((Location > 0) ? " AND LOCATION = " + Location.ToString() : "") + " GROUP BY " + ((Location > 0) ? "LOCATION, " : "") + "BATCH) AS I INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID;";

                    Connection = await ConnectionString.GetConnectionAsync();

                    SqlCommand Command = new SqlCommand(Sql, Connection);

                    Command.CommandTimeout = 0;

                    SqlDataAdapter DataAdapter = new SqlDataAdapter(Command);

                    DataTable Source = await AsyncSQL.GetTable(DataAdapter);

                    // Copy result into Batches table

                    Utility.CopyTable(Source, Batches);

                    Result = true;
                }
                else
                {
                    throw new DorlenoException("Item\n" + Name + "\nis not maintained batch-wise !");
                }
            }
            catch (Exception Ex)
            {
                Result = false;

                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);

                StopWait();
            }

            // On success the caption is set, the overlay is shown, and GridPanel stays disabled
            // until BAT_Click closes it.
            if (Result == true)
            {
                MatCaption.Text = "Item : " + Name + "\nLocation : " + LocationName.Text + "\n" + "FIFO Inventory Valuation Date : " + Date.Date.Value.ToString(Settings.Global.DateFormatString);

                BATGrid.Reset();

                BATGrid.Focus();

                BATBorder.Visibility = Visibility.Visible;

                GridPanel.IsEnabled = false;
            }

            return Result;
        }
        private void Batch_Click(object sender, RoutedEventArgs e)
        {
            GetBatchesAsync();
        }

        /// <summary>
        /// Applies the same group, manufacturer and location filters as DrawReportAsync, but to
        /// NegativeTable joined for display names, and orders the rows by item name. The inner
        /// joins to LOCATION, GOODS, BATCH and UNIT keep only rows that have a match in every one
        /// of those tables. Nothing is shown until a draw has filled NegativeTable.
        /// </summary>
        public async Task<bool> GetNegativeAsync()
        {
            bool Result = false;

            SqlConnection Connection = null;
            
            StartWait();

            try
            {
                bool NeedAnd = false;

                string GClause = "(G.GOODSGROUP = " + Groups.ID.ToString() + " OR G.GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";

                string Sql = "SELECT L.NAME AS LOCATION, G.NAME, G.CODE, B.NAME AS BATCH, IIF(LEN(U.DIVISION) > 0, U.DIVISION, U.UNIT) AS UNIT, N.QUANTITY FROM ONEX." + NegativeTable + " AS N INNER JOIN ONEX.LOCATION AS L ON N.LOCATION = L.ID INNER JOIN ONEX.GOODS AS G ON N.ITEM = G.ID INNER JOIN ONEX.BATCH AS B ON N.BATCH = B.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID";

                if (Groups.ID > 0)
                {
                    Sql += " WHERE ";

                    NeedAnd = true;

                    Sql += GClause;
                }

                if (Company.ID > 0)
                {
                    if (NeedAnd == false)
                    {
                        Sql += " WHERE ";

                        NeedAnd = true;
                    }
                    else
                    {
                        Sql += " AND ";
                    }

                    Sql += "G.GOODSCOMPANY = " + Company.ID.ToString();
                }

                if (Location > 0)
                {
                    if (NeedAnd == false)
                    {
                        Sql += " WHERE ";

                        NeedAnd = true;
                    }
                    else
                    {
                        Sql += " AND ";
                    }

                    // Filters on the stored location id, not on the LOCATION name alias in the
                    // select list.
                    Sql += "N.LOCATION = " + Location.ToString();
                }

                Sql += " ORDER BY G.NAME;";


                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand(Sql, Connection);

                Command.CommandTimeout = 0;

                SqlDataAdapter DataAdapter = new SqlDataAdapter(Command);

                DataTable Source = await AsyncSQL.GetTable(DataAdapter);

                // Copy Negative table into Negatives table

                Utility.CopyTable(Source, Negatives);
                
                Result = true;
            }
            catch (Exception Ex)
            {
                Result = false;

                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);

                StopWait();
            }

            // The overlay is shown and GridPanel disabled until NegativeExit_Click reverses both.
            if (Result == true)
            {                
                NegativeCaption.Text = "Location : " + LocationName.Text + "\n" + "FIFO Inventory Valuation Date : " + Date.Date.Value.ToString(Settings.Global.DateFormatString);

                NGrid.Reset();

                NGrid.Focus();

                NegativeBorder.Visibility = Visibility.Visible;

                GridPanel.IsEnabled = false;
            }
            
            return Result;
        }

        /// <summary>
        /// NGrid is bound to the Negatives DataTable. The batch column takes its header from
        /// Settings.BatchCaption, and the overlay starts hidden.
        /// </summary>
        public void StartNegativeGrid()
        {
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, NGrid);

            column.DataType = DGridDataType.String;

            column.Header = "Location";

            column.FieldName = "LOCATION";
            
            NGrid.Columns.Add(column);


            column = new DGridColumn(DGridColumnType.TextBox, NGrid);

            column.DataType = DGridDataType.String;

            column.Header = "Item";

            column.FieldName = "NAME";

            column.FillGrid = true;

            NGrid.Columns.Add(column);


            column = new DGridColumn(DGridColumnType.TextBox, NGrid);

            column.DataType = DGridDataType.String;

            column.Header = "Code";

            column.FieldName = "CODE";

            NGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, NGrid);

            column.DataType = DGridDataType.String;

            column.Header = Settings.BatchCaption;

            column.FieldName = "BATCH";

            NGrid.Columns.Add(column);
            

            column = new DGridColumn(DGridColumnType.TextBox, NGrid);

            column.DataType = DGridDataType.String;

            column.Header = "Unit";

            column.FieldName = "UNIT";

            NGrid.Columns.Add(column);
            
            
            

            column = new DGridColumn(DGridColumnType.TextBox, NGrid);

            column.DataType = DGridDataType.Decimal;

            column.Header = "Stock";

            column.Footer = "";

            column.FieldName = "QUANTITY";

            column.FormatString = Settings.Global.QuantityFormat;

            column.CoerceDecimal = Utility.CoerceDecimal;

            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            NGrid.Columns.Add(column);
            
            NGrid.BrowseData = new BrowseTable(NGrid, Negatives);

            NGrid.Start();

            NegativeBorder.Visibility = Visibility.Hidden;
        }

        private void Negative_Click(object sender, RoutedEventArgs e)
        {
            // GetNegativeAsync shows its own errors and handles the wait state, so the task is
            // only started here.
            GetNegativeAsync();
        }

        private void NegativeExit_Click(object sender, RoutedEventArgs e)
        {
            // Hides the negative-stock overlay and re-enables GridPanel, reversing what a
            // successful GetNegativeAsync set.
            NegativeBorder.Visibility = Visibility.Hidden;

            GridPanel.IsEnabled = true;

            PushFocus();
        }

        /// <summary>
        /// Refills the ledger's batch list for item GId and selects index 0. GetStoresLedgerAsync
        /// maps index 0 to BatchId 0, whatever entry BatchItem.GetBatches places there. For items
        /// that are not batch-wise, the list and its Refresh button are disabled, so the ledger
        /// always covers all batches.
        /// </summary>
        void GetBatches(int GId, bool IsBatch)
        {
            BatchCollection.Clear();

            BatchItem.GetBatches(GId, BatchCollection, true);

            BatchList.SelectedIndex = 0;

            BatchList.IsEnabled = IsBatch;

            BatchRefresh.IsEnabled = IsBatch;
        }

        /// <summary>
        /// With IsFirst true, as from the Stores Ledger button, the batch list is rebuilt and reset
        /// to index 0. With false, as from BatchRefresh, the user's batch choice is kept and only
        /// the ledger is reloaded. The ledger rows come from STORESLEDGERDENO for the picker date,
        /// Location (0 for all), the item and the batch. Stock and Value are then taken as inward
        /// totals minus outward totals.
        /// </summary>
        public async Task<bool> GetStoresLedgerAsync(bool IsFirst = true)
        {
            bool Result = false;

            int Id = 0;

            string Name = "", Batch = "", Unit = "";

            StartWait();

            SqlConnection Connection = null;

            try
            {
                FieldValue FV = TurboFIFOGrid.GetCurrentFieldValue("GOODS");

                if (FV.Present == true)
                {
                    Id = (int)FV.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                FV = TurboFIFOGrid.GetCurrentFieldValue("NAME");

                if (FV.Present == true)
                {
                    Name = (string)FV.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                FV = TurboFIFOGrid.GetCurrentFieldValue("BATCH");

                if (FV.Present == true)
                {
                    Batch = (string)FV.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                FV = TurboFIFOGrid.GetCurrentFieldValue("UNIT");

                if (FV.Present == true)
                {
                    Unit = (string)FV.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }


                // This runs before any database call, so the batch list is reset even when the
                // ledger query then fails.
                if (IsFirst == true)
                {
                    GetBatches(Id, (Batch == "Y") ? true : false);

                }

                string Sql = "DELETE FROM ONEX." + SLTable;

                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand(Sql, Connection);

                Command.CommandTimeout = 0;

                await Command.ExecuteNonQueryAsync();


                // BatchId stays 0 for items that are not batch-wise, and when index 0 or nothing
                // (-1) is selected. Otherwise it is the ID of the chosen entry; for example, index
                // 2 uses BatchCollection[2].ID.
                int BatchId = 0;

                if (Batch == "Y")
                {
                    if (BatchList.SelectedIndex > 0)
                    {
                        BatchId = BatchCollection[BatchList.SelectedIndex].ID;
                    }
                }

                // SELECT * relies on STORESLEDGERDENO returning its columns in the same order as
                // SLTable was created.
                Sql = "INSERT INTO ONEX." + SLTable + " SELECT * FROM STORESLEDGERDENO(@DATE, @LOCATION, @ITEM, @BATCH);";

                Command.CommandText = Sql;

                Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());

                Command.Parameters.AddWithValue("@LOCATION", Location);

                Command.Parameters.AddWithValue("@ITEM", Id);

                Command.Parameters.AddWithValue("@BATCH", BatchId);

                await Command.ExecuteNonQueryAsync();

                Command.Parameters.Clear();

                // Net quantity is total inwards minus total outwards: inwards of 100 and issues of
                // 30 give 70. An empty ledger yields NULL, and then Stock shows zero.
                Sql = "SELECT SUM(QUANTITY) - SUM(ISSUE) FROM ONEX." + SLTable;

                Command.CommandText = Sql;

                Object TotalStock = await Command.ExecuteScalarAsync();

                if (TotalStock != null && TotalStock != DBNull.Value)
                {
                    Stock.OriginalAmount = (decimal)TotalStock;
                }
                else
                {
                    Stock.OriginalAmount = 0m;
                }

                // Net value is the inward AMOUNT minus the issued VALUE; for example, 1000
                // received and 300 issued give 700. A NULL result again shows zero.
                Sql = "SELECT SUM(AMOUNT) - SUM(VALUE) FROM ONEX." + SLTable;

                Command.CommandText = Sql;

                TotalStock = await Command.ExecuteScalarAsync();

                if (TotalStock != null && TotalStock != DBNull.Value)
                {
                    Value.OriginalAmount = (decimal)TotalStock;

                }
                else
                {
                    Value.OriginalAmount = 0m;
                }


                Result = true;
            }
            catch (Exception Ex)
            {
                Result = false;

                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);

                StopWait();
            }

            if (Result == true)
            {
                // The batch line is added only for batch-wise items and uses the name at
                // BatchList's selected index. The overlay then stays open, with GridPanel
                // disabled, until SLExit_Click.
                LedgerCaption.Text = "Item : " + Name + ((Batch == "Y") ? "\n" + Settings.BatchCaption + " : " + BatchCollection[BatchList.SelectedIndex].Name : "") + "\nLocation : " + LocationName.Text + "\n" + "FIFO Inventory Valuation Date : " + Date.Date.Value.ToString(Settings.Global.DateFormatString);

                LedgerBorder.Visibility = Visibility.Visible;

                GridPanel.IsEnabled = false;

                SLGrid.Reset();

                SLGrid.Focus();
            }

            return Result;
        }


        private void StoresLedger_Click(object sender, RoutedEventArgs e)
        {
            GetStoresLedgerAsync();
        }

        /// <summary>
        /// SLGrid pages through ONEX.SLTable through SQLBrowse. The hidden TRANS and DOCUMENT
        /// columns feed View_Click, the hidden ID is the primary key, and the hidden NAME column is
        /// the sort column.
        /// </summary>
        public void StartSLGrid()
        {
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, SLGrid);

            column.DataType = DGridDataType.DateTime;

            column.Header = "Date";

            column.Footer = "";

            column.FieldName = "DATE";

            column.FormatString = Settings.Global.DateFormatString;

            SLGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SLGrid);

            column.DataType = DGridDataType.String;

            column.Header = "Number";

            column.Footer = "";

            column.FieldName = "NUMBER";

            SLGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SLGrid);

            column.DataType = DGridDataType.String;

            column.Header = "Particulars";

            column.Footer = "";

            column.FieldName = "PARTICULARS";

            column.FillGrid = true;

            SLGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SLGrid);

            column.DataType = DGridDataType.Decimal;

            column.Header = "Inwards";
            column.ToolTip = "Quantity - Inwards";

            column.Footer = "";

            column.FieldName = "QUANTITY";

            column.FormatString = Settings.Global.QuantityFormat;

            column.CoerceDecimal = Utility.CoerceDecimal;

            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            SLGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SLGrid);

            column.DataType = DGridDataType.Decimal;

            column.Header = "Rate";

            column.Footer = "";

            column.FieldName = "RATE";

            column.FormatString = Settings.Global.NumberFormat;

            column.CoerceDecimal = Utility.CoerceDecimal;

            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            SLGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SLGrid);

            column.DataType = DGridDataType.Decimal;

            column.Header = "Amount";

            column.Footer = "";

            column.FieldName = "AMOUNT";

            column.FormatString = Settings.Global.NumberFormat;

            column.CoerceDecimal = Utility.CoerceDecimal;

            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            SLGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SLGrid);

            column.DataType = DGridDataType.Decimal;

            column.Header = "Outwards";
            column.ToolTip = "Quantity - Outwards";

            column.Footer = "";

            column.FieldName = "ISSUE";

            column.FormatString = Settings.Global.QuantityFormat;

            column.CoerceDecimal = Utility.CoerceDecimal;

            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            SLGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SLGrid);

            column.DataType = DGridDataType.Decimal;

            column.Header = "Amount";
            column.ToolTip = "Value of Issued Quantity";

            column.Footer = "";

            column.FieldName = "VALUE";

            column.FormatString = Settings.Global.NumberFormat;

            column.CoerceDecimal = Utility.CoerceDecimal;

            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            SLGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SLGrid);

            column.DataType = DGridDataType.Decimal;

            column.Header = "Balance";
            column.ToolTip = "Quantity - Running Balance";

            column.Footer = "";

            column.FieldName = "RUNBALANCE";

            column.FormatString = Settings.Global.QuantityFormat;

            column.CoerceDecimal = Utility.CoerceDecimal;

            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            SLGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SLGrid);

            column.DataType = DGridDataType.Decimal;

            column.Header = "Value";
            column.ToolTip = "Value - Running Balance";

            column.Footer = "";

            column.FieldName = "RUNVALUE";

            column.FormatString = Settings.Global.NumberFormat;

            column.CoerceDecimal = Utility.CoerceDecimal;

            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            SLGrid.Columns.Add(column);



            column = new DGridColumn(DGridColumnType.TextBox, SLGrid);

            column.DataType = DGridDataType.Integer;

            column.Header = "TID";

            column.Footer = "";

            column.FieldName = "TRANS";

            column.Hidden = true;

            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            SLGrid.Columns.Add(column);


            column = new DGridColumn(DGridColumnType.TextBox, SLGrid);

            column.DataType = DGridDataType.Integer;

            column.Header = "DOC";

            column.Footer = "";

            column.FieldName = "DOCUMENT";

            column.Hidden = true;

            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            SLGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SLGrid);

            column.DataType = DGridDataType.Integer;

            column.Header = "ID";

            column.Footer = "";

            column.FieldName = "ID";

            column.IsPrimaryKey = true;

            column.Hidden = true;

            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            SLGrid.Columns.Add(column);


            column = new DGridColumn(DGridColumnType.TextBox, SLGrid);

            column.DataType = DGridDataType.String;

            column.Header = "Name";

            column.Footer = "";

            column.FieldName = "NAME";

            column.IsSortColumn = true;

            column.Hidden = true;

            SLGrid.Columns.Add(column);

            SLGrid.BrowseData = new SQLBrowse(SLGrid, ConnectionString.Database, "ONEX." + SLTable, null, null);

            SLGrid.Start();

            LedgerBorder.Visibility = Visibility.Hidden;
        }

        private void SLExit_Click(object sender, RoutedEventArgs e)
        {
            // Hides the ledger overlay and returns control and focus to the main grid.
            LedgerBorder.Visibility = Visibility.Hidden;

            GridPanel.IsEnabled = true;

            PushFocus();
        }

        private void BSL_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the ledger for the batch now selected in BatchList without rebuilding the
            // list.
            GetStoresLedgerAsync(false);
        }

        /// <summary>
        /// Opens the source document of the current ledger row only when both the transaction id
        /// and the document id are positive; rows where either is 0 do nothing. Focus returns to
        /// SLGrid in every case, including an empty grid or an error.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (SLGrid.HasRows() == true)
            {
                try
                {
                    int TId = 0, DId = 0;

                    FieldValue FV = SLGrid.GetCurrentFieldValue("TRANS");

                    if (FV.Present == true)
                    {
                        TId = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    
                    FV = SLGrid.GetCurrentFieldValue("DOCUMENT");

                    if (FV.Present == true)
                    {
                        DId = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    
                    if (TId > 0 && DId > 0)
                    {
                        // The document is looked up from DId, and the view is opened with the
                        // transaction id TId and this window as its owner.
                        DocumentView.ViewDocument(Document.GetDocument(DId), DocumentClass.Regular, TId, this, true);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }

            SLGrid.Focus();
        }
    }
}

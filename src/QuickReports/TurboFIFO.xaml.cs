/*
 * Builds a FIFO stock valuation report in a WPF window, working through four SQL work tables whose
 * names come from Utility.GetReportTableName. On load the tables are dropped and recreated, and
 * the four grids are set up. Refresh fills the base table from the TURBOFIFO function for the
 * chosen date, rolls it up per item into the report table shown in the main grid, and fills the
 * negative-stock table. From the selected main-grid row, the batch, negative-stock and
 * stores-ledger views read those tables again or fill the ledger table, each in an overlay that
 * disables the main panel until its exit button hides it. Each database step opens its own
 * connection, and StartWait and StopWait disable and re-enable the window around it.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.QuickReports
{
    public partial class TurboFIFO : Window
    {
        /// <summary>
        /// Location id used as a filter by the queries below; 0 means all locations, which is the
        /// value Menu_Click sets for "Select All Locations", and the location filter is skipped
        /// whenever the id is not positive.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Work table names, set in Window_Loaded and always used with the ONEX schema prefix; the
        /// base table holds rows per location, item and batch, and the others hold the rolled-up
        /// report, negative stock and the stores ledger.
        /// </summary>
        private string BaseTable = "";
        private string ReportTable = "";
        private string NegativeTable = "";
        private string SLTable = "";
        /// <summary>
        /// In-memory tables bound to BATGrid and NGrid through BrowseTable; they are created before
        /// those grids start and are never reassigned afterwards, since later results are passed to
        /// Utility.CopyTable with these objects as the target.
        /// </summary>
        private DataTable? Batches;
        private DataTable? Negatives;
        /// <summary>
        /// Batch choices for the stores ledger; bound to BatchList in Window_Loaded, filled by
        /// GetBatches, and indexed by BatchList.SelectedIndex when the ledger picks a batch id and
        /// builds its caption.
        /// </summary>
        private ObservableCollection<BatchItem> BatchCollection;

        /// <summary>
        /// Only window properties are set here; the work tables, context menu and grids are set up
        /// in Window_Loaded.
        /// </summary>
        public TurboFIFO()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Each work table name comes from a letter key, and all four names must be set before
            // the SQL below or any grid start uses them.
            BaseTable = Utility.GetReportTableName("A");
            ReportTable = Utility.GetReportTableName("B");
            NegativeTable = Utility.GetReportTableName("C");
            SLTable = Utility.GetReportTableName("D");
            // The date picker range starts one day before Settings.StartAllDate; both settings are
            // dereferenced with ! so they must have values when the window loads.
            Date.StartDate = Settings.StartAllDate!.Value.AddDays(-1);
            Date.EndDate = Settings.EndAllDate!.Value;
            Date.OriginalDate = Utility.GetReportDate();
            BatchCollection = new ObservableCollection<BatchItem>();
            SqlConnection? Connection = null;
            try
            {
                // The context menu is attached before any database work, so it exists even when
                // the table setup below fails.
                AddContextMenu();
                Connection = ConnectionString.GetConnection();
                // Each work table is dropped if it exists and then created fresh, so rows and
                // columns from an earlier session never carry over; one command object is reused
                // by swapping its CommandText.
                string Sql = "IF OBJECT_ID('ONEX." + BaseTable + "','U') IS NOT NULL DROP TABLE ONEX." + BaseTable + "; ";
                var Command = new SqlCommand(Sql, Connection);
                Command.ExecuteNonQuery();
                Sql = "CREATE TABLE ONEX." + BaseTable + " (LOCATION INT, ITEM INT, BATCH INT, QUANTITY DECIMAL(22,4) DEFAULT 0, AMOUNT DECIMAL(22,4) DEFAULT 0); ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                Sql = "IF OBJECT_ID('ONEX." + ReportTable + "','U') IS NOT NULL DROP TABLE ONEX." + ReportTable + "; ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                // ID is an identity primary key that StartGrid marks as the grid's primary key
                // column; BATCH is a single character that the grid and the detail views compare
                // with "Y".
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
                // Column order matters here, because GetStoresLedgerAsync fills this table with
                // INSERT ... SELECT * from STORESLEDGER, which maps columns by position rather
                // than by name.
                Sql = "CREATE TABLE ONEX." + SLTable + " (ID INT, NAME VARCHAR(30), TRANS INT, DOCUMENT INT, DATE DATETIME, TYPE VARCHAR(3), NUMBER VARCHAR(20), PARTICULARS VARCHAR(50), QUANTITY DECIMAL(22,4) DEFAULT 0, RATE DECIMAL(22,4) DEFAULT 0, AMOUNT DECIMAL(22,4) DEFAULT 0, ISSUE DECIMAL(22,4) DEFAULT 0, VALUE DECIMAL(22,4) DEFAULT 0, RUNBALANCE DECIMAL(22,4) DEFAULT 0, RUNVALUE DECIMAL(22,4) DEFAULT 0);";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                // Grid setup has to follow table creation: StartGrid and StartSLGrid bind
                // SQLBrowse to the report and ledger tables, and StartBatchGrid and
                // StartNegativeGrid need Batches and Negatives built first.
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
                // When setup fails, Refresh is disabled so DrawReportAsync is not started against
                // tables that may not exist.
                Refresh.IsEnabled = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // Runs whether setup succeeded or not; Connection is still null here if
                // GetConnection itself threw.
                ConnectionString.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Column names match both the SELECT list in GetBatchesAsync and the field names bound in
        /// StartBatchGrid.
        /// </summary>
        private void BuildBatchTable()
        {
            Batches = new DataTable();
            var PersonColumn = new DataColumn("NAME", typeof(string));
            Batches.Columns.Add(PersonColumn);
            PersonColumn = new DataColumn("MANDATE", typeof(DateTime));
            Batches.Columns.Add(PersonColumn);
            PersonColumn = new DataColumn("EXPDATE", typeof(DateTime));
            Batches.Columns.Add(PersonColumn);
            PersonColumn = new DataColumn("QUANTITY", typeof(decimal));
            Batches.Columns.Add(PersonColumn);
            PersonColumn = new DataColumn("AMOUNT", typeof(decimal));
            Batches.Columns.Add(PersonColumn);
        }

        /// <summary>
        /// LOCATION and BATCH are strings because GetNegativeAsync selects location and batch
        /// names, not their ids; the names match that query's aliases and the fields in
        /// StartNegativeGrid.
        /// </summary>
        private void BuildNegativeTable()
        {
            Negatives = new DataTable();
            var PersonColumn = new DataColumn("LOCATION", typeof(string));
            Negatives.Columns.Add(PersonColumn);
            PersonColumn = new DataColumn("NAME", typeof(string));
            Negatives.Columns.Add(PersonColumn);
            PersonColumn = new DataColumn("CODE", typeof(string));
            Negatives.Columns.Add(PersonColumn);
            PersonColumn = new DataColumn("BATCH", typeof(string));
            Negatives.Columns.Add(PersonColumn);
            PersonColumn = new DataColumn("UNIT", typeof(string));
            Negatives.Columns.Add(PersonColumn);
            PersonColumn = new DataColumn("QUANTITY", typeof(decimal));
            Negatives.Columns.Add(PersonColumn);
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
        /// Both close paths come here; answering No keeps the window open and puts focus back on
        /// the main grid.
        /// </summary>
        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                Close();
            else PushFocus();
        }

        /// <summary>
        /// Called after each overlay closes and after a refresh, so keyboard input returns to the
        /// main report grid.
        /// </summary>
        public void PushFocus()
        {
            TurboFIFOGrid.Focus();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// The dialog receives the current location id in Ret before it opens; on cancel nothing
        /// changes, otherwise SetLocation stores the chosen id and name.
        /// </summary>
        private void GetLocation()
        {
            var Ret = new ReturnValue();
            var Select = new Locations.LocationSelection();
            Ret.ID = Location;
            Select.RetParams = Ret;
            Select.Owner = this;
            Select.ShowDialog();
            if (!Ret.Cancelled)
                SetLocation(Ret);
        }

        /// <summary>
        /// Only stores the selection and redraws nothing, so a new location takes effect on the
        /// next Refresh or detail view; LocationName.Text is later copied into the batch, negative
        /// and ledger captions.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Right-click menu on ChangeLocation with two items told apart by their Tag; each item's
        /// font is converted from the CommonProperties.FontFamily string.
        /// </summary>
        private void AddContextMenu()
        {
            var Source = new System.Windows.Media.FontFamilyConverter();
            var ChangeMenu = new ContextMenu();
            var ChangeItem = new MenuItem();
            ChangeItem.Header = "Select a Location";
            ChangeItem.FontFamily = (System.Windows.Media.FontFamily)Source.ConvertFromString(CommonProperties.FontFamily);
            ChangeItem.Tag = "Select";
            ChangeItem.Click += Menu_Click;
            ChangeMenu.Items.Add(ChangeItem);
            ChangeItem = new MenuItem();
            ChangeItem.Header = "Select All Locations";
            ChangeItem.FontFamily = (System.Windows.Media.FontFamily)Source.ConvertFromString(CommonProperties.FontFamily);
            ChangeItem.Tag = "All";
            ChangeItem.Click += Menu_Click;
            ChangeMenu.Items.Add(ChangeItem);
            ChangeLocation.ContextMenu = ChangeMenu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any Tag other than "Select" is handled as "All", which sets location id 0 and the
            // name "All" without opening the dialog.
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                var Item = new ReturnValue();
                Item.ID = 0;
                Item.Name = "All";
                SetLocation(Item);
            }
        }

        /// <summary>
        /// Disabling the whole window blocks further clicks while a query runs, since the click
        /// handlers start async work without awaiting it; every caller pairs this with StopWait in
        /// a finally block.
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
        /// Main grid columns bound to the report table; the sort column follows Settings.GoodsSort,
        /// "N" for name and "C" for code, and any other value marks neither column.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid)
            {
                DataType = DGridDataType.String,
                Header = "Item",
                Footer = "T O T A L",
                FieldName = "NAME"
            };
            if (Settings.GoodsSort == "N")
            {
                Col.IsSortColumn = true;
            }

            Col.FillGrid = true;
            TurboFIFOGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid)
            {
                DataType = DGridDataType.String,
                Header = "Code",
                Footer = "",
                FieldName = "CODE"
            };
            if (Settings.GoodsSort == "C")
            {
                Col.IsSortColumn = true;
            }

            TurboFIFOGrid.Columns.Add(Col);
            // BATCH holds a CHAR(1), and GetBool shows a tick only for "Y"; any other value,
            // including an empty string, shows unticked.
            Col = new DGridColumn(DGridColumnType.CheckBox, TurboFIFOGrid)
            {
                Header = "B",
                ToolTip = "Maintain " + Settings.BatchesCaption,
                Footer = "",
                FieldName = "BATCH",
                GetBool = b => { return b == "Y" ? true : false; },
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            TurboFIFOGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                Footer = "",
                FieldName = "UNIT"
            };
            TurboFIFOGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid)
            {
                DataType = DGridDataType.String,
                Header = "Category",
                Footer = "",
                FieldName = "CATEGORY"
            };
            TurboFIFOGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.Global.Manufacturer,
                Footer = "",
                FieldName = "COMPANY"
            };
            TurboFIFOGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Stock",
                Footer = "",
                FieldName = "QUANTITY",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            TurboFIFOGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Value",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            TurboFIFOGrid.Columns.Add(Col);
            // GOODS is hidden but read by GetBatchesAsync and GetStoresLedgerAsync to find the
            // item id of the current row.
            Col = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "GID",
                Footer = "",
                FieldName = "GOODS",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            TurboFIFOGrid.Columns.Add(Col);
            // ID is the identity key of the report table and is marked as this grid's primary key.
            Col = new DGridColumn(DGridColumnType.TextBox, TurboFIFOGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            TurboFIFOGrid.Columns.Add(Col);
            // The grid reads straight from the report table, so it shows whatever DrawReportAsync
            // last inserted; before the first refresh that table is empty.
            TurboFIFOGrid.BrowseData = new SQLBrowse(TurboFIFOGrid, ConnectionString.Database, "ONEX." + ReportTable);
            TurboFIFOGrid.Start();
        }

        /// <summary>
        /// Rebuilds the report for the chosen date in four steps on one connection: base rows from
        /// TURBOFIFO, a per-item rollup into the report table with the group, company and location
        /// filters, the value total for the footer, and negative-stock rows from NEGATIVESTOCK. It
        /// returns false and shows the error if any step fails, and the grid is reset and refreshed
        /// in either case.
        /// </summary>
        public async Task<bool> DrawReportAsync()
        {
            bool Result = false;
            DateTime BTime = DateTime.Now;
            // Date.Date must have a value; only its date part is passed to the SQL functions.
            var RDate = Date.Date!.Value.Date.GetJustDate();
            decimal Total = 0;
            StartWait();
            SqlConnection? Connection = null;
            try
            {
                var Sql = "DELETE FROM ONEX." + BaseTable;
                Connection = await ConnectionString.GetConnectionAsync();
                // A CommandTimeout of 0 lets each command on this object run with no time limit.
                var Command = new SqlCommand(Sql, Connection) { CommandTimeout = 0 };
                await Command.ExecuteNonQueryAsync();
                // The base table is filled for every location and item; the group, company and
                // location filters are applied only when reading from it, here and in
                // GetBatchesAsync.
                Sql = "INSERT INTO ONEX." + BaseTable + " (LOCATION, ITEM, BATCH, QUANTITY, AMOUNT) SELECT LOCATION, ITEM, BATCH, QUANTITY, AMOUNT FROM TURBOFIFO(@DATE)";
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@DATE", RDate);
                await Command.ExecuteNonQueryAsync();
                Sql = "DELETE FROM ONEX." + ReportTable;
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();
                // Matches the selected group or any id returned by ONEX.GOODSGROUPCHILDREN for it;
                // this is used only when Groups.ID is positive.
                var GroupClause = "(G.GOODSGROUP = " + Groups.ID.ToString() + " OR G.GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                var Exists = false;
                // With a location selected, the inner query keeps LOCATION in its grouping so
                // I.LOCATION can be filtered below. With location 0, each item's rows across all
                // locations are summed into one row. For example, an item with 4 units at location
                // 1 and 6 at location 2 gives one row of 10 for all locations and one row of 4 for
                // location 1.
                Sql = "INSERT INTO ONEX." + ReportTable + " (GOODS, NAME, CODE, BATCH, UNIT, CATEGORY, COMPANY, QUANTITY, AMOUNT) SELECT G.ID, G.NAME, G.CODE, G.BATCH, U.UNIT, IIF(C.NAME IS NOT NULL, C.NAME, ''), IIF(M.NAME IS NOT NULL, M.NAME, ''), I.QUANTITY, I.AMOUNT FROM (SELECT " + 
                    (Location > 0 ? "LOCATION, " : "") + "ITEM, SUM(QUANTITY) AS QUANTITY, SUM(AMOUNT) AS AMOUNT FROM ONEX." + BaseTable + " GROUP BY " + 
                    (Location > 0 ? "LOCATION, " : "") + "ITEM) AS I INNER JOIN ONEX.GOODS AS G ON I.ITEM = G.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID LEFT OUTER JOIN ONEX.GOODSGROUP AS C ON G.GOODSGROUP = C.ID LEFT OUTER JOIN ONEX.GOODSCOMPANY AS M ON G.GOODSCOMPANY = M.ID";
                // Exists tracks whether WHERE has been written, so the first active filter starts
                // with WHERE and each later one with AND. With group 0, company 5 and location 3,
                // the tail is " WHERE G.GOODSCOMPANY = 5 AND I.LOCATION = 3".
                if (Groups.ID > 0)
                {
                    Sql += " WHERE ";
                    Exists = true;
                    Sql += GroupClause;
                }
                if (Company.ID > 0)
                {
                    if (!Exists)
                    {
                        Sql += " WHERE ";
                        Exists = true;
                    }
                    else
                    {
                        Sql += " AND ";
                    }
                    Sql += "G.GOODSCOMPANY = " + Company.ID.ToString();
                }
                if (Location > 0)
                {
                    if (!Exists)
                    {
                        Sql += " WHERE ";
                        Exists = true;
                    }
                    else
                    {
                        Sql += " AND ";
                    }
                    Sql += "I.LOCATION = " + Location.ToString();
                }
                Sql += ";";
                // Removes the @DATE parameter left from the base insert; this statement takes no
                // parameters.
                Command.Parameters.Clear();
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();
                // SUM over an empty report table still returns one row holding NULL, which arrives
                // as DBNull and leaves Total at 0.
                Sql = "SELECT SUM(AMOUNT) FROM ONEX." + ReportTable;
                Command.Parameters.Clear();
                Command.CommandText = Sql;
                object? Sum = await Command.ExecuteScalarAsync();
                if (Sum != DBNull.Value)
                    Total = (decimal)Sum!;
                Sql = "DELETE FROM ONEX." + NegativeTable;
                // Clearing first keeps @DATE from being added twice when it is added again below
                // for NEGATIVESTOCK.
                Command.Parameters.Clear();
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();
                Sql = "INSERT INTO ONEX." + NegativeTable + " (LOCATION, ITEM, BATCH, QUANTITY) SELECT LOCATION, ITEM, BATCH, NEGATIVE FROM NEGATIVESTOCK(@DATE);";
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@DATE", RDate);
                await Command.ExecuteNonQueryAsync();
                // Result becomes true only after all four steps have run.
                Result = true;
            }
            catch (Exception Ex)
            {
                Result = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // Runs on failure too, so the window is re-enabled after every refresh.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // Elapsed time runs from before StartWait to after the connection closes; hours,
            // minutes and seconds are each padded to two digits by PadZero.
            if (Result)
            {
                Updated.Text = Utility.GetUpdatedTime();
                TimeSpan Elapsed = DateTime.Now - BTime;
                Message.Text = "Elasped Time : " + PadZero(Elapsed.Hours.ToString()) + ":" + PadZero(Elapsed.Minutes.ToString()) + ":" + PadZero(Elapsed.Seconds.ToString());
            }
            // Reset and refresh run even after a failure, so the grid reloads whatever the report
            // table holds; the AMOUNT footer then receives the total, which is 0 after a failure,
            // and the grid is refreshed again.
            TurboFIFOGrid.Reset();
            TurboFIFOGrid.RefreshGrid();
            TurboFIFOGrid.GetColumn("AMOUNT").Footer = Total.ToString(Settings.Global.NumberFormat);
            TurboFIFOGrid.RefreshGrid();
            PushFocus();
            return Result;
        }

        /// <summary>
        /// Left-pads a one-character string with a zero, so "5" becomes "05" while "12" stays "12".
        /// </summary>
        private string PadZero(string token)
        {
            if (token.Length == 1)
                return "0" + token;
            return token;
        }

        private void Redresh_Click(object sender, RoutedEventArgs e)
        {
            // The returned task is discarded; DrawReportAsync shows its own errors, and StartWait
            // blocks another click until it finishes.
            _ = DrawReportAsync();
        }

        /// <summary>
        /// Hides the batch overlay and re-enables the main panel that GetBatchesAsync disabled.
        /// </summary>
        private void BAT_Click(object sender, RoutedEventArgs e)
        {
            BATBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            PushFocus();
        }

        /// <summary>
        /// Batch grid bound to the in-memory Batches table; it starts hidden behind BATBorder until
        /// GetBatchesAsync has data.
        /// </summary>
        public void StartBatchGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, BATGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                FieldName = "NAME"
            };
            Col.FillGrid = true;
            BATGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, BATGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "M. Date",
                ToolTip = "Date of Manufacture",
                Footer = "",
                FieldName = "MANDATE"
            };
            // Both date columns use "MM-yyyy" for the month-year setting, "yyyy-MM" for
            // year-month, and the country date format for any other value.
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
            BATGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, BATGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Expiry",
                ToolTip = "Date of Expiry",
                Footer = "",
                FieldName = "EXPDATE"
            };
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
            BATGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, BATGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Stock",
                Footer = "",
                FieldName = "QUANTITY",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BATGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, BATGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Value",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BATGrid.Columns.Add(Col);
            BATGrid.BrowseData = new BrowseTable(BATGrid, Batches!);
            BATGrid.Start();
            BATBorder.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the FIFO stock of each batch of the item in the current main-grid row, read from
        /// the base table filled by the last DrawReportAsync. A missing GOODS, NAME or BATCH field
        /// raises a read error, and an item not kept batch-wise raises a message instead of
        /// querying; both reach the error box and return false.
        /// </summary>
        public async Task<bool> GetBatchesAsync()
        {
            bool Result = false;
            int GId = 0;
            string Name = "";
            string IsBatch = "";
            StartWait();
            SqlConnection? Connection = null;
            try
            {
                FieldValue F = TurboFIFOGrid.GetCurrentFieldValue("GOODS");
                if (F.Present)
                    GId = (int)F.Value;
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);
                F = TurboFIFOGrid.GetCurrentFieldValue("NAME");
                if (F.Present)
                    Name = (string)F.Value;
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);
                F = TurboFIFOGrid.GetCurrentFieldValue("BATCH");
                if (F.Present)
                    IsBatch = (string)F.Value;
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);
                // Only "Y" items are queried; any other value, including an empty string, goes to
                // the else branch.
                if (IsBatch == "Y")
                {
                    // Grouping by BATCH, plus LOCATION when one is set, sums each batch's rows, so
                    // with location 0 a batch held at two locations shows as one row. The inner
                    // join keeps only batches found in ONEX.BATCH, which supplies the name and
                    // dates.
                    var Sql = "SELECT B.NAME, B.MANDATE, B.EXPDATE, I.QUANTITY, I.AMOUNT FROM (SELECT " + 
                        (Location > 0 ? "LOCATION, " : "") + "BATCH, SUM(QUANTITY) AS QUANTITY, SUM(AMOUNT) AS AMOUNT FROM ONEX." + 
                        BaseTable + " WHERE ITEM = " + GId.ToString() + (Location > 0 ? " AND LOCATION = " + Location.ToString() : "") + " GROUP BY " + 
                        (Location > 0 ? "LOCATION, " : "") + "BATCH) AS I INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID;";
                    Connection = await ConnectionString.GetConnectionAsync();
                    var Command = new SqlCommand(Sql, Connection!) { CommandTimeout = 0 };
                    var DataAdapter = new SqlDataAdapter(Command);
                    var Table = await AsyncSQL.GetTable(DataAdapter);
                    // Results go into Batches, the object BATGrid is bound to, rather than into a
                    // new table.
                    Utility.CopyTable(Table, Batches!);
                    Result = true;
                }
                else
                    throw new DorlenoException("Item\n" + Name + "\nis not maintained batch-wise !");
            }
            catch (Exception Ex)
            {
                Result = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // On success the caption names the item, location and date, and the overlay stays up
            // with the main panel disabled until BAT_Click.
            if (Result)
            {
                MatCaption.Text = "Item : " + Name + "\nLocation : " + 
                    LocationName.Text + "\nFIFO Inventory Valuation Date : " + Date.Date!.Value.ToString(Settings.Global.DateFormatString);
                BATGrid.Reset();
                BATGrid.Focus();
                BATBorder.Visibility = Visibility.Visible;
                GridPanel.IsEnabled = false;
            }
            return Result;
        }

        private void Batch_Click(object sender, RoutedEventArgs e)
        {
            _ = GetBatchesAsync();
        }

        /// <summary>
        /// Lists the negative-stock rows saved by the last DrawReportAsync, joined to location,
        /// item, batch and unit names and filtered by the current group, company and location.
        /// </summary>
        public async Task<bool> GetNegativeAsync()
        {
            bool Result = false;
            DateTime BTime = DateTime.Now;
            var RDate = Date.Date!.Value.Date.GetJustDate();
            StartWait();
            SqlConnection? Connection = null;
            try
            {
                var Exists = false;
                string GroupClause = "(G.GOODSGROUP = " + Groups.ID.ToString() + " OR G.GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                // The inner joins drop any negative row whose location, item, batch or unit is not
                // found; results are ordered by item name.
                var Sql = "SELECT L.NAME AS LOCATION, G.NAME, G.CODE, B.NAME AS BATCH, U.UNIT, N.QUANTITY FROM ONEX." + NegativeTable + " AS N INNER JOIN ONEX.LOCATION AS L ON N.LOCATION = L.ID INNER JOIN ONEX.GOODS AS G ON N.ITEM = G.ID INNER JOIN ONEX.BATCH AS B ON N.BATCH = B.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID";
                // Builds the WHERE and AND clauses the same way as DrawReportAsync, except that
                // the location test uses N.LOCATION because this query reads the negative table
                // directly.
                if (Groups.ID > 0)
                {
                    Sql += " WHERE ";
                    Exists = true;
                    Sql += GroupClause;
                }
                if (Company.ID > 0)
                {
                    if (!Exists)
                    {
                        Sql += " WHERE ";
                        Exists = true;
                    }
                    else
                    {
                        Sql += " AND ";
                    }
                    Sql += "G.GOODSCOMPANY = " + Company.ID.ToString();
                }
                if (Location > 0)
                {
                    if (!Exists)
                    {
                        Sql += " WHERE ";
                        Exists = true;
                    }
                    else
                    {
                        Sql += " AND ";
                    }
                    Sql += "N.LOCATION = " + Location.ToString();
                }
                Sql += " ORDER BY G.NAME;";
                Connection = await ConnectionString.GetConnectionAsync();
                var Command = new SqlCommand(Sql, Connection!) { CommandTimeout = 0 };
                var DataAdapter = new SqlDataAdapter(Command);
                var Table = await AsyncSQL.GetTable(DataAdapter);
                // Results are copied into Negatives, which NGrid is bound to.
                Utility.CopyTable(Table, Negatives!);
                Result = true;
            }
            catch (Exception Ex)
            {
                Result = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // The overlay stays up with the main panel disabled until NegativeExit_Click.
            if (Result)
            {
                NegativeCaption.Text = "Location : " + LocationName.Text + "\nFIFO Inventory Valuation Date : " + Date.Date!.Value.ToString(Settings.Global.DateFormatString);
                NGrid.Reset();
                NGrid.Focus();
                NegativeBorder.Visibility = Visibility.Visible;
                GridPanel.IsEnabled = false;
            }
            return Result;
        }

        /// <summary>
        /// Negative-stock grid whose batch column header comes from Settings.BatchCaption; it stays
        /// hidden until GetNegativeAsync has data.
        /// </summary>
        public void StartNegativeGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, NGrid)
            {
                DataType = DGridDataType.String,
                Header = "Location",
                FieldName = "LOCATION"
            };
            NGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, NGrid)
            {
                DataType = DGridDataType.String,
                Header = "Item",
                FieldName = "NAME"
            };
            Col.FillGrid = true;
            NGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, NGrid)
            {
                DataType = DGridDataType.String,
                Header = "Code",
                FieldName = "CODE"
            };
            NGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, NGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.BatchCaption,
                FieldName = "BATCH"
            };
            NGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, NGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                FieldName = "UNIT"
            };
            NGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, NGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Stock",
                Footer = "",
                FieldName = "QUANTITY",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            NGrid.Columns.Add(Col);
            NGrid.BrowseData = new BrowseTable(NGrid, Negatives!);
            NGrid.Start();
            NegativeBorder.Visibility = Visibility.Hidden;
        }

        private void Negative_Click(object sender, RoutedEventArgs e)
        {
            _ = GetNegativeAsync();
        }

        private void NegativeExit_Click(object sender, RoutedEventArgs e)
        {
            NegativeBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            PushFocus();
        }

        /// <summary>
        /// Refills the batch list for an item and selects its first entry; the list and its refresh
        /// button are enabled only for batch-wise items, so other items stay on the entry at index
        /// 0.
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
        /// Fills the ledger table from STORESLEDGER for the current row's item, the current
        /// location and date, and a batch id, then works out closing stock and value. IsFirst is
        /// true when called from the main grid, which reloads the batch list; BSL_Click passes
        /// false so the batch the user picked stays selected.
        /// </summary>
        public async Task<bool> GetStoresLedgerAsync(bool IsFirst = true)
        {
            bool Result = false;
            int GId = 0;
            string Name = "";
            int Batch = 0;
            string IsBatch = "";
            StartWait();
            SqlConnection? Connection = null;
            try
            {
                FieldValue F = TurboFIFOGrid.GetCurrentFieldValue("GOODS");
                if (F.Present)
                    GId = (int)F.Value;
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);
                F = TurboFIFOGrid.GetCurrentFieldValue("NAME");
                if (F.Present)
                    Name = (string)F.Value;
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);
                F = TurboFIFOGrid.GetCurrentFieldValue("BATCH");
                if (F.Present)
                    IsBatch = (string)F.Value;
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);
                // UNIT is read only to require its presence in the current row; the value itself
                // is discarded.
                F = TurboFIFOGrid.GetCurrentFieldValue("UNIT");
                if (F.Present)
                    _ = (string)F.Value;
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);
                // The batch list is filled here, before the batch id is taken from it below.
                if (IsFirst)
                    GetBatches(GId, IsBatch == "Y" ? true : false);
                var Sql = "DELETE FROM ONEX." + SLTable;
                Connection = await ConnectionString.GetConnectionAsync();
                var Command = new SqlCommand(Sql, Connection) { CommandTimeout = 0 };
                await Command.ExecuteNonQueryAsync();
                // Batch stays 0 for items not kept batch-wise and when index 0 is selected;
                // otherwise it is the ID of the selected BatchCollection entry.
                Batch = 0;
                if (IsBatch == "Y")
                {
                    if (BatchList.SelectedIndex > 0)
                        Batch = BatchCollection[BatchList.SelectedIndex].ID;
                }
                // Parameters are added after the DELETE ran without any, and cleared straight
                // after so the SUM queries that follow run with none.
                Sql = "INSERT INTO ONEX." + SLTable + " SELECT * FROM STORESLEDGER(@DATE, @LOCATION, @ITEM, @BATCH);";
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@DATE", Date.Date!.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@LOCATION", Location);
                Command.Parameters.AddWithValue("@ITEM", GId);
                Command.Parameters.AddWithValue("@BATCH", Batch);
                await Command.ExecuteNonQueryAsync();
                Command.Parameters.Clear();
                // Closing stock is total inwards minus total outwards; inwards of 10 and 5 against
                // issues of 6 gives 9.
                Sql = "SELECT SUM(QUANTITY) - SUM(ISSUE) FROM ONEX." + SLTable;
                Command.CommandText = Sql;
                object? Scalar = await Command.ExecuteScalarAsync();
                // On an empty ledger the sums are NULL, and the boxes show zero.
                if (Scalar != null && Scalar != DBNull.Value)
                    Stock.OriginalAmount = (decimal)Scalar;
                else
                    Stock.OriginalAmount = 0m;
                // Closing value is the received AMOUNT total minus the issued VALUE total, with
                // the same NULL handling as the stock figure.
                Sql = "SELECT SUM(AMOUNT) - SUM(VALUE) FROM ONEX." + SLTable;
                Command.CommandText = Sql;
                Scalar = await Command.ExecuteScalarAsync();
                if (Scalar != null && Scalar != DBNull.Value)
                    Value.OriginalAmount = (decimal)Scalar;
                else
                    Value.OriginalAmount = 0m;
                Result = true;
            }
            catch (Exception Ex)
            {
                Result = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // For batch-wise items the caption also names the selected batch, looked up in
            // BatchCollection at BatchList.SelectedIndex.
            if (Result)
            {
                LedgerCaption.Text = "Item : " + Name + (IsBatch == "Y" ? "\n" + Settings.BatchCaption + " : " + BatchCollection[BatchList.SelectedIndex].Name : "") +
                    "\nLocation : " + LocationName.Text + "\nFIFO Inventory Valuation Date : " + Date.Date!.Value.ToString(Settings.Global.DateFormatString);
                LedgerBorder.Visibility = Visibility.Visible;
                GridPanel.IsEnabled = false;
                SLGrid.Reset();
                SLGrid.Focus();
            }
            return Result;
        }

        private void StoresLedger_Click(object sender, RoutedEventArgs e)
        {
            _ = GetStoresLedgerAsync();
        }

        /// <summary>
        /// Ledger grid reading straight from the ledger table; hidden TRANS and DOCUMENT values
        /// feed View_Click, ID is the primary key, and the hidden NAME column is the sort column.
        /// </summary>
        public void StartSLGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, SLGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString
            };
            SLGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, SLGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER"
            };
            SLGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, SLGrid)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "",
                FieldName = "PARTICULARS"
            };
            Col.FillGrid = true;
            SLGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, SLGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Inwards",
                ToolTip = "Quantity - Inwards",
                Footer = "",
                FieldName = "QUANTITY",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SLGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, SLGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Rate",
                Footer = "",
                FieldName = "RATE",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SLGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, SLGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SLGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, SLGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Outwards",
                ToolTip = "Quantity - Outwards",
                Footer = "",
                FieldName = "ISSUE",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SLGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, SLGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                ToolTip = "Value of Issued Quantity",
                Footer = "",
                FieldName = "VALUE",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SLGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, SLGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Balance",
                ToolTip = "Quantity - Running Balance",
                Footer = "",
                FieldName = "RUNBALANCE",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SLGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, SLGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Value",
                ToolTip = "Value - Running Balance",
                Footer = "",
                FieldName = "RUNVALUE",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SLGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, SLGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "TID",
                Footer = "",
                FieldName = "TRANS",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SLGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, SLGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "DOC",
                Footer = "",
                FieldName = "DOCUMENT",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SLGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, SLGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SLGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, SLGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                Hidden = true
            };
            SLGrid.Columns.Add(Col);
            // SQLBrowse reads the ledger table by name, and GetStoresLedgerAsync calls
            // SLGrid.Reset after each refill.
            SLGrid.BrowseData = new SQLBrowse(SLGrid, ConnectionString.Database, "ONEX." + SLTable);
            SLGrid.Start();
            LedgerBorder.Visibility = Visibility.Hidden;
        }

        private void SLExit_Click(object sender, RoutedEventArgs e)
        {
            LedgerBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            PushFocus();
        }

        /// <summary>
        /// Re-runs the ledger for the batch now chosen in BatchList, without reloading the list.
        /// </summary>
        private void BSL_Click(object sender, RoutedEventArgs e)
        {
            _ = GetStoresLedgerAsync(false);
        }

        /// <summary>
        /// Opens the document behind the current ledger row only when both TRANS and DOCUMENT are
        /// positive; rows with 0 in either are skipped, and focus returns to the ledger grid in
        /// every case.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (SLGrid.HasRows())
            {
                try
                {
                    int Trans = 0;
                    int Doc = 0;
                    FieldValue F = SLGrid.GetCurrentFieldValue("TRANS");
                    if (F.Present)
                        Trans = (int)F.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    F = SLGrid.GetCurrentFieldValue("DOCUMENT");
                    if (F.Present)
                        Doc = (int)F.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    if (Trans > 0 && Doc > 0)
                    {
                        // Document.GetDocument resolves the document id, and ViewDocument receives
                        // the transaction id along with this window as owner.
                        DocumentView.ViewDocument(Document.GetDocument(Doc), DocumentClass.Regular, Trans, this, true);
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

/*
 * Builds a per-item stock aging report in three SQL Server work tables and displays it. When the
 * window loads, it drops and recreates the three tables whose names Utility supplies, then binds
 * the grid to the second one. Each Refresh runs ONEX.STOCKAGE into a session temp table and copies
 * its rows into the first table. It then summarises them per item into the second table (opening,
 * closing and dated totals) and the third (30-day age bands). Break Up totals the selected item's
 * rows from the first table into finer bands, and Age Wise hands the third table's name to a
 * StockAgeCol dialog.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Locations;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Dorleno.OtherReports
{
    public partial class StockAge : Window
    {
        /// <summary>
        /// A single instance reused for every cell that RowColor colours. It is created in
        /// Window_Loaded before the grid starts, so RowColor relies on that order.
        /// </summary>
        private DGridRowColor GridRowColor;
        private DateTime ReportDate;
        /// <summary>
        /// Location ID passed to the report. A value of 0 means all locations, which drops the
        /// LOCATION filter on ONEX.INVENTORY, and it is what the All menu option sets.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Work table names stay empty until Window_Loaded fills them, and every query below
        /// concatenates them, so nothing that touches SQL may run before the window has loaded.
        /// MainTable holds the raw rows, RepTable feeds the grid and ColTable holds the age-band
        /// totals.
        /// </summary>
        public string MainTable = "";
        public string RepTable = "";
        public string ColTable = "";
        #region Initialize

        public StockAge()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The three names come from Utility, keyed by A, B and C. The tables are recreated
            // here so their columns always match the INSERT and UPDATE statements in ReportAsync,
            // which only delete and refill rows.
            MainTable = Utility.GetReportTableName("A");
            RepTable = Utility.GetReportTableName("B");
            ColTable = Utility.GetReportTableName("C");
            // The date picker's lower limit is one day before StartAllDate, which is also the
            // @START value passed to the procedure.
            Date.StartDate = Settings.StartAllDate.Value.AddDays(-1);
            Date.EndDate = Settings.EndAllDate.Value;
            Date.OriginalDate = Utility.GetReportDate();
            SqlConnection Connection = null;
            try
            {
                // Set up before StartGrid so RowColor has an instance when the grid starts asking
                // for colours. Targets names the two closing columns that RowColor tints.
                GridRowColor = new DGridRowColor();
                GridRowColor.Targets.Add("CQUANTITY");
                GridRowColor.Targets.Add("CAMOUNT");
                AddContextMenu();
                Connection = ConnectionString.GetConnection();
                // Each table is dropped if it exists and then created. All steps use one command
                // object whose text is replaced between them.
                string Sql = "IF OBJECT_ID('ONEX." + MainTable + "','U') IS NOT NULL DROP TABLE ONEX." + MainTable + "; ";
                SqlCommand Command = new(Sql, Connection);
                Command.ExecuteNonQuery();
                // Has the same columns as the temp #RESULT table in ReportAsync minus OQUANTITY
                // and OAMOUNT, so the INSERT ... SELECT there maps column by column.
                Sql = "CREATE TABLE ONEX." + MainTable + " (GOODS INT, INVENTORY INT, TRANS INT, DATE DATETIME, QUANTITY DECIMAL(18, 4), AMOUNT DECIMAL(18, 4), LQUANTITY DECIMAL(18, 4), LAMOUNT DECIMAL(18, 4)); ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                Sql = "IF OBJECT_ID('ONEX." + RepTable + "','U') IS NOT NULL DROP TABLE ONEX." + RepTable + "; ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                // ID is an identity key that the grid uses as its primary key. The opening and
                // closing columns default to 0, so items with no matching INVENTORY row still show
                // zero rather than NULL after the UPDATEs.
                Sql = "CREATE TABLE ONEX." + RepTable + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, GOODS INT, NAME VARCHAR(50), CODE VARCHAR(50), UNIT VARCHAR(20), LQUANTITY DECIMAL(18, 4), LAMOUNT DECIMAL(18, 4), " + "OQUANTITY DECIMAL(18, 4) DEFAULT 0, OAMOUNT DECIMAL(18, 4) DEFAULT 0, CQUANTITY DECIMAL(18, 4) DEFAULT 0, CAMOUNT DECIMAL(18, 4) DEFAULT 0); ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                Sql = "IF OBJECT_ID('ONEX." + ColTable + "','U') IS NOT NULL DROP TABLE ONEX." + ColTable + "; ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                // Band columns Q30/A30 through QABOVE/AABOVE hold quantity and amount per band.
                // They need no default because ReportAsync writes all of them in one INSERT.
                Sql = "CREATE TABLE ONEX." + ColTable + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, GOODS INT, NAME VARCHAR(50), CODE VARCHAR(50), UNIT VARCHAR(20), Q30 DECIMAL(18, 4), " +
                    "A30 DECIMAL(18, 4), Q60 DECIMAL(18, 4), A60 DECIMAL(18, 4), Q90 DECIMAL(18, 4), A90 DECIMAL(18, 4), Q120 DECIMAL(18, 4), A120 DECIMAL(18, 4), " +
                    "QABOVE DECIMAL(18, 4), AABOVE DECIMAL(18, 4), OQUANTITY DECIMAL(18, 4) DEFAULT 0, OAMOUNT DECIMAL(18, 4) DEFAULT 0, CQUANTITY DECIMAL(18, 4) DEFAULT 0, CAMOUNT DECIMAL(18, 4) DEFAULT 0); ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                // Binding comes last because SQLBrowse reads RepTable, which must already exist.
                StartGrid();
            }
            catch (Exception E1)
            {
                // If any step fails, the Refresh button is disabled so ReportAsync can't run
                // against tables that may be missing or half-created.
                Refresh.IsEnabled = false;
                ExceptionMessage.ShowError(E1, this.Title);
            }
            finally
            {
                // Runs on both success and failure. Connection is still null if GetConnection
                // itself threw.
                ConnectionString.CloseConnection(Connection);
            }
        }

        #endregion Initialize

        #region Form

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }


        /// <summary>
        /// Both the title-bar close and the Exit button end here. Answering No leaves the window
        /// open and returns focus to the grid.
        /// </summary>
        public void ConfirmClosing()
        {
            MessageBoxResult Confirm = AlertBox.MessageBoxEx("Exit\n" + this.Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question, false);
            if (Confirm == MessageBoxResult.Yes)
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
            AgeGrid.Focus();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// The dialog gets the current Location preselected through R.ID and reports back through
        /// the same ReturnValue. A cancelled selection leaves Location and the label unchanged.
        /// </summary>
        private void GetLocation()
        {

            ReturnValue R = new();
            LocationSelection Select = new();
            R.ID = Location;
            Select.RetParams = R;
            Select.Owner = this;
            Select.ShowDialog();
            if (!R.Cancelled)
            {
                SetLocation(R);
            }
        }

        /// <summary>
        /// Only stores the choice and updates the label. The new location takes effect on the next
        /// Refresh, since ReportAsync reads Location when it runs.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Both items share Menu_Click and are told apart by Tag. Right-clicking ChangeLocation
        /// shows this menu, while a plain click goes through Change_Location.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter converter = new();
            ContextMenu Menu = new();
            MenuItem Option = new()
            {
                Header = "Select a Location",
                FontFamily = (FontFamily)converter.ConvertFromString(CommonProperties.FontFamily),
                Tag = "Select"
            };
            Option.Click += Menu_Click;
            Menu.Items.Add(Option);
            Option = new()
            {
                Header = "Select All Locations",
                FontFamily = (FontFamily)converter.ConvertFromString(CommonProperties.FontFamily),
                Tag = "All"
            };
            Option.Click += Menu_Click;
            Menu.Items.Add(Option);
            ChangeLocation.ContextMenu = Menu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            string Tag = (string)((MenuItem)sender).Tag;
            if (Tag == "Select")
            {
                GetLocation();
                return;
            }
            // Any tag other than Select is treated as the All option, and ID 0 makes ReportAsync
            // skip the LOCATION filter.
            ReturnValue R = new()
            {
                ID = 0,
                Name = "All"
            };
            SetLocation(R);
        }

        /// <summary>
        /// Disabling the whole window blocks a second Refresh or Break Up while an async run is in
        /// progress. StopWait must follow on every path, which the callers do in finally blocks.
        /// </summary>
        private void StartWait()
        {
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            this.IsEnabled = false;
        }

        private void StopWait()
        {
            Message.Visibility = Visibility.Collapsed;
            Wait.StopWait();
            this.IsEnabled = true;
        }

        #endregion Form

        #region Grid

        public void StartGrid()
        {
            DGridColumn Column;
            Column = new(DGridColumnType.TextBox, AgeGrid)
            {
                DataType = DGridDataType.String,
                Header = "Item",
                Footer = "",
                FieldName = "NAME"
            };
            // Settings.GoodsSort picks the sort column: N sorts by Item, C by Code, and any other
            // value marks neither.
            if (Settings.GoodsSort == "N")
                Column.IsSortColumn = true;
            Column.FillGrid = true;
            AgeGrid.Columns.Add(Column);
            Column = new(DGridColumnType.TextBox, AgeGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                Footer = "",
                FieldName = "UNIT"
            };
            AgeGrid.Columns.Add(Column);
            Column = new(DGridColumnType.TextBox, AgeGrid)
            {
                DataType = DGridDataType.String,
                Header = "Code",
                Footer = "",
                FieldName = "CODE"
            };
            if (Settings.GoodsSort == "C")
                Column.IsSortColumn = true;
            AgeGrid.Columns.Add(Column);
            Column = new(DGridColumnType.TextBox, AgeGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Op.Stock",
                ToolTip = "Quantity\nOpening Stock",
                Footer = "",
                FieldName = "OQUANTITY",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            AgeGrid.Columns.Add(Column);
            Column = new(DGridColumnType.TextBox, AgeGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Op.Value",
                ToolTip = "Value\nOpening Stock",
                Footer = "",
                FieldName = "OAMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            AgeGrid.Columns.Add(Column);
            Column = new(DGridColumnType.TextBox, AgeGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Cl.Stock",
                ToolTip = "Quantity\nClosing Stock",
                Footer = "",
                FieldName = "CQUANTITY",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            AgeGrid.Columns.Add(Column);
            Column = new(DGridColumnType.TextBox, AgeGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Cl.Value",
                ToolTip = "Value\nClosing Value",
                Footer = "",
                FieldName = "CAMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            AgeGrid.Columns.Add(Column);
            // This hidden GOODS column is what BreakUp reads to find the item's raw rows in
            // MainTable.
            Column = new(DGridColumnType.TextBox, AgeGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "GID",
                Footer = "",
                FieldName = "GOODS",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            AgeGrid.Columns.Add(Column);
            // ID is RepTable's identity column and serves as the grid's row key.
            Column = new(DGridColumnType.TextBox, AgeGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            AgeGrid.Columns.Add(Column);
            // The grid browses RepTable directly, so its rows only change when ReportAsync refills
            // the table and the grid is reset.
            AgeGrid.BrowseData = new SQLBrowse(AgeGrid, ConnectionString.Database, "ONEX." + RepTable, null, null);
            AgeGrid.GetRowColor = RowColor;
            AgeGrid.Start();
        }

        /// <summary>
        /// Called per cell. The closing quantity and value cells get the entity colour, and null
        /// for every other column means default colouring. The same GridRowColor object is returned
        /// each time, which is why IsItalic is reset on every call.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            DataRow Result = (DataRow)o;
            GridRowColor.IsItalic = false;
            if (column.FieldName == "CQUANTITY" || column.FieldName == "CAMOUNT")
            {
                GridRowColor.Foreground = AllColors.EntityNameColor;
                return GridRowColor;
            }
            return null;
        }

        #endregion Grid

        #region Actions

        /// <summary>
        /// The task is discarded, but ReportAsync catches its own exceptions and shows them, so
        /// errors still reach the user.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _ = ReportAsync();
        }

        /// <summary>
        /// All statements run on one connection because #RESULT is a local temp table that lives
        /// only for this session. The order matters: #RESULT is created, the procedure runs,
        /// MainTable is refilled from it, and RepTable and ColTable are then rebuilt from
        /// MainTable. Each table is emptied by a DELETE first so no rows from a previous run
        /// remain.
        /// </summary>
        public async Task<bool> ReportAsync()
        {
            bool Done = false;
            SqlConnection Connection = null;
            try
            {
                StartWait();
                // RDate is the chosen report date, used as @DATE for the procedure and for every date
                // comparison below.
                DateTime RDate = Date.Date.Value.Date.GetJustDate();
                // Created before the EXEC so the procedure can see it. The code reads #RESULT
                // straight after the call, relying on the procedure to have filled it.
                string Sql = "CREATE TABLE #RESULT (GOODS INT, INVENTORY INT, TRANS INT, DATE DATETIME, QUANTITY DECIMAL(18, 4), AMOUNT DECIMAL(18, 4), LQUANTITY DECIMAL(18, 4), " +
                    "LAMOUNT DECIMAL(18, 4), OQUANTITY DECIMAL(18, 4) DEFAULT 0, OAMOUNT DECIMAL(18, 4) DEFAULT 0); ";
                Connection = await ConnectionString.GetConnectionAsync();
                // A CommandTimeout of 0 means no time limit, and it carries over to every
                // statement reused on this command.
                SqlCommand Command = new(Sql, Connection)
                {
                    CommandTimeout = 0
                };
                await Command.ExecuteNonQueryAsync();
                Sql = "EXEC ONEX.STOCKAGE @OPERATOR, @SESSION, @LOCATION, @CATEGORY, @COMPANY, @START, @DATE; ";
                Command.CommandText = Sql;
                // A Location of 0 and category or manufacturer IDs of 0 are passed as they are;
                // this code doesn't interpret them.
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@LOCATION", Location);
                Command.Parameters.AddWithValue("@CATEGORY", Groups.ID);
                Command.Parameters.AddWithValue("@COMPANY", Company.ID);
                Command.Parameters.AddWithValue("@START", Settings.StartAllDate.Value.GetJustDate());
                Command.Parameters.AddWithValue("@DATE", RDate);
                await Command.ExecuteNonQueryAsync();
                // Parameters are cleared after each parameterised statement because the command
                // object is reused, so each statement carries only the parameters it names.
                Command.Parameters.Clear();
                Sql = "DELETE FROM ONEX." + MainTable;
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();
                Sql = "INSERT INTO ONEX." + MainTable + " (GOODS, INVENTORY, TRANS, DATE, QUANTITY, AMOUNT, LQUANTITY, LAMOUNT) " +
                    "SELECT GOODS, INVENTORY, TRANS, DATE, QUANTITY, AMOUNT, LQUANTITY, LAMOUNT FROM #RESULT;";
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();
                Sql = "DELETE FROM ONEX." + RepTable;
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();
                // LQUANTITY and LAMOUNT keep only rows dated on or before @DATE, while CQUANTITY
                // and CAMOUNT sum every row for the item. For example, an item with rows of 5 up
                // to the report date and 3 after it gets LQUANTITY 5 and CQUANTITY 8.
                Sql = "INSERT INTO ONEX." + RepTable + " (GOODS, LQUANTITY, LAMOUNT, CQUANTITY, CAMOUNT) " +
                    "SELECT GOODS, SUM(IIF(DATE <= @DATE, LQUANTITY, 0)), SUM(IIF(DATE <= @DATE, LAMOUNT, 0)), SUM(LQUANTITY), SUM(LAMOUNT) FROM ONEX." + MainTable + " GROUP BY GOODS; ";
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@DATE", RDate);
                await Command.ExecuteNonQueryAsync();
                Command.Parameters.Clear();

                // Opening figures come from ONEX.INVENTORY, not MainTable. OSTOCK is divided by
                // CONVERSION, with zero or negative CONVERSION treated as 1, so OSTOCK 24 gives 2
                // with CONVERSION 12 and 24 with CONVERSION 0. The inner join leaves items with no
                // INVENTORY row at their default 0.
                Sql = "UPDATE ONEX." + RepTable + " SET OQUANTITY = O.OQUANTITY, OAMOUNT = O.OAMOUNT FROM ONEX." + RepTable + " AS R " +
                    "INNER JOIN (SELECT GOODS, SUM(OSTOCK / IIF(CONVERSION > 0, CONVERSION, 1)) AS OQUANTITY, SUM(OVALUE) AS OAMOUNT FROM ONEX.INVENTORY" + (Location > 0 ? " WHERE LOCATION = " + Location.ToString() : "") + " GROUP BY GOODS) " +
                    "AS O ON R.GOODS = O.GOODS;";
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();
                // Because of the inner joins, an item missing from GOODS, or whose unit is missing
                // from UNIT, keeps a NULL name, code and unit.
                Sql = "UPDATE ONEX." + RepTable + " SET NAME = G.NAME, CODE = G.CODE, UNIT = U.UNIT FROM ONEX." + RepTable + " AS R " +
                    "INNER JOIN ONEX.GOODS AS G ON R.GOODS = G.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID;";
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();
                Sql = "DELETE FROM ONEX." + ColTable;
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();
                // Each band is half-open, measured back from @DATE, with the newer bound included
                // and the older excluded. With report date D, a row dated D-45 passes DATE <= D-30
                // and DATE > D-60, so it lands in Q60/A60. A row dated exactly D-30 also lands in
                // Q60, and anything at D-120 or earlier goes to QABOVE. Rows after @DATE fall in
                // no band but still count in CQUANTITY.
                Sql = "INSERT INTO ONEX." + ColTable + " (GOODS, Q30, A30, Q60, A60, Q90, A90, Q120, A120, QABOVE, AABOVE, CQUANTITY, CAMOUNT) SELECT GOODS, " +
                    "SUM(IIF(DATE <= @DATE AND DATE > DATEADD(DAY, -30, @DATE), LQUANTITY, 0)), " +
                    "SUM(IIF(DATE <= @DATE AND DATE > DATEADD(DAY, -30, @DATE), LAMOUNT, 0)), " +
                    "SUM(IIF(DATE <= DATEADD(DAY, -30, @DATE) AND DATE > DATEADD(DAY, -60, @DATE), LQUANTITY, 0)), " +
                    "SUM(IIF(DATE <= DATEADD(DAY, -30, @DATE) AND DATE > DATEADD(DAY, -60, @DATE), LAMOUNT, 0)), " +
                    "SUM(IIF(DATE <= DATEADD(DAY, -60, @DATE) AND DATE > DATEADD(DAY, -90, @DATE), LQUANTITY, 0)), " +
                    "SUM(IIF(DATE <= DATEADD(DAY, -60, @DATE) AND DATE > DATEADD(DAY, -90, @DATE), LAMOUNT, 0)), " +
                    "SUM(IIF(DATE <= DATEADD(DAY, -90, @DATE) AND DATE > DATEADD(DAY, -120, @DATE), LQUANTITY, 0)), " +
                    "SUM(IIF(DATE <= DATEADD(DAY, -90, @DATE) AND DATE > DATEADD(DAY, -120, @DATE), LAMOUNT, 0)), " +
                    "SUM(IIF(DATE <= DATEADD(DAY, -120, @DATE), LQUANTITY, 0)), " +
                    "SUM(IIF(DATE <= DATEADD(DAY, -120, @DATE), LAMOUNT, 0)), " +
                    "SUM(LQUANTITY), SUM(LAMOUNT) FROM ONEX." + MainTable + " GROUP BY GOODS; ";
                // Cleared again before adding @DATE so the parameter is declared only once for
                // this statement.
                Command.Parameters.Clear();
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@DATE", RDate);
                await Command.ExecuteNonQueryAsync();
                Command.Parameters.Clear();
                // Applies the same opening-stock and name fill as for RepTable, so both tables
                // carry matching item details.
                Sql = "UPDATE ONEX." + ColTable + " SET OQUANTITY = O.OQUANTITY, OAMOUNT = O.OAMOUNT FROM ONEX." + ColTable + " AS R " +
                    "INNER JOIN (SELECT GOODS, SUM(OSTOCK / IIF(CONVERSION > 0, CONVERSION, 1)) AS OQUANTITY, SUM(OVALUE) AS OAMOUNT FROM ONEX.INVENTORY" + (Location > 0 ? " WHERE LOCATION = " + Location.ToString() : "") + " GROUP BY GOODS) " +
                    "AS O ON R.GOODS = O.GOODS;";
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();
                Sql = "UPDATE ONEX." + ColTable + " SET NAME = G.NAME, CODE = G.CODE, UNIT = U.UNIT FROM ONEX." + ColTable + " AS R " +
                    "INNER JOIN ONEX.GOODS AS G ON R.GOODS = G.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID;";
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();
                ReportDate = RDate;
                Done = true;
            }
            catch (Exception E1)
            {
                Done = false;
                ExceptionMessage.ShowError(E1, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // The timestamp only advances on success, but the grid is reset and refreshed either
            // way so it shows whatever RepTable now holds.
            if (Done)
            {
                Updated.Text = Utility.GetUpdatedTime();
            }
            AgeGrid.Reset();
            AgeGrid.RefreshGrid();
            PushFocus();
            return Done;
        }

        /// <summary>
        /// Works from the grid's current row: it reads that row's GOODS, NAME and closing figures
        /// and loads the item's MainTable rows. It then sums LQUANTITY and LAMOUNT into eight age
        /// bands, laid out as fixed-width text on the Bill overlay. Nothing happens if the grid has
        /// no rows.
        /// </summary>
        public async Task<bool> BreakUp()
        {
            // rpad is the width of the band label column and lpad the width of each figure column.
            int rpad = 30, lpad = 15;
            decimal Quantity = 0, Amount = 0;
            bool Done = false;
            string subcaption = "";
            DateTime RDate = ReportDate;
            StringBuilder Text = new();
            SqlConnection Connection = null;
            if (AgeGrid.HasRows())
            {
                try
                {
                    StartWait();
                    int Goods = 0;
                    FieldValue F = AgeGrid.GetCurrentFieldValue("GOODS");
                    // A missing field throws, which jumps to the catch, shows the error and leaves
                    // the overlay hidden.
                    if (F.Present)
                    {
                        Goods = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = AgeGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                    {
                        subcaption = "Item : " + (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = AgeGrid.GetCurrentFieldValue("CQUANTITY");
                    decimal CLQuantity;
                    if (F.Present)
                    {
                        CLQuantity = (decimal)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = AgeGrid.GetCurrentFieldValue("CAMOUNT");
                    decimal CLAmount;
                    if (F.Present)
                    {
                        CLAmount = (decimal)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    subcaption += "\nPeriod : " + Settings.StartAllDate.Value.GetJustDate().ToString(Settings.Global.DateFormatString) + " To " + RDate.ToString(Settings.Global.DateFormatString);
                    subcaption += "\nLocation : " + LocationName.Text;
                    Connection = await ConnectionString.GetConnectionAsync();
                    // All of the item's rows are loaded, including any dated after the report
                    // date; the band loop below filters them by date.
                    DataTable Original = await AsyncSQL.GetTable(new SqlDataAdapter(new SqlCommand("SELECT * FROM ONEX." + MainTable + " WHERE GOODS = " + Goods.ToString(), Connection)
                    {
                        CommandTimeout = 0
                    }));
                    // Item2 is each band's older, excluded limit, and the newer limit is the
                    // previous band's Item2, starting from RDate. The last band reaches back 15000
                    // days, so rows older than that are counted in no band.
                    List<Tuple<string, DateTime>> CategoryList = new()
                    {
                        new Tuple<string, DateTime>("< 30 days", RDate.AddDays(-30)),
                        new Tuple<string, DateTime>("> 30 & < 60 days", RDate.AddDays(-60)),
                        new Tuple<string, DateTime>("> 60 & < 90 days", RDate.AddDays(-90)),
                        new Tuple<string, DateTime>("> 90 & < 6 months", RDate.AddDays(-180)),
                        new Tuple<string, DateTime>("> 6 months & < 1 year", RDate.AddDays(-365)),
                        new Tuple<string, DateTime>("> 1 year & < 2 years", RDate.AddDays(-730)),
                        new Tuple<string, DateTime>("> 2 years & < 3 years", RDate.AddDays(-1095)),
                        new Tuple<string, DateTime>("> 3 years", RDate.AddDays(-15000))
                    };
                    List<Tuple<string, decimal, decimal>> BreakUp = new();
                    // Walking the list in order makes the bands contiguous. With report date D,
                    // the first band is (D-30, D], the second (D-60, D-30], and so on down to
                    // (D-15000, D-1095]. A row dated exactly D-30 counts in the second band.
                    DateTime PreviousDate = RDate;
                    for (int index = 0; index < CategoryList.Count; index++)
                    {
                        Quantity = 0;
                        Amount = 0;
                        foreach (DataRow R in Original.Rows)
                        {
                            if ((DateTime)R["DATE"] <= PreviousDate && (DateTime)R["DATE"] > CategoryList[index].Item2)
                            {
                                Quantity += (decimal)R["LQUANTITY"];
                                Amount += (decimal)R["LAMOUNT"];
                            }
                        }
                        BreakUp.Add(new Tuple<string, decimal, decimal>(CategoryList[index].Item1, Quantity, Amount));
                        PreviousDate = CategoryList[index].Item2;
                    }
                    // The closing line takes CQUANTITY and CAMOUNT from the grid row, which sum
                    // every MainTable row for the item. It can therefore differ from the sum of
                    // the bands when rows fall after the report date.
                    BreakUp.Add(new Tuple<string, decimal, decimal>("Closing Stock", CLQuantity, CLAmount));
                    Text.AppendLine("Period".PadRight(rpad) + "Quantity".PadLeft(lpad) + "Amount".PadLeft(lpad));
                    foreach (Tuple<string, decimal, decimal> Line in BreakUp)
                    {
                        // Labels are padded with dots to 30 characters, and each figure is
                        // right-aligned in 15 using the global quantity and number formats.
                        Text.AppendLine(Line.Item1.PadRight(rpad, '.') + Line.Item2.ToString(Settings.Global.QuantityFormat).PadLeft(lpad) + Line.Item3.ToString(Settings.Global.NumberFormat).PadLeft(lpad));
                    }
                    Done = true;
                }
                catch (Exception E1)
                {
                    Done = false;
                    ExceptionMessage.ShowError(E1, "Aging Break Up");
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                    StopWait();
                    // The overlay is filled and shown only after StopWait, and only when every
                    // step succeeded.
                    if (Done)
                    {
                        Bill.SetCaption(this.Title);
                        Bill.SetSubCaption(subcaption);
                        Bill.SetText(Text.ToString());
                        Bill.Visibility = Visibility.Visible;
                    }
                }
            }
            PushFocus();
            return Done;
        }

        private void Get_BreakUp(object sender, RoutedEventArgs e)
        {
            _ = BreakUp();
        }

        /// <summary>
        /// Opens the band view on ColTable, which only holds data after a Refresh, along with the
        /// report date and StartAllDate. The header text describes the category, manufacturer and
        /// location as currently selected. Nothing opens when the grid is empty.
        /// </summary>
        private void Age_Wise(object sender, RoutedEventArgs e)
        {
            if (AgeGrid.HasRows())
            {
                string info = "Period : " + Settings.StartAllDate.Value.GetJustDate().ToString(Settings.Global.DateFormatString) + " To " + Date.Date.Value.Date.GetJustDate().ToString(Settings.Global.DateFormatString);
                info += "\nCategory : " + (Groups.ID > 0 ? Groups.EntityName : "All");
                info += "\n" + Settings.Global.Manufacturer + " : " + (Company.ID > 0 ? Company.EntityName : "All");
                info += "\nLocation : " + LocationName.Text;
                StockAgeCol Age = new()
                {
                    info = info,
                    table = ColTable,
                    rdate = Date.Date.Value.Date,
                    sdate = Settings.StartAllDate.Value,
                    Owner = this
                };
                Age.ShowDialog();
            }
            PushFocus();
        }

        #endregion Actions
    }
}

/*
 * Builds a stock-committed report in server-side work tables and shows it in a grid. On load the
 * window drops and recreates three work tables, then defines the grid columns over the main one.
 * Each Refresh empties and refills that table in a fixed order: items matching the filter, book
 * stock, sales-order sums via an intermediate table, online quantities, then total and available.
 * The Transactions button takes the selected row's item and batch, fills the second table with the
 * single order lines and opens a dialog over it. Location, the filter text and the table names are
 * shared fields, and Location 0 means all locations.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.SqlClient;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using Dorleno.Goods;
using Dorleno.Locations;
using Dorleno.PropertySystem;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for Committed.xaml
    /// </summary>
    public partial class Committed : Window
    {
        /// <summary>
        /// Location 0 stands for all locations, as set by the All menu item; a positive value
        /// restricts stock, sales-order sums and order lines to that location and also leaves the
        /// online column at 0.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Property filter text without its Properties wrapper, placed inside the HAVEPROPERTIES
        /// call in GetFilter; empty means no property condition.
        /// </summary>
        public string FilterProperties = "";
        /// <summary>
        /// Full XML returned by the property dialog, passed back on the next call so the dialog
        /// opens with the previous choices.
        /// </summary>
        public string InputXML = "";
        /// <summary>
        /// Main work table; every grid column reads from it and GetStockAsync rebuilds its rows on
        /// each refresh.
        /// </summary>
        public string TableName = Utility.GetReportTableName("I");
        /// <summary>
        /// Holds the single order lines for one item, filled by GetTransactionsAsync and read by
        /// the CommittedTrans dialog.
        /// </summary>
        public string TransTableName = Utility.GetReportTableName("T");
        /// <summary>
        /// Intermediate table of summed sales-order quantities per item, or per item and batch in
        /// batch mode, joined into the main table to set COMMITTED.
        /// </summary>
        public string TempTableName = Utility.GetReportTableName("M");

        public Committed()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The report date starts from the application's report date; the user can change it
            // before refreshing.
            Date.OriginalDate = Utility.GetReportDate();

            SqlConnection Connection = null;

            try
            {
                Warn.Text = "Stock committed online\n" +
                    "will be available only if Show Batches is\n" +
                    "not selected and Location is All";
                AddContextMenu();
                Connection = ConnectionString.GetConnection();

                // Each work table is dropped if present and created again, so its columns always
                // match the Build methods and no rows survive from earlier use; CommandTimeout 0
                // lets these and later statements run without a time limit.
                string SQL = "IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL " +
                    "DROP TABLE ONEX." + TableName + "; ";
                SqlCommand Command = new SqlCommand(SQL, Connection);
                Command.CommandTimeout = 0;
                Command.ExecuteNonQuery();
                Command.CommandText = BuildSQLTable(TableName);
                Command.ExecuteNonQuery();

                SQL = "IF OBJECT_ID('ONEX." + TransTableName + "','U') IS NOT NULL " +
                    "DROP TABLE ONEX." + TransTableName + "; ";
                Command.CommandText = SQL;
                Command.ExecuteNonQuery();
                Command.CommandText = BuildTransSQLTable(TransTableName);
                Command.ExecuteNonQuery();

                SQL = "IF OBJECT_ID('ONEX." + TempTableName + "','U') IS NOT NULL " +
                    "DROP TABLE ONEX." + TempTableName + "; ";
                Command.CommandText = SQL;
                Command.ExecuteNonQuery();
                Command.CommandText = BuildTempSQLTable(TempTableName);
                Command.ExecuteNonQuery();

                // The grid starts only after the main table exists, because its browser is bound
                // to that table; if any statement above throws, StartGrid is skipped and the error
                // is shown instead.
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            PushFocus();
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
        /// Asks before closing; answering No leaves the window open and returns focus to the grid.
        /// </summary>
        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit",
                MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
            {
                Close();
                return;
            }
            PushFocus();
        }

        public void PushFocus()
        {
            _ = COMGrid.Focus();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// Opens the location picker preset to the current Location; the picker writes its choice
        /// into the shared ReturnValue, and a cancelled dialog leaves Location and the label
        /// unchanged.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue RVal = new ReturnValue();
            LocationSelection Sel = new LocationSelection();
            RVal.ID = Location;
            Sel.RetParams = RVal;
            Sel.Owner = this;
            Sel.ShowDialog();
            if (!RVal.Cancelled)
            {
                SetLocation(RVal);
            }
        }

        /// <summary>
        /// Changes only the field and the label; the grid keeps its old rows until the next
        /// Refresh.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Builds the right-click menu for the location icon; both items share Menu_Click and are
        /// told apart by their Tag strings.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter f = new FontFamilyConverter();
            ContextMenu c = new ContextMenu();
            MenuItem m = new MenuItem();
            m.Header = "Select a Location";
            m.FontFamily = (FontFamily)f.ConvertFromString(CommonProperties.FontFamily);
            m.Tag = "Select";
            m.Click += Menu_Click;
            _ = c.Items.Add(m);
            m = new MenuItem();
            m.Header = "Select All Locations";
            m.FontFamily = (FontFamily)f.ConvertFromString(CommonProperties.FontFamily);
            m.Tag = "All";
            m.Click += Menu_Click;
            _ = c.Items.Add(m);
            ChangeLocation.ContextMenu = c;
            ChangeLocation.ToolTip = "Select Location.\n" +
                "To display a menu of options right click here.";
        }

        /// <summary>
        /// Tag Select opens the picker; any other tag, and only All is added, sets Location to 0
        /// with the name All.
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem M = (MenuItem)sender;
            if ((string)M.Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue RVal = new ReturnValue();
                RVal.ID = 0;
                RVal.Name = "All";
                SetLocation(RVal);
            }
        }

        private void Filter_Click(object sender, MouseButtonEventArgs e)
        {
            Filter.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opens the property dialog for items and stores its output twice: whole in InputXML for
        /// the next call, and with the Properties tags removed and trimmed in FilterProperties for
        /// GetFilter. If anything throws, both are cleared so no partial filter is applied.
        /// </summary>
        private void Filter_Goods(object sender, MouseButtonEventArgs e)
        {
            try
            {
                PropertyParams IOParams = new PropertyParams("Items", InputXML);
                GetProperty GetProperty = new GetProperty();
                GetProperty.IOParams = IOParams;
                GetProperty.Owner = this;
                GetProperty.ShowDialog();
                InputXML = IOParams.OutputXML;
                FilterProperties = IOParams.OutputXML;
                FilterProperties = FilterProperties.Replace("<Properties>", "");
                FilterProperties = FilterProperties.Replace("</Properties>", "");
                FilterProperties = FilterProperties.Trim();
            }
            catch (Exception ex)
            {
                InputXML = "";
                FilterProperties = "";
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }

        /// <summary>
        /// Joins up to three conditions on ONEX.GOODS with AND: the group, with its child groups
        /// when Sub Groups is checked, the property match, and the text from the goods filter
        /// panel. For example group 5 with Sub Groups gives (GOODSGROUP = 5 OR GOODSGROUP IN
        /// (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(5))). An empty result means GetStockAsync adds
        /// no WHERE clause.
        /// </summary>
        public string GetFilter()
        {
            string F = "";
            // A group ID of 0 or less adds no group condition.
            if (Groups.ID > 0)
            {
                F = "GOODSGROUP = " + Groups.ID.ToString();
                if (SubGroup.IsChecked == true)
                {
                    F = "(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                }
            }
            if (!string.IsNullOrEmpty(FilterProperties))
            {
                if (!string.IsNullOrEmpty(F))
                {
                    F += " AND ";
                }
             // Single quotes are doubled so the property text stays inside one SQL string literal.
             F = F + "ONEX.HAVEPROPERTIES('G', ID, '" + FilterProperties.Replace("'", "''") + "') = 'Y'";
            }
            string T = Filter.GetFilter();
            if (!string.IsNullOrEmpty(T))
            {
                if (!string.IsNullOrEmpty(F))
                {
                    F += " AND ";
                }
                F += T;
            }
            return F;
        }

        /// <summary>
        /// Main table layout: BATCH stays 0 and BNAME empty when batch mode is off, and the five
        /// quantity columns default to 0, so any step that does not touch a row leaves its figure
        /// at 0.
        /// </summary>
        public string BuildSQLTable(string TName)
        {
            string SQL = "CREATE TABLE ONEX." + TName + " (";
            SQL += "ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            SQL += "GOODS INT DEFAULT 0, GNAME VARCHAR(50) DEFAULT '', CODE VARCHAR(50) DEFAULT '', TYPE CHAR(1) DEFAULT 'G', BW CHAR(1) DEFAULT 'G', IW CHAR(1) DEFAULT 'G', ";
            SQL += "BATCH INT DEFAULT 0, BNAME VARCHAR(30) DEFAULT '', MAINTAX INT DEFAULT 0, UNIT VARCHAR(20) DEFAULT '', STOCK DECIMAL(18,4) DEFAULT 0, COMMITTED DECIMAL(18,4) DEFAULT 0, ONLINE DECIMAL(18,4) DEFAULT 0, TOTAL DECIMAL(18,4) DEFAULT 0, AVAILABLE DECIMAL(18,4) DEFAULT 0)";
            return SQL;
        }

        /// <summary>
        /// Layout for order lines; TYPE is 'S' for sales-order lines and 'O' for online lines as
        /// written by GetSql, and SORTCOL holds ONEX.GETDATESORT of the date.
        /// </summary>
        public string BuildTransSQLTable(string TName)
        {
            string SQL = "CREATE TABLE ONEX." + TName + " (";
            SQL += "ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            SQL += "TYPE CHAR(1) DEFAULT 'S', TRANS INT DEFAULT 0, DOCUMENT INT DEFAULT 0, DATE DATETIME, NUMBER VARCHAR(20) DEFAULT '', CUSTOMER VARCHAR(50) DEFAULT '', SALESMAN VARCHAR(50) DEFAULT '', QUANTITY DECIMAL(18,4) DEFAULT 0, SORTCOL VARCHAR(10) DEFAULT '')";
            return SQL;
        }

        /// <summary>
        /// One quantity per item, or per item and batch, produced just before the COMMITTED update.
        /// </summary>
        public string BuildTempSQLTable(string TName)
        {
            string SQL = "CREATE TABLE ONEX." + TName + " (";
            SQL += "ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            SQL += "GOODS INT DEFAULT 0, BATCH INT DEFAULT 0, QUANTITY DECIMAL(18,4) DEFAULT 0)";
            return SQL;
        }

        /// <summary>
        /// Shows the wait indicator and disables the whole window so no second refresh or
        /// transaction load can start while one runs; StopWait, called from finally blocks, undoes
        /// this.
        /// </summary>
        public void StartWait()
        {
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
        /// The task is not awaited; GetStockAsync shows its own errors and restores the window.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _ = GetStockAsync();
        }

        /// <summary>
        /// Runs the refill statements on one connection and command, each step relying on the ones
        /// before it. Returns true only when every statement succeeded; the grid is reset
        /// afterwards either way.
        /// </summary>
        public async Task<bool> GetStockAsync()
        {
            bool Ret = false;
            StartWait();
            SqlConnection Connection = null;

            try
            {
                // Batch mode is read once so every statement below agrees on whether rows are per
                // batch.
                bool IsBatch = (bool)Batch.IsChecked;
                // Only the date part is used; every date comparison below is against this value.
                DateTime RDate = DateExtension.GetJustDate(Date.Date.Value.Date);

                // Data load.
                Connection = await ConnectionString.GetConnectionAsync();
                // Empties the table so no rows from the previous refresh remain.
                string SQL = "DELETE FROM ONEX." + TableName;
                SqlCommand Command = new SqlCommand(SQL, Connection);
                Command.CommandTimeout = 0;
                _ = await Command.ExecuteNonQueryAsync();

                string FilterString = GetFilter();
                // Inserts one row per matching item, or per item and batch in batch mode; the
                // inner join with ONEX.BATCH drops items without batches in batch mode, and the
                // join with ONEX.UNIT drops items whose unit has no matching row.
                SQL = "INSERT INTO ONEX." + TableName + " (GOODS, GNAME, CODE, TYPE, BW, IW, " + (IsBatch ? "BATCH, BNAME, " : "") +
                    "MAINTAX, UNIT) SELECT G.ID, G.NAME, G.CODE, G.TYPE, G.BATCH, G.ITEM, " + (IsBatch ? "B.ID, B.NAME, " : "") +
                    "G.MAINTAX, U.UNIT FROM (SELECT * FROM ONEX.GOODS" + (!string.IsNullOrEmpty(FilterString) ? " WHERE " + FilterString : "") + ") AS G " +
                    (IsBatch ? "INNER JOIN ONEX.BATCH AS B ON B.GOODS = G.ID " : "") +
                    "INNER JOIN ONEX.UNIT AS U ON U.ID = G.UNIT";
                Command.CommandText = SQL;
                _ = await Command.ExecuteNonQueryAsync();
                // Stock comes from ONEX.GETSTOCK for each row's item and batch; outside batch mode
                // BATCH is 0 for every row.
                SQL = "UPDATE ONEX." + TableName + " SET STOCK = " +
                    "ONEX.GETSTOCK (GOODS, BATCH, @LOCATION, @DATE);";
                Command.CommandText = SQL;
                _ = Command.Parameters.AddWithValue("@LOCATION", Location);
                _ = Command.Parameters.AddWithValue("@DATE", RDate);
                _ = await Command.ExecuteNonQueryAsync();

                // Parameters are cleared because the next statement adds @DATE again, and a name
                // may be declared only once per command.
                Command.Parameters.Clear();
                SQL = "DELETE FROM ONEX." + TempTableName;
                Command.CommandText = SQL;
                _ = await Command.ExecuteNonQueryAsync();
                // Sums quantities of transactions with TYPE 'R' and DOCUMENT 16 up to the date,
                // dividing by CONVERSION when positive: 24 with conversion 12 counts as 2, while
                // conversion 0 leaves 24. Outside batch mode the batch is written as 0 to match
                // the main rows. Location is added as a condition only when positive, so 0 sums
                // all locations.
                SQL = "INSERT INTO ONEX." + TempTableName + " (GOODS, BATCH, QUANTITY) SELECT IV.GOODS, " + (IsBatch ? "IV.BATCH AS BATCH" : "0") + ", SUM(IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY)) AS QUANTITY " +
                    "FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID " +
                    "INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID WHERE T.TYPE = 'R' AND T.DOCUMENT = 16 AND T.DATE <= @DATE " +
                    (Location > 0 ? "AND IV.LOCATION = " + Location.ToString() + " " : "") + "GROUP BY IV.GOODS" + (IsBatch ? ", IV.BATCH" : "") + ";";
                Command.CommandText = SQL;
                _ = Command.Parameters.AddWithValue("@DATE", RDate);
                _ = await Command.ExecuteNonQueryAsync();

                Command.Parameters.Clear();
                // Rows without a match keep COMMITTED at its default 0. Outside batch mode the
                // join is on item alone, which works because the grouping leaves one intermediate
                // row per item.
                SQL = "UPDATE ONEX." + TableName + " SET COMMITTED = T.QUANTITY FROM " +
                    "ONEX." + TableName + " AS C INNER JOIN " +
                    "ONEX." + TempTableName + " AS T ON C.GOODS = T.GOODS" + (IsBatch ? " AND C.BATCH = T.BATCH" : "");
                Command.CommandText = SQL;
                _ = await Command.ExecuteNonQueryAsync();
                // Online quantities come from ONEX.GETCOMMITTEDONLINE only in this case, as the
                // Warn text tells the user; otherwise ONLINE stays 0.
                if (!IsBatch && Location == 0)
                {
                    Command.Parameters.Clear();
                    SQL = "UPDATE ONEX." + TableName + " SET ONLINE = " +
                       "ONEX.GETCOMMITTEDONLINE (GOODS, @DATE);";
                    Command.CommandText = SQL;
                    _ = Command.Parameters.AddWithValue("@DATE", RDate);
                    _ = await Command.ExecuteNonQueryAsync();
                }

                Command.Parameters.Clear();
                // Must follow both the COMMITTED and ONLINE steps. For example stock 10, ordered 3
                // and online 2 give total 5 and available 5; stock 1 with the same orders gives
                // available -4.
                SQL = "UPDATE ONEX." + TableName + " SET TOTAL = (COMMITTED + ONLINE);";
                Command.CommandText = SQL;
                _ = await Command.ExecuteNonQueryAsync();

                SQL = "UPDATE ONEX." + TableName + " SET AVAILABLE = (STOCK - TOTAL);";
                Command.CommandText = SQL;
                _ = await Command.ExecuteNonQueryAsync();

                // Remove unwanted data.
                SQL = "DELETE FROM ONEX." + TableName + " WHERE STOCK = 0 AND COMMITTED = 0 AND ONLINE = 0 AND TOTAL = 0 AND AVAILABLE = 0;";
                Command.CommandText = SQL;
                _ = await Command.ExecuteNonQueryAsync();

                Ret = true;
            }
            catch (Exception e)
            {
                Ret = false;
                ExceptionMessage.ShowError(e, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // Runs after the finally block whether or not the load succeeded, so the grid re-reads
            // whatever the table now holds and the time stamp is updated.
            COMGrid.Reset();
            Updated.Text = Utility.GetUpdatedTime();
            PushFocus();
            return Ret;
        }

        /// <summary>
        /// Defines the grid's columns over the main table and starts browsing it; called once from
        /// Window_Loaded after the table is created.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "GNAME";
            // The Name or Code column becomes the sort column according to Settings.GoodsSort, 'N'
            // or 'C'.
            if (Settings.GoodsSort == "N")
            {
                C.IsSortColumn = true;
            }
            C.FillGrid = true;
            COMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Code";
            C.Footer = "";
            C.FieldName = "CODE";
            if (Settings.GoodsSort == "C")
            {
                C.IsSortColumn = true;
            }
            COMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.IconBox, COMGrid);
            C.Header = "T";
            C.Footer = "";
            C.ToolTip = "Goods or Service";
            C.FieldName = "ICON";
            // Computed in SQL rather than read from a column, turning TYPE into the icon name
            // shown.
            C.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' " +
                "ELSE 'None' END AS ICON";
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            COMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, COMGrid);
            C.Header = "B";
            C.ToolTip = "Maintain " + Settings.BatchesCaption;
            C.Footer = "";
            C.FieldName = "BW";
            // Checked only for 'Y'; the table default 'G' shows as unchecked.
            C.GetBool = (string B) => B == "Y";
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            COMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, COMGrid);
            C.Header = "U";
            C.ToolTip = "Maintain Serial Numbers";
            C.Footer = "";
            C.FieldName = "IW";
            C.GetBool = (string B) => B == "Y";
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            COMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Batch";
            C.Footer = "";
            C.FieldName = "BNAME";
            COMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            C.DataType = DGridDataType.String;
            C.Header = Settings.Global.TaxSystem;
            C.Footer = "";
            C.FieldName = "TNAME";
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            // The tax name is looked up from MAINTAX by ONEX.GETGOODSMAINTAX when the grid reads
            // rows.
            C.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
            COMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Unit";
            C.Footer = "";
            C.FieldName = "UNIT";
            COMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Stock";
            C.ToolTip = "Book Balance";
            C.Footer = "";
            C.FieldName = "STOCK";
            C.FormatString = Settings.Global.QuantityFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Ordered";
            C.ToolTip = "Stock Committed\n[ Sales Order ]";
            C.Footer = "";
            C.FieldName = "COMMITTED";
            C.FormatString = Settings.Global.QuantityFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Online";
            C.ToolTip = "Stock Committed\n[ Online ]";
            C.Footer = "";
            C.FieldName = "ONLINE";
            C.FormatString = Settings.Global.QuantityFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Committed";
            C.ToolTip = "Total Committed";
            C.Footer = "";
            C.FieldName = "TOTAL";
            C.FormatString = Settings.Global.QuantityFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Available";
            C.ToolTip = "Stock\nafter Committments";
            C.Footer = "";
            C.FieldName = "AVAILABLE";
            C.FormatString = Settings.Global.QuantityFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMGrid.Columns.Add(C);

            // GOODS, BATCH and ID are hidden but must stay in the grid: Trans_Click reads GOODS
            // and BATCH from the current row, and ID is marked as the grid's primary key.
            C = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "GID";
            C.Footer = "";
            C.FieldName = "GOODS";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "BID";
            C.Footer = "";
            C.FieldName = "BATCH";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMGrid.Columns.Add(C);

            // Browses the main work table directly; what the grid shows changes only after
            // GetStockAsync refills it and Reset is called.
            COMGrid.BrowseData = new SQLBrowse(COMGrid, ConnectionString.Database,
            "ONEX." + TableName, null, null);
            COMGrid.Start();
        }

        /// <summary>
        /// Reads item ID, name, batch ID and batch name from the current row; any missing field
        /// aborts with a read error shown to the user. Batch is 0 outside batch mode, which GetSql
        /// treats as every batch.
        /// </summary>
        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            if (COMGrid.HasRows())
            {
                try
                {
                    int iGoods = 0, iBatch = 0;
                    string Caption = "";
                    FieldValue V = COMGrid.GetCurrentFieldValue("GOODS");
                    if (V.Present)
                    {
                        iGoods = (int)V.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    V = COMGrid.GetCurrentFieldValue("GNAME");
                    if (V.Present)
                    {
                        Caption = "Item : " + (string)V.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    V = COMGrid.GetCurrentFieldValue("BATCH");
                    if (V.Present)
                    {
                        iBatch = (int)V.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    V = COMGrid.GetCurrentFieldValue("BNAME");
                    if (V.Present)
                    {
                        // The batch line is added to the caption only when the row has a batch
                        // name.
                        Caption += !string.IsNullOrEmpty((string)V.Value) ? "\nBatch : " + (string)V.Value : "";
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // Rows without an item ID are skipped without a message.
                    if (iGoods > 0 && iBatch >= 0)
                    {
                        // Not awaited; GetTransactionsAsync handles its own errors and opens the
                        // dialog itself.
                        _ = GetTransactionsAsync(iGoods, iBatch, Caption);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }

        private string GetSql(bool IsBatch)
        {
            string SQL = "INSERT INTO ONEX." + TransTableName + " (TYPE, TRANS, DOCUMENT, DATE, NUMBER, CUSTOMER, SALESMAN, QUANTITY, SORTCOL) SELECT 'S' AS TYPE, T.ID, T.DOCUMENT, " +
                "T.DATE, T.NUMBER, ONEX.GETACCOUNT(T.ACCOUNT) AS CUSTOMER, " +
                "ONEX.GETENTITY('S', T.SALESMAN) AS SALESMAN, IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY) AS QUANTITY, " +
                "ONEX.GETDATESORT(T.DATE) AS SORTCOL FROM " +
                "ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN " +
                "ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID WHERE T.TYPE = 'R' AND T.DOCUMENT = 16 AND T.DATE <= @DATE AND " +
                "IV.GOODS = @GOODS AND IIF(@BATCH > 0, IIF(IV.BATCH = @BATCH, 'Y', 'N'), 'Y') = 'Y' AND IIF(@LOCATION > 0, IIF(IV.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y' ";
            if (!IsBatch && Location == 0)
            {
                SQL += " UNION ALL SELECT 'O' AS TYPE, 0 AS ID, 0 AS DOCUMENT, H.DATE, '' AS NUMBER, " +
                "ONEX.GETACCOUNT(IIF(H.USERTYPE = 'A', H.USERID, H.ACCOUNT)) AS CUSTOMER, " +
                "IIF(H.USERTYPE = 'S', ONEX.GETENTITY('S', H.USERID), '') AS SALESMAN, " +
                "D.QUANTITY, ONEX.GETDATESORT(H.DATE) AS SORTCOL FROM " +
                "ONEX.OHEAD AS H INNER JOIN ONEX.ODETAIL AS D ON D.OHEAD = H.ID WHERE H.DATE <= @DATE AND D.GOODS = @GOODS AND H.STATUS = 'C'; ";
            }
            return SQL;
        }

        /// <summary>
        /// Refills the transaction table for one item and batch, then shows it in the
        /// CommittedTrans dialog. The dialog opens only when the load succeeded, and only after
        /// StopWait has enabled the window again.
        /// </summary>
        public async Task<bool> GetTransactionsAsync(int Goods, int Batch, string Caption)
        {
            bool Ret = false;
            StartWait();
            SqlConnection Connection = null;

            try
            {
                // this is needed because the Batch parameter hides the checkbox field of the same
                // name.
                bool IsBatch = (bool)this.Batch.IsChecked;
                DateTime RDate = DateExtension.GetJustDate(Date.Date.Value.Date);
                // The caption gains the location and date used, each on its own line after the
                // item and batch lines.
                Caption += "\nLocation : " + LocationName.Text;
                Caption += "\nDate : " + RDate.ToString(Settings.Global.DateFormatString);

                // Data load.
                Connection = await ConnectionString.GetConnectionAsync();
                // The table is emptied first so only lines for this item remain.
                SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + TransTableName, Connection);
                Command.CommandTimeout = 0;
                _ = await Command.ExecuteNonQueryAsync();

                Command.CommandText = GetSql(IsBatch);
                _ = Command.Parameters.AddWithValue("@GOODS", Goods);
                _ = Command.Parameters.AddWithValue("@BATCH", Batch);
                _ = Command.Parameters.AddWithValue("@LOCATION", Location);
                _ = Command.Parameters.AddWithValue("@DATE", RDate);
                _ = await Command.ExecuteNonQueryAsync();
                Ret = true;
            }
            catch (Exception e)
            {
                Ret = false;
                ExceptionMessage.ShowError(e, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            if (Ret)
            {
                try
                {
                    // The dialog reads its rows from TransTableName; ShowDialog is modal, so no
                    // new load can refill the table while it is open.
                    CommittedTrans Com = new CommittedTrans();
                    Com.Caption.Text = Caption;
                    Com.TableName = TransTableName;
                    Com.Owner = this;
                    Com.ShowDialog();
                }
                catch (Exception e)
                {
                    Ret = false;
                    ExceptionMessage.ShowError(e, Title);
                }
            }

            PushFocus();
            return Ret;
        }
    }
}

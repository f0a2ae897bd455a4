/*
 * Builds a stock-commitment report: for each goods item, or each goods and batch pair, it shows
 * book stock at a chosen location and date, the quantity committed, the quantity committed online,
 * their total and what remains. On load it drops and recreates three work tables in the ONEX
 * schema and binds the grid to the report table. Refresh fills that table with a fixed sequence of
 * SQL statements, and each statement reads the columns the earlier ones wrote. The Location,
 * filter and table-name fields are shared by the refresh and by the per-row transaction view,
 * which fills the transaction table and opens it in a CommittedTrans dialog.
 */
using System;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows.Media;
using Dorleno.Goods;
using Dorleno.PropertySystem;
using Dorleno.Locations;

namespace Dorleno.OtherReports
{
    public partial class Committed : Window
    {

        /// <summary>
        /// Zero means all locations: the "All" menu item sets it, GetStockAsync then drops the
        /// location condition, and the ONLINE column and online order lines are filled only in this
        /// case.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Property filter XML with its outer Properties element removed, ready for
        /// ONEX.HAVEPROPERTIES; an empty string means no property condition.
        /// </summary>
        public string FilterProperties = "";
        /// <summary>
        /// Full XML from the last property dialog, passed back in so the dialog reopens with the
        /// previous selection.
        /// </summary>
        public string InputXML = "";
        /// <summary>
        /// The three work table names come from Utility.GetReportTableName with different letters
        /// and are joined into SQL text under the ONEX schema, never passed as parameters.
        /// </summary>
        public string TableName = Utility.GetReportTableName("I");
        public string TransTableName = Utility.GetReportTableName("T");
        public string TempTableName = Utility.GetReportTableName("M");

        public Committed()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // Sets the starting value of the date picker; GetStockAsync and GetTransactionsAsync
            // later read the date from this control.
            Date.OriginalDate = Utility.GetReportDate();

            SqlConnection Connection = null;

            try
            {

                Warn.Text = "Stock committed online\nwill be available only if Show Batches is\nnot selected and Location is All";
                AddContextMenu();
                Connection = ConnectionString.GetConnection();
                // Each table is dropped if it exists (OBJECT_ID with 'U' finds only user tables)
                // and then created again, so every load starts with the current column layout and
                // no rows from an earlier session.
                string sCommand = "IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ";
                SqlCommand Command = new(sCommand, Connection);
                // A timeout of zero lets each statement run without a time limit; the same command
                // object is reused for all six statements.
                Command.CommandTimeout = 0;
                Command.ExecuteNonQuery();
                Command.CommandText = BuildSQLTable(TableName);
                Command.ExecuteNonQuery();
                sCommand = "IF OBJECT_ID('ONEX." + TransTableName + "','U') IS NOT NULL DROP TABLE ONEX." + TransTableName + "; ";
                Command.CommandText = sCommand;
                Command.ExecuteNonQuery();
                Command.CommandText = BuildTransSQLTable(TransTableName);
                Command.ExecuteNonQuery();
                sCommand = "IF OBJECT_ID('ONEX." + TempTableName + "','U') IS NOT NULL DROP TABLE ONEX." + TempTableName + "; ";
                Command.CommandText = sCommand;
                Command.ExecuteNonQuery();
                Command.CommandText = BuildTempSQLTable(TempTableName);
                Command.ExecuteNonQuery();
                // Runs only after all three tables exist, because the grid's SQLBrowse reads the
                // report table.
                StartGrid();

            }
            catch (Exception Ex)
            {
                // Any failure is shown and the window stays open; the finally block still closes
                // the connection.
                ExceptionMessage.ShowError(Ex, Title);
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
        /// Closes only on Yes; otherwise keyboard focus goes back to the grid.
        /// </summary>
        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Close();
                return;
            }
            PushFocus();
        }

        public void PushFocus()
        {
            COMGrid.Focus();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// Passes the current Location as the starting ID; the dialog writes its choice back into
        /// the same ReturnValue, and nothing changes if it was cancelled.
        /// </summary>
        private void GetLocation()
        {

            ReturnValue Rec = new();
            LocationSelection Sel = new();
            Rec.ID = Location;
            Sel.RetParams = Rec;
            Sel.Owner = this;
            Sel.ShowDialog();
            if (!Rec.Cancelled)
            {
                SetLocation(Rec);
            }

        }

        /// <summary>
        /// Only stores the ID and shows the name; the report does not refresh, so a new location
        /// applies from the next Refresh.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Adds two menu items to the location control; Menu_Click tells them apart by their Tag
        /// strings. The font name setting is converted into a FontFamily for each item.
        /// </summary>
        private void AddContextMenu()
        {

            System.Windows.Media.FontFamilyConverter FC = new();
            ContextMenu CMenu = new();
            MenuItem ML = new();

            ML.Header = "Select a Location";
            ML.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            ML.Tag = "Select";
            ML.Click += Menu_Click;

            CMenu.Items.Add(ML);

            ML = new();
            ML.Header = "Select All Locations";
            ML.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            ML.Tag = "All";
            ML.Click += Menu_Click;

            CMenu.Items.Add(ML);

            ChangeLocation.ContextMenu = CMenu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";

        }

        /// <summary>
        /// The "Select" tag opens the location dialog; any other tag, which here means the "All"
        /// item, sets location 0 with the name "All".
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {

            if ((string)((FrameworkElement)sender).Tag == "Select")
            {
                GetLocation();
                return;
            }

            ReturnValue Rec = new();
            Rec.ID = 0;
            Rec.Name = "All";
            SetLocation(Rec);

        }

        private void Filter_Click(object sender, MouseButtonEventArgs e)
        {
            Filter.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opens the property dialog seeded with the previous XML, keeps its full output for next
        /// time, and strips the wrapping tags for the SQL filter, so
        /// "&lt;Properties&gt;X&lt;/Properties&gt;" becomes "X".
        /// </summary>
        private void Filter_Goods(object sender, MouseButtonEventArgs e)
        {

            try
            {

                PropertyParams Param = new("Items", InputXML);
                GetProperty Sel = new()
                {
                    IOParams = Param,
                    Owner = this
                };
                Sel.ShowDialog();
                InputXML = Param.OutputXML;
                FilterProperties = Param.OutputXML;
                FilterProperties = FilterProperties.Replace("<Properties>", "");
                FilterProperties = FilterProperties.Replace("</Properties>", "");
                FilterProperties = FilterProperties.Trim();

            }
            catch(Exception Ex)
            {
                // Clears both values on error so a half-read filter is never applied.
                InputXML = "";
                FilterProperties = "";
                ExceptionMessage.ShowError(Ex, Title);
            }

            PushFocus();

        }

        /// <summary>
        /// Builds the WHERE text for ONEX.GOODS from up to three parts joined with AND: group,
        /// properties and the filter panel. With group 5, Sub Group checked and no other parts, it
        /// returns "(GOODSGROUP = 5 OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(5)))".
        /// An empty result means no WHERE clause.
        /// </summary>
        public string GetFilter()
        {

            string Filter = "";

            // A group ID of zero or less adds no group condition.
            if (Groups.ID > 0)
            {
                Filter = "GOODSGROUP = " + Groups.ID.ToString();
                if (SubGroup.IsChecked.GetValueOrDefault())
                {
                    // The parentheses keep the OR from mixing with the AND conditions added after
                    // it.
                    Filter = "(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                }
            }

            if (!string.IsNullOrEmpty(FilterProperties))
            {
                if (!string.IsNullOrEmpty(Filter))
                {
                    Filter += " AND ";
                }
                // Single quotes are doubled so the property XML stays inside one SQL string
                // literal.
                Filter += "ONEX.HAVEPROPERTIES('G', ID, '" + FilterProperties.Replace("'", "''") + "') = 'Y'";
            }

            // "this.Filter" is the filter panel control; the bare name Filter here is the local
            // string.
            string FilterCondition = this.Filter.GetFilter();
            if (!string.IsNullOrEmpty(FilterCondition))
            {
                if (!string.IsNullOrEmpty(Filter))
                {
                    Filter += " AND ";
                }
                Filter += FilterCondition;
            }

            return Filter;

        }

        /// <summary>
        /// Every data column has a default, so rows inserted without batch data get BATCH 0 and an
        /// empty BNAME, and the totals arithmetic works on rows that never matched a committed
        /// quantity.
        /// </summary>
        public string BuildSQLTable(string TName)
        {
            return "CREATE TABLE ONEX." + TName + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, GOODS INT DEFAULT 0, GNAME VARCHAR(50) DEFAULT '', CODE VARCHAR(50) DEFAULT '', TYPE CHAR(1) DEFAULT 'G', BW CHAR(1) DEFAULT 'G', IW CHAR(1) DEFAULT 'G', BATCH INT DEFAULT 0, BNAME VARCHAR(30) DEFAULT '', MAINTAX INT DEFAULT 0, UNIT VARCHAR(20) DEFAULT '', STOCK DECIMAL(18,4) DEFAULT 0, COMMITTED DECIMAL(18,4) DEFAULT 0, ONLINE DECIMAL(18,4) DEFAULT 0, TOTAL DECIMAL(18,4) DEFAULT 0, AVAILABLE DECIMAL(18,4) DEFAULT 0)";
        }

        /// <summary>
        /// Holds the lines behind one report row: type 'S' rows come from transactions and type 'O'
        /// rows from online orders, as inserted by GetSql; SORTCOL is filled from ONEX.GETDATESORT.
        /// </summary>
        public string BuildTransSQLTable(string TName)
        {
            return "CREATE TABLE ONEX." + TName + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TYPE CHAR(1) DEFAULT 'S', TRANS INT DEFAULT 0, DOCUMENT INT DEFAULT 0, DATE DATETIME, NUMBER VARCHAR(20) DEFAULT '', CUSTOMER VARCHAR(50) DEFAULT '', SALESMAN VARCHAR(50) DEFAULT '', QUANTITY DECIMAL(18,4) DEFAULT 0, SORTCOL VARCHAR(10) DEFAULT '')";
        }

        /// <summary>
        /// Holds committed quantities grouped per goods and batch, which are then joined into the
        /// report table's COMMITTED column.
        /// </summary>
        public string BuildTempSQLTable(string TName)
        {
            return "CREATE TABLE ONEX." + TName + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, GOODS INT DEFAULT 0, BATCH INT DEFAULT 0, QUANTITY DECIMAL(18,4) DEFAULT 0)";
        }

        /// <summary>
        /// Disables the whole window and shows the wait message while SQL runs; the async methods
        /// call StopWait in finally, so the window is enabled again even after an error.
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
        /// The returned task is not awaited; GetStockAsync shows its own errors.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            GetStockAsync();
        }

        /// <summary>
        /// Rebuilds the report table in order: goods rows, stock, committed, online, total,
        /// available, then removes all-zero rows. It returns true only if every statement ran.
        /// </summary>
        public async Task<bool> GetStockAsync()
        {

            bool Success = false;
            StartWait();
            SqlConnection Connection = null;
         
            try
            {

                bool IsBatch = Batch.IsChecked.Value;
                DateTime RDate = Date.Date.Value.Date.GetJustDate();
                Connection = await ConnectionString.GetConnectionAsync();
                // Clears the previous results before the new rows are inserted.
                string sCommand = "DELETE FROM ONEX." + TableName;
                SqlCommand Command = new(sCommand, Connection);
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();
                string Filter = GetFilter();
                // In batch mode the inner join with ONEX.BATCH gives one row per goods and batch
                // and leaves out goods that have no batches. Otherwise BATCH keeps its default of
                // 0. The inner join with ONEX.UNIT also leaves out goods with no matching unit
                // row.
                sCommand = "INSERT INTO ONEX." + TableName + " (GOODS, GNAME, CODE, TYPE, BW, IW, " + (IsBatch ? "BATCH, BNAME, " : "") + "MAINTAX, UNIT) SELECT G.ID, G.NAME, G.CODE, G.TYPE, G.BATCH, G.ITEM, " + (IsBatch ? "B.ID, B.NAME, " : "") + "G.MAINTAX, U.UNIT FROM (SELECT * FROM ONEX.GOODS" + (!string.IsNullOrEmpty(Filter) ? " WHERE " + Filter : "") + ") AS G " + (IsBatch ? "INNER JOIN ONEX.BATCH AS B ON B.GOODS = G.ID " : "") + "INNER JOIN ONEX.UNIT AS U ON U.ID = G.UNIT";
                Command.CommandText = sCommand;
                await Command.ExecuteNonQueryAsync();
                // ONEX.GETSTOCK gets BATCH 0 for every row when batches are not shown.
                sCommand = "UPDATE ONEX." + TableName + " SET STOCK = ONEX.GETSTOCK (GOODS, BATCH, @LOCATION, @DATE);";
                Command.CommandText = sCommand;
                Command.Parameters.AddWithValue("@LOCATION", Location);
                Command.Parameters.AddWithValue("@DATE", RDate);
                await Command.ExecuteNonQueryAsync();
                // Clears the parameters because the same command is reused, and the next statement
                // adds @DATE again.
                Command.Parameters.Clear();
                sCommand = "DELETE FROM ONEX." + TempTableName;
                Command.CommandText = sCommand;
                await Command.ExecuteNonQueryAsync();
                // Sums the quantity of transactions with type 'R' and document 16 up to the report
                // date, divided by CONVERSION when it is positive; for example 24 with CONVERSION
                // 12 counts as 2. Without batches the batch is written as 0 to match the report
                // rows. The location is added as a literal number and only when it is above zero.
                sCommand = "INSERT INTO ONEX." + TempTableName + " (GOODS, BATCH, QUANTITY) SELECT IV.GOODS, " + (IsBatch ? "IV.BATCH AS BATCH" : "0") + ", SUM(IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY)) AS QUANTITY FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID WHERE T.TYPE = 'R' AND T.DOCUMENT = 16 AND T.DATE <= @DATE " + (Location > 0 ? "AND IV.LOCATION = " + Location.ToString() + " " : "") + "GROUP BY IV.GOODS" + (IsBatch ? ", IV.BATCH" : "") + ";";
                Command.CommandText = sCommand;
                Command.Parameters.AddWithValue("@DATE", RDate);
                await Command.ExecuteNonQueryAsync();
                Command.Parameters.Clear();
                // Goods with no row in the temp table keep COMMITTED at its default of 0; the
                // batch condition is added only in batch mode.
                sCommand = "UPDATE ONEX." + TableName + " SET COMMITTED = T.QUANTITY FROM ONEX." + TableName + " AS C INNER JOIN ONEX." + TempTableName + " AS T ON C.GOODS = T.GOODS" + (IsBatch ? " AND C.BATCH = T.BATCH" : "");
                Command.CommandText = sCommand;
                await Command.ExecuteNonQueryAsync();

                // This follows the warning text: online commitments are filled only for all
                // locations without batches, and otherwise ONLINE stays 0.
                if (!IsBatch && Location == 0)
                {
                    Command.Parameters.Clear();
                    sCommand = "UPDATE ONEX." + TableName + " SET ONLINE = ONEX.GETCOMMITTEDONLINE (GOODS, @DATE);";
                    Command.CommandText = sCommand;
                    Command.Parameters.AddWithValue("@DATE", RDate);
                    await Command.ExecuteNonQueryAsync();
                }

                Command.Parameters.Clear();
                // TOTAL must be set before AVAILABLE, which reads it; with STOCK 10, COMMITTED 3
                // and ONLINE 2, TOTAL is 5 and AVAILABLE is 5.
                sCommand = "UPDATE ONEX." + TableName + " SET TOTAL = (COMMITTED + ONLINE);";
                Command.CommandText = sCommand;
                await Command.ExecuteNonQueryAsync();
                sCommand = "UPDATE ONEX." + TableName + " SET AVAILABLE = (STOCK - TOTAL);";
                Command.CommandText = sCommand;
                await Command.ExecuteNonQueryAsync();
                // Removes goods that have nothing to show in any quantity column.
                sCommand = "DELETE FROM ONEX." + TableName + " WHERE STOCK = 0 AND COMMITTED = 0 AND ONLINE = 0 AND TOTAL = 0 AND AVAILABLE = 0;";
                Command.CommandText = sCommand;
                await Command.ExecuteNonQueryAsync();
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

            // Runs after the finally block, even on failure, so the grid re-reads whatever the
            // report table now holds.
            COMGrid.Reset();
            Updated.Text = Utility.GetUpdatedTime();
            PushFocus();

            return Success;

        }

        /// <summary>
        /// Adds grid columns in display order. Each FieldName matches a report table column or the
        /// alias of a Function expression computed in SQL. Settings.GoodsSort "N" sorts by name and
        /// "C" by code; any other value sets neither column.
        /// </summary>
        public void StartGrid()
        {


            DGridColumn Col = new(DGridColumnType.TextBox, COMGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "GNAME";
            if (Settings.GoodsSort == "N")
            {
                Col.IsSortColumn = true;
            }
            Col.FillGrid = true;
            COMGrid.Columns.Add(Col);

            Col = new(DGridColumnType.TextBox, COMGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Code";
            Col.Footer = "";
            Col.FieldName = "CODE";
            if (Settings.GoodsSort == "C")
            {
                Col.IsSortColumn = true;
            }
            COMGrid.Columns.Add(Col);

            Col = new(DGridColumnType.IconBox, COMGrid);
            Col.Header = "T";
            Col.Footer = "";
            Col.ToolTip = "Goods or Service";
            Col.FieldName = "ICON";
            // The Function expression turns TYPE into the name read by the icon column; any value
            // other than 'G' or 'S' gives 'None'.
            Col.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            COMGrid.Columns.Add(Col);

            Col = new(DGridColumnType.CheckBox, COMGrid);
            Col.Header = "B";
            Col.ToolTip = "Maintain " + Settings.BatchesCaption;
            Col.Footer = "";
            Col.FieldName = "BW";
            // BW and IW are copied from G.BATCH and G.ITEM; only "Y" shows as checked, and any
            // other value, including the table default 'G', shows unchecked.
            Col.GetBool = (b) => b switch
            {
                "Y" => true,
                _ => false,
            };
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            COMGrid.Columns.Add(Col);

            Col = new(DGridColumnType.CheckBox, COMGrid);
            Col.Header = "U";
            Col.ToolTip = "Maintain Serial Numbers";
            Col.Footer = "";
            Col.FieldName = "IW";
            Col.GetBool = (b) => b switch
            {
                "Y" => true,
                _ => false,
            };
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            COMGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Batch";
            Col.Footer = "";
            Col.FieldName = "BNAME";
            COMGrid.Columns.Add(Col);

            Col = new(DGridColumnType.TextBox, COMGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = Settings.Global.TaxSystem;
            Col.Footer = "";
            Col.FieldName = "TNAME";
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            // The tax name is computed per row in SQL from MAINTAX rather than stored in the
            // report table.
            Col.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
            COMGrid.Columns.Add(Col);

            Col = new(DGridColumnType.TextBox, COMGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Unit";
            Col.Footer = "";
            Col.FieldName = "UNIT";
            COMGrid.Columns.Add(Col);

            Col = new(DGridColumnType.TextBox, COMGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Stock";
            Col.ToolTip = "Book Balance";
            Col.Footer = "";
            Col.FieldName = "STOCK";
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMGrid.Columns.Add(Col);

            Col = new(DGridColumnType.TextBox, COMGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Ordered";
            Col.ToolTip = "Stock Committed\n[ Sales Order ]";
            Col.Footer = "";
            Col.FieldName = "COMMITTED";
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Online";
            Col.ToolTip = "Stock Committed\n[ Online ]";
            Col.Footer = "";
            Col.FieldName = "ONLINE";
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Committed";
            Col.ToolTip = "Total Committed";
            Col.Footer = "";
            Col.FieldName = "TOTAL";
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Available";
            Col.ToolTip = "Stock\nafter Committments";
            Col.Footer = "";
            Col.FieldName = "AVAILABLE";
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMGrid.Columns.Add(Col);

            // The hidden GOODS and BATCH columns let Trans_Click read the row's IDs; the hidden ID
            // column is the grid's primary key.
            Col = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "GID";
            Col.Footer = "";
            Col.FieldName = "GOODS";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "BID";
            Col.Footer = "";
            Col.FieldName = "BATCH";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, COMGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            COMGrid.Columns.Add(Col);

            // The grid reads the report table directly; GetStockAsync calls COMGrid.Reset after
            // changing it.
            COMGrid.BrowseData = new SQLBrowse(COMGrid, ConnectionString.Database, "ONEX." + TableName, null, null);

            COMGrid.Start();

        }

        /// <summary>
        /// Reads GOODS, GNAME, BATCH and BNAME from the current row; if any is missing it throws
        /// DataReadError, which is shown as an error. It loads transactions only for a positive
        /// goods ID.
        /// </summary>
        private void Trans_Click(object sender, RoutedEventArgs e)
        {

            if (COMGrid.HasRows())
            {

                try
                {

                    int Goods = 0, Batch = 0;
                    string Caption = "";

                    FieldValue FV = COMGrid.GetCurrentFieldValue("GOODS");
                    if (FV.Present)
                    {
                        Goods = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = COMGrid.GetCurrentFieldValue("GNAME");
                    if (FV.Present)
                    {
                        Caption = "Item : " + (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = COMGrid.GetCurrentFieldValue("BATCH");
                    if (FV.Present)
                    {
                        Batch = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = COMGrid.GetCurrentFieldValue("BNAME");
                    if (FV.Present)
                    {
                        // Adds the batch line only when BNAME is not empty, which happens only for
                        // rows from a batch refresh.
                        Caption += !string.IsNullOrEmpty((string)(FV.Value)) ? "\nBatch : " + (string)(FV.Value) : "";
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    if (Goods > 0 && Batch >= 0)
                    {
                        // Not awaited; GetTransactionsAsync shows its own errors and opens the
                        // dialog.
                        GetTransactionsAsync(Goods, Batch, Caption);
                    }

                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }

            }

            PushFocus();
        }

        private string GetSql(bool IsBatch)
        {

            string Sql = "INSERT INTO ONEX." + TransTableName + " (TYPE, TRANS, DOCUMENT, DATE, NUMBER, CUSTOMER, SALESMAN, QUANTITY, SORTCOL) " +
                          "SELECT 'S' AS TYPE, T.ID, T.DOCUMENT, T.DATE, T.NUMBER, ONEX.GETACCOUNT(T.ACCOUNT) AS CUSTOMER, ONEX.GETENTITY('S', T.SALESMAN) AS SALESMAN, IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY) AS QUANTITY, ONEX.GETDATESORT(T.DATE) AS SORTCOL " +
                          "FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID " +
                          "WHERE T.TYPE = 'R' AND T.DOCUMENT = 16 AND T.DATE <= @DATE AND IV.GOODS = @GOODS AND IIF(@BATCH > 0, IIF(IV.BATCH = @BATCH, 'Y', 'N'), 'Y') = 'Y' AND IIF(@LOCATION > 0, IIF(IV.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y' ";

            // Online order lines are added under the same condition that fills the ONLINE column.
            // They get TYPE 'O' and zero TRANS and DOCUMENT, and only headers with STATUS 'C'
            // count. The customer is the USERID when USERTYPE is 'A' and ACCOUNT otherwise, and
            // the salesman is filled only when USERTYPE is 'S'.
            if (!IsBatch && Location == 0)
            {

                Sql += " UNION ALL " +
                       "SELECT 'O' AS TYPE, 0 AS ID, 0 AS DOCUMENT, H.DATE, '' AS NUMBER, ONEX.GETACCOUNT(IIF(H.USERTYPE = 'A', H.USERID, H.ACCOUNT)) AS CUSTOMER, IIF(H.USERTYPE = 'S', ONEX.GETENTITY('S', H.USERID), '') AS SALESMAN, D.QUANTITY, ONEX.GETDATESORT(H.DATE) AS SORTCOL " +
                       "FROM ONEX.OHEAD AS H INNER JOIN ONEX.ODETAIL AS D ON D.OHEAD = H.ID WHERE H.DATE <= @DATE AND D.GOODS = @GOODS AND H.STATUS = 'C'; ";

            }

            return Sql;

        }

        /// <summary>
        /// Adds the location and date to the caption, then clears and refills the transaction table
        /// for one goods and batch. Only if that succeeds does it open the dialog, and it returns
        /// false if either step fails.
        /// </summary>
        public async Task<bool> GetTransactionsAsync(int Goods, int Batch, string Caption)
        {

            bool Success = false;

            StartWait();
            SqlConnection Connection = null;

            try
            {

                bool IsBatch = this.Batch.IsChecked.Value;
                DateTime RDate = Date.Date.Value.Date.GetJustDate();
                Caption += "\nLocation : " + LocationName.Text;
                Caption += "\nDate : " + RDate.ToString(Settings.Global.DateFormatString);
                Connection = await ConnectionString.GetConnectionAsync();
                string sCommand = "DELETE FROM ONEX." + TransTableName;
                SqlCommand Command = new(sCommand, Connection);
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();
                sCommand = GetSql(IsBatch);
                Command.CommandText = sCommand;
                // All four parameters are added once, because GetSql's text uses @GOODS, @BATCH,
                // @LOCATION and @DATE in both halves of the UNION.
                Command.Parameters.AddWithValue("@GOODS", Goods);
                Command.Parameters.AddWithValue("@BATCH", Batch);
                Command.Parameters.AddWithValue("@LOCATION", Location);
                Command.Parameters.AddWithValue("@DATE", RDate);
                await Command.ExecuteNonQueryAsync();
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

            if (Success)
            {
                try
                {
                    // The dialog gets the transaction table name so it reads the rows just
                    // inserted.
                    CommittedTrans Sel = new()
                    {
                        Caption = {Text = Caption}, TableName = TransTableName, Owner = this
                    };
                    Sel.ShowDialog();
                }
                catch (Exception Ex)
                {
                    Success = false;
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }

            PushFocus();

            return Success;

        }

    }

}

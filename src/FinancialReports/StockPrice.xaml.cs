/*
 * Builds a per-product stock valuation in a scratch SQL Server table and shows it in a grid with
 * column totals in the footers. On load the window drops and recreates the table named by
 * TableName, defines grid columns bound to its fields, and then starts StockValueAsync. That
 * method empties the table and refills it from the stock list named in StockParams, joined to
 * inventory, batch and goods rows, then sums the money columns into the footers. Location, set
 * through the location dialog or the context menu, narrows the refill to one location; it only
 * takes effect on the next Refresh. The opener must set StockParams before the window loads.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using Dorleno.Locations;

namespace Dorleno.FinancialReports
{
    /// <summary>
    /// Interaction logic for StockPrice.xaml
    /// </summary>
    public partial class StockPrice : Window
    {
        /// <summary>
        /// Location ID used to filter the refill query. The WHERE clause is added only when the
        /// value is above zero, so 0 (set by "Select All Locations") covers every location. It is
        /// read only when StockValueAsync builds its SQL.
        /// </summary>
        public int Location;
        /// <summary>
        /// Scratch table name under the ONEX schema, fetched once per window instance with the "SP"
        /// key. Every statement here concatenates it into the SQL text.
        /// </summary>
        public string TableName = Utility.GetReportTableName("SP");
        /// <summary>
        /// Supplied by the opening window: Date is the report date, and StockList names the table
        /// of per-inventory quantities and values read by the refill query. Window_Loaded
        /// dereferences it, so a null value fails there and the error is shown.
        /// </summary>
        public InventoryParams StockParams;

        public StockPrice()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Setup uses its own synchronous connection, which is closed in finally before the
        /// asynchronous refill opens another. The refill is started even when setup threw, and any
        /// exception it meets is caught and shown by its own handler.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;
            try
            {
                AddContextMenu();

                Date.Date = StockParams.Date;
                this.SetTableSubCaption("Report Date : " + StockParams.Date.Date.ToLongDateString());
                Connection = ConnectionString.GetConnection();
                // OBJECT_ID with 'U' matches only a user table of that name. Dropping it first
                // lets the CREATE TABLE below succeed when a previous run left the table behind,
                // and it also starts the report from an empty table.
                SqlCommand Command = new("IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ", Connection);
                Command.ExecuteNonQuery();

                Command.CommandText = BuildSQLTable();
                Command.ExecuteNonQuery();

                // Columns are defined only after the table exists, because the grid's browse
                // source reads from it.
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            // The task is discarded so the Loaded handler returns without waiting, and its
            // true/false result is not used.
            _ = StockValueAsync();
        }

        private void PushFocus()
        {
            SPGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// The current Location goes in through R.ID so the dialog can start from it. The dialog
        /// writes its choice back into the same R object, and Cancelled decides whether to apply
        /// it.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue R = new();
            LocationSelection SelectList = new();

            R.ID = Location;
            SelectList.RetParams = R;
            SelectList.Owner = this;
            SelectList.ShowDialog();
            if (!R.Cancelled)
            {
                SetLocation(R);
            }
        }

        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;

            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Both menu items share Menu_Click and are told apart only by their Tag strings.
        /// </summary>
        private void AddContextMenu()
        {
            ContextMenu VoucherMenu = new();

            FontFamilyConverter FC = new();

            MenuItem Menu = new();
            Menu.Header = "Select a Location";
            Menu.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            Menu.Tag = "Select";
            Menu.Click += Menu_Click;
            VoucherMenu.Items.Add(Menu);

            Menu = new MenuItem();
            Menu.Header = "Select All Locations";
            Menu.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            Menu.Tag = "All";
            Menu.Click += Menu_Click;
            VoucherMenu.Items.Add(Menu);

            ChangeLocation.ContextMenu = VoucherMenu;
            ChangeLocation.ToolTip = "Select Location." + "\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any tag other than "Select" falls through to the all-locations case below.
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
                return;
            }
            
            // ID 0 switches off the location filter in the refill query, because that filter is
            // added only for IDs above zero.
            ReturnValue R = new()
            {
                ID = 0,
                Name = "All"
            };
            SetLocation(R);
        }

        /// <summary>
        /// Column names must match the INSERT column list in StockValueAsync and each grid column's
        /// FieldName, so renaming one means changing all three. After the refill, PRATE through
        /// COST hold quantity times rate summed per product, not unit rates. The identity ID is the
        /// grid's hidden primary key.
        /// </summary>
        public string BuildSQLTable()
        {
            return "CREATE TABLE ONEX." + TableName + " (" +
                   "ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "GOODS INT DEFAULT 0, " +
                   "NAME VARCHAR(50) DEFAULT '', " +
                   "CODE VARCHAR(50) DEFAULT '', " +
                   "UNIT VARCHAR(20) DEFAULT '', " +
                   "STOCK DECIMAL(18,4) DEFAULT 0, " +
                   "VALUE DECIMAL(18,4) DEFAULT 0, " +
                   "PRATE DECIMAL(18,4) DEFAULT 0, " +
                   "SRATEA DECIMAL(18,4) DEFAULT 0, " +
                   "SRATEB DECIMAL(18,4) DEFAULT 0, " +
                   "SRATEC DECIMAL(18,4) DEFAULT 0, " +
                   "SRATED DECIMAL(18,4) DEFAULT 0, " +
                   "MRP DECIMAL(18,4) DEFAULT 0, " +
                   "COST DECIMAL(18,4) DEFAULT 0" +
                   ");";
        }

        /// <summary>
        /// Columns are added in display order. Name fills the remaining width and is the sort
        /// column. The decimal columns take their formats from global settings, quantity format for
        /// Stock and number format for the money columns.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col = new(DGridColumnType.TextBox, SPGrid);

            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.FillGrid = true;
            Col.IsSortColumn = true;
            SPGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SPGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Code";
            Col.Footer = "";
            Col.FieldName = "CODE";
            SPGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SPGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Unit";
            Col.Footer = "";
            Col.FieldName = "UNIT";
            SPGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SPGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Stock";
            Col.ToolTip = "";
            Col.Footer = "";
            Col.FieldName = "STOCK";
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            SPGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SPGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Value";
            Col.ToolTip = "Valuation Method";
            Col.Footer = "";
            Col.FieldName = "VALUE";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            SPGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SPGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Purchase";
            Col.ToolTip = "";
            Col.Footer = "";
            Col.FieldName = "PRATE";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            SPGrid.Columns.Add(Col);

            // The four sale-rate columns take their headers from the configured selling-rate names
            // rather than fixed text.
            Col = new DGridColumn(DGridColumnType.TextBox, SPGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = Settings.SellingRates.SaleRateA;
            Col.ToolTip = "";
            Col.Footer = "";
            Col.FieldName = "SRATEA";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            SPGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SPGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = Settings.SellingRates.SaleRateB;
            Col.ToolTip = "";
            Col.Footer = "";
            Col.FieldName = "SRATEB";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            SPGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SPGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = Settings.SellingRates.SaleRateC;
            Col.ToolTip = "";
            Col.Footer = "";
            Col.FieldName = "SRATEC";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            SPGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SPGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = Settings.SellingRates.SaleRateD;
            Col.ToolTip = "";
            Col.Footer = "";
            Col.FieldName = "SRATED";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            SPGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SPGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "M.R.P.";
            Col.ToolTip = "";
            Col.Footer = "";
            Col.FieldName = "MRP";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            SPGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SPGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Cost";
            Col.ToolTip = "";
            Col.Footer = "";
            Col.FieldName = "COST";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            SPGrid.Columns.Add(Col);

            // Hidden ID column marked as primary key, bound to the table's identity column so each
            // row has a unique key.
            Col = new(DGridColumnType.TextBox, SPGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.Hidden = true;
            Col.IsPrimaryKey = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            SPGrid.Columns.Add(Col);

            // The grid browses the scratch table directly, so SPGrid.Reset after each refill shows
            // the new rows.
            SPGrid.BrowseData = new SQLBrowse(SPGrid, ConnectionString.Database, "ONEX." + TableName, null, null);
            SPGrid.Start();
        }

        /// <summary>
        /// Returns true when the table was refilled and the totals read, or false after showing an
        /// error. The wait icon, connection cleanup and footer resets all sit inside try/finally,
        /// so a failed run still hides the wait panel. The grid is reset and refocused afterwards
        /// whether or not the run succeeded.
        /// </summary>
        public async Task<bool> StockValueAsync()
        {
            bool Done = false;
            string SQL;
            SqlConnection Connection = null;
            DataTable DT;

            WaitPanel.Visibility = Visibility.Visible;
            Wait.StartWait();
            try
            {
                // Footers are zeroed first, so a failed or empty run shows zero rather than the
                // previous totals.
                SPGrid.GetColumn("VALUE").Footer = 0.ToString(Settings.Global.NumberFormat);
                SPGrid.GetColumn("PRATE").Footer = 0.ToString(Settings.Global.NumberFormat);
                SPGrid.GetColumn("SRATEA").Footer = 0.ToString(Settings.Global.NumberFormat);
                SPGrid.GetColumn("SRATEB").Footer = 0.ToString(Settings.Global.NumberFormat);
                SPGrid.GetColumn("SRATEC").Footer = 0.ToString(Settings.Global.NumberFormat);
                SPGrid.GetColumn("SRATED").Footer = 0.ToString(Settings.Global.NumberFormat);
                SPGrid.GetColumn("COST").Footer = 0.ToString(Settings.Global.NumberFormat);
                SPGrid.GetColumn("MRP").Footer = 0.ToString(Settings.Global.NumberFormat);

                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new("DELETE FROM ONEX." + TableName + ";", Connection);
                // A CommandTimeout of 0 lets the command wait without limit. The same command
                // object is reused for the INSERT and the totals query, so the setting covers
                // both.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                // The innermost query converts each stock-list quantity: CSTOCK 24 with CONVERSION
                // 12 gives 2, and a zero CONVERSION keeps CSTOCK so the query never divides by
                // zero. Each inventory row's quantity is multiplied by its batch's rates and
                // summed per goods, so 2 units at 50 plus 3 at 55 give PRATE 265. The location
                // filter acts on inventory rows before grouping. Inner joins leave out goods with
                // no stock-list rows. In SQL Server, ORDER BY in an INSERT...SELECT fixes the
                // order of identity values, so IDs follow product name.
                SQL = "INSERT INTO ONEX." + TableName + " (GOODS, NAME, CODE, UNIT, STOCK, VALUE, PRATE, SRATEA, SRATEB, SRATEC, SRATED, COST, MRP) " +
                      "SELECT G.ID, G.NAME, G.CODE, ONEX.GETUNIT(G.UNIT, 'U') AS UNIT, S.STOCK, S.VALUE, S.PRATE, S.SRATEA, S.SRATEB, S.SRATEC, S.SRATED, S.COST, S.MRP " +
                      "FROM (SELECT I.GOODS AS GOODS, SUM(IV.STOCK) AS STOCK, SUM(IV.VALUE) AS VALUE, SUM(IV.STOCK * B.PRATE) AS PRATE, SUM(IV.STOCK * B.SRATEA) AS SRATEA, SUM(IV.STOCK * B.SRATEB) AS SRATEB, " +
                      "SUM(IV.STOCK * B.SRATEC) AS SRATEC, SUM(IV.STOCK * B.SRATED) AS SRATED, SUM(IV.STOCK * B.COSTRATE) AS COST, SUM(IV.STOCK * B.MRP) AS MRP " +
                      "FROM (SELECT INVENTORY, CASE WHEN CONVERSION != 0 THEN CSTOCK / CONVERSION ELSE CSTOCK END AS STOCK, CVALUE AS VALUE FROM ONEX." + StockParams.StockList + ") AS IV " +
                      "INNER JOIN ONEX.INVENTORY AS I ON IV.INVENTORY = I.ID INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID" + (Location > 0 ? " WHERE I.LOCATION = " + Location : "") + " GROUP BY I.GOODS) AS S " +
                      "INNER JOIN ONEX.GOODS AS G ON S.GOODS = G.ID ORDER BY G.NAME;";
                Command.CommandText = SQL;
                await Command.ExecuteNonQueryAsync();

                // On an empty table SUM returns a single row of NULLs. The DBNull check on VALUE
                // then leaves the zeroed footers in place.
                Command.CommandText = "SELECT SUM(VALUE) AS VALUE, SUM(PRATE) AS PRATE, SUM(SRATEA) AS SRATEA, SUM(SRATEB) AS SRATEB, SUM(SRATEC) AS SRATEC, SUM(SRATED) AS SRATED, SUM(COST) AS COST, SUM(MRP) AS MRP FROM ONEX." + TableName + ";";
                DT = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                if (DT.Rows.Count == 1 && DT.Rows[0]["VALUE"] != DBNull.Value)
                {
                    DataRow DR = DT.Rows[0];
                    SPGrid.GetColumn("VALUE").Footer = ((decimal)DR["VALUE"]).ToString(Settings.Global.NumberFormat);
                    SPGrid.GetColumn("PRATE").Footer = ((decimal)DR["PRATE"]).ToString(Settings.Global.NumberFormat);
                    SPGrid.GetColumn("SRATEA").Footer = ((decimal)DR["SRATEA"]).ToString(Settings.Global.NumberFormat);
                    SPGrid.GetColumn("SRATEB").Footer = ((decimal)DR["SRATEB"]).ToString(Settings.Global.NumberFormat);
                    SPGrid.GetColumn("SRATEC").Footer = ((decimal)DR["SRATEC"]).ToString(Settings.Global.NumberFormat);
                    SPGrid.GetColumn("SRATED").Footer = ((decimal)DR["SRATED"]).ToString(Settings.Global.NumberFormat);
                    SPGrid.GetColumn("COST").Footer = ((decimal)DR["COST"]).ToString(Settings.Global.NumberFormat);
                    SPGrid.GetColumn("MRP").Footer = ((decimal)DR["MRP"]).ToString(Settings.Global.NumberFormat);
                }

                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);

                Wait.StopWait();
                WaitPanel.Visibility = Visibility.Hidden;
            }

            // Runs after finally on both success and failure, so the grid always reloads from
            // whatever the table now holds.
            SPGrid.Reset();
            PushFocus();
            return Done;
        }

        /// <summary>
        /// Re-runs the refill with the current Location and date, which is how a location change
        /// reaches the grid.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _ = StockValueAsync();
        }
    }
}

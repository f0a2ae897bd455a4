/*
 * Lists batch-tracked goods with their stock, a chosen rate, the stock value and the latest
 * qualifying purchase behind each batch, for one location or all of them. On load the window sets
 * the date range, adds the location context menu, creates the DataTable T and binds the grid
 * columns to it. BuildTable must run before StartGrid, because the grid's BrowseTable is handed T.
 * Refresh calls BuildReportAsync, which builds one multi-statement SQL batch from the Rate,
 * Expiry, Company, Account and Location choices. It then refills T and writes the AMOUNT total
 * into the footer, with StartWait and StopWait disabling the window around the query.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Data;
using Microsoft.Data.SqlClient;
using Dorleno.Locations;

namespace Dorleno.OtherReports
{
    public partial class ExpBatches : Window
    {
        /// <summary>
        /// Zero is the value set by Select All Locations; with it the purchase query drops its
        /// location filter, while 0 is still passed to GETGOODSCBAL.
        /// </summary>
        private int Location = Settings.Location;
        /// <summary>
        /// Created once by BuildTable and shared with the grid's BrowseTable; BuildReportAsync
        /// clears and refills it in place, so the grid keeps showing the same table object.
        /// </summary>
        private DataTable T;

        public ExpBatches()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The context menu is attached to ChangeLocation, so hiding it also removes the
                // Select All Locations option.
                if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
                    ChangeLocation.Visibility = Visibility.Collapsed;

                // These wide bounds let the date picker accept almost any report date.
                Date.StartDate = new DateTime(2000, 01, 01);
                Date.EndDate = new DateTime(2100, 12, 31);
                AddContextMenu();
                // The table must exist before StartGrid wraps it in a BrowseTable.
                BuildTable();
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        public void WindowClose()
        {
            // Any answer other than Yes keeps the window open and returns focus to the grid.
            if (AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                Close();
            else
                PushFocus();
        }

        private void PushFocus()
        {
            ExpBatchesGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            WindowClose();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            WindowClose();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        private void GetLocation()
        {
            ReturnValue RV = new ReturnValue();
            LocationSelection View = new LocationSelection();

            // The current location goes in through RV, and the dialog writes its choice back into
            // the same object, which is read after ShowDialog returns.
            RV.ID = Location;
            View.RetParams = RV;
            View.Owner = this;
            View.ShowDialog();

            if (!RV.Cancelled)
                SetLocation(RV);
        }

        public void SetLocation(ReturnValue R)
        {
            // Only the field and the label change here; the report is not rerun until Refresh is
            // clicked.
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        private void AddContextMenu()
        {
            FontFamilyConverter converter = new FontFamilyConverter();
            ContextMenu LocContext = new ContextMenu();
            MenuItem Item = new MenuItem();

            Item.Header = "Select a Location";
            Item.FontFamily = (FontFamily)converter.ConvertFromString(CommonProperties.FontFamily);
            Item.Tag = "Select";
            Item.Click += new RoutedEventHandler(Menu_Click);
            LocContext.Items.Add(Item);

            Item = new MenuItem();
            Item.Header = "Select All Locations";
            Item.FontFamily = (FontFamily)converter.ConvertFromString(CommonProperties.FontFamily);
            Item.Tag = "All";
            Item.Click += new RoutedEventHandler(Menu_Click);
            LocContext.Items.Add(Item);

            ChangeLocation.ContextMenu = LocContext;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // The Tag set in AddContextMenu tells the two items apart; anything other than
            // "Select" is treated as All.
            if ((string)((MenuItem)sender).Tag == "Select")
                GetLocation();
            else
            {
                ReturnValue RV = new ReturnValue();
                // ID 0 is the all-locations value that ReportSQL checks with Location > 0.
                RV.ID = 0;
                RV.Name = "All";
                SetLocation(RV);
            }
        }

        public void StartWait()
        {
            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();

            Message.Visibility = Visibility.Visible;

            // Disabling the window blocks input while the query runs; StopWait is called from a
            // finally block, so it is always re-enabled.
            IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Wait.Visibility = Visibility.Collapsed;

            Message.Visibility = Visibility.Collapsed;

            IsEnabled = true;
        }

        public void BuildTable()
        {
            // The column names match the aliases of the final SELECT in ReportSQL and the
            // FieldName of each grid column.
            T = new DataTable();
            DataColumn column;

            column = new DataColumn("GOODS", typeof(String)); T.Columns.Add(column);
            column = new DataColumn("CODE", typeof(String)); T.Columns.Add(column);
            column = new DataColumn("BATCH", typeof(String)); T.Columns.Add(column);
            column = new DataColumn("EXPIRY", typeof(DateTime)); T.Columns.Add(column);
            column = new DataColumn("UNIT", typeof(String)); T.Columns.Add(column);
            column = new DataColumn("QUANTITY", typeof(decimal)); T.Columns.Add(column);
            column = new DataColumn("RATE", typeof(decimal)); T.Columns.Add(column);
            column = new DataColumn("AMOUNT", typeof(decimal)); T.Columns.Add(column);
            column = new DataColumn("SUPPLIER", typeof(String)); T.Columns.Add(column);
            column = new DataColumn("DATE", typeof(DateTime)); T.Columns.Add(column);
            column = new DataColumn("NUMBER", typeof(String)); T.Columns.Add(column);
        }

        public void StartGrid()
        {
            DGridColumn Column;

            // Each FieldName binds the column to the T column of the same name.
            Column = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Item";
            Column.Footer = "";
            Column.FieldName = "GOODS";
            Column.FillGrid = true;
            ExpBatchesGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.ToolTip = "Item Code";
            Column.Footer = "";
            Column.FieldName = "CODE";
            ExpBatchesGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Batch";
            Column.ToolTip = "Batch Number";
            Column.Footer = "";
            Column.FieldName = "BATCH";
            ExpBatchesGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Expiry";
            Column.Footer = "";
            Column.FieldName = "EXPIRY";
            Column.FormatString = Settings.Global.DateFormatString;
            ExpBatchesGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.ToolTip = "";
            Column.Footer = "";
            Column.FieldName = "UNIT";
            ExpBatchesGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Quantity";
            Column.ToolTip = "Current Stock";
            Column.Footer = "";
            Column.FieldName = "QUANTITY";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ExpBatchesGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Rate";
            Column.Footer = "";
            Column.FieldName = "RATE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ExpBatchesGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Value";
            Column.ToolTip = "Value of Current Stock";
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            // This footer starts empty and is filled with the sum of AMOUNT by BuildReportAsync.
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ExpBatchesGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Supplier";
            Column.ToolTip = "Last Supplier";
            Column.Footer = "";
            Column.FieldName = "SUPPLIER";
            ExpBatchesGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date";
            Column.ToolTip = "Document Date";
            Column.Footer = "";
            Column.FieldName = "DATE";
            Column.FormatString = Settings.Global.DateFormatString;
            ExpBatchesGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.ToolTip = "Document Number";
            Column.Footer = "";
            Column.FieldName = "NUMBER";
            ExpBatchesGrid.Columns.Add(Column);

            // The grid browses T directly, so rows copied into T later show up after
            // ExpBatchesGrid.Reset.
            ExpBatchesGrid.BrowseData = new BrowseTable(ExpBatchesGrid, T);
            ExpBatchesGrid.Start();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
           // The returned task is not awaited; BuildReportAsync catches and shows its own errors.
           BuildReportAsync();
        }

        public String ReportSQL()
        {
            String SQL;

            // #GTA holds each qualifying transaction line dated on or before @DATE, with DAYS as
            // its day gap to the report date. The location filter is added only when Location is
            // above zero.
            SQL = "SELECT T.ID AS TRANS, T.DATE AS DATE, T.NUMBER AS NUMBER, IV.GOODS AS GOODS, IV.BATCH AS BATCH, T.ACCOUNT AS ACCOUNT, DATEDIFF(DAY, T.DATE, @DATE) AS DAYS INTO #GTA FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID INNER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID WHERE T.TYPE = 'R' AND T.DOCUMENT = 4 AND T.BALANCE = 'Y' AND T.DATE <= @DATE AND A.CASH = 'N' " + (Location > 0 ? "AND IV.LOCATION = " + Location.ToString() : "") + "; ";
            // For each goods and batch pair, keeps the smallest day gap. With lines posted 10 and
            // 40 days before the report date, DAYS is 10, so the latest qualifying purchase is
            // the one selected.
            SQL += "SELECT GOODS, BATCH, MIN(DAYS) AS DAYS INTO #GTB FROM #GTA GROUP BY GOODS, BATCH; ";
            // Joins back on the day gap to recover that purchase's date, number and account. Of two
            // documents on the same day for one batch only the higher ID is kept.
            SQL += "SELECT DISTINCT GA.GOODS, GA.BATCH, GA.DATE, GA.NUMBER, GA.ACCOUNT INTO #BLS FROM #GTA AS GA INNER JOIN #GTB AS GB ON GA.GOODS = GB.GOODS AND GA.BATCH = GB.BATCH AND GA.DAYS = GB.DAYS WHERE GA.TRANS = (SELECT MAX(X.TRANS) FROM #GTA AS X WHERE X.GOODS = GA.GOODS AND X.BATCH = GA.BATCH AND X.DAYS = GA.DAYS); ";

            // #BATCHES picks the rate column by Rate.SelectedIndex: index 0 gives B.PRATE, 1 gives
            // B.SRATEA and 2 gives B.MRP.
            SQL += "SELECT G.ID AS GOODS, B.ID AS BATCH, B.NAME, B.EXPDATE, ";
            switch (Rate.SelectedIndex)
            {
                case 0:
                    SQL += "B.PRATE";
                    break;
                case 1:
                    SQL += "B.SRATEA";
                    break;
                case 2:
                    SQL += "B.MRP";
                    break;
            }
            // Only goods flagged BATCH = 'Y' are read, and stock comes from GETGOODSCBAL for each
            // goods, batch and location.
            SQL += " AS RATE, ONEX.GETGOODSCBAL(G.ID, B.ID, " + Location.ToString() + ") AS STOCK INTO #BATCHES FROM ONEX.GOODS AS G INNER JOIN ONEX.BATCH AS B ON B.GOODS = G.ID WHERE G.BATCH = 'Y'";
            // Index 0 applies no expiry filter. Index 1 keeps batches expiring on or before the
            // report date, and index 2 keeps those expiring after it; both also drop batches with
            // no expiry date. A batch expiring on the report date itself falls under index 1.
            if (Expiry.SelectedIndex > 0)
            {
                SQL += " AND B.EXPDATE IS NOT NULL";
                switch (Expiry.SelectedIndex)
                {
                    case 1:
                        SQL += " AND B.EXPDATE <= @DATE";
                        break;
                    case 2:
                        SQL += " AND B.EXPDATE > @DATE";
                        break;
                }
            }
            // Company.ID is added only when it is above zero, so zero means every company.
            if (Company.ID > 0) SQL += " AND G.GOODSCOMPANY = " + Company.ID;
            SQL += "; ";

            // The left join on batch alone keeps batches with no qualifying purchase, leaving
            // their supplier, date and number null.
            SQL += "SELECT BH.GOODS, BH.BATCH, BH.NAME AS NAME, BH.EXPDATE, BH.RATE, BH.STOCK, BH.RATE * BH.STOCK AS AMOUNT, SUP.ACCOUNT, SUP.DATE, SUP.NUMBER INTO #REPORT FROM #BATCHES AS BH LEFT OUTER JOIN #BLS AS SUP ON BH.BATCH = SUP.BATCH";
            // This filter is on the outer-joined side, so when an account is chosen, batches with
            // no matching purchase drop out because a null account never equals the ID.
            if (Account.ID > 0) SQL += " WHERE SUP.ACCOUNT = " + Account.ID;
            SQL += "; ";

            // Negative values are shown as zero while the quantity keeps its sign. For example, a
            // stock of -5 at a rate of 10 gives an AMOUNT of -50, which shows as 0. Rows are
            // sorted by goods name.
            SQL += "SELECT G.NAME AS GOODS, G.CODE AS CODE, R.NAME AS BATCH, R.EXPDATE AS EXPIRY, ONEX.GETUNIT(G.UNIT, 'U') AS UNIT, R.STOCK AS QUANTITY, R.RATE, IIF(R.AMOUNT >= 0, R.AMOUNT, 0) AS AMOUNT, ONEX.GETACCOUNT(R.ACCOUNT) AS SUPPLIER, R.DATE, R.NUMBER FROM #REPORT AS R INNER JOIN ONEX.GOODS AS G ON R.GOODS = G.ID ORDER BY G.NAME;";
            return SQL;
        }

        public async Task<Boolean> BuildReportAsync()
        {
            Boolean Done = false;
            // The date is read once and bound as @DATE, which every statement in the batch uses.
            DateTime ReportDate = Date.Date.Value.GetJustDate();
            StartWait();

            SqlConnection Connection = null;
            try
            {
                // Rows are cleared and the footer zeroed first, so a failed run leaves an empty
                // grid with a zero total.
                T.Rows.Clear();
                ExpBatchesGrid.GetColumn("AMOUNT").Footer = decimal.Zero.ToString(Settings.Global.NumberFormat);

                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Query = new SqlCommand(ReportSQL(), Connection);
                Query.Parameters.AddWithValue("@DATE", ReportDate);
                // A timeout of zero lets SqlCommand wait with no limit.
                Query.CommandTimeout = 0;
                // All statements go in one command because the temporary tables exist only within
                // this connection's session. Only the last SELECT's rows are copied into T.
                Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(Query)), T);

                Decimal Total = 0M;
                // DBNull amounts count as zero, and the SQL has already clamped negative amounts
                // to zero, so the total is never reduced by negative stock.
                foreach (DataRow R in T.Rows)
                    Total += R["AMOUNT"] != System.DBNull.Value ? (Decimal)R["AMOUNT"] : decimal.Zero;

                ExpBatchesGrid.GetColumn("AMOUNT").Footer = Total.ToString(Settings.Global.NumberFormat);

                Done = true;
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, Title);
            }
            finally
            {
                // Both steps sit in finally, so the connection is closed and the window re-enabled
                // whether or not the query succeeded.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // The grid is reset after either outcome, so it shows whatever T holds, which is empty
            // after a failure.
            ExpBatchesGrid.Reset();
            PushFocus();

            // True only when every step in the try block finished without an exception.
            return Done;
        }
    }
}

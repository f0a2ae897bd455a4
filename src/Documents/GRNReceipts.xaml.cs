/*
 * Shows the item lines and header details of one goods-received transaction, chosen by the public
 * Trans field. On load, BuildTable creates the empty DataTable T, StartGrid binds grid columns to
 * T by field name, and GetDataAsync fills T and the header table H from two parameterized queries.
 * T must exist before StartGrid, because the BrowseTable wraps that instance. GetDataAsync passes
 * that same T to Utility.CopyTable as the target instead of assigning a new table, then resets the
 * grid. While the queries run, the window is disabled and a wait indicator is shown.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Documents {

    public partial class GRNReceipts : Window {

        // Purpose: Show GRN Receipts

        public int Trans;

        /// <summary>
        /// Line rows bound to the grid; created once in BuildTable and filled in GetDataAsync.
        /// </summary>
        private DataTable T;
        /// <summary>
        /// Header data for the transaction; GetDataAsync accepts it only when it holds exactly one
        /// row.
        /// </summary>
        private DataTable H;

        public GRNReceipts() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // This window loads
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            try {
                // Order matters: BuildTable creates T, which StartGrid hands to the grid, and
                // GetDataAsync then fills it.
                this.BuildTable();
                this.StartGrid();
                // GetDataAsync is not awaited, so this try only covers its work up to the first
                // await; it reports its own errors in its own catch.
                this.GetDataAsync();
            }
            catch (Exception ex) {
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }
        /// <summary>
        /// Disables the whole window and shows the message and wait indicator; GetDataAsync pairs
        /// it with StopWait in a finally block, so the window is enabled again even when a query
        /// fails.
        /// </summary>
        private void StartWait() {
            this.IsEnabled = false;
            this.Message.Visibility = Visibility.Visible;
            this.Wait.StartWait();
        }

        private void StopWait() {
            this.Message.Visibility = Visibility.Hidden;
            this.Wait.StopWait();
            this.IsEnabled = true;
        }

        public void PushFocus() {
            this.GRNCGrid.Focus();
        }

        /// <summary>
        /// Each FieldName must match a column that BuildTable created in T; ITEM has no grid column
        /// and is only read as a flag in GetDataAsync.
        /// </summary>
        public void StartGrid() {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, this.GRNCGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "No.";
            Column.ToolTip = "";
            Column.FieldName = "SNO";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.GRNCGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.GRNCGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Items";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            this.GRNCGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.GRNCGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.FieldName = "CODE";
            this.GRNCGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.GRNCGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Batch";
            Column.FieldName = "BATCH";
            this.GRNCGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.GRNCGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.FieldName = "UNIT";
            this.GRNCGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.GRNCGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "HSN";
            Column.FieldName = "HSN";
            this.GRNCGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.GRNCGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "GST";
            Column.FieldName = "GST";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.GRNCGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.GRNCGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Quantity";
            Column.FieldName = "QUANTITY";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.GRNCGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.GRNCGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Price";
            Column.FieldName = "PRICE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.GRNCGrid.Columns.Add(Column);

            // Counted
            Column = new DGridColumn(DGridColumnType.TextBox, this.GRNCGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Count";
            Column.FieldName = "COUNTED";
            Column.CoerceInteger = Utility.CoerceInteger;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.GRNCGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.GRNCGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Serial";
            Column.ToolTip = "Serial Number";
            Column.FieldName = "SERIAL";
            this.GRNCGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.GRNCGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Received";
            Column.ToolTip = "Received Serial Number";
            Column.FieldName = "RECEIVED";
            this.GRNCGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.GRNCGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Damaged";
            Column.ToolTip = "Damaged Serial Number";
            Column.FieldName = "DAMAGED";
            this.GRNCGrid.Columns.Add(Column);

            // Table
            this.GRNCGrid.BrowseData = new BrowseTable(this.GRNCGrid, this.T);
            this.GRNCGrid.Start();
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Column names and types must match the aliases of the first query in GetDataAsync,
        /// because its loop casts ITEM and BATCH to string and writes to QUANTITY, RECEIVED and
        /// DAMAGED.
        /// </summary>
        private void BuildTable() {
            // Data Table
            T = new DataTable();
            DataColumn column;
            column = new DataColumn("SNO", typeof(int));
            T.Columns.Add(column);
            column = new DataColumn("NAME", typeof(string));
            T.Columns.Add(column);
            column = new DataColumn("CODE", typeof(string));
            T.Columns.Add(column);
            column = new DataColumn("ITEM", typeof(string));
            T.Columns.Add(column);
            column = new DataColumn("BATCH", typeof(string));
            T.Columns.Add(column);
            column = new DataColumn("UNIT", typeof(string));
            T.Columns.Add(column);
            column = new DataColumn("HSN", typeof(string));
            T.Columns.Add(column);
            column = new DataColumn("GST", typeof(string));
            T.Columns.Add(column);
            column = new DataColumn("QUANTITY", typeof(decimal));
            T.Columns.Add(column);
            column = new DataColumn("PRICE", typeof(decimal));
            T.Columns.Add(column);
            column = new DataColumn("COUNTED", typeof(int));
            T.Columns.Add(column);
            column = new DataColumn("SERIAL", typeof(string));
            T.Columns.Add(column);
            column = new DataColumn("RECEIVED", typeof(string));
            T.Columns.Add(column);
            column = new DataColumn("DAMAGED", typeof(string));
            T.Columns.Add(column);
        }

        public async Task<bool> GetDataAsync() {
            bool OK = false;
            SqlConnection SQLConnection = null;
            try {
                this.StartWait();
                // Yields one row per inventory line, and one more for each item linked through
                // ITEMTRANS, so a line with three serial items gives three rows with the same SNO.
                // UNIT uses U.DIVISION unless I.DIVISION is 'N'. QUANTITY stays raw when DIVISION
                // is 'Y'; otherwise it is divided by CONVERSION unless that is 0, so 24 with
                // conversion 12 gives 2. PRICE divides AMOUNT by that same quantity only when
                // AMDPOSTED is 'Y', so 600 over 2 gives 300; otherwise it is 0. RECEIVED and
                // DAMAGED carry the item code only when the matching flag is 'Y'.
                string sql = "SELECT I.SNO, G.NAME, G.CODE, G.ITEM, B.NAME AS BATCH, IIF(I.DIVISION = 'N', U.UNIT, U.DIVISION) AS UNIT, IIF(H.HSN IS NULL, '', H.HSN) HSN, " +
                    "IIF(M.NAME IS NULL, '', M.NAME) GST, " +
                    "IIF(I.DIVISION = 'Y', I.QUANTITY, IIF(IV.CONVERSION = 0, I.QUANTITY, I.QUANTITY / IV.CONVERSION)) AS QUANTITY, " +
                    "IIF(I.AMDPOSTED = 'Y', I.AMOUNT / IIF(I.DIVISION = 'Y', I.QUANTITY, IIF(IV.CONVERSION = 0, I.QUANTITY, I.QUANTITY / IV.CONVERSION)), 0) AS PRICE, " +
                    "I.COUNTED AS COUNTED, " +
                    "IIF(T.ID IS NULL, '', T.CODE) AS SERIAL, IIF(T.ID IS NULL, '', IIF(T.COUNTED = 'Y', T.CODE, '')) AS RECEIVED, IIF(T.ID IS NULL, '', IIF(T.DAMAGED = 'Y', T.CODE, '')) AS DAMAGED " +
                    "FROM ONEX.INVTRANS AS I " +
                    "INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID " +
                    "INNER JOIN ONEX.GOODS AS G ON IV.GOODS = G.ID " +
                    "INNER JOIN ONEX.BATCH AS B ON IV.BATCH = B.ID " +
                    "INNER JOIN ONEX.UNIT AS U ON U.ID = G.UNIT " +
                    "LEFT OUTER JOIN ONEX.HSN AS H ON H.ID = G.HSN " +
                    "LEFT OUTER JOIN ONEX.MAINTAX AS M ON I.MAINTAX = M.ID " +
                    "LEFT OUTER JOIN ONEX.ITEMTRANS AS S ON S.INVTRANS = I.ID " +
                    "LEFT OUTER JOIN ONEX.ITEM AS T ON S.ITEM = T.ID " +
                    "WHERE I.TRANS = @TRANS ORDER BY I.SNO;";

                // Create Command
                SQLConnection = await ConnectionString.GetConnectionAsync();
                SqlCommand SQLCommand = new SqlCommand(sql, SQLConnection);
                // A timeout of 0 lets the command run with no time limit.
                SQLCommand.CommandTimeout = 0;
                SQLCommand.Parameters.AddWithValue("@TRANS", this.Trans);

                // Table data
                Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(SQLCommand)), this.T);
                // Rows flagged ITEM = 'Y' come from the serial-item join, so each one is given a
                // quantity of 1. Other rows have their RECEIVED and DAMAGED values blanked.
                foreach (DataRow R in this.T.Rows) {
                    if ((string)R["ITEM"] == "Y") {
                        R["QUANTITY"] = 1;
                    }
                    else {
                        R["RECEIVED"] = "";
                        R["DAMAGED"] = "";
                    }
                    // The default batch name is compared case-insensitively through ToLower and
                    // shown as blank.
                    if (((string)R["BATCH"]).ToLower() == GlobalStrings.DefaultBatch.ToLower()) {
                        R["BATCH"] = "";
                    }
                }

                // Header query: the operator comes through left joins on session and operator, so
                // when it is missing, USERID and OPERATOR come back as '' rather than NULL;
                // LOCATION is produced by ONEX.GETLOCATION.
                sql = "SELECT T.DATE, T.NUMBER, T.TIMESTAMP, I.REFDATE, I.REFNUMBER, I.VEHICLE, " +
                    " IIF(O.USERID IS NULL, '', O.USERID) AS USERID, IIF(O.NAME IS NULL, '', O.NAME) AS OPERATOR, ONEX.GETLOCATION(T.LOCATION) AS LOCATION, A.NAME AS VENDOR, A.CODE AS VCODE " +           "FROM ONEX.TRANS AS T " +
                   " INNER JOIN ONEX.TRANSINFO AS I ON I.TRANS = T.ID " +
                   " INNER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID "+
                   " LEFT OUTER JOIN ONEX.SESSION AS S ON I.CSESSION = S.ID " +
                   " LEFT OUTER JOIN ONEX.OPERATOR AS O ON S.OPERATOR = O.ID " +
                    "WHERE T.ID = @TRANS; ";

                // Create Command
                SQLCommand.CommandText = sql;
                SQLCommand.Parameters.Clear();
                SQLCommand.Parameters.AddWithValue("@TRANS", this.Trans);

                // Table data
                this.H = await AsyncSQL.GetTable(new SqlDataAdapter(SQLCommand));
                // Zero header rows, or more than one, raises an error that the catch below shows;
                // the method then returns false.
                if (this.H.Rows.Count != 1) {
                    throw new DorlenoException("Could not read data !");
                }
                // REFDATE is the only header field checked for DBNull here; a missing value shows
                // as blank.
                this.Caption.Text = "Date : " + ((DateTime)this.H.Rows[0]["DATE"]).ToString(Settings.Global.DateFormatString) + "\n" +
                    "Number : " + ((string)this.H.Rows[0]["NUMBER"]) + "\n" +
                    "Vendor Code : " + ((string)this.H.Rows[0]["VCODE"]) + "\n" +
                    "Vendor : " + ((string)this.H.Rows[0]["VENDOR"]) + "\n" +
                    "Location : " + ((string)this.H.Rows[0]["LOCATION"]) + "\n" +
                    "Reference Number : " + ((string)this.H.Rows[0]["REFNUMBER"]) + "\n" +
                    "Reference Date : " + (this.H.Rows[0]["REFDATE"] != DBNull.Value ? ((DateTime)this.H.Rows[0]["REFDATE"]).ToString(Settings.Global.DateFormatString) : "") + "\n" +
                    "Vehicle : " + ((string)this.H.Rows[0]["VEHICLE"]) + "\n" +
                    "User Name : " + ((string)this.H.Rows[0]["OPERATOR"]) +  "\n" +
                    "Created : " + ((DateTime)this.H.Rows[0]["TIMESTAMP"]).ToString(Settings.Global.DateTimeFormatString);

                // Caption
                this.SetTableSubCaption("GRN Date : " + ((DateTime)this.H.Rows[0]["DATE"]).ToString(Settings.Global.DateFormatString) +
                    " Number : " + (string)this.H.Rows[0]["NUMBER"] +
                    " Vendor : " + ((string)this.H.Rows[0]["VENDOR"]) +
                    " Location : " + ((string)this.H.Rows[0]["LOCATION"]) +
                    " User : " + ((string)this.H.Rows[0]["OPERATOR"]) +
                    " Vehicle : " + ((string)this.H.Rows[0]["VEHICLE"])
                    );

                // OK
                OK = true;
            }
            catch (Exception ex) {
                // On any failure the error is shown and false is returned, so the grid is neither
                // reset nor focused.
                OK = false;
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally {
                // SQLConnection is still null here if the failure happened before the connection
                // was obtained; StopWait runs on both paths.
                ConnectionString.CloseConnection(SQLConnection);
                this.StopWait();
            }
            // Over
            if (OK) {
                this.GRNCGrid.Reset();
                this.PushFocus();
            }
            return OK;
        }

    }

}

/*
 * Ages the open bills of one control account per customer or vendor by staging rows in two
 * per-report SQL work tables. Loaded drops and recreates both work tables, then sets up the grid
 * over the in-memory DataTable T. Refresh fills the summary work table from ONEX.TRANS and removes
 * zero balances. It then sums balances into 30-day buckets by days since the bill date and copies
 * the result into T, adding footer totals and percent shares. The Bills button copies the selected
 * party's rows into the detail work table and opens RPBillsTrans over it. GetFilter gives both
 * steps the same salesman, consultant and due conditions.
 */
using Microsoft.Data.SqlClient;
using Dorleno.FinancialReports;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.OtherReports
{
    public partial class ControlBills : Window
    {
        /// <summary>
        /// One row per party with bucket sums, total and percent. Its columns come from BuildTable
        /// and match the aliases of the grouped query in GetTransactionsAsync, whose result is
        /// copied into it.
        /// </summary>
        DataTable T;

        /// <summary>
        /// Chooses both the window title and the document types GetSql pulls; it must be set before
        /// Loaded, which reads it for the title.
        /// </summary>
        public bool IsReceivable = true;

        /// <summary>
        /// Holds every open bill of the last refresh; DetailTableName holds one party's bills for
        /// the drill-down.
        /// </summary>
        private string TableName = Utility.GetReportTableName("A");
        private string DetailTableName = Utility.GetReportTableName("B");

        public ControlBills()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = (IsReceivable ? "Receivables" : "Payables") + " (on Bill)";

            // The report date defaults to today with no time part; every query passes it as @DATE.
            Date.OriginalDate = DateExtension.GetJustDate(DateTime.Now);

            // The index order matters: GetFilter treats 1 as due, 2 as not due, and 0 as no
            // due-date condition.
            Bills.Items.Add("All");
            Bills.Items.Add("Due");
            Bills.Items.Add("Not Due");
            Bills.SelectedIndex = 0;

            // T must exist before StartGrid, which wraps it in a BrowseTable.
            BuildTable();

            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                // Each work table is dropped if it exists and created again from BuildSQLTable, so
                // rows from an earlier run never carry over.
                string Query = "IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ";
                SqlCommand Command = new SqlCommand(Query, Connection);
                Command.ExecuteNonQuery();
                Command.CommandText = BuildSQLTable(TableName);
                Command.ExecuteNonQuery();

                Query = "IF OBJECT_ID('ONEX." + DetailTableName + "','U') IS NOT NULL DROP TABLE ONEX." + DetailTableName + "; ";
                Command.CommandText = Query;
                Command.ExecuteNonQuery();
                Command.CommandText = BuildSQLTable(DetailTableName);
                Command.ExecuteNonQuery();

                // The grid is set up only after both tables exist; if anything before this fails,
                // no grid columns are added.
                StartGrid();
            }
            catch (Exception ex)
            {
                // After a setup failure the filter panel and the Bills button are disabled, so
                // neither query runs against tables that may be missing.
                this.Invalidate();
                TopPanel.IsEnabled = false;
                TButton.IsEnabled = false;
                ExceptionMessage.ShowError(ex, this.Title); 
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        public void ConfirmClosing()
        {
            MessageBoxResult Result = AlertBox.MessageBoxEx("Exit\n" + this.Title + " ?", "Exit",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (Result == MessageBoxResult.Yes)
                this.Close();
            else
                PushFocus();
        }

        public void PushFocus()
        {
            RPCBGrid.Focus();
        }

        public void BuildTable()
        {
            T = new DataTable();
            DataColumn Column;

            Column = new DataColumn("PEOPLE", typeof(int));
            T.Columns.Add(Column);

            Column = new DataColumn("NAME", typeof(string));
            T.Columns.Add(Column);

            Column = new DataColumn("COL30", typeof(decimal));
            T.Columns.Add(Column);

            Column = new DataColumn("COL60", typeof(decimal));
            T.Columns.Add(Column);

            Column = new DataColumn("COL90", typeof(decimal));
            T.Columns.Add(Column);

            Column = new DataColumn("COL120", typeof(decimal));
            T.Columns.Add(Column);

            Column = new DataColumn("OTHER", typeof(decimal));
            T.Columns.Add(Column);

            Column = new DataColumn("TOTAL", typeof(decimal));
            T.Columns.Add(Column);

            Column = new DataColumn("PERCENT", typeof(decimal));
            T.Columns.Add(Column);
        }

        /// <summary>
        /// Both work tables share this layout. ID is an identity key, TODAY stores the report date
        /// and SORTCOL receives TRANS.TRANSORT.
        /// </summary>
        public string BuildSQLTable(string TName)
        {
            return "CREATE TABLE ONEX." + TName + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, "
                + "DOCUMENT INT DEFAULT 0, DATE DATETIME, DTYPE CHAR(3) DEFAULT '', NUMBER VARCHAR(20) DEFAULT '', "
                + "PEOPLE INT DEFAULT 0, SALESMAN INT DEFAULT 0, CONSULTANT INT DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, "
                + "CREDITPERIOD INT DEFAULT 0, BALANCE DECIMAL(18,4) DEFAULT 0, DUEDATE DATETIME, DAYS INT DEFAULT 0, TODAY DATETIME, SORTCOL VARCHAR(30) DEFAULT '')";
        }

        public string GetFilter()
        {
            string Filter = "";

            if (Salesman.ID > 0)
                Filter = "SALESMAN = " + Salesman.ID.ToString();

            if (Consultant.ID > 0)
            {
                Filter += (string.IsNullOrEmpty(Filter) ? "" : " AND ");
                Filter += "CONSULTANT = " + Consultant.ID.ToString();
            }

            if (Bills.SelectedIndex == 1)
            {
                Filter += (string.IsNullOrEmpty(Filter) ? "" : " AND ");
                // A bill due exactly on the report date counts as due.
                Filter += "DUEDATE <= @DATE";
            }
            if (Bills.SelectedIndex == 2)
            {
                Filter += (string.IsNullOrEmpty(Filter) ? "" : " AND ");
                Filter += "DUEDATE > @DATE";
            }

            return Filter;
        }

        public void StartGrid()
        {
            DGridColumn Column;
            // customer or vendor
            Column = new DGridColumn(DGridColumnType.TextBox, RPCBGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Customer or Vendor";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            RPCBGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPCBGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "0 - 30";
            Column.ToolTip = "0 to 30 days";
            Column.Footer = "";
            Column.FieldName = "COL30";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPCBGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPCBGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "31 - 60";
            Column.ToolTip = "31 to 60 days";
            Column.Footer = "";
            Column.FieldName = "COL60";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPCBGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPCBGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "61 - 90";
            Column.ToolTip = "61 to 90 days";
            Column.Footer = "";
            Column.FieldName = "COL90";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPCBGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPCBGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "91 - 120";
            Column.ToolTip = "91 to 120 days";
            Column.Footer = "";
            Column.FieldName = "COL120";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPCBGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPCBGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "121 and Above";
            Column.ToolTip = "Greater than 120 days";
            Column.Footer = "";
            Column.FieldName = "OTHER";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPCBGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPCBGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Total";
            Column.Footer = "";
            Column.FieldName = "TOTAL";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPCBGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPCBGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "%";
            Column.ToolTip = "Total in Percent";
            Column.Footer = "";
            Column.FieldName = "PERCENT";
            Column.FormatString = "F2";
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPCBGrid.Columns.Add(Column);

            // The grid browses T in memory; GetTransactionsAsync calls RPCBGrid.Reset after
            // refilling it.
            RPCBGrid.BrowseData = new BrowseTable(RPCBGrid, T);
            RPCBGrid.Start();
        }

        private string GetSql()
        {
            // Only documents flagged BALANCE = 'Y' count: SUO and DNO for receivables, SUI and CNI
            // for payables.
            string Documents = "D.BALANCE = 'Y' AND " +
                (IsReceivable ? "(D.DTYPE = 'SUO' OR D.DTYPE = 'DNO')" :
                    "(D.DTYPE = 'SUI' OR D.DTYPE = 'CNI')");

            // The select list must match the INSERT column list position by position, e.g. T.ID
            // lands in TRANS, @DATE in TODAY and T.TRANSORT in SORTCOL. DUEDATE is the bill date
            // plus the credit period. DAYS counts from the bill date to @DATE, not from the due
            // date, and is never negative because T.DATE <= @DATE. A bill 40 days old with a
            // 30-day credit period is 10 days past due, yet it ages as DAYS = 40.
            return "SELECT T.ID, T.DOCUMENT, T.DATE, D.DTYPE, T.NUMBER, T.PEOPLE, T.SALESMAN, T.CONSULTANT, T.AMOUNT, " +
                "T.CREDITPERIOD, ONEX.BILLDATEBALANCE(T.ID, @DATE) AS BALANCE, DATEADD(DAY, T.CREDITPERIOD, T.DATE) AS DUEDATE, " +
                "DATEDIFF(DAY, T.DATE, @DATE) AS DAYS, @DATE, T.TRANSORT FROM ONEX.TRANS AS T INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID " +
                "WHERE T.ACCOUNT = " + Account.ID.ToString() + " AND T.TYPE = 'R' AND T.DATE <= @DATE AND T.BILL = 'Y' AND " + Documents + ";";
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The task is discarded because GetTransactionsAsync catches and shows its own errors.
            _ = GetTransactionsAsync();
        }

        public async Task<bool> GetTransactionsAsync()
        {
            bool RetVal = false;
            // The whole window is disabled while the queries run. T is emptied first, so a failed
            // refresh leaves an empty grid rather than stale rows.
            IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            T.Rows.Clear();

            SqlConnection Connection = null;
            try
            {
                // Checked inside the try, so the message goes through the same error display and
                // the finally still re-enables the window.
                if (Account.ID == 0)
                    throw new DorlenoException("Control Account is not selected !");

                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + TableName, Connection);
                // A timeout of 0 means no limit, and it stays in force for every later command
                // text run on this SqlCommand.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                string Query = "INSERT INTO ONEX." + TableName + " (TRANS, DOCUMENT, DATE, DTYPE, NUMBER, " +
                    "PEOPLE, SALESMAN, CONSULTANT, AMOUNT, CREDITPERIOD, BALANCE, DUEDATE, DAYS, TODAY, SORTCOL) " +
                    GetSql();
                Command.CommandText = Query;
                Command.Parameters.AddWithValue("@DATE", DateExtension.GetJustDate(Date.Date.Value.Date));
                await Command.ExecuteNonQueryAsync();
                // @DATE is cleared after the insert and added again before the grouped query,
                // whose filter may use it.
                Command.Parameters.Clear();

                // Bills with a zero balance on the report date are removed, so a party with only
                // settled bills gets no row.
                Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE BALANCE = 0;";
                await Command.ExecuteNonQueryAsync();

                // Buckets by DAYS: 0-30, 31-60, 61-90, 91-120 and over 120, so DAYS 30 goes to
                // COL30 and DAYS 31 to COL60. Each bill falls in exactly one bucket, so a party's
                // five bucket sums add up to its TOTAL.
                Query = "SELECT PEOPLE, ONEX.GETPEOPLE(PEOPLE) AS NAME, " +
                    "SUM(CASE WHEN DAYS < 31 THEN BALANCE ELSE 0 END) AS COL30, " +
                    "SUM(CASE WHEN DAYS > 30 AND DAYS < 61 THEN BALANCE ELSE 0 END) AS COL60, " +
                    "SUM(CASE WHEN DAYS > 60 AND DAYS < 91 THEN BALANCE ELSE 0 END) AS COL90, " +
                    "SUM(CASE WHEN DAYS > 90 AND DAYS < 121 THEN BALANCE ELSE 0 END) AS COL120, " +
                    "SUM(CASE WHEN DAYS > 120 THEN BALANCE ELSE 0 END) AS OTHER, " +
                    "SUM(BALANCE) AS TOTAL FROM ONEX." + TableName;

                string F = GetFilter();
                if (string.IsNullOrEmpty(F) == false)
                    Query += " WHERE " + F;
                Query += " GROUP BY PEOPLE ORDER BY NAME;";

                Command.CommandText = Query;
                Command.Parameters.AddWithValue("@DATE", DateExtension.GetJustDate(Date.Date.Value.Date));

                Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(Command)), T);

                decimal COL30 = 0;
                decimal COL60 = 0;
                decimal COL90 = 0;
                decimal COL120 = 0;
                decimal OTHER = 0;
                decimal TOTAL = 0;

                // Grand totals are summed over the filtered rows and shown as column footers.
                foreach(DataRow R in T.Rows)
                {
                    COL30 += (decimal)R["COL30"];
                    COL60 += (decimal)R["COL60"];
                    COL90 += (decimal)R["COL90"];
                    COL120 += (decimal)R["COL120"];
                    OTHER += (decimal)R["OTHER"];
                    TOTAL += (decimal)R["TOTAL"];
                }
                RPCBGrid.GetColumn("COL30").Footer = COL30.ToString(Settings.Global.NumberFormat);
                RPCBGrid.GetColumn("COL60").Footer = COL60.ToString(Settings.Global.NumberFormat);
                RPCBGrid.GetColumn("COL90").Footer = COL90.ToString(Settings.Global.NumberFormat);
                RPCBGrid.GetColumn("COL120").Footer = COL120.ToString(Settings.Global.NumberFormat);
                RPCBGrid.GetColumn("OTHER").Footer = OTHER.ToString(Settings.Global.NumberFormat);
                RPCBGrid.GetColumn("TOTAL").Footer = TOTAL.ToString(Settings.Global.NumberFormat);
                // PERCENT is each party's share of the grand total, e.g. 500 of 2000 gives 25.
                // When the grand total is not positive, PERCENT is not filled.
                if (TOTAL > 0)
                {
                    foreach (DataRow R in T.Rows)
                    {
                        R["PERCENT"] = ((decimal)R["TOTAL"] * 100) / TOTAL;
                    }
                }

                RetVal = true;
            }
            catch (Exception ex)
            {
                RetVal = false; 
                ExceptionMessage.ShowError(ex, this.Title); 
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Collapsed;
                IsEnabled = true;
            }

            // Runs after the finally on success and failure alike, so the grid reflects whatever T
            // now holds.
            RPCBGrid.Reset();
            PushFocus();
            return RetVal;
        }

        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;
            try
            {
                // Works from the current summary row; with no current row or a PEOPLE of 0, only
                // focus is restored.
                DataRow R = RPCBGrid.GetCurrentDataRow();
                if (R != null)
                {
                    int People = (int)R["PEOPLE"];

                    if (People > 0)
                    {
                        Connection = ConnectionString.GetConnection();
                        SqlCommand Command = new SqlCommand("", Connection);

                        // The detail table is emptied and refilled from the summary work table, so
                        // the drill-down shows the bills staged by the last refresh.
                        string Query = "DELETE FROM ONEX." + DetailTableName + ";";
                        Command.CommandText = Query;
                        Command.ExecuteNonQuery();

                        // Rows are limited to the selected party. The summary filter is then
                        // appended with AND because a WHERE is already present, and the rows are
                        // inserted in SORTCOL order.
                        Query = "INSERT INTO ONEX." + DetailTableName + " (TRANS, DOCUMENT, DATE, DTYPE, NUMBER, PEOPLE, SALESMAN, CONSULTANT, " +
                            "AMOUNT, CREDITPERIOD, BALANCE, DUEDATE, DAYS, TODAY, SORTCOL) " +
                            "SELECT TRANS, DOCUMENT, DATE, DTYPE, NUMBER, PEOPLE, SALESMAN, CONSULTANT, AMOUNT, CREDITPERIOD, BALANCE, DUEDATE, DAYS, TODAY, SORTCOL " +
                            "FROM ONEX." + TableName + " WHERE PEOPLE = " + People.ToString();

                        string F = GetFilter();
                        if (string.IsNullOrEmpty(F) == false)
                            Query += " AND " + F;
                        Query += " ORDER BY SORTCOL;";

                        Command.CommandText = Query;
                        Command.Parameters.AddWithValue("@DATE", DateExtension.GetJustDate(Date.Date.Value.Date));
                        Command.ExecuteNonQuery();
                        Command.Parameters.Clear();

                        Query = "SELECT SUM(BALANCE) FROM ONEX." + DetailTableName;
                        Command.CommandText = Query;

                        // Total starts at 0 and takes the summed balance when the scalar query
                        // returns one; it is handed to the report.
                        decimal Total = 0;
                        var RetVal = Command.ExecuteScalar();
                        if (RetVal != null && RetVal != DBNull.Value) 
                            Total = (decimal) RetVal;

                        // Closed before the modal report opens, so the connection is not held
                        // while the dialog runs; the finally closes it when an error skips this
                        // point.
                        ConnectionString.CloseConnection(Connection);

                        // The report receives the detail table name, the current filter choices as
                        // display text and the party, with this window as owner.
                        RPBillsTrans Report = new RPBillsTrans()
                        {
                            TableName = DetailTableName,
                            Title = this.Title + " - Bills",
                            Date = { OriginalDate = Date.Date.Value.Date },
                            Salesman = { Text = Salesman.EntityName },
                            Consultant = { Text = Consultant.EntityName },
                            People = People,
                            AccountName = { Text = (string)R["NAME"] },
                            Bills = { Text = (string)Bills.SelectedValue },
                            Total = Total,
                            Owner = this
                        };
                        Report.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            PushFocus();
        }
    }
}

/*
 * Builds an aged receivables or payables report per account in a WPF window. On load it drops and
 * recreates two scratch tables in the ONEX schema, then defines the in-memory table T and the grid
 * columns bound to it; both must be in place before a refresh. A refresh clears the summary
 * scratch table and runs the statement from CommonFunctions.RPOnAccount for the chosen group and
 * date. It then groups that table by account into day buckets, filling T, the column footers and
 * the percentages. Opening transactions for the current row copies that account's rows into the
 * detail scratch table and passes it to a modal RPBillsTrans window.
 */
using System;
using System.Data;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Controls;
using System.IO.Packaging;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using System.Drawing.Printing;
using System.Windows.Documents.Serialization;
using System.Windows.Xps;
using System.Printing;
using System.Windows.Markup;
using Microsoft.Data.SqlClient;
using System.Data.Common;

namespace Dorleno.FinancialReports
{
    public partial class RPAccountwise : Window
    {
        /// <summary>
        /// Must be set before the window loads, because Window_Loaded reads Params.Type and
        /// Params.Date straight away.
        /// </summary>
        public RPParams Params;

        /// <summary>
        /// Summary scratch table, filled by the refresh and grouped by account; the name comes from
        /// Utility.GetReportTableName and is used unquoted after the ONEX schema prefix.
        /// </summary>
        private string TableName = Utility.GetReportTableName("A");
        /// <summary>
        /// Detail scratch table, refilled with one account's rows each time transactions are
        /// opened.
        /// </summary>
        private string DetailTableName = Utility.GetReportTableName("C");
        /// <summary>
        /// In-memory result set bound to the grid by StartGrid; its rows are cleared and refilled
        /// on every refresh.
        /// </summary>
        private DataTable T;

        public RPAccountwise()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        //--------------------------------------------------------------------------------

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A Type of "R" gives Receivables; any other value gives Payables.
            Title = (Params.Type == "R" ? "Receivables" : "Payables") + " (on Balance)";
            Date.OriginalDate = Params.Date;
            BuildTable();

            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();

                // Each scratch table is dropped if present and then recreated, so its schema
                // always matches BuildSQLTable, whatever an earlier run left behind.
                string q = "IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ";
                SqlCommand Command = new SqlCommand(q, Connection);
                Command.ExecuteNonQuery();
                Command.CommandText = BuildSQLTable(TableName);
                Command.ExecuteNonQuery();

                q = "IF OBJECT_ID('ONEX." + DetailTableName + "','U') IS NOT NULL DROP TABLE ONEX." + DetailTableName + "; ";
                Command.CommandText = q;
                Command.ExecuteNonQuery();

                Command.CommandText = BuildSQLTable(DetailTableName);
                Command.ExecuteNonQuery();

                // The grid is built only after both tables exist; if any step above throws, it is
                // never started.
                StartGrid();
            }
            catch (Exception ex)
            {
                // On failure the top panel is disabled, so no refresh can run against tables that
                // may not exist.
                this.Invalidate();
                TopPanel.IsEnabled = false;
                ex.ShowError(this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        //--------------------------------------------------------------------------------

        private void Window_Close(object sender, MouseButtonEventArgs e) { ConfirmClosing(); }

        private void Exit_Click(object sender, RoutedEventArgs e) { ConfirmClosing(); }

        public void ConfirmClosing()
        {
            MessageBoxResult R = AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Answering No keeps the window open and puts focus back on the grid.
            if (R == MessageBoxResult.Yes) this.Close(); else PushFocus();
        }

        //---------------------------------------------------------------------------

        public void PushFocus()
        {
            RPAGrid.Focus();
        }

        //--------------------------------------------------------------------------------

        public void BuildTable()
        {
            // Column names match the aliases of the grouping SELECT and the grid FieldNames, which
            // is how the copied rows and the columns line up. ACCOUNT is never shown, but
            // Trans_Click reads it from the current row.
            T = new DataTable();

            DataColumn C = new DataColumn("ACCOUNT", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("NAME", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("COL30", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("COL60", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("COL90", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("COL120", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("OTHER", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("PRIORPERIOD", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("TOTAL", typeof(decimal));
            T.Columns.Add(C);

            // PERCENT is not returned by the query; it is filled in after the totals are known.
            C = new DataColumn("PERCENT", typeof(decimal));
            T.Columns.Add(C);
        }

        //--------------------------------------------------------------------------------

        public string BuildSQLTable(string TName)
        {
            // Both scratch tables share this schema. ID is an identity key, so the order of
            // inserted rows is kept in ID order. TRANS drives the aging buckets, DAYS the bucket,
            // and BALANCE the amounts.
            return "CREATE TABLE ONEX." + TName + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, DOCUMENT INT DEFAULT 0, DATE DATETIME, DTYPE CHAR(3) DEFAULT '', NUMBER VARCHAR(20) DEFAULT '', ACCOUNT INT DEFAULT 0, SALESMAN INT DEFAULT 0, CONSULTANT INT DEFAULT 0, ROUTE INT DEFAULT 0, PEOPLE INT DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, BALANCE DECIMAL(18,4) DEFAULT 0, DAYS INT DEFAULT 0, TODAY DATETIME, CUSTOMER VARCHAR(100) DEFAULT '', SORTCOL VARCHAR(30) DEFAULT '')";
        }

        //--------------------------------------------------------------------------------

        public async Task<bool> GetTransactionsAsync()
        {
            bool R = false;
            // The panels stay disabled until the finally block, which blocks a second refresh
            // while this one is awaiting.
            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            // Rows are cleared before the try, so a failed refresh leaves an empty grid rather
            // than stale figures.
            T.Rows.Clear();

            SqlConnection Connection = null;
            try
            {
                // Without a group the refresh stops here; the error is shown by the catch below,
                // and the finally still re-enables the panels.
                if (Group.ID == 0) throw new DorlenoException("Account Group is not selected !");
                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + TableName, Connection);
                // Zero means no time limit, and it stays set for every later statement sent on
                // this Command object.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                // The statement from RPOnAccount is run against the summary table with the
                // grouping setting, the group ID and the report date as parameters.
                string FieldCondition = CommonFunctions.RPOnAccount(TableName, Params.Type);
                Command.CommandText = FieldCondition;
                Command.Parameters.AddWithValue("@GROUPING", Settings.AccountGrouping);
                Command.Parameters.AddWithValue("@GROUP", Group.ID);
                // Date.Value throws if no date is picked. .Date removes the time of day before
                // GetJustDate.
                Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());
                await Command.ExecuteNonQueryAsync();
                // Cleared so the grouping SELECT, which takes no parameters, is sent without
                // leftovers.
                Command.Parameters.Clear();

                // Buckets only count rows with TRANS above zero, split by DAYS: 0-30, 31-60,
                // 61-90, 91-120, and over 120. TRANS = -1 rows go to PRIORPERIOD. TOTAL sums every
                // row, so rows with TRANS of 0 or below -1 appear only in TOTAL. Example: balances
                // 100 at 10 days, 50 at 45 days and 20 with TRANS -1 give COL30 100, COL60 50,
                // PRIORPERIOD 20 and TOTAL 170.
                string Q = "SELECT ACCOUNT, ONEX.GETACCOUNT(ACCOUNT) AS NAME, " +
                            "SUM(CASE WHEN TRANS > 0 AND DAYS < 31 THEN BALANCE ELSE 0 END) AS COL30, " +
                            "SUM(CASE WHEN TRANS > 0 AND DAYS > 30 AND DAYS < 61 THEN BALANCE ELSE 0 END) AS COL60, " +
                            "SUM(CASE WHEN TRANS > 0 AND DAYS > 60 AND DAYS < 91 THEN BALANCE ELSE 0 END) AS COL90, " +
                            "SUM(CASE WHEN TRANS > 0 AND DAYS > 90 AND DAYS < 121 THEN BALANCE ELSE 0 END) AS COL120, " +
                            "SUM(CASE WHEN TRANS > 0 AND DAYS > 120 THEN BALANCE ELSE 0 END) " +
                            "AS OTHER, SUM(CASE WHEN TRANS = -1 THEN BALANCE ELSE 0 END) AS PRIORPERIOD, SUM(BALANCE) AS TOTAL " +
                            "FROM ONEX." + TableName;
                // The same salesman, consultant and route filter is applied here and in
                // Trans_Click, so the detail rows agree with the summary row.
                string F = GetFilter();
                if (!string.IsNullOrEmpty(F)) Q += " WHERE " + F;
                Q += " GROUP BY ACCOUNT ORDER BY NAME;";

                Command.CommandText = Q;
                // The result is copied into T rather than replacing it, because the grid's
                // BrowseTable was built on this DataTable instance.
                Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(Command)), T);

                // Column totals are summed on the client from the rows in T and shown as footers.
                // With no rows, every footer reads zero.
                decimal A = 0, B = 0, C = 0, D = 0, E = 0, EE = 0, F0 = 0;
                foreach (DataRow row in T.Rows)
                {
                    A = A + (decimal)row["COL30"];
                    B = B + (decimal)row["COL60"];
                    C = C + (decimal)row["COL90"];
                    D = D + (decimal)row["COL120"];
                    E = E + (decimal)row["OTHER"];
                    EE = EE + (decimal)row["PRIORPERIOD"];
                    F0 = F0 + (decimal)row["TOTAL"];
                }

                RPAGrid.GetColumn("COL30").Footer = A.ToString(Settings.Global.NumberFormat);
                RPAGrid.GetColumn("COL60").Footer = B.ToString(Settings.Global.NumberFormat);
                RPAGrid.GetColumn("COL90").Footer = C.ToString(Settings.Global.NumberFormat);
                RPAGrid.GetColumn("COL120").Footer = D.ToString(Settings.Global.NumberFormat);
                RPAGrid.GetColumn("OTHER").Footer = E.ToString(Settings.Global.NumberFormat);
                RPAGrid.GetColumn("PRIORPERIOD").Footer = EE.ToString(Settings.Global.NumberFormat);
                RPAGrid.GetColumn("TOTAL").Footer = F0.ToString(Settings.Global.NumberFormat);

                // Percentages are computed only when the grand total is positive. This avoids
                // dividing by zero, and with a zero or negative total, PERCENT is left as copied.
                if (F0 > 0m)
                {
                    foreach (DataRow row in T.Rows)
                    {
                        // Each account's share of the grand total. Example: totals of 250 and 750
                        // give F0 = 1000, so the rows get 25 and 75.
                        row["PERCENT"] = ((decimal)row["TOTAL"] * 100) / F0;
                    }
                }

                R = true;
            }
            catch (Exception ex)
            {
                R = false;
                ex.ShowError(this.Title);
            }
            finally
            {
                // Runs on success and failure alike, so the wait indicator stops and the controls
                // come back either way.
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
                TButton.IsEnabled = true;
            }

            // Reset and focus run after the finally, so they also happen when the refresh failed.
            RPAGrid.Reset();
            PushFocus();
            
            return R;
        }

        public string GetFilter()
        {
            // Builds a WHERE fragment from the three selectors; an ID of zero or less means no
            // filter for that selector. Example: salesman 4 and route 7 give "SALESMAN = 4 AND
            // ROUTE = 7". With none selected it returns an empty string, which callers test before
            // appending.
            string Q = this.Salesman.ID > 0 ? ("SALESMAN = " + this.Salesman.ID.ToString()) : "";
            if (Consultant.ID > 0)
            {
                // " AND " is added only when an earlier condition exists, so the fragment never
                // starts with AND.
                Q += string.IsNullOrEmpty(Q) ? "" : " AND ";
                Q = Q + "CONSULTANT = " + Consultant.ID.ToString();
            }
            if (this.Route.ID > 0)
            {
                Q += string.IsNullOrEmpty(Q) ? "" : " AND ";
                Q = Q + "ROUTE = " + this.Route.ID.ToString();
            }
            
            return Q;
        }

        //--------------------------------------------------------------------------------

        public void StartGrid()
        {
            // Nine columns are added, and each FieldName must match a column of T built by
            // BuildTable.
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Account";
            C.Footer = "";
            C.FieldName = "NAME";
            C.FillGrid = true;
            RPAGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "0 - 30";
            C.ToolTip = "0 to 30 days";
            C.Footer = "";
            C.FieldName = "COL30";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPAGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "31 - 60";
            C.ToolTip = "31 to 60 days";
            C.Footer = "";
            C.FieldName = "COL60";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPAGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "61 - 90";
            C.ToolTip = "61 to 90 days";
            C.Footer = "";
            C.FieldName = "COL90";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPAGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "91 - 120";
            C.ToolTip = "91 to 120 days";
            C.Footer = "";
            C.FieldName = "COL120";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPAGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "121 and Above";
            C.ToolTip = "Greater than 120 days";
            C.Footer = "";
            C.FieldName = "OTHER";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPAGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Prior Period";
            C.ToolTip = "";
            C.Footer = "";
            C.FieldName = "PRIORPERIOD";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPAGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Total";
            C.Footer = "";
            C.FieldName = "TOTAL";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPAGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "%";
            C.ToolTip = "Total in Percent";
            C.Footer = "";
            C.FieldName = "PERCENT";
            // Percent is shown with two decimals instead of the global number format used by the
            // amount columns.
            C.FormatString = "F2";
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPAGrid.Columns.Add(C);

            // Binds the grid to T, so BuildTable must have run first; later refreshes change T's
            // rows in place.
            RPAGrid.BrowseData = new BrowseTable(RPAGrid, T);
            RPAGrid.Start();
        }

        //--------------------------------------------------------------------------------

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The task is not awaited. Errors are shown inside GetTransactionsAsync, and the panels
            // are disabled while it runs so that a second refresh cannot overlap it.
            GetTransactionsAsync();
        }

        /// <summary>
        /// Opens the bills behind the selected account. It refills the detail table and computes
        /// that account's balance, then passes both to a modal RPBillsTrans window.
        /// </summary>
        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;
            try
            {
                DataRow R = RPAGrid.GetCurrentDataRow();
                if (R != null)
                {
                    int Ac = (int)R["ACCOUNT"];
                    // Only a positive account ID opens the bills; any other value does nothing.
                    if (Ac > 0)
                    {
                        Connection = ConnectionString.GetConnection();
                        SqlCommand Command = new SqlCommand("", Connection);

                        // The detail table is emptied first, so it only ever holds the account
                        // being opened.
                        string Q = "DELETE FROM ONEX." + DetailTableName + ";";
                        Command.CommandText = Q;
                        Command.ExecuteNonQuery();

                        // Copies the account's rows from the summary table, with CUSTOMER filled
                        // from ONEX.GETPEOPLE(PEOPLE). ROUTE is not in the column list, so it
                        // takes its default of 0 in the detail table.
                        Q = "INSERT INTO ONEX." + DetailTableName + " (TRANS, DOCUMENT, DATE, DTYPE, NUMBER, ACCOUNT, SALESMAN, CONSULTANT, " +
                          "AMOUNT, BALANCE, DAYS, TODAY, SORTCOL, CUSTOMER) SELECT TRANS, DOCUMENT, DATE, DTYPE, NUMBER, ACCOUNT, SALESMAN, CONSULTANT, " +
                          "AMOUNT, BALANCE, DAYS, TODAY, SORTCOL, ONEX.GETPEOPLE(PEOPLE) FROM ONEX." + TableName + " WHERE ACCOUNT = " + Ac.ToString();
                        string F = GetFilter();
                        if (!string.IsNullOrEmpty(F)) Q = Q + " AND " + F;
                        // With the identity ID column, ORDER BY SORTCOL sets the order in which
                        // the new rows get their IDs.
                        Q += " ORDER BY SORTCOL;";

                        Command.CommandText = Q;
                        Command.ExecuteNonQuery();
                        Command.Parameters.Clear();

                        Q = "SELECT SUM(BALANCE) FROM ONEX." + DetailTableName;
                        Command.CommandText = Q;
                        decimal T = 0;
                        // SUM over no rows returns DBNull, not null. That case leaves the total
                        // at zero.
                        object O = Command.ExecuteScalar();
                        if (O != null && O != DBNull.Value) T = (decimal)O;

                        // The connection is closed before the modal window opens, so it is not
                        // held while the dialog is shown; the finally calls CloseConnection again.
                        ConnectionString.CloseConnection(Connection);

                        // The dialog gets the detail table name, the date, the filter names, the
                        // account and the precomputed total. Owner makes it open over this window.
                        RPBillsTrans W = new RPBillsTrans();
                        W.BillBase = "A";
                        W.TableName = DetailTableName;
                        W.Title = Title + " - Bills";
                        W.Date.OriginalDate = Date.Date.Value.Date;
                        W.Salesman.Text = this.Salesman.EntityName;
                        W.Consultant.Text = Consultant.EntityName;
                        W.Route.Text = this.Route.EntityName;
                        W.Account = Ac;
                        W.AccountName.Text = (string)R["NAME"];
                        W.Total = T;
                        W.Owner = this;
                        
                        W.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ShowError(this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            // Focus returns to the grid after the dialog closes, after an error, and when no row
            // or account was selected.
            PushFocus();
        }
    }
}

/*
 * Builds an aging report of open bills, for either receivables or payables, as of a chosen date,
 * using three server work tables created when the window loads. On load the work tables are
 * dropped and recreated, and the grid is bound to an in-memory summary table; nothing is queried
 * until Refresh runs GetTransactionsAsync. That method refills the main work table with open bills
 * and prior-period rows, then groups it per account into age buckets, footers and percentages. The
 * two detail buttons copy rows from the main work table into the detail table, using the same
 * condition from GetFilter, and pass that table's name to a modal bills window, so they depend on
 * a refresh having filled the main table.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.FinancialReports
{
    public partial class RPBillwise : Window
    {
        /// <summary>
        /// Must be set by the caller before the window loads, because Window_Loaded reads its Type
        /// and Date. Type "R" selects receivables and any other value selects payables, while
        /// GetTransactionsAsync reverses the sign of prior-period balances only when Type is "P".
        /// </summary>
        public RPParams Params;
        /// <summary>
        /// Main work table, holding one row per open bill plus prior-period rows; the summary and
        /// both detail views are read from it.
        /// </summary>
        private string TableName = Utility.GetReportTableName("A");
        /// <summary>
        /// Staging table for per-account prior-period balances before they are merged into the main
        /// table as TYPE 'P' rows.
        /// </summary>
        private string PriorTableName = Utility.GetReportTableName("B");
        /// <summary>
        /// Receives the rows for the bills windows. It has the same schema as the main table and is
        /// emptied and refilled on every Transactions or All Transactions click.
        /// </summary>
        private string DetailTableName = Utility.GetReportTableName("C");
        /// <summary>
        /// In-memory per-account summary that the grid browses. StartGrid binds it once, so later
        /// refreshes refill its rows rather than replacing the table.
        /// </summary>
        private DataTable T;

        public RPBillwise()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = (Params.Type == "R" ? "Receivables" : "Payables") + " (on Bill)";

            #region Start
            Date.OriginalDate = Params.Date;
            // The order of these three entries matters: GetFilter tests SelectedIndex 1 for due
            // bills and 2 for bills not yet due, and 0 adds no condition.
            Bills.Items.Add("All");
            Bills.Items.Add("Due");
            Bills.Items.Add("Not Due");
            Bills.SelectedIndex = 0;

            // T must exist before StartGrid binds it to the grid.
            BuildTable();

            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                // Each work table is dropped if present and then created again, so every session
                // starts with the current schema and no leftover rows.
                string S = "IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ";
                SqlCommand Command = new SqlCommand(S, Connection);
                Command.ExecuteNonQuery();
                Command.CommandText = BuildSQLTable(TableName);
                Command.ExecuteNonQuery();

                S = "IF OBJECT_ID('ONEX." + PriorTableName + "','U') IS NOT NULL DROP TABLE ONEX." + PriorTableName + "; ";
                Command.CommandText = S;
                Command.ExecuteNonQuery();
                Command.CommandText = BuildPriorTable();
                Command.ExecuteNonQuery();

                S = "IF OBJECT_ID('ONEX." + DetailTableName + "','U') IS NOT NULL DROP TABLE ONEX." + DetailTableName + "; ";
                Command.CommandText = S;
                Command.ExecuteNonQuery();
                // The detail table reuses the main table's schema because the detail inserts copy
                // its columns across one for one.
                Command.CommandText = BuildSQLTable(DetailTableName);
                Command.ExecuteNonQuery();

                StartGrid();
            }
            catch (Exception ex)
            {
                // On failure the query and detail controls are disabled, since the work tables may
                // not exist and every later action depends on them.
                this.Invalidate();
                TopPanel.IsEnabled = false;
                TButton.IsEnabled = false;
                ATButton.IsEnabled = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            #endregion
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
        /// Both the title-bar close and the Exit button come here; declining keeps the window open
        /// and returns focus to the grid.
        /// </summary>
        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit\n" + this.Title + " ?",
                "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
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
            RPBGrid.Focus();
        }

        #region Start Grid - Delete SQL Tables - Create SQL Table - BuildTable
        /// <summary>
        /// Column names must match the aliases of the summary SELECT in GetTransactionsAsync and the
        /// FieldName values set in StartGrid. ACCOUNT has no visible column, but Trans_Click reads
        /// it from the current row. PERCENT is not returned by the query and is computed
        /// afterwards.
        /// </summary>
        public void BuildTable()
        {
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
            C = new DataColumn("PERCENT", typeof(decimal));
            T.Columns.Add(C);
        }

        /// <summary>
        /// TYPE defaults to 'B', so bill rows inserted without a TYPE count as bills, while
        /// prior-period rows set 'P' explicitly. The identity ID follows insertion order, which
        /// AllTransClick relies on to find the last row of each account. TOTAL, NAME, NAMESORT and
        /// CUSTOMER are filled only in the detail copy.
        /// </summary>
        public string BuildSQLTable(string TName)
        {
            return "CREATE TABLE ONEX." + TName + " " +
                "(ID INT IDENTITY PRIMARY KEY CLUSTERED, TYPE CHAR(1) DEFAULT 'B', " +
                "TRANS INT DEFAULT 0, DOCUMENT INT DEFAULT 0, DATE DATETIME, " +
                "DTYPE CHAR(3) DEFAULT '', NUMBER VARCHAR(20) DEFAULT '', " +
                "NAME VARCHAR(50) DEFAULT '', CUSTOMER VARCHAR(100) DEFAULT '', NAMESORT VARCHAR(50) DEFAULT '', " +
                "ACCOUNT INT DEFAULT 0, SALESMAN INT DEFAULT 0, CONSULTANT INT DEFAULT 0, PEOPLE INT DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, " +
                "CREDITPERIOD INT DEFAULT 0, BALANCE DECIMAL(18,4) DEFAULT 0, TOTAL DECIMAL(18,4) DEFAULT 0, " +
                "DUEDATE DATETIME, DAYS INT DEFAULT 0, TODAY DATETIME, SORTCOL VARCHAR(30) DEFAULT '')";
        }

        /// <summary>
        /// Holds one row per account with a nonzero prior-period balance once the zero rows are
        /// deleted.
        /// </summary>
        public string BuildPriorTable()
        {
            return "CREATE TABLE ONEX." + PriorTableName + " " +
                "(ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "ACCOUNT INT DEFAULT 0, SALESMAN INT DEFAULT 0, PRIORPERIOD DECIMAL(18,4) DEFAULT 0)";
        }
        #endregion

        #region Get Transactions - Get Filter - Start Grid
        /// <summary>
        /// Runs the whole pipeline on one connection: empty the work tables, load bills, merge
        /// prior-period rows, then aggregate into T. It returns true on success; errors are shown
        /// and give false. The panels are disabled for the duration and re-enabled in finally,
        /// whatever the outcome.
        /// </summary>
        public async Task<bool> GetTransactionsAsync()
        {
            bool Result = false;
            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            T.Rows.Clear();

            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + TableName, Connection);
                // A timeout of 0 removes the time limit, and the setting stays on this command
                // object for every statement reused through it below.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();
                Command.CommandText = "DELETE FROM ONEX." + PriorTableName;
                await Command.ExecuteNonQueryAsync();

                #region Insert Bills - Prior Period
                // The row source comes from CommonFunctions.ReceivablePayable for the report type.
                // Its column order must match this insert list, and it takes the report date as
                // @DATE.
                string S = "INSERT INTO ONEX." + TableName + " " +
                    "(TRANS, DOCUMENT, DATE, DTYPE, NUMBER, ACCOUNT, SALESMAN, CONSULTANT, AMOUNT, CREDITPERIOD, " +
                    "BALANCE, DUEDATE, DAYS, TODAY, SORTCOL, PEOPLE) " + CommonFunctions.ReceivablePayable(Params.Type);

                Command.CommandText = S;
                Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());
                await Command.ExecuteNonQueryAsync();
                // Parameters are cleared after each parameterised statement because the same
                // command object is reused, and adding @DATE again without clearing would declare
                // it twice.
                Command.Parameters.Clear();
                // Bills with no balance left as of the date are dropped, so they add nothing to
                // the buckets or the detail lists.
                Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE BALANCE = 0;";
                await Command.ExecuteNonQueryAsync();

                // Prior-period balances are taken for every account flagged BILLWISE = 'Y', and
                // the zeros are removed next.
                S = "INSERT INTO ONEX." + PriorTableName + " " +
                    "(ACCOUNT, SALESMAN, PRIORPERIOD) " +
                    "SELECT A.ACCOUNT, A.SALESMAN, ONEX.PRIORPERIODBALANCE(A.ACCOUNT, @DATE) " +
                    "FROM ONEX.ACCOUNTINFO AS A WHERE A.BILLWISE = 'Y';";

                Command.CommandText = S;
                Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());
                await Command.ExecuteNonQueryAsync();
                Command.Parameters.Clear();
                S = "DELETE FROM ONEX." + PriorTableName + " WHERE PRIORPERIOD = 0;";
                Command.CommandText = S;
                await Command.ExecuteNonQueryAsync();

                if (Params.Type == "P")
                {
                    // For payables the sign is reversed before the merge.
                    S = "UPDATE ONEX." + PriorTableName + " SET PRIORPERIOD = (-1 * PRIORPERIOD);";
                    Command.CommandText = S;
                    await Command.ExecuteNonQueryAsync();
                }

                // Accounts that already have open bills get their prior-period row whatever its
                // sign, so a credit can offset their bills. DAYS is NULL, so the row falls into no
                // age bucket.
                S = "INSERT INTO ONEX." + TableName + " " +
                    "(ACCOUNT, SALESMAN, TYPE, NUMBER, BALANCE, DAYS) SELECT ACCOUNT, SALESMAN, 'P', 'Prior Period', " +
                    "PRIORPERIOD, NULL FROM ONEX." + PriorTableName + " AS P WHERE EXISTS " +
                    "(SELECT ID FROM ONEX." + TableName + " WHERE ACCOUNT = P.ACCOUNT)";

                Command.CommandText = S;
                await Command.ExecuteNonQueryAsync();
                // Deleting the merged accounts leaves only accounts without open bills in the
                // staging table.
                S = "DELETE FROM ONEX." + PriorTableName + " WHERE EXISTS " +
                    "(SELECT ID FROM ONEX." + TableName + " WHERE ACCOUNT = " + PriorTableName + ".ACCOUNT)";

                Command.CommandText = S;
                await Command.ExecuteNonQueryAsync();

                // Those remaining accounts appear only when their prior-period balance is
                // positive; a zero or negative carry-over on its own produces no report line.
                S = "INSERT INTO ONEX." + TableName + " (ACCOUNT, SALESMAN, TYPE, NUMBER, BALANCE, DAYS) " +
                    "SELECT ACCOUNT, SALESMAN, 'P', 'Prior Period', PRIORPERIOD, NULL FROM ONEX." + PriorTableName + " WHERE PRIORPERIOD > 0;";

                Command.CommandText = S;
                await Command.ExecuteNonQueryAsync();
                #endregion

                #region Fill Table
                // Bucket bounds are: DAYS below 31 goes to COL30, 31 to 60 to COL60, 61 to 90 to
                // COL90, 91 to 120 to COL120, and above 120 to OTHER. For example, a bill at 45
                // days adds to COL60 and one at 121 days adds to OTHER. Only 'B' rows age; 'P'
                // rows go to PRIORPERIOD, and TOTAL sums every row, so it equals the bucket
                // columns plus PRIORPERIOD.
                S = "SELECT ACCOUNT, ONEX.GETACCOUNT(ACCOUNT) AS NAME, " +
                    "SUM(CASE WHEN TYPE = 'B' AND DAYS < 31 THEN BALANCE ELSE 0 END) AS COL30, " +
                    "SUM(CASE WHEN TYPE = 'B' AND DAYS > 30 AND DAYS < 61 THEN BALANCE ELSE 0 END) AS COL60, " +
                    "SUM(CASE WHEN TYPE = 'B' AND DAYS > 60 AND DAYS < 91 THEN BALANCE ELSE 0 END) AS COL90, " +
                    "SUM(CASE WHEN TYPE = 'B' AND DAYS > 90 AND DAYS < 121 THEN BALANCE ELSE 0 END) AS COL120, " +
                    "SUM(CASE WHEN TYPE = 'B' AND DAYS > 120 THEN BALANCE ELSE 0 END) AS OTHER, " +
                    "SUM(CASE WHEN TYPE = 'P' THEN BALANCE ELSE 0 END) AS PRIORPERIOD, " +
                    "SUM(BALANCE) AS TOTAL FROM ONEX." + TableName;

                // The condition goes into WHERE before grouping, so buckets and totals reflect
                // only the matching rows.
                string Filter = GetFilter();
                if (!String.IsNullOrEmpty(Filter)) S += " WHERE " + Filter;
                S += " GROUP BY ACCOUNT ORDER BY NAME;";

                Command.CommandText = S;
                // @DATE is added because the due-status condition refers to it.
                Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());
                var Adapter = new SqlDataAdapter(Command);
                // Results are copied into the existing T rather than replacing it, which keeps the
                // grid's binding to T.
                Utility.CopyTable(await AsyncSQL.GetTable(Adapter), T);

                decimal Total30 = 0, Total60 = 0, Total90 = 0, Total120 = 0, Other = 0, Prior = 0, Total = 0;

                // The ELSE 0 in each bucket sum keeps those columns non-null for every grouped
                // account, and the direct decimal casts here depend on that.
                foreach (DataRow R in T.Rows)
                {
                    Total30 += (decimal)R["COL30"];
                    Total60 += (decimal)R["COL60"];
                    Total90 += (decimal)R["COL90"];
                    Total120 += (decimal)R["COL120"];
                    Other += (decimal)R["OTHER"];
                    Prior += (decimal)R["PRIORPERIOD"];
                    Total += (decimal)R["TOTAL"];
                }

                // Grand totals go to the column footers in the global number format.
                RPBGrid.GetColumn("COL30").Footer = Total30.ToString(Settings.Global.NumberFormat);
                RPBGrid.GetColumn("COL60").Footer = Total60.ToString(Settings.Global.NumberFormat);
                RPBGrid.GetColumn("COL90").Footer = Total90.ToString(Settings.Global.NumberFormat);
                RPBGrid.GetColumn("COL120").Footer = Total120.ToString(Settings.Global.NumberFormat);
                RPBGrid.GetColumn("OTHER").Footer = Other.ToString(Settings.Global.NumberFormat);
                RPBGrid.GetColumn("PRIORPERIOD").Footer = Prior.ToString(Settings.Global.NumberFormat);
                RPBGrid.GetColumn("TOTAL").Footer = Total.ToString(Settings.Global.NumberFormat);

                // Percentages are computed only when the grand total is positive, which avoids
                // dividing by zero; otherwise PERCENT stays empty. For example, an account total
                // of 250 against a grand total of 1000 gives 25.
                if (Total > 0)
                {
                    foreach (DataRow R in T.Rows)
                    {
                        R["PERCENT"] = (decimal)R["TOTAL"] * 100 / Total;
                    }
                }

                Result = true;
#endregion
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }

            // Reset runs after the finally block, so the grid is redrawn even when the load
            // failed.
            RPBGrid.Reset();
            PushFocus();
            return Result;
        }

        public string GetFilter()
        {
            string S = "";
            if (Salesman.ID > 0) S = "SALESMAN = " + Salesman.ID.ToString();

            if (Consultant.ID > 0)
            {
                S += String.IsNullOrEmpty(S) ? "" : " AND ";
                S += "CONSULTANT = " + Consultant.ID.ToString();
            }

            // Due keeps all prior-period rows together with bills whose due date has been reached.
            // The OR is parenthesised so it stays grouped when joined with the other conditions.
            if (Bills.SelectedIndex == 1)
            {
                S += String.IsNullOrEmpty(S) ? "" : " AND ";
                S += "(TYPE = 'P' OR DUEDATE <= @DATE)";
            }
            // Not Due keeps only bills due after the date, so prior-period rows drop out entirely.
            if (Bills.SelectedIndex == 2)
            {
                S += String.IsNullOrEmpty(S) ? "" : " AND ";
                S += "TYPE = 'B' AND DUEDATE > @DATE";
            }
            return S;
        }

        /// <summary>
        /// Each column's FieldName must name a column of T. The decimal columns share the global
        /// number format, while PERCENT uses two fixed decimals. This is called once from
        /// Window_Loaded, after BuildTable.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, RPBGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Account";
            C.Footer = "";
            C.FieldName = "NAME";
            C.FillGrid = true;
            RPBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RPBGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "0 - 30";
            C.ToolTip = "0 to 30 days";
            C.Footer = "";
            C.FieldName = "COL30";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RPBGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "31 - 60";
            C.ToolTip = "31 to 60 days";
            C.Footer = "";
            C.FieldName = "COL60";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RPBGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "61 - 90";
            C.ToolTip = "61 to 90 days";
            C.Footer = "";
            C.FieldName = "COL90";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RPBGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "91 - 120";
            C.ToolTip = "91 to 120 days";
            C.Footer = "";
            C.FieldName = "COL120";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RPBGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "121 and Above";
            C.ToolTip = "Greater than 120 days";
            C.Footer = "";
            C.FieldName = "OTHER";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RPBGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Prior Period";
            C.ToolTip = "Old Bills";
            C.Footer = "";
            C.FieldName = "PRIORPERIOD";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RPBGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Total";
            C.Footer = "";
            C.FieldName = "TOTAL";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RPBGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "%";
            C.ToolTip = "Total in Percent";
            C.Footer = "";
            C.FieldName = "PERCENT";
            C.FormatString = "F2";
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPBGrid.Columns.Add(C);

            RPBGrid.BrowseData = new BrowseTable(RPBGrid, T);
            RPBGrid.Start();
        }
        #endregion

        #region Refresh Transactions
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The returned task is not awaited. The method itself disables the top and bottom
            // panels while it runs, so Refresh cannot be clicked again meanwhile.
            GetTransactionsAsync();
        }
        #endregion

        #region Transactions
        /// <summary>
        /// Shows the bills of the selected summary row. The detail table is refilled from the main
        /// table for that account, using the current condition, and its balance sum is passed to
        /// RPBillsTrans.
        /// </summary>
        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;
            try
            {
                DataRow R = RPBGrid.GetCurrentDataRow();
                if (R != null)
                {
                    int Account = (int)R["ACCOUNT"];
                    if (Account > 0)
                    {
                        Connection = ConnectionString.GetConnection();
                        SqlCommand Command = new SqlCommand("", Connection);

                        string S = "DELETE FROM ONEX." + DetailTableName + ";";
                        Command.CommandText = S;
                        Command.ExecuteNonQuery();

                        // The condition is appended with AND because this statement already has a
                        // WHERE on ACCOUNT. ORDER BY SORTCOL makes the identity IDs follow SORTCOL
                        // order. CUSTOMER is filled from ONEX.GETPEOPLE applied to the PEOPLE
                        // column.
                        S = "INSERT INTO ONEX." + DetailTableName + " " +
                            "(TYPE, TRANS, DOCUMENT, DATE, DTYPE, NUMBER, ACCOUNT, SALESMAN, CONSULTANT, AMOUNT, CREDITPERIOD, " +
                            "BALANCE, DUEDATE, DAYS, TODAY, SORTCOL, CUSTOMER) " +
                            "SELECT TYPE, TRANS, DOCUMENT, DATE, DTYPE, NUMBER, ACCOUNT, SALESMAN, CONSULTANT, AMOUNT, CREDITPERIOD, " +
                            "BALANCE, DUEDATE, DAYS, TODAY, SORTCOL, ONEX.GETPEOPLE(PEOPLE) FROM ONEX." + TableName + " WHERE ACCOUNT = " + Account.ToString();

                        string Filter = GetFilter();
                        if (!String.IsNullOrEmpty(Filter)) S += " AND " + Filter;
                        S += " ORDER BY SORTCOL;";
                        Command.CommandText = S;
                        Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());
                        Command.ExecuteNonQuery();
                        Command.Parameters.Clear();

                        S = "SELECT SUM(BALANCE) FROM ONEX." + DetailTableName;
                        Command.CommandText = S;
                        decimal Total = 0;
                        // This local T holds the scalar result and hides the DataTable field
                        // inside this block. SUM over no rows returns NULL, which arrives as
                        // DBNull, so Total stays 0.
                        object T = Command.ExecuteScalar();
                        if (T != null && T != DBNull.Value) Total = (decimal)T;
                        // The connection is closed before the modal dialog opens, so it is not
                        // held while the dialog is shown; the dialog gets the detail table's name
                        // instead.
                        ConnectionString.CloseConnection(Connection);

                        RPBillsTrans F = new RPBillsTrans();
                        F.TableName = DetailTableName;
                        F.Title = this.Title + " - Bills";
                        F.Date.OriginalDate = Date.Date.Value.Date;
                        F.Salesman.Text = Salesman.EntityName;
                        F.Consultant.Text = Consultant.EntityName;
                        F.Account = Account;
                        F.AccountName.Text = (string)R["NAME"];
                        F.Bills.Text = (string)Bills.SelectedValue;
                        F.Total = Total;
                        F.Owner = this;
                        F.ShowDialog();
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
        #endregion

        #region All Transactions
        /// <summary>
        /// Works like Trans_Click but for every account. The detail rows also carry the account
        /// name and a sort key, and each account's total is written once so the grand sum can be
        /// read back.
        /// </summary>
        private void AllTransClick(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("", Connection);

                string S = "DELETE FROM ONEX." + DetailTableName + ";";
                Command.CommandText = S;
                Command.ExecuteNonQuery();

                // NAMESORT joins ONEX.ALPHANUMBER of the account with SORTCOL. ORDER BY ACCOUNT,
                // SORTCOL assigns IDs so that each account's rows form one consecutive block
                // ending at its highest ID.
                S = "INSERT INTO ONEX." + DetailTableName + " " +
                    "(TYPE, TRANS, DOCUMENT, DATE, DTYPE, NUMBER, ACCOUNT, SALESMAN, CONSULTANT, AMOUNT, CREDITPERIOD, " +
                    "BALANCE, DUEDATE, DAYS, TODAY, SORTCOL, NAME, NAMESORT, CUSTOMER) " +
                    "SELECT TYPE, TRANS, DOCUMENT, DATE, DTYPE, NUMBER, ACCOUNT, SALESMAN, CONSULTANT, AMOUNT, CREDITPERIOD, " +
                    "BALANCE, DUEDATE, DAYS, TODAY, SORTCOL, ONEX.GETACCOUNT(ACCOUNT), CONCAT(ONEX.ALPHANUMBER(ACCOUNT), SORTCOL), ONEX.GETPEOPLE(PEOPLE) FROM ONEX." + TableName;

                string Filter = GetFilter();
                if (!String.IsNullOrEmpty(Filter)) S += " WHERE " + Filter;
                S += " ORDER BY ACCOUNT, SORTCOL;";
                Command.CommandText = S;
                Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());
                Command.ExecuteNonQuery();
                Command.Parameters.Clear();
                // TOTAL is set only on the row with the highest ID of each account, to that
                // account's balance sum; the other rows keep the default 0. For example, rows with
                // IDs 3, 4 and 5 and balances 100, 50 and -20 give row 5 a TOTAL of 130.
                S = "UPDATE ONEX." + DetailTableName + " SET TOTAL = S.TOTAL " +
                    "FROM ONEX." + DetailTableName + " AS R " +
                    "INNER JOIN (SELECT ACCOUNT AS ACCOUNT, MAX(ID) AS ID, SUM(BALANCE) AS TOTAL " +
                    "FROM ONEX." + DetailTableName + " GROUP BY ACCOUNT) AS S ON R.ID = S.ID; ";
                Command.CommandText = S;
                Command.ExecuteNonQuery();

                // Because each account's sum is stored exactly once, summing TOTAL gives the grand
                // total of all listed balances.
                S = "SELECT SUM(TOTAL) FROM ONEX." + DetailTableName;
                Command.CommandText = S;
                decimal Total = 0;
                object T = Command.ExecuteScalar();
                if (T != null && T != DBNull.Value) Total = (decimal)T;
                ConnectionString.CloseConnection(Connection);

                RPAllBills F = new RPAllBills();
                F.TableName = DetailTableName;
                F.Title = this.Title + " - Bills";
                F.Date.OriginalDate = Date.Date.Value.Date;
                F.Salesman.Text = Salesman.EntityName;
                F.Consultant.Text = Consultant.EntityName;
                F.Bills.Text = (string)Bills.SelectedValue;
                F.Total = Total;
                F.Owner = this;
                F.ShowDialog();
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
        #endregion
    }
}

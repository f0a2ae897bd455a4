/*
 * Builds an ageing report of open bills for one control account, as receivables or payables
 * depending on IsReceivable. On load it drops and recreates two ONEX work tables, a summary table
 * and a detail table, and binds the grid to the in-memory DataTable T. A refresh fills the summary
 * table with the account's bill transactions and their balances as of the chosen date, then
 * removes rows with zero balance. It groups the rest by party into 30-day age buckets, copies the
 * result into T, and sets footer totals and percentages. Trans_Click copies the selected party's
 * rows into the detail table and opens RPBillsTrans on it, so it depends on the last refresh.
 */
using System;
using System.Data;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using Dorleno.FinancialReports;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for ControlBills.xaml
    /// </summary>
    public partial class ControlBills : System.Windows.Window
    {
        /// <summary>
        /// Set before the window loads. It picks the title and the document types GetSql selects:
        /// SUO or DNO for receivables, SUI or CNI for payables.
        /// </summary>
        public bool IsReceivable = true;

        /// <summary>
        /// The work tables are named through Utility.GetReportTableName with "A" and "B". "A" holds
        /// every bill row of the last refresh, and "B" holds one party's rows for the detail
        /// window. Both are recreated on each load.
        /// </summary>
        private string TableName = Utility.GetReportTableName("A");
        private string DetailTableName = Utility.GetReportTableName("B");
        /// <summary>
        /// The grid browses this table. Its columns match the aliases of the grouping query in
        /// GetTransactionsAsync, plus PERCENT, which is computed here.
        /// </summary>
        private DataTable T;

        public ControlBills()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The title is set first because the error messages and the exit prompt use it.
            Title = (IsReceivable ? "Receivables" : "Payables") + " (on Bill)";
            // The report date defaults to today with no time part.
            Date.OriginalDate = DateExtension.GetJustDate(DateTime.Now);

            // The order of these items matters: GetFilter treats index 1 as due and index 2 as not
            // due.
            Bills.Items.Add("All");
            Bills.Items.Add("Due");
            Bills.Items.Add("Not Due");
            Bills.SelectedIndex = 0;

            // T must exist before StartGrid, because the grid's BrowseTable binds to it.
            BuildTable();

            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();

                // Each work table is dropped if it already exists as a user table ('U') and then
                // created again. This leaves it empty and with the schema from BuildSQLTable.
                String CommandText = "IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ";
                SqlCommand Command = new SqlCommand(CommandText, Connection);
                Command.ExecuteNonQuery();

                Command.CommandText = BuildSQLTable(TableName);
                Command.ExecuteNonQuery();

                CommandText = "IF OBJECT_ID('ONEX." + DetailTableName + "','U') IS NOT NULL DROP TABLE ONEX." + DetailTableName + "; ";
                Command.CommandText = CommandText;
                Command.ExecuteNonQuery();

                Command.CommandText = BuildSQLTable(DetailTableName);
                Command.ExecuteNonQuery();

                StartGrid();
            }
            catch (Exception Ex)
            {
                // If the tables could not be prepared, the top panel and the button are disabled
                // so no refresh or detail runs against missing tables. The window can still be
                // closed.
                this.Invalidate();
                TopPanel.IsEnabled = false;
                TButton.IsEnabled = false;
                ExceptionMessage.ShowError(Ex, Title);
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

        /// <summary>
        /// asks confirmation before closing
        /// </summary>
        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                this.Close();
            else
                PushFocus();
        }

        /// <summary>
        /// Give over the focus to grid
        /// </summary>
        public void PushFocus()
        {
            RPCBGrid.Focus();
        }

        /// <summary>
        /// Builds a data table
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();
            // These names and types match the SELECT aliases of the grouping query, so the grid's
            // FieldNames line up with them.
            DataColumn Col = new DataColumn("PEOPLE", typeof(int));
            T.Columns.Add(Col);

            Col = new DataColumn("NAME", typeof(string));
            T.Columns.Add(Col);

            Col = new DataColumn("COL30", typeof(decimal));
            T.Columns.Add(Col);

            Col = new DataColumn("COL60", typeof(decimal));
            T.Columns.Add(Col);

            Col = new DataColumn("COL90", typeof(decimal));
            T.Columns.Add(Col);

            Col = new DataColumn("COL120", typeof(decimal));
            T.Columns.Add(Col);

            Col = new DataColumn("OTHER", typeof(decimal));
            T.Columns.Add(Col);

            Col = new DataColumn("TOTAL", typeof(decimal));
            T.Columns.Add(Col);

            // PERCENT is not returned by the query; it is filled after the footer totals are
            // known.
            Col = new DataColumn("PERCENT", typeof(decimal));
            T.Columns.Add(Col);
        }

        /// <summary>
        /// Builds a table to hold
        /// </summary>
        /// <param name="TName">Table name</param>
        public String BuildSQLTable(String TName)
        {
            // Column names here must match the INSERT lists in GetTransactionsAsync and
            // Trans_Click. SORTCOL receives T.TRANSORT and is capped at 30 characters.
            return "CREATE TABLE ONEX." + TName + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, " +
                "DOCUMENT INT DEFAULT 0, DATE DATETIME, DTYPE CHAR(3) DEFAULT '', NUMBER VARCHAR(20) DEFAULT '', PEOPLE INT DEFAULT 0, " +
                "SALESMAN INT DEFAULT 0, CONSULTANT INT DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, CREDITPERIOD INT DEFAULT 0, " +
                "BALANCE DECIMAL(18,4) DEFAULT 0, DUEDATE DATETIME, DAYS INT DEFAULT 0, TODAY DATETIME, SORTCOL VARCHAR(30) DEFAULT '')";
        }

        /// <summary>
        /// Gets the Where filter text
        /// </summary>
        public String GetFilter()
        {
            // Builds the conditions on work-table columns and joins them with AND. For salesman 5
            // with Due selected, the result is "SALESMAN = 5 AND DUEDATE <= @DATE". With no
            // salesman, no consultant and All selected, the result is empty. Every caller must
            // bind @DATE. Due includes bills that fall due on the report date itself.
            String Filter = "";

            if (Salesman.ID > 0)
                Filter = "SALESMAN = " + Salesman.ID.ToString();

            if (Consultant.ID > 0)
            {
                Filter += string.IsNullOrEmpty(Filter) ? "" : " AND ";
                Filter += "CONSULTANT = " + Consultant.ID.ToString();
            }

            if (Bills.SelectedIndex == 1)
            {
                Filter += string.IsNullOrEmpty(Filter) ? "" : " AND ";
                Filter += "DUEDATE <= @DATE";
            }
            if (Bills.SelectedIndex == 2)
            {
                Filter += string.IsNullOrEmpty(Filter) ? "" : " AND ";
                Filter += "DUEDATE > @DATE";
            }

            return Filter;
        }

        /// <summary>
        /// Start the Grid control
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, RPCBGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Customer or Vendor";
            Col.Footer = "";
            Col.FieldName = "NAME";
            // Only the name column has FillGrid set, so it is the one marked to fill the grid's
            // free width.
            Col.FillGrid = true;
            RPCBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, RPCBGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "0 - 30";
            Col.ToolTip = "0 to 30 days";
            Col.Footer = "";
            Col.FieldName = "COL30";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPCBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, RPCBGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "31 - 60";
            Col.ToolTip = "31 to 60 days";
            Col.Footer = "";
            Col.FieldName = "COL60";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPCBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, RPCBGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "61 - 90";
            Col.ToolTip = "61 to 90 days";
            Col.Footer = "";
            Col.FieldName = "COL90";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPCBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, RPCBGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "91 - 120";
            Col.ToolTip = "91 to 120 days";
            Col.Footer = "";
            Col.FieldName = "COL120";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPCBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, RPCBGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "121 and Above";
            Col.ToolTip = "Greater than 120 days";
            Col.Footer = "";
            Col.FieldName = "OTHER";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPCBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, RPCBGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Total";
            Col.Footer = "";
            Col.FieldName = "TOTAL";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPCBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, RPCBGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "%";
            Col.ToolTip = "Total in Percent";
            Col.Footer = "";
            Col.FieldName = "PERCENT";
            // The percent column uses a fixed two-decimal format instead of the global number
            // format.
            Col.FormatString = "F2";
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPCBGrid.Columns.Add(Col);

            // The grid shows whatever T holds, so its rows change only when GetTransactionsAsync
            // refills T and resets the grid.
            RPCBGrid.BrowseData = new BrowseTable(RPCBGrid, T);
            RPCBGrid.Start();
        }

        private String GetSql()
        {
            // Only documents marked BALANCE 'Y' are included, limited to the two document types
            // chosen by IsReceivable.
            String Ending = "D.BALANCE = 'Y' AND " + (IsReceivable ? "(D.DTYPE = 'SUO' OR D.DTYPE = 'DNO')" : "(D.DTYPE = 'SUI' OR D.DTYPE = 'CNI')");
            // The columns must stay in the order of the INSERT list: T.ID goes to TRANS, @DATE to
            // TODAY and T.TRANSORT to SORTCOL. DUEDATE is the bill date plus its credit period.
            // DAYS counts from the bill date, not the due date, so a bill dated 45 days before
            // @DATE gets 45 and lands in COL60.
            return "SELECT T.ID, T.DOCUMENT, T.DATE, D.DTYPE, T.NUMBER, T.PEOPLE, T.SALESMAN, T.CONSULTANT, T.AMOUNT, T.CREDITPERIOD, " +
                "ONEX.BILLDATEBALANCE(T.ID, @DATE) AS BALANCE, DATEADD(DAY, T.CREDITPERIOD, T.DATE) AS DUEDATE, DATEDIFF(DAY, T.DATE, @DATE) AS DAYS, @DATE, T.TRANSORT " +
                "FROM ONEX.TRANS AS T INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID WHERE T.ACCOUNT = " + Account.ID.ToString() +
                " AND T.TYPE = 'R' AND T.DATE <= @DATE AND T.BILL = 'Y' AND " + Ending + ";";
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // GetTransactionsAsync reports its own errors and re-enables the window in its finally
            // block.
            GetTransactionsAsync();
        }

        /// <summary>
        /// Build a temporary table filled with transactions
        /// </summary>
        public async Task<Boolean> GetTransactionsAsync()
        {
            // Done becomes true only if every step succeeds; it is false after any error.
            Boolean Done = false;

            // Set the form disabled so that the user cant work during processing
            IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            // T is emptied first, so a failed refresh shows an empty grid and not the previous
            // results.
            T.Rows.Clear();

            SqlConnection Connection = null;

            try
            {
                // The account is checked before any connection is opened. The exception goes to
                // the catch below, which shows the message.
                if (Account.ID == 0)
                    throw new DorlenoException("Control Account is not selected !");

                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + TableName, Connection);
                // A timeout of 0 removes the time limit. It applies to every later command run
                // through this same Command object.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                String CommandText = "INSERT INTO ONEX." + TableName + " (TRANS, DOCUMENT, DATE, DTYPE, NUMBER, PEOPLE, SALESMAN, CONSULTANT, " +
                    "AMOUNT, CREDITPERIOD, BALANCE, DUEDATE, DAYS, TODAY, SORTCOL) " + GetSql();
                Command.CommandText = CommandText;
                // @DATE is bound as a date with no time. GetSql uses it for the balance function,
                // DAYS, the date limit and TODAY.
                Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());

                await Command.ExecuteNonQueryAsync();
                // The parameters are cleared so @DATE can be added again below without a duplicate
                // name.
                Command.Parameters.Clear();
                // Bills with zero balance are removed, so fully settled bills appear neither in
                // the summary nor in the detail. Non-zero balances of either sign stay.
                Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE BALANCE = 0;";
                await Command.ExecuteNonQueryAsync();

                // Each bill's balance goes into one bucket by DAYS: 0-30, 31-60, 61-90, 91-120, or
                // over 120. For example, DAYS 95 counts in COL120. DAYS cannot be negative,
                // because only bills dated on or before @DATE are inserted. TOTAL sums all five
                // buckets.
                CommandText = "SELECT PEOPLE, ONEX.GETPEOPLE(PEOPLE) AS NAME, SUM(CASE WHEN DAYS < 31 THEN BALANCE ELSE 0 END) AS COL30, " +
                    "SUM(CASE WHEN DAYS > 30 AND DAYS < 61 THEN BALANCE ELSE 0 END) AS COL60, SUM(CASE WHEN DAYS > 60 AND DAYS < 91 " +
                    "THEN BALANCE ELSE 0 END) AS COL90, SUM(CASE WHEN DAYS > 90 AND DAYS < 121 THEN BALANCE ELSE 0 END) AS COL120, " +
                    "SUM(CASE WHEN DAYS > 120 THEN BALANCE ELSE 0 END) AS OTHER, SUM(BALANCE) AS TOTAL FROM ONEX." + TableName;

                // The filter sits in WHERE before GROUP BY, so salesman, consultant and due state
                // narrow which bills count toward each party.
                String Filter = GetFilter();
                if (!String.IsNullOrEmpty(Filter))
                    CommandText = CommandText + " WHERE " + Filter;

                // Rows are ordered by the party name returned from ONEX.GETPEOPLE.
                CommandText = CommandText + " GROUP BY PEOPLE ORDER BY NAME;";
                Command.CommandText = CommandText;
                Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());

                Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(Command)), T);

                // The footer totals are summed from the rows now in T, so they match exactly what
                // the grid shows.
                decimal Total30 = 0, Total60 = 0, Total90 = 0, Total120 = 0, Total0 = 0, TotalAmount = 0;
                foreach (DataRow Row in T.Rows)
                {
                    Total30 += (decimal)Row["COL30"];
                    Total60 += (decimal)Row["COL60"];
                    Total90 += (decimal)Row["COL90"];
                    Total120 += (decimal)Row["COL120"];
                    Total0 += (decimal)Row["OTHER"];
                    TotalAmount += (decimal)Row["TOTAL"];
                }

                RPCBGrid.GetColumn("COL30").Footer = Total30.ToString(Settings.Global.NumberFormat);
                RPCBGrid.GetColumn("COL60").Footer = Total60.ToString(Settings.Global.NumberFormat);
                RPCBGrid.GetColumn("COL90").Footer = Total90.ToString(Settings.Global.NumberFormat);
                RPCBGrid.GetColumn("COL120").Footer = Total120.ToString(Settings.Global.NumberFormat);
                RPCBGrid.GetColumn("OTHER").Footer = Total0.ToString(Settings.Global.NumberFormat);
                RPCBGrid.GetColumn("TOTAL").Footer = TotalAmount.ToString(Settings.Global.NumberFormat);

                // Each row's PERCENT is its share of the grand total; a party with 250 out of 1000
                // gets 25. When the total is zero or negative, PERCENT is left unset, which avoids
                // dividing by zero.
                if (TotalAmount > 0)
                {
                    foreach (DataRow Row in T.Rows)
                        Row["PERCENT"] = (decimal)Row["TOTAL"] * 100 / TotalAmount;
                }

                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                this.IsEnabled = true;
            }

            // This runs after the finally block even on failure, so the grid always redraws from
            // T.
            RPCBGrid.Reset();
            PushFocus();

            return Done;
        }

        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;

            try
            {
                // The current summary row is null when the grid has no row selected, and then
                // nothing happens.
                DataRow Row = RPCBGrid.GetCurrentDataRow();
                if (Row != null)
                {
                    int People = (int)Row["PEOPLE"];
                    if (People > 0)
                    {
                        Connection = ConnectionString.GetConnection();

                        SqlCommand Command = new SqlCommand("", Connection);
                        // The detail table is emptied and then refilled from the summary work
                        // table, so it shows the rows of the last refresh for this party only.
                        String CommandText = "DELETE FROM ONEX." + DetailTableName + ";";
                        Command.CommandText = CommandText;
                        Command.ExecuteNonQuery();

                        CommandText = "INSERT INTO ONEX." + DetailTableName + " (TRANS, DOCUMENT, DATE, DTYPE, NUMBER, PEOPLE, SALESMAN, CONSULTANT, " +
                            "AMOUNT, CREDITPERIOD, BALANCE, DUEDATE, DAYS, TODAY, SORTCOL) SELECT TRANS, DOCUMENT, DATE, DTYPE, NUMBER, " +
                            "PEOPLE, SALESMAN, CONSULTANT, AMOUNT, CREDITPERIOD, BALANCE, DUEDATE, DAYS, TODAY, SORTCOL FROM ONEX." + TableName +
                            " WHERE PEOPLE = " + People.ToString();

                        // The current GetFilter conditions are appended with AND after the party
                        // condition, and the @DATE they may use is bound just below.
                        String Filter = GetFilter();
                        if (!String.IsNullOrEmpty(Filter))
                            CommandText = CommandText + " AND " + Filter;

                        // With ORDER BY on this INSERT ... SELECT, SQL Server assigns the detail
                        // table's identity IDs in SORTCOL order.
                        CommandText = CommandText + " ORDER BY SORTCOL;";
                        Command.CommandText = CommandText;
                        Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());
                        Command.ExecuteNonQuery();
                        Command.Parameters.Clear();

                        // SUM returns NULL when no rows were copied. In that case Value is DBNull
                        // and Total stays 0.
                        CommandText = "SELECT SUM(BALANCE) FROM ONEX." + DetailTableName;
                        Command.CommandText = CommandText;
                        decimal Total = 0;
                        object Value = Command.ExecuteScalar();
                        if (Value != null && Value != DBNull.Value)
                            Total = (decimal)Value;

                        // The connection is closed before the modal dialog opens, so it is not
                        // held while the dialog is up.
                        ConnectionString.CloseConnection(Connection);

                        // The detail window receives the detail table name, the party, the current
                        // filter texts and the balance total. It opens modally with this window as
                        // owner.
                        RPBillsTrans W = new RPBillsTrans();
                        W.TableName = DetailTableName;
                        W.Title = Title + " - Bills";
                        W.Date.OriginalDate = Date.Date.Value.Date;
                        W.Salesman.Text = Salesman.EntityName;
                        W.Consultant.Text = Consultant.EntityName;
                        W.People = People;
                        W.AccountName.Text = (string)Row["NAME"];
                        W.Bills.Text = (string)Bills.SelectedValue;
                        W.Total = Total;
                        W.Owner = this;
                        W.ShowDialog();
                    }
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            // Focus returns to the grid whether or not the detail window was shown.
            PushFocus();
        }
    }
}

/*
 * Builds an aged receivables or payables report, one row per account, in a WPF window.
 * Window_Loaded drops and recreates three work tables in the ONEX schema and sets up the grid.
 * Refresh_Click then runs GetTransactionsAsync, which fills the main work table with outstanding
 * bill rows and prior-period rows and sums them into the in-memory DataTable T that the grid
 * shows. Trans_Click and AllTransClick copy filtered rows from the main table into the detail
 * table and open a drill-down dialog. GetFilter supplies the same Salesman, Consultant and
 * due-state filter to every query, so the grid and its drill-downs always agree.
 */
#region Using Directives

using Microsoft.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

#nullable disable
namespace Dorleno.FinancialReports;

/// <summary>
/// Interaction logic for RPBillwise.xaml
/// </summary>

public partial class RPBillwise : Window
{
    /// <summary>
    /// Main work table: one row per outstanding bill (TYPE 'B') plus one synthetic 'Prior Period'
    /// row (TYPE 'P') per account; the grid totals are grouped from it.
    /// </summary>
    private readonly string TableName = Utility.GetReportTableName("A");
    /// <summary>
    /// Per-account prior-period balances, used only as staging while GetTransactionsAsync decides
    /// which of them go into the main table.
    /// </summary>
    private readonly string PriorTableName = Utility.GetReportTableName("B");
    /// <summary>
    /// Drill-down table with the same schema as the main table, refilled on each Trans_Click or
    /// AllTransClick and handed to the dialog by name.
    /// </summary>
    private readonly string DetailTableName = Utility.GetReportTableName("C");

    /// <summary>
    /// Must be assigned before the window loads, since Window_Loaded reads it at once; Type "R"
    /// gives receivables, anything else gives payables, and only "P" flips the sign of prior-period
    /// balances.
    /// </summary>
    public RPParams Params;
    /// <summary>
    /// Grid source whose column names must match both the FieldName values in StartGrid and the
    /// aliases of the summary SELECT in GetTransactionsAsync.
    /// </summary>
    private DataTable T;

    public RPBillwise()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }


    #region Window

    /// <summary>
    /// Prepares the empty report: the grid is built here but no data is loaded until Refresh is
    /// clicked.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // The title is also the caption for every error box and the exit prompt.
        Title = (Params.Type == "R" ? "Receivables" : "Payables") + " (on Bill)";
        Date.OriginalDate = Params.Date;

        Bills.Items.Add("All");
        Bills.Items.Add("Due");
        Bills.Items.Add("Not Due");
        Bills.SelectedIndex = 0;

        // T must exist before StartGrid, because the grid's BrowseTable wraps this same instance
        // and later refreshes refill it in place.
        BuildTable();
        SqlConnection Connection = null;

        try
        {
            Connection = ConnectionString.GetConnection();

            // The tables are dropped before they are created so a table left over from an earlier
            // run, with any schema, cannot make CREATE TABLE fail.
            string Q = "IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ";
            SqlCommand Command = new SqlCommand(Q, Connection);
            Command.ExecuteNonQuery();

            Command.CommandText = BuildSQLTable(TableName);
            Command.ExecuteNonQuery();

            Q = "IF OBJECT_ID('ONEX." + PriorTableName + "','U') IS NOT NULL DROP TABLE ONEX." + PriorTableName + "; ";
            Command.CommandText = Q;
            Command.ExecuteNonQuery();

            Command.CommandText = BuildPriorTable();
            Command.ExecuteNonQuery();

            Q = "IF OBJECT_ID('ONEX." + DetailTableName + "','U') IS NOT NULL DROP TABLE ONEX." + DetailTableName + "; ";
            Command.CommandText = Q;
            Command.ExecuteNonQuery();

            Command.CommandText = BuildSQLTable(DetailTableName);
            Command.ExecuteNonQuery();

            // Runs only if all six statements succeeded; any failure skips the grid setup and goes
            // to the catch block.
            StartGrid();
        }

        catch (Exception Ex)
        {
            // Without the work tables nothing in the window can run, so the filter panel and both
            // drill-down buttons are switched off for good.
            WinExtension.Invalidate(this);
            TopPanel.IsEnabled = false;
            TButton.IsEnabled = false;
            ATButton.IsEnabled = false;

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
    /// Shared by the close mouse handler and the Exit button; choosing No returns focus to the grid
    /// instead of closing.
    /// </summary>
    public void ConfirmClosing()
    {
        if (AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            Close();
        else
            PushFocus();
    }

    public void PushFocus()
    {
        RPBGrid.Focus();
    }
    #endregion


    #region Build Table & SQL Code

    /// <summary>
    /// ACCOUNT is not shown in the grid but is kept so Trans_Click can read the selected row's
    /// account; PERCENT is the one column this code fills itself rather than the query.
    /// </summary>
    public void BuildTable()
    {
        T = new DataTable();

        // column - 0
        DataColumn Column = new DataColumn("ACCOUNT", typeof(int));
        T.Columns.Add(Column);

        // column - 1
        Column = new DataColumn("NAME", typeof(string));
        T.Columns.Add(Column);

        // column - 2
        Column = new DataColumn("COL30", typeof(decimal));
        T.Columns.Add(Column);

        // column - 3
        Column = new DataColumn("COL60", typeof(decimal));
        T.Columns.Add(Column);

        // column - 4
        Column = new DataColumn("COL90", typeof(decimal));
        T.Columns.Add(Column);

        // column - 5
        Column = new DataColumn("COL120", typeof(decimal));
        T.Columns.Add(Column);

        // column - 6
        Column = new DataColumn("OTHER", typeof(decimal));
        T.Columns.Add(Column);

        // column - 7
        Column = new DataColumn("PRIORPERIOD", typeof(decimal));
        T.Columns.Add(Column);

        // column - 8
        Column = new DataColumn("TOTAL", typeof(decimal));
        T.Columns.Add(Column);

        // column - 9
        Column = new DataColumn("PERCENT", typeof(decimal));
        T.Columns.Add(Column);
    }

    /// <summary>
    /// Used for both the main and the detail tables, so rows can be copied between them by column
    /// name; TYPE defaults to 'B', so inserts that leave TYPE out become bill rows.
    /// </summary>
    public string BuildSQLTable(string TName)
    {
        return "CREATE TABLE ONEX." + TName
               + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TYPE CHAR(1) DEFAULT 'B', TRANS INT DEFAULT 0, DOCUMENT INT DEFAULT 0, DATE DATETIME, " +
               "DTYPE CHAR(3) DEFAULT '', NUMBER VARCHAR(20) DEFAULT '', NAME VARCHAR(50) DEFAULT '', CUSTOMER VARCHAR(100) DEFAULT '', NAMESORT VARCHAR(50) DEFAULT '', " +
               "ACCOUNT INT DEFAULT 0, SALESMAN INT DEFAULT 0, CONSULTANT INT DEFAULT 0, PEOPLE INT DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, CREDITPERIOD INT DEFAULT 0, " +
               "BALANCE DECIMAL(18,4) DEFAULT 0, TOTAL DECIMAL(18,4) DEFAULT 0, DUEDATE DATETIME, DAYS INT DEFAULT 0, TODAY DATETIME, SORTCOL VARCHAR(30) DEFAULT '')";
    }

    /// <summary>
    /// Holds one balance per account and salesman; it has no TYPE or DAYS, since its rows are only
    /// copied into the main table as TYPE 'P'.
    /// </summary>
    public string BuildPriorTable()
    {
        return "CREATE TABLE ONEX." + PriorTableName +
               " (ID INT IDENTITY PRIMARY KEY CLUSTERED, ACCOUNT INT DEFAULT 0, SALESMAN INT DEFAULT 0, PRIORPERIOD DECIMAL(18,4) DEFAULT 0)";
    }
    #endregion


    #region Start

    /* FILL THE TABLE */
    public async Task<bool> GetTransactionsAsync()
    {
        // Rebuilds the report for the current date and filters, returning true on success; the
        // panels stay disabled and the wait indicator shows until the finally block runs.
        bool F = false;

        TopPanel.IsEnabled = false;
        BottomPanel.IsEnabled = false;
        Wait.StartWait();
        Message.Visibility = Visibility.Visible;
        // Cleared first so that if the queries fail, the grid shows an empty report and not stale
        // figures.
        T.Rows.Clear();
        SqlConnection Connection = null;

        try
        {
            Connection = await ConnectionString.GetConnectionAsync();
            // CommandTimeout 0 means no time limit; the same command object is reused for every
            // later statement, so the setting holds for all of them.
            SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + TableName, Connection)
            {
                CommandTimeout = 0
            };
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = "DELETE FROM ONEX." + PriorTableName;
            await Command.ExecuteNonQueryAsync();

            // The SELECT text comes from CommonFunctions.ReceivablePayable for the chosen type and
            // must yield the 16 listed columns in order; TYPE is left out, so each row gets the
            // default 'B'.
            string Q = "INSERT INTO ONEX." + TableName +
                       " (TRANS, DOCUMENT, DATE, DTYPE, NUMBER, ACCOUNT, SALESMAN, CONSULTANT, AMOUNT, CREDITPERIOD, BALANCE, DUEDATE, DAYS, TODAY, SORTCOL, PEOPLE) " +
                       CommonFunctions.ReceivablePayable(Params.Type);


            Command.CommandText = Q;
            // Date.Date must hold a value; Value on an empty date throws, and the catch block
            // reports it.
            Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());
            await Command.ExecuteNonQueryAsync();
            // Parameters are cleared after each use because the command is reused and adding @DATE
            // a second time would give a duplicate parameter.
            Command.Parameters.Clear();

            // Fully settled bills are dropped, so an account with no open bills has no 'B' rows
            // left.
            Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE BALANCE = 0;";
            await Command.ExecuteNonQueryAsync();

            // Only accounts flagged BILLWISE = 'Y' get a prior-period balance worked out, through
            // ONEX.PRIORPERIODBALANCE for the report date.
            Q = "INSERT INTO ONEX." + PriorTableName
                + " (ACCOUNT, SALESMAN, PRIORPERIOD) SELECT A.ACCOUNT, A.SALESMAN, ONEX.PRIORPERIODBALANCE(A.ACCOUNT, @DATE) FROM ONEX.ACCOUNTINFO AS A WHERE A.BILLWISE = 'Y';";
            Command.CommandText = Q;
            Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());
            await Command.ExecuteNonQueryAsync();
            Command.Parameters.Clear();

            // Zero balances would add rows that change no total.
            Q = "DELETE FROM ONEX." + PriorTableName + " WHERE PRIORPERIOD = 0;";
            Command.CommandText = Q;
            await Command.ExecuteNonQueryAsync();

            // For payables the sign is reversed so that prior amounts match the sign convention of
            // the payable bill rows.
            if (Params.Type == "P")
            {
                Q = "UPDATE ONEX." + PriorTableName + " SET PRIORPERIOD = (-1 * PRIORPERIOD);";
                Command.CommandText = Q;
                await Command.ExecuteNonQueryAsync();
            }

            // Accounts that already have open bills get their prior-period row whatever its sign,
            // so their total includes it even when it is negative.
            Q = "INSERT INTO ONEX." + TableName + " (ACCOUNT, SALESMAN, TYPE, NUMBER, BALANCE, DAYS) SELECT ACCOUNT, SALESMAN, 'P', 'Prior Period', PRIORPERIOD, NULL FROM ONEX." +
                PriorTableName + " AS P WHERE EXISTS (SELECT ID FROM ONEX." + TableName + " WHERE ACCOUNT = P.ACCOUNT)";
            Command.CommandText = Q;
            await Command.ExecuteNonQueryAsync();

            // Removes the accounts just handled so the next insert cannot add their prior row
            // twice.
            Q = "DELETE FROM ONEX." + PriorTableName + " WHERE EXISTS (SELECT ID FROM ONEX." + TableName + " WHERE ACCOUNT = " + PriorTableName + ".ACCOUNT)";
            Command.CommandText = Q;
            await Command.ExecuteNonQueryAsync();

            // Accounts with no open bills appear only if the prior balance is positive; for
            // example, such an account at -500 is left out, while one at 500 gets a single 'Prior
            // Period' row.
            Q = "INSERT INTO ONEX." + TableName + " (ACCOUNT, SALESMAN, TYPE, NUMBER, BALANCE, DAYS) SELECT ACCOUNT, SALESMAN, 'P', 'Prior Period', PRIORPERIOD, NULL FROM ONEX." +
                PriorTableName + " WHERE PRIORPERIOD > 0;";
            Command.CommandText = Q;
            await Command.ExecuteNonQueryAsync();

            // Aging buckets use DAYS for TYPE 'B' rows: DAYS 45 goes to COL60, 120 to COL120, 121
            // to OTHER. A 'P' row counts only toward PRIORPERIOD, and TOTAL sums every row of the
            // account.
            Q = "SELECT ACCOUNT, ONEX.GETACCOUNT(ACCOUNT) AS NAME, SUM(CASE WHEN TYPE = 'B' AND DAYS < 31 THEN BALANCE ELSE 0 END) AS COL30, " +
                      "SUM(CASE WHEN TYPE = 'B' AND DAYS > 30 AND DAYS < 61 THEN BALANCE ELSE 0 END) AS COL60, SUM(CASE WHEN TYPE = 'B' AND DAYS > 60 AND DAYS < 91 THEN BALANCE ELSE 0 END) AS COL90, " +
                      "SUM(CASE WHEN TYPE = 'B' AND DAYS > 90 AND DAYS < 121 THEN BALANCE ELSE 0 END) AS COL120, SUM(CASE WHEN TYPE = 'B' AND DAYS > 120 THEN BALANCE ELSE 0 END) AS OTHER, " +
                      "SUM(CASE WHEN TYPE = 'P' THEN BALANCE ELSE 0 END) AS PRIORPERIOD, SUM(BALANCE) AS TOTAL FROM ONEX." + TableName;

            // The same filter is applied to the bill rows and the prior rows, so a salesman filter
            // also limits prior-period rows by their SALESMAN value.
            string F1 = GetFilter();

            if (!string.IsNullOrEmpty(F1))
                Q = Q + " WHERE " + F1;

            Q = Q + " GROUP BY ACCOUNT ORDER BY NAME;";

            Command.CommandText = Q;
            Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());
            // @DATE is added again because the 'Due' and 'Not Due' filters refer to it; results
            // are copied into the existing T so the grid's BrowseTable keeps its reference.
            Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(Command)), T);

            // Column totals are worked out on the client from the rows that passed the filter, so
            // the footers always match what the grid lists.
            decimal Tot30 = 0, Tot60 = 0, Tot90 = 0, Tot120 = 0, TotOther = 0, TotPriorPeriod = 0, TotTotal = 0;
            foreach (DataRow R in T.Rows)
            {
                Tot30 = Tot30 + (decimal)R["COL30"];
                Tot60 = Tot60 + (decimal)R["COL60"];
                Tot90 = Tot90 + (decimal)R["COL90"];
                Tot120 = Tot120 + (decimal)R["COL120"];
                TotOther = TotOther + (decimal)R["OTHER"];
                TotPriorPeriod = TotPriorPeriod + (decimal)R["PRIORPERIOD"];
                TotTotal = TotTotal + (decimal)R["TOTAL"];
            }

            RPBGrid.GetColumn("COL30").Footer = Tot30.ToString(Settings.Global.NumberFormat);
            RPBGrid.GetColumn("COL60").Footer = Tot60.ToString(Settings.Global.NumberFormat);
            RPBGrid.GetColumn("COL90").Footer = Tot90.ToString(Settings.Global.NumberFormat);
            RPBGrid.GetColumn("COL120").Footer = Tot120.ToString(Settings.Global.NumberFormat);
            RPBGrid.GetColumn("OTHER").Footer = TotOther.ToString(Settings.Global.NumberFormat);
            RPBGrid.GetColumn("PRIORPERIOD").Footer = TotPriorPeriod.ToString(Settings.Global.NumberFormat);
            RPBGrid.GetColumn("TOTAL").Footer = TotTotal.ToString(Settings.Global.NumberFormat);

            // Percentages are worked out only when the grand total is positive; otherwise PERCENT
            // stays unset. For example, totals of 200 and 800 give 20 and 80.
            if (TotTotal > 0)
                foreach (DataRow R in T.Rows) R["PERCENT"] = (decimal)R["TOTAL"] * 100 / TotTotal;

            F = true;
        }

        catch (Exception Ex)
        {
            F = false;
            ExceptionMessage.ShowError(Ex, Title);
        }

        finally
        {
            ConnectionString.CloseConnection(Connection);
            Wait.StopWait();
            Message.Visibility = Visibility.Collapsed;
            TopPanel.IsEnabled = true;
            BottomPanel.IsEnabled = true;
        }

        // Reset and refocus run after both success and failure, so the grid always redraws against
        // the current contents of T.
        RPBGrid.Reset();
        PushFocus();
        return F;
    }

    /// <summary>
    /// Builds a WHERE fragment with no leading keyword; callers add "WHERE" or "AND". An empty
    /// string means no filter.
    /// </summary>
    public string GetFilter()
    {
        string F = "";

        if (Salesman.ID > 0)
            F = "SALESMAN = " + Salesman.ID;

        if (Consultant.ID > 0)
        {
            F += string.IsNullOrEmpty(F) ? "" : " AND ";
            F = F + "CONSULTANT = " + Consultant.ID;
        }

        // 'Due' keeps every prior-period row and bills whose DUEDATE is on or before the report
        // date, so the caller must supply @DATE.
        if (Bills.SelectedIndex == 1)
        {
            F += string.IsNullOrEmpty(F) ? "" : " AND ";
            F = F + "(TYPE = 'P' OR DUEDATE <= @DATE)";
        }

        // 'Not Due' keeps only bills due after the report date, so prior-period rows never appear
        // under this option.
        if (Bills.SelectedIndex == 2)
        {
            F += string.IsNullOrEmpty(F) ? "" : " AND ";
            F = F + "TYPE = 'B' AND DUEDATE > @DATE";
        }

        return F;
    }

    /* CONSTRUCTION THE DATAGRID */
    public void StartGrid()
    {
        // Eight visible columns; FieldName ties each to a column of T, and the empty footers are
        // filled with totals by GetTransactionsAsync.
        DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, RPBGrid)
        {
            DataType = DGridDataType.String,
            Header = "Account",
            Footer = "",
            FieldName = "NAME",
            FillGrid = true
        };
        RPBGrid.Columns.Add(Column);

        Column = new DGridColumn(DGridColumnType.TextBox, RPBGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "0 - 30",
            ToolTip = "0 to 30 days",
            Footer = "",
            FieldName = "COL30",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        RPBGrid.Columns.Add(Column);

        Column = new DGridColumn(DGridColumnType.TextBox, RPBGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "31 - 60",
            ToolTip = "31 to 60 days",
            Footer = "",
            FieldName = "COL60",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        RPBGrid.Columns.Add(Column);

        Column = new DGridColumn(DGridColumnType.TextBox, RPBGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "61 - 90",
            ToolTip = "61 to 90 days",
            Footer = "",
            FieldName = "COL90",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        RPBGrid.Columns.Add(Column);

        Column = new DGridColumn(DGridColumnType.TextBox, RPBGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "91 - 120",
            ToolTip = "91 to 120 days",
            Footer = "",
            FieldName = "COL120",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        RPBGrid.Columns.Add(Column);

        Column = new DGridColumn(DGridColumnType.TextBox, RPBGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "121 and Above",
            ToolTip = "Greater than 120 days",
            Footer = "",
            FieldName = "OTHER",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        RPBGrid.Columns.Add(Column);

        Column = new DGridColumn(DGridColumnType.TextBox, RPBGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Prior Period",
            ToolTip = "Old Bills",
            Footer = "",
            FieldName = "PRIORPERIOD",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        RPBGrid.Columns.Add(Column);

        Column = new DGridColumn(DGridColumnType.TextBox, RPBGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Total",
            Footer = "",
            FieldName = "TOTAL",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        RPBGrid.Columns.Add(Column);

        Column = new DGridColumn(DGridColumnType.TextBox, RPBGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "%",
            ToolTip = "Total in Percent",
            Footer = "",
            FieldName = "PERCENT",
            FormatString = "F2",
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        RPBGrid.Columns.Add(Column);

        // Binds the grid to T itself, not to a copy, which is why the refresh code refills T in
        // place.
        RPBGrid.BrowseData = new BrowseTable(RPBGrid, T);
        RPBGrid.Start();
    }
    #endregion


    #region OTHER Events

    /* REFRESH THE DATABASE */
    private void Refresh_Click(object sender, RoutedEventArgs e)
    {
        #pragma warning disable CS4014
        // Fire-and-forget: the success flag is ignored because GetTransactionsAsync already
        // reports its own errors and re-enables the panels.
        GetTransactionsAsync();
        #pragma warning restore CS4014
    }

    /* TRANSACTION FOR SELECTED ROW */
    private void Trans_Click(object sender, RoutedEventArgs e)
    {
        SqlConnection Connection = null;

        try
        {
            // Does nothing when no row is selected or the row's ACCOUNT is not positive.
            DataRow R = RPBGrid.GetCurrentDataRow();
            if (R != null)
            {
                // Account
                int A = (int)R["ACCOUNT"];

                if (A > 0)
                {
                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new SqlCommand("", Connection);

                    // The detail table is emptied first so the dialog sees only the selected
                    // account.
                    string Q = "DELETE FROM ONEX." + DetailTableName + ";";
                    Command.CommandText = Q;
                    Command.ExecuteNonQuery();

                    // ONEX.GETPEOPLE turns the PEOPLE id into the CUSTOMER text. Rows are inserted
                    // in SORTCOL order, and GetFilter is added with AND after the account
                    // condition.
                    Q = "INSERT INTO ONEX." + DetailTableName +
                        " (TYPE, TRANS, DOCUMENT, DATE, DTYPE, NUMBER, ACCOUNT, SALESMAN, CONSULTANT, AMOUNT, CREDITPERIOD, BALANCE, DUEDATE, DAYS, TODAY, SORTCOL, CUSTOMER) SELECT " +
                        "TYPE, TRANS, DOCUMENT, DATE, DTYPE, NUMBER, ACCOUNT, SALESMAN, CONSULTANT, AMOUNT, CREDITPERIOD, BALANCE, DUEDATE, DAYS, TODAY, SORTCOL, ONEX.GETPEOPLE(PEOPLE) FROM ONEX." +
                        TableName + " WHERE ACCOUNT = " + A;

                    string F = GetFilter();

                    if (!string.IsNullOrEmpty(F))
                        Q = Q + " AND " + F;

                    Q += " ORDER BY SORTCOL;";

                    Command.CommandText = Q;
                    Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());
                    Command.ExecuteNonQuery();
                    Command.Parameters.Clear();

                    // The dialog's total is the sum of the copied balances, so it matches the
                    // filtered rows rather than the grid row's TOTAL.
                    Q = "SELECT SUM(BALANCE) FROM ONEX." + DetailTableName;
                    Command.CommandText = Q;

                    decimal Total = 0;
                    object O = Command.ExecuteScalar();
                    if (O != null && O != DBNull.Value) Total = (decimal)O;

                    // The connection is closed before the modal dialog opens, so it is not held
                    // while the dialog is shown; the finally block closes it again.
                    ConnectionString.CloseConnection(Connection);

                    // The dialog receives only the detail table name and the current filter
                    // captions; it reads the rows itself.
                    RPBillsTrans R1 = new RPBillsTrans
                    {
                        TableName = DetailTableName,
                        Title = Title + " - Bills", 
                        Date = { OriginalDate = Date.Date.Value.Date }, 
                        Salesman = { Text = Salesman.EntityName },
                        Consultant = { Text = Consultant.EntityName }, 
                        Account = A, 
                        AccountName = { Text = (string)R["NAME"] }, 
                        Bills = { Text = (string)Bills.SelectedValue }, 
                        Total = Total, 
                        Owner = this
                    };
                    R1.ShowDialog();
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

        PushFocus();
    }

    /* ALL TRANSACTION IN THE CURRENT FILTER */
    private void AllTransClick(object sender, RoutedEventArgs e)
    {
        SqlConnection Connection = null;

        try
        {
            Connection = ConnectionString.GetConnection();
            SqlCommand Command = new SqlCommand("", Connection);

            // The detail table is refilled for every account that passes the current filter.
            string Q = "DELETE FROM ONEX." + DetailTableName + ";";
            Command.CommandText = Q;
            Command.ExecuteNonQuery();

            // NAMESORT joins ONEX.ALPHANUMBER(ACCOUNT) with SORTCOL to give one sortable key, and
            // NAME and CUSTOMER are resolved during the copy.
            Q = "INSERT INTO ONEX." + DetailTableName +
                   " (TYPE, TRANS, DOCUMENT, DATE, DTYPE, NUMBER, ACCOUNT, SALESMAN, CONSULTANT, AMOUNT, CREDITPERIOD, BALANCE, DUEDATE, DAYS, TODAY, SORTCOL, NAME, NAMESORT, CUSTOMER) SELECT " +
                   "TYPE, TRANS, DOCUMENT, DATE, DTYPE, NUMBER, ACCOUNT, SALESMAN, CONSULTANT, AMOUNT, CREDITPERIOD, BALANCE, DUEDATE, DAYS, TODAY, SORTCOL, ONEX.GETACCOUNT(ACCOUNT), CONCAT(ONEX.ALPHANUMBER(ACCOUNT), SORTCOL), ONEX.GETPEOPLE(PEOPLE) FROM ONEX." +
                   TableName;

            string F = GetFilter();

            if (!string.IsNullOrEmpty(F))
                Q = Q + " WHERE " + F;

            // Inserting in ACCOUNT, SORTCOL order makes the last ID of each account its last row,
            // which the next update depends on.
            Q = Q + " ORDER BY ACCOUNT, SORTCOL;";

            Command.CommandText = Q;
            Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());
            Command.ExecuteNonQuery();
            Command.Parameters.Clear();

            // Writes each account's balance sum into TOTAL of its highest-ID row only, leaving the
            // other rows at the default 0; for balances 100 and 50, the second row gets 150.
            Q = "UPDATE ONEX." + DetailTableName + " SET TOTAL = S.TOTAL FROM ONEX." + DetailTableName + " AS R INNER JOIN (SELECT ACCOUNT AS ACCOUNT, MAX(ID) AS ID, SUM(BALANCE) AS TOTAL FROM ONEX." +
                DetailTableName + " GROUP BY ACCOUNT) AS S ON R.ID = S.ID; ";
            Command.CommandText = Q;
            Command.ExecuteNonQuery();

            // Because only one row per account carries a TOTAL, summing TOTAL gives the grand
            // total without counting any account twice.
            Q = "SELECT SUM(TOTAL) FROM ONEX." + DetailTableName;
            Command.CommandText = Q;

            decimal Total = 0;
            object O = Command.ExecuteScalar();
            if (O != null && O != DBNull.Value) Total = (decimal)O;

            // Closed before the modal dialog for the same reason as in Trans_Click; the finally
            // block still runs.
            ConnectionString.CloseConnection(Connection);

            RPAllBills R1 = new RPAllBills {
                TableName = DetailTableName, 
                Title = Title + " - Bills", 
                Date = { OriginalDate = Date.Date.Value.Date }, 
                Salesman = { Text = Salesman.EntityName },
                Consultant = { Text = Consultant.EntityName }, 
                Bills = { Text = (string)Bills.SelectedValue }, 
                Total = Total, 
                Owner = this
            };
            R1.ShowDialog();
        }

        catch (Exception Ex)
        {
            ExceptionMessage.ShowError(Ex, Title);
        }

        finally
        {
            ConnectionString.CloseConnection(Connection);
        }

        // Focus goes back to the grid after the dialog closes or an error is shown.
        PushFocus();
    }
    #endregion
}

/*
 * Builds a budget-versus-actual report in three SQL work tables and shows them in three grids. On
 * load the work tables are dropped and recreated, and the grids are bound to them; Refresh then
 * empties the tables and refills them for the selected budget and location. The first table holds
 * the budget's accounts, the second holds one row per budget period, and the third holds each
 * account in each period. The period grid (BRMGrid) drives the account grid (BRDGrid) through its
 * after-paint action, and the Account button copies one account's periods into the in-memory table
 * T for the overlay grid.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using Dorleno.Locations;

namespace Dorleno.OtherReports
{
    public partial class BudgetReport : Window
    {
        /// <summary>
        /// Location id used to filter posted transactions; 0 means all locations and adds no
        /// location filter to the actual-amount query.
        /// </summary>
        int Location;
        /// <summary>
        /// Period of the current row in BRMGrid, set by BudgetAfterPaint and used to filter
        /// BRDGrid.
        /// </summary>
        int PeriodId;
        /// <summary>
        /// Work table holding the list of account ids that belong to the selected budget.
        /// </summary>
        string AccountTable = Utility.GetReportTableName("A");
        /// <summary>
        /// Work table with one row per budget period, holding budget, actual, variance and variance
        /// percent.
        /// </summary>
        string BudgetTable = Utility.GetReportTableName("B");
        /// <summary>
        /// Work table with one row per account and period, holding the period budget and that
        /// account's actual amount.
        /// </summary>
        string AccountPeriod = Utility.GetReportTableName("C");
        /// <summary>
        /// In-memory rows for the single-account overlay, filled by AccountReportAsync and shown
        /// through BACGrid.
        /// </summary>
        DataTable T;

        public BudgetReport()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        /// <summary>
        /// Drops and recreates the three work tables, so every opening of the window starts with
        /// empty tables. GetReportAsync later only deletes their rows.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;

            try
            {
                AddContextMenu();

                Connection = ConnectionString.GetConnection();
                
                // OBJECT_ID with type 'U' guards the DROP, so the first run, when the table does
                // not exist yet, does not fail.
                string Command = "IF OBJECT_ID('ONEX." + AccountTable + "','U') IS NOT NULL DROP TABLE ONEX." + AccountTable + "; ";
                SqlCommand Cmd = new SqlCommand(Command, Connection);
                
                Cmd.ExecuteNonQuery();
                Cmd.CommandText = BuildAccount();
                Cmd.ExecuteNonQuery();

                Command = "IF OBJECT_ID('ONEX." + BudgetTable + "','U') IS NOT NULL DROP TABLE ONEX." + BudgetTable + "; ";
                Cmd.CommandText = Command;
                Cmd.ExecuteNonQuery();

                Cmd.CommandText = BuildBudget();
                Cmd.ExecuteNonQuery();
                
                Command = "IF OBJECT_ID('ONEX." + AccountPeriod + "','U') IS NOT NULL DROP TABLE ONEX." + AccountPeriod + "; ";
                Cmd.CommandText = Command;
                Cmd.ExecuteNonQuery();

                Cmd.CommandText = BuildAccountPeriod();
                Cmd.ExecuteNonQuery();

                // The column names match the SELECT in AccountReportAsync, so that result can be
                // copied into T. T must exist before AccountStartGrid binds BACGrid to it.
                T = new DataTable();
                DataColumn D = new DataColumn("SDATE", typeof(DateTime));
                T.Columns.Add(D);
                D = new DataColumn("EDATE", typeof(DateTime));
                T.Columns.Add(D);
                D = new DataColumn("AMOUNT", typeof(decimal));
                T.Columns.Add(D);
                D = new DataColumn("NAME", typeof(string));
                T.Columns.Add(D);
                
                AccountStartGrid();

                // BRDGrid is set up before BRMGrid, because BRMGrid's after-paint action filters
                // and resets BRDGrid.
                StartAmountGrid();
                StartGrid();
                
                return;
            }
            catch (Exception E)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(E, this.Title);
            }
            finally
            {
                // Runs after the early return as well, so the connection is closed on both the
                // success path and the error path.
                ConnectionString.CloseConnection(Connection);
            }
        }
        /// <summary>
        /// Asks for confirmation before closing. If the user says No, focus goes back to the period
        /// grid.
        /// </summary>
        public void WindowClose()
        {
            string Str = this.Title + "\nAre you sure you want to exit !";
            if (AlertBox.MessageBoxEx(Str, this.Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                this.Close();
            }
            else
            {
                PushFocus();
            }
        }
        private void PushFocus()
        {
            BRMGrid.Focus();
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
        /// <summary>
        /// Opens the location dialog with the current location preselected. The dialog writes its
        /// answer into the same ReturnValue object, which is read after ShowDialog returns.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue R = new ReturnValue();

            LocationSelection LS = new LocationSelection();

            R.ID = this.Location;

            LS.RetParams = R;
            LS.Owner = this;
            LS.ShowDialog();

            // A cancelled dialog leaves Location and the label unchanged.
            if (R.Cancelled == false)
            {
                SetLocation(R);
            }
        }
        /// <summary>
        /// Only stores the id and shows the name. The report figures change on the next Refresh,
        /// when GetReportAsync reads Location.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;

            LocationName.Text = R.Name;
        }
        /// <summary>
        /// Attaches a right-click menu to the location icon. Both items share Menu_Click and are
        /// told apart by their Tag strings.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter Converter = new FontFamilyConverter();
            ContextMenu M = new ContextMenu();
            MenuItem I = new MenuItem();

            I.Header = "Select a Location";
            I.FontFamily = (FontFamily)Converter.ConvertFromString(CommonProperties.FontFamily);
            I.Tag = "Select";
            I.Click += new RoutedEventHandler(Menu_Click);
            M.Items.Add(I);
            I = new MenuItem();

            I.Header = "Select All Locations";
            I.FontFamily = (FontFamily)Converter.ConvertFromString(CommonProperties.FontFamily);
            I.Tag = "All";
            I.Click += new RoutedEventHandler(Menu_Click);
            M.Items.Add(I);
            ChangeLocation.ContextMenu = M;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }
        /// <summary>
        /// "Select" opens the location dialog. Any other tag, here "All", resets Location to 0, so
        /// the actual amounts are summed over every location.
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            string Str = (string)((MenuItem)sender).Tag;

            if (Str == "Select")
            {
                GetLocation();
                return;
            }
            
            ReturnValue R = new ReturnValue();

            R.ID = 0;
            R.Name = "All";
            SetLocation(R);
        }
        /// <summary>
        /// Returns the CREATE TABLE text for the account list. ACCOUNT is filled by GetReportAsync
        /// from either the budget's own accounts or an account group.
        /// </summary>
        public string BuildAccount()
        {
            string SQLCommand = "CREATE TABLE ONEX." + AccountTable + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, ACCOUNT INT DEFAULT 0)";

            return SQLCommand;
        }
        /// <summary>
        /// Returns the CREATE TABLE text for the period table. NAME holds a date sort key, PERIOD
        /// holds the budget period id, and VARIANCE and VP are computed after the actuals are
        /// summed.
        /// </summary>
        public string BuildBudget()
        {
            string SQLCommand = "CREATE TABLE ONEX." + BudgetTable + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, NAME VARCHAR(30) DEFAULT '', DNAME VARCHAR(30) DEFAULT '', PERIOD INT DEFAULT 0, SDATE DATETIME, EDATE DATETIME, BUDGET DECIMAL(18,4) DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, VARIANCE DECIMAL(18,4) DEFAULT 0, VP DECIMAL(18,4) DEFAULT 0)";

            return SQLCommand;
        }
        /// <summary>
        /// Returns the CREATE TABLE text for the account-by-period table. NAME holds the account
        /// name, so rows can be listed by account.
        /// </summary>
        public string BuildAccountPeriod()
        {
            string SQLCommand = "CREATE TABLE ONEX." + AccountPeriod + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, PERIOD INT DEFAULT 0, ACCOUNT INT DEFAULT 0, NAME VARCHAR(100) DEFAULT '', SDATE DATETIME, EDATE DATETIME, BUDGET DECIMAL(18,4) DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0)";

            return SQLCommand;
        }

        /// <summary>
        /// Defines the period grid columns and binds the grid to the period work table. The hidden
        /// NAME column is the sort column, so rows appear in the order of the date sort key built
        /// in GetReportAsync.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, BRMGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "From";
            C.Footer = "";
            C.FieldName = "SDATE";
            C.FormatString = Settings.Global.DateFormatString;
            BRMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, BRMGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "To";
            C.Footer = "";
            C.FieldName = "EDATE";
            C.FormatString = Settings.Global.DateFormatString;
            BRMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, BRMGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Budget";
            C.FieldName = "BUDGET";
            C.Decimals = Settings.Global.Decimals;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, BRMGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Actual";
            C.FieldName = "AMOUNT";
            C.Decimals = Settings.Global.Decimals;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, BRMGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Variance";
            C.FieldName = "VARIANCE";
            C.Decimals = Settings.Global.Decimals;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, BRMGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "%";
            C.FieldName = "VP";
            C.ToolTip = "Variance in %";
            C.Decimals = Settings.Global.Decimals;
            // Percent is shown with two decimals, for example a VP of 20 displays as 20.00.
            C.FormatString = "F2";
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, BRMGrid);
            C.DataType = DGridDataType.String;
            C.Header = ".";
            C.Footer = "";
            C.FieldName = "DNAME";
            C.FillGrid = true;
            BRMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, BRMGrid);
            C.DataType = DGridDataType.String;
            C.Header = "..";
            C.Footer = "";
            C.FieldName = "NAME";
            C.IsSortColumn = true;
            C.Hidden = true;
            BRMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, BRMGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            // ID is the table's identity and identifies rows to the grid. PERIOD stays hidden but
            // is read by BudgetAfterPaint to filter the detail grid.
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRMGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, BRMGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "P";
            C.Footer = "";
            C.FieldName = "PERIOD";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRMGrid.Columns.Add(C);

            // Setup the Browse data for the Grid
            BRMGrid.BrowseData = new SQLBrowse(BRMGrid, ConnectionString.Database, "ONEX." + BudgetTable, null, null);
            BRMGrid.AfterPaintAction = BudgetAfterPaint;
            BRMGrid.Start();
        }
        /// <summary>
        /// Runs after BRMGrid paints. It reads the current period row and narrows BRDGrid to that
        /// period's accounts.
        /// </summary>
        public void BudgetAfterPaint(DGrid Grid)
        {
            // These are reset on every call, so an empty grid or a read error leaves PeriodId 0
            // and a zero footer.
            PeriodId = 0;
            decimal A = 0;

            try
            {
                // If the Grid has rows
                if (BRMGrid.HasRows())
                {
                    FieldValue FV = BRMGrid.GetCurrentFieldValue("PERIOD");
                    if (FV.Present == true)
                    {
                        PeriodId = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = BRMGrid.GetCurrentFieldValue("AMOUNT");
                    if (FV.Present == true)
                    {
                        A = (decimal)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                else
                {
                    // Returning from the try still runs the finally block, so with no rows BRDGrid
                    // is filtered to PERIOD = 0 with a zero footer.
                    return;
                }
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, this.Title);
            }
            finally
            {
                // The footer shows the period's actual amount taken from the period row. It equals
                // the sum of the detail rows, because GetReportAsync sets each period AMOUNT to
                // the SUM over the account-by-period rows of that period.
                BRDGrid.SetFooter("AMOUNT", A.ToString(Settings.Global.NumberFormat));

                // The where clause is registered under the key "PERIOD", so each call sets the
                // period filter again rather than adding to it. Reset then reloads the grid with
                // that filter.
                BRDGrid.AddWhere("PERIOD", "PERIOD = " + PeriodId.ToString());
                BRDGrid.Reset();
            }
        }

        /// <summary>
        /// Defines the per-period account grid over the account-by-period work table. Its rows are
        /// limited to one period by BudgetAfterPaint.
        /// </summary>
        public void StartAmountGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, BRDGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Account";
            C.Footer = "T O T A L";
            C.FieldName = "NAME";
            // The account name comes from ONEX.GETACCOUNT evaluated in the browse query, aliased
            // to NAME so the column's FieldName matches.
            C.Function = "ONEX.GETACCOUNT(ACCOUNT) AS NAME";
            C.IsSortColumn = true;
            C.FillGrid = true;
            BRDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, BRDGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.FieldName = "AMOUNT";
            C.Decimals = Settings.Global.Decimals;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRDGrid.Columns.Add(C);

            // ACCOUNT is hidden but is read by AccountReportAsync to pick the account shown in the
            // overlay.
            C = new DGridColumn(DGridColumnType.TextBox, BRDGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "A";
            C.Footer = "";
            C.FieldName = "ACCOUNT";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRDGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, BRDGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRDGrid.Columns.Add(C);

            // Setup the Browse data for the Grid
            BRDGrid.BrowseData = new SQLBrowse(BRDGrid, ConnectionString.Database, "ONEX." + AccountPeriod, null, null);

            BRDGrid.Start();
        }
        /// <summary>
        /// Disables the whole window and shows the wait icon and message while a query runs.
        /// StopWait undoes each step and is called from finally blocks.
        /// </summary>
        private void StartWait()
        {
            this.IsEnabled = false;

            Wait.Visibility = Visibility.Visible;
            Message.Visibility = Visibility.Visible;

            Wait.StartWait();
        }
        private void StopWait()
        {
            Wait.StopWait();
            Wait.Visibility = Visibility.Hidden;
            Message.Visibility = Visibility.Hidden;
            this.IsEnabled = true;
        }

        /// <summary>
        /// Rebuilds the report for the selected budget in several steps. The steps must run in
        /// order, because each one reads what the previous one wrote: accounts, periods, the
        /// account-by-period cross join, the actuals per account and period, the totals per period,
        /// then variance and percent. It returns true only when every step succeeded.
        /// </summary>
        public async Task<bool> GetReportAsync()
        {
            bool Done = false;
            
            StartWait();

            SqlConnection Connection = null;

            try
            {
                int budgetId = 0;
                int account = 0;
                string side = "";
                int document = 0;

                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + AccountTable, Connection);
                // A timeout of 0 means no limit. It is set on the one command object that every
                // later statement reuses.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = "DELETE FROM ONEX." + BudgetTable;
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = "DELETE FROM ONEX." + AccountPeriod;
                await Command.ExecuteNonQueryAsync();

                // The budget header row supplies its id, its account group and the side that
                // decides how debits and credits are summed.
                string Str = "SELECT * FROM ONEX.BUDGETS WHERE ID = " + Budget.ID.ToString();
                Command.CommandText = Str;
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                DataTable DT = await AsyncSQL.GetTable(Adapter);

                // Exactly one row is required. Both a missing budget and duplicate rows end the
                // refresh with the missing-budget message.
                if (DT.Rows.Count == 1)
                {
                    budgetId = (int)DT.Rows[0]["ID"];
                    account = (int)DT.Rows[0]["ACCOUNTGROUP"];
                    side = (string)DT.Rows[0]["SIDE"];
                }
                else
                {
                    throw new DorlenoException("Selected\nBudget or Estimate is missing !");
                }

                // An account group of 0 means the budget lists its own accounts in ONEX.BACCOUNT.
                // Otherwise the report takes every account in the group plus those in its child
                // groups, and UNION removes repeats.
                if (account == 0)
                {
                    Str = "INSERT INTO ONEX." + AccountTable + " (ACCOUNT) SELECT ACCOUNT FROM ONEX.BACCOUNT WHERE BUDGET = " + budgetId.ToString();
                }
                else
                {
                    // Settings.AccountGrouping "B" selects the ACCOUNTGROUP column and its
                    // children function. Any other value selects ACCOUNTSGROUP and its children
                    // function.
                    Str = "INSERT INTO ONEX." + AccountTable + " (ACCOUNT) SELECT ID FROM ONEX.ACCOUNT WHERE " + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " = " + account.ToString() +
                    " UNION SELECT ID FROM ONEX.ACCOUNT WHERE " + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " IN (SELECT ID FROM ONEX." + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUPCHILDREN(" : "ACCOUNTSGROUPCHILDREN(") + account.ToString() + "))";
                }

                Command.CommandText = Str;
                await Command.ExecuteNonQueryAsync();

                // Each budget amount row becomes one period. Its id becomes PERIOD, and the two
                // date sort keys are joined into NAME for ordering.
                Str = "INSERT INTO ONEX." + BudgetTable + " (NAME, PERIOD, SDATE, EDATE, BUDGET) SELECT ONEX.GETDATESORT(SDATE) + ONEX.GETDATESORT(EDATE), ID, SDATE, EDATE, AMOUNT FROM ONEX.BAMOUNT WHERE BUDGET = " + budgetId.ToString();
                Command.CommandText = Str;
                await Command.ExecuteNonQueryAsync();

                // The cross join pairs every account with every period, for example 4 accounts and
                // 12 periods give 48 rows. Each row carries the whole period budget, not a share
                // per account.
                Str = "INSERT INTO ONEX." + AccountPeriod + " (ACCOUNT, NAME, PERIOD, SDATE, EDATE, BUDGET) SELECT A.ACCOUNT, ONEX.GETACCOUNT(A.ACCOUNT), P.PERIOD, P.SDATE, P.EDATE, P.BUDGET FROM ONEX." + AccountTable + " AS A CROSS JOIN ONEX." + BudgetTable + " AS P;";
                Command.CommandText = Str;
                await Command.ExecuteNonQueryAsync();

                Str = "";

                // The budget's side chooses what counts as actual: debits only (D), debit minus
                // credit (M), credits only (C), or credit minus debit (N).
                switch (side)
                {
                    case "D":
                        Str = "F.DEBIT";
                        break;
                    case "M":
                        Str = "F.DEBIT - F.CREDIT";
                        break;
                    case "C":
                        Str = "F.CREDIT";
                        break;
                    case "N":
                        Str = "F.CREDIT - F.DEBIT";
                        break;
                }

                // Limits the summed transactions by document number. With document left at 0, the
                // range 1 to 9 is the one used.
                string Condition = "F.DOCUMENT >= 1 AND F.DOCUMENT <= 9";

                if (document >= 1 && document <= 9)
                {
                    Condition = "F.DOCUMENT = " + document.ToString();
                }

                if (document == 100)
                {
                    Condition = "F.DOCUMENT >= 4 AND F.DOCUMENT <= 6";
                }

                if (document == 101)
                {
                    Condition = "F.DOCUMENT >= 7 AND F.DOCUMENT <= 9";
                }

                // For each account-by-period row, sums the chosen side of transactions of type 'R'
                // for that account whose date is in the period, both ends included. COALESCE turns
                // a period with no postings into 0. When Location is set, the join to ONEX.TRANS
                // adds the location filter.
                Str = "UPDATE ONEX." + AccountPeriod + " SET AMOUNT = (SELECT COALESCE(SUM(" + Str + "), 0) FROM ONEX.FINTRANS AS F" +
                (Location > 0 ? " INNER JOIN ONEX.TRANS AS T ON F.TRANS = T.ID" : "") + " WHERE F.TRANSTYPE = 'R' AND F.DATE >= P.SDATE AND F.DATE <= P.EDATE AND F.ACCOUNT = P.ACCOUNT AND " + Condition +
                (Location > 0 ? " AND T.LOCATION = " + Location.ToString() : "") + ") FROM ONEX." + AccountPeriod + " AS P;";

                Command.CommandText = Str;
                await Command.ExecuteNonQueryAsync();

                // Sums the account actuals back up to each period, so a period's AMOUNT is the
                // total over all its accounts.
                Str = "UPDATE ONEX." + BudgetTable + " SET AMOUNT = (SELECT COALESCE(SUM(AMOUNT), 0) FROM ONEX." + AccountPeriod + " AS A WHERE A.PERIOD = B.PERIOD) FROM ONEX." + BudgetTable + " AS B;";
                Command.CommandText = Str;
                await Command.ExecuteNonQueryAsync();

                // Variance is actual minus budget, but only when both are non-zero. For example
                // budget 1000 and actual 1200 give 200, while actual 0 gives 0 rather than -1000.
                Str = "UPDATE ONEX." + BudgetTable + " SET VARIANCE = IIF(BUDGET != 0 AND AMOUNT != 0, AMOUNT - BUDGET, 0); ";
                Command.CommandText = Str;
                await Command.ExecuteNonQueryAsync();

                // This must run after VARIANCE is set because it reads it. With the figures above,
                // 200 * 100 / 1000 gives 20. The same guard against a zero budget keeps the
                // division safe from a zero divisor.
                Str = "UPDATE ONEX." + BudgetTable + " SET VP = IIF(BUDGET != 0 AND AMOUNT != 0, (VARIANCE * 100) / BUDGET, 0); ";
                Command.CommandText = Str;
                await Command.ExecuteNonQueryAsync();

                // If you get here, all is well
                Done = true;
            }
            catch (Exception E)
            {
                Done = false;

                ExceptionMessage.ShowError(E, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);

                StopWait();

                // The period grid is reloaded even after a failure, so it shows whatever the work
                // tables hold at that point.
                BRMGrid.Reset();
            }

            return Done;
        }
        /// <summary>
        /// A refresh is only started when a budget or estimate is selected. The returned task is
        /// discarded, and errors are reported inside GetReportAsync.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            if (Budget.ID > 0)
            {
                _ = GetReportAsync();
                return;
            }

            AlertBox.MessageBoxEx("Please select a\nBudget or Estimate first !", "Select", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Lists the current detail-grid account across all periods in the overlay. It does nothing
        /// unless the window is valid and BRDGrid has a current row.
        /// </summary>
        private async Task<bool> AccountReportAsync()
        {
            bool Done = false;

            if (this.IsValid() == true && BRDGrid.HasRows() == true)
            {
                // T is cleared first, so the overlay never mixes rows from a previously chosen
                // account.
                T.Rows.Clear();

                SqlConnection Connection = null;

                StartWait();

                try
                {
                    int account = 0;

                    FieldValue FV = BRDGrid.GetCurrentFieldValue("ACCOUNT");
                    if (FV.Present == true)
                    {
                        account = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = BRDGrid.GetCurrentFieldValue("NAME");
                    if (FV.Present == true)
                    {
                        ACCaption.Text = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Reads this account's rows from every period, ordered by date. The constant
                    // NAME fills the spare column so the result matches T's column layout.
                    string Str = "SELECT SDATE, EDATE, AMOUNT, ' ' AS NAME FROM ONEX." + AccountPeriod + " WHERE ACCOUNT = " + account.ToString() + " ORDER BY SDATE, EDATE; ";
                    
                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new SqlCommand(Str, Connection);
                    SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                    DataTable DT = await AsyncSQL.GetTable(Adapter);
                    Utility.CopyTable(DT, T);

                    // If you get here all is well
                    Done = true;
                }
                catch (Exception E)
                {
                    Done = false;

                    this.Invalidate();

                    ExceptionMessage.ShowError(E, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);

                    StopWait();

                    // The overlay opens only after a successful read, and the main grid is
                    // disabled behind it until AExit_Click.
                    if (Done == true)
                    {
                        MainGrid.IsEnabled = false;

                        decimal Total = 0;

                        // The total is summed in code from T, because BACGrid reads an in-memory
                        // table rather than a SQL browse. This assumes AMOUNT is never null, which
                        // holds since the account-by-period rows are always given a COALESCEd sum.
                        foreach (DataRow R in T.Rows)
                        {
                            Total += (decimal)R["AMOUNT"];
                        }

                        BACGrid.SetFooter("AMOUNT", Total.ToString(Settings.Global.NumberFormat));
                        AccountBorder.Visibility = Visibility.Visible;
                        BACGrid.Reset();
                    }
                }
            }

            return Done;
        }

        /// <summary>
        /// Defines the overlay grid over the in-memory table T. The "T O T A L" label sits in the
        /// To column's footer, next to the Amount footer set by AccountReportAsync.
        /// </summary>
        public void AccountStartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, BACGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "From";
            C.Footer = "";
            C.FieldName = "SDATE";
            C.FormatString = Settings.Global.DateFormatString;
            BACGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, BACGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "To";
            C.Footer = "T O T A L";
            C.FieldName = "EDATE";
            C.FormatString = Settings.Global.DateFormatString;
            BACGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, BACGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.FieldName = "AMOUNT";
            C.Decimals = Settings.Global.Decimals;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            BACGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, BACGrid);
            C.DataType = DGridDataType.String;
            C.Header = ".";
            C.Footer = "";
            C.FieldName = "NAME";
            C.FillGrid = true;
            BACGrid.Columns.Add(C);

            // Setup the Browse data for the Grid
            BACGrid.BrowseData = new BrowseTable(BACGrid, T);

            BACGrid.Start();
        }

        /// <summary>
        /// Starts the account overlay without waiting for it. AccountReportAsync shows its own
        /// errors and controls the wait state.
        /// </summary>
        private void Account_Click(object sender, RoutedEventArgs e)
        {
            AccountReportAsync();
        }
        /// <summary>
        /// Hides the overlay and re-enables the main grid that AccountReportAsync disabled.
        /// </summary>
        private void AExit_Click(object sender, RoutedEventArgs e)
        {
            AccountBorder.Visibility = Visibility.Hidden;
            MainGrid.IsEnabled = true;
        }
    }
}

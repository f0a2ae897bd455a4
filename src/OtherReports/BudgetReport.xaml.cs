/*
 * Builds a budget-versus-actual report window over three working tables in the ONEX schema, whose
 * names come from Utility.GetReportTableName. Window_Loaded drops and recreates those tables and
 * sets up three grids: BRMGrid lists budget periods, BRDGrid lists accounts for the current
 * period, and BACGrid shows one account across all periods. GetReportAsync clears the tables and
 * refills them for the selected budget, and can limit the totals to one location. The grid reads
 * the period table, and its after-paint handler filters BRDGrid to the current period.
 * AccountReportAsync loads the in-memory table T for the current BRDGrid account and shows it in a
 * panel that AExit_Click hides again.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.OtherReports
{
    public partial class BudgetReport : Window
    {
        /// <summary>
        /// Location filter for actual amounts; 0 means all locations, and only a value above 0 adds
        /// the location join in GetReportAsync.
        /// </summary>
        private int Location = 0;
        /// <summary>
        /// PERIOD of the current BRMGrid row, set in BudgetAfterPaint and used to filter BRDGrid;
        /// it is reset to 0 on every paint.
        /// </summary>
        private int PeriodId = 0;

        /// <summary>
        /// Names of the three working tables: AccountTable holds the account list, BudgetTable
        /// holds one row per period, and AccountPeriod holds one row per account and period.
        /// </summary>
        private readonly string AccountTable = Utility.GetReportTableName("A");
        private readonly string BudgetTable = Utility.GetReportTableName("B");
        private readonly string AccountPeriod = Utility.GetReportTableName("C");
        /// <summary>
        /// In-memory rows for BACGrid, created in Window_Loaded before AccountStartGrid binds to
        /// it, then cleared and refilled by AccountReportAsync.
        /// </summary>
        private DataTable T;

        public BudgetReport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Runs each table's drop-if-exists before its CREATE, so reopening the window starts from
        /// an empty table with the current schema instead of failing on an existing one.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;

            try
            {
                AddContextMenu();
                Connection = ConnectionString.GetConnection();

                string s = "IF OBJECT_ID('ONEX." + AccountTable + "','U') IS NOT NULL " +
                    "DROP TABLE ONEX." + AccountTable + "; ";

                SqlCommand Command = new SqlCommand(s, Connection);

                Command.ExecuteNonQuery();

                // The statements run in order on one command and connection: drop and create
                // AccountTable, then BudgetTable, then AccountPeriod.
                Command.CommandText = BuildAccount();
                Command.ExecuteNonQuery();

                s = "IF OBJECT_ID('ONEX." + BudgetTable + "','U') IS NOT NULL " +
                    "DROP TABLE ONEX." + BudgetTable + "; ";

                Command.CommandText = s;
                Command.ExecuteNonQuery();

                Command.CommandText = BuildBudget();
                Command.ExecuteNonQuery();

                s = "IF OBJECT_ID('ONEX." + AccountPeriod + "','U') IS NOT NULL " +
                    "DROP TABLE ONEX." + AccountPeriod + "; ";

                Command.CommandText = s;
                Command.ExecuteNonQuery();

                Command.CommandText = BuildAccountPeriod();
                Command.ExecuteNonQuery();

                // T's columns match the SELECT in AccountReportAsync (SDATE, EDATE, AMOUNT and a
                // blank NAME), so the copied rows fit BACGrid's field names.
                T = new DataTable();
                DataColumn Column = new DataColumn("SDATE", typeof(DateTime));
                T.Columns.Add(Column);
                Column = new DataColumn("EDATE", typeof(DateTime));
                T.Columns.Add(Column);
                Column = new DataColumn("AMOUNT", typeof(decimal));
                T.Columns.Add(Column);
                Column = new DataColumn("NAME", typeof(string));
                T.Columns.Add(Column);

                // AccountStartGrid needs T to exist, and StartAmountGrid sets up BRDGrid before
                // StartGrid attaches BudgetAfterPaint, which filters and resets BRDGrid.
                AccountStartGrid();
                StartAmountGrid();
                StartGrid();
            }
            catch (Exception ex)
            {
                // Any failure while creating tables or grids lands here; AccountReportAsync checks
                // this.IsValid() before it runs.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Asks for confirmation; on No, focus goes back to BRMGrid rather than staying on the exit
        /// control.
        /// </summary>
        public void WindowClose()
        {
            if (AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !",
                Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                Close();

            else
                PushFocus();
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
        /// Opens the location dialog with the current Location as its starting ID; the dialog fills
        /// the same ReturnValue, which is applied only when not cancelled.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue R = new ReturnValue();
            Dorleno.Locations.LocationSelection SB = new Dorleno.Locations.LocationSelection();

            R.ID = Location;
            SB.RetParams = R;
            SB.Owner = this;
            SB.ShowDialog();

            if (!R.Cancelled)
                SetLocation(R);
        }

        /// <summary>
        /// Keeps the numeric Location used by the report query and the name shown in LocationName
        /// in step; the report uses the new value only on the next refresh.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Adds a right-click menu to ChangeLocation with two items that share Menu_Click and
        /// differ only by Tag.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter FC = new FontFamilyConverter();

            ContextMenu CM = new ContextMenu();
            MenuItem CMI = new MenuItem();

            CMI.Header = "Select a Location";
            CMI.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            CMI.Tag = "Select";
            CMI.Click += Menu_Click;
            CM.Items.Add(CMI);

            CMI = new MenuItem();
            CMI.Header = "Select All Locations";
            CMI.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            CMI.Tag = "All";
            CMI.Click += Menu_Click;
            CM.Items.Add(CMI);

            ChangeLocation.ContextMenu = CM;
            ChangeLocation.ToolTip = "Select Location." + "\n" +
                "To display a menu of options right click here.";
        }

        /// <summary>
        /// Tag "Select" opens the dialog; any other tag, here "All", sets Location to 0, which
        /// removes the location filter from the report query.
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            if ((string)((MenuItem)sender).Tag == "Select")
                GetLocation();

            else
            {
                ReturnValue RV = new ReturnValue();

                RV.ID = 0;
                RV.Name = "All";
                SetLocation(RV);
            }
        }

        /// <summary>
        /// Returns the CREATE statement for AccountTable: an identity key plus one ACCOUNT number
        /// per row, filled in GetReportAsync.
        /// </summary>
        public string BuildAccount()
        {
            string s = "CREATE TABLE ONEX." + AccountTable + " (";

            s += " ID INT IDENTITY PRIMARY KEY CLUSTERED" +
                ", ACCOUNT INT DEFAULT 0" +
                ")";

            return s;
        }

        /// <summary>
        /// Returns the CREATE statement for BudgetTable, one row per budget period; its fields are
        /// the ones BRMGrid binds to, and AMOUNT, VARIANCE and VP start at 0 until GetReportAsync
        /// updates them.
        /// </summary>
        public string BuildBudget()
        {
            string s = "CREATE TABLE ONEX." + BudgetTable + " (";

            s += " ID INT IDENTITY PRIMARY KEY CLUSTERED" +
                ", NAME VARCHAR(30) DEFAULT ''" +
                ", DNAME VARCHAR(30) DEFAULT ''" +
                ", PERIOD INT DEFAULT 0" +
                ", SDATE DATETIME" +
                ", EDATE DATETIME" +
                ", BUDGET DECIMAL(18, 4) DEFAULT 0" +
                ", AMOUNT DECIMAL(18, 4) DEFAULT 0" +
                ", VARIANCE DECIMAL(18, 4) DEFAULT 0" +
                ", VP DECIMAL(18, 4) DEFAULT 0" +
                ")";

            return s;
        }

        /// <summary>
        /// Returns the CREATE statement for AccountPeriod, holding each account's budget and actual
        /// amount per period; BRDGrid and AccountReportAsync read from it.
        /// </summary>
        public string BuildAccountPeriod()
        {
            string s = "CREATE TABLE ONEX." + AccountPeriod + " (";

            s += " ID INT IDENTITY PRIMARY KEY CLUSTERED" +
                ", PERIOD INT DEFAULT 0" +
                ", ACCOUNT INT DEFAULT 0" +
                ", NAME VARCHAR(100) DEFAULT ''" +
                ", SDATE DATETIME" +
                ", EDATE DATETIME" +
                ", BUDGET DECIMAL(18, 4) DEFAULT 0" +
                ", AMOUNT DECIMAL(18, 4) DEFAULT 0" +
                ")";

            return s;
        }

        /// <summary>
        /// Sets up BRMGrid's columns over BudgetTable: six visible ones plus hidden NAME, ID and
        /// PERIOD columns that sort, key and link the rows.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, BRMGrid);

            Column.DataType = DGridDataType.DateTime;
            Column.Header = "From";
            Column.Footer = "";
            Column.FieldName = "SDATE";
            Column.FormatString = Settings.Global.DateFormatString;
            BRMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BRMGrid);

            Column.DataType = DGridDataType.DateTime;
            Column.Header = "To";
            Column.Footer = "";
            Column.FieldName = "EDATE";
            Column.FormatString = Settings.Global.DateFormatString;
            BRMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BRMGrid);

            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Budget";
            Column.FieldName = "BUDGET";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BRMGrid);

            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Actual";
            Column.FieldName = "AMOUNT";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BRMGrid);

            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Variance";
            Column.FieldName = "VARIANCE";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BRMGrid);

            Column.DataType = DGridDataType.Decimal;
            Column.Header = "%";
            Column.FieldName = "VP";
            Column.ToolTip = "Variance in %";
            Column.Decimals = Settings.Global.Decimals;
            // The percentage column uses a fixed two-decimal format instead of the global number
            // format, so 25 shows as 25.00.
            Column.FormatString = "F2";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BRMGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = ".";
            Column.Footer = "";
            Column.FieldName = "DNAME";
            Column.FillGrid = true;
            BRMGrid.Columns.Add(Column);

            // NAME in BudgetTable holds the two GETDATESORT results joined together, and the grid
            // sorts on it.
            Column = new DGridColumn(DGridColumnType.TextBox, BRMGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = "..";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Hidden = true;
            BRMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BRMGrid);

            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRMGrid.Columns.Add(Column);

            // PERIOD is hidden but is read by BudgetAfterPaint to filter BRDGrid.
            Column = new DGridColumn(DGridColumnType.TextBox, BRMGrid);

            Column.DataType = DGridDataType.Integer;
            Column.Header = "P";
            Column.Footer = "";
            Column.FieldName = "PERIOD";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRMGrid.Columns.Add(Column);

            // BRMGrid browses the working table through SQLBrowse with no extra filters, so it
            // shows whatever GetReportAsync last wrote.
            BRMGrid.BrowseData = new SQLBrowse(BRMGrid, ConnectionString.Database,
                "ONEX." + BudgetTable, null, null);

            // After every paint, BudgetAfterPaint syncs BRDGrid to the current period row.
            BRMGrid.AfterPaintAction = new DGridAfterPaintAction(BudgetAfterPaint);
            BRMGrid.Start();
        }

        /// <summary>
        /// Reads PERIOD and AMOUNT from BRMGrid's current row. With no rows, both stay 0, so
        /// BRDGrid is filtered to PERIOD = 0 with a zero footer. A missing field raises
        /// DataReadError, which is shown, and the finally block still updates BRDGrid with whatever
        /// was read.
        /// </summary>
        public void BudgetAfterPaint(DGrid Grid)
        {
            PeriodId = 0;
            decimal K = 0.00M;

            try
            {
                if (BRMGrid.HasRows())
                {
                    FieldValue F = BRMGrid.GetCurrentFieldValue("PERIOD");

                    if (F.Present)
                        PeriodId = (int)F.Value;

                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    F = BRMGrid.GetCurrentFieldValue("AMOUNT");

                    if (F.Present)
                        K = (decimal)F.Value;

                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // The footer shows the period's total actual amount from BRMGrid. For example, a
                // period with AMOUNT 1250 shows 1250 in BRDGrid's AMOUNT footer, formatted with
                // the global number format.
                BRDGrid.SetFooter("AMOUNT", K.ToString(Settings.Global.NumberFormat));
                // AddWhere with the key "PERIOD" sets the period condition, and Reset redraws
                // BRDGrid for the new period.
                BRDGrid.AddWhere("PERIOD", "PERIOD = " + PeriodId.ToString());
                BRDGrid.Reset();
            }
        }

        /// <summary>
        /// Sets up BRDGrid over AccountPeriod: account name, amount, and hidden ACCOUNT and ID
        /// columns. ACCOUNT is read by AccountReportAsync for the drill-down.
        /// </summary>
        public void StartAmountGrid()
        {
            var Column = new DGridColumn(DGridColumnType.TextBox, BRDGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = "Account";
            Column.Footer = "T O T A L";
            Column.FieldName = "NAME";
            // The name column is given as a function expression over ACCOUNT rather than a plain
            // field.
            Column.Function = "ONEX.GETACCOUNT(ACCOUNT) AS NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            BRDGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BRDGrid);

            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.FieldName = "AMOUNT";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRDGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BRDGrid);

            Column.DataType = DGridDataType.Integer;
            Column.Header = "A";
            Column.Footer = "";
            Column.FieldName = "ACCOUNT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRDGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BRDGrid);

            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BRDGrid.Columns.Add(Column);

            // No filter is set here; BudgetAfterPaint adds the PERIOD condition each time BRMGrid
            // paints.
            BRDGrid.BrowseData = new SQLBrowse(BRDGrid, ConnectionString.Database,
                "ONEX." + AccountPeriod, null, null);

            BRDGrid.Start();
        }

        /// <summary>
        /// Disables the window and shows the wait indicator and message while a report query runs;
        /// StopWait undoes each step.
        /// </summary>
        private void StartWait()
        {
            IsEnabled = false;
            Wait.Visibility = Visibility.Visible;
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
        }

        private void StopWait()
        {
            Wait.StopWait();
            Wait.Visibility = Visibility.Hidden;
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
        }

        /// <summary>
        /// Rebuilds all three working tables for the budget in Budget.ID, then resets BRMGrid.
        /// Returns true only when every statement has run; any exception shows an error and returns
        /// false.
        /// </summary>
        public async Task<bool> GetReportAsync()
        {
            bool Retn = false;
            StartWait();

            SqlConnection Connection = null;

            try
            {
                int BudgetId = 0;
                int ACG = 0;
                string Side = "";
                int Document = 0;

                Connection = await ConnectionString.GetConnectionAsync();

                // Empties the three tables in place, because Window_Loaded already created them
                // and the grids browse them by name.
                SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + AccountTable, Connection);
                // A CommandTimeout of 0 removes the time limit, and it applies to every later
                // statement, since the same command object is reused.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = "DELETE FROM ONEX." + BudgetTable;
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = "DELETE FROM ONEX." + AccountPeriod;
                await Command.ExecuteNonQueryAsync();

                // The budget must match exactly one row in ONEX.BUDGETS; otherwise the "missing"
                // error is raised and nothing more is inserted.
                string s = "SELECT * FROM ONEX.BUDGETS WHERE ID = " + Budget.ID.ToString();

                Command.CommandText = s;
                DataTable D = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                if (D.Rows.Count == 1)
                {
                    BudgetId = (int)D.Rows[0]["ID"];
                    ACG = (int)D.Rows[0]["ACCOUNTGROUP"];
                    Side = (string)D.Rows[0]["SIDE"];
                }
                
                else
                    throw new DorlenoException("Selected\nBudget or Estimate is missing !");

                // An ACCOUNTGROUP of 0 takes the accounts linked to the budget in ONEX.BACCOUNT.
                // Any other value takes accounts in that group plus accounts in its child groups,
                // and UNION keeps each account once. Settings.AccountGrouping "B" picks the
                // ACCOUNTGROUP column and function, and any other setting picks the ACCOUNTSGROUP
                // ones.
                if (ACG == 0)
                    s = "INSERT INTO ONEX." + AccountTable + " (ACCOUNT) " +
                        "SELECT ACCOUNT " +
                        "FROM ONEX.BACCOUNT " +
                        "WHERE BUDGET = " + BudgetId.ToString();

                else
                    s = "INSERT INTO ONEX." + AccountTable + " (ACCOUNT) " +
                        "SELECT ID FROM ONEX.ACCOUNT WHERE " +
                        (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " = " + ACG.ToString() +
                        " UNION " +
                        "SELECT ID FROM ONEX.ACCOUNT WHERE " +
                        (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " IN (" +
                        "SELECT ID FROM ONEX." + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUPCHILDREN(" : "ACCOUNTSGROUPCHILDREN(") + ACG.ToString() + "))";

                Command.CommandText = s;
                await Command.ExecuteNonQueryAsync();

                // Copies each budget amount row of ONEX.BAMOUNT into BudgetTable. Its ID becomes
                // PERIOD, which links BudgetTable and AccountPeriod.
                s = "INSERT INTO ONEX." + BudgetTable + " (NAME, PERIOD, SDATE, EDATE, BUDGET) " +
                    "SELECT ONEX.GETDATESORT(SDATE) + ONEX.GETDATESORT(EDATE), " +
                    "ID, SDATE, EDATE, AMOUNT " +
                    "FROM ONEX.BAMOUNT WHERE BUDGET = " + BudgetId.ToString();

                Command.CommandText = s;
                await Command.ExecuteNonQueryAsync();

                // The cross join gives every account a row for every period, so 3 accounts and 4
                // periods make 12 rows, each with that period's dates and BUDGET.
                s = "INSERT INTO ONEX." + AccountPeriod + " (ACCOUNT, NAME, PERIOD, SDATE, EDATE, BUDGET) " +
                    "SELECT A.ACCOUNT, ONEX.GETACCOUNT(A.ACCOUNT), P.PERIOD, P.SDATE, P.EDATE, P.BUDGET " +
                    "FROM ONEX." + AccountTable + " AS A " +
                    "CROSS JOIN ONEX." + BudgetTable + " AS P;";

                Command.CommandText = s;
                await Command.ExecuteNonQueryAsync();

                string s1 = "";

                // Side picks the amount to sum: D takes debits, C takes credits, M takes debit
                // minus credit, and N takes credit minus debit. Any other value leaves s1 empty,
                // so the SUM in the update below has no expression.
                switch (Side)
                {
                    case "D":
                        s1 = "F.DEBIT";
                        break;

                    case "M":
                        s1 = "F.DEBIT - F.CREDIT";
                        break;

                    case "C":
                        s1 = "F.CREDIT";
                        break;

                    case "N":
                        s1 = "F.CREDIT - F.DEBIT";
                        break;
                }

                // s2 limits the summed rows by F.DOCUMENT. The default range is 1 to 9, and
                // Document narrows it to one value, to 4–6 (100) or to 7–9 (101).
                string s2 = "F.DOCUMENT >= 1 AND F.DOCUMENT <= 9";

                if (Document >= 1 && Document <= 9)
                    s2 = "F.DOCUMENT = " + Document.ToString();

                if (Document == 100)
                    s2 = "F.DOCUMENT >= 4 AND F.DOCUMENT <= 6";

                if (Document == 101)
                    s2 = "F.DOCUMENT >= 7 AND F.DOCUMENT <= 9";

                // For each account-period row, sums type 'R' transactions of that account dated
                // from SDATE to EDATE inclusive. COALESCE stores 0 when nothing matches. With
                // Location above 0, the join to ONEX.TRANS keeps only that location's
                // transactions.
                s = "UPDATE ONEX." + AccountPeriod +
                    " SET AMOUNT = " +
                    "(" +
                    "SELECT COALESCE(SUM(" + s1 +"), 0) FROM ONEX.FINTRANS AS F" +
                    (Location > 0 ? " INNER JOIN ONEX.TRANS AS T ON F.TRANS = T.ID" : "") +
                    " WHERE F.TRANSTYPE = 'R' " +
                    "AND F.DATE >= P.SDATE AND F.DATE <= P.EDATE " +
                    "AND F.ACCOUNT = P.ACCOUNT AND " + s2 +
                    (Location > 0 ? " AND T.LOCATION = " + Location.ToString() : "") +
                    ") " +
                    "FROM ONEX." + AccountPeriod + " AS P;";

                Command.CommandText = s;
                await Command.ExecuteNonQueryAsync();

                // Rolls the account amounts up to each period; this has to follow the
                // account-period update, or each period would total the zero defaults.
                s = "UPDATE ONEX." + BudgetTable + " SET " +
                    "AMOUNT = (SELECT COALESCE(SUM(AMOUNT), 0) FROM ONEX." + AccountPeriod +
                    " AS A WHERE A.PERIOD = B.PERIOD)" +
                    " FROM ONEX." + BudgetTable + " AS B;";

                Command.CommandText = s;
                await Command.ExecuteNonQueryAsync();

                // VARIANCE is AMOUNT minus BUDGET only when both are non-zero, otherwise 0. With
                // budget 200 and actual 250 the variance is 50; with actual 0 it stays 0 and is
                // not -200.
                s = "UPDATE ONEX." + BudgetTable + " SET VARIANCE = " +
                    "CASE WHEN BUDGET != 0 AND AMOUNT != 0 THEN AMOUNT - BUDGET ELSE 0 END;";

                Command.CommandText = s;
                await Command.ExecuteNonQueryAsync();

                // Runs after VARIANCE is stored because it reads it: (50 * 100) / 200 gives 25.
                // The non-zero BUDGET check also keeps this statement from dividing by zero.
                s = "UPDATE ONEX." + BudgetTable + " SET VP = " +
                    "CASE WHEN BUDGET != 0 AND AMOUNT != 0 THEN (VARIANCE * 100) / BUDGET ELSE 0 END;";

                Command.CommandText = s;
                await Command.ExecuteNonQueryAsync();

                Retn = true;
            }
            catch (Exception ex)
            {
                Retn = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs whether or not the build succeeded: closes the connection, re-enables the
                // window and redraws BRMGrid from whatever the tables now hold.
                ConnectionString.CloseConnection(Connection);

                StopWait();
                BRMGrid.Reset();
            }

            return Retn;
        }

        /// <summary>
        /// A report is built only when Budget.ID is above 0; otherwise the user is asked to choose
        /// one.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            if (Budget.ID > 0)
                GetReportAsync();

            else
                AlertBox.MessageBoxEx("Please select a\nBudget or Estimate first !",
                    "Select", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Loads every period's amount for the account in BRDGrid's current row into T and shows it
        /// in AccountBorder. Nothing happens when the window is not valid or BRDGrid has no rows.
        /// Returns true only when the rows were copied.
        /// </summary>
        private async Task<bool> AccountReportAsync()
        {
            bool done = false;

            if (this.IsValid() && BRDGrid.HasRows())
            {
                // T is cleared before the query, so after a failure it stays empty instead of
                // keeping the previous account's rows.
                T.Rows.Clear();

                SqlConnection Connection = null;
                StartWait();

                try
                {
                    int AccountId = 0;

                    // ACCOUNT selects the rows, and NAME becomes the panel caption; either field
                    // missing raises DataReadError.
                    FieldValue F = BRDGrid.GetCurrentFieldValue("ACCOUNT");

                    if (F.Present)
                        AccountId = (int)F.Value;

                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    F = BRDGrid.GetCurrentFieldValue("NAME");

                    if (F.Present)
                        ACCaption.Text = (string)F.Value;

                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // The query returns SDATE, EDATE, AMOUNT and a blank NAME, ordered by period
                    // dates, matching T's columns for Utility.CopyTable.
                    string s = "SELECT SDATE, EDATE, AMOUNT, ' ' AS NAME FROM ONEX." + AccountPeriod +
                        " WHERE ACCOUNT = " + AccountId.ToString() + " ORDER BY SDATE, EDATE; ";

                    Connection = ConnectionString.GetConnection();

                    Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(new SqlCommand(s, Connection))), T);
                    done = true;
                }
                catch (Exception ex)
                {
                    done = false;
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                    StopWait();

                    // Only on success: disables MainGrid while the panel is open, totals T's
                    // AMOUNT into BACGrid's footer and shows the panel. For example, amounts 100,
                    // 250.5 and 0 give a footer of 350.5.
                    if (done)
                    {
                        MainGrid.IsEnabled = false;
                        Decimal K = 0.00m;

                        foreach (DataRow R in T.Rows)
                            K += (decimal)R["AMOUNT"];

                        BACGrid.SetFooter("AMOUNT", K.ToString(Settings.Global.NumberFormat));
                        AccountBorder.Visibility = Visibility.Visible;

                        BACGrid.Reset();
                    }
                }
            }

            return done;
        }

        /// <summary>
        /// Sets up BACGrid's columns over T; the "T O T A L" label sits in the EDATE footer beside
        /// the amount total.
        /// </summary>
        public void AccountStartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, BACGrid);

            Column.DataType = DGridDataType.DateTime;
            Column.Header = "From";
            Column.Footer = "";
            Column.FieldName = "SDATE";
            Column.FormatString = Settings.Global.DateFormatString;
            BACGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BACGrid);

            Column.DataType = DGridDataType.DateTime;
            Column.Header = "To";
            Column.Footer = "T O T A L";
            Column.FieldName = "EDATE";
            Column.FormatString = Settings.Global.DateFormatString;
            BACGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BACGrid);

            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.FieldName = "AMOUNT";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BACGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BACGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = ".";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            BACGrid.Columns.Add(Column);

            // BACGrid browses T in memory through BrowseTable, so after AccountReportAsync refills
            // T, a Reset shows the new rows without another query.
            BACGrid.BrowseData = new BrowseTable(BACGrid, T);
            BACGrid.Start();
        }

        /// <summary>
        /// Starts the drill-down for the account selected in BRDGrid.
        /// </summary>
        private void Account_Click(object sender, RoutedEventArgs e)
        {
            AccountReportAsync();
        }

        /// <summary>
        /// Closes the drill-down panel and re-enables MainGrid, undoing what a successful
        /// AccountReportAsync set.
        /// </summary>
        private void AExit_Click(object sender, RoutedEventArgs e)
        {
            AccountBorder.Visibility = Visibility.Hidden;
            MainGrid.IsEnabled = true;
        }
    }
}

/*
 * Shows the balances of account groups and accounts for a chosen period in a grid, with opening,
 * debit, credit and closing amounts. A refresh has a stored procedure fill a session temp table of
 * per-account balances on a connection the window keeps open. It then reads the group tree and
 * that table and builds the display table T as an indented group tree, with or without account
 * rows, or as a flat account list. A new layout from the selector appears only on the next
 * refresh, and a refresh with an unchanged period reuses the temp table instead of rebuilding it.
 * Enter or the summary button on a row loads per-date debit and credit for that account or group
 * and opens them in a modal window.
 */
using System;

using System.Data;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.FinancialReports
{
    public partial class BalanceSummary : Window
    {
        /// <summary>
        /// The period last loaded from the database. Get_ValueAsync compares the pickers with these
        /// to decide whether to rebuild the balances, and GetSummary queries with these rather than
        /// with the pickers.
        /// </summary>
        public DateTime FromDate, ToDate;
        /// <summary>
        /// Layout used by the next BuildReport and by RowColor; set from the Report selector.
        /// </summary>
        public AccountListOptions AccountListOptions;
        /// <summary>
        /// Display table browsed by the grid; GetNewRow appends its rows in display order.
        /// </summary>
        public DataTable T;
        /// <summary>
        /// Groups holds the group tree, Accounts the rows read back from #ACCOUNTS, and Summary the
        /// per-date result of the last GetSummary.
        /// </summary>
        public DataTable Groups, Accounts, Summary;
        /// <summary>
        /// One shared instance that RowColor changes and returns on each call.
        /// </summary>
        public DGridRowColor GridRowColor;
        /// <summary>
        /// Kept open between refreshes because the #ACCOUNTS temp table lives only as long as this
        /// connection's session.
        /// </summary>
        public SqlConnection Connection;
        /// <summary>
        /// True once #ACCOUNTS has been created on the current Connection; while false, a refresh
        /// reconnects and creates the table again.
        /// </summary>
        public bool Initialised;

        public BalanceSummary()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GridRowColor = new DGridRowColor();
                GridRowColor.Targets.Add("NAME");
                GridRowColor.Targets.Add("CODE");
                GridRowColor.Targets.Add("OPENING");
                GridRowColor.Targets.Add("OSIDE");
                GridRowColor.Targets.Add("DEBIT");
                GridRowColor.Targets.Add("CREDIT");
                GridRowColor.Targets.Add("CLOSING");
                GridRowColor.Targets.Add("CSIDE");
                // The From date starts at the settings start date. The To date is today when today
                // lies inside the settings period, otherwise the settings end date.
                From.OriginalDate = Settings.StartDate!.Value.Date.GetJustDate();
                DateTime CurrentDate = DateTime.Now.GetJustDate();
                if (CurrentDate >= Settings.StartDate && CurrentDate <= Settings.EndDate)

                    To.OriginalDate = CurrentDate;
                else To.OriginalDate = Settings.EndDate!.Value.Date.GetJustDate();
                // T must exist before StartGrid, which hands it to the grid.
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
            // On Yes the connection, and with it the temp table, is closed before the window; on
            // No, focus returns to the grid.
            if (AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", Title, MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                ConnectionString.CloseConnection(Connection!);
                Connection = null;
                Close();
            }
            else
                PushFocus();
        }
        private void PushFocus()
        {
            ASummaryGrid.Focus();
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            WindowClose();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            WindowClose();
        }
        private void List_Options(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 gives Groups, 1 gives Accounts and any other index gives AccountAndGroups.
            // Nothing is redrawn here: the new layout appears on the next refresh, which reuses
            // the loaded balances if the period is unchanged.
            AccountListOptions = Report.SelectedIndex == 0 ? AccountListOptions.Groups : Report.SelectedIndex == 1 ? AccountListOptions.Accounts : AccountListOptions.AccountAndGroups;

        }
        public void BuildTable()
        {
            // GROUP and ACCOUNT carry ids, with 0 on rows of the other kind. HIGHLIGHT and
            // INNERGROUP hold "Y"/"N" flags, and ACCOUNTSCOUNT holds the number of included
            // accounts under a group. Opening and closing are stored as absolute values, with the
            // side in OSIDE and CSIDE.
            T = new();
            DataColumn C;
            C = new DataColumn("GROUP", Type.GetType("System.Int32"));
            T.Columns.Add(C);
            C = new DataColumn("ACCOUNT", Type.GetType("System.Int32"));
            T.Columns.Add(C);
            C = new DataColumn("NAME", Type.GetType("System.String"));
            T.Columns.Add(C);
            C = new DataColumn("CODE", Type.GetType("System.String"));
            T.Columns.Add(C);
            C = new DataColumn("OPENING", Type.GetType("System.Decimal"));
            T.Columns.Add(C);
            C = new DataColumn("OSIDE", Type.GetType("System.String"));
            T.Columns.Add(C);
            C = new DataColumn("DEBIT", Type.GetType("System.Decimal"));
            T.Columns.Add(C);
            C = new DataColumn("CREDIT", Type.GetType("System.Decimal"));
            T.Columns.Add(C);
            C = new DataColumn("CLOSING", Type.GetType("System.Decimal"));
            T.Columns.Add(C);
            C = new DataColumn("CSIDE", Type.GetType("System.String"));
            T.Columns.Add(C);
            C = new DataColumn("HIGHLIGHT", Type.GetType("System.String"));
            T.Columns.Add(C);
            C = new DataColumn("INNERGROUP", Type.GetType("System.String"));
            T.Columns.Add(C);
            C = new DataColumn("ACCOUNTSCOUNT", Type.GetType("System.Int32"));
            T.Columns.Add(C);
        }

        public string AccountTable()
        {
            // A # table is session-local in SQL Server, so it is created once per connection and
            // dropped when the connection closes. The stored procedure fills it and the refresh
            // reads it back.
            return "CREATE TABLE #ACCOUNTS (SNO INT DEFAULT 0, ACCOUNT INT DEFAULT 0, NAME VARCHAR(50) DEFAULT '', CODE VARCHAR(20) DEFAULT '', FINGROUP INT DEFAULT 0, REPORT CHAR(1), OPENING DECIMAL(18,4) DEFAULT 0, DEBIT DECIMAL(18,4) DEFAULT 0, CREDIT DECIMAL(18,4) DEFAULT 0, CLOSING DECIMAL(18,4) DEFAULT 0)";
        }

        public DataRow GetNewRow()
        {
            // The row joins T before the caller fills it, so the order of GetNewRow calls is the
            // display order. A group row, for example, is created before its accounts and so sits
            // above them.
            DataRow NewRow = T.NewRow();
            NewRow["GROUP"] = 0;
            NewRow["ACCOUNT"] = 0;
            NewRow["HIGHLIGHT"] = "N";
            NewRow["INNERGROUP"] = "N";
            NewRow["ACCOUNTSCOUNT"] = 0;
            T.Rows.Add(NewRow);
            return NewRow;
        }

        public void StartGrid()
        {
            DGridColumn Column;
            Column = new DGridColumn(DGridColumnType.TextBox, ASummaryGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            ASummaryGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, ASummaryGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.Footer = "";
            Column.FieldName = "CODE";
            ASummaryGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, ASummaryGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Opening";
            Column.Footer = "";
            Column.FieldName = "OPENING";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ASummaryGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, ASummaryGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "O";
            Column.Footer = "";
            Column.FieldName = "OSIDE";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ASummaryGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, ASummaryGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Debit";
            Column.Footer = "";
            Column.FieldName = "DEBIT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ASummaryGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, ASummaryGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Credit";
            Column.Footer = "";
            Column.FieldName = "CREDIT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ASummaryGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, ASummaryGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Closing";
            Column.Footer = "";
            Column.FieldName = "CLOSING";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ASummaryGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, ASummaryGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "C";
            Column.Footer = "";
            Column.FieldName = "CSIDE";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ASummaryGrid.Columns.Add(Column);
            // Every row uses bold text as its base style.
            DGridCellProperties R = new DGridCellProperties();
            R.IsBold = true;
            ASummaryGrid.DGridRowProperties = R;
            // The grid browses T, which Get_ValueAsync refills before each ResetGrid call.
            ASummaryGrid.BrowseData = new BrowseTable(ASummaryGrid, T);
            ASummaryGrid.GetRowColor = RowColor;
            ASummaryGrid.DGridIsDesiredRow = IsHighlighted;
            ASummaryGrid.ProcessKey = ProcessKey;
            ASummaryGrid.Start();
        }

        /// <summary>
        /// In the Groups layout every row keeps the default colour. Otherwise, account rows get the
        /// italic entity colour in NAME and the inner colour elsewhere. Nested group rows get the
        /// inner colour, and top-level group rows return null for the default.
        /// </summary>
        public DGridRowColor? RowColor(object o, DGridColumn column)
        {
            if (AccountListOptions != AccountListOptions.Groups)
            {
                DataRow R = (DataRow)o;
                // The instance is shared across calls, so italic is cleared first; otherwise an
                // earlier NAME cell's italic would carry into this cell.
                GridRowColor.IsItalic = false;
                if (R["ACCOUNT"] != DBNull.Value && (int)R["ACCOUNT"] > 0)
                {
                    if (column.FieldName == "NAME")
                    {
                        GridRowColor.IsItalic = true;
                        GridRowColor.Foreground = AllColors.EntityNameColor;
                    }
                    else
                        GridRowColor.Foreground = AllColors.InnerBrush;
                    return GridRowColor;
                }
                else if ((string)R["INNERGROUP"] == "Y")
                {
                    GridRowColor.Foreground = AllColors.InnerBrush;
                    return GridRowColor;
                }
            }
            return null;
        }
        public bool IsHighlighted(object o)
        {
            // Only top-level group rows are marked "Y", by ExpandGroup.
            if ((string)((DataRow)o)["HIGHLIGHT"] == "Y")
                return true;
            return false;
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool IsProcessed = false;
            // Enter opens the summary for the current row, and returning true tells the grid the
            // key was handled. ShowSummary is not awaited and shows its own errors.
            if (Key == Key.Enter)
            {
                ShowSummary();
                IsProcessed = true;
            }
            return IsProcessed;
        }


        private void Search_Changed(object sender, TextChangedEventArgs e)
        {
            // Searching moves the selection only when Filter is checked.
            if (Filter.IsChecked.GetValueOrDefault())
            {
                // Matching is a case-insensitive substring test on NAME, and the indent spaces of
                // nested rows do not block a match. A blank search does nothing.
                string SearchString = Search.Text.Trim().ToLower();

                if (SearchString.Length > 0)
                {
                    int SearchRow = -1;
                    for (int i = 0; i < T.Rows.Count; i++)
                    {
                        if (T.Rows[i]["NAME"].ToString()!.ToLower().Contains(SearchString))
                        {
                            // The first match in T's order wins; with no match the grid stays put
                            // and a beep sounds.
                            SearchRow = i;
                            break;
                        }
                    }
                    if (SearchRow >= 0)
                        ASummaryGrid.RepositionTableRow(SearchRow);
                    else
                        Utility.Beep();
                }
            }
        }

        public async Task<bool> Get_ValueAsync()
        {
            bool IsOK = false;
            // T is emptied first, so on any failure the grid is reset to an empty report.
            T.Rows.Clear();
            // The panels stay disabled while loading and are enabled again in the finally block,
            // whatever the outcome.
            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            WaitPanel.Visibility = Visibility.Visible;
            Wait.StartWait();
            try
            {
                bool ReadDatabase = true;
                // A From date after the To date stops the load; the catch below shows the message
                // and the report stays empty.
                if (From.Date!.Value.GetJustDate() > To.Date!.Value.GetJustDate())
                    throw new DorlenoException("Invalid Period !");
                // On the first load, or after a failed setup, any old connection is closed and a
                // new one opened, so the temp table must be created again below.
                if (!Initialised)
                {
                    ConnectionString.CloseConnection(Connection);
                    Connection = await ConnectionString.GetConnectionAsync();
                    FromDate = From.Date!.Value.GetJustDate();
                    ToDate = To.Date!.Value.GetJustDate();
                }
                else if (FromDate != From.Date!.Value.GetJustDate() || ToDate != To.Date!.Value.GetJustDate())
                {
                    FromDate = From.Date!.Value.GetJustDate();
                    ToDate = To.Date!.Value.GetJustDate();
                }
                else
                    ReadDatabase = false;
                // The group tree is read on every refresh. AccountGrouping "B" selects one
                // children function and any other value selects the other. Rows are ordered by
                // LEVEL then NAME, which sets the order of sibling groups in the tree.
                SqlCommand Command = new SqlCommand("SELECT * FROM ONEX." + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUPCHILDREN" : "ACCOUNTSGROUPCHILDREN") + "(0) ORDER BY LEVEL, NAME; ", Connection);
                // A timeout of 0 lets the command run with no time limit.
                Command.CommandTimeout = 0;
                Groups = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                // Initialised is set only after the CREATE succeeds, so if it fails, the next
                // refresh reconnects and tries again.
                if (!Initialised)
                {
                    Command.CommandText = AccountTable();
                    await Command.ExecuteNonQueryAsync();
                    Initialised = true;
                }
                if (ReadDatabase)
                {
                    // The procedure fills #ACCOUNTS for the operator, session, period and
                    // grouping.
                    Command.CommandText = "EXEC ONEX.BUILDACCOUNTBALANCES @OPERATOR, @SESSION, @FROM, @TO, @GROUP; ";
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@FROM", FromDate);
                    Command.Parameters.AddWithValue("@TO", ToDate);
                    Command.Parameters.AddWithValue("@GROUP", Settings.AccountGrouping);
                    Command.CommandTimeout = 0;
                    try
                    {
                        await Command.ExecuteNonQueryAsync();
                    }
                    catch
                    {
                        // A failed build leaves no valid stored period, so the next refresh
                        // rebuilds the balances.
                        FromDate = DateTime.MinValue;
                        // Rethrown so the outer catch shows the error.
                        throw;
                    }
                }
                // Read back in NAME order, which becomes the order of accounts within a group and
                // in the flat list.
                Command.CommandText = "SELECT * FROM #ACCOUNTS ORDER BY NAME;";
                Accounts = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                // BuildReport runs off the UI thread while the panels stay disabled.
                await DrawReport();
                IsOK = true;
            }
            catch (Exception ex)
            {
                IsOK = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                Wait.StopWait();
                WaitPanel.Visibility = Visibility.Collapsed;
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;

            }
            // The reset and focus run after success and failure alike.
            ASummaryGrid.ResetGrid();
            PushFocus();
            return IsOK;
        }
        public string GetSql(int Account = 0, int Group = 0)
        {
            string Sql = "";
            if (Account > 0) Sql = "SELECT DATE, DEBIT, CREDIT FROM ONEX.ADBAL WHERE ACCOUNT = " + Account.ToString() + " AND DATE >= @FROM AND DATE <= @TO ORDER BY DATE;";
            if (Group > 0) Sql = "SELECT AD.DATE AS DATE, SUM(AD.DEBIT) AS DEBIT, SUM(AD.CREDIT) AS CREDIT FROM ONEX.ADBAL AS AD INNER JOIN ONEX.ACCOUNT AS A ON AD.ACCOUNT = A.ID WHERE (A." + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " = " + Group.ToString() + " OR A." + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " IN (SELECT ID FROM ONEX." + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUPCHILDREN" : "ACCOUNTSGROUPCHILDREN") + "(" + Group.ToString() + "))) AND DATE >= @FROM AND DATE <= @TO GROUP BY AD.DATE ORDER BY AD.DATE; ";
            return Sql;
        }
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Not awaited; Get_ValueAsync catches and shows its own errors.
            Get_ValueAsync();
        }
        public Task<bool> DrawReport()
        {
            // Runs BuildReport on a thread-pool thread; the result is always true.
            return Task.Run(() =>
            {
                return BuildReport();
            });

        }
        public string GetPrefix(int Level)
        {
            // The indent is five spaces per level, so level 2 gives ten spaces and level 0 gives
            // none.
            if (Level == 0)
                return "";
            else
                return new string(' ', Level * 5);
        }
        public bool BuildReport()
        {

            int Count = 0;
            decimal OpeningSum = 0, DebitSum = 0, CreditSum = 0, ClosingSum = 0;
            // For any option other than Accounts, the tree is built. Top-level groups (PARENT 0) are
            // expanded recursively, and IsAccounts controls whether account rows appear under
            // them. With Accounts, the else branch lists the included accounts flat, in NAME order.
            if (AccountListOptions != AccountListOptions.Accounts)
            {
                // In the Groups layout IsAccounts is false, so ListAccounts still counts and
                // totals accounts but adds no account rows.
                bool IsAccounts = AccountListOptions != AccountListOptions.Groups;
                foreach (DataRow Row in Groups.Rows)
                    if ((int)Row["PARENT"] == 0)
                    {
                        var Result = ExpandGroup(Row, 0, IsAccounts);

                        Count += Result.Item1;
                        OpeningSum += Result.Item2;
                        DebitSum += Result.Item3;
                        CreditSum += Result.Item4;
                        ClosingSum += Result.Item5;
                    }
                // Removes group rows with no included account anywhere beneath them. The walk goes
                // from the end so RemoveAt cannot shift rows not yet visited. A group's count
                // includes its child groups' counts, so a parent stays if any descendant has an
                // included account. Account rows have GROUP 0 and are never removed.
                for (int i = T.Rows.Count - 1; i >= 0; i--)
                {
                    DataRow R = T.Rows[i];
                    if ((int)R["GROUP"] > 0 && (int)R["ACCOUNTSCOUNT"] == 0)
                        T.Rows.RemoveAt(i);
                }
            }
            else
                foreach (DataRow Row in Accounts.Rows)
                    if (IsIncluded(Row))
                    {
                        DataRow NewRow = GetNewRow();
                        NewRow["ACCOUNT"] = Row["ACCOUNT"];
                        NewRow["CODE"] = Row["CODE"];
                        NewRow["NAME"] = Row["NAME"];
                        // The amount is shown without its sign and the sign moves to the side: a
                        // non-negative balance is "Dr" and a negative one "Cr". For example, -250
                        // shows as 250 Cr and 0 shows as Dr.
                        NewRow["OPENING"] = Math.Abs((decimal)Row["OPENING"]);
                        OpeningSum += (decimal)Row["OPENING"];
                        NewRow["OSIDE"] = (decimal)Row["OPENING"] >= 0 ? "Dr" : "Cr";
                        NewRow["DEBIT"] = Row["DEBIT"];
                        DebitSum += (decimal)Row["DEBIT"];
                        NewRow["CREDIT"] = Row["CREDIT"];
                        CreditSum += (decimal)Row["CREDIT"];
                        NewRow["CLOSING"] = Math.Abs((decimal)Row["CLOSING"]);
                        ClosingSum += (decimal)Row["CLOSING"];
                        NewRow["CSIDE"] = (decimal)Row["CLOSING"] >= 0 ? "Dr" : "Cr";

                    }
            return true;
        }
        /// <summary>
        /// Adds a row for group G at the given depth, then its own included accounts one level
        /// deeper, then each child group recursively one level deeper. Last, it writes the totals
        /// into the group row. It returns the included-account count and the signed opening, debit,
        /// credit and closing totals over the whole subtree, which the caller adds to its own.
        /// </summary>
        public Tuple<int, decimal, decimal, decimal, decimal> ExpandGroup(DataRow G, int Level, bool IsAccounts)
        {
            int Count = 0;
            decimal OpeningSum = 0, DebitSum = 0, CreditSum = 0, ClosingSum = 0;
            int Group = (int)G["ID"];
            string Prefix = GetPrefix(Level);
            // The group row is created before its contents so it sits above them, and its amounts
            // are filled in once the subtree totals are known.
            DataRow NewRow = GetNewRow();
            NewRow["GROUP"] = Group;
            NewRow["NAME"] = Prefix + G["NAME"];
            // Level 0 rows are highlighted as top-level groups, and deeper rows are flagged
            // INNERGROUP for RowColor.
            NewRow["INNERGROUP"] = Level > 0 ? "Y" : "N";
            if (Level == 0)
                NewRow["HIGHLIGHT"] = "Y";
            // Accounts are listed before child groups, so a group's direct accounts come first and
            // its subgroups follow.
            var Result = ListAccounts(Group, Level + 1, IsAccounts);
            Count += Result.Item1;
            OpeningSum += Result.Item2;
            DebitSum += Result.Item3;
            CreditSum += Result.Item4;
            ClosingSum += Result.Item5;
            Level++;
            // Child groups are found by scanning all of Groups for PARENT equal to this id, in
            // Groups' LEVEL, NAME order.
            foreach (var R in Groups.Rows)
            {
                if ((int)((DataRow)R)["PARENT"] == Group)
                {
                    Result = ExpandGroup((DataRow)R, Level, IsAccounts);
                    Count += Result.Item1;
                    OpeningSum += Result.Item2;
                    DebitSum += Result.Item3;
                    CreditSum += Result.Item4;
                    ClosingSum += Result.Item5;
                }
            }
            NewRow["ACCOUNTSCOUNT"] = Count;
            // The totals are signed sums, so balances offset. Accounts with openings 100 and -300
            // give -200, shown as 200 Cr, while debit and credit are plain sums.
            NewRow["OPENING"] = Math.Abs(OpeningSum);
            NewRow["OSIDE"] = OpeningSum >= 0 ? "Dr" : "Cr";
            NewRow["DEBIT"] = DebitSum;
            NewRow["CREDIT"] = CreditSum;
            NewRow["CLOSING"] = Math.Abs(ClosingSum);
            NewRow["CSIDE"] = ClosingSum >= 0 ? "Dr" : "Cr";
            Tuple<int, decimal, decimal, decimal, decimal> Summary = new Tuple<int, decimal, decimal, decimal, decimal>(Count, OpeningSum, DebitSum, CreditSum, ClosingSum);
            return Summary;
        }
        /// <summary>
        /// Scans every row of Accounts for those in Group that pass IsIncluded, counting and
        /// summing them whether or not account rows are shown. With IsAccounts true it also adds an
        /// indented row for each, and it returns the count and signed totals.
        /// </summary>
        public Tuple<int, decimal, decimal, decimal, decimal> ListAccounts(int Group, int Level, bool IsAccounts)
        {
            int Count = 0;
            decimal OpeningSum = 0, DebitSum = 0, CreditSum = 0, ClosingSum = 0;
            string Prefix = GetPrefix(Level);
            foreach (DataRow Row in Accounts.Rows)
                if ((int)Row["FINGROUP"] == Group && IsIncluded(Row))
                {
                    Count++;
                    if (IsAccounts == true)
                    {
                        DataRow NewRow = GetNewRow();
                        NewRow["ACCOUNT"] = Row["ACCOUNT"];
                        NewRow["CODE"] = Row["CODE"];
                        // Prefix is the indent for this level, so an account directly under a
                        // top-level group, listed at level 1, gets five spaces.
                        NewRow["NAME"] = Prefix + (string)Row["NAME"];
                        NewRow["OPENING"] = Math.Abs((decimal)Row["OPENING"]);
                        NewRow["OSIDE"] = (decimal)Row["OPENING"] >= 0 ? "Dr" : "Cr";
                        NewRow["DEBIT"] = Row["DEBIT"];
                        NewRow["CREDIT"] = Row["CREDIT"];
                        NewRow["CLOSING"] = Math.Abs((decimal)Row["CLOSING"]);
                        NewRow["CSIDE"] = (decimal)Row["CLOSING"] >= 0 ? "Dr" : "Cr";
                    }
                    OpeningSum += (decimal)Row["OPENING"];
                    DebitSum += (decimal)Row["DEBIT"];
                    CreditSum += (decimal)Row["CREDIT"];
                    ClosingSum += (decimal)Row["CLOSING"];
                }
            Tuple<int, decimal, decimal, decimal, decimal> Summary = new Tuple<int, decimal, decimal, decimal, decimal>(Count, OpeningSum, DebitSum, CreditSum, ClosingSum);
            return Summary;
        }
        /// <summary>
        /// An account counts only if at least one of its four amounts is non-zero; an all-zero
        /// account is left out of rows, counts and totals.
        /// </summary>
        public bool IsIncluded(DataRow R)
        {
            if (
             (decimal)R["OPENING"] != 0 ||
            (decimal)R["DEBIT"] != 0 ||
            (decimal)R["CREDIT"] != 0 ||
             (decimal)R["CLOSING"] != 0
            )
                return true;
            return false;
        }
        /// <summary>
        /// Does nothing without rows, or when the current row has neither an account nor a group
        /// id. Otherwise it reloads the per-date figures for that id. If that works, it opens
        /// AGBalances modally with the row's name, the loaded period, Summary and the signed
        /// opening balance.
        /// </summary>
        public async Task<bool> ShowSummary()
        {
            bool IsOK = false;
            if (ASummaryGrid.HasRows())
                try
                {
                    int Account = 0, Group = 0;
                    DGridBodyCell P = ASummaryGrid.GetCurrentCell();
                    DGridColumn Column = P.Column;
                    DataRow R = ASummaryGrid.GetCurrentDataRow();
                    if (R["ACCOUNT"] != DBNull.Value && (int)R["ACCOUNT"] > 0) Account = (int)R["ACCOUNT"];
                    if (R["GROUP"] != DBNull.Value && (int)R["GROUP"] > 0) Group = (int)R["GROUP"];
                    if (Account > 0 || Group > 0)
                    {
                        // The displayed opening has no sign, so a "Cr" side turns it back
                        // negative: 200 Cr gives -200.
                        decimal Opening = (decimal)R["OPENING"];
                        if ((string)R["OSIDE"] == "Cr") Opening *= -1;
                        IsOK = await GetSummary(Account, Group);
                        if (IsOK)
                        {
                            ReportParams P1 = new ReportParams();
                            P1.Account = Account;
                            P1.AccountGroup = Group;
                            // Trim drops the indent spaces added for nesting.
                            P1.Name = ((string)R["NAME"]).Trim();
                            // The period passed is the one last loaded, which can differ from the
                            // pickers if they changed without a refresh.
                            P1.From = FromDate;
                            P1.To = ToDate;
                            P1.T = Summary;
                            P1.Balance = Opening;
                            P1.IsReady = true;
                            new AGBalances() { Params = P1, Owner = this }.ShowDialog();
                        }
                    }
                }
                catch (Exception ex)
                {
                    IsOK = false;
                    ExceptionMessage.ShowError(ex, Title);
                }
            return IsOK;
        }
        /// <summary>
        /// Runs only after a refresh has set up the connection; before that it returns false
        /// without a message. It fills Summary from GetSql using the stored FromDate and ToDate,
        /// with the same wait-panel handling as a refresh. After showing any error it returns
        /// false.
        /// </summary>
        public async Task<bool> GetSummary(int Account, int Group)
        {
            bool IsOK = false;
            if (Initialised)
            {
                TopPanel.IsEnabled = false;
                BottomPanel.IsEnabled = false;
                WaitPanel.Visibility = Visibility.Visible;
                Wait.StartWait();
                try
                {
                    SqlCommand Command = new SqlCommand("", Connection);
                    Command.CommandText = GetSql(Account, Group);
                    Command.CommandTimeout = 0;
                    Command.Parameters.AddWithValue("@FROM", FromDate);
                    Command.Parameters.AddWithValue("@TO", ToDate);
                    SqlDataAdapter A = new SqlDataAdapter(Command);
                    Summary = await AsyncSQL.GetTable(A);
                    IsOK = true;
                }
                catch (Exception ex)
                {
                    IsOK = false;
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    Wait.StopWait();
                    WaitPanel.Visibility = Visibility.Collapsed;
                    TopPanel.IsEnabled = true;
                    BottomPanel.IsEnabled = true;

                }
            }
            return IsOK;
        }

        /// <summary>
        /// Not awaited; ShowSummary shows its own errors.
        /// </summary>
        private void Summary_Click(object sender, RoutedEventArgs e)
        {
            ShowSummary();
        }
    }
}

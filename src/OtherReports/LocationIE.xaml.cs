/*
 * Builds an income-and-expenses report with one decimal column per inventory location and shows it
 * in a grid as an indented tree of groups and accounts. InitAsync builds the table and the grid
 * and loads the group tree from Finalisation, then draws the group structure with zero amounts.
 * GetIEAsync then fetches per-account, per-location amounts into Accounts and redraws. DrawReport
 * rebuilds every row from the group tree and each group's EXPAND flag, then UpdateReport fills the
 * amounts by adding each account's amount into its group and all of that group's ancestors.
 * Clicking a group's icon toggles EXPAND and redraws; Trans_Click opens a read-only ledger for one
 * account and location.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Data;
using Microsoft.Data.SqlClient;
using Dorleno.FinancialReports;

namespace Dorleno.OtherReports
{
    public partial class LocationIE : Window
    {
        /// <summary>
        /// T is the table the grid browses, rebuilt on every DrawReport. Accounts holds one row per
        /// account and location from the stored procedure, and stays null until the first
        /// successful refresh.
        /// </summary>
        private DataTable T, Accounts;
        /// <summary>
        /// A single instance that RowColor changes and returns for every cell. Its Targets list
        /// names the columns it applies to: NAME here, plus one per location from StartGrid.
        /// </summary>
        private DGridRowColor GridRowColor;

        public LocationIE()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The period defaults to the start and end dates in Settings; GetIEAsync reads it
                // back when refreshing.
                From.OriginalDate = Settings.StartDate;
                To.OriginalDate = Settings.EndDate;

                // Must exist before InitAsync, because StartGrid adds each location column to its
                // Targets.
                GridRowColor = new DGridRowColor();
                GridRowColor.Targets.Add("NAME");

                // Not awaited, so the window keeps responding while the wait indicator runs.
                InitAsync();
            }
            catch (Exception)
            {
                this.Invalidate();
            }
        }

        public void PushFocus() { LocIEGrid.Focus(); }

        private void Window_Close(object sender, MouseButtonEventArgs e) { ExitWindow(); }
        private void Exit_Click(object sender, RoutedEventArgs e) { ExitWindow(); }
        public void ExitWindow()
        {
            // Only a Yes answer closes the window; any other answer keeps it open and returns
            // focus to the grid.
            if (AlertBox.MessageBoxEx(
                Title + "\n" +
                "Are you sure you want to exit !",
                Title, MessageBoxButton.YesNo, MessageBoxImage.Information)
                == MessageBoxResult.Yes)
            {
                Close();
                return;
            }
            PushFocus();
        }

        /// <summary>
        /// Prepares the empty report when the window opens. It returns true only if the group tree
        /// loaded and the report was drawn. No amounts are fetched here, so every amount cell
        /// starts at zero until GetIEAsync runs.
        /// </summary>
        public async Task<bool> InitAsync()
        {
            bool Done = false;

            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            Wait.Visibility = Visibility.Visible; Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            // Called before the try because StartGrid binds the grid to T, so T's columns must
            // already exist.
            BuildTable();
            try
            {
                StartGrid();
                Done = await Finalisation.InitAsync();
                // Accounts is still null at this point, so DrawReport lays out only groups and
                // headings, with zero amounts.
                if (Done) { Done = DrawReport(); }
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                Wait.StopWait();
                Wait.Visibility = Visibility.Hidden;
                Message.Visibility = Visibility.Hidden;

                // TopPanel is enabled only after a successful load. BottomPanel is enabled again
                // in every case.
                if (Done)
                {
                    TopPanel.IsEnabled = true;
                    LocIEGrid.Reset();
                }
                BottomPanel.IsEnabled = true;
            }
            PushFocus();
            return Done;
        }

        /// <summary>
        /// Eight fixed columns, then one decimal column per inventory location, named by the
        /// location's FieldName. StartGrid, UpdateReport and GridAfterPaint all find a location's
        /// values through that same FieldName.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();

            var Col = new DataColumn("ROWTYPE", typeof(string));
            T.Columns.Add(Col);

            Col = new DataColumn("BOLD", typeof(string));
            T.Columns.Add(Col);

            Col = new DataColumn("OUTER", typeof(string));
            T.Columns.Add(Col);

            Col = new DataColumn("EXPAND", typeof(string));
            T.Columns.Add(Col);

            Col = new DataColumn("GROUP", typeof(int));
            T.Columns.Add(Col);

            Col = new DataColumn("ACCOUNT", typeof(int));
            T.Columns.Add(Col);

            Col = new DataColumn("NAME", typeof(string));
            T.Columns.Add(Col);

            Col = new DataColumn("BLANK", typeof(string));
            T.Columns.Add(Col);

            for (int i = 0; i < Settings.InventoryLocations.Count; i++)
            {
                Col = new DataColumn(Settings.InventoryLocations[i].FieldName, typeof(decimal));
                T.Columns.Add(Col);
            }
        }
        /// <summary>
        /// Adds the row to T at once, so rows appear in the order they are created. "XX" marks
        /// headings and blank rows. GROUP and ACCOUNT default to 0, and location columns stay
        /// DBNull until UpdateReport sets them.
        /// </summary>
        public DataRow GetNewRow(string Outer = "N")
        {
            var R = T.NewRow();
            R["ROWTYPE"] = "XX";
            R["BOLD"] = "N";
            R["OUTER"] = Outer;
            R["EXPAND"] = "None";
            R["GROUP"] = 0;
            R["ACCOUNT"] = 0;
            R["NAME"] = "";
            R["BLANK"] = "";
            T.Rows.Add(R);
            return R;
        }
        public void StartGrid()
        {
            var Column = new DGridColumn(DGridColumnType.IconBox, LocIEGrid);
            Column.Header = "";
            Column.FieldName = "EXPAND";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            Column.VerticalContentAlignment = VerticalAlignment.Center;
            LocIEGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, LocIEGrid);
            Column.Header = "A";
            Column.Footer = "";
            Column.ToolTip = "Account";
            Column.FieldName = "ROWTYPE";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            // The box is ticked only for account rows (ROWTYPE "AA"). Group, heading and total
            // rows show it unticked.
            Column.GetBool = RT => { return RT == "AA" ? true : false; };
            LocIEGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LocIEGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars";
            Column.Footer = "";
            Column.FieldName = "NAME";
            LocIEGrid.Columns.Add(Column);

            foreach (var Location in Settings.InventoryLocations)
            {
                Column = new DGridColumn(DGridColumnType.TextBox, LocIEGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = Location.Caption;
                Column.ToolTip = Location.Name;
                Column.Footer = "";
                Column.FieldName = Location.FieldName;
                Column.FormatString = Settings.Global.NumberFormat;
                // The location columns are the only ones formatted as numbers, using the global
                // number format.
                Column.CoerceDecimal = Utility.CoerceDecimal;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                LocIEGrid.Columns.Add(Column);

                GridRowColor.Targets.Add(Location.FieldName);
            }

            Column = new DGridColumn(DGridColumnType.TextBox, LocIEGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "";
            Column.Footer = "";
            Column.FieldName = "BLANK";
            // The empty last column stretches to fill the grid's remaining width.
            Column.FillGrid = true;
            LocIEGrid.Columns.Add(Column);

            var Props = new DGridCellProperties();
            Props.IsBold = true;
            LocIEGrid.DGridRowProperties = Props;
            // Rows with BOLD "Y" (the section headings and the two totals) get the bold row
            // properties.
            LocIEGrid.DGridIsDesiredRow = IsHighlighted;
            LocIEGrid.BrowseData = new BrowseTable(LocIEGrid, T);
            LocIEGrid.GetRowColor = RowColor;
            LocIEGrid.ProcessIconData = ProcessIconData;
            LocIEGrid.AfterPaintAction = GridAfterPaint;
            LocIEGrid.Start();
        }
        public bool IsHighlighted(object o)
        {
            var R = (DataRow)o;
            if ((string)R["BOLD"] == "Y") { return true; }
            else { return false; }
        }
        /// <summary>
        /// RowColor resets IsItalic on every call but leaves Foreground at its last value. Account
        /// rows get an italic coloured name and inner-coloured amounts. Group rows below the outer
        /// level use the inner colour throughout. Every other row gets null.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            var R = (DataRow)o;
            GridRowColor.IsItalic = false;

            if ((string)R["ROWTYPE"] == "AA")
            {
                if (column.FieldName == "NAME")
                {
                    GridRowColor.IsItalic = true;
                    GridRowColor.Foreground = AllColors.EntityNameColor;
                }
                else
                { GridRowColor.Foreground = AllColors.InnerBrush; }
                return GridRowColor;
            }
            else if ((string)R["ROWTYPE"] == "GG" && (string)R["OUTER"] == "N")
            {
                GridRowColor.Foreground = AllColors.InnerBrush;
                return GridRowColor;
            }
            return null;
        }
        /// <summary>
        /// Only group rows have an EXPAND value other than "None". The flag is toggled on the
        /// matching Finalisation.Groups row rather than in T, so it survives DrawReport clearing
        /// and rebuilding T. The method returns true whether or not anything changed.
        /// </summary>
        public bool ProcessIconData(DGridColumn column)
        {
            bool Changes = false;
            if (column.FieldName == "EXPAND" && (string)column.DataRow["EXPAND"] != "None")
            {
                var G = GetGroupRow((int)column.DataRow["GROUP"]);
                if (G != null)
                {
                    // Flips the stored flag between 1 (expanded) and 0 (collapsed); ExpandGroup
                    // reads it on the redraw.
                    G["EXPAND"] = (int)G["EXPAND"] == 1 ? 0 : 1;
                    Changes = true;
                }
            }
            if (Changes)
            {
                DrawReport();
                LocIEGrid.RefreshGrid();
            }
            return true;
        }
        /// <summary>
        /// Searches the group tree by ID. GroupRow and AccountRow below search the report table T
        /// instead, returning the first matching row or null.
        /// </summary>
        private DataRow GetGroupRow(int FinGroup)
        {
            foreach (DataRow R in Finalisation.Groups.Rows)
            {
                if ((int)R["ID"] == FinGroup) { return R; }
            }
            return null;
        }
        private DataRow GroupRow(int FinGroup)
        {
            foreach (DataRow R in T.Rows)
            {
                if ((int)R["GROUP"] == FinGroup) { return R; }
            }
            return null;
        }
        private DataRow AccountRow(int Account)
        {
            foreach (DataRow R in T.Rows)
            {
                if ((int)R["ACCOUNT"] == Account) { return R; }
            }
            return null;
        }
        /// <summary>
        /// After each paint, charts the current row: one bar per location, with the row's name as
        /// caption. DBNull amounts are plotted as 0.
        /// </summary>
        private void GridAfterPaint(DGrid Grid)
        {
            if (LocIEGrid.HasRows())
            {
                var R = LocIEGrid.GetCurrentDataRow();

                Graph.CaptionText = R["NAME"] != DBNull.Value ? (string)R["NAME"] : "";
                Graph.T.Rows.Clear();
                foreach (var Location in Settings.InventoryLocations)
                {
                    var NewRow = Graph.T.NewRow();
                    NewRow["X"] = Location.Caption;
                    NewRow["Y"] = R[Location.FieldName] != DBNull.Value ? (decimal)R[Location.FieldName] : 0;
                    Graph.T.Rows.Add(NewRow);
                }
                Graph.PaintGraph();
            }
        }
        /// <summary>
        /// Lays out, in order: INCOME heading, income tree, income total (ROWTYPE "IT"), blank row,
        /// EXPENSES heading, expense tree, expense total ("ET"). Only the first top-level group of
        /// each side is expanded. UpdateReport then fills the amounts, and this method always
        /// returns true.
        /// </summary>
        public bool DrawReport()
        {
            T.Rows.Clear();

            var R = GetNewRow(Outer: "Y");
            R["BOLD"] = "Y";
            R["NAME"] = "I N C O M E";
            foreach (DataRow G in Finalisation.Groups.Rows)
            {
                if ((int)G["PARENT"] == 0 && (string)G["REPORTSIDE"] == "I")
                {
                    // Level -1 adds no row for the root group itself, so its children appear at
                    // level 0 directly under the heading.
                    ExpandGroup(G, Level: -1);
                    break;
                }
            }
            R = GetNewRow(Outer: "Y");
            R["BOLD"] = "Y";
            R["ROWTYPE"] = "IT";
            R["NAME"] = "T O T A L";

            GetNewRow(Outer: "N");

            R = GetNewRow(Outer: "Y");
            R["BOLD"] = "Y";
            R["NAME"] = "E X P E N S E S";
            foreach (DataRow G in Finalisation.Groups.Rows)
            {
                if ((int)G["PARENT"] == 0 && (string)G["REPORTSIDE"] == "E")
                {
                    ExpandGroup(G, Level: -1);
                    break;
                }
            }
            R = GetNewRow(Outer: "Y");
            R["BOLD"] = "Y";
            R["ROWTYPE"] = "ET";
            R["NAME"] = "T O T A L";

            UpdateReport();
            return true;
        }
        /// <summary>
        /// Five spaces per level: level 2 gives ten spaces. Level 0 and the root level -1 get no
        /// indent.
        /// </summary>
        public string GetPrefix(int Level)
        {
            return Level > 0 ? new string(' ', Level * 5) : "";
        }
        /// <summary>
        /// Recursive. Each call adds a group row, then, if the group is the root or expanded, adds
        /// its subgroups first and then its accounts, each one level deeper. A collapsed group adds
        /// only its own row.
        /// </summary>
        public void ExpandGroup(DataRow G, int Level)
        {
            int E = (int)G["EXPAND"];
            int Group = (int)G["ID"];
            string Prefix = GetPrefix(Level);

            if (Level > -1)
            {
                // Only level-0 rows are marked outer. RowColor gives deeper group rows the inner
                // colour.
                var R = GetNewRow(Outer: Level == 0 ? "Y" : "N");
                R["ROWTYPE"] = "GG";
                R["EXPAND"] = E == 1 ? "Contract" : "Expand";
                R["GROUP"] = G["ID"];
                R["NAME"] = Prefix + G["NAME"];
            }
            if ((Level == -1) || (E == 1))
            {
                Level++;
                foreach (DataRow SG in Finalisation.Groups.Rows)
                {
                    if ((int)SG["PARENT"] == Group)
                    {
                        ExpandGroup(SG, Level);
                    }
                }
                // Accounts has one row per account and location. An account is added only if it
                // has no row in T yet, so it appears once. The first occurrence keeps the NAME
                // order from the query.
                if (Accounts != null)
                {
                    foreach (DataRow A in Accounts.Rows)
                    {
                        if ((int)A["FINGROUP"] == Group)
                        {
                            if (AccountRow((int)A["ACCOUNT"]) == null)
                            {
                                AddAccountRow(A, Level);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The account ID goes into ACCOUNT so AccountRow and Trans_Click can find it. The indent
        /// is kept in NAME.
        /// </summary>
        public void AddAccountRow(DataRow R, int Level)
        {
            string Prefix = GetPrefix(Level);
            var NewRow = GetNewRow(Outer: Level == 0 ? "Y" : "N");
            NewRow["ROWTYPE"] = "AA";
            NewRow["ACCOUNT"] = R["ACCOUNT"];
            NewRow["NAME"] = Prefix + R["NAME"];
        }
        /// <summary>
        /// Checks the period, then runs three commands on one connection. The command from
        /// ReportsSQL.LocationIETable runs first, then the ONEX.LOCATIONIE procedure, and finally
        /// #ACCOUNTS is read into Accounts. A #-prefixed table lives only in its SQL Server
        /// session, so the select must reuse this same connection. The report is then redrawn with
        /// the new amounts.
        /// </summary>
        public async Task<bool> GetIEAsync()
        {
            bool Done = false;

            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            Wait.Visibility = Visibility.Visible; Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            SqlConnection Connection = null;
            try
            {
                // Compares dates only. A start after the end throws, and the catch shows the
                // message without running any query.
                if (From.Date.Value.Date.GetJustDate() > To.Date.Value.Date.GetJustDate())
                { throw new DorlenoException("Invalid Period !"); }

                Connection = await ConnectionString.GetConnectionAsync();

                var Command = new SqlCommand(ReportsSQL.LocationIETable(), Connection);
                // A timeout of 0 lets the commands run with no time limit.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                Command.CommandText =
                    "EXEC ONEX.LOCATIONIE @OPERATOR, @SESSION, @FROM, @TO, @GROUPING;";
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@FROM", From.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@TO", To.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@GROUPING", Settings.AccountGrouping);
                await Command.ExecuteNonQueryAsync();
                // The following SELECT takes no parameters, so the five added above are removed
                // before it runs.
                Command.Parameters.Clear();

                Command.CommandText = "SELECT * FROM #ACCOUNTS ORDER BY NAME;";
                Accounts = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                Done = DrawReport();
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);

                Wait.StopWait();
                Wait.Visibility = Visibility.Hidden;
                Message.Visibility = Visibility.Hidden;

                // Both panels are enabled again after a failure too, so the period can be
                // corrected and the report run again, or the window closed.
                if (Done)
                {
                    LocIEGrid.Reset();
                    StatusBox.Text = Utility.GetUpdatedTime();
                }
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }
            PushFocus();
            return Done;
        }
        /// <summary>
        /// Handles one location at a time, reusing each group's AMOUNT field as that location's
        /// running total. AMOUNT is reset to zero at the start of each location. Every row of T is
        /// zeroed in the current location's column, which replaces the DBNull left by GetNewRow.
        /// Accounts hidden under a collapsed group still reach their group's total through Bubble.
        /// </summary>
        public bool UpdateReport()
        {
            foreach (var Location in Settings.InventoryLocations)
            {
                foreach (DataRow R in Finalisation.Groups.Rows)
                {
                    R["AMOUNT"] = 0;
                }
                foreach (DataRow R in T.Rows)
                {
                    R[Location.FieldName] = 0;
                }
                if (Accounts != null)
                {
                    foreach (DataRow A in Accounts.Rows)
                    {
                        if ((int)A["LOCATION"] == Location.ID)
                        {
                            DataRow G = GetGroupRow((int)A["FINGROUP"]);
                            // Income-side amounts are negated, so an income account amount of
                            // -1200 is shown and totalled as 1200. Expense amounts keep their
                            // sign.
                            int C = (string)G["REPORTSIDE"] == "I" ? 2 : 3;
                            decimal Amt = (decimal)A["AMOUNT"];
                            if (C == 2) 
                            { Amt = -1 * Amt; }
                            
                            DataRow Ac = AccountRow((int)A["ACCOUNT"]);
                            if (Ac != null)
                            {
                                Ac[Location.FieldName] = Amt;
                            }
                            // Adds the amount to the account's group and to every ancestor of that
                            // group.
                            Bubble(G, Amt);
                        }
                    }
                }
                foreach (DataRow G in Finalisation.Groups.Rows)
                {
                    DataRow Gr = GroupRow((int)G["ID"]);
                    if (Gr != null)
                    {
                        // Copies the finished total into the group's visible row, if the group is
                        // drawn at all.
                        Gr[Location.FieldName] = (decimal)G["AMOUNT"];
                    }
                }
                // Each section total is its first top-level group's AMOUNT, the same group that
                // DrawReport expanded, so it includes every account under that group.
                RowTypeRow("IT")[Location.FieldName] = TopMostRow("I")["AMOUNT"];
                RowTypeRow("ET")[Location.FieldName] = TopMostRow("E")["AMOUNT"];
            }
            return true;
        }
        /// <summary>
        /// Recursion stops at a group whose PARENT is 0 or less. For example, adding 50 to a group
        /// with parent 7, whose own parent is 0, adds 50 to both of them.
        /// </summary>
        public void Bubble(DataRow G, decimal Amount)
        {
            G["AMOUNT"] = (decimal)G["AMOUNT"] + Amount;
            int Parent = (int)G["PARENT"];
            if (Parent > 0)
            {
                Bubble(GetGroupRow(Parent), Amount);
            }
        }
        /// <summary>
        /// Returns the first row with that ROWTYPE. DrawReport creates exactly one "IT" row and one
        /// "ET" row.
        /// </summary>
        public DataRow RowTypeRow(string RowType)
        {
            foreach (DataRow R in T.Rows)
            {
                if ((string)R["ROWTYPE"] == RowType)
                { return R; }
            }
            return null;
        }
        public DataRow TopMostRow(string RowType)
        {
            foreach (DataRow G in Finalisation.Groups.Rows)
            {
                if ((int)G["PARENT"] == 0 && (string)G["REPORTSIDE"] == RowType)
                { return G; }
            }
            return null;
        }
        /// <summary>
        /// Fires the refresh without awaiting; GetIEAsync reports its own errors.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e) { GetIEAsync(); }
        /// <summary>
        /// Opens the ledger only when the current row is an account row and the current cell is in
        /// a location column. On any other cell Location stays 0 and nothing opens. Focus returns
        /// to the grid in every case.
        /// </summary>
        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            if (LocIEGrid.HasRows())
            {
                int Location = 0; string LocationName = "";

                var R = LocIEGrid.GetCurrentDataRow();
                var C = LocIEGrid.GetCurrentCell().Column;
                if ((string)R["ROWTYPE"] == "AA")
                {
                    foreach (var LOC in Settings.InventoryLocations)
                    {
                        if (LOC.FieldName == C.FieldName)
                        {
                            Location = LOC.ID;
                            LocationName = LOC.Name;
                        }
                    }
                    if (Location > 0)
                    {
                        try
                        {
                            var P = new LedgerParams();
                            P.Ledger = false;
                            P.Editable = false;
                            P.Account = (int)R["ACCOUNT"];
                            // Trim removes the level indent that AddAccountRow put in front of the
                            // name.
                            P.AccountName = ((string)R["NAME"]).Trim();
                            P.Start = From.Date.Value.Date;
                            P.End = To.Date.Value.Date;
                            P.Location = Location;
                            P.LocationName = LocationName;
                            // Opened modally, in read-only non-ledger mode, for the same period as
                            // the report and the chosen location.
                            var W = new Ledger();
                            W.Params = P;
                            W.Owner = this;
                            W.ShowDialog();
                        }
                        catch (Exception ex)
                        {
                            ExceptionMessage.ShowError(ex, Title);
                        }
                    }
                }
            }
            PushFocus();
        }
    }
}

/*
 * Shows a two-column balance sheet in a grid, with liabilities on the left and assets on the
 * right, as at the date in the caller's FSParams. On load it builds an in-memory DataTable, fills
 * it by walking the group tree in Params.Groups (and, if the Accounts box is checked, the accounts
 * in Params.Accounts), then binds it to the grid. Left rows are appended first; right rows are
 * then written into those same rows by index, so each table row carries one left entry and one
 * right entry side by side. Pressing Enter on a group opens its schedule, and on an account opens
 * its ledger. Refresh rebuilds the rows in place.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Dorleno.FinancialReports
{
    public partial class BalanceSheet : Window
    {
        /// <summary>
        /// One-based count of table rows already filled on the right side; the right-hand pass uses
        /// it to write into the row the left pass left at that position.
        /// </summary>
        public int CurrentRow = 0;
        /// <summary>
        /// Running sum of the level-0 left amounts, plus any balancing difference; detail rows are
        /// never added to it.
        /// </summary>
        public decimal LeftTotal = 0;
        public decimal RightTotal = 0;
        /// <summary>
        /// Set by the caller before the window loads; it supplies the date, the group and account
        /// tables, and is handed on to the schedule window.
        /// </summary>
        public FinancialReports.FSParams Params = null;
        /// <summary>
        /// Kept as one instance for the window's life, because the grid's BrowseTable is bound to
        /// it.
        /// </summary>
        public DataTable T = null;
        /// <summary>
        /// A single shared instance that RowColor mutates and returns for every cell.
        /// </summary>
        public DGridRowColor GridRowColor;
        /// <summary>
        /// Stays false until Window_Loaded has run, so Refresh does nothing before the grid exists.
        /// </summary>
        public bool Started = false;

        public BalanceSheet()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GridRowColor = new DGridRowColor();
                GridRowColor.Targets.Add("LNAME");
                GridRowColor.Targets.Add("LDETAIL");
                GridRowColor.Targets.Add("LAMOUNT");
                GridRowColor.Targets.Add("RNAME");
                GridRowColor.Targets.Add("RDETAIL");
                GridRowColor.Targets.Add("RAMOUNT");

                Date.Date = Params.Date;

                this.SetTableSubCaption("as at " + Params.Date.ToLongDateString());

                BuildTable();
                BuildBalanceSheet();
                StartGrid();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }

            // Set even when loading threw, so Refresh can still be tried afterwards.
            Started = true;
            PushFocus();
        }

        private void PushFocus()
        {
            BalanceSheetGrid.Focus();
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        public void BuildTable()
        {
            // Each L column has an R counterpart, so one row can show a left entry and a right
            // entry together; HIGHLIGHT marks the total row.
            T = new DataTable();

            DataColumn C;

            C = new DataColumn("LFINGROUP", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("LACCOUNT", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("LCODE", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("LACCOUNTTYPE", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("LNAME", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("LDETAIL", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("LAMOUNT", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("RFINGROUP", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("RACCOUNT", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("RCODE", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("RACCOUNTTYPE", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("RNAME", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("RDETAIL", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("RAMOUNT", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("HIGHLIGHT", typeof(string));
            T.Columns.Add(C);
        } // BuildTable

        /// <summary>
        /// Appends the new row to T at once, so a caller's later writes land in the table. The id
        /// columns start at 0 rather than DBNull, so a row filled on only one side shows 0 ids on
        /// the other, and ProcessKey ignores that side.
        /// </summary>
        public DataRow GetNewRow()
        {
            DataRow R = T.NewRow();

            R["LFINGROUP"] = 0;
            R["LACCOUNT"] = 0;
            R["RFINGROUP"] = 0;
            R["RACCOUNT"] = 0;
            R["HIGHLIGHT"] = "N";

            T.Rows.Add(R);

            return R;
        } // GetNewRow

        /// <summary>
        /// Builds the indent for a name, five spaces per level; for example, level 2 gives ten
        /// spaces.
        /// </summary>
        public string GetPrefix(int Level)
        {
            if (Level == 0)
                return "";
            else
                return new string(' ', Level * 5);
        } // GetPrefix

        /// <summary>
        /// Rebuilds all rows from scratch, so Refresh can call it again. Left groups must be
        /// expanded before right ones, because the right pass reuses the rows the left pass
        /// appended.
        /// </summary>
        public void BuildBalanceSheet()
        {
            CurrentRow = 0;
            LeftTotal = 0;
            RightTotal = 0;

            T.Rows.Clear();

            DataRow R;

            // Only the children of top-level groups (PARENT 0) are shown; the top-level group
            // itself gets no row. Left groups pass Side "C", which negates their balances.
            foreach (DataRow Drow in Params.Groups.Rows)
                if ((int)Drow["PARENT"] == 0 && (string)Drow["REPORTSIDE"] == "L")
                    ExpandSide(Drow, "L", "C");

            // Right groups pass Side "D", so their balances keep their stored sign.
            foreach (DataRow Drow in Params.Groups.Rows)
                if ((int)Drow["PARENT"] == 0 && (string)Drow["REPORTSIDE"] == "A")
                    ExpandSide(Drow, "R", "D");

            R = null;
            // Balances the two totals by adding the gap to the smaller side. For example, Left 900
            // and Right 1000 give Diff 100, so a left row of 100 is added and LeftTotal becomes
            // 1000. A Diff of -50 instead adds 50 to the right.
            decimal Diff = RightTotal - LeftTotal;

            if (Diff != 0)
            {
                R = GetNewRow();

                if (Diff > 0)
                {
                    Diff = Math.Abs(Diff);
                    R["LNAME"] = "Difference in Opening Balance";
                    R["LAMOUNT"] = Diff;
                    LeftTotal += Diff;
                }
                else
                {
                    Diff = Math.Abs(Diff);
                    R["RNAME"] = "Difference in Opening Balance";
                    R["RAMOUNT"] = Diff;
                    RightTotal += Diff;
                }
            }

            // The closing total row is the only one flagged HIGHLIGHT "Y", which IsHighlighted
            // reports to the grid.
            R = GetNewRow();
            R["LNAME"] = "T O T A L";
            R["LAMOUNT"] = LeftTotal;
            R["RNAME"] = "T O T A L";
            R["RAMOUNT"] = RightTotal;

            R["HIGHLIGHT"] = "Y";
        } // BuildBalanceSheet

        /// <summary>
        /// Starts every child of the given top-level group at level 0, in the order the rows appear
        /// in Params.Groups.
        /// </summary>
        public void ExpandSide(DataRow G, string Part, string Side)
        {
            int PG = (int)G["FINGROUP"];

            foreach (DataRow D in Params.Groups.Rows)
                if ((int)D["PARENT"] == PG)
                    ExpandGroup(D, Part, Side, 0);
        } // ExpandSide

        /// <summary>
        /// Writes one group's row, then its accounts, then recurses into its subgroups, producing a
        /// depth-first, indented listing.
        /// </summary>
        public void ExpandGroup(DataRow G, string Part, string Side, int Level)
        {
            int PG = (int)G["FINGROUP"];
            decimal GroupBalance = (decimal)G["CLOSING"];

            string Prefix = GetPrefix(Level);

            DataRow R = null;

            // The left pass always appends. The right pass advances CurrentRow and reuses the
            // existing row at that position, appending only once it runs past the rows the left
            // side made. For example, with 3 left rows, the fourth right entry sees Count 3 < 4
            // and appends a row whose left columns stay empty.
            if (Part == "L")
                R = GetNewRow();
            else
            {
                CurrentRow++;

                if (T.Rows.Count < CurrentRow)
                    R = GetNewRow();
                else
                    R = T.Rows[CurrentRow - 1];
            }

            if (Part == "L")
            {
                R["LFINGROUP"] = G["FINGROUP"];
                R["LNAME"] = Prefix + G["NAME"];

                // Negation flips the stored sign for the left side, so for example a CLOSING of
                // -500 is shown as 500.
                if (Side == "C")
                    GroupBalance = -1 * GroupBalance;

                // Only level-0 groups go into the Amount column and the side total. Deeper groups
                // appear in Details only, so their balances are not summed a second time.
                if (Level == 0)
                {
                    LeftTotal += GroupBalance;
                    R["LAMOUNT"] = GroupBalance;
                }
                else
                {
                    R["LDETAIL"] = GroupBalance;
                }
            }
            else
            {
                R["RFINGROUP"] = G["FINGROUP"];
                R["RNAME"] = Prefix + G["NAME"];

                if (Side == "C")
                    GroupBalance = -1 * GroupBalance;

                if (Level == 0)
                {
                    RightTotal += GroupBalance;
                    R["RAMOUNT"] = GroupBalance;
                }
                else
                {
                    R["RDETAIL"] = GroupBalance;
                }
            }

            // Accounts are placed directly under their group, one indent deeper, before any
            // subgroups.
            if (Accounts.IsChecked == true)
                ListAccounts(G, Part, Side, Level + 1);

            // Incremented after listing accounts, so subgroups share the same indent as the
            // group's accounts.
            Level++;

            foreach (DataRow D in Params.Groups.Rows)
                if ((int)D["PARENT"] == PG)
                    ExpandGroup(D, Part, Side, Level);
        } // ExpandGroup

        /// <summary>
        /// Adds a row for each account in the group with a nonzero balance after the sign flip,
        /// using the same row-placement rule as ExpandGroup. Values go only into the Details column
        /// and never into the side totals.
        /// </summary>
        public void ListAccounts(DataRow G, string Part, string Side, int Level)
        {
            int GroupAccount = (int)G["FINGROUP"];
            string Prefix = GetPrefix(Level);

            decimal Closing;
            DataRow R;

            foreach (DataRow A in Params.Accounts.Rows)
                if ((int)A["FINGROUP"] == GroupAccount)
                {
                    Closing = (decimal)A["CLOSING"];

                    if (Side == "C")
                        Closing = -1 * Closing;

                    if (Closing != 0)
                    {
                        R = null;

                        if (Part == "L")
                            R = GetNewRow();
                        else
                        {
                            CurrentRow++;

                            if (T.Rows.Count < CurrentRow)
                                R = GetNewRow();
                            else
                                R = T.Rows[CurrentRow - 1];
                        }

                        if (Part == "L")
                        {
                            R["LACCOUNT"] = A["ACCOUNT"];
                            R["LCODE"] = A["CODE"];
                            R["LNAME"] = Prefix + A["NAME"];
                            R["LACCOUNTTYPE"] = A["TYPE"];
                            R["LDETAIL"] = Closing;
                        }
                        else
                        {
                            R["RACCOUNT"] = A["ACCOUNT"];
                            R["RCODE"] = A["CODE"];
                            R["RNAME"] = Prefix + A["NAME"];
                            R["RACCOUNTTYPE"] = A["TYPE"];
                            R["RDETAIL"] = Closing;
                        }
                    }
                }
        } // ListAccounts

        /// <summary>
        /// Each side has three columns: a 420-wide name column, then right-aligned Details and
        /// Amount columns formatted with the global number format. Every FieldName begins with L or
        /// R, which ProcessKey uses to tell the sides apart.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, BalanceSheetGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Liabilities";
            Column.Footer = "";
            Column.Width = 420;
            Column.FieldName = "LNAME";
            BalanceSheetGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BalanceSheetGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Details";
            Column.Footer = "";
            Column.FieldName = "LDETAIL";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BalanceSheetGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BalanceSheetGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.Footer = "";
            Column.FieldName = "LAMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BalanceSheetGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BalanceSheetGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Assets";
            Column.Footer = "";
            Column.Width = 420;
            Column.FieldName = "RNAME";
            BalanceSheetGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BalanceSheetGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Details";
            Column.Footer = "";
            Column.FieldName = "RDETAIL";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BalanceSheetGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BalanceSheetGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.Footer = "";
            Column.FieldName = "RAMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BalanceSheetGrid.Columns.Add(Column);

            // Bold row properties are registered together with IsHighlighted as the row selector
            // below, and only the total row matches it.
            DGridCellProperties DP = new DGridCellProperties();
            DP.IsBold = true;
            BalanceSheetGrid.DGridRowProperties = DP;

            // Callbacks are attached before Start so the grid can use them from its first display.
            BalanceSheetGrid.BrowseData = new BrowseTable(BalanceSheetGrid, T);
            BalanceSheetGrid.GetRowColor = RowColor;
            BalanceSheetGrid.ProcessKey = ProcessKey;
            BalanceSheetGrid.DGridIsDesiredRow = this.IsHighlighted;
            BalanceSheetGrid.Start();

            BalanceSheetGrid.MinWidth = BalanceSheetGrid.MaximumWidth;
        } // StartGrid

        /// <summary>
        /// Reads the HIGHLIGHT flag that GetNewRow sets to "N" and BuildBalanceSheet sets to "Y" on
        /// the total row.
        /// </summary>
        public bool IsHighlighted(object o)
        {
            DataRow D = (DataRow)o;

            if ((string)D["HIGHLIGHT"] == "Y")
                return true;

            return false;
        } // IsHighlighted

        /// <summary>
        /// Reuses the one GridRowColor instance, so IsItalic is cleared on each call to stop a
        /// previous account cell's italics carrying over. Account name cells get italic text in the
        /// entity colour, negative numbers are red, and every other cell returns null.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            DataRow D = (DataRow)o;
            GridRowColor.IsItalic = false;

            if (column.FieldName == "LNAME" &&
                D["LACCOUNT"] != DBNull.Value && (int)D["LACCOUNT"] > 0)
            {
                GridRowColor.IsItalic = true;
                GridRowColor.Foreground = AllColors.EntityNameColor;
                return GridRowColor;
            }

            if (column.FieldName == "RNAME" &&
                D["RACCOUNT"] != DBNull.Value && (int)D["RACCOUNT"] > 0)
            {
                GridRowColor.IsItalic = true;
                GridRowColor.Foreground = AllColors.EntityNameColor;
                return GridRowColor;
            }

            if (column.FieldName == "LDETAIL" &&
                D["LDETAIL"] != DBNull.Value && (decimal)D["LDETAIL"] < 0)
            {
                GridRowColor.Foreground = System.Windows.Media.Brushes.Red;
                return GridRowColor;
            }

            if (column.FieldName == "LAMOUNT" &&
                D["LAMOUNT"] != DBNull.Value && (decimal)D["LAMOUNT"] < 0)
            {
                GridRowColor.Foreground = System.Windows.Media.Brushes.Red;
                return GridRowColor;
            }

            if (column.FieldName == "RDETAIL" &&
                D["RDETAIL"] != DBNull.Value && (decimal)D["RDETAIL"] < 0)
            {
                GridRowColor.Foreground = System.Windows.Media.Brushes.Red;
                return GridRowColor;
            }

            if (column.FieldName == "RAMOUNT" &&
                D["RAMOUNT"] != DBNull.Value && (decimal)D["RAMOUNT"] < 0)
            {
                GridRowColor.Foreground = System.Windows.Media.Brushes.Red;
                return GridRowColor;
            }

            return null;
        } // RowColor

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;

            // Enter is always reported as handled, even when there are no rows or the cell holds
            // no group or account.
            if (Key == Key.Enter)
            {
                if (BalanceSheetGrid.HasRows())
                {
                    DGridColumn Column = BalanceSheetGrid.GetCurrentCell().Column;
                    DataRow Dr = BalanceSheetGrid.GetCurrentDataRow();

                    // The side is chosen from the first letter of the current column's field name.
                    // Each side of a row holds either a group id or an account id, so at most one
                    // dialog opens, while difference and total rows, with 0 ids, open none.
                    if (Column.FieldName.Substring(0, 1) == "L")
                    {
                        if (Dr["LFINGROUP"] != DBNull.Value && (int)Dr["LFINGROUP"] > 0)
                            this.Schedule((int)Dr["LFINGROUP"], ((string)Dr["LNAME"]).Trim());

                        if (Dr["LACCOUNT"] != DBNull.Value && (int)Dr["LACCOUNT"] > 0)
                        {
                            // Accounts of type "A" or "I" do not open a ledger.
                            if ("AI".IndexOf((string)Dr["LACCOUNTTYPE"]) < 0)
                                this.Transactions((int)Dr["LACCOUNT"], ((string)Dr["LNAME"]).Trim());
                        }
                    }
                    else
                    {
                        if (Dr["RFINGROUP"] != DBNull.Value && (int)Dr["RFINGROUP"] > 0)
                            this.Schedule((int)Dr["RFINGROUP"], ((string)Dr["RNAME"]).Trim());

                        if (Dr["RACCOUNT"] != DBNull.Value && (int)Dr["RACCOUNT"] > 0)
                        {
                            if ("AI".IndexOf((string)Dr["RACCOUNTTYPE"]) < 0)
                                this.Transactions((int)Dr["RACCOUNT"], ((string)Dr["RNAME"]).Trim());
                        }
                    }
                }

                Processed = true;
            }

            return Processed;
        } // ProcessKey

        /// <summary>
        /// Writes the chosen group into the shared Params object before handing it to the schedule
        /// window, so these two properties keep the last group opened. Focus returns to the grid
        /// whether or not the dialog threw.
        /// </summary>
        private void Schedule(int Group, string GroupName)
        {
            try
            {
                Params.AccountGroup = Group;
                Params.AccountGroupName = GroupName;
                Schedule Window = new Schedule();
                Window.Params = Params;
                Window.Owner = this;
                Window.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }

            PushFocus();
        }

        private void Transactions(int Account, string AccountName)
        {
            try
            {
                // This local LedgerParams hides the Params field, so the report's own parameters
                // are reached through this.Params for the period, which runs from StartDate to the
                // report date.
                LedgerParams Params = new LedgerParams();
                Params.Ledger = false;
                Params.Editable = false;
                Params.Account = Account;
                Params.AccountName = AccountName;
                Params.Start = this.Params.StartDate;
                Params.End = this.Params.Date;
                Ledger Window = new Ledger();
                Window.Params = Params;
                Window.Owner = this;
                Window.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }

            PushFocus();
        }

        /// <summary>
        /// Refills T in place and resets the grid without re-adding columns; the Accounts checkbox
        /// is read again, so toggling it takes effect here.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                try
                {
                    BuildBalanceSheet();
                    BalanceSheetGrid.ResetGrid();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }

                PushFocus();
            }
        }
    }
}

/*
 * Builds and shows a two-sided profit and loss statement in a grid, with expenditure on the left
 * and income on the right, each side filled from the group tree in Params and placed next to the
 * other in the shared rows of one DataTable. Window_Loaded creates the table, fills it with
 * BuildPandL and only then binds it to the grid in StartGrid. DrawReport later refills that same
 * table with BuildPandL or BuildTradingPandL and resets the grid. All builders share the
 * LeftRow/RightRow cursors and LeftTotal/RightTotal sums, which GetNewLeftRow, GetNewRightRow,
 * ExpandGroup and ListAccounts advance, so each section resets them before it starts. Pressing
 * Enter opens a modal Schedule for a group row or a Ledger for an account row.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.FinancialReports
{
    /// <summary>
    /// Logic for BasicPandL
    /// </summary>
    public partial class BasicPandL : Window
    {
        /// <summary>
        /// Number of rows used so far by the left side, which is also the 1-based index of the last
        /// left row written; GetNewLeftRow increments it before choosing a row.
        /// </summary>
        public int LeftRow = 0;
        /// <summary>
        /// Same cursor for the right side; it moves on its own, so the two sides can reach
        /// different depths in the same rows.
        /// </summary>
        public int RightRow = 0;
        /// <summary>
        /// Running sum of the left Amount column for the current section only; every builder resets
        /// it to zero before each new section.
        /// </summary>
        public decimal LeftTotal = 0.00M;
        public decimal RightTotal = 0.00M;
        /// <summary>
        /// Input for the report, set by the caller before the window loads; its Groups, Accounts
        /// and Adjustments tables and stock values feed every builder, and Schedule writes the
        /// selected group back into it.
        /// </summary>
        public FSParams Params;
        /// <summary>
        /// Report rows, created once by BuildTable; the builders clear and refill this instance
        /// instead of replacing it, so the grid bound to it in StartGrid keeps showing the current
        /// rows.
        /// </summary>
        public DataTable T;
        /// <summary>
        /// One shared style object that RowColor changes and returns on every call instead of
        /// allocating a new one per cell.
        /// </summary>
        public DGridRowColor GridRowColor;

        /// <summary>Becomes true when the window has been drawn</summary>
        public bool Started = false;

        /// <summary>Constructor</summary>
        public BasicPandL()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>Window loaded</summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The style object and its targets must exist before StartGrid hands RowColor to
                // the grid, because RowColor uses it for every cell it styles.
                GridRowColor = new DGridRowColor();
                GridRowColor.Targets.Add("LNAME");
                GridRowColor.Targets.Add("LDETAIL");
                GridRowColor.Targets.Add("LAMOUNT");
                GridRowColor.Targets.Add("RNAME");
                GridRowColor.Targets.Add("RDETAIL");
                GridRowColor.Targets.Add("RAMOUNT");

                // If Params was not set, this line throws; the catch below shows the error and the
                // window still opens with an empty grid.
                Date.Date = Params.Date;
                this.SetTableSubCaption("for the period " + Settings.StartDate.Value.ToLongDateString() + " to " + Params.Date.ToLongDateString());
                // Order matters: the table must exist before BuildPandL fills it, and StartGrid
                // binds the filled table to the grid. The first draw always uses BuildPandL,
                // whatever the Statement box says.
                BuildTable();
                BuildPandL();
                StartGrid();
            }
            catch (Exception exception)
            {
                ExceptionMessage.ShowError(exception, this.Title);
            }
            // Set even when loading failed, so Refresh and DrawReport are allowed to run from this
            // point on.
            Started = true;
            PushFocus();
        }

        /// <summary>Give the focus to the grid</summary>
        private void PushFocus()
        {
            BasicPandLGrid.Focus();
        }

        /// <summary>Mouse down on the title bar</summary>
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>The close button was clicked</summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>Build the table holding the report data</summary>
        public void BuildTable()
        {
            // Each column name is prefixed with L for the expenditure side or R for the income
            // side; ProcessKey depends on that first letter to know which side the current cell
            // belongs to.
            T = new DataTable();
            DataColumn c;
            c = new DataColumn("LFINGROUP", typeof(int));
            T.Columns.Add(c);
            c = new DataColumn("LACCOUNT", typeof(int));
            T.Columns.Add(c);
            c = new DataColumn("LCODE", typeof(string));
            T.Columns.Add(c);
            c = new DataColumn("LACCOUNTTYPE", typeof(string));
            T.Columns.Add(c);
            c = new DataColumn("LNAME", typeof(string));
            T.Columns.Add(c);
            c = new DataColumn("LDETAIL", typeof(decimal));
            T.Columns.Add(c);
            c = new DataColumn("LAMOUNT", typeof(decimal));
            T.Columns.Add(c);
            c = new DataColumn("RFINGROUP", typeof(int));
            T.Columns.Add(c);
            c = new DataColumn("RACCOUNT", typeof(int));
            T.Columns.Add(c);
            c = new DataColumn("RCODE", typeof(string));
            T.Columns.Add(c);
            c = new DataColumn("RACCOUNTTYPE", typeof(string));
            T.Columns.Add(c);
            c = new DataColumn("RNAME", typeof(string));
            T.Columns.Add(c);
            c = new DataColumn("RDETAIL", typeof(decimal));
            T.Columns.Add(c);
            c = new DataColumn("RAMOUNT", typeof(decimal));
            T.Columns.Add(c);
            // Holds "Y" for heading and total rows that the grid shows fully bold through
            // IsHighlighted, and "N" for all other rows.
            c = new DataColumn("HIGHLIGHT", typeof(string));
            T.Columns.Add(c);
        }

        /// <summary>Get a new row ready for inserting</summary>
        public DataRow GetNewRow()
        {
            // Zero ids mean no group or account, which ProcessKey and RowColor treat as a row with
            // nothing to open and no special style. HIGHLIGHT starts as "N", so IsHighlighted
            // never reads a null value.
            DataRow R = T.NewRow();
            R["LFINGROUP"] = 0;
            R["LACCOUNT"] = 0;
            R["RFINGROUP"] = 0;
            R["RACCOUNT"] = 0;
            R["HIGHLIGHT"] = "N";
            // The row is added to the table right away, so a new row always lands below every
            // existing row and is shared by both sides.
            T.Rows.Add(R);
            return R;
        }

        /// <summary>Get blank spaces according to the tree level of the row</summary>
        public string GetPrefix(int Level)
        {
            // Indents names by five spaces per tree level, so level 2 gives ten spaces; ProcessKey
            // trims these spaces again before passing a name on.
            if (Level != 0)
            {
                return new string(' ', Level * 5);
            }
            return "";
        }

        /// <summary>Pack the grid with the Profit and Loss details</summary>
        public void BuildPandL()
        {
            // First section: the full statement. Totals and both cursors start from zero and all
            // old rows are dropped, so a rebuild never carries anything over from the last draw.
            LeftTotal = 0.00M;
            RightTotal = 0.00M;
            LeftRow = 0;
            RightRow = 0;
            DataRow R = null;
            // Rows are cleared instead of T being replaced, which keeps the table the grid was
            // given in StartGrid.
            T.Rows.Clear();

            // A zero or negative opening stock is left out of the statement entirely.
            if (Params.OStock > 0.00M)
            {
                R = GetNewLeftRow();
                R["LNAME"] = "Opening Stock";
                R["LAMOUNT"] = Params.OStock;
                LeftTotal += Params.OStock;
            }
            // Top-level groups have PARENT 0; expenditure groups ("E") go on the left with their
            // balances taken as debits, so their closing sign is kept.
            foreach (DataRow G in Params.Groups.Rows)
            {
                // ExpandSide lists only the children of this top group, never the top group
                // itself.
                if ((int)G["PARENT"] == 0 && ((string)G["REPORTSIDE"]) == "E")
                {
                    ExpandSide(G, "L", "D");
                }
            }
            foreach (DataRow G in Params.Groups.Rows)
            {
                if ((int)G["PARENT"] == 0 && ((string)G["REPORTSIDE"]) == "I")
                {
                    ExpandSide(G, "R", "C");
                }
            }
            if (Params.CStock > 0.00M)
            {
                R = GetNewRightRow();
                R["RNAME"] = "Closing Stock";
                R["RAMOUNT"] = Params.CStock;
                RightTotal += Params.CStock;
            }
            // Example: a left total of 1000 and a right total of 1500 give 500, shown as profit on
            // the left so both totals read 1500; left 1200 and right 1000 give -200, shown as a
            // loss of 200 on the right so both read 1200.
            decimal profit = RightTotal - LeftTotal;
            // GetNewRow appends the row below the longer of the two columns, and neither cursor
            // moves, so this line and the total line sit under both sides.
            R = GetNewRow();
            if (profit >= 0)
            {
                R["LNAME"] = "Profit for the Period";
                R["LAMOUNT"] = profit;
                LeftTotal += profit;
            }
            else
            {
                R["RNAME"] = "Loss for the Period";
                R["RAMOUNT"] = Math.Abs(profit);
                RightTotal += Math.Abs(profit);
            }
            // This total row holds the balanced sums for both sides, and it is highlighted.
            R = GetNewRow();
            R["LNAME"] = "T O T A L";
            R["LAMOUNT"] = LeftTotal;
            R["RNAME"] = "T O T A L";
            R["RAMOUNT"] = RightTotal;
            R["HIGHLIGHT"] = "Y";

            // Second section: the appropriations. The totals restart, and the first GetNewRow
            // below only leaves a blank spacer row above the heading.
            LeftTotal = 0.00M;
            RightTotal = 0.00M;
            R = GetNewRow();
            R = GetNewRow();
            R["LNAME"] = "A P P R O P R I A T I O N S";
            R["RNAME"] = "A P P R O P R I A T I O N S";
            R["HIGHLIGHT"] = "Y";
            // Both cursors point past the heading, so the next left or right row is appended under
            // it.
            LeftRow = T.Rows.Count;
            RightRow = LeftRow;
            decimal open = 0.00M;
            // The opening balance is taken only from the first account of type "A"; if no such
            // account exists, it stays zero.
            foreach (DataRow A in Params.Accounts.Rows)
            {
                if ((string)A["TYPE"] == "A")
                {
                    open = (decimal)A["OPENING"];
                    break;
                }
            }
            // A positive opening balance goes on the left; zero or negative goes on the right as
            // its absolute value, so a zero balance still adds a right row showing 0.
            if (open > 0.00M)
            {
                R = GetNewLeftRow();
                R["LNAME"] = "Opening Balance";
                R["LAMOUNT"] = open;
                LeftTotal += open;
            }
            else
            {
                R = GetNewRightRow();
                R["RNAME"] = "Opening Balance";
                R["RAMOUNT"] = Math.Abs(open);
                RightTotal += Math.Abs(open);
            }
            // The first section's result crosses sides here: a loss goes on the left and a profit,
            // including zero, goes on the right.
            if (profit < 0)
            {
                R = GetNewLeftRow();
                R["LNAME"] = "Loss for the Period";
                R["LAMOUNT"] = Math.Abs(profit);
                LeftTotal += Math.Abs(profit);
            }
            else
            {
                R = GetNewRightRow();
                R["RNAME"] = "Profit for the Period";
                R["RAMOUNT"] = profit;
                RightTotal += profit;
            }
            // Two separate passes list every credit on the left and then every debit on the right;
            // an adjustment with both values shows up once on each side.
            foreach (DataRow A in Params.Adjustments.Rows)
            {
                decimal Credit = (decimal)A["CREDIT"];
                if (Credit > 0.00M)
                {
                    R = GetNewLeftRow();
                    R["LNAME"] = A["NAME"];
                    R["LAMOUNT"] = Credit;
                    LeftTotal += Credit;
                }
            }
            // Only positive debits are listed; zero or negative values are skipped.
            foreach (DataRow A in Params.Adjustments.Rows)
            {
                decimal Debit = (decimal)A["DEBIT"];
                if (Debit > 0.00M)
                {
                    R = GetNewRightRow();
                    R["RNAME"] = A["NAME"];
                    R["RAMOUNT"] = Debit;
                    RightTotal += Debit;
                }
            }
            // The balancing figure is carried on the side that needs it, the same way as the first
            // section's profit or loss.
            profit = RightTotal - LeftTotal;
            R = GetNewRow();
            if (profit >= 0)
            {
                R["LNAME"] = "Profit Carried to Balance Sheet";
                R["LAMOUNT"] = profit;
                LeftTotal += profit;
            }
            else
            {
                R["RNAME"] = "Loss Carried to Balance Sheet";
                R["RAMOUNT"] = Math.Abs(profit);
                RightTotal += Math.Abs(profit);
            }
            R = GetNewRow();
            R["LNAME"] = "T O T A L";
            R["LAMOUNT"] = LeftTotal;
            R["RNAME"] = "T O T A L";
            R["RAMOUNT"] = RightTotal;
            R["HIGHLIGHT"] = "Y";
        }

        /// <summary>Get a row on the left part of the grid</summary>
        public DataRow GetNewLeftRow()
        {
            DataRow R = null;
            // The cursor moves first, so it always names the row being returned (1-based).
            LeftRow++;
            // Example: with 3 rows in the table and LeftRow now 4, a new row is appended; with
            // LeftRow 2, row index 1 is reused, which may already hold right-side values.
            if (this.T.Rows.Count < LeftRow)
            {
                R = GetNewRow();
            }
            else
            {
                // Reusing a row only writes the left columns, so whatever the right side put in
                // this row stays there.
                R = T.Rows[LeftRow - 1];
            }
            return R;
        }

        /// <summary>Get a row on the right part of the grid</summary>
        public DataRow GetNewRightRow()
        {
            DataRow R = null;
            RightRow++;
            if (this.T.Rows.Count < RightRow)
            {
                R = GetNewRow();
            }
            else
            {
                R = T.Rows[RightRow - 1];
            }
            return R;
        }

        /// <summary>expand the tree for a (income or expenditure) side of the profit and loss account</summary>
        /// <param name="G">A group. If the group chosent for the display is above this group level, it is expanded</param>
        /// <param name="Part">The whether on the left or the right of the grid L or R</param>
        /// <param name="Side">The whether credit or debit C or D</param>
        public void ExpandSide(DataRow G, string Part, string Side, string Trading = "")
        {
            // The given group is only used for its id; its direct children become the level-0
            // entries that count toward the side total.
            int FinGroup = (int)G["FINGROUP"];
            foreach (DataRow R in Params.Groups.Rows)
            {
                if ((int)R["PARENT"] == FinGroup)
                {
                    // An empty Trading value keeps every child; otherwise only children whose
                    // TRADING equals it are kept. Deeper subgroups are expanded by ExpandGroup
                    // without this filter.
                    if (string.IsNullOrEmpty(Trading) || (string)R["TRADING"] == Trading)
                    {
                        ExpandGroup(R, Part, Side, 0);
                    }
                }
            }
        }

        /// <summary>Expand the tree for a group</summary>
        /// <param name="G">A group. If the group chosent for the display is above this group level, it is expanded</param>
        /// <param name="Part">The whether on the left or the right of the grid L or R</param>
        /// <param name="Side">The whether credit or debit C or D</param>
        /// <param name="Level">The depth of the group in the folder tree</param>
        public void ExpandGroup(DataRow G, string Part, string Side, int Level)
        {
            int FinGroup = (int)G["FINGROUP"];
            // Each group gets a row even when its closing balance is zero, unlike accounts in
            // ListAccounts.
            decimal Closing = (decimal)G["CLOSING"];
            string prefix = GetPrefix(Level);
            DataRow R = null;
            if (Part == "L")
            {
                R = GetNewLeftRow();
            }
            else
            {
                R = GetNewRightRow();
            }
            if (Part == "L")
            {
                R["LFINGROUP"] = G["FINGROUP"];
                R["LNAME"] = (prefix + G["NAME"]);
                // Credit side flips the sign, e.g. a closing of -800 shows as 800 on the income
                // side; a positive closing there would show as negative and be colored red by
                // RowColor.
                if (Side == "C")
                {
                    Closing = -1 * Closing;
                }
                // Only level-0 groups fill the Amount column and add to the running total; deeper
                // groups fill Details only and do not change the total.
                if (Level == 0)
                {
                    LeftTotal += Closing;
                    R["LAMOUNT"] = Closing;
                }
                else
                {
                    R["LDETAIL"] = Closing;
                }
            }
            else
            {
                R["RFINGROUP"] = G["FINGROUP"];
                R["RNAME"] = (prefix + G["NAME"]);
                if (Side == "C")
                {
                    Closing = -1 * Closing;
                }
                if (Level == 0)
                {
                    RightTotal += Closing;
                    R["RAMOUNT"] = Closing;
                }
                else
                {
                    R["RDETAIL"] = Closing;
                }
            }
            // Accounts of this group are listed under the group row, one level deeper, before its
            // subgroups.
            if (Accounts.IsChecked == true)
            {
                ListAccounts(G, Part, Side, Level + 1);
            }
            // Level is incremented once here, so all subgroups in the loop share the same deeper
            // indent.
            Level++;
            // Each call scans the whole Groups table for children, so the work grows with groups
            // times tree size; output order follows the table's row order.
            foreach (DataRow SubGroup in Params.Groups.Rows)
            {
                if ((int)SubGroup["PARENT"] == FinGroup)
                {
                    ExpandGroup(SubGroup, Part, Side, Level);
                }
            }
        }

        /// <summary>List the accounts that belong to a group</summary>
        /// <param name="G">A group</param>
        /// <param name="Part">The whether on the left or the right of the grid L or R</param>
        /// <param name="Side">The whether credit or debit C or D</param>
        /// <param name="Level">The depth of the group in the folder tree</param>
        public void ListAccounts(DataRow G, string Part, string Side, int Level)
        {
            //Do accounts directly under this group. sub-groups handled separately
            int FinGroup = (int)G["FINGROUP"];
            string prefix = GetPrefix(Level);
            // Only accounts sitting directly in this group are listed; accounts in subgroups come
            // out when ExpandGroup reaches those subgroups.
            foreach (DataRow A in Params.Accounts.Rows)
            {
                if ((int)A["FINGROUP"] == FinGroup)
                {
                    decimal Closing = (decimal)A["CLOSING"];
                    if (Side == "C")
                    {
                        Closing = -1 * Closing;
                    }
                    // The test uses the sign-adjusted value, so an account with a zero closing
                    // gets no row either way.
                    if (Closing != 0)
                    {
                        DataRow R = null;
                        if (Part == "L")
                        {
                            R = GetNewLeftRow();
                        }
                        else
                        {
                            R = GetNewRightRow();
                        }
                        if (Part == "L")
                        {
                            R["LACCOUNT"] = A["ACCOUNT"];
                            R["LCODE"] = A["CODE"];
                            R["LNAME"] = (prefix + A["NAME"]);
                            R["LACCOUNTTYPE"] = A["TYPE"];
                            R["LDETAIL"] = Closing;
                        }
                        else
                        {
                            R["RACCOUNT"] = A["ACCOUNT"];
                            R["RCODE"] = A["CODE"];
                            R["RNAME"] = (prefix + A["NAME"]);
                            R["RACCOUNTTYPE"] = A["TYPE"];
                            R["RDETAIL"] = Closing;
                        }
                    }
                }
            }
        }

        /// <summary>build the trading profit and loss portion of the balance sheet</summary>
        public void BuildTradingPandL()
        {
            // Same layout as BuildPandL, but split into a trading section, an
            // other-income-and-expense section and the appropriations, with each section
            // restarting totals and cursors.
            LeftTotal = 0.00M;
            RightTotal = 0.00M;
            LeftRow = 0;
            RightRow = 0;
            int LeftParent = 0;
            int RightParent = 0;
            DataRow R = null;
            T.Rows.Clear();

            if (Params.OStock > 0.00M)
            {
                R = GetNewLeftRow();
                R["LNAME"] = "Opening Stock";
                R["LAMOUNT"] = Params.OStock;
                LeftTotal += Params.OStock;
            }
            foreach (DataRow G in Params.Groups.Rows)
            {
                if ((int)G["PARENT"] == 0 && (string)G["REPORTSIDE"] == "E")
                {
                    // Only children marked TRADING "Y" are listed here; the "N" children come in
                    // the second section.
                    ExpandSide(G, "L", "D", "Y"); //reduced to trading accounts
                }
            }
            foreach (DataRow G in Params.Groups.Rows)
            {
                if ((int)G["PARENT"] == 0 && ((string)G["REPORTSIDE"]) == "I")
                {
                    ExpandSide(G, "R", "C", "Y"); //reduced to trading accounts
                }
            }
            if (Params.CStock > 0.00M)
            {
                R = GetNewRightRow();
                R["RNAME"] = "Closing Stock";
                R["RAMOUNT"] = Params.CStock;
                RightTotal += Params.CStock;
            }
            // The gross result balances this section the way the period result does in BuildPandL,
            // e.g. left 700 and right 1000 give a gross profit of 300 on the left.
            decimal profit = RightTotal - LeftTotal;
            R = GetNewRow();
            if (profit >= 0)
            {
                R["LNAME"] = "Gross Profit";
                R["LAMOUNT"] = profit;
                LeftTotal += profit;
            }
            else
            {
                R["RNAME"] = "Gross Loss";
                R["RAMOUNT"] = Math.Abs(profit);
                RightTotal += Math.Abs(profit);
            }
            R = GetNewRow();
            R["LNAME"] = "T O T A L";
            R["LAMOUNT"] = LeftTotal;
            R["RNAME"] = "T O T A L";
            R["RAMOUNT"] = RightTotal;
            R["HIGHLIGHT"] = "Y";

            LeftTotal = 0.00M;
            RightTotal = 0.00M;
            // One blank spacer row separates the trading section from the next; unlike the
            // appropriations, this section has no heading row.
            R = GetNewRow();
            LeftRow = T.Rows.Count;
            RightRow = LeftRow;
            // The gross result crosses sides to open the next section: a gross loss on the left, a
            // gross profit (including zero) on the right.
            if (profit < 0)
            {
                R = GetNewLeftRow();
                R["LNAME"] = "Gross Loss";
                R["LAMOUNT"] = Math.Abs(profit);
                LeftTotal += Math.Abs(profit);
            }
            else
            {
                R = GetNewRightRow();
                R["RNAME"] = "Gross Profit";
                R["RAMOUNT"] = profit;
                RightTotal += profit;
            }
            // LeftParent and RightParent are both zero here, so this selects the same top-level
            // groups as the trading pass, now filtered to TRADING "N".
            foreach (DataRow G in Params.Groups.Rows)
            {
                if ((int)G["PARENT"] == LeftParent && ((string)G["REPORTSIDE"]) == "E")
                {
                    ExpandSide(G, "L", "D", "N");
                }
            }
            foreach (DataRow G in Params.Groups.Rows)
            {
                if ((int)G["PARENT"] == RightParent && ((string)G["REPORTSIDE"]) == "I")
                {
                    ExpandSide(G, "R", "C", "N");
                }
            }
            // The period result now includes the carried gross result, and the appropriations
            // below use it in the same way as BuildPandL.
            profit = RightTotal - LeftTotal;
            R = GetNewRow();
            if (profit >= 0)
            {
                R["LNAME"] = "Profit for the Period";
                R["LAMOUNT"] = profit;
                LeftTotal += profit;
            }
            else
            {
                R["RNAME"] = "Loss for the Period";
                R["RAMOUNT"] = Math.Abs(profit);
                RightTotal += Math.Abs(profit);
            }
            R = GetNewRow();
            R["LNAME"] = "T O T A L";
            R["LAMOUNT"] = LeftTotal;
            R["RNAME"] = "T O T A L";
            R["RAMOUNT"] = RightTotal;
            R["HIGHLIGHT"] = "Y";

            // From here on the code is the same as the appropriations section in BuildPandL.
            LeftTotal = 0.00M;
            RightTotal = 0.00M;
            R = GetNewRow();
            R = GetNewRow();
            R["LNAME"] = "A P P R O P R I A T I O N S";
            R["RNAME"] = "A P P R O P R I A T I O N S";
            R["HIGHLIGHT"] = "Y";
            LeftRow = T.Rows.Count;
            RightRow = LeftRow;
            decimal open = 0.00M;
            foreach (DataRow A in Params.Accounts.Rows)
            {
                if ((string)A["TYPE"] == "A")
                {
                    open = (decimal)A["OPENING"];
                    break;
                }
            }
            if (open > 0.00M)
            {
                R = GetNewLeftRow();
                R["LNAME"] = "Opening Balance";
                R["LAMOUNT"] = open;
                LeftTotal += open;
            }
            else
            {
                R = GetNewRightRow();
                R["RNAME"] = "Opening Balance";
                R["RAMOUNT"] = Math.Abs(open);
                RightTotal += Math.Abs(open);
            }
            if (profit < 0)
            {
                R = GetNewLeftRow();
                R["LNAME"] = "Loss for the Period";
                R["LAMOUNT"] = Math.Abs(profit);
                LeftTotal += Math.Abs(profit);
            }
            else
            {
                R = GetNewRightRow();
                R["RNAME"] = "Profit for the Period";
                R["RAMOUNT"] = profit;
                RightTotal += profit;
            }
            foreach (DataRow A in Params.Adjustments.Rows)
            {
                decimal Credit = (decimal)A["CREDIT"];
                if (Credit > 0.00M)
                {
                    R = GetNewLeftRow();
                    R["LNAME"] = A["NAME"];
                    R["LAMOUNT"] = Credit;
                    LeftTotal += Credit;
                }
            }
            foreach (DataRow A in Params.Adjustments.Rows)
            {
                decimal Debit = (decimal)A["DEBIT"];
                if (Debit > 0.00M)
                {
                    R = GetNewRightRow();
                    R["RNAME"] = A["NAME"];
                    R["RAMOUNT"] = Debit;
                    RightTotal += Debit;
                }
            }
            profit = RightTotal - LeftTotal;
            R = GetNewRow();
            if (profit >= 0)
            {
                R["LNAME"] = "Profit Carried to Balance Sheet";
                R["LAMOUNT"] = profit;
                LeftTotal += profit;
            }
            else
            {
                R["RNAME"] = "Loss Carried to Balance Sheet";
                R["RAMOUNT"] = Math.Abs(profit);
                RightTotal += Math.Abs(profit);
            }
            R = GetNewRow();
            R["LNAME"] = "T O T A L";
            R["LAMOUNT"] = LeftTotal;
            R["RNAME"] = "T O T A L";
            R["RAMOUNT"] = RightTotal;
            R["HIGHLIGHT"] = "Y";
        }

        /// <summary>Define the data grid</summary>
        public void StartGrid()
        {
            //First column
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, BasicPandLGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "E X P E N D I T U R E";
            Column.Footer = "";
            Column.FieldName = "LNAME";
            Column.Width = 420;
            BasicPandLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, BasicPandLGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Details";
            Column.Footer = "";
            Column.FieldName = "LDETAIL";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            // Group and account figures in the Details column use the entity color, while RowColor
            // overrides it with red for negative values.
            Column.DGridColumnProperties = new DGridCellProperties();
            Column.DGridColumnProperties.Foreground = AllColors.EntityNameColor;
            BasicPandLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, BasicPandLGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.Footer = "";
            Column.FieldName = "LAMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BasicPandLGrid.Columns.Add(Column);
            //Second Column
            Column = new DGridColumn(DGridColumnType.TextBox, BasicPandLGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "I N C O M E";
            Column.Footer = "";
            Column.FieldName = "RNAME";
            Column.Width = 420;
            BasicPandLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, BasicPandLGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Details";
            Column.Footer = "";
            Column.FieldName = "RDETAIL";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.DGridColumnProperties = new DGridCellProperties();
            Column.DGridColumnProperties.Foreground = AllColors.EntityNameColor;
            BasicPandLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, BasicPandLGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.Footer = "";
            Column.FieldName = "RAMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BasicPandLGrid.Columns.Add(Column);
            // These properties are set on the grid for rows that IsHighlighted selects, which
            // marks total and heading rows.
            DGridCellProperties P = new DGridCellProperties();
            P.IsBold = true;
            BasicPandLGrid.DGridRowProperties = P;
            // The grid is given the table instance T, so refills in DrawReport only need ResetGrid
            // and not a new binding.
            BasicPandLGrid.BrowseData = new BrowseTable(BasicPandLGrid, T);
            BasicPandLGrid.GetRowColor = RowColor;
            BasicPandLGrid.ProcessKey = ProcessKey;
            BasicPandLGrid.DGridIsDesiredRow = IsHighlighted;
            BasicPandLGrid.Start();
            // Once Start has set up the grid, its maximum width becomes its minimum width, so the
            // grid cannot be made narrower than it.
            BasicPandLGrid.MinWidth = BasicPandLGrid.MaximumWidth;
        }

        /// <summary>Check whether this row should be full bold</summary>
        public bool IsHighlighted(object o)
        {
            // Receives the bound DataRow as an object; every row has HIGHLIGHT set by GetNewRow,
            // so the string cast does not hit a null.
            if ((string)(((DataRow)o)["HIGHLIGHT"]) == "Y")
            {
                return true;
            }
            return false;
        }

        /// <summary>Determine the colour and style of a cell</summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            DataRow R = (DataRow)o;
            // The shared object keeps state between calls, so italic is reset every time;
            // Foreground is set again in every branch that returns it.
            GridRowColor.IsItalic = false;
            // Account rows (non-zero account id) show their name in italic with the entity color;
            // group and summary rows keep the default style.
            if (column.FieldName == "LNAME" && R["LACCOUNT"] != DBNull.Value && (int)R["LACCOUNT"] > 0)
            {
                GridRowColor.IsItalic = true;
                GridRowColor.Foreground = AllColors.EntityNameColor;
                return GridRowColor;
            }
            if (column.FieldName == "RNAME" && R["RACCOUNT"] != DBNull.Value && (int)R["RACCOUNT"] > 0)
            {
                GridRowColor.IsItalic = true;
                GridRowColor.Foreground = AllColors.EntityNameColor;
                return GridRowColor;
            }
            // Negative figures in any Details or Amount column are shown in red.
            if (column.FieldName == "LDETAIL" && R["LDETAIL"] != DBNull.Value && (decimal)R["LDETAIL"] < 0.00M)
            {
                GridRowColor.Foreground = System.Windows.Media.Brushes.Red;
                return GridRowColor;
            }
            if (column.FieldName == "LAMOUNT" && R["LAMOUNT"] != DBNull.Value && (decimal)R["LAMOUNT"] < 0.00M)
            {
                GridRowColor.Foreground = System.Windows.Media.Brushes.Red;
                return GridRowColor;
            }
            if (column.FieldName == "RDETAIL" && R["RDETAIL"] != DBNull.Value && (decimal)R["RDETAIL"] < 0.00M)
            {
                GridRowColor.Foreground = System.Windows.Media.Brushes.Red;
                return GridRowColor;
            }
            if (column.FieldName == "RAMOUNT" && R["RAMOUNT"] != DBNull.Value && (decimal)R["RAMOUNT"] < 0.00M)
            {
                GridRowColor.Foreground = System.Windows.Media.Brushes.Red;
                return GridRowColor;
            }
            // Null lets the grid use its default style for this cell.
            return null;
        }

        /// <summary>A key has been pressed on a row of the grid</summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Done = false;
            // Only Enter is handled; it returns true, even when nothing opens, and every other key
            // returns false for the grid to handle.
            if (Key == Key.Enter)
            {
                if (BasicPandLGrid.HasRows())
                {
                    DGridColumn clm = BasicPandLGrid.GetCurrentCell().Column;
                    DataRow dr = BasicPandLGrid.GetCurrentDataRow();
                    // The L or R prefix of the current column's field name picks the side, so
                    // clicking any of a side's three columns opens that side's item.
                    if (clm.FieldName.Substring(0, 1) == "L")
                    {                           
                        if (dr["LFINGROUP"] != DBNull.Value && (int)dr["LFINGROUP"] > 0)
                        {
                            // Names are trimmed to drop the indent that GetPrefix added.
                            Schedule((int)dr["LFINGROUP"], ((string)dr["LNAME"]).Trim());
                        }
                        // Accounts of type "A" or "I" open no ledger; "AI".IndexOf returns 0 or 1
                        // for those and -1 for, say, "E". Group and summary rows have account 0,
                        // so their empty type is never read.
                        if (dr["LACCOUNT"] != DBNull.Value && (int)dr["LACCOUNT"] > 0 && "AI".IndexOf((string)dr["LACCOUNTTYPE"]) < 0)
                        {
                            Transactions((int)dr["LACCOUNT"], ((string)dr["LNAME"]).Trim());
                        }
                    }
                    else
                    {
                        if (dr["RFINGROUP"] != DBNull.Value && (int)dr["RFINGROUP"] > 0)
                        {
                            Schedule((int)dr["RFINGROUP"], ((string)dr["RNAME"]).Trim());
                        }
                        if (dr["RACCOUNT"] != DBNull.Value && (int)dr["RACCOUNT"] > 0 && "AI".IndexOf((string)dr["RACCOUNTTYPE"]) < 0)
                        {
                            Transactions((int)dr["RACCOUNT"], ((string)dr["RNAME"]).Trim());
                        }
                    }
                }
                // Enter is reported as handled even with no rows or nothing to open.
                Done = true;
            }
            return Done;
        }

        /// <summary>Display a Schedule document for a row</summary>
        private void Schedule(int Group, string GroupName)
        {
            try
            {
                // The shared Params object is changed here and passed to the schedule, so the
                // chosen group stays set in Params after the dialog closes.
                Params.AccountGroup = Group;
                Params.AccountGroupName = GroupName;

                // ShowDialog blocks until the schedule closes, then the focus goes back to the
                // grid.
                Schedule Sch = new Schedule();
                Sch.Params = Params;
                Sch.Owner = this;
                Sch.ShowDialog();
            }
            catch (Exception e)
            {
                ExceptionMessage.ShowError(e, this.Title);
            }
            PushFocus();
        }

        /// <summary>Display a Ledger document for an account transactions for a specified period</summary>
        private void Transactions(int Account, string AccountName)
        {
            try
            {
                LedgerParams LParams = new LedgerParams();
                LParams.Ledger = false;
                LParams.Editable = false;
                LParams.Account = Account;
                LParams.AccountName = AccountName;
                // The ledger is read-only and covers the period from Params.StartDate to the
                // report date.
                LParams.Start = Params.StartDate;
                LParams.End = Params.Date;
                Ledger L = new Ledger();
                L.Params = LParams;
                L.Owner = this;
                L.ShowDialog();
            }
            catch (Exception e)
            {
                ExceptionMessage.ShowError(e, this.Title);
            }
            PushFocus();
        }

        /// <summary>Redraw the report</summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Blocks a rebuild before Window_Loaded has finished, when the table or grid may not
            // exist yet.
            if (Started)
            {
                DrawReport();
            }
        }

        /// <summary>Redraw the report</summary>
        public void DrawReport()
        {
            if (Started)
            {
                // The Statement box picks the trading layout; otherwise the plain statement is
                // rebuilt.
                if (Statement.IsChecked == true)
                {
                    BuildTradingPandL();
                }
                else
                {
                    BuildPandL();
                }
                // T was refilled in place, so the grid only needs resetting to show the new rows.
                BasicPandLGrid.ResetGrid();
            }
            PushFocus();
        }
    }
}

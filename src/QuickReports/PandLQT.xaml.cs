/*
 * Builds a two-sided profit and loss statement (expenditure on the left, income on the right, then
 * an appropriations section) into one DataTable and shows it in a grid. FS must be assigned before
 * the window loads; Window_Loaded then runs BuildTable, BuildPandL and StartGrid in that order.
 * Group hierarchy comes from Finalisation.Groups through PARENT/ID links, while amounts come from
 * the matching ID rows in FS.Groups. Each side has its own row counter and running total, so left
 * and right entries share table rows by position only, not by meaning.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
namespace Dorleno.QuickReports
{
    public partial class PandLQT: Window
    {
        /// <summary>
        /// Each row carries one left entry (L columns) and one right entry (R columns); HIGHLIGHT
        /// holds "Y" for total and heading rows and "N" otherwise.
        /// </summary>
        DataTable T;
        /// <summary>
        /// Window_Loaded reads FS straight away, so if it is still null the exception is caught
        /// there and shown as an error.
        /// </summary>
        public FinancialStatement FS = null;   
        private DGridRowColor GridRowColor;
        /// <summary>
        /// The number of table rows already used by each side, so the next entry for that side goes
        /// into row LeftRow or RightRow after incrementing.
        /// </summary>
        private int LeftRow;
        private int RightRow;
        /// <summary>
        /// Running side totals; the amount columns of level-0 groups add to them, while nested
        /// detail amounts do not.
        /// </summary>
        private decimal LeftTotal;
        private decimal RightTotal;
        public PandLQT()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The six visible fields are registered as the columns this shared row-colour
                // object applies to.
                GridRowColor = new DGridRowColor();
                GridRowColor.Targets.Add("LNAME");
                GridRowColor.Targets.Add("LDETAIL");
                GridRowColor.Targets.Add("LAMOUNT");
                GridRowColor.Targets.Add("RNAME");
                GridRowColor.Targets.Add("RDETAIL");
                GridRowColor.Targets.Add("RAMOUNT");
                From.OriginalDate = FS.From;
                To.OriginalDate = FS.To;
                WinExtension.SetTableSubCaption(this, $"for the period {FS.From.ToLongDateString()} to {FS.To.ToLongDateString()}");
                // The order is required: BuildPandL writes into the table BuildTable creates, and
                // StartGrid binds that filled table to the grid.
                BuildTable();
                BuildPandL();
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            // Focus is pushed to the grid even when building the report failed.
            PushFocus();
        }
        private void PushFocus()
        {
            QPTGrid.Focus();
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        //=======================================

        public void BuildTable()
        {
            T = new DataTable();
            DataColumn c;
            // LHS LEFT COMPONENT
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
            // RHS RIGHT COMPONENT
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
            c = new DataColumn("HIGHLIGHT", typeof(string));
            T.Columns.Add(c);
        }
        /// <summary>
        /// The new row is added to T at once, so T.Rows.Count stays in step with the side counters;
        /// HIGHLIGHT gets "N" because IsHighlighted casts it to string.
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
        }
        /// <summary>
        /// Indents by five spaces per level, e.g. level 2 gives ten spaces before the group name.
        /// </summary>
        public string GetPrefix(int Level)
        {
            if (Level == 0)
            {
                return "";
            }
            else
            {
                return new string(' ', Level * 5);
            }
        }
        public void BuildPandL()
        {
            // LEFT AND RHS WILL BE BUILT JOINTLY
            LeftTotal = 0;
            // All counters and totals start from zero so the report can be rebuilt on the same
            // table.
            RightTotal = 0;
            LeftRow = 0;
            RightRow = 0;
            DataRow R = null;
            T.Rows.Clear();
            // OPENING STOCK IS PLACED ON THE LEFT SIDE ON TOP
            R = GetNewLeftRow();
            R["LNAME"] = "Opening Stock";
            R["LAMOUNT"] = FS.OpeningStock;
            LeftTotal += FS.OpeningStock;
            // NOW PROCESS THE SIDES
            foreach (DataRow G in Finalisation.Groups.Rows)
            {
                if ((int)G["PARENT"] == 0 && (string)G["REPORTSIDE"] == "E")
                {
                    ExpandSide(G, "L", "D");
                    break;
                }
            }
            foreach (DataRow G in Finalisation.Groups.Rows)
            {
                if ((int)G["PARENT"] == 0 && (string)G["REPORTSIDE"] == "I")
                {
                    ExpandSide(G, "R", "C");
                }
            }
            // CLOSING STOCK IS ON THE RIGHT SIDE BELOW
            R = GetNewRightRow();
            R["RNAME"] = "Closing Stock";
            R["RAMOUNT"] = FS.ClosingStock;
            RightTotal += FS.ClosingStock;
            // Balancing figure, e.g. right 1000 and left 800 give d = 200, a profit placed on the
            // left so both totals become 1000; if d is negative its absolute value is added to the
            // right as a loss.
            decimal d = RightTotal - LeftTotal;
            // This row is appended after both sides without moving LeftRow or RightRow, so it sits
            // below the longer side.
            R = GetNewRow();
            if (d >= 0)
            {
                R["LNAME"] = "Profit for the Period";
                R["LAMOUNT"] = d;
                LeftTotal += d;
            }
            else
            {
                R["RNAME"] = "Loss for the Period";
                R["RAMOUNT"] = Math.Abs(d);
                RightTotal += Math.Abs(d);
            }
            R = GetNewRow();
            R["LNAME"] = "T O T A L";
            R["LAMOUNT"] = LeftTotal;
            R["RNAME"] = "T O T A L";
            R["RAMOUNT"] = RightTotal;
            R["HIGHLIGHT"] = "Y";
            // Totals restart so the appropriations section balances on its own.
            LeftTotal = 0;
            RightTotal = 0;
            // The first new row is left empty as a spacer before the heading row.
            R = GetNewRow();
            R = GetNewRow();
            R["LNAME"] = "A P P R O P R I A T I O N S";
            R["RNAME"] = "A P P R O P R I A T I O N S";
            R["HIGHLIGHT"] = "Y";
            // APPROPRIATIONS
            LeftRow = T.Rows.Count;
            RightRow = LeftRow;
            // A negative opening balance goes on the left as a positive amount; zero or positive
            // goes on the right.
            if (FS.PANDLOpening < 0)
            {
                R = GetNewLeftRow();
                R["LNAME"] = "Opening Balance";
                R["LAMOUNT"] = Math.Abs(FS.PANDLOpening);
                LeftTotal += Math.Abs(FS.PANDLOpening);
            }
            else
            {
                R = GetNewRightRow();
                R["RNAME"] = "Opening Balance";
                R["RAMOUNT"] = FS.PANDLOpening;
                RightTotal += FS.PANDLOpening;
            }
            // d is still the trading result here, so a loss goes to the left and a profit to the
            // right, the opposite sides from the first section.
            if (d < 0)
            {
                R = GetNewLeftRow();
                R["LNAME"] = "Loss for the Period";
                R["LAMOUNT"] = Math.Abs(d);
                LeftTotal += Math.Abs(d);
            }
            else
            {
                R = GetNewRightRow();
                R["RNAME"] = "Profit for the Period";
                R["RAMOUNT"] = d;
                RightTotal += d;
            }
            // Adjustments with a positive CREDIT go left and those with a positive DEBIT go right;
            // an adjustment with both appears on both sides, and zero amounts are skipped.
            foreach (DataRow A in FS.Adjustments.Rows)
            {
                decimal M = (decimal)A["CREDIT"];
                if (M > 0)
                {
                    R = GetNewLeftRow();
                    R["LNAME"] = A["NAME"];
                    R["LAMOUNT"] = M;
                    LeftTotal += M;
                }
            }
            foreach (DataRow A in FS.Adjustments.Rows)
            {
                decimal M = (decimal)A["DEBIT"];
                if (M > 0)
                {
                    R = GetNewRightRow();
                    R["RNAME"] = A["NAME"];
                    R["RAMOUNT"] = M;
                    RightTotal += M;
                }
            }
            // Second balancing figure, worked the same way as in the first section; the difference
            // is carried to the side with the smaller total.
            d = RightTotal - LeftTotal;
            R = GetNewRow();
            if (d >= 0)
            {
                R["LNAME"] = "Profit Carried to Balance Sheet";
                R["LAMOUNT"] = d;
                LeftTotal += d;
            }
            else
            {
                R["RNAME"] = "Loss Carried to Balance Sheet";
                R["RAMOUNT"] = Math.Abs(d);
                RightTotal += Math.Abs(d);
            }
            R = GetNewRow();
            R["LNAME"] = "T O T A L";
            R["LAMOUNT"] = LeftTotal;
            R["RNAME"] = "T O T A L";
            R["RAMOUNT"] = RightTotal;
            R["HIGHLIGHT"] = "Y";
        }
        /// <summary>
        /// Reuses an existing row if the right side has already reached it, otherwise appends one.
        /// E.g. with LeftRow 3 and five rows present, row index 3 is reused; with only three rows,
        /// a new row is appended.
        /// </summary>
        public DataRow GetNewLeftRow()
        {
            DataRow R = null;
            LeftRow++;
            if (T.Rows.Count < LeftRow)
            {
                R = GetNewRow();
            }
            else
            {
                R = T.Rows[LeftRow - 1];
            }
            return R;
        }
        /// <summary>
        /// Mirror of GetNewLeftRow for the right side, driven by RightRow.
        /// </summary>
        public DataRow GetNewRightRow()
        {
            DataRow R = null;
            RightRow++;
            if (T.Rows.Count < RightRow)
            {
                R = GetNewRow();
            }
            else
            {
                R = T.Rows[RightRow - 1];
            }
            return R;
        }
        /// <summary>
        /// Each direct child of the given top-level group is expanded at level 0, in the order
        /// Finalisation.Groups lists them.
        /// </summary>
        public void ExpandSide(DataRow G, string Part, string Side)
        {
            int ID = (int)G["ID"];
            foreach (DataRow F in Finalisation.Groups.Rows)
            {
                if ((int)F["PARENT"] == ID)
                {
                    ExpandGroup(F, Part, Side, 0);
                }
            }
        }
        /// <summary>
        /// Depth-first recursion: the group's own row is written before its children, which follow
        /// at Level + 1 with deeper indentation.
        /// </summary>
        public void ExpandGroup(DataRow G, string Part, string Side, int Level)
        {
            int Id = (int)G["ID"];
            // Only the first FS.Groups row with the same ID is used; if none matches, no row is
            // written for this group but its children are still expanded.
            foreach (DataRow R in FS.Groups.Rows)
            {
                if ((int)R["ID"] == Id)
                {
                    decimal amt = (decimal)R["AMOUNT"];
                    string prefix = GetPrefix(Level);
                    DataRow rw = null;
                    if (Part == "L")
                    {
                        // The side row is claimed only once a matching amount row is found, so
                        // unmatched groups use no table row.
                        rw = GetNewLeftRow();
                    }
                    else
                    {
                        rw = GetNewRightRow();
                    }
                    if (Part == "L")
                    {
                        rw["LFINGROUP"] = G["ID"];
                        rw["LNAME"] = prefix + G["NAME"];
                        // Only level-0 groups contribute to the side total and the amount column;
                        // nested groups show in the detail column, so their amounts are not
                        // counted twice.
                        if (Level == 0)
                        {
                            LeftTotal += amt;
                            rw["LAMOUNT"] = amt;
                        }
                        else
                        {
                            rw["LDETAIL"] = amt;
                        }
                        // Left entries stop here; control reaches the right-side writes below only
                        // when Part is not "L".
                        break;
                    }
                    rw["RFINGROUP"] = G["ID"];
                    rw["RNAME"] = prefix + G["NAME"];
                    if (Level == 0)
                    {
                        RightTotal += amt;
                        rw["RAMOUNT"] = amt;
                    }
                    else
                    {
                        rw["RDETAIL"] = amt;
                    }
                    break;
                }
            }
            // Incremented after the row is written so children are indented one step further than
            // this group.
            Level++;
            foreach (DataRow F in Finalisation.Groups.Rows)
            {
                if ((int)F["PARENT"] == Id)
                {
                    ExpandGroup(F, Part, Side, Level);
                }
            }
        }
        /// <summary>
        /// Builds six columns, three per side, bound by FieldName to the table columns; the detail
        /// columns use a distinct foreground colour.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C = null;
            C = new DGridColumn(DGridColumnType.TextBox, QPTGrid);
            C.DataType = DGridDataType.String;
            C.Header = "E X P E N D I T U R E";
            C.Footer = "";
            C.Width = 420;
            C.FieldName = "LNAME";
            QPTGrid.Columns.Add(C);
            // --------------------------------------
            C = new DGridColumn(DGridColumnType.TextBox, QPTGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Details";
            C.Footer = "";
            C.FieldName = "LDETAIL";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            C.DGridColumnProperties = new DGridCellProperties();
            C.DGridColumnProperties.Foreground = AllColors.EntityNameColor;
            QPTGrid.Columns.Add(C);
            // --------------------------------------
            C = new DGridColumn(DGridColumnType.TextBox, QPTGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.Footer = "";
            C.FieldName = "LAMOUNT";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            QPTGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, QPTGrid);
            C.DataType = DGridDataType.String;
            C.Header = "I N C O M E";
            C.Footer = "";
            C.Width = 420;
            C.FieldName = "RNAME";
            QPTGrid.Columns.Add(C);
            // --------------------------------------
            C = new DGridColumn(DGridColumnType.TextBox, QPTGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Details";
            C.Footer = "";
            C.FieldName = "RDETAIL";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            C.DGridColumnProperties = new DGridCellProperties();
            C.DGridColumnProperties.Foreground = AllColors.EntityNameColor;
            QPTGrid.Columns.Add(C);
            // --------------------------------------
            C = new DGridColumn(DGridColumnType.TextBox, QPTGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.Footer = "";
            C.FieldName = "RAMOUNT";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            QPTGrid.Columns.Add(C);
            // THIS IS NEEDED TO DISPLAY IN BOLD
            DGridCellProperties CP = new DGridCellProperties();
            CP.IsBold = true;
            QPTGrid.DGridRowProperties = CP;
            //---------------------------------------
            QPTGrid.BrowseData = new BrowseTable(QPTGrid, T);
            QPTGrid.GetRowColor = new DGridGetRowColor(RowColor);
            QPTGrid.DGridIsDesiredRow = new DGridIsDesiredRow(IsHighlighted);
            QPTGrid.Start();
            // The grid's minimum width is set from its MaximumWidth after Start.
            QPTGrid.MinWidth = QPTGrid.MaximumWidth;
        }
        /// <summary>
        /// True only for rows whose HIGHLIGHT is "Y", namely the totals and the appropriations
        /// heading.
        /// </summary>
        public bool IsHighlighted(Object o)
        {
            DataRow R = (DataRow)o;
            if ((string)R["HIGHLIGHT"] == "Y")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// One shared GridRowColor object is returned for every cell; IsItalic is reset each call
        /// and each branch sets Foreground before returning, and null leaves the cell at default
        /// styling.
        /// </summary>
        public DGridRowColor RowColor(Object o, DGridColumn column)
        {
            DataRow rw = (DataRow)o;
            GridRowColor.IsItalic = false;
            // A name cell is shown in italics when its row carries an account number above zero.
            if (column.FieldName == "LNAME" && rw["LACCOUNT"] != DBNull.Value && (int)rw["LACCOUNT"] > 0)
            {
                GridRowColor.IsItalic = true;
                GridRowColor.Foreground = AllColors.EntityNameColor;
                return GridRowColor;
            }
            if (column.FieldName == "RNAME" && rw["RACCOUNT"] != DBNull.Value && (int)rw["RACCOUNT"] > 0)
            {
                GridRowColor.IsItalic = true;
                GridRowColor.Foreground = AllColors.EntityNameColor;
                return GridRowColor;
            }
            // Negative amounts in any detail or amount column are shown in red; DBNull cells are
            // skipped before the cast.
            if (column.FieldName == "LDETAIL" && rw["LDETAIL"] != DBNull.Value && (decimal)rw["LDETAIL"] < 0)
            {
                GridRowColor.Foreground = Brushes.Red;
                return GridRowColor;
            }
            if (column.FieldName == "LAMOUNT" && rw["LAMOUNT"] != DBNull.Value && (decimal)rw["LAMOUNT"] < 0)
            {
                GridRowColor.Foreground = Brushes.Red;
                return GridRowColor;
            }
            if (column.FieldName == "RDETAIL" && rw["RDETAIL"] != DBNull.Value && (decimal)rw["RDETAIL"] < 0)
            {
                GridRowColor.Foreground = Brushes.Red;
                return GridRowColor;
            }
            if (column.FieldName == "RAMOUNT" && rw["RAMOUNT"] != DBNull.Value && (decimal)rw["RAMOUNT"] < 0)
            {
                GridRowColor.Foreground = Brushes.Red;
                return GridRowColor;
            }
            return null;
        }
    }
}

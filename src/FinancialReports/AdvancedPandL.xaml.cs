/*
 * Builds a profit and loss statement as rows of the DataTable T and shows it in a grid. BuildPandL
 * clears T and writes the income side, inventory difference and expenditure side from top-level
 * groups, then an appropriation section with the opening balance, period result, adjustments and
 * the amount carried to the balance sheet. ExpandSide and ExpandGroup walk the group tree through
 * PARENT links, and ListAccounts adds account rows when Accounts is checked. The Income and
 * Expenditure fields are running totals shared by these methods. Grid callbacks colour negative
 * figures, italicize account names, bold rows marked "Y", and on Enter open a schedule for a group
 * row or a ledger for an account row.
 */
using Microsoft.Win32;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.FinancialReports
{
    /// <summary>
    /// Interaction logic for AdvancedPandL.xaml
    /// </summary>
    public partial class AdvancedPandL
    {
        /// <summary>
        /// Running totals written by ExpandGroup and BuildPandL; only level-0 group amounts are
        /// added, and BuildPandL zeroes both at its start and again before the appropriation
        /// section.
        /// </summary>
        public decimal Income;
        public decimal Expenditure;
        public FSParams Params;
        /// <summary>
        /// Created once by BuildTable; BuildPandL only clears and refills its rows, and the grid's
        /// BrowseTable keeps this same table, so Refresh_Click needs only ResetGrid.
        /// </summary>
        public DataTable T;
        /// <summary>
        /// One instance is reused by RowColor for every cell, so each call must reset the
        /// properties it changes, as IsItalic is.
        /// </summary>
        public DGridRowColor GridRowColor;
        public bool Started = false;

        public AdvancedPandL()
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
                GridRowColor.Targets.Add("DETAIL");
                GridRowColor.Targets.Add("AMOUNT");
                Date.Date = Params.Date;
                this.SetTableSubCaption("for the period " + Settings.StartDate.Value.ToLongDateString() + " to " + Params.Date.ToLongDateString());
                // T must exist before BuildPandL adds rows, and the grid is started only after the
                // rows are in place.
                BuildTable();
                BuildPandL();
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Set even when loading throws, so Refresh_Click will still try a rebuild afterwards.
            this.Started = true;
            PushFocus();
        }

        private void PushFocus()
        {
            this.AdvancedPandLGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void BuildTable()
        {
            T = new DataTable();
            DataColumn column = new DataColumn("FINGROUP", typeof(int));
            T.Columns.Add(column);
            column = new DataColumn("NAME", typeof(string));
            T.Columns.Add(column);
            column = new DataColumn("ACCOUNT", typeof(int));
            T.Columns.Add(column);
            column = new DataColumn("CODE", typeof(string));
            T.Columns.Add(column);
            column = new DataColumn("ACCOUNTTYPE", typeof(string));
            T.Columns.Add(column);
            column = new DataColumn("DETAIL", typeof(decimal));
            T.Columns.Add(column);
            column = new DataColumn("AMOUNT", typeof(decimal));
            T.Columns.Add(column);
            column = new DataColumn("HIGHLIGHT", typeof(string));
            T.Columns.Add(column);
        }

        /// <summary>
        /// The row is appended to T at once. FINGROUP and ACCOUNT start at 0, so ProcessKey opens
        /// nothing for it, while DETAIL and AMOUNT stay DBNull and show blank. Calls that discard
        /// the result leave blank spacer rows.
        /// </summary>
        public DataRow GetNewRow()
        {
            DataRow row = T.NewRow();
            row["FINGROUP"] = 0;
            row["ACCOUNT"] = 0;
            row["HIGHLIGHT"] = "N";
            T.Rows.Add(row);
            return row;
        }

        /// <summary>
        /// Indentation is five spaces per level, so level 2 gives ten spaces.
        /// </summary>
        public string GetPrefix(int Level)
        {
            if (Level == 0)
                return "";
            else
                return new string(' ', Level * 5);
        }

        public void BuildPandL()
        {
            Income = 0M;
            Expenditure = 0M;
            decimal NetProfitOrLoss;
            DataRow row = null;
            T.Rows.Clear();
            foreach (DataRow G in Params.Groups.Rows)
            {
                // Only top-level groups on the income side qualify; their own names are not
                // written, because ExpandSide lists only their children.
                if (((int)G["PARENT"] == 0) && ((string)G["REPORTSIDE"] == "I"))
                {
                    ExpandSide(G, "C");
                }
            }
            row = GetNewRow();
            row["NAME"] = "T O T A L";
            row["AMOUNT"] = Income;
            row["HIGHLIGHT"] = "Y";
            row = GetNewRow();
            // Opening minus closing stock is added to expenditure. For example, an opening stock
            // of 500 and a closing stock of 800 give -300, which lowers expenditure and shows in
            // red.
            decimal InventoryDifference = Params.OStock - Params.CStock;
            if (InventoryDifference != 0)
            {
                row = GetNewRow();
                row["NAME"] = "Difference in Inventories";
                row["AMOUNT"] = InventoryDifference;
                Expenditure += InventoryDifference;
            }
            foreach (DataRow G in Params.Groups.Rows)
            {
                if (((int)G["PARENT"] == 0) && ((string)G["REPORTSIDE"] == "E"))
                {
                    ExpandSide(G, "D");
                }
            }
            row = GetNewRow();
            row["NAME"] = "T O T A L";
            row["AMOUNT"] = Expenditure;
            row["HIGHLIGHT"] = "Y";
            // This is the result of the first section; the totals are then reused from zero for
            // the appropriation section.
            NetProfitOrLoss = Income - Expenditure;
            Income = 0M;
            Expenditure = 0M;
            row = GetNewRow();
            decimal PreviousYearBalance = 0M;
            // The OPENING of the first account of type "A" is used; if there is none, the value
            // stays 0 and falls into the Profit branch with an amount of 0.
            foreach (DataRow A in Params.Accounts.Rows)
            {
                if ((string)A["TYPE"] == "A")
                {
                    PreviousYearBalance = (decimal)A["OPENING"];
                    break;
                }
            }
            // A positive opening balance is read as a carried loss. OPENING 200 gives a row of
            // -200 and adds 200 to Expenditure, while OPENING -150 gives a Profit row of 150 and
            // adds 150 to Income.
            if (PreviousYearBalance > 0)
            {
                row = GetNewRow();
                row["NAME"] = "Opening Balance (Loss)";
                row["AMOUNT"] = (-1) * PreviousYearBalance;
                Expenditure += PreviousYearBalance;
            }
            else
            {
                row = GetNewRow();
                row["NAME"] = "Opening Balance (Profit)";
                row["AMOUNT"] = Math.Abs(PreviousYearBalance);
                Income += Math.Abs(PreviousYearBalance);
            }
            row = GetNewRow();
            // A result of exactly zero is reported as a profit.
            if (NetProfitOrLoss >= 0)
            {
                row["NAME"] = "Profit for the Period";
                row["AMOUNT"] = NetProfitOrLoss;
                Income += NetProfitOrLoss;
            }
            else
            {
                row["NAME"] = "Loss for the Period";
                // The row keeps the negative figure, while Expenditure receives its magnitude.
                row["AMOUNT"] = NetProfitOrLoss;
                Expenditure += ((-1) * NetProfitOrLoss);
            }
            // Two passes place every debit adjustment, labelled Cr. and added to income, before
            // every credit adjustment, labelled Dr., shown negative and added to expenditure; zero
            // or negative amounts are skipped.
            foreach (DataRow A in Params.Adjustments.Rows)
            {
                decimal Amount = (decimal)A["DEBIT"];
                if (Amount > 0)
                {
                    row = GetNewRow();
                    row["NAME"] = A["NAME"] + " (Cr.)";
                    row["AMOUNT"] = Amount;
                    Income += Amount;
                }
            }
            foreach (DataRow A in Params.Adjustments.Rows)
            {
                decimal Amount = (decimal)A["CREDIT"];
                if (Amount > 0)
                {
                    row = GetNewRow();
                    row["NAME"] = A["NAME"] + " (Dr.)";
                    row["AMOUNT"] = (-1) * Amount;
                    Expenditure += Amount;
                }
            }
            // With a profit of 1000, an adjustment of 50 on the Cr. side and 200 on the Dr. side,
            // the result is 850, which is carried as profit.
            NetProfitOrLoss = Income - Expenditure;
            row = GetNewRow();
            // The first of these two new rows is a blank spacer, and the second one receives the
            // final line.
            row = GetNewRow();
            if (NetProfitOrLoss >= 0)
            {
                row["NAME"] = "Profit Carried to Balance Sheet";
                row["AMOUNT"] = NetProfitOrLoss;
            }
            else
            {
                row["NAME"] = "Loss Carried to Balance Sheet";
                row["AMOUNT"] = NetProfitOrLoss;
            }
            row["HIGHLIGHT"] = "Y";
        }

        /// <summary>
        /// Each direct child of the top-level group is expanded at level 0, so each child's amount
        /// counts toward the side's total.
        /// </summary>
        public void ExpandSide(DataRow G, string Side)
        {
            int Group = (int)G["FINGROUP"];
            foreach (DataRow G1 in Params.Groups.Rows)
            {
                if ((int)G1["PARENT"] == Group)
                {
                    ExpandGroup(G1, Side, 0);
                }
            }
        }

        /// <summary>
        /// The group's row shows its CLOSING, negated on the income side, so a closing of -5000
        /// shows as 5000. At level 0 the figure goes to AMOUNT and the totals; deeper levels go
        /// only to DETAIL and never change the totals.
        /// </summary>
        public void ExpandGroup(DataRow G, string Side, int Level)
        {
            int Group = (int)G["FINGROUP"];
            decimal Amount = (decimal)G["CLOSING"];
            string Prefix = GetPrefix(Level);
            DataRow row = GetNewRow();
            row["FINGROUP"] = G["FINGROUP"];
            row["NAME"] = Prefix + G["NAME"];
            if (Side == "C") Amount = (-1) * Amount;
            if (Level == 0)
            {
                row["AMOUNT"] = Amount;
                if (Side == "C") Income += Amount; else Expenditure += Amount;
            }
            else
            {
                row["DETAIL"] = Amount;
            }
            if ((bool)Accounts.IsChecked)
            {
                // The group's accounts are listed one level deeper, before its subgroups.
                ListAccounts(G, Side, Level + 1);
            }
            // Subgroups use the same indentation as this group's accounts.
            Level++;
            // Each call scans all groups for children, so the recursion ends only if the PARENT
            // links form a tree.
            foreach (DataRow G1 in Params.Groups.Rows)
            {
                if ((int)G1["PARENT"] == Group)
                {
                    ExpandGroup(G1, Side, Level);
                }
            }
        }

        /// <summary>
        /// Accounts are matched by FINGROUP; after the side's sign change, zero balances are
        /// skipped.
        /// </summary>
        public void ListAccounts(DataRow G, string Side, int Level)
        {
            int Group = (int)G["FINGROUP"];
            string Prefix = GetPrefix(Level);
            foreach (DataRow A in Params.Accounts.Rows)
            {
                if ((int)A["FINGROUP"] == Group)
                {
                    decimal Amount = (decimal)A["CLOSING"];
                    if (Side == "C") Amount = (-1) * Amount;
                    if (Amount != 0)
                    {
                        DataRow row = GetNewRow();
                        row["ACCOUNT"] = A["ACCOUNT"];
                        row["CODE"] = A["CODE"];
                        row["NAME"] = Prefix + A["NAME"];
                        // The type is stored so ProcessKey can decide whether a ledger may be
                        // opened for this row.
                        row["ACCOUNTTYPE"] = A["TYPE"];
                        row["DETAIL"] = Amount;
                    }
                }
            }
        }

        public void StartGrid()
        {
            DGridColumn gridColumn = new DGridColumn(DGridColumnType.TextBox, this.AdvancedPandLGrid);
            gridColumn.DataType = DGridDataType.String;
            gridColumn.Header = "Particulars";
            gridColumn.Footer = "";
            gridColumn.FillGrid = true;
            gridColumn.FieldName = "NAME";
            this.AdvancedPandLGrid.Columns.Add(gridColumn);
            gridColumn = new DGridColumn(DGridColumnType.TextBox, this.AdvancedPandLGrid);
            gridColumn.DataType = DGridDataType.Decimal;
            gridColumn.Header = "Details";
            gridColumn.Footer = "";
            gridColumn.FieldName = "DETAIL";
            gridColumn.Width = 108;
            gridColumn.FormatString = Settings.Global.NumberFormat;
            gridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            gridColumn.DGridColumnProperties = new DGridCellProperties();
            gridColumn.DGridColumnProperties.Foreground = AllColors.EntityNameColor;
            this.AdvancedPandLGrid.Columns.Add(gridColumn);
            gridColumn = new DGridColumn(DGridColumnType.TextBox, this.AdvancedPandLGrid);
            gridColumn.DataType = DGridDataType.Decimal;
            gridColumn.Header = "Amount";
            gridColumn.Footer = "";
            gridColumn.FieldName = "AMOUNT";
            gridColumn.Width = 108;
            gridColumn.FormatString = Settings.Global.NumberFormat;
            gridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            this.AdvancedPandLGrid.Columns.Add(gridColumn);
            DGridCellProperties p2 = new DGridCellProperties();
            p2.IsBold = true;
            // IsHighlighted, registered below, selects rows whose HIGHLIGHT is "Y", which
            // BuildPandL sets only on the two totals and the final carried line.
            this.AdvancedPandLGrid.DGridRowProperties = p2;
            this.AdvancedPandLGrid.BrowseData = new BrowseTable(this.AdvancedPandLGrid, this.T);
            this.AdvancedPandLGrid.GetRowColor = new DGridGetRowColor(this.RowColor);
            this.AdvancedPandLGrid.ProcessKey = new DGridProcessKey(this.ProcessKey);
            this.AdvancedPandLGrid.DGridIsDesiredRow = new DGridIsDesiredRow(this.IsHighlighted);
            this.AdvancedPandLGrid.Start();
            this.AdvancedPandLGrid.MinWidth = this.AdvancedPandLGrid.MaximumWidth;
        }

        public bool IsHighlighted(object o)
        {
            DataRow dataRow = (DataRow)o;
            if ((string)dataRow["HIGHLIGHT"] == "Y")
                return true;
            else
                return false;
        }

        /// <summary>
        /// This is called per cell: account names are italic in the entity colour, and negative
        /// DETAIL or AMOUNT values are red. Otherwise it returns null. DBNull is checked before
        /// each cast because spacer and total rows leave cells empty.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            DataRow dataRow = (DataRow)o;

            GridRowColor.IsItalic = false;
            if ((column.FieldName == "NAME") && (dataRow["ACCOUNT"] != DBNull.Value) && ((int)dataRow["ACCOUNT"] > 0))
            {
                GridRowColor.IsItalic = true;
                GridRowColor.Foreground = AllColors.EntityNameColor;
                return GridRowColor;
            }
            else if ((column.FieldName == "DETAIL") && (dataRow["DETAIL"] != DBNull.Value) && ((decimal)dataRow["DETAIL"] < 0))
            {
                GridRowColor.Foreground = Brushes.Red;
                return GridRowColor;
            }
            else if ((column.FieldName == "AMOUNT") && (dataRow["AMOUNT"] != DBNull.Value) && ((decimal)dataRow["AMOUNT"] < 0))
            {
                GridRowColor.Foreground = Brushes.Red;
                return GridRowColor;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Enter returns true even when the row opens nothing, while other keys return false. A row
        /// never has both a positive FINGROUP and a positive ACCOUNT, because group rows keep
        /// ACCOUNT 0 and account rows keep FINGROUP 0.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            DataRow dataRow;
            DGridColumn column;
            bool OK = false;
            if (Key == Key.Enter)
            {
                if (this.AdvancedPandLGrid.HasRows())
                {
                    column = this.AdvancedPandLGrid.GetCurrentCell().Column;
                    dataRow = this.AdvancedPandLGrid.GetCurrentDataRow();
                    if ((dataRow["FINGROUP"] != DBNull.Value) && ((int)dataRow["FINGROUP"] > 0))
                    {
                        Schedule((int)dataRow["FINGROUP"], ((string)dataRow["NAME"]).Trim());
                    }
                    if ((dataRow["ACCOUNT"] != DBNull.Value) && ((int)dataRow["ACCOUNT"] > 0) &&
                        ("AI".IndexOf((string)dataRow["ACCOUNTTYPE"]) < 0))
                    {
                        Transactions((int)dataRow["ACCOUNT"], ((string)dataRow["NAME"]).Trim());
                    }
                }
                OK = true;
            }
            return OK;
        }

        /// <summary>
        /// The group id and name are written onto the shared Params object, which the schedule
        /// window receives, and they stay set there after it closes.
        /// </summary>
        void Schedule(int Group, string GroupName)
        {
            try
            {
                Schedule S = new Schedule();
                S.Params = Params;
                Params.AccountGroup = Group;
                Params.AccountGroupName = GroupName;
                S.Owner = this;
                S.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }

        void Transactions(int Account, string AccountName)
        {
            try
            {
                LedgerParams LP = new LedgerParams();
                LP.Ledger = false;
                LP.Editable = false;
                LP.Account = Account;
                LP.AccountName = AccountName;
                // The ledger covers the statement's range, from Params.StartDate to Params.Date.
                LP.Start = Params.StartDate;
                LP.End = Params.Date;
                Ledger L = new Ledger();
                L.Params = LP;
                L.Owner = this;
                L.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                // The rebuild uses the current state of the Accounts checkbox, so ticking it and
                // refreshing adds or removes the account rows.
                BuildPandL();
                this.AdvancedPandLGrid.ResetGrid();
                PushFocus();
            }
        }
    }
}

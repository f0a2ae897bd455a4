/*
 * Lists each account in one account group whose closing balance is non-zero, with the balance in a
 * Debit or Credit column and the two totals in the footers. On load, BuildTable creates the
 * in-memory table T and BuildAccountsTable fills it from Params.Accounts, adding to Debits and
 * Credits as it goes. StartGrid then binds the grid to T, and SetFooters writes the totals into
 * the columns StartGrid created. The order matters: T must exist before it is filled, and the
 * columns must exist before footers are set. Pressing Enter on an account row opens a read-only
 * ledger for that account; Escape closes the window.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.FinancialReports
{
    // ═════════════════════════════════════════════════════════════════
    //  Schedule — Account Group Balance Report
    // ═════════════════════════════════════════════════════════════════
    public partial class Schedule : Window
    {
        public FSParams Params;
        public decimal Debits;
        public decimal Credits;
        /// <summary>
        /// The report rows: one per account with a non-zero closing balance, shared by the builder
        /// methods and the grid.
        /// </summary>
        public DataTable T;
        public bool Started;

        // ── Constructor & Lifecycle ──────────────────────────────────

        public Schedule()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AccountGroup.Text = Params.AccountGroupName;
                Date.Date = Params.Date;
                BuildTable();
                BuildAccountsTable();
                StartGrid();
                SetFooters();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            // This is set even when loading failed, since it sits outside the try block.
            Started = true;
            PushFocus();
        }

        // ── Navigation ───────────────────────────────────────────────

        private void PushFocus()
        {
            ScheduleGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // ── Data Building ────────────────────────────────────────────

        public void BuildTable()
        {
            T = new DataTable();

            DataColumn NewColumn = new DataColumn("ACCOUNT", System.Type.GetType("System.Int32"));
            T.Columns.Add(NewColumn);

            NewColumn = new DataColumn("ACCOUNTTYPE", System.Type.GetType("System.String"));
            T.Columns.Add(NewColumn);

            NewColumn = new DataColumn("NAME", System.Type.GetType("System.String"));
            T.Columns.Add(NewColumn);

            NewColumn = new DataColumn("CODE", System.Type.GetType("System.String"));
            T.Columns.Add(NewColumn);

            NewColumn = new DataColumn("DEBIT", System.Type.GetType("System.Decimal"));
            T.Columns.Add(NewColumn);

            NewColumn = new DataColumn("CREDIT", System.Type.GetType("System.Decimal"));
            T.Columns.Add(NewColumn);
        }

        public void BuildAccountsTable()
        {
            // Rows and totals are reset first, so a repeated build does not add the same accounts
            // or amounts twice.
            T.Rows.Clear();
            Debits = 0;
            Credits = 0;
            foreach (DataRow R in Params.Accounts.Rows)
            {
                // FINGROUP is cast directly to int, so a DBNull in that column throws instead of
                // being skipped.
                if ((int)R["FINGROUP"] == Params.AccountGroup)
                {
                    AddAccountRow(R);
                }
            }
        }

        public DataRow GetNewRow()
        {
            // The row is added to T as soon as it is created; any field not set afterwards stays
            // DBNull, so a debit row has an empty CREDIT and a credit row an empty DEBIT.
            DataRow NewRow = T.NewRow();
            T.Rows.Add(NewRow);
            return NewRow;
        }

        public void AddAccountRow(DataRow R)
        {
            // A zero closing balance adds no row. A positive balance goes to DEBIT; a negative one
            // is negated into CREDIT. For example, -250 gives CREDIT 250 and adds 250 to Credits.
            decimal CB = (decimal)R["CLOSING"];
            if (CB != 0)
            {
                DataRow NewRow = GetNewRow();
                NewRow["ACCOUNT"] = R["ACCOUNT"];
                NewRow["ACCOUNTTYPE"] = R["TYPE"];
                NewRow["NAME"] = R["NAME"];
                NewRow["CODE"] = R["CODE"];
                if (CB > 0)
                {
                    NewRow["DEBIT"] = CB;
                    Debits += CB;
                }
                else
                {
                    CB = -1 * CB;
                    NewRow["CREDIT"] = CB;
                    Credits += CB;
                }
            }
        }

        // ── Footer & Grid Setup ──────────────────────────────────────

        public void SetFooters(bool IsTree = false)
        {
            ScheduleGrid.GetColumn("DEBIT").Footer = Debits.ToString(Settings.Global.NumberFormat);
            ScheduleGrid.GetColumn("CREDIT").Footer = Credits.ToString(Settings.Global.NumberFormat);
            // The grid is refreshed so the new footer text is shown.
            ScheduleGrid.RefreshGrid();
        }

        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, ScheduleGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.FillGrid = true;
            ScheduleGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, ScheduleGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Code";
            C.Footer = "";
            C.FieldName = "CODE";
            ScheduleGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, ScheduleGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Debit";
            C.Footer = "";
            C.FieldName = "DEBIT";
            C.Width = 108;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            ScheduleGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, ScheduleGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Credit";
            C.Footer = "";
            C.FieldName = "CREDIT";
            C.Width = 108;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            ScheduleGrid.Columns.Add(C);

            // The grid reads rows straight from T, and key presses go to ProcessKey.
            ScheduleGrid.BrowseData = new BrowseTable(ScheduleGrid, T);
            ScheduleGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            ScheduleGrid.Start();
        }

        /// <summary>
        /// Returns true for Enter and Escape, and false for every other key.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            var Handled = false;

            switch (Key)
            {
                case Key.Enter:
                    if (ScheduleGrid.HasRows())
                    {
                        DataRow R = ScheduleGrid.GetCurrentDataRow();
                        // The row needs a positive ACCOUNT, and its ACCOUNTTYPE must not occur
                        // within "AI". IndexOf on a string means "A", "I", "AI" and an empty type
                        // all fail the test and open nothing.
                        if (R["ACCOUNT"] != System.DBNull.Value && (int)R["ACCOUNT"] > 0 && "AI".IndexOf((string)R["ACCOUNTTYPE"]) < 0)
                        {
                            Transactions((int)R["ACCOUNT"], ((string)R["NAME"]).Trim());
                        }
                    }
                    // Enter counts as handled even when no ledger opens.
                    Handled = true;
                    break;
                case Key.Escape:
                    Close();
                    Handled = true;
                    break;
            }

            return Handled;
        }

        // ── Transactions ─────────────────────────────────────────────

        private void Transactions(int Account, string AccountName)
        {
            try
            {
                // The ledger is opened in its non-ledger, non-editable mode, covering the report's
                // start date through the schedule date.
                LedgerParams P = new LedgerParams();
                P.Ledger = false;
                P.Editable = false;
                P.Account = Account;
                P.AccountName = AccountName;
                P.Start = Params.StartDate;
                P.End = Params.Date;
                var Display = new Ledger();
                Display.Params = P;
                Display.Owner = this;
                // ShowDialog keeps this window waiting until the ledger closes; focus then returns
                // to the grid.
                Display.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
        }
    }
}

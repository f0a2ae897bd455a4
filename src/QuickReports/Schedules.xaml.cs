/*
 * Lists the accounts of one group with their nonzero amounts split into Debit and Credit columns.
 * The data comes from the FinancialStatement FS and group ID GID, which the caller must set before
 * the window loads. Window_Loaded chooses between closing balances and period movement, fills T
 * from Finalisation.Accounts and FS.Summary, then binds it to the grid in StartGrid. Ledger_Click
 * opens a ledger view of the selected account over FS's From to To period.
 */
using System.Windows;
using System;
using System.Windows.Controls;
using System.Data;

namespace Dorleno.QuickReports
{
    /// <summary>
    /// Interaction logic for Schedules.xaml
    /// </summary>
    public partial class Schedules : Window
    {
        /// <summary>
        /// Read in Window_Loaded, so a null FS makes loading fail and the error path runs.
        /// </summary>
        public FinancialStatement FS = null;
        /// <summary>
        /// Group ID matched against each account's AGROUP.
        /// </summary>
        public int GID;
        private DataTable T;
        public Schedules()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // When FS.IsBeginAll is set, or the group is a balance-sheet group, the closing
                // balance is used; otherwise the period's debit minus credit is used.
                bool BS = FS.IsBeginAll;
                if (!BS)
                {
                    DataRow R = FS.GetGroupRow(GID);
                    // A missing group row leaves BS false, so period movement is used; only
                    // REPORTSIDE values other than "I" and "E" switch to closing balances.
                    if (R != null && (string)R["REPORTSIDE"] != "I" && (string)R["REPORTSIDE"] != "E")
                        BS = true; 
                }
                T = new DataTable();
                DataColumn C = new DataColumn("ID", typeof(int));
                T.Columns.Add(C);
                C = new DataColumn("NAME", typeof(string));
                T.Columns.Add(C);
                C = new DataColumn("DEBIT", typeof(decimal));
                T.Columns.Add(C);
                C = new DataColumn("CREDIT", typeof(decimal));
                T.Columns.Add(C);
                // Accounts outside GID are skipped. For each remaining account the summary rows
                // are scanned until one with the same ACCOUNT and a nonzero amount turns up, and
                // accounts with no such row get no line.
                foreach (DataRow Row in Finalisation.Accounts.Rows)
                {
                    if ((int)Row["AGROUP"] == GID)
                    {
                        foreach (DataRow R in FS.Summary.Rows)
                        {
                            // Amount is worked out before the account test, so every summary row
                            // needs non-null CLOSING, DEBIT and CREDIT values for the casts to
                            // succeed.
                            decimal Amount = BS ? (decimal)R["CLOSING"] : (decimal)R["DEBIT"] - (decimal)R["CREDIT"];
                            if ((int)R["ACCOUNT"] == (int)Row["ID"] && Amount != 0)
                            {
                                DataRow Rout = T.NewRow();
                                Rout["ID"] = Row["ID"];
                                Rout["NAME"] = Row["NAME"];
                                // Positive amounts go to DEBIT and negative ones to CREDIT as a
                                // magnitude: a closing of -250 gives CREDIT 250 and leaves DEBIT
                                // empty.
                                if (Amount > 0)
                                    Rout["DEBIT"] = Amount;
                                else
                                    Rout["CREDIT"] = Math.Abs(Amount);
                                T.Rows.Add(Rout);
                                break;
                            }
                        }
                    }
                }
                StartGrid();
            }
            catch (Exception Ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, QSCHGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Particulars";
            C.FieldName = "NAME";
            C.FillGrid = true;
            QSCHGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, QSCHGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Debit";
            C.ToolTip = "";
            C.Footer = "";
            C.FieldName = "DEBIT";
            C.Width = 108;
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            QSCHGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, QSCHGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Credit";
            C.ToolTip = "";
            C.Footer = "";
            C.FieldName = "CREDIT";
            C.Width = 108;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            QSCHGrid.Columns.Add(C);
            QSCHGrid.BrowseData = new BrowseTable(QSCHGrid, T);
            QSCHGrid.Start();
        }

        private void OK_Click(object sender, RoutedEventArgs e) => Close();

        public void PushFocus() => QSCHGrid.Focus();

        private void Ledger_Click(object sender, RoutedEventArgs e)
        {
            // With no rows nothing opens and focus just returns to the grid.
            if (QSCHGrid.HasRows())
                try
                {
                    DataRow R = QSCHGrid.GetCurrentDataRow();
                    LedgerQShow LS = new LedgerQShow();
                    LedgerParams LP = new LedgerParams();
                    LP.Account = (int)R["ID"];
                    LP.AccountName = (string)R["NAME"];
                    LP.Ledger = true;
                    LP.DrawReport = true;
                    // Accounts with ID 0 or below open nothing; otherwise the ledger covers
                    // FS.From to FS.To with Ledger and DrawReport set.
                    if (LP.Account > 0)
                    {
                        LP.Start = FS.From;
                        LP.End = FS.To;
                        LS.Params = LP;
                        LS.Owner = this;
                        LS.ShowDialog();
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, "Ledger");
                }
            PushFocus();
        }
    }
}

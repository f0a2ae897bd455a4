/*
 * Lists the accounts of one group with their nonzero figures split into debit and credit columns,
 * and opens a ledger for the selected account. The caller must set FS and GID before showing the
 * window. Window_Loaded reads the begin flag, the group row and the summary rows from FS, matches
 * them against Finalisation.Accounts, fills T and then binds the grid to it. Ledger_Click uses
 * FS.From and FS.To as the ledger period.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.QuickReports
{
    public partial class Schedules : Window
    {
        /// <summary>
        /// Window_Loaded and Ledger_Click both read this field, so it must be assigned before the
        /// window is shown.
        /// </summary>
        public FinancialStatement FS;
        /// <summary>
        /// The group whose accounts are listed; it is compared with each account's AGROUP.
        /// </summary>
        public int GID = 0;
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
                // IsBegin picks each account's figure: the CLOSING column when true, and DEBIT
                // minus CREDIT when false.
                bool IsBegin = FS.IsBeginAll;
                if (!IsBegin)
                {
                    DataRow Row = FS.GetGroupRow(GID);
                    if(Row != null && (string)Row["REPORTSIDE"] != "I" && (string)Row["REPORTSIDE"] != "E") // Not Income / Expense
                    {
                        IsBegin = true;
                    }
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

                // For each account in the group, the first summary row with that account and a
                // nonzero figure produces one row of T. Accounts with no such row are left out.
                // The summary is scanned linearly for every account.
                foreach (DataRow Account in Finalisation.Accounts.Rows)
                {
                    if ((int)Account["AGROUP"] == GID)
                    {
                        foreach (DataRow Closure in FS.Summary.Rows)
                        {
                            decimal TotalAmount = 0;
                            if (IsBegin)
                            {
                                TotalAmount = (decimal)Closure["CLOSING"];
                            }
                            else
                            {
                                TotalAmount = (decimal)Closure["DEBIT"] - (decimal)Closure["CREDIT"];
                            }

                            // The figure is computed before the account test, so a matching row
                            // whose figure is zero is passed over and the scan continues.
                            if ((int)Closure["ACCOUNT"] == (int)Account["ID"] && TotalAmount != 0)
                            {
                                DataRow Add = T.NewRow();
                                Add["ID"] = Account["ID"];
                                Add["NAME"] = Account["NAME"];

                                // The sign picks the column: 250 goes to DEBIT, while -250 goes to
                                // CREDIT as 250. The other column stays DBNull.
                                if(TotalAmount > 0)
                                {
                                    Add["DEBIT"] = TotalAmount;
                                }
                                else
                                {
                                    Add["CREDIT"] = Math.Abs(TotalAmount);
                                }

                                T.Rows.Add(Add);

                                // Ignore the rest

                                break;
                            }
                        }
                    }
                }
                // Columns are added only after T is filled, so if loading throws, StartGrid is
                // skipped.
                StartGrid();
            }
            catch (Exception ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex,Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn GC = new DGridColumn(DGridColumnType.TextBox, QSCHGrid);
            GC.DataType = DGridDataType.String;
            GC.Header = "Particulars";
            GC.FieldName = "NAME";
            GC.FillGrid = true;
            QSCHGrid.Columns.Add(GC);

            GC = new DGridColumn(DGridColumnType.TextBox, QSCHGrid);
            GC.DataType = DGridDataType.Decimal;
            GC.Header = "Debit";
            GC.ToolTip = "";
            GC.Footer = "";
            GC.FieldName = "DEBIT";
            GC.Width = 108;
            GC.FormatString = Settings.Global.NumberFormat;
            GC.CoerceDecimal = Utility.CoerceDecimal;
            GC.HorizontalContentAlignment = HorizontalAlignment.Right;
            QSCHGrid.Columns.Add(GC);

            GC = new DGridColumn(DGridColumnType.TextBox, QSCHGrid);
            GC.DataType = DGridDataType.Decimal;
            GC.Header = "Credit";
            GC.ToolTip = "";
            GC.Footer = "";
            GC.FieldName = "CREDIT";
            GC.Width = 108;
            GC.FormatString = Settings.Global.NumberFormat;
            GC.HorizontalContentAlignment = HorizontalAlignment.Right;
            QSCHGrid.Columns.Add(GC);

            QSCHGrid.BrowseData = new BrowseTable(QSCHGrid, T);
            QSCHGrid.Start();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            QSCHGrid.Focus();
        }

        private void Ledger_Click(object sender, RoutedEventArgs e)
        {
            if (QSCHGrid.HasRows())
            {
                try
                {
                    DataRow DR = QSCHGrid.GetCurrentDataRow();
                    LedgerParams L = new LedgerParams
                    {
                        Account = (int)DR["ID"],
                        AccountName = (string)DR["NAME"],
                        Ledger = true,
                        DrawReport = true
                    };

                    // Rows whose ID is not positive open nothing.
                    if (L.Account > 0)
                    {
                        // The ledger period is the statement's own range taken from FS.
                        L.Start = FS.From;
                        L.End = FS.To;
                        LedgerQShow Ledger = new LedgerQShow
                        {
                            Params = L,
                            Owner = this
                        };
                        Ledger.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Ledger");
                }
            }
            PushFocus();
        }
    }
}

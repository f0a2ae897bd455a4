/*
 * Builds a two-column-pair trial balance, with debits and credits at a previous date on the left
 * and at a chosen current date on the right, into the DataTable T that backs the grid QTBGrid, and
 * prints it. A refresh loads both periods through TwoYears, then DrawReport fills T with one row
 * per account, one row per group, or grouped schedules, and adds the running totals LDT, LCT, RDT
 * and RCT. Printing first measures the page by drawing the header and footer into a throwaway
 * visual, which sets the column positions, BodyBegin, BodyEnd, RowHeight, RowsPerPage and Pages.
 * GetPage then draws one page per call, counting pages itself through the shared PageNumber and DC
 * fields. PageNumber is reset before output, so pages must be requested in order.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Controls;
using System.Printing;
using Dorleno.Printing;
using Microsoft.Win32;
using System.IO;

namespace Dorleno.QuickReports
{
    public partial class TrialQBalance : Window
    {
        /// <summary>
        /// Rows shown in the grid and printed page by page; its columns are created once in
        /// BuildTable and its rows are rebuilt on every draw.
        /// </summary>
        private DataTable       T;
        private TwoYears        Years;
        /// <summary>
        /// Running totals: L is the previous-date pair and R is the current-date pair, each split
        /// into debit and credit. DrawReport zeroes them, WriteAmount adds to them, and they feed
        /// the grid footers and the totals row on the last printed page.
        /// </summary>
        private decimal         LDT, LCT, RDT, RCT;

        /// <summary>
        /// Print layout in WPF units (1/96 inch). GetWidths fills the margins and column positions,
        /// and the header and footer measurement pass in PrintAsync fills BodyBegin, BodyEnd and
        /// RowHeight.
        /// </summary>
        private double          LeftMargin, RightMargin,
                                AmountWidth, PartWidth,
                                LDebitLeft, LCreditLeft, PartLeft,
                                RDebitLeft, RCreditLeft,
                                BodyBegin, BodyEnd, RowHeight;

        /// <summary>
        /// PageNumber is advanced by GetPage; RowsPerPage and Pages are computed in PrintAsync from
        /// the measured body height.
        /// </summary>
        private int             PageNumber, RowsPerPage, Pages;
        /// <summary>
        /// Printable area, used to right-align the page number and to end the horizontal rules at
        /// the right margin.
        /// </summary>
        private Size            PageSize = new Size(0.0, 0.0);

        /// <summary>
        /// Header texts for the printout; Caption and ReportDate are set at the end of DrawReport.
        /// </summary>
        public string           CompanyName, CompanyAddress, Caption,
                                ReportDate;
        /// <summary>
        /// Target for all drawing helpers; GetPage replaces it with each page's context before
        /// drawing.
        /// </summary>
        public DrawingContext   DC;

        public TrialQBalance()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// The table must exist before StartGrid, because the grid's BrowseTable is bound to T
        /// there.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CompanyName = Settings.Global.CompanyName;
                CompanyAddress = Settings.Global.CompanyAddress;

                BuildTable();

                StartGrid();
            }
            catch (Exception Except)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Except, this.Title);
            }
        }

        /// <summary>
        /// Returns keyboard focus to the grid after dialogs, redraws and prints.
        /// </summary>
        public void PushFocus()
        //-------------------------
        {
            QTBGrid.Focus();
        }

        /// <summary>
        /// Disables the whole window and shows the wait message; every caller pairs it with
        /// StopWait in a finally block, so the window is re-enabled even on failure.
        /// </summary>
        public void StartWait()
        //---------------------
        {
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        /// <summary>
        /// On any answer other than Yes the window stays open and focus goes back to the grid.
        /// </summary>
        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit\n" + this.Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                this.Close();
                return;
            }
            PushFocus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        /// <summary>
        /// LDEBIT/LCREDIT hold previous-date amounts and RDEBIT/RCREDIT hold current-date amounts.
        /// BOLD "Y" marks heading and total rows for highlight and bold print, and MARK "Y" records
        /// that a nonzero amount was written, so DrawReport can drop untouched rows. ID holds the
        /// account or group ID, or 0 for rows with none.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();

            DataColumn C;

            C = new DataColumn("ID", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("LDEBIT", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("LCREDIT", typeof(decimal));
            T.Columns.Add(C);
            
            C = new DataColumn("NAME", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("RDEBIT", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("RCREDIT", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("BOLD", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("MARK", typeof(string));
            T.Columns.Add(C);
        }

        /// <summary>
        /// The row is added to T at once, so callers fill it after it is already in the table.
        /// Amount cells stay DBNull until WriteAmount or DrawSchedule sets them, which keeps blank
        /// cells empty in the grid and the printout.
        /// </summary>
        public DataRow GetNewRow()
        {
            DataRow R = T.NewRow();

            R["ID"] = 0;
            R["BOLD"] = "N";
            R["MARK"] = "N";

            T.Rows.Add(R);

            return R;
        }

        /// <summary>
        /// Five visible columns mirror the table's amount and name fields; ID, BOLD and MARK are
        /// not shown. The Particulars column fills the remaining width, and the amount headers and
        /// footers set here are replaced with dates and totals on each refresh.
        /// </summary>
        public void StartGrid()
        //---------------------
        {
            QTBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, QTBGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Debit",
                ToolTip = "",
                Footer = "",

                FieldName = "LDEBIT",
                Width = 108,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            });
            QTBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, QTBGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Credit",
                Footer = "",

                FieldName = "LCREDIT",
                Width = 108,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            });
            QTBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, QTBGrid)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "T O T A L",

                FieldName = "NAME",
                FillGrid = true,
            });
            QTBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, QTBGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Debit",
                ToolTip = "",
                Footer = "",

                FieldName = "RDEBIT",
                Width = 108,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            });
            QTBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, QTBGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Credit",
                Footer = "",

                FieldName = "RCREDIT",
                Width = 108,
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            });

            QTBGrid.BrowseData = new BrowseTable(QTBGrid, T);
            DGridCellProperties C = new DGridCellProperties()
            {
                Foreground = AllColors.GeneralHighlight,
            };
            // Rows for which IsHighlighted returns true take this foreground colour.
            QTBGrid.DGridRowProperties = C;
            QTBGrid.DGridIsDesiredRow = IsHighlighted;
            QTBGrid.Start();
        }

        /// <summary>
        /// The grid passes a row of T; BOLD is always "Y" or "N" because GetNewRow sets it.
        /// </summary>
        public bool IsHighlighted(object o)
        {
            if ((string)((DataRow)o)["BOLD"] == "Y")
                return true;

            return false;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The task is not awaited; DrawReportAsync reports its own errors and manages the wait
            // state.
            DrawReportAsync();
        }

        /// <summary>
        /// Linear scan that returns the first row with a matching ID, or null. DrawReport calls it
        /// once per account, so that pass grows with accounts times rows.
        /// </summary>
        private DataRow GetID(int ID)
        //---------------------------
        {
            foreach(DataRow R in T.Rows)
            {
                if (R["ID"] != DBNull.Value)
                {
                    if ((int)R["ID"] == ID)
                        return R;
                }
            }

            return null;
        }

        /// <summary>
        /// Clears the table and resets headers and footers before the load, so a failed load leaves
        /// an empty grid with zero footers rather than stale figures. The date headers are set from
        /// TwoYears before its data is loaded.
        /// </summary>
        public async Task<bool> DrawReportAsync()
        //---------------------------------------
        {
            bool Done = false;

            Status.Text = "";

            StartWait();

            try
            {
                T.Rows.Clear();

                Years = new TwoYears(Date.Date.Value.GetJustDate());

                QTBGrid.GetColumn("LDEBIT").Header = Years.PreviousDate.ToString(Settings.Global.DateFormatString) + "  Dr";
                QTBGrid.GetColumn("LCREDIT").Header = Years.PreviousDate.ToString(Settings.Global.DateFormatString) + "  Cr";
                QTBGrid.GetColumn("RDEBIT").Header = Years.CurrentDate.ToString(Settings.Global.DateFormatString) + "  Dr";
                QTBGrid.GetColumn("RCREDIT").Header = Years.CurrentDate.ToString(Settings.Global.DateFormatString) + "  Cr";

                QTBGrid.GetColumn("LDEBIT").Footer = 0.ToString(Settings.Global.NumberFormat);
                QTBGrid.GetColumn("LCREDIT").Footer = 0.ToString(Settings.Global.NumberFormat);
                QTBGrid.GetColumn("RDEBIT").Footer = 0.ToString(Settings.Global.NumberFormat);
                QTBGrid.GetColumn("RCREDIT").Footer = 0.ToString(Settings.Global.NumberFormat);

                // DrawReport runs only after both periods have loaded successfully; otherwise T
                // stays empty.
                Done = await Years.DrawReportAsync();
                
                if (Done)
                {
                    DrawReport();
                    Status.Text = Utility.GetUpdatedTime();
                }
            }
            catch (Exception Except)
            {
                Done = false;
                ExceptionMessage.ShowError(Except, this.Title);
            }
            finally
            {
                StopWait();

                // Options, Ledger and Print stay disabled until a load succeeds; Option_Selected
                // checks this to avoid drawing before Years holds data. After a successful load
                // DrawReport has already set Ledger by the chosen option.
                Options.IsEnabled = Done;
                if (!Done)
                    LedgerButton.IsEnabled = false;
                PrintButton.IsEnabled = Done;
            }

            PushFocus();

            return Done;
        }

        /// <summary>
        /// Rebuilds T from the statements already loaded in Years without reloading them, which is
        /// why option changes can call it directly. The current statement always has its
        /// adjustments reversed, while the previous one is reversed only when a previous year
        /// exists.
        /// </summary>
        public void DrawReport()
        //---------------------
        {
            DataRow AG, D;

            T.Rows.Clear();
            LDT = 0;
            LCT = 0;
            RDT = 0;
            RCT = 0;

            FinancialStatement LFS = Years.PreviousFS;
            if (Years.PreviousYear != null)
                LFS.ReverseAdjustments();

            FinancialStatement RFS = Years.CurrentFS;
            RFS.ReverseAdjustments();

            // Unless schedules are chosen, the rows are seeded from the current statement, one per
            // account when LA is checked and otherwise one per group. Amounts are then summed into
            // them, current year first and previous year second.
            if (LS.IsChecked == false)
            {
                if (LA.IsChecked == true)
                {
                    foreach (DataRow A in RFS.Accounts.Rows)
                    {
                        D = GetNewRow();
                        D["ID"] = A["ID"];
                        D["NAME"] = A["NAME"];
                    }
                }
                else
                {
                    foreach (DataRow G in RFS.Groups.Rows)
                    {
                        D = GetNewRow();
                        D["ID"] = G["ID"];
                        D["NAME"] = G["NAME"];
                   }


                }

                // In group mode every account of a group adds into the same row. For example, two
                // accounts in one group at 300 and -100 give RDEBIT 300 and RCREDIT 100; the two
                // are not netted.
                foreach (DataRow A in RFS.Accounts.Rows)
                {
                    AG = RFS.GetGroupRow((int)A["AGROUP"]);

                    D = GetID(LA.IsChecked == true ? (int)A["ID"] : (int)AG["ID"]);
                    if (D != null)
                        PutAmounts(RFS, A, D, "R");
                    else
                        throw new DorlenoException("Account or Group is missing !");
                }

                if (Years.PreviousYear != null)
                { 
                    foreach (DataRow A in LFS.Accounts.Rows)
                    {
                        AG = LFS.GetGroupRow((int)A["AGROUP"]);

                        // A previous-year account or group with no row seeded from the current
                        // statement aborts the whole draw with an exception.
                        D = GetID(LA.IsChecked == true ? (int)A["ID"] : (int)AG["ID"]);

                        if (D != null)
                            PutAmounts(LFS, A, D, "L");
                        else
                            throw new DorlenoException("Account or Group is missing !");
                    }

                }

                // Walks backwards so RemoveAt does not shift rows that are still to be checked;
                // this drops every account or group whose amounts were all zero.
                for (int I = T.Rows.Count - 1; I >= 0; I--)
                {
                    if ((string)T.Rows[I]["MARK"] == "N")
                        T.Rows.RemoveAt(I);
                }
            }
            else
            {
                DrawSchedule(LFS, RFS);
            }

            // The footers show the field totals, which in schedule mode are still accumulated by
            // WriteAmount across all groups.
            QTBGrid.GetColumn("LDEBIT").Footer = LDT.ToString(Settings.Global.NumberFormat);
            QTBGrid.GetColumn("LCREDIT").Footer = LCT.ToString(Settings.Global.NumberFormat);
            QTBGrid.GetColumn("RDEBIT").Footer = RDT.ToString(Settings.Global.NumberFormat);
            QTBGrid.GetColumn("RCREDIT").Footer = RCT.ToString(Settings.Global.NumberFormat);

            QTBGrid.Reset();

            // The ledger is opened by account ID, so it is disabled while LG is checked.
            LedgerButton.IsEnabled = !(bool)LG.IsChecked;

            ReportDate = "Date : " + Years.CurrentDate.ToLongDateString();
            Caption = LS.IsChecked == true ? "Schedules" : "Trial Balance";

            PushFocus();
        }

        /// <summary>
        /// Returns a signed amount, where positive means debit and negative means credit. Income
        /// and expenditure accounts use the period movement: a summary with DEBIT 500 and CREDIT
        /// 200 gives 300, a debit. Other accounts use their CLOSING balance.
        /// </summary>
        public decimal GetAmount(FinancialStatement FS, DataRow A)
        //--------------------------------------------------------
        {
            decimal Amount = 0;

            DataRow S = FS.GetSummaryRow((int)A["ID"]);
            DataRow G = FS.GetGroupRow((int)A["AGROUP"]);

            ReportSide Side = FS.GetReportSide(G);

            if (FS.IsPANDLRow(A) == false && FS.IsInventoryRow(A) == false)
            {
                if (Side == ReportSide.Income || Side == ReportSide.Expenditure)
                    Amount = (decimal)S["DEBIT"] - (decimal)S["CREDIT"];
                else
                    Amount = (decimal)S["CLOSING"];
            }
            else
            {
                if (FS.IsInventoryRow(A))
                    Amount = FS.OpeningStock;
                if (FS.IsPANDLRow(A))
                    Amount = -1 * FS.PANDLOpening;
            }

            return Amount;
        }

        /// <summary>
        /// Zero amounts are skipped, so the row's MARK stays "N" unless another account has written
        /// to it.
        /// </summary>
        public void PutAmounts(FinancialStatement FS, DataRow A, DataRow D, string Side)
        //------------------------------------------------------------------------------
        {
            decimal Amount = GetAmount(FS, A);
            if (Amount != 0.0m)
                WriteAmount(Amount, D, Side);
        }

        /// <summary>
        /// Side must be "L" or "R", since it is joined into the column name. A value of -250 with
        /// "R" adds 250 to RCREDIT and to RCT. Adding to the existing cell is what lets several
        /// accounts sum into one group row. A zero amount would take the credit branch, but every
        /// caller filters zeros out first.
        /// </summary>
        public void WriteAmount(decimal Amount, DataRow D, string Side)
        //-------------------------------------------------------------
        {
            string K;
            if (Amount > 0.0m)
            {
                K = Side + "DEBIT";
                D[K] = (D[K] != DBNull.Value ? (decimal)D[K] : 0.0m) + Amount;
                if (Side == "L")
                    LDT += Amount;
                else
                    RDT += Amount;
            }
            else
            {
                K = Side + "CREDIT";
                Amount = Math.Abs(Amount);
                D[K] = (D[K] != DBNull.Value ? (decimal)D[K] : 0.0m) + Amount;
                if (Side == "L")
                    LCT += Amount;
                else
                    RCT += Amount;
            }
            D["MARK"] = "Y";
        }

        /// <summary>
        /// For each current group that has at least one nonzero account in either year, writes a
        /// bold group heading, one row per account of the current statement with a nonzero amount
        /// in either year, and a bold total row. A blank spacer row separates groups. Groups where
        /// every amount is zero produce no rows.
        /// </summary>
        public void DrawSchedule(FinancialStatement PFS, FinancialStatement CFS)
        //----------------------------------------------------------------------
        {
            decimal         CAmount = 0, LAmount;
            DataRow         D;
            int             GID;
            bool            Found;

            // The first pass only decides whether the group has anything to show, stopping at the
            // first nonzero amount in the current year, then in the previous year.
            foreach (DataRow G_ in CFS.Groups.Rows)
            {
                Found = false;
                GID = (int)G_["ID"];
                foreach (DataRow A_ in CFS.Accounts.Rows)
                {
                    if ((int)A_["AGROUP"] == GID)
                    {
                        CAmount = GetAmount(CFS, A_);
                        if (CAmount != 0.0m)
                        {
                            Found = true;
                            break;
                        }
                    }
                }
                
                if (!Found && Years.PreviousYear != null)
                {
                    foreach (DataRow A_ in PFS.Accounts.Rows)
                    {
                        if ((int)A_["AGROUP"] == GID)
                        {
                            LAmount = GetAmount(PFS, A_);
                            if (LAmount != 0.0m)
                            {
                                Found = true;
                                break;
                            }
                        }
                    }
                }

                if (Found)
                {
                    // These locals hide the report-wide fields of the same names inside this block
                    // and total only the current group; the fields still grow through WriteAmount.
                    decimal LDT = 0.0m, LCT = 0.0m, CDT = 0.0m, CCT = 0.0m;

                    // A blank spacer row goes before every group except the first.
                    if (T.Rows.Count != 0)
                        GetNewRow();

                    D = GetNewRow();
                    D["NAME"] = G_["NAME"];
                    D["BOLD"] = "Y";

                    foreach (DataRow A_ in CFS.Accounts.Rows)
                    {
                        if ((int)A_["AGROUP"] == GID)
                        {
                            DataRow K = null;

                            CAmount = GetAmount(CFS, A_);

                            if (CAmount != 0.0m)
                            {
                                K = GetNewRow();
                                K["ID"] = A_["ID"];
                                K["NAME"] = A_["NAME"];

                                WriteAmount(CAmount, K, "R");

                                if (CAmount > 0.0m)
                                    CDT += CAmount;
                                else
                                    CCT += Math.Abs(CAmount);
                            }

                            if (Years.PreviousYear != null)
                            {
                                LAmount = GetAmount(PFS, A_);

                                if (LAmount != 0.0m)
                                {
                                    // An account that is zero in the current year but nonzero in
                                    // the previous year still gets a row here, with only left-hand
                                    // amounts.
                                    if (K == null)
                                    {
                                        K = GetNewRow();
                                        K["ID"] = A_["ID"];
                                        K["NAME"] = A_["NAME"];
                                    }

                                    WriteAmount(LAmount, K, "L");

                                    if (LAmount > 0.0m)
                                        LDT += LAmount;
                                    else
                                        LCT += Math.Abs(LAmount);
                                }
                            }
                        }
                    }

                    // The group's total row keeps ID 0, so the ledger ignores it, and MARK "N"
                    // does not remove it because schedule mode skips the removal pass.
                    D = GetNewRow();
                    D["NAME"] = "T O T A L";
                    D["LDEBIT"] = LDT;
                    D["LCREDIT"] = LCT;
                    D["RDEBIT"] = CDT;
                    D["RCREDIT"] = CCT;
                    D["BOLD"] = "Y";
                }
            }
        }

        private void Option_Selected(object sender, RoutedEventArgs e)
        {
            // Options is enabled only after a successful load, so this check also stops the draw
            // that option changes raise during window startup.
            if (Options.IsEnabled)
                DrawReport();
        }

        /// <summary>
        /// Opens the ledger for the account in the current row. Rows with ID 0, such as headings,
        /// totals and spacers, open nothing.
        /// </summary>
        private void Ledger_Click(object sender, RoutedEventArgs e)
        {
            LedgerParams QP;

            if (QTBGrid.HasRows())
            {
                try
                {
                    DataRow R = QTBGrid.GetCurrentDataRow();
                    DGridColumn C = QTBGrid.GetCurrentCell().Column;

                    QP = new LedgerParams();
                    QP.Account = (int)R["ID"];
                    QP.AccountName = R["NAME"] != DBNull.Value ? (string)R["NAME"] : "";
                    QP.Ledger = true;
                    QP.DrawReport = true;

                    if (QP.Account > 0)
                    {
                        // The column picks the period: left-hand columns use the previous year
                        // from its start to the previous date, and the others use the current
                        // year.
                        if (C.FieldName.Substring(0, 1) == "L")
                        {
                            if (Years.PreviousYear != null)
                            {
                                QP.Start = Years.PreviousYear.StartDate;
                                QP.End = Years.PreviousDate;
                            }
                            else
                                QP.IsValid = false;
                        }
                        else
                        {
                            QP.Start = Years.CurrentYear.StartDate;
                            QP.End = Years.CurrentDate;
                        }

                        if (QP.IsValid)
                        {
                            LedgerQShow Window = new LedgerQShow
                            {
                                Params = QP,
                                Owner = this
                            };
                            Window.ShowDialog();
                        }
                    }
                }
                catch (Exception Except)
                {
                    ExceptionMessage.ShowError(Except, "Ledger");
                }
            }

            PushFocus();
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog PD = new PrintDialog();
            PD.UserPageRangeEnabled = false;

            if (PD.ShowDialog() == true)
            {
                // The orientation is applied after the user confirms, so it overrides whatever was
                // chosen in the dialog.
                PD.PrintTicket.PageOrientation = PrintHelper.Orientation;
                Printer.PageSetup(PD);

                // Not awaited; PrintAsync shows its own wait state and errors.
                PrintAsync(PD);
            }
        }

        /// <summary>
        /// Lays out five columns from the left margin: previous Dr, previous Cr, Particulars,
        /// current Dr and current Cr, with ColumnSpace between neighbours. Each amount column is as
        /// wide as the largest expected amount in the number format. Returns false and shows the
        /// error if the Particulars column would be narrower than 100.
        /// </summary>
        public bool GetWidths(PrintDialog printDialog)
        //--------------------------------------------
        {
            bool Valid = false;

            try
            {
                LeftMargin = 96 * (double)Settings.PrintMargin;
                RightMargin = 96 * (double)Settings.PrintRightMargin;

                FormattedText FD = PrintHelper.GetFormattedText(9999999999.99m.ToString(Settings.Global.NumberFormat));
                
                AmountWidth = FD.Width;
                // Particulars takes the width left over. For example, a width of 816 with amounts
                // of 80, a space of 10 and margins of 48 each gives 816 - 320 - 40 - 96 = 360.
                PartWidth = printDialog.PrintableAreaWidth - 4 * AmountWidth - 4 * PrintHelper.ColumnSpace - LeftMargin - RightMargin;

                if (PartWidth < 100)
                    throw new DorlenoException("Page width is too low !\nPlease try Landscape Page Orientation.");

                LDebitLeft = LeftMargin;
                LCreditLeft = LDebitLeft + AmountWidth + PrintHelper.ColumnSpace;
                PartLeft = LCreditLeft + AmountWidth + PrintHelper.ColumnSpace;
                RDebitLeft = PartLeft + PartWidth + PrintHelper.ColumnSpace;
                RCreditLeft = RDebitLeft + AmountWidth + PrintHelper.ColumnSpace;
                
                Valid = true;
            }
            catch (Exception Except)
            {
                Valid = false;
                ExceptionMessage.ShowError(Except, this.Title);
            }

            return Valid;
        }

        public async Task<bool> PrintAsync(PrintDialog printDialog)
        {
            bool Okay = false;

            StartWait();

            try
            {
                // Yields so the UI thread can render the wait message before the synchronous
                // layout and printing that follow.
                await Task.Delay(1000);

                Okay = GetWidths(printDialog);

                if (Okay)
                {
                    Okay = false;

                    PageNumber = 0;

                    PageSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);

                    // Measurement pass: the header sets RowHeight and BodyBegin, and the footer,
                    // measured from the top, sets BodyEnd. Nothing drawn here is printed.
                    using (DrawingContext drawingContext = new DrawingVisual().RenderOpen())
                    {
                        DC = drawingContext;

                        PrintHeader(true);
                        PrintFooter(true, true);

                        double BodyHeight = BodyEnd - BodyBegin;
                        // For example, a body of 900 with a RowSpace of 4 and a RowHeight of 16
                        // fits 45 rows; 100 rows then need 3 pages. An empty table gives 0 pages.
                        RowsPerPage = (int)Math.Floor(BodyHeight / (PrintHelper.RowSpace + RowHeight));
                        if (RowsPerPage < 1)
                            throw new DorlenoException("Page height is too low !");

                        Pages = T.Rows.Count / RowsPerPage;
                        if (T.Rows.Count % RowsPerPage > 0)
                            Pages++;
                    }

                    Okay = PrintTrialBalance(printDialog);
                }
            }
            catch (Exception Except)
            {
                Okay = false;
                ExceptionMessage.ShowError(Except, this.Title);
            }
            finally
            {
                StopWait();
            }

            PushFocus();

            return Okay;
        }

        /// <summary>
        /// Resets PageNumber after the measurement pass, so the first GetPage call numbers its page
        /// 1. Routes output to the printer, a PDF, or the on-screen preview according to
        /// PrintHelper.PrintOutput.
        /// </summary>
        public bool PrintTrialBalance(PrintDialog printDialog)
        {
            bool Okay = false;

            try
            {
                PageNumber = 0;

                TrialPrinter TRP = new TrialPrinter(Pages, new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight), this);

                if (PrintHelper.PrintOutput == PrintOutput.Printer)
                    printDialog.PrintDocument(TRP, "Print Trial Balance");
                else if (PrintHelper.PrintOutput == PrintOutput.PDF)
                    PrintToPDF(printDialog, TRP);
                else
                    PreviewGraphical(TRP);

                Okay = true;
            }
            catch (Exception Except)
            {
                Okay = false;
                ExceptionMessage.ShowError(Except, this.Title);
            }

            return Okay;
        }

        public void PrintToPDF(PrintDialog printDialog, TrialPrinter TRP)
        //---------------------------------------------------------------
        {
            // Applies the page setup stored under "PDF" before sending the document through the
            // dialog.
            Printer.ReadPageSetup(printDialog, "PDF");
            printDialog.PrintDocument(TRP, "Print Trial Balance");

            MessageBox.Show("Saved output as PDF file.", "Print Trial Balance", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Writes the document to a fixed XPS file under the data path, replacing any earlier one,
        /// and shows it in a modal preview window. Errors are reported with the caption "Print".
        /// </summary>
        public void PreviewGraphical(TrialPrinter TRP)
        //--------------------------------------------
        {
            System.Windows.Xps.Packaging.XpsDocument XPSD = null;
            try
            {
                Printer.CheckDataPath();

                string FileName;
                FileName = Settings.Global.DataPath + "\\" + Printer.XPSFileName;
                if (File.Exists(FileName))
                    File.Delete(FileName);

                XPSD = new System.Windows.Xps.Packaging.XpsDocument(FileName, FileAccess.ReadWrite);
                System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(XPSD).Write(TRP);
                // Closing here completes the written package before it is reopened for reading.
                XPSD.Close();
                XPSD = null;

                // The file is opened again read-only to load the document sequence for the preview
                // window; it stays open while the preview loads its pages, and finally closes it.
                XPSD = new System.Windows.Xps.Packaging.XpsDocument(FileName, FileAccess.Read);
                var Doc = XPSD.GetFixedDocumentSequence();

                PrintPreview Preview = new PrintPreview()
                {
                    Document = Doc,
                    Owner = this
                };
                Preview.ShowDialog();
            }
            catch (Exception Except)
            {
                ExceptionMessage.ShowError(Except, "Print");
            }
            finally 
            {
                // Closes the package once the preview is done, or after an exception.
                if (XPSD != null)
                {
                    XPSD.Close();
                    XPSD = null;
                }
            }
        }


        /// <summary>
        /// Draws the page header from the top margin (LeftMargin is used for both): company name,
        /// address, an underlined caption, and the report date with the page number right-aligned
        /// on the same line, then a rule. Below that come the column headings, with amount headings
        /// right-aligned inside their columns, and a second rule. When IsBodyBegin is true, the
        /// method also records where rows start.
        /// </summary>
        public void PrintHeader(bool IsBodyBegin = false)
        //-----------------------------------------------
        {
            double Left, Top;

            Left = LeftMargin;
            Top = LeftMargin;

            FormattedText FD = PrintHelper.GetFormattedText(CompanyName, PrintHelper.LargeFontSize, null, false, false, FlowDirection.LeftToRight, false, true);
            DC.DrawText(FD, new Point(Left, Top));
            Top += FD.Height;

            FD = PrintHelper.GetFormattedText(CompanyAddress, PrintHelper.SmallFontSize);
            DC.DrawText(FD, new Point(Left, Top));
            Top += FD.Height;

            FD = PrintHelper.GetFormattedText(Caption, PrintHelper.MediumFontSize);
            FD.SetTextDecorations(TextDecorations.Underline);
            DC.DrawText(FD, new Point(Left, Top));
            Top += FD.Height;

            FD = PrintHelper.GetFormattedText(ReportDate);
            DC.DrawText(FD, new Point(Left, Top));
            
            FD = PrintHelper.GetFormattedText("Page Number : " + PageNumber.ToString());
            DC.DrawText(FD, new Point(PageSize.Width - RightMargin - FD.Width, Top));

            Top += FD.Height;
            Top = PrintLine(Top);

            Top += PrintHelper.RowSpace;

            Left = LDebitLeft;
            FD = PrintHelper.GetFormattedText(Years.PreviousDate.ToString(Settings.Global.DateFormatString) + " Dr");
            DC.DrawText(FD, new Point(Left + AmountWidth - FD.Width, Top));

            Left = LCreditLeft;
            FD = PrintHelper.GetFormattedText(Years.PreviousDate.ToString(Settings.Global.DateFormatString) + " Cr");
            DC.DrawText(FD, new Point(Left + AmountWidth - FD.Width, Top));

            FD = PrintHelper.GetFormattedText("PARTICULARS");
            Left = PartLeft;
            DC.DrawText(FD, new Point(Left, Top));

            Left = RDebitLeft;
            FD = PrintHelper.GetFormattedText(Years.CurrentDate.ToString(Settings.Global.DateFormatString) + " Dr");
            DC.DrawText(FD, new Point(Left + AmountWidth - FD.Width, Top));

            Left = RCreditLeft;
            FD = PrintHelper.GetFormattedText(Years.CurrentDate.ToString(Settings.Global.DateFormatString) + " Cr");
            DC.DrawText(FD, new Point(Left + AmountWidth - FD.Width, Top));

            // The height of this sample text becomes RowHeight, the height of one printed line in
            // the default font.
            FD = PrintHelper.GetFormattedText("PARTICULARS");
            Top += FD.Height;
            Top = PrintLine(Top);

            if (IsBodyBegin)
            {
                RowHeight = FD.Height;
                BodyBegin = Top;
            }
        }

        /// <summary>
        /// Moves down by RowSpace before drawing a rule across the full width between the margins,
        /// and returns the new Y, which callers continue from.
        /// </summary>
        public double PrintLine(double Y)
        //-------------------------------
        {
            Pen P = new Pen(Brushes.Black, 1.0);
            Y += PrintHelper.RowSpace;
            DC.DrawLine(P, new Point(LeftMargin, Y), new Point(PageSize.Width - RightMargin, Y));

            return Y;
        }

        /// <summary>
        /// Draws a rule, a totals line, a second rule, and the caption with "Page n / total". The
        /// totals line is filled only on the last page, but its height is reserved on every page so
        /// the footer keeps the same size. In measuring mode it starts at 0 to get its own height
        /// and sets BodyEnd to the page height minus the margin minus that height; otherwise it
        /// starts at BodyEnd.
        /// </summary>
        public double PrintFooter(bool IsLastPage = false, bool IsBodyEnd = false)
        //------------------------------------------------------------------------
        {
            double  Top;
            FormattedText F = null;

            if (IsBodyEnd)
                Top = 0.0;
            else
                Top = BodyEnd;

            Top = PrintLine(Top);
            Top += PrintHelper.RowSpace;

            if (IsLastPage)
            {
                F = PrintHelper.GetFormattedText(LDT.ToString(Settings.Global.NumberFormat));
                DC.DrawText(F, new Point(LDebitLeft + AmountWidth - F.Width, Top));

                F = PrintHelper.GetFormattedText(LCT.ToString(Settings.Global.NumberFormat));
                DC.DrawText(F, new Point(LCreditLeft + AmountWidth - F.Width, Top));

                F = PrintHelper.GetFormattedText("T O T A L");
                DC.DrawText(F, new Point(PartLeft, Top));

                F = PrintHelper.GetFormattedText(RDT.ToString(Settings.Global.NumberFormat));
                DC.DrawText(F, new Point(RDebitLeft + AmountWidth - F.Width, Top));

                F = PrintHelper.GetFormattedText(RCT.ToString(Settings.Global.NumberFormat));
                DC.DrawText(F, new Point(RCreditLeft + AmountWidth - F.Width, Top));
            }

            F = PrintHelper.GetFormattedText("T O T A L");
            Top += F.Height;
            Top = PrintLine(Top);

            Top += PrintHelper.RowSpace;

            F = PrintHelper.GetFormattedText(Caption, PrintHelper.TinyFontSize);
            DC.DrawText(F, new Point(LeftMargin, Top));

            F = PrintHelper.GetFormattedText("Page " + PageNumber.ToString() + " / " + Pages.ToString(), PrintHelper.TinyFontSize);
            DC.DrawText(F, new Point(PageSize.Width - RightMargin - F.Width, Top));
            Top += F.Height;

            if (IsBodyEnd)
                BodyEnd = PageSize.Height - LeftMargin - Top;

            return Top;
        }

        /// <summary>
        /// Draws the next page: it increments the shared PageNumber, so calls must follow page
        /// order, then prints rows from (page - 1) * RowsPerPage up to RowsPerPage rows, limited to
        /// the last row. For example, with 45 rows per page, page 3 prints rows 90 to 134.
        /// </summary>
        public void GetPage(TrialPrinter TRP, int PageNumber, DrawingContext dc)
        //----------------------------------------------------------------------
        {
            FormattedText   FD = null;

            this.PageNumber++;
            DC = dc;

            PrintHeader();

            int Upper;
            int Lower;

            Lower = (this.PageNumber - 1) * RowsPerPage;
            Upper = Lower + RowsPerPage - 1;

            Upper = Math.Min(Upper, T.Rows.Count - 1);
            bool Last = false;
            double Y = BodyBegin;

            for (int I = Lower; I <= Upper; I++)
            {
                DataRow R = T.Rows[I];
                Y += PrintHelper.RowSpace;

                // DBNull amounts are skipped, so spacer rows print nothing but still use a line of
                // height.
                if (R["LDEBIT"] != DBNull.Value)
                {
                    FD = PrintHelper.GetFormattedText(((decimal)R["LDEBIT"]).ToString(Settings.Global.NumberFormat), IsBold: (string)R["BOLD"] == "Y" ? true : false);
                    DC.DrawText(FD, new Point(LDebitLeft + AmountWidth - FD.Width, Y));
                }

                if (R["LCREDIT"] != DBNull.Value)
                {
                    FD = PrintHelper.GetFormattedText(((decimal)R["LCREDIT"]).ToString(Settings.Global.NumberFormat), IsBold: (string)R["BOLD"] == "Y" ? true : false);
                    DC.DrawText(FD, new Point(LCreditLeft + AmountWidth - FD.Width, Y));
                }

                FD = PrintHelper.GetFormattedText(R["NAME"] != DBNull.Value ? (string)R["NAME"] : "", IsBold: (string)R["BOLD"] == "Y" ? true : false);
                DC.DrawText(FD, new Point(PartLeft, Y));

                if (R["RDEBIT"] != DBNull.Value)
                {
                    FD = PrintHelper.GetFormattedText(((decimal)R["RDEBIT"]).ToString(Settings.Global.NumberFormat), IsBold: (string)R["BOLD"] == "Y" ? true : false);
                    DC.DrawText(FD, new Point(RDebitLeft + AmountWidth - FD.Width, Y));
                }

                if (R["RCREDIT"] != DBNull.Value)
                {
                    FD = PrintHelper.GetFormattedText(((decimal)R["RCREDIT"]).ToString(Settings.Global.NumberFormat), IsBold: (string)R["BOLD"] == "Y" ? true : false);
                    DC.DrawText(FD, new Point(RCreditLeft + AmountWidth - FD.Width, Y));
                }

                Y += RowHeight;
                // Set inside the loop, so a page with no rows gets a footer without totals.
                Last = this.PageNumber >= Pages;
            }

            PrintFooter(Last);
        }

        /// <summary>
        /// Opens the print setup dialog modally; any error is shown and focus then returns to the
        /// grid.
        /// </summary>
        private void PrintSetUp_Click(object sender, RoutedEventArgs e)
        //------------------------------------------------------------
        {
            try
            {
                PrintSetUp P = new PrintSetUp();
                P.Owner = this;
                P.ShowDialog();
            }
            catch (Exception Except)
            {
                ExceptionMessage.ShowError(Except, "Print");
            }

            PushFocus();
        }
    }
}

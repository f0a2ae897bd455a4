/*
 * Shows one account's transactions for a date range in a grid, either as a plain list or as a
 * ledger framed by opening and closing balance rows with debit and credit totals in the footers.
 * On load, the window builds the table T and binds the grid to it. It then copies Params into the
 * account and date controls and, if asked, runs DrawLedgerAsync. That method checks the period,
 * queries the database, refills T in place and sets the footer totals. The Started flag is shared
 * between the draw, the paint callback and the Balances button to tell whether the grid holds a
 * finished result.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FinancialReports = Dorleno.FinancialReports;
using System.Threading.Tasks;

namespace Dorleno.QuickReports
{
    public partial class LedgerQShow : System.Windows.Window
    {
        /// <summary>
        /// Set by each draw from the date pickers with the time part removed; these are the values
        /// sent to the query.
        /// </summary>
        public DateTime FromDate;
        public DateTime ToDate;
        /// <summary>
        /// Only looked up in ledger mode, as the first year in Settings.FinYears that holds the
        /// whole range; Balances_Click passes its ID on.
        /// </summary>
        public FinancialYear FinancialYear;
        /// <summary>
        /// Must be assigned before the window loads, because Window_Loaded reads it without a null
        /// check.
        /// </summary>
        public LedgerParams Params;
        /// <summary>
        /// Backing table for the grid; StartGrid wraps it in a BrowseTable once, so later draws
        /// clear and refill the same instance rather than replacing it.
        /// </summary>
        DataTable T;
        /// <summary>
        /// False while a draw runs or after one fails; GridAfterPaint shows narration only when it
        /// is true, and DrawLedgerAsync returns it.
        /// </summary>
        public bool Started = false;

        public LedgerQShow()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.HelpBox.ToolTip = Document.GetVisuals();
                this.BuildTable();
                this.StartGrid();

                // The title is chosen before any draw so that error messages raised by
                // DrawLedgerAsync carry the right caption.
                this.Title = this.Params.Ledger ? "Ledger" : "Transactions";
                this.Account.ID = this.Params.Account;
                this.Account.EntityName = this.Params.AccountName;
                this.From.OriginalDate = this.Params.Start;
                this.To.OriginalDate = this.Params.End;
                if (this.Params.DrawReport)
                {
                    this.DrawLedgerAsync();
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            this.Started = true;
            this.PushFocus();
        }

        private void PushFocus() => this.LedgerQGrid.Focus();

        private void Window_Close(object sender, MouseButtonEventArgs e) => this.Close();

        private void Exit_Click(object sender, RoutedEventArgs e) => this.Close();

        /// <summary>
        /// Disables the whole window while a query runs; DrawLedgerAsync calls StopWait in its
        /// finally block, so the window is re-enabled even when the draw fails.
        /// </summary>
        public void StartWait()
        {
            this.Wait.StartWait();
            this.Message.Visibility = Visibility.Visible;
            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;
        }

        public void StopWait()
        {
            this.Wait.StopWait();
            this.Message.Visibility = Visibility.Hidden;
            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Column names match the aliases in DrawLedgerAsync's SELECT so query results can be
        /// copied into this table. TRANS, DOCUMENT, DNAR and BOLD are kept for lookups and styling
        /// but are not shown as grid columns.
        /// </summary>
        public void BuildTable()
        {
            this.T = new DataTable();

            DataColumn C;
            C = new DataColumn("TRANS", typeof(int));
            this.T.Columns.Add(C);

            C = new DataColumn("DOCUMENT", typeof(int));
            this.T.Columns.Add(C);

            C = new DataColumn("DATE", typeof(DateTime));
            this.T.Columns.Add(C);

            C = new DataColumn("DTYPE", typeof(string));
            this.T.Columns.Add(C);

            C = new DataColumn("NUMBER", typeof(string));
            this.T.Columns.Add(C);

            C = new DataColumn("PART", typeof(string));
            this.T.Columns.Add(C);

            C = new DataColumn("DEBIT", typeof(decimal));
            this.T.Columns.Add(C);

            C = new DataColumn("CREDIT", typeof(decimal));
            this.T.Columns.Add(C);

            C = new DataColumn("CHEQUE", typeof(string));
            this.T.Columns.Add(C);

            C = new DataColumn("REFDATE", typeof(DateTime));
            this.T.Columns.Add(C);

            C = new DataColumn("REFNUMBER", typeof(string));
            this.T.Columns.Add(C);

            C = new DataColumn("RECONCILED", typeof(string));
            this.T.Columns.Add(C);

            C = new DataColumn("RECONDATE", typeof(DateTime));
            this.T.Columns.Add(C);

            C = new DataColumn("LNAR", typeof(string));
            this.T.Columns.Add(C);

            C = new DataColumn("DNAR", typeof(string));
            this.T.Columns.Add(C);

            C = new DataColumn("BOLD", typeof(string));
            this.T.Columns.Add(C);
        }

        /// <summary>
        /// Summary rows get TRANS and DOCUMENT of zero so ViewDocument opens nothing for them, and
        /// an empty DNAR so the string cast in GridAfterPaint has a value to read.
        /// </summary>
        private DataRow GetNewRow()
        {
            DataRow row = this.T.NewRow();
            row["TRANS"] = 0;
            row["DOCUMENT"] = 0;
            row["DNAR"] = "";
            row["BOLD"] = "N";
            return row;
        }

        /// <summary>
        /// Must run after BuildTable, because BrowseTable binds to T; each column's FieldName ties
        /// it to a column of T.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C;

            C = new DGridColumn(DGridColumnType.TextBox, this.LedgerQGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "Date";
            C.Footer = ""; ;
            C.FieldName = "DATE";
            C.FormatString = Settings.Global.DateFormatString;
            this.LedgerQGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, this.LedgerQGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Type";
            C.ToolTip = "Document Type";
            C.Footer = ""; ;
            C.FieldName = "DTYPE";
            this.LedgerQGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, this.LedgerQGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Number";
            C.Footer = ""; ;
            C.FieldName = "NUMBER";
            this.LedgerQGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, this.LedgerQGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Particulars";
            C.Footer = "T O T A L";
            C.FieldName = "PART";
            // Particulars takes the width left over and carries the footer label, while the Debit
            // and Credit footers get their totals from DrawLedgerAsync.
            C.FillGrid = true;
            this.LedgerQGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, this.LedgerQGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Debit";
            C.Footer = ""; ;
            C.FieldName = "DEBIT";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.LedgerQGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, this.LedgerQGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Credit";
            C.Footer = ""; ;
            C.FieldName = "CREDIT";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.LedgerQGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, this.LedgerQGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Cheque";
            C.Footer = ""; ;
            C.FieldName = "CHEQUE";
            this.LedgerQGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, this.LedgerQGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Ref.No.";
            C.ToolTip = "Reference Number";
            C.Footer = ""; ;
            C.FieldName = "REFNUMBER";
            this.LedgerQGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, this.LedgerQGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "Ref.Date";
            C.ToolTip = "Reference Date";
            C.Footer = ""; ;
            C.FieldName = "REFDATE";
            C.FormatString = Settings.Country.DateFormat;
            this.LedgerQGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, this.LedgerQGrid);
            C.Header = "R";
            C.ToolTip = "Reconciled";
            C.Footer = ""; ;
            C.FieldName = "RECONCILED";
            // Only the stored value "Y" shows as ticked; any other value, including an empty
            // string, shows unticked.
            C.GetBool = delegate (string s)
            {
                return s == "Y" ? true : false;
            };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.LedgerQGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, this.LedgerQGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "R. Date";
            C.ToolTip = "Date of Reconciliation";
            C.Footer = ""; ;
            C.FieldName = "RECONDATE";
            C.FormatString = Settings.Country.DateFormat;
            this.LedgerQGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, this.LedgerQGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Narration";
            C.Footer = "";
            C.FieldName = "LNAR";
            this.LedgerQGrid.Columns.Add(C);

            this.LedgerQGrid.BrowseData = new BrowseTable(this.LedgerQGrid, this.T);

            // Rows for which IsHighlighted returns true are drawn in the GeneralHighlight
            // foreground, and GridAfterPaint runs after each paint to refresh the narration box.
            DGridCellProperties DOCProperties = new DGridCellProperties();
            DOCProperties.Foreground = AllColors.GeneralHighlight;
            this.LedgerQGrid.DGridRowProperties = DOCProperties;
            this.LedgerQGrid.DGridIsDesiredRow = this.IsHighlighted;
            this.LedgerQGrid.AfterPaintAction = this.GridAfterPaint;

            this.LedgerQGrid.ProcessKey = this.ProcessKey;
            this.LedgerQGrid.Start();
        }

        /// <summary>
        /// Only the opening and closing rows built in DrawLedgerAsync set BOLD to "Y"; rows from
        /// the query come back with an empty BOLD.
        /// </summary>
        public bool IsHighlighted(object o)
        {
            DataRow r = (DataRow)o;
            return (string)r["BOLD"] == "Y" ? true : false;
        }

        public void GridAfterPaint(DGrid Grid)
        {
            // Cleared first so the box stays blank while no finished result is shown or the grid
            // is empty.
            this.Narration.Text = "";
            if (this.Started)
            {
                if (this.LedgerQGrid.HasRows())
                {
                    DataRow R = this.LedgerQGrid.GetCurrentDataRow();
                    if (R != null)
                    {
                        // Shows the document-level narration of the current row, which has no grid
                        // column of its own.
                        this.Narration.Text = (string)R["DNAR"];
                    }
                }
            }
        }

        /// <summary>
        /// Redraws using the current picker values; the task is discarded because DrawLedgerAsync
        /// shows its own errors.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _ = this.DrawLedgerAsync();
        }

        /// <summary>
        /// Returning true tells the grid the key was handled; false leaves it to the grid's default
        /// handling. Enter opens the current document only while the grid has focus, and Escape
        /// closes the window.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool R = false;
            DGridColumn C = Grid.ActiveColumns[Grid.CurrentColumn];
            switch (Key)
            {
                case Key.Enter:
                    if (this.LedgerQGrid.HasFocus)
                    {
                        this.ViewDocument();
                        R = true;
                    }
                    break;
                case Key.Escape:
                    this.Close();
                    R = true;
                    break;
            }
            return R;
        }

        /// <summary>
        /// Runs the whole redraw. It resets the state, validates the period and reads the opening
        /// balance in ledger mode. It then loads the transactions into T, blanks zero amounts and,
        /// in ledger mode, adds the balance rows and totals. It returns whether the draw succeeded.
        /// </summary>
        public async Task<bool> DrawLedgerAsync()
        {
            this.Started = false;
            this.Narration.Text = "";
            this.Status.Text = "";
            SqlConnection Connection = null;
            // The null-forgiving operators assume both pickers hold a date; GetJustDate removes
            // the time so the range compares by whole days.
            this.FromDate = DateExtension.GetJustDate(this.From.Date!.Value);
            this.ToDate = DateExtension.GetJustDate(this.To.Date!.Value);
            this.StartWait();
            try
            {
                this.T.Rows.Clear();
                if (this.Params.Ledger)
                {
                    // Footers are reset to zero before any check can throw, so a failed draw does
                    // not leave the previous totals on screen.
                    this.LedgerQGrid.GetColumn("DEBIT").Footer = 0.ToString(Settings.Global.NumberFormat);
                    this.LedgerQGrid.GetColumn("CREDIT").Footer = 0.ToString(Settings.Global.NumberFormat);

                    this.FinancialYear = null;
                    foreach (FinancialYear F in Settings.FinYears)
                    {
                        // A range that crosses two financial years matches none and is rejected
                        // below.
                        if (F.StartDate <= this.FromDate && F.EndDate >= this.ToDate)
                        {
                            this.FinancialYear = F;
                            break;
                        }
                    }
                    if (this.FinancialYear == null)
                    {
                        throw new DorlenoException("Invalid period !");
                    }
                }
                // Rejects a start after the end date, a start before Settings.StartAllDate, or an
                // end after Settings.EndAllDate.
                if (this.FromDate > this.To.Date!.Value || this.FromDate < Settings.StartAllDate || this.ToDate > Settings.EndAllDate)
                {
                    throw new DorlenoException("Invalid period !");
                }
                string Sql = "";
                decimal Balance = 0;
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand cmd = new SqlCommand(Sql, Connection);
                cmd.CommandTimeout = 0; // Set to infinite
                if (this.Params.Ledger)
                {
                    // Opening balance of the account as of FromDate, using the 'O' argument and
                    // the current account grouping; a null result leaves Balance at zero.
                    Sql = "SELECT ONEX.GETACCOUNTBAL(@ACCOUNT, @DATE, 'O', @GROUPING);";
                    cmd.CommandText = Sql;
                    cmd.Parameters.AddWithValue("@ACCOUNT", this.Account.ID);
                    cmd.Parameters.AddWithValue("@DATE", this.FromDate);
                    cmd.Parameters.AddWithValue("@GROUPING", Settings.AccountGrouping);
                    object o = cmd.ExecuteScalar();
                    if (o != null)
                    {
                        Balance = (decimal)o;
                    }
                }
                // The same command object is reused for the transaction query, so the balance
                // parameters must be removed first.
                cmd.Parameters.Clear();
                // Particulars is the other account's name when OACCOUNT is positive, and otherwise
                // comes from GETPARTICULARS. Rows are filtered to TRANSTYPE 'R' and DOCUMENT up to
                // 9 and kept in TRANSORT order.
                Sql = "SELECT F.TRANS, F.DOCUMENT, F.DATE, D.DTYPE, F.NUMBER, " +
                    "CASE WHEN F.OACCOUNT > 0 THEN ONEX.GETACCOUNT(F.OACCOUNT) ELSE ONEX.GETPARTICULARS (F.TRANS, F.OACCOUNT, F.DOCUMENT) END AS PART, " +
                    "F.DEBIT, F.CREDIT, T.CHEQUE, T.REFDATE, T.REFNUMBER, F.RECONCILED, F.RECONDATE, F.NARRATION AS LNAR, T.NARRATION AS DNAR, '' AS BOLD " +
                    "FROM ONEX.FINTRANS AS F INNER JOIN ONEX.TRANSINFO AS T ON F.TRANS = T.TRANS INNER JOIN ONEX.DOCUMENT AS D " +
                    "ON F.DOCUMENT = D.ID WHERE F.DATE >= @FROM AND F.DATE <= @TO AND F.TRANSTYPE = 'R' AND F.DOCUMENT <= 9 AND F.ACCOUNT = @ACCOUNT ORDER BY F.TRANSORT;";
                cmd.Parameters.AddWithValue("@FROM", this.FromDate);
                cmd.Parameters.AddWithValue("@TO", this.ToDate);
                cmd.Parameters.AddWithValue("@ACCOUNT", this.Account.ID);
                cmd.CommandText = Sql;
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                Utility.CopyTable(await AsyncSQL.GetTable(adapter), this.T);
                decimal DebitTotal = 0, CreditTotal = 0;
                // Totals are summed before zero amounts are replaced with DBNull, which makes a
                // zero show as a blank cell. The casts require both amount columns to be non-null
                // in the query result.
                foreach (DataRow R in this.T.Rows)
                {
                    DebitTotal += (decimal)R["DEBIT"];
                    CreditTotal += (decimal)R["CREDIT"];
                    if ((decimal)R["DEBIT"] == 0)
                    {
                        R["DEBIT"] = DBNull.Value;
                    }
                    if ((decimal)R["CREDIT"] == 0)
                    {
                        R["CREDIT"] = DBNull.Value;
                    }
                }
                // A positive or zero opening balance goes in Debit and a negative one goes in
                // Credit as its absolute value, and the row is inserted at the top.
                if (this.Params.Ledger)
                {
                    DataRow R = this.GetNewRow();
                    R["PART"] = "Opening Balance";
                    R["BOLD"] = "Y";
                    if (Balance >= 0)
                    {
                        R["DEBIT"] = Balance;
                        DebitTotal += Balance;
                    }
                    else
                    {
                        R["CREDIT"] = Math.Abs(Balance);
                        CreditTotal += Math.Abs(Balance);
                    }
                    this.T.Rows.InsertAt(R, 0);
                    // The closing balance is placed on the opposite side so that both footers come
                    // out equal. For example, an opening balance of 500 (debit) with transactions
                    // of 300 debit and 1000 credit gives totals of 800 and 1000, so Balance is
                    // -200. That puts 200 in Debit, and both footers read 1000.
                    Balance = DebitTotal - CreditTotal;
                    R = this.GetNewRow();
                    R["PART"] = "Closing Balance";
                    R["BOLD"] = "Y";
                    if (Balance >= 0)
                    {
                        R["CREDIT"] = Balance;
                        CreditTotal += Balance;
                    }
                    else
                    {
                        R["DEBIT"] = Math.Abs(Balance);
                        DebitTotal += Math.Abs(Balance);
                    }
                    this.T.Rows.Add(R);
                    this.LedgerQGrid.GetColumn("DEBIT").Footer = DebitTotal.ToString(Settings.Global.NumberFormat);
                    this.LedgerQGrid.GetColumn("CREDIT").Footer = CreditTotal.ToString(Settings.Global.NumberFormat);
                }
                // The update time is stamped only when the draw succeeds, because Status was
                // cleared at the start.
                this.Status.Text = Utility.GetUpdatedTime();
                this.Started = true;
            }
            catch (Exception ex)
            {
                this.Started = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                this.StopWait();
            }
            // The reset runs whether or not the draw succeeded, so the grid always reflects the
            // current contents of T.
            this.LedgerQGrid.Reset();
            this.PushFocus();
            if (this.Params.Ledger)
            {
                // Balances_Click needs the FinancialYear found by a successful ledger draw, so the
                // button follows Started; in transactions mode it is left as it is.
                this.BalanceButton.IsEnabled = this.Started;
            }
            return this.Started;
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            this.ViewDocument();
        }

        /// <summary>
        /// Summary rows and rows without a positive transaction and document ID open nothing.
        /// Errors are shown in a message, and focus returns to the grid either way.
        /// </summary>
        private void ViewDocument()
        {
            if (this.LedgerQGrid.HasRows())
            {
                try
                {
                    DataRow R = this.LedgerQGrid.GetCurrentDataRow();
                    int Trans = (int)R["TRANS"];
                    int DocumentID = (int)R["DOCUMENT"];
                    if (Trans > 0 && DocumentID > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(DocumentID), DocumentClass.Regular, Trans, this, true);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            this.PushFocus();
        }

        /// <summary>
        /// Opens the balances dialog for the account in the financial year found by the last draw.
        /// If the user chose to see transactions there, the pickers take the returned range and the
        /// ledger is redrawn without waiting for it to finish.
        /// </summary>
        private void Balances_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    FinancialReports.AccountBalances balances = new FinancialReports.AccountBalances(this.Account.ID, this.Account.EntityName, this.FinancialYear.ID);
                    balances.Start();
                    if (balances.IsValid)
                    {
                        FinancialReports.LedgerBalances BalanceForm = new FinancialReports.LedgerBalances();
                        BalanceForm.AccountBalances = balances;
                        BalanceForm.Owner = this;
                        // ShowDialog blocks until the dialog closes, so ShowTransactions and the
                        // returned dates are read only after the user has finished with it.
                        BalanceForm.ShowDialog();
                        if (balances.ShowTransactions)
                        {
                            this.From.Date = balances.From;
                            this.To.Date = balances.To;
                            _ = this.DrawLedgerAsync();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Balances");
                }
            }
            this.PushFocus();
        }
    }
}

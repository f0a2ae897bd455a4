/*
 * Shows a bank reconciliation for the selected account in a grid backed by the shared table T. On
 * load, BuildReportTable must run before StartGrid, because StartGrid binds the grid to T. Refresh
 * runs BuildReportAsync, which checks the account and period and turns both dates into sort keys.
 * It then reads the book balance, copies the outstanding rows from the query built by SQL into T,
 * derives the bank balance from them, and wraps the rows in book and bank balance lines. View
 * opens the source document of the selected row.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.FinancialReports
{

    public partial class BankReconciliation : Window
    {
        /// <summary>
        /// Created once by BuildReportTable, bound to the grid by StartGrid, and refilled by each
        /// BuildReportAsync run; the column names must match both the grid FieldName values and the
        /// SQL column aliases.
        /// </summary>
        public DataTable T;
        /// <summary>
        /// Set to true when Window_Loaded ends, even if setup threw and the error was shown.
        /// </summary>
        public bool Started;

        // Constructor
        public BankReconciliation()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        // Event Procedures

        private void Window_Loaded(object sender, RoutedEventArgs e)

        {
            try
            {
                HelpBox.ToolTip = Document.GetVisuals();
                BuildReportTable();
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // This runs after the catch, so a failed setup still marks the window as started and
            // moves focus to the grid.
            Started = true;
            PushFocus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void PushFocus()
        {
            ReconcileGrid.Focus();
        }

        public void BuildReportTable()
        {
            T = new DataTable();
            // TRANS and DOCUMENT get no grid column; they are kept so View_Click can find the
            // source document of a row.
            DataColumn C = new DataColumn("TRANS", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("DOCUMENT", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("DATE", typeof(DateTime));
            T.Columns.Add(C);
            C = new DataColumn("DTYPE", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("NUMBER", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("PARTI", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("DEBIT", typeof(Decimal));
            T.Columns.Add(C);
            C = new DataColumn("CREDIT", typeof(Decimal));
            T.Columns.Add(C);
            C = new DataColumn("CHEQUE", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("NARRATION", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("NAME", typeof(string));
            T.Columns.Add(C);
        }

        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, ReconcileGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "Date";
            C.Footer = "";
            C.FieldName = "DATE";
            C.FormatString = Settings.Global.DateFormatString;
            ReconcileGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, ReconcileGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Type";
            C.ToolTip = "Document Type";
            C.Footer = "";
            C.FieldName = "DTYPE";
            ReconcileGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, ReconcileGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Number";
            C.Footer = "";
            C.FieldName = "NUMBER";
            ReconcileGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, ReconcileGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Particulars";
            C.Footer = "";
            C.FieldName = "PARTI";
            ReconcileGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, ReconcileGrid);
            C.DataType = DGridDataType.Decimal;
            // The Add column shows DEBIT and the Deduct column shows CREDIT, which the SQL query
            // fills from the ledger's credit and debit columns.
            C.Header = "Add";
            C.Footer = "";
            C.FieldName = "DEBIT";
            C.Width = 108;
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            ReconcileGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, ReconcileGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Deduct";
            C.Footer = "";
            C.FieldName = "CREDIT";
            C.Width = 108;
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            ReconcileGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, ReconcileGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Cheque";
            C.Footer = "";
            C.FieldName = "CHEQUE";
            ReconcileGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, ReconcileGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Narration";
            C.Footer = "";
            C.FieldName = "NARRATION";
            ReconcileGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, ReconcileGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.FillGrid = true;
            ReconcileGrid.Columns.Add(C);
            // The grid is given T itself, so later runs that copy query results into T feed this
            // same binding.
            ReconcileGrid.BrowseData = new BrowseTable(ReconcileGrid, T);
            ReconcileGrid.Start();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The returned task is not awaited; BuildReportAsync shows its own errors and restores
            // the controls itself.
            BuildReportAsync();
        }

        public string SQL(string FromString, string ToString)
        {
            // The ledger CREDIT and DEBIT are swapped into DEBIT and CREDIT here, so the report's
            // Add column holds ledger credits. Rows are kept when DATESORT lies in the inclusive
            // range, TRANSTYPE is 'R', and the row is unreconciled or was reconciled after @DATE.
            // The caller must add @DATE before running this text.
            return "SELECT F.TRANS, F.DOCUMENT, F.DATE, ONEX.GETDTYPE (DOCUMENT) AS DTYPE, F.NUMBER, ONEX.GETPARTICULARS (TRANS, OACCOUNT, DOCUMENT) AS PARTI, F.CREDIT AS DEBIT, F.DEBIT AS CREDIT, ONEX.GETCHEQUE(TRANS) AS CHEQUE, NARRATION, ONEX.GETTRANSNAME(TRANS) AS NAME " +
                   "FROM ONEX.FINTRANS AS F " +
                   "WHERE F.ACCOUNT = " + Account.ID.ToString() +
                   " AND F.DATESORT >= '" + (FromString ?? "").Replace("'", "''") +
                   "' AND F.DATESORT <= '" + (ToString ?? "").Replace("'", "''") +
                   "' AND F.TRANSTYPE = 'R' AND (F.RECONCILED = 'N'" +
                     " OR (F.RECONCILED = 'Y' AND F.RECONDATE IS NOT NULL AND F.RECONDATE > @DATE)" +
                   ") ORDER BY F.TRANSORT";
        }
        public async System.Threading.Tasks.Task<bool> BuildReportAsync()
        {
            bool Build=false;
            // The inputs and View are disabled and the wait message is shown while queries run;
            // the finally block restores them whatever the outcome.
            InputPanel.IsEnabled = false;
            View.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;
            try
            {
                // An ID of zero means no bank account has been chosen; the exception goes to the
                // catch block, which shows it.
                if (Account.ID == 0)
                {
                    throw new DorlenoException("Bank is not selected !");
                }
                DateTime FromDate = From.Date.Value.Date.GetJustDate();
                DateTime ToDate = To.Date.Value.Date.GetJustDate();
                if (FromDate > ToDate)
                {
                    throw new DorlenoException("Invalid Period !");
                }
                Connection = await ConnectionString.GetConnectionAsync();
                // GETDATESORT is run twice with the same command, first for the From date and then
                // for the To date, to get the string keys that SQL compares against DATESORT.
                SqlCommand Command = new SqlCommand("SELECT ONEX.GETDATESORT(@DATE);", Connection);
                // A timeout of zero lets each command run with no time limit.
                Command.CommandTimeout = 0;
                Command.Parameters.AddWithValue("@DATE", From.Date);
                object R = await Command.ExecuteScalarAsync();

                string FromString = (string)R;
                Command.Parameters[0].Value = To.Date;
                R = await Command.ExecuteScalarAsync();

                string ToString = (string)R;
                // The parameters are cleared before each reuse because every command text needs a
                // different set.
                Command.Parameters.Clear();
                Command.CommandText = "SELECT ONEX.GETACCOUNTBAL (@ACCOUNT, @DATE, @TYPE, @GROUPING)";
                Command.Parameters.AddWithValue("@ACCOUNT", Account.ID);
                Command.Parameters.AddWithValue("@DATE", To.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@TYPE", "R");
                Command.Parameters.AddWithValue("@GROUPING", Settings.AccountGrouping);
                R = await Command.ExecuteScalarAsync();

                // A null from GETACCOUNTBAL would fail this cast and be shown by the catch block.
                decimal Book = (decimal)R;
                // The bank balance starts from the book balance and is adjusted by each
                // outstanding row below.
                decimal Bank = Book;
                Command.Parameters.Clear();
                Command.CommandText = SQL(FromString, ToString);
                Command.Parameters.AddWithValue("@DATE", To.Date.Value.Date.GetJustDate());
                // The query rows are copied into T, which the grid is already bound to.
                Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(Command)), T);
                foreach (DataRow R2 in T.Rows)
                {
                    // Add amounts raise the bank figure and Deduct amounts lower it. For example,
                    // Book 1000 with one row of DEBIT 200 and one of CREDIT 50 gives Bank 1150.
                    if (R2["DEBIT"] != DBNull.Value) Bank = Bank + (decimal)R2["DEBIT"];
                    if (R2["CREDIT"] != DBNull.Value) Bank = Bank - (decimal)R2["CREDIT"];
                }

                // The book balance row goes first: a positive or zero balance goes in DEBIT, and a
                // negative one goes in CREDIT as a positive number, so -300 is shown as CREDIT
                // 300.
                DataRow R1 = T.NewRow();
                R1["PARTI"] = "Balance in Books";
                if (Book >= 0)
                    R1["DEBIT"] = Book;
                else
                    R1["CREDIT"] = Math.Abs(Book);
                if (T.Rows.Count == 0) T.Rows.Add(R1); else T.Rows.InsertAt(R1, 0);

                // The bank balance goes on the opposite side to the book row, so the two columns
                // can balance.
                R1 = T.NewRow();
                R1["PARTI"] = "Balance in Bank Statement";
                if (Bank >= 0)
                    R1["CREDIT"] = Bank;
                else
                    R1["DEBIT"] = Math.Abs(Bank);
                T.Rows.Add(R1);

                // The footer totals always come out equal. For Book 1000, DEBIT 200, CREDIT 50 and
                // Bank 1150, DA = 1000 + 200 = 1200 and CA = 50 + 1150 = 1200.
                decimal DA = 0;
                decimal CA = 0;
                foreach (DataRow R2 in T.Rows)
                {
                    if (R2["DEBIT"] != DBNull.Value) DA = DA + (decimal)R2["DEBIT"];
                    if (R2["CREDIT"] != DBNull.Value) CA = CA + (decimal)R2["CREDIT"];
                }

                ReconcileGrid.GetColumn("DEBIT").Footer = DA.ToString(Settings.Global.NumberFormat);
                ReconcileGrid.GetColumn("CREDIT").Footer = CA.ToString(Settings.Global.NumberFormat);
                Assumption.Text = "Assumption : Opening Balance as on " + FromDate.ToLongDateString() + " is Reconciled.";
                Updated.Text = Utility.GetUpdatedTime();
                Build = true;
            }
            catch (Exception ex)
            {
                Build = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                InputPanel.IsEnabled = true;
                View.IsEnabled = true;
            }
            // The grid is reset and focused after every run, including a failed one that left T
            // partly filled or unchanged.
            ReconcileGrid.Reset();
            PushFocus();
            return Build;
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (ReconcileGrid.HasRows())
            {
                try
                {
                    DataRow R = ReconcileGrid.GetCurrentDataRow();
                    if (R != null)
                    {
                        int Trans = 0;
                        int DocumentID = 0;
                        if (R["TRANS"] != DBNull.Value) Trans = (int)R["TRANS"];
                        if (R["DOCUMENT"] != DBNull.Value) DocumentID = (int)R["DOCUMENT"];
                        // Only rows with positive TRANS and DOCUMENT values open a document, so
                        // the two balance rows, whose TRANS and DOCUMENT are null, are skipped.
                        if (Trans >0 && DocumentID >0) DocumentView.ViewDocument(Document.GetDocument(DocumentID), DocumentClass.Regular, Trans, this, true);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            // Focus returns to the grid whether or not a document was opened or an error was
            // shown.
            PushFocus();
        }
    }
}

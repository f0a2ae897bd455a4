/*
 * Builds a two-sided receipts and payments statement for a chosen period, shows it in a grid, and
 * prints it, saves it as PDF or previews it. On load the window recreates an empty server table
 * named by CashTrans. Each refresh runs ONEX.RECPAY against session temp tables, can roll accounts
 * up into groups, and lays the result into the shared DataTable T, which both the grid and the
 * print code read. Printing first measures column positions and header and footer heights on a
 * throwaway drawing, then GetPage draws pages in order from those stored values and a running page
 * counter. The drill-down reads the transaction IDs the last refresh copied into the CashTrans
 * table.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Printing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Xps.Packaging;


namespace Dorleno.OtherReports
{
    public partial class RecPayFS : Window
    {
        /// <summary>
        /// T holds the report rows, each carrying one left (receipt) entry and one right (payment)
        /// entry; the grid browses it and GetPage prints it. TT receives the drill-down
        /// transactions for one account.
        /// </summary>
        DataTable T,TT;

        public string CompanyName;       // Used in Receipt Header.
        public string CompanyAddress;    // Used in Receipt Header.
        public string Period;            // Used in Receipt Header.
        /// <summary>
        /// Counts how many right-side entries have been placed; GetNewRow(true) uses it to fill the
        /// existing rows from the top before appending new ones.
        /// </summary>
        private int RightRow;
        /// <summary>
        /// Server table, under the ONEX schema, that keeps the transaction IDs from the last
        /// refresh after its connection and temp tables are gone.
        /// </summary>
        public string CashTrans = Utility.GetReportTableName("A");
        /// <summary>
        /// Printable area of the chosen paper, set in PrintAsync; header, footer and rule lines use
        /// its width and height to right-align and to find the body's bottom.
        /// </summary>
        private System.Windows.Size PageSize = new(0, 0);
        public List<string> FontList { get; set; }   // Fonts available in System

        // Properties used in printing.
        private decimal LTotal, RTotal;     // Used to print total of Left and Right Parts of the report.
        private double LeftMargin;             // User entered left and right margins in cm.
        private double RightMargin;
        private double AmountWidth;            // Width of amount column double.
        private double PartWidth;              // Width of Particulars column in double (both left and right).
        private double LPartLeft;               // Left of left particulars column double.
        private double LDetailLeft;             // Left of left Detail column double.
        private double LAmountLeft;             // Left of left Amount column double.
        private double RPartLeft;               // Left of right particulars column double.
        private double RDetailLeft;             // Left of right Detail column double.
        private double RAmountLeft;             // Left of right Amount column double.
        private double BodyBegin;           // Top of Body in pixels
        private double BodyEnd;             // Bottom of Body in pixels
        private double RowHeight;           // Height of each row
        private int RowsPerPage;              // Number of trial rows that can be printed on a page
        private int Pages;                    // Number of pages to print.
        private int PageNumber;               // Page currently printing
        public DGridRowColor GridRowColor;
        public DrawingContext DC;             // Drawing context for printing to current page
        /// <summary>
        /// Report period read from the From and To pickers on each refresh, with any time part
        /// removed.
        /// </summary>
        private DateTime StartDate, EndDate;

        public RecPayFS()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private bool Started = false;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only these six data columns take part in highlighting; RowColor decides per
                // column which side's flag applies.
                GridRowColor = new DGridRowColor();
                GridRowColor.Targets.Add("LNAME");
                GridRowColor.Targets.Add("LDETAIL");
                GridRowColor.Targets.Add("LAMOUNT");
                GridRowColor.Targets.Add("RNAME");
                GridRowColor.Targets.Add("RDETAIL");
                GridRowColor.Targets.Add("RAMOUNT");

                // T must exist before StartGrid, because the grid's BrowseData is built over it.
                BuildTables();
                CompanyName = Settings.Global.CompanyName;
                CompanyAddress = Settings.Global.CompanyAddress;
                From.OriginalDate = Settings.StartDate.Value;
                To.OriginalDate = Settings.EndDate.Value;

                FontList = new List<string>();
                foreach (var f in Fonts.SystemFontFamilies)
                {
                    FontList.Add(f.ToString());
                }
                PrintFont.ItemsSource = FontList;
                PrintFont.SelectedValue = Settings.PrintFont;
                PrintFontSize.OriginalAmount = Settings.PrintFontSize;
                LMargin.OriginalAmount = Settings.PrintMargin;
                RMargin.OriginalAmount = Settings.PrintRightMargin;
                // BuildTableAsync is started without awaiting it. It disables the window through
                // StartWait until the table has been recreated.
                StartGrid();
                BuildTableAsync();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
            Started = true;
        }

        public void StartWait(string Msg = "Processing. Please wait . . .")
        {
            // Disables the whole window and shows the wait cursor, so the user cannot start a
            // second database action while one is running; StopWait undoes each change.
            Message.Text = Msg;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            Cursor = Cursors.Wait;
            IsEnabled = false;
        }
        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        // EVENTS
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        public void ConfirmClosing()
        {
            // A Yes closes the window; any other answer leaves it open and sends focus back to the
            // grid.
            MessageBoxResult Result = AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (Result == MessageBoxResult.Yes)
            {
                Close();
            }
            else
            {
                PushFocus();
            }
        }

        public void PushFocus()
        {
            RecPayGrid.Focus();
        }

        public void BuildTables()
        {
            // Each side has an account ID (0 for balance and filler rows), three "Y"/"N" flags
            // (LBAL marks cash/bank balance lines, LBALEND the last of them, LBOLD a heading
            // line), a name, a detail amount and a main amount. BLANK is a filler column that
            // stretches the grid.
            T = new DataTable();
            DataColumn C = new DataColumn("LACCOUNT", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("LBAL", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("LBALEND", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("LBOLD", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("LNAME", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("LDETAIL", typeof(decimal));
            T.Columns.Add(C);
            C = new DataColumn("LAMOUNT", typeof(decimal));
            T.Columns.Add(C);
            C = new DataColumn("RACCOUNT", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("RBAL", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("RBALEND", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("RBOLD", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("RNAME", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("RDETAIL", typeof(decimal));
            T.Columns.Add(C);
            C = new DataColumn("RAMOUNT", typeof(decimal));
            T.Columns.Add(C);
            C = new DataColumn("BLANK", typeof(string));
            T.Columns.Add(C);
        }
        private DataTable GetGroupTable()
        {
            // Has the same column names DrawReport reads from the ONEX.RECPAY results (ACCOUNT,
            // NAME, DEBIT, CREDIT), so group totals can stand in for account rows.
            DataTable T = new DataTable();
            DataColumn C = new DataColumn("ACCOUNT", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("NAME", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("DEBIT", typeof(decimal));
            T.Columns.Add(C);
            C = new DataColumn("CREDIT", typeof(decimal));
            T.Columns.Add(C);
            return T;
        }
        /// <summary>
        /// Left entries always append a new row. Right entries reuse existing rows in order, which
        /// lets both sides start at the top. Example: with 3 rows in T, the first three right calls
        /// return rows 0 to 2, and the fourth appends a new row.
        /// </summary>
        public DataRow GetNewRow(bool IsRight = false)
        {
            DataRow R = null;
            bool AddNew = false;
            if (!IsRight) { AddNew = true; }
            else
            {
                // RightRow is 1-based after the increment, so a value of 3 points at T.Rows[2].
                RightRow++;
                if (T.Rows.Count >= RightRow)
                {
                    R = T.Rows[RightRow - 1];
                }
                else { AddNew = true; }
            }
            if (AddNew)
            {
                // A new row gets account 0 and every flag set to "N" on both sides. Later code
                // casts these flags to string, and TransAsync tests the account for 0, so none of
                // them may stay DBNull.
                R = T.NewRow();
                R["LACCOUNT"] = 0;
                R["LBAL"] = "N";
                R["LBALEND"] = "N";
                R["LBOLD"] = "N";
                R["RACCOUNT"] = 0;
                R["RBAL"] = "N";
                R["RBALEND"] = "N";
                R["RBOLD"] = "N";
                T.Rows.Add(R);
            }
            return R;
        }
        public string CashTransTable()
        {
            // Produces a table with a single TRANS integer column; BuildReportAsync later fills it
            // from #CASHTRANS.
            return "CREATE TABLE ONEX." + CashTrans +
                                " (TRANS INT DEFAULT 0)";
        }
        public async Task<bool> BuildTableAsync()
        {
            bool Done = false;
            StartWait("Processing. Please wait . . .");
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                // Dropping the table first if it exists lets the CREATE below succeed on every
                // load, and leaves the table empty until a report is run.
                string Sql = "IF OBJECT_ID('ONEX." + CashTrans + "','U') IS NOT NULL DROP TABLE ONEX." + CashTrans + "; ";
                SqlCommand Command = new SqlCommand(Sql, Connection);
                await Command.ExecuteNonQueryAsync();
                Command.CommandText = CashTransTable();
                await Command.ExecuteNonQueryAsync();
                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // Runs on success and on failure, so the connection is released and the window
                // re-enabled either way.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            PushFocus();
            return Done;
        }

        public void StartGrid()
        {
            // Column order sets the grid layout: left particulars, opening balance and receipts,
            // then right particulars, closing balance and payments, then the stretching BLANK
            // column. The particulars columns carry the "T O T A L" footer; DrawReport writes the
            // amount footers.
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, RecPayGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Particulars";
            C.Footer = "T O T A L";
            C.FieldName = "LNAME";
            RecPayGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, RecPayGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Opening";
            C.ToolTip = "Opening Balance";
            C.Footer = "";
            C.FieldName = "LDETAIL";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RecPayGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, RecPayGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Receipts";
            C.Footer = "";
            C.FieldName = "LAMOUNT";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RecPayGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, RecPayGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Particulars";
            C.Footer = "T O T A L";
            C.FieldName = "RNAME";
            RecPayGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, RecPayGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Closing";
            C.ToolTip = "Closing Balance";
            C.Footer = "";
            C.FieldName = "RDETAIL";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RecPayGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, RecPayGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Payments";
            C.Footer = "";
            C.FieldName = "RAMOUNT";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RecPayGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, RecPayGrid);
            C.DataType = DGridDataType.String;
            C.Header = "";
            C.Footer = "";
            C.FieldName = "BLANK";
            C.FillGrid = true;
            RecPayGrid.Columns.Add(C);
            RecPayGrid.BrowseData = new BrowseTable(RecPayGrid, T);
            // The grid calls RowColor for each cell to get per-cell colours.
            RecPayGrid.GetRowColor = RowColor;
            RecPayGrid.Start();
        }
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            // The same GridRowColor instance is changed and returned for every highlighted cell. A
            // null return leaves the grid's default colours.
            DataRow R = (DataRow)o;
            if (column.FieldName == "LNAME" || column.FieldName == "LDETAIL" || column.FieldName == "LAMOUNT")
            {
                // LBAL is "Y" only on opening cash/bank rows, and RBAL only on closing ones, so
                // only the balance lines are highlighted, each on its own side.
                if ((string)R["LBAL"] == "Y")
                {
                    GridRowColor.Foreground = AllColors.GeneralHighlight;
                    return GridRowColor;
                }
            }
            if (column.FieldName == "RNAME" || column.FieldName == "RDETAIL" || column.FieldName == "RAMOUNT")
            {
                if ((string)R["RBAL"] == "Y")
                {
                    GridRowColor.Foreground = AllColors.GeneralHighlight;
                    return GridRowColor;
                }
            }
            return null;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            BuildReportAsync();
        }
        public async Task<bool> BuildReportAsync()
        {
            bool Done = false;
            // The subcaption and Period text are set before validation, so they show the requested
            // period even if it is then rejected.
            StartDate = From.Date.Value.GetJustDate();
            EndDate = To.Date.Value.GetJustDate();
            Period = StartDate.ToLongDateString() + " to " + EndDate.ToLongDateString();
            this.SetTableSubCaption("for the period " + Period);
            StartWait("Gathering data. Please wait . . .");
            // Rows are cleared up front, so a failed refresh leaves an empty grid rather than the
            // previous report.
            T.Rows.Clear();
            SqlConnection Connection = null;
            try
            {
                // The period must run forward and lie within Settings.StartAllDate to
                // Settings.EndAllDate. Otherwise the exception is caught below and shown to the
                // user.
                if (StartDate > EndDate || StartDate < Settings.StartAllDate || EndDate > Settings.EndAllDate)
                { throw new DorlenoException("Invalid period !"); }
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand("", Connection);
                // A timeout of 0 lets the procedure and the queries run with no time limit.
                Command.CommandTimeout = 0;
                // The three temp tables are created on the same connection that then executes
                // ONEX.RECPAY, so the procedure can fill them. They vanish when the connection
                // closes.
                string Sql = "CREATE TABLE #CASH (ACCOUNT INT, NAME VARCHAR(50), OPENING DECIMAL(18,4), CLOSING DECIMAL(18,4)); ";
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();
                Sql = "CREATE TABLE #CASHTRANS (TRANS INT); ";
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();
                Sql = "CREATE TABLE #RECPAY (ACCOUNT INT, PARENT INT, NAME VARCHAR(50), DEBIT DECIMAL(18,4), CREDIT DECIMAL(18,4)); ";
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();
                Sql = "EXEC ONEX.RECPAY @OPERATOR, @SESSION, @GROUPING, @FROM, @TO;";
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@GROUPING", Settings.AccountGrouping);
                Command.Parameters.AddWithValue("@FROM", StartDate);
                Command.Parameters.AddWithValue("@TO", EndDate);
                await Command.ExecuteNonQueryAsync();
                // The procedure's parameters are removed before the plain SELECT, DELETE and
                // INSERT statements reuse this command.
                Command.Parameters.Clear();
                Command.CommandText = "SELECT * FROM #RECPAY ORDER BY NAME;";
                DataTable S = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                Command.CommandText = "SELECT * FROM #CASH;";
                DataTable C = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                // The transaction IDs in #CASHTRANS are copied into the lasting CashTrans table,
                // replacing the previous report's IDs, so TransAsync can still join on them after
                // this connection is closed.
                Command.CommandText = "DELETE FROM ONEX." + CashTrans;
                await Command.ExecuteNonQueryAsync();
                Command.CommandText = "INSERT INTO ONEX." + CashTrans + " SELECT TRANS FROM #CASHTRANS;";
                await Command.ExecuteNonQueryAsync();
                if (Group.IsChecked.GetValueOrDefault())
                {
                    Command.Parameters.Clear();
                    // The group list comes from ACCOUNTGROUP when AccountGrouping is "B",
                    // otherwise from ACCOUNTSGROUP.
                    Command.CommandText = "SELECT ID, NAME FROM ONEX." + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " ORDER BY NAME;";
                    DataTable G = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    // Every account row must have a non-null PARENT that matches a group ID, or
                    // the whole refresh stops with the account's name. This check is what makes
                    // the (int)R["PARENT"] cast in the totalling loop safe.
                    foreach (DataRow R in S.Rows)
                    {
                        bool Found = false;
                        if (R["PARENT"] != DBNull.Value)
                        {
                            int Parent = (int)R["PARENT"];
                            foreach (DataRow GR in G.Rows)
                            {
                                if (Parent == (int)GR["ID"])
                                {
                                    Found = true;
                                    break;
                                }
                            }
                        }
                        if (!Found) { throw new DorlenoException((string)R["NAME"] + "\nis not assigned to any Account Group !"); }
                    }
                    DataTable GT = GetGroupTable();
                    // Sums the DEBIT and CREDIT of the accounts under each group, with DBNull
                    // counted as 0. Groups whose totals are both zero are left out. Example: two
                    // accounts under group 7 with debits 100 and 50 and no credits give one row,
                    // ID 7, DEBIT 150, CREDIT 0.
                    foreach (DataRow GR in G.Rows)
                    {
                        int ID = (int)GR["ID"];
                        decimal D = 0;
                        decimal Cr = 0;
                        foreach (DataRow R in S.Rows)
                        {
                            if ((int)R["PARENT"] == ID)
                            {
                                if (R["DEBIT"] != DBNull.Value) { D = D + (decimal)R["DEBIT"]; }
                                if (R["CREDIT"] != DBNull.Value) { Cr = Cr + (decimal)R["CREDIT"]; }
                            }
                        }
                        if (D != 0 || Cr != 0)
                        {
                            DataRow NewR = GT.NewRow();
                            NewR["ACCOUNT"] = ID;
                            NewR["NAME"] = GR["NAME"];
                            NewR["DEBIT"] = D;
                            NewR["CREDIT"] = Cr;
                            GT.Rows.Add(NewR);
                        }
                    }
                    // In grouped mode, ACCOUNT on the drawn rows holds group IDs rather than
                    // account numbers.
                    DrawReport(C, GT);
                }
                else
                {
                    DrawReport(C, S);
                }
                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
                // Printing is allowed only after a successful refresh.
                PrintButton.IsEnabled = Done;
                // The transaction button is offered only for ungrouped reports, because grouped
                // rows carry group IDs that TransAsync would query as account numbers.
                TButton.IsEnabled = !Group.IsChecked.Value;
            }
            RecPayGrid.Reset();
            PushFocus();
            return Done;
        }
        public void DrawReport(DataTable Cash, DataTable RecPay)
        {
            // Totals, rows and the right-side counter are reset so that DrawReport builds T from
            // scratch on every call.
            LTotal = 0;
            RTotal = 0;
            T.Rows.Clear();
            RightRow = 0;
            decimal Amount = 0;
            // The left side begins with a "Balance b/d" heading row, followed by one row per
            // cash/bank account showing its opening balance in the detail column.
            DataRow D = GetNewRow();
            D["LNAME"] = "Balance b/d";
            D["LBOLD"] = "Y";
            // Print Cash Balances (Opening Balances of Cash and Bank A/cs)
            foreach (DataRow R in Cash.Rows)
            {
                D = GetNewRow();
                Amount = (decimal)R["OPENING"];
                D["LBAL"] = "Y";
                D["LNAME"] = R["NAME"];
                D["LDETAIL"] = Amount;
                LTotal = LTotal + Amount;
            }
            // D is now the last opening-balance row, or the heading row if Cash is empty. Its
            // amount column gets the sum of the openings, and LBALEND makes GetPage underline its
            // detail. Example: openings 100 and 50 put 150 here.
            D["LAMOUNT"] = LTotal;
            D["LBALEND"] = "Y";

            // Print Debit Entries in RECPAY
            foreach (DataRow R in RecPay.Rows)
            {
                // Only positive debits become receipts. Each appends a left row after the
                // balances, and each adds to LTotal, which already includes the openings.
                if (R["DEBIT"] != DBNull.Value && (decimal)R["DEBIT"] > 0)
                {
                    Amount = (decimal)R["DEBIT"];
                    D = GetNewRow();
                    D["LACCOUNT"] = R["ACCOUNT"];
                    D["LNAME"] = R["NAME"];
                    D["LAMOUNT"] = Amount;
                    LTotal = LTotal + Amount;
                }
            }

            // Print Credit Entries in RECPAY
            foreach (DataRow R in RecPay.Rows)
            {
                // Positive credits become payments, filling right-side rows from the top of T.
                if (R["CREDIT"] != DBNull.Value && (decimal)R["CREDIT"] > 0)
                {
                    Amount = (decimal)R["CREDIT"];
                    D = GetNewRow(true);
                    D["RACCOUNT"] = R["ACCOUNT"];
                    D["RNAME"] = R["NAME"];
                    D["RAMOUNT"] = Amount;
                    RTotal = RTotal + Amount;
                }
            }

            // Print Closing Balances
            decimal CashClosing = 0;
            // The "Balance c/d" heading follows the last payment on the right. The closing
            // balances under it count toward RTotal, which then equals payments plus closings.
            D = GetNewRow(true);
            D["RNAME"] = "Balance c/d";
            D["RBOLD"] = "Y";
            foreach (DataRow R in Cash.Rows)
            {
                D = GetNewRow(true);
                Amount = (decimal)R["CLOSING"];
                D["RBAL"] = "Y";
                D["RNAME"] = R["NAME"];
                D["RDETAIL"] = Amount;
                CashClosing = CashClosing + Amount;
                RTotal = RTotal + Amount;
            }
            // The sum of the closings goes in the amount column of the last closing row, or of the
            // heading row if Cash is empty. That row is also flagged for the underline.
            D["RAMOUNT"] = CashClosing;
            D["RBALEND"] = "Y";
            RecPayGrid.GetColumn("LAMOUNT").Footer = LTotal.ToString(Settings.Global.NumberFormat);
            RecPayGrid.GetColumn("RAMOUNT").Footer = RTotal.ToString(Settings.Global.NumberFormat);
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.PrintDialog PrintDialog = new System.Windows.Controls.PrintDialog();
            PrintDialog.UserPageRangeEnabled = false;
            if ((PrintDialog.ShowDialog() == true))
            {
                // Page orientation comes from the window's own selector and is applied after the
                // dialog, overriding the orientation chosen in the dialog.
                PrintDialog.PrintTicket.PageOrientation = Orientation.SelectedIndex == 0 ? PageOrientation.Portrait : PageOrientation.Landscape;
                Printer.PageSetup(PrintDialog);
                PrintAsync(PrintDialog);
            }
        }

        public async Task<bool> GetWidthsAsync(PrintDialog printDialog, SqlCommand Command)
        {
            bool Done = false;
            try
            {
                // SavePrintMetricsAsync saves the chosen font, size and margins through the
                // command. Layout goes ahead only if that returns true, and the margins are then
                // read back from Settings and scaled by 96.
                Done = await PrintHelper.SavePrintMetricsAsync(Command, (string)PrintFont.SelectedItem, PrintFontSize.Amount, LMargin.Amount, RMargin.Amount);
                if (Done)
                {
                    Done = false;
                    LeftMargin = (double)Settings.PrintMargin * 96;
                    RightMargin = (double)Settings.PrintRightMargin * 96;
                    // Calculate length of one amount (highest, no fraction)
                    decimal Temp = new decimal(-727379969, 232, 0, false, 2);
                    // A fixed sample amount is formatted with the report's number format, and its
                    // rendered width becomes the width of every amount column.
                    FormattedText FT = PrintHelper.GetFormattedText(Temp.ToString(Settings.Global.NumberFormat));
                    AmountWidth = FT.Width;
                    // Calculate Particulars width (there are 4 columns and 4 amounts)
                    PartWidth = printDialog.PrintableAreaWidth - (4 * AmountWidth)
                          - (6 * PrintHelper.ColumnSpace) - LeftMargin - RightMargin;
                    PartWidth = PartWidth / 2;       // Calculate lefts of columns
                    // Continuing the example, the lefts are 48, 217, 307, 407, 576 and 666. The
                    // right amount column then ends at 746, exactly the right margin. The gap
                    // between the two halves is two column spaces.
                    LPartLeft = LeftMargin;
                    LDetailLeft = LPartLeft + PartWidth + PrintHelper.ColumnSpace;
                    LAmountLeft = LDetailLeft + AmountWidth + PrintHelper.ColumnSpace;
                    RPartLeft = LAmountLeft + AmountWidth + (2 * PrintHelper.ColumnSpace);
                    RDetailLeft = RPartLeft + PartWidth + PrintHelper.ColumnSpace;
                    RAmountLeft = RDetailLeft + AmountWidth + PrintHelper.ColumnSpace;
                    // The check runs after the lefts are set, so a narrow page still throws, and
                    // Done stays false.
                    if (PartWidth < 100)
                    {
                        throw new DorlenoException("Page width is too low !\nPlease try Landscape Page Orientation.");
                    }
                    Done = true;
                }
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            return Done;
        }

        public async Task<bool> PrintAsync(PrintDialog printDialog)
        {
            bool Done = false;
            StartWait("Gathering data. Please wait . . .");
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand("", Connection);
                Command.CommandTimeout = 0;
                Done = await GetWidthsAsync(printDialog, Command);
                // The connection is only needed for saving metrics and is closed before the slower
                // printing work; the finally block closes it again.
                ConnectionString.CloseConnection(Connection);
                if (Done)
                {
                    Done = false;
                    StartWait("Printing . . .");
                    PageNumber = 0;
                    this.PageSize = new System.Windows.Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);
                    // This drawing context is never printed. Running the header and footer on it
                    // only records BodyBegin, RowHeight and BodyEnd for the real pages.
                    using (DrawingContext DC = new DrawingVisual().RenderOpen())
                    {
                        this.DC = DC;
                        PrintHeader(true);
                        PrintFooter(true, true);
                        double BodyHeight = BodyEnd - BodyBegin;
                        // Each printed row takes RowSpace plus one text height. Pages is the
                        // ceiling of rows over RowsPerPage. Example: 35 rows at 20 per page give 1
                        // full page plus a remainder of 15, so 2 pages.
                        RowsPerPage = (int)Math.Floor(BodyHeight / (PrintHelper.RowSpace + RowHeight));
                        if (RowsPerPage < 1) { throw new DorlenoException("Page height is too low !"); }
                        Pages = T.Rows.Count / RowsPerPage;
                        if (T.Rows.Count % RowsPerPage > 0) { Pages++; }
                    }
                    await Task.Delay(1000);
                    Done = PrintReceiptsPayments(printDialog);
                }
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            PushFocus();
            return Done;
        }

        public bool PrintReceiptsPayments(PrintDialog printDialog)
        {
            bool Done = false;
            try
            {
                // GetPage advances this counter before drawing, so it must start at 0 for the
                // first page to be numbered 1 and to read rows from 0.
                PageNumber = 0;
                RecPayPrinter RPP = new RecPayPrinter(Pages, new System.Windows.Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight), this);
                // The output follows the window's option buttons: Print sends to the printer, PDF
                // goes through PrintToPDF, and anything else opens the on-screen preview.
                if (Print.IsChecked == true)
                {
                    printDialog.PrintDocument(RPP, "Print Receipts and Payments");
                }
                else if (PDF.IsChecked == true)
                {
                    PrintToPDF(printDialog, RPP);
                }
                else
                {
                    PreviewGraphical(RPP);
                }
                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            return Done;
        }
        public void PrintToPDF(PrintDialog printDialog, RecPayPrinter RPP)
        {
            // Reads the page setup stored under the "PDF" key into the dialog before printing
            // through it.
            Printer.ReadPageSetup(printDialog, "PDF");
            printDialog.PrintDocument(RPP, "Print Receipts and Payments");
            MessageBox.Show("Saved output as PDF file.", "Print Receipts and Payments", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void PreviewGraphical(RecPayPrinter RPP)
        {
            XpsDocument XD = null;
            try
            {
                Printer.CheckDataPath();    // Attempt to create data directory if it does not exist.
                string FilePath = Settings.Global.DataPath + "\\" + Printer.XPSFileName;
                // Any earlier preview file is removed so that the XPS package is written fresh.
                if (File.Exists(FilePath)) { File.Delete(FilePath); }
                XD = new XpsDocument(FilePath, FileAccess.ReadWrite);
                System.Windows.Xps.XpsDocumentWriter XPW = XpsDocument.CreateXpsDocumentWriter(XD);
                XPW.Write(RPP);
                XD.Close(); XD = null;
                // The document is reopened read-only to load the page sequence for the viewer; it
                // stays open while the viewer loads its pages, and finally closes it.
                XD = new XpsDocument(FilePath, FileAccess.Read);
                var fds = XD.GetFixedDocumentSequence();
                var viewer = new Printing.PrintPreview();
                viewer.Document = fds;
                viewer.Owner = this;
                viewer.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Print");
            }
            finally
            {
                if (XD != null) { XD.Close(); XD = null; }
            }
        }

        public void PrintHeader(bool IsBodyBegin = false)
        {
            // The left margin also serves as the top margin.
            double X = LeftMargin, Y = LeftMargin;
            // Title
            FormattedText FT = PrintHelper.GetFormattedText(CompanyName,
                   PrintHelper.LargeFontSize, null, false, false, FlowDirection.LeftToRight, false, true);
            DC.DrawText(FT, new System.Windows.Point(X, Y));
            Y = Y + FT.Height;
            // Company Address
            FT = PrintHelper.GetFormattedText(CompanyAddress,
                   PrintHelper.SmallFontSize);
            DC.DrawText(FT, new System.Windows.Point(X, Y));
            Y = Y + FT.Height;
            // Report Name
            FT = PrintHelper.GetFormattedText("Receipts and Payments",
                   PrintHelper.MediumFontSize, null, false, false, FlowDirection.LeftToRight, true);
            DC.DrawText(FT, new System.Windows.Point(X, Y));
            Y = Y + FT.Height;
            // Period, Page Number
            FT = PrintHelper.GetFormattedText("Period : " + Period);
            DC.DrawText(FT, new System.Windows.Point(X, Y));
            // The page number is right-aligned against the right margin. During the measuring pass
            // it shows 0, but that drawing is never output.
            FT = PrintHelper.GetFormattedText("Page Number : " + PageNumber.ToString());
            DC.DrawText(FT, new System.Windows.Point(PageSize.Width - RightMargin - FT.Width, Y));
            Y = Y + FT.Height;
            Y = PrintLine(Y);
            Y = Y + PrintHelper.RowSpace;       // leave a line

            X = LPartLeft;
            FT = PrintHelper.GetFormattedText("PARTICULARS");
            DC.DrawText(FT, new System.Windows.Point(X, Y));
            X = LAmountLeft;
            FT = PrintHelper.GetFormattedText("RECEIPTS");
            // Amount headings are right-aligned to the right edge of their amount column, matching
            // how GetPage aligns the figures.
            DC.DrawText(FT, new System.Windows.Point((X + AmountWidth) - FT.Width, Y));
            X = RPartLeft;
            FT = PrintHelper.GetFormattedText("PARTICULARS");
            DC.DrawText(FT, new System.Windows.Point(X, Y));
            X = RAmountLeft;
            FT = PrintHelper.GetFormattedText("PAYMENTS");
            DC.DrawText(FT, new System.Windows.Point((X + AmountWidth) - FT.Width, Y));

            Y = Y + FT.Height;
            Y = PrintLine(Y);
            // Only the measuring pass records the body's top and a single row's height, taken from
            // plain default-size text.
            if (IsBodyBegin)
            {
                FT = PrintHelper.GetFormattedText("PARTICULARS");
                RowHeight = FT.Height;           // Height of one row.
                BodyBegin = Y;
            }
        }

        public double PrintLine(double Y)
        {
            Pen LP = new Pen(System.Windows.Media.Brushes.Black, 1);
            // Each rule line sits one RowSpace below the given Y and spans margin to margin. The
            // returned Y is the line's own position.
            Y = Y + PrintHelper.RowSpace;
            DC.DrawLine(LP, new System.Windows.Point(LeftMargin, Y), new System.Windows.Point(PageSize.Width - RightMargin, Y));
            return Y;
        }

        public double PrintFooter(bool IsLastPage = false, bool IsBodyEnd = false)
        {
            // In the measuring pass, drawing starts at 0 so that the final Y equals the footer's
            // total height. On real pages the footer starts at BodyEnd.
            double Y = IsBodyEnd ? 0 : BodyEnd;
            Y = PrintLine(Y);
            Y = Y + PrintHelper.RowSpace;    // Leave a line.
            FormattedText FT = PrintHelper.GetFormattedText("T O T A L");
            // Grand totals appear only on the last page, with each total right-aligned under its
            // side's amount column.
            if (IsLastPage)
            {
                // Print Grand Totals.
                DC.DrawText(FT, new System.Windows.Point(LPartLeft, Y));
                DC.DrawText(FT, new System.Windows.Point(RPartLeft, Y));
                FT = PrintHelper.GetFormattedText(LTotal.ToString(Settings.Global.NumberFormat));
                DC.DrawText(FT, new System.Windows.Point((LAmountLeft + AmountWidth) - FT.Width, Y));
                FT = PrintHelper.GetFormattedText(RTotal.ToString(Settings.Global.NumberFormat));
                DC.DrawText(FT, new System.Windows.Point((RAmountLeft + AmountWidth) - FT.Width, Y));
            }
            // The height of "T O T A L" is added on every page, whether or not totals were drawn,
            // so the footer keeps the same height that was measured.
            FT = PrintHelper.GetFormattedText("T O T A L");
            Y = Y + FT.Height;
            Y = PrintLine(Y);
            Y = Y + PrintHelper.RowSpace;       // Leave a line
            FT = PrintHelper.GetFormattedText("Receipts and Payments", PrintHelper.TinyFontSize);
            DC.DrawText(FT, new System.Windows.Point(LeftMargin, Y));
            FT = PrintHelper.GetFormattedText("Page " + PageNumber.ToString() + " / " + Pages.ToString(), PrintHelper.TinyFontSize);
            DC.DrawText(FT, new System.Windows.Point(PageSize.Width - RightMargin - FT.Width, Y));
            Y = Y + FT.Height;
            // BodyEnd is placed so that the footer, drawn from there, ends one margin above the
            // page bottom; the left margin is used for that bottom margin too.
            if (IsBodyEnd) { BodyEnd = PageSize.Height - LeftMargin - Y; }
            return Y;
        }

        public void GetPage(RecPayPrinter RPP, int PageNumber, DrawingContext dc)
        {
            // PageNumber is kept as a running counter from 0, set in PrintAsync and
            // PrintReceiptsPayments; the page number argument is not used, so pages must be
            // requested in order from the first.
            this.PageNumber++;
            this.DC = dc;
            FormattedText FT = null;
            Pen P = new Pen(System.Windows.Media.Brushes.Black, .5);
            PrintHeader();
            // Set rows that can be printed on this page.
            int FromRow = (this.PageNumber - 1) * RowsPerPage; int ToRow = FromRow + RowsPerPage - 1;
            ToRow = Math.Min(ToRow, T.Rows.Count - 1);

            bool IsLastPage = false;
            double Y = BodyBegin;

            for (int I = FromRow; I <= ToRow; I++)
            {
                DataRow R = T.Rows[I];
                Y = Y + PrintHelper.RowSpace;
                // A missing name prints as empty. The LBOLD flag is passed to GetFormattedText to
                // style the text.
                FT = PrintHelper.GetFormattedText(R["LNAME"] != DBNull.Value ? (string)R["LNAME"] : "", 0, null, (string)(R["LBOLD"]) == "Y" ? true : false);
                DC.DrawText(FT, new System.Windows.Point(LPartLeft, Y));
                if (R["LDETAIL"] != DBNull.Value)
                {
                    FT = PrintHelper.GetFormattedText(((decimal)R["LDETAIL"]).ToString(Settings.Global.NumberFormat));
                    DC.DrawText(FT, new System.Windows.Point(LDetailLeft + AmountWidth - FT.Width, Y));
                    if ((string)R["LBALEND"] == "Y")
                    {
                        // The underline runs under the detail column, one unit below the text,
                        // marking the last opening balance before its total.
                        DC.DrawLine(P, new System.Windows.Point(LDetailLeft, Y + RowHeight + 1), new System.Windows.Point(LDetailLeft + AmountWidth, Y + RowHeight + 1));
                    }
                }
                if (R["LAMOUNT"] != DBNull.Value)
                {
                    FT = PrintHelper.GetFormattedText(((decimal)R["LAMOUNT"]).ToString(Settings.Global.NumberFormat));
                    DC.DrawText(FT, new System.Windows.Point(LAmountLeft + AmountWidth - FT.Width, Y));
                }
                // The right half of the same row is drawn the same way, using the R* columns and
                // the right-hand column lefts.
                FT = PrintHelper.GetFormattedText(R["RNAME"] != DBNull.Value ? (string)R["RNAME"] : "", 0, null, (string)(R["RBOLD"]) == "Y" ? true : false);
                DC.DrawText(FT, new System.Windows.Point(RPartLeft, Y));
                if (R["RDETAIL"] != DBNull.Value)
                {
                    FT = PrintHelper.GetFormattedText(((decimal)R["RDETAIL"]).ToString(Settings.Global.NumberFormat));
                    DC.DrawText(FT, new System.Windows.Point(RDetailLeft + AmountWidth - FT.Width, Y));
                    if ((string)R["RBALEND"] == "Y")
                    {
                        DC.DrawLine(P, new System.Windows.Point(RDetailLeft, Y + RowHeight + 1), new System.Windows.Point(RDetailLeft + AmountWidth, Y + RowHeight + 1));
                    }
                }
                if (R["RAMOUNT"] != DBNull.Value)
                {
                    FT = PrintHelper.GetFormattedText(((decimal)R["RAMOUNT"]).ToString(Settings.Global.NumberFormat));
                    DC.DrawText(FT, new System.Windows.Point(RAmountLeft + AmountWidth - FT.Width, Y));
                }
                Y = Y + RowHeight;
                // Set inside the loop, so a page that gets no rows keeps IsLastPage false and
                // prints no totals.
                IsLastPage = this.PageNumber >= Pages;
            }
            PrintFooter(IsLastPage);
        }
        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            TransAsync();
        }
        public async Task<bool> TransAsync()
        {
            bool Done = false;
            StartWait("Processing. Please wait . . .");
            SqlConnection Connection = null;
            try
            {
                if (RecPayGrid.HasRows())
                {
                    int Account = 0;
                    string AccountName = "";
                    DataRow R = RecPayGrid.GetCurrentDataRow();
                    // The first letter of the current column decides the side: "L" columns use the
                    // left account, and any other column, BLANK included, uses the right.
                    if (RecPayGrid.GetCurrentCell().Column.FieldName.Substring(0, 1) == "L")
                    {
                        Account = (int)R["LACCOUNT"];
                        AccountName = R["LNAME"] as string ?? "";
                    }
                    else
                    {
                        Account = (int)R["RACCOUNT"];
                        AccountName = R["RNAME"] as string ?? "";
                    }
                    // Balance, heading and filler rows keep account 0 from GetNewRow, and so do
                    // the cash/bank rows, so the drill-down opens only for receipt and payment
                    // lines.
                    if (Account > 0)
                    {
                        // Only transactions of this account whose IDs the last refresh stored in
                        // the CashTrans table are listed, in TRANSORT order.
                        string Sql = "SELECT F.TRANS, F.DOCUMENT, F.DATE, D.DTYPE, F.NUMBER, F.DEBIT, F.CREDIT " +
                                    " FROM ONEX.FINTRANS AS F" +
                                    " INNER JOIN ONEX." + CashTrans + " AS C ON F.TRANS = C.TRANS" +
                                    " INNER JOIN ONEX.DOCUMENT AS D ON D.ID = F.DOCUMENT" +
                                    " WHERE F.TRANSTYPE = 'R' AND F.ACCOUNT = " + Account.ToString() +
                                    " ORDER BY F.TRANSORT;";
                        Connection = await ConnectionString.GetConnectionAsync();
                        TT = await AsyncSQL.GetTable(new SqlDataAdapter(new SqlCommand(Sql, Connection)));   //Cash/Bank Transactions
                        // The connection is closed and the wait state ended before the modal
                        // window opens, so this window is not left disabled while the user
                        // browses. The finally block repeats both steps.
                        ConnectionString.CloseConnection(Connection);
                        StopWait();
                        RecPayTrans x = new RecPayTrans();
                        x.Title = "Receipts and Payments";
                        x.Account.Text = AccountName;
                        x.Period.Text = Period;
                        x.T = TT;
                        x.Owner = this;
                        x.ShowDialog();
                        Done = true;
                    }
                }
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            PushFocus();
            return Done;
        }
    }
}

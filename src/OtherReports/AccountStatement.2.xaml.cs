/*
 * Shows a ledger for one account over a date range in a grid: opening balance, transactions,
 * running balance, closing balance and a totals row. On load, BuildTable creates the DataTable T
 * and StartGrid binds the grid columns to it. No data is queried until Refresh is clicked.
 * GetReportAsync then checks the inputs, runs the batch from GetSql, marks each running balance as
 * Dr or Cr, and copies the result into T. View opens the source document of the selected row.
 */
using Microsoft.Data.SqlClient;
using System.Data;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for AccountStatement.xaml
    /// </summary>
    public partial class AccountStatement : Window
    {
        /// <summary>
        /// Backing table shared by the grid and the report. It is created in BuildTable, wrapped by
        /// the grid in StartGrid, and cleared and refilled by GetReportAsync, so it must exist
        /// before either of the other two runs.
        /// </summary>
        private DataTable T;

        public AccountStatement()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// BuildTable must run before StartGrid, because StartGrid hands T to the grid's
        /// BrowseTable. If either step throws, the error is shown, and focus still moves to the
        /// grid.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                BuildTable();
                StartGrid();
            }
            catch (Exception EX)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(EX, this.Title);
            }
            PushFocus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            ACMGrid.Focus();
        }

        /// <summary>
        /// Disables the whole window while a query runs so no second request starts. StopWait
        /// reverses each of these steps.
        /// </summary>
        private void StartWait()
        {
            IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
        }

        private void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
        }

        /// <summary>
        /// Starts the report without awaiting it. GetReportAsync handles its own errors and the
        /// wait state.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            GetReportAsync();
        }

        /// <summary>
        /// Column names and types mirror the result columns of GetSql, so the query result can be
        /// copied into T. TRANS, DOCUMENT, TRANSORT, ZEROBAL and TOTAL are not shown in the grid,
        /// but View_Click and the Dr/Cr pass read TRANS, DOCUMENT and TOTAL.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();

            DataColumn C_TRANS = new DataColumn("TRANS", typeof(int));
            T.Columns.Add(C_TRANS);

            DataColumn C_DOCUMENT = new DataColumn("DOCUMENT", typeof(int));
            T.Columns.Add(C_DOCUMENT);

            DataColumn C_DATE = new DataColumn("DATE", typeof(DateTime));
            T.Columns.Add(C_DATE);

            DataColumn C_NUMBER = new DataColumn("NUMBER", typeof(string));
            T.Columns.Add(C_NUMBER);

            DataColumn C_DTYPE = new DataColumn("DTYPE", typeof(string));
            T.Columns.Add(C_DTYPE);

            DataColumn C_PART = new DataColumn("PART", typeof(string));
            T.Columns.Add(C_PART);

            DataColumn C_CHEQUE = new DataColumn("CHEQUE", typeof(string));
            T.Columns.Add(C_CHEQUE);

            DataColumn C_DEBIT = new DataColumn("DEBIT", typeof(decimal));
            T.Columns.Add(C_DEBIT);

            DataColumn C_CREDIT = new DataColumn("CREDIT", typeof(decimal));
            T.Columns.Add(C_CREDIT);

            DataColumn C_TRANSORT = new DataColumn("TRANSORT", typeof(string));
            T.Columns.Add(C_TRANSORT);

            DataColumn C_ZEROBAL = new DataColumn("ZEROBAL", typeof(string));
            T.Columns.Add(C_ZEROBAL);

            DataColumn C_TOTAL = new DataColumn("TOTAL", typeof(string));
            T.Columns.Add(C_TOTAL);

            DataColumn C_RUNBAL = new DataColumn("RUNBAL", typeof(decimal));
            T.Columns.Add(C_RUNBAL);

            // Filled on the client after the query, with "Dr" or "Cr" for the sign of RUNBAL. It
            // stays empty on the closing-balance and total rows.
            DataColumn C_DRCR = new DataColumn("DRCR", typeof(string));
            T.Columns.Add(C_DRCR);
        }

        /// <summary>
        /// Adds nine visible columns bound by FieldName to columns of T, then attaches T through
        /// BrowseTable and starts the grid. It therefore needs BuildTable to have run first.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn DC_DATE = new(DGridColumnType.TextBox, ACMGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString
            };
            ACMGrid.Columns.Add(DC_DATE);

            DGridColumn DC_NUMBER = new(DGridColumnType.TextBox, ACMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER"
            };
            ACMGrid.Columns.Add(DC_NUMBER);

            DGridColumn DC_TYPE = new(DGridColumnType.TextBox, ACMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Type",
                ToolTip = "Document Type",
                Footer = "",
                FieldName = "DTYPE"
            };
            ACMGrid.Columns.Add(DC_TYPE);

            DGridColumn DC_PART = new(DGridColumnType.TextBox, ACMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "",
                FieldName = "PART",
                FillGrid = true
            };
            ACMGrid.Columns.Add(DC_PART);

            DGridColumn DC_CHEQUE = new(DGridColumnType.TextBox, ACMGrid)
            {
                DataType = DGridDataType.String,
                Header = "Cheque",
                ToolTip = "Cheque Number",
                Footer = "",
                FieldName = "CHEQUE"
            };
            ACMGrid.Columns.Add(DC_CHEQUE);

            DGridColumn DC_DEBIT = new(DGridColumnType.TextBox, ACMGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Debit",
                Footer = "",
                FieldName = "DEBIT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ACMGrid.Columns.Add(DC_DEBIT);

            DGridColumn DC_CREDIT = new(DGridColumnType.TextBox, ACMGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Credit",
                Footer = "",
                FieldName = "CREDIT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ACMGrid.Columns.Add(DC_CREDIT);

            DGridColumn DC_RUNBAL = new(DGridColumnType.TextBox, ACMGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Balance",
                Footer = "",
                FieldName = "RUNBAL",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ACMGrid.Columns.Add(DC_RUNBAL);

            DGridColumn DC_DRCR = new(DGridColumnType.TextBox, ACMGrid)
            {
                DataType = DGridDataType.String,
                Header = "S",
                Footer = "",
                FieldName = "DRCR",
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            ACMGrid.Columns.Add(DC_DRCR);

            ACMGrid.BrowseData = new BrowseTable(ACMGrid, T);
            ACMGrid.Start();
        }

        private string GetSql()
        {
            string SQL = "";

            SQL += "DECLARE @BALANCE DECIMAL(18,4); ";
            SQL += "DECLARE @DTOTAL DECIMAL(18,4); ";
            SQL += "DECLARE @CTOTAL DECIMAL(18,4); ";

            SQL += "/* Normal Transactions */ ";
            // Regular transactions of the account inside the period. When OACCOUNT is positive,
            // PART comes from GETACCOUNT; otherwise it comes from GETPARTICULARS.
            SQL += "SELECT F.TRANS, F.DOCUMENT, F.DATE, F.NUMBER, ";
            SQL += "ONEX.GETDTYPE(F.DOCUMENT) AS DTYPE, ";
            SQL += "IIF(F.OACCOUNT > 0, ONEX.GETACCOUNT(F.OACCOUNT), ONEX.GETPARTICULARS(F.TRANS, F.OACCOUNT, F.DOCUMENT)) AS PART, ";
            SQL += "ONEX.GETCHEQUE(F.TRANS) AS CHEQUE, ";
            SQL += "F.DEBIT, F.CREDIT, F.TRANSORT, 'A' AS ZEROBAL, 'N' AS TOTAL INTO #LEDGER FROM ONEX.FINTRANS AS F ";
            SQL += "WHERE F.TRANSTYPE = 'R' AND F.ACCOUNT = @ACCOUNT AND F.DOCUMENT <= 9 AND F.DATE >= @FROM AND F.DATE <= @TO; ";

            SQL += "/* Zero Amount Transactions Customer-Supplier */ ";
            SQL += "INSERT INTO #LEDGER (TRANS, DOCUMENT, DATE, NUMBER, DTYPE, PART, CHEQUE, DEBIT, CREDIT, TRANSORT, ZEROBAL, TOTAL) ";
            SQL += "SELECT T.ID, T.DOCUMENT, T.DATE, T.NUMBER, D.DTYPE, ONEX.GETPARTICULARS(T.ID, 0, T.DOCUMENT) AS PART, '' AS CHEQUE, ";
            // Debit and credit come from the document's MOVEMENT. An 'O' document gets the net
            // debit of its non-automatic 'O' lines as DEBIT, and an 'I' document gets the net
            // credit as CREDIT. The other side is 0.
            SQL += "IIF(D.MOVEMENT = 'O', (SELECT SUM(DEBIT - CREDIT) FROM ONEX.FINTRANS WHERE TRANS = T.ID AND TYPE = 'O' AND AUTOMATIC = 'N'),0) AS DEBIT, ";
            SQL += "IIF(D.MOVEMENT = 'I', (SELECT SUM(CREDIT - DEBIT) FROM ONEX.FINTRANS WHERE TRANS = T.ID AND TYPE = 'O' AND AUTOMATIC = 'N'),0) AS CREDIT, ";
            SQL += "T.TRANSORT, 'A' AS ZEROBAL, 'N' AS TOTAL ";
            SQL += "FROM ONEX.TRANS AS T ";
            SQL += "INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID ";
            SQL += "WHERE T.TYPE = 'R' AND T.ACCOUNT = @ACCOUNT AND T.AMOUNT = 0 AND T.DOCUMENT >= 4 AND T.DOCUMENT <= 9 AND T.DATE >= @FROM AND T.DATE <= @TO; ";

            SQL += "/* Zero Amount Transactions Cash or Bank */ ";
            SQL += "INSERT INTO #LEDGER (TRANS, DOCUMENT, DATE, NUMBER, DTYPE, PART, CHEQUE, DEBIT, CREDIT, TRANSORT, ZEROBAL, TOTAL) ";
            SQL += "SELECT T.ID, T.DOCUMENT, T.DATE, T.NUMBER, ";
            SQL += "ONEX.GETDTYPE(F.DOCUMENT) AS DTYPE, A.NAME AS PART, '' AS CHEQUE, ";
            // Debit and credit are swapped from the FINTRANS line, so a credit on that line
            // appears as a debit here. These rows get ZEROBAL 'B', so they sort after 'A' rows
            // that share a TRANSORT.
            SQL += "F.CREDIT AS DEBIT, F.DEBIT AS CREDIT, ";
            SQL += "F.TRANSORT, 'B' AS ZEROBAL, 'N' AS TOTAL ";
            SQL += "FROM ONEX.TRANS AS T ";
            SQL += "INNER JOIN ONEX.FINTRANS AS F ON F.TRANS = T.ID ";
            SQL += "INNER JOIN ONEX.ACCOUNT AS A ON F.ACCOUNT = A.ID ";
            SQL += "WHERE T.TYPE = 'R' AND T.ACCOUNT = @ACCOUNT AND T.AMOUNT = 0 AND T.DOCUMENT >= 4 AND T.DOCUMENT <= 9 AND ";
            SQL += "F.TYPE = 'O' AND F.AUTOMATIC = 'N' AND F.TRANSTYPE = 'R' AND F.DATE >= @FROM AND F.DATE <= @TO; ";

            SQL += "/* Opening Balance */ ";
            // A non-negative opening balance goes to DEBIT and a negative one to CREDIT as a
            // positive amount. For example, -500 gives DEBIT 0 and CREDIT 500. Its TRANSORT comes
            // from GETDATESORT of 2000-01-01.
            SQL += "SELECT @BALANCE = ONEX.GETACCOUNTBAL (@ACCOUNT,@FROM,'O',@GROUPING); ";
            SQL += "INSERT INTO #LEDGER (TRANS, DOCUMENT, DATE, NUMBER, DTYPE, PART, CHEQUE, DEBIT, CREDIT, TRANSORT, ZEROBAL, TOTAL) ";
            SQL += "VALUES ( 0, 0, NULL, '', '', 'Opening Balance','', ";
            SQL += "IIF(@BALANCE >= 0, @BALANCE, 0), IIF(@BALANCE < 0, -1 * @BALANCE, 0),ONEX.GETDATESORT('2000-01-01'),'A','N'); ";

            // The SUM subqueries in the zero-amount insert can give NULL when no lines match.
            // Setting these to 0 keeps each row's DEBIT minus CREDIT a number, both for display
            // and for the running sum.
            SQL += "UPDATE #LEDGER SET DEBIT = 0 WHERE DEBIT IS NULL; ";
            SQL += "UPDATE #LEDGER SET CREDIT = 0 WHERE CREDIT IS NULL; ";

            SQL += "/* Running Balance */ ";
            SQL += "SELECT *, ";
            // Cumulative DEBIT minus CREDIT in TRANSORT, then ZEROBAL, order. For example, an
            // opening DEBIT of 100 followed by a row with CREDIT 250 gives RUNBAL 100, then -150.
            SQL += "SUM(DEBIT - CREDIT) OVER(ORDER BY TRANSORT,ZEROBAL ROWS UNBOUNDED PRECEDING) AS RUNBAL ";
            SQL += "INTO #REPORT ";
            SQL += "FROM #LEDGER; ";

            SQL += "/* Closing Balances */ ";
            SQL += "SET @BALANCE = 0; ";
            // The closing and total rows are inserted into #REPORT after RUNBAL is computed, so
            // they never affect the running balance. They carry RUNBAL 0 and TOTAL 'Y'.
            SQL += "SELECT @BALANCE = ONEX.GETACCOUNTBAL (@ACCOUNT,@TO,'R',@GROUPING); ";
            SQL += "INSERT INTO #REPORT (TRANS, DOCUMENT, DATE, NUMBER, DTYPE, PART, CHEQUE, DEBIT, CREDIT, TRANSORT, ZEROBAL, TOTAL, RUNBAL) ";
            SQL += "VALUES ( 0, 0, NULL, '', '', 'Closing Balance','', ";
            // Closing balance goes to the opposite side from the opening balance. A non-negative
            // balance goes to CREDIT and a negative one to DEBIT as a positive amount. For
            // example, 1200 gives CREDIT 1200.
            SQL += "IIF(@BALANCE < 0, -1 * @BALANCE, 0), IIF(@BALANCE >= 0, @BALANCE, 0), ONEX.GETDATESORT('2999-12-31'),'A','Y',0 ); ";

            // The totals sum every row of #REPORT, including the opening and closing balance rows.
            SQL += "SELECT @DTOTAL = SUM(DEBIT), @CTOTAL = SUM(CREDIT) FROM #REPORT; ";
            SQL += "INSERT INTO #REPORT (TRANS, DOCUMENT, DATE, NUMBER, DTYPE, PART, CHEQUE, DEBIT, CREDIT, TRANSORT, ZEROBAL, TOTAL, RUNBAL) ";
            // Shares TRANSORT with the closing row, but ZEROBAL 'B' makes it sort after that row
            // in the final ORDER BY.
            SQL += "VALUES ( 0, 0, NULL, '', '', 'T O T A L','', @DTOTAL, @CTOTAL, ONEX.GETDATESORT('2999-12-31'),'B','Y',0 ); ";

            SQL += "SELECT *, '' AS DRCR FROM #REPORT ORDER BY TRANSORT,ZEROBAL;";

            return SQL;
        }

        /// <summary>
        /// Returns true only when the query succeeds and T is refilled. On any failure the error is
        /// shown and false is returned. In every case the finally block closes the connection,
        /// re-enables the window and resets the grid.
        /// </summary>
        private async Task<bool> GetReportAsync()
        {
            bool IsReportGenerated = false;
            // Rows are cleared before validation, so a failed run leaves the grid empty instead of
            // showing stale data.
            T.Rows.Clear();
            SqlConnection Connection = null;

            try
            {
                StartWait();
                // Both checks throw into the catch below, so a missing account or an inverted
                // period shows a message and goes through the same cleanup.
                if (Account.ID == 0)
                    throw new DorlenoException("Account\nis not selected !");

                if (From.Date.Value.GetJustDate() > To.Date.Value.GetJustDate())
                    throw new DorlenoException("Invalid Period !");

                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new(GetSql(), Connection);
                Command.Parameters.AddWithValue("@ACCOUNT", Account.ID);
                Command.Parameters.AddWithValue("@FROM", From.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@TO", To.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@GROUPING", Settings.AccountGrouping);
                // A value of 0 removes the SqlCommand time limit, so a long ledger query is not
                // cut off.
                Command.CommandTimeout = 0;

                DataTable TABLE = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                //Do calculate DR/CR for Running Balance
                foreach (DataRow ROW in TABLE.Rows)      //Do not use DataTable.Select on running sum 
                {
                    // Rows with TOTAL "Y" are the closing and total rows. They keep RUNBAL 0 and
                    // an empty DRCR. Each other row starts as "Dr".
                    if ((string)ROW["TOTAL"] != "Y")
                    {
                        ROW["DRCR"] = "Dr";
                        // A negative balance is shown as its absolute value marked "Cr". For
                        // example, -150 becomes 150 Cr.
                        decimal BALANCE = (decimal)ROW["RUNBAL"];
                        if (BALANCE < 0)
                        {
                            ROW["RUNBAL"] = Math.Abs(BALANCE);
                            ROW["DRCR"] = "Cr";
                        }
                    }
                }

                Utility.CopyTable(TABLE, T);
                WinExtension.SetTableSubCaption(this, Account.EntityName + " : " + From.Date.Value.Date.GetJustDate().ToLongDateString() + " to " + To.Date.Value.Date.GetJustDate().ToLongDateString());

                IsReportGenerated = true;
            }
            catch (Exception EX)
            {
                IsReportGenerated = false;
                ExceptionMessage.ShowError(EX, this.Title);
            }
            finally
            {
                // Runs even when validation fails before any connection is opened, in which case
                // Connection is still null.
                ConnectionString.CloseConnection(Connection);
                StopWait();
                Updated.Text = Utility.GetUpdatedTime();
                ACMGrid.Reset();
                PushFocus();
            }

            return IsReportGenerated;
        }

        /// <summary>
        /// Opening, closing and total rows carry TRANS 0 and DOCUMENT 0, so the check below skips
        /// them and only real transactions open a document.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (ACMGrid.HasRows())
            {
                try
                {
                    int GUID = 0;
                    int DTYPE = 0;

                    DataRow ROW = ACMGrid.GetCurrentDataRow();
                    if (ROW != null)
                    {
                        GUID = (int)ROW["TRANS"];
                        DTYPE = (int)ROW["DOCUMENT"];
                        if (GUID > 0 && DTYPE > 0)
                            DocumentView.ViewDocument(Document.GetDocument(DTYPE), DocumentClass.Regular, GUID, this, true);
                    }
                }
                catch (Exception EX)
                {
                    ExceptionMessage.ShowError(EX, this.Title);
                }
            }
            PushFocus();
        }
    }
}

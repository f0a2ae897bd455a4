/*
 * Shows a ledger statement for one account over a date range in a grid. On load, BuildTable
 * creates the empty DataTable T and StartGrid binds the grid columns to its fields, but no data is
 * fetched until Refresh is clicked. GetReportAsync checks the inputs, runs the batch from GetSql,
 * marks each running balance as Dr or Cr, and copies the result into T while the window is
 * disabled. View_Click opens the document behind the selected row.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Dorleno.OtherReports
{
    public partial class AccountStatement
    {
        /// <summary>
        /// Backing table for the grid. BuildTable creates it once and each report run refills it in
        /// place, so the BrowseTable that StartGrid builds over it stays valid.
        /// </summary>
        DataTable T;
        public AccountStatement()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // BuildTable must run first, because StartGrid wraps T in the grid's BrowseTable.
                BuildTable();
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }

        private void OK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        public void PushFocus()
        {
            ACMGrid.Focus();
        }

        private void StartWait()
        {
            // Disabling the whole window blocks a second Refresh while a query is running.
            // StopWait enables it again.
            this.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = System.Windows.Visibility.Visible;
        }

        private void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = System.Windows.Visibility.Hidden;
            this.IsEnabled = true;
        }

        private void Refresh_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The returned Task is not awaited; GetReportAsync reports its own errors.
            GetReportAsync();
        }

        /// <summary>
        /// Defines T's fourteen columns, whose names match the final SELECT of GetSql. That
        /// includes DRCR, which the query returns as an empty string and GetReportAsync fills in.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();

            //0-3-TRANS,DOCUMENT,DATE,NUMBER
            DataColumn DC = new DataColumn("TRANS", typeof(int));
            T.Columns.Add(DC);

            DC = new DataColumn("DOCUMENT", typeof(int));
            T.Columns.Add(DC);

            DC = new DataColumn("DATE", typeof(DateTime));
            T.Columns.Add(DC);

            DC = new DataColumn("NUMBER", typeof(string));
            T.Columns.Add(DC);

            //4-6-DTYPE,PART,CHEQUE
            DC = new DataColumn("DTYPE", typeof(string));
            T.Columns.Add(DC);

            DC = new DataColumn("PART", typeof(string));
            T.Columns.Add(DC);

            DC = new DataColumn("CHEQUE", typeof(string));
            T.Columns.Add(DC);

            //7-11-DEBIT,CREDIT,TRANSORT,ZEROBAL,TOTAL
            DC = new DataColumn("DEBIT", typeof(decimal));
            T.Columns.Add(DC);

            DC = new DataColumn("CREDIT", typeof(decimal));
            T.Columns.Add(DC);

            DC = new DataColumn("TRANSORT", typeof(string));
            T.Columns.Add(DC);

            DC = new DataColumn("ZEROBAL", typeof(string));
            T.Columns.Add(DC);

            DC = new DataColumn("TOTAL", typeof(string));
            T.Columns.Add(DC);

            //12-13-RUNBAL,DRCR
            DC = new DataColumn("RUNBAL", typeof(decimal));
            T.Columns.Add(DC);

            DC = new DataColumn("DRCR", typeof(string));
            T.Columns.Add(DC);
        }

        /// <summary>
        /// Nine of T's columns are shown. TRANS, DOCUMENT, TRANSORT, ZEROBAL and TOTAL stay hidden,
        /// but View_Click and GetReportAsync read TRANS, DOCUMENT and TOTAL from the rows.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn DCL;

            DCL = new DGridColumn(DGridColumnType.TextBox, ACMGrid);
            DCL.DataType = DGridDataType.DateTime;
            DCL.Header = "Date";
            DCL.Footer = "";
            DCL.FieldName = "DATE";
            DCL.FormatString = Settings.Global.DateFormatString;
            ACMGrid.Columns.Add(DCL);

            DCL = new DGridColumn(DGridColumnType.TextBox, ACMGrid);
            DCL.DataType = DGridDataType.String;
            DCL.Header = "Number";
            DCL.Footer = "";
            DCL.FieldName = "NUMBER";
            ACMGrid.Columns.Add(DCL);

            DCL = new DGridColumn(DGridColumnType.TextBox, ACMGrid);
            DCL.DataType = DGridDataType.String;
            DCL.Header = "Type";
            DCL.ToolTip = "Document Type";
            DCL.Footer = "";
            DCL.FieldName = "DTYPE";
            ACMGrid.Columns.Add(DCL);

            DCL = new DGridColumn(DGridColumnType.TextBox, ACMGrid);
            DCL.DataType = DGridDataType.String;
            DCL.Header = "Particulars";
            DCL.Footer = "";
            DCL.FieldName = "PART";
            DCL.FillGrid = true;
            ACMGrid.Columns.Add(DCL);

            DCL = new DGridColumn(DGridColumnType.TextBox, ACMGrid);
            DCL.DataType = DGridDataType.String;
            DCL.Header = "Cheque";
            DCL.ToolTip = "Cheque Number";
            DCL.Footer = "";
            DCL.FieldName = "CHEQUE";
            ACMGrid.Columns.Add(DCL);

            DCL = new DGridColumn(DGridColumnType.TextBox, ACMGrid);
            DCL.DataType = DGridDataType.Decimal;
            DCL.Header = "Debit";
            DCL.Footer = "";
            DCL.FieldName = "DEBIT";
            DCL.FormatString = Settings.Global.NumberFormat;
            DCL.CoerceDecimal = Utility.CoerceDecimal;
            DCL.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            ACMGrid.Columns.Add(DCL);

            DCL = new DGridColumn(DGridColumnType.TextBox, ACMGrid);
            DCL.DataType = DGridDataType.Decimal;
            DCL.Header = "Credit";
            DCL.Footer = "";
            DCL.FieldName = "CREDIT";
            DCL.FormatString = Settings.Global.NumberFormat;
            DCL.CoerceDecimal = Utility.CoerceDecimal;
            DCL.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            ACMGrid.Columns.Add(DCL);

            DCL = new DGridColumn(DGridColumnType.TextBox, ACMGrid);
            DCL.DataType = DGridDataType.Decimal;
            DCL.Header = "Balance";
            DCL.Footer = "";
            DCL.FieldName = "RUNBAL";
            DCL.FormatString = Settings.Global.NumberFormat;
            DCL.CoerceDecimal = Utility.CoerceDecimal;
            DCL.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            ACMGrid.Columns.Add(DCL);

            // Shows DRCR, the Dr or Cr side that GetReportAsync gives to the magnitude in the
            // Balance column.
            DCL = new DGridColumn(DGridColumnType.TextBox, ACMGrid);
            DCL.DataType = DGridDataType.String;
            DCL.Header = "S";
            DCL.Footer = "";
            DCL.FieldName = "DRCR";
            DCL.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            ACMGrid.Columns.Add(DCL);

            ACMGrid.BrowseData = new BrowseTable(ACMGrid, T);
            ACMGrid.Start();
        }

        private string GetSql()
        {
            // For the opening row, a positive @BALANCE goes to DEBIT and a negative one to CREDIT
            // as its magnitude: 150 gives 150/0 and -40 gives 0/40. The closing row uses the
            // opposite sides, so 150 there gives 0/150. NULL amounts, such as from a subquery that
            // matches no rows, are set to 0 before the running sum. RUNBAL is the cumulative DEBIT
            // - CREDIT in report order. The closing and total rows come afterwards with RUNBAL 0,
            // and the total sums every earlier row, opening and closing included.
            return @"DECLARE @BALANCE DECIMAL(18,4);
DECLARE @DTOTAL DECIMAL(18,4);
DECLARE @CTOTAL DECIMAL(18,4);

/* Normal Transactions */
SELECT F.TRANS,
	F.DOCUMENT,
	F.DATE,
	F.NUMBER,
	ONEX.GETDTYPE(F.DOCUMENT) AS DTYPE,
	IIF(F.OACCOUNT > 0, ONEX.GETACCOUNT(F.OACCOUNT), ONEX.GETPARTICULARS(F.TRANS, F.OACCOUNT, F.DOCUMENT)) AS PART,
	ONEX.GETCHEQUE(F.TRANS) AS CHEQUE,
    F.DEBIT,
    F.CREDIT,
	F.TRANSORT,
    'A' AS ZEROBAL,
	'N' AS TOTAL
INTO #LEDGER
FROM ONEX.FINTRANS AS F
WHERE F.TRANSTYPE = 'R'
AND F.ACCOUNT = @ACCOUNT
AND F.DOCUMENT <= 9
AND F.DATE >= @FROM
AND F.DATE <= @TO;

/* Zero Amount Transactions Customer-Supplier */
INSERT INTO #LEDGER
(TRANS, DOCUMENT, DATE, NUMBER, DTYPE, PART, CHEQUE, DEBIT, CREDIT, TRANSORT, ZEROBAL, TOTAL)
SELECT T.ID,
T.DOCUMENT,
T.DATE,
T.NUMBER,
D.DTYPE,
ONEX.GETPARTICULARS(T.ID, 0, T.DOCUMENT) AS PART,
'' AS CHEQUE,
IIF(D.MOVEMENT = 'O',(SELECT SUM(DEBIT - CREDIT) FROM ONEX.FINTRANS WHERE TRANS = T.ID AND TYPE = 'O' AND AUTOMATIC = 'N'),0) AS DEBIT,
IIF(D.MOVEMENT = 'I',(SELECT SUM(CREDIT - DEBIT) FROM ONEX.FINTRANS WHERE TRANS = T.ID AND TYPE = 'O' AND AUTOMATIC = 'N'),0) AS CREDIT,
T.TRANSORT,
'A' AS ZEROBAL,
'N' AS TOTAL
FROM ONEX.TRANS AS T
INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID
WHERE T.TYPE = 'R'
AND T.ACCOUNT = @ACCOUNT
AND T.AMOUNT = 0
AND T.DOCUMENT >= 4
AND T.DOCUMENT <= 9
AND T.DATE >= @FROM
AND T.DATE <= @TO;

/* Zero Amount Transactions Cash or Bank */
INSERT INTO #LEDGER (TRANS, DOCUMENT, DATE, NUMBER, DTYPE, PART, CHEQUE, DEBIT, CREDIT, TRANSORT, ZEROBAL, TOTAL)
SELECT T.ID,
T.DOCUMENT,
T.DATE,
T.NUMBER,
ONEX.GETDTYPE(F.DOCUMENT) AS DTYPE,
A.NAME AS PART,
'' AS CHEQUE,
F.CREDIT AS DEBIT,
F.DEBIT AS CREDIT,
F.TRANSORT,
'B' AS ZEROBAL,
'N' AS TOTAL
FROM ONEX.TRANS AS T
INNER JOIN ONEX.FINTRANS AS F ON F.TRANS = T.ID
INNER JOIN ONEX.ACCOUNT AS A ON F.ACCOUNT = A.ID
WHERE T.TYPE = 'R'
AND T.ACCOUNT = @ACCOUNT
AND T.AMOUNT = 0
AND T.DOCUMENT >= 4
AND T.DOCUMENT <= 9
AND F.TYPE = 'O'
AND F.AUTOMATIC = 'N'
AND F.TRANSTYPE = 'R'
AND F.DATE >= @FROM
AND F.DATE <= @TO;

/* Opening Balance */
SELECT @BALANCE = ONEX.GETACCOUNTBAL (@ACCOUNT, @FROM, 'O', @GROUPING);
INSERT INTO #LEDGER (TRANS, DOCUMENT, DATE, NUMBER, DTYPE, PART, CHEQUE, DEBIT, CREDIT, TRANSORT, ZEROBAL, TOTAL)
VALUES (0, 0, NULL, '', '', 'Opening Balance', '', IIF(@BALANCE >= 0, @BALANCE, 0), IIF(@BALANCE < 0, -1 * @BALANCE, 0), ONEX.GETDATESORT('2000-01-01'), 'A', 'N');

UPDATE #LEDGER SET DEBIT = 0 WHERE DEBIT IS NULL;
UPDATE #LEDGER SET CREDIT = 0 WHERE CREDIT IS NULL;

/* Running Balance */
SELECT *, SUM(DEBIT - CREDIT) OVER(ORDER BY TRANSORT, ZEROBAL ROWS UNBOUNDED PRECEDING) AS RUNBAL
INTO #REPORT FROM #LEDGER;

/* Closing Balances */
SET @BALANCE = 0;
SELECT @BALANCE = ONEX.GETACCOUNTBAL (@ACCOUNT, @TO, 'R', @GROUPING);
INSERT INTO #REPORT (TRANS, DOCUMENT, DATE, NUMBER, DTYPE, PART, CHEQUE, DEBIT, CREDIT, TRANSORT, ZEROBAL, TOTAL, RUNBAL)
VALUES (0, 0, NULL, '', '', 'Closing Balance', '', IIF(@BALANCE < 0, -1 * @BALANCE, 0), IIF(@BALANCE >= 0, @BALANCE, 0), ONEX.GETDATESORT('2999-12-31'), 'A', 'Y', 0);

SELECT @DTOTAL = SUM(DEBIT), @CTOTAL = SUM(CREDIT) FROM #REPORT;
INSERT INTO #REPORT (TRANS, DOCUMENT, DATE, NUMBER, DTYPE, PART, CHEQUE, DEBIT, CREDIT, TRANSORT, ZEROBAL, TOTAL, RUNBAL)
VALUES (0, 0, NULL, '', '', 'T O T A L', '', @DTOTAL, @CTOTAL, ONEX.GETDATESORT('2999-12-31'), 'B', 'Y', 0);

SELECT *, '' AS DRCR FROM #REPORT ORDER BY TRANSORT, ZEROBAL;";
        }

        /// <summary>
        /// Returns true only if the query ran and T was refilled. Any failure, including the checks
        /// below, is shown as an error and returns false. T is cleared first, so after a failure
        /// the grid is empty instead of showing the previous report.
        /// </summary>
        private async Task<bool> GetReportAsync()
        {
            bool Result = false;
            T.Rows.Clear();
            SqlConnection Connection = null;

            try
            {
                StartWait();

                // ID 0 means no account is chosen. The catch below shows the exception message.
                if (Account.ID == 0)
                    throw new DorlenoException("Account\nis not selected !");

                // Only the dates are compared, so a one-day period is accepted.
                if (From.Date.Value.GetJustDate() > To.Date.Value.GetJustDate())
                    throw new DorlenoException("Invalid Period !");

                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand C = new SqlCommand(GetSql(), Connection);
                C.Parameters.AddWithValue("@ACCOUNT", Account.ID);
                C.Parameters.AddWithValue("@FROM", From.Date.Value.Date.GetJustDate());
                C.Parameters.AddWithValue("@TO", To.Date.Value.Date.GetJustDate());
                C.Parameters.AddWithValue("@GROUPING", Settings.AccountGrouping);
                // A value of 0 removes the command time limit, so a long statement is never
                // stopped by a timeout.
                C.CommandTimeout = 0;

                DataTable D = await AsyncSQL.GetTable(new SqlDataAdapter(C));

                foreach (DataRow R in D.Rows)
                {
                    // Closing and total rows (TOTAL 'Y') keep RUNBAL 0 and an empty DRCR.
                    if ((string)R["TOTAL"] != "Y")
                    {
                        R["DRCR"] = "Dr";

                        decimal Amount = (decimal)R["RUNBAL"];

                        // A negative running balance is shown as its magnitude with Cr: -250
                        // becomes 250 Cr. Zero and positive balances stay Dr.
                        if (Amount < 0)
                        {
                            R["RUNBAL"] = Math.Abs(Amount);
                            R["DRCR"] = "Cr";
                        }
                    }
                }

                // Copies into T instead of replacing it, because the grid's BrowseTable is bound
                // to T.
                Utility.CopyTable(D, T);
                this.SetTableSubCaption(Account.EntityName + " : " + From.Date.Value.Date.GetJustDate().ToLongDateString() + " to " + To.Date.Value.Date.GetJustDate().ToLongDateString());

                Result = true;
            }
            catch (Exception e)
            {
                Result = false;
                ExceptionMessage.ShowError(e, this.Title);
            }
            finally
            {
                // The finally block runs on success and on failure, so the window is always
                // enabled again and the grid is reset and refocused.
                Connection.CloseConnection();
                StopWait();
                Updated.Text = Utility.GetUpdatedTime();
                ACMGrid.Reset();
                PushFocus();
            }

            return Result;
        }

        private void View_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ACMGrid.HasRows())
            {
                try
                {
                    int Trans = 0;
                    int Document = 0;
                    DataRow R = ACMGrid.GetCurrentDataRow();

                    if (R != null)
                    {
                        // Opening, closing and total rows carry TRANS and DOCUMENT 0, so the check
                        // below gives them no document to open.
                        Trans = (int)R["TRANS"];
                        Document = (int)R["DOCUMENT"];

                        if (Trans > 0 && Document > 0)
                            DocumentView.ViewDocument(Document.GetDocument(), DocumentClass.Regular, Trans, this, true);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }
    }
}

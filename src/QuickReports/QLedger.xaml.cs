/*
 * Shows one account's posted transactions for a date range in a grid and, when Params.Ledger is
 * set, wraps them in opening and closing balance rows with debit and credit totals in the footers.
 * Window_Loaded builds the DataTable T, binds it to the grid and seeds the account and date boxes
 * from Params, then DrawLedgerAsync refills T from the database on load, on Refresh and after a
 * Balances drill-down. The Started flag is shared: it is cleared while T is rebuilt, so
 * GridAfterPaint skips reading narration then, and its final value enables or disables the
 * Balances button.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using Dorleno.FinancialReports;

namespace Dorleno.QuickReports
{
	public partial class LedgerQShow : Window
	{ 
		public DateTime FromDate;
		public DateTime ToDate;
		/// <summary>
		/// Set by DrawLedgerAsync in ledger mode to the first year in Settings.FinYears that spans
		/// the whole chosen period; Balances_Click passes its ID to AccountBalances.
		/// </summary>
		public FinancialYear FinancialYear;
		/// <summary>
		/// Supplies the account, start and end dates, the Ledger flag that switches on balance rows
		/// and totals, and DrawReport, which makes the window draw at once when loaded.
		/// </summary>
		public LedgerParams Params;
		/// <summary>
		/// Rows of the grid: refilled by DrawLedgerAsync and read by the grid callbacks.
		/// </summary>
		DataTable T;
        public bool Started;

        public LedgerQShow()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #region Loading Entry Form
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
			try
			{
				HelpBox.ToolTip = Document.GetVisuals();
				// BuildTable must run before StartGrid, which binds the grid's BrowseTable to T.
				BuildTable();
				StartGrid();
				Title = Params.Ledger ? "Ledger" : "Transactions";
				Account.ID = Params.Account;
				Account.EntityName = Params.AccountName;
				From.OriginalDate = Params.Start;
				To.OriginalDate = Params.End;
				if (Params.DrawReport)
					DrawLedgerAsync();
			}
			catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title); 
			}
			Started = true;
			PushFocus();
		}

        private void PushFocus()
        {
            LedgerQGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
		#endregion
		#region Wait
		public void StartWait()
		{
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
        #endregion
        #region Grid
        /// <summary>
        /// Column names and types line up with the aliases in the transaction query and with the
        /// FieldName of each grid column; TRANS, DOCUMENT, DNAR and BOLD are kept for logic and
        /// narration rather than shown as columns.
        /// </summary>
        public void BuildTable()
        {
			T = new DataTable();

			DataColumn Column = new DataColumn("TRANS", typeof(int));
			T.Columns.Add(Column);
			Column = new DataColumn("DOCUMENT", typeof(int));
			T.Columns.Add(Column);
			Column = new DataColumn("DATE", typeof(DateTime));
			T.Columns.Add(Column);
			Column = new DataColumn("DTYPE", typeof(string));
			T.Columns.Add(Column);
			Column = new DataColumn("NUMBER", typeof(string));
			T.Columns.Add(Column);
			Column = new DataColumn("PART", typeof(string));
			T.Columns.Add(Column);
			Column = new DataColumn("DEBIT", typeof(decimal));
			T.Columns.Add(Column);
			Column = new DataColumn("CREDIT", typeof(decimal));
			T.Columns.Add(Column);
			Column = new DataColumn("CHEQUE", typeof(string));
			T.Columns.Add(Column);
			Column = new DataColumn("REFDATE", typeof(DateTime));
			T.Columns.Add(Column);
			Column = new DataColumn("REFNUMBER", typeof(string));
			T.Columns.Add(Column);
			Column = new DataColumn("RECONCILED", typeof(string));
			T.Columns.Add(Column);
			Column = new DataColumn("RECONDATE", typeof(DateTime));
			T.Columns.Add(Column);
			Column = new DataColumn("LNAR", typeof(string));
			T.Columns.Add(Column);
			Column = new DataColumn("DNAR", typeof(string));
			T.Columns.Add(Column);
			Column = new DataColumn("BOLD", typeof(string));
			T.Columns.Add(Column);
		}
		/// <summary>
		/// Used for the opening and closing balance rows: TRANS and DOCUMENT of 0 make ViewDocument
		/// skip them, and DEBIT and CREDIT stay null until the caller fills one side.
		/// </summary>
		DataRow GetNewRow()
        {
			DataRow Row = T.NewRow();

			Row["TRANS"] = 0;
			Row["DOCUMENT"] = 0;
			Row["DNAR"] = "";
			Row["BOLD"] = "N";
			return Row;
		}
		public void StartGrid()
        {
			DGridColumn C = new DGridColumn(DGridColumnType.TextBox, LedgerQGrid);
			C.DataType = DGridDataType.DateTime;
			C.Header = "Date";
			C.Footer = "";
			C.FieldName = "DATE";
			C.FormatString = Settings.Global.DateFormatString;
			LedgerQGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, LedgerQGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Type";
			C.ToolTip = "Document Type";
			C.Footer = "";
			C.FieldName = "DTYPE";
			LedgerQGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, LedgerQGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Number";
			C.Footer = "";
			C.FieldName = "NUMBER";
			LedgerQGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, LedgerQGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Particulars";
			// Debit and Credit footers hold the running totals only in ledger mode;
			// DrawLedgerAsync resets them to zero and then writes the final totals.
			C.Footer = "T O T A L";
			C.FieldName = "PART";
			C.FillGrid = true;
			LedgerQGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, LedgerQGrid);
			C.DataType = DGridDataType.Decimal;
			C.Header = "Debit";
			C.Footer = "";
			C.FieldName = "DEBIT";
			C.FormatString = Settings.Global.NumberFormat;
			C.HorizontalContentAlignment = HorizontalAlignment.Right;
			LedgerQGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, LedgerQGrid);
			C.DataType = DGridDataType.Decimal;
			C.Header = "Credit";
			C.Footer = "";
			C.FieldName = "CREDIT";
			C.FormatString = Settings.Global.NumberFormat;

			C.HorizontalContentAlignment = HorizontalAlignment.Right;
			LedgerQGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, LedgerQGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Cheque";
			C.Footer = "";
			C.FieldName = "CHEQUE";
			LedgerQGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, LedgerQGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Ref.No.";
			C.ToolTip = "Reference Number";
			C.Footer = "";
			C.FieldName = "REFNUMBER";
			LedgerQGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, LedgerQGrid);
			C.DataType = DGridDataType.DateTime;
			C.Header = "Ref.Date";
			C.ToolTip = "Reference Date";
			C.Footer = "";
			C.FieldName = "REFDATE";
			C.FormatString = Settings.Country.DateFormat;
			LedgerQGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.CheckBox, LedgerQGrid);
			C.Header = "R";
			C.ToolTip = "Reconciled";
			C.Footer = "";
			C.FieldName = "RECONCILED";
			// The checkbox is ticked only when the stored value is exactly "Y".
			C.GetBool = (string S) => S == "Y";
			C.HorizontalContentAlignment = HorizontalAlignment.Center;
			LedgerQGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, LedgerQGrid);
			C.DataType = DGridDataType.DateTime;
			C.Header = "R. Date";
			C.ToolTip = "Date of Reconciliation";
			C.Footer = "";
			C.FieldName = "RECONDATE";
			C.FormatString = Settings.Country.DateFormat;
			LedgerQGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, LedgerQGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Narration";
			C.Footer = "";
			C.FieldName = "LNAR";
			LedgerQGrid.Columns.Add(C);

			LedgerQGrid.BrowseData = new BrowseTable(LedgerQGrid, T);

			DGridCellProperties P = new DGridCellProperties();
			P.Foreground = AllColors.GeneralHighlight;
			LedgerQGrid.DGridRowProperties = P;
			LedgerQGrid.DGridIsDesiredRow = IsHighlighted;
			LedgerQGrid.AfterPaintAction = GridAfterPaint;
			LedgerQGrid.ProcessKey = ProcessKey;
			LedgerQGrid.Start();
		}
        /// <summary>
        /// Rows whose BOLD is "Y" get the highlight foreground; the query returns an empty string
        /// and GetNewRow sets "N", so only balance rows marked "Y" are highlighted.
        /// </summary>
        public bool IsHighlighted(object o)
		{
			DataRow Row = (DataRow)o;

			string S = (string)Row["BOLD"];
			return S == "Y";
		}
		/// <summary>
		/// Shows the document narration of the current row below the grid, and leaves it blank
		/// while Started is false so the table is not read during a reload.
		/// </summary>
		public void GridAfterPaint(DGrid Grid)
		{
            Narration.Text = "";
            if (Started && LedgerQGrid.HasRows())
            {
                DataRow Row = (DataRow)LedgerQGrid.GetCurrentDataRow();
                if (Row != null)
                {
                    Narration.Text = (string)Row["DNAR"];
                }
            }
		}

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            DrawLedgerAsync();
        }

        /// <summary>
        /// Returns true when the key was handled here: Enter opens the current document only while
        /// the grid has focus, Escape closes the window.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
		{
			bool Processed = false;
			DGridColumn Column = Grid.ActiveColumns[Grid.CurrentColumn];

			switch (Key)
			{
				case Key.Enter:
                    if (LedgerQGrid.HasFocus)
                    {
                        ViewDocument();
                        Processed = true;
                    }
                    break;

                case Key.Escape:
					Close();
					Processed = true;
					break;
			}
			return Processed;
		}
		#endregion
		#region Start
		/// <summary>
		/// Returns true only when the whole load finished without an exception; the window is
		/// disabled between StartWait and StopWait, and StopWait sits in finally so the window is
		/// enabled again even when loading fails.
		/// </summary>
		public async Task<bool> DrawLedgerAsync()
		{
            Started = false;
            Narration.Text = "";
            Status.Text = "";
            FromDate = DateExtension.GetJustDate(From.Date.Value);
            ToDate = DateExtension.GetJustDate(To.Date.Value);
            StartWait();
			SqlConnection Connection = null;

			try
			{
                // Clearing first means a failed reload leaves an empty grid rather than rows from
                // the previous period.
                T.Rows.Clear();
				if (Params.Ledger)
				{
					LedgerQGrid.GetColumn("DEBIT").Footer = 0.ToString(Settings.Global.NumberFormat);
					LedgerQGrid.GetColumn("CREDIT").Footer = 0.ToString(Settings.Global.NumberFormat);
                    FinancialYear = null;
                    // A period that crosses two financial years matches no entry and is rejected,
                    // since each year must contain both FromDate and ToDate.
                    foreach (FinancialYear FinYear_ in Settings.FinYears)
                    {
                        if (FinYear_.StartDate <= FromDate && FinYear_.EndDate >= ToDate)
                        {
                            FinancialYear = FinYear_;
                            break;
                        }
                    }
                    if (FinancialYear == null)
                    {
                        throw new DorlenoException("Invalid period !");
                    }
                }

                if (FromDate > To.Date.Value || FromDate < Settings.StartAllDate || ToDate > Settings.EndAllDate)
                {
                    throw new DorlenoException("Invalid period !");
                }

                string Sql = "";
				decimal Balance = 0;
                Connection = await ConnectionString.GetConnectionAsync();

				SqlCommand Command = new SqlCommand(Sql, Connection);
				// In SqlClient a timeout of 0 means the command may run with no time limit.
				Command.CommandTimeout = 0;
                
                if (Params.Ledger)
				{
					// Fetches the balance as at FromDate under the current account grouping; a
					// positive value becomes a debit opening row and a negative one a credit row.
					Sql = "SELECT ONEX.GETACCOUNTBAL(@ACCOUNT, @DATE, 'O', @GROUPING);";
					Command.CommandText = Sql;
					Command.Parameters.AddWithValue("@ACCOUNT", Account.ID);
					Command.Parameters.AddWithValue("@DATE", FromDate);
					Command.Parameters.AddWithValue("@GROUPING", Settings.AccountGrouping);
					
                    object Obj = Command.ExecuteScalar();
					if (Obj != null)
						Balance = (decimal)Obj;
				}
				// Clearing the ledger parameters lets the transaction query add @ACCOUNT again
				// without a duplicate name.
				Command.Parameters.Clear();

				Sql = "SELECT F.TRANS, F.DOCUMENT, F.DATE, D.DTYPE, F.NUMBER, ";
				// Particulars come from the other account's name when OACCOUNT is positive,
				// otherwise from ONEX.GETPARTICULARS for the transaction and document.
				Sql = Sql + "CASE WHEN F.OACCOUNT > 0 THEN ONEX.GETACCOUNT(F.OACCOUNT) ELSE ";
				Sql = Sql + "ONEX.GETPARTICULARS (F.TRANS, F.OACCOUNT, F.DOCUMENT) ";
				Sql = Sql + "END ";
				Sql = Sql + "AS PART, F.DEBIT, F.CREDIT, T.CHEQUE, T.REFDATE, T.REFNUMBER, F.RECONCILED, F.RECONDATE, F.NARRATION AS LNAR, T.NARRATION AS DNAR, '' AS BOLD FROM ONEX.FINTRANS AS F ";
				Sql = Sql + "INNER JOIN ONEX.TRANSINFO AS T ON F.TRANS = T.TRANS ";
				Sql = Sql + "INNER JOIN ONEX.DOCUMENT AS D ON F.DOCUMENT = D.ID ";
				Sql = Sql + "WHERE F.DATE >= @FROM AND F.DATE <= @TO AND F.TRANSTYPE = 'R' AND F.DOCUMENT <= 9 AND F.ACCOUNT = @ACCOUNT ";
				Sql = Sql + "ORDER BY F.TRANSORT;";
				Command.Parameters.AddWithValue("@FROM", FromDate);
				Command.Parameters.AddWithValue("@TO", ToDate);
				Command.Parameters.AddWithValue("@ACCOUNT", Account.ID);

                SqlDataAdapter Da_ = new SqlDataAdapter(Command);
				Command.CommandText = Sql;
                DataTable Source = await AsyncSQL.GetTable(Da_);
                Utility.CopyTable(Source, T);
                decimal DTotal = 0;
				decimal CTotal = 0;

                // Totals are taken before zero amounts are blanked, and the balance rows are added
                // only after this loop, because casting a null DEBIT or CREDIT to decimal here
                // would throw.
                foreach (DataRow Row in T.Rows)
                {
                    DTotal += (decimal)Row["DEBIT"];
                    CTotal += (decimal)Row["CREDIT"];
                    if ((decimal)Row["DEBIT"] == 0)
                        Row["DEBIT"] = DBNull.Value;
                    if ((decimal)Row["CREDIT"] == 0)
                        Row["CREDIT"] = DBNull.Value;
                }
                if (Params.Ledger)
                {
                    DataRow Row = GetNewRow();
                    Row["PART"] = "Opening Balance";
                    Row["BOLD"] = "Y";
                    if (Balance >= 0)
                    {
                        Row["DEBIT"] = Balance;
                        DTotal = DTotal + Balance;
                    }
                    else
                    {
                        Row["CREDIT"] = Math.Abs(Balance);
						CTotal = CTotal + Math.Abs(Balance);
                    }
					T.Rows.InsertAt(Row, 0);

					// The closing balance goes on the opposite side so both footers end equal.
					// Example: opening debit 100, posted debits 50 and credits 30 give DTotal 150
					// and CTotal 30; Balance is 120, written as a credit, and both footers show
					// 150.
					Balance = DTotal - CTotal;
					Row = GetNewRow();
					Row["PART"] = "Closing Balance";
                    Row["BOLD"] = "Y";
                    if (Balance >= 0)
					{
						Row["CREDIT"] = Balance;
						CTotal = CTotal + Balance;
					}
                    else
					{
                        Row["DEBIT"] = Math.Abs(Balance);
                        DTotal = DTotal + Math.Abs(Balance);
                    }
					T.Rows.Add(Row);
					LedgerQGrid.GetColumn("DEBIT").Footer = DTotal.ToString(Settings.Global.NumberFormat);
					LedgerQGrid.GetColumn("CREDIT").Footer = CTotal.ToString(Settings.Global.NumberFormat);
				}
				Status.Text = Utility.GetUpdatedTime();
				Started = true;
			}
			catch (Exception ex)
			{
                Started = false;
				ExceptionMessage.ShowError(ex, Title);
			}
			finally
			{
				ConnectionString.CloseConnection(Connection);
				StopWait();
            }
			
            // Runs whether or not the load succeeded, so the grid always repaints from the current
            // contents of T.
            LedgerQGrid.Reset();
            PushFocus();
			// Only ledger mode touches the Balances button, since FinancialYear is resolved only
			// in that mode.
			if (Params.Ledger)
				BalanceButton.IsEnabled = Started;
            return Started;
        }
        #endregion

        private void View_Click(object sender, RoutedEventArgs e)
        {
            ViewDocument();
        }

        /// <summary>
        /// Balance rows carry TRANS and DOCUMENT of 0 and so open nothing; focus returns to the
        /// grid whether or not a document was shown.
        /// </summary>
        private void ViewDocument()
        {
			if (LedgerQGrid.HasRows())
			{
				try
				{

					DataRow Row = (DataRow)LedgerQGrid.GetCurrentDataRow();
					int TransID = (int)Row["TRANS"];
					int DocID = (int)Row["DOCUMENT"];
					if (TransID > 0 && DocID > 0)
					{
						DocumentView.ViewDocument(Document.GetDocument(DocID), DocumentClass.Regular, TransID, this, true);
					}
				}
				catch (Exception ex)
				{
					ExceptionMessage.ShowError(ex, Title);
				}
			}

            PushFocus();
		}

        /// <summary>
        /// Opens the period balances of the current account and financial year; when the user asks
        /// for transactions there, the date boxes take the chosen range and the ledger is redrawn
        /// for it.
        /// </summary>
        private void Balances_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    AccountBalances AccountBalances = new AccountBalances(Account.ID, Account.EntityName, FinancialYear.ID);
                    AccountBalances.Start();
                    if (AccountBalances.IsValid)
                    {
                        LedgerBalances LedgerBalances = new LedgerBalances();
                        LedgerBalances.AccountBalances = AccountBalances;
                        LedgerBalances.Owner = this;
                        LedgerBalances.ShowDialog();
                        if (AccountBalances.ShowTransactions == true)
                        {
                            From.Date = AccountBalances.From;
                            To.Date = AccountBalances.To;
                            DrawLedgerAsync();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Balances");
                }
            }
            PushFocus();
        }
    }
}

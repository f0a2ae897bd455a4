/*
 * Reconciles one bank account over a chosen period: Window_Loaded builds the in-memory table T and
 * binds it to ReconcileGrid, and each Refresh runs BuildReportAsync to refill it. BuildReportAsync
 * turns both dates into sort strings on the server and reads the book balance as at the end date.
 * It then loads the open bank lines through the query from SQL and derives the statement balance
 * from them. The book and statement balances are added as the first and last rows, so the two
 * columns total equally. View_Click opens the source document of the selected line, using the
 * TRANS and DOCUMENT columns that the grid does not show.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.FinancialReports
{
	public partial class BankReconciliation : Window
	{
		/// <summary>
		/// Backing table for the grid; BuildReportTable must create it before StartGrid binds it,
		/// and every refresh refills this same instance.
		/// </summary>
		public DataTable T;
		/// <summary>
		/// Set at the end of loading, even when loading failed.
		/// </summary>
		public bool Started = false;
		public BankReconciliation()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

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
				// Errors are shown rather than rethrown, so the window stays open even if the
				// table or grid could not be set up.
				ExceptionMessage.ShowError(ex, Title);
			}

			Started = true;
			PushFocus();
		}

		private void Window_Close(object sender, MouseButtonEventArgs e)
		{
			Close();
		}

		private void Exit_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		public void PushFocus()
		{
			ReconcileGrid.Focus();
		}
		/// <summary>
		/// These column names are the ones used by the FieldName values in StartGrid and by the
		/// aliases in SQL.
		/// </summary>
		public void BuildReportTable()
		{
			T = new DataTable();

			DataColumn T1 = new DataColumn("TRANS", typeof(Int32));
			T.Columns.Add(T1);

			T1 = new DataColumn("DOCUMENT", typeof(Int32));
			T.Columns.Add(T1);

			T1 = new DataColumn("DATE", typeof(DateTime));
			T.Columns.Add(T1);

			T1 = new DataColumn("DTYPE", typeof(string));
			T.Columns.Add(T1);

			T1 = new DataColumn("NUMBER", typeof(string));
			T.Columns.Add(T1);

			T1 = new DataColumn("PARTI", typeof(string));
			T.Columns.Add(T1);

			T1 = new DataColumn("DEBIT", typeof(decimal));
			T.Columns.Add(T1);

			T1 = new DataColumn("CREDIT", typeof(decimal));
			T.Columns.Add(T1);

			T1 = new DataColumn("CHEQUE", typeof(string));
			T.Columns.Add(T1);

			T1 = new DataColumn("NARRATION", typeof(string));
			T.Columns.Add(T1);

			T1 = new DataColumn("NAME", typeof(string));
			T.Columns.Add(T1);
		}
		/// <summary>
		/// TRANS and DOCUMENT get no grid column; they stay in T only so View_Click can find the
		/// source document.
		/// </summary>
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

			// Add shows the DEBIT alias, which SQL fills from the ledger CREDIT column, so the two
			// column roles are swapped.
			C = new DGridColumn(DGridColumnType.TextBox, ReconcileGrid);
			C.DataType = DGridDataType.Decimal;
			C.Header = "Add";
			C.Footer = "";
			C.FieldName = "DEBIT";
			C.Width = 108;
			C.FormatString = Settings.Global.NumberFormat;
			C.CoerceDecimal = Utility.CoerceDecimal;
			C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;

			ReconcileGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, ReconcileGrid);
			C.DataType = DGridDataType.Decimal;
			C.Header = "Deduct";
			C.Footer = "";
			C.FieldName = "CREDIT";
			C.Width = 108;
			C.FormatString = Settings.Global.NumberFormat;
			C.CoerceDecimal = Utility.CoerceDecimal;
			C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;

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


			// Binds T to the grid; BuildReportAsync later fills T and calls Reset.
			ReconcileGrid.BrowseData = new BrowseTable(ReconcileGrid, T);

			ReconcileGrid.Start();
		}

		private void Refresh_Click(object sender, RoutedEventArgs e)
		{
			// The task is not awaited; BuildReportAsync catches and shows its own errors and
			// disables the input panel, which holds Refresh, so a second refresh cannot start
			// mid-run.
			_ = BuildReportAsync();
		}

        public string SQL(string FromString, string ToString)
		{
			return
			   "SELECT F.TRANS, " +
			   "F.DOCUMENT, " +
			   "F.DATE, " +
			   "ONEX.GETDTYPE (DOCUMENT) AS DTYPE, " +
			   "F.NUMBER, " +
			   "ONEX.GETPARTICULARS (TRANS, OACCOUNT, DOCUMENT) AS PARTI, " +
			   "F.CREDIT AS DEBIT, " +
			   "F.DEBIT AS CREDIT, " +
			   "ONEX.GETCHEQUE(TRANS) AS CHEQUE, " +
			   "NARRATION, " +
			   "ONEX.GETTRANSNAME(TRANS) AS NAME " +
			   "FROM ONEX.FINTRANS AS F " +
			   "WHERE F.ACCOUNT = " + Account.ID.ToString() +
			   " AND F.DATESORT >= '" + FromString?.Replace("'", "''") +
			   "' AND F.DATESORT <= '" + ToString?.Replace("'", "''") +
			   "' AND F.TRANSTYPE = 'R' " +
			   "AND (F.RECONCILED = 'N' OR " +
			   "(F.RECONCILED = 'Y' AND F.RECONDATE IS NOT NULL AND F.RECONDATE > @DATE)) " +
			   "ORDER BY F.TRANSORT";
		}

		public async Task<bool> BuildReportAsync()
		{
			bool ret = false;

			InputPanel.IsEnabled = false;
			View.IsEnabled = false;
			Wait.StartWait();
			Message.Visibility = System.Windows.Visibility.Visible;

			SqlConnection Connection = null;

			try
			{

				// An ID of 0 means no bank has been chosen.
				if (Account.ID == 0)
					throw new DorlenoException("Bank is not selected !");

				DateTime FromDate = From.Date.Value.Date.GetJustDate();
				DateTime ToDate = To.Date.Value.Date.GetJustDate();

				if (FromDate > ToDate)
				{
					throw new DorlenoException("Invalid Period !");
				}

				Connection = await ConnectionString.GetConnectionAsync();

				// CommandTimeout 0 lets each query run with no time limit; this one command object
				// is reused for all three queries.
				SqlCommand Command = new SqlCommand("SELECT ONEX.GETDATESORT(@DATE);", Connection);

				Command.CommandTimeout = 0;
				Command.Parameters.AddWithValue("@DATE", From.Date);
				object Object = await Command.ExecuteScalarAsync();
				string FromString = (string)Object;

				// Reuses the single @DATE parameter for the end date.
				Command.Parameters[0].Value = To.Date;
				Object = await Command.ExecuteScalarAsync();
				string ToString = (string)Object;

				// Clearing is needed because the next command text uses a different parameter set.
				Command.Parameters.Clear();
				Command.CommandText = "SELECT ONEX.GETACCOUNTBAL (@ACCOUNT, @DATE, @TYPE, @GROUPING)";
				Command.Parameters.AddWithValue("@ACCOUNT", Account.ID);
				Command.Parameters.AddWithValue("@DATE", To.Date.Value.Date.GetJustDate());
				Command.Parameters.AddWithValue("@TYPE", "R");
				Command.Parameters.AddWithValue("@GROUPING", Settings.AccountGrouping);


				Object = await Command.ExecuteScalarAsync();
				// Bank starts from the book balance at the end date and is then moved by each open
				// line.
				Decimal Book = (decimal)Object;
				Decimal Bank = Book;

				Command.Parameters.Clear();
				Command.CommandText = SQL(FromString, ToString);
				Command.Parameters.AddWithValue("@DATE", To.Date.Value.Date.GetJustDate());

				Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(Command)), T);

				// Example: Book 1000, one line with Add 200 and one with Deduct 50 gives Bank 1000
				// + 200 - 50 = 1150.
				foreach (DataRow Row in T.Rows)
				{
					if (Row["DEBIT"] != System.DBNull.Value)
						Bank = Bank + (Decimal)Row["DEBIT"];
					if (Row["CREDIT"] != System.DBNull.Value)
						Bank = Bank - (Decimal)Row["CREDIT"];
				}


				// The book balance goes in Add when zero or positive, otherwise its magnitude goes
				// in Deduct.
				DataRow D = T.NewRow();
				D["PARTI"] = "Balance in Books";
				if (Book >= 0)
					D["DEBIT"] = Book;
				else
					D["CREDIT"] = Math.Abs(Book);

				// Both branches leave the book row at position 0.
				if (T.Rows.Count == 0)
				{
					T.Rows.Add(D);
				}
				else
				{
					T.Rows.InsertAt(D, 0);
				}

				// The statement balance goes in the column opposite the book row so the totals
				// agree: with the figures above, Add totals 1000 + 200 = 1200 and Deduct totals 50
				// + 1150 = 1200.
				D = T.NewRow();
				D["PARTI"] = "Balance in Bank Statement";
				if (Bank >= 0)
					D["CREDIT"] = Bank;
				else
					D["DEBIT"] = Math.Abs(Bank);

				T.Rows.Add(D);

				Decimal DW = 0;
				Decimal CR = 0;

				foreach (DataRow Row in T.Rows)
				{
					if (Row["DEBIT"] != System.DBNull.Value)
						DW = DW + (Decimal)Row["DEBIT"];
					if (Row["CREDIT"] != System.DBNull.Value)
						CR = CR + (Decimal)Row["CREDIT"];
				}

				ReconcileGrid.GetColumn("DEBIT").Footer = DW.ToString(Settings.Global.NumberFormat);
				ReconcileGrid.GetColumn("CREDIT").Footer = CR.ToString(Settings.Global.NumberFormat);

				// Lines before FromDate are not loaded, so the result holds only if everything
				// earlier is already reconciled.
				Assumption.Text = "Assumption : Opening Balance as on " + FromDate.ToLongDateString() + " is Reconciled.";
				Updated.Text = Utility.GetUpdatedTime();
				ret = true;
			}
			catch (Exception ex)
			{
				ret = false;
				ExceptionMessage.ShowError(ex, Title);
			}
			finally
			{
				// Restores the input panel and the wait indicators whether loading succeeded or
				// threw.
				ConnectionString.CloseConnection(Connection);

				Wait.StopWait();
				Message.Visibility = System.Windows.Visibility.Hidden;
				InputPanel.IsEnabled = true;
				View.IsEnabled = true;
			}

			// The grid is reset even after a failure and shows whatever T then holds.
			ReconcileGrid.Reset();
			PushFocus();

			return ret;
		}



		/// <summary>
		/// The two balance rows built in BuildReportAsync have no TRANS or DOCUMENT, so selecting
		/// either of them opens nothing.
		/// </summary>
		private void View_Click(object sender, RoutedEventArgs e)
		{
			if (ReconcileGrid.HasRows())
			{
				try
				{
					DataRow D = ReconcileGrid.GetCurrentDataRow();
					if (D != null)
					{
						int Trans = 0;
						int DocumentId = 0;

						if (D["TRANS"] != System.DBNull.Value)
							Trans = (int)D["TRANS"];

						if (D["DOCUMENT"] != System.DBNull.Value)
							DocumentId = (int)D["DOCUMENT"];

						if (Trans > 0 && DocumentId > 0)
						{
							DocumentView.ViewDocument(Document.GetDocument(DocumentId), DocumentClass.Regular, Trans, this, true);
						}
					}
				}
				catch (Exception ex)
				{
					ExceptionMessage.ShowError(ex, Title);
				}

			}
			// Focus returns to the grid in every case, including when nothing was opened.
			PushFocus();
		}

	}
}

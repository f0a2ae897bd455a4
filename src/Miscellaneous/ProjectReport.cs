/*
 * Shows a report for one project over a chosen period: its costs by account, its goods
 * consumption, and the ledger of the party linked to it. On load the window builds three in-memory
 * tables and binds one grid to each. It then recreates a per-report table of transaction IDs and
 * reads the project's header. Refresh runs a stored procedure that fills session temporary tables,
 * copies their rows into the grid tables, works out footers and totals, and saves the collected
 * transaction IDs into the per-report table. The two drill-down handlers join against that saved
 * table, so before the first successful refresh they find nothing.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace Dorleno.Miscellaneous
{
	public partial class ProjectReport : Window
	{
		DateTime StartDate;
		DateTime EndDate;

		/// <summary>
		/// Human-readable period, for example "Monday, 1 January 2024 to Sunday, 31 March 2024",
		/// passed to each drill-down dialog.
		/// </summary>
		private string Period = "";

		/// <summary>
		/// Must be assigned before the window loads, because both GetDataAsync and BuildReportAsync
		/// read Params.ID as the project key.
		/// </summary>
		public ReportParams Params;
		/// <summary>
		/// P holds project accounts, M holds goods (same four columns as P) and T holds the party's
		/// transactions; each one backs one grid.
		/// </summary>
		private DataTable P, M, T;
		/// <summary>
		/// Name of a table in the ONEX schema. GetDataAsync drops and recreates it, and
		/// BuildReportAsync refills it with the transaction IDs used by TransAsync.
		/// </summary>
		public string ProjectTrans = Utility.GetReportTableName("A");
		/// <summary>
		/// The project's PEOPLE value. The party section of the report is filled only when this is
		/// greater than zero.
		/// </summary>
		private int Subaccount;
		private string SubaccountName = "";
		/// <summary>
		/// Set to true at the end of GetDataAsync whether the header read succeeded or failed.
		/// </summary>
		private bool Started;

		public ProjectReport()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		/// <summary>
		/// GetDataAsync is not awaited, so this catch only sees exceptions from BuildTables,
		/// StartGrids and the synchronous part of GetDataAsync; later errors are reported inside
		/// GetDataAsync itself.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				BuildTables();
				StartGrids();
				GetDataAsync();
			}
			catch (Exception ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(ex, this.Title);
			}
		}

		public void PushFocus()
		{
			ProjectCostGrid.Focus();
		}

		/// <summary>
		/// Disables the whole window while a query runs, so a second click cannot start an
		/// overlapping command during an await.
		/// </summary>
		public void StartWait(string Msg = "Processing. Please wait . . .")
		{
			Message.Text = Msg;
			Wait.StartWait();
			Message.Visibility = System.Windows.Visibility.Visible;
			this.Cursor = System.Windows.Input.Cursors.Wait;
			this.IsEnabled = false;
		}

		public void StopWait()
		{
			Wait.StopWait();
			Message.Visibility = System.Windows.Visibility.Hidden;
			this.IsEnabled = true;
			this.Cursor = System.Windows.Input.Cursors.Arrow;
		}

		private void Exit_Click(object sender, RoutedEventArgs e)
		{
			ConfirmClosing();
		}

		/// <summary>
		/// Both the Exit button and the window's close handler route here. Answering No keeps the
		/// window open and returns focus to the cost grid.
		/// </summary>
		public void ConfirmClosing()
		{
			if (AlertBox.MessageBoxEx("Exit\n" + this.Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				this.Close();
			}
			else
			{
				PushFocus();
			}
		}

		private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			ConfirmClosing();
		}

		/// <summary>
		/// Creates a single-column table; the INSERT at the end of BuildReportAsync relies on this
		/// by selecting only TRANS.
		/// </summary>
		public string ProjectTransTable()
		{
			return
				"CREATE TABLE ONEX." + ProjectTrans + " (TRANS INT DEFAULT 0)";
		}

		/// <summary>
		/// Column names match each grid column's FieldName and the column names returned by the
		/// report queries. Clone copies only the schema, so M starts empty.
		/// </summary>
		public void BuildTables()
		{
			P = new DataTable();
			DataColumn Column = new DataColumn("ID", typeof(int));
			P.Columns.Add(Column);
			Column = new DataColumn("NAME", typeof(string));
			P.Columns.Add(Column);
			Column = new DataColumn("DEBIT", typeof(decimal));
			P.Columns.Add(Column);
			Column = new DataColumn("CREDIT", typeof(decimal));
			P.Columns.Add(Column);
			M = P.Clone();

			T = new DataTable();
			Column = new DataColumn("TRANS", typeof(int));
			T.Columns.Add(Column);
			Column = new DataColumn("DOCUMENT", typeof(int));
			T.Columns.Add(Column);
			Column = new DataColumn("DATE", typeof(DateTime));
			T.Columns.Add(Column);
			Column = new DataColumn("DTYPE", typeof(string));
			T.Columns.Add(Column);
			Column = new DataColumn("NUMBER", typeof(string));
			T.Columns.Add(Column);
			Column = new DataColumn("NAME", typeof(string));
			T.Columns.Add(Column);
			Column = new DataColumn("DEBIT", typeof(decimal));
			T.Columns.Add(Column);
			Column = new DataColumn("CREDIT", typeof(decimal));
			T.Columns.Add(Column);
		}

		/// <summary>
		/// Each grid wraps its DataTable through BrowseData, so BuildReportAsync only has to refill
		/// P, M and T and call Reset to show new rows. Footers left blank here are filled in with
		/// totals later.
		/// </summary>
		public void StartGrids()
		{
			DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, ProjectCostGrid);
			Column.DataType = DGridDataType.String;
			Column.Header = "Particulars";
			Column.Footer = "T O T A L";
			Column.FieldName = "NAME";
			Column.FillGrid = true;
			ProjectCostGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ProjectCostGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Expenses";
			Column.ToolTip = "";
			Column.Footer = "";
			Column.FieldName = "DEBIT";
			Column.FormatString = Settings.Global.NumberFormat;
			Column.CoerceDecimal = Utility.CoerceDecimal;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			ProjectCostGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ProjectCostGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Returns";
			Column.Footer = "";
			Column.FieldName = "CREDIT";
			Column.FormatString = Settings.Global.NumberFormat;
			Column.CoerceDecimal = Utility.CoerceDecimal;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			ProjectCostGrid.Columns.Add(Column);
			ProjectCostGrid.BrowseData = new BrowseTable(ProjectCostGrid, P);
			ProjectCostGrid.Start();

			Column = new DGridColumn(DGridColumnType.TextBox, ProjectGSGrid);
			Column.DataType = DGridDataType.String;
			Column.Header = "Particulars";
			Column.Footer = "T O T A L";
			Column.FieldName = "NAME";
			Column.FillGrid = true;
			ProjectGSGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ProjectGSGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Consumed";
			Column.ToolTip = "";
			Column.Footer = "";
			Column.FieldName = "DEBIT";
			Column.FormatString = Settings.Global.NumberFormat;
			Column.CoerceDecimal = Utility.CoerceDecimal;
			Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
			ProjectGSGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ProjectGSGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Returned";
			Column.Footer = "";
			Column.FieldName = "CREDIT";
			Column.FormatString = Settings.Global.NumberFormat;
			Column.CoerceDecimal = Utility.CoerceDecimal;
			Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
			ProjectGSGrid.Columns.Add(Column);
			ProjectGSGrid.BrowseData = new BrowseTable(ProjectGSGrid, M);
			ProjectGSGrid.Start();

			Column = new DGridColumn(DGridColumnType.TextBox, ProjectTGrid);
			Column.DataType = DGridDataType.DateTime;
			Column.Header = "Date";
			Column.Footer = "";
			Column.FieldName = "DATE";
			Column.FormatString = Settings.Global.DateFormatString;
			ProjectTGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ProjectTGrid);
			Column.DataType = DGridDataType.String;
			Column.Header = "Type";
			Column.ToolTip = "Document Type";
			Column.Footer = "";
			Column.FieldName = "DTYPE";
			ProjectTGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ProjectTGrid);
			Column.DataType = DGridDataType.String;
			Column.Header = "Number";
			Column.Footer = "";
			Column.FieldName = "NUMBER";
			ProjectTGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ProjectTGrid);
			Column.DataType = DGridDataType.String;
			Column.Header = "Document";
			Column.Footer = "";
			Column.FieldName = "NAME";
			Column.FillGrid = true;
			ProjectTGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ProjectTGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Debit";
			Column.Footer = "";
			Column.FieldName = "DEBIT";
			Column.FormatString = Settings.Global.NumberFormat;
			Column.CoerceDecimal = Utility.CoerceDecimal;
			Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
			ProjectTGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ProjectTGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Credit";
			Column.Footer = "";
			Column.FieldName = "CREDIT";
			Column.FormatString = Settings.Global.NumberFormat;
			Column.CoerceDecimal = Utility.CoerceDecimal;
			Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
			ProjectTGrid.Columns.Add(Column);
			ProjectTGrid.BrowseData = new BrowseTable(ProjectTGrid, T);
			ProjectTGrid.Start();
		}

		/// <summary>
		/// Recreating the ID table on every load means a table left over from an earlier run cannot
		/// feed stale IDs to the drill-downs.
		/// </summary>
		public async Task<bool> GetDataAsync()
		{
			bool RetVal = false;
			StartWait("Processing. Please wait . . .");
			SqlConnection Connection = null;
			try
			{
				Connection = await ConnectionString.GetConnectionAsync();

				string Sql = "IF OBJECT_ID('ONEX." + ProjectTrans + "','U') IS NOT NULL DROP TABLE ONEX." + ProjectTrans + "; ";

				SqlCommand Command = new SqlCommand(Sql, Connection);
				await Command.ExecuteNonQueryAsync();

				Command.CommandText = ProjectTransTable();
				await Command.ExecuteNonQueryAsync();

				// The project key is concatenated into the SQL. Exactly one row must come back,
				// otherwise the else branch raises "Could not read data !".
				Command.CommandText = "SELECT P.*, ONEX.GETPEOPLE(P.PEOPLE) AS PNAME FROM ONEX.PROJECT AS P WHERE P.ID = " + Params.ID.ToString();
				DataTable tbl = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
				if (tbl.Rows.Count == 1)
				{
					// These direct casts expect non-null values; a DBNull in any of these columns
					// raises an exception, which the catch reports.
					ProjectName.Text = (string)tbl.Rows[0]["NAME"];
					Description.Text = (string)tbl.Rows[0]["DESCRIPTION"];
					Subaccount = (int)tbl.Rows[0]["PEOPLE"];
					SubaccountName = (string)tbl.Rows[0]["PNAME"];
					if (!string.IsNullOrEmpty(SubaccountName))
					{
						// Appends to whatever Party already shows, so the party name is added once
						// for each call of this method.
						Party.Text = Party.Text + " [ " + SubaccountName + " ]";
					}
				}
				else
				{
					throw new DorlenoException("Could not read data !");
				}
				RetVal = true;
			}
			catch (Exception ex)
			{
				RetVal = false;
				ExceptionMessage.ShowError(ex, this.Title);
			}
			finally
			{
				ConnectionString.CloseConnection(Connection);
				StopWait();
			}
			// Runs after the finally, so focus moves to the cost grid even when loading failed.
			Started = true;
			PushFocus();
			return RetVal;
		}

		/// <summary>
		/// Grids and totals are cleared before validation, so a refresh that fails leaves the
		/// report empty rather than showing the previous period.
		/// </summary>
		public async Task<bool> BuildReportAsync()
		{
			bool RetVal = false;

			// From.Date and To.Date are nullable; a missing date throws here, before the try, and
			// the exception escapes this method.
			StartDate = From.Date.Value.GetJustDate();
			EndDate = To.Date.Value.GetJustDate();

			Period = StartDate.ToLongDateString() + " to " + EndDate.ToLongDateString();

			P.Rows.Clear();
			M.Rows.Clear();
			T.Rows.Clear();

			ExpensesTotal.Text = "";
			GoodsTotal.Text = "";
			PartyBalance.Text = "";

			SqlConnection Connection = null;
			StartWait("Gathering data. Please wait . . .");
			try
			{
				// The period must be ordered and lie inside the global date range. The check sits
				// inside the try so the message goes through the common error display.
				if (StartDate > EndDate || StartDate < Settings.StartAllDate || EndDate > Settings.EndAllDate)
				{
					throw new DorlenoException("Invalid period !");
				}

				Connection = await ConnectionString.GetConnectionAsync();

				SqlCommand Command = new SqlCommand("", Connection);
				// A timeout of zero removes the limit, so a long stored procedure run is not cut
				// off.
				Command.CommandTimeout = 0;

				string Sql;

				// These temporary tables belong to this connection's session, which lets the
				// procedure run next on the same connection see them; they must exist before the
				// EXEC.
				Sql = "CREATE TABLE #PROJECTTRANS (TRANS INT, DOCUMENT INT DEFAULT 0); ";
				Command.CommandText = Sql;
				await Command.ExecuteNonQueryAsync();

				Sql = "CREATE TABLE #PROJECT (ID INT, NAME VARCHAR(50), DEBIT DECIMAL(18,4), CREDIT DECIMAL(18,4)); ";
				Command.CommandText = Sql;
				await Command.ExecuteNonQueryAsync();

				Sql = "CREATE TABLE #GOODS (ID INT, NAME VARCHAR(50), DEBIT DECIMAL(18,4), CREDIT DECIMAL(18,4)); ";
				Command.CommandText = Sql;
				await Command.ExecuteNonQueryAsync();

				Sql = "EXEC ONEX.PROJECTREPORT @OPERATOR, @SESSION, @PROJECT, @FROM, @TO;";
				Command.CommandText = Sql;
				Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
				Command.Parameters.AddWithValue("@SESSION", Settings.Session);
				Command.Parameters.AddWithValue("@PROJECT", Params.ID);
				Command.Parameters.AddWithValue("@FROM", StartDate);
				Command.Parameters.AddWithValue("@TO", EndDate);
				await Command.ExecuteNonQueryAsync();
				// Parameters are cleared because the same Command is reused for the following
				// SELECTs.
				Command.Parameters.Clear();

				Command.CommandText = "SELECT * FROM #PROJECT ORDER BY NAME;";
				DataTable TR = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
				Utility.CopyTable(TR, P);
				// NULL amounts are skipped. Example: debits 100 and 50 with a credit of 20 give
				// footers of 150 and 20 and an expenses total of 130.
				decimal Debit = 0, Credit = 0;
				foreach (DataRow Row in TR.Rows)
				{
					if (Row["DEBIT"] != DBNull.Value) Debit += (decimal)Row["DEBIT"];
					if (Row["CREDIT"] != DBNull.Value) Credit += (decimal)Row["CREDIT"];
				}
				ProjectCostGrid.GetColumn("DEBIT").Footer = Debit.ToString(Settings.Global.NumberFormat);
				ProjectCostGrid.GetColumn("CREDIT").Footer = Credit.ToString(Settings.Global.NumberFormat);
				decimal Cost = Debit - Credit;
				ExpensesTotal.Text = "Expenses Total : " + (Cost).ToString(Settings.Global.NumberFormat);

				Command.CommandText = "SELECT * FROM #GOODS ORDER BY NAME;";
				TR = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
				Utility.CopyTable(TR, M);
				Debit = 0; Credit = 0;
				foreach (DataRow Row in TR.Rows)
				{
					if (Row["DEBIT"] != DBNull.Value) Debit += (decimal)Row["DEBIT"];
					if (Row["CREDIT"] != DBNull.Value) Credit += (decimal)Row["CREDIT"];
				}
				ProjectGSGrid.GetColumn("DEBIT").Footer = Debit.ToString(Settings.Global.NumberFormat);
				ProjectGSGrid.GetColumn("CREDIT").Footer = Credit.ToString(Settings.Global.NumberFormat);
				GoodsTotal.Text = "Consumption Total : " + (Debit - Credit).ToString(Settings.Global.NumberFormat);

				// Project cost is the net expense plus the net goods consumption. Example: 130 +
				// (80 − 30) = 180, stored in ProjectCost.
				Cost = Cost + Debit - Credit;
				ProjectCost.OriginalAmount = Cost;

				// When the project has no party, these stay at zero, T stays empty and the balance
				// reads as zero Dr.
				Debit = 0; Credit = 0;
				if (Subaccount > 0)
				{
					// Dates are passed as parameters while the subaccount is concatenated; rows
					// are returned in TRANSORT order.
					Sql = "SELECT F.TRANS, F.DOCUMENT, F.DATE, D.DTYPE, F.NUMBER, D.NAME, F.DEBIT, F.CREDIT " +
						"FROM ONEX.FINTRANS AS F INNER JOIN ONEX.DOCUMENT AS D ON F.DOCUMENT = D.ID " +
						"WHERE F.DATE >= @FROM AND DATE <= @TO AND " +
						"F.TRANSTYPE = 'R' AND F.DOCUMENT <= 9 AND F.SUBACCOUNT = " + Subaccount.ToString() +
						" ORDER BY F.TRANSORT;";

					Command.Parameters.Clear();
					Command.CommandText = Sql;
					Command.Parameters.AddWithValue("@FROM", StartDate);
					Command.Parameters.AddWithValue("@TO", EndDate);

					DataTable tbl = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
					Utility.CopyTable(tbl, T);
					TR = tbl;
					foreach (DataRow Row in TR.Rows)
					{
						if (Row["DEBIT"] != DBNull.Value) Debit += (decimal)Row["DEBIT"];
						if (Row["CREDIT"] != DBNull.Value) Credit += (decimal)Row["CREDIT"];
					}
				}

				// The sign picks the suffix and the absolute value is shown. Example: debit 500
				// and credit 700 give −200, displayed as "200 Cr".
				decimal Balance = Debit - Credit;
				PartyBalance.Text = "Balance : " + Math.Abs(Balance).ToString(Settings.Global.NumberFormat) + " " + ((Balance >= 0) ? "Dr" : "Cr");
				ProjectTGrid.GetColumn("DEBIT").Footer = Debit.ToString(Settings.Global.NumberFormat);
				ProjectTGrid.GetColumn("CREDIT").Footer = Credit.ToString(Settings.Global.NumberFormat);

				// Replaces the saved IDs with the ones collected in this run. Because this is the
				// last step, an earlier failure leaves the previous set in place.
				Command.CommandText = "DELETE FROM ONEX." + ProjectTrans;
				await Command.ExecuteNonQueryAsync();
				Command.CommandText = "INSERT INTO ONEX." + ProjectTrans + " SELECT TRANS FROM #PROJECTTRANS;";
				await Command.ExecuteNonQueryAsync();

				RetVal = true;
			}
			catch (Exception ex)
			{
				RetVal = false;
				ExceptionMessage.ShowError(ex, this.Title);
			}
			finally
			{
				ConnectionString.CloseConnection(Connection);
				StopWait();

				// Resetting in finally redraws the grids even after an error, when they hold the
				// cleared tables.
				ProjectCostGrid.Reset();
				ProjectGSGrid.Reset();
				ProjectTGrid.Reset();
			}

			PushFocus();
			return RetVal;
		}

		private void Refresh_Click(object sender, RoutedEventArgs e)
		{
			// Not awaited; BuildReportAsync reports its own errors once it reaches its try, but an
			// exception thrown before that point is lost with the discarded task.
			BuildReportAsync();
		}

		private void Properties_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The local Params shadows the field, so this.Params is needed to reach the
				// project ID.
				PropertyParams Params = new PropertyParams("P", this.Params.ID);
				Params.Name = ProjectName.Text;
				Params.ReadProperties();
			}
			catch (Exception ex)
			{
				ExceptionMessage.ShowError(ex, "Error");
			}
			PushFocus();
		}

		/// <summary>
		/// Opens the document behind the selected party transaction; nothing happens unless both
		/// TRANS and DOCUMENT are positive.
		/// </summary>
		private void View_Click(object sender, RoutedEventArgs e)
		{
			if (ProjectTGrid.HasRows())
			{
				try
				{
					int TransID = 0;
					int Doc = 0;
					DataRow Row = ProjectTGrid.GetCurrentDataRow();
					if (Row != null)
					{
						TransID = (int)Row["TRANS"];
						Doc = (int)Row["DOCUMENT"];
						if (TransID > 0 && Doc > 0) DocumentView.ViewDocument(Document.GetDocument(Doc), DocumentClass.Regular, TransID, this, true);
					}
				}
				catch (Exception ex)
				{
					ExceptionMessage.ShowError(ex, this.Title);
				}
			}
			PushFocus();
		}

		private void GS_Transactions(object sender, RoutedEventArgs e)
		{
			TransAsync("G");
		}

		private void A_Transactions(object sender, RoutedEventArgs e)
		{
			TransAsync("A");
		}

		/// <summary>
		/// Source "A" drills into the selected cost account, and any other value drills into the
		/// selected goods item. Without a selected row the ID stays 0, nothing is shown and false
		/// is returned without an error.
		/// </summary>
		public async Task<bool> TransAsync(string Source)
		{
			bool RetVal = false;
			StartWait("Processing. Please wait . . .");
			SqlConnection Connection = null;
			try
			{
				int Account = 0;
				string Name = "";
				if (Source == "A")
				{
					if (ProjectCostGrid.HasRows())
					{
						DataRow Row = ProjectCostGrid.GetCurrentDataRow();
						Account = (int)Row["ID"];
						Name = (string)Row["NAME"];
					}
				}
				else
				{
					if (ProjectGSGrid.HasRows())
					{
						DataRow Row = ProjectGSGrid.GetCurrentDataRow();
						Account = (int)Row["ID"];
						Name = (string)Row["NAME"];
					}
				}

				if (Account > 0)
				{
					string Sql = "";
					// Both queries join the per-report table, so only transactions saved by the
					// last successful refresh appear.
					if (Source == "A")
						Sql = "SELECT F.TRANS, F.DOCUMENT, F.DATE, D.DTYPE, F.NUMBER, F.DEBIT, F.CREDIT " +
							"FROM ONEX.FINTRANS AS F " +
							"INNER JOIN ONEX." + ProjectTrans + " AS P ON F.TRANS = P.TRANS " +
							"INNER JOIN ONEX.DOCUMENT AS D ON D.ID = F.DOCUMENT " +
							"WHERE F.ACCOUNT = " + Account.ToString() + " ORDER BY F.TRANSORT;";
					else
						Sql = "SELECT T.ID AS [TRANS], T.DOCUMENT, T.DATE, D.DTYPE, T.NUMBER, " +
							"IIF(T.DOCUMENT = 10, I.AMOUNT, 0) AS [DEBIT], " +
							"IIF(T.DOCUMENT = 11, I.AMOUNT, 0) AS [CREDIT] " +
							"FROM ONEX.INVTRANS AS I " +
							"INNER JOIN ONEX." + ProjectTrans + " AS P ON I.TRANS = P.TRANS " +
							"INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID " +
							"INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID " +
							"WHERE T.DOCUMENT >= 10 AND I.GOODS = " + Account.ToString() + " ORDER BY T.TRANSORT;";

					Connection = await ConnectionString.GetConnectionAsync();
					DataTable tbl = await AsyncSQL.GetTable(new SqlDataAdapter(new SqlCommand(Sql, Connection)));
					// The connection is closed and the wait state cleared before the modal dialog
					// opens, so the window is not left disabled behind it. The finally repeats
					// these calls to cover the error path.
					ConnectionString.CloseConnection(Connection);
					StopWait();

					OtherReports.RecPayTrans Trans = new OtherReports.RecPayTrans();
					Trans.Title = "Project";
					Trans.Account.Text = Name;
					Trans.Period.Text = Period;
					Trans.T = tbl;
					Trans.Owner = this;
					Trans.ShowDialog();

					RetVal = true;
				}
			}
			catch (Exception ex)
			{
				RetVal = false;
				ExceptionMessage.ShowError(ex, this.Title);
			}
			finally
			{
				ConnectionString.CloseConnection(Connection);
				StopWait();
			}
			PushFocus();
			return RetVal;
		}
	}
}

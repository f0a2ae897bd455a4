/*
 * Builds an ageing report window over two scratch SQL Server tables that share one layout. On
 * load, both tables are dropped and recreated, and the grid is bound to the in-memory DataTable T.
 * Refresh fills the summary table for the chosen group and date, groups it by account into day
 * bands, copies the result into T, then sets footer totals and percent shares. Bills copies the
 * selected account's rows into the detail table and opens them in RPBillsTrans. Window_Loaded must
 * run first, because the other paths delete from and insert into tables that it creates.
 */
using Microsoft.Data.SqlClient;

using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.FinancialReports
{
	/// <summary>
	/// Interaction logic for RPAccountwise.xaml
	/// </summary>
	public partial class RPAccountwise : Window
	{
		public RPAccountwise()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		/// <summary>
		/// TableName receives every row of the report query; DetailTableName receives only the
		/// selected account's rows for the bills window.
		/// </summary>
		string TableName = Utility.GetReportTableName("A");
		string DetailTableName = Utility.GetReportTableName("C");

		/// <summary>
		/// Must be set by the caller before the window loads, because Window_Loaded reads Type and
		/// Date with no null check. A Type of "R" gives the receivables title and any other value
		/// gives payables; Type is also passed to the report query builder.
		/// </summary>
		public RPParams Params;

		/// <summary>
		/// Created by BuildTable and bound to the grid by StartGrid. GetTransactionsAsync clears and
		/// refills this same instance, so the grid binding stays valid across refreshes.
		/// </summary>
		DataTable T;

		/// <summary>
		/// BuildTable must run before StartGrid binds T. If any table step fails, the window is
		/// invalidated and the top panel is disabled, so no refresh can be attempted.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Title = (Params.Type == "R" ? "Receivables" : "Payables") + " (on Balance)";
			this.Date.OriginalDate = Params.Date;
			BuildTable();
			SqlConnection Connection = null;
			try
			{
				Connection = ConnectionString.GetConnection();

				// OBJECT_ID with 'U' matches only a user table, and dropping it first lets the
				// following CREATE succeed even if the table was left over from an earlier run.
				string qry = "IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ";
				SqlCommand Command = new SqlCommand(qry, Connection);
				Command.ExecuteNonQuery();

				Command.CommandText = BuildSQLTable(TableName);
				Command.ExecuteNonQuery();

				qry = "IF OBJECT_ID('ONEX." + DetailTableName + "','U') IS NOT NULL DROP TABLE ONEX." + DetailTableName + "; ";
				Command.CommandText = qry;
				Command.ExecuteNonQuery();

				Command.CommandText = BuildSQLTable(DetailTableName);
				Command.ExecuteNonQuery();

				// Reached only when both tables were created; after an exception the grid never
				// gets its columns.
				StartGrid();
			}
			catch (Exception ex)
			{
				WinExtension.Invalidate(this);
				TopPanel.IsEnabled = false;
				ExceptionMessage.ShowError(ex, Title);
			}
			finally {  ConnectionString.CloseConnection(Connection); }
		}

		private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			ConfirmClosing();
		}

		private void Exit_Click(object sender, RoutedEventArgs e)
		{
			ConfirmClosing();
		}

		/// <summary>
		/// Shared by both close paths; answering No keeps the window open and returns focus to the
		/// grid.
		/// </summary>
		public void ConfirmClosing()
		{
			var Result = AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question, false);
			if (Result == MessageBoxResult.Yes) Close();
			else PushFocus();
		}

		public void PushFocus()
		{
			RPAGrid.Focus();
		}

		public void BuildTable()
		{
			T = new DataTable();

			// Column names match the aliases of the summary SELECT. PERCENT is not returned by
			// that query and is filled in afterwards.
			DataColumn Column = new DataColumn("ACCOUNT", System.Type.GetType("System.Int32")); T.Columns.Add(Column);
			Column = new DataColumn("NAME", System.Type.GetType("System.String")); T.Columns.Add(Column);
			Column = new DataColumn("COL30", System.Type.GetType("System.Decimal")); T.Columns.Add(Column);
			Column = new DataColumn("COL60", System.Type.GetType("System.Decimal")); T.Columns.Add(Column);
			Column = new DataColumn("COL90", System.Type.GetType("System.Decimal")); T.Columns.Add(Column);
			Column = new DataColumn("COL120", System.Type.GetType("System.Decimal")); T.Columns.Add(Column);
			Column = new DataColumn("OTHER", System.Type.GetType("System.Decimal")); T.Columns.Add(Column);
			Column = new DataColumn("PRIORPERIOD", System.Type.GetType("System.Decimal")); T.Columns.Add(Column);
			Column = new DataColumn("TOTAL", System.Type.GetType("System.Decimal")); T.Columns.Add(Column);
			Column = new DataColumn("PERCENT", System.Type.GetType("System.Decimal")); T.Columns.Add(Column);
		}

		/// <summary>
		/// Both scratch tables use this one schema, so the detail INSERT can copy columns across by
		/// name. In the detail table, CUSTOMER holds ONEX.GETPEOPLE(PEOPLE). The identity values of
		/// an INSERT with ORDER BY follow that order.
		/// </summary>
		public string BuildSQLTable(string TName)
		{
			return
			"CREATE TABLE ONEX." + TName + " " +
			"(ID INT IDENTITY PRIMARY KEY CLUSTERED," +
			"TRANS INT DEFAULT 0," +
			"DOCUMENT INT DEFAULT 0," +
			"DATE DATETIME," +
			"DTYPE CHAR(3) DEFAULT ''," +
			"NUMBER VARCHAR(20) DEFAULT ''," +
			"ACCOUNT INT DEFAULT 0," +
			"SALESMAN INT DEFAULT 0," +
			"CONSULTANT INT DEFAULT 0," +
			"ROUTE INT DEFAULT 0," +
			"PEOPLE INT DEFAULT 0," +
			"AMOUNT DECIMAL(18,4) DEFAULT 0," +
			"BALANCE DECIMAL(18,4) DEFAULT 0," +
			"DAYS INT DEFAULT 0," +
			"TODAY DATETIME," +
			"CUSTOMER VARCHAR(100) DEFAULT ''," +
			"SORTCOL VARCHAR(30) DEFAULT '')";
		}

		/// <summary>
		/// Returns true only when every step succeeds. The panels and the wait indicator are
		/// restored in finally, and the Bills button is re-enabled there as well.
		/// </summary>
		public async Task<bool> GetTransactionsAsync()
		{
			bool Result = false;

			TopPanel.IsEnabled = false;
			BottomPanel.IsEnabled = false;
			Wait.StartWait();
			Message.Visibility = Visibility.Visible;
			T.Rows.Clear();

			SqlConnection Connection = null;

			try
			{
				if (Group.ID == 0) throw new DorlenoException("Account Group is not selected !");

				Connection = await ConnectionString.GetConnectionAsync();

				SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + TableName, Connection);
				// Zero means no timeout, and it stays in force for the later commands because this
				// command object is reused.
				Command.CommandTimeout = 0;
				await Command.ExecuteNonQueryAsync();

				// The generated query expects @GROUPING, @GROUP and @DATE; the parameters are
				// cleared afterwards so the summary SELECT runs without them.
				string Qry = CommonFunctions.RPOnAccount(TableName, Params.Type);
				Command.CommandText = Qry;
				Command.Parameters.AddWithValue("@GROUPING", Settings.AccountGrouping);
				Command.Parameters.AddWithValue("@GROUP", Group.ID);
				Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());
				await Command.ExecuteNonQueryAsync();
				Command.Parameters.Clear();

				// Only rows with TRANS > 0 are banded by DAYS: a row with TRANS 5 and DAYS 45
				// falls in COL60, and any DAYS up to 30, including negative values, falls in
				// COL30. TRANS = -1 goes to PRIORPERIOD. Rows with TRANS 0 or other negative
				// values count only in TOTAL, so TOTAL can exceed the sum of the other columns.
				Qry = "SELECT ACCOUNT, ONEX.GETACCOUNT(ACCOUNT) AS NAME, " +
					"SUM(CASE WHEN TRANS > 0 AND DAYS < 31  THEN BALANCE ELSE 0 END) AS COL30," +
					"SUM(CASE WHEN TRANS > 0 AND DAYS > 30 AND DAYS < 61  THEN BALANCE ELSE 0 END) AS COL60," +
					"SUM(CASE WHEN TRANS > 0 AND DAYS > 60 AND DAYS < 91  THEN BALANCE ELSE 0 END) AS COL90," +
					"SUM(CASE WHEN TRANS > 0 AND DAYS > 90 AND DAYS < 121  THEN BALANCE ELSE 0 END) AS COL120," +
					"SUM(CASE WHEN TRANS > 0 AND DAYS > 120 THEN BALANCE ELSE 0 END) AS OTHER," +
					"SUM(CASE WHEN TRANS = -1 THEN BALANCE ELSE 0 END) AS PRIORPERIOD," +
					"SUM(BALANCE) AS TOTAL FROM ONEX." + TableName;

				// The same filter is reapplied in Trans_Click, so the bills shown add up to the
				// row that was selected.
				string Filter = GetFilter();
				if (!string.IsNullOrEmpty(Filter))
				Qry = Qry + " WHERE " + Filter;
				Qry +=  " GROUP BY ACCOUNT ORDER BY NAME;";

				Command.CommandText = Qry;

				SqlDataAdapter Adapter = new SqlDataAdapter(Command);
				DataTable T1 = await AsyncSQL.GetTable(Adapter);

				Utility.CopyTable(T1, T);

				Decimal Total30 = 0;
				Decimal Total60 = 0;
				Decimal Total90 = 0;
				Decimal Total120 = 0;
				Decimal Others = 0;
				Decimal TotalPrior = 0;
				Decimal TotalBalance = 0;

				// Each footer is the sum of the per-account figures already in T, so it always
				// agrees with the visible rows.
				foreach (DataRow R in T.Rows)
				{
					Total30 += (decimal)R["COL30"];
					Total60 += (decimal)R["COL60"];
					Total90 += (decimal)R["COL90"];
					Total120 += (decimal)R["COL120"];
					Others += (decimal)R["OTHER"];
					TotalPrior += (decimal)R["PRIORPERIOD"];
					TotalBalance += (decimal)R["TOTAL"];
				}
				RPAGrid.GetColumn("COL30").Footer = Total30.ToString(Settings.Global.NumberFormat);
				RPAGrid.GetColumn("COL60").Footer = Total60.ToString(Settings.Global.NumberFormat);
				RPAGrid.GetColumn("COL90").Footer = Total90.ToString(Settings.Global.NumberFormat);
				RPAGrid.GetColumn("COL120").Footer = Total120.ToString(Settings.Global.NumberFormat);
				RPAGrid.GetColumn("OTHER").Footer = Others.ToString(Settings.Global.NumberFormat);
				RPAGrid.GetColumn("PRIORPERIOD").Footer = TotalPrior.ToString(Settings.Global.NumberFormat);
				RPAGrid.GetColumn("TOTAL").Footer = TotalBalance.ToString(Settings.Global.NumberFormat);

				// Each account's share of the grand total; for example, 250 out of 1000 gives 25.
				// The loop is skipped when the total is zero or negative, which avoids dividing by
				// zero and leaves PERCENT unset.
				if (TotalBalance > 0)
				foreach (DataRow R in T.Rows)
				{
					R["PERCENT"] = (decimal)R["TOTAL"] * 100 / TotalBalance;
				}

				Result = true;
			}
			catch (Exception error)
			{
				Result = false;
				ExceptionMessage.ShowError(error, Title);
			}
			finally
			{
				ConnectionString.CloseConnection(Connection);
				Wait.StopWait();
				Message.Visibility = Visibility.Collapsed;
				TopPanel.IsEnabled = true;
				BottomPanel.IsEnabled = true;
				TButton.IsEnabled = true;
			}

			// Runs after finally even when loading failed, so the grid redraws with whatever T
			// holds.
			RPAGrid.Reset();
			PushFocus();
			return Result;
		}

		/// <summary>
		/// Joins a condition with AND for each selection whose ID is above zero, and returns an
		/// empty string when there are none. For example, Salesman 4 and Route 9 give "SALESMAN = 4
		/// AND ROUTE = 9".
		/// </summary>
		public string GetFilter()
		{
			string Filter = Salesman.ID > 0 ? "SALESMAN = " + Salesman.ID.ToString() : "";
			if (Consultant.ID > 0)
			{
				Filter += string.IsNullOrEmpty(Filter) ? "" : " AND ";
				Filter = Filter + "CONSULTANT = " + Consultant.ID.ToString();
			}
			if (Route.ID > 0)
			{
				Filter += string.IsNullOrEmpty(Filter) ? "" : " AND ";
				Filter = Filter + "ROUTE = " + Route.ID.ToString();
			}
			return Filter;
		}

		/// <summary>
		/// Adds the columns in display order, each bound by FieldName to a column of T. ACCOUNT is
		/// not displayed but is still read by Trans_Click. Footers start empty and are later set
		/// through GetColumn by field name.
		/// </summary>
		public void StartGrid()
		{
			DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
			Column.DataType = DGridDataType.String;
			Column.Header = "Account";
			Column.Footer = "";
			Column.FieldName = "NAME";
			Column.FillGrid = true;
			RPAGrid.Columns.Add(Column);

			Column = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "0 - 30";
			Column.ToolTip = "0 to 30 days";
			Column.Footer = "";
			Column.FieldName = "COL30";
			Column.FormatString = Settings.Global.NumberFormat;
			Column.CoerceDecimal = Utility.CoerceDecimal;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			RPAGrid.Columns.Add(Column);

			Column = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "31 - 60";
			Column.ToolTip = "31 to 60 days";
			Column.Footer = "";
			Column.FieldName = "COL60";
			Column.FormatString = Settings.Global.NumberFormat;
			Column.CoerceDecimal = Utility.CoerceDecimal;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			RPAGrid.Columns.Add(Column);

			Column = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "61 - 90";
			Column.ToolTip = "61 to 90 days";
			Column.Footer = "";
			Column.FieldName = "COL90";
			Column.FormatString = Settings.Global.NumberFormat;
			Column.CoerceDecimal = Utility.CoerceDecimal;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			RPAGrid.Columns.Add(Column);

			Column = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "91 - 120";
			Column.ToolTip = "91 to 120 days";
			Column.Footer = "";
			Column.FieldName = "COL120";
			Column.FormatString = Settings.Global.NumberFormat;
			Column.CoerceDecimal = Utility.CoerceDecimal;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			RPAGrid.Columns.Add(Column);

			Column = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "121 and Above";
			Column.ToolTip = "Greater than 120 days";
			Column.Footer = "";
			Column.FieldName = "OTHER";
			Column.FormatString = Settings.Global.NumberFormat;
			Column.CoerceDecimal = Utility.CoerceDecimal;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			RPAGrid.Columns.Add(Column);

			Column = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Prior Period";
			Column.ToolTip = "";
			Column.Footer = "";
			Column.FieldName = "PRIORPERIOD";
			Column.FormatString = Settings.Global.NumberFormat;
			Column.CoerceDecimal = Utility.CoerceDecimal;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			RPAGrid.Columns.Add(Column);

			Column = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Total";
			Column.Footer = "";
			Column.FieldName = "TOTAL";
			Column.FormatString = Settings.Global.NumberFormat;
			Column.CoerceDecimal = Utility.CoerceDecimal;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			RPAGrid.Columns.Add(Column);

			Column = new DGridColumn(DGridColumnType.TextBox, RPAGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "%";
			Column.ToolTip = "Total in Percent";
			Column.Footer = "";
			Column.FieldName = "PERCENT";
			// Percent always shows two fixed decimals, whatever the global number format is.
			Column.FormatString = "F2";
			Column.CoerceDecimal = Utility.CoerceDecimal;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			RPAGrid.Columns.Add(Column);

			// Bound only after all columns exist, then the grid is started.
			RPAGrid.BrowseData = new BrowseTable(RPAGrid, T);
			RPAGrid.Start();
		}

		private void Refresh_Click(object sender, RoutedEventArgs e)
		{
			// The task is started without being awaited and its result is ignored; the method
			// itself disables the controls until the load finishes.
			GetTransactionsAsync();
		}

		/// <summary>
		/// Does nothing when no row is selected or the account is not positive. Otherwise it
		/// refills the detail table with that account's filtered rows, sums their balances and
		/// shows them in a modal window.
		/// </summary>
		private void Trans_Click(object sender, RoutedEventArgs e)
		{
			SqlConnection Connection = null;
			try
			{
				DataRow CurrentRow = RPAGrid.GetCurrentDataRow();
				if (CurrentRow != null)
				{
					int Acc = (int)CurrentRow["ACCOUNT"];
					if (Acc > 0)
					{
						Connection = ConnectionString.GetConnection();

						SqlCommand Command = new SqlCommand("", Connection);
						string Qry = "DELETE FROM ONEX." + DetailTableName + ";";
						Command.CommandText = Qry;
						Command.ExecuteNonQuery();

						Qry = "INSERT INTO ONEX." + DetailTableName + " " +
						"(TRANS, DOCUMENT, DATE, DTYPE, NUMBER, ACCOUNT, SALESMAN, CONSULTANT, AMOUNT, " +
						"BALANCE, DAYS, TODAY, SORTCOL, CUSTOMER) SELECT TRANS, DOCUMENT, DATE, DTYPE, NUMBER, ACCOUNT, " +
						"SALESMAN, CONSULTANT, AMOUNT, BALANCE, DAYS, TODAY, SORTCOL, ONEX.GETPEOPLE(PEOPLE) FROM ONEX." + TableName + 
						" WHERE ACCOUNT = " + Acc.ToString();

						string Filter = GetFilter();
						if (!string.IsNullOrEmpty(Filter))
						Qry = Qry + " AND " + Filter;

						// Because of this ordering, the identity IDs of the detail rows follow
						// SORTCOL.
						Qry += " ORDER BY SORTCOL;";
						Command.CommandText = Qry;
						Command.ExecuteNonQuery();
						Command.Parameters.Clear();

						Qry = "SELECT SUM(BALANCE) FROM ONEX." + DetailTableName;
						Command.CommandText = Qry;
						decimal Total = 0;
						// The summed balance is handed to the bills window as Total.
						var Value = Command.ExecuteScalar();
						if (Value != null && Value != DBNull.Value) Total = (decimal)Value;

						// Closed before the modal dialog opens, so the connection is not held
						// while the bills are shown; finally closes it again.
						ConnectionString.CloseConnection(Connection);

						// The bills window receives the detail table name, the report date and the
						// current filter captions as text, so it shows the same selection as this
						// report.
						RPBillsTrans RT = new RPBillsTrans()
						{
							BillBase = "A",
							TableName = DetailTableName,
							Title = Title + " - Bills",
							Date = { OriginalDate = Date.Date.Value.Date },
							Salesman = { Text = Salesman.EntityName },
							Consultant = { Text = Consultant.EntityName },
							Route = { Text = Route.EntityName },
							Account = Acc,
							AccountName = { Text = (string)CurrentRow["NAME"] },
							Total = Total,
							Owner = this,
						};
						RT.ShowDialog();
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionMessage.ShowError(ex, Title);
			}
			finally { ConnectionString.CloseConnection(Connection); }
			// Runs after both success and error, returning focus to the grid.
			PushFocus();
		}
	}
}

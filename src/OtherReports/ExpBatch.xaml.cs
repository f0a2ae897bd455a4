/*
 * Builds a per-batch stock report for goods marked as batch-tracked and shows it in a grid with a
 * stock value total. On load the window sets the date box range and adds the location context
 * menu. It then creates the DataTable T and binds it to the grid; BuildTable must run before
 * StartGrid because StartGrid binds T. Refresh sends one multi-statement SQL batch, built by
 * ReportSQL from the current filter controls, and copies the result into T. It then sums AMOUNT
 * into the Value column footer. The Location field is shared by the location dialog, the context
 * menu and the query, where 0 means all locations.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorleno.Locations;
using Dorleno.Other.Functions;


namespace Dorleno.OtherReports
{
	public partial class ExpBatches : Window
	{
		int Location = Settings.Location;
		/// <summary>
		/// Backing table for the grid. Each refresh clears and refills its rows without replacing
		/// the table, so the binding made in StartGrid stays valid.
		/// </summary>
		DataTable T;

		public ExpBatches()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}
		
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Without this permission the location control is hidden, so the report always
				// uses the configured location.
				if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation)) ChangeLocation.Visibility = Visibility.Collapsed;
				// These set only the range of the date box; the report reads only its single Date
				// value, which becomes @DATE.
				Date.StartDate = new DateTime(2000, 1, 1);
				Date.EndDate = new DateTime(2100, 12, 31);
				AddContextMenu();
				BuildTable();
				StartGrid();
			}
			catch (Exception ex)
			{	
				ExceptionMessage.ShowError(ex, Title);
			}
		}

		public void WindowClose()
		{
			// On No the window stays open and focus returns to the grid.
			if (AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", Title,
				MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes) Close();
			else PushFocus();
		}

		private void PushFocus()
		{
			ExpBatchesGrid.Focus();
		}
	
		private void Window_Close(object sender, MouseButtonEventArgs e)
		{
			WindowClose();
		}

		private void Exit_Click(object sender, RoutedEventArgs e)
		{
			WindowClose();
		}

		#region Location

		private void Change_Location(object sender, MouseButtonEventArgs e)
		{
			GetLocation();
		}
		
		void GetLocation()
		{
			// The dialog reads and fills this object; the ID is seeded with the current location,
			// and Cancelled, ID and Name are read back after ShowDialog returns.
			ReturnValue RetValue = new ReturnValue();
			LocationSelection LocationWindow = new LocationSelection();
			RetValue.ID = Location;
			LocationWindow.RetParams = RetValue;
			LocationWindow.Owner = this;
			LocationWindow.ShowDialog();
			if (!RetValue.Cancelled) SetLocation(RetValue);
		}

		public void SetLocation(ReturnValue R)
		{
			// Updates only the field and the label; the grid keeps its old rows until Refresh is
			// pressed again.
			Location = R.ID;
			LocationName.Text = R.Name;
		}
		
		private void AddContextMenu()
		{
			System.Windows.Media.FontFamilyConverter fontFamilyConverter = new System.Windows.Media.FontFamilyConverter();
			ContextMenu menu = new ContextMenu();

			MenuItem MenuItem = new MenuItem();
			MenuItem.Header = "Select a Location";
			MenuItem.FontFamily = (System.Windows.Media.FontFamily)fontFamilyConverter.ConvertFromString(CommonProperties.FontFamily);
			MenuItem.Tag = "Select";
			MenuItem.Click += new RoutedEventHandler(Menu_Click);
			menu.Items.Add(MenuItem);

			MenuItem = new MenuItem();
			MenuItem.Header = "Select All Locations";
			MenuItem.FontFamily = (System.Windows.Media.FontFamily)fontFamilyConverter.ConvertFromString(CommonProperties.FontFamily);
			MenuItem.Tag = "All";
			MenuItem.Click += new RoutedEventHandler(Menu_Click);
			menu.Items.Add(MenuItem);

			ChangeLocation.ContextMenu = menu;
			ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
		}

		private void Menu_Click(object sender, RoutedEventArgs e)
		{
			// Tag tells the two items apart; "All" sets ID 0, which ReportSQL treats as no
			// location filter.
			if ((string)((MenuItem)sender).Tag == "Select") GetLocation();
			else
			{
				ReturnValue RetValue = new ReturnValue();
				RetValue.ID = 0;
				RetValue.Name = "All";
				SetLocation(RetValue);
			}
		}
		#endregion Location

		#region Wait
		
		public void StartWait()
		{
			Wait.Visibility = Visibility.Visible;
			Wait.StartWait();
			Message.Visibility = Visibility.Visible;
			// Disabling the window blocks filter changes and a second Refresh while a query is
			// running.
			IsEnabled = false;
		}

		public void StopWait()
		{
			Wait.StopWait();
			Wait.Visibility = Visibility.Hidden;
			Message.Visibility = Visibility.Hidden;
			IsEnabled = true;
		}
		#endregion Wait
		
		#region Grid

		public void BuildTable()
		{
			// Create DataTable for Report.

			T = new DataTable();
			
			// Column names and types match the aliases of the final SELECT in ReportSQL.
			DataColumn dc = new DataColumn("GOODS", typeof(System.String));
			T.Columns.Add(dc);
			
			dc = new DataColumn("CODE", typeof(System.String));
			T.Columns.Add(dc);
			
			dc = new DataColumn("BATCH", typeof(System.String));
			T.Columns.Add(dc);
			
			dc = new DataColumn("EXPIRY", typeof(System.DateTime));
			T.Columns.Add(dc);
			
			dc = new DataColumn("UNIT", typeof(System.String));
			T.Columns.Add(dc);
			
			dc = new DataColumn("QUANTITY", typeof(System.Decimal));
			T.Columns.Add(dc);
			
			dc = new DataColumn("RATE", typeof(System.Decimal));
			T.Columns.Add(dc);
			
			dc = new DataColumn("AMOUNT", typeof(System.Decimal));
			T.Columns.Add(dc);
			
			dc = new DataColumn("SUPPLIER", typeof(System.String));
			T.Columns.Add(dc);
			
			dc = new DataColumn("DATE", typeof(System.DateTime));
			T.Columns.Add(dc);
			
			dc = new DataColumn("NUMBER", typeof(System.String));
			T.Columns.Add(dc);
		}
		
		public void StartGrid()
		{
			// Define Columns in GridView.

			DGridColumn C;
			
			C = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Item";
			C.Footer = "";
			C.FieldName = "GOODS";
			C.FillGrid = true;
			ExpBatchesGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Code";
			C.ToolTip = "Item Code";
			C.Footer = "";
			C.FieldName = "CODE";
			ExpBatchesGrid.Columns.Add(C);
			
			C = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Batch";
			C.ToolTip = "Batch Number";
			C.Footer = "";
			C.FieldName = "BATCH";
			ExpBatchesGrid.Columns.Add(C);
			
			C = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
			C.DataType = DGridDataType.DateTime;
			C.Header = "Expiry";
			C.Footer = "";
			C.FieldName = "EXPIRY";
			C.FormatString = Settings.Global.DateFormatString;
			ExpBatchesGrid.Columns.Add(C);
			
			C = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Unit";
			C.ToolTip = "";
			C.Footer = "";
			C.FieldName = "UNIT";
			ExpBatchesGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
			C.DataType = DGridDataType.Decimal;
			C.Header = "Quantity";
			C.ToolTip = "Current Stock";
			C.Footer = "";
			C.FieldName = "QUANTITY";
			C.FormatString = Settings.Global.QuantityFormat;
			C.CoerceDecimal = Utility.CoerceDecimal;
			C.HorizontalContentAlignment = HorizontalAlignment.Right;
			ExpBatchesGrid.Columns.Add(C);
			
			C = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
			C.DataType = DGridDataType.Decimal;
			C.Header = "Rate";
			C.Footer = "";
			C.FieldName = "RATE";
			C.FormatString = Settings.Global.NumberFormat;
			C.CoerceDecimal = Utility.CoerceDecimal;
			C.HorizontalContentAlignment = HorizontalAlignment.Right;
			ExpBatchesGrid.Columns.Add(C);
			
			C = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
			C.DataType = DGridDataType.Decimal;
			C.Header = "Value";
			C.ToolTip = "Value of Current Stock";
			// The AMOUNT footer is the only one overwritten later, with the stock value total.
			C.Footer = "";
			C.FieldName = "AMOUNT";
			C.FormatString = Settings.Global.NumberFormat;
			C.CoerceDecimal = Utility.CoerceDecimal;
			C.HorizontalContentAlignment = HorizontalAlignment.Right;
			ExpBatchesGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Supplier";
			C.ToolTip = "Last Supplier";
			C.Footer = "";
			C.FieldName = "SUPPLIER";
			ExpBatchesGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
			C.DataType = DGridDataType.DateTime;
			C.Header = "Date";
			C.ToolTip = "Document Date";
			C.Footer = "";
			C.FieldName = "DATE";
			C.FormatString = Settings.Global.DateFormatString;
			ExpBatchesGrid.Columns.Add(C);
			
			C = new DGridColumn(DGridColumnType.TextBox, ExpBatchesGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Number";
			C.ToolTip = "Document Number";
			C.Footer = "";
			C.FieldName = "NUMBER";
			ExpBatchesGrid.Columns.Add(C);
			
			// Bind the T to ExpBatchesGrid.
			ExpBatchesGrid.BrowseData = new BrowseTable(ExpBatchesGrid, T);
			ExpBatchesGrid.Start();
		}
		#endregion Grid
		
		#region Report
		
		private void Refresh_Click(object sender, RoutedEventArgs e)
		{
			BuildReportAsync();
		}
		
		public string ReportSQL()
		{
			string S = "";

			// #GTA holds one row per inventory line of balanced documents of type 'R' and document
			// 4, on non-cash accounts, dated on or before @DATE. DAYS is how many days that
			// document lies before @DATE. #GTB keeps the smallest DAYS for each goods and batch;
			// for documents 10 and 3 days before @DATE it keeps 3. #BLS joins back on that DAYS
			// value to recover date, number and account. DISTINCT merges several lines of one
			// document, and of two documents with the same DAYS only the higher ID is kept.
			S = "SELECT " +
				"	T.ID AS TRANS, " +
				"	T.DATE AS DATE, " +
				"	T.NUMBER AS NUMBER, " +
				"	IV.GOODS AS GOODS, " +
				"	IV.BATCH AS BATCH, " +
				"	T.ACCOUNT AS ACCOUNT, " +
				"	DATEDIFF(DAY, T.DATE, @DATE) AS DAYS INTO #GTA " +
				"FROM " +
				"	ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID INNER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID " +
				"WHERE " +
				"	T.TYPE = 'R' AND T.DOCUMENT = 4 AND T.BALANCE = 'Y' AND T.DATE <= @DATE AND A.CASH = 'N' " + (Location > 0 ? "AND IV.LOCATION = @LOCATION" : "") + "; " +
				
				"SELECT " +
				"	GOODS, BATCH, MIN(DAYS) AS DAYS INTO #GTB " +
				"FROM " +
				"	#GTA " +
				"GROUP BY " +
				"	GOODS, " +
				"	BATCH; " +
				
				"SELECT DISTINCT " +
				"	GA.GOODS, " +
				"	GA.BATCH, " +
				"	GA.DATE, " +
				"	GA.NUMBER, " +
				"	GA.ACCOUNT INTO #BLS " +
				"FROM " +
				"	#GTA AS GA INNER JOIN #GTB AS GB ON GA.GOODS = GB.GOODS AND GA.BATCH = GB.BATCH AND GA.DAYS = GB.DAYS " +
				"WHERE " +
				"	GA.TRANS = (SELECT MAX(X.TRANS) FROM #GTA AS X WHERE X.GOODS = GA.GOODS AND X.BATCH = GA.BATCH AND X.DAYS = GA.DAYS); "; 

			// Get Balance.

			S += "SELECT G.ID AS GOODS, B.ID AS BATCH, B.NAME, B.EXPDATE, ";
			// Indexes follow the Rate combo box order: Purchase Rate, Sales Rate, MRP.
			switch (Rate.SelectedIndex)
			{
				case 0:
					S += "B.PRATE";
					break;
				case 1:
					S += "B.SRATEA";
					break;
				case 2:
					S += "B.MRP";
					break;
			}
			
			// Every batch of batch-tracked goods is included whatever its stock; STOCK comes from
			// the balance function for the chosen location.
			S += " AS RATE, ONEX.GETGOODSCBAL(G.ID, B.ID, @LOCATION) AS STOCK INTO #BATCHES FROM ONEX.GOODS AS G INNER JOIN ONEX.BATCH AS B ON B.GOODS = G.ID WHERE G.BATCH = 'Y'";

			// Index 1 keeps batches expiring on or before @DATE and index 2 keeps those expiring
			// after it. Both exclude batches with no expiry date, and index 0 adds no filter.
			if (Expiry.SelectedIndex > 0)
			{
				S += " AND B.EXPDATE IS NOT NULL";
				switch (Expiry.SelectedIndex)
				{
					case 1:
						S += " AND B.EXPDATE <= @DATE";
						break;
					case 2:
						S += " AND B.EXPDATE > @DATE";
						break;
				}
			}

			// A Company ID of 0 means no maker filter; the parameter is still always sent.
			if (Company.ID > 0) S += " AND G.GOODSCOMPANY = @COMPANY";
			S += "; ";
				
			// Get Balance Daywise Data.
				
			S += "SELECT BH.GOODS, BH.BATCH, BH.NAME AS NAME, BH.EXPDATE, BH.RATE, BH.STOCK, BH.RATE * BH.STOCK AS AMOUNT, SUP.ACCOUNT, SUP.DATE, SUP.NUMBER INTO #REPORT FROM #BATCHES AS BH LEFT OUTER JOIN #BLS AS SUP ON BH.BATCH = SUP.BATCH";

			// The left join on batch keeps batches without supplier history, with null supplier
			// columns. When a supplier is chosen, this WHERE drops those batches. Each batch has at
			// most one row in #BLS.
			if (Account.ID > 0) S += " WHERE SUP.ACCOUNT = @ACCOUNT";
			S += "; ";
			
			// A negative AMOUNT is shown as 0 while QUANTITY keeps the negative stock; stock -5 at
			// rate 10 gives AMOUNT 0, so it adds nothing to the total.
			S += "SELECT G.NAME AS GOODS, G.CODE AS CODE, R.NAME AS BATCH, R.EXPDATE AS EXPIRY, ONEX.GETUNIT(G.UNIT, 'U') AS UNIT, R.STOCK AS QUANTITY, R.RATE, IIF(R.AMOUNT >= 0, R.AMOUNT, 0) AS AMOUNT, ONEX.GETACCOUNT(R.ACCOUNT) AS SUPPLIER, R.DATE, R.NUMBER FROM #REPORT AS R INNER JOIN ONEX.GOODS AS G ON R.GOODS = G.ID ORDER BY G.NAME;";
			
			return S;
		}

		public async Task<bool> BuildReportAsync()
		{
			bool Done = false;
			DateTime ReportDate = Date.Date.Value.GetJustDate();
			StartWait();
			SqlConnection Connection = null;

			try
			{
				// The rows and footer are cleared before querying, so after a failure the grid
				// shows no rows and a zero total.
				T.Rows.Clear();
				ExpBatchesGrid.GetColumn("AMOUNT").Footer = 0.ToString(Settings.Global.NumberFormat);
				Connection = await ConnectionString.GetConnectionAsync();
				SqlCommand cmd = new SqlCommand(ReportSQL(), Connection);
				cmd.Parameters.AddWithValue("@DATE", ReportDate);
				// All four parameters are always added, whichever optional clauses ReportSQL
				// included.
				cmd.Parameters.AddWithValue("@LOCATION", Location);
				cmd.Parameters.AddWithValue("@COMPANY", Company.ID);
				cmd.Parameters.AddWithValue("@ACCOUNT", Account.ID);
				// A timeout of 0 lets the batch run without a time limit.
				cmd.CommandTimeout = 0;
				// The SELECT INTO statements return no result set, so the table holds only the
				// final SELECT.
				DataTable Tbl = await AsyncSQL.GetTable(new SqlDataAdapter(cmd));
				Utility.CopyTable(Tbl, T);
				Decimal DecTotal;
				DecTotal = 0;
				// Null amounts are skipped; amounts 120.50, null and 30 give a footer of 150.50.
				foreach (DataRow DR in T.Rows)
				{
					if (DR["AMOUNT"] != DBNull.Value)
						DecTotal = DecTotal + (decimal)DR["AMOUNT"];
					else DecTotal = DecTotal + 0;
				}

				ExpBatchesGrid.GetColumn("AMOUNT").Footer = DecTotal.ToString(Settings.Global.NumberFormat);
				Done = true;
			}
			catch (Exception ex)
			{
				ExceptionMessage.ShowError(ex, Title);
			}
			finally
			{
				// Runs after success or error, so the connection is closed and the window enabled
				// again either way.
				ConnectionString.CloseConnection(Connection);
				StopWait();
			}

			// Reset and focus run on both outcomes; Done stays false when an error was shown.
			ExpBatchesGrid.Reset();
			PushFocus();
			return Done;
		}
		#endregion Report
		
	}
}

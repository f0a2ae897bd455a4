/*
 * A WPF report window that lists the inventory lines of transactions with TYPE 'R' and BALANCE 'Y'
 * for one chosen document type and period, optionally narrowed by account, goods and location. On
 * load it drops and recreates a work table, builds the grid columns over that table and, when
 * Params is ready, copies the passed filters into the controls and fills the table at once.
 * GetTransactionsAsync empties the work table, refills it with the INSERT ... SELECT built by
 * GetSql, then resets the grid, which browses only the work table. The view and margin actions
 * read fields of the current grid row to open the source document or its margin breakdown.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Windows.Media;


namespace Dorleno.OtherReports
{
using System.Threading.Tasks;

	public partial class GATransactions : Window
	{
		/// <summary>
		/// Must be assigned before the window loads: Window_Loaded reads IsMargin and IsReady from
		/// it with no null check.
		/// </summary>
		public ReportParams Params;
		private bool Started = false;
		/// <summary>
		/// A value of 0 means all locations: GetSql adds the location filter only when this is
		/// greater than 0.
		/// </summary>
		public int Location = Settings.Location;
		/// <summary>
		/// Name of the work table under the ONEX schema. It is dropped and recreated on load and
		/// emptied and refilled on each refresh, and the grid reads from it.
		/// </summary>
		private string TableName = Utility.GetReportTableName("T");

		public GATransactions()
		{
			InitializeComponent();
			
			CommonProperties.SetWindowProperties(this);


		}
		
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{

			SqlConnection Connection = null;

			try
			{

				// Only the control is collapsed. AddContextMenu still attaches its menu to it.
				if(!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
				{
					
					ChangeLocation.Visibility = Visibility.Collapsed;
				}

				AddContextMenu();

				// These defaults are overwritten further down when the caller passed ready
				// parameters.
				From.OriginalDate = Settings.StartDate;
				To.OriginalDate = Settings.EndDate;

				// Each radio control's Name is the key passed to Document.GetDocument. GetDocument
				// and SetDocument use the same lookup to map the selection to a document ID.
				SUI.Content = Document.GetDocument(SUI.Name).Name;
				DNI.Content = Document.GetDocument(DNI.Name).Name;
				CNI.Content = Document.GetDocument(CNI.Name).Name;

				SUO.Content = Document.GetDocument(SUO.Name).Name;
				DNO.Content = Document.GetDocument(DNO.Name).Name;
				CNO.Content = Document.GetDocument(CNO.Name).Name;

				MarginButton.Visibility = (Params.IsMargin) ? Visibility.Visible : Visibility.Collapsed ;

				Connection = ConnectionString.GetConnection();

				// Dropping before creating means a table left over from an earlier run is replaced
				// with the layout from TableSql.
				SqlCommand Command = new SqlCommand("IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ", Connection);

				Command.ExecuteNonQuery();

				Command.CommandText = TableSql();

				Command.ExecuteNonQuery();

				// Runs after the table exists, because the grid's SQLBrowse is bound to it.
				StartGrid();

			}

			catch (Exception x) 
			{ 

				// Invalidating the window makes IsValid false, so the automatic run below is
				// skipped when setup fails.
				this.Invalidate();

				TopPanel.IsEnabled = false;

				ExceptionMessage.ShowError(x, this.Title);

			}

			finally
			{

				ConnectionString.CloseConnection(Connection);

			}
			
			// Only when setup succeeded and the caller supplied ready parameters are the filters
			// copied in and the report run without user action.
			if (this.IsValid() && Params.IsReady)
			{
				
				From.OriginalDate = Params.From;
				
				To.OriginalDate = Params.To;
				
				ReturnValue R = new ReturnValue {ID = Params.Location, Name = Params.LocationName};
				
				SetLocation(R);
				
				SetDocument(Params.Document);

				Goods.ID = Params.Goods;
				Goods.EntityName = Params.GoodsName;
										
				Account.ID = Params.Account;
				Account.EntityName = Params.AccountName;
				
				// Not awaited: the handler goes on and sets Started while the query runs. Errors
				// are reported inside GetTransactionsAsync.
				GetTransactionsAsync();
			}

			Started = true;

		}

		/// <summary>
		/// Tests all six toggles in order, so if more than one is checked the last one wins. With
		/// none checked it returns 0, which GetSql turns into T.DOCUMENT = 0.
		/// </summary>
		public int GetDocument()
		{
		
			int ID = 0;

			if(SUI.IsChecked == true)
			{
			
				ID = Document.GetDocument(SUI.Name).ID;
				
			}

			if(DNI.IsChecked == true)
			{
			
				ID = Document.GetDocument(DNI.Name).ID;
				
			}

			if(CNI.IsChecked == true)
			{
			
				ID = Document.GetDocument(CNI.Name).ID;
				
			}

			if(SUO.IsChecked == true)
			{
			
				ID = Document.GetDocument(SUO.Name).ID;
				
			}

			if(DNO.IsChecked == true)
			{
			
				ID = Document.GetDocument(DNO.Name).ID;
				
			}

			if(CNO.IsChecked == true)
			{
			
				ID = Document.GetDocument(CNO.Name).ID;
				
			}

			return ID;
		}
		
		/// <summary>
		/// Checks every control whose document ID equals ID and unchecks none. If no ID matches,
		/// the selection stays as it was.
		/// </summary>
		public void SetDocument(int ID)
		{
		
			if(Document.GetDocument(SUI.Name).ID == ID)
			{

				SUI.IsChecked = true;

			}

			if(Document.GetDocument(DNI.Name).ID == ID)
			{

				DNI.IsChecked = true;

			}

			if(Document.GetDocument(CNI.Name).ID == ID)
			{

				CNI.IsChecked = true;

			}

			if(Document.GetDocument(SUO.Name).ID == ID)
			{

				SUO.IsChecked = true;

			}

			if(Document.GetDocument(DNO.Name).ID == ID)
			{

				DNO.IsChecked = true;

			}

			if(Document.GetDocument(CNO.Name).ID == ID)
			{

				CNO.IsChecked = true;

			}
		}
		
		public void PushFocus()
		{
			
			GAGrid.Focus();
			
		}
		

		private void Window_Close(object sender, MouseButtonEventArgs e)
		{
			ExitWindow();
		}
		
		private void Exit_Click(object sender, RoutedEventArgs e)
		{
			ExitWindow();
		}
		/// <summary>
		/// Closes only on a Yes answer. Otherwise focus returns to the grid.
		/// </summary>
		public void ExitWindow()
		{
		
			if (AlertBox.MessageBoxEx(this.Title + @"
Are you sure you want to exit !", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) 
			{
				this.Close();
			}
			else
			{
				PushFocus();
			}
		}
		
		private void Change_Location(object sender, MouseButtonEventArgs e)
		{
        
			GetLocation();
		}
		
		/// <summary>
		/// The dialog receives the current Location through RetParams and writes its choice back
		/// into the same object. The choice is applied only when the dialog was not cancelled.
		/// </summary>
		private void GetLocation()
		{
		
			ReturnValue RetParams = new ReturnValue();
			
			Locations.LocationSelection LocationSelection = new Locations.LocationSelection();
			
			RetParams.ID = Location;
			
			LocationSelection.RetParams = RetParams;
			
			LocationSelection.Owner = this;
			
			LocationSelection.ShowDialog(); 
			
			if (!RetParams.Cancelled)
			{
			
				SetLocation(RetParams);
				
			}
			
		}
		
		/// <summary>
		/// Updates both the field GetSql filters on and the name shown to the user.
		/// </summary>
		public void SetLocation(ReturnValue R)
		{
		
			Location = R.ID;
			
			LocationName.Text = R.Name;
			
		}
		
		
		/// <summary>
		/// Both menu items share Menu_Click, which tells them apart by their Tag string.
		/// </summary>
		private void AddContextMenu()
		{
		
			System.Windows.Media.FontFamilyConverter FontFamilyConverter = new System.Windows.Media.FontFamilyConverter();
			
			ContextMenu CM = new ContextMenu();
			
			MenuItem MI = new MenuItem();
			
			MI.Header = "Select a Location";
			
			MI.FontFamily = (System.Windows.Media.FontFamily) FontFamilyConverter.ConvertFromString(CommonProperties.FontFamily);
			
			MI.Tag = "Select" ;
			
			MI.Click += Menu_Click;
			
			CM.Items.Add(MI);

				
			MI = new MenuItem();
			
			MI.Header = "Select All Locations";
			
			MI.FontFamily = (System.Windows.Media.FontFamily) FontFamilyConverter.ConvertFromString(CommonProperties.FontFamily);
			
			MI.Tag = "All" ;
			
			MI.Click += Menu_Click;
			
			CM.Items.Add(MI);


			ChangeLocation.ContextMenu = CM;
			
			ChangeLocation.ToolTip = @"Select Location.
To display a menu of options right click here.";
			
		}
		
        private void Menu_Click(object sender, RoutedEventArgs e)
        {

			// Any tag other than "Select" is treated as All and sets Location to 0, which removes
			// the location filter.
			if ((string) ((MenuItem) sender).Tag == "Select")
			{
				
				GetLocation();
				
			}
			else
			{
				
				ReturnValue R = new ReturnValue ();
				
				R.ID = 0;
				
				R.Name = "All" ;
				
				SetLocation(R);
				
			}
			
        }
		
		/// <summary>
		/// Builds an INSERT into the work table with no column list, so the SELECT list must match
		/// TableSql's column order after the identity ID. QUANTITY is kept as stored when DIVISION
		/// is 'Y'; otherwise it is divided by the inventory's CONVERSION, with 1 used when
		/// CONVERSION is 0 or less. For example, 24 with CONVERSION 12 gives 2, and 24 with
		/// CONVERSION 0 stays 24. AMOUNT and DISCOUNT are zero unless AMDPOSTED is 'Y', while NET
		/// is kept if either AMDPOSTED or TAXPOSTED is 'Y'.
		/// </summary>
		public string GetSql()
		{
		
		
			string S = @"INSERT INTO ONEX." + TableName + @" SELECT
T.ID AS TRANS,
CONCAT(T.DATESORT, T.NUMBER) AS SORTCOL,
T.DATE,
T.NUMBER,
T.DOCUMENT, 
T.ACCOUNT,
I.GOODS,
I.DIVISION,
IIF(I.DIVISION = 'Y', I.QUANTITY, I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1)) AS QUANTITY,
I.FREE,
CASE WHEN I.AMDPOSTED = 'Y' THEN I.AMOUNT ELSE 0 END AS AMOUNT,
CASE WHEN I.AMDPOSTED = 'Y' THEN I.DPOSTED ELSE 0 END AS DISCOUNT,
CASE WHEN I.AMDPOSTED = 'Y' OR I.TAXPOSTED = 'Y' THEN I.NET ELSE 0 END AS NET,
'' AS BLANK
FROM
ONEX.INVTRANS AS I
INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID
INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID ";

// The dates go in as parameters. The document, account, goods and location IDs are appended as
// integer text, and each optional filter only when its ID is greater than 0.
S = S + @"WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END AND T.DOCUMENT = " + GetDocument().ToString();

			if(Account.ID > 0)
			{
			
				S = S + @" AND T.ACCOUNT = " + Account.ID.ToString();
				
			}
			
			if(Goods.ID > 0)
			{
			
				S = S + @" AND IV.GOODS = " + Goods.ID.ToString();
				
			}
			
			if(Location > 0)
			{
			
				S = S + @" AND IV.LOCATION = " + Location.ToString();
				
			}
			
			
			// SORTCOL joins DATESORT and NUMBER, so ordering on it sorts by date first and then by
			// number as text.
			S = S + @" ORDER BY SORTCOL;";

			return S;
			
		}
		
		
		/// <summary>
		/// The ID identity column is filled by the server. The remaining columns, in this order,
		/// receive the SELECT list from GetSql.
		/// </summary>
		public string TableSql()
		{
		
			string S = "CREATE TABLE ONEX." + TableName + @" (
			ID INT IDENTITY PRIMARY KEY CLUSTERED, 
			TRANS INT DEFAULT 0, 
			SORTCOL VARCHAR(30) DEFAULT '', 
			DATE DATETIME,
			NUMBER VARCHAR(20) DEFAULT '', 
			DOCUMENT INT DEFAULT 0,
			ACCOUNT INT DEFAULT 0, 
			GOODS INT DEFAULT 0, 
			DIVISION CHAR(1), 
			QUANTITY DECIMAL(18,4) DEFAULT 0,
			FREE CHAR(1) DEFAULT 'N',
			AMOUNT DECIMAL(18,4) DEFAULT 0,
			DISCOUNT DECIMAL(18,4) DEFAULT 0,
			NET DECIMAL(18,4) DEFAULT 0,
			BLANK VARCHAR(1) DEFAULT ''
			)";


		return S;
			
		}

		
		/// <summary>
		/// Defines the visible and hidden grid columns. The PARTY, GS and UNIT columns are not
		/// stored in the work table; they are computed from the stored IDs through the ONEX
		/// functions given in Function.
		/// </summary>
		public void StartGrid()
		{

			
			DGridColumn C;

			C = new DGridColumn(DGridColumnType.TextBox, GAGrid);
			C.DataType = DGridDataType.DateTime;
			C.Header = "Date";
			C.Footer = "";
			C.FieldName = "DATE";
			C.FormatString = Settings.Global.DateFormatString;
			GAGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, GAGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Number";
			C.Footer = "";
			C.FieldName = "NUMBER";
			GAGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, GAGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Customer or Supplier";
			C.Footer = "";
			C.FieldName = "PARTY";
			C.Function = "ONEX.GETACCOUNT (ACCOUNT) AS PARTY";
			GAGrid.Columns.Add(C);
			
			C = new DGridColumn(DGridColumnType.TextBox, GAGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Goods or Service";
			C.Footer = "";
			C.FieldName = "GS";
			C.Function = "ONEX.GETGOODSNAME (GOODS) AS GS";
			GAGrid.Columns.Add(C);
			
			C = new DGridColumn(DGridColumnType.TextBox, GAGrid);
			C.DataType = DGridDataType.String;
			C.Header = "Unit";
			C.Footer = "";
			C.FieldName = "UNIT";
			C.Function = "ONEX.GETGOODSUNITNAME (GOODS, DIVISION) AS UNIT";
			GAGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, GAGrid);
			C.DataType = DGridDataType.Decimal;
			C.Header = "Quantity";
			C.Footer = "";
			C.FieldName = "QUANTITY";
			C.FormatString = Settings.Global.QuantityFormat;
			C.CoerceDecimal = Utility.CoerceDecimal;
			C.HorizontalContentAlignment = HorizontalAlignment.Right;
			GAGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.CheckBox, GAGrid);
			C.Header = "F";
			C.ToolTip = "Free of Cost";
			C.Footer = "";
			C.FieldName = "FREE";
			// Only the text "Y" shows as checked. Any other value shows unchecked.
			C.GetBool = x => { return (x == "Y") ? true : false; };
			C.HorizontalContentAlignment = HorizontalAlignment.Center;
			GAGrid.Columns.Add(C);
			
			C = new DGridColumn(DGridColumnType.TextBox, GAGrid);
			C.DataType = DGridDataType.Decimal;
			C.Header = "Amount";
			C.Footer = "";
			C.FieldName = "AMOUNT";
			C.FormatString = Settings.Global.NumberFormat;
			C.CoerceDecimal = Utility.CoerceDecimal;
			C.HorizontalContentAlignment = HorizontalAlignment.Right;
			GAGrid.Columns.Add(C);
			
			C = new DGridColumn(DGridColumnType.TextBox, GAGrid);
			C.DataType = DGridDataType.Decimal;
			C.Header = "Discount";
			C.Footer = "";
			C.FieldName = "DISCOUNT";
			C.FormatString = Settings.Global.NumberFormat;
			C.CoerceDecimal = Utility.CoerceDecimal;
			C.HorizontalContentAlignment = HorizontalAlignment.Right;
			GAGrid.Columns.Add(C);
			
			C = new DGridColumn(DGridColumnType.TextBox, GAGrid);
			C.DataType = DGridDataType.Decimal;
			C.Header = "Net";
			C.Footer = "";
			C.FieldName = "NET";
			C.FormatString = Settings.Global.NumberFormat;
			C.CoerceDecimal = Utility.CoerceDecimal;
			C.HorizontalContentAlignment = HorizontalAlignment.Right;
			GAGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, GAGrid);
			C.DataType = DGridDataType.String;
			C.Header = "";
			C.ToolTip = "";
			C.Footer = "";
			C.FieldName = "BLANK";
			// This empty column takes up the spare width of the grid.
			C.FillGrid = true;
			GAGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, GAGrid);
			C.DataType = DGridDataType.String;
			C.Header = "SORT";
			C.Footer = "";
			C.FieldName = "SORTCOL";
			// Hidden, but it gives the grid the same order as the ORDER BY in GetSql.
			C.IsSortColumn = true;
			C.Hidden = true;
			GAGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, GAGrid);
			C.DataType = DGridDataType.Integer;
			C.Header = "T";
			C.Footer = "";
			C.FieldName = "TRANS";
			C.Hidden = true;
			C.HorizontalContentAlignment = HorizontalAlignment.Right;
			GAGrid.Columns.Add(C);
			
			C = new DGridColumn(DGridColumnType.TextBox, GAGrid);
			C.DataType = DGridDataType.Integer;
			C.Header = "D";
			C.Footer = "";
			C.FieldName = "DOCUMENT";
			C.Hidden = true;
			C.HorizontalContentAlignment = HorizontalAlignment.Right;
			GAGrid.Columns.Add(C);

			C = new DGridColumn(DGridColumnType.TextBox, GAGrid);
			C.DataType = DGridDataType.Integer;
			C.Header = "ID";
			C.Footer = "";
			C.FieldName = "ID";
			// The identity ID is the row key the grid browses by.
			C.IsPrimaryKey = true;
			C.Hidden = true;
			C.HorizontalContentAlignment = HorizontalAlignment.Right;
			GAGrid.Columns.Add(C);
		
			// The grid reads rows from the work table, not from the source tables, so it shows
			// data only after GetTransactionsAsync has filled it.
			GAGrid.BrowseData = new SQLBrowse(GAGrid, ConnectionString.Database, "ONEX." + TableName);

			GAGrid.Start();

		}
		
		/// <summary>
		/// Returns true only when the work table was emptied and refilled without error. The panels
		/// are disabled for the duration and are always re-enabled in finally.
		/// </summary>
		public async Task<bool> GetTransactionsAsync()
		{
		
			bool OK = false;

			TopPanel.IsEnabled = false;
			
			BottomPanel.IsEnabled = false;

			Wait.StartWait();

			Message.Visibility = Visibility.Visible;

			SqlConnection Connection = null;
			
			try
			{

				// The period is checked before any connection opens. A start after the end is
				// reported as an error, and the grid is left unchanged.
				if(From.Date.Value.Date.GetJustDate() > To.Date.Value.Date.GetJustDate()) throw new DorlenoException("Invalid Period !");
					
				Connection = await ConnectionString.GetConnectionAsync();

				// Deleting first keeps rows from a previous run from mixing with the new ones. A
				// CommandTimeout of 0 lets both statements run with no time limit.
				SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + TableName, Connection);
				
				Command.CommandTimeout = 0;
						
				await Command.ExecuteNonQueryAsync();
				
				Command.CommandText = GetSql();
				Command.Parameters.AddWithValue("@BEGIN", From.Date.Value.Date.GetJustDate());
				Command.Parameters.AddWithValue("@END", To.Date.Value.Date.GetJustDate());
				Command.Parameters.AddWithValue("@NET", "N");
						
						
				await Command.ExecuteNonQueryAsync();
				
				OK = true;
				
			}
			catch (Exception x) 
			{ 
			
				OK = false;
				
				ExceptionMessage.ShowError(x, this.Title);
			}
			finally
			{
				
				ConnectionString.CloseConnection(Connection);
				Wait.StopWait();
				
				Message.Visibility = Visibility.Hidden;

				TopPanel.IsEnabled = true;

				BottomPanel.IsEnabled = true;

			}
			
			if(OK)
			{

				// The grid is reset and rebuilt only after a successful fill. The PARTY and GS
				// widths are set before RebuildGrid and depend on whether the account and goods
				// filters were used in this run.
				GAGrid.Reset();
				
				if(Account.ID > 0)
				{
				
					GAGrid.GetColumn("PARTY").Width = 3;
					
				}
				else
				{
				
					GAGrid.GetColumn("PARTY").Width = 0;
					
				}
				
				if(Goods.ID > 0)
				{
				
					GAGrid.GetColumn("GS").Width = 3;
					
				}
				else
				{
				
					GAGrid.GetColumn("GS").Width = 0;
					
				}
				
				GAGrid.RebuildGrid();

				StatusBox.Text = Utility.GetUpdatedTime();

				PushFocus();
				
			}
			return OK;

		}
		
		/// <summary>
		/// Fire-and-forget: the result is not awaited, and failures are shown by
		/// GetTransactionsAsync itself.
		/// </summary>
		private void Refresh_Click(object sender, RoutedEventArgs e)
		{
		
			GetTransactionsAsync();
		}
		
		/// <summary>
		/// Reads TRANS and DOCUMENT from the current row; a missing value raises a read error that
		/// is shown to the user. The document opens only when both values are positive, and focus
		/// returns to the grid in every case.
		/// </summary>
		private void View_Click(object sender, RoutedEventArgs e)
		{

			if(GAGrid.HasRows())
			{

				try
				{

					int Trans = 0;

					int Document = 0;

					FieldValue Val = GAGrid.GetCurrentFieldValue("TRANS");

					if(Val.Present) {Trans = (int) Val.Value ;} else {throw new DorlenoException(ErrorStrings.DataReadError);} ;

					Val = GAGrid.GetCurrentFieldValue("DOCUMENT");

					if(Val.Present) {Document = (int) Val.Value ;} else {throw new DorlenoException(ErrorStrings.DataReadError);} ;

					if(Trans > 0 && Document > 0)
					{

						DocumentView.ViewDocument(Dorleno.Document.GetDocument(Document), DocumentClass.Regular, Trans, this, true);

					}

				}

				catch (Exception x) 
				{ 

					ExceptionMessage.ShowError(x, this.Title);

				}

			}
			
			
			PushFocus();
			
		}
		
		/// <summary>
		/// Not awaited. ShowMarginAsync reports its own errors.
		/// </summary>
		public void ShowMargin(object sender, RoutedEventArgs e)
		{
		
			ShowMarginAsync();
			
		}
		
		/// <summary>
		/// With an empty grid, OK stays false and only focus is restored. Otherwise it reads four
		/// fields of the current row, loads the margin table for that transaction and shows it in a
		/// dialog headed by the document name, date and number.
		/// </summary>
		public async Task<bool> ShowMarginAsync()
		{
		
		bool OK = false;
		
			int Trans = 0;
			
			int Document = 0;
			
			// Placeholder that is always overwritten from the row before the dialog uses it.
			DateTime Date = DateTime.Now;
			
			string Number = "";

			DataTable MT = null;
		
			TopPanel.IsEnabled = false;
			
			BottomPanel.IsEnabled = false;

			Wait.StartWait();

			Message.Visibility = Visibility.Visible;
			
			SqlConnection Connection = null;
			
			try
			{

			if (GAGrid.HasRows()) 
			{
			
				FieldValue Val = GAGrid.GetCurrentFieldValue("TRANS");

				if(Val.Present) {Trans = (int) Val.Value ;} else {throw new DorlenoException(ErrorStrings.DataReadError);} ;

				Val = GAGrid.GetCurrentFieldValue("DOCUMENT");

				if(Val.Present) {Document = (int) Val.Value ;} else {throw new DorlenoException(ErrorStrings.DataReadError);} ;

				Val = GAGrid.GetCurrentFieldValue("DATE");

				if(Val.Present) {Date = (DateTime) Val.Value ;} else {throw new DorlenoException(ErrorStrings.DataReadError);} ;

				Val = GAGrid.GetCurrentFieldValue("NUMBER");

				if(Val.Present) {Number = (string) Val.Value ;} else {throw new DorlenoException(ErrorStrings.DataReadError);} ;
				
				Connection = await ConnectionString.GetConnectionAsync();
				
				SqlCommand Command = new SqlCommand( ReportsSQL.DocumentMargin(Trans), Connection);
				
				Command.Parameters.AddWithValue("@NET", "N");
				Command.CommandTimeout = 0;
				
				MT = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
				
				OK = true;
			
			}
			}
			catch (Exception x) 
			{ 
			
				OK = false;
				
				ExceptionMessage.ShowError(x, this.Title);
			}
			finally
			{
				
				ConnectionString.CloseConnection(Connection);
				Wait.StopWait();
				
				Message.Visibility = Visibility.Hidden;
				

				TopPanel.IsEnabled = true;

				BottomPanel.IsEnabled = true;
				
			}
			
			if(OK)
			{
			
				// The dialog opens only after the connection is closed and the panels are
				// re-enabled, so the report window is usable again once the dialog closes.
				DispDocMargin Disp = new DispDocMargin();
			
				Disp.T = MT;

				Disp.Info.Text = "Document : " + Dorleno.Document.GetDocument(Document).Name + "\n" +
				
				"Date : " + Date.ToString(Settings.Global.DateFormatString) + "\n" +
				
				"Number : " + Number;
																
				Disp.Owner = this;
				
				Disp.ShowDialog(); 
				
			}
			
			PushFocus();			
			
			return OK;
		}

	}

}

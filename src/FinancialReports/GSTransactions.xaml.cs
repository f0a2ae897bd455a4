/*
 * Lists goods and service transactions for a chosen period in a grid that reads from a database
 * working table. When the window loads, it fills the filter lists, drops and recreates the working
 * table, and defines the grid columns against it. DrawReportAsync then empties the table and
 * refills it through GSTSql.TransactionsSql, limited by the date, document, item, batch, account,
 * location, type, trading and manufacturer filters. Next it runs one update per tax type and, for
 * a single document type, writes column totals into the footers. If Params is marked ready, its
 * values replace the default filters and the report is drawn straight away. View_Click opens the
 * source document of the current row using the hidden TRANS and DOCUMENT columns.
 */
global using Microsoft.Data.SqlClient;
global using Microsoft.Win32.SafeHandles;
global using System;
global using System.Collections.Generic;
global using System.Collections.ObjectModel;
global using System.Data;
global using System.Globalization;
global using System.Linq;
global using System.Text.RegularExpressions;
global using System.Threading.Tasks;
global using System.Windows;
global using System.Windows.Controls;
global using System.Windows.Documents;
global using System.Windows.Input;
global using System.Windows.Media;

namespace Dorleno.FinancialReports;

/// <summary>
/// Interaction logic for GSTransactions.xaml
/// </summary>
public partial class GSTransactions : Window
{
	/// <summary>
	/// Passed as the location filter to TransactionsSql; Menu_Click sets it to 0 with the name
	/// "All".
	/// </summary>
	public int Location = Settings.Location;
	/// <summary>
	/// Bound to the Batches combo box in XAML; AddBatches rebuilds it and always ends it with a
	/// blank item.
	/// </summary>
	public ObservableCollection<BatchItem> BatchList { get; set; } = new();
	/// <summary>
	/// Name of the working table in the ONEX schema: dropped and recreated on load, then emptied
	/// and refilled on every draw.
	/// </summary>
	private string TableName = Utility.GetReportTableName("I");
	/// <summary>
	/// Window_Loaded reads IsReady unconditionally; when it is set, these values override the
	/// default filters once and trigger an immediate draw.
	/// </summary>
	public ReportParams Params;
	/// <summary>
	/// Choices shown in TTypes, built in Window_Loaded from Settings.Documents plus an ID 0 entry.
	/// </summary>
	private List<Document> Documents;

	public GSTransactions()
	{
		InitializeComponent();
		CommonProperties.SetWindowProperties(this);
	}

	/// <summary>
	/// The working table is created and the grid defined before any draw, because DrawReportAsync
	/// inserts into that table and the grid browses it.
	/// </summary>
	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
		{
			ChangeLocation.Visibility = Visibility.Collapsed;
		}
		HelpBox.ToolTip = Document.GetVisuals();
		AddContextMenu();
		Documents = new List<Document>();
		foreach (Document d in Settings.Documents)
		{
			// Only documents with ID 4 through 11 are offered one by one.
			if (d.ID > 3 && d.ID < 12)
				Documents.Add(d);
		}
		// The ID 0 entry is appended last; DrawReportAsync blanks the footer totals when it is
		// selected.
		Documents.Add(new Document() { ID = 0, Name = "(All Regular Documents)" });
		TTypes.ItemsSource = Documents;
		// Selects by position, so the default document depends on the order of Settings.Documents.
		TTypes.SelectedIndex = 3;
		string ToolTipText = "(All Regular Documents)\n" + "excludes the following.\n";
		ToolTipService.SetShowDuration(TTypes, CommonProperties.ToolTipDuration);
		foreach (Document d in Settings.Documents)
		{
			// Documents with ID 13 and above are named in the tooltip as excluded from the ID 0
			// entry.
			if (d.ID >= 13)
				ToolTipText += "\n" + d.Name;
		}
		TTypes.ToolTip = ToolTipText;

		From.OriginalDate = Settings.StartDate!.Value.Date.GetJustDate();
		DateTime D = DateTime.Now.GetJustDate();
		// To defaults to today when today lies inside the StartDate–EndDate period; otherwise it
		// defaults to EndDate.
		if (D >= Settings.StartDate && D <= Settings.EndDate)
		{
			To.OriginalDate = D;
		}
		else
			To.OriginalDate = Settings.EndDate!.Value.Date.GetJustDate();

		GSA.ItemsSource = ListType.GetTypeList(ListTypes.GSATypes);
		GSA.SetIndex("A");
		SqlConnection? Connection = null;
		try
		{
			Connection = ConnectionString.GetConnection();
			// Dropping first discards a table left under the same name, so the CREATE that follows
			// does not fail on an existing object.
			var Command = new SqlCommand("IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ", Connection);
			Command.ExecuteNonQuery();
			Command.CommandText = GSTSql.TableSql(TableName);
			Command.ExecuteNonQuery();
			// Runs only after the table exists, since StartGrid points the grid's SQLBrowse at it.
			StartGrid();
		}
		catch (Exception ex)
		{
			this.Invalidate();
			TopPanel.IsEnabled = false;
			ExceptionMessage.ShowError(ex, Title);
		}
		finally
		{
			ConnectionString.CloseConnection(Connection);
		}

		if (Params.IsReady)
		{
			From.OriginalDate = Params.PeriodFrom;
			To.OriginalDate = Params.PeriodTo;
			for (int i = 0; i < Documents.Count; i++)
			{
				// Matches by ID; when nothing matches, the default selection stays.
				if (Documents[i].ID == Params.Document)
				{
					TTypes.SelectedIndex = i;
					break;
				}
			}
			Goods.ID = Params.Goods;
			Goods.EntityName = Params.Name;
			// Account is only overridden for a positive ID, so a zero in Params keeps the control
			// as it is.
			if (Params.Account > 0)
			{
				Account.ID = Params.Account;
				Account.EntityName = Params.AccountName;
			}
			Location = Params.Location;
			LocationName.Text = Params.LocationName;

			// Cleared so the parameters apply once; the draw runs with IsReady true, which also
			// loads batches and selects Params.Batch.
			Params.IsReady = false;
			_ = DrawReportAsync(true);
		}
	}


	public void PushFocus()
	{
		GSTransGrid.Focus();
	}

	private void Window_Close(object sender, MouseButtonEventArgs e)
	{
		ExitWindow();
	}

	private void Exit_Click(object sender, RoutedEventArgs e)
	{
		ExitWindow();
	}

	public void ExitWindow()
	{
		if (AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
			Close();
		else
			PushFocus();
	}

	private void Change_Location(object sender, MouseButtonEventArgs e)
	{
		GetLocation();
	}
	/// <summary>
	/// The dialog receives the current location ID through R and fills R in place; on cancel the
	/// location stays unchanged.
	/// </summary>
	private void GetLocation()
	{
		var R = new ReturnValue();
		var LS = new Locations.LocationSelection();
		R.ID = Location;
		LS.RetParams = R;
		LS.Owner = this;
		LS.ShowDialog();
		if (!R.Cancelled)
		{
			SetLocation(R);
		}
	}

	/// <summary>
	/// Does not redraw; the new location takes effect on the next Refresh.
	/// </summary>
	public void SetLocation(ReturnValue R)
	{
		Location = R.ID;
		LocationName.Text = R.Name;
	}

	/// <summary>
	/// Two menu items share Menu_Click and are told apart only by their Tag strings.
	/// </summary>
	private void AddContextMenu()
	{
		var BC = new FontFamilyConverter();

		var M = new ContextMenu();
		var MItem = new MenuItem();

		MItem.Header = "Select a Location";
		MItem.FontFamily = (FontFamily)BC.ConvertFromString(CommonProperties.FontFamily)!;
		MItem.Tag = "Select";
		MItem.Click += Menu_Click;
		M.Items.Add(MItem);

		MItem = new MenuItem();
		MItem.Header = "Select All Locations";
		MItem.FontFamily = (FontFamily)BC.ConvertFromString(CommonProperties.FontFamily)!;
		MItem.Tag = "All";
		MItem.Click += Menu_Click;
		M.Items.Add(MItem);

		ChangeLocation.ContextMenu = M;
		ChangeLocation.ToolTip = "Select Location.\n" + "To display a menu of options right click here.";
	}

	private void Menu_Click(object sender, RoutedEventArgs e)
	{
		MenuItem M = (MenuItem)sender;
		// Any tag other than "Select" resets to location 0 named "All".
		if ((string)M.Tag == "Select")
		{
			GetLocation();
		}
		else
		{
			var R = new ReturnValue();
			R.ID = 0;
			R.Name = "All";
			SetLocation(R);
		}
	}

	private void Goods_Selected(object sender, RoutedEventArgs e)
	{
		_ = AddBatches(true);
	}

	/// <summary>
	/// Returns true only when the batch query succeeds; it returns false when no goods item is
	/// chosen or the query fails. IsWait is false when DrawReportAsync calls it, because that
	/// method already disables the panels and shows the wait indicator.
	/// </summary>
	public async Task<bool> AddBatches(bool IsWait = false)
	{
		bool Result = false;
		BatchList.Clear();
		if (Goods.ID > 0)
		{
			if (IsWait)
			{
				TopPanel.IsEnabled = false;
				BottomPanel.IsEnabled = false;
				Wait.StartWait();
				Message.Visibility = Visibility.Visible;
			}
			SqlConnection? Connection = null;
			try
			{
				Connection = await ConnectionString.GetConnectionAsync();
				// Newest expiry first; rows with a null EXPDATE become items with a null Expiry.
				var Adapter = new SqlDataAdapter(new SqlCommand("SELECT * FROM ONEX.BATCH WHERE GOODS = " + Goods.ID + " ORDER BY EXPDATE DESC;", Connection));
				var dT = await Adapter.GetTable();
				foreach (DataRow R in dT.Rows)
				{
					BatchList.Add(new BatchItem()
					{
						ID = (int)R["ID"],
						Name = (string)R["NAME"],
						Expiry = R["EXPDATE"] == DBNull.Value ? null : (DateTime)R["EXPDATE"]
					});
				}

				Result = true;
			}
			catch (Exception er)
			{
				Result = false;
				this.Invalidate();
				ExceptionMessage.ShowError(er, Title);
			}
			finally
			{
				ConnectionString.CloseConnection(Connection);
				if (IsWait)
				{
					Wait.StopWait();
					Message.Visibility = Visibility.Collapsed;
					TopPanel.IsEnabled = true;
					BottomPanel.IsEnabled = true;
				}
			}
		}
		// The blank item is added even when loading fails and is selected by default; for example,
		// an item with two batches gives three entries with the third selected.
		BatchList.Add(new BatchItem());
		Batches.SelectedIndex = BatchList.Count - 1;
		return Result;
	}

	/// <summary>
	/// Each column's FieldName must match a working-table column or the alias in its Function
	/// expression; columns appear in the order they are added.
	/// </summary>
	public void StartGrid()
	{
		DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
		Col.DataType = DGridDataType.DateTime; // Returns a DateTime DGridColumnDataType
		Col.Header = "Date";
		Col.Footer = "";
		Col.FieldName = "DATE";
		Col.FormatString = Settings.Global.DateFormatString;
		GSTransGrid.Columns.Add(Col);

		Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
		Col.DataType = DGridDataType.String;  // Returns String DGridColumnDataType
		Col.Header = "Type";
		Col.ToolTip = "Document Type";
		Col.Footer = "";
		Col.FieldName = "DTYPE";
		Col.Function = "ONEX.GETDTYPE (DOCUMENT) AS DTYPE";
		GSTransGrid.Columns.Add(Col);

		Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
		Col.DataType = DGridDataType.String;  // Returns String DGridColumnDataType
		Col.Header = "Number";
		Col.Footer = "";
		Col.FieldName = "NUMBER";
		GSTransGrid.Columns.Add(Col);

		Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
		Col.DataType = DGridDataType.String;  // Returns String DGridColumnDataType
		Col.Header = "Particulars";
		Col.Footer = "";
		Col.FieldName = "PARTY";
		Col.Function = "ONEX.GETACCOUNT (ACCOUNT) AS PARTY";
		Col.FillGrid = true;
		GSTransGrid.Columns.Add(Col);

		Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
		Col.DataType = DGridDataType.String;  // Returns String DGridColumnDataType
		Col.Header = "Goods or Service";
		Col.Footer = "";
		Col.FieldName = "GS";
		Col.Function = "ONEX.GETGOODSNAME (GOODS) AS GS";
		GSTransGrid.Columns.Add(Col);

		Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
		Col.DataType = DGridDataType.String;  // Returns String DGridColumnDataType
		Col.Header = "Unit";
		Col.Footer = "";
		Col.FieldName = "UNIT";
		Col.Function = "ONEX.GETGOODSUNITNAME (GOODS, DIVISION) AS UNIT";
		GSTransGrid.Columns.Add(Col);

		Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
		Col.DataType = DGridDataType.Decimal;
		Col.Header = "Quantity";
		Col.Footer = "";
		Col.FieldName = "QTY";
		// For DIVISION 'N', the quantity is divided by CONVERSION, or by 1 when CONVERSION is not
		// positive. For example, QUANTITY 24 with CONVERSION 12 shows 2.
		Col.Function = "CASE WHEN DIVISION = 'N' THEN QUANTITY / IIF(CONVERSION > 0, CONVERSION, 1) ELSE QUANTITY END AS QTY";
		Col.FormatString = Settings.Global.QuantityFormat;
		Col.CoerceDecimal = Utility.CoerceDecimal;
		Col.HorizontalContentAlignment = HorizontalAlignment.Right;
		GSTransGrid.Columns.Add(Col);

		Col = new DGridColumn(DGridColumnType.CheckBox, GSTransGrid);
		Col.Header = "F";
		Col.ToolTip = "Free of Cost";
		Col.Footer = "";
		Col.FieldName = "FREE";
		// FREE is stored as a string; only "Y" ticks the box.
		Col.GetBool = (string b) => { return b == "Y" ? true : false; };
		Col.HorizontalContentAlignment = HorizontalAlignment.Center;
		GSTransGrid.Columns.Add(Col);

		Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
		Col.DataType = DGridDataType.Decimal;
		Col.Header = "Rate";
		Col.Footer = "";
		Col.FieldName = "RATE";
		// Divides the amount by the displayed quantity and gives 0 unless both are positive, which
		// avoids division by zero. For example, AMOUNT 500 with QUANTITY 24, CONVERSION 12 and
		// DIVISION 'N' gives 500 / 2 = 250.
		Col.Function = "IIF(QUANTITY > 0 AND AMOUNT > 0, AMOUNT / IIF(DIVISION = 'N', QUANTITY / IIF(CONVERSION > 0, CONVERSION, 1), QUANTITY), 0) AS RATE";
		Col.FormatString = Settings.Global.NumberFormat;
		Col.CoerceDecimal = Utility.CoerceDecimal;
		Col.HorizontalContentAlignment = HorizontalAlignment.Right;
		GSTransGrid.Columns.Add(Col);

		Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
		Col.DataType = DGridDataType.Decimal;
		Col.Header = "Amount";
		Col.Footer = "";
		Col.FieldName = "AMOUNT";
		Col.FormatString = Settings.Global.NumberFormat;
		Col.CoerceDecimal = Utility.CoerceDecimal;
		Col.HorizontalContentAlignment = HorizontalAlignment.Right;
		GSTransGrid.Columns.Add(Col);

		Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
		Col.DataType = DGridDataType.Decimal;
		Col.Header = "Discount";
		Col.Footer = "";
		Col.FieldName = "DPOSTED";
		Col.FormatString = Settings.Global.NumberFormat;
		Col.CoerceDecimal = Utility.CoerceDecimal;
		Col.HorizontalContentAlignment = HorizontalAlignment.Right;
		GSTransGrid.Columns.Add(Col);

		Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
		Col.DataType = DGridDataType.Decimal;
		Col.Header = "Taxable";
		Col.Footer = "";
		Col.FieldName = "TAXABLE";
		Col.FormatString = Settings.Global.NumberFormat;
		Col.CoerceDecimal = Utility.CoerceDecimal;
		Col.HorizontalContentAlignment = HorizontalAlignment.Right;
		GSTransGrid.Columns.Add(Col);

		Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
		Col.DataType = DGridDataType.String;  // Returns String DGridColumnDataType
		Col.Header = Settings.Global.TaxSystem;
		Col.Footer = "";
		Col.FieldName = "TNAME";
		Col.HorizontalContentAlignment = HorizontalAlignment.Right;
		Col.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
		GSTransGrid.Columns.Add(Col);

		// One column per tax type, named T plus its ID (ID 2 gives T2). DrawReportAsync sums the
		// same names, so the working table must hold a column for each tax type.
		foreach (var T in Settings.TaxSystem.TaxTypes)
		{
			string ColName = "T" + T.ID.ToString();
			Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
			Col.DataType = DGridDataType.Decimal;
			Col.Header = T.ShortName;
			Col.Footer = "";
			Col.FieldName = ColName;
			Col.FormatString = Settings.Global.NumberFormat;
			Col.CoerceDecimal = Utility.CoerceDecimal;
			Col.HorizontalContentAlignment = HorizontalAlignment.Right;
			GSTransGrid.Columns.Add(Col);
		}

		Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
		Col.DataType = DGridDataType.Decimal;
		Col.Header = "Net";
		Col.Footer = "";
		Col.FieldName = "NET";
		Col.FormatString = Settings.Global.NumberFormat;
		Col.CoerceDecimal = Utility.CoerceDecimal;
		Col.HorizontalContentAlignment = HorizontalAlignment.Right;
		GSTransGrid.Columns.Add(Col);

		Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
		Col.DataType = DGridDataType.String;  // Returns String DGridColumnDataType
		Col.Header = "SORT";
		Col.Footer = "";
		Col.FieldName = "SORTCOL";
		// Hidden columns: SORTCOL orders the rows, ID is the browse key, and TRANS and DOCUMENT
		// are read by View_Click.
		Col.IsSortColumn = true;
		Col.Hidden = true;
		GSTransGrid.Columns.Add(Col);

		Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
		Col.DataType = DGridDataType.Integer;
		Col.Header = "ID";
		Col.Footer = "";
		Col.FieldName = "ID";
		Col.IsPrimaryKey = true;
		Col.Hidden = true;
		Col.HorizontalContentAlignment = HorizontalAlignment.Right;
		GSTransGrid.Columns.Add(Col);

		Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
		Col.DataType = DGridDataType.Integer;
		Col.Header = "T";
		Col.Footer = "";
		Col.FieldName = "TRANS";
		Col.Hidden = true;
		Col.HorizontalContentAlignment = HorizontalAlignment.Right;
		GSTransGrid.Columns.Add(Col);

		Col = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
		Col.DataType = DGridDataType.Integer;
		Col.Header = "D";
		Col.Footer = "";
		Col.FieldName = "DOCUMENT";
		Col.Hidden = true;
		Col.HorizontalContentAlignment = HorizontalAlignment.Right;
		GSTransGrid.Columns.Add(Col);

		// The grid reads only from the working table, so what it shows is whatever the last draw
		// inserted.
		GSTransGrid.BrowseData = new SQLBrowse(GSTransGrid, ConnectionString.Database!, "ONEX." + TableName, null, null);
		GSTransGrid.Start();
	}

	private void Refresh_Click(object sender, RoutedEventArgs e)
	{
		_ = DrawReportAsync();
	}

	public async Task<bool> DrawReportAsync(bool IsReady = false)
	{
		bool Result = false;
		TopPanel.IsEnabled = false;
		BottomPanel.IsEnabled = false;
		Wait.StartWait();
		Message.Visibility = Visibility.Visible;
		SqlConnection? Connection = null;
		try
		{
			string GSASelection = "A";
			string TradeSelection = "A";
			int ManId = 0;
			// Type, trading and manufacturer filters apply only when no goods item is chosen; with
			// a specific item they stay "A", "A" and 0.
			if (Goods.ID == 0)
			{
				// GSA index 0 maps to "G", 1 to "S" and anything else to "A"; Trading 0 maps to
				// "N", 1 to "Y" and anything else to "A".
				GSASelection = GSA.SelectedIndex == 0 ? "G" : GSA.SelectedIndex == 1 ? "S" : "A";
				TradeSelection = Trading.SelectedIndex == 0 ? "N" : Trading.SelectedIndex == 1 ? "Y" : "A";
				ManId = Manufacturer.ID;
			}

			if (IsReady)
			{
				// This result is overwritten later; it only matters that the batches are loaded
				// before Params.Batch is looked up.
				Result = await AddBatches(false);
				if (Params.Batch > 0)
				{
					for (int i = 0; i < BatchList.Count; i++)
					{
						if (BatchList[i].ID == Params.Batch)
						{
							Batches.SelectedIndex = i;
							break;
						}
					}
				}
			}
			Connection = await ConnectionString.GetConnectionAsync();
			SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + TableName, Connection);
			// A timeout of 0 lets the delete, insert and updates run without a time limit on large
			// periods.
			Command.CommandTimeout = 0;
			await Command.ExecuteNonQueryAsync();
			// The batch comes from the selected BatchItem only when a goods item is chosen,
			// otherwise 0. The column list must line up with the SELECT that TransactionsSql
			// returns.
			string Sql =
@"INSERT INTO ONEX." + TableName + @" (TRANS, SORTCOL, DATE, NUMBER, DOCUMENT, ACCOUNT, INVTRANS, GOODS, DIVISION, CONVERSION, QUANTITY, FREE, AMOUNT, DPOSTED, TAXABLE, MAINTAX, TAXPOSTED, NET) " + GSTSql.TransactionsSql(Goods.ID, Goods.ID > 0 ? ((BatchItem)Batches.SelectedValue).ID : 0, Location, ((Document)TTypes.SelectedValue).ID, Account.ID, GSASelection, TradeSelection, ManId);
			Command.CommandText = Sql;
			Command.CommandTimeout = 0;
			// Only the date part of each picker is sent, as @BEGIN and @END.
			Command.Parameters.AddWithValue("@BEGIN", From.Date!.Value.Date.GetJustDate());
			Command.Parameters.AddWithValue("@END", To.Date!.Value.Date.GetJustDate());
			await Command.ExecuteNonQueryAsync();
			// Cleared because the tax updates and the totals query reuse the same command without
			// these parameters.
			Command.Parameters.Clear();
			// Each tax type gets its own update statement, which fills that type's T column in the
			// working table.
			foreach (var T in Settings.TaxSystem.TaxTypes)
			{
				Command.CommandText = FinancialFunctions.UpdateGSTSql(T, "ONEX." + TableName);
				await Command.ExecuteNonQueryAsync();
			}
			// Totals are computed only for a specific document type; with ID 0 every footer is
			// blanked instead.
			if (((Document)TTypes.SelectedValue).ID > 0)
			{
				Sql = "SELECT " + "SUM(CASE WHEN DIVISION = 'N' THEN QUANTITY / IIF(CONVERSION > 0, CONVERSION, 1) ELSE QUANTITY END) AS QUANTITY, " + "SUM(AMOUNT) AS AMOUNT, " + "SUM(DPOSTED) AS DPOSTED, " + "SUM(TAXABLE) AS TAXABLE";
				foreach (var T in Settings.TaxSystem.TaxTypes)
				{
					string ColName = "T" + T.ID.ToString();
					Sql += ", SUM(" + ColName + ") AS " + ColName;
					// Tax footers are preset to zero so they read 0 even if no totals row comes
					// back.
					GSTransGrid.GetColumn(ColName).Footer = 0.ToString(Settings.Global.NumberFormat);
				}
				Sql += ", SUM(NET) AS NET FROM ONEX." + TableName;
				Command.CommandText = Sql;
				var dT = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
				decimal Quantity = 0;
				decimal Amount = 0;
				decimal Discount = 0;
				decimal Taxable = 0;
				decimal Net = 0;

				// An aggregate query with no GROUP BY returns a single row, with NULL sums when
				// the table is empty; the DBNull checks then leave the totals at zero.
				if (dT.Rows.Count == 1)
				{
					DataRow R = dT.Rows[0];
					if (R["QUANTITY"] != DBNull.Value)
					{
						Quantity = (decimal)R["QUANTITY"];
					}
					if (R["AMOUNT"] != DBNull.Value)
					{
						Amount = (decimal)R["AMOUNT"];
					}
					if (R["DPOSTED"] != DBNull.Value)
					{
						Discount = (decimal)R["DPOSTED"];
					}
					if (R["TAXABLE"] != DBNull.Value)
					{
						Taxable = (decimal)R["TAXABLE"];
					}
					if (R["NET"] != DBNull.Value)
					{
						Net = (decimal)R["NET"];
					}
					foreach (TaxType T in Settings.TaxSystem.TaxTypes)
					{
						decimal Tax = 0;
						string ColName = "T" + T.ID.ToString();
						if (R[ColName] != DBNull.Value)
						{
							Tax = (decimal)R[ColName];
						}
						GSTransGrid.GetColumn(ColName).Footer = Tax.ToString(Settings.Global.NumberFormat);
					}
				}
				GSTransGrid.GetColumn("QTY").Footer = Quantity.ToString(Settings.Global.QuantityFormat);
				GSTransGrid.GetColumn("AMOUNT").Footer = Amount.ToString(Settings.Global.NumberFormat);
				GSTransGrid.GetColumn("AMOUNT").Footer = Amount.ToString(Settings.Global.NumberFormat);
				GSTransGrid.GetColumn("DPOSTED").Footer = Discount.ToString(Settings.Global.NumberFormat);
				GSTransGrid.GetColumn("TAXABLE").Footer = Taxable.ToString(Settings.Global.NumberFormat);
				GSTransGrid.GetColumn("NET").Footer = Net.ToString(Settings.Global.NumberFormat);
			}
			else
			{
				GSTransGrid.GetColumn("QTY").Footer = "";
				GSTransGrid.GetColumn("AMOUNT").Footer = "";
				GSTransGrid.GetColumn("DPOSTED").Footer = "";
				GSTransGrid.GetColumn("TAXABLE").Footer = "";
				GSTransGrid.GetColumn("NET").Footer = "";
				foreach (TaxType T in Settings.TaxSystem.TaxTypes)
				{
					string ColName = "T" + T.ID.ToString();
					GSTransGrid.GetColumn(ColName).Footer = "";
				}
			}
			Result = true;
		}
		catch (Exception er)
		{
			Result = false;
			ExceptionMessage.ShowError(er, Title);
		}
		finally
		{
			ConnectionString.CloseConnection(Connection);
			Wait.StopWait();
			Message.Visibility = Visibility.Collapsed;
			TopPanel.IsEnabled = true;
			BottomPanel.IsEnabled = true;
		}
		// The grid is reset and rebuilt only after a successful draw. PARTY width is 3 when an
		// account is chosen, otherwise 0, and GS works the same way for the goods filter.
		if (Result)
		{
			GSTransGrid.Reset();
			if (Account.ID > 0)
			{
				GSTransGrid.GetColumn("PARTY").Width = 3;
			}
			else
			{
				GSTransGrid.GetColumn("PARTY").Width = 0;
			}
			if (Goods.ID > 0)
			{
				GSTransGrid.GetColumn("GS").Width = 3;
			}
			else
			{
				GSTransGrid.GetColumn("GS").Width = 0;
			}
			GSTransGrid.RebuildGrid();
			StatusBox.Text = Utility.GetUpdatedTime();
			PushFocus();
		}

		return Result;
	}

	private void View_Click(object sender, RoutedEventArgs e)
	{
		// A current row whose TRANS or DOCUMENT field cannot be read raises an error, which is
		// shown to the user. The document opens only when both values are positive, and focus
		// always returns to the grid.
		if (GSTransGrid.HasRows())
		{
			try
			{
				int Trans = 0;
				int DocType = 0;

				FieldValue Field = GSTransGrid.GetCurrentFieldValue("TRANS");
				if (Field.Present)
				{
					Trans = (int)Field.Value!;
				}
				else
				{
					throw new DorlenoException(ErrorStrings.DataReadError);
				}

				Field = GSTransGrid.GetCurrentFieldValue("DOCUMENT");
				if (Field.Present)
				{
					DocType = (int)Field.Value!;
				}
				else
				{
					throw new DorlenoException(ErrorStrings.DataReadError);
				}

				if (Trans > 0 && DocType > 0)
				{
					DocumentView.ViewDocument(Document.GetDocument(DocType), DocumentClass.Regular, Trans, this, true);
				}
			}
			catch (Exception er)
			{
				ExceptionMessage.ShowError(er, Title);
			}
		}
		PushFocus();
	}
}

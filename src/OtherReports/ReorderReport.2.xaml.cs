/*
 * Shows a reorder report for goods at one location. Each row shows reorder, safety and minimum
 * levels, stock on a report date and variance, all worked out by SQL expressions that the grids
 * run. The main goods grid can open two overlays for the current item. One lists that item's
 * batches with the same measures. The other lists the top accounts for that item, loaded into an
 * in-memory table. The Goods field carries the selected item into the column expressions and the
 * query, and it goes back to 0 when an overlay closes. Location, the unit choice and the report
 * date are also read by these expressions.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using Dorleno.Goods;
using Dorleno.Locations;
namespace Dorleno.OtherReports
{
	public partial class ReorderReport : Window
	{
		/// <summary>
		/// Id of the item whose batches or accounts are open in an overlay. It is 0 while only the
		/// main grid is in use, and the column expression builders switch form on that value.
		/// </summary>
		private int Goods = 0;
		/// <summary>
		/// Location id put into every column expression and the account query. It starts from the
		/// saved setting, and the location dialog changes it.
		/// </summary>
		public int Location = Settings.Location;
		private string GoodsName = "";
		/// <summary>
		/// Alert colours for the main grid and the batch grid. They are built in Window_Loaded and
		/// returned by RowColor and BRowColor for negative variance cells.
		/// </summary>
		public DGridRowColor GridRowColor;
		public DGridRowColor BGridRowColor;

		/// <summary>
		/// In-memory table behind the accounts grid. BuildTable creates it, CV_Refresh fills it and
		/// CV_Click empties it.
		/// </summary>
		private DataTable T;
		/// <summary>
		/// Stays false until Window_Loaded ends. Setting SortOrder there fires Sort_Changed, and
		/// that handler, SetFilter and RefreshColumns all skip their grid resets until it is true.
		/// </summary>
		private bool Started = false;

		#region Constructor, Window Events

		public ReorderReport()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		/// <summary>
		/// Order matters here: the table, row colours and context menu must exist before the three
		/// grids are started. Started is set last, so the SortOrder change made first does not
		/// reset grids that are not built yet.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			SortOrder.SelectedIndex = Settings.GoodsSort == "N" ? 0 : 1;
			try
			{
				// The account date defaults to one year back, but never earlier than the global
				// start date. If today minus 365 days falls before StartAllDate, StartAllDate is
				// used.
				var lastYear = DateTime.Now.GetJustDate().AddDays(-365);
				var startAllDate = Settings.Global.StartAllDate.Value;
				SDate.OriginalDate = lastYear > startAllDate ? lastYear : startAllDate;
				LocationName.Text = Settings.Global.LocationName;
				VLocationName.Text = Settings.Global.LocationName;
				AddContextMenu();
				GridRowColor = new DGridRowColor
				{
					Targets = { "VARIANCE" },
					ForeColor = true,
					Foreground = DGridColors.AlertForeground,
					BackColor = true,
					Background = DGridColors.AlertBackground
				};
				BGridRowColor = new DGridRowColor
				{
					Targets = { "VARIANCE" },
					ForeColor = true,
					Foreground = DGridColors.AlertForeground,
					BackColor = true,
					Background = DGridColors.AlertBackground
				};
				// BuildTable has to run before StartCVGrid, because that method binds the accounts
				// grid to T.
				BuildTable();
				StartGrid();
				StartRORBGrid();
				StartCVGrid();
			}
			catch (Exception Ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(Ex, Title);
			}
			Filter.Visibility = Visibility.Hidden;
			BBorder.Visibility = Visibility.Hidden;
			CVBorder.Visibility = Visibility.Hidden;
			PushFocus();
			Started = true;
		}

		/// <summary>
		/// Creates T with the five columns that the CV_Refresh query selects: NAME, TIMES,
		/// QUANTITY, AMOUNT and DISCOUNT. Utility.CopyTable fills these columns by name from each
		/// result.
		/// </summary>
		public void BuildTable()
		{
			T = new();
			DataColumn C = new("NAME", typeof(string));
			T.Columns.Add(C);
			C = new("TIMES", typeof(int));
			T.Columns.Add(C);
			C = new("QUANTITY", typeof(decimal));
			T.Columns.Add(C);
			C = new("AMOUNT", typeof(decimal));
			T.Columns.Add(C);
			C = new("DISCOUNT", typeof(decimal));
			T.Columns.Add(C);
		}
		private void Change_Location(object sender, MouseButtonEventArgs E)
		{
			GetLocation();
		}
		/// <summary>
		/// Opens the location picker seeded with the current Location. It applies the choice only
		/// when the dialog result is not marked cancelled.
		/// </summary>
		private void GetLocation()
		{
			var RetParams = new ReturnValue() { ID = Location };
			var LS = new LocationSelection { RetParams = RetParams, Owner = this };
			LS.ShowDialog();
			if (RetParams.Cancelled != true) { SetLocation(RetParams); }
		}
		/// <summary>
		/// A new location changes every column expression, because each one embeds Location. So the
		/// grid is re-filtered and its column expressions are rebuilt.
		/// </summary>
		public void SetLocation(ReturnValue R)
		{
			Location = R.ID;
			LocationName.Text = R.Name;
			VLocationName.Text = R.Name;
			SetFilter();
			RefreshColumns();
		}

		/// <summary>
		/// Builds a right-click menu on the location label with one item tagged "Select".
		/// Menu_Click dispatches on that tag.
		/// </summary>
		private void AddContextMenu()
		{
			FontFamilyConverter F = new();
			ContextMenu M = new();
			MenuItem Item = new()
			{
				Header = "Select a Location",
				FontFamily = (FontFamily)F.ConvertFromString(CommonProperties.FontFamily),
				Tag = "Select"
			};
			Item.Click += this.Menu_Click;
			M.Items.Add(Item);
			ChangeLocation.ContextMenu = M;
			ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
		}

		private void Menu_Click(object Sender, RoutedEventArgs E)
		{
			string Tag = (string)((MenuItem)Sender).Tag;
			if (Tag == "Select")
			{
				GetLocation();
			}
		}

		/// <summary>
		/// Disables the whole window and shows the wait message while a query runs. StopWait undoes
		/// this in reverse order.
		/// </summary>
		private void StartWait()
		{
			IsEnabled = false;
			Message.Visibility = Visibility.Visible;
			Wait.StartWait();
		}
		private void StopWait()
		{
			Message.Visibility = Visibility.Hidden;
			Wait.StopWait();
			IsEnabled = true;
		}
		#endregion
		#region Grid

		/// <summary>
		/// Defines the main goods grid over ONEX.GOODS. Columns with a Function are read through
		/// that SQL expression instead of a plain column. The measure columns also get a
		/// FunctionDelegate, because their expressions depend on Location, Goods, the Unit check
		/// box and the report date.
		/// </summary>
		public void StartGrid()
		{
			// Only one of Name or Code starts as the sort column, depending on whether the saved
			// goods sort is "N" or "C".
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.String, Header = "Name", Footer = "", FieldName = "NAME", IsSortColumn = Settings.GoodsSort == "N", FillGrid = true });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.String, Header = "Code", Footer = "", FieldName = "CODE", IsSortColumn = Settings.GoodsSort == "C" });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.IconBox, RORGrid) { Header = "T", Footer = "", ToolTip = "Goods or Service", FieldName = "ICON",
				Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON", HorizontalContentAlignment = HorizontalAlignment.Center });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.CheckBox, RORGrid) { Header = "B", ToolTip = "Use Batches", Footer = "", FieldName = "BATCH", GetBool = b => b == "Y", HorizontalContentAlignment = HorizontalAlignment.Center });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.CheckBox, RORGrid) { Header = "S", ToolTip = "Serial Numbered", Footer = "", FieldName = "ITEM", GetBool = b => b == "Y", HorizontalContentAlignment = HorizontalAlignment.Center });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.String, Header = "HSN", ToolTip = "HSN or SAC", Footer = "", FieldName = "HSNNAME", Function = "ONEX.GETHSN(HSN) AS HSNNAME" });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.String, Header = Settings.Global.TaxSystem, Footer = "", FieldName = "TNAME",
				HorizontalContentAlignment = HorizontalAlignment.Right, Function = "ONEX.GETGOODSMAINTAX (MAINTAX)" });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.CheckBox, RORGrid) { Header = "I", ToolTip = "Included in\nInventory Value", Footer = "", FieldName = "INVENTORY", GetBool = b => b == "Y", HorizontalContentAlignment = HorizontalAlignment.Center });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.String, Header = "Category", Footer = "", FieldName = "GNAME", Function = "ONEX.GETGOODSGROUP (GOODSGROUP)" });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.String, Header = "Company", ToolTip = "Manufacturer", Footer = "", FieldName = "MNAME", Function = "ONEX.GETGOODSSHORTCOMPANY (ID) AS MNAME" });
			// Items without batches always show 'N' here. ONEX.VARCON is evaluated only for rows
			// where BATCH is not 'N'.
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.CheckBox, RORGrid) { Header = "V", Footer = "", ToolTip = "Variable\nConversion Factor", FieldName = "VARCON",
				Function = "IIF(BATCH = 'N', 'N', ONEX.VARCON(ID)) AS VARCON", GetBool = b => b == "Y", HorizontalContentAlignment = HorizontalAlignment.Center });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.String, Header = "Unit", Footer = "", FieldName = "UNITNAME", Function = GetUnit(), FunctionDelegate = GetUnit });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.CheckBox, RORGrid) { Header = "R", ToolTip = "Reorder Level\nfor " + Settings.BatchesCaption + " only", Footer = "", FieldName = "BREORDER",
				GetBool = b => b == "Y", HorizontalContentAlignment = HorizontalAlignment.Center });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.CheckBox, RORGrid) { Header = "M", ToolTip = "Reorder Level\nSaved Manually", Footer = "", FieldName = "REOM",
				Function = GetReoManual(), FunctionDelegate = GetReoManual, GetBool = b => b == "Y", HorizontalContentAlignment = HorizontalAlignment.Center });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.Decimal, Header = "Reorder", Footer = "", ToolTip = "Reorder Level", FieldName = "ROL",
				FormatString = Settings.Global.QuantityFormat, Function = GetReo(), FunctionDelegate = GetReo, CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = HorizontalAlignment.Right });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.Decimal, Header = "Stock", Footer = "", ToolTip = "Stock\nas on Report Date", FieldName = "STOCK",
				FormatString = Settings.Global.QuantityFormat, Function = GetStock(), FunctionDelegate = GetStock, CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = HorizontalAlignment.Right });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.Decimal, Header = "Variance", Footer = "", ToolTip = "Variance in %", FieldName = "VARIANCE",
				FormatString = "F2", Function = GetVariance(), FunctionDelegate = GetVariance, CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = HorizontalAlignment.Right });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.Integer, Header = "Lead", ToolTip = "Lead Time in Days", Footer = "", FieldName = "REOL",
				Function = GetLead(), FunctionDelegate = GetLead, CoerceInteger = Utility.CoerceInteger, HorizontalContentAlignment = HorizontalAlignment.Right });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.Decimal, Header = "Safety", Footer = "", ToolTip = "Safety Level", FieldName = "SOL",
				FormatString = Settings.Global.QuantityFormat, Function = GetSafety(), FunctionDelegate = GetSafety, CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = HorizontalAlignment.Right });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.Decimal, Header = "Minimum", Footer = "", ToolTip = "Minimum Level", FieldName = "NOL",
				FormatString = Settings.Global.QuantityFormat, Function = GetMinimum(), FunctionDelegate = GetMinimum, CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = HorizontalAlignment.Right });
			// The hidden ID is the primary key. Batch_Click and CV_Click read it to set Goods.
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.Integer, Header = "ID", Footer = "", FieldName = "ID", IsPrimaryKey = true, Hidden = true, HorizontalContentAlignment = HorizontalAlignment.Right });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.Integer, Header = "GID", Footer = "", FieldName = "GOODSGROUP", Hidden = true, HorizontalContentAlignment = HorizontalAlignment.Right });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.Integer, Header = "UNIT", Footer = "", FieldName = "UNIT", Hidden = true, HorizontalContentAlignment = HorizontalAlignment.Right });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.Integer, Header = "PCT", Footer = "", FieldName = "PRICETABLE", Hidden = true, HorizontalContentAlignment = HorizontalAlignment.Right });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.String, Header = "Type", Footer = "", FieldName = "TYPE", Hidden = true });
			RORGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORGrid) { DataType = DGridDataType.String, Header = "Div", Footer = "", FieldName = "DIVISION", Function = "ONEX.GETUNIT (UNIT, 'D')", Hidden = true });
			RORGrid.BrowseData = new SQLBrowse(RORGrid, ConnectionString.Database, "ONEX.GOODS");
			RORGrid.AfterPaintAction = GridAfterPaint;
			RORGrid.ProcessKey = ProcessKey;
			RORGrid.GetRowColor = RowColor;
			RORGrid.Start();
		}

		/// <summary>
		/// Runs after the grid paints and enables the batch button only when the current row's
		/// BREORDER value is "Y". With no rows the button is disabled. If the field cannot be read,
		/// an error is shown.
		/// </summary>
		public void GridAfterPaint(DGrid Grid)
		{
			if (RORGrid.HasRows())
			{
				try
				{
					FieldValue F = RORGrid.GetCurrentFieldValue("BREORDER");
					if (F.Present)
					{
						if ((string)F.Value == "Y")
						{
							BButton.IsEnabled = true;
						}
						else
						{
							BButton.IsEnabled = false;
						}
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
				}
				catch (Exception E)
				{
					this.Invalidate();
					ExceptionMessage.ShowError(E, Title);
				}
			}
			else
			{
				BButton.IsEnabled = false;
			}
		}

		/// <summary>
		/// Grid key hook. F2 flips SortOrder between its two entries, which fires Sort_Changed to
		/// re-sort. It returns true only for F2, and every other key returns false.
		/// </summary>
		public bool ProcessKey(DGrid Grid, Key Key)
		{
			bool R = false;
			var CurrentColumn = Grid.ActiveColumns[Grid.CurrentColumn];
			if (Key == Key.F2)
			{
				SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
				R = true;
			}
			return R;
		}
		/// <summary>
		/// Colours only the VARIANCE cell, and only when its value is below zero. A null or DBNull
		/// value gives a null decimal?, the comparison is false, and no colour is applied.
		/// </summary>
		public DGridRowColor RowColor(object o, DGridColumn column)
		{
			if (column.FieldName == "VARIANCE" && (((DataRow)o)["VARIANCE"] as decimal?) < 0M)
			{
				return GridRowColor;
			}
			return null;
		}

		#endregion
		#region Grid Controls

		private void Window_Close(object sender, MouseButtonEventArgs e)
		{
			Close();
		}
		private void Group_Changed(object sender, RoutedEventArgs e)
		{
			SetFilter();
		}
		/// <summary>
		/// Applies the category filter under the key "GG", which is kept apart from the user filter
		/// key "GF", so the two can be combined. For example, Groups.ID 5 with subgroups checked
		/// adds "(GOODSGROUP = 5 OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(5)))". An
		/// id of 0 or less removes the category filter.
		/// </summary>
		public void SetFilter()
		{
			if (Started)
			{
				if (Groups.ID > 0)
				{
					string G = "GOODSGROUP = " + Groups.ID;
					if (SubGroup.IsChecked == true)
					{
						G = "(" + G + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
					}
					RORGrid.AddWhere("GG", G);
				}
				else
				{
					RORGrid.RemoveWhere("GG");
				}
				RORGrid.Reset();
				PushFocus();
			}
		}
		private void Subgroup_Checked(object sender, RoutedEventArgs e)
		{
			SetFilter();
		}
		private void Subgroup_Unchecked(object sender, RoutedEventArgs e)
		{
			SetFilter();
		}
		private void Filter_Click(object sender, MouseButtonEventArgs e)
		{
			Filter.Visibility = Visibility.Visible;
		}
		/// <summary>
		/// Takes the text from the filter panel. An empty or null result removes the "GF"
		/// condition. Any other result replaces it, and the grid is then reset to requery.
		/// </summary>
		private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
		{
			string R = Filter.GetFilter();
			if (string.IsNullOrEmpty(R))
			{
				RORGrid.RemoveWhere("GF");
			}
			else
			{
				RORGrid.AddWhere("GF", R);
			}
			RORGrid.Reset();
			PushFocus();
		}
		/// <summary>
		/// Index 0 sorts by NAME and index 1 by CODE. This matches how Window_Loaded picks the
		/// index from the saved goods sort.
		/// </summary>
		private void Sort_Changed(object sender, SelectionChangedEventArgs e)
		{
			if (Started)
			{
				if (SortOrder.SelectedIndex == 0)
				{
					RORGrid.SetSortColumn("NAME");
				}
				else
				{
					RORGrid.SetSortColumn("CODE");
				}
				RORGrid.Reset();
				PushFocus();
			}
		}
		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		#endregion
		#region Pushfocus

		public void PushFocus()
		{
			RORGrid.Focus();
		}

		public void PushBatchFocus()
		{
			RORBGrid.Focus();
		}

		public void PushCVFocus()
		{
			CVGrid.Focus();
		}
		#endregion
		#region Batch Grid

		/// <summary>
		/// Defines the batch grid over ONEX.BATCH. Its measure columns use the same expression
		/// builders as the main grid, so while Goods is set they take the item id plus each batch
		/// row's ID. Rows are limited to one item by SetBatchFilter.
		/// </summary>
		public void StartRORBGrid()
		{
			// Month-year and year-month settings get fixed formats. Any other setting falls back
			// to the country date format.
			string DateFormatString = Settings.Global.DateFormat switch
			{
				DateFormat.MonthYear => "MM-yyyy",
				DateFormat.YearMonth => "yyyy-MM",
				_ => Settings.Country.DateFormat
			};
			RORBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORBGrid) { DataType = DGridDataType.String, Header = "Name", Footer = "", FieldName = "NAME", IsSortColumn = Settings.BatchSort == "N", FillGrid = true });
			RORBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORBGrid) { DataType = DGridDataType.String, Header = "Code", Footer = "", FieldName = "CODE" });
			RORBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORBGrid) { DataType = DGridDataType.DateTime, Header = "M. Date", ToolTip = "Date of Manufacture", Footer = "", FieldName = "MAN",
				Function = "MANDATE AS MAN", FormatString = DateFormatString, Hidden = !Settings.UseManDate });
			RORBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORBGrid) { DataType = DGridDataType.DateTime, Header = "Expiry", ToolTip = "Date of Expiry", Footer = "", FieldName = "EXP",
				Function = "EXPDATE AS EXP", FormatString = DateFormatString, Hidden = !Settings.UseExpiry });
			RORBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORBGrid) { DataType = DGridDataType.Decimal, Header = "Conversion", Footer = "", ToolTip = "Conversion Factor", FieldName = "CONVERSION",
				FormatString = "F3", HorizontalContentAlignment = HorizontalAlignment.Right, Hidden = true });
			RORBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORBGrid) { DataType = DGridDataType.Decimal, Header = "Reorder", Footer = "", ToolTip = "Reorder Level", FieldName = "ROL",
				FormatString = Settings.Global.QuantityFormat, Function = GetReo(), FunctionDelegate = GetReo, CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = HorizontalAlignment.Right });
			RORBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORBGrid) { DataType = DGridDataType.Decimal, Header = "Stock", Footer = "", ToolTip = "Stock\nas on Report Date", FieldName = "STOCK",
				FormatString = Settings.Global.QuantityFormat, Function = GetStock(), FunctionDelegate = GetStock, CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = HorizontalAlignment.Right });
			RORBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORBGrid) { DataType = DGridDataType.Decimal, Header = "Variance", Footer = "", ToolTip = "Variance in %", FieldName = "VARIANCE",
				FormatString = "F2", Function = GetVariance(), FunctionDelegate = GetVariance, CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = HorizontalAlignment.Right });
			RORBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORBGrid) { DataType = DGridDataType.Integer, Header = "Lead", ToolTip = "Lead Time in Days", Footer = "", FieldName = "REOL",
				Function = GetLead(), FunctionDelegate = GetLead, CoerceInteger = Utility.CoerceInteger, HorizontalContentAlignment = HorizontalAlignment.Right });
			RORBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORBGrid) { DataType = DGridDataType.Decimal, Header = "Safety", Footer = "", ToolTip = "Safety Level", FieldName = "SOL",
				FormatString = Settings.Global.QuantityFormat, Function = GetSafety(), FunctionDelegate = GetSafety, CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = HorizontalAlignment.Right });
			RORBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORBGrid) { DataType = DGridDataType.Decimal, Header = "Minimum", Footer = "", ToolTip = "Minimum Level", FieldName = "NOL",
				FormatString = Settings.Global.QuantityFormat, Function = GetMinimum(), FunctionDelegate = GetMinimum, CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = HorizontalAlignment.Right });
			// Hidden sort key, used as the sort column when the saved batch sort is "E". Otherwise
			// NAME is the sort column when the batch sort is "N".
			RORBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORBGrid) { DataType = DGridDataType.String, Header = "ED", Footer = "", FieldName = "DATESORT", IsSortColumn = Settings.BatchSort == "E", Hidden = true });
			RORBGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, RORBGrid) { DataType = DGridDataType.Integer, Header = "ID", Footer = "", FieldName = "ID", IsPrimaryKey = true, Hidden = true, HorizontalContentAlignment = HorizontalAlignment.Right });
			RORBGrid.BrowseData = new SQLBrowse(RORBGrid, ConnectionString.Database, "ONEX.BATCH");
			RORBGrid.GetRowColor = BRowColor;
			RORBGrid.Start();
		}
		/// <summary>
		/// Same rule as RowColor: a negative VARIANCE cell gets the batch alert colours.
		/// </summary>
		public DGridRowColor BRowColor(object o, DGridColumn column)
		{
			if (column.FieldName == "VARIANCE" && (((DataRow)o)["VARIANCE"] as decimal?) < 0M)
			{
				return BGridRowColor;
			}
			return null;
		}
		/// <summary>
		/// Returns the unit expression: 'U' when the Unit check box is checked, 'D' otherwise.
		/// </summary>
		public string GetUnit()
		{
			return "ONEX.GETMUNIT(UNIT, '" + (Unit.IsChecked == true ? "U" : "D") + "')";
		}
		/// <summary>
		/// Builds the reorder-level expression. With Goods 0 the row's ID is the item and the last
		/// argument is 0. With Goods set, the item id is fixed and ID is the batch. For example,
		/// Location 3 with Unit checked gives "ONEX.GETREO('R', 'U', 3, ID, 0)". With Goods 42 it
		/// gives "ONEX.GETREO('R', 'U', 3, 42, ID)".
		/// </summary>
		public string GetReo()
		{
			return "ONEX.GETREO('R', '" + (Unit.IsChecked == true ? "U" : "D") + "', " + Location + ", " + (Goods == 0 ? "ID" : Goods.ToString()) + ", " + (Goods == 0 ? "0" : "ID") + ")";
		}
		/// <summary>
		/// Unlike the other builders, this one always passes ID and 0 and ignores Goods. It is used
		/// only by the main grid's manual-flag column.
		/// </summary>
		private string GetReoManual()
		{
			return "ONEX.GETREOMANUAL(" + Location + ", ID, 0) AS REOM";
		}
		/// <summary>
		/// Same item and batch argument pattern as GetReo, but with no unit argument.
		/// </summary>
		public string GetLead()
		{
			return "ONEX.GETREOLEAD(" + Location + ", " + (Goods == 0 ? "ID" : Goods.ToString()) + ", " + (Goods == 0 ? "0" : "ID") + ")";
		}
		/// <summary>
		/// Same as GetReo with kind 'S' instead of 'R'. GetMinimum uses 'N'.
		/// </summary>
		public string GetSafety()
		{
			return "ONEX.GETREO('S', '" + (Unit.IsChecked == true ? "U" : "D") + "', " + Location + ", " + (Goods == 0 ? "ID" : Goods.ToString()) + ", " + (Goods == 0 ? "0" : "ID") + ")";
		}
		public string GetMinimum()
		{
			return "ONEX.GETREO('N', '" + (Unit.IsChecked == true ? "U" : "D") + "', " + Location + ", " + (Goods == 0 ? "ID" : Goods.ToString()) + ", " + (Goods == 0 ? "0" : "ID") + ")";
		}
		/// <summary>
		/// Stock as of the report date. The date is put into the SQL as a quoted literal, after the
		/// same item and batch arguments as GetReo, and before the unit letter.
		/// </summary>
		public string GetStock()
		{
			string Dt = ReportDate.Date.Value.GetJustDateSQL();
			return "ONEX.GOODSDAYSTOCK(" + Location + ", " + (Goods == 0 ? "ID" : Goods.ToString()) + ", " + (Goods == 0 ? "0" : "ID") + ", '" + Dt + "', '" + (Unit.IsChecked == true ? "U" : "D") + "')";
		}
		/// <summary>
		/// Variance uses the same argument layout as GetStock. RowColor flags results below zero.
		/// </summary>
		public string GetVariance()
		{
			string Dt = ReportDate.Date.Value.GetJustDateSQL();
			return "ONEX.ROVARIANCE(" + Location + ", " + (Goods == 0 ? "ID" : Goods.ToString()) + ", " + (Goods == 0 ? "0" : "ID") + ", '" + Dt + "', '" + (Unit.IsChecked == true ? "U" : "D") + "')";
		}
		/// <summary>
		/// Opens the batch overlay for the current goods row. It stores the row's ID and NAME in
		/// Goods and GoodsName, then locks the main panel. If either field cannot be read, both
		/// values go back to 0 and empty, so the expression builders do not stay in batch form.
		/// </summary>
		private void Batch_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && RORGrid.HasRows())
			{
				try
				{
					FieldValue FV = RORGrid.GetCurrentFieldValue("ID");
					if (FV.Present)
					{
						Goods = (int)FV.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					FV = RORGrid.GetCurrentFieldValue("NAME");
					if (FV.Present)
					{
						GoodsName = (string)FV.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					BMCaption.Text = "Item : " + GoodsName;
					BBorder.Visibility = Visibility.Visible;
					GridPanel.IsEnabled = false;
					SetBatchFilter();
					PushBatchFocus();
				}
				catch (Exception E)
				{
					Goods = 0;
					GoodsName = "";
					ExceptionMessage.ShowError(E, Title);
					PushFocus();
				}
			}
			else
			{
				PushFocus();
			}
		}
		/// <summary>
		/// Clearing Goods returns the expression builders to their per-row form before the main
		/// grid is shown and refreshed again.
		/// </summary>
		private void Batch_Close(object sender, RoutedEventArgs e)
		{
			Goods = 0;
			GoodsName = "";
			BBorder.Visibility = Visibility.Hidden;
			GridPanel.IsEnabled = true;
			RORGrid.RepositionRefresh();
			PushFocus();
		}
		/// <summary>
		/// Goods must already be set at this point. The batch rows are limited to that item under
		/// the key "GD", and the column expressions are rebuilt so they embed the item id.
		/// </summary>
		private void SetBatchFilter()
		{
			string B = "GOODS  = " + Goods;
			RORBGrid.AddWhere("GD", B);
			RORBGrid.Reset();
			RORBGrid.ResetColumnFields();
			RORBGrid.Reset();
		}
		private void Date_Changed(object sender, RoutedEventArgs e)
		{
			RefreshColumns();
		}
		private void Unit_Clicked(object sender, RoutedEventArgs e)
		{
			RefreshColumns();
		}
		/// <summary>
		/// Called after changes to location, unit or report date. It rebuilds the main grid's
		/// column expressions from their delegates, then refreshes while keeping the current
		/// position. It does nothing before loading has finished.
		/// </summary>
		private void RefreshColumns()
		{
			if (Started)
			{
				RORGrid.ResetColumnFields();
				RORGrid.RepositionRefresh();
				PushFocus();
			}
		}
		#endregion
		#region CV Grid

		/// <summary>
		/// Defines the accounts grid. It has no SQL source and reads straight from T through
		/// BrowseTable, so it shows whatever CV_Refresh last copied into T.
		/// </summary>
		public void StartCVGrid()
		{
			CVGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, CVGrid) { DataType = DGridDataType.String, Header = "Name", FieldName = "NAME", FillGrid = true });
			CVGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, CVGrid) { DataType = DGridDataType.Integer, Header = "#", Footer = "", ToolTip = "Count of Invoices", FieldName = "TIMES",
				HorizontalContentAlignment = HorizontalAlignment.Right });
			CVGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, CVGrid) { DataType = DGridDataType.Decimal, Header = "Quantity", Footer = "", FieldName = "QUANTITY", FormatString = Settings.Global.QuantityFormat,
				CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = HorizontalAlignment.Right });
			CVGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, CVGrid) { DataType = DGridDataType.Decimal, Header = "Amount", Footer = "", FieldName = "AMOUNT", FormatString = Settings.Global.NumberFormat,
				CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = HorizontalAlignment.Right });
			CVGrid.Columns.Add(new DGridColumn(DGridColumnType.TextBox, CVGrid) { DataType = DGridDataType.Decimal, Header = "Discount", Footer = "", FieldName = "DISCOUNT", FormatString = Settings.Global.NumberFormat,
				CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = HorizontalAlignment.Right });
			CVGrid.BrowseData = new BrowseTable(CVGrid, T);
			CVGrid.Start();
		}
		/// <summary>
		/// Opens the accounts overlay for the current goods row. It reads ID and NAME the same way
		/// Batch_Click does. T is emptied, so the previous item's accounts do not show until
		/// CV_Refresh runs again.
		/// </summary>
		private void CV_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && RORGrid.HasRows())
			{
				try
				{
					FieldValue FV = RORGrid.GetCurrentFieldValue("ID");
					if (FV.Present)
					{
						Goods = (int)FV.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					FV = RORGrid.GetCurrentFieldValue("NAME");
					if (FV.Present)
					{
						GoodsName = (string)FV.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					VCaption.Text = "Item : " + GoodsName;
					T.Rows.Clear();
					CVBorder.Visibility = Visibility.Visible;
					GridPanel.IsEnabled = false;
					CVGrid.Reset();
				}
				catch (Exception E)
				{
					Goods = 0;
					GoodsName = "";
					ExceptionMessage.ShowError(E, Title);
					PushFocus();
				}
			}
			else
			{
				PushFocus();
			}
		}
		/// <summary>
		/// Loads the top accounts for the selected item into T. The item, location, a batch of 0, a
		/// document code picked by the RVendor check box and the date from SDate are passed as
		/// parameters. The window stays disabled until the finally block runs, and that block also
		/// closes the connection. The grid is reset even after an error, when it shows the cleared
		/// table.
		/// </summary>
		private async void CV_Refresh(object sender, RoutedEventArgs e)
		{
			SqlConnection Connection = null;
			try
			{
				StartWait();
				T.Rows.Clear();
				// Cash accounts are left out unless Cash is checked. Rows are ordered by invoice
				// count when RCount is checked, and by quantity otherwise, highest first in both
				// cases.
				string Sql = "SELECT A.NAME, V.TIMES, V.QUANTITY, V.AMOUNT, V.DISCOUNT FROM " +
				"(SELECT * FROM ONEX.TOPVENDORS(@LOCATION, @GOODS, @BATCH, @DOCUMENT, @DATE)) AS V " +
				"INNER JOIN ONEX.ACCOUNT AS A ON A.ID = V.ACCOUNT " +
				(Cash.IsChecked == true ? "" : "WHERE A.CASH = 'N' ") +
				"ORDER BY " + (RCount.IsChecked == true ? "V.TIMES" : "V.QUANTITY") + " DESC;";
				Connection = await ConnectionString.GetConnectionAsync();
				// A CommandTimeout of 0 lets the command wait without a time limit.
				SqlCommand Command = new(Sql, Connection) { CommandTimeout = 0 };
				Command.Parameters.AddWithValue("@LOCATION", Location);
				Command.Parameters.AddWithValue("@GOODS", Goods);
				Command.Parameters.AddWithValue("@BATCH", 0);
				Command.Parameters.AddWithValue("@DOCUMENT", RVendor.IsChecked == true ? 4 : 7);
				Command.Parameters.AddWithValue("@DATE", SDate.Date.Value.GetJustDate());
				DataTable D = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
				// Copies the result into the existing T instead of replacing it. The accounts grid
				// stays bound to that same table object.
				Utility.CopyTable(D, T);
			}
			catch (Exception Ex)
			{
				ExceptionMessage.ShowError(Ex, Title);
			}
			finally
			{
				ConnectionString.CloseConnection(Connection);
				StopWait();
			}
			CVGrid.Reset();
			PushCVFocus();
		}
		/// <summary>
		/// Clears the selected item as Batch_Close does, hides the accounts overlay and gives
		/// control back to the main grid. The rows left in T are cleared by the next CV_Click.
		/// </summary>
		private void CV_Close(object sender, RoutedEventArgs e)
		{
			Goods = 0;
			GoodsName = "";
			CVBorder.Visibility = Visibility.Hidden;
			GridPanel.IsEnabled = true;
			RORGrid.RepositionRefresh();
			PushFocus();
		}
		#endregion
	}
}

/*
 * Lists goods in a sortable, filterable grid whose last three visible columns are SQL expressions
 * giving each item's new price from the chosen date and location. Window_Loaded builds the grid
 * through StartGrid and only then sets Started, which the filter, sort and refresh handlers check
 * before doing anything. Edit_Click stores the current row's ID and NAME in Goods and GoodsName.
 * GetDataAsync then loads any saved NEWPRICE row into the RateA to RateC boxes and opens the edit
 * panel, and Save_Click writes the boxes back under the same date, location and Goods key.
 * RunUpdateAsync counts pending rows dated up to today, asks for confirmation and runs the stored
 * update procedure.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Dorleno.Goods
//Price Update
{
	public partial class PriceUpdates : Window
	{
		/// <summary>
		/// Edit_Click sets these; the GetDataAsync caption, the Save_Click message and the saved
		/// row's GOODS key read them later.
		/// </summary>
		private string GoodsName = "";
		private int Goods;
		/// <summary>
		/// Stays false until Window_Loaded ends, so SetFilter, Sort_Changed and RefreshColumns
		/// ignore events raised before the grid exists; setting SortOrder.SelectedIndex in
		/// Window_Loaded fires Sort_Changed while this is still false.
		/// </summary>
		private bool Started;

		public PriceUpdates()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

        private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Index 0 is the Name item and 1 the Code item in the XAML, so any GoodsSort other
			// than "N" selects Code.
			SortOrder.SelectedIndex = Settings.GoodsSort == "N" ? 0 : 1;

            try
			{
				// Without the PriceUpdate permission the list still loads, but editing and running
				// updates are disabled.
				if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate))
				{
					EditButton.IsEnabled = false;
					UpdateButton.IsEnabled = false;
				}

				LocPrice.Content = "Exclusive to Location " + Settings.Global.LocationName;
				
				StartGrid();
			}

			catch (Exception ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(ex, this.Title);
			}

			// The filter overlay and edit panel share the Window_Grid cell with GridPanel and come
			// after it, so they draw over the list when made visible; both start hidden.
			Filter.Visibility = Visibility.Collapsed;
			LBorder.Visibility = Visibility.Collapsed;

			PushFocus();

			Started = true;
		}


		/// <summary>
		/// Disables the whole window during database work so no second action can start; both async
		/// callers call StopWait in a finally block.
		/// </summary>
		private void StartWait()
		{
			this.IsEnabled = false;
			Message.Visibility = Visibility.Visible;
			Wait.StartWait();
		}


		private void StopWait()
		{
			Message.Visibility = Visibility.Collapsed;
			Wait.StopWait();
			this.IsEnabled = true;
		}


		/// <summary>
		/// Columns are added in display order; FieldName is either a column of ONEX.GOODS or, where
		/// Function is set, the name of that SQL expression's result. Hidden columns carry values
		/// without showing them, and ID is the primary key Edit_Click reads back.
		/// </summary>
		public void StartGrid()
		{
			DGridColumn c;
			
			c = new(DGridColumnType.TextBox, PUDGrid);
			c.DataType = DGridDataType.String;
			c.Header = "Name";
			c.Footer = "";
			c.FieldName = "NAME";

			// Only one of NAME and CODE becomes the starting sort column, matching the SortOrder
			// choice made in Window_Loaded.
			if (Settings.GoodsSort == "N")
				c.IsSortColumn = true;

			c.FillGrid = true;

			PUDGrid.Columns.Add(c);

			c = new(DGridColumnType.TextBox, PUDGrid);
			c.DataType = DGridDataType.String;
			c.Header = "Code";
			c.Footer = "";
			c.FieldName = "CODE";

			if (Settings.GoodsSort == "C")
				c.IsSortColumn = true;

			PUDGrid.Columns.Add(c);

			c = new(DGridColumnType.IconBox, PUDGrid);
			c.Header = "T";
			c.Footer = "";
			c.ToolTip = "Goods or Service";
			c.FieldName = "ICON";
			// Computed per row from TYPE: 'G' gives Goods, 'S' gives Service, any other value
			// gives None.
			c.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
			c.HorizontalContentAlignment = HorizontalAlignment.Center;

			PUDGrid.Columns.Add(c);

			c = new(DGridColumnType.CheckBox, PUDGrid);
			c.Header = "B";
			c.ToolTip = "Use Batches";
			c.Footer = "";
			c.FieldName = "BATCH";
			// Only the stored value "Y" shows as ticked.
			c.GetBool = b => b == "Y";
			c.HorizontalContentAlignment = HorizontalAlignment.Center;

			PUDGrid.Columns.Add(c);

			c = new(DGridColumnType.CheckBox, PUDGrid);
			c.Header = "S";
			c.ToolTip = "Serial Numbered";
			c.Footer = "";
			c.FieldName = "ITEM";
			c.GetBool = b => b == "Y";
			c.HorizontalContentAlignment = HorizontalAlignment.Center;

			PUDGrid.Columns.Add(c);
			  
			c = new(DGridColumnType.TextBox, PUDGrid);
			c.DataType = DGridDataType.String;
			c.Header = "HSN";
			c.ToolTip = "HSN or SAC";
			c.Footer = "";
			c.FieldName = "HSNNAME";
			c.Function = "ONEX.GETHSN(HSN) AS HSNNAME";

			PUDGrid.Columns.Add(c);

			c = new(DGridColumnType.TextBox, PUDGrid);
			c.DataType = DGridDataType.String;
			c.Header = Settings.Global.TaxSystem;
			c.Footer = "";
			c.FieldName = "TNAME";
			c.HorizontalContentAlignment = HorizontalAlignment.Right;
			c.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";

			PUDGrid.Columns.Add(c);

			c = new(DGridColumnType.CheckBox, PUDGrid);
			c.Header = "I";
			c.ToolTip = "Included in\nInventory Value";
			c.Footer = "";
			c.FieldName = "INVENTORY";
			c.GetBool = b => b == "Y";
			c.HorizontalContentAlignment = HorizontalAlignment.Center;

			PUDGrid.Columns.Add(c);

			c = new(DGridColumnType.TextBox, PUDGrid);
			c.DataType = DGridDataType.String;
			c.Header = "Unit";
			c.Footer = "";
			c.FieldName = "UNITNAME";
			c.Function = "ONEX.GETUNIT (UNIT, 'U')";
			
			PUDGrid.Columns.Add(c);

			c = new(DGridColumnType.TextBox, PUDGrid);
			c.DataType = DGridDataType.Decimal;
			c.Header = "Price";
			// SRATEA is the current price read straight from the goods row, while the next three
			// columns are new prices computed for the chosen date.
			c.ToolTip = "Base Price : " + Settings.SellingRates.SaleRateA;
			c.Footer = "";
			c.FieldName = "SRATEA";
			c.FormatString = Settings.Global.NumberFormat;
			c.HorizontalContentAlignment = HorizontalAlignment.Right;
			c.DGridColumnProperties = new();
			c.DGridColumnProperties.IsBold = true;
			c.DGridColumnProperties.Foreground = Settings.Global.HighlightTextBoxBrush;
			c.CoerceDecimal = CoerceRate;

			PUDGrid.Columns.Add(c);

			c = new(DGridColumnType.TextBox, PUDGrid);
			c.DataType = DGridDataType.Decimal;
			c.Header = Settings.SellingRates.SaleRateA;
			c.Footer = "";
			c.FieldName = "RATEA";
			c.FormatString = Settings.Global.NumberFormat;
			// Function holds the text built now, and FunctionDelegate lets the grid rebuild it;
			// RefreshColumns calls ResetColumnFields after a Date or LocPrice change, so these
			// columns follow the current choices.
			c.Function = GetRateA();
			c.FunctionDelegate = GetRateA;
			c.CoerceDecimal = CoerceRate;
			c.HorizontalContentAlignment = HorizontalAlignment.Right;
			
			PUDGrid.Columns.Add(c);

			c = new(DGridColumnType.TextBox, PUDGrid);
			c.DataType = DGridDataType.Decimal;
			c.Header = Settings.SellingRates.SaleRateB;
			c.Footer = "";
			c.FieldName = "RATEB";
			c.FormatString = Settings.Global.NumberFormat;
			c.Function = GetRateB();
			c.FunctionDelegate = GetRateB;
			c.CoerceDecimal = CoerceRate;
			c.HorizontalContentAlignment = HorizontalAlignment.Right;

			PUDGrid.Columns.Add(c);

			c = new(DGridColumnType.TextBox, PUDGrid);
			c.DataType = DGridDataType.Decimal;
			c.Header = Settings.SellingRates.SaleRateC;
			c.Footer = "";
			c.FieldName = "RATEC";
			c.FormatString = Settings.Global.NumberFormat;
			c.Function = GetRateC();
			c.FunctionDelegate = GetRateC;
			c.CoerceDecimal = CoerceRate;
			c.HorizontalContentAlignment = HorizontalAlignment.Right;

			PUDGrid.Columns.Add(c);

			c = new(DGridColumnType.TextBox, PUDGrid);
			c.DataType = DGridDataType.Integer;
			c.Header = "ID";
			c.Footer = "";
			c.FieldName = "ID";
			c.IsPrimaryKey = true;
			c.Hidden = true;
			c.HorizontalContentAlignment = HorizontalAlignment.Right;

			PUDGrid.Columns.Add(c);

			c = new(DGridColumnType.TextBox, PUDGrid);
			c.DataType = DGridDataType.Integer;
			c.Header = "GID";
			c.Footer = "";
			c.FieldName = "GOODSGROUP";
			c.Hidden = true;
			c.HorizontalContentAlignment = HorizontalAlignment.Right;

			PUDGrid.Columns.Add(c);

			c = new(DGridColumnType.TextBox, PUDGrid);
			c.DataType = DGridDataType.Integer;
			c.Header = "UNIT";
			c.Footer = "";
			c.FieldName = "UNIT";
			c.Hidden = true;
			c.HorizontalContentAlignment = HorizontalAlignment.Right;

			PUDGrid.Columns.Add(c);

			c = new(DGridColumnType.TextBox, PUDGrid);
			c.DataType = DGridDataType.Integer;
			c.Header = "PCT";
			c.Footer = "";
			c.FieldName = "PRICETABLE";
			c.Hidden = true;
			c.HorizontalContentAlignment = HorizontalAlignment.Right;

			PUDGrid.Columns.Add(c);

			c = new(DGridColumnType.TextBox, PUDGrid);
			c.DataType = DGridDataType.String;
			c.Header = "Type";
			c.Footer = "";
			c.FieldName = "TYPE";
			c.Hidden = true;
			
			PUDGrid.Columns.Add(c);

			c = new(DGridColumnType.TextBox, PUDGrid);
			c.DataType = DGridDataType.String;
			c.Header = "Div";
			c.Footer = "";
			c.FieldName = "DIVISION";
			c.Function = "ONEX.GETUNIT (UNIT, 'D')";
			c.Hidden = true;
			
			PUDGrid.Columns.Add(c);

			// Rows come from ONEX.GOODS; the group and goods filters are added later under the
			// "GG" and "GF" where keys.
			PUDGrid.BrowseData = new SQLBrowse(PUDGrid, ConnectionString.Database, "ONEX.GOODS", null, null);
			PUDGrid.ProcessKey = ProcessKey;
			PUDGrid.Start();
		}

		/// <summary>
		/// Flags a zero rate as null for the grid; non-zero rates pass through unchanged.
		/// </summary>
		public void CoerceRate(ref decimal Rate, ref bool IsNull)
		{
			if (Rate == 0)
				IsNull = true;
		}

		/// <summary>
		/// F2 flips SortOrder between Name and Code, which raises Sort_Changed to re-sort and
		/// reload; only F2 returns true, every other key returns false.
		/// </summary>
		public bool ProcessKey(DGrid Grid, Key Key)
		{
			bool Success = false;
			DGridColumn c;
			c = Grid.ActiveColumns[Grid.CurrentColumn];

			if (Key == Key.F2)
			{
				SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
				Success = true;
			}
			return Success;
		}

		private void Window_Close(object sender, MouseButtonEventArgs e)
		{
			this.Close();
		}

		private void Group_Changed(object sender, RoutedEventArgs e)
		{
			SetFilter();
		}

		/// <summary>
		/// Rebuilds the "GG" condition each time, so it replaces the previous group filter.
		/// Example: group 12 with subgroups ticked gives (GOODSGROUP = 12 OR GOODSGROUP IN (SELECT
		/// ID FROM ONEX.GOODSGROUPCHILDREN(12))); a group ID of 0 or less removes the condition so
		/// every group shows.
		/// </summary>
		public void SetFilter()
		{
			if (Started)
			{
				if (Groups.ID > 0)
				{
					string f = "GOODSGROUP = " + Groups.ID.ToString();
					
					if (SubGroup.IsChecked.GetValueOrDefault())
						f = "(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
					
					PUDGrid.AddWhere("GG", f);
				}
				else
				{ 
					PUDGrid.RemoveWhere("GG", true);
				}

				PUDGrid.Reset();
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
		/// An empty filter from GoodsFilter removes the "GF" condition; it uses a separate key from
		/// the group filter, so both can be active at once.
		/// </summary>
		private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
		{			
			string f = Filter.GetFilter();

			if (string.IsNullOrEmpty(f))
				PUDGrid.RemoveWhere("GF", true);
			else
				PUDGrid.AddWhere("GF", f);
			
			PUDGrid.Reset();
			PushFocus();
		}

		/// <summary>
		/// Index 0 sorts by NAME and anything else by CODE, then the grid reloads.
		/// </summary>
		private void Sort_Changed(object sender, SelectionChangedEventArgs e)
		{
			if (Started)
			{
				if (SortOrder.SelectedIndex == 0)
					PUDGrid.SetSortColumn("NAME");
				else
					PUDGrid.SetSortColumn("CODE");

				PUDGrid.Reset();
				PushFocus();
			}
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		public void PushFocus()
		{
			PUDGrid.Focus();
		}

		private void Date_Changed(object sender, RoutedEventArgs e)
		{
			RefreshColumns();
		}

		/// <summary>
		/// Builds the SQL for level A from the chosen date, passing Settings.Location when LocPrice
		/// is ticked and 0 otherwise. Example: ticked at location 3 gives ONEX.GETNEWPRICE(date
		/// text, 3, ID, 'A') AS RATEA.
		/// </summary>
		public string GetRateA()
		{
			return "ONEX.GETNEWPRICE('" + Date.Date.Value.GetJustDateSQL()! + "', " + (LocPrice.IsChecked.Value ? Settings.Location : 0) + ", ID, 'A') AS RATEA";
		}

		/// <summary>
		/// Same as GetRateA for level B.
		/// </summary>
		public string GetRateB()
		{
			return "ONEX.GETNEWPRICE('" + Date.Date.Value.GetJustDateSQL()! + "', " + (LocPrice.IsChecked.Value ? Settings.Location : 0) + ", ID, 'B') AS RATEB";
		}

		/// <summary>
		/// Same as GetRateA for level C.
		/// </summary>
		public string GetRateC()
		{
			return "ONEX.GETNEWPRICE('" + Date.Date.Value.GetJustDateSQL()! + "', " + (LocPrice.IsChecked.Value ? Settings.Location : 0) + ", ID, 'C') AS RATEC";
		}

		/// <summary>
		/// Regenerates the new-price column expressions from the current Date and LocPrice and
		/// refreshes the rows.
		/// </summary>
		private void RefreshColumns()
		{
			if (Started)
			{
				PUDGrid.ResetColumnFields();
				PUDGrid.RepositionRefresh();
				PushFocus();
			}
		}

		private void Location_Clicked(object sender, RoutedEventArgs e)
		{
			RefreshColumns();
		}

		/// <summary>
		/// Goods and GoodsName are cleared first, so a failed read leaves no earlier item behind; a
		/// missing ID or NAME throws, so the panel never opens for an unidentified row.
		/// </summary>
		private async void Edit_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && PUDGrid.HasRows())
			{
				try
				{
					Goods = 0;
					GoodsName = "";

					FieldValue f;
					f = PUDGrid.GetCurrentFieldValue("ID");

					if (f.Present)
						Goods = (int)f.Value!;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);

					f = PUDGrid.GetCurrentFieldValue("NAME");

					if (f.Present)
						GoodsName = (string)f.Value!;
					else
						throw new DorlenoException(ErrorStrings.DataReadError);

					// GetDataAsync opens the edit panel itself when its lookup succeeds.
					await GetDataAsync();
				}

				catch (Exception ex)
				{
					ExceptionMessage.ShowError(ex, this.Title);
				}
			}

			PushFocus();
		}

		/// <summary>
		/// Looks up the NEWPRICE row using the same date, location (Settings.Location or 0) and
		/// Goods values that Save_Click passes, so the panel shows what a save would overwrite.
		/// </summary>
		public async Task<bool> GetDataAsync() //Get NewPrice entry
		{
			bool success = false;
			SqlConnection? connection = null;

			try
			{
				StartWait();
				// Reset first, so an item with no saved row opens with zero in all three boxes;
				// only exactly one matching row fills them.
				RateA.OriginalAmount = 0;
				RateB.OriginalAmount = 0;
				RateC.OriginalAmount = 0;
				connection = await ConnectionString.GetConnectionAsync();

				SqlCommand command = new("SELECT * FROM ONEX.NEWPRICE WHERE DATE = @DATE AND LOCATION = @LOCATION AND GOODS = @GOODS", connection);
				command.Parameters.AddWithValue("@DATE", Date.Date.Value.GetJustDate());
				command.Parameters.AddWithValue("@LOCATION", LocPrice.IsChecked.Value ? Settings.Location : 0);
				command.Parameters.AddWithValue("@GOODS", Goods);
				// A timeout of 0 removes SqlCommand's time limit for this query.
				command.CommandTimeout = 0;

				DataTable table;
				table = await new SqlDataAdapter(command).GetTable();

				if (table.Rows.Count == 1)
				{
					RateA.OriginalAmount = (decimal)table.Rows[0]["SRATEA"];
					RateB.OriginalAmount = (decimal)table.Rows[0]["SRATEB"];
					RateC.OriginalAmount = (decimal)table.Rows[0]["SRATEC"];
				}

				success = true;
			}

			catch (Exception ex)
			{
				success = false;
				ExceptionMessage.ShowError(ex, this.Title);
			}

			finally
			{
				ConnectionString.CloseConnection(connection);
				StopWait();
			}

			// The panel opens only after StopWait has re-enabled the window; GridPanel is disabled
			// so Date, LocPrice and the current row cannot change while editing.
			if (success)
			{
				MCaption.Text = (LocPrice.IsChecked.Value ? "Location : " + Settings.Global.LocationName + "\n" : "") + "Item : " + GoodsName + "\nDate : " + Date.Date.Value.ToString(Settings.Global.DateFormatString);
				LBorder.Visibility = Visibility.Visible;
				GridPanel.IsEnabled = false;
				RateA.Focus();
			}

			else
				PushFocus();

			return success;
		}

		private void ReturnToMain()
		{
			GridPanel.IsEnabled = true;
			LBorder.Visibility = Visibility.Collapsed;
			PushFocus();
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			ReturnToMain();
		}

		/// <summary>
		/// Runs synchronously, unlike the load. On success it confirms, refreshes the grid so the
		/// new-price columns show the saved values, and closes the panel; on failure the panel
		/// stays open with the entered amounts.
		/// </summary>
		private void Save_Click(object sender, RoutedEventArgs e)
		{
			bool Success = false;
			SqlConnection? connection = null;

			try
			{
				connection = ConnectionString.GetConnection();

				SqlCommand command = new("EXEC ONEX.SAVENEWPRICE @OPERATOR, @SESSION, @DATE, @LOCATION, @GOODS, @SRATEA, @SRATEB, @SRATEC;", connection);
				command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
				command.Parameters.AddWithValue("@SESSION", Settings.Session);
				command.Parameters.AddWithValue("@DATE", Date.Date.Value.GetJustDate());
				command.Parameters.AddWithValue("@LOCATION", LocPrice.IsChecked.Value ? Settings.Location : 0);
				command.Parameters.AddWithValue("@GOODS", Goods);
				command.Parameters.AddWithValue("@SRATEA", RateA.Amount);
				command.Parameters.AddWithValue("@SRATEB", RateB.Amount);
				command.Parameters.AddWithValue("@SRATEC", RateC.Amount);
				command.ExecuteNonQuery();

				Success = true;
			}

			catch (Exception ex)
			{
				Success = false;
				ExceptionMessage.ShowError(ex, this.Title);
			}

			finally
			{ 
				ConnectionString.CloseConnection(connection);
			}

			if (Success)
			{
				AlertBox.MessageBoxEx(GoodsName + "\nSaved new prices from " + Date.Date.Value.ToString(Settings.Global.DateFormatString) + (LocPrice.IsChecked.Value ? "\nfor Location " + Settings.Global.LocationName : "") + ".", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
				LBorder.Visibility = Visibility.Collapsed;
				GridPanel.IsEnabled = true;
				PUDGrid.RepositionRefresh();
				ReturnToMain();
			}
		}


        private async void Update_Prices(object sender, RoutedEventArgs e)
		{
			await RunUpdateAsync();
		}



		/// <summary>
		/// Counts NEWPRICE rows dated today or earlier and only shows a notice when there are none;
		/// otherwise it reports the count and earliest date, asks for confirmation and runs
		/// ONEX.RUNPRICEUPDATE for today.
		/// </summary>
		public async Task<bool> RunUpdateAsync() //Execute NewPrices
		{
			bool done = false;
			SqlConnection? connection = null;

			try
			{
				StartWait();
				DateTime currentdate = DateTime.Now.GetJustDate();
				connection = await ConnectionString.GetConnectionAsync();

				string c = "SELECT COUNT(*) FROM ONEX.NEWPRICE WHERE DATE <= @DATE;";
				SqlCommand command = new(c, connection);
				command.Parameters.AddWithValue("@DATE", currentdate);
				object? r;
				r = await command.ExecuteScalarAsync();

				int total = 0;
				DateTime lastdate = currentdate;

				if (r != null && r != DBNull.Value)
					total = (int)r;

				if (total > 0)
				{
					// Takes the earliest date in the whole table with no date condition; since
					// total is above 0, a row dated today or earlier exists, so this minimum is
					// never later than today.
					c = "SELECT MIN(DATE) FROM ONEX.NEWPRICE;";
					command.CommandText = c;
					// The same command object is reused for each step, so the previous parameters
					// are cleared before new text runs.
					command.Parameters.Clear();

					r = await command.ExecuteScalarAsync();

					if (r != null && r != DBNull.Value)
						lastdate = (DateTime)r;

					string Content = "Date : " + currentdate.ToString(Settings.Global.DateFormatString);

					Content = Content + "\n\nTotal pending price update(s) : " + total.ToString() + " from " + lastdate.ToString(Settings.Global.DateFormatString);

					if (Settings.LastPriceUpdate.Year != 2000)
						Content = Content + "\nDate of last price update run : " + Settings.LastPriceUpdate.ToString(Settings.Global.DateFormatString);

					Content += "\n\nAre you sure you want to run\nall pending price updates now ?";

					if (AlertBox.MessageBoxEx(Content, "Run Price Update", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						c = "EXEC ONEX.RUNPRICEUPDATE @OPERATOR, @SESSION, @DATE;";
						command.CommandText = c;
						command.Parameters.Clear();
						command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
						command.Parameters.AddWithValue("@SESSION", Settings.Session);
						command.Parameters.AddWithValue("@DATE", currentdate);
						command.CommandTimeout = 0;
						await command.ExecuteNonQueryAsync();
						// Recorded only after the procedure returns without error; the
						// FullModeWindow warning is then refreshed if that window exists.
						Settings.LastPriceUpdate = currentdate;

						if (Settings.FullModeWindow != null)
							Settings.FullModeWindow.SetWarnMessage();

						done = true;
					}
				}

				else
				{
					string Content = "Date : " + currentdate.ToString(Settings.Global.DateFormatString);

					if (Settings.LastPriceUpdate.Year != 2000)
						Content = Content + "\nDate of last price update run : " + Settings.LastPriceUpdate.ToString(Settings.Global.DateFormatString);

					Content += ".\nThere are no pending price updates !";

					AlertBox.MessageBoxEx(Content, "Run Price Update", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
			}

			catch (Exception ex)
			{
				done = false;
				ExceptionMessage.ShowError(ex, this.Title);			
			}

			finally
			{ 
				ConnectionString.CloseConnection(connection);
				StopWait();
			}

			// The success message appears after StopWait; the grid refreshes in every case,
			// including after No or an error.
			if (done)
				AlertBox.MessageBoxEx("Price update\ncompleted successfully !", this.Title, MessageBoxButton.OK, MessageBoxImage.Information);

			PUDGrid.RepositionRefresh();
			PushFocus();
			return done;
		}
	}
}

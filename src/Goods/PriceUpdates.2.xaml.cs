/*
 * Shows goods in a grid whose three rate columns hold the scheduled new price for a chosen date,
 * lets the user set new A, B and C rates for one item from that date, and runs every pending price
 * update up to today. Window_Loaded checks permission, builds the grid through StartGrid, and only
 * then sets Started, which the filter, sort and date handlers check before touching the grid.
 * Edit_Click stores the current row's ID and name in Goods and GoodsName, and GetDataAsync loads
 * any saved rates and opens the edit panel. Save_Click sends the same item, date and location to
 * the save procedure. The LocPrice check box decides whether queries use Settings.Location or 0.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
	/// <summary>
	/// Interaction logic for PriceUpdates.xaml
	/// </summary>
	public partial class PriceUpdates : Window
	{
		#region Local Variables

		/// <summary>
		/// ID of the item picked in Edit_Click; GetDataAsync and Save_Click both read it, and the
		/// grid is disabled while the edit panel is open, so it cannot change between load and
		/// save.
		/// </summary>
		private int Goods;
		private string GoodsName = "";
		/// <summary>
		/// False until Window_Loaded has finished; events raised during setup, such as the
		/// SortOrder change just below, are then ignored instead of resetting a grid that has not
		/// started.
		/// </summary>
		private bool Started;
		#endregion

		#region Initialization Functions

		public PriceUpdates ()
		{
			InitializeComponent ();
			CommonProperties.SetWindowProperties (this);
		}

		#endregion

		#region Window Load

		private void Window_Loaded (object sender, RoutedEventArgs e)
		{
			// Index 0 means sort by name and 1 by code; the grid's first sort column is set
			// separately in StartGrid from the same setting.
			SortOrder.SelectedIndex = (Settings.GoodsSort == "N") ? 0 : 1;
			// Start Grid
			try {
				// Without the PriceUpdate permission the list still loads, but editing and running
				// updates are disabled.
				if (!AccessControl.HasPermission (AccessEntity.General, AccessToken.PriceUpdate)) {
					EditButton.IsEnabled = false;
					UpdateButton.IsEnabled = false;
				}

				LocPrice.Content = "Exclusive to Location " + Settings.Global.LocationName;
				StartGrid ();
			} catch (Exception err) {
				// Any failure while building the grid is reported, and the window still goes on to
				// hide its panels and set Started.
				this.Invalidate ();
				ExceptionMessage.ShowError (err, this.Title);
			}

			// The filter panel and the edit panel (LBorder) start hidden; Filter_Click and
			// GetDataAsync show them.
			Filter.Visibility = Visibility.Hidden;
			LBorder.Visibility = Visibility.Hidden;

			PushFocus ();

			Started = true;

		}

		#endregion

		#region Wait Screen Functions

		/// <summary>
		/// Disables the whole window while a database call runs; every caller pairs it with
		/// StopWait in a finally block so the window is enabled again even after an error.
		/// </summary>
		private void StartWait ()
		{
			this.IsEnabled = false;
			Message.Visibility = Visibility.Visible;
			Wait.StartWait ();
		}

		private void StopWait ()
		{
			Message.Visibility = Visibility.Hidden;
			Wait.StopWait ();
			this.IsEnabled = true;
		}
		#endregion

		#region Datagrid Functions

		/// <summary>
		/// Each FieldName is either a column of ONEX.GOODS or the alias produced by the column's
		/// Function, an SQL expression evaluated by the server. Hidden columns such as ID and
		/// GOODSGROUP are still fetched, so Edit_Click can read ID and the group filter can test
		/// GOODSGROUP.
		/// </summary>
		public void StartGrid ()
		{
			DGridColumn col = new DGridColumn (DGridColumnType.TextBox, PUDGrid);
			col.DataType = DGridDataType.String;
			col.Header = "Name";
			col.Footer = "";
			col.FieldName = "NAME";
			if (Settings.GoodsSort == "N")
				col.IsSortColumn = true;
			col.FillGrid = true;
			PUDGrid.Columns.Add (col);

			col = new DGridColumn (DGridColumnType.TextBox, PUDGrid);
			col.DataType = DGridDataType.String;
			col.Header = "Code";
			col.Footer = "";
			col.FieldName = "CODE";
			if (Settings.GoodsSort == "C")
				col.IsSortColumn = true;
			PUDGrid.Columns.Add (col);

			col = new DGridColumn (DGridColumnType.IconBox, PUDGrid);
			col.Header = "T";
			col.Footer = "";
			col.ToolTip = "Goods or Service";
			col.FieldName = "ICON";
			col.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
			col.HorizontalContentAlignment = HorizontalAlignment.Center;
			PUDGrid.Columns.Add (col);

			col = new DGridColumn (DGridColumnType.CheckBox, PUDGrid);
			col.Header = "B";
			col.ToolTip = "Use Batches";
			col.Footer = "";
			col.FieldName = "BATCH";
			// Only the string "Y" shows as checked; any other value, including null, shows
			// unchecked.
			col.GetBool = delegate (string b) { return (b == "Y") ? true : false; };
			col.HorizontalContentAlignment = HorizontalAlignment.Center;
			PUDGrid.Columns.Add (col);

			col = new DGridColumn (DGridColumnType.CheckBox, PUDGrid);
			col.Header = "S";
			col.ToolTip = "Serial Numbered";
			col.Footer = "";
			col.FieldName = "ITEM";
			col.GetBool = delegate (string b) { return (b == "Y") ? true : false; };
			col.HorizontalContentAlignment = HorizontalAlignment.Center;
			PUDGrid.Columns.Add (col);

			col = new DGridColumn (DGridColumnType.TextBox, PUDGrid);
			col.DataType = DGridDataType.String;
			col.Header = "HSN";
			col.ToolTip = "HSN or SAC";
			col.Footer = "";
			col.FieldName = "HSNNAME";
			col.Function = "ONEX.GETHSN(HSN) AS HSNNAME";
			PUDGrid.Columns.Add (col);

			col = new DGridColumn (DGridColumnType.TextBox, PUDGrid);
			col.DataType = DGridDataType.String;
			col.Header = Settings.Global.TaxSystem;
			col.Footer = "";
			col.FieldName = "TNAME";
			col.HorizontalContentAlignment = HorizontalAlignment.Right;
			col.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
			PUDGrid.Columns.Add (col);

			col = new DGridColumn (DGridColumnType.CheckBox, PUDGrid);
			col.Header = "I";
			col.ToolTip = "Included in\nInventory Value";
			col.Footer = "";
			col.FieldName = "INVENTORY";
			col.GetBool = delegate (string b) { return (b == "Y") ? true : false; };
			col.HorizontalContentAlignment = HorizontalAlignment.Center;
			PUDGrid.Columns.Add (col);

			col = new DGridColumn (DGridColumnType.TextBox, PUDGrid);
			col.DataType = DGridDataType.String;
			col.Header = "Unit";
			col.Footer = "";
			col.FieldName = "UNITNAME";
			col.Function = "ONEX.GETUNIT (UNIT, 'U')";
			PUDGrid.Columns.Add (col);

			// Stored base price shown bold and highlighted, unlike the three computed rate columns
			// after it.
			col = new DGridColumn (DGridColumnType.TextBox, PUDGrid);
			col.DataType = DGridDataType.Decimal;
			col.Header = "Price";
			col.ToolTip = "Base Price : " + Settings.SellingRates.SaleRateA;
			col.Footer = "";
			col.FieldName = "SRATEA";
			col.FormatString = Settings.Global.NumberFormat;
			col.HorizontalContentAlignment = HorizontalAlignment.Right;
			col.DGridColumnProperties = new DGridCellProperties ();
			col.DGridColumnProperties.IsBold = true;
			col.DGridColumnProperties.Foreground = Settings.Global.HighlightTextBoxBrush;
			// Zero prices are turned into nulls so the cell shows blank.
			col.CoerceDecimal = new DGridCoerceDecimal (CoerceRate);
			PUDGrid.Columns.Add (col);

			col = new DGridColumn (DGridColumnType.TextBox, PUDGrid);
			col.DataType = DGridDataType.Decimal;
			col.Header = Settings.SellingRates.SaleRateA;
			col.Footer = "";
			col.FieldName = "RATEA";
			col.FormatString = Settings.Global.NumberFormat;
			// Function holds the expression built now from the current date and location; the
			// delegate lets the grid rebuild it when RefreshColumns calls ResetColumnFields after
			// either changes.
			col.Function = GetRateA ();
			col.FunctionDelegate = GetRateA;
			col.CoerceDecimal = new DGridCoerceDecimal (CoerceRate);
			col.HorizontalContentAlignment = HorizontalAlignment.Right;
			PUDGrid.Columns.Add (col);

			col = new DGridColumn (DGridColumnType.TextBox, PUDGrid);
			col.DataType = DGridDataType.Decimal;
			col.Header = Settings.SellingRates.SaleRateB;
			col.Footer = "";
			col.FieldName = "RATEB";
			col.FormatString = Settings.Global.NumberFormat;
			col.Function = GetRateB ();
			col.FunctionDelegate = GetRateB;
			col.CoerceDecimal = new DGridCoerceDecimal (CoerceRate);
			col.HorizontalContentAlignment = HorizontalAlignment.Right;
			PUDGrid.Columns.Add (col);

			col = new DGridColumn (DGridColumnType.TextBox, PUDGrid);
			col.DataType = DGridDataType.Decimal;
			col.Header = Settings.SellingRates.SaleRateC;
			col.Footer = "";
			col.FieldName = "RATEC";
			col.FormatString = Settings.Global.NumberFormat;
			col.Function = GetRateC ();
			col.FunctionDelegate = GetRateC;
			col.CoerceDecimal = new DGridCoerceDecimal (CoerceRate);
			col.HorizontalContentAlignment = HorizontalAlignment.Right;
			PUDGrid.Columns.Add (col);

			col = new DGridColumn (DGridColumnType.TextBox, PUDGrid);
			col.DataType = DGridDataType.Integer;
			col.Header = "ID";
			col.Footer = "";
			col.FieldName = "ID";
			// Primary key of the grid rows; Edit_Click reads it as the goods ID.
			col.IsPrimaryKey = true;
			col.Hidden = true;
			col.HorizontalContentAlignment = HorizontalAlignment.Right;
			PUDGrid.Columns.Add (col);

			col = new DGridColumn (DGridColumnType.TextBox, PUDGrid);
			col.DataType = DGridDataType.Integer;
			col.Header = "GID";
			col.Footer = "";
			col.FieldName = "GOODSGROUP";
			col.Hidden = true;
			col.HorizontalContentAlignment = HorizontalAlignment.Right;
			PUDGrid.Columns.Add (col);

			col = new DGridColumn (DGridColumnType.TextBox, PUDGrid);
			col.DataType = DGridDataType.Integer;
			col.Header = "UNIT";
			col.Footer = "";
			col.FieldName = "UNIT";
			col.Hidden = true;
			col.HorizontalContentAlignment = HorizontalAlignment.Right;
			PUDGrid.Columns.Add (col);

			col = new DGridColumn (DGridColumnType.TextBox, PUDGrid);
			col.DataType = DGridDataType.Integer;
			col.Header = "PCT";
			col.Footer = "";
			col.FieldName = "PRICETABLE";
			col.Hidden = true;
			col.HorizontalContentAlignment = HorizontalAlignment.Right;
			PUDGrid.Columns.Add (col);

			col = new DGridColumn (DGridColumnType.TextBox, PUDGrid);
			col.DataType = DGridDataType.String;
			col.Header = "Type";
			col.Footer = "";
			col.FieldName = "TYPE";
			col.Hidden = true;
			PUDGrid.Columns.Add (col);

			col = new DGridColumn (DGridColumnType.TextBox, PUDGrid);
			col.DataType = DGridDataType.String;
			col.Header = "Div";
			col.Footer = "";
			col.FieldName = "DIVISION";
			col.Function = "ONEX.GETUNIT (UNIT, 'D')";
			col.Hidden = true;
			PUDGrid.Columns.Add (col);

			// Start must come after all columns, the data source and the key handler are in place.
			PUDGrid.BrowseData = new SQLBrowse (PUDGrid, ConnectionString.Database, "ONEX.GOODS");
			PUDGrid.ProcessKey = new DGridProcessKey (ProcessKey);
			PUDGrid.Start ();
		}

		/// <summary>
		/// Reports a zero rate as null so it is shown blank; for example Rate 0 sets IsNull to
		/// true, while 12.50 is left as it is.
		/// </summary>
		public void CoerceRate (ref decimal Rate, ref bool IsNull)
		{
			if (Rate == 0) {
				IsNull = true;
			}
		}

		/// <summary>
		/// F2 flips SortOrder between name and code, which raises Sort_Changed to re-sort the grid;
		/// any other key returns false and is left to the grid.
		/// </summary>
		public bool ProcessKey (DGrid Grid, Key Key)
		{
			bool Handled = false;
			DGridColumn col;

			col = Grid.ActiveColumns[Grid.CurrentColumn];

			if (Key == Key.F2) {
				SortOrder.SelectedIndex = (SortOrder.SelectedIndex == 0) ? 1 : 0;
				Handled = true;
			}

			return Handled;
		}
		#endregion

		#region Close Button Functions

		// User clicked the close window button
		private void Window_Close (object sender, MouseButtonEventArgs e)
		{
			this.Close ();
		}

		#endregion

		#region Filter

		private void Group_Changed (object sender, RoutedEventArgs e)
		{
			SetFilter ();
		}

		/// <summary>
		/// Keeps the group condition under the key "GG", so it can be replaced or removed without
		/// touching the user filter under "GF". For group 5 with sub-groups checked the condition
		/// becomes "(GOODSGROUP = 5 OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(5)))";
		/// a group ID of 0 or less removes it. Reset then reloads the rows.
		/// </summary>
		public void SetFilter ()
		{
			if (Started) {
				//Add or remove group range in search condition
				if (Groups.ID > 0) {
					string sfilter = "GOODSGROUP = " + Groups.ID.ToString ();
					if (SubGroup.IsChecked == true) {
						sfilter = "(GOODSGROUP = " + Groups.ID.ToString () + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString () + ")))";
					}
					PUDGrid.AddWhere ("GG", sfilter);
				} else {
					PUDGrid.RemoveWhere ("GG");
				}
				PUDGrid.Reset ();
				PushFocus ();
			}
		}

		private void Subgroup_Checked (object sender, RoutedEventArgs e)
		{
			SetFilter ();
		}

		private void Subgroup_Unchecked (object sender, RoutedEventArgs e)
		{
			SetFilter ();
		}

		private void Filter_Click (object sender, MouseButtonEventArgs e)
		{
			Filter.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// An empty filter removes the "GF" condition, so only the group condition, if any, stays
		/// applied.
		/// </summary>
		private void SetFilter_SetFilter (object sender, RoutedEventArgs e)
		{
			string filter = Filter.GetFilter ();
			if (string.IsNullOrEmpty (filter)) {
				PUDGrid.RemoveWhere ("GF");
			} else {
				PUDGrid.AddWhere ("GF", filter);
			}
			PUDGrid.Reset ();
			PushFocus ();
		}
		#endregion

		#region Sort Order

		/// <summary>
		/// Ignored until Started, so the index set during Window_Loaded does not reset the grid
		/// before it is running.
		/// </summary>
		private void Sort_Changed (object sender, SelectionChangedEventArgs e)
		{
			if (Started) {
				if (SortOrder.SelectedIndex == 0) {
					PUDGrid.SetSortColumn ("NAME");
				} else {
					PUDGrid.SetSortColumn ("CODE");
				}
				PUDGrid.Reset ();
				PushFocus ();
			}
		}
		#endregion

		#region Close And Focus

		private void Close_Click (object sender, RoutedEventArgs e)
		{
			this.Close ();
		}

		public void PushFocus ()
		{
			PUDGrid.Focus ();
		}
		#endregion

		#region Rate Functions

		/// <summary>
		/// A new date changes every rate expression, so the rate columns are rebuilt and reloaded.
		/// </summary>
		private void Date_Changed (object sender, RoutedEventArgs e)
		{
			RefreshColumns ();
		}

		/// <summary>
		/// Builds the SQL for the RATEA column; with LocPrice unchecked the location argument is 0,
		/// giving "ONEX.GETNEWPRICE('&lt;date&gt;', 0, ID, 'A') AS RATEA". GetRateB and GetRateC
		/// differ only in the rate letter and alias.
		/// </summary>
		public string GetRateA ()
		{
			return "ONEX.GETNEWPRICE('" + Date.Date.Value.GetJustDateSQL () + "', " + ((LocPrice.IsChecked == true) ? Settings.Location.ToString () : "0") + ", ID, 'A') AS RATEA";
		}

		public string GetRateB ()
		{
			return "ONEX.GETNEWPRICE('" + Date.Date.Value.GetJustDateSQL () + "', " + ((LocPrice.IsChecked == true) ? Settings.Location.ToString () : "0") + ", ID, 'B') AS RATEB";
		}

		public string GetRateC ()
		{
			return "ONEX.GETNEWPRICE('" + Date.Date.Value.GetJustDateSQL () + "', " + ((LocPrice.IsChecked == true) ? Settings.Location.ToString () : "0") + ", ID, 'C') AS RATEC";
		}

		/// <summary>
		/// ResetColumnFields rebuilds the column expressions from their delegates before the grid
		/// reloads; both steps are skipped until Started.
		/// </summary>
		private void RefreshColumns ()
		{
			if (Started) {
				PUDGrid.ResetColumnFields ();
				PUDGrid.RepositionRefresh ();
				PushFocus ();
			}
		}

		private void Location_Clicked (object sender, RoutedEventArgs e)
		{
			RefreshColumns ();
		}

		#endregion

		#region Edit

		/// <summary>
		/// Goods and GoodsName are cleared first, so a failed read cannot leave the previous item
		/// selected. A missing ID or NAME throws a read error, which the catch reports.
		/// </summary>
		private async void Edit_Click (object sender, RoutedEventArgs e)
		{
			if (this.IsValid () && (PUDGrid.HasRows () == true)) {
				try {
					Goods = 0;
					GoodsName = "";

					FieldValue val = PUDGrid.GetCurrentFieldValue ("ID");
					if (val.Present) {
						Goods = (int)val.Value;
					} else {
						throw (new DorlenoException (ErrorStrings.DataReadError));
					}

					val = PUDGrid.GetCurrentFieldValue ("NAME");
					if (val.Present) {
						GoodsName = (string)val.Value;
					} else {
						throw (new DorlenoException (ErrorStrings.DataReadError));
					}

					await GetDataAsync ();
				} catch (Exception err) {
					ExceptionMessage.ShowError (err, this.Title);
				}
			}
			PushFocus ();
		}

		/// <summary>
		/// The three original amounts are zeroed first, so an item with no saved price for this
		/// date and location opens at zero. Values are loaded only when exactly one row matches. On
		/// success the edit panel opens, the grid is disabled and focus moves to RateA; on failure
		/// focus goes back to the grid. Returns whether the read succeeded.
		/// </summary>
		public async Task<bool> GetDataAsync ()
		{
			bool success = false;
			SqlConnection Connection = null;

			try {
				StartWait ();
				RateA.OriginalAmount = 0;
				RateB.OriginalAmount = 0;
				RateC.OriginalAmount = 0;

				Connection = await ConnectionString.GetConnectionAsync ();
				SqlCommand sqlcmd = new SqlCommand ("SELECT * FROM ONEX.NEWPRICE WHERE DATE = @DATE AND LOCATION = @LOCATION AND GOODS = @GOODS", Connection);
				sqlcmd.Parameters.AddWithValue ("@DATE", Date.Date.Value.GetJustDate ());
				// Date, location and goods here must match the parameters Save_Click sends, or the
				// panel would show a different entry from the one being saved.
				sqlcmd.Parameters.AddWithValue ("@LOCATION", (LocPrice.IsChecked == true) ? Settings.Location : 0);
				sqlcmd.Parameters.AddWithValue ("@GOODS", Goods);
				// A timeout of 0 lets the query wait without limit.
				sqlcmd.CommandTimeout = 0;

				SqlDataAdapter Adapter = new SqlDataAdapter (sqlcmd);
				DataTable dt = await AsyncSQL.GetTable (Adapter);
				if (dt.Rows.Count == 1) {
					RateA.OriginalAmount = (decimal)dt.Rows[0]["SRATEA"];
					RateB.OriginalAmount = (decimal)dt.Rows[0]["SRATEB"];
					RateC.OriginalAmount = (decimal)dt.Rows[0]["SRATEC"];
				}

				success = true;

			} catch (Exception err) {
				// Some problem reading information
				success = false;
				ExceptionMessage.ShowError (err, this.Title);
			} finally {
				ConnectionString.CloseConnection (Connection);
				StopWait ();
			}
			if (success) {
				// The location line appears only when the price is limited to this location.
				MCaption.Text = ((LocPrice.IsChecked == true) ? "Location : " + Settings.Global.LocationName + "\n" : "") + "Item : " + GoodsName + "\nDate : " + Date.Date.Value.ToString (Settings.Global.DateFormatString);
				LBorder.Visibility = Visibility.Visible;
				GridPanel.IsEnabled = false;

				RateA.Focus ();
			} else {
				PushFocus ();
			}

			return success;
		}

		/// <summary>
		/// Closes the edit panel without saving and gives the grid back its input and focus.
		/// </summary>
		private void ReturnToMain ()
		{
			GridPanel.IsEnabled = true;
			LBorder.Visibility = Visibility.Hidden;
			PushFocus ();
		}

		private void Cancel_Click (object sender, RoutedEventArgs e)
		{
			ReturnToMain ();
		}

		/// <summary>
		/// Saves the three rates for the item, date and location the panel was opened with, along
		/// with the operator and session. Unlike the loading methods it runs synchronously and
		/// shows no wait screen. After a failure the panel stays open so the user can retry or
		/// cancel; after success the grid is refreshed so the rate columns show the new prices.
		/// </summary>
		private void Save_Click (object sender, RoutedEventArgs e)
		{
			bool Success = false;
			SqlConnection Connection = null;

			try {
				Connection = ConnectionString.GetConnection ();
				SqlCommand Command = new SqlCommand ("EXEC ONEX.SAVENEWPRICE @OPERATOR, @SESSION, @DATE, @LOCATION, @GOODS, @SRATEA, @SRATEB, @SRATEC;", Connection);
				Command.Parameters.AddWithValue ("@OPERATOR", Settings.Operator);
				Command.Parameters.AddWithValue ("@SESSION", Settings.Session);
				Command.Parameters.AddWithValue ("@DATE", Date.Date.Value.GetJustDate ());
				Command.Parameters.AddWithValue ("@LOCATION", (LocPrice.IsChecked == true) ? Settings.Location : 0);
				Command.Parameters.AddWithValue ("@GOODS", Goods);
				Command.Parameters.AddWithValue ("@SRATEA", RateA.Amount);
				Command.Parameters.AddWithValue ("@SRATEB", RateB.Amount);
				Command.Parameters.AddWithValue ("@SRATEC", RateC.Amount);

				Command.ExecuteNonQuery ();

				Success = true;
			} catch (Exception err) {
				// Some problem saving information
				Success = false;
				ExceptionMessage.ShowError (err, this.Title);
			} finally {
				ConnectionString.CloseConnection (Connection);
			}
			if (Success) {
				AlertBox.MessageBoxEx (GoodsName + "\nSaved new prices from " + Date.Date.Value.ToString (Settings.Global.DateFormatString) + ((LocPrice.IsChecked == true) ? "\nfor Location " + Settings.Global.LocationName : "") + ".", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
				LBorder.Visibility = Visibility.Hidden;
				GridPanel.IsEnabled = true;
				PUDGrid.RepositionRefresh ();
				ReturnToMain ();
			}
		}
		#endregion

		#region Update Prices

		private async void Update_Prices (object sender, RoutedEventArgs e)
		{
			// The result is discarded; RunUpdateAsync reports its own messages.
			_ = await RunUpdateAsync ();
		}

		/// <summary>
		/// Counts pending entries dated today or earlier; if there are any, it shows the earliest
		/// entry date and asks for confirmation before running ONEX.RUNPRICEUPDATE for today. A
		/// successful run records today in Settings.LastPriceUpdate and refreshes the main window's
		/// warning message. When nothing is pending it only shows a notice. The grid is refreshed
		/// and focus returned in every case.
		/// </summary>
		public async Task<bool> RunUpdateAsync ()
		{
			bool Done = false;
			SqlConnection Connection = null;

			try {
				StartWait ();
				// This local Date hides the window's Date picker inside this method, so every date
				// used here is today, not the date the user picked.
				DateTime Date = DateTime.Now.GetJustDate ();
				Connection = await ConnectionString.GetConnectionAsync ();

				string sqlstr = "SELECT COUNT(*) FROM ONEX.NEWPRICE WHERE DATE <= @DATE;";
				SqlCommand command = new SqlCommand (sqlstr, Connection);
				command.Parameters.AddWithValue ("@DATE", Date);
				object count = await command.ExecuteScalarAsync ();
				int total = 0;
				DateTime lastdate = Date;
				// A null or DBNull count is treated as zero pending updates.
				if (count != null && count != DBNull.Value) {
					total = (int)count;
				}
				if (total > 0) {
					// This minimum is taken over the whole table, so it can be earlier than any
					// entry counted above but never later.
					sqlstr = "SELECT MIN(DATE) FROM ONEX.NEWPRICE;";
					command.CommandText = sqlstr;
					// The same command object is reused, so its parameters are cleared before each
					// new command text.
					command.Parameters.Clear ();
					count = await command.ExecuteScalarAsync ();
					if (count != null && count != DBNull.Value) {
						lastdate = (DateTime)count;
					}
					string Msg = "Date : " + Date.ToString (Settings.Global.DateFormatString);
					Msg += "\n\nTotal pending price update(s) : " + total.ToString () + " from " + lastdate.ToString (Settings.Global.DateFormatString);
					// A last-run date in year 2000 is left out of the message.
					if (Settings.LastPriceUpdate.Year != 2000) {
						Msg += "\nDate of last price update run : " + Settings.LastPriceUpdate.ToString (Settings.Global.DateFormatString);
					}
					Msg += "\n\nAre you sure you want to run\nall pending price updates now ?";

					if (AlertBox.MessageBoxEx (Msg, "Run Price Update", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {

						sqlstr = "EXEC ONEX.RUNPRICEUPDATE @OPERATOR, @SESSION, @DATE;";
						command.CommandText = sqlstr;
						command.Parameters.Clear ();
						command.Parameters.AddWithValue ("@OPERATOR", Settings.Operator);
						command.Parameters.AddWithValue ("@SESSION", Settings.Session);
						command.Parameters.AddWithValue ("@DATE", Date);
						// No timeout, because the update procedure may run for a long time.
						command.CommandTimeout = 0;
						await command.ExecuteNonQueryAsync ();

						// Set only after the procedure has finished without error; a failure goes
						// to the catch and leaves the setting unchanged.
						Settings.LastPriceUpdate = Date;
						if (Settings.FullModeWindow != null) {
							Settings.FullModeWindow.SetWarnMessage ();
						}

						Done = true;
					}
				} else {
					string Msg = "Date : " + Date.ToString (Settings.Global.DateFormatString);
					if (Settings.LastPriceUpdate.Year != 2000) {
						Msg += "\nDate of last price update run : " + Settings.LastPriceUpdate.ToString (Settings.Global.DateFormatString);
					}
					Msg += ".\nThere are no pending price updates !";
					_ = AlertBox.MessageBoxEx (Msg, "Run Price Update", MessageBoxButton.OK, MessageBoxImage.Warning);
				}
			} catch (Exception err) {
				// Some problem running the update
				Done = false;
				ExceptionMessage.ShowError (err, this.Title);
			} finally {
				ConnectionString.CloseConnection (Connection);
				StopWait ();
			}

			if (Done) {
				AlertBox.MessageBoxEx ("Price update\ncompleted successfully !", this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
			}

			PUDGrid.RepositionRefresh ();

			PushFocus ();
			return Done;
		}
		#endregion

	}
}

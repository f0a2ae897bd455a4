/*
 * Builds a reorder report in a SQL Server work table whose name comes from
 * Utility.GetReportTableName and shows it in ReOrderGrid. On load the window drops and recreates
 * that table and binds the grid to it. Refresh then refills it through DrawReportAsync: the
 * ONEX.VOLUMEMARGIN procedure supplies sales and stock, and a fixed sequence of updates and
 * deletes adds reorder data and applies the stock, variance and vendor filters. The filter fields
 * are shared state that Mode_Checked and Vendor_Changed set and DrawReportAsync reads. Location
 * comes from the picker or the context menu, and Trans_Click opens purchase invoices for the
 * selected row.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Locations;
using System;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
namespace Dorleno.OtherReports {
	public partial class ReOrder : Window {
		#region Fields
		/// <summary>
		/// Stock filter code: "A" keeps every row, "P" deletes rows with negative stock, and "N"
		/// deletes rows with zero or positive stock.
		/// </summary>
		private string CurrentStock = "A";

		/// <summary>
		/// Variance filter code: "A" applies no filter, while "P" and "N" first drop items with no
		/// reorder level and then keep only positive or only non-positive variance.
		/// </summary>
		private string Variance = "A";
		/// <summary>
		/// When true, DrawReportAsync replaces each row's vendor with ONEX.GETVENDOR for the
		/// current location before the supplier filter runs.
		/// </summary>
		private bool AutoVendor;
		/// <summary>
		/// Account ID taken from the vendor selection box; a value of zero or less means no vendor
		/// filter.
		/// </summary>
		private int Supplier;

		public int Location = Settings.Location;
		private string TableName = Utility.GetReportTableName("A");
		/// <summary>
		/// Stays false until Window_Loaded ends, so Checked events raised while the XAML sets its
		/// default radio buttons leave the filter fields at their "A" defaults.
		/// </summary>
		private bool Started = false;
		#endregion
		#region Constructors
		public ReOrder() {
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// TopPanel, which holds Refresh, is enabled only if the table and grid were created, so a
		/// report cannot run against a missing table. BottomPanel is always enabled so Exit stays
		/// reachable.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e) {
			bool Opened = false;
			if(!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation)) {
				ChangeLocation.Visibility = Visibility.Hidden;
			}

			TopPanel.IsEnabled = false;
			BottomPanel.IsEnabled = false;
			Wait.StartWait();
			Message.Visibility = Visibility.Visible;
			SqlConnection Connection = null;
			try {
				AddContextMenu();
				SValue.Content = "Sales is Net Amount [ Inclusive of " + Settings.Global.TaxSystem + " ]";
				From.OriginalDate = Settings.StartDate;
				To.OriginalDate = Settings.EndDate;
				Connection = ConnectionString.GetConnection();
				// The table is dropped first so that CREATE TABLE does not fail on a table left by
				// an earlier session. CommandTimeout 0 makes SqlCommand wait without a time limit.
				DbCommand Command = new SqlCommand("IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ", Connection);
				Command.CommandTimeout = 0;
				Command.ExecuteNonQuery();
				Command.CommandText = TableSql();
				Command.ExecuteNonQuery();
				// The grid is built only after the table exists, because its SQLBrowse source
				// reads the table.
				StartGrid();
				Opened = true;
			} catch(Exception exe) {
				Opened = false;
				ExceptionMessage.ShowError(exe, this.Title);
			} finally {
				ConnectionString.CloseConnection(Connection);
				Wait.StopWait();
				Message.Visibility = Visibility.Hidden;
				if(Opened) {
					TopPanel.IsEnabled = true;
				}
				BottomPanel.IsEnabled = true;
			}
			Started = true;
		}

		public void PushFocus() {
			ReOrderGrid.Focus();
		}

		private void Window_Close(object sender, MouseButtonEventArgs e) {
			ExitWindow();
		}

		private void Exit_Click(object sender, RoutedEventArgs e) {
			ExitWindow();
		}

		/// <summary>
		/// Closes only on a Yes answer; any other answer keeps the window open and returns focus to
		/// the grid.
		/// </summary>
		public void ExitWindow() {
			if(AlertBox.MessageBoxEx(this.Title + "\nAre you sure you want to exit !", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes) {
				this.Close();
			} else {
				PushFocus();
			}
		}

		private void Change_Location(object sender, MouseButtonEventArgs e) {
			GetLocation();
		}

		/// <summary>
		/// The current location is passed in the ReturnValue given to the dialog, and the result is
		/// read back from that same object after ShowDialog returns.
		/// </summary>
		private void GetLocation() {
			ReturnValue Value = new ReturnValue();
			LocationSelection Selection = new LocationSelection();
			Value.ID = Location;
			Selection.RetParams = Value;
			Selection.Owner = this;
			Selection.ShowDialog();
			if(!Value.Cancelled) {
				SetLocation(Value);
			}
		}

		/// <summary>
		/// Changes only the field and the label; the grid keeps its old data until Refresh runs the
		/// report again.
		/// </summary>
		public void SetLocation(ReturnValue R) {
			Location = R.ID;
			LocationName.Text = R.Name;
		}

		private void AddContextMenu() {
			FontFamilyConverter FC = new FontFamilyConverter();
			ContextMenu Menu = new ContextMenu();
			MenuItem Item = new MenuItem();
			Item.Header = "Select a Location";
			Item.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
			Item.Tag = "Select";
			Item.Click += new RoutedEventHandler(Menu_Click);
			Menu.Items.Add(Item);
			Item = new MenuItem();
			Item.Header = "Select All Locations";
			Item.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
			Item.Tag = "All";
			Item.Click += new RoutedEventHandler(Menu_Click);
			Menu.Items.Add(Item);
			ChangeLocation.ContextMenu = Menu;
			ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
		}

		/// <summary>
		/// The Tag string tells the two menu items apart; any tag other than "Select" switches to
		/// all locations with ID 0.
		/// </summary>
		private void Menu_Click(Object sender, RoutedEventArgs e) {
			if((string)((MenuItem)sender).Tag == "Select") {
				GetLocation();
			} else {
				ReturnValue Value = new ReturnValue();
				Value.ID = 0;
				Value.Name = "All";
				SetLocation(Value);
			}
		}

		/// <summary>
		/// Shared by all six radio buttons and the Auto Vendor check box. All three filter fields
		/// are rebuilt from the current control state instead of from the sender, so they stay
		/// consistent whatever the click order. A Negative choice falls through to "N" because
		/// neither All nor Positive is checked.
		/// </summary>
		private void Mode_Checked(object sender, RoutedEventArgs e) {
			if(Started) {
				CurrentStock = QA.IsChecked == true ? "A" : QP.IsChecked == true ? "P" : "N";
				Variance = RA.IsChecked == true ? "A" : RP.IsChecked == true ? "P" : "N";
				AutoVendor = Vendor.IsChecked.Value;
			}
		}

		private void Vendor_Changed(object sender, RoutedEventArgs e) {
			Supplier = Account.ID;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Every value column defaults to 0 or an empty string. Rows that DrawReportAsync inserts
		/// with only GOODS, QUANTITY, AMOUNT and STOCK therefore keep zero reorder data if no
		/// GOODSINFO row matches. The identity ID serves as the grid's primary key.
		/// </summary>
		public string TableSql() {
			return "CREATE TABLE ONEX." + TableName + " " +
				"(" +
				"ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
				"GOODS INT DEFAULT 0, " +
				"INVENTORY CHAR(1) DEFAULT '', " +
				"VENDOR INT DEFAULT 0, " +
				"GOODSNAME VARCHAR(50) DEFAULT '', " +
				"ACCOUNTNAME VARCHAR(50) DEFAULT '', " +
				"QUANTITY DECIMAL(18,4) DEFAULT 0, " +
				"AMOUNT DECIMAL(18,4) DEFAULT 0, " +
				"STOCK DECIMAL(18,4) DEFAULT 0, " +
				"REORDER DECIMAL(18,4) DEFAULT 0, " +
				"VARIANCE DECIMAL(18,4) DEFAULT 0, " +
				"MINIMUM DECIMAL(18,4) DEFAULT 0, " +
				"MAXIMUM DECIMAL(18,4) DEFAULT 0, " +
				"ROQUANTITY DECIMAL(18,4) DEFAULT 0" +
				")";
		}

		/// <summary>
		/// Each FieldName must match a column in TableSql. GOODS is hidden but Trans_Click reads
		/// it, and ID is the hidden key the grid uses to identify rows. The four level columns get
		/// a CoerceDecimal handler.
		/// </summary>
		public void StartGrid() {
			DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, ReOrderGrid);
			Column.DataType = DGridDataType.String;
			Column.Header = "Particulars";
			Column.Footer = "";
			Column.FieldName = "GOODSNAME";
			Column.IsSortColumn = true;
			ReOrderGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ReOrderGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Quantity";
			Column.ToolTip = "Quantity Sold";
			Column.Footer = "Sales";
			Column.FieldName = "QUANTITY";
			Column.FormatString = Settings.Global.QuantityFormat;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			ReOrderGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ReOrderGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Amount";
			Column.ToolTip = "Sales Amount";
			Column.Footer = "Sales";
			Column.FieldName = "AMOUNT";
			Column.FormatString = Settings.Global.NumberFormat;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;

			ReOrderGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ReOrderGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Stock";
			Column.ToolTip = "Current Stock";
			Column.Footer = "";
			Column.FieldName = "STOCK";
			Column.FormatString = Settings.Global.QuantityFormat;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			ReOrderGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ReOrderGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Reorder";
			Column.ToolTip = "Reorder Quantity";
			Column.Footer = "";
			Column.FieldName = "REORDER";
			Column.FormatString = Settings.Global.QuantityFormat;
			Column.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			ReOrderGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ReOrderGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Variance";
			Column.ToolTip = "";
			Column.Footer = "";
			Column.FieldName = "VARIANCE";
			Column.FormatString = Settings.Global.QuantityFormat;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			ReOrderGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ReOrderGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Minimum";
			Column.ToolTip = "Minimum Stock";
			Column.Footer = "";
			Column.FieldName = "MINIMUM";
			Column.FormatString = Settings.Global.QuantityFormat;
			Column.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			ReOrderGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ReOrderGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Maximum";
			Column.ToolTip = "Maximum Stock";
			Column.Footer = "";
			Column.FieldName = "MAXIMUM";
			Column.FormatString = Settings.Global.QuantityFormat;
			Column.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			ReOrderGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ReOrderGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "RO Quantity";
			Column.ToolTip = "Reorder Quantity";
			Column.Footer = "";
			Column.FieldName = "ROQUANTITY";
			Column.FormatString = Settings.Global.QuantityFormat;
			Column.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			ReOrderGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ReOrderGrid);
			Column.DataType = DGridDataType.String;
			Column.Header = "Vendor";
			Column.Footer = "";
			Column.FieldName = "ACCOUNTNAME";
			Column.FillGrid = true;
			ReOrderGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ReOrderGrid);
			Column.DataType = DGridDataType.Integer;
			Column.Header = "G";
			Column.Footer = "";
			Column.FieldName = "GOODS";
			Column.Hidden = true;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			ReOrderGrid.Columns.Add(Column);
			Column = new DGridColumn(DGridColumnType.TextBox, ReOrderGrid);
			Column.DataType = DGridDataType.Integer;
			Column.Header = "ID";
			Column.Footer = "";
			Column.FieldName = "ID";
			Column.IsPrimaryKey = true;
			Column.Hidden = true;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			ReOrderGrid.Columns.Add(Column);
			ReOrderGrid.BrowseData = new SQLBrowse(ReOrderGrid, ConnectionString.Database, "ONEX." + TableName, null, null);
			ReOrderGrid.Start();
		}

		/// <summary>
		/// The order of the statements matters: rows are inserted, then enriched, then filtered,
		/// and names are filled in last. The panels are disabled for the whole run and re-enabled
		/// in finally.
		/// </summary>
		public async Task<bool> DrawReportAsync() {
			bool Done = false;
			TopPanel.IsEnabled = false;
			BottomPanel.IsEnabled = false;
			Wait.StartWait();
			Message.Visibility = Visibility.Visible;
			SqlConnection Connection = null;
			try {
				// With From on the 10th and To on the 9th, this throws before any connection is
				// opened, and the existing table is left untouched.
				if(From.Date.Value.Date.GetJustDate() > To.Date.Value.Date.GetJustDate()) {
					throw new DorlenoException("Invalid Period !");
				}
				Connection = await ConnectionString.GetConnectionAsync();
				// #GOODS, read further down, is a temporary table, and in SQL Server such a table
				// exists only on the connection that created it. That is why every step reuses
				// this one command and connection.
				SqlCommand Command = new SqlCommand(ReportsSQL.VMInventoryTable(), Connection);
				Command.CommandTimeout = 0;
				await Command.ExecuteNonQueryAsync();
				Command.CommandText = ReportsSQL.VMGoodsTable();
				await Command.ExecuteNonQueryAsync();
				Command.CommandText = "DELETE FROM ONEX." + TableName;
				await Command.ExecuteNonQueryAsync();
				// @NET comes from the SValue check box, @ALL from Notes ("Net of Returns"), and
				// @COST is always "P".
				Command.CommandText = "EXEC ONEX.VOLUMEMARGIN @OPERATOR, @SESSION, @FROM, @TO, @LOCATION, @NET, @COST, @ALL;";
				Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
				Command.Parameters.AddWithValue("@SESSION", Settings.Session);
				Command.Parameters.AddWithValue("@FROM", From.Date.Value.Date.GetJustDate());
				Command.Parameters.AddWithValue("@TO", To.Date.Value.Date.GetJustDate());
				Command.Parameters.AddWithValue("@LOCATION", Location);
				Command.Parameters.AddWithValue("@NET", SValue.IsChecked == true ? "Y" : "N");
				Command.Parameters.AddWithValue("@COST", "P");
				Command.Parameters.AddWithValue("@ALL", Notes.IsChecked == true ? "Y" : "N");
				await Command.ExecuteNonQueryAsync();
				// The statements that follow use no parameters.
				Command.Parameters.Clear();
				// Net of Returns selects the NETOQ and NETOA columns; otherwise the SUOQ and SUOA
				// columns are copied.
				Command.CommandText = "INSERT INTO ONEX." + TableName + " (GOODS, QUANTITY, AMOUNT, STOCK) SELECT GOODS, " + (Notes.IsChecked == true ? "NETOQ" : "SUOQ") + ", " + (Notes.IsChecked == true ? "NETOA" : "SUOA") + ", STOCK FROM #GOODS;";
				await Command.ExecuteNonQueryAsync();
				// Because this is an inner join, items without a GOODSINFO row keep reorder,
				// minimum, maximum, RO quantity and vendor at 0.
				Command.CommandText = "UPDATE ONEX." + TableName + " SET REORDER = G.REORDER, MINIMUM = G.MINIMUM, MAXIMUM = G.MAXIMUM, ROQUANTITY = G.ROQUANTITY, VENDOR = G.VENDOR FROM ONEX." + TableName + " AS T INNER JOIN ONEX.GOODSINFO AS G ON T.GOODS = G.GOODS;";
				await Command.ExecuteNonQueryAsync();
				Command.CommandText = "UPDATE ONEX." + TableName + " SET INVENTORY = G.INVENTORY FROM ONEX." + TableName + " AS T INNER JOIN ONEX.GOODS AS G ON T.GOODS = G.ID;";
				await Command.ExecuteNonQueryAsync();
				// This must come after the INVENTORY update; earlier, every row still holds the
				// empty default and nothing would be deleted.
				Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE INVENTORY = 'N';";
				await Command.ExecuteNonQueryAsync();
				// With stock 12 and reorder 20, the variance is -8. Rows with reorder 0 keep
				// variance 0.
				Command.CommandText = "UPDATE ONEX." + TableName + " SET VARIANCE = STOCK - REORDER WHERE REORDER > 0;";
				await Command.ExecuteNonQueryAsync();
				// Positive keeps items with exactly zero stock, since only stock below zero is
				// deleted.
				if(CurrentStock == "P") {
					Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE STOCK < 0;";
					await Command.ExecuteNonQueryAsync();
				}
				if(CurrentStock == "N") {
					Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE STOCK >= 0;";
					await Command.ExecuteNonQueryAsync();
				}
				// Items without a reorder level are removed first. With Positive, stock 25 against
				// reorder 20 (variance 5) stays, and stock 20 against 20 (variance 0) is deleted.
				if(Variance != "A") {
					Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE REORDER = 0;";
					await Command.ExecuteNonQueryAsync();
					if(Variance == "P") {
						Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE VARIANCE <= 0;";
						await Command.ExecuteNonQueryAsync();
					}
					if(Variance == "N") {
						Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE VARIANCE > 0;";
						await Command.ExecuteNonQueryAsync();
					}
				}
				// Location is written into the SQL as an integer, and 0 is passed when all
				// locations are selected.
				if(AutoVendor) {
					Command.CommandText = "UPDATE ONEX." + TableName + " SET VENDOR = ONEX.GETVENDOR(GOODS, " + Location.ToString() + ");";
					await Command.ExecuteNonQueryAsync();
				}
				// This runs after AutoVendor, so the supplier is compared with the recomputed
				// vendor. Rows whose vendor is 0 are also removed.
				if(Supplier > 0) {
					Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE VENDOR != " + Supplier.ToString() + ";";
					await Command.ExecuteNonQueryAsync();
				}
				// Names are filled only for the rows that survived the filters. A vendor with no
				// matching account leaves ACCOUNTNAME empty.
				Command.CommandText = "UPDATE ONEX." + TableName + " SET GOODSNAME = G.NAME FROM ONEX." + TableName + " AS T INNER JOIN ONEX.GOODS AS G ON T.GOODS = G.ID;";
				await Command.ExecuteNonQueryAsync();
				Command.CommandText = "UPDATE ONEX." + TableName + " SET ACCOUNTNAME = A.NAME FROM ONEX." + TableName + " AS T INNER JOIN ONEX.ACCOUNT AS A ON T.VENDOR = A.ID;";
				await Command.ExecuteNonQueryAsync();
				Done = true;
			} catch(Exception exe) {
				Done = false;
				ExceptionMessage.ShowError(exe, this.Title);
			} finally {
				ConnectionString.CloseConnection(Connection);
				Wait.StopWait();
				Message.Visibility = Visibility.Hidden;
				// Only a complete run stamps the update time and reloads the grid from the table.
				if(Done) {
					StatusBox.Text = Utility.GetUpdatedTime();
					ReOrderGrid.Reset();
				}
				TopPanel.IsEnabled = true;
				BottomPanel.IsEnabled = true;
			}
			PushFocus();
			return Done;
		}

		private void Refresh_Click(object sender, RoutedEventArgs e) {
			// The returned task is not awaited; DrawReportAsync shows its own errors and returns
			// false on failure.
			DrawReportAsync();
		}

		/// <summary>
		/// The current row's hidden GOODS and GOODSNAME values are passed, together with the
		/// window's location and period, to GATransactions for AP invoices. If either value cannot
		/// be read, an error is shown. Without rows, only focus returns to the grid.
		/// </summary>
		private void Trans_Click(object sender, RoutedEventArgs e) {
			if(ReOrderGrid.HasRows()) {
				try {
					ReportParams Params = new ReportParams();
					FieldValue Value = ReOrderGrid.GetCurrentFieldValue("GOODS");
					if(Value.Present) {
						Params.Goods = (int)Value.Value;
					} else {
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					Value = ReOrderGrid.GetCurrentFieldValue("GOODSNAME");
					if(Value.Present) {
						Params.GoodsName = ((string)Value.Value).Trim();
					} else {
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					Params.Location = Location;
					Params.LocationName = LocationName.Text.Trim();
					Params.From = From.Date.Value.Date;
					Params.To = To.Date.Value.Date.GetJustDate();
					Params.Document = Document.GetDocument("SUI").ID;
					Params.IsReady = true;
					GATransactions DataContent = new GATransactions() { Params = Params, Owner = this };
					DataContent.ShowDialog();
				} catch(Exception exe) {
					ExceptionMessage.ShowError(exe, this.Title);
				}
			}
			PushFocus();
		}
		#endregion
	}
}

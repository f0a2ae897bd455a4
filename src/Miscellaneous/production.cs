/*
 * Shows production orders in a grid filtered by location, date range, completion state, goods and
 * batch. In edit mode it opens dialogs to create, edit, delete, plan and set properties. In report
 * mode it offers a cost report for one order and a comparison of recent finished orders.
 * Window_Loaded prepares the batch list, the main grid, the ActTimes table and the status grid.
 * Each filter control leads to SetFilter, which rebuilds a WHERE clause and resets the grid. The
 * report, analysis and activity paths open one connection, run their queries with a wait overlay,
 * and close the connection in finally before showing results.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Dorleno.PropertySystem;

namespace Dorleno.Miscellaneous
{
	/// <summary>
	/// Interaction logic for Production.xaml
	/// </summary>

	public partial class Production : Window
	{
		#region Declarations

		/// <summary>
		/// Must be set before the window loads: Window_Loaded reads it once to pick the title
		/// suffix and which buttons are visible, and Properties_Click reads it on each click.
		/// </summary>
		public bool IsReport = false;
		private int LastID = 0;
		/// <summary>
		/// Bound as BatchList's ItemsSource in Window_Loaded, so GetBatches clearing and refilling
		/// it changes the list directly; Batch_Selected uses the list's SelectedIndex as an index
		/// into this collection.
		/// </summary>
		private ObservableCollection<BatchItem> Batches;
		/// <summary>
		/// Zero means no batch condition; it becomes non-zero only when a batch list entry past
		/// index 0 is selected, and both SetFilter and GetAnalysisSql read it.
		/// </summary>
		private int BatchId = 0;
		
		/// <summary>
		/// Filled by GetReportAsync and by GetDataAsync; Act_Trans_Click reads its first row, so it
		/// relies on an earlier successful GetDataAsync.
		/// </summary>
		private DataTable ProductionOrder;
		/// <summary>
		/// Machine usage rows from GetActivitySql with STIME and ETIME columns added on the client;
		/// filled by both GetReportAsync and GetDataAsync.
		/// </summary>
		private DataTable Activities;
		/// <summary>
		/// Built once by BuildTable and wrapped by POSGrid in StartStatusGrid, so the grid browses
		/// this same table when GetDataAsync refills it.
		/// </summary>
		private DataTable ActTimes;

		#endregion

		#region Form

		public Production()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		/// <summary>
		/// False until Window_Loaded ends and again while Goods_Selected refills the batch list;
		/// the filter handlers check it so that setting up controls does not reset the grid once
		/// per change.
		/// </summary>
		private bool Started = false;

		#region Form Events

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            try
            {
				// Created here, so GetBatches can only run after the window has loaded.
				Batches = new ObservableCollection<BatchItem>();
				BatchList.ItemsSource = Batches;

				Title += IsReport ? " - Report" : "";

				NewButton.Visibility = IsReport ? Visibility.Hidden : Visibility.Visible;
				EditButton.Visibility = IsReport ? Visibility.Hidden : Visibility.Visible;
				DeleteButton.Visibility = IsReport ? Visibility.Hidden : Visibility.Visible;
				PlanButton.Visibility = IsReport ? Visibility.Hidden : Visibility.Visible;
				ReportButton.Visibility = IsReport ? Visibility.Visible : Visibility.Hidden;
				ComButton.Visibility = IsReport ? Visibility.Visible : Visibility.Hidden;

				// Order matters: BuildTable must create ActTimes before StartStatusGrid hands it
				// to POSGrid, and StartGrid ends by applying the first filter through SetFilter.
				StartGrid();
				BuildTable();
				StartStatusGrid();

				StatusBorder.Visibility = Visibility.Hidden;
			}
			catch (Exception X)
            {
				this.Invalidate();
				ExceptionMessage.ShowError(X, Title);
			}

			// Set even when setup threw, so the filter handlers are active afterwards either way.
			Started = true;
			PushFocus();
		}

		/// <summary>
		/// The columns match the ID, SEQUENCE, NAME and MINUTES fields of the BoM machine query in
		/// GetDataAsync, whose rows are copied into this table.
		/// </summary>
		private void BuildTable()
        {
			ActTimes = new DataTable();
			DataColumn aColumn;

			aColumn = new DataColumn("ID", typeof(int));
			ActTimes.Columns.Add(aColumn);

			aColumn = new DataColumn("SEQUENCE", typeof(string));
			ActTimes.Columns.Add(aColumn);

			aColumn = new DataColumn("NAME", typeof(string));
			ActTimes.Columns.Add(aColumn);

			aColumn = new DataColumn("MINUTES", typeof(int));
			ActTimes.Columns.Add(aColumn);
		}

		/// <summary>
		/// Defines the ProductionGrid columns over ONEX.PRODUCTION. FieldName ties each column to a
		/// result field, and the hidden ID column is what the button handlers read back through
		/// GetCurrentFieldValue("ID").
		/// </summary>
		public void StartGrid()
		{
			DGridColumn aColumn;

			//2
			aColumn = new DGridColumn(DGridColumnType.TextBox, ProductionGrid);
			aColumn.DataType = DGridDataType.String;
			aColumn.Header = "Name";
			aColumn.Footer = "";
			aColumn.FieldName = "NAME";
			aColumn.IsSortColumn = true;
			aColumn.FillGrid = true;
			ProductionGrid.Columns.Add(aColumn);

			//3
			aColumn = new DGridColumn(DGridColumnType.TextBox, ProductionGrid);
			aColumn.DataType = DGridDataType.String;
			aColumn.Header = "Short";
			aColumn.Footer = "";
			aColumn.ToolTip = "Short Name";
			aColumn.FieldName = "SHORTNAME";
			ProductionGrid.Columns.Add(aColumn);

			//4
			aColumn = new DGridColumn(DGridColumnType.CheckBox, ProductionGrid);
			aColumn.Header = "A";
			aColumn.ToolTip = "Approved";
			aColumn.Footer = "";
			aColumn.FieldName = "APPROVED";
			// A stored "Y" shows as checked; any other value, including null, shows as unchecked.
			aColumn.GetBool = (string B) => ((B == "Y") ? (true) : (false));
			aColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
			ProductionGrid.Columns.Add(aColumn);

			//5
			aColumn = new DGridColumn(DGridColumnType.CheckBox, ProductionGrid);
			aColumn.Header = "P";
			aColumn.ToolTip = "Processed";
			aColumn.Footer = "";
			aColumn.FieldName = "CALCULATED";
			aColumn.GetBool = (string B) => ((B == "Y") ? (true) : (false));
			aColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
			ProductionGrid.Columns.Add(aColumn);

			//6
			aColumn = new DGridColumn(DGridColumnType.TextBox, ProductionGrid);
			aColumn.DataType = DGridDataType.DateTime;
			aColumn.Header = "Started";
			aColumn.ToolTip = "Date Started";
			aColumn.Footer = "";
			aColumn.FieldName = "STARTED";
			aColumn.FormatString = Settings.Global.DateFormatString;
			ProductionGrid.Columns.Add(aColumn);

			//7
			aColumn = new DGridColumn(DGridColumnType.TextBox, ProductionGrid);
			aColumn.DataType = DGridDataType.DateTime;
			aColumn.Header = "Projected";
			aColumn.ToolTip = "Date Expected to Complete";
			aColumn.Footer = "";
			aColumn.FieldName = "PROJECTED";
			aColumn.FormatString = Settings.Global.DateFormatString;
			ProductionGrid.Columns.Add(aColumn);

			//8
			aColumn = new DGridColumn(DGridColumnType.TextBox, ProductionGrid);
			aColumn.DataType = DGridDataType.DateTime;
			aColumn.Header = "Completed";
			aColumn.ToolTip = "Date Completed";
			aColumn.Footer = "";
			aColumn.FieldName = "ENDED";
			aColumn.FormatString = Settings.Global.DateFormatString;
			ProductionGrid.Columns.Add(aColumn);

			//9
			aColumn = new DGridColumn(DGridColumnType.TextBox, ProductionGrid);
			aColumn.DataType = DGridDataType.String;
			aColumn.Header = "Item";
			aColumn.Footer = "";
			aColumn.FieldName = "GNAME";
			// GNAME is not a table field: the Function expression computes it, and its AS alias
			// matches FieldName.
			aColumn.Function = "ONEX.GETGOODSNAME(GOODS) AS GNAME";
			aColumn.FillGrid = true;
			ProductionGrid.Columns.Add(aColumn);

			//10
			aColumn = new DGridColumn(DGridColumnType.TextBox, ProductionGrid);
			aColumn.DataType = DGridDataType.String;
			aColumn.Header = Settings.BatchCaption;
			aColumn.ToolTip = "";
			aColumn.Footer = "";
			aColumn.FieldName = "BNAME";
			aColumn.Function = "ONEX.GETBATCHNAME(BATCH) AS BNAME";
			ProductionGrid.Columns.Add(aColumn);

			//11
			aColumn = new DGridColumn(DGridColumnType.TextBox, ProductionGrid);
			aColumn.DataType = DGridDataType.String;
			aColumn.Header = "Unit";
			aColumn.Footer = "";
			aColumn.FieldName = "UNAME";
			aColumn.Function = "ONEX.GETGOODSUNITNAME(GOODS, 'N') AS UNAME";
			ProductionGrid.Columns.Add(aColumn);

			//12
			aColumn = new DGridColumn(DGridColumnType.TextBox, ProductionGrid);
			aColumn.DataType = DGridDataType.Decimal;
			aColumn.Header = "Quantity";
			aColumn.Footer = "";
			aColumn.ToolTip = "Source : Production Planning";
			aColumn.FieldName = "QUANTITY";
			aColumn.FormatString = Settings.Global.QuantityFormat;
			aColumn.CoerceDecimal = Utility.CoerceDecimal;
			aColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
			ProductionGrid.Columns.Add(aColumn);

			//13
			aColumn = new DGridColumn(DGridColumnType.TextBox, ProductionGrid);
			aColumn.DataType = DGridDataType.Decimal;
			aColumn.Header = "Rate";
			aColumn.Footer = "";
			aColumn.ToolTip = "Source : Production Planning";
			aColumn.FieldName = "RATE";
			// The Function is an SQL expression, which also guards against dividing
			// by a zero QUANTITY.
			aColumn.Function = "IIF(QUANTITY > 0, AMOUNT / QUANTITY, 0) AS RATE";
			aColumn.FormatString = Settings.Global.NumberFormat;
			aColumn.CoerceDecimal = Utility.CoerceDecimal;
			aColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
			ProductionGrid.Columns.Add(aColumn);

			//14
			aColumn = new DGridColumn(DGridColumnType.TextBox, ProductionGrid);
			aColumn.DataType = DGridDataType.Decimal;
			aColumn.Header = "Amount";
			aColumn.Footer = "";
			aColumn.ToolTip = "Source : Production Planning";
			aColumn.FieldName = "AMOUNT";
			aColumn.FormatString = Settings.Global.NumberFormat;
			aColumn.CoerceDecimal = Utility.CoerceDecimal;
			aColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
			ProductionGrid.Columns.Add(aColumn);

			//15
			aColumn = new DGridColumn(DGridColumnType.TextBox, ProductionGrid);
			aColumn.DataType = DGridDataType.Decimal;
			aColumn.Header = "Production";
			aColumn.Footer = "";
			aColumn.FieldName = "PQUANTITY";
			aColumn.FormatString = Settings.Global.QuantityFormat;
			aColumn.CoerceDecimal = Utility.CoerceDecimal;
			aColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
			ProductionGrid.Columns.Add(aColumn);

			//16
			aColumn = new DGridColumn(DGridColumnType.TextBox, ProductionGrid);
			aColumn.DataType = DGridDataType.Decimal;
			aColumn.Header = "Rate";
			aColumn.Footer = "";
			aColumn.ToolTip = "Source : Production";
			aColumn.FieldName = "PRATE";
			// Same guard as RATE applied to the produced figures: a PAMOUNT of 500 over a
			// PQUANTITY of 20 gives 25, while a PQUANTITY of 0 gives 0.
			aColumn.Function = "IIF(PQUANTITY > 0, PAMOUNT / PQUANTITY, 0) AS PRATE";
			aColumn.FormatString = Settings.Global.NumberFormat;
			aColumn.CoerceDecimal = Utility.CoerceDecimal;
			aColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
			ProductionGrid.Columns.Add(aColumn);

			//17
			aColumn = new DGridColumn(DGridColumnType.TextBox, ProductionGrid);
			aColumn.DataType = DGridDataType.Decimal;
			aColumn.Header = "Amount";
			aColumn.Footer = "";
			aColumn.ToolTip = "Source : Production";
			aColumn.FieldName = "PAMOUNT";
			aColumn.FormatString = Settings.Global.NumberFormat;
			aColumn.CoerceDecimal = Utility.CoerceDecimal;
			aColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
			ProductionGrid.Columns.Add(aColumn);

			// Hidden primary key column; New_Click passes the new order's ID to RepositionNew, and
			// the other handlers read the current row's value from this field.
			aColumn = new DGridColumn(DGridColumnType.TextBox, ProductionGrid);
			aColumn.DataType = DGridDataType.Integer;
			aColumn.Header = "ID";
			aColumn.Footer = "";
			aColumn.FieldName = "ID";
			aColumn.IsPrimaryKey = true;
			aColumn.Hidden = true;
			aColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
			ProductionGrid.Columns.Add(aColumn);

			// Rows come from ONEX.PRODUCTION and are narrowed by the FILTER clause that SetFilter
			// adds right after Start.
			ProductionGrid.BrowseData = new SQLBrowse(ProductionGrid, ConnectionString.Database, "ONEX.PRODUCTION", null, null);

			ProductionGrid.Start();
			SetFilter();
		}

		public void SetFilter()
        {
			// A reversed period is corrected by moving To onto From, so a From of the 10th with a
			// To of the 5th becomes a single day, the 10th.
			if (From.Date.Value > To.Date.Value)
            {
				AlertBox.MessageBoxEx("Invalid period !", "Date", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				To.Date = From.Date;
			}

			// Both ends are inclusive and compared as date-only strings; only the current
			// Settings.Location is shown.
			string aFilter = "LOCATION = " + Settings.Location.ToString() + " AND STARTED >= '" + From.Date.Value.GetJustDateSQL() + "' AND STARTED <= '" + To.Date.Value.GetJustDateSQL() + "'";
			
			// Completed is tri-state: null adds no ENDED condition, checked keeps finished orders
			// (ENDED IS NOT NULL) and unchecked keeps open ones.
			if (Completed.IsChecked.HasValue)
            {
				aFilter = aFilter + " AND ENDED IS " + ((Completed.IsChecked.Value) ? ("NOT NULL") : ("NULL"));
			}

			// The batch condition is added only under a goods condition; a goods ID of 0 drops
			// both.
			if (Goods.ID > 0)
            {
				aFilter = aFilter + " AND GOODS = " + Goods.ID.ToString();

				if (BatchId > 0)
                {
					aFilter = aFilter + " AND BATCH = " + BatchId.ToString();
				}
			}

			ProductionGrid.AddWhere("FILTER", aFilter);
			ProductionGrid.Reset();

			PushFocus();
		}

		/// <summary>
		/// Started is cleared so that GetBatches setting SelectedIndex does not fire SetFilter
		/// through Batch_Selected; one SetFilter runs afterwards. In report mode the comparison
		/// button needs a goods item, because GetAnalysisSql filters on Goods.ID.
		/// </summary>
		private void Goods_Selected(object sender, RoutedEventArgs e)
        {
			Started = false;
			GetBatches();
			Started = true;
			SetFilter();

			if (IsReport)
            {
				ComButton.IsEnabled = Goods.ID > 0;
			}
		}

		/// <summary>
		/// Each call clears BatchId and the list. The list is enabled only for goods that have
		/// batches; for those it is filled and its first entry selected, which Batch_Selected
		/// treats as no specific batch.
		/// </summary>
		private void GetBatches()
        {
			BatchId = 0;
			Batches.Clear();

			if (this.Goods.ID > 0)
			{
				BatchList.IsEnabled = Goods.IsBatch;

				if (Goods.IsBatch)
				{
					BatchItem.GetBatches(Goods.ID, Batches, true);
					BatchList.SelectedIndex = 0;
				}
			}
		}

		/// <summary>
		/// Index 0 and -1 both leave BatchId at 0, so the filter covers all batches; index 2 takes
		/// Batches[2].ID.
		/// </summary>
		private void Batch_Selected(object sender, SelectionChangedEventArgs e)
        {
			if (Started)
			{
				if (this.Goods.ID > 0)
				{
					BatchId = 0;

					if (Batches.Count > 0)
					{
						if (BatchList.SelectedIndex > 0)
						{
							BatchId = Batches[BatchList.SelectedIndex].ID;
						}
					}

					SetFilter();
				}
			}
		}

		private void Radio_Checked(object sender, RoutedEventArgs e)
        {
			if (Started)
			{
				SetFilter();
			}
		}

		/// <summary>
		/// Gives keyboard focus back to the grid after each dialog or filter change.
		/// </summary>
		private void PushFocus()
        {
			ProductionGrid.Focus();
		}

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
			this.Close();
        }

        #endregion

        #region Buttons

        // EVENTS

        private void New_Click(object sender, RoutedEventArgs e)
		{
			// The goods in the filter (0 when none) is handed to the dialog. Done reports a save,
			// and ID then carries the new order's ID, which RepositionNew uses to move to that
			// row.
			if (this.IsValid())
			{
				try
				{
					IOParams aParam = new IOParams();

					aParam.Goods = this.Goods.ID;

					NewEditProduction Type1
						= new NewEditProduction();
					Type1.Params = aParam;
					Type1.Owner = this;

					Type1.ShowDialog();

					if (aParam.Done)
					{
						LastID = aParam.ID;
						ProductionGrid.RepositionNew(aParam.ID.ToString());
					}
				}

				catch (Exception X)
				{
					ExceptionMessage.ShowError(X, Title);
				}
			}

			PushFocus();
		}

		/// <summary>
		/// A missing ID throws DataReadError, which the catch below shows; the grid is refreshed
		/// only when the dialog reports Done.
		/// </summary>
		private void Edit_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid())
			{
				if (ProductionGrid.HasRows())
				{
					try
					{
						IOParams aParam = new IOParams();

						FieldValue aValue = ProductionGrid.GetCurrentFieldValue("ID");

						if (aValue.Present)
						{
							aParam.ID = (int)aValue.Value;
						}

						else
						{
							throw new DorlenoException(ErrorStrings.DataReadError);
						}

						NewEditProduction Type1
							= new NewEditProduction();
						Type1.Params = aParam;
						Type1.Owner = this;

						Type1.ShowDialog();

						if (aParam.Done)
						{
							ProductionGrid.RepositionRefresh();
						}
					}

					catch (Exception X)
					{
						ExceptionMessage.ShowError(X, Title);
					}
				}
			}

			PushFocus();
		}

		/// <summary>
		/// Needs both ID and NAME from the current row; if either is absent nothing happens and no
		/// message is shown.
		/// </summary>
		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid())
			{
				if (ProductionGrid.HasRows())
				{
					FieldValue aField;
					string aName = "";
					int aID = 0;
					bool aPresent = true;

					aField = ProductionGrid.GetCurrentFieldValue("ID");

					if (aField.Present)
					{
						aID = (int)aField.Value;
					}

					else
					{
						aPresent = false;
					}

					aField = ProductionGrid.GetCurrentFieldValue("NAME");

					if (aField.Present)
					{
						aName = (string)aField.Value;
					}

					else
					{
						aPresent = false;
					}

					if (aPresent)
					{
						MessageBoxResult aResult
							= AlertBox.MessageBoxEx(aName + "\n\nThis Production Order might have been used in transactions.\nPlease delete it\nonly when it is no longer needed in any manner.\n\nDelete it anyway ?",
							Title, MessageBoxButton.YesNo, MessageBoxImage.Question);

						if (aResult == MessageBoxResult.Yes)
						{
							// Starts as null so the finally block has a defined value to pass when
							// GetConnection throws.
							Microsoft.Data.SqlClient.SqlConnection aConnection = null;
							ErrorReturnResult anOutput = ErrorReturnResult.NoError;

							try
							{
								aConnection = ConnectionString.GetConnection();

								SqlCommand aCommand = new SqlCommand("EXEC ONEX.DELETEPRODUCTION"
									+ " @OPERATOR, @SESSION, @ID; ", aConnection);

								// A CommandTimeout of 0 means the command waits with no time
								// limit.
								aCommand.CommandTimeout = 0;
								aCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
								aCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
								aCommand.Parameters.AddWithValue("@ID", aID);

								aCommand.ExecuteNonQuery();
							}

							catch (Exception X)
							{
								anOutput = ExceptionMessage.ShowError(X, "Delete Production Order");
							}

							finally
							{
								ConnectionString.CloseConnection(aConnection);
							}

							// anOutput changes only in the catch, so the grid drops the row only
							// when the delete command did not throw.
							if (anOutput == ErrorReturnResult.NoError)
							{
								ProductionGrid.RepositionDelete();
							}
						}
					}
				}
			}

			PushFocus();
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Edit mode opens the GetProperty dialog; report mode reads the properties with
		/// ReadProperties. Both use the same "J" code and the current order's ID.
		/// </summary>
		private void Properties_Click(object sender, RoutedEventArgs e)
		{
			if (!IsReport)
			{
				Properties_Get();
			}

			else
			{
				Properties_Display();
			}
		}

		private void Properties_Get()
		{
			if (this.IsValid())
			{
				if (ProductionGrid.HasRows())
				{
					try
					{
						int i = 0;
						string aName = "";
						FieldValue aValue;

						aValue = ProductionGrid.GetCurrentFieldValue("ID");

						if (aValue.Present)
						{
							i = (int)aValue.Value;
						}

						else
						{
							throw new DorlenoException(ErrorStrings.DataReadError);
						}

						aValue = ProductionGrid.GetCurrentFieldValue("NAME");

						if (aValue.Present)
						{
							aName = (string)aValue.Value;
						}

						else
						{
							throw new DorlenoException(ErrorStrings.DataReadError);
						}

						PropertyParams xParams
							= new PropertyParams(aName, "J", i, 0, 0);

						GetProperty Porp
							= new GetProperty();
						Porp.IOParams = xParams;
						Porp.Owner = this;

						Porp.ShowDialog();
					}

					catch (Exception X)
					{
						ExceptionMessage.ShowError(X, Title);
					}
				}
			}

			PushFocus();
		}

		private void Properties_Display()
		{
			if (this.IsValid())
            {
				if (ProductionGrid.HasRows())
				{
					try
					{
						int i = 0;
						string aName = "";
						FieldValue aValue;

						aValue = ProductionGrid.GetCurrentFieldValue("ID");

						if (aValue.Present)
						{
							i = (int)aValue.Value;
						}

						else
						{
							throw new DorlenoException(ErrorStrings.DataReadError);
						}

						aValue = ProductionGrid.GetCurrentFieldValue("NAME");

						if (aValue.Present)
						{
							aName = (string)aValue.Value;
						}

						else
						{
							throw new DorlenoException(ErrorStrings.DataReadError);
						}

						PropertyParams B = new PropertyParams("J", i);
						B.Name = aName;
						B.ReadProperties();
					}

					catch (Exception X)
					{
						ExceptionMessage.ShowError(X, "Error");
					}
				}
			}

			PushFocus();
		}

		/// <summary>
		/// The task from GetReportAsync is not awaited: it runs to its first await, then control
		/// returns and PushFocus runs while the wait overlay is up. GetReportAsync catches its own
		/// errors, so the catch here covers only the ID read.
		/// </summary>
		private void Report_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid())
            {
				if (ProductionGrid.HasRows())
                {
					try
					{
						int a = 0;
						FieldValue aValue;

						aValue = ProductionGrid.GetCurrentFieldValue("ID");

						if (aValue.Present)
						{
							a = (int)aValue.Value;
						}

						else
						{
							throw new DorlenoException(ErrorStrings.DataReadError);
						}

						GetReportAsync(a);
					}

					catch (Exception X)
                    {
						ExceptionMessage.ShowError(X, Title);
					}
				}
			}

			PushFocus();
		}

		/// <summary>
		/// Disables the whole window until StopWait; each async path calls StopWait in a finally
		/// block so the window is re-enabled after a failure.
		/// </summary>
		public void StartWait()
		{
			Wait.Visibility = Visibility.Visible;
			Wait.StartWait();
			Message.Visibility = Visibility.Visible;
			this.IsEnabled = false;
		}

		public void StopWait()
		{
			Wait.StopWait();
			Wait.Visibility = Visibility.Hidden;
			Message.Visibility = Visibility.Hidden;
			this.IsEnabled = true;
		}

		#endregion

		#region Production Report

		/// <summary>
		/// Per-machine totals for ended usage of one order. STOP minus START is in minutes, and
		/// OVERHEAD is MHR times minutes over 60: an MHR of 120 for 90 minutes gives 180. The 1.0
		/// factor forces decimal division so 90/60 gives 1.5, not 1.
		/// </summary>
		public string GetOverHeadSql(int Production)
        {
			string aSql = "SELECT O.MACHINE, M.NAME, O.MINUTES, O.OVERHEAD FROM "
				+ "(SELECT MACHINE, SUM(STOP - START) AS MINUTES, SUM(MHR * ((1.0 * (STOP - START)) / 60.0)) AS OVERHEAD"
				+ " FROM ONEX.MACHINEUSAGE WHERE ENDED IS NOT NULL AND PRODUCTION = " + Production.ToString() + " GROUP BY MACHINE) "
				+ "AS O INNER JOIN ONEX.MACHINE AS M ON O.MACHINE = M.ID ORDER BY M.NAME;";

			return aSql;
		}

		/// <summary>
		/// Inventory lines of transactions of type 'R' with BALANCE 'Y', linked through BOM to the
		/// order, with document 10 or 11. QUANTITY is divided by CONVERSION when that is positive,
		/// so 500 with a conversion of 1000 gives 0.5. RATE, AMOUNT, INWARDS and OUTWARDS are all
		/// selected from COSTRATE.
		/// </summary>
		public string GetIssueSql(int Production)
        {
			string aSql = "SELECT T.ID AS TRANS, T.DOCUMENT, T.DATE, D.DTYPE, T.NUMBER, I.GOODS, I.BATCH, IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY) AS QUANTITY,"
					+ " I.COSTRATE AS RATE, I.COSTRATE AS AMOUNT, G.NAME AS GNAME, B.NAME AS BNAME, U.UNIT AS UNIT, I.COSTRATE AS INWARDS, I.COSTRATE AS OUTWARDS "
					+ "FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID "
					+ "INNER JOIN ONEX.GOODS AS G ON IV.GOODS = G.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID "
					+ "INNER JOIN ONEX.BATCH AS B ON IV.BATCH = B.ID WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.BOM = " + Production.ToString() + " AND"
					+ " (T.DOCUMENT = 10 OR T.DOCUMENT = 11) ORDER BY T.TRANSORT;";

			return aSql;
		}

		public string GetProductionSql(int Production)
        {
			string aSql = "SELECT *, ONEX.GETGOODSNAME(GOODS) AS GNAME, ONEX.GETBATCHNAME(BATCH) AS BNAME, ONEX.GETGOODSUNITNAME(GOODS, 'N') AS UNIT"
					+ " FROM ONEX.PRODLINES WHERE PRODUCTION = " + Production.ToString() + ";";

			return aSql;
		}

		/// <summary>
		/// The single order row, with RATE guarded against a zero QUANTITY just as in the grid.
		/// </summary>
		public string GetOrderSql(int Production)
        {
			string aSql = "SELECT *, ONEX.GETGOODSNAME(GOODS) AS GNAME, ONEX.GETBATCHNAME(BATCH) AS BNAME, ONEX.GETGOODSUNITNAME(GOODS, 'N') AS UNIT," 
				+ " IIF(QUANTITY > 0, AMOUNT / QUANTITY, 0) AS RATE FROM ONEX.PRODUCTION WHERE ID = " + Production.ToString() + ";";

			return aSql;
		}

		/// <summary>
		/// Ended usage rows with machine name, foreman name ('' when the LEFT JOIN finds no
		/// foreman), minutes and cost. ID here is the machine's ID, which GetDataAsync matches
		/// against ActTimes.ID.
		/// </summary>
		public string GetActivitySql(int Production)
        {
			string aSql = "SELECT M.ID, M.NAME AS MACHINE, IIF(F.NAME IS NOT NULL, F.NAME, '') AS FOREMAN, U.START, U.STOP, U.STOP - U.START AS MINUTES, U.MHR,"
				+ " U.MHR * ((1.0 * (U.STOP - U.START) / 60.0)) AS AMOUNT, U.IQUANTITY, U.QUANTITY"
				+ " FROM ONEX.MACHINEUSAGE AS U INNER JOIN ONEX.MACHINE AS M ON U.MACHINE = M.ID"
				+ " LEFT OUTER JOIN ONEX.FOREMAN AS F ON U.FOREMAN = F.ID WHERE U.ENDED IS NOT NULL AND U.PRODUCTION = " + Production.ToString() + ";";

			return aSql;
		}

		/// <summary>
		/// Loads the data for one order in sequence over one connection: the order row, production
		/// lines, planned machines, issues, overhead, raw usage and activities. It then shows
		/// PrOrReport. Returns false if loading or the dialog throws, and refreshes the grid in
		/// every case.
		/// </summary>
		public async Task<bool> GetReportAsync(int Production)
        {
			bool Result = false;
			DataTable PT = null;
			DataTable MT = null;
			DataTable IT = null;
			DataTable HT = null;
			ObservableCollection<MachineUse> Usage = new ObservableCollection<MachineUse>();
			StartWait();
			Microsoft.Data.SqlClient.SqlConnection Connection = null;

			try
            {
				Connection = await ConnectionString.GetConnectionAsync();
				SqlCommand Command = new SqlCommand(GetOrderSql(Production), Connection);

				Command.CommandTimeout = 0;
				SqlDataAdapter Adapter = new SqlDataAdapter(Command);
				ProductionOrder = await Adapter.GetTable();

				Command.CommandText = GetProductionSql(Production);
				Adapter = new SqlDataAdapter(Command);
				PT = await Adapter.GetTable();

				// Planned machine cost ACOST is MHR times MINUTES over 60.0: 45 minutes at an MHR
				// of 80 gives 60.
				Command.CommandText = "SELECT PM.*, M.NAME AS MNAME, (M.MHR * (PM.MINUTES / 60.0)) AS ACOST FROM ONEX.PRODUCTIONMACHINE AS PM"
						+ " INNER JOIN ONEX.MACHINE AS M ON PM.MACHINE = M.ID WHERE PM.PRODUCTION = " + Production.ToString();
				Adapter = new SqlDataAdapter(Command);
				MT = await Adapter.GetTable();

				Command.CommandText = GetIssueSql(Production);
				Adapter = new SqlDataAdapter(Command);
				IT = await Adapter.GetTable();

				Command.CommandText = GetOverHeadSql(Production);
				Adapter = new SqlDataAdapter(Command);
				HT = await Adapter.GetTable();

				Command.CommandText = "SELECT *, ONEX.GETMACHINENAME(MACHINE) AS MNAME, ONEX.GETFOREMANNAME(FOREMAN) AS FNAME"
					+ " FROM ONEX.MACHINEUSAGE WHERE PRODUCTION = " + Production.ToString() + " ORDER BY MACHINE, START;";
				Adapter = new SqlDataAdapter(Command);
				DataTable UT = await Adapter.GetTable();

				// The first entry holds column captions, not data; the usage rows follow it in
				// MACHINE, START order.
				Usage.Add(new MachineUse()
				{
					Machine = "Machine",
					Foreman = "Foreman",
					Start = "Start",
					Stop = "Stop",
					Duration = "Minutes"
				});

				// Unlike GetActivitySql, this query also includes unfinished usage. START and STOP
				// are integer moments turned into dates by MomentToDate. A STOP of 0 gives a blank
				// stop time and a duration of "0"; START 1000 and STOP 1075 give "75".
				foreach (DataRow aRow in UT.Rows)
				{
					MachineUse M = new MachineUse()
					{
						Id = (int)aRow["ID"],
						Machine = (string)aRow["MNAME"],
						Foreman = (string)aRow["FNAME"],
						Start = (DateExtension.MomentToDate((int)aRow["START"])).ToString(Settings.Global.DateTimeFormatString),
						Stop = ((int)aRow["STOP"] > 0) ? ((DateExtension.MomentToDate((int)aRow["STOP"])).ToString(Settings.Global.DateTimeFormatString)) : (""),
						IQuantity = (decimal)aRow["IQUANTITY"],
						Quantity = (decimal)aRow["QUANTITY"],
						Duration = ((int)aRow["STOP"] > 0) ? ((int)aRow["STOP"] - (int)aRow["START"]).ToString() : ("0"),
					};

					Usage.Add(M);
				}

				Command.Parameters.Clear();
				Command.CommandText = GetActivitySql(Production);
				Adapter = new SqlDataAdapter(Command);
				Activities = await Adapter.GetTable();

				DataColumn aColumn;

				aColumn = new DataColumn("STIME", typeof(DateTime));
				Activities.Columns.Add(aColumn);

				aColumn = new DataColumn("ETIME", typeof(DateTime));
				Activities.Columns.Add(aColumn);

				// Only ended rows come from GetActivitySql, so STOP holds a real moment for each
				// row converted here.
				foreach (DataRow aRow in Activities.Rows)
				{
					aRow["STIME"] = DateExtension.MomentToDate((int)aRow["START"]);
					aRow["ETIME"] = DateExtension.MomentToDate((int)aRow["STOP"]);
				}

				Result = true;
			}

			catch (Exception X)
            {
				Result = false;
				this.Invalidate();
				ExceptionMessage.ShowError(X, Title);
			}

			finally
			{
				ConnectionString.CloseConnection(Connection);
				StopWait();
			}

			// The dialog opens only after the connection is closed and the wait overlay is
			// cleared, so the window is enabled again behind it.
			if (Result)
			{
				try
				{
					PrOrReport I = new PrOrReport();
					I.Production = ProductionOrder;
					I.BOM = PT;
					I.Issue = IT;
					I.Machines = MT;
					I.OverHead = HT;
					I.Usage = Usage;
					I.Activities = Activities;
					I.Owner = this;

					I.ShowDialog();
				}

				catch (Exception X)
                {
					Result = false;
					this.Invalidate();
					ExceptionMessage.ShowError(X, Title);
				}
			}

			ProductionGrid.RepositionRefresh();
			PushFocus();
			return Result;
		}

		/// <summary>
		/// Builds one batch of SQL run as a single command. #PRO keeps the 24 most recently started
		/// orders for the selected goods (and batch, if set) at this location that have ended and
		/// have CALCULATED 'Y'. #INV gathers their document 10 and 11 inventory lines, and AMOUNT
		/// is then recomputed as QUANTITY times RATE. #SUM nets each order and goods pair, counting
		/// document 11 as positive and others as negative: 10 units on 11 and 3 on 10 give 7.
		/// </summary>
		public string GetAnalysisSql()
        {
			// In #SUM the row for the produced goods itself is overwritten with the order's
			// PQUANTITY and PAMOUNT. #RESULT divides each quantity and amount by PQUANTITY, and
			// then sets the produced goods row to UQTY 1 and UAMT equal to PAMOUNT over PQUANTITY.
			// The final select adds the order name, dates, DAYS between STARTED and ENDED, and
			// goods name and unit, oldest first.
			string aSql = "SELECT ID INTO #PRO FROM (SELECT TOP(24) ID FROM ONEX.PRODUCTION WHERE GOODS = " + Goods.ID.ToString()
				+ ((BatchId > 0) ? " AND BATCH = " + BatchId.ToString() + " " : " ")
				+ "AND LOCATION = " + Settings.Location.ToString() + " AND ENDED IS NOT NULL AND CALCULATED = 'Y' ORDER BY STARTED DESC) AS P; "
				+ "SELECT BOM, DOCUMENT, GOODS, QUANTITY, RATE, AMOUNT INTO #INV FROM (SELECT T.BOM, T.DOCUMENT, I.GOODS, IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY) AS QUANTITY,"
				+ " I.COSTRATE AS RATE, I.AMOUNT FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID"
				+ " WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.BOM IN (SELECT ID FROM #PRO) AND (T.DOCUMENT = 10 OR T.DOCUMENT = 11)) AS C; "
				+ "UPDATE #INV SET AMOUNT = QUANTITY * RATE; SELECT BOM, GOODS, QUANTITY, AMOUNT INTO #SUM FROM (SELECT BOM, GOODS, SUM(IIF(DOCUMENT = 11, QUANTITY, -1 * QUANTITY)) AS QUANTITY,"
				+ " SUM(IIF(DOCUMENT = 11, AMOUNT, -1 * AMOUNT)) AS AMOUNT FROM #INV GROUP BY BOM, GOODS) AS S; "
				+ "UPDATE #SUM SET QUANTITY = P.PQUANTITY, AMOUNT = P.PAMOUNT FROM #SUM AS S INNER JOIN ONEX.PRODUCTION AS P ON S.BOM = P.ID AND S.GOODS = P.GOODS; "
				+ "SELECT S.BOM, S.GOODS, S.QUANTITY, S.AMOUNT, (S.QUANTITY / P.PQUANTITY) AS UQTY, (S.AMOUNT / P.PQUANTITY) AS UAMT INTO #RESULT "
				+ "FROM #SUM AS S INNER JOIN ONEX.PRODUCTION AS P ON S.BOM = P.ID; UPDATE #RESULT SET UQTY = 1, UAMT = (P.PAMOUNT / P.PQUANTITY) FROM #RESULT AS R INNER JOIN ONEX.PRODUCTION AS P"
				+ " ON R.BOM = P.ID AND R.GOODS = P.GOODS; "
				+ "SELECT R.BOM, R.GOODS, R.QUANTITY, R.AMOUNT, R.UQTY, R.UAMT, P.NAME, P.SHORTNAME, P.STARTED, P.ENDED, DATEDIFF(DAY, P.STARTED, P.ENDED) AS DAYS, G.NAME AS GOODSNAME, U.UNIT AS UNIT" 
				+ " FROM #RESULT AS R INNER JOIN ONEX.PRODUCTION AS P ON R.BOM = P.ID INNER JOIN ONEX.GOODS AS G ON R.GOODS = G.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID ORDER BY P.STARTED ASC;";

			return aSql;
		}

		/// <summary>
		/// The task is not awaited; GetAnalysisAsync catches and shows its own errors.
		/// </summary>
		private void Com_Click(object sender, RoutedEventArgs e)
		{
			GetAnalysisAsync();
		}

		/// <summary>
		/// Shows ProdComp only when the query returns at least one row. An empty result returns
		/// true with no dialog and no message.
		/// </summary>
		public async Task<bool> GetAnalysisAsync()
		{
			bool Result = false;
			DataTable AT = null;
			StartWait();
			Microsoft.Data.SqlClient.SqlConnection Connection = null;

			try
			{
				Connection = await ConnectionString.GetConnectionAsync();
				SqlCommand Command = new SqlCommand(GetAnalysisSql(), Connection);

				Command.CommandTimeout = 0;
				SqlDataAdapter Adapter = new SqlDataAdapter(Command);
				AT = await Adapter.GetTable();

				Result = true;
			}

			catch (Exception X)
            {
				Result = false;
				this.Invalidate();
				ExceptionMessage.ShowError(X, Title);
			}

			finally
			{
				ConnectionString.CloseConnection(Connection);
				StopWait();
			}

			// AT stays null when loading fails, so the Result test must come first for the && to
			// skip reading Rows.
			if (Result && AT.Rows.Count > 0)
			{
				try
                {
					ProdComp B = new ProdComp();
					B.Result = AT;
					B.Goods = this.Goods.ID;
					B.GoodsName.Text = this.Goods.EntityName;
					B.Owner = this;

					B.ShowDialog();
				}

				catch (Exception X)
                {
					Result = false;
					this.Invalidate();
					ExceptionMessage.ShowError(X, Title);
				}
			}

			ProductionGrid.RepositionRefresh();
			PushFocus();
			return Result;
		}

		#endregion

		#region Transactions Report

		/// <summary>
		/// With no rows in the grid, InvStatus still opens with a Production of 0 and an empty
		/// order name. With a row, the order must be approved ("Y"), or the message below is shown
		/// instead.
		/// </summary>
		private void Status_Click(object sender, RoutedEventArgs e)
        {
			if (this.IsValid())
			{
				try
				{
					int aProduction = 0;
					string aProductionName = "";

					if (ProductionGrid.HasRows())
					{
						FieldValue aValue;

						aValue = ProductionGrid.GetCurrentFieldValue("ID");

						if (aValue.Present)
						{
							aProduction = (int)aValue.Value;
						}

						else
						{
							throw new DorlenoException(ErrorStrings.DataReadError);
						}

						aValue = ProductionGrid.GetCurrentFieldValue("NAME");

						if (aValue.Present)
						{
							aProductionName = (string)aValue.Value;
						}

						else
						{
							throw new DorlenoException(ErrorStrings.DataReadError);
						}

						aValue = ProductionGrid.GetCurrentFieldValue("APPROVED");

						if (aValue.Present)
						{
							if ((string)aValue.Value != "Y")
							{
								throw new DorlenoException("Selected\nProduction Order is not yet approved !");
							}
						}

						else
						{
							throw new DorlenoException(ErrorStrings.DataReadError);
						}
					}

					InvStatus I = new InvStatus();
					I.Production = aProduction;
					I.Order.Text = aProductionName;
					I.Owner = this;
					I.ShowDialog();
				}

				catch (Exception X)
				{
					ExceptionMessage.ShowError(X, "Error");
				}
			}

			PushFocus();
		}

		#endregion

		/// <summary>
		/// The grid is refreshed even when no row exists or the dialog did not open.
		/// </summary>
		private void Plan_Click(object sender, RoutedEventArgs e)
        {
			if (this.IsValid())
            {
				if (ProductionGrid.HasRows())
                {
					try
					{
						int a = 0;
						FieldValue aValue;

						aValue = ProductionGrid.GetCurrentFieldValue("ID");

						if (aValue.Present)
						{
							a = (int)aValue.Value;
						}

						else
						{
							throw new DorlenoException(ErrorStrings.DataReadError);
						}

						Planning P = new Planning();
						P.Production = a;
						P.Owner = this;

						P.ShowDialog();
					}

					catch (Exception X)
					{
						ExceptionMessage.ShowError(X, Title);
					}
				}
			}

			ProductionGrid.RepositionRefresh();
			PushFocus();
		}

		private void Completed_Click(object sender, RoutedEventArgs e)
		{
			if (Started)
			{
				SetFilter();
			}
		}

		private void Date_Changed(object sender, RoutedEventArgs e)
        {
			if (Started)
			{
				SetFilter();
			}
		}

		/// <summary>
		/// Loads the current order, copies its BoM's machine list into ActTimes with MINUTES at 0,
		/// and loads the ended activities. It then adds their minutes onto the matching machine. On
		/// success it fills the caption, disables MainGrid, resets POSGrid and shows StatusBorder;
		/// Act_Close reverses the last two steps.
		/// </summary>
		public async Task<bool> GetDataAsync()
        {
			bool Result = false;
			int ProId = 0;
			Microsoft.Data.SqlClient.SqlConnection Connection = null;

			try
			{
				StartWait();
				FieldValue aValue;

				aValue = ProductionGrid.GetCurrentFieldValue("ID");

				if (aValue.Present)
				{
					ProId = (int)aValue.Value;
				}

				else
				{
					throw new DorlenoException(ErrorStrings.DataReadError);
				}

				Connection = ConnectionString.GetConnection();
				string aSql = "SELECT *, ONEX.GETGOODSNAME(GOODS) AS GNAME, IIF(BATCH > 0, ONEX.GETBATCHNAME(BATCH), '') AS BNAME FROM ONEX.PRODUCTION WHERE ID = " + ProId.ToString();
				SqlCommand Command = new SqlCommand(aSql, Connection);
				Command.CommandTimeout = 0;

				SqlDataAdapter Adapter = new SqlDataAdapter(Command);
				ProductionOrder = await Adapter.GetTable();

				// Exactly one row is required; zero rows, as for an order deleted since the grid
				// loaded, raises the "Could not read Production Order" message.
				if (ProductionOrder.Rows.Count == 1)
				{
					int aBOM = (int)ProductionOrder.Rows[0]["PRODBOM"];

					// A PRODBOM of 0 or less means no BoM to list machines from.
					if (aBOM > 0)
                    {
						// MINUTES is selected as 0 so the loop below adds onto a zero total for
						// each machine.
						aSql = "SELECT M.ID, B.SEQUENCE, M.NAME, 0 AS MINUTES FROM ONEX.BOMMACHINE AS B INNER JOIN ONEX.MACHINE AS M ON B.MACHINE = M.ID WHERE B.PRODBOM = " + aBOM.ToString() + " ORDER BY B.SEQUENCE;";
						Command.CommandText = aSql;
						Adapter = new SqlDataAdapter(Command);
						DataTable TT = await Adapter.GetTable();
						Utility.CopyTable(TT, this.ActTimes);

						aSql = GetActivitySql(ProId);
						Command.CommandText = aSql;
						Adapter = new SqlDataAdapter(Command);
						this.Activities = await Adapter.GetTable();

						DataColumn aColumn;

						aColumn = new DataColumn("STIME", typeof(DateTime));
						Activities.Columns.Add(aColumn);

						aColumn = new DataColumn("ETIME", typeof(DateTime));
						Activities.Columns.Add(aColumn);

						foreach (DataRow aRow in Activities.Rows)
						{
							aRow["STIME"] = DateExtension.MomentToDate((int)aRow["START"]);
							aRow["ETIME"] = DateExtension.MomentToDate((int)aRow["STOP"]);
						}

						// Adds each usage row's minutes to the BoM machine row with the same ID,
						// stopping at the first match. Usage on a machine that is not in the BoM
						// is dropped. CopyTable clears ActTimes first, so a second run starts from
						// fresh totals.
						foreach (DataRow aRow in Activities.Rows)
						{
							foreach (DataRow xRow in ActTimes.Rows)
							{
								if ((int)aRow["ID"] == (int)xRow["ID"])
								{
									// Two usage rows on machine 7 of 30 and 45 minutes leave the
									// ActTimes row with ID 7 at 75.
									xRow["MINUTES"] = (int)xRow["MINUTES"] + (int)aRow["MINUTES"];
									break;
								}
							}
						}

						Result = true;
					}

					else
					{
						throw new DorlenoException("Could not read BoM !");
					}
				}

				else
				{
					throw new DorlenoException("Could not read Production Order !");
				}
			}

			catch (Exception X)
			{
                Result = false;
				this.Invalidate();
				ExceptionMessage.ShowError(X, Title);
			}

			finally
			{
				ConnectionString.CloseConnection(Connection);
				StopWait();
			}

			if (Result)
            {
				// BNAME is '' when BATCH is 0 (from the IIF in the query), which drops the batch
				// line; the Completed line appears only when ENDED is not DBNull.
				ACaption.Text = "Production Order : " + (string)ProductionOrder.Rows[0]["NAME"]
					+ "\nItem : " + (string)ProductionOrder.Rows[0]["GNAME"]
					+ ((!string.IsNullOrEmpty((string)ProductionOrder.Rows[0]["BNAME"])) ? ("\n" + Settings.BatchCaption + " : " + (string)ProductionOrder.Rows[0]["BNAME"]) : (""))
					+ "\nApproved : " + (((string)ProductionOrder.Rows[0]["APPROVED"] == "Y") ? ("Yes") : ("No"))
					+ "\nStarted : " + ((DateTime)ProductionOrder.Rows[0]["STARTED"]).ToString(Settings.Global.DateFormatString)
					+ ((ProductionOrder.Rows[0]["ENDED"] != DBNull.Value) ? ("\nCompleted : " + ((DateTime)ProductionOrder.Rows[0]["ENDED"]).ToString(Settings.Global.DateFormatString)) : (""))
					+ "\nProcessed : " + (((string)ProductionOrder.Rows[0]["CALCULATED"] == "Y") ? ("Yes") : ("No"));

				MainGrid.IsEnabled = false;
				// Redisplays POSGrid from ActTimes, which now holds the totals for this order.
				POSGrid.Reset();
				this.StatusBorder.Visibility = Visibility.Visible;
            }

			return Result;
		}

		/// <summary>
		/// Relies on ProductionOrder and Activities from the last GetDataAsync; if none were
		/// loaded, reading row 0 throws and the catch shows the error.
		/// </summary>
		private void Act_Trans_Click(object sender, RoutedEventArgs e)
        {
			try
            {
				PrOrAct R = new PrOrAct();
				R.Production.Text = "Production Order : " + (string)ProductionOrder.Rows[0]["NAME"] + "  [ " + (string)ProductionOrder.Rows[0]["GNAME"] + " ]";
				R.T = Activities;
				R.Owner = this;
				R.ShowDialog();
			}

			catch (Exception X)
            {
				ExceptionMessage.ShowError(X, "Error");
			}

			PushFocus();
		}

		/// <summary>
		/// GetDataAsync handles its own errors, so nothing escapes this async void handler from
		/// that call.
		/// </summary>
		private async void Act_Click(object sender, RoutedEventArgs e)
		{
			await GetDataAsync();
		}

		private void Act_Close(object sender, RoutedEventArgs e)
		{
			StatusBorder.Visibility = Visibility.Hidden;
			MainGrid.IsEnabled = true;
		}

		/// <summary>
		/// POSGrid shows the in-memory ActTimes through BrowseTable rather than an SQL source, so
		/// BuildTable must run first.
		/// </summary>
		public void StartStatusGrid()
		{
			DGridColumn aColumn;

			//2
			aColumn = new DGridColumn(DGridColumnType.TextBox, POSGrid);
			aColumn.DataType = DGridDataType.String;
			aColumn.Header = "#";
			aColumn.Footer = "";
			aColumn.FieldName = "SEQUENCE";
			POSGrid.Columns.Add(aColumn);

			//3
			aColumn = new DGridColumn(DGridColumnType.TextBox, POSGrid);
			aColumn.DataType = DGridDataType.String;
			aColumn.Header = "Activity";
			aColumn.Footer = "";
			aColumn.FieldName = "NAME";
			aColumn.FillGrid = true;
			POSGrid.Columns.Add(aColumn);

			//4
			aColumn = new DGridColumn(DGridColumnType.TextBox, POSGrid);
            aColumn.DataType = DGridDataType.Integer;
            aColumn.Header = "Minutes";
			aColumn.ToolTip = "";
			aColumn.FieldName = "MINUTES";
			aColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
			POSGrid.Columns.Add(aColumn);

			POSGrid.BrowseData = new BrowseTable(POSGrid, ActTimes);
			POSGrid.Start();
		}

		#endregion
	}
}

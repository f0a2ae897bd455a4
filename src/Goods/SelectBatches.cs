/*
 * Lets the user pick a goods item and enter quantities for its batches at Settings.Location,
 * leaving the result in the public table T. GetBatchesAsync loads the item's unit names and every
 * batch into B. AddRows then copies the batches that pass the Expired and Negative filters into T,
 * which backs MBSGrid. ProcessKey sets the decimal places of the quantity editor, and ProcessData
 * turns the entered display quantity into a base QUANTITY, storing it in both T and B so it
 * survives refiltering. GridAfterPaint totals the entries in the footer, and Select_Click clears
 * IsCancelled only after confirmation.
 */
#region Using Directives

using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


#endregion

namespace Dorleno.Goods
{
    public partial class SelectBatches : Window
    {
        #region Data Fields

        /// <summary>
        /// Result table the caller reads; rows with QUANTITY &gt; 0 are the chosen batches.
        /// </summary>
        public DataTable T;
        /// <summary>
        /// Every batch from the last query, including filtered ones, holding entered quantities
        /// across AddRows rebuilds; null when no item is chosen or the load failed.
        /// </summary>
        DataTable B;

        #endregion

        #region Public Parameters

        /// <summary>
        /// Stays true unless Select_Click is confirmed with Yes.
        /// </summary>
        public bool IsCancelled = true;
        public bool IsExpired;
        public bool IsNegative;

        #endregion
        #region Constructor

        public SelectBatches()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #endregion

        #region Window Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Expired.IsChecked = IsExpired;
                Negative.IsChecked = IsNegative;
                // BatchSort "N" gives index 0 (name order); any other value gives index 1 (expiry,
                // newest first), which GetBatchesAsync reads.
                SortOrder.SelectedIndex = Settings.BatchSort == "N" ? 0 : 1;
                // T must exist before StartGrid, because the BrowseTable binds to it.
                BuildTable();
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // Gates GridAfterPaint and CheckBox_Checked; set even when setup failed.
            Started = true;
            PushFocus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region Methods

        private bool Started;

        public void PushFocus()
        {
            MBSGrid.Focus();
        }

        /// <summary>
        /// Unit and division names of the current item: Unit labels the footer and normal rows, and
        /// Division labels dual rows.
        /// </summary>
        private string Unit = "";
        private string Division = "";

        private void StartWait()
        {
            IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
        }

        private void StopWait()
        {
            IsEnabled = true;
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// QUANTITY is in base units and DQUANTITY is the value shown in the row's unit; CONVERSION
        /// relates them, and DIVISION "Y" marks rows already shown in the division unit.
        /// </summary>
        private void BuildTable()
        {
            T = new DataTable();
            DataColumn C;

            C = new DataColumn("SNO", typeof(System.Int32));
            T.Columns.Add(C);

            C = new DataColumn("GOODS", typeof(System.Int32));
            T.Columns.Add(C);

            C = new DataColumn("BATCH", typeof(System.Int32));
            T.Columns.Add(C);

            C = new DataColumn("NAME", typeof(System.String));
            T.Columns.Add(C);

            C = new DataColumn("EXPIRY", typeof(DateTime));
            T.Columns.Add(C);

            C = new DataColumn("CONVERSION", typeof(System.Decimal));
            T.Columns.Add(C);

            C = new DataColumn("STOCK", typeof(System.Decimal));
            T.Columns.Add(C);

			C = new DataColumn("UNIT", typeof(System.String));
			T.Columns.Add(C);

			C = new DataColumn("DIVISION", typeof(System.String));
			T.Columns.Add(C);


			C = new DataColumn("QUANTITY", typeof(System.Decimal));
			T.Columns.Add(C);


			C = new DataColumn("DQUANTITY", typeof(System.Decimal));
			T.Columns.Add(C);
		}

		public void StartGrid()
		{
			DGridColumn GridColumn;

			GridColumn = new DGridColumn(DGridColumnType.TextBox, MBSGrid);
			GridColumn.DataType = DGridDataType.Integer;
			GridColumn.Header = "No.";
			GridColumn.ToolTip = "Serial Number";
			GridColumn.FieldName = "SNO";
			GridColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
			MBSGrid.Columns.Add(GridColumn);

			GridColumn = new DGridColumn(DGridColumnType.TextBox, MBSGrid);
			GridColumn.DataType = DGridDataType.String;
			GridColumn.Header = "Name";
			GridColumn.Footer = "";
			GridColumn.FieldName = "NAME";
			GridColumn.FillGrid = true;
			MBSGrid.Columns.Add(GridColumn);

			GridColumn = new DGridColumn(DGridColumnType.TextBox, MBSGrid);
			GridColumn.DataType = DGridDataType.DateTime;
			GridColumn.Header = "Exp.Date";
			GridColumn.Footer = "";
			GridColumn.FieldName = "EXPIRY";
			GridColumn.FormatString = Settings.Global.DateFormatString;
			MBSGrid.Columns.Add(GridColumn);

			GridColumn = new DGridColumn(DGridColumnType.TextBox, MBSGrid);
			GridColumn.DataType = DGridDataType.Decimal;
			GridColumn.Header = "Stock";
			GridColumn.ToolTip = "Current Stock";
			GridColumn.Footer = "";
			GridColumn.FieldName = "STOCK";
			GridColumn.FormatString = Settings.Global.QuantityFormat;
			GridColumn.CoerceDecimal = Utility.CoerceDecimal;
			GridColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
			MBSGrid.Columns.Add(GridColumn);
			
			GridColumn = new DGridColumn(DGridColumnType.TextBox, MBSGrid);
			GridColumn.DataType = DGridDataType.String;
			GridColumn.Header = "Unit";
			GridColumn.Footer = "";
			GridColumn.FieldName = "UNIT";
			MBSGrid.Columns.Add(GridColumn);

			GridColumn = new DGridColumn(DGridColumnType.TextBox, MBSGrid);
			GridColumn.DataType = DGridDataType.Decimal;
			GridColumn.Header = "Quantity";
			GridColumn.Footer = "";
			GridColumn.FieldName = "DQUANTITY";
			GridColumn.FormatString = Settings.Global.QuantityFormat;
			GridColumn.CoerceDecimal = Utility.CoerceDecimal;
			GridColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
			MBSGrid.Columns.Add(GridColumn);
			
			MBSGrid.BrowseData =  new BrowseTable(MBSGrid, T);
			MBSGrid.ProcessKey = ProcessKey;
			MBSGrid.ProcessData = ProcessData;
			MBSGrid.AfterPaintAction = GridAfterPaint;
			MBSGrid.Start();
		}

		public void GridAfterPaint(DGrid Grid)
		{
			if (Started)
			{
				// Adds QUANTITY / CONVERSION for each positive row, treating a CONVERSION of zero
				// or less as 1; e.g. 2500 at 1000 plus 3 at 0 gives 2.5 + 3 = 5.5, shown in Unit.
				decimal Total = 0;

				foreach(DataRow B in T.Rows)
				{
					if ((decimal)B["QUANTITY"] > 0)
					{
						Total += ((decimal)B["QUANTITY"]) / (((decimal)B["CONVERSION"]) > 0 ? (decimal)B["CONVERSION"] : 1);
					}
				}
				MBSGrid.GetColumn("NAME").Footer = "Total in " + Unit;
				MBSGrid.GetColumn("DQUANTITY").Footer = Total.ToString(Settings.Global.QuantityFormat);
			}
		}
		
		public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;
			DGridColumn Col = Grid.ActiveColumns[Grid.CurrentColumn];
			DataRow Row = Grid.BrowseData.GetRow(Grid.CurrentRow);
			bool EK = DGrid.IsEditKey(Key);
            // Editing keys or Enter on DQUANTITY open a number box whose decimals are 0 for
            // division rows, otherwise floor(log10(CONVERSION)), e.g. 1000 gives 3 and 12 gives 1;
            // a CONVERSION of zero or less keeps 3.
            if (EK || (Key == Key.Enter))
			{
				if (Col.FieldName == "DQUANTITY")
				{
					int D = 3;
					if ((string)Row["DIVISION"] == "Y")
					{
						D = 0;
					}
					else if ((decimal)Row["CONVERSION"] > 0)
					{
						D = (int)Math.Log10(Convert.ToDouble((decimal)Row["CONVERSION"]));
					}
					MBSGrid.SetEditMode(DGridEditBoxType.NumberBox, null, true, D, Key.None);			
				}
			}
			// Enter is always consumed, whatever the column.
			if (Key == Key.Enter)
			{
				Handled = true;
			}
			return Handled;
        }
		
		public bool ProcessData(DGrid Grid, DGridEditBoxType EditType)
        {
            if (Grid.EditColumn.FieldName == "DQUANTITY")
			{
				// The entered amount goes into DQUANTITY; for a non-division row with positive
				// CONVERSION it is scaled to base units, e.g. 1.5 × 1000 = 1500 in QUANTITY, while
				// division rows store it unchanged.
				decimal Qty = Grid.NumberBox.Amount;
				Grid.EditRow["DQUANTITY"] = Qty;
				if (((string)Grid.EditRow["DIVISION"] != "Y") && ((decimal)Grid.EditRow["CONVERSION"] > 0))
				{
					Qty *= (decimal)Grid.EditRow["CONVERSION"];
				}
				Grid.EditRow["QUANTITY"] = Qty;
				
				// Copies the base quantity to the B row whose ID matches BATCH, so AddRows
				// restores it after a filter change.
				foreach(DataRow Row in B.Rows)
				{
					if ((int)Row["ID"] == (int)Grid.EditRow["BATCH"])
					{
						Row["QUANTITY"] = Qty;
						break;
					}
				}
			}

			MBSGrid.RefreshGrid();
			return true;
		}

		private void Goods_Selected(object sender, RoutedEventArgs e)
		{
			GetBatchesAsync();
		}

		public async Task<bool> GetBatchesAsync()
        {
            bool Ret = false;

			// Cleared first, so no item or a failed load ends with an empty grid.
			B = null;
			Unit = "";
			Division = "";
			if (Goods.ID > 0)
			{
				StartWait();
				Microsoft.Data.SqlClient.SqlConnection Connection = null;
				try
				{
					Connection = await ConnectionString.GetConnectionAsync();
					string SQLString = "SELECT U.UNIT, U.DIVISION FROM ONEX.UNIT AS U INNER JOIN ONEX.GOODS AS G ON G.UNIT = U.ID WHERE G.ID = @GOODS";
					Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand(SQLString, Connection);
					Command.Parameters.AddWithValue("@GOODS", Goods.ID);
					DataTable T1 = await AsyncSQL.GetTable(new Microsoft.Data.SqlClient.SqlDataAdapter(Command));
					// Exactly one unit row is required; any other count raises an error, and no
					// batches are loaded.
					if (T1.Rows.Count == 1)
					{
						Unit = (string)T1.Rows[0]["UNIT"];
						Division = (string)T1.Rows[0]["DIVISION"];
					}
					else
					{
						throw (new DorlenoException("Could not read data !"));
					}

					// Reuses the command and its @GOODS parameter. STOCK comes from
					// ONEX.GETGOODSCBAL for this location, CONVERSION - CONVERSION yields a zero
					// starting QUANTITY, and the SortOrder index picks the ordering.
					SQLString = "SELECT BATCH.*, ONEX.GETGOODSCBAL(@GOODS, ID, @LOCATION) AS STOCK, (CONVERSION - CONVERSION) AS QUANTITY FROM ONEX.BATCH WHERE GOODS = @GOODS ORDER BY " + (SortOrder.SelectedIndex == 1 ? "EXPDATE DESC" : "NAME ASC") + ";";
					Command.CommandText = SQLString;
					Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
					DataTable T = await AsyncSQL.GetTable(new Microsoft.Data.SqlClient.SqlDataAdapter(Command));
					B = T;
					Ret = true;
				}
				catch (Exception Ex)
				{
					Ret = false;
					ExceptionMessage.ShowError(Ex, "Batches");
				}
				finally
				{
					// Closes the connection and re-enables the window whether or not a query
					// failed.
					ConnectionString.CloseConnection(Connection);
					StopWait();
				}
			}
			// Runs in every case, so T is rebuilt from whatever B now holds, or cleared when B is
			// null.
			AddRows();
			return Ret;			
		}

		private void AddRows()
        {
			// A null STOCK is written back into B as 0. Unless Expired is checked, batches with no
			// expiry or an expiry on or before today are dropped; unless Negative is checked,
			// stock of zero or less is dropped. SNO numbers only the kept rows from 1.
			T.Rows.Clear();
			int i = 0;
			
			if (B != null)
			{
				DateTime D = DateTime.Now.GetJustDate();
				foreach(DataRow R in B.Rows)
				{
					bool Enter = true;
					if (R["STOCK"] == DBNull.Value)
					{
						R["STOCK"] = 0;
					}
					if (!Expired.IsChecked.Value)
					{
						if ((R["EXPDATE"] == DBNull.Value) || ((DateTime)R["EXPDATE"] <= D))
						{
							Enter = false;
						}
					}
					if (Enter)
					{
						if (!Negative.IsChecked.Value)
						{
							if ((decimal)R["STOCK"] <= 0)
							{
								Enter = false;
							}
						}
					}
					if (Enter)
					{
						DataRow NewRow = T.NewRow();
						NewRow["SNO"] = ++i;
						NewRow["GOODS"] = Goods.ID;
						NewRow["BATCH"] = R["ID"];
						NewRow["NAME"] = R["NAME"];
						NewRow["EXPIRY"] = R["EXPDATE"];
						NewRow["CONVERSION"] = R["CONVERSION"];
						NewRow["STOCK"] = R["STOCK"];
						NewRow["UNIT"] = Unit;
						NewRow["DIVISION"] = "N";
						decimal Qty = (decimal)R["QUANTITY"];
						NewRow["QUANTITY"] = Qty;
						// Dual rows show the division unit with DQUANTITY equal to QUANTITY; other
						// rows show QUANTITY / CONVERSION when CONVERSION is positive, e.g. 1500 /
						// 1000 = 1.5.
						if (Utility.IsDual((decimal)NewRow["CONVERSION"]))
						{
							NewRow["UNIT"] = Division;
							NewRow["DIVISION"] = "Y";
							NewRow["DQUANTITY"] = Qty;
						}
						else
						{
							if ((decimal)NewRow["CONVERSION"] > 0)
							{
								NewRow["DQUANTITY"] = Qty / (decimal)NewRow["CONVERSION"];
							}
							else
							{
								NewRow["DQUANTITY"] = Qty;
							}
						}
						T.Rows.Add(NewRow);
					}
				}
			}
			MBSGrid.Reset();
			MBSGrid.RefreshGrid();
			PushFocus();
		}

        /// <summary>
        /// The Expired and Negative boxes refilter B without querying again; Started skips events
        /// raised during loading.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			if (Started)
			{
				AddRows();
			}
		}

        private void Select_Click(object sender, RoutedEventArgs e)
        {
			// Requires a chosen item and at least one row with QUANTITY > 0 before asking for
			// confirmation.
			if (Goods.ID == 0)
			{
				AlertBox.MessageBoxEx("Please select an item !", Title, MessageBoxButton.OK, MessageBoxImage.Information);
				PushFocus();
				return;
			}

			bool Selected = false;
			foreach(DataRow Row in T.Rows)
			{
				if ((decimal)Row["QUANTITY"] > 0)
				{
					Selected = true;
				}
			}
			if (! Selected)
			{
				AlertBox.MessageBoxEx("Please enter quantity !", Title, MessageBoxButton.OK, MessageBoxImage.Information);
				PushFocus();
				return;
			}
			if (AlertBox.MessageBoxEx("Item : " + Goods.EntityName + "\nAdd selected batches ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				IsCancelled = false;
				Close();
			}
			PushFocus();
		}
        #endregion		
    }
}

/*
 * Shows the batches of one goods item at one location, with opening quantity, opening value and
 * current quantity per batch, in a grid the user can only browse and resort. The opener sets
 * Params; Window_Loaded fills the header from it, builds the columns in StartGrid, filters rows to
 * Params.GoodsId and loads the grid. The balance columns take their SQL from GetOQ, GetOV and
 * GetCQ, which use Params.GoodsId and Params.LocationId and are also handed to the grid as
 * delegates. F2 and the sort combo switch between name and expiry order through SortChanged, which
 * is guarded by Started.
 */
namespace Dorleno.Goods {
	using System;
	using System.Windows.Input;

	/// <summary>
	/// Interaction logic for BatchOCList.xaml
	/// </summary>
	public partial class BatchOCList {
		/// <summary>
		/// Read by Window_Loaded and by the three balance expression builders, so it must be set
		/// before the window loads.
		/// </summary>
		public GoodsOpeningBalance Params;
		/// <summary>
		/// False while Window_Loaded sets the initial sort index, so SortChanged leaves the grid
		/// alone until its columns and filter exist.
		/// </summary>
		public bool Started = false;
		public BatchOCList() {
			InitializeComponent();

			this.SetWindowProperties();
		}
		private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
			this.Goods.Text = Params.Goods;
			this.Unit.Text = Params.Unit;
			LocationName.Text = Params.Location;
			// BatchSort "N" selects name order (index 0); any other value selects expiry order
			// (index 1).
			SortOrder.SelectedIndex = Settings.BatchSort == "N" ? 0 : 1;
			try {
				StartGrid();
				string Where = "GOODS  = " + Params.GoodsId.ToString();
				BatchGrid.AddWhere("GD", Where);
				BatchGrid.Reset();
			}
			catch (Exception err) {
				// The window is invalidated on failure, and Started is still set afterwards.
				this.Invalidate();
				ExceptionMessage.ShowError(err, this.Title);
			}
			Started = true;
			this.PushFocus();
		}

		private void Window_Close(object sender, MouseButtonEventArgs e) {
			Close();
		}

		private void Close_Click(object sender, System.Windows.RoutedEventArgs e) {
			Close();
		}
		public void PushFocus() {
			BatchGrid.Focus();
		}
		public void StartGrid() {
			DGridColumn Col = new(DGridColumnType.TextBox, BatchGrid) {
				DataType = DGridDataType.String,
				Header = "Name",
				Footer = "",
				FieldName = "NAME"
			};
			if (Settings.BatchSort == "N") {
				Col.IsSortColumn = true;
			}
			Col.FillGrid = true;
			BatchGrid.Columns.Add(Col);

			Col = new(DGridColumnType.TextBox, BatchGrid) {
				DataType = DGridDataType.DateTime,
				Header = "Expiry",
				ToolTip = "Date of Expiry",
				Footer = "",
				FieldName = "EXP",
				Function = "EXPDATE AS EXP"
			};
			switch (Settings.Global.DateFormat) {
				case DateFormat.MonthYear:
					Col.FormatString = "MM-yyyy";
					break;
				case DateFormat.YearMonth:
					Col.FormatString = "yyyy-MM";
					break;
				default:
					Col.FormatString = Settings.Country.DateFormat;
					break;
			}
			BatchGrid.Columns.Add(Col);

			Col = new(DGridColumnType.TextBox, BatchGrid) {
				DataType = DGridDataType.DateTime,
				Header = "M. Date",
				ToolTip = "Date of Manufacture",
				Footer = "",
				FieldName = "MAN",
				Function = "MANDATE AS MAN"
			};
			switch (Settings.Global.DateFormat) {
				case DateFormat.MonthYear:
					Col.FormatString = "MM-yyyy";
					break;
				case DateFormat.YearMonth:
					Col.FormatString = "yyyy-MM";
					break;
				default:
					Col.FormatString = Settings.Country.DateFormat;
					break;
			}
			BatchGrid.Columns.Add(Col);

			// Zero or negative CONVERSION values come back as NULL, leaving the cell blank.
			Col = new(DGridColumnType.TextBox, BatchGrid) {
				DataType = DGridDataType.Decimal,
				Header = "Conversion",
				Footer = "",
				ToolTip = "Conversion Factor",
				FieldName = "CONV",
				Function = "CASE WHEN CONVERSION > 0 THEN CONVERSION ELSE NULL END AS CONV",
				FormatString = "F3",
				HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
			};
			BatchGrid.Columns.Add(Col);

			// Function gets the expression built now, while FunctionDelegate gives the grid GetOQ
			// itself, which builds a fresh string from the Params values at the time it is called.
			Col = new(DGridColumnType.TextBox, BatchGrid) {
				DataType = DGridDataType.Decimal,
				Header = "Opening",
				ToolTip = "Opening Quantity",
				Footer = "",
				FieldName = "OQUANTITY",
				FormatString = Settings.Global.QuantityFormat,
				HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
				Function = GetOQ(),
				FunctionDelegate = new(GetOQ)
			};
			BatchGrid.Columns.Add(Col);

			Col = new(DGridColumnType.TextBox, BatchGrid) {
				DataType = DGridDataType.Decimal,
				Header = "Value",
				ToolTip = "Opening Value",
				Footer = "",
				FieldName = "OVALUE",
				FormatString = Settings.Global.NumberFormat,
				HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
				Function = GetOV(),
				FunctionDelegate = new(GetOV)
			};
			BatchGrid.Columns.Add(Col);
			
			Col = new(DGridColumnType.TextBox, BatchGrid) {
				DataType = DGridDataType.Decimal,
				Header = "Current",
				ToolTip = "Current Quantity",
				Footer = "",
				FieldName = "CQUANTITY",
				FormatString = Settings.Global.QuantityFormat,
				HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
				Function = GetCQ(),
				FunctionDelegate = new(GetCQ)
			};
			BatchGrid.Columns.Add(Col);

			// Hidden sort key for the "By Expiry" choice; flagged as initial sort when
			// BatchSort is not "N".
			Col = new(DGridColumnType.TextBox, BatchGrid) {
				DataType = DGridDataType.String,
				Header = "ED",
				Footer = "",
				FieldName = "DATESORT"
			};
			if (Settings.BatchSort != "N") {
				Col.IsSortColumn = true;
			}
			Col.Hidden = true;
			BatchGrid.Columns.Add(Col);

			Col = new DGridColumn(DGridColumnType.TextBox, BatchGrid) {
				DataType = DGridDataType.Integer,
				Header = "ID",
				Footer = "",
				FieldName = "ID",
				IsPrimaryKey = true,
				Hidden = true,
				HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
			};
			BatchGrid.Columns.Add(Col);

			BatchGrid.BrowseData = new SQLBrowse(BatchGrid, ConnectionString.Database, "ONEX.BATCH");
			BatchGrid.ProcessKey = new DGridProcessKey(this.ProcessKey);
			BatchGrid.Start();
		}
		/// <summary>
		/// For goods 12 at location 3 this yields ONEX.GETGOODSOBAL(12, ID, 3, 'Q'), where ID is
		/// the batch row's own column; GetOV differs only in the code 'V'.
		/// </summary>
		public string GetOQ() {
			return "ONEX.GETGOODSOBAL(" + Params.GoodsId.ToString() + ", ID, " + Params.LocationId.ToString() + ", 'Q')";
		}
		public string GetOV() {
			return "ONEX.GETGOODSOBAL(" + Params.GoodsId.ToString() + ", ID, " + Params.LocationId.ToString() + ", 'V')";
		}
		/// <summary>
		/// Current quantity uses ONEX.GETGOODSCBAL with the goods id, the row ID and the location,
		/// and passes no quantity or value code.
		/// </summary>
		public string GetCQ() {
			return "ONEX.GETGOODSCBAL(" + Params.GoodsId.ToString() + ", ID, " + Params.LocationId.ToString() + ")";
		}
		private void SortChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
			if (Started) {
				try {
					if (SortOrder.SelectedIndex == 0) {
						BatchGrid.SetSortColumn("NAME");
					}
					else {
						BatchGrid.SetSortColumn("DATESORT");
					}
					BatchGrid.Reset();
				}
				catch (Exception Err) {
					ExceptionMessage.ShowError(Err, this.Title);
				}
				this.PushFocus();
			}
		}
		/// <summary>
		/// Only F2 is handled: it toggles the sort combo, whose SelectionChanged runs SortChanged.
		/// Every other key, Enter included, returns false.
		/// </summary>
		public bool ProcessKey(DGrid Grid, Key Key) {
			bool Processed = false;
			if (Key == Key.F2) {
				SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
				Processed = true;
			}
			return Processed;
		}
	}
}

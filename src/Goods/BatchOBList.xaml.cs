/*
 * Shows the batches of one goods item in a grid and lets the user open the opening-balance dialog
 * for a chosen batch. The opener sets Params before the window loads. Window_Loaded copies its
 * names to the header, builds the columns in StartGrid, filters rows to Params.GoodsId and loads
 * the grid. Enter on the Quantity or Value cell builds a new GoodsOpeningBalance from Params and
 * the current row, opens GoodsOB, then refreshes the row position. F2 and the sort combo switch
 * between name and expiry order, and the New Batch button opens BatchList and moves to any row id
 * it reports.
 */
namespace Dorleno.Goods {
	using System;
	using System.Collections.Generic;
	using System.Windows.Input;

	/// <summary>
	/// Interaction logic for BatchOBList.xaml
	/// </summary>
	public partial class BatchOBList {
		/// <summary>
		/// Must be set by the opener before the window is shown, since Window_Loaded, StartGrid,
		/// ProcessKey and New_Batch_Click all read it without a null check.
		/// </summary>
		public GoodsOpeningBalance Params;
		/// <summary>
		/// Stays false until Window_Loaded has run, so the SelectionChanged raised when it first
		/// sets SortOrder.SelectedIndex does not reach SetSortColumn on a grid that has no columns
		/// yet.
		/// </summary>
		public bool Started = false;
		public BatchOBList() {
			InitializeComponent();

			this.SetWindowProperties();
		}
		private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
			this.Goods.Text = Params.Goods;
			this.Unit.Text = Params.Unit;
			// BatchSort "N" picks name order (index 0) and any other value picks expiry order
			// (index 1), matching the IsSortColumn flags that StartGrid sets.
			SortOrder.SelectedIndex = Settings.BatchSort == "N" ? 0 : 1;
			try {
				StartGrid();
				// Restricts the batch table to rows of this goods item under the filter key "GD",
				// after StartGrid has created the grid's data source.
				string Where = "GOODS  = " + Params.GoodsId.ToString();
				BatchGrid.AddWhere("GD", Where);
				BatchGrid.Reset();
			}
			catch (Exception err) {
				// On failure the window is invalidated before the error is shown; the Enter key
				// and New Batch handlers both test IsValid before acting.
				this.Invalidate();
				ExceptionMessage.ShowError(err, this.Title);
			}
			// Set even after a failure, so later sort changes are still handled.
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
			// Name is the initial sort column only when BatchSort is "N"; otherwise the hidden
			// DATESORT column takes the flag, so exactly one of the two is marked.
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
			// Month-and-year display is used in either order when the global setting asks for it;
			// any other setting falls back to the country date format.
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

			// The SQL expression turns a zero or negative CONVERSION into NULL, so such batches
			// show a blank cell here, and the Enter handler later turns that NULL into a factor of
			// one.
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

			// Each row's opening quantity comes from ONEX.GETGOODSOBAL called with the goods id,
			// the row's own ID column, the current Settings.Location and the code 'Q'; the Value
			// column below uses the same call with 'V'.
			Col = new(DGridColumnType.TextBox, BatchGrid) {
				DataType = DGridDataType.Decimal,
				Header = "Quantity",
				Footer = "",
				FieldName = "QUANTITY",
				FormatString = Settings.Global.QuantityFormat,
				HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
				Function = "ONEX.GETGOODSOBAL(" + Params.GoodsId.ToString() +  ", ID, " + Settings.Location.ToString() + ", 'Q')"
			};
			BatchGrid.Columns.Add(Col);

			Col = new(DGridColumnType.TextBox, BatchGrid) {
				DataType = DGridDataType.Decimal,
				Header = "Value",
				Footer = "",
				FieldName = "VALUE",
				FormatString = Settings.Global.NumberFormat,
				HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
				Function = "ONEX.GETGOODSOBAL(" + Params.GoodsId.ToString() + ", ID, " + Settings.Location.ToString() + ", 'V')"
			};
			BatchGrid.Columns.Add(Col);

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

			// The grid reads ONEX.BATCH through SQLBrowse and routes keys to ProcessKey; Start is
			// called only after every column has been added.
			BatchGrid.BrowseData = new SQLBrowse(BatchGrid, ConnectionString.Database, "ONEX.BATCH");
			BatchGrid.ProcessKey = new DGridProcessKey(this.ProcessKey);
			BatchGrid.Start();
		}

		/// <summary>
		/// Returns true for keys handled here and false for all others. Enter acts only when the
		/// window is valid, the cursor is on Quantity or Value, the user holds the SaveStock
		/// permission and Settings.LockBalance is off; otherwise false is returned.
		/// </summary>
		public bool ProcessKey(DGrid Grid, Key Key) {
			bool Processed = false;
			DGridColumn Column = Grid.ActiveColumns[Grid.CurrentColumn];

				switch (Key) {
					case Key.Enter: {
						bool Enable = AccessControl.HasPermission(AccessEntity.General, AccessToken.SaveStock) && !Settings.LockBalance;
						if (this.IsValid()) {
							if (Column.FieldName == "QUANTITY" || Column.FieldName == "VALUE") {
								if (Enable) {
									try {
										GoodsOpeningBalance Balance = new();
										Balance.IsBatch = true;
										Balance.GoodsId = Params.GoodsId;
										Balance.Goods = Params.Goods;
										// ID and NAME must be present in the current row; a
										// missing field throws DataReadError, which the catch
										// below shows instead of opening the dialog.
										FieldValue F = BatchGrid.GetCurrentFieldValue("ID");
										if (F.Present) {
											Balance.BatchId = (int)F.Value;
										}
										else {
											throw new DorlenoException(ErrorStrings.DataReadError);
										}
										F = BatchGrid.GetCurrentFieldValue("NAME");
										if (F.Present) {
											Balance.Batch = (string)F.Value;
										}
										else {
											throw new DorlenoException(ErrorStrings.DataReadError);
										}
										Balance.Unit = Params.Unit;
										Balance.Division = Params.Division;
										F = BatchGrid.GetCurrentFieldValue("CONV");
										if (F.Present) {
											// Example: CONVERSION 2.5 is kept as 2.5, while
											// CONVERSION 0 arrives as DBNull through the CASE
											// expression, becomes zero and then one, so the dialog
											// never gets a factor of zero or less.
											if (F.Value != DBNull.Value) {
												Balance.Conversion = (decimal)F.Value;
											}
											else {
												Balance.Conversion = decimal.Zero;
											}
											Balance.Conversion = Balance.Conversion > decimal.Zero ? Balance.Conversion : decimal.One;
										}
										else {
											throw new DorlenoException(ErrorStrings.DataReadError);
										}
	
										GoodsOB Batch = new() {
											Params = Balance,
											Owner = this
										};
										// The dialog is modal, so RepositionRefresh runs only
										// after it closes and then shows the balances it saved on
										// the same row.
										Batch.ShowDialog();
										BatchGrid.RepositionRefresh();
									}
									catch (Exception Err) {
										ExceptionMessage.ShowError(Err, this.Title);
									}
									// Marked handled even when the dialog failed, because the
									// error has already been shown.
									Processed = true;
								}
							}
					}
					break;
				}
				case Key.F2: {
					// Flips the combo between name and expiry; the SelectionChanged this raises
					// runs SortChanged, which resorts and reloads the grid.
					SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
					Processed = true;
				}
				break;
			}
			return Processed;
		}

		private void SortChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
			if (Started) {
				try {
					// Index 0 sorts by NAME and index 1 by the hidden DATESORT column.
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

		private void New_Batch_Click(object sender, System.Windows.RoutedEventArgs e) {
			if (this.IsValid()) {
				try {
					IOParams P = new() {
						Goods = Params.GoodsId,
						Name = Params.Goods,
						Unit = Params.UnitId,
						PCT = Params.PCT,
						Type = Params.Type
					};
					BatchList List = new() {
						Params = P,
						Owner = this
					};
					List.ShowDialog();
					// A positive LastID is used as the primary key of the row to move to; zero or
					// less only refreshes the current position.
					if (List.LastID > 0) {
						BatchGrid.RepositionNew(List.LastID.ToString());
					}
					else {
						BatchGrid.RepositionRefresh();
					}
				}
				catch (Exception Err) {
					ExceptionMessage.ShowError(Err, this.Title);
				}
			}
			this.PushFocus();
		}
	}
}

/*
 * Lists the printer control codes in a DGrid and opens NewEditPrintCode as a modal dialog to add
 * or edit a code. On load, StartGrid defines the columns, binds the grid to the code table through
 * SQLBrowse, then starts it. The New and Edit handlers share an IOParams object with the dialog
 * and read its Done flag afterwards to decide whether the grid needs updating.
 */
using System;
using System.Windows;

namespace Dorleno.Printing {
public partial class PrintCodes : Window {
	/// <summary>
	/// Set only by New, to the ID of the code just added.
	/// </summary>
	public int LastID;

	public PrintCodes() {
		InitializeComponent();
		CommonProperties.SetWindowProperties(this);
	}

	private void Window_Loaded(object sender, RoutedEventArgs e) {
		try {
			StartGrid();
		} catch (Exception err) {
			// New and Edit check WinExtension.IsValid before acting, so marking the window here
			// stops them after a failed grid start.
			WinExtension.Invalidate(this);
			ExceptionMessage.ShowError(err, Title);
		}
		PushFocus();
	}

	public void StartGrid() {
		DGridColumn column = new DGridColumn(DGridColumnType.TextBox, PrintGrid);
		column.DataType = DGridDataType.String;
		column.Header = "Name";
		column.Footer = "";
		column.FieldName = "NAME";
		column.IsSortColumn = true;
		PrintGrid.Columns.Add(column);

		column = new DGridColumn(DGridColumnType.TextBox, PrintGrid);
		column.DataType = DGridDataType.String;
		column.Header = "Print Control Code";
		column.Footer = "";
		column.FieldName = "CONTROLCODE";
		PrintGrid.Columns.Add(column);

		column = new DGridColumn(DGridColumnType.TextBox, PrintGrid);
		column.DataType = DGridDataType.String;
		column.Header = "Description";
		column.Footer = "";
		column.FieldName = "DESCRIPTION";
		column.FillGrid = true;
		PrintGrid.Columns.Add(column);

		column = new DGridColumn(DGridColumnType.TextBox, PrintGrid);
		column.DataType = DGridDataType.Integer;
		column.Header = "ID";
		column.Footer = "";
		column.FieldName = "ID";
		// Edit reads this hidden column to find the selected code, and RepositionNew is given the
		// new code's ID in string form.
		column.IsPrimaryKey = true;
		column.Hidden = true;
		column.HorizontalContentAlignment = HorizontalAlignment.Right;
		PrintGrid.Columns.Add(column);

		PrintGrid.BrowseData = new SQLBrowse(PrintGrid, ConnectionString.Database, "ONEX.PRINTERCODE", null, null);
		PrintGrid.Start();
	}

	private void PushFocus() {
		PrintGrid.Focus();
	}
	#region Buttons

	private void New_Click(object sender, RoutedEventArgs e) {
		if (WinExtension.IsValid(this)) {
			try {
				IOParams rsParams = new IOParams();
				NewEditPrintCode newForm = new NewEditPrintCode();
				newForm.Params = rsParams;
				newForm.Owner = this;
				newForm.ShowDialog();
				// Nothing changes unless the dialog set Done, so a cancelled add leaves the grid
				// and LastID as they were.
				if (rsParams.Done) {
					LastID = rsParams.ID;
					PrintGrid.RepositionNew(Convert.ToString(rsParams.ID));
				}
			} catch (Exception err) {
				ExceptionMessage.ShowError(err, Title);
			}
		}
		PushFocus();
	}

	private void Edit_Click(object sender, RoutedEventArgs e) {
		if (WinExtension.IsValid(this)) {
			if (PrintGrid.HasRows()) {
				try {
					IOParams rsParams = new IOParams();
					FieldValue fieldValue = PrintGrid.GetCurrentFieldValue("ID");
					if (fieldValue.Present) {
						rsParams.ID = (int)fieldValue.Value;
						NewEditPrintCode newForm = new NewEditPrintCode();
						newForm.Params = rsParams;
						newForm.Owner = this;
						newForm.ShowDialog();
						if (rsParams.Done) {
							PrintGrid.RepositionRefresh();
						}
					} else {
						// A current row without an ID goes through the same catch and shows the
						// data-read error.
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
				} catch (Exception err) {
					ExceptionMessage.ShowError(err, Title);
				}
			}
		}
		PushFocus();
	}

	private void Close_Click(object sender, RoutedEventArgs e) {
		this.Close();
	}

	#endregion
}
} // Namespace

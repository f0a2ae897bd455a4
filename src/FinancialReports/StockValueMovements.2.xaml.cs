/*
 * Shows a stock value movement report in a window. The caller must set Params and SQL before the
 * window loads. Window_Loaded then copies the date range and location into the header controls and
 * calls StartGrid. StartGrid lays out the fixed goods columns, then a quantity and an amount
 * column for each entry in SQL.Documents, then the closing and hidden key columns, and binds the
 * grid to a source named by SQL.Movement. Afterwards the amount footers are set to zero and
 * overwritten by matching SQL.Totals. Closing asks for Yes/No confirmation, and declining returns
 * focus to the grid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.FinancialReports
{
	#region StockValueMovements

	public partial class StockValueMovements : Window
	{
		#region Properties

		/// <summary>
		/// Read in Window_Loaded and in StartGrid, where From and To become the opening and closing
		/// column tooltips, so it must be assigned before the window is shown.
		/// </summary>
		public ReportParams Params;
		/// <summary>
		/// Documents decides the per-document columns, Totals fills their footers, and Movement
		/// names the browse source, so this must also be assigned before loading.
		/// </summary>
		public GoodsMovementSQL SQL;

		#endregion

		#region Constructor

		public StockValueMovements()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		#endregion

		#region Events

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			From.OriginalDate = Params.From;
			To.OriginalDate = Params.To;
			LocationName.Text = Params.LocationName;
			
			try
			{
				// Must run before the footer loops, because GetColumn looks up columns that
				// StartGrid creates.
				StartGrid();

				foreach(Document doc in SQL.Documents)
				{
					// Rebuilds the amount column field name used in StartGrid, so a DType of "P"
					// gives "PA".
					string Column = doc.DType + "A";
					// Zeroes every amount footer first, so a document with no entry in Totals
					// still shows a formatted 0 instead of a blank.
					SVMMGrid.GetColumn(Column).Footer = 0.ToString(Settings.Global.NumberFormat);
				}

				foreach(KeyValuePair<string, decimal> kvp in SQL.Totals)
				{
					// Totals keys are used directly as column field names, and any key that
					// matches an amount column overwrites the zero set above.
					SVMMGrid.GetColumn(kvp.Key).Footer = kvp.Value.ToString(Settings.Global.NumberFormat);
				}

				SVMMGrid.Reset();
			}
			catch(Exception ex)
			{
				// A failure while building the grid or setting footers is reported under the
				// window title, and the window stays open with focus still pushed below.
				ExceptionMessage.ShowError(ex, Title);
			}

			PushFocus();
		}

		private void Window_Close(object sender, MouseButtonEventArgs e)
		{
			ConfirmClosing();
		}

		private void Exit_Click(object sender, RoutedEventArgs e)
		{
			ConfirmClosing();
		}

		#endregion

		#region Methods

		public void ConfirmClosing()
		{
			// Puts the window title on its own line after "Exit"; only Yes closes the window.
			if(MessageBox.Show("Exit" + '\n' + this.Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
			{
				Close();
			}
			else
			{
				PushFocus();
			}
		}

		public void PushFocus()
		{
			SVMMGrid.Focus();
		}

		public void StartGrid()
		{
			// Columns appear in the order they are added, and the one Column variable is reused
			// for each new column.
			DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
			Column.DataType = DGridDataType.String;
			Column.Header = "Name";
			Column.Footer = "";
			Column.FieldName = "NAME";

			// GoodsSort "N" sorts by name and "C" (below) sorts by code; any other value marks
			// neither column as the sort column.
			if (Settings.GoodsSort == "N")
			{
				Column.IsSortColumn = true;
			}

			Column.FillGrid = true;
			SVMMGrid.Columns.Add(Column);

			Column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
			Column.DataType = DGridDataType.String;
			Column.Header = "Unit";
			Column.Footer = "";
			Column.FieldName = "UNITNAME";
			// Function gives the SQL expression for the column, and its alias must equal
			// FieldName.
			Column.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
			SVMMGrid.Columns.Add(Column);

			Column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
			Column.DataType = DGridDataType.String;
			Column.Header = "Code";
			Column.Footer = "";
			Column.FieldName = "CODE";

			if (Settings.GoodsSort == "C")
			{
				Column.IsSortColumn = true;
			}

			SVMMGrid.Columns.Add(Column);

			Column = new DGridColumn(DGridColumnType.IconBox, SVMMGrid);
			Column.Header = "T";
			Column.Footer = "";
			Column.ToolTip = "Goods or Service";
			Column.FieldName = "ICON";
			// Maps TYPE 'G' and 'S' to icon keys; any other TYPE gets 'None'.
			Column.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
			Column.HorizontalContentAlignment = HorizontalAlignment.Center;
			SVMMGrid.Columns.Add(Column);

			Column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
			Column.DataType = DGridDataType.String;
			// The header text is taken from the configured tax system setting.
			Column.Header = Settings.Global.TaxSystem;
			Column.Footer = "";
			Column.FieldName = "TNAME";
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			Column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
			SVMMGrid.Columns.Add(Column);


			Column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Op.Qty";
			Column.ToolTip = "Opening Quantity" + '\n' + Params.From.ToLongDateString();
			Column.Footer = "";
			Column.FieldName = "OSTOCK";
			Column.FormatString = Settings.Global.QuantityFormat;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			SVMMGrid.Columns.Add(Column);

			Column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Op.Val";
			Column.ToolTip = "Opening Value" + '\n' + Params.From.ToLongDateString();
			Column.Footer = "";
			Column.FieldName = "OVALUE";
			Column.FormatString = Settings.Global.NumberFormat;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			SVMMGrid.Columns.Add(Column);

			// Each document adds a pair of columns whose field names are its DType plus "Q" and
			// "A", matching the footer lookup in Window_Loaded.
			foreach (Document doc in SQL.Documents)
			{
				Column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
				Column.DataType = DGridDataType.Decimal;
				Column.Header = Document.GetColumnName(doc) + "-Q";
				Column.ToolTip = doc.Name + '\n' + "Quantity";
				Column.Footer = "";
				Column.FieldName = doc.DType + "Q";
				Column.FormatString = Settings.Global.QuantityFormat;
				Column.CoerceDecimal = (CO) => Utility.CoerceDecimal(CO);
				Column.HorizontalContentAlignment = HorizontalAlignment.Right;

				SVMMGrid.Columns.Add(Column);

				Column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
				Column.DataType = DGridDataType.Decimal;
				Column.Header = Document.GetColumnName(doc) + "-A";
				Column.ToolTip = doc.Name + '\n' + "Amount";
				Column.Footer = "";
				Column.FieldName = doc.DType + "A";
				Column.FormatString = Settings.Global.NumberFormat;
				Column.CoerceDecimal = (CO) => Utility.CoerceDecimal(CO);
				Column.HorizontalContentAlignment = HorizontalAlignment.Right;

				SVMMGrid.Columns.Add(Column);
			}

			Column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Quantity";
			Column.ToolTip = "Closing Quantity" + '\n' + Params.To.ToLongDateString();
			Column.Footer = "";
			Column.FieldName = "CSTOCK";
			Column.FormatString = Settings.Global.QuantityFormat;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			SVMMGrid.Columns.Add(Column);

			Column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
			Column.DataType = DGridDataType.Decimal;
			Column.Header = "Value";
			Column.ToolTip = "Closing Value" + '\n' + Params.To.ToLongDateString();
			Column.Footer = "";
			Column.FieldName = "CVALUE";
			Column.FormatString = Settings.Global.NumberFormat;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			SVMMGrid.Columns.Add(Column);

			Column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
			Column.DataType = DGridDataType.Integer;
			Column.Header = "GID";
			Column.Footer = "";
			Column.FieldName = "GOODS";
			// GOODS is loaded but hidden from view.
			Column.Hidden = true;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			SVMMGrid.Columns.Add(Column);

			Column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
			Column.DataType = DGridDataType.Integer;
			Column.Header = "ID";
			Column.Footer = "";
			Column.FieldName = "ID";
			// ID is the hidden primary key for the grid rows.
			Column.IsPrimaryKey = true;
			Column.Hidden = true;
			Column.HorizontalContentAlignment = HorizontalAlignment.Right;
			SVMMGrid.Columns.Add(Column);

			// The data source is the SQL.Movement name with the "ONEX." prefix.
			SVMMGrid.BrowseData = new SQLBrowse(SVMMGrid, ConnectionString.Database, "ONEX." + SQL.Movement, null, null);
			// Runs only after all columns and BrowseData are in place.
			SVMMGrid.Start();
		}

		#endregion
	}

	#endregion
}

/*
 * Shows the rows of T unchanged in a grid: HSN code, unit, quantity, amount, GSTNAME, taxable
 * value and one column per configured tax type. StartGrid runs on load and binds the grid to T
 * itself, so T must be assigned before the window is shown. No rows are merged or totalled here,
 * and the OK button simply closes the window.
 */
using System;
using System.Data;
using System.Windows;

namespace Dorleno.TaxReports;

public partial class HSNSummary : Window
{
	public DataTable T;

	public HSNSummary()
	{
		InitializeComponent();
		CommonProperties.SetWindowProperties(this);
	}

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		try
		{
			StartGrid();
		}
		catch (Exception)
		{
			// A failure while building the grid marks the window invalid without any message to
			// the user.
			WinExtension.Invalidate(this);
		}
		PushFocus();
	}

	private void OK_Click(object sender, RoutedEventArgs e)
	{
		Close();
	}

	public void PushFocus()
	{
		HSNSGrid.Focus();
	}

	public void StartGrid()
	{
		DGridColumn dGridColumn = new DGridColumn(DGridColumnType.TextBox, HSNSGrid);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = "HSN";
		dGridColumn.ToolTip = "HSN/SAC";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "HSNCODE";
		dGridColumn.FillGrid = true;
		HSNSGrid.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, HSNSGrid);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = "Unit";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "UQCNAME";
		HSNSGrid.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, HSNSGrid);
		dGridColumn.DataType = DGridDataType.Decimal;
		dGridColumn.Header = "Quantity";
		dGridColumn.Footer = "";
		dGridColumn.ToolTip = "";
		dGridColumn.FieldName = "QUANTITY";
		// Quantity uses the quantity format, not the number format used by the money columns.
		dGridColumn.FormatString = Settings.Global.QuantityFormat;
		dGridColumn.CoerceDecimal = Utility.CoerceDecimal;
		dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
		HSNSGrid.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, HSNSGrid);
		dGridColumn.DataType = DGridDataType.Decimal;
		dGridColumn.Header = "Amount";
		dGridColumn.Footer = "";
		dGridColumn.ToolTip = "";
		dGridColumn.FieldName = "AMOUNT";
		dGridColumn.FormatString = Settings.Global.NumberFormat;
		dGridColumn.CoerceDecimal = Utility.CoerceDecimal;
		dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
		HSNSGrid.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, HSNSGrid);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = Settings.Global.TaxSystem;
		dGridColumn.ToolTip = Settings.Global.TaxSystem + " %";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "GSTNAME";
		dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
		HSNSGrid.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, HSNSGrid);
		dGridColumn.DataType = DGridDataType.Decimal;
		dGridColumn.Header = "Taxable";
		dGridColumn.Footer = "";
		dGridColumn.ToolTip = "";
		dGridColumn.FieldName = "TAXABLE";
		dGridColumn.FormatString = Settings.Global.NumberFormat;
		dGridColumn.CoerceDecimal = Utility.CoerceDecimal;
		dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
		HSNSGrid.Columns.Add(dGridColumn);
		// Tax columns bind by SQLField, so T needs a column for every configured tax type.
		foreach (TaxType taxType in Settings.TaxSystem.TaxTypes)
		{
			dGridColumn = new DGridColumn(DGridColumnType.TextBox, HSNSGrid);
			dGridColumn.DataType = DGridDataType.Decimal;
			dGridColumn.Header = taxType.ShortName;
			dGridColumn.Footer = "";
			dGridColumn.FieldName = taxType.SQLField;
			dGridColumn.FormatString = Settings.Global.NumberFormat;
			dGridColumn.CoerceDecimal = Utility.CoerceDecimal;
			dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
			HSNSGrid.Columns.Add(dGridColumn);
		}
		// Footers stay empty, since nothing here sets them.
		HSNSGrid.BrowseData = new BrowseTable(HSNSGrid, T);
		HSNSGrid.Start();
	}
}

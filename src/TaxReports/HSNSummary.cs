/*
 * Shows the caller-supplied table T as it is, with one grid row per table row and columns for
 * code, unit, quantity, amount, rate name, taxable value and each configured tax type. Nothing is
 * grouped or totalled here, so T must arrive already summarised and must carry every column the
 * grid names.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Dorleno.Properties;

namespace Dorleno.TaxReports
{
	/* HSN Summary Report */
	/// <summary>
	/// Interaction logic for HSNSummary.xaml
	/// </summary>
	public partial class HSNSummary : Window
	{
		public HSNSummary()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}
		/// <summary>
		/// A failure while building the grid marks the window through WinExtension.Invalidate and
		/// shows no message; focus still moves to the grid.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				StartGrid();
			}
			catch (Exception)
			{
				WinExtension.Invalidate(this);
			}
			PushFocus();
		}

		/// <summary>
		/// Set by the caller before the window loads; the grid binds to it directly.
		/// </summary>
		public System.Data.DataTable T;

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		public void PushFocus()
		{
			HSNSGrid.Focus();
		}

		public void StartGrid()
		{
			DGridColumn G;

			G = new DGridColumn(DGridColumnType.TextBox, HSNSGrid);
			G.DataType = DGridDataType.String;
			G.Header = "HSN";
			G.ToolTip = "HSN/SAC";
			G.Footer = "";
			G.FieldName = "HSNCODE";
			G.FillGrid = true;
			HSNSGrid.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, HSNSGrid);
			G.DataType = DGridDataType.String;
			G.Header = "Unit";
			G.Footer = "";
			G.FieldName = "UQCNAME";
			HSNSGrid.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, HSNSGrid);
			G.DataType = DGridDataType.Decimal;
			G.Header = "Quantity";
			G.Footer = "";
			G.ToolTip = "";
			G.FieldName = "QUANTITY";
			// Quantity uses the quantity format, while the money columns use the number format.
			G.FormatString = Settings.Global.QuantityFormat;
			G.CoerceDecimal = Utility.CoerceDecimal;
			G.HorizontalContentAlignment = HorizontalAlignment.Right;
			HSNSGrid.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, HSNSGrid);
			G.DataType = DGridDataType.Decimal;
			G.Header = "Amount";
			G.Footer = "";
			G.ToolTip = "";
			G.FieldName = "AMOUNT";
			G.FormatString = Settings.Global.NumberFormat;
			G.CoerceDecimal = Utility.CoerceDecimal;
			G.HorizontalContentAlignment = HorizontalAlignment.Right;
			HSNSGrid.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, HSNSGrid);
			G.DataType = DGridDataType.String;
			G.Header = Settings.Global.TaxSystem;
			G.ToolTip = Settings.Global.TaxSystem + " %";
			G.Footer = "";
			G.FieldName = "GSTNAME";
			G.HorizontalContentAlignment = HorizontalAlignment.Right;
			HSNSGrid.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, HSNSGrid);
			G.DataType = DGridDataType.Decimal;
			G.Header = "Taxable";
			G.Footer = "";
			G.ToolTip = "";
			G.FieldName = "TAXABLE";
			G.FormatString = Settings.Global.NumberFormat;
			G.CoerceDecimal = Utility.CoerceDecimal;
			G.HorizontalContentAlignment = HorizontalAlignment.Right;
			HSNSGrid.Columns.Add(G);

			// Inside this loop T is the TaxType and hides the table field; after the loop, T again
			// means the DataTable passed to BrowseTable. The table needs a column named by the
			// SQLField of every tax type.
			foreach (TaxType T in Settings.TaxSystem.TaxTypes)
			{
				G = new DGridColumn(DGridColumnType.TextBox, HSNSGrid);
				G.DataType = DGridDataType.Decimal;
				G.Header = T.ShortName;
				G.Footer = "";
				G.FieldName = T.SQLField;
				G.FormatString = Settings.Global.NumberFormat;
				G.CoerceDecimal = Utility.CoerceDecimal;
				G.HorizontalContentAlignment = HorizontalAlignment.Right;
				HSNSGrid.Columns.Add(G);
			}

			HSNSGrid.BrowseData = new BrowseTable(HSNSGrid, T);
			HSNSGrid.Start(); // All Columns Defined
		}
	}
}

/*
 * Shows the stock transactions of one goods item in a browsable grid, driven entirely by the
 * Params object that the creator assigns before the window loads. On load the header controls are
 * filled from Params and StartGrid builds the column set, attaches an SQL browse source filtered
 * by GetFilter and starts the grid. View opens the document behind the selected row using its
 * hidden TRANS and DOCUMENT values, and focus is always handed back to the grid afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using Dorleno.Accounts;
using Dorleno.Documents;

namespace Dorleno.FinancialReports
{
	public partial class GDTransactions : Window
	{
		/// <summary>
		/// Must be assigned before the window is shown; Window_Loaded reads it without a null
		/// check, so a missing value ends up as an exception reported by the catch there.
		/// </summary>
		public GDRParams Params;
		# region Window Loading and Closing
		public GDTransactions() 
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}
		
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Adds a fixed 48 to the width supplied by the caller, so a Params.MinWidth of 700
				// gives 748.
				MinWidth = Params.MinWidth + 48;
				// The entity part is appended only for document-linked reports, giving for example
				// "ReportName - Entity - EntityName"; with GoodsDocumentReport.None the title is
				// just the report name.
				Title = Params.ReportName + (Params.GoodsDocumentReport != GoodsDocumentReport.None ? (" - " + Params.Entity + " - " + Params.EntityName) : "");
				TType.Text = Params.Transaction;
				From.OriginalDate = Params.From;
				To.OriginalDate = Params.To;
				LocationName.Text = Params.Location;
                Goods.Text = Params.GoodsName;
				// Runs last, so a failure while building the grid is reported under the title
				// already set above.
				StartGrid();
			}
			catch (Exception ex)
			{
				ExceptionMessage.ShowError (ex, Title);
			}
		}

		private void Window_Close(object sender, MouseButtonEventArgs e)
		{
			this.Close();
		}
		
		private void Exit_Click(object sender, RoutedEventArgs e) 
		{
			this.Close();
		}
		
		/// <summary>
		/// Called by View_Click on every path, including when there are no rows or the view fails.
		/// </summary>
		public void PushFocus()
		{
			GDTGrid.Focus();
		}
		# endregion
		
		# region Grid
		/// <summary>
		/// Adds the columns in display order. Columns with a Function take their value from that
		/// SQL expression, whose alias must equal FieldName; the others map directly to a source
		/// column. Every call adds the full column set again, so it is meant to run once.
		/// </summary>
		public void StartGrid()
		{
			// Columns

			DGridColumn column = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
			column.DataType = DGridDataType.DateTime;
			column.Header = "Date";
			column.Footer = "";
			column.FieldName = "DATE";
			column.FormatString = Settings.Global.DateFormatString;
			GDTGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.TextBox, GDTGrid);
			column.DataType = DGridDataType.String;
			column.Header = "Type";
			column.ToolTip = "Document Type";
			column.Footer = "";
			column.FieldName = "DTYPE";
			column.Function = "ONEX.GETDTYPE (DOCUMENT) AS DTYPE";
			GDTGrid.Columns.Add(column);

			column = new DGridColumn (DGridColumnType.TextBox, GDTGrid);
			column.DataType = DGridDataType.String;
			column.Header = "Number";
			column.Footer = "";
			column.FieldName = "NUMBER";
			GDTGrid.Columns.Add(column);

			column = new DGridColumn (DGridColumnType.TextBox, GDTGrid);
			column.DataType = DGridDataType.String;
			column.Header = "Particulars";
			column.Footer = "";
			column.FieldName = "PARTY";
			column.Function = "ONEX.GETACCOUNT (ACCOUNT) AS PARTY";
			column.FillGrid = true;
			GDTGrid.Columns.Add(column);

			column = new DGridColumn (DGridColumnType.TextBox, GDTGrid);
			column.DataType = DGridDataType.String;
			column.Header = "Unit";
			column.Footer = "";
			column.FieldName = "UNIT";
			column.Function = "ONEX.GETGOODSUNITNAME (GOODS, DIVISION) AS UNIT";
			GDTGrid.Columns.Add(column);

			column = new DGridColumn (DGridColumnType.TextBox, GDTGrid);
			column.DataType = DGridDataType.Decimal;
			column.Header = "Quantity";
			column.Footer = "";
			column.FieldName = "QTY";
			// Units with DIVISION 'N' are shown in converted units: QUANTITY 24 with CONVERSION 12
			// shows 2. A CONVERSION of zero or below is treated as 1, so the division never
			// divides by zero and the raw quantity is shown.
			column.Function = "CASE WHEN DIVISION = 'N' THEN QUANTITY / IIF(CONVERSION > 0, CONVERSION, 1) ELSE QUANTITY END AS QTY";
			column.FormatString = Settings.Global.QuantityFormat;
			column.CoerceDecimal = Utility.CoerceDecimal;
			column.HorizontalContentAlignment = HorizontalAlignment.Right;
			GDTGrid.Columns.Add(column);

			column = new DGridColumn (DGridColumnType.CheckBox, GDTGrid);
			column.Header = "F";
			column.ToolTip = "Free of Cost";
			column.Footer = "";
			column.FieldName = "FREE";
			// Only the exact text "Y" ticks the box; any other stored value leaves it unticked.
			column.GetBool = b => (b == "Y" ? true : false);
			column.HorizontalContentAlignment = HorizontalAlignment.Center;
			GDTGrid.Columns.Add(column);

			column = new DGridColumn (DGridColumnType.TextBox, GDTGrid);
			column.DataType = DGridDataType.Decimal;
			column.Header = "Amount";
			column.Footer = "";
			column.FieldName = "AMOUNT";
			column.FormatString = Settings.Global.NumberFormat;
			column.CoerceDecimal = Utility.CoerceDecimal;
			column.HorizontalContentAlignment = HorizontalAlignment.Right;
			GDTGrid.Columns.Add(column);

			column = new DGridColumn (DGridColumnType.TextBox, GDTGrid);
			column.DataType = DGridDataType.Decimal;
			column.Header = "Discount";
			column.Footer = "";
			column.FieldName = "DPOSTED";
			column.FormatString = Settings.Global.NumberFormat;
			column.CoerceDecimal = Utility.CoerceDecimal;
			column.HorizontalContentAlignment = HorizontalAlignment.Right;
			GDTGrid.Columns.Add(column);

			column = new DGridColumn (DGridColumnType.TextBox, GDTGrid);
			column.DataType = DGridDataType.Decimal;
			column.Header = "Taxable";
			column.Footer = "";
			column.FieldName = "TAXABLE";
			column.FormatString = Settings.Global.NumberFormat;
			column.CoerceDecimal = Utility.CoerceDecimal;
			column.HorizontalContentAlignment = HorizontalAlignment.Right;
			GDTGrid.Columns.Add(column);

			column = new DGridColumn (DGridColumnType.TextBox, GDTGrid);
			column.DataType = DGridDataType.String;
			// The header text comes from the configured tax system rather than a fixed caption.
			column.Header = Settings.Global.TaxSystem;
			column.Footer = "";
			column.FieldName = "TNAME";
			column.HorizontalContentAlignment = HorizontalAlignment.Right;
			column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
			GDTGrid.Columns.Add(column);

			// One column per configured tax type, named "T" plus the tax ID (ID 3 gives T3). The
			// browse source must supply a column with each such name.
			foreach (TaxType tax in Settings.TaxSystem.TaxTypes)
			{
				string taxcomp = "T" + tax.ID.ToString();
				column = new DGridColumn (DGridColumnType.TextBox, GDTGrid);
				column.DataType = DGridDataType.Decimal;
				column.Header = tax.ShortName;
				column.Footer = "";
				column.FieldName = taxcomp;
				column.FormatString = Settings.Global.NumberFormat;
				column.CoerceDecimal = Utility.CoerceDecimal;
				column.HorizontalContentAlignment = HorizontalAlignment.Right;
				GDTGrid.Columns.Add(column);
			}

			column = new DGridColumn (DGridColumnType.TextBox, GDTGrid);
			column.DataType = DGridDataType.Decimal;
			column.Header = "Net";
			column.Footer = "";
			column.FieldName = "NET";
			column.FormatString = Settings.Global.NumberFormat;
			column.CoerceDecimal = Utility.CoerceDecimal;
			column.HorizontalContentAlignment = HorizontalAlignment.Right;
			GDTGrid.Columns.Add(column);

			column = new DGridColumn (DGridColumnType.TextBox, GDTGrid);
			column.DataType = DGridDataType.String;
			column.Header = "SORT";
			column.Footer = "";
			column.FieldName = "SORTCOL";
			// Hidden, but marks the column the grid orders rows by.
			column.IsSortColumn = true;
			column.Hidden = true;
			GDTGrid.Columns.Add(column);

			column = new DGridColumn (DGridColumnType.TextBox, GDTGrid);
			column.DataType = DGridDataType.Integer;
			column.Header = "ID";
			column.Footer = "";
			column.FieldName = "ID";
			// Hidden key column that identifies each row in the grid.
			column.IsPrimaryKey = true;
			column.Hidden = true;
			column.HorizontalContentAlignment = HorizontalAlignment.Right;
			GDTGrid.Columns.Add(column);

			column = new DGridColumn (DGridColumnType.TextBox, GDTGrid);
			column.DataType = DGridDataType.Integer;
			column.Header = "T";
			column.Footer = "";
			// TRANS and DOCUMENT stay hidden but must exist, because View_Click reads them by
			// these names.
			column.FieldName = "TRANS";
			column.Hidden = true;
			column.HorizontalContentAlignment = HorizontalAlignment.Right;
			GDTGrid.Columns.Add(column);

			column = new DGridColumn (DGridColumnType.TextBox, GDTGrid);
			column.DataType = DGridDataType.Integer;
			column.Header = "D";
			column.Footer = "";
			column.FieldName = "DOCUMENT";
			column.Hidden = true;
			column.HorizontalContentAlignment = HorizontalAlignment.Right;
			GDTGrid.Columns.Add(column);

			column = new DGridColumn (DGridColumnType.TextBox, GDTGrid);
			column.DataType = DGridDataType.Decimal;
			column.Header = "Margin";
			column.Footer = "";
			column.FieldName = "MARGIN";
			column.FormatString = Settings.Global.NumberFormat;
			column.CoerceDecimal = Utility.CoerceDecimal;
			column.HorizontalContentAlignment = HorizontalAlignment.Right;
			GDTGrid.Columns.Add(column);

			column = new DGridColumn (DGridColumnType.TextBox, GDTGrid);
			column.DataType = DGridDataType.Decimal;
			column.Header = "%";
			column.Footer = "";
			column.FieldName = "MPERCENT";
			// Always shown with two decimals, independent of the global number format.
			column.FormatString = "F2";
			column.CoerceDecimal = Utility.CoerceDecimal;
			column.HorizontalContentAlignment = HorizontalAlignment.Right;
			GDTGrid.Columns.Add(column);

			var filters = new Dictionary<string, string>();
			// The filter is registered under the key "GDT" and is built once, when the grid is set
			// up.
			filters.Add("GDT", GetFilter());
			// The browse reads from the object named "ONEX." plus Params.SQL.Transactions on the
			// main database connection.
			GDTGrid.BrowseData = new SQLBrowse(GDTGrid, ConnectionString.Database, "ONEX." + Params.SQL.Transactions, null, filters);
			
			GDTGrid.Start();
		}
		
		/// <summary>
		/// Builds the filter text by joining the IDs' ToString output. For example, Goods 15 and
		/// EntityId 4 give "GOODS = 15 AND &lt;field&gt; = 4", where the field name comes from
		/// Params.SQL.GetTableORField with "F".
		/// </summary>
		public string GetFilter()
		{
			string filter = "GOODS = " + Params.Goods.ToString();
			if (Params.GoodsDocumentReport != GoodsDocumentReport.None)
			{
				filter = filter + " AND " + Params.SQL.GetTableORField(Params.GoodsDocumentReport, "F") + " = " + Params.EntityId.ToString();
			}
			return filter;
		}
		
		private void View_Click(object sender, RoutedEventArgs e) 
		{
			// With an empty grid nothing is read and only focus is restored.
			if (GDTGrid.HasRows())
			{
				try
				{
					int trans = 0;
					int doc = 0;
					
					FieldValue fieldvalue = GDTGrid.GetCurrentFieldValue("TRANS");
					// A field missing from the current row is treated as a read error and reported
					// through the catch below rather than opening anything.
					if (fieldvalue.Present)
					{
						// The cast assumes the grid holds the Integer column value as an int.
						trans = (int)fieldvalue.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					
					fieldvalue = GDTGrid.GetCurrentFieldValue("DOCUMENT");
					if (fieldvalue.Present)
					{
						doc = (int)fieldvalue.Value;
					}
					else
					{
						throw new DorlenoException(ErrorStrings.DataReadError);
					}
					// A zero or negative ID in either field skips the view silently, without an
					// error.
					if ((trans > 0) && (doc > 0))
					{
						// Loads the document by its ID and shows it as a regular document
						// positioned on this transaction, with this window passed as the owner.
						DocumentView.ViewDocument (Document.GetDocument (doc), DocumentClass.Regular, trans, this, true);
					}
				}
				catch (Exception ex)
				{
					ExceptionMessage.ShowError (ex, Title);
				}
			}
			// Focus goes back to the grid whether the view opened, failed or was skipped.
			PushFocus();
		}
		# endregion
	}
}

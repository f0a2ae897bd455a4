/*
 * Merges the rows of T into one row per GSTNAME, or per HSNCODE and GSTNAME, within each
 * transaction and shows the result in a grid with per-tax totals in the footers. On load,
 * BuildSummary walks T in runs of equal TRANS and hands each run to ReadReportDocument. That
 * method finds or adds a Summary row through GetSummaryRow and AddSummaryRow, then adds the
 * amounts in with UpdateSummaryRow. StartGrid must run after BuildSummary because it binds the
 * grid to Summary. Footer totals are summed into the TaxAmount of each configured tax type, shared
 * state that is reset first.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.TaxReports;

public partial class GSTTSummary : Window
{
	public DataTable T;
	/// <summary>
	/// Chooses the grouping: "GST" ignores HSNCODE when matching rows, and "HSN" also copies
	/// HSNCODE into summary rows; it must be set before the window loads.
	/// </summary>
	public string SummaryType;

	/// <summary>
	/// Built by BuildSummary as a clone of T's columns and filled with merged rows; the grid
	/// displays this table, not T.
	/// </summary>
	private DataTable Summary;

	public GSTTSummary()
	{
		InitializeComponent();
		CommonProperties.SetWindowProperties(this);
	}

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		base.Title += $" and {Settings.Country.TaxSystem}";
		HelpBox.ToolTip = Document.GetVisuals();
		try
		{
			// Order matters: StartGrid binds the grid to Summary, so Summary must be built first.
			// Any exception here, including one from an unset T, is shown to the user and the
			// window stays open.
			BuildSummary();
			StartGrid();
			// Totals are summed into TaxAmount on the TaxType objects reached through the static
			// Settings, which outlive this window, so they are reset before the loop.
			TaxType.ResetTaxAmount();
			foreach (DataRow row in Summary.Rows)
			{
				foreach (TaxType taxType in Settings.TaxSystem.TaxTypes)
				{
					// DBNull counts as zero; e.g. summary rows holding 9.00 and 4.50 in a tax
					// field give a footer of 13.50, formatted with NumberFormat.
					taxType.TaxAmount += ((row[taxType.SQLField] != DBNull.Value) ? ((decimal)row[taxType.SQLField]) : 0m);
				}
			}
			foreach (TaxType taxType in Settings.TaxSystem.TaxTypes)
			{
				// GetColumn finds the column that StartGrid created with this SQLField as its
				// FieldName.
				GSTSummary.GetColumn(taxType.SQLField).Footer = taxType.TaxAmount.ToString(Settings.Global.NumberFormat);
			}
			// Redraws the grid so the new footer texts appear.
			GSTSummary.RefreshGrid();
		}
		catch (Exception exc)
		{
			ExceptionMessage.ShowError(exc, base.Title);
		}
		PushFocus();
	}

	public void PushFocus()
	{
		GSTSummary.Focus();
	}

	private void Window_Close(object sender, MouseButtonEventArgs e)
	{
		ExitWindow();
	}

	private void Exit_Click(object sender, RoutedEventArgs e)
	{
		ExitWindow();
	}

	public void ExitWindow()
	{
		// Asks for confirmation; answering No keeps the window open and returns focus to the grid.
		if (AlertBox.MessageBoxEx(base.Title + "\nAre you sure you want to exit !", base.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
		{
			Close();
		}
		else
		{
			PushFocus();
		}
	}

	/// <summary>
	/// Defines the columns in display order, with one decimal column per tax type between Taxable
	/// and the TIN column, then binds the grid to Summary and starts it. Summary must already
	/// exist.
	/// </summary>
	public void StartGrid()
	{
		DGridColumn dGridColumn = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
		dGridColumn.DataType = DGridDataType.DateTime;
		dGridColumn.Header = "Date";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "DATE";
		dGridColumn.FormatString = Settings.Global.DateFormatString;
		GSTSummary.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = "Type";
		dGridColumn.ToolTip = "Document Type";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "DTYPE";
		GSTSummary.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.CheckBox, GSTSummary);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = "L";
		dGridColumn.Footer = "";
		dGridColumn.ToolTip = "Locked";
		dGridColumn.FieldName = "LOCKED";
		// The box is ticked only for the exact string "Y"; any other value shows unticked.
		dGridColumn.GetBool = (string b) => (b == "Y") ? true : false;
		dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
		GSTSummary.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.CheckBox, GSTSummary);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = "R";
		dGridColumn.Footer = "";
		dGridColumn.ToolTip = "Reverse Charge Mechanism [ RCM ]";
		dGridColumn.FieldName = "RCM";
		dGridColumn.GetBool = (string b) => (b == "Y") ? true : false;
		dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
		GSTSummary.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = "Number";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "NUMBER";
		GSTSummary.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = "Particulars";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "PARTY";
		dGridColumn.FillGrid = true;
		GSTSummary.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
		dGridColumn.DataType = DGridDataType.Decimal;
		dGridColumn.Header = "Amount";
		dGridColumn.Footer = "";
		dGridColumn.ToolTip = "Document Amount";
		dGridColumn.FieldName = "AMOUNT";
		dGridColumn.FormatString = Settings.Global.NumberFormat;
		dGridColumn.CoerceDecimal = Utility.CoerceDecimal;
		dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
		GSTSummary.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = "HSN";
		dGridColumn.ToolTip = "HSN Code/SAC";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "HSNCODE";
		GSTSummary.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = Settings.Global.TaxSystem;
		dGridColumn.ToolTip = Settings.Global.TaxSystem + " %";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "GSTNAME";
		dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
		GSTSummary.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
		dGridColumn.DataType = DGridDataType.Decimal;
		dGridColumn.Header = "Taxable";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "TAXABLE";
		dGridColumn.FormatString = Settings.Global.NumberFormat;
		dGridColumn.CoerceDecimal = Utility.CoerceDecimal;
		dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
		GSTSummary.Columns.Add(dGridColumn);
		// One column per configured tax type, bound by SQLField, which must also be a column of T
		// because Summary is cloned from it.
		foreach (TaxType taxType in Settings.TaxSystem.TaxTypes)
		{
			dGridColumn = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
			dGridColumn.DataType = DGridDataType.Decimal;
			dGridColumn.Header = taxType.ShortName;
			dGridColumn.Footer = "";
			dGridColumn.FieldName = taxType.SQLField;
			dGridColumn.FormatString = Settings.Global.NumberFormat;
			dGridColumn.CoerceDecimal = Utility.CoerceDecimal;
			dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
			GSTSummary.Columns.Add(dGridColumn);
		}
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = Settings.Global.CountryTINName;
		dGridColumn.ToolTip = "";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "TIN";
		GSTSummary.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = "POS";
		dGridColumn.ToolTip = "Place of Supply";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "POS";
		GSTSummary.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
		dGridColumn.DataType = DGridDataType.DateTime;
		dGridColumn.Header = "O. Date";
		dGridColumn.ToolTip = "Original\nInvoice Date";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "ODATE";
		dGridColumn.FormatString = Settings.Global.DateFormatString;
		GSTSummary.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = "O. Number";
		dGridColumn.ToolTip = "Original\nInvoice Number";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "ONUMBER";
		GSTSummary.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
		dGridColumn.DataType = DGridDataType.DateTime;
		dGridColumn.Header = "R. Date";
		dGridColumn.ToolTip = "Reference Date";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "RDATE";
		dGridColumn.FormatString = Settings.Global.DateFormatString;
		GSTSummary.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = "R. Number";
		dGridColumn.ToolTip = "Reference Number";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "RNUMBER";
		GSTSummary.Columns.Add(dGridColumn);
		dGridColumn = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
		dGridColumn.DataType = DGridDataType.String;
		dGridColumn.Header = "E. Com";
		dGridColumn.ToolTip = Settings.Global.CountryTINName + "\ne-Commerce";
		dGridColumn.Footer = "";
		dGridColumn.FieldName = "ECOM";
		GSTSummary.Columns.Add(dGridColumn);
		GSTSummary.BrowseData = new BrowseTable(GSTSummary, Summary);
		GSTSummary.Start();
	}

	private void View_Click(object sender, RoutedEventArgs e)
	{
		// Does nothing on an empty grid except return focus.
		if (!GSTSummary.HasRows())
		{
			PushFocus();
			return;
		}
		try
		{
			int transID = 0;
			int documentID = 0;
			DataRow currentDataRow = GSTSummary.GetCurrentDataRow();
			// A zero, negative or DBNull id leaves the default 0, and the document opens only when
			// both ids are positive. The casts need these columns to hold int values.
			if (currentDataRow["TRANS"] != DBNull.Value && (int)currentDataRow["TRANS"] > 0)
			{
				transID = (int)currentDataRow["TRANS"];
			}
			if (currentDataRow["DOCUMENT"] != DBNull.Value && (int)currentDataRow["DOCUMENT"] > 0)
			{
				documentID = (int)currentDataRow["DOCUMENT"];
			}
			if (transID > 0 && documentID > 0)
			{
				DocumentView.ViewDocument(Document.GetDocument(documentID), DocumentClass.Regular, transID, this, true);
			}
		}
		catch (Exception exc)
		{
			ExceptionMessage.ShowError(exc, base.Title);
		}
		PushFocus();
	}

	/// <summary>
	/// Splits T into runs of consecutive rows with equal TRANS and passes each run's first and last
	/// index to ReadReportDocument. E.g. TRANS values 5, 5, 7 give ReadReportDocument(0, 1) when i
	/// reaches 2, then ReadReportDocument(2, 2) after the loop. Nothing is sorted here, so a TRANS
	/// that reappears later forms a separate run with its own summary rows.
	/// </summary>
	public void BuildSummary()
	{
		// Clone copies the columns but no rows, so calling this again replaces earlier results.
		Summary = T.Clone();
		int startIndex = 0;
		int endIndex = startIndex;
		int count = T.Rows.Count;
		// With no rows, the loop and the final call are skipped and Summary stays empty.
		int currentTrans = ((count > 0) ? ((int)T.Rows[0]["TRANS"]) : 0);
		for (int i = 0; i < count; i++)
		{
			if ((int)T.Rows[i]["TRANS"] != currentTrans)
			{
				ReadReportDocument(startIndex, endIndex);
				startIndex = i;
				endIndex = i;
				currentTrans = (int)T.Rows[startIndex]["TRANS"];
			}
			else
			{
				endIndex = i;
			}
		}
		// No later TRANS change flushes the last run, so it is handled here.
		if (count > 0)
		{
			ReadReportDocument(startIndex, endIndex);
		}
	}

	/// <summary>
	/// Merges rows StartRow through EndRow, inclusive, into Summary. rowIndex is the Summary count
	/// before this run, so GetSummaryRow searches only rows added for this run and lines from
	/// different runs never merge. E.g. two lines with HSNCODE 1001, the same GSTNAME and taxable
	/// 100 and 50 yield one row with taxable 150.
	/// </summary>
	public void ReadReportDocument(int StartRow, int EndRow)
	{
		int rowIndex = Summary.Rows.Count;
		for (int i = StartRow; i <= EndRow; i++)
		{
			DataRow row = T.Rows[i];
			// DBNull becomes an empty string so that missing codes compare equal.
			string hsncode = ((row["HSNCODE"] != DBNull.Value) ? ((string)row["HSNCODE"]) : "");
			string gstname = ((row["GSTNAME"] != DBNull.Value) ? ((string)row["GSTNAME"]) : "");
			DataRow dataRow = GetSummaryRow(rowIndex, hsncode, gstname);
			if (dataRow == null)
			{
				dataRow = AddSummaryRow(row);
			}
			UpdateSummaryRow(row, dataRow);
		}
	}

	/// <summary>
	/// Returns the first row from StartRow onward whose GSTNAME matches and, unless SummaryType is
	/// "GST", whose HSNCODE also matches. Null and empty strings count as equal, and null is
	/// returned when nothing matches.
	/// </summary>
	private DataRow GetSummaryRow(int StartRow, string HSNCode, string GSTName)
	{
		DataRow result = null;
		for (int i = StartRow; i < Summary.Rows.Count; i++)
		{
			bool hsnMatched = false;
			DataRow dataRow = Summary.Rows[i];
			string rowHSNCode = ((dataRow["HSNCODE"] != DBNull.Value) ? ((string)dataRow["HSNCODE"]) : "");
			string rowGSTName = ((dataRow["GSTNAME"] != DBNull.Value) ? ((string)dataRow["GSTNAME"]) : "");
			if (string.IsNullOrEmpty(rowHSNCode) && string.IsNullOrEmpty(HSNCode))
			{
				hsnMatched = true;
			}
			else if (rowHSNCode == HSNCode)
			{
				hsnMatched = true;
			}
			// In GST mode, rows with different HSN codes still merge when their GSTNAME matches.
			if (!(SummaryType == "GST") && !hsnMatched)
			{
				continue;
			}
			if (string.IsNullOrEmpty(rowGSTName) && string.IsNullOrEmpty(GSTName))
			{
				result = dataRow;
				break;
			}
			if (rowGSTName == GSTName)
			{
				result = dataRow;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Appends a row whose descriptive fields come from the first source line of its group; later
	/// merged lines do not change them.
	/// </summary>
	private DataRow AddSummaryRow(DataRow SR)
	{
		DataRow dataRow = Summary.NewRow();
		dataRow["TRANS"] = SR["TRANS"];
		dataRow["DOCUMENT"] = SR["DOCUMENT"];
		dataRow["DATE"] = SR["DATE"];
		dataRow["DTYPE"] = SR["DTYPE"];
		dataRow["LOCKED"] = SR["LOCKED"];
		dataRow["RCM"] = SR["RCM"];
		dataRow["NUMBER"] = SR["NUMBER"];
		dataRow["PARTY"] = SR["PARTY"];
		dataRow["AMOUNT"] = SR["AMOUNT"];
		dataRow["TIN"] = SR["TIN"];
		dataRow["POS"] = SR["POS"];
		dataRow["ODATE"] = SR["ODATE"];
		dataRow["ONUMBER"] = SR["ONUMBER"];
		dataRow["RDATE"] = SR["RDATE"];
		dataRow["RNUMBER"] = SR["RNUMBER"];
		dataRow["ECOM"] = SR["ECOM"];
		// HSNCODE is copied only in HSN mode, so in GST mode the HSN cell stays empty on a row
		// that may combine several codes.
		if (SummaryType == "HSN")
		{
			dataRow["HSNCODE"] = SR["HSNCODE"];
		}
		dataRow["GSTNAME"] = SR["GSTNAME"];
		// Amounts start at zero rather than DBNull because UpdateSummaryRow unboxes them as
		// decimal before adding.
		dataRow["TAXABLE"] = 0;
		foreach (TaxType taxType in Settings.TaxSystem.TaxTypes)
		{
			dataRow[taxType.SQLField] = 0;
		}
		Summary.Rows.Add(dataRow);
		return dataRow;
	}

	/// <summary>
	/// Adds TAXABLE and each tax field of S onto D, treating DBNull in S as zero; e.g. D TAXABLE
	/// 100 plus S TAXABLE 50 leaves 150. D's fields must already be non-null decimals, as
	/// AddSummaryRow leaves them.
	/// </summary>
	public void UpdateSummaryRow(DataRow S, DataRow D)
	{
		D["TAXABLE"] = (decimal)D["TAXABLE"] + ((S["TAXABLE"] != DBNull.Value) ? ((decimal)S["TAXABLE"]) : 0m);
		foreach (TaxType taxType in Settings.TaxSystem.TaxTypes)
		{
			D[taxType.SQLField] = (decimal)D[taxType.SQLField] + ((S[taxType.SQLField] != DBNull.Value) ? ((decimal)S[taxType.SQLField]) : 0m);
		}
	}
}

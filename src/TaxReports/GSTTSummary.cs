/*
 * Builds a per-document tax summary from the caller-supplied transaction table T and shows it in a
 * grid, with each tax type's total in the footers. On load, BuildSummary splits T into runs of
 * rows that share one TRANS value. Within each run it merges rows with the same rate name, and
 * also the same code when SummaryType is "HSN", into one summary row whose taxable and tax amounts
 * are summed. StartGrid then binds the finished Summary table, so it must run after BuildSummary.
 * The View button opens the source document of the selected row using its TRANS and DOCUMENT
 * values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using Dorleno.Properties;

namespace Dorleno.TaxReports
{
	/* GST Transactions Summary Report */
	/// <summary>
	/// Interaction logic for GSTTSummary.xaml
	/// </summary>

	public partial class GSTTSummary : Window
	{
		/// <summary>
		/// Schema copy of T that holds the merged rows; it stays null until BuildSummary runs, and
		/// StartGrid binds the grid to it.
		/// </summary>
		private DataTable Summary;
		public GSTTSummary()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Title = Title + " and " + Settings.Country.TaxSystem;
			HelpBox.ToolTip = Document.GetVisuals();
			try
			{
				BuildSummary();
				StartGrid();

				/* Get GST Summary */
				TaxType.ResetTaxAmount();
				// The loop adds onto each TaxType's existing TaxAmount, so the reset call above
				// must come before it. Summing Summary gives the same totals as summing T, because
				// merging only regroups amounts, and a DBNull cell counts as 0.
				foreach (DataRow r in Summary.Rows)
				{
					foreach (TaxType T in Settings.TaxSystem.TaxTypes)
					{
						T.TaxAmount = T.TaxAmount + (r[T.SQLField] != DBNull.Value ? (decimal)r[T.SQLField] : 0);
					}
				}

				foreach (TaxType T in Settings.TaxSystem.TaxTypes)
				{
					// Each tax column was registered under its SQLField in StartGrid, so the
					// footer lookup by that name finds the matching column.
					GSTSummary.GetColumn(T.SQLField).Footer = T.TaxAmount.ToString(Settings.Global.NumberFormat);
				}

				GSTSummary.RefreshGrid();
			}
			catch (Exception ex)
			{
				ExceptionMessage.ShowError(ex, Title);
			}
			// Focus returns to the grid even when loading failed.
			PushFocus();
		}

		/// <summary>
		/// Source rows, set by the caller before the window loads. Rows of one document must be
		/// adjacent, TRANS must be an int, and TAXABLE and every tax SQLField column must hold
		/// decimals or DBNull, because the summary code casts them directly.
		/// </summary>
		public System.Data.DataTable T;
		/// <summary>
		/// Selects the grouping: "GST" merges a document's rows by rate name alone, "HSN" merges
		/// them by code and rate name together, and only "HSN" keeps the code in the summary rows.
		/// </summary>
		public string SummaryType;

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

		public void ExitWindow() // Close the Window
		{
			// Closing needs a Yes; any other answer leaves the window open and returns focus to
			// the grid.
			MessageBoxResult R = AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", Title, MessageBoxButton.YesNo, MessageBoxImage.Warning, false);
			if (R == MessageBoxResult.Yes)
			{
				this.Close();
				return;
			}
			PushFocus();
		}

		public void StartGrid()
		{
			DGridColumn G;

			G = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
			G.DataType = DGridDataType.DateTime;
			G.Header = "Date";
			G.Footer = "";
			G.FieldName = "DATE";
			G.FormatString = Settings.Global.DateFormatString;
			GSTSummary.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
			G.DataType = DGridDataType.String;
			G.Header = "Type";
			G.ToolTip = "Document Type";
			G.Footer = "";
			G.FieldName = "DTYPE";
			GSTSummary.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.CheckBox, GSTSummary);
			G.DataType = DGridDataType.String;
			G.Header = "L";
			G.Footer = "";
			G.ToolTip = "Locked";
			G.FieldName = "LOCKED";
			// The source values are strings, and only "Y" ticks the box; any other string,
			// including an empty one, shows unticked.
			G.GetBool = delegate (String b) { return b == "Y" ? true : false; };
			G.HorizontalContentAlignment = HorizontalAlignment.Center;
			GSTSummary.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.CheckBox, GSTSummary);
			G.DataType = DGridDataType.String;
			G.Header = "R";
			G.Footer = "";
			G.ToolTip = "Reverse Charge Mechanism [ RCM ]";
			G.FieldName = "RCM";
			G.GetBool = delegate (String b) { return b == "Y" ? true : false; };
			G.HorizontalContentAlignment = HorizontalAlignment.Center;
			GSTSummary.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
			G.DataType = DGridDataType.String;
			G.Header = "Number";
			G.Footer = "";
			G.FieldName = "NUMBER";
			GSTSummary.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
			G.DataType = DGridDataType.String;
			G.Header = "Particulars";
			G.Footer = "";
			G.FieldName = "PARTY";
			G.FillGrid = true;
			GSTSummary.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
			G.DataType = DGridDataType.Decimal;
			G.Header = "Amount";
			G.Footer = "";
			G.ToolTip = "Document Amount";
			G.FieldName = "AMOUNT";
			G.FormatString = Settings.Global.NumberFormat;
			G.CoerceDecimal = Utility.CoerceDecimal;
			G.HorizontalContentAlignment = HorizontalAlignment.Right;
			GSTSummary.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
			G.DataType = DGridDataType.String;
			G.Header = "HSN";
			G.ToolTip = "HSN Code/SAC";
			G.Footer = "";
			G.FieldName = "HSNCODE";
			GSTSummary.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
			G.DataType = DGridDataType.String;
			G.Header = Settings.Global.TaxSystem;
			G.ToolTip = Settings.Global.TaxSystem + " %";
			G.Footer = "";
			G.FieldName = "GSTNAME";
			G.HorizontalContentAlignment = HorizontalAlignment.Right;
			GSTSummary.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
			G.DataType = DGridDataType.Decimal;
			G.Header = "Taxable";
			G.Footer = "";
			G.FieldName = "TAXABLE";
			G.FormatString = Settings.Global.NumberFormat;
			G.CoerceDecimal = Utility.CoerceDecimal;
			G.HorizontalContentAlignment = HorizontalAlignment.Right;
			GSTSummary.Columns.Add(G);

			// Adds one decimal column per configured tax type, keyed by its SQLField, so T and
			// Summary must contain a column of that name for every tax type. Inside this loop T is
			// the TaxType, which hides the DataTable field of the same name.
			foreach (TaxType T in Settings.TaxSystem.TaxTypes)
			{
				G = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
				G.DataType = DGridDataType.Decimal;
				G.Header = T.ShortName;
				G.Footer = "";
				G.FieldName = T.SQLField;
				G.FormatString = Settings.Global.NumberFormat;
				G.CoerceDecimal = Utility.CoerceDecimal;
				G.HorizontalContentAlignment = HorizontalAlignment.Right;
				GSTSummary.Columns.Add(G);
			}

			G = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
			G.DataType = DGridDataType.String;
			G.Header = Settings.Global.CountryTINName;
			G.ToolTip = "";
			G.Footer = "";
			G.FieldName = "TIN";
			GSTSummary.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
			G.DataType = DGridDataType.String;
			G.Header = "POS";
			G.ToolTip = "Place of Supply";
			G.Footer = "";
			G.FieldName = "POS";
			GSTSummary.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
			G.DataType = DGridDataType.DateTime;
			G.Header = "O. Date";
			G.ToolTip = "Original\nInvoice Date";
			G.Footer = "";
			G.FieldName = "ODATE";
			G.FormatString = Settings.Global.DateFormatString;
			GSTSummary.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
			G.DataType = DGridDataType.String;
			G.Header = "O. Number";
			G.ToolTip = "Original\nInvoice Number";
			G.Footer = "";
			G.FieldName = "ONUMBER";
			GSTSummary.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
			G.DataType = DGridDataType.DateTime;
			G.Header = "R. Date";
			G.ToolTip = "Reference Date";
			G.Footer = "";
			G.FieldName = "RDATE";
			G.FormatString = Settings.Global.DateFormatString;
			GSTSummary.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
			G.DataType = DGridDataType.String;
			G.Header = "R. Number";
			G.ToolTip = "Reference Number";
			G.Footer = "";
			G.FieldName = "RNUMBER";
			GSTSummary.Columns.Add(G);

			G = new DGridColumn(DGridColumnType.TextBox, GSTSummary);
			G.DataType = DGridDataType.String;
			G.Header = "E. Com";
			G.ToolTip = Settings.Global.CountryTINName + "\ne-Commerce";
			G.Footer = "";
			G.FieldName = "ECOM";
			GSTSummary.Columns.Add(G);

			// The grid browses the merged Summary table, not T, so BuildSummary must already have
			// filled it.
			GSTSummary.BrowseData = new BrowseTable(GSTSummary, Summary);
			GSTSummary.Start(); // All Columns Defined
		}

		private void View_Click(object sender, RoutedEventArgs e)
		{
			if (GSTSummary.HasRows())
			{
				try
				{
					int TRANSID = 0;
					int DOCCLASS = 0;
					DataRow R = GSTSummary.GetCurrentDataRow();
					// A summary row carries TRANS and DOCUMENT copied from the first source row of
					// its group, so any merged row leads back to its document. A DBNull or
					// non-positive value leaves that ID at 0, and then nothing opens.
					if (R["TRANS"] != DBNull.Value && (int)R["TRANS"] > 0) TRANSID = (int)R["TRANS"];
					if (R["DOCUMENT"] != DBNull.Value && (int)R["DOCUMENT"] > 0) DOCCLASS = (int)R["DOCUMENT"];
					if (TRANSID > 0 && DOCCLASS > 0)
					{
						DocumentView.ViewDocument(Document.GetDocument(DOCCLASS), DocumentClass.Regular, TRANSID, this, true);
					}
				}
				catch (Exception ex)
				{
					ExceptionMessage.ShowError(ex, Title);
				}
			}
			PushFocus();
		}

		public void BuildSummary()
		{
			// Clone copies columns only, so Summary starts empty with T's schema. The loop walks T
			// once, widening the range [StartRow, EndRow] while TRANS stays the same and reading
			// the range when it changes; for example, TRANS values 7,7,9 give ranges [0,1] and
			// then [2,2]. A document whose rows are not adjacent is summarised once per run.
			Summary = T.Clone();
			int StartRow = 0;
			int EndRow = StartRow;
			int N = T.Rows.Count;
			// With no rows, both the loop and the final read are skipped, which leaves Summary
			// empty.
			int PriorDocID = N > 0 ? (int)T.Rows[0]["TRANS"] : 0;
			for (int I = 0; I < N; I++)
			{
				if ((int)T.Rows[I]["TRANS"] != PriorDocID)
				{
					ReadReportDocument(StartRow, EndRow);
					StartRow = I;
					EndRow = I;
					PriorDocID = (int)T.Rows[StartRow]["TRANS"];
				}
				else
				{
					EndRow = I;
				}
			}
			// The last run has no later TRANS change to trigger its read, so it is read here.
			if (N > 0)
				ReadReportDocument(StartRow, EndRow);
		}

		public void ReadReportDocument(int StartRow, int EndRow)
		{
			// Count is taken before this run adds any rows, so matching searches only the summary
			// rows of the current document and never merges rows across documents.
			int N = Summary.Rows.Count;
			for (int I = StartRow; I <= EndRow; I++)
			{
				DataRow S = T.Rows[I];
				// A null code or rate name becomes an empty string so it can be compared with the
				// values already in Summary.
				string HSNC = S["HSNCODE"] != DBNull.Value ? (string)S["HSNCODE"] : "";
				string GSTN = S["GSTNAME"] != DBNull.Value ? (string)S["GSTNAME"] : "";
				DataRow D = GetSummaryRow(N, HSNC, GSTN);
				if (D == null) D = AddSummaryRow(S);
				UpdateSummaryRow(S, D);
			}
		}

		/// <summary>
		/// Returns the first summary row at or after StartRow that matches, or null if none does.
		/// The code matches when both sides are empty or equal, but it is ignored in "GST" mode;
		/// the rate name must match in every mode. Example: rows (A, 5%), (B, 5%) and (A, 12%) in
		/// one document give two summary rows in "GST" mode and three in "HSN" mode.
		/// </summary>
		private DataRow GetSummaryRow(int StartRow, string HSNCode, string GSTName)
		{
			DataRow D = null;
			for (int I = StartRow; I < Summary.Rows.Count; I++)
			{
				bool FR = false;
				DataRow R = Summary.Rows[I];
				string DHSN = R["HSNCODE"] != DBNull.Value ? (string)R["HSNCODE"] : "";
				string DGST = R["GSTNAME"] != DBNull.Value ? (string)R["GSTNAME"] : "";

				if (string.IsNullOrEmpty(DHSN) && string.IsNullOrEmpty(HSNCode))
				{
					FR = true;
				}
				else if (DHSN == HSNCode)
				{
					FR = true;
				}
				if (SummaryType == "GST" || FR)
				{
					if (string.IsNullOrEmpty(DGST) && string.IsNullOrEmpty(GSTName))
					{
						D = R;
						break;
					}
					else if (DGST == GSTName)
					{
						D = R;
						break;
					}
				}
			}
			return D;
		}

		/// <summary>
		/// Copies the document's header columns from the first source row of a new group. Outside
		/// "HSN" mode HSNCODE stays DBNull, so groups keyed by rate name show no code.
		/// </summary>
		private DataRow AddSummaryRow(DataRow SR)
		{
			DataRow D = Summary.NewRow();
			D["TRANS"] = SR["TRANS"];
			D["DOCUMENT"] = SR["DOCUMENT"];
			D["DATE"] = SR["DATE"];
			D["DTYPE"] = SR["DTYPE"];
			D["LOCKED"] = SR["LOCKED"];
			D["RCM"] = SR["RCM"];
			D["NUMBER"] = SR["NUMBER"];
			D["PARTY"] = SR["PARTY"];
			D["AMOUNT"] = SR["AMOUNT"];
			D["TIN"] = SR["TIN"];
			D["POS"] = SR["POS"];
			D["ODATE"] = SR["ODATE"];
			D["ONUMBER"] = SR["ONUMBER"];
			D["RDATE"] = SR["RDATE"];
			D["RNUMBER"] = SR["RNUMBER"];
			D["ECOM"] = SR["ECOM"];
			if (SummaryType == "HSN") D["HSNCODE"] = SR["HSNCODE"];
			D["GSTNAME"] = SR["GSTNAME"];
			// Zeroing the amounts is required because UpdateSummaryRow casts the current value to
			// decimal, and that cast would throw on DBNull.
			D["TAXABLE"] = 0;
			foreach (TaxType T in Settings.TaxSystem.TaxTypes)
				D[T.SQLField] = 0;
			Summary.Rows.Add(D);
			return D;
		}

		/// <summary>
		/// Adds S's taxable and tax amounts onto D, treating DBNull in S as 0; for example, taxable
		/// values of 100 and then 250 leave D at 350.
		/// </summary>
		public void UpdateSummaryRow(DataRow S, DataRow D)
		{
			D["TAXABLE"] = (decimal)D["TAXABLE"] + (S["TAXABLE"] != DBNull.Value ? (decimal)S["TAXABLE"] : 0);
			foreach (TaxType T in Settings.TaxSystem.TaxTypes)
			{
				D[T.SQLField] = (decimal)D[T.SQLField] + (S[T.SQLField] != DBNull.Value ? (decimal)S[T.SQLField] : 0);
			}
		}
	}
}

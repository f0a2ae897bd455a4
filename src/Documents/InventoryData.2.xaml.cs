/*
 * Shows, read-only, the inventory lines of one transaction. When the window loads it writes a
 * header from Params, builds the DataTable T, binds the InvDataGrid columns to T's fields through
 * a BrowseTable, and then fills T from SQL Server and redraws the grid. Each row's rate is worked
 * out in code after the query. Escape or the OK button closes the window.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Data.SqlClient;

namespace Dorleno.Documents
{
	public partial class InventoryData : Window
	{
		/// <summary>
		/// Created by BuildTable, bound to the grid by StartGrid and filled by GetInventoryData.
		/// Its column names must match both the FieldName values in StartGrid and the aliases in
		/// the query.
		/// </summary>
		DataTable T;

		/// <summary>
		/// Must be assigned before the window loads, because Window_Loaded reads DocumentName,
		/// Date, Number and ID from it outside any try block.
		/// </summary>
		public ReportParams Params;

		public InventoryData()
		{
			InitializeComponent();

			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			SolidColorBrush brush = AllColors.LabelBrush;

			// Read from the innermost call outward: the title at 16 pt, two line breaks, then the
			// Document, Date and Number lines at 11 pt, each on its own line.
			InlinesBuilder.AddText(InlinesBuilder.AddLineBreak(InlinesBuilder.AddText(InlinesBuilder.AddLineBreak(InlinesBuilder.AddText(InlinesBuilder.AddLineBreak(InlinesBuilder.AddLineBreak(InlinesBuilder.AddText(Info, "Inventory Data", FontStyles.Normal, FontWeights.ExtraLight, brush, 16, "Arial")))
                , "Document : " + Params.DocumentName, FontStyles.Normal, FontWeights.Normal, brush, 11, "Arial")), "Date : " + Params.Date.ToString(Settings.Global.DateFormatString), FontStyles.Normal, FontWeights.Normal, brush, 11, "Arial"))
                , "Number : " + Params.Number, FontStyles.Normal, FontWeights.Normal, brush, 11, "Arial");

			try
			{
				// BuildTable must run first, because StartGrid wraps T in a BrowseTable.
				BuildTable();
				StartGrid();
			}
			catch (Exception ex)
			{
				// After this error is shown, loading still goes on to GetInventoryData below.
				this.Invalidate();
				ExceptionMessage.ShowError(ex, Title);
			}

			// Not awaited, so Window_Loaded returns while the query runs. GetInventoryData catches
			// and reports its own exceptions.
			GetInventoryData();
		}

        private void OK_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		public void BuildTable()
		{
			T = new DataTable();

			DataColumn column = new DataColumn("GOODS", typeof(string));
			T.Columns.Add(column);

			column = new DataColumn("BATCH", typeof(string));
			T.Columns.Add(column);

			column = new DataColumn("EXPIRY", typeof(DateTime));
			T.Columns.Add(column);

			column = new DataColumn("UNIT", typeof(string));
			T.Columns.Add(column);

			column = new DataColumn("QUANTITY", typeof(decimal));
			T.Columns.Add(column);

			column = new DataColumn("FREE", typeof(string));
			T.Columns.Add(column);

			column = new DataColumn("RATE", typeof(decimal));
			T.Columns.Add(column);

			column = new DataColumn("AMOUNT", typeof(decimal));
			T.Columns.Add(column);

			column = new DataColumn("DISCOUNT", typeof(decimal));
			T.Columns.Add(column);

			column = new DataColumn("NET", typeof(decimal));
			T.Columns.Add(column);
		}

		public void PushFocus()
		{
			InvDataGrid.Focus();
		}

		public void StartGrid()
		{
			DGridColumn column = new DGridColumn(DGridColumnType.TextBox, InvDataGrid);
			column.DataType = DGridDataType.String;
			column.Header = "Item";
			column.Footer = "";
			column.FieldName = "GOODS";
			column.FillGrid = true;
			InvDataGrid.Columns.Add(column);

			column = new DGridColumn(DGridColumnType.TextBox, InvDataGrid);
			column.DataType = DGridDataType.String;
			column.Header = "Batch";
			column.Footer = "";
			column.FieldName = "BATCH";
			InvDataGrid.Columns.Add(column);

			column = new DGridColumn(DGridColumnType.TextBox, InvDataGrid);
			column.DataType = DGridDataType.DateTime;
			column.Header = "Expiry";
			column.ToolTip = "Date of Expiry";
			column.Footer = "";
			column.FieldName = "EXPIRY";
			// The MonthYear and YearMonth settings show only the month and year. Any other setting
			// falls back to the country's full date format.
			switch (Settings.Global.DateFormat)
			{
				case DateFormat.MonthYear:
					column.FormatString = "MM-yyyy";
					break;

				case DateFormat.YearMonth:
					column.FormatString = "yyyy-MM";
					break;

				default:
					column.FormatString = Settings.Country.DateFormat;
					break;
			}
			InvDataGrid.Columns.Add(column);

			column = new DGridColumn(DGridColumnType.TextBox, InvDataGrid);
			column.DataType = DGridDataType.String;
			column.Header = "Unit";
			column.Footer = "";
			column.FieldName = "UNIT";
			InvDataGrid.Columns.Add(column);

			column = new DGridColumn(DGridColumnType.TextBox, InvDataGrid);
			column.DataType = DGridDataType.Decimal;
			column.Header = "Quantity";
			column.FieldName = "QUANTITY";
			column.Decimals = Settings.Global.QuantityDecimals;
			column.FormatString = Settings.Global.QuantityFormat;
			column.HorizontalContentAlignment = HorizontalAlignment.Right;
			InvDataGrid.Columns.Add(column);

			column = new DGridColumn(DGridColumnType.CheckBox, InvDataGrid);
			column.DataType = DGridDataType.String;
			column.Header = "F";
			column.ToolTip = "Free of Cost";
			column.FieldName = "FREE";
			column.GetBool = (string g) =>
			{
				// Only "Y" shows as ticked. Any other value, null included, shows as unticked.
				return (g == "Y") ? true : false;
			};
			// Clicks are turned off, so the grid only displays the flag and cannot change it.
			column.AllowMouseClick = false;
			column.VerticalContentAlignment = VerticalAlignment.Center;
			column.HorizontalContentAlignment = HorizontalAlignment.Center;
			InvDataGrid.Columns.Add(column);

			column = new DGridColumn(DGridColumnType.TextBox, InvDataGrid);
			column.DataType = DGridDataType.Decimal;
			column.Header = "Rate";
			column.Footer = "";
			column.FieldName = "RATE";
			column.FormatString = Settings.Global.NumberFormat;
			column.CoerceDecimal = Utility.CoerceDecimal;
			column.HorizontalContentAlignment = HorizontalAlignment.Right;
			InvDataGrid.Columns.Add(column);

			column = new DGridColumn(DGridColumnType.TextBox, InvDataGrid);
			column.DataType = DGridDataType.Decimal;
			column.Header = "Amount";
			column.Footer = "";
			column.FieldName = "AMOUNT";
			column.FormatString = Settings.Global.NumberFormat;
			column.CoerceDecimal = Utility.CoerceDecimal;
			column.HorizontalContentAlignment = HorizontalAlignment.Right;
			InvDataGrid.Columns.Add(column);

			column = new DGridColumn(DGridColumnType.TextBox, InvDataGrid);
			column.DataType = DGridDataType.Decimal;
			column.Header = "Discount";
			column.Footer = "";
			column.FieldName = "DISCOUNT";
			column.FormatString = Settings.Global.NumberFormat;
			column.CoerceDecimal = Utility.CoerceDecimal;
			column.HorizontalContentAlignment = HorizontalAlignment.Right;
			InvDataGrid.Columns.Add(column);

			column = new DGridColumn(DGridColumnType.TextBox, InvDataGrid);
			column.DataType = DGridDataType.Decimal;
			column.Header = "Net";
			column.Footer = "";
			column.FieldName = "NET";
			column.FormatString = Settings.Global.NumberFormat;
			column.CoerceDecimal = Utility.CoerceDecimal;
			column.HorizontalContentAlignment = HorizontalAlignment.Right;
			InvDataGrid.Columns.Add(column);

			// The grid reads its rows from T through this BrowseTable, and passes key presses to
			// ProcessKey.
			InvDataGrid.BrowseData = new BrowseTable(InvDataGrid, T);
			InvDataGrid.ProcessKey = ProcessKey;
			InvDataGrid.Start();
		}

		/// <summary>
		/// Returns true, meaning the key was handled, only for Escape, which closes the window.
		/// Every other key returns false.
		/// </summary>
		public bool ProcessKey(DGrid Grid, Key Key)
		{
			bool processed = false;
			if (Key == Key.Escape)
			{
				Close();
				processed = true;
			}
			return processed;
		}

		public async Task<bool> GetInventoryData()
		{
			bool success = false;
			// The message and wait indicator stay visible until the finally block hides them.
			Message.Visibility = Visibility.Visible;
			Wait.StartWait();

			SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                // UNIT is the main unit when DIVISION is 'N' and the division unit otherwise.
                // QUANTITY is divided by CONVERSION unless DIVISION is 'Y' or CONVERSION is 0. For
                // example, 24 with conversion 12 and DIVISION 'N' gives 2. AMOUNT and DISCOUNT are
                // 0 unless AMDPOSTED is 'Y'. RATE comes back as 0 and is filled in below.
                SqlCommand command = new SqlCommand("SELECT G.NAME AS GOODS, B.NAME AS BATCH, B.EXPDATE AS EXPIRY, IIF(IV.DIVISION = 'N', U.UNIT, U.DIVISION) AS UNIT, IIF(IV.DIVISION = 'Y', IV.QUANTITY, IIF(I.CONVERSION = 0, IV.QUANTITY, IV.QUANTITY / I.CONVERSION)) AS QUANTITY, IV.FREE, 0 AS RATE, IIF(IV.AMDPOSTED = 'Y', IV.AMOUNT, 0) AS AMOUNT, IIF(IV.AMDPOSTED = 'Y', IV.DPOSTED, 0) AS DISCOUNT, IV.NET " +
                    "FROM ONEX.INVTRANS AS IV INNER JOIN ONEX.INVENTORY AS I ON IV.INVENTORY = I.ID INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID " +
                    "WHERE IV.TRANS = @TRANS ORDER BY IV.SNO;", Connection);
                // The transaction ID is passed as a parameter, not joined into the SQL text.
                command.Parameters.AddWithValue("@TRANS", Params.ID);
                // Copies the rows into the existing T, so the BrowseTable keeps pointing at the
                // same table.
                Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(command)), T);

                foreach (DataRow row in T.Rows)
				{
					decimal rate = 0;
					decimal quantity = (decimal)row["QUANTITY"];
					decimal amount = (decimal)row["AMOUNT"];
					// Rate is amount divided by quantity, rounded by RateRoundOff. For example,
					// 150 / 4 = 37.5 before rounding. A zero or negative quantity or amount leaves
					// the rate at 0, which also avoids dividing by zero.
					if (quantity > 0 && amount > 0)
						rate = Rounding.GetRounded(amount / quantity, Settings.Global.RateRoundOff);

					row["RATE"] = rate;
				}
				success = true;
			}
			catch (Exception ex)
			{
				success = false;
                ExceptionMessage.ShowError(ex, Title);
            }
			finally
			{
				// Runs on success and failure alike, so the connection is closed and OK becomes
				// usable only once loading has ended.
				ConnectionString.CloseConnection(Connection);
				Wait.StopWait();
				Message.Visibility = Visibility.Hidden;
				OKButton.IsEnabled = true;
			}
			if (success)
			{
				// On success, redraws the grid from the filled T and moves focus to it.
				InvDataGrid.Reset();
				PushFocus();
			}
			return success;
		}
	}
}

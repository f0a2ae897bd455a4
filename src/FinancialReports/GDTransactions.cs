/*
 * Shows, in a window, the transactions of one goods item as a browsable grid, optionally narrowed
 * to one related entity. The caller fills Params before the window loads. Window_Loaded copies
 * those values into the header controls and then calls StartGrid. StartGrid defines the columns,
 * attaches an SQL browse source filtered by GetFilter, and starts the grid. View_Click reads the
 * hidden TRANS and DOCUMENT values of the current row to open the source document.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.FinancialReports {

    public partial class GDTransactions : Window {

        /// <summary>
        /// Must be set before the window loads, since Window_Loaded and StartGrid read it
        /// throughout; if it is null, the first read in Window_Loaded throws and the error is shown
        /// instead of the grid.
        /// </summary>
        public GDRParams Params;

        public GDTransactions() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            try {
                MinWidth = Params.MinWidth + 48;
                // With GoodsDocumentReport at None the title is just the report name; otherwise it
                // reads "ReportName - Entity - EntityName".
                Title = Params.ReportName + (Params.GoodsDocumentReport != GoodsDocumentReport.None ? " - " + Params.Entity + " - " + Params.EntityName : "");
                TType.Text = Params.Transaction;
                From.OriginalDate = Params.From;
                To.OriginalDate = Params.To;
                LocationName.Text = Params.Location;
                Goods.Text = Params.GoodsName;
                // Runs after the header controls are filled; any failure here or above is caught
                // and shown with the current title, leaving the window open without data.
                StartGrid();
            } catch (Exception ex) {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e) {
            Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Public so that other code can return keyboard focus to the grid as well.
        /// </summary>
        public void PushFocus() {
            GDTGrid.Focus();
        }

        /// <summary>
        /// Appends columns in display order without clearing first, so a second call would add
        /// every column again. Where Function is set, the text is an SQL expression that ends in
        /// "AS FieldName", so the database computes that column; columns without a Function are
        /// read by FieldName directly.
        /// </summary>
        public void StartGrid() {
            DGridColumn DGC;
            DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
            DGC.DataType = DGridDataType.DateTime;
            DGC.Header = "Date";
            DGC.Footer = "";
            DGC.FieldName = "DATE";
            DGC.FormatString = Settings.Global.DateFormatString;
            GDTGrid.Columns.Add(DGC);
            DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
            DGC.DataType = DGridDataType.String;
            DGC.Header = "Type";
            DGC.ToolTip = "Document Type";
            DGC.Footer = "";
            DGC.FieldName = "DTYPE";
            // The document type name is looked up per row from the DOCUMENT id.
            DGC.Function = "ONEX.GETDTYPE (DOCUMENT) AS DTYPE";
            GDTGrid.Columns.Add(DGC);
            DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
            DGC.DataType = DGridDataType.String;
            DGC.Header = "Number";
            DGC.Footer = "";
            DGC.FieldName = "NUMBER";
            GDTGrid.Columns.Add(DGC);
            DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
            DGC.DataType = DGridDataType.String;
            DGC.Header = "Particulars";
            DGC.Footer = "";
            DGC.FieldName = "PARTY";
            DGC.Function = "ONEX.GETACCOUNT (ACCOUNT) AS PARTY";
            DGC.FillGrid = true;
            GDTGrid.Columns.Add(DGC);
            DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
            DGC.DataType = DGridDataType.String;
            DGC.Header = "Unit";
            DGC.Footer = "";
            DGC.FieldName = "UNIT";
            DGC.Function = "ONEX.GETGOODSUNITNAME (GOODS, DIVISION) AS UNIT";
            GDTGrid.Columns.Add(DGC);
            DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "Quantity";
            DGC.Footer = "";
            DGC.FieldName = "QTY";
            // Rows with DIVISION 'N' are scaled by CONVERSION, and a zero or negative factor falls
            // back to 1; for example, QUANTITY 24 with CONVERSION 12 shows 2, while CONVERSION 0
            // shows 24.
            DGC.Function = "CASE WHEN DIVISION = 'N' THEN QUANTITY / IIF(CONVERSION > 0, CONVERSION, 1) ELSE QUANTITY END AS QTY";
            DGC.FormatString = Settings.Global.QuantityFormat;
            DGC.CoerceDecimal = Utility.CoerceDecimal;
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDTGrid.Columns.Add(DGC);
            DGC = new DGridColumn(DGridColumnType.CheckBox, GDTGrid);
            DGC.Header = "F";
            DGC.ToolTip = "Free of Cost";
            DGC.Footer = "";
            DGC.FieldName = "FREE";
            // Only the exact text "Y" gives a checked box; any other value, including "N" or an
            // empty string, is unchecked.
            DGC.GetBool = (b) => { return b == "Y" ? true : false; };
            DGC.HorizontalContentAlignment = HorizontalAlignment.Center;
            GDTGrid.Columns.Add(DGC);
            DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "Amount";
            DGC.Footer = "";
            DGC.FieldName = "AMOUNT";
            DGC.FormatString = Settings.Global.NumberFormat;
            DGC.CoerceDecimal = Utility.CoerceDecimal;
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDTGrid.Columns.Add(DGC);
            DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "Discount";
            DGC.Footer = "";
            DGC.FieldName = "DPOSTED";
            DGC.FormatString = Settings.Global.NumberFormat;
            DGC.CoerceDecimal = Utility.CoerceDecimal;
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDTGrid.Columns.Add(DGC);
            DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "Taxable";
            DGC.Footer = "";
            DGC.FieldName = "TAXABLE";
            DGC.FormatString = Settings.Global.NumberFormat;
            DGC.CoerceDecimal = Utility.CoerceDecimal;
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDTGrid.Columns.Add(DGC);
            DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
            DGC.DataType = DGridDataType.String;
            // The header is the configured tax system name, and the cell shows the main tax name
            // of the row.
            DGC.Header = Settings.Global.TaxSystem;
            DGC.Footer = "";
            DGC.FieldName = "TNAME";
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            DGC.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
            GDTGrid.Columns.Add(DGC);
            // Adds one decimal column per configured tax type, named "T" plus its ID; a type with
            // ID 3 gives field "T3", so the query is expected to yield a column of that name for
            // each type.
            foreach (TaxType T in Settings.TaxSystem.TaxTypes) {
                string H = "T" + T.ID.ToString();
                DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
                DGC.DataType = DGridDataType.Decimal;
                DGC.Header = T.ShortName;
                DGC.Footer = "";
                DGC.FieldName = H;
                DGC.FormatString = Settings.Global.NumberFormat;
                DGC.CoerceDecimal = Utility.CoerceDecimal;
                DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
                GDTGrid.Columns.Add(DGC);
            }
            DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "Net";
            DGC.Footer = "";
            DGC.FieldName = "NET";
            DGC.FormatString = Settings.Global.NumberFormat;
            DGC.CoerceDecimal = Utility.CoerceDecimal;
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDTGrid.Columns.Add(DGC);
            // The hidden columns below are still loaded: SORTCOL drives sorting, ID is the row
            // key, and TRANS and DOCUMENT supply the values that View_Click reads.
            DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
            DGC.DataType = DGridDataType.String;
            DGC.Header = "SORT";
            DGC.Footer = "";
            DGC.FieldName = "SORTCOL";
            DGC.IsSortColumn = true;
            DGC.Hidden = true;
            GDTGrid.Columns.Add(DGC);
            DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
            DGC.DataType = DGridDataType.Integer;
            DGC.Header = "ID";
            DGC.Footer = "";
            DGC.FieldName = "ID";
            DGC.IsPrimaryKey = true;
            DGC.Hidden = true;
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDTGrid.Columns.Add(DGC);
            DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
            DGC.DataType = DGridDataType.Integer;
            DGC.Header = "T";
            DGC.Footer = "";
            DGC.FieldName = "TRANS";
            DGC.Hidden = true;
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDTGrid.Columns.Add(DGC);
            DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
            DGC.DataType = DGridDataType.Integer;
            DGC.Header = "D";
            DGC.Footer = "";
            DGC.FieldName = "DOCUMENT";
            DGC.Hidden = true;
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDTGrid.Columns.Add(DGC);
            DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "Margin";
            DGC.Footer = "";
            DGC.FieldName = "MARGIN";
            DGC.FormatString = Settings.Global.NumberFormat;
            DGC.CoerceDecimal = Utility.CoerceDecimal;
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDTGrid.Columns.Add(DGC);
            DGC = new DGridColumn(DGridColumnType.TextBox, GDTGrid);
            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "%";
            DGC.Footer = "";
            DGC.FieldName = "MPERCENT";
            // The margin percentage always shows two decimals, unlike the other amounts, which
            // follow the global number format.
            DGC.FormatString = "F2";
            DGC.CoerceDecimal = Utility.CoerceDecimal;
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            GDTGrid.Columns.Add(DGC);
            Dictionary<string, string> D;
            D = new Dictionary<string, string>();
            // The filter text is passed under the key "GDT" to the browse source.
            D.Add("GDT", GetFilter());
            // The source name is "ONEX." followed by the name from Params.SQL.Transactions, read
            // through the database connection.
            GDTGrid.BrowseData = new SQLBrowse(GDTGrid, ConnectionString.Database, "ONEX." + Params.SQL.Transactions, null, D);
            // Started only after every column and BrowseData are in place.
            GDTGrid.Start();
        }

        /// <summary>
        /// Builds the SQL condition by concatenating numeric ids into the text. With Goods 15 and
        /// no report the result is "GOODS = 15"; with a report and EntityId 7 it becomes "GOODS =
        /// 15 AND &lt;field&gt; = 7", where the field name comes from GetTableORField with "F".
        /// </summary>
        public string GetFilter() {
            string Q = "GOODS = " + Params.Goods.ToString();
            if (Params.GoodsDocumentReport != GoodsDocumentReport.None) {
                Q += " AND " + Params.SQL.GetTableORField(Params.GoodsDocumentReport, "F") + " = " + Params.EntityId.ToString();
            }
            return Q;
        }

        private void View_Click(object sender, RoutedEventArgs e) {
            // On an empty grid nothing opens, and the method only returns focus to the grid.
            if (GDTGrid.HasRows()) {
                try {
                    int T = 0;
                    int D = 0;
                    // A missing TRANS or DOCUMENT value raises DataReadError, which is caught
                    // below and shown with the window title.
                    FieldValue FV = GDTGrid.GetCurrentFieldValue("TRANS");
                    if (FV.Present) {
                        // Unboxing to int throws InvalidCastException if the stored value is not a
                        // boxed int; that error is also caught and shown below.
                        T = (int)FV.Value;
                    } else {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    FV = GDTGrid.GetCurrentFieldValue("DOCUMENT");
                    if (FV.Present) {
                        D = (int)FV.Value;
                    } else {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // Ids of zero or less skip opening without any message.
                    if (T > 0 && D > 0) {
                        DocumentView.ViewDocument(Document.GetDocument(D), DocumentClass.Regular, T, this, true);
                    }
                } catch (Exception ex) {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            // Focus returns to the grid whether a document opened, an error was shown, or the grid
            // was empty.
            PushFocus();
        }

    }

}

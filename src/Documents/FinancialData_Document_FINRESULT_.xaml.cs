/*
 * Shows the financial transaction lines of one document in a window. On load it writes a header
 * block into Info (the title, then the document name, date and number taken from Params). It then
 * builds the grid's columns and binds the grid to rows of ONEX.FINTRANS whose TRANS equals
 * Params.ID. Params must be assigned before the window loads, because both Window_Loaded and
 * StartGrid read it. Pressing Escape in the grid, or clicking OK, closes the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using Microsoft.Win32;
using Dorleno.Database;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class FinancialData : Window
    {
        /// <summary>
        /// Set by the caller before showing the window; a null value makes the header code in
        /// Window_Loaded throw, and that code runs outside the try block.
        /// </summary>
        public ReportParams Params;
        public FinancialData()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The innermost call runs first, and each call's result feeds the next, so the order
            // is: title, two line breaks, document line, break, date line, break, number line.
            InlinesBuilder.AddText(
                        InlinesBuilder.AddLineBreak(InlinesBuilder.AddText(
                            InlinesBuilder.AddLineBreak(InlinesBuilder.AddText(
                                InlinesBuilder.AddLineBreak(InlinesBuilder.AddLineBreak(InlinesBuilder.AddText(Info, "Financial Data", System.Windows.FontStyles.Normal, System.Windows.FontWeights.ExtraLight, AllColors.LabelBrush, 16d, "Arial", null)))
                            , "Document : " + Params.DocumentName, System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, AllColors.LabelBrush, 11d, "Arial", null))
                        , "Date : " + Params.Date.ToString(Settings.Global.DateFormatString), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, AllColors.LabelBrush, 11d, "Arial", null)),
                    "Number : " + Params.Number, System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, AllColors.LabelBrush, 11d, "Arial", null);
            // A failure while building or loading the grid is caught here: the window is
            // invalidated and the error is shown under the window's title.
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Runs whether or not the grid started, so focus always goes to the grid.
            PushFocus();
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        public void PushFocus()
        {
            FinDataGrid.Focus();
        }
        public void StartGrid()
        {
            var gridcolumn = new DGridColumn(DGridColumnType.TextBox, FinDataGrid);
            gridcolumn.DataType = DGridDataType.String;
            gridcolumn.Header = "Particulars";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "PART";
            gridcolumn.Function = "ONEX.GETACCOUNT (ACCOUNT)";
            gridcolumn.FillGrid = true;
            FinDataGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, FinDataGrid);
            gridcolumn.DataType = DGridDataType.Decimal;
            gridcolumn.Header = "Debit";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "DEBIT";
            gridcolumn.FormatString = Settings.Global.NumberFormat;
            // Debit and Credit share the same decimal coercion and the global number format, and
            // are right-aligned.
            gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            FinDataGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, FinDataGrid);
            gridcolumn.DataType = DGridDataType.Decimal;
            gridcolumn.Header = "Credit";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "CREDIT";
            gridcolumn.FormatString = Settings.Global.NumberFormat;
            gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            FinDataGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, FinDataGrid);
            gridcolumn.DataType = DGridDataType.String;
            gridcolumn.Header = "SORT";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "TRANSORT";
            // Rows are ordered by TRANSORT even though the column is hidden.
            gridcolumn.IsSortColumn = true;
            gridcolumn.Hidden = true;
            FinDataGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, FinDataGrid);
            gridcolumn.DataType = DGridDataType.Integer;
            gridcolumn.Header = "ID";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "ID";
            // ID is the hidden primary key that identifies each row to the grid.
            gridcolumn.IsPrimaryKey = true;
            gridcolumn.Hidden = true;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            FinDataGrid.Columns.Add(gridcolumn);

            // The FDATA entry limits rows to the current document; for example, Params.ID 42 gives
            // "TRANS = 42".
            var whereHash = new Dictionary<string, string>();
            whereHash.Add("FDATA", "TRANS = " + Params.ID.ToString());
            FinDataGrid.BrowseData = new SQLBrowse(FinDataGrid, ConnectionString.Database, "ONEX.FINTRANS", null, whereHash);
            // Start is called last, after the columns, BrowseData and ProcessKey are all in place.
            FinDataGrid.ProcessKey = ProcessKey;
            FinDataGrid.Start();
        }
        /// <summary>
        /// Returning true marks the key as handled; Escape closes the window, and every other key
        /// returns false so the grid processes it.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool cancel = false;
            if (Key == Key.Escape)
            {
                this.Close();
                cancel = true;
            }
            return cancel;
        }
    }
}

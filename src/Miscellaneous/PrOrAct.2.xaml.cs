/*
 * Displays the rows of a caller-supplied DataTable in a grid of activity timings, quantities,
 * rates and amounts. The caller assigns T before the window loads. Window_Loaded then runs
 * StartGrid, which defines nine columns, wraps T in a BrowseTable as the grid's data source and
 * starts the grid. Any setup error is shown in a message, and focus moves to the grid either way.
 * Both close handlers simply close the window.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class PrOrAct : Window
    {
        /// <summary>
        /// Source rows for the grid. It must be set before the window is shown, because StartGrid
        /// reads it during Window_Loaded. Its column names have to match the FieldName values
        /// below, such as MACHINE, STIME, IQuantity and MHR.
        /// </summary>
        public DataTable T;

        public PrOrAct()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Errors during column setup or grid start are reported here instead of propagating
            // out of the Loaded event, so the window still opens.
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }

            // Runs even after a failure, so keyboard focus still lands on the grid.
            this.PushFocus();
        }

        private void PushFocus()
        {
            PORATGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void StartGrid()
        {
            // The dc variable is reused for every column: each one is fully configured and added
            // before a new instance is created for the next.
            DGridColumn dc = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            dc.DataType = DGridDataType.String;
            dc.Header = "Activity";
            dc.Footer = "";
            // The Activity column is bound to the MACHINE field and is the only column here with
            // FillGrid set.
            dc.FieldName = "MACHINE";
            dc.FillGrid = true;
            PORATGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            dc.DataType = DGridDataType.DateTime;
            dc.Header = "Started";
            dc.Footer = "";
            dc.FieldName = "STIME";
            // Start and finish times share the global date-time format, so they display alike.
            dc.FormatString = Settings.Global.DateTimeFormatString;
            PORATGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            dc.DataType = DGridDataType.DateTime;
            dc.Header = "Finished";
            dc.Footer = "";
            dc.FieldName = "ETIME";
            dc.FormatString = Settings.Global.DateTimeFormatString;
            PORATGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            dc.DataType = DGridDataType.Integer;
            dc.Header = "Minutes";
            dc.ToolTip = "";
            dc.FieldName = "MINUTES";
            dc.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            PORATGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            dc.DataType = DGridDataType.String;
            dc.Header = "Foreman";
            dc.Footer = "";
            dc.FieldName = "FOREMAN";
            PORATGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            dc.DataType = DGridDataType.Decimal;
            dc.Header = "Input";
            dc.ToolTip = "Input Quantity";
            dc.Footer = "";
            // Input reads IQuantity while Output below reads Quantity, so the headers, not the
            // field names, show which is which.
            dc.FieldName = "IQuantity";
            dc.FormatString = Settings.Global.QuantityFormat;
            // Every decimal column gets Utility.CoerceDecimal as its coercion delegate. Quantities
            // use QuantityFormat, while Rate and Amount use NumberFormat.
            dc.CoerceDecimal = Utility.CoerceDecimal;
            dc.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            PORATGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            dc.DataType = DGridDataType.Decimal;
            dc.Header = "Output";
            dc.ToolTip = "Output Quantity";
            dc.Footer = "";
            dc.FieldName = "Quantity";
            dc.FormatString = Settings.Global.QuantityFormat;
            dc.CoerceDecimal = Utility.CoerceDecimal;
            dc.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            PORATGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            dc.DataType = DGridDataType.Decimal;
            dc.Header = "Rate";
            dc.ToolTip = "Rate per Hour";
            dc.Footer = "";
            dc.FieldName = "MHR";
            dc.FormatString = Settings.Global.NumberFormat;
            dc.CoerceDecimal = Utility.CoerceDecimal;
            dc.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            PORATGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            dc.DataType = DGridDataType.Decimal;
            dc.Header = "Amount";
            dc.Footer = "";
            dc.FieldName = "AMOUNT";
            dc.FormatString = Settings.Global.NumberFormat;
            dc.CoerceDecimal = Utility.CoerceDecimal;
            dc.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            PORATGrid.Columns.Add(dc);

            // The data source is attached only after all columns are added, and Start comes last,
            // so the grid starts with its full column set over T.
            PORATGrid.BrowseData = new BrowseTable(PORATGrid, T);

            PORATGrid.Start();
        }
    }
}

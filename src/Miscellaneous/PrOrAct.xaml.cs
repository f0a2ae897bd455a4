/*
 * Shows production activity rows from an in-memory DataTable in a DGrid; nothing here queries the
 * database. The public field T must be assigned before the window loads, because Window_Loaded
 * calls StartGrid, which defines nine columns and then wraps T in a BrowseTable as the grid's data
 * source. Any failure while building the grid is shown as an error, the window stays open with
 * focus on the grid, and Exit simply closes it.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// PrOrAct.xaml : Interaction logic for PrOrAct.xaml
    /// </summary>
    public partial class PrOrAct : Window
    {
        #region Construct & Class Destructors

        /// <summary>
        /// Holds the rows to show; each column's FieldName (MACHINE, STIME, ETIME, MINUTES,
        /// FOREMAN, IQuantity, Quantity, MHR, AMOUNT) is meant to name a column of this table.
        /// </summary>
        public DataTable T;

        public PrOrAct()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #endregion                                        //Construct & Class Destructors

        #region Developer Instantiated Event Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception Ex)
            {
                // Errors are shown with the fixed caption "Error", and focus still moves to the
                // grid afterwards.
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }

        private void PushFocus()
        {
            PORATGrid.Focus();
        }
        #endregion                                        //Developer Instantiated Event Handlers


        #region Control Event Handler
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        public void StartGrid()
        {
            // The Activity header shows the MACHINE field; since the header and field name differ,
            // the table must supply MACHINE, not Activity.
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            // Activity
            column.DataType = DGridDataType.String;
            column.Header = "Activity";
            column.Footer = "";
            column.FieldName = "MACHINE";
            column.FillGrid = true;
            PORATGrid.Columns.Add(column);
            // Date Started
            column = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            column.DataType = DGridDataType.DateTime;
            column.Header = "Started";
            column.Footer = "";
            column.FieldName = "STIME";
            // Start and finish show date and time through DateTimeFormatString, whereas the
            // Projects window's date columns use DateFormatString.
            column.FormatString = Settings.Global.DateTimeFormatString;
            PORATGrid.Columns.Add(column);
            // Date Finished
            column = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            column.DataType = DGridDataType.DateTime;
            column.Header = "Finished";
            column.Footer = "";
            column.FieldName = "ETIME";
            column.FormatString = Settings.Global.DateTimeFormatString;
            PORATGrid.Columns.Add(column);
            // Minutes 
            column = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            // Minutes is an integer column, right-aligned like the numbers after it but given no
            // format string.
            column.DataType = DGridDataType.Integer;
            column.Header = "Minutes";
            column.ToolTip = "";
            column.FieldName = "MINUTES";
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            PORATGrid.Columns.Add(column);
            // Foreman
            column = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Foreman";
            column.Footer = "";
            column.FieldName = "FOREMAN";
            PORATGrid.Columns.Add(column);
            // Input 
            column = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Input";
            column.ToolTip = "Input Quantity";
            column.Footer = "";
            column.FieldName = "IQuantity";
            // Both quantity columns use QuantityFormat with Utility.CoerceDecimal, while Rate and
            // Amount below use NumberFormat, so quantities and money are formatted through
            // separate settings.
            column.FormatString = Settings.Global.QuantityFormat;
            column.CoerceDecimal = Utility.CoerceDecimal;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            PORATGrid.Columns.Add(column);
            // Quantity 
            column = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Output";
            column.ToolTip = "Output Quantity";
            column.Footer = "";
            column.FieldName = "Quantity";
            column.FormatString = Settings.Global.QuantityFormat;
            column.CoerceDecimal = Utility.CoerceDecimal;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            PORATGrid.Columns.Add(column);
            // Rate 
            column = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Rate";
            column.ToolTip = "Rate per Hour";
            column.Footer = "";
            // Rate reads the MHR field; its tooltip calls it a rate per hour.
            column.FieldName = "MHR";
            column.FormatString = Settings.Global.NumberFormat;
            column.CoerceDecimal = Utility.CoerceDecimal;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            PORATGrid.Columns.Add(column);
            // Amount
            column = new DGridColumn(DGridColumnType.TextBox, PORATGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Amount";
            column.Footer = "";
            column.FieldName = "AMOUNT";
            column.FormatString = Settings.Global.NumberFormat;
            column.CoerceDecimal = Utility.CoerceDecimal;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            // Combine
            PORATGrid.Columns.Add(column);
            //
            BrowseTable browse = new BrowseTable(PORATGrid, T);
            PORATGrid.BrowseData = browse;
            PORATGrid.Start();
        }
        #endregion                                        // Control Event Handlers

    }
}

/*
 * Lists the rows of a DataTable passed in through T in a grid of dated entries with issue and
 * return quantities, rate and amount, and opens the document behind the selected row. The caller
 * must assign T before the window loads, because Window_Loaded builds the columns and binds them
 * to T in one pass. View_Click then relies on the same table also carrying TRANS and DOCUMENT
 * columns, which the grid does not display.
 */
using Microsoft.Data.SqlClient;

using System;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous {
    /// <summary>
    /// Interaction logic for PrOrTrans.xaml
    /// </summary>
    public partial class PrOrTrans: Window {
        /// <summary>
        /// Supplied by the caller before the window is shown and the grid's only data source; it
        /// must hold the DATE to AMOUNT fields named in StartGrid plus integer TRANS and DOCUMENT.
        /// </summary>
        public DataTable T;
        public PrOrTrans() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        /// <summary>
        /// A failure while building the grid is reported but does not close the window, and focus
        /// still goes to the grid afterwards.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            try {
                StartGrid();
            } catch(Exception Ex) {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            PushFocus();
        }
        private void PushFocus() {
            PORTGrid.Focus();
        }
        private void Window_Close(object sender, MouseButtonEventArgs e) {
            Close();
        }
        private void Exit_Click(object sender, RoutedEventArgs e) {
            Close();
        }
        /// <summary>
        /// Columns are added in display order and each FieldName must match a column of T; the
        /// quantity, rate and amount columns share the same decimal coercion and right alignment,
        /// differing only in format string, and Start comes last, after BrowseData is attached.
        /// </summary>
        public void StartGrid() {
            DGridColumn DC = new DGridColumn(DGridColumnType.TextBox, PORTGrid);
            DC.DataType = DGridDataType.DateTime;
            DC.Header = "Date"; DC.Footer = ""; DC.FieldName = "DATE"; DC.FormatString = Settings.Global.DateFormatString;
            PORTGrid.Columns.Add(DC);
            DC = new DGridColumn(DGridColumnType.TextBox, PORTGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "T"; DC.Footer = ""; DC.FieldName = "DTYPE";
            PORTGrid.Columns.Add(DC);
            DC = new DGridColumn(DGridColumnType.TextBox, PORTGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "Number"; DC.Footer = ""; DC.FieldName = "NUMBER";
            PORTGrid.Columns.Add(DC);
            DC = new DGridColumn(DGridColumnType.TextBox, PORTGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "Particulars"; DC.Footer = ""; DC.FieldName = "GNAME"; DC.FillGrid = true;
            PORTGrid.Columns.Add(DC);
            DC = new DGridColumn(DGridColumnType.TextBox, PORTGrid);
            DC.DataType = DGridDataType.String;
            DC.Header = "Unit"; DC.Footer = ""; DC.FieldName = "UNIT";
            PORTGrid.Columns.Add(DC);
            DC = new DGridColumn (DGridColumnType.TextBox, PORTGrid);
            DC.DataType = DGridDataType.Decimal;
            DC.Header = "Issue"; DC.Footer = ""; DC.ToolTip = "Quantity Outwards"; DC.FieldName = "OUTWARDS"; DC.FormatString = Settings.Global.QuantityFormat;
            DC.CoerceDecimal = Dorleno.Utility.CoerceDecimal;
            DC.HorizontalContentAlignment = HorizontalAlignment.Right;
            PORTGrid.Columns.Add(DC);
            DC = new DGridColumn(DGridColumnType.TextBox, PORTGrid);
            DC.DataType = DGridDataType.Decimal;
            DC.Header = "Returns"; DC.Footer = ""; DC.ToolTip = "Quantity Inwards"; DC.FieldName = "INWARDS"; DC.FormatString = Settings.Global.QuantityFormat;
            DC.CoerceDecimal = Dorleno.Utility.CoerceDecimal;
            DC.HorizontalContentAlignment = HorizontalAlignment.Right;
            PORTGrid.Columns.Add(DC);
            DC = new DGridColumn(DGridColumnType.TextBox, PORTGrid);
            DC.DataType = DGridDataType.Decimal;
            DC.Header = "Rate"; DC.Footer = ""; DC.FieldName = "RATE"; DC.FormatString = Settings.Global.NumberFormat;
            DC.CoerceDecimal = Dorleno.Utility.CoerceDecimal;
            DC.HorizontalContentAlignment = HorizontalAlignment.Right;
            PORTGrid.Columns.Add(DC);
            DC = new DGridColumn(DGridColumnType.TextBox, PORTGrid);
            DC.DataType = DGridDataType.Decimal;
            DC.Header = "Amount"; DC.Footer = ""; DC.FieldName = "AMOUNT"; DC.FormatString = Settings.Global.NumberFormat;
            DC.CoerceDecimal = Dorleno.Utility.CoerceDecimal;
            DC.HorizontalContentAlignment = HorizontalAlignment.Right;
            PORTGrid.Columns.Add(DC);
            PORTGrid.BrowseData = new BrowseTable(PORTGrid, T);
            PORTGrid.Start();
        }
        /// <summary>
        /// Does nothing on an empty grid except return focus.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e) {
            if(PORTGrid.HasRows()) {
                try {
                    DataRow R = PORTGrid.GetCurrentDataRow();
                    // These casts unbox directly, so a DBNull or non-int value throws
                    // InvalidCastException, which the catch below reports instead of opening
                    // anything.
                    int Trans = (int)R["TRANS"];
                    int Doc = (int)R["DOCUMENT"];
                    // A zero or negative id on either side means there is no document to open, so
                    // the row is skipped without a message.
                    if(Trans > 0 && Doc > 0) {
                        DocumentView.ViewDocument(Document.GetDocument(Doc), DocumentClass.Regular, Trans, this, true);
                    }
                } catch(Exception Ex) {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }
    } //Class
} //Namespace

/*
 * Shows production or transfer entries that a caller supplies as a DataTable, and opens the
 * document behind the selected entry. The caller must assign T before the window loads.
 * Window_Loaded runs StartGrid, which adds the date, type, number, particulars, unit, issue,
 * returns, rate and amount columns and then binds the grid to T through a BrowseTable. View reads
 * the TRANS and DOCUMENT values of the current row and passes them to DocumentView. Every path
 * ends by returning focus to the grid so keyboard work can continue.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class PrOrTrans : Window
    {
        /// <summary>
        /// Rows to display, set by the caller before the window is shown. Besides the displayed
        /// fields, each row needs integer TRANS and DOCUMENT values, which View_Click casts
        /// straight to int.
        /// </summary>
        public DataTable T;

        public PrOrTrans()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// A failure while building the grid is reported but does not stop the window from opening,
        /// and focus still goes to the grid.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "Error");
            }

            PushFocus();
        }

        void PushFocus() { PORTGrid.Focus(); }

        private void Window_Close(object sender, MouseButtonEventArgs e) { Close(); }

        private void Exit_Click(object sender, RoutedEventArgs e) { Close(); }

        /// <summary>
        /// Columns are added in display order, and each binds to a field of T by FieldName;
        /// Particulars takes the spare width. Issue and Returns use the quantity format, Rate and
        /// Amount use the number format, and all four are right-aligned and coerced through
        /// Utility.CoerceDecimal. The data source is attached and Start is called only after every
        /// column is in place.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn dcolumn = new DGridColumn(DGridColumnType.TextBox, PORTGrid);
            dcolumn.DataType = DGridDataType.DateTime;
            dcolumn.Header = "Date";
            dcolumn.Footer = "";
            dcolumn.FieldName = "DATE";
            dcolumn.FormatString = Settings.Global.DateFormatString;
            PORTGrid.Columns.Add(dcolumn);

            dcolumn = new DGridColumn(DGridColumnType.TextBox, PORTGrid);
            dcolumn.DataType = DGridDataType.String;
            dcolumn.Header = "T";
            dcolumn.Footer = "";
            dcolumn.FieldName = "DTYPE";
            PORTGrid.Columns.Add(dcolumn);

            dcolumn = new DGridColumn(DGridColumnType.TextBox, PORTGrid);
            dcolumn.DataType = DGridDataType.String;
            dcolumn.Header = "Number";
            dcolumn.Footer = "";
            dcolumn.FieldName = "NUMBER";
            PORTGrid.Columns.Add(dcolumn);

            dcolumn = new DGridColumn(DGridColumnType.TextBox, PORTGrid);
            dcolumn.DataType = DGridDataType.String;
            dcolumn.Header = "Particulars";
            dcolumn.Footer = "";
            dcolumn.FieldName = "GNAME";
            dcolumn.FillGrid = true;
            PORTGrid.Columns.Add(dcolumn);

            dcolumn = new DGridColumn(DGridColumnType.TextBox, PORTGrid);
            dcolumn.DataType = DGridDataType.String;
            dcolumn.Header = "Unit";
            dcolumn.Footer = "";
            dcolumn.FieldName = "UNIT";
            PORTGrid.Columns.Add(dcolumn);

            dcolumn = new DGridColumn(DGridColumnType.TextBox, PORTGrid);
            dcolumn.DataType = DGridDataType.Decimal;
            dcolumn.Header = "Issue";
            dcolumn.Footer = "";
            dcolumn.ToolTip = "Quantity Outwards";
            dcolumn.FieldName = "OUTWARDS";
            dcolumn.FormatString = Settings.Global.QuantityFormat;
            dcolumn.CoerceDecimal = Utility.CoerceDecimal;
            dcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            PORTGrid.Columns.Add(dcolumn);

            dcolumn = new DGridColumn(DGridColumnType.TextBox, PORTGrid);
            dcolumn.DataType = DGridDataType.Decimal;
            dcolumn.Header = "Returns";
            dcolumn.Footer = "";
            dcolumn.ToolTip = "Quantity Inwards";
            dcolumn.FieldName = "INWARDS";
            dcolumn.FormatString = Settings.Global.QuantityFormat;
            dcolumn.CoerceDecimal = Utility.CoerceDecimal;
            dcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            PORTGrid.Columns.Add(dcolumn);

            dcolumn = new DGridColumn(DGridColumnType.TextBox, PORTGrid);
            dcolumn.DataType = DGridDataType.Decimal;
            dcolumn.Header = "Rate";
            dcolumn.Footer = "";
            dcolumn.FieldName = "RATE";
            dcolumn.FormatString = Settings.Global.NumberFormat;
            dcolumn.CoerceDecimal = Utility.CoerceDecimal;
            dcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            PORTGrid.Columns.Add(dcolumn);

            dcolumn = new DGridColumn(DGridColumnType.TextBox, PORTGrid);
            dcolumn.DataType = DGridDataType.Decimal;
            dcolumn.Header = "Amount";
            dcolumn.Footer = "";
            dcolumn.FieldName = "AMOUNT";
            dcolumn.FormatString = Settings.Global.NumberFormat;
            dcolumn.CoerceDecimal = Utility.CoerceDecimal;

            dcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            PORTGrid.Columns.Add(dcolumn);

            PORTGrid.BrowseData = new BrowseTable(PORTGrid, T);
            PORTGrid.Start();
        }

        /// <summary>
        /// Does nothing on an empty grid. A row whose TRANS or DOCUMENT is zero or negative opens
        /// nothing; for example, TRANS 15 with DOCUMENT 0 is skipped. A DBNull or non-integer value
        /// makes the cast throw, and the error is shown under the window title.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (PORTGrid.HasRows())
            {
                try
                {
                    DataRow DR = PORTGrid.GetCurrentDataRow();
                    int Trans = (int)DR["TRANS"];
                    int Doc = (int)DR["DOCUMENT"];

                    if ((Trans > 0) && (Doc > 0))
                    {
                        // Loads the document by its number and passes it to the viewer with the
                        // transaction number and this window.
                        DocumentView.ViewDocument(Document.GetDocument(Doc), DocumentClass.Regular, Trans, this, true);
                    }
                }
                catch (Exception VE)
                {
                    ExceptionMessage.ShowError(VE, Title);
                }
            }

            PushFocus();
        }
    }
}

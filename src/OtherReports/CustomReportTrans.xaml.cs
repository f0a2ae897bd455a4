/*
 * Lists report transactions by browsing a database table named from TableName, with columns chosen
 * by DId and footer totals supplied by the caller, and opens the selected row's document on View.
 * The caller fills the public fields. Window_Loaded shows the caption and calls StartGrid, which
 * adds the visible columns and then hidden sort, transaction, document and key columns. It binds
 * an SQLBrowse on that table, starts the grid and writes the footers. View_Click reads the hidden
 * TRANS and DOCUMENT values of the current row. Setup and view errors are shown with the window
 * title, and closing always asks first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for CustomReportTrans.xaml
    /// </summary>
    public partial class CustomReportTrans : Window
    {
        /// <summary>
        /// Appended to "ONEX." to name the browsed table; for example, "REPTRANS" browses
        /// ONEX.REPTRANS.
        /// </summary>
        public string TableName = "";
        public string Caption = "";
        /// <summary>
        /// 3 or less shows only debit and credit. Above 3 shows item, unit, quantity, amount and
        /// discount. 7 also adds cost, margin and margin percent.
        /// </summary>
        public int DId;

        /// <summary>
        /// Caller-supplied totals written into the footers without summing rows. Quantity uses the
        /// quantity format and the rest use the number format.
        /// </summary>
        public decimal Quantity;
        public decimal Amount;
        public decimal Discount;
        public decimal Cost;
        public decimal TotalMargin;

        public CustomReportTrans()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the layouts with DId 3 or less set a minimum width of 600 on the bottom
                // panel.
                if (DId <= 3)
                {
                    BottomPanel.MinWidth = 600;
                }

                RepParams.Text = Caption;

                StartGrid();
            }
            catch (Exception ex)
            {
                // A failure while building columns or opening the table is reported, and the
                // window stays open with whatever was set up before it.
                ExceptionMessage.ShowError(ex, Title);
            }

            // Runs after an error too, so the grid always ends up focused.
            PushFocus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        public void ConfirmClosing()
        {
            // Only Yes closes; any other answer keeps the window and returns focus to the grid.
            if (AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
            {
                Close();
            }
            else
            {
                PushFocus();
            }
        }

        public void PushFocus()
        {
            RepGenTransGrid.Focus();
        }

        public void StartGrid()
        {
            // Columns go DATE, NUMBER, ACCOUNTNAME (which fills the spare width), then the DId
            // set, then four hidden columns. For example, DId 7 gives DATE, NUMBER, ACCOUNTNAME,
            // GOODSNAME, UNITNAME, QUANTITY, AMOUNT, DISCOUNT, COST, MARGIN, MPERCENT, TRANSORT,
            // TRANS, DOCUMENT, ID.
            DGridColumn c0 = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
            c0.DataType = DGridDataType.DateTime;
            c0.Header = "Date";
            c0.Footer = "";
            c0.FieldName = "DATE";

            // Dates are shown with the global date format string.
            c0.FormatString = Settings.Global.DateFormatString;

            RepGenTransGrid.Columns.Add(c0);

            c0 = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
            c0.DataType = DGridDataType.String;
            c0.Header = "Number";
            c0.Footer = "";
            c0.FieldName = "NUMBER";

            RepGenTransGrid.Columns.Add(c0);

            c0 = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
            c0.DataType = DGridDataType.String;
            c0.Header = "Particulars";
            c0.Footer = "";
            c0.FieldName = "ACCOUNTNAME";

            c0.FillGrid = true;

            RepGenTransGrid.Columns.Add(c0);

            // Every DId above 3 adds item, unit and quantity here; this window has no IsGoods
            // switch.
            if (DId > 3)
            {
                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                c0.DataType = DGridDataType.String;
                c0.Header = "Item";
                c0.Footer = "";
                c0.FieldName = "GOODSNAME";

                RepGenTransGrid.Columns.Add(c0);

                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                c0.DataType = DGridDataType.String;
                c0.Header = "Unit";
                c0.Footer = "";
                c0.FieldName = "UNITNAME";

                RepGenTransGrid.Columns.Add(c0);

                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                c0.DataType = DGridDataType.Decimal;
                c0.Header = "Quantity";
                c0.Footer = "";
                c0.FieldName = "QUANTITY";

                c0.FormatString = Settings.Global.QuantityFormat;
                c0.CoerceDecimal = Utility.CoerceDecimal;
                c0.HorizontalContentAlignment = HorizontalAlignment.Right;

                RepGenTransGrid.Columns.Add(c0);

                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                c0.DataType = DGridDataType.Decimal;
                c0.Header = "Amount";
                c0.Footer = "";
                c0.FieldName = "AMOUNT";

                c0.FormatString = Settings.Global.NumberFormat;
                c0.CoerceDecimal = Utility.CoerceDecimal;
                c0.HorizontalContentAlignment = HorizontalAlignment.Right;

                RepGenTransGrid.Columns.Add(c0);

                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                c0.DataType = DGridDataType.Decimal;
                c0.Header = "Discount";
                c0.Footer = "";
                c0.FieldName = "DISCOUNT";

                c0.FormatString = Settings.Global.NumberFormat;
                c0.CoerceDecimal = Utility.CoerceDecimal;
                c0.HorizontalContentAlignment = HorizontalAlignment.Right;

                RepGenTransGrid.Columns.Add(c0);
            }
            else
            {
                // This layout has only debit and credit, with no balance or side column.
                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                c0.DataType = DGridDataType.Decimal;
                c0.Header = "Debit";
                c0.Footer = "";
                c0.FieldName = "DEBIT";

                c0.FormatString = Settings.Global.NumberFormat;
                c0.CoerceDecimal = Utility.CoerceDecimal;
                c0.HorizontalContentAlignment = HorizontalAlignment.Right;

                RepGenTransGrid.Columns.Add(c0);

                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                c0.DataType = DGridDataType.Decimal;
                c0.Header = "Credit";
                c0.Footer = "";
                c0.FieldName = "CREDIT";

                c0.FormatString = Settings.Global.NumberFormat;
                c0.CoerceDecimal = Utility.CoerceDecimal;
                c0.HorizontalContentAlignment = HorizontalAlignment.Right;

                RepGenTransGrid.Columns.Add(c0);
            }

            if (DId == 7)
            {
                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                c0.DataType = DGridDataType.Decimal;
                c0.Header = "Cost";
                c0.Footer = "";
                c0.FieldName = "COST";

                c0.FormatString = Settings.Global.NumberFormat;
                c0.CoerceDecimal = Utility.CoerceDecimal;
                c0.HorizontalContentAlignment = HorizontalAlignment.Right;

                RepGenTransGrid.Columns.Add(c0);

                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                c0.DataType = DGridDataType.Decimal;
                c0.Header = "Margin";
                c0.Footer = "";
                c0.FieldName = "MARGIN";

                c0.FormatString = Settings.Global.NumberFormat;
                c0.CoerceDecimal = Utility.CoerceDecimal;
                c0.HorizontalContentAlignment = HorizontalAlignment.Right;

                RepGenTransGrid.Columns.Add(c0);

                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                c0.DataType = DGridDataType.Decimal;
                c0.Header = "%";
                c0.ToolTip = "Margin in %";
                c0.Footer = "";
                c0.FieldName = "MPERCENT";
                // Fixed two decimals instead of a format string, and no footer is written for this
                // column.
                c0.Decimals = 2;

                c0.CoerceDecimal = Utility.CoerceDecimal;
                c0.HorizontalContentAlignment = HorizontalAlignment.Right;

                RepGenTransGrid.Columns.Add(c0);
            }

            c0 = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
            c0.DataType = DGridDataType.String;
            c0.Header = "SORT";
            c0.Footer = "";
            c0.FieldName = "TRANSORT";

            // Hidden, yet marked as the grid's sort column.
            c0.IsSortColumn = true;

            c0.Hidden = true;

            RepGenTransGrid.Columns.Add(c0);

            // View_Click reads TRANS and DOCUMENT by these exact field names, so they must stay in
            // the grid, hidden, under these names.
            c0 = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
            c0.DataType = DGridDataType.Integer;
            c0.Header = "T";
            c0.Footer = "";
            c0.FieldName = "TRANS";

            c0.Hidden = true;
            c0.HorizontalContentAlignment = HorizontalAlignment.Right;

            RepGenTransGrid.Columns.Add(c0);

            c0 = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
            c0.DataType = DGridDataType.Integer;
            c0.Header = "D";
            c0.Footer = "";
            c0.FieldName = "DOCUMENT";

            c0.Hidden = true;
            c0.HorizontalContentAlignment = HorizontalAlignment.Right;

            RepGenTransGrid.Columns.Add(c0);

            c0 = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
            c0.DataType = DGridDataType.Integer;
            c0.Header = "ID";
            c0.Footer = "";
            c0.FieldName = "ID";

            // ID is the grid's primary key column and stays hidden like the other bookkeeping
            // columns.
            c0.IsPrimaryKey = true;

            c0.Hidden = true;
            c0.HorizontalContentAlignment = HorizontalAlignment.Right;

            RepGenTransGrid.Columns.Add(c0);

            // Browses the named table in the ONEX schema through the database connection string,
            // after all columns exist.
            RepGenTransGrid.BrowseData = new SQLBrowse(RepGenTransGrid, ConnectionString.Database, "ONEX." + TableName, null, null);

            RepGenTransGrid.Start();

            // Unlike the summary window, a quantity footer is written here, using the quantity
            // format.
            if (DId > 3)
            {
                RepGenTransGrid.SetFooter("QUANTITY", Quantity.ToString(Settings.Global.QuantityFormat));
                RepGenTransGrid.SetFooter("AMOUNT", Amount.ToString(Settings.Global.NumberFormat));
                RepGenTransGrid.SetFooter("DISCOUNT", Discount.ToString(Settings.Global.NumberFormat));
            }

            if (DId == 7)
            {
                RepGenTransGrid.SetFooter("COST", Cost.ToString(Settings.Global.NumberFormat));
                RepGenTransGrid.SetFooter("MARGIN", TotalMargin.ToString(Settings.Global.NumberFormat));
            }

            RepGenTransGrid.RefreshGrid();
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            // With no rows, nothing is read and only focus is restored.
            if (RepGenTransGrid.HasRows())
            {
                try
                {
                    int trans = 0;
                    int doc = 0;

                    // TRANS is read first, then DOCUMENT; if either is not present, a data read
                    // error is thrown and shown by the catch below.
                    FieldValue f = RepGenTransGrid.GetCurrentFieldValue("TRANS");
                    if (f.Present)
                    {
                        trans = (int)f.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    f = RepGenTransGrid.GetCurrentFieldValue("DOCUMENT");
                    if (f.Present)
                    {
                        doc = (int)f.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // A document opens only when both numbers are positive. For example, trans 15
                    // and doc 0 opens nothing and shows no message. The document is loaded by its
                    // id and viewed as a Regular document with this window passed along.
                    if (trans > 0 && doc > 0) DocumentView.ViewDocument(Document.GetDocument(doc), DocumentClass.Regular, trans, this, true);
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            // Reached in every case, so focus always returns to the grid after View.
            PushFocus();
        }
    }
}

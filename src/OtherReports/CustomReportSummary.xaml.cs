/*
 * Shows a prepared summary table in a grid whose columns depend on DId and IsGoods, with footer
 * totals supplied by the caller rather than summed from the rows. The caller fills the public
 * fields before the window loads. Window_Loaded then sets the caption and calls StartGrid, which
 * adds the columns, binds T through a BrowseTable, starts the grid and writes the footers. Any
 * error during that setup is shown with the window title, and focus goes to the grid afterwards.
 * The Exit button and the close handler both go through ConfirmClosing, which closes only on a Yes
 * answer.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for CustomReportSummary.xaml
    /// </summary>
    public partial class CustomReportSummary : Window
    {
        /// <summary>
        /// Text put into the RepParams header block when the window loads.
        /// </summary>
        public string Caption = "";
        /// <summary>
        /// Selects the layout. 3 or less gives debit, credit, balance and side columns. Above 3
        /// gives amount and discount columns. Exactly 7 also adds cost, margin and margin percent
        /// after them.
        /// </summary>
        public int DId;

        /// <summary>
        /// Read only when DId is above 3; true adds item, unit and quantity columns before the
        /// amount.
        /// </summary>
        public bool IsGoods;
        /// <summary>
        /// Footer totals written as given, each formatted with the global number format: Amount and
        /// Discount only when DId is above 3, Cost and TotalMargin only when DId is 7.
        /// </summary>
        public decimal Amount;
        public decimal Discount;
        public decimal Cost;
        public decimal TotalMargin;

        /// <summary>
        /// Read once by StartGrid during loading and wrapped in a BrowseTable, so it has to be
        /// assigned before the window is shown.
        /// </summary>
        public DataTable T;

        public CustomReportSummary()
        {
            InitializeComponent();
            // Window properties are applied right after the XAML is built; the report fields are
            // read only later, when the window loads.
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the debit and credit layouts (DId 3 or less) give the bottom panel a
                // minimum width of 600.
                if (DId <= 3)
                {
                    BottomPanel.MinWidth = 600;
                }

                RepParams.Text = Caption;

                StartGrid();
            }
            catch (Exception ex)
            {
                // A failure in column setup or data binding is reported instead of ending the
                // load, and the window stays open with whatever columns were already added.
                ExceptionMessage.ShowError(ex, Title);
            }

            // Outside the try, so the grid gets focus even after an error.
            PushFocus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            // Routes this close request through the same confirmation as the Exit button.
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        public void ConfirmClosing()
        {
            // Only a Yes answer closes the window; any other result keeps it open and puts focus
            // back in the grid.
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
            RepGenSumGrid.Focus();
        }

        public void StartGrid()
        {
            // Columns appear in the order they are added, and NAME always comes first and fills
            // the spare width. For example, DId 2 gives NAME, DEBIT, CREDIT, BALANCE, SIDE. DId 7
            // with IsGoods true gives NAME, GOODSNAME, UNITNAME, QUANTITY, AMOUNT, DISCOUNT, COST,
            // MARGIN, MPERCENT, because 7 also passes the above-3 test.
            DGridColumn c0 = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
            c0.DataType = DGridDataType.String;
            c0.Header = "Particulars";
            c0.Footer = "";
            c0.FieldName = "NAME";
            c0.FillGrid = true;

            RepGenSumGrid.Columns.Add(c0);

            if (DId > 3)
            {
                if (IsGoods)
                {
                    c0 = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                    c0.DataType = DGridDataType.String;
                    c0.Header = "Item";
                    c0.Footer = "";
                    c0.FieldName = "GOODSNAME";

                    RepGenSumGrid.Columns.Add(c0);

                    c0 = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                    c0.DataType = DGridDataType.String;
                    c0.Header = "Unit";
                    c0.Footer = "";
                    c0.FieldName = "UNITNAME";

                    RepGenSumGrid.Columns.Add(c0);

                    c0 = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                    c0.DataType = DGridDataType.Decimal;
                    c0.Header = "Quantity";
                    c0.Footer = "";
                    c0.FieldName = "QUANTITY";

                    // Quantities use the separate global quantity format, not the number format.
                    c0.FormatString = Settings.Global.QuantityFormat;
                    c0.CoerceDecimal = Utility.CoerceDecimal;
                    c0.HorizontalContentAlignment = HorizontalAlignment.Right;

                    RepGenSumGrid.Columns.Add(c0);
                }

                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                c0.DataType = DGridDataType.Decimal;
                c0.Header = "Amount";
                c0.Footer = "";
                c0.FieldName = "AMOUNT";

                c0.FormatString = Settings.Global.NumberFormat;
                c0.CoerceDecimal = Utility.CoerceDecimal;
                c0.HorizontalContentAlignment = HorizontalAlignment.Right;

                RepGenSumGrid.Columns.Add(c0);

                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                c0.DataType = DGridDataType.Decimal;
                c0.Header = "Discount";
                c0.Footer = "";
                c0.FieldName = "DISCOUNT";

                c0.FormatString = Settings.Global.NumberFormat;
                c0.CoerceDecimal = Utility.CoerceDecimal;
                c0.HorizontalContentAlignment = HorizontalAlignment.Right;

                RepGenSumGrid.Columns.Add(c0);
            }
            else
            {
                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                c0.DataType = DGridDataType.Decimal;
                c0.Header = "Debit";
                c0.Footer = "";
                c0.FieldName = "DEBIT";

                c0.FormatString = Settings.Global.NumberFormat;
                c0.CoerceDecimal = Utility.CoerceDecimal;
                c0.HorizontalContentAlignment = HorizontalAlignment.Right;

                RepGenSumGrid.Columns.Add(c0);

                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                c0.DataType = DGridDataType.Decimal;
                c0.Header = "Credit";
                c0.Footer = "";
                c0.FieldName = "CREDIT";

                c0.FormatString = Settings.Global.NumberFormat;
                c0.CoerceDecimal = Utility.CoerceDecimal;
                c0.HorizontalContentAlignment = HorizontalAlignment.Right;

                RepGenSumGrid.Columns.Add(c0);

                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                c0.DataType = DGridDataType.Decimal;
                c0.Header = "Balance";
                c0.Footer = "";
                c0.FieldName = "BALANCE";

                c0.FormatString = Settings.Global.NumberFormat;
                c0.CoerceDecimal = Utility.CoerceDecimal;
                c0.HorizontalContentAlignment = HorizontalAlignment.Right;

                RepGenSumGrid.Columns.Add(c0);

                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                c0.DataType = DGridDataType.String;
                // The header is a single letter, so the tooltip carries its meaning.
                c0.Header = "S";
                c0.ToolTip = "Debit or Credit";
                c0.Footer = "";
                c0.FieldName = "SIDE";
                c0.HorizontalContentAlignment = HorizontalAlignment.Center;

                RepGenSumGrid.Columns.Add(c0);
            }

            // Tested apart from the above-3 branch, so cost and margin columns are appended after
            // amount and discount; this block never runs for DId 3 or less.
            if (DId == 7)
            {
                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                c0.DataType = DGridDataType.Decimal;
                c0.Header = "Cost";
                c0.Footer = "";
                c0.FieldName = "COST";

                c0.FormatString = Settings.Global.NumberFormat;
                c0.CoerceDecimal = Utility.CoerceDecimal;
                c0.HorizontalContentAlignment = HorizontalAlignment.Right;

                RepGenSumGrid.Columns.Add(c0);

                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                c0.DataType = DGridDataType.Decimal;
                c0.Header = "Margin";
                c0.Footer = "";
                c0.FieldName = "MARGIN";

                c0.FormatString = Settings.Global.NumberFormat;
                c0.CoerceDecimal = Utility.CoerceDecimal;
                c0.HorizontalContentAlignment = HorizontalAlignment.Right;

                RepGenSumGrid.Columns.Add(c0);

                c0 = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                c0.DataType = DGridDataType.Decimal;
                c0.Header = "%";
                c0.ToolTip = "Margin in %";
                c0.Footer = "";
                c0.FieldName = "MPERCENT";
                // The percent column gets a fixed two decimals instead of a format string, and no
                // footer is written for it below.
                c0.Decimals = 2;

                c0.CoerceDecimal = Utility.CoerceDecimal;
                c0.HorizontalContentAlignment = HorizontalAlignment.Right;

                RepGenSumGrid.Columns.Add(c0);
            }

            // All columns are added before the data source is attached and the grid is started.
            RepGenSumGrid.BrowseData = new BrowseTable(RepGenSumGrid, T);

            RepGenSumGrid.Start();

            // Footers are addressed by field name, so each footer block repeats the DId test that
            // added its columns. DId 3 or less gets no footer totals.
            if (DId > 3)
            {
                RepGenSumGrid.SetFooter("AMOUNT", Amount.ToString(Settings.Global.NumberFormat));
                RepGenSumGrid.SetFooter("DISCOUNT", Discount.ToString(Settings.Global.NumberFormat));
            }

            if (DId == 7)
            {
                RepGenSumGrid.SetFooter("COST", Cost.ToString(Settings.Global.NumberFormat));
                RepGenSumGrid.SetFooter("MARGIN", TotalMargin.ToString(Settings.Global.NumberFormat));
            }

            // Last step of setup, run after every footer text is written.
            RepGenSumGrid.RefreshGrid();
        }
    }
}

/*
 * Shows a read-only summary grid over a DataTable supplied by the caller, with the columns chosen
 * by DId and IsGoods. The caller sets the public fields before the window loads. Window_Loaded
 * then writes Caption into RepParams and calls StartGrid, which adds columns, wraps T in a
 * BrowseTable, starts the grid and writes the caller's totals into footers. Any exception during
 * loading is shown with the window title, and focus moves to the grid either way. Both close
 * handlers ask for confirmation before closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;

namespace Dorleno.OtherReports
{
    public partial class CustomReportSummary : Window
    {
        /// <summary>
        /// Selects the column layout: 3 or less gives Debit, Credit, Balance and S columns; above 3
        /// gives Amount and Discount; exactly 7 adds Cost, Margin and % as well. It is read only
        /// while loading, so it has to be set before the window is shown.
        /// </summary>
        public int DId = 0;
        /// <summary>
        /// Adds the Item, Unit and Quantity columns, but only when DId is above 3; with a lower DId
        /// it has no effect.
        /// </summary>
        public bool IsGoods = false;

        public string Caption = "";

        /// <summary>
        /// These totals are computed by the caller and shown in the footers exactly as given, since
        /// StartGrid sums nothing itself. Amount and Discount are shown only when DId is above 3,
        /// and Cost and TotalMargin only when DId is 7.
        /// </summary>
        public decimal Amount = 0;
        public decimal Discount = 0;
        public decimal Cost = 0;
        public decimal TotalMargin = 0;

        /// <summary>
        /// Rows to display; its column names must match the FieldName values set in StartGrid, such
        /// as NAME, AMOUNT or DEBIT, for those cells to be filled.
        /// </summary>
        public System.Data.DataTable T;

        public CustomReportSummary()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Debit/Credit layout (DId 3 or less) gets a minimum panel width of 600; other
                // layouts keep the width set elsewhere.
                if (DId <= 3)
                    BottomPanel.MinWidth = 600;

                RepParams.Text = Caption;

                StartGrid();
            }

            catch (Exception ex)
            {
                // After an error the grid may be only partly built, but the window stays open.
                ExceptionMessage.ShowError(ex, Title);
            }

            // Runs whether or not loading failed, so the grid takes focus even after an error.
            PushFocus();
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        public void ConfirmClosing()
        {
            // The window closes only on Yes. On No it stays open and focus goes back to the grid.
            if (AlertBox.MessageBoxEx("Exit" + "\n" + this.Title + " ?", "Exit",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Close();
                return;
            }

            PushFocus();
        }
       
        public void PushFocus()
        {
            RepGenSumGrid.Focus();
        }

        public void StartGrid()
        {
            // One variable is reused for every column. Each column is fully set up before
            // Columns.Add, and columns appear in the order they are added.
            DGridColumn C;

            C = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Particulars";
            C.Footer = "";
            C.FieldName = "NAME";
            C.FillGrid = true;
            RepGenSumGrid.Columns.Add(C);

            // Worked example: DId 7 with IsGoods true gives Particulars, Item, Unit, Quantity,
            // Amount, Discount, Cost, Margin, %. DId 2 gives Particulars, Debit, Credit, Balance,
            // S.
            if (DId > 3)
            {
                if (IsGoods)
                {
                    C = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                    C.DataType = DGridDataType.String;
                    C.Header = "Item";
                    C.Footer = "";
                    C.FieldName = "GOODSNAME";
                    RepGenSumGrid.Columns.Add(C);

                    C = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                    C.DataType = DGridDataType.String;
                    C.Header = "Unit";
                    C.Footer = "";
                    C.FieldName = "UNITNAME";
                    RepGenSumGrid.Columns.Add(C);

                    C = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                    C.DataType = DGridDataType.Decimal;
                    C.Header = "Quantity";
                    C.Footer = "";
                    C.FieldName = "QUANTITY";
                    C.FormatString = Settings.Global.QuantityFormat;
                    C.CoerceDecimal = Utility.CoerceDecimal;
                    C.HorizontalContentAlignment = HorizontalAlignment.Right;
                    RepGenSumGrid.Columns.Add(C);
                }

                C = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "Amount";
                C.Footer = "";
                C.FieldName = "AMOUNT";
                C.FormatString = Settings.Global.NumberFormat;
                C.CoerceDecimal = Utility.CoerceDecimal;
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                RepGenSumGrid.Columns.Add(C);

                C = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "Discount";
                C.Footer = "";
                C.FieldName = "DISCOUNT";
                C.FormatString = Settings.Global.NumberFormat;
                C.CoerceDecimal = Utility.CoerceDecimal;
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                RepGenSumGrid.Columns.Add(C);
            }

            else
            {
                C = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "Debit";
                C.Footer = "";
                C.FieldName = "DEBIT";
                C.FormatString = Settings.Global.NumberFormat;
                C.CoerceDecimal = Utility.CoerceDecimal;
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                RepGenSumGrid.Columns.Add(C);

                C = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "Credit";
                C.Footer = "";
                C.FieldName = "CREDIT";
                C.FormatString = Settings.Global.NumberFormat;
                C.CoerceDecimal = Utility.CoerceDecimal;
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                RepGenSumGrid.Columns.Add(C);

                C = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "Balance";
                C.Footer = "";
                C.FieldName = "BALANCE";
                C.FormatString = Settings.Global.NumberFormat;
                C.CoerceDecimal = Utility.CoerceDecimal;
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                RepGenSumGrid.Columns.Add(C);

                C = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                C.DataType = DGridDataType.String;
                C.Header = "S";
                C.ToolTip = "Debit or Credit";
                C.Footer = "";
                C.FieldName = "SIDE";
                C.HorizontalContentAlignment = HorizontalAlignment.Left;
                RepGenSumGrid.Columns.Add(C);
            }
            
            // DId 7 also passes the DId > 3 test above, so these three columns follow Amount and
            // Discount. If IsGoods is false, Item, Unit and Quantity are left out in front of
            // them.
            if (DId == 7)
            {
                C = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "Cost";
                C.Footer = "";
                C.FieldName = "COST";
                C.FormatString = Settings.Global.NumberFormat;
                C.CoerceDecimal = Utility.CoerceDecimal;
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                RepGenSumGrid.Columns.Add(C);

                C = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "Margin";
                C.Footer = "";
                C.FieldName = "MARGIN";
                C.FormatString = Settings.Global.NumberFormat;
                C.CoerceDecimal = Utility.CoerceDecimal;
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                RepGenSumGrid.Columns.Add(C);

                C = new DGridColumn(DGridColumnType.TextBox, RepGenSumGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "%";
                C.ToolTip = "Margin in %";
                C.Footer = "";
                C.FieldName = "MPERCENT";
                // The percent column uses a fixed two decimals instead of the global NumberFormat.
                C.Decimals = 2;
                C.CoerceDecimal = Utility.CoerceDecimal;
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                RepGenSumGrid.Columns.Add(C);
            }

            // The grid reads rows from the in-memory table T rather than from a database query, so
            // T must be set before the window loads.
            RepGenSumGrid.BrowseData = new BrowseTable(RepGenSumGrid, T);

            RepGenSumGrid.Start();
            
            // Footers are written after Start, and RefreshGrid follows to display them. The %
            // column never gets a footer value.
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

            RepGenSumGrid.RefreshGrid();
        }       
    }
}

/*
 * Shows a grid of sale rates and the margin each earns over purchase cost, both plain and with tax
 * added to the purchase, for one goods item or batch held in a RateAndMargin. Window_Loaded copies
 * the item details into the header, has Margin fill its table, and then StartGrid builds eight
 * columns bound by field name to that table. RowColor highlights the margin and percent cells of
 * rows whose margin is negative, using one shared DGridRowColor. Toggling the purchase check box
 * refills the table and resets the grid, and Escape or the close button closes the window.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.Goods
{
    public partial class RateMargin : Window
    {
        /// <summary>
        /// The caller must assign this before the window loads, because Window_Loaded reads it
        /// outside its try block and a null here throws before any error message can be shown.
        /// </summary>
        public RateAndMargin Margin;
        /// <summary>
        /// Built once in Window_Loaded, and RowColor returns this same instance for every
        /// highlighted cell rather than creating one per cell.
        /// </summary>
        DGridRowColor GridRowColor;
        /// <summary>
        /// Set at the end of Window_Loaded, even when filling the table failed, and until then
        /// PurchaseCost_Checked ignores check changes.
        /// </summary>
        bool Started;

        public RateMargin()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GridRowColor = new DGridRowColor();
            // These targets are the same four field names that RowColor tests.
            GridRowColor.Targets.Add("MARGIN");
            GridRowColor.Targets.Add("PERCENT");
            GridRowColor.Targets.Add("GMARGIN");
            GridRowColor.Targets.Add("GPERCENT");
            GridRowColor.Foreground = AllColors.GridHighlightForeground;
            GridRowColor.Background = AllColors.GridHighlightBackground;
            this.Goods.Text = Margin.Goods;
            // The batch label stays hidden unless a non-empty batch is given.
            if (!string.IsNullOrEmpty(Margin.Batch))
            {
                Batch.Text = "Batch : " + Margin.Batch;
                Batch.Visibility = Visibility.Visible;
            }
            // If FillTable throws, StartGrid is skipped, so the error is reported and the window
            // stays open with no grid columns.
            try
            {
                Margin.FillTable();
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            Started = true;
            PushFocus();
        }

        public void StartGrid()
        {
            // One brush is shared by the GMARGIN and GPERCENT columns to set the tax-inclusive
            // margin pair apart from the plain pair.
            SolidColorBrush Background = new SolidColorBrush(Colors.Beige);
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, RateMarginGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Rate";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            RateMarginGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RateMarginGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Rate";
            Column.Footer = "";
            Column.FieldName = "RATE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceDecimal = CoerceRate;
            RateMarginGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RateMarginGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Margin";
            Column.ToolTip = "Rate - Purchase";
            Column.Footer = "";
            Column.FieldName = "MARGIN";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceDecimal = CoerceRate;
            RateMarginGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RateMarginGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "%";
            Column.ToolTip = "Margin in Percent";
            Column.Footer = "";
            Column.FieldName = "PERCENT";
            // Percentages use two fixed decimals instead of the global number format, so 12.5
            // shows as 12.50.
            Column.FormatString = "F2";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceDecimal = CoerceRate;
            RateMarginGrid.Columns.Add(Column);

            //GST, TOTAL

            Column = new DGridColumn(DGridColumnType.TextBox, RateMarginGrid);
            Column.DataType = DGridDataType.Decimal;
            // The header takes the configured tax system's name, which the GMARGIN tooltip also
            // uses.
            Column.Header = Settings.Global.TaxSystem;
            Column.Footer = "";
            Column.FieldName = "GST";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceDecimal = CoerceRate;
            RateMarginGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RateMarginGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Total";
            Column.Footer = "";
            Column.FieldName = "TOTAL";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceDecimal = CoerceRate;
            RateMarginGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RateMarginGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Margin";
            Column.Footer = "";
            Column.ToolTip = "Rate - [ Purchase + " + Settings.Global.TaxSystem + " ]\nFor Unregistered or Composition Dealers";
            Column.FieldName = "GMARGIN";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.DGridColumnProperties = new DGridCellProperties();
            Column.DGridColumnProperties.Background = Background;
            Column.CoerceDecimal = CoerceRate;
            RateMarginGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RateMarginGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "%";
            Column.ToolTip = "Margin in Percent";
            Column.Footer = "";
            Column.FieldName = "GPERCENT";
            Column.FormatString = "F2";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.DGridColumnProperties = new DGridCellProperties();
            Column.DGridColumnProperties.Background = Background;
            Column.CoerceDecimal = CoerceRate;
            RateMarginGrid.Columns.Add(Column);

            // BrowseTable wraps Margin.T, which FillTable has just filled, and Start runs only
            // after every column and callback has been set.
            RateMarginGrid.ProcessKey = ProcessKey;
            RateMarginGrid.GetRowColor = RowColor;
            RateMarginGrid.BrowseData = new BrowseTable(RateMarginGrid, Margin.T);
            RateMarginGrid.Start();
        }

        public void CoerceRate(ref decimal Rate, ref bool IsNull)
        {
        }

        /// <summary>
        /// MARGIN and PERCENT cells are judged by the MARGIN value, and GMARGIN and GPERCENT cells
        /// by GMARGIN. For example, with MARGIN -5 and GMARGIN 3, the PERCENT cell is highlighted
        /// but not the GPERCENT cell. Null and zero values are not highlighted, and cells in every
        /// other column get null. The cast assumes these columns hold decimal values.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn c)
        {
            DataRow r = (DataRow)o;
            if (c.FieldName == "MARGIN" || c.FieldName == "PERCENT")
            {
                if (r["MARGIN"] != DBNull.Value && (decimal)r["MARGIN"] < decimal.Zero)
                {
                    return GridRowColor;
                }
            }
            if (c.FieldName == "GMARGIN" || c.FieldName == "GPERCENT")
            {
                if (r["GMARGIN"] != DBNull.Value && (decimal)r["GMARGIN"] < decimal.Zero)
                {
                    return GridRowColor;
                }
            }
            return null;
        }

        /// <summary>
        /// Only Escape is reported as handled, and every other key returns false so the grid deals
        /// with it.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;
            if (Key == Key.Escape)
            {
                Cancel();
                Handled = true;
            }
            return Handled;
        }

        private void Cancel()
        {
            Close();
        }

        private void PushFocus()
        {
            RateMarginGrid.Focus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Purchase.IsChecked == true treats an indeterminate (null) state as unchecked. The table
        /// is refilled in place and the grid is reset rather than rebuilt, because StartGrid would
        /// add the columns a second time, and focus then returns to the grid.
        /// </summary>
        private void PurchaseCost_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                Margin.IsPurchase = Purchase.IsChecked == true;
                Margin.FillTable();
                RateMarginGrid.Reset();
                PushFocus();
            }
        }
    }
}

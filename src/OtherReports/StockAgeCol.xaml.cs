/*
 * Displays a stock ageing report in a grid built from a prepared table. The public fields must
 * hold the two report dates, a caption and the table name before the window loads, because they
 * are only read during loading. On load, the caption goes to the title bar and StartGrid declares
 * the columns: name, code and unit, then quantity/value pairs for opening stock, five age bands
 * and closing stock, plus a hidden ID key. It then binds the grid to the table and starts it. A
 * failure while loading is reported under the window title, and focus still moves to the grid.
 * Both exit routes ask for confirmation before closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Drawing.Printing;

namespace Dorleno.OtherReports
{
    public partial class StockAgeCol : Window
    {
        /// <summary>
        /// sdate only feeds the tooltips of the opening stock and value columns, and rdate those of
        /// the closing columns. Both are formatted with the global date format when StartGrid runs,
        /// so changing them afterwards does not update the tooltips.
        /// </summary>
        public DateTime rdate, sdate;
        /// <summary>
        /// Caption copied into the Info text block on load. Later changes are not shown.
        /// </summary>
        public string info = "";
        /// <summary>
        /// Name of the table the grid browses. StartGrid prefixes it with the ONEX schema, so a
        /// table value of AGE1 is read as ONEX.AGE1.
        /// </summary>
        public string table = "";

        public StockAgeCol()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the named XAML elements already exist when the
            // shared window settings are applied.
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// The caption is set first so it shows even when building the grid fails partway.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Info.Text = info;
                // Declares the columns and binds the data; any exception from either step lands in
                // the catch below.
                StartGrid();
            }
            catch (Exception ex)
            {
                // On failure the window is invalidated and the error is shown with the window
                // title, so the user can tell which report failed.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Sits outside the try so the grid gets focus whether or not loading succeeded.
            PushFocus();
        }

        /// <summary>
        /// Shares the same confirmation path as the Exit button, so every close through these
        /// handlers asks first.
        /// </summary>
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
            // Only a Yes answer closes the window. Any other result puts keyboard focus back on
            // the grid, so the user can keep browsing without clicking.
            if (AlertBox.MessageBoxEx("Exit\n" + this.Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                this.Close();
            else
                PushFocus();
        }

        /// <summary>
        /// Used after loading and after a declined exit to return keyboard input to the grid.
        /// </summary>
        public void PushFocus()
        {
            AgeColGrid.Focus();
        }

        /// <summary>
        /// Columns are added in display order, one DGridColumn per field of the prepared table, and
        /// each FieldName must match a column of that table. The grid is bound and started only
        /// after every column is in place.
        /// </summary>
        public void StartGrid()
        {
            AgeColGrid.ColumnOrder = "ABCDFHJLNP";
            DGridColumn GridColumn;

            // FIELD LIST BEGIN
            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            GridColumn.DataType = DGridDataType.String;
            GridColumn.Header = "Name";
            GridColumn.Footer = "";
            GridColumn.FieldName = "NAME";

            // The sort column follows Settings.GoodsSort: "N" flags Name and "C" flags Code. Any
            // other value flags neither column here.
            if (Settings.GoodsSort == "N")
                GridColumn.IsSortColumn = true;

            // Name is the only column set to fill the grid, so it takes up the spare width.
            GridColumn.FillGrid = true;
            AgeColGrid.Columns.Add(GridColumn);

            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            GridColumn.DataType = DGridDataType.String;
            GridColumn.Header = "Code";
            GridColumn.Footer = "";
            GridColumn.FieldName = "CODE";

            // Same rule as for Name. With GoodsSort "C", Code is the sort column and Name is not.
            if (Settings.GoodsSort == "C")
                GridColumn.IsSortColumn = true;

            AgeColGrid.Columns.Add(GridColumn);

            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            GridColumn.DataType = DGridDataType.String;
            GridColumn.Header = "Unit";
            GridColumn.Footer = "";
            GridColumn.FieldName = "UNIT";
            AgeColGrid.Columns.Add(GridColumn);

            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            // Every stock column below follows one pattern: quantity columns use QuantityFormat
            // and value columns use NumberFormat. All of them are decimal, right-aligned and
            // passed through Utility.CoerceDecimal.
            GridColumn.DataType = DGridDataType.Decimal;
            GridColumn.Header = "Op.Stock";
            // The opening pair is labelled by the start date and the closing pair by the report
            // date, so hovering shows which day each balance belongs to.
            GridColumn.ToolTip = sdate.ToString(Settings.Global.DateFormatString);
            GridColumn.Footer = "";
            GridColumn.FieldName = "OQUANTITY";
            GridColumn.FormatString = Settings.Global.QuantityFormat;
            GridColumn.CoerceDecimal = Utility.CoerceDecimal;
            GridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            AgeColGrid.Columns.Add(GridColumn);

            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            GridColumn.DataType = DGridDataType.Decimal;
            GridColumn.Header = "Op.Value";
            GridColumn.ToolTip = sdate.ToString(Settings.Global.DateFormatString);
            GridColumn.Footer = "";
            GridColumn.FieldName = "OAMOUNT";
            GridColumn.FormatString = Settings.Global.NumberFormat;
            GridColumn.CoerceDecimal = Utility.CoerceDecimal;
            GridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            AgeColGrid.Columns.Add(GridColumn);

            // The age bands come in quantity/value pairs whose tooltips give the range: Q30/A30
            // under 30 days, Q60/A60 30 to 60, Q90/A90 60 to 90, Q120/A120 90 to 120,
            // QABOVE/AABOVE 120 days and over.
            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            GridColumn.DataType = DGridDataType.Decimal;
            GridColumn.Header = "30 Stock";
            GridColumn.ToolTip = "< 30 days";
            GridColumn.Footer = "";
            GridColumn.FieldName = "Q30";
            GridColumn.FormatString = Settings.Global.QuantityFormat;
            GridColumn.CoerceDecimal = Utility.CoerceDecimal;
            GridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            AgeColGrid.Columns.Add(GridColumn);

            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            GridColumn.DataType = DGridDataType.Decimal;
            GridColumn.Header = "30 Value";
            GridColumn.ToolTip = "< 30 days";
            GridColumn.Footer = "";
            GridColumn.FieldName = "A30";
            GridColumn.FormatString = Settings.Global.NumberFormat;
            GridColumn.CoerceDecimal = Utility.CoerceDecimal;
            GridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            AgeColGrid.Columns.Add(GridColumn);

            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            GridColumn.DataType = DGridDataType.Decimal;
            GridColumn.Header = "60 Stock";
            GridColumn.ToolTip = "30 - 60 days";
            GridColumn.Footer = "";
            GridColumn.FieldName = "Q60";
            GridColumn.FormatString = Settings.Global.QuantityFormat;
            GridColumn.CoerceDecimal = Utility.CoerceDecimal;
            GridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            AgeColGrid.Columns.Add(GridColumn);

            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            GridColumn.DataType = DGridDataType.Decimal;
            GridColumn.Header = "60 Value";
            GridColumn.ToolTip = "30 - 60 days";
            GridColumn.Footer = "";
            GridColumn.FieldName = "A60";
            GridColumn.FormatString = Settings.Global.NumberFormat;
            GridColumn.CoerceDecimal = Utility.CoerceDecimal;
            GridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            AgeColGrid.Columns.Add(GridColumn);

            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            GridColumn.DataType = DGridDataType.Decimal;
            GridColumn.Header = "90 Stock";
            GridColumn.ToolTip = "60 - 90 days";
            GridColumn.Footer = "";
            GridColumn.FieldName = "Q90";
            GridColumn.FormatString = Settings.Global.QuantityFormat;
            GridColumn.CoerceDecimal = Utility.CoerceDecimal;
            GridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            AgeColGrid.Columns.Add(GridColumn);

            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            GridColumn.DataType = DGridDataType.Decimal;
            GridColumn.Header = "90 Value";
            GridColumn.ToolTip = "60 - 90 days";
            GridColumn.Footer = "";
            GridColumn.FieldName = "A90";
            GridColumn.FormatString = Settings.Global.NumberFormat;
            GridColumn.CoerceDecimal = Utility.CoerceDecimal;
            GridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            AgeColGrid.Columns.Add(GridColumn);

            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            GridColumn.DataType = DGridDataType.Decimal;
            GridColumn.Header = "120 Stock";
            GridColumn.ToolTip = "90 - 120 days";
            GridColumn.Footer = "";
            GridColumn.FieldName = "Q120";
            GridColumn.FormatString = Settings.Global.QuantityFormat;
            GridColumn.CoerceDecimal = Utility.CoerceDecimal;
            GridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            AgeColGrid.Columns.Add(GridColumn);

            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            GridColumn.DataType = DGridDataType.Decimal;
            GridColumn.Header = "120 Value";
            GridColumn.ToolTip = "90 - 120 days";
            GridColumn.Footer = "";
            GridColumn.FieldName = "A120";
            GridColumn.FormatString = Settings.Global.NumberFormat;
            GridColumn.CoerceDecimal = Utility.CoerceDecimal;
            GridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            AgeColGrid.Columns.Add(GridColumn);

            // Last age band. Its tooltip reads ">= 120 days", which tells it apart from the 90 to
            // 120 pair above.
            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            GridColumn.DataType = DGridDataType.Decimal;
            GridColumn.Header = "120 Stock";
            GridColumn.ToolTip = ">= 120 days";
            GridColumn.Footer = "";
            GridColumn.FieldName = "QABOVE";
            GridColumn.FormatString = Settings.Global.QuantityFormat;
            GridColumn.CoerceDecimal = Utility.CoerceDecimal;
            GridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            AgeColGrid.Columns.Add(GridColumn);

            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            GridColumn.DataType = DGridDataType.Decimal;
            GridColumn.Header = "120 Value";
            GridColumn.ToolTip = ">= 120 days";
            GridColumn.Footer = "";
            GridColumn.FieldName = "AABOVE";
            GridColumn.FormatString = Settings.Global.NumberFormat;
            GridColumn.CoerceDecimal = Utility.CoerceDecimal;
            GridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            AgeColGrid.Columns.Add(GridColumn);

            // Closing balances take the report date as their tooltip.
            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            GridColumn.DataType = DGridDataType.Decimal;
            GridColumn.Header = "Cl.Stock";
            GridColumn.ToolTip = rdate.ToString(Settings.Global.DateFormatString);
            GridColumn.Footer = "";
            GridColumn.FieldName = "CQUANTITY";
            GridColumn.FormatString = Settings.Global.QuantityFormat;
            GridColumn.CoerceDecimal = Utility.CoerceDecimal;
            GridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            AgeColGrid.Columns.Add(GridColumn);

            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            GridColumn.DataType = DGridDataType.Decimal;
            GridColumn.Header = "Cl.Value";
            GridColumn.ToolTip = rdate.ToString(Settings.Global.DateFormatString);
            GridColumn.Footer = "";
            GridColumn.FieldName = "CAMOUNT";
            GridColumn.FormatString = Settings.Global.NumberFormat;
            GridColumn.CoerceDecimal = Utility.CoerceDecimal;
            GridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            AgeColGrid.Columns.Add(GridColumn);

            // ID is the grid's row key: it is marked as the primary key and hidden, so it is never
            // shown but is still declared with the other columns.
            GridColumn = new DGridColumn(DGridColumnType.TextBox, AgeColGrid);
            GridColumn.DataType = DGridDataType.Integer;
            GridColumn.Header = "ID";
            GridColumn.Footer = "";
            GridColumn.FieldName = "ID";
            GridColumn.IsPrimaryKey = true;
            GridColumn.Hidden = true;
            GridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            AgeColGrid.Columns.Add(GridColumn);
            // FIELD LIST END

            AgeColGrid.BrowseData = new SQLBrowse(AgeColGrid, ConnectionString.Database, "ONEX." + table, null, null);
            // Start is called last, after the columns and BrowseData are both set on the grid.
            AgeColGrid.Start();
        }
    }
}

/*
 * Shows the rows of a caller-supplied table in a grid and lets the user open the item behind the
 * selected row. The caller sets T before the window loads, and Window_Loaded builds the columns
 * and binds T through StartGrid. Edit_Click passes the GOODS id of the current row to the goods
 * editor in an IOParams object. When that editor reports Done, the user is told to refresh the
 * report, because this window never reloads T.
 */
using System;
using System.Data;
using System.Windows;

namespace Dorleno.TaxReports
{
    public partial class GSTErrorDetails:Window
    {
        /// <summary>
        /// Must be assigned before the window is shown, since StartGrid binds it on load; rows need
        /// SNO, GOODSNAME, FREE, AMOUNT, ERROR and an int GOODS column.
        /// </summary>
        public DataTable T;
        public GSTErrorDetails()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender,RoutedEventArgs e)
        {
            Caption.Text = Settings.Country.TaxSystem + " " + Title;
            try
            {
                // A failure while building the grid is shown as a message instead of ending the
                // dialog, and focus still moves to the grid afterwards.
                StartGrid();
            }
            catch(Exception ex)
            {
                ExceptionMessage.ShowError(ex,Title);
            }
            GSTErrorDetailGrid.Focus();
        }

        private void OK_Click(object sender,RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            GSTErrorDetailGrid.Focus();
        }

        public void StartGrid()
        {
            var nscolumn = new DGridColumn(DGridColumnType.TextBox, GSTErrorDetailGrid);
            nscolumn.DataType = DGridDataType.Integer;
            nscolumn.Header = "No.";
            nscolumn.ToolTip = "Serial Number";
            nscolumn.FieldName = "SNO";
            nscolumn.HorizontalContentAlignment = HorizontalAlignment.Right;

            GSTErrorDetailGrid.Columns.Add(nscolumn);

            var goods = new DGridColumn(DGridColumnType.TextBox, GSTErrorDetailGrid);
            goods.DataType = DGridDataType.String;
            goods.Header = "Items";
            goods.Footer = "";
            goods.FieldName="GOODSNAME";
            GSTErrorDetailGrid.Columns.Add(goods);

            var free = new DGridColumn(DGridColumnType.CheckBox, GSTErrorDetailGrid);
            free.DataType = DGridDataType.String;
            free.Header = "F";
            free.Footer = "";
            free.ToolTip = "Free of Cost";
            free.FieldName = "FREE";
            // Only the exact string "Y" shows as ticked; "N", an empty string or any other value
            // shows unticked.
            free.GetBool = (string b) => { return (b == "Y") ? true : false; };
            free.HorizontalContentAlignment = HorizontalAlignment.Center;
            GSTErrorDetailGrid.Columns.Add(free);

            var amount = new DGridColumn(DGridColumnType.TextBox, GSTErrorDetailGrid);
            amount.DataType = DGridDataType.Decimal;
            amount.Header = "Amount";
            amount.Footer = "";
            amount.FieldName="AMOUNT";
            amount.FormatString=Settings.Global.NumberFormat;
            amount.CoerceDecimal=Utility.CoerceDecimal;
            amount.HorizontalContentAlignment = HorizontalAlignment.Right;
            GSTErrorDetailGrid.Columns.Add(amount);

            var detail = new DGridColumn(DGridColumnType.TextBox, GSTErrorDetailGrid);
            detail.DataType = DGridDataType.String;
            detail.Header = "Error or Aberration";
            detail.Footer = "";
            detail.FieldName="ERROR";
            detail.FillGrid=true;
            detail.DGridColumnProperties=new DGridCellProperties();
            detail.DGridColumnProperties.Foreground=System.Windows.Media.Brushes.OrangeRed;
            detail.DGridColumnProperties.IsItalic=true;
            GSTErrorDetailGrid.Columns.Add(detail);

            GSTErrorDetailGrid.BrowseData=new BrowseTable(GSTErrorDetailGrid, T);
            GSTErrorDetailGrid.Start();
        }

        private void Edit_Click(object sender,RoutedEventArgs e)
        {
            // Skips editing when the grid has no rows, where there is no current row to read.
            if(WinExtension.IsValid(this) && GSTErrorDetailGrid.HasRows())
            {
                try
                {
                    var IOParams = new IOParams();
                    DataRow dataRow = GSTErrorDetailGrid.GetCurrentDataRow();
                    // The unboxing cast needs GOODS to hold an int; DBNull or another type throws
                    // and is reported by the catch below.
                    IOParams.ID = (int) dataRow["GOODS"];
                    var win = new Goods.EditGoods {Params = IOParams, Owner = this};
                    win.ShowDialog();
                    // Done is read from the same IOParams object the editor received, while the
                    // rows in T stay unchanged.
                    if(IOParams.Done) MessageBox.Show("Please click on Refresh to update report.",Title,MessageBoxButton.OK,MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex,Title);
                }
            }
            // Runs on every path, even when the guard fails or an error was shown, so the grid
            // always regains focus.
            PushFocus();
        }
    }
}

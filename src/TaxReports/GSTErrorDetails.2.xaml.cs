/*
 * Shows a caller-supplied table of item-level tax errors in a read-only grid and lets the user
 * open the goods editor for the selected row. The caller must set T before the window loads,
 * because Window_Loaded builds the columns and binds T to the grid. Edits made through the goods
 * editor do not reload this grid; the user is only asked to refresh the report.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Media;

namespace Dorleno.TaxReports
{
    public partial class GSTErrorDetails : Window
    {
        /// <summary>
        /// Rows are read through the field names set in StartGrid (SNO, GOODSNAME, FREE, AMOUNT,
        /// ERROR), and Edit_Click also reads GOODS.
        /// </summary>
        public DataTable T;
        public GSTErrorDetails()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The caption puts the country's tax system name in front of the window title.
            Caption.Text = Settings.Country.TaxSystem + " " + Title;
            try
            {
                // Any failure while building or binding the grid is shown in a message, and focus
                // still moves to the grid.
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            GSTErrorDetailGrid.Focus();
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        public void PushFocus()
        {
            GSTErrorDetailGrid.Focus();
        }
        public void StartGrid()
        {
            DGridColumn dgc;
            dgc = new DGridColumn(DGridColumnType.TextBox, GSTErrorDetailGrid);
            dgc.DataType = DGridDataType.Integer;
            dgc.Header = "No.";
            dgc.ToolTip = "Serial Number";
            dgc.FieldName = "SNO";
            dgc.HorizontalContentAlignment = HorizontalAlignment.Right;
            GSTErrorDetailGrid.Columns.Add(dgc);

            dgc = new DGridColumn(DGridColumnType.TextBox, GSTErrorDetailGrid);
            dgc.DataType = DGridDataType.String;
            dgc.Header = "Items";
            dgc.Footer = "";
            dgc.FieldName = "GOODSNAME";
            GSTErrorDetailGrid.Columns.Add(dgc);

            dgc = new DGridColumn(DGridColumnType.CheckBox, GSTErrorDetailGrid);
            dgc.DataType = DGridDataType.String;
            dgc.Header = "F";
            dgc.Footer = "";
            dgc.ToolTip = "Free of Cost";
            dgc.FieldName = "FREE";
            // A FREE value of exactly "Y" shows as checked, while "N", an empty string or null all
            // show as unchecked.
            dgc.GetBool = (s) => { return s == "Y" ? true : false; };
            dgc.HorizontalContentAlignment = HorizontalAlignment.Center;
            GSTErrorDetailGrid.Columns.Add(dgc);

            dgc = new DGridColumn(DGridColumnType.TextBox, GSTErrorDetailGrid);
            dgc.DataType = DGridDataType.Decimal;
            dgc.Header = "Amount";
            dgc.Footer = "";
            dgc.FieldName = "AMOUNT";
            dgc.FormatString = Settings.Global.NumberFormat;
            dgc.CoerceDecimal = Utility.CoerceDecimal;
            dgc.HorizontalContentAlignment = HorizontalAlignment.Right;
            GSTErrorDetailGrid.Columns.Add(dgc);

            dgc = new DGridColumn(DGridColumnType.TextBox, GSTErrorDetailGrid);
            dgc.DataType = DGridDataType.String;
            dgc.Header = "Error or Aberration";
            dgc.Footer = "";
            dgc.FieldName = "ERROR";
            dgc.FillGrid = true;
            dgc.DGridColumnProperties = new DGridCellProperties();
            dgc.DGridColumnProperties.Foreground = Brushes.OrangeRed;
            dgc.DGridColumnProperties.IsItalic = true;
            GSTErrorDetailGrid.Columns.Add(dgc);

            // Binds T to the grid only after all five columns are defined, and then starts it.
            GSTErrorDetailGrid.BrowseData = new BrowseTable(GSTErrorDetailGrid, T);
            GSTErrorDetailGrid.Start();
        }
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && GSTErrorDetailGrid.HasRows())
            {
                try
                {
                    IOParams params1 = new IOParams();
                    var CurrentRow = GSTErrorDetailGrid.GetCurrentDataRow();
                    // The cast succeeds only if GOODS holds a boxed int, so a null or a
                    // differently typed value throws and is reported by the catch below.
                    params1.ID = (int)CurrentRow["GOODS"];
                    Dorleno.Goods.EditGoods window = new Dorleno.Goods.EditGoods() { Params = params1, Owner = this };
                    window.ShowDialog();
                    // Nothing here reloads T, so the rows stay as they were until the report is
                    // refreshed.
                    if (params1.Done)
                    {
                        _ = MessageBox.Show("Please click on Refresh to update report.", Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            // Focus goes back to the grid whether or not the editor was opened.
            PushFocus();
        }
    }
}

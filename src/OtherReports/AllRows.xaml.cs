/*
 * Read-only grid that lists NAME and AMOUNT rows from a table supplied by the opener. T,
 * SubCaption and FormatString must be set before the window loads, since StartGrid reads them in
 * the Loaded handler. Any failure while building the grid is shown in an error message.
 */
using System;
using System.Data;

namespace Dorleno.OtherReports
{
    public partial class AllRows
    {
        /// <summary>
        /// Must have NAME and AMOUNT columns, which the two grid columns bind to.
        /// </summary>
        public DataTable T;
        public string SubCaption = "";
        public string FormatString = "";

        public AllRows()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        public void StartGrid()
        {
            DGridColumn DCL;

            DCL = new DGridColumn(DGridColumnType.TextBox, AllDataGrid);
            DCL.DataType = DGridDataType.String;
            DCL.Header = "X-Axis";
            DCL.Footer = "";
            DCL.FieldName = "NAME";
            DCL.FillGrid = true;
            AllDataGrid.Columns.Add(DCL);

            DCL = new DGridColumn(DGridColumnType.TextBox, AllDataGrid);
            DCL.DataType = DGridDataType.Decimal;
            DCL.Header = "Y-Axis";
            // The caller's subcaption is shown as the tooltip of the amount column.
            DCL.ToolTip = SubCaption;
            DCL.Footer = "";
            DCL.FieldName = "AMOUNT";
            // Empty unless the caller sets FormatString before the window loads.
            DCL.FormatString = FormatString;
            DCL.CoerceDecimal = Utility.CoerceDecimal;
            DCL.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            AllDataGrid.Columns.Add(DCL);

            AllDataGrid.BrowseData = new BrowseTable(AllDataGrid, T);
            AllDataGrid.Start();
        }
    }
}

/*
 * Shows a read-only grid of salespeople with their sales amount and margin, drawn from a DataTable
 * that the caller places in T before the window loads. On load, the window adds three columns
 * bound to the NAME, AMOUNT and MARGIN fields, binds T to the grid, starts the grid and puts focus
 * on it. The window runs no queries of its own.
 */
using System;
using System.Data;
using System.Windows;

namespace Dorleno.OtherReports
{
    #region Window Class
    public partial class SMMargins : Window
    {
        /// <summary>
        /// Supplied by the caller and read once, when the window loads. It must contain NAME,
        /// AMOUNT and MARGIN columns, because StartGrid binds to those field names.
        /// </summary>
        public DataTable T;

        #region Constructor
        public SMMargins()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        #endregion

        #region EventHandlers
        #region Window_Loaded
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid is built before focus is pushed, so focus lands on a grid that already has
            // its columns and data.
            StartGrid();
            PushFocus();
        }
        #endregion
        #endregion

        #region Methods
        #region PushFocus
        public void PushFocus()
        {
            SMMGrid.Focus();
        }
        #endregion
        #endregion

        #region StartGrid
        public void StartGrid()
        {
            DGridColumn col;

            // The Salesman column takes any spare width through FillGrid. The two decimal columns
            // below share the global number format and decimal coercion.
            col = new DGridColumn(DGridColumnType.TextBox, SMMGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Salesman";
            col.FieldName = "NAME";
            col.FillGrid = true;
            SMMGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, SMMGrid);
            col.DataType = DGridDataType.Decimal;
            col.Header = "Amount";
            col.FieldName = "AMOUNT";
            col.ToolTip = "Quantity X Rate less Discount"; ;
            col.FormatString = Settings.Global.NumberFormat;
            col.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            SMMGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, SMMGrid);
            col.DataType = DGridDataType.Decimal;
            col.Header = "Margin";
            col.FieldName = "MARGIN";
            col.FormatString = Settings.Global.NumberFormat;
            col.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            SMMGrid.Columns.Add(col);

            // Binds whatever T holds at this moment, so T has to be assigned before the Loaded
            // event fires.
            SMMGrid.BrowseData = new BrowseTable(SMMGrid, T);

            SMMGrid.Start();
        }
        #endregion

        #region Button Clicks
        #region Close_Click
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
        #endregion
    }
    #endregion
}

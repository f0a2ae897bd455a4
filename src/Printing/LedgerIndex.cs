/*
 * Displays a ledger index table in a two-column grid of account names and page numbers. The caller
 * fills the public Index table before the window loads. The Loaded handler then builds the
 * columns, binds Index to the grid and starts it. Any failure is reported in a message titled with
 * the window title.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Dorleno.Accounting;
using Microsoft.Data.SqlClient;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;

namespace Dorleno.Printing
{
    /// <summary>
    /// Interaction logic for LedgerIndex.xaml
    /// </summary>
    public partial class LedgerIndex : Window
    {
        /// <summary>
        /// Must be set before the window is shown, because StartGrid binds it as is; its rows need
        /// NAME and PAGE columns that match the grid's field names.
        /// </summary>
        public DataTable Index;
        public LedgerIndex()
        {
            // Required to initialize variables
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Continue StartForm Code 
                StartGrid();
            }
            catch (System.Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }

        /// <summary>
        /// Defines both columns first, then binds Index, then starts the grid, so each column's
        /// FieldName must name a column of Index.
        /// </summary>
        public void StartGrid()
        {
            // Add columns
            DGridColumn gridColumn;

            gridColumn = new DGridColumn(DGridColumnType.TextBox, LedgerIndexGrid);
            gridColumn.DataType = DGridDataType.String;
            gridColumn.Header = "Account";
            gridColumn.FieldName = "NAME";
            gridColumn.FillGrid = true;
            LedgerIndexGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, LedgerIndexGrid);
            gridColumn.DataType = DGridDataType.Integer;
            gridColumn.Header = "Page No.";
            gridColumn.FieldName = "PAGE";
            gridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            LedgerIndexGrid.Columns.Add(gridColumn);

            // Bind table to grid
            LedgerIndexGrid.BrowseData = new BrowseTable(LedgerIndexGrid, Index);

            // Start
            LedgerIndexGrid.Start();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * Shows transactions in a WPF window as a grid with Date, Type, Number, Debit and Credit columns.
 * The grid browses the public table T, and the View action reads each row's TRANS and DOCUMENT
 * values to open the matching document. On load the window sets a help tooltip and then builds the
 * grid, so T is wrapped when StartGrid runs.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for RecPayTrans.xaml
    /// </summary>
    public partial class RecPayTrans : Window
    {
        /// <summary>
        /// T starts empty. Its rows supply the five shown fields plus the integer TRANS and
        /// DOCUMENT columns that View_Click reads.
        /// </summary>
        public DataTable T = new();
        public RecPayTrans() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            SetHelp();
            StartGrid();
        }
        private void SetHelp() {
            HelpBox.ToolTip = Document.GetVisuals();
        }
        private void Exit_Click(object sender, RoutedEventArgs e) {
            Close();
        }
        public void PushFocus() {
            RecPayTransGrid.Focus();
        }
        /// <summary>
        /// Columns are added in display order, and each FieldName names the column of T it shows.
        /// The browse source is attached and Start called only after all five columns exist.
        /// </summary>
        public void StartGrid() {
            DGridColumn column = new(DGridColumnType.TextBox, RecPayTransGrid)
                {
                    DataType = DGridDataType.DateTime,
                    Header = "Date",
                    Footer = "",
                    FieldName = "DATE",
                    FormatString = Settings.Global.DateFormatString,
                };
            RecPayTransGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, RecPayTransGrid)
            {
                DataType = DGridDataType.String,
                Header = "Type",
                ToolTip = "Document Type",
                Footer = "",
                FieldName = "DTYPE",
            };
            RecPayTransGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, RecPayTransGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER",
                FillGrid = true
            };
            RecPayTransGrid.Columns.Add(column);

            // Debit and Credit share the global number format and decimal coercion, and are
            // right-aligned so amounts line up.
            column = new DGridColumn(DGridColumnType.TextBox, RecPayTransGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Debit",
                Footer = "",
                FieldName = "DEBIT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            RecPayTransGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, RecPayTransGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Credit",
                Footer = "",
                FieldName = "CREDIT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            RecPayTransGrid.Columns.Add(column);

            // This wraps the same T instance held in the field, so the grid reads that table
            // rather than a separate one.
            RecPayTransGrid.BrowseData = new BrowseTable(RecPayTransGrid, T);

            RecPayTransGrid.Start();
        }
        private void View_Click(object sender, RoutedEventArgs e) {
            if(RecPayTransGrid.HasRows()) {
                try {
                    // The zero defaults mean nothing opens unless the current row yields two
                    // positive ids.
                    int TRANS = 0;
                    int DOCUMENT = 0;
                    DataRow? row = RecPayTransGrid.GetCurrentDataRow();
                    if(row != null) {
                        // A DBNull or non-int value here makes the cast throw, and the catch below
                        // reports it with the window title.
                        TRANS = (int) row["TRANS"];
                        DOCUMENT = (int) row["DOCUMENT"];
                        // For example, TRANS 5 with DOCUMENT 0 skips the view silently.
                        if(TRANS > 0 &&  DOCUMENT > 0) {
                            DocumentView.ViewDocument(Document.GetDocument(DOCUMENT),DocumentClass.Regular,TRANS, this, true);
                        }
                    }
                }
                catch(Exception ex) {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            // Focus returns to the grid in every case: after a view, a skipped row, an error, or
            // an empty grid.
            PushFocus();
        }
    }
}

/*
 * Shows the taxes of a GenBox for each goods or service in a grid, with a footer total for each
 * selected tax type. The caller sets GenBox; on load, GSTObject.GetDisplayTable builds T from it.
 * StartGrid adds the fixed columns plus one column per selected tax type, and SetTotals sums those
 * columns into their footers. Errors during load are shown, and Started still becomes true
 * afterwards.
 */
using System;
using System.Data;
using System.Windows;

namespace Dorleno.Documents {

    public partial class GSTGrid : Window {

        /// <summary>
        /// Must be set before the window loads; its TaxTypesList decides both the extra columns and
        /// the totals.
        /// </summary>
        public GenBox GenBox;
        public DataTable T;
        /// <summary>
        /// Set to true at the end of Window_Loaded, even when loading failed.
        /// </summary>
        public bool Started = false;

        public GSTGrid() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            try {
                this.T = GSTObject.GetDisplayTable(this.GenBox);
                this.StartGrid();
                this.SetTotals();
            }
            catch (Exception ex) {
                ExceptionMessage.ShowError(ex, "Error");
            }
            this.Started = true;
            this.PushFocus();
        }

        public void PushFocus() {
            this.TAXGrid.Focus();
        }

        public void StartGrid() {
            DGridColumn column;
            column = new DGridColumn(DGridColumnType.TextBox, this.TAXGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Goods or Service";
            column.FieldName = "NAME";
            column.FillGrid = true;
            this.TAXGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, this.TAXGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Amount";
            column.FieldName = "AMOUNT";
            column.MinWidth = 84;
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.TAXGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, this.TAXGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Taxable";
            column.ToolTip = "Taxable Amount";
            column.FieldName = "TAXABLE";
            column.MinWidth = 84;
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.TAXGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, this.TAXGrid);
            column.DataType = DGridDataType.String;
            column.Header = Settings.Global.TaxSystem + " %";
            column.FieldName = "RATE";
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.TAXGrid.Columns.Add(column);

            // One decimal column per selected tax type; CTT.FieldName must name a column of T,
            // because SetTotals reads R[CTT.FieldName].
            foreach (CandidateTaxType CTT in this.GenBox.TaxTypesList) {
                if (CTT.Selected) {
                    column = new DGridColumn(DGridColumnType.TextBox, this.TAXGrid);
                    column.DataType = DGridDataType.Decimal;
                    column.Header = CTT.TaxType.ShortName;
                    column.FieldName = CTT.FieldName;
                    column.MinWidth = 84;
                    column.Decimals = Settings.Global.Decimals;
                    column.FormatString = Settings.Global.NumberFormat;
                    column.HorizontalContentAlignment = HorizontalAlignment.Right;
                    this.TAXGrid.Columns.Add(column);
                }
            }

            // Data
            this.TAXGrid.BrowseData = new BrowseTable(this.TAXGrid, this.T);
            this.TAXGrid.Start();
            this.SetTotals();
        }

        private void Close_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// For each selected tax type, adds that column over every row of T and skips DBNull; for
        /// example, rows of 18.00, null and 9.00 give a footer of 27.00. Errors are shown, not
        /// rethrown.
        /// </summary>
        public void SetTotals() {
            try {
                // Taxes
                foreach (CandidateTaxType CTT in this.GenBox.TaxTypesList) {
                    if (CTT.Selected) {
                        decimal amt = 0;
                        foreach (DataRow R in this.T.Rows) {
                            if (R[CTT.FieldName] != DBNull.Value) {
                                amt += (decimal)R[CTT.FieldName];
                            }
                        }
                        // Uses the column that StartGrid added under the same FieldName, so
                        // StartGrid must have run first.
                        this.TAXGrid.GetColumn(CTT.FieldName).Footer = amt.ToString(Settings.Global.NumberFormat);
                    }
                }
                this.TAXGrid.RefreshGrid();
            }
            catch (Exception ex) {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }

    }

}

/*
 * Builds and fills a per-product stock movement grid for the location and period held in Params.
 * StartGrid creates the fixed columns, then a quantity and an amount column for every document in
 * SQL.Documents, then the closing and hidden key columns, and binds the grid to the object named
 * by SQL.Movement. Window_Loaded shows the dates and location, builds the grid, then writes footer
 * totals from SQL.Totals and reports any error in a message box. Both exit paths go through
 * ConfirmClosing, which either closes the window or returns focus to the grid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.FinancialReports {
    public partial class StockValueMovements : Window {
        /// <summary>
        /// Report period and location, which the caller must assign before the window is shown,
        /// because Window_Loaded and StartGrid read From, To and LocationName from it.
        /// </summary>
        public ReportParams Params;
        /// <summary>
        /// Supplies the documents that decide the dynamic columns, footer totals keyed by column
        /// field name, and the Movement name used as the data source; it is also needed before the
        /// window loads.
        /// </summary>
        public GoodsMovementSQL SQL;

        public StockValueMovements() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            From.OriginalDate = Params.From;
            To.OriginalDate = Params.To;

            LocationName.Text = Params.LocationName;

            try {
                // Must come first, because the footer loops below look columns up with GetColumn
                // and those columns exist only after StartGrid has added them.
                StartGrid();

                // Every document amount column starts with a formatted zero footer, so a document
                // with no entry in SQL.Totals shows 0 rather than a blank. With DTypes X and Y and
                // Totals holding only XA, the YA footer stays 0, and the quantity footers stay
                // empty.
                foreach (Document document in SQL.Documents) {
                    string column = document.DType + "A";
                    SVMMGrid.GetColumn(column).Footer = 0.ToString(Settings.Global.NumberFormat);
                }

                // Each key is a grid field name, such as a DType followed by A, and must match a
                // column built in StartGrid; its value overwrites the zero set above.
                foreach (KeyValuePair<string, decimal> pair in SQL.Totals) {
                    SVMMGrid.GetColumn(pair.Key).Footer = pair.Value.ToString(Settings.Global.NumberFormat);
                }
                SVMMGrid.Reset();
            } catch (Exception Ex) {
                // A failure while building the grid or writing footers is shown with the window
                // title; the window stays open and focus still moves to the grid.
                ExceptionMessage.ShowError(Ex, Title);
            }

            PushFocus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e) {
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e) {
            ConfirmClosing();
        }

        /// <summary>
        /// Shared by both close handlers: Yes closes the window, while No leaves it open and gives
        /// keyboard focus back to the grid.
        /// </summary>
        public void ConfirmClosing() {
            if (System.Windows.MessageBox.Show("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                Close();
            else
                PushFocus();
        }

        public void PushFocus() {
            SVMMGrid.Focus();
        }

        /// <summary>
        /// Columns appear in the order they are added: name, unit, code, type icon and tax, opening
        /// quantity and value, a quantity and an amount column per document, closing quantity and
        /// value, then two hidden key columns.
        /// </summary>
        public void StartGrid() {
            DGridColumn column;

            column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Name";
            column.Footer = "";
            column.FieldName = "NAME";
            // Settings.GoodsSort picks the sort column: N marks Name, C marks Code below, and any
            // other value marks neither.
            if (Settings.GoodsSort == "N")
                column.IsSortColumn = true;
            column.FillGrid = true;
            SVMMGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Unit";
            column.Footer = "";
            column.FieldName = "UNITNAME";
            // Function holds a SQL select expression whose alias equals FieldName, so the computed
            // value is read under UNITNAME; ICON and TNAME follow the same pattern.
            column.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
            SVMMGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Code";
            column.Footer = "";
            column.FieldName = "CODE";
            if (Settings.GoodsSort == "C")
                column.IsSortColumn = true;
            SVMMGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.IconBox, SVMMGrid);
            column.Header = "T";
            column.Footer = "";
            column.ToolTip = "Goods or Service";
            column.FieldName = "ICON";
            // TYPE G maps to Goods and S to Service; any other value, NULL included, becomes None.
            column.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            column.HorizontalContentAlignment = HorizontalAlignment.Center;
            SVMMGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
            column.DataType = DGridDataType.String;
            column.Header = Settings.Global.TaxSystem;
            column.Footer = "";
            column.FieldName = "TNAME";
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
            SVMMGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Op.Qty";
            // Opening columns carry the start date in their tooltip and closing columns carry the
            // end date, so each figure is labelled with its day.
            column.ToolTip = "Opening Quantity\n" + Params.From.ToLongDateString();
            column.Footer = "";
            column.FieldName = "OSTOCK";
            column.FormatString = Settings.Global.QuantityFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SVMMGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Op.Val";
            column.ToolTip = "Opening Value\n" + Params.From.ToLongDateString();
            column.Footer = "";
            column.FieldName = "OVALUE";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SVMMGrid.Columns.Add(column);

            // Each document adds two columns whose field names are its DType plus Q or A, so a
            // DType of S gives SQ and SA. Window_Loaded rebuilds the same A names to set footers,
            // so the suffixes must stay in step.
            foreach (Document document in SQL.Documents) {
                column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
                column.DataType = DGridDataType.Decimal;
                column.Header = Document.GetColumnName(document) + "-Q";
                column.ToolTip = document.Name + "\nQuantity";
                column.Footer = "";
                column.FieldName = document.DType + "Q";
                column.FormatString = Settings.Global.QuantityFormat;
                column.CoerceDecimal = Utility.CoerceDecimal;
                column.HorizontalContentAlignment = HorizontalAlignment.Right;
                SVMMGrid.Columns.Add(column);

                column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
                column.DataType = DGridDataType.Decimal;
                column.Header = Document.GetColumnName(document) + "-A";
                column.ToolTip = document.Name + "\nAmount";
                column.Footer = "";
                column.FieldName = document.DType + "A";
                column.FormatString = Settings.Global.NumberFormat;
                column.CoerceDecimal = Utility.CoerceDecimal;
                column.HorizontalContentAlignment = HorizontalAlignment.Right;
                SVMMGrid.Columns.Add(column);
            }

            column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Quantity";
            column.ToolTip = "Closing Quantity\n" + Params.To.ToLongDateString();
            column.Footer = "";
            column.FieldName = "CSTOCK";
            column.FormatString = Settings.Global.QuantityFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SVMMGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Value";
            column.ToolTip = "Closing Value\n" + Params.To.ToLongDateString();
            column.Footer = "";
            column.FieldName = "CVALUE";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SVMMGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "GID";
            column.Footer = "";
            column.FieldName = "GOODS";
            column.Hidden = true;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SVMMGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, SVMMGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "ID";
            column.Footer = "";
            column.FieldName = "ID";
            // ID is marked as the primary key, and it and GOODS remain in the column set even
            // though both are hidden.
            column.IsPrimaryKey = true;
            column.Hidden = true;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SVMMGrid.Columns.Add(column);

            // Reads from the object named by SQL.Movement with an ONEX prefix through
            // ConnectionString.Database; the last two arguments are passed as null.
            SVMMGrid.BrowseData = new SQLBrowse(SVMMGrid, ConnectionString.Database, "ONEX." + SQL.Movement, null, null);

            // Called last, once every column and BrowseData are in place.
            SVMMGrid.Start();
        }
    }
}

/*
 * Lists individual report rows from a database table named by the caller and opens the underlying
 * document for the selected row. Before showing the window, the caller sets DId, TableName,
 * Caption and the totals. Window_Loaded then runs StartGrid, which builds DId-dependent columns
 * plus hidden key columns, browses the table through SQLBrowse and writes the totals into footers.
 * View_Click reads the hidden TRANS and DOCUMENT values of the current row and passes them to
 * DocumentView. Focus returns to the grid after loading, after viewing, and after a declined exit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.OtherReports
{
    public partial class CustomReportTrans : Window
    {
        /// <summary>
        /// Selects the layout: 3 or less adds Debit and Credit; above 3 adds Item, Unit, Quantity,
        /// Amount and Discount; exactly 7 also adds Cost, Margin and %. It is read only during
        /// loading.
        /// </summary>
        public int DId = 0;

        /// <summary>
        /// Table name without a prefix; StartGrid prepends "ONEX.", so a TableName of T1 is browsed
        /// as ONEX.T1.
        /// </summary>
        public string TableName = "";
        public string Caption = "";

        /// <summary>
        /// Caller-computed totals shown as footers exactly as given. Quantity, Amount and Discount
        /// are shown when DId is above 3, and Cost and TotalMargin only when DId is 7.
        /// </summary>
        public decimal Quantity = 0;
        public decimal Amount = 0;
        public decimal Discount = 0;
        public decimal Cost = 0;
        public decimal TotalMargin = 0;

        public CustomReportTrans()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Debit/Credit layout (DId 3 or less) gets a minimum panel width of 600.
                if (DId <= 3)
                    BottomPanel.MinWidth = 600;

                RepParams.Text = Caption;

                StartGrid();
            }

            catch (Exception ex)
            {
                // After an error the grid may be only partly built, but the window stays open.
                ExceptionMessage.ShowError(ex, Title);
            }

            // Runs whether or not loading failed.
            PushFocus();
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        public void ConfirmClosing()
        {
            // The window closes only on Yes. On No it stays open and focus goes back to the grid.
            if (AlertBox.MessageBoxEx("Exit" + "\n" + this.Title + " ?", "Exit",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Close();
                return;
            }

            PushFocus();
        }

        public void PushFocus()
        {
            RepGenTransGrid.Focus();
        }

        public void StartGrid()
        {
            // One variable is reused for every column; columns appear in the order they are added.
            DGridColumn C;

            C = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
            // Dates are shown with the global DateFormatString.
            C.DataType = DGridDataType.DateTime;
            C.Header = "Date";
            C.Footer = "";
            C.FieldName = "DATE";
            C.FormatString = Settings.Global.DateFormatString;
            RepGenTransGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Number";
            C.Footer = "";
            C.FieldName = "NUMBER";
            RepGenTransGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Particulars";
            C.Footer = "";
            C.FieldName = "ACCOUNTNAME";
            C.FillGrid = true;
            RepGenTransGrid.Columns.Add(C);

            // Unlike the summary window, there is no IsGoods switch here: the item columns appear
            // whenever DId is above 3. Example: DId 5 gives Date, Number, Particulars, Item, Unit,
            // Quantity, Amount, Discount. DId 1 gives Date, Number, Particulars, Debit, Credit.
            if (DId > 3)
            {
                C = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                C.DataType = DGridDataType.String;
                C.Header = "Item";
                C.Footer = "";
                C.FieldName = "GOODSNAME";
                RepGenTransGrid.Columns.Add(C);

                C = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                C.DataType = DGridDataType.String;
                C.Header = "Unit";
                C.Footer = "";
                C.FieldName = "UNITNAME";
                RepGenTransGrid.Columns.Add(C);

                C = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "Quantity";
                C.Footer = "";
                C.FieldName = "QUANTITY";
                C.FormatString = Settings.Global.QuantityFormat;
                C.CoerceDecimal = Utility.CoerceDecimal;
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                RepGenTransGrid.Columns.Add(C);

                C = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "Amount";
                C.Footer = "";
                C.FieldName = "AMOUNT";
                C.FormatString = Settings.Global.NumberFormat;
                C.CoerceDecimal = Utility.CoerceDecimal;
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                RepGenTransGrid.Columns.Add(C);

                C = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "Discount";
                C.Footer = "";
                C.FieldName = "DISCOUNT";
                C.FormatString = Settings.Global.NumberFormat;
                C.CoerceDecimal = Utility.CoerceDecimal;
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                RepGenTransGrid.Columns.Add(C);
            }

            else
            {
                C = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "Debit";
                C.Footer = "";
                C.FieldName = "DEBIT";
                C.FormatString = Settings.Global.NumberFormat;
                C.CoerceDecimal = Utility.CoerceDecimal;
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                RepGenTransGrid.Columns.Add(C);

                C = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "Credit";
                C.Footer = "";
                C.FieldName = "CREDIT";
                C.FormatString = Settings.Global.NumberFormat;
                C.CoerceDecimal = Utility.CoerceDecimal;
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                RepGenTransGrid.Columns.Add(C);
            }

            // DId 7 also passes the DId > 3 test, so these columns follow Amount and Discount.
            if (DId == 7)
            {
                C = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "Cost";
                C.Footer = "";
                C.FieldName = "COST";
                C.FormatString = Settings.Global.NumberFormat;
                C.CoerceDecimal = Utility.CoerceDecimal;
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                RepGenTransGrid.Columns.Add(C);

                C = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "Margin";
                C.Footer = "";
                C.FieldName = "MARGIN";
                C.FormatString = Settings.Global.NumberFormat;
                C.CoerceDecimal = Utility.CoerceDecimal;
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                RepGenTransGrid.Columns.Add(C);

                C = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
                C.DataType = DGridDataType.Decimal;
                C.Header = "%";
                C.ToolTip = "Margin in %";
                C.Footer = "";
                C.FieldName = "MPERCENT";
                // The percent column uses a fixed two decimals instead of NumberFormat.
                C.Decimals = 2;
                C.CoerceDecimal = Utility.CoerceDecimal;
                C.HorizontalContentAlignment = HorizontalAlignment.Right;
                RepGenTransGrid.Columns.Add(C);
            }

            // The four hidden columns are never shown but still carry row values: TRANSORT is the
            // sort column, TRANS and DOCUMENT are read by View_Click, and ID is the primary key.
            // The browsed table must supply all four.
            C = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
            C.DataType = DGridDataType.String;
            C.Header = "SORT";
            C.Footer = "";
            C.FieldName = "TRANSORT";
            C.IsSortColumn = true;
            C.Hidden = true;
            RepGenTransGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "T";
            C.Footer = "";
            C.FieldName = "TRANS";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RepGenTransGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "D";
            C.Footer = "";
            C.FieldName = "DOCUMENT";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RepGenTransGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RepGenTransGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RepGenTransGrid.Columns.Add(C);

            // Rows come from the database through SQLBrowse, using ConnectionString.Database and
            // the "ONEX."-prefixed table name.
            RepGenTransGrid.BrowseData = new SQLBrowse(RepGenTransGrid, ConnectionString.Database,
                "ONEX." + TableName, null, null);

            RepGenTransGrid.Start();
            
            // The Quantity footer uses QuantityFormat to match its column, while the money footers
            // use NumberFormat. The % column gets no footer.
            if (DId > 3)
            {
                RepGenTransGrid.SetFooter("QUANTITY", Quantity.ToString(Settings.Global.QuantityFormat));
                RepGenTransGrid.SetFooter("AMOUNT", Amount.ToString(Settings.Global.NumberFormat));
                RepGenTransGrid.SetFooter("DISCOUNT", Discount.ToString(Settings.Global.NumberFormat));
            }

            if (DId == 7)
            {
                RepGenTransGrid.SetFooter("COST", Cost.ToString(Settings.Global.NumberFormat));
                RepGenTransGrid.SetFooter("MARGIN", TotalMargin.ToString(Settings.Global.NumberFormat));
            }

            // Redraws the grid so the footer values just set are displayed.
            RepGenTransGrid.RefreshGrid();
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            // With no rows, nothing is opened and only the focus is reset.
            if (RepGenTransGrid.HasRows())
            {
                try
                {
                    int TransId = 0;
                    int DocId = 0;

                    // Both hidden values must be present in the current row; a missing one raises
                    // DorlenoException with DataReadError, which the catch below shows. The (int)
                    // cast unboxes the value, so a value stored as any other type throws
                    // InvalidCastException, which is caught the same way.
                    FieldValue F = RepGenTransGrid.GetCurrentFieldValue("TRANS");
                    if (F.Present)
                        TransId = (int)F.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    F = RepGenTransGrid.GetCurrentFieldValue("DOCUMENT");
                    if (F.Present)
                        DocId = (int)F.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // If either id is zero or negative, nothing opens and no message is shown.
                    // Otherwise the document is fetched by DocId and shown as
                    // DocumentClass.Regular with TransId and this window passed along.
                    if (TransId > 0 && DocId > 0)
                        DocumentView.ViewDocument(Document.GetDocument(DocId), DocumentClass.Regular, TransId, this, true);
                }

                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            // Focus returns to the grid whether a document was opened, skipped or failed.
            PushFocus();
        }
    }
}

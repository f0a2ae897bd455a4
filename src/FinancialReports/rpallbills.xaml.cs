/*
 * Displays a read-only list of bills read from a database table chosen by the caller, and lets the
 * user open a bill's source document or its bill-transactions dialog. The caller sets TableName
 * and Total before the window loads. Window_Loaded then runs StartGrid, which defines the columns
 * and binds the grid to an SQLBrowse over that table, writes Total into the TOTAL footer and
 * resets the grid. View_Click and Bill_Click read the current row, including hidden key columns,
 * through GetCurrentFieldValue. Failures are shown in a message titled with the window title, and
 * focus then returns to the grid.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.FinancialReports
{
    public partial class RPAllBills : Window
    {
        /// <summary>
        /// Table the grid browses, prefixed with the ONEX schema in StartGrid; it must be set
        /// before the window loads, because it is read only during Window_Loaded.
        /// </summary>
        public string TableName;
        /// <summary>
        /// Shown only as the TOTAL column footer, formatted with the global number format; nothing
        /// here sums the rows, so the footer shows the value exactly as the caller supplied it.
        /// </summary>
        public decimal Total;

        public RPAllBills()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the shared window settings apply to a window whose
            // named controls already exist.
            CommonProperties.SetWindowProperties(this);
        }

        //----------------------------------------------------------------------

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A failure anywhere in grid setup is shown to the user instead of escaping the Loaded
            // event, and the window stays open with whatever columns were added before the error.
            try
            {
                StartGrid();
                // Has to come after StartGrid, because the TOTAL column is only added inside it.
                RPABTransGrid.GetColumn("TOTAL").Footer = Total.ToString(Settings.Global.NumberFormat);
                RPABTransGrid.Reset();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            // Outside the try, so focus returns to the grid even when loading failed.
            PushFocus();
        }

        //----------------------------------------------------------------------

        void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        //----------------------------------------------------------------------

        void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //----------------------------------------------------------------------

        public void PushFocus()
        {
            // Window_Loaded, View_Click and Bill_Click call this last, so keyboard focus goes back
            // to the grid after a dialog or an error message.
            RPABTransGrid.Focus();
        }

        //----------------------------------------------------------------------

        public void StartGrid()
        {
            // Configures each column on one reused variable and adds it to the grid right away,
            // then binds and starts the browse. Footers are set to empty here; only TOTAL gets a
            // value, later, in Window_Loaded.
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date";
            Column.Footer = "";
            Column.FieldName = "DATE";
            Column.FormatString = Settings.Global.DateFormatString;
            RPABTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Type";
            Column.ToolTip = "Document Type";
            Column.Footer = "";
            Column.FieldName = "DTYPE";
            RPABTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.Footer = "";
            Column.FieldName = "NUMBER";
            RPABTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Account";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            RPABTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Customer";
            Column.ToolTip = "Customer or Vendor";
            Column.Footer = "";
            Column.FieldName = "CUSTOMER";
            RPABTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            // Amount, Balance and Total share the same number format and coercion routine, so they
            // display and coerce decimals alike.
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPABTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "#";
            Column.ToolTip = "Credit Period";
            Column.Footer = "";
            Column.FieldName = "CREDITPERIOD";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPABTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Balance";
            Column.Footer = "";
            Column.FieldName = "BALANCE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPABTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Due on";
            Column.Footer = "";
            Column.FieldName = "DUEDATE";
            Column.FormatString = Settings.Global.DateFormatString;
            RPABTransGrid.Columns.Add(Column);

            // A computed column: the Function text is an SQL expression that yields 'Y' when
            // DUEDATE is on or before TODAY and 'N' otherwise, aliased to DUE. GetBool sets the
            // checkbox from that text, and only an exact 'Y' is true, so a bill due yesterday is
            // checked while 'N', 'y' or an empty value are unchecked.
            Column = new DGridColumn(DGridColumnType.CheckBox, RPABTransGrid);
            Column.Header = "D";
            Column.ToolTip = "Bill is Due";
            Column.Footer = "";
            Column.FieldName = "DUE";
            Column.Function = "CASE WHEN DUEDATE <= TODAY THEN 'Y' ELSE 'N' END AS DUE";
            Column.GetBool = (string Input) => {return Input == "Y" ? true : false;} ;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            RPABTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Days";
            Column.Footer = "";
            Column.ToolTip = "Number of Days";
            Column.FieldName = "DAYS";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPABTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Total";
            Column.Footer = "";
            Column.FieldName = "TOTAL";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPABTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "SORT";
            Column.Footer = "";
            Column.FieldName = "NAMESORT";
            Column.Hidden = true;
            Column.IsSortColumn = true;
            RPABTransGrid.Columns.Add(Column);

            // ID, TRANS, DOCUMENT and ACCOUNT are hidden but stay in the column list, because the
            // View and Bill handlers read TRANS, DOCUMENT and ACCOUNT from the current row by
            // field name.
            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPABTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "T";
            Column.Footer = "";
            Column.FieldName = "TRANS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPABTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "D";
            Column.Footer = "";
            Column.FieldName = "DOCUMENT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPABTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "A";
            Column.Footer = "";
            Column.FieldName = "ACCOUNT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPABTransGrid.Columns.Add(Column);

            // Binding comes after every column is added, and Start comes last. With TableName set
            // to BILLS, the browse is created over ONEX.BILLS.
            RPABTransGrid.BrowseData = new SQLBrowse(RPABTransGrid, ConnectionString.Database, "ONEX." + TableName, null, null);
            RPABTransGrid.Start();
        }

        //----------------------------------------------------------------------

        void View_Click(object sender, RoutedEventArgs e)
        {
            // With an empty grid there is no current row to read, so the click only restores
            // focus.
            if (RPABTransGrid.HasRows())
            {
                try
                {
                    int TransID = 0;
                    int Type = 0;

                    // If TRANS or DOCUMENT is absent, a DorlenoException carrying the data-read
                    // message is thrown and then shown by the catch below.
                    FieldValue FV = RPABTransGrid.GetCurrentFieldValue("TRANS");
                    if (FV.Present)
                    {
                        TransID = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = RPABTransGrid.GetCurrentFieldValue("DOCUMENT");
                    if (FV.Present)
                    {
                        Type = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Both values must be positive. A row with TRANS 0 or DOCUMENT 0 is skipped
                    // silently. Otherwise a DOCUMENT value such as 3 is resolved through
                    // Document.GetDocument, and the viewer opens transaction TRANS with this
                    // window as owner.
                    if (TransID > 0 && Type > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(Type), DocumentClass.Regular, TransID, this, true);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }

        //----------------------------------------------------------------------

        void Bill_Click(object sender, RoutedEventArgs e)
        {
            // ACCOUNT, NAME, TRANS and BALANCE must all be present on the current row. The first
            // missing one throws the data-read error, and the dialog is not shown.
            try
            {
                int Account = 0;
                string AccountName = "";
                ReportParams Params = new();

                FieldValue FV = RPABTransGrid.GetCurrentFieldValue("ACCOUNT");
                if (FV.Present)
                {
                    // The cast unboxes the field value, so a value that is not a boxed int throws
                    // InvalidCastException, which the catch also reports.
                    Account = (int)FV.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                FV = RPABTransGrid.GetCurrentFieldValue("NAME");
                if (FV.Present)
                {
                    AccountName = (string)FV.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                FV = RPABTransGrid.GetCurrentFieldValue("TRANS");
                if (FV.Present)
                {
                    Params.ID = (int)FV.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                FV = RPABTransGrid.GetCurrentFieldValue("BALANCE");
                if (FV.Present)
                {
                    Params.Balance = (decimal)FV.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                BillTransactions BillTransactions = new();
                Params.Account = Account;
                Params.AccountName = AccountName;
                // Salesman, consultant and date come from this window's controls, not from the
                // row. Date.Date.Value throws when no date is selected, and the trailing .Date
                // drops any time part, so 14:30 on a day becomes midnight of that day.
                Params.SalesmanName = Salesman.Text;
                Params.ConsultantName = Consultant.Text;
                Params.Date = Date.Date.Value.Date;
                BillTransactions.Params = Params;
                BillTransactions.Owner = this;
                // Modal: focus returns to the grid only after the bill-transactions dialog closes.
                BillTransactions.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }
    }
}

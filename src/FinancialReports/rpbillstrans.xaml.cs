/*
 * Displays a read-only list of bill transactions for one account, or for a customer or vendor when
 * People is positive, read from a database table chosen by the caller. The caller sets TableName,
 * Account, People, BillBase and Total before the window loads. Window_Loaded adjusts the caption
 * and buttons from People and BillBase, builds the grid in StartGrid, and writes Total into the
 * BALANCE footer. BillBase decides whether the credit-period and due-date columns exist. The
 * handlers open the current row's document, a ledger dialog through Ledger, or the
 * bill-transactions dialog, and they show failures under the window title.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.FinancialReports
{
    //--------------------------------------------------------------------------

    public partial class RPBillsTrans : Window
    {
        /// <summary>
        /// Table the grid browses, prefixed with the ONEX schema in StartGrid; it must be set
        /// before the window loads, because only Window_Loaded reads it.
        /// </summary>
        public string TableName;
        /// <summary>
        /// Passed to the ledger and bill dialogs. Trans_Click requires it to be positive, while
        /// Ledger_Click and Bill_Click pass it on unchecked.
        /// </summary>
        public int Account;
        /// <summary>
        /// Any value above zero switches the caption to customer-or-vendor mode and hides the
        /// transaction and ledger buttons.
        /// </summary>
        public int People;
        /// <summary>
        /// Defaults to 'B'. Only the exact value 'B' adds the credit-period, due-date and due-flag
        /// columns. 'A' omits them and also hides the bill button. Any other value omits the
        /// columns but keeps the bill button.
        /// </summary>
        public string BillBase = "B";
        public string Filter;
        /// <summary>
        /// Shown only as the BALANCE column footer, formatted with the global number format and
        /// exactly as supplied.
        /// </summary>
        public decimal Total;

        //----------------------------------------------------------------------

        public RPBillsTrans()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        //----------------------------------------------------------------------

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (People > 0)
                {
                    EntityCaption.Text = "Customer or Vendor";
                    TransButton.Visibility = Visibility.Hidden;
                    LedButton.Visibility = Visibility.Hidden;
                }
                StartGrid();
                // Has to follow StartGrid, which is where the BALANCE column is added.
                RPBTransGrid.GetColumn("BALANCE").Footer = Total.ToString(Settings.Global.NumberFormat);
                // Evaluated after StartGrid, so an exception while building the grid skips this
                // step and leaves the bill button visible.
                if (BillBase == "A")
                {
                    BillButton.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            // Outside the try, so focus returns to the grid even after a load error.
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
            RPBTransGrid.Focus();
        }

        //----------------------------------------------------------------------

        public void StartGrid()
        {
            // The visible columns depend on BillBase. With 'B' there are eleven: Date, Type,
            // Number, Document, Customer, Amount, credit period, Balance, Due on, due flag and
            // Days. Without 'B' the three bill-specific ones are dropped, leaving eight. Four
            // hidden columns follow in both cases.
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, RPBTransGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date";
            Column.Footer = "";
            Column.FieldName = "DATE";
            Column.FormatString = Settings.Global.DateFormatString;
            RPBTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPBTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Type";
            Column.ToolTip = "Document Type";
            Column.Footer = "";
            Column.FieldName = "DTYPE";
            RPBTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPBTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.Footer = "";
            Column.FieldName = "NUMBER";
            RPBTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPBTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Document";
            Column.Footer = "";
            Column.FieldName = "DNAME";
            // DNAME is not a stored field: the Function is an SQL expression that passes each
            // row's DOCUMENT value to ONEX.GETDOCUMENT and aliases the result as DNAME.
            Column.Function = "ONEX.GETDOCUMENT(DOCUMENT) AS DNAME";
            RPBTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPBTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Customer";
            Column.ToolTip = "Customer or Vendor";
            Column.Footer = "";
            Column.FieldName = "CUSTOMER";
            Column.FillGrid = true;
            RPBTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPBTransGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPBTransGrid.Columns.Add(Column);

            // The comparison is exact and case-sensitive, so a BillBase of 'b' leaves this column
            // out.
            if (BillBase == "B")
            {
                Column = new DGridColumn(DGridColumnType.TextBox, RPBTransGrid);
                Column.DataType = DGridDataType.Integer;
                Column.Header = "#";
                Column.ToolTip = "Credit Period";
                Column.Footer = "";
                Column.FieldName = "CREDITPERIOD";
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                RPBTransGrid.Columns.Add(Column);
            }

            Column = new DGridColumn(DGridColumnType.TextBox, RPBTransGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Balance";
            Column.Footer = "";
            Column.FieldName = "BALANCE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPBTransGrid.Columns.Add(Column);

            if (BillBase == "B")
            {
                Column = new DGridColumn(DGridColumnType.TextBox, RPBTransGrid);
                Column.DataType = DGridDataType.DateTime;
                Column.Header = "Due on";
                Column.Footer = "";
                Column.FieldName = "DUEDATE";
                Column.FormatString = Settings.Global.DateFormatString;
                RPBTransGrid.Columns.Add(Column);

                // The Function yields 'Y' when DUEDATE is on or before TODAY and 'N' otherwise.
                // GetBool checks the box only for an exact 'Y'.
                Column = new DGridColumn(DGridColumnType.CheckBox, RPBTransGrid);
                Column.Header = "D";
                Column.ToolTip = "Bill is Due";
                Column.Footer = "";
                Column.FieldName = "DUE";
                Column.Function = "CASE WHEN DUEDATE <= TODAY THEN 'Y' ELSE 'N' END AS DUE";
                Column.GetBool = (string Input) => {return Input == "Y" ? true : false;} ;
                Column.HorizontalContentAlignment = HorizontalAlignment.Center;
                RPBTransGrid.Columns.Add(Column);
            }

            Column = new DGridColumn(DGridColumnType.TextBox, RPBTransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Days";
            Column.Footer = "";
            Column.ToolTip = "Number of Days";
            Column.FieldName = "DAYS";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPBTransGrid.Columns.Add(Column);

            // SORTCOL, ID, TRANS and DOCUMENT are hidden. TRANS and DOCUMENT must stay, because
            // the View and Bill handlers read them from the current row by field name.
            Column = new DGridColumn(DGridColumnType.TextBox, RPBTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "SORT";
            Column.Footer = "";
            Column.FieldName = "SORTCOL";
            Column.IsSortColumn = true;
            Column.Hidden = true;
            RPBTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPBTransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPBTransGrid.Columns.Add(Column);

            // There is no hidden ACCOUNT column here. Bill_Click sends the window's Account field,
            // so the same account goes to the dialog whichever row is current.
            Column = new DGridColumn(DGridColumnType.TextBox, RPBTransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "T";
            Column.Footer = "";
            Column.FieldName = "TRANS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPBTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RPBTransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "D";
            Column.Footer = "";
            Column.FieldName = "DOCUMENT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPBTransGrid.Columns.Add(Column);

            // Bound only after every column is added, with Start last; a TableName of BILLS gives
            // a browse over ONEX.BILLS.
            RPBTransGrid.BrowseData = new SQLBrowse(RPBTransGrid, ConnectionString.Database, "ONEX." + TableName, null, null);
            RPBTransGrid.Start();
        }

        //----------------------------------------------------------------------

        void View_Click(object sender, RoutedEventArgs e)
        {
            // With an empty grid there is no current row to read, so the click only restores
            // focus.
            if (RPBTransGrid.HasRows())
            {
                try
                {
                    int TransID = 0;
                    int Type = 0;

                    // If TRANS or DOCUMENT is absent, a DorlenoException carrying the data-read
                    // message is thrown and shown by the catch.
                    FieldValue FV = RPBTransGrid.GetCurrentFieldValue("TRANS");
                    if (FV.Present)
                    {
                        TransID = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = RPBTransGrid.GetCurrentFieldValue("DOCUMENT");
                    if (FV.Present)
                    {
                        Type = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Both values must be positive, otherwise no viewer opens. DOCUMENT is
                    // resolved through Document.GetDocument, and the viewer opens transaction
                    // TRANS with this window as owner.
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

        void Ledger(bool IsLedger = true)
        {
            try
            {
                LedgerParams Params = new();
                Ledger Ledger = new();

                Params.Ledger = IsLedger;
                Params.Editable = false;
                Params.Account = Account;
                Params.AccountName = AccountName.Text;
                // Settings.StartDate.Value and Date.Date.Value both throw when no date is set. The
                // catch then reports the error, and no dialog opens.
                Params.Start = Settings.StartDate.Value;
                Params.End = Date.Date.Value.Date;
                Ledger.Params = Params;
                Ledger.Owner = this;
                Ledger.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }

        //----------------------------------------------------------------------

        void Trans_Click(object sender, RoutedEventArgs e)
        {
            // With Account zero or negative the click does nothing at all, and it does not even
            // return focus to the grid.
            if (Account > 0)
            {
                Ledger(false);
            }
        }

        //----------------------------------------------------------------------

        void Ledger_Click(object sender, RoutedEventArgs e)
        {
            // No account check here: the ledger opens with IsLedger true for whatever Account
            // holds.
            Ledger();
        }

        //----------------------------------------------------------------------

        void Bill_Click(object sender, RoutedEventArgs e)
        {
            // Account, name, salesman, consultant and date come from this window. Only the
            // transaction ID and balance come from the current row, and if either is missing the
            // data-read error is thrown before the dialog is shown.
            try
            {
                ReportParams Params = new();
                BillTransactions BillTransactions = new();

                Params.Account = Account;
                Params.AccountName = AccountName.Text;
                Params.SalesmanName = Salesman.Text;
                Params.ConsultantName = Consultant.Text;
                // The trailing .Date drops any time of day, so 14:30 on a day is sent as midnight
                // of that day. The call throws when no date is selected.
                Params.Date = Date.Date.Value.Date;

                FieldValue FV = RPBTransGrid.GetCurrentFieldValue("TRANS");
                if (FV.Present)
                {
                    Params.ID = (int)FV.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                FV = RPBTransGrid.GetCurrentFieldValue("BALANCE");
                if (FV.Present)
                {
                    Params.Balance = (decimal)FV.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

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

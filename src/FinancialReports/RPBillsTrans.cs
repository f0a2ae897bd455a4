/*
 * Shows a read-only list of bills from the table named in TableName, either for one account or,
 * when People is above zero, for a customer or vendor. The caller fills the public fields before
 * the window loads. BillBase decides whether the due-date columns and the Bill button appear, and
 * Total becomes the footer under Balance. Window_Loaded adjusts the caption and buttons, builds
 * the grid through StartGrid, then sets the footer. The handlers open the selected row's source
 * document, the ledger or transactions of Account, or the selected bill's settlement history, each
 * as a modal child window that hands focus back to the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace Dorleno.FinancialReports
{
    public partial class RPBillsTrans : Window
    {
        /// <summary>
        /// Table name appended to the ONEX schema in StartGrid, so it must be set before load.
        /// </summary>
        public string TableName;
        /// <summary>
        /// B, the default, adds the credit period, due date and due flag columns, and StartGrid
        /// leaves them out for any other value. Window_Loaded hides the Bill button only for an
        /// exact A, so a value of X would drop those columns but keep the button.
        /// </summary>
        public string BillBase = "B";
        public string Filter;
        /// <summary>
        /// Account used by the ledger, transactions and bill handlers. Trans_Click opens nothing
        /// unless it is above zero.
        /// </summary>
        public int Account;
        /// <summary>
        /// Above zero, the caption reads Customer or Vendor and the Transactions and Ledger buttons
        /// are hidden.
        /// </summary>
        public int People;
        /// <summary>
        /// Caller's total, shown as the Balance footer and never computed here.
        /// </summary>
        public decimal Total;
        #region Start
        public RPBillsTrans()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // This check runs before StartGrid, so the buttons are already hidden even if
                // building the grid throws later.
                if (People > 0)
                {
                    EntityCaption.Text = "Customer or Vendor";
                    TransButton.Visibility = Visibility.Collapsed;
                    LedButton.Visibility = Visibility.Collapsed;
                }
                StartGrid();
                // BALANCE is added for every BillBase value, so this lookup works whether or not
                // the due columns exist.
                RPBTransGrid.GetColumn("BALANCE").Footer = this.Total.ToString(Settings.Global.NumberFormat);
                if (BillBase == "A")
                    BillButton.Visibility = Visibility.Collapsed;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            // Runs after the catch as well, so focus lands on the grid even after a load error.
            PushFocus();
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        #endregion
        #region Buttons And Menus
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
        #region Support Routines
        /// <summary>
        /// Common ending of every handler that returns here, putting keyboard focus back on the
        /// grid.
        /// </summary>
        public void PushFocus()
        {
            RPBTransGrid.Focus();
        } /* PushFocus */
        #endregion
        #region Grid Routines
        /// <summary>
        /// The column set depends on BillBase, so BillBase must be set before this runs. The hidden
        /// SORTCOL, ID, TRANS and DOCUMENT columns are always added.
        /// </summary>
        public void StartGrid()
        {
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
            // DNAME is computed by the browse, which applies ONEX.GETDOCUMENT to the DOCUMENT
            // value instead of reading a stored column.
            Column.Function = "ONEX.GETDOCUMENT(DOCUMENT) AS DNAME";
            RPBTransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, RPBTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Customer";
            Column.ToolTip = "Customer or Vendor";
            Column.Footer = "";
            Column.FieldName = "CUSTOMER";
            // Customer is the column with FillGrid set in this grid.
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
            // With BillBase B the visible columns are Date, Type, Number, Document, Customer,
            // Amount, #, Balance, Due on, D and Days. For any other value, #, Due on and D are
            // left out.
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
                Column = new DGridColumn(DGridColumnType.CheckBox, RPBTransGrid);
                Column.Header = "D";
                Column.ToolTip = "Bill is Due";
                Column.Footer = "";
                Column.FieldName = "DUE";
                // Gives Y when DUEDATE is on or before today and N otherwise. GetBool below checks
                // only for an exact Y.
                Column.Function = "CASE WHEN DUEDATE <= TODAY THEN 'Y' ELSE 'N' END AS DUE";
                Column.GetBool = delegate (string Data)
                {
                    if (Data == "Y")
                        return true;
                    else
                        return false;
                };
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
            Column = new DGridColumn(DGridColumnType.TextBox, RPBTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "SORT";
            Column.Footer = "";
            Column.FieldName = "SORTCOL";
            // SORTCOL is the one hidden column marked for sorting.
            Column.IsSortColumn = true;
            Column.Hidden = true;
            RPBTransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, RPBTransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // ID is the primary key. TRANS and DOCUMENT below are the values the View handler
            // reads from the current row.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPBTransGrid.Columns.Add(Column);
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
            // Set once all columns are in place. The source is ONEX. followed by TableName, so a
            // TableName of BILLS gives ONEX.BILLS.
            RPBTransGrid.BrowseData = new SQLBrowse(RPBTransGrid, ConnectionString.Database, "ONEX." + TableName);
            RPBTransGrid.Start();
        }
        private void View_Click(object sender, RoutedEventArgs e)
        {
            // On an empty grid nothing happens except restoring focus.
            if (RPBTransGrid.HasRows())
            {
                try
                {
                    int ID = 0;
                    int DocumentID = 0;
                    // A missing TRANS or DOCUMENT throws DataReadError, which the catch shows.
                    // Both must be above zero for the document to open.
                    FieldValue FV = RPBTransGrid.GetCurrentFieldValue("TRANS");
                    if (FV.Present)
                        ID = (int)FV.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    FV = RPBTransGrid.GetCurrentFieldValue("DOCUMENT");
                    if (FV.Present)
                        DocumentID = (int)FV.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    if (ID > 0 && DocumentID > 0)
                    {
                        Document TransDocument = Document.GetDocument(DocumentID);
                        DocumentView.ViewDocument(TransDocument, DocumentClass.Regular, ID, this, true);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }
        #endregion
        #region Ledger
        /// <summary>
        /// Shared by the Ledger and Transactions buttons. IsLedger is passed through as the Ledger
        /// flag: Ledger_Click passes true and Trans_Click passes false, and the window is always
        /// opened with Editable false.
        /// </summary>
        private void Ledger(bool IsLedger = true)
        {
            try
            {
                LedgerParams LedParams = new LedgerParams();
                Ledger LedBox = new Ledger();
                LedParams.Ledger = IsLedger;
                LedParams.Editable = false;
                LedParams.Account = Account;
                // The account name comes from the header text box, not from a grid row, so this
                // works even when the grid is empty.
                LedParams.AccountName = AccountName.Text;
                // The period runs from the configured start date to the report date in the header,
                // with the time of day dropped from the end date.
                LedParams.Start = Settings.StartDate.Value;
                LedParams.End = Date.Date.Value.Date;
                LedBox.Params = LedParams;
                LedBox.Owner = this;
                LedBox.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
        }
        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            // Needs a real account: with Account zero or below the click does nothing, and focus
            // is not pushed either.
            if (Account > 0)
                this.Ledger(false);
        }
        private void Ledger_Click(object sender, RoutedEventArgs e)
        {
            // Calls Ledger with whatever value Account holds, without checking it first.
            this.Ledger();
        }
        #endregion
        #region Bills Transaction
        /// <summary>
        /// The account comes from the Account field and the header name box, not from the row. Only
        /// TRANS and BALANCE are read from the selected bill.
        /// </summary>
        private void Bill_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ReportParams RepParams = new ReportParams();
                BillTransactions BT = new BillTransactions();
                RepParams.Account = Account;
                RepParams.AccountName = AccountName.Text;
                RepParams.SalesmanName = this.Salesman.Text;
                RepParams.ConsultantName = this.Consultant.Text;
                RepParams.Date = this.Date.Date.Value.Date;
                // If TRANS or BALANCE is absent, DataReadError is thrown before ShowDialog, so no
                // dialog appears.
                FieldValue FV = RPBTransGrid.GetCurrentFieldValue("TRANS");
                if (FV.Present)
                    RepParams.ID = (int)FV.Value;
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);
                FV = RPBTransGrid.GetCurrentFieldValue("BALANCE");
                if (FV.Present)
                    RepParams.Balance = (decimal)FV.Value;
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);
                BT.Params = RepParams;
                BT.Owner = this;
                // Modal, so focus returns to the grid only after the dialog closes.
                BT.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
        }
        #endregion
    }
}

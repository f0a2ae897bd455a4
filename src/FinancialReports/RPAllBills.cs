/*
 * Shows a read-only report of bills from a table whose name the caller puts in TableName, with the
 * caller's Total shown under the Total column. Window_Loaded builds the grid columns through
 * StartGrid and only then sets the footer, so both fields must be set before the window loads.
 * View_Click and Bill_Click read hidden key columns of the selected row. They open either the
 * source document or the bill's settlement history in a child window owned by this one. Every
 * handler ends by returning keyboard focus to the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace Dorleno.FinancialReports
{
    public partial class RPAllBills : Window
    {
        /// <summary>
        /// Table name without schema. StartGrid prefixes it with ONEX. when it builds the browse
        /// source, so the caller must set it before the window loads.
        /// </summary>
        public string TableName;
        /// <summary>
        /// Report total supplied by the caller. It is never computed here, only formatted into the
        /// footer of the Total column.
        /// </summary>
        public decimal Total;
        #region Start
        public RPAllBills()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // StartGrid must run first, because the TOTAL column looked up on the next line
                // exists only after StartGrid has added it. Any exception here is shown as a
                // message and the window stays open.
                StartGrid();
                // The column is found by the name TOTAL, which matches the FieldName given in
                // StartGrid. The total uses the global number format, so it reads the same as the
                // Amount, Balance and Total cells.
                RPABTransGrid.GetColumn("TOTAL").Footer = this.Total.ToString(Settings.Global.NumberFormat);
                // Reset is called last, after every column and the footer are in place.
                RPABTransGrid.Reset();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            // Runs whether loading succeeded or failed, so the grid gets focus in both cases.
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
        /// Shared tail of every handler: keyboard focus goes back to the grid after a dialog closes
        /// or an error message is shown.
        /// </summary>
        public void PushFocus()
        {
            RPABTransGrid.Focus();
        } /* PushFocus */
        #endregion
        #region Grid Routines
        /// <summary>
        /// Columns are added in display order, and each FieldName must match a column of the table.
        /// The hidden columns NAMESORT, ID, TRANS, DOCUMENT and ACCOUNT carry the keys that the
        /// button handlers read from the current row.
        /// </summary>
        public void StartGrid()
        {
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
            // Account is the only column here with FillGrid set.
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
            Column = new DGridColumn(DGridColumnType.CheckBox, RPABTransGrid);
            Column.Header = "D";
            Column.ToolTip = "Bill is Due";
            Column.Footer = "";
            Column.FieldName = "DUE";
            // DUE is not a stored column: the browse asks for this expression, which gives Y when
            // DUEDATE is today or earlier and N otherwise. For example, a bill due yesterday gives
            // Y and one due tomorrow gives N.
            Column.Function = "CASE WHEN DUEDATE <= TODAY THEN 'Y' ELSE 'N' END AS DUE";
            // Turns the text into the check box state. Only an exact Y is checked, so N,
            // lower-case y or null all show unchecked.
            Column.GetBool = delegate (string Data)
            {
                if (Data == "Y")
                    return true;
                else
                    return false;
            };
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
            // Hidden sort key, and the only column marked IsSortColumn.
            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "SORT";
            Column.Footer = "";
            Column.FieldName = "NAMESORT";
            Column.Hidden = true;
            Column.IsSortColumn = true;
            RPABTransGrid.Columns.Add(Column);
            // Hidden primary key for each row. The handlers never read it; they use TRANS and
            // DOCUMENT instead.
            Column = new DGridColumn(DGridColumnType.TextBox, RPABTransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RPABTransGrid.Columns.Add(Column);
            // TRANS, DOCUMENT and ACCOUNT stay hidden but are read from the current row by
            // View_Click and Bill_Click. Renaming any of these FieldName values breaks those
            // lookups.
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
            // Set only after every column has been added. The source name is ONEX. followed by
            // TableName, so a TableName of BILLS gives ONEX.BILLS.
            RPABTransGrid.BrowseData = new SQLBrowse(RPABTransGrid, ConnectionString.Database, "ONEX." + TableName);
            RPABTransGrid.Start();
        }
        private void View_Click(object sender, RoutedEventArgs e)
        {
            // On an empty grid nothing is read and only focus is restored.
            if (RPABTransGrid.HasRows())
            {
                try
                {
                    int ID = 0;
                    int DocumentID = 0;
                    // TRANS is the transaction ID handed to the document view. An absent value
                    // throws DataReadError, which the catch below shows as a message.
                    FieldValue FV = RPABTransGrid.GetCurrentFieldValue("TRANS");
                    if (FV.Present)
                        ID = (int)FV.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    // DOCUMENT identifies the source document to load. It goes through the same
                    // presence check, and the cast to int matches its Integer column type.
                    FV = RPABTransGrid.GetCurrentFieldValue("DOCUMENT");
                    if (FV.Present)
                        DocumentID = (int)FV.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    // A row where either ID is zero or below opens nothing and raises no error.
                    if (ID > 0 && DocumentID > 0)
                    {
                        // The document is fetched by DOCUMENT and shown at transaction TRANS, with
                        // this window passed as the owner.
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
        #region Bill A/c
        /// <summary>
        /// Opens the settlement history of the selected bill in a modal BillTransactions window. It
        /// is filled from four values of the current row plus the header boxes.
        /// </summary>
        private void Bill_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int AccountID = 0;
                string AccountName = "";
                ReportParams RepParams = new ReportParams();
                // ACCOUNT, NAME, TRANS and BALANCE must all be present. The first one that is
                // absent throws DataReadError, and no dialog is shown.
                FieldValue FV = RPABTransGrid.GetCurrentFieldValue("ACCOUNT");
                if (FV.Present)
                    AccountID = (int)FV.Value;
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);
                FV = RPABTransGrid.GetCurrentFieldValue("NAME");
                if (FV.Present)
                    AccountName = (string)FV.Value;
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);
                FV = RPABTransGrid.GetCurrentFieldValue("TRANS");
                if (FV.Present)
                    RepParams.ID = (int)FV.Value;
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);
                FV = RPABTransGrid.GetCurrentFieldValue("BALANCE");
                // BALANCE is cast to decimal, matching its Decimal column type. The outstanding
                // balance travels to the dialog together with the bill's transaction ID.
                if (FV.Present)
                    RepParams.Balance = (decimal)FV.Value;
                else
                    throw new DorlenoException(ErrorStrings.DataReadError);
                BillTransactions BT = new BillTransactions();
                RepParams.Account = AccountID;
                RepParams.AccountName = AccountName;
                // Salesman and Consultant are passed as whatever text the header boxes currently
                // hold, which may be empty.
                RepParams.SalesmanName = this.Salesman.Text;
                RepParams.ConsultantName = this.Consultant.Text;
                // Only the calendar date is kept; the time of day is dropped.
                RepParams.Date = this.Date.Date.Value.Date;
                BT.Params = RepParams;
                // Owner is set before ShowDialog so the dialog belongs to this report. ShowDialog
                // blocks until the dialog closes, and only then is focus pushed back.
                BT.Owner = this;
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

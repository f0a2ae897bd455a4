/*
 * Shows the goods transactions for one account in a grid read from a database table chosen by the
 * caller. Before the window loads, the caller fills the public string fields: the label texts,
 * preformatted footer totals and TableName. Window_Loaded copies the labels into the text controls
 * and builds the columns with StartGrid. It then writes each total into the footer of the matching
 * column and resets the grid. View reads the hidden TRANS and DOCUMENT values of the current row
 * to open that document, and focus goes back to the grid after loading and after viewing.
 */
using Dorleno.General;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.OtherReports
{
    public partial class AccountGoodsLedger : Window
    {
        /// <summary>
        /// Footer texts for the AMOUNT, DISCOUNT, TAXABLE, NET and MARGIN columns. They are shown
        /// exactly as the caller formats them, because Window_Loaded assigns them to the footers
        /// without any conversion.
        /// </summary>
        public String Amount = "";
        public String Discount = "";
        public String Taxable = "";
        public String Net = "";
        public String Margin = "";
        /// <summary>
        /// Label texts read once in Window_Loaded. Changing them after the window has loaded does
        /// not update the display.
        /// </summary>
        public String AccountName = "";
        public String TransactionName = "";
        public String PeriodString = "";
        /// <summary>
        /// Suffix of the browsed object name: StartGrid puts "ONEX." in front of it. It has to be
        /// set before the window loads, because StartGrid reads it only then.
        /// </summary>
        public String TableName = "";

        public AccountGoodsLedger()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Account.Text = AccountName;
                Transaction.Text = TransactionName;
                Period.Text = PeriodString;

                // Columns must exist before the footers are set, because GetColumn looks them up
                // by field name. StartGrid gives every column an empty footer, and the lines below
                // overwrite five of them.
                StartGrid();

                GLAGrid.GetColumn("AMOUNT").Footer = Amount;
                GLAGrid.GetColumn("DISCOUNT").Footer = Discount;
                GLAGrid.GetColumn("TAXABLE").Footer = Taxable;
                GLAGrid.GetColumn("NET").Footer = Net;
                GLAGrid.GetColumn("MARGIN").Footer = Margin;

                // Reset runs last, once every column and footer is in place.
                GLAGrid.Reset();
            }
            catch (Exception Ex)
            {
                // On a failure the window is marked invalid and the error is reported with the
                // window title as caption. Loading does not abort the window.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            // Runs whether loading succeeded or failed, so the grid gets focus in both cases.
            PushFocus();
        }

        private void PushFocus()
        {
            GLAGrid.Focus();
        }

        /// <summary>
        /// Handles a mouse button event. Close_Click handles a button click, and both only close
        /// the window.
        /// </summary>
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Adds the columns in display order, then attaches the SQL browse source and starts the
        /// grid. Each FieldName names a column of the browsed table. The footers set in
        /// Window_Loaded depend on AMOUNT, DISCOUNT, TAXABLE, NET and MARGIN being defined here.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date";
            Column.Footer = "";
            Column.FieldName = "DATE";
            // The date display format comes from global settings.
            Column.FormatString = Settings.Global.DateFormatString;
            GLAGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Type";
            Column.ToolTip = "Document Type";
            Column.Footer = "";
            Column.FieldName = "DTYPE";
            GLAGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.Footer = "";
            Column.FieldName = "NUMBER";
            GLAGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars";
            Column.Footer = "";
            Column.FieldName = "GOODS";
            // Particulars is the one column in this grid with FillGrid set.
            Column.FillGrid = true;
            GLAGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Batch";
            Column.Footer = "";
            Column.FieldName = "BATCH";
            GLAGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.Footer = "";
            Column.FieldName = "UNIT";
            GLAGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Quantity";
            Column.FieldName = "QUANTITY";
            // Quantity takes both its decimal count and its format from global settings. The money
            // columns below set only NumberFormat.
            Column.Decimals = Settings.Global.QuantityDecimals;
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(Column);

            // The three flag columns hold strings. GetBool checks only for an exact "Y" with
            // ordinal, case-sensitive comparison, so "y", "N" or an empty value all show
            // unchecked. AllowMouseClick is turned off for each of them.
            Column = new DGridColumn(DGridColumnType.CheckBox, GLAGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "F";
            Column.ToolTip = "Free of Cost";
            Column.FieldName = "FREE";
            Column.GetBool = (String g) => { return g == "Y" ? true : false; };
            Column.AllowMouseClick = false;
            Column.VerticalContentAlignment = VerticalAlignment.Center;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            GLAGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, GLAGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "U";
            Column.ToolTip = "Do NOT Update Inventory";
            Column.FieldName = "NOSTOCK";
            Column.GetBool = (String g) => { return g == "Y" ? true : false; };
            Column.AllowMouseClick = false;
            Column.VerticalContentAlignment = VerticalAlignment.Center;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            GLAGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, GLAGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "R";
            Column.ToolTip = "Replacement\nof Damaged Goods";
            Column.FieldName = "REPLACED";
            Column.GetBool = (String g) => { return g == "Y" ? true : false; };
            Column.AllowMouseClick = false;
            Column.VerticalContentAlignment = VerticalAlignment.Center;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            GLAGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Rate";
            Column.Footer = "";
            Column.FieldName = "RATE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Discount";
            Column.Footer = "";
            Column.FieldName = "DISCOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Taxable";
            Column.Footer = "";
            Column.FieldName = "TAXABLE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(Column);

            // The header text comes from the configured tax system. Unlike the other money
            // columns, this one uses a fixed 3 decimals and no FormatString.
            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = Settings.Global.TaxSystem;
            Column.Footer = "";
            Column.FieldName = "GST";
            Column.Decimals = 3;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Net";
            Column.Footer = "";
            Column.FieldName = "NET";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Margin";
            Column.Footer = "";
            Column.FieldName = "MARGIN";
            Column.FormatString = Settings.Global.NumberFormat;
            // Margin is the only column given a CoerceDecimal delegate.
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(Column);

            // The hidden TRANSORT column is the one marked IsSortColumn, so it is not the visible
            // Date column.
            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "SORT";
            Column.Footer = "";
            Column.FieldName = "TRANSORT";
            Column.IsSortColumn = true;
            Column.Hidden = true;
            GLAGrid.Columns.Add(Column);

            // TRANS and DOCUMENT are hidden integer columns. View_Click reads both from the
            // current row to open a document.
            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "TRANS";
            Column.Footer = "";
            Column.FieldName = "TRANS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "D";
            Column.Footer = "";
            Column.FieldName = "DOCUMENT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(Column);

            // Hidden primary key of the row.
            Column = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(Column);

            // The browsed object is "ONEX." followed by TableName. For example, a TableName of ABC
            // browses ONEX.ABC.
            GLAGrid.BrowseData = new SQLBrowse(GLAGrid, ConnectionString.Database, "ONEX." + TableName);
            GLAGrid.Start();
        }

        /// <summary>
        /// Does nothing on an empty grid except refocus it. If either value cannot be read,
        /// DataReadError is raised and shown. A value that is not a boxed int makes the cast throw,
        /// and that error is shown the same way. When both IDs are read but either is zero or
        /// negative, no document opens and no message appears. The display class is always Regular.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (GLAGrid.HasRows())
            {
                try
                {
                    int TransID = 0;
                    int DocumentID = 0;
                    DocumentClass Displayclass = DocumentClass.Regular;
                    FieldValue Return;

                    Return = GLAGrid.GetCurrentFieldValue("TRANS");

                    if (Return.Present)
                        TransID = (int)Return.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Return = GLAGrid.GetCurrentFieldValue("DOCUMENT");

                    if (Return.Present)
                        DocumentID = (int)Return.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    if ((TransID > 0) && (DocumentID > 0))
                        DocumentView.ViewDocument(Document.GetDocument(DocumentID), Displayclass, TransID, this, true);
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }

            // Runs on every path, including an empty grid and an error.
            PushFocus();
        }
    }
}

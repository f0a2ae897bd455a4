/*
 * Shows the goods lines posted to one account for a period. The rows come from a table whose name
 * the caller supplies, and the totals are worked out by the caller. The caller fills the public
 * fields before showing the window. Window_Loaded copies the account, transaction and period
 * labels into the header, builds the grid through StartGrid, and then puts the preformatted totals
 * into the footers of the money columns. Rows are ordered by a hidden sort key rather than by the
 * visible date. View opens the source document of the current row using two hidden columns, the
 * transaction and document IDs.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for AccountGoodsLedger.xaml
    /// </summary>
    public partial class AccountGoodsLedger : Window
    {
        /// <summary>
        /// These values arrive as ready-made text and are shown as given; this window does not
        /// compute or format any total itself.
        /// </summary>
        public string Amount = "";
        public string Discount = "";
        public string Taxable = "";
        public string Net = "";
        public string Margin = "";
        public string AccountName = "";
        public string TransactionName = "";
        public string PeriodString = "";
        /// <summary>
        /// Appended to "ONEX." to name the grid's data source, so it must be set before the window
        /// loads.
        /// </summary>
        public string TableName = "";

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

                StartGrid();

                // Footers are set only after StartGrid, because GetColumn looks up columns by
                // field name and they exist only once StartGrid has added them. Reset is called
                // once all five footers are in place.
                GLAGrid.GetColumn("AMOUNT").Footer = Amount;
                GLAGrid.GetColumn("DISCOUNT").Footer = Discount;
                GLAGrid.GetColumn("TAXABLE").Footer = Taxable;
                GLAGrid.GetColumn("NET").Footer = Net;
                GLAGrid.GetColumn("MARGIN").Footer = Margin;
                GLAGrid.Reset();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            // Focus returns to the grid even after a failed load.
            PushFocus();
        }

        private void PushFocus()
        {
            GLAGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Columns are added in display order, with the hidden TRANSORT, TRANS, DOCUMENT and ID
        /// columns last. Start is called only once every column and the data source are set.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn d;
            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.DateTime;
            d.Header = "Date";
            d.Footer = "";
            d.FieldName = "DATE";
            // Date, quantity and money formats all come from the global settings rather than from
            // fixed patterns.
            d.FormatString = Settings.Global.DateFormatString;
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.String;
            d.Header = "Type";
            d.ToolTip = "Document Type";
            d.Footer = "";
            d.FieldName = "DTYPE";
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.String;
            d.Header = "Number";
            d.Footer = "";
            d.FieldName = "NUMBER";
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.String;
            d.Header = "Particulars";
            d.Footer = "";
            d.FieldName = "GOODS";
            // Particulars is the column that stretches to fill the remaining width.
            d.FillGrid = true;
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.String;
            d.Header = "Batch";
            d.Footer = "";
            d.FieldName = "BATCH";
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.String;
            d.Header = "Unit";
            d.Footer = "";
            d.FieldName = "UNIT";
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.Decimal;
            d.Header = "Quantity";
            d.FieldName = "QUANTITY";
            d.Decimals = Settings.Global.QuantityDecimals;
            d.FormatString = Settings.Global.QuantityFormat;
            d.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.CheckBox, GLAGrid);
            d.DataType = DGridDataType.String;
            d.Header = "F";
            d.ToolTip = "Free of Cost";
            d.FieldName = "FREE";
            // The FREE, NOSTOCK and REPLACED flags are stored as text. Only the exact value "Y"
            // shows a ticked box, so "y", "N", an empty string or null all show unticked.
            d.GetBool = delegate (String g)
            {
                if (g == "Y")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            };
            // Mouse clicks are turned off for the three flag columns; this window has no code that
            // saves changes to them.
            d.AllowMouseClick = false;
            d.VerticalContentAlignment = VerticalAlignment.Center;
            d.HorizontalContentAlignment = HorizontalAlignment.Center;
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.CheckBox, GLAGrid);
            d.DataType = DGridDataType.String;
            d.Header = "U";
            d.ToolTip = "Do NOT Update Inventory";
            d.FieldName = "NOSTOCK";
            d.GetBool = delegate (String g)
            {
                if (g == "Y")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            };
            d.AllowMouseClick = false;
            d.VerticalContentAlignment = VerticalAlignment.Center;
            d.HorizontalContentAlignment = HorizontalAlignment.Center;
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.CheckBox, GLAGrid);
            d.DataType = DGridDataType.String;
            d.Header = "R";
            d.ToolTip = "Replacement\nof Damaged Goods";
            d.FieldName = "REPLACED";
            d.GetBool = delegate (String g)
            {
                if (g == "Y")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            };
            d.AllowMouseClick = false;
            d.VerticalContentAlignment = VerticalAlignment.Center;
            d.HorizontalContentAlignment = HorizontalAlignment.Center;
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.Decimal;
            d.Header = "Rate";
            d.Footer = "";
            d.FieldName = "RATE";
            d.FormatString = Settings.Global.NumberFormat;
            d.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.Decimal;
            d.Header = "Amount";
            d.Footer = "";
            d.FieldName = "AMOUNT";
            d.FormatString = Settings.Global.NumberFormat;
            d.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.Decimal;
            d.Header = "Discount";
            d.Footer = "";
            d.FieldName = "DISCOUNT";
            d.FormatString = Settings.Global.NumberFormat;
            d.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.Decimal;
            d.Header = "Taxable";
            d.Footer = "";
            d.FieldName = "TAXABLE";
            d.FormatString = Settings.Global.NumberFormat;
            d.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.Decimal;
            // The tax column takes its header from the configured tax system name. It shows three
            // decimals and has no FormatString, unlike the other money columns.
            d.Header = Settings.Global.TaxSystem;
            d.Footer = "";
            d.FieldName = "GST";
            d.Decimals = 3;
            d.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.Decimal;
            d.Header = "Net";
            d.Footer = "";
            d.FieldName = "NET";
            d.FormatString = Settings.Global.NumberFormat;
            d.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.Decimal;
            d.Header = "Margin";
            d.Footer = "";
            d.FieldName = "MARGIN";
            d.FormatString = Settings.Global.NumberFormat;
            // Margin is the only column given Utility.CoerceDecimal as its CoerceDecimal handler.
            d.CoerceDecimal = Utility.CoerceDecimal;
            d.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.String;
            d.Header = "SORT";
            d.Footer = "";
            d.FieldName = "TRANSORT";
            // This column is hidden but marked as the sort column, so TRANSORT sets the row order
            // even though Date is the first visible column.
            d.IsSortColumn = true;
            d.Hidden = true;
            GLAGrid.Columns.Add(d);

            // TRANS and DOCUMENT are hidden and are read by View_Click to find the source document
            // of the current row.
            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.Integer;
            d.Header = "TRANS";
            d.Footer = "";
            d.FieldName = "TRANS";
            d.Hidden = true;
            d.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.Integer;
            d.Header = "D";
            d.Footer = "";
            d.FieldName = "DOCUMENT";
            d.Hidden = true;
            d.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, GLAGrid);
            d.DataType = DGridDataType.Integer;
            d.Header = "ID";
            d.Footer = "";
            d.FieldName = "ID";
            // ID is the primary key of the grid rows; nothing in this window reads it.
            d.IsPrimaryKey = true;
            d.Hidden = true;
            d.HorizontalContentAlignment = HorizontalAlignment.Right;
            GLAGrid.Columns.Add(d);

            GLAGrid.BrowseData = new SQLBrowse(GLAGrid, ConnectionString.Database, "ONEX." + TableName, null, null);
            GLAGrid.Start();
        }

        /// <summary>
        /// With an empty grid this only refocuses. Both hidden IDs must be present and hold
        /// integers; a missing one raises DataReadError, which the catch shows.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (GLAGrid.HasRows())
            {
                try
                {
                    Int32 Trans = 0;
                    Int32 D = 0;
                    // The document class stays Regular, since nothing changes it before the call
                    // below.
                    DocumentClass Class = DocumentClass.Regular;

                    FieldValue Field = GLAGrid.GetCurrentFieldValue("TRANS");
                    if (Field.Present)
                    {
                        Trans = (Int32)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Field = GLAGrid.GetCurrentFieldValue("DOCUMENT");
                    if (Field.Present)
                    {
                        D = (Int32)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // A row is opened only when both IDs are positive. For example, TRANS 0 with
                    // DOCUMENT 5 is skipped without any message.
                    if (Trans > 0 && D > 0)
                    {
                        // Document.GetDocument converts the DOCUMENT value into the form
                        // ViewDocument takes, and the transaction number and this window are
                        // passed along with it.
                        DocumentView.ViewDocument(Document.GetDocument(D), Class, Trans,
                            this, true);
                    }

                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushFocus();
        }
    }
}

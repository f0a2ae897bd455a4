/**
*   SATransactions.xaml.cs : Code Behind for Salesman Transactions
*/

using System;
using System.Windows;

namespace Dorleno.Salesman
{
    public partial class SATransactions : Window
    {
        /// <summary>
        /// SQL must be assigned before the window loads. Window_Loaded, StartGrid and GetFilter all
        /// read SQL.Params, and a null here throws inside the load try block.
        /// </summary>
        public SATransactionsSQL SQL;
       
        public SATransactions()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The title is set first, so an error raised by a later line in this block is
                // shown under the new title.
                Title = SQL.Params.Caption + " - Transactions";
                // Only "S" selects the salesman icon; any other type code, including null, shows
                // the route icon.
                IBox.SettingsIconType = SQL.Params.Type == "S" ? SettingsIconType.Salesman : SettingsIconType.Route;
                SACaption.Text = SQL.Params.Caption;
                SAName.Text = SQL.Params.SAName;
                // Document must not be null. If it is, the exception skips StartGrid, and the
                // window opens with an empty grid after the error message.
                TType.Text = SQL.Params.Document.Name;
                From.OriginalDate = SQL.Params.From;
                To.OriginalDate = SQL.Params.To;
                LocationName.Text = SQL.Params.LocationName;
                StartGrid();
            }
            catch (Exception Ex)
            {
                // Unlike the selection windows, a load error here does not call Invalidate. The
                // window stays usable, but the grid is never started.
                ExceptionMessage.ShowError(Ex, Title);
            }
        }
        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// PushFocus is called after View and Print so that focus returns to the grid whatever the
        /// outcome.
        /// </summary>
        public void PushFocus()
        {
            SATGrid.Focus();
        }

        public void StartGrid()
        {
            DGridColumn DateColumn = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            DateColumn.DataType = DGridDataType.DateTime;
            DateColumn.Header = "Date";
            DateColumn.Footer = "";
            DateColumn.FieldName = "DATE";
            // Dates use the global format string, so the column follows the application-wide date
            // setting.
            DateColumn.FormatString = Settings.Global.DateFormatString;
            SATGrid.Columns.Add(DateColumn);

            DGridColumn DTypeColumn = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            DTypeColumn.DataType = DGridDataType.String;
            DTypeColumn.Header = "Type";
            DTypeColumn.ToolTip = "Document Type";
            DTypeColumn.Footer = "";
            DTypeColumn.FieldName = "DTYPE";
            SATGrid.Columns.Add(DTypeColumn);

            DGridColumn NumberColumn = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            NumberColumn.DataType = DGridDataType.String;
            NumberColumn.Header = "Number";
            NumberColumn.Footer = "";
            NumberColumn.FieldName = "NUMBER";
            SATGrid.Columns.Add(NumberColumn);

            DGridColumn PartyColumn = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            PartyColumn.DataType = DGridDataType.String;
            PartyColumn.Header = "Particulars";
            PartyColumn.Footer = "";
            PartyColumn.FieldName = "PARTY";
            // PARTY is computed by the SQL expression ONEX.GETACCOUNT over ACCOUNT. Its alias
            // matches FieldName, so the browse result fills this column.
            PartyColumn.Function = "ONEX.GETACCOUNT (ACCOUNT) AS PARTY";
            PartyColumn.FillGrid = true;
            SATGrid.Columns.Add(PartyColumn);

            DGridColumn SalesmanColumn = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            SalesmanColumn.DataType = DGridDataType.String;
            SalesmanColumn.Header = "Salesman";
            SalesmanColumn.Footer = "";
            SalesmanColumn.FieldName = "SNAME";
            SATGrid.Columns.Add(SalesmanColumn);

            DGridColumn CategoryColumn = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            CategoryColumn.DataType = DGridDataType.String;
            // The header text comes from the Settings.Global.Delivery setting rather than a fixed
            // label, while the field stays CNAME.
            CategoryColumn.Header = Settings.Global.Delivery;
            CategoryColumn.Footer = "";
            CategoryColumn.FieldName = "CNAME";
            SATGrid.Columns.Add(CategoryColumn);

            DGridColumn AmountColumn = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            AmountColumn.DataType = DGridDataType.Decimal;
            AmountColumn.Header = "Amount";
            AmountColumn.Footer = "";
            AmountColumn.FieldName = "AMOUNT";
            AmountColumn.FormatString = Settings.Global.NumberFormat;
            // Amount, discount, taxable, each tax column and net all share the global number
            // format, Utility.CoerceDecimal and right alignment.
            AmountColumn.CoerceDecimal = Utility.CoerceDecimal;
            AmountColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(AmountColumn);

            DGridColumn DiscountColumn = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            DiscountColumn.DataType = DGridDataType.Decimal;
            DiscountColumn.Header = "Discount";
            DiscountColumn.Footer = "";
            DiscountColumn.FieldName = "DPOSTED";
            DiscountColumn.FormatString = Settings.Global.NumberFormat;
            DiscountColumn.CoerceDecimal = Utility.CoerceDecimal;
            DiscountColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(DiscountColumn);

            DGridColumn TaxableColumn = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            TaxableColumn.DataType = DGridDataType.Decimal;
            TaxableColumn.Header = "Taxable";
            TaxableColumn.Footer = "";
            TaxableColumn.FieldName = "TAXABLE";
            TaxableColumn.FormatString = Settings.Global.NumberFormat;
            TaxableColumn.CoerceDecimal = Utility.CoerceDecimal;
            TaxableColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(TaxableColumn);

            // One column is added for each configured tax type, in TaxTypes order, between Taxable
            // and Net. The field name is "T" plus the ID, so a tax type with ID 3 reads field T3,
            // and the data source must supply a matching field for each one.
            foreach (TaxType tt in Settings.TaxSystem.TaxTypes)
            {
                String FieldName = "T" + tt.ID.ToString();
                DGridColumn TaxTypeColumn = new DGridColumn(DGridColumnType.TextBox, SATGrid);
                TaxTypeColumn.DataType = DGridDataType.Decimal;
                TaxTypeColumn.Header = tt.ShortName;
                TaxTypeColumn.Footer = "";
                TaxTypeColumn.FieldName = FieldName;
                TaxTypeColumn.FormatString = Settings.Global.NumberFormat;
                TaxTypeColumn.CoerceDecimal = Utility.CoerceDecimal;
                TaxTypeColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                SATGrid.Columns.Add(TaxTypeColumn);
            }

            DGridColumn NetColumn = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            NetColumn.DataType = DGridDataType.Decimal;
            NetColumn.Header = "Net";
            NetColumn.Footer = "";
            NetColumn.FieldName = "NET";
            NetColumn.FormatString = Settings.Global.NumberFormat;
            NetColumn.CoerceDecimal = Utility.CoerceDecimal;
            NetColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(NetColumn);

            DGridColumn SortColumn = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            SortColumn.DataType = DGridDataType.String;
            SortColumn.Header = "SORT";
            SortColumn.Footer = "";
            SortColumn.FieldName = "SORTCOL";
            // The grid sorts on the hidden SORTCOL field, not on any visible column.
            SortColumn.IsSortColumn = true;
            SortColumn.Hidden = true;
            SATGrid.Columns.Add(SortColumn);

            DGridColumn IDColumn = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            IDColumn.DataType = DGridDataType.Integer;
            IDColumn.Header = "ID";
            IDColumn.Footer = "";
            IDColumn.FieldName = "ID";
            // ID is the hidden primary key of each row, while TRANS and DOCUMENT below carry what
            // View and Print need.
            IDColumn.IsPrimaryKey = true;
            IDColumn.Hidden = true;
            IDColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(IDColumn);

            DGridColumn TransColumn = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            TransColumn.DataType = DGridDataType.Integer;
            TransColumn.Header = "T";
            TransColumn.Footer = "";
            TransColumn.FieldName = "TRANS";
            // TRANS is hidden but read by both View_Click and Print_Click to find the transaction.
            TransColumn.Hidden = true;
            TransColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(TransColumn);

            DGridColumn DocColumn = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            DocColumn.DataType = DGridDataType.Integer;
            DocColumn.Header = "D";
            DocColumn.Footer = "";
            DocColumn.FieldName = "DOCUMENT";
            // DOCUMENT is hidden and read only by View_Click to look up the document type.
            DocColumn.Hidden = true;
            DocColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(DocColumn);

            System.Collections.Generic.Dictionary<String, String> Params = new System.Collections.Generic.Dictionary<String, String>();
            // The condition from GetFilter is passed under the SAT key and limits the rows to the
            // chosen salesman or route.
            Params.Add("SAT", GetFilter());
            // The data source name is "ONEX." plus Params.Transactions, so the caller picks the
            // source and GetFilter supplies the matching field name.
            SATGrid.BrowseData = new SQLBrowse(SATGrid, ConnectionString.Database, "ONEX." + SQL.Params.Transactions, null, Params);
            SATGrid.Start();
        }

        /// <summary>
        /// Builds the condition by joining the field name to the ID. A field name F and SAID 12
        /// give "F = 12". The ID is numeric, so no quoting is added.
        /// </summary>
        public String GetFilter()
        {
            return SQL.Params.FTName + " = " + SQL.Params.SAID.ToString();
        }

        #region View
        private void View_Click(Object Sender, RoutedEventArgs e) 
        {
            // Nothing is done on an empty grid apart from returning focus.
            if (SATGrid.HasRows())
            {
                try
                {
                    int TID = 0;
                    int DocID = 0;
                    FieldValue Value;
                    Value = SATGrid.GetCurrentFieldValue("TRANS");
                    // TRANS and DOCUMENT must both be present, or DataReadError is thrown and
                    // shown.
                    if (Value.Present)
                    {
                        TID = (int)Value.Value;
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    Value = SATGrid.GetCurrentFieldValue("DOCUMENT");
                    if (Value.Present)
                    {
                        DocID = (int)Value.Value;
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    // A zero or negative transaction or document ID skips viewing silently, with
                    // no message.
                    if ((TID > 0) && (DocID > 0))
                    {
                        // The document definition is looked up from DocID, and the transaction is
                        // opened with this window as owner.
                        DocumentView.ViewDocument(Document.GetDocument(DocID), DocumentClass.Regular, TID, this, true);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            // Focus returns to the grid after viewing, after an error, or when there were no rows.
            PushFocus();
        }
        #endregion

        #region Print
        private void Print_Click(Object Sender, RoutedEventArgs e) 
        {
            if (SATGrid.HasRows())
            {
                try
                {
                    int TID = 0;
                    FieldValue Value;
                    // Print needs only TRANS. A missing value throws DataReadError, which the
                    // catch below shows.
                    Value = SATGrid.GetCurrentFieldValue("TRANS");
                    if (Value.Present)
                    {
                        TID = (int)Value.Value;
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    // A zero or negative transaction ID skips printing without a message.
                    if (TID > 0)
                    {
                        DocumentUtility.Print(TID, this, false, null);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            // Focus returns to the grid whatever the outcome of printing.
            PushFocus();
        }
        #endregion
    }

}

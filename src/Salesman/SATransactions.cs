/*
 * Shows a read-only list of transactions for one salesman or agent, with buttons to view or print
 * the selected one. The SQL field must be set before the window loads, because its Params supply
 * the header texts, the date range, the source name and the filter. StartGrid builds visible date,
 * document, party, amount, discount, tax and net columns, plus hidden SORTCOL, ID, TRANS and
 * DOCUMENT columns. It then browses ONEX plus Params.Transactions, filtered by GetFilter.
 * View_Click and Print_Click read the hidden TRANS and DOCUMENT values of the current row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;


namespace Dorleno.Salesman
{
    /// <summary>
    /// Interaction logic for SATransactions.xaml
    /// </summary>

    public partial class SATransactions : Window
    {
        /// <summary>
        /// Window_Loaded, StartGrid and GetFilter all read SQL.Params, so this has to be assigned
        /// before the window loads.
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
                Title = SQL.Params.Caption + " - Transactions";
                // A Type of "S" selects the salesman icon, and any other value selects the agent
                // icon.
                IBox.SettingsIconType = SQL.Params.Type == "S" ? SettingsIconType.Salesman : SettingsIconType.Agent;
                SACaption.Text = SQL.Params.Caption;
                SAName.Text = SQL.Params.SAName;
                TType.Text = SQL.Params.Document.Name;
                From.OriginalDate = SQL.Params.From;
                To.OriginalDate = SQL.Params.To;
                LocationName.Text = SQL.Params.LocationName;
                // StartGrid runs last inside the same try, so an error while filling the header
                // means the grid is never started, and only the message is shown.
                StartGrid();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            SATGrid.Focus();
        }

        /// <summary>
        /// The hidden columns still matter. SORTCOL sets the row order, ID is the primary key, and
        /// TRANS and DOCUMENT are read by View_Click and Print_Click.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date";
            Column.Footer = "";
            Column.FieldName = "DATE";
            Column.FormatString = Settings.Global.DateFormatString;
            SATGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Type";
            Column.ToolTip = "Document Type";
            Column.Footer = "";
            Column.FieldName = "DTYPE";
            SATGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.Footer = "";
            Column.FieldName = "NUMBER";
            SATGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars";
            Column.Footer = "";
            Column.FieldName = "PARTY";
            // The column is computed from the expression ONEX.GETACCOUNT (ACCOUNT) AS PARTY. Its
            // alias has to match FieldName PARTY.
            Column.Function = "ONEX.GETACCOUNT (ACCOUNT) AS PARTY";
            Column.FillGrid = true;
            SATGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Salesman";
            Column.Footer = "";
            Column.FieldName = "SNAME";
            SATGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            Column.DataType = DGridDataType.String;
            // The header text comes from settings instead of a fixed string.
            Column.Header = Settings.Global.Delivery;
            Column.Footer = "";
            Column.FieldName = "CNAME";
            SATGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            // Each money column uses Utility.CoerceDecimal along with the global number format.
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Discount";
            Column.Footer = "";
            Column.FieldName = "DPOSTED";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Taxable";
            Column.Footer = "";
            Column.FieldName = "TAXABLE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(Column);

            // Adds one tax column per configured tax type, named "T" plus the ID, so tax type 3
            // gives field T3. With no tax types, Taxable is followed directly by Net.
            foreach (TaxType TaxType in Settings.TaxSystem.TaxTypes)
            {
                string FieldName = "T" + TaxType.ID.ToString();

                Column = new DGridColumn(DGridColumnType.TextBox, SATGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = TaxType.ShortName;
                Column.Footer = "";
                Column.FieldName = FieldName;
                Column.FormatString = Settings.Global.NumberFormat;
                Column.CoerceDecimal = Utility.CoerceDecimal;
                Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                SATGrid.Columns.Add(Column);
            }

            Column = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Net";
            Column.Footer = "";
            Column.FieldName = "NET";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "SORT";
            Column.Footer = "";
            Column.FieldName = "SORTCOL";
            // Rows are ordered by this hidden column, not by the visible Date column.
            Column.IsSortColumn = true;
            Column.Hidden = true;
            SATGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "T";
            Column.Footer = "";
            Column.FieldName = "TRANS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SATGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "D";
            Column.Footer = "";
            Column.FieldName = "DOCUMENT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SATGrid.Columns.Add(Column);

            // The filter is passed under the key "SAT", and the source name is "ONEX." followed by
            // Params.Transactions.
            Dictionary<string, string> Params = new Dictionary<string, string>();
            Params.Add("SAT", GetFilter());
            SATGrid.BrowseData = new SQLBrowse(SATGrid, ConnectionString.Database, "ONEX." + SQL.Params.Transactions, null, Params);
            SATGrid.Start();
        }

        /// <summary>
        /// Joins the filter column name with the ID, so an FTName of COL and a SAID of 12 give "COL
        /// = 12".
        /// </summary>
        public string GetFilter()
        {
            return SQL.Params.FTName + " = " + SQL.Params.SAID.ToString();
        }

        /// <summary>
        /// Reads TRANS and then DOCUMENT from the current row, and a missing value raises
        /// DataReadError, which is shown as a message. The document opens only when both values are
        /// positive; otherwise nothing happens.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (SATGrid.HasRows())
            {
                try
                {
                    int Trans = 0;
                    int DocID = 0;

                    FieldValue Fld = SATGrid.GetCurrentFieldValue("TRANS");
                    if (Fld.Present)
                        Trans = (int)Fld.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Fld = SATGrid.GetCurrentFieldValue("DOCUMENT");

                    if (Fld.Present)
                        DocID = (int)Fld.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    if ((Trans > 0) && (DocID > 0))
                        DocumentView.ViewDocument(Document.GetDocument(DocID), DocumentClass.Regular, Trans, this, true);
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }

            // Focus returns to the grid whether or not a document was opened.
            PushFocus();
        }

        /// <summary>
        /// Only TRANS is needed to print. A missing value is reported as DataReadError, and a value
        /// of 0 or less prints nothing.
        /// </summary>
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            if (SATGrid.HasRows())
            {
                try
                {
                    int Trans = 0;

                    FieldValue Fld = SATGrid.GetCurrentFieldValue("TRANS");
                    if (Fld.Present)
                        Trans = (int)Fld.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    if (Trans > 0)
                        DocumentUtility.Print(Trans, this, false, null);
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }

            // Returns focus to the grid after the print attempt or an error.
            PushFocus();
        }
    }
}

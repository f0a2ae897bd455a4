/*
 * Shows a report for one job, BOM or project in two grids: the goods, with estimated, returned and
 * issued quantities and amounts, and the transactions recorded against it. Window_Loaded builds a
 * BOMJOBSQL from Params and has it create its tables. It then binds both grids to the table names
 * BOMJOBSQL exposes and starts GetReportAsync, which fills those tables on its own connection and
 * resets the grids. Clicking the icon opens details for the selected item, and View opens the
 * selected transaction's document. Closing from either the title bar or Exit asks for confirmation
 * first.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class BOMJobReport : Window
    {
        /// <summary>
        /// Must be set by the caller before the window loads. Title, Name, Type and ID are read in
        /// Window_Loaded, and Title and Name are read again when item details are opened.
        /// </summary>
        public ReportParams Params;
        /// <summary>
        /// Creates and fills the report tables and supplies their names to both grids and to the
        /// details window. It is built once per load from Params.Type and Params.ID.
        /// </summary>
        public BOMJOBSQL SQL;

        public BOMJobReport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = Params.Title + " - Report";
            Caption.Text = Params.Title;
            BJName.Text = Params.Name;
            SQL = new BOMJOBSQL(Params.Type, Params.ID);
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                // The tables are created before the grids start, because each grid's SQLBrowse is
                // bound to a table named by SQL.Goods or SQL.Transactions.
                SQL.CreateTable(Connection);
                StartGoodsGrid();
                StartTransactionGrid();
                // GetReportAsync is not awaited: it runs until its first await and then returns,
                // so this method goes on to close its own connection while the fill continues on
                // the connection GetReportAsync opens. Errors from the fill are shown inside
                // GetReportAsync, not here.
                GetReportAsync();
                // Returning inside try still runs finally, so the connection used for table
                // creation is closed on both success and failure.
                return;
            }
            catch (Exception err)
            {
                ExceptionMessage.ShowError(err, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        /// <summary>
        /// Both the title-bar close and Exit ask Yes/No. Answering No keeps the window open and
        /// puts focus back on the goods grid.
        /// </summary>
        public void ConfirmClosing()
        {
            if (MessageBox.Show("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                Close();
            }
            else
            {
                PushFocus();
            }
        }

        public void PushFocus()
        {
            BJRGGrid.Focus();
        }

        /// <summary>
        /// Builds the goods grid columns. Several columns are SQL expressions aliased to the same
        /// name as their FieldName, so the alias and FieldName must match.
        /// </summary>
        public void StartGoodsGrid()
        {
            DGridColumn c;
            c = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Item";
            c.Footer = "";
            c.FieldName = "ITEM";
            c.Function = "ONEX.GETGOODSNAME (GOODS) AS ITEM";
            c.FillGrid = true;
            BJRGGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Unit";
            c.Footer = "";
            c.FieldName = "UNIT";
            c.Function = "ONEX.GETGOODSUNITNAME (GOODS, 'N') AS UNIT";
            BJRGGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Quantity";
            c.ToolTip = "Quantity\n[ Estimated ]";
            c.Footer = "";
            c.FieldName = "QUANTITY";
            c.FormatString = Settings.Global.QuantityFormat;
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Center;
            BJRGGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.CheckBox, BJRGGrid);
            c.Header = "I";
            c.ToolTip = "Inwards";
            c.Footer = "";
            c.FieldName = "INWARDS";
            // INWARDS and OUTWARDS both come from the single DIRECTION field. For DIRECTION 'I' a
            // row yields INWARDS 'Y' and OUTWARDS 'N', so at most one of the two boxes is checked.
            c.Function = "CASE WHEN DIRECTION = 'I' THEN 'Y' ELSE 'N' END AS INWARDS";
            // Turns the column text into the check state: only "Y" is true, and any other value,
            // including null, is false.
            c.GetBool = delegate (string v)
            {
                return v == "Y" ? true : false;
            };
            c.HorizontalContentAlignment = HorizontalAlignment.Left;
            BJRGGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.CheckBox, BJRGGrid);
            c.Header = "O";
            c.ToolTip = "Outwards";
            c.Footer = "";
            c.FieldName = "OUTWARDS";
            c.Function = "CASE WHEN DIRECTION = 'O' THEN 'Y' ELSE 'N' END AS OUTWARDS";
            c.GetBool = delegate (string v)
            {
                return v == "Y" ? true : false;
            };
            c.HorizontalContentAlignment = HorizontalAlignment.Left;
            BJRGGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.CheckBox, BJRGGrid);
            c.Header = "S";
            c.ToolTip = "Scrap";
            c.Footer = "";
            // SCRAP has no expression, so it is read from the table as stored and uses the same
            // "Y" test.
            c.FieldName = "SCRAP";
            c.GetBool = delegate (string v)
            {
                return v == "Y" ? true : false;
            };
            c.HorizontalContentAlignment = HorizontalAlignment.Left;
            BJRGGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Amount";
            c.ToolTip = "Amount\n[ Estimated ]";
            c.Footer = "";
            c.FieldName = "AMOUNT";
            c.FormatString = Settings.Global.NumberFormat;
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Center;
            BJRGGrid.Columns.Add(c);
            // The next four decimal columns pair quantity with amount: INWQ and INWA for returned
            // goods, OUTQ and OUTA for issued goods. Quantities use the quantity format and
            // amounts the number format.
            c = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Inwards";
            c.ToolTip = "Quantity\n[ Returned ]";
            c.Footer = "";
            c.FieldName = "INWQ";
            c.FormatString = Settings.Global.QuantityFormat;
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Center;
            BJRGGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Amount";
            c.ToolTip = "Amount\n[ Returned ]";
            c.Footer = "";
            c.FieldName = "INWA";
            c.FormatString = Settings.Global.NumberFormat;
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Center;
            BJRGGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Outwards";
            c.ToolTip = "Quantity\n[ Issued ]";
            c.Footer = "";
            c.FieldName = "OUTQ";
            c.FormatString = Settings.Global.QuantityFormat;
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Center;
            BJRGGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Amount";
            c.ToolTip = "Amount\n[ Issued ]";
            c.Footer = "";
            c.FieldName = "OUTA";
            c.FormatString = Settings.Global.NumberFormat;
            c.CoerceDecimal = Utility.CoerceDecimal;
            c.HorizontalContentAlignment = HorizontalAlignment.Center;
            BJRGGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            c.DataType = DGridDataType.Integer;
            c.Header = "G";
            c.Footer = "";
            // The hidden GOODS column keeps the item ID that IconBox_MouseDown passes to the
            // details window.
            c.FieldName = "GOODS";
            c.Hidden = true;
            c.HorizontalContentAlignment = HorizontalAlignment.Center;
            BJRGGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            c.DataType = DGridDataType.String;
            c.Header = "SORT";
            c.Footer = "";
            c.FieldName = "SORTCOL";
            // Rows are ordered by this hidden column rather than by any visible one.
            c.IsSortColumn = true;
            c.Hidden = true;
            BJRGGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            c.DataType = DGridDataType.Integer;
            c.Header = "ID";
            c.Footer = "";
            c.FieldName = "ID";
            c.IsPrimaryKey = true;
            c.Hidden = true;
            c.HorizontalContentAlignment = HorizontalAlignment.Center;
            BJRGGrid.Columns.Add(c);
            BJRGGrid.BrowseData = new SQLBrowse(BJRGGrid, ConnectionString.Database, "ONEX." + SQL.Goods, null, null);
            BJRGGrid.Start();
        }

        /// <summary>
        /// Builds the transaction grid. TRANS and DOCUMENT are hidden IDs read by View_Click, and
        /// the hidden SORTCOL again sets the order.
        /// </summary>
        public void StartTransactionGrid()
        {
            DGridColumn c;
            c = new DGridColumn(DGridColumnType.TextBox, BJRTGrid);
            c.DataType = DGridDataType.DateTime;
            c.Header = "Date";
            c.Footer = "";
            c.FieldName = "DATE";
            c.FormatString = Settings.Global.DateFormatString;
            BJRTGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, BJRTGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Type";
            c.ToolTip = "Document Type";
            c.Footer = "";
            c.FieldName = "DTYPE";
            BJRTGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, BJRTGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Number";
            c.Footer = "";
            c.FieldName = "NUMBER";
            BJRTGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, BJRTGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Document";
            c.Footer = "";
            c.FieldName = "NAME";
            c.FillGrid = true;
            BJRTGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, BJRTGrid);
            c.DataType = DGridDataType.String;
            c.Header = "SORT";
            c.Footer = "";
            c.FieldName = "SORTCOL";
            c.IsSortColumn = true;
            c.Hidden = true;
            BJRTGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, BJRTGrid);
            c.DataType = DGridDataType.Integer;
            c.Header = "ID";
            c.Footer = "";
            c.FieldName = "ID";
            c.IsPrimaryKey = true;
            c.Hidden = true;
            c.HorizontalContentAlignment = HorizontalAlignment.Center;
            BJRTGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, BJRTGrid);
            c.DataType = DGridDataType.Integer;
            c.Header = "T";
            c.Footer = "";
            c.FieldName = "TRANS";
            c.Hidden = true;
            c.HorizontalContentAlignment = HorizontalAlignment.Center;
            BJRTGrid.Columns.Add(c);
            c = new DGridColumn(DGridColumnType.TextBox, BJRTGrid);
            c.DataType = DGridDataType.Integer;
            c.Header = "D";
            c.Footer = "";
            c.FieldName = "DOCUMENT";
            c.Hidden = true;
            c.HorizontalContentAlignment = HorizontalAlignment.Center;
            BJRTGrid.Columns.Add(c);

            BJRTGrid.BrowseData = new SQLBrowse(BJRTGrid, ConnectionString.Database, "ONEX." + SQL.Transactions, null, null);
            BJRTGrid.Start();
        }

        /// <summary>
        /// Fills the report tables and refreshes both grids, returning true only if the fill
        /// completed. Window_Loaded does not use the result.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GetReportAsync()
        {
            bool result = false;
            // While the fill runs, the bottom panel is disabled and the wait indicator and message
            // are shown. The finally block restores all three even when the fill throws.
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                // FillTables receives the goods grid as well as the connection.
                await SQL.FillTables(Connection, BJRGGrid);
                result = true;
            }
            catch (Exception err)
            {
                result = false;
                ExceptionMessage.ShowError(err, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                BottomPanel.IsEnabled = true;
            }
            // The grids are reset after the finally block whether or not the fill succeeded,
            // because the catch has already handled any error.
            BJRGGrid.Reset();
            BJRTGrid.Reset();
            PushFocus();
            return result;
        }

        /// <summary>
        /// Opens the document behind the selected transaction. TRANS and DOCUMENT must both be
        /// readable. If either is zero or negative, for example DOCUMENT 0, nothing opens and no
        /// message is shown.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (BJRTGrid.HasRows())
            {
                try
                {
                    int t = 0;
                    int d = 0;
                    FieldValue v = BJRTGrid.GetCurrentFieldValue("TRANS");
                    if (v.Present)
                    {
                        t = (int)v.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    v = BJRTGrid.GetCurrentFieldValue("DOCUMENT");
                    if (v.Present)
                    {
                        d = (int)v.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    if (t > 0 && d > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(d), DocumentClass.Regular, t, this, true);
                    }
                }
                catch (Exception err)
                {
                    ExceptionMessage.ShowError(err, Title);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Opens the details window for the selected goods row. It passes the report title and
        /// name, both report table names, the goods ID and the item name, so the window works from
        /// the same tables the report filled.
        /// </summary>
        private void IconBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (BJRGGrid.HasRows())
            {
                try
                {
                    int g = 0;
                    int d = 0;
                    string n = "";
                    FieldValue v = BJRGGrid.GetCurrentFieldValue("GOODS");
                    if (v.Present)
                    {
                        g = (int)v.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    v = BJRGGrid.GetCurrentFieldValue("ITEM");
                    if (v.Present)
                    {
                        n = (string)v.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    var p = new BJPDetailSQLParams(Params.Title, Params.Name, SQL.Transactions, SQL.Details, g, d, n);
                    var form = new BJPDetails() { Params = p, Owner = this };
                    form.ShowDialog();
                }
                catch (Exception err)
                {
                    ExceptionMessage.ShowError(err, Title);
                }
            }
            PushFocus();
        }
    }
}

/*
 * Reports the goods and transactions booked against one entry described by Params, in two grids
 * that each browse a work table named by a BOMJOBSQL instance. Window_Loaded builds SQL from the
 * entry's type and ID, creates the tables and sets up both grids. It then starts GetReportAsync,
 * which fills the tables on a connection of its own and resets the grids afterwards. View opens
 * the document behind the current transaction row, and IconBox_MouseDown opens the details of the
 * current goods row. Closing by either route asks for confirmation first.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for BOMJobReport.xaml
    /// </summary>
    public partial class BOMJobReport : Window
    {
        /// <summary>
        /// Supplies Title, Name, Type and ID. It must be assigned before the window loads, because
        /// Window_Loaded reads it immediately.
        /// </summary>
        public ReportParams Params;
        /// <summary>
        /// Created in Window_Loaded and shared by the grid setup, the fill and the detail dialog.
        /// Goods and Transactions name the tables the grids browse, and together with Details they
        /// are passed on to the detail dialog.
        /// </summary>
        public BOMJOBSQL SQL;

        public BOMJobReport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window title gains a suffix, so "Job" becomes "Job - Report", while the caption
            // shows the bare title.
            Title = Params.Title + " - Report";
            Caption.Text = Params.Title;
            BJName.Text = Params.Name;

            // SQL must exist before StartGoodsGrid and StartTransactionGrid run, because both read
            // its table names.
            SQL = new(Params.Type, Params.ID);
            Microsoft.Data.SqlClient.SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                // CreateTable runs on this connection, which the finally block closes once the
                // grids are set up.
                SQL.CreateTable(Connection);
                StartGoodsGrid();
                StartTransactionGrid();
                // This call is not awaited. Loaded carries on as soon as GetReportAsync reaches
                // its first await, and the fill continues afterwards. GetReportAsync catches its
                // own exceptions, so fill errors are shown there rather than by this catch.
                GetReportAsync();
            }
            catch (Exception exception)
            {
                ExceptionMessage.ShowError(exception, Title);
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
        /// Both the title-bar handler and Exit route here. Answering No keeps the window open and
        /// returns focus to the goods grid.
        /// </summary>
        public void ConfirmClosing()
        {
            if (MessageBox.Show("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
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

        public void StartGoodsGrid()
        {
            DGridColumn Column;

            // ITEM and UNIT are not table columns; they are aliases of SQL expressions on GOODS,
            // with Function giving the expression and FieldName its alias.
            Column = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Item";
            Column.Footer = "";
            Column.FieldName = "ITEM";
            Column.Function = "ONEX.GETGOODSNAME (GOODS) AS ITEM";
            Column.FillGrid = true;
            BJRGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.Footer = "";
            Column.FieldName = "UNIT";
            Column.Function = "ONEX.GETGOODSUNITNAME (GOODS, 'N') AS UNIT";
            BJRGGrid.Columns.Add(Column);

            // The first Quantity and Amount hold estimates. INWQ and INWA below hold the returned
            // quantity and amount, and OUTQ and OUTA the issued ones, as their tooltips label
            // them.
            Column = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Quantity";
            Column.ToolTip = "Quantity\n[ Estimated ]";
            Column.Footer = "";
            Column.FieldName = "QUANTITY";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BJRGGrid.Columns.Add(Column);

            // INWARDS and OUTWARDS are both derived from the single DIRECTION value. A row with
            // DIRECTION 'O' yields INWARDS 'N' and OUTWARDS 'Y', so only the O box is checked.
            // GetBool treats anything other than "Y", null included, as false.
            Column = new DGridColumn(DGridColumnType.CheckBox, BJRGGrid);
            Column.Header = "I";
            Column.ToolTip = "Inwards";
            Column.Footer = "";
            Column.FieldName = "INWARDS";
            Column.Function = "CASE WHEN DIRECTION = 'I' THEN 'Y' ELSE 'N' END AS INWARDS";
            Column.GetBool = (string b) => b == "Y" ? true : false;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            BJRGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, BJRGGrid);
            Column.Header = "O";
            Column.ToolTip = "Outwards";
            Column.Footer = "";
            Column.FieldName = "OUTWARDS";
            Column.Function = "CASE WHEN DIRECTION = 'O' THEN 'Y' ELSE 'N' END AS OUTWARDS";
            Column.GetBool = (string b) => b == "Y" ? true : false;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            BJRGGrid.Columns.Add(Column);

            // SCRAP has no Function, so it is read from the column of that name and mapped to a
            // check the same way.
            Column = new DGridColumn(DGridColumnType.CheckBox, BJRGGrid);
            Column.Header = "S";
            Column.ToolTip = "Scrap";
            Column.Footer = "";
            Column.FieldName = "SCRAP";
            Column.GetBool = (string b) => b == "Y" ? true : false;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            BJRGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.ToolTip = "Amount\n[ Estimated ]";
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BJRGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Inwards";
            Column.ToolTip = "Quantity\n[ Returned ]";
            Column.Footer = "";
            Column.FieldName = "INWQ";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BJRGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.ToolTip = "Amount\n[ Returned ]";
            Column.Footer = "";
            Column.FieldName = "INWA";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BJRGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Outwards";
            Column.ToolTip = "Quantity\n[ Issued ]";
            Column.Footer = "";
            Column.FieldName = "OUTQ";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BJRGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.ToolTip = "Amount\n[ Issued ]";
            Column.Footer = "";
            Column.FieldName = "OUTA";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BJRGGrid.Columns.Add(Column);

            // GOODS stays hidden; IconBox_MouseDown reads it to open the details of the current
            // item.
            Column = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "G";
            Column.Footer = "";
            Column.FieldName = "GOODS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BJRGGrid.Columns.Add(Column);

            // The grid is ordered by the hidden SORTCOL, not by the visible item name.
            Column = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "SORT";
            Column.Footer = "";
            Column.FieldName = "SORTCOL";
            Column.IsSortColumn = true;
            Column.Hidden = true;
            BJRGGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJRGGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BJRGGrid.Columns.Add(Column);

            // The goods grid browses the work table whose name SQL.Goods supplies.
            BJRGGrid.BrowseData = new SQLBrowse(BJRGGrid, ConnectionString.Database, "ONEX." + SQL.Goods, null, null);
            BJRGGrid.Start();
        }

        public void StartTransactionGrid()
        {
            DGridColumn Column;

            // Transaction rows show date, document type, number and name. The hidden TRANS and
            // DOCUMENT columns further down are what View_Click needs to open a document.
            Column = new DGridColumn(DGridColumnType.TextBox, BJRTGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date";
            Column.Footer = "";
            Column.FieldName = "DATE";
            Column.FormatString = Settings.Global.DateFormatString;
            BJRTGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJRTGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Type";
            Column.ToolTip = "Document Type";
            Column.Footer = "";
            Column.FieldName = "DTYPE";
            BJRTGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJRTGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.Footer = "";
            Column.FieldName = "NUMBER";
            BJRTGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJRTGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Document";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            BJRTGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJRTGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "SORT";
            Column.Footer = "";
            Column.FieldName = "SORTCOL";
            // The hidden SORTCOL sets the row order, and ID is the key the grid positions on.
            Column.IsSortColumn = true;
            Column.Hidden = true;
            BJRTGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJRTGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BJRTGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJRTGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "T";
            Column.Footer = "";
            Column.FieldName = "TRANS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BJRTGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJRTGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "D";
            Column.Footer = "";
            Column.FieldName = "DOCUMENT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BJRTGrid.Columns.Add(Column);

            // The transaction grid browses the work table whose name SQL.Transactions supplies.
            BJRTGrid.BrowseData = new SQLBrowse(BJRTGrid, ConnectionString.Database, "ONEX." + SQL.Transactions, null, null);
            BJRTGrid.Start();
        }

        public async Task<bool> GetReportAsync()
        {
            // Returns true only when FillTables completed without throwing; any failure is shown
            // here and yields false.
            bool Return = false;

            // While the fill runs, the bottom buttons are disabled and the wait icon and message
            // are shown. The finally block restores all three whatever happens.
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            Microsoft.Data.SqlClient.SqlConnection Connection = null;
            try
            {
                // The fill uses a connection of its own, because the one opened in Window_Loaded
                // is closed when Loaded finishes its synchronous part.
                Connection = await ConnectionString.GetConnectionAsync();
                await SQL.FillTables(Connection, BJRGGrid);
                Return = true;
            }
            catch (Exception exception)
            {
                Return = false;
                ExceptionMessage.ShowError(exception, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                BottomPanel.IsEnabled = true;
            }

            // Both grids are reset after the fill whether it succeeded or not, and focus returns
            // to the goods grid.
            BJRGGrid.Reset();
            BJRTGrid.Reset();
            PushFocus();

            return Return;
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            // View acts only on a transaction row; with no rows it just refocuses the goods grid.
            if (BJRTGrid.HasRows())
            {
                try
                {
                    int trans = 0;
                    int document = 0;

                    // TRANS and DOCUMENT must both be present. A missing or non-integer value
                    // raises an error that the catch below reports.
                    FieldValue FieldValue = BJRTGrid.GetCurrentFieldValue("TRANS");
                    if (FieldValue.Present)
                    {
                        trans = (int)FieldValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FieldValue = BJRTGrid.GetCurrentFieldValue("DOCUMENT");
                    if (FieldValue.Present)
                    {
                        document = (int)FieldValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // A document opens only when both values are positive. For example, TRANS 12
                    // with DOCUMENT 0 opens nothing, and the click only refocuses.
                    if (trans > 0 && document > 0)
                    {
                        // The document is looked up by its ID and shown as a regular document for
                        // that transaction, owned by this window.
                        DocumentView.ViewDocument(Document.GetDocument(document), DocumentClass.Regular, trans, this, true);
                    }
                }
                catch (Exception exception)
                {
                    ExceptionMessage.ShowError(exception, Title);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Reads GOODS and ITEM from the current goods row and opens the detail dialog for that
        /// item. The dialog receives the report's title and name along with the Transactions and
        /// Details names from SQL.
        /// </summary>
        private void IconBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (BJRGGrid.HasRows())
            {
                try
                {
                    int goods = 0;
                    // remote is never changed from 0, so the detail dialog always receives 0 for
                    // it.
                    int remote = 0;
                    string item = "";

                    FieldValue FieldValue = BJRGGrid.GetCurrentFieldValue("GOODS");
                    if (FieldValue.Present)
                    {
                        goods = (int)FieldValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FieldValue = BJRGGrid.GetCurrentFieldValue("ITEM");
                    if (FieldValue.Present)
                    {
                        item = (string)FieldValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // The parameters are built in a fixed order: title, name, the two table names,
                    // the goods ID, remote and the item name.
                    BJPDetailSQLParams BJPDetailSQLParams = new(Params.Title, Params.Name,
                        SQL.Transactions, SQL.Details, goods, remote, item);
                    new BJPDetails() { Params = BJPDetailSQLParams, Owner = this }.ShowDialog();
                }
                catch (Exception exception)
                {
                    ExceptionMessage.ShowError(exception, Title);
                }
            }
            PushFocus();
        }
    }
}

/*
 * Lists every document that moved one serial-numbered item, identified by SNOId, which the caller
 * sets before the window loads. On load, BuildTable creates the table T and StartGrid binds the
 * grid columns to T's fields. GetDataAsync then runs without being awaited: it looks up the goods
 * name and serial code and fills T with the item's transactions. This order matters because the
 * grid is bound to T before any rows arrive, so the data must be copied into that same table
 * instance. View opens the selected document using the TRANS and DOCUMENT columns, which are not
 * shown in the grid.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.OtherReports
{
    #region Window Class
    public partial class SNOTransactions : Window
    {
        /// <summary>
        /// Id of the serial-numbered item. It is written into the lookup query and passed to the
        /// transactions SQL builder, so it must be set before the window is shown.
        /// </summary>
        public int SNOId;
        /// <summary>
        /// Holds the rows the grid displays. BuildTable creates it once, and GetDataAsync fills it
        /// in place.
        /// </summary>
        public DataTable T;

        #region Constructor
        public SNOTransactions()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        #endregion

        #region Window EventHandlers
        #region Window_Loaded
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // BuildTable must run first, because StartGrid passes T to BrowseTable and the
                // grid's field names refer to the columns created there.
                BuildTable();
                StartGrid();
                // The task is discarded, so the handler returns at once. GetDataAsync catches and
                // shows its own errors, which leaves this catch covering BuildTable and StartGrid.
                _ = GetDataAsync();
            }
            catch (Exception exception)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(exception, Title);
            }
        }
        #endregion
        #endregion

        #region Methods
        #region PushFocus
        public void PushFocus()
        {
            SNOGrid.Focus();
        }
        #endregion

        #region Window_Close
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ExitWindow();
        }
        #endregion

        #region OK_Click
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            ExitWindow();
        }
        #endregion

        #region ExitWindow
        /// <summary>
        /// Shared by the mouse and OK handlers. The window closes only on a Yes answer; otherwise
        /// focus goes back to the grid.
        /// </summary>
        public void ExitWindow()
        {
            if (AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                Close();
            else
                PushFocus();
        }
        #endregion
        #endregion

        #region BuildTable
        /// <summary>
        /// Defines the schema of T. Column names must match both the grid FieldNames and the names
        /// returned by the transactions query. TRANS and DOCUMENT have no grid column, but
        /// View_Click reads them as int, so their types must stay int.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();
            DataColumn col;

            col = new DataColumn("TRANS", typeof(int));
            T.Columns.Add(col);
            col = new DataColumn("DOCUMENT", typeof(int));
            T.Columns.Add(col);
            col = new DataColumn("DATE", typeof(DateTime));
            T.Columns.Add(col);
            col = new DataColumn("NUMBER", typeof(string));
            T.Columns.Add(col);
            col = new DataColumn("DTYPE", typeof(string));
            T.Columns.Add(col);
            col = new DataColumn("NAME", typeof(string));
            T.Columns.Add(col);
            col = new DataColumn("CUSTOMER", typeof(string));
            T.Columns.Add(col);
            col = new DataColumn("QUANTITY", typeof(decimal));
            T.Columns.Add(col);
            col = new DataColumn("AMOUNT", typeof(decimal));
            T.Columns.Add(col);
            col = new DataColumn("DISCOUNT", typeof(decimal));
            T.Columns.Add(col);
            col = new DataColumn("NET", typeof(decimal));
            T.Columns.Add(col);
        }
        #endregion

        #region StartGrid
        /// <summary>
        /// Binds nine visible columns to T by FieldName, with Particulars filling the remaining
        /// width. Quantity uses the global quantity format, while the money columns use the number
        /// format and decimal coercion.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn col;

            col = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
            col.DataType = DGridDataType.DateTime;
            col.Header = "Date";
            col.Footer = "";
            col.FieldName = "DATE";
            col.FormatString = Settings.Global.DateFormatString;
            SNOGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Type";
            col.ToolTip = "Document Type";
            col.Footer = "";
            col.FieldName = "DTYPE";
            SNOGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Number";
            col.Footer = "";
            col.FieldName = "NUMBER";
            SNOGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Particulars";
            col.Footer = "";
            col.FieldName = "NAME";
            col.FillGrid = true;
            SNOGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Customer or Vendor";
            col.Footer = "";
            col.FieldName = "CUSTOMER";
            SNOGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
            col.DataType = DGridDataType.Decimal;
            col.Header = "Quantity";
            col.Footer = "";
            col.FieldName = "QUANTITY";
            col.FormatString = Settings.Global.QuantityFormat;
            col.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            SNOGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
            col.DataType = DGridDataType.Decimal;
            col.Header = "Amount";
            col.Footer = "";
            col.FieldName = "AMOUNT";
            col.FormatString = Settings.Global.NumberFormat;
            col.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            SNOGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
            col.DataType = DGridDataType.Decimal;
            col.Header = "Discount";
            col.Footer = "";
            col.FieldName = "DISCOUNT";
            col.FormatString = Settings.Global.NumberFormat;
            col.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            SNOGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
            col.DataType = DGridDataType.Decimal;
            col.Header = "Net";
            col.Footer = "";
            col.FieldName = "NET";
            col.FormatString = Settings.Global.NumberFormat;
            col.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            SNOGrid.Columns.Add(col);

            // T must already exist here. GetDataAsync fills this same table later and then calls
            // SNOGrid.Reset.
            SNOGrid.BrowseData = new BrowseTable(SNOGrid, T);
            SNOGrid.Start();
        }
        #endregion

        #region GetDataAsync
        /// <summary>
        /// Loads the header fields and then the transactions, using two queries on one connection.
        /// The window is disabled and the wait indicator is shown for the whole call. The finally
        /// block restores both and closes the connection whether or not a query fails. Returns true
        /// only when the item lookup found exactly one row and the transactions were copied.
        /// </summary>
        public async Task<bool> GetDataAsync()
        {
            bool success = false;

            IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();

                string commandString;
                commandString = "SELECT G.NAME AS GNAME, I.NAME AS INAME, I.CODE AS ICODE " +
                                "FROM ONEX.ITEM AS I INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID " +
                                "WHERE I.ID = " + SNOId.ToString();

                SqlCommand Command = new SqlCommand(commandString, Connection);
                // A timeout of 0 lets both queries run with no time limit.
                Command.CommandTimeout = 0;

                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                DataTable tSNO = await AsyncSQL.GetTable(Adapter);

                // Any row count other than one, such as no matching item, is reported as an
                // invalid serial number through the catch below. A NULL GNAME or ICODE would fail
                // the string cast and also end up there.
                if (tSNO.Rows.Count == 1)
                {
                    Goods.Text = (string)tSNO.Rows[0]["GNAME"];
                    SNO.Text = (string)tSNO.Rows[0]["ICODE"];

                    // The same command object and open connection are reused for the transactions
                    // SQL, so only the command text changes between the two reads.
                    Command.CommandText = MiscellaneousSQL.SNOTransSQL(SNOId);

                    Adapter = new SqlDataAdapter(Command);
                    DataTable tTRANSACTIONS = await AsyncSQL.GetTable(Adapter);

                    // Copies into the existing T instead of replacing it, because the grid's
                    // BrowseTable was built with that instance.
                    Utility.CopyTable(tTRANSACTIONS, T);
                }
                else
                    throw new DorlenoException("Invalid Serial Number !");

                success = true;
            }
            catch (Exception exception)
            {
                success = false;
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(exception, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);

                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                IsEnabled = true;
            }

            // Runs after both success and failure, so the grid is reset and focused even when T
            // stays empty.
            SNOGrid.Reset();
            PushFocus();

            return success;
        }
        #endregion

        #region Button Clicks
        #region View_Click
        /// <summary>
        /// Opens the document behind the current row. TRANS and DOCUMENT are cast straight to int,
        /// so a NULL in either throws and is shown as an error. Zero or negative ids are skipped
        /// without a message. Focus returns to the grid in every case.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (SNOGrid.HasRows())
            {
                try
                {
                    DataRow Row = SNOGrid.GetCurrentDataRow();

                    if (Row != null)
                    {
                        int trans = (int)Row["TRANS"];
                        int document = (int)Row["DOCUMENT"];

                        if (trans > 0 && document > 0)
                        {
                            DocumentView.ViewDocument(Document.GetDocument(document), DocumentClass.Regular, trans, this, true);
                        }
                    }
                }
                catch (Exception exception)
                {
                    ExceptionMessage.ShowError(exception, Title);
                }
            }

            PushFocus();
        }
        #endregion
        #endregion
    }
    #endregion
}

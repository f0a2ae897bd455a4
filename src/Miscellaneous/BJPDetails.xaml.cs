using Microsoft.Data.SqlClient;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for BJPDetails.xaml
    /// </summary>

#if COPY_ELSEWHERE // built from BJPDetailSQL.cs (Dorleno.BJPDetailSQLParams), whose constructor the callers use
    public class BJPDetailSQLParams
    {
        public string BJP { get; set; }
        public string BJPName { get; set; }
        public int BJPID { get; set; }
        public string Name { get; set; }
        public int Account { get; set; }
        public int Goods { get; set; }
        public string Transactions { get; set; }
        public string Details { get; set; }
    }
#endif
    public partial class BJPDetails : Window
    {
        /// <summary>
        /// Must be assigned before the window is shown. Window_Loaded reads it straight away to
        /// fill the captions, build the columns and pick the table and SQL.
        /// </summary>
        public BJPDetailSQLParams Params;
        public BJPDetails()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = Params.BJP + " - Details";
            BJP.Text = Params.BJP;
            BJPName.Text = Params.BJPName;
            // Goods > 0 puts the window in item mode, otherwise account mode. The same test adds
            // the Unit and Quantity columns in StartGrid and chooses GoodsSQL or AccountsSQL in
            // GetDetailAsync, so these three checks must stay in step.
            AGCaption.Text = Params.Goods > 0 ? "Item" : "Account";
            AGName.Text = Params.Name;
            try
            {
                StartGrid();
                // The task is discarded. GetDetailAsync catches and shows its own errors, so this
                // catch only sees failures from StartGrid or from the part of GetDetailAsync that
                // runs before its first await.
                _ = GetDetailAsync();
            }
            catch (Exception Exc)
            {
                ExceptionMessage.ShowError(Exc, Title);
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
        //---------------------------------------
        #region ConfirmClosing
        //---------------------------------------
        public void ConfirmClosing()
        {
            // Answering No keeps the window open and puts focus back on the grid.
            MessageBoxResult R = MessageBox.Show("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (R == MessageBoxResult.Yes)
            {
                Close();
            }
            else
            {
                PushFocus();
            }
        }
        //---------------------------------------
        #endregion
        //---------------------------------------
        //---------------------------------------
        #region PushFocus
        //---------------------------------------
        public void PushFocus()
        {
            BJPDGrid.Focus();
        }
        //---------------------------------------
        #endregion
        //---------------------------------------
        //---------------------------------------
        #region DGrid
        //---------------------------------------
        public void StartGrid()
        {
            DGridColumn NewColumn = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString
            };
            BJPDGrid.Columns.Add(NewColumn);

            NewColumn = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.String,
                Header = "Type",
                ToolTip = "Document Type",
                Footer = "",
                FieldName = "DTYPE"
            };
            BJPDGrid.Columns.Add(NewColumn);
            NewColumn = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER"
            };
            BJPDGrid.Columns.Add(NewColumn);
            NewColumn = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.String,
                Header = "Document",
                Footer = "",
                FieldName = "NAME",
                FillGrid = true
            };
            BJPDGrid.Columns.Add(NewColumn);
            if (Params.Goods > 0)
            {
                NewColumn = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
                {
                    DataType = DGridDataType.String,
                    Header = "Unit",
                    Footer = "",
                    FieldName = "UNIT",
                    Function = "ONEX.GETGOODSUNITNAME (GOODS, DIVISION) AS UNIT"
                };
                BJPDGrid.Columns.Add(NewColumn);
                NewColumn = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
                {
                    DataType = DGridDataType.Decimal,
                    Header = "Quantity",
                    Footer = "",
                    FieldName = "QUANTITY",
                    FormatString = Settings.Global.QuantityFormat,
                    CoerceDecimal = Utility.CoerceDecimal,
                    HorizontalContentAlignment = HorizontalAlignment.Right
                };
                BJPDGrid.Columns.Add(NewColumn);
            }
            NewColumn = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BJPDGrid.Columns.Add(NewColumn);
            // This hidden column decides the row order; it is never shown.
            NewColumn = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.String,
                Header = "SORT",
                Footer = "",
                FieldName = "SORTCOL",
                IsSortColumn = true,
                Hidden = true
            };
            BJPDGrid.Columns.Add(NewColumn);
            // ID is the row key the grid uses to find the current row.
            NewColumn = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BJPDGrid.Columns.Add(NewColumn);
            // TRANS and DOCUMENT are hidden but must stay in the column list, because View_Click
            // reads both from the current row.
            NewColumn = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "T",
                Footer = "",
                FieldName = "TRANS",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BJPDGrid.Columns.Add(NewColumn);
            NewColumn = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "D",
                Footer = "",
                FieldName = "DOCUMENT",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BJPDGrid.Columns.Add(NewColumn);
            // The grid browses the same table that GetDetailAsync empties and refills, so it shows
            // nothing useful until that fill finishes and Reset runs.
            BJPDGrid.BrowseData = new SQLBrowse(BJPDGrid, ConnectionString.Database, "ONEX." + Params.Details, null, null);
            BJPDGrid.Start();
        }
        //---------------------------------------
        #region Read
        //---------------------------------------
        public async Task<bool> GetDetailAsync()
        {
            bool OK;
            // The buttons stay disabled while the table is rebuilt, so View cannot read a row that
            // is half filled.
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                // The old rows are deleted first so the refill does not add to an earlier run. A
                // CommandTimeout of 0 means the command never times out on a slow fill.
                SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + Params.Details, Connection)
                {
                    CommandTimeout = 0
                };
                _ = await Command.ExecuteNonQueryAsync();
                // The same command and connection are reused for the second statement, which fills
                // the table for either the item or the account.
                Command.CommandText = Params.Goods > 0
                ? BJPDetailSQL.GoodsSQL(Params.Transactions, Params.Details, Params.Goods)
                : BJPDetailSQL.AccountsSQL(Params.Transactions, Params.Details, Params.Account);
                _ = await Command.ExecuteNonQueryAsync();
                OK = true;
            }
            catch (Exception Exc)
            {
                OK = false;
                ExceptionMessage.ShowError(Exc, Title);
            }
            finally
            {
                // These steps run in finally so the wait indicator and buttons are restored even
                // when either statement fails.
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Collapsed;
                BottomPanel.IsEnabled = true;
            }
            // Reset runs whether or not the fill worked, so the grid shows whatever the table now
            // holds.
            BJPDGrid.Reset();
            PushFocus();
            return OK;
        }
        //---------------------------------------
        #endregion
        //---------------------------------------
        //---------------------------------------
        #endregion
        //---------------------------------------
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (BJPDGrid.HasRows())
            {
                try
                {
                    int Trans = 0;
                    int Document = 0;
                    // A field missing from the current row raises DataReadError, which the catch
                    // below shows.
                    FieldValue Rslt = BJPDGrid.GetCurrentFieldValue("TRANS");
                    if (Rslt.Present)
                    {
                        Trans = (int)Rslt.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Rslt = BJPDGrid.GetCurrentFieldValue("DOCUMENT");
                    if (Rslt.Present)
                    {
                        Document = (int)Rslt.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // If either value is 0, nothing is opened and no message is shown.
                    if (Trans > 0 && Document > 0)
                    {
                        // The document is loaded by its number and shown with this window as
                        // owner.
                        DocumentView.ViewDocument(Dorleno.Document.GetDocument(Document), DocumentClass.Regular, Trans, this, true);
                    }
                }
                catch (Exception Exc)
                {
                    ExceptionMessage.ShowError(Exc, Title);
                }
            }
            PushFocus();
        }
    }
}

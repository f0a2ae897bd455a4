/*
 * Shows the rows behind one item or account in a grid bound to the table named by Params.Details,
 * and opens the source document of the selected row. The caller must set Params before the window
 * loads. Window_Loaded fills the captions from it, builds the columns with StartGrid, then starts
 * GetDetailAsync without awaiting it. GetDetailAsync empties that table, refills it with SQL from
 * BJPDetailSQL, and resets the grid so it reads the new rows. Params.Goods decides throughout
 * whether the window works on an item (above zero) or an account.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for BJPDetails.xaml
    /// </summary>
    public partial class BJPDetails : Window
    {
        /// <summary>
        /// Must be assigned before the window is shown, because Window_Loaded dereferences it. Its
        /// Details value names the table that both the grid and GetDetailAsync use.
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
            // A positive Goods value means the details are for an item. Zero or less means the
            // account in Params.Account.
            AGCaption.Text = Params.Goods > 0 ? "Item" : "Account";
            AGName.Text = Params.Name;
            try
            {
                // StartGrid runs first so the grid already points at the details table when the
                // reload finishes and calls Reset.
                StartGrid();
                // The task is discarded, so the catch below sees only errors from StartGrid.
                // GetDetailAsync reports its own errors.
                _ = GetDetailAsync();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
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
        /// Used by both the title-bar icon and the Exit button. Answering No keeps the window open
        /// and returns focus to the grid.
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
            _ = BJPDGrid.Focus();
        }

        /// <summary>
        /// Builds the column set once per window. Item mode adds Unit and Quantity between Document
        /// and Amount, while account mode has only Amount. The hidden SORTCOL orders the rows and
        /// ID is the primary key. TRANS and DOCUMENT carry the keys View_Click needs to open the
        /// source document.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString
            };
            BJPDGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.String,
                Header = "Type",
                ToolTip = "Document Type",
                Footer = "",
                FieldName = "DTYPE"
            };
            BJPDGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER"
            };
            BJPDGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.String,
                Header = "Document",
                Footer = "",
                FieldName = "NAME",
                FillGrid = true
            };
            BJPDGrid.Columns.Add(Col);
            if (Params.Goods > 0)
            {
                // UNIT is not a stored column. The Function expression has the server compute it
                // from each row's GOODS and DIVISION values.
                Col = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
                {
                    DataType = DGridDataType.String,
                    Header = "Unit",
                    Footer = "",
                    FieldName = "UNIT",
                    Function = "ONEX.GETGOODSUNITNAME (GOODS, DIVISION) AS UNIT"
                };
                BJPDGrid.Columns.Add(Col);
                Col = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
                {
                    DataType = DGridDataType.Decimal,
                    Header = "Quantity",
                    Footer = "",
                    FieldName = "QUANTITY",
                    FormatString = Settings.Global.QuantityFormat,
                    CoerceDecimal = Utility.CoerceDecimal,
                    HorizontalContentAlignment = HorizontalAlignment.Right
                };
                BJPDGrid.Columns.Add(Col);
            }
            Col = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BJPDGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.String,
                Header = "SORT",
                Footer = "",
                FieldName = "SORTCOL",
                IsSortColumn = true,
                Hidden = true
            };
            BJPDGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BJPDGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "T",
                Footer = "",
                FieldName = "TRANS",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BJPDGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, BJPDGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "D",
                Footer = "",
                FieldName = "DOCUMENT",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BJPDGrid.Columns.Add(Col);
            // Binds the grid to the details table with no filter, so whatever GetDetailAsync
            // writes there is what the grid shows.
            BJPDGrid.BrowseData = new SQLBrowse(BJPDGrid, ConnectionString.Database, "ONEX." + Params.Details, null, null);
            BJPDGrid.Start();
        }

        /// <summary>
        /// Returns true only when both statements run without error. The bottom buttons stay
        /// disabled and the wait indicator stays shown for the whole run, so View cannot act on a
        /// half-filled table.
        /// </summary>
        public async Task<bool> GetDetailAsync()
        {
            bool Return = false;
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                // CommandTimeout 0 lets both statements run with no time limit. Clearing the table
                // first keeps rows from an earlier run out of this result.
                SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + Params.Details, Connection)
                {
                    CommandTimeout = 0
                };
                _ = await Command.ExecuteNonQueryAsync();
                // The same command object is reused and only its text changes for the second
                // statement, chosen by Goods as in Window_Loaded.
                if (Params.Goods > 0)
                {
                    Command.CommandText = BJPDetailSQL.GoodsSQL(Params.Transactions, Params.Details, Params.Goods);
                }
                else
                {
                    Command.CommandText = BJPDetailSQL.AccountsSQL(Params.Transactions, Params.Details, Params.Account);
                }
                _ = await Command.ExecuteNonQueryAsync();
                Return = true;
            }
            catch (Exception ex)
            {
                Return = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // The finally block releases the connection and restores the controls whether the
                // reload succeeded or failed.
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                BottomPanel.IsEnabled = true;
            }
            // Runs after the finally, even when the reload failed, so the grid always re-reads
            // whatever the table now holds.
            BJPDGrid.Reset();
            PushFocus();
            return Return;
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (BJPDGrid.HasRows())
            {
                try
                {
                    // Both keys come from hidden columns of the current row. A missing value is
                    // raised as a read error rather than defaulted.
                    int TransDoc = 0;
                    int Doc = 0;
                    FieldValue Value = BJPDGrid.GetCurrentFieldValue("TRANS");
                    if (Value.Present)
                    {
                        TransDoc = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Value = BJPDGrid.GetCurrentFieldValue("DOCUMENT");
                    if (Value.Present)
                    {
                        Doc = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // A zero key means the row has no document to open, so nothing is shown and no
                    // error is raised.
                    if (TransDoc > 0 && Doc > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(Doc), DocumentClass.Regular, TransDoc, this, true);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }
    }
}

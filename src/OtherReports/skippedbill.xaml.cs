/*
 * Lists receipts in a date range that sit on bill-wise accounts but are not marked as billed,
 * gathered in a scratch table named per report. Window_Loaded fills the document choices, drops
 * and recreates the scratch table, and only then starts the grid on it. Selecting an account
 * checks its ACCOUNTINFO row and enables the party box only for bill-wise accounts with sub
 * accounts. Refresh empties the table, refills it with one INSERT...SELECT built from the current
 * filters and reloads the grid. View opens the document behind the current row.
 */
using Microsoft.Data.SqlClient;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Dorleno.OtherReports
{
    public partial class SkippedBill : Window, IComponentConnector
    {
        /// <summary>
        /// Name of the scratch table under ONEX, set once in Window_Loaded and used by CreateTable,
        /// GetSkippedAsync and the grid's browse source.
        /// </summary>
        public string SkipTable;
        /// <summary>
        /// Choices behind the Transaction box; GetSkippedAsync looks entries up by SelectedIndex,
        /// so the list order must match the box.
        /// </summary>
        ObservableCollection<Document> Documents;
        public SkippedBill()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;
            try
            {
                Documents = [];
                // Keeps documents with ID up to 9 except 3, the same range the INSERT query allows
                // for T.DOCUMENT.
                foreach (Document Doc in Settings.Documents)
                {
                    if (Doc.ID <= 9 && Doc.ID != 3)
                    {
                        Documents.Add(Doc);
                    }
                }
                // (All) goes last with ID 0 and is selected by default, and ID 0 adds no document
                // clause. With five documents kept, (All) sits at index 5.
                Documents.Add(new Document()
                {
                    ID = 0,
                    Name = "(All)",
                });
                Transaction.ItemsSource = Documents;
                Transaction.SelectedIndex = Documents.Count - 1;

                // The table name must be known before CreateTable and StartGrid, which both build
                // SQL from SkipTable.
                SkipTable = Utility.GetReportTableName("A");
                Connection = ConnectionString.GetConnection();
                // The table must exist before StartGrid points the grid at it.
                CreateTable(Connection);
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            PushFocus();
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        public void PushFocus()
        {
            SkipGrid.Focus();
        }
        /// <summary>
        /// Disables the whole window while a query runs, so no second refresh or account check can
        /// start; StopWait, always called from finally, undoes it.
        /// </summary>
        private void StartWait()
        {
            IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
        }
        private void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
        }
        public void CreateTable(SqlConnection Connection)
        {
            // OBJECT_ID with type U finds a user table, so a table left from an earlier run is
            // dropped before the new one is created. CommandTimeout 0 lets both statements run
            // without a time limit, and the same command is reused for the CREATE.
            var Command = new SqlCommand("IF OBJECT_ID('ONEX." + SkipTable + "','U') IS NOT NULL DROP TABLE ONEX." + SkipTable + "; ", Connection);
            Command.CommandTimeout = 0;
            Command.ExecuteNonQuery();
            Command.CommandText = BuildSkipTable();
            Command.ExecuteNonQuery();
        }
        public string BuildSkipTable()
        {
            // Columns match the INSERT list in GetSkippedAsync; the identity ID is the grid's
            // primary key, and the DEFAULT values apply only to columns an INSERT leaves out.
            return "CREATE TABLE ONEX." + SkipTable + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, DOCUMENT INT DEFAULT 0, DATE DATETIME, NUMBER VARCHAR(20) DEFAULT '', DTYPE CHAR(3) DEFAULT '', NAME VARCHAR(50) DEFAULT '', AMOUNT DECIMAL(18,4) DEFAULT 0, PEOPLE VARCHAR(100) DEFAULT '', TRANSORT VARCHAR(30) DEFAULT '')";
        }
        private void Account_Selected(object sender, RoutedEventArgs e)
        {
            // The task is not awaited; errors are caught and shown inside ReadAccountAsync.
            _ = ReadAccountAsync();
        }
        public async Task<bool> ReadAccountAsync()
        {
            bool OK = false;
            StartWait();
            SqlConnection Connection = null;
            try
            {
                // People is cleared and disabled first, so clearing the account (ID 0) skips the
                // lookup, leaves People off and returns true.
                People.ResetData();
                People.IsEnabled = false;
                if (Account.ID > 0)
                {
                    string Sql = "SELECT * FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = " + Account.ID.ToString() + ";";
                    Connection = await ConnectionString.GetConnectionAsync();
                    DataTable Table = await AsyncSQL.GetTable(new SqlDataAdapter(new SqlCommand(Sql, Connection) { CommandTimeout = 0 }));
                    // Exactly one ACCOUNTINFO row is expected; none or several raise Invalid
                    // Account.
                    if (Table.Rows.Count == 1)
                    {
                        // Bill-wise with SUBACCOUNT Y enables People for this account; bill-wise
                        // without it keeps People disabled but is accepted. An account that is not
                        // bill-wise is cleared and an error raised, matching the I.BILLWISE = 'Y'
                        // condition of the report query.
                        if ((string)Table.Rows[0]["BILLWISE"] == "Y")
                        {
                            if ((string)Table.Rows[0]["SUBACCOUNT"] == "Y")
                            {
                                People.IsEnabled = true;
                                People.Account = Account.ID;
                            }
                        }
                        else
                        {
                            Account.ResetData();
                            throw new DorlenoException(Account.EntityName + "\nPayment Tracking\nis not enabled for this account !");
                        }
                    }
                    else
                    {
                        throw new DorlenoException("Invalid Account !");
                    }
                }
                OK = true;
            }
            catch (Exception ex)
            {
                OK = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            PushFocus();
            return OK;
        }
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _ = GetSkippedAsync();
        }
        public async Task<bool> GetSkippedAsync()
        {
            bool OK = false;
            StartWait();
            SqlConnection Connection = null;
            try
            {
                // Dates are checked before any database work, so an invalid period leaves the
                // earlier rows in the table.
                var FromDate = From.Date.Value.Date.GetJustDate();
                var ToDate = To.Date.Value.Date.GetJustDate();
                if (FromDate > ToDate)
                {
                    throw new DorlenoException("Invalid Period !");
                }
                Connection = await ConnectionString.GetConnectionAsync();
                // Rows from the previous refresh are deleted first; the same command object then
                // carries the INSERT, and its parameters are added only after the DELETE has run.
                var Command = new SqlCommand("DELETE FROM ONEX." + SkipTable, Connection);
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();
                // Takes receipts (T.TYPE = 'R') whose BILL flag is N on accounts with BILLWISE Y,
                // with dates from @BEGIN to @END inclusive. The LEFT OUTER JOIN keeps receipts
                // that have no matching PEOPLE row, writing NULL into PEOPLE for them.
                string Sql = "INSERT INTO ONEX." + SkipTable + "(TRANS, DOCUMENT, DATE, DTYPE, NUMBER, NAME, AMOUNT, PEOPLE, TRANSORT) " +
                    "SELECT T.ID, T.DOCUMENT, T.DATE, D.DTYPE, T.NUMBER, A.NAME, T.AMOUNT, P.NAME, T.TRANSORT " +
                    "FROM ONEX.TRANS AS T INNER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID INNER JOIN ONEX.ACCOUNTINFO AS I ON A.ID = I.ACCOUNT INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID LEFT OUTER JOIN ONEX.PEOPLE AS P ON T.PEOPLE = P.ID WHERE T.TYPE = 'R' AND T.DATE >= @BEGIN AND T.DATE <= @END AND T.DOCUMENT <= 9 AND T.DOCUMENT != 3 AND I.BILLWISE = 'Y' AND T.BILL = 'N'";
                // Each filter is added only for an ID above 0. With account 12, no party and
                // document 2, the tail reads AND T.ACCOUNT = 12 AND T.DOCUMENT = 2 ORDER BY
                // T.TRANSORT;
                if (Account.ID > 0)
                { Sql += " AND T.ACCOUNT = " + Account.ID.ToString(); }
                if (People.ID > 0)
                { Sql += " AND T.PEOPLE = " + People.ID.ToString(); }
                if (Documents[Transaction.SelectedIndex].ID > 0)
                { Sql += " AND T.DOCUMENT = " + Documents[Transaction.SelectedIndex].ID.ToString(); }
                Sql += " ORDER BY T.TRANSORT;";
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@BEGIN", FromDate);
                Command.Parameters.AddWithValue("@END", ToDate);
                await Command.ExecuteNonQueryAsync();
                OK = true;
            }
            catch (Exception ex)
            {
                OK = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // The grid reload and the timestamp run even after a failure, so the grid shows
            // whatever the table holds at that point.
            SkipGrid.Reset();
            Updated.Text = Utility.GetUpdatedTime();
            PushFocus();
            return OK;
        }
        public void StartGrid()
        {
            // Every FieldName here must be a column created by BuildSkipTable, since the grid
            // reads the scratch table.
            var C = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "Date";
            C.Footer = "";
            C.FieldName = "DATE";
            C.FormatString = Settings.Global.DateFormatString;
            SkipGrid.Columns.Add(C);
            //
            C = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Type";
            C.ToolTip = "Document Type";
            C.Footer = "";
            C.FieldName = "DTYPE";
            SkipGrid.Columns.Add(C);
            //
            C = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Number";
            C.Footer = "";
            C.FieldName = "NUMBER";
            SkipGrid.Columns.Add(C);
            //
            C = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Particulars";
            C.Footer = "";
            C.FieldName = "NAME";
            C.FillGrid = true;
            SkipGrid.Columns.Add(C);
            //
            C = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.Footer = "";
            C.FieldName = "AMOUNT";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            SkipGrid.Columns.Add(C);
            //
            C = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Customer or Vendor";
            C.Footer = "";
            C.FieldName = "PEOPLE";
            SkipGrid.Columns.Add(C);
            //
            C = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            C.DataType = DGridDataType.String;
            // The hidden TRANSORT column is the sort column, so rows keep transaction order in the
            // grid.
            C.Header = "SORT";
            C.Footer = "";
            C.FieldName = "TRANSORT";
            C.IsSortColumn = true;
            C.Hidden = true;
            SkipGrid.Columns.Add(C);
            //
            C = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            // TRANS and DOCUMENT are hidden but read by View_Click to open the source document.
            C.DataType = DGridDataType.Integer;
            C.Header = "T";
            C.Footer = "";
            C.FieldName = "TRANS";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            SkipGrid.Columns.Add(C);
            //
            C = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "D";
            C.Footer = "";
            C.FieldName = "DOCUMENT";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            SkipGrid.Columns.Add(C);
            //
            C = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            SkipGrid.Columns.Add(C);
            //
            SkipGrid.BrowseData = new SQLBrowse(SkipGrid, ConnectionString.Database, "ONEX." + SkipTable);
            SkipGrid.Start();
        }
        private void View_Click(object sender, RoutedEventArgs e)
        {
            // Both hidden IDs must be present, otherwise DataReadError is shown, and a zero in
            // either opens nothing. The document is looked up by its DOCUMENT ID and shown as
            // Regular class, and the returned task is not awaited.
            if (SkipGrid.HasRows() == true)
            {
                try
                {
                    int TransID = 0;
                    int DocID = 0;
                    var DClass = DocumentClass.Regular;
                    FieldValue F = SkipGrid.GetCurrentFieldValue("TRANS");
                    if (F.Present == true)
                    { TransID = (int)F.Value; }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = SkipGrid.GetCurrentFieldValue("DOCUMENT");
                    if (F.Present == true)
                    { DocID = (int)F.Value; }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    if (TransID > 0 && DocID > 0)
                    {
                        _ = DocumentView.ViewDocument(Document.GetDocument(DocID), DClass, TransID, this, true);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }
    }
}

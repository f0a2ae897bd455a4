using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.OtherReports
{
    public partial class SkippedBill : Window
    {
        #region Constructor 

        /// <summary>
        /// This names a work table under ONEX. It is dropped and created on load, emptied and
        /// refilled on each Refresh, and browsed by SkipGrid.
        /// </summary>
        public string SkipTable;
        ObservableCollection<Document> Documents;

        public SkippedBill()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #endregion 

        #region Control Events 

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;
            try
            {
                Documents = new ObservableCollection<Document>();
                // Only documents with ID up to 9, other than 3, are offered. This matches the
                // document condition in the INSERT.
                foreach (Document Doc in Settings.Documents)
                {
                    if ((Doc.ID <= 9) && (Doc.ID != 3))
                    {
                        Documents.Add(Doc);
                    }
                }
                // "(All)" has ID 0, is added last and is selected by default, so no document
                // filter applies until the user picks one.
                Documents.Add(new Document() { ID = 0, Name = "(All)" });
                Transaction.ItemsSource = Documents;
                Transaction.SelectedIndex = Documents.Count - 1;
                SkipTable = Utility.GetReportTableName("A");
                Connection = ConnectionString.GetConnection();
                // The table must exist before StartGrid, because the grid's browse points at it.
                CreateTable(Connection);
                StartGrid();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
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
            // Any leftover table of the same name is dropped first, so each load starts empty with
            // the current schema. CommandTimeout 0 removes the time limit.
            DbCommand Command = new SqlCommand("IF OBJECT_ID('ONEX." + SkipTable + "','U') IS NOT NULL DROP TABLE ONEX." + SkipTable + "; ", Connection);
            Command.CommandTimeout = 0;
            Command.ExecuteNonQuery();
            // The same command and connection are reused for the CREATE.
            Command.CommandText = BuildSkipTable();
            Command.ExecuteNonQuery();
        }

        public string BuildSkipTable()
        {
            // Column names must match the INSERT column list and the grid FieldNames. The identity
            // ID gives the grid a primary key.
            string SQL = "CREATE TABLE ONEX." + SkipTable + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, DOCUMENT INT DEFAULT 0, DATE DATETIME, NUMBER VARCHAR(20) DEFAULT '', DTYPE CHAR(3) DEFAULT '', NAME VARCHAR(50) DEFAULT '', AMOUNT DECIMAL(18,4) DEFAULT 0, PEOPLE VARCHAR(100) DEFAULT '', TRANSORT VARCHAR(30) DEFAULT '')";
            return SQL;
        }

        private void Account_Selected(object sender, RoutedEventArgs e)
        {
            // The task is not awaited. Errors are caught and shown inside ReadAccountAsync.
            ReadAccountAsync();
        }

        /// <summary>
        /// Returns true when no account is selected or the account checks pass. People is cleared
        /// and disabled, and is enabled again only for a bill-wise account that also has
        /// sub-accounts.
        /// </summary>
        public async Task<bool> ReadAccountAsync()
        {
            bool Ret = false;
            StartWait();
            SqlConnection Connection = null;
            try
            {
                People.ResetData();
                People.IsEnabled = false;
                if (Account.ID > 0)
                {
                    string SQL = "SELECT * FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = " + Account.ID.ToString() + ";";
                    Connection = await ConnectionString.GetConnectionAsync();
                    SqlCommand Command = new SqlCommand(SQL, Connection);
                    Command.CommandTimeout = 0;
                    SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                    DataTable Table = new DataTable();
                    Table = await AsyncSQL.GetTable(Adapter);
                    // Exactly one ACCOUNTINFO row is expected. Zero or several rows are reported
                    // as an invalid account.
                    if (Table.Rows.Count == 1)
                    {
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
                            // The account is cleared before throwing, so a non-bill-wise account
                            // is not kept as a filter.
                            Account.ResetData();
                            throw new DorlenoException(Account.EntityName + "\nPayment Tracking\nis not enabled for this account !");
                        }
                    }
                    else
                    {
                        throw new DorlenoException("Invalid Account !");
                    }
                }
                Ret = true;
            }
            catch (Exception Ex)
            {
                Ret = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            PushFocus();
            return Ret;
        }
        #endregion 

        #region Get Skipped Bills 

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            GetSkippedAsync();
        }

        public async Task<bool> GetSkippedAsync()
        {
            bool Ret = false;
            StartWait();
            SqlConnection Connection = null;
            try
            {
                // Both bounds are date-only. Equal dates give a one-day period, and From after To
                // is rejected.
                DateTime FromDate = From.Date.Value.Date.GetJustDate();
                DateTime ToDate = To.Date.Value.Date.GetJustDate();
                if (FromDate > ToDate)
                {
                    throw new DorlenoException("Invalid Period !");
                }

                Connection = await ConnectionString.GetConnectionAsync();

                // Earlier results are removed before the new INSERT, so rows never accumulate
                // across refreshes.
                SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + SkipTable, Connection);
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                // Copies TRANS rows of TYPE 'R' with BILL 'N' in the period, on accounts with
                // BILLWISE 'Y', using the same document range as the combo box. The LEFT JOIN
                // keeps rows that have no PEOPLE match.
                string SQL = "INSERT INTO ONEX." + SkipTable
                    + "(TRANS, DOCUMENT, DATE, DTYPE, NUMBER, NAME, AMOUNT, PEOPLE, TRANSORT)"
                    + " SELECT T.ID, T.DOCUMENT, T.DATE, D.DTYPE, T.NUMBER, A.NAME, T.AMOUNT, P.NAME, T.TRANSORT"
                    + " FROM ONEX.TRANS AS T"
                    + " INNER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID"
                    + " INNER JOIN ONEX.ACCOUNTINFO AS I ON A.ID = I.ACCOUNT"
                    + " INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID"
                    + " LEFT OUTER JOIN ONEX.PEOPLE AS P ON T.PEOPLE = P.ID"
                    + " WHERE T.TYPE = 'R' AND T.DATE >= @BEGIN AND T.DATE <= @END AND T.DOCUMENT <= 9 AND T.DOCUMENT != 3 AND I.BILLWISE = 'Y' AND T.BILL = 'N'";
                if (Account.ID > 0)
                {
                    SQL += " AND T.ACCOUNT = " + Account.ID.ToString();
                }
                if (People.ID > 0)
                {
                    SQL += " AND T.PEOPLE = " + People.ID.ToString();
                }
                // SelectedIndex maps straight into Documents because that collection is the combo
                // box's ItemsSource.
                if (Documents[Transaction.SelectedIndex].ID > 0)
                {
                    SQL += " AND T.DOCUMENT = " + Documents[Transaction.SelectedIndex].ID.ToString();
                }
                // The grid sets row order through its hidden TRANSORT sort column, not through
                // this ORDER BY.
                SQL += " ORDER BY T.TRANSORT;";

                // Parameters are added only now because the DELETE above used none.
                Command.CommandText = SQL;
                Command.Parameters.AddWithValue("@BEGIN", FromDate);
                Command.Parameters.AddWithValue("@END", ToDate);
                await Command.ExecuteNonQueryAsync();

                Ret = true;
            }
            catch (Exception Ex)
            {
                Ret = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // The grid reloads and the timestamp updates even after a failure, showing whatever
            // the table then holds.
            SkipGrid.Reset();
            Updated.Text = Utility.GetUpdatedTime();
            PushFocus();
            return Ret;
        }
        #endregion 

        #region Grid 

        public void StartGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Date";
            Col.Footer = "";
            Col.FieldName = "DATE";
            Col.FormatString = Settings.Global.DateFormatString;
            SkipGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Type";
            Col.ToolTip = "Document Type";
            Col.Footer = "";
            Col.FieldName = "DTYPE";
            SkipGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Number";
            Col.Footer = "";
            Col.FieldName = "NUMBER";
            SkipGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Particulars";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.FillGrid = true;
            SkipGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Amount";
            Col.Footer = "";
            Col.FieldName = "AMOUNT";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SkipGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Customer or Vendor";
            Col.Footer = "";
            Col.FieldName = "PEOPLE";
            SkipGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "SORT";
            Col.Footer = "";
            Col.FieldName = "TRANSORT";
            // TRANSORT is hidden but still drives the grid's row order.
            Col.IsSortColumn = true;
            Col.Hidden = true;
            SkipGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "T";
            Col.Footer = "";
            Col.FieldName = "TRANS";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SkipGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "D";
            Col.Footer = "";
            Col.FieldName = "DOCUMENT";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SkipGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, SkipGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            SkipGrid.Columns.Add(Col);

            SkipGrid.BrowseData = new SQLBrowse(SkipGrid, ConnectionString.Database, "ONEX." + SkipTable, null, null);
            SkipGrid.Start();
        }
        #endregion 

        #region Calls 

        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (SkipGrid.HasRows())
            {
                try
                {
                    int Trans = 0;
                    int DocumentID = 0;
                    // Class is always Regular in this window.
                    DocumentClass Class = DocumentClass.Regular;
                    FieldValue V = SkipGrid.GetCurrentFieldValue("TRANS");
                    if (V.Present)
                        Trans = (int)V.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    V = SkipGrid.GetCurrentFieldValue("DOCUMENT");
                    if (V.Present)
                        DocumentID = (int)V.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // A zero transaction or document ID skips the viewer without a message.
                    if ((Trans > 0) && (DocumentID > 0))
                        DocumentView.ViewDocument(Document.GetDocument(DocumentID), Class, Trans, this, true);
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }
        #endregion 
    }
}

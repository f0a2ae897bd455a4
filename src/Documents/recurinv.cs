/*
 * Keeps a per-operator list of one day's invoices in an XML file and pastes a chosen invoice into
 * the GenBox G as a new invoice with its items. Window_Loaded builds the empty table, loads any
 * saved list from the file and binds the grid. Copy fills the list with rows for the selected date
 * from ONEX.TRANS and saves the file. Paste reads the chosen invoice's item lines from
 * ONEX.INVTRANS and imports them into G. It then marks the row pasted, saves the file and closes
 * the window. The caller must set G before Paste is used.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace Dorleno.Documents
{
    public partial class RecurInv : Window
    {
        #region Variables

        /// <summary>
        /// Used both as the DataTable name and as the start of the file name. Rows are written to
        /// the file under this table name.
        /// </summary>
        private string TableName = "RECURINV";
        /// <summary>
        /// The saved list and the grid's data source. GetRowsAsync and PasteInvoiceAsync declare a
        /// local T for query results, so the list there is always this.T.
        /// </summary>
        private DataTable T;
        /// <summary>
        /// With DataPath "C:\Data" and an operator that prints as 3, the path is
        /// "C:\Data\RECURINV3.RER", giving each operator a separate saved list.
        /// </summary>
        private string FileName = "";
        /// <summary>
        /// Target of the paste. The caller sets it, and PasteInvoiceAsync sets its account and
        /// imports items into it.
        /// </summary>
        public GenBox G;

        #endregion

        #region Constructor Destructor
        public RecurInv()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        #endregion

        #region Form

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                FileName = Settings.Global.DataPath + "\\" + TableName + Settings.Operator.ToString() + ".RER";

                // The order matters. ReadXml needs the columns from BuildTable to type the values,
                // and StartGrid binds to the filled table.
                BuildTable();
                ReadTable();
                StartGrid();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }

            PushFocus();
        }

        /// <summary>
        /// Defines the list's schema. PASTE holds the text "Y" or "N" rather than a bool, which
        /// matches the 'N' literal in the query and the check column's GetBool.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();
            T.TableName = TableName;

            DataColumn Column = new DataColumn("ID", typeof(int));
            T.Columns.Add(Column);

            Column = new DataColumn("ACCOUNT", typeof(int));
            T.Columns.Add(Column);

            Column = new DataColumn("DATE", typeof(DateTime));
            T.Columns.Add(Column);

            Column = new DataColumn("NUMBER", typeof(string));
            T.Columns.Add(Column);

            Column = new DataColumn("PASTE", typeof(string));
            T.Columns.Add(Column);

            Column = new DataColumn("NAME", typeof(string));
            T.Columns.Add(Column);

            Column = new DataColumn("AMOUNT", typeof(decimal));
            T.Columns.Add(Column);
        }

        /// <summary>
        /// Every fetched row gets PASTE = 'N' from the query. NAME comes from ONEX.GETTRANSACCOUNT
        /// applied to each row's ACCOUNT and MIXED. Returns true once the rows are copied into the
        /// list. On an error before the copy, the message is shown, the list stays as it was and
        /// the result is false.
        /// </summary>
        public async Task<bool> GetRowsAsync()
        {
            bool Result = false;
            // StartWait disables the whole window, so no other Copy or Paste can start until
            // StopWait runs in finally.
            StartWait();

            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();

                string SQL = "SELECT ID, ACCOUNT, DATE, NUMBER, 'N' AS PASTE, ONEX.GETTRANSACCOUNT (ACCOUNT, MIXED) AS NAME, AMOUNT FROM ONEX.TRANS WHERE TYPE = 'R' AND DOCUMENT = 7 AND DATE = @DATE;";
                var SQLDA = new SqlDataAdapter(SQL, Connection);
                // Only the date part of the selected date is passed, so rows must match that day
                // exactly.
                SQLDA.SelectCommand.Parameters.AddWithValue("@DATE", Date.Date.Value.GetJustDate());
                
                DataTable T = await AsyncSQL.GetTable(SQLDA);

                ConnectionString.CloseConnection(Connection);

                Utility.CopyTable(T, this.T);
                // Saved at once so the copied list is still there after the window is reopened.
                WriteTable();
                
                Result = true;

            }
            catch (Exception Ex)
            {
                Result = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // Closes the connection on the error path as well as on success.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // Reset makes the grid re-read this.T, whether the copy succeeded or failed.
            RecurGrid.Reset();
            PushFocus();

            return Result;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region Functions

        private void PushFocus()
        {
            RecurGrid.Focus();
        }

        /// <summary>
        /// StartWait and StopWait must run in pairs. Without StopWait the window stays disabled and
        /// the wait message stays visible.
        /// </summary>
        private void StartWait()
        {
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            IsEnabled = false;
        }

        private void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
        }

        /// <summary>
        /// Deletes the file, then rewrites the whole table to it. Errors are shown here and not
        /// passed on to the caller.
        /// </summary>
        private void WriteTable()
        {
            try
            {
                Printer.CheckDataPath();

                if (File.Exists(FileName))
                    File.Delete(FileName);

                T.WriteXml(FileName);
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
        }

        /// <summary>
        /// A missing file leaves the table as it is, which at load time means empty.
        /// </summary>
        private void ReadTable()
        {
            try
            {
                Printer.CheckDataPath();

                if (File.Exists(FileName))
                {
                    T.ReadXml(FileName);
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
        }

        /// <summary>
        /// Binds five columns to the list. The PASTE checkbox and the status line both depend on
        /// the "Y"/"N" text. AfterPaint is registered before Start so the count appears from the
        /// first paint.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn ColumnObject = new DGridColumn(DGridColumnType.TextBox, RecurGrid);
            ColumnObject.DataType = DGridDataType.DateTime;
            ColumnObject.Header = "Date";
            ColumnObject.Footer = "";
            ColumnObject.FieldName = "DATE";
            ColumnObject.FormatString = Settings.Global.DateFormatString;
            RecurGrid.Columns.Add(ColumnObject);

            ColumnObject = new DGridColumn(DGridColumnType.TextBox, RecurGrid);
            ColumnObject.DataType = DGridDataType.String;
            ColumnObject.Header = "Number";
            ColumnObject.Footer = "";
            ColumnObject.FieldName = "NUMBER";
            RecurGrid.Columns.Add(ColumnObject);

            ColumnObject = new DGridColumn(DGridColumnType.CheckBox, RecurGrid);
            ColumnObject.Header = "P";
            ColumnObject.ToolTip = "Pasted";
            ColumnObject.Footer = "";
            ColumnObject.FieldName = "PASTE";
            // Only the exact text "Y" shows as ticked; "N" or anything else shows unticked.
            ColumnObject.GetBool = X => X == "Y" ? true : false;
            ColumnObject.HorizontalContentAlignment = HorizontalAlignment.Center;
            RecurGrid.Columns.Add(ColumnObject);

            ColumnObject = new DGridColumn(DGridColumnType.TextBox, RecurGrid);
            ColumnObject.DataType = DGridDataType.String;
            ColumnObject.Header = "Document";
            ColumnObject.Footer = "";
            ColumnObject.FieldName = "NAME";
            ColumnObject.FillGrid = true;
            RecurGrid.Columns.Add(ColumnObject);

            ColumnObject = new DGridColumn(DGridColumnType.TextBox, RecurGrid);
            ColumnObject.DataType = DGridDataType.Decimal;
            ColumnObject.Header = "Amount";
            ColumnObject.Footer = "";
            ColumnObject.FieldName = "AMOUNT";
            ColumnObject.FormatString = Settings.Global.NumberFormat;
            ColumnObject.CoerceDecimal = Utility.CoerceDecimal;
            ColumnObject.HorizontalContentAlignment = HorizontalAlignment.Right;
            RecurGrid.Columns.Add(ColumnObject);

            RecurGrid.AfterPaintAction = AfterPaint;
            RecurGrid.BrowseData = new BrowseTable(RecurGrid, T);
            RecurGrid.Start();
        }

        /// <summary>
        /// Recounts the whole table on every paint. For example, 5 rows with two marked "Y" give
        /// "Pasted 2 / 5 Invoices". The string cast requires PASTE to be set in every row.
        /// </summary>
        public void AfterPaint(DGrid Grid)
        {
            int Paste = 0;

            foreach (DataRow CurrentRow in T.Rows)
            {
                if ((string)CurrentRow["PASTE"] == "Y")
                    Paste++;
            }

            Status.Text = "Pasted " + Paste.ToString() + " / " + T.Rows.Count.ToString() + " Invoices";
        }

        #endregion

        #region Copy and Paste

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // Copy runs only after the user answers Yes. The task is started without awaiting, so
            // the handler returns while the fetch continues, and StartWait keeps the window
            // disabled in the meantime.
            if (AlertBox.MessageBoxEx("Copy Invoices on " + Date.Date.Value.ToString(Settings.Global.DateFormatString) + " ?\n(Current list shown below will get overwritten !)", Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
            {
                GetRowsAsync();
            }
        }

        /// <summary>
        /// Only a row still marked "N" is pasted. Any other value gets the already-pasted message,
        /// and an empty grid does nothing.
        /// </summary>
        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            if (RecurGrid.HasRows())
            {
                DataRow CurrentRow = RecurGrid.GetCurrentDataRow();

                if ((string)CurrentRow["PASTE"] == "N")
                {
                    PasteInvoiceAsync(CurrentRow);
                    // Returns early because PasteInvoiceAsync itself either closes the window or
                    // puts focus back on the grid.
                    return;
                }

                AlertBox.MessageBoxEx("Selected document is already pasted !", Title, MessageBoxButton.OK, MessageBoxImage.Exclamation, false);
                PushFocus();
            }

        }

        /// <summary>
        /// Copies one listed invoice into G. It looks up the invoice's item lines by ID, sets G's
        /// party to the invoice's account, imports the items, and marks the row "Y" in the saved
        /// list. Returns true on success.
        /// </summary>
        public async Task<bool> PasteInvoiceAsync(DataRow CR)
        {
            bool Result = false;
            StartWait();

            SqlConnection Connection = null;

            try
            {
                // Reading ID and ACCOUNT as int works for rows loaded from the file too, because
                // BuildTable typed those columns.
                int Trans = (int)CR["ID"];
                int Account = (int)CR["ACCOUNT"];

                Connection = await ConnectionString.GetConnectionAsync();

                // An item's amount is taken only when AMDPOSTED is 'Y' and is 0 otherwise. DPOSTED
                // supplies the discount.
                string SQL = "SELECT GOODS, BATCH, QUANTITY, APPLIEDRATE, IIF(AMDPOSTED = 'Y', AMOUNT, 0) AS AMOUNT, FREE, TAXINCLUDED, DPOSTED AS DISCOUNT FROM ONEX.INVTRANS WHERE TRANS = @TRANS";
                var SQLDA = new SqlDataAdapter(SQL, Connection);
                SQLDA.SelectCommand.Parameters.AddWithValue("@TRANS", Trans);

                DataTable T = await AsyncSQL.GetTable(SQLDA);

                ConnectionString.CloseConnection(Connection);

                // The party is set before the import so the new invoice is made for the original
                // invoice's account.
                G.Account.ID = Account;
                G.SelectParty();

                // The Amount checkbox decides whether amounts, discounts and rates are carried
                // over, and the same flag is passed to GenBoxImport.
                GenBoxImport ImportObj = new GenBoxImport(G, Amount.IsChecked.Value, false);

                foreach (DataRow CurrentRow in T.Rows)
                {
                    // With Amount checked, a line with quantity 2, amount 100, discount 5 and rate
                    // 50 is added with all four values. With it unchecked, the line is added with
                    // quantity 2 and zero amount, discount and rate.
                    if (Amount.IsChecked.Value)
                        ImportObj.AddItem((int)CurrentRow["GOODS"], (int)CurrentRow["BATCH"], (decimal)CurrentRow["QUANTITY"], (decimal)CurrentRow["AMOUNT"], (string)CurrentRow["FREE"], (string)CurrentRow["TAXINCLUDED"], (decimal)CurrentRow["DISCOUNT"], (decimal)CurrentRow["APPLIEDRATE"], 0, "");
                    else
                        ImportObj.AddItem((int)CurrentRow["GOODS"], (int)CurrentRow["BATCH"], (decimal)CurrentRow["QUANTITY"], 0, (string)CurrentRow["FREE"], (string)CurrentRow["TAXINCLUDED"], 0, 0, 0, "");
                }

                // The row is marked pasted only after ImportAsync succeeds, so a failed import
                // leaves it as "N" and it can be pasted again.
                if (await ImportObj.ImportAsync(false, 0, false, false))
                {
                    CR["PASTE"] = "Y";
                    WriteTable();

                    Result = true;
                }
            }
            catch (Exception Ex)
            {
                Result = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // On success the window closes so the user continues in G. On failure it stays open
            // with focus on the grid.
            if (Result)
                Close();
            else
                PushFocus();

            return Result;
        }

        #endregion
    }
}

/*
 * Builds a per-operator list of one day's documents from ONEX.TRANS and pastes them one at a time
 * into the GenBox G. The list lives in DataTable T. T is reloaded from an XML file on load and
 * rewritten after each copy and each successful paste, so the pasted status carries over between
 * sessions. Copy fills T for the chosen date. Paste reads the chosen document's item lines, sets
 * G's party, imports the items through GenBoxImport and, on success, closes the window. G must be
 * assigned before Paste is used.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class RecurInv : Window
    {
        /// <summary>
        /// Its schema comes only from BuildTable. The grid, the XML file and both async methods all
        /// work on this one table.
        /// </summary>
        private DataTable T;
        private string TableName = "RECURINV";
        /// <summary>
        /// Set in Window_Loaded from the data path, the table name and the operator. For example,
        /// if Settings.Operator is 3 it ends in "\RECURINV3.RER", so each operator keeps a separate
        /// list.
        /// </summary>
        private string FileName = "";

        /// <summary>
        /// Read only by PasteInvoiceAsync, which sets its account and imports items into it.
        /// </summary>
        public GenBox G;

        public RecurInv()
        {
            InitializeComponent();
            this.SetWindowProperties();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                FileName = Settings.Global.DataPath + "\\" + TableName + Settings.Operator + ".RER";
                // The order matters. WriteTable saves data without a schema, so the columns must
                // exist before ReadTable loads the file, and StartGrid binds only after the saved
                // rows are in.
                BuildTable();
                ReadTable();
                this.StartGrid();
            }
            catch (Exception E)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(E, Title);
            }

            PushFocus();
        }

        public void BuildTable()
        {
            T = new DataTable();
            T.TableName = TableName;

            DataColumn C = new DataColumn("ID", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("ACCOUNT", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("DATE", typeof(DateTime));
            T.Columns.Add(C);

            C = new DataColumn("NUMBER", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("PASTE", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("NAME", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("AMOUNT", typeof(decimal));
            T.Columns.Add(C);
        }

        /// <summary>
        /// Fetches the chosen date's documents and copies them into T, then saves T. Each row is
        /// tagged 'N' in PASTE so that it starts unpasted. Returns false, after showing the error,
        /// if the query fails.
        /// </summary>
        public async Task<bool> GetRowsAsync()
        {
            bool Result = false;
            StartWait();
            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand("SELECT ID, ACCOUNT, DATE, NUMBER, 'N' AS PASTE, ONEX.GETTRANSACCOUNT (ACCOUNT, MIXED) AS NAME, AMOUNT FROM ONEX.TRANS WHERE TYPE = 'R' AND DOCUMENT = 7 AND DATE = @DATE;", Connection);

                Command.Parameters.AddWithValue("@DATE", Date.Date.Value.GetJustDate());
                DataTable Tab = await new SqlDataAdapter(Command).GetTable();

                // Closed as soon as the rows are fetched. The finally block also closes it, which
                // covers the error path.
                ConnectionString.CloseConnection(Connection);

                Utility.CopyTable(Tab, T);
                // WriteTable deletes the old file and writes T, so the file now holds the list
                // just copied.
                this.WriteTable();
                Result = true;
            }
            catch (Exception E)
            {
                Result = false;
                ExceptionMessage.ShowError(E, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // Runs after both success and failure, so the grid always reflects T's current rows.
            RecurGrid.Reset();
            PushFocus();

            return Result;
        }

        private void Close_Click(object sender, RoutedEventArgs args)
        {
            Close();
        }

        private void PushFocus()
        {
            RecurGrid.Focus();
        }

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
        /// Deletes any existing file and then writes T as data-only XML. Errors are shown here and
        /// not rethrown, so callers go on as if the save succeeded.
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
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, Title);
            }
        }

        /// <summary>
        /// A missing file is not an error. T is simply left empty.
        /// </summary>
        private void ReadTable()
        {
            try
            {
                Printer.CheckDataPath();
                if (File.Exists(FileName))
                    T.ReadXml(FileName);
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, Title);
            }
        }

        public void StartGrid()
        {
            DGridColumn C;

            C = new DGridColumn(DGridColumnType.TextBox, this.RecurGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "Date";
            C.Footer = "";
            C.FieldName = "DATE";
            C.FormatString = Settings.Global.DateFormatString;
            RecurGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, this.RecurGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Number";
            C.Footer = "";
            C.FieldName = "NUMBER";
            RecurGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, this.RecurGrid);
            C.Header = "P";
            C.ToolTip = "Pasted";
            C.Footer = "";
            C.FieldName = "PASTE";
            // Only "Y" shows as checked. "N" and any other value show unchecked.
            C.GetBool = delegate(string Paste)
            {
                if (Paste == "Y")   return true;
                else                return false;
            };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            RecurGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, this.RecurGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Document";
            C.Footer = "";
            C.FieldName = "NAME";
            C.FillGrid = true;
            RecurGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, this.RecurGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.Footer = "";
            C.FieldName = "AMOUNT";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RecurGrid.Columns.Add(C);

            // After each repaint, AfterPaint recounts the pasted rows and updates the status line.
            RecurGrid.AfterPaintAction = this.AfterPaint;

            RecurGrid.BrowseData = new BrowseTable(RecurGrid, T);
            RecurGrid.Start();
        }

        /// <summary>
        /// Counts the rows in T whose PASTE is "Y". For example, 2 pasted out of 5 rows gives
        /// "Pasted 2 / 5 Invoices".
        /// </summary>
        public void AfterPaint(DGrid Grid)
        {
            int Paste = 0;

            foreach (DataRow CR in T.Rows)
            {
                if ((string)CR["PASTE"] == "Y") Paste++;
            }

            Status.Text = "Pasted " + Paste.ToString() + " / " + T.Rows.Count.ToString() + " Invoices";
        }

        private void Copy_Click(object sender, RoutedEventArgs args)
        {
            MessageBoxResult R = AlertBox.MessageBoxEx("Copy Invoices on " + Date.Date.Value.ToString(Settings.Global.DateFormatString) + " ?\n(Current list shown below will get overwritten !)", Title, MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (R == MessageBoxResult.Yes)
            {
                // Not awaited. GetRowsAsync handles its own errors and disables the window through
                // StartWait while it runs.
                GetRowsAsync();
            }
        }

        private void Paste_Click(object sender, RoutedEventArgs args)
        {
            if (RecurGrid.HasRows())
            {
                DataRow CR = RecurGrid.GetCurrentDataRow();

                // Only rows marked "N" are pasted. Any other value, including "Y", gets the
                // warning instead.
                if ((string)CR["PASTE"] == "N")
                {
                    // The returned task is discarded, because PasteInvoiceAsync reports errors and
                    // closes or refocuses the window by itself.
                    _ = PasteInvoiceAsync(CR);
                }
                else
                {
                    AlertBox.MessageBoxEx("Selected document is already pasted !", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    PushFocus();
                }
            }
        }

        public async Task<bool> PasteInvoiceAsync(DataRow CR)
        {
            bool Result = false;
            StartWait();
            SqlConnection Connection = null;

            try
            {
                int Trans = (int)CR["ID"];
                int Account = (int)CR["ACCOUNT"];
                Connection = await ConnectionString.GetConnectionAsync();

                // A line's AMOUNT is carried only when AMDPOSTED is 'Y'; otherwise it comes
                // through as 0.
                SqlCommand Command = new SqlCommand("SELECT GOODS, BATCH, QUANTITY, APPLIEDRATE, IIF(AMDPOSTED = 'Y', AMOUNT, 0) AS AMOUNT, FREE, TAXINCLUDED, DPOSTED AS DISCOUNT FROM ONEX.INVTRANS WHERE TRANS = @TRANS", Connection);
                Command.Parameters.AddWithValue("@TRANS", Trans);
                DataTable Tab = await new SqlDataAdapter(Command).GetTable();
                ConnectionString.CloseConnection(Connection);

                // Puts the source document's account into G and selects it as the party, so the
                // imported items belong to that party.
                G.Account.ID = Account;
                G.SelectParty();
                // With Amount checked, each item carries its amount, discount and applied rate.
                // Otherwise, only goods, batch, quantity, free and tax-included are passed, and
                // the value fields are zero.
                GenBoxImport Ig = new GenBoxImport(G, Amount.IsChecked == true, false);

                foreach (DataRow iCR in Tab.Rows)
                {
                    if (Amount.IsChecked == true)
                    {
                        Ig.AddItem((int)iCR["GOODS"], (int)iCR["BATCH"], (decimal)iCR["QUANTITY"], (decimal)iCR["AMOUNT"], (string)iCR["FREE"], (string)iCR["TAXINCLUDED"], (decimal)iCR["DISCOUNT"], (decimal)iCR["APPLIEDRATE"], 0, "");
                    }
                    else
                    {
                        Ig.AddItem((int)iCR["GOODS"], (int)iCR["BATCH"], (decimal)iCR["QUANTITY"], 0, (string)iCR["FREE"], (string)iCR["TAXINCLUDED"], 0, 0, 0, "");
                    }
                }
                // Marked as pasted and saved only after the import succeeds; a failure leaves the
                // row unpasted so it can be retried.
                if (await Ig.ImportAsync(false, 0, false, false))
                {
                    CR["PASTE"] = "Y";
                    WriteTable();
                    Result = true;
                }
            }
            catch (Exception E)
            {
                Result = false;
                ExceptionMessage.ShowError(E, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // A successful paste closes the window. An error, or an import that returns false,
            // keeps it open with focus on the grid.
            if (Result)
            {
                Close();
            }
            else
            {
                PushFocus();
            }

            return Result;
        }
    }
}

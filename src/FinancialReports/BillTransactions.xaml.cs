/*
 * Shows, in a window, the transactions that make up a bill's allocation or an account's open bill
 * balances as of a report date. On load it copies header values from Params, creates the TX table,
 * fills it from the database, binds it to BillTransGrid, then totals ALLOCATION into the grid
 * footer. GetData takes one of two paths: a positive Params.ID loads that transaction plus the
 * payments linked to it through ONEX.BILL, otherwise it lists the account's TRANS rows flagged
 * BILL = 'Y' that still carry a positive PRIORPERIOD. The View button opens the document behind
 * the selected row.
 */
using System;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.FinancialReports
{
    public partial class BillTransactions : Window
    {
        /// <summary>
        /// Must be assigned by the caller before the window loads, because Window_Loaded and
        /// GetData read it without a null check.
        /// </summary>
        public ReportParams Params;
        /// <summary>
        /// Created by BuildTable, filled by GetData and bound to the grid in StartGrid, so all
        /// three share this one instance.
        /// </summary>
        public DataTable TX;

        public BillTransactions()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.AccountName.Text = Params.AccountName;
                this.Salesman.Text = Params.SalesmanName;
                this.Consultant.Text = Params.ConsultantName;
                this.Balance.OriginalAmount = Params.Balance;
                this.Report.OriginalDate = Params.Date;

                // The order matters: AddRow calls TX.NewRow, so BuildTable must run before
                // GetData, and StartGrid binds TX, so it runs after the rows exist.
                this.BuildTable();
                this.GetData();
                this.StartGrid();
                    
                // Sums ALLOCATION over every loaded row, e.g. 100.00 and 250.50 give a footer of
                // 350.50 in the global number format; with no rows the footer shows zero.
                decimal _Allocation = 0;
                foreach (DataRow row in this.TX.Rows)
                {
                    _Allocation += (decimal)row["ALLOCATION"];
                }
                // The footer is set after StartGrid has started the grid, and Reset follows it.
                this.BillTransGrid.GetColumn("ALLOCATION").Footer = _Allocation.ToString(Settings.Global.NumberFormat);
                this.BillTransGrid.Reset();
            }
            catch (Exception exception) { ExceptionMessage.ShowError(exception, this.Title); }
            // Runs even after an error, so the grid always gets focus back.
            this.PushFocus();
        }

        public void BuildTable()
        {
            this.TX = new DataTable();
            TX.Columns.Add(new DataColumn("ID", typeof(int)));
            TX.Columns.Add(new DataColumn("DATE", typeof(DateTime)));
            TX.Columns.Add(new DataColumn("NUMBER", typeof(string)));
            TX.Columns.Add(new DataColumn("DOCUMENT", typeof(int)));
            TX.Columns.Add(new DataColumn("DTYPE", typeof(string)));
            TX.Columns.Add(new DataColumn("NAME", typeof(string)));
            TX.Columns.Add(new DataColumn("AMOUNT", typeof(decimal)));
            TX.Columns.Add(new DataColumn("ALLOCATION", typeof(decimal)));
            TX.Columns.Add(new DataColumn("CUSTOMER", typeof(string)));
        }

        public void PushFocus()
        {
            this.BillTransGrid.Focus();
        }

        public void GetData()
        {
            // One connection and one command serve every query here; the finally block closes the
            // connection on both paths, including after a throw.
            SqlConnection connection = null;
            try
            {
                connection = ConnectionString.GetConnection();
                SqlCommand command = new SqlCommand("", connection);
                string _SQL;
                DataSet _DataSet;
                DataTable _DataTable;
                DataRow row, _ROW;
                // A positive ID selects the single-transaction path; zero or negative falls
                // through to the whole-account listing.
                if (Params.ID > 0)
                {
                    _SQL = "SELECT * FROM ONEX.TRANS WHERE ID = @ID;";
                    command.CommandText = _SQL;
                    command.Parameters.AddWithValue("@ID", this.Params.ID);
                    _DataSet = new DataSet();
                    new SqlDataAdapter(command).Fill(_DataSet, "T");
                    _DataTable = _DataSet.Tables["T"];
                    // Anything other than exactly one row throws, and the catch below reports it
                    // and calls Invalidate.
                    if (_DataTable.Rows.Count == 1)
                    {
                        row = _DataTable.Rows[0];
                        this.Date.OriginalDate = (DateTime)row["DATE"];
                        this.Number.Text = (string)row["NUMBER"];
                        this.PriorPeriod.OriginalAmount = (decimal)row["PRIORPERIOD"];
                        this.Amount.OriginalAmount = (decimal)row["AMOUNT"];
                        // Looks up the document name from the transaction's DOCUMENT number
                        // through Document.GetDocument.
                        this.Message.Text = "Document : " + Document.GetDocument((int)row["DOCUMENT"]).Name;
                        // Each ONEX.BILL row whose BILL is this transaction links one paying
                        // transaction through PAYMENT; B.AMOUNT is the part of that payment
                        // applied here and becomes ALLOCATION. Payments dated after the report
                        // date are left out.
                        _SQL = "SELECT T.ID, T.DATE, T.NUMBER, T.DOCUMENT, T.AMOUNT, B.AMOUNT AS ALLOCATION, ONEX.GETPEOPLE(T.PEOPLE) AS CUSTOMER FROM ONEX.BILL AS B INNER JOIN ONEX.TRANS AS T ON B.PAYMENT = T.ID WHERE B.BILL = @BILL AND T.DATE <= @DATE;";
                        command.CommandText = _SQL;
                        // The command still holds @ID from the first query; this query only adds
                        // @DATE and @BILL and does not reference @ID.
                        command.Parameters.AddWithValue("@DATE", this.Params.Date.GetJustDate());
                        command.Parameters.AddWithValue("@BILL", this.Params.ID);
                        _DataSet = new DataSet();
                        new SqlDataAdapter(command).Fill(_DataSet, "T");
                        _DataTable = _DataSet.Tables["T"];
                        foreach (DataRow Payment in _DataTable.Rows)
                        {
                            _ROW = this.AddRow(Payment);
                            // AddRow leaves ALLOCATION unset, so each caller fills it from its own
                            // source column before adding the row.
                            _ROW["ALLOCATION"] = (decimal)Payment["ALLOCATION"];
                            this.TX.Rows.Add(_ROW);
                        }
                    }
                    else { throw new DorlenoException("Selected transaction is not available now !"); }
                }
                else
                {
                    _SQL = "SELECT PRIORPERIOD FROM ONEX.ACCOUNT WHERE ID = @ID";
                    command.CommandText = _SQL;
                    command.Parameters.AddWithValue("@ID", this.Params.Account);
                    // ExecuteScalar returns null when no account row matches, which leaves
                    // PriorPeriod untouched.
                    object PRIORPERIOD = command.ExecuteScalar();
                    // Math.Abs shows the prior-period figure as a magnitude regardless of its
                    // stored sign.
                    if (PRIORPERIOD != null) { this.PriorPeriod.OriginalAmount = Math.Abs((decimal)PRIORPERIOD); }

                    // Only TYPE 'R' transactions of the listed document numbers, on or before the
                    // report date, with a positive remaining PRIORPERIOD, ordered by TRANSORT; the
                    // CUSTOMER column comes from ONEX.GETPEOPLE so AddRow can read it.
                    _SQL = "SELECT *, ONEX.GETPEOPLE(PEOPLE) AS CUSTOMER FROM ONEX.TRANS WHERE TYPE = 'R' AND ACCOUNT = @ACCOUNT AND DATE <= @DATE AND BILL = 'Y' AND DOCUMENT IN (1, 9, 2, 5) AND PRIORPERIOD > 0 ORDER BY TRANSORT;";
                    command.CommandText = _SQL;
                    command.Parameters.AddWithValue("@DATE", this.Params.Date.GetJustDate());
                    command.Parameters.AddWithValue("@ACCOUNT", this.Params.Account);
                    _DataSet = new DataSet();
                    new SqlDataAdapter(command).Fill(_DataSet, "T");
                    foreach (DataRow _SOURCE in _DataSet.Tables["T"].Rows)
                    {
                        _ROW = this.AddRow(_SOURCE);
                        // On this path the allocation shown is the transaction's remaining
                        // PRIORPERIOD, not an amount from ONEX.BILL.
                        _ROW["ALLOCATION"] = (decimal)_SOURCE["PRIORPERIOD"];
                        this.TX.Rows.Add(_ROW);
                    }
                }
            }
            catch (Exception exception) { this.Invalidate(); ExceptionMessage.ShowError(exception, this.Title); }
            finally { ConnectionString.CloseConnection(connection); }
        }

        /// <summary>
        /// Copies the columns both queries return into a new, still-detached TX row and derives
        /// DTYPE and NAME from the document number; the caller sets ALLOCATION and adds the row.
        /// </summary>
        public DataRow AddRow(DataRow S)
        {
            DataRow TR = this.TX.NewRow();
            TR["ID"] = S["ID"];
            TR["DATE"] = S["DATE"];
            TR["NUMBER"] = S["NUMBER"];
            int _Document = (int)S["DOCUMENT"];
            TR["DOCUMENT"] = _Document;
            TR["DTYPE"] = Document.GetDocument(_Document).DType;
            TR["NAME"] = Document.GetDocument(_Document).Name;
            TR["AMOUNT"] = (decimal)S["AMOUNT"];
            TR["CUSTOMER"] = (string)S["CUSTOMER"];
            return TR;
        }

        /// <summary>
        /// Defines seven grid columns whose FieldName values must match the column names made in
        /// BuildTable, then binds TX through BrowseTable and calls Start once every column is
        /// added.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn _Column;

            _Column = new DGridColumn(DGridColumnType.TextBox, this.BillTransGrid);
            _Column.DataType = DGridDataType.DateTime;
            _Column.Header = "Date";
            _Column.Footer = "";
            _Column.FieldName = "DATE";
            _Column.FormatString = Settings.Global.DateFormatString;
            this.BillTransGrid.Columns.Add(_Column); 

            _Column = new DGridColumn(DGridColumnType.TextBox, this.BillTransGrid);
            _Column.DataType = DGridDataType.String;
            _Column.Header = "Type";
            _Column.ToolTip = "Document Type";
            _Column.Footer = "";
            _Column.FieldName = "DTYPE";
            this.BillTransGrid.Columns.Add(_Column);

            _Column = new DGridColumn(DGridColumnType.TextBox, this.BillTransGrid);
            _Column.DataType = DGridDataType.String;
            _Column.Header = "Number";
            _Column.Footer = "";
            _Column.FieldName = "NUMBER";
            this.BillTransGrid.Columns.Add(_Column);  

            _Column = new DGridColumn(DGridColumnType.TextBox, this.BillTransGrid);
            _Column.DataType = DGridDataType.String;
            _Column.Header = "Document";
            _Column.Footer = "";
            _Column.FieldName = "NAME";
            // Document is the only column that sets FillGrid.
            _Column.FillGrid = true;
            this.BillTransGrid.Columns.Add(_Column);  

            _Column = new DGridColumn(DGridColumnType.TextBox, this.BillTransGrid);
            _Column.DataType = DGridDataType.Decimal;
            _Column.Header = "Amount";
            _Column.Footer = "";
            _Column.FieldName = "AMOUNT";
            _Column.FormatString = Settings.Global.NumberFormat;
            // The Amount and Allocation columns both use Utility.CoerceDecimal and right alignment
            // for their decimal values.
            _Column.CoerceDecimal = Utility.CoerceDecimal;
            _Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.BillTransGrid.Columns.Add(_Column); 

            _Column = new DGridColumn(DGridColumnType.TextBox, this.BillTransGrid);
            _Column.DataType = DGridDataType.Decimal;
            _Column.Header = "Allocation";
            _Column.Footer = "";
            _Column.FieldName = "ALLOCATION";
            _Column.FormatString = Settings.Global.NumberFormat;
            _Column.CoerceDecimal = Utility.CoerceDecimal;
            _Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.BillTransGrid.Columns.Add(_Column); 

            _Column = new DGridColumn(DGridColumnType.TextBox, this.BillTransGrid);
            _Column.DataType = DGridDataType.String;
            _Column.Header = "Customer";
            _Column.ToolTip = "Customer or Vendor";
            _Column.Footer = "";
            _Column.FieldName = "CUSTOMER";
            this.BillTransGrid.Columns.Add(_Column);

            this.BillTransGrid.BrowseData = new BrowseTable(this.BillTransGrid, this.TX);
            this.BillTransGrid.Start();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens the document of the selected row; rows whose ID or DOCUMENT is not positive, or a
        /// missing current row, do nothing.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (this.BillTransGrid.HasRows())
            {
                try
                {
                    int _ID = 0, _Document = 0;
                    DataRow row = this.BillTransGrid.GetCurrentDataRow();
                    if (row != null)
                    {
                        _ID = (int)row["ID"];
                        _Document = (int)row["DOCUMENT"];
                        if(_ID > 0 && _Document > 0)
                        {
                            // The document type comes from the row's DOCUMENT number, and
                            // ViewDocument is given this window along with the row's ID.
                            DocumentView.ViewDocument(Document.GetDocument(_Document), DocumentClass.Regular, _ID, this, true);
                        }
                    }
                }
                catch (Exception exception) { ExceptionMessage.ShowError(exception, this.Title); }
            }
            // Focus returns to the grid whether or not a document was opened.
            this.PushFocus();
        }
    }
}

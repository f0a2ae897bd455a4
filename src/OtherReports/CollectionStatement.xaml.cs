/*
 * Builds a collection statement of receipts for the current location over a chosen period and
 * shows it in a grid with a total of the balance column. On load an in-memory DataTable is built
 * and bound to the grid. Refresh runs GetTransAsync, which queries the database with optional
 * account, salesman, route, consultant and bill filters. BuildReport then copies the wanted rows
 * into that same table and sets the footer total. The Cash and Bill check boxes exclude each other
 * and change both the query and which rows and amounts BuildReport keeps, and View opens the
 * receipt behind the current row.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Dorleno.OtherReports
{
    public partial class CollectionStatement : Window
    {
        /// <summary>
        /// The grid, GetTransAsync and BuildReport all share this one table. It is created once on
        /// load and afterwards only cleared and refilled, so the grid's BrowseTable keeps pointing
        /// at the same object.
        /// </summary>
        private DataTable T;

        public CollectionStatement()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                BuildTable();
                StartGrid();
            }
            catch (Exception ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }
        
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        public void PushFocus() { CollectGrid.Focus(); }
        
        /// <summary>
        /// Disabling the whole window stops the user from starting another refresh or changing
        /// filters while a query runs. Every StartWait needs a matching StopWait, which
        /// GetTransAsync ensures in its finally block.
        /// </summary>
        private void StartWait()
        {
            IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
        }

        private void StopWait()
        {
            IsEnabled = true;
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// These column names must match the field names in StartGrid and the keys BuildReport
        /// writes. SNO is numbered locally, and ID is kept for View even though the grid has no
        /// column for it.
        /// </summary>
        private void BuildTable()
        {
            T = new DataTable();
            DataColumn C = new DataColumn("SNO", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("ID", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("DATE", typeof(DateTime));
            T.Columns.Add(C);

            C = new DataColumn("NUMBER", typeof(string));
            T.Columns.Add(C);
            
            C = new DataColumn("NAME", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("INVAMOUNT", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("AMOUNT", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("DUEDATE", typeof(DateTime));
            T.Columns.Add(C);

            C = new DataColumn("ADDRESS", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("PHONE", typeof(string));
            T.Columns.Add(C);
        }

        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, CollectGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "No.";
            C.ToolTip = "Serial Number";
            C.FieldName = "SNO";
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            CollectGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CollectGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "Date";
            C.Footer = "";
            C.FieldName = "DATE";
            C.FormatString = Settings.Global.DateFormatString;
            CollectGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CollectGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Number";
            C.Footer = "";
            C.FieldName = "NUMBER";
            CollectGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CollectGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Particulars";
            // The total label sits in this column's footer, while BuildReport writes the sum into
            // the AMOUNT footer.
            C.Footer = "T O T A L";
            C.FieldName = "NAME";
            CollectGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CollectGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.ToolTip = "Invoice Amount";
            C.Footer = "";
            C.FieldName = "INVAMOUNT";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            CollectGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CollectGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Balance";
            C.Footer = "";
            C.FieldName = "AMOUNT";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            CollectGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CollectGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "Due on";
            C.Footer = "";
            C.FieldName = "DUEDATE";
            C.FormatString = Settings.Global.DateFormatString;
            CollectGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CollectGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Address";
            C.Footer = "";
            C.FieldName = "ADDRESS";
            C.FillGrid = true;
            CollectGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CollectGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Mobile";
            C.Footer = "";
            C.FieldName = "PHONE";
            CollectGrid.Columns.Add(C);

            CollectGrid.BrowseData = new BrowseTable(CollectGrid, T);
            CollectGrid.Start();
        }
        
        public async Task<bool> GetTransAsync()
        {
            bool Success = false;
            DateTime StartDate, EndDate;
            StartWait();
            // The table is cleared before the query, so a failed refresh leaves the grid empty
            // instead of showing the previous result.
            T.Rows.Clear();
            DataTable TEMP = null;
            SqlConnection Connection = null;
            try
            {
                StartDate = From.Date!.Value.GetJustDate();
                EndDate = To.Date!.Value.GetJustDate();
                // The period must run forwards and lie within the StartAllDate to EndAllDate
                // range. For example, a From date after the To date throws here, and the error is
                // shown before any connection is opened.
                if (StartDate > EndDate || StartDate < Settings.StartAllDate || EndDate > Settings.EndAllDate)
                    throw new DorlenoException("Invalid period !");

                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand("", Connection);
                // A timeout of zero lets the command run with no time limit.
                Command.CommandTimeout = 0;
                // The query always selects both the raw AMOUNT and BILLBALANCE, the balance as at
                // the end of the overall period given by @DATE. This lets BuildReport choose
                // between them without a second query.
                string Text = "SELECT T.ID, T.DATE, T.NUMBER, A.NAME AS NAME, T.AMOUNT, ONEX.GETDOCAMOUNT(T.ID) AS INVAMOUNT, ONEX.BILLDATEBALANCE (T.ID, @DATE) AS BILLBALANCE, " +
                              "DATEADD(DAY, T.CREDITPERIOD, T.DATE) AS DUEDATE, LTRIM(RTRIM(TI.ADDRESSA)) + ' ' + LTRIM(RTRIM(TI.ADDRESSB)) AS ADDRESS, TI.PHONE " +
                              "FROM ONEX.TRANS AS T INNER JOIN ONEX.TRANSINFO AS TI ON TI.TRANS = T.ID INNER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID INNER JOIN ONEX.ACCOUNTINFO AS AI ON AI.ACCOUNT = A.ID " +
                              "WHERE T.TYPE = 'R' AND T.DOCUMENT = 7 AND A.CASH = 'N' AND T.LOCATION = @LOCATION" +
                              " AND T.DATE >= @FROM AND T.DATE <= @TO";
                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);

                // Each filter is added only for a positive ID, so an empty selection box means all
                // values. The clause and its parameter are added together, which keeps the query
                // text and the parameter list in step.
                if (Account.ID > 0)
                {
                    Text += " AND T.ACCOUNT = @ACCOUNT";
                    Command.Parameters.AddWithValue("@ACCOUNT", Account.ID);
                }
                if (Salesman.ID > 0)
                {
                    Text += " AND T.SALESMAN = @SALESMAN";
                    Command.Parameters.AddWithValue("@SALESMAN", Salesman.ID);
                }
                if (Route.ID > 0)
                {
                    Text += " AND T.ROUTE = @ROUTE";
                    Command.Parameters.AddWithValue("@ROUTE", Route.ID);
                }
                if (Consultant.ID > 0)
                {
                    Text += " AND T.CONSULTANT = @CONSULTANT";
                    Command.Parameters.AddWithValue("@CONSULTANT", Consultant.ID);
                }
                // With Bill checked, only bill-wise receipts that still have a positive balance at
                // @DATE are returned. @DATE is added below on every run because the select list
                // uses it too.
                if (Bill.IsChecked!.Value) Text += " AND T.BILL = 'Y' AND AI.BILLWISE = 'Y' AND ONEX.BILLDATEBALANCE(T.ID, @DATE) > 0";
                Text += " ORDER BY T.TRANSORT;";
                Command.CommandText = Text;
                Command.Parameters.AddWithValue("@FROM", StartDate);
                Command.Parameters.AddWithValue("@TO", EndDate);
                Command.Parameters.AddWithValue("@DATE", Settings.EndAllDate!.Value.GetJustDate());
                TEMP = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                Success = true;
            }
            catch (Exception ex)
            {
                Success = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // The grid is reset even after a failure, so it shows the now empty table.
            if (Success) BuildReport(TEMP);
            else CollectGrid.SetFooter("AMOUNT", "");
            CollectGrid.Reset();
            PushFocus();
            return Success;
        }

        /// <summary>
        /// Copies the query rows into T, numbering only the rows it keeps so SNO has no gaps, and
        /// sums the shown amount into the AMOUNT footer. For example, with Cash unchecked and raw
        /// amounts 500, 0 and 250, the zero row is skipped, the other two get SNO 1 and 2, and the
        /// footer shows 750. With Bill checked the balance column takes BILLBALANCE instead, so the
        /// total is of remaining balances.
        /// </summary>
        private void BuildReport(DataTable TEMP)
        {
            decimal TotalAmount = 0;
            try
            {
                int SNO = 0;
                foreach (DataRow R in TEMP.Rows)
                {
                    bool Add = true;
                    decimal Amount = (decimal)R["AMOUNT"];

                    if (!Cash.IsChecked!.Value && Amount == 0) Add = false;

                    if (Add)
                    {
                        DataRow D = T.NewRow();
                        D["SNO"] = ++SNO;
                        D["ID"] = R["ID"];
                        D["DATE"] = R["DATE"];
                        D["NUMBER"] = R["NUMBER"];
                        D["NAME"] = R["NAME"];
                        D["INVAMOUNT"] = R["INVAMOUNT"];
                        if (Bill.IsChecked!.Value)
                            D["AMOUNT"] = R["BILLBALANCE"];
                        else
                            D["AMOUNT"] = R["AMOUNT"];
                        D["DUEDATE"] = R["DUEDATE"];
                        D["ADDRESS"] = R["ADDRESS"];
                        D["PHONE"] = R["PHONE"];
                        T.Rows.Add(D);
                        // The total is read from the stored cell, so it always matches the column
                        // the grid shows.
                        TotalAmount = TotalAmount + (decimal)D["AMOUNT"];
                    }
                }
                // If any row fails to convert, the error is shown, the rows already added stay in
                // the table and this footer is not updated.
                CollectGrid.SetFooter("AMOUNT", TotalAmount.ToString(Settings.Global.NumberFormat));
            }
            catch (Exception ex) { ExceptionMessage.ShowError(ex, Title); }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The task is not awaited; GetTransAsync shows its own errors and restores the window
            // itself.
            GetTransAsync();
        }
        
        /// <summary>
        /// This runs on every click, so ticking or unticking Cash always clears Bill.
        /// </summary>
        private void Cash_Check(object sender, RoutedEventArgs e)
        {
            Bill.IsChecked = false;
        }
        
        /// <summary>
        /// This runs only when Bill becomes checked, so unticking Bill leaves Cash as it is. Either
        /// choice takes effect on the next Refresh.
        /// </summary>
        private void Bill_Check(object sender, RoutedEventArgs e)
        {
            Cash.IsChecked = false;
        }
        
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (CollectGrid.HasRows())
            {
                try
                {
                    int ID = 0;
                    DataRow R = CollectGrid.GetCurrentDataRow();
                    if (R != null)
                    {
                        // The ID comes from the bound data row, not from a grid column, and the
                        // document number 7 matches the T.DOCUMENT filter in the query.
                        ID = (int)R["ID"];
                        if (ID > 0) DocumentView.ViewDocument(Document.GetDocument(7), DocumentClass.Regular, ID, this, true);
                    }
                }
                catch (Exception ex) { ExceptionMessage.ShowError(ex, Title); }
            }
            PushFocus();
        }
    }
}

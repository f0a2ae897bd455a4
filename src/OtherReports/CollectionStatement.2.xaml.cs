/*
 * Lists transactions with TYPE 'R' and DOCUMENT 7 for the current location and a chosen period as
 * a collection statement, with a Balance total and a way to open each one. On load, BuildTable
 * creates the in-memory table and StartGrid binds the grid to it; nothing is read until Refresh
 * runs GetTransAsync. GetTransAsync checks the period, builds a parameterised query from the
 * filter controls, and loads the result. It then passes the result to BuildReport, which fills the
 * table and the Balance footer. The Cash and Bill check boxes clear each other and change both the
 * query and how rows are copied.
 */
using System;
using System.Windows;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows.Controls;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Windows.Media.Media3D;
using ZXing;

namespace Dorleno.OtherReports
{
    public partial class CollectionStatement : Window
    {
        /// <summary>
        /// Holds the rows the grid shows. Its column names match the grid FieldNames and the copy
        /// in BuildReport, and ID is kept only so View can open the current row.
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
                // BuildTable must run first, because StartGrid wraps T in its BrowseTable.
                BuildTable();
                StartGrid();
                
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            CollectGrid.Focus();
        }

        /// <summary>
        /// Disabling the whole window keeps the filters and buttons out of use while the query
        /// runs. StopWait, called in GetTransAsync's finally block, undoes this whether the query
        /// succeeds or fails.
        /// </summary>
        private void StartWait()
        {
            this.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
        }

        private void StopWait()
        {
            this.IsEnabled = true;
            Wait.StopWait();
            Message.Visibility = Visibility.Collapsed;
        }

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
            // The total label sits in the Particulars footer. Only the AMOUNT (Balance) footer
            // gets a figure, set by BuildReport.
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
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            CollectGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CollectGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Balance";
            C.Footer = "";
            C.FieldName = "AMOUNT";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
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

        /// <summary>
        /// Returns true when the query ran. T is cleared before the try block, so a rejected period
        /// or a failed query leaves an empty grid and an empty Balance footer.
        /// </summary>
        public async Task<bool> GetTransAsync()
        {
            bool Success = false;
            DateTime StartDate, EndDate;
            StartWait();
            T.Rows.Clear();
            DataTable TEMP = null;
            SqlConnection Connection = null;
            try
            {
                StartDate = From.Date.Value.GetJustDate();
                EndDate = To.Date.Value.GetJustDate();
                // Compares date parts only. If From is after To, or either date is outside
                // Settings.StartAllDate to EndAllDate, "Invalid period !" is raised before any
                // connection opens.
                if (StartDate > EndDate || StartDate < Settings.StartAllDate || EndDate > Settings.EndAllDate)
                    throw new DorlenoException("Invalid period !");

                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand("", Connection);
                // A timeout of 0 lets the command run with no time limit.
                Command.CommandTimeout = 0;
                // The fixed part keeps non-cash accounts at the current location within the
                // period. The server computes the invoice amount, the bill balance and the due
                // date, which is DATE plus CREDITPERIOD days.
                string SQL = @"SELECT T.ID, T.DATE, T.NUMBER, A.NAME AS NAME, T.AMOUNT, ONEX.GETDOCAMOUNT(T.ID) AS INVAMOUNT, 
                                ONEX.BILLDATEBALANCE (T.ID, @DATE) AS BILLBALANCE, DATEADD(DAY, T.CREDITPERIOD, T.DATE) AS DUEDATE, 
                                LTRIM(RTRIM(TI.ADDRESSA)) + ' ' + LTRIM(RTRIM(TI.ADDRESSB)) AS ADDRESS, TI.PHONE
                                FROM ONEX.TRANS AS T 
                                INNER JOIN ONEX.TRANSINFO AS TI ON TI.TRANS = T.ID 
                                INNER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID
                                INNER JOIN ONEX.ACCOUNTINFO AS AI ON AI.ACCOUNT = A.ID 
                                WHERE T.TYPE = 'R' AND T.DOCUMENT = 7" +
                                @" AND A.CASH = 'N' AND T.LOCATION = @LOCATION" +
                                @" AND T.DATE >= @FROM AND T.DATE <= @TO";
                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);

                // Each optional filter is appended only when its selector holds an ID above zero,
                // and its value is bound as a parameter rather than written into the SQL text.
                if (Account.ID > 0)
                {
                    SQL += @" AND T.ACCOUNT = @ACCOUNT";
                    Command.Parameters.AddWithValue("@ACCOUNT", Account.ID);
                }

                if (Salesman.ID > 0)
                {
                    SQL += @" AND T.SALESMAN = @SALESMAN";
                    Command.Parameters.AddWithValue("@SALESMAN", Salesman.ID);
                }

                if (Route.ID > 0)
                {
                    SQL += @" AND T.ROUTE = @ROUTE";
                    Command.Parameters.AddWithValue("@ROUTE", Route.ID);
                }

                if (Consultant.ID > 0)
                {
                    SQL += @" AND T.CONSULTANT = @CONSULTANT";
                    Command.Parameters.AddWithValue("@CONSULTANT", Consultant.ID);
                }

                if (Bill.IsChecked.Value)
                {
                    // Bill mode keeps only bill-wise transactions whose balance at @DATE is above
                    // zero.
                    SQL += @" AND T.BILL = 'Y' AND AI.BILLWISE = 'Y' AND ONEX.BILLDATEBALANCE(T.ID, @DATE) > 0";
                }
                
                SQL += @" ORDER BY T.TRANSORT;";

                Command.CommandText = SQL;
                // Parameters are bound by name, so adding them after the text is complete works.
                // @DATE is needed on every run because BILLBALANCE is always selected.
                Command.Parameters.AddWithValue("@FROM", StartDate);
                Command.Parameters.AddWithValue("@TO", EndDate);
                // Balances are taken as at Settings.EndAllDate, not at the To date.
                Command.Parameters.AddWithValue("@DATE", Settings.EndAllDate.Value.GetJustDate());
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
                // Runs before BuildReport, so the connection is closed and the window re-enabled
                // before the table is filled.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            if (Success)
            {
                BuildReport(TEMP);
            }
            else CollectGrid.SetFooter("AMOUNT", "");
            // Reset runs after either outcome, so the grid redraws from the current contents of T.
            CollectGrid.Reset();
            PushFocus();
            return Success;
        }

        private void BuildReport(DataTable TEMP)
        {
            decimal TAmount = 0;
            try
            {
                int SNO = 0;
                foreach (DataRow R in TEMP.Rows)
                {
                    bool ADD = true;
                    // With Cash unchecked, rows whose transaction AMOUNT is zero are dropped, even
                    // in Bill mode. For example, amounts 100, 0 and 40 give two rows numbered 1
                    // and 2 with a footer of 140. With Cash checked all three stay, and SNO runs
                    // from 1 to 3.
                    decimal Amount = (decimal)R["AMOUNT"];
                    if (!Cash.IsChecked.Value && Amount == decimal.Zero)
                    {
                        ADD = false;
                    }

                    if (ADD)
                    {
                        DataRow L = T.NewRow();
                        // SNO counts only the rows kept, so the numbering has no gaps.
                        L["SNO"] = ++SNO;
                        L["ID"] = R["ID"];
                        L["DATE"] = R["DATE"];
                        L["NUMBER"] = R["NUMBER"];
                        L["NAME"] = R["NAME"];
                        L["INVAMOUNT"] = R["INVAMOUNT"];
                        if (Bill.IsChecked.Value)
                        {
                            // In Bill mode the Balance column shows the bill's remaining balance;
                            // otherwise it shows the transaction's own AMOUNT. The footer sums
                            // whichever value was shown.
                            L["AMOUNT"] = R["BILLBALANCE"];
                        }
                        else
                        {
                            L["AMOUNT"] = R["AMOUNT"];
                        }

                        L["DUEDATE"] = R["DUEDATE"];
                        L["ADDRESS"] = R["ADDRESS"];
                        L["PHONE"] = R["PHONE"];
                        T.Rows.Add(L);
                        TAmount += (decimal)L["AMOUNT"];
                    }
                }
                // If a row throws during the copy, this line is skipped. The rows added so far
                // stay in T and the footer keeps its previous text.
                CollectGrid.SetFooter("AMOUNT", TAmount.ToString(Settings.Global.NumberFormat));
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Not awaited. GetTransAsync catches and shows its own query errors, and the window
            // stays disabled until it finishes.
            GetTransAsync();
        }

        private void Cash_Check(object sender, RoutedEventArgs e)
        {
            // Checking Cash clears Bill, and Bill_Check does the reverse, so the two modes never
            // stay on together. Both may be off.
            Bill.IsChecked = false;
        }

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
                    // The ID comes from the unshown table column. If there is no current row or
                    // the ID is zero, nothing opens.
                    DataRow DR = CollectGrid.GetCurrentDataRow();
                    if (DR != null)
                    {
                        ID = (int)DR["ID"];
                    }

                    if (ID > 0)
                    {
                        // Opens the row as document 7, the same DOCUMENT value the query filters
                        // on.
                        DocumentView.ViewDocument(Document.GetDocument(7), DocumentClass.Regular, ID, this, true);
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

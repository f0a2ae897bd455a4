/*
 * Shows one project's costs for a chosen period in three grids: expense accounts, goods, and the
 * linked party's transactions. On load, Window_Loaded builds the local tables P, M and T, binds
 * them to the grids, then GetDataAsync recreates a per-report table on the server and reads the
 * project's name, description and party. Refresh runs BuildReportAsync, which fills session temp
 * tables through a stored procedure, copies their rows into P and M, sums the totals, loads the
 * party's rows into T, and saves the project's transaction ids into the per-report table. The
 * Transactions buttons query that saved table, so they show the rows from the last successful
 * refresh. Every database call runs between StartWait and StopWait, which disable and re-enable
 * the whole window.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using Dorleno.OtherReports;

namespace Dorleno.Miscellaneous
{
    public partial class ProjectReport : Window
    {
        /// <summary>
        /// Name of a permanent table that outlives any one connection, unlike the # temp tables.
        /// BuildReportAsync fills it and TransAsync joins against it.
        /// </summary>
        public string ProjectTrans = Utility.GetReportTableName("A");
        /// <summary>
        /// Date-only bounds of the last requested period. They are set before the period is
        /// validated, so they can hold a rejected range.
        /// </summary>
        private DateTime StartDate, EndDate;

        /// <summary>
        /// Must be set by the caller before the window loads, because Params.ID is read on load, on
        /// refresh and by Properties.
        /// </summary>
        public ReportParams Params;
        /// <summary>
        /// P holds expense accounts and M holds goods, both with ID, NAME, DEBIT and CREDIT. T
        /// holds the party's transactions. The grids stay bound to these same objects, so refreshes
        /// clear and refill their rows rather than replacing the tables.
        /// </summary>
        private DataTable P, M, T;
        /// <summary>
        /// Party id taken from the project's PEOPLE column. A value of zero or less skips the party
        /// query entirely.
        /// </summary>
        private int Subaccount;
        private bool Started;
        public ProjectReport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        /// <summary>
        /// Order matters: StartGrids binds the grids to P, M and T, so BuildTables must run first.
        /// GetDataAsync is not awaited, so this catch only sees exceptions raised before its first
        /// await; later errors are reported inside GetDataAsync.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                BuildTables();
                StartGrids();
                GetDataAsync();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
        }
        public void PushFocus() => ProjectCostGrid.Focus();
        /// <summary>
        /// Disabling the window blocks further clicks while a query runs. Every caller pairs this
        /// with StopWait in a finally block, so the window is re-enabled even after an error.
        /// </summary>
        public void StartWait(string Msg = "Processing. Please wait . . .")
        {
            Message.Text = Msg;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            Cursor = Cursors.Wait;
            IsEnabled = false;
        }
        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        private void Exit_Click(object sender, RoutedEventArgs e) => ConfirmClosing();
        /// <summary>
        /// Only a Yes answer closes the window. Any other answer returns focus to the expense grid.
        /// </summary>
        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Warning, false) == MessageBoxResult.Yes)
            {
                Close();
            }
            else
            {
                PushFocus();
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e) => ConfirmClosing();

        /// <summary>
        /// DDL for the per-report table, which has a single TRANS column. GetDataAsync drops any
        /// existing copy first, so this CREATE does not collide with an old table.
        /// </summary>
        public string ProjectTransTable() => "CREATE TABLE ONEX." + ProjectTrans + " (TRANS INT DEFAULT 0)";

        private string SubaccountName = "";
        /// <summary>
        /// Readable period text, built by BuildReportAsync and shown in the drill-down dialog. It
        /// stays empty until the first refresh.
        /// </summary>
        private string Period = "";

        #region Start
        /// <summary>
        /// Column names match the grid FieldNames and the column names selected by the queries
        /// whose results are copied in. T's DATE, DTYPE and NUMBER feed the party grid. M =
        /// P.Clone() copies only the schema, so both start empty with identical columns.
        /// </summary>
        public void BuildTables()
        {
            P = new DataTable();
            DataColumn Id = new DataColumn("ID", typeof(int));
            P.Columns.Add(Id);
            DataColumn Name = new DataColumn("NAME", typeof(string));
            P.Columns.Add(Name);
            DataColumn Debit = new DataColumn("DEBIT", typeof(decimal));
            P.Columns.Add(Debit);
            DataColumn Credit = new DataColumn("CREDIT", typeof(decimal));
            P.Columns.Add(Credit);
            M = P.Clone();
            T = new DataTable();
            DataColumn Trans = new DataColumn("TRANS", typeof(int));
            T.Columns.Add(Trans);
            DataColumn Document = new DataColumn("DOCUMENT", typeof(int));
            T.Columns.Add(Document);
            DataColumn Date = new DataColumn("DATE", typeof(DateTime));
            T.Columns.Add(Date);
            DataColumn DType = new DataColumn("DTYPE", typeof(string));
            T.Columns.Add(DType);
            DataColumn Number = new DataColumn("NUMBER", typeof(string));
            T.Columns.Add(Number);
            DataColumn AName = new DataColumn("NAME", typeof(string));
            T.Columns.Add(AName);
            DataColumn TDebit = new DataColumn("DEBIT", typeof(decimal));
            T.Columns.Add(TDebit);
            DataColumn TCredit = new DataColumn("CREDIT", typeof(decimal));
            T.Columns.Add(TCredit);
        }
        /// <summary>
        /// Each column's FieldName must name a column of the table bound just after it. The DEBIT
        /// and CREDIT footers start blank; BuildReportAsync later finds these columns by FieldName
        /// through GetColumn and writes the totals into them. Start is called only after all of a
        /// grid's columns have been added.
        /// </summary>
        public void StartGrids()
        {
            DGridColumn c0 = new DGridColumn(DGridColumnType.TextBox, ProjectCostGrid);
            c0.DataType = DGridDataType.String;
            c0.Header = "Particulars";
            c0.Footer = "T O T A L";
            c0.FieldName = "NAME";
            c0.FillGrid = true;
            ProjectCostGrid.Columns.Add(c0);

            DGridColumn c1 = new DGridColumn(DGridColumnType.TextBox, ProjectCostGrid);
            c1.DataType = DGridDataType.Decimal;
            c1.Header = "Expenses";
            c1.ToolTip = "";
            c1.Footer = "";
            c1.FieldName = "DEBIT";
            c1.FormatString = Settings.Global.NumberFormat;
            c1.CoerceDecimal = Utility.CoerceDecimal;
            c1.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProjectCostGrid.Columns.Add(c1);

            DGridColumn c2 = new DGridColumn(DGridColumnType.TextBox, ProjectCostGrid);
            c2.DataType = DGridDataType.Decimal;
            c2.Header = "Returns";
            c2.Footer = "";
            c2.FieldName = "CREDIT";
            c2.FormatString = Settings.Global.NumberFormat;
            c2.CoerceDecimal = Utility.CoerceDecimal;
            c2.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProjectCostGrid.Columns.Add(c2);

            ProjectCostGrid.BrowseData = new BrowseTable(ProjectCostGrid, P);
            ProjectCostGrid.Start();

            DGridColumn s0 = new DGridColumn(DGridColumnType.TextBox, ProjectGSGrid);
            s0.DataType = DGridDataType.String;
            s0.Header = "Particulars";
            s0.Footer = "T O T A L";
            s0.FieldName = "NAME";
            s0.FillGrid = true;
            ProjectGSGrid.Columns.Add(s0);

            DGridColumn s1 = new DGridColumn(DGridColumnType.TextBox, ProjectGSGrid);
            s1.DataType = DGridDataType.Decimal;
            s1.Header = "Consumed";
            s1.ToolTip = "";
            s1.Footer = "";
            s1.FieldName = "DEBIT";
            s1.FormatString = Settings.Global.NumberFormat;
            s1.CoerceDecimal = Utility.CoerceDecimal;
            s1.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProjectGSGrid.Columns.Add(s1);

            DGridColumn s2 = new DGridColumn(DGridColumnType.TextBox, ProjectGSGrid);
            s2.DataType = DGridDataType.Decimal;
            s2.Header = "Returned";
            s2.Footer = "";
            s2.FieldName = "CREDIT";
            s2.FormatString = Settings.Global.NumberFormat;
            s2.CoerceDecimal = Utility.CoerceDecimal;
            s2.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProjectGSGrid.Columns.Add(s2);

            ProjectGSGrid.BrowseData = new BrowseTable(ProjectGSGrid, M);
            ProjectGSGrid.Start();

            DGridColumn g0 = new DGridColumn(DGridColumnType.TextBox, ProjectTGrid);
            g0.DataType = DGridDataType.DateTime;
            g0.Header = "Date";
            g0.Footer = "";
            g0.FieldName = "DATE";
            g0.FormatString = Settings.Global.DateFormatString;
            ProjectTGrid.Columns.Add(g0);

            DGridColumn g1 = new DGridColumn(DGridColumnType.TextBox, ProjectTGrid);
            g1.DataType = DGridDataType.String;
            g1.Header = "Type";
            g1.ToolTip = "Document Type";
            g1.Footer = "";
            g1.FieldName = "DTYPE";
            ProjectTGrid.Columns.Add(g1);

            DGridColumn g2 = new DGridColumn(DGridColumnType.TextBox, ProjectTGrid);
            g2.DataType = DGridDataType.String;
            g2.Header = "Number";
            g2.Footer = "";
            g2.FieldName = "NUMBER";
            ProjectTGrid.Columns.Add(g2);

            DGridColumn g3 = new DGridColumn(DGridColumnType.TextBox, ProjectTGrid);
            g3.DataType = DGridDataType.String;
            g3.Header = "Document";
            g3.Footer = "";
            g3.FieldName = "NAME";
            g3.FillGrid = true;
            ProjectTGrid.Columns.Add(g3);

            DGridColumn g4 = new DGridColumn(DGridColumnType.TextBox, ProjectTGrid);
            g4.DataType = DGridDataType.Decimal;
            g4.Header = "Debit";
            g4.Footer = "";
            g4.FieldName = "DEBIT";
            g4.FormatString = Settings.Global.NumberFormat;
            g4.CoerceDecimal = Utility.CoerceDecimal;
            g4.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProjectTGrid.Columns.Add(g4);

            DGridColumn g5 = new DGridColumn(DGridColumnType.TextBox, ProjectTGrid);
            g5.DataType = DGridDataType.Decimal;
            g5.Header = "Credit";
            g5.Footer = "";
            g5.FieldName = "CREDIT";
            g5.FormatString = Settings.Global.NumberFormat;
            g5.CoerceDecimal = Utility.CoerceDecimal;
            g5.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProjectTGrid.Columns.Add(g5);

            ProjectTGrid.BrowseData = new BrowseTable(ProjectTGrid, T);
            ProjectTGrid.Start();
        }
        /// <summary>
        /// Returns true only when exactly one project row is read. On any failure it shows the
        /// error and returns false, leaving the header fields unchanged.
        /// </summary>
        public async Task<bool> GetDataAsync()
        {
            bool Result = false;
            StartWait();
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                // Dropping the table only if it exists lets the CREATE below succeed every time
                // the window opens. It also means any transaction ids saved earlier under the same
                // name are discarded.
                string Sql = "IF OBJECT_ID('ONEX." + ProjectTrans + "','U') IS NOT NULL DROP TABLE ONEX." + ProjectTrans + "; ";
                SqlCommand Command = new SqlCommand(Sql, Connection);
                await Command.ExecuteNonQueryAsync();
                Command.CommandText = ProjectTransTable();
                await Command.ExecuteNonQueryAsync();
                // ONEX.GETPEOPLE supplies the party name as PNAME next to the project's own
                // columns.
                Command.CommandText = "SELECT P.*, ONEX.GETPEOPLE(P.PEOPLE) AS PNAME FROM ONEX.PROJECT AS P WHERE P.ID = " + Params.ID.ToString();
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                DataTable Table = await AsyncSQL.GetTable(Adapter);

                if (Table.Rows.Count == 1)
                {
                    // These direct casts require NAME, DESCRIPTION, PEOPLE and PNAME to be
                    // non-null. A DBNull in any of them throws and is reported by the catch below.
                    ProjectName.Text = (string)Table.Rows[0]["NAME"];
                    Description.Text = (string)Table.Rows[0]["DESCRIPTION"];
                    Subaccount = (int)Table.Rows[0]["PEOPLE"];
                    SubaccountName = (string)Table.Rows[0]["PNAME"];

                    if (!string.IsNullOrEmpty(SubaccountName))
                    {
                        // This runs once per load, so the Party label gets a single bracketed
                        // suffix. An empty party name leaves it as plain "Party".
                        Party.Text += " [ " + SubaccountName + " ]";
                    }
                }
                else
                {
                    throw new DorlenoException("Could not read data !");
                }
                Result = true;
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            Started = true;
            // Focus returns to the expense grid whether or not the read succeeded.
            PushFocus();
            return Result;
        }
        #endregion

        #region Process

        /// <summary>
        /// From and To must each hold a date, because Value is read before the try block. All three
        /// tables and the totals are cleared before the period is checked, so an invalid period
        /// leaves the screen empty.
        /// </summary>
        public async Task<bool> BuildReportAsync()
        {
            bool Result = false;
            StartDate = From.Date.Value.GetJustDate();
            EndDate = To.Date.Value.GetJustDate();
            Period = StartDate.ToLongDateString() + " to " + EndDate.ToLongDateString();
            P.Rows.Clear();
            M.Rows.Clear();
            T.Rows.Clear();

            ExpensesTotal.Text = "";
            GoodsTotal.Text = "";
            PartyBalance.Text = "";

            SqlConnection Connection = null;
            StartWait("Gathering data. Please wait . . .");
            try
            {
                // Both ends are inclusive. The range must not be reversed and must lie within
                // Settings.StartAllDate to Settings.EndAllDate. For example, From 10 May with To 9
                // May fails and shows "Invalid period !".
                if (StartDate <= EndDate && !(StartDate < Settings.StartAllDate) && !(EndDate > Settings.EndAllDate))
                {

                    Connection = await ConnectionString.GetConnectionAsync();
                    SqlCommand Command = new SqlCommand("", Connection);
                    // A timeout of 0 removes the time limit for every statement run on this
                    // command, including the stored procedure.
                    Command.CommandTimeout = 0;

                    // These # tables exist only for this connection's session. They must be
                    // created here, before the EXEC, so the procedure called on the same
                    // connection can write into them and the SELECTs below can read them back.
                    // Closing the connection drops them.
                    string Sql = "CREATE TABLE #PROJECTTRANS (TRANS INT, DOCUMENT INT DEFAULT 0); ";
                    Command.CommandText = Sql;
                    await Command.ExecuteNonQueryAsync();
                    Sql = "CREATE TABLE #PROJECT (ID INT, NAME VARCHAR(50), DEBIT DECIMAL(18,4), CREDIT DECIMAL(18,4)); ";
                    Command.CommandText = Sql;
                    await Command.ExecuteNonQueryAsync();
                    Sql = "CREATE TABLE #GOODS (ID INT, NAME VARCHAR(50), DEBIT DECIMAL(18,4), CREDIT DECIMAL(18,4)); ";
                    Command.CommandText = Sql;
                    await Command.ExecuteNonQueryAsync();
                    Sql = "EXEC ONEX.PROJECTREPORT @OPERATOR, @SESSION, @PROJECT, @FROM, @TO;";
                    Command.CommandText = Sql;

                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@PROJECT", Params.ID);
                    Command.Parameters.AddWithValue("@FROM", StartDate);
                    Command.Parameters.AddWithValue("@TO", EndDate);
                    await Command.ExecuteNonQueryAsync();
                    // The SELECTs on #PROJECT and #GOODS take no parameters. The party query adds
                    // its own @FROM and @TO again.
                    Command.Parameters.Clear();

                    Command.CommandText = "SELECT * FROM #PROJECT ORDER BY NAME;";
                    SqlDataAdapter pAdapter = new SqlDataAdapter(Command);
                    DataTable TTable = await AsyncSQL.GetTable(pAdapter);
                    Utility.CopyTable(TTable, P);
                    decimal Debit = 0;
                    decimal Credit = 0;

                    // NULL amounts are skipped rather than cast. For example, debits 100, 50 and
                    // NULL with credits 20 give footers of 150 and 20 and an expenses total of
                    // 130.
                    foreach (DataRow Row in TTable.Rows)
                    {
                        if (Row["DEBIT"] != DBNull.Value) Debit += (decimal)Row["DEBIT"];
                        if (Row["CREDIT"] != DBNull.Value) Credit += (decimal)Row["CREDIT"];
                    }

                    ProjectCostGrid.GetColumn("DEBIT").Footer = Debit.ToString(Settings.Global.NumberFormat);
                    ProjectCostGrid.GetColumn("CREDIT").Footer = Credit.ToString(Settings.Global.NumberFormat);

                    decimal Cost = Debit - Credit;
                    ExpensesTotal.Text = "Expenses Total : " + Cost.ToString(Settings.Global.NumberFormat);

                    Command.CommandText = "SELECT * FROM #GOODS ORDER BY NAME;";
                    SqlDataAdapter gAdapter = new SqlDataAdapter(Command);
                    DataTable dTable = await AsyncSQL.GetTable(gAdapter);
                    Utility.CopyTable(dTable, M);
                    // Debit and Credit are reset so the goods footers count only #GOODS rows,
                    // while Cost carries the expense net forward.
                    Debit = 0;
                    Credit = 0;

                    foreach (DataRow Row in dTable.Rows)
                    {
                        if (Row["DEBIT"] != DBNull.Value) Debit += (decimal)Row["DEBIT"];
                        if (Row["CREDIT"] != DBNull.Value) Credit += (decimal)Row["CREDIT"];
                    }

                    ProjectGSGrid.GetColumn("DEBIT").Footer = Debit.ToString(Settings.Global.NumberFormat);
                    ProjectGSGrid.GetColumn("CREDIT").Footer = Credit.ToString(Settings.Global.NumberFormat);

                    GoodsTotal.Text = "Consumption Total : " + (Debit - Credit).ToString(Settings.Global.NumberFormat);
                    // Project cost is net expenses plus net goods. For example, expenses of 130
                    // and goods with 80 debit and 10 credit give a goods total of 70 and a
                    // ProjectCost of 200.
                    Cost = Cost + Debit - Credit;
                    ProjectCost.OriginalAmount = Cost;

                    // Reset before the party query. When there is no party, T stays empty and the
                    // balance shows zero.
                    Debit = 0;
                    Credit = 0;
                    if (Subaccount > 0)
                    {
                        // Selects the party's rows in the inclusive date range where TRANSTYPE is
                        // 'R' and DOCUMENT is at most 9, in TRANSORT order. The column names match
                        // T so the rows can be copied into it.
                        Sql = "SELECT F.TRANS, F.DOCUMENT, F.DATE, D.DTYPE, F.NUMBER, D.NAME, F.DEBIT, F.CREDIT " +
                        "FROM ONEX.FINTRANS AS F INNER JOIN ONEX.DOCUMENT AS D ON F.DOCUMENT = D.ID " +
                        "WHERE F.DATE >= @FROM AND DATE <= @TO AND F.TRANSTYPE = 'R' " +
                        "AND F.DOCUMENT <= 9 AND F.SUBACCOUNT = " + Subaccount.ToString() + " ORDER BY F.TRANSORT;";
                        Command.Parameters.Clear();
                        Command.CommandText = Sql;
                        Command.Parameters.AddWithValue("@FROM", StartDate);
                        Command.Parameters.AddWithValue("@TO", EndDate);
                        SqlDataAdapter tAdapter = new SqlDataAdapter(Command);
                        DataTable uTable = await AsyncSQL.GetTable(tAdapter);
                        Utility.CopyTable(uTable, T);

                        foreach (DataRow Row in uTable.Rows)
                        {
                            if (Row["DEBIT"] != DBNull.Value) Debit += (decimal)Row["DEBIT"];
                            if (Row["CREDIT"] != DBNull.Value) Credit += (decimal)Row["CREDIT"];
                        }
                    }

                    // The sign picks the suffix and Math.Abs drops it from the number. A balance
                    // of -250 shows as 250 followed by Cr, and zero or a positive balance shows
                    // Dr.
                    decimal rBalance = Debit - Credit;
                    PartyBalance.Text = "Balance : " + Math.Abs(rBalance).ToString(Settings.Global.NumberFormat) + " " + (rBalance >= 0 ? "Dr" : "Cr");
                    ProjectTGrid.GetColumn("DEBIT").Footer = Debit.ToString(Settings.Global.NumberFormat);
                    ProjectTGrid.GetColumn("CREDIT").Footer = Credit.ToString(Settings.Global.NumberFormat);
                    // This runs on the same connection, before it closes and #PROJECTTRANS is
                    // dropped. The per-report table is emptied, then refilled with the TRANS
                    // values from #PROJECTTRANS. This code only creates #PROJECTTRANS, so its rows
                    // come from the stored procedure. Only TRANS is copied across.
                    Command.CommandText = "DELETE FROM ONEX." + ProjectTrans;
                    await Command.ExecuteNonQueryAsync();
                    Command.CommandText = "INSERT INTO ONEX." + ProjectTrans + " SELECT TRANS FROM #PROJECTTRANS;";
                    await Command.ExecuteNonQueryAsync();
                    Result = true;
                }
                else
                {
                    throw new DorlenoException("Invalid period !");
                }
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
                // The grids are reset after every attempt, including invalid or failed ones,
                // because their tables were cleared at the start either way.
                ProjectCostGrid.Reset();
                ProjectGSGrid.Reset();
                ProjectTGrid.Reset();
            }

            PushFocus();
            return Result;
        }
        #endregion
        #region Buttons
        /// <summary>
        /// The task is not awaited. BuildReportAsync shows its own errors and ends the wait state
        /// itself.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e) => BuildReportAsync();
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the property reader for this project id, labelled with the name currently
                // shown.
                new PropertyParams("P", Params.ID) { Name = ProjectName.Text }.ReadProperties();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            PushFocus();
        }
        /// <summary>
        /// Opens the document behind the selected party row. Rows whose TRANS or DOCUMENT is zero
        /// or less are ignored without a message, and the casts require both values to be non-null.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (ProjectTGrid.HasRows())
            {
                try
                {
                    int Trans = 0, DocumentId = 0;
                    DataRow Row = ProjectTGrid.GetCurrentDataRow();

                    if (Row != null)
                    {
                        Trans = (int)Row["TRANS"];
                        DocumentId = (int)Row["DOCUMENT"];

                        if (Trans > 0 && DocumentId > 0)
                        {
                            DocumentView.ViewDocument(Document.GetDocument(DocumentId), DocumentClass.Regular, Trans, this, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }
        private void GS_Transactions(object sender, RoutedEventArgs e) => TransAsync("G");
        private void A_Transactions(object sender, RoutedEventArgs e) => TransAsync("A");
        /// <summary>
        /// Source "A" takes the selected expense account and any other value takes the selected
        /// goods row. When the chosen grid is empty, Id stays 0, nothing is queried, and the method
        /// returns false. Both queries join the per-report table, so they only return transactions
        /// saved by the last successful refresh.
        /// </summary>
        public async Task<bool> TransAsync(string Source)
        {
            bool Result = false;
            StartWait();
            SqlConnection Connection = null;
            try
            {
                int Id = 0;
                string Name = "";
                if (Source == "A")
                {
                    if (ProjectCostGrid.HasRows())
                    {
                        DataRow Row = ProjectCostGrid.GetCurrentDataRow();
                        Id = (int)Row["ID"];
                        Name = (string)Row["NAME"];
                    }
                }
                else
                {
                    if (ProjectGSGrid.HasRows())
                    {
                        DataRow Row = ProjectGSGrid.GetCurrentDataRow();
                        Id = (int)Row["ID"];
                        Name = (string)Row["NAME"];
                    }
                }

                if (Id > 0)
                {
                    string Sql = "";

                    if (Source == "A")
                    {
                        // Selects the account's financial transactions among the saved ids. Unlike
                        // the party query, it has no NAME column.
                        Sql = "SELECT F.TRANS, F.DOCUMENT, F.DATE, D.DTYPE, F.NUMBER, F.DEBIT, F.CREDIT FROM ONEX.FINTRANS AS F INNER JOIN " +
                                  "ONEX." + ProjectTrans + " AS P ON F.TRANS = P.TRANS INNER JOIN ONEX.DOCUMENT AS D ON D.ID = F.DOCUMENT " +
                                  "WHERE F.ACCOUNT = " + Id.ToString() + " ORDER BY F.TRANSORT;";
                    }
                    else
                    {
                        // Restricted to DOCUMENT 10 and above. Each item's amount goes to DEBIT
                        // when the document is 11, to CREDIT when it is 10, and any other document
                        // shows 0 in both. For example, an amount of 40 under document 10 gives
                        // DEBIT 0 and CREDIT 40.
                        Sql = "SELECT T.ID AS [TRANS], T.DOCUMENT, T.DATE, D.DTYPE, T.NUMBER, IIF(T.DOCUMENT = 11, I.AMOUNT, 0) AS [DEBIT], " +
                              "IIF(T.DOCUMENT = 10, I.AMOUNT, 0) AS [CREDIT] FROM ONEX.INVTRANS AS I INNER JOIN ONEX." + ProjectTrans +
                              " AS P ON I.TRANS = P.TRANS INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID " +
                              "WHERE T.DOCUMENT >= 10 AND I.GOODS = " + Id.ToString() + " ORDER BY T.TRANSORT;";
                    }
                    Connection = await ConnectionString.GetConnectionAsync();
                    SqlDataAdapter Adapter = new SqlDataAdapter(new SqlCommand(Sql, Connection));
                    DataTable Table = await AsyncSQL.GetTable(Adapter);
                    // The connection is closed and the window re-enabled before the modal dialog
                    // opens, because ShowDialog blocks until that dialog closes. The finally block
                    // repeats both steps for the error path.
                    ConnectionString.CloseConnection(Connection);
                    StopWait();

                    // The dialog receives the queried rows, the selected line's name and the
                    // period text from the last refresh.
                    new RecPayTrans()
                    {
                        Title = "Project",
                        Account = { Text = Name },
                        Period = { Text = this.Period },
                        T = Table,
                        Owner = this,
                    }.ShowDialog();
                    Result = true;
                }
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            PushFocus();
            return Result;
        }

        #endregion

    }
}

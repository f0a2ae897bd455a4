/*
 * Builds sales-style reports by filling a work table on the database server and then opening a
 * report window over it. Report_Click reads the chosen document type and the summary or
 * transaction option, then starts one of four routines. FSummaryAsync and FTransAsync handle
 * document IDs up to 2 and read FINTRANS rows. ISummaryAsync and ITransAsync handle the other IDs
 * and read INVTRANS rows. Each routine drops and recreates the table named by TableName using
 * BuildTable's layout, inserts rows, fills in names through UPDATE joins, reads totals and shows
 * the result. DId, IsGoods, Caption, Table and the totals are fields shared by these steps, so
 * Report_Click must set DId and IsGoods before a routine runs.
 */
using System;
using System.Windows;
using System.Text;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace Dorleno.OtherReports
{
    public partial class ReportGenerator : Window
    {
        /// <summary>
        /// Selected location ID. 0 means no location filter, because the SQL builders add a
        /// T.LOCATION condition only when this is greater than 0.
        /// </summary>
        public int Location;

        /// <summary>
        /// Name of the server-side work table. Every routine drops and rebuilds it, and the
        /// transaction report window receives this name rather than a DataTable.
        /// </summary>
        private string TableName = Utility.GetReportTableName("A");
        /// <summary>
        /// Second work table, used only by FTransAsync to hold the accounts whose financial rows
        /// are collected.
        /// </summary>
        private string AccountTable = Utility.GetReportTableName("B");
        /// <summary>
        /// Entity table picked by GetSql for the summary grouping, such as ACCOUNT or ROUTE.
        /// ISummaryAsync joins on it to fill NAME, so it must be set by GetSql before that update
        /// runs.
        /// </summary>
        private string Table = "";

        /// <summary>
        /// Document types shown in the Documents combo, in the same order, so
        /// DocumentList[Documents.SelectedIndex] is the chosen document.
        /// </summary>
        private ObservableCollection<Document> DocumentList;
        /// <summary>
        /// ID of the chosen document, set in Report_Click. IDs up to 2 take the financial routines,
        /// and ID 7 turns on the cost and margin columns.
        /// </summary>
        private int DId;

        /// <summary>
        /// Copied from GS in Report_Click. When true, the inventory summary also groups by goods
        /// and sums quantity; otherwise GOODS and QUANTITY are inserted as 0.
        /// </summary>
        private bool IsGoods;
        /// <summary>
        /// Lines of text describing the period and the active filters. It is built up during a run
        /// and passed to the report window, so each routine clears it first.
        /// </summary>
        private string Caption = "";

        /// <summary>
        /// Run totals read back from the work table with SUM queries and passed to the report
        /// window. Only ITransAsync fills Quantity.
        /// </summary>
        private decimal Quantity;
        private decimal Amount;
        private decimal Discount;
        private decimal Cost;
        private decimal TotalMargin;

        /// <summary>
        /// Rows loaded from the work table by the summary routines and handed to
        /// CustomReportSummary.
        /// </summary>
        DataTable T;
        /// <summary>
        /// Becomes true only at the end of Window_Loaded. Until then SetControls does nothing, so
        /// selection events raised while the combo is being filled and selected do not change the
        /// panels.
        /// </summary>
        private bool Started;

        public ReportGenerator()
        {
            // The named controls must exist before the shared window properties are applied below.
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Fills the document list, selects a default entry and attaches the location context menu.
        /// Any failure is reported, and Started is still set afterwards.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                DocumentList = new ObservableCollection<Document>();

                foreach (Document Item in Settings.Documents)
                {
                    // Skips ID 3 and every ID above 9. For example, if Settings.Documents held IDs
                    // 1 to 12 in order, the list would be 1, 2, 4, 5, 6, 7, 8, 9.
                    if (Item.ID == 3 || Item.ID > 9)
                    {
                        continue;
                    }

                    DocumentList.Add(Item);
                }

                Documents.ItemsSource = DocumentList;
                // This is a position in DocumentList, not a document ID. With the example list
                // above, index 5 is ID 7.
                Documents.SelectedIndex = 5;

                AddContextMenu();
            }

            catch (Exception E1)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(E1, Title);
            }

            // Set after the try/catch, so panel updates are enabled even when loading failed.
            Started = true;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Change_Location(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// Opens the location dialog modally. The current ID goes in through the same ReturnValue
        /// object in which the dialog returns its choice and its Cancelled flag.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue RV;
            Locations.LocationSelection LSelection;

            RV = new ReturnValue();
            LSelection = new Locations.LocationSelection();

            RV.ID = Location;
            LSelection.RetParams = RV;

            LSelection.Owner = this;
            LSelection.ShowDialog();

            // A cancelled dialog leaves Location and the displayed name as they were.
            if (RV.Cancelled == false)
            {
                SetLocation(RV);
            }
        }

        /// <summary>
        /// Stores the ID and shows the name. ID 0 with the name "All" is the no-filter state, which
        /// Menu_Click and GetSql both use.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;

            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Builds a right-click menu with two items that share one handler and are told apart by
        /// Tag. Each item's font comes from the common font-family string.
        /// </summary>
        private void AddContextMenu()
        {
            System.Windows.Media.FontFamilyConverter FFC;
            System.Windows.Controls.MenuItem MI;
            System.Windows.Controls.ContextMenu CMenu;

            FFC = new System.Windows.Media.FontFamilyConverter();
            CMenu = new System.Windows.Controls.ContextMenu();

            MI = new System.Windows.Controls.MenuItem();
            MI.Header = "Select a Location";
            MI.FontFamily = (System.Windows.Media.FontFamily)FFC.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "Select";
            MI.Click += Menu_Click;
            CMenu.Items.Add(MI);

            MI = new System.Windows.Controls.MenuItem();
            MI.Header = "Select All Locations";
            MI.FontFamily = (System.Windows.Media.FontFamily)FFC.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "All";
            MI.Click += Menu_Click;
            CMenu.Items.Add(MI);

            ChangeLocation.ContextMenu = CMenu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        /// <summary>
        /// Tag "Select" opens the dialog as a left click does. Any other tag, here the "All" item,
        /// clears the location filter to ID 0.
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            ReturnValue RV;

            if ((string)((System.Windows.Controls.MenuItem)sender).Tag == "Select")
            {
                GetLocation();
                return;
            }

            RV = new ReturnValue();

            RV.ID = 0;
            RV.Name = "All";

            SetLocation(RV);
        }

        /// <summary>
        /// Shows the wait message and disables the whole window for the length of a run. StopWait
        /// undoes each step, and each report routine calls it from its finally block.
        /// </summary>
        public void StartWait()
        {
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();

            Cursor = System.Windows.Input.Cursors.Wait;

            IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;

            IsEnabled = true;

            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Builds one INSERT ... SELECT for the inventory summary. The checked grouping option
        /// supplies the ID column, the GROUP BY column and Table. For example, with RRoute checked
        /// and IsGoods true the result is INSERT INTO work (EID, GOODS, QUANTITY, ...) SELECT
        /// T.ROUTE AS ID, IV.GOODS AS GOODS, SUM(...) ... GROUP BY T.ROUTE, IV.GOODS. Caption also
        /// gains the filter lines through AddFilters.
        /// </summary>
        public string GetSql()
        {
            string GroupBy = "";
            string SelectFields = "";

            string IVQuantity;

            string Sql = "";
            string InvTable;

            if (RAccount.IsChecked == true)
            {
                SelectFields = "T.ACCOUNT";
                GroupBy = "T.ACCOUNT";

                Table = "ACCOUNT";
                // The matching filter control is reset here, before AddFilters reads the filters
                // further down. This order decides which filter conditions reach the query.
                Account.ResetData();
            }

            if (RRoute.IsChecked == true)
            {
                if (GroupBy.Length > 0)
                {
                    GroupBy += ", ";
                }

                SelectFields = "T.ROUTE";
                GroupBy += "T.ROUTE";

                Table = "ROUTE";
                Route.ResetData();
            }

            if (RSalesman.IsChecked == true)
            {
                if (GroupBy.Length > 0)
                {
                    GroupBy += ", ";
                }

                SelectFields = "T.SALESMAN";
                GroupBy += "T.SALESMAN";

                Table = "SALESMAN";
                Salesman.ResetData();
            }

            if (RDelivery.IsChecked == true)
            {
                if (GroupBy.Length > 0)
                {
                    GroupBy += ", ";
                }

                SelectFields = "T.CONSULTANT";
                GroupBy += "T.CONSULTANT";

                Table = "CONSULTANT";
                Consultant.ResetData();
            }

            if (RPeople.IsChecked == true)
            {
                if (GroupBy.Length > 0)
                {
                    GroupBy += ", ";
                }

                SelectFields = "T.PEOPLE";
                GroupBy += "T.PEOPLE";

                Table = "PEOPLE";
                People.ResetData();
            }

            if (RLocation.IsChecked == true)
            {
                if (GroupBy.Length > 0)
                {
                    GroupBy += ", ";
                }

                SelectFields = "T.LOCATION";
                GroupBy += "T.LOCATION";

                Table = "LOCATION";

                // Grouping by location sets the location to All. Location is then 0, so InvTable
                // adds no T.LOCATION condition and every location gets its own group.
                ReturnValue RV = new ReturnValue();

                RV.ID = 0;
                RV.Name = "All";

                SetLocation(RV);
            }

            // The first two selected columns line up with EID and GOODS in the INSERT column list
            // built at the end.
            SelectFields += " AS ID, ";

            SelectFields += (IsGoods ? "IV.GOODS" : "0")  + " AS GOODS";

            if (IsGoods)
            {
                if (GroupBy.Length > 0)
                {
                    GroupBy += ", ";
                }

                GroupBy += "IV.GOODS";
            }

            // Quantity is divided by IV.CONVERSION when that is positive and is taken as is
            // otherwise. For example, 24 with a conversion of 12 adds 2. Without goods grouping
            // the column is the constant 0.
            IVQuantity = IsGoods ? "SUM(IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY)) AS QUANTITY" : "0 AS QUANTITY";

            // The goods-filter join refers to IV, so it has to come after the INVENTORY join.
            // @FROM and @TO are left as parameters that the caller must add, while the document ID
            // and location are written into the text.
            InvTable = " FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID " + "INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID " + GoodsFilter() + " INNER JOIN ONEX.BATCH AS B ON IV.BATCH = B.ID " + "WHERE T.DATE >= @FROM AND T.DATE <= @TO AND T.TYPE = 'R' AND T.DOCUMENT = " + DId.ToString() + (Location > 0 ? " AND T.LOCATION = " + Location.ToString() : "");

            // Amount and discount count only lines with AMDPOSTED = 'Y'. Cost and margin are
            // computed only for document 7, with margin = (amount - discount) - line cost. For
            // example, 100 - 10 - 60 gives a margin of 30.
            Sql = IVQuantity + ", " + "SUM(IIF(I.AMDPOSTED = 'Y', I.AMOUNT, 0)) AS AMOUNT, " + "SUM(IIF(I.AMDPOSTED = 'Y', I.DPOSTED, 0)) AS DISCOUNT, " + (DId == 7 ? "SUM(" + ReportsSQL.LineCost() + ") AS COST" : "0 AS COST") + ", " + (DId == 7 ? "SUM(IIF(I.AMDPOSTED = 'Y', (I.AMOUNT - I.DPOSTED) - " + ReportsSQL.LineCost() + ", 0)) AS MARGIN" : "0 AS MARGIN") + InvTable;

            // AddFilters appends AND conditions, so it has to run while the text still ends in the
            // WHERE clause, before the SELECT prefix and the GROUP BY suffix are added.
            Sql = AddFilters(Sql);

            Sql = "SELECT " + SelectFields + ", " + Sql;

            if (GroupBy.Length > 0)
            {
                Sql += " GROUP BY " + GroupBy;
            }

            // The seven selected columns fill, in order, the seven columns named here.
            Sql = "INSERT INTO ONEX." + TableName + " (EID, GOODS, QUANTITY, AMOUNT, DISCOUNT, COST, MARGIN) " + Sql;

            return Sql;
        }

        /// <summary>
        /// Wraps the Filter control's condition in a subquery on GOODS. The inner join drops
        /// inventory lines whose goods do not match. An empty filter returns an empty string, so no
        /// join is added.
        /// </summary>
        private string GoodsFilter()
        {
            string F;
            string SelectedFilter = Filter.GetFilter();

            F = "";

            if (string.IsNullOrEmpty(SelectedFilter) == false)
            {
                F = "INNER JOIN (SELECT ID FROM ONEX.GOODS WHERE " + SelectedFilter + ") AS G" + " ON IV.GOODS = G.ID";
            }
            return F;
        }

        /// <summary>
        /// Chooses the work-table layout from RSummary. Summary rows are keyed by EID, with NAME,
        /// goods, totals, BALANCE and SIDE. Transaction rows carry TRANS, DATE, NUMBER, ACCOUNT and
        /// the line values. The column defaults matter: FTransAsync inserts only DEBIT and CREDIT
        /// among the amounts, so QUANTITY, COST and the other amounts stay 0.
        /// </summary>
        public string BuildTable()
        {
            StringBuilder SB = new StringBuilder();

            if (RSummary.IsChecked == true)
            {
                SB.Append("CREATE TABLE ONEX." + TableName + " " + "(ID INT IDENTITY PRIMARY KEY CLUSTERED, " + "EID INT DEFAULT 0, " + "NAME VARCHAR(100) DEFAULT '', " + "CASH CHAR(1) DEFAULT 'N', " + "GOODS INT DEFAULT 0, " + "GOODSGROUP INT DEFAULT 0, " + "GOODSNAME VARCHAR(50) DEFAULT '', " + "UNIT INT DEFAULT 0, " + "UNITNAME VARCHAR(20) DEFAULT '', " + "QUANTITY DECIMAL(18,4) DEFAULT 0, " + "AMOUNT DECIMAL(18,4) DEFAULT 0, " + "DEBIT DECIMAL(18,4) DEFAULT 0, " + "CREDIT DECIMAL(18,4) DEFAULT 0, " + "DISCOUNT DECIMAL(18,4) DEFAULT 0, " + "COST DECIMAL(18,4) DEFAULT 0, " + "MARGIN DECIMAL(18,4) DEFAULT 0, " + "BALANCE DECIMAL(18,4) DEFAULT 0, " + "SIDE VARCHAR(2) DEFAULT '', " + "MPERCENT DECIMAL(18,4) DEFAULT 0)");
            }
            else
            {
                SB.Append("CREATE TABLE ONEX." + TableName + " " + "(ID INT IDENTITY PRIMARY KEY CLUSTERED, " + "TRANS INT DEFAULT 0, " + "DOCUMENT INT DEFAULT 0, " + "TRANSORT VARCHAR(30) DEFAULT '', " + "DATE DATETIME, " + "NUMBER VARCHAR(20) DEFAULT '', " + "ACCOUNT INT DEFAULT 0, " + "ACCOUNTNAME VARCHAR(50) DEFAULT '', " + "CASH CHAR(1) DEFAULT 'N', " + "GOODS INT DEFAULT 0, " + "GOODSNAME VARCHAR(50) DEFAULT '', " + "DIVISION CHAR(1) DEFAULT 'N', " + "UNITNAME VARCHAR(20) DEFAULT '', " + "QUANTITY DECIMAL(18,4) DEFAULT 0, " + "QINP DECIMAL(18,4) DEFAULT 0, " + "AMOUNT DECIMAL(18,4) DEFAULT 0, " + "DEBIT DECIMAL(18,4) DEFAULT 0, " + "CREDIT DECIMAL(18,4) DEFAULT 0, " + "DISCOUNT DECIMAL(18,4) DEFAULT 0, " + "COST DECIMAL(18,4) DEFAULT 0, " + "MARGIN DECIMAL(18,4) DEFAULT 0, " + "MPERCENT DECIMAL(18,4) DEFAULT 0)");
            }

            return SB.ToString();
        }

        private void Report_Click(object sender, RoutedEventArgs e)
        {
            // IsGoods and DId are captured here, before any routine runs, because GetSql,
            // GetTransSql and the routines all read these fields.
            IsGoods = GS.IsChecked.Value;

            DId = DocumentList[Documents.SelectedIndex].ID;

            // IDs up to 2 go to the financial routines and all other IDs to the inventory
            // routines. In each pair, RSummary picks summary or transactions.
            if (DId <= 2)
            {
                if (RSummary.IsChecked == true)
                {
                    // The returned Task is not awaited. Each routine catches and shows its own
                    // errors and opens its own report window.
                    FSummaryAsync();
                    return;
                }

                FTransAsync();
                return;
            }

            if (RSummary.IsChecked == true)
            {
                ISummaryAsync();
                return;
            }

            // RAccount is checked before the transaction run. Checking it raises Type_Checked,
            // which refreshes the panels, and AddFilters reads the grouping options when it builds
            // the caption.
            RAccount.IsChecked = true;

            ITransAsync();
        }

        /// <summary>
        /// Each filter control with an ID above 0 adds one AND condition and one caption line. For
        /// example, route 4 adds " AND T.ROUTE = 4" and a "Route or Area" line. The goods condition
        /// uses IV.GOODS, so the text passed in must include the INVENTORY join. Caption only grows
        /// here, so callers must reset it first.
        /// </summary>
        private string AddFilters(string Sql)
        {
            if (Account.ID > 0)
            {
                Sql += " AND T.ACCOUNT = " + Account.ID.ToString();

                Caption += "\nAccount : " + Account.EntityName;
            }

            if (Route.ID > 0)
            {
                Sql += " AND T.ROUTE = " + Route.ID.ToString();

                Caption += "\nRoute or Area : " + Route.EntityName;
            }

            if (Salesman.ID > 0)
            {
                Sql += " AND T.SALESMAN = " + Salesman.ID.ToString();

                Caption += "\nSalesman : " + Salesman.EntityName;
            }

            if (Consultant.ID > 0)
            {
                Sql += " AND T.CONSULTANT = " + Consultant.ID.ToString();

                Caption += "\n" + Settings.Global.Delivery + " : " + Consultant.EntityName;
            }

            if (People.ID > 0)
            {
                Sql += " AND T.PEOPLE = " + People.ID.ToString();

                Caption += "\nCustomer or Vendor : " + People.EntityName;
            }

            if (Goods.ID > 0)
            {
                Sql += " AND IV.GOODS = " + Goods.ID.ToString();

                Caption += "\nGoods or Service : " + Goods.EntityName;
            }

            // The location line is left out when grouping by location, because GetSql has already
            // set the location to All.
            if (RLocation.IsChecked == false)
            {
                Caption += "\nLocation : " + LocationName.Text;
            }
            return Sql;
        }

        /// <summary>
        /// Runs the inventory summary on one connection with one reused SqlCommand. It checks the
        /// period, rebuilds the work table, inserts the grouped rows, fills names, optionally drops
        /// cash rows, adds goods and unit names, computes margin percent, reads the four totals and
        /// loads the rows. The summary window opens only after the finally block has closed the
        /// connection and re-enabled this window.
        /// </summary>
        public async Task<bool> ISummaryAsync()
        {
            bool Result = false;
            string Sql;

            DateTime FromDate;
            DateTime ToDate;

            SqlConnection Connection = null;

            // Cleared so that the Table value used by the name update below comes from this run's
            // GetSql call.
            Table = "";
            Caption = "";
            StartWait();

            try
            {
                FromDate = From.Date.Value.GetJustDate();
                ToDate = To.Date.Value.GetJustDate();

                // The exception is caught below and shown. The finally block still runs, so the
                // wait state always ends.
                if (FromDate > ToDate)
                {
                    throw new DorlenoException("Invalid Period !");
                }

                Caption = FromDate.ToString(Settings.Global.DateFormatString) + " To " + ToDate.ToString(Settings.Global.DateFormatString);

                Caption += "\nTransaction Type : " + DocumentList[Documents.SelectedIndex].Name;

                Connection = await ConnectionString.GetConnectionAsync();

                // OBJECT_ID with type 'U' checks for a user table. Dropping it first lets the
                // CREATE below succeed on every run.
                Sql = "IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ";

                SqlCommand Command = new SqlCommand(Sql, Connection);

                // In SqlClient a timeout of 0 means commands wait without limit, which affects the
                // long inserts and updates that follow.
                Command.CommandTimeout = 0;

                await Command.ExecuteNonQueryAsync();

                Sql = BuildTable();
                
                Command.CommandText = Sql;
                
                await Command.ExecuteNonQueryAsync();

                // Builds the SQL only after the table exists. GetSql also sets Table, resets
                // filter controls and adds the filter lines to Caption.
                Sql = GetSql();
                
                Command.CommandText = Sql;

                // The date range is bound to the @FROM and @TO markers that InvTable placed in the
                // text.
                Command.Parameters.AddWithValue("@FROM", FromDate);
                Command.Parameters.AddWithValue("@TO", ToDate);
                Command.Parameters.AddWithValue("@NET", "N");
                
                await Command.ExecuteNonQueryAsync();

                // Cleared because none of the following statements use parameters.
                Command.Parameters.Clear();

                // Copies NAME from the grouping entity's table by matching EID. CASH is copied
                // only when grouping by ACCOUNT.
                Command.CommandText = "UPDATE ONEX." + TableName + " SET NAME = E.NAME" + (Table == "ACCOUNT" ? ", CASH = E.CASH " : " ") + "FROM ONEX." + TableName + " AS R INNER JOIN ONEX." + Table + " AS E ON R.EID = E.ID";

                await Command.ExecuteNonQueryAsync();

                // Only account grouping copies CASH. In every other grouping the rows keep the
                // default 'N', so this delete removes nothing.
                if (Cash.IsChecked == true)
                {
                    Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE CASH = 'Y';";
                    await Command.ExecuteNonQueryAsync();
                }

                if (IsGoods)
                {
                    // UNIT is copied from GOODS first, because the next statement looks up
                    // UNITNAME by that UNIT ID.
                    Command.CommandText = "UPDATE ONEX." + TableName + " SET GOODSNAME = E.NAME, UNIT = E.UNIT, GOODSGROUP = E.GOODSGROUP " + "FROM ONEX." + TableName + " AS R INNER JOIN ONEX.GOODS AS E ON R.GOODS = E.ID";
                    await Command.ExecuteNonQueryAsync();

                    Command.CommandText = "UPDATE ONEX." + TableName + " SET UNITNAME = E.UNIT FROM ONEX." + TableName + " AS R INNER JOIN ONEX.UNIT AS E ON R.UNIT = E.ID";
                    await Command.ExecuteNonQueryAsync();
                }

                if (DId == 7)
                {
                    // Margin as a percent of cost. For example, margin 30 and cost 60 give 50.
                    // Rows with a cost of 0 or less are skipped, which avoids dividing by zero.
                    Command.CommandText = "UPDATE ONEX." + TableName + " SET MPERCENT = (MARGIN * 100) / COST WHERE COST > 0";

                    await Command.ExecuteNonQueryAsync();
                }

                Command.Parameters.Clear();

                Amount = 0;

                Sql = "SELECT SUM(AMOUNT) FROM ONEX." + TableName;

                Command.CommandText = Sql;
                // SUM over an empty table returns NULL, which arrives as DBNull, so each total
                // stays at 0 when no rows were inserted.
                var Ret = await Command.ExecuteScalarAsync();

                if (Ret != DBNull.Value)
                {
                    Amount = (decimal)Ret;
                }

                Discount = 0;

                Sql = "SELECT SUM(DISCOUNT) FROM ONEX." + TableName;

                Command.CommandText = Sql;
                Ret = await Command.ExecuteScalarAsync();

                if (Ret != DBNull.Value)
                {
                    Discount = (decimal)Ret;
                }

                Cost = 0;

                Sql = "SELECT SUM(COST) FROM ONEX." + TableName;

                Command.CommandText = Sql;
                Ret = await Command.ExecuteScalarAsync();

                if (Ret != DBNull.Value)
                {
                    Cost = (decimal)Ret;
                }

                TotalMargin = 0;

                Sql = "SELECT SUM(MARGIN) FROM ONEX." + TableName;

                Command.CommandText = Sql;
                Ret = await Command.ExecuteScalarAsync();

                if (Ret != DBNull.Value)
                {
                    TotalMargin = (decimal)Ret;
                }

                Sql = "SELECT * FROM ONEX." + TableName + " ORDER BY NAME, GOODSNAME;";

                Command.Parameters.Clear();

                Command.CommandText = Sql;

                // Rows are loaded sorted by NAME, then GOODSNAME, and passed to the summary window
                // as T.
                T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                Result = true;
            }

            catch (Exception E1)
            {
                Result = false;
                ExceptionMessage.ShowError(E1, Title);
            }

            finally
            {
                ConnectionString.CloseConnection(Connection);

                StopWait();
            }

            if (Result == true)
            {
                CustomReportSummary R = new CustomReportSummary();

                R.DId = DId;

                R.Caption = Caption;

                R.IsGoods = IsGoods;
                R.Amount = Amount;
                R.Discount = Discount;
                R.Cost = Cost;
                R.TotalMargin = TotalMargin;

                R.T = T;

                R.Owner = this;

                R.ShowDialog();
            }
            return Result;
        }

        /// <summary>
        /// Builds the financial summary, with one row per account. It picks the accounts,
        /// optionally drops cash accounts, sums DEBIT and CREDIT for the document type and period,
        /// then stores each account's balance as an amount plus a side. Table is not used here;
        /// every row has NAME and CASH copied from ACCOUNT directly.
        /// </summary>
        public async Task<bool> FSummaryAsync()
        {
            bool Result = false;
            string Sql;

            DateTime FromDate;
            DateTime ToDate;

            SqlConnection Connection = null;

            Caption = "";
            StartWait();

            try
            {
                FromDate = From.Date.Value.GetJustDate();
                ToDate = To.Date.Value.GetJustDate();

                if (FromDate > ToDate)
                {
                    throw new DorlenoException("Invalid Period !");
                }

                Caption = FromDate.ToString(Settings.Global.DateFormatString) + " To " + ToDate.ToString(Settings.Global.DateFormatString);

                Caption += "\nTransaction Type : " + DocumentList[Documents.SelectedIndex].Name;

                Connection = await ConnectionString.GetConnectionAsync();

                Sql = "IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ";

                SqlCommand Command = new SqlCommand(Sql, Connection);

                Command.CommandTimeout = 0;

                await Command.ExecuteNonQueryAsync();

                Sql = BuildTable();

                Command.CommandText = Sql;

                await Command.ExecuteNonQueryAsync();

                // With a route or salesman filter, accounts come from ACCOUNTINFO whether or not
                // they had activity in the period. Otherwise only accounts with FINTRANS rows of
                // this document in the period are taken. Account types 'I' and 'A' are left out in
                // both cases.
                if (Route.ID > 0 || Salesman.ID > 0)
                {
                    Sql = "INSERT INTO ONEX." + TableName + " (EID, NAME, CASH) " + "SELECT A.ID, A.NAME, A.CASH " + "FROM ONEX.ACCOUNT AS A INNER JOIN ONEX.ACCOUNTINFO AS I " + "ON I.ACCOUNT = A.ID WHERE A.TYPE NOT IN ('I', 'A')";

                    if (Route.ID > 0)
                    {
                        Sql += " AND I.ROUTE = " + Route.ID.ToString();

                        Caption += "\nRoute or Area : " + Route.EntityName;
                    }

                    if (Salesman.ID > 0)
                    {
                        Sql += " AND I.SALESMAN = " + Salesman.ID.ToString();

                        Caption += "\nSalesman : " + Salesman.EntityName;
                    }
                }

                else
                {
                    Sql = "INSERT INTO ONEX." + TableName + " (EID, NAME, CASH) SELECT ID, NAME, CASH FROM ONEX.ACCOUNT " + "WHERE TYPE NOT IN ('I', 'A') AND ID IN " + "(SELECT DISTINCT F.ACCOUNT FROM ONEX.TRANS AS T INNER JOIN ONEX.FINTRANS AS F ON T.ID = F.TRANS " + "WHERE T.DATE >= @FROM AND T.DATE <= @TO AND T.TYPE = 'R' AND T.DOCUMENT = " + DId.ToString() + ")";

                    // Only this branch uses the date parameters, so only it adds them.
                    Command.Parameters.AddWithValue("@FROM", FromDate);
                    Command.Parameters.AddWithValue("@TO", ToDate);
                }

                Command.CommandText = Sql;

                await Command.ExecuteNonQueryAsync();

                if (Cash.IsChecked == true)
                {
                    Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE CASH = 'Y';";
                    await Command.ExecuteNonQueryAsync();
                }

                // Cleared so that @FROM and @TO are not added a second time below, as the else
                // branch may already have added them.
                Command.Parameters.Clear();

                // A correlated subquery sums each account's debits for the same document and
                // period. The credit update below works the same way and reuses these parameters.
                Sql = "UPDATE ONEX." + TableName + " SET DEBIT = (SELECT SUM(F.DEBIT) FROM ONEX.TRANS AS T INNER JOIN ONEX.FINTRANS AS F ON T.ID = F.TRANS " + "WHERE F.ACCOUNT = R.EID AND T.DATE >= @FROM AND T.DATE <= @TO AND T.TYPE = 'R' AND T.DOCUMENT = " + DId.ToString() + ") " + "FROM ONEX." + TableName + " AS R";

                Command.CommandText = Sql;

                Command.Parameters.AddWithValue("@FROM", FromDate);
                Command.Parameters.AddWithValue("@TO", ToDate);

                await Command.ExecuteNonQueryAsync();

                Sql = "UPDATE ONEX." + TableName + " SET CREDIT = (SELECT SUM(F.CREDIT) FROM ONEX.TRANS AS T INNER JOIN ONEX.FINTRANS AS F ON T.ID = F.TRANS " + "WHERE F.ACCOUNT = R.EID AND T.DATE >= @FROM AND T.DATE <= @TO AND T.TYPE = 'R' AND T.DOCUMENT = " + DId.ToString() + ") " + "FROM ONEX." + TableName + " AS R";

                Command.CommandText = Sql;

                await Command.ExecuteNonQueryAsync();

                Command.Parameters.Clear();

                // Sets each row's balance from the database function GETACCOUNTBAL, as of the end
                // date, with type 'R' and the account-grouping setting.
                Sql = "UPDATE ONEX." + TableName + " SET BALANCE = ONEX.GETACCOUNTBAL (EID, @DATE, @TYPE, @GROUPING)";

                Command.CommandText = Sql;

                Command.Parameters.AddWithValue("@DATE", ToDate.GetJustDate());
                Command.Parameters.AddWithValue("@TYPE", "R");
                Command.Parameters.AddWithValue("@GROUPING", Settings.AccountGrouping);

                await Command.ExecuteNonQueryAsync();

                Command.Parameters.Clear();

                // SIDE must be set from the signed balance before the next statement removes the
                // sign. In the other order every row would get 'Dr'. For example, -250 becomes Cr
                // with a balance of 250.
                Sql = "UPDATE ONEX." + TableName + " SET SIDE = IIF(BALANCE >= 0, 'Dr', 'Cr');";

                Command.CommandText = Sql;

                await Command.ExecuteNonQueryAsync();

                Sql = "UPDATE ONEX." + TableName + " SET BALANCE = IIF(BALANCE >= 0, BALANCE, -1 * BALANCE);";

                Command.CommandText = Sql;

                await Command.ExecuteNonQueryAsync();

                // Ordered by account name and loaded into T for the summary window.
                Sql = "SELECT * FROM ONEX." + TableName + " ORDER BY NAME;";

                Command.CommandText = Sql;

                T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                Result = true;
            }

            catch (Exception E1)
            {
                Result = false;
                ExceptionMessage.ShowError(E1, Title);
            }

            finally
            {
                ConnectionString.CloseConnection(Connection);

                StopWait();
            }

            if (Result == true)
            {
                CustomReportSummary R = new CustomReportSummary();

                R.DId = DId;

                R.Caption = Caption;

                R.Amount = Amount;
                R.Discount = Discount;
                R.Cost = Cost;
                R.TotalMargin = TotalMargin;

                R.T = T;

                R.Owner = this;

                R.ShowDialog();
            }

            return Result;
        }

        private void Type_Checked(object sender, RoutedEventArgs e)
        {
            SetControls();
        }

        private void Trans_Selected(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SetControls();
        }

        /// <summary>
        /// Shows or hides the option panels for the chosen document and mode. Combo positions 0 and
        /// 1 get the financial layout, with the account and location panels shown only for
        /// transaction reports. The rest show the base panel only in summary mode. This checks the
        /// combo position, not the document ID that Report_Click tests.
        /// </summary>
        private void SetControls()
        {
            if (Started)
            {
                if (Documents.SelectedIndex <= 1)
                {
                    BasePanel.Visibility = Visibility.Collapsed;
                    AccountPanel.Visibility = RSummary.IsChecked == false ? Visibility.Visible : Visibility.Collapsed;
                    FilterPanel.Visibility = Visibility.Collapsed;
                    LocationPanel.Visibility = RSummary.IsChecked == false ? Visibility.Visible : Visibility.Collapsed;
                }

                else
                {
                    BasePanel.Visibility = RSummary.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                    AccountPanel.Visibility = Visibility.Visible;
                    FilterPanel.Visibility = Visibility.Visible;
                    LocationPanel.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Builds the INSERT ... SELECT for the inventory transaction report, with one work-table
        /// row per inventory line and no grouping. For example, 24 entered with a conversion of 12
        /// gives QUANTITY 2 and QINP 2 when DIVISION is 'N', and QUANTITY 24 and QINP 2 when
        /// DIVISION is 'Y'.
        /// </summary>
        private string GetTransSql()
        {
            // Each row keeps its quantity in the unit it was entered in when DIVISION is 'Y', and
            // is otherwise converted. QINP is always converted so that the total quantity adds up
            // in one unit. The margin subtracts the same line cost that COST holds, as in the
            // summary.
            string Sql = "IV.GOODS, I.DIVISION, IIF(I.DIVISION = 'Y', I.QUANTITY, I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1)) AS QUANTITY, " + "IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY) AS QINP, " + "IIF(I.AMDPOSTED = 'Y', I.AMOUNT, 0) AS AMOUNT, " + "IIF(I.AMDPOSTED = 'Y', I.DPOSTED, 0) AS DISCOUNT, " + (DId == 7 ? ReportsSQL.LineCost() + " AS COST" : "0 AS COST") + ", " + (DId == 7 ? "IIF(I.AMDPOSTED = 'Y', (I.AMOUNT - I.DPOSTED) - " + ReportsSQL.LineCost() + ", 0) AS MARGIN" : "0 AS MARGIN") + " FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID " + "INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID " + GoodsFilter() + " INNER JOIN ONEX.BATCH AS B ON IV.BATCH = B.ID " + "WHERE T.DATE >= @FROM AND T.DATE <= @TO AND T.TYPE = 'R' AND T.DOCUMENT = " + DId.ToString() + (Location > 0 ? " AND T.LOCATION = " + Location.ToString() : "");

            // Filters are added while the text still ends in the WHERE clause, before the SELECT
            // prefix is added.
            Sql = AddFilters(Sql);

            Sql = "SELECT T.ID, T.DOCUMENT, T.TRANSORT, T.DATE, T.NUMBER, T.ACCOUNT, " + Sql;

            // The six transaction columns and eight line columns fill the fourteen listed columns
            // in order.
            Sql = "INSERT INTO ONEX." + TableName + " (TRANS, DOCUMENT, TRANSORT, DATE, NUMBER, ACCOUNT, GOODS, DIVISION, " + "QUANTITY, QINP, AMOUNT, DISCOUNT, COST, MARGIN) " + Sql;

            return Sql;
        }

        /// <summary>
        /// Runs the inventory transaction report. It rebuilds the work table, inserts one row per
        /// line, fills account and goods names, optionally drops cash-account rows, computes margin
        /// percent and reads five totals. The report window receives TableName and the totals but
        /// no DataTable.
        /// </summary>
        public async Task<bool> ITransAsync()
        {
            bool Result = false;
            string Sql;

            DateTime FromDate;
            DateTime ToDate;

            SqlConnection Connection = null;

            // Table is not used by this report. Caption is cleared because AddFilters appends to
            // it.
            Table = "";
            Caption = "";
            StartWait();

            try
            {
                FromDate = From.Date.Value.GetJustDate();
                ToDate = To.Date.Value.GetJustDate();

                if (FromDate > ToDate)
                {
                    throw new DorlenoException("Invalid Period !");
                }

                Caption = FromDate.ToString(Settings.Global.DateFormatString) + " To " + ToDate.ToString(Settings.Global.DateFormatString);

                Caption += "\nTransaction Type : " + DocumentList[Documents.SelectedIndex].Name;

                Connection = await ConnectionString.GetConnectionAsync();

                Sql = "IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ";

                SqlCommand Command = new SqlCommand(Sql, Connection);

                Command.CommandTimeout = 0;

                await Command.ExecuteNonQueryAsync();

                Sql = BuildTable();

                Command.CommandText = Sql;
                
                await Command.ExecuteNonQueryAsync();

                Sql = GetTransSql();

                Command.CommandText = Sql;

                Command.Parameters.AddWithValue("@FROM", FromDate);
                Command.Parameters.AddWithValue("@TO", ToDate);
                Command.Parameters.AddWithValue("@NET", "N");
                
                await Command.ExecuteNonQueryAsync();

                Command.Parameters.Clear();

                // Copies the account name and CASH flag, which the cash delete below needs.
                Command.CommandText = "UPDATE ONEX." + TableName + " SET ACCOUNTNAME = A.NAME, CASH = A.CASH " + "FROM ONEX." + TableName + " AS R INNER JOIN ONEX.ACCOUNT AS A ON R.ACCOUNT = A.ID";

                await Command.ExecuteNonQueryAsync();

                if (Cash.IsChecked == true)
                {
                    Command.CommandText = "DELETE FROM ONEX." + TableName + " WHERE CASH = 'Y';";
                    await Command.ExecuteNonQueryAsync();
                }

                // The unit name follows the row's DIVISION flag, so UNITNAME names the unit that
                // QUANTITY is stated in. Rows whose goods or unit has no match keep the empty
                // default.
                Command.CommandText = "UPDATE ONEX." + TableName + " SET GOODSNAME = G.NAME, UNITNAME = IIF(R.DIVISION = 'N', U.UNIT, U.DIVISION) " + "FROM ONEX." + TableName + " AS R INNER JOIN ONEX.GOODS AS G ON R.GOODS = G.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID;";

                await Command.ExecuteNonQueryAsync();

                if (DId == 7)
                {
                    Command.CommandText = "UPDATE ONEX." + TableName + " SET MPERCENT = (MARGIN * 100) / COST WHERE COST > 0";

                    await Command.ExecuteNonQueryAsync();
                }

                Command.Parameters.Clear();

                // The quantity total is read from QINP, the column that GetTransSql converts for
                // every row.
                Quantity = 0;

                Sql = "SELECT SUM(QINP) FROM ONEX." + TableName;

                Command.CommandText = Sql;
                var Ret = await Command.ExecuteScalarAsync();

                if (Ret != DBNull.Value)
                {
                    Quantity = (decimal)Ret;
                }

                Amount = 0;

                Sql = "SELECT SUM(AMOUNT) FROM ONEX." + TableName;

                Command.CommandText = Sql;
                Ret = await Command.ExecuteScalarAsync();

                if (Ret != DBNull.Value)
                {
                    Amount = (decimal)Ret;
                }

                Discount = 0;

                Sql = "SELECT SUM(DISCOUNT) FROM ONEX." + TableName;

                Command.CommandText = Sql;
                Ret = await Command.ExecuteScalarAsync();

                if (Ret != DBNull.Value)
                {
                    Discount = (decimal)Ret;
                }

                Cost = 0;

                Sql = "SELECT SUM(COST) FROM ONEX." + TableName;

                Command.CommandText = Sql;
                Ret = await Command.ExecuteScalarAsync();

                if (Ret != DBNull.Value)
                {
                    Cost = (decimal)Ret;
                }

                TotalMargin = 0;

                Sql = "SELECT SUM(MARGIN) FROM ONEX." + TableName;

                Command.CommandText = Sql;
                Ret = await Command.ExecuteScalarAsync();

                if (Ret != DBNull.Value)
                {
                    TotalMargin = (decimal)Ret;
                }

                Result = true;
            }

            catch (Exception E1)
            {
                Result = false;

                ExceptionMessage.ShowError(E1, Title);
            }

            finally
            {
                ConnectionString.CloseConnection(Connection);

                StopWait();
            }

            if (Result == true)
            {
                CustomReportTrans R = new CustomReportTrans();

                R.DId = DId;
                R.TableName = TableName;

                R.Caption = Caption;

                R.Quantity = Quantity;
                R.Amount = Amount;
                R.Discount = Discount;
                R.Cost = Cost;
                R.TotalMargin = TotalMargin;

                R.Owner = this;

                R.ShowDialog();
            }

            return Result;
        }

        /// <summary>
        /// Runs the financial transaction report. Without an account filter it first fills
        /// AccountTable with the qualifying accounts, optionally without cash accounts, and then
        /// copies matching FINTRANS rows into the work table. With an account filter it copies only
        /// that account's rows. No totals are read, so the report window gets only TableName and
        /// Caption.
        /// </summary>
        public async Task<bool> FTransAsync()
        {
            bool Result = false;
            string Sql;

            DateTime FromDate;
            DateTime ToDate;

            SqlConnection Connection = null;

            Caption = "";
            StartWait();

            try
            {
                FromDate = From.Date.Value.GetJustDate();
                ToDate = To.Date.Value.GetJustDate();

                if (FromDate > ToDate)
                {
                    throw new DorlenoException("Invalid Period !");
                }

                // Route and salesman filters are cleared when an account is chosen, so only the
                // account decides the rows.
                if (Account.ID > 0)
                {
                    Route.ResetData();
                    Salesman.ResetData();
                }

                Caption = FromDate.ToString(Settings.Global.DateFormatString) + " To " + ToDate.ToString(Settings.Global.DateFormatString);

                Caption += "\nTransaction Type : " + DocumentList[Documents.SelectedIndex].Name;

                Connection = await ConnectionString.GetConnectionAsync();

                Sql = "IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ";

                SqlCommand Command = new SqlCommand(Sql, Connection);

                Command.CommandTimeout = 0;

                await Command.ExecuteNonQueryAsync();

                Sql = "IF OBJECT_ID('ONEX." + AccountTable + "','U') IS NOT NULL DROP TABLE ONEX." + AccountTable + "; ";
                Command.CommandText = Sql;

                await Command.ExecuteNonQueryAsync();

                Sql = BuildTable();

                Command.CommandText = Sql;

                await Command.ExecuteNonQueryAsync();

                // Holds just the qualifying account IDs and their CASH flag, for the IN subquery
                // below.
                Sql = "CREATE TABLE ONEX." + AccountTable + " " + "(ACCOUNT INT DEFAULT 0, " + "CASH CHAR(1) DEFAULT 'N')";

                Command.CommandText = Sql;

                await Command.ExecuteNonQueryAsync();

                // Same choice of accounts as in FSummaryAsync: by ACCOUNTINFO when a route or
                // salesman is set, otherwise by activity in the period.
                if (Account.ID == 0)
                {
                    if (Route.ID > 0 || Salesman.ID > 0)
                    {
                        Sql = "INSERT INTO ONEX." + AccountTable + " (ACCOUNT, CASH) " + "SELECT A.ID, A.CASH " + "FROM ONEX.ACCOUNT AS A INNER JOIN ONEX.ACCOUNTINFO AS I " + "ON I.ACCOUNT = A.ID WHERE A.TYPE NOT IN ('I', 'A')";

                        if (Route.ID > 0)
                        {
                            Sql += " AND I.ROUTE = " + Route.ID.ToString();

                            Caption += "\nRoute or Area : " + Route.EntityName;
                        }

                        if (Salesman.ID > 0)
                        {
                            Sql += " AND I.SALESMAN = " + Salesman.ID.ToString();

                            Caption += "\nSalesman : " + Salesman.EntityName;
                        }
                    }

                    else
                    {
                        Sql = "INSERT INTO ONEX." + AccountTable + " (ACCOUNT, CASH) SELECT ID, CASH FROM ONEX.ACCOUNT " + "WHERE TYPE NOT IN ('I', 'A') AND ID IN " + "(SELECT DISTINCT F.ACCOUNT FROM ONEX.TRANS AS T INNER JOIN ONEX.FINTRANS AS F ON T.ID = F.TRANS " + "WHERE T.DATE >= @FROM AND T.DATE <= @TO AND T.TYPE = 'R' AND T.DOCUMENT = " + DId.ToString() + ")";

                        Command.Parameters.AddWithValue("@FROM", FromDate);
                        Command.Parameters.AddWithValue("@TO", ToDate);
                    }

                    Command.CommandText = Sql;

                    await Command.ExecuteNonQueryAsync();

                    // Removing cash accounts from the list keeps their rows out of the insert
                    // below.
                    if (Cash.IsChecked == true)
                    {
                        Command.CommandText = "DELETE FROM ONEX." + AccountTable + " WHERE CASH = 'Y';";
                        await Command.ExecuteNonQueryAsync();
                    }
                }

                else
                {
                    Caption += "\nAccount : " + Account.EntityName;
                }

                Command.Parameters.Clear();

                // Financial transaction rows go into the work table with their debit and credit.
                // If a specific account is chosen, only that account is used and the work account
                // list is left empty.
                Sql = "INSERT INTO ONEX." + TableName + "(TRANS, DOCUMENT, TRANSORT, DATE, NUMBER, ACCOUNT, DEBIT, CREDIT) SELECT " + "T.ID, T.DOCUMENT, T.TRANSORT, T.DATE, T.NUMBER, F.ACCOUNT, F.DEBIT, F.CREDIT FROM " + "ONEX.TRANS AS T INNER JOIN ONEX.FINTRANS AS F ON T.ID = F.TRANS WHERE T.DATE >= @FROM AND T.DATE <= @TO AND T.TYPE = 'R' AND T.DOCUMENT = " + DId.ToString() + (Account.ID == 0 ? " AND F.ACCOUNT IN (SELECT ACCOUNT FROM ONEX." + AccountTable + ")" : " AND F.ACCOUNT = " + Account.ID.ToString()) + (Location > 0 ? " AND T.LOCATION = " + Location.ToString() : "") + ";";

                // Safe to add again here, because the parameters were cleared just above.
                Command.Parameters.AddWithValue("@FROM", FromDate);
                Command.Parameters.AddWithValue("@TO", ToDate);

                Command.CommandText = Sql;

                await Command.ExecuteNonQueryAsync();

                Command.Parameters.Clear();

                // Fills ACCOUNTNAME for the report, which reads the work table by name.
                Command.CommandText = "UPDATE ONEX." + TableName + " SET ACCOUNTNAME = A.NAME " + "FROM ONEX." + TableName + " AS R INNER JOIN ONEX.ACCOUNT AS A ON R.ACCOUNT = A.ID";

                await Command.ExecuteNonQueryAsync();

                Result = true;
            }

            catch (Exception E1)
            {
                Result = false;
                ExceptionMessage.ShowError(E1, Title);
            }

            finally
            {
                ConnectionString.CloseConnection(Connection);

                StopWait();
            }

            if (Result == true)
            {
                CustomReportTrans R = new CustomReportTrans();

                R.DId = DId;
                R.TableName = TableName;

                R.Caption = Caption;

                R.Owner = this;

                R.ShowDialog();
            }
            return Result;
        }

        /// <summary>
        /// Only shows the goods filter control. GoodsFilter reads its condition when the next
        /// inventory report runs.
        /// </summary>
        private void Filter_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Filter.Visibility = Visibility.Visible;
        }
    }
}

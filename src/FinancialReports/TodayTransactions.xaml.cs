/*
 * Builds a filtered report of transactions from ONEX.TRANS in a scratch table and shows it in a
 * grid with a total of the amounts. On load, the window drops and recreates that table, fills the
 * filter lists (document types, subdocuments, supply types, users, sessions), and binds the grid
 * columns to the table. DrawReportAsync empties the table and inserts the rows chosen by GetSQL
 * from the current filters. It then sums AMOUNT into the grid footer and resets the grid. The
 * session list depends on the chosen user and the date range. The Started flag keeps
 * selection-change handlers idle until loading is done.
 */
using System.Collections.Generic;
using System;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Runtime;
using System.Threading.Tasks;
using Dorleno.Locations;
using Microsoft.Data.SqlClient;

namespace Dorleno.FinancialReports
{
    public partial class TodayTransactions : Window
    {
        /// <summary>
        /// Only documents with ID 4 to 11 are kept here, and this list is bound to TTypes.
        /// </summary>
        private List<Document> Documents;
        private List<SupplyType> SupplyTypes;
        /// <summary>
        /// This is an ObservableCollection, so Clear and Add in AddSubdocuments update the bound
        /// combo box without rebinding it.
        /// </summary>
        private ObservableCollection<SubDocument> SubDocuments;
        /// <summary>
        /// Users and Sessions each end with an ID 0 entry that means no filter, and that entry is
        /// selected by default.
        /// </summary>
        private ObservableCollection<GeneralClass> Users;
        private ObservableCollection<GeneralClass> Sessions;
        /// <summary>
        /// A value of 0 means all locations, and GetSQL adds a location condition only when this is
        /// above 0.
        /// </summary>
        public int Location = Settings.Location;
        public bool IsPeriod = false;
        /// <summary>
        /// Setting SelectedIndex during Window_Loaded fires the selection handlers before
        /// SubDocuments and Sessions exist. This flag makes those handlers do nothing until loading
        /// ends, which avoids a null collection.
        /// </summary>
        public bool Started = false;
        /// <summary>
        /// This name is concatenated into every statement on the scratch table in the ONEX schema.
        /// </summary>
        string TableName = Utility.GetReportTableName("A");

        public TodayTransactions()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Hiding the control keeps Location at the Settings.Location default for users without
            // the permission.
            if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
            {
                ChangeLocation.Visibility = Visibility.Hidden;
            }
            HelpBox.ToolTip = Document.GetVisuals();
            // If today falls inside the settings period, both From and To are today. Otherwise
            // they span the whole period from StartDate to EndDate. The casts below assume both
            // settings are set.
            DateTime BusinessDay = DateExtension.GetJustDate(DateTime.Now);
            if (BusinessDay >= Settings.StartDate && BusinessDay <= Settings.EndDate)
            {
                From.OriginalDate = BusinessDay;
                To.OriginalDate = BusinessDay;
            }
            else
            {
                From.OriginalDate = DateExtension.GetJustDate(((DateTime)Settings.StartDate).Date);
                To.OriginalDate = DateExtension.GetJustDate(((DateTime)Settings.EndDate).Date);
            }
            AddContextMenu();
            Documents = new List<Document>();
            foreach (Document D in Settings.Documents)
            {
                if (D.ID > 3 && D.ID < 12)
                {
                    Documents.Add(D);
                }
            }
            TTypes.ItemsSource = Documents;
            // This selects the fourth filtered document, so the ID 4–11 range must contain at
            // least four documents. The handler it fires is ignored because Started is still
            // false.
            TTypes.SelectedIndex = 3;
            SubDocuments = new ObservableCollection<SubDocument>();
            Subdocument.ItemsSource = SubDocuments;
            // This call is made directly because Document_Selected was suppressed by Started
            // above.
            AddSubdocuments();
            SupplyTypes = new List<SupplyType>();
            foreach (SupplyType X in Settings.TaxSystem.SupplyTypes)
            {
                SupplyTypes.Add(X);
            }
            // The sentinel is appended last and selected, and GetSQL skips the supply type
            // condition for ID 0.
            SupplyTypes.Add(new SupplyType() { ID = 0, Name = "(All Supply Types)" });
            SupplyType.ItemsSource = SupplyTypes;
            SupplyType.SelectedIndex = SupplyTypes.Count - 1;
            Users = new ObservableCollection<GeneralClass>();
            User.ItemsSource = Users;
                        
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                // The old scratch table is dropped and the new one created from TableSql, so each
                // opening starts empty with the current column layout.
                SqlCommand Command = new SqlCommand("IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ", Connection);
                Command.ExecuteNonQuery();
                Command.CommandText = TableSql();
                Command.ExecuteNonQuery();
                // The same command and connection are reused to read the operators for the user
                // filter.
                Command.CommandText = "SELECT ID, NAME FROM ONEX.OPERATOR;";
                SqlDataAdapter SDA = new SqlDataAdapter(Command);
                DataSet DS = new DataSet();
                SDA.Fill(DS, "T");
                foreach (DataRow R in DS.Tables["T"].Rows)
                {
                    Users.Add(new GeneralClass() { ID = (int)R["ID"], Name = (string)R["NAME"] });
                }
                Users.Add(new GeneralClass() { ID = 0, Name = "(All Users)" });
                User.SelectedIndex = Users.Count - 1;
                // StartGrid must run after the table exists, because its SQLBrowse reads from that
                // table.
                StartGrid();
            }
            catch (Exception ex)
            {
                // If setup fails, the top panel is disabled so no report can run against a missing
                // table.
                WinExtension.Invalidate(this);
                TopPanel.IsEnabled = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            // The sessions list is created after the connection closes. GetSessions runs without
            // being awaited, and its errors are caught and shown inside it.
            Sessions = new ObservableCollection<GeneralClass>();
            Session.ItemsSource = Sessions;
            _ = GetSessions();

            // The handlers respond to selection changes only from here on.
            Started = true;
            PushFocus();
        }

        public void PushFocus()
        {
            TodayTransGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ExitWindow();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ExitWindow();
        }

        public void ExitWindow()
        {
            // Answering No keeps the window open and returns focus to the grid.
            MessageBoxResult Result = AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", Title, MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (Result == MessageBoxResult.Yes)
            {
                Close();
            }
            else
            {
                PushFocus();
            }
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// The dialog gets the shared ReturnValue with ID preset to the current location. After the
        /// modal dialog closes, R is read back and applied unless Cancelled is set.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue R = new ReturnValue();
            LocationSelection Temp = new LocationSelection();
            R.ID = Location;
            Temp.RetParams = R;
            Temp.Owner = this;
            Temp.ShowDialog();
            if (!R.Cancelled)
            {
                SetLocation(R);
            }
        }

        /// <summary>
        /// This only stores the choice, and GetSQL uses it on the next refresh.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        private void AddContextMenu()
        {
            FontFamilyConverter FFC = new FontFamilyConverter();

            // The two items share Menu_Click and are told apart by their Tag strings "Select" and
            // "All".
            ContextMenu CMenu = new();
            MenuItem MItem = new MenuItem();
            MItem.Header = "Select a Location";
            MItem.FontFamily = (FontFamily)FFC.ConvertFromString(CommonProperties.FontFamily);
            MItem.Tag = "Select";
            MItem.Click += new RoutedEventHandler(Menu_Click);
            CMenu.Items.Add(MItem);
            MItem = new MenuItem();
            MItem.Header = "Select All Locations";
            MItem.FontFamily = (FontFamily)FFC.ConvertFromString(CommonProperties.FontFamily);
            MItem.Tag = "All";
            MItem.Click += new RoutedEventHandler(Menu_Click);
            CMenu.Items.Add(MItem);
            ChangeLocation.ContextMenu = CMenu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any tag other than "Select" sets Location to 0 with the name "All", which drops the
            // location condition.
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue R = new ReturnValue();
                R.ID = 0;
                R.Name = "All";
                SetLocation(R);
            }
        }

        /// <summary>
        /// These columns match the INSERT column list in DrawReportAsync and the grid's field
        /// names. The identity ID serves as the grid primary key.
        /// </summary>
        public string TableSql()
        {
            StringBuilder SBuild = new StringBuilder("");
            SBuild.Append("CREATE TABLE ONEX." + TableName);
            SBuild.Append(" (ID INT IDENTITY PRIMARY KEY CLUSTERED,");
            SBuild.Append(" TRANS INT DEFAULT 0,");
            SBuild.Append(" TRANSORT VARCHAR(30) DEFAULT '',");
            SBuild.Append(" DATE DATETIME,");
            SBuild.Append(" DOCUMENT INT DEFAULT 0,");
            SBuild.Append(" LOCKED CHAR(1) DEFAULT 'N',");
            SBuild.Append(" MIXED CHAR(1) DEFAULT 'Y',");
            SBuild.Append(" NUMBER VARCHAR(20) DEFAULT '',");
            SBuild.Append(" ACCOUNT INT DEFAULT 0,");
            SBuild.Append(" AMOUNT DECIMAL(18,4) DEFAULT 0)");
            return SBuild.ToString();
        }

        private void Document_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                AddSubdocuments();
            }
        }

        public void AddSubdocuments()
        {
            // This reads TTypes.SelectedValue, so a document must be selected. The list is rebuilt
            // from Settings.SubDocuments that belong to that document.
            SubDocuments.Clear();
            foreach (SubDocument S in Settings.SubDocuments)
            {
                if (S.Document == ((Document)TTypes.SelectedValue).ID)
                {
                    SubDocuments.Add(S);
                }
            }
            SubDocuments.Add(new SubDocument() { ID = 0, Name = "(All Subdocuments)" });
            Subdocument.SelectedIndex = SubDocuments.Count - 1;
        }

        private void User_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                _ = GetSessions();
            }
        }

        private void Get_Sessions(object sender, RoutedEventArgs e)
        {
            _ = GetSessions();
        }

        /// <summary>
        /// For a chosen user (ID above 0), this loads sessions whose LOGIN is on or after From and
        /// before the day after To. For example, From = To = day D gives D 00:00 ≤ LOGIN &lt; D+1
        /// 00:00, so the whole last day is included. It returns true only if that query succeeded.
        /// </summary>
        public async Task<bool> GetSessions()
        {
            bool Ret = false;
            // For "(All Users)", only the sentinel is added, so no single session can be picked.
            Sessions.Clear();
            int ID = ((GeneralClass)User.SelectedValue).ID;
            if (ID > 0)
            {
                // The panels stay disabled during the query so the filters cannot change mid-load.
                // The finally block turns them back on.
                TopPanel.IsEnabled = false;
                BottomPanel.IsEnabled = false;
                SessionWait.Visibility = Visibility.Visible;
                SessionWait.StartWait();
                SqlConnection Connection = null;
                try
                {
                    Connection = await ConnectionString.GetConnectionAsync();
                    SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.SESSION WHERE OPERATOR = " + ID.ToString() + " AND LOGIN >= @FROM AND LOGIN < @TO ORDER BY LOGIN;", Connection);
                    Command.Parameters.AddWithValue("@FROM", (DateTime)From.Date);
                    Command.Parameters.AddWithValue("@TO", ((DateTime)To.Date).AddDays(1));
                    DataTable Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    foreach (DataRow R in Table.Rows)
                    {
                        // Each entry shows "login - logout", and the logout part is blank when
                        // LOGOUT is NULL.
                        Sessions.Add(new GeneralClass() { ID = (int)R["ID"], Name = ((DateTime)R["LOGIN"]).ToString(Settings.Global.DateTimeFormatString) + " - " + (R["LOGOUT"] == DBNull.Value ? "" : ((DateTime)R["LOGOUT"]).ToString(Settings.Global.DateTimeFormatString)) });
                    }
                    Ret = true;
                }
                catch (Exception ex)
                {
                    Ret = false;
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                    SessionWait.StopWait();
                    SessionWait.Visibility = Visibility.Hidden;
                    TopPanel.IsEnabled = true;
                    BottomPanel.IsEnabled = true;
                }
            }
            // The sentinel is added on success, on failure, and when there is no user.
            Sessions.Add(new GeneralClass() { ID = 0, Name = "(All Sessions)" });
            Session.SelectedIndex = Sessions.Count - 1;
            return Ret;
        }

        private void Account_Selected(object sender, RoutedEventArgs e)
        {
            // Picking a specific account hides the cash/credit choice, because in GetSQL the
            // account condition replaces it.
            CashCreditPanel.Visibility = (Account.ID > 0 ? Visibility.Hidden : Visibility.Visible);
        }

        /// <summary>
        /// Columns appear in the order they are added. Columns with a Function take their values
        /// from those SQL expressions in the browse query, under the FieldName alias. The hidden
        /// columns carry the sort key, the transaction and document IDs, and the primary key.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn DGC;
            DGC = new DGridColumn(DGridColumnType.TextBox, TodayTransGrid);
            DGC.DataType = DGridDataType.DateTime;
            DGC.Header = "Date";
            DGC.Footer = "";
            DGC.FieldName = "DATE";
            DGC.FormatString = Settings.Global.DateFormatString;
            TodayTransGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TodayTransGrid);
            DGC.DataType = DGridDataType.String;
            DGC.Header = "Type";
            DGC.ToolTip = "Document Type";
            DGC.Footer = "";
            DGC.FieldName = "DTYPE";
            DGC.Function = "ONEX.GETDTYPE (DOCUMENT) AS DTYPE";
            TodayTransGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.CheckBox, TodayTransGrid);
            DGC.DataType = DGridDataType.String;
            DGC.Header = "L";
            DGC.Footer = "";
            DGC.ToolTip = "Locked";
            DGC.FieldName = "LOCKED";
            // Only "Y" shows as checked, and any other LOCKED value shows unchecked.
            DGC.GetBool = delegate (String b)
            {
                if (b == "Y")
                    return true;
                return false;
            };
            DGC.HorizontalContentAlignment = HorizontalAlignment.Center;
            TodayTransGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TodayTransGrid);
            DGC.DataType = DGridDataType.String;
            DGC.Header = "Number";
            DGC.Footer = "";
            DGC.FieldName = "NUMBER";
            TodayTransGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TodayTransGrid);
            DGC.DataType = DGridDataType.String;
            DGC.Header = "Particulars";
            DGC.Footer = "";
            DGC.FieldName = "PART";
            DGC.Function = "ONEX.GETTRANSACCOUNT (ACCOUNT, MIXED) AS PART";
            TodayTransGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TodayTransGrid);
            DGC.DataType = DGridDataType.Decimal;
            DGC.Header = "Amount";
            DGC.Footer = "";
            DGC.FieldName = "AMOUNT";
            DGC.FormatString = Settings.Global.NumberFormat;
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            TodayTransGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TodayTransGrid);
            DGC.DataType = DGridDataType.String;
            DGC.Header = "Name";
            DGC.Footer = "";
            DGC.FieldName = "CUSTOMER";
            DGC.Function = "ONEX.GETTRANSNAME(TRANS) AS CUSTOMER";
            TodayTransGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TodayTransGrid);
            DGC.DataType = DGridDataType.String;
            DGC.Header = "SORT";
            DGC.Footer = "";
            DGC.FieldName = "TRANSORT";
            // The grid sorts on TRANSORT, which GetSQL fills with the text concatenation of
            // DATESORT and NUMBER.
            DGC.IsSortColumn = true;
            DGC.Hidden = true;
            TodayTransGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TodayTransGrid);
            DGC.DataType = DGridDataType.Integer;
            DGC.Header = "T";
            DGC.Footer = "";
            DGC.FieldName = "TRANS";
            DGC.Hidden = true;
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            TodayTransGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TodayTransGrid);
            DGC.DataType = DGridDataType.Integer;
            DGC.Header = "D";
            DGC.Footer = "";
            DGC.FieldName = "DOCUMENT";
            DGC.Hidden = true;
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            TodayTransGrid.Columns.Add(DGC);

            DGC = new DGridColumn(DGridColumnType.TextBox, TodayTransGrid);
            DGC.DataType = DGridDataType.Integer;
            DGC.Header = "ID";
            DGC.Footer = "";
            DGC.FieldName = "ID";
            DGC.IsPrimaryKey = true;
            DGC.Hidden = true;
            DGC.HorizontalContentAlignment = HorizontalAlignment.Right;
            TodayTransGrid.Columns.Add(DGC);

            // The browse reads the scratch table, not ONEX.TRANS directly, so the grid shows only
            // what the last DrawReportAsync inserted.
            TodayTransGrid.BrowseData = new SQLBrowse(TodayTransGrid, ConnectionString.Database, "ONEX." + TableName, null, null);
            TodayTransGrid.Start();
        }

        public string GetSQL()
        {
            IsPeriod = false;
            int OperatorID = ((GeneralClass)User.SelectedValue).ID;
            int SessionID = ((GeneralClass)Session.SelectedValue).ID;
            StringBuilder SQL = new StringBuilder("SELECT T.ID AS TRANS, CONCAT(T.DATESORT, T.NUMBER) AS TRANSORT, T.DATE, T.DOCUMENT, T.LOCKED, T.MIXED, T.NUMBER, T.ACCOUNT, T.AMOUNT FROM ONEX.TRANS AS T ");
            // Example with user 5 and no session: both joins are added, then the date range and
            // S.OPERATOR = 5. Example with session 12: only TRANSINFO is joined, with I.CSESSION =
            // 12 and no date parameters.
            if (OperatorID > 0 || SessionID > 0)
            {
                SQL.Append("INNER JOIN ONEX.TRANSINFO AS I ON T.ID = I.TRANS ");
                if (SessionID == 0)
                {
                    SQL.Append("INNER JOIN ONEX.SESSION AS S ON S.ID = I.CSESSION ");
                }
            }
            SQL.Append("WHERE T.TYPE = 'R' AND ");
            if (SessionID > 0)
            {
                SQL.Append("I.CSESSION = " + SessionID.ToString());
            }
            else
            {
                // Both bounds are inclusive, and DrawReportAsync binds them as date-only values.
                SQL.Append("T.DATE >= @FROM AND T.DATE <= @TO");
                IsPeriod = true;
            }
            SQL.Append(" AND T.DOCUMENT = " + ((Document)TTypes.SelectedValue).ID.ToString());
            if (((SubDocument)Subdocument.SelectedValue).ID != 0)
            {
                SQL.Append(" AND T.SUBDOCUMENT = " + ((SubDocument)Subdocument.SelectedValue).ID.ToString());
            }
            if (((SupplyType)SupplyType.SelectedValue).ID != 0)
            {
                SQL.Append(" AND T.SUPPLYTYPE = " + ((SupplyType)SupplyType.SelectedValue).ID.ToString());
            }
            if (Account.ID > 0)
            {
                SQL.Append(" AND T.ACCOUNT = " + Account.ID.ToString());
            }
            else
            {
                // Index 0 adds ONEX.ISCASH(T.ACCOUNT) = 'Y', index 1 adds 'N', and any higher
                // index adds no cash/credit condition.
                if (CashCredit.SelectedIndex < 2)
                {
                    SQL.Append(" AND ONEX.ISCASH(T.ACCOUNT) = '" + (CashCredit.SelectedIndex == 0 ? "Y" : "N") + "'");
                }
            }
            if (Salesman.ID > 0)
            {
                SQL.Append(" AND T.SALESMAN = " + Salesman.ID.ToString());
            }
            if (OperatorID > 0 && SessionID == 0)
            {
                SQL.Append(" AND S.OPERATOR = " + OperatorID.ToString());
            }
            if (Till.Amount > 0)
            {
                // The till amount is truncated to an int before being compared with T.TILL.
                SQL.Append(" AND T.TILL = " + ((int)Till.Amount).ToString());
            }
            if (Location > 0)
            {
                SQL.Append(" AND T.LOCATION = " + Location.ToString());
            }
            return SQL.ToString();
        }

        /// <summary>
        /// The period is checked, the scratch table emptied, and the filtered rows inserted. The
        /// AMOUNT total then goes into the footer. The grid reset and status time happen only when
        /// every step succeeded, and the panels are re-enabled in all cases.
        /// </summary>
        public async Task<bool> DrawReportAsync()
        {
            bool Ret = false;
            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;
            try
            {
                // A From date after To throws here, and the catch below shows the error without
                // touching the table.
                if (DateExtension.GetJustDate(From.Date.Value.Date) > DateExtension.GetJustDate(To.Date.Value.Date))
                {
                    throw new DorlenoException("Invalid Period !");
                }
                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + TableName, Connection);
                // A CommandTimeout of 0 means no time limit for the delete and the insert.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                // GetSQL is called here, before IsPeriod is read on the next lines, because it
                // sets that flag.
                string SQL = "INSERT INTO ONEX." + TableName + " (TRANS, TRANSORT, DATE, DOCUMENT, LOCKED, MIXED, NUMBER, ACCOUNT, AMOUNT) " + GetSQL();
                Command.CommandText = SQL;
                Command.CommandTimeout = 0;
                if (IsPeriod)
                {
                    Command.Parameters.AddWithValue("@FROM", DateExtension.GetJustDate(From.Date.Value.Date));
                    Command.Parameters.AddWithValue("@TO", DateExtension.GetJustDate(To.Date.Value.Date));
                }
                await Command.ExecuteNonQueryAsync();
                // The date parameters are cleared so the SUM query runs on the same command
                // without stray parameters.
                Command.Parameters.Clear();
                SQL = "SELECT SUM(AMOUNT) AS AMOUNT FROM ONEX." + TableName;
                Command.CommandText = SQL;
                DataTable Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                // On an empty table, SUM returns NULL, so the footer shows 0.
                decimal Amount = 0;
                if (Table.Rows.Count == 1)
                {
                    DataRow R = Table.Rows[0];
                    if (R["AMOUNT"] != DBNull.Value)
                    {
                        Amount = (decimal)R["AMOUNT"];
                    }
                }
                TodayTransGrid.GetColumn("AMOUNT").Footer = Amount.ToString(Settings.Global.NumberFormat);
                Ret = true;
            }
            catch (Exception ex)
            {
                Ret = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }
            if (Ret)
            {
                // The grid is refreshed from the table only after a successful fill and after the
                // connection is closed.
                TodayTransGrid.Reset();
                StatusBox.Text = Utility.GetUpdatedTime();
            }
            PushFocus();
            return Ret;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _ = DrawReportAsync();
        }

        /// <summary>
        /// This reads TRANS and DOCUMENT from the current row and throws DataReadError if either is
        /// missing. The document view opens only when both IDs are above 0. Focus returns to the
        /// grid in every case.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (TodayTransGrid.HasRows())
            {
                try
                {
                    int ID = 0;
                    int DocumentID = 0;
                    FieldValue FV = TodayTransGrid.GetCurrentFieldValue("TRANS");
                    if (FV.Present)
                    {
                        ID = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    FV = TodayTransGrid.GetCurrentFieldValue("DOCUMENT");
                    if (FV.Present)
                    {
                        DocumentID = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    if (ID > 0 && DocumentID > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(DocumentID), DocumentClass.Regular, ID, this, true);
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

/*
 * Builds a per-card loyalty report in a SQL Server work table and shows it in a DGrid. On load the
 * window names the work table, drops and recreates it, and binds the grid to it. Each Refresh
 * empties the table, inserts per-card sale and return totals for the chosen period and location,
 * then fills in card details, net points and a sort key with follow-up UPDATE statements. The
 * work-table name and the location filter are fields shared by every query. From the current row
 * it can load one card's transactions into a RedeemPoints dialog, and a data administrator can
 * rebuild every card's stored POINTS and then reload the report.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using Dorleno.Locations;

namespace Dorleno.FinancialReports
{
    public partial class CardPoints : Window
    {
        /// <summary>
        /// Name of the work table, set once in Window_Loaded and concatenated after the ONEX schema
        /// prefix by every statement and by the grid's SQLBrowse, so it must be set before
        /// CreateTable or StartGrid runs.
        /// </summary>
        public string CardTable;
        /// <summary>
        /// Location filter for GetSql, where 0 means all locations because the filter is only added
        /// when the value is above zero; "Select All Locations" sets it to 0.
        /// </summary>
        public int Location = Settings.Location;
        public CardPoints()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// The order matters: CardTable is assigned first because CreateTable and StartGrid both
        /// build names from it, and the table must exist before the grid's SQLBrowse points at it.
        /// No data is loaded here, so the grid stays empty until Refresh is clicked.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;
            try
            {
                CardTable = Utility.GetReportTableName("A");
                From.OriginalDate = Settings.StartDate;
                To.OriginalDate = Utility.GetReportDate();
                // The Reset Points button is only usable by data administrators, because
                // ResetPointsAsync overwrites POINTS on every card.
                RButton.IsEnabled = Settings.Global.IsDataAdministrator;
                AddContextMenu();
                Connection = ConnectionString.GetConnection();
                CreateTable(Connection);
                StartGrid();
            }
            catch (Exception ex)
            {
                // Any failure, including the SQL in CreateTable, is shown to the user rather than
                // thrown, and the window stays open.
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Drops any existing work table with this name and then creates it again on the same
        /// connection, reusing one command for both statements. Because of the drop, every load
        /// starts from an empty table with the current column layout.
        /// </summary>
        public void CreateTable(SqlConnection Connection)
        {
            SqlCommand Command = new SqlCommand("IF OBJECT_ID('ONEX." + CardTable + "','U') IS NOT NULL DROP TABLE ONEX." + CardTable + "; ", Connection);
            // A timeout of 0 lets the statement run with no time limit.
            Command.CommandTimeout = 0;
            Command.ExecuteNonQuery();
            Command.CommandText = BuildCardReport();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Column layout shared with GetPointsAsync and StartGrid: CARD is the card ID,
        /// SA/SAAMT/SAPOINTS hold the count, amount and points of document codes 7 and 8, and
        /// SR/SRAMT/SRPOINTS those of code 9. The points columns use DECIMAL(18,4), which the grid
        /// matches with Decimals = 4. SORTCOL is text so one column can sort by name or by points.
        /// </summary>
        public string BuildCardReport()
        {
            return "CREATE TABLE ONEX." + CardTable + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, CARD INT DEFAULT 0, NAME VARCHAR(50) DEFAULT '', CODE VARCHAR(20) DEFAULT '', DATE DATETIME, MOBILE VARCHAR(50) DEFAULT '', ACTIVE CHAR(1) DEFAULT 'N', POINTS DECIMAL(18,4) DEFAULT 0, SA INT DEFAULT 0, SAAMT DECIMAL(18,4) DEFAULT 0, SAPOINTS DECIMAL(18,4) DEFAULT 0, SR INT DEFAULT 0, SRAMT DECIMAL(18,4) DEFAULT 0, SRPOINTS DECIMAL(18,4) DEFAULT 0, NETPOINTS DECIMAL(18,4) DEFAULT 0, SORTCOL VARCHAR(50) DEFAULT '')";
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        /// <summary>
        /// Asks before closing; if the user answers No, focus goes back to the grid.
        /// </summary>
        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                Close();
            }
            else
            {
                PushFocus();
            }
        }

        public void PushFocus()
        {
            CardGrid.Focus();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// The current Location is passed in through a ReturnValue, and the choice is read back
        /// from that same object once the modal dialog closes. A cancelled dialog leaves Location
        /// and the label unchanged.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue R = new ReturnValue();
            LocationSelection S = new LocationSelection();
            R.ID = Location;
            S.RetParams = R;
            S.Owner = this;
            S.ShowDialog();
            if (!R.Cancelled)
            {
                SetLocation(R);
            }
        }

        /// <summary>
        /// Only stores the choice; the report is not rebuilt until the next Refresh.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Adds a right-click menu to the location icon with two items. Menu_Click tells them apart
        /// by their Tag strings "Select" and "All", so a new item needs a Tag and a matching branch
        /// there.
        /// </summary>
        private void AddContextMenu()
        {
            System.Windows.Media.FontFamilyConverter FC = new System.Windows.Media.FontFamilyConverter();
            System.Windows.Controls.ContextMenu M = new System.Windows.Controls.ContextMenu();
            System.Windows.Controls.MenuItem Item = new System.Windows.Controls.MenuItem();
            Item.Header = "Select a Location";
            // The menu items get the application font by converting the configured font family
            // name, since context menus do not pick up the window's font.
            Item.FontFamily = (System.Windows.Media.FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            Item.Tag = "Select";
            Item.Click += new RoutedEventHandler(Menu_Click);
            M.Items.Add(Item);
            Item = new System.Windows.Controls.MenuItem();
            Item.Header = "Select All Locations";
            Item.FontFamily = (System.Windows.Media.FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            Item.Tag = "All";
            Item.Click += new RoutedEventHandler(Menu_Click);
            M.Items.Add(Item);
            ChangeLocation.ContextMenu = M;
            ChangeLocation.ToolTip = "Select Location." + "\n" + "To display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            if ((string)((System.Windows.Controls.MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                // "All locations" is shown as ID 0, which GetSql treats as no location filter.
                ReturnValue V = new ReturnValue();
                V.ID = 0;
                V.Name = "All";
                SetLocation(V);
            }
        }

        public string GetSql()
        {
            string Sql = "SELECT T.CARDHOLDER AS CARD, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, 1, 0)) AS SA, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, T.AMOUNT, 0)) AS SAAMT, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, I.POINTS, 0)) AS SAPOINTS, SUM(IIF(T.DOCUMENT = 9, 1, 0)) AS SR, SUM(IIF(T.DOCUMENT = 9, T.AMOUNT, 0)) AS SRAMT, SUM(IIF(T.DOCUMENT = 9, I.POINTS, 0)) AS SRPOINTS FROM ONEX.TRANS AS T INNER JOIN ONEX.TRANSINFO AS I ON T.ID = I.TRANS WHERE T.CARDHOLDER > 0 AND T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END AND T.DOCUMENT >= 7 AND T.DOCUMENT <= 9";
            if (Location > 0)
            {
                Sql += " AND T.LOCATION = " + Location.ToString();
            }
            // Grouping by cardholder gives one report row per card that has at least one
            // qualifying transaction; cards with none in the period are absent.
            Sql += " GROUP BY T.CARDHOLDER";
            return Sql;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            GetPointsAsync();
        }

        /// <summary>
        /// Disabling the whole window stops a second click from starting overlapping queries on the
        /// work table while the spinner and message are shown; StopWait undoes all four steps.
        /// </summary>
        public void StartWait()
        {
            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Wait.Visibility = Visibility.Hidden;
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
        }

        /// <summary>
        /// Rebuilds the report in five statements on one connection: empty the table, insert the
        /// aggregates from GetSql, copy card details from CARDHOLDER, compute NETPOINTS, then
        /// compute SORTCOL. The date check runs before the connection is opened, and an empty date
        /// box throws when .Value is read. Either error ends in the catch, which shows the message,
        /// and the grid is still reset after the finally block. Returns whether every step ran,
        /// which ResetPointsAsync passes on.
        /// </summary>
        public async Task<bool> GetPointsAsync()
        {
            bool Status = false;
            StartWait();
            SqlConnection Connection = null;
            try
            {
                // Both bounds are reduced to dates only and used inclusively, so From equal to To
                // gives a one-day report.
                DateTime FromDate = DateExtension.GetJustDate(From.Date.Value.Date);
                DateTime ToDate = DateExtension.GetJustDate(To.Date.Value.Date);
                if (FromDate > ToDate)
                {
                    throw new DorlenoException("Invalid Period !");
                }
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + CardTable, Connection);
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();
                // The INSERT takes its rows straight from the SELECT in GetSql, so no data passes
                // through the client.
                Command.CommandText = "INSERT INTO ONEX." + CardTable + " (CARD, SA, SAAMT, SAPOINTS, SR, SRAMT, SRPOINTS) " + GetSql();
                Command.Parameters.AddWithValue("@BEGIN", FromDate);
                Command.Parameters.AddWithValue("@END", ToDate);
                await Command.ExecuteNonQueryAsync();
                // Parameters are cleared because the following statements use none.
                Command.Parameters.Clear();
                // The inner join only updates rows whose CARD exists in CARDHOLDER; any other row
                // keeps the table defaults, such as an empty NAME. POINTS here is the card's
                // stored total, not a figure for the period.
                Command.CommandText = "UPDATE ONEX." + CardTable + " SET NAME = C.NAME, CODE = C.CODE, DATE = C.DATE, MOBILE = ONEX.CARDMOBILE(0, C.PEOPLE), ACTIVE = C.ACTIVE, POINTS = C.POINTS FROM ONEX." + CardTable + " AS R INNER JOIN ONEX.CARDHOLDER AS C ON R.CARD = C.ID;";
                await Command.ExecuteNonQueryAsync();
                // Net points for the period are sale points minus return points, for example 120.5
                // - 20 = 100.5.
                Command.CommandText = "UPDATE ONEX." + CardTable + " SET NETPOINTS = (SAPOINTS - SRPOINTS);";
                await Command.ExecuteNonQueryAsync();
                // The sort choice is read at refresh time, so changing it has no effect until
                // Refresh is clicked. Index 0 copies NAME, index 1 passes NETPOINTS and index 2
                // passes POINTS to ONEX.SORTSTRING with 'D', which turns the number into the text
                // that SORTCOL needs.
                Command.CommandText = "UPDATE ONEX." + CardTable + " SET SORTCOL = " + (SortOrder.SelectedIndex == 0 ? "NAME" : "ONEX.SORTSTRING(" + (SortOrder.SelectedIndex == 1 ? "NETPOINTS" : "POINTS") + ", 'D')") + ";";
                await Command.ExecuteNonQueryAsync();
                Status = true;
            }
            catch (Exception ex)
            {
                Status = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // Reloads the grid from the work table even when a step failed, so partly rebuilt data
            // can show; the time of this reload is shown beside the buttons.
            CardGrid.Reset();
            Updated.Text = Utility.GetUpdatedTime();
            PushFocus();
            return Status;
        }

        /// <summary>
        /// Defines the grid columns, whose FieldName values must match the work table's column
        /// names, then binds the grid to that table through SQLBrowse. CARD, SORTCOL and ID are
        /// hidden but still needed: GetTransactionsAsync reads CARD from the current row, SORTCOL
        /// orders the rows, and ID is the primary key.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, CardGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            CardGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.Footer = "";
            Column.FieldName = "CODE";
            CardGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Mobile";
            Column.Footer = "";
            Column.FieldName = "MOBILE";
            CardGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date";
            Column.Footer = "";
            Column.ToolTip = "Started Using From";
            Column.FieldName = "DATE";
            Column.FormatString = Settings.Global.DateFormatString;
            CardGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.CheckBox, CardGrid);
            Column.Header = "U";
            Column.ToolTip = "In Use";
            Column.Footer = "";
            Column.FieldName = "ACTIVE";
            // ACTIVE holds a single character, so only 'Y' shows as ticked and any other value
            // shows as unticked.
            Column.GetBool = (string L) => { return L == "Y" ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            CardGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Points";
            Column.ToolTip = "Earned Points";
            Column.Footer = "";
            Column.FieldName = "POINTS";
            Column.Decimals = 4;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CardGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "+";
            Column.ToolTip = "Number of Invoices" + "\n" + "and Debit Notes";
            Column.Footer = "";
            Column.FieldName = "SA";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CardGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "(+) Amount";
            Column.Footer = "";
            Column.ToolTip = "Total Amount";
            Column.FieldName = "SAAMT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CardGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "(+) Points";
            Column.Footer = "";
            Column.FieldName = "SAPOINTS";
            Column.Decimals = 4;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CardGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "-";
            Column.ToolTip = "Number of" + "\n" + "Credit Notes (Sales Returns)";
            Column.Footer = "";
            Column.FieldName = "SR";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CardGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "(-) Amount";
            Column.Footer = "";
            Column.ToolTip = "Total Amount";
            Column.FieldName = "SRAMT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CardGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "(-) Points";
            Column.Footer = "";
            Column.FieldName = "SRPOINTS";
            Column.Decimals = 4;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CardGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Net";
            Column.ToolTip = "Net Points" + "\n" + "Earned for the Period";
            Column.Footer = "";
            Column.FieldName = "NETPOINTS";
            Column.Decimals = 4;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CardGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "CID";
            Column.Footer = "";
            Column.FieldName = "CARD";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CardGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "S";
            Column.Footer = "";
            Column.FieldName = "SORTCOL";
            Column.Hidden = true;
            // Marking the hidden SORTCOL as the sort column makes the row order follow whatever
            // GetPointsAsync wrote there.
            Column.IsSortColumn = true;
            CardGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // The IDENTITY column from the work table serves as the grid's row key.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CardGrid.Columns.Add(Column);
            CardGrid.BrowseData = new SQLBrowse(CardGrid, ConnectionString.Database, "ONEX." + CardTable, null, null);
            CardGrid.Start();
        }

        /// <summary>
        /// The confirmation warns that all stored points are overwritten; the button is only
        /// enabled for data administrators.
        /// </summary>
        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            string Message = "Recalculate earned points" + "\n" +
                "from the available transactions." + "\n" +
                "This will overwrite all the existing earned points." + "\n" + "\n" +
                "Are you sure you want to proceed ?";
            if (AlertBox.MessageBoxEx(Message, (string)RButton.Content, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                ResetPointsAsync();
            }
        }

        /// <summary>
        /// Rewrites every card's POINTS from all of its qualifying transactions, with no period or
        /// location limit, then clamps negatives to zero and rebuilds the report through
        /// GetPointsAsync. The overall result is the result of that rebuild, and a message reports
        /// it whether the run succeeded or failed.
        /// </summary>
        public async Task<bool> ResetPointsAsync()
        {
            bool Status = false;
            StartWait();
            SqlConnection Connection = null;
            try
            {
                // For each card, codes 7 and 8 add unredeemed points and code 9 subtracts them.
                // For example, an invoice worth 50 points with 10 redeemed gives +40, and a return
                // worth 15 with none redeemed gives -15, so the card ends with 25.
                string Sql = "UPDATE ONEX.CARDHOLDER SET POINTS = (SELECT ISNULL(SUM(IIF(T.DOCUMENT <= 8, (I.POINTS - I.REDEEMED), -1 * (I.POINTS - I.REDEEMED))), 0) FROM ONEX.TRANS AS T INNER JOIN ONEX.TRANSINFO AS I ON T.ID = I.TRANS WHERE T.CARDHOLDER = CARDHOLDER.ID AND T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DOCUMENT >= 7 AND T.DOCUMENT <= 9);";
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(Sql, Connection);
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();
                // A card whose sum came out below zero, say -5, is set to 0, so stored points are
                // never negative after a reset.
                Sql = "UPDATE ONEX.CARDHOLDER SET POINTS = 0 WHERE POINTS < 0;";
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();
                // Refreshing here makes the report show the new POINTS values; errors inside it
                // are shown by GetPointsAsync itself and come back as false.
                Status = await GetPointsAsync();
            }
            catch (Exception ex)
            {
                Status = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            CardGrid.Reset();
            Updated.Text = Utility.GetUpdatedTime();
            AlertBox.MessageBoxEx("Process " + (Status ? "succeeded" : "failed") + " !", (string)RButton.Content, MessageBoxButton.OK, MessageBoxImage.Information);
            PushFocus();
            return Status;
        }

        /// <summary>
        /// Transactions are only loaded when the window passes IsValid and the grid has a current
        /// row to read.
        /// </summary>
        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && CardGrid.HasRows())
            {
                GetTransactionsAsync();
            }
            PushFocus();
        }

        /// <summary>
        /// Collects the current row's card details and the report period into a ReportParams, then
        /// loads that card's qualifying transactions into Params.T, ordered by TRANSORT. The
        /// RedeemPoints dialog opens only if everything succeeded.
        /// </summary>
        public async Task<bool> GetTransactionsAsync()
        {
            bool Status = false;
            StartWait();
            SqlConnection Connection = null;
            ReportParams Params = new ReportParams();
            try
            {
                Params.From = DateExtension.GetJustDate(From.Date.Value.Date);
                Params.To = DateExtension.GetJustDate(To.Date.Value.Date);
                // Each field must be present in the current row, or a data-read error is raised
                // and the dialog does not open. The casts assume the grid returns CARD as int,
                // POINTS as decimal and DATE as DateTime, matching the work table's column types.
                FieldValue Val = CardGrid.GetCurrentFieldValue("CARD");
                if (Val.Present)
                {
                    Params.ID = (int)Val.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                Val = CardGrid.GetCurrentFieldValue("NAME");
                if (Val.Present)
                {
                    Params.PointsCardName = (string)Val.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                Val = CardGrid.GetCurrentFieldValue("CODE");
                if (Val.Present)
                {
                    Params.Code = (string)Val.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                Val = CardGrid.GetCurrentFieldValue("MOBILE");
                if (Val.Present)
                {
                    Params.Mobile = (string)Val.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                Val = CardGrid.GetCurrentFieldValue("POINTS");
                if (Val.Present)
                {
                    Params.Points = (decimal)Val.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                Val = CardGrid.GetCurrentFieldValue("DATE");
                if (Val.Present)
                {
                    Params.Date = (DateTime)Val.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                // Uses the same filters as GetSql, limited to one card, but flips the sign of
                // POINTS and REDEEMED for code 9, so returns show as negative values in the
                // dialog.
                string Sql = "SELECT T.ID, T.DOCUMENT, T.DATE, D.DTYPE, T.NUMBER, A.NAME, T.AMOUNT, IIF(T.DOCUMENT != 9, I.POINTS, -1 * I.POINTS) AS POINTS, IIF(T.DOCUMENT != 9, I.REDEEMED, -1 * I.REDEEMED) AS REDEEMED FROM ONEX.TRANS AS T INNER JOIN ONEX.TRANSINFO AS I ON T.ID = I.TRANS INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID INNER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID WHERE T.CARDHOLDER = @CARD AND T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DOCUMENT >= 7 AND T.DOCUMENT <= 9 AND T.DATE >= @BEGIN AND T.DATE <= @END ORDER BY T.TRANSORT;";
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Cmd = new SqlCommand(Sql, Connection);
                Cmd.CommandTimeout = 0;
                Cmd.Parameters.AddWithValue("@CARD", Params.ID);
                Cmd.Parameters.AddWithValue("@BEGIN", Params.From);
                Cmd.Parameters.AddWithValue("@END", Params.To);
                // The adapter fills the table through AsyncSQL, so the window stays responsive
                // while the query runs.
                Params.T = await AsyncSQL.GetTable(new SqlDataAdapter(Cmd));
                Status = true;
            }
            catch (Exception ex)
            {
                Status = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            if (Status)
            {
                // The dialog is modal and owned by this window, and it gets the whole
                // ReportParams, including the loaded transaction table.
                RedeemPoints RP = new RedeemPoints();
                RP.Params = Params;
                RP.Owner = this;
                RP.ShowDialog();
            }
            PushFocus();
            return Status;
        }
    }
}

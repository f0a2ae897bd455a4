/*
 * Builds a loyalty card points report. On load it drops and recreates a working table, whose name
 * comes from Utility.GetReportTableName, and binds the grid to that table through SQLBrowse. A
 * refresh empties the table and inserts one row per card holder, with counts, amounts and points
 * summed from the transactions in the chosen period and location. Follow-up updates then fill in
 * card details, net points and a sort key. The reset action recomputes the balance stored on every
 * card holder before refreshing, and the transactions action loads the selected card's
 * transactions into a RedeemPoints dialog. CardTable and Location are shared state read by every
 * SQL builder here.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Dorleno.FinancialReports
{
    /// <summary>
    /// Interaction logic for CardPoints.xaml
    /// </summary>
    public partial class CardPoints : Window
    {
        /// <summary>
        /// Name of the working table, without the ONEX schema prefix. It is concatenated into every
        /// statement and into the grid's SQLBrowse source, so it must be assigned in Window_Loaded
        /// before CreateTable or StartGrid run.
        /// </summary>
        public string CardTable;
        /// <summary>
        /// Location filter for GetSql. A value of 0 means all locations (set by the "All" menu
        /// item), and any positive ID restricts the report to that location.
        /// </summary>
        public int Location = Settings.Location;

        public CardPoints()
        {
            InitializeComponent();
            // Runs after InitializeComponent so that the shared window settings apply to a window
            // whose XAML elements already exist.
            CommonProperties.SetWindowProperties(this);
        }

        #region WINDOW EVENTS

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SqlConnection? Connection = null;

            try
            {
                // Must come first, because CreateTable, StartGrid and every later query build
                // their SQL from CardTable.
                CardTable = Utility.GetReportTableName("A");
                From.OriginalDate = Settings.StartDate;
                To.OriginalDate = Utility.GetReportDate();

                // Only data administrators can trigger ResetPointsAsync, which rewrites the stored
                // points of all card holders.
                RButton.IsEnabled = Settings.Global.IsDataAdministrator;

                AddContextMenu();

                // One connection serves only the table creation. The grid reads through its own
                // SQLBrowse, so this connection is closed in finally whether setup succeeds or
                // not.
                Connection = ConnectionString.GetConnection();
                CreateTable(Connection);
                // Columns are defined only after the table exists, because SQLBrowse is bound to
                // it at the end of StartGrid.
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        #endregion

        #region TABLE

        /// <summary>
        /// Drops the working table if it already exists, then recreates it empty, reusing one
        /// command for both statements. This way each window load starts from a fresh schema and no
        /// rows from earlier use remain. A CommandTimeout of 0 lets the statements run without a
        /// time limit.
        /// </summary>
        public void CreateTable(SqlConnection Connection)
        {
            SqlCommand Command = new(@"IF OBJECT_ID('ONEX." + CardTable + @"','U') IS NOT NULL DROP TABLE ONEX." + CardTable + "; ", Connection)
            {
                CommandTimeout = 0
            };
            Command.ExecuteNonQuery();

            Command.CommandText = BuildCardReport();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the CREATE TABLE statement for the report table. The refresh INSERT supplies
        /// only CARD and the six SA/SR aggregates, so every other column keeps its default until
        /// the later UPDATEs. DATE has no default and stays NULL until then.
        /// </summary>
        public string BuildCardReport()
        {
            return @"CREATE TABLE ONEX." + CardTable + @" (ID INT IDENTITY PRIMARY KEY CLUSTERED, CARD INT DEFAULT 0, NAME VARCHAR(50) DEFAULT '', CODE VARCHAR(20) DEFAULT '', DATE DATETIME, MOBILE VARCHAR(50) DEFAULT '', ACTIVE CHAR(1) DEFAULT 'N', POINTS DECIMAL(18,4) DEFAULT 0, SA INT DEFAULT 0, SAAMT DECIMAL(18,4) DEFAULT 0, SAPOINTS DECIMAL(18,4) DEFAULT 0, SR INT DEFAULT 0, SRAMT DECIMAL(18,4) DEFAULT 0, SRPOINTS DECIMAL(18,4) DEFAULT 0, NETPOINTS DECIMAL(18,4) DEFAULT 0, SORTCOL VARCHAR(50) DEFAULT '')";
        }

        #endregion

        #region WINDOW CLOSING

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        /// <summary>
        /// Only a Yes answer closes the window. No and Cancel both return focus to the grid.
        /// </summary>
        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit" + "\n" + Title + " ?", "Exit", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) == MessageBoxResult.Yes)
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

        #endregion

        #region LOCATION

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// Opens the location picker modally, with R.ID preset to the current Location so the
        /// picker can start from it. The report's location changes only when the dialog is not
        /// cancelled.
        /// </summary>
        void GetLocation()
        {
            ReturnValue R = new();
            Dorleno.Locations.LocationSelection L = new()
            {
                RetParams = R,
                Owner = this

            };
            R.ID = Location;
            L.ShowDialog();

            if (!R.Cancelled)
            {
                SetLocation(R);
            }
        }

        /// <summary>
        /// Stores the chosen ID for GetSql and shows its name. The new location takes effect on the
        /// next refresh, not immediately.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Attaches a right-click menu with two items to the location control. Menu_Click tells
        /// them apart by their Tag strings, "Select" and "All", so a Tag change must be mirrored
        /// there.
        /// </summary>
        void AddContextMenu()
        {
            System.Windows.Media.FontFamilyConverter FC = new();
            ContextMenu CMenu = new();
            MenuItem Item = new();

            Item.Header = "Select a Location";
            Item.FontFamily = (FontFamily?)FC.ConvertFromString(CommonProperties.FontFamily);
            Item.Tag = "Select";
            Item.Click += Menu_Click;
            CMenu.Items.Add(Item);

            Item = new MenuItem();
            Item.Header = "Select All Locations";
            Item.FontFamily = (FontFamily?)FC.ConvertFromString(CommonProperties.FontFamily);
            Item.Tag = "All";
            Item.Click += Menu_Click;
            CMenu.Items.Add(Item);

            ChangeLocation.ContextMenu = CMenu;
            ChangeLocation.ToolTip = "Select Location." + "\n" + "To display a menu of options right click here.";
        }

        /// <summary>
        /// Any Tag other than "Select" falls into the else branch and selects all locations, with
        /// ID 0 and the name "All".
        /// </summary>
        void Menu_Click(object sender, RoutedEventArgs e)
        {
            string Opr = (string)((MenuItem)sender).Tag;

            if (Opr == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue L = new();
                L.ID = 0;
                L.Name = "All";
                SetLocation(L);
            }
        }

        #endregion

        #region SQL

        /// <summary>
        /// Builds the aggregate SELECT whose column order must match the INSERT column list in
        /// GetPointsAsync: CARD, SA, SAAMT, SAPOINTS, SR, SRAMT, SRPOINTS. Documents 7 and 8 count
        /// toward the SA columns and document 9 toward the SR columns. Each row adds 1 to the count
        /// and its AMOUNT and POINTS to the totals. Example: for one card, two document 7 rows of
        /// 100 and 50 with 10 and 5 points, plus one document 9 row of 20 with 2 points, give SA=2,
        /// SAAMT=150, SAPOINTS=15, SR=1, SRAMT=20, SRPOINTS=2.
        /// </summary>
        public string GetSql()
        {
            string Sql = @"SELECT T.CARDHOLDER AS CARD, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, 1, 0)) AS SA, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, T.AMOUNT, 0)) AS SAAMT, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, I.POINTS, 0)) AS SAPOINTS, SUM(IIF(T.DOCUMENT = 9, 1, 0)) AS SR, SUM(IIF(T.DOCUMENT = 9, T.AMOUNT, 0)) AS SRAMT, SUM(IIF(T.DOCUMENT = 9, I.POINTS, 0)) AS SRPOINTS " +
                        @"FROM ONEX.TRANS AS T INNER JOIN ONEX.TRANSINFO AS I ON T.ID = I.TRANS " +
                        @"WHERE T.CARDHOLDER > 0 AND T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END AND T.DOCUMENT >= 7 AND T.DOCUMENT <= 9";
            // Location 0 adds no filter, so all locations are summed together. Positive values are
            // appended as an integer literal.
            if (Location > 0)
            {
                Sql +=
                        @" AND T.LOCATION = " + Location.ToString();
            }
            Sql += @" GROUP BY T.CARDHOLDER";

            return Sql;
        }

        #endregion

        #region GET POINTS

        /// <summary>
        /// The task is not awaited. GetPointsAsync catches and shows its own errors, and StartWait
        /// disables the window while it runs.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _ = GetPointsAsync();
        }

        /// <summary>
        /// Disabling the whole window blocks further clicks until StopWait runs in the finally
        /// block of the async operation.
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
        /// Rebuilds the report rows for the current period, location and sort order. It runs five
        /// statements on one command, in order: empty the table, insert the aggregates, copy card
        /// holder details, compute net points, then compute the sort key. Each later step relies on
        /// the columns filled by the earlier ones. The grid is reset afterwards even when a step
        /// fails. It returns true only if all statements complete.
        /// </summary>
        public async Task<bool> GetPointsAsync()
        {
            bool Result = false;

            StartWait();
            SqlConnection? Connection = null;

            try
            {
                DateTime FromDate = From.Date!.Value.Date.GetJustDate();
                DateTime ToDate = To.Date!.Value.Date.GetJustDate();

                // An inverted period stops the refresh before the table is emptied, so the
                // previous rows stay in place.
                if (FromDate > ToDate)
                {
                    throw new DorlenoException("Invalid Period !");
                }

                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new("DELETE FROM ONEX." + CardTable, Connection)
                {
                    CommandTimeout = 0
                };
                await Command.ExecuteNonQueryAsync();

                // The INSERT takes its rows from GetSql, and only GetSql's SELECT uses @BEGIN and
                // @END. Both bounds are inclusive, because GetSql compares with >= and <=.
                Command.CommandText = "INSERT INTO ONEX." + CardTable + " (CARD, SA, SAAMT, SAPOINTS, SR, SRAMT, SRPOINTS) " + GetSql();
                Command.Parameters.AddWithValue("@BEGIN", FromDate);
                Command.Parameters.AddWithValue("@END", ToDate);
                await Command.ExecuteNonQueryAsync();

                // The remaining statements reference no parameters, so the date parameters are
                // removed before the command text is replaced.
                Command.Parameters.Clear();

                // Copies the name, code, start date, mobile, active flag and stored POINTS balance
                // from CARDHOLDER. Because of the inner join, report rows with no matching card
                // holder keep their defaults and a NULL DATE.
                Command.CommandText = "UPDATE ONEX." + CardTable + @" SET NAME = C.NAME, CODE = C.CODE, DATE = C.DATE, MOBILE = ONEX.CARDMOBILE(0, C.PEOPLE), ACTIVE = C.ACTIVE, POINTS = C.POINTS FROM ONEX." + CardTable + " AS R INNER JOIN ONEX.CARDHOLDER AS C ON R.CARD = C.ID;";
                await Command.ExecuteNonQueryAsync();

                // Net points for the period are the earned points minus the returned points. For
                // example, SAPOINTS 15 minus SRPOINTS 2 gives NETPOINTS 13.
                Command.CommandText = "UPDATE ONEX." + CardTable + " SET NETPOINTS = (SAPOINTS - SRPOINTS);";
                await Command.ExecuteNonQueryAsync();

                // Chooses the sort key from the SortOrder index. Index 0 sorts by NAME, index 1
                // uses ONEX.SORTSTRING over NETPOINTS with 'D', and any other index uses it over
                // POINTS. SORTCOL is the grid's hidden sort column.
                Command.CommandText = "UPDATE ONEX." + CardTable + " SET SORTCOL = " + (SortOrder.SelectedIndex == 0 ? "NAME" : ("ONEX.SORTSTRING(" + (SortOrder.SelectedIndex == 1 ? "NETPOINTS" : "POINTS") + ", 'D')")) + ";";
                await Command.ExecuteNonQueryAsync();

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

            // Runs after finally, on success and failure alike, so the grid re-reads whatever the
            // table holds at that point.
            CardGrid.Reset();
            Updated.Text = Utility.GetUpdatedTime();
            PushFocus();

            return Result;
        }

        #endregion

        #region GRID

        /// <summary>
        /// Defines the grid columns, whose FieldName values must match the column names created by
        /// BuildCardReport. CARD, SORTCOL and ID are hidden. SORTCOL drives the ordering, ID is the
        /// primary key, and CARD is read by GetTransactionsAsync. The grid is then bound to the
        /// working table and started.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                FillGrid = true
            };
            CardGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.String,
                Header = "Code",
                Footer = "",
                FieldName = "CODE",
            };
            CardGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.String,
                Header = "Mobile",
                Footer = "",
                FieldName = "MOBILE"
            };
            CardGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                ToolTip = "Started Using From",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString
            };
            CardGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, CardGrid)
            {
                Header = "U",
                ToolTip = "In Use",
                Footer = "",
                FieldName = "ACTIVE",
                GetBool = (string V) => { return V == "Y" ? true : false; },
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            CardGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Points",
                ToolTip = "Earned Points",
                Footer = "",
                FieldName = "POINTS",
                Decimals = 4,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            CardGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "+",
                ToolTip = "Number of Invoices\nand Debit Notes",
                Footer = "",
                FieldName = "SA",
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            CardGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "(+) Amount",
                Footer = "",
                ToolTip = "Total Amount",
                FieldName = "SAAMT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            CardGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "(+) Points",
                Footer = "",
                FieldName = "SAPOINTS",
                Decimals = 4,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            CardGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "-",
                ToolTip = "Number of\nCredit Notes (Sales Returns)",
                Footer = "",
                FieldName = "SR",
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            CardGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "(-) Amount",
                Footer = "",
                ToolTip = "Total Amount",
                FieldName = "SRAMT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            CardGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "(-) Points",
                Footer = "",
                FieldName = "SRPOINTS",
                Decimals = 4,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            CardGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Net",
                ToolTip = "Net Points\nEarned for the Period",
                Footer = "",
                FieldName = "NETPOINTS",
                Decimals = 4,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            CardGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "CID",
                Footer = "",
                FieldName = "CARD",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            CardGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.String,
                Header = "S",
                Footer = "",
                FieldName = "SORTCOL",
                Hidden = true,
                IsSortColumn = true
            };
            CardGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            CardGrid.Columns.Add(Column);

            // The grid reads straight from the working table, so any change to the table's columns
            // must be matched in the column list above.
            CardGrid.BrowseData = new SQLBrowse(CardGrid, ConnectionString.Database, "ONEX." + CardTable);
            CardGrid.Start();
        }

        #endregion

        #region RESET POINTS

        /// <summary>
        /// Asks for confirmation, because the reset overwrites the POINTS balance of every card
        /// holder, not only those shown in the report.
        /// </summary>
        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Recalculate earned points\nfrom the available transactions." + "\n" + "This will overwrite all the existing earned points." + "\n\n" + "Are you sure you want to proceed ?", (string)RButton.Content, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                _ = ResetPointsAsync();
            }
        }

        /// <summary>
        /// Recomputes each card holder's POINTS from all qualifying transactions, regardless of the
        /// report period or location. It then clamps negative balances to zero and refreshes the
        /// report through GetPointsAsync. GetPointsAsync starts and stops its own wait state and
        /// connection inside this one. The result message shows whether the whole sequence
        /// succeeded.
        /// </summary>
        public async Task<bool> ResetPointsAsync()
        {
            bool Result = false;
            StartWait();
            SqlConnection? Connection = null;

            try
            {
                // Documents up to 8 add their unredeemed points (POINTS minus REDEEMED), and
                // document 9 subtracts them. Card holders with no matching transactions get 0
                // through ISNULL. Example: a document 7 row with 50 points and 10 redeemed adds
                // 40, and a document 9 row with 15 points and none redeemed subtracts 15, giving
                // 25.
                string Sql = @"UPDATE ONEX.CARDHOLDER SET POINTS = ISNULL((SELECT SUM(IIF(T.DOCUMENT <= 8, (I.POINTS - I.REDEEMED), -1 * (I.POINTS - I.REDEEMED))) FROM ONEX.TRANS AS T INNER JOIN ONEX.TRANSINFO AS I ON T.ID = I.TRANS WHERE T.CARDHOLDER = CARDHOLDER.ID AND T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DOCUMENT >= 7 AND T.DOCUMENT <= 9), 0);";
                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new(Sql, Connection)
                {
                    CommandTimeout = 0
                };
                await Command.ExecuteNonQueryAsync();

                // Returns can push a balance below zero, and this step floors such balances at 0.
                // For example, -5 becomes 0.
                Sql = @"UPDATE ONEX.CARDHOLDER SET POINTS = 0 WHERE POINTS < 0;";
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();

                // The outcome of the refresh becomes the outcome of the reset, so an error in the
                // report refresh makes the message say failed even though the balances were
                // already updated.
                Result = await GetPointsAsync();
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

            CardGrid.Reset();
            Updated.Text = Utility.GetUpdatedTime();
            AlertBox.MessageBoxEx("Process " + (Result ? "succeeded" : "failed") + " !", (string)RButton.Content, MessageBoxButton.OK, MessageBoxImage.Information);
            PushFocus();

            return Result;
        }

        #endregion

        #region TRANSACTIONS

        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            // Needs a valid form and at least one grid row, because the details are taken from the
            // current row.
            if (this.IsValid() && CardGrid.HasRows())
            {
                _ = GetTransactionsAsync();
            }

            PushFocus();
        }

        /// <summary>
        /// Collects the current row's card details and the report period into ReportParams, then
        /// loads that card's qualifying transactions for the period into Params.T. If every read
        /// and the query succeed, it shows RedeemPoints as a modal dialog. Any field missing from
        /// the current row aborts with a data read error, and the dialog is not shown.
        /// </summary>
        public async Task<bool> GetTransactionsAsync()
        {
            bool Result = false;

            StartWait();
            SqlConnection? Connection = null;
            ReportParams Params = new();

            try
            {
                Params.From = From.Date!.Value.Date.GetJustDate();
                Params.To = To.Date!.Value.Date.GetJustDate();

                // The casts below assume the grid returns CARD as int, POINTS as decimal, DATE as
                // DateTime and the text columns as string, matching the column DataTypes set in
                // StartGrid.
                FieldValue FV = CardGrid.GetCurrentFieldValue("CARD");
                if (FV.Present)
                {
                    Params.ID = (int)FV.Value!;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                FV = CardGrid.GetCurrentFieldValue("NAME");
                if (FV.Present)
                {
                    Params.PointsCardName = (string)FV.Value!;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                FV = CardGrid.GetCurrentFieldValue("CODE");
                if (FV.Present)
                {
                    Params.Code = (string)FV.Value!;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                FV = CardGrid.GetCurrentFieldValue("MOBILE");
                if (FV.Present)
                {
                    Params.Mobile = (string)FV.Value!;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                FV = CardGrid.GetCurrentFieldValue("POINTS");
                if (FV.Present)
                {
                    Params.Points = (decimal)FV.Value!;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                FV = CardGrid.GetCurrentFieldValue("DATE");
                if (FV.Present)
                {
                    Params.Date = (DateTime)FV.Value!;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                // POINTS and REDEEMED are negated for document 9, so returned points show as
                // negative amounts. Rows come in TRANSORT order and use the same inclusive date
                // bounds as the report, without any location filter.
                string Sql = @"SELECT T.ID, T.DOCUMENT, T.DATE, D.DTYPE, T.NUMBER, A.NAME, T.AMOUNT, IIF(T.DOCUMENT != 9, I.POINTS, -1 * I.POINTS) AS POINTS, IIF(T.DOCUMENT != 9, I.REDEEMED, -1 * I.REDEEMED) AS REDEEMED " +
                             @"FROM ONEX.TRANS AS T INNER JOIN ONEX.TRANSINFO AS I ON T.ID = I.TRANS INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID INNER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID " +
                             @"WHERE T.CARDHOLDER = @CARD AND T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DOCUMENT >= 7 AND T.DOCUMENT <= 9 AND T.DATE >= @BEGIN AND T.DATE <= @END ORDER BY T.TRANSORT;";
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new(Sql, Connection) { CommandTimeout = 0 };
                Command.Parameters.AddWithValue("@CARD", Params.ID);
                Command.Parameters.AddWithValue("@BEGIN", Params.From);
                Command.Parameters.AddWithValue("@END", Params.To);
                using SqlDataAdapter DA = new(Command);
                Params.T = await AsyncSQL.GetTable(DA);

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

            // The dialog opens only after the connection is closed and the wait state ends, and
            // only if the data loaded.
            if (Result)
            {
                RedeemPoints P = new()
                {
                    Params = Params,
                    Owner = this
                };
                P.ShowDialog();
            }

            PushFocus();

            return Result;
        }

        #endregion
    }
}

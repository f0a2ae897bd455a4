/*
 * Sets up a work table for one account's parties and shows it in a grid with their opening and
 * closing balances for a period. Window_Loaded sets a default period, drops and recreates the
 * table, then StartGrid binds the grid to it. Refresh runs DrawReportAsync, which refills the
 * table on one reused command and stores the date strings that GETDATESORT returns in FromSQL and
 * ToSQL. Transactions_Click sends those strings and the selected row's fields to a modal
 * SATransactions window. RowColor colours credit side cells through one shared GridRowColor
 * object.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.FinancialReports
{
    public partial class SubLedger : Window
    {
        /// <summary>
        /// Set by DrawReportAsync from GETDATESORT for the From date and passed on by
        /// Transactions_Click; it stays empty until a refresh succeeds.
        /// </summary>
        private string FromSQL = "";
        private string ToSQL = "";
        private DateTime FromDate;
        private DateTime ToDate;
        /// <summary>
        /// Every SQL statement here and the grid's browse source use this name, so they all address
        /// the same table.
        /// </summary>
        private readonly string TableName = Utility.GetReportTableName("A");
        /// <summary>
        /// RowColor returns this one instance for every coloured cell rather than creating a new
        /// object per cell.
        /// </summary>
        public DGridRowColor GridRowColor;
        /// <summary>
        /// Set to true when Window_Loaded ends, whether or not the table setup succeeded.
        /// </summary>
        private bool Started = false;


        public SubLedger()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This is created before StartGrid runs below, because the grid may ask RowColor for a
            // colour as soon as it starts.
            GridRowColor = new DGridRowColor();
            GridRowColor.Targets.Add("OSIDE");
            GridRowColor.Targets.Add("CSIDE");

            // If today falls within the Settings start and end dates, the period runs from the
            // start date to today; otherwise it covers the whole settings range.
            DateTime TodayDate = DateTime.Now.GetJustDate();
            if (TodayDate >= Settings.StartDate && TodayDate <= Settings.EndDate)
            {
                From.OriginalDate = Settings.StartDate.Value.Date.GetJustDate() ;
                To.OriginalDate = TodayDate;
            }
            else
            {
                From.OriginalDate = Settings.StartDate.Value.Date.GetJustDate() ;
                To.OriginalDate = Settings.EndDate.Value.Date.GetJustDate() ;
            }

            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                // Dropping any existing table first keeps the CREATE TABLE below from failing on a
                // name that is already taken.
                var Command = new SqlCommand("IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ", Connection);
                Command.ExecuteNonQuery();

                Command.CommandText = TableSql();
                Command.ExecuteNonQuery();

                // StartGrid runs only after the table exists, because its browse source reads from
                // it. If any step throws, the grid never starts and the top panel stays disabled,
                // so Refresh cannot be clicked.
                StartGrid();

            }
            catch (Exception ex)
            {
                this.Invalidate();
                TopPanel.IsEnabled = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            Started = true;
        }

        public void PushFocus()
        {
            SubLedgerGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ExitWindow();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ExitWindow();
        }

        /// <summary>
        /// The Exit button and Window_Close both call this method. A No answer keeps the window
        /// open and puts focus back on the grid.
        /// </summary>
        public void ExitWindow()
        {
            if (AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                Close();
            else
                PushFocus();
        }

        /// <summary>
        /// The INSERT in DrawReportAsync fills only PEOPLE, NAME, OPENING and CLOSING, so OSIDE and
        /// CSIDE keep their 'Dr' default until the side UPDATE runs. ID is an identity column and
        /// serves as the grid's primary key.
        /// </summary>
        public string TableSql()
        {
            return "CREATE TABLE ONEX." + TableName + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, PEOPLE INT DEFAULT 0, NAME VARCHAR(100) DEFAULT '', OPENING DECIMAL(18,4) DEFAULT 0, OSIDE CHAR(2) DEFAULT 'Dr', CLOSING DECIMAL(18,4) DEFAULT 0, CSIDE CHAR(2) DEFAULT 'Dr')";
        }

        /// <summary>
        /// Returns true only if every step succeeds. Both panels are disabled while it runs, so a
        /// second refresh or a Transactions click cannot start in the middle, and the finally block
        /// enables them again.
        /// </summary>
        public async Task<bool> DrawReportAsync()
        {
            bool Status = false;

            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;

            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            SqlConnection Connection = null;
            try
            {               
                // Validation failures are thrown inside the try block, so they show through the
                // same error message as database errors and the panels are still re-enabled.
                if (Account.ID == 0) throw new DorlenoException("Please select Account !");

                // From and To may be the same day; only a From date later than To is rejected.
                if (From.Date.Value.Date.GetJustDate() > To.Date.Value.Date.GetJustDate())
                    throw new DorlenoException("Invalid Period !");

                Connection = await ConnectionString.GetConnectionAsync();
                string Sql = "DELETE FROM ONEX." + TableName;
                SqlCommand Command = new SqlCommand(Sql, Connection);
                // A timeout of 0 means no time limit. The same command object runs every statement
                // below, so the setting applies to all of them.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                Sql = "INSERT INTO ONEX." + TableName + " (PEOPLE, NAME, OPENING, CLOSING) ";
                // The opening balance is taken at the day before From and the closing balance at
                // To. For a period starting on day D, the opening therefore equals the balance as
                // of D minus one. ORDER BY NAME makes the identity IDs follow name order.
                Sql += "SELECT P.ID, P.NAME, ONEX.PEOPLEBALANCE(ID, @OPEN), ONEX.PEOPLEBALANCE(ID, @CLOSE) FROM ONEX.PEOPLE AS P WHERE P.ACCOUNT = @ACCOUNT ORDER BY P.NAME;";
                
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@OPEN", From.Date.Value.Date.AddDays(-1).GetJustDate());
                Command.Parameters.AddWithValue("@CLOSE", To.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@ACCOUNT", Account.ID);
                await Command.ExecuteNonQueryAsync();
                // Clearing is needed because the later statements reuse this command, and the date
                // query adds @DATE as the only parameter, at index 0.
                Command.Parameters.Clear();

                // The side has to be set before ABS removes the sign; in the other order every row
                // would read Dr. Example: OPENING of -250 gives OSIDE Cr, and the next statement
                // turns OPENING into 250. A zero balance counts as Dr.
                Sql = "UPDATE ONEX." + TableName + " SET OSIDE = CASE WHEN OPENING < 0 THEN 'Cr' ELSE 'Dr' END, CSIDE = CASE WHEN CLOSING < 0 THEN 'Cr' ELSE 'Dr' END;";
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();

                Sql = "UPDATE ONEX." + TableName + " SET OPENING = ABS(OPENING), CLOSING = ABS(CLOSING);";
                Command.CommandText = Sql;
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = "SELECT ONEX.GETDATESORT(@DATE);";
                Command.Parameters.AddWithValue("@DATE", From.Date.Value.Date.GetJustDate());
                object result = await Command.ExecuteScalarAsync();
                // If the result is not a string, the cast throws, which is caught below and leaves
                // Status false.
                FromSQL = (string)result;

                // This reuses the single @DATE parameter and runs the same query again for the To
                // date.
                Command.Parameters[0].Value = To.Date.Value.Date.GetJustDate();
                result = await Command.ExecuteScalarAsync();
                ToSQL = (string)result;
                FromDate = From.Date.Value.Date.GetJustDate();
                ToDate = To.Date.Value.Date.GetJustDate();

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
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }
            // The grid is reset only after a successful run; after a failure it is not reset and
            // keeps its old rows and timestamp.
            if (Status)
            {
                SubLedgerGrid.Reset();                
                StatusBox.Text = Utility.GetUpdatedTime();                
            }
            PushFocus();
            return Status;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            DrawReportAsync();
        }

        public void StartGrid()
        {
            #region Property Grid

            // The order in which columns are added is the order they are displayed. PEOPLE and ID
            // are hidden but must stay: Transactions_Click reads PEOPLE, and ID is the primary
            // key.
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, SubLedgerGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            SubLedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SubLedgerGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Opening";
            Column.Footer = "";
            Column.FieldName = "OPENING";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SubLedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SubLedgerGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "O";
            Column.Footer = "";
            Column.FieldName = "OSIDE";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            SubLedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SubLedgerGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Closing";
            Column.Footer = "";
            Column.FieldName = "CLOSING";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SubLedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SubLedgerGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "C";
            Column.Footer = "";
            Column.FieldName = "CSIDE";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            SubLedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SubLedgerGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "P";
            Column.Footer = "";
            Column.FieldName = "PEOPLE";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SubLedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, SubLedgerGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SubLedgerGrid.Columns.Add(Column);

            #endregion

            #region Browse Data

            SubLedgerGrid.BrowseData = new SQLBrowse(SubLedgerGrid, ConnectionString.Database, "ONEX." + TableName, null, null);

            #endregion

            #region Start Grid

            // The colour callback is attached before Start, so it applies from the first time the
            // grid draws.
            SubLedgerGrid.GetRowColor = RowColor;
            SubLedgerGrid.Start();

            #endregion
        }

        /// <summary>
        /// Returns the shared object with a red foreground only for an OSIDE or CSIDE cell that
        /// holds 'Cr'. Every other cell, including Dr and DBNull values, gets null. This is the
        /// only place that sets its Foreground, and it always sets it to red.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            DataRow row = (DataRow)o;
            if (column.FieldName == "OSIDE" && row["OSIDE"] != DBNull.Value && (string)row["OSIDE"] == "Cr")
            {
                GridRowColor.Foreground = Brushes.Red;
                return GridRowColor;
            }
            if (column.FieldName == "CSIDE" && row["CSIDE"] != DBNull.Value && (string)row["CSIDE"] == "Cr")
            {
                GridRowColor.Foreground = Brushes.Red;
                return GridRowColor;
            }
            return null;
        }

        private void Transactions_Click(object sender, RoutedEventArgs e)
        {
            // On an empty grid nothing opens; focus just goes back to the grid.
            if (SubLedgerGrid.HasRows())
            {
                ReportParams Params = new ReportParams();
                try
                {
                    // From, To, FromSQL and ToSQL are all the values stored at the last successful
                    // refresh; they are not worked out again here.
                    Params.From = FromDate;
                    Params.FromSQL = FromSQL;
                    Params.To = ToDate;
                    Params.ToSQL = ToSQL;

                    // Each of the six fields must be present in the current row, or DataReadError
                    // is thrown and no window opens. The casts depend on the table schema: PEOPLE
                    // is an int, OPENING and CLOSING are decimals, and the side columns are
                    // strings.
                    FieldValue Value = SubLedgerGrid.GetCurrentFieldValue("PEOPLE");
                    if (Value.Present) Params.ID = (int)Value.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = SubLedgerGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present) Params.Name = (string)Value.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);
                    
                    Value = SubLedgerGrid.GetCurrentFieldValue("OPENING");
                    if (Value.Present) Params.Opening = (decimal)Value.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);
                    
                    Value = SubLedgerGrid.GetCurrentFieldValue("OSIDE");
                    if (Value.Present) Params.OSide = (string)Value.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);
                    
                    Value = SubLedgerGrid.GetCurrentFieldValue("CLOSING");
                    if (Value.Present) Params.Closing = (decimal)Value.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);
                    
                    Value = SubLedgerGrid.GetCurrentFieldValue("CSIDE");
                    if (Value.Present) Params.CSide = (string)Value.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    // The transactions window opens modally with this window as its owner, so this
                    // window waits until it closes and then puts focus back on the grid.
                    SATransactions SATransactions = new SATransactions();
                    SATransactions.Params = Params;
                    SATransactions.Owner = this;
                    SATransactions.ShowDialog();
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

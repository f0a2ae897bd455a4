/*
 * Shows and edits the dated entries that make up one account's opening balance, with debit and
 * credit totals and the net balance. The opener sets Params before showing the window. On load,
 * the grid is built and filtered to that account, then the totals are queried. New and Edit open
 * the AccountOB dialog with the same Params. Delete runs a stored procedure. After each change the
 * grid is repositioned and the totals are queried again. Every database call opens its own
 * connection and closes it in a finally block.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace Dorleno.Accounts
{
    /// <summary>
    /// Interaction logic for AccountOBBreakUp.xaml
    /// </summary>
    public partial class AccountOBBreakUp : System.Windows.Window
    {
        /// <summary>
        /// Must be set by the opener before the window loads, because Window_Loaded reads
        /// Params.Name and StartGrid reads Params.Account. The same object is handed to the
        /// AccountOB dialog, and Done, OldID and ID are read back from it after that dialog closes.
        /// </summary>
        public IOParams Params;

        public AccountOBBreakUp()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// If building the grid throws, the window is invalidated and the error is shown, but the
        /// balance query below still runs.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Account.Text = Params.Name;
                StartGrid();
            }

            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // GetBalanceAsync is not awaited, so focus moves to the grid while the totals are
            // still loading; the totals fill in the labels and footers when the query finishes.
            GetBalanceAsync();
            PushFocus();
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //**** GRID ******//
        public void PushFocus()
        {
            AccountOBGrid.Focus();
        }

        public void StartGrid()
        {
            // Columns are added in display order. FieldName is the name the grid and
            // GetCurrentFieldValue use to find a column.
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, AccountOBGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Date";
            Col.FieldName = "DATE";
            this.AccountOBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, AccountOBGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Sort";
            Col.Footer = "";
            Col.FieldName = "SORTCOL";
            // A hidden column that carries the grid's sort order, so rows can be ordered by a
            // value the user never sees.
            Col.IsSortColumn = true;
            Col.Hidden = true;
            this.AccountOBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, AccountOBGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            // The hidden primary key. New_Edit_Click and Delete_Click read it for the current row,
            // and RepositionNew receives it as a string after a save.
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.AccountOBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, AccountOBGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Debit";
            Col.Footer = "";
            Col.FieldName = "DEBIT";
            Col.Width = 96;
            Col.FormatString = Settings.Global.NumberFormat;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            // Function supplies an SQL expression in place of a plain column. Each row has one
            // AMOUNT and one SIDE, so the amount appears under Debit when SIDE is 'D' and the cell
            // is null otherwise.
            Col.Function = "CASE WHEN SIDE = 'D' THEN AMOUNT ELSE NULL END AS DEBIT";
            this.AccountOBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, AccountOBGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Credit";
            Col.Footer = "";
            Col.FieldName = "CREDIT";
            Col.Width = 96;
            Col.FormatString = Settings.Global.NumberFormat;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            Col.Function = "CASE WHEN SIDE = 'C' THEN AMOUNT ELSE NULL END AS CREDIT";
            this.AccountOBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.CheckBox, AccountOBGrid);
            Col.Header = "R";
            Col.ToolTip = "Reconciled";
            Col.Footer = "";
            Col.FieldName = "RECONCILED";
            // Converts the stored flag to a check mark: only "Y" is checked; any other value,
            // including empty, shows unchecked.
            Col.GetBool = delegate (string value)
            {
                return (value == "Y") ? true : false;
            };
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.AccountOBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, AccountOBGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "R. Date";
            Col.FieldName = "RECONDATE";
            Col.ToolTip = "Date of Reconciliation";
            this.AccountOBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, AccountOBGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Exchange";
            Col.Footer = "";
            Col.FieldName = "EXCHANGE";
            Col.Width = 96;
            Col.FormatString = Settings.Global.NumberFormat;
            Col.ToolTip = "Exchange Rate";
            // Rates of zero or less come back as null, so they show as blank cells rather than 0.
            Col.Function = "CASE WHEN EXCHANGE > 0 THEN EXCHANGE ELSE NULL END AS EXCHANGE";
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.AccountOBGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, AccountOBGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Description";
            Col.Footer = "";
            Col.FieldName = "DESCRIPTION";
            Col.FillGrid = true;
            this.AccountOBGrid.Columns.Add(Col);

            // The browse reads rows from ONEX.AOBAL. The account filter is added after Start and
            // is followed by Reset, so only this account's entries are listed.
            this.AccountOBGrid.BrowseData = new SQLBrowse(AccountOBGrid, ConnectionString.Database, "ONEX.AOBAL");
            this.AccountOBGrid.Start();
            this.AccountOBGrid.AddWhere("ACCOUNT", "ACCOUNT = " + Params.Account.ToString());
            AccountOBGrid.Reset();
        }

        public async Task<bool> GetBalanceAsync()
        {
            // The wait indicator is started here and stopped in the finally block, so it stops on
            // both success and failure. Errors are shown but not rethrown, and the method always
            // returns true.
            WaitBox.StartWait();
            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                await Get_BalanceAsync(Connection);
            }

            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }

            finally
            {
                // Runs even when the connection could not be opened, in which case Connection is
                // still null.
                ConnectionString.CloseConnection(Connection);
                WaitBox.StopWait();
            }

            return true;
        }

        public async Task<bool> Get_BalanceAsync(SqlConnection Connection)
        {
            decimal Debit = 0;
            decimal Credit = 0;

            // An aggregate query with no GROUP BY always returns exactly one row. COALESCE turns
            // the null SUM of an account with no entries into 0, so the decimal casts below do not
            // meet DBNull.
            SqlCommand Command = new SqlCommand("SELECT " +
            "COALESCE(SUM(CASE WHEN SIDE = 'D' THEN AMOUNT ELSE 0 END), 0) AS DEBIT, " +
            "COALESCE(SUM(CASE WHEN SIDE = 'C' THEN AMOUNT ELSE 0 END), 0) AS CREDIT " +
            "FROM ONEX.AOBAL WHERE " +
            "ACCOUNT = @ACCOUNT; ", Connection);
            Command.Parameters.AddWithValue("@ACCOUNT", Params.Account);

            SqlDataReader DataReader = await Command.ExecuteReaderAsync();

            if (DataReader.Read())
            {
                Debit = (decimal)DataReader["DEBIT"];
                Credit = (decimal)DataReader["CREDIT"];
            }

            DataReader.Close();

            //***** Balance ***********//
            string F = "Opening Balance : " + Math.Abs(Debit - Credit).ToString("C");

            // The label shows the absolute difference in the culture's currency format and adds
            // the side that is larger. For example, a Debit of 500 and a Credit of 200 show 300
            // followed by " Dr."; 200 against 500 shows 300 " Cr."; equal totals show a zero
            // amount with no suffix.
            if (Debit - Credit != 0)
            {
                F = F + ((Debit - Credit > 0) ? " Dr." : " Cr.");
            }

            Balance.Text = F;

            //***** Time *********//
            Updated.Text = Utility.GetUpdatedTime();

            // The footers show the raw totals in the global number format, under the matching grid
            // columns.
            AccountOBGrid.SetFooter("DEBIT", Debit.ToString(Settings.Global.NumberFormat));
            AccountOBGrid.SetFooter("CREDIT", Credit.ToString(Settings.Global.NumberFormat));

            return true;
        }

        private void New_Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // These are reset before each dialog. OldID 0 tells the dialog this is a new
                    // entry, and Done stays false unless the dialog sets it.
                    Params.Done = false;
                    Params.OldID = 0;

                    if ((string)((Button)sender).Tag == "Edit")
                    {
                        // Edit needs a current row. If no ID can be read, the error path is taken
                        // and no dialog opens.
                        FieldValue DataValue = AccountOBGrid.GetCurrentFieldValue("ID");

                        if (DataValue.Present)
                        {
                            Params.OldID = (int)DataValue.Value;
                        }

                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }

                    // ShowDialog blocks until the dialog closes, so Params.Done and Params.ID are
                    // read only after the user has finished.
                    AccountOB DialogBox = new AccountOB();
                    DialogBox.Params = Params;
                    DialogBox.Owner = this;
                    DialogBox.ShowDialog();

                    // Only a completed save moves the grid to the new or edited row; the totals
                    // are queried again in either case.
                    if (Params.Done)
                    {
                        AccountOBGrid.RepositionNew(Params.ID.ToString());
                    }

                    GetBalanceAsync();
                }

                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }

            PushFocus();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                bool Done = false;
                SqlConnection Connection = null;
                ErrorReturnResult Result = ErrorReturnResult.NoError;

                try
                {
                    // Deletion works on the current row's ID. With no readable ID the error path
                    // is taken and nothing is deleted.
                    FieldValue DataValue = AccountOBGrid.GetCurrentFieldValue("ID");

                    if (DataValue.Present)
                    {
                        int ID = (int)DataValue.Value;
                        Connection = ConnectionString.GetConnection();

                        // The stored procedure receives the operator and session along with the
                        // account and the entry ID.
                        SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEACCOUNTOB " +
                        "@OPERATOR, @SESSION, @ACCOUNT, @ID; ", Connection);

                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ACCOUNT", Params.Account);
                        Command.Parameters.AddWithValue("@ID", ID);
                        Command.ExecuteNonQuery();
                        Done = true;
                    }

                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }

                catch (Exception ex)
                {
                    Result = ExceptionMessage.ShowError(ex, this.Title);
                }

                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                // The row is removed from the grid after a successful delete. It is also removed
                // when the error handler returns AccountOBRowDeleted, so the grid drops the row in
                // that case as well.
                if (Done || Result == ErrorReturnResult.AccountOBRowDeleted)
                {
                    AccountOBGrid.RepositionDelete();
                }

                GetBalanceAsync();
            }

            PushFocus();
        }

        private void Refresh_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GetBalanceAsync();
        }
    }
}

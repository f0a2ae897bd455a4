/*
 * Shows the opening-balance break-up rows of one account, named by Params.Account and Params.Name,
 * in a grid over ONEX.AOBAL, and keeps a balance label and the Debit and Credit footers in step
 * with those rows. On load the grid columns are built and filtered to the account, then the totals
 * are fetched asynchronously. New and Edit open an AccountOB dialog that shares this window's
 * Params object. Delete runs a stored procedure. Both, like Refresh, re-read the totals
 * afterwards. Params must be assigned before the window loads, because Window_Loaded reads it
 * straight away.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Accounts
{
    /// <summary>
    /// This class represents a WPF Window object for
    /// entering break-up of opening balances of an account.
    /// </summary>
    public partial class AccountOBBreakUp : Window
    {
        /// <summary>
        /// Parameters
        /// </summary>
        public IOParams Params;

        public AccountOBBreakUp()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the XAML-defined elements already exist when the
            // common window settings are applied.
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Window_Loaded(object sender, RoutedEventArgs e)
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A failure while building the grid marks the window with Invalidate, the counterpart
            // of the IsValid checks in New_Edit_Click and Delete_Click, and reports the error
            // without closing the window.
            try
            {
                Account.Text = Params.Name;
                StartGrid();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            // Not awaited: the totals load in the background after the grid is set up, and this
            // call is made even if setup failed. GetBalanceAsync catches and shows its own errors,
            // and PushFocus runs before the totals arrive.
            GetBalanceAsync();
            PushFocus();
        }

        /// <summary>
        /// Window_Close(object sender, MouseButtonEventArgs e)
        /// </summary>
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Close_Click(object sender, RoutedEventArgs e)
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// PushFocus()
        /// </summary>
        public void PushFocus()
        {
            AccountOBGrid.Focus();
        }

        /// <summary>
        /// Start grid.
        /// </summary>
        public void StartGrid()
        {
            // Columns are added in display order. Where Function is set, it is an SQL expression
            // computed from the row's columns. For example, a row with SIDE 'D' and AMOUNT 500
            // shows 500 under Debit and leaves Credit empty.
            DGridColumn C;

            // Date
            // ----

            C = new DGridColumn(DGridColumnType.TextBox, AccountOBGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "Date";
            C.FieldName = "DATE";
            AccountOBGrid.Columns.Add(C);

            // Sort
            // ----

            C = new DGridColumn(DGridColumnType.TextBox, AccountOBGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Sort";
            C.Footer = "";
            C.FieldName = "SORTCOL";
            C.IsSortColumn = true;
            C.Hidden = true;
            AccountOBGrid.Columns.Add(C);

            // ID
            // --

            C = new DGridColumn(DGridColumnType.TextBox, AccountOBGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            AccountOBGrid.Columns.Add(C);

            // Debit Amount
            // ------------

            C = new DGridColumn(DGridColumnType.TextBox, AccountOBGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Debit";
            C.Footer = "";
            C.FieldName = "DEBIT";
            C.Width = 96;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            C.Function = "CASE WHEN SIDE = 'D' THEN AMOUNT ELSE NULL END AS DEBIT";
            AccountOBGrid.Columns.Add(C);

            // Credit Amount
            // -------------

            C = new DGridColumn(DGridColumnType.TextBox, AccountOBGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Credit";
            C.Footer = "";
            C.FieldName = "CREDIT";
            C.Width = 96;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            C.Function = "CASE WHEN SIDE = 'C' THEN AMOUNT ELSE NULL END AS CREDIT";
            AccountOBGrid.Columns.Add(C);

            // Reconciled
            // ----------

            C = new DGridColumn(DGridColumnType.CheckBox, AccountOBGrid);
            C.Header = "R";
            C.ToolTip = "Reconciled";
            C.Footer = "";
            C.FieldName = "RECONCILED";
            C.GetBool = delegate (string Value)
            {
                // Only the stored value "Y" ticks the box; any other value, including null, leaves
                // it clear.
                return Value == "Y" ? true : false;
            };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            AccountOBGrid.Columns.Add(C);

            // Reconciliation Date
            // -------------------

            C = new DGridColumn(DGridColumnType.TextBox, AccountOBGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "R. Date";
            C.FieldName = "RECONDATE";
            C.ToolTip = "Date of Reconciliation";
            AccountOBGrid.Columns.Add(C);

            // Exchange Rate
            // -------------

            C = new DGridColumn(DGridColumnType.TextBox, AccountOBGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Exchange";
            C.Footer = "";
            C.FieldName = "EXCHANGE";
            C.Width = 96;
            C.FormatString = Settings.Global.NumberFormat;
            C.ToolTip = "Exchange Rate";
            // An exchange rate of zero or below is returned as NULL, so the cell shows empty
            // rather than 0.
            C.Function = "CASE WHEN EXCHANGE > 0 THEN EXCHANGE ELSE NULL END AS EXCHANGE";
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            AccountOBGrid.Columns.Add(C);

            // Description
            // -----------

            C = new DGridColumn(DGridColumnType.TextBox, AccountOBGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Description";
            C.Footer = "";
            C.FieldName = "DESCRIPTION";
            C.FillGrid = true;
            AccountOBGrid.Columns.Add(C);

            AccountOBGrid.BrowseData =
            new SQLBrowse(AccountOBGrid,
                          ConnectionString.Database,
                          "ONEX.AOBAL");

            AccountOBGrid.Start();
            // The account filter is added after Start, then Reset is called: the same
            // AddWhere-then-Reset sequence SetFilter uses in the list window.
            AccountOBGrid.AddWhere("ACCOUNT", "ACCOUNT = " + Params.Account.ToString());
            AccountOBGrid.Reset();
        }

        /// <summary>
        /// GetBalanceAsync()
        /// </summary>
        public async Task<bool> GetBalanceAsync()
        {
            // The wait box covers the whole fetch. Connection starts as null so the finally block
            // can call CloseConnection even when GetConnectionAsync itself throws. The method
            // returns true whether or not the fetch succeeds; failures are only reported.
            WaitBox.StartWait();
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                await Get_BalanceAsync(Connection);
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                WaitBox.StopWait();
            }
            return true;
        }

        /// <summary>
        /// Get the total figures for opening balances of the account 
        /// and the difference.
        /// </summary>
        public async Task<bool> Get_BalanceAsync(SqlConnection Connection)
        {
            decimal Debit = 0.0M;
            decimal Credit = 0.0M;
            SqlCommand Command;
            SqlDataReader RC;
            string S;

            // The aggregate query always returns one row. COALESCE turns the NULL that SUM gives
            // for an account with no break-up rows into 0, so the decimal casts below read 0 and 0
            // instead of failing on DBNull.
            Command = new SqlCommand("SELECT COALESCE(SUM(CASE WHEN SIDE = 'D' THEN AMOUNT ELSE 0 END), 0) AS DEBIT, " +
                                     "COALESCE(SUM(CASE WHEN SIDE = 'C' THEN AMOUNT ELSE 0 END), 0) AS CREDIT " +
                                     "FROM ONEX.AOBAL " +
                                     "WHERE ACCOUNT = @ACCOUNT; ",
                                     Connection);
            Command.Parameters.AddWithValue("@ACCOUNT", Params.Account);
            RC = await Command.ExecuteReaderAsync();
            if (RC.Read())
            {
                Debit = (decimal)RC["DEBIT"];
                Credit = (decimal)RC["CREDIT"];
            }
            RC.Close();

            // Example: Debit 1500 and Credit 1200 give the absolute difference 300 in the current
            // culture's currency format, followed by " Dr.". Equal sides give 0 with no suffix.
            // The footers below use Settings.Global.NumberFormat instead of the currency format.
            S = "Opening Balance : " + Math.Abs(Debit - Credit).ToString("C");
            if (Debit - Credit != 0.0M)
            {
                S = S + (Debit - Credit > 0.0M ? " Dr." : " Cr.");
            }
            Balance.Text = S;
            Updated.Text = Utility.GetUpdatedTime();

            AccountOBGrid.SetFooter("DEBIT", Debit.ToString(Settings.Global.NumberFormat));
            AccountOBGrid.SetFooter("CREDIT", Credit.ToString(Settings.Global.NumberFormat));
            return true;
        }

        /// <summary>
        /// New_Edit_Click(object sender, RoutedEventArgs e)
        /// </summary>
        private void New_Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    FieldValue O;

                    // Done and OldID are reset on the shared Params before every dialog. OldID 0
                    // means a new row; otherwise it carries the ID of the row being edited. The
                    // same handler serves both buttons, told apart by their Tag.
                    Params.Done = false;
                    Params.OldID = 0;
                    if ((string)((Button)sender).Tag == "Edit")
                    {
                        O = AccountOBGrid.GetCurrentFieldValue("ID");
                        if (O.Present)
                        {
                            Params.OldID = (int)O.Value;
                        }
                        else
                        {
                            // A current row without an ID value stops the edit; the catch below
                            // shows the error and no dialog opens.
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }

                    // Modal. The AccountOB dialog reads Params, and on a save it sets Done and the
                    // saved row's ID, which the grid then moves to.
                    new AccountOB() { Params = Params, Owner = this }.ShowDialog();

                    if (Params.Done)
                    {
                        AccountOBGrid.RepositionNew(Params.ID.ToString());
                    }
                    // Totals are re-read whether or not the dialog saved anything.
                    GetBalanceAsync();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Delete_Click(object sender, RoutedEventArgs e)
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                bool Confirm = false;
                SqlCommand Command;
                SqlConnection Connection = null;
                // ER keeps NoError unless the catch below records the result returned by
                // ShowError.
                ErrorReturnResult ER = ErrorReturnResult.NoError;

                try
                {
                    FieldValue O;

                    O = AccountOBGrid.GetCurrentFieldValue("ID");
                    if (O.Present)
                    {
                        int ID = (int)O.Value;

                        Connection = ConnectionString.GetConnection();
                        Command = new SqlCommand("EXEC ONEX.DELETEACCOUNTOB @OPERATOR, @SESSION, @ACCOUNT, @ID; ", Connection);
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ACCOUNT", Params.Account);
                        Command.Parameters.AddWithValue("@ID", ID);
                        Command.ExecuteNonQuery();
                        // Confirm is set only after the stored procedure returns without throwing.
                        Confirm = true;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Ex)
                {
                    ER = ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                // The row is also removed from the grid when the error shown is classified as
                // AccountOBRowDeleted. Any other failure leaves the grid as it was.
                if (Confirm || ER == ErrorReturnResult.AccountOBRowDeleted)
                {
                    AccountOBGrid.RepositionDelete();
                }

                // Totals are refreshed after both a successful and a failed delete.
                GetBalanceAsync();
            }
            PushFocus();
        }

        /// <summary>
        /// Refresh_Click(object sender, MouseButtonEventArgs e)
        /// </summary>
        private void Refresh_Click(object sender, MouseButtonEventArgs e)
        {
            // Re-reads only the totals, balance label and footers; the grid rows are not reloaded
            // here.
            GetBalanceAsync();
        }
    }
}

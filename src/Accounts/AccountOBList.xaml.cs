/*
 * Lists accounts with their opening debit and credit balances. The user can filter the list by
 * account group, toggle the sort between name and code, and see the difference between the debit
 * and credit totals. On load, the GETOPENINGSTOCK procedure runs first, then the grid is built,
 * and then the group totals are fetched. Pressing Enter on a Debit or Credit cell opens one of two
 * editors for that account. The simple AccountOB dialog is used, unless the account is flagged for
 * a break-up, in which case the dated-entry AccountOBBreakUp window opens. After either editor
 * closes, the grid refreshes. The Started flag keeps the group and sort handlers idle until the
 * grid exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace Dorleno.Accounts
{
    /// <summary>
    /// Interaction logic for AccountOBList.xaml
    /// </summary>
    public partial class AccountOBList : System.Windows.Window
    {
        DataTable T;
        /// <summary>
        /// Set only after the grid has been built without error. Until then, Group_Changed and
        /// SortChanged do nothing, which also covers the SortOrder selection made during load.
        /// </summary>
        bool Started = false;

        public AccountOBList()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //******* SortOrder **********//
            SortOrder.SelectedIndex = (Settings.AccountSort == "N") ? 0 : 1;

            //*** Account Group ******//
            Groups.ToolTip = "Accounts direcly under\nthe selected group are displayed";

            //******** Grid **********//
            try
            {
                // GETOPENINGSTOCK catches and shows its own errors, so StartGrid still runs if it
                // fails.
                GetOpeningStock();
                StartGrid();
                Started = true;
            }

            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // Not awaited. The totals and footers fill in after the query returns, while focus has
            // already moved to the grid.
            GetTotalsAsync();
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
            AccountGrid.Focus();
        }

        public void StartGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            // The initial sort column comes from Settings.AccountSort. Only "N" marks Name and
            // any other value marks Code.
            if (Settings.AccountSort == "N")
            {
                Col.IsSortColumn = true;
            }
            Col.FillGrid = true;
            this.AccountGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.CheckBox, AccountGrid);
            Col.Header = "B";
            Col.ToolTip = "Break-up of\nOpening Balance";
            Col.Footer = "";
            // OBBREAKUP and FOREIGNCURRENCY are hidden, but ProcessKey reads both from the current
            // row to decide which editor opens and what it receives.
            Col.FieldName = "OBBREAKUP";
            Col.GetBool = delegate (string value)
            {
                return (value == "Y") ? true : false;
            };
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.AccountGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Debit";
            Col.Footer = "";
            Col.FieldName = "DEBIT";
            Col.Width = 108;
            Col.FormatString = Settings.Global.NumberFormat;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            // Each balance cell is computed by ONEX.GETACCOUNTOBAL for the row's ID. The second
            // argument, 'D' or 'C', selects the side.
            Col.Function = "ONEX.GETACCOUNTOBAL(ID, 'D')";
            this.AccountGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Credit";
            Col.Footer = "";
            Col.FieldName = "CREDIT";
            Col.Width = 108;
            Col.FormatString = Settings.Global.NumberFormat;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            Col.Function = "ONEX.GETACCOUNTOBAL(ID, 'C')";
            this.AccountGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Code";
            Col.Footer = "";
            Col.FieldName = "CODE";
            if (Settings.AccountSort != "N")
            {
                Col.IsSortColumn = true;
            }
            this.AccountGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Account Group";
            Col.Footer = "";
            Col.FieldName = "GNAME";
            // The group name expression embeds Settings.AccountGrouping as a quoted literal,
            // followed by both group columns of the account.
            Col.Function = "ONEX.GETACCOUNTGROUP ('" + Settings.AccountGrouping + "', ACCOUNTGROUP, ACCOUNTSGROUP)";
            this.AccountGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.AccountGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "FC";
            Col.Footer = "";
            Col.FieldName = "FOREIGNCURRENCY";
            Col.Hidden = true;
            this.AccountGrid.Columns.Add(Col);

            // The ProcessKey delegate is attached before Start, so key handling is in place once
            // the grid is running.
            this.AccountGrid.BrowseData = new SQLBrowse(AccountGrid, ConnectionString.Database, "ONEX.ACCOUNT");
            this.AccountGrid.ProcessKey = new DGridProcessKey(this.ProcessKey);
            this.AccountGrid.Start();
        }

        public async Task<bool> GetTotalsAsync()
        {
            // The wait indicator runs only for the length of the query, and the connection is
            // closed in the finally block. Errors are shown and swallowed, and the method always
            // returns true.
            WaitBox.StartWait();
            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                await Get_TotalsAsync(Connection);
            }

            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }

            finally
            {
                ConnectionString.CloseConnection(Connection);
                WaitBox.StopWait();
            }

            return true;
        }

        public async Task<bool> Get_TotalsAsync(SqlConnection Connection)
        {
            // ACCOUNTOBSUM receives the same Groups.ID and grouping that SetFilter uses. It
            // returns both totals through output parameters declared as decimal(18,4).
            string CommandText = "EXEC ONEX.ACCOUNTOBSUM @ID, @GROUP, @DEBIT OUTPUT, @CREDIT OUTPUT; ";

            SqlCommand Command = new SqlCommand(CommandText, Connection);
            Command.Parameters.AddWithValue("@ID", Groups.ID);
            Command.Parameters.AddWithValue("@GROUP", Settings.AccountGrouping);
            Command.Parameters.Add("@DEBIT", SqlDbType.Decimal);
            Command.Parameters["@DEBIT"].Direction = ParameterDirection.Output;
            Command.Parameters["@DEBIT"].Precision = 18;
            Command.Parameters["@DEBIT"].Scale = 4;
            Command.Parameters.Add("@CREDIT", SqlDbType.Decimal);
            Command.Parameters["@CREDIT"].Direction = ParameterDirection.Output;
            Command.Parameters["@CREDIT"].Precision = 18;
            Command.Parameters["@CREDIT"].Scale = 4;
            await Command.ExecuteNonQueryAsync();

            // The values are read after ExecuteNonQueryAsync completes. A NULL output would fail
            // the decimal cast, and the error would surface in GetTotalsAsync's catch.
            decimal Debit = (decimal)Command.Parameters["@DEBIT"].Value;
            decimal Credit = (decimal)Command.Parameters["@CREDIT"].Value;

            string F = "Difference in Totals : " + Utility.GetFormattedAmount(Math.Abs(Debit - Credit));
            // For example, a Debit of 1000 and a Credit of 1250 show 250 followed by " Cr.". Equal
            // totals show a zero difference with no side.
            if (Debit - Credit != 0)
            {
                F = F + ((Debit - Credit > 0) ? " Dr." : " Cr.");
            }

            Difference.Text = F;

            //***** Time *********//
            Updated.Text = Utility.GetUpdatedTime();

            // The footers hold the totals returned by the procedure, not a sum of the visible grid
            // cells.
            AccountGrid.SetFooter("DEBIT", Debit.ToString(Settings.Global.NumberFormat));
            AccountGrid.SetFooter("CREDIT", Credit.ToString(Settings.Global.NumberFormat));

            return true;
        }

        public void SetFilter()
        {
            if (Groups.ID > 0)
            {
                // For example, with grouping "B" and group ID 7, the clause is "ACCOUNTGROUP = 7";
                // any other grouping filters on ACCOUNTSGROUP. The clause is stored under the key
                // "AG", so choosing a new group replaces the previous one.
                string Filter = ((Settings.AccountGrouping == "B") ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " = " + Groups.ID.ToString();
                AccountGrid.AddWhere("AG", Filter);
            }

            else
            {
                // A group ID of zero or less means no group is chosen, so the "AG" clause is
                // removed and every account is listed.
                AccountGrid.RemoveWhere("AG", true);
            }

            // The grid is reloaded with the new filter, and the totals are queried again for the
            // same group.
            AccountGrid.Reset();
            GetTotalsAsync();
        }

        //**** ACCOUNT GROUP CHANGED *****//
        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
                PushFocus();
            }
        }

        private void SortChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                // Index 0 is Name and index 1 is Code, matching the item order in SortOrder and
                // the mapping used in Window_Loaded.
                if (SortOrder.SelectedIndex == 0)
                {
                    AccountGrid.SetSortColumn("NAME");
                }

                else
                {
                    AccountGrid.SetSortColumn("CODE");
                }

                AccountGrid.Reset();
                PushFocus();
            }
        }

        //**** KEYINPUT *****//
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool KeyHandled = false;
            // The column under the cursor is taken from the grid's active columns, so a hidden
            // column is never the one matched.
            DGridColumn Col = Grid.ActiveColumns[Grid.CurrentColumn];

            if (Key == Key.Enter)
            {
                // Opening an editor needs the SaveStock permission and requires
                // Settings.LockBalance to be false. Without both, Enter is left unhandled and the
                // grid processes it as usual.
                bool Access = AccessControl.HasPermission(AccessEntity.General, AccessToken.SaveStock) &&
                !Settings.LockBalance;

                if (this.IsValid())
                {
                    if (Col.FieldName == "DEBIT" || Col.FieldName == "CREDIT")
                    {
                        if (Access)
                        {
                            try
                            {
                                IOParams Params = new IOParams();
                                // Side receives the column's field name, "DEBIT" or "CREDIT",
                                // depending on the cell where Enter was pressed.
                                Params.Side = Col.FieldName;
                                FieldValue DataValue = AccountGrid.GetCurrentFieldValue("ID");
                                if (DataValue.Present)
                                {
                                    Params.Account = (int)DataValue.Value;
                                }

                                else
                                {
                                    throw new DorlenoException(ErrorStrings.DataReadError);
                                }

                                DataValue = AccountGrid.GetCurrentFieldValue("NAME");
                                if (DataValue.Present)
                                {
                                    Params.Name = (string)DataValue.Value;

                                    // When ClosingStock is "A", the special stock account cannot
                                    // be edited here. The exception aborts the action and its
                                    // message is shown by the catch below.
                                    if(Settings.ClosingStock == "A")
                                    {
                                        var SAccounts = SpecialAccount.GetSpecialAccount(SpecialAccountType.Stock);
                                        if(SAccounts != null)
                                        {
                                            if (Params.Account == SAccounts.ID)
                                            {
                                                throw new DorlenoException("Account : " + SAccounts.Name + "\nStock valuation is set as automatic !\n\nPlease select menu\nItems > Opening Stock\nfor entering opening balance of this account.");
                                            }
                                        }
                                    }
                                }

                                else
                                {
                                    throw new DorlenoException(ErrorStrings.DataReadError);
                                }

                                DataValue = AccountGrid.GetCurrentFieldValue("OBBREAKUP");

                                if (DataValue.Present)
                                {
                                    // Only "Y" counts as true for both flags. BreakUp then decides
                                    // which window opens, and both windows receive the same Params
                                    // object.
                                    Params.BreakUp = ((string)DataValue.Value == "Y") ? true : false;
                                }

                                else
                                {
                                    throw new DorlenoException(ErrorStrings.DataReadError);
                                }

                                DataValue = AccountGrid.GetCurrentFieldValue("FOREIGNCURRENCY");

                                if (DataValue.Present)
                                {
                                    Params.ForeignCurrency = ((string)DataValue.Value == "Y") ? true : false;
                                }

                                else
                                {
                                    throw new DorlenoException(ErrorStrings.DataReadError);
                                }

                                //**** Show Entry Dialog Box ****//
                                if (!Params.BreakUp)
                                {
                                    AccountOB DialogBox = new AccountOB();
                                    DialogBox.Params = Params;
                                    DialogBox.Owner = this;
                                    DialogBox.ShowDialog();
                                }

                                else
                                {
                                    AccountOBBreakUp DialogBox = new AccountOBBreakUp();
                                    DialogBox.Params = Params;
                                    DialogBox.Owner = this;
                                    DialogBox.ShowDialog();
                                }

                                // Runs after either window has closed, so the row's computed Debit
                                // and Credit cells show what was saved.
                                AccountGrid.RepositionRefresh();
                            }

                            catch (Exception ex)
                            {
                                ExceptionMessage.ShowError(ex, this.Title);
                            }

                            // Enter is marked handled even when an error was shown, because the
                            // key was used for this action.
                            KeyHandled = true;
                        }
                    }
                }
            }
            
            if(Key == Key.F2)
            {
                // Toggling the selection raises SelectionChanged, so SortChanged re-sorts the grid
                // and reloads it.
                SortOrder.SelectedIndex = (SortOrder.SelectedIndex == 0) ? 1 : 0;
                KeyHandled = true;
            }
            return KeyHandled;
        }

        private void GetOpeningStock()
        {
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                // Runs with the operator, session and Settings.StartAllDate. @AMOUNT is declared
                // as a decimal output parameter.
                SqlCommand Command = new SqlCommand("EXEC ONEX.GETOPENINGSTOCK " +
                "@OPERATOR, @SESSION, @DATE, @AMOUNT OUTPUT; ", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@DATE", Settings.StartAllDate);
                Command.Parameters.Add("@AMOUNT", SqlDbType.Decimal);
                Command.Parameters["@AMOUNT"].Direction = ParameterDirection.Output;
                Command.ExecuteNonQuery();
            }

            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }

            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Refresh requeries only the totals, difference and updated time; the grid rows are
            // not reloaded.
            GetTotalsAsync();
        }
    }
}

/*
 * Lists the accounts in ONEX.ACCOUNT with their debit and credit opening balances. Pressing Enter
 * on a Debit or Credit cell opens the opening-balance entry for that row's account. On load the
 * GETOPENINGSTOCK procedure runs for the start date, then the grid is built, and only after that
 * is Started set, so group and sort events that fire during setup are ignored. Totals for the
 * selected group come from the ACCOUNTOBSUM procedure and appear as a difference label and column
 * footers; changing the group refilters the grid and re-reads them. Enter passes a new IOParams,
 * built from the current row, to either AccountOB or AccountOBBreakUp.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Accounts
{
    /// <summary>
    /// This class represents a WPF Window object
    /// that is used for enter opening balances on accounts.
    /// </summary>
    public partial class AccountOBList : Window
    {
        private DataTable T;
        /// <summary>
        /// Stays false until GetOpeningStock and StartGrid both complete. If setup throws, it
        /// remains false and Group_Changed and SortChanged do nothing for the life of the window.
        /// </summary>
        private bool Started;

        public AccountOBList()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Window_Loaded(object sender, RoutedEventArgs e)
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Index 0 stands for name order and 1 for code order, matching StartGrid and
            // SortChanged. Any selection event raised here is ignored because Started is still
            // false.
            SortOrder.SelectedIndex = (Settings.AccountSort == "N" ? 0 : 1);

            Groups.ToolTip = "Accounts direcly under\nthe selected group are displayed";

            try
            {
                // GetOpeningStock catches and shows its own errors, so a failure there does not
                // prevent StartGrid from running.
                GetOpeningStock();
                StartGrid();
                Started = true;
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            // Not awaited, and called even when setup failed; GetTotalsAsync reports its own
            // errors.
            GetTotalsAsync();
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
            AccountGrid.Focus();
        }

        /// <summary>
        /// Start grid.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C;

            // Name
            // ----

            C = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            // Exactly one of NAME and CODE becomes the sort column: NAME when Settings.AccountSort
            // is "N", CODE otherwise (see the Code column below).
            if (Settings.AccountSort == "N")
            {
                C.IsSortColumn = true;
            }
            C.FillGrid = true;
            AccountGrid.Columns.Add(C);

            // Break-up Required
            // -----------------

            C = new DGridColumn(DGridColumnType.CheckBox, AccountGrid);
            C.Header = "B";
            C.ToolTip = "Break-up of\nOpening Balance";
            C.Footer = "";
            C.FieldName = "OBBREAKUP";
            C.GetBool = delegate (string Value)
            {
                return Value == "Y" ? true : false;
            };
            // Hidden, but ProcessKey reads it to choose between the plain entry dialog and the
            // break-up window.
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            AccountGrid.Columns.Add(C);

            // Debit Opening Balance
            // ---------------------

            C = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Debit";
            C.Footer = "";
            C.FieldName = "DEBIT";
            C.Width = 108;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            // The balance is computed per row by the GETACCOUNTOBAL function from the account ID
            // and a side letter, 'D' here and 'C' for Credit.
            C.Function = "ONEX.GETACCOUNTOBAL(ID, 'D')";
            AccountGrid.Columns.Add(C);

            // Credit Opening Balance
            // ----------------------

            C = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Credit";
            C.Footer = "";
            C.FieldName = "CREDIT";
            C.Width = 108;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            C.Function = "ONEX.GETACCOUNTOBAL(ID, 'C')";
            AccountGrid.Columns.Add(C);

            // Code
            // ----

            C = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Code";
            C.Footer = "";
            C.FieldName = "CODE";
            if (Settings.AccountSort != "N")
            {
                C.IsSortColumn = true;
            }
            AccountGrid.Columns.Add(C);

            // Account Group
            // -------------

            C = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Account Group";
            C.Footer = "";
            C.FieldName = "GNAME";
            // Settings.AccountGrouping is placed into the SQL text as a quoted literal. The same
            // setting decides in SetFilter whether ACCOUNTGROUP or ACCOUNTSGROUP is filtered on.
            C.Function = "ONEX.GETACCOUNTGROUP ('" + Settings.AccountGrouping + "', ACCOUNTGROUP, ACCOUNTSGROUP)";
            AccountGrid.Columns.Add(C);

            // ID
            // --

            C = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            AccountGrid.Columns.Add(C);

            // Foreign Currency
            // ----------------

            C = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            C.DataType = DGridDataType.String;
            C.Header = "FC";
            C.Footer = "";
            C.FieldName = "FOREIGNCURRENCY";
            // Hidden, but ProcessKey reads it into IOParams.ForeignCurrency.
            C.Hidden = true;
            AccountGrid.Columns.Add(C);

            AccountGrid.BrowseData =
            new SQLBrowse(AccountGrid,
                          ConnectionString.Database,
                          "ONEX.ACCOUNT");

            // The key handler is attached before Start. No group filter is added here; only
            // SetFilter adds one.
            AccountGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            AccountGrid.Start();
        }

        /// <summary>
        /// GetTotalsAsync()
        /// </summary>
        public async Task<bool> GetTotalsAsync()
        {
            // Same shape as GetBalanceAsync in the break-up window: a wait box for the whole
            // fetch, a null-initialised connection that finally always closes, errors shown, and
            // true returned in every case.
            WaitBox.StartWait();
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                await Get_TotalsAsync(Connection);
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
        /// Get the total figures for opening balances
        /// of all accounts in the list shown.
        /// </summary>
        public async Task<bool> Get_TotalsAsync(SqlConnection Connection)
        {
            // The procedure gets the selected group ID and the grouping setting. It returns the
            // two totals through output parameters declared as decimal(18,4), so values keep up to
            // four decimal places.
            string S = "EXEC ONEX.ACCOUNTOBSUM @ID, @GROUP, @DEBIT OUTPUT, @CREDIT OUTPUT; ";
            SqlCommand Command = new SqlCommand(S, Connection);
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

            // A NULL output arrives as DBNull.Value. The cast would then throw, and the exception
            // would be reported by the catch in GetTotalsAsync.
            decimal Debit = (decimal)Command.Parameters["@DEBIT"].Value;
            decimal Credit = (decimal)Command.Parameters["@CREDIT"].Value;

            // Example: totals of Debit 2000 and Credit 2500 give the formatted amount 500 followed
            // by " Cr."; equal totals give 0 with no suffix.
            S = "Difference in Totals : " + Utility.GetFormattedAmount(Math.Abs(Debit - Credit));
            if (Debit - Credit != 0.0M)
            {
                S = S + (Debit - Credit > 0.0M ? " Dr." : " Cr.");
            }
            Difference.Text = S;
            Updated.Text = Utility.GetUpdatedTime();

            AccountGrid.SetFooter("DEBIT", Debit.ToString(Settings.Global.NumberFormat));
            AccountGrid.SetFooter("CREDIT", Credit.ToString(Settings.Global.NumberFormat));
            return true;
        }

        /// <summary>
        /// SetFilter()
        /// </summary>
        public void SetFilter()
        {
            // A positive group ID filters the grid under the where key "AG". For example, grouping
            // "B" with ID 12 gives "ACCOUNTGROUP = 12", and any other grouping gives
            // "ACCOUNTSGROUP = 12". An ID of zero or below removes the filter so all accounts are
            // listed. Either way the grid is reset and the totals re-read.
            if (Groups.ID > 0)
            {
                string S = (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " = " + Groups.ID.ToString();
                AccountGrid.AddWhere("AG", S);
            }
            else
            {
                AccountGrid.RemoveWhere("AG");
            }
            AccountGrid.Reset();
            GetTotalsAsync();
        }

        /// <summary>
        /// Group_Changed(object sender, RoutedEventArgs e)
        /// </summary>
        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
                PushFocus();
            }
        }

        /// <summary>
        /// SortChanged(object sender, SelectionChangedEventArgs e)
        /// </summary>
        private void SortChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                // Only the grid's sort column changes. Settings.AccountSort is left as it was, so
                // the next time this window opens it starts from the setting again.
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

        // DGrid Delegate
        // --------------

        /// <summary>
        /// DGrid ProcessKey which handles all the shortcut keys 
        /// below for entering opening balances.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;
            DGridColumn C;

            // The active column is looked up for every key, before the key is tested.
            C = Grid.ActiveColumns[Grid.CurrentColumn];

            if (Key == Key.Enter) // Entering opening balances
            {
                // Entry requires the SaveStock permission and an unlocked balance setting. Without
                // both, Enter on a balance cell is left unhandled and false is returned, so the
                // grid's own handling applies.
                bool Stock = AccessControl.HasPermission(AccessEntity.General, AccessToken.SaveStock) &&
                             !Settings.LockBalance;

                if (this.IsValid())
                {
                    if (C.FieldName == "DEBIT" || C.FieldName == "CREDIT")
                    {
                        if (Stock)
                        {
                            try
                            {
                                IOParams P;
                                FieldValue O;

                                // Create parameters
                                // -----------------

                                P = new IOParams();
                                // Side is the column's field name, "DEBIT" or "CREDIT".
                                P.Side = C.FieldName;

                                O = AccountGrid.GetCurrentFieldValue("ID");
                                if (O.Present)
                                {
                                    P.Account = (int)O.Value;
                                }
                                else
                                {
                                    throw new DorlenoException(ErrorStrings.DataReadError);
                                }

                                O = AccountGrid.GetCurrentFieldValue("NAME");
                                if (O.Present)
                                {
                                    P.Name = (string)O.Value;
                                    // With automatic stock valuation, the special stock account
                                    // cannot be entered here. The exception below is shown by the
                                    // catch, and the key still counts as handled.
                                    if (Settings.ClosingStock == "A")
                                    {
                                        SpecialAccount S = SpecialAccount.GetSpecialAccount(SpecialAccountType.Stock);
                                        if (S != null && S.ID == P.Account)
                                        {
                                            throw new DorlenoException("Account : " + S.Name + "\nStock valuation is set as automatic !\n\nPlease select menu\nItems > Opening Stock\nfor entering opening balance of this account.");
                                        }
                                    }
                                }
                                else
                                {
                                    throw new DorlenoException(ErrorStrings.DataReadError);
                                }

                                O = AccountGrid.GetCurrentFieldValue("OBBREAKUP");
                                if (O.Present)
                                {
                                    P.BreakUp = ((string)O.Value == "Y" ? true : false);
                                }
                                else
                                {
                                    throw new DorlenoException(ErrorStrings.DataReadError);
                                }

                                O = AccountGrid.GetCurrentFieldValue("FOREIGNCURRENCY");
                                if (O.Present)
                                {
                                    P.ForeignCurrency = ((string)O.Value == "Y" ? true : false);
                                }
                                else
                                {
                                    throw new DorlenoException(ErrorStrings.DataReadError);
                                }

                                // Show window
                                // -----------

                                if (!P.BreakUp)
                                {
                                    new AccountOB() { Params = P, Owner = this }.ShowDialog();
                                }
                                else
                                {
                                    new AccountOBBreakUp() { Params = P, Owner = this }.ShowDialog();
                                }
                                // The grid is refreshed after the dialog closes so the row shows
                                // its new balances. The difference label and footers are not
                                // re-read here.
                                AccountGrid.RepositionRefresh();
                            }
                            catch (Exception Ex)
                            {
                                ExceptionMessage.ShowError(Ex, this.Title);
                            }
                            // Set even after an error, so Enter on a permitted balance cell is
                            // always consumed.
                            Handled = true;
                        }
                    }
                }
            }

            if (Key == Key.F2) // Toggle sort order
            {
                // Toggling the selection raises SortChanged, which switches the grid between name
                // and code order. F2 is handled in any column, with or without the entry
                // permission.
                SortOrder.SelectedIndex = (SortOrder.SelectedIndex == 0 ? 1 : 0);
                Handled = true;
            }
            return Handled;
        }

        /// <summary>
        /// Get the opening stock as at the start date.
        /// </summary>
        private void GetOpeningStock()
        {
            SqlConnection Connection = null;
            try
            {
                SqlCommand Command;

                // Runs synchronously on load, before the grid is built, for Settings.StartAllDate.
                // Errors are shown and loading continues.
                Connection = ConnectionString.GetConnection();
                Command =
                new SqlCommand("EXEC ONEX.GETOPENINGSTOCK @OPERATOR, @SESSION, @DATE, @AMOUNT OUTPUT; ",
                               Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@DATE", Settings.StartAllDate);
                Command.Parameters.Add("@AMOUNT", SqlDbType.Decimal);
                Command.Parameters["@AMOUNT"].Direction = ParameterDirection.Output;
                Command.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Refresh_Click(object sender, RoutedEventArgs e)
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Re-reads only the totals, difference label and footers; the grid rows are not
            // reloaded here.
            GetTotalsAsync();
        }
    }
}

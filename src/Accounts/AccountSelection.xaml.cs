/*
 * Lets a user pick one account from a grid of active accounts and returns the choice through
 * RetParams, which the caller must set before the window loads. Window_Loaded sets the report
 * date, builds the grid and its SQL browse source with the filter from GetFilter, then adds the
 * caller's default filter and an optional group, and moves the cursor to a starting row. Started
 * stays false until loading ends, so sort, group, date and repaint events do nothing while
 * controls are being set up. After that, every repaint or date change reloads the balance of the
 * current row. Select checks the current row, copies its fields into RetParams and reads its
 * control flags through GetControls before closing. The Ledger and New Account buttons open other
 * dialogs from the current row.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Accounts
{
    public partial class AccountSelection : Window
    {
        // Private variables

        private string FilterName = "AFILTER";
        private DataTable T;
        /// <summary>
        /// Set true only at the end of Window_Loaded, even when loading fails; the handlers check
        /// it so that events raised during setup don't query the grid or the database.
        /// </summary>
        private bool Started;

        // Public variables

        public ReturnValue RetParams { get; set; }

        // Constructors

        public AccountSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // Public methods

        public void SetDefaultFilter()
        {
            // The caller's filter is stored under its own key "DF", apart from the FilterName key
            // that SetFilter replaces, so a later group change keeps this condition.
            if (!string.IsNullOrEmpty(RetParams.Filter))
            {
                AccountGrid.AddWhere("DF", RetParams.Filter);
                AccountGrid.Reset();
            }
        }

        public void SetFilter()
        {
            // Rebuilds the whole condition from the current group and stores it under FilterName,
            // replacing the previous one; Reset then reloads the grid.
            string Filter = GetFilter();

            AccountGrid.AddWhere(FilterName, Filter);
            AccountGrid.Reset();
        }

        public string GetFilter()
        {
            // Only active accounts are listed. When no group is chosen (ID of 0 or less), this is
            // the whole filter.
            string Filter = "ACTIVE = 'Y'";

            if (Groups.ID > 0)
            {
                // A grouping setting of "B" picks the ACCOUNTGROUP column and function names; any
                // other value uses the ACCOUNTSGROUP names. Example: group 7, setting "B" and
                // IsCash true give "ACTIVE = 'Y' AND (ACCOUNTGROUP = 7 OR ACCOUNTGROUP IN (SELECT
                // ID FROM ONEX.ACCOUNTGROUPCHILDREN(7)) OR CASH = 'Y')". Cash accounts therefore
                // show under any group when IsCash is set.
                Filter += " AND (" + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP")
                        + " = " + Groups.ID.ToString()
                        + " OR " + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP")
                        + " IN (SELECT ID FROM ONEX." + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUPCHILDREN" : "ACCOUNTSGROUPCHILDREN") + "(" + Groups.ID.ToString()
                        + "))"
                        + (RetParams.IsCash ? " OR CASH = 'Y'" : "") + ")";
            }

            return Filter;
        }

        public void StartGrid()
        {
            // Name is the sort column when AccountSort is "N", and Code otherwise. It takes
            // the remaining width through FillGrid.
            DGridColumn _Name = new(DGridColumnType.TextBox, AccountGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = (Settings.AccountSort == "N" ? true : false),
                Width = 300,
                FillGrid = true
            };
            AccountGrid.Columns.Add(_Name);

            DGridColumn _Code = new(DGridColumnType.TextBox, AccountGrid)
            {
                DataType = DGridDataType.String,
                Header = "Code",
                Footer = "",
                FieldName = "CODE",
                IsSortColumn = Settings.AccountSort != "N"
            };
            AccountGrid.Columns.Add(_Code);

            // TYPE, CHARGE, CASH and ACTIVE are hidden but must stay loaded, because Select,
            // GetBalance and Leger_Click read them from the current row with GetCurrentFieldValue.
            DGridColumn _Type = new(DGridColumnType.TextBox, AccountGrid)
            {
                DataType = DGridDataType.String,
                Header = "T",
                Footer = "",
                FieldName = "TYPE",
                Hidden = true
            };
            AccountGrid.Columns.Add(_Type);

            DGridColumn _Charge = new(DGridColumnType.TextBox, AccountGrid)
            {
                DataType = DGridDataType.String,
                Header = "C",
                Footer = "",
                FieldName = "CHARGE",
                Hidden = true
            };
            AccountGrid.Columns.Add(_Charge);

            DGridColumn _Cash = new(DGridColumnType.TextBox, AccountGrid)
            {
                DataType = DGridDataType.String,
                Header = "B",
                Footer = "",
                FieldName = "CASH",
                Hidden = true
            };
            AccountGrid.Columns.Add(_Cash);

            DGridColumn _Active = new(DGridColumnType.TextBox, AccountGrid)
            {
                DataType = DGridDataType.String,
                Header = "A",
                Footer = "",
                FieldName = "ACTIVE",
                Hidden = true
            };
            AccountGrid.Columns.Add(_Active);

            // ID is the primary key. RepositionNew looks it up, and Select, GetBalance and
            // Leger_Click read it as the account number.
            DGridColumn _ID = new(DGridColumnType.TextBox, AccountGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            AccountGrid.Columns.Add(_ID);

            // Keys reach ProcessKey first, and GridAfterPaint runs after each paint, so the
            // balance follows the cursor once Started is set.
            AccountGrid.ProcessKey = ProcessKey;
            AccountGrid.AfterPaintAction = GridAfterPaint;

            // The first filter goes under the same FilterName key that SetFilter later replaces.
            string Filter = GetFilter();
            Dictionary<string, string> DictionaryFilters = [];
            DictionaryFilters.Add(FilterName, Filter);

            AccountGrid.BrowseData = new SQLBrowse(AccountGrid, ConnectionString.Database, "ONEX.ACCOUNT", null, DictionaryFilters);

            // Start must come after all columns, hooks and BrowseData are set.
            AccountGrid.Start();
        }

        public void GridAfterPaint(DGrid Grid)
        {
            if (Started)
            {
                GetBalance();
            }
        }

        /// <summary>
        /// Return selects, Escape cancels and F2 toggles the sort. Only these three return true;
        /// any other key is left to the grid. F2 only changes SortOrder.SelectedIndex, and that
        /// raises SortChanged, which does the actual re-sort.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;

            switch (Key)
            {
                case Key.Return:
                    Select();
                    Processed = true;
                    break;

                case Key.Escape:
                    Cancel();
                    Processed = true;
                    break;

                case Key.F2:
                    SortOrder.SelectedIndex = (SortOrder.SelectedIndex == 0 ? 1 : 0);
                    Processed = true;
                    break;
            }

            return Processed;
        }

        /// <summary>
        /// Reads ONEX.ACCOUNTINFO for RetParams.ID, so ID must be set first. Exactly one row must
        /// come back; otherwise nothing changes and the method returns false. Only "Y" maps to true
        /// for the two flags. A cast failure, such as a NULL column, is shown to the user and the
        /// method returns false.
        /// </summary>
        public bool GetControls()
        {
            bool OK = false;

            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand SelectCommand = new(
                    "SELECT * FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = " + RetParams.ID.ToString(),
                    Connection);

                DataSet ds = new();
                SqlDataAdapter Da = new(SelectCommand);
                _ = Da.Fill(ds, "T");

                if (ds.Tables["T"].Rows.Count == 1)
                {
                    DataRow Row = ds.Tables["T"].Rows[0];

                    RetParams.IsControl = (string)Row["SUBACCOUNT"] == "Y" ? true : false;
                    RetParams.IsSpecialControl = (string)Row["SPLCONTROL"] == "Y" ? true : false;
                    RetParams.ControlId = (int)Row["CONTROLID"];
                    OK = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            return OK;
        }

        public void PushFocus()
        {
            AccountGrid.Focus();
        }

        public void TrySelect(int ID)
        {
            // Selects only when auto-select is on, the window is valid, and the row under the
            // cursor has the given ID. If repositioning didn't land on that account, nothing
            // happens.
            if (Settings.AutoSelect && this.IsValid() && AccountGrid.HasRows())
            {
                try
                {
                    FieldValue Val = AccountGrid.GetCurrentFieldValue("ID");
                    if (Val.Present)
                    {
                        if ((int)Val.Value == ID)
                        {
                            Select();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }

        public void GetBalance()
        {
            // Hidden first, so a skipped account type, a NULL result or an error never leaves the
            // previous row's balance on screen.
            Balance.Visibility = Visibility.Hidden;
            Side.Visibility = Visibility.Hidden;

            if (AccountGrid.HasRows())
            {
                SqlConnection Connection = null;
                try
                {
                    int Account = 0;
                    FieldValue Val = AccountGrid.GetCurrentFieldValue("ID");
                    if (Val.Present)
                    {
                        Account = (int)Val.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Val = AccountGrid.GetCurrentFieldValue("TYPE");
                    if (Val.Present)
                    {
                        string AccountType = (string)Val.Value;

                        // Types "A" and "I" get no balance. IndexOf of an empty string returns 0,
                        // so an empty type is skipped too.
                        if ("AI".IndexOf(AccountType) < 0)
                        {
                            Connection = ConnectionString.GetConnection();

                            string SelectString = "SELECT ONEX.GETACCOUNTBAL (@ACCOUNT, @DATE, @TYPE, @GROUPING)";

                            SqlCommand SelectCommand = new(SelectString, Connection);
                            _ = SelectCommand.Parameters.AddWithValue("@ACCOUNT", Account);
                            // Date.Value throws when no date is chosen; the catch below shows that
                            // error.
                            _ = SelectCommand.Parameters.AddWithValue("@DATE", ReportDate.Date.Value.Date.GetJustDate());
                            _ = SelectCommand.Parameters.AddWithValue("@TYPE", "R");
                            _ = SelectCommand.Parameters.AddWithValue("@GROUPING", Settings.AccountGrouping);

                            object retValue = SelectCommand.ExecuteScalar();

                            // A NULL result leaves the balance hidden. Zero and positive amounts
                            // show as Dr.; a negative amount shows its absolute value as Cr., so
                            // -250.00 appears as 250.00 Cr.
                            if (retValue != DBNull.Value)
                            {
                                decimal Amount = (decimal)retValue;
                                if (Amount >= 0)
                                {
                                    Balance.OriginalAmount = Amount;
                                    Side.Text = "Dr.";
                                }
                                else
                                {
                                    Balance.OriginalAmount = Math.Abs(Amount);
                                    Side.Text = "Cr.";
                                }
                                Balance.Visibility = Visibility.Visible;
                                Side.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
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
        }

        // Private methods

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any AccountSort other than "N" selects Code (index 1). Started is still false, so
            // SortChanged does nothing here, and the initial order comes from the IsSortColumn
            // flags set in StartGrid.
            SortOrder.SelectedIndex = (Settings.AccountSort != "N" ? 1 : 0);
            Groups.ToolTip = "Accounts direcly under\nthe selected group are displayed";

            try
            {
                // A caller-supplied date is kept as given. Otherwise today is used, but when today
                // falls outside StartDate..EndDate it becomes EndDate, in both directions: a day
                // before StartDate also becomes EndDate.
                if (!RetParams.ReportDate.HasValue)
                {
                    RetParams.ReportDate = DateTime.Now.GetJustDate();
                    if (RetParams.ReportDate < Settings.StartDate || RetParams.ReportDate > Settings.EndDate)
                    {
                        RetParams.ReportDate = Settings.EndDate;
                    }
                }
                ReportDate.OriginalDate = RetParams.ReportDate;

                // The grid must exist before the filters and repositioning below can apply to it.
                StartGrid();
                SetDefaultFilter();

                // A subdocument with a group preselects that group in the selector and narrows the
                // grid to it.
                if (RetParams.SubDocument != null && RetParams.SubDocument.AccountGroup > 0)
                {
                    Groups.ID = RetParams.SubDocument.AccountGroup;
                    Groups.ReadData();
                    SetFilter();
                }

                // A letter or digit typed in the calling screen moves to the matching row, as
                // type-ahead. Failing that, a positive RetParams.ID moves the cursor to that
                // account.
                if (RetParams.Key != Key.None && Utility.IsAlphaNumericKey(RetParams.Key))
                {
                    AccountGrid.RepositionKey(RetParams.Key);
                }
                else if (RetParams.ID > 0)
                {
                    AccountGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                // The window is marked invalid so that Select and TrySelect, which check IsValid,
                // do nothing afterwards.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            // Runs even after a failure, so later events work and the first balance is shown.
            Started = true;
            GetBalance();
            PushFocus();
        }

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
                // Index 0 sorts by name and any other index by code; Reset reloads the grid in the
                // new order.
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

        /// <summary>
        /// Every field must be present, or the read error is raised. The type must occur in
        /// AllowedTypes, a substring test: with AllowedTypes "BC", type "B" passes. An "N" in
        /// ACTIVE is refused. Fields assigned before a failing check keep their new values. Only
        /// Cancelled = false marks a finished selection, and an error keeps the window open.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() && AccountGrid.HasRows())
            {
                try
                {
                    FieldValue Val = AccountGrid.GetCurrentFieldValue("ID");
                    if (Val.Present)
                    {
                        RetParams.ID = (int)Val.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Val = AccountGrid.GetCurrentFieldValue("NAME");
                    if (Val.Present)
                    {
                        RetParams.Name = (string)Val.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Val = AccountGrid.GetCurrentFieldValue("TYPE");
                    if (Val.Present)
                    {
                        RetParams.Type = (string)Val.Value;
                        if (RetParams.AllowedTypes.IndexOf(RetParams.Type) < 0)
                        {
                            throw new DorlenoException(RetParams.Name + "\nCan not select this account here !");
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Val = AccountGrid.GetCurrentFieldValue("CHARGE");
                    if (Val.Present)
                    {
                        RetParams.Charge = (string)Val.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Val = AccountGrid.GetCurrentFieldValue("CASH");
                    if (Val.Present)
                    {
                        RetParams.Cash = (string)Val.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Val = AccountGrid.GetCurrentFieldValue("ACTIVE");
                    if (Val.Present)
                    {
                        if ((string)Val.Value == "N")
                        {
                            throw new DorlenoException(RetParams.Name + "\nThis account is not enabled !");
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // GetControls reads by RetParams.ID, so it must run after ID is assigned
                    // above.
                    if (!GetControls())
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Only a full, successful selection clears Cancelled. Cancel just closes and
                    // leaves it unchanged.
                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }

        private void Cancel()
        {
            Close();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }

        /// <summary>
        /// A positive LastID from the account list moves the grid to that account and, with
        /// auto-select on, may pick it at once. Otherwise the grid is refreshed in place to show
        /// any edits.
        /// </summary>
        private void NewAccount_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AccountList Frm = new()
                {
                    AutoSelect = Settings.AutoSelect,
                    Owner = this
                };
                _ = Frm.ShowDialog();
                if (Frm.LastID > 0)
                {
                    AccountGrid.RepositionNew(Frm.LastID.ToString());
                    TrySelect(Frm.LastID);
                }
                else
                {
                    AccountGrid.RepositionRefresh();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }

            PushFocus();
        }

        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                GetBalance();
            }
        }

        /// <summary>
        /// Opens a read-only ledger from the period start to the chosen report date. As with the
        /// balance, types "A" and "I" are skipped without a message.
        /// </summary>
        private void Leger_Click(object sender, RoutedEventArgs e)
        {
            if (AccountGrid.HasRows())
            {
                try
                {
                    LedgerParams Params = new();
                    FieldValue Val = AccountGrid.GetCurrentFieldValue("ID");
                    if (Val.Present)
                    {
                        Params.Account = (int)Val.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Val = AccountGrid.GetCurrentFieldValue("NAME");
                    if (Val.Present)
                    {
                        Params.AccountName = (string)Val.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Val = AccountGrid.GetCurrentFieldValue("TYPE");
                    if (Val.Present)
                    {
                        string AccountType = (string)Val.Value;

                        if ("AI".IndexOf(AccountType) < 0)
                        {
                            Params.Start = Settings.StartDate.Value.GetJustDate();
                            Params.End = ReportDate.Date.Value.Date.GetJustDate();
                            Params.Editable = false;

                            FinancialReports.Ledger Frm = new()
                            {
                                Params = Params,
                                Owner = this
                            };
                            _ = Frm.ShowDialog();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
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

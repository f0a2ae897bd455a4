/*
 * A modal account picker that shows active accounts from ONEX.ACCOUNT in a grid and hands the
 * chosen row back through RetParams. On load it fills in a default report date, builds the grid
 * with the active/group filter, positions the cursor from the key or ID passed in, and then shows
 * the balance for the current row. Changes to the group, sort order or date re-filter the grid,
 * re-sort it or re-read the balance, but only after Started is set at the end of loading. Select
 * copies the row's fields into RetParams, checks the account's type and active flag, and loads its
 * control data from ACCOUNTINFO. Only if all of that succeeds does it clear Cancelled and close,
 * so the caller must set RetParams before the window loads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Accounts
{
    /// <summary>
    /// Interaction logic for AccountSelection.xaml
    /// </summary>
    public partial class AccountSelection : Window
    {
        /// <summary>
        /// Serves as both input and output, and it is dereferenced in Window_Loaded, so it must be
        /// assigned before the window is shown.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        /// <summary>
        /// Key for the active/group condition; StartGrid and SetFilter both register the condition
        /// under this key, apart from the caller's "DF" filter.
        /// </summary>
        private string FilterName = "AFILTER";
        DataTable T;
        /// <summary>
        /// False until Window_Loaded has finished. While it is false, Group_Changed, SortChanged,
        /// GridAfterPaint and Date_Changed do nothing, so events raised during setup leave the grid
        /// and the balance alone.
        /// </summary>
        private bool Started = false;

        public AccountSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Index 0 means sort by name and 1 means sort by code, the same mapping SortChanged
            // and StartGrid use. Any SortChanged raised here is ignored because Started is still
            // false.
            SortOrder.SelectedIndex = Settings.AccountSort == "N" ? 0 : 1;
            Groups.ToolTip = "Accounts direcly under\nthe selected group are displayed";

            try
            {
                // With no date passed in, today is used. If today falls outside StartDate..EndDate
                // it is clamped to EndDate, so a period that ended last year opens on that year's
                // last day.
                if (!RetParams.ReportDate.HasValue)
                {
                    RetParams.ReportDate = DateExtension.GetJustDate(DateTime.Now);
                    if (RetParams.ReportDate < Settings.StartDate || RetParams.ReportDate > Settings.EndDate)
                        RetParams.ReportDate = Settings.EndDate;
                }

                ReportDate.OriginalDate = RetParams.ReportDate;

                // The grid's columns and browse source are set up before any filter is added to it
                // or any row is positioned.
                StartGrid();

                SetDefaultFilter();

                // When the sub-document fixes an account group, the group selector is preset and
                // the filter is rebuilt, because GetFilter reads Groups.ID.
                if (RetParams.SubDocument != null && RetParams.SubDocument.AccountGroup > 0)
                {
                    Groups.ID = RetParams.SubDocument.AccountGroup;
                    Groups.ReadData();
                    SetFilter();
                }

                // An alphanumeric key typed in the calling field is replayed to the grid to jump
                // to a matching row. This takes precedence over a known ID, which is used only
                // when no such key came in.
                if (RetParams.Key != Key.None && Utility.IsAlphaNumericKey(RetParams.Key))
                    AccountGrid.RepositionKey(RetParams.Key);
                else if (RetParams.ID > 0)
                    AccountGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch (Exception ex)
            {
                // Invalidate is paired with the IsValid checks in Select and TrySelect.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // Started is set even after an error, so later events still work and the balance is
            // read for whatever row is current.
            Started = true;
            GetBalance();
            PushFocus();
        }

        public void SetDefaultFilter()
        {
            // A caller-supplied condition goes under its own "DF" key, so SetFilter's group
            // condition is registered beside it under FilterName.
            if (!String.IsNullOrEmpty(RetParams.Filter))
            {
                AccountGrid.AddWhere("DF", RetParams.Filter);
                AccountGrid.Reset();
            }
        }

        /// <summary>
        /// Rebuilds the active/group condition from the current selector and resets the grid so it
        /// reloads with it.
        /// </summary>
        public void SetFilter()
        {
            string Where = GetFilter();

            AccountGrid.AddWhere(FilterName, Where);
            AccountGrid.Reset();
        }

        /// <summary>
        /// Builds the SQL condition text. With grouping "B", group 5 and IsCash true it gives
        /// "ACTIVE = 'Y' AND (ACCOUNTGROUP = 5 OR ACCOUNTGROUP IN (SELECT ID FROM
        /// ONEX.ACCOUNTGROUPCHILDREN(5)) OR CASH = 'Y')". Any other grouping value uses the
        /// ACCOUNTSGROUP names instead, and a group ID of 0 or less leaves only the ACTIVE test.
        /// </summary>
        public string GetFilter()
        {
            string Where = "ACTIVE = 'Y'";

            if (Groups.ID > 0)
            {
                // The OR CASH clause sits inside the parentheses, so cash accounts outside the
                // group are listed too, but they must still be active.
                Where += " AND (" + 
                    (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") +
                    " = " + Groups.ID.ToString() + " OR " +
                    (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") +
                    " IN (SELECT ID FROM ONEX." + 
                        (Settings.AccountGrouping == "B" ? "ACCOUNTGROUPCHILDREN" : "ACCOUNTSGROUPCHILDREN") +  
                        "(" + Groups.ID.ToString() + "))" +
                        (RetParams.IsCash ? " OR CASH = 'Y'" : "") + ")";
            }

            return Where;
        }

        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
                PushFocus();
            }
        }

        /// <summary>
        /// F2 in ProcessKey toggles SortOrder and so also ends up here.
        /// </summary>
        private void SortChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (Started)
            {
                if (SortOrder.SelectedIndex == 0)
                    AccountGrid.SetSortColumn("NAME");
                else
                    AccountGrid.SetSortColumn("CODE");

                AccountGrid.Reset();
                PushFocus();
            }
        }
        
        /// <summary>
        /// Only Name and Code are visible. The hidden TYPE, CHARGE, CASH, ACTIVE and ID columns are
        /// still loaded because Select, GetBalance and Leger_Click read them with
        /// GetCurrentFieldValue. ID is the primary key that RepositionNew searches by.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            // Exactly one of Name and Code becomes the sort column, chosen by
            // Settings.AccountSort, to match the SortOrder index set in Window_Loaded.
            if (Settings.AccountSort == "N")
                Column.IsSortColumn = true;
            Column.Width = 300;
            Column.FillGrid = true;
            AccountGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.Footer = "";
            Column.FieldName = "CODE";
            if (Settings.AccountSort != "N")
                Column.IsSortColumn = true;
            AccountGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "T";
            Column.Footer = "";
            Column.FieldName = "TYPE";
            Column.Hidden = true;
            AccountGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "C";
            Column.Footer = "";
            Column.FieldName = "CHARGE";
            Column.Hidden = true;
            AccountGrid.Columns.Add(Column);
            
            Column = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "B";
            Column.Footer = "";
            Column.FieldName = "CASH";
            Column.Hidden = true;
            AccountGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "A";
            Column.Footer = "";
            Column.FieldName = "ACTIVE";
            Column.Hidden = true;
            AccountGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, AccountGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            AccountGrid.Columns.Add(Column);

            AccountGrid.ProcessKey = ProcessKey;
            AccountGrid.AfterPaintAction = GridAfterPaint;
            // The initial condition is passed in under FilterName, the same key SetFilter later
            // uses.
            string Where = GetFilter();
            Dictionary<string, string> Filters = new Dictionary<string, string>();
            Filters.Add(FilterName, Where);
            AccountGrid.BrowseData = new Dorleno.SQLBrowse(AccountGrid, ConnectionString.Database, "ONEX.ACCOUNT", null, Filters);
            AccountGrid.Start();
        }

        /// <summary>
        /// Refreshes the balance on every repaint after startup, so the figure follows the current
        /// row.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            if (Started)
            {
                GetBalance();
            }
        }

        /// <summary>
        /// Returns true for the keys handled here (Enter, Escape and F2); false leaves every other
        /// key to the grid.
        /// </summary>
        public bool ProcessKey(Dorleno.DGrid Grid, Key Key)
        {
            bool Processed = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Processed = true;
                    break;

                case Key.Escape:
                    Cancel();
                    Processed = true;
                    break;

                case Key.F2:
                    // Only toggles the index; the resort itself happens in SortChanged.
                    SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
                    Processed = true;
                    break;
            }
            return Processed;
        }

        /// <summary>
        /// Each field must be present, otherwise a read error is shown and the window stays open.
        /// Fields already copied into RetParams before the failing step keep their new values.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() && AccountGrid.HasRows())
            {
                try
                {
                    FieldValue F;

                    F = AccountGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                        RetParams.ID = (int)F.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    F = AccountGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                        RetParams.Name = (string)F.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    F = AccountGrid.GetCurrentFieldValue("TYPE");
                    if (F.Present)
                    {
                        RetParams.Type = (string)F.Value;
                        // AllowedTypes is searched as a string, so type "B" passes against "LB"
                        // because IndexOf returns 1. An empty type also passes, because
                        // IndexOf("") is 0.
                        if (RetParams.AllowedTypes.IndexOf(RetParams.Type) < 0)
                            throw new DorlenoException(RetParams.Name + "\nCan not select this account here !");
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    F = AccountGrid.GetCurrentFieldValue("CHARGE");
                    if (F.Present)
                        RetParams.Charge = (string)F.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    F = AccountGrid.GetCurrentFieldValue("CASH");
                    if (F.Present)
                        RetParams.Cash = (string)F.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    F = AccountGrid.GetCurrentFieldValue("ACTIVE");
                    if (F.Present)
                    {
                        // Only "N" is rejected; any other value counts as enabled.
                        if ((string)F.Value == "N")
                            throw new DorlenoException(RetParams.Name + "\nThis account is not enabled !");
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // GetControls returns false both on an exception, which it reports itself, and
                    // when ACCOUNTINFO has no single row for the account.
                    if (!GetControls())
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // Cancelled is cleared only on this path. Cancel closes without touching it.
                    RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, this.Title);
                }
            }
        }

        /// <summary>
        /// Reads the account's ACCOUNTINFO row into RetParams. It returns true only when exactly
        /// one row comes back, and returns false without a message for zero or several rows. The
        /// finally block runs even if GetConnection threw, in which case Con is still null.
        /// </summary>
        public bool GetControls()
        {
            SqlConnection Con = null;
            bool Ok = false;

            try
            {
                Con = ConnectionString.GetConnection();
                SqlCommand cmd = new SqlCommand(
                    "SELECT * FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = " + RetParams.ID.ToString(), Con);
                DataSet T = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(T, "T");

                if (T.Tables["T"].Rows.Count == 1)
                {
                    DataRow R = T.Tables["T"].Rows[0];
                    // A DBNull in any of these three columns makes its cast throw, which is caught
                    // and reported as an error.
                    RetParams.IsControl = ((string)R["SUBACCOUNT"]) == "Y" ? true : false;
                    RetParams.IsSpecialControl = ((string)R["SPLCONTROL"]) == "Y" ? true : false;
                    RetParams.ControlId = (int)R["CONTROLID"];

                    Ok = true;
                }
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Con);
            }
            return Ok;
        }

        /// <summary>
        /// Shared by Escape, the close button and the cancel button.
        /// </summary>
        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            AccountGrid.Focus();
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
            // Focus goes back to the grid when Select fails and the window stays open.
            Select();
            PushFocus();
        }

        /// <summary>
        /// Opens the account list. If it reports a new LastID, the grid moves to that account and
        /// TrySelect may return it at once; otherwise the grid is refreshed to pick up edits.
        /// </summary>
        private void NewAccount_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AccountList F = new AccountList();
                F.AutoSelect = Settings.AutoSelect;
                F.Owner = this;
                F.ShowDialog();

                if (F.LastID > 0)
                {
                    AccountGrid.RepositionNew(F.LastID.ToString());
                    TrySelect(F.LastID);
                }
                else
                    AccountGrid.RepositionRefresh();
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, "Error");
            }
            PushFocus();
        }

        /// <summary>
        /// Selects only when AutoSelect is on and the grid's current row really has the given ID,
        /// since repositioning may not land on it.
        /// </summary>
        public void TrySelect(int ID)
        {
            if (Settings.AutoSelect && this.IsValid() && AccountGrid.HasRows())
            {
                try
                {
                    FieldValue F = AccountGrid.GetCurrentFieldValue("ID");
                    if (F.Present && (int)F.Value == ID)
                        Select();
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, this.Title);
                }
            }
        }

        public void GetBalance()
        {
            Balance.Visibility = Visibility.Hidden;
            Side.Visibility = Visibility.Hidden;

            if (AccountGrid.HasRows())
            {
                SqlConnection Con = null;
                try
                {
                    int AccountID = 0;

                    FieldValue F = AccountGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                        AccountID = (int)F.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    F = AccountGrid.GetCurrentFieldValue("TYPE");
                    if (F.Present)
                    {
                        string Type = (string)F.Value;
                        if ("AI".IndexOf(Type) < 0)
                        {
                            Con = ConnectionString.GetConnection();
                            SqlCommand cmd = new SqlCommand("SELECT ONEX.GETACCOUNTBAL (@ACCOUNT, @DATE, @TYPE, @GROUPING)", Con);
                            cmd.Parameters.AddWithValue("@ACCOUNT", AccountID);
                            // Assumes the date control holds a value; an empty one throws and is
                            // reported by the catch.
                            cmd.Parameters.AddWithValue("@DATE", DateExtension.GetJustDate(ReportDate.Date.Value.Date));
                            cmd.Parameters.AddWithValue("@TYPE", "R");
                            cmd.Parameters.AddWithValue("@GROUPING", Settings.AccountGrouping);
                            object R = cmd.ExecuteScalar();
                            if (R != DBNull.Value)
                            {
                                decimal B = (decimal)R;
                                if (B >= 0)
                                {
                                    Balance.OriginalAmount = B;
                                    Side.Text = "Dr.";
                                }
                                else
                                {
                                    Balance.OriginalAmount = Math.Abs(B);
                                    Side.Text = "Cr.";
                                }
                                Balance.Visibility = Visibility.Visible;
                                Side.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Con);
                }
            }
        }

        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                GetBalance();
            }
        }

        private void Leger_Click(object sender, RoutedEventArgs e)
        {
            if (AccountGrid.HasRows())
            {
                try
                {
                    LedgerParams LRet = new LedgerParams();
                    FieldValue F;

                    F = AccountGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                        LRet.Account = (int)F.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    F = AccountGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                        LRet.AccountName = (string)F.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    F = AccountGrid.GetCurrentFieldValue("TYPE");
                    if (F.Present)
                    {
                        string Type = (string)F.Value;
                        if ("AI".IndexOf(Type) < 0)
                        {
                            LRet.Start = DateExtension.GetJustDate(Settings.StartDate.Value);
                            LRet.End = DateExtension.GetJustDate(ReportDate.Date.Value.Date);
                            LRet.Editable = false;

                            FinancialReports.Ledger F1 = new FinancialReports.Ledger();
                            F1.Params = LRet;

                            F1.Owner = this;
                            F1.ShowDialog();
                        }
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, this.Title);
                }
            }
            PushFocus();
        }
    }
}

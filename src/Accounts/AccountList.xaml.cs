/*
 * Shows ledger accounts in a grid that pages data from ONEX.ACCOUNT, narrowed by the group picked
 * in Groups and ordered by name or code, and opens dialogs that act on the current row.
 * Window_Loaded builds the columns through StartGrid and only then sets Started, so the group and
 * sort handlers, which also fire during setup, reset the grid only after it exists. Each action
 * handler first checks IsValid and, when it needs a row, HasRows. It then reads the row's fields
 * with GetCurrentFieldValue and throws DataReadError if one is absent. Whatever happens, focus
 * returns to the grid through PushFocus.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Communication;
using Dorleno.PropertySystem;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System;

namespace Dorleno.Accounts
{ 
	/// <summary>
	/// Interaction logic for AccountList.xaml
	/// </summary>
	public partial class AccountList : Window
	{
        /// <summary>
        /// When true, TrySelect closes the window as soon as the current row is the account just
        /// created in New_Click.
        /// </summary>
        public bool AutoSelect;
        /// <summary>
        /// ID of the last account created from this window. New_Click sets it once the dialog
        /// reports Done, and it stays 0 until then.
        /// </summary>
        public int LastID = 0;

        DataTable T;
        /// <summary>
        /// Stays false while Window_Loaded sets the sort choice and builds the grid, so SortChanged
        /// and Group_Changed ignore events raised before the columns exist.
        /// </summary>
        bool Started;

        public AccountList()
		{
			this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The Delete button is hidden on every load, and Delete_Click is wired only to that
            // button.
            this.DButton.Visibility = Visibility.Collapsed;
            // AccountSort "N" selects Name (index 0) and any other value selects Code (index 1).
            // Started is still false here, so the SelectionChanged this raises does not touch the
            // grid.
            this.SortOrder.SelectedIndex = Settings.AccountSort == "N" ? 0 : 1;
            this.Groups.ToolTip = "Accounts direcly under\nthe selected group are displayed";

            try
            {
                this.StartGrid();
            }
            catch (Exception Exc)
            {
                // Setup failures are reported rather than thrown. Invalidate is called so that the
                // IsValid check at the top of each handler can refuse to act on a half-built grid.
                this.Invalidate();
                ExceptionMessage.ShowError(Exc, this.Title);
            }

            // Set even when StartGrid failed, so later group and sort changes still reach the
            // grid.
            this.Started = true;
            this.PushFocus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void PushFocus()
        {
            this.AccountGrid.Focus();
        }

        /// <summary>
        /// Defines the visible Name, Code and group columns, plus hidden columns for the key, both
        /// group IDs, the type and the country. It then binds the grid to ONEX.ACCOUNT through
        /// SQLBrowse and starts it. The first sort column follows AccountSort: "N" marks NAME, and
        /// any other value marks CODE.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn CL;

            CL = new DGridColumn(DGridColumnType.TextBox, this.AccountGrid);
            CL.DataType = DGridDataType.String;
            CL.Header = "Name";
            CL.Footer = "";
            CL.FieldName = "NAME";
            if (Settings.AccountSort == "N")
                CL.IsSortColumn = true;
            CL.FillGrid = true;
            this.AccountGrid.Columns.Add(CL);

            CL = new DGridColumn(DGridColumnType.TextBox, this.AccountGrid);
            CL.DataType = DGridDataType.String;
            CL.Header = "Code";
            CL.Footer = "";
            CL.FieldName = "CODE";
            if (Settings.AccountSort != "N")
                CL.IsSortColumn = true;
            this.AccountGrid.Columns.Add(CL);

            CL = new DGridColumn(DGridColumnType.TextBox, this.AccountGrid);
            CL.DataType = DGridDataType.String;
            CL.Header = "Account Group";
            CL.Footer = "";
            CL.FieldName = "GNAME";
            // AccountGrouping is spliced into the call as a literal and passed along with both
            // group ID columns, so one column definition serves either grouping.
            CL.Function = "ONEX.GETACCOUNTGROUP ('" + Settings.AccountGrouping +
                "', ACCOUNTGROUP, ACCOUNTSGROUP)";
            CL.Width = 440;
            this.AccountGrid.Columns.Add(CL);

            CL = new DGridColumn(DGridColumnType.TextBox, this.AccountGrid);
            CL.DataType = DGridDataType.Integer;
            CL.Header = "ID";
            CL.Footer = "";
            // ID is the hidden primary key that every handler reads to identify the current
            // account.
            CL.FieldName = "ID";
            CL.IsPrimaryKey = true;
            CL.Hidden = true;
            CL.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.AccountGrid.Columns.Add(CL);

            CL = new DGridColumn(DGridColumnType.TextBox, this.AccountGrid);
            CL.DataType = DGridDataType.Integer;
            CL.Header = "BID";
            CL.Footer = "";
            // ACCOUNTGROUP and ACCOUNTSGROUP hold the two group IDs. SetFilter and Edit_Click
            // choose between them by AccountGrouping, where "B" means ACCOUNTGROUP.
            CL.FieldName = "ACCOUNTGROUP";
            CL.Hidden = true;
            CL.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.AccountGrid.Columns.Add(CL);

            CL = new DGridColumn(DGridColumnType.TextBox, this.AccountGrid);
            CL.DataType = DGridDataType.Integer;
            CL.Header = "AID";
            CL.Footer = "";
            CL.FieldName = "ACCOUNTSGROUP";
            CL.Hidden = true;
            CL.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.AccountGrid.Columns.Add(CL);

            CL = new DGridColumn(DGridColumnType.TextBox, this.AccountGrid);
            CL.DataType = DGridDataType.String;
            CL.Header = "Type";
            CL.Footer = "";
            CL.FieldName = "TYPE";
            CL.Hidden = true;
            this.AccountGrid.Columns.Add(CL);

            CL = new DGridColumn(DGridColumnType.TextBox, this.AccountGrid);
            CL.DataType = DGridDataType.Integer;
            CL.Header = "Country";
            CL.Footer = "";
            CL.FieldName = "COUNTRY";
            // COUNTRY is computed per row by the function and is read only to pass to the address
            // dialogs.
            CL.Function = "ONEX.GETACCOUNTCOUNTRY (ID) AS COUNTRY";
            CL.Hidden = true;
            this.AccountGrid.Columns.Add(CL);

            this.AccountGrid.BrowseData = new SQLBrowse(this.AccountGrid, ConnectionString.Database,
                "ONEX.ACCOUNT", null, null);
            // Hands grid key presses to ProcessKey, whose return value reports whether the key was
            // handled.
            this.AccountGrid.ProcessKey = ProcessKey;
            this.AccountGrid.Start();
        }

        /// <summary>
        /// F2 flips the sort choice between Name and Code. Changing SelectedIndex raises
        /// SelectionChanged, so SortChanged does the actual resort. All other keys return false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;

            if (Key == Key.F2)
            {
                this.SortOrder.SelectedIndex = this.SortOrder.SelectedIndex == 0 ? 1 : 0;
                Handled = true;
            }

            return Handled;
        }

        /// <summary>
        /// Keeps a single where clause under the key "AG". With Groups.ID 12 and AccountGrouping
        /// "B" it adds "ACCOUNTGROUP = 12", and with any other grouping "ACCOUNTSGROUP = 12". An ID
        /// of 0 or less removes the clause so every account shows. Reset then reloads the grid with
        /// the new filter.
        /// </summary>
        public void SetFilter()
        {
            if (this.Groups.ID > 0)
            {
                string W = Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP";

                W = W + " = " + this.Groups.ID.ToString();
                this.AccountGrid.AddWhere("AG", W);
            }
            else
                this.AccountGrid.RemoveWhere("AG", true);

            this.AccountGrid.Reset();
        }

        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            if (this.Started)
            {
                this.SetFilter();
                this.PushFocus();
            }
        }

        /// <summary>
        /// Index 0 sorts on NAME and index 1 on CODE, and the grid is reset to reload in the new
        /// order. Settings.AccountSort is not written back, so the next load starts from the stored
        /// setting again.
        /// </summary>
        private void SortChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.Started)
            {
                if (this.SortOrder.SelectedIndex == 0)
                    this.AccountGrid.SetSortColumn("NAME");
                else
                    this.AccountGrid.SetSortColumn("CODE");

                this.AccountGrid.Reset();
                this.PushFocus();
            }
        }

        private void Account_Tree_Click(object sender, RoutedEventArgs e)
        {
            AccountsTree W;

            try
            {
                W = new AccountsTree();
                W.Owner = this;
                W.ShowDialog();
            }
            catch (Exception Exc)
            {
                ExceptionMessage.ShowError(Exc, this.Title);
            }

            this.PushFocus();
        }

        /// <summary>
        /// Opens NewAccount with the currently selected group as the default parent. On Done, the
        /// new ID taken from P is kept in LastID, the grid is moved onto the new row, and TrySelect
        /// may close the window.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            IOParams P;
            NewAccount W;

            if (this.IsValid())
            {
                try
                {
                    P = new IOParams();
                    P.ParentID = this.Groups.ID;
                    W = new NewAccount();
                    W.Params = P;
                    W.Owner = this;
                    W.ShowDialog();

                    if (W.Params.Done)
                    {
                        this.LastID = P.ID;
                        this.AccountGrid.RepositionNew(P.ID.ToString());
                        this.TrySelect();
                    }
                }
                catch (Exception Exc)
                {
                    ExceptionMessage.ShowError(Exc, this.Title);
                }
            }

            this.PushFocus();
        }

        /// <summary>
        /// Closes the window only when AutoSelect is set and the grid's current row carries the ID
        /// stored in LastID. If repositioning left the cursor elsewhere, the window stays open. A
        /// read failure is shown, not thrown.
        /// </summary>
        public void TrySelect()
        {
            FieldValue FV;

            if (this.AutoSelect && this.IsValid())
            {
                if (this.AccountGrid.HasRows())
                {
                    try
                    {
                        FV = this.AccountGrid.GetCurrentFieldValue("ID");

                        if (FV.Present)
                        {
                            if ((int)FV.Value == this.LastID)
                                this.Close();
                        }
                    }
                    catch (Exception Exc)
                    {
                        ExceptionMessage.ShowError(Exc, this.Title);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the current account's ID, name, code, type and parent group into IOParams for
        /// ChangeAccountGroup. If any field is absent, DataReadError is thrown and shown and no
        /// dialog opens. The grid is refreshed only when the dialog reports Done.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            IOParams P;
            ChangeAccountGroup W;
            string S = "";
            FieldValue FV;

            if (this.IsValid())
            {
                if (this.AccountGrid.HasRows())
                {
                    try
                    {
                        P = new IOParams();

                        FV = this.AccountGrid.GetCurrentFieldValue("ID");

                        if (FV.Present)
                            P.ID = (int)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);  

                        FV = this.AccountGrid.GetCurrentFieldValue("NAME");

                        if (FV.Present)
                            P.Name = (string)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        FV = this.AccountGrid.GetCurrentFieldValue("CODE");

                        if (FV.Present)
                            P.Code = (string)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        FV = this.AccountGrid.GetCurrentFieldValue("TYPE");

                        if (FV.Present)
                            P.Type = (string)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        // The parent passed on is the group column that matches the active
                        // grouping, the same choice SetFilter makes.
                        if (Settings.AccountGrouping == "B")
                            S = "ACCOUNTGROUP";
                        else
                            S = "ACCOUNTSGROUP";

                        FV = this.AccountGrid.GetCurrentFieldValue(S);

                        if (FV.Present)
                            P.ParentID = (int)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        W = new ChangeAccountGroup();
                        W.Params = P;
                        W.Owner = this;
                        W.ShowDialog();

                        if (W.Params.Done)
                            this.AccountGrid.RepositionRefresh();   
                    }
                    catch (Exception Exc)
                    {
                        ExceptionMessage.ShowError(Exc, this.Title);
                    }
                }
            }

            this.PushFocus();
        }

        /// <summary>
        /// Opens GetProperty for the current account; only ID and NAME are needed.
        /// </summary>
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            string Name;
            int ID;
            GetProperty W;
            PropertyParams P;
            FieldValue FV;

            if (this.IsValid())
            {
                if (this.AccountGrid.HasRows())
                {
                    try
                    {
                        ID = 0;
                        Name = "";

                        FV = this.AccountGrid.GetCurrentFieldValue("ID");

                        if (FV.Present)
                            ID = (int)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        FV = this.AccountGrid.GetCurrentFieldValue("NAME");

                        if (FV.Present)
                            Name = (string)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        // Properties are looked up with entity type "A", the same type code
                        // Attach_Click passes to Attachments, with the last two arguments fixed at
                        // 0.
                        P = new PropertyParams(Name, "A", ID, 0, 0);
                        W = new GetProperty();
                        W.IOParams = P;
                        W.Owner = this;
                        W.ShowDialog();
                    }
                    catch (Exception Exc)
                    {
                        ExceptionMessage.ShowError(Exc, this.Title);
                    }
                }
            }

            this.PushFocus();
        }

        /// <summary>
        /// Passes the current account's ID, name and country to ShipAddress. Unlike POS_Click, the
        /// grid is not refreshed after the dialog closes.
        /// </summary>
        private void Ship_Click(object sender, RoutedEventArgs e)
        {
            IOParams P;
            ShipAddress W;
            FieldValue FV;

            if (this.IsValid())
            {
                if (this.AccountGrid.HasRows())
                {
                    try
                    {
                        P = new IOParams();

                        FV = this.AccountGrid.GetCurrentFieldValue("ID");

                        if (FV.Present)
                            P.ID = (int)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        FV = this.AccountGrid.GetCurrentFieldValue("NAME");

                        if (FV.Present)
                            P.Name = (string)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        // Country comes from the hidden computed COUNTRY column, so the dialog
                        // gets the value as it was when the row was loaded.
                        FV = this.AccountGrid.GetCurrentFieldValue("COUNTRY");

                        if (FV.Present)
                            P.Country = (int)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        W = new ShipAddress();
                        W.Params = P;
                        W.Owner = this;
                        W.ShowDialog();
                    }
                    catch (Exception Exc)
                    {
                        ExceptionMessage.ShowError(Exc, this.Title);
                    }
                }
            }

            this.PushFocus();
        }

        private void POS_Click(object sender, RoutedEventArgs e)
        {
            IOParams P;
            POSAddress W;
            FieldValue FV;

            if (this.IsValid())
            {
                if (this.AccountGrid.HasRows())
                {
                    try
                    {
                        P = new IOParams();

                        FV = this.AccountGrid.GetCurrentFieldValue("ID");

                        if (FV.Present)
                            P.ID = (int)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        FV = this.AccountGrid.GetCurrentFieldValue("NAME");

                        if (FV.Present)
                            P.Name = (string)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        FV = this.AccountGrid.GetCurrentFieldValue("COUNTRY");

                        if (FV.Present)
                            P.Country = (int)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        W = new POSAddress();
                        W.Params = P;
                        W.Owner = this;
                        W.ShowDialog();
                        // Refreshes the grid every time POSAddress closes, whether or not anything
                        // was saved.
                        this.AccountGrid.RepositionRefresh();       
                    }
                    catch (Exception Exc)
                    {
                        ExceptionMessage.ShowError(Exc, this.Title);
                    }
                }
            }

            this.PushFocus();
        }

        /// <summary>
        /// Deletes the current account after a Yes/No prompt that shows its name. If ID or NAME is
        /// absent, nothing is asked and nothing happens.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            int ID;
            SqlConnection Connection = null;
            SqlCommand SC;
            string S;
            ErrorReturnResult Error;
            FieldValue FV;
            FieldValue NV;

            if (this.IsValid())
            {
                if (this.AccountGrid.HasRows())
                {
                    FV = this.AccountGrid.GetCurrentFieldValue("ID");
                    NV = this.AccountGrid.GetCurrentFieldValue("NAME");

                    if (FV.Present)
                    {
                        if (NV.Present)
                        {
                            S = (string)NV.Value;
                            S = S + "\nAre you sure you want to delete this Account ?";

                            if (MessageBox.Show(S, this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                // Error stays NoError unless the catch replaces it with
                                // ShowError's result, and only a NoError outcome removes the row
                                // from the grid.
                                Error = ErrorReturnResult.NoError;
                                ID = (int)FV.Value;

                                try
                                {
                                    Connection = ConnectionString.GetConnection();
                                    // Operator and session from Settings go to the procedure along
                                    // with the account ID, all as parameters.
                                    SC = new SqlCommand("EXEC ONEX.DELETEACCOUNT @OPERATOR, @SESSION, @ACCOUNT; ", Connection);
                                    // A timeout of 0 lets the command wait with no time limit.
                                    SC.CommandTimeout = 0;
                                    SC.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                                    SC.Parameters.AddWithValue("@SESSION", Settings.Session);
                                    SC.Parameters.AddWithValue("@ACCOUNT", ID);
                                    SC.ExecuteNonQuery();
                                }
                                catch (Exception Exc)
                                {
                                    Error = ExceptionMessage.ShowError(Exc, "Delete Account");
                                }
                                finally
                                {
                                    // Runs in finally, so the connection is handed back whether
                                    // the delete succeeded or failed.
                                    ConnectionString.CloseConnection(Connection);
                                }

                                if (Error == ErrorReturnResult.NoError)
                                    this.AccountGrid.RepositionDelete();
                            }
                        }
                    }
                }
            }

            this.PushFocus();
        }

        /// <summary>
        /// Opens Attachments for the current account, identified by EId, the type "A" and its name.
        /// A missing ID or NAME throws DataReadError before the dialog opens.
        /// </summary>
        private void Attach_Click(object sender, RoutedEventArgs e)
        {
            int ID;
            string Name;
            Attachments W;
            FieldValue FV;

            if (this.IsValid())
            {
                if (this.AccountGrid.HasRows())
                {
                    try
                    {
                        ID = 0;
                        Name = "";

                        FV = this.AccountGrid.GetCurrentFieldValue("ID");

                        if (FV.Present)
                            ID = (int)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        FV = this.AccountGrid.GetCurrentFieldValue("NAME");

                        if (FV.Present)
                            Name = (string)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError); 

                        W = new Attachments();
                        W.EId = ID;
                        W.Type = "A";
                        W.EntityName = Name;
                        W.Owner = this;
                        W.ShowDialog();
                    }
                    catch (Exception Exc)
                    {
                        ExceptionMessage.ShowError(Exc, this.Title);
                    }
                }
            }

            this.PushFocus();
        }
    }
}

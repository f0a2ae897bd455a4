/*
 * Maintains the ledger account group table. A data grid lists the groups and drives New, Edit and
 * Delete, while a tree beside it shows the same rows nested by PARENT. The grid's browse source,
 * the tree query and the delete procedure each pick their table or procedure from
 * Settings.AccountGrouping, so the three must change together. Loading builds the grid columns,
 * sizes the tree panel to the grid and then reads the tree; a failure there invalidates the
 * window, and the action handlers check IsValid before acting. The tree is rebuilt only on load
 * and by Refresh, not after New, Edit or Delete.
 */
using System;
using System.Data;
using System.Windows.Media;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dorleno;

namespace Dorleno.Accounts
{
    /// <summary>
    /// Interaction logic for AccountGroups.xaml
    /// </summary>
    public partial class AccountGroups : Window
    {
        /// <summary>
        /// Holds the ID of the most recent group created through New. It stays 0 until a New
        /// succeeds, and AccountGroupSelection reads it after this window closes to reposition its
        /// own grid.
        /// </summary>
        public int LastID;
        public AccountGroups()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.StartGrid();
                // Runs after StartGrid so the grid already has a height. The value is assigned
                // once here, not bound, so the tree panel keeps this height afterwards.
                TreeGrid.Height = GroupGrid.ActualHeight;
                this.BuildGroupTree();
            }
            catch (Exception E)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(E, Title);
            }

            this.PushFocus();
        }

        /// <summary>
        /// Defines the grid columns and then starts browsing. Each column's FieldName is the key
        /// that Edit_Click and Delete_Click pass to GetCurrentFieldValue, so renaming one breaks
        /// those reads; the hidden columns are there so PARENT, LISTORDER, BUILTIN and TYPE can be
        /// read from the current row.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, GroupGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.IsSortColumn = true;
            C.FillGrid = true;
            GroupGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GroupGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            // ID is the primary key, and RepositionNew receives it as a string to find a row.
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GroupGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GroupGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "PARENT";
            C.Footer = "";
            C.FieldName = "PARENT";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GroupGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GroupGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "LISTORDER";
            C.Footer = "";
            C.FieldName = "LISTORDER";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            GroupGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, GroupGrid);
            C.Header = "T";
            C.Footer = "";
            C.ToolTip = "Part of Trading Account";
            C.FieldName = "TRADING";
            // Only the exact string "Y" shows as checked; any other value, such as "N", is
            // unchecked.
            C.GetBool = delegate(string Val) { return Val == "Y" ? true : false; };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            GroupGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GroupGrid);
            C.DataType = DGridDataType.String;
            C.Header = "S";
            C.ToolTip = "Schedule";
            C.Footer = "";
            C.FieldName = "SCHEDULE";
            GroupGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, GroupGrid);
            C.Header = "R";
            C.Footer = "";
            C.ToolTip = "Show Amount Below Sub-Groups in Quick Reports";
            C.FieldName = "TOTAL";
            C.GetBool = delegate(string Val) { return Val == "Y" ? true : false; };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            GroupGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GroupGrid);
            C.DataType = DGridDataType.String;
            C.Header = "B";
            C.Footer = "";
            C.FieldName = "BUILTIN";
            C.Hidden = true;
            GroupGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GroupGrid);
            C.DataType = DGridDataType.String;
            C.Header = "TY";
            C.Footer = "";
            C.FieldName = "TYPE";
            C.Hidden = true;
            GroupGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GroupGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Type";
            C.Footer = "";
            C.FieldName = "TNAME";
            // TNAME is computed by the query from TYPE: 'C' shows Customers, 'V' Vendors, 'F'
            // Fixed Assets, and any other code an empty string.
            C.Function = "IIF(TYPE = 'C', 'Customers', IIF(TYPE = 'V', 'Vendors', IIF(TYPE = 'F', 'Fixed Assets', ''))) AS TNAME";
            GroupGrid.Columns.Add(C);

            // The "B" setting selects ONEX.ACCOUNTGROUP and every other value selects
            // ONEX.ACCOUNTSGROUP. Start runs only after all columns and the browse source are set.
            GroupGrid.BrowseData = new SQLBrowse(GroupGrid, ConnectionString.Database,
                Settings.AccountGrouping == "B" ? "ONEX.ACCOUNTGROUP" : "ONEX.ACCOUNTSGROUP");
            GroupGrid.Start();
        }

        private void Window_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Reads every group, ordered by LISTORDER, into one DataTable and closes the connection.
        /// It then rebuilds the tree from the rows whose PARENT is 0 and descends through Traverse.
        /// On a read error the message is shown and the existing tree stays as it was, because the
        /// rebuild is skipped. Rows whose parent chain never reaches a 0 parent are not shown.
        /// </summary>
        private void BuildGroupTree()
        {
            DataTable T = null;

            ErrorReturnResult ER = ErrorReturnResult.NoError;
            SqlConnection SqlCon = null;
            try
            {
                SqlCon = ConnectionString.GetConnection();
                SqlCommand SqlCmd = new SqlCommand(
                    "SELECT ID, NAME, PARENT, SCHEDULE, TOTAL, LISTORDER FROM " +
                    (Settings.AccountGrouping == "B" ? "ONEX.ACCOUNTGROUP" : "ONEX.ACCOUNTSGROUP") +
                    " ORDER BY LISTORDER; ", SqlCon);
                DataSet DS = new DataSet();
                SqlDataAdapter SqlAdapter = new SqlDataAdapter(SqlCmd);
                SqlAdapter.Fill(DS, "T");
                T = DS.Tables["T"];
            }
            catch (Exception E)
            {
                ER = ExceptionMessage.ShowError(E, "Group Tree Read Error");
            }
            finally
            {
                // Runs on success and failure alike; SqlCon is still null here if GetConnection
                // threw.
                ConnectionString.CloseConnection(SqlCon);
            }

            if (ER == ErrorReturnResult.NoError)
            {
                GroupTree.Items.Clear();
                foreach (DataRow R in T.Rows)
                {
                    // The casts require PARENT and ID to be non-null integers, and NAME, SCHEDULE
                    // and TOTAL to be non-null strings, in every row.
                    int ParentID = (int)R["PARENT"];
                    if (ParentID == 0)
                    {
                        int ID = (int)R["ID"];
                        TreeViewItem TV = new TreeViewItem();
                        TextBlock H = new TextBlock();
                        // The header is the name in the highlight brush, followed by five spaces
                        // and a gray 9-point tag. The tag is SCHEDULE plus "+" when TOTAL is "Y",
                        // so schedule "A" with TOTAL "Y" shows "     A+".
                        TV.Header = InlinesBuilder.AddText(
                            InlinesBuilder.AddText(H, (string)R["NAME"], FontStyles.Normal, FontWeights.Normal, Settings.Global.HighlightTextBoxBrush, CommonProperties.DefaultFontSize, "Arial", null),
                            "     " + (string)R["SCHEDULE"] + ((string)R["TOTAL"] == "Y" ? "+" : ""),
                            FontStyles.Normal, FontWeights.Normal, Brushes.Gray, 9d, "Arial", null);
                        TV.IsExpanded = true;
                        GroupTree.Items.Add(TV);
                        Traverse(TV, T, ID);
                    }
                }
            }
        }

        /// <summary>
        /// Adds under TV every row whose PARENT equals ParentID and recurses into each one,
        /// scanning the whole table at every node. The table is in LISTORDER order and rows are
        /// visited in table order, so siblings appear in LISTORDER. Children use the label brush
        /// rather than the highlight brush used for roots.
        /// </summary>
        private void Traverse(TreeViewItem TV, DataTable T, int ParentID)
        {
            foreach (DataRow R in T.Rows)
            {
                int Parent = (int)R["PARENT"];
                if (Parent == ParentID)
                {
                    TreeViewItem TV1 = new TreeViewItem();
                    TextBlock H = new TextBlock();
                    TV1.Header = InlinesBuilder.AddText(
                        InlinesBuilder.AddText(H, (string)R["NAME"], FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush, CommonProperties.DefaultFontSize, "Arial", null),
                        "     " + (string)R["SCHEDULE"] + ((string)R["TOTAL"] == "Y" ? "+" : ""),
                        FontStyles.Normal, FontWeights.Normal, Brushes.Gray, 9d, "Arial", null);
                    TV1.IsExpanded = true;
                    TV.Items.Add(TV1);
                    int ID = (int)R["ID"];
                    Traverse(TV1, T, ID);
                }
            }
        }

        private void RefreshTree(object sender, RoutedEventArgs e)
        {
            this.BuildGroupTree();
            this.PushFocus();
        }

        private void PushFocus()
        {
            GroupGrid.Focus();
        }

        /// <summary>
        /// Opens the AccountsTree window modally; focus returns to the grid whether it closed
        /// normally or failed to open.
        /// </summary>
        private void AccountsTree(object sender, RoutedEventArgs e)
        {
            try
            {
                AccountsTree FR = new AccountsTree();
                FR.Owner = this;
                FR.ShowDialog();
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, Title);
            }
            
            this.PushFocus();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Creates a child of the currently selected group, whose ID becomes ParentID for
        /// NewAccountGroup. With no current row the read fails and DataReadError is reported
        /// instead of opening the dialog. The dialog fills Params and sets Done when it saved; only
        /// then is LastID recorded and the grid moved to the new row.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                try
                {
                    IOParams Params = new IOParams();

                    FieldValue F = GroupGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        Params.ParentID = (int)F.Value;
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    NewAccountGroup FR = new NewAccountGroup();
                    FR.Params = Params;
                    FR.Owner = this;
                    FR.ShowDialog();

                    if (Params.Done)
                    {
                        LastID = Params.ID;
                        GroupGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, Title);
                }
            }

            this.PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            // HasRows guards the reads below, and all nine fields must be present or no dialog
            // opens.
            if (WinExtension.IsValid(this) && GroupGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();
                    FieldValue F = GroupGrid.GetCurrentFieldValue("ID");
                    FieldValue F1 = GroupGrid.GetCurrentFieldValue("PARENT");
                    FieldValue F2 = GroupGrid.GetCurrentFieldValue("NAME");
                    FieldValue F3 = GroupGrid.GetCurrentFieldValue("LISTORDER");
                    FieldValue F4 = GroupGrid.GetCurrentFieldValue("TRADING");
                    FieldValue F5 = GroupGrid.GetCurrentFieldValue("BUILTIN");
                    FieldValue F6 = GroupGrid.GetCurrentFieldValue("SCHEDULE");
                    FieldValue F7 = GroupGrid.GetCurrentFieldValue("TOTAL");
                    FieldValue F8 = GroupGrid.GetCurrentFieldValue("TYPE");
                    if (F.Present && F1.Present && F2.Present && F3.Present && F4.Present && F5.Present && F6.Present && F7.Present && F8.Present)
                    {
                        Params.ID = (int)F.Value;
                        Params.ParentID = (int)F1.Value;
                        Params.Name = (string)F2.Value;
                        Params.ListOrder = (int)F3.Value;
                        // The Y/N columns become booleans, and only "Y" counts as true.
                        Params.IsTrading = (string)F4.Value == "Y" ? true : false;
                        Params.IsBuiltIn = (string)F5.Value == "Y" ? true : false;
                        Params.Schedule = (string)F6.Value;
                        Params.IsTotal = (string)F7.Value == "Y" ? true : false;
                        Params.Type = (string)F8.Value;

                        // EditAccountGroup writes its result into the same Params object. Done
                        // signals a save, after which the grid reloads and keeps its position.
                        EditAccountGroup FR = new EditAccountGroup();
                        FR.Params = Params;
                        FR.Owner = this;
                        FR.ShowDialog();
                        if (Params.Done)
                        {
                            GroupGrid.RepositionRefresh();
                        }
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, Title);
                }
            }

            this.PushFocus();
        }

        /// <summary>
        /// Asks for confirmation with the group's name, then runs the delete procedure chosen by
        /// Settings.AccountGrouping, passing the operator, session and ID as bound parameters. The
        /// grid drops the row only when the call raised no error; any database error is shown and
        /// the row stays.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this) && GroupGrid.HasRows())
            {
                FieldValue F = GroupGrid.GetCurrentFieldValue("ID");
                FieldValue F2 = GroupGrid.GetCurrentFieldValue("NAME");
                if (F.Present && F2.Present)
                {
                    if (MessageBox.Show((string)F2.Value  + "\nDelete this group ?", this.Title,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        ErrorReturnResult ER = ErrorReturnResult.NoError;
                        int ID = (int)F.Value;

                        SqlConnection SqlCon = null;
                        try
                        {
                            SqlCon = ConnectionString.GetConnection();
                            SqlCommand SqlCmd = new SqlCommand("EXEC " + (Settings.AccountGrouping == "B" ? "ONEX.DELETEACCOUNTGROUP" : "ONEX.DELETEACCOUNTSGROUP") + " @OPERATOR, @SESSION, @ID; ", SqlCon);
                            SqlCmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            SqlCmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                            SqlCmd.Parameters.AddWithValue("@ID", ID);
                            SqlCmd.ExecuteNonQuery();
                        }
                        catch (Exception E)
                        {
                            ER = ExceptionMessage.ShowError(E, "Delete Group");
                        }
                        finally
                        {
                            ConnectionString.CloseConnection(SqlCon);
                        }

                        if (ER == ErrorReturnResult.NoError)
                        {
                            GroupGrid.RepositionDelete();
                        }
                    }
                }
            }
            this.PushFocus();
        }
    }
}

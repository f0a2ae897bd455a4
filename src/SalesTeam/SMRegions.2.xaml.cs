/*
 * Maintains sales regions and cities from one window. The region grid browses ONEX.S_REGION, and a
 * tree built from ONEX.S_REGIONTREE shows the hierarchy. Clicking a tree node narrows the grid to
 * that region's children through a "PT" where clause, and F2 clears it. Adding or editing a region
 * opens the RegionBorder overlay over a disabled MainPanel and saves through ONEX.NES_REGION. The
 * city overlay lists ONEX.S_CITY filtered by state through a "CT" clause, and a nested
 * NECityBorder editor saves through ONEX.NES_CITY. RegionId and CityId carry the edited key
 * between the open and save handlers, where 0 means a new record.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.SalesTeam
{
    public partial class SMRegions : Window
    {
        private int RegionId;
        private int CityId;
        public SMRegions()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // The tree's height is copied once, at load, from the region grid's rendered
                // height.
                RTree.Height = RegionGrid.ActualHeight;
                StartCityGrid();
            }
            catch (Exception ex)
            {
                // If grid setup throws, the error is shown and loading continues, so the overlays
                // are still hidden and the tree is still requested.
                ExceptionMessage.ShowError(ex, Title);
            }

            // All three overlays stay hidden until a New, Edit or City button opens one.
            RegionBorder.Visibility = Visibility.Hidden;
            CityBorder.Visibility = Visibility.Hidden;
            NECityBorder.Visibility = Visibility.Hidden;

            // The task is discarded because GetTreeAsync shows its own errors. Its code before the
            // first await runs synchronously, so StartWait has already disabled the window when
            // this call returns.
            _ = GetTreeAsync();
            PushFocus();
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void PushFocus()
        {
            RegionGrid.Focus();
        }
        private void CityPushFocus()
        {
            CityGrid.Focus();
        }

        /// <summary>
        /// Disables the whole window and shows the wait message while the tree loads. It must be
        /// paired with StopWait, which GetTreeAsync calls in its finally block.
        /// </summary>
        public void StartWait()
        {
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            Cursor = Cursors.Wait;
            IsEnabled = false;
        }
        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// The columns must be added before Start. A column with a Function supplies an SQL
        /// expression whose alias matches its FieldName. The hidden ID column is the primary key
        /// that GetCurrentFieldValue("ID") and RepositionNew rely on.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn g = new DGridColumn(DGridColumnType.TextBox, RegionGrid);
            g.DataType = DGridDataType.String;
            g.Header = "Name";
            g.Footer = "";
            g.FieldName = "NAME";
            g.IsSortColumn = true;
            g.FillGrid=true;
            RegionGrid.Columns.Add(g);

            g = new DGridColumn(DGridColumnType.TextBox, RegionGrid);
            g.DataType = DGridDataType.String;
            g.Header = "Parent";
            g.Footer = "";
            g.FieldName = "RGNAME";
            // The alias RGNAME matches FieldName, so this column shows the value computed from the
            // row's PARENT. TLNAME below does the same from SALESMAN.
            g.Function = "ONEX.S_GETREGION(PARENT) AS RGNAME";
            RegionGrid.Columns.Add(g);

            g = new DGridColumn(DGridColumnType.TextBox, RegionGrid);
            g.DataType = DGridDataType.String;
            g.Header = "Team Leader";
            g.Footer = "";
            g.FieldName = "TLNAME";
            g.Function = "ONEX.S_GETSALESMAN(SALESMAN) AS TLNAME";
            RegionGrid.Columns.Add(g);

            g = new DGridColumn(DGridColumnType.TextBox, RegionGrid);
            g.DataType = DGridDataType.Integer;
            g.Header = "AD";
            g.Footer = "";
            g.FieldName = "ADDRESS";
            g.Hidden = true;
            g.HorizontalContentAlignment = HorizontalAlignment.Center;
            RegionGrid.Columns.Add(g);

            g = new DGridColumn(DGridColumnType.TextBox, RegionGrid);
            g.DataType = DGridDataType.Integer;
            g.Header = "ID";
            g.Footer = "";
            g.FieldName = "ID";
            g.IsPrimaryKey = true;
            g.Hidden = true;
            g.HorizontalContentAlignment = HorizontalAlignment.Center;
            RegionGrid.Columns.Add(g);

            RegionGrid.BrowseData = new SQLBrowse(RegionGrid, ConnectionString.Database, "ONEX.S_REGION", null, null);
            RegionGrid.Start();
            // Key presses are routed to ProcessKey, which handles only F2.
            RegionGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            // The grid starts unfiltered: any "PT" clause is removed and the grid is reset.
            SetFilter(0, "");
        }
        /// <summary>
        /// Returns true only for F2, after clearing the parent filter, and false for every other
        /// key. CityGrid installs the same handler, so F2 there also clears the region grid's
        /// filter.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool P = false;
            _ = Grid.ActiveColumns[Grid.CurrentColumn];
            if (Key == Key.F2)
            {
                SetFilter(0, "");
                P = true;
            }
            return P;
        }
        /// <summary>
        /// For a positive Id this sets a where clause under the key "PT" and a hint text. For
        /// example, Id 7 with Name "North" gives "PARENT = 7" and "Regions under North. Press F2 to
        /// clear the Filter". Zero or a negative Id removes the clause and blanks the hint. Reset
        /// reloads the grid in both cases.
        /// </summary>
        public void SetFilter(int Id, string Name)
        {
            if (Id > 0)
            {
                Filter.Text = "Regions under " + Name + ". Press F2 to clear the Filter";
                string where = "PARENT = " + Id.ToString();
                RegionGrid.AddWhere("PT", where);
            }
            else
            {
                Filter.Text = "";
                RegionGrid.RemoveWhere("PT", true);
            }
            RegionGrid.Reset();
            PushFocus();
        }
        /// <summary>
        /// Loads every row of the region tree rooted at Root (fixed at 0), ordered by NAME, and
        /// rebuilds RTree from them. Returns true only when both the load and the build succeed.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GetTreeAsync()
        {
            bool P = false;
            int Root = 0;
            DataTable T = new DataTable();
            SqlConnection Connection = null;
            // StartWait runs before the try block so that the finally block always ends the wait,
            // even when opening the connection fails.
            StartWait();
            try
            {
                string Sql = "SELECT * FROM ONEX.S_REGIONTREE(" + Root.ToString() + ") ORDER BY NAME; ";
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(Sql, Connection)
                {
                    CommandTimeout = 0
                };
                await Command.ExecuteNonQueryAsync();
                Command.CommandText = Sql;
                T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                P = true;
            }
            catch (Exception ex)
            {
                P = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // The connection is closed and the window re-enabled whether the load worked or
                // not.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // The tree is rebuilt only after a successful load, so a failed load leaves the
            // existing tree in place.
            if (P)
            {
                try
                {
                    // Clearing first keeps a refresh from duplicating nodes.
                    RTree.Items.Clear();
                    foreach (DataRow R in T.Rows)
                    {
                        // With Root 0, each row whose PARENT is 0 becomes a top-level node.
                        // Otherwise only the row whose ID equals Root does. DrillDown then
                        // attaches every descendant beneath that node.
                        if (Root == 0)
                        {
                            // The (int) casts need non-null integer columns. A DBNull throws, the
                            // error is shown by the catch below, and the method returns false.
                            if ((int)(R["PARENT"]) == 0)
                            {
                                TreeViewItem Tv = GetTreeViewItem(R);
                                RTree.Items.Add(Tv);
                                DrillDown(Tv, T, (int)R["ID"]);
                            }
                        }
                        else
                        {
                            if ((int)R["ID"] == Root)
                            {
                                TreeViewItem Tv = GetTreeViewItem(R);
                                RTree.Items.Add(Tv);
                                DrillDown(Tv, T, (int)R["ID"]);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    P = false;
                    ExceptionMessage.ShowError(ex, Title);
                }
                // The timestamp is set whenever the load succeeded, even if building the tree then
                // failed.
                Updated.Text = Utility.GetUpdatedTime();
            }
            PushFocus();
            return P;
        }
        /// <summary>
        /// Builds a node header as a DockPanel with the region name docked left and the team leader
        /// docked right. LastChildFill is false, so the leader text stays on the right instead of
        /// filling the remaining width.
        /// </summary>
        private TreeViewItem GetTreeViewItem(DataRow r)
        {
            TreeViewItem T = new TreeViewItem();

            DockPanel D = new DockPanel();
            D.LastChildFill = false;
            T.Header = D;

            TextBlock N = new TextBlock();
            N.Text = (string)r["NAME"];
            N.Foreground = Settings.Global.LabelBrush;
            // The shared font size is applied only when it is positive, and the font family only
            // when it is non-empty. Otherwise the control defaults remain.
            if (CommonProperties.FontSize > 0) 
                N.FontSize = CommonProperties.FontSize;
            if (!string.IsNullOrEmpty(CommonProperties.FontFamily))
                N.FontFamily = new FontFamily(CommonProperties.FontFamily);
            N.VerticalAlignment = VerticalAlignment.Center;
            // The handler captures row r, so a click filters the grid to that region's children.
            // Marking the event handled stops it from being processed further up the visual tree.
            D.MouseDown += (s, e) =>
            {
                SetFilter((int)r["ID"], (string)r["NAME"]);
                e.Handled = true;
            };
            D.Children.Add(N);
            DockPanel.SetDock(N, Dock.Left);

            // The second text block shows the team leader in light italic, with 12 units of
            // horizontal margin, docked right.
            N = new TextBlock();
            N.Text = (string)r["TEAMLEADER"];
            if (CommonProperties.FontSize > 0)
                N.FontSize = CommonProperties.FontSize;
            if (!string.IsNullOrEmpty(CommonProperties.FontFamily))
                N.FontFamily = new FontFamily(CommonProperties.FontFamily);
            N.FontWeight = FontWeights.UltraLight;
            N.Foreground = Settings.Global.LabelBrush;
            N.VerticalAlignment = VerticalAlignment.Center;
            N.FontStyle = FontStyles.Italic;
            N.Margin = new Thickness(12,0,12,0);
            N.Foreground = Settings.Global.HighlightTextBoxBrush;
            D.Children.Add(N);
            DockPanel.SetDock(N, Dock.Right);

            return T;
        }
        /// <summary>
        /// Adds a child node under tv for every row whose PARENT equals pid, then recurses into
        /// that child. For example, rows A(ID 1, PARENT 0), B(ID 2, PARENT 1) and C(ID 3, PARENT 2)
        /// give the chain A &gt; B &gt; C. Each call scans the whole table.
        /// </summary>
        private void DrillDown(TreeViewItem tv, DataTable t, int pid)
        {
            foreach (DataRow R in t.Rows)
            {
                if ((int)R["PARENT"] == pid)
                {
                    TreeViewItem Tv = GetTreeViewItem(R);
                    tv.Items.Add(Tv);
                    int ID = (int)R["ID"];
                    DrillDown(Tv, t, ID);
                }
            }
        }
        private async void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The result is ignored because GetTreeAsync reports its own errors.
            _ = await GetTreeAsync();
        }
        /// <summary>
        /// Hides both the region editor and the city overlay and re-enables MainPanel. It backs
        /// region cancel, a successful region save and the city overlay's exit.
        /// </summary>
        private void ReturnToMain()
        {
            RegionBorder.Visibility = Visibility.Hidden;
            CityBorder.Visibility = Visibility.Hidden;
            MainPanel.IsEnabled = true;
            PushFocus();
        }
        private void ResetRegion()
        {
            RegionName.Text = "";
            // Parent and TeamLeader are selector controls cleared through ResetData rather than by
            // text.
            Parent.ResetData();
            TeamLeader.ResetData();
            Description.Text = "";
        }
        private void RM_Click(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        private void NewRegion_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    RegionId = 0;
                    ResetRegion();
                    MainPanel.IsEnabled = false;
                    RTitle.Text = "New Region";
                    RegionBorder.Visibility = Visibility.Visible;
                    RegionName.Focus();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Requires at least one row. It reads the current row's ID and reloads that region from
        /// ONEX.S_REGION, and exactly one row must come back. The string casts need non-null NAME
        /// and DESCRIPTION, and a DBNull there is shown as an error.
        /// </summary>
        private void EditRegion_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (RegionGrid.HasRows())
                {
                    SqlConnection Connection = null;
                    try
                    {
                        FieldValue I = RegionGrid.GetCurrentFieldValue("ID");
                        if (I.Present)
                        {
                            RegionId = (int)I.Value;
                            Connection = ConnectionString.GetConnection();
                            SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.S_REGION WHERE ID = " + RegionId.ToString() + ";", Connection);
                            DataSet DataSet = new DataSet();
                            SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                            Adapter.Fill(DataSet, "T");
                            DataTable DataTable = DataSet.Tables["T"];
                            if (DataTable.Rows.Count == 1)
                            {
                                ResetRegion();
                                RegionName.Text = (string)DataTable.Rows[0]["NAME"];
                                // Both IDs are assigned before ReadData is called on each
                                // selector.
                                Parent.ID = (int)DataTable.Rows[0]["PARENT"];
                                TeamLeader.ID = (int)DataTable.Rows[0]["SALESMAN"];
                                Description.Text = (string)DataTable.Rows[0]["DESCRIPTION"];

                                Parent.ReadData();
                                TeamLeader.ReadData();

                                MainPanel.IsEnabled = false;
                                RTitle.Text = "Edit Region";
                                RegionBorder.Visibility = Visibility.Visible;
                                RegionName.Focus();
                            }
                            else
                                throw new DorlenoException("Selected Region is not available now !");
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                    finally
                    {
                        // Closes the connection on every path, including the thrown "not
                        // available" case.
                        ConnectionString.CloseConnection(Connection);
                    }
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Runs only after the Yes confirmation. The name is passed through GetValidatedSQLText and
        /// trimmed. On success the grid is repositioned and the editor closed. The tree is not
        /// rebuilt here; Refresh does that.
        /// </summary>
        private void Save_Region(object sender, RoutedEventArgs e)
        {
            bool P = false;
            int NewId = 0;
            if (AlertBox.MessageBoxEx("Save Region.\nAre you sure you want to continue saving ?",
                "Save Region", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SqlConnection Connection = null;
                try
                {
                    string RName = Utility.GetValidatedSQLText(RegionName.Text).Trim();
                    if (string.IsNullOrEmpty(RName))
                        throw new DorlenoException("Name is empty !");
                    Connection = ConnectionString.GetConnection();

                    SqlCommand Command = new SqlCommand("EXEC ONEX.NES_REGION @OPERATOR, @SESSION, @ID, @PARENT, @SALESMAN, @NAME, @DESCRIPTION, @NID OUTPUT; ", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", RegionId);
                    Command.Parameters.AddWithValue("@PARENT", Parent.ID);
                    Command.Parameters.AddWithValue("@SALESMAN", TeamLeader.ID);
                    Command.Parameters.AddWithValue("@NAME", RName);
                    Command.Parameters.AddWithValue("@DESCRIPTION", Utility.GetValidatedSQLText(Description.Text).Trim());
                    // @NID is an int output parameter that the procedure fills with the key of a
                    // newly created region.
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    // The output key is read only for a new region. An edit keeps its existing
                    // RegionId.
                    if (RegionId == 0)
                        NewId = (int)(Command.Parameters["@NID"].Value);
                    P = true;
                }
                catch (Exception Ex)
                {
                    P = false;
                    ExceptionMessage.ShowError(Ex);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                if (P)
                {
                    // A new row is located by its new key passed as a string. An edited row is
                    // refreshed in place.
                    if (RegionId == 0)
                        RegionGrid.RepositionNew(NewId.ToString());
                    else
                        RegionGrid.RepositionRefresh();
                    ReturnToMain();
                }
            }
            else
                PushFocus();
        }

        /// <summary>
        /// Builds three columns: the name, the state name computed from STATE through
        /// ONEX.GETSTATE, and a hidden ID primary key. The grid then browses ONEX.S_CITY.
        /// </summary>
        public void StartCityGrid()
        {
            DGridColumn g = new DGridColumn(DGridColumnType.TextBox, CityGrid);
            g.DataType = DGridDataType.String;
            g.Header = "Name";
            g.Footer = "";
            g.FieldName = "NAME";
            g.IsSortColumn = true;
            g.FillGrid = true;
            CityGrid.Columns.Add(g);

            g = new DGridColumn(DGridColumnType.TextBox, CityGrid);
            g.DataType = DGridDataType.String;
            g.Header = "State";
            g.ToolTip = "State or Province";
            g.Footer = "";
            g.FieldName = "SNAME";
            g.Function = "ONEX.GETSTATE(STATE) AS SNAME";
            CityGrid.Columns.Add(g);

            g = new DGridColumn(DGridColumnType.TextBox, CityGrid);
            g.DataType = DGridDataType.Integer;
            g.Header = "ID";
            g.Footer = "";
            g.FieldName = "ID";
            g.IsPrimaryKey = true;
            g.Hidden = true;
            g.HorizontalContentAlignment = HorizontalAlignment.Center;
            CityGrid.Columns.Add(g);

            // This shares the region grid's ProcessKey, so F2 in the city grid clears the region
            // grid's parent filter.
            CityGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            CityGrid.BrowseData = new SQLBrowse(CityGrid, ConnectionString.Database, "ONEX.S_CITY", null, null);
            CityGrid.Start();
        }
        /// <summary>
        /// Filters cities by the State selector under the key "CT". For example, State.ID 12 gives
        /// "STATE = 12". An ID of 0 or less removes the clause. The grid is reset and focused
        /// either way.
        /// </summary>
        public void CityFilter()
        {
            if (this.State.ID > 0)
            {
                string where = "STATE = " + this.State.ID.ToString();
                CityGrid.AddWhere("CT", where);
            }
            else
            {
                CityGrid.RemoveWhere("CT", true);
            }
            CityGrid.Reset();
            CityPushFocus();
        }
        private void State_Changed(object sender, RoutedEventArgs e)
        {
            // Every change of the State selector re-runs the filter.
            CityFilter();
        }
        /// <summary>
        /// Opens the city overlay over a disabled MainPanel. The State selector is reset before
        /// filtering, so the list reflects the reset selector rather than a previous choice.
        /// </summary>
        private void City_Click(object sender, RoutedEventArgs e)
        {
            MainPanel.IsEnabled = false;
            CityBorder.Visibility = Visibility.Visible;
            State.ResetData();
            CityFilter();
        }
        private void City_Exit(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        private void ResetCity()
        {
            // CityState is the editor's state selector, separate from the State selector that
            // filters the list.
            CityName.Text = "";
            CityState.ResetData();
        }
        /// <summary>
        /// Only CityBorder is disabled here, because MainPanel is already disabled while the city
        /// overlay is open. The editor then appears above the list. CityId 0 marks a new city.
        /// </summary>
        private void NewCity_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    CityId = 0;
                    ResetCity();
                    CityBorder.IsEnabled = false;
                    CTitle.Text = "New City";
                    NECityBorder.Visibility = Visibility.Visible;
                    CityName.Focus();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Mirrors EditRegion_Click for the current city row. Exactly one ONEX.S_CITY row must
        /// match, and its NAME and STATE must be non-null for the casts to succeed.
        /// </summary>
        private void EditCity_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (CityGrid.HasRows())
                {
                    SqlConnection Connection = null;
                    try
                    {
                        FieldValue I = CityGrid.GetCurrentFieldValue("ID");
                        if (I.Present)
                        {
                            CityId = (int)I.Value;
                            Connection = ConnectionString.GetConnection();
                            SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.S_CITY WHERE ID = " + CityId.ToString() + ";", Connection);
                            DataSet DataSet = new DataSet();
                            SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                            Adapter.Fill(DataSet, "T");
                            DataTable DataTable = DataSet.Tables["T"];
                            if (DataTable.Rows.Count == 1)
                            {
                                ResetCity();
                                CityName.Text = (string)DataTable.Rows[0]["NAME"];
                                CityState.ID = (int)DataTable.Rows[0]["STATE"];

                                CityState.ReadData();

                                CityBorder.IsEnabled = false;
                                CTitle.Text = "Edit City";
                                NECityBorder.Visibility = Visibility.Visible;
                                CityName.Focus();
                            }
                            else
                                throw new DorlenoException("Selected City is not available now !");
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);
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
            PushFocus();
        }
        /// <summary>
        /// Closes only the nested editor and returns to the city list, which stays open until
        /// City_Exit.
        /// </summary>
        private void NECityDismiss()
        {
            NECityBorder.Visibility = Visibility.Hidden;
            CityBorder.IsEnabled = true;
            CityPushFocus();
        }
        private void NECity_Cancel(object sender, RoutedEventArgs e)
        {
            NECityDismiss();
        }

        /// <summary>
        /// Both a non-empty trimmed name and a selected state (CityState.ID other than 0) are
        /// required before the connection opens. Each failure shows a message and leaves the editor
        /// open.
        /// </summary>
        private void Save_City(object sender, RoutedEventArgs e)
        {
            bool P = false;
            int NewId = 0;
            if (AlertBox.MessageBoxEx("Save City.\nAre you sure you want to continue saving ?",
                "Save City", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SqlConnection Connection = null;
                try
                {
                    string CName = Utility.GetValidatedSQLText(CityName.Text).Trim();
                    if (string.IsNullOrEmpty(CName))
                        throw new DorlenoException("Name is empty !");
                    if (CityState.ID ==0)
                        throw new DorlenoException("Please select\nthe State or Province !");
                    Connection = ConnectionString.GetConnection();

                    // The procedure's parameters are positional, so @NAME must come before @STATE
                    // to match ONEX.NES_CITY.
                    SqlCommand Command = new SqlCommand("EXEC ONEX.NES_CITY @OPERATOR, @SESSION, @ID, @NAME, @STATE, @NID OUTPUT; ", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", CityId);
                    Command.Parameters.AddWithValue("@NAME", CName);
                    Command.Parameters.AddWithValue("@STATE", CityState.ID);
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    if (CityId == 0)
                        NewId = (int)(Command.Parameters["@NID"].Value);
                    P = true;
                }
                catch (Exception Ex)
                {
                    P = false;
                    ExceptionMessage.ShowError(Ex);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                if (P)
                {
                    // As with regions, a new city is located by its returned key and an edited
                    // city is refreshed. The editor then closes back to the city list.
                    if (CityId == 0)
                        CityGrid.RepositionNew(NewId.ToString());
                    else
                        CityGrid.RepositionRefresh();
                    NECityDismiss();
                }
            }
            else
                PushFocus();
        }


    }
}

/*
 * Maintains a sales organisation in a WPF window: regions arranged by parent, cities, routes,
 * customers, partners with their users, and salespersons with the regions they work in, plus
 * addresses and geolocations for several of these. Window_Loaded lays out one database-backed
 * browse grid per entity, hides the overlay borders and loads the region tree. Each section
 * follows one path: a list border opened from MainPanel, picker filters that add or remove a named
 * WHERE clause and reset the grid, an editor filled from a single-row SELECT, and a save through a
 * stored procedure that returns the new ID. The id fields record which record each editor holds,
 * with 0 meaning new, and Entity.Text, EId and AddressId tie the shared address and geolocation
 * overlays to their owner.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Data.SqlClient;

namespace Dorleno.SalesTeam
{
    /// <summary>
    /// Interaction logic for SMRegions.xaml
    /// </summary>
    public partial class SMRegions : Window
    {
        private int EId = 0, RegionId = 0, CityId = 0, AddressId = 0,
            RouteId = 0, CustomerId = 0, PartnerId = 0, SalespersonId = 0, UserId = 0;
        private string EType = "";
        /// <summary>
        /// Regions the selected salesperson works in, bound to SList. Each item keeps the region ID
        /// beside its name, so Remove_Click can pass the ID of the selected entry to
        /// AddRemoveRegion. ReadWorkplace clears and refills it after every change.
        /// </summary>
        private ObservableCollection<GeneralClass> RSalesmen;
        /// <summary>
        /// Names of the regions whose SALESMAN column holds the selected salesperson. The list is
        /// bound to TList and only displays them; nothing in this window adds to or removes from it
        /// except ReadWorkplace.
        /// </summary>
        private ObservableCollection<string> TLeaders;
        /// <summary>
        /// False until Window_Loaded has finished, so the picker change handlers do nothing while
        /// the window is being set up. Several handlers also set it false for a moment while they
        /// reset sibling pickers. If ResetData raises the sibling's change event, that handler then
        /// returns at once instead of filtering the grid and clearing pickers in turn.
        /// </summary>
        private bool Started = false;

        public SMRegions()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CInfo.Text = "Credit Limit and Current Balance\nare required only for customers of a partner.";

                // Both collections are created once and bound here. Later code only clears and
                // refills them, so SList and TList stay bound to the same instances for the life
                // of the window.
                RSalesmen = new ObservableCollection<GeneralClass>();
                SList.ItemsSource = RSalesmen;

                TLeaders = new ObservableCollection<string>();
                TList.ItemsSource = TLeaders;

                // StartGrid has to run before the height copy on the next line, because it is what
                // builds and fills the region grid.
                StartGrid();
                // Reads RegionGrid.ActualHeight once, at load, and gives that height to RGrid.
                // Later size changes of RegionGrid are not passed on.
                RGrid.Height = RegionGrid.ActualHeight;
                StartCityGrid();
                StartRouteGrid();
                StartCustomerGrid();
                StartPartnerGrid();
                StartSalespersonGrid();
                // StartPartnerUserGrid already applies the PARTNER filter, using whatever ID
                // UserPartner holds at this moment. PUser_Click replaces that filter when a
                // partner's users are opened.
                StartPartnerUserGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }

            // These overlays are hidden in code rather than left to their markup state, so that on
            // start only MainPanel can be seen and used.
            RegionBorder.Visibility = Visibility.Hidden;
            CityBorder.Visibility = Visibility.Hidden;
            NECityBorder.Visibility = Visibility.Hidden;
            AddressBorder.Visibility = Visibility.Hidden;
            RouteBorder.Visibility = Visibility.Hidden;
            NERouteBorder.Visibility = Visibility.Hidden;
            CustomerBorder.Visibility = Visibility.Hidden;
            NECustomerBorder.Visibility = Visibility.Hidden;
            PartnerBorder.Visibility = Visibility.Hidden;
            NEPartnerBorder.Visibility = Visibility.Hidden;
            SalespersonBorder.Visibility = Visibility.Hidden;
            NESalesPersonBorder.Visibility = Visibility.Hidden;
            WorkPlacesBorder.Visibility = Visibility.Hidden;
            ChartBorder.Visibility = Visibility.Hidden;
            GeoBorder.Visibility = Visibility.Hidden;
            PUserBorder.Visibility = Visibility.Hidden;
            NEPUBorder.Visibility = Visibility.Hidden;

            // Not awaited. GetTreeAsync calls StartWait before its first await, so the window is
            // already disabled when Started becomes true below. The tree is filled later, when the
            // query completes.
            GetTreeAsync();

            PushFocus();
            Started = true;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each *PushFocus helper moves keyboard focus to the grid of one section. The handlers
        /// call the helper of the section that is active when they finish.
        /// </summary>
        private void PushFocus()
        {
            RegionGrid.Focus();
        }

        private void CityPushFocus()
        {
            CityGrid.Focus();
        }

        private void RoutePushFocus()
        {
            RouteGrid.Focus();
        }

        private void CustomerPushFocus()
        {
            SMCGrid.Focus();
        }

        private void PartnerPushFocus()
        {
            PartnerGrid.Focus();
        }

        private void SalespersonPushFocus()
        {
            SGrid.Focus();
        }

        /// <summary>
        /// Shows the processing message, starts the Wait indicator, sets the wait cursor and
        /// disables the whole window. Every call must be matched by StopWait. GetTreeAsync and
        /// GetChartAsync call StopWait in a finally block, so an error cannot leave the window
        /// disabled.
        /// </summary>
        public void StartWait()
        {
            Message.Text = "Processing. Please wait . . .";
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            Cursor = Cursors.Wait;
            IsEnabled = false;
        }

        /// <summary>
        /// Hides Message again, so callers that want to show text after the wait, as GetTreeAsync
        /// does with the update time, must set it after this call.
        /// </summary>
        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Columns of the region grid. FieldName names the field read from ONEX.S_REGION. Columns
        /// that have a Function take their value from that SQL expression, aliased to the
        /// FieldName, so the parent and team leader IDs are shown as names. ID is the hidden
        /// primary key used by GetCurrentFieldValue and RepositionNew. ADDRESS is hidden as well
        /// and is read by Address_Click.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn dGridColumn = new(DGridColumnType.TextBox, RegionGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true
            };
            RegionGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, RegionGrid)
            {
                DataType = DGridDataType.String,
                Header = "Parent",
                Footer = "",
                FieldName = "RGNAME",
                Function = "ONEX.S_GETREGION(PARENT) AS RGNAME",
            };
            RegionGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, RegionGrid)
            {
                DataType = DGridDataType.String,
                Header = "Team Leader",
                Footer = "",
                FieldName = "TLNAME",
                Function = "ONEX.S_GETSALESMAN(SALESMAN) AS TLNAME",
            };
            RegionGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, RegionGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "AD",
                Footer = "",
                FieldName = "ADDRESS",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            RegionGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, RegionGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            RegionGrid.Columns.Add(dGridColumn);

            // The grid browses ONEX.S_REGION through the shared connection's database. Start must
            // come after every column has been added.
            RegionGrid.BrowseData = new SQLBrowse(RegionGrid, ConnectionString.Database, "ONEX.S_REGION", null, null);
            RegionGrid.Start();

            // Gives the grid a key hook: F2 clears the parent filter that a click on a tree node
            // sets.
            RegionGrid.ProcessKey = ProcessKey;

            // Begins with no PARENT clause and resets the grid, so every region is listed.
            SetFilter(0, "");
        }

        /// <summary>
        /// Returns true only for F2, after clearing the filter. For every other key it returns
        /// false, which leaves the key to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;

            DGridColumn Column = Grid.ActiveColumns[Grid.CurrentColumn];
            if (Key == Key.F2)
            {
                SetFilter(0, "");
                Processed = true;
            }
            return Processed;
        }

        /// <summary>
        /// Filters the region grid to the direct children of one region under the where-clause key
        /// "PT". For example, Id 7 and Name "North" set Filter.Text to "Regions under North. Press
        /// F2 to clear the Filter" and add "PARENT = 7". Region 7 itself is not listed, only the
        /// rows whose parent it is. An Id of 0 or below clears the text and removes "PT". Either
        /// way Reset reloads the grid and focus returns to it.
        /// </summary>
        public void SetFilter(int Id, string Name)
        {
            if (Id > 0)
            {
                Filter.Text = "Regions under " + Name + ". Press F2 to clear the Filter";
                string Where = "PARENT = " + Id.ToString();
                RegionGrid.AddWhere("PT", Where);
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
        /// Loads the region hierarchy from ONEX.S_REGIONTREE and rebuilds RTree. Root is fixed at
        /// 0, so the first branch always runs: every row with PARENT 0 becomes a bold top node, and
        /// DrillDown hangs its descendants beneath it. Returns true only when both the query and
        /// the tree build succeed.
        /// </summary>
        public async Task<bool> GetTreeAsync()
        {
            bool Ok = false;
            int Root = 0;
            DataTable T = new();
            SqlConnection Connection = null;
            try
            {
                StartWait();
                string Sql = "SELECT * FROM ONEX.S_REGIONTREE(" + Root.ToString() + ") ORDER BY NAME; ";
                Connection = await ConnectionString.GetConnectionAsync();
                // A CommandTimeout of 0 lets the query wait without limit. AsyncSQL.GetTable fills
                // T from the adapter.
                T = await AsyncSQL.GetTable(new SqlDataAdapter(new SqlCommand(Sql, Connection) { CommandTimeout = 0 }));
                Ok = true;
            }
            catch (Exception ex)
            {
                Ok = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // The connection is closed and the wait ended before the tree is built, so
                // building happens with the window enabled again. On a query failure, T stays as
                // the empty table created above and the tree is left unchanged.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            if (Ok)
            {
                try
                {
                    // Cleared first, so a refresh replaces the old nodes instead of adding a
                    // second copy.
                    RTree.Items.Clear();
                    foreach (DataRow R in T.Rows)
                    {
                        // Root is 0 here, so this test always takes the first branch. The else
                        // branch would start from the single row whose ID equals Root.
                        if (Root == 0)
                        {
                            if ((int)R["PARENT"] == 0)
                            {
                                // Top regions get a bold name. DrillDown gives their descendants
                                // the normal weight.
                                TreeViewItem t = GetTreeViewItem(R, true);
                                RTree.Items.Add(t);
                                DrillDown(t, T, (int)R["ID"]);
                            }
                        }
                        else
                        {
                            if ((int)R["ID"] == Root)
                            {
                                TreeViewItem t = GetTreeViewItem(R, true);
                                RTree.Items.Add(t);
                                DrillDown(t, T, (int)R["ID"]);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Ok = false;
                    ExceptionMessage.ShowError(ex, Title);
                }
                if (Ok)
                {
                    // Message was hidden by StopWait and is reused here to show when the tree was
                    // last loaded.
                    Message.Text = Utility.GetUpdatedTime();
                    Message.Visibility = Visibility.Visible;
                }
            }
            PushFocus();
            return Ok;
        }

        /// <summary>
        /// Builds one tree node. Its header is a DockPanel with the region name docked left and the
        /// team leader docked right. LastChildFill is false, so the leader text keeps its own width
        /// instead of stretching over the rest of the row.
        /// </summary>
        private TreeViewItem GetTreeViewItem(DataRow r, bool isbold = false)
        {
            TreeViewItem tv = new();

            DockPanel dp = new()
            {
                LastChildFill = false
            };
            tv.Header = dp;

            TextBlock b = new()
            {
                Text = (string)r["NAME"],
                Foreground = Settings.Global.LabelBrush
            };
            // The configured font size and family are applied only when they are set: a size above
            // 0 or a non-empty family name. Otherwise the WPF defaults stay.
            if (CommonProperties.FontSize > 0)
                b.FontSize = CommonProperties.FontSize;
            if (!string.IsNullOrEmpty(CommonProperties.FontFamily))
                b.FontFamily = new FontFamily(CommonProperties.FontFamily);
            if (isbold)
            {
                b.FontWeight = FontWeights.Bold;
            }
            b.VerticalAlignment = VerticalAlignment.Center;
            // The lambda captures the row r, so each node filters the region grid to its own
            // region's children when clicked. Marking the event handled stops it from bubbling
            // further up the tree.
            dp.MouseDown += (s, e) =>
            {
                SetFilter((int)r["ID"], (string)r["NAME"]);
                e.Handled = true;
            };
            b.Padding = new Thickness(6, 3, 6, 3);
            dp.Children.Add(b);
            DockPanel.SetDock(b, Dock.Left);

            // Team Leader
            b = new TextBlock
            {
                Text = (string)r["TEAMLEADER"]
            };
            // The leader text is one size smaller than the name. With CommonProperties.FontSize 14
            // the name is 14 and the leader 13; with no size configured, both keep the default.
            if (CommonProperties.FontSize > 0)
                b.FontSize = CommonProperties.FontSize - 1;
            if (!string.IsNullOrEmpty(CommonProperties.FontFamily))
                b.FontFamily = new FontFamily(CommonProperties.FontFamily);
            b.FontWeight = FontWeights.UltraLight;
            b.VerticalAlignment = VerticalAlignment.Center;
            b.FontStyle = FontStyles.Italic;
            b.Margin = new Thickness(12, 0, 12, 0);
            b.Padding = new Thickness(6, 3, 6, 3);
            b.Foreground = Settings.Global.HighlightTextBoxBrush;
            dp.Children.Add(b);
            DockPanel.SetDock(b, Dock.Right);

            // Hover highlighting. Dp_MouseEnter and Dp_MouseLeave change the panel background.
            dp.MouseEnter += Dp_MouseEnter;
            dp.MouseLeave += Dp_MouseLeave;

            return tv;
        }

        /// <summary>
        /// Recursively attaches to tv every row whose PARENT equals pid, then does the same for
        /// each child, depth first. Every call scans the whole table, so the work grows with the
        /// number of rows times the number of nodes. Children appear in the table's order, which is
        /// by NAME. The PARENT links must form a tree, since the recursion stops only at a region
        /// that has no children.
        /// </summary>
        private void DrillDown(TreeViewItem tv, DataTable t, int pid)
        {
            foreach (DataRow dr in t.Rows)
            {
                if ((int)dr["PARENT"] == pid)
                {
                    TreeViewItem t1 = GetTreeViewItem(dr);
                    tv.Items.Add(t1);
                    int id1 = (int)dr["ID"];
                    DrillDown(t1, t, id1);
                }
            }
        }

        /// <summary>
        /// Awaited here, so any later steps added to this handler would run after the tree is
        /// rebuilt.
        /// </summary>
        private async void Refresh_Click(object sender, RoutedEventArgs e)
        {
            await GetTreeAsync();
        }

        /// <summary>
        /// Closes whichever list border is open, turns MainPanel back on and focuses the region
        /// grid. The section exits use it, and so does Save_Region after a successful save.
        /// </summary>
        private void ReturnToMain()
        {
            RegionBorder.Visibility = Visibility.Hidden;
            CityBorder.Visibility = Visibility.Hidden;
            RouteBorder.Visibility = Visibility.Hidden;
            CustomerBorder.Visibility = Visibility.Hidden;
            PartnerBorder.Visibility = Visibility.Hidden;
            SalespersonBorder.Visibility = Visibility.Hidden;
            MainPanel.IsEnabled = true;
            PushFocus();
        }

        /// <summary>
        /// Empties the region editor. Parent and TeamLeader are cleared through ResetData, so their
        /// IDs are no longer those of an earlier edit.
        /// </summary>
        private void ResetRegion()
        {
            RegionName.Text = "";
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
            if (WinExtension.IsValid(this))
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
        /// Returns the ID of the current region row. It returns 0 when the grid has no rows, when
        /// the ID field is not present, or when the read fails (the error is shown). Route_Click
        /// uses the result to preselect the route region filter.
        /// </summary>
        private int GetRegion()
        {
            int I = 0;
            if (WinExtension.IsValid(this))
            {
                if (RegionGrid.HasRows())
                {
                    try
                    {
                        FieldValue Val = RegionGrid.GetCurrentFieldValue("ID");
                        if (Val.Present)
                        {
                            I = (int)Val.Value;
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
            return I;
        }

        /// <summary>
        /// Loads the current region into the editor. RegionId is set before the query and stays set
        /// for Save_Region, which then updates that region instead of inserting one.
        /// </summary>
        private void EditRegion_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (RegionGrid.HasRows())
                {
                    SqlConnection sqlConnection = null;
                    try
                    {
                        FieldValue Val = RegionGrid.GetCurrentFieldValue("ID");
                        if (Val.Present)
                        {
                            RegionId = (int)Val.Value;
                            sqlConnection = ConnectionString.GetConnection();
                            SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.S_REGION WHERE ID = " + RegionId.ToString() + ";", sqlConnection);
                            DataSet ds = new DataSet();
                            SqlDataAdapter da = new SqlDataAdapter(cmd);
                            da.Fill(ds, "T");
                            DataTable dt = ds.Tables["T"];
                            // Exactly one row is required. Zero rows, for instance when the region
                            // was removed after the grid was loaded, raises "not available" and
                            // the editor stays closed. The casts below assume none of the columns
                            // are NULL; a NULL would throw and be shown by the catch.
                            if (dt.Rows.Count == 1)
                            {
                                ResetRegion();

                                RegionName.Text = (string)dt.Rows[0]["NAME"];
                                // The picker IDs are set first and ReadData is called afterwards.
                                // The rest of this window uses the same order for every picker.
                                Parent.ID = (int)dt.Rows[0]["PARENT"];
                                TeamLeader.ID = (int)dt.Rows[0]["SALESMAN"];
                                Description.Text = (string)dt.Rows[0]["DESCRIPTION"];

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
                        ConnectionString.CloseConnection(sqlConnection);
                    }
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Saves the region editor after a Yes/No confirmation. Validation throws inside the try,
        /// so the finally block still stops the wait and re-enables the editor, and the editor
        /// stays open with the user's input after any error.
        /// </summary>
        private void Save_Region(object sender, RoutedEventArgs e)
        {
            bool Ok = false;
            int Id = 0;
            if (AlertBox.MessageBoxEx("Save Region.\nAre you sure you want to continue saving ?", "Save Region",
                MessageBoxButton.YesNo, MessageBoxImage.Warning, false) == MessageBoxResult.Yes)
            {
                SqlConnection sqlConnection = null;
                try
                {
                    NEWait.StartWait();
                    RegionBorder.IsEnabled = false;

                    // The name passes through GetValidatedSQLText and is then trimmed. A name made
                    // only of spaces therefore ends up empty and is rejected.
                    string N = Utility.GetValidatedSQLText(RegionName.Text).Trim();
                    if (string.IsNullOrEmpty(N))
                        throw new DorlenoException("Name is empty !");

                    sqlConnection = ConnectionString.GetConnection();
                    // ONEX.NES_REGION receives @ID = RegionId (0 for a new region) and returns an
                    // ID in @NID. The output parameter is read only for a new region; an update
                    // keeps RegionId.
                    string Sql = "EXEC ONEX.NES_REGION @OPERATOR, @SESSION, @ID, @PARENT, @SALESMAN, @NAME, @DESCRIPTION, @NID OUTPUT; ";
                    SqlCommand Command = new(Sql, sqlConnection)
                    {
                        CommandTimeout = 0
                    };
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", RegionId);
                    Command.Parameters.AddWithValue("@PARENT", Parent.ID);
                    Command.Parameters.AddWithValue("@SALESMAN", TeamLeader.ID);
                    Command.Parameters.AddWithValue("@NAME", N);
                    Command.Parameters.AddWithValue("@DESCRIPTION", Utility.GetValidatedSQLText(Description.Text).Trim());
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    if (RegionId == 0)
                        Id = (int)Command.Parameters["@NID"].Value;
                    Ok = true;
                }
                catch (Exception ex)
                {
                    Ok = false;
                    ExceptionMessage.ShowError(ex, "");
                }
                finally
                {
                    ConnectionString.CloseConnection(sqlConnection);
                    NEWait.StopWait();
                    RegionBorder.IsEnabled = true;
                }
                // On success the grid moves to the new row by its ID, or refreshes the current row
                // after an edit, and then the editor closes. The region tree is not rebuilt here;
                // Refresh_Click does that.
                if (Ok)
                {
                    if (RegionId == 0)
                        RegionGrid.RepositionNew(Id.ToString());
                    else
                        RegionGrid.RepositionRefresh();
                    ReturnToMain();
                }
            }
        }

        /// <summary>
        /// City grid. Its Region and State columns are shown as names produced by SQL functions
        /// over the stored IDs. ID is the hidden key used by EditCity_Click and RepositionNew.
        /// </summary>
        public void StartCityGrid()
        {
            DGridColumn dGridColumn = new(DGridColumnType.TextBox, CityGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true,
            };
            CityGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, CityGrid)
            {
                DataType = DGridDataType.String,
                Header = "Region",
                Footer = "",
                FieldName = "RGNAME",
                Function = "ONEX.S_GETREGION(REGION) AS RGNAME",
            };
            CityGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, CityGrid)
            {
                DataType = DGridDataType.String,
                Header = "State",
                ToolTip = "State or Province",
                Footer = "",
                FieldName = "SNAME",
                Function = "ONEX.GETSTATE(STATE) AS SNAME",
            };
            CityGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, CityGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            CityGrid.Columns.Add(dGridColumn);

            CityGrid.BrowseData = new SQLBrowse(CityGrid, ConnectionString.Database, "ONEX.S_CITY", null, null);
            CityGrid.Start();
        }

        /// <summary>
        /// Builds the "CT" where clause from the two list pickers. State 3 and region 5 give "STATE
        /// = 3 AND REGION = 5". Only state 3 gives "STATE = 3". With neither set, the clause is
        /// removed and all cities are listed. The change handlers below clear one picker whenever
        /// the other changes, so usually only one term is present.
        /// </summary>
        public void CityFilter()
        {
            string Where = "";
            if (State.ID > 0)
            {
                Where = "STATE = " + State.ID.ToString();
            }
            if (CityListRegion.ID > 0)
            {
                if (!string.IsNullOrEmpty(Where))
                    Where += " AND ";
                Where += "REGION = " + CityListRegion.ID.ToString();
            }
            if (!string.IsNullOrEmpty(Where))
            {
                CityGrid.AddWhere("CT", Where);
            }
            else
            {
                CityGrid.RemoveWhere("CT", true);
            }
            CityGrid.Reset();
            CityPushFocus();
        }

        /// <summary>
        /// Choosing a state clears the region picker, and the reverse handler does the opposite.
        /// Started is dropped while the other picker is reset so that its handler, if raised, does
        /// not filter the grid a second time.
        /// </summary>
        private void State_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                Started = false;
                CityListRegion.ResetData();
                Started = true;
                CityFilter();
            }
        }

        private void CityRegion_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                Started = false;
                State.ResetData();
                Started = true;
                CityFilter();
            }
        }

        /// <summary>
        /// Opens the city list with both pickers cleared and then filters, which with no picker set
        /// removes the "CT" clause.
        /// </summary>
        private void City_Click(object sender, RoutedEventArgs e)
        {
            MainPanel.IsEnabled = false;
            CityBorder.Visibility = Visibility.Visible;
            State.ResetData();
            CityListRegion.ResetData();
            CityFilter();
        }

        private void City_Exit(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        private void ResetCity()
        {
            CityName.Text = "";
            CityRegion.ResetData();
            CityState.ResetData();
        }

        /// <summary>
        /// New city editor. It is nested inside the city section, so only CityBorder is disabled:
        /// MainPanel is already off from City_Click. When the list is filtered by a state, that
        /// state is filled in.
        /// </summary>
        private void NewCity_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                try
                {
                    CityId = 0;
                    ResetCity();
                    CityBorder.IsEnabled = false;
                    CTitle.Text = "New City";
                    if (State.ID > 0)
                    {
                        CityState.ID = State.ID;
                        CityState.ReadData();
                    }
                    NECityBorder.Visibility = Visibility.Visible;
                    CityName.Focus();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            CityPushFocus();
        }

        /// <summary>
        /// Loads the current city. A single matching row is required, and both REGION and STATE are
        /// loaded into their pickers.
        /// </summary>
        private void EditCity_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (CityGrid.HasRows())
                {
                    SqlConnection sqlConnection = null;
                    try
                    {
                        FieldValue Val = CityGrid.GetCurrentFieldValue("ID");
                        if (Val.Present)
                        {
                            CityId = (int)Val.Value;
                            sqlConnection = ConnectionString.GetConnection();
                            SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.S_CITY WHERE ID = " + CityId.ToString() + ";", sqlConnection);
                            DataSet ds = new DataSet();
                            SqlDataAdapter da = new SqlDataAdapter(cmd);
                            da.Fill(ds, "T");
                            DataTable dt = ds.Tables["T"];
                            if (dt.Rows.Count == 1)
                            {
                                ResetCity();

                                CityName.Text = (string)dt.Rows[0]["NAME"];
                                CityRegion.ID = (int)dt.Rows[0]["REGION"];
                                CityRegion.ReadData();
                                CityState.ID = (int)dt.Rows[0]["STATE"];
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
                        ConnectionString.CloseConnection(sqlConnection);
                    }
                }
            }
            CityPushFocus();
        }

        /// <summary>
        /// Closes the city editor and hands control back to the city list.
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

        private void Save_City(object sender, RoutedEventArgs e)
        {
            bool Ok = false;
            int Id = 0;
            if (AlertBox.MessageBoxEx("Save City.\nAre you sure you want to continue saving ?", "Save City",
                MessageBoxButton.YesNo, MessageBoxImage.Warning, false) == MessageBoxResult.Yes)
            {
                SqlConnection sqlConnection = null;
                try
                {
                    NECityWait.StartWait();
                    NECityBorder.IsEnabled = false;

                    string N = Utility.GetValidatedSQLText(CityName.Text).Trim();
                    if (string.IsNullOrEmpty(N))
                        throw new DorlenoException("Name is empty !");
                    if (CityRegion.ID == 0)
                        throw new DorlenoException("Please select\na region !");
                    if (CityState.ID == 0)
                        throw new DorlenoException("Please select\nthe State or Province !");

                    sqlConnection = ConnectionString.GetConnection();
                    string Sql = "EXEC ONEX.NES_CITY @OPERATOR, @SESSION, @ID, @NAME, @REGION, @STATE, @NID OUTPUT; ";
                    SqlCommand Command = new(Sql, sqlConnection)
                    {
                        CommandTimeout = 0
                    };
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", CityId);
                    Command.Parameters.AddWithValue("@NAME", N);
                    Command.Parameters.AddWithValue("@REGION", CityRegion.ID);
                    Command.Parameters.AddWithValue("@STATE", CityState.ID);
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    if (CityId == 0)
                        Id = (int)Command.Parameters["@NID"].Value;
                    Ok = true;
                }
                catch (Exception ex)
                {
                    Ok = false;
                    ExceptionMessage.ShowError(ex, "");
                }
                finally
                {
                    ConnectionString.CloseConnection(sqlConnection);
                    NECityWait.StopWait();
                    NECityBorder.IsEnabled = true;
                }
                if (Ok)
                {
                    if (CityId == 0)
                        CityGrid.RepositionNew(Id.ToString());
                    else
                        CityGrid.RepositionRefresh();
                    NECityDismiss();
                }
            }
        }

        /// <summary>
        /// Opens the address overlay for the current region row. Entity.Text is set first because
        /// ReadAddress and AddressReturn pick the border to disable and re-enable from it. EId and
        /// AddressId are reset before the read, so a failed read leaves no owner from an earlier
        /// call behind.
        /// </summary>
        private void Address_Click(object sender, RoutedEventArgs e)
        {
            EId = 0;
            AddressId = 0;
            Entity.Text = "Region";
            if (WinExtension.IsValid(this))
            {
                if (RegionGrid.HasRows())
                {
                    try
                    {
                        FieldValue Val = RegionGrid.GetCurrentFieldValue("ID");
                        if (Val.Present)
                        {
                            EId = (int)Val.Value;
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        // The ID, ADDRESS and NAME fields must all be present, or DataReadError is
                        // shown and nothing opens.
                        Val = RegionGrid.GetCurrentFieldValue("ADDRESS");
                        if (Val.Present)
                        {
                            AddressId = (int)Val.Value;
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        Val = RegionGrid.GetCurrentFieldValue("NAME");
                        if (Val.Present)
                        {
                            EntityName.Text = (string)Val.Value;
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        // The overlay opens only for a region that already has an address row.
                        // With ADDRESS 0 the handler ends without showing anything.
                        if (AddressId > 0)
                        {
                            ReadAddress();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Fills the address overlay from the ONEX.S_ADDRESS row with id AddressId, then disables
        /// the border that belongs to Entity.Text and shows the overlay. Exactly one row is
        /// required. Otherwise "Could not read address" is shown and no border is disabled. Every
        /// text column is cast to string, so a NULL in any of them throws.
        /// </summary>
        private void ReadAddress()
        {
            SqlConnection sqlConnection = null;
            try
            {
                sqlConnection = ConnectionString.GetConnection();
                SqlCommand cmd = new("SELECT * FROM ONEX.S_ADDRESS WHERE ID = " + AddressId.ToString() + ";",
                    sqlConnection)
                {
                    CommandTimeout = 0
                };
                DataSet ds = new();
                SqlDataAdapter da = new(cmd);
                da.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];
                if (dt.Rows.Count == 1)
                {
                    ADA.Text = (string)dt.Rows[0]["ADA"];
                    ADB.Text = (string)dt.Rows[0]["ADB"];
                    City.ID = (int)dt.Rows[0]["CITY"];
                    PIN.Text = (string)dt.Rows[0]["PIN"];
                    Mobile.Text = (string)dt.Rows[0]["MOBILE"];
                    Phone.Text = (string)dt.Rows[0]["PHONE"];
                    Contact.Text = (string)dt.Rows[0]["CONTACT"];
                    Email.Text = (string)dt.Rows[0]["EMAIL"];
                    TIN.Text = (string)dt.Rows[0]["TIN"];
                    Website.Text = (string)dt.Rows[0]["WEBSITE"];
                    City.ReadData();

                    // Entity.Text chooses the owner section: "Region" disables MainPanel, and the
                    // other three values disable their own list borders. AddressReturn reverses
                    // the same choice.
                    if (Entity.Text == "Region")
                        MainPanel.IsEnabled = false;
                    if (Entity.Text == "Customer")
                        CustomerBorder.IsEnabled = false;
                    if (Entity.Text == "Partner")
                        PartnerBorder.IsEnabled = false;
                    if (Entity.Text == "Salesperson")
                        SalespersonBorder.IsEnabled = false;

                    // GLButton is hidden when the address belongs to a salesperson and shown for
                    // the other owners.
                    GLButton.Visibility = Entity.Text == "Salesperson" ? Visibility.Hidden : Visibility.Visible;

                    AddressBorder.Visibility = Visibility.Visible;
                    ADA.Focus();
                }
                else
                    throw new DorlenoException("Could not read address !");
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(sqlConnection);
            }
        }

        /// <summary>
        /// Hides the address overlay and re-enables and focuses the section that opened it, again
        /// chosen by Entity.Text.
        /// </summary>
        private void AddressReturn()
        {
            AddressBorder.Visibility = Visibility.Hidden;
            if (Entity.Text == "Region")
            {
                MainPanel.IsEnabled = true;
                PushFocus();
            }
            if (Entity.Text == "Customer")
            {
                CustomerBorder.IsEnabled = true;
                CustomerPushFocus();
            }
            if (Entity.Text == "Partner")
            {
                PartnerBorder.IsEnabled = true;
                PartnerPushFocus();
            }
            if (Entity.Text == "Salesperson")
            {
                SalespersonBorder.IsEnabled = true;
                SalespersonPushFocus();
            }
        }

        private void Address_Cancel(object sender, RoutedEventArgs e)
        {
            AddressReturn();
        }

        /// <summary>
        /// Writes the overlay's fields to address AddressId through ONEX.US_ADDRESS. There is no
        /// output ID: only an existing address is updated. A city is required. Every text field is
        /// validated and trimmed in the same way before it is sent.
        /// </summary>
        private void Save_Address(object sender, RoutedEventArgs e)
        {
            bool Ok = false;
            if (AlertBox.MessageBoxEx("Save address of\n" + Entity.Text + " : " + EntityName.Text + "\n\nAre you sure you want to continue saving ?", "Save Address",
                MessageBoxButton.YesNo, MessageBoxImage.Warning, false) == MessageBoxResult.Yes)
            {
                SqlConnection sqlConnection = null;
                try
                {
                    AddressWait.StartWait();
                    AddressBorder.IsEnabled = false;

                    if (City.ID == 0)
                        throw new DorlenoException("Please\nselect the City !");

                    sqlConnection = ConnectionString.GetConnection();
                    string Sql = "EXEC ONEX.US_ADDRESS @OPERATOR, @SESSION, @SOURCE, @ID, @ADA, @ADB, @CITY, @PIN, @MOBILE, @PHONE, @CONTACT, @EMAIL, @TIN, @WEBSITE;";
                    SqlCommand Command = new(Sql, sqlConnection)
                    {
                        CommandTimeout = 0
                    };
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    // "D" is passed as @SOURCE, as in the customer and geolocation saves.
                    Command.Parameters.AddWithValue("@SOURCE", "D");
                    Command.Parameters.AddWithValue("@ID", AddressId);
                    Command.Parameters.AddWithValue("@ADA", Utility.GetValidatedSQLText(ADA.Text).Trim());
                    Command.Parameters.AddWithValue("@ADB", Utility.GetValidatedSQLText(ADB.Text).Trim());
                    Command.Parameters.AddWithValue("@CITY", City.ID);
                    Command.Parameters.AddWithValue("@PIN", Utility.GetValidatedSQLText(PIN.Text).Trim());
                    Command.Parameters.AddWithValue("@MOBILE", Utility.GetValidatedSQLText(Mobile.Text).Trim());
                    Command.Parameters.AddWithValue("@PHONE", Utility.GetValidatedSQLText(Phone.Text).Trim());
                    Command.Parameters.AddWithValue("@CONTACT", Utility.GetValidatedSQLText(Contact.Text).Trim());
                    Command.Parameters.AddWithValue("@EMAIL", Utility.GetValidatedSQLText(Email.Text).Trim());
                    Command.Parameters.AddWithValue("@TIN", Utility.GetValidatedSQLText(TIN.Text).Trim());
                    Command.Parameters.AddWithValue("@WEBSITE", Utility.GetValidatedSQLText(Website.Text).Trim());
                    Command.ExecuteNonQuery();
                    Ok = true;
                }
                catch (Exception ex)
                {
                    Ok = false;
                    ExceptionMessage.ShowError(ex, "");
                }
                finally
                {
                    ConnectionString.CloseConnection(sqlConnection);
                    AddressWait.StopWait();
                    AddressBorder.IsEnabled = true;
                }
                if (Ok)
                {
                    AddressReturn();
                }
            }
        }

        /// <summary>
        /// Route grid. The Region column shows the region name computed by ONEX.S_GETREGION over
        /// the stored REGION ID.
        /// </summary>
        public void StartRouteGrid()
        {
            DGridColumn dGridColumn = new(DGridColumnType.TextBox, RouteGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true,
            };
            RouteGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, RouteGrid)
            {
                DataType = DGridDataType.String,
                Header = "Region",
                Footer = "",
                FieldName = "RNAME",
                Function = "ONEX.S_GETREGION(REGION) AS RNAME",
            };
            RouteGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, RouteGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            RouteGrid.Columns.Add(dGridColumn);

            RouteGrid.BrowseData = new SQLBrowse(RouteGrid, ConnectionString.Database, "ONEX.S_ROUTE", null, null);
            RouteGrid.Start();
        }

        /// <summary>
        /// Adds "REGION = n" to the route grid under key "RT" when a region is chosen, and removes
        /// the clause otherwise. For example, region 12 lists only routes with REGION = 12.
        /// </summary>
        public void RouteFilter()
        {
            if (RouteRegion.ID > 0)
            {
                string Where = "REGION = " + RouteRegion.ID.ToString();
                RouteGrid.AddWhere("RT", Where);
            }
            else
            {
                RouteGrid.RemoveWhere("RT", true);
            }
            RouteGrid.Reset();
            RoutePushFocus();
        }

        /// <summary>
        /// The route section has a single picker, so there is nothing to reset here. The handler
        /// refilters only once Window_Loaded has finished.
        /// </summary>
        private void Region_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                RouteFilter();
            }
        }

        /// <summary>
        /// Opens the route list already filtered to the region selected in the region grid. If that
        /// grid is on region 12, RouteRegion is set to 12 and only its routes appear. When
        /// GetRegion returns 0, the picker stays cleared and every route is listed.
        /// </summary>
        private void Route_Click(object sender, RoutedEventArgs e)
        {
            MainPanel.IsEnabled = false;
            RouteBorder.Visibility = Visibility.Visible;
            RouteRegion.ResetData();
            int R = GetRegion();
            if (R > 0)
            {
                RouteRegion.ID = R;
                RouteRegion.ReadData();
            }
            RouteFilter();
        }

        private void Route_Exit(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        private void ResetRoute()
        {
            RouteName.Text = "";
            RRegion.ResetData();
            LRoute.ResetData();
            RDescription.Text = "";
        }

        /// <summary>
        /// New route editor. The list's region filter, if any, is copied into RRegion.
        /// </summary>
        private void NewRoute_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                try
                {
                    RouteId = 0;
                    ResetRoute();
                    RouteBorder.IsEnabled = false;
                    ROTitle.Text = "New Route";
                    if (RouteRegion.ID > 0)
                    {
                        RRegion.ID = RouteRegion.ID;
                        RRegion.ReadData();
                    }
                    NERouteBorder.Visibility = Visibility.Visible;
                    RouteName.Focus();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            RoutePushFocus();
        }

        /// <summary>
        /// Loads the current route into the editor, including its LROUTE picker and description.
        /// </summary>
        private void EditRoute_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (RouteGrid.HasRows())
                {
                    SqlConnection sqlConnection = null;
                    try
                    {
                        FieldValue Val = RouteGrid.GetCurrentFieldValue("ID");
                        if (Val.Present)
                        {
                            RouteId = (int)Val.Value;
                            sqlConnection = ConnectionString.GetConnection();
                            SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.S_ROUTE WHERE ID = " + RouteId.ToString() + ";", sqlConnection);
                            cmd.CommandTimeout = 0;
                            DataSet ds = new DataSet();
                            SqlDataAdapter da = new SqlDataAdapter(cmd);
                            da.Fill(ds, "T");
                            DataTable dt = ds.Tables["T"];
                            if (dt.Rows.Count == 1)
                            {
                                ResetRoute();

                                RouteName.Text = (string)dt.Rows[0]["NAME"];
                                RRegion.ID = (int)dt.Rows[0]["REGION"];
                                LRoute.ID = (int)dt.Rows[0]["LROUTE"];
                                RDescription.Text = (string)dt.Rows[0]["DESCRIPTION"];

                                RRegion.ReadData();
                                LRoute.ReadData();

                                RouteBorder.IsEnabled = false;
                                ROTitle.Text = "Edit Route";
                                NERouteBorder.Visibility = Visibility.Visible;
                                RouteName.Focus();
                            }
                            else
                                throw new DorlenoException("Selected Route is not available now !");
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
                        ConnectionString.CloseConnection(sqlConnection);
                    }
                }
            }
            RoutePushFocus();
        }

        private void NERouteDismiss()
        {
            NERouteBorder.Visibility = Visibility.Hidden;
            RouteBorder.IsEnabled = true;
            RoutePushFocus();
        }

        private void NERoute_Cancel(object sender, RoutedEventArgs e)
        {
            NERouteDismiss();
        }

        /// <summary>
        /// Saves a route after confirmation. A name and a region are required; LRoute may be left
        /// at 0.
        /// </summary>
        private void Save_Route(object sender, RoutedEventArgs e)
        {
            bool Ok = false;
            int Id = 0;
            if (AlertBox.MessageBoxEx("Save Route.\nAre you sure you want to continue saving ?", "Save Route",
                MessageBoxButton.YesNo, MessageBoxImage.Warning, false) == MessageBoxResult.Yes)
            {
                SqlConnection sqlConnection = null;
                try
                {
                    RouteWait.StartWait();
                    NERouteBorder.IsEnabled = false;

                    string N = Utility.GetValidatedSQLText(RouteName.Text).Trim();
                    if (string.IsNullOrEmpty(N))
                        throw new DorlenoException("Name is empty !");
                    if (RRegion.ID == 0)
                        throw new DorlenoException("Please select\nthe Region !");

                    sqlConnection = ConnectionString.GetConnection();
                    string Sql = "EXEC ONEX.NES_ROUTE @OPERATOR, @SESSION, @ID, @NAME, @REGION, @LROUTE, @DESCRIPTION, @NID OUTPUT; ";
                    SqlCommand Command = new(Sql, sqlConnection)
                    {
                        CommandTimeout = 0
                    };
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", RouteId);
                    Command.Parameters.AddWithValue("@NAME", N);
                    Command.Parameters.AddWithValue("@REGION", RRegion.ID);
                    Command.Parameters.AddWithValue("@LROUTE", LRoute.ID);
                    Command.Parameters.AddWithValue("@DESCRIPTION", Utility.GetValidatedSQLText(RDescription.Text).Trim());
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    if (RouteId == 0)
                        Id = (int)Command.Parameters["@NID"].Value;
                    Ok = true;
                }
                catch (Exception ex)
                {
                    Ok = false;
                    ExceptionMessage.ShowError(ex, "");
                }
                finally
                {
                    ConnectionString.CloseConnection(sqlConnection);
                    RouteWait.StopWait();
                    NERouteBorder.IsEnabled = true;
                }
                if (Ok)
                {
                    if (RouteId == 0)
                        RouteGrid.RepositionNew(Id.ToString());
                    else
                        RouteGrid.RepositionRefresh();
                    NERouteDismiss();
                }
            }
        }

        /// <summary>
        /// Customer grid. The check-box columns turn the stored flag into a tick: "Y" is checked,
        /// any other value unchecked. Region and City are derived per customer by SQL functions of
        /// the customer ID, not read from plain fields. ADDRESS is hidden and is read by
        /// Customer_Address.
        /// </summary>
        public void StartCustomerGrid()
        {
            DGridColumn dGridColumn = new(DGridColumnType.TextBox, SMCGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true,
            };
            SMCGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, SMCGrid)
            {
                DataType = DGridDataType.String,
                Header = "Partner",
                Footer = "",
                FieldName = "PNAME",
                Function = "ONEX.S_PARTNERNAME(PARTNER) AS PNAME",
            };
            SMCGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.CheckBox, SMCGrid)
            {
                Header = "A",
                ToolTip = "Approved",
                Footer = "",
                FieldName = "APPROVED",
                GetBool = x => { return x == "Y" ? true : false; },
                HorizontalContentAlignment = HorizontalAlignment.Left
            };
            SMCGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.CheckBox, SMCGrid)
            {
                Header = "B",
                ToolTip = "Blocked",
                Footer = "",
                FieldName = "BLOCKED",
                GetBool = x => { return x == "Y" ? true : false; },
                HorizontalContentAlignment = HorizontalAlignment.Left
            };
            SMCGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, SMCGrid)
            {
                DataType = DGridDataType.String,
                Header = "Region",
                Footer = "",
                FieldName = "RGNAME",
                Function = "ONEX.S_GETREGION(ONEX.S_CUSTOMERREGION(ID)) AS RGNAME",
            };
            SMCGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, SMCGrid)
            {
                DataType = DGridDataType.String,
                Header = "Route",
                Footer = "",
                FieldName = "RNAME",
                Function = "ONEX.S_GETROUTE(ROUTE) AS RNAME",
            };
            SMCGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, SMCGrid)
            {
                DataType = DGridDataType.String,
                Header = "City",
                Footer = "",
                FieldName = "CNAME",
                Function = "ONEX.S_CITYNAME(ONEX.S_GETCITY ('C', ID)) AS CNAME",
            };
            SMCGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, SMCGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "AD",
                Footer = "",
                FieldName = "ADDRESS",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            SMCGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, SMCGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            SMCGrid.Columns.Add(dGridColumn);

            SMCGrid.BrowseData = new SQLBrowse(SMCGrid, ConnectionString.Database, "ONEX.S_CUSTOMER", null, null);
            SMCGrid.Start();
        }

        /// <summary>
        /// Builds the "ROT" clause from three pickers joined with AND. Region 4 alone gives
        /// "ONEX.S_CUSTOMERREGION(ID) = 4", and route 9 with city 2 gives "ROUTE = 9 AND
        /// ONEX.S_GETCITY ('C', ID) = 2". The change handlers clear the other pickers, so normally
        /// one term remains: choosing region 4 and then route 9 leaves only "ROUTE = 9".
        /// </summary>
        public void CustomerFilter()
        {
            string Where = "";

            if (CustomerRegion.ID > 0)
            {
                Where = "ONEX.S_CUSTOMERREGION(ID) = " + CustomerRegion.ID.ToString();
            }
            if (Route.ID > 0)
            {
                if (!string.IsNullOrEmpty(Where))
                    Where += " AND ";
                Where += "ROUTE = " + Route.ID.ToString();
            }
            if (CustomerCity.ID > 0)
            {
                if (!string.IsNullOrEmpty(Where))
                    Where += " AND ";
                Where += "ONEX.S_GETCITY ('C', ID) = " + CustomerCity.ID.ToString();
            }
            if (!string.IsNullOrEmpty(Where))
            {
                SMCGrid.AddWhere("ROT", Where);
            }
            else
            {
                SMCGrid.RemoveWhere("ROT", true);
            }
            SMCGrid.Reset();
            CustomerPushFocus();
        }

        /// <summary>
        /// A route choice clears the region and city pickers. Started is held false during the
        /// resets so their handlers, if raised, do not refilter or clear the route in turn.
        /// </summary>
        private void Route_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                Started = false;
                CustomerRegion.ResetData();
                CustomerCity.ResetData();
                Started = true;
                CustomerFilter();
            }
        }

        private void CustomerCity_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                Started = false;
                CustomerRegion.ResetData();
                Route.ResetData();
                Started = true;
                CustomerFilter();
            }
        }

        /// <summary>
        /// A region choice clears the route and city pickers and passes the region ID to both
        /// through their Region property, before Started is restored and the grid is filtered.
        /// </summary>
        private void CustomerRegion_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                Started = false;
                Route.ResetData();
                CustomerCity.ResetData();
                Route.Region = CustomerRegion.ID;
                CustomerCity.Region = CustomerRegion.ID;
                Started = true;
                CustomerFilter();
            }
        }

        /// <summary>
        /// Opens the customer list with all three pickers cleared, so the "ROT" clause is removed.
        /// </summary>
        private void Customer_Click(object sender, RoutedEventArgs e)
        {
            MainPanel.IsEnabled = false;
            CustomerBorder.Visibility = Visibility.Visible;
            CustomerRegion.ResetData();
            Route.ResetData();
            CustomerCity.ResetData();
            CustomerFilter();
        }

        private void Customer_Exit(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        /// <summary>
        /// Resets the editor for a new customer. PriceCategory starts at ID 1 instead of being
        /// cleared, so a new customer gets that category unless the user changes it.
        /// </summary>
        private void ResetCustomer()
        {
            CustomerName.Text = "";
            CRoute.ResetData();
            Location.ResetData();
            Account.ResetData();
            Partner.ResetData();
            PriceCategory.ID = 1;
            PriceCategory.ReadData();
            CreditLimit.OriginalAmount = 0;
            Balance.OriginalAmount = 0;
            CDescription.Text = "";
            Lead.ResetData();
            Approved.IsChecked = false;
            Blocked.IsChecked = false;
        }

        /// <summary>
        /// New customer editor. The list's route filter, if set, becomes the customer's route.
        /// </summary>
        private void NewCustomer_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                try
                {
                    CustomerId = 0;
                    ResetCustomer();
                    CustomerBorder.IsEnabled = false;
                    CTTitle.Text = "New Customer";
                    if (Route.ID > 0)
                    {
                        CRoute.ID = Route.ID;
                        CRoute.ReadData();
                    }
                    NECustomerBorder.Visibility = Visibility.Visible;
                    CustomerName.Focus();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            CustomerPushFocus();
        }

        /// <summary>
        /// Loads the current customer. Amounts are cast to decimal and flags turned from "Y" into
        /// checked boxes; the pickers receive their IDs before any of them reads its data.
        /// </summary>
        private void EditCustomer_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (SMCGrid.HasRows())
                {
                    SqlConnection sqlConnection = null;
                    try
                    {
                        FieldValue Val = SMCGrid.GetCurrentFieldValue("ID");
                        if (Val.Present)
                        {
                            CustomerId = (int)Val.Value;
                            sqlConnection = ConnectionString.GetConnection();
                            SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.S_CUSTOMER WHERE ID = " + CustomerId.ToString() + ";", sqlConnection);
                            DataSet ds = new DataSet();
                            SqlDataAdapter da = new SqlDataAdapter(cmd);
                            da.Fill(ds, "T");
                            DataTable dt = ds.Tables["T"];
                            if (dt.Rows.Count == 1)
                            {
                                ResetCustomer();

                                CustomerName.Text = (string)dt.Rows[0]["NAME"];
                                CRoute.ID = (int)dt.Rows[0]["ROUTE"];
                                Location.ID = (int)dt.Rows[0]["LLOCATION"];
                                Account.ID = (int)dt.Rows[0]["LACCOUNT"];
                                Partner.ID = (int)dt.Rows[0]["PARTNER"];
                                PriceCategory.ID = (int)dt.Rows[0]["PRICECATEGORY"];
                                CreditLimit.OriginalAmount = (decimal)dt.Rows[0]["CREDITLIMIT"];
                                Balance.OriginalAmount = (decimal)dt.Rows[0]["BALANCE"];
                                CDescription.Text = (string)dt.Rows[0]["DESCRIPTION"];
                                Lead.ID = (int)dt.Rows[0]["LEAD"];
                                Approved.IsChecked = ((string)dt.Rows[0]["APPROVED"]) == "Y" ? true : false;
                                Blocked.IsChecked = ((string)dt.Rows[0]["BLOCKED"]) == "Y" ? true : false;

                                CRoute.ReadData();
                                Location.ReadData();
                                Account.ReadData();
                                Partner.ReadData();
                                PriceCategory.ReadData();
                                Lead.ReadData();

                                CustomerBorder.IsEnabled = false;
                                CTTitle.Text = "Edit Customer";
                                NECustomerBorder.Visibility = Visibility.Visible;
                                CustomerName.Focus();
                            }
                            else
                                throw new DorlenoException("Selected Customer is not available now !");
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
                        ConnectionString.CloseConnection(sqlConnection);
                    }
                }
            }
            CustomerPushFocus();
        }

        private void NECustomerDismiss()
        {
            NECustomerBorder.Visibility = Visibility.Hidden;
            CustomerBorder.IsEnabled = true;
            CustomerPushFocus();
        }

        private void NECustomer_Cancel(object sender, RoutedEventArgs e)
        {
            NECustomerDismiss();
        }

        private void Save_Customer(object sender, RoutedEventArgs e)
        {
            bool Ok = false;
            int Id = 0;
            if (AlertBox.MessageBoxEx("Save Customer.\nAre you sure you want to continue saving ?", "Save Customer",
                MessageBoxButton.YesNo, MessageBoxImage.Warning, false) == MessageBoxResult.Yes)
            {
                SqlConnection sqlConnection = null;
                try
                {
                    CustomerWait.StartWait();
                    NECustomerBorder.IsEnabled = false;

                    string N = Utility.GetValidatedSQLText(CustomerName.Text).Trim();
                    if (string.IsNullOrEmpty(N))
                        throw new DorlenoException("Name is empty !");
                    if (CRoute.ID == 0)
                        throw new DorlenoException("Please select\nthe Route !");
                    // Partner and Account are mutually exclusive. The two selection handlers below
                    // keep them apart while the editor is open, and this check enforces it again
                    // at save time.
                    if (Account.ID == 0 && Partner.ID == 0)
                        throw new DorlenoException("Please select\neither a Partner or a LEAD - Account !");
                    if (Account.ID > 0 && Partner.ID > 0)
                        throw new DorlenoException("Can not select\nboth a Partner and a LEAD - Account !");
                    if (Location.ID == 0)
                        throw new DorlenoException("Please select\na LEAD - Location !");

                    sqlConnection = ConnectionString.GetConnection();
                    string Sql = "EXEC ONEX.NES_CUSTOMER @OPERATOR, @SESSION, @SOURCE, @ID, @LLOCATION, @LACCOUNT, @PARTNER, @ROUTE, @PRICECATEGORY, @NAME, @CREDITLIMIT, @BALANCE, @APPROVED, @BLOCKED, @DESCRIPTION, @LEAD, @NID OUTPUT; ";
                    SqlCommand Command = new(Sql, sqlConnection)
                    {
                        CommandTimeout = 0
                    };
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@SOURCE", "D");
                    Command.Parameters.AddWithValue("@ID", CustomerId);
                    Command.Parameters.AddWithValue("@LLOCATION", Location.ID);
                    Command.Parameters.AddWithValue("@LACCOUNT", Account.ID);
                    Command.Parameters.AddWithValue("@PARTNER", Partner.ID);
                    Command.Parameters.AddWithValue("@ROUTE", CRoute.ID);
                    Command.Parameters.AddWithValue("@PRICECATEGORY", PriceCategory.ID);
                    Command.Parameters.AddWithValue("@NAME", N);
                    // The amounts are saved from Amount. The editor loads them into
                    // OriginalAmount.
                    Command.Parameters.AddWithValue("@CREDITLIMIT", CreditLimit.Amount);
                    Command.Parameters.AddWithValue("@BALANCE", Balance.Amount);
                    Command.Parameters.AddWithValue("@APPROVED", (bool)Approved.IsChecked ? "Y" : "N");
                    Command.Parameters.AddWithValue("@BLOCKED", (bool)Blocked.IsChecked ? "Y" : "N");
                    Command.Parameters.AddWithValue("@DESCRIPTION", Utility.GetValidatedSQLText(CDescription.Text).Trim());
                    Command.Parameters.AddWithValue("@LEAD", Lead.ID);
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    if (CustomerId == 0)
                        Id = (int)Command.Parameters["@NID"].Value;
                    Ok = true;
                }
                catch (Exception ex)
                {
                    Ok = false;
                    ExceptionMessage.ShowError(ex, "");
                }
                finally
                {
                    ConnectionString.CloseConnection(sqlConnection);
                    CustomerWait.StopWait();
                    NECustomerBorder.IsEnabled = true;
                }
                if (Ok)
                {
                    if (CustomerId == 0)
                        SMCGrid.RepositionNew(Id.ToString());
                    else
                        SMCGrid.RepositionRefresh();
                    NECustomerDismiss();
                }
            }
        }

        /// <summary>
        /// While the customer editor is visible, choosing a LEAD account clears Partner, and
        /// Partner_Selected does the reverse. The visibility check means a selection made while the
        /// editor is still hidden, as during EditCustomer_Click's loading, does not clear the other
        /// picker.
        /// </summary>
        private void AccountLocation_Selected(object sender, RoutedEventArgs e)
        {
            if (NECustomerBorder.Visibility == Visibility.Visible)
            {
                if (Account.ID > 0)
                {
                    Partner.ResetData();
                }
            }
        }

        private void Partner_Selected(object sender, RoutedEventArgs e)
        {
            if (NECustomerBorder.Visibility == Visibility.Visible)
            {
                if (Partner.ID > 0)
                {
                    Account.ResetData();
                }
            }
        }

        /// <summary>
        /// Same as Address_Click, but for the current customer row, with Entity.Text set to
        /// "Customer" so that CustomerBorder is the border disabled and restored.
        /// </summary>
        private void Customer_Address(object sender, RoutedEventArgs e)
        {
            EId = 0;
            AddressId = 0;
            Entity.Text = "Customer";
            if (WinExtension.IsValid(this))
            {
                if (SMCGrid.HasRows())
                {
                    try
                    {
                        FieldValue Val = SMCGrid.GetCurrentFieldValue("ID");
                        if (Val.Present)
                        {
                            EId = (int)Val.Value;
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        Val = SMCGrid.GetCurrentFieldValue("ADDRESS");
                        if (Val.Present)
                        {
                            AddressId = (int)Val.Value;
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        Val = SMCGrid.GetCurrentFieldValue("NAME");
                        if (Val.Present)
                        {
                            EntityName.Text = (string)Val.Value;
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        if (AddressId > 0)
                        {
                            ReadAddress();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
            CustomerPushFocus();
        }

        /// <summary>
        /// Partner grid. It has a Region name column, with ADDRESS and ID hidden for the address
        /// and edit handlers.
        /// </summary>
        public void StartPartnerGrid()
        {
            DGridColumn dGridColumn = new(DGridColumnType.TextBox, PartnerGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true,
            };
            PartnerGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, PartnerGrid)
            {
                DataType = DGridDataType.String,
                Header = "Region",
                Footer = "",
                FieldName = "RNAME",
                Function = "ONEX.S_GETREGION(REGION) AS RNAME",
            };
            PartnerGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, PartnerGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "AD",
                Footer = "",
                FieldName = "ADDRESS",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            PartnerGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, PartnerGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            PartnerGrid.Columns.Add(dGridColumn);

            PartnerGrid.BrowseData = new SQLBrowse(PartnerGrid, ConnectionString.Database, "ONEX.S_PARTNER", null, null);
            PartnerGrid.Start();
        }

        /// <summary>
        /// Filters partners by REGION under key "RT". The key is the same as in the route and
        /// salesperson grids, but each grid keeps its own clauses.
        /// </summary>
        public void PartnerRouteFilter()
        {
            if (PartnerRegion.ID > 0)
            {
                string Where = "REGION = " + PartnerRegion.ID.ToString();
                PartnerGrid.AddWhere("RT", Where);
            }
            else
            {
                PartnerGrid.RemoveWhere("RT", true);
            }
            PartnerGrid.Reset();
            PartnerPushFocus();
        }

        private void PartnerRegion_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                PartnerRouteFilter();
            }
        }

        /// <summary>
        /// Opens the partner list unfiltered; PartnerRegion is cleared before the filter is
        /// applied.
        /// </summary>
        private void Partner_Click(object sender, RoutedEventArgs e)
        {
            MainPanel.IsEnabled = false;
            PartnerBorder.Visibility = Visibility.Visible;
            PartnerRegion.ResetData();
            PartnerRouteFilter();
        }

        private void Partner_Exit(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        private void ResetPartner()
        {
            PartnerName.Text = "";
            PRegion.ResetData();
            PDescription.Text = "";
            Discount.OriginalAmount = 0;
        }

        /// <summary>
        /// New partner editor. The list's region filter, if set, is copied into PRegion.
        /// </summary>
        private void NewPartner_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                try
                {
                    PartnerId = 0;
                    ResetPartner();
                    PartnerBorder.IsEnabled = false;
                    PTitle.Text = "New Partner";
                    if (PartnerRegion.ID > 0)
                    {
                        PRegion.ID = PartnerRegion.ID;
                        PRegion.ReadData();
                    }
                    NEPartnerBorder.Visibility = Visibility.Visible;
                    PartnerName.Focus();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PartnerPushFocus();
        }

        /// <summary>
        /// Loads the current partner, including its decimal DISCOUNT.
        /// </summary>
        private void EditPartner_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (PartnerGrid.HasRows())
                {
                    SqlConnection sqlConnection = null;
                    try
                    {
                        FieldValue Val = PartnerGrid.GetCurrentFieldValue("ID");
                        if (Val.Present)
                        {
                            PartnerId = (int)Val.Value;
                            sqlConnection = ConnectionString.GetConnection();
                            SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.S_PARTNER WHERE ID = " + PartnerId.ToString() + ";", sqlConnection);
                            DataSet ds = new DataSet();
                            SqlDataAdapter da = new SqlDataAdapter(cmd);
                            da.Fill(ds, "T");
                            DataTable dt = ds.Tables["T"];
                            if (dt.Rows.Count == 1)
                            {
                                ResetPartner();

                                PartnerName.Text = (string)dt.Rows[0]["NAME"];
                                PRegion.ID = (int)dt.Rows[0]["REGION"];
                                PDescription.Text = (string)dt.Rows[0]["DESCRIPTION"];
                                Discount.OriginalAmount = (decimal)dt.Rows[0]["DISCOUNT"];

                                PRegion.ReadData();

                                PartnerBorder.IsEnabled = false;
                                PTitle.Text = "Edit Partner";
                                NEPartnerBorder.Visibility = Visibility.Visible;
                                PartnerName.Focus();
                            }
                            else
                                throw new DorlenoException("Selected Partner is not available now !");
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
                        ConnectionString.CloseConnection(sqlConnection);
                    }
                }
            }
            PartnerPushFocus();
        }

        /// <summary>
        /// Hides the partner editor and also the partner user list, because PUExit_Click uses this
        /// method to close that list. Either way PartnerBorder is re-enabled and focused.
        /// </summary>
        private void NEPartnerDismiss()
        {
            NEPartnerBorder.Visibility = Visibility.Hidden;
            PUserBorder.Visibility = Visibility.Hidden;
            PartnerBorder.IsEnabled = true;
            PartnerPushFocus();
        }

        private void NEPartner_Cancel(object sender, RoutedEventArgs e)
        {
            NEPartnerDismiss();
        }

        /// <summary>
        /// Saves a partner after confirmation. A name is required and the discount must be below
        /// 100: 99.99 passes and 100 is refused. The region may be left at 0.
        /// </summary>
        private void Save_Partner(object sender, RoutedEventArgs e)
        {
            bool Ok = false;
            int Id = 0;
            if (AlertBox.MessageBoxEx("Save Partner.\nAre you sure you want to continue saving ?", "Save Partner",
                MessageBoxButton.YesNo, MessageBoxImage.Warning, false) == MessageBoxResult.Yes)
            {
                SqlConnection sqlConnection = null;
                try
                {
                    PartnerWait.StartWait();
                    NEPartnerBorder.IsEnabled = false;

                    string N = Utility.GetValidatedSQLText(PartnerName.Text).Trim();
                    if (string.IsNullOrEmpty(N))
                        throw new DorlenoException("Name is empty !");
                    if (Discount.Amount >= 100)
                        throw new DorlenoException("Invalid discount !");

                    sqlConnection = ConnectionString.GetConnection();
                    string Sql = "EXEC ONEX.NES_PARTNER @OPERATOR, @SESSION, @ID, @NAME, @REGION, @DESCRIPTION, @DISCOUNT, @NID OUTPUT; ";
                    SqlCommand Command = new(Sql, sqlConnection)
                    {
                        CommandTimeout = 0
                    };
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", PartnerId);
                    Command.Parameters.AddWithValue("@NAME", N);
                    Command.Parameters.AddWithValue("@REGION", PRegion.ID);
                    Command.Parameters.AddWithValue("@DESCRIPTION", Utility.GetValidatedSQLText(PDescription.Text).Trim());
                    Command.Parameters.AddWithValue("@DISCOUNT", Discount.Amount);
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    if (PartnerId == 0)
                        Id = (int)Command.Parameters["@NID"].Value;
                    Ok = true;
                }
                catch (Exception ex)
                {
                    Ok = false;
                    ExceptionMessage.ShowError(ex, "");
                }
                finally
                {
                    ConnectionString.CloseConnection(sqlConnection);
                    PartnerWait.StopWait();
                    NEPartnerBorder.IsEnabled = true;
                }
                if (Ok)
                {
                    if (PartnerId == 0)
                        PartnerGrid.RepositionNew(Id.ToString());
                    else
                        PartnerGrid.RepositionRefresh();
                    NEPartnerDismiss();
                }
            }
        }

        /// <summary>
        /// Opens the address overlay for the current partner row, with Entity.Text "Partner".
        /// </summary>
        private void Partner_Address(object sender, RoutedEventArgs e)
        {
            EId = 0;
            AddressId = 0;
            Entity.Text = "Partner";
            if (WinExtension.IsValid(this))
            {
                if (PartnerGrid.HasRows())
                {
                    try
                    {
                        FieldValue Val = PartnerGrid.GetCurrentFieldValue("ID");
                        if (Val.Present)
                        {
                            EId = (int)Val.Value;
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        Val = PartnerGrid.GetCurrentFieldValue("ADDRESS");
                        if (Val.Present)
                        {
                            AddressId = (int)Val.Value;
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        Val = PartnerGrid.GetCurrentFieldValue("NAME");
                        if (Val.Present)
                        {
                            EntityName.Text = (string)Val.Value;
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        if (AddressId > 0)
                        {
                            ReadAddress();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
            PartnerPushFocus();
        }

        /// <summary>
        /// Salesperson grid. ACTIVE is shown as a check box ticked for "Y", and ADDRESS and ID are
        /// hidden.
        /// </summary>
        public void StartSalespersonGrid()
        {
            DGridColumn dGridColumn = new(DGridColumnType.TextBox, SGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true,
            };
            SGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.CheckBox, SGrid)
            {
                Header = "A",
                ToolTip = "Active",
                Footer = "",
                FieldName = "ACTIVE",
                GetBool = x => { return x == "Y" ? true : false; },
                HorizontalContentAlignment = HorizontalAlignment.Left
            };
            SGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, SGrid)
            {
                DataType = DGridDataType.String,
                Header = "Code",
                Footer = "",
                FieldName = "CODE"
            };
            SGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, SGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "AD",
                Footer = "",
                FieldName = "ADDRESS",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            SGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, SGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            SGrid.Columns.Add(dGridColumn);

            SGrid.BrowseData = new SQLBrowse(SGrid, ConnectionString.Database, "ONEX.S_SALESMAN", null, null);
            SGrid.Start();
        }

        /// <summary>
        /// Refilters the salesperson list when its region picker changes, once loading has
        /// finished.
        /// </summary>
        private void SRegion_Chenged(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SalespersonRegionFilter();
            }
        }

        /// <summary>
        /// Keeps only salespersons for whom ONEX.SALESMANATREGION(region, ID) returns 'Y', under
        /// key "RT". Region 6 gives "ONEX.SALESMANATREGION(6, ID) = 'Y'". With no region chosen,
        /// the clause is removed.
        /// </summary>
        public void SalespersonRegionFilter()
        {
            if (SRegion.ID > 0)
            {
                string Where = "ONEX.SALESMANATREGION(" + SRegion.ID.ToString() + ", ID) = 'Y'";
                SGrid.AddWhere("RT", Where);
            }
            else
            {
                SGrid.RemoveWhere("RT", true);
            }
            SGrid.Reset();
            SalespersonPushFocus();
        }

        /// <summary>
        /// Opens the salesperson list with the region picker cleared, so every salesperson is
        /// listed.
        /// </summary>
        private void Salesperson_Click(object sender, RoutedEventArgs e)
        {
            MainPanel.IsEnabled = false;
            SalespersonBorder.Visibility = Visibility.Visible;
            SRegion.ResetData();
            SalespersonRegionFilter();
        }

        private void Salesperson_Exit(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        /// <summary>
        /// Resets the editor for a new salesperson. Active starts checked, so a new salesperson is
        /// saved as "Y" unless the box is cleared.
        /// </summary>
        private void ResetSalesperson()
        {
            SalespersonName.Text = "";
            SLCode.Text = "";
            LSalesman.ResetData();
            SLUserId.Text = "";
            SLDescription.Text = "";
            Commission.OriginalAmount = 0;
            Active.IsChecked = true;
        }

        private void NewSalesperson_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                try
                {
                    SalespersonId = 0;
                    ResetSalesperson();
                    SalespersonBorder.IsEnabled = false;
                    SLTitle.Text = "New Salesperson";
                    NESalesPersonBorder.Visibility = Visibility.Visible;
                    SalespersonName.Focus();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            SalespersonPushFocus();
        }

        /// <summary>
        /// Loads the current salesperson, selecting only the columns the editor shows.
        /// </summary>
        private void EditSalesperson_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (SGrid.HasRows())
                {
                    SqlConnection sqlConnection = null;
                    try
                    {
                        FieldValue Val = SGrid.GetCurrentFieldValue("ID");
                        if (Val.Present)
                        {
                            SalespersonId = (int)Val.Value;
                            sqlConnection = ConnectionString.GetConnection();
                            SqlCommand cmd = new("SELECT NAME, CODE, LSALESMAN, USERID, DESCRIPTION, COMMISSION, ACTIVE FROM ONEX.S_SALESMAN WHERE ID = " + SalespersonId.ToString() + ";", sqlConnection);
                            DataSet ds = new DataSet();
                            SqlDataAdapter da = new SqlDataAdapter(cmd);
                            da.Fill(ds, "T");
                            DataTable dt = ds.Tables["T"];
                            if (dt.Rows.Count == 1)
                            {
                                ResetSalesperson();

                                SalespersonName.Text = (string)dt.Rows[0]["NAME"];
                                SLCode.Text = (string)dt.Rows[0]["CODE"];
                                LSalesman.ID = (int)dt.Rows[0]["LSALESMAN"];
                                SLUserId.Text = (string)dt.Rows[0]["USERID"];
                                SLDescription.Text = (string)dt.Rows[0]["DESCRIPTION"];
                                Commission.OriginalAmount = (decimal)dt.Rows[0]["COMMISSION"];
                                Active.IsChecked = ((string)dt.Rows[0]["ACTIVE"]) == "Y" ? true : false;

                                LSalesman.ReadData();

                                SalespersonBorder.IsEnabled = false;
                                SLTitle.Text = "Edit Salesperson";
                                NESalesPersonBorder.Visibility = Visibility.Visible;
                                SalespersonName.Focus();
                            }
                            else
                                throw new DorlenoException("Selected Salesperson is not available now !");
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
                        ConnectionString.CloseConnection(sqlConnection);
                    }
                }
            }
            SalespersonPushFocus();
        }

        private void NESalespersonDismiss()
        {
            NESalesPersonBorder.Visibility = Visibility.Hidden;
            SalespersonBorder.IsEnabled = true;
            SalespersonPushFocus();
        }

        private void NESalesperson_Cancel(object sender, RoutedEventArgs e)
        {
            NESalespersonDismiss();
        }

        /// <summary>
        /// Saves a salesperson after confirmation. A name is required, and the commission must be
        /// below 100. The user id is optional, but once trimmed a non-empty one must be at least 8
        /// characters: an empty one passes and a 6-character one is refused.
        /// </summary>
        private void Save_Salesperson(object sender, RoutedEventArgs e)
        {
            bool Ok = false;
            int Id = 0;
            if (AlertBox.MessageBoxEx("Save Salesperson.\nAre you sure you want to continue saving ?", "Save Salesperson",
                MessageBoxButton.YesNo, MessageBoxImage.Warning, false) == MessageBoxResult.Yes)
            {
                SqlConnection sqlConnection = null;
                try
                {
                    SWait.StartWait();
                    NESalesPersonBorder.IsEnabled = false;

                    string N = Utility.GetValidatedSQLText(SalespersonName.Text).Trim();
                    if (string.IsNullOrEmpty(N))
                        throw new DorlenoException("Name is empty !");
                    if (Commission.Amount >= 100)
                        throw new DorlenoException("Invalid commission !");
                    string UId = Utility.GetValidatedSQLText(SLUserId.Text).Trim();
                    if (!string.IsNullOrEmpty(UId))
                    {
                        if (UId.Length < 8)
                            throw new DorlenoException("User Id must be 8 characters or more wide !");
                    }

                    sqlConnection = ConnectionString.GetConnection();
                    string Sql = "EXEC ONEX.NES_SALESMAN @OPERATOR, @SESSION, @ID, @LSALESMAN, @NAME, @CODE, @ACTIVE, @USERID, @DESCRIPTION, @COMMISSION, @NID OUTPUT; ";
                    SqlCommand Command = new(Sql, sqlConnection)
                    {
                        CommandTimeout = 0
                    };
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", SalespersonId);
                    Command.Parameters.AddWithValue("@LSALESMAN", LSalesman.ID);
                    Command.Parameters.AddWithValue("@NAME", N);
                    Command.Parameters.AddWithValue("@CODE", Utility.GetValidatedSQLText(SLCode.Text).Trim());
                    Command.Parameters.AddWithValue("@ACTIVE", (bool)Active.IsChecked ? "Y" : "N");
                    Command.Parameters.AddWithValue("@USERID", UId);
                    Command.Parameters.AddWithValue("@DESCRIPTION", Utility.GetValidatedSQLText(SLDescription.Text).Trim());
                    Command.Parameters.AddWithValue("@COMMISSION", Commission.Amount);
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    if (SalespersonId == 0)
                        Id = (int)Command.Parameters["@NID"].Value;
                    Ok = true;
                }
                catch (Exception ex)
                {
                    Ok = false;
                    ExceptionMessage.ShowError(ex, "");
                }
                finally
                {
                    ConnectionString.CloseConnection(sqlConnection);
                    SWait.StopWait();
                    NESalesPersonBorder.IsEnabled = true;
                }
                if (Ok)
                {
                    if (SalespersonId == 0)
                        SGrid.RepositionNew(Id.ToString());
                    else
                        SGrid.RepositionRefresh();
                    NESalespersonDismiss();
                }
            }
        }

        /// <summary>
        /// Opens the address overlay for the current salesperson. Only ADDRESS and NAME are read
        /// here, and Entity.Text "Salesperson" makes ReadAddress hide GLButton.
        /// </summary>
        private void Salesperson_Address(object sender, RoutedEventArgs e)
        {
            AddressId = 0;
            Entity.Text = "Salesperson";
            if (WinExtension.IsValid(this))
            {
                if (SGrid.HasRows())
                {
                    try
                    {
                        FieldValue Val = SGrid.GetCurrentFieldValue("ADDRESS");
                        if (Val.Present)
                        {
                            AddressId = (int)Val.Value;
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        Val = SGrid.GetCurrentFieldValue("NAME");
                        if (Val.Present)
                        {
                            EntityName.Text = (string)Val.Value;
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        if (AddressId > 0)
                        {
                            ReadAddress();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
            SalespersonPushFocus();
        }

        /// <summary>
        /// Opens the workplace overlay for the current salesperson. SalespersonId is overwritten
        /// with the row's ID because ReadWorkplace and AddRemoveRegion both read it. The overlay is
        /// shown only when ReadWorkplace returns true; otherwise focus goes back to the salesperson
        /// grid.
        /// </summary>
        private void Salesperson_Work(object sender, RoutedEventArgs e)
        {
            bool Valid = false;
            SalespersonId = 0;
            if (WinExtension.IsValid(this))
            {
                if (SGrid.HasRows())
                {
                    try
                    {
                        FieldValue Val = SGrid.GetCurrentFieldValue("ID");
                        if (Val.Present)
                        {
                            SalespersonId = (int)Val.Value;
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        Val = SGrid.GetCurrentFieldValue("NAME");
                        if (Val.Present)
                        {
                            SLName.Text = (string)Val.Value;
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        if (SalespersonId > 0)
                        {
                            Valid = ReadWorkplace();
                        }
                    }
                    catch (Exception ex)
                    {
                        Valid = false;
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
            if (Valid)
            {
                SalespersonBorder.IsEnabled = false;
                WorkPlacesBorder.Visibility = Visibility.Visible;
            }
            else
                SalespersonPushFocus();
        }

        /// <summary>
        /// Fills both workplace lists for SalespersonId with two queries on one connection: first
        /// the regions joined through ONEX.S_REGIONSALESMAN, then the regions whose SALESMAN column
        /// is this salesperson. Both lists are cleared first, so AddRemoveRegion can call this
        /// again without duplicates. The first entry of each non-empty list is selected. If the
        /// second query fails, the first list stays filled but the result is false.
        /// </summary>
        private bool ReadWorkplace()
        {
            bool Ok = false;
            SqlConnection sqlConnection = null;
            try
            {
                RSalesmen.Clear();
                TLeaders.Clear();
                string Sql = "SELECT R.ID, R.NAME FROM ONEX.S_REGIONSALESMAN AS S INNER JOIN ONEX.S_REGION AS R ON S.REGION = R.ID WHERE S.SALESMAN = " + SalespersonId.ToString() + " ORDER BY R.NAME; ";
                sqlConnection = ConnectionString.GetConnection();
                SqlCommand cmd = new SqlCommand(Sql, sqlConnection);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                da.Fill(ds, "T");
                foreach (DataRow dr in ds.Tables["T"].Rows)
                {
                    RSalesmen.Add(new GeneralClass { ID = (int)dr["ID"], Name = (string)dr["NAME"] });
                }
                if (RSalesmen.Count > 0)
                    SList.SelectedIndex = 0;

                Sql = "SELECT NAME FROM ONEX.S_REGION WHERE SALESMAN = " + SalespersonId.ToString() + " ORDER BY NAME;";
                // The same command object is reused with new text, and a new adapter and DataSet
                // are created for the second result.
                cmd.CommandText = Sql;
                da = new SqlDataAdapter(cmd);
                ds = new DataSet();
                da.Fill(ds, "T");
                foreach (DataRow dr in ds.Tables["T"].Rows)
                {
                    TLeaders.Add((string)dr["NAME"]);
                }
                if (TLeaders.Count > 0)
                    TList.SelectedIndex = 0;

                Ok = true;
            }
            catch (Exception ex)
            {
                Ok = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(sqlConnection);
            }
            return Ok;
        }

        private void WorkplaceDismiss()
        {
            WorkPlacesBorder.Visibility = Visibility.Hidden;
            SalespersonBorder.IsEnabled = true;
            SalespersonPushFocus();
        }

        private void Workplace_Exit(object sender, RoutedEventArgs e)
        {
            WorkplaceDismiss();
        }

        /// <summary>
        /// Lets the user choose a region in the RegionSelection dialog, which reports back through
        /// the shared ReturnValue object. If the dialog is not cancelled and the user confirms, the
        /// region is added for the current salesperson with type "A".
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            ReturnValue R = new();
            RegionSelection r = new RegionSelection();
            R.ID = 0;
            r.RetParams = R;
            r.Owner = this;
            r.ShowDialog();
            if (!R.Cancelled)
            {
                if (AlertBox.MessageBoxEx("Add Region\n" + R.Name + " ?", "Add",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning, false) == MessageBoxResult.Yes)
                {
                    AddRemoveRegion(R.ID, "A");
                }
            }
        }

        /// <summary>
        /// Removes the selected region of the list with type "R". It does nothing when the list is
        /// empty or no entry is selected.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (RSalesmen.Count > 0 && SList.SelectedIndex >= 0)
            {
                if (AlertBox.MessageBoxEx("Remove Region\n" + RSalesmen[SList.SelectedIndex].Name + " ?", "Remove",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning, false) == MessageBoxResult.Yes)
                {
                    AddRemoveRegion(RSalesmen[SList.SelectedIndex].ID, "R");
                }
            }
        }

        /// <summary>
        /// Runs ONEX.S_ADDREMOVEREGION for one region and SalespersonId, with Type "A" from
        /// Add_Click or "R" from Remove_Click. On success both lists are read again, so they
        /// reflect what the database now holds. On failure the lists are left as they were.
        /// </summary>
        private void AddRemoveRegion(int Region, string Type)
        {
            bool Ok = false;
            SqlConnection sqlConnection = null;
            try
            {
                WWait.StartWait();
                WorkPlacesBorder.IsEnabled = false;

                string Sql = "EXEC ONEX.S_ADDREMOVEREGION @OPERATOR, @SESSION, @REGION, @SALESMAN, @TYPE; ";
                sqlConnection = ConnectionString.GetConnection();
                SqlCommand Command = new(Sql, sqlConnection)
                {
                    CommandTimeout = 0
                };
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@REGION", Region);
                Command.Parameters.AddWithValue("@SALESMAN", SalespersonId);
                Command.Parameters.AddWithValue("@TYPE", Type);
                Command.ExecuteNonQuery();
                Ok = true;
            }
            catch (Exception ex)
            {
                Ok = false;
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(sqlConnection);
                WWait.StopWait();
                WorkPlacesBorder.IsEnabled = true;
            }
            if (Ok)
            {
                ReadWorkplace();
            }
        }

        /// <summary>
        /// Loads the whole organisation from ONEX.S_FULLTREE and rebuilds OTree. The argument is
        /// 'Y' when ShowActive is checked and 'N' otherwise. Top nodes are the rows with TYPE "R"
        /// and PARENT 0, and ODrillDown fills in the rest. The chart opens, with MainPanel
        /// disabled, only when the load and the build both succeed; otherwise focus goes back to
        /// the region grid.
        /// </summary>
        public async Task<bool> GetChartAsync()
        {
            bool Ok = false;
            DataTable T = new();
            SqlConnection Connection = null;
            try
            {
                StartWait();
                ChartWait.StartWait();
                ChartBorder.IsEnabled = false;
                string Sql = "SELECT * FROM ONEX.S_FULLTREE('" + ((bool)ShowActive.IsChecked ? "Y" : "N") + "') ORDER BY NAME; ";
                Connection = await ConnectionString.GetConnectionAsync();
                T = await AsyncSQL.GetTable(new SqlDataAdapter(new SqlCommand(Sql, Connection) { CommandTimeout = 0 }));
                Ok = true;
            }
            catch (Exception ex)
            {
                Ok = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Ends both wait indicators and re-enables ChartBorder before the tree is built,
                // even after a failure.
                ConnectionString.CloseConnection(Connection);
                StopWait();
                ChartWait.StopWait();
                ChartBorder.IsEnabled = true;
            }
            if (Ok)
            {
                try
                {
                    OTree.Items.Clear();
                    foreach (DataRow dr in T.Rows)
                    {
                        if ((string)dr["TYPE"] == "R" && (int)dr["PARENT"] == 0)
                        {
                            TreeViewItem t = GetOTreeViewItem(dr, true);
                            OTree.Items.Add(t);
                            ODrillDown(t, T, dr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Ok = false;
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            if (Ok)
            {
                MainPanel.IsEnabled = false;
                ChartBorder.Visibility = Visibility.Visible;
            }
            else
                PushFocus();
            return Ok;
        }

        /// <summary>
        /// Builds one chart node. The name is on the left, and the right-hand label depends on
        /// TYPE: a region shows its team leader, and other types show a fixed word.
        /// </summary>
        private TreeViewItem GetOTreeViewItem(DataRow r, bool isbold = false)
        {
            TreeViewItem tv = new();

            DockPanel dp = new()
            {
                LastChildFill = false
            };
            tv.Header = dp;

            TextBlock b = new()
            {
                Text = (string)r["NAME"],
                Foreground = Settings.Global.LabelBrush
            };
            if (CommonProperties.FontSize > 0)
                b.FontSize = CommonProperties.FontSize;
            if (!string.IsNullOrEmpty(CommonProperties.FontFamily))
                b.FontFamily = new FontFamily(CommonProperties.FontFamily);

            if (isbold)
            {
                b.FontWeight = FontWeights.Bold;
            }
            b.VerticalAlignment = VerticalAlignment.Center;
            b.Padding = new Thickness(6, 3, 6, 3);
            dp.Children.Add(b);
            DockPanel.SetDock(b, Dock.Left);

            // Marks inactive salespersons with a small yellow-to-red dot between the name and the
            // label. && stops before ACTIVE is read on rows of other types.
            if ((string)r["TYPE"] == "S" && (string)r["ACTIVE"] == "N")
            {
                Ellipse p = new Ellipse()
                {
                    Width = 7,
                    Height = 7,
                    Fill = RGBrush.GetBrush(Colors.Yellow, Colors.Red, 0.7, new Point(0.7, 0.3))
                };
                p.VerticalAlignment = VerticalAlignment.Center;
                p.Margin = new Thickness(3, 0, 12, 0);
                dp.Children.Add(p);
                DockPanel.SetDock(p, Dock.Left);
            }

            b = new TextBlock
            {
                Foreground = Settings.Global.LabelBrush
            };
            if ((string)r["TYPE"] == "R")
            {
                // For regions the label is the team leader followed by "  (TL)". A leader name X
                // becomes "X  (TL)", and an empty leader gives an empty label, not a bare "(TL)".
                b.Text = (string)r["TEAMLEADER"] + (string.IsNullOrEmpty((string)r["TEAMLEADER"]) ? "" : "  (TL)");
                b.Foreground = Settings.Global.HighlightTextBoxBrush;
            }
            else if ((string)r["TYPE"] == "O")
            {
                b.Text = "Route";
            }
            else if ((string)r["TYPE"] == "C")
            {
                b.Text = "Customer";
            }
            else if ((string)r["TYPE"] == "S")
            {
                b.Text = "Salesperson";
            }
            if (CommonProperties.FontSize > 0)
                b.FontSize = CommonProperties.FontSize - 1;
            if (!string.IsNullOrEmpty(CommonProperties.FontFamily))
                b.FontFamily = new FontFamily(CommonProperties.FontFamily);
            b.FontWeight = FontWeights.UltraLight;
            b.VerticalAlignment = VerticalAlignment.Center;
            b.FontStyle = FontStyles.Italic;
            b.Margin = new Thickness(12, 0, 12, 0);
            b.Padding = new Thickness(6, 3, 6, 3);
            dp.Children.Add(b);
            DockPanel.SetDock(b, Dock.Right);

            dp.MouseEnter += Dp_MouseEnter;
            dp.MouseLeave += Dp_MouseLeave;
            return tv;
        }

        /// <summary>
        /// Builds an italic, non-clickable group header such as "Routes", under which ODrillDown
        /// places the nodes of one type.
        /// </summary>
        private TreeViewItem GetPlaceholderTreeViewItem(string header)
        {
            TreeViewItem tv = new();

            DockPanel dp = new()
            {
                LastChildFill = false
            };
            tv.Header = dp;

            TextBlock b = new()
            {
                Text = header,
                Foreground = Settings.Global.HighlightTextBoxBrush,
                FontWeight = FontWeights.UltraLight,
                FontStyle = FontStyles.Italic
            };
            if (CommonProperties.FontSize > 0)
                b.FontSize = CommonProperties.FontSize;
            if (!string.IsNullOrEmpty(CommonProperties.FontFamily))
                b.FontFamily = new FontFamily(CommonProperties.FontFamily);
            b.VerticalAlignment = VerticalAlignment.Center;
            b.Padding = new Thickness(6, 3, 6, 3);
            dp.Children.Add(b);
            DockPanel.SetDock(b, Dock.Left);

            dp.MouseEnter += Dp_MouseEnter;
            dp.MouseLeave += Dp_MouseLeave;
            return tv;
        }

        /// <summary>
        /// Restores a plain background that depends only on Settings.IsDark, black or white,
        /// whatever background the panel had before the hover.
        /// </summary>
        private void Dp_MouseLeave(object sender, MouseEventArgs e)
        {
            DockPanel dp = (DockPanel)sender;
            dp.Background = Settings.IsDark ? Brushes.Black : Brushes.White;
        }

        private void Dp_MouseEnter(object sender, MouseEventArgs e)
        {
            DockPanel dp = (DockPanel)sender;
            dp.Background = DGridColors.OddRowBackground;
        }

        /// <summary>
        /// Fills the chart below one region row cr in three passes over the whole table. First a
        /// "Salespersons" group of S rows whose PARENT is cr's ID. Then a "Routes" group of O rows,
        /// each route with its own "Customers" group of C rows whose PARENT is that route's ID.
        /// Last, the child regions, each handled recursively. Group headers are created only when
        /// the first matching row is found, so a region with no salespersons shows no empty
        /// "Salespersons" node.
        /// </summary>
        private void ODrillDown(TreeViewItem tv, DataTable t, DataRow cr)
        {
            bool First;
            TreeViewItem t1;
            TreeViewItem pt;

            First = false;
            t1 = null;
            foreach (DataRow dr in t.Rows)
            {
                // First stays false until a match is found; t1 is assigned on that first match,
                // before any child is added to it.
                if ((int)dr["PARENT"] == (int)cr["ID"] && (string)dr["TYPE"] == "S")
                {
                    if (!First)
                    {
                        t1 = GetPlaceholderTreeViewItem("Salespersons");
                        tv.Items.Add(t1);
                        First = true;
                    }
                    TreeViewItem t2 = GetOTreeViewItem(dr);
                    t1.Items.Add(t2);
                }
            }

            First = false;
            t1 = null;
            foreach (DataRow dr in t.Rows)
            {
                if ((int)dr["PARENT"] == (int)cr["ID"] && (string)dr["TYPE"] == "O")
                {
                    if (!First)
                    {
                        t1 = GetPlaceholderTreeViewItem("Routes");
                        tv.Items.Add(t1);
                        First = true;
                    }
                    TreeViewItem t2 = GetOTreeViewItem(dr);
                    t1.Items.Add(t2);
                    // First1 and pt do the same for the customer group of each route, and are
                    // reset for every route.
                    bool First1 = false;
                    pt = null;
                    foreach (DataRow dr1 in t.Rows)
                    {
                        if ((int)dr1["PARENT"] == (int)dr["ID"] && (string)dr1["TYPE"] == "C")
                        {
                            if (!First1)
                            {
                                pt = GetPlaceholderTreeViewItem("Customers");
                                t2.Items.Add(pt);
                                First1 = true;
                            }
                            TreeViewItem t3 = GetOTreeViewItem(dr1);
                            pt.Items.Add(t3);
                        }
                    }
                }
            }

            foreach (DataRow dr in t.Rows)
            {
                if ((int)dr["PARENT"] == (int)cr["ID"] && (string)dr["TYPE"] == "R")
                {
                    TreeViewItem t2 = GetOTreeViewItem(dr);
                    tv.Items.Add(t2);
                    ODrillDown(t2, t, dr);
                }
            }
        }

        /// <summary>
        /// Both this handler and Show_Click start the load without awaiting it. Show_Click rebuilds
        /// an open chart with the current ShowActive setting.
        /// </summary>
        private void Full_Chart(object sender, RoutedEventArgs e)
        {
            GetChartAsync();
        }

        /// <summary>
        /// Closes the chart and hands control back to MainPanel.
        /// </summary>
        private void Chart_Exit(object sender, RoutedEventArgs e)
        {
            ChartBorder.Visibility = Visibility.Hidden;
            MainPanel.IsEnabled = true;
            PushFocus();
        }

        private void Show_Click(object sender, RoutedEventArgs e)
        {
            GetChartAsync();
        }

        /// <summary>
        /// Opens the geolocation overlay for the owner of the open address overlay, which is why
        /// AddressBorder is the border disabled. Without an owner id in EId it does nothing.
        /// Exactly one ONEX.S_GLOCATION row must match the type and entity. Each coordinate is
        /// shown as a magnitude plus a sign box: a latitude of -33.5 appears as 33.5 with LatSign
        /// checked.
        /// </summary>
        private void Geo_Click(object sender, RoutedEventArgs e)
        {
            if (EId > 0)
            {
                GeoEntity.Text = Entity.Text;
                GeoName.Text = EntityName.Text;
                EType = GeoEntity.Text == "Region" ? "R" : GeoEntity.Text == "Customer" ? "C" : "P";

                SqlConnection sqlConnection = null;
                try
                {
                    sqlConnection = ConnectionString.GetConnection();
                    SqlCommand cmd = new("SELECT LATITUDE, LONGITUDE FROM ONEX.S_GLOCATION WHERE TYPE = '" + EType + "' AND ENTITY = " + EId.ToString() + ";",
                        sqlConnection);
                    DataSet ds = new();
                    SqlDataAdapter da = new(cmd);
                    da.Fill(ds, "T");
                    DataTable dt = ds.Tables["T"];
                    if (dt.Rows.Count == 1)
                    {
                        decimal Lat = (decimal)dt.Rows[0]["LATITUDE"];
                        Latitude.OriginalAmount = Math.Abs(Lat);
                        LatSign.IsChecked = Lat < 0 ? true : false;
                        decimal Long = (decimal)dt.Rows[0]["LONGITUDE"];
                        Longitude.OriginalAmount = Math.Abs(Long);
                        LongSign.IsChecked = Long < 0 ? true : false;

                        AddressBorder.IsEnabled = false;
                        GeoBorder.Visibility = Visibility.Visible;
                    }
                    else
                        throw new DorlenoException("Could not read Geolocation !");
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(sqlConnection);
                }
            }
        }

        private void DismissGeo()
        {
            GeoBorder.Visibility = Visibility.Hidden;
            AddressBorder.IsEnabled = true;
        }

        /// <summary>
        /// Saves the geolocation, turning each magnitude and sign box back into a signed value:
        /// 33.5 with LatSign checked is sent as -33.5. The range checks run before the wait starts
        /// and still end in the catch and finally, which simply end a wait that never started. Both
        /// limits are inclusive: a latitude of 90 passes and 90.01 is refused. The overlay closes
        /// only on success.
        /// </summary>
        private void SaveGeolocation()
        {
            bool Ok = false;
            SqlConnection sqlConnection = null;
            try
            {
                if (Math.Abs(Latitude.Amount) > 90)
                    throw new DorlenoException("Latitude must be\nbetween -90 and +90 inclusive !");
                if (Math.Abs(Longitude.Amount) > 180)
                    throw new DorlenoException("Longitude must be\nbetween -180 and +180 inclusive !");

                GeoWait.StartWait();
                GeoBorder.IsEnabled = false;

                string Sql = "EXEC ONEX.NES_GLOCATION @OPERATOR, @SESSION, @SOURCE, @TYPE, @ENTITY, @LATITUDE, @LONGITUDE; ";
                sqlConnection = ConnectionString.GetConnection();
                SqlCommand Command = new(Sql, sqlConnection)
                {
                    CommandTimeout = 0
                };
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@SOURCE", "D");
                Command.Parameters.AddWithValue("@TYPE", EType);
                Command.Parameters.AddWithValue("@ENTITY", EId);
                Command.Parameters.AddWithValue("@LATITUDE", Latitude.Amount * ((bool)LatSign.IsChecked ? -1 : 1));
                Command.Parameters.AddWithValue("@LONGITUDE", Longitude.Amount * ((bool)LongSign.IsChecked ? -1 : 1));
                Command.ExecuteNonQuery();
                Ok = true;
            }
            catch (Exception ex)
            {
                Ok = false;
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(sqlConnection);
                GeoWait.StopWait();
                GeoBorder.IsEnabled = true;
            }
            if (Ok)
            {
                DismissGeo();
            }
        }

        private void Geo_Cancel(object sender, RoutedEventArgs e)
        {
            DismissGeo();
        }

        private void Geo_Save(object sender, RoutedEventArgs e)
        {
            SaveGeolocation();
        }

        /// <summary>
        /// Partner user grid on ONEX.S_EXUSER. Unlike the other grids, its PARTNER filter is
        /// applied right away and is never removed, only replaced.
        /// </summary>
        public void StartPartnerUserGrid()
        {
            DGridColumn dGridColumn = new(DGridColumnType.TextBox, PUGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true,
            };
            PUGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.CheckBox, PUGrid)
            {
                Header = "A",
                ToolTip = "Administrator",
                Footer = "",
                FieldName = "ADMINISTRATOR",
                GetBool = x => { return x == "Y" ? true : false; },
                HorizontalContentAlignment = HorizontalAlignment.Left
            };
            PUGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.CheckBox, PUGrid)
            {
                Header = "B",
                ToolTip = "Blocked",
                Footer = "",
                FieldName = "BLOCKED",
                GetBool = x => { return x == "Y" ? true : false; },
                HorizontalContentAlignment = HorizontalAlignment.Left
            };
            PUGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, PUGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            PUGrid.Columns.Add(dGridColumn);
            PUGrid.BrowseData = new SQLBrowse(PUGrid, ConnectionString.Database, "ONEX.S_EXUSER", null, null);
            PUGrid.Start();

            PartnerUserFilter();
        }

        /// <summary>
        /// Restricts the user list to UserPartner's ID under key "PUF". With partner 8 it gives
        /// "PARTNER = 8".
        /// </summary>
        public void PartnerUserFilter()
        {
            string Where = "PARTNER = " + UserPartner.ID.ToString();
            PUGrid.AddWhere("PUF", Where);
            PUGrid.Reset();
            PartnerUserPushFocus();
        }

        private void PartnerUserPushFocus()
        {
            PUGrid.Focus();
        }

        /// <summary>
        /// Opens the user list for the current partner. Both UserPartner, used by the filter, and
        /// PUPartner, used by Save_User, get the partner's ID, so new users are saved under the
        /// partner whose list is shown.
        /// </summary>
        private void PUser_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (PartnerGrid.HasRows())
                {
                    try
                    {
                        FieldValue Val = PartnerGrid.GetCurrentFieldValue("ID");
                        if (Val.Present)
                        {
                            UserPartner.ID = (int)Val.Value;
                            UserPartner.ReadData();

                            PUPartner.ID = UserPartner.ID;
                            PUPartner.ReadData();

                            PartnerBorder.IsEnabled = false;
                            PUserBorder.Visibility = Visibility.Visible;
                            PartnerUserFilter();
                            PartnerUserPushFocus();
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
            PartnerPushFocus();
        }

        /// <summary>
        /// NEPartnerDismiss hides PUserBorder and re-enables PartnerBorder, which is what closing
        /// this list needs.
        /// </summary>
        private void PUExit_Click(object sender, RoutedEventArgs e)
        {
            NEPartnerDismiss();
        }

        private void ResetPartnerUser()
        {
            PUUserName.Text = "";
            PUUserId.Text = "";
            PUBlocked.IsChecked = false;
            Administrator.IsChecked = false;
        }

        /// <summary>
        /// New user editor. It is nested in the user list, so only PUserBorder is disabled while it
        /// is open.
        /// </summary>
        private void NewPU_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                try
                {
                    UserId = 0;
                    ResetPartnerUser();
                    PUserBorder.IsEnabled = false;
                    PUUser.Text = "New User";
                    NEPUBorder.Visibility = Visibility.Visible;
                    PUUserName.Focus();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PartnerUserPushFocus();
        }

        /// <summary>
        /// Loads the current user, turning the "Y" flags for BLOCKED and ADMINISTRATOR into ticked
        /// boxes.
        /// </summary>
        private void EditPU_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (PUGrid.HasRows())
                {
                    SqlConnection sqlConnection = null;
                    try
                    {
                        FieldValue Val = PUGrid.GetCurrentFieldValue("ID");
                        if (Val.Present)
                        {
                            UserId = (int)Val.Value;
                            sqlConnection = ConnectionString.GetConnection();
                            SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.S_EXUSER WHERE ID = " + UserId.ToString() + ";", sqlConnection);
                            DataSet ds = new DataSet();
                            SqlDataAdapter da = new SqlDataAdapter(cmd);
                            da.Fill(ds, "T");
                            DataTable dt = ds.Tables["T"];
                            if (dt.Rows.Count == 1)
                            {
                                ResetPartnerUser();

                                PUUserName.Text = (string)dt.Rows[0]["NAME"];
                                PUUserId.Text = (string)dt.Rows[0]["USERID"];
                                PUBlocked.IsChecked = ((string)dt.Rows[0]["BLOCKED"]) == "Y" ? true : false;
                                Administrator.IsChecked = ((string)dt.Rows[0]["ADMINISTRATOR"]) == "Y" ? true : false;

                                PUserBorder.IsEnabled = false;
                                PUUser.Text = "Edit User";
                                NEPUBorder.Visibility = Visibility.Visible;
                                PUUserName.Focus();
                            }
                            else
                                throw new DorlenoException("Selected User is not available now !");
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
                        ConnectionString.CloseConnection(sqlConnection);
                    }
                }
            }
            PartnerUserPushFocus();
        }

        private void NEPUDismiss()
        {
            NEPUBorder.Visibility = Visibility.Hidden;
            PUserBorder.IsEnabled = true;
            PartnerUserPushFocus();
        }

        private void NEPU_Cancel(object sender, RoutedEventArgs e)
        {
            NEPUDismiss();
        }

        private void Save_User(object sender, RoutedEventArgs e)
        {
            bool Ok = false;
            int Id = 0;
            if (AlertBox.MessageBoxEx("Save User.\n(Partner : " + PUPartner.EntityName + ")\n\nAre you sure you want to continue saving ?", "Save User",
                MessageBoxButton.YesNo, MessageBoxImage.Warning, false) == MessageBoxResult.Yes)
            {
                SqlConnection sqlConnection = null;
                try
                {
                    PUWait.StartWait();
                    NEPUBorder.IsEnabled = false;

                    string N = Utility.GetValidatedSQLText(PUUserName.Text).Trim();
                    if (string.IsNullOrEmpty(N))
                        throw new DorlenoException("Name is empty !");
                    string UId = Utility.GetValidatedSQLText(PUUserId.Text).Trim();
                    if (!string.IsNullOrEmpty(UId))
                    {
                        if (UId.Length < 8)
                            throw new DorlenoException("User Id must be 8 characters or more wide !");
                    }

                    sqlConnection = ConnectionString.GetConnection();
                    string Sql = "EXEC ONEX.NES_USER @OPERATOR, @SESSION, @PARTNER, @ID, @NAME, @USERID, @BLOCKED, @ADMINISTRATOR, @NID OUTPUT; ";
                    SqlCommand Command = new(Sql, sqlConnection)
                    {
                        CommandTimeout = 0
                    };
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@PARTNER", PUPartner.ID);
                    Command.Parameters.AddWithValue("@ID", UserId);
                    Command.Parameters.AddWithValue("@NAME", N);
                    Command.Parameters.AddWithValue("@USERID", UId);
                    Command.Parameters.AddWithValue("@BLOCKED", (bool)PUBlocked.IsChecked ? "Y" : "N");
                    Command.Parameters.AddWithValue("@ADMINISTRATOR", (bool)Administrator.IsChecked ? "Y" : "N");
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    if (UserId == 0)
                        Id = (int)Command.Parameters["@NID"].Value;
                    Ok = true;
                }
                catch (Exception ex)
                {
                    Ok = false;
                    ExceptionMessage.ShowError(ex, "");
                }
                finally
                {
                    ConnectionString.CloseConnection(sqlConnection);
                    PUWait.StopWait();
                    NEPUBorder.IsEnabled = true;
                }
                if (Ok)
                {
                    if (UserId == 0)
                        PUGrid.RepositionNew(Id.ToString());
                    else
                        PUGrid.RepositionRefresh();
                    NEPUDismiss();
                }
            }
        }
    }
}

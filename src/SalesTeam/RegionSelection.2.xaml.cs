/*
 * Lets the user pick one region and hands its ID and name back through RetParams, either from a
 * flat browse grid over ONEX.S_REGION or from an indented tree view. On load the window builds the
 * in-memory table, sets up both grids, and moves the flat grid to any ID already in RetParams. The
 * tree is fetched only when the user asks for it. Its rows come from ONEX.S_REGIONTREE, are
 * flattened depth-first into T with indented names, and are shown in HRGrid while the main panel
 * is disabled. Choosing a tree row moves the flat grid to that ID and runs the same Select path,
 * so every successful pick ends in Select reading ID and NAME from RegionSGrid and closing the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace Dorleno.SalesTeam
{
    /// <summary>
    /// Interaction logic for RegionSelection.xaml
    /// </summary>
    public partial class RegionSelection : Window
    {
        /// <summary>
        /// Flattened region tree shown in HRGrid: an int ID and a NAME padded with four spaces per
        /// level below the top. BuildTable creates it once, and each GetHierarchyAsync call refills
        /// it.
        /// </summary>
        private DataTable T; //to display Region Hierarchy

        /// <summary>
        /// Shared with the caller and must be assigned before the window loads, because
        /// Window_Loaded reads its ID. Select writes ID, Name and Cancelled = false, while Cancel
        /// leaves it as the caller set it.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public RegionSelection()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                BuildTable();
                StartGrid();
                StartHGrid();
                // Zero or a negative ID means nothing is preselected; otherwise the flat grid
                // starts on that region, for example ID 12 repositions to key "12".
                if (RetParams.ID > 0)
                {
                    RegionSGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Ex)
            {
                // Any setup failure, including a null RetParams, passes the window to
                // WinExtension.Invalidate; Select and TrySelect check WinExtension.IsValid before
                // acting.
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
            }
            // The hierarchy overlay starts hidden whether or not setup succeeded; Show_Hierarchy
            // reveals it.
            HBorder.Visibility = Visibility.Hidden;
            PushFocus();
        }

        /// <summary>
        /// Shows the busy message and disables the whole window while the hierarchy query runs;
        /// StopWait undoes each step and is called from a finally block.
        /// </summary>
        public void StartWait()
        {
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            IsEnabled = false;
        }
        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;

        }
        public void StartGrid()
        {
            DGridColumn C;

            C = new DGridColumn(DGridColumnType.TextBox, RegionSGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.IsSortColumn = true;
            C.Width = 300;

            RegionSGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RegionSGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            // The hidden ID column is the key that Select reads and that RepositionNew is given as
            // a string.
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            RegionSGrid.Columns.Add(C);

            RegionSGrid.ProcessKey = ProcessKey;

            RegionSGrid.BrowseData = new SQLBrowse(RegionSGrid, ConnectionString.Database, "ONEX.S_REGION");

            RegionSGrid.Start();
        }
        /// <summary>
        /// Handles keys for the flat grid: Enter picks the current row and Escape closes the
        /// window. It returns true only for those two keys and false for every other key.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Ret = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Ret = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Ret = true;
                    break;
            }
            return Ret;
        }
        /// <summary>
        /// Copies the current row's ID and NAME into RetParams and closes the window, and does
        /// nothing on an empty grid or an invalidated window. Either field missing throws
        /// DataReadError, which is shown and invalidates the window; RetParams.ID may already be
        /// overwritten when only NAME fails.
        /// </summary>
        private void Select()
        {
            FieldValue F;
            if (WinExtension.IsValid(this))
            {
                if (RegionSGrid.HasRows())
                {
                    try
                    {
                        F = RegionSGrid.GetCurrentFieldValue("ID");

                        if (F.Present)
                        {
                            RetParams.ID = (int)F.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        F = RegionSGrid.GetCurrentFieldValue("NAME");

                        if (F.Present)
                        {
                            RetParams.Name = (string)F.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        // Set only after both fields are read, so a failure partway never reports
                        // success.
                        RetParams.Cancelled = false;
                        Close();

                    }
                    catch (Exception Ex)
                    {
                        WinExtension.Invalidate(this);
                        ExceptionMessage.ShowError(Ex, Title);
                    }
                }
            }
        }

        /// <summary>
        /// Closes without touching RetParams, so Cancelled keeps the caller's value.
        /// </summary>
        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            RegionSGrid.Focus();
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
        /// Selects automatically only when Settings.AutoSelect is on and the current row already
        /// has the given ID; for example, TrySelect(7) closes the window only if the highlighted
        /// row's ID is 7. Unlike Select, errors here are shown without invalidating the window.
        /// </summary>
        public void TrySelect(int ID)
        {
            FieldValue F;

            if (Settings.AutoSelect && WinExtension.IsValid(this))
            {
                if (RegionSGrid.HasRows())
                {
                    try
                    {
                        F = RegionSGrid.GetCurrentFieldValue("ID");

                        if (F.Present)
                        {
                            if ((int)F.Value == ID)
                            {
                                Select();
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, Title);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the whole tree by clearing T, fetching every row of ONEX.S_REGIONTREE(0) sorted
        /// by NAME, and starting AddRow at each row whose PARENT is 0. It returns false after
        /// showing any failure, and the grid is reset and focused even then.
        /// </summary>
        public async Task<bool> GetHierarchyAsync()
        {
            DataTable TEMP;
            bool Ret = false;
            SqlConnection C = null;

            try
            {
                StartWait();
                // Clearing first keeps repeated openings from duplicating rows.
                T.Rows.Clear();

                string SQL = "SELECT * FROM ONEX.S_REGIONTREE(0) ORDER BY NAME;";

                C = await ConnectionString.GetConnectionAsync();

                // CommandTimeout 0 lets the query run without a time limit.
                TEMP = await AsyncSQL.GetTable(new SqlDataAdapter(new SqlCommand(SQL, C) { CommandTimeout = 0 }));

                // Rows whose parent chain never reaches 0 are never visited, so they are left out
                // of T.
                foreach (DataRow R in TEMP.Rows)
                {
                    if ((int)R["PARENT"] == 0)
                    {
                        AddRow(R, TEMP);
                    }
                }

                Ret = true;

            }
            catch (Exception Ex)
            {
                Ret = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // The connection is closed and the wait state ended whether the load succeeded or
                // failed.
                ConnectionString.CloseConnection(C);
                StopWait();
            }
            HRGrid.Reset();
            PushHFocus();
            return Ret;
        }

        /// <summary>
        /// Appends R to T, then recurses into each TEMP row whose PARENT equals R's ID. This gives
        /// depth-first order in which each region is followed by its subtree, and siblings keep
        /// TEMP's NAME order.
        /// </summary>
        private void AddRow(DataRow R, DataTable TEMP)
        {
            DataRow NewRow = T.NewRow();

            NewRow["ID"] = R["ID"];
            // LEVEL 1 gets no padding and LEVEL 3 gets (3 - 1) * 4 = 8 spaces, so names indent by
            // depth.
            NewRow["NAME"] = ((int)R["LEVEL"] > 1 ? new string(' ', ((int)R["LEVEL"] - 1) * 4) : "") + (string)R["NAME"];
            T.Rows.Add(NewRow);

            foreach (DataRow C in TEMP.Rows)
            {
                if ((int)C["PARENT"] == (int)R["ID"])
                {
                    AddRow(C, TEMP);
                }
            }
        }

        /// <summary>
        /// Must run before StartHGrid and GetHierarchyAsync, which both use T.
        /// </summary>
        private void BuildTable()
        {
            T = new DataTable();
            DataColumn C;


            C = new DataColumn("ID", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("NAME", typeof(string));
            T.Columns.Add(C);
        }

        public void StartHGrid()
        {
            DGridColumn C;


            C = new DGridColumn(DGridColumnType.TextBox, HRGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.Width = 400;
            HRGrid.Columns.Add(C);



            C = new DGridColumn(DGridColumnType.TextBox, HRGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            HRGrid.Columns.Add(C);

            // HRGrid browses the in-memory T rather than querying the database itself.
            HRGrid.BrowseData = new BrowseTable(HRGrid, T);

            HRGrid.ProcessKey = ProcessHKey;


            HRGrid.Start();
        }

        public void PushHFocus()
        {
            HRGrid.Focus();
        }

        /// <summary>
        /// Disables the flat grid's panel and shows the overlay before loading. The load's result
        /// is ignored, and only ReturnToMain re-enables the panel.
        /// </summary>
        private async void Show_Hierarchy(object sender, MouseButtonEventArgs e)
        {
            GridPanel.IsEnabled = false;
            HBorder.Visibility = Visibility.Visible;
            await GetHierarchyAsync();
        }

        public bool ProcessHKey(DGrid Grid, Key Key)
        {
            bool Ret = false;

            switch (Key)
            {
                case Key.Enter:
                    HSelect();
                    Ret = true;
                    break;
                case Key.Escape:
                    ReturnToMain();
                    Ret = true;
                    break;
            }
            return Ret;
        }
        /// <summary>
        /// Moves the flat grid to the highlighted tree row's ID and reuses Select, so the returned
        /// name comes from RegionSGrid, not from the indented tree text. Focus goes back to the
        /// tree only when there is no row to take.
        /// </summary>
        private void HSelect()
        {
            bool Passed = false;
            if (HRGrid.HasRows())
            {
                DataRow R = HRGrid.BrowseData.GetRow(HRGrid.CurrentRow);

                if (R != null)
                {
                    RegionSGrid.RepositionNew(((int)R["ID"]).ToString());
                    Select();
                    Passed = true;
                }
            }

            if (!Passed)
            {
                PushHFocus();
            }

        }
        private void HCancel_Click(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }
        /// <summary>
        /// Reverses Show_Hierarchy by re-enabling the panel, hiding the overlay and returning focus
        /// to the flat grid.
        /// </summary>
        private void ReturnToMain()
        {
            GridPanel.IsEnabled = true;
            HBorder.Visibility = Visibility.Hidden;
            PushFocus();

        }

        private void HSelect_Click(object sender, RoutedEventArgs e)
        {
            HSelect();
        }
    }
}

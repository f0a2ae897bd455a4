/*
 * Lets the user pick one region and hands its ID and name back to the caller through RetParams,
 * either from a flat sorted list or from an indented tree view. On load, the flat grid reads
 * region rows through SQLBrowse, and the tree grid is bound to the in-memory table T, which stays
 * empty until the hierarchy panel is opened. Choosing a row in the tree moves the flat grid to the
 * same ID and then runs the normal selection. A successful selection closes the window, so the
 * caller reads RetParams once ShowDialog returns.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno.SalesTeam
{
    public partial class RegionSelection : Window
    {
        /// <summary>
        /// Supplied by the caller before the window loads. An ID above zero positions the list on
        /// that region at start. A successful Select overwrites ID and Name and sets Cancelled to
        /// false, while closing any other way leaves Cancelled as the caller set it.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public RegionSelection()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// BuildTable must run before StartHGrid, because StartHGrid wraps T in a BrowseTable and T
        /// is null until BuildTable creates it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                BuildTable();
                StartGrid();
                StartHGrid();
                if (RetParams.ID > 0) RegionSGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            // Runs whether or not setup threw, so the window always opens on the flat list with
            // the tree panel hidden.
            HBorder.Visibility = Visibility.Hidden;
            this.PushFocus();
        }

        /// <summary>
        /// Disables the whole window so no key or click reaches the grids while a query runs;
        /// StopWait must follow, as GetHierarchyAsync does in its finally block.
        /// </summary>
        public void StartWait()
        {
            this.Message.Visibility = Visibility.Visible;
            this.Wait.StartWait();
            this.IsEnabled = false;
        }

        public void StopWait()
        {
            this.Wait.StopWait();
            this.Message.Visibility = Visibility.Hidden;
            this.IsEnabled = true;
        }

        public void StartGrid()
        {
            // The visible name column is the sort column, and the hidden ID column is the primary
            // key that Select and TrySelect read back.
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, this.RegionSGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 300;
            RegionSGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.RegionSGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RegionSGrid.Columns.Add(Column);

            RegionSGrid.ProcessKey = ProcessKey;

            RegionSGrid.BrowseData = new Dorleno.SQLBrowse(RegionSGrid, ConnectionString.Database, "ONEX.S_REGION");
            RegionSGrid.Start();
        }

        /// <summary>
        /// Handles only Enter (select) and Escape (close) and returns true for them; every other
        /// key returns false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Done = false;

            switch (Key)
            {
                case Key.Enter:
                    this.Select();
                    Done = true;
                    break;

                case Key.Escape:
                    this.Cancel();
                    Done = true;
                    break;
            }

            return Done;
        }

        /// <summary>
        /// Both fields must be present on the current row, otherwise DataReadError is raised and
        /// shown and the window stays open. Cancelled is cleared only after both values have been
        /// copied.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() && this.RegionSGrid.HasRows())
            {
                try
                {
                    FieldValue V = this.RegionSGrid.GetCurrentFieldValue("ID");
                    if (V.Present) RetParams.ID = (int)V.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    V = this.RegionSGrid.GetCurrentFieldValue("NAME");
                    if (V.Present) RetParams.Name = (string)V.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    RetParams.Cancelled = false;

                    this.Close();
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
        }

        /// <summary>
        /// Closes without touching RetParams, so the caller sees the Cancelled value it set.
        /// </summary>
        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            RegionSGrid.Focus();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Cancel();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            this.Select();
            this.PushFocus();
        }

        /// <summary>
        /// Selects only when auto-select is on and the current row's ID equals the given ID. For
        /// example, TrySelect(7) while the grid sits on ID 7 closes the window with region 7.
        /// </summary>
        public void TrySelect(int ID)
        {
            if (Settings.AutoSelect && this.IsValid() && this.RegionSGrid.HasRows())
            {
                try
                {
                    FieldValue V = this.RegionSGrid.GetCurrentFieldValue("ID");
                    if (V.Present && (int)V.Value == ID) Select();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
        }

        /// <summary>
        /// Rebuilds T from scratch each time the panel is opened. Only root rows (PARENT 0) start
        /// the walk, and AddRow then places each child directly under its parent.
        /// </summary>
        public async Task<bool> GetHierarchyAsync()
        {
            bool Res = false;
            SqlConnection CN = null;

            try
            {
                this.StartWait();
                this.T.Rows.Clear();

                string SQL = "SELECT * FROM ONEX.S_REGIONTREE(0) ORDER BY NAME;";
                CN = await ConnectionString.GetConnectionAsync();

                // The query is ordered by NAME, and AddRow scans TEMP in that same order, so
                // siblings appear alphabetically under their parent.
                DataTable TEMP = await AsyncSQL.GetTable(new SqlDataAdapter(new SqlCommand(SQL, CN) { CommandTimeout = 0 }));
                foreach (DataRow R in TEMP.Rows)
                {
                    if ((int)R["PARENT"] == 0) AddRow(R, TEMP);
                }

                Res = true;
            }
            catch (Exception Ex)
            {
                Res = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(CN);
                this.StopWait();
            }

            // Runs after the finally block, so the tree grid is refreshed even after a failed load
            // and shows whatever rows were added before the error.
            HRGrid.Reset();
            this.PushHFocus();

            return Res;
        }

        /// <summary>
        /// Depth-first copy of one row and, recursively, all its descendants into T. Each call
        /// scans every row of TEMP to find children.
        /// </summary>
        private void AddRow(DataRow R, DataTable TEMP)
        {
            DataRow NEW = T.NewRow();
            NEW["ID"] = R["ID"];
            // The name is indented four spaces per level below the first. A LEVEL 3 row named
            // North becomes eight spaces followed by North, and LEVEL 1 gets no indent.
            NEW["NAME"] = ((int)R["LEVEL"] > 1 ? new string(' ', ((int)R["LEVEL"] - 1) * 4) : "") + (string)R["NAME"];
            T.Rows.Add(NEW);

            foreach (DataRow CR in TEMP.Rows)
            {
                if ((int)CR["PARENT"] == (int)R["ID"]) AddRow(CR, TEMP);
            }
        }

        /// <summary>
        /// Backing table for the tree grid, holding ID and the indented NAME; filled only by
        /// GetHierarchyAsync.
        /// </summary>
        private DataTable T;

        private void BuildTable()
        {
            T = new DataTable();
            
            DataColumn Col = new DataColumn("ID", typeof(int));
            T.Columns.Add(Col);

            Col = new DataColumn("NAME", typeof(string));
            T.Columns.Add(Col);
        }

        public void StartHGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, this.HRGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.Width = 400;
            HRGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.HRGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            HRGrid.Columns.Add(Column);

            HRGrid.BrowseData = new Dorleno.BrowseTable(HRGrid, T);
            HRGrid.ProcessKey = ProcessHKey;
            HRGrid.Start();
        }

        public void PushHFocus()
        {
            HRGrid.Focus();
        }

        /// <summary>
        /// Disables the main grid panel while the tree overlay is shown; ReturnToMain undoes both
        /// changes.
        /// </summary>
        private async void Show_Hierarchy(object sender, MouseButtonEventArgs e)
        {
            this.GridPanel.IsEnabled = false;
            HBorder.Visibility = Visibility.Visible;
            await GetHierarchyAsync();
        }

        public bool ProcessHKey(DGrid Grid, Key Key)
        {
            bool Done = false;

            switch (Key)
            {
                case Key.Enter:
                    HSelect();
                    Done = true;
                    break;

                case Key.Escape:
                    this.ReturnToMain();
                    Done = true;
                    break;
            }

            return Done;
        }

        /// <summary>
        /// Moves the flat grid to the tree row's ID and reuses Select, so both paths fill RetParams
        /// the same way. Focus returns to the tree only when there was no row to use.
        /// </summary>
        private void HSelect()
        {
            bool Done = false;

            if(HRGrid.HasRows())
            {
                DataRow R = HRGrid.BrowseData.GetRow(HRGrid.CurrentRow);
                if (R != null)
                {
                    // The tree row's ID is passed as text because RepositionNew takes a string.
                    RegionSGrid.RepositionNew(((int)R["ID"]).ToString());
                    this.Select();

                    Done = true;
                }
            }

            if (!Done) this.PushHFocus();
        }

        private void HCancel_Click(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        /// <summary>
        /// Re-enables the panel disabled by Show_Hierarchy and hides the overlay.
        /// </summary>
        private void ReturnToMain()
        {
            this.GridPanel.IsEnabled = true;
            HBorder.Visibility = Visibility.Hidden;
            this.PushFocus();
        }

        private void HSelect_Click(object sender, RoutedEventArgs e)
        {
            HSelect();
        }
    }
}

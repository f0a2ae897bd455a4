/*
 * A modal picker for a goods group. The main grid browses groups from the database, and Select
 * copies the current row's ID, NAME and HSN into RetParams, then closes the window. A hierarchy
 * overlay (HBorder) shows a tree held in the in-memory table T. Choosing a node there moves the
 * main grid onto that ID and selects it. Enter and Escape in each grid map to select and back-out
 * actions. RetParams must exist before the window loads, because Window_Loaded reads RetParams.ID
 * and Select writes its fields.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class GoodsGroupSelection : Window
    {
        /// <summary>
        /// Shared with the caller: ID in (ID &gt; 0) picks the row to highlight on load, and ID,
        /// Name, HSN and Cancelled come out after a successful Select.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        /// <summary>
        /// Backing rows for HCGrid; BrowseTable holds this instance, so GetHierarchyAsync refills
        /// it in place rather than replacing it.
        /// </summary>
        private DataTable T;

        public GoodsGroupSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // BuildTable must run before StartHGrid, since StartHGrid binds HCGrid to T.
                BuildTable();
                StartGrid();
                StartHGrid();

                if (RetParams.ID > 0)
                {
                    GoodsGroupGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception error)
            {
                // Invalidate matters because Select and TrySelect check IsValid, so a window that
                // failed to start cannot hand back values.
                this.Invalidate();
                ExceptionMessage.ShowError(error, this.Title);
            }

            // The overlay stays hidden until Show_Hierarchy reveals it.
            HBorder.Visibility = Visibility.Hidden;

            PushFocus();
        }

        /// <summary>
        /// Disables the whole window while the message is shown; GetHierarchyAsync pairs this with
        /// StopWait in its finally block.
        /// </summary>
        public void StartWait()
        {
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            this.IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            this.IsEnabled = true;
        }

        public void StartGrid()
        {
            DGridColumn C;

            C = new DGridColumn(DGridColumnType.TextBox, GoodsGroupGrid);

            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.IsSortColumn = true;
            C.Width = 300;

            GoodsGroupGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GoodsGroupGrid);

            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            // Hidden key column; Select, TrySelect and HSelect read it back to check which group
            // is current.
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            GoodsGroupGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, GoodsGroupGrid);

            C.DataType = DGridDataType.Integer;
            C.Header = "HSN";
            C.Footer = "";
            C.FieldName = "HSN";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            GoodsGroupGrid.Columns.Add(C);

            // Enter and Escape return true as handled; any other key returns false.
            GoodsGroupGrid.ProcessKey = ProcessKey;
            GoodsGroupGrid.BrowseData = new SQLBrowse(GoodsGroupGrid, ConnectionString.Database, "ONEX.GOODSGROUP", null, null);
            GoodsGroupGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool B = false;

            switch (Key)
            {
                case Key.Enter:
                    {
                        Select();
                        B = true;
                        break;
                    }

                case Key.Escape:
                    {
                        Cancel();
                        B = true;
                        break;
                    }
            }

            return B;
        }

        private void Select()
        {
            // Nothing happens on an invalidated window or an empty grid, so Enter on no rows
            // leaves the window open.
            if (this.IsValid() && GoodsGroupGrid.HasRows())
            {
                try
                {
                    FieldValue FV;

                    // ID, NAME and HSN are read in turn, and a missing field throws DataReadError.
                    // RetParams can then be partly filled: ID is written before a NAME failure
                    // stops the rest.
                    FV = GoodsGroupGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                        RetParams.ID = (int)FV.Value;
                    else
                        throw (new DorlenoException(ErrorStrings.DataReadError));

                    FV = GoodsGroupGrid.GetCurrentFieldValue("NAME");
                    if (FV.Present)
                        RetParams.Name = (string)FV.Value;
                    else
                        throw (new DorlenoException(ErrorStrings.DataReadError));

                    FV = GoodsGroupGrid.GetCurrentFieldValue("HSN");
                    if (FV.Present)
                        RetParams.HSN = (int)FV.Value;
                    else
                        throw (new DorlenoException(ErrorStrings.DataReadError));

                    // Only this line sets Cancelled; Cancel leaves it as the caller set it.
                    RetParams.Cancelled = false;

                    this.Close();
                }
                catch (Exception error)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(error, this.Title);
                }
            }
        }

        private void Cancel()
        {
            // Closes without touching RetParams.
            this.Close();
        }

        public void PushFocus()
        {
            GoodsGroupGrid.Focus();
        }

        private void Close_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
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
            // Focus returns to the grid because a failed or refused Select leaves the window open.
            PushFocus();
        }

        private void New_GSG_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The group editor opens modally, owned by this window, and shares the AutoSelect
                // setting.
                GoodsGroups N = new GoodsGroups();

                N.AutoSelect = Settings.AutoSelect;
                N.Owner = this;
                N.ShowDialog();

                // A positive LastID moves the grid to that group and may pick it at once;
                // otherwise the grid is refreshed so edits show.
                if (N.LastID > 0)
                {
                    GoodsGroupGrid.RepositionNew(N.LastID.ToString());
                    TrySelect(N.LastID);
                }
                else
                    GoodsGroupGrid.RepositionRefresh();
            }

            catch (Exception error)
            {
                // Errors here do not invalidate the window, so the picker stays usable.
                ExceptionMessage.ShowError(error, "Error");
            }

            PushFocus();
        }
        public void TrySelect(int ID)
        {
            // Selects only when AutoSelect is on and repositioning really landed on ID. If the
            // group is not in the grid, the current row differs and nothing is picked.
            if (Settings.AutoSelect && this.IsValid() && GoodsGroupGrid.HasRows())
            {
                try
                {
                    FieldValue FV;

                    FV = GoodsGroupGrid.GetCurrentFieldValue("ID");
                    if (FV.Present && (int)FV.Value == ID)
                        Select();
                }

                catch (Exception error)
                {
                    ExceptionMessage.ShowError(error, this.Title);
                }
            }
        }

        public async Task<bool> GetHierarchyAsync()
        {
            bool B = false;

            SqlConnection C = null;

            try
            {
                StartWait();

                // Old rows are cleared first, so a failed load leaves the overlay empty rather
                // than stale.
                T.Rows.Clear();

                // ORDINAL ordering keeps the tree's parent-before-child sequence, which the
                // indenting below relies on.
                string S = "SELECT ID, NAME, LEVEL FROM ONEX.GTREE() WHERE TYPE = 'C' ORDER BY ORDINAL;";

                C = await ConnectionString.GetConnectionAsync();
                // A CommandTimeout of 0 lets the query run with no time limit; the result is
                // copied into T, not assigned, so HCGrid keeps its binding.
                Utility.CopyTable(await new SqlDataAdapter(new SqlCommand(S, C) { CommandTimeout = 0 }).GetTable(), T);

                foreach (DataRow R in T.Rows)
                    R["NAME"] = (int)R["LEVEL"] > 1 ? new string(' ', ((int)R["LEVEL"] - 1) * 4) + (string)R["NAME"] : (string)R["NAME"];

                B = true;
            }

            catch (Exception error)
            {
                B = false;
                ExceptionMessage.ShowError(error, this.Title);
            }

            finally
            {
                ConnectionString.CloseConnection(C);
                // StopWait runs here so the window is re-enabled on both success and error.
                StopWait();
            }

            // Runs after success or failure, so the overlay grid redraws from whatever T now
            // holds.
            HCGrid.Reset();
            PushHFocus();

            return B;
        }

        private void BuildTable()
        {
            // Column order matters: HSelect reads the ID as column 0.
            T = new DataTable();

            DataColumn C;

            C = new DataColumn("ID", typeof(Int32));
            T.Columns.Add(C);

            C = new DataColumn("NAME", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("LEVEL", typeof(Int32));
            T.Columns.Add(C);
        }

        public void StartHGrid()
        {
            DGridColumn C;

            C = new DGridColumn(DGridColumnType.TextBox, HCGrid);

            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.Width = 400;

            HCGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, HCGrid);

            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            HCGrid.Columns.Add(C);

            // The overlay browses T in memory rather than querying through SQLBrowse like the main
            // grid.
            HCGrid.BrowseData = new BrowseTable(HCGrid, T);
            HCGrid.ProcessKey = ProcessHKey;

            HCGrid.Start();
        }
        public void PushHFocus()
        {
            HCGrid.Focus();
        }

        private async void Show_Hierarchy(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The main panel is disabled while the overlay is up; ReturnToMain undoes both steps.
            GridPanel.IsEnabled = false;
            HBorder.Visibility = Visibility.Visible;

            // The bool result is ignored because GetHierarchyAsync already reports its own errors.
            await GetHierarchyAsync();
        }

        public bool ProcessHKey(DGrid Grid, Key Key)
        {
            bool B = false;

            switch (Key)
            {
                case Key.Enter:
                    {
                        HSelect();
                        B = true;
                        break;
                    }

                case Key.Escape:
                    {
                        ReturnToMain();
                        B = true;
                        break;
                    }
            }

            return B;
        }

        private void HSelect()
        {
            bool B = false;

            if (HCGrid.HasRows())
            {
                // Reads the row from T under HCGrid's cursor; R[0] is the ID column that
                // BuildTable added first.
                DataRow R = HCGrid.BrowseData.GetRow(HCGrid.CurrentRow);

                if (R != null)
                {
                    int ID = (int)R[0];

                    // Main-grid lookup uses the ID as text, the same form RepositionNew takes
                    // elsewhere.
                    GoodsGroupGrid.RepositionNew(ID.ToString());

                    if (GoodsGroupGrid.HasRows())
                    {
                        FieldValue FV = GoodsGroupGrid.GetCurrentFieldValue("ID");

                        // Only pick when repositioning landed on the chosen group.
                        if (FV.Present && (int)FV.Value == ID)
                        {
                            Select();

                            B = true;
                        }
                    }
                }
            }

            // When the group is missing from the main grid or Select fails, focus stays on the
            // overlay for another try.
            if (!B)
                PushHFocus();
        }

        private void HCancel_Click(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        private void ReturnToMain()
        {
            // Re-enables the main panel and hides the overlay, leaving T's rows for the next
            // Show_Hierarchy, which reloads them anyway.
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

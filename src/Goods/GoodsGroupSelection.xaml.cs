/*
 * Lets the user pick one goods group and hands back its ID, NAME and HSN through RetParams, which
 * the caller must set before the window loads because Window_Loaded reads RetParams.ID. Loading
 * builds the shared table T, starts the main grid over PELRINEX.GOODSGROUP and the hierarchy grid
 * over T, then moves to any preset id. Enter or Select copies the current row into RetParams and
 * closes, while Escape or Cancel only closes. The hierarchy overlay refills T from
 * PELRINEX.GTREE(), indents names by level, and a choice there repositions the main grid and reuses
 * Select. New opens GoodsGroups and can auto-select the group it reports.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows.Media.Animation;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for GoodsGroupSelection.xaml
    /// </summary>
    public partial class GoodsGroupSelection : Window
    {
        /// <summary>
        /// Written only by Select; Cancelled is set to false only after all three fields were read,
        /// so any other way of closing leaves it as the caller set it.
        /// </summary>
        public ReturnValue RetParams { get; set; }
        /// <summary>
        /// One instance shared by BuildTable, GetHierarchyAsync and the BrowseTable of HCGrid, so
        /// it is refilled in place rather than replaced.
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
                // BuildTable must run before StartHGrid, which hands T to the hierarchy grid's
                // BrowseTable.
                BuildTable();

                StartGrid();

                StartHGrid();

                // An id of zero or less means no preselection; otherwise the main grid is moved to
                // that key, passed as text.
                if (RetParams.ID > 0)
                {
                    GoodsGroupGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Ex)
            {
                this.Invalidate();

                // A load failure is reported but the window stays open.
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            // Runs even after a failure, so the main grid, not the overlay, receives focus.
            HBorder.Visibility = Visibility.Hidden;

            this.PushFocus();
        }

        /// <summary>
        /// Disables the whole window until StopWait; GetHierarchyAsync calls StopWait in its
        /// finally block so the window is re-enabled on success or failure.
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
            DGridColumn Col;

            // NAME is the visible, sortable column; ID is the hidden primary key; HSN is hidden
            // but still read by Select.
            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGroupGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.IsSortColumn = true;
            Col.Width = 300;
            GoodsGroupGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGroupGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGroupGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGroupGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "HSN";
            Col.Footer = "";
            Col.FieldName = "HSN";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGroupGrid.Columns.Add(Col);

            GoodsGroupGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            GoodsGroupGrid.BrowseData = new SQLBrowse(GoodsGroupGrid, ConnectionString.Database, "PELRINEX.GOODSGROUP", null, null);
            GoodsGroupGrid.Start();
        }

        /// <summary>
        /// Only Enter and Escape are claimed; any other key returns false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool handled = false;

            switch (Key)
            {
                case Key.Enter: Select(); handled = true; break;
                case Key.Escape: Cancel(); handled = true; break;
            }

            return handled;
        }

        void Select()
        {
            // Does nothing when the grid is empty or IsValid returns false.
            if (this.IsValid() && GoodsGroupGrid.HasRows())
            {
                try
                {
                    FieldValue FV;

                    // Each field must be present in the current row; a missing one throws
                    // DataReadError, which the catch below reports while the window stays open.
                    FV = GoodsGroupGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                    {
                        RetParams.ID = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = GoodsGroupGrid.GetCurrentFieldValue("NAME");
                    if (FV.Present)
                    {
                        RetParams.Name = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = GoodsGroupGrid.GetCurrentFieldValue("HSN");
                    if (FV.Present)
                    {
                        RetParams.HSN = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }


                    RetParams.Cancelled = false;
                    // Closing here also means a selection made from the overlay through HSelect
                    // ends the dialog.
                    this.Close();
                }
                catch (Exception Ex)
                {
                    this.Invalidate();

                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
        }

        void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            GoodsGroupGrid.Focus();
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

            // Only matters when Select did not close the window, for example on an empty grid or a
            // read error.
            PushFocus();
        }

        private void New_GSG_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This local T shadows the DataTable field of the same name.
                GoodsGroups T = new GoodsGroups();

                T.AutoSelect = Settings.AutoSelect;

                T.Owner = this;

                T.ShowDialog();

                // A positive LastID is taken as the id of a group to jump to; otherwise the grid
                // is refreshed in place so edits made in the child dialog show up.
                if (T.LastID > 0)
                {
                    GoodsGroupGrid.RepositionNew(T.LastID.ToString());

                    TrySelect(T.LastID);
                }
                else
                {
                    GoodsGroupGrid.RepositionRefresh();
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }

            PushFocus();
        }

        public void TrySelect(int ID)
        {
            // Selects only when AutoSelect is on and the grid actually landed on that id; for
            // example with LastID 42, Select runs only if the current row's ID is 42.
            if (Settings.AutoSelect && this.IsValid() && GoodsGroupGrid.HasRows())
            {
                try
                {
                    FieldValue FV1;

                    FV1 = GoodsGroupGrid.GetCurrentFieldValue("ID");
                    if (FV1.Present && (int)FV1.Value == ID)
                    {
                        Select();
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
        }

        /// <summary>
        /// Returns false on any error; the grid reset and focus below happen in both cases.
        /// </summary>
        public async Task<bool> GetHierarchyAsync()
        {
            bool success = false;

            SqlConnection Connection = null;

            try
            {
                this.StartWait();

                // Clearing first keeps repeated openings of the overlay from stacking duplicate
                // rows.
                T.Rows.Clear();

                string sSQL = "SELECT ID, NAME, LEVEL FROM PELRINEX.GTREE() WHERE TYPE = 'C' ORDER BY ORDINAL;";

                Connection = await ConnectionString.GetConnectionAsync();

                // A CommandTimeout of 0 makes SqlClient wait for the query without a time limit.
                SqlDataAdapter DataAdapter = new SqlDataAdapter(new SqlCommand(sSQL, Connection) { CommandTimeout = 0 });

                // Results are copied into the existing T because HCGrid's BrowseTable holds that
                // instance.
                Utility.CopyTable(await AsyncSQL.GetTable(DataAdapter), T);

                foreach (DataRow Row in T.Rows)
                {
                    // Four spaces per level beyond the first: LEVEL 1 gets no indent, LEVEL 3 gets
                    // 8 spaces. Only the NAME in T changes, not the database.
                    Row["NAME"] = ((int)Row["LEVEL"] > 1 ? new string(' ', ((int)Row["LEVEL"] - 1) * 4) : "") + (string)Row["NAME"];
                }

                success = true;
            }
            catch (Exception Ex)
            {
                success = false;

                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                // Runs even when the connection was never opened, in which case Connection is
                // still null.
                ConnectionString.CloseConnection(Connection);

                this.StopWait();
            }

            HCGrid.Reset();

            this.PushHFocus();

            return success;
        }

        /// <summary>
        /// Column names and types must match the GTREE query, since the indent loop casts LEVEL and
        /// the selection code casts ID to int.
        /// </summary>
        private void BuildTable()
        {
            T = new DataTable();

            DataColumn Col;

            Col = new DataColumn("ID", typeof(System.Int32));
            T.Columns.Add(Col);

            Col = new DataColumn("NAME", typeof(System.String));
            T.Columns.Add(Col);

            Col = new DataColumn("LEVEL", typeof(System.Int32));
            T.Columns.Add(Col);
        }

        public void StartHGrid()
        {
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, HCGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.Width = 400;
            HCGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, HCGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            HCGrid.Columns.Add(Col);

            HCGrid.BrowseData = new BrowseTable(HCGrid, T);
            HCGrid.ProcessKey = new DGridProcessKey(ProcessHKey);
            HCGrid.Start();
        }

        public void PushHFocus()
        {
            HCGrid.Focus();
        }

        private async void Show_Hierarchy(object sender, MouseButtonEventArgs e)
        {
            // The main panel stays disabled while the overlay is shown; ReturnToMain undoes both
            // steps.
            GridPanel.IsEnabled = false;

            HBorder.Visibility = Visibility.Visible;

            await GetHierarchyAsync();
        }

        public bool ProcessHKey(DGrid Grid, Key Key)
        {
            bool handled = false;

            switch (Key)
            {
                case Key.Enter: HSelect(); handled = true; break;
                case Key.Escape: ReturnToMain(); handled = true; break;
            }

            return handled;
        }

        /// <summary>
        /// Values are not taken from T: the main grid is repositioned to the chosen ID and Select
        /// reads that row, so the returned NAME has no indentation.
        /// </summary>
        void HSelect()
        {
            bool handled = false;

            if (HCGrid.HasRows())
            {
                DataRow Row = HCGrid.BrowseData.GetRow(HCGrid.CurrentRow);

                if (Row != null)
                {
                    // If Select fails, handled is still true and focus stays where the error
                    // message left it.
                    GoodsGroupGrid.RepositionNew(((int)Row["ID"]).ToString());

                    Select();

                    handled = true;
                }
            }

            // Focus returns to the overlay only when no row could be read from it.
            if (!handled)
            {
                this.PushHFocus();
            }
        }

        private void HCancel_Click(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        /// <summary>
        /// Reverses what Show_Hierarchy set up; it is also reached through Escape in ProcessHKey.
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

/*
 * Shows the goods catalogue in a browse grid and, for the highlighted item, opens a panel with two
 * more grids over one table: one for text descriptions and one for image captions with URLs.
 * Window_Loaded builds all three grids, hides every overlay and disables the editing buttons for
 * non-administrators. Category, subgroup, free filter and sort choices rebuild the main grid's
 * conditions and reset it. DM_Click stores the chosen item's ID and name, which every later action
 * reads, and all saves and deletes call ONEX.GDMCRUD. Each overlay disables the layer beneath it
 * until it is closed.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for GoodsDM.xaml
    /// </summary>
    public partial class GoodsDM : Window
    {
        private int Goods = 0;
        /// <summary>
        /// ID of the description or image row being worked on, where 0 means a new row. New_D_Click
        /// and Add_M_Click reset it to 0, and Edit_D_Click and View_D_Click load it from the grid.
        /// After a successful save, Id == 0 selects RepositionNew and any other value selects
        /// RepositionRefresh. Descriptions and images share this one field.
        /// </summary>
        private int Id = 0;
        /// <summary>
        /// Name of the opened item, repeated in the caption of every overlay.
        /// </summary>
        private string GoodsName = "";
        private string DMode = "N";
        /// <summary>
        /// Stays false until Window_Loaded has finished setting up, so SetFilter and Sort_Changed
        /// ignore events raised during setup, such as the SortOrder change made at the start of
        /// loading.
        /// </summary>
        private bool Started = false;
        public GoodsDM()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Builds the three grids, then puts the window in its resting state: only the main grid
        /// shows, and the editing buttons are off unless the user is an administrator. Setting
        /// SortOrder here raises Sort_Changed before the grid has columns; that handler does
        /// nothing yet because Started is still false. StartGrid chooses the initial sort column
        /// from the same Settings.GoodsSort value.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // GoodsSort N maps to index 0, the Name entry. Any other value maps to index 1, the
            // Code entry.
            SortOrder.SelectedIndex = Settings.GoodsSort == "N" ? 0 : 1;
            try
            {
                this.StartGrid();
                StartDGrid();
                StartMGrid();
            }
            catch (Exception ex)
            {
                // If one grid setup throws, the remaining setups are skipped and the error is
                // shown. Loading still continues, so the overlays are hidden and Started is still
                // set.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // All overlays start hidden. The handlers below show one at a time and disable the
            // layer beneath it.
            Filter.Visibility = Visibility.Hidden;
            DMBorder.Visibility = Visibility.Hidden;
            NEDBorder.Visibility = Visibility.Hidden;
            NEDMBorder.Visibility = Visibility.Hidden;
            ImageBorder.Visibility = Visibility.Hidden;
            // Only the buttons that change data are disabled, so View and Show stay usable for
            // every user.
            if (!Settings.Global.IsAdministrator)
            {
                DNew.IsEnabled = false;
                DEdit.IsEnabled = false;
                DDelete.IsEnabled = false;
                IAdd.IsEnabled = false;
                IDelete.IsEnabled = false;
            }
            this.PushFocus();
            // Set last, after every setup step, so the filter and sort handlers act only once
            // loading has finished.
            this.Started = true;
        }
        /// <summary>
        /// Defines the main catalogue grid over ONEX.GOODS, one column at a time. A column with a
        /// Function is filled from the given SQL expression instead of a plain field. For example,
        /// ICON turns TYPE G into Goods, S into Service and anything else into None. The
        /// ONEX.GET... functions receive stored IDs such as HSN, MAINTAX, GOODSGROUP and ID.
        /// </summary>
        public void StartGrid()
        {


            DGridColumn dGridColumn = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            dGridColumn.DataType = DGridDataType.String;
            dGridColumn.Header = "Name";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "NAME";
            // NAME is marked as the sort column when GoodsSort is N, and CODE when it is C. If
            // GoodsSort holds any other value, neither column is marked here.
            if (Settings.GoodsSort == "N")
            {
                dGridColumn.IsSortColumn = true;
            }
            dGridColumn.FillGrid = true;
            DMGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            dGridColumn.DataType = DGridDataType.String;
            dGridColumn.Header = "Code";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "CODE";
            if (Settings.GoodsSort == "C")
            {
                dGridColumn.IsSortColumn = true;
            }
            DMGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.IconBox, DMGrid);
            dGridColumn.Header = "T";
            dGridColumn.Footer = "";
            dGridColumn.ToolTip = "Goods or Service";
            dGridColumn.FieldName = "ICON";
            dGridColumn.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            DMGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.CheckBox, DMGrid);
            dGridColumn.Header = "B";
            dGridColumn.ToolTip = "Use Batches";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "BATCH";
            // Maps the stored flag to the check box. Only Y gives true, so N, an empty string,
            // null or any other value shows as unchecked.
            dGridColumn.GetBool = (b) => { return (b == "Y" ? true : false); };
            dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            DMGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.CheckBox, DMGrid);
            dGridColumn.Header = "S";
            dGridColumn.ToolTip = "Serial Numbered";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "ITEM";
            dGridColumn.GetBool = (b) => { return (b == "Y" ? true : false); };
            dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            DMGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            dGridColumn.DataType = DGridDataType.String;
            dGridColumn.Header = "HSN";
            dGridColumn.ToolTip = "HSN or SAC";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "HSNNAME";
            dGridColumn.Function = "ONEX.GETHSN(HSN) AS HSNNAME";
            DMGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            dGridColumn.DataType = DGridDataType.String;
            // The header text is taken from Settings.Global.TaxSystem, so the column title follows
            // the configured tax system.
            dGridColumn.Header = Settings.Global.TaxSystem;
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "TNAME";
            dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            dGridColumn.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
            DMGrid.Columns.Add(dGridColumn);


            dGridColumn = new DGridColumn(DGridColumnType.CheckBox, DMGrid);
            dGridColumn.Header = "I";
            dGridColumn.ToolTip = "Included in\nInventory Value";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "INVENTORY";
            dGridColumn.GetBool = (b) => { return (b == "Y" ? true : false); };
            dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            DMGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            dGridColumn.DataType = DGridDataType.String;
            dGridColumn.Header = "Category";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "GNAME";
            dGridColumn.Function = "ONEX.GETGOODSGROUP (GOODSGROUP)";
            DMGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            dGridColumn.DataType = DGridDataType.String;
            dGridColumn.Header = "Company";
            dGridColumn.ToolTip = "Manufacturer";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "MNAME";
            dGridColumn.Function = "ONEX.GETGOODSSHORTCOMPANY (ID) AS MNAME";
            DMGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            dGridColumn.DataType = DGridDataType.Integer;
            dGridColumn.Header = "ID";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "ID";
            // Hidden from view but marked as the primary key. DM_Click reads the selected item's
            // ID from this column through GetCurrentFieldValue.
            dGridColumn.IsPrimaryKey = true;
            dGridColumn.Hidden = true;
            dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            DMGrid.Columns.Add(dGridColumn);

            // Every column is added before the browse source and the key handler are attached and
            // Start is called.
            DMGrid.BrowseData = new SQLBrowse(DMGrid, ConnectionString.Database, "ONEX.GOODS", null, null);
            DMGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            DMGrid.Start();

        }
        /// <summary>
        /// Key hook for the main grid. F2 flips SortOrder between its two entries, which raises
        /// Sort_Changed to re-sort, and returns true to report the key as handled. Every other key
        /// returns false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool r = false;
            _ = Grid.ActiveColumns[Grid.CurrentColumn];
            if (Key == Key.F2)
            {
                SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
                r = true;
            }
            return r;
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            this.SetFilter();
        }
        /// <summary>
        /// Rebuilds the category condition, stored under key GG, from Groups.ID and the SubGroup
        /// box, then resets the grid. With ID 7 and subgroups checked, the condition is (GOODSGROUP
        /// = 7 OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(7))); unchecked, it is
        /// GOODSGROUP = 7. An ID of 0 or less removes GG instead of adding a condition.
        /// </summary>
        public void SetFilter()
        {
            if (this.Started)
            {
                if (Groups.ID > 0)
                {
                    string Where = "GOODSGROUP = " + Groups.ID.ToString();
                    if (SubGroup.IsChecked ?? false)
                    {
                        Where = "(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                    }
                    DMGrid.AddWhere("GG", Where);
                }
                else
                {
                    DMGrid.RemoveWhere("GG", true);
                }
                DMGrid.Reset();
                this.PushFocus();
            }
        }
        private void Subgroup_Checked(object sender, RoutedEventArgs e)
        {
            this.SetFilter();
        }

        private void Subgroup_Unchecked(object sender, RoutedEventArgs e)
        {
            this.SetFilter();
        }

        private void Filter_Click(object sender, MouseButtonEventArgs e)
        {
            Filter.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Takes the condition built by the Filter control and stores it under key GF, apart from
        /// the category key GG. An empty or null result removes GF instead of adding an empty
        /// condition.
        /// </summary>
        private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
        {
            string Where = Filter.GetFilter();
            if (string.IsNullOrEmpty(Where))
            {
                DMGrid.RemoveWhere("GF", true);
            }
            else
            {
                DMGrid.AddWhere("GF", Where);
            }
            DMGrid.Reset();
            this.PushFocus();
        }
        /// <summary>
        /// Reacts to the combo box and to F2 from ProcessKey. Index 0 sorts by NAME and any other
        /// index sorts by CODE, then the grid is reset.
        /// </summary>
        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (this.Started)
            {
                if (SortOrder.SelectedIndex == 0)
                {
                    DMGrid.SetSortColumn("NAME");
                }
                else
                {
                    DMGrid.SetSortColumn("CODE");
                }
                DMGrid.Reset();
                this.PushFocus();
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Returns keyboard focus to the main grid after filter, sort and panel actions, so the
        /// user can keep working in it from the keyboard.
        /// </summary>
        public void PushFocus()
        {
            DMGrid.Focus();
        }
        /// <summary>
        /// Sets up the description grid over ONEX.GOODSDECIMG. It has a visible HEADER column
        /// sorted by default, the text in hidden DECIMG and the hidden key ID. StartMGrid builds
        /// the same fields over the same table; only the TYPE condition that SetDMFilter adds tells
        /// the two grids apart.
        /// </summary>
        public void StartDGrid()
        {
            DGridColumn dGridColumn = new DGridColumn(DGridColumnType.TextBox, DMDGrid);
            dGridColumn.DataType = DGridDataType.String;
            dGridColumn.Header = "Header";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "HEADER";
            dGridColumn.IsSortColumn = true;
            dGridColumn.FillGrid = true;
            DMDGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, DMDGrid);
            dGridColumn.DataType = DGridDataType.String;
            dGridColumn.Header = "D";
            dGridColumn.Footer = "";
            // Hidden from view. Edit_D_Click and View_D_Click still read the full description text
            // from it through GetCurrentFieldValue.
            dGridColumn.FieldName = "DECIMG";
            dGridColumn.Hidden = true;
            DMDGrid.Columns.Add(dGridColumn);


            dGridColumn = new DGridColumn(DGridColumnType.TextBox, DMDGrid);
            dGridColumn.DataType = DGridDataType.Integer;
            dGridColumn.Header = "ID";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "ID";
            dGridColumn.IsPrimaryKey = true;
            dGridColumn.Hidden = true;
            dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            DMDGrid.Columns.Add(dGridColumn);

            DMDGrid.BrowseData = new SQLBrowse(DMDGrid, ConnectionString.Database, "ONEX.GOODSDECIMG", null, null);
            DMDGrid.Start();
        }
        /// <summary>
        /// Same layout as the description grid, except that HEADER is captioned Caption. DECIMG
        /// here holds the image URL that Save_Image stores and Show_Image reads.
        /// </summary>
        public void StartMGrid()
        {
            DGridColumn dGridColumn = new DGridColumn(DGridColumnType.TextBox, DMIGrid);
            dGridColumn.DataType = DGridDataType.String;
            dGridColumn.Header = "Caption";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "HEADER";
            dGridColumn.IsSortColumn = true;
            dGridColumn.FillGrid = true;
            DMIGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, DMIGrid);
            dGridColumn.DataType = DGridDataType.String;
            dGridColumn.Header = "D";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "DECIMG";
            dGridColumn.Hidden = true;
            DMIGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, DMIGrid);
            dGridColumn.DataType = DGridDataType.Integer;
            dGridColumn.Header = "ID";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "ID";
            dGridColumn.IsPrimaryKey = true;
            dGridColumn.Hidden = true;
            dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            DMIGrid.Columns.Add(dGridColumn);

            DMIGrid.BrowseData = new SQLBrowse(DMIGrid, ConnectionString.Database, "ONEX.GOODSDECIMG", null, null);
            DMIGrid.Start();
        }
        /// <summary>
        /// Opens the description and image panel for the highlighted item. It first reads ID and
        /// NAME into Goods and GoodsName, so every later panel action works on this item. If either
        /// value is missing, a DorlenoException is shown and the panel stays closed. An empty grid
        /// does nothing.
        /// </summary>
        private void DM_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && DMGrid.HasRows())
            {
                try
                {
                    // Cleared first, so a failed read never leaves the previous item's ID or name
                    // in place.
                    this.Goods = 0;
                    GoodsName = "";
                    FieldValue F = DMGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        this.Goods = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = DMGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                    {
                        this.GoodsName = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    GCaption.Text = "Item : " + this.GoodsName;
                    DMBorder.Visibility = Visibility.Visible;
                    SetDMFilter();
                    // Disabling GridPanel blocks the main grid and its buttons while the panel is
                    // open; DM_Close enables it again.
                    GridPanel.IsEnabled = false;
                }
                catch (Exception dbe)
                {
                    ExceptionMessage.ShowError(dbe, this.Title);
                }

            }
            this.PushFocus();
        }
        /// <summary>
        /// Restricts each side grid to the opened item by row type, each under its own key: GD for
        /// descriptions and GI for images. For Goods 42, the description condition becomes TYPE =
        /// 'D' AND GOODS  = 42. The same keys are used every time an item is opened.
        /// </summary>
        private void SetDMFilter()
        {
            string Where = "TYPE = 'D' AND GOODS  = " + this.Goods.ToString();
            DMDGrid.AddWhere("GD", Where);
            DMDGrid.Reset();
            Where = "TYPE = 'I' AND GOODS  = " + this.Goods.ToString();
            DMIGrid.AddWhere("GI", Where);
            DMIGrid.Reset();
        }
        /// <summary>
        /// Hides the panel and re-enables the main grid. The side grids are not touched here; the
        /// next DM_Click calls SetDMFilter again for the new item.
        /// </summary>
        private void DM_Close(object sender, RoutedEventArgs e)
        {
            DMBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            this.PushFocus();
        }
        /// <summary>
        /// Opens the description editor empty and editable, with Id 0 and mode N. SaveDescription
        /// therefore creates a row and then moves the grid to the new ID. The panel underneath
        /// stays disabled while the editor is open.
        /// </summary>
        private void New_D_Click(object sender, RoutedEventArgs e)
        {
            Id = 0;
            DCaption.Text = "New Description";
            DMCaption.Text = "Item : " + this.GoodsName;
            DMHeader.IsReadOnly = false;
            DMDescription.IsReadOnly = false;
            DMHeader.Text = "";
            DMDescription.Text = "";
            NEDBorder.Visibility = Visibility.Visible;
            DSave.Visibility = Visibility.Visible;
            // The cancel button's caption is set back here because View_D_Click changes it to OK.
            DCancel.Content = "Cancel";
            DMBorder.IsEnabled = false;
            DMHeader.Focus();
            DMode = "N";
        }
        /// <summary>
        /// Loads the ID, HEADER and DECIMG of the selected description into Id and the editor, then
        /// opens the editor editable in mode E. Any missing value throws a DorlenoException, which
        /// is shown, and the editor stays closed. An empty grid does nothing.
        /// </summary>
        private void Edit_D_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && DMDGrid.HasRows())
            {
                try
                {
                    Id = 0;
                    FieldValue F = DMDGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        Id = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = DMDGrid.GetCurrentFieldValue("HEADER");
                    if (F.Present)
                    {
                        DMHeader.Text = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = DMDGrid.GetCurrentFieldValue("DECIMG");
                    if (F.Present)
                    {
                        DMDescription.Text = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    DCaption.Text = "Edit Description";
                    DMCaption.Text = "Item : " + this.GoodsName;
                    DMHeader.IsReadOnly = false;
                    DMDescription.IsReadOnly = false;
                    NEDBorder.Visibility = Visibility.Visible;
                    DSave.Visibility = Visibility.Visible;
                    DCancel.Content = "Cancel";
                    DMBorder.IsEnabled = false;
                    DMHeader.Focus();
                    DMode = "E";
                }
                catch (Exception dbe)
                {
                    ExceptionMessage.ShowError(dbe, this.Title);
                }
            }
        }
        /// <summary>
        /// Makes the same reads as Edit_D_Click, but opens the editor read-only. Save is collapsed
        /// and the cancel button reads OK, so the only way out is DCancel_Click.
        /// </summary>
        private void View_D_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && DMDGrid.HasRows())
            {
                try
                {
                    Id = 0;
                    FieldValue F = DMDGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        Id = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = DMDGrid.GetCurrentFieldValue("HEADER");
                    if (F.Present)
                    {
                        DMHeader.Text = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = DMDGrid.GetCurrentFieldValue("DECIMG");
                    if (F.Present)
                    {
                        DMDescription.Text = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    DCaption.Text = "View Description";
                    DMCaption.Text = "Item : " + this.GoodsName;
                    DMHeader.IsReadOnly = true;
                    DMDescription.IsReadOnly = true;
                    NEDBorder.Visibility = Visibility.Visible;
                    DSave.Visibility = Visibility.Collapsed;
                    DCancel.Content = "OK";
                    DMBorder.IsEnabled = false;
                    DMode = "V";
                }
                catch (Exception dbe)
                {
                    ExceptionMessage.ShowError(dbe, this.Title);
                }
            }
        }
        /// <summary>
        /// Closes the description editor without saving, whatever the mode, and returns control to
        /// the panel. Id and DMode are left as they are, because the next New, Edit or View call
        /// sets both.
        /// </summary>
        private void DCancel_Click(object sender, RoutedEventArgs e)
        {
            NEDBorder.Visibility = Visibility.Hidden;
            DMBorder.IsEnabled = true;
        }
        /// <summary>
        /// Creates or updates a description through ONEX.GDMCRUD, passing DMode as the operation,
        /// Id as the row and Goods as the item. On success, the editor closes and the grid moves to
        /// the new row or refreshes the edited one. On any failure, the message is shown and the
        /// editor stays open with focus on the header.
        /// </summary>
        private void SaveDescription()
        {
            bool R = false;
            int NID = 0;
            SqlConnection Cnn = null;
            try
            {
                string HeaderStr = Utility.GetValidatedSQLText(DMHeader.Text.Trim());
                string DescriptionStr = Utility.GetValidatedSQLText(DMDescription.Text.Trim());
                // The check runs after trimming and GetValidatedSQLText, so text made only of
                // spaces counts as empty and no connection is opened.
                if (HeaderStr.Length == 0 || DescriptionStr.Length == 0)
                {
                    throw new DorlenoException("Header or Description\ncan not be empty !");
                }
                Cnn = ConnectionString.GetConnection();
                SqlCommand C = new SqlCommand("EXEC ONEX.GDMCRUD @OPERATOR, @SESSION, @CRUD, @TYPE, @ID, @GOODS, @HEADER, @DECIMG, @NID OUTPUT; ", Cnn);
                C.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                C.Parameters.AddWithValue("@SESSION", Settings.Session);
                C.Parameters.AddWithValue("@CRUD", DMode);
                C.Parameters.AddWithValue("@TYPE", "D");
                C.Parameters.AddWithValue("@ID", this.Id);
                C.Parameters.AddWithValue("@GOODS", this.Goods);
                C.Parameters.AddWithValue("@HEADER", HeaderStr);
                C.Parameters.AddWithValue("@DECIMG", DescriptionStr);
                // @NID is an output parameter that returns the ID of a created row. If the
                // procedure leaves it unset, its Value is DBNull, the int cast throws, and the
                // save is reported as failed.
                C.Parameters.Add("@NID", SqlDbType.Int);
                C.Parameters["@NID"].Direction = ParameterDirection.Output;
                C.ExecuteNonQuery();
                NID = (int)C.Parameters["@NID"].Value;
                R = true;
            }
            catch (Exception dbe)
            {
                ExceptionMessage.ShowError(dbe, this.Title);
            }
            finally
            {
                // Runs on every path, including a failed check, where Cnn is still null.
                ConnectionString.CloseConnection(Cnn);
            }
            if (R)
            {
                // Id is still 0 only for a new description, so RepositionNew can move to the row
                // just created using the returned ID.
                bool NEW = (Id == 0);
                NEDBorder.Visibility = Visibility.Hidden;
                DMBorder.IsEnabled = true;
                if (NEW)
                {
                    DMDGrid.RepositionNew(NID.ToString());
                }
                else
                {
                    DMDGrid.RepositionRefresh();
                }
            }
            else
            {
                DMHeader.Focus();
            }
        }
        private void DSave_Click(object sender, RoutedEventArgs e)
        {
            SaveDescription();
        }
        /// <summary>
        /// Opens the image editor blank. Id is reset to 0, which Save_Image reads after saving to
        /// choose RepositionNew.
        /// </summary>
        private void Add_M_Click(object sender, RoutedEventArgs e)
        {
            Id = 0;
            MCaption.Text = "Add Image";
            MMCaption.Text = "Item : " + this.GoodsName;
            MMHeader.Text = "";
            MMUrl.Text = "";
            NEDMBorder.Visibility = Visibility.Visible;
            DMBorder.IsEnabled = false;
            MMHeader.Focus();
        }

        private void MCancel_Click(object sender, RoutedEventArgs e)
        {
            NEDMBorder.Visibility = Visibility.Hidden;
            DMBorder.IsEnabled = true;
        }
        private void Save_Image(object sender, RoutedEventArgs e)
        {
            bool R = false;
            int NID = 0;
            SqlConnection Cnn = null;
            try
            {
                string HeaderStr = Utility.GetValidatedSQLText(MMHeader.Text.Trim());
                string ImageUrl = MMUrl.Text.Trim();
                if (HeaderStr.Length == 0 || ImageUrl.Length == 0)
                {
                    throw new DorlenoException("Caption or Url\ncan not be empty !");
                }
                Cnn = ConnectionString.GetConnection();
                SqlCommand C = new SqlCommand("EXEC ONEX.GDMCRUD @OPERATOR, @SESSION, @CRUD, @TYPE, @ID, @GOODS, @HEADER, @DECIMG, @NID OUTPUT; ", Cnn);
                C.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                C.Parameters.AddWithValue("@SESSION", Settings.Session);
                C.Parameters.AddWithValue("@CRUD", "N");
                C.Parameters.AddWithValue("@TYPE", "I");
                C.Parameters.AddWithValue("@ID", 0);
                C.Parameters.AddWithValue("@GOODS", this.Goods);
                C.Parameters.AddWithValue("@HEADER", HeaderStr);
                C.Parameters.AddWithValue("@DECIMG", ImageUrl);
                C.Parameters.Add("@NID", SqlDbType.Int);
                C.Parameters["@NID"].Direction = ParameterDirection.Output;
                C.ExecuteNonQuery();
                NID = (int)C.Parameters["@NID"].Value;
                R = true;
            }
            catch (Exception dbe)
            {
                ExceptionMessage.ShowError(dbe, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Cnn);
            }
            if (R)
            {
                bool NEW = (Id == 0);
                NEDMBorder.Visibility = Visibility.Hidden;
                DMBorder.IsEnabled = true;
                if (NEW)
                {
                    DMIGrid.RepositionNew(NID.ToString());
                }
                else
                {
                    DMIGrid.RepositionRefresh();
                }
            }
            else
            {
                MMHeader.Focus();
            }
        }
        /// <summary>
        /// Reads the URL stored in DECIMG of the selected image row, shows the image overlay over
        /// the disabled panel, and loads the picture through Utility.GetImage. An empty grid does
        /// nothing, and a missing DECIMG value is shown as a read error.
        /// </summary>
        private void Show_Image(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && DMIGrid.HasRows())
            {
                try
                {
                    string Url = "";
                    FieldValue F = DMIGrid.GetCurrentFieldValue("DECIMG");
                    if (F.Present)
                    {
                        Url = (string)F.Value;
                        this.ImageBorder.Visibility = Visibility.Visible;
                        DMBorder.IsEnabled = false;
                        MICaption.Text = this.GoodsName;
                        this.ImageBox.Source = Utility.GetImage(Url);
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception dbe)
                {
                    ExceptionMessage.ShowError(dbe, this.Title);
                }
            }
        }
        /// <summary>
        /// Hides the image overlay and gives control back to the panel it disabled.
        /// </summary>
        private void Image_Close(object sender, MouseButtonEventArgs e)
        {
            ImageBorder.Visibility = Visibility.Hidden;
            DMBorder.IsEnabled = true;
        }

        private void Delete_D_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && DMDGrid.HasRows())
            {
                bool R = false;
                SqlConnection Cnn = null;
                try
                {
                    int LId = 0;
                    string CodeDescription = "";
                    FieldValue F = DMDGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        LId = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = DMDGrid.GetCurrentFieldValue("HEADER");
                    if (F.Present)
                    {
                        CodeDescription = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    if (AlertBox.MessageBoxEx("Description\n" + CodeDescription + "\n\nAre you sure you want to delete this ?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                    {
                        Cnn = ConnectionString.GetConnection();
                        SqlCommand C = new SqlCommand("EXEC ONEX.GDMCRUD @OPERATOR, @SESSION, @CRUD, @TYPE, @ID, @GOODS, @HEADER, @DECIMG, @NID OUTPUT; ", Cnn);
                        C.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        C.Parameters.AddWithValue("@SESSION", Settings.Session);
                        C.Parameters.AddWithValue("@CRUD", "D");
                        C.Parameters.AddWithValue("@TYPE", "D");
                        C.Parameters.AddWithValue("@ID", LId);
                        C.Parameters.AddWithValue("@GOODS", this.Goods);
                        C.Parameters.AddWithValue("@HEADER", "");
                        C.Parameters.AddWithValue("@DECIMG", "");
                        C.Parameters.Add("@NID", SqlDbType.Int);
                        C.Parameters["@NID"].Direction = ParameterDirection.Output;
                        C.ExecuteNonQuery();
                        R = true;
                    }
                }
                catch (Exception dbe)
                {
                    ExceptionMessage.ShowError(dbe, this.Title);
                }
                finally
                {
                    // Cnn is still null when the user answers No, and CloseConnection is called
                    // with it all the same.
                    ConnectionString.CloseConnection(Cnn);
                }
                if (R)
                {
                    DMDGrid.RepositionDelete();
                }
            }
        }

        private void Delete_M_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && DMIGrid.HasRows())
            {
                bool R = false;
                SqlConnection Cnn = null;
                try
                {
                    int LId = 0;
                    string CodeDescription = "";
                    FieldValue F = DMIGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        LId = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = DMIGrid.GetCurrentFieldValue("HEADER");
                    if (F.Present)
                    {
                        CodeDescription = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    if (AlertBox.MessageBoxEx("Image\n" + CodeDescription + "\n\nAre you sure you want to delete this ?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                    {
                        Cnn = ConnectionString.GetConnection();
                        SqlCommand C = new SqlCommand("EXEC ONEX.GDMCRUD @OPERATOR, @SESSION, @CRUD, @TYPE, @ID, @GOODS, @HEADER, @DECIMG, @NID OUTPUT; ", Cnn);
                        C.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        C.Parameters.AddWithValue("@SESSION", Settings.Session);
                        C.Parameters.AddWithValue("@CRUD", "D");
                        C.Parameters.AddWithValue("@TYPE", "I");
                        C.Parameters.AddWithValue("@ID", LId);
                        C.Parameters.AddWithValue("@GOODS", this.Goods);
                        C.Parameters.AddWithValue("@HEADER", "");
                        C.Parameters.AddWithValue("@DECIMG", "");
                        C.Parameters.Add("@NID", SqlDbType.Int);
                        C.Parameters["@NID"].Direction = ParameterDirection.Output;
                        C.ExecuteNonQuery();
                        R = true;
                    }
                }
                catch (Exception dbe)
                {
                    ExceptionMessage.ShowError(dbe, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Cnn);
                }
                if (R)
                {
                    DMIGrid.RepositionDelete();
                }
            }
        }

        /// <summary>
        /// Shows the ImageLoader dialog, owned by this window. When the dialog returns a non-empty
        /// FileUrl, it is copied into the URL box for Save_Image. A cancelled or empty result
        /// leaves any URL already typed in place.
        /// </summary>
        private void Upload_Image(object sender, RoutedEventArgs e)
        {
            Imports.ImageLoader IL = new Imports.ImageLoader();
            IL.Owner = this;
            IL.ShowDialog();
            if (!(string.IsNullOrEmpty(IL.FileUrl)))
            {
                MMUrl.Text = IL.FileUrl;
            }
        }
    }
}

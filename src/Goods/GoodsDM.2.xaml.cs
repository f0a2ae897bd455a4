/*
 * Shows a browsable list of goods, and for one chosen item lets the user keep text descriptions
 * and image links, all stored through the ONEX.GDMCRUD procedure. Window_Loaded builds three
 * grids: the goods list (DMGrid) and two views of ONEX.GOODSDECIMG (DMDGrid for descriptions,
 * DMIGrid for images), which SetDMFilter splits by TYPE 'D' or 'I' and by the chosen goods ID.
 * DM_Click must run first, because it fills Goods and GoodsName, which every later description and
 * image action reads. New_D_Click, Edit_D_Click and View_D_Click set Id and DMode, and
 * SaveDescription then sends both to the procedure. The Started flag keeps the filter and sort
 * handlers idle until loading has finished.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Imports;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class GoodsDM : Window
    {
        /// <summary>
        /// ID of the goods row picked in DM_Click, or 0 before any pick; every description and
        /// image filter and every GDMCRUD call is scoped to it.
        /// </summary>
        private int Goods;
        /// <summary>
        /// ID of the description row open in the editor; 0 means a new row, and the save methods
        /// test Id == 0 to choose RepositionNew over RepositionRefresh.
        /// </summary>
        private int Id;

        /// <summary>
        /// Name of the picked goods, copied into the panel captions so the user sees which item is
        /// being edited.
        /// </summary>
        private string GoodsName = "";

        /// <summary>
        /// Stays false until the last step of Window_Loaded, so filter and sort events raised while
        /// the window is being set up return without resetting a grid that may not be started yet.
        /// </summary>
        private bool Started = false;

        private string DMode = "N";

        public GoodsDM()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Index 0 means sort by name and 1 by code, the same mapping Sort_Changed uses; if
            // that handler fires here it does nothing, since Started is still false, so StartGrid
            // marks the sort column itself.
            SortOrder.SelectedIndex = Settings.GoodsSort == "N" ? 0 : 1;

            try
            {
                // If any grid fails to start, the window is marked with Invalidate and the error
                // is shown; the grid handlers below check this.IsValid() before doing anything.
                StartGrid();

                StartDGrid();
                StartMGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(ex, Title);
            }


            // The filter, item panel, description editor, image editor and image viewer all start
            // hidden, leaving only the goods list in view.
            Filter.Visibility = Visibility.Hidden;

            DMBorder.Visibility = Visibility.Hidden;

            NEDBorder.Visibility = Visibility.Hidden;

            NEDMBorder.Visibility = Visibility.Hidden;

            ImageBorder.Visibility = Visibility.Hidden;

            // Non-administrators keep browsing, viewing descriptions and showing images, but the
            // DNew, DEdit, DDelete, IAdd and IDelete controls are disabled for them.
            if (!Settings.Global.IsAdministrator)
            {
                DNew.IsEnabled = false;
                DEdit.IsEnabled = false;
                DDelete.IsEnabled = false;

                IAdd.IsEnabled = false;
                IDelete.IsEnabled = false;
            }

            PushFocus();

            // Set last, so handlers run only once the grids are built and focus is set.
            Started = true;
        }

        /// <summary>
        /// Defines DMGrid's columns and then binds the grid to ONEX.GOODS. Where a column has a
        /// Function, that SQL expression produces the value under the alias named in FieldName; the
        /// other columns read the table field directly. The hidden ID column is the key that
        /// DM_Click reads.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";

            // Only one of the NAME and CODE columns is marked as the sort column, chosen by
            // Settings.GoodsSort being "N" or "C"; any other value marks neither.
            if (Settings.GoodsSort == "N")
                Column.IsSortColumn = true;

            Column.FillGrid = true;
            DMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.Footer = "";
            Column.FieldName = "CODE";

            if (Settings.GoodsSort == "C")
                Column.IsSortColumn = true;

            DMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.IconBox, DMGrid);
            Column.Header = "T";
            Column.Footer = "";
            Column.ToolTip = "Goods or Service";
            Column.FieldName = "ICON";
            // Turns the TYPE code into an icon key: 'G' gives "Goods", 'S' gives "Service", and
            // anything else, including NULL, gives "None".
            Column.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            DMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, DMGrid);
            Column.Header = "B";
            Column.ToolTip = "Use Batches";
            Column.Footer = "";
            Column.FieldName = "BATCH";
            Column.GetBool = delegate (string Value)
            {
                return Value == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            DMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, DMGrid);
            Column.Header = "S";
            Column.ToolTip = "Serial Numbered";
            Column.Footer = "";
            Column.FieldName = "ITEM";
            Column.GetBool = delegate (string Value)
            {
                return Value == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            DMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "HSN";
            Column.ToolTip = "HSN or SAC";
            Column.Footer = "";
            Column.FieldName = "HSNNAME";
            // The display text comes from a database function applied to the stored HSN value; its
            // alias must match FieldName or the column finds no data. The tax, category and
            // company columns follow the same pattern.
            Column.Function = "ONEX.GETHSN(HSN) AS HSNNAME";
            DMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            Column.DataType = DGridDataType.String;
            // The header is whatever tax system name the global settings hold, so the column title
            // changes with that setting.
            Column.Header = Settings.Global.TaxSystem;
            Column.Footer = "";
            Column.FieldName = "TNAME";
            Column.HorizontalContentAlignment= HorizontalAlignment.Right;
            Column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
            DMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, DMGrid);
            Column.Header = "I";
            Column.ToolTip = "Included in\nInventory Value";
            Column.Footer = "";
            Column.FieldName = "INVENTORY";
            Column.GetBool = delegate (string Value)
            {
                return Value == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            DMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Category";
            Column.Footer = "";
            Column.FieldName = "GNAME";
            Column.Function = "ONEX.GETGOODSGROUP (GOODSGROUP) AS GNAME";
            DMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Company";
            Column.ToolTip = "Manufacturer";
            Column.Footer = "";
            Column.FieldName = "MNAME";
            Column.Function = "ONEX.GETGOODSSHORTCOMPANY (ID) AS MNAME";
            DMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, DMGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // Hidden primary key; DM_Click casts this value straight to int.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            DMGrid.Columns.Add(Column);

            // Rows come from ONEX.GOODS, narrowed later by the WHERE pieces that SetFilter adds
            // under "GG" and SetFilter_SetFilter adds under "GF".
            DMGrid.BrowseData = new SQLBrowse(DMGrid, ConnectionString.Database, "ONEX.GOODS", null, null);
            DMGrid.ProcessKey = new DGridProcessKey(ProcessKey);

            DMGrid.Start();
        }

        /// <summary>
        /// Key hook for DMGrid: F2 flips the sort between name and code and returns true to report
        /// the key as handled; every other key returns false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool KeyProcessed = false;

            DGridColumn Column = Grid.ActiveColumns[Grid.CurrentColumn];

            if (Key == Key.F2)
            {
                // Changing the selection raises Sort_Changed, which sets the sort column and
                // reloads the grid, so F2 and the combo box share one path.
                SortOrder.SelectedIndex = (SortOrder.SelectedIndex == 0 ? 1 : 0);

                KeyProcessed = true;
            }

            return KeyProcessed;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        /// <summary>
        /// Builds the group filter under key "GG". For example, if Groups.ID is 5, the filter is
        /// "GOODSGROUP = 5"; with SubGroup checked it becomes "(GOODSGROUP = 5 OR GOODSGROUP IN
        /// (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(5)))". A group ID of 0 or less removes the
        /// piece. Reset then reloads the grid.
        /// </summary>
        public void SetFilter()
        {
            if (Started)
            {
                if (Groups.ID > 0)
                {
                    string Filter = "GOODSGROUP = " + Groups.ID.ToString();

                    if (SubGroup.IsChecked == true)
                    {
                        // The parentheses keep the OR together when this piece is combined with
                        // other WHERE pieces such as "GF".
                        Filter = "(GOODSGROUP = " + Groups.ID.ToString() + " OR " +
                            "GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" +
                            Groups.ID.ToString() + ")))";
                    }

                    DMGrid.AddWhere("GG", Filter);
                }
                else
                    DMGrid.RemoveWhere("GG", true);

                DMGrid.Reset();

                PushFocus();
            }
        }

        private void Subgroup_Checked(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        private void Subgroup_Unchecked(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        private void Filter_Click(object sender, MouseButtonEventArgs e)
        {
            Filter.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Applies the filter built in the Filter control under its own key "GF", separate from the
        /// group piece "GG", so each can change without clearing the other; an empty or null filter
        /// removes "GF".
        /// </summary>
        private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
        {
            string Filter = this.Filter.GetFilter();

            if (String.IsNullOrEmpty(Filter))
                DMGrid.RemoveWhere("GF", true);
            else
                DMGrid.AddWhere("GF", Filter);

            DMGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Ignored until Started; index 0 sorts by NAME and any other index by CODE, and Reset
        /// reloads the rows in the new order.
        /// </summary>
        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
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
                PushFocus();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Most handlers end here, so the keyboard returns to the goods list and ProcessKey can
        /// catch F2.
        /// </summary>
        public void PushFocus()
        {
            DMGrid.Focus();
        }

        /// <summary>
        /// Description grid: HEADER is the visible sort column, and the hidden DECIMG column holds
        /// the description text that Edit_D_Click and View_D_Click copy into the editor. It reads
        /// the same table as StartMGrid, so rows are split only by the TYPE filter in SetDMFilter.
        /// </summary>
        public void StartDGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, DMDGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Header";
            Column.Footer = "";
            Column.FieldName = "HEADER";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            DMDGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, DMDGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "D";
            Column.Footer = "";
            Column.FieldName = "DECIMG";
            Column.Hidden = true;
            DMDGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, DMDGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            DMDGrid.Columns.Add(Column);

            DMDGrid.BrowseData = new SQLBrowse(DMDGrid, ConnectionString.Database, "ONEX.GOODSDECIMG", null, null);

            DMDGrid.Start();
        }

        /// <summary>
        /// Image grid, laid out like the description grid, but here DECIMG holds the image location
        /// saved from MMUrl, which Show_Image passes to Utility.GetImage.
        /// </summary>
        public void StartMGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, DMIGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Caption";
            Column.Footer = "";
            Column.FieldName = "HEADER";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            DMIGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, DMIGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "D";
            Column.Footer = "";
            Column.FieldName = "DECIMG";
            Column.Hidden = true;
            DMIGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, DMIGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            DMIGrid.Columns.Add(Column);

            // The same table as DMDGrid; until SetDMFilter runs, this grid has no TYPE or GOODS
            // filter.
            DMIGrid.BrowseData = new SQLBrowse(DMIGrid, ConnectionString.Database, "ONEX.GOODSDECIMG", null, null);

            DMIGrid.Start();
        }

        /// <summary>
        /// Opens the item panel for the current goods row. ID and NAME must both be present, or
        /// DataReadError is thrown and shown and the panel stays closed. Goods and GoodsName are
        /// cleared first, so a failed read never keeps the previous item's values.
        /// </summary>
        private void DM_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && DMGrid.HasRows())
            {
                try
                {
                    Goods = 0;
                    GoodsName = "";

                    FieldValue IdValue = DMGrid.GetCurrentFieldValue("ID");
                    if (IdValue.Present)
                        Goods = (int)IdValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    IdValue = DMGrid.GetCurrentFieldValue("NAME");
                    if (IdValue.Present)
                        GoodsName = (string)IdValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // The description and image grids are re-filtered to this goods, and GridPanel
                    // is disabled so the goods list can't change while the panel is open; DM_Close
                    // turns it back on.
                    GCaption.Text = "Item : " + GoodsName;

                    DMBorder.Visibility = Visibility.Visible;
                    SetDMFilter();
                    GridPanel.IsEnabled = false;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Filters both child grids to the current goods. For Goods = 42 the pieces are "TYPE = 'D'
        /// AND GOODS  = 42" under "GD" and "TYPE = 'I' AND GOODS  = 42" under "GI"; the doubled
        /// space makes no difference to SQL.
        /// </summary>
        private void SetDMFilter()
        {
            string Filter = "TYPE = 'D' AND GOODS " + " = " + Goods.ToString();

            DMDGrid.AddWhere("GD", Filter);
            DMDGrid.Reset();

            Filter = "TYPE = 'I' AND GOODS " + " = " + Goods.ToString();

            DMIGrid.AddWhere("GI", Filter);
            DMIGrid.Reset();
        }

        private void DM_Close(object sender, RoutedEventArgs e)
        {
            // Hides the item panel and gives control back to the goods list.
            DMBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;

            PushFocus();
        }

        /// <summary>
        /// Opens an empty, editable editor. With Id = 0 and DMode "N", SaveDescription sends a new
        /// row and moves to the ID the procedure returns.
        /// </summary>
        private void New_D_Click(object sender, RoutedEventArgs e)
        {
            Id = 0;
            DCaption.Text = "New Description";
            DMCaption.Text = "Item : " + GoodsName;

            DMHeader.IsReadOnly = false;
            DMDescription.IsReadOnly = false;
            DMHeader.Text = "";
            DMDescription.Text = "";
            NEDBorder.Visibility = Visibility.Visible;
            DSave.Visibility = Visibility.Visible;
            DCancel.Content = "Cancel";
            // DMBorder stays disabled while the editor is open, so Id and DMode can't be changed
            // by another grid action before saving or cancelling.
            DMBorder.IsEnabled = false;
            DMHeader.Focus();
            DMode = "N";
        }

        /// <summary>
        /// Loads the current description's ID, HEADER and DECIMG into the editor and opens it as
        /// editable. If any value is missing, DataReadError is shown, the editor stays closed and
        /// DMode keeps its previous value.
        /// </summary>
        private void Edit_D_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && DMDGrid.HasRows())
            {
                try
                {
                    Id = 0;

                    FieldValue IdValue = DMDGrid.GetCurrentFieldValue("ID");
                    if (IdValue.Present)
                        Id = (int)IdValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    IdValue = DMDGrid.GetCurrentFieldValue("HEADER");
                    if (IdValue.Present)
                        DMHeader.Text = (string)IdValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    IdValue = DMDGrid.GetCurrentFieldValue("DECIMG");
                    if (IdValue.Present)
                        DMDescription.Text = (string)IdValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    DCaption.Text = "Edit Description";
                    DMCaption.Text = "Item : " + GoodsName;

                    DMHeader.IsReadOnly = false;
                    DMDescription.IsReadOnly = false;
                    NEDBorder.Visibility = Visibility.Visible;
                    DSave.Visibility = Visibility.Visible;
                    DCancel.Content = "Cancel";
                    DMBorder.IsEnabled = false;
                    DMHeader.Focus();
                    DMode = "E";
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }

        /// <summary>
        /// Same loading as Edit_D_Click, but the fields are read-only, Save is collapsed and Cancel
        /// is relabelled "OK", so the editor can only be closed.
        /// </summary>
        private void View_D_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && DMDGrid.HasRows())
            {
                try
                {
                    Id = 0;

                    FieldValue IdValue = DMDGrid.GetCurrentFieldValue("ID");
                    if (IdValue.Present)
                        Id = (int)IdValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    IdValue = DMDGrid.GetCurrentFieldValue("HEADER");
                    if (IdValue.Present)
                        DMHeader.Text = (string)IdValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    IdValue = DMDGrid.GetCurrentFieldValue("DECIMG");
                    if (IdValue.Present)
                        DMDescription.Text = (string)IdValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);


                    DCaption.Text = "View Description";
                    DMCaption.Text = "Item : " + GoodsName;

                    DMHeader.IsReadOnly = true;
                    DMDescription.IsReadOnly = true;
                    NEDBorder.Visibility = Visibility.Visible;
                    DSave.Visibility = Visibility.Collapsed;
                    DCancel.Content = "OK";
                    DMBorder.IsEnabled = false;

                    DMode = "V";
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }

        private void DCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the editor without saving; the text left in the fields is replaced the next
            // time New, Edit or View opens the editor.
            NEDBorder.Visibility = Visibility.Hidden;
            DMBorder.IsEnabled = true;
        }

        private void SaveDescription()
        {
            bool Reposition = false;
            int NId = 0;
            SqlConnection Connection = null;

            try
            {
                string Header = Utility.GetValidatedSQLText(DMHeader.Text.Trim());
                string Desc = Utility.GetValidatedSQLText(DMDescription.Text.Trim());

                // The check runs on the values after GetValidatedSQLText, so it applies to what
                // would actually be sent.
                if (Header.Length == 0 || Desc.Length == 0)
                    throw new DorlenoException("Header or Description" + "\n" + "can not be empty !");

                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("EXEC " +
                    "ONEX.GDMCRUD @OPERATOR, @SESSION, @CRUD, @TYPE, @ID, @GOODS, @HEADER, @DECIMG, @NID OUTPUT" + "; ", Connection);

                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@CRUD", DMode);
                Command.Parameters.AddWithValue("@TYPE", "D");                
                Command.Parameters.AddWithValue("@ID", Id);
                Command.Parameters.AddWithValue("@GOODS", Goods);
                Command.Parameters.AddWithValue("@HEADER", Header);
                Command.Parameters.AddWithValue("@DECIMG", Desc);                
                // The procedure returns the row ID in @NID; if it comes back NULL, the int cast
                // throws and is handled like any other failure, with the editor left open.
                Command.Parameters.Add("@NID", SqlDbType.Int);
                Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                Command.ExecuteNonQuery();
                NId = (int)Command.Parameters["@NID"].Value;

                Reposition = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            // Reposition is true only when ExecuteNonQuery and the @NID read both succeeded.
            if (Reposition)
            {
                bool New = Id == 0;

                NEDBorder.Visibility = Visibility.Hidden;
                DMBorder.IsEnabled = true;

                // A new row moves the grid to the returned ID; an edit only refreshes the current
                // row.
                if (New)
                    DMDGrid.RepositionNew(NId.ToString());
                else
                    DMDGrid.RepositionRefresh();
            }
            else
                DMHeader.Focus();
        }

        private void DSave_Click(object sender, RoutedEventArgs e)
        {
            SaveDescription();
        }

        /*=========================== Image ======================== */

        private void Add_M_Click(object sender, RoutedEventArgs e)
        {
            // The image editor only adds rows; Id is reset to 0 so Save_Image always takes the
            // RepositionNew path.
            Id = 0;
            MCaption.Text = "Add Image";
            MMCaption.Text = "Item : " + GoodsName;

            MMHeader.Text = "";
            MMUrl.Text = "";
            
            NEDMBorder.Visibility = Visibility.Visible;
            DMBorder.IsEnabled = false;
            MMHeader.Focus();
        }

        private void MCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the image editor without saving.
            NEDMBorder.Visibility = Visibility.Hidden;
            DMBorder.IsEnabled = true;
        }

        private void Save_Image(object sender, RoutedEventArgs e)
        {
            bool Reposition = false;
            int NId = 0;
            SqlConnection Connection = null;

            try
            {
                string Header = Utility.GetValidatedSQLText(MMHeader.Text.Trim());
                // Unlike the caption, the URL is only trimmed and is not passed through
                // GetValidatedSQLText.
                string Desc = MMUrl.Text.Trim();

                if (Header.Length == 0 || Desc.Length == 0)
                    throw new DorlenoException("Caption or Url" + "\n" + "can not be empty !");

                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("EXEC " +
                    "ONEX.GDMCRUD @OPERATOR, @SESSION, @CRUD, @TYPE, @ID, @GOODS, @HEADER, @DECIMG, @NID OUTPUT" + "; ", Connection);

                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@CRUD", "N");
                Command.Parameters.AddWithValue("@TYPE", "I");
                Command.Parameters.AddWithValue("@ID", 0);
                Command.Parameters.AddWithValue("@GOODS", Goods);
                Command.Parameters.AddWithValue("@HEADER", Header);
                Command.Parameters.AddWithValue("@DECIMG", Desc);
                Command.Parameters.Add("@NID", SqlDbType.Int);
                Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                Command.ExecuteNonQuery();
                NId = (int)Command.Parameters["@NID"].Value;

                Reposition = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            if (Reposition)
            {
                bool New = Id == 0;

                NEDMBorder.Visibility = Visibility.Hidden;
                DMBorder.IsEnabled = true;

                if (New)
                    DMIGrid.RepositionNew(NId.ToString());
                else
                    DMIGrid.RepositionRefresh();
            }
            else
                MMHeader.Focus();

        }

        /// <summary>
        /// Reads DECIMG from the current image row, loads it through Utility.GetImage into
        /// ImageBox, and opens the viewer with the item panel disabled until Image_Close. A missing
        /// value shows DataReadError and opens nothing.
        /// </summary>
        private void Show_Image(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && DMIGrid.HasRows())
            {
                try
                {
                    string Decimg = "";

                    FieldValue DecimgValue = DMIGrid.GetCurrentFieldValue("DECIMG");                    
                    if (DecimgValue.Present)
                    {
                        Decimg = (string)DecimgValue.Value;

                        ImageBorder.Visibility = Visibility.Visible;
                        DMBorder.IsEnabled = false;
                        MICaption.Text = GoodsName;
                        ImageBox.Source = Utility.GetImage(Decimg);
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

        private void Image_Close(object sender, MouseButtonEventArgs e)
        {
            // Closes the image viewer and makes the item panel usable again.
            ImageBorder.Visibility = Visibility.Hidden;
            DMBorder.IsEnabled = true;
        }

        private void Delete_D_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && DMDGrid.HasRows())
            {
                bool Reposition = false;
                SqlConnection Connection = null;

                try
                {
                    int DmId = 0;
                    string Header = "";

                    FieldValue IdValue = DMDGrid.GetCurrentFieldValue("ID");
                    if (IdValue.Present)
                        DmId = (int)IdValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    IdValue = DMDGrid.GetCurrentFieldValue("HEADER");
                    if (IdValue.Present)
                        Header = (string)IdValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    if (AlertBox.MessageBoxEx("Description" + "\n" + Header + "\n\n" +
                        "Are you sure you want to delete this ?", "Delete", MessageBoxButton.YesNo,
                        MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Connection = ConnectionString.GetConnection();

                        SqlCommand Command = new SqlCommand("EXEC " +
                            "ONEX.GDMCRUD @OPERATOR, @SESSION, @CRUD, @TYPE, @ID, @GOODS, @HEADER, @DECIMG, @NID OUTPUT" + "; ", Connection);

                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@CRUD", "D");
                        Command.Parameters.AddWithValue("@TYPE", "D");
                        Command.Parameters.AddWithValue("@ID", DmId);
                        Command.Parameters.AddWithValue("@GOODS", Goods);
                        Command.Parameters.AddWithValue("@HEADER", "");
                        Command.Parameters.AddWithValue("@DECIMG", "");                        
                        Command.Parameters.Add("@NID", SqlDbType.Int);
                        Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                        Command.ExecuteNonQuery();

                        Reposition = true;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                // The deleted row is taken out of the grid only after the procedure call succeeds.
                if (Reposition)
                {
                    DMDGrid.RepositionDelete();
                }
            }
        }

        private void Delete_M_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && DMIGrid.HasRows())
            {
                bool Reposition = false;
                SqlConnection Connection = null;

                try
                {
                    int DmId = 0;
                    string Header = "";

                    FieldValue IdValue = DMIGrid.GetCurrentFieldValue("ID");
                    if (IdValue.Present)
                        DmId = (int)IdValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    IdValue = DMIGrid.GetCurrentFieldValue("HEADER");
                    if (IdValue.Present)
                        Header = (string)IdValue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    if (AlertBox.MessageBoxEx("Image" + "\n" + Header + "\n\n" +
                        "Are you sure you want to delete this ?", "Delete", MessageBoxButton.YesNo,
                        MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Connection = ConnectionString.GetConnection();

                        SqlCommand Command = new SqlCommand("EXEC " +
                            "ONEX.GDMCRUD @OPERATOR, @SESSION, @CRUD, @TYPE, @ID, @GOODS, @HEADER, @DECIMG, @NID OUTPUT" + "; ", Connection);

                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@CRUD", "D");
                        Command.Parameters.AddWithValue("@TYPE", "I");
                        Command.Parameters.AddWithValue("@ID", DmId);
                        Command.Parameters.AddWithValue("@GOODS", Goods);
                        Command.Parameters.AddWithValue("@HEADER", "");
                        Command.Parameters.AddWithValue("@DECIMG", "");
                        Command.Parameters.Add("@NID", SqlDbType.Int);
                        Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                        Command.ExecuteNonQuery();

                        Reposition = true;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                if (Reposition)
                {
                    DMIGrid.RepositionDelete();
                }
            }
        }

        /// <summary>
        /// Opens ImageLoader as a modal dialog and, if it returns a non-empty FileUrl, puts it into
        /// MMUrl. Nothing is stored until Save_Image runs, and an empty result leaves the current
        /// URL text as it was.
        /// </summary>
        private void Upload_Image(object sender, RoutedEventArgs e)
        {
            ImageLoader Form = new ImageLoader();
            Form.Owner = this;
            Form.ShowDialog();

            if (!String.IsNullOrEmpty(Form.FileUrl))
            {
                MMUrl.Text = Form.FileUrl;
            }
        }
    }
}

/*
 * Lists the goods records of ONEX.GOODS in a DGrid and opens the dialogs that create, edit, delete
 * and extend them. Window_Loaded runs StartGrid once, which defines every column and then starts
 * the grid. Visible columns show names, units, tax and category through SQL expressions. Hidden
 * columns carry the IDs and values that the button handlers need. Two independent where-clauses,
 * the group filter and the filter panel's filter, and the sort order are changed on the live grid,
 * and each change is followed by Reset and PushFocus. Every handler that needs row data reads the
 * current row with GetCurrentFieldValue and throws DataReadError when a field is absent.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class GoodsList : Window
    {
        /// <summary>
        /// Key under which the group filter is added to or removed from the grid. It differs from
        /// the "GF" key used by the filter panel, so each of the two clauses is changed without
        /// touching the other.
        /// </summary>
        private string FilterName = "GFILTER";
        /// <summary>
        /// When true, TrySelect closes the window as soon as a newly created record becomes the
        /// current row, leaving its ID in LastID for whoever opened this window.
        /// </summary>
        public bool AutoSelect;
        /// <summary>
        /// ID returned by the NewGoods dialog; TrySelect compares it with the current row's ID to
        /// decide whether to close.
        /// </summary>
        public int LastID;

        public GoodsList()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Stays false until Window_Loaded has finished, so SetFilter and Sort_Changed do nothing
        /// while the grid may not exist yet. It is set to true even when StartGrid failed.
        /// </summary>
        private bool Started = false;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A GoodsSort of "N" selects index 0 (name order), and any other value selects index 1
            // (code order). Changing the index here can raise Sort_Changed, but Started is still
            // false, so the grid's sort is left to StartGrid, which reads the same setting.
            SortOrder.SelectedIndex = (Settings.GoodsSort == "N")? 0: 1;
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                // After a load failure the window stays open but marked invalid, and the button
                // handlers below check IsValid before acting.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            Started = true;
            // Gives the grid keyboard focus so navigation and F2 work immediately.
            PushFocus();
        }

        /// <summary>
        /// Columns appear in the order they are added. A column with a Function gets its value from
        /// that SQL expression, whose alias must equal FieldName, and a column without one reads
        /// the table column named by FieldName. Hidden columns are never shown but are still
        /// loaded, so the handlers can read them. The grid is bound to ONEX.GOODS and started only
        /// after all columns exist.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            // Only one of the Name and Code columns is marked as the sort column. Name is marked
            // when GoodsSort is "N", and Code is marked at the matching check further down when it
            // is "C".
            if (Settings.GoodsSort == "N")
            {
                Col.IsSortColumn = true;
            }
            // This column fills the remaining width of the grid.
            Col.FillGrid = true;
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Unit";
            Col.Footer = "";
            Col.FieldName = "UNITNAME";
            // Unit names are computed on the server from the stored UNIT id. The raw id is kept in
            // the hidden UNIT column for Batch_Click.
            Col.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "HSN";
            Col.ToolTip = "HSN or SAC";
            Col.Footer = "";
            Col.FieldName = "HSNNAME";
            Col.Function = "ONEX.GETHSN(HSN) AS HSNNAME";
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
            Col.Header = "B";
            Col.ToolTip = "Maintain " + Settings.BatchesCaption;
            Col.Footer = "";
            Col.FieldName = "BATCH";
            // A checkbox is ticked only for the exact string "Y". Any other value, including "y"
            // or an empty string, shows unticked. The S and R columns use the same rule.
            Col.GetBool = (string s) => { return s == "Y" ? true : false; };
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
            Col.Header = "S";
            Col.ToolTip = "Serial Numbered";
            Col.Footer = "";
            Col.FieldName = "ITEM";
            Col.GetBool = (string s) => { return s == "Y" ? true : false; };
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Code";
            Col.Footer = "";
            Col.FieldName = "CODE";
            if (Settings.GoodsSort == "C")
            {
                Col.IsSortColumn = true;
            }
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.IconBox, GoodsGrid);
            Col.Header = "T";
            Col.Footer = "";
            Col.ToolTip = "Goods or Service";
            Col.FieldName = "ICON";
            // TYPE is mapped in SQL to the text 'Goods', 'Service' or 'None'. Any TYPE other than
            // 'G' or 'S' yields 'None'.
            Col.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.String;
            // The header comes from the configured tax system name, so its text depends on global
            // settings rather than being fixed.
            Col.Header = Settings.Global.TaxSystem;
            Col.Footer = "";
            Col.FieldName = "TNAME";
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            Col.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Category";
            Col.Footer = "";
            Col.FieldName = "GNAME";
            Col.Function = "ONEX.GETGOODSGROUP (GOODSGROUP) AS GNAME";
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Brand";
            Col.Footer = "";
            Col.FieldName = "BDNAME";
            Col.Function = "ONEX.GETBRANDNAME(BRAND) AS BDNAME";
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
            Col.Header = "R";
            Col.ToolTip = "RFID Enabled";
            Col.Footer = "";
            Col.FieldName = "RFID";
            Col.GetBool = (string s) => { return s == "Y" ? true : false; };
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "GTIN";
            Col.ToolTip = "Global Trade Item Number";
            Col.Footer = "";
            Col.FieldName = "GTIN";
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            // ID is the primary key. RepositionNew is given an ID as a string, and Edit, Batch,
            // Item, Properties, Delete and Print all read this column to identify the current
            // record.
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "GID";
            Col.Footer = "";
            // The raw group id is kept hidden next to the visible category name, which is computed
            // from it.
            Col.FieldName = "GOODSGROUP";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "UNIT";
            Col.Footer = "";
            Col.FieldName = "UNIT";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "PCT";
            Col.Footer = "";
            // The values of this column and the hidden columns after it are copied into IOParams
            // by Batch_Click, except DEFBATCH, which Print_Labels reads.
            Col.FieldName = "PRICETABLE";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "EXPD";
            Col.Footer = "";
            Col.FieldName = "EXPDAYS";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Type";
            Col.Footer = "";
            Col.FieldName = "TYPE";
            Col.Hidden = true;
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "GST";
            Col.Footer = "";
            Col.FieldName = "MAINTAX";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "DEF";
            Col.Footer = "";
            Col.FieldName = "DEFBATCH";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Cess";
            Col.Footer = "";
            Col.FieldName = "CESS";
            // The values show three decimal places; for example, 2.5 displays as 2.500.
            Col.FormatString = "F3";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.Decimal;
            // Its header text comes from settings, like the tax column's header.
            Col.Header = Settings.Global.SpecialCessShort;
            Col.Footer = "";
            Col.FieldName = "SPLCESS";
            Col.FormatString = "F3";
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            Col.Hidden = true;
            GoodsGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "I";
            Col.Footer = "";
            Col.FieldName = "TAXINCLUDED";
            Col.Hidden = true;
            GoodsGrid.Columns.Add(Col);

            // The grid's rows come from the ONEX.GOODS table over the main database connection,
            // and the where-clauses and sort column set later apply to this source.
            GoodsGrid.BrowseData = new SQLBrowse(GoodsGrid, ConnectionString.Database, "ONEX.GOODS");
            // After each repaint, GridAfterPaint updates the button states for the current row.
            GoodsGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
            // Key presses go to ProcessKey first, which handles F2 here.
            GoodsGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            // Start is called last, after the columns, data source and hooks are all set.
            GoodsGrid.Start();
        }

        /// <summary>
        /// Sets the batch, barcode and item buttons from the current row's flags. When BATCH is
        /// "Y", the batch button is enabled and the barcode button disabled; any other value
        /// reverses this. ITEM "Y" enables the item button. With no rows, all three buttons are
        /// disabled. A missing field invalidates the window, which blocks every IsValid-guarded
        /// action afterwards.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            if (GoodsGrid.HasRows())
            {
                try
                {
                    FieldValue Field = GoodsGrid.GetCurrentFieldValue("BATCH");
                    if (Field.Present)
                    {
                        if (((string)Field.Value) == "Y")
                        {
                            BButton.IsEnabled = true;
                            BarButton.IsEnabled = false;
                        }
                        else
                        {
                            BButton.IsEnabled = false;
                            BarButton.IsEnabled = true;
                        }
                    }
                    else
                    {
                        // If BATCH is absent from the current row, the button states cannot be
                        // trusted, so the error goes to the catch block below, which invalidates
                        // the window.
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Field = GoodsGrid.GetCurrentFieldValue("ITEM");
                    if (Field.Present)
                    {
                        if (((string)Field.Value) == "Y")
                        {
                            IButton.IsEnabled = true;
                        }
                        else
                        {
                            IButton.IsEnabled = false;
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }                   
                }
                catch (Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            else
            {
                BButton.IsEnabled = false;
                IButton.IsEnabled = false;
                BarButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Returns true only for keys handled here, so the grid can apply its own handling to the
        /// rest.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Done = false;
            //Do any operation if you wish, but assign Done to true if any operations have been done.
            if (Key == Key.F2)
            {
                // F2 toggles between the two sort orders; for example, index 0 (name) becomes 1
                // (code). The index change raises Sort_Changed, which applies the sort to the
                // grid.
                SortOrder.SelectedIndex = (SortOrder.SelectedIndex == 0) ? 1 : 0;
                Done = true;
            }
            return Done;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        /// <summary>
        /// Builds the SQL condition for the selected group, or an empty string when Groups.ID is 0
        /// or less, meaning no group filter. For ID 7 with sub-groups ticked, the result is
        /// "(GOODSGROUP = 7 OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(7)))";
        /// unticked, it is "GOODSGROUP = 7". The ID is an int, so only digits are concatenated into
        /// the text.
        /// </summary>
        public string GetFilter()
        {
            string Result = "";
            if (Groups.ID > 0)
            {
                // IsChecked is a nullable bool, so a null (indeterminate) state counts as
                // unticked.
                if (SubGroup.IsChecked == true)
                {
                    // The parentheses keep the OR together when this clause is combined with other
                    // conditions.
                    Result = "(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                }
                else
                {
                    Result = "GOODSGROUP = " + Groups.ID.ToString();
                }
            }
            return Result;
        }

        /// <summary>
        /// Called by group and sub-group changes. It does nothing before the window has loaded, so
        /// events raised during InitializeComponent cannot reach an unstarted grid.
        /// </summary>
        public void SetFilter()
        {
            if (Started)
            {
                string Filters = GetFilter();
                if (!string.IsNullOrEmpty(Filters))
                {
                    GoodsGrid.AddWhere(FilterName, Filters);
                }
                else
                {
                    // With no group selected, the group clause is removed so that all groups are
                    // listed.
                    GoodsGrid.RemoveWhere(FilterName, true);
                }

                // Reset reloads the rows so the changed where-clauses take effect.
                GoodsGrid.Reset();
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
            // Shows the filter panel, whose SetFilter event arrives at SetFilter_SetFilter.
            Filter.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Applies the filter panel's condition under the "GF" key. The group filter stays as it
        /// is. Unlike SetFilter, this method does not check Started.
        /// </summary>
        private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
        {
            string Filters = Filter.GetFilter();
            if (string.IsNullOrEmpty(Filters))
            {
                GoodsGrid.RemoveWhere("GF", true);
            }
            else
            {
                GoodsGrid.AddWhere("GF", Filters);
            }

            GoodsGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Index 0 sorts by NAME and any other index sorts by CODE, followed by a reload. It is
        /// skipped before load, when StartGrid has already chosen the sort column from settings.
        /// </summary>
        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                if (SortOrder.SelectedIndex == 0)
                {
                    GoodsGrid.SetSortColumn("NAME");
                }
                else
                {
                    GoodsGrid.SetSortColumn("CODE");
                }
                GoodsGrid.Reset();
                PushFocus();
            }
        }

        /// <summary>
        /// The new record is given the selected group as ParentID, which is 0 or less when no group
        /// is chosen. The dialog sets Done and ID when it saves. The grid then moves to the new
        /// row, and TrySelect may close the window.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams Params = new IOParams();
                    Params.ParentID = Groups.ID;
                    NewGoods New = new NewGoods { Params = Params, Owner = this };
                    New.ShowDialog();
                    if (Params.Done)
                    {
                        LastID = Params.ID;
                        GoodsGrid.RepositionNew(Params.ID.ToString());
                        TrySelect();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Closes the window only when AutoSelect is on, the window is valid, the grid has rows,
        /// and the current row's ID equals LastID. If repositioning did not land on the new record,
        /// the window stays open.
        /// </summary>
        public void TrySelect()
        {
            if (AutoSelect && this.IsValid() && GoodsGrid.HasRows())
            {
                try
                {
                    FieldValue Field = GoodsGrid.GetCurrentFieldValue("ID");
                    if (Field.Present && ((int)Field.Value) == LastID)
                    {
                        this.Close();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
        }

        /// <summary>
        /// Passes the current ID to EditGoods. Only when the dialog reports Done is the current row
        /// reloaded, rather than the whole grid.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (GoodsGrid.HasRows())
                {
                    try
                    {
                        IOParams Params = new IOParams();
                        FieldValue Field = GoodsGrid.GetCurrentFieldValue("ID");
                        if (Field.Present)
                        {
                            Params.ID = (int)Field.Value;
                        }
                        else
                        {
                            // A missing ID field stops the edit before the dialog opens, and the
                            // catch block shows the error.
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        EditGoods New = new EditGoods { Params = Params, Owner = this };
                        New.ShowDialog();
                        
                        if (Params.Done)
                        {
                            //Just refresh the row being edited
                            GoodsGrid.RepositionRefresh();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Opens the property dialog for the current record, passing its name and ID. A missing
        /// field shows an error, and the dialog is not opened.
        /// </summary>
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (GoodsGrid.HasRows())
                {
                    try
                    {
                        int Goods = 0;
                        string Name = "";
                        FieldValue Field = GoodsGrid.GetCurrentFieldValue("ID");
                        if (Field.Present)
                        {
                            Goods = (int)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = GoodsGrid.GetCurrentFieldValue("NAME");
                        if (Field.Present)
                        {
                            Name = (string)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        PropertySystem.PropertyParams Params = new PropertySystem.PropertyParams(Name, "G", Goods, 0, 0);
                        PropertySystem.GetProperty GetProperty = new() { IOParams = Params, Owner = this };
                        GetProperty.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The goods tree opens as a modal dialog, and the list is not reloaded when it closes.
        /// </summary>
        private void Goods_Tree_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoodsTree GTree = new GoodsTree { Owner = this };
                GTree.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }

        /// <summary>
        /// Called at the end of almost every handler so that keyboard input, including F2, goes
        /// back to the grid after dialogs and filter changes.
        /// </summary>
        public void PushFocus()
        {
            GoodsGrid.Focus();
        }

        /// <summary>
        /// Copies ten fields of the current row into IOParams for BatchList: ID, NAME, UNIT,
        /// PRICETABLE, EXPDAYS, TYPE, MAINTAX, CESS, SPLCESS and TAXINCLUDED. Each field must be
        /// present, and each cast requires the value to have exactly that type. The first missing
        /// field or failed cast goes to the catch block, and BatchList does not open.
        /// </summary>
        private void Batch_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (GoodsGrid.HasRows())
                {
                    try
                    {
                        IOParams Params = new IOParams();
                        FieldValue Field = GoodsGrid.GetCurrentFieldValue("ID");
                        if (Field.Present)
                        {
                            Params.Goods = (int)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = GoodsGrid.GetCurrentFieldValue("NAME");
                        if (Field.Present)
                        {
                            Params.Name = (string)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = GoodsGrid.GetCurrentFieldValue("UNIT");
                        if (Field.Present)
                        {
                            Params.Unit = (int)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = GoodsGrid.GetCurrentFieldValue("PRICETABLE");
                        if (Field.Present)
                        {
                            Params.PCT = (int)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = GoodsGrid.GetCurrentFieldValue("EXPDAYS");
                        if (Field.Present)
                        {
                            Params.Expdays = (int)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = GoodsGrid.GetCurrentFieldValue("TYPE");
                        if (Field.Present)
                        {
                            Params.Type = (string)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = GoodsGrid.GetCurrentFieldValue("MAINTAX");
                        if (Field.Present)
                        {
                            Params.MainTax = (int)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = GoodsGrid.GetCurrentFieldValue("CESS");
                        if (Field.Present)
                        {
                            Params.Cess = (decimal)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = GoodsGrid.GetCurrentFieldValue("SPLCESS");
                        if (Field.Present)
                        {
                            Params.SpecialCess = (decimal)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = GoodsGrid.GetCurrentFieldValue("TAXINCLUDED");
                        if (Field.Present)
                        {
                            // Only the exact string "Y" means the tax is included; any other
                            // string gives false.
                            Params.TaxIncluded = ((string)Field.Value == "Y") ? true : false;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        BatchList Batches = new BatchList { Params = Params, Owner = this };
                        Batches.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Passes only the current record's ID, NAME and TYPE to ItemList. The dialog opens
        /// modally, and the grid is not refreshed when it closes.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (GoodsGrid.HasRows())
                {
                    try
                    {
                        IOParams Params = new IOParams();
                        FieldValue Field = GoodsGrid.GetCurrentFieldValue("ID");
                        if (Field.Present)
                        {
                            Params.Goods = (int)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = GoodsGrid.GetCurrentFieldValue("NAME");
                        if (Field.Present)
                        {
                            Params.Name = (string)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = GoodsGrid.GetCurrentFieldValue("TYPE");
                        if (Field.Present)
                        {
                            Params.Type = (string)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        ItemList Items = new ItemList { Params = Params, Owner = this };
                        Items.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Asks for confirmation, using the record's name, then runs ONEX.DELETEGOODS with the
        /// operator, session and goods ID as parameters. The row leaves the grid only when the
        /// command raised no error. If ID or NAME is missing, the method returns without any
        /// message.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && GoodsGrid.HasRows())
            {
                FieldValue FieldID = GoodsGrid.GetCurrentFieldValue("ID");
                FieldValue FieldName = GoodsGrid.GetCurrentFieldValue("NAME");
                if (FieldID.Present && FieldName.Present)
                {
                    string Message = (string)FieldName.Value + "\nAre you sure you want to delete this Item ?";
                    MessageBoxResult Result = MessageBox.Show(Message, this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (Result == MessageBoxResult.Yes)
                    {
                        ErrorReturnResult ErrorReturn = ErrorReturnResult.NoError;
                        int Goods = (int)FieldID.Value;
                        // Declared outside the try block so the finally block can pass it to
                        // CloseConnection, even when the failure happened before or during
                        // opening.
                        SqlConnection cn = null;
                        try
                        {
                            cn = ConnectionString.GetConnection();
                            SqlCommand cm = new("EXEC ONEX.DELETEGOODS @OPERATOR, @SESSION, @GOODS; ", cn);
                            // A timeout of 0 makes the command wait until the server finishes,
                            // however long the delete takes.
                            cm.CommandTimeout = 0;
                            cm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            cm.Parameters.AddWithValue("@SESSION", Settings.Session);
                            cm.Parameters.AddWithValue("@GOODS", Goods);
                            cm.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // ShowError's return value is kept, so any result other than NoError
                            // leaves the row in the grid.
                            ErrorReturn = ExceptionMessage.ShowError(ex, "Delete Item");
                        }
                        finally
                        {
                            ConnectionString.CloseConnection(cn);
                        }
                        if (ErrorReturn == ErrorReturnResult.NoError)
                        {
                            // Removes the deleted row from the grid, with no confirmation of the
                            // deletion shown to the user.
                            GoodsGrid.RepositionDelete();
                        }
                    }
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Builds a one-row table with INVTRANS 1, the current goods ID, its default batch from the
        /// hidden DEFBATCH column, and COUNT 0, and hands it to the barcode printing dialog. Both
        /// ID and DEFBATCH must be present, or an error is shown instead.
        /// </summary>
        private void Print_Labels(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && GoodsGrid.HasRows())
            {
                try
                {
                    int Goods = 0;
                    int Batch = 0;
                    FieldValue Field = GoodsGrid.GetCurrentFieldValue("ID");
                    if (Field.Present)
                    {
                        Goods = (int)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Field = GoodsGrid.GetCurrentFieldValue("DEFBATCH");
                    if (Field.Present)
                    {
                        Batch = (int)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    DataTable Print = new DataTable();
                    DataColumn Column;

                    // Type.GetType("System.Int32") gives the int type, so all four columns hold
                    // 32-bit integers.
                    Column = new DataColumn("INVTRANS", System.Type.GetType("System.Int32"));
                    Print.Columns.Add(Column);

                    Column = new DataColumn("GOODS", System.Type.GetType("System.Int32"));
                    Print.Columns.Add(Column);

                    Column = new DataColumn("BATCH", System.Type.GetType("System.Int32"));
                    Print.Columns.Add(Column);

                    Column = new DataColumn("COUNT", System.Type.GetType("System.Int32"));
                    Print.Columns.Add(Column);

                    DataRow p = Print.NewRow();
                    p["INVTRANS"] = 1;
                    p["GOODS"] = Goods;
                    p["BATCH"] = Batch;
                    p["COUNT"] = 0;
                    Print.Rows.Add(p);
                    Printing.PrintBarcode Barcode = new Printing.PrintBarcode { P = Print, Owner = this };
                    Barcode.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }
    }
}

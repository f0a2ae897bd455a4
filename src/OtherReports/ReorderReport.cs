/*
 * Shows a reorder report for one location and report date. RORGrid browses ONEX.GOODS through
 * SQLBrowse, and most of its level, stock and variance columns are SQL expressions built by the
 * Get* methods from Location, ReportDate, the Unit check box and Goods. Goods is the shared switch
 * between views: it stays 0 while the main grid is in use. Batch_Click and CV_Click set it to the
 * current row's ID before opening the batch panel (RORBGrid over ONEX.BATCH) or the
 * vendor/customer panel (CVGrid over the in-memory table T), and the Close handlers set it back to
 * 0. Location, date and unit changes rebuild the column expressions through ResetColumnFields,
 * while category, filter-panel and sort changes alter the grid's where clauses or sort column and
 * reset it. Window_Loaded must build T and start all three grids before Started is set, since most
 * handlers do nothing until then.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using Microsoft.Data.SqlClient; 

namespace Dorleno.OtherReports
{
    public partial class ReorderReport : Window
    {
        /// <summary>
        /// Name of the item whose batches or parties are shown; it is used only for the panel
        /// captions and is cleared together with Goods.
        /// </summary>
        string GoodsName = "";
        /// <summary>
        /// ID of the item opened in the batch or vendor/customer panel, or 0 when neither panel is
        /// open. The Get* expression builders and CV_Refresh read it, so it must be set before
        /// SetBatchFilter or a refresh runs and reset to 0 when a panel closes.
        /// </summary>
        int Goods = 0;
        /// <summary>
        /// Location used in every built SQL expression and in CV_Refresh; it starts from
        /// Settings.Location and changes only through SetLocation.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Alert colours for a negative variance cell, one instance per grid: GridRowColor for
        /// RORGrid and BGridRowColor for RORBGrid.
        /// </summary>
        public DGridRowColor GridRowColor, BGridRowColor;
        /// <summary>
        /// In-memory source for CVGrid; its columns come from BuildTable and must match the column
        /// names selected in CV_Refresh.
        /// </summary>
        System.Data.DataTable T;
        /// <summary>
        /// Set at the end of Window_Loaded; handlers check it so that events raised during setup,
        /// such as the SortOrder change at the start of Window_Loaded, do not reset grids that are
        /// not started yet.
        /// </summary>
        bool Started;

        public ReorderReport()
        {
            InitializeComponent();
            // Shared window settings are applied only after InitializeComponent has created the
            // XAML content.
            CommonProperties.SetWindowProperties(this);
        }

        // ----------------------------
        // * Window Event Handlers *
        // ----------------------------

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Maps the goods sort setting to the combo box: "N" selects Name (index 0) and
            // anything else selects Code (index 1), the reverse of the mapping in Sort_Changed.
            // Sort_Changed fires here but returns early because Started is still false.
            SortOrder.SelectedIndex = Settings.GoodsSort == "N" ? 0 : 1;
            try
            {
                // The default start date for the vendor/customer panel is one year before today,
                // but never earlier than Settings.Global.StartAllDate. If records start only 100
                // days ago, that later date is used.
                DateTime D = DateTime.Now.GetJustDate().AddDays(-365);
                D =  (D > Settings.Global.StartAllDate.Value ? D : Settings.Global.StartAllDate.Value);
                SDate.OriginalDate = D;
                LocationName.Text = Settings.Global.LocationName;
                VLocationName.Text = Settings.Global.LocationName;
                // The right-click menu on the location icon is added before the grids start.
                AddContextMenu();
                // Both row-colour objects target only the VARIANCE column and switch on both the
                // foreground and background alert colours; RowColor and BRowColor hand them back
                // per cell.
                GridRowColor = new DGridRowColor();
                GridRowColor.Targets.Add("VARIANCE");
                GridRowColor.ForeColor = true;
                GridRowColor.Foreground = DGridColors.AlertForeground;
                GridRowColor.BackColor = true;
                GridRowColor.Background = DGridColors.AlertBackground;
                BGridRowColor = new DGridRowColor();
                BGridRowColor.Targets.Add("VARIANCE");
                BGridRowColor.ForeColor = true;
                BGridRowColor.Foreground = DGridColors.AlertForeground;
                BGridRowColor.BackColor = true;
                BGridRowColor.Background = DGridColors.AlertBackground;
                // Order matters: T must exist before StartCVGrid passes it to BrowseTable.
                BuildTable();
                StartGrid();
                StartRORBGrid();
                StartCVGrid();
            }
            catch (Exception E)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(E, this.Title);
            }
            // These lines run whether or not setup failed: the filter panel and both overlay
            // panels start hidden, which leaves the main grid in view.
            Filter.Visibility = Visibility.Collapsed;
            BBorder.Visibility = Visibility.Collapsed;
            CVBorder.Visibility = Visibility.Collapsed;
            PushFocus();
            // Set last, so location, filter, sort, date and unit changes reach the grids only from
            // this point.
            Started = true;
        }

        public void BuildTable()
        {
            // Creates the empty in-memory table for the vendor/customer view. Rows are added only
            // by CV_Refresh and cleared by CV_Click and CV_Refresh.
            T = new System.Data.DataTable();
            DataColumn C = new DataColumn("NAME", typeof(String));
            T.Columns.Add(C);
            C = new DataColumn("TIMES", typeof(Int32));
            T.Columns.Add(C);
            C = new DataColumn("QUANTITY", typeof(Decimal));
            T.Columns.Add(C);
            C = new DataColumn("AMOUNT", typeof(Decimal));
            T.Columns.Add(C);
            C = new DataColumn("DISCOUNT", typeof(Decimal));
            T.Columns.Add(C);
        }

        /// <summary>
        /// A left click on the location icon opens the same selection dialog as the context menu.
        /// </summary>
        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        private void GetLocation()
        {
            // The current Location is passed in as the ID so the dialog starts from it; after the
            // dialog closes, SetLocation reads the ID and Name from this same object.
            ReturnValue RetParams = new ReturnValue();
            Locations.LocationSelection LS = new Locations.LocationSelection();
            RetParams.ID = Location;
            LS.RetParams = RetParams;
            LS.Owner = this;
            // The dialog is modal, so the Cancelled check below runs only after it closes.
            LS.ShowDialog();
            if (RetParams.Cancelled == false)
            {
                SetLocation(RetParams);
            }
        }

        /// <summary>
        /// Updates the location and both labels (main bar and vendor/customer panel). It then
        /// resets the category filter and rebuilds the column expressions, because every computed
        /// column embeds the location ID as a literal.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
            VLocationName.Text = R.Name;
            SetFilter();
            RefreshColumns();
        }

        private void AddContextMenu()
        {
            // Inside this method the local MenuItem named Location hides the Location field.
            FontFamilyConverter FC = new FontFamilyConverter();
            ContextMenu C = new ContextMenu();
            MenuItem Location = new MenuItem();
            Location.Header = "Select a Location";
            Location.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            // Menu_Click dispatches on this Tag value, so the two strings must stay equal.
            Location.Tag = "Select";
            Location.Click += Menu_Click;
            C.Items.Add(Location);
            ChangeLocation.ContextMenu = C;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem M = (MenuItem)sender;
            if ((string)M.Tag == "Select")
            {
                GetLocation();
            }
        }

        private void StartWait()
        {
            // Disables the whole window while a query runs, so no other handler can change Goods
            // or Location mid-query. StopWait re-enables it and is called from a finally block.
            IsEnabled = false;
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
        }

        private void StopWait()
        {
            Message.Visibility = Visibility.Collapsed;
            Wait.StopWait();
            IsEnabled = true;
        }

        // -------------------
        // * DGrid Functions *
        // -------------------
        // ----------------------------
        // * Reorder Grid Definitions *
        // ----------------------------

        // --------------------------------
        // * Define and Start Grid Events *
        // --------------------------------
        public void StartGrid()
        {
            // Defines the main grid's columns over ONEX.GOODS. Columns with a Function are SQL
            // expressions evaluated per row. Those that also have a FunctionDelegate keep the
            // builder method, so the expression can be rebuilt when the location, date, unit or
            // Goods changes.
            DGridColumn C = null;

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            // Exactly one of NAME or CODE becomes the sort column, following the same setting that
            // chose SortOrder's index.
            if (Settings.GoodsSort == "N")
            {
                C.IsSortColumn = true;
            }
            C.FillGrid = true;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Code";
            C.Footer = "";
            C.FieldName = "CODE";
            if (Settings.GoodsSort == "C")
            {
                C.IsSortColumn = true;
            }
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.IconBox, RORGrid);
            C.Header = "T";
            C.Footer = "";
            C.ToolTip = "Goods or Service";
            C.FieldName = "ICON";
            // Turns the TYPE code into the icon key: 'G' gives Goods, 'S' gives Service, and any
            // other value gives None.
            C.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, RORGrid);
            C.Header = "B";
            C.ToolTip = "Use Batches";
            C.Footer = "";
            C.FieldName = "BATCH";
            // Flag columns hold text; only "Y" shows as checked, so "N", null or any other text
            // reads as unchecked. The same delegate is used for every check box column below.
            C.GetBool = delegate (string b) { return b == "Y" ? true : false; };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, RORGrid);
            C.Header = "S";
            C.ToolTip = "Serial Numbered";
            C.Footer = "";
            C.FieldName = "ITEM";
            C.GetBool = delegate (string b) { return b == "Y" ? true : false; };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.String;
            C.Header = "HSN";
            C.ToolTip = "HSN or SAC";
            C.Footer = "";
            C.FieldName = "HSNNAME";
            C.Function = "ONEX.GETHSN(HSN) AS HSNNAME";
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.String;
            // The header text is the configured tax system name.
            C.Header = Settings.Global.TaxSystem;
            C.Footer = "";
            C.FieldName = "TNAME";
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            C.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, RORGrid);
            C.Header = "I";
            C.ToolTip = "Included in\nInventory Value";
            C.Footer = "";
            C.FieldName = "INVENTORY";
            C.GetBool = delegate (string b) { return b == "Y" ? true : false; };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Category";
            C.Footer = "";
            C.FieldName = "GNAME";
            C.Function = "ONEX.GETGOODSGROUP (GOODSGROUP)";
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Company";
            C.ToolTip = "Manufacturer";
            C.Footer = "";
            C.FieldName = "MNAME";
            C.Function = "ONEX.GETGOODSSHORTCOMPANY (ID) AS MNAME";
            RORGrid.Columns.Add(C);


            C = new DGridColumn(DGridColumnType.CheckBox, RORGrid);
            C.Header = "V";
            C.Footer = "";
            C.ToolTip = "Variable\nConversion Factor";
            C.FieldName = "VARCON";
            // Items whose BATCH is 'N' always show 'N' here; ONEX.VARCON is called only for the
            // other items.
            C.Function = "IIF(BATCH = 'N', 'N', ONEX.VARCON(ID)) AS VARCON";
            C.GetBool = delegate (string b) { return b == "Y" ? true : false; };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Unit";
            C.Footer = "";
            C.FieldName = "UNITNAME";
            // Function is the expression at start-up, and FunctionDelegate is the builder kept for
            // later rebuilds, so both are set.
            C.Function = GetUnit();
            C.FunctionDelegate = GetUnit;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, RORGrid);
            C.Header = "R";
            C.ToolTip = "Reorder Level\nfor " + Settings.BatchesCaption + " only";
            C.Footer = "";
            // GridAfterPaint reads this flag for the current row to decide whether the Batches
            // button is enabled.
            C.FieldName = "BREORDER";
            C.GetBool = delegate (string b) { return b == "Y" ? true : false; };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, RORGrid);
            C.Header = "M";
            C.ToolTip = "Reorder Level\nSaved Manually";
            C.Footer = "";
            C.FieldName = "REOM";
            C.Function = GetReoManual();
            C.FunctionDelegate = GetReoManual;
            C.GetBool = delegate (string b) { return b == "Y" ? true : false; };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Reorder";
            C.Footer = "";
            C.ToolTip = "Reorder Level";
            C.FieldName = "ROL";
            C.FormatString = Settings.Global.QuantityFormat;
            // Example with Location 3, Unit unchecked and Goods 0: ONEX.GETREO('R', 'D', 3, ID,
            // 0).
            C.Function = GetReo();
            C.FunctionDelegate = GetReo;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Stock";
            C.Footer = "";
            C.ToolTip = "Stock\nas on Report Date";
            C.FieldName = "STOCK";
            C.FormatString = Settings.Global.QuantityFormat;
            C.Function = GetStock();
            C.FunctionDelegate = GetStock;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RORGrid.Columns.Add(C);
            

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Variance";
            C.Footer = "";
            C.ToolTip = "Variance in %";
            // RowColor colours this cell when its value is below zero; the cast there expects a
            // decimal value.
            C.FieldName = "VARIANCE";
            C.FormatString = "F2";
            C.Function = GetVariance();
            C.FunctionDelegate = GetVariance;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "Lead";
            C.ToolTip = "Lead Time in Days";
            C.Footer = "";
            C.FieldName = "REOL";
            C.Function = GetLead();
            C.FunctionDelegate = GetLead;
            C.CoerceInteger = Utility.CoerceInteger;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Safety";
            C.Footer = "";
            C.ToolTip = "Safety Level";
            C.FieldName = "SOL";
            C.FormatString = Settings.Global.QuantityFormat;
            C.Function = GetSafety();
            C.FunctionDelegate = GetSafety;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Minimum";
            C.Footer = "";
            C.ToolTip = "Minimum Level";
            C.FieldName = "NOL";
            C.FormatString = Settings.Global.QuantityFormat;
            C.Function = GetMinimum();
            C.FunctionDelegate = GetMinimum;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            // Hidden primary key; Batch_Click and CV_Click read it to set Goods.
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "GID";
            C.Footer = "";
            C.FieldName = "GOODSGROUP";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "UNIT";
            C.Footer = "";
            C.FieldName = "UNIT";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "PCT";
            C.Footer = "";
            C.FieldName = "PRICETABLE";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Type";
            C.Footer = "";
            C.FieldName = "TYPE";
            C.Hidden = true;
            RORGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Div";
            C.Footer = "";
            C.FieldName = "DIVISION";
            C.Function = "ONEX.GETUNIT (UNIT, 'D')";
            C.Hidden = true;
            RORGrid.Columns.Add(C);

            

            // The grid reads ONEX.GOODS through SQLBrowse, and where clauses added later with
            // AddWhere narrow this source.
            RORGrid.BrowseData = new SQLBrowse(RORGrid, ConnectionString.Database, "ONEX.GOODS");
            // Hooks: GridAfterPaint updates the Batches button, ProcessKey handles F2, and
            // RowColor highlights a negative variance.
            RORGrid.AfterPaintAction = this.GridAfterPaint;
            RORGrid.ProcessKey = this.ProcessKey;
            RORGrid.GetRowColor = this.RowColor;
            RORGrid.Start();
        }

        public void GridAfterPaint(DGrid Grid)
        {
            // With no rows there is no current item, so the Batches button is disabled.
            if (RORGrid.HasRows())
            {
                try
                {
                    // The Batches button is enabled only when the current item's BREORDER flag is
                    // "Y". A missing field is raised as a read error and shown to the user.
                    FieldValue F = RORGrid.GetCurrentFieldValue("BREORDER");
                    if (F.Present)
                    {
                        if ((string)F.Value == "Y")
                        {
                            BButton.IsEnabled = true;
                        }
                        else
                        {
                            BButton.IsEnabled = false;
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception E)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(E, this.Title);
                }
            }
            else
            {
                BButton.IsEnabled = false;
            }
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;
            DGridColumn C = Grid.ActiveColumns[Grid.CurrentColumn];
            // F2 flips the sort between Name and Code; the SelectionChanged event then runs
            // Sort_Changed, which resets the grid. Returning true marks the key as handled, and
            // all other keys return false.
            if (Key == Key.F2)
            {
                SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
                Processed = true;
            }
            return Processed;
        }

        public DGridRowColor RowColor(Object o, DGridColumn column)
        {
            // Only the VARIANCE cell of a row is coloured; returning null leaves other cells and
            // non-negative variances in the default colours. For example, a variance of -12.50
            // gets the alert colours and 0 does not.
            DataRow R = (DataRow)o;
            if (column.FieldName == "VARIANCE")
            {
                decimal D = R["VARIANCE"] != DBNull.Value ? (decimal)R["VARIANCE"] : 0;
                if (D < 0.0m)
                {
                    return GridRowColor;
                }
            } 
            return null;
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
        /// Builds the category condition under its own key "GG", separate from the filter panel's
        /// "GF", so both conditions can apply together.
        /// </summary>
        public void SetFilter()
        {
            if (Started)
            {
                string Where;
                // A category ID of 0 or less means no category is chosen, so the condition is
                // removed.
                if (Groups.ID > 0)
                {
                    Where = "GOODSGROUP = " + Groups.ID.ToString();
                    if (SubGroup.IsChecked ?? false)
                    {
                        // With subcategories, ID 7 gives "(GOODSGROUP = 7 OR GOODSGROUP IN (SELECT
                        // ID FROM ONEX.GOODSGROUPCHILDREN(7)))". The outer parentheses keep the OR
                        // together when it is combined with other conditions.
                        Where = "(GOODSGROUP = " + Groups.ID.ToString() +
                        " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                    }
                    RORGrid.AddWhere("GG", Where);
                }
                else
                {
                    RORGrid.RemoveWhere("GG", true);
                }
                // Reset reloads the grid so that the changed where clauses take effect.
                RORGrid.Reset();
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

        private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
        {
            // An empty filter from the panel removes the "GF" condition instead of adding an empty
            // one.
            string Where = Filter.GetFilter();
            if (String.IsNullOrEmpty(Where))
            {
                RORGrid.RemoveWhere("GF", true);
            }
            else
            {
                RORGrid.AddWhere("GF", Where);
            }
            RORGrid.Reset();
            PushFocus();
        }

        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                // Index 0 is Name and index 1 is Code, matching the order of the ComboBox items.
                if (SortOrder.SelectedIndex == 0)
                {
                    RORGrid.SetSortColumn("NAME");
                }
                else
                {
                    RORGrid.SetSortColumn("CODE");
                }
                RORGrid.Reset();
                PushFocus();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            RORGrid.Focus();
        }

        public void PushBatchFocus()
        {
            RORBGrid.Focus();
        }

        public void PushCVFocus()
        {
            CVGrid.Focus();
        }


        // ---------------------------
        // * Batch Grid Definitions *
        // ---------------------------
        public void StartRORBGrid()
        {
            // Defines the batch grid over ONEX.BATCH. It starts unfiltered at load, and
            // SetBatchFilter limits it to one item each time the panel opens.
            DGridColumn C = null;

            C = new DGridColumn(DGridColumnType.TextBox, RORBGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            // Batch sort setting "N" sorts by name, and "E" sorts by the hidden DATESORT column
            // defined further down.
            if (Settings.BatchSort == "N")
            {
                C.IsSortColumn = true;
            }
            C.FillGrid = true;
            RORBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORBGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Code";
            C.Footer = "";
            C.FieldName = "CODE";
            RORBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORBGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "M. Date";
            C.ToolTip = "Date of Manufacture";
            C.Footer = "";
            C.FieldName = "MAN";
            C.Function = "MANDATE AS MAN";
            // The month-year and year-month date settings show only the month and year; any other
            // setting uses the country's date format. The expiry column below repeats this choice.
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    C.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    C.FormatString = "yyyy-MM";
                    break;
                default:
                    C.FormatString = Settings.Country.DateFormat;
                    break;
            }
            // Shown only when manufacture dates are in use; in the same way, the expiry column
            // depends on Settings.UseExpiry.
            if (!Settings.UseManDate)
            {
                C.Hidden = true;
            }
            RORBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORBGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "Expiry";
            C.ToolTip = "Date of Expiry";
            C.Footer = "";
            C.FieldName = "EXP";
            C.Function = "EXPDATE AS EXP";
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    C.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    C.FormatString = "yyyy-MM";
                    break;
                default:
                    C.FormatString = Settings.Country.DateFormat;
                    break;
            }
            if (!Settings.UseExpiry)
            {
                C.Hidden = true;
            }
            RORBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORBGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Conversion";
            C.Footer = "";
            C.ToolTip = "Conversion Factor";
            C.FieldName = "CONVERSION";
            C.FormatString = "F3";
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            C.Hidden = true;
            RORBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORBGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Reorder";
            C.Footer = "";
            C.ToolTip = "Reorder Level";
            C.FieldName = "ROL";
            C.FormatString = Settings.Global.QuantityFormat;
            // Built while Goods is still 0, so the expression starts in main-grid form, and
            // SetBatchFilter rebuilds it after Goods is set. Example with Goods 42, Location 3 and
            // Unit checked: ONEX.GETREO('R', 'U', 3, 42, ID), where ID is the batch row's ID.
            C.Function = GetReo();
            C.FunctionDelegate = GetReo;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RORBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORBGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Stock";
            C.Footer = "";
            C.ToolTip = "Stock\nas on Report Date";
            C.FieldName = "STOCK";
            C.FormatString = Settings.Global.QuantityFormat;
            C.Function = GetStock();
            C.FunctionDelegate = GetStock;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RORBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORBGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Variance";
            C.Footer = "";
            C.ToolTip = "Variance in %";
            C.FieldName = "VARIANCE";
            C.FormatString = "F2";
            C.Function = GetVariance();
            C.FunctionDelegate = GetVariance;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RORBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORBGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "Lead";
            C.ToolTip = "Lead Time in Days";
            C.Footer = "";
            C.FieldName = "REOL";
            C.Function = GetLead();
            C.FunctionDelegate = GetLead;
            C.CoerceInteger = Utility.CoerceInteger;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RORBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORBGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Safety";
            C.Footer = "";
            C.ToolTip = "Safety Level";
            C.FieldName = "SOL";
            C.FormatString = Settings.Global.QuantityFormat;
            C.Function = GetSafety();
            C.FunctionDelegate = GetSafety;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RORBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORBGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Minimum";
            C.Footer = "";
            C.ToolTip = "Minimum Level";
            C.FieldName = "NOL";
            C.FormatString = Settings.Global.QuantityFormat;
            C.Function = GetMinimum();
            C.FunctionDelegate = GetMinimum;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RORBGrid.Columns.Add(C);


            C = new DGridColumn(DGridColumnType.TextBox, RORBGrid);
            C.DataType = DGridDataType.String;
            C.Header = "ED";
            C.Footer = "";
            C.FieldName = "DATESORT";
            if (Settings.BatchSort == "E")
            {
                C.IsSortColumn = true;
            }
            C.Hidden = true;
            RORBGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, RORBGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            RORBGrid.Columns.Add(C);

            RORBGrid.BrowseData = new SQLBrowse(RORBGrid, ConnectionString.Database, "ONEX.BATCH");
            // Uses BRowColor so that a negative variance gets the batch grid's own colour object.
            RORBGrid.GetRowColor = this.BRowColor;
            RORBGrid.Start();
        }

        public DGridRowColor BRowColor(Object o, DGridColumn column)
        {
            DataRow R = (DataRow)o;
            if (column.FieldName == "VARIANCE")
            {
                decimal D = R["VARIANCE"] != DBNull.Value ? (decimal)R["VARIANCE"] : 0;
                if (D < 0.0m)
                {
                    return BGridRowColor;
                }
            }
            return null;
        }

        /// <summary>
        /// Unit checked passes 'U' and unchecked passes 'D'. The same switch appears in every
        /// builder below, so toggling Unit needs the columns rebuilt, which Unit_Clicked does.
        /// </summary>
        public string GetUnit()
        {
            return "ONEX.GETMUNIT(UNIT, '"+(Unit.IsChecked.Value ? "U" : "D")+"')";
        }

        private string GetReoManual()
        {
            return "ONEX.GETREOMANUAL(" + Location.ToString() + ", ID, 0) AS REOM";
        }

        /// <summary>
        /// When Goods is 0, the expression runs per goods row, with that row's ID and 0 as the last
        /// two arguments. When Goods is set (batch panel), the goods ID is fixed as a literal and
        /// the batch row's ID fills the last argument. The first argument selects the level: 'R'
        /// here, 'S' in GetSafety and 'N' in GetMinimum.
        /// </summary>
        public string GetReo()
        {
            return "ONEX.GETREO('R', '" + (Unit.IsChecked.Value ? "U" : "D")+ "', " + Location.ToString() + 
                ", " + (this.Goods == 0 ? "ID" : this.Goods.ToString()) + ", " + (this.Goods == 0 ? "0" : "ID") + ")";
        }

        /// <summary>
        /// Uses the same goods/row argument switch as GetReo, but with no level or unit argument.
        /// </summary>
        public string GetLead()
        {
            return "ONEX.GETREOLEAD(" + Location.ToString() + ", " + 
                (this.Goods == 0 ? "ID" : this.Goods.ToString()) + ", " + (this.Goods == 0 ? "0" : "ID") + ")";
        }

        public string GetSafety()
        {
            return "ONEX.GETREO('S', '" + (Unit.IsChecked.Value ? "U" : "D") + "', " + Location.ToString() + 
                ", " + (this.Goods == 0 ? "ID" : this.Goods.ToString()) + ", " + (this.Goods == 0 ? "0" : "ID") + ")";
        }

        public string GetMinimum()
        {
            return "ONEX.GETREO('N', '" + (Unit.IsChecked.Value ? "U" : "D") + "', " + Location.ToString() + 
                ", " + (this.Goods == 0 ? "ID" : this.Goods.ToString()) + ", " + (this.Goods == 0 ? "0" : "ID") + ")";
        }

        /// <summary>
        /// The report date is embedded as an SQL date literal, so a new date needs a column
        /// rebuild, which Date_Changed triggers. Example: Goods 0, Location 3 and Unit unchecked
        /// give ONEX.GOODSDAYSTOCK(3, ID, 0, 'date', 'D').
        /// </summary>
        public string GetStock()
        {
            string AsOnDate = ReportDate.Date.Value.GetJustDateSQL();
            return "ONEX.GOODSDAYSTOCK(" + Location.ToString() + ", " + 
                (this.Goods == 0 ? "ID" : this.Goods.ToString()) + ", " + (this.Goods == 0 ? "0" : "ID") + 
                ", '" + AsOnDate + "', '" + (Unit.IsChecked.Value ? "U" : "D") + "')";
        }

        /// <summary>
        /// Takes the same arguments in the same order as GetStock; its result drives the alert
        /// colouring in RowColor and BRowColor.
        /// </summary>
        public string GetVariance()
        {
            string AsOnDate = ReportDate.Date.Value.GetJustDateSQL();
            return "ONEX.ROVARIANCE(" + Location.ToString() + ", " + 
                (this.Goods == 0 ? "ID" : this.Goods.ToString()) + ", " + (this.Goods == 0 ? "0" : "ID") + 
                ", '" + AsOnDate + "', '" + (Unit.IsChecked.Value ? "U" : "D") + "')";
        }

        private void Batch_Click(object sender, RoutedEventArgs e)
        {
            // Needs a valid window and a current row; otherwise focus simply returns to the main
            // grid.
            if (this.IsValid() && RORGrid.HasRows())
            {
                try
                {
                    FieldValue F = RORGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        // Goods is set first because SetBatchFilter and the batch columns'
                        // expression builders read it.
                        Goods = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    
                    F = RORGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                    {
                        GoodsName = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    BMCaption.Text = "Item : " + GoodsName;
                    BBorder.Visibility = Visibility.Visible;
                    // Disabling the main panel keeps the current item fixed while the batch panel
                    // is open.
                    GridPanel.IsEnabled = false;
                    SetBatchFilter();
                    PushBatchFocus();
                }
                catch (Exception E)
                {
                    // On a read failure Goods goes back to 0 so the expression builders stay in
                    // main-grid form.
                    Goods = 0;
                    GoodsName = "";
                    ExceptionMessage.ShowError(E, this.Title);
                    PushFocus();
                }
            }
            else
            {
                PushFocus();
            }
        }

        private void Batch_Close(object sender, RoutedEventArgs e)
        {
            // Clearing Goods returns the builders to main-grid form before the main grid is
            // refreshed.
            Goods = 0;
            GoodsName = "";
            BBorder.Visibility = Visibility.Collapsed;
            GridPanel.IsEnabled = true;
            RORGrid.RepositionRefresh();
            PushFocus();
        }

        private void SetBatchFilter()
        {
            // Example: Goods 42 gives "GOODS  = 42" under the key "GD".
            string Where = "GOODS  = " + this.Goods.ToString();
            RORBGrid.AddWhere("GD", Where);
            // The grid is reset with the new condition, its column expressions are rebuilt with
            // the new Goods, and it is reset again so that it loads with those expressions.
            RORBGrid.Reset();
            RORBGrid.ResetColumnFields();
            RORBGrid.Reset();
        }

        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            RefreshColumns();
        }

        private void Unit_Clicked(object sender, RoutedEventArgs e)
        {
            RefreshColumns();
        }

        /// <summary>
        /// Location, report date and unit are all embedded as literals in the computed columns, so
        /// a change to any of them means rebuilding the column expressions and refreshing. Before
        /// Started is set, this step is skipped.
        /// </summary>
        private void RefreshColumns()
        {
            if (Started)
            {
                RORGrid.ResetColumnFields();
                RORGrid.RepositionRefresh();
                PushFocus();
            }
        }

        // -------------------------------
        // * CV Grid Definitions *
        // -------------------------------
        public void StartCVGrid()
        {
            // Defines the vendor/customer grid; its field names match T's columns from BuildTable.
            DGridColumn C = null;

            C = new DGridColumn(DGridColumnType.TextBox, CVGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.FieldName = "NAME";
            C.FillGrid = true;
            CVGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CVGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "#";
            C.Footer = "";
            C.ToolTip = "Count of Invoices";
            C.FieldName = "TIMES";
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            CVGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CVGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Quantity";
            C.Footer = "";
            C.FieldName = "QUANTITY";
            C.FormatString = Settings.Global.QuantityFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            CVGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CVGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.Footer = "";
            C.FieldName = "AMOUNT";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            CVGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, CVGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Discount";
            C.Footer = "";
            C.FieldName = "DISCOUNT";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = Utility.CoerceDecimal;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            CVGrid.Columns.Add(C);


            // BrowseTable reads from T in memory, so CVGrid shows whatever rows CV_Refresh last
            // placed there.
            CVGrid.BrowseData = new BrowseTable(CVGrid, T);
            CVGrid.Start();
        }

        private void CV_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same guard and ID/NAME reads as Batch_Click, but opens the vendor/customer
            // panel instead.
            if (this.IsValid() && RORGrid.HasRows())
            {
                try
                {
                    FieldValue F = RORGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        // CV_Refresh passes this value as the @GOODS parameter.
                        Goods = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    F = RORGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                    {
                        GoodsName = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    VCaption.Text = "Item : " + GoodsName;
                    // Rows from a previous item are cleared, and the panel stays empty until
                    // Refresh is pressed.
                    T.Rows.Clear();
                    CVBorder.Visibility = Visibility.Visible;
                    GridPanel.IsEnabled = false;
                    CVGrid.Reset();
                }
                catch (Exception E)
                {
                    Goods = 0;
                    GoodsName = "";
                    ExceptionMessage.ShowError(E, this.Title);
                    PushFocus();
                }
            }
            else
            {
                PushFocus();
            }
        }

        /// <summary>
        /// An async void event handler; all failures are caught inside and shown, so none escape
        /// the handler.
        /// </summary>
        private async void CV_Refresh(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;
            try
            {
                this.StartWait();
                // T is cleared before the query, so after an error the grid shows no rows rather
                // than the previous ones.
                T.Rows.Clear();
                // The Cash and sort choices are spliced into the text, and all other values are
                // parameters. Example: Cash unchecked and By Quantity give "... WHERE A.CASH = 'N'
                // ORDER BY V.QUANTITY DESC;". The selected column names must match T's columns.
                string Sql = "SELECT A.NAME, V.TIMES, V.QUANTITY, V.AMOUNT, V.DISCOUNT FROM " +
                    "(SELECT * FROM ONEX.TOPVENDORS(@LOCATION, @GOODS, @BATCH, @DOCUMENT, @DATE)) AS V INNER JOIN " +
                    "ONEX.ACCOUNT AS A ON A.ID = V.ACCOUNT " +
                    (Cash.IsChecked.Value ? "" : "WHERE A.CASH = 'N' ") + "ORDER BY " +
                    (RCount.IsChecked.Value ? "V.TIMES" : "V.QUANTITY") + " DESC;";
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(Sql, Connection);
                // A timeout of 0 lets the command run with no time limit.
                Command.CommandTimeout = 0;
                Command.Parameters.AddWithValue("@LOCATION", Location);
                Command.Parameters.AddWithValue("@GOODS", this.Goods);
                // Always 0 here, since the query is run for the item as a whole.
                Command.Parameters.AddWithValue("@BATCH", 0);
                // Vendors are read from purchase invoices and customers from sales invoices.
                Command.Parameters.AddWithValue("@DOCUMENT", RVendor.IsChecked.Value ? (int)DocumentType.PurchaseInvoice : (int)DocumentType.SalesInvoice);
                // The start of the period comes from the panel's Since date, which Window_Loaded
                // sets by default.
                Command.Parameters.AddWithValue("@DATE", SDate.Date.Value.GetJustDate());
                // The fetched table is passed to Utility.CopyTable with T as the target, and
                // CVGrid keeps reading from T.
                Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(Command)), T);
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, this.Title);
            }
            finally
            {
                // Runs even when the query fails, so the connection is always closed and the
                // window re-enabled.
                ConnectionString.CloseConnection(Connection);
                this.StopWait();
            }
            // Reset runs after the finally block so that the grid reflects T in every case.
            CVGrid.Reset();
            PushCVFocus();
        }

        private void CV_Close(object sender, RoutedEventArgs e)
        {
            // Same teardown as Batch_Close: Goods goes back to 0, the overlay is hidden, and the
            // main panel is re-enabled and refreshed.
            Goods = 0;
            GoodsName = "";
            CVBorder.Visibility = Visibility.Collapsed;
            GridPanel.IsEnabled = true;
            RORGrid.RepositionRefresh();
            PushFocus();
        }
    }
}

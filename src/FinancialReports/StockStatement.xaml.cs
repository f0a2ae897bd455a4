/*
 * Shows a stock statement in a grid: opening and closing quantity and value for each goods item,
 * either as a flat list or nested under goods groups, with a total row at the end. On load the
 * window builds the in-memory table T, binds it to the grid, then calls StockValueAsync.
 * StockValueAsync reads the group tree into Groups and per-goods stock totals into Inventory, then
 * fills T on a worker task through BuildReport, ExpandGroup and ListGoods. Location and
 * StockListOptions change only the fields here and take effect on the next refresh. Pressing Enter
 * on a goods row loads its batches and opens a stores ledger dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Data.SqlClient;

namespace Dorleno.FinancialReports
{
    public partial class StockStatement : Window
    {
        /// <summary>
        /// Location ID used to filter the queries; 0 means all locations, and it is reset to 0 by
        /// the "Select All Locations" menu item.
        /// </summary>
        public int Location = 0;
        /// <summary>
        /// Must be set before the window loads: Window_Loaded reads its Date, and both queries
        /// splice its StockList into the table name.
        /// </summary>
        public InventoryParams StockParams = null;
        /// <summary>
        /// Chooses the report layout: Items gives a flat goods list, Categories gives group rows
        /// only, and any other value gives groups with their goods nested under them.
        /// </summary>
        public StockListOptions StockListOptions = StockListOptions.Items;

        /// <summary>
        /// T is the report table shown by the grid; Groups and Inventory hold the raw query results
        /// that BuildReport turns into rows of T.
        /// </summary>
        public DataTable T = null;
        public DataTable Groups = null;
        public DataTable Inventory = null;
        /// <summary>
        /// RowColor returns this single instance for every coloured cell and changes it in place on
        /// each call, so it is created once on load.
        /// </summary>
        public DGridRowColor GridRowColor = null;

        // ========================= Constructor =========================

        public StockStatement()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // ========================= Events =========================

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The order matters: StartGrid reads Date.Date for column tooltips and wraps T, so the
            // date and the table must exist before it runs, and StockValueAsync needs the grid.
            try
            {
                AddContextMenu();

                // Grid Row Color...
                GridRowColor = new DGridRowColor();
                GridRowColor.Targets.Add("NAME");
                GridRowColor.Targets.Add("CODE");
                GridRowColor.Targets.Add("UNIT");
                GridRowColor.Targets.Add("OSTOCK");
                GridRowColor.Targets.Add("OVALUE");
                GridRowColor.Targets.Add("CSTOCK");
                GridRowColor.Targets.Add("CVALUE");

                Date.Date = StockParams.Date;
                BuildTable();
                StartGrid();
                StockValueAsync();
            }
            catch (global::System.Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        // ------------------------- PushFocus -------------------------
        private void PushFocus()
        {
            SSGrid.Focus();
        }

        // ------------------------- Window_Close -------------------------
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        // ------------------------- Close_Click -------------------------
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // ------------------------- Change_Location -------------------------

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        // ------------------------- GetLocation -------------------------

        private void GetLocation()
        {
            // The dialog writes its result into R, and the current Location is passed in as the
            // initial choice.
            var R = new ReturnValue();
            var S = new Locations.LocationSelection();

            R.ID = Location;
            S.RetParams = R;
            S.Owner = this;
            S.ShowDialog();

            // On cancel the current location stays as it is; a new location only changes the field
            // and label, so the report updates on the next refresh.
            if (R.Cancelled) return;
            SetLocation(R);
        }

        // ------------------------- SetLocation -------------------------
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        // ------------------------- AddContextMenu -------------------------

        private void AddContextMenu()
        {
            FontFamilyConverter Converter = new FontFamilyConverter();
            var ContextMenu = new ContextMenu();

            var MenuItem = new MenuItem();
            MenuItem.Header = "Select a Location";
            MenuItem.FontFamily = (FontFamily)Converter.ConvertFromString(CommonProperties.FontFamily);
            MenuItem.Tag = "Select";
            MenuItem.Click += new RoutedEventHandler(Menu_Click);
            ContextMenu.Items.Add(MenuItem);

            MenuItem = new MenuItem();
            MenuItem.Header = "Select All Locations";
            MenuItem.FontFamily = (FontFamily)Converter.ConvertFromString(CommonProperties.FontFamily);
            MenuItem.Tag = "All";
            MenuItem.Click += new RoutedEventHandler(Menu_Click);
            ContextMenu.Items.Add(MenuItem);

            ChangeLocation.ContextMenu = ContextMenu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        // ------------------------- Menu_Click -------------------------

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Only the "Select" item opens the dialog; any other tag, which here means the "All"
            // item, falls through and selects location 0.
            if((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
                return;
            }

            var R = new ReturnValue();
            R.ID = 0;
            R.Name = "All";
            SetLocation(R);
        }

        // ========================= Private Functions =========================

        // ------------------------- BuildTable -------------------------

        public void BuildTable()
        {
            // Rows with GOODS > 0 are goods rows and rows with GROUP > 0 are group rows; the total
            // row and the "(No Category)" row have both set to 0. HIGHLIGHT and INNERGROUP hold
            // "Y" or "N", and GOODSCOUNT is the number of goods in a group and in all its
            // subgroups.
            T = new DataTable();

            var Column = new DataColumn("GROUP", typeof(int));
            T.Columns.Add(Column);

            Column = new DataColumn("GOODS", typeof(int));
            T.Columns.Add(Column);

            Column = new DataColumn("NAME", typeof(string));
            T.Columns.Add(Column);

            Column = new DataColumn("CODE", typeof(string));
            T.Columns.Add(Column);

            Column = new DataColumn("UNIT", typeof(string));
            T.Columns.Add(Column);

            Column = new DataColumn("OSTOCK", typeof(decimal));
            T.Columns.Add(Column);

            Column = new DataColumn("OVALUE", typeof(decimal));
            T.Columns.Add(Column);

            Column = new DataColumn("CSTOCK", typeof(decimal));
            T.Columns.Add(Column);

            Column = new DataColumn("CVALUE", typeof(decimal));
            T.Columns.Add(Column);

            Column = new DataColumn("HIGHLIGHT", typeof(string));
            T.Columns.Add(Column);

            Column = new DataColumn("INNERGROUP", typeof(string));
            T.Columns.Add(Column);

            Column = new DataColumn("GOODSCOUNT", typeof(int));
            T.Columns.Add(Column);
        }

        // ------------------------- GetNewRow -------------------------
        public DataRow GetNewRow()
        {
            // The row is added to T at once, so the order of GetNewRow calls is the order in which
            // rows are shown. The defaults make later casts of these columns work on rows that
            // never set them.
            var Row = T.NewRow();

            Row["GROUP"] = 0;
            Row["GOODS"] = 0;
            Row["HIGHLIGHT"] = "N";
            Row["INNERGROUP"] = "N";
            Row["GOODSCOUNT"] = 0;

            T.Rows.Add(Row);
            return Row;
        }

        // ------------------------- GetPrefix -------------------------

        public string GetPrefix(int Level)
        {
            // Indents names by five spaces per level, so level 2 gives ten spaces; the padding
            // becomes part of NAME and is trimmed again by StoresLedger.
            if (Level == 0) return "";
            else return new string(' ', Level * 5);
        }

        // ========================= Grid =========================

        // ------------------------- StartGrid -------------------------

        public void StartGrid()
        {
            // NAME...

            var Column = new DGridColumn(DGridColumnType.TextBox ,SSGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            SSGrid.Columns.Add(Column);

            // CODE...
            Column = new DGridColumn(DGridColumnType.TextBox, SSGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.Footer = "";
            Column.FieldName = "CODE";
            SSGrid.Columns.Add(Column);

            // UNITNAME...
            Column = new DGridColumn(DGridColumnType.TextBox, SSGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.Footer = "";
            Column.FieldName = "UNIT";
            SSGrid.Columns.Add(Column);

            // OSTOCK...
            Column = new DGridColumn(DGridColumnType.TextBox ,SSGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Op.Qty";
            // Opening columns are labelled with the settings start date and closing columns with
            // the report date. Both are read once here, so changing the date afterwards does not
            // update the tooltips.
            Column.ToolTip = "Opening Quantity\n" + Settings.StartDate.Value.ToLongDateString();
            Column.Footer = "";
            Column.FieldName = "OSTOCK";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SSGrid.Columns.Add(Column);

            // OVALUE...
            Column = new DGridColumn(DGridColumnType.TextBox, SSGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Op.Val";
            Column.ToolTip = "Opening Value\n" + Settings.StartDate.Value.ToLongDateString();
            Column.Footer = "";
            Column.FieldName = "OVALUE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SSGrid.Columns.Add(Column);

            // CSTOCK...
            Column = new DGridColumn(DGridColumnType.TextBox, SSGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Quantity";
            Column.ToolTip = "Closing Quantity\n" + Date.Date.Value.ToLongDateString();
            Column.Footer = "";
            Column.FieldName = "CSTOCK";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SSGrid.Columns.Add(Column);

            // CVALUE...
            Column = new DGridColumn(DGridColumnType.TextBox, SSGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Value";
            Column.ToolTip = "Closing Value\n" + Date.Date.Value.ToLongDateString();
            Column.Footer = "";
            Column.FieldName = "CVALUE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SSGrid.Columns.Add(Column);

            // GOODS...
            Column = new DGridColumn(DGridColumnType.TextBox, SSGrid);
            // GOODS is hidden, but it stays a grid column so the current row still carries the
            // goods ID that ProcessKey and StoresLedger check.
            Column.DataType = DGridDataType.Integer;
            Column.Header = "GOODS";
            Column.Footer = "";
            Column.FieldName = "GOODS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SSGrid.Columns.Add(Column);

            var Properties = new DGridCellProperties();
            Properties.IsBold = true;
            SSGrid.DGridRowProperties = Properties;
            // The grid browses T directly, so rows that BuildReport adds to T are what
            // SSGrid.ResetGrid shows after a load.
            SSGrid.BrowseData = new BrowseTable(SSGrid, T);
            SSGrid.GetRowColor = RowColor;
            SSGrid.DGridIsDesiredRow = IsHighlighted;
            SSGrid.ProcessKey = ProcessKey;
            SSGrid.Start();
        }

        // ------------------------- RowColor -------------------------

        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            // In the flat Items layout every row keeps the default colour (null). In the grouped
            // layouts, goods rows get an italic entity-coloured name and inner-coloured other
            // cells, nested group rows are inner-coloured, and top-level group rows and the total
            // row return null.
            if (StockListOptions != StockListOptions.Items)
            {
                var Row = (DataRow)o;
                // The shared object keeps its values from the previous cell, so italic is cleared
                // first on every call.
                GridRowColor.IsItalic = false;

                if (Row["GOODS"] != DBNull.Value && (int)Row["GOODS"] > 0)
                {
                    if (column.FieldName == "NAME")
                    {
                        GridRowColor.IsItalic = true;
                        GridRowColor.Foreground = AllColors.EntityNameColor;
                    }
                    else GridRowColor.Foreground = AllColors.InnerBrush;

                    return GridRowColor;
                }

                if ((string)Row["INNERGROUP"] == "Y")
                {
                    GridRowColor.Foreground = AllColors.InnerBrush;
                    return GridRowColor;
                }
            }
            
            return null;
        }

        // ------------------------- IsHighlighted -------------------------

        public bool IsHighlighted(object o)
        {
            // Only the total row written at the end of BuildReport sets HIGHLIGHT to "Y".
            if ((string)((DataRow)o)["HIGHLIGHT"] == "Y")
                return true;
            else return false;
        }

        // ------------------------- ProcessKey -------------------------

        public bool ProcessKey(DGrid Grid, System.Windows.Input.Key Key)
        {
            bool Processed = false;

            // Enter is always reported as handled, even on an empty grid or a group or total row,
            // and only goods rows open the ledger. All other keys return false.
            if (Key == Key.Enter)
            {
                if(SSGrid.HasRows())
                {
                    var Column = SSGrid.GetCurrentCell().Column;
                    var Row = SSGrid.GetCurrentDataRow();

                    if(Row["GOODS"] != DBNull.Value && (int)Row["GOODS"] > 0)
                    {
                        StoresLedger();
                    }
                }
                Processed = true;
            }
   
            return Processed;
        }

        // ------------------------- StockValueAsync -------------------------

        public async Task<bool> StockValueAsync()
        {
            var ReturnValue = false;
            // T is emptied before the wait panel appears, and the control panel stays disabled
            // until the finally block, so a second refresh cannot start while one is loading.
            T.Rows.Clear();
            ControlPanel.IsEnabled = false;
            WaitPanel.Visibility = Visibility.Visible;
            Wait.StartWait();

            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                // Loads the whole goods-group tree below root 0, ordered by LEVEL and NAME. The
                // NAME order is the order in which sibling groups appear in the report.
                var Command = new SqlCommand("SELECT * FROM ONEX.GOODSGROUPCHILDREN(0) ORDER BY LEVEL, NAME; ", Connection);
                // A CommandTimeout of 0 lets the query run with no time limit; this also applies
                // to the second query, which reuses the same command.
                Command.CommandTimeout = 0;
                Groups = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                string Text = "SELECT S.*, OG.NAME, OG.CODE, OG.GOODSGROUP, ONEX.GETUNIT(OG.UNIT, 'U') AS UNITNAME ";
                // Quantities are divided by CONVERSION when it is non-zero, so 24 units in a row
                // with CONVERSION 12 add 2 to the goods total. Values are summed unchanged, and
                // everything is grouped per goods ID.
                Text += "FROM (SELECT IG.ID AS GOODS, SUM(CASE WHEN IV.CONVERSION != 0 THEN IV.OSTOCK / IV.CONVERSION ELSE IV.OSTOCK END) AS OSTOCK, SUM(IV.OVALUE) AS OVALUE, ";
                Text += "SUM(CASE WHEN IV.CONVERSION != 0 THEN IV.CSTOCK / IV.CONVERSION ELSE IV.CSTOCK END) AS CSTOCK, SUM(IV.CVALUE) AS CVALUE ";
                Text += "FROM ONEX." + StockParams.StockList + " AS IV ";
                Text += "INNER JOIN ONEX.INVENTORY AS I ON IV.INVENTORY = I.ID ";
                Text += "INNER JOIN ONEX.GOODS AS IG ON I.GOODS = IG.ID ";
                // A Location of 0 adds no WHERE clause, so stock is summed across all locations.
                Text += Location > 0 ? "WHERE I.LOCATION = " + Location.ToString() + " " : "";
                Text += "GROUP BY IG.ID) AS S ";
                Text += "INNER JOIN ONEX.GOODS AS OG ON S.GOODS = OG.ID ";
                Text += "ORDER BY OG.NAME; ";
                Command.CommandText = Text;
                Inventory = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                // DrawReport returns only after T is filled. An exception thrown there, such as a
                // cast of a null value, comes back through the await and is shown by the catch
                // below.
                await DrawReport();
                ReturnValue = true;

            }
            catch (Exception ex)
            {
                ReturnValue = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                WaitPanel.Visibility = Visibility.Collapsed;
                ControlPanel.IsEnabled = true;
            }
            // This runs after the finally block whether or not loading succeeded, so on failure
            // the grid is reset to the partly filled or empty T.
            SSGrid.ResetGrid();
            PushFocus();
            return ReturnValue;
        }

        // ------------------------- DrawReport -------------------------
        public Task<bool> DrawReport()
        {
            // BuildReport runs on a thread-pool thread and writes rows into T, and the grid only
            // reloads afterwards in StockValueAsync.
            return Task.Run(() => BuildReport());
        }

        // ------------------------- BuildReport -------------------------

        public bool BuildReport()
        {
            decimal TOV = 0;
            decimal TCV = 0;

            if (StockListOptions != StockListOptions.Items)
            {
                // This flag is passed as ExpandGroup's IsGoods argument. In the Categories layout
                // only group rows are written, while counts and values are still summed from the
                // goods.
                bool IsExpand = StockListOptions != StockListOptions.Categories;
                DataRow Row;
                Tuple<int, decimal, decimal> TupleResult;

                // Only root groups (PARENT 0) are started here, and each returns the totals of its
                // whole subtree. Adding them gives each goods value once. For example, root A with
                // child B holding goods X (100 open, 150 close) adds 100 and 150 once, through A.
                foreach (DataRow RG in Groups.Rows)
                {
                    if ((int)RG["PARENT"] == 0)
                    {
                        TupleResult = ExpandGroup(RG, 0, IsExpand);
                        TOV += TupleResult.Item2;
                        TCV += TupleResult.Item3;
                    }
                }

                // Goods whose GOODSGROUP is 0 are collected under a "(No Category)" row made from
                // a detached Groups row. Its IsExpand is false, so it gets no subgroups and is
                // removed again if it has no goods.
                Row = Groups.NewRow();
                Row["ID"] = 0;
                Row["NAME"] = "(No Category)";
                TupleResult = ExpandGroup(Row, 0, IsExpand, false);
                TOV += TupleResult.Item2;
                TCV += TupleResult.Item3;

                // The loop walks backwards so RemoveAt does not shift rows still to be visited. It
                // drops every group row with no goods in its subtree; the "(No Category)" row has
                // GROUP 0 and is not affected.
                for (int t = T.Rows.Count - 1; t >= 0; t--)
                {
                    Row = T.Rows[t];

                    if ((int)Row["GROUP"] > 0 && (int)Row["GOODSCOUNT"] == 0)
                    {
                        T.Rows.RemoveAt(t);
                    }
                }
            }
            else
            {
                // The flat layout copies Inventory in the query order, which is by goods name, and
                // sums only the values for the total.
                foreach (DataRow R in Inventory.Rows)
                {
                    var Row = GetNewRow();
                    Row["GOODS"] = R["GOODS"];
                    Row["CODE"] = R["CODE"];
                    Row["NAME"] = R["NAME"];
                    Row["UNIT"] = R["UNITNAME"];
                    Row["OSTOCK"] = R["OSTOCK"];
                    Row["OVALUE"] = R["OVALUE"];
                    Row["CSTOCK"] = R["CSTOCK"];
                    Row["CVALUE"] = R["CVALUE"];

                    TOV += (decimal)R["OVALUE"];
                    TCV += (decimal)R["CVALUE"];
                }
            }

            // The total row carries only the opening and closing values, so its quantity cells
            // stay empty.
            var R1 = GetNewRow();
            R1["NAME"] = "T O T A L";
            R1["OVALUE"] = TOV;
            R1["CVALUE"] = TCV;
            R1["HIGHLIGHT"] = "Y";

            return true;
        }

        // ------------------------- ExpandGroup -------------------------

        public Tuple<int, decimal, decimal> ExpandGroup(DataRow G, int Level, bool IsGoods, bool IsExpand = true)
        {
            // Writes a group row, then its own goods, then each child group recursively, so T
            // holds the tree depth first. In the A/B/X example the rows are "A", "     B", then X
            // indented by ten spaces, and A's row shows count 1 with values 100 and 150.
            int C = 0;
            decimal TOV = 0;
            decimal TCV = 0;
            int Group = (int)G["ID"];
            string Prefix = GetPrefix(Level);

            var Row = GetNewRow();
            Row["GROUP"] = Group;
            Row["NAME"] = Prefix + G["NAME"]?.ToString();
            // Only groups below the top level are marked as inner, which RowColor uses to choose
            // the inner colour.
            Row["INNERGROUP"] = Level > 0 ? "Y" : "N";

            // Goods are indented one level deeper than their group header.
            var TupleResult = ListGoods(Group, Level + 1, IsGoods);
            C += TupleResult.Item1;
            TOV += TupleResult.Item2;
            TCV += TupleResult.Item3;

            if (IsExpand)
            {
                // Level is raised once before the loop, so every child of this group is written at
                // the same next level.
                Level++;

                foreach (DataRow RG in Groups.Rows)
                {
                    if ((int)RG["PARENT"] == Group)
                    {
                        TupleResult = ExpandGroup(RG, Level, IsGoods);
                        C += TupleResult.Item1;
                        TOV += TupleResult.Item2;
                        TCV += TupleResult.Item3;
                    }
                }
            }
            else
            {
                // Without expansion C counts only this group's direct goods, so an empty group row
                // is removed at once. The values set below then go to the detached row and are not
                // shown.
                if (C == 0)
                {
                    T.Rows.Remove(Row);
                }
            }

            // The count and values are written after the children are added, so a group row shows
            // the totals of its whole subtree.
            Row["GOODSCOUNT"] = C;
            Row["OVALUE"] = TOV;
            Row["CVALUE"] = TCV;

            return new Tuple<int, decimal, decimal>(C, TOV, TCV);
        }

        // ------------------------- ListGoods -------------------------

        public Tuple<int, decimal, decimal> ListGoods(int GoodsGroup, int Level, bool IsGoods)
        {
            int C = 0;
            decimal TOV = 0;
            decimal TCV = 0;

            string Prefix = GetPrefix(Level);

            // Scans all of Inventory for each group, keeping the query's name order within the
            // group. Goods are counted and summed even when IsGoods is false, so parent totals
            // stay the same in every layout.
            foreach (DataRow RG in Inventory.Rows)
            {
                if ((int)RG["GOODSGROUP"] == GoodsGroup)
                {
                    C++;

                    if (IsGoods)
                    {
                        var Row = GetNewRow();

                        Row["GOODS"] = RG["GOODS"];
                        Row["CODE"] = RG["CODE"];
                        Row["NAME"] = Prefix + RG["NAME"]?.ToString();
                        Row["UNIT"] = RG["UNITNAME"];
                        Row["OSTOCK"] = RG["OSTOCK"];
                        Row["OVALUE"] = RG["OVALUE"];
                        Row["CSTOCK"] = RG["CSTOCK"];
                        Row["CVALUE"] = RG["CVALUE"];
                    }

                    // OVALUE and CVALUE are cast directly, so a null value in a matching row
                    // throws and ends the whole report build.
                    TOV += (decimal)RG["OVALUE"];
                    TCV += (decimal)RG["CVALUE"];
                }
            }

            return new Tuple<int, decimal, decimal>(C, TOV, TCV);
        }

        // ========================= UI Events =========================

        // ------------------------- Refresh_Click -------------------------

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // StockValueAsync handles its own errors and restores the UI itself, so the refresh
            // button only starts it.
            StockValueAsync();
        }

        // ------------------------- StoresLedger -------------------------

        private void StoresLedger()
        {
            // This is reached from Enter in the grid and from the Stores_Ledger handler, so it
            // checks for rows and for a goods row again here.
            if (SSGrid.HasRows())
            {
                try
                {
                    var Row = SSGrid.GetCurrentDataRow();

                    if (Row["GOODS"] != DBNull.Value && (int)Row["GOODS"] > 0)
                    {
                        var Params = new StoresLedgerParams();
                        Params.Goods = (int)Row["GOODS"];
                        // Text fields are trimmed because goods names in the grouped layouts carry
                        // the indentation prefix. A null CODE, NAME or UNIT makes the cast throw,
                        // and the catch below shows that error.
                        Params.Name = ((string)Row["NAME"]).Trim();
                        Params.Code = ((string)Row["CODE"]).Trim();
                        Params.Unit = ((string)Row["UNIT"]).Trim();
                        Params.Location = Location;
                        // The ledger covers the settings start date up to the report date taken
                        // from StockParams, and uses this window's current Location.
                        Params.Begin = (DateTime)Settings.StartDate;
                        Params.End = StockParams.Date;

                        GetBatchesAsync(Params);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }

        // ------------------------- GetBatchesAsync -------------------------

        public async Task<bool> GetBatchesAsync(StoresLedgerParams Params)
        {
            var ReturnValue = false;
            var Batches = new System.Collections.ObjectModel.ObservableCollection<BatchInfo>();

            ControlPanel.IsEnabled = false;
            WaitPanel.Visibility = Visibility.Visible;
            Wait.StartWait();

            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();

                // Batches come from the same stock table as the report and are filtered by this
                // window's Location, so the ledger matches the row that was chosen.
                var Command = new SqlCommand(ValuationSQL.GetBatches(Params.Goods, Location, "ONEX." + StockParams.StockList), Connection);
                Command.CommandTimeout = 0;
                var Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                foreach (DataRow R in Table.Rows)
                {
                    var Batch = new BatchInfo();
                    Batch.Inventory = (int)R["INVENTORY"];
                    Batch.Batch = (string)R["BATCH"];
                    // Manufacture and expiry dates may be null; a null date leaves the BatchInfo
                    // field as it is, and other dates are formatted with the configured date
                    // format.
                    if(R["MANDATE"] != DBNull.Value) Batch.ManDate = ((DateTime)R["MANDATE"]).ToString(Settings.Global.DateFormatString);
                    if(R["EXPDATE"] != DBNull.Value) Batch.ExpDate = ((DateTime)R["EXPDATE"]).ToString(Settings.Global.DateFormatString);
                    Batch.Conversion = (decimal)R["CONVERSION"];
                    Batch.Location = (string)R["LOCATION"];
                    Batch.OStock = (decimal)R["OSTOCK"];
                    Batch.OValue = (decimal)R["OVALUE"];
                    Batch.CStock = (decimal)R["CSTOCK"];
                    Batch.CValue = (decimal)R["CVALUE"];
                    // The NEGATIVE and ZERORATE flags are "Y"/"N" text in the result, and only "Y"
                    // becomes true.
                    Batch.Negative = (string)R["NEGATIVE"] == "Y" ? true : false;
                    Batch.ZeroRate = (string)R["ZERORATE"] == "Y" ? true : false;

                    Batches.Add(Batch);
                }

                ReturnValue = true;
            }
            catch (Exception ex)
            {
                ReturnValue = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                WaitPanel.Visibility = Visibility.Collapsed;
                ControlPanel.IsEnabled = true;
            }

            // The dialog opens only after the finally block has restored the UI. A query that
            // returns no batches is raised as a DorlenoException, so the "No transactions !"
            // message is shown through the same error display and the method returns false.
            if (ReturnValue)
            {
                try
                {
                    if(Batches.Count > 0)
                    {
                        var SL = new StoresLedger();
                        SL.Params = Params;
                        SL.Batches = Batches;
                        SL.Owner = this;
                        SL.ShowDialog();
                    }
                    else throw new DorlenoException("No transactions !");
                }
                catch (Exception ex)
                {
                    ReturnValue = false;
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            // Focus goes back to the grid on every path, including after the ledger dialog closes.
            PushFocus();
            return ReturnValue;
        }

        // ------------------------- List_Options -------------------------

        private void List_Options(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Index 0 gives Items, 1 gives Categories, and any other index gives
            // ItemAndCategories. The report layout only changes when StockValueAsync next runs.
            StockListOptions = this.Goods.SelectedIndex == 0 ? StockListOptions.Items : this.Goods.SelectedIndex == 1 ? StockListOptions.Categories : StockListOptions.ItemAndCategories;
        }

        // ------------------------- Stores_Ledger -------------------------

        private void Stores_Ledger(object sender, RoutedEventArgs e)
        {
            // Opens the ledger for the current grid row, in the same way as pressing Enter on a
            // goods row.
            StoresLedger();
        }
    }
}

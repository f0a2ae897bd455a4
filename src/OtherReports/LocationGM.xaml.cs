/*
 * Shows stock quantity and value per inventory location over a date period, drawn as a tree of
 * goods groups, a list per company, or a flat item list, with a bar graph of the current row
 * across locations. The first load reads the group and company tables and draws an outline with no
 * item rows; each refresh then runs the location procedure and reads the #GOODS rows into Items.
 * FillTable turns Groups, Companies and Items into display rows in T according to DrawMode and
 * each group's EXPAND flag. UpdateReport then writes per-location totals into those rows, adding
 * each item's figures up the group tree. Expand icons flip EXPAND in the source table and rebuild
 * T without a new query, and BuildTable must run before StartGrid because the grid wraps T.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Dorleno.OtherReports
{
    public partial class LocationGM : Window
    {
        /// <summary>
        /// Display rows bound to the grid; FillTable clears and rebuilds it on every fill, so its
        /// rows carry no state between rebuilds.
        /// </summary>
        private DataTable T;
        /// <summary>
        /// Rows read from #GOODS, matched to locations by LOCATION in UpdateReport; null until the
        /// first successful query, and every reader checks for null.
        /// </summary>
        private DataTable Items;
        /// <summary>
        /// Goods groups with ID, NAME, PARENT, an EXPAND flag of 0 or 1 and, after AddFields,
        /// QUANTITY and AMOUNT totals that are reused for each location in turn.
        /// </summary>
        private DataTable Groups;
        /// <summary>
        /// Same shape as Groups but without PARENT, so companies form a single level.
        /// </summary>
        private DataTable Companies;
        /// <summary>
        /// One instance handed back by RowColor for every styled cell; its Targets list names the
        /// columns it applies to.
        /// </summary>
        private DGridRowColor GridRowColor;
        /// <summary>
        /// Set only after InitAsync succeeds; until then mode changes and graph painting do
        /// nothing.
        /// </summary>
        private bool Started;
        /// <summary>
        /// "I" item list, "G" group tree, "C" company list.
        /// </summary>
        private string DrawMode = "G";
        /// <summary>
        /// "G" goods, "S" services, "A" both; applied as a WHERE filter on the #GOODS select.
        /// </summary>
        private string Type = "A";

        public LocationGM()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// GridRowColor must exist before InitAsync runs, because BuildTable adds the location
        /// columns to its Targets.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GridRowColor = new DGridRowColor();
                GridRowColor.Targets.Add("NAME");

                From.OriginalDate = Settings.StartDate;
                To.OriginalDate = Settings.EndDate;

                // Each document button shows the name of the document looked up by the button's
                // own name, and GetDocument reads the ID from the same lookup.
                SUI.Content = Document.GetDocument(SUI.Name).Name;
                DNI.Content = Document.GetDocument(DNI.Name).Name;
                CNI.Content = Document.GetDocument(CNI.Name).Name;
                SUO.Content = Document.GetDocument(SUO.Name).Name;
                DNO.Content = Document.GetDocument(DNO.Name).Name;
                CNO.Content = Document.GetDocument(CNO.Name).Name;
                IT.Content = "Amount is Inclusive of " + Settings.Global.TaxSystem;
                Company.Content = Settings.Global.Manufacturers + " and Items";

                // Not awaited, so the catch below covers only the synchronous start of loading;
                // InitAsync shows its own errors.
                this.InitAsync();
            }
            catch (Exception x)
            {
                this.Invalidate();
            }
        }

        public void PushFocus() { LocGMGrid.Focus(); }

        private void Window_Close(object sender, MouseButtonEventArgs e) { this.ExitWindow(); }

        private void Exit_Click(object sender, RoutedEventArgs e) { this.ExitWindow(); }

        public void ExitWindow()
        {
            // On No the window stays open and focus returns to the grid.
            bool Exitable = AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", Title,
                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;

            if (Exitable)
                Close();

            else
                this.PushFocus();
        }

        /// <summary>
        /// Shared handler for the mode and type buttons; ignored until Started so no query runs
        /// before Groups and Companies are loaded.
        /// </summary>
        private void Mode_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                // Item takes precedence over Group, and any other state means company, so DrawMode
                // always receives one of its three values.
                DrawMode = Item.IsChecked == true ? "I" : Group.IsChecked == true ? "G" : "C";
                Type = Goods.IsChecked == true ? "G" : Services.IsChecked == true ? "S" : "A";
                // Either change re-runs the full query, since Type is applied in SQL rather than
                // in FillTable.
                this.GetGMAsync();
            }
        }

        /// <summary>
        /// Checks the buttons in a fixed order, and a later checked button overwrites an earlier
        /// one; returns 0 when none is checked, and that value goes to both the procedure and the
        /// transaction dialog.
        /// </summary>
        public int GetDocument()
        {
            int DocumentId = 0;
            if (SUI.IsChecked == true) { DocumentId = Document.GetDocument(SUI.Name).ID; }
            if (DNI.IsChecked == true) { DocumentId = Document.GetDocument(DNI.Name).ID; }
            if (CNI.IsChecked == true) { DocumentId = Document.GetDocument(CNI.Name).ID; }
            if (SUO.IsChecked == true) { DocumentId = Document.GetDocument(SUO.Name).ID; }
            if (DNO.IsChecked == true) { DocumentId = Document.GetDocument(DNO.Name).ID; }
            if (CNO.IsChecked == true) { DocumentId = Document.GetDocument(CNO.Name).ID; }
            return DocumentId;
        }

        /// <summary>
        /// For each location, adds a quantity and an amount column named by that location's fields,
        /// so T's width follows Settings.InventoryLocations, and registers both with GridRowColor
        /// so RowColor styles them.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();

            DataColumn C = new DataColumn("ROWTYPE", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("BOLD", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("OUTER", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("EXPAND", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("ICON", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("GROUP", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("GOODS", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("NAME", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("TYPE", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("BLANK", typeof(string));
            T.Columns.Add(C);

            foreach (InventoryLocation R in Settings.InventoryLocations)
            {
                C = new DataColumn(R.QuantityField, typeof(decimal));
                T.Columns.Add(C);
                GridRowColor.Targets.Add(R.QuantityField);

                C = new DataColumn(R.AmountField, typeof(decimal));
                T.Columns.Add(C);
                GridRowColor.Targets.Add(R.AmountField);
            }
        }
        /// <summary>
        /// Adds the row to T at once and fills every fixed column, so later casts such as
        /// (int)R["GOODS"] in GoodsRow and GroupRow never meet DBNull; location columns stay empty
        /// until UpdateReport sets them.
        /// </summary>
        public DataRow GetNewRow(string Outer = "N")
        {
            DataRow R = T.NewRow();
            R["ROWTYPE"] = "XX";
            R["BOLD"] = "N";
            R["OUTER"] = Outer;
            R["EXPAND"] = "None";
            R["ICON"] = "None";
            R["GROUP"] = 0;
            R["GOODS"] = 0;
            R["TYPE"] = "";
            R["NAME"] = "";
            R["BLANK"] = "";
            T.Rows.Add(R);
            return R;
        }
        /// <summary>
        /// Builds grid columns in the same order as T: expand icon, check, type icon, name, a
        /// quantity and an amount column per location, then a filler column that takes the
        /// remaining width.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.IconBox, LocGMGrid);
            Column.Header = "";
            Column.FieldName = "EXPAND";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            Column.VerticalContentAlignment = VerticalAlignment.Center;
            LocGMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, LocGMGrid);
            Column.Header = "I";
            Column.Footer = "";
            Column.ToolTip = "Goods or Service";
            Column.FieldName = "ROWTYPE";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            // The check is ticked only for goods rows nested under a group or company, tagged
            // "GO"; flat item rows are "XX".
            Column.GetBool = (string t) => { return t == "GO" ? true : false; };
            LocGMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.IconBox, LocGMGrid);
            Column.Header = "T";
            Column.Footer = "";
            Column.ToolTip = "Goods or Service";
            Column.FieldName = "ICON";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            LocGMGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LocGMGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars";
            Column.Footer = "";
            Column.FieldName = "NAME";
            LocGMGrid.Columns.Add(Column);


            foreach (InventoryLocation R in Settings.InventoryLocations)
            {
                Column = new DGridColumn(DGridColumnType.TextBox, LocGMGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = R.Caption + "-Q";
                Column.ToolTip = "Quantity\n" + R.Name;
                Column.Footer = "";
                Column.FieldName = R.QuantityField;
                Column.FormatString = Settings.Global.QuantityFormat;
                Column.CoerceDecimal = Utility.CoerceDecimal;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                LocGMGrid.Columns.Add(Column);

                Column = new DGridColumn(DGridColumnType.TextBox, LocGMGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = R.Caption + "-A";
                Column.ToolTip = "Amount\n" + R.Name;
                Column.Footer = "";
                Column.FieldName = R.AmountField;
                Column.FormatString = Settings.Global.NumberFormat;
                Column.CoerceDecimal = Utility.CoerceDecimal;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                LocGMGrid.Columns.Add(Column);
            }

            Column = new DGridColumn(DGridColumnType.TextBox, LocGMGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "";
            Column.Footer = "";
            Column.FieldName = "BLANK";
            Column.FillGrid = true;
            LocGMGrid.Columns.Add(Column);

            DGridCellProperties Row = new DGridCellProperties();
            Row.IsBold = true;
            LocGMGrid.DGridRowProperties = Row;
            // Rows for which IsHighlighted returns true get the bold row properties set just
            // above.
            LocGMGrid.DGridIsDesiredRow = IsHighlighted;
            // The grid reads T through this wrapper, so T must already be built.
            LocGMGrid.BrowseData = new BrowseTable(LocGMGrid, T);
            LocGMGrid.GetRowColor = RowColor;
            LocGMGrid.ProcessIconData = ProcessIconData;
            LocGMGrid.AfterPaintAction = GridAfterPaint;
            LocGMGrid.Start();
        }
        /// <summary>
        /// Marks rows whose BOLD column is "Y".
        /// </summary>
        public bool IsHighlighted(object o)
        {
            DataRow T = (DataRow)o;
            if ((string)T["BOLD"] == "Y") { return true; }
            return false;
        }

        /// <summary>
        /// Returns the shared GridRowColor after setting its colour, or null to keep the grid
        /// default. Goods rows get an italic entity colour in NAME and the inner brush elsewhere
        /// when nested; nested group rows get the inner brush; everything else falls through to
        /// null.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            DataRow R = (DataRow)o;
            // Reset first because the same object serves every cell, and a previous goods NAME
            // cell leaves it italic.
            GridRowColor.IsItalic = false;

            if ((string)R["ROWTYPE"] == "GO")
            {
                if (column.FieldName == "NAME")
                {
                    GridRowColor.IsItalic = true;
                    GridRowColor.Foreground = AllColors.EntityNameColor;
                    return GridRowColor;
                }

                // Top-level goods rows, which are the ungrouped items, keep default colours
                // outside the NAME column.
                if ((string)R["OUTER"] == "N")
                {
                    GridRowColor.Foreground = AllColors.InnerBrush;
                    return GridRowColor;
                }
            }

            else if ((string)R["ROWTYPE"] == "GG" && (string)R["OUTER"] == "N")
            {
                GridRowColor.Foreground = AllColors.InnerBrush;
                return GridRowColor;
            }

            return null;
        }

        /// <summary>
        /// Handles a click on a group or company expand icon by flipping EXPAND in the Groups or
        /// Companies row whose ID was copied into the display row's GROUP, then rebuilding T from
        /// data in memory without a new query. Returns true whether or not anything was toggled.
        /// </summary>
        public bool ProcessIconData(DGridColumn column)
        {
            bool Processed = false;

            if (column.FieldName == "EXPAND")
            {
                // Item mode has no group rows, and goods rows carry "None", so only group or
                // company rows pass.
                if (Item.IsChecked == false && (string)column.DataRow["EXPAND"] != "None")
                {
                    int GroupIndex = (int)column.DataRow["GROUP"];

                    // Picks the source table from the Company button, the same button that yields
                    // DrawMode "C" in Mode_Checked.
                    if (Company.IsChecked == true)
                    {
                        for (int Row = 0; Row < Companies.Rows.Count; Row++)
                        {
                            DataRow T = Companies.Rows[Row];
                            if ((int)T["ID"] == GroupIndex)
                            {
                                // Toggles 0 to 1 or 1 to 0; ExpandGroup reads this flag to decide
                                // whether children are drawn.
                                T["EXPAND"] = ((int)T["EXPAND"] == 1) ? 0 : 1;
                                Processed = true;
                                break;
                            }
                        }
                    }

                    else
                    {
                        for (int Row = 0; Row < Groups.Rows.Count; Row++)
                        {
                            DataRow T = Groups.Rows[Row];
                            if ((int)T["ID"] == GroupIndex)
                            {
                                T["EXPAND"] = ((int)T["EXPAND"] == 1) ? 0 : 1;
                                Processed = true;
                                break;
                            }
                        }
                    }
                }
            }

            if (Processed)
            {
                ReBuildReport();
            }

            return true;
        }

        /// <summary>
        /// Runs after every paint, so the graph follows the current row as the selection moves.
        /// </summary>
        private void GridAfterPaint(DGrid Grid)
        {
            FillGraphData();
        }

        /// <summary>
        /// Draws one bar per inventory location for the current grid row, from its quantity or
        /// amount column as chosen by the Quantity button; empty cells count as 0.
        /// </summary>
        public void FillGraphData()
        {
            if (Started)
            {
                if (LocGMGrid.HasRows())
                {

                    DataRow R = LocGMGrid.GetCurrentDataRow();

                    // Names carry leading spaces from GetPrefix, so they are trimmed for the
                    // caption.
                    Graph.CaptionText = (R["NAME"] != DBNull.Value ? (string)R["NAME"] : "").Trim();
                    Graph.T.Rows.Clear();

                    foreach (InventoryLocation A in Settings.InventoryLocations)
                    {
                        DataRow G = Graph.T.NewRow();
                        G["X"] = A.Name;
                        if (Quantity.IsChecked == true)
                            G["Y"] = R[A.QuantityField] != DBNull.Value ? (decimal)R[A.QuantityField] : 0;
                        else
                            G["Y"] = R[A.AmountField] != DBNull.Value ? (decimal)R[A.AmountField] : 0;
                        Graph.T.Rows.Add(G);
                    }

                    Graph.FormatString = Quantity.IsChecked == true ? Settings.Global.QuantityFormat : Settings.Global.NumberFormat;

                    Graph.PaintGraph();
                }
            }
        }

        /// <summary>
        /// First load: builds T and the grid, reads all groups and companies, adds the total
        /// columns and draws with Items null, so only top-level groups appear, all with zero
        /// figures, until a query runs.
        /// </summary>
        public async Task<bool> InitAsync()
        {
            bool Done = false;

            // The top panel is re-enabled only on success, so after a failed load Started stays
            // false and the top panel stays disabled.
            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            // Clears earlier results so FillTable draws groups only.
            Items = null;
            this.BuildTable();
            SqlConnection Connection = null;

            try
            {
                this.StartGrid();
                Connection = await ConnectionString.GetConnectionAsync();
                // EXPAND starts at 0 for every group and company, so the tree opens collapsed.
                SqlCommand Command = new SqlCommand("SELECT 0 AS EXPAND, ID, NAME, PARENT FROM ONEX.GOODSGROUP;", Connection);
                Command.CommandTimeout = 0;
                Groups = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                Command.CommandText = "SELECT 0 AS EXPAND, ID, NAME FROM ONEX.GOODSCOMPANY;";
                Companies = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                // Must follow both reads because it adds columns to those tables.
                this.AddFields();

                Done = await this.FillTableAsync();
            }
            catch (Exception X)
            {
                Done = false;
                ExceptionMessage.ShowError(X, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Wait.Visibility = Visibility.Hidden;
                Message.Visibility = Visibility.Hidden;

                if (Done)
                {
                    Started = true;
                    TopPanel.IsEnabled = true;
                    LocGMGrid.Reset();
                }

                BottomPanel.IsEnabled = true;
            }

            this.PushFocus();
            return Done;
        }
        /// <summary>
        /// QUANTITY and AMOUNT hold one location's totals at a time; UpdateReport zeroes and
        /// refills them for each location.
        /// </summary>
        private void AddFields()
        {
            DataColumn N = new DataColumn("QUANTITY", typeof(decimal));
            Groups.Columns.Add(N);

            N = new DataColumn("AMOUNT", typeof(decimal));
            Groups.Columns.Add(N);

            N = new DataColumn("QUANTITY", typeof(decimal));
            Companies.Columns.Add(N);

            N = new DataColumn("AMOUNT", typeof(decimal));
            Companies.Columns.Add(N);
        }
        /// <summary>
        /// Rebuilds T from data in memory and repaints; used after an expand toggle.
        /// </summary>
        public void ReBuildReport()
        {
            FillTable();
            LocGMGrid.RefreshGrid();
        }

        /// <summary>
        /// Runs FillTable on a thread-pool task so the query methods can await it.
        /// </summary>
        public Task<bool> FillTableAsync() { return Task.Run(() => { return this.FillTable(); }); }

        /// <summary>
        /// Clears T and rebuilds it by DrawMode: item mode lists every item; group mode starts at
        /// groups whose PARENT is 0 and company mode at every company, each descending through
        /// ExpandGroup, and both then add items with no group or company at the top level.
        /// UpdateReport then fills the figures.
        /// </summary>
        public bool FillTable()
        {
            T.Rows.Clear();

            if (DrawMode == "I")
            {
                if (Items != null)
                {
                    foreach (DataRow I in Items.Rows)
                    {
                        AddItemRow(I, 0);
                    }
                }
            }

            else
            {
                if (DrawMode == "C")
                {
                    foreach (DataRow C in Companies.Rows)
                    {
                        ExpandGroup(C, 0);
                    }
                }

                else
                {
                    foreach (DataRow C in Groups.Rows)
                    {
                        if ((int)C["PARENT"] == 0)
                        {
                            ExpandGroup(C, 0);
                        }
                    }
                }

                if (Items != null)
                {
                    foreach (DataRow I in Items.Rows)
                    {
                        // A DBNull group or company reads as 0, so such items show at the top
                        // level after the groups.
                        if (((DrawMode == "G") ? (I["GOODSGROUP"] as int? ?? 0) : (I["GOODSCOMPANY"] as int? ?? 0)) == 0)
                        {
                            AddItemRow(I, 0);
                        }
                    }
                }
            }

            UpdateReport();
            return true;
        }

        /// <summary>
        /// Indents five spaces per level; level 2 gives 10 spaces and level 0 none.
        /// </summary>
        public string GetPrefix(int Level) { return Level > 0 ? new string(' ', Level * 5) : ""; }

        /// <summary>
        /// Adds a display row for group or company G at Level and, if G's EXPAND is 1, adds its
        /// child groups (group mode only, since companies have no PARENT) and then its items one
        /// level deeper. Children are added depth first, so each subtree sits directly under its
        /// parent row.
        /// </summary>
        public void ExpandGroup(DataRow G, int Level)
        {
            int Expand = (int)G["EXPAND"];
            int Index = (int)G["ID"];

            string Prefix = this.GetPrefix(Level);

            // Only level 0 rows are outer; OUTER drives the colouring in RowColor.
            DataRow R = this.GetNewRow(Level == 0 ? "Y" : "N");
            R["ROWTYPE"] = "GG";
            R["EXPAND"] = Expand == 1 ? "Contract" : "Expand";
            // GROUP holds the source ID, which ProcessIconData uses to find the row to toggle and
            // GroupRow uses to write totals.
            R["GROUP"] = G["ID"];
            R["NAME"] = Prefix + G["NAME"]?.ToString();

            if (Expand == 1)
            {
                Level++;

                if (DrawMode == "G")
                {
                    foreach (DataRow S in Groups.Rows)
                    {
                        if ((int)S["PARENT"] == Index)
                        {
                            ExpandGroup(S, Level);
                        }
                    }
                }

                if (Items != null)
                {
                    foreach (DataRow I in Items.Rows)
                    {
                        if (((DrawMode == "G") ? (I["GOODSGROUP"] as int? ?? 0) : (I["GOODSCOMPANY"] as int? ?? 0)) == Index)
                        {
                            AddItemRow(I, Level);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds one display row for an item unless a row with the same GOODS already exists,
        /// because Items can hold a row for each location of a goods and only the first one is
        /// drawn.
        /// </summary>
        public void AddItemRow(DataRow R, int Level)
        {
            if (this.GoodsRow((int)R["GOODS"]) == null)
            {
                string Prefix = this.GetPrefix(Level);

                DataRow _R = this.GetNewRow(Level == 0 ? "Y" : "N");
                // Flat items are tagged "XX" so the check stays clear; nested items are "GO".
                _R["ROWTYPE"] = DrawMode == "I" ? "XX" : "GO";
                _R["GOODS"] = R["GOODS"];
                _R["ICON"] = (string)R["TYPE"] == "G" ? "Goods" : "Service";
                _R["NAME"] = Prefix + R["NAME"]?.ToString();
            }
        }

        /// <summary>
        /// For each location in turn, zeroes the group and company totals and T's columns for that
        /// location, then adds every item at that location into its group, all ancestor groups and
        /// its company. It copies the item's own figures to its goods row, then copies group or
        /// company totals to their display rows by DrawMode. Example: an item at location 1 with
        /// quantity 3 and amount 30 in group 5, whose parent is group 2, adds 3 and 30 to both
        /// groups, so both group rows show them in location 1's columns.
        /// </summary>
        public bool UpdateReport()
        {
            foreach (InventoryLocation L in Settings.InventoryLocations)
            {
                foreach (DataRow G in Groups.Rows)
                {
                    G["QUANTITY"] = 0;
                    G["AMOUNT"] = 0;
                }

                foreach (DataRow C in Companies.Rows)
                {
                    C["QUANTITY"] = 0;
                    C["AMOUNT"] = 0;
                }

                // Zeroing first makes a goods row with no Items row at this location show 0 rather
                // than empty.
                foreach (DataRow D in T.Rows)
                {
                    D[L.QuantityField] = 0;
                    D[L.AmountField] = 0;
                }

                if (Items != null)
                {
                    foreach (DataRow I in Items.Rows)
                    {
                        if ((int)I["LOCATION"] == L.ID)
                        {
                            // These calls also rewrite missing or unknown group and company ids in
                            // Items as 0, which later rebuilds then read.
                            UpdateGroup(I);
                            UpdateCompany(I);

                            // Items under a collapsed group have no display row and are skipped
                            // here, but their figures still count in their group's totals.
                            DataRow R = this.GoodsRow((int)I["GOODS"]);
                            if (R != null)
                            {
                                R[L.QuantityField] = I["QUANTITY"];
                                R[L.AmountField] = I["AMOUNT"];
                            }
                        }
                    }
                }

                if (DrawMode == "G")
                {
                    foreach (DataRow G in Groups.Rows)
                    {
                        // GroupRow matches the GROUP column, which GetNewRow leaves at 0 on goods
                        // rows, so only drawn group rows with this ID receive totals.
                        DataRow R = this.GroupRow((int)G["ID"]);
                        if (R != null)
                        {
                            R[L.QuantityField] = G["QUANTITY"];
                            R[L.AmountField] = G["AMOUNT"];
                        }
                    }
                }

                if (DrawMode == "C")
                {
                    foreach (DataRow G in Companies.Rows)
                    {
                        DataRow R = this.GroupRow((int)G["ID"]);
                        if (R != null)
                        {
                            R[L.QuantityField] = G["QUANTITY"];
                            R[L.AmountField] = G["AMOUNT"];
                        }
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Linear search of T by GOODS; null when the goods is not drawn.
        /// </summary>
        private DataRow GoodsRow(int Goods)
        {
            foreach (DataRow R in T.Rows)
            {

                if ((int)R["GOODS"] == Goods) { return R; }
            }

            return null;
        }
        /// <summary>
        /// Linear search of T by GROUP; returns the first match or null.
        /// </summary>
        private DataRow GroupRow(int Group)
        {
            foreach (DataRow R in T.Rows)
            {
                if ((int)R["GROUP"] == Group) { return R; }
            }

            return null;
        }
        /// <summary>
        /// Adds item I's figures to its group and each ancestor; a DBNull or unknown group id is
        /// rewritten as 0, so the item counts in no group.
        /// </summary>
        private void UpdateGroup(DataRow I)
        {
            if (I["GOODSGROUP"] == DBNull.Value) { I["GOODSGROUP"] = 0; }
            int GroupIndex = (int)I["GOODSGROUP"];

            if (GroupIndex > 0)
            {
                DataRow G = this.GetGroupRow(GroupIndex);
                if (G != null)
                {
                    this.UpdateGroupValues(I, G);
                    this.BubbleGroup(I, G);
                }
                else { I["GOODSGROUP"] = 0; }
            }
        }
        /// <summary>
        /// Adds item I's figures to its company only, since companies have no parents; DBNull or
        /// unknown ids become 0.
        /// </summary>
        private void UpdateCompany(DataRow I)
        {
            if (I["GOODSCOMPANY"] == DBNull.Value) { I["GOODSCOMPANY"] = 0; }
            int CompanyIndex = (int)I["GOODSCOMPANY"];

            if (CompanyIndex > 0)
            {
                DataRow C = this.GetCompanyRow(CompanyIndex);
                if (C != null)
                {
                    this.UpdateGroupValues(I, C);
                }
                else { I["GOODSCOMPANY"] = 0; }
            }
        }
        /// <summary>
        /// Linear search of Groups by ID; null when not found.
        /// </summary>
        private DataRow GetGroupRow(int GroupId)
        {
            foreach (DataRow G in Groups.Rows)
            {
                if ((int)G["ID"] == GroupId)
                {
                    return G;
                }
            }

            return null;
        }
        private DataRow GetCompanyRow(int CompanyId)
        {
            foreach (DataRow C in Companies.Rows)
            {
                if ((int)C["ID"] == CompanyId)
                {
                    return C;
                }
            }

            return null;
        }
        /// <summary>
        /// Adds I's QUANTITY and AMOUNT to G's running totals, which UpdateReport sets to 0
        /// beforehand.
        /// </summary>
        private void UpdateGroupValues(DataRow I, DataRow G)
        {
            G["QUANTITY"] = (decimal)G["QUANTITY"] + (decimal)I["QUANTITY"];
            G["AMOUNT"] = (decimal)G["AMOUNT"] + (decimal)I["AMOUNT"];
        }
        /// <summary>
        /// Climbs through PARENT, adding I's figures to each ancestor; the climb ends when PARENT
        /// is DBNull or names no group in Groups.
        /// </summary>
        private void BubbleGroup(DataRow I, DataRow G)
        {
            if (G["PARENT"] != DBNull.Value)
            {
                DataRow H = this.GetGroupRow((int)G["PARENT"]);
                if (H != null)
                {
                    this.UpdateGroupValues(I, H);
                    this.BubbleGroup(I, H);
                }
            }
        }

        /// <summary>
        /// Re-runs the report for the chosen period and document: runs the SQL from
        /// ReportsSQL.LocationGMTable, executes ONEX.LOCATIONGM with operator, session, dates,
        /// document id and the tax-inclusive flag, reads #GOODS filtered by Type into Items, then
        /// rebuilds T.
        /// </summary>
        public async Task<bool> GetGMAsync()
        {
            bool Done = false;

            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            SqlConnection Connection = null;

            try
            {
                // A start date after the end date is raised as an error and shown by the catch
                // below.
                if (From.Date.Value.Date.GetJustDate() > To.Date.Value.Date.GetJustDate())
                {
                    throw new DorlenoException("Invalid Period !");
                }

                Connection = await ConnectionString.GetConnectionAsync();

                // All commands share one connection because the final select reads #GOODS, a
                // temporary table that SQL Server keeps per session.
                SqlCommand Command = new SqlCommand(ReportsSQL.LocationGMTable(), Connection);
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = "EXEC ONEX.LOCATIONGM @OPERATOR, @SESSION, @FROM, @TO, @DOCUMENT, @NET;";
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@FROM", From.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@TO", To.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@DOCUMENT", this.GetDocument());
                // "Y" when the tax-inclusive box is checked.
                Command.Parameters.AddWithValue("@NET", IT.IsChecked == true ? "Y" : "N");
                await Command.ExecuteNonQueryAsync();
                Command.Parameters.Clear();

                // Type maps to one of three fixed filter texts; ordering by NAME sets the order of
                // item rows within each group.
                Command.CommandText = "SELECT * FROM #GOODS " + (Type == "G" ? " WHERE TYPE = 'G' " : Type == "S" ? " WHERE TYPE = 'S' " : "") + "ORDER BY NAME;";
                Items = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                Done = await this.FillTableAsync();
            }
            catch (Exception X)
            {
                Done = false;
                ExceptionMessage.ShowError(X, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Wait.Visibility = Visibility.Hidden;
                Message.Visibility = Visibility.Hidden;

                // The grid reset and time stamp happen only on success, while both panels are
                // re-enabled either way.
                if (Done)
                {
                    LocGMGrid.Reset();
                    StatusBox.Text = Utility.GetUpdatedTime();
                }

                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }

            this.PushFocus();
            return Done;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            this.GetGMAsync();
        }

        private void QAChecked(object sender, RoutedEventArgs e) { FillGraphData(); }

        /// <summary>
        /// Opens the transactions dialog for the goods and location under the current cell. The row
        /// must be a goods row with GOODS above 0, which skips group rows, and the column must be a
        /// location's quantity or amount column; otherwise nothing opens and focus returns to the
        /// grid.
        /// </summary>
        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            if (LocGMGrid.HasRows())
            {
                DataRow R = LocGMGrid.GetCurrentDataRow();
                DGridColumn Column = LocGMGrid.GetCurrentCell().Column;

                if (R["GOODS"] != DBNull.Value && (int)R["GOODS"] > 0)
                {
                    InventoryLocation Location = null;

                    foreach (InventoryLocation L in Settings.InventoryLocations)
                    {
                        if (Column.FieldName == L.QuantityField || Column.FieldName == L.AmountField) { Location = L; break; }
                    }

                    if (Location != null)
                    {
                        try
                        {
                            ReportParams Params = new ReportParams();
                            Params.Goods = (int)R["GOODS"];
                            // Trimmed to drop the level indent.
                            Params.GoodsName = ((string)R["NAME"]).Trim();
                            Params.Location = Location.ID;
                            Params.LocationName = Location.Name;
                            Params.From = From.Date.Value.Date.GetJustDate();
                            Params.To = To.Date.Value.Date.GetJustDate();
                            Params.Document = this.GetDocument();
                            Params.IsReady = true;

                            // Shown modally with this window as owner, using the same period and
                            // document as the report.
                            new GATransactions() { Params = Params, Owner = this }.ShowDialog();
                        }
                        catch (Exception X)
                        {
                            ExceptionMessage.ShowError(X, this.Title);
                        }
                    }
                }
            }

            this.PushFocus();
        }
    }
}

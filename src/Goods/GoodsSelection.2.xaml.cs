/*
 * Lets the user browse goods and services in a database-backed grid, optionally narrowed by group,
 * vendor, a filter panel and stock, and hands the chosen row back to the caller through RetParams.
 * Window_Loaded builds the columns and data source in StartGrid, positions the cursor, and only
 * then sets Started, which every filter, sort and paint handler checks before changing the grid.
 * Each filter is kept as a named WHERE clause on the grid (GFILTER, FSTOCK, GF), and every change
 * is followed by Reset and a refocus. After each grid paint GetBalance reads the current row and
 * queries the database for its stock and image. Select copies the row's fields into RetParams and
 * closes; the caller must set RetParams before the window loads, because Window_Loaded and
 * StartGrid read it.
 */
using Microsoft.Data.SqlClient;


using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;


namespace Dorleno.Goods
{
    public partial class GoodsSelection : Window
    {
        /// <summary>
        /// ID of the goods whose picture is in ImageBox, so GetBalance reloads the picture only
        /// when the cursor moves to a different ID. Setting it to 0 (F3 toggle, empty grid) makes
        /// the next GetBalance call load the picture again for any row with a nonzero ID.
        /// </summary>
        private int ImageId;

        /// <summary>
        /// StartGrid calls GoodsGrid.Start while this is still false, so the paint callback
        /// GridAfterPaint does nothing during the first load; Window_Loaded then calls GetBalance
        /// itself.
        /// </summary>
        private bool Started;

        /// <summary>
        /// StartGrid registers the group and vendor clause from GetFilter under this key, and
        /// SetFilter passes the same key whenever the group selection changes.
        /// </summary>
        private readonly string FilterName = "GFILTER";

        /// <summary>
        /// Carries input and output. Window_Loaded and StartGrid read Key, ID, SubDocument and
        /// Location. Select writes ID, Name, Type, PCT, IsBatch and Unit, and sets Cancelled to
        /// false. Closing any other way leaves Cancelled as the caller set it.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public GoodsSelection()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        #region Initialise

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Index 0 is name order and index 1 is code order, matching Sort_Changed. Because
            // Started is still false here, Sort_Changed ignores this change; StartGrid picks the
            // sort column from Settings.GoodsSort itself.
            SortOrder.SelectedIndex = Settings.GoodsSort == "N" ? 0 : 1;

            try
            {
                StartGrid();


                // A typed alphanumeric key, for example when the window is opened by typing in a
                // field, takes precedence. Only when no such key was passed does a positive ID
                // place the cursor on that goods row.
                if (RetParams.Key != Key.None && Utility.IsAlphaNumericKey(RetParams.Key))
                {
                    GoodsGrid.RepositionKey(RetParams.Key);
                }
                else if (RetParams.ID > 0)
                {
                    GoodsGrid.RepositionNew(RetParams.ID.ToString());
                }

                // From here on, the filter, sort and paint handlers may reset the grid. Before
                // this, and after a failed start, they run as no-ops.
                Started = true;
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // The filter panel is initialised only when the caller supplied a SubDocument. This
            // also runs after a failed start, but Set_Filter then returns early because Started is
            // false.
            if (RetParams.SubDocument != null)
            {
                Filter.SubDocument = RetParams.SubDocument;

                Filter.Loaded += Filter_Loaded;
            }

            // GetBalance is needed here because the paint callbacks during StartGrid were ignored
            // while Started was false, so the stock panel would otherwise stay empty until the
            // next repaint.
            GetBalance();

            PushFocus();

            // This must run after Started is set, or SetStockFilter would skip adding the stock
            // clause.
            SetStockFilter();
        }

        /// <summary>
        /// The panel's saved filter is applied only when InitFilter reports success.
        /// </summary>
        private void Filter_Loaded(object sender, RoutedEventArgs e)
        {
            if (Filter.InitFilter())
            {
                Set_Filter();
            }
        }

        /// <summary>
        /// GetFilter reads Groups.ID, so rebuilding the clause is enough to follow the new group.
        /// </summary>
        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        #endregion

        #region Filter

        /// <summary>
        /// Builds the SQL condition for active rows, the chosen group and the vendor. For example,
        /// with Groups.ID = 12 and SubGroup checked it returns "ACTIVE = 'Y' AND (GOODSGROUP = 12
        /// OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(12)))". When Groups.ID is 0 or
        /// negative there is no group condition. The vendor condition is added only when
        /// ExternalAccount is positive and UserFilter is on.
        /// </summary>
        public string GetFilter()
        {
            string Filter = "ACTIVE = 'Y'";

            if (Groups.ID > 0)
            {
                if (SubGroup.IsChecked == true)
                {
                    Filter = Filter + " AND (GOODSGROUP = " + Groups.ID.ToString()
                        + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                }
                else
                {
                    Filter = Filter + " AND GOODSGROUP = " + Groups.ID.ToString();
                }
            }

            if (Settings.ExternalAccount > 0 && Settings.UserFilter)
            {
                Filter = Filter + " AND ONEX.GOODSVENDOR(ID) = " + Settings.ExternalAccount.ToString();
            }

            return Filter;
        }

        /// <summary>
        /// Replaces the group clause and reloads the grid. Before Started it does nothing, which
        /// lets Group_Changed and the SubGroup events fire harmlessly while the window is being
        /// built.
        /// </summary>
        public void SetFilter()
        {
            if (Started)
            {
                string Filter = GetFilter();

                GoodsGrid.AddWhere(FilterName, Filter);

                GoodsGrid.Reset();

                PushFocus();
            }
        }

        /// <summary>
        /// Adds the FSTOCK clause only when the SubDocument asks for stock. Rows whose TYPE is not
        /// 'G' always pass. A 'G' row passes only when ONEX.GETGOODSCBAL, called with its ID, 0 and
        /// RetParams.Location, returns more than zero.
        /// </summary>
        public void SetStockFilter()
        {
            if (Started && RetParams.SubDocument != null)
            {
                if (RetParams.SubDocument.Stock)
                {
                    string Filter = "IIF(TYPE = 'G', IIF(ONEX.GETGOODSCBAL(ID, 0, " + RetParams.Location.ToString()
                        + ") > 0, 'Y', 'N'), 'Y') = 'Y'";

                    GoodsGrid.AddWhere("FSTOCK", Filter);

                    GoodsGrid.Reset();

                    PushFocus();
                }
            }
        }

        /// <summary>
        /// Checking and unchecking both rebuild the clause, because GetFilter reads
        /// SubGroup.IsChecked to choose between the single group and the group plus its children.
        /// </summary>
        private void Subgroup_Checked(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        private void Subgroup_Unchecked(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        /// <summary>
        /// This only shows the panel. The filter is applied later, when the panel raises the event
        /// handled by SetFilter_SetFilter.
        /// </summary>
        private void Filter_Click(object sender, MouseButtonEventArgs e)
        {
            Filter.Visibility = Visibility.Visible;
        }

        private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
        {
            Set_Filter();
        }

        /// <summary>
        /// Applies the filter panel's condition under its own key "GF", so it is kept apart from
        /// the GFILTER and FSTOCK clauses. An empty condition removes the GF clause instead of
        /// adding an empty one.
        /// </summary>
        private void Set_Filter()
        {
            if (!Started)
            {
                return;
            }

            string Filter = this.Filter.GetFilter();

            if (string.IsNullOrEmpty(Filter))
            {
                GoodsGrid.RemoveWhere("GF", true);
            }
            else
            {
                GoodsGrid.AddWhere("GF", Filter);
            }

            GoodsGrid.Reset();

            PushFocus();
        }

        #endregion

        #region Sort

        /// <summary>
        /// Index 0 sorts by NAME and any other index by CODE. F2 in ProcessKey changes the selected
        /// index, so it also ends up here.
        /// </summary>
        private void Sort_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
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

        #endregion

        #region Grid

        /// <summary>
        /// Defines the grid: first the visible columns, several of them conditional on settings,
        /// then the hidden ID, UNIT, TYPE, GOODSGROUP, PRICETABLE, ACTIVE and PICTURE columns that
        /// GetBalance, Select and the other handlers read by field name. A Function holds the SQL
        /// expression the column is read from, usually aliased to its FieldName. The method ends by
        /// attaching a SQL data source on ONEX.GOODS with the initial GFILTER clause and starting
        /// the grid.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;


            Column = new(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";

            // With LongName on, the LONGNAME column takes the name sort instead. The column that
            // fills spare width is NAME (or LONGNAME) when images are off, and GNAME when images
            // are on, which leaves room for the picture.
            if (Settings.GoodsSort == "N" && !Settings.LongName)
            {
                Column.IsSortColumn = true;
            }

            if (!Settings.LongName)
            {
                Column.FillGrid = !Settings.ShowImagesInSelection;
            }

            GoodsGrid.Columns.Add(Column);


            if (Settings.LongName)
            {
                Column = new(DGridColumnType.TextBox, GoodsGrid);
                Column.DataType = DGridDataType.String;
                Column.Header = "Long Name";
                Column.Footer = "";
                Column.FieldName = "LONGNAME";

                if (Settings.GoodsSort == "N")
                {
                    Column.IsSortColumn = true;
                }

                Column.FillGrid = !Settings.ShowImagesInSelection;
                GoodsGrid.Columns.Add(Column);
            }


            if (Settings.LocalName)
            {
                Column = new(DGridColumnType.TextBox, GoodsGrid);
                Column.DataType = DGridDataType.String;
                Column.Header = "Language";
                Column.Footer = "";
                Column.FieldName = "LOCALNAME";
                Column.Function = "ONEX.GETUNAME(ID) AS LOCALNAME";

                GoodsGrid.Columns.Add(Column);
            }


            Column = new(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.Footer = "";
            Column.FieldName = "UNITNAME";
            Column.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";

            GoodsGrid.Columns.Add(Column);


            Column = new(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "HSN";
            Column.ToolTip = "HSN or SAC";
            Column.Footer = "";
            Column.FieldName = "HSNNAME";
            Column.Function = "ONEX.GETHSN(HSN) AS HSNNAME";

            GoodsGrid.Columns.Add(Column);


            Column = new(DGridColumnType.CheckBox, GoodsGrid);
            Column.Header = "B";
            Column.ToolTip = "Use Batches";
            Column.Footer = "";
            Column.FieldName = "BATCH";
            // A value of "Y" is shown as checked; any other value, including an empty one, is
            // shown unchecked.
            Column.GetBool = delegate (string value)
            {
                return value == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;

            GoodsGrid.Columns.Add(Column);


            Column = new(DGridColumnType.CheckBox, GoodsGrid);
            Column.Header = "I";
            Column.ToolTip = "Track Each Item";
            Column.Footer = "";
            Column.FieldName = "ITEM";
            Column.GetBool = delegate (string value)
            {
                return value == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;

            GoodsGrid.Columns.Add(Column);


            Column = new(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.Footer = "";
            Column.FieldName = "CODE";

            if (Settings.GoodsSort == "C")
            {
                Column.IsSortColumn = true;
            }

            GoodsGrid.Columns.Add(Column);


            Column = new(DGridColumnType.IconBox, GoodsGrid);
            Column.Header = "T";
            Column.Footer = "";
            Column.ToolTip = "Goods or Service";
            Column.FieldName = "ICON";
            // The SQL turns TYPE into the text "Goods", "Service" or "None", and that text is the
            // value the icon column receives.
            Column.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;

            GoodsGrid.Columns.Add(Column);


            Column = new(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = Settings.Global.TaxSystem;
            Column.Footer = "";
            Column.FieldName = "TNAME";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";

            GoodsGrid.Columns.Add(Column);


            if (Settings.Retail)
            {
                Column = new(DGridColumnType.TextBox, GoodsGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = Settings.SellingRates.SaleRateA;
                Column.Footer = "";
                Column.FieldName = "RETAIL";
                Column.Function = "ONEX.GETGOODSRATE(DEFBATCH, 'A') AS RETAIL";
                Column.FormatString = Settings.Global.NumberFormat;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                Column.CoerceDecimal = Utility.CoerceDecimal;

                GoodsGrid.Columns.Add(Column);
            }


            if (Settings.Purchase)
            {
                Column = new(DGridColumnType.TextBox, GoodsGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = "Purchase";
                Column.ToolTip = "Purchase Price";
                Column.Footer = "";
                Column.FieldName = "PRATE";
                Column.Function = "ONEX.GETGOODSRATE(DEFBATCH, 'P') AS PRATE";
                Column.FormatString = Settings.Global.NumberFormat;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                Column.CoerceDecimal = Utility.CoerceDecimal;

                GoodsGrid.Columns.Add(Column);
            }


            if (Settings.MRP)
            {
                Column = new(DGridColumnType.TextBox, GoodsGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = "M.R.P.";
                Column.ToolTip = "Maximum Retail Price";
                Column.Footer = "";
                Column.FieldName = "MRP";
                Column.Function = "ONEX.GETGOODSRATE(DEFBATCH, 'M') AS MRP";
                Column.FormatString = Settings.Global.NumberFormat;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                Column.CoerceDecimal = Utility.CoerceDecimal;

                GoodsGrid.Columns.Add(Column);
            }


            // Shown only for stock-aware documents. The stock is read for RetParams.Location, and
            // rows whose TYPE is not 'G' show 0.
            if (RetParams.SubDocument != null && RetParams.SubDocument.Stock)
            {
                Column = new(DGridColumnType.TextBox, GoodsGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = "Stock";
                Column.ToolTip = "Current Stock\n(" + Settings.Global.LocationName + ")";
                Column.Footer = "";
                Column.FieldName = "STOCK";
                Column.Function = "IIF(TYPE = 'G', ONEX.GETGOODSCBAL(ID, 0, " + RetParams.Location.ToString() + "), 0) AS STOCK";
                Column.FormatString = Settings.Global.QuantityFormat;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                Column.CoerceDecimal = Utility.CoerceDecimal;

                GoodsGrid.Columns.Add(Column);
            }


            Column = new(DGridColumnType.TextBox, GoodsGrid);

            Column.DataType = DGridDataType.String;
            // Settings.GroupMan decides both the header and the SQL function: "G" shows the goods
            // group, and any other value shows the company.
            Column.Header = Settings.GroupMan == "G" ? "Category" : Settings.Global.Manufacturer;
            Column.Footer = "";
            Column.FieldName = "GNAME";
            Column.FillGrid = Settings.ShowImagesInSelection;
            Column.Function = Settings.GroupMan == "G" ? "ONEX.GETGOODSGROUP (GOODSGROUP)" : "ONEX.GETGOODSLONGCOMPANY (GOODSCOMPANY)";

            GoodsGrid.Columns.Add(Column);


            Column = new(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // Hidden primary key. RepositionNew and TrySelect locate rows by this value, and it is
            // passed to RepositionNew as text.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;

            GoodsGrid.Columns.Add(Column);


            Column = new(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "U";
            Column.Footer = "";
            Column.FieldName = "UNIT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;

            GoodsGrid.Columns.Add(Column);


            Column = new(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "GS";
            Column.Footer = "";
            Column.FieldName = "TYPE";
            Column.Hidden = true;

            GoodsGrid.Columns.Add(Column);


            Column = new(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "GID";
            Column.Footer = "";
            Column.FieldName = "GOODSGROUP";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;

            GoodsGrid.Columns.Add(Column);


            Column = new(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "PCT";
            Column.Footer = "";
            Column.FieldName = "PRICETABLE";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;

            GoodsGrid.Columns.Add(Column);


            Column = new(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "A";
            Column.Footer = "";
            Column.FieldName = "ACTIVE";
            Column.Hidden = true;

            GoodsGrid.Columns.Add(Column);


            Column = new(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Image";
            Column.Footer = "";
            Column.FieldName = "PICTURE";
            Column.Hidden = true;

            GoodsGrid.Columns.Add(Column);


            // The grid starts with only the GFILTER clause. FSTOCK and GF are added after Started
            // is set.
            string Filter = GetFilter();

            Dictionary<string, string> WhereList = [];

            WhereList.Add(FilterName, Filter);

            GoodsGrid.BrowseData = new SQLBrowse(GoodsGrid, ConnectionString.Database, "ONEX.GOODS", null, WhereList);

            // The hooks are assigned before Start, so they are already in place for the first
            // paint.
            GoodsGrid.AfterPaintAction = GridAfterPaint;
            GoodsGrid.ProcessKey = ProcessKey;
            GoodsGrid.Start();
        }

        /// <summary>
        /// Keeps the stock panel and the picture in step with the current row after every grid
        /// paint, but only once the window has finished loading.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            if (Started)
            {
                GetBalance();
            }
        }

        /// <summary>
        /// Returns true only for the four keys it handles (Enter, Escape, F2, F3). For any other
        /// key it returns false and leaves handling to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Cancel = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Cancel = true;
                    break;

                case Key.Escape:
                    this.Cancel();
                    Cancel = true;
                    break;

                case Key.F2:
                    // Only the index is flipped here; the SelectionChanged handler Sort_Changed
                    // then sets the column and reloads the grid.
                    SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
                    Cancel = true;
                    break;

                // F3 switches the stored ShowImagesInSelection setting, but only when images are
                // enabled at all. The key is still reported as handled when they are not.
                case Key.F3:
                    if (Settings.ShowImages)
                    {
                        Settings.ShowImagesInSelection = !Settings.ShowImagesInSelection;

                        // Clearing ImageId forces the picture to reload. When images are turned
                        // on, RefreshGrid repaints the grid, GridAfterPaint calls GetBalance, and
                        // GetBalance loads the current row's picture.
                        ImageBox.Source = null;
                        ImageId = 0;

                        if (Settings.ShowImagesInSelection)
                        {
                            ImageBorder.Visibility = Visibility.Visible;
                            GoodsGrid.RefreshGrid();
                        }
                        else
                        {
                            ImageBorder.Visibility = Visibility.Collapsed;
                        }
                    }

                    Cancel = true;
                    break;
            }

            return Cancel;
        }

        /// <summary>
        /// Reads TYPE and ID from the current row and, when images are shown, the picture. For 'G'
        /// rows it also reads UNIT and BATCH, queries the stock at RetParams.Location and fills the
        /// stock controls. OK becomes true only when a 'G' row completes without error, so
        /// services, read errors and database errors all hide the stock caption, amount and unit
        /// text.
        /// </summary>
        public void GetBalance()
        {
            bool OK = false;

            if (GoodsGrid.HasRows())
            {
                SqlConnection Connection = null;

                try
                {
                    string Type = "";
                    int Goods = 0;
                    int Unit = 0;
                    bool BatchQuantity = false;
                    string ImagePath = "";
                    FieldValue Value;

                    Value = GoodsGrid.GetCurrentFieldValue("TYPE");
                    if (Value.Present)
                    {
                        Type = (string)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Value = GoodsGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        Goods = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // ImageId is stored before the picture loads, so a picture that fails to load
                    // is not tried again for the same row. Only a path containing "http" is
                    // loaded; any other path leaves the image empty.
                    if (Settings.ShowImagesInSelection && Goods != ImageId)
                    {
                        ImageId = Goods;
                        ImageBox.Source = null;

                        Value = GoodsGrid.GetCurrentFieldValue("PICTURE");
                        if (Value.Present)
                        {
                            ImagePath = (string)Value.Value;

                            if (!string.IsNullOrEmpty(ImagePath))
                            {
                                if (ImagePath.Contains("http"))
                                {
                                    ImageBox.Source = Utility.GetImage(ImagePath);
                                }
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }


                    if (Type == "G")
                    {
                        Value = GoodsGrid.GetCurrentFieldValue("UNIT");
                        if (Value.Present)
                        {
                            Unit = (int)Value.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        Value = GoodsGrid.GetCurrentFieldValue("BATCH");
                        if (Value.Present)
                        {
                            if ((string)Value.Value == "Y")
                            {
                                BatchQuantity = true;
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }


                        decimal Quantity = 0;
                        decimal Whole = 0;
                        decimal Part = 0;

                        // The connection is opened only for 'G' rows. The finally block hands
                        // Connection to CloseConnection on every path, including when it is still
                        // null.
                        MeasurementUnit MeasurementUnit = MeasurementUnit.GetUnit(Unit);


                        Connection = ConnectionString.GetConnection();

                        SqlCommand Command = new("SELECT ONEX.GETCURRENTSTOCK (@GOODS, 0, @LOCATION)", Connection);
                        Command.Parameters.AddWithValue("@GOODS", Goods);
                        Command.Parameters.AddWithValue("@LOCATION", RetParams.Location);

                        // A database NULL leaves Quantity at 0.
                        object TempQuantity = Command.ExecuteScalar();

                        if (TempQuantity != DBNull.Value)
                        {
                            Quantity = (decimal)TempQuantity;
                        }

                        // The second query runs only for batch goods with a dual unit, and its
                        // result replaces Whole.
                        if (BatchQuantity && MeasurementUnit.Dual)
                        {
                            Command.CommandText = "SELECT ONEX.GETGOODSCBAL (@GOODS, 0, @LOCATION)";
                            TempQuantity = Command.ExecuteScalar();

                            if (TempQuantity != DBNull.Value)
                            {
                                Whole = (decimal)TempQuantity;
                            }
                        }


                        // Non-dual units show Quantity as it is. For a dual unit without batches,
                        // Quantity is taken in the smaller division: with Conversion 12 and
                        // Quantity 30, the amount is 2.5, Whole is (30 − 6) / 12 = 2 and Part is
                        // 6, giving "Unit    (2 Unit 6 Division)". A Conversion of 0 throws
                        // DivideByZeroException, which the catch below reports.
                        if (!MeasurementUnit.Dual)
                        {
                            Stock.OriginalAmount = Quantity;
                            StockText.Text = MeasurementUnit.Unit;
                        }
                        else if (!BatchQuantity)
                        {
                            Stock.OriginalAmount = Quantity / MeasurementUnit.Conversion;

                            Whole = (Quantity - (Quantity % MeasurementUnit.Conversion)) / MeasurementUnit.Conversion;
                            Part = (Quantity % MeasurementUnit.Conversion);

                            StockText.Text = MeasurementUnit.Unit + "    (" + Whole.ToString("F0") + " " + MeasurementUnit.Unit
                                + " " + Part.ToString(Settings.Global.QuantityFormat) + " " + MeasurementUnit.Division + ")";
                        }
                        else
                        {
                            // For a dual unit with batches, the amount comes from the second
                            // query, and the text shows the first query's Quantity in the division
                            // unit.
                            Stock.OriginalAmount = Whole;

                            StockText.Text = MeasurementUnit.Unit + "    (" + Quantity.ToString(Settings.Global.QuantityFormat)
                                + " " + MeasurementUnit.Division + ")";
                        }

                        OK = true;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
            }
            else
            {
                // With no rows, the picture is cleared and ImageId reset, so a later row reloads
                // its picture.
                if (Settings.ShowImagesInSelection)
                {
                    ImageId = 0;
                    ImageBox.Source = null;
                }
            }

            // All three stock controls are hidden together whenever no balance was produced.
            BCaption.Visibility = OK ? Visibility.Visible : Visibility.Hidden;
            Stock.Visibility = OK ? Visibility.Visible : Visibility.Hidden;
            StockText.Visibility = OK ? Visibility.Visible : Visibility.Hidden;
        }

        #endregion

        #region Return

        /// <summary>
        /// Copies the current row into RetParams in a fixed order. A read failure, or an ACTIVE
        /// value of "N", throws after some fields may already be written, and the catch keeps the
        /// window open without setting Cancelled.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() && GoodsGrid.HasRows())
            {
                try
                {
                    FieldValue Value;

                    Value = GoodsGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        RetParams.ID = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Value = GoodsGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present)
                    {
                        RetParams.Name = (string)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }


                    Value = GoodsGrid.GetCurrentFieldValue("TYPE");
                    if (Value.Present)
                    {
                        RetParams.Type = (string)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Value = GoodsGrid.GetCurrentFieldValue("PRICETABLE");
                    if (Value.Present)
                    {
                        RetParams.PCT = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Value = GoodsGrid.GetCurrentFieldValue("ACTIVE");
                    if (Value.Present)
                    {
                        if ((string)Value.Value == "N")
                        {
                            throw new DorlenoException(RetParams.Name + "\nThis Goods or Service is not enabled !");
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Value = GoodsGrid.GetCurrentFieldValue("BATCH");
                    if (Value.Present)
                    {
                        if ((string)Value.Value == "Y")
                        {
                            // IsBatch is only ever set to true here, so for a row whose BATCH is
                            // not "Y" it keeps whatever value the caller set.
                            RetParams.IsBatch = true;
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Value = GoodsGrid.GetCurrentFieldValue("UNIT");
                    if (Value.Present)
                    {
                        RetParams.Unit = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }


                    // This is reached only after every field was read, so Cancelled is false only
                    // for a complete selection.
                    RetParams.Cancelled = false;

                    Close();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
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
            GoodsGrid.Focus();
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
        /// Opens the goods list as a modal dialog. If it reports a positive LastID, the grid moves
        /// to that row and TrySelect may pick it straight away. Otherwise the grid is refreshed in
        /// place so that edits made in the list are shown.
        /// </summary>
        private void NewGoods_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoodsList GoodsList = new()
                {
                    AutoSelect = Settings.AutoSelect,
                    Owner = this
                };
                GoodsList.ShowDialog();

                if (GoodsList.LastID > 0)
                {
                    GoodsGrid.RepositionNew(GoodsList.LastID.ToString());
                    TrySelect(GoodsList.LastID);
                }
                else
                {
                    GoodsGrid.RepositionRefresh();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }

            PushFocus();
        }

        /// <summary>
        /// Selects the row only when auto-select is on and the cursor actually landed on the given
        /// ID. If the new goods is excluded by the current filters, for example because it belongs
        /// to another group, the cursor is elsewhere and nothing is selected.
        /// </summary>
        public void TrySelect(int ID)
        {
            if (Settings.AutoSelect && this.IsValid() && GoodsGrid.HasRows())
            {
                try
                {
                    FieldValue Value;

                    Value = GoodsGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        if ((int)Value.Value == ID)
                        {
                            Select();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
        }

        /// <summary>
        /// Opens the editor for the current row's ID and refreshes the grid in place only when the
        /// editor sets Params.Done.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && GoodsGrid.HasRows())
            {
                try
                {
                    IOParams Params = new();
                    FieldValue Value;

                    Value = GoodsGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        Params.ID = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }


                    EditGoods EditGoods = new()
                    {
                        Params = Params,
                        Owner = this
                    };
                    EditGoods.ShowDialog();

                    if (Params.Done)
                    {
                        GoodsGrid.RepositionRefresh();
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
        /// Opens the full picture viewer for the current row, whatever the ShowImagesInSelection
        /// setting is.
        /// </summary>
        private void Show_Image(object sender, RoutedEventArgs e)
        {
            if (GoodsGrid.HasRows())
            {
                try
                {
                    OtherReports.DisplayImage Display = new()
                    {
                        ImageEntity = ImageEntity.Goods
                    };
                    FieldValue Value;

                    Value = GoodsGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        Display.ID = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Value = GoodsGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present)
                    {
                        Display.EntityName = (string)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Display.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Opens the row's long text read-only (IsEdit is false), keyed by the goods ID and titled
        /// with its name.
        /// </summary>
        private void Show_Description(object sender, RoutedEventArgs e)
        {
            if (GoodsGrid.HasRows())
            {
                try
                {
                    Miscellaneous.LongText Text = new()
                    {
                        IsEdit = false
                    };
                    FieldValue Value;

                    Value = GoodsGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        Text.Goods = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Value = GoodsGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present)
                    {
                        Text.GoodsName = (string)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Text.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }

            PushFocus();
        }

        #endregion
    }
}

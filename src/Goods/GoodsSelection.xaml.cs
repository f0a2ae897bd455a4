/*
 * Runs the goods picker window. StartGrid builds the grid columns and an SQL browse over
 * ONEX.GOODS once, at load. After that, each change to the group selector, the Sub Groups box, the
 * stock rule or the filter panel stores a named where-condition in the grid and resets the grid.
 * After each repaint, GetBalance reads the current row's hidden fields, queries stock for goods at
 * RetParams.Location, and shows the result below the grid along with a cached picture. Select
 * copies the current row into RetParams, clears Cancelled and closes; Cancel closes without
 * touching RetParams. The Started flag holds back filter, sort and balance work until
 * Window_Loaded has built the grid, so RetParams must be set before the window is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for GoodsSelection.xaml
    /// </summary>
    public partial class GoodsSelection : Window
    {       
        /// <summary>
        /// Set by the caller before the window is shown. Window_Loaded reads Key, ID, SubDocument
        /// and Location from it without a null check, and Select writes the chosen item back into
        /// it.
        /// </summary>
        public ReturnValue RetParams { get; set; }       
        /// <summary>
        /// Stays false until Window_Loaded has built the grid. While it is false, SetFilter,
        /// SetStockFilter, Sort_Changed and GridAfterPaint do nothing, so events raised during
        /// setup, such as the SortOrder change at load, never reset a grid that has no browse yet.
        /// </summary>
        private bool Started = false;
        /// <summary>
        /// Name under which the active, group and vendor condition from GetFilter is stored in the
        /// grid's where list, in both StartGrid and SetFilter, so every call writes to the same
        /// entry.
        /// </summary>
        private string FilterName = "GFILTER";
        /// <summary>
        /// ID of the goods whose picture is in ImageBox. GetBalance reloads the picture only when
        /// the current row's ID differs from this, and a value of 0 forces the next load.
        /// </summary>
        private int ImageId = 0;

        public GoodsSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Settings.GoodsSort 'N' selects Name and any other value selects Code. Started is
            // still false here, so Sort_Changed ignores this change and the first sort comes from
            // IsSortColumn in StartGrid.
            SortOrder.SelectedIndex = Settings.GoodsSort == "N" ? 0 : 1;

            try
            {
                // If building the columns and browse throws, the window is invalidated, and
                // Select, TrySelect and Edit_Click, which all check IsValid, then refuse to act.
                StartGrid();

                // An alphanumeric key that opened the picker jumps to the matching row. Otherwise
                // a positive ID positions the grid on that item.
                if (RetParams.Key != Key.None && Utility.IsAlphaNumericKey(RetParams.Key))
                    GoodsGrid.RepositionKey(RetParams.Key);
                else if (RetParams.ID > 0)
                    GoodsGrid.RepositionNew(RetParams.ID.ToString());

                // Set only once the grid is built, so later filter, sort and balance calls run.
                Started = true;
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            // The filter panel is wired only when the caller supplies a sub document, and its
            // filter is applied once the panel raises Loaded.
            if (RetParams.SubDocument != null)
            {
                Filter.SubDocument = RetParams.SubDocument;

                Filter.Loaded += Filter_Loaded;
            }

            // Called here because any paints during StartGrid happened while Started was false and
            // skipped GetBalance.
            GetBalance();

            PushFocus();

            // Runs last, after Started is true, so the stock condition is actually added and the
            // grid reset when the sub document asks for stock.
            SetStockFilter();
        }

        private void Filter_Loaded(object sender, RoutedEventArgs e)
        {
            // The panel's condition is applied only when InitFilter returns true.
            if (Filter.InitFilter())
                Set_Filter();
        }

        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        /// <summary>
        /// Builds the condition stored under FilterName. For example, Groups.ID 5 with Sub Groups
        /// checked gives ACTIVE = 'Y' AND (GOODSGROUP = 5 OR GOODSGROUP IN (SELECT ID FROM
        /// ONEX.GOODSGROUPCHILDREN(5))). With Groups.ID 0, only ACTIVE = 'Y' remains.
        /// </summary>
        public string GetFilter()
        {
            string Filter = "ACTIVE = 'Y'";

            if (Groups.ID > 0)
            {
                if (SubGroup.IsChecked.GetValueOrDefault())
                    Filter += " AND (GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                else
                    Filter += " AND GOODSGROUP = " + Groups.ID.ToString();
            }

            // The vendor condition is added only when an external account is set and
            // Settings.UserFilter is on.
            if (Settings.ExternalAccount > 0 && Settings.UserFilter)
                Filter += " AND ONEX.GOODSVENDOR(ID) = " + Settings.ExternalAccount.ToString();

            return Filter;
        }

        /// <summary>
        /// Replaces the FilterName condition with a fresh GetFilter result and reloads the grid. It
        /// runs when the Sub Groups box is checked or unchecked.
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

        public void SetStockFilter()
        {
            // Applies only when there is a sub document with its Stock flag set; StartGrid uses
            // the same test to decide whether the STOCK column exists.
            if (Started && RetParams.SubDocument != null && RetParams.SubDocument.Stock)
            {
                // Rows whose TYPE is not 'G' always pass. Goods rows pass only when
                // ONEX.GETGOODSCBAL at RetParams.Location is above zero, so a goods row at 0 is
                // hidden.
                string FilterString = "IIF(TYPE = 'G', IIF(ONEX.GETGOODSCBAL(ID, 0, " + RetParams.Location.ToString() + ") > 0, 'Y', 'N'), 'Y') = 'Y'";
                GoodsGrid.AddWhere("FSTOCK", FilterString);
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

        private void Filter_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Filter.Visibility = Visibility.Visible;
        }

        private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
        {
            Set_Filter();
        }

        /// <summary>
        /// Stores the filter panel's condition under 'GF'. An empty condition removes the 'GF'
        /// entry instead, so clearing the panel leaves only the FilterName and stock conditions.
        /// </summary>
        private void Set_Filter()
        {
            if (!Started)
                return;

            string Filter = this.Filter.GetFilter();

            if (string.IsNullOrEmpty(Filter))
                GoodsGrid.RemoveWhere("GF", true);
            else
                GoodsGrid.AddWhere("GF", Filter);

            GoodsGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Also reached from F2 in ProcessKey, which flips SelectedIndex and so raises this
        /// handler.
        /// </summary>
        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                if (SortOrder.SelectedIndex == 0)
                    GoodsGrid.SetSortColumn("NAME");
                else
                    GoodsGrid.SetSortColumn("CODE");
                
                GoodsGrid.Reset();
                PushFocus();
            }            
        }

        /// <summary>
        /// Column order here is display order. Each column reads FieldName from ONEX.GOODS, or,
        /// when Function is set, the SQL expression in Function. Which visible columns appear
        /// depends on Settings flags. The hidden columns at the end still load ID, UNIT, TYPE,
        /// GOODSGROUP, PRICETABLE, ACTIVE and PICTURE, so GetBalance and Select can read them from
        /// the current row.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dc.DataType = DGridDataType.String;
            dc.Header = "Name";
            dc.Footer = "";
            dc.FieldName = "NAME";
            // When LongName is on, LONGNAME takes the sort and fill roles and NAME gets neither.
            if (Settings.GoodsSort == "N" && !Settings.LongName)
                dc.IsSortColumn = true;
            // With pictures off, the name column fills the spare width. With pictures on, GNAME
            // fills instead (see its FillGrid).
            if (!Settings.LongName)
                dc.FillGrid = !Settings.ShowImagesInSelection;
            GoodsGrid.Columns.Add(dc);

            if (Settings.LongName)
            {
                dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
                dc.DataType = DGridDataType.String;
                dc.Header = "Long Name";
                dc.Footer = "";
                dc.FieldName = "LONGNAME";
                if (Settings.GoodsSort == "N")
                    dc.IsSortColumn = true;                
                dc.FillGrid = !Settings.ShowImagesInSelection;
                GoodsGrid.Columns.Add(dc);
            }

            if (Settings.LocalName)
            {
                dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
                dc.DataType = DGridDataType.String;
                dc.Header = "Language";
                dc.Footer = "";
                dc.FieldName = "LOCALNAME";
                dc.Function = "ONEX.GETUNAME(ID) AS LOCALNAME";
                GoodsGrid.Columns.Add(dc);
            }

            dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dc.DataType = DGridDataType.String;
            dc.Header = "Unit";
            dc.Footer = "";
            dc.FieldName = "UNITNAME";
            dc.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
            GoodsGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dc.DataType = DGridDataType.String;
            dc.Header = "HSN";
            dc.ToolTip = "HSN or SAC";
            dc.Footer = "";
            dc.FieldName = "HSNNAME";
            dc.Function = "ONEX.GETHSN(HSN) AS HSNNAME";
            GoodsGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
            dc.Header = "B";
            dc.ToolTip = "Use Batches";
            dc.Footer = "";
            dc.FieldName = "BATCH";
            // BATCH holds 'Y' or 'N', and any value other than 'Y' shows unchecked; ITEM below is
            // read the same way.
            dc.GetBool = (string Value) => { return Value == "Y" ? true : false; };
            dc.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
            dc.Header = "I";
            dc.ToolTip = "Track Each Item";
            dc.Footer = "";
            dc.FieldName = "ITEM";
            dc.GetBool = (string Value) => { return Value == "Y" ? true : false; };
            dc.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dc.DataType = DGridDataType.String;
            dc.Header = "Code";
            dc.Footer = "";
            dc.FieldName = "CODE";
            if(Settings.GoodsSort == "C")
                dc.IsSortColumn = true;
            GoodsGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.IconBox, GoodsGrid);
            dc.Header = "T";
            dc.Footer = "";
            dc.ToolTip = "Goods or Service";
            dc.FieldName = "ICON";
            // TYPE 'G' maps to the Goods icon, 'S' to Service, and anything else to None.
            dc.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";           
            dc.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dc.DataType = DGridDataType.String;
            dc.Header = Settings.Global.TaxSystem;
            dc.Footer = "";
            dc.FieldName = "TNAME";
            dc.HorizontalContentAlignment = HorizontalAlignment.Right;
            dc.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
            GoodsGrid.Columns.Add(dc);

            if (Settings.Retail)
            {
                dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
                dc.DataType = DGridDataType.Decimal;
                dc.Header = Settings.SellingRates.SaleRateA;
                dc.Footer = "";
                dc.FieldName = "RETAIL";
                // Rates are read for the row's DEFBATCH with a rate code: 'A' here, 'P' for the
                // purchase column and 'M' for M.R.P.
                dc.Function = "ONEX.GETGOODSRATE(DEFBATCH, 'A') AS RETAIL";
                dc.FormatString = Settings.Global.NumberFormat;
                dc.HorizontalContentAlignment = HorizontalAlignment.Right;
                dc.CoerceDecimal = Utility.CoerceDecimal;
                GoodsGrid.Columns.Add(dc);
            }

            if (Settings.Purchase)
            {
                dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
                dc.DataType = DGridDataType.Decimal;
                dc.Header = "Purchase";
                dc.ToolTip = "Purchase Price";
                dc.Footer = "";
                dc.FieldName = "PRATE";
                dc.Function = "ONEX.GETGOODSRATE(DEFBATCH, 'P') AS PRATE";
                dc.FormatString = Settings.Global.NumberFormat;
                dc.HorizontalContentAlignment = HorizontalAlignment.Right;
                dc.CoerceDecimal = Utility.CoerceDecimal;
                GoodsGrid.Columns.Add(dc);
            }

            if (Settings.MRP)
            {
                dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
                dc.DataType = DGridDataType.Decimal;
                dc.Header = "M.R.P.";
                dc.ToolTip = "Maximum Retail Price";
                dc.Footer = "";
                dc.FieldName = "MRP";
                dc.Function = "ONEX.GETGOODSRATE(DEFBATCH, 'M') AS MRP";
                dc.FormatString = Settings.Global.NumberFormat;
                dc.HorizontalContentAlignment = HorizontalAlignment.Right;
                dc.CoerceDecimal = Utility.CoerceDecimal;
                GoodsGrid.Columns.Add(dc);
            }

            // Uses the same function and location as the stock filter; rows whose TYPE is not 'G'
            // show 0.
            if (RetParams.SubDocument != null && RetParams.SubDocument.Stock)
            {
                dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
                dc.DataType = DGridDataType.Decimal;
                dc.Header = "Stock";
                dc.ToolTip = "Current Stock\n(" + Settings.Global.LocationName + ")";
                dc.Footer = "";
                dc.FieldName = "STOCK";
                dc.Function = "IIF(TYPE = 'G', ONEX.GETGOODSCBAL(ID, 0, " + RetParams.Location.ToString() + "), 0) AS STOCK";
                dc.FormatString = Settings.Global.QuantityFormat;
                dc.HorizontalContentAlignment = HorizontalAlignment.Right;
                dc.CoerceDecimal = Utility.CoerceDecimal;
                GoodsGrid.Columns.Add(dc);
            }

            dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dc.DataType = DGridDataType.String;
            // Settings.GroupMan 'G' shows the category from GOODSGROUP; any other value shows the
            // manufacturer from GOODSCOMPANY.
            dc.Header = Settings.GroupMan == "G" ? "Category" : Settings.Global.Manufacturer;
            dc.Footer = "";
            dc.FieldName = "GNAME";
            dc.FillGrid = Settings.ShowImagesInSelection;
            dc.Function = Settings.GroupMan == "G" ? "ONEX.GETGOODSGROUP (GOODSGROUP)" : "ONEX.GETGOODSLONGCOMPANY (GOODSCOMPANY)";            
            GoodsGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dc.DataType = DGridDataType.Integer;
            dc.Header = "ID";
            dc.Footer = "";
            dc.FieldName = "ID";
            // ID is the key that RepositionNew receives as text and that Select, Edit_Click and
            // the dialog buttons read from the current row.
            dc.IsPrimaryKey = true;
            dc.Hidden = true;
            dc.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dc.DataType = DGridDataType.Integer;
            dc.Header = "U";
            dc.Footer = "";
            dc.FieldName = "UNIT";
            dc.Hidden = true;
            dc.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dc.DataType = DGridDataType.String;
            dc.Header = "GS";
            dc.Footer = "";
            dc.FieldName = "TYPE";
            dc.Hidden = true;
            GoodsGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dc.DataType = DGridDataType.Integer;
            dc.Header = "GID";
            dc.Footer = "";
            dc.FieldName = "GOODSGROUP";
            dc.Hidden = true;
            dc.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dc.DataType = DGridDataType.Integer;
            dc.Header = "PCT";
            dc.Footer = "";
            dc.FieldName = "PRICETABLE";
            dc.Hidden = true;
            dc.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dc.DataType = DGridDataType.String;
            dc.Header = "A";
            dc.Footer = "";
            dc.FieldName = "ACTIVE";
            dc.Hidden = true;
            GoodsGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            dc.DataType = DGridDataType.String;
            dc.Header = "Image";
            dc.Footer = "";
            dc.FieldName = "PICTURE";
            dc.Hidden = true;
            GoodsGrid.Columns.Add(dc);

            string Filter = GetFilter();

            // The browse starts with only the FilterName condition; the stock and 'GF' conditions
            // are added later through AddWhere.
            GoodsGrid.BrowseData = new SQLBrowse(GoodsGrid, ConnectionString.Database, "ONEX.GOODS", null, new System.Collections.Generic.Dictionary<string, string>() { { FilterName, Filter } });

            // After each repaint, the stock row and picture are refreshed for the current row.
            // Grid keys go to ProcessKey first.
            GoodsGrid.AfterPaintAction = GridAfterPaint;
            GoodsGrid.ProcessKey = ProcessKey;

            GoodsGrid.Start();
        }

        /// <summary>
        /// Skipped until Started, so paints during StartGrid do not run a stock query.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            if (Started)
            {
                GetBalance();
            }
        }

        /// <summary>
        /// Returns true for keys it handles, so the grid does not also act on them. Enter selects,
        /// Escape closes, F2 flips the sort, and F3 toggles pictures.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Done = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Done = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Done = true;
                    break;
                case Key.F2: //SORT
                    SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
                    Done = true;
                    break;
                case Key.F3: //IMAGE
                    // F3 is consumed even when Settings.ShowImages is off, in which case it
                    // changes nothing.
                    if (Settings.ShowImages)
                    {
                        Settings.ShowImagesInSelection = !Settings.ShowImagesInSelection;

                        // Clearing the picture and setting ImageId to 0 makes the next GetBalance
                        // load the current row's picture again, instead of treating it as already
                        // shown.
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
                    Done = true;
                    break;
                default:
                    break;
            }

            return Done;
        }

        /// <summary>
        /// Reads the current row's TYPE and ID, and its PICTURE when pictures are on. For goods it
        /// also reads UNIT and BATCH and shows stock below the grid. A missing field throws and is
        /// reported; the stock row then stays hidden, because Visible becomes true only at the end
        /// of the goods branch.
        /// </summary>
        public void GetBalance()
        {
            bool Visible = false;

            if (GoodsGrid.HasRows())
            {
                SqlConnection Connection = null;

                try
                {
                    string Type = "";
                    int ID = 0;
                    int Unit = 0;
                    bool IsBatch = false;

                    FieldValue Value = GoodsGrid.GetCurrentFieldValue("TYPE");

                    if (Value.Present)
                        Type = (string)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = GoodsGrid.GetCurrentFieldValue("ID");

                    if (Value.Present)
                        ID = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // A picture is loaded only when the row has changed since the last load, so
                    // repeated repaints on one row do not fetch it again.
                    if(Settings.ShowImagesInSelection && ID != ImageId)
                    {
                        ImageId = ID;
                        ImageBox.Source = null;

                        string Image;

                        Value = GoodsGrid.GetCurrentFieldValue("PICTURE");

                        if (Value.Present)
                        {
                            Image = (string)Value.Value;

                            // Only values containing 'http' are passed to Utility.GetImage; any
                            // other non-empty value leaves the box empty.
                            if(!string.IsNullOrEmpty(Image) && Image.Contains("http"))
                                ImageBox.Source = Utility.GetImage(Image);
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Rows with a type other than 'G' get no stock lookup, and the stock row is
                    // hidden for them.
                    if (Type == "G")
                    {
                        Value = GoodsGrid.GetCurrentFieldValue("UNIT");

                        if (Value.Present)
                            Unit = (int)Value.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        Value = GoodsGrid.GetCurrentFieldValue("BATCH");

                        if (Value.Present)
                        {
                            if ((string)Value.Value == "Y")                            
                                IsBatch = true;                            
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        decimal stockQty = 0;
                        decimal unitQty = 0;
                        decimal divisionQty = 0;

                        // The unit's Dual, Conversion, Unit and Division decide how the quantities
                        // below are split and labelled.
                        MeasurementUnit unit = MeasurementUnit.GetUnit(Unit);

                        Connection = ConnectionString.GetConnection();

                        // One command is reused. The first query fills stockQty; only for batch
                        // goods in a dual unit is its text changed to fetch unitQty.
                        SqlCommand Command = new SqlCommand("SELECT ONEX.GETCURRENTSTOCK (@GOODS, 0, @LOCATION)", Connection);

                        Command.Parameters.AddWithValue("@GOODS", ID);
                        Command.Parameters.AddWithValue("@LOCATION", RetParams.Location);

                        object result = Command.ExecuteScalar();

                        // A DBNull result leaves the value at 0; the same holds for unitQty
                        // below.
                        if (result != DBNull.Value)                        
                            stockQty = (decimal)result;

                        if (IsBatch && unit.Dual)
                        {
                            Command.CommandText = "SELECT ONEX.GETGOODSCBAL (@GOODS, 0, @LOCATION)";
                            result = Command.ExecuteScalar();

                            if (result != DBNull.Value)                            
                                unitQty = (decimal)result;                            
                        }

                        // There are three display cases. For a single unit, the box shows the raw
                        // quantity labelled unit.Unit. For a dual unit without batches, stockQty is
                        // split by unit.Conversion: 30 with Conversion 12 shows 2.5, with text (2
                        // Unit 6 Division), since (30 - 6) / 12 = 2 and 30 % 12 = 6. For a dual
                        // unit with batches, the box shows unitQty and the text shows stockQty in
                        // unit.Division.
                        if (!unit.Dual)
                        {
                            Stock.OriginalAmount = stockQty;
                            StockText.Text = unit.Unit;
                        }
                        else if (!IsBatch)
                        {
                            Stock.OriginalAmount = stockQty / unit.Conversion;

                            unitQty = (stockQty - stockQty % unit.Conversion) / unit.Conversion;
                            divisionQty = stockQty % unit.Conversion;

                            StockText.Text = unit.Unit + "    (" + unitQty.ToString("F0") + " " + unit.Unit + " " + divisionQty.ToString(Settings.Global.QuantityFormat) + " " + unit.Division + ")";
                        }
                        else
                        {
                            Stock.OriginalAmount = unitQty;

                            StockText.Text = unit.Unit + "    (" + stockQty.ToString(Settings.Global.QuantityFormat) + " " + unit.Division + ")";
                        }

                        Visible = true;
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    // The connection stays null when the row is not goods, or when an error came
                    // before GetConnection, and it is still passed here.
                    ConnectionString.CloseConnection(Connection);
                }
            }
            else
            {
                // With no rows, the cached picture is dropped, so the next row that appears loads
                // its own.
                if (Settings.ShowImagesInSelection)
                {
                    ImageId = 0;
                    ImageBox.Source = null;
                }
            }

            // Hidden rather than Collapsed keeps the height of the bottom row when no stock is
            // shown.
            BCaption.Visibility = Visible ? Visibility.Visible : Visibility.Hidden;
            Stock.Visibility = Visible ? Visibility.Visible : Visibility.Hidden;
            StockText.Visibility = Visible ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Needs a valid window and a current row. Copies ID, NAME, TYPE, PRICETABLE, BATCH and
        /// UNIT into RetParams, and rejects a row whose ACTIVE is 'N' with a message. Cancelled is
        /// cleared and the window closed only when every read succeeds; any failure shows the error
        /// and keeps the picker open.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() && GoodsGrid.HasRows())
            {
                try
                {
                    FieldValue Value = GoodsGrid.GetCurrentFieldValue("ID");

                    if (Value.Present)
                        RetParams.ID = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = GoodsGrid.GetCurrentFieldValue("NAME");

                    if (Value.Present)
                        RetParams.Name = (string)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = GoodsGrid.GetCurrentFieldValue("TYPE");

                    if (Value.Present)
                        RetParams.Type = (string)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = GoodsGrid.GetCurrentFieldValue("PRICETABLE");

                    if (Value.Present)
                        RetParams.PCT = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = GoodsGrid.GetCurrentFieldValue("ACTIVE");

                    if (Value.Present)
                    {
                        if((string)Value.Value == "N")
                            throw new DorlenoException(RetParams.Name + "\nThis Goods or Service is not enabled !");
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = GoodsGrid.GetCurrentFieldValue("BATCH");

                    if (Value.Present)
                    {
                        // IsBatch is only ever set to true here, for BATCH 'Y'.
                        if ((string)Value.Value == "Y")
                            RetParams.IsBatch = true;
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = GoodsGrid.GetCurrentFieldValue("UNIT");

                    if (Value.Present)
                        RetParams.Unit = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
        }

        /// <summary>
        /// Closes without touching RetParams, so Cancelled keeps whatever value the caller gave it.
        /// </summary>
        private void Cancel()
        {
            this.Close();
        }

        /// <summary>
        /// Returns keyboard focus to the grid after each filter, sort or dialog action.
        /// </summary>
        public void PushFocus()
        {
            GoodsGrid.Focus();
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
            PushFocus();
        }

        /// <summary>
        /// Opens the goods list as an owned dialog. A positive LastID moves the grid to that item
        /// and may select it at once; otherwise the grid is refreshed at its current position.
        /// </summary>
        private void NewGoods_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoodsList GoodsList = new GoodsList();
                GoodsList.AutoSelect = Settings.AutoSelect;
                GoodsList.Owner = this;
                GoodsList.ShowDialog();

                if (GoodsList.LastID > 0)
                {
                    GoodsGrid.RepositionNew(GoodsList.LastID.ToString());
                    TrySelect(GoodsList.LastID);
                }
                else
                    GoodsGrid.RepositionRefresh();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }

            PushFocus();
        }

        /// <summary>
        /// Selects only when Settings.AutoSelect is on, the window is valid, and the grid's current
        /// row carries the given ID. If the current row after repositioning has another ID, nothing
        /// is selected and the picker stays open.
        /// </summary>
        public void TrySelect(int ID)
        {  
            if((Settings.AutoSelect) && (this.IsValid()) && (GoodsGrid.HasRows()))
            {
                try
                {
                    FieldValue Value = GoodsGrid.GetCurrentFieldValue("ID");

                    if (Value.Present)
                    {
                        if((int)Value.Value == ID)
                            Select();
                    }                    
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            EditGoods EditGoods;

            if (this.IsValid() && GoodsGrid.HasRows())
            {
                try
                {
                    // The edit dialog receives this same IOParams object, and the grid is
                    // refreshed only when Done is true on it after the dialog closes.
                    IOParams Params = new IOParams();

                    FieldValue Value = GoodsGrid.GetCurrentFieldValue("ID");

                    if (Value.Present)
                        Params.ID = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    EditGoods = new EditGoods();
                    EditGoods.Params = Params;
                    EditGoods.Owner = this;
                    EditGoods.ShowDialog();

                    if (Params.Done)
                        GoodsGrid.RepositionRefresh();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Opens the picture viewer for the current row's goods ID and name; a missing field shows
        /// an error instead.
        /// </summary>
        private void Show_Image(object sender, RoutedEventArgs e)
        {
            if (GoodsGrid.HasRows())
            {
                try
                {
                    OtherReports.DisplayImage DI = new OtherReports.DisplayImage();

                    DI.ImageEntity = ImageEntity.Goods;

                    FieldValue Value = GoodsGrid.GetCurrentFieldValue("ID");

                    if (Value.Present)
                        DI.ID = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = GoodsGrid.GetCurrentFieldValue("NAME");

                    if (Value.Present)
                        DI.EntityName = (string)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    DI.ShowDialog();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushFocus();
        }

        private void Show_Description(object sender, RoutedEventArgs e)
        {
            if (GoodsGrid.HasRows())
            {
                try
                {
                    Miscellaneous.LongText Long = new Miscellaneous.LongText();

                    // Opens the current goods' long text read-only, keyed by its ID and name.
                    Long.IsEdit = false;

                    FieldValue Value = GoodsGrid.GetCurrentFieldValue("ID");

                    if (Value.Present)
                        Long.Goods = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = GoodsGrid.GetCurrentFieldValue("NAME");

                    if (Value.Present)
                        Long.GoodsName = (string)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Long.ShowDialog();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushFocus();
        }
    }
}

/*
 * Shows every row of ONEX.GOODS in a grid, next to the prices, discounts and date range that one
 * pricing policy gives each item. The policy's ID and name come in through Params before the
 * window loads. Window_Loaded builds the columns in StartGrid and then sets Started, which lets
 * the group, subgroup and sort handlers rebuild the query. The group filter and the free filter
 * are separate where clauses keyed GG and GF, so either can be replaced or removed alone. Enter or
 * Edit hands the current item to NewPrice through the same Params object.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Dorleno.Miscellaneous
{
    public partial class PriceList : Window
    {
        /// <summary>
        /// Must be assigned before the window loads. Name fills the Policy caption, and ID is
        /// placed inside every policy column's SQL expression. EditRate also writes Goods,
        /// GoodsName and Done back into this same instance.
        /// </summary>
        public IOParams Params { get; set; }
        /// <summary>
        /// Stays false until Window_Loaded has finished. SetFilter and Sort_Changed check it and do
        /// nothing before that point, because the grid has no columns or data source yet.
        /// </summary>
        private bool Started = false;

        public PriceList()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Policy.Text = Params.Name;
                StartGrid();
            }
            catch (Exception e1) { WinExtension.Invalidate(this); ExceptionMessage.ShowError(e1, Title); }
            // Started is set even when StartGrid threw, so the filter handlers can run against a
            // grid that only partly started.
            Started = true;
            PushFocus();
        }

        private void PushFocus()
        {
            PriceListGrid.Focus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        public void StartGrid()
        {
            DGridColumn col = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Name";
            col.Footer = "";
            col.FieldName = "NAME";
            // The configured default order picks the initial sort column: "N" marks NAME here and
            // "C" marks CODE below. Any other value marks neither.
            if (Settings.GoodsSort == "N") col.IsSortColumn = true;
            col.FillGrid = true;
            PriceListGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Unit";
            col.Footer = "";
            col.FieldName = "UNITNAME";
            // Function supplies a computed SQL expression in place of a plain column. Here the
            // unit name is looked up from UNIT and exposed under the alias UNITNAME, which matches
            // FieldName.
            col.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
            PriceListGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.CheckBox, PriceListGrid);
            col.Header = "B";
            col.ToolTip = "Use Batches";
            col.Footer = "";
            col.FieldName = "BATCH";
            // Only the exact string "Y" ticks the box. "N", null or any other text shows
            // unchecked.
            col.GetBool = (string v) => { return (v == "Y") ? true : false; };
            col.HorizontalContentAlignment = HorizontalAlignment.Center;
            PriceListGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.CheckBox, PriceListGrid);
            col.Header = "S";
            col.ToolTip = "Serial Numbered";
            col.Footer = "";
            col.FieldName = "ITEM";
            col.GetBool = (string v) => { return (v == "Y") ? true : false; };
            col.HorizontalContentAlignment = HorizontalAlignment.Center;
            PriceListGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Code";
            col.Footer = "";
            col.FieldName = "CODE";
            if (Settings.GoodsSort == "C") col.IsSortColumn = true;
            PriceListGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.IconBox, PriceListGrid);
            col.Header = "T";
            col.Footer = "";
            col.ToolTip = "Goods or Service";
            col.FieldName = "ICON";
            // Maps TYPE 'G' to Goods and 'S' to Service. Any other value becomes None, which is
            // the value the icon column receives.
            col.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            col.HorizontalContentAlignment = HorizontalAlignment.Center;
            PriceListGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            col.DataType = DGridDataType.String;
            // The header text is the configured name of the tax system rather than a fixed label.
            col.Header = Settings.Global.TaxSystem;
            col.Footer = "";
            col.FieldName = "TNAME";
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            col.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
            PriceListGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.CheckBox, PriceListGrid);
            col.DataType = DGridDataType.String;
            col.Header = "I";
            col.ToolTip = "Sale Price\nis inclusive of Tax";
            col.Footer = "";
            col.FieldName = "TAXINCLUDED";
            col.GetBool = (string v) => { return (v == "Y") ? true : false; };
            col.HorizontalContentAlignment = HorizontalAlignment.Center;
            PriceListGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            col.DataType = DGridDataType.Decimal;
            col.Header = Settings.SellingRates.SaleRateA;
            col.Footer = "";
            col.FieldName = "SRATEA";
            // The same rate lookup serves both price columns, and only the last letter differs:
            // 'A' for the selling rate here, 'M' for the MRP below.
            col.Function = "ONEX.GETRATE(BATCH, DEFBATCH, 'A')";
            col.FormatString = Settings.Global.NumberFormat;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            // CoerceRate makes a zero rate null, so items with no price are not shown as 0.
            col.CoerceDecimal = CoerceRate;
            PriceListGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            col.DataType = DGridDataType.Decimal;
            col.Header = "M.R.P.";
            col.ToolTip = "Maximum Retail Price";
            col.Footer = "";
            col.FieldName = "MRP";
            col.Function = "ONEX.GETRATE(BATCH, DEFBATCH, 'M')";
            col.FormatString = Settings.Global.NumberFormat;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            col.CoerceDecimal = CoerceRate;
            PriceListGrid.Columns.Add(col);
            
            col = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            col.DataType = DGridDataType.DateTime;
            col.Header = "From";
            col.Footer = "";
            col.FieldName = "STARTED";
            // The policy ID is written into the SQL text as a literal and the row's own ID is
            // passed alongside it. Every row's From, To, Purchase, Discount and Sale values
            // therefore belong to this one policy. For example, policy 4 gives
            // "ONEX.GETPOLICYSTART(4, ID) AS STARTED".
            col.Function = "ONEX.GETPOLICYSTART(" + Params.ID.ToString() + ", ID) AS STARTED";
            col.FormatString = Settings.Global.DateFormatString;
            PriceListGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            col.DataType = DGridDataType.DateTime;
            col.Header = "To";
            col.Footer = "";
            col.FieldName = "ENDED";
            col.Function = "ONEX.GETPOLICYEND(" + Params.ID.ToString() + ", ID) AS ENDED";
            col.FormatString = Settings.Global.DateFormatString;
            PriceListGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            col.DataType = DGridDataType.Decimal;
            col.Header = "Purchase";
            col.ToolTip = "Purchase Price\n( Pricing Policy )";
            col.Footer = "";
            col.FieldName = "PURCHASE";
            col.Function = "ONEX.GETPOLICYPURCHASE(" + Params.ID.ToString() + ", ID) AS PURCHASE";
            col.FormatString = Settings.Global.NumberFormat;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            col.CoerceDecimal = CoerceRate;
            PriceListGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            col.DataType = DGridDataType.Decimal;
            col.Header = "Discount";
            col.ToolTip = "Purchase Discount\n( Pricing Policy )";
            col.Footer = "";
            col.FieldName = "PADISCOUNT";
            col.Function = "ONEX.GETPOLICYPURCHASEDISCOUNT(" + Params.ID.ToString() + ", ID) AS PADISCOUNT";
            col.FormatString = Settings.Global.NumberFormat;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            col.CoerceDecimal = CoerceRate;
            PriceListGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            col.DataType = DGridDataType.Decimal;
            col.Header = "Sale";
            col.ToolTip = "Sale Price\n( Pricing Policy )";
            col.Footer = "";
            col.FieldName = "SALE";
            col.Function = "ONEX.GETPOLICYSALES(" + Params.ID.ToString() + ", ID) AS SALE";
            col.FormatString = Settings.Global.NumberFormat;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            col.CoerceDecimal = CoerceRate;
            PriceListGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            col.DataType = DGridDataType.Decimal;
            col.Header = "Discount";
            col.ToolTip = "Sales Discount\n( Pricing Policy )";
            col.Footer = "";
            col.FieldName = "DISCOUNT";
            col.Function = "ONEX.GETPOLICYSALESDISCOUNT(" + Params.ID.ToString() + ", ID) AS DISCOUNT";
            col.FormatString = Settings.Global.NumberFormat;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            col.CoerceDecimal = CoerceRate;
            PriceListGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            col.DataType = DGridDataType.Integer;
            col.Header = "ID";
            col.Footer = "";
            col.FieldName = "ID";
            // This hidden key column is what EditRate reads to find the current item.
            col.IsPrimaryKey = true;
            col.Hidden = true;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            PriceListGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            col.DataType = DGridDataType.Integer;
            col.Header = "GID";
            col.Footer = "";
            col.FieldName = "GOODSGROUP";
            // Kept hidden only so its field is in the query. SetFilter's GG clause tests
            // GOODSGROUP.
            col.Hidden = true;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            PriceListGrid.Columns.Add(col);

            // Both null arguments leave the browse with no extra clauses at start. Filtering is
            // added later through AddWhere.
            PriceListGrid.BrowseData = new SQLBrowse(PriceListGrid, ConnectionString.Database,
            "ONEX.GOODS",
            null,
            null);

            // Keys are routed to ProcessKey so that Enter and F2 work inside the grid.
            PriceListGrid.ProcessKey = ProcessKey;

            PriceListGrid.Start();
        }

        /// <summary>
        /// Returns true only for the keys it consumes, Enter and F2. Any other key returns false
        /// and is left to the grid's own handling.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool RetValue = false;
            switch (Key)
            {
                case Key.Enter:
                    EditRate();
                    RetValue = true;
                    break;
                case Key.F2:
                    // Toggles between the first and second entries: 0 becomes 1, and 1 or any
                    // other index becomes 0. The grid's order is not changed here directly.
                    SortOrder.SelectedIndex = (SortOrder.SelectedIndex == 0) ? 1 : 0;
                    RetValue = true;
                    break;
            }
            return RetValue;
        }

        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        /// <summary>
        /// Replaces the GG clause from the current group and subgroup choice, then resets the grid
        /// so the query runs again. It does nothing before Started, and no group (ID 0 or less)
        /// removes the clause.
        /// </summary>
        public void SetFilter()
        {
            if (Started)
            {
                if (Groups.ID > 0)
                {
                    string w = "GOODSGROUP = " + Groups.ID.ToString();
                    // With subgroups ticked, group 7 gives "(GOODSGROUP = 7 OR GOODSGROUP IN
                    // (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(7)))". The outer brackets keep the
                    // OR together when it is joined with other clauses such as GF.
                    if (SubGroup.IsChecked == true) w = "(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                    PriceListGrid.AddWhere("GG", w);
                }
                else
                {
                    PriceListGrid.RemoveWhere("GG", true);
                }
                PriceListGrid.Reset();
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
            // A null or empty filter drops the GF clause. Any other text replaces it, and the GG
            // group clause is left as it is.
            string Filte = Filter.GetFilter();
            if (string.IsNullOrEmpty(Filte))
            {
                PriceListGrid.RemoveWhere("GF", true);
            }
            else
            {
                PriceListGrid.AddWhere("GF", Filte);
            }
            PriceListGrid.Reset();
            PushFocus();
        }

        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                // Index 0 sorts by NAME. Every other index sorts by CODE.
                if (SortOrder.SelectedIndex == 0)
                {
                    PriceListGrid.SetSortColumn("NAME");
                }
                else
                {
                    PriceListGrid.SetSortColumn("CODE");
                }
                PriceListGrid.Reset();
                PushFocus();
            }
        }

        /// <summary>
        /// Copies the current row's ID and NAME into the shared Params and clears Done. It then
        /// opens NewPrice modally on the same Params and refreshes the grid at the current row,
        /// whether or not the dialog reports Done. If either field cannot be read, a
        /// DorlenoException is thrown and shown, and no dialog opens.
        /// </summary>
        public void EditRate()
        {
            // Nothing happens on an invalidated window or an empty grid, but focus still returns
            // to the grid.
            if (this.IsValid() && PriceListGrid.HasRows())
            {
                try
                {
                    FieldValue ID = PriceListGrid.GetCurrentFieldValue("ID");
                    if (ID.Present)
                    {
                        Params.Goods = (int)ID.Value;
                    }
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    FieldValue NAME = PriceListGrid.GetCurrentFieldValue("NAME");
                    if (NAME.Present)
                    {
                        Params.GoodsName = (string)NAME.Value;
                    }
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    Params.Done = false;
                    NewPrice d = new NewPrice();
                    d.Params = Params;
                    d.Owner = this;
                    d.ShowDialog();
                    PriceListGrid.RepositionRefresh();
                }
                catch (Exception e1) { ExceptionMessage.ShowError(e1, Title); }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            EditRate();
        }

        /// <summary>
        /// Only Rate 0 is changed: it becomes null. For example, 0.00 sets IsNull to true, while
        /// 12.50 passes through untouched. IsNull is never set back to false here.
        /// </summary>
        public void CoerceRate(ref decimal Rate, ref bool IsNull)
        {
            if (Rate == 0) IsNull = true;
        }
    }
}

/*
 * Shows every goods row from ONEX.GOODS with its rates and with the dates, purchase and sale
 * prices and discounts of one pricing policy, whose ID and name arrive in Params from the caller.
 * Window_Loaded builds the grid columns, several of which put Params.ID into their SQL text, and
 * only then sets Started so that group, subgroup and sort changes begin to act. Group choices and
 * GoodsFilter choices become named where conditions on the grid, and sort choices switch its sort
 * column; each change is followed by a Reset. Enter or the Edit button passes the current item to
 * the NewPrice dialog through the same Params object and then refreshes the row.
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
        /// Stays false until Window_Loaded has tried to build the grid, and SetFilter and
        /// Sort_Changed do nothing while it is false, so a change raised before the columns exist
        /// never reaches the grid. It is set after the load attempt whether or not StartGrid
        /// succeeded.
        /// </summary>
        private bool Started;

        /// <summary>
        /// The caller sets this before ShowDialog, with ID and Name naming the policy. EditRate
        /// writes Goods, GoodsName and Done into this same object, so the caller sees those changes
        /// too.
        /// </summary>
        public IOParams Params { get; set; }

        public PriceList()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Name must be set before the window loads, and ID too, because the policy columns
                // read Params.ID while StartGrid runs; a null Params ends in the catch below.
                Policy.Text = Params.Name;
                StartGrid();
            }
            catch (Exception Ex)
            {
                // Marks the window with Invalidate. EditRate checks IsValid before it acts, so
                // nothing can be edited after a failed load.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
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

        /// <summary>
        /// Adds the columns in display order, then binds the grid to ONEX.GOODS and starts it. A
        /// column with a Function gets its value from that SQL text instead of a plain field, and
        /// FieldName names the result.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn c = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Name";
            c.Footer = "";
            c.FieldName = "NAME";
            // The starting sort column follows Settings.GoodsSort: 'N' marks Name here and 'C'
            // marks Code below, while any other value marks neither.
            if (Settings.GoodsSort == "N")
            {
                c.IsSortColumn = true;
            }
            c.FillGrid = true;
            PriceListGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Unit";
            c.Footer = "";
            c.FieldName = "UNITNAME";
            c.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
            PriceListGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.CheckBox, PriceListGrid);
            c.Header = "B";
            c.ToolTip = "Use Batches";
            c.Footer = "";
            c.FieldName = "BATCH";
            // Only the text Y shows as checked; any other value, including empty or null, shows as
            // unchecked.
            c.GetBool = delegate (string v) { return (v == "Y" ? true : false); };
            c.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            PriceListGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.CheckBox, PriceListGrid);
            c.Header = "S";
            c.ToolTip = "Serial Numbered";
            c.Footer = "";
            c.FieldName = "ITEM";
            c.GetBool = delegate (string v) { return (v == "Y" ? true : false); };
            c.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            PriceListGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Code";
            c.Footer = "";
            c.FieldName = "CODE";
            if (Settings.GoodsSort == "C")
            {
                c.IsSortColumn = true;
            }
            PriceListGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.IconBox, PriceListGrid);
            c.Header = "T";
            c.Footer = "";
            c.ToolTip = "Goods or Service";
            c.FieldName = "ICON";
            c.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            c.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            PriceListGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            c.DataType = DGridDataType.String;
            // The header is the configured tax system label, not fixed text.
            c.Header = Settings.Global.TaxSystem;
            c.Footer = "";
            c.FieldName = "TNAME";
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            c.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
            PriceListGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.CheckBox, PriceListGrid);
            c.DataType = DGridDataType.String;
            c.Header = "I";
            c.ToolTip = "Sale Price\nis inclusive of Tax";
            c.Footer = "";
            c.FieldName = "TAXINCLUDED";
            c.GetBool = delegate (string v) { return (v == "Y" ? true : false); };
            c.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            PriceListGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = Settings.SellingRates.SaleRateA;
            c.Footer = "";
            c.FieldName = "SRATEA";
            c.Function = "ONEX.GETRATE(BATCH, DEFBATCH, 'A')";
            c.FormatString = Settings.Global.NumberFormat;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            // CoerceRate treats a zero rate as null instead of as a value; the other price columns
            // below use the same rule.
            c.CoerceDecimal = CoerceRate;
            PriceListGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "M.R.P.";
            c.ToolTip = "Maximum Retail Price";
            c.Footer = "";
            c.FieldName = "MRP";
            c.Function = "ONEX.GETRATE(BATCH, DEFBATCH, 'M')";
            c.FormatString = Settings.Global.NumberFormat;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            c.CoerceDecimal = CoerceRate;
            PriceListGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            c.DataType = DGridDataType.DateTime;
            c.Header = "From";
            c.Footer = "";
            c.FieldName = "STARTED";
            // The policy ID is joined into the SQL text, so with Params.ID 7 this reads
            // ONEX.GETPOLICYSTART(7, ID) AS STARTED, which pairs the policy with each goods row's
            // ID. The To, Purchase, Discount and Sale columns below follow the same pattern.
            c.Function = "ONEX.GETPOLICYSTART(" + Params.ID.ToString() + ", ID) AS STARTED";
            c.FormatString = Settings.Global.DateFormatString;
            PriceListGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            c.DataType = DGridDataType.DateTime;
            c.Header = "To";
            c.Footer = "";
            c.FieldName = "ENDED";
            c.Function = "ONEX.GETPOLICYEND(" + Params.ID.ToString() + ", ID) AS ENDED";
            c.FormatString = Settings.Global.DateFormatString;
            PriceListGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Purchase";
            c.ToolTip = "Purchase Price\n( Pricing Policy )";
            c.Footer = "";
            c.FieldName = "PURCHASE";
            c.Function = "ONEX.GETPOLICYPURCHASE(" + Params.ID.ToString() + ", ID) AS PURCHASE";
            c.FormatString = Settings.Global.NumberFormat;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            c.CoerceDecimal = CoerceRate;
            PriceListGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Discount";
            c.ToolTip = "Purchase Discount\n( Pricing Policy )";
            c.Footer = "";
            c.FieldName = "PADISCOUNT";
            c.Function = "ONEX.GETPOLICYPURCHASEDISCOUNT(" + Params.ID.ToString() + ", ID) AS PADISCOUNT";
            c.FormatString = Settings.Global.NumberFormat;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            c.CoerceDecimal = CoerceRate;
            PriceListGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Sale";
            c.ToolTip = "Sale Price\n( Pricing Policy )";
            c.Footer = "";
            c.FieldName = "SALE";
            c.Function = "ONEX.GETPOLICYSALES(" + Params.ID.ToString() + ", ID) AS SALE";
            c.FormatString = Settings.Global.NumberFormat;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            c.CoerceDecimal = CoerceRate;
            PriceListGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            c.DataType = DGridDataType.Decimal;
            c.Header = "Discount";
            c.ToolTip = "Sales Discount\n( Pricing Policy )";
            c.Footer = "";
            c.FieldName = "DISCOUNT";
            c.Function = "ONEX.GETPOLICYSALESDISCOUNT(" + Params.ID.ToString() + ", ID) AS DISCOUNT";
            c.FormatString = Settings.Global.NumberFormat;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            c.CoerceDecimal = CoerceRate;
            PriceListGrid.Columns.Add(c);

            // This hidden primary key is read by EditRate as the item ID passed to NewPrice.
            c = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            c.DataType = DGridDataType.Integer;
            c.Header = "ID";
            c.Footer = "";
            c.FieldName = "ID";
            c.IsPrimaryKey = true;
            c.Hidden = true;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            PriceListGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, PriceListGrid);
            c.DataType = DGridDataType.Integer;
            c.Header = "GID";
            c.Footer = "";
            c.FieldName = "GOODSGROUP";
            c.Hidden = true;
            c.HorizontalContentAlignment = HorizontalAlignment.Right;
            PriceListGrid.Columns.Add(c);

            // Browses ONEX.GOODS and sends key presses through ProcessKey.
            PriceListGrid.BrowseData = new SQLBrowse(PriceListGrid, ConnectionString.Database, "ONEX.GOODS", null, null);
            PriceListGrid.ProcessKey = ProcessKey;
            PriceListGrid.Start();
        }

        /// <summary>
        /// Returns true for the keys it acted on and false for all others. Enter opens the rate
        /// editor for the current item. F2 switches the sort box between Name and Code, which
        /// raises Sort_Changed and re-sorts the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool ReturnValue = false;

            switch (Key)
            {
                case Key.Enter:
                    EditRate();
                    ReturnValue = true;
                    break;

                case Key.F2:
                    SortOrder.SelectedIndex = (SortOrder.SelectedIndex == 0 ? 1 : 0);
                    ReturnValue = true;
                    break;
            }
            return ReturnValue;
        }

        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        /// <summary>
        /// Rebuilds the group condition under the key GG and leaves the GoodsFilter condition under
        /// GF alone, so either one can change without losing the other. A Groups.ID of zero or less
        /// removes the group condition.
        /// </summary>
        public void SetFilter()
        {
            if (Started)
            {
                if (Groups.ID > 0)
                {
                    string Where = "GOODSGROUP = " + Groups.ID.ToString();
                    if (SubGroup.IsChecked == true)
                    {
                        // With subgroups, group 12 gives (GOODSGROUP = 12 OR GOODSGROUP IN (SELECT
                        // ID FROM ONEX.GOODSGROUPCHILDREN(12))). The outer parentheses keep the OR
                        // from mixing with other conditions on the grid.
                        Where = "(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                    }
                    PriceListGrid.AddWhere("GG", Where);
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

        /// <summary>
        /// Stores the GoodsFilter text as the GF condition, and an empty or null filter removes it.
        /// Unlike SetFilter, this does not check Started.
        /// </summary>
        private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
        {
            string FilterString = Filter.GetFilter();
            if (string.IsNullOrEmpty(FilterString))
            {
                PriceListGrid.RemoveWhere("GF", true);
            }
            else
            {
                PriceListGrid.AddWhere("GF", FilterString);
            }
            PriceListGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Index 0 sorts by NAME and any other index by CODE. The change is ignored until Started
        /// is set, the same as in SetFilter.
        /// </summary>
        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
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
        /// Opens NewPrice for the current row through the shared Params: ID remains the policy ID,
        /// Goods and GoodsName name the item, and Done is reset to false before the dialog runs.
        /// The row is refreshed in place after the dialog closes, whatever Done holds. A missing ID
        /// or NAME raises DataReadError, which the catch shows.
        /// </summary>
        public void EditRate()
        {
            // Nothing opens after a failed load or when the grid is empty, but focus still returns
            // to the grid.
            if (this.IsValid() && PriceListGrid.HasRows())
            {
                try
                {
                    FieldValue Value;
                    Value = PriceListGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        Params.Goods = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Value = PriceListGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present)
                    {
                        Params.GoodsName = (string)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Params.Done = false;
                    NewPrice Dialog = new NewPrice();
                    Dialog.Params = Params;
                    Dialog.Owner = this;
                    Dialog.ShowDialog();
                    PriceListGrid.RepositionRefresh();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            EditRate();
        }

        /// <summary>
        /// A rate of 0 sets IsNull, while any other rate, such as 12.50, passes through unchanged.
        /// IsNull is never cleared here.
        /// </summary>
        public void CoerceRate(ref decimal Rate, ref bool IsNull)
        {
            if (Rate == decimal.Zero)
            {
                IsNull = true;
            }
        }
    }
}

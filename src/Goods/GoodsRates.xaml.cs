/*
 * Shows the goods master as a read-only grid of names, units, tax data and rates, and opens
 * editors for the selected row. Window_Loaded picks the sort from Settings.GoodsSort, builds the
 * grid in StartGrid and only then sets Started, so the sort and filter handlers do nothing until
 * the grid exists. A group filter (key "GG") and a free filter (key "GF") are kept as separate
 * where-clauses on the grid, and each change resets the grid. Enter or the Edit button passes the
 * current row and the rate column under the cursor to EditGoods. The Batch button, enabled by
 * GridAfterPaint only for rows whose BATCH flag is "Y", opens BatchRates with fields copied from
 * that row.
 */
using System;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class GoodsRates : Window
    {
        /// <summary>
        /// Stays false until Window_Loaded has tried to build the grid. SetFilter and Sort_Changed
        /// test it, so events raised during setup do not reset or sort a grid with no columns or
        /// data source yet. One such event is a selection change when Window_Loaded assigns
        /// SortOrder.SelectedIndex.
        /// </summary>
        private bool Started = false;
        public GoodsRates()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #region Window
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Maps the stored setting to the combo index: "N" selects 0 (by name), and any other
            // value selects 1 (by code). The same mapping is used in Sort_Changed and in the
            // IsSortColumn choices in StartGrid.
            SortOrder.SelectedIndex = Settings.GoodsSort == "N" ? 0 : 1;
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                // Marks the window with Invalidate before showing the error. EditRate and
                // Batch_Click check this.IsValid() and then open no editor.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // Set even when StartGrid threw, so later group, subgroup and sort changes still reach
            // the grid.
            Started = true;
            PushFocus();
        }
        #endregion

        #region Grid
        /// <summary>
        /// Columns are added in display order: the visible columns first, then hidden ones. The
        /// hidden columns hold the raw values that EditRate and Batch_Click read from the current
        /// row by FieldName: ID, GOODSGROUP, UNIT, PRICETABLE, TYPE, MAINTAX, CESS, SPLCESS and
        /// TAXINCLUDED. Renaming a FieldName here breaks those lookups, which then throw
        /// DataReadError.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            // Only one of NAME and CODE is flagged as the sort column, matching Settings.GoodsSort
            // ("N" or "C"). Later changes go through SetSortColumn in Sort_Changed instead.
            if (Settings.GoodsSort == "N")
                Column.IsSortColumn = true;
            Column.FillGrid = true;
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.Footer = "";
            Column.FieldName = "UNITNAME";
            // The Function text is an SQL expression that turns the numeric UNIT into a display
            // name labelled UNITNAME, matching FieldName. The numeric UNIT itself is loaded by a
            // hidden column further down for Batch_Click.
            Column.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "HSN";
            Column.ToolTip = "HSN or SAC";
            Column.Footer = "";
            Column.FieldName = "HSNNAME";
            Column.Function = "ONEX.GETHSN(HSN) AS HSNNAME";
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
            Column.Header = "B";
            Column.ToolTip = "Use Batches";
            Column.Footer = "";
            Column.FieldName = "BATCH";
            // Turns the stored text flag into checkbox state: "Y" is checked, and any other value,
            // including an empty string, is unchecked.
            Column.GetBool = (string FieldValue) => { return (FieldValue == "Y") ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
            Column.Header = "S";
            Column.ToolTip = "Serial Numbered";
            Column.Footer = "";
            Column.FieldName = "ITEM";
            Column.GetBool = (string FieldValue) => { return (FieldValue == "Y") ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(Column);


            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.Footer = "";
            Column.FieldName = "CODE";
            if (Settings.GoodsSort == "C")
                Column.IsSortColumn = true;
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.IconBox, GoodsGrid);
            Column.Header = "T";
            Column.Footer = "";
            Column.ToolTip = "Goods or Service";
            Column.FieldName = "ICON";
            // Maps the TYPE code to an icon key: 'G' gives 'Goods', 'S' gives 'Service', and
            // anything else, including NULL, gives 'None'. The raw TYPE is also kept in a hidden
            // column for Batch_Click.
            Column.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            // The header comes from the global tax-system setting rather than a fixed label. The
            // column shows the result of ONEX.GETGOODSMAINTAX over MAINTAX, and the raw MAINTAX is
            // loaded by a hidden column.
            Column.Header = Settings.Global.TaxSystem;
            Column.Footer = "";
            Column.FieldName = "TNAME";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
            GoodsGrid.Columns.Add(Column);

            // Purchase here and Cost below are added only when the user holds ViewRates; MRP and
            // the four selling rates are always added. Without the permission those fields are
            // simply absent from ActiveColumns, so EditRate can never pick rate type "P" or "O".
            if (AccessControl.HasPermission(AccessEntity.General, AccessToken.ViewRates))
            {
                Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = "Purchase";
                Column.Footer = "";
                Column.FieldName = "PRATE";
                // Every rate column calls ONEX.GETRATE(BATCH, DEFBATCH, x) with a one-letter code.
                // That letter must match the RateType that EditRate sets for the same FieldName
                // (PRATE P, MRP M, COSTRATE O, SRATEA to SRATED A to D). A new rate column needs a
                // matching case there.
                Column.Function = "ONEX.GETRATE(BATCH, DEFBATCH, 'P')";
                Column.FormatString = Settings.Global.NumberFormat;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                // Every rate column shares CoerceRate, so a zero rate is shown as empty rather
                // than as 0.00.
                Column.CoerceDecimal = CoerceRate;
                GoodsGrid.Columns.Add(Column);
            }

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "M.R.P.";
            Column.ToolTip = "Maximum Retail Price";
            Column.Footer = "";
            Column.FieldName = "MRP";
            Column.Function = "ONEX.GETRATE(BATCH, DEFBATCH, 'M')";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceDecimal = CoerceRate;
            GoodsGrid.Columns.Add(Column);

            if (AccessControl.HasPermission(AccessEntity.General, AccessToken.ViewRates))
            {
                Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = "Cost";
                Column.Footer = "";
                Column.FieldName = "COSTRATE";
                Column.Function = "ONEX.GETRATE(BATCH, DEFBATCH, 'O')";
                Column.FormatString = Settings.Global.NumberFormat;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                Column.CoerceDecimal = CoerceRate;
                GoodsGrid.Columns.Add(Column);
            }

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.Decimal;
            // The four selling-rate headers are user-configured labels from Settings.SellingRates.
            // The field names stay fixed as SRATEA to SRATED.
            Column.Header = Settings.SellingRates.SaleRateA;
            Column.Footer = "";
            Column.FieldName = "SRATEA";
            Column.Function = "ONEX.GETRATE(BATCH, DEFBATCH, 'A')";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceDecimal = CoerceRate;
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = Settings.SellingRates.SaleRateB;
            Column.Footer = "";
            Column.FieldName = "SRATEB";
            Column.Function = "ONEX.GETRATE(BATCH, DEFBATCH, 'B')";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceDecimal = CoerceRate;
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = Settings.SellingRates.SaleRateC;
            Column.Footer = "";
            Column.FieldName = "SRATEC";
            Column.Function = "ONEX.GETRATE(BATCH, DEFBATCH, 'C')";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceDecimal = CoerceRate;
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = Settings.SellingRates.SaleRateD;
            Column.Footer = "";
            Column.FieldName = "SRATED";
            Column.Function = "ONEX.GETRATE(BATCH, DEFBATCH, 'D')";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceDecimal = CoerceRate;
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // The only primary-key column. EditRate passes its value as Params.ID and Batch_Click
            // passes it as Params.Goods, each cast to int.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "GID";
            Column.Footer = "";
            Column.FieldName = "GOODSGROUP";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "UNIT";
            Column.Footer = "";
            Column.FieldName = "UNIT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "PCT";
            Column.Footer = "";
            Column.FieldName = "PRICETABLE";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Type";
            Column.Footer = "";
            Column.FieldName = "TYPE";
            Column.Hidden = true;
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "GST";
            Column.Footer = "";
            Column.FieldName = "MAINTAX";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Cess";
            Column.Footer = "";
            Column.FieldName = "CESS";
            // Fixed three decimals regardless of Settings.Global.NumberFormat, for example 1.5 is
            // formatted as "1.500".
            Column.FormatString = "F3";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = Settings.Global.SpecialCessShort;
            Column.Footer = "";
            Column.FieldName = "SPLCESS";
            Column.FormatString = "F3";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.Hidden = true;
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "I";
            Column.Footer = "";
            Column.FieldName = "TAXINCLUDED";
            Column.Hidden = true;
            GoodsGrid.Columns.Add(Column);

            // Uses ONEX.GOODS as the browsed source on the configured database. The paint and key
            // hooks are assigned before Start so they are in place for the first display.
            GoodsGrid.BrowseData = new SQLBrowse(GoodsGrid,
                ConnectionString.Database,
                "ONEX.GOODS");
            GoodsGrid.AfterPaintAction = GridAfterPaint;
            GoodsGrid.ProcessKey = ProcessKey;

            GoodsGrid.Start();
        }

        /// <summary>
        /// Flags a zero rate as null and leaves the value itself untouched. For example, 0 sets
        /// IsNull to true, while 12.5 and negative values pass through unchanged. IsNull is never
        /// reset to false here.
        /// </summary>
        public void CoerceRate(ref decimal Rate, ref bool IsNull)
        {
            if (Rate == 0)
                IsNull = true;
        }

        /// <summary>
        /// Runs after each grid paint to keep the Batch button in step with the current row. No
        /// rows disables it. A row with BATCH "Y" enables it, and any other value disables it. If
        /// BATCH cannot be read, DataReadError is thrown and caught at once: the window is
        /// invalidated, the error is shown, and the button keeps its previous state.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            if (GoodsGrid.HasRows())
            {
                try
                {
                    FieldValue Value = GoodsGrid.GetCurrentFieldValue("BATCH");
                    if (Value.Present)
                    {
                        if ((string)Value.Value == "Y")
                            BButton.IsEnabled = true;
                        else
                            BButton.IsEnabled = false;
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }
                catch (Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            else
                BButton.IsEnabled = false;
        }

        /// <summary>
        /// Returns true only for the two keys it acts on, F2 and Enter, and false for every other
        /// key.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;

            switch (Key)
            {
                // Toggle Sort Order
                case Key.F2:
                    // Flipping the index 0 to 1 or 1 to 0 raises the combo's selection change.
                    // Sort_Changed then applies the new sort column and resets the grid.
                    SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;
                    Handled = true;
                    break;
                // Edit Rates
                case Key.Enter:
                    EditRate();
                    Handled = true;
                    break;
            }

            return Handled;
        }
        #endregion

        #region Event Handling
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        /// <summary>
        /// Stores the group condition under key "GG", so each call replaces the previous group
        /// condition without touching the "GF" free filter. With Groups.ID 7 and SubGroup unchecked
        /// the clause is "GOODSGROUP = 7". With SubGroup checked it is "(GOODSGROUP = 7 OR
        /// GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(7)))", where the parentheses keep
        /// the OR from mixing with other where-clauses. An ID of 0 or less removes the group
        /// condition.
        /// </summary>
        public void SetFilter()
        {
            if (Started)
            {
                if (Groups.ID > 0)
                {
                    string Filter = "GOODSGROUP = " + Groups.ID.ToString();
                    if (SubGroup.IsChecked == true)
                        Filter = "(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
                    GoodsGrid.AddWhere("GG", Filter);
                }
                else
                    GoodsGrid.RemoveWhere("GG", true);
                // The grid is reset and focus returned on every path, including removal. Before
                // Started is set the whole method is skipped.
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
            // Only reveals the filter panel. The chosen filter comes back through
            // SetFilter_SetFilter.
            Filter.Visibility = Visibility.Visible;
        }

        private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
        {
            // An empty or null filter text clears the "GF" condition, and anything else replaces
            // it. Unlike SetFilter, this handler does not test Started.
            string Filter = this.Filter.GetFilter();

            if (string.IsNullOrEmpty(Filter))
                GoodsGrid.RemoveWhere("GF", true);
            else
                GoodsGrid.AddWhere("GF", Filter);
            GoodsGrid.Reset();
            PushFocus();
        }

        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                // Index 0 sorts by NAME and 1 by CODE, the same mapping used in Window_Loaded.
                GoodsGrid.SetSortColumn((SortOrder.SelectedIndex == 0) ? "NAME" : "CODE");
                GoodsGrid.Reset();
                PushFocus();
            }
        }
        #endregion

        /// <summary>
        /// Edits a rate on Goods Master.
        /// </summary>
        public void EditRate()
        {
            // Skipped when the grid failed to start or has no rows; focus still returns to the
            // grid below.
            if (this.IsValid() && GoodsGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();
                    
                    Params.IsRate = true;
                    // The field name of the column under the cursor chooses the rate type. For
                    // example, with the cursor on SRATEB, RateType becomes "B", the same letter
                    // the column passes to GETRATE. On a non-rate column such as NAME no case
                    // matches, so RateType is left unset while IsRate is still true.
                    switch (GoodsGrid.ActiveColumns[GoodsGrid.CurrentColumn].FieldName)
                    {
                        case "PRATE":
                            Params.RateType = "P";
                            break;
                        case "MRP":
                            Params.RateType = "M";
                            break;
                        case "COSTRATE":
                            Params.RateType = "O";
                            break;
                        case "SRATEA":
                            Params.RateType = "A";
                            break;
                        case "SRATEB":
                            Params.RateType = "B";
                            break;
                        case "SRATEC":
                            Params.RateType = "C";
                            break;
                        case "SRATED":
                            Params.RateType = "D";
                            break;
                    }

                    // Get Goods ID
                    FieldValue Value = GoodsGrid.GetCurrentFieldValue("ID");
                    // The cast needs the value to be a boxed int. Any other type raises
                    // InvalidCastException, which the catch below shows like a read error.
                    if (Value.Present)
                        Params.ID = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    EditGoods Edit = new EditGoods();
                    Edit.Params = Params;
                    Edit.Owner = this;
                    Edit.ShowDialog();
                    // Params is shared with the dialog. The grid is refreshed only when Done is
                    // true after ShowDialog returns, so a cancelled edit causes no reload.
                    if (Params.Done)
                        GoodsGrid.RepositionRefresh();
                }
                catch (Exception ex)
                {
                    // Unlike the Window_Loaded and GridAfterPaint handlers, a failure here does
                    // not invalidate the window, so the user can try again.
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            EditRate();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            GoodsGrid.Focus();
        }

        /// <summary>
        /// Copies the current row into IOParams for BatchRates, reading each field by name from the
        /// visible and hidden columns. The first field that cannot be read throws DataReadError and
        /// the dialog is not opened. The casts assume the column data types set in StartGrid: int
        /// for ID, UNIT, PRICETABLE and MAINTAX, decimal for CESS and SPLCESS, and string for NAME
        /// and TYPE.
        /// </summary>
        private void Batch_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && GoodsGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();

                    // Get ID
                    FieldValue Value = GoodsGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                        Params.Goods = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // Get Name
                    Value = GoodsGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present)
                        Params.Name = (string)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // Get Unit
                    Value = GoodsGrid.GetCurrentFieldValue("UNIT");
                    if (Value.Present)
                        Params.Unit = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = GoodsGrid.GetCurrentFieldValue("PRICETABLE");
                    if (Value.Present)
                        Params.PCT = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = GoodsGrid.GetCurrentFieldValue("TYPE");
                    if (Value.Present)
                        Params.Type = (string)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = GoodsGrid.GetCurrentFieldValue("MAINTAX");
                    if (Value.Present)
                        Params.MainTax = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = GoodsGrid.GetCurrentFieldValue("CESS");
                    if (Value.Present)
                        Params.Cess =(decimal)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = GoodsGrid.GetCurrentFieldValue("SPLCESS");
                    if (Value.Present)
                        Params.SpecialCess = (decimal)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = GoodsGrid.GetCurrentFieldValue("TAXINCLUDED");
                    // Only "Y" becomes true. Any other text, including empty, becomes false,
                    // matching the checkbox columns' GetBool.
                    if (Value.Present)
                        Params.TaxIncluded = (string)Value.Value == "Y" ? true : false;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // Unlike EditRate, nothing is checked after the dialog closes and the grid is
                    // not refreshed.
                    BatchRates Edit = new BatchRates();
                    Edit.Params = Params;
                    Edit.Owner = this;
                    Edit.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            // Focus returns to the grid whether the dialog opened, was skipped or failed.
            PushFocus();
        }
    }
}

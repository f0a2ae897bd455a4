/*
 * Lists every row of ONEX.GOODS in a DGrid and lets the user view and change the charge rate that
 * goods carry for one tax account, picked in OtherTax. Most column values come from server-side
 * SQL expressions. Window_Loaded builds the grid once through StartGrid and only then sets
 * Started, so the group, subgroup and sort handlers that fire during setup do nothing before the
 * grid exists. The group choice and the free filter are kept on the grid as two separate named
 * where clauses, "GG" and "GF", and GetSql rebuilds the same conditions as text for the bulk
 * update window. Account is shared by GetRate, the edit dialog and the bulk update, so the rates
 * only refer to a real account once OtherTax_Changed has set it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class GoodsTaxes : Window
    {
        /// <summary>
        /// Tax account ID copied from OtherTax. It is 0 until OtherTax_Changed runs, and GetRate
        /// writes its current value into the RATE column's SQL.
        /// </summary>
        private int Account;
        /// <summary>
        /// Becomes true at the end of Window_Loaded, even when StartGrid threw. SetFilter and
        /// Sort_Changed skip all work while it is false.
        /// </summary>
        private bool Started;

        public GoodsTaxes()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // "N" selects index 0 (Name) and any other value selects Code. This raises
            // Sort_Changed, which returns at once because Started is still false.
            SortOrder.SelectedIndex = (Settings.GoodsSort == "N") ? 0 : 1;

            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                // After a failed start the window is passed to Invalidate, and the Edit, Full Edit
                // and Bulk Update handlers each test IsValid before they act.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            Started = true;
            PushFocus();
        }

        /// <summary>
        /// Adds the columns in display order, then attaches the SQLBrowse on ONEX.GOODS and the key
        /// handler, and calls Start last, once all of these are in place. FieldName is the name
        /// that other code uses to read a column (GetColumn, GetCurrentFieldValue, SetSortColumn).
        /// Where Function is set, it supplies the SQL expression that produces that field.
        /// </summary>
        public void StartGrid()
        {
            // Name

            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, GoodsTaxGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            // Only one of NAME and CODE is flagged as the sort column, using the same GoodsSort
            // test as Window_Loaded. A value other than "N" or "C" flags neither column.
            if (Settings.GoodsSort == "N")
            {
                Column.IsSortColumn = true;
            }
            Column.FillGrid = true;
            GoodsTaxGrid.Columns.Add(Column);

            // Unit

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsTaxGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.Footer = "";
            Column.FieldName = "UNITNAME";
            Column.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
            GoodsTaxGrid.Columns.Add(Column);

            // HSN

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsTaxGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "HSN";
            Column.ToolTip = "HSN or SAC";
            Column.Footer = "";
            Column.FieldName = "HSNNAME";
            Column.Function = "ONEX.GETHSN(HSN) AS HSNNAME";
            GoodsTaxGrid.Columns.Add(Column);

            // Use Batches

            Column = new DGridColumn(DGridColumnType.CheckBox, GoodsTaxGrid);
            Column.Header = "B";
            Column.ToolTip = "Use Batches";
            Column.Footer = "";
            Column.FieldName = "BATCH";
            // Only the exact text "Y" shows as checked. "N", an empty string or any other value
            // shows as unchecked. The serial-number column below reads its flag from ITEM using
            // the same rule.
            Column.GetBool = delegate(string Value) { return Value == "Y" ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsTaxGrid.Columns.Add(Column);

            // Serial Numbered

            Column = new DGridColumn(DGridColumnType.CheckBox, GoodsTaxGrid);
            Column.Header = "S";
            Column.ToolTip = "Serial Numbered";
            Column.Footer = "";
            Column.FieldName = "ITEM";
            Column.GetBool = delegate(string Value) { return Value == "Y" ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsTaxGrid.Columns.Add(Column);

            // Code

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsTaxGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Code";
            Column.Footer = "";
            Column.FieldName = "CODE";
            if (Settings.GoodsSort == "C")
            {
                Column.IsSortColumn = true;
            }
            GoodsTaxGrid.Columns.Add(Column);

            // Goods or Service

            Column = new DGridColumn(DGridColumnType.IconBox, GoodsTaxGrid);
            Column.Header = "T";
            Column.Footer = "";
            Column.ToolTip = "Goods or Service";
            Column.FieldName = "ICON";
            // TYPE 'G' gives the icon Goods and 'S' gives Service. Any other value, including NULL
            // (which matches no WHEN), falls to 'None'.
            Column.Function =
                "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            GoodsTaxGrid.Columns.Add(Column);

            // Tax System

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsTaxGrid);
            Column.DataType = DGridDataType.String;
            // The header follows the tax system configured in Settings.Global, not a fixed label.
            Column.Header = Settings.Global.TaxSystem;
            Column.Footer = "";
            Column.FieldName = "TNAME";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";
            GoodsTaxGrid.Columns.Add(Column);

            // Discount

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsTaxGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Discount";
            Column.Footer = "";
            Column.FieldName = "DISCOUNT";
            Column.FormatString = "F2";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            // With CoerceRate, a zero discount is stored as null rather than 0. The same rule
            // applies to Cess, Special Cess and Charge.
            Column.CoerceDecimal = new DGridCoerceDecimal(CoerceRate);
            GoodsTaxGrid.Columns.Add(Column);

            // Cess

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsTaxGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Cess";
            Column.Footer = "";
            Column.FieldName = "CESS";
            Column.FormatString = "F3";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.CoerceDecimal = new DGridCoerceDecimal(CoerceRate);
            GoodsTaxGrid.Columns.Add(Column);

            // Special Cess

            if (Settings.Global.IsSpecialCess)
            {
                Column = new DGridColumn(DGridColumnType.TextBox, GoodsTaxGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = Settings.Global.SpecialCessShort;
                Column.Footer = "";
                Column.FieldName = "SPLCESS";
                Column.FormatString = "F3";
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                Column.CoerceDecimal = new DGridCoerceDecimal(CoerceRate);
                GoodsTaxGrid.Columns.Add(Column);
            }

            // Charge

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsTaxGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Charge";
            Column.Footer = "";
            Column.FieldName = "RATE";
            Column.FormatString = "F3";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            // Function holds the expression for the value Account has at this moment, which is 0
            // at startup. FunctionDelegate passes GetRate itself, so a later call produces the
            // text for whatever Account holds by then.
            Column.Function = GetRate();
            Column.FunctionDelegate = GetRate;
            Column.CoerceDecimal = new DGridCoerceDecimal(CoerceRate);
            GoodsTaxGrid.Columns.Add(Column);

            // ID

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsTaxGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // ID is the hidden primary key. Edit and Full Edit read it to identify the current
            // row.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsTaxGrid.Columns.Add(Column);

            // GroupID

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsTaxGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "GID";
            Column.Footer = "";
            // Kept hidden. The "GG" where clause built by GetFilterString tests the GOODSGROUP
            // column.
            Column.FieldName = "GOODSGROUP";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GoodsTaxGrid.Columns.Add(Column);

            // Type

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsTaxGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Type";
            Column.Footer = "";
            Column.FieldName = "TYPE";
            Column.Hidden = true;
            GoodsTaxGrid.Columns.Add(Column);

            // Browser

            GoodsTaxGrid.BrowseData =
                new SQLBrowse(
                    GoodsTaxGrid,
                    ConnectionString.Database,
                    "ONEX.GOODS");

            // F2 is handled by ProcessKey, which flips the sort order.
            GoodsTaxGrid.ProcessKey = new DGridProcessKey(ProcessKey);

            // Start runs only after every column, BrowseData and ProcessKey are set.
            GoodsTaxGrid.Start();
        }

        /// <summary>
        /// Builds SQL text, not a value. For example, Account 17 gives "ONEX.GETGOODSTAXRATE(ID,
        /// 17)", which is evaluated for each goods row. Account is an int, so only its digits (and
        /// any minus sign) enter the SQL.
        /// </summary>
        public string GetRate()
        {
            return "ONEX.GETGOODSTAXRATE(ID, " + Account.ToString() + ")";
        }

        /// <summary>
        /// Turns a zero rate into null: 0.000 sets IsNull to true and leaves Rate alone, while 5.5
        /// passes through unchanged. IsNull is never set back to false here.
        /// </summary>
        public void CoerceRate(ref decimal Rate, ref bool IsNull)
        {
            if (Rate == decimal.Zero)
            {
                IsNull = true;
            }
        }

        private void OtherTax_Changed(object sender, RoutedEventArgs ex)
        {
            // Account must be updated before ResetColumnFields below, because GetRate reads it
            // when the rate expression is rebuilt.
            Account = OtherTax.ID;

            GoodsTaxGrid.GetColumn("RATE").SetToolTip(OtherTax.EntityName);

            GoodsTaxGrid.ResetColumnFields();

            PushFocus();
        }

        /// <summary>
        /// F2 toggles SortOrder between Name and Code. Setting SelectedIndex raises Sort_Changed,
        /// which does the actual resort. Returns true only for F2; every other key returns false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool ret = false;

            if (Key == Key.F2)
            {
                SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;

                ret = true;
            }

            return ret;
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
        /// A group ID above 0 adds or replaces the "GG" clause, and 0 or below removes it so that
        /// all groups show. Nothing happens until Started is true. Every change ends with Reset and
        /// a focus return.
        /// </summary>
        public void SetFilter()
        {
            if (Started == true)
            {
                if (Groups.ID > 0)
                {
                    string filter = GetFilterString();

                    GoodsTaxGrid.AddWhere("GG", filter);
                }
                else
                {
                    GoodsTaxGrid.RemoveWhere("GG", true);
                }

                GoodsTaxGrid.Reset();
                PushFocus();
            }
        }

        /// <summary>
        /// Group 12 without subgroups gives "GOODSGROUP = 12". With subgroups it gives "(GOODSGROUP
        /// = 12 OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(12)))". The outer
        /// parentheses keep the OR together when GetSql appends " AND " and a filter.
        /// </summary>
        private string GetFilterString()
        {
            string filter = "GOODSGROUP = " + Groups.ID.ToString();

            if (SubGroup.IsChecked == true)
            {
                filter = "(GOODSGROUP = " + Groups.ID.ToString();
                filter = filter + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
            }

            return filter;
        }

        /// <summary>
        /// Checking and unchecking both rebuild the clause, so the grid follows the box either way.
        /// </summary>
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
            // Filter shares grid row 2 with GoodsTaxGrid and is declared after it, so when shown
            // it is drawn over the grid.
            Filter.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A null or empty filter removes "GF", and anything else adds or replaces it. "GF" is kept
        /// apart from "GG", so the group and the free filter apply together.
        /// </summary>
        private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
        {
            string filter = Filter.GetFilter();

            if (string.IsNullOrEmpty(filter))
            {
                GoodsTaxGrid.RemoveWhere("GF", true);
            }
            else
            {
                GoodsTaxGrid.AddWhere("GF", filter);
            }

            GoodsTaxGrid.Reset();

            PushFocus();
        }

        /// <summary>
        /// Rebuilds as text the conditions used by the grid, for GoodsBulkUpdate. Group 12 with
        /// filter text F gives " WHERE GOODSGROUP = 12 AND F". No group and no filter gives an
        /// empty string. The filter text is read from Filter now, not taken from the grid.
        /// </summary>
        private string GetSql()
        {
            string filter = "";

            if (Groups.ID > 0)
            {
                filter = filter + " WHERE " + GetFilterString();
            }

            string local_filter = Filter.GetFilter();

            if (!string.IsNullOrEmpty(local_filter))
            {
                // If the group test already opened the WHERE, the filter joins with AND; otherwise
                // it opens the WHERE itself.
                filter = filter + (Groups.ID > 0 ? " AND " : " WHERE ") + local_filter;
            }

            return filter;
        }

        /// <summary>
        /// Index 0 sorts by NAME and anything else by CODE. This is ignored until Started is true,
        /// which lets Window_Loaded set the index safely.
        /// </summary>
        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started == true)
            {
                if (SortOrder.SelectedIndex == 0)
                {
                    GoodsTaxGrid.SetSortColumn("NAME");
                }
                else
                {
                    GoodsTaxGrid.SetSortColumn("CODE");
                }

                GoodsTaxGrid.Reset();
                PushFocus();
            }
        }

        /// <summary>
        /// Sends the current row's ID and RATE, plus the selected account's ID and name, to
        /// EditGoodsTax. If either field is missing, a DataReadError is raised, which the catch
        /// below shows.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (GoodsTaxGrid.HasRows() == true)
                {
                    try
                    {
                        IOParams Params = new IOParams();

                        FieldValue Field = GoodsTaxGrid.GetCurrentFieldValue("ID");

                        if (Field.Present == true)
                        {
                            Params.ID = (int)Field.Value;
                        }
                        else
                        {
                            throw (new DorlenoException(ErrorStrings.DataReadError));
                        }

                        Field = GoodsTaxGrid.GetCurrentFieldValue("RATE");

                        if (Field.Present == true)
                        {
                            Params.Rate = (decimal)Field.Value;
                        }
                        else
                        {
                            throw (new DorlenoException(ErrorStrings.DataReadError));
                        }

                        Params.Account = Account;
                        Params.Name = OtherTax.EntityName;

                        EditGoodsTax Window = new EditGoodsTax();

                        Window.Params = Params;
                        Window.Owner = this;
                        Window.ShowDialog();

                        // The grid is refreshed only when the dialog set Done.
                        if (Params.Done == true)
                        {
                            GoodsTaxGrid.RepositionRefresh();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }

            // Focus returns to the grid on every path, including an invalid window or an empty
            // grid.
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void PushFocus()
        {
            GoodsTaxGrid.Focus();
        }

        /// <summary>
        /// Only the row ID is passed. EditGoods works on the whole goods record, with no tax
        /// account involved.
        /// </summary>
        private void FullEdit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (GoodsTaxGrid.HasRows() == true)
                {
                    try
                    {
                        IOParams Params = new IOParams();

                        FieldValue Field = GoodsTaxGrid.GetCurrentFieldValue("ID");

                        if (Field.Present == true)
                        {
                            Params.ID = (int)Field.Value;
                        }
                        else
                        {
                            throw (new DorlenoException(ErrorStrings.DataReadError));
                        }

                        EditGoods Goods = new EditGoods();

                        Goods.Params = Params;
                        Goods.Owner = this;
                        Goods.ShowDialog();

                        if (Params.Done == true)
                        {
                            GoodsTaxGrid.RepositionRefresh();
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
        /// Passes the account, its name and the WHERE text from GetSql, built from the same group
        /// and filter inputs as the grid. Unlike the edit handlers, this refreshes the grid
        /// whatever the dialog sets in Done.
        /// </summary>
        private void Bulk_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (GoodsTaxGrid.HasRows() == true)
                {
                    try
                    {
                        IOParams Params = new IOParams();

                        Params.Account = Account;
                        Params.Name = OtherTax.EntityName;
                        Params.Sql = GetSql();

                        GoodsBulkUpdate Goods = new GoodsBulkUpdate();

                        Goods.Params = Params;
                        Goods.Owner = this;
                        Goods.ShowDialog();

                        GoodsTaxGrid.RepositionRefresh();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }

            PushFocus();
        }
    }
}

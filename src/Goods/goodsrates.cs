/*
 * Shows a grid of goods read from ONEX.GOODS, with visible columns whose values come from SQL
 * expressions and hidden columns that carry the row data the dialogs need. Window_Loaded sets the
 * sort combo from Settings.GoodsSort, builds the grid through StartGrid and only then sets
 * Started. The filter and sort handlers check Started, so events raised during setup do nothing.
 * Group, subgroup and filter-panel changes each add or remove a keyed where clause and reset the
 * grid, while the sort combo switches the sort column. Enter or Edit opens EditGoods for the rate
 * under the cursor and refreshes on success; the Batches button, enabled by GridAfterPaint only
 * for rows whose BATCH is Y, opens BatchRates with the current row's values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Dorleno.SalesBase;
using Dorleno.Reports;
using Dorleno.Common;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for GoodsRates.xaml
    /// </summary>
    public partial class GoodsRates : Window
    {
        // --- Class Variables ---


        private bool Started = false;

        // --- Class Constructors ---

        public GoodsRates()
        {
            // Builds the elements declared in the XAML (GoodsGrid, Groups, SortOrder, BButton,
            // Filter), which every later step uses, so it has to come first.
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);

        }

        // --- Event Handlers ---

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting the index raises Sort_Changed, but Started is still false here, so nothing
            // happens; StartGrid marks the sort column itself from the same setting. "N" selects
            // Name (index 0) and every other value selects Code (index 1).
            SortOrder.SelectedIndex = (Settings.GoodsSort == "N") ? 0 : 1;


            // If building or starting the grid fails, the error is shown and loading continues
            // rather than closing the window.
            try
            {
                StartGrid();
            }
            catch (Exception exe)
            {
                // Invalidate is called before the error is shown; EditRate and Batch_Click check
                // IsValid before they do anything.
                this.Invalidate();

                ExceptionMessage.ShowError(exe, Title);
            }

            // Set even when StartGrid threw, so the group, subgroup and sort handlers act from
            // here on.
            Started = true;

            PushFocus();
        }

        // -- Grid routines ---
        public void StartGrid()
        {
            // --- Columns ----

            DGridColumn Column;

            // Columns are added in display order; Purchase and Cost are added only with
            // permission, so positions shift, and EditRate therefore maps the current column by
            // FieldName and never by index.
            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";

            // Only the column that matches Settings.GoodsSort starts as the sort column; the CODE
            // column checks for "C" in the same way.
            if (Settings.GoodsSort == "N")
                Column.IsSortColumn = true;

            Column.FillGrid = true;
            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.Footer = "";
            Column.FieldName = "UNITNAME";
            // Function supplies the SQL select expression, and its alias UNITNAME matches
            // FieldName, so the grid can find the computed value under that field name.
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
            // Maps the stored flag to the checkbox: only "Y" is ticked, and any other value,
            // including "N", shows unticked.
            Column.GetBool = (string State) => (State == "Y" ? true : false);
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;

            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, GoodsGrid);
            Column.Header = "S";
            Column.ToolTip = "Serial Numbered";
            Column.Footer = "";
            Column.FieldName = "ITEM";
            Column.GetBool = (string State) => (State == "Y" ? true : false);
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
            // Turns the TYPE letter into the text the icon column shows, for example G gives
            // 'Goods' and S gives 'Service'; any other letter gives 'None'.
            Column.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;

            GoodsGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.String;
            // The header comes from the configured tax system name, so the label follows the
            // settings.
            Column.Header = Settings.Global.TaxSystem;
            Column.Footer = "";
            Column.FieldName = "TNAME";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";

            GoodsGrid.Columns.Add(Column);

            // Purchase and Cost columns exist only for users with ViewRates, while M.R.P. and the
            // four selling rates are always shown.
            if (AccessControl.HasPermission(AccessEntity.General, AccessToken.ViewRates))
            {
                Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = "Purchase";
                Column.Footer = "";
                Column.FieldName = "PRATE";
                // Each rate column passes BATCH, DEFBATCH and a one-letter rate type to
                // ONEX.GETRATE; EditRate sends the same letter to EditGoods for the matching
                // column.
                Column.Function = "ONEX.GETRATE(BATCH, DEFBATCH, 'P')";
                Column.FormatString = Settings.Global.NumberFormat;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                // A zero rate is flagged as null by CoerceRate, so the grid treats it as no value.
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
            // The four selling-rate headers come from Settings.SellingRates, so their labels
            // follow the settings.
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


            // The hidden columns below are still fetched, so GetCurrentFieldValue can read them;
            // EditRate needs ID, and Batch_Click needs ID through TAXINCLUDED, and it throws
            // DataReadError if any of them is absent.
            Column = new DGridColumn(DGridColumnType.TextBox, GoodsGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // ID is the primary key the grid uses for the row; EditRate and Batch_Click read it as
            // an int.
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
            // F3 formats with three decimal places, for example 1.5 is shown as 1.500.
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


            // --- Browse Data ---


            GoodsGrid.BrowseData = new SQLBrowse(GoodsGrid, ConnectionString.Database, "ONEX.GOODS" );

            // --- Start ---

            GoodsGrid.AfterPaintAction = GridAfterPaint;
            // Key handling is given to ProcessKey, and GridAfterPaint runs after each paint to
            // keep the Batches button in step with the current row.
            GoodsGrid.ProcessKey = ProcessKey;

            // Called after all columns, the browse source and the callbacks are set.
            GoodsGrid.Start();
        }

        /// <summary>
        /// Changes only the null flag and leaves Rate as it is: 0 sets IsNull to true, while 12.50
        /// or a negative value leaves IsNull untouched.
        /// </summary>
        public void CoerceRate(ref decimal Rate, ref bool IsNull)
        {
            if(Rate == 0)
            {
                IsNull = true;
            }            
        }


        /// <summary>
        /// The button follows the current row: BATCH "Y" enables it, any other value disables it,
        /// and an empty grid disables it as well.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            if (GoodsGrid.HasRows())
            {
                try
                {
                    // A missing BATCH field, or a value that is not a string, ends in the catch
                    // below, which shows the error on every paint where it happens.
                    FieldValue Temp = GoodsGrid.GetCurrentFieldValue("BATCH");

                    if (Temp.Present)
                    {
                        if ((string)Temp.Value == "Y")
                            BButton.IsEnabled = true;
                        else
                            BButton.IsEnabled = false;
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                }
                catch (Exception exc)
                {
                    this.Invalidate();

                    ExceptionMessage.ShowError(exc, Title);
                }

            }
            else
            {
                BButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Returns true for keys handled here, so the grid skips its own handling of them; for
        /// every other key it returns false and the grid goes on as usual.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool GridProcessed = false;

            switch(Key)
            {
                case Key.Enter:
                    EditRate();
                    GridProcessed = true;
                    break;

                case Key.F2:
                    // Toggling the index raises SelectionChanged, so Sort_Changed applies the new
                    // sort column and resets the grid.
                    SortOrder.SelectedIndex = (SortOrder.SelectedIndex == 0) ? 1 : 0;
                    GridProcessed = true;
                    break;
            }

            return GridProcessed;
        }

        // --- Button Events ---

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Group_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        /// <summary>
        /// Builds the group clause from the integer ID, so the SQL text holds only digits. For
        /// example, ID 7 gives GOODSGROUP = 7, and with subgroups checked it gives (GOODSGROUP = 7
        /// OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(7))).
        /// </summary>
        public void SetFilter()
        {
            if (Started)
            {
                // An ID of 0 or below means no group is selected, so the group clause is removed
                // and all groups are shown.
                if (Groups.ID > 0)
                {
                    var Query = "GOODSGROUP = " + Groups.ID.ToString();

                    if (SubGroup.IsChecked == true)
                        Query = "(GOODSGROUP = " + Groups.ID.ToString() + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" 
                            + Groups.ID.ToString() + ")))";

                    // The clause is kept under the key "GG", apart from the filter panel's "GF",
                    // so group and panel filters are set and removed separately.
                    GoodsGrid.AddWhere("GG", Query);

                }
                else
                    GoodsGrid.RemoveWhere("GG", true);

                // Reset reloads the grid so the changed where clauses take effect.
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
            // Only shows the filter panel; its filter is applied when the panel raises SetFilter,
            // handled below.
            Filter.Visibility = Visibility.Visible;
        }

        private void SetFilter_SetFilter(object sender, RoutedEventArgs e)
        {
            // A null or empty filter string removes the "GF" clause; any other string replaces the
            // panel filter under that key.
            var Query = Filter.GetFilter();

            if (string.IsNullOrEmpty(Query))
                GoodsGrid.RemoveWhere("GF", true);
            else
                GoodsGrid.AddWhere("GF", Query);

            GoodsGrid.Reset();
            PushFocus();
        }

        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            // The Started guard skips the change raised by Window_Loaded before the grid exists;
            // index 0 sorts by NAME and any other index by CODE.
            if(Started)
            {
                if(SortOrder.SelectedIndex == 0)
                    GoodsGrid.SetSortColumn("NAME");
                else
                    GoodsGrid.SetSortColumn("CODE");

                GoodsGrid.Reset();
                PushFocus();
            }
        }

        // --- Methods ---
        public void EditRate()
        {
            // Does nothing but refocus the grid when the window is invalid or the grid is empty.
            if (this.IsValid() && GoodsGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();

                    Params.IsRate = true;

                    // The current column's field name picks the rate-type letter, the same letter
                    // that column passes to GETRATE; on a column that is not a rate, such as Name
                    // or Unit, RateType keeps the IOParams default.
                    switch(GoodsGrid.ActiveColumns[GoodsGrid.CurrentColumn].FieldName)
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

                    FieldValue Temp = GoodsGrid.GetCurrentFieldValue("ID");

                    // The cast assumes ID comes back as an int; any other type throws and is shown
                    // by the catch.
                    if (Temp.Present)
                        Params.ID = (int)Temp.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    EditGoods Window = new EditGoods
                    {
                        Params = Params,
                        Owner = this
                    };

                    // ShowDialog blocks until EditGoods closes, and the same Params object is then
                    // read for Done.
                    Window.ShowDialog();

                    // The grid refreshes only when the dialog set Done, so a cancelled edit leaves
                    // the grid as it was.
                    if (Params.Done)
                        GoodsGrid.RepositionRefresh();

                }
                catch (Exception exe)
                {
                    ExceptionMessage.ShowError(exe, Title);
                }
            }

            // Runs on every path, including invalid, empty and failed ones, so the keyboard stays
            // on the grid.
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            EditRate();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void PushFocus()
        {
            GoodsGrid.Focus();
        }

        private void Batch_Click(object sender, RoutedEventArgs e)
        {
            // The Batches button is also kept disabled for rows without BATCH "Y" by
            // GridAfterPaint, but this method does not check BATCH itself.
            if (this.IsValid() && GoodsGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();

                    // Each field is copied from the current row into Params; the first missing
                    // field throws DataReadError, so BatchRates never opens with half-filled
                    // values.
                    FieldValue Temp = GoodsGrid.GetCurrentFieldValue("ID");

                    if (Temp.Present)
                        Params.Goods = (int)Temp.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Temp = GoodsGrid.GetCurrentFieldValue("NAME");

                    if (Temp.Present)
                        Params.Name = (string)Temp.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Temp = GoodsGrid.GetCurrentFieldValue("UNIT");

                    if (Temp.Present)
                        Params.Unit = (int)Temp.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Temp = GoodsGrid.GetCurrentFieldValue("PRICETABLE");

                    if (Temp.Present)
                        Params.PCT = (int)Temp.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Temp = GoodsGrid.GetCurrentFieldValue("TYPE");

                    if (Temp.Present)
                        Params.Type = (string)Temp.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Temp = GoodsGrid.GetCurrentFieldValue("MAINTAX");

                    if (Temp.Present)
                        Params.MainTax = (int)Temp.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Temp = GoodsGrid.GetCurrentFieldValue("CESS");

                    if (Temp.Present)
                        Params.Cess = (decimal)Temp.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Temp = GoodsGrid.GetCurrentFieldValue("SPLCESS");

                    if (Temp.Present)
                        Params.SpecialCess = (decimal)Temp.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Temp = GoodsGrid.GetCurrentFieldValue("TAXINCLUDED");

                    // Only "Y" counts as tax included; any other string gives false.
                    if (Temp.Present)
                        Params.TaxIncluded = ((string)Temp.Value == "Y" ? true : false);
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    BatchRates Window = new BatchRates
                    {
                        Params = Params,
                        Owner = this
                    };

                    // Modal, with no refresh afterward, so changes made in BatchRates show in the
                    // grid only after a later reset or refresh.
                    Window.ShowDialog();

                }
                catch (Exception exe)
                {

                    ExceptionMessage.ShowError(exe, Title);
                }
            }

            PushFocus();
        }
    }
}

/*
 * Shows every goods record in a grid together with its opening quantity and value for the current
 * location, and opens editing dialogs from the selected row. Window_Loaded sets the sort selector,
 * has StartGrid define the columns and wire its callbacks, and only then sets Started. SetFilter
 * and Sort_Changed do nothing until Started is true. Enter on the Quantity or Value column, or the
 * Batch, Bin and New buttons, read the current row through GetCurrentFieldValue and open a modal
 * dialog. When that dialog closes, the grid is refreshed or repositioned. Group and free-text
 * filters are kept under separate keys, "GG" and "GF", so each can be added or removed on its own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for GoodsOBList.xaml
    /// </summary>

    public partial class GoodsOBList : Window
    {
        /// <summary>
        /// Becomes true at the end of Window_Loaded. Until then, selection and checkbox events
        /// raised while the window loads do not touch the grid, which may not have its columns yet.
        /// </summary>
        bool Started = false;

        public GoodsOBList ()
        {
            InitializeComponent ();
            CommonProperties.SetWindowProperties (this);
        }

        private void Window_Loaded (object sender, RoutedEventArgs e)
        {
            // Index 0 means sort by name and 1 means sort by code, which matches the IsSortColumn
            // choice in StartGrid. Setting SelectedIndex here can raise Sort_Changed, but Started
            // is still false, so that handler does nothing.
            SortOrder.SelectedIndex = Settings.GoodsSort == "N" ? 0 : 1;

            try
            {
                // A failure while building the grid is reported with the window title, and loading
                // still goes on. Started is set and focus is pushed whether or not StartGrid
                // threw.
                StartGrid ();
            }
            catch (Exception ex)
            {
                this.Invalidate ();
                ExceptionMessage.ShowError (ex, Title);
            }

            Started = true;

            PushFocus ();
        }

        /// <summary>
        /// Builds the columns in display order: twelve visible columns followed by seven hidden
        /// ones. The handlers read the hidden ones (ID, GOODSGROUP, UNIT, PRICETABLE, TYPE,
        /// DIVISION, CONVERSION) from the current row. After that it attaches the data source and
        /// callbacks and starts the grid.
        /// </summary>
        public void StartGrid ()
        {
            DGridColumn     column;

            column = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);

            column.DataType = DGridDataType.String;
            column.Header = "Name";
            column.Footer = "";
            column.FieldName = "NAME";

            // Exactly one of NAME and CODE is flagged as the sort column. When GoodsSort is "N",
            // NAME is flagged here. For any other value, CODE is flagged further down.
            if (Settings.GoodsSort == "N")
            {
                column.IsSortColumn = true;
            }

            column.FillGrid = true;

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);

            column.DataType = DGridDataType.String;
            column.Header = "Unit";
            column.Footer = "";
            column.FieldName = "UNITNAME";
            // The Function text is an SQL expression whose result fills the column named by
            // FieldName. Here the same ONEX.GETUNIT call is used with 'U'; the hidden DIVISION
            // column uses it with 'D'.
            column.Function = "ONEX.GETUNIT (UNIT, 'U')";

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);

            column.DataType = DGridDataType.String;
            column.Header = "HSN";
            column.ToolTip = "HSN or SAC";
            column.Footer = "";
            column.FieldName = "HSNNAME";
            column.Function = "ONEX.GETHSN(HSN) AS HSNNAME";

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.CheckBox, GoodsGrid);

            column.Header = "B";
            column.ToolTip = "Use Batches";
            column.Footer = "";
            column.FieldName = "BATCH";

            // The checkbox is ticked only for the exact string "Y". A null, "N" or any other value
            // gives an unticked box.
            column.GetBool = (string result) =>
            {
                return result == "Y";
            };

            column.HorizontalContentAlignment = HorizontalAlignment.Center;

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.CheckBox, GoodsGrid);

            column.Header = "S";
            column.ToolTip = "Serial Numbered";
            column.Footer = "";
            column.FieldName = "ITEM";

            column.GetBool = (string result) =>
            {
                return result == "Y";
            };

            column.HorizontalContentAlignment = HorizontalAlignment.Center;

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);

            column.DataType = DGridDataType.String;
            column.Header = "Code";
            column.Footer = "";
            column.FieldName = "CODE";
            if (Settings.GoodsSort != "N")
            {
                column.IsSortColumn = true;
            }

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.IconBox, GoodsGrid);

            column.Header = "T";
            column.Footer = "";
            column.ToolTip = "Goods or Service";
            column.FieldName = "ICON";
            column.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            column.HorizontalContentAlignment = HorizontalAlignment.Center;

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);

            column.DataType = DGridDataType.String;
            // The header text comes from the global tax-system setting, so the column caption
            // changes with configuration and is not fixed.
            column.Header = Settings.Global.TaxSystem;
            column.Footer = "";
            column.FieldName = "TNAME";
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX)";

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.CheckBox, GoodsGrid);

            column.Header = "I";
            column.ToolTip = "Included in\nInventory Value";
            column.Footer = "";
            column.FieldName = "INVENTORY";

            column.GetBool = (string result) =>
            {
                return result == "Y";
            };

            column.HorizontalContentAlignment = HorizontalAlignment.Center;

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);

            column.DataType = DGridDataType.String;
            column.Header = "Bin";
            column.ToolTip = "Bin Number";
            column.Footer = "";
            column.FieldName = "BIN";
            // The current location number is written straight into the SQL text. As a result, the
            // bin shown belongs to the location that was active when the grid was built.
            column.Function = "ONEX.GETBIN(ID, " + Settings.Location.ToString () + ") AS BIN";

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);

            column.DataType = DGridDataType.Decimal;
            column.Header = "Quantity";
            column.Footer = "";
            column.FieldName = "QUANTITY";
            column.Width = 108;
            column.FormatString = Settings.Global.QuantityFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            // The Quantity and Value columns call the same ONEX.GETGOODSOBAL expression with the
            // goods ID and the location. They differ only in the last argument, 'Q' here and 'V'
            // for Value. Both are the columns on which Enter opens the opening-balance editor.
            column.Function = "ONEX.GETGOODSOBAL(ID, 0, " + Settings.Location.ToString () + ", 'Q')";

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);

            column.DataType = DGridDataType.Decimal;
            column.Header = "Value";
            column.Footer = "";
            column.FieldName = "VALUE";
            column.Width = 108;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            column.Function = "ONEX.GETGOODSOBAL(ID, 0, " + Settings.Location.ToString () + ", 'V')";

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);

            column.DataType = DGridDataType.Integer;
            column.Header = "ID";
            column.Footer = "";
            column.FieldName = "ID";
            // ID is the key column for the grid. New_Goods_Click hands an ID value, as a string,
            // to RepositionNew to move to a newly added record.
            column.IsPrimaryKey = true;
            column.Hidden = true;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);

            column.DataType = DGridDataType.Integer;
            column.Header = "GID";
            column.Footer = "";
            column.FieldName = "GOODSGROUP";
            column.Hidden = true;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);

            column.DataType = DGridDataType.Integer;
            column.Header = "UNIT";
            column.Footer = "";
            column.FieldName = "UNIT";
            column.Hidden = true;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);

            column.DataType = DGridDataType.Integer;
            column.Header = "PCT";
            column.Footer = "";
            column.FieldName = "PRICETABLE";
            column.Hidden = true;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);

            column.DataType = DGridDataType.String;
            column.Header = "Type";
            column.Footer = "";
            column.FieldName = "TYPE";
            column.Hidden = true;

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);

            column.DataType = DGridDataType.String;
            column.Header = "Div";
            column.Footer = "";
            column.FieldName = "DIVISION";
            // DIVISION and CONVERSION are hidden but still selected from the database. ProcessKey
            // copies them into the opening-balance parameters for goods that do not use batches.
            column.Function = "ONEX.GETUNIT (UNIT, 'D')";
            column.Hidden = true;

            GoodsGrid.Columns.Add(column);

            column = new DGridColumn (DGridColumnType.TextBox, GoodsGrid);

            column.DataType = DGridDataType.Decimal;
            column.Header = "Con";
            column.Footer = "";
            column.FieldName = "CONVERSION";
            column.Function = "ONEX.GETCONVERSION (UNIT)";
            column.Hidden = true;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            GoodsGrid.Columns.Add(column);

            // The grid browses the ONEX.GOODS table over the shared database connection. The
            // after-paint and key callbacks are assigned before Start, so the first paint and key
            // press already reach this window.
            GoodsGrid.BrowseData = new SQLBrowse (GoodsGrid, ConnectionString.Database, "ONEX.GOODS", null, null);
            GoodsGrid.AfterPaintAction = GridAfterPaint;
            GoodsGrid.ProcessKey = ProcessKey;
            GoodsGrid.Start ();
        }

        /// <summary>
        /// Runs after the grid repaints. It enables the Batch button only when the current row's
        /// BATCH field is "Y". The button is disabled when the grid is empty, and also for any
        /// other value. If the field cannot be read, the code raises a data-read error and shows
        /// it.
        /// </summary>
        public void GridAfterPaint (DGrid Grid)
        {
            if (GoodsGrid.HasRows ())
            {
                try
                {
                    FieldValue field;

                    field = GoodsGrid.GetCurrentFieldValue ("BATCH");
                    if (field.Present)
                    {
                        // The cast assumes BATCH comes back as a string. A value of another type
                        // would throw here, and the catch below would report it.
                        if ((string)field.Value == "Y")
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
                        throw new DorlenoException (ErrorStrings.DataReadError);
                    }
                }
                catch (Exception ex)
                {
                    this.Invalidate ();
                    ExceptionMessage.ShowError (ex, Title);
                }
            }
            else
            {
                BButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Returns true when the key has been dealt with here. Otherwise it returns false, and the
        /// key is handled elsewhere. The column is looked up before the switch by indexing
        /// ActiveColumns with CurrentColumn.
        /// </summary>
        public bool ProcessKey (DGrid Grid, Key Key)
        {
            bool            handled = false;
            DGridColumn     column = Grid.ActiveColumns [Grid.CurrentColumn];

            switch (Key)
            {
                case Key.Enter:
                    // Editing opening stock needs the SaveStock permission, and the balance must
                    // not be locked. If either check fails, Enter falls through with handled still
                    // false.
                    bool        access = AccessControl.HasPermission (AccessEntity.General, AccessToken.SaveStock) && !Settings.LockBalance;

                    if (this.IsValid ())
                    {
                        // Only the Quantity and Value columns open the editor. Enter on any other
                        // column is not handled here.
                        if (column.FieldName == "QUANTITY" || column.FieldName == "VALUE")
                        {
                            if (access == true)
                            {
                                try
                                {
                                    FieldValue              batch;
                                    FieldValue              field;

                                    batch = GoodsGrid.GetCurrentFieldValue ("BATCH");
                                    // Goods with BATCH other than "N" build no dialog here,
                                    // because their balances are edited through Batch_Click. The
                                    // grid is still refreshed in that case.
                                    if (batch.Present)
                                    {
                                        GoodsOpeningBalance     o;

                                        o = new GoodsOpeningBalance ();

                                        field = GoodsGrid.GetCurrentFieldValue ("ID");
                                        if (field.Present)
                                        {
                                            // The explicit cast needs the stored value to be
                                            // exactly an int. Any other numeric type would throw
                                            // and be reported by the catch below.
                                            o.GoodsId = (int)field.Value;
                                        }
                                        else
                                        {
                                            throw new DorlenoException (ErrorStrings.DataReadError);
                                        }

                                        field = GoodsGrid.GetCurrentFieldValue ("NAME");
                                        if (field.Present)
                                        {
                                            o.Goods = (string)field.Value;
                                        }
                                        else
                                        {
                                            throw new DorlenoException (ErrorStrings.DataReadError);
                                        }

                                        field = GoodsGrid.GetCurrentFieldValue ("TYPE");
                                        if (field.Present)
                                        {
                                            o.Type = (string)field.Value;
                                        }
                                        else
                                        {
                                            throw new DorlenoException (ErrorStrings.DataReadError);
                                        }

                                        if ((string)batch.Value == "N")
                                        {
                                            field = GoodsGrid.GetCurrentFieldValue ("UNITNAME");
                                            if (field.Present)
                                            {
                                                o.Unit = (string)field.Value;
                                            }
                                            else
                                            {
                                                throw new DorlenoException (ErrorStrings.DataReadError);
                                            }

                                            field = GoodsGrid.GetCurrentFieldValue ("DIVISION");
                                            if (field.Present)
                                            {
                                                o.Division = (string)field.Value;
                                            }
                                            else
                                            {
                                                throw new DorlenoException (ErrorStrings.DataReadError);
                                            }

                                            field = GoodsGrid.GetCurrentFieldValue ("CONVERSION");
                                            if (field.Present)
                                            {
                                                // A zero or negative conversion factor is replaced
                                                // by 1, so the dialog never receives a factor below
                                                // 1 from this code. For example, 0 becomes 1, while
                                                // 12 stays 12.
                                                o.Conversion = (decimal)field.Value;
                                                o.Conversion = o.Conversion > 0 ? o.Conversion : 1;
                                            }
                                            else
                                            {
                                                throw new DorlenoException (ErrorStrings.DataReadError);
                                            }

                                            // ShowDialog blocks until the opening-balance dialog
                                            // closes. Only then is the grid refreshed, in place,
                                            // so any saved quantity or value shows up.
                                            new GoodsOB
                                            {
                                                Params = o,
                                                Owner = this
                                            }.ShowDialog ();
                                        }

                                        GoodsGrid.RepositionRefresh ();
                                    }
                                    else
                                    {
                                        throw new DorlenoException (ErrorStrings.DataReadError);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ExceptionMessage.ShowError (ex, Title);
                                }

                                // Enter counts as handled once access is granted, even if reading
                                // the row failed and an error was shown.
                                handled = true;
                            }
                        }
                    }

                    break;

                case Key.F2:
                    // F2 switches between the two sort choices. Changing SelectedIndex raises
                    // Sort_Changed, and that handler sets the grid's sort column and resets the
                    // grid.
                    SortOrder.SelectedIndex = SortOrder.SelectedIndex == 0 ? 1 : 0;

                    handled = true;
                    break;
            }

            return handled;
        }

        private void Window_Close (object sender, MouseButtonEventArgs e)
        {
            Close ();
        }

        private void Group_Changed (object sender, RoutedEventArgs e)
        {
            SetFilter ();
        }

        /// <summary>
        /// Applies or removes the goods-group filter under key "GG", then resets the grid so it
        /// reloads with the new filter. It returns without doing anything before Started is set.
        /// </summary>
        public void SetFilter ()
        {
            if (Started)
            {
                // A group ID of zero or less means no group is chosen, so the group filter is
                // removed instead of being built.
                if (Groups.ID > 0)
                {
                    string      filter;

                    filter = "GOODSGROUP = " + Groups.ID.ToString ();

                    if (SubGroup.IsChecked == true)
                    {
                        // With subgroups included, group 7 gives "(GOODSGROUP = 7 OR GOODSGROUP IN
                        // (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(7)))". The outer parentheses
                        // keep the OR together with any other conditions added under other keys.
                        filter = "(GOODSGROUP = " + Groups.ID.ToString () + " OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString () + ")))";
                    }

                    GoodsGrid.AddWhere ("GG", filter);
                }
                else
                {
                    GoodsGrid.RemoveWhere ("GG", true);
                }

                GoodsGrid.Reset ();

                PushFocus ();
            }
        }

        /// <summary>
        /// Checking and unchecking the subgroup box both rebuild the group filter, because the
        /// filter text depends on the box's state.
        /// </summary>
        private void Subgroup_Checked (object sender, RoutedEventArgs e)
        {
            SetFilter ();
        }

        private void Subgroup_Unchecked (object sender, RoutedEventArgs e)
        {
            SetFilter ();
        }

        /// <summary>
        /// Only shows the filter panel. The filter itself is applied when the panel raises its
        /// SetFilter event.
        /// </summary>
        private void Filter_Click (object sender, MouseButtonEventArgs e)
        {
            Filter.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The free filter is kept under key "GF", separate from the group filter, so changing one
        /// leaves the other in place. A null or empty result removes it.
        /// </summary>
        private void SetFilter_SetFilter (object sender, RoutedEventArgs e)
        {
            string      filter = Filter.GetFilter ();

            if (String.IsNullOrEmpty (filter))
            {
                GoodsGrid.RemoveWhere ("GF", true);
            }
            else
            {
                GoodsGrid.AddWhere ("GF", filter);
            }

            GoodsGrid.Reset ();

            PushFocus ();
        }

        /// <summary>
        /// Index 0 sorts by NAME and any other index sorts by CODE. The grid is reset so rows are
        /// reloaded in the new order.
        /// </summary>
        private void Sort_Changed (object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                if (SortOrder.SelectedIndex == 0)
                {
                    GoodsGrid.SetSortColumn ("NAME");
                }
                else
                {
                    GoodsGrid.SetSortColumn ("CODE");
                }

                GoodsGrid.Reset ();

                PushFocus ();
            }
        }

        private void Close_Click (object sender, RoutedEventArgs e)
        {
            Close ();
        }

        /// <summary>
        /// Gives the grid keyboard focus, so key presses reach ProcessKey again after a dialog,
        /// filter or sort change.
        /// </summary>
        public void PushFocus ()
        {
            GoodsGrid.Focus ();
        }

        /// <summary>
        /// Opens the batch opening-balance list for the current row. It does not check BATCH
        /// itself. It depends on GridAfterPaint enabling the button only for batch goods. Unlike
        /// ProcessKey, it also passes the unit ID and price table taken from the hidden columns.
        /// </summary>
        private void Batch_Click (object sender, RoutedEventArgs e)
        {
            // Nothing is opened when the grid has no rows. Focus is still returned to the grid at
            // the end in every case.
            if (this.IsValid () && GoodsGrid.HasRows ())
            {
                try
                {
                    GoodsOpeningBalance     o = new GoodsOpeningBalance ();
                    FieldValue              field;

                    field = GoodsGrid.GetCurrentFieldValue ("ID");
                    if (field.Present)
                    {
                        o.GoodsId = (int)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException (ErrorStrings.DataReadError);
                    }

                    field = GoodsGrid.GetCurrentFieldValue ("NAME");
                    if (field.Present)
                    {
                        o.Goods = (string)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException (ErrorStrings.DataReadError);
                    }

                    field = GoodsGrid.GetCurrentFieldValue ("UNITNAME");
                    if (field.Present)
                    {
                        o.Unit = (string)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException (ErrorStrings.DataReadError);
                    }

                    field = GoodsGrid.GetCurrentFieldValue ("DIVISION");
                    if (field.Present)
                    {
                        o.Division = (string)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException (ErrorStrings.DataReadError);
                    }

                    field = GoodsGrid.GetCurrentFieldValue ("UNIT");
                    if (field.Present)
                    {
                        o.UnitId = (int)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException (ErrorStrings.DataReadError);
                    }

                    field = GoodsGrid.GetCurrentFieldValue ("PRICETABLE");
                    if (field.Present)
                    {
                        o.PCT = (int)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException (ErrorStrings.DataReadError);
                    }

                    field = GoodsGrid.GetCurrentFieldValue ("TYPE");
                    if (field.Present)
                    {
                        o.Type = (string)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException (ErrorStrings.DataReadError);
                    }

                    new BatchOBList
                    {
                        Params = o,
                        Owner = this
                    }.ShowDialog ();

                    // Refreshes the grid after the batch list closes, so the Quantity and Value
                    // totals reflect any batch edits.
                    GoodsGrid.RepositionRefresh ();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError (ex, Title);
                }
            }

            PushFocus ();
        }

        /// <summary>
        /// After the goods list closes, a positive LastID moves the grid to that record. Any other
        /// value just refreshes it in place.
        /// </summary>
        private void New_Goods_Click (object sender, RoutedEventArgs e)
        {
            GoodsList       list = new GoodsList ();

            list.Owner = this;
            list.ShowDialog ();

            if (list.LastID > 0)
            {
                GoodsGrid.RepositionNew (list.LastID.ToString ());
            }
            else
            {
                GoodsGrid.RepositionRefresh ();
            }
        }

        /// <summary>
        /// Opens the bin editor with the goods ID, name and current bin for the active location. It
        /// then refreshes the grid so the Bin column shows the new value.
        /// </summary>
        private void Bin_Click (object sender, RoutedEventArgs e)
        {
            if (this.IsValid () && GoodsGrid.HasRows ())
            {
                try
                {
                    IOParams    p = new IOParams ();
                    FieldValue  field;

                    field = GoodsGrid.GetCurrentFieldValue ("ID");
                    if (field.Present)
                    {
                        p.ID = (int)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException (ErrorStrings.DataReadError);
                    }

                    field = GoodsGrid.GetCurrentFieldValue ("NAME");
                    if (field.Present)
                    {
                        p.Name = (string)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException (ErrorStrings.DataReadError);
                    }

                    field = GoodsGrid.GetCurrentFieldValue ("BIN");
                    if (field.Present)
                    {
                        p.BinNumber = (string)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException (ErrorStrings.DataReadError);
                    }

                    new BinNumber
                    {
                        Params = p,
                        Owner = this
                    }.ShowDialog ();

                    GoodsGrid.RepositionRefresh ();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError (ex, Title);
                }
            }

            PushFocus ();
        }
    }
}

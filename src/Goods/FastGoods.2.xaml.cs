/*
 * Lets the user pick one goods record from a keyboard-driven grid over ONEX.GOODS, sorted by name
 * or by code. Window_Loaded sets the sort combo from Settings.GoodsSort, builds the grid, applies
 * an optional filter, and then positions either on RetParams.ID or on the row matching a typed
 * key. Enter or the Select button writes the current row's ID and NAME into RetParams and closes;
 * F2 or the combo switches the sort column and reloads the grid. The Started flag keeps sort
 * changes from touching the grid until loading has finished.
 */
using Dorleno;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for FastGoods.xaml
    /// </summary>
    public partial class FastGoods : Window
    {
        /// <summary>
        /// False until the end of Window_Loaded. Setting SortOrder.SelectedIndex during load fires
        /// Sort_Changed before the grid has columns, so Sort_Changed does nothing while this is
        /// false.
        /// </summary>
        private bool Started;
        public ReturnValue RetParams { get; set; }

        public FastGoods()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // "N" selects index 0 (Name); any other value selects index 1 (Code).
                this.SortOrder.SelectedIndex = Settings.GoodsSort == "N" ? 0 : 1;
                this.StartGrid();
                // The filter is registered under the key "CON", and Reset is called only when a
                // filter is given.
                if (string.IsNullOrEmpty(RetParams.Filter) == false)
                {
                    this.FastGoodsGrid.AddWhere("CON", RetParams.Filter);
                    this.FastGoodsGrid.Reset();
                }
                // A positive ID takes priority. Otherwise a key the caller passed in positions the
                // grid, but only if it is not Key.None and IsAlphaNumericKey returns true for it.
                if (RetParams.ID > 0)
                    this.FastGoodsGrid.RepositionNew(RetParams.ID.ToString());
                else
                    if (RetParams.Key != Key.None && RetParams.Key.IsAlphaNumericKey() == true)
                    this.FastGoodsGrid.RepositionKey(RetParams.Key);
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ex.ShowError(this.Title);
            }
            this.PushFocus();
            // Set even if loading threw, so from now on sort changes do act.
            this.Started = true;
        }

        public void PushFocus()
        {
            this.FastGoodsGrid.Focus();
        }

        public void StartGrid()
        {
            DGridColumn COLNAME = new DGridColumn(DGridColumnType.TextBox, this.FastGoodsGrid);
            COLNAME.DataType = DGridDataType.String;
            COLNAME.Header = "Name"; COLNAME.Footer = ""; COLNAME.FieldName = "NAME";
            if (Settings.GoodsSort == "N")
                COLNAME.IsSortColumn = true;
            COLNAME.FillGrid = true;
            this.FastGoodsGrid.Columns.Add(COLNAME);

            COLNAME = new DGridColumn(DGridColumnType.TextBox, this.FastGoodsGrid);
            COLNAME.DataType = DGridDataType.String;
            COLNAME.Header = "Code"; COLNAME.Footer = ""; COLNAME.FieldName = "CODE"; 
            if(Settings.GoodsSort == "C")
                COLNAME.IsSortColumn = true;
            this.FastGoodsGrid.Columns.Add(COLNAME);

            COLNAME = new DGridColumn(DGridColumnType.CheckBox, this.FastGoodsGrid);
            COLNAME.Header = "B"; 
            COLNAME.ToolTip = "Maintain " + Settings.BatchesCaption;
            COLNAME.Footer = "";
            COLNAME.FieldName = "BATCH";
            // Maps "Y" to a ticked box; any other stored value, including empty, shows unticked.
            // The serial number column below uses the same rule.
            COLNAME.GetBool = delegate (string Value) { return (Value == "Y" ? true : false); };
            COLNAME.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.FastGoodsGrid.Columns.Add(COLNAME);

            COLNAME = new DGridColumn(DGridColumnType.CheckBox, this.FastGoodsGrid);
            COLNAME.Header = "U";
            COLNAME.ToolTip = "Maintain Serial Numbers";
            COLNAME.Footer = "";
            COLNAME.FieldName = "ITEM";
            COLNAME.GetBool = delegate (string Value) { return (Value == "Y" ? true : false); };
            COLNAME.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.FastGoodsGrid.Columns.Add(COLNAME);

            COLNAME = new DGridColumn(DGridColumnType.TextBox, this.FastGoodsGrid);
            COLNAME.DataType = DGridDataType.String; COLNAME.Header = "Unit"; COLNAME.Footer = ""; COLNAME.FieldName = "UNITNAME";
            // The column's value is computed by the expression ONEX.GETUNIT(UNIT, 'U'), aliased to
            // UNITNAME to match FieldName.
            COLNAME.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
            this.FastGoodsGrid.Columns.Add(COLNAME);

            COLNAME = new DGridColumn(DGridColumnType.TextBox, this.FastGoodsGrid);
            COLNAME.DataType = DGridDataType.Integer;
            COLNAME.Header = "ID"; COLNAME.Footer = ""; COLNAME.FieldName = "ID";
            // Hidden primary key, used by RepositionNew and by the "ID" read in Select.
            COLNAME.IsPrimaryKey = true;COLNAME.Hidden = true; COLNAME.HorizontalContentAlignment =  HorizontalAlignment.Right;
            this.FastGoodsGrid.Columns.Add(COLNAME);

            this.FastGoodsGrid.BrowseData = new SQLBrowse(this.FastGoodsGrid, ConnectionString.Database, "ONEX.GOODS", null, null);

            this.FastGoodsGrid.ProcessKey = new DGridProcessKey(this.ProcessKey);
            this.FastGoodsGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;

            switch (Key)
            {
                case Key.Enter:
                    this.Select();  
                    Processed = true;
                    break;
                case Key.Escape:
                    this.Cancel();
                    Processed = true;
                    break;
                case Key.F2:
                    // Toggles between 0 and 1. The combo's SelectionChanged then runs
                    // Sort_Changed, which re-sorts and reloads the grid.
                    this.SortOrder.SelectedIndex = this.SortOrder.SelectedIndex == 0 ? 1 : 0;
                    Processed = true;
                    break;
            }

            return Processed;
        }

        /// <summary>
        /// Does nothing when IsValid is false or the grid is empty. A failed read shows
        /// DataReadError and keeps the window open, although RetParams.ID may already have been
        /// overwritten.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() == true)
            {
                if (this.FastGoodsGrid.HasRows() == true)
                {
                    try
                    {
                        FieldValue Id = this.FastGoodsGrid.GetCurrentFieldValue("ID");
                        if (Id.Present == true)
                        {
                            this.RetParams.ID = (int)Id.Value;
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        Id = this.FastGoodsGrid.GetCurrentFieldValue("NAME");
                        if (Id.Present == true)
                        {
                            this.RetParams.Name = (string)Id.Value;
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        // Cancelled is set to false only here, after both fields were read.
                        this.RetParams.Cancelled = false;
                        this.Close();
                    }
                    catch (Exception ex)
                    {
                        ex.ShowError(this.Title);
                    }
                }
            }
        }

        //
        //  CANCEL
        //
        private void Cancel()
        {
            // Closes without touching RetParams.
            this.Close();
        }

        //
        //  CLOSE CLICK
        //
        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Cancel();
        }

        //
        //  CANCEL CLICK
        //
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Cancel();
        }

        //
        //  SELECT CLICK
        //
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // Puts focus back on the grid in case the selection did not close the window.
            this.Select();
            this.PushFocus();
        }

        //
        //  SORT ORDER CHANGED
        //
        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 sorts by NAME and any other index by CODE. Reset reloads the rows under the
            // new order, and focus returns to the grid.
            if (this.Started == true)
            {
                if (this.SortOrder.SelectedIndex == 0)
                    this.FastGoodsGrid.SetSortColumn("NAME");
                else
                    this.FastGoodsGrid.SetSortColumn("CODE");

                this.FastGoodsGrid.Reset();
                this.PushFocus();
            }
        }
    }
}

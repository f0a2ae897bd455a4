/*
 * Lists goods from ONEX.GOODS in a DGrid and returns the chosen item's ID and name through
 * RetParams. On load, the sort combo is set from Settings.GoodsSort, StartGrid builds and starts
 * the grid, the caller's filter is applied, and the grid moves to a preselected ID or a typed key.
 * Enter or Select writes the result and closes the window. Escape or Cancel only closes it. F2 or
 * the combo switches between name and code order through Sort_Changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class FastGoods : Window
    {
        public ReturnValue RetParams { get; set; }
        /// <summary>
        /// Setting SortOrder in Window_Loaded raises Sort_Changed before the grid is started. This
        /// flag keeps that first event from touching the grid.
        /// </summary>
        private bool Started = false;

        public FastGoods()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // GoodsSort "N" selects index 0 (Name). Any other value selects index 1 (Code).
                SortOrder.SelectedIndex = (Settings.GoodsSort == "N") ? 0 : 1;
                StartGrid();

                // The filter is registered under the key "CON". Reset runs only when a filter was
                // given, otherwise the grid stays as Start loaded it.
                if (!string.IsNullOrEmpty(RetParams.Filter))
                {
                    FastGoodsGrid.AddWhere("CON", RetParams.Filter);
                    FastGoodsGrid.Reset();
                }

                // A preselected ID takes precedence. The typed RetParams.Key is used only when
                // there is no ID and Utility.IsAlphaNumericKey accepts it.
                if (RetParams.ID > 0)
                    FastGoodsGrid.RepositionNew(RetParams.ID.ToString());
                else if (RetParams.Key != Key.None && Utility.IsAlphaNumericKey(RetParams.Key))
                    FastGoodsGrid.RepositionKey(RetParams.Key);
            }
            catch (Exception Ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
            // Set even when loading failed, so later sort changes are handled.
            Started = true;
        }

        public void PushFocus()
        {
            FastGoodsGrid.Focus();
        }

        public void StartGrid()
        {
            DGridColumn FastGodCName = new DGridColumn(DGridColumnType.TextBox, FastGoodsGrid);
            FastGodCName.DataType = DGridDataType.String;
            FastGodCName.Header = "Name";
            FastGodCName.Footer = "";
            FastGodCName.FieldName = "NAME";
            if (Settings.GoodsSort == "N")
                FastGodCName.IsSortColumn = true;
            FastGodCName.FillGrid = true;
            FastGoodsGrid.Columns.Add(FastGodCName);

            DGridColumn FastGodCCode = new DGridColumn(DGridColumnType.TextBox, FastGoodsGrid);
            FastGodCCode.DataType = DGridDataType.String;
            FastGodCCode.Header = "Code";
            FastGodCCode.Footer = "";
            FastGodCCode.FieldName = "CODE";
            // GoodsSort "C" sorts by code. A value other than "N" or "C" marks neither column.
            if (Settings.GoodsSort == "C")
                FastGodCCode.IsSortColumn = true;
            FastGoodsGrid.Columns.Add(FastGodCCode);

            DGridColumn FastGodCBatch = new DGridColumn(DGridColumnType.CheckBox, FastGoodsGrid);
            FastGodCBatch.Header = "B";
            FastGodCBatch.ToolTip = "Maintain " + Settings.BatchesCaption;
            FastGodCBatch.Footer = "";
            FastGodCBatch.FieldName = "BATCH";
            // Only "Y" shows as checked. Any other value, including an empty string, shows
            // unchecked.
            FastGodCBatch.GetBool = (string x) => (x == "Y") ? true : false;
            FastGodCBatch.HorizontalContentAlignment = HorizontalAlignment.Center;
            FastGoodsGrid.Columns.Add(FastGodCBatch);

            DGridColumn FastGodCItem = new DGridColumn(DGridColumnType.CheckBox, FastGoodsGrid);
            FastGodCItem.Header = "U";
            FastGodCItem.ToolTip = "Maintain Serial Numbers";
            FastGodCItem.Footer = "";
            FastGodCItem.FieldName = "ITEM";
            FastGodCItem.GetBool = (string x) => (x == "Y") ? true : false;
            FastGodCItem.HorizontalContentAlignment = HorizontalAlignment.Center;
            FastGoodsGrid.Columns.Add(FastGodCItem);

            DGridColumn FastGodCUnit = new DGridColumn(DGridColumnType.TextBox, FastGoodsGrid);
            FastGodCUnit.DataType = DGridDataType.String;
            FastGodCUnit.Header = "Unit";
            FastGodCUnit.Footer = "";
            FastGodCUnit.FieldName = "UNITNAME";
            // The unit name is computed by ONEX.GETUNIT, and its alias must match FieldName
            // "UNITNAME".
            FastGodCUnit.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
            FastGoodsGrid.Columns.Add(FastGodCUnit);

            DGridColumn FastGodCId = new DGridColumn(DGridColumnType.TextBox, FastGoodsGrid);
            FastGodCId.DataType = DGridDataType.Integer;
            FastGodCId.Header = "ID";
            FastGodCId.Footer = "";
            FastGodCId.FieldName = "ID";
            FastGodCId.IsPrimaryKey = true;
            FastGodCId.Hidden = true;
            FastGodCId.HorizontalContentAlignment = HorizontalAlignment.Right;
            FastGoodsGrid.Columns.Add(FastGodCId);

            FastGoodsGrid.BrowseData = new SQLBrowse(FastGoodsGrid, ConnectionString.Database, "ONEX.GOODS", null, null);
            FastGoodsGrid.ProcessKey = ProcessKey;
            FastGoodsGrid.Start();
        }

        /// <summary>
        /// Enter and Escape act like the Select and Cancel buttons. F2 flips the sort combo, for
        /// example from 1 to 0, and the resulting SelectionChanged re-sorts the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Value = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Value = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Value = true;
                    break;
                case Key.F2:
                    SortOrder.SelectedIndex = (SortOrder.SelectedIndex == 0) ? 1 : 0;
                    Value = true;
                    break;
            }
            return Value;
        }

        /// <summary>
        /// Does nothing when the window is invalid or the grid is empty. A missing ID or NAME shows
        /// an error and keeps the window open.
        /// </summary>
        private void Select()
        {
            if (WinExtension.IsValid(this))
            {
                if (FastGoodsGrid.HasRows())
                {
                    try
                    {
                        FieldValue Value = FastGoodsGrid.GetCurrentFieldValue("ID");
                        if (Value.Present)
                            RetParams.ID = (int)Value.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        Value = FastGoodsGrid.GetCurrentFieldValue("NAME");
                        if (Value.Present)
                            RetParams.Name = (string)Value.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        // Cleared only after both fields were read. Cancel never sets it.
                        RetParams.Cancelled = false;
                        Close();
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, Title);
                    }
                }
            }
        }

        private void Cancel()
        {
            Close();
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
        /// Index 0 sorts by NAME and any other index by CODE. Reset reloads the grid in the new
        /// order.
        /// </summary>
        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                if (SortOrder.SelectedIndex == 0)
                    FastGoodsGrid.SetSortColumn("NAME");
                else
                    FastGoodsGrid.SetSortColumn("CODE");

                FastGoodsGrid.Reset();
                PushFocus();
            }
        }
    }
}

/*
 * Lets the user tick which goods to import from the shared table StickyBoard.DocGoodsExport.T,
 * shown in a grid with selection, serial number, item and batch columns. Each row's SELECTED field
 * holds "Y" or "N". Enter or Space on that column changes it in place, and so do the select-all,
 * unselect-all and invert buttons. OK only closes the window, so the choices stay in the table's
 * SELECTED values and are not returned.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Documents
{
    public partial class SelectImportItems : Window
    {
        public SelectImportItems()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            // Focus goes to the grid even when building it failed.
            PushFocus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            ImportItemSelGrid.Focus();
        }
        public void StartGrid()
        {
            try
            {
                //------------SELECTED------------
                DGridColumn C = new(DGridColumnType.CheckBox, ImportItemSelGrid)
                {
                    DataType = DGridDataType.String,
                    Header = "S",
                    Footer = "",
                    FieldName = "SELECTED",
                    ToolTip = "Selected Item",
                    GetBool = delegate (string g) { return g == "Y" ? true : false; },
                    AllowMouseClick = false,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                };
                // The checkbox shows as checked only for "Y"; any other text, including "N", shows
                // as unchecked.
                ImportItemSelGrid.Columns.Add(C);
                //------------SNO------------
                C = new(DGridColumnType.TextBox, ImportItemSelGrid)
                {
                    DataType = DGridDataType.Integer,
                    Header = "Sl.No.",
                    Footer = "",
                    FieldName = "SNO",
                    ToolTip = "Serial Number",
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                };
                ImportItemSelGrid.Columns.Add(C);
                //------------GOODSNAME------------
                C = new(DGridColumnType.TextBox, ImportItemSelGrid)
                {
                    DataType = DGridDataType.String,
                    Header = "Item",
                    Footer = "",
                    FieldName = "GOODSNAME",
                    FillGrid = true,
                };
                ImportItemSelGrid.Columns.Add(C);
                //------------BATCHNAME------------
                C = new(DGridColumnType.TextBox, ImportItemSelGrid)
                {
                    DataType = DGridDataType.String,
                    Header = "Batch",
                    Footer = "",
                    FieldName = "BATCHNAME",
                };
                ImportItemSelGrid.Columns.Add(C);
                // The grid browses the shared table directly; this is set after the columns are
                // added and before Start.
                ImportItemSelGrid.BrowseData = new BrowseTable(ImportItemSelGrid, StickyBoard.DocGoodsExport.T);
                // Routes the grid's key presses to GridProcessKey.
                ImportItemSelGrid.ProcessKey = GridProcessKey;
                ImportItemSelGrid.Start();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }

        /// <summary>
        /// Returns true for Enter in any column or for a toggle on the SELECTED column; other keys
        /// return false.
        /// </summary>
        public bool GridProcessKey(DGrid grid, Key key)
        {
            bool r = false;
            DGridColumn column = grid.ActiveColumns[grid.CurrentColumn];
            System.Data.DataRow row = grid.GetCurrentDataRow();
            try
            {
                bool editKey = DGrid.IsEditKey(key);
                // With Alt held the key is not treated as an edit, so Alt shortcuts never toggle a
                // row.
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    editKey = false;
                if (editKey || key == Key.Enter)
                {
                    if (column.FieldName == "SELECTED")
                    {
                        if (key == Key.Enter || key == Key.Space)
                        {
                            // Flips "Y" to "N"; any other value becomes "Y".
                            row["SELECTED"] = (string)row["SELECTED"] == "Y" ? "N" : "Y";
                            r = true;
                        }
                    }
                }
                if (key == Key.Enter) r = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            // Redraws after every key, even after an error, so the shown check matches the row.
            grid.RefreshGrid();
            return r;
        }

        private void Select_All(object sender, RoutedEventArgs e)
        {
            SelectItems("Y");
        }

        private void Unselect_All(object sender, RoutedEventArgs e)
        {
            SelectItems("N");
        }

        /// <summary>
        /// Writes Choice into every row of the table, then Reset redraws the grid and focus returns
        /// to it.
        /// </summary>
        public void SelectItems(string Choice)
        {
            foreach (System.Data.DataRow R in StickyBoard.DocGoodsExport.T.Rows)
            {
                R["SELECTED"] = Choice;
            }
            ImportItemSelGrid.Reset();
            PushFocus();
        }

        private void Revert_Click(object sender, RoutedEventArgs e)
        {
            foreach (System.Data.DataRow R in StickyBoard.DocGoodsExport.T.Rows)
            {
                // Inverts each row the same way as the key toggle: "Y" becomes "N", and anything
                // else becomes "Y".
                R["SELECTED"] = (string)R["SELECTED"] == "Y" ? "N" : "Y";
            }
            ImportItemSelGrid.Reset();
            PushFocus();
        }
    }
}

/*
 * Lets the user pick one entry from a lookup table chosen at run time by RetParams.NameTable, and
 * returns its ID and Name through RetParams. Both the window title and the browsed table name come
 * from NameTableProperties for that NameTable, so RetParams must be set before the window loads.
 * The grid lists names with a hidden ID key. Enter or Select copies the current row into RetParams
 * and closes, while Escape or Cancel closes without touching it.
 */
using Dorleno;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Miscellaneous
{
    public partial class NameTableSelection : System.Windows.Window
    {
        public ReturnValue RetParams;

        public NameTableSelection()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Set before the try, so the title is already in place when an error message below
            // uses it as its caption.
            Title = "Select " + NameTableProperties.GetTitle(RetParams.NameTable);
            try
            {
                StartGrid();
                // Only an ID above zero repositions the grid; zero leaves it at its starting row.
                if (RetParams.ID > 0) NameGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Grid_Column;

            Grid_Column = new DGridColumn(DGridColumnType.TextBox, NameGrid);
            Grid_Column.DataType = DGridDataType.String;
            Grid_Column.Header = "Name";
            Grid_Column.Footer = "";
            Grid_Column.FieldName = "NAME";
            Grid_Column.FillGrid = true;
            Grid_Column.IsSortColumn = true;
            NameGrid.Columns.Add(Grid_Column);

            Grid_Column = new DGridColumn(DGridColumnType.TextBox, NameGrid);
            Grid_Column.DataType = DGridDataType.Integer;
            Grid_Column.Header = "ID";
            Grid_Column.Footer = "";
            Grid_Column.FieldName = "ID";
            Grid_Column.IsPrimaryKey = true;
            Grid_Column.Hidden = true;
            Grid_Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            NameGrid.Columns.Add(Grid_Column);

            NameGrid.ProcessKey = ProcessKey;
            // The table name is "ONEX." plus the name NameTableProperties gives for
            // RetParams.NameTable. One window therefore serves every such table, provided each has
            // NAME and ID columns.
            NameGrid.BrowseData = new SQLBrowse(NameGrid, ConnectionString.Database, "ONEX." + NameTableProperties.GetTableName(RetParams.NameTable), null, null);

            NameGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, System.Windows.Input.Key Key)
        {
            bool Done = false;
            switch (Key)
            {
                case System.Windows.Input.Key.Enter: Select(); Done = true; break;
                case System.Windows.Input.Key.Escape: Cancel(); Done = true; break;
            }
            return Done;
        }

        private void Select()
        {
            // Nothing happens on an empty grid, so Enter with no rows neither closes the window
            // nor changes RetParams.
            if (this.IsValid() && NameGrid.HasRows())
            {
                try
                {
                    FieldValue Ret = NameGrid.GetCurrentFieldValue("ID");
                    // A missing field throws DataReadError. The catch shows it and keeps the
                    // window open with Cancelled unchanged.
                    if (Ret.Present) RetParams.ID = (int)Ret.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    Ret = NameGrid.GetCurrentFieldValue("NAME");
                    if (Ret.Present) RetParams.Name = (string)Ret.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }

        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            NameGrid.Focus();
        }

        private void Close_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Cancel();
        }

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Cancel();
        }

        private void Select_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Select();
            // Focus returns to the grid after Select, so after a failed read the user can keep
            // browsing by keyboard.
            PushFocus();
        }
    }
}

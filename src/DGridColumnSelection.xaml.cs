/*
 * Dialog that lets the user choose which of the grid's non-fixed columns are shown and in what
 * order. It fills a selected list from the grid's active columns and an available list from the
 * remaining non-hidden columns. Entries move between and within the two lists, and EnableButtons
 * keeps the buttons and the selections in step. Saving builds a new ColumnOrder string, checks it
 * against MandatoryColumn, optionally stores it for all users and rebuilds the grid. The first
 * FixedColumns columns are never offered.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;


namespace Dorleno
{
    public partial class DGridColumnSelection : Window
    {
        public DGrid Grid;
        /// <summary>
        /// Both lists are observable so the bound list boxes follow every Add, Remove and Insert.
        /// </summary>
        public ObservableCollection<DGridColumn> AvailableColumns;
        public ObservableCollection<DGridColumn> SelectedColumns;

        public DGridColumnSelection(DGrid dGrid)
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);

            Grid = dGrid;
            Initialize();
        }

        public void Initialize()
        {
            SelectedColumns = new ObservableCollection<DGridColumn>();
            // Fixed columns lead the list and are skipped by starting at FixedColumns.
            for (int ACol = Grid.FixedColumns; ACol < Grid.ActiveColumns.Count; ACol++)
            {
                SelectedColumns.Add(Grid.ActiveColumns[ACol]);
            }

            AvailableColumns = new ObservableCollection<DGridColumn>();
            for (int ACol = Grid.FixedColumns; ACol < Grid.Columns.Count; ACol++)
            {
                // A column is offered only if it is not hidden and not already selected.
                if (!SelectedColumns.Contains(Grid.Columns[ACol]) && !Grid.Columns[ACol].Hidden)
                {
                    AvailableColumns.Add(Grid.Columns[ACol]);
                }
            }
            
            AvailableList.ItemsSource = AvailableColumns;
            SelectedList.ItemsSource = SelectedColumns;

            EnableButtons();
        }

        private void MoveRightClick(object sender, RoutedEventArgs e)
        {
            // MoveRight is enabled only while the list has items, and EnableButtons then ensures a
            // selection, so Row is a valid index.
            int Row = AvailableList.SelectedIndex;
            DGridColumn ColumnInfo = AvailableColumns[Row];

            AvailableColumns.Remove(ColumnInfo);

            // The selection stays at the same position or falls to the new last item; removing
            // index 2 of 3 gives Min(2, 1) = 1.
            Row = Math.Min(Row, AvailableColumns.Count - 1);
            if (AvailableColumns.Count > 0)
            {
                AvailableList.SelectedIndex = Row;
            }

            // A moved column goes to the end of the target list and becomes that list's selection.
            SelectedColumns.Add(ColumnInfo);

            SelectedList.SelectedIndex = SelectedColumns.Count - 1;

            EnableButtons();
        }

        private void MoveLeftClick(object sender, RoutedEventArgs e)
        {
            int Row = SelectedList.SelectedIndex;
            DGridColumn ColumnInfo = SelectedColumns[Row];

            SelectedColumns.Remove(ColumnInfo);

            Row = Math.Min(Row, SelectedColumns.Count - 1);
            if (SelectedColumns.Count > 0)
            {
                SelectedList.SelectedIndex = Row;
            }

            AvailableColumns.Add(ColumnInfo);

            AvailableList.SelectedIndex = AvailableColumns.Count - 1;

            EnableButtons();
        }

        private void MoveUpClick(object sender, RoutedEventArgs e)
        {
            // The item is removed and reinserted one place earlier, so index 3 becomes 2. At the
            // top nothing moves and a beep signals it.
            if (SelectedList.SelectedIndex > 0)
            {
                int Row = SelectedList.SelectedIndex;
                DGridColumn ColumnInfo = SelectedColumns[Row];

                SelectedColumns.Remove(ColumnInfo);

                Row--;

                SelectedColumns.Insert(Row, ColumnInfo);

                SelectedList.SelectedIndex = Row;
            }
            else
            {
                Utility.Beep();
            }
        }

        private void MoveDownClick(object sender, RoutedEventArgs e)
        {
            // The item moves one place later in the same way; the last item cannot move down.
            if (SelectedList.SelectedIndex < SelectedList.Items.Count - 1)
            {
                int Row = SelectedList.SelectedIndex;
                DGridColumn ColumnInfo = SelectedColumns[Row];

                SelectedColumns.Remove(ColumnInfo);

                Row++;

                SelectedColumns.Insert(Row, ColumnInfo);

                SelectedList.SelectedIndex = Row;
            }
            else
            {
                Utility.Beep();
            }
        }

        public void EnableButtons()
        {
            if (AvailableList.Items.Count > 0)
            {
                // A missing selection defaults to the last item, so the move handlers always start
                // from a valid index.
                if (AvailableList.SelectedIndex < 0)
                {
                    AvailableList.SelectedIndex = AvailableList.Items.Count - 1;
                }

                MoveRight.IsEnabled = true;
            }
            else
            {
                MoveRight.IsEnabled = false;
            }

            if (SelectedList.Items.Count > 0)
            {
                if (SelectedList.SelectedIndex < 0)
                {
                    SelectedList.SelectedIndex = SelectedList.Items.Count - 1;
                }

                MoveLeft.IsEnabled = true;

                // Down is enabled only off the last item, and Up only off the first.
                if (SelectedList.SelectedIndex < SelectedList.Items.Count - 1)
                {
                    MoveDown.IsEnabled = true;
                }
                else
                {
                    MoveDown.IsEnabled = false;
                }

                if (SelectedList.SelectedIndex > 0)
                {
                    MoveUp.IsEnabled = true;
                }
                else
                {
                    MoveUp.IsEnabled = false;
                }
            }
            else
            {
                MoveLeft.IsEnabled = false;

                MoveDown.IsEnabled = false;
                MoveUp.IsEnabled = false;
            }
        }

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            // The first FixedColumns characters of the current order are kept so the fixed columns
            // stay first. Each selected column's ID is then appended in list order.
            string AColumnOrder = "";
            if (Grid.FixedColumns > 0)
            {
                AColumnOrder = Grid.ColumnOrder.Substring(0, Grid.FixedColumns);
            }

            foreach (DGridColumn Column in SelectedColumns)
            {
                AColumnOrder += Column.ColumnID;
            }

            // The order can only be empty when there are no fixed columns and nothing is selected.
            if (string.IsNullOrEmpty(AColumnOrder))
            {
                MessageBox.Show("No column(s) selected !", Title, MessageBoxButton.OK, MessageBoxImage.Warning);

                return;
            }

            if (!string.IsNullOrEmpty(Grid.MandatoryColumn))
            {
                // Every character of MandatoryColumn must occur somewhere in the new order; one
                // missing character aborts the save.
                for (int i2 = 0; i2 < Grid.MandatoryColumn.Length; i2++)
                {
                    if (AColumnOrder.IndexOf(Grid.MandatoryColumn[i2]) < 0)
                    {
                        MessageBox.Show("All mandatory columns are not selected !", Title, MessageBoxButton.OK, MessageBoxImage.Warning);

                        return;
                    }
                }
            }

            // Short-circuiting means the question is asked only for a named grid and a user with
            // the column-selection permission. Otherwise the order applies only to this grid now.
            if (Grid.GridName != "NoName" && AccessControl.HasPermission(AccessEntity.General, AccessToken.ColumnSelection) && MessageBox.Show("Save column selection\nfor future sessions of every user also ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SavedGridColumn.SaveColumns(Grid.GridFullName, AColumnOrder);
            }

            Grid.ColumnOrder = AColumnOrder;

            // The current column goes back to 0 because column positions change with the new
            // order.
            Grid.CurrentColumn = 0;
            Grid.RebuildGrid();
            
            Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Any selection change re-evaluates which move buttons apply.
        /// </summary>
        private void SelectedList_Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            EnableButtons();
        }

        private void ResetOrder(object sender, RoutedEventArgs e)
        {
            // Reset puts every non-hidden, non-fixed column into the selected list in the grid's
            // own order and empties the available list; nothing is applied until Save.
            AvailableColumns.Clear();
            SelectedColumns.Clear();

            for (int i = Grid.FixedColumns; i < Grid.Columns.Count; i++)
            {
                if (!Grid.Columns[i].Hidden)
                {
                    SelectedColumns.Add(Grid.Columns[i]);
                }
            }
            
            EnableButtons();
        }
    }
}

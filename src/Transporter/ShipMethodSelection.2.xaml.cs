/*
 * Modal picker that lists PELRINEX.SHIPMETHOD by name and hands the chosen row back through
 * RetParams. The caller assigns RetParams before showing the window. On load the grid is built
 * and, if RetParams.ID is positive, placed on that row. Enter or the Select button copies the
 * current row's ID and name into RetParams, clears Cancelled and closes the window. Escape, Cancel
 * and the close control only close it, leaving RetParams as it was.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Transporter
{
    /// <summary>
    /// Interaction logic for ShipMethodSelection.xaml
    /// </summary>
    public partial class ShipMethodSelection : Window
    {
        /// <summary>
        /// Must be set before the window loads, because Window_Loaded reads its ID straight away.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public ShipMethodSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // The grid has columns and a data source only after StartGrid, so the initial
                // positioning must follow it.
                if (RetParams.ID > 0)
                    ShipMethodGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }

        /// <summary>
        /// The visible NAME column sets the sort order; the hidden integer ID column is the primary
        /// key that RepositionNew looks up and Select reads back.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn MyColumn
;
            MyColumn = new DGridColumn(DGridColumnType.TextBox, ShipMethodGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                Width = 300,
                FillGrid = true
            };
            ShipMethodGrid.Columns.Add(MyColumn);

            MyColumn = new DGridColumn(DGridColumnType.TextBox, ShipMethodGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };
            ShipMethodGrid.Columns.Add(MyColumn);
            // Hooked before Start so that Enter and Escape pressed in the grid reach this window's
            // handlers.
            ShipMethodGrid.ProcessKey = ProcessKey;
            ShipMethodGrid.BrowseData = new SQLBrowse(ShipMethodGrid, ConnectionString.Database,
                                                      "PELRINEX.SHIPMETHOD", null, null);
            ShipMethodGrid.Start();
        }

        /// <summary>
        /// Returns true only for Enter and Escape, telling the grid the key was consumed; every
        /// other key returns false and is left to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Done = false;

            switch (Key)
            {
                case Key.Enter:    // Select
                    Select();
                    Done = true;
                    break;
                case Key.Escape:    // Cancel
                    Cancel();
                    Done = true;
                    break;
            }
            return Done;
        }


        private void Select()
        {
            // On an empty grid nothing happens, so RetParams is untouched and the window stays
            // open.
            if (this.IsValid() && ShipMethodGrid.HasRows())
            {
                try
                {
                    FieldValue Value;

                    Value = ShipMethodGrid.GetCurrentFieldValue("ID");
                    // If a field is missing, an exception is shown before Cancelled is cleared,
                    // even when ID has already been written.
                    if (Value.Present)
                        RetParams.ID = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = ShipMethodGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present)
                        RetParams.Name = (string)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);


                    // Cleared only after both values are copied; this flag is what separates a
                    // pick from a dismissal.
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

        /// <summary>
        /// Closes without touching RetParams, so the Cancelled value the caller set stays in place.
        /// </summary>
        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            ShipMethodGrid.Focus();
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
            // Returns focus to the grid when Select did not close the window.
            PushFocus();
        }
    }
}

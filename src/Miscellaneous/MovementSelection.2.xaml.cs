/*
 * Picker dialog that lists movement types from ONEX.MOVEMENTTYPE in a grid and returns the chosen
 * row through RetParams. The caller must set RetParams before the window loads, because loading
 * reads RetParams.ID to move to a preselected row. Enter or the Select button copy ID and NAME
 * into RetParams and clear Cancelled before closing. Escape and both close controls close without
 * touching RetParams. The New button opens the Movements window and then moves to the row it
 * reports, or refreshes the grid.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class MovementSelection : Window
    {
        /// <summary>
        /// Not created here; Window_Loaded and Select both dereference it, so it must be assigned
        /// before Show.
        /// </summary>
        public ReturnValue RetParams;

        public MovementSelection()
        {
            InitializeComponent();
			CommonProperties.SetWindowProperties(this);
        }

		private void Window_Loaded(object sender, RoutedEventArgs e)
        {
			try
            {
                StartGrid();

                // An ID of zero or less means no preselection, so the grid stays at its starting
                // row.
                if (RetParams.ID > 0)
                {
                    MovementGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                // Marks the window invalid, which turns later Select calls into no-ops because
                // Select checks IsValid.
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, Title);
            }

            PushFocus();
        }

        /// <summary>
        /// Builds a visible, sortable Name column and a hidden integer ID column marked as primary
        /// key, then attaches the SQL source and starts the grid. Select reads both fields back by
        /// their FieldName.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, MovementGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.Width = 300;
            Column.IsSortColumn = true;
            MovementGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, MovementGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            MovementGrid.Columns.Add(Column);
            
            MovementGrid.ProcessKey = ProcessKey;
            MovementGrid.BrowseData = new SQLBrowse(MovementGrid, ConnectionString.Database, "ONEX.MOVEMENTTYPE", null, null);
            MovementGrid.Start();
        }
		
		/// <summary>
		/// Returns true only for Enter and Escape; every other key returns false and is not handled
		/// here.
		/// </summary>
		public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;

            switch (Key)
            {
                case Key.Enter: Select(); Processed = true; break;
                case Key.Escape: Cancel(); Processed = true; break;
            }

            return Processed;
        }

        private void Select()
        {
            // Does nothing after a load or selection error, or when the grid has no rows.
            if (WinExtension.IsValid(this) && MovementGrid.HasRows())
            {
                try
                {
                    FieldValue F;

                    F = MovementGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                        RetParams.ID = (int)F.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    F = MovementGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                        RetParams.Name = (string)F.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // Reached only after both fields were read. If NAME is missing, ID has already
                    // been overwritten, but Cancelled is left unchanged and the window stays open.
                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception ex)
                {
                    WinExtension.Invalidate(this);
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
            MovementGrid.Focus();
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
            // Focus goes back to the grid in case Select failed and the window is still open.
            PushFocus();
        }

        private void New_Movement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Movements Win = new Movements();
                Win.Owner = this;
                Win.ShowDialog();

                // A LastID above zero means the Movements window reported a saved row, so the grid
                // moves to it; otherwise the grid is reloaded in place.
                if (Win.LastID > 0)
                    MovementGrid.RepositionNew(Win.LastID.ToString());
                else
                    MovementGrid.RepositionRefresh();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }

            PushFocus();
        }
    }
}

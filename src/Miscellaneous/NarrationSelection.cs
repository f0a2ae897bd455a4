/*
 * Shows the rows of ONEX.NARRATION in a grid and hands the chosen row's ID, name and template text
 * back to the caller through RetParams. Window_Loaded builds the grid and, when RetParams.ID is
 * positive, moves the grid to that row. After each paint, the hidden TEMPLATE value of the current
 * row is copied into the Narration box as a preview. Enter or the Select button reads all three
 * fields and sets Cancelled to false before closing. Escape, Cancel and the close button only
 * close the window and leave RetParams as the caller set it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class NarrationSelection
    {
        public ReturnValue RetParams;

        public NarrationSelection()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.StartGrid();

                // Only a positive incoming ID moves the grid, and the ID is passed as a string; an
                // ID of 0 leaves the grid on whatever row Start chose.
                if (this.RetParams.ID > 0) { this.NarrationGrid.RepositionNew(RetParams.ID.ToString()); }
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            // Focus goes to the grid even when loading failed and the window was invalidated.
            this.PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn DGridColumn;

            // NAME is the only visible column and the sort column. TEMPLATE and ID are hidden, but
            // they are still read by NarrationAfterPaint and Select through GetCurrentFieldValue.
            DGridColumn = new DGridColumn(DGridColumnType.TextBox, this.NarrationGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true
            };
            this.NarrationGrid.Columns.Add(DGridColumn);

            DGridColumn = new DGridColumn(DGridColumnType.TextBox, this.NarrationGrid)
            {
                DataType = DGridDataType.String,
                Header = "Narration",
                Footer = "",
                FieldName = "TEMPLATE",
                Hidden = true
            };
            this.NarrationGrid.Columns.Add(DGridColumn);

            DGridColumn = new DGridColumn(DGridColumnType.TextBox, this.NarrationGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };
            this.NarrationGrid.Columns.Add(DGridColumn);

            // Both delegates are assigned before Start, so key handling and the preview are in
            // place for the grid's first paint.
            this.NarrationGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            this.NarrationGrid.AfterPaintAction = new DGridAfterPaintAction(NarrationAfterPaint);
            this.NarrationGrid.BrowseData = new SQLBrowse(this.NarrationGrid, ConnectionString.Database, "ONEX.NARRATION", null, null);
            this.NarrationGrid.Start();
        }

        public void NarrationAfterPaint(DGrid Grid)
        {
            // An empty grid clears the preview instead of reading a field from a row that is not
            // there.
            if (this.NarrationGrid.HasRows())
            {
                try
                {
                    var Ret = this.NarrationGrid.GetCurrentFieldValue("TEMPLATE");
                    // A missing TEMPLATE value is turned into a read error, so it is reported
                    // through the same catch as any other failure.
                    if (Ret.Present) { this.Narration.Text = (string)Ret.Value; }
                    else { throw new DorlenoException(ErrorStrings.DataReadError); }
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            else { this.Narration.Text = ""; }
        }

        /// <summary>
        /// Returns true only for Enter and Escape, which tells the grid the key was handled; every
        /// other key returns false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            var Ret = false;

            switch (Key)
            {
                case Key.Enter: this.Select(); Ret = true; break;
                case Key.Escape: this.Cancel(); Ret = true; break;
            }

            return Ret;
        }

        private void Select()
        {
            // When the window is invalid or the grid is empty, nothing happens and RetParams is
            // left unchanged.
            if (this.IsValid() && this.NarrationGrid.HasRows())
            {
                try
                {
                    var Ret = this.NarrationGrid.GetCurrentFieldValue("ID");
                    // Fields are read in the order ID, NAME, TEMPLATE. If a later field is
                    // missing, the earlier values have already been written into RetParams,
                    // Cancelled is not touched and the window stays open.
                    if (Ret.Present) { this.RetParams.ID = (int)Ret.Value; }
                    else { throw new DorlenoException(ErrorStrings.DataReadError); }

                    Ret = this.NarrationGrid.GetCurrentFieldValue("NAME");
                    if (Ret.Present) { this.RetParams.Name = (string)Ret.Value; }
                    else { throw new DorlenoException(ErrorStrings.DataReadError); }

                    Ret = this.NarrationGrid.GetCurrentFieldValue("TEMPLATE");
                    if (Ret.Present) { this.RetParams.Narration = (string)Ret.Value; }
                    else { throw new DorlenoException(ErrorStrings.DataReadError); }

                    // Cancelled is cleared only after all three fields were read; the cancel paths
                    // never write it.
                    this.RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
        }

        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            this.NarrationGrid.Focus();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e) { Cancel(); }
        private void Cancel_Click(object sender, RoutedEventArgs e) { Cancel(); }

        /// <summary>
        /// Focus is pushed back to the grid so the keyboard still works when Select did not close
        /// the window.
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            this.Select();
            this.PushFocus();
        }
    }
}

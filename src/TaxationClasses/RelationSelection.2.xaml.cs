/*
 * Modal picker over the rows of ONEX.RELATION, showing names sorted by NAME, with a hidden ID
 * column marked as primary key. The caller passes a ReturnValue in RetParams, and a positive ID
 * there positions the grid on that row when the window loads. Enter or the Select button copies
 * the current row's ID and NAME into RetParams, clears Cancelled and closes. Escape, Cancel or the
 * close control close without changing RetParams.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.TaxationClasses
{
    public partial class RelationSelection : Window
    {
        /// <summary>
        /// Shared with the caller, which reads ID, Name and Cancelled after the dialog closes;
        /// Window_Loaded reads ID, so it must be set before the window is shown.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public RelationSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // Only a positive ID counts as an earlier choice; the grid is positioned by its
                // key given as a string.
                if (RetParams.ID > 0)
                {
                    RelationGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception E)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(E, Title);
            }
            // Runs even after a load error, so the grid still gets keyboard focus.
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn NewColumn = new DGridColumn(DGridColumnType.TextBox, RelationGrid);

            NewColumn.DataType = DGridDataType.String;
            NewColumn.Header = "Name";
            NewColumn.Footer = "";
            NewColumn.FieldName = "NAME";
            NewColumn.IsSortColumn = true;
            NewColumn.Width = 360.00;
            NewColumn.FillGrid = true;
            RelationGrid.Columns.Add(NewColumn);

            NewColumn = new DGridColumn(DGridColumnType.TextBox, RelationGrid);
            NewColumn.DataType = DGridDataType.Integer;
            NewColumn.Header = "ID";
            NewColumn.Footer = "";
            NewColumn.FieldName = "ID";
            // ID is hidden from view but kept as the primary key, and Select reads it back from
            // the current row.
            NewColumn.IsPrimaryKey = true;
            NewColumn.Hidden = true;
            NewColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            RelationGrid.Columns.Add(NewColumn);

            RelationGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            RelationGrid.BrowseData = new SQLBrowse(RelationGrid, ConnectionString.Database, "ONEX.RELATION", null, null);
            RelationGrid.Start();
        }

        /// <summary>
        /// Enter selects and Escape cancels, both reported as handled; any other key returns false
        /// and is left to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Handled = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Handled = true;
                    break;
            }
            return Handled;
        }

        /// <summary>
        /// Does nothing on an invalid window or an empty grid. Both ID and NAME must be present; if
        /// only NAME is missing, RetParams.ID already holds the new ID when the error is shown,
        /// while Cancelled is left as it was.
        /// </summary>
        private void Select()
        {
            if (this.IsValid())
            {
                if (RelationGrid.HasRows())
                {
                    try
                    {
                        FieldValue Value = RelationGrid.GetCurrentFieldValue("ID");
                        if (Value.Present)
                        {
                            RetParams.ID = (int)Value.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        Value = RelationGrid.GetCurrentFieldValue("NAME");
                        if (Value.Present)
                        {
                            RetParams.Name = (string)Value.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        // Cancelled is cleared only after both values have been read.
                        RetParams.Cancelled = false;
                        Close();
                    }
                    catch (Exception E)
                    {
                        this.Invalidate();
                        ExceptionMessage.ShowError(E, Title);
                    }
                }
            }
        }

        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            RelationGrid.Focus();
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
            // Focus goes back to the grid, so keyboard use can go on if the window stayed open.
            PushFocus();
        }
    }
}

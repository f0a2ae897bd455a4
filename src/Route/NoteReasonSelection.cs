/*
 * Lets the user pick one note reason from ONEX.NOTEREASON, shown in a grid with ID and NAME
 * columns. RetParams carries the data both ways: its ID chooses the starting row, and Select
 * writes ID, Name and Cancelled back to it. Enter or the Select button runs Select, and Escape,
 * the Cancel button or the close glyph only close the window. Cancelled is only ever set to false
 * here, so closing without selecting leaves it as it was before the window opened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Dorleno.Route
{
    /// <summary>
    /// Interaction logic for NoteReasonSelection.xaml
    /// </summary>

    public partial class NoteReasonSelection : Window
    {
        /// <summary>
        /// Window_Loaded reads ID from this, so it has to be assigned before the window loads.
        /// </summary>
        public ReturnValue RetParams;

        public NoteReasonSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // Only a positive ID moves the grid to that row, matched through the ID
                // primary-key column; 0 or less leaves the grid where Start put it.
                if (RetParams.ID > 0)
                    ReasonGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }

            // Focus goes back to the grid even after a failure, so keystrokes keep reaching
            // ProcessKey.
            PushFocus();
        }

        /// <summary>
        /// Columns, the key handler and BrowseData are all set before Start. ID is the primary key
        /// that RepositionNew looks up, and NAME is the sort column. No extra browse parameters are
        /// passed, so the whole table is listed.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, ReasonGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            ReasonGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ReasonGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 600;
            ReasonGrid.Columns.Add(Column);

            ReasonGrid.ProcessKey = ProcessKey;
            ReasonGrid.BrowseData = new SQLBrowse(ReasonGrid, ConnectionString.Database, "ONEX.NOTEREASON", null, null);
            ReasonGrid.Start();
        }

        /// <summary>
        /// Returning true tells the grid that Enter or Escape has been handled; any other key
        /// returns false and is left to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Result = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Result = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Result = true;
                    break;
            }

            return Result;
        }

        private void Select()
        {
            // Nothing happens when validation fails or the grid is empty.
            if (this.IsValid() && ReasonGrid.HasRows())
            {
                try
                {
                    // If ID is read but NAME is missing, RetParams.ID has already changed when the
                    // error is shown, and the window stays open.
                    FieldValue fld = ReasonGrid.GetCurrentFieldValue("ID");

                    if (fld.Present)
                        RetParams.ID = (int)fld.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    fld = ReasonGrid.GetCurrentFieldValue("NAME");

                    if (fld.Present)
                        RetParams.Name = (string)fld.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // Cancelled is cleared only after both fields have been read.
                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
        }

        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            ReasonGrid.Focus();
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
            // The grid is refocused because the button click took focus away from it.
            Select();
            PushFocus();
        }
    }
}

/**
*   NoteReasonSelection.xaml.cs : Code Behind for NoteReasonSelection Window
*/

using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Route
{
    public partial class NoteReasonSelection : Window
    {
        /// <summary>
        /// RetParams is read in Window_Loaded and written by Select, so the caller must assign it
        /// before the window loads; otherwise the ID read throws and the load error path runs.
        /// After the window closes, the caller reads the chosen ID, Name and Cancelled from it.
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
                // A positive ID means the caller already has a reason. The grid is moved to that
                // row, passed as a string key. With zero or a negative ID the grid stays where
                // Start left it.
                if (RetParams.ID > 0)
                {
                    ReasonGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Ex)
            {
                // Select begins by testing IsValid, so the call made here on a failed load feeds
                // into whether a later selection goes ahead.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
            // Focus is given to the grid even after an error, so that Enter and Escape reach
            // ProcessKey.
            PushFocus();
        }

        #region Grid
        public void StartGrid()
        {
            DGridColumn IDColumn = new DGridColumn(DGridColumnType.TextBox, ReasonGrid);
            IDColumn.DataType = DGridDataType.Integer;
            IDColumn.Header = "ID";
            IDColumn.Footer = "";
            IDColumn.FieldName = "ID";
            // ID is the key column, and Select reads it back as an int.
            IDColumn.IsPrimaryKey = true;
            IDColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            ReasonGrid.Columns.Add(IDColumn);

            DGridColumn NameColumn = new DGridColumn(DGridColumnType.TextBox, ReasonGrid);
            NameColumn.DataType = DGridDataType.String;
            NameColumn.Header = "Name";
            NameColumn.Footer = "";
            NameColumn.FieldName = "NAME";
            // The NAME column is the sort column, so rows are listed by name rather than by ID.
            NameColumn.IsSortColumn = true;
            NameColumn.Width = 600;
            ReasonGrid.Columns.Add(NameColumn);

            // Hooking ProcessKey here routes grid keystrokes to Select and Cancel.
            ReasonGrid.ProcessKey = ProcessKey;
            ReasonGrid.BrowseData = new SQLBrowse(ReasonGrid, ConnectionString.Database, "ONEX.NOTEREASON");
            // Start is called last, after the columns, key handler and data source are all in
            // place.
            ReasonGrid.Start();
        }
        #endregion

        #region ProcessKey
        /// <summary>
        /// Only Enter and Escape are reported as handled. Every other key returns false and is left
        /// to the grid.
        /// </summary>
        public Boolean ProcessKey(DGrid Grid, Key Key)
        {
            Boolean Handled = false;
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
        #endregion

        #region Select
        private void Select()
        {
            // On an invalid window or an empty grid nothing happens, and the window stays open.
            if (this.IsValid() && ReasonGrid.HasRows())
            {
                try
                {
                    FieldValue Value = ReasonGrid.GetCurrentFieldValue("ID");
                    // A missing ID or NAME throws DataReadError, which the catch below shows. If
                    // ID was read but NAME is missing, RetParams keeps the new ID while the window
                    // stays open.
                    if (Value.Present)
                        RetParams.ID = (int)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    Value = ReasonGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present)
                        RetParams.Name = (String)Value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    // Cancelled is cleared only after both fields are read, just before closing.
                    RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
        }
        #endregion

        #region Cancel
        /// <summary>
        /// Closing this way leaves RetParams untouched, so Cancelled keeps whatever value the
        /// caller gave it.
        /// </summary>
        private void Cancel()
        {
            Close();
        }
        #endregion

        #region PushFocus
        public void PushFocus()
        {
            ReasonGrid.Focus();
        }
        #endregion

        #region Window Events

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
            // Focus returns to the grid after a button click, so keyboard selection keeps working
            // if the window stays open.
            PushFocus();
        }

        #endregion
    }

}

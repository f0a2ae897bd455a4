/*
 * Lets the user pick a state type from a grid browsing ONEX.STATETYPE and returns its ID and NAME
 * through RetParams, which the caller must assign beforehand. Loading builds the grid, jumps to a
 * positive RetParams.ID and focuses the grid. Enter or Select copies the current row, clears
 * Cancelled and closes. Escape or Cancel closes with RetParams left as given.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.CountryState
{
    /// <summary>
    /// Interaction logic for StateTypeSelection.xaml
    /// </summary>
    public partial class StateTypeSelection : Window
    {
        /// <summary>
        /// Read in Window_Loaded and written by Select. Only ID, Name and Cancelled are written
        /// here, so any other value the caller set is left as it was.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public StateTypeSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // A value of 0 or less skips repositioning. For example, ID 7 is passed as "7".
                if (RetParams.ID > 0)
                {
                    StateTypeGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception EX)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(EX, Title);
            }
            // Outside the try, so focus is set even after an error.
            PushFocus();
        }

        public void StartGrid()
        {
            // Two columns: a visible NAME used for sorting and filling, and a hidden integer ID
            // marked as primary key. Select reads both by these field names.
            DGridColumn ColName = new DGridColumn(DGridColumnType.TextBox, StateTypeGrid);
            ColName.DataType = DGridDataType.String;
            ColName.Header = "Name";
            ColName.Footer = "";
            ColName.FieldName = "NAME";
            ColName.IsSortColumn = true;
            ColName.Width = 300;
            ColName.FillGrid = true;
            StateTypeGrid.Columns.Add(ColName);

            ColName = new DGridColumn(DGridColumnType.TextBox, StateTypeGrid);
            ColName.DataType = DGridDataType.Integer;
            ColName.Header = "ID";
            ColName.Footer = "";
            ColName.FieldName = "ID";
            ColName.IsPrimaryKey = true;
            ColName.Hidden = true;
            ColName.HorizontalContentAlignment = HorizontalAlignment.Right;
            StateTypeGrid.Columns.Add(ColName);

            StateTypeGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            StateTypeGrid.BrowseData = new SQLBrowse(StateTypeGrid, ConnectionString.Database, "ONEX.STATETYPE");
            // Called only after the columns, ProcessKey and BrowseData are assigned.
            StateTypeGrid.Start();
        }

        /// <summary>
        /// Returns true only for Enter and Escape.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool _value = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    _value = true;
                    break;
                case Key.Escape:
                    Cancel();
                    _value = true;
                    break;
            }
            return _value;
        }

        private void Select()
        {
            // Skipped entirely for an empty grid or when IsValid is false, and the window stays
            // open.
            if (this.IsValid() == true && StateTypeGrid.HasRows() == true)
            {
                try
                {
                    // ID is read first. If NAME is then missing, RetParams.ID already holds the
                    // new value but Cancelled is not cleared.
                    FieldValue _value = StateTypeGrid.GetCurrentFieldValue("ID");

                    if (_value.Present)
                    {
                        // The unboxing cast succeeds only for a stored int. Anything else throws
                        // and is shown by the catch.
                        RetParams.ID = (int)_value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    _value = StateTypeGrid.GetCurrentFieldValue("NAME");

                    if (_value.Present)
                    {
                        RetParams.Name = (string)_value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Reached only when both fields were present.
                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception EX)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(EX, Title);
                }
            }
        }

        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            StateTypeGrid.Focus();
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
            // Puts focus back on the grid after a selection that did not close the window.
            PushFocus();
        }
    }
}

/*
 * Lets the user pick one state from a grid that browses ONEX.STATE and hands the choice back
 * through RetParams. The caller assigns RetParams before the window loads. Window_Loaded builds
 * the grid, moves to RetParams.ID when it is positive, and focuses the grid. Enter or the Select
 * button runs Select, which copies ID, NAME and CODE of the current row into RetParams, clears
 * Cancelled and closes. Escape or Cancel closes and leaves RetParams as the caller set it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.CountryState
{
    /// <summary>
    /// Interaction logic for StateSelection.xaml
    /// </summary>
    public partial class StateSelection : Window
    {
        /// <summary>
        /// Shared with the caller: Window_Loaded reads it for the starting row and Select writes
        /// it. It must be assigned before the window loads, because Window_Loaded dereferences
        /// RetParams.ID.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public StateSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // Only positive IDs reposition, so 0 or less keeps the grid's starting row. The ID
                // is passed in its string form, for example 42 as "42".
                if (RetParams.ID > 0)
                {
                    StateGrid.RepositionNew(RetParams.ID.ToString());
                }

            }
            catch (Exception EX)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(EX, Title);
            }
            // Sits outside the try, so the grid gets focus even when startup failed.
            PushFocus();
        }

        public void StartGrid()
        {
            // The field names NAME, CODE and ID given here must match the names Select later reads
            // with GetCurrentFieldValue.
            DGridColumn ColName = new DGridColumn(DGridColumnType.TextBox, StateGrid);
            ColName.DataType = DGridDataType.String;
            ColName.Header = "Name";
            ColName.Footer = "";
            ColName.FieldName = "NAME";
            ColName.IsSortColumn = true;
            ColName.Width = 300;
            ColName.FillGrid = true;
            StateGrid.Columns.Add(ColName);

            ColName = new DGridColumn(DGridColumnType.TextBox, StateGrid);
            ColName.Header = "Code";
            ColName.Footer = "";
            ColName.FieldName = "CODE";
            StateGrid.Columns.Add(ColName);

            ColName = new DGridColumn(DGridColumnType.TextBox, StateGrid);
            ColName.DataType = DGridDataType.Integer;
            ColName.Header = "ID";
            ColName.Footer = "";
            ColName.FieldName = "ID";
            // ID stays hidden but is the primary key, and both the load reposition and Select
            // depend on it.
            ColName.IsPrimaryKey = true;
            ColName.Hidden = true;
            ColName.HorizontalContentAlignment = HorizontalAlignment.Right;
            StateGrid.Columns.Add(ColName);

            StateGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            StateGrid.BrowseData = new SQLBrowse(StateGrid, ConnectionString.Database, "ONEX.STATE");
            // Start runs only after the columns, key handler and data source are in place.
            StateGrid.Start();
        }

        /// <summary>
        /// Maps Enter to Select and Escape to Cancel, returning true for those two keys and false
        /// for every other key.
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
            // With an empty grid, or when IsValid fails, nothing happens, yet ProcessKey still
            // reports Enter as handled.
            if (this.IsValid() == true && StateGrid.HasRows() == true)
            {
                try
                {
                    // Each field must be present or a DataReadError is thrown. Fields already
                    // copied into RetParams keep their new values, while Cancelled stays untouched
                    // and the window stays open.
                    FieldValue _value = StateGrid.GetCurrentFieldValue("ID");

                    if (_value.Present)
                    {
                        // Unboxing needs the stored value to be exactly an int. Any other type
                        // throws InvalidCastException, which the catch below shows.
                        RetParams.ID = (int)_value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    _value = StateGrid.GetCurrentFieldValue("NAME");

                    if (_value.Present)
                    {
                        RetParams.Name = (string)_value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    _value = StateGrid.GetCurrentFieldValue("CODE");

                    if (_value.Present)
                    {
                        RetParams.Code = (string)_value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Cancelled is cleared only here, after all three fields were read.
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
            StateGrid.Focus();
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
            // Returns focus to the grid so Enter and Escape keep reaching ProcessKey when Select
            // did not close the window.
            PushFocus();
        }
    }
}

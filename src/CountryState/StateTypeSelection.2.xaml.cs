/*
 * Shows the state types from ONEX.STATETYPE in a grid sorted by name and returns the chosen one
 * through RetParams. The caller supplies RetParams first; an ID above zero moves the grid to that
 * row on load. Enter or Select copies the row's ID and name and clears Cancelled; Escape or the
 * cancel and close controls only close the window. An error marks the window invalid, after which
 * Select ignores further attempts.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.CountryState 
{
    public partial class StateTypeSelection : Window
    {
        /// <summary>
        /// Read on load for the row to preselect, and written on a successful select.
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

                // Only a positive ID triggers repositioning; zero leaves the grid where Start put
                // it.
                if (RetParams.ID > 0)
                {
                    StateTypeGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Ex)
            {
                // Invalidation makes Select do nothing from now on.
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            // Column: NAME
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, StateTypeGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 300;
            Column.FillGrid = true;
            StateTypeGrid.Columns.Add(Column);

            // Column: ID
            Column = new DGridColumn(DGridColumnType.TextBox, StateTypeGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            StateTypeGrid.Columns.Add(Column);

            // Start data stuff
            StateTypeGrid.ProcessKey = ProcessKey;
            StateTypeGrid.BrowseData = new SQLBrowse(StateTypeGrid, ConnectionString.Database, "ONEX.STATETYPE", null, null);
            StateTypeGrid.Start();
        }

        /// <summary>
        /// Enter selects and Escape cancels, and both report the key as handled; other keys return
        /// false.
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
            // Skipped for an invalid window or an empty grid, so RetParams stays untouched.
            if (WinExtension.IsValid(this) && StateTypeGrid.HasRows())
            {
                try
                {
                    FieldValue ParamValue;

                    ParamValue = StateTypeGrid.GetCurrentFieldValue("ID");
                    if (ParamValue.Present)
                    {
                        // A missing field throws, and RetParams may then hold the ID without the
                        // name.
                        RetParams.ID = (int)ParamValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    ParamValue = StateTypeGrid.GetCurrentFieldValue("NAME");
                    if (ParamValue.Present)
                    {
                        RetParams.Name = (string)ParamValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Cleared only after both fields are read; closing any other way leaves
                    // Cancelled unchanged.
                    RetParams.Cancelled = false;
                    Close();
                }
                catch (Exception Ex)
                {
                    WinExtension.Invalidate(this);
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
            // Refocuses the grid in case Select did not close the window.
            PushFocus();
        }
    }
}

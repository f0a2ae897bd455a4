/*
 * Shows the states from ONEX.STATE in a sortable grid and lets the operator pick one, passing the
 * result back through RetParams. The caller must set RetParams before the window loads; an ID
 * above zero moves the grid to that row. Enter or the Select button copies ID, name and code into
 * RetParams and clears Cancelled; Escape, the Cancel button or the close control just close the
 * window. After any error the window is marked invalid, and from then on Select does nothing.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.CountryState 
{
    public partial class StateSelection : Window
    {
        /// <summary>
        /// Input and output at once: read for the starting ID on load, and written with the chosen
        /// row on select.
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

                // Zero or a negative ID leaves the grid on its default row.
                if (RetParams.ID > 0)
                {
                    StateGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Ex)
            {
                // Marks the window invalid so that a later Select is ignored.
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            // Column: NAME
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, StateGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 300;
            Column.FillGrid = true;
            StateGrid.Columns.Add(Column);

            // Column: CODE
            Column = new DGridColumn(DGridColumnType.TextBox, StateGrid);
            Column.Header = "Code";
            Column.Footer = "";
            Column.FieldName = "CODE";
            StateGrid.Columns.Add(Column);

            // Column: ID
            Column = new DGridColumn(DGridColumnType.TextBox, StateGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            StateGrid.Columns.Add(Column);

            // Start data stuff
            StateGrid.ProcessKey = ProcessKey;
            StateGrid.BrowseData = new SQLBrowse(StateGrid, ConnectionString.Database, "ONEX.STATE", null, null);
            StateGrid.Start();
        }

        /// <summary>
        /// Returns true for Enter and Escape to mark the key as handled; any other key returns
        /// false and is left to the grid.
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
            // Does nothing if the window was invalidated or the grid has no rows, so Cancelled
            // keeps the value the caller gave it.
            if (WinExtension.IsValid(this) && StateGrid.HasRows())
            {
                try
                {
                    FieldValue ParamValue;

                    ParamValue = StateGrid.GetCurrentFieldValue("ID");
                    if (ParamValue.Present)
                    {
                        // Each field must be present in the current row; a missing one throws, and
                        // RetParams may by then be partly filled.
                        RetParams.ID = (int)ParamValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    ParamValue = StateGrid.GetCurrentFieldValue("NAME");
                    if (ParamValue.Present)
                    {
                        RetParams.Name = (string)ParamValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    ParamValue = StateGrid.GetCurrentFieldValue("CODE");
                    if (ParamValue.Present)
                    {
                        RetParams.Code = (string)ParamValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // This is the only place that clears Cancelled, so every other way of closing
                    // leaves it as the caller set it.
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
            // Returns focus to the grid when the window stays open, as it does after an error or
            // on an empty grid.
            PushFocus();
        }
    }
}

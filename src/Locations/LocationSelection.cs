/*
 * A picker dialog that lists locations and returns the chosen one through a ReturnValue supplied
 * by the caller. On load it preselects the caller's current ID. Enter or the Select button copies
 * the current row's ID, name, state ID and state name into RetParams. Only a successful pick
 * clears Cancelled. Escape or the Cancel button closes the window and leaves Cancelled as the
 * caller set it. A location without a state can't be picked.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Locations
{
    public partial class LocationSelection : Window
    {
        /// <summary>
        /// This must be set before the window is shown: Window_Loaded reads RetParams.ID, and
        /// Select writes the result into it.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public LocationSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // A positive ID moves the grid to the caller's previous choice; 0 leaves the grid
                // at its start.
                if (RetParams.ID > 0)
                {
                    LocationGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, LocationGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            Column.IsSortColumn = true;
            LocationGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LocationGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = Settings.Global.StateType;
            Column.Footer = "";
            Column.FieldName = "STATENAME";
            Column.Function = "ONEX.GETSTATE(STATE) AS STATENAME";
            LocationGrid.Columns.Add(Column);

            // The STATE column is hidden but still needed, because Select reads the state ID from
            // it.
            Column = new DGridColumn(DGridColumnType.TextBox, LocationGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "S";
            Column.Footer = "";
            Column.FieldName = "STATE";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            LocationGrid.Columns.Add(Column);

            // ID is hidden but is the primary key, and it supplies RetParams.ID.
            Column = new DGridColumn(DGridColumnType.TextBox, LocationGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            LocationGrid.Columns.Add(Column);

            // DGrid
            LocationGrid.ProcessKey = new DGridProcessKey(ProcessKey);

            LocationGrid.BrowseData = new SQLBrowse(LocationGrid, ConnectionString.Database, "ONEX.LOCATION", null, null);

            LocationGrid.Start();
        }

        /// <summary>
        /// Returns true for Enter and Escape to mark the key as handled here; other keys return
        /// false and are left to the grid.
        /// </summary>
        public Boolean ProcessKey(DGrid Grid, Key Key)
        {
            Boolean Done = false;

            switch (Key)
            {
                case Key.Enter:
                    // Enter counts as handled even when the selection fails and the window stays
                    // open.
                    Select();
                    Done = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Done = true;
                    break;
            }
            return Done;
        }

        private void Select()
        {
            if (this.IsValid())
            {
                if (LocationGrid.HasRows())
                {
                    try
                    {
                        FieldValue Value = LocationGrid.GetCurrentFieldValue("ID");
                        if (Value.Present)
                        {
                            RetParams.ID = (int)Value.Value;
                        }
                        else throw new DorlenoException(ErrorStrings.DataReadError);

                        Value = LocationGrid.GetCurrentFieldValue("NAME");
                        if (Value.Present)
                        {
                            RetParams.Name = (String)Value.Value;
                        }
                        else throw new DorlenoException(ErrorStrings.DataReadError);

                        Value = LocationGrid.GetCurrentFieldValue("STATE");
                        if (Value.Present)
                        {
                            RetParams.StateId = (int)Value.Value;
                            // A state ID of 0 means the location has no state, so it is refused
                            // with a message naming the location. RetParams.ID and Name are
                            // already overwritten at this point, but Cancelled is not cleared.
                            if (RetParams.StateId == 0)
                            {
                                throw new DorlenoException("Location : " + RetParams.Name + "\nNo " + Settings.Global.StateType + " !");
                            }
                            
                        }
                        else throw new DorlenoException(ErrorStrings.DataReadError);

                        Value = LocationGrid.GetCurrentFieldValue("STATENAME");
                        if (Value.Present)
                        {
                            RetParams.StateName = (String)Value.Value;
                        }
                        else throw new DorlenoException(ErrorStrings.DataReadError);

                        // Cancelled is cleared only here, after all four values were read.
                        RetParams.Cancelled = false;
                        this.Close();
                    }
                    catch (Exception ex)
                    {
                         this.Invalidate();
                         ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }
        }

        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            LocationGrid.Focus();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Focus goes back to the grid so that the user can retry after a failed selection.
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }
    }
}

/*
 * A picker dialog that lists locations from ONEX.LOCATION and reports the chosen one through the
 * caller-supplied RetParams. On load, the grid moves to RetParams.ID when that ID is above zero.
 * Enter or the Select button reads ID, NAME, STATE and STATENAME from the current row into
 * RetParams. Cancelled is set to false and the window closed only after all four values are read
 * and the state is nonzero. Escape, the Cancel button and the close element close the window
 * without touching RetParams.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Locations
{

    public partial class LocationSelection : Window
    {
        /// <summary>
        /// Must be assigned before the window loads, because Window_Loaded reads RetParams.ID and
        /// Select writes into it.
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
                // When the ID is zero or below, the grid keeps its default starting row.
                if (RetParams.ID > 0)
                {
                    LocationGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, LocationGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                FillGrid = true,
                IsSortColumn = true
            };
            LocationGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, LocationGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.Global.StateType,
                Footer = "",
                FieldName = "STATENAME",
                Function = "ONEX.GETSTATE(STATE) AS STATENAME"
            };
            LocationGrid.Columns.Add(Column);
            // STATE and ID are hidden but still loaded, so Select can read them by field name.
            Column = new DGridColumn(DGridColumnType.TextBox, LocationGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "S",
                Footer = "",
                FieldName = "STATE",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            LocationGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, LocationGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            LocationGrid.Columns.Add(Column);
            // The grid hands key presses to ProcessKey. Returning true marks a key as handled, and
            // every key other than Enter and Escape returns false.
            LocationGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            LocationGrid.BrowseData = new SQLBrowse(LocationGrid, ConnectionString.Database, "ONEX.LOCATION", null, null);
            LocationGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool IsHandled = false;
            switch (Key)
            {
                case Key.Enter:
                    Select();
                    IsHandled = true;
                    break;
                case Key.Escape:
                    Cancel();
                    IsHandled = true;
                    break;
            }
            return IsHandled;
        }

        private void Select()
        {
            if (this.IsValid())
            {
                if (LocationGrid.HasRows())
                {
                    try
                    {
                        // Fields are read in order, and any missing value throws before Close.
                        // Values already written to RetParams stay there, but Cancelled is not set
                        // to false.
                        FieldValue Value = LocationGrid.GetCurrentFieldValue("ID");
                        if (Value.Present == true)
                        {
                            RetParams.ID = (int)Value.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Value = LocationGrid.GetCurrentFieldValue("NAME");
                        if (Value.Present == true)
                        {
                            RetParams.Name = (string)Value.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        Value = LocationGrid.GetCurrentFieldValue("STATE");
                        if (Value.Present == true)
                        {
                            RetParams.StateId = (int)Value.Value;
                            // A location whose state is 0 cannot be picked. The message names the
                            // location and the configured state label.
                            if (RetParams.StateId == 0)
                            {
                                throw new DorlenoException("Location : " + RetParams.Name + "\nNo " + Settings.Global.StateType + " !");
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Value = LocationGrid.GetCurrentFieldValue("STATENAME");
                        if (Value.Present == true)
                        {
                            RetParams.StateName = (string)Value.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        RetParams.Cancelled = false;
                        this.Close();
                    }
                    catch (Exception Ex)
                    {
                        // Invalidating makes later Select calls stop at the IsValid check.
                        this.Invalidate();
                        ExceptionMessage.ShowError(Ex, this.Title);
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

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }

    }
}

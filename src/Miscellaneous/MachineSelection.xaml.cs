/*
 * Lets the user pick one active machine at the current location from a grid, and returns the
 * choice through the public RetParams field. The caller fills RetParams before showing the window.
 * On load the grid is built and filtered, and a positive RetParams.ID moves the cursor to that
 * row. Select copies the current row's ID, NAME and LOCATION into RetParams, sets Cancelled to
 * false and closes, while every cancel path closes without touching RetParams.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for MachineSelection.xaml
    /// </summary>
    public partial class MachineSelection : System.Windows.Window
    {
        /// <summary>
        /// Must be set before the window loads, because Window_Loaded reads its ID; after the
        /// window closes, the caller reads the chosen values and Cancelled from it.
        /// </summary>
        public ReturnValue RetParams;

        public MachineSelection()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // An ID of 0 or less means no preselection, so the grid keeps its starting
                // position.
                if (RetParams.ID > 0)
                {
                    MachineGrid.RepositionNew(RetParams.ID.ToString());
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
            DGridColumn ColumnObj;

            ColumnObj = new DGridColumn(DGridColumnType.TextBox, this.MachineGrid);
            ColumnObj.DataType = DGridDataType.String;
            ColumnObj.Header = "Name";
            ColumnObj.Footer = "";
            ColumnObj.FieldName = "NAME";
            ColumnObj.FillGrid = true;
            ColumnObj.IsSortColumn = true;
            MachineGrid.Columns.Add(ColumnObj);

            ColumnObj = new DGridColumn(DGridColumnType.TextBox, this.MachineGrid);
            ColumnObj.DataType = DGridDataType.Integer;
            ColumnObj.Header = "L";
            ColumnObj.Footer = "";
            ColumnObj.FieldName = "LOCATION";
            // LOCATION is hidden but still loaded, so Select can return it.
            ColumnObj.Hidden = true;
            ColumnObj.HorizontalContentAlignment = HorizontalAlignment.Center;
            MachineGrid.Columns.Add(ColumnObj);

            ColumnObj = new DGridColumn(DGridColumnType.TextBox, this.MachineGrid);
            ColumnObj.DataType = DGridDataType.Integer;
            ColumnObj.Header = "ID";
            ColumnObj.Footer = "";
            ColumnObj.FieldName = "ID";
            // ID is the hidden primary key; Window_Loaded passes its value as a string to
            // RepositionNew to preselect a row.
            ColumnObj.IsPrimaryKey = true;
            ColumnObj.Hidden = true;
            ColumnObj.HorizontalContentAlignment = HorizontalAlignment.Center;
            MachineGrid.Columns.Add(ColumnObj);

            // Grid key presses go through ProcessKey, so Enter and Escape act like the Select and
            // Cancel buttons.
            MachineGrid.ProcessKey = new DGridProcessKey(this.ProcessKey);
            MachineGrid.BrowseData = new SQLBrowse(this.MachineGrid, ConnectionString.Database, "ONEX.MACHINE");

            MachineGrid.Start();
            SetFilter();
        }
        public void SetFilter()
        {

            string ShowRowsIf;

            // Only rows with ACTIVE = 'Y' at the current Settings.Location are shown; with
            // location 3, for example, the condition reads ACTIVE = 'Y' AND LOCATION = 3.
            ShowRowsIf = ("ACTIVE = 'Y' AND LOCATION = " + Settings.Location.ToString());
            // The condition is stored under the key "FILTER", and Reset then reloads the rows with
            // it.
            MachineGrid.AddWhere("FILTER", ShowRowsIf);
            MachineGrid.Reset();
            PushFocus();
        }
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Done = false;

            switch (Key)
            {
                case System.Windows.Input.Key.Enter:
                    Select();
                    Done = true;
                    break;

                case System.Windows.Input.Key.Escape:
                    Cancel();
                    Done = true;
                    break;
            }

            // True only for Enter and Escape; every other key leaves Done false.
            return Done;
        }
        private void Select()
        {
            // Nothing happens on an invalid window or an empty grid, so RetParams keeps its
            // values.
            if (this.IsValid() && MachineGrid.HasRows())
            {
                try
                {
                    FieldValue Field;

                    Field = MachineGrid.GetCurrentFieldValue("ID");
                    // Each of the three fields must be present, or DataReadError is thrown and
                    // shown and the window stays open; values copied before the missing field stay
                    // in RetParams.
                    if (Field.Present)
                    {
                        RetParams.ID = (int)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Field = MachineGrid.GetCurrentFieldValue("NAME");
                    if (Field.Present)
                    {
                        RetParams.Name = (string)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Field = MachineGrid.GetCurrentFieldValue("LOCATION");
                    if (Field.Present)
                    {
                        RetParams.Location = (int)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Cancelled becomes false only here, after all three fields have been copied.
                    RetParams.Cancelled = false;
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
            // Closes without setting Cancelled, so RetParams keeps the value the caller gave it.
            this.Close();
        }
        public void PushFocus()
        {
            MachineGrid.Focus();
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

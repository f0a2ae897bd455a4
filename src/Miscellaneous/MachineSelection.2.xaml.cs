/*
 * A picker window that lists the active machines of the current location and hands the chosen one
 * back through RetParams. On load it builds the grid, applies the filter and, when RetParams
 * already carries an ID above zero, moves the grid onto that row. Enter or the Select button
 * copies ID, NAME and LOCATION of the current row into RetParams, sets Cancelled to false and
 * closes. Escape and the cancel and close buttons close without writing to RetParams, so Cancelled
 * keeps whatever value the caller gave it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class MachineSelection : Window
    {
        /// <summary>
        /// Window_Loaded reads RetParams.ID, so the caller assigns this before the window loads;
        /// Select writes the picked row back into it.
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
                // The columns, including the primary key, must exist before RepositionNew can look
                // up a row by ID.
                StartGrid();

                if (RetParams.ID > 0)
                    MachineGrid.RepositionNew(RetParams.ID.ToString());
            }
            catch (Exception Ex)
            {
                // After a failed load, Select does nothing unless IsValid() passes, so Enter and
                // the Select button have no effect.
                this.Invalidate();

                ExceptionMessage.ShowError(Ex, this.Title);
            }

            PushFocus();
        }

        /// <summary>
        /// Only NAME is visible, and it stretches to fill the grid. LOCATION and ID are hidden but
        /// still needed, because Select reads both by field name and ID is the key that
        /// RepositionNew uses.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn X;

            X = new DGridColumn(DGridColumnType.TextBox, MachineGrid);
            X.DataType = DGridDataType.String;
            X.Header = "Name";
            X.Footer = "";
            X.FieldName = "NAME";
            X.FillGrid = true;
            X.IsSortColumn = true;
            MachineGrid.Columns.Add(X);

            X = new DGridColumn(DGridColumnType.TextBox, MachineGrid);
            X.DataType = DGridDataType.Integer;
            X.Header = "L";
            X.Footer = "";
            X.FieldName = "LOCATION";
            X.Hidden = true;
            X.HorizontalContentAlignment = HorizontalAlignment.Right;
            MachineGrid.Columns.Add(X);

            X = new DGridColumn(DGridColumnType.TextBox, MachineGrid);
            X.DataType = DGridDataType.Integer;
            X.Header = "ID";
            X.Footer = "";
            X.FieldName = "ID";
            X.IsPrimaryKey = true;
            X.Hidden = true;
            X.HorizontalContentAlignment = HorizontalAlignment.Right;
            MachineGrid.Columns.Add(X);

            // Hooks Enter and Escape so the keyboard can select or cancel while the grid has
            // focus.
            MachineGrid.ProcessKey = ProcessKey;

            MachineGrid.BrowseData = new SQLBrowse(MachineGrid, ConnectionString.Database, "ONEX.MACHINE");

            // Start runs before SetFilter, and SetFilter then calls Reset so the rows are read
            // again with the filter applied.
            MachineGrid.Start();

            SetFilter();
        }

        public void SetFilter()
        {
            string w;

            // The clause is built from the integer location, so location 3 gives "ACTIVE = 'Y' AND
            // LOCATION = 3".
            w = "ACTIVE = 'Y' AND LOCATION = " + Settings.Location.ToString();
            MachineGrid.AddWhere("FILTER", w);

            MachineGrid.Reset();

            PushFocus();
        }

        /// <summary>
        /// Returning true tells the grid the key was consumed; every other key returns false and
        /// the grid handles it itself.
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

        private void Select()
        {
            // With no rows, nothing happens and the window stays open.
            if (this.IsValid() && MachineGrid.HasRows())
            {
                try
                {
                    FieldValue Val;

                    Val = MachineGrid.GetCurrentFieldValue("ID");

                    // A missing field throws, the catch shows the error and the window stays open;
                    // fields written before the missing one keep their new values.
                    if (Val.Present)
                        RetParams.ID = (int)Val.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Val = MachineGrid.GetCurrentFieldValue("NAME");

                    if (Val.Present)
                        RetParams.Name = (string)Val.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Val = MachineGrid.GetCurrentFieldValue("LOCATION");

                    if (Val.Present)
                        RetParams.Location = (int)Val.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    RetParams.Cancelled = false;
                    Close();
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
            Close();
        }

        public void PushFocus()
        {
            MachineGrid.Focus();
        }

        private void Close_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // Puts focus back on the grid after the button click.
            Select();
            PushFocus();
        }
    }
}

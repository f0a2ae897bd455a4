/*
 * Lets the user pick one foreman from the ONEX.FOREMAN rows of the current location and hands the
 * choice back through RetParams. On load, StartGrid defines the columns and binds the grid to the
 * table, then SetFilter limits the rows to Settings.Location. If RetParams already holds an ID,
 * the grid is moved to that row. Return and Select_Click copy the current row's ID, NAME and
 * LOCATION into RetParams and close the window, while Escape, Close_Click and Cancel_Click close
 * it without writing anything. The caller must assign RetParams before the window loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for ForemanSelection.xaml
    /// </summary>
    public partial class ForemanSelection : Window
    {
        /// <summary>
        /// Used both ways: an ID above zero on entry picks the starting row, and Select fills ID,
        /// Name and Location and sets Cancelled to false. Nothing here sets Cancelled to true, so a
        /// cancelled close leaves whatever value the caller put there.
        /// </summary>
        public ReturnValue RetParams;

        public ForemanSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // Zero or negative IDs skip repositioning. RepositionNew receives the ID as text,
                // so an ID of 12 is passed as "12".
                if (RetParams.ID > 0)
                {
                    ForemanGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // This runs after the try/catch, so the grid gets focus even when setup threw.
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column = null;

            Column = new DGridColumn(DGridColumnType.TextBox, ForemanGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            Column.IsSortColumn = true;
            ForemanGrid.Columns.Add(Column);


            Column = new DGridColumn(DGridColumnType.TextBox, ForemanGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Location";
            Column.Footer = "";
            Column.FieldName = "LNAME";
            // The value is computed in SQL by ONEX.GETLOCATION on the LOCATION field and aliased
            // LNAME, the same name as FieldName.
            Column.Function = "ONEX.GETLOCATION(LOCATION) AS LNAME";
            ForemanGrid.Columns.Add(Column);


            Column = new DGridColumn(DGridColumnType.TextBox, ForemanGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "L";
            Column.Footer = "";
            // This column is kept hidden, and Select reads LOCATION from the current row by this
            // field name.
            Column.FieldName = "LOCATION";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ForemanGrid.Columns.Add(Column);


            Column = new DGridColumn(DGridColumnType.TextBox, ForemanGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // This is the hidden primary key, and Select reads it into RetParams.ID.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ForemanGrid.Columns.Add(Column);

            // Grid keystrokes are routed to ProcessKey below.
            ForemanGrid.ProcessKey = new DGridProcessKey(ProcessKey);

            ForemanGrid.BrowseData = new SQLBrowse(ForemanGrid, ConnectionString.Database, "ONEX.FOREMAN", null, null);
            ForemanGrid.Start();
            SetFilter();
        }

        public void SetFilter()
        {
            // With Settings.Location equal to 3, the clause is "LOCATION = 3", so only that
            // location's foremen are listed.
            string FilterString = "LOCATION = " + Settings.Location;

            ForemanGrid.AddWhere("FILTER", FilterString);
            ForemanGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Returns true only for Return and Escape, after running Select or Cancel; any other key
        /// returns false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Finished = false;
            switch (Key)
            {

                case Key.Return:
                    Select();
                    Finished = true;
                    break;

                case Key.Escape:
                    Cancel();
                    Finished = true;
                    break;
            }
            return Finished;
        }

        private void Select()
        {
            if (this.IsValid())
            {
                if (ForemanGrid.HasRows())
                {
                    try
                    {
                        FieldValue FV;

                        // Each field is required. If ID, NAME or LOCATION is absent, a
                        // DorlenoException is thrown, the catch shows it and the window stays
                        // open, though any fields read before the failure are already written to
                        // RetParams. The casts throw into the same catch if a value is not a boxed
                        // int or string.
                        FV = ForemanGrid.GetCurrentFieldValue("ID");
                        if (FV.Present)
                            RetParams.ID = (int)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        FV = ForemanGrid.GetCurrentFieldValue("NAME");
                        if (FV.Present)
                            RetParams.Name = (string)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        FV = ForemanGrid.GetCurrentFieldValue("LOCATION");
                        if (FV.Present)
                            RetParams.Location = (int)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        // This is reached only when all three fields were read, so a window closed
                        // with Cancelled false has a complete RetParams.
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
        }

        /// <summary>
        /// Closes the window without writing to RetParams.
        /// </summary>
        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            ForemanGrid.Focus();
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

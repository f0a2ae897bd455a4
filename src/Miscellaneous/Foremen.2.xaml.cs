/*
 * Lists the foremen of the current location from ONEX.FOREMAN and lets the user add or edit them
 * through the NewEditForeman dialog. On load, StartGrid builds the columns and binds the grid, and
 * SetFilter restricts it to Settings.Location. New_Click and Edit_Click each pass a fresh IOParams
 * to the modal dialog and act only if it returns with Done set. A new record's ID is stored in
 * LastID and the grid is repositioned to it, while an edit calls RepositionRefresh. Errors are
 * shown in a message and leave the window open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for Foremen.xaml
    /// </summary>
    public partial class Foremen : Window
    {
        /// <summary>
        /// Holds the ID of the most recently added foreman in this window and stays 0 until
        /// New_Click sees the dialog finish with Done.
        /// </summary>
        public int LastID = 0;

        public Foremen()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // This runs after the try/catch, so the grid gets focus even if StartGrid threw.
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column = null;

            Column = new DGridColumn(DGridColumnType.TextBox, ForemenGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            ForemenGrid.Columns.Add(Column);


            Column = new DGridColumn(DGridColumnType.TextBox, ForemenGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Location";
            Column.Footer = "";
            Column.FieldName = "LNAME";
            // The value is computed in SQL by ONEX.GETLOCATION on the LOCATION field and aliased
            // LNAME, matching FieldName.
            Column.Function = "ONEX.GETLOCATION(LOCATION) AS LNAME";
            ForemenGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ForemenGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // This is the hidden primary key, and Edit_Click reads it from the current row to pass
            // to the dialog as Params.ID.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ForemenGrid.Columns.Add(Column);


            ForemenGrid.BrowseData = new SQLBrowse(ForemenGrid, ConnectionString.Database, "ONEX.FOREMAN", null, null);
            ForemenGrid.Start();
            SetFilter();
        }

        public void SetFilter()
        {
            // With Settings.Location equal to 3, the clause is "LOCATION = 3".
            string FilterString = "LOCATION = " + Settings.Location;

            ForemenGrid.AddWhere("FILTER", FilterString);
            ForemenGrid.Reset();
            PushFocus();
        }

        private void PushFocus()
        {
            ForemenGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // The ID is left unset here, unlike in Edit_Click, and the dialog reports back
                    // through this same object because the caller keeps its reference.
                    IOParams Params = new IOParams();

                    NewEditForeman NE = new NewEditForeman();
                    NE.Params = Params;
                    NE.Owner = this;
                    // ShowDialog blocks until the dialog closes, so Params is read only after the
                    // user has finished with it.
                    NE.ShowDialog();

                    if (Params.Done)
                    {
                        LastID = Params.ID;
                        // The new ID is passed as text, so 7 becomes "7".
                        ForemenGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                // With no rows there is nothing to edit, so the click only refocuses the grid.
                if (ForemenGrid.HasRows())
                {
                    try
                    {
                        IOParams Params = new IOParams();

                        FieldValue FV;

                        // A missing ID throws a DorlenoException, which the catch shows without
                        // opening the dialog.
                        FV = ForemenGrid.GetCurrentFieldValue("ID");
                        if (FV.Present)
                        {
                            Params.ID = (int)FV.Value;

                            NewEditForeman NE = new NewEditForeman();
                            NE.Params = Params;
                            NE.Owner = this;
                            NE.ShowDialog();

                            if (Params.Done)
                            {
                                // This happens only after an edit that returned Done, so a
                                // cancelled dialog leaves the grid as it was.
                                ForemenGrid.RepositionRefresh();
                            }
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, Title);
                    }
                }
            }
            PushFocus();
        }
    }
}

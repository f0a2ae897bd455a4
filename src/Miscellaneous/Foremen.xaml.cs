/*
 * Lists the foremen of the current site and opens NewEditForeman as a modal dialog to add or
 * change one. Loading builds the grid columns over ONEX.FOREMAN and filters by Settings.Location
 * in the same way as the selection window. New and Edit each pass an IOParams to the dialog and
 * read Done afterwards to decide whether the grid moves to the new row or is refreshed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class Foremen : System.Windows.Window
    {
        /// <summary>
        /// Holds the ID of the last foreman added through New; edits and cancelled dialogs leave it
        /// unchanged.
        /// </summary>
        public int LastID;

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
                // A load failure marks the window, and New and Edit check WinExtension.IsValid
                // before opening the dialog.
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column = new(DGridColumnType.TextBox, ForemenGrid);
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
            Column.Function = "ONEX.GETLOCATION(LOCATION) AS LNAME";
            ForemenGrid.Columns.Add(Column);
            // Only ID is hidden here, since Edit needs just the primary key of the current row.
            Column = new DGridColumn(DGridColumnType.TextBox, ForemenGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            ForemenGrid.Columns.Add(Column);
            ForemenGrid.BrowseData = new SQLBrowse(ForemenGrid, ConnectionString.Database, "ONEX.FOREMAN", null, null);
            ForemenGrid.Start();
            SetFilter();
        }

        public void SetFilter()
        {
            // Limits the list to the current site, e.g. Settings.Location 2 gives LOCATION = 2,
            // stored under the key FILTER.
            string FilterString = "LOCATION = " + Settings.Location.ToString();
            ForemenGrid.AddWhere("FILTER", FilterString);
            ForemenGrid.Reset();
            PushFocus();
        }

        #region "Methods"
        private void PushFocus()
        {
            ForemenGrid.Focus();
        }
        #endregion

        #region Events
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
            if (WinExtension.IsValid(this))
            {
                try
                {
                    // A fresh IOParams with no ID set goes to the dialog, and Done and ID are read
                    // back from it once the dialog closes.
                    IOParams Params = new();
                    NewEditForeman NE = new() { Params = Params, Owner = this };
                    NE.ShowDialog();
                    if (Params.Done)
                    {
                        LastID = Params.ID;
                        // Moves the grid to the new row by its primary key as text, e.g. ID 57 is
                        // passed as "57".
                        ForemenGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // Errors here only show a message and do not invalidate the window, so the
                    // list stays usable afterwards.
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                // Editing needs a current row; with none, only focus is restored.
                if (ForemenGrid.HasRows())
                {
                    try
                    {
                        IOParams Params = new();
                        // The current row's ID goes into IOParams before the dialog opens, and a
                        // missing value raises DataReadError.
                        FieldValue FV = ForemenGrid.GetCurrentFieldValue("ID");
                        if (FV.Present)
                            Params.ID = (int)FV.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        NewEditForeman NE = new() { Params = Params, Owner = this };
                        NE.ShowDialog();
                        // The grid is refreshed through RepositionRefresh only when Done is set; a
                        // cancelled dialog leaves it as it was.
                        if (Params.Done)
                            ForemenGrid.RepositionRefresh();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
            PushFocus();
        }
        #endregion
    }
}

/*
 * Lists the projects of the current location in a DGrid that reads ONEX.PROJECT, and sends each
 * button to a dialog or a stored procedure that acts on the row under the cursor. Window_Loaded
 * builds the grid once through StartGrid. After that, every handler reads the current row's hidden
 * ID column, and NAME where needed, through GetCurrentFieldValue. IsReport is read at load and
 * again on each Properties click, and it switches the window between editing mode (New, Edit,
 * Delete) and report mode (Report and a read-only property view). Every handler ends with
 * PushFocus, so focus returns to the grid whether the action succeeded, was cancelled or failed.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Projects.xaml : Interaction logic for Projects.xaml
    /// </summary>
    public partial class Projects : Window
    {
        /// <summary>
        /// Chooses report mode and must be set before the window loads, since Window_Loaded reads
        /// it once to hide or show buttons and Properties_Click reads it again on every click.
        /// </summary>
        public bool IsReport;
        /// <summary>
        /// Holds the ID of the last project created through New; it is written only after the
        /// dialog reports Done.
        /// </summary>
        public int LastID;
        /// <summary>
        /// Becomes true at the end of Window_Loaded even when building the grid threw, so it marks
        /// that loading ran, not that it succeeded.
        /// </summary>
        public bool Started;

        #region Construct & Class Destructors
        public Projects()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #endregion                                        //Construct & Class Destructors

        #region Developer Instantiated Event Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // In report mode the editing buttons collapse and Report appears, and outside it
                // the reverse happens, so the two sets are never visible together; Properties and
                // Accounts stay visible in both modes.
                NewButton.Visibility = IsReport ? Visibility.Collapsed : Visibility.Visible;
                EditButton.Visibility = IsReport ? Visibility.Collapsed : Visibility.Visible;
                DeleteButton.Visibility = IsReport ? Visibility.Collapsed : Visibility.Visible;
                ReportButton.Visibility = IsReport ? Visibility.Visible : Visibility.Collapsed;
                //
                StartGrid();
            }
            catch (Exception Ex)
            {
                Window win = this;
                win.Invalidate();
                ExceptionMessage.ShowError(Ex, win.Title);
            }
            Started = true;
            PushFocus();
        }

        public void StartGrid()
        {
            // Columns are added in display order. Handlers later read values by the FieldName
            // strings "NAME" and "ID", so renaming either one breaks Edit, Delete, Properties and
            // Report.
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, ProjectGrid);
            // Product Name
            column.DataType = DGridDataType.String;
            column.Header = "Name";
            column.Footer = "";
            column.FieldName = "NAME";
            column.IsSortColumn = true;
            column.FillGrid = true;
            ProjectGrid.Columns.Add(column);
            // Location
            column = new DGridColumn(DGridColumnType.TextBox, ProjectGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Location";
            column.Footer = "";
            column.FieldName = "LOC";
            // Function supplies the SQL expression, and its alias LOC matches FieldName, so the
            // column shows ONEX.GETLOCATION applied to the row's LOCATION value instead of the raw
            // column.
            column.Function = "ONEX.GETLOCATION(LOCATION) AS LOC";
            ProjectGrid.Columns.Add(column);
            // Date Started
            column = new DGridColumn(DGridColumnType.TextBox, ProjectGrid);
            column.DataType = DGridDataType.DateTime;
            column.Header = "Started";
            column.ToolTip = "Date Started";
            column.Footer = "";
            column.FieldName = "STARTED";
            // All three date columns share the same global DateFormatString, so changing that
            // setting changes Started, Projected and Finished together.
            column.FormatString = Settings.Global.DateFormatString;
            ProjectGrid.Columns.Add(column);
            // Date Projected
            column = new DGridColumn(DGridColumnType.TextBox, ProjectGrid);
            column.DataType = DGridDataType.DateTime;
            column.Header = "Projected";
            column.ToolTip = "Date Expected to Finish";
            column.Footer = "";
            column.FieldName = "PROJECTED";
            column.FormatString = Settings.Global.DateFormatString;
            ProjectGrid.Columns.Add(column);
            // Date Ended
            column = new DGridColumn(DGridColumnType.TextBox, ProjectGrid);
            column.DataType = DGridDataType.DateTime;
            column.Header = "Finished";
            column.ToolTip = "Date Finished";
            column.Footer = "";
            column.FieldName = "ENDED";
            column.FormatString = Settings.Global.DateFormatString;
            ProjectGrid.Columns.Add(column);
            // Customer
            column = new DGridColumn(DGridColumnType.TextBox, ProjectGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Customer";
            column.Footer = "";
            column.FieldName = "CUSTOMER";
            // As with LOC, the alias CUSTOMER ties the result of ONEX.GETPEOPLE over the PEOPLE
            // column to this grid column.
            column.Function = "ONEX.GETPEOPLE(PEOPLE) AS CUSTOMER";
            ProjectGrid.Columns.Add(column);
            // Project ID
            column = new DGridColumn(DGridColumnType.TextBox, ProjectGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "ID";
            column.Footer = "";
            column.FieldName = "ID";
            // ID is the primary key and is hidden from view, yet every handler reads it from the
            // current row to know which project to act on.
            column.IsPrimaryKey = true;
            column.Hidden = true;
            // Combine
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProjectGrid.Columns.Add(column);
            //
            ProjectGrid.BrowseData = new SQLBrowse(ProjectGrid, ConnectionString.Database, @"ONEX.PROJECT");
            ProjectGrid.Start();
            //
            string Where = "LOCATION = " + Settings.Location.ToString();
            ProjectGrid.AddWhere("PRO", Where);
            ProjectGrid.Reset();
        }
        #endregion                                        //Developer Instantiated Event Handlers

        #region Developer Instantiated Methods
        private void PushFocus()
        {
            ProjectGrid.Focus();
        }
        #endregion                                        //Developer Instantiated Methods

        #region Control Event Handler

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            // IsValid guards the action; when it fails nothing runs, but focus still returns to
            // the grid.
            if (this.IsValid())
            {
                try
                {
                    // The dialog fills this IOParams: Done tells whether a project was saved, and
                    // ID carries its key.
                    IOParams _IOParams = new IOParams();
                    NewEditProject _NewEditProject = new NewEditProject() { Params = _IOParams, Owner = this };
                    _NewEditProject.ShowDialog();
                    //
                    if (_IOParams.Done)
                    {
                        LastID = _IOParams.ID;
                        // Only a saved project updates LastID and repositions the grid; a
                        // cancelled dialog leaves both untouched.
                        ProjectGrid.RepositionNew(_IOParams.ID.ToString());
                    }
                    //
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }

            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                // With no rows there is no current ID, so the click is silently ignored.
                if (ProjectGrid.HasRows())
                {
                    try
                    {
                        IOParams _IOParams = new IOParams();
                        // If the current row's ID can't be read, DataReadError is thrown and the
                        // catch below shows it instead of opening the dialog.
                        FieldValue Value = ProjectGrid.GetCurrentFieldValue("ID");
                        if (Value.Present)
                        {
                            // Unlike New_Click, IOParams arrives here with ID already set; that is
                            // the only difference in how the two buttons open NewEditProject.
                            _IOParams.ID = (int)Value.Value;
                            NewEditProject _NewEditProject = new NewEditProject() { Params = _IOParams, Owner = this };
                            _NewEditProject.ShowDialog();
                            //
                            if (_IOParams.Done)
                            {
                                // The grid is refreshed only when the dialog reports Done.
                                ProjectGrid.RepositionRefresh();
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        //
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }
            PushFocus();
        }


        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (ProjectGrid.HasRows())
                {
                    FieldValue Value = ProjectGrid.GetCurrentFieldValue("ID");
                    // NAME is shown in the confirmation. If either value is missing, the click
                    // does nothing and shows no message.
                    FieldValue Text = ProjectGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present && Text.Present)
                    {
                        if (AlertBox.MessageBoxEx((string)Text.Value + "\n\nThis Project might have been used in transactions.\nPlease delete it\nonly when it is no longer needed in any manner.\n\nDelete it anyway ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                        {
                            // Result stays NoError unless the catch stores what ShowError returns,
                            // and the grid is updated only on NoError, so a failed delete leaves
                            // the row in place.
                            ErrorReturnResult Result = ErrorReturnResult.NoError;
                            // Yes
                            int ID = (int)Value.Value;
                            SqlConnection Connection = null;
                            try
                            {
                                Connection = ConnectionString.GetConnection();
                                // ONEX.DELETEPROJECT receives the operator and session from
                                // Settings along with the project ID, all passed as parameters.
                                SqlCommand UpdateCommand = new SqlCommand(@"EXEC ONEX.DELETEPROJECT @OPERATOR, @SESSION, @ID; ", Connection);
                                UpdateCommand.CommandTimeout = 0; // Infinite
                                UpdateCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                                UpdateCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                                UpdateCommand.Parameters.AddWithValue("@ID", ID);
                                UpdateCommand.ExecuteNonQuery();
                                //
                            }
                            catch (Exception ex)
                            {
                                Result = ExceptionMessage.ShowError(ex, "Delete Project");
                            }
                            finally
                            {
                                // Runs whether or not the command failed; if GetConnection itself
                                // threw, Connection is still null here.
                                ConnectionString.CloseConnection(Connection);
                            }
                            if (Result == ErrorReturnResult.NoError)
                            {
                                ProjectGrid.RepositionDelete();
                            }
                        }
                    }
                }
            }
            PushFocus();
        }


        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            // Report mode only reads the properties, while editing mode opens the GetProperty
            // dialog on the same row.
            if (IsReport)
                Properties_Display();
            else
                Properties_Get();
        }

        private void Properties_Get()
        {
            if (this.IsValid())
            {
                if (ProjectGrid.HasRows())
                {
                    try
                    {
                        int ID = 0;
                        string Name = "";
                        //
                        FieldValue Value = ProjectGrid.GetCurrentFieldValue("ID");
                        if (Value.Present)
                        {
                            ID = (int)Value.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        //
                        Value = ProjectGrid.GetCurrentFieldValue("NAME");
                        if (Value.Present)
                        {
                            Name = (string)Value.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        //
                        PropertyParams _PropertyParams = new PropertyParams(Name, "P", ID, 0, 0);
                        Dorleno.PropertySystem.GetProperty _GetProperty = new Dorleno.PropertySystem.GetProperty();
                        _GetProperty.IOParams = _PropertyParams; _GetProperty.Owner = this;
                        _GetProperty.ShowDialog();
                        //
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Reads the same ID and NAME as Properties_Get. It then builds PropertyParams from "P" and
        /// ID, sets Name afterwards, and calls ReadProperties instead of opening a dialog.
        /// </summary>
        private void Properties_Display()
        {

            if (this.IsValid())
            {
                if (ProjectGrid.HasRows())
                {
                    try
                    {
                        int ID = 0;
                        string Name = "";
                        //
                        FieldValue Value = ProjectGrid.GetCurrentFieldValue("ID");
                        if (Value.Present)
                        {
                            ID = (int)Value.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        //
                        Value = ProjectGrid.GetCurrentFieldValue("NAME");
                        if (Value.Present)
                        {
                            Name = (string)Value.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        //
                        PropertyParams _PropertyParams = new PropertyParams("P", ID) { Name = Name };
                        _PropertyParams.ReadProperties();
                        //
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, "Error");
                    }
                }
            }
            PushFocus();
        }

        private void Accounts_Click(object sender, RoutedEventArgs e)
        {
            // Only administrators may open ProjectAccounts. Unlike the other actions it needs no
            // IsValid check and no current row, since it never reads the grid.
            if (Settings.Global.IsAdministrator)
            {
                try
                {
                    ProjectAccounts _ProjectAccounts = new ProjectAccounts() { Owner = this };
                    _ProjectAccounts.ShowDialog();
                    //
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Error");
                }
            }
            else
            {
                MessageBox.Show("Access denied !", this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            PushFocus();
        }
        private void Report_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (ProjectGrid.HasRows())
                {
                    try
                    {
                        // ProjectReport receives only the current project's ID, carried in
                        // ReportParams; a missing ID throws DataReadError before the report opens.
                        ReportParams _ReportParams = new ReportParams();
                        FieldValue Value = ProjectGrid.GetCurrentFieldValue("ID");
                        if (Value.Present)
                        {
                            _ReportParams.ID = (int)Value.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        //
                        ProjectReport _ProjectReport = new ProjectReport() { Params =  _ReportParams, Owner = this };
                        _ProjectReport.ShowDialog();
                        //

                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }
            PushFocus();
        }
        #endregion                                        // Control Event Handlers
    }
}

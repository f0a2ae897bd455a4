/*
 * Lists the projects of the current location in a grid and lets the user create, edit, delete,
 * inspect the properties of, and report on the selected one. IsReport is set by the caller before
 * loading. It switches the window between a maintenance mode with New, Edit and Delete buttons and
 * a report mode with a Report button. It also decides whether Properties opens an editing dialog
 * or only reads the properties. StartGrid builds the columns over the ONEX.PROJECT table and
 * filters them by Settings.Location. Each action handler reads the current row's hidden ID, and
 * NAME where needed, then opens a dialog or runs a stored procedure, repositions the grid and
 * returns focus to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class Projects : Window
    {
        /// <summary>
        /// Read in Window_Loaded and Properties_Click, so it has to be set before the window is
        /// shown. Changing it later does not re-toggle the buttons.
        /// </summary>
        public bool IsReport = false;
        /// <summary>
        /// ID of the most recently created project, taken from the New dialog's result. It stays 0
        /// until a project is created from this window.
        /// </summary>
        public int LastID = 0;

        /// <summary>
        /// Becomes true at the end of Window_Loaded, even when StartGrid threw.
        /// </summary>
        public bool Started = false;

        public Projects()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Report mode hides the three maintenance buttons and shows only Report;
                // maintenance mode does the reverse.
                NewButton.Visibility = IsReport == true ? Visibility.Collapsed : Visibility.Visible;
                EditButton.Visibility = IsReport == true ? Visibility.Collapsed : Visibility.Visible;
                DeleteButton.Visibility = IsReport == true ? Visibility.Collapsed : Visibility.Visible;
                ReportButton.Visibility = IsReport == true ? Visibility.Visible : Visibility.Collapsed;

                this.StartGrid();
            }
            catch (Exception ex)
            {
                // On a setup failure the window is invalidated before the error is shown. Every
                // action handler below checks IsValid before doing anything.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            Started = true;
            this.PushFocus();
        }

        public void StartGrid()
        {
            // NAME is the only column marked as the sort column.
            DGridColumn dc = new DGridColumn(DGridColumnType.TextBox, ProjectGrid);
            dc.DataType = DGridDataType.String;
            dc.Header = "Name";
            dc.Footer = "";
            dc.FieldName = "NAME";
            dc.IsSortColumn = true;
            dc.FillGrid = true;
            ProjectGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, ProjectGrid);
            dc.DataType = DGridDataType.String;
            dc.Header = "Location";
            dc.Footer = "";
            dc.FieldName = "LOC";
            // Function supplies a SQL select expression for a computed column. Its alias LOC
            // matches FieldName, which ties the result to this column. The Customer column below
            // follows the same pattern with ONEX.GETPEOPLE.
            dc.Function = "ONEX.GETLOCATION(LOCATION) AS LOC";
            ProjectGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, ProjectGrid);
            dc.DataType = DGridDataType.DateTime;
            dc.Header = "Started";
            dc.ToolTip = "Date Started";
            dc.Footer = "";
            dc.FieldName = "STARTED";
            dc.FormatString = Settings.Global.DateFormatString;
            ProjectGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, ProjectGrid);
            dc.DataType = DGridDataType.DateTime;
            dc.Header = "Projected";
            dc.ToolTip = "Date Expected to Finish";
            dc.Footer = "";
            dc.FieldName = "PROJECTED";
            dc.FormatString = Settings.Global.DateFormatString;
            ProjectGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, ProjectGrid);
            dc.DataType = DGridDataType.DateTime;
            dc.Header = "Finished";
            dc.ToolTip = "Date Finished";
            dc.Footer = "";
            dc.FieldName = "ENDED";
            dc.FormatString = Settings.Global.DateFormatString;
            ProjectGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, ProjectGrid);
            dc.DataType = DGridDataType.String;
            dc.Header = "Customer";
            dc.Footer = "";
            dc.FieldName = "CUSTOMER";
            dc.Function = "ONEX.GETPEOPLE(PEOPLE) AS CUSTOMER";
            ProjectGrid.Columns.Add(dc);

            dc = new DGridColumn(DGridColumnType.TextBox, ProjectGrid);
            dc.DataType = DGridDataType.Integer;
            dc.Header = "ID";
            dc.Footer = "";
            dc.FieldName = "ID";
            // This hidden ID is the primary key that every handler reads through
            // GetCurrentFieldValue("ID"), and it is what RepositionNew receives as text.
            dc.IsPrimaryKey = true;
            dc.Hidden = true;
            dc.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            ProjectGrid.Columns.Add(dc);


            // Rows come from the ONEX.PROJECT table on the main database connection string.
            ProjectGrid.BrowseData = new SQLBrowse(ProjectGrid, ConnectionString.Database, "ONEX.PROJECT", null, null);
            ProjectGrid.Start();

            // The location filter is added after Start under the key "PRO" and then applied by
            // Reset. With Settings.Location equal to 3, the clause text is "LOCATION = 3".
            string SWhere = "LOCATION = " + Settings.Location.ToString();
            ProjectGrid.AddWhere("PRO", SWhere);
            ProjectGrid.Reset();
        }

        private void PushFocus()
        {
            ProjectGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // The same IOParams object is handed to the dialog and read afterwards. The
                    // dialog reports success through Done and the created row's key through ID.
                    IOParams prms = new IOParams();
                    NewEditProject Porgwin = new NewEditProject();
                    Porgwin.Params = prms;
                    Porgwin.Owner = this;
                    Porgwin.ShowDialog();

                    if (prms.Done)
                    {
                        LastID = prms.ID;
                        // The grid repositions onto the new row using its ID as text, matching the
                        // primary key column.
                        ProjectGrid.RepositionNew(prms.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }

            this.PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (ProjectGrid.HasRows())
                {
                    try
                    {
                        IOParams prms = new IOParams();

                        // Unlike New_Click, prms.ID is filled from the current row before the same
                        // NewEditProject dialog opens.
                        FieldValue Fld = ProjectGrid.GetCurrentFieldValue("ID");
                        if (Fld.Present)
                        {
                            prms.ID = (int)Fld.Value;

                            NewEditProject Porgwin = new NewEditProject();
                            Porgwin.Params = prms;
                            Porgwin.Owner = this;
                            Porgwin.ShowDialog();

                            // Only a completed edit triggers RepositionRefresh; if Done is not
                            // set, the grid is left as it was.
                            if (prms.Done)
                            {
                                ProjectGrid.RepositionRefresh();
                            }
                        }
                        else
                        {
                            // A row without a readable ID becomes a DataReadError, which the catch
                            // below shows.
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }

            this.PushFocus();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (ProjectGrid.HasRows())
                {
                    FieldValue Fld_ID = ProjectGrid.GetCurrentFieldValue("ID");
                    FieldValue Fld_NAME = ProjectGrid.GetCurrentFieldValue("NAME");

                    // Both ID and NAME must be readable, otherwise the handler does nothing beyond
                    // restoring focus.
                    if (Fld_ID.Present && Fld_NAME.Present)
                    {
                        // The confirmation names the project and warns that it may already be
                        // referenced by transactions. Only Yes proceeds.
                        MessageBoxResult Mr = AlertBox.MessageBoxEx((string)Fld_NAME.Value + "\n\nThis Project might have been used in transactions.\nPlease delete it\nonly when it is no longer needed in any manner.\n\nDelete it anyway ?",
                            this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);

                        if (Mr == MessageBoxResult.Yes)
                        {
                            // ret stays NoError unless the delete throws, in which case it takes
                            // whatever ShowError returns.
                            ErrorReturnResult ret = ErrorReturnResult.NoError;

                            int ID = (int)Fld_ID.Value;

                            SqlConnection myConnection = null;
                            try
                            {
                                myConnection = ConnectionString.GetConnection();

                                // Deletion runs through the ONEX.DELETEPROJECT procedure, with the
                                // operator, session and project ID passed as parameters.
                                // CommandTimeout 0 lets the call wait without a time limit.
                                SqlCommand myCommand = new SqlCommand("EXEC ONEX.DELETEPROJECT @OPERATOR, @SESSION, @ID; ", myConnection);
                                myCommand.CommandTimeout = 0;
                                myCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                                myCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                                myCommand.Parameters.AddWithValue("@ID", ID);

                                myCommand.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ret = ExceptionMessage.ShowError(ex, "Delete Project");
                            }
                            finally
                            {
                                // The finally block closes the connection whether the delete
                                // succeeded or failed.
                                ConnectionString.CloseConnection(myConnection);
                            }

                            // The grid drops the row only when no error came back from the delete.
                            if (ret == ErrorReturnResult.NoError)
                            {
                                ProjectGrid.RepositionDelete();
                            }
                        }
                    }
                }
            }

            this.PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            // In maintenance mode, properties are handled through the GetProperty dialog; in
            // report mode they are only read.
            if (!IsReport)
            {
                this.Properties_Get();
            }
            else
            {
                this.Properties_Display();
            }
        }

        private void Properties_Get()
        {
            if (this.IsValid())
            {
                if (ProjectGrid.HasRows())
                {
                    try
                    {
                        int ProjectID = 0;
                        string Name = "";

                        FieldValue Fld = ProjectGrid.GetCurrentFieldValue("ID");
                        if (Fld.Present)
                        {
                            ProjectID = (int)Fld.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        Fld = ProjectGrid.GetCurrentFieldValue("NAME");
                        if (Fld.Present)
                        {
                            Name = (string)Fld.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        // The name, the "P" code and the project ID are passed, together with two
                        // zero arguments, to build the dialog's parameters.
                        PropertyParams PP = new PropertyParams(Name, "P", ProjectID, 0, 0);

                        PropertySystem.GetProperty Pgwin = new PropertySystem.GetProperty();
                        Pgwin.IOParams = PP;
                        Pgwin.Owner = this;
                        Pgwin.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }

            this.PushFocus();
        }

        private void Properties_Display()
        {
            if (this.IsValid())
            {
                if (ProjectGrid.HasRows())
                {
                    try
                    {
                        int ProjectID = 0;
                        string Name = "";

                        FieldValue Fld = ProjectGrid.GetCurrentFieldValue("ID");
                        if (Fld.Present)
                        {
                            ProjectID = (int)Fld.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        Fld = ProjectGrid.GetCurrentFieldValue("NAME");
                        if (Fld.Present)
                        {
                            Name = (string)Fld.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        // Report mode uses the two-argument constructor, sets Name afterwards,
                        // then calls ReadProperties; no dialog is opened here.
                        PropertyParams PPO = new PropertyParams("P", ProjectID);
                        PPO.Name = Name;
                        PPO.ReadProperties();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, "Error");
                    }
                }
            }

            this.PushFocus();
        }

        private void Accounts_Click(object sender, RoutedEventArgs e)
        {
            // Only administrators can open ProjectAccounts; anyone else gets an information
            // message and no window.
            if (Settings.Global.IsAdministrator)
            {
                try
                {
                    ProjectAccounts Pgwin = new ProjectAccounts();
                    Pgwin.Owner = this;
                    Pgwin.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Error");
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Access denied !", this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }

            this.PushFocus();
        }

        private void Report_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (ProjectGrid.HasRows())
                {
                    try
                    {
                        // The report receives only the current project's ID. A missing ID raises
                        // DataReadError, which the catch shows.
                        ReportParams prms = new ReportParams();

                        FieldValue Fld = ProjectGrid.GetCurrentFieldValue("ID");
                        if (Fld.Present)
                        {
                            prms.ID = (int)Fld.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        ProjectReport acr = new ProjectReport();
                        acr.Params = prms;
                        acr.Owner = this;
                        acr.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }

            // As in the other handlers, focus returns to the grid whatever the outcome.
            this.PushFocus();
        }
    }
}

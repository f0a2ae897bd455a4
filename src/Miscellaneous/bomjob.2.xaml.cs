/*
 * Lists jobs, bills of materials or projects in one browse grid and lets the user add, edit or
 * delete the selected record, or open related dialogs for it. The caller sets Type before the
 * window loads. Type picks the source table, which buttons stay visible and whether the hidden
 * address column exists. Window_Loaded builds the grid through StartGrid. Each button handler then
 * checks WinExtension.IsValid, reads fields of the current row and passes them to a modal dialog
 * through IOParams or PropertyParams. After a successful dialog or delete the grid is
 * repositioned, and focus always returns to it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class BOMJob : Window
    {
        /// <summary>
        /// Selects the record kind and must be set before the window loads. Window_Loaded and
        /// StartGrid read it once to shape the buttons, the columns and the source table, and the
        /// handlers pass it on to dialogs and to the delete procedure.
        /// </summary>
        public string Type = "J";
        /// <summary>
        /// Holds the ID returned by the last New dialog that reported Done, so a caller can read
        /// which record was just created.
        /// </summary>
        public int LastID;
        public BOMJob()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Button rules by Type: the address button shows only for jobs, the property button is
            // hidden only for BOMs, and the items button shows only for jobs and BOMs. For
            // example, Type "P" keeps the property button and hides the other two.
            if (Type != "J")
            {
                AddressButton.Visibility = Visibility.Hidden;
            }
            if (Type == "B")
            {
                PropertyButton.Visibility = Visibility.Hidden;
            }
            if (Type != "J" && Type != "B")
            {
                ItemsButton.Visibility = Visibility.Hidden;
            }
            // If building the grid throws, the window is marked with WinExtension.Invalidate and
            // the error is shown; every click handler except Close checks WinExtension.IsValid
            // before acting.
            try
            {
                StartGrid();
            }
            catch (Exception err)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(err, Title);
            }

            PushFocus();
        }

        /// <summary>
        /// Defines the columns in display order, then binds the grid to the table chosen by Type.
        /// All columns are added before BrowseData is set and Start is called.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn c;
            c = new DGridColumn(DGridColumnType.TextBox, BJGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Name";
            c.Footer = "";
            c.FieldName = "NAME";
            c.IsSortColumn = true;
            c.FillGrid = true;
            BJGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, BJGrid);
            c.DataType = DGridDataType.String;
            c.Header = "Location";
            c.Footer = "";
            c.FieldName = "LOC";
            // Location is not a stored field: the browse selects the ONEX.GETLOCATION expression
            // aliased as LOC, so FieldName must match that alias.
            c.Function = "ONEX.GETLOCATION(LOCATION) AS LOC";
            BJGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, BJGrid);
            // The three date columns share the global date format string.
            c.DataType = DGridDataType.DateTime;
            c.Header = "Started";
            c.ToolTip = "Date Started";
            c.Footer = "";
            c.FieldName = "STARTED";
            c.FormatString = Settings.Global.DateFormatString;
            BJGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, BJGrid);
            c.DataType = DGridDataType.DateTime;
            c.Header = "Projected";
            c.ToolTip = "Date Expected to Finish";
            c.Footer = "";
            c.FieldName = "PROJECTED";
            c.FormatString = Settings.Global.DateFormatString;
            BJGrid.Columns.Add(c);

            c = new DGridColumn(DGridColumnType.TextBox, BJGrid);
            c.DataType = DGridDataType.DateTime;
            c.Header = "Finished";
            c.ToolTip = "Date Finished";
            c.Footer = "";
            c.FieldName = "ENDED";
            c.FormatString = Settings.Global.DateFormatString;
            BJGrid.Columns.Add(c);

            // The hidden SHORTADDRESS column is added only for jobs. Address_Click reads it, and
            // the address button is visible only when Type is "J".
            if (Type == "J")
            {
                c = new DGridColumn(DGridColumnType.TextBox, BJGrid);
                c.DataType = DGridDataType.Integer;
                c.Header = "AD";
                c.Footer = "";
                c.FieldName = "SHORTADDRESS";
                c.Hidden = true;
                c.HorizontalContentAlignment = HorizontalAlignment.Center;
                BJGrid.Columns.Add(c);
            }
            // The hidden ID column is the primary key. The handlers read it to identify the
            // selected row, and RepositionNew is given a new record's ID to move to.
            c = new DGridColumn(DGridColumnType.TextBox, BJGrid);
            c.DataType = DGridDataType.Integer;
            c.Header = "ID";
            c.Footer = "";
            c.FieldName = "ID";
            c.IsPrimaryKey = true;
            c.Hidden = true;
            c.HorizontalContentAlignment = HorizontalAlignment.Center;
            BJGrid.Columns.Add(c);
            // Table name example: Type "J" gives ONEX.JOB, "P" gives ONEX.PROJECT, and "B" or any
            // other value gives ONEX.BOM.
            BJGrid.BrowseData = new SQLBrowse(BJGrid, ConnectionString.Database, "ONEX." + (Type == "J" ? "JOB" : Type == "P" ? "PROJECT" : "BOM"), null, null);
            BJGrid.Start();
        }
        private void PushFocus()
        {
            BJGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens the new-record dialog. Only when the dialog sets Done does the window keep the
        /// returned ID and move the grid to that record.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                try
                {
                    var p = new IOParams();
                    p.Type = Type;
                    // The dialog title is the window title without its last character, except for
                    // BOMs, which keep the full title. For example, a title of "Jobs" becomes
                    // "Job". The slice requires a non-empty Title.
                    p.Title = Type == "B" ? Title : Title[..(Title.Length - 1)];
                    var form = new NewEditBJP() { Params = p, Owner = this };
                    form.ShowDialog();
                    if (p.Done)
                    {
                        LastID = p.ID;
                        BJGrid.RepositionNew("" + p.ID);
                    }
                }
                catch (Exception err)
                {
                    ExceptionMessage.ShowError(err, Title);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Edits the selected row. The ID from the hidden column goes to the same dialog New uses,
        /// and the grid is refreshed in place only if the dialog reports Done.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (BJGrid.HasRows())
                {
                    try
                    {
                        var p = new IOParams();
                        p.Type = Type;
                        p.Title = Title[..(Title.Length - 1)];
                        FieldValue v = BJGrid.GetCurrentFieldValue("ID");
                        if (v.Present)
                        {
                            p.ID = (int)v.Value;
                            var form = new NewEditBJP() { Params = p, Owner = this };
                            form.ShowDialog();
                            if (p.Done)
                            {
                                BJGrid.RepositionRefresh();
                            }
                        }
                        else
                        {
                            // A row whose ID cannot be read is reported as a data read error
                            // through the same catch that handles dialog failures.
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    catch (Exception err)
                    {
                        ExceptionMessage.ShowError(err, Title);
                    }
                }
            }
            PushFocus();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (BJGrid.HasRows())
                {
                    var t = Title[..(Title.Length - 1)];
                    FieldValue v;
                    FieldValue n = BJGrid.GetCurrentFieldValue("NAME");
                    v = BJGrid.GetCurrentFieldValue("ID");
                    // NAME and ID must both be readable and the user must answer Yes. Otherwise
                    // nothing is deleted and no message is shown.
                    if (v.Present && n.Present && AlertBox.MessageBoxEx((string)n.Value + "\n\nThis " + t + " might have been used in transactions.\nPlease delete it\nonly when it is no longer needed in any manner.\n\nDelete it anyway ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        ErrorReturnResult result = ErrorReturnResult.NoError;
                        int id = (int)v.Value;
                        SqlConnection Connection = null;
                        try
                        {
                            Connection = ConnectionString.GetConnection();
                            // The delete runs the ONEX.DELETEBJP procedure with the operator,
                            // session, type and ID. A CommandTimeout of 0 lets it run without a
                            // time limit.
                            var sqlCommand = new SqlCommand("EXEC ONEX.DELETEBJP @OPERATOR, @SESSION, @TYPE, @ID; ", Connection)
                            {
                                CommandTimeout = 0
                            };
                            sqlCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            sqlCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                            sqlCommand.Parameters.AddWithValue("@TYPE", Type);
                            sqlCommand.Parameters.AddWithValue("@ID", id);
                            sqlCommand.ExecuteNonQuery();
                        }
                        catch (Exception err)
                        {
                            // On failure the error is shown and its return value replaces NoError,
                            // which keeps the row in the grid.
                            result = ExceptionMessage.ShowError(err, "Delete " + t);
                        }
                        finally
                        {
                            // Runs in finally, so the connection is released whether the delete
                            // succeeded or threw.
                            ConnectionString.CloseConnection(Connection);
                        }
                        if (result == ErrorReturnResult.NoError)
                        {
                            BJGrid.RepositionDelete();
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

        /// <summary>
        /// Opens the short address dialog for the selected job, passing the hidden SHORTADDRESS
        /// value as the ID rather than the job's own ID.
        /// </summary>
        private void Address_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (BJGrid.HasRows())
                {
                    try
                    {
                        var p = new IOParams();
                        FieldValue v = BJGrid.GetCurrentFieldValue("SHORTADDRESS");
                        if (v.Present)
                        {
                            p.ID = (int)v.Value;
                            var form = new ShortAddress() { Params = p, Owner = this };
                            form.ShowDialog();
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    catch (Exception err)
                    {
                        ExceptionMessage.ShowError(err, Title);
                    }
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Opens the property dialog for the selected record. ID and NAME must both be readable,
        /// and PropertyParams receives the name, Type and ID, with its last two arguments set to
        /// zero.
        /// </summary>
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (BJGrid.HasRows())
                {
                    try
                    {
                        int id = 0;
                        string n = "";
                        FieldValue v = BJGrid.GetCurrentFieldValue("ID");
                        if (v.Present)
                        {
                            id = (int)v.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        v = BJGrid.GetCurrentFieldValue("NAME");
                        if (v.Present)
                        {
                            n = (string)v.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        var p = new PropertyParams(n, Type, id, 0, 0);
                        var form = new PropertySystem.GetProperty() { IOParams = p, Owner = this };
                        form.ShowDialog();
                    }
                    catch (Exception err)
                    {
                        ExceptionMessage.ShowError(err, Title);
                    }
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Opens the detail window for the selected job or BOM, passing its type, the trimmed
        /// title, its ID and its name. A missing ID or NAME raises a data read error before the
        /// window opens.
        /// </summary>
        private void Items_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (BJGrid.HasRows())
                {
                    try
                    {
                        var p = new IOParams();
                        p.Type = Type;
                        p.Title = Title[..(Title.Length - 1)];
                        FieldValue v = BJGrid.GetCurrentFieldValue("ID");
                        if (v.Present)
                        {
                            p.ID = (int)v.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        v = BJGrid.GetCurrentFieldValue("NAME");
                        if (v.Present)
                        {
                            p.Name = (string)v.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        var form = new BJDetail() { Params = p, Owner = this };
                        form.ShowDialog();
                    }
                    catch (Exception err)
                    {
                        ExceptionMessage.ShowError(err, Title);
                    }
                }
            }
            PushFocus();
        }
    }
}

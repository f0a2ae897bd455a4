/*
 * Lists the entries of one kind (jobs, projects or bills of materials, chosen by the Type field)
 * in a grid that browses a table named after that type, and acts on the selected row.
 * Window_Loaded hides the buttons that do not apply to the type, builds the grid columns and
 * focuses the grid. Each button handler reads the ID, and where needed the NAME or SHORTADDRESS,
 * of the current row. It then opens a child dialog owned by this window or runs a stored
 * procedure, repositions the grid and returns focus to it. Type must be set before the window
 * loads, because both the columns and the table name are chosen from it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for BOMJob.xaml
    /// </summary>
    public partial class BOMJob : Window
    {
        /// <summary>
        /// Holds the ID of the last entry created through New. Only New_Click writes it, and only
        /// when the dialog reports Done, so it stays 0 until then.
        /// </summary>
        public int LastID;
        /// <summary>
        /// Selects the kind of entry: "J" picks ONEX.JOB, "P" picks ONEX.PROJECT, and any other
        /// value, such as "B", picks ONEX.BOM. The caller assigns it before the window is shown,
        /// because StartGrid builds the columns and table name from it only once.
        /// </summary>
        public string Type = "J";

        public BOMJob()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Buttons shown by type: a job shows all three, a project hides Address and Items, and
            // a bill of materials hides Address and Properties. Address is limited to jobs because
            // only jobs get the SHORTADDRESS column in StartGrid.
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

            // If building the grid throws, Invalidate is called and the error is shown. Every
            // action handler below tests IsValid before touching the grid.
            try
            {
                StartGrid();
            }
            catch (Exception exception)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(exception, Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column;

            // Columns are added in display order. NAME is the sort column and takes the spare
            // width.
            Column = new DGridColumn(DGridColumnType.TextBox, BJGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            BJGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Location";
            Column.Footer = "";
            // LOC is not read from the table directly; it is the alias given to the SQL expression
            // in Function.
            Column.FieldName = "LOC";
            Column.Function = "ONEX.GETLOCATION(LOCATION) AS LOC";
            BJGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Started";
            Column.ToolTip = "Date Started";
            Column.Footer = "";
            Column.FieldName = "STARTED";
            Column.FormatString = Settings.Global.DateFormatString;
            BJGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Projected";
            Column.ToolTip = "Date Expected to Finish";
            Column.Footer = "";
            Column.FieldName = "PROJECTED";
            Column.FormatString = Settings.Global.DateFormatString;
            BJGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, BJGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Finished";
            Column.ToolTip = "Date Finished";
            Column.Footer = "";
            Column.FieldName = "ENDED";
            Column.FormatString = Settings.Global.DateFormatString;
            BJGrid.Columns.Add(Column);

            // Only jobs carry a short address. The hidden SHORTADDRESS column exists so that
            // Address_Click can read it from the current row.
            if (Type == "J")
            {
                Column = new DGridColumn(DGridColumnType.TextBox, BJGrid);
                Column.DataType = DGridDataType.Integer;
                Column.Header = "AD";
                Column.Footer = "";
                Column.FieldName = "SHORTADDRESS";
                Column.Hidden = true;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                BJGrid.Columns.Add(Column);
            }

            Column = new DGridColumn(DGridColumnType.TextBox, BJGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // ID is the hidden primary key that Edit, Delete, Properties and Items read back from
            // the current row.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            BJGrid.Columns.Add(Column);

            // The table name is built from Type; for example, Type "P" gives ONEX.PROJECT. Start
            // is called only after every column and the browse source are set.
            BJGrid.BrowseData = new SQLBrowse(BJGrid, ConnectionString.Database,
                "ONEX." + (Type == "J" ? "JOB" : (Type == "P" ? "PROJECT" : "BOM")), null, null);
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

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // Dropping the last character of the title names a single entry; a title of
                    // "Jobs" would give "Job". For bills of materials the title is passed whole.
                    // If the title is empty, Substring throws, and the catch below reports it.
                    IOParams Params = new() { Type = Type, Title = Type == "B" ? Title : Title.Substring(0, Title.Length - 1) };
                    new NewEditBJP() { Params = Params, Owner = this }.ShowDialog();
                    // Params is shared with the dialog, so its Done and ID are read back after
                    // ShowDialog returns. When Done is true, the new ID is kept in LastID and
                    // passed as text to RepositionNew.
                    if (Params.Done)
                    {
                        LastID = Params.ID;
                        BJGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception exception)
                {
                    ExceptionMessage.ShowError(exception, Title);
                }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            // Edit, Delete, Address, Properties and Items all need a valid window and at least one
            // row; otherwise they only return focus to the grid.
            if (this.IsValid() && BJGrid.HasRows())
            {
                try
                {
                    IOParams Params = new() { Type = Type, Title = Title.Substring(0, Title.Length - 1) };
                    FieldValue FieldValue = BJGrid.GetCurrentFieldValue("ID");
                    // A row without an ID is raised as a read error, which the same catch reports
                    // along with any other failure.
                    if (FieldValue.Present)
                    {
                        // The value is unboxed as int; a value of any other type throws
                        // InvalidCastException, which the catch reports.
                        Params.ID = (int)FieldValue.Value;
                        new NewEditBJP() { Params = Params, Owner = this }.ShowDialog();
                        if (Params.Done)
                        {
                            BJGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception exception)
                {
                    ExceptionMessage.ShowError(exception, Title);
                }
            }
            PushFocus();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && BJGrid.HasRows())
            {
                // The singular type name is used both in the confirmation text and in the caption
                // of any delete error.
                string TypeName = Title.Substring(0, Title.Length - 1);
                FieldValue ID = BJGrid.GetCurrentFieldValue("ID");
                FieldValue NAME = BJGrid.GetCurrentFieldValue("NAME");

                // Deletion goes ahead only when both ID and NAME are present and the user answers
                // Yes; otherwise nothing is changed.
                if (ID.Present && NAME.Present &&
                    AlertBox.MessageBoxEx((string)NAME.Value + "\n\nThis " + TypeName + " might have been used in transactions." +
                    "\nPlease delete it\nonly when it is no longer needed in any manner.\n\nDelete it anyway ?", Title,
                    MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                {
                    ErrorReturnResult Result = ErrorReturnResult.NoError;
                    int IDValue = (int)ID.Value;

                    SqlConnection Connection = null;
                    try
                    {
                        Connection = ConnectionString.GetConnection();
                        // The delete runs through ONEX.DELETEBJP with the operator, session, type
                        // and ID passed as parameters. A CommandTimeout of 0 lets it run with no
                        // time limit.
                        SqlCommand Command = new("EXEC ONEX.DELETEBJP @OPERATOR, @SESSION, @TYPE, @ID; ", Connection)
                        {
                            CommandTimeout = 0
                        };
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@TYPE", Type);
                        Command.Parameters.AddWithValue("@ID", IDValue);
                        Command.ExecuteNonQuery();
                    }
                    catch (Exception exception)
                    {
                        // Result stays NoError unless this catch replaces it with what ShowError
                        // returns. The row is removed from the grid below only when Result is
                        // NoError.
                        Result = ExceptionMessage.ShowError(exception, "Delete " + TypeName);
                    }
                    finally
                    {
                        // The connection is passed here whether or not the command succeeded,
                        // including when GetConnection threw and Connection is still null.
                        ConnectionString.CloseConnection(Connection);
                    }

                    if (Result == ErrorReturnResult.NoError)
                    {
                        BJGrid.RepositionDelete();
                    }
                }
            }
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Address_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && BJGrid.HasRows())
            {
                try
                {
                    // Only ID is assigned here. It is the short-address value, not the entry's own
                    // ID.
                    IOParams Params = new();
                    // SHORTADDRESS exists only in the job grid, which matches the button being
                    // visible only for jobs.
                    FieldValue FieldValue = BJGrid.GetCurrentFieldValue("SHORTADDRESS");
                    if (FieldValue.Present)
                    {
                        Params.ID = (int)FieldValue.Value;
                        new ShortAddress() { Params = Params, Owner = this }.ShowDialog();
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception exception)
                {
                    ExceptionMessage.ShowError(exception, Title);
                }
            }
            PushFocus();
        }

        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && BJGrid.HasRows())
            {
                try
                {
                    // Both ID and NAME must be present. If either is missing, a read error is
                    // raised and no property dialog opens.
                    int ID = 0;
                    string NAME = "";

                    FieldValue FieldValue = BJGrid.GetCurrentFieldValue("ID");
                    if (FieldValue.Present)
                    {
                        ID = (int)FieldValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FieldValue = BJGrid.GetCurrentFieldValue("NAME");
                    if (FieldValue.Present)
                    {
                        NAME = (string)FieldValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // The property dialog receives the entry's name, its type and its ID.
                    PropertyParams Params = new(NAME, Type, ID, 0, 0);
                    new Dorleno.PropertySystem.GetProperty() { IOParams = Params, Owner = this }.ShowDialog();
                }
                catch (Exception exception)
                {
                    ExceptionMessage.ShowError(exception, Title);
                }
            }
            PushFocus();
        }

        private void Items_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && BJGrid.HasRows())
            {
                try
                {
                    // The items dialog gets the type, the singular title, and the ID and name of
                    // the current row, filled in below.
                    IOParams Params = new() { Type = Type, Title = Title.Substring(0, Title.Length - 1) };

                    FieldValue FieldValue = BJGrid.GetCurrentFieldValue("ID");
                    if (FieldValue.Present)
                    {
                        Params.ID = (int)FieldValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FieldValue = BJGrid.GetCurrentFieldValue("NAME");
                    if (FieldValue.Present)
                    {
                        Params.Name = (string)FieldValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    new BJDetail() { Params = Params, Owner = this }.ShowDialog();
                }
                catch (Exception exception)
                {
                    ExceptionMessage.ShowError(exception, Title);
                }
            }
            PushFocus();
        }
    }
}

/*
 * Lets a user browse, filter and maintain one location's work orders in a data grid, or, in report
 * mode, pick an order and open its report. The caller sets the public fields (IsReport,
 * AutoSelect, Location) before the window loads. Window_Loaded then hides or shows buttons, builds
 * the grid columns through StartGrid, sets Started and applies the first filter. SetFilter turns
 * the search box, the three-state Finished box and the chosen customer into one SQL condition for
 * the grid. Every action handler reads the current row's hidden ID, PEOPLE or SHORTADDRESS values
 * and passes them to a dialog or a stored procedure.
 */
using Microsoft.Data.SqlClient;
using Dorleno.PropertySystem;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class WorkOrders : Window
    {
        /// <summary>
        /// When true, TrySelect closes the window as soon as the order just created in New_Click is
        /// the current row, so the caller can read LastID.
        /// </summary>
        public bool AutoSelect;
        /// <summary>
        /// Holds the ID returned by the last successful New dialog; TrySelect compares the current
        /// row's ID against it.
        /// </summary>
        public int LastID;
        /// <summary>
        /// Report mode: Window_Loaded hides New, Edit and Delete and shows Report, and the Address
        /// and Properties buttons switch to their read-only variants.
        /// </summary>
        public bool IsReport;
        /// <summary>
        /// Stays false until Window_Loaded has built the grid, so the filter and change handlers do
        /// nothing while controls are still being set up.
        /// </summary>
        public bool Started;
        /// <summary>
        /// Seeded from Settings.Location but public, so a caller can assign a different location
        /// before the window loads; SetFilter always restricts rows to it.
        /// </summary>
        public int Location = Settings.Location;

        public WorkOrders()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the button visibility depends on IsReport here; the Address and Properties
                // handlers check the flag again each time they run.
                NewButton.Visibility = IsReport ? Visibility.Collapsed : Visibility.Visible;
                EditButton.Visibility = IsReport ? Visibility.Collapsed : Visibility.Visible;
                DeleteButton.Visibility = IsReport ? Visibility.Collapsed : Visibility.Visible;
                ReportButton.Visibility = IsReport ? Visibility.Visible : Visibility.Collapsed;

                StartGrid();

                // Started is set only after the grid exists, so SetFilter below is the first call
                // that actually applies a where clause.
                Started = true;
                SetFilter();
            }
            catch (Exception exception)
            {
                // If building the grid fails, the window is invalidated, so the IsValid checks in
                // the action handlers stop them from acting on it.
                this.Invalidate();
                ExceptionMessage.ShowError(exception, Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            // Each column maps a WORKORDER field or computed expression to the grid; FieldName is
            // the name that GetCurrentFieldValue later uses to read the current row.
            var Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.Footer = "";
            Column.FieldName = "NUMBER";
            // NUMBER is marked as the sort column for the grid's browse.
            Column.IsSortColumn = true;
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Customer";
            Column.Footer = "";
            Column.FieldName = "CUSTOMER";
            // Function supplies an SQL expression whose alias matches FieldName, so the customer
            // name is looked up on the server from the PEOPLE key.
            Column.Function = "ONEX.GETPEOPLE(PEOPLE) AS CUSTOMER";
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.String;
            // The header text comes from Settings.ClientID, while the field stays CLIENTID, the
            // same field the Client ID search option filters on.
            Column.Header = Settings.ClientID;
            Column.Footer = "";
            Column.FieldName = "CLIENTID";
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Mobile";
            Column.Footer = "";
            Column.FieldName = "MOBILE";
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Location";
            Column.Footer = "";
            Column.FieldName = "LOC";
            Column.Function = "ONEX.GETLOCATION(LOCATION) AS LOC";
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, WOGrid);
            Column.Header = "I";
            Column.ToolTip = "Invoiced";
            Column.Footer = "";
            Column.FieldName = "INVOICED";
            Column.Function = "ONEX.ISWOINVOICED(ID) AS INVOICED";
            // The server function yields a text flag; only exactly "Y" shows as checked, and any
            // other value, including an empty one, shows unchecked.
            Column.GetBool = delegate(string b) { return b == "Y" ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Started";
            Column.ToolTip = "Date Started";
            Column.Footer = "";
            Column.FieldName = "STARTED";
            Column.FormatString = Settings.Global.DateFormatString;
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Projected";
            Column.ToolTip = "Date Expected to Finish";
            Column.Footer = "";
            Column.FieldName = "PROJECTED";
            Column.FormatString = Settings.Global.DateFormatString;
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Finished";
            Column.ToolTip = "Date Finished";
            Column.Footer = "";
            Column.FieldName = "ENDED";
            Column.FormatString = Settings.Global.DateFormatString;
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "AD";
            Column.Footer = "";
            Column.FieldName = "SHORTADDRESS";
            // SHORTADDRESS, PEOPLE and ID are hidden but still loaded, because the Address,
            // Properties, Edit, Delete and Report handlers read them from the current row.
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "P";
            Column.Footer = "";
            Column.FieldName = "PEOPLE";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // ID is the primary key that RepositionNew uses to find a newly created order by its
            // ID text.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            WOGrid.Columns.Add(Column);

            // The browse reads from ONEX.WORKORDER; the where clause is added later by SetFilter.
            WOGrid.BrowseData = new SQLBrowse(WOGrid, ConnectionString.Database, "ONEX.WORKORDER", null, null);
            WOGrid.Start();
        }

        /// <summary>
        /// Returns keyboard focus to the grid after every action, so arrow keys and Enter keep
        /// working on the list.
        /// </summary>
        private void PushFocus()
        {
            WOGrid.Focus();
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
                    // The dialog reports its outcome through io: Done shows that an order was
                    // saved, and ID holds the new order's key.
                    IOParams io = new IOParams();
                    new NewEditWorkOrder() { Params = io, Owner = this }.ShowDialog();

                    if (io.Done)
                    {
                        LastID = io.ID;
                        // Moves the grid onto the new row before TrySelect, because TrySelect
                        // checks the current row against LastID.
                        WOGrid.RepositionNew(io.ID.ToString());
                        TrySelect();
                    }
                }
                catch (Exception exception)
                {
                    ExceptionMessage.ShowError(exception, Title);
                }
            }
            PushFocus();
        }

        public void TrySelect()
        {
            // Does nothing unless AutoSelect is set and the grid has rows. If the new order falls
            // outside the active filter, the current row's ID will differ from LastID and the
            // window stays open.
            if (AutoSelect && this.IsValid() && WOGrid.HasRows())
            {
                try
                {
                    FieldValue fv = WOGrid.GetCurrentFieldValue("ID");

                    // Example: New returns ID 42 and RepositionNew lands on row 42; the IDs match,
                    // so the window closes with LastID = 42.
                    if (fv.Present && (int)fv.Value == LastID)
                    {
                        this.Close();
                    }
                }
                catch (Exception exception)
                {
                    ExceptionMessage.ShowError(exception, this.Title);
                }
            }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && WOGrid.HasRows())
            {
                try
                {
                    IOParams io = new IOParams();
                    // Present is false when the current row gives no ID; that case is turned into
                    // a data-read error below, which the catch then shows.
                    FieldValue fv = WOGrid.GetCurrentFieldValue("ID");

                    if (fv.Present)
                    {
                        io.ID = (int)fv.Value;
                        new NewEditWorkOrder() { Params = io, Owner = this }.ShowDialog();

                        if (io.Done)
                        {
                            // Refreshes and keeps the position only when the dialog reports a
                            // save; a cancelled edit leaves the grid as it is.
                            WOGrid.RepositionRefresh();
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
            if (this.IsValid() && WOGrid.HasRows())
            {
                FieldValue fv = WOGrid.GetCurrentFieldValue("ID");
                FieldValue fv1 = WOGrid.GetCurrentFieldValue("NAME");

                // The delete runs only if both ID and NAME could be read and the user answers Yes
                // to a prompt that shows the order's name.
                if (fv.Present && fv1.Present && AlertBox.MessageBoxEx((string)fv1.Value + "\n\nThis work order might have been used in transactions.\nPlease delete it\nonly when it is no longer needed in any manner.\n\nDelete it anyway ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                {
                    ErrorReturnResult rslt = ErrorReturnResult.NoError;
                    int id = (int)fv.Value;
                    SqlConnection cnn = null;

                    try
                    {
                        cnn = ConnectionString.GetConnection();
                        // The delete goes through the ONEX.DELETEWORKORDER procedure with the
                        // operator and session. CommandTimeout 0 makes the command wait with no
                        // time limit.
                        SqlCommand cmd = new SqlCommand("EXEC ONEX.DELETEWORKORDER @OPERATOR, @SESSION, @ID; ", cnn) { CommandTimeout = 0 };
                        cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        cmd.Parameters.AddWithValue("@ID", id);
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception exception)
                    {
                        // ShowError's return value records the failure, which stops the grid
                        // repositioning below.
                        rslt = ExceptionMessage.ShowError(exception, "Delete Work Order");
                    }
                    finally
                    {
                        // Runs whether the delete succeeded or threw.
                        ConnectionString.CloseConnection(cnn);
                    }

                    if (rslt == ErrorReturnResult.NoError)
                    {
                        // Repositions the grid after a delete only when no error was reported.
                        WOGrid.RepositionDelete();
                    }
                }
            }
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ID_Changed(object sender, TextChangedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
            }
        }

        private void Filter_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                // Switching between Client ID and Mobile clears the search text. This method does
                // not call SetFilter itself.
                ClientID.Text = "";
                PushFocus();
            }
        }

        public void SetFilter()
        {
            if (Started)
            {
                // The location condition is always present; the other conditions are appended with
                // AND only when their input is set.
                string Criteria = "LOCATION = " + Location.ToString();
                string SearchText = ClientID.Text.Trim();

                if (!string.IsNullOrEmpty(SearchText))
                {
                    string SearchColumn = SearchOption.SelectedIndex == 0 ? "CLIENTID" : "MOBILE";
                    // Single quotes in the typed text are doubled so it stays inside the SQL
                    // string literal. Example: Location 3, Mobile chosen, text O'Neil gives
                    // LOCATION = 3 AND MOBILE LIKE '%O''Neil%'.
                    Criteria += " AND " + SearchColumn + " LIKE '%" + SearchText.Replace("'", "''") + "%'";
                }

                // The Finished box has three states: null (indeterminate, the starting state) adds
                // no condition, unchecked keeps only open orders (ENDED IS NULL), and checked
                // keeps only finished ones.
                if (Open.IsChecked != null)
                {
                    Criteria += Open.IsChecked == false ? " AND ENDED IS NULL" : " AND ENDED IS NOT NULL";
                }

                // An ID of zero or below means no customer is chosen, so no PEOPLE condition is
                // added.
                if (Customer.ID > 0)
                {
                    Criteria += " AND PEOPLE = " + Customer.ID.ToString();
                }

                // The whole condition is handed to the grid under the key WO, and Reset is called
                // right after it.
                WOGrid.AddWhere("WO", Criteria);
                WOGrid.Reset();
            }
        }

        private void Address_Click(object sender, RoutedEventArgs e)
        {
            if (!IsReport)
            {
                Address_Get();
            }
            else
            {
                Address_Display();
            }
        }

        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            if (!IsReport)
            {
                Properties_Get();
            }
            else
            {
                Properties_Display();
            }
        }

        public void Address_Get()
        {
            if (this.IsValid() && WOGrid.HasRows())
            {
                try
                {
                    FieldValue fv;
                    int pid = 0;
                    // The address comes from the linked customer if there is one; otherwise it
                    // comes from the order's own short address record.
                    fv = WOGrid.GetCurrentFieldValue("PEOPLE");

                    if (fv.Present)
                    {
                        pid = (int)fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // A PEOPLE value above zero means a customer is linked; zero or below falls
                    // through to the order's short address.
                    if (pid > 0)
                    {
                        QuickInfo.PeopleAddress(pid, this);
                    }
                    else
                    {
                        IOParams io = new IOParams();
                        fv = WOGrid.GetCurrentFieldValue("SHORTADDRESS");

                        if (fv.Present)
                        {
                            io.ID = (int)fv.Value;
                            // Unlike Address_Display, IsReadOnly is left unset here, so the short
                            // address dialog opens in its normal mode.
                            new ShortAddress() { Params = io, Owner = this }.ShowDialog();
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                }
                catch (Exception exception)
                {
                    ExceptionMessage.ShowError(exception, this.Title);
                }
            }
            PushFocus();
        }

        public void Properties_Get()
        {
            if (this.IsValid() && WOGrid.HasRows())
            {
                try
                {
                    int id = 0;
                    string name = "";
                    FieldValue fv;
                    fv = WOGrid.GetCurrentFieldValue("ID");

                    if (fv.Present)
                    {
                        id = (int)fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    fv = WOGrid.GetCurrentFieldValue("NAME");

                    if (fv.Present)
                    {
                        name = (string)fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Passes the order name, the literal "W", the order ID and two zeros to the
                    // GetProperty dialog, which edits the order's extra properties.
                    PropertyParams io = new PropertyParams(name, "W", id, 0, 0);
                    new GetProperty() { IOParams = io, Owner = this }.ShowDialog();
                }
                catch (Exception exception)
                {
                    ExceptionMessage.ShowError(exception, this.Title);
                }
            }
            PushFocus();
        }

        private void Properties_Display()
        {
            if (this.IsValid() && WOGrid.HasRows())
            {
                try
                {
                    int id = 0;
                    string name = "";
                    FieldValue fv;
                    fv = WOGrid.GetCurrentFieldValue("ID");

                    if (fv.Present)
                    {
                        id = (int)fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    fv = WOGrid.GetCurrentFieldValue("NAME");

                    if (fv.Present)
                    {
                        name = (string)fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Report mode builds the parameters from "W" and the ID with the name set, and
                    // calls ReadProperties instead of opening the GetProperty dialog.
                    new PropertyParams("W", id) { Name = name }.ReadProperties();
                }
                catch (Exception exception)
                {
                    // Unlike the other handlers, errors here are shown under a fixed "Error"
                    // caption rather than the window title.
                    ExceptionMessage.ShowError(exception, "Error");
                }
            }
            PushFocus();
        }

        private void Address_Display()
        {
            if (this.IsValid() && WOGrid.HasRows())
            {
                try
                {
                    FieldValue fv;
                    int pid = 0;
                    fv = WOGrid.GetCurrentFieldValue("PEOPLE");

                    if (fv.Present)
                    {
                        pid = (int)fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Same choice as Address_Get: a linked customer's address if PEOPLE is above
                    // zero, otherwise the order's short address.
                    if (pid > 0)
                    {
                        QuickInfo.PeopleAddress(pid, this);
                    }
                    else
                    {
                        IOParams io = new IOParams();
                        // The only difference from Address_Get: the short address dialog is opened
                        // read-only.
                        io.IsReadOnly = true;
                        fv = WOGrid.GetCurrentFieldValue("SHORTADDRESS");

                        if (fv.Present)
                        {
                            io.ID = (int)fv.Value;
                            new ShortAddress() { Params = io, Owner = this }.ShowDialog();
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                }
                catch (Exception exception)
                {
                    ExceptionMessage.ShowError(exception, this.Title);
                }
            }
            PushFocus();
        }

        private void Report_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && WOGrid.HasRows())
            {
                try
                {
                    int id = 0;
                    FieldValue fv;
                    fv = WOGrid.GetCurrentFieldValue("ID");

                    if (fv.Present)
                    {
                        id = (int)fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Opens the report window for the current order's ID as a modal child of this
                    // window.
                    new WoOrReport() { ID = id, Owner = this }.ShowDialog();
                }
                catch (Exception exception)
                {
                    ExceptionMessage.ShowError(exception, this.Title);
                }
            }
            PushFocus();
        }

        private void People_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                // Rebuilds the filter so the chosen customer's ID is added or removed.
                SetFilter();
                PushFocus();
            }
        }

        private void Open_Clicked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                // Each click moves the three-state box to its next state, and the filter is
                // rebuilt right away.
                SetFilter();
                PushFocus();
            }
        }
    }
}

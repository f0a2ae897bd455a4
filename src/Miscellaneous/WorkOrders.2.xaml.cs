/*
 * Shows a location's work orders in a data grid that reads ONEX.WORKORDER and narrows it by a
 * search key, an open or finished state and a customer. Window_Loaded sets which buttons show for
 * report or editing mode, builds the columns in StartGrid, sets Started and applies the first
 * filter. After that, the filter controls' handlers rebuild the WHERE criteria in SetFilter. New,
 * Edit and Delete go through a dialog or a stored procedure and then move the grid. The address
 * and property handlers pick an editable or read-only path from IsReport. With AutoSelect on,
 * TrySelect closes the window once a newly created order becomes the current row.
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
        /// When true, TrySelect closes the window after New_Click creates an order that the grid
        /// then lands on.
        /// </summary>
        public bool AutoSelect;
        /// <summary>
        /// ID of the order last created through New_Click, which TrySelect compares with the
        /// current row's ID.
        /// </summary>
        public int LastID;
        /// <summary>
        /// Taken from Settings.Location when the window is constructed, and used by SetFilter as
        /// the first, always-present condition; a caller can change it before Loaded.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Read in Window_Loaded and in the Address and Properties click handlers, so it must be
        /// set before the window is shown.
        /// </summary>
        public bool IsReport;
        /// <summary>
        /// Stays false until Window_Loaded has built the grid. It keeps the filter handlers from
        /// querying while InitializeComponent is still raising events, for example SelectionChanged
        /// from SearchOption's SelectedIndex="0".
        /// </summary>
        public bool Started;

        public WorkOrders()
        {
            // InitializeComponent must run first because the shared window setup needs the XAML
            // elements to exist.
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Report mode hides the three editing buttons and shows only the report button,
                // and normal mode does the reverse.
                NewButton.Visibility = IsReport ? Visibility.Collapsed : Visibility.Visible;
                EditButton.Visibility = IsReport ? Visibility.Collapsed : Visibility.Visible;
                DeleteButton.Visibility = IsReport ? Visibility.Collapsed : Visibility.Visible;
                ReportButton.Visibility = IsReport ? Visibility.Visible : Visibility.Collapsed;

                StartGrid();
                // Set only once the grid is built, so the filter is not applied if StartGrid threw.
                Started = true;
                // Gives the first query its location, search and customer conditions instead of
                // loading the whole table.
                SetFilter();
            }
            catch (Exception ex)
            {
                // On a failed load the window is marked invalid, so the IsValid checks in the
                // button handlers block further actions.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Runs whether or not loading succeeded, so keyboard input goes straight to the grid.
            PushFocus();
        }
        public void StartGrid()
        {
            // Columns are added in display order, and each FieldName is the name later handlers
            // pass to GetCurrentFieldValue.
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.Footer = "";
            Column.FieldName = "NUMBER";
            // NUMBER is the sort column of the browse.
            Column.IsSortColumn = true;
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            // Name is the column that takes up the grid's spare width.
            Column.FillGrid = true;
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Customer";
            Column.Footer = "";
            Column.FieldName = "CUSTOMER";
            // Function is the SQL expression selected for the column, aliased to its FieldName, so
            // the customer's display text is worked out on the server from the PEOPLE key.
            Column.Function = "ONEX.GETPEOPLE(PEOPLE) AS CUSTOMER";
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.String;
            // The header text comes from Settings.ClientID rather than a fixed label.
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
            // Like CUSTOMER, the location's display text comes from a server-side function applied
            // to the raw LOCATION value.
            Column.Function = "ONEX.GETLOCATION(LOCATION) AS LOC";
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, WOGrid);
            Column.Header = "I";
            Column.ToolTip = "Invoiced";
            Column.Footer = "";
            Column.FieldName = "INVOICED";
            Column.Function = "ONEX.ISWOINVOICED(ID) AS INVOICED";
            // Only the exact string "Y" gives a ticked box, and any other value, including an
            // empty one, shows unticked.
            Column.GetBool = (b) => { return (b == "Y") ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Started";
            Column.ToolTip = "Date Started";
            Column.Footer = "";
            Column.FieldName = "STARTED";
            // All three date columns use the global date format string.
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
            // This column and PEOPLE and ID are hidden but still fetched, because the address,
            // property, edit and delete handlers read them from the current row.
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
            // ID is the primary key, and RepositionNew finds the newly created row by its string
            // form.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            WOGrid.Columns.Add(Column);


            // The browse source must be set before Start, which starts the grid on these columns.
            WOGrid.BrowseData = new SQLBrowse(WOGrid, ConnectionString.Database, "ONEX.WORKORDER");
            WOGrid.Start();
        }
        private void PushFocus()
        {
            WOGrid.Focus();
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        private void New_Click(object sender, RoutedEventArgs e)
        {
            // IsValid is false after a failed load, and then only the focus is reset.
            if (this.IsValid())
            {
                try
                {
                    // The dialog fills in Params, and Done stays false if the user cancels.
                    IOParams Params = new IOParams();
                    NewEditWorkOrder Form = new NewEditWorkOrder();
                    Form.Params = Params;
                    Form.Owner = this;
                    Form.ShowDialog();
                    if (Params.Done)
                    {
                        // LastID is stored before TrySelect because TrySelect matches it against
                        // the row the grid moves to.
                        LastID = Params.ID;
                        WOGrid.RepositionNew(Params.ID.ToString());
                        TrySelect();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Closes the window only when every check passes: AutoSelect is on, the window is valid,
        /// the grid has rows, and the current ID equals LastID. For example, if New_Click stored
        /// LastID 42 and RepositionNew landed on ID 42, the window closes; if the filter hides
        /// order 42 and the grid sits on another row, the window stays open.
        /// </summary>
        public void TrySelect()
        {
            if (AutoSelect)
            {
                if (this.IsValid())
                {
                    if (WOGrid.HasRows())
                    {
                        try
                        {
                            FieldValue IDField = WOGrid.GetCurrentFieldValue("ID");
                            if (IDField.Present)
                            {
                                // A failed cast or read here is caught below and shown as an error
                                // rather than closing the window.
                                if ((int)IDField.Value == LastID)
                                {
                                    Close();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionMessage.ShowError(ex, this.Title);
                        }
                    }
                }
            }
        }
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                // With an empty grid there is nothing to edit, so the click only resets the focus.
                if (WOGrid.HasRows())
                {
                    try
                    {
                        IOParams Params = new IOParams();
                        FieldValue Field = WOGrid.GetCurrentFieldValue("ID");
                        // A missing ID on the current row is treated as a read failure and
                        // reported through the catch below.
                        if (Field.Present)
                        {
                            Params.ID = (int)Field.Value;
                            NewEditWorkOrder Form = new NewEditWorkOrder();
                            Form.Params = Params;
                            Form.Owner = this;
                            Form.ShowDialog();
                            if (Params.Done)
                            {
                                // RepositionRefresh reloads the grid after the dialog saves its
                                // changes.
                                WOGrid.RepositionRefresh();
                            }
                        }
                        else
                        {
                            // Sent straight to the catch below, which shows the read-error message
                            // under the window title.
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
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
                if (WOGrid.HasRows())
                {
                    FieldValue IDField = WOGrid.GetCurrentFieldValue("ID");
                    FieldValue NameField = WOGrid.GetCurrentFieldValue("NAME");
                    // If either value is missing, nothing happens and no message is shown.
                    if (IDField.Present && NameField.Present)
                    {
                        // The order's name leads the warning so the user can confirm which row
                        // will be deleted.
                        if (AlertBox.MessageBoxEx(
                        (string)NameField.Value +
                        "\n\nThis work order might have been used in transactions.\n" +
                        "Please delete it\n" +
                        "only when it is no longer needed in any manner.\n\n" +
                        "Delete it anyway ?",
                        this.Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                        {
                            // Stays NoError unless the catch stores the result of showing an
                            // error, and only NoError lets the grid drop the row.
                            ErrorReturnResult Result = ErrorReturnResult.NoError;
                            int ID = (int)IDField.Value;
                            SqlConnection Connection = null;
                            try
                            {
                                Connection = ConnectionString.GetConnection();
                                SqlCommand Command = new SqlCommand(
                                "EXEC ONEX.DELETEWORKORDER @OPERATOR, @SESSION, @ID; ",
                                Connection);
                                // A CommandTimeout of 0 lets the delete procedure run with no time
                                // limit.
                                Command.CommandTimeout = 0;
                                // The procedure gets the current operator and session along with
                                // the order ID.
                                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                                Command.Parameters.AddWithValue("@ID", ID);
                                Command.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                Result = ExceptionMessage.ShowError(ex, "Delete Work Order");
                            }
                            finally
                            {
                                // Runs whether or not the command failed, so the connection is
                                // always handed back.
                                ConnectionString.CloseConnection(Connection);
                            }
                            if (Result == ErrorReturnResult.NoError)
                            {
                                // RepositionDelete runs only after the procedure succeeded, so a
                                // failed delete leaves the row in place.
                                WOGrid.RepositionDelete();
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
        /// <summary>
        /// Every edit of the search box re-runs the query, but only once Window_Loaded has
        /// finished.
        /// </summary>
        private void ID_Changed(object sender, TextChangedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
            }
        }
        private void Filter_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the search text removes the key. The search option only matters when a key
            // is present, so an empty box gives the same result under either option.
            if (Started)
            {
                ClientID.Text = "";
                PushFocus();
            }
        }
        /// <summary>
        /// Builds the criteria from the controls, registers it with the grid under the key "WO" and
        /// resets the grid. For example, with Location 3, key "ab'c", the second search option,
        /// Open unticked and Customer.ID 7, the result is LOCATION = 3 AND MOBILE LIKE '%ab''c%'
        /// AND ENDED IS NULL AND PEOPLE = 7.
        /// </summary>
        public void SetFilter()
        {
            if (Started)
            {
                string Criteria = "LOCATION = " + Location.ToString();
                string Key = ClientID.Text.Trim();
                // A blank or whitespace-only key adds no text condition.
                if (!string.IsNullOrEmpty(Key))
                {
                    // Option 0 searches CLIENTID and any other option searches MOBILE. Each single
                    // quote is doubled to stay inside the SQL string literal. The characters % and
                    // _ in the key are passed on unchanged, so LIKE treats them as wildcards.
                    Criteria = Criteria + " AND " + ((SearchOption.SelectedIndex == 0) ? "CLIENTID" : "MOBILE") +
                    " LIKE '%" + Key.Replace("'", "''") + "%'";
                }
                // An indeterminate checkbox (null) adds no ENDED condition and shows both open and
                // finished orders.
                if (Open.IsChecked.HasValue)
                {
                    // Unticked keeps orders with no end date, and ticked keeps only those with an
                    // end date.
                    if (Open.IsChecked == false)
                    {
                        Criteria = Criteria + " AND ENDED IS NULL";
                    }
                    else
                    {
                        Criteria = Criteria + " AND ENDED IS NOT NULL";
                    }
                }
                // A customer ID of zero or below means no customer filter.
                if (Customer.ID > 0)
                {
                    {
                        Criteria = Criteria + " AND PEOPLE = " + Customer.ID.ToString();
                    }
                }
                WOGrid.AddWhere("WO", Criteria);
                WOGrid.Reset();
            }
        }
        private void Address_Click(object sender, RoutedEventArgs e)
        {
            // Editing mode opens the editable address path, and report mode opens the read-only
            // one.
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
            // Dispatches by IsReport, the same way as Address_Click.
            if (!IsReport)
            {
                Properties_Get();
            }
            else
            {
                Properties_Display();
            }
        }
        /// <summary>
        /// A row with PEOPLE above zero belongs to a customer, so that customer's address is shown.
        /// Otherwise the row's SHORTADDRESS ID opens the short-address dialog.
        /// </summary>
        public void Address_Get()
        {
            if (this.IsValid())
            {
                if (WOGrid.HasRows())
                {
                    try
                    {
                        int PeopleID = 0;
                        FieldValue PeopleField = WOGrid.GetCurrentFieldValue("PEOPLE");
                        // A missing PEOPLE value aborts through the catch instead of falling back
                        // to the short address.
                        if (PeopleField.Present)
                        {
                            PeopleID = (int)PeopleField.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        if (PeopleID > 0)
                        {
                            QuickInfo.PeopleAddress(PeopleID, this);
                        }
                        else
                        {
                            IOParams Params = new IOParams();
                            FieldValue Field = WOGrid.GetCurrentFieldValue("SHORTADDRESS");
                            if (Field.Present)
                            {
                                Params.ID = (int)Field.Value;
                                ShortAddress Form = new ShortAddress();
                                Form.Params = Params;
                                Form.Owner = this;
                                Form.ShowDialog();
                            }
                            else
                            {
                                throw new DorlenoException(ErrorStrings.DataReadError);
                            }
                        }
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
        /// Reads the current order's ID and name and opens the property dialog on them. A missing
        /// ID or name stops the method with a read error before any dialog opens.
        /// </summary>
        public void Properties_Get()
        {
            if (this.IsValid())
            {
                if (WOGrid.HasRows())
                {
                    try
                    {
                        int TransactionID = 0;
                        string Name = "";
                        FieldValue Field = WOGrid.GetCurrentFieldValue("ID");
                        if (Field.Present)
                        {
                            TransactionID = (int)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = WOGrid.GetCurrentFieldValue("NAME");
                        if (Field.Present)
                        {
                            Name = (string)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        // The record type passed is "W", together with the order's ID and name.
                        // The two trailing zeros are passed as they stand.
                        PropertyParams Params = new PropertyParams(Name, "W", TransactionID, 0, 0);
                        GetProperty Form = new GetProperty();
                        Form.IOParams = Params;
                        Form.Owner = this;
                        Form.ShowDialog();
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
        /// The report-mode counterpart of Properties_Get builds the parameters from the type and ID
        /// and sets Name separately. It then calls ReadProperties instead of opening GetProperty,
        /// and any error is shown with the title "Error".
        /// </summary>
        private void Properties_Display()
        {
            if (this.IsValid())
            {
                if (WOGrid.HasRows())
                {
                    try
                    {
                        int TransactionID = 0;
                        string Name = "";
                        FieldValue Field = WOGrid.GetCurrentFieldValue("ID");
                        if (Field.Present)
                        {
                            TransactionID = (int)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        Field = WOGrid.GetCurrentFieldValue("NAME");
                        if (Field.Present)
                        {
                            Name = (string)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        PropertyParams Params = new PropertyParams("W", TransactionID);
                        Params.Name = Name;
                        Params.ReadProperties();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, "Error");
                    }
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Follows the same customer or short-address choice as Address_Get, but marks the
        /// short-address dialog read-only.
        /// </summary>
        private void Address_Display()
        {
            if (this.IsValid())
            {
                if (WOGrid.HasRows())
                {
                    try
                    {
                        int PeopleID = 0;
                        FieldValue PeopleField = WOGrid.GetCurrentFieldValue("PEOPLE");
                        if (PeopleField.Present)
                        {
                            PeopleID = (int)PeopleField.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        if (PeopleID > 0)
                        {
                            QuickInfo.PeopleAddress(PeopleID, this);
                        }
                        else
                        {
                            IOParams Params = new IOParams();
                            // Set before the dialog opens so it shows the address without allowing
                            // edits.
                            Params.IsReadOnly = true;
                            FieldValue Field = WOGrid.GetCurrentFieldValue("SHORTADDRESS");
                            if (Field.Present)
                            {
                                Params.ID = (int)Field.Value;
                                ShortAddress Form = new ShortAddress();
                                Form.Params = Params;
                                Form.Owner = this;
                                Form.ShowDialog();
                            }
                            else
                            {
                                throw new DorlenoException(ErrorStrings.DataReadError);
                            }
                        }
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
        /// Opens the report form for the current order's ID, and the button that calls it is
        /// visible only in report mode.
        /// </summary>
        private void Report_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (WOGrid.HasRows())
                {
                    try
                    {
                        int WOID = 0;
                        FieldValue Field = WOGrid.GetCurrentFieldValue("ID");
                        if (Field.Present)
                        {
                            WOID = (int)Field.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        WoOrReport Form = new WoOrReport();
                        Form.ID = WOID;
                        Form.Owner = this;
                        Form.ShowDialog();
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
        /// Changing the customer picker re-filters on its ID and then returns focus to the grid.
        /// </summary>
        private void People_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
                PushFocus();
            }
        }
        private void Open_Clicked(object sender, RoutedEventArgs e)
        {
            // The Open checkbox state is read inside SetFilter, so this only needs to re-run the
            // filter.
            if (Started)
            {
                SetFilter();
                PushFocus();
            }
        }
    }
}

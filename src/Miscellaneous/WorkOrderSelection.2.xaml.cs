/*
 * Lets the user pick a work order from a filtered grid and returns the choice through RetParams.
 * Window_Loaded builds the grid over ONEX.WORKORDER, sets Started, applies the filter and moves to
 * the work order already in RetParams. Whenever the location, search box, open or finished state
 * or customer changes, SetFilter rebuilds the WHERE text from them. Select copies ID, NAME and
 * PEOPLE from the current row and clears Cancelled before closing, while Cancel closes without
 * touching RetParams. Other buttons open a new work order, or the properties, address or report of
 * the current row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.IO;

namespace Dorleno.Miscellaneous {
    public partial class WorkOrderSelection : Window {
        /// <summary>
        /// Supplied by the caller. A positive ID positions the grid on that work order at load, and
        /// Select overwrites ID, Name, People and Cancelled.
        /// </summary>
        public ReturnValue RetParams;
        /// <summary>
        /// Restricts the grid to one location through SetFilter. It defaults to Settings.Location,
        /// so a caller that changes it must do so before the window loads.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Gates every filter handler and SetFilter itself, so control events raised before setup
        /// finishes, or after a failed setup, do not touch the grid.
        /// </summary>
        public bool Started;

        public WorkOrderSelection() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        // Event Handlers ...
        private void Window_Loaded(Object sender, RoutedEventArgs e) {
            try {
                // Columns and the filtered rows have to exist before RepositionNew can find a row
                // by its primary key text, and SetFilter's Reset would undo the move.
                StartGrid();
                // Set only once the grid is built, so filter changes after a failed setup do
                // nothing.
                Started = true;
                SetFilter();
                if (RetParams.ID > 0) {
                    WOSGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex) {
                // Marks the window invalid. Select, Properties_Display, Address_Display,
                // Report_Click and TrySelect all test IsValid before reading the grid.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            PushFocus();
        }

        public void StartGrid() {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, WOSGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Number";
            Col.Footer = "";
            Col.FieldName = "NUMBER";
            Col.IsSortColumn = true;
            WOSGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, WOSGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.FillGrid = true;
            WOSGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, WOSGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Customer";
            Col.Footer = "";
            Col.FieldName = "CUSTOMER";
            // A Function column is fetched as the given SQL expression aliased to the FieldName;
            // here that is the customer name looked up from the PEOPLE key.
            Col.Function = "ONEX.GETPEOPLE(PEOPLE) AS CUSTOMER";
            WOSGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, WOSGrid);
            Col.DataType = DGridDataType.String;
            // The header text comes from settings, so the column label follows whatever name is
            // configured for the client identifier.
            Col.Header = Settings.ClientID;
            Col.Footer = "";
            Col.FieldName = "CLIENTID";
            WOSGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, WOSGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Mobile";
            Col.Footer = "";
            Col.FieldName = "MOBILE";
            WOSGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, WOSGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Location";
            Col.Footer = "";
            Col.FieldName = "LOC";
            Col.Function = "ONEX.GETLOCATION(LOCATION) AS LOC";
            WOSGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.CheckBox, WOSGrid);
            Col.Header = "I";
            Col.ToolTip = "Invoiced";
            Col.Footer = "";
            Col.FieldName = "INVOICED";
            Col.Function = "ONEX.ISWOINVOICED(ID) AS INVOICED";
            // Only the exact text "Y" counts as invoiced; anything else, including empty, shows
            // unchecked.
            Col.GetBool = delegate(string Data) { return Data == "Y" ? true : false; };
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            WOSGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, WOSGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Started";
            Col.ToolTip = "Date Started";
            Col.Footer = "";
            Col.FieldName = "STARTED";
            Col.FormatString = Settings.Global.DateFormatString;
            WOSGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, WOSGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Projected";
            Col.ToolTip = "Date Expected to Finish";
            Col.Footer = "";
            Col.FieldName = "PROJECTED";
            Col.FormatString = Settings.Global.DateFormatString;
            WOSGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, WOSGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Finished";
            Col.ToolTip = "Date Finished";
            Col.Footer = "";
            Col.FieldName = "ENDED";
            Col.FormatString = Settings.Global.DateFormatString;
            WOSGrid.Columns.Add(Col);

            // The three hidden columns are still fetched so that Select, Address_Display and the
            // other actions can read SHORTADDRESS, PEOPLE and ID from the current row.
            Col = new DGridColumn(DGridColumnType.TextBox, WOSGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "AD";
            Col.Footer = "";
            Col.FieldName = "SHORTADDRESS";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            WOSGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, WOSGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "P";
            Col.Footer = "";
            Col.FieldName = "PEOPLE";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            WOSGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, WOSGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            // The primary key is what RepositionNew matches against the ID text passed to it.
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            WOSGrid.Columns.Add(Col);

            // Hooked before Start so key handling is in place as soon as the grid is live.
            WOSGrid.ProcessKey = this.ProcessKey;
            WOSGrid.BrowseData = new SQLBrowse(WOSGrid, ConnectionString.Database, "ONEX.WORKORDER");
            WOSGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key) {
            // Returns true only for Enter and Escape, the two keys acted on here.
            bool Result = false;
            switch (Key) {
                case Key.Enter: Select(); Result = true; break;
                case Key.Escape: Cancel(); Result = true; break;
            }
            return Result;
        }

        private void Select() {
            // Each required field is checked in turn, and a missing one throws DataReadError. By
            // then RetParams may already hold the fields read before it, while Cancelled keeps its
            // previous value.
            if (this.IsValid() && WOSGrid.HasRows()) {
                try {
                    FieldValue FV = WOSGrid.GetCurrentFieldValue("ID");
                    if (FV.Present) {
                        RetParams.ID = (int)FV.Value;
                    }
                    else {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    FV = WOSGrid.GetCurrentFieldValue("NAME");
                    if (FV.Present) {
                        RetParams.Name = (string)FV.Value;
                    }
                    else {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    FV = WOSGrid.GetCurrentFieldValue("PEOPLE");
                    if (FV.Present) {
                        RetParams.People = (int)FV.Value;
                    }
                    else {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // Cancelled property
                    RetParams.Cancelled = false;

                    this.Close();
                }
                catch (Exception ex) {
                    // Invalidating after a read failure makes the later IsValid checks skip
                    // further grid actions in this window.
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
        }

        private void Cancel() {
            // Leaves RetParams as it was.
            this.Close();
        }

        public void PushFocus() {
            this.WOSGrid.Focus();
        }

        private void Close_Click(Object sender, MouseButtonEventArgs e) {
            Cancel();
        }

        private void Cancel_Click(Object sender, RoutedEventArgs e) {
            Cancel();
        }

        private void Select_Click(Object sender, RoutedEventArgs e) {
            Select();
            PushFocus();
        }

        private void New_Click(Object sender, RoutedEventArgs e) {
            try {
                WorkOrders Window = new WorkOrders();
                Window.Owner = this;
                // Settings.AutoSelect is passed on to the new work order window. LastID stays zero
                // or less when nothing was saved.
                Window.AutoSelect = Settings.AutoSelect;
                Window.ShowDialog();
                // After a save, the grid moves to the new row and, with auto-select on, TrySelect
                // returns it at once. Otherwise the grid is only refreshed.
                if (Window.LastID > 0) {
                    WOSGrid.RepositionNew(Window.LastID.ToString());
                    TrySelect(Window.LastID);
                }
                else {
                    WOSGrid.RepositionRefresh();
                }
            }
            catch (Exception ex) {
                ExceptionMessage.ShowError(ex, "Error");
            }
            PushFocus();
        }

        private void Properties_Click(Object sender, RoutedEventArgs e) {
            Properties_Display();
        }

        private void Address_Click(Object sender, RoutedEventArgs e) {
            Address_Display();
        }

        private void Properties_Display() {
            if (this.IsValid() && WOSGrid.HasRows()) {
                try {
                    int ID = 0;
                    string Name = "";
                    FieldValue FV = WOSGrid.GetCurrentFieldValue("ID");
                    if (FV.Present) {
                        ID = (int)FV.Value;
                    }
                    else {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    FV = WOSGrid.GetCurrentFieldValue("NAME");
                    if (FV.Present) {
                        Name = (string)FV.Value;
                    }
                    else {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    PropertyParams Params = new PropertyParams("W", ID);
                    Params.Name = Name;
                    Params.ReadProperties();
                }
                catch (Exception ex) {
                    ExceptionMessage.ShowError(ex, "Error");
                }
            }
            PushFocus();
        }

        private void Address_Display() {
            if (this.IsValid() && WOSGrid.HasRows()) {
                try {
                    int PEOPLE = 0;
                    FieldValue FV = WOSGrid.GetCurrentFieldValue("PEOPLE");
                    if (FV.Present) {
                        PEOPLE = (int)FV.Value;
                    }
                    else {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // A work order tied to a customer shows that customer's address. One without a
                    // customer (PEOPLE zero or less) shows its own short address, read-only, found
                    // by SHORTADDRESS.
                    if (PEOPLE > 0) {
                        QuickInfo.PeopleAddress(PEOPLE, this);
                    }
                    else {
                        IOParams Params = new IOParams();
                        Params.IsReadOnly = true;
                        FV = WOSGrid.GetCurrentFieldValue("SHORTADDRESS");
                        if (FV.Present) {
                            Params.ID = (int)FV.Value;
                            ShortAddress Form = new ShortAddress();
                            Form.Params = Params;
                            Form.Owner = this;
                            Form.ShowDialog();
                        }
                        else {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                }
                catch (Exception ex) {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }

        private void ID_Changed(Object sender, TextChangedEventArgs e) {
            if (Started) {
                SetFilter();
            }
        }

        private void Filter_Changed(Object sender, SelectionChangedEventArgs e) {
            if (Started) {
                // Changing the search option empties the search text instead of calling SetFilter
                // itself, so the old text is not searched for in the other field from here.
                ClientID.Text = "";
                PushFocus();
            }
        }

        public void SetFilter() {
            if (Started) {
                // Built as one WHERE fragment. For example, with Location 2, search text O'B under
                // the first option, Open unchecked and no customer, it reads LOCATION = 2 AND
                // CLIENTID LIKE '%O''B%' AND ENDED IS NULL.
                string FilterSelect = "LOCATION = " + Location.ToString();
                string ID = ClientID.Text.Trim();
                if (!String.IsNullOrEmpty(ID)) {
                    string Field = SearchOption.SelectedIndex == 0 ? "CLIENTID" : "MOBILE";
                    // Single quotes are doubled so the text stays inside the SQL string literal.
                    // The surrounding % signs match the text anywhere in the field.
                    FilterSelect += " AND " + Field + " LIKE '%" + ID.Replace("'", "''") + "%'";
                }
                // Open has three states: undetermined adds no date condition, unchecked keeps work
                // orders with no finish date, and checked keeps only finished ones.
                if (Open.IsChecked.HasValue) {
                    if (Open.IsChecked == false) {
                        FilterSelect += " AND ENDED IS NULL";
                    }
                    else {
                        FilterSelect += " AND ENDED IS NOT NULL";
                    }
                }
                // A Customer.ID of zero or less means no customer filter.
                if (Customer.ID > 0) {
                    FilterSelect += " AND PEOPLE = " + Customer.ID.ToString();
                }
                // Stored under the key "WO", and Reset then reloads the grid with it.
                WOSGrid.AddWhere("WO", FilterSelect);
                WOSGrid.Reset();
            }
        }

        public void TrySelect(int ID) {
            // Runs only with auto-select on, and selects only if the current row carries the
            // requested ID. A new work order hidden by the filter is therefore not replaced by
            // whichever row the grid landed on.
            if (Settings.AutoSelect && this.IsValid() && WOSGrid.HasRows()) {
                try {
                    FieldValue FV = WOSGrid.GetCurrentFieldValue("ID");
                    if (FV.Present && (int)FV.Value == ID) {
                        Select();
                    }
                }
                catch (Exception ex) {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
        }

        private void Report_Click(Object sender, RoutedEventArgs e) {
            // Needs a valid window and a current row, since the report is opened for that row's
            // ID.
            if (this.IsValid() && WOSGrid.HasRows()) {
                try {
                    int ID = 0;
                    FieldValue FV = WOSGrid.GetCurrentFieldValue("ID");
                    if (FV.Present) {
                        ID = (int)FV.Value;
                    }
                    else {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    WoOrReport Window = new WoOrReport();
                    Window.ID = ID;
                    Window.Owner = this;
                    Window.ShowDialog();
                }
                catch (Exception ex) {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }

        private void People_Changed(Object sender, RoutedEventArgs e) {
            // Customer and Open changes reapply the filter immediately and return focus to the
            // grid.
            if (Started) {
                SetFilter();
                PushFocus();
            }
        }

        private void Open_Clicked(Object sender, RoutedEventArgs e) {
            if (Started) {
                SetFilter();
                PushFocus();
            }
        }
    }
}

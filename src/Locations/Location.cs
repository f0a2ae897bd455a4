/*
 * Lists the business locations in a grid and opens NewEditLocation to add or edit one. The dialog
 * reports back through a shared IOParams: Done tells whether it saved, and ID carries the saved
 * row's key, which is used to reposition the grid. The Upgrade action fetches user and location
 * counts from the online account check. It validates them, stores them through the
 * ONEX.LOCATIONSUSERSSETTING procedure, reports the outcome and always closes the window. The New
 * button is hidden below StandardMulti user mode, and Upgrade is hidden for subscriptions.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Locations
{
    public partial class Location : Window
    {
        public Location()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // New is collapsed unless the registered user's mode is StandardMulti or above, so
                // lower modes can only edit existing locations.
                if(!RegUser.EqualOrAbove(UserModes.StandardMulti)) NewButton.Visibility = Visibility.Collapsed;

                StartGrid();

                if (Settings.IsSubscription) UpgradeButton.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                // After a load failure the window is marked invalid; New_Click and Edit_Click
                // check IsValid and do nothing when it is false.
                this.Invalidate();
                ExceptionMessage.ShowError(ex,this.Title);
            }
            // Focus moves to the grid even when loading failed.
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column;

            // The edit handler reads the current row's key by the field name ID, so this FieldName
            // must stay ID.
            Column = new DGridColumn(DGridColumnType.TextBox, LocationGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.ToolTip = "Location ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Width = 24;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            LocationGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LocationGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            LocationGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LocationGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = Settings.Global.StateType;
            Column.Footer = "";
            Column.FieldName = "STATENAME";
            // The SQL expression produces the state name, and its alias after AS must match the
            // FieldName STATENAME.
            Column.Function = "ONEX.GETSTATE(STATE) AS STATENAME";
            LocationGrid.Columns.Add(Column);

            // DGrid

            LocationGrid.BrowseData = new SQLBrowse(LocationGrid, ConnectionString.Database, "ONEX.LOCATION", null, null);

            // Start runs only after every column and BrowseData are set.
            LocationGrid.Start();
        }

        private void PushFocus()
        {
            LocationGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // No ID is set here. NewEditLocation takes its new-location path when
                    // Params.ID is not positive, and it writes the new key back into Params.ID on
                    // save.
                    IOParams Params = new IOParams();
                    NewEditLocation Dialog = new NewEditLocation();
                    Dialog.Params = Params;
                    Dialog.Owner = this;
                    // ShowDialog blocks until the dialog closes, so Params holds the dialog's
                    // result on the next line.
                    Dialog.ShowDialog();
                    if (Params.Done)
                    {
                        // The grid moves to the newly created row, found by its ID as a string.
                        LocationGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex,this.Title);
                }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (LocationGrid.HasRows())
                {
                    try
                    {
                        IOParams Params = new IOParams();

                        // The current row's ID is cast to int; if the value is missing,
                        // DataReadError is raised and shown instead of opening the dialog.
                        FieldValue Value = LocationGrid.GetCurrentFieldValue("ID");
                        if (Value.Present)
                        {
                            Params.ID = (int)Value.Value;
                        }
                        else throw new DorlenoException(ErrorStrings.DataReadError);

                        NewEditLocation Dialog = new NewEditLocation();
                        Dialog.Params = Params;
                        Dialog.Owner = this;
                        Dialog.ShowDialog();
                        if (Params.Done)
                        {
                            // Edits keep their ID, so the grid only refreshes around the current
                            // row.
                            LocationGrid.RepositionRefresh();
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

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Upgrade_Click(object sender, RoutedEventArgs e)
        {
            // GetLocationsAsync catches its own errors, reports the outcome and closes this
            // window.
            GetLocationsAsync();
        }

        public void StartWait()
        {
            // Disabling the window while waiting blocks a second click during the request;
            // StopWait reverses the steps in the opposite order.
            this.IsEnabled = false;
            Wait.StartWait();
        }
        public void StopWait()
        {
            Wait.StopWait();
            this.IsEnabled = true;
        }

        /// <summary>
        /// Fetches counts from the online account, validates them, saves them, then shows the
        /// outcome and closes the window; it returns true only when the database call completed.
        /// </summary>
        public async Task<bool> GetLocationsAsync()
        {
            bool Success = false;

            SqlConnection Connection = null;

            try
            {
                int Users = 0, Locations = 0;
                // Every validation failure below uses this one message.
                String Error = "Could not read or Invalid data !";

                StartWait();

                LocationResponse locations = await LocationRequest.GetLocationsAsync(RegUser.eMail, RegUser.ID.ToString());
                // Any status other than exactly "success" counts as a failure.
                if (locations.status != "success")
                {
                    throw new DorlenoException(Error);
                }
                
                // The counts are trimmed before parsing, so " 5 " parses as 5. A null count throws
                // here and ends in the catch.
                locations.usercount = locations.usercount.Trim();
                locations.locationcount = locations.locationcount.Trim();

                if (!int.TryParse(locations.usercount, out Users))
                {
                    throw new Exception(Error);
                }
                if (!int.TryParse(locations.locationcount, out Locations))
                {
                    throw new Exception(Error);
                }
                if(Users < 0 || Locations < 0)
                {
                    throw new Exception(Error);
                }
                // Both counts zero is rejected. Users 5 with Locations 0 passes.
                if(Users == 0 && Locations == 0)
                {
                    throw new Exception(Error);
                }
                // A location count of 1 or 2 is rejected, while 0 or 3 and above pass. For
                // example, " 2 " trims to 2 and fails.
                if(Locations > 0 && Locations < 3)
                {
                    throw new Exception(Error);
                }

                // The connection opens only after every check passes, so a rejected response never
                // reaches the database.
                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Cmd = new SqlCommand("EXEC ONEX.LOCATIONSUSERSSETTING @OPERATOR, @SESSION, @USERCOUNT, @LOCATIONCOUNT; ", Connection);
                Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                Cmd.Parameters.AddWithValue("@USERCOUNT", Users);
                Cmd.Parameters.AddWithValue("@LOCATIONCOUNT", Locations);
                await Cmd.ExecuteNonQueryAsync();

                Success = true;
            }
            catch (Exception ex)
            {
                Success = false;
                ExceptionMessage.ShowError(ex,this.Title);
            }
            finally
            {
                // Runs on every path, including a failure before the connection was opened, and
                // always re-enables the window.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // The outcome box appears and the window closes whether the upgrade succeeded or not;
            // after an error, the user sees the error first and then "failed".
            AlertBox.MessageBoxEx("Upgrade " + (Success ? "succeeded" : "failed") + ".", "Upgrade", MessageBoxButton.OK, MessageBoxImage.Information, false);
            this.Close();

            return Success;
        }
    }
}

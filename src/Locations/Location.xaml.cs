/*
 * A window that lists locations from ONEX.LOCATION in a grid, adds or edits them through the
 * NewEditLocation dialog, and applies an upgrade. Window_Loaded builds the grid with StartGrid and
 * hides buttons according to the user mode and subscription setting. New and Edit pass an IOParams
 * object to the dialog. When its Done flag comes back set, the grid moves to the new row or
 * refreshes the current one. The upgrade path fetches user and location counts from a remote
 * request, checks them, stores them through a stored procedure and then closes the window.
 */
using Microsoft.Data.SqlClient;
using System;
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
                // Users below StandardMulti cannot add locations. This check runs before
                // StartGrid, so it applies even if building the grid fails.
                if (!RegUser.EqualOrAbove(UserModes.StandardMulti))
                {
                    NewButton.Visibility = Visibility.Collapsed;
                }
                StartGrid();
                if (Settings.IsSubscription)
                {
                    UpgradeButton.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception Ex)
            {
                // Marks the window invalid. New_Click and Edit_Click both test IsValid before
                // doing anything.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            // The integer primary key column. RepositionNew and GetCurrentFieldValue("ID") find
            // rows through this column.
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, LocationGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                ToolTip = "Location ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Width = 24.0,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            LocationGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, LocationGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true
            };
            LocationGrid.Columns.Add(Column);
            // The header label comes from settings. The value is computed by the SQL expression in
            // Function, whose alias STATENAME matches FieldName.
            Column = new DGridColumn(DGridColumnType.TextBox, LocationGrid)
            {
                DataType = DGridDataType.String,
                Header = Settings.Global.StateType,
                Footer = "",
                FieldName = "STATENAME",
                Function = "ONEX.GETSTATE(STATE) AS STATENAME"
            };
            LocationGrid.Columns.Add(Column);
            LocationGrid.BrowseData = new SQLBrowse(LocationGrid, ConnectionString.Database, "ONEX.LOCATION", null, null);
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
                    // ID is not assigned here. NewEditLocation switches to edit mode only when ID
                    // is above zero.
                    var Params = new IOParams();
                    new NewEditLocation() { Params = Params, Owner = this }.ShowDialog();
                    // The dialog sets Done only after a successful save. For a new record, ID then
                    // holds the value returned by the stored procedure.
                    if (Params.Done)
                    {
                        LocationGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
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
                        var Params = new IOParams();
                        // Present is false when the current row gives no ID value. That case is
                        // reported as a data read error and the dialog is not opened.
                        FieldValue Value = LocationGrid.GetCurrentFieldValue("ID");
                        if (Value.Present == true)
                        {
                            Params.ID = (int)Value.Value;
                            new NewEditLocation() { Params = Params, Owner = this }.ShowDialog();
                            if (Params.Done)
                            {
                                // Editing keeps the same key, so the grid refreshes in place
                                // instead of seeking a new row.
                                LocationGrid.RepositionRefresh();
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, this.Title);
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
            // The returned Task is not awaited. The handler returns at the first await, and
            // GetLocationsAsync shows its own errors.
            GetLocationsAsync();
        }

        public void StartWait()
        {
            // The whole window is disabled while the wait indicator runs, and StopWait re-enables
            // it afterwards.
            this.IsEnabled = false;
            Wait.StartWait();
        }

        public void StopWait()
        {
            Wait.StopWait();
            this.IsEnabled = true;
        }

        /// <summary>
        /// Returns true only when the remote counts pass every check and the stored procedure runs
        /// without throwing. Both outcomes end with a message box and the window closing.
        /// </summary>
        public async Task<bool> GetLocationsAsync()
        {
            bool Ret = false;
            SqlConnection Connection = null;
            try
            {
                int Users = 0, Locations = 0;
                string Error = "Could not read or Invalid data !";
                StartWait();
                LocationResponse Response = await LocationRequest.GetLocationsAsync(RegUser.eMail, RegUser.ID.ToString());
                // Any status other than exactly "success" is treated as a failure.
                if (Response.status != "success")
                {
                    throw new DorlenoException(Error);
                }
                // If either count string is null, these calls throw. The catch below reports that
                // as a failed upgrade.
                Response.usercount = Response.usercount.Trim();
                Response.locationcount = Response.locationcount.Trim();
                if (!int.TryParse(Response.usercount, out Users))
                {
                    throw new Exception(Error);
                }
                if (!int.TryParse(Response.locationcount, out Locations))
                {
                    throw new Exception(Error);
                }
                // Acceptance rules, traced: users 5 with locations 0 passes; users 0 with
                // locations 3 passes; users 0 with locations 0 fails; users 4 with locations 2
                // fails, because a nonzero location count must be at least 3.
                if (Users < 0 || Locations < 0)
                {
                    throw new Exception(Error);
                }
                if (Users == 0 && Locations == 0)
                {
                    throw new Exception(Error);
                }
                if (Locations > 0 && Locations < 3)
                {
                    throw new Exception(Error);
                }
                // The connection is opened only after every check passes. If a check throws,
                // Connection stays null when finally runs.
                Connection = await ConnectionString.GetConnectionAsync();
                string Query = "EXEC ONEX.LOCATIONSUSERSSETTING @OPERATOR, @SESSION, @USERCOUNT, @LOCATIONCOUNT; ";
                SqlCommand Command = new SqlCommand(Query, Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@USERCOUNT", Users);
                Command.Parameters.AddWithValue("@LOCATIONCOUNT", Locations);
                await Command.ExecuteNonQueryAsync();
                Ret = true;
            }
            catch (Exception Ex)
            {
                Ret = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                // The finally block runs on success and on failure, so the window is always
                // re-enabled before the message box appears.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            AlertBox.MessageBoxEx("Upgrade " + (Ret ? "succeeded" : "failed") + ".", "Upgrade", MessageBoxButton.OK, MessageBoxImage.Information);
            // The window closes even after a failed upgrade.
            this.Close();
            return Ret;
        }

    }
}

/*
 * Shows online sign-ups from ONEX.OLADDRESS in a grid and lets the operator turn the selected one
 * into a regular customer or delete it. StartGrid sets up the grid and hooks GridAfterPaint. After
 * that, every grid paint reloads the detail fields for the current row, using its hidden ID.
 * Save_Click sends the edited fields to ONEX.ADDPEOPLE and Delete_Click calls ONEX.DELETEOL, both
 * keyed by that same ID. Each database action opens its own connection and closes it in finally.
 * Only a successful call moves the grid on and shows a confirmation.
 */
using System;

using System.Data;
using Microsoft.Data.SqlClient;

using System.Windows;


namespace Dorleno.Configuration
{
    public partial class OnlineUser : Window
    {
        public OnlineUser()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// A failure while building the grid is shown to the user instead of being thrown, and
        /// focus still goes to the grid afterwards.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }

        /// <summary>
        /// Columns are added and BrowseData is set before Start is called. NAME is the visible sort
        /// column. ID is hidden but marked as the primary key, and it is the field every handler
        /// below reads with GetCurrentFieldValue("ID").
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            //Name
            Column = new DGridColumn(DGridColumnType.TextBox, OlUserGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            OlUserGrid.Columns.Add(Column);

            //ID
            Column = new DGridColumn(DGridColumnType.TextBox, OlUserGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            OlUserGrid.Columns.Add(Column);

            OlUserGrid.BrowseData = new SQLBrowse(OlUserGrid, ConnectionString.Database, "ONEX.OLADDRESS", null, null);

            // Hooked before Start is called, so the detail panel is refreshed after every grid
            // paint.
            OlUserGrid.AfterPaintAction = GridAfterPaint;
            OlUserGrid.Start();
        }

        private void PushFocus()
        {
            OlUserGrid.Focus();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ClearFields()
        {
            Name.Text = "";
            AddressA.Text = "";
            AddressB.Text = "";
            City.Text = "";
            Pin.Text = "";
            Mobile.Text = "";
            EMail.Text = "";
            Time.Text = "";
        }

        /// <summary>
        /// Fields are cleared first, so an empty grid or a failed read leaves a blank panel instead
        /// of the previous row's details.
        /// </summary>
        private void GridAfterPaint(DGrid Grid)
        {
            ClearFields();

            if (OlUserGrid.HasRows())
            {
                SqlConnection conn = null;

                try
                {
                    //Get Member Id
                    int Id = 0;
                    // A current row without an ID is reported as a read error rather than queried
                    // with the default of zero.
                    FieldValue f = OlUserGrid.GetCurrentFieldValue("ID");
                    if (f.Present) {Id = (int)f.Value;} else {throw (new DorlenoException(ErrorStrings.DataReadError));}

                    conn = ConnectionString.GetConnection();

                    SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.OLADDRESS WHERE ID = @ID;", conn);
                    cmd.Parameters.AddWithValue("@ID", Id);

                    DataSet ds = new DataSet();
                    SqlDataAdapter sqlAdapter = new SqlDataAdapter(cmd);
                    sqlAdapter.Fill(ds, "T");

                    DataTable dt = ds.Tables["T"];
                    // A lookup by primary key should return exactly one row. Zero rows means the
                    // registration is no longer there, and that is reported to the user.
                    if (dt.Rows.Count == 1)
                    {
                        Name.Text = (string)(dt.Rows[0]["NAME"]);
                        AddressA.Text = (string)(dt.Rows[0]["ADA"]);
                        AddressB.Text = (string)(dt.Rows[0]["ADB"]);
                        City.Text = (string)(dt.Rows[0]["CITY"]);

                        // State and country come from the global settings, not from the
                        // registration row.
                        State.ID = Settings.Global.StateId;
                        State.ReadMemoryData(true);
                        Country.Text = Settings.Country.Name;

                        Pin.Text = (string)(dt.Rows[0]["PIN"]);
                        Mobile.Text = (string)(dt.Rows[0]["MOBILE"]);
                        EMail.Text = (string)(dt.Rows[0]["EMAIL"]);

                        Time.Text = "Registered on : " + ((DateTime)(dt.Rows[0]["DATE"])).ToString(Settings.Global.DateTimeFormatString);
                    }
                    else { throw (new DorlenoException("Selected Registered User is not available now !")); }
                }
                catch (Exception ex)
                {
                    WinExtension.Invalidate(this);
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(conn);
                }
            }
        }

        /// <summary>
        /// Name and mobile are checked after GetValidatedSQLText and Trim and before any connection
        /// is opened. A value of only spaces therefore stops the save with a message and no
        /// database call.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (OlUserGrid.HasRows())
            {
                bool Result = false;

                string Who = "";
                string Mob = "";

                SqlConnection conn = null;

                try
                {
                    //Get Register Id
                    int Id = 0;
                    FieldValue f = OlUserGrid.GetCurrentFieldValue("ID");
                    if (f.Present) { Id = (int)f.Value; } else { throw (new DorlenoException(ErrorStrings.DataReadError)); }

                    Who = Utility.GetValidatedSQLText(Name.Text).Trim();
                    if (string.IsNullOrEmpty(Who)) { throw (new DorlenoException("Name is empty !")); }

                    Mob = Utility.GetValidatedSQLText(Mobile.Text).Trim();
                    if (string.IsNullOrEmpty(Mob)) { throw (new DorlenoException("Mobile Number name is empty !")); }

                    conn = ConnectionString.GetConnection();

                    SqlCommand cmd = new SqlCommand("EXEC ONEX.ADDPEOPLE @OPERATOR, @SESSION, @COUNTRY, @STATE, @REGISTER, @NAME, @ADA, @ADB, @CITY, @PIN, @MOBILE, @EMAIL, @NID OUTPUT;", conn);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);

                    cmd.Parameters.AddWithValue("@COUNTRY", Settings.CountryId);
                    cmd.Parameters.AddWithValue("@STATE", Settings.StateId);

                    cmd.Parameters.AddWithValue("@REGISTER", Id);

                    cmd.Parameters.AddWithValue("@NAME", Who);
                    // The other text fields pass through GetValidatedSQLText and Trim in the same
                    // way as the name and mobile checked above.
                    cmd.Parameters.AddWithValue("@ADA", Utility.GetValidatedSQLText(AddressA.Text).Trim());
                    cmd.Parameters.AddWithValue("@ADB", Utility.GetValidatedSQLText(AddressB.Text).Trim());
                    cmd.Parameters.AddWithValue("@CITY", Utility.GetValidatedSQLText(City.Text).Trim());
                    cmd.Parameters.AddWithValue("@PIN", Utility.GetValidatedSQLText(Pin.Text).Trim());
                    cmd.Parameters.AddWithValue("@MOBILE", Utility.GetValidatedSQLText(Mobile.Text).Trim());
                    cmd.Parameters.AddWithValue("@EMAIL", Utility.GetValidatedSQLText(EMail.Text).Trim());
                    
                    cmd.Parameters.Add("@NID", SqlDbType.Int);
                    cmd.Parameters["@NID"].Direction = ParameterDirection.Output;

                    cmd.ExecuteNonQuery();
                    // Result becomes true only when ExecuteNonQuery returns without throwing. Any
                    // exception leaves it false and is shown to the user.
                    Result = true;
                }
                catch (Exception ex)
                {
                    Result = false;
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(conn);
                }

                // This runs after finally, so the connection is already closed. Who and Mob hold
                // the values that were actually sent. A saved registration gets the same
                // RepositionDelete step as a deleted one in Delete_Click.
                if (Result)
                {
                    OlUserGrid.RepositionDelete();
                    AlertBox.MessageBoxEx("Saved New User.\nName : " + Who + "\nMobile Number : " + Mob, this.Title, MessageBoxButton.OK, MessageBoxImage.Information, false);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// The confirmation shows the grid's NAME value, not the edited Name box, and a connection
        /// is opened only after the user answers Yes.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (OlUserGrid.HasRows())
            {
                bool Result = false;

                string Who = "";

                SqlConnection conn = null;

                try
                {
                    //Get Register Id
                    int Id = 0;
                    FieldValue f = OlUserGrid.GetCurrentFieldValue("ID");
                    if (f.Present) { Id = (int)f.Value; } else { throw (new DorlenoException(ErrorStrings.DataReadError)); }

                    f = OlUserGrid.GetCurrentFieldValue("NAME");
                    if (f.Present) { Who = (string)f.Value; } else { throw (new DorlenoException(ErrorStrings.DataReadError)); }

                    // Answering No leaves Result false, so nothing is changed and no message
                    // follows.
                    if (AlertBox.MessageBoxEx("Delete Registered User\n" + Who + " ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                    {
                        conn = ConnectionString.GetConnection();

                        SqlCommand cmd = new SqlCommand("EXEC ONEX.DELETEOL @OPERATOR, @SESSION, @REGISTER;", conn);
                        cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        cmd.Parameters.AddWithValue("@REGISTER", Id);

                        cmd.ExecuteNonQuery();
                        Result = true;
                    }
                }
                catch (Exception ex)
                {
                    Result = false;
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(conn);
                }

                if (Result)
                {
                    OlUserGrid.RepositionDelete();
                    AlertBox.MessageBoxEx("Deleted Registered User.\n" + Who, this.Title, MessageBoxButton.OK, MessageBoxImage.Information, false);
                }
            }

            // Focus returns to the grid on every path, including when the grid has no rows.
            PushFocus();
        }
    }
}

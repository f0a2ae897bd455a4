/*
 * Lists records from ONEX.OLADDRESS in a grid, shows the selected record's details, and lets the
 * operator either save it through ONEX.ADDPEOPLE or delete it through ONEX.DELETEOL. Window_Loaded
 * builds the grid with StartGrid and hooks GridAfterPaint, which reloads the detail fields from
 * the database after each grid paint. The grid's hidden ID column is the key that GridAfterPaint,
 * Save_Click and Delete_Click all read from the current row. Each database step opens its own
 * connection and closes it in a finally block. On success, both buttons call RepositionDelete on
 * the grid and return focus to it.
 */
namespace Dorleno.Configuration {

    using System.Windows;
    using System.Windows.Controls;

    using Microsoft.Data.SqlClient;

    using System.Data;

    public partial class OnlineUser : System.Windows.Window {

        public OnlineUser() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// If StartGrid throws, the error is shown under the window title, but focus is still
        /// pushed to the grid afterwards.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            try {
                StartGrid();
            }
            catch(System.Exception exception) {
                this.Invalidate();
                ExceptionMessage.ShowError(exception, this.Title);
            }
            PushFocus();
        }

        /// <summary>
        /// Builds two columns, then attaches a browse over ONEX.OLADDRESS. GridAfterPaint is
        /// registered before Start is called.
        /// </summary>
        public void StartGrid() {
            // The visible NAME column is the sort column and is marked to fill the grid.
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, OlUserGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Name";
            column.Footer = "";
            column.FieldName = "NAME";
            column.IsSortColumn = true;
            column.FillGrid = true;
            OlUserGrid.Columns.Add(column);

            // The hidden integer ID column is the primary key. Its FieldName "ID" must match the
            // GetCurrentFieldValue("ID") calls in the handlers below.
            column = new DGridColumn(DGridColumnType.TextBox, OlUserGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "ID";
            column.Footer = "";
            column.FieldName = "ID";
            column.IsPrimaryKey = true;
            column.Hidden = true;
            column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            OlUserGrid.Columns.Add(column);

            OlUserGrid.BrowseData = new SQLBrowse(OlUserGrid, ConnectionString.Database,
                                                  "ONEX.OLADDRESS", null, null);
            OlUserGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
            OlUserGrid.Start();
        }

        private void PushFocus() {
            OlUserGrid.Focus();
        }

        private void Exit_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// State and Country are not cleared here because GridAfterPaint sets them from settings
        /// rather than from the row.
        /// </summary>
        private void ClearFields() {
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
        /// Blanks the fields first, so an empty grid or a failed lookup leaves them empty. It then
        /// fetches the current row by its ID with a parameterised query. If the ID is absent, it
        /// throws DataReadError. Any result other than exactly one row raises the "not available"
        /// message. A NULL column makes its string cast throw, and the catch reports it; fields
        /// assigned before that point keep their values.
        /// </summary>
        private void GridAfterPaint(DGrid Grid) {
            ClearFields();
            if(OlUserGrid.HasRows()) {
                SqlConnection connection = null;
                try {
                    int register = 0;
                    FieldValue value = OlUserGrid.GetCurrentFieldValue("ID");
                    if(value.Present)
                        register = (int)value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    connection = ConnectionString.GetConnection();
                    SqlCommand command =
                        new SqlCommand(
                           "SELECT * FROM ONEX.OLADDRESS WHERE ID = @ID;",
                           connection);
                    command.Parameters.AddWithValue("@ID", register);
                    DataSet data = new DataSet();
                    SqlDataAdapter adapter = new SqlDataAdapter(command);
                    adapter.Fill(data, "T");
                    DataTable table = data.Tables["T"];
                    if(table.Rows.Count == 1) {
                        Name.Text = (string)table.Rows[0]["NAME"];
                        AddressA.Text = (string)table.Rows[0]["ADA"];
                        AddressB.Text = (string)table.Rows[0]["ADB"];
                        City.Text = (string)table.Rows[0]["CITY"];
                        // State and Country are taken from global settings, not from the fetched
                        // row.
                        State.ID = Settings.Global.StateId;
                        State.ReadMemoryData(true);
                        Country.Text = Settings.Country.Name;
                        Pin.Text = (string)table.Rows[0]["PIN"];
                        Mobile.Text = (string)table.Rows[0]["MOBILE"];
                        EMail.Text = (string)table.Rows[0]["EMAIL"];
                        // The DATE column is shown after the "Registered on : " prefix, formatted
                        // with Settings.Global.DateTimeFormatString.
                        Time.Text = "Registered on : " +
                                    ((System.DateTime)table.Rows[0]["DATE"]).ToString(Settings.Global.DateTimeFormatString);
                    }
                    else
                        throw new DorlenoException("Selected Registered User is not available now !");
                }
                catch(System.Exception exception) {
                    this.Invalidate();
                    ExceptionMessage.ShowError(exception, this.Title);
                }
                finally {
                    // This runs even when connection is still null, for example when the ID was
                    // missing and the code threw before GetConnection.
                    ConnectionString.CloseConnection(connection);
                }
            }
        }

        /// <summary>
        /// With an empty grid, this only refocuses the grid. Otherwise it passes the edited fields
        /// and the current row's ID to ONEX.ADDPEOPLE.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e) {
            if(OlUserGrid.HasRows()) {
                bool success = false;
                // name and mobile are declared outside the try so the success message after the
                // finally block can show them.
                string name = "";
                string mobile = "";
                SqlConnection connection = null;
                try {
                    int register = 0;
                    FieldValue value = OlUserGrid.GetCurrentFieldValue("ID");
                    if(value.Present)
                        register = (int)value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    // Name and mobile are required: after GetValidatedSQLText and Trim, an empty
                    // value throws, the message box shows it, and nothing is sent. The other text
                    // fields may be empty.
                    name = Utility.GetValidatedSQLText(Name.Text).Trim();
                    if(string.IsNullOrEmpty(name))
                        throw new DorlenoException("Name is empty !");
                    mobile = Utility.GetValidatedSQLText(Mobile.Text).Trim();
                    if(string.IsNullOrEmpty(mobile))
                        throw new DorlenoException("Mobile Number name is empty !");
                    connection = ConnectionString.GetConnection();
                    SqlCommand command =
                        new SqlCommand(
                            "EXEC ONEX.ADDPEOPLE @OPERATOR, @SESSION, " +
                            "@COUNTRY, @STATE, @REGISTER, @NAME, @ADA, @ADB, @CITY, @PIN, @MOBILE, @EMAIL, @NID OUTPUT;",
                            connection);
                    command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    command.Parameters.AddWithValue("@COUNTRY", Settings.CountryId);
                    command.Parameters.AddWithValue("@STATE", Settings.StateId);
                    command.Parameters.AddWithValue("@REGISTER", register);
                    command.Parameters.AddWithValue("@NAME", name);
                    command.Parameters.AddWithValue("@ADA", Utility.GetValidatedSQLText(AddressA.Text).Trim());
                    command.Parameters.AddWithValue("@ADB", Utility.GetValidatedSQLText(AddressB.Text).Trim());
                    command.Parameters.AddWithValue("@CITY", Utility.GetValidatedSQLText(City.Text).Trim());
                    command.Parameters.AddWithValue("@PIN", Utility.GetValidatedSQLText(Pin.Text).Trim());
                    command.Parameters.AddWithValue("@MOBILE", Utility.GetValidatedSQLText(Mobile.Text).Trim());
                    command.Parameters.AddWithValue("@EMAIL", Utility.GetValidatedSQLText(EMail.Text).Trim());
                    // @NID is declared as an Int output parameter to match the OUTPUT marker in
                    // the EXEC text.
                    command.Parameters.Add("@NID", SqlDbType.Int);
                    command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    command.ExecuteNonQuery();
                    // success is set only after ExecuteNonQuery returns, so a database error skips
                    // the grid reposition and the confirmation message.
                    success = true;
                }
                catch(System.Exception exception) {
                    success = false;
                    ExceptionMessage.ShowError(exception, this.Title);
                }
                finally {
                    ConnectionString.CloseConnection(connection);
                }
                if(success) {
                    OlUserGrid.RepositionDelete();
                    AlertBox.MessageBoxEx("Saved New User." + "\nName : " + name + "\nMobile Number : " + mobile,
                                          this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Reads ID and NAME from the current row; NAME is used only in the prompt and in the final
        /// message. Answering No leaves success false and connection null, so nothing is sent and
        /// the grid is not repositioned.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e) {
            if(OlUserGrid.HasRows()) {
                bool success = false;
                string name = "";
                SqlConnection connection = null;
                try {
                    int register = 0;
                    FieldValue value = OlUserGrid.GetCurrentFieldValue("ID");
                    if(value.Present)
                        register = (int)value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    value = OlUserGrid.GetCurrentFieldValue("NAME");
                    if(value.Present)
                        name = (string)value.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    if(AlertBox.MessageBoxEx("Delete Registered User\n" + name + " ?", this.Title,
                                             MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                        connection = ConnectionString.GetConnection();
                        SqlCommand command =
                            new SqlCommand(
                                "EXEC ONEX.DELETEOL @OPERATOR, @SESSION, @REGISTER;",
                                connection);
                        command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        command.Parameters.AddWithValue("@REGISTER", register);
                        command.ExecuteNonQuery();
                        success = true;
                    }
                }
                catch(System.Exception exception) {
                    success = false;
                    ExceptionMessage.ShowError(exception, this.Title);
                }
                finally {
                    ConnectionString.CloseConnection(connection);
                }
                if(success) {
                    OlUserGrid.RepositionDelete();
                    AlertBox.MessageBoxEx("Deleted Registered User." + "\n" + name, this.Title,
                                          MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            PushFocus();
        }
    }
}

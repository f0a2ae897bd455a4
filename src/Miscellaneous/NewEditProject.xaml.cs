/*
 * Lets the user create or edit one project record. On load it either fills the fields from the
 * ONEX.PROJECT row whose ID is in Params or, for a new record, sets the start date to today. Save
 * checks the name and the date order, then sends every field to the ONEX.NEWEDITPROJECT procedure.
 * On success it writes the new ID back into Params and sets Params.Done. The caller must assign
 * Params before the window loads and reads it afterwards to learn the outcome.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Printing;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditProject : System.Windows.Window
    {
        /// <summary>
        /// Shared with the caller. An ID above zero selects edit mode, and 0 means a new record.
        /// After a successful save, ID holds the saved record's ID and Done is true.
        /// </summary>
        public IOParams Params;
        /// <summary>
        /// Starts as the session's location for new records. GetData replaces it with the stored
        /// location, and Save writes back whichever value is held.
        /// </summary>
        public int Location = Settings.Location;

        public NewEditProject()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any positive ID is an existing project; zero or below opens an empty form.
                if (Params.ID > 0)
                {
                    base.Title = "Edit " + base.Title;
                    GetData();
                }
                else
                {
                    base.Title = "New " + base.Title;
                    // New projects default their start date to today, with the time stripped.
                    Started.OriginalDate = DateTime.Now.GetJustDate();
                }
            }
            catch (Exception x)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(x, base.Title);
            }
            // Runs after the try, so the name field gets focus even when loading failed.
            ProjectName.Focus();
        }

        /// <summary>
        /// Loads the project row into the controls. Errors are shown here rather than thrown back
        /// to Window_Loaded.
        /// </summary>
        public void GetData()
        {
            SqlConnection connection = null;
            try
            {
                connection = ConnectionString.GetConnection();
                SqlCommand command = new SqlCommand("SELECT * FROM ONEX.PROJECT WHERE ID = @ID;", connection);
                command.Parameters.AddWithValue("@ID", Params.ID);
                DataSet dataSet = new DataSet();
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                adapter.Fill(dataSet, "T");
                DataTable dataTable = dataSet.Tables["T"];
                // Exactly one row is expected because ID is the lookup key. Zero rows means the
                // project is gone and is reported as unavailable.
                if (dataTable.Rows.Count == 1)
                {
                    ProjectName.Text = (string)dataTable.Rows[0]["NAME"];
                    // Nullable date columns are copied only when present, so an absent date leaves
                    // its picker untouched.
                    if (dataTable.Rows[0]["STARTED"] != DBNull.Value) Started.OriginalDate = (DateTime)dataTable.Rows[0]["STARTED"];
                    if (dataTable.Rows[0]["PROJECTED"] != DBNull.Value) Projected.OriginalDate = (DateTime)dataTable.Rows[0]["PROJECTED"];
                    if (dataTable.Rows[0]["ENDED"] != DBNull.Value) Ended.OriginalDate = (DateTime)dataTable.Rows[0]["ENDED"];
                    this.Location = (int)dataTable.Rows[0]["LOCATION"];
                    // The location name is looked up from the ID just read, so Location must be
                    // assigned first.
                    LName.Text = InventoryLocation.GetLocation(this.Location);
                    Description.Text = (string)dataTable.Rows[0]["DESCRIPTION"];
                    People.ID = (int)dataTable.Rows[0]["PEOPLE"];
                    // People.ID is set before ReadData so the selector reads for that ID.
                    People.ReadData();
                }
                else
                {
                    throw new DorlenoException("Selected Project\nis not available now !");
                }
            }
            catch (Exception x)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(x, base.Title);
            }
            finally
            {
                // Runs on success and failure alike; connection is still null here if
                // GetConnection threw.
                ConnectionString.CloseConnection(connection);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Cancel_Click(Object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(Object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection connection = null;
                try
                {
                    // Name and description go through Utility.GetValidatedSQLText and are trimmed,
                    // so a name of only spaces counts as empty.
                    String name = Utility.GetValidatedSQLText(ProjectName.Text).Trim();
                    if (string.IsNullOrEmpty(name)) throw new DorlenoException("Name is empty !");
                    String description = Utility.GetValidatedSQLText(Description.Text).Trim();
                    // Date order is checked only when both a start and a finish date are set. The dates
                    // are compared as whole days, so finishing on the start day passes.
                    if (Started.Date.HasValue && Ended.Date.HasValue)
                    {
                        if (Started.Date.Value.Date.GetJustDate() > Ended.Date.Value.Date.GetJustDate())
                        {
                            throw new DorlenoException("Date Finished is invalid !");
                        }
                    }
                    // The connection is opened only after every input check has passed, so a
                    // rejected form never reaches the database.
                    connection = ConnectionString.GetConnection();
                    SqlCommand cmd = new SqlCommand("EXEC ONEX.NEWEDITPROJECT @OPERATOR, @SESSION, @ID, @NAME, @LOCATION, @STARTED, @PROJECTED, @ENDED, @DESCRIPTION, @PEOPLE, @NID OUTPUT; ", connection);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@NAME", name);
                    cmd.Parameters.AddWithValue("@LOCATION", this.Location);
                    // Each empty date is sent as DBNull so the column is stored as NULL rather
                    // than as some default date.
                    if (Started.Date.HasValue) cmd.Parameters.AddWithValue("@STARTED", Started.Date.Value.Date.GetJustDate());
                    else cmd.Parameters.AddWithValue("@STARTED", DBNull.Value);
                    if (Projected.Date.HasValue) cmd.Parameters.AddWithValue("@PROJECTED", Projected.Date.Value.Date.GetJustDate());
                    else cmd.Parameters.AddWithValue("@PROJECTED", DBNull.Value);
                    if (Ended.Date.HasValue) cmd.Parameters.AddWithValue("@ENDED", Ended.Date.Value.Date.GetJustDate());
                    else cmd.Parameters.AddWithValue("@ENDED", DBNull.Value);
                    cmd.Parameters.AddWithValue("@DESCRIPTION", description);
                    cmd.Parameters.AddWithValue("@PEOPLE", People.ID);
                    // @NID is output-only and receives the ID of the record the procedure saved.
                    cmd.Parameters.Add("@NID", SqlDbType.Int);
                    cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();
                    // Only a new record takes the returned ID; an edit keeps its own.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)cmd.Parameters["@NID"].Value;
                    }
                    // Set only after the procedure ran without an exception. The check below uses
                    // it to decide whether to close or keep the form open.
                    Params.Done = true;
                }
                catch (Exception x)
                {
                    ExceptionMessage.ShowError(x, base.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(connection);
                }
                // On failure the dialog stays open with the user's input intact and focus back on
                // the name.
                if (Params.Done)
                {
                    this.Close();
                }
                else
                {
                    ProjectName.Focus();
                }
            }
        }
    }
}

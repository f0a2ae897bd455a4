/*
 * Lets the user create or edit a client work order: a name, a client identifier, a mobile number,
 * three dates, a location, notes and a linked person. On load it reads the ONEX.WORKORDER row for
 * Params.ID or, for a new order, sets the start date to today. Save requires a name and a client
 * identifier with no spaces, and checks that the finish date is not before the start. It then
 * passes the fields, together with the session's financial year, state and country, to
 * ONEX.NEWEDITWORKORDER. The new ID and a Done flag go back to the caller through Params.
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
    public partial class NewEditWorkOrder : System.Windows.Window
    {
        /// <summary>
        /// Must be set by the caller before the window loads. ID 0 means a new order; after a
        /// successful save, ID holds the saved order and Done is true.
        /// </summary>
        public IOParams Params;
        /// <summary>
        /// Defaults to the session location for new orders and is replaced by the stored value on
        /// edit. Save sends whichever value is held.
        /// </summary>
        public int Location = Settings.Location;

        public NewEditWorkOrder()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // A positive ID loads the existing order; otherwise the form starts empty.
                if (Params.ID > 0)
                {
                    base.Title = "Edit " + base.Title;
                    GetData();
                }
                else
                {
                    base.Title = "New " + base.Title;
                    Started.OriginalDate = DateTime.Now.GetJustDate();
                }
            }
            catch (Exception x)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(x, base.Title);
            }
            // Focus goes to the name even when loading failed, because the catch above does not
            // return.
            WOName.Focus();
        }

        /// <summary>
        /// Loads the work order row into the controls. Errors are shown here rather than thrown
        /// back to Window_Loaded.
        /// </summary>
        public void GetData()
        {
            SqlConnection connection = null;
            try
            {
                connection = ConnectionString.GetConnection();
                SqlCommand command = new SqlCommand("SELECT * FROM ONEX.WORKORDER WHERE ID = @ID;", connection);
                command.Parameters.AddWithValue("@ID", Params.ID);
                DataSet dataSet = new DataSet();
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                adapter.Fill(dataSet, "T");
                DataTable dataTable = dataSet.Tables["T"];
                // Zero rows means the order no longer exists, and this is reported to the user
                // instead of leaving an empty form.
                if (dataTable.Rows.Count == 1)
                {
                    WOName.Text = (string)dataTable.Rows[0]["NAME"];
                    ClientId.Text = (string)dataTable.Rows[0]["CLIENTID"];
                    Mobile.Text = (string)dataTable.Rows[0]["MOBILE"];
                    Number.Text = (string)dataTable.Rows[0]["NUMBER"];
                    // Nullable date columns are copied only when present, so an absent date leaves
                    // its picker untouched.
                    if (dataTable.Rows[0]["STARTED"] != DBNull.Value) Started.OriginalDate = (DateTime)dataTable.Rows[0]["STARTED"];
                    if (dataTable.Rows[0]["PROJECTED"] != DBNull.Value) Projected.OriginalDate = (DateTime)dataTable.Rows[0]["PROJECTED"];
                    if (dataTable.Rows[0]["ENDED"] != DBNull.Value) Ended.Date = (DateTime)dataTable.Rows[0]["ENDED"];
                    this.Location = (int)dataTable.Rows[0]["LOCATION"];
                    // Location must be read before its display name is looked up.
                    LName.Text = InventoryLocation.GetLocation(this.Location);
                    // The NOTES column fills the Description box, which Save sends back as
                    // @DESCRIPTION.
                    Description.Text = (string)dataTable.Rows[0]["NOTES"];
                    People.ID = (int)dataTable.Rows[0]["PEOPLE"];
                    // ID is assigned before ReadData so the selector reads for that ID.
                    People.ReadData();
                }
                else
                {
                    throw new DorlenoException("Selected\nWork Order\nis not available now !");
                }
            }
            catch (Exception x)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(x, base.Title);
            }
            finally
            {
                // connection is still null here if GetConnection threw.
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
                    // Text fields pass through Utility.GetValidatedSQLText and are trimmed, so
                    // input of only spaces counts as empty.
                    String name = Utility.GetValidatedSQLText(WOName.Text).Trim();
                    if (string.IsNullOrEmpty(name)) throw new DorlenoException("Name is empty !");
                    String clientId = Utility.GetValidatedSQLText(ClientId.Text).Trim();
                    // The error message names the field using Settings.ClientID.
                    if (string.IsNullOrEmpty(clientId)) throw new DorlenoException(Settings.ClientID + " is empty !");
                    // Trimming has already removed outer spaces, so this rejects only inner ones,
                    // such as "AB 12".
                    if(clientId.IndexOf(" ") >= 0)
                    {
                        throw new DorlenoException(Settings.ClientID + " : " + clientId + "\nSpace is not allowed !");
                    }
                    String description = Utility.GetValidatedSQLText(Description.Text).Trim();
                    // Dates are compared as whole days, and only when both dates exist;
                    // finishing on the start day is accepted.
                    if (Ended.Date.HasValue && Started.Date.HasValue)
                    {
                        if (Started.Date.Value.Date.GetJustDate() > Ended.Date.Value.Date.GetJustDate())
                        {
                            throw new DorlenoException("Date Finished is invalid !");
                        }
                    }
                    // All checks run before the connection opens, so rejected input never reaches
                    // the database.
                    connection = ConnectionString.GetConnection();
                    SqlCommand cmd = new SqlCommand("EXEC ONEX.NEWEDITWORKORDER @OPERATOR, @SESSION, @FINYEAR, @ID, @NAME, @CLIENTID, @MOBILE, @LOCATION, @STARTED, @PROJECTED, @ENDED, @DESCRIPTION, @STATE, @COUNTRY, @PEOPLE, @NID OUTPUT; ", connection);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    // The financial year, state and country come from Settings, not from the form.
                    cmd.Parameters.AddWithValue("@FINYEAR", Settings.FinYear);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@NAME", name);
                    cmd.Parameters.AddWithValue("@CLIENTID", clientId);
                    cmd.Parameters.AddWithValue("@MOBILE", Utility.GetValidatedSQLText(Mobile.Text).Trim());
                    cmd.Parameters.AddWithValue("@LOCATION", this.Location);
                    // Empty dates are sent as DBNull so the stored column is NULL.
                    if (Started.Date.HasValue) cmd.Parameters.AddWithValue("@STARTED", Started.Date.Value.Date.GetJustDate());
                    else cmd.Parameters.AddWithValue("@STARTED", DBNull.Value);
                    if (Projected.Date.HasValue) cmd.Parameters.AddWithValue("@PROJECTED", Projected.Date);
                    else cmd.Parameters.AddWithValue("@PROJECTED", DBNull.Value);
                    if (Ended.Date.HasValue) cmd.Parameters.AddWithValue("@ENDED", Ended.Date.Value.Date.GetJustDate());
                    else cmd.Parameters.AddWithValue("@ENDED", DBNull.Value);
                    cmd.Parameters.AddWithValue("@DESCRIPTION", description);
                    cmd.Parameters.AddWithValue("@STATE", Settings.StateId);
                    cmd.Parameters.AddWithValue("@COUNTRY", Settings.CountryId);
                    cmd.Parameters.AddWithValue("@PEOPLE", People.ID);
                    // @NID is output-only and receives the ID of the saved order.
                    cmd.Parameters.Add("@NID", SqlDbType.Int);
                    cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();
                    // Only a new order takes the returned ID; an edit keeps its own.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)cmd.Parameters["@NID"].Value;
                    }
                    // Reached only if the procedure ran without an exception. The check below uses
                    // it to close or keep the form.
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
                // A failed save keeps the dialog open with the user's input intact so it can be
                // corrected.
                if (Params.Done)
                {
                    this.Close();
                }
                else
                {
                    WOName.Focus();
                }
            }
        }
    }
}

/*
 * A dialog that creates or edits one location and reports back through the caller's Params. An ID
 * above zero loads the row with GetData and then lets the work series, job series and account
 * controls read their data. Otherwise the state and TIN are filled from settings. Save sends every
 * field to ONEX.NEWEDITLOCATION, which returns a new ID through an output parameter. Params.Done
 * and Params.ID are what the caller reads after the dialog closes.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Locations
{

    public partial class NewEditLocation : Window
    {
        /// <summary>
        /// Must be assigned before the window is shown, because Window_Loaded and Save_Click read
        /// it without a null check.
        /// </summary>
        public IOParams Params;

        public NewEditLocation()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Country.Text = Settings.Global.CountryName;
                // GetData assigns the IDs of WOSeries, JobSeries and Account before their ReadData
                // calls, so this order is required. Any ReadData failure invalidates the window,
                // which blocks Save_Click.
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    GetData();
                    if (WOSeries.ReadData() == false)
                    {
                        this.Invalidate();
                    }
                    if (JobSeries.ReadData() == false)
                    {
                        this.Invalidate();
                    }
                    if (Account.ReadData() == false)
                    {
                        this.Invalidate();
                    }
                }
                else
                {
                    Title = "New " + Title;
                    State.ID = Settings.StateId;
                    Tin.Text = Settings.Global.TIN;
                    Notice.Visibility = Visibility.Visible;
                    // Widens the notice to span the caption and name fields plus a 12-unit margin.
                    Notice.Width = LCaption.ActualWidth + LName.ActualWidth + 12;
                }
                // Runs after either branch has set State.ID, so the state control loads with the
                // right selection.
                State.ReadMemoryData(true);
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            State.Focus();
        }

        public void GetData()
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                string Query = "SELECT * FROM ONEX.LOCATION WHERE ID = @ID;";
                SqlCommand Command = new SqlCommand(Query, Connection);
                Command.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ds = new DataSet();
                SqlDataAdapter sda = new SqlDataAdapter(Command);
                sda.Fill(ds, "T");
                DataTable Table = ds.Tables["T"];
                // Exactly one row is expected. Zero rows means the location no longer exists. The
                // direct casts below throw if a column holds DBNull, and the catch then
                // invalidates the window.
                if (Table.Rows.Count == 1)
                {
                    LID.Text = Params.ID.ToString();
                    State.ID = (int)Table.Rows[0]["STATE"];
                    Tin.Text = (string)Table.Rows[0]["TIN"];
                    LName.Text = (string)Table.Rows[0]["NAME"];
                    WOSeries.ID = (int)Table.Rows[0]["WORKSERIES"];
                    JobSeries.ID = (int)Table.Rows[0]["JOBSERIES"];
                    Account.ID = (int)Table.Rows[0]["PAYMENT"];
                    LCode.Text = (string)Table.Rows[0]["CODE"];
                }
                else
                {
                    throw new DorlenoException("Selected Inventory Location\nis not available now !");
                }
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Connection = null;
                try
                {
                    // The name is validated and trimmed first, so a name of only spaces is
                    // rejected before a connection is opened.
                    string NameTxt = Utility.GetValidatedSQLText(LName.Text).Trim();
                    if (string.IsNullOrEmpty(NameTxt))
                    {
                        throw new DorlenoException("Name is empty !");
                    }
                    Connection = ConnectionString.GetConnection();
                    string Query = "EXEC ONEX.NEWEDITLOCATION @OPERATOR, @SESSION, @ID, @STATE, @TIN, @NAME, @CODE, @WORKSERIES, @JOBSERIES, @PAYMENT, @LOCATIONS, @NID OUTPUT; ";
                    SqlCommand Command = new SqlCommand(Query, Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", Params.ID);
                    Command.Parameters.AddWithValue("@STATE", State.ID);
                    Command.Parameters.AddWithValue("@TIN", Utility.GetValidatedSQLText(Tin.Text).Trim());
                    Command.Parameters.AddWithValue("@NAME", NameTxt);
                    Command.Parameters.AddWithValue("@CODE", Utility.GetValidatedSQLText(LCode.Text).Trim());
                    Command.Parameters.AddWithValue("@WORKSERIES", WOSeries.ID);
                    Command.Parameters.AddWithValue("@JOBSERIES", JobSeries.ID);
                    Command.Parameters.AddWithValue("@PAYMENT", Account.ID);
                    // The configured location count is sent only for non-subscription installs;
                    // subscriptions send 0.
                    Command.Parameters.AddWithValue("@LOCATIONS", Settings.IsSubscription == false ? Settings.LocationCount : 0);
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    // A new record takes its ID from the @NID output. An edit keeps the ID it was
                    // opened with.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)Command.Parameters["@NID"].Value;
                    }
                    // This line is reached only when the procedure call did not throw, so Done
                    // marks a completed save.
                    Params.Done = true;
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                // On success the dialog closes. On failure it stays open and focus returns to the
                // name field.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    LName.Focus();
                }
            }
        }
    }
}

/*
 * One dialog both adds and edits a location, chosen by Params.ID. A positive ID loads that row
 * from ONEX.LOCATION into the fields. ID 0 starts a new location with the state and TIN taken from
 * the settings and shows the notice. Save checks the name, then calls the ONEX.NEWEDITLOCATION
 * procedure with the current ID, where 0 means insert. On success it writes the new key back to
 * Params.ID and sets Params.Done, which the calling window uses to reposition its grid.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Dorleno.Locations
{
    public partial class NewEditLocation : Window
    {
        /// <summary>
        /// The caller must set this before showing the dialog. ID is its input and also an output
        /// for new rows; Done is set only after a successful save.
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
                if (Params.ID > 0)
                {
                    this.Title = "Edit " + this.Title;
                    GetData();
                    
                    // The series and account boxes read their data only after GetData has set
                    // their IDs. Any read that fails marks the window invalid, and Save checks
                    // IsValid before it saves.
                    if(!WOSeries.ReadData()) this.Invalidate();
                    if (!JobSeries.ReadData()) this.Invalidate();
                    if (!Account.ReadData()) this.Invalidate();
                }
                else
                {
                    this.Title = "New " + this.Title;
                    // A new location starts with the state and TIN from the settings.
                    State.ID = Settings.StateId;
                    Tin.Text = Settings.Global.TIN;
                    Notice.Visibility = System.Windows.Visibility.Visible;

                    // The notice is sized to the ID caption plus the name field plus 12, using
                    // their widths at load time.
                    Notice.Width = LCaption.ActualWidth + LName.ActualWidth + 12;
                }
                // This runs in both modes, after State.ID has been set by GetData or from the
                // settings.
                State.ReadMemoryData(true);
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            State.Focus();
        }

        public void GetData()
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Cmd = new SqlCommand("SELECT * FROM ONEX.LOCATION WHERE ID = @ID;", Connection);
                Cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet Data = new DataSet();
                SqlDataAdapter Da = new SqlDataAdapter(Cmd);
                Da.Fill(Data, "T");

                DataTable Table = Data.Tables["T"];
                // Exactly one row is required; zero rows means the location no longer exists,
                // which is reported as unavailable.
                if (Table.Rows.Count == 1)
                {
                    LID.Text = Params.ID.ToString();
                    // A database NULL in any of these columns makes its cast throw, and the catch
                    // below reports the error.
                    State.ID = (int)Table.Rows[0]["STATE"];
                    Tin.Text = (String)Table.Rows[0]["TIN"];
                    LName.Text = (String)Table.Rows[0]["NAME"];
                    WOSeries.ID = (int)Table.Rows[0]["WORKSERIES"];
                    JobSeries.ID = (int)Table.Rows[0]["JOBSERIES"];
                    Account.ID = (int)Table.Rows[0]["PAYMENT"];
                    LCode.Text = (String)Table.Rows[0]["CODE"];
                }
                else
                    throw new DorlenoException("Selected Inventory Location\nis not available now !");
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Connection = null;
                try
                {
                    // The name is checked and trimmed before the test, so a name of only spaces
                    // counts as empty and is refused before any connection opens.
                    String LocName = Utility.GetValidatedSQLText(LName.Text).Trim();
                    if (String.IsNullOrEmpty(LocName))
                    {
                        throw (new DorlenoException("Name is empty !"));
                    }

                    Connection = ConnectionString.GetConnection();
                    
                    // The procedure inserts when @ID is 0 and updates otherwise; @NID returns the
                    // key it used.
                    SqlCommand Cmd = new SqlCommand("EXEC ONEX.NEWEDITLOCATION @OPERATOR, @SESSION, @ID, @STATE, @TIN, @NAME, @CODE, @WORKSERIES, @JOBSERIES, @PAYMENT, @LOCATIONS, @NID OUTPUT; ", Connection);
                    Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cmd.Parameters.AddWithValue("@ID", Params.ID);
                    Cmd.Parameters.AddWithValue("@STATE", State.ID);
                    Cmd.Parameters.AddWithValue("@TIN", Utility.GetValidatedSQLText(Tin.Text).Trim()); 
                    Cmd.Parameters.AddWithValue("@NAME", LocName);
                    Cmd.Parameters.AddWithValue("@CODE", Utility.GetValidatedSQLText(LCode.Text).Trim());
                    Cmd.Parameters.AddWithValue("@WORKSERIES", WOSeries.ID);
                    Cmd.Parameters.AddWithValue("@JOBSERIES", JobSeries.ID);
                    Cmd.Parameters.AddWithValue("@PAYMENT", Account.ID);
                    // Subscriptions send 0 here; otherwise the licensed location count is passed
                    // to the procedure.
                    Cmd.Parameters.AddWithValue("@LOCATIONS", Settings.IsSubscription ? 0 : Settings.LocationCount);
                	Cmd.Parameters.Add("@NID", SqlDbType.Int); 
                	Cmd.Parameters["@NID"].Direction = ParameterDirection.Output; 
                	Cmd.ExecuteNonQuery();

                    // Only a new row takes its key from @NID, and an edit keeps the ID it was
                    // opened with.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)Cmd.Parameters["@NID"].Value;
                    }

                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                // The dialog closes only after a successful save; otherwise focus returns to the
                // name field for correction.
                if (Params.Done)
                {
                    this.Close();
                }
                else LName.Focus();
            }
        }
    }
}

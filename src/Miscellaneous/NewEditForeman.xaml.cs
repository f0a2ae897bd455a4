/*
 * Adds or edits one foreman, who belongs to a location chosen through a separate modal selection
 * window. The Location field starts as Settings.Location and is replaced by the stored value when
 * an existing foreman is loaded. It is replaced again whenever the user confirms a choice in the
 * selector, and Save sends whatever it holds at that moment. New records get their generated ID
 * copied back into Params, and Params.Done tells the caller a save succeeded.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;
using Microsoft.Data.SqlClient;
using Dorleno.Locations;

namespace Dorleno.Miscellaneous
    {
    public partial class NewEditForeman : System.Windows.Window
        {
        public IOParams Params;
        /// <summary>
        /// The location ID sent on save; it is initialised when the window object is created,
        /// before the constructor body and any load.
        /// </summary>
        public int Location = Settings.Location;

        public NewEditForeman()
            {
            InitializeComponent();
            CommonProperties.SetWindowProperties (this);
            }

        #region EVENTS
        private void Window_Loaded(object sender, RoutedEventArgs e)
            {
            try 
                {
                if (Params.ID > 0)
                    {
                    Title = "Edit " + Title;
                    GetData();
                    }
                else
                    {
                    Title = "New " + Title;
                    }
                }
            catch (Exception Ex)
                {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
                }
            Foreman.Focus();
            }
        #endregion
        
        #region CONTROL EVENTS
        /// <summary>
        /// Mouse handler that opens the location selector.
        /// </summary>
        private void Change_Location (object sender, MouseButtonEventArgs e) { GetLocation(); }
        #endregion
        
        #region METHODS
        /// <summary>
        /// The selector receives the current Location as its starting ID, runs modally with this
        /// window as owner, and writes its result into the same ReturnValue object.
        /// </summary>
        private void GetLocation ()
            {
            ReturnValue RetParams = new ();
            LocationSelection LS = new ();
            RetParams.ID = Location;
            LS.RetParams = RetParams;
            LS.Owner = this;
            LS.ShowDialog();
            // A cancelled selection leaves both the ID and the displayed name unchanged.
            if (!RetParams.Cancelled)
                SetLocation(RetParams);
            }

        /// <summary>
        /// Updates the ID and the label together, so the name shown always matches the ID that Save
        /// will send.
        /// </summary>
        public void SetLocation (ReturnValue R)
            {
            Location = R.ID;
            LocationName.Text = R.Name;
            }

        public void GetData()
            {
            SqlConnection cn = null;
            try
                {
                cn = ConnectionString.GetConnection();
                // The location's name comes back in the same query as LNAME, computed by
                // ONEX.GETLOCATION from the row's LOCATION.
                SqlCommand Cm = new("SELECT *, ONEX.GETLOCATION(LOCATION) AS LNAME FROM ONEX.FOREMAN WHERE ID = @ID;", cn);
                Cm.Parameters.AddWithValue("@ID", Params.ID);
                DataSet DS = new ();
                SqlDataAdapter DA = new (Cm);
                DA.Fill(DS, "T");
                DataTable DT = DS.Tables["T"];
                if (DT.Rows.Count == 1)
                    {
                    Foreman.Text = (string)DT.Rows[0]["NAME"];
                    // Overwrites the Settings.Location default with the foreman's stored location.
                    Location = (int)DT.Rows[0]["LOCATION"];
                    LocationName.Text = (string)DT.Rows[0]["LNAME"];
                    }
                else 
                    throw new DorlenoException("Selected Foreman is not available now !");
                }
            catch (Exception Ex)
                {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
                }
            finally
                {
                ConnectionString.CloseConnection(cn);
                }
            }
        #endregion
        
        #region CONTROL EVENTS
        private void Window_Close(object sender, MouseButtonEventArgs e) { Close(); }
        private void Cancel_Click(object sender, RoutedEventArgs e) { Close(); }
        private void Save_Click(object sender, RoutedEventArgs e)
            {
            if (WinExtension.IsValid(this))
                {
                SqlConnection cn = null;
                try
                    {
                    string Name = Utility.GetValidatedSQLText(Foreman.Text).Trim();
                    if (string.IsNullOrEmpty(Name)) 
                        throw new DorlenoException("Name is empty !");
                    cn = ConnectionString.GetConnection();
                    SqlCommand Cm = new("EXEC ONEX.NEWEDITFOREMAN @OPERATOR, @SESSION, @ID, @NAME, @LOCATION, @NID OUTPUT; ", cn);
                    Cm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cm.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cm.Parameters.AddWithValue("@ID", Params.ID);
                    Cm.Parameters.AddWithValue("@NAME", Name);
                    Cm.Parameters.AddWithValue("@LOCATION", Location);
                    Cm.Parameters.Add("@NID", SqlDbType.Int);
                    Cm.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Cm.ExecuteNonQuery();
                    // Only a new foreman takes the @NID output: ID 0 with an @NID of 33 leaves
                    // Params.ID at 33.
                    if (Params.ID == 0)
                        Params.ID = (int)Cm.Parameters["@NID"].Value;
                    // Reached only when the procedure returns. Otherwise Done keeps the caller's
                    // value and focus returns to the name box.
                    Params.Done = true;
                    }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
                finally { ConnectionString.CloseConnection(cn); }
                if (Params.Done) Close();
                else Foreman.Focus();
                }
            }
        #endregion
        }
    }

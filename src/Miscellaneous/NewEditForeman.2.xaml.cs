/*
 * Shows a dialog to add or edit one foreman with a name and a location. The location starts as
 * Settings.Location. GetData replaces it with the stored value when an existing record loads, and
 * the user can change it through a modal LocationSelection dialog. Save_Click sends the name and
 * the current Location to a stored procedure that covers both new and edit. For a new record it
 * copies the returned key into Params, then sets Params.Done and closes.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using Dorleno;
using Dorleno.Locations;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for NewEditForeman.xaml
    /// </summary>
    public partial class NewEditForeman : Window
    {
        #region  Properties & Declarations

        /// <summary>
        /// Must be set before the window loads: ID picks new (0) or edit mode and receives the new
        /// key after a save.
        /// </summary>
        public IOParams Params;

        // VARIABLES

        public int Location = Settings.Location;

        #endregion

        public NewEditForeman()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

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
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            Foreman.Focus();
        }

        /// <summary>
        /// Mouse handler that opens the location picker.
        /// </summary>
        private void Change_Location(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GetLocation();
        }

        private void GetLocation()
        {
            ReturnValue retValue = new();

            LocationSelection RSelection = new();

            // The current location is passed in as the starting selection.
            retValue.ID = Location;

            RSelection.RetParams = retValue;
            RSelection.Owner = this;
            // The dialog is modal, and its result is read from retValue after ShowDialog returns.
            RSelection.ShowDialog();

            // A cancelled selection leaves Location and the shown name unchanged.
            if (!retValue.Cancelled)
            {
                SetLocation(retValue);
            }
        }

        /// <summary>
        /// Sets the ID used on save and the name shown on screen together, so the two stay in step.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        public void GetData()
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = ConnectionString.GetConnection();

                // CREATE COMMAND OBJECT
                SqlCommand myCommand = new("SELECT *, ONEX.GETLOCATION(LOCATION) AS LNAME FROM ONEX.FOREMAN WHERE ID = @ID;", myConnection);
                myCommand.Parameters.AddWithValue("@ID", Params.ID);

                // FILL IN VALUES OBTAINED BY COMMAND OBJECT TO BE SET IN A DATASET
                DataSet myDataSet = new();
                SqlDataAdapter myAdapter = new(myCommand);
                // The query also returns the location name as LNAME, so one round trip supplies
                // both the location ID and its label.
                myAdapter.Fill(myDataSet, "T");

                // CREATE A DATASET AFTER ALL THE ROWS OF TABLE T ARE STORED IN IT
                DataTable myDataTable = myDataSet.Tables["T"];

                // Exactly one row is required; otherwise the error below is raised and shown.
                if (myDataTable.Rows.Count == 1)
                {
                    Foreman.Text = (string)myDataTable.Rows[0]["NAME"];
                    // Overwrites the Settings.Location default with the stored location, and LNAME
                    // supplies its displayed name.
                    Location = (int)myDataTable.Rows[0]["LOCATION"];
                    LocationName.Text = (string)myDataTable.Rows[0]["LNAME"];
                }
                else
                {
                    throw new DorlenoException("Selected Foreman is not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(myConnection);
            }
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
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
                SqlConnection myConnection = null;

                try
                {
                    string S;

                    // The name is trimmed after validation, so a name of only spaces is rejected.
                    S = Utility.GetValidatedSQLText(Foreman.Text).Trim();

                    if (string.IsNullOrEmpty(S))
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    myConnection = ConnectionString.GetConnection();

                    string sql = "EXEC ONEX.NEWEDITFOREMAN @OPERATOR, @SESSION, @ID, @NAME, @LOCATION, @NID OUTPUT; ";

                    // CREATE COMMAND OBJECT
                    SqlCommand myCommand = new(sql, myConnection);

                    // SET PARAMETERS
                    myCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    myCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                    myCommand.Parameters.AddWithValue("@ID", Params.ID);
                    myCommand.Parameters.AddWithValue("@NAME", S);
                    // Location holds whatever was set last: the default, the loaded value or the
                    // picker's choice.
                    myCommand.Parameters.AddWithValue("@LOCATION", Location);
                    myCommand.Parameters.Add("@NID", SqlDbType.Int);
                    myCommand.Parameters["@NID"].Direction = ParameterDirection.Output;

                    myCommand.ExecuteNonQuery();

                    // @NID supplies the key for a new foreman; an edit keeps its ID.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)myCommand.Parameters["@NID"].Value;
                    }

                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(myConnection);
                }

                // On failure the window stays open and focus returns to the name field.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    Foreman.Focus();
                }
            }
        }
    }
}

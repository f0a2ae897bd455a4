/*
 * Shows a dialog to add or edit one despatch address. Window_Loaded always shows the global
 * country name. It then either loads the record for a positive Params.ID through ReadData or
 * presets the state to the global default. Save_Click requires a non-empty name and sends every
 * field plus the state ID to one stored procedure that covers both new and edit. It copies the new
 * key back into Params for a new record and sets Params.Done, and the window closes only after a
 * successful save.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using Dorleno;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for NewEditDespatch.xaml
    /// </summary>
    public partial class NewEditDespatch : Window
    {
        #region  Properties & Declarations

        /// <summary>
        /// Read by Window_Loaded and Save_Click, so it must be set before the window is shown;
        /// Save_Click writes ID and Done back into it.
        /// </summary>
        public IOParams Params { get; set; }

        #endregion

        public NewEditDespatch()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The country comes from global settings in both modes and is neither read from
                // the record nor sent on save.
                Country.Text = Settings.Global.CountryName;

                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    ReadData();
                }
                else
                {
                    Title = "New " + Title;

                    // A new address starts with the default state from global settings, and State
                    // gets its ID before ReadMemoryData is called.
                    State.ID = Settings.Global.StateId;
                    State.ReadMemoryData(true);
                }
            }

            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            // Runs after the catch, so the name field gets focus even if loading failed.
            DespatchName.Focus();
        }

        /// <summary>
        /// ReadData reports its own errors, so the catch in Window_Loaded does not see them, and
        /// the window stays open with any fields filled so far.
        /// </summary>
        public void ReadData()
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = ConnectionString.GetConnection();

                // CREATE COMMAND OBJECT
                SqlCommand myCommand = new("SELECT * FROM ONEX.DESPATCH WHERE ID = @ID", myConnection);
                myCommand.Parameters.AddWithValue("@ID", Params.ID);

                // FILL IN VALUES OBTAINED BY COMMAND OBJECT TO BE SET IN A DATASET
                DataSet myDataSet = new();
                SqlDataAdapter myAdapter = new(myCommand);
                myAdapter.Fill(myDataSet, "T");

                // CREATE A DATASET AFTER ALL THE ROWS OF TABLE T ARE STORED IN IT
                DataTable myDataTable = myDataSet.Tables["T"];

                // Exactly one matching row is needed; no row or several rows raise the error
                // below.
                if (myDataTable.Rows.Count == 1)
                {
                    DataRow dr = myDataTable.Rows[0];

                    // Each column is cast directly to string or int, so a DBNull value stops the
                    // fill at that field and is reported by the catch.
                    DespatchName.Text = (string)dr["NAME"];
                    Company.Text = (string)dr["COMPANY"];
                    AddressA.Text = (string)dr["ADDRESSA"];
                    AddressB.Text = (string)dr["ADDRESSB"];
                    City.Text = (string)dr["CITY"];
                    // The state is stored as an integer ID; setting it and then calling
                    // ReadMemoryData follows the same order as the new-record path.
                    State.ID = (int)dr["STATE"];
                    State.ReadMemoryData(true);
                    Pin.Text = (string)dr["PIN"];
                    Phone.Text = (string)dr["PHONE"];
                    Mobile.Text = (string)dr["MOBILE"];
                    EMail.Text = (string)dr["EMAIL"];
                    Tin.Text = (string)dr["TIN"];
                    PAN.Text = (string)dr["PAN"];
                }
                else
                {
                    throw new DorlenoException("Selected Despatch Address is not available now !");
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

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection myConnection = null;

                try
                {
                    // Only the name is required, and it is checked after validation and trimming,
                    // so spaces alone count as empty.
                    string S = Utility.GetValidatedSQLText(DespatchName.Text).Trim();

                    if (string.IsNullOrEmpty(S))
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    myConnection = ConnectionString.GetConnection();

                    string sql = "EXEC ONEX.NEWEDITDESPATCH @OPERATOR, @SESSION, @ID, @NAME, @COMPANY, @ADDRESSA, @ADDRESSB, @CITY, @STATE, @PIN, @PHONE, @MOBILE, @EMAIL, @TIN, @PAN, @NID OUTPUT;";

                    // CREATE COMMAND OBJECT

                    SqlCommand myCommand = new(sql, myConnection);

                    // SET PARAMETERS

                    myCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    myCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                    myCommand.Parameters.AddWithValue("@ID", Params.ID);
                    myCommand.Parameters.AddWithValue("@NAME", S);
                    myCommand.Parameters.AddWithValue("@COMPANY", Utility.GetValidatedSQLText(Company.Text).Trim());
                    myCommand.Parameters.AddWithValue("@ADDRESSA", Utility.GetValidatedSQLText(AddressA.Text).Trim());
                    myCommand.Parameters.AddWithValue("@ADDRESSB", Utility.GetValidatedSQLText(AddressB.Text).Trim());
                    myCommand.Parameters.AddWithValue("@CITY", Utility.GetValidatedSQLText(City.Text).Trim());
                    // The state is passed as its ID, not as text.
                    myCommand.Parameters.AddWithValue("@STATE", State.ID);
                    myCommand.Parameters.AddWithValue("@PIN", Utility.GetValidatedSQLText(Pin.Text).Trim());
                    myCommand.Parameters.AddWithValue("@PHONE", Utility.GetValidatedSQLText(Phone.Text).Trim());
                    myCommand.Parameters.AddWithValue("@MOBILE", Utility.GetValidatedSQLText(Mobile.Text).Trim());
                    myCommand.Parameters.AddWithValue("@EMAIL", Utility.GetValidatedSQLText(EMail.Text).Trim());
                    myCommand.Parameters.AddWithValue("@TIN", Utility.GetValidatedSQLText(Tin.Text).Trim());
                    myCommand.Parameters.AddWithValue("@PAN", Utility.GetValidatedSQLText(PAN.Text).Trim());
                    myCommand.Parameters.Add("@NID", SqlDbType.Int);
                    myCommand.Parameters["@NID"].Direction = ParameterDirection.Output;

                    myCommand.ExecuteNonQuery();

                    // A new record takes its key from @NID; an edit keeps the existing ID.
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

                // Done is true only after ExecuteNonQuery succeeded; otherwise focus goes back to
                // the name for correction.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    DespatchName.Focus();
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

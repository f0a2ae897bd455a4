/*
 * Dialog for adding or editing a machine: its name, start and stop times in minutes, MHR and rate
 * amounts, and active flag. Window_Loaded chooses the mode from Params.ID, and for an edit GetData
 * loads the matching ONEX.MACHINE row into the controls. Save checks the name and the period, then
 * calls ONEX.NEWEDITMACHINE with the current operator, session and location. For a new machine it
 * stores the generated ID in Params, and it sets Params.Done so the window closes. Load failures
 * also call Invalidate on the window, and Save acts only when IsValid returns true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for NewEditMachine.xaml
    /// </summary>
    public partial class NewEditMachine : Window
    {
        /// <summary>
        /// Supplied by the caller. On a successful save, ID (for a new machine) and Done are
        /// written back.
        /// </summary>
        public IOParams Params;

        public NewEditMachine()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The title prefix is added to the title taken from the XAML, so the same window
                // serves both modes.
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    GetData();
                }
                else
                    Title = "New " + Title;
            }
            catch (Exception exc)
            {
                // GetData catches its own exceptions, so a failed read is reported there and does
                // not reach this handler.
                this.Invalidate();
                ExceptionMessage.ShowError(exc, Title);
            }
            Machine.Focus();
        }

        /// <summary>
        /// Reads the machine by Params.ID and requires exactly one row; none raises a
        /// DorlenoException that the local catch shows. The casts assume the columns are not null,
        /// so a DBNull value throws an InvalidCastException, which is also caught and shown.
        /// </summary>
        public void GetData()
        {
            SqlConnection con = null;
            try
            {
                con = ConnectionString.GetConnection();
                SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.MACHINE WHERE ID = @ID;", con);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ds = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];
                if (dt.Rows.Count == 1)
                {
                    Machine.Text = (string)dt.Rows[0]["NAME"];
                    // START and STOP are stored as integer minutes and passed straight to the time
                    // controls.
                    Start.SetMinutes((int)dt.Rows[0]["START"]);
                    Stop.SetMinutes((int)dt.Rows[0]["STOP"]);
                    MHR.OriginalAmount = (decimal)dt.Rows[0]["MHR"];
                    Rate.OriginalAmount = (decimal)dt.Rows[0]["RATE"];
                    // ACTIVE is a "Y"/"N" flag; any value other than "Y" leaves the box unchecked.
                    Active.IsChecked = (string)dt.Rows[0]["ACTIVE"] == "Y" ? true : false;
                }
                else
                    throw new DorlenoException("Selected Machine is not available now !");
            }
            catch (Exception exc)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(exc, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(con);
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
                SqlConnection con = null;
                try
                {
                    string n = Utility.GetValidatedSQLText(Machine.Text).Trim();
                    if (string.IsNullOrEmpty(n))
                        throw new DorlenoException("Name is empty !");
                    // GetMinutes returns a pair: Item1 says whether the entered time is valid, and
                    // Item2 is its value in minutes. The start must be strictly before the stop,
                    // so a start of 480 with a stop of 480 is rejected.
                    if (!Start.GetMinutes().Item1 || !Stop.GetMinutes().Item1 || Start.GetMinutes().Item2 >= Stop.GetMinutes().Item2)
                        throw new DorlenoException("Invalid Period !");
                    con = ConnectionString.GetConnection();
                    SqlCommand cmd = new SqlCommand("EXEC ONEX.NEWEDITMACHINE @OPERATOR, @SESSION, @ID, @NAME, @LOCATION, @ACTIVE, @START, @STOP, @MHR, @RATE, @NID OUTPUT; ", con);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@NAME", n);
                    // The location always comes from Settings, so an edit saves the machine under
                    // the current location.
                    cmd.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    // A null IsChecked value counts as unchecked and is sent as "N".
                    cmd.Parameters.AddWithValue("@ACTIVE", Active.IsChecked.GetValueOrDefault() ? "Y" : "N");
                    cmd.Parameters.AddWithValue("@START", Start.GetMinutes().Item2);
                    cmd.Parameters.AddWithValue("@STOP", Stop.GetMinutes().Item2);
                    cmd.Parameters.AddWithValue("@MHR", MHR.Amount);
                    cmd.Parameters.AddWithValue("@RATE", Rate.Amount);
                    cmd.Parameters.Add("@NID", SqlDbType.Int);
                    cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();
                    // Only inserts take the output ID; an edit keeps its own.
                    if (Params.ID == 0)
                        Params.ID = (int)cmd.Parameters["@NID"].Value;
                    Params.Done = true;
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(con);
                }
                // On failure the window stays open and focus returns to the name.
                if (Params.Done)
                    Close();
                else
                    Machine.Focus();
            }
        }
    }
}

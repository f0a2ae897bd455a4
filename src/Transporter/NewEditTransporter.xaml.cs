/*
 * Dialog that creates or edits one transporter record. The caller sets Params before showing it.
 * An ID above zero loads NAME, TRANSIN and VEHICLE from ONEX.TRANSPORTER into the three boxes, and
 * anything else opens them blank. Save runs ONEX.NEWEDITTRANSPORTER with operator and session,
 * writes back the generated ID for a new row and sets Params.Done, which is the only signal the
 * caller gets that something was saved. The caller reads the same IOParams after ShowDialog
 * returns, so one object carries both input and result.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Transporter
{
    // :::::::::::::::::::::::: NEW / EDIT Transporter :::::::::::::::::::::::::::::::::::::::::

    public partial class NewEditTransporter : Window
    {
        /// <summary>
        /// The opening window keeps its own reference to this object and reads ID and Done after
        /// the dialog closes. It must be assigned before Loaded fires, or the ID check throws into
        /// the catch.
        /// </summary>
        public IOParams Params;

        public NewEditTransporter()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Example: an ID of 12 turns the XAML title "Transporter" into "Edit Transporter",
                // and 0 gives "New Transporter".
                if (Params.ID > 0)   // Edit Case
                {
                    Title = "Edit " + Title;
                    GetData();
                }
                else    // New Case
                {
                    Title = "New " + Title;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();   // System crash must stop further data processing.
                ExceptionMessage.ShowError(ex, Title);
            }
            Transporter.Focus();
        }
        public void GetData()
        {
            SqlConnection conn = null;
            try
            {
                conn = ConnectionString.GetConnection();

                SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.TRANSPORTER WHERE ID = @ID;", conn);
                cmd.Parameters.AddWithValue("@ID", Params.ID);

                DataSet ds = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];

                // Exactly one row is required, so zero rows or a duplicate ID both end in the
                // error below. A NULL in any of the three columns makes its string cast throw into
                // the same catch.
                if (dt.Rows.Count == 1)
                {
                    Transporter.Text = (string)dt.Rows[0]["NAME"];
                    Tin.Text = (string)dt.Rows[0]["TRANSIN"];
                    Vehicle.Text = (string)dt.Rows[0]["VEHICLE"];
                }
                else
                {
                    throw new DorlenoException("Selected Transporter is not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();   // System crash must stop further data processing.
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(conn);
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
                SqlConnection conn = null;
                try
                {
                    // The name is checked after trimming, so a name made only of spaces is
                    // rejected before any connection is opened.
                    string name = Utility.GetValidatedSQLText(Transporter.Text).Trim();
                    if (string.IsNullOrEmpty(name))
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    conn = ConnectionString.GetConnection();

                    SqlCommand cmd = new SqlCommand("EXEC ONEX.NEWEDITTRANSPORTER " +
                                                               "@OPERATOR, @SESSION, @ID, @NAME, @TRANSIN, @VEHICLE, @NID OUTPUT; ", conn);

                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@NAME", name);
                    cmd.Parameters.AddWithValue("@TRANSIN", Utility.GetValidatedSQLText(Tin.Text).Trim());
                    cmd.Parameters.AddWithValue("@VEHICLE", Utility.GetValidatedSQLText(Vehicle.Text).Trim());

                    // @NID is declared as output only. The procedure fills it, and the code reads
                    // it back only for a new record.
                    cmd.Parameters.Add("@NID", SqlDbType.Int);
                    cmd.Parameters["@NID"].Direction = ParameterDirection.Output;

                    cmd.ExecuteNonQuery();

                    // Example: a new record arrives with ID 0 and the procedure returns, say, 57
                    // in @NID. Params.ID then becomes 57, so the list can move to that row. An
                    // edit keeps its own ID.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)cmd.Parameters["@NID"].Value;
                    }

                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(conn);
                }
                // Done is set only after ExecuteNonQuery returns, so a failed save keeps the
                // dialog open with focus back on the name.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    Transporter.Focus();
                }
            }
        }
    }
}

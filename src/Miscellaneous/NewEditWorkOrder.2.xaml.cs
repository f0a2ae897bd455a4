/*
 * Lets the user create a work order or edit an existing one, with the mode chosen by Params.ID
 * when the window loads. For an edit, GetData copies the single ONEX.WORKORDER row into the
 * controls. For a new order, the start date is preset to today. Save_Click requires a name and a
 * client ID without spaces, and checks that the start is not after the finish. It then sends the
 * form fields, together with the financial year, state and country from Settings, to
 * ONEX.NEWEDITWORKORDER. The new key and the Done flag go back to the caller through Params.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditWorkOrder : Window
    {
        public int Location = Settings.Location;

        /// <summary>
        /// Set by the caller before the window loads. An ID above zero edits that order and zero
        /// creates one; after a save, ID holds the key and Done is true.
        /// </summary>
        public IOParams Params;

        public NewEditWorkOrder()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// The title prefix is set before GetData, so any loading error is shown under the final
        /// title. Focus moves to the name box whether or not loading succeeded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Params.ID > 0)
                {
                    Title = @"Edit " + Title;
                    GetData();
                }
                else
                {
                    Title = @"New " + Title;
                    Started.OriginalDate = DateTime.Now.GetJustDate();
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ex.ShowError(Title);
            }
            WOName.Focus();
        }
        /// <summary>
        /// Reads the work order with Params.ID into the controls. A missing row or any other
        /// failure is shown here and not passed to the caller.
        /// </summary>
        public void GetData()
        {
            SqlConnection conn = null;
            try
            {
                conn = ConnectionString.GetConnection();

                SqlCommand cmd = new SqlCommand(@"SELECT * FROM ONEX.WORKORDER WHERE ID = @ID;", conn);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet data = new DataSet();
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);

                adapter.Fill(data, "T");
                DataTable table = data.Tables["T"];

                // Anything other than exactly one row raises the not-available error, which the
                // catch below shows.
                if (table.Rows.Count == 1)
                {
                    WOName.Text = (string)table.Rows[0]["NAME"];
                    ClientId.Text = (string)table.Rows[0]["CLIENTID"];
                    Mobile.Text = (string)table.Rows[0]["MOBILE"];
                    Number.Text = (string)table.Rows[0]["NUMBER"];
                    // Only the three dates are tested for NULL, and an unset one leaves its picker
                    // untouched. The text and number columns are cast directly.
                    if (table.Rows[0]["STARTED"] != DBNull.Value)
                    {
                        Started.OriginalDate = (DateTime)table.Rows[0]["STARTED"];
                    }
                    if (table.Rows[0]["PROJECTED"] != DBNull.Value)
                    {
                        Projected.OriginalDate = (DateTime)table.Rows[0]["PROJECTED"];
                    }
                    if (table.Rows[0]["ENDED"] != DBNull.Value)
                    {
                        Ended.Date = (DateTime)table.Rows[0]["ENDED"];
                    }
                    Location = (int)table.Rows[0]["LOCATION"];
                    LName.Text = InventoryLocation.GetLocation(Location);
                    // The Description box shows the NOTES column, and Save_Click sends it back as
                    // @DESCRIPTION.
                    Description.Text = (string)table.Rows[0]["NOTES"];
                    // The ID is set first so that ReadData works from the stored PEOPLE value.
                    People.ID = (int)table.Rows[0]["PEOPLE"];
                    People.ReadData();
                }
                else
                {
                    throw new DorlenoException("Selected\nWork Order\nis not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ex.ShowError(Title);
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
        /// <summary>
        /// Runs only when IsValid passes. A failed check or database error is shown and leaves
        /// Params.Done unchanged, so the window stays open with focus on the name.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection conn = null;
                try
                {
                    string name = Utility.GetValidatedSQLText(WOName.Text).Trim();
                    if (string.IsNullOrEmpty(name))
                    {
                        throw new DorlenoException(@"Name is empty !");
                    }
                    // The client ID is trimmed before the checks, so a value made only of spaces
                    // counts as empty. The messages use Settings.ClientID as their leading text.
                    string clientId = Utility.GetValidatedSQLText(ClientId.Text).Trim();
                    if (string.IsNullOrEmpty(clientId))
                    {
                        throw new DorlenoException(Settings.ClientID + @" is empty !");
                    }
                    // Leading and trailing spaces are already gone, so only an inner space is
                    // caught: in "AB 12" the space is found at index 2 and the value is rejected.
                    var spaceIndex = clientId.IndexOf(@" ");
                    if (spaceIndex >= 0)
                    {
                        throw new DorlenoException(Settings.ClientID + @" : " + clientId + "\nSpace is not allowed !");
                    }
                    string description = Utility.GetValidatedSQLText(Description.Text).Trim();
                    // The order check runs only when both Started and Finished are set.
                    if (Ended.Date != null && Started.Date != null)
                    {
                        // Only calendar days are compared: a start one day after the finish fails,
                        // while the same day for both passes.
                        if (Started.Date.Value.Date.GetJustDate() > Ended.Date.Value.Date.GetJustDate())
                        {
                            throw new DorlenoException(@"Date Finished is invalid !");
                        }
                    }
                    conn = ConnectionString.GetConnection();

                    // EXEC passes arguments by position, so the placeholder order here must match
                    // the procedure. The Add calls below bind by name and may come in any order.
                    SqlCommand comm = new SqlCommand(@"EXEC ONEX.NEWEDITWORKORDER @OPERATOR, @SESSION, @FINYEAR, @ID, @NAME, @CLIENTID, @MOBILE, @LOCATION, @STARTED, @PROJECTED, @ENDED, @DESCRIPTION, @STATE, @COUNTRY, @PEOPLE, @NID OUTPUT; ", conn);
                    comm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    comm.Parameters.AddWithValue("@SESSION", Settings.Session);
                    comm.Parameters.AddWithValue("@FINYEAR", Settings.FinYear);
                    comm.Parameters.AddWithValue("@ID", Params.ID);
                    comm.Parameters.AddWithValue("@NAME", name);
                    comm.Parameters.AddWithValue("@CLIENTID", clientId);
                    // The mobile number is optional; it is cleaned and trimmed but may be sent
                    // empty.
                    comm.Parameters.AddWithValue("@MOBILE", Utility.GetValidatedSQLText(Mobile.Text).Trim());
                    comm.Parameters.AddWithValue("@LOCATION", Location);
                    // Each unset date is sent as DBNull so that its column is stored as NULL.
                    if (Started.Date != null)
                    {
                        comm.Parameters.AddWithValue("@STARTED", Started.Date.Value.Date.GetJustDate());
                    }
                    else
                    {
                        comm.Parameters.AddWithValue("@STARTED", DBNull.Value);
                    }
                    if (Projected.Date != null)
                    {
                        comm.Parameters.AddWithValue("@PROJECTED", Projected.Date);
                    }
                    else
                    {
                        comm.Parameters.AddWithValue("@PROJECTED", DBNull.Value);
                    }
                    if (Ended.Date != null)
                    {
                        comm.Parameters.AddWithValue("@ENDED", Ended.Date.Value.Date.GetJustDate());
                    }
                    else
                    {
                        comm.Parameters.AddWithValue("@ENDED", DBNull.Value);
                    }
                    comm.Parameters.AddWithValue("@DESCRIPTION", description);
                    // State and country come from Settings, not from the form.
                    comm.Parameters.AddWithValue("@STATE", Settings.StateId);
                    comm.Parameters.AddWithValue("@COUNTRY", Settings.CountryId);
                    comm.Parameters.AddWithValue("@PEOPLE", People.ID);
                    comm.Parameters.Add("@NID", SqlDbType.Int);
                    comm.Parameters["@NID"].Direction = ParameterDirection.Output;
                    comm.ExecuteNonQuery();
                    // Only a new order takes its key from @NID; an edit keeps the ID it was opened
                    // with.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)comm.Parameters["@NID"].Value;
                    }
                    // Set only after ExecuteNonQuery returns, so Done means the save reached the
                    // database.
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ex.ShowError(Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(conn);
                }
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    WOName.Focus();
                }
            }
        }
    }
}

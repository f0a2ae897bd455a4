/*
 * Lets the user create a project or edit an existing one, with the mode chosen by Params.ID when
 * the window loads. For an edit, GetData copies the single ONEX.PROJECT row into the controls. For
 * a new project, only the start date is preset to today. Save_Click checks the name and the date
 * order, then sends every field to the ONEX.NEWEDITPROJECT procedure. It reports back through
 * Params: the new key for a created record, and Done once the call succeeds.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditProject : Window
    {
        public int Location = Settings.Location;

        /// <summary>
        /// Set by the caller before the window loads. An ID above zero edits that record and zero
        /// creates one; after a save, ID holds the record's key and Done is true.
        /// </summary>
        public IOParams Params;
        public NewEditProject()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// The Edit or New prefix goes on the title before GetData runs, so GetData's error
        /// messages already carry it. Focus moves to the name box even when loading failed.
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
            ProjectName.Focus();
        }
        /// <summary>
        /// Reads the project with Params.ID into the controls. Every failure, a missing row
        /// included, is shown here and never reaches the caller.
        /// </summary>
        public void GetData()
        {
            SqlConnection conn = null;
            try
            {
                conn = ConnectionString.GetConnection();

                SqlCommand cmd = new SqlCommand(@"SELECT * FROM ONEX.PROJECT WHERE ID = @ID;", conn);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet data = new DataSet();
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);

                adapter.Fill(data, "T");
                DataTable table = data.Tables["T"];

                // Anything other than exactly one row raises the not-available error, which the
                // catch below shows.
                if (table.Rows.Count == 1)
                {
                    ProjectName.Text = (string)table.Rows[0]["NAME"];
                    // Only the three dates are tested for NULL, and an unset one leaves its picker
                    // untouched. NAME, LOCATION, DESCRIPTION and PEOPLE are cast directly.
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
                        Ended.OriginalDate = (DateTime)table.Rows[0]["ENDED"];
                    }
                    Location = (int)table.Rows[0]["LOCATION"];
                    LName.Text = InventoryLocation.GetLocation(Location);
                    Description.Text = (string)table.Rows[0]["DESCRIPTION"];
                    // The ID is set first so that ReadData works from the stored PEOPLE value.
                    People.ID = (int)table.Rows[0]["PEOPLE"];
                    People.ReadData();
                }
                else
                {
                    throw new DorlenoException("Selected Project\nis not available now !");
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
                    // The name is cleaned by GetValidatedSQLText and then trimmed, so a name made
                    // only of spaces counts as empty.
                    string name = Utility.GetValidatedSQLText(ProjectName.Text).Trim();
                    if (string.IsNullOrEmpty(name))
                    {
                        throw new DorlenoException(@"Name is empty !");
                    }
                    string description = Utility.GetValidatedSQLText(Description.Text).Trim();
                    // The order check runs only when both Started and Finished are set.
                    if (Ended.Date != null && Started.Date != null)
                    {
                        // Only calendar days are compared: a start one day after the end fails,
                        // while the same day for both passes.
                        if (Started.Date.Value.Date.GetJustDate() > Ended.Date.Value.Date.GetJustDate())
                        {
                            throw new DorlenoException(@"Date Finished is invalid !");
                        }
                    }
                    conn = ConnectionString.GetConnection();

                    // EXEC passes arguments by position, so the placeholder order here must match
                    // the procedure. The Add calls below bind by name and may come in any order.
                    SqlCommand comm = new SqlCommand(@"EXEC ONEX.NEWEDITPROJECT @OPERATOR, @SESSION, @ID, @NAME, @LOCATION, @STARTED, @PROJECTED, @ENDED, @DESCRIPTION, @PEOPLE, @NID OUTPUT; ", conn);
                    comm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    comm.Parameters.AddWithValue("@SESSION", Settings.Session);
                    comm.Parameters.AddWithValue("@ID", Params.ID);
                    comm.Parameters.AddWithValue("@NAME", name);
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
                        comm.Parameters.AddWithValue("@PROJECTED", Projected.Date.Value.Date.GetJustDate());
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
                    comm.Parameters.AddWithValue("@PEOPLE", People.ID);
                    comm.Parameters.Add("@NID", SqlDbType.Int);
                    comm.Parameters["@NID"].Direction = ParameterDirection.Output;
                    comm.ExecuteNonQuery();
                    // Only a new record takes its key from @NID; an edit keeps the ID it was
                    // opened with.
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
                    ProjectName.Focus();
                }
            }
        }
    }
}

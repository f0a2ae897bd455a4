/*
 * Adds or edits one state row. Params.ID above zero loads that row, and otherwise the window
 * starts empty as a new record. The type combo maps its three entries to the codes "S", "T" and
 * "Z", both when reading and when saving. Save calls ONEX.NEWEDITSTATE, whose @NID output gives
 * the new record's ID; it is copied to Params.ID so the caller can find the row.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.CountryState
{
    public partial class NewEditState : Window
    {
        /// <summary>
        /// On a successful save Done turns true, and for a new record ID becomes the key returned
        /// by the procedure.
        /// </summary>
        public IOParams Params;

        public NewEditState()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This item order fixes the index mapping used by GetData and Save_Click: 0 is the
            // configured state type ("S"), 1 is Territory ("T") and 2 is Economic Zone ("Z").
            StateType.Items.Add(Settings.Global.StateType);
            StateType.Items.Add("Territory");
            StateType.Items.Add("Economic Zone");
            StateType.SelectedIndex = 0;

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
                ExceptionMessage.ShowError(ex, this.Title);
            }

            State.Focus();
        }

        public void GetData()
        {
            SqlConnection con = null;

            try
            {
                con = ConnectionString.GetConnection();

                SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.STATE WHERE ID = @ID;", con);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ds = new DataSet();
                SqlDataAdapter adp = new SqlDataAdapter(cmd);
                adp.Fill(ds, "T");
                DataTable prices = ds.Tables["T"];

                // Exactly one row is required, and the error message uses the configured state
                // type name.
                if (prices.Rows.Count == 1)
                {
                    State.Text = (string)prices.Rows[0]["NAME"];

                    Code.Text = (string)prices.Rows[0]["CODE"];

                    ShortName.Text = (string)prices.Rows[0]["SHORTNAME"];

                    // Any TYPE other than "T" or "Z" keeps index 0 from Window_Loaded, so "S"
                    // shows as the configured state type.
                    if ((string)prices.Rows[0]["TYPE"] == "T")
                    {
                        StateType.SelectedIndex = 1;
                    }

                    if ((string)prices.Rows[0]["TYPE"] == "Z")
                    {
                        StateType.SelectedIndex = 2;
                    }
                }
                else
                {
                    throw new DorlenoException("Selected " + Settings.Global.StateType + " is not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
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
                    string s = Utility.GetValidatedSQLText(State.Text).Trim();
                    if (string.IsNullOrEmpty(s))
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    string c = Utility.GetValidatedSQLText(Code.Text).Trim();
                    if (string.IsNullOrEmpty(c))
                    {
                        throw new DorlenoException("Code is empty !");
                    }

                    // Reverse of the mapping in GetData. Index 0, or no selection, gives "S".
                    string t = "S";
                    if (StateType.SelectedIndex == 1)
                    {
                        t = "T";
                    }
                    if (StateType.SelectedIndex == 2)
                    {
                        t = "Z";
                    }

                    con = ConnectionString.GetConnection();

                    SqlCommand cmd = new SqlCommand("EXEC ONEX.NEWEDITSTATE @OPERATOR, @SESSION, @ID, @NAME, @CODE, @SHORTNAME, @TYPE, @NID OUTPUT; ", con);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@NAME", s);
                    cmd.Parameters.AddWithValue("@CODE", c);
                    cmd.Parameters.AddWithValue("@SHORTNAME", Utility.GetValidatedSQLText(ShortName.Text).Trim());
                    cmd.Parameters.AddWithValue("@TYPE", t);

                    // Declared as output only, so the procedure fills it and the code reads it
                    // after execution.
                    cmd.Parameters.Add("@NID", SqlDbType.Int);
                    cmd.Parameters["@NID"].Direction = ParameterDirection.Output;

                    cmd.ExecuteNonQuery();

                    // Only a new record (ID 0) takes @NID, and an edit keeps its ID. If @NID comes
                    // back as DBNull, the cast throws and Done stays false.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)cmd.Parameters["@NID"].Value;
                    }

                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(con);
                }

                // Closing happens after the finally block has closed the connection.
                if (Params.Done)
                {
                    Close();
                    return;
                }

                State.Focus();
            }
        }
    }
}

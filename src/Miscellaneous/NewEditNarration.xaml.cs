/*
 * Creates or edits a narration, a named template text stored in ONEX.NARRATION. Window_Loaded
 * switches to edit mode for a positive Params.ID and has GetData fill both the name and template
 * boxes; otherwise the title gets a New prefix and the boxes stay empty. Save requires a non-empty
 * trimmed name. It passes the trimmed template, even when empty, to ONEX.NEWEDITNARRATION, and on
 * insert copies the generated @NID into Params.ID. Params.Done is set only after the procedure
 * call succeeds, and it decides whether the window closes.
 */
using System;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditNarration
    {
        /// <summary>
        /// Read in Window_Loaded to choose between new and edit, and updated by Save_Click with the
        /// new ID and the Done flag; it must be set before the window loads.
        /// </summary>
        public IOParams Params;

        public NewEditNarration()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A positive ID such as 12 gives the title Edit Narration and loads the stored
                // name and template.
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
                // Exceptions inside GetData are handled there, so this handler only sees failures
                // in the title step or a missing Params.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // Focus goes to the name in both modes, even after an error.
            NarrationName.Focus();
        }

        public void GetData()
        {
            SqlConnection conn = null;
            try
            {
                conn = ConnectionString.GetConnection();
                SqlCommand cmd = new("SELECT * FROM ONEX.NARRATION WHERE ID = @ID;", conn);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ds = new();
                SqlDataAdapter adp = new(cmd);
                _ = adp.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];
                // Only a single matching row is accepted; a missing row or duplicate rows both
                // raise the not-available message.
                if (dt.Rows.Count == 1)
                {
                    NarrationName.Text = (string)dt.Rows[0]["NAME"];
                    // Both columns are cast straight to string, so a DBNull in NAME or TEMPLATE
                    // raises InvalidCastException, which the catch below reports.
                    NarrationTemplate.Text = (string)dt.Rows[0]["TEMPLATE"];
                }
                else
                {
                    throw new DorlenoException("Selected Narration is not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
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
                    // Trimming after GetValidatedSQLText means a name that comes back as only
                    // spaces counts as empty and is rejected before any connection is opened.
                    string nName = Utility.GetValidatedSQLText(NarrationName.Text).Trim();
                    if (string.IsNullOrEmpty(nName))
                    {
                        throw new DorlenoException("Name is empty !");
                    }
                    else
                    {
                        conn = ConnectionString.GetConnection();
                        SqlCommand cmd = new("EXEC ONEX.NEWEDITNARRATION @OPERATOR, @SESSION, @ID, @NAME, @TEMPLATE, @NID OUTPUT; ", conn);
                        cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        cmd.Parameters.AddWithValue("@ID", Params.ID);
                        cmd.Parameters.AddWithValue("@NAME", nName);
                        // Unlike the name, the template is not checked for emptiness, so a
                        // narration with an empty template can be saved.
                        cmd.Parameters.AddWithValue("@TEMPLATE", Utility.GetValidatedSQLText(NarrationTemplate.Text).Trim());
                        cmd.Parameters.Add("@NID", SqlDbType.Int);
                        cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                        _ = cmd.ExecuteNonQuery();
                        // Params.ID is 0 only for a new narration, so this is where the generated
                        // ID reaches Params.
                        if (Params.ID == 0)
                        {
                            Params.ID = (int)cmd.Parameters["@NID"].Value;
                        }
                        // Set after the procedure succeeds. Any exception above skips this line
                        // and leaves Done as it was, which keeps the window open.
                        Params.Done = true;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(conn);
                }

                // Decides between closing and staying open; a failed save leaves the entered text
                // in place with focus on the name.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    NarrationName.Focus();
                }
            }
        }
    }
}

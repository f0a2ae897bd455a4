/*
 * Edits or creates one narration, which is a name plus a template text stored in ONEX.NARRATION.
 * Window_Loaded decides between new and edit from Params.ID, and for an edit it calls GetData to
 * fill both fields. Save_Click checks the name, passes both trimmed texts to ONEX.NEWEDITNARRATION
 * and records the outcome in Params. Each step shows its errors in a message and closes the
 * connection in a finally block.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditNarration : Window
    {
        /// <summary>
        /// Set by the opener before load. An ID above 0 selects edit mode, and a save stores the
        /// new ID and Done here.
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
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    GetData();
                }
                else
                    Title = "New " + Title;
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // Sits outside the try block, so focus goes to the name box even when loading failed.
            NarrationName.Focus();
        }

        public void GetData()
        {
            SqlConnection cn = null;
            try
            {
                cn = ConnectionString.GetConnection();
                SqlCommand command = new("SELECT * FROM ONEX.NARRATION WHERE ID = @ID;", cn);
                command.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ds = new();
                SqlDataAdapter aptr = new(command);
                aptr.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];
                // Both columns are cast straight to string, so a NULL NAME or TEMPLATE throws and
                // is reported by the catch below, just like a missing row.
                if (dt.Rows.Count == 1)
                {
                    NarrationName.Text = (string)dt.Rows[0]["NAME"];
                    NarrationTemplate.Text = (string)dt.Rows[0]["TEMPLATE"];
                }
                else
                    throw new DorlenoException("Selected Narration is not available now !");
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally { ConnectionString.CloseConnection(cn); }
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
                string sTemp;
                SqlConnection cn = null;
                try
                {
                    sTemp = Utility.GetValidatedSQLText(NarrationName.Text).Trim();
                    // Only the name is required; the template may be empty.
                    if (string.IsNullOrEmpty(sTemp))
                        throw new DorlenoException("Name is empty !");

                    cn = ConnectionString.GetConnection();
                    SqlCommand command = new("EXEC ONEX.NEWEDITNARRATION @OPERATOR, @SESSION, @ID, @NAME, @TEMPLATE, @NID OUTPUT; ", cn);
                    command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    command.Parameters.AddWithValue("@ID", Params.ID);
                    command.Parameters.AddWithValue("@NAME", sTemp);
                    // The template goes through the same Utility.GetValidatedSQLText call and
                    // trimming as the name.
                    command.Parameters.AddWithValue("@TEMPLATE", Utility.GetValidatedSQLText(NarrationTemplate.Text).Trim());
                    command.Parameters.Add("@NID", SqlDbType.Int);
                    command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    command.ExecuteNonQuery();
                    // For a new narration, the database's ID comes back in @NID and replaces the
                    // 0.
                    if (Params.ID == 0)
                        Params.ID = (int)command.Parameters["@NID"].Value;
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally { ConnectionString.CloseConnection(cn); }
                // A failed save leaves Done unchanged, so the window stays open for correction
                // with focus on the name.
                if (Params.Done)
                    Close();
                else
                    NarrationName.Focus();
            }
        }
    }
}

/*
 * Provides a window that creates a relation or renames an existing one. When Params.ID is above
 * zero, Window_Loaded switches the title to edit mode and loads the current name through GetData.
 * Save_Click trims and validates the name and passes it with operator, session and ID to one
 * stored procedure. On success it stores the returned ID for a new record and sets Params.Done.
 * Errors are shown in a message and leave the window open.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.TaxationClasses
{
    public partial class NewEditRelation : Window
    {
        /// <summary>
        /// Set by the caller before loading; an ID above zero means edit, and Save_Click writes
        /// back the new ID and Done.
        /// </summary>
        public IOParams Params;

        public NewEditRelation()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only an existing record has a name to load; a new one starts with an empty
                // field.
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
            Relation.Focus();
        }

        public void GetData()
        {
            SqlConnection cn = null;
            try
            {
                cn = ConnectionString.GetConnection();
                string Text = "SELECT NAME FROM ONEX.RELATION WHERE ID = @ID;";
                SqlCommand cmd = new SqlCommand(Text, cn);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet DS = new DataSet();
                SqlDataAdapter DA = new SqlDataAdapter(cmd);
                DA.Fill(DS, "T");
                DataTable T = DS.Tables["T"];
                // Exactly one row is expected; otherwise the thrown message is shown by the catch
                // below, which also invalidates the window.
                if (T.Rows.Count == 1)
                    Relation.Text = (string)T.Rows[0]["NAME"];
                else
                    throw new DorlenoException("Selected Relation is not available now !");
            }
            catch (Exception ex)
            {
                // The error is not rethrown, so Window_Loaded still moves focus to the name field.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(cn);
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
                SqlConnection cn = null;
                try
                {
                    // The text is passed through GetValidatedSQLText before trimming, and an empty
                    // result stops the save before any connection is opened.
                    string Name = Utility.GetValidatedSQLText(Relation.Text).Trim();
                    if (string.IsNullOrEmpty(Name))
                        throw new DorlenoException("Name is empty !");
                    cn = ConnectionString.GetConnection();
                    SqlCommand cmd = new SqlCommand("EXEC ONEX.NEWEDITRELATION @OPERATOR, @SESSION, @ID, @NAME, " +
                        "@NID OUTPUT; ", cn);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@NAME", Name);
                    cmd.Parameters.Add("@NID", SqlDbType.Int);
                    cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();
                    // The @NID output is read only for a new record; when editing, Params.ID keeps
                    // its current value.
                    if (Params.ID == 0)
                        Params.ID = (int)cmd.Parameters["@NID"].Value;
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(cn);
                }
                // Done stays unset after a caught error, so the window stays open with focus on
                // the name.
                if (Params.Done)
                    Close();
                else
                    Relation.Focus();
            }
        }
    }
}

/*
 * Lets a user create or edit a relation name. With a positive Params.ID, Window_Loaded calls
 * GetData to read the current name into the Relation box; ID 0 leaves the box blank for a new
 * entry. Save_Click sends the trimmed name to a stored procedure. For a new record it then stores
 * the returned ID in Params. It also sets Params.Done, which decides whether the window closes.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.TaxationClasses
{
    /// <summary>
    /// Interaction logic for NewEditRelation.xaml
    /// </summary>
    public partial class NewEditRelation : Window
    {
        /// <summary>
        /// ID 0 means new and a positive ID means edit; Save_Click writes the new ID and Done back
        /// here.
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
                // Only an existing record is read; a new one starts empty.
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
            Relation.Focus();
        }

        public void GetData()
        {
            SqlConnection Conn = null;
            try
            {
                Conn = ConnectionString.GetConnection();
                string Query = "SELECT NAME FROM ONEX.RELATION WHERE ID = @ID;";

                SqlCommand Cmd = new SqlCommand(Query, Conn);
                Cmd.Parameters.AddWithValue("@ID", Params.ID);

                DataSet Tables = new DataSet();
                SqlDataAdapter Adapter = new SqlDataAdapter(Cmd);
                Adapter.Fill(Tables, "T");

                DataTable T1 = Tables.Tables["T"];

                // Zero rows or more than one row is reported as unavailable.
                if (T1.Rows.Count == 1)
                {
                    Relation.Text = (string)T1.Rows[0]["NAME"];
                }
                else
                {
                    throw new DorlenoException("Selected Relation is not available now !");
                }
            }
            catch (Exception ex)
            {
                // GetData handles its own errors and does not rethrow them, so Window_Loaded's
                // handler never sees them and focus still moves to the name box.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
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
            // Nothing is saved unless IsValid returns true.
            if (this.IsValid())
            {
                SqlConnection Conn = null;
                try
                {
                    // The name is trimmed after GetValidatedSQLText, so a name of only spaces
                    // becomes empty and is rejected below with Done not set.
                    string V = Utility.GetValidatedSQLText(Relation.Text).Trim();

                    if (string.IsNullOrEmpty(V))
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    Conn = ConnectionString.GetConnection();
                    SqlCommand Cmd = new SqlCommand("EXEC ONEX.NEWEDITRELATION @OPERATOR, @SESSION, @ID, @NAME, @NID OUTPUT; ", Conn);

                    Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);

                    Cmd.Parameters.AddWithValue("@ID", Params.ID);
                    Cmd.Parameters.AddWithValue("@NAME", V);

                    Cmd.Parameters.Add("@NID", SqlDbType.Int);
                    Cmd.Parameters["@NID"].Direction = ParameterDirection.Output;

                    Cmd.ExecuteNonQuery();

                    // Only a new record takes the output ID; an edited one keeps its own.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)Cmd.Parameters["@NID"].Value;
                    }
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Conn);
                }

                // The window closes only after a successful save; after an error it stays open
                // with focus back on the name.
                if (Params.Done)
                    Close();
                else
                    Relation.Focus();
            }
        }
    }
}

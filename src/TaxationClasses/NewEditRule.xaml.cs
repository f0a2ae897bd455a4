/*
 * Lets a user create or edit a tax section or rule number with its description. With a positive
 * Params.ID, Window_Loaded calls GetData to fill the Rule and Description boxes from the stored
 * record; ID 0 starts a blank new entry. Save_Click requires a non-empty rule number and sends
 * both trimmed texts to a stored procedure. It then stores the returned ID for a new record and
 * sets Params.Done, which decides whether the window closes.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.TaxationClasses
{
    /// <summary>
    /// Interaction logic for NewEditRule.xaml
    /// </summary>
    public partial class NewEditRule : Window
    {
        /// <summary>
        /// ID 0 means new and a positive ID means edit; Save_Click writes the new ID and Done back
        /// here.
        /// </summary>
        public IOParams Params;

        public NewEditRule()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only an existing record is read; a new entry starts with both boxes empty.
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
            Rule.Focus();
        }

        public void GetData()
        {
            SqlConnection Conn = null;
            try
            {
                Conn = ConnectionString.GetConnection();
                string Query = "SELECT * FROM ONEX.TAXRULE WHERE ID = @ID;";

                SqlCommand Cmd = new SqlCommand(Query, Conn);
                Cmd.Parameters.AddWithValue("@ID", Params.ID);

                DataSet Tables = new DataSet();
                SqlDataAdapter Adapter = new SqlDataAdapter(Cmd);
                Adapter.Fill(Tables, "T");

                DataTable T1 = Tables.Tables["T"];

                // Exactly one row is expected; any other count is reported as unavailable.
                if (T1.Rows.Count == 1)
                {
                    Rule.Text = (string)T1.Rows[0]["RULENUMBER"];
                    Description.Text = (string)T1.Rows[0]["DESCRIPTION"];
                }
                else
                {
                    throw new DorlenoException("Selected Section or Rule is not available now !");
                }
            }
            catch (Exception ex)
            {
                // Errors are shown here and not rethrown, so Window_Loaded still moves focus to
                // the rule box.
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
                    // Only the rule number is required; an empty result throws inside the try, so
                    // the message is shown and Done is not set.
                    string V = Utility.GetValidatedSQLText(Rule.Text).Trim();

                    if (string.IsNullOrEmpty(V))
                    {
                        throw new DorlenoException("Section or Rule is empty !");
                    }

                    Conn = ConnectionString.GetConnection();
                    SqlCommand Cmd = new SqlCommand("EXEC ONEX.NEWEDITRULE @OPERATOR, @SESSION, @ID, @RULE, @DESCRIPTION, @NID OUTPUT; ", Conn);

                    Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);

                    Cmd.Parameters.AddWithValue("@ID", Params.ID);
                    Cmd.Parameters.AddWithValue("@RULE", V);
                    // The description is optional and is sent trimmed, even when it is empty.
                    Cmd.Parameters.AddWithValue("@DESCRIPTION", Utility.GetValidatedSQLText(Description.Text).Trim());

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

                // The window closes after a successful save; otherwise focus returns to the rule
                // box for correction.
                if (Params.Done)
                    Close();
                else
                    Rule.Focus();
            }
        }
    }
}

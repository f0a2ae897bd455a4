/*
 * Provides a window that creates or edits a tax rule, given as a rule number with a description.
 * When Params.ID is above zero, Window_Loaded switches to edit mode and GetData fills both fields
 * from the stored record. Save_Click requires a non-empty trimmed rule number and sends it, with
 * the trimmed description, operator, session and ID, to one stored procedure. On success it
 * records the returned ID for a new record and sets Params.Done for the caller.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.TaxationClasses
{
    public partial class NewEditRule : Window
    {
        /// <summary>
        /// Set by the caller before loading; an ID above zero means edit, and Save_Click writes
        /// back the new ID and Done.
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
                // Only an existing record is read; a new one starts with empty rule and
                // description fields.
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
            Rule.Focus();
        }

        public void GetData()
        {
            SqlConnection cn = null;
            try
            {
                cn = ConnectionString.GetConnection();
                string Text = "SELECT * FROM ONEX.TAXRULE WHERE ID = @ID;";
                SqlCommand cmd = new SqlCommand(Text, cn);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet DS = new DataSet();
                SqlDataAdapter DA = new SqlDataAdapter(cmd);
                DA.Fill(DS, "T");
                DataTable T = DS.Tables["T"];
                if (T.Rows.Count == 1)
                {
                    // Both casts expect non-null text in RULENUMBER and DESCRIPTION; any exception
                    // from them is caught below like a missing row.
                    Rule.Text = (string)T.Rows[0]["RULENUMBER"];
                    Description.Text = (string)T.Rows[0]["DESCRIPTION"];
                }
                else
                    throw new DorlenoException("Selected Section or Rule is not available now !");
            }
            catch (Exception ex)
            {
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
                    // Only the rule number must be non-empty; the description is validated and
                    // trimmed the same way but may be empty.
                    string Value = Utility.GetValidatedSQLText(Rule.Text).Trim();
                    if (string.IsNullOrEmpty(Value))
                        throw new DorlenoException("Section or Rule is empty !");
                    cn = ConnectionString.GetConnection();
                    SqlCommand cmd = new SqlCommand("EXEC ONEX.NEWEDITRULE @OPERATOR, @SESSION, @ID, @RULE, " + 
                        "@DESCRIPTION, @NID OUTPUT; ", cn);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@RULE", Value);
                    cmd.Parameters.AddWithValue("@DESCRIPTION", Utility.GetValidatedSQLText(Description.Text).Trim());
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
                // the rule number.
                if (Params.Done)
                    Close();
                else
                    Rule.Focus();
            }
        }
    }
}

/*
 * Creates or renames a single product attribute and reports the result through the caller's
 * IOParams. A positive Params.ID loads the current name from ONEX.ATTRIBUTE. Save sends the
 * trimmed name to ONEX.NEWEDITATTRIBUTE, stores the @NID output for a new attribute and sets Done
 * before closing. Errors are shown to the user, and a failed load invalidates the window, which
 * Save checks through IsValid.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class NewEditAttribute : Window
    {
        /// <summary>
        /// Must be assigned before loading. ID 0 means a new attribute, and Done changes only after
        /// a successful save.
        /// </summary>
        public IOParams Params;

        public NewEditAttribute()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #region WINDOW EVENTS

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Zero or a negative ID opens the dialog in new mode with an empty name.
                if (Params.ID > 0)
                {
                    this.Title = "Edit " + this.Title;
                    GetData(); 
                }
                else 
                {
                    this.Title = "New " + this.Title;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            Attribute.Focus();
        }

        /// <summary>
        /// Exactly one matching row is required. Any other count or a database error is shown here
        /// and invalidates the window instead of reaching Window_Loaded.
        /// </summary>
        public void GetData()
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("SELECT NAME FROM ONEX.ATTRIBUTE WHERE ID = @ID;", Connection);
                Command.Parameters.AddWithValue("@ID", Params.ID);
                DataSet DS = new DataSet();
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                Adapter.Fill(DS, "T");
                DataTable T = DS.Tables["T"];
                if (T.Rows.Count == 1)
                {
                    Attribute.Text =(string)T.Rows[0]["NAME"];                   
                }
                else
                {
                    throw new DorlenoException("Selected Attribute is not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // Runs even when GetConnection failed and Connection is still null.
                ConnectionString.CloseConnection(Connection);
            }
        }

        #endregion

        #region BUTTON/FIXED_BUTTON EVENTS

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Connection = null;
                try
                {
                    // Trimming after validation turns a spaces-only entry into an empty string,
                    // which is rejected before connecting.
                    string AttributeText = Utility.GetValidatedSQLText(Attribute.Text).Trim();
                    if (string.IsNullOrEmpty(AttributeText))
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new SqlCommand("EXEC ONEX.NEWEDITATTRIBUTE @OPERATOR, @SESSION, @ID, @NAME, @NID OUTPUT; ", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", Params.ID);
                    Command.Parameters.AddWithValue("@NAME", AttributeText);
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    // Only a new attribute takes the @NID output; an edited one keeps its ID.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)Command.Parameters["@NID"].Value;
                    }
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                // The dialog closes only after a successful save; otherwise focus returns to the
                // name for another attempt.
                if (Params.Done) { this.Close(); } else { Attribute.Focus(); }
            }
        }
        #endregion
    }
}

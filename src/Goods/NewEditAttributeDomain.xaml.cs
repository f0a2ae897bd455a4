/*
 * Creates or edits one value that belongs to a parent attribute and reports the result through the
 * caller's IOParams. The caller passes the parent's name for read-only display and its ID as
 * ParentID. A positive Params.ID loads the current value from ONEX.ATTRIBUTEDOMAIN. Save sends the
 * trimmed value and ParentID to ONEX.NEWEDITATTRIBUTEDOMAIN, stores the new ID for a fresh value
 * and sets Done, and errors keep the dialog open.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class NewEditAttributeDomain : Window
    {
        /// <summary>
        /// Must carry Name and ParentID as well as ID. ID 0 means a new value, and Done changes
        /// only after a successful save.
        /// </summary>
        public IOParams Params;

        public NewEditAttributeDomain()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #region WINDOW EVENTS

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The parent name is filled in before the mode check, so it appears in both new
                // and edit mode.
                Attribute.Text = Params.Name;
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
            Domain.Focus();
        }

        /// <summary>
        /// Loads only the value's own name. The parent shown above comes from Params, not from this
        /// query. Any row count other than one, or a database error, is shown here and invalidates
        /// the window.
        /// </summary>
        public void GetData()
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("SELECT NAME FROM ONEX.ATTRIBUTEDOMAIN WHERE ID = @ID;", Connection);
                Command.Parameters.AddWithValue("@ID", Params.ID);
                DataSet DS = new DataSet();
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                Adapter.Fill(DS, "T");
                DataTable T = DS.Tables["T"];
                if (T.Rows.Count == 1)
                {
                    Domain.Text =(string)T.Rows[0]["NAME"];
                }
                else
                {
                    throw new DorlenoException("Selected Attribute Value is not available now !");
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
                    // A value of only spaces trims to empty and is rejected before any connection
                    // is opened.
                    string Value = Utility.GetValidatedSQLText(Domain.Text).Trim();
                    if (string.IsNullOrEmpty(Value))
                    {
                        throw new DorlenoException("Attribute Value is empty !");
                    }

                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new SqlCommand("EXEC ONEX.NEWEDITATTRIBUTEDOMAIN @OPERATOR, @SESSION, @ID, @ATTRIBUTE, @NAME, @NID OUTPUT; ", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", Params.ID);
                    // ParentID is sent for both new and edited values.
                    Command.Parameters.AddWithValue("@ATTRIBUTE", Params.ParentID);
                    Command.Parameters.AddWithValue("@NAME", Value);
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();
                    // Only a new value takes the @NID output; an existing one keeps its ID.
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
                // A successful save closes the dialog; otherwise focus returns to the value field.
                if (Params.Done) { this.Close(); } else { Domain.Focus(); }
            }
        }
        #endregion
    }
}

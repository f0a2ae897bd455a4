/*
 * Creates or edits one value that belongs to an attribute. The owning attribute comes from
 * Params.ParentID and is shown by Params.Name. A positive Params.ID loads the value's text. Save
 * passes ID, parent and trimmed text to a stored procedure and reports the resulting ID and Done
 * through Params.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class NewEditAttributeDomain : Window
    {
        /// <summary>
        /// Besides ID, the caller must supply ParentID (the attribute sent with every save) and
        /// Name (shown as the attribute's label).
        /// </summary>
        public IOParams Params;
        //----
        public NewEditAttributeDomain()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shown in both modes; the attribute label is never read from the database.
                Attribute.Text = Params.Name;
                //-----
                if (Params.ID > 0)
                {
                    Title = ("Edit " + Title);
                    // GetData handles its own errors, so focus still moves to the value box
                    // afterwards.
                    GetData();
                }
                else Title = ("New " + Title);
            }
            catch (Exception x)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(x, Title);
            }
            Domain.Focus();
        }
        public void GetData()
        {
            SqlConnection Cn = null;
            try
            {
                Cn = ConnectionString.GetConnection();
                // Only the value text is loaded. The owning attribute is not read back, so
                // ParentID always comes from the caller.
                SqlCommand Cm = new SqlCommand("SELECT NAME FROM ONEX.ATTRIBUTEDOMAIN WHERE ID = @ID;", Cn);
                Cm.Parameters.AddWithValue("@ID", Params.ID);
                //----
                DataSet Ds = new DataSet();
                SqlDataAdapter Da = new SqlDataAdapter(Cm);
                Da.Fill(Ds, "T");
                DataTable Dt = Ds.Tables["T"];
                //----
                if (Dt.Rows.Count == 1)
                {
                    // Exactly one row is required; a DBNull name would throw here and be caught
                    // below.
                    Domain.Text = (string)Dt.Rows[0]["NAME"];
                }
                else throw new DorlenoException("Selected Attribute Value is not available now !");
            }
            catch (Exception x) { this.Invalidate(); ExceptionMessage.ShowError(x, this.Title); }
            finally { ConnectionString.CloseConnection(Cn); }
        }
        private void Window_Close(object sender, MouseButtonEventArgs e) { Close(); }
        private void Cancel_Click(object sender, RoutedEventArgs e) { Close(); }
        /// <summary>
        /// Skipped entirely when loading left the window invalid.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Cn = null;
                try
                {
                    string NAME = Utility.GetValidatedSQLText(Domain.Text).Trim();
                    // Whitespace-only input fails here before any connection is opened.
                    if (string.IsNullOrEmpty(NAME)) throw new DorlenoException("Attribute Value is empty !");
                    //-----
                    Cn = ConnectionString.GetConnection();
                    SqlCommand Cm = new SqlCommand("EXEC ONEX.NEWEDITATTRIBUTEDOMAIN @OPERATOR, @SESSION, @ID, @ATTRIBUTE, @NAME, @NID OUTPUT; ", Cn);
                    Cm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cm.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cm.Parameters.AddWithValue("@ID", Params.ID);
                    // ParentID is sent on edits too, not only for new values.
                    Cm.Parameters.AddWithValue("@ATTRIBUTE", Params.ParentID);
                    Cm.Parameters.AddWithValue("@NAME", NAME);
                    Cm.Parameters.Add("@NID", SqlDbType.Int);
                    Cm.Parameters["@NID"].Direction = ParameterDirection.Output;
                    //-----
                    Cm.ExecuteNonQuery();
                    //-----
                    if (Params.ID == 0) Params.ID = (int)Cm.Parameters["@NID"].Value;
                    // Reached only after a successful execute. For a new value, ID now holds @NID,
                    // and Done lets the window close instead of refocusing the value box.
                    Params.Done = true;
                }
                catch (Exception x) { ExceptionMessage.ShowError(x, Title); }
                finally { ConnectionString.CloseConnection(Cn); }
                //----
                if (Params.Done) Close(); else Domain.Focus();
            }
        }
    }
}

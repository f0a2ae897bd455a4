/*
 * Creates or edits a single attribute name in ONEX.ATTRIBUTE. A positive Params.ID loads the
 * current name; Save sends the trimmed name to a stored procedure. On success it writes the new ID
 * and a Done flag into Params before closing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class NewEditAttribute : Window
    {
        /// <summary>
        /// Caller sets this before showing. ID 0 means new and a positive ID means edit. Done and
        /// ID are read back after the window closes.
        /// </summary>
        public IOParams Params;
        //----
        public NewEditAttribute()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Zero or negative IDs are treated as a new attribute.
                if (Params.ID > 0)
                {
                    Title = ("Edit " + Title);
                    GetData();
                }
                else Title = ("New " + Title);
            }
            catch (Exception x)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(x, Title);
            }
            Attribute.Focus();
        }
        /// <summary>
        /// Reads NAME for Params.ID. No matching row, or any error, invalidates the window and
        /// shows the message, and the connection is always closed.
        /// </summary>
        public void GetData()
        {
            SqlConnection Cn = null;
            try
            {
                Cn = ConnectionString.GetConnection();
                SqlCommand Cm = new SqlCommand("SELECT NAME FROM ONEX.ATTRIBUTE WHERE ID = @ID;", Cn);
                Cm.Parameters.AddWithValue("@ID", Params.ID);
                //----
                DataSet Ds = new DataSet(); SqlDataAdapter Da = new SqlDataAdapter(Cm);
                // Exactly one row is expected, since ID is matched by equality.
                Da.Fill(Ds, "T"); DataTable Dt = Ds.Tables["T"];
                //----
                if (Dt.Rows.Count == 1) Attribute.Text = (string)Dt.Rows[0]["NAME"];
                else throw new DorlenoException("Selected Attribute is not available now !");
            }
            catch (Exception x) { this.Invalidate(); ExceptionMessage.ShowError(x, this.Title); }
            finally { ConnectionString.CloseConnection(Cn); }
        }
        private void Window_Close(object sender, MouseButtonEventArgs e) { Close(); }
        private void Cancel_Click(object sender, RoutedEventArgs e) { Close(); }
        /// <summary>
        /// Saving only happens when load left the window valid.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Cn = null;
                try
                {
                    // Trimming after GetValidatedSQLText makes a blank entry fail the empty check.
                    string NAME = Utility.GetValidatedSQLText(Attribute.Text).Trim();
                    if (string.IsNullOrEmpty(NAME)) throw new DorlenoException("Name is empty !");
                    //-----
                    Cn = ConnectionString.GetConnection();
                    // @ID 0 makes the procedure create a record and return its ID in @NID. A
                    // positive @ID updates that record.
                    SqlCommand Cm = new SqlCommand("EXEC ONEX.NEWEDITATTRIBUTE @OPERATOR, @SESSION, @ID, @NAME, @NID OUTPUT; ", Cn);
                    Cm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cm.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cm.Parameters.AddWithValue("@ID", Params.ID);
                    Cm.Parameters.AddWithValue("@NAME", NAME);
                    // Output parameter declared with type only; the value is read after execution.
                    Cm.Parameters.Add("@NID", SqlDbType.Int);
                    Cm.Parameters["@NID"].Direction = ParameterDirection.Output;
                    //-----
                    Cm.ExecuteNonQuery();
                    //-----
                    if (Params.ID == 0) Params.ID = (int)Cm.Parameters["@NID"].Value;
                    // Set only when ExecuteNonQuery returns without an exception. Done then closes
                    // the window; otherwise focus returns to the name box.
                    Params.Done = true;
                }
                catch (Exception x) { ExceptionMessage.ShowError(x, Title); }
                finally { ConnectionString.CloseConnection(Cn); }
                //----
                if (Params.Done) Close(); else Attribute.Focus();
            }
        }
    }
}

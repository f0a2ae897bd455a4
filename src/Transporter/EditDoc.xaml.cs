/*
 * Lets the user rename one shipping method: on load it reads DOCNAME for Params.ID from
 * ONEX.SHIPMETHOD into the DocName box, and Save passes the trimmed text, the current operator and
 * the session to the ONEX.EDITSHIPMETHOD procedure. The caller fills Params before showing the
 * window and reads Params.Done afterwards. Only a successful save sets Done and closes the window.
 * A failed load calls Invalidate(), and Save runs only while IsValid() returns true.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;

namespace Dorleno.Transporter
{
    public partial class EditShippingMethod : Window
    {
        /// <summary>
        /// Shared with the caller: ID and Name are read here, and Done is written after a
        /// successful save.
        /// </summary>
        public IOParams Params;

        public EditShippingMethod()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Params.Name is read outside the try block, so Params must be assigned before the
            // window loads.
            DocCaption.Text = "Document Name (" + Params.Name + ")";

            try
            {
                GetData();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            DocName.Focus();
        }

        public void GetData()
        {
            SqlConnection Cn = null;

            try
            {
                Cn = ConnectionString.GetConnection();

                SqlCommand cmd = new SqlCommand("SELECT DOCNAME FROM ONEX.SHIPMETHOD WHERE ID = @ID;", Cn);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet Set = new DataSet();
                SqlDataAdapter Ad = new SqlDataAdapter(cmd);

                Ad.Fill(Set, "T");
                DataTable Table = Set.Tables["T"];

                // Only a single matching row is accepted, so zero rows or several rows both end in
                // the error below. A NULL DOCNAME would fail the string cast and be reported
                // through the same catch.
                if (Table.Rows.Count == 1)
                {
                    DocName.Text = (string)Table.Rows[0]["DOCNAME"];
                }
                else
                {
                    throw new DorlenoException("Selected\nShipping Method is not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                Cn.CloseConnection();
            }
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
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
                SqlConnection Cn = null;

                try
                {
                    // After Trim, text of only spaces becomes empty and is rejected below before
                    // any connection opens; for example, "  Air  " becomes "Air".
                    string Name = Utility.GetValidatedSQLText(DocName.Text).Trim();

                    if (string.IsNullOrEmpty(Name)) throw new DorlenoException("Document Name is empty !");

                    Cn = ConnectionString.GetConnection();

                    SqlCommand cmd = new SqlCommand("EXEC ONEX.EDITSHIPMETHOD @OPERATOR, @SESSION, @ID, @DOCNAME; ", Cn);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@DOCNAME", Name);

                    cmd.ExecuteNonQuery();

                    // Reached only when ExecuteNonQuery did not throw; any exception skips it, so
                    // the window stays open and focus returns to DocName.
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    Cn.CloseConnection();
                }

                if (Params.Done)
                    Close();
                else
                    DocName.Focus();
            }
        }
    }
}

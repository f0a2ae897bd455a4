/*
 * Edits the document name stored for one shipping method. On load the caption shows Params.Name,
 * and the current DOCNAME for Params.ID is read from ONEX.SHIPMETHOD into the text box. Save sends
 * the trimmed name, together with the operator and session from Settings, to the
 * ONEX.EDITSHIPMETHOD stored procedure. It sets Params.Done and closes only when that call
 * succeeds.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Transporter
{
    public partial class EditShippingMethod
    {
        /// <summary>
        /// Must be set by the caller before showing the window. Name feeds the caption and ID is
        /// the key for both the query and the save. Done is set to true only after a successful
        /// save.
        /// </summary>
        public IOParams Params;

        public EditShippingMethod()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DocCaption.Text = "Document Name (" + Params.Name + ")";
            try
            {
                GetData();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            DocName.Focus();
        }
        public void GetData()
        {
            SqlConnection connection = null;
            try
            {
                connection = ConnectionString.GetConnection();
                string text = "SELECT DOCNAME FROM ONEX.SHIPMETHOD WHERE ID = @ID;";

                SqlCommand command = new(text, connection);
                command.Parameters.AddWithValue("@ID", Params.ID);
                DataSet DS = new DataSet();
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                adapter.Fill(DS, "T");
                DataTable dtCurrency = DS.Tables["T"];

                // Exactly one row is required, and zero rows raise the unavailable message. A
                // DBNull DOCNAME would fail the string cast, and that error is shown here as well.
                if (dtCurrency.Rows.Count == 1)
                {
                    DocName.Text = (string)dtCurrency.Rows[0]["DOCNAME"];
                }
                else
                {
                    throw new DorlenoException("Selected\nShipping Method is not available now !");
                }

                return;
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs on every path, including the early return after a successful read, so the
                // connection is always handed back.
                ConnectionString.CloseConnection(connection);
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
                SqlConnection connection = null;
                try
                {
                    // A name that is blank after trimming, for example "   ", is rejected before
                    // any connection is opened.
                    string Doc = Utility.GetValidatedSQLText(DocName.Text).Trim();
                    if (string.IsNullOrEmpty(Doc)) { throw new DorlenoException("Document Name is empty !"); }
                    connection = ConnectionString.GetConnection();
                    // The procedure receives the operator and session from Settings, along with
                    // the method ID and the new name.
                    string Text = "EXEC ONEX.EDITSHIPMETHOD @OPERATOR, @SESSION, @ID, @DOCNAME; ";
                    SqlCommand command = new(Text, connection);
                    command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    command.Parameters.AddWithValue("@ID", Params.ID);
                    command.Parameters.AddWithValue("@DOCNAME", Doc);
                    command.ExecuteNonQuery();
                    // Reached only if ExecuteNonQuery returned without throwing.
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(connection);
                }

                // This is decided after the finally block, so the connection is already closed. On
                // failure the window stays open and focus returns to DocName for another try.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    DocName.Focus();
                }
            }
        }
    }
}

/*
 * Dialog that creates a new invoice type or edits an existing one, depending on whether Params.ID
 * is 0. On load it sets the caption and, for an edit, fills the name and short name from Params.
 * Save calls the ONEX.NEWEDITINVOICETYPE stored procedure with the current operator and session,
 * copies the generated ID back into Params for a new record, and sets Params.Done so the caller
 * can tell the save succeeded. The caller must assign Params before the window loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for NewEditInvoiceType.xaml
    /// </summary>
    public partial class NewEditInvoiceType : Window
    {
        /// <summary>
        /// Set by the caller before the window is shown. On a successful save, Done is set to true,
        /// and for a new record ID receives the new key.
        /// </summary>
        public IOParams Params;

        public NewEditInvoiceType()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // An ID of 0 means a new record. Any positive ID is treated as an edit, and the fields
            // are prefilled from Params.
            Caption.Text = (Params.ID == 0 ? "New" : "Edit") + " Document Name";
            if (Params.ID > 0)
            {
                InvoiceType.Text = Params.Name;
                ShortName.Text = Params.ShortName;
            }
            InvoiceType.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection con = null;
                try
                {
                    // The name is validated and then trimmed, so input made only of spaces fails
                    // the empty check below. That error is shown by the catch block, and the
                    // window stays open.
                    string it = Utility.GetValidatedSQLText(InvoiceType.Text).Trim();
                    if (string.IsNullOrEmpty(it))
                        throw new DorlenoException("Text is empty !");
                    con = ConnectionString.GetConnection();
                    SqlCommand cmd = new SqlCommand("EXEC ONEX.NEWEDITINVOICETYPE @OPERATOR, @SESSION, @ID, @NAME, @SHORTNAME, @NID OUTPUT; ", con);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@NAME", it);
                    cmd.Parameters.AddWithValue("@SHORTNAME", Utility.GetValidatedSQLText(ShortName.Text).Trim());
                    cmd.Parameters.Add("@NID", SqlDbType.Int);
                    cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();
                    // The output ID is copied only for inserts, so an edit keeps the ID the caller
                    // passed in.
                    if (Params.ID == 0)
                        Params.ID = (int)cmd.Parameters["@NID"].Value;
                    Params.Done = true;
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(con);
                }
                // After a failed save the window stays open and focus returns to the name field
                // for correction.
                if (Params.Done)
                    Close();
                else
                    InvoiceType.Focus();
            }
        }
    }
}

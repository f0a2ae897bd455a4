/*
 * Creates or edits a label form record that holds a name and form text. When Params.ID is above
 * zero, the window loads that record from ONEX.PRINTFORM; otherwise it starts blank. Saving sends
 * the values to the ONEX.NEWEDITLABEL procedure and writes a new record's ID back into Params. It
 * then sets Params.Done so the caller can tell that a save happened. A list of barcode fields lets
 * the user copy a field's text to the clipboard for use in the form text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Net.Mail;
using System.Net.Mime;
using Dorleno.Accounting;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno.Printing
{
    /// <summary>
    /// Interaction logic for NewEditBarForm.xaml
    /// </summary>
    public partial class NewEditBarForm : Window
    {
        /// <summary>
        /// Shared with the caller: the ID is read on load and save, and after a successful save the
        /// new ID and the Done flag are written back.
        /// </summary>
        public IOParams Params;
        public NewEditBarForm()
        {
            // Required to initialize variables
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The field list is filled and its first entry selected before the record is loaded,
            // so the list is usable even if loading fails.
            Fields.ItemsSource = PrintHelper.GetBarcodeFields();
            Fields.SelectedIndex = 0;
            try
            {
                // An ID above zero means edit mode and loads the record. Zero or a negative ID
                // opens an empty new form. The title gets the matching prefix.
                if (Params.ID > 0)
                {
                    this.Title = "Edit " + this.Title;
                    GetData();
                }
                else
                    this.Title = "New " + this.Title;
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            FormName.Focus();
        }

        public void GetData()
        {
            SqlConnection con = null;
            try
            {
                con = ConnectionString.GetConnection();
                string sql, table;
                SqlCommand cmd;

                sql = "SELECT * FROM ONEX.PRINTFORM WHERE ID = @ID;";
                cmd = new SqlCommand(sql, con);
                cmd.Parameters.AddWithValue("@ID", Params.ID);

                DataSet ds = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, table = "T");
                DataTable dt = ds.Tables[table];
                // Exactly one row must come back. Otherwise the thrown error is caught below like
                // any other load failure.
                if (dt.Rows.Count == 1)
                {
                    this.FormName.Text = (string)dt.Rows[0]["NAME"];
                    this.FormText.Text = (string)dt.Rows[0]["FORMTEXT"];
                }
                else
                    throw new DorlenoException("Selected Label Form is not available now !");
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(con);
            }

        }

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
                SqlConnection con = null;
                try
                {
                    // Trimming happens after validation, so a name of only spaces becomes empty
                    // and is rejected. The form text is sent untrimmed.
                    string name = Utility.GetValidatedSQLText(FormName.Text).Trim();
                    if (String.IsNullOrEmpty(name))
                        throw new DorlenoException("Name is empty !");


                    con = ConnectionString.GetConnection();

                    string sql;
                    sql = "EXEC ONEX.NEWEDITLABEL @OPERATOR, @SESSION, @ID, @NAME, @TEXT, @NID OUTPUT; ";
                    SqlCommand cmd = new SqlCommand(sql, con);

                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@NAME", name);
                    cmd.Parameters.AddWithValue("@TEXT", FormText.Text);
                    // @NID is declared as an Int output before execution so that its value can be
                    // read after the call.
                    cmd.Parameters.Add("@NID", SqlDbType.Int);
                    cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();

                    // Only a new record (ID 0) takes the ID returned in @NID, while an edited
                    // record keeps its own. Done is set last, so a failure at any earlier step
                    // skips it.
                    if (Params.ID == 0)
                        Params.ID = (int)cmd.Parameters["@NID"].Value;
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(con);
                }

                // After a successful save the window closes. Otherwise it stays open and focus
                // returns to the name for correction.
                if (Params.Done)
                    this.Close();
                else
                    FormName.Focus();
            }
        }

        /// <summary>
        /// Replaces the clipboard contents with the Field text of the selected barcode field.
        /// </summary>
        private void Field_Copy(object sender, RoutedEventArgs e)
        {
            Clipboard.Clear();
            Clipboard.SetText(((BarcodeField)Fields.SelectedValue).Field);
        }
    }
}

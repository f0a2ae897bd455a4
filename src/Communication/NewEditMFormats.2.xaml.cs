/*
 * A window for creating a new message format record or editing an existing one, and for uploading
 * a template file tied to that record. Callers pass an IOParams before showing it. ID 0 means a
 * new record and a positive ID loads that row through GetData. Save_Click sends every field to a
 * stored procedure, writes the new ID back into Params for inserts, and sets Params.Done so the
 * caller can tell whether the save worked. Select_Click stores a local path in FileName, and
 * UploadAsync later sends that file under a name built from Params.ID.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Win32;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Communication
{
    public partial class NewEditMFormats : Window
    {
        /// <summary>
        /// Shared with the caller: ID chooses new (0) or edit (&gt; 0) mode, and on return Done
        /// reports success and ID holds the new record's ID after an insert.
        /// </summary>
        public IOParams Params;
        /// <summary>
        /// Local path picked in Select_Click for upload only; it is not the GivenFileName field
        /// saved with the record, and empty means UploadAsync does nothing.
        /// </summary>
        string FileName = "";

        public NewEditMFormats()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A lifted comparison against a null ID is false, so a null Params shows "New".
                SubCaption.Text = Params?.ID > 0 ? "Edit" : "New";

                // The > is evaluated before ==, so a null Params gives false and the panel is
                // enabled only in edit mode.
                Fpanel.IsEnabled = Params?.ID > 0 == true;

                Help.ToolTip = "Fields for Invoices\n\n" +
                    "<PARTY> : Customer or Supplier Name\n" +
                    "<DATE> : Invoice Date\n" +
                    "<NUMBER> : Invoice Number\n" +
                    "<CURRENCY> : Currency Symbol\n" +
                    "<AMOUNT> : Invoice Amount\n" +
                    "<MEDIA> : Media File Name\n\n" +
                    "Fields for Customer Cards\n\n" +
                    "<CARD> : Card Number\n" +
                    "<POINTS> : Points";

                if (Params?.ID > 0)
                {
                    GetData();
                }

                // Runs after GetData, so a stored value wins and this default only fills an empty
                // box, as on a new record.
                if (string.IsNullOrEmpty(Variables.Text.Trim()))
                {
                    Variables.Text = "<PARTY>#<DATE>#<NUMBER>#<AMOUNT>";
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, "");
            }

            // Runs even after an error so the name box always takes focus.
            this.MFName.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Fills the text boxes from the single row whose ID matches Params.ID. Zero or several
        /// rows raise a DorlenoException, and a DBNull column makes its string cast throw. Both are
        /// caught here and shown with the window title, and the connection is handed back in
        /// finally.
        /// </summary>
        public void GetData() // Edit Mode
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.MESSAGEFORMATS WHERE ID = @ID;", Connection);
                Command.Parameters.AddWithValue("@ID", Params?.ID);
                DataSet dataSet = new DataSet();
                SqlDataAdapter dataAdapter = new SqlDataAdapter(Command);
                dataAdapter.Fill(dataSet, "T");
                DataTable dataTable = dataSet.Tables["T"];
                // Example: a record deleted after the list was opened returns 0 rows and lands in
                // the else branch.
                if (dataTable.Rows.Count == 1)
                {
                    MFName.Text = (string)dataTable.Rows[0]["NAME"];
                    ServiceId.Text = (string)dataTable.Rows[0]["MESSAGEID"];
                    ContentId.Text = (string)dataTable.Rows[0]["CONTENTID"];
                    Variables.Text = (string)dataTable.Rows[0]["VARIABLES"];
                    AccessToken.Text = (string)dataTable.Rows[0]["ACCESSTOKEN"];
                    PhoneId.Text = (string)dataTable.Rows[0]["PHONEID"];
                    TemplateName.Text = (string)dataTable.Rows[0]["TEMPLATE"];
                    LangId.Text = (string)dataTable.Rows[0]["LANGID"];
                    GivenFileName.Text = (string)dataTable.Rows[0]["FILENAME"];
                }
                else
                {
                    throw new DorlenoException("Selected\nMessage Format is not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // When validation fails the save is skipped, but the Done check below still runs.
            if (this.IsValid()) // Required fields validation ok
            {
                SqlConnection Connection = null;
                try
                {
                    // Whitespace-only input trims to empty, so it fails the check below.
                    string Name = Utility.GetValidatedSQLText(MFName.Text).Trim();
                    if (string.IsNullOrEmpty(Name))
                        throw new DorlenoException("Name is empty !");

                    string MessageId = Utility.GetValidatedSQLText(ServiceId.Text).Trim();
                    string ContentId = Utility.GetValidatedSQLText(this.ContentId.Text).Trim();
                    // Unlike the other fields, only trimmed and not passed through
                    // GetValidatedSQLText.
                    string Variables = this.Variables.Text.Trim();
                    string AccessToken = Utility.GetValidatedSQLText(this.AccessToken.Text).Trim();
                    string PhoneId = Utility.GetValidatedSQLText(this.PhoneId.Text).Trim();
                    string TemplateName = Utility.GetValidatedSQLText(this.TemplateName.Text).Trim();
                    string LangId = Utility.GetValidatedSQLText(this.LangId.Text).Trim();
                    string GivenFileName = Utility.GetValidatedSQLText(this.GivenFileName.Text).Trim();

                    Connection = ConnectionString.GetConnection();
                    // One procedure serves insert and update, switched by @ID; @NID returns the
                    // record's ID.
                    SqlCommand Command = new SqlCommand("EXEC ONEX.NEWEDITMESSAGEFORMAT @OPERATOR, @SESSION, @ID, @NAME, @MESSAGEID, @CONTENTID, @VARIABLES, @ACCESSTOKEN, @PHONEID, @TEMPLATE, @LANGID, @FILENAME, @NID OUTPUT; ", Connection);

                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ID", Params?.ID);
                    Command.Parameters.AddWithValue("@NAME", Name);
                    Command.Parameters.AddWithValue("@MESSAGEID", MessageId);
                    Command.Parameters.AddWithValue("@CONTENTID", ContentId);
                    Command.Parameters.AddWithValue("@VARIABLES", Variables);
                    Command.Parameters.AddWithValue("@ACCESSTOKEN", AccessToken);
                    Command.Parameters.AddWithValue("@PHONEID", PhoneId);
                    Command.Parameters.AddWithValue("@TEMPLATE", TemplateName);
                    Command.Parameters.AddWithValue("@LANGID", LangId);
                    Command.Parameters.AddWithValue("@FILENAME", GivenFileName);
                    // An Int output parameter with no input value; it is read only after
                    // ExecuteNonQuery.
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();

                    // Only an insert (ID 0) copies the new ID back, so a later upload can name its
                    // file by it.
                    if (Params?.ID == 0)
                    {
                        Params.ID = (int)Command.Parameters["@NID"].Value;
                    }

                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    // Any failure clears Done, which keeps the window open below.
                    Params.Done = false;
                    ExceptionMessage.ShowError(ex, "");
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
            }

            // A null Params counts as not done; after failed validation Done keeps whatever value
            // it already had.
            if (Params?.Done ?? false)
            {
                Close();
            }
            else
            {
                this.MFName.Focus();
            }
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Message.Text = "";
            // Replaces any earlier choice; an empty result leaves nothing for UploadAsync to send.
            FileName = Utility.FileExplorer(this, true, "*");
            Url.Text = FileName;
        }

        /// <summary>
        /// Disables the whole window while the indicator runs; StopWait undoes both and is called
        /// from a finally.
        /// </summary>
        private void StartWait()
        {
            IsEnabled = false;
            Wait.StartWait();
        }
        private void StopWait()
        {
            IsEnabled = true;
            Wait.StopWait();
        }

        private void Upload_Click(object sender, RoutedEventArgs e)
        {
            // The task is not awaited, so the handler returns at the first await and the outcome
            // is shown only through Message.
            UploadAsync();
        }

        /// <summary>
        /// Returns false without touching the UI when no file was chosen, and otherwise returns the
        /// upload result.
        /// </summary>
        private async Task<bool> UploadAsync()
        {
            bool Done = false;

            if (!string.IsNullOrEmpty(FileName))
            {
                Message.Text = "Uploading template file . . .";
                StartWait();

                // The remote name is derived from the record ID and the local file name.
                string TemplateFile = MessagingClient.TemplateFileName(Params.ID, FileName);

                try
                {
                    Done = await MessagingClient.Upload(FileName, TemplateFile);
                }
                catch (Exception ex)
                {
                    Done = false;
                    ExceptionMessage.ShowError(ex, "");
                }
                finally
                {
                    // In finally so the window is re-enabled and a status shown on success,
                    // failure or exception.
                    StopWait();
                    if (Done)
                    {
                        // Example: with TemplateFile "x.png" this shows "Url : " +
                        // MessagingClient.Url + "data/x.png".
                        Url.Text = "Url : " + MessagingClient.Url + "data/" + TemplateFile;
                        Message.Text = "Upload succeeded.";
                    }
                    else
                    {
                        Message.Text = "Upload failed !";
                    }
                }
            }

            return Done;
        }
    }
}

/*
 * Creates or edits one message format row in ONEX.MESSAGEFORMATS, plus an optional media file
 * uploaded for it. The caller sets Params before showing the window: an ID above zero loads that
 * row through GetData, and zero starts a new one. Save_Click sends every field to
 * ONEX.NEWEDITMESSAGEFORMAT. For a new row it copies the id returned in @NID into Params.ID, then
 * sets Params.Done, which closes the window and tells the caller the save went through.
 * Select_Click and UploadAsync share FileName: the first stores the chosen path and the second
 * uploads it under a name built from the saved ID.
 */
namespace Dorleno.Communication;

using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;

/// <summary>
/// Interaction logic for NewEditMFormats.xaml
/// </summary>
public partial class NewEditMFormats : Window
{
    /// <summary>
    /// Local path chosen in Select_Click; UploadAsync does nothing while it is null or empty.
    /// </summary>
    private string FileName = "";
    /// <summary>
    /// Shared with the caller: ID picks edit or new and receives the new id after a save, and Done
    /// reports whether a save succeeded.
    /// </summary>
    public IOParams Params;
    public NewEditMFormats()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // With a null Params the comparison is false, so the window shows "New" and keeps the
            // file panel disabled.
            SubCaption.Text = Params?.ID > 0 ? "Edit" : "New";
            // Uploading needs a saved record because UploadAsync builds the target file name from
            // Params.ID.
            Fpanel.IsEnabled = Params?.ID > 0;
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
            // A new format, or one saved with no variables, gets a default list of placeholder
            // names separated by '#'.
            if (string.IsNullOrEmpty(Variables.Text.Trim()))
            {
                Variables.Text = "<PARTY>#<DATE>#<NUMBER>#<AMOUNT>";
            }
        }
        catch (Exception error)
        {
            this.Invalidate();
            ExceptionMessage.ShowError(error, Title);
        }
        MFName.Focus();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    public void GetData()
    {
        SqlConnection Connection = null;
        try
        {
            Connection = ConnectionString.GetConnection();
            SqlCommand Command = new("SELECT * FROM ONEX.MESSAGEFORMATS WHERE ID = @ID;", Connection);
            // A null Params sends DBNull, which matches no row, so the row-count check below
            // reports the format as unavailable.
            _ = Command.Parameters.AddWithValue("@ID", (object)Params?.ID ?? DBNull.Value);
            DataSet dataSet = new();
            SqlDataAdapter dataAdapter = new(Command);
            _ = dataAdapter.Fill(dataSet, "T");
            DataTable dataTable = dataSet.Tables["T"];
            // Zero rows or more than one are both treated as unavailable; each cast below throws
            // if its column holds NULL, and the catch reports that error.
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
        catch (Exception error)
        {
            this.Invalidate();
            ExceptionMessage.ShowError(error, Title);
        }
        finally
        {
            // Runs on success and failure alike, so the connection never stays open after loading.
            ConnectionString.CloseConnection(Connection);
        }
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        if (this.IsValid())
        {
            SqlConnection Connection = null;
            try
            {
                // The name is checked after validation and trimming, so a name of only spaces is
                // rejected here.
                string Name = Utility.GetValidatedSQLText(MFName.Text).Trim();
                if (string.IsNullOrEmpty(Name))
                {
                    throw new DorlenoException("Name is empty !");
                }
                string messageid = Utility.GetValidatedSQLText(ServiceId.Text).Trim();
                string contentid = Utility.GetValidatedSQLText(ContentId.Text).Trim();
                // Variables is only trimmed; every other field goes through GetValidatedSQLText.
                string variables = Variables.Text.Trim();
                string accessToken = Utility.GetValidatedSQLText(AccessToken.Text).Trim();
                string phoneid = Utility.GetValidatedSQLText(PhoneId.Text).Trim();
                string template = Utility.GetValidatedSQLText(TemplateName.Text).Trim();
                string langid = Utility.GetValidatedSQLText(LangId.Text).Trim();
                string filename = Utility.GetValidatedSQLText(GivenFileName.Text).Trim();
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new(
                    "EXEC ONEX.NEWEDITMESSAGEFORMAT @OPERATOR, @SESSION, @ID, @NAME, @MESSAGEID, @CONTENTID, @VARIABLES, @ACCESSTOKEN, @PHONEID, @TEMPLATE, @LANGID, @FILENAME, @NID OUTPUT; ",
                    Connection);
                _ = Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                _ = Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                _ = Command.Parameters.AddWithValue("@ID", Params?.ID);
                _ = Command.Parameters.AddWithValue("@NAME", Name);
                _ = Command.Parameters.AddWithValue("@MESSAGEID", messageid);
                _ = Command.Parameters.AddWithValue("@CONTENTID", contentid);
                _ = Command.Parameters.AddWithValue("@VARIABLES", variables);
                _ = Command.Parameters.AddWithValue("@ACCESSTOKEN", accessToken);
                _ = Command.Parameters.AddWithValue("@PHONEID", phoneid);
                _ = Command.Parameters.AddWithValue("@TEMPLATE", template);
                _ = Command.Parameters.AddWithValue("@LANGID", langid);
                _ = Command.Parameters.AddWithValue("@FILENAME", filename);
                // Output parameter that receives the procedure's id; it is read only when a new
                // row was created.
                _ = Command.Parameters.Add("@NID", SqlDbType.Int);
                Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                _ = Command.ExecuteNonQuery();
                // Only for a new row: if the procedure returns 17 in @NID, Params.ID becomes 17
                // and the caller can find the row it just created.
                if (Params?.ID == 0)
                {
                    Params.ID = (int)Command.Parameters["@NID"].Value;
                }
                Params.Done = true;
            }
            catch (Exception error)
            {
                // A failed save clears Done, so the check below keeps the window open for
                // correction.
                Params.Done = false;
                ExceptionMessage.ShowError(error, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }
        // The window closes only after a successful save; otherwise focus returns to the name box.
        if (Params?.Done ?? false)
        {
            Close();
        }
        MFName.Focus();
    }

    private void Select_Click(object sender, RoutedEventArgs e)
    {
        Message.Text = "";
        // An empty result leaves FileName empty, so a later Upload does nothing.
        FileName = Utility.FileExplorer(this, true, "*");
        Url.Text = FileName;
    }

    private void StartWait()
    {
        // Disabling the whole window stops a second upload or a save from starting while this one
        // runs.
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
        // The task is not awaited; UploadAsync shows its own errors and status, and its result is
        // discarded.
        _ = UploadAsync();
    }

    private async Task<bool> UploadAsync()
    {
        bool Done = false;
        if (!string.IsNullOrEmpty(FileName))
        {
            Message.Text = "Uploading template file . . .";
            StartWait();
            // The target name combines the saved record ID with the chosen file, which is why the
            // panel is enabled only when editing.
            string TemplateFile = MessagingClient.TemplateFileName(Params.ID, FileName);
            try
            {
                Done = await MessagingClient.Upload(FileName, TemplateFile);
            }
            catch (Exception Error)
            {
                Done = false;
                ExceptionMessage.ShowError(Error, Title);
            }
            finally
            {
                // Runs whether Upload returned false or threw, so the window is always re-enabled
                // and the outcome always shown.
                StopWait();
                if (Done)
                {
                    // The address shown is MessagingClient.Url followed by "data/" and the target
                    // file name.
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

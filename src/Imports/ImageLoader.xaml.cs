/*
 * Uploads a local bmp, jpeg or png image to an image server and exposes the resulting address in
 * FileUrl for the code that opened the window. File_Down checks the chosen file's content type,
 * Upload_Click checks both text boxes and UploadImageAsync posts the file as multipart form data.
 * The server URL is prefilled from Settings.ImageServer. Data administrators can open the expander
 * and save a new URL, which is stored through a stored procedure before the in-memory setting is
 * updated.
 */
using Microsoft.Data.SqlClient;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Imports
{
    /// <summary>
    /// Interaction logic for ImageLoader.xaml
    /// </summary>
    public partial class ImageLoader : Window
    {
        /// <summary>
        /// Read by the caller after the window closes; it is set only after a successful upload and
        /// cleared by Cancel.
        /// </summary>
        public string FileUrl = "";
        /// <summary>
        /// Set in File_Down from the file extension and sent as the upload part's media type.
        /// </summary>
        public string ContentType = "";

        public ImageLoader()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Url.Text = Settings.ImageServer;
            // Only data administrators may open the part where the server URL is edited and saved.
            UrlExpander.IsEnabled = Settings.Global.IsDataAdministrator;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void StartWait()
        {
            // Disabling the whole window blocks further clicks until StopWait runs in the finally
            // block.
            IsEnabled = false;
            Wait.StartWait();
        }

        private void StopWait()
        {
            Wait.StopWait();
            IsEnabled = true;
        }

        private void File_Down(object sender, MouseButtonEventArgs e)
        {
            string file = Utility.FileExplorer(this, true, "");
            if (!string.IsNullOrEmpty(file))
            {
                ContentType = WSender.GetContentType(WSender.GetExtension(file)).ToLower();
                // A substring check on the lowercased type, so a type such as "image/png" passes;
                // anything else leaves FileName unchanged.
                if (ContentType.Contains("bmp") || ContentType.Contains("jpeg") || ContentType.Contains("png"))
                {
                    FileName.Text = file;
                }
                else
                {
                    AlertBox.MessageBoxEx("Invalid file type !\nPlease select a bmp/jpeg/png/jpg file.", "File", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            FileUrl = "";
            Close();
        }

        public async Task<bool> UploadImageAsync()
        {
            bool done = false;
            try
            {
                StartWait();
                using (HttpClient httpClient = new HttpClient())
                using (var form = new MultipartFormDataContent())
                using (var fileStream = new FileStream(FileName.Text.Trim(), FileMode.Open, FileAccess.Read))
                using (var fileContent = new StreamContent(fileStream))
                {
                    // The part is named "file" and carries the original file name without its
                    // folder.
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue(ContentType);
                    form.Add(fileContent, "file", Path.GetFileName(FileName.Text.Trim()));

                    // The endpoint is the server URL plus "/api/saveimage", so a typed URL with a
                    // trailing slash yields a double slash.
                    HttpResponseMessage response = await httpClient.PostAsync(Url.Text.Trim() + "/api/saveimage", form);
                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        var data = Newtonsoft.Json.JsonConvert.DeserializeObject<FileResponse>(json);
                        if (data.status == "success")
                        {
                            FileUrl = Url.Text.Trim() + data.url;
                            UploadButton.IsEnabled = false;
                            done = true;
                        }
                    }
                    else
                    {
                        // Thrown so the catch below shows the HTTP status code to the user.
                        throw new DorlenoException($"Error: {response.StatusCode}");
                    }
                }
            }
            catch (Exception ex)
            {
                done = false;
                ExceptionMessage.ShowError(ex, "Upload File");
            }
            finally
            {
                // Runs before the success message, so the window is enabled again while the
                // message box is shown.
                StopWait();
            }

            if (done)
            {
                AlertBox.MessageBoxEx("Image uploaded successfully !\nurl : " + FileUrl, "File Upload", MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
            }
            return done;
        }


        private async void Upload_Click(object sender, RoutedEventArgs e)
        {
            // Both the selected file and the server URL must be non-empty after trimming before an
            // upload is attempted.
            if (!string.IsNullOrEmpty(FileName.Text.Trim()) && !string.IsNullOrEmpty(Url.Text.Trim()))
            {
                await UploadImageAsync();
            }
            else
            {
                AlertBox.MessageBoxEx("Please select a valid image file\nand enter the url of image server !", "Upload", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }


        private void Url_Save(object sender, MouseButtonEventArgs e)
        {
            bool Done = false;
            SqlConnection connection = null!;
            try
            {
                string url = Url.Text.ToLower().Trim();
                // Only a non-empty value containing "http" is accepted; it is lowercased and
                // trimmed before being saved.
                if (url.Length == 0 || !url.Contains("http"))
                {
                    throw new DorlenoException("Invalid image server url !");
                }

                connection = ConnectionString.GetConnection();
                // The stored procedure receives the current operator and session along with the
                // new URL.
                SqlCommand com = new SqlCommand("EXEC ONEX.IMAGESERVER @OPERATOR, @SESSION, @SERVER; ", connection);
                com.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                com.Parameters.AddWithValue("@SESSION", Settings.Session);
                com.Parameters.AddWithValue("@SERVER", url);
                com.ExecuteNonQuery();

                // Updated only after the command succeeds, so a database error leaves the current
                // setting unchanged.
                Settings.ImageServer = url;
                Done = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
            }
            if (Done)
            {
                AlertBox.MessageBoxEx("Saved image server url !", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }

}

/*
 * Sends a WhatsApp template message through the Graph API. The header can carry a file uploaded
 * first or a linked image. SendMessage uploads filePath when it is set, then posts the template
 * with body parameters taken from variables in order. MessageFormat supplies the access token,
 * phone id, template name, language and file name, so it must be set before sending. Outcomes show
 * in message boxes, and the returned bool tells whether the message post succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace Dorleno
{
    class WSender
    {
        /// <summary>
        /// When true, suppresses the success box so a bulk run does not show one per recipient.
        /// Failure boxes still appear.
        /// </summary>
        public bool isbulk = false;
        public WMessageFormat MessageFormat { get; set; }

        public string recipientNumber = "";

        /// <summary>
        /// A non-empty path makes the message carry the uploaded file as a document header. It
        /// takes precedence over imageUrl.
        /// </summary>
        public string filePath = "";
        /// <summary>
        /// Used only when filePath is empty. The image is sent as a link and is not uploaded.
        /// </summary>
        public string imageUrl = "";

        public List<string> variables = new List<string>();

        /// <summary>
        /// With no file, mediaId stays "" and the send goes ahead. A failed upload, or an upload
        /// reply without an id, gives null and skips sending, so the result is false. Exceptions
        /// such as a missing file are shown and also return false.
        /// </summary>
        public async Task<bool> SendMessage()
        {
            bool done = false;
            try
            {
                string mediaId = "";
                if (!string.IsNullOrEmpty(filePath))
                    mediaId = await UploadFileAsync();
                if (mediaId != null)
                {
                    done = await SendTemplateMessageAsync(mediaId);
                }
            }
            catch (Exception ex)
            {
                done = false;
                AlertBox.MessageBoxEx(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return done;
        }

        private async Task<string> UploadFileAsync()
        {
            using (var client = new HttpClient())
            {
                // Determine the correct MIME type for the file dynamically
                string mimeType = GetContentType(GetExtension(filePath));

                // The upload and the message post both authenticate with the same bearer token
                // from MessageFormat.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", MessageFormat.AccessToken);

                using var formData = new MultipartFormDataContent();
                // The FileStream belongs to fileContent, which formData disposes at the end of its
                // using. A missing file throws here, and SendMessage catches it.
                var fileContent = new StreamContent(new FileStream(filePath, FileMode.Open, FileAccess.Read));
                fileContent.Headers.ContentType = new MediaTypeHeaderValue(mimeType); // Dynamically set MIME type                
                
                // The uploaded part uses MessageFormat.GivenFileName as its name, not the name
                // from filePath.
                formData.Add(fileContent, "file", MessageFormat.GivenFileName); // Include file name
                formData.Add(new StringContent("whatsapp"), "messaging_product");

                string url = "https://graph.facebook.com/v17.0/" + MessageFormat.PhoneId + "/media";
                var response = await client.PostAsync(url, formData);

                var responseContent = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    // Parse throws if a success body is not JSON, and SendMessage catches that.
                    var jsonResponse = JObject.Parse(responseContent);
                    return jsonResponse["id"]?.ToString();  // Use null-conditional operator to avoid null reference exceptions
                }
                else
                {
                    AlertBox.MessageBoxEx("Failed to upload file !", "Error", MessageBoxButton.OK, MessageBoxImage.Error);                                
                    if (Settings.IsDebug)
                        MessageBox.Show(responseContent);
                    return null;
                }
            }
        }

        private async Task<bool> SendTemplateMessageAsync(string mediaId)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", MessageFormat.AccessToken);
                // Each entry becomes {type: "text", text: value} in list order. An empty list
                // gives an empty parameters array.
                object[] variable = new object[variables.Count];
                for (var i = 0; i < variable.Length; ++i)
                {
                    variable[i] = new
                    {
                        type = "text",
                        text = variables[i]
                    };
                }
                // Used when neither filePath nor imageUrl is set, so the message has only a body
                // component.
                var messagePayloadWithoutFile = new
                {
                    messaging_product = "whatsapp",
                    to = recipientNumber,
                    type = "template",
                    template = new
                    {
                        name = MessageFormat.TemplateName,
                        language = new { code = MessageFormat.LangId },
                        components = new object[]
                        {
                            new
                            {
                                type = "body",
                                parameters = variable
                            }
                        }
                    }
                };

                // References the uploaded media by its id and shows GivenFileName as the document
                // name.
                var messagePayloadWithFile = new
                {
                    messaging_product = "whatsapp",
                    to = recipientNumber,
                    type = "template",
                    template = new
                    {
                        name = MessageFormat.TemplateName,
                        language = new { code = MessageFormat.LangId },
                        components = new object[]
                        {
                            new
                            {
                                type = "header",
                                parameters = new object[]
                                {
                                    new
                                    {
                                        type = "document",
                                        document = new
                                        {
                                            id = mediaId,
                                            filename = MessageFormat.GivenFileName
                                        }
                                    }
                                }
                            },
                            new
                            {
                                type = "body",
                                parameters = variable
                            }
                        }
                    }
                };
                // Points the image header at imageUrl by link.
                var messagePayloadWithImage = new
                {
                    messaging_product = "whatsapp",
                    to = recipientNumber,
                    type = "template",
                    template = new
                    {
                        name = MessageFormat.TemplateName,
                        language = new { code = MessageFormat.LangId },
                        components = new object[]
                        {
                            new
                            {
                                type = "header",
                                parameters = new object[]
                                {
                                    new
                                    {
                                        type = "image",
                                        image = new
                                        {
                                            link = imageUrl
                                        }
                                    }
                                }
                            },
                            new
                            {
                                type = "body",
                                parameters = variable
                            }
                        }
                    }
                };
                // Chooses the file payload first, then the image payload, then the body-only
                // payload.
                var messagePayload = !string.IsNullOrEmpty(filePath) ? messagePayloadWithFile : !string.IsNullOrEmpty(imageUrl) ? messagePayloadWithImage : messagePayloadWithoutFile; // Ternary Conditional Operator

                var url = "https://graph.facebook.com/v17.0/" + MessageFormat.PhoneId + "/messages";
                var content = new StringContent(JsonConvert.SerializeObject(messagePayload));
                // Replaces StringContent's default text/plain content type with application/json.
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await client.PostAsync(url, content);
                var responseContent = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    if (!isbulk)
                        AlertBox.MessageBoxEx("Message sent successfully !", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    AlertBox.MessageBoxEx("Failed to send message !", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    if (Settings.IsDebug)
                        MessageBox.Show(responseContent);
                }
                // Reflects only the HTTP status of the message post.
                return response.IsSuccessStatusCode;
            }
        }
        /// <summary>
        /// Takes an extension without its dot and ignores case, so "PDF" gives application/pdf.
        /// Unlisted extensions, such as "docx", fall back to text/plain.
        /// </summary>
        public static string GetContentType(string extension)
        {
            string type = "";

            switch (extension.ToLower())
            {
                case "bmp":
                    type = "image/bmp";
                    break;
                case "csv":
                    type = "text/csv";
                    break;
                case "jpg":
                case "jpeg":
                    type = "image/jpeg";
                    break;
                case "json":
                    type = "application/json";
                    break;
                case "png":
                    type = "image/png";
                    break;
                case "pdf":
                    type = "application/pdf";
                    break;
                case "txt":
                    type = "text/plain";
                    break;
                default:
                    type = "text/plain";
                    break;
            }

            return type;
        }

        /// <summary>
        /// FileInfo.Extension includes the leading dot, so "report.PDF" gives "PDF". A name with no
        /// extension gives "".
        /// </summary>
        public static string GetExtension(string filename)
        {
            FileInfo fInfo = new FileInfo(filename);
            if (fInfo.Extension.Contains('.'))
                return fInfo.Extension.Substring(1);
            return "";
        }
    }
}

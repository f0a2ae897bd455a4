/*
 * Sends email through the HTTP gateway behind MessagingClient.MessageUrl. BuildPayload validates
 * the sender settings and the arguments and fills an EmailPayload, Base64-encoding the message and
 * any attachment. SendPayload serializes the payload to JSON, posts it to the "email" endpoint and
 * judges success from the response body.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;

namespace Dorleno
{
    public class EmailPayload
    {
        /// <summary>
        /// apikey is filled from Settings.FromPassword by BuildPayload and is masked in the
        /// optional log written by SendPayload.
        /// </summary>
        public string apikey { get; set; } = "";
        public string sender { get; set; } = "";
        public string sendername { get; set; } = "";
        public string receiver { get; set; } = "";
        public string receivername { get; set; } = "";
        public string subject { get; set; } = "";
        public string message { get; set; } = "";
        /// <summary>
        /// When there is no attachment, "none" is the value sent for both filename and data.
        /// </summary>
        public string filename { get; set; } = "none";
        public string data { get; set; } = "";
    }

    public static class EmailingClient
    {
        /// <summary>
        /// Checks run in order and throw a DorlenoException at the first failure: sender settings,
        /// receiver, then message or attachment, then file existence. A message alone, a file
        /// alone, or both are accepted. The whole attachment is read into memory and
        /// Base64-encoded.
        /// </summary>
        public static EmailPayload BuildPayload(string receiver, string receivername, string subject, string message, string filename)
        {
            EmailPayload payload = new EmailPayload();

            if (string.IsNullOrEmpty(Settings.FromAddress) || string.IsNullOrEmpty(Settings.FromPassword) || string.IsNullOrEmpty(Settings.DisplayName))
            {
                throw new DorlenoException("Invalid Email Settings !" + "\n" + "Settings > Message and eMail Settings");
            }

            if (string.IsNullOrEmpty(receiver))
            {
                throw new DorlenoException("Invalid Receiver !");
            }

            if (string.IsNullOrEmpty(message) && string.IsNullOrEmpty(filename))
            {
                throw new DorlenoException("No Message to send !");
            }

            if (!string.IsNullOrEmpty(filename))
            {
                if (!File.Exists(filename))
                {
                    throw new DorlenoException("File not found !");
                }
            }

            payload.apikey = Settings.FromPassword;
            payload.sender = Settings.FromAddress;
            payload.sendername = Settings.DisplayName;
            payload.receiver = receiver;
            payload.receivername = receivername;

            payload.subject = subject;
            payload.message = Utility.StringToBase64String(message);

            if (!string.IsNullOrEmpty(filename))
            {
                FileInfo F = new FileInfo(filename);
                // Only the bare file name is sent; the local folder path stays out of the payload.
                payload.filename = F.Name;

                byte[] fl = File.ReadAllBytes(filename);
                payload.data = Convert.ToBase64String(fl);
            }
            else
            {
                payload.filename = "none";
                payload.data = "none";
            }

            return payload;
        }

        /// <summary>
        /// Returns false and shows the error if serialization, the post or reading the body throws.
        /// The HTTP status code is not examined, so success depends only on the body passed to
        /// MessagingClient.ReadResponse.
        /// </summary>
        public static async Task<bool> SendPayload(EmailPayload payload)
        {
            bool Cont = false;
            string responsejson = "";

            try
            {
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(payload, Formatting.Indented);
                if (Settings.Global.DetailedError)
                {
                    // The API key is replaced by asterisks before the JSON is written to the debug
                    // text file.
                    string logjson = string.IsNullOrEmpty(payload.apikey) ? json : json.Replace(payload.apikey, "********");
                    Utility.SaveTextFile(logjson, "TextData");
                }
                HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                string url = MessagingClient.MessageUrl + "email";
                using HttpClient client = new HttpClient();

                using var response = await client.PostAsync(url, content);
                responsejson = await response.Content.ReadAsStringAsync();
                Cont = true;
            }
            catch (Exception ex)
            {
                Cont = false;
                ExceptionMessage.ShowError(ex, "Messaging");
            }

            if (Cont)
            {
                Cont = MessagingClient.ReadResponse(responsejson);
            }

            return Cont;
        }

        /// <summary>
        /// True only when the body deserializes and its status is exactly "success". Invalid JSON,
        /// a null result or a missing status all yield false.
        /// </summary>
        public static bool ReadResponse(string json)
        {
            bool cont = false;

            try
            {
                var definition = new { status = "" };
                var obj = JsonConvert.DeserializeAnonymousType(json, definition);
                if (obj.status == "success") { cont = true; }
            }
            catch (Exception)
            {
                cont = false;
            }

            return cont;
        }
    }
}

/*
 * Client for the messaging gateway. BuildPayload validates account settings and recipients,
 * normalizes phone numbers with the country code and attaches an optional Base64 file. SendPayload
 * posts it to "send", and Upload posts a bare file to "upload". Both report success through
 * ReadResponse. FileName, TemplateFileName and UploadFileName derive the remote file names from
 * the registered user, the operator or a record ID.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Dorleno
{
    public class MessagePayload
    {
        /// <summary>
        /// These defaults are read from Settings each time an instance is created. BuildPayload
        /// sets them again explicitly.
        /// </summary>
        public string accountid { get; set; } = Settings.AccountId;
        public string authtoken { get; set; } = Settings.AuthToken;
        public string messagesid { get; set; } = "";
        public string contentsid { get; set; } = "";
        public List<string> values { get; set; } = new List<string>();
        public string sender { get; set; } = "";
        public string receiver { get; set; } = "";
        /// <summary>
        /// Defaults to the per-user, per-operator name from MessagingClient.FileName.
        /// </summary>
        public string filename { get; set; } = MessagingClient.FileName;
        public string extension { get; set; } = "none";
        public string data { get; set; } = "";
    }

    public static class MessagingClient
    {
        public static string Url = "https://notify-gateway.example/";
        public static string MessageUrl = "https://notify-gateway.example/message/";

        /// <summary>
        /// For example, RegUser.ID 12 and Operator 3 give "f12o3".
        /// </summary>
        public static string FileName
        {
            get
            {
                return "f" + RegUser.ID.ToString() + "o" + Settings.Operator.ToString();
            }
        }

        /// <summary>
        /// With RegUser.ID 12, Id 5 and "Logo.PNG", the result is "tempf12r5.png". The file must
        /// have an extension; otherwise Extension is empty and Substring(1) throws.
        /// </summary>
        public static string TemplateFileName(int Id, string filename)
        {
            string name = "tempf" + RegUser.ID.ToString() + "r" + Id.ToString();
            FileInfo F = new FileInfo(filename);
            return name + "." + F.Extension.Substring(1).ToLower();
        }

        /// <summary>
        /// Gives MessagingClient.FileName plus the lowercased extension without its dot, e.g.
        /// "f12o3.pdf" for "Report.PDF".
        /// </summary>
        public static string UploadFileName(string filename)
        {
            string name = MessagingClient.FileName;
            FileInfo F = new FileInfo(filename);
            return name + "." + F.Extension.Substring(1).ToLower();
        }

        /// <summary>
        /// A single receiver takes priority, and the receivers list is read only when receiver is
        /// empty. Validation throws a DorlenoException before anything else is filled in. The
        /// values list is assigned by reference, so later changes the caller makes to it show up in
        /// the payload.
        /// </summary>
        public static MessagePayload BuildPayload(string messagesid, string contentsid, string receiver, List<string> receivers, List<string> values, string filename)
        {
            MessagePayload payload = new MessagePayload();

            if (string.IsNullOrEmpty(Settings.AccountId) || string.IsNullOrEmpty(Settings.AuthToken) || string.IsNullOrEmpty(messagesid) || string.IsNullOrEmpty(contentsid) || string.IsNullOrEmpty(Settings.SenderMobile))
            {
                throw new DorlenoException("Invalid Message Settings !" + "\n" + "Settings > Messaging and Email");
            }

            if (string.IsNullOrEmpty(receiver))
            {
                if (receivers == null || receivers.Count == 0)
                {
                    throw new DorlenoException("Invalid Receiver(s) !");
                }
            }

            // Throws a NullReferenceException, not a DorlenoException, when values is null.
            if (values.Count == 0)
            {
                throw new DorlenoException("No variable values !");
            }

            if (!string.IsNullOrEmpty(filename))
            {
                if (!File.Exists(filename))
                {
                    throw new DorlenoException("File not found !");
                }
            }

            payload.accountid = Settings.AccountId;
            payload.authtoken = Settings.AuthToken;
            payload.messagesid = messagesid;
            payload.contentsid = contentsid;

            // A number of 10 characters or fewer is taken as local and gets Settings.CountryCode
            // in front. A longer string is sent unchanged, on the assumption that it already
            // includes a country code.
            if (Settings.SenderMobile.Length <= 10)
            {
                payload.sender = Settings.CountryCode + Settings.SenderMobile;
            }
            else
            {
                payload.sender = Settings.SenderMobile;
            }

            if (!string.IsNullOrEmpty(receiver))
            {
                if (receiver.Length <= 10)
                {
                    payload.receiver = Settings.CountryCode + receiver;
                }
                else
                {
                    payload.receiver = receiver;
                }
            }
            else
            {
                foreach (string m in receivers)
                {
                    // Adds a comma before every number except the first, so the result is a
                    // comma-separated list like "<code><n1>,<code><n2>".
                    payload.receiver += payload.receiver.Length == 0 ? "" : ",";

                    if (m.Length <= 10)
                    {
                        payload.receiver += Settings.CountryCode + m;
                    }
                    else
                    {
                        payload.receiver += m;
                    }
                }
            }

            payload.values = values;

            if (!string.IsNullOrEmpty(filename))
            {
                FileInfo F = new FileInfo(filename);
                // Only the lowercased extension is sent. The remote name comes from the filename
                // default set at construction.
                payload.extension = F.Extension.Substring(1).ToLower();

                byte[] fl = File.ReadAllBytes(filename);
                payload.data = Convert.ToBase64String(fl);
            }
            else
            {
                payload.extension = "none";
                payload.data = "none";
            }

            return payload;
        }

        /// <summary>
        /// Follows the same flow as EmailingClient.SendPayload, but masks authtoken instead of
        /// apikey and posts to the "send" endpoint. Any exception shows an error and returns false.
        /// The HTTP status code is not checked.
        /// </summary>
        public static async Task<bool> SendPayload(MessagePayload payload)
        {
            bool Cont = false;
            string responsejson = "";

            try
            {
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(payload, Newtonsoft.Json.Formatting.Indented);
                if (Settings.Global.DetailedError)
                {
                    string logjson = string.IsNullOrEmpty(payload.authtoken) ? json : json.Replace(payload.authtoken, "********");
                    Utility.SaveTextFile(logjson, "TextData");
                }
                HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                string url = MessageUrl + "send";
                using (HttpClient client = new HttpClient())
                using (var response = await client.PostAsync(url, content))
                {
                    responsejson = await response.Content.ReadAsStringAsync();
                }
                Cont = true;
            }
            catch (Exception ex)
            {
                Cont = false;
                ExceptionMessage.ShowError(ex, "Messaging");
            }

            if (Cont)
            {
                Cont = ReadResponse(responsejson);
            }

            return Cont;
        }

        /// <summary>
        /// True only when the body deserializes and its status equals "success". Any parse failure
        /// or any other status gives false.
        /// </summary>
        public static bool ReadResponse(string json)
        {
            bool cont = false;

            try
            {
                var definition = new { status = "" };
                var obj = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(json, definition);
                if (obj.status == "success") { cont = true; }
            }
            catch (Exception)
            {
                cont = false;
            }

            return cont;
        }

        /// <summary>
        /// filename is the local path that is read, and uploadfile is the name the file gets on the
        /// gateway, for example from UploadFileName or TemplateFileName. Read errors and network
        /// errors are both caught, shown, and returned as false.
        /// </summary>
        public static async Task<bool> Upload(string filename, string uploadfile)
        {
            bool Cont = false;
            string responsejson = "";
            UploadPayload payload = new UploadPayload() { filename = uploadfile };

            try
            {
                byte[] fl = File.ReadAllBytes(filename);
                payload.data = Convert.ToBase64String(fl);

                string json = Newtonsoft.Json.JsonConvert.SerializeObject(payload, Newtonsoft.Json.Formatting.Indented);
                if (Settings.Global.DetailedError) { Utility.SaveTextFile(json, "TextData"); }
                HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                string url = MessageUrl + "upload";
                using (HttpClient client = new HttpClient())
                using (var response = await client.PostAsync(url, content))
                {
                    responsejson = await response.Content.ReadAsStringAsync();
                }
                Cont = true;
            }
            catch (Exception ex)
            {
                Cont = false;
                ExceptionMessage.ShowError(ex, "Messaging");
            }

            if (Cont)
            {
                Cont = ReadResponse(responsejson);
            }

            return Cont;
        }
    }

    public class UploadPayload
    {
        public string filename { get; set; } = "";
        public string data { get; set; } = "";
    }
}

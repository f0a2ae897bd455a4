using System.IO;
using System.Net;
using System.Net.Http;
using static System.Net.WebUtility;

namespace Dorleno
{
    public static class SMSClass
    {

        #region Send SMS Message

        /// <summary>
        /// Returns the trimmed response body on a success status, otherwise the failure text;
        /// exceptions are shown, not thrown.
        /// </summary>
        public static async Task<string> SendMessageAsync(string Mobile, string Message)
        {
            string Result = @"Failed to Send SMS to " + Mobile + @" !";
            
            try
            {
                // SMSUrl is a format string: placeholder 0 takes the mobile number and placeholder
                // 1 the URL-encoded message.
                string Url = string.Format(Settings.SMSUrl, Mobile, UrlEncode(Message));

                using HttpClient Client = new ();
                using HttpResponseMessage response = await Client.GetAsync(Url);
                if (response.IsSuccessStatusCode)
                {
                    // Blocks on the read, but the status is already known to be a success here.
                    Result = response.Content.ReadAsStringAsync().Result.Trim();
                }

            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, @"SMS");
            }

            return Result;

        }

        /// <summary>
        /// Synchronous variant; the result is the status description, then a newline and the
        /// response body.
        /// </summary>
        public static string SendWebMessage(string Mobile, string Message)
        {
            string Result = @"Failed !";
            HttpWebResponse Response = null;
            Stream ResponseStream = null;
            StreamReader ResponseReader = null;

            try
            {

                // Uses the same SMSUrl format as SendMessageAsync, so both paths hit the same
                // endpoint.
                WebRequest Request = WebRequest.Create(string.Format(Settings.SMSUrl, Mobile, UrlEncode(Message)));

                //Credentials, if you need them
                Request.Credentials = CredentialCache.DefaultCredentials;

                //Execute the request
                Response = (HttpWebResponse)Request.GetResponse();

                //Get the Response, as status description as returned from the URL
                Result = Response.StatusDescription.Trim();

                // Get the stream containing all content returned by the requested server
                ResponseStream = Response.GetResponseStream();

                // Open the stream using a StreamReader for easy access
                ResponseReader = new StreamReader(ResponseStream);

                // Read the data from the Response stream
                Result = Result + "\n" + ResponseReader.ReadToEnd().Trim();

            }
            catch (Exception Ex)
            {
                // On failure Result keeps whatever was set last, which may be just the status
                // line.
                ExceptionMessage.ShowError(Ex, @"SMS");
            }
            finally
            {
                // Cleanup the streams and the response
                if (Response != null)
                {
                    // Each object is closed only if it was created, since the try can fail at any
                    // step.
                    Response.Close();
                }
                if (ResponseReader != null)
                {
                    ResponseReader.Close();
                }
                if (ResponseStream != null)
                {
                    ResponseStream.Close();
                }
            }

            return Result;

        }
        #endregion
    }
}
